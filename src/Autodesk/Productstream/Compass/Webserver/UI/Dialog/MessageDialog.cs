using System.Web.UI;
using Autodesk.Productstream.Compass.Webserver.UI.Pages;

namespace Autodesk.Productstream.Compass.Webserver.UI.Dialog
{
	/// <summary>
	/// The server's message box: the text and the buttons its type (MessageBoxDefines) names; the
	/// answer is the pressed button's id (1 OK, 2 Cancel, 3 Abort, 4 Retry, 5 Ignore, 6 Yes, 7 No).
	/// </summary>
	public class MessageDialog : AnswerDialog
	{
		private static readonly string[] buttons = { "OK=1", "OK=1 Cancel=2", "Abort=3 Retry=4 Ignore=5", "Yes=6 No=7 Cancel=2", "Yes=6 No=7", "Retry=4 Cancel=2" };

		public static int create(ref RenderablePage page, string title, string message, int type)
		{
			return (int)(open(ref page, "messagedialog.aspx", title, message, type) ?? 2);
		}

		protected override void createContent(Control control)
		{
			addText(control, Values[0]);
			int set = (int)Values[1] & 0xF;
			foreach (string button in buttons[set < buttons.Length ? set : 0].Split(' '))
				addButton(button.Split('=')[0], button.Split('=')[1]);
		}

		protected override object getAnswer(string button)
		{
			return int.Parse(button);
		}
	}
}
