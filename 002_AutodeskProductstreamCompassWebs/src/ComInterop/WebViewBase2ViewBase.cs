using Autodesk.Productstream.Compass.Webserver.Application;

namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	/// <summary>
	/// Hands a web view to the server as its view interface; TypeFactory.GetViewBase unwraps it.
	/// </summary>
	[System.Security.SuppressUnmanagedCodeSecurity()]
	public sealed class WebViewBase2ViewBase : WebWrapper, Compass2000Server.IViewBase
	{
		private IWebViewBase _viewBase;

		public WebViewBase2ViewBase(IWebViewBase viewBase, WebUserApplication application)
			: base(viewBase, application)
		{
			_viewBase = viewBase;
		}

		public IWebViewBase WebViewBase
		{
			get { return _viewBase; }
		}
	}
}
