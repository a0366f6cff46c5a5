using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Specialized;
using System.Drawing;
using System.Web.UI.HtmlControls;
using Autodesk.Productstream.Compass.Webserver.UI.Pages;

namespace Autodesk.Productstream.Compass.Webserver.UI.WebControls
{
	/// <summary> 
	/// Control creates a dropdownlist and combines it with a textbox. </summary>
	public class EditableDropDownList : WebControl, IPostBackDataHandler
	{
		/// <summary>
		/// The list and the text box are the controls that render, while the button is only styled
		/// and referenced by the client script.
		/// </summary>
		private DropDownList _list = new DropDownList();
		private HtmlButton _button = new HtmlButton();
		private TextBox _input = new TextBox();
		/// <summary> Constructor fore the control.</summary>
		public EditableDropDownList()
		{
			_button.Attributes["value"] = " + ";
			// The text box is added first, so it renders before the list.
			this.Controls.Add(_input);
			this.Controls.Add(_list);
			_input.ReadOnly = false; 
			_input.TextMode = TextBoxMode.SingleLine;
			this.EnableViewState = true;
			// Typed text flows back into Value, which also re-syncs the list selection.
			TextChanged += new EventHandler(textChanged);
		} 

		private void textChanged(object sender, EventArgs e)
		{
			Value = _input.Text;
		}

		/// <summary> Removes all the items from the list. </summary> 
		public void ClearItems()
		{
			_list.Items.Clear();
		}
        

		/// <summary> Add text to the end of the list.</summary>
		public void AddItem(string text)
		{
			_list.Items.Add(text);
		}

		/// <summary> Insert item into the list at the position specified. </summary> 
		/// <param name="position">The position to place the new item within the list.</param>
		/// <param name="item">The item to place within the list.</param>
		public void InsertItem(int position, ListItem item)
		{
			// A blank or current-value entry is put before index 0 at render, so
			// inserted positions shift by one on the client.
			_list.Items.Insert(position, item);
		}

		/// <summary> Represents a ListControl object that is useful to display simple lists of items  
		/// in a drop-down view. </summary> <see cref="DropDownList" />
		public ListControl List { get	{ return new EditableListWrapper(_list, this);}}

		/// <summary>
		/// This is true only when the current Value matches the value of an existing list item.
		/// Kept in the view state, so a postback that does not set Value keeps it.
		/// </summary>
		private bool IsListItemSelected
		{
			get { object selected = ViewState["IsListItemSelected"]; return selected != null && (bool)selected; }
			set { ViewState["IsListItemSelected"] = value; }
		}
		/// <summary> Gets the selected item out of the DropDownList or original text if nothing selected within dropdown list. </summary> <see cref="ListItem" />
		public ListItem SelectedItem { get { return IsListItemSelected? _list.SelectedItem : new ListItem(_input.Text, _input.Text);}} 

		/// <summary> Adds a event handler for a TextBox. </summary> <see cref="TextBox" />
		public event EventHandler TextChanged
		{
			add	{_input.TextChanged += value;}
			remove	{_input.TextChanged -= value;}
		}
		/// <summary> Gets or Sets the text of the textbox. </summary> <see cref="TextBox" />

		public virtual string Value
		{
			set
			{
				ListItem li = _list.Items.FindByValue(value);
				// The assignment inside the condition records whether a match was found, and that
				// result later picks the render branch.
				if(IsListItemSelected = (li != null)) _list.SelectedValue = li.Value;
				else _list.SelectedIndex = -1;
				// The text box always holds the raw value, even when it matches nothing in the
				// list.
				_input.Text = value;
			}
			get
			{
				return _input.Text;
			}
		}

		/// <summary> Gets or Sets the autopostback status of list and textbox. </summary> <seealso cref="DropDownList"/><seealso cref="TextBox"/>        
		public virtual bool AutoPostBack	{set	{_list.AutoPostBack = value; _input.AutoPostBack = value;}}

