using System.Web.UI;
using System.Web.UI.WebControls;
using Autodesk.Productstream.Compass.Webserver.UI.Pages;

namespace Autodesk.Productstream.Compass.Webserver.UI.Dialog
{
	/// <summary>
	/// The server's choice: its list (one item per line) with the start item selected; the answer
	/// is the chosen item's position, -1 when cancelled.
	/// </summary>
	public class ChoiceDialog : AnswerDialog
	{
		public static int create(ref RenderablePage page, string title, string question, string list, int start)
		{
			return (int)(open(ref page, "choicedialog.aspx", title, question, list, start) ?? -1);
		}

		protected override void createContent(Control control)
		{
			addText(control, Values[0]);
			ListBox box = new ListBox();
			box.ID = "choice";
			box.Rows = 8;
			string[] items = ((string)Values[1] ?? string.Empty).TrimEnd('\r', '\n').Split('\n');
			for (int i = 0; i < items.Length; i++)
				box.Items.Add(new ListItem(items[i].TrimEnd('\r'), i.ToString()));
			box.SelectedIndex = (int)Values[2] < items.Length ? (int)Values[2] : -1;
			control.Controls.Add(box);
			FocusControl = box;
			addButton("OK", 1);
			addButton("Cancel", 0);
		}

		protected override object getAnswer(string button)
		{
			int item;
			return button == "1" && int.TryParse(Request.Form["choice"], out item) ? item : -1;
		}
	}
}
