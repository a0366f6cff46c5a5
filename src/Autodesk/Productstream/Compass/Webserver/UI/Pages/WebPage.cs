using System;

using Autodesk.Productstream.Compass.Webserver.Application;

namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
	/// <summary>
	/// Returns the right URL for an element
	/// </summary>
	public class WebPage : BasePage
	{
		/// <summary>
		/// Sends the request on to the element's page, or to a fallback page when the element has
		/// none.
		/// </summary>
		protected override void LoadPage(object sender, EventArgs e)
		{
			string url = null;
			if (WebElement != null) url = WebElement.PageName;
			// A null or empty page name both count as missing.
			if(url == null || url.Length == 0) {
				if(WebUserApplication == null) {
					// killed authentication without checking that the user is logged on again
					// this should not happen ... anyway remove authentication information
					Utils.disposeAuthentification();
					ComInterop.GlobalFunctions.logStaticError("WebUserApplication not present anymore - state invalid! Reseting authentication");
					// Transfers back to this same page after the authentication data is removed.
					url = "webpage.aspx"; // try again and hope for default authentication
				} else {
					// The fallback becomes the current element, so later uses such as tracing see
					// it instead of the missing one.
					FallbackElement fallback = new FallbackElement(WebUserApplication);
					WebElement = fallback;
					url = fallback.PageName;
				}
			}
			// Passing true keeps the query string and form values for the target page.
			Server.Transfer(this.Page.ResolveUrl(url), true);
		}

		protected override ITracer beginTrace()
		{
			// Falls back to the base tracer when no user application exists, as after a reset
			// authentication.
			if(WebUserApplication == null || WebElement == null) return base.beginTrace();
			else return WebUserApplication.Tracer.BeginTrace("webpage.aspx (Structureid="+WebElement.StructureId+")", "Request", Trace);
		}
	}
}
