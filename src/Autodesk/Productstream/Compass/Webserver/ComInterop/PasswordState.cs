/*
 * Password field state: null, unchanged or changed, numbered 0 to 2.
 */
namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	public enum PasswordState
	{
		Null,
		Unchanged,
		Changed
	}
}
