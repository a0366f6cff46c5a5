using System.IO;
using System.Web;
using System.Web.UI;
using Autodesk.Productstream.Compass.Webserver.UI.Pages;

namespace Autodesk.Productstream.Compass.Webserver.UI.Dialog
{
	/// <summary>
	/// The server's file dialog: the user uploads a file, which is stored in the session's work
	/// folder; the answer is its path there, or null when cancelled or no file was chosen.
	/// </summary>
	public class FileDialog : AnswerDialog
	{
		public static string create(ref RenderablePage page, string title, string message, string path, string extension, Compass2000Server.UI_FILE_DIALOG_FLAG flags)
		{
			return (string)open(ref page, "filedialog.aspx", title, message, extension);
		}

		protected override void createContent(Control control)
		{
			pageForm.Enctype = "multipart/form-data";
			addText(control, Values[0]);
			control.Controls.Add(new LiteralControl("<input type=\"file\" name=\"file\" accept=\"" + HttpUtility.HtmlAttributeEncode(Values[1] as string) + "\">"));
			addButton("OK", 1);
			addButton("Cancel", 0);
		}

		protected override object getAnswer(string button)
		{
			HttpPostedFile file = Request.Files["file"];
			if (button != "1" || file == null || Path.GetFileName(file.FileName).Length == 0)
				return null;
			string path = Path.Combine(WorkDirectory, Path.GetFileName(file.FileName));
			file.SaveAs(path);
			return path;
		}
	}
}