		/// <summary> Gets or Sets the backcolor of dropdown list, textbox, and button. </summary><seealso cref="DropDownList"/><seealso cref="TextBox"/>        
		public override Color BackColor { set {_list.BackColor = value; _button.Style[HtmlTextWriterStyle.BackgroundColor] = ColorTranslator.ToHtml(value); _input.BackColor = value;} }

		/// <summary> Gets or Sets the bordercolor of dropdown list, textbox. and button. </summary><seealso cref="DropDownList"/><seealso cref="TextBox"/>        
		public override Color BorderColor { set {_list.BorderColor = value;    _input.BorderColor = value; } }

		/// <summary> Gets or Sets the border style of dropdown list, textbox, and button. </summary><seealso cref="DropDownList"/><seealso cref="TextBox"/>        
		public override BorderStyle BorderStyle { set {_list.BorderStyle = value; _input.BorderStyle = value;} } 

		/// <summary> Gets or Sets the border width of dropdown list, textbox, and button. </summary><seealso cref="DropDownList"/><seealso cref="TextBox"/>        
		public override Unit BorderWidth { set { _list.BorderWidth = value; _input.BorderWidth = value; } }

		/// <summary> Gets or Sets the CssClass for dropdown list, textbox, and button. </summary><seealso cref="DropDownList"/><seealso cref="TextBox"/>        
		public override string CssClass {  set { _button.Attributes["class"] = value; _list.CssClass = value; _input.CssClass = value; } }

		/// <summary> Gets or Sets the enabled value for dropdown list, textbox, and button. </summary><seealso cref="DropDownList"/><seealso cref="TextBox"/>        
		public override bool Enabled { set { _list.Enabled = value; _button.Disabled = !value; _input.Enabled = value; } }
        
		/// <summary> Gets or Sets the enable view state for dropdown list, textbox, and button. </summary><seealso cref="DropDownList"/><seealso cref="TextBox"/>        
		public override bool EnableViewState { set { _list.EnableViewState = value; _button.EnableViewState = value; _input.EnableViewState = value;}}

		/// <summary> Gets or Sets the forecolor of dropdown list, textbox, and button. </summary><seealso cref="DropDownList"/><seealso cref="TextBox"/>        
		public override Color ForeColor { set { _list.ForeColor = value; _button.Style[HtmlTextWriterStyle.Color] = ColorTranslator.ToHtml(value); _input.ForeColor = value; } } 

		/// <summary> Gets or Sets the height of dropdown list, textbox, and button. </summary><seealso cref="DropDownList"/><seealso cref="TextBox"/>        
		public override Unit Height {  set { _list.Height = value; _button.Style[HtmlTextWriterStyle.Height] = value.ToString(); _input.Height = value; } }

		/// <summary> Creates the output client script to initiate on client when disabled (IE6 and higher browsers only). </summary>
		/// <param name="e">An EventArgs object that contains the event data. </param>
		/// <seealso cref="DropDownList"/><seealso cref="TextBox"/>        
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			RenderablePage page = this.Page as RenderablePage;
			if (page != null)
				page.RegisterJavaScriptFile("combobox_javascript", "combobox.js");
			// The text box starts hidden, and the client script toggles between it and the list
			// when the list is clicked.
			_input.Style[HtmlTextWriterStyle.Display] = "none";
			_list.Attributes.Add("OnClick", string.Format("toCombo('{0}','{1}','{2}');", _input.ClientID, _button.ClientID, _list.ClientID));
		}
        
