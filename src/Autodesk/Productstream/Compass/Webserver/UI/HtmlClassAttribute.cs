namespace Autodesk.Productstream.Compass.Webserver.UI
{
	/// <summary>
	/// CSS class names the pages give their controls (see css/dialog.css).
	/// </summary>
	public enum HtmlClassAttribute
	{
		buttonbar
	}
}
