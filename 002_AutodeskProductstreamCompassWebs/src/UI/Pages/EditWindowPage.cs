using System;
using System.Web.UI;
using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.Configuration.WebViews;
using Autodesk.Productstream.Compass.Webserver.ComInterop;

namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
    /// <summary>
    /// Page for an edit window; shown as a layer instead of a new browser window.
    /// </summary>
    public class EditWindowPage : ControlWindowPage
    {
        private EditWindowElement EditWindowElement;

        private static string _popupStyle = "layer";
        
        public static void create(ref RenderablePage currentPage, string title, WebView View, IWebRecord Buffer, bool isModal)
        {
            // The title is taken from the view's Title setting after substituting record values;
            // the title parameter is not used.
            EditWindowElement elementWindow = new EditWindowElement(currentPage.WebElement, Buffer.Substitute(GlobalFunctions.TryGetString(View, "Title")), currentPage.WebUser.WebUserApplication, isModal, View, Buffer);
            if (isModal)
            {
                currentPage.ModalWindowOpen(elementWindow, ref currentPage, _popupStyle);
            }
            else
            {
                currentPage.WindowOpen(elementWindow, _popupStyle);
            }
        }

        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
            this.EditWindowElement = (EditWindowElement)this.WebElement;
        }
        protected override void createHeadContent(Control control)
        {
            this.RegisterJavaScriptFile("editwindow_scripts", "editwindow.js");
            base.createHeadContent(control);
        }

        public override IWebFolder Folder
        {
            get { return this.EditWindowElement.Folder; }
        }
        protected override void closeWindow(object sender, EventArgs e)
        {
            // The symbol is updated before the close function runs so a saved record is not
            // reported as changed.
            this.EditWindowElement.UpdateRecordChangedSymbol();
            if (this.Folder != null)
            {
                this.EditWindowElement.CallFunction(this.Folder, this.EditWindowElement.CloseFunctionName, string.Empty, string.Empty);
            }
            // A modal window hands control back to its opener before the base close.
            if (this.EditWindowElement.IsModal)
            {            
                this.ReturnFromModalWindow(null, _popupStyle);
            }
            base.closeWindow(sender, e);
        }
        #region sendDataOnClose Stuff
        private bool _sendDataOnClose = true;
        
        /// <summary>
        /// Unless unload calls were cleared, the page posts its data when unloaded so browser-side
        /// edits are not lost.
        /// </summary>
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            if (_sendDataOnClose)
            {
                AddUnloadJavascript("sendPost()");
            }
            base.Render(writer);
            
        }

        /// <summary>
        /// Clearing unload calls also stops the send-on-close post added in Render.
        /// </summary>
        protected override void ClearUnloadJavascriptFunctionCalls()
        {
            _sendDataOnClose = false;
            base.ClearUnloadJavascriptFunctionCalls();
        }
        #endregion

    }
}
