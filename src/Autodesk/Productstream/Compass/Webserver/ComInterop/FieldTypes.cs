/*
 * Kinds of field content, numbered from zero in declared order.
 */
namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{

	public enum FieldTypes
	{
		Text,
		Field,
		Image,
		Picture,
		FieldSpecific
	}
}
