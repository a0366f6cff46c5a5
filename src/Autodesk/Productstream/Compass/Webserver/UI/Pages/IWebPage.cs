/*
 * Page that exposes the web element it renders, plus its web user application.
 */
using System.Web;
using System.Web.UI;

using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.Configuration.WebViews;

namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
	public interface IWebPage : IWebObject
	{
		WebElement WebElement {get;}
	}
}
