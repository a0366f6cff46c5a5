/*
 * Callback with no arguments and no result.
 */
namespace Autodesk.Productstream.Compass.Webserver
{
	public delegate void VoidMethod();
}
