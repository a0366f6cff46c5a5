/*
 * XML prolog followed by the XHTML 1.0 Transitional doctype, as one string.
 */
namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
	public struct XHtmlDocType
	{
		public const string Transitional = "<?xml version=\"1.0\" ?><!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">";
	}
	}
