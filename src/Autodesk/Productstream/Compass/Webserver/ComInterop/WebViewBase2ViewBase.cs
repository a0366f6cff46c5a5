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

		/// <summary>
		/// The view's focused records; null for a view that keeps no focus.
		/// </summary>
		public Compass2000Server.CompassSelection get_Focus(Compass2000Server.IViewBase pView)
		{
			try
			{
				return _application.Types.GetComSelection(_viewBase.get_Focus(_viewBase));
			}
			catch (System.NotImplementedException)
			{
				return null;
			}
		}

		public void NotifyAction(int Operation, string TableName, int RecID)
		{
			_viewBase.NotifyAction((NotifyOperator)Operation, TableName, RecID);
		}
	}
}
