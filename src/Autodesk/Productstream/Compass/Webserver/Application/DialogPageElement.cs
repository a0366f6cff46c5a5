namespace Autodesk.Productstream.Compass.Webserver.Application
{
	/// <summary>
	/// The window of a server-driven dialog: the page that shows it (under webpages/) and the values
	/// its create method hands to that page.
	/// </summary>
	public sealed class DialogPageElement : DialogElement
	{
		public readonly object[] Values;

		public DialogPageElement(WebElement creatingElement, WebUserApplication application, string title, string pageName, object[] values)
			: base(creatingElement, "Dialog", application, title ?? string.Empty)
		{
			PageName = pageName;
			Values = values;
		}
	}
}
