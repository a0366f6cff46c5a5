using System.Web.UI;
using Autodesk.Productstream.Compass.Webserver.Application;

namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
	/// <summary>
	/// Page of a control window's ControlElement: the window's menu bar and toolbar.
	/// </summary>
	public class ControlPage : BodyPage
	{
		protected ControlElement ControlElement
		{
			get { return (ControlElement)WebElement; }
		}

		protected override void createBodyContent(Control control)
		{
			base.createBodyContent(control);
		}
	}
}
