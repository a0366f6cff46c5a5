/*
 * Shows the server's message above a full-width text box with two submit buttons whose captions
 * the server may set, and returns the typed text to the waiting call through AnswerDialog's modal
 * flow.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using Autodesk.Productstream.Compass.Webserver.UI.Pages;

namespace Autodesk.Productstream.Compass.Webserver.UI.Dialog
{
	/// <summary>
	/// The server's input box: the answer is the typed text, or null when cancelled or left empty.
	/// </summary>
	public class InputDialog : AnswerDialog
	{
		public static string create(ref RenderablePage page, string title, string message, string labelOk, string labelCancel)
		{
			// Values keeps this order: the message at 0, the OK caption at 1 and the Cancel
			// caption at 2.
			return (string)open(ref page, "inputdialog.aspx", title, message, labelOk, labelCancel);
		}

		protected override void createContent(Control control)
		{
			addText(control, Values[0]);
			TextBox text = new TextBox();
			text.ID = "text";
			text.Width = Unit.Percentage(100);
			control.Controls.Add(text);
			FocusControl = text;
			// A null or empty caption falls back to OK or Cancel; getAnswer only tests the values
			// 1 and 0.
			addButton(label(Values[1], "OK"), 1);
			addButton(label(Values[2], "Cancel"), 0);
		}

		protected override object getAnswer(string button)
		{
			string text = Request.Form["text"];
			return button == "1" && !string.IsNullOrEmpty(text) ? text : null;
		}
	}
}
