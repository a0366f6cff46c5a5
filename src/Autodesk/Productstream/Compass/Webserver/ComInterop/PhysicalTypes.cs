/*
 * Storage type of a value: string, number or date, numbered 0 to 2.
 */
namespace Autodesk.Productstream.Compass.Webserver.ComInterop {
	public enum PhysicalTypes {
		String,
		Number,
		Date
	}
}
