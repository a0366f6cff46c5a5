/*
 * Anything that can hand back the web user application it belongs to.
 */
using Autodesk.Productstream.Compass.Webserver.ComInterop;

namespace Autodesk.Productstream.Compass.Webserver.Application {
	public interface IWebObject {
		WebUserApplication WebUserApplication {get;}
	}
}
