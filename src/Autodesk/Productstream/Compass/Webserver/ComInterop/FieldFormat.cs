/*
 * Input formats a field may accept, numbered from zero in declared order.
 */
namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	public enum FieldFormat
	{
		TextUpper,
		TextBoth,
		Float,
		VariousUpper,
		Everything,
		Integer,
		Date
	}
}
