namespace Autodesk.Productstream.Compass.Webserver.Application
{
	/// <summary>
	/// The menu and toolbar of a control window: always its first child, shown in the window's
	/// top frame by control.aspx.
	/// </summary>
	public class ControlElement : WebElement
	{
		public ControlElement(ControlWindowElement window)
			: base("Control", window)
		{
			PageName = "control.aspx";
		}

		public ControlWindowElement ControlWindow
		{
			get { return (ControlWindowElement)ParentNode; }
		}
	}
}
