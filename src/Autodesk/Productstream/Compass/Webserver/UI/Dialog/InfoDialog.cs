using System.Reflection;
using System.Web.UI;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.UI.Pages;

namespace Autodesk.Productstream.Compass.Webserver.UI.Dialog
{
	/// <summary>
	/// Version and licence information: the web assembly's name and version, the server's version
	/// text, the user and database, and the licence text (CompassVersion).
	/// </summary>
	public class InfoDialog : AnswerDialog
	{
		public static int create(ref RenderablePage page, IWebFolder folder, IWebRecord record)
		{
			return (int)(open(ref page, "infodialog.aspx", "Info") ?? 1);
		}

		protected override void createContent(Control control)
		{
			addText(control, CompassVersion.getAssemblyName() + " " + Assembly.GetExecutingAssembly().GetName().Version);
			addText(control, "Server " + CompassVersion.getCompassServerVersion(WebUser));
			addText(control, CompassVersion.getCompassUserID(WebUser) + " @ " + CompassVersion.getCompassConnectString(WebUser));
			control.Controls.Add(new LiteralControl(CompassVersion.getLicenseInfoString(WebUser)));
			addButton("OK", 1);
		}

		protected override object getAnswer(string button)
		{
			return 1;
		}
	}
}
