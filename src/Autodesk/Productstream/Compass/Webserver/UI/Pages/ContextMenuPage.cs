using System;
using System.Text;
using System.Web;
using System.Web.UI;
using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.Request;

namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
	/// <summary>
	/// The context menu that openContextMenu loads into a view's contextMenuFrame: the menu of
	/// the record (recid), of the view (recid -1) or of a special key, at the clicked position.
	/// Choosing an item runs the server's menu command (the items of a special menu go to the view's
	/// ExecuteContextMenu), hides the menu and reloads the frames that changed, the view's own frame
	/// (this page's parent) included.
	/// </summary>
	public class ContextMenuPage : BodyPage
	{
		protected override void createBodyContent(Control control)
		{
			ViewElement view = ViewElement;
			string special = Request.QueryString[RequestDefines.SpecialKey] ?? string.Empty;
			int recordId, command;
			if (!int.TryParse(Request.QueryString[RequestDefines.RecordId], out recordId))
				recordId = -1;
			string query = string.Format("contextmenu.aspx?{0}={1}&{2}={3}&{4}={5}", RequestDefines.StructureId, WebElement.StructureId,
				RequestDefines.SpecialKey, HttpUtility.UrlEncode(special), RequestDefines.RecordId, recordId);
			if (int.TryParse(Request.QueryString["cmd"], out command))
			{
				AddStartupScript("hide_menu", "parent.hideContextMenu();");
				if (special.Length > 0)
				{
					view.ExecuteContextMenu(this, command);
					return;
				}
				// An item of the record's or the view's menu runs on a worker thread, so the server
				// may open windows and dialogs.
				string itemMenu = view.GetContextMenuName(recordId);
				IWebRecord itemRecord = recordId < 0 ? null : view.GetRecordFromId(recordId);
				InteropCaller caller = new InteropCaller(view.Application);
				if (itemRecord == null)
					caller.Execute(view, new Action<IWebViewBase, string, int>(view.Folder.DoMenuCommand), view, itemMenu, command);
				else
					caller.Execute(view, new Action<IWebRecord, IWebSelection, string, int>(view.Folder.DoMenuCommandRec), itemRecord, view.get_Selected(view), itemMenu, command);
				return;
			}

			string menuName = special.Length > 0 ? special : view.GetContextMenuName(recordId);
			IWebMenu menu = menuName.Length == 0 ? null : view.GetContextMenu(menuName);
			IWebRecord record = recordId < 0 ? null : view.GetRecordFromId(recordId);
			RegisterStyleSheet("body { background: transparent; } .contextmenu { position: absolute; background: buttonface; border: 1px solid gray; }"
				+ ".contextmenu ul { list-style: none; margin: 0; padding: 2px; } .contextmenu li { position: relative; white-space: nowrap; padding: 1px 8px; }"
				+ ".contextmenu li ul { display: none; position: absolute; left: 100%; top: 0; background: buttonface; border: 1px solid gray; }"
				+ ".contextmenu li:hover > ul { display: block; } .contextmenu .disabled { color: graytext; }");
			StringBuilder html = new StringBuilder();
			html.AppendFormat("<div class=\"contextmenu\" style=\"left:{0}px;top:{1}px\">", toInt(Request.QueryString["x"]), toInt(Request.QueryString["y"]));
			if (menu != null)
			{
				ControlPage.RenderMenu(html, menu, delegate(IWebMenu entry)
				{
					if (special.Length > 0)
						return true;
					int state = record == null ? view.Folder.GetChkMenuCommand(view, menuName, entry.CommandId)
						: view.Folder.GetChkMenuCommandRec(record, view.get_Selected(view), menuName, entry.CommandId);
					return (MenuItemStates)state != MenuItemStates.Disabled;
				}, query + "&cmd=");
			}
			html.Append("</div>");
			control.Controls.Add(new LiteralControl(html.ToString()));
			// A click beside the menu closes it.
			AddStartupScript("close_menu", "document.body.onclick = function(e) { if ((e || window.event).target == document.body) parent.hideContextMenu(); };");
			base.createBodyContent(control);
		}

		private static int toInt(string value)
		{
			int result;
			return int.TryParse(value, out result) ? result : 0;
		}

		/// <summary>
		/// The view this menu belongs to is this page's parent, so it is reloaded there too.
		/// </summary>
		protected override void RenderRefresh(WebElement element)
		{
			_renderRefresh(element);
		}

		/// <summary>
		/// Frame paths are found from the view's frame, which is this page's parent.
		/// </summary>
		protected override string GetJavaScriptFrame(WebElement element, out string windowReference)
		{
			windowReference = null;
			if (element == WebElement)
				return "parent";
			string frame = base.GetJavaScriptFrame(element, out windowReference);
			return windowReference == null && frame != null ? "parent." + frame : frame;
		}
	}
}
