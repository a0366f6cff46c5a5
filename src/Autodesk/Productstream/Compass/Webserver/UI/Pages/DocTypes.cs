/*
 * HTML 4.01 doctype declarations, transitional and frameset, ready to write at the top of a page.
 */
namespace Autodesk.Productstream.Compass.Webserver.UI.Pages {

	public struct DocTypes {
		public const string Transitional = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\" \"http://www.w3.org/TR/html4/loose.dtd\">";
		public const string Frameset = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Frameset//EN\" \"http://www.w3.org/TR/html4/frameset.dtd\">";
	}
}
