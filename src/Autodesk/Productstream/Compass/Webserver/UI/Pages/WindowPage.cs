/*
 * Base for pages shown in their own browser window. OnInit marks the window element open and syncs
 * the application. Render adds an unload script that, unless a control was clicked, opens a small
 * popup requesting this page again with closeWindow=true. That request builds the page with
 * content suppressed and then raises Close. The default Close handler hides the content and clears
 * the unload scripts; OnClose then marks the window closed and disposes the web element.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Autodesk.Productstream.Compass.Webserver.UI.WebControls;
using Autodesk.Productstream.Compass.Webserver.Request;

namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
    public abstract class WindowPage : FramesetPage
    {
        protected Autodesk.Productstream.Compass.Webserver.Application.WindowElement windowElement;

        /// <summary>
        /// Backing delegate for Close; it is non-null from construction on because the constructor
        /// subscribes closeWindow.
        /// </summary>
        private EventHandler _close;
        /// <summary>
        /// Cleared by ClearUnloadJavascriptFunctionCalls so Render stops adding the close script.
        /// </summary>
        protected bool closeWindowOnLoad = true;

        #region construction
        protected WindowPage(bool overrideLoadHandler)
            : base(overrideLoadHandler)
        {
            _registerEvents();
        }
        protected WindowPage()
            : this(false)
        {
        }
        #endregion

        #region events
        protected virtual void OnClose(EventArgs arguments)
        {
            windowElement.IsClosed = true;
            // Handlers run before WebElement is disposed, so they can still use it.
            _close(this, arguments);

            WebElement.Dispose();
        }

        public event EventHandler Close
        {
            // The synchronized accessors lock on the instance while delegates are combined or
            // removed.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                _close += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                _close -= value;
            }
        }
        #endregion events

        #region internal methods
        private void _registerEvents()
        {
            Close += new EventHandler(closeWindow);
        }

        protected override void createHeadContent(Control control)
        {
            base.createHeadContent(control);
            RegisterJavaScriptFile("window_javascript", "window.js");
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Throws InvalidCastException when the page's element is not a WindowElement.
            windowElement = (Autodesk.Productstream.Compass.Webserver.Application.WindowElement)WebElement;
            windowElement.IsOpen = true;
            WebUser.CallFunction(String.Empty, "___dbutils", "sync app", String.Empty);
        }

        public override void createPage(Control control)
        {
            // Close is processed only when the request has a closeWindow parameter, whatever its
            // value, and a handler exists.
            Boolean close = (Request.Params["closeWindow"] != null) && (_close != null);
            if (close)
            {
                _omnitContent = true;
            }
            base.createPage(control);
            if (close)
            {
                OnClose(new EventArgs());
            }
        }

        protected virtual string GetUnloadScript() //Template method
        {
            // E.g. page path P and structure id 7 give "P?<structure-id
            // parameter>=7&closeWindow=true", resolved as a client URL.
            string javascriptUrl = ResolveClientUrl(String.Format("{0}?{1}={2}&closeWindow=true",
                                                                  getPagePath(WebElement.PageName),
                                                                  RequestDefines.StructureId, WebElement.StructureId));
            return String.Format("var closingWindow = window.open('{0}','closingWindow','width=100,height=100');" +
                                 "closingWindow.opener = opener;",
                                 javascriptUrl);
        }
        protected virtual void closeWindow(object sender, EventArgs e)
        {
            closeSilent();
        }
        
        protected void closeSilent()
        {
            //close html
            HideContent();
            //close functional (java script)
            ClearUnloadJavascriptFunctionCalls();
        }

        protected override void ClearUnloadJavascriptFunctionCalls()
        {
            closeWindowOnLoad = false;
            base.ClearUnloadJavascriptFunctionCalls();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (closeWindowOnLoad)
            {
                // The doubled braces are literal braces in String.Format, producing
                // "if(!controlClicked){...}" around the popup script.
                AddUnloadJavascript(String.Format("if(!controlClicked){{{0}}}", GetUnloadScript()));
            }
            base.Render(writer);
        }
        #endregion
    }
}
