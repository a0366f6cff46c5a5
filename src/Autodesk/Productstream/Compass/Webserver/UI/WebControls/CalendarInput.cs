using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Autodesk.Productstream.Compass.Webserver.UI.Pages;

namespace Autodesk.Productstream.Compass.Webserver.UI.WebControls
{
	/// <summary>CalendarInput control, dynamically created and encapsulates a textbox with a javascript link to open a calendar control.</summary>
	public class CalendarInput : TextBox
	{
		private const string _javascriptFile = "calendar.js";
		private System.Globalization.CultureInfo _culture;
		/// <summary> Constructor for this control </summary>
		/// <param name="culture">The culture of the user currently logged in 
		/// (so that the information can be formatted in the correct way)<see cref="System.Globalization.CultureInfo">CultureInfo</see>.</param>
		public CalendarInput(System.Globalization.CultureInfo culture)
		{			
			_culture = culture;
			this.Load += new EventHandler(loadControl);
        }

        #region public properties

		public override string Text
		{
			set
			{
				// formats the date object and assigns it to the EditorTextBox.
				if (value == null || value.Length == 0)
					base.Text = string.Empty;
				else
					base.Text = Utils.convertToString(Utils.convertToDateTime(value, _culture), _culture);
			}
			get
			{
				return base.Text;
			}
		}


        #endregion        


        #region protected methods

        /// <summary>
        /// If the control is not readonly then include the onClick attribute to open up the calendar control.
        /// </summary>
        /// <param name="writer"></param>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			// can't prepend values to the onClick event, so get the attribute and append to it.			
			AttributeCollection attrs = this.Attributes;
			// Appends rather than assigns so an onClick handler set by the page runs first and the
			// calendar opener runs after it.
			attrs["onClick"] += "openCalendar('" + this.ClientID + "',this.value);";

			// The handler text must be in Attributes before the base call, because that is where
			// the attributes are written out.
			base.AddAttributesToRender (writer);
		}
        #endregion

        #region private methods

        private void loadControl(object sender, EventArgs e)
		{
			// Only a RenderablePage can register script files, so on any other page the calendar
			// script is not added.
			RenderablePage page = this.Page as RenderablePage;
			if (page == null)
				return;
			// Checking by key keeps the script tag to one per page even when several date fields
			// load.
			if (!page.IsJavaScriptFileRegistered("calendar_javascript"))
				page.RegisterJavaScriptFile("calendar_javascript", _javascriptFile);
		}

        #endregion

    }
}
