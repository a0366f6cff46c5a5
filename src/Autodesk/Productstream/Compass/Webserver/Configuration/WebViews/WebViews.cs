using System;
using Autodesk.Productstream.Compass.Webserver.ComInterop;

namespace Autodesk.Productstream.Compass.Webserver.Configuration.WebViews {
	/// <summary>
	/// This class will preprocess the configuration of a window view. All parameters are global across the host system.
	/// </summary>
	public sealed class WindowView {
		/// <summary>
		/// Keys read from the window view component; the getters return null or -1 when a key is
		/// absent, so callers must treat -1 as "not configured" rather than as a coordinate or
		/// size.
		/// </summary>
		private const string IconText="Icon";
		private const string TitleText="Title";
		private const string ToolBarText="ToolBar";
		private const string PositionXText="PositionX";
		private const string PositionYText="PositionY";
		private const string SizeXText="SizeX";
		private const string SizeYText="SizeY";
		private WebConfigurationComponent CompassComponent;
		/// <summary>
		/// Constructor of this class.
		/// </summary>
		/// <param name="view">The configuration component containing the window view configuration.</param>
		public WindowView(WebView view) {
			CompassComponent=view;
		}
		/// <summary>
		/// Icon path of the window configuration. The path is relative to the path of the webserver's htdocs directory.
		/// </summary>
		public string Icon {
			get {
				return GlobalFunctions.TryGetString(CompassComponent, IconText, null);
			}
		}
		/// <summary>
		/// Window title configuration.
		/// </summary>
		public string Title {
			get {
				return GlobalFunctions.TryGetString(CompassComponent, TitleText, null);
			}
		}
		/// <summary>
		/// Toolbar name to use. null for default toolbar.
		/// </summary>
		public string ToolBar {
			get {
				return GlobalFunctions.TryGetString(CompassComponent, ToolBarText, null);
			}
		}
		/// <summary>
		/// Horizontal position of the window view within the host window when opened.
		/// </summary>
		public int X {
			get {
				return GlobalFunctions.getInt(CompassComponent, PositionXText, -1);
			}
		}
		/// <summary>
		/// Vertical position of the window view within the host window when opened.
		/// </summary>
		public int Y {
			get {
				return GlobalFunctions.getInt(CompassComponent, PositionYText, -1);
			}
		}
		/// <summary>
		/// Horizontal size of the window view within the host window when opened.
		/// </summary>
		public int Width {
			get {
				return GlobalFunctions.getInt(CompassComponent, SizeXText, -1);
			}
			// Only width and height are writable, so a resized window can be persisted while
			// position, icon, title and toolbar stay read-only here.
			set {
				GlobalFunctions.setInt(CompassComponent, SizeXText, value);
			}
		}
		/// <summary>
		/// Vertical size of the window view within the host window when opened.
		/// </summary>
		public int Height {
			get {
				return GlobalFunctions.getInt(CompassComponent, SizeYText, -1);
			}
			set {
				GlobalFunctions.setInt(CompassComponent, SizeYText, value);
			}
		}
	}
	/// <summary>
	/// This class will preprocess the root view configuration of the webserver. Parameters will be
	/// global accross the host system.
	/// </summary>
	public sealed class RootView {
		private const string SendNotificationText="SendNotifications";
		private const string CloseFunctionText="CloseOnlyFunc";
		private const string CloseDefaultText="m_CloseOnly";
		private const string MainMenuText="MainMenu";
		private const string ToolbarText="ToolBar";
		public WebView webView;
		/// <summary>
		/// Constructor of this class. 
		/// </summary>
		/// <param name="compassWebView">The configuration component containing the root view configuration.</param>
		public RootView(WebView compassWebView) {
			webView=compassWebView;
		}
		/// <summary>
		/// Should the host system receive notification events from the webserver.
		/// </summary>
		public bool SendNotifications {
			get {
				return GlobalFunctions.getBool(webView,SendNotificationText,false);
			}
		}
		/// <summary>
		/// Name of the native close function for "Close only" closing of the window.
		/// </summary>
		public string CloseFunctionName {
			get {
				return GlobalFunctions.TryGetString(webView,CloseFunctionText,CloseDefaultText);
			}
		}
		/// <summary>
		/// Defaults to "#AIMKEY" when the key is missing; the setter writes the value straight back
		/// to the root view component.
		/// </summary>
		public string FilterPrefix {
			get{return GlobalFunctions.TryGetString(webView,"FilterPrefix","#AIMKEY");}
			set{GlobalFunctions.setString(webView,"FilterPrefix",value);}
		}
		public string MainMenu {
			get{return GlobalFunctions.TryGetString(webView,MainMenuText,null);}
		}
		public string Toolbar {
			get{return GlobalFunctions.TryGetString(webView,ToolbarText,null);}
		}
		/// <summary>
		/// The current configuration folder. Can be initialized with the folder the host uses. For the initial webserver start.
		/// </summary>
		public IWebRecord LastRecord {
			get{
				IWebFolder folder =  webView.Folder;
				// No folder configured means there is nothing to query, so the caller falls back
				// to its default folder.
				if(folder == null){
					return null;
				}
				IWebSelection sel = folder.CreateSelection();
				try {
					string LastFolderValue=GlobalFunctions.TryGetString(webView,"LastFolder", null);
					// An empty or missing stored clause leaves the selection unrestricted, so the
					// first record of the whole folder is returned.
					if((LastFolderValue!=null)&&(LastFolderValue.Length>0)){
						sel.And(LastFolderValue);
					}
				}
				catch (System.Runtime.InteropServices.COMException exc)
				{        
					// Only this one COM error code is tolerated when applying the stored where
					// clause; any other COM failure is rethrown.
					if(exc.ErrorCode != (-2147220991)/*0x80040001*/)
					{
						throw;
					}
				}
				//and query the folder
				try {
					// Any failure while querying is swallowed and treated as "nothing found", so a
					// stale stored clause yields null instead of an exception.
					sel.DoUpdate();
				}
				catch(Exception ){
					sel = null;
				}
		
				//check if nothing was found
				if (sel == null || sel.Count == 0)
				{
					//return to upper folder
					return null;
				}
				//return the found favorite or item
				return sel.GetRecordAt(0);
			}
			set{
				// Throws on a null value; a record without an entity type is silently ignored.
				string entityType = value.EntityType;
				if (entityType == null) return;	//nothing to do
				entityType = entityType.ToUpper();

				//just store last record if it a folder type, it MUST BE a folder when supplied via value
				if ( entityType.StartsWith("AIM.FOLDER") || entityType == "AIM.FAVORIT") 
				{
					// Only folder and favorite records are stored; the folder is set before the
					// where clause so both describe the same record when read back through the
					// getter.
					string keyWhere = value.KeyWhere;
					//1) set the folder, which shall be displayed (MUST be a folder)
					webView.Folder = value.Folder;
					//2) now save the where clause
					GlobalFunctions.setString(webView,"LastFolder", keyWhere);
				} 

			}
		}
	}
}
