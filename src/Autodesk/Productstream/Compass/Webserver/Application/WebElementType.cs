namespace Autodesk.Productstream.Compass.Webserver.Application
{
	/// <summary>
	/// Kinds of window element; the name is handed on as the element's type string.
	/// </summary>
	public enum WebElementType
	{
		EditWindow
	}
}
