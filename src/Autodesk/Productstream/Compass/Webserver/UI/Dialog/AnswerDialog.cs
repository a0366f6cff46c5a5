using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.UI.Pages;

namespace Autodesk.Productstream.Compass.Webserver.UI.Dialog
{
	/// <summary>
	/// A dialog that a server call opens as a layer and waits for: the page shows the values the
	/// create method gave, a button posts "answer", and what getAnswer makes of it goes back to the
	/// waiting call.
	/// </summary>
	public abstract class AnswerDialog : Dialog
	{
		protected AnswerDialog()
		{
			// A layer has no browser window of its own whose closing must be reported.
			closeWindowOnLoad = false;
		}

		/// <summary>
		/// Opens the window modally and returns its answer; while the call waits, the window is on
		/// the modal stack, so requests to other windows are refused.
		/// </summary>
		protected static object open(ref RenderablePage page, string pageName, string title, params object[] values)
		{
			DialogPageElement element = new DialogPageElement(page.WebElement, page.WebUserApplication, title, pageName, values);
			try
			{
				return page.ModalWindowOpen(element, ref page, "layer");
			}
			finally
			{
				element.Dispose();
			}
		}

		protected object[] Values
		{
			get { return ((DialogPageElement)WebElement).Values; }
		}

		protected override void createBodyContent(Control control)
		{
			base.createBodyContent(control);
			string button = Request.Form["answer"];
			if (button == null)
			{
				createContent(control);
				return;
			}
			returnedModal = true;
			ReturnFromModalWindow(getAnswer(button), "layer");
			HideContent();
		}

		protected abstract void createContent(Control control);

		/// <summary>The answer for the pressed button's value and the posted fields.</summary>
		protected abstract object getAnswer(string button);

		protected static void addText(Control control, object text)
		{
			control.Controls.Add(new LiteralControl("<p>" + HttpUtility.HtmlEncode(text as string).Replace("\n", "<br>") + "</p>"));
		}

		protected void addButton(string text, object value)
		{
			if (buttonBar.Rows.Count == 0)
				buttonBar.Rows.Add(new TableRow());
			TableCell cell = new TableCell();
			cell.Controls.Add(new LiteralControl(string.Format("<button type=\"submit\" name=\"answer\" value=\"{0}\">{1}</button>", value, HttpUtility.HtmlEncode(text))));
			buttonBar.Rows[0].Cells.Add(cell);
		}

		/// <summary>The label, or the fallback when the server gave none.</summary>
		protected static string label(object text, string fallback)
		{
			return string.IsNullOrEmpty(text as string) ? fallback : (string)text;
		}
	}
}
