using System;
using Autodesk.Productstream.Compass.Webserver.ComInterop;

namespace Autodesk.Productstream.Compass.Webserver.Application {
	/// <summary>
	/// Summary description for WindowElement.
	/// </summary>
	public abstract class WindowElement : WebElement, IWebViewBase {
		public const string modalString = "..MODAL";
		public const string modalStringValue1="1";
		public const string modalStringValue0="0";
		/// <summary>
		/// Holds the last active view, if it is null then this window is the active one.
		/// </summary>
		private IWebViewBase lastActiveView=null;
		/// <summary>
		/// Set once by the constructor; modalString and its "1"/"0" values name the matching
		/// configuration key.
		/// </summary>
		public bool IsModal=false;
		/// <summary>
		/// WindowElements will have each other as "_oldWindow"
		/// </summary>
		private WindowElement _oldWindow=null;
		public WebElement CreatingElement;
		/// <summary>
		/// Generate and hold the structure id.
		/// </summary>
		private string structureId;
		private bool _closeOwing=false;
		public bool IsOpen=false;
		public bool IsClosed=false;
		public abstract IWebSelection get_Selected(IWebViewBase pView);
		public abstract void NotifyChildChanged(IWebViewBase pView);
		public abstract void ConfigurationChanged();
		public abstract void Focus(int RecID);
		public abstract void SelectNone();
		public abstract void NotifyAction(NotifyOperator Operation, String TableName, int RecID);
		public abstract void EditField(int RecID, String FieldName);
		public abstract IWebViewBase GetActiveFolderView();
		public abstract int ChildrenCount{get;}
		public abstract void SelectInvert();
		public abstract IWebSelection get_Shown();
		public abstract int ActiveChild{get;set;}
		public abstract int SelectedCount{get;}
		public abstract void DoUpdate();
		public abstract bool DoRefresh();
		public abstract IWebViewBase get_Child(int Number);
		public abstract void SelectRemove(int RecID);
		public abstract string LastCreatedChildName{get;}
		public abstract WebConfigurationComponent GetConfiguration(string TypeString);
		public abstract void StartDesigner();
		public abstract IWebViewBase Parent {get;}
		public abstract IWebSelection get_Focus(IWebViewBase pView);
		public abstract void SelectToggle(int RecID);
		public abstract void SelectSet(int RecID);
		public abstract void SelectAll();


        private string _title = "Autodesk Productstream Professional Webserver 2010";
		private System.Drawing.Rectangle windowsize = new System.Drawing.Rectangle(0,0,0,0);
		private int _width = 500;
		private int _height = 350;
		public virtual String Title { get { return _title; } }
		/// <summary>
		/// The last view handled by this window or the window itself when there's no child.
		/// The value of this property will be changed when the last active views RefreshNeeded flag 
		/// is set to true.
		/// You must not set this property if you do not know what you're doing!
		/// </summary>
		public virtual IWebViewBase LastActiveView {
			get {return lastActiveView;}
			set{
				// Null or an unchanged value is ignored; otherwise both the old and the new active
				// view are flagged for refresh so each redraws its active state.
				if (value!=null && value != lastActiveView) {
					//refresh old active view
					if (this.lastActiveView != null) this.lastActiveView.RefreshNeeded=true;
					//now set new one as active
					this.lastActiveView = value;
					//always refresh the new one
					this.lastActiveView.RefreshNeeded = true;
				}
			}
		}
		public virtual bool IsLastActiveView {
			get { return this.LastActiveView == this; }
			// Setting false does nothing; the window only stops being last active when another
			// view is assigned.
			set { if (value) this.LastActiveView = this;}
		}

		public virtual int X { get { return 50; } }
		public virtual int Y { get { return 50; } }


		/// <summary>
		/// Non-positive sizes are ignored, so width and height keep their last positive values
		/// (defaults 500 and 350).
		/// </summary>
		public virtual int Width { get { return _width; } set { if (value > 0) _width=value; } }
		public virtual int Height { get { return _height; } set { if (value > 0) _height=value; } }

		protected WindowElement(WebElement creatingElement, string localname, WebUserApplication application, bool isModal) : this(creatingElement, String.Empty, localname, application, isModal){}

		protected WindowElement(WebElement creatingElement, string title, string localname, WebUserApplication application, bool isModal) : base(localname,application) {
			CreatingElement=creatingElement;
			// Throws on a null title; a blank or whitespace title keeps the default title.
			if(title.Trim()!=String.Empty) {
				_title = title;
			}
			IsModal = isModal;
		}

		public virtual ViewElement RootViewElement {
			get { return null; }
			set {}
		}

		public override bool IsVisible { get { return true; } }


		/// <summary>
		/// Indicates whether a refresh of the element is needed or not.
		/// Overrides the standard implementation from the WebElement class.
		/// </summary>
		public override bool RefreshNeeded {
			// A window itself never reports needing a refresh; setting the flag forwards it to the
			// root view element when one exists.
			get{
				return false;
			}
			set{
				if(RootViewElement!=null) {
                    RootViewElement.RefreshNeeded=value;
				}
			}
		}
		#region IWebViewBase
		/// <summary>
		/// Called, when this window will be disposed.
		/// </summary>
		protected override void OnDispose() {
			base.OnDispose();
			lastActiveView = null;
			//The RootViewElement won't be destroyed, because it is not in the tree.
			//But all other elements where created for this window and so they will be destroyed.
			this.ParentNode.RemoveChild(this);
		}

		public virtual IWebFolder Folder { get { return null; } set {} }
		#endregion IWebViewBase
		public override WindowElement Window {
			get { return this;}
		}

		public override string StructureId {
			get {
				// A window linked to an older window reuses that window's id, so both map to the
				// same structure id.
				if(_oldWindow != null) {
					return _oldWindow.StructureId;
				}
				// Computed once and cached, so the id stays stable even though the index it uses
				// changes.
				if(structureId == null) {
					structureId=base.StructureId;
				}
				return structureId;
			}
		}

		protected override string formatStructureId(string parentStructureId, long index) {
			// The sibling index is replaced by the application-wide window counter, making window
			// ids unique across the application rather than per parent.
			return base.formatStructureId(parentStructureId, Application.NextWindowCount);
		}
		
		public bool IsCloseOwing {
			get {return _closeOwing;}
			set{_closeOwing=value;}
		}
		/// <summary>
		/// An identifier for the window.
		/// </summary>
		public virtual int Class {
			// Based on the object hash code, so it identifies this instance only and is not stable
			// across runs.
			get{ return GetHashCode();}
		}
		
	}
}
