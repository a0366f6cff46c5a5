/*
 * Serves the menu bar of a control window. A menu command named in the query string runs first, so
 * the menus rendered afterwards show the enabled states the command left behind. The main menu and
 * the toolbar of the window's root view are rendered against the element's MenuView. Each enabled
 * item becomes a link carrying stid, menu and cmd back to this page.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.ComInterop;

namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
	/// <summary>
	/// Page of a control window's ControlElement: the window's main menu and toolbar from the
	/// server's menus. An item is a link back to this page with the menu name and command id;
	/// the command runs on the window's last active view and the changed frames are reloaded.
	/// </summary>
	public class ControlPage : BodyPage
	{
		protected ControlElement ControlElement
		{
			// Throws InvalidCastException if the page is bound to any other kind of element.
			get { return (ControlElement)WebElement; }
		}

		protected override void createBodyContent(Control control)
		{
			string menu = Request.QueryString["menu"];
			int command;
			// A command runs only when menu is present and cmd parses as an int. A request such as
			// ?menu=Main&cmd=x only renders.
			if (menu != null && int.TryParse(Request.QueryString["cmd"], out command))
			{
				ControlElement.DoMenuCommand(menu, command);
			}
			RegisterStyleSheet(".menubar a, .menubar span { padding: 0 6px; white-space: nowrap; }"
				+ ".menubar .disabled { color: graytext; } .menubar li { display: inline-block; position: relative; }"
				+ ".menubar ul { list-style: none; margin: 0; padding: 0; display: inline; }"
				+ ".menubar li ul { display: none; position: absolute; left: 0; top: 100%; background: buttonface; border: 1px solid gray; z-index: 5; }"
				+ ".menubar li:hover > ul { display: block; } .menubar li li { display: block; }");
			StringBuilder html = new StringBuilder("<div class=\"menubar\">");
			IWebViewBase view = ControlElement.MenuView;
			// Without a view or its folder, only the empty menubar div is written.
			if (view != null && view.Folder != null)
			{
				renderMenu(html, view, ControlElement.ControlWindow.RootView.MainMenu);
				renderMenu(html, view, ControlElement.ControlWindow.RootView.Toolbar);
			}
			html.Append("</div>");
			control.Controls.Add(new LiteralControl(html.ToString()));
			base.createBodyContent(control);
		}

		private void renderMenu(StringBuilder html, IWebViewBase view, string menuName)
		{
			// A root view without a main menu or toolbar name skips that part.
			if (menuName == null || menuName.Length == 0)
				return;
			IWebMenu menu = null;
			// A COMException while loading the menu is treated as no menu, so that menu is
			// silently left out.
			try
			{
				menu = view.Folder.GetMenu(view, menuName);
			}
			catch (System.Runtime.InteropServices.COMException)
			{
			}
			if (menu != null)
				renderItems(html, view, menuName, menu);
		}

		private void renderItems(StringBuilder html, IWebViewBase view, string menuName, IWebMenu item)
		{
			// An item counts as enabled unless GetChkMenuCommand's state equals
			// MenuItemStates.Disabled. The URL ends in cmd= so RenderMenu can append the id. For
			// example, stid 7 and menu "Main Menu" give control.aspx?stid=7&menu=Main+Menu&cmd=,
			// then &cmd=12 for command 12.
			RenderMenu(html, item,
				delegate(IWebMenu entry) { return (MenuItemStates)view.Folder.GetChkMenuCommand(view, menuName, entry.CommandId) != MenuItemStates.Disabled; },
				string.Format("control.aspx?stid={0}&menu={1}&cmd=", WebElement.StructureId, HttpUtility.UrlEncode(menuName)));
		}

		/// <summary>
		/// Writes a menu as nested lists; an enabled item links to commandUrl plus its id.
		/// </summary>
		internal static void RenderMenu(StringBuilder html, IWebMenu item, Predicate<IWebMenu> isEnabled, string commandUrl)
		{
			html.Append("<ul>");
			// Walks one level of sibling items through Next and recurses into submenus. Separators
			// become "|". Submenu headers are always plain text, whatever their state. Disabled
			// items are greyed spans, and only enabled leaf items become links.
			while (item != null)
			{
				string text = HttpUtility.HtmlEncode(item.Text);
				html.Append("<li>");
				if (item.IsSeparator())
					html.Append("<span>|</span>");
				else if (item.HasSubMenu())
				{
					html.Append("<span>").Append(text).Append("</span>");
					RenderMenu(html, item.SubMenu, isEnabled, commandUrl);
				}
				else if (!isEnabled(item))
					html.Append("<span class=\"disabled\">").Append(text).Append("</span>");
				else
					html.AppendFormat("<a href=\"{0}{1}\" title=\"{2}\">{3}</a>", HttpUtility.HtmlAttributeEncode(commandUrl), item.CommandId,
						HttpUtility.HtmlAttributeEncode(item.HasTooltipText() ? item.TooltipText : item.Text), text);
				html.Append("</li>");
				// HasNext is checked first so that the walk stops at the last sibling.
				item = item.HasNext() ? item.Next : null;
			}
			html.Append("</ul>");
		}
	}
}
