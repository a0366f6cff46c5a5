/*
 * Hosts the main window. create only constructs a MainWindowElement. Closing saves the last
 * record, replaces the startup and unload scripts with a closeWindow call, logs the user out on a
 * background thread, disposes the authentication, and then runs the base close; closeBrowserWindow
 * does nothing. A posted closeWindow parameter lets the request pass the modal stack check.
 */
using System;
using System.Threading;

using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.Configuration.WebViews;
using Autodesk.Productstream.Compass.Webserver.Configuration;

namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
    public class MainWindowPage : ControlWindowPage
    {
        #region fields
        /// <summary>
        /// Set at the start of OnInit, before base initialization runs, from a posted "closeWindow"
        /// parameter.
        /// </summary>
        private bool _closePosted;
        #endregion

        #region page events
        public static void create(WebUserApplication application, WebView View)
        {
            // The element is only created here; its constructor adds it to the application.
            new MainWindowElement(null, application, View, null);
        }
        protected override void closeWindow(object sender, EventArgs e)
        {
            ((MainWindowElement)this.WebElement).SaveLastRecord();
            this.ClearStartupScripts();
            this.ClearUnloadJavascriptFunctionCalls();
            this.AddStartupScript("close_window", "closeWindow(null, true)");

            // A background thread does not block the closing request and does not keep the process
            // alive.
            Thread thread = new Thread(new ThreadStart(logoutSilent));
            thread.IsBackground = true;
            thread.Start();

            Utils.disposeAuthentification();
            base.closeWindow(sender, e);
        }
        protected override void OnInit(System.EventArgs e)
        {
            _closePosted = (Request.Params["closeWindow"] != null); 
            base.OnInit(e);
            MainWindowElement mainWindowElement = (MainWindowElement)this.windowElement;
        }
        protected override void closeBrowserWindow()
        {
            //do nothing.
        }
        /// <summary>
        /// A close request is allowed whatever the modal stack holds; other requests use the base
        /// check.
        /// </summary>
        protected override bool checkElementAllowedByModalStack()
        {
            if (this._closePosted)
                return true;
            else return base.checkElementAllowedByModalStack();
        }
        #endregion

        #region Logout user after the browser is closed
        private void logoutSilent()
        {
            Utils.logoutSilent(this);
        }
        #endregion
    }
}
