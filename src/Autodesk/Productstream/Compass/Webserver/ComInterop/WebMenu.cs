using Compass2000Server;
using Autodesk.Productstream.Compass.Webserver.Application;

namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	/// <summary>
	/// Used to call methods on a menu object and return it to the web
	/// </summary>
	[System.Security.SuppressUnmanagedCodeSecurity]
	public sealed class WebMenu : ComWrapper, IWebMenu
	{
		#region Constructor

		/// <summary>
		/// Compass menu object
		/// </summary>
		private IMenu Menu;
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="menu"></param>
		/// <param name="application"></param>
		public WebMenu( IMenu menu, WebUserApplication application)
			: base( menu, application)
		{
			this.Menu = menu;
		}
		/// <summary>
		/// Exposes the raw COM menu for code that must hand it back to the server.
		/// </summary>
		public IMenu ComMenu
		{
			get{ return Menu;}
		}

		#endregion Constructors
		#region Operators

		/// <summary>
		/// Operator checks for null 
		/// </summary>
		/// <param name="firstWrapper"></param>
		/// <param name="secondWrapper"></param>
		/// <returns></returns>
		public static bool operator ==( WebMenu firstWrapper, WebMenu secondWrapper)
		{
			IMenu firstMenu = null;
			IMenu secondMenu = null;

			// IsNull avoids calling this operator recursively. A null wrapper counts as wrapping a
			// null menu.
			if( !IsNull( firstWrapper))
			{
				firstMenu = firstWrapper.Menu;
			}
			if( !IsNull( secondWrapper))
			{
				secondMenu = secondWrapper.Menu;
			}
			// Equal only when both wrappers hold the same COM menu reference.
			return( firstMenu == secondMenu);
		}

		/// <summary>
		/// Operator inverse
		/// </summary>
		/// <param name="firstWrapper"></param>
		/// <param name="secondWrapper"></param>
		/// <returns></returns>
		public static bool operator !=( WebMenu firstWrapper, WebMenu secondWrapper)
		{
			return( !( firstWrapper == secondWrapper));
		}

		/// <summary>
		/// Override to get hash code
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// Hashes the wrapped menu so that the hash agrees with operator ==.
			return( Menu.GetHashCode());
		}

		/// <summary>
		/// Override equals
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals( object obj)
		{
			return( this == obj as WebMenu);
		}

		#endregion
		/// <summary>
		/// Command argument
		/// </summary>
		public string Argument
		{
			get{ return Menu.Argument;}
		}

		/// <summary>
		/// Checks to see if the menu item has a bitmap
		/// </summary>
		/// <returns></returns>
		public bool HasBitmap()
		{
			return( Menu.HasBitmap());
		}

		/// <summary>
		/// Returns to command for invoking this menu item
		/// </summary>
		public string CommandString
		{
			get{ return Menu.CommandString;}
		}

		/// <summary>
		/// Checks to see if this menu item has a submenu
		/// </summary>
		/// <returns></returns>
		public bool HasSubMenu()
		{
			return( Menu.HasSubMenu());
		}

		/// <summary>
		/// Returns the tooltip associated with this menu item
		/// </summary>
		public string TooltipText
		{
			get{ return Menu.TooltipText;}
		}

		/// <summary>
		/// Checks to see if this menu item is a separator
		/// </summary>
		/// <returns></returns>
		public bool IsSeparator()
		{
			return( Menu.IsSeparator());
		}

		/// <summary>
		/// Checks to see if this menu item has a tooltip
		/// </summary>
		/// <returns></returns>
		public bool HasTooltipText()
		{
			return( Menu.HasTooltipText());
		}

		/// <summary>
		/// Returns a submenu object wrapped
		/// </summary>
		public IWebMenu SubMenu
		{
			get
			{
				// The submenu is read as returned and handed to Types unchecked. What a null
				// submenu becomes is decided there.
				Compass2000Server.IMenu compassSubMenu = Menu.SubMenu;
				return _application.Types.GetMenu(compassSubMenu); //Causes compiler to use different overload
			}
		}

		/// <summary>
		/// Returns the bitmap associated with this menu item
		/// </summary>
		public string BitmapName
		{
			get{ return Menu.BitmapName;}
		}

		/// <summary>
		/// Returns the command id for this menu item
		/// </summary>
		public int CommandId
		{
			get{ return Menu.CommandId;}
		}

		/// <summary>
		/// returns the next menu item object wrapped
		/// </summary>
		public IWebMenu Next
		{
			get
			{
				Compass2000Server.IMenu compassNext = Menu.Next;
				// The next item is wrapped through Types, like SubMenu. HasNext reports whether there
				// is a following item.
				return _application.Types.GetMenu(compassNext); //Causes compiler to use different overload
			}
		}

		/// <summary>
		/// Check to see if this is not the end of the menu
		/// </summary>
		/// <returns></returns>
		public bool HasNext()
		{
			return( Menu.HasNext());
		}

		/// <summary>
		/// Returns the text associated with this menu item
		/// </summary>
		public string Text
		{
			get{ return Menu.Text; }
		}

		/// <summary>
		/// Returns the state of the menu item
		/// </summary>
		public MenuItemStates State
		{
			// Every WebMenu reports NotSet here, whatever the server menu holds.
			get{ return MenuItemStates.NotSet; }
		}

	}
}
