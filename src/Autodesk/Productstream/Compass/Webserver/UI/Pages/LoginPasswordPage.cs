using System;
using System.Web.UI;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.Application;

namespace Autodesk.Productstream.Compass.Webserver.UI.Pages {
    /// <summary>
    /// Summary description for LoginPasswordPage.
    /// </summary>
    public class LoginPasswordPage : WindowPage
    {
        public LoginPasswordPage():base(){
            // Unlike its base default, this page allows refresh of the current element, so the
            // main window can redraw after the password change.
            this.supressRefreshOnCurrent = false;
        }
        protected override void createFrameset(Control control)
        {
            // The page must stay open after loading while the password command runs.
            closeWindowOnLoad = false;
			//execute a command in the context of the main thread, or the session thread that has called this page
            new InteropCaller(WebUserApplication).Execute(WebElement,new ChangePasswordCommand(changePassword),new object[]{this});
        }
        private delegate void ChangePasswordCommand(RenderablePage page);
		private static void changePassword(RenderablePage page)
		{
			//do password change within the main thread
            WebUser webUser = page.WebUser;
            // A nonzero result from the host function marks the main window as being in the
            // pre-change-password state.
            webUser.WebUserApplication.MainWindow.PreChangePassword = webUser.CallFunction("0","___ChangePassWord","__USER__",String.Empty)!=0; 
            webUser.WebUserApplication.MainWindow.RefreshNeeded = true;
		}
        /// <summary>
        /// The window's frame script, so the main window can be found and reloaded after the change.
        /// </summary>
        public override string BaseFrameScriptFile
        {
            get { return "windowframes.js"; }
        }
        /// <summary>
        /// Only the main window is refreshed from this page; every other element is skipped.
        /// </summary>
        protected override void RenderRefresh(WebElement element) {
            if (element==WebUser.WebUserApplication.MainWindow) {
                base.RenderRefresh(element);
            }
        }
    }
}
