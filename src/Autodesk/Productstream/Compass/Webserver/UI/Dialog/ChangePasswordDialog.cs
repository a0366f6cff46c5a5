using System.Web.UI;
using System.Web.UI.WebControls;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.UI.Pages;

namespace Autodesk.Productstream.Compass.Webserver.UI.Dialog
{
	/// <summary>
	/// Asks for the old password and twice for the new one. The answer is { 0, new, old }, with a
	/// fourth element, the message to show, when the new one is too short or typed differently;
	/// { -1 } when cancelled.
	/// </summary>
	public class ChangePasswordDialog : AnswerDialog
	{
		private static readonly string[] fields = { "old", "new", "confirm" };

		public static object[] create(ref RenderablePage page, IWebFolder folder, IWebRecord record, int minLength)
		{
			return (object[])open(ref page, "changepassworddialog.aspx", page.WebUser.GetText("PWD5001"), minLength) ?? new object[] { -1 };
		}

		protected override void createContent(Control control)
		{
			Table table = new Table();
			for (int i = 0; i < fields.Length; i++)
			{
				TextBox box = new TextBox();
				box.ID = fields[i];
				box.TextMode = TextBoxMode.Password;
				TableRow row = new TableRow();
				row.Cells.Add(new TableCell());
				row.Cells.Add(new TableCell());
				row.Cells[0].Text = WebUser.GetText("PWD500" + (i + 2));
				row.Cells[1].Controls.Add(box);
				table.Rows.Add(row);
				if (i == 0)
					FocusControl = box;
			}
			control.Controls.Add(table);
			addButton("OK", 1);
			addButton("Cancel", 0);
		}

		protected override object getAnswer(string button)
		{
			string old = Request.Form["old"], password = Request.Form["new"] ?? string.Empty;
			if (button != "1")
				return new object[] { -1 };
			if (password.Length < (int)Values[0])
				return new object[] { 0, password, old, string.Format(WebUser.GetText("PWD5005"), Values[0]) };
			if (password != Request.Form["confirm"])
				return new object[] { 0, password, old, WebUser.GetText("PWD5006") };
			return new object[] { 0, password, old };
		}
	}
}