		/// <summary>
		/// Performs additional instantiation after the control is created. This implementation passes properties for width, height, backcolor, border color,
		/// border style, border width, cssClass, forecolor, toolTip, tabIndex, and tabIndex from this control, 
		/// to the embedded DropDownList and TextBox.
		/// </summary>
		/// <param name="writer">An HtmlTextWriter object that contains the HTML content of the server control. </param>
		protected override void RenderChildren(HtmlTextWriter writer) // for some reason adding a style to the css class does not work for this control. It does work for label.
		{
			// The style is copied at render time so style changes made after the setters still
			// reach both inner controls.
			ControlUtils.copyStyle(this, _list);
			ControlUtils.copyStyle(this, _input);
			// With a match the blank entry only pads the list; without one the typed value is
			// shown as the selected first entry. The entry is added after the view state is
			// saved, so it is not brought back and added again on a postback.
			if (IsListItemSelected)
				_list.Items.Insert(0, string.Empty);
			else
			{
				_list.Items.Insert(0, Value);
				_list.SelectedIndex = 0;
			}
			base.RenderChildren(writer);
		}
        
		/// <summary> Gets or Sets the width of dropdown list, textbox, and button. </summary><seealso cref="DropDownList"/><seealso cref="TextBox"/>        
		public override Unit  Width {  set {_list.Width = value; _input.Width = value;}}

