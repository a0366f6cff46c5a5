/*
 * Named, disposable view bound to a folder that can reach its web user application and its base
 * view.
 */
using System;
using System.Web;

using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.ComInterop;

namespace Autodesk.Productstream.Compass.Webserver.Configuration.WebViews {
	public interface IWebView : IWebObject, IDisposable {
		string Name {get;set;}
		IWebFolder Folder {get;set;}
		IWebView BaseView {get;}
	}
}
