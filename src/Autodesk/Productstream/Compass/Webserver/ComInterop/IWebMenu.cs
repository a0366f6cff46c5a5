/*
 * Menu item in a linked chain: Next walks to siblings, SubMenu descends a level, and ComMenu
 * exposes the underlying COM menu.
 */
using Compass2000Server;

namespace Autodesk.Productstream.Compass.Webserver.ComInterop {
	public interface IWebMenu {
		IMenu ComMenu {get;}
		string Argument {get;}
		bool HasBitmap();
		string CommandString {get;}
		bool HasSubMenu();
		string TooltipText {get;}
		bool IsSeparator();
		bool HasTooltipText();
		IWebMenu SubMenu {get;}
		string BitmapName {get;}
		int CommandId {get;}
		IWebMenu Next {get;}
		bool HasNext();
		string Text {get;}
		MenuItemStates State {get;}
	}
}
