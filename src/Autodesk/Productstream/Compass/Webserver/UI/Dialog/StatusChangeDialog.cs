/*
 * Builds a drop-down from the first field of the passed view and preselects the record's current
 * value. On OK it writes the posted value into the record and saves it before the waiting call
 * gets 1. Values holds the view at 0 and the record at 1.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.Configuration.WebViews;
using Autodesk.Productstream.Compass.Webserver.UI.Pages;

namespace Autodesk.Productstream.Compass.Webserver.UI.Dialog
{
	/// <summary>
	/// Changes the record's status: the view's first field offers the values of its text list
	/// (EditFormat names it); OK writes the chosen one into the record and saves it (answer 1).
	/// </summary>
	public class StatusChangeDialog : AnswerDialog
	{
		public static int create(ref RenderablePage page, WebView view, IWebRecord record)
		{
			// Cancel and a missing answer both give the caller 0.
			return (int)(open(ref page, "statuschangedialog.aspx", record.Substitute(GlobalFunctions.TryGetString(view, "Title", string.Empty)), view, record) ?? 0);
		}

		private Configuration.WebViews.ListView.Field field
		{
			// Each read builds a new ListView, so the field is looked up afresh wherever it is
			// used.
			get { return new Configuration.WebViews.ListView((WebView)Values[0], WebUser).Fields[0]; }
		}

		private IWebRecord record
		{
			get { return (IWebRecord)Values[1]; }
		}

		protected override void createContent(Control control)
		{
			addText(control, field.Caption);
			DropDownList list = new DropDownList();
			list.ID = "status";
			GlobalFunctions.fillListControl(list, record.Folder, field.EditFormat);
			// The field name is FieldValue without its leading '#'; a current value not among the
			// items leaves the list's default selection.
			ListItem current = list.Items.FindByValue(record.GetValue(field.FieldValue.TrimStart('#')) as string);
			if (current != null)
				current.Selected = true;
			control.Controls.Add(list);
			FocusControl = list;
			addButton("OK", 1);
			addButton("Cancel", 0);
		}

		protected override object getAnswer(string button)
		{
			if (button != "1")
				return 0;
			// getAnswer writes and saves the record here, inside the posting request, before the
			// answer reaches the waiting call.
			record.SetValue(field.FieldValue.TrimStart('#'), Request.Form["status"]);
			record.Update();
			return 1;
		}
	}
}