		#region Implementation of IPostBackDataHandler
		/// <summary> Loads the posted data from forms. This calls the same method on the embedded 
		/// TextBox control but passes the id only passing the id of this control. </summary>
		/// <param name="postDataKey">Name of the submitted values. </param>
		/// <param name="postCollection">A NameValueCollection that contains the name of the submitted values and the data associated with them</param>
		/// <returns></returns>
		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			// The post key of this control is passed to the text box, so the posted value lands in
			// the text box's Text.
			return ((IPostBackDataHandler)_input).LoadPostData(postDataKey, postCollection);
		}
		/// <summary> Calls the same method on the textbox. </summary><seealso cref="TextBox"/>        
		public void RaisePostDataChangedEvent()
		{
			((IPostBackDataHandler)_input).RaisePostDataChangedEvent();
		}
		#endregion
		#region Private Class
		/// <summary>
		/// Class used to incapsulate all additions to the DropDownList control, so the developer will
		/// think that instead of using a DropDownList directly, they are using an EditableDropDownList.
		/// All methodes on this class simply call on the same method within the DropDownList class.
		/// However the SelectedIndex, Value, and SelectedText properties get special treatment to work correctly
		/// with the EditableDropDownList control.
		/// </summary>
		private class EditableListWrapper : ListControl
		{
			private ListControl _list;
			private EditableDropDownList _parentControl;
			public EditableListWrapper(ListControl control, EditableDropDownList parentControl) 
			{
				_list = control;
				_parentControl = parentControl;
			}
			/// <summary>
			/// Selection by value goes through the parent so that the text box and the match flag
			/// stay in step.
			/// </summary>
			public override string SelectedValue { get { return _parentControl.Value;}  set {_parentControl.Value = value;}}
			public override string AccessKey { get { return _list.AccessKey; }  set { _list.AccessKey = value; }} 
			public override bool AppendDataBoundItems { get { return _list.AppendDataBoundItems; }  set { _list.AppendDataBoundItems = value; }} 
			public override void ApplyStyleSheetSkin(Page page) { _list.ApplyStyleSheetSkin(page); } 
			public override bool AutoPostBack { get { return _list.AutoPostBack; }  set { _list.AutoPostBack = value; }} 
			public override Color BackColor { get { return _list.BackColor; }  set { _list.BackColor = value; }} 
			public override Color BorderColor { get { return _list.BorderColor; }  set { _list.BorderColor = value; }} 
			public override BorderStyle BorderStyle { get { return _list.BorderStyle; }  set { _list.BorderStyle = value; }} 
			public override Unit BorderWidth { get { return _list.BorderWidth; }  set { _list.BorderWidth = value; }} 
			public override bool CausesValidation { get { return _list.CausesValidation; }  set { _list.CausesValidation = value; }} 
			public override void ClearSelection() { _list.ClearSelection(); } 
			public override string ClientID { get { return _list.ClientID; } }
			public override ControlCollection Controls { get { return _list.Controls; } }
			public override string CssClass { get { return _list.CssClass; }  set { _list.CssClass = value; }} 
			public override void DataBind() { _list.DataBind(); } 
			public override string DataMember { get { return _list.DataMember; }  set { _list.DataMember = value; }} 
			public override object DataSource { get { return _list.DataSource; }  set { _list.DataSource = value; }} 
			public override string DataSourceID { get { return _list.DataSourceID; }  set { _list.DataSourceID = value; }} 
			public override string DataTextField { get { return _list.DataTextField; }  set { _list.DataTextField = value; }} 
			public override string DataTextFormatString { get { return _list.DataTextFormatString; }  set { _list.DataTextFormatString = value; }} 
			public override string DataValueField { get { return _list.DataValueField; }  set { _list.DataValueField = value; }} 
			public override void Dispose() { _list.Dispose(); } 
			public override bool Enabled { get { return _list.Enabled; }  set { _list.Enabled = value; }} 
			public override bool EnableTheming { get { return _list.EnableTheming; }  set { _list.EnableTheming = value; }} 
			public override bool EnableViewState { get { return _list.EnableViewState; }  set { _list.EnableViewState = value; }} 
			public override bool Equals(object obj) { return _list.Equals(obj); } 
			public override Control FindControl(string id) { return _list.FindControl(id); } 
			public override void Focus() { _list.Focus(); } 
			public override FontInfo Font { get { return _list.Font; } } 
			public override Color ForeColor { get { return _list.ForeColor; }  set { _list.ForeColor = value; }} 
			public override int GetHashCode() { return _list.GetHashCode(); } 
			public override bool HasControls() { return _list.HasControls(); } 
			public override Unit Height { get { return _list.Height; }  set { _list.Height = value; }} 
			public override string ID { get { return _list.ID; }  set { _list.ID = value; }} 
			public override ListItemCollection Items { get { return _list.Items; } } 
			public override Control NamingContainer { get { return _list.NamingContainer; } } 
			public override Page Page { get { return _list.Page; }  set { _list.Page = value; }} 
			public override Control Parent { get { return _list.Parent; } } 
			public override void RenderBeginTag(HtmlTextWriter writer) { _list.RenderBeginTag(writer); } 
			public override void RenderControl(HtmlTextWriter writer) { _list.RenderControl(writer); } 
			public override void RenderEndTag(HtmlTextWriter writer) { _list.RenderEndTag(writer); } 
			/// <summary>
			/// Picking an index also pushes the chosen value into the parent, but only when it
			/// differs, to avoid a redundant re-sync.
			/// </summary>
			public override int SelectedIndex { get { return _list.SelectedIndex; }  set { _list.SelectedIndex = value; if(_list.SelectedIndex > -1 && string.Compare(_list.SelectedValue, _parentControl.Value) != 0) _parentControl.Value = _list.SelectedValue; }} 
			/// <summary>
			/// The selected item reflects the typed text when no list item matches.
			/// </summary>
			public override ListItem SelectedItem { get { return _parentControl.SelectedItem; } } 
			public override string SkinID { get { return _list.SkinID; }  set { _list.SkinID = value; }} 
			public override short TabIndex { get { return _list.TabIndex; }  set { _list.TabIndex = value; }} 
			public override string TemplateSourceDirectory { get { return _list.TemplateSourceDirectory; } } 
			public override string Text { get { return _list.Text; }  set { _list.Text = value; }} 
			public override string ToolTip { get { return _list.ToolTip; }  set { _list.ToolTip = value; }} 
			public override string ToString() { return _list.ToString();} 
			public override string UniqueID { get { return _list.UniqueID; } } 
			public override string ValidationGroup { get { return _list.ValidationGroup; }  set { _list.ValidationGroup = value; }} 
			public override bool Visible { get { return _list.Visible; } set { _list.Visible = value; }} 
			public override Unit  Width { get { return _list.Width; }  set { _list.Width = value; }} 
		}

		#endregion
	}

}
