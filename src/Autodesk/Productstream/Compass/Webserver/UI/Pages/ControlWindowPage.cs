/*
 * Hosts a control window in a browser frameset. create builds a ControlWindowElement for a view
 * and record and opens it modally or not, using the popup style. On init, a posted F5 key runs the
 * element's refresh-all function and then processes pending refreshes. Closing runs the base close
 * and then closeBrowserWindow, which subclasses override to close in their own way.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.Configuration.WebViews;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.UI.WebControls;
using Autodesk.Productstream.Compass.Webserver.Request;

namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
    public class ControlWindowPage : WindowPage
    {
        /// <summary>
        /// Public and mutable; EditWindowPage hides it with its own private "layer" value, and base
        /// members keep using this field.
        /// </summary>
        public static string _popupStyle = "newWindow";
        #region defines
        private const string _frameScriptFile = "windowframes.js";
        #endregion

        #region page events
        public static void create(ref RenderablePage currentPage, WebView View, IWebRecord record, bool isModal)
        {
            ControlWindowElement elementWindow = new ControlWindowElement(currentPage.WebElement, currentPage.WebUserApplication, View, record, isModal, false);
            if (isModal)
            {
                // Modal opening takes the current page by reference, whereas non-modal opening
                // only needs the window and the style.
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

            string key = Request.Params["key"];
            if (key != null)
            {
                // Case-insensitive, so "f5" and "F5" both trigger the refresh.
                if (System.String.Compare("F5", key, true) == 0)
                {
                    ((ControlWindowElement)this.windowElement).CallFunction("m_Refresh_All");
                    // Runs after the refresh function, so refreshes it queued are processed within
                    // this request.
                    Utils.processPendingRefreshs(this.windowElement, this.windowElement.Application);
                }
            }
            
            
        }
        protected override void closeWindow(object sender, System.EventArgs e)
        {
            base.closeWindow(sender, e);
            closeBrowserWindow();
        }
        /// <summary>
        /// A modal window returns to the waiting call instead of closing directly; subclasses
        /// replace this step.
        /// </summary>
        protected virtual void closeBrowserWindow()
        {
            // A modal window also resumes the server call that waits for it.
            if (windowElement.IsModal)
                this.ReturnFromModalWindow(null, _popupStyle);
            else
                this.WindowClose(_popupStyle);
        }
        #endregion

        public override string BaseFrameScriptFile
        {
            get
            {
                return _frameScriptFile;
            }
        }

        #region framecontent
        /// <summary>
        /// Expects at least two child elements: the first gets a fixed 28-pixel frame, and the
        /// second fills the rest of the page with a control frame.
        /// </summary>
        protected override void createFramesetContent(Control control)
        {
            base.createFramesetContent(control);

            this.pageFrameset.Attributes["border"] = Unit.Pixel(1).ToString();
            this.pageFrameset.Attributes["Frameborder"] = Unit.Pixel(1).ToString();
            this.pageFrameset.Attributes["FrameSpacing"] = Unit.Pixel(0).ToString();

            WebElement element = (WebElement)this.WebElement.ChildNodes[0];
            Frame frame = new Frame();
            frame.EnableResize = false;
            frame.EnableScrolling = false;
            frame.Name = element.StructureId;
            frame.Size = "28";
            frame.Source = getElementRequestLocation(element);
            // Set to false once the frame source points at the element, so it is not flagged for
            // another refresh.
            element.RefreshNeeded = false;
            this.pageFrameset.Controls.Add(frame);


            element = (WebElement)this.WebElement.ChildNodes[1];
            frame = new Frame();
            frame.EnableResize = false;
            frame.EnableScrolling = false;
            frame.MarginWidth = Unit.Pixel(0).ToString();
            // Frame name and ID are both the structure id plus "---0".
            frame.Name = frame.ID = element.StructureId + "---0";
            frame.Width = Unit.Percentage(100);
            frame.Height = Unit.Percentage(100);
            // The control frame identifies its element through the StructureId query parameter.
            frame.Source = ResolveClientUrl(String.Format("controlframe.aspx?{0}={1}", RequestDefines.StructureId, element.StructureId));
            element.RefreshNeeded = false;
            this.pageFrameset.Controls.Add(frame);
        }
        #endregion
    }
}
