using System;
using System.Drawing;
using System.Resources;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.UI.WebControls;
using Autodesk.Productstream.Compass.Webserver.UI.Pages;

namespace Autodesk.Productstream.Compass.Webserver.UI.Dialog {
    /// <summary>
    /// Base class for modal dialog pages.
    /// </summary>
    public abstract class Dialog:WindowPage {

        protected Control FocusControl = null;
        protected bool returnedModal=false;

        private HtmlBody _body;
        private HtmlForm _form;
        private Table _buttonBar;

        protected HtmlBody pageBody { get{ return _body;}
            set{ _body = value; } 
        }
        protected HtmlForm pageForm { get{ return _form;}
            // The setter also adds the form to the body, so pageBody must be assigned before
            // pageForm, as the constructor does.
            set{ pageBody.Controls.Add(_form = value); } 
        }
        protected Table buttonBar { get{ return _buttonBar;} }

        /// <summary>
        /// The constructor of the dialog.
        /// </summary>
        protected Dialog():base(true) {
            //init elements
            pageBody = new HtmlBody();
            pageForm = new HtmlForm();
            _buttonBar = new Table();
        }
        protected override void OnPreRender(EventArgs e) {
            //set body color
            this.pageBody.BackColor = Color.FromKnownColor(System.Drawing.KnownColor.Control);

            // The focus script is added after the base PreRender so it is registered alongside the
            // base page's startup scripts.
            base.OnPreRender(e);
            if (FocusControl!=null){
                AddStartupScript(FocusControl.ClientID+"_focus","focusInput('"+FocusControl.ClientID+"')");
            }
        }
        //overriding PageBase implementation
        protected override void createDocType(Control control) {
            //FramesetPage does not work with XHTML :-( 
            LiteralControl doc = new LiteralControl();
            // Dialogs use an HTML 4.01 Transitional doctype in place of the base page's doctype.
            doc.Text = DocTypes.Transitional;
            control.Controls.Add(doc);
        }
		
		protected override void createHeadContent(Control control) 
		{
			base.createHeadContent(control);
			AddStyleSheet("dialog.css");
		}

        /// <summary>
        /// Sealed so every dialog renders a body instead of a frameset; the frameset hooks below
        /// are sealed empty for the same reason.
        /// </summary>
        protected override sealed void createFrameset(Control control) {//overwrite
            createBody(pageBody);
        }

        //inherited classes should overwrite this form
        protected virtual void createBody(HtmlBody control) {
        //create normal body 
        createBodyStart(control);    
        //because of IE we MUST have a div as parent and overwrite padding !!!!!!	

        //over write default which says visible MUST otherwise overwrite "$(document).height()" very wrong in zeep library
        control.Style.Add(HtmlTextWriterStyle.Overflow,"visible");
        // A full-size two-row table keeps content at the top and the button bar pinned to the
        // bottom.
        Table contenttable = new Table();
        contenttable.BorderWidth = Unit.Pixel(0);
        contenttable.Height = Unit.Percentage(100);
        contenttable.Width = Unit.Percentage(100);
		
		// pageForm is the parent for XHTML Form Support
        pageForm.Controls.Add(contenttable);
        //
        //create top row
        TableRow row = new TableRow();
        row.BorderWidth = Unit.Pixel(0);
        contenttable.Rows.Add(row);
        //create top left cell
        TableCell cell = new TableCell();
        cell.BorderWidth = Unit.Pixel(0);
        cell.VerticalAlign = VerticalAlign.Top;
        row.Cells.Add(cell);
        //fill with elements
        createBodyContent(cell);
        //
        //create bottom row
        row = new TableRow();
        row.BorderWidth = Unit.Pixel(0);
        contenttable.Rows.Add(row);
        //create bottom left cell
        cell = new TableCell();
        cell.VerticalAlign = VerticalAlign.Bottom;
        cell.BorderWidth = Unit.Pixel(0);
        row.Cells.Add(cell);
        //fill with buttons
        buttonBar.CssClass = HtmlClassAttribute.buttonbar.ToString();
        cell.Controls.Add(buttonBar);

        //write the end of the body
        createBodyEnd(control);
    }
    /// <summary>
    /// Inline scripts are registered as startup scripts with script tags added, so they run after
    /// the dialog's markup exists.
    /// </summary>
    protected override void AddInlineScript(string key, string code) {
        ClientScript.RegisterStartupScript(typeof(UtilPage),key,code,true);
    }
    protected sealed override void createFramesetStart(Control control) {}//final
    protected sealed override void createFramesetContent(Control control) {}//final
    protected sealed override void createFramesetEnd(Control control) {}//final

        protected virtual void createBodyStart(HtmlBody control) { }//inherited classes may overwrite.
        protected virtual void createBodyContent(Control control){//inherited classes may overwrite.
            string disableScript=GetCloseEventDisableScript();
            if(disableScript!=null && disableScript.Length>0){
                // The submit handler runs the close-event-disable script, shows a wait cursor and
                // cancels the submit when a control click was already in progress, preventing
                // double submits.
                pageForm.Attributes["onSubmit"] = "var clickedState=controlClicked;"+disableScript+"if(this.style!=null)this.style.cursor='wait';return !clickedState;";
				//IE8 often logs "Action Canceled" errors, seems to happen only when the onSubmit event is caught in javascript through jquery
				//So using the older method of catching onSubmit instead.
				//See http://support.microsoft.com/default.aspx?kbid=927917
            } 
        }
        protected virtual void createBodyEnd(HtmlBody control) {
            // The body is added to the page's controls only here, after all content and buttons
            // are built.
            Controls.Add(control);
        }
        #region utilities
        //WindowDialog needs this, because it is an MDI Windows.
        protected string GetCloseScript() {
            // Hides the overlay and dialog container in the main frame instead of closing a
            // browser window.
            return "top.mainframe.document.all.semiTransparentDiv.style.display='none';top.mainframe.document.all.dialogContent.style.display='none';";
        }

        #endregion

        /// <summary>
        /// Hides every element in the body by CSS instead of showing a remotely-closed notice.
        /// </summary>
        protected override void HideContent() {
            //first: we don't want to have (this page is remotly closed) on the dialog page.
            RegisterStyleSheet("body * {display:none;}");
        }
    }
}
