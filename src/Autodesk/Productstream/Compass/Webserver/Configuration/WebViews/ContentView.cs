using Autodesk.Productstream.Compass.Webserver.ComInterop;

namespace Autodesk.Productstream.Compass.Webserver.Configuration.WebViews
{
	/// <summary>
	/// A view that shows records of its folder; DBWhere restricts them.
	/// </summary>
	public abstract class ContentView : WebView
	{
		protected ContentView(WebConfigurationComponent component, WebUser user)
			: base(component, user)
		{
		}

		public string DBWhere
		{
			get { return GetString("DBWhere", string.Empty); }
		}
	}
}
