using Autodesk.Productstream.Compass.Webserver.ComInterop;

namespace Autodesk.Productstream.Compass.Webserver.Application
{
	/// <summary>
	/// The menu and toolbar of a control window: always its first child, shown in the window's
	/// top frame by control.aspx. Its commands run on the window's last active view.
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

		/// <summary>
		/// The view whose folder gives the menus and runs their commands.
		/// </summary>
		public IWebViewBase MenuView
		{
			get { return ControlWindow.MenuElement; }
		}

		/// <summary>
		/// Runs a menu command on a worker thread, so the server may open windows and dialogs.
		/// </summary>
		public void DoMenuCommand(string menuName, int commandId)
		{
			IWebViewBase view = MenuView;
			new InteropCaller(Application).Execute(this, new System.Action<IWebViewBase, string, int>(view.Folder.DoMenuCommand), view, menuName, commandId);
		}
	}
}
