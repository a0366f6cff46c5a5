/*
 * Admin-only diagnostic page: on init, when the current user is an administrator, it asks every
 * web user known to the server application to log itself. Otherwise it does nothing.
 */
using System;
using System.Collections.Generic;

using Autodesk.Productstream.Compass.Webserver.ComInterop;

namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
    public class TracePage : BasePage
    {
        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);

			WebServerApplication webServer = (WebServerApplication)Context.ApplicationInstance;

			if (WebUser == null)
			{
				return;
			}

			if (!WebUser.IsAdmin)
			{
				return;
			}

			IEnumerable<WebUser> users = webServer.GetWebUsers();
			foreach (WebUser user in users)
			{
				user.LogObject();
			}
        }
    }
}
