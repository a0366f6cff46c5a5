/*
 * Presents in-memory menu data through the IWebMenu interface. WebMenuData holds one entry and its
 * nested children. WebMenuEnumerator stands on one position of a WebMenuData array and answers
 * every query from that entry. It creates a fresh enumerator for Next and a SpecialWebMenu for the
 * children. SpecialWebMenu exposes a whole array as a menu by forwarding every member to an
 * enumerator on its first entry, so walking a menu alternates between these two classes without
 * changing either. TextDefines groups string constants for configuration names.
 */
namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
    sealed public class SpecialWebMenu : IWebMenu
    {
        #region SpecialWebMenu Members
        /// <summary>
        /// A new enumerator at index 0 is built on every read. With Items null or empty it returns
        /// null, and every forwarding member below then throws NullReferenceException, so Items
        /// must hold at least one entry before any member is used.
        /// </summary>
        private WebMenuEnumerator FirstMenu
        {
            get
            {
                WebMenuEnumerator retVal = null;

                if (Items != null && Items.Length > 0)
                {
                    retVal = new WebMenuEnumerator(0, Items);
                }

                return retVal;
            }
        }

        public string Argument
        {
            get
            {
                return FirstMenu.Argument;
            }
        }

        public bool HasBitmap()
        {
            return FirstMenu.HasBitmap();
        }

        public string CommandString
        {
            get
            {
                return FirstMenu.CommandString;
            }
        }

        public bool HasSubMenu()
        {
            return FirstMenu.HasSubMenu();
        }

        public string TooltipText
        {
            get
            {
                return FirstMenu.TooltipText;
            }
        }

        public bool IsSeparator()
        {
            return FirstMenu.IsSeparator();
        }

        public bool HasTooltipText()
        {
            return FirstMenu.HasTooltipText();
        }

        public IWebMenu SubMenu
        {
            get
            {
                return FirstMenu.SubMenu;
            }
        }

        public string BitmapName
        {
            get
            {
                return FirstMenu.BitmapName;
            }
        }

        public int CommandId
        {
            get
            {
                return FirstMenu.CommandId;
            }
        }

        /// <summary>
        /// This yields the enumerator for Items[1], or null when Items has a single entry.
        /// </summary>
        public IWebMenu Next
        {
            get
            {
                return FirstMenu.Next;
            }
        }

        public Compass2000Server.IMenu ComMenu
        {
            get
            {
                return FirstMenu.ComMenu;
            }
        }

        public bool HasNext()
        {
            return FirstMenu.HasNext();
        }

        public string Text
        {
            get
            {
                return FirstMenu.Text;
            }
        }

        public MenuItemStates State
        {
            get
            {
                return FirstMenu.State;
            }
        }
        
        /// <summary>
        /// Items is a public field rather than a constructor argument, so it is assigned after
        /// construction, as WebMenuEnumerator.SubMenu does.
        /// </summary>
        public WebMenuData[] Items;

        #endregion
    }

    public sealed class WebMenuData
    {
        public string BitmapName;
        public string ToolTipText;
        public bool IsSeperator;
        /// <summary>
        /// Entries are enabled unless State is set explicitly.
        /// </summary>
        public MenuItemStates State = MenuItemStates.Enabled;
        public int Id;
        public string Text;
        /// <summary>
        /// Holds the child entries; null or an empty array both mean the entry has no submenu.
        /// </summary>
        public WebMenuData[] Items;
    }

    public sealed class WebMenuEnumerator : IWebMenu
    {
        #region WebMenuEnumerator Members
        /// <summary>
        /// The entry is read at once, so arrayIndex must lie within 0 to Length - 1, or
        /// IndexOutOfRangeException is thrown. The array is kept by reference, not copied.
        /// </summary>
        public WebMenuEnumerator(int arrayIndex, WebMenuData[] dataArray)
        {
            _dataArray = dataArray;
            index = arrayIndex;
            _data = _dataArray[index];
        }

        /// <summary>
        /// For array-backed entries, Argument, CommandString and ComMenu always return null; only
        /// the data fields carry content.
        /// </summary>
        public string Argument
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// A null or empty BitmapName both count as having no bitmap.
        /// </summary>
        public bool HasBitmap()
        {
            return (BitmapName != null && BitmapName.Length > 0);
        }

        public string CommandString
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Each call builds and then discards a SpecialWebMenu through SubMenu.
        /// </summary>
        public bool HasSubMenu()
        {
            return (SubMenu != null);
        }

        public string TooltipText
        {
            get
            {
                return _data.ToolTipText;
            }
        }

        public bool IsSeparator()
        {
            return _data.IsSeperator;
        }

        public bool HasTooltipText()
        {
            return (_data.ToolTipText != null && _data.ToolTipText.Length > 0);
        }

        public IWebMenu SubMenu
        {
            get
            {
                IWebMenu retVal = null;

                // An empty child array is treated like a null one, so callers never receive a
                // SpecialWebMenu whose members would throw.
                if (_data.Items != null && _data.Items.Length != 0)
                {
                    retVal = new SpecialWebMenu();
                    ((SpecialWebMenu)retVal).Items = _data.Items;
                }

                return retVal;
            }
        }

        public string BitmapName
        {
            get
            {
                return _data.BitmapName;
            }
        }

        public int CommandId
        {
            get
            {
                return _data.Id;
            }
        }

        public IWebMenu Next
        {
            get
            {
                IWebMenu retVal = null;

                if (HasNext())
                {
                    // The new enumerator stands on the following entry; this one stays where it is.
                    retVal = new WebMenuEnumerator(index + 1,_dataArray);
                }

                return retVal;
            }
        }

        public Compass2000Server.IMenu ComMenu
        {
            get
            {
                return null;
            }
        }

        public bool HasNext()
        {
            // For a three-entry array, index 1 gives 2 < 3, which is true, while index 2 gives 3 <
            // 3, which is false, so Next returns null on the last entry.
            return (index + 1 < _dataArray.Length);
        }

        public string Text
        {
            get
            {
                return _data.Text;
            }
        }

        public MenuItemStates State
        {
            get
            {
                return _data.State;
            }
        }

        /// <summary>
        /// The entry is captured in the constructor. Replacing the array slot later is not seen,
        /// but edits to that entry's fields are.
        /// </summary>
        private WebMenuData _data;
        private WebMenuData[] _dataArray;
        private int index;
        #endregion
    }

	public class TextDefines
	{
		/// <summary>
		/// Each constant's value is spelled exactly like its field name.
		/// </summary>
		public class Configuration
		{
			public const string LastFolder = "LastFolder";
			public const string FilterPrefix = "FilterPrefix";
			public const string FolderName = "FolderName";
            public const string GuiViewCondition = "GuiViewCondition";
            public const string ViewLast = "ViewLast";
        }
	}
}
