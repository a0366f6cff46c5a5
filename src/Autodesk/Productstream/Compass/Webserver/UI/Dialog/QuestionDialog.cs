using System.Web.UI;
using Autodesk.Productstream.Compass.Webserver.UI.Pages;

namespace Autodesk.Productstream.Compass.Webserver.UI.Dialog
{
	/// <summary>
	/// The server's question: one button per label it gives; the answer is the button's number
	/// (1 for the default label, 2 and 3 for the others).
	/// </summary>
	public class QuestionDialog : AnswerDialog
	{
		public static Compass2000Server.UI_ASKQ_ENUM create(ref RenderablePage page, string title, string question, string labelDefault, string label2, string label3)
		{
			return (Compass2000Server.UI_ASKQ_ENUM)(int)(open(ref page, "questiondialog.aspx", title, question, labelDefault, label2, label3) ?? 0);
		}

		protected override void createContent(Control control)
		{
			addText(control, Values[0]);
			addButton(label(Values[1], "OK"), 1);
			for (int i = 2; i < 4; i++)
				if (!string.IsNullOrEmpty(Values[i] as string))
					addButton((string)Values[i], i);
		}

		protected override object getAnswer(string button)
		{
			return int.Parse(button);
		}
	}
}
