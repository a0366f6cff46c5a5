/*
 * Hosts a client window as an XML element whose child 0 is the control child, a WebElement marked
 * for refresh, and whose child 1 is the root view element built from a WebView. Construction
 * builds the menu by reflection and stores the parent record. It then creates the root view and
 * moves it to that record, or to the RootView's last record, by ANDing a key criterion into the
 * navigation bar's folder and focusing the first match, and finally refreshes. Update, refresh and
 * notifications are forwarded to the root view element, and NotifyAction and DoRefresh throw
 * COMException when it is missing. The window also acts as its own one-record selection around the
 * parent record, and a nested adapter exposes any IWebSelection as a COM CompassSelection.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Reflection;

using System.Runtime.InteropServices;

using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.Configuration.WebViews;

using System.Web.UI;
using Compass2000Server;

namespace Autodesk.Productstream.Compass.Webserver.Application
{
	/// <summary>
	/// Layout the code relies on: ChildNodes[0] is ControlChild and ChildNodes[rootChildIndex] is
	/// the root ViewElement. Inside the root, child 1 (or child 0 when it is the only one) is the
	/// navigation container, and that container's child 0 is the navigation bar.
	/// </summary>
	public class ControlWindowElement : WindowElement, IWebSelection, IWebViewBase
	{
		// If __t__Element_root__t__ doesn't split up the hierarchy another way, this hack is needed, so we can store an instance
		// of ControlFrameElement with root element embedded in the control window

		private const int rootChildIndex = 1;

		#region IWebSelection implementation

		/// <summary>
		/// The one record this window stands for as a selection. GotoFolderRecord overwrites it
		/// with whatever record it is given, null included, and OnDispose clears it.
		/// </summary>
		protected IWebRecord parentRecord = null;

		/// <summary>
		/// Wraps the WebView the window was built from. Its LastRecord is the record focusRecord
		/// goes to when no record is passed in, and MainWindowElement writes it back.
		/// </summary>
		public RootView RootView;

		#endregion

		/// <summary>
		/// Cache behind RootViewElement; once it is non-null the setter never replaces it.
		/// </summary>
		private ViewElement _rootElement;

		#region IWebElement implementation

		// HACK and DEBT: WorkOnNavigationMenu shouldn't be needed, ControlWindowElement should cope by itself!
		private ViewElement NavigationElement
		{
			get
			{
				// Reads child 1 of the root directly, without GotoFolderRecord's fallback to child
				// 0, so a root with a single child yields null here.
				return RootViewElement.ChildNodes.Item(1) as ViewElement;
			}
		}

		public virtual IWebViewBase MenuElement
		{
			get
			{
				// The menu follows the view that was made active last, which focusRecord and
				// GotoFolderRecord set to the navigation bar.
				return LastActiveView;
			}
		}

		private string getNavigationContainerName()
		{
			// Returns null when the root has no second child or that child is not a ViewElement.
			IWebViewBase naviContainer = NavigationElement;
			if (null == naviContainer)
			{
				return null;
			}
			else
			{
				return naviContainer.Name;
			}
		}
		#endregion

		/// <summary>
		/// Starts true and is cleared once navigation reaches a navigation bar with a folder.
		/// MainWindowElement uses it to choose between restoring and saving the last record.
		/// </summary>
		protected bool focusLastRecord = true;

		/**
		 * @param WindowName need not correspond to the name in any xml configuration, but just identify
		 * a window. Title is used when a new client is created of the window.
		 */
		protected ControlWindowElement(WebElement creatingElement, string title, string localname,
			WebUserApplication application, WebView View, IWebRecord record, bool isModal, bool setFocusAutomatic)
			: base(creatingElement, title, localname, application, isModal)
		{
			RootView = new RootView(View);

			PageName = "controlwindow.aspx";

			// Runs while parentRecord is still null, because the record is only stored on the next
			// line.
			addMenu(application);

			this.parentRecord = record;

			IsLastActiveView = true;

			// Creates the root view element and navigates it. This has to come before
			// initializeChildren and DoRefresh, which both need RootViewElement.
			focusRecord(View);
			
			initializeChildren();

			// DoRefresh throws COMException when no root view exists. Any failure here is logged,
			// so the window is still constructed.
			try
			{
				DoRefresh();
			}
			catch (Exception e)
			{
				GlobalFunctions.logError(User, "Initial DoRefresh failed due to ", e);
			}

			if (IsModal)
			{
				// setModalSymbol only writes to the parent record, so it does nothing for a window
				// without one.
				setModalSymbol(isModal);
			}
		}

		public ControlWindowElement(WebElement creatingElement, WebUserApplication application, WebView View, IWebRecord record, bool isModal, bool setFocusAutomatic)
			: this(creatingElement, string.Empty, "ControlWindow", application, View, record, isModal, setFocusAutomatic)
		{
		}

		public ControlWindowElement(WebElement creatingElement, string localname, WebUserApplication application, WebView View, IWebRecord record, bool isModal, bool setFocusAutomatic)
			: this(creatingElement, string.Empty, localname, application, View, record, isModal, setFocusAutomatic)
		{
		}

		#region Viewelement Children

		/// <summary>
		/// Sends ShowMaster with record id 2 first for the root view's name and then for the
		/// navigation container's name. MainWindowElement overrides this with an empty body.
		/// </summary>
		protected virtual void initializeChildren()
		{
			string rootViewName = RootViewElement.Name;
			NotifyAction(NotifyOperator.ShowMaster, rootViewName, 2);

			// HACK and DEBT: only needed because ControlWindowElement doesn't work. Get move on rootViewElement, too, then!
			{
				string navigationContainer = getNavigationContainerName();
				NotifyAction(NotifyOperator.ShowMaster, navigationContainer, 2);
			}
		}

		#endregion

		protected virtual void setModalSymbol(bool isModal)
		{
			if (parentRecord != null)
			{
				parentRecord.SetValue(modalString, modalStringValue0);
			}
		}

		/// <summary>
		/// Creates the root view element on first use and moves it to a record. When the root
		/// already exists, it renavigates and repeats the ShowMaster notifications.
		/// </summary>
		protected virtual void focusRecord(WebView View)
		{
			if (null == parentRecord) // just called with a view, not record
			{
				// With no record, the root is always created and the window goes to
				// RootView.LastRecord; GotoFolderRecord then makes that record parentRecord.
				RootViewElement = Application.createViewElement(this, View);
				GotoFolderRecord(RootView.LastRecord);
			}
			else
			{
				ViewElement rootViewElement = RootViewElement;
				if (null == rootViewElement)
				{
					rootViewElement = RootViewElement = Application.createViewElement(this, View);

					GotoFolderRecord(parentRecord);

					rootViewElement.DoUpdate(); // Needed on cold start of edit of a record from search window.

					const int FolderBarIndex = 0;
					int ChildIndex = FolderBarIndex; // COMPASS-AIM would be 1

					// The FolderBarIndex default is overwritten. The container is whichever child
					// the root reports as active, or the root itself when that child is null.
					ChildIndex = rootViewElement.ActiveChild;

					IWebViewBase navigationContainer = rootViewElement.get_Child(ChildIndex);

					if (null == navigationContainer) { navigationContainer = rootViewElement; }

					if (null != navigationContainer)
					{
						IWebViewBase navigationBar = null;
						// A COMException while reading the container's first child is ignored, and
						// the container then serves as the bar.
						try
						{
							navigationBar = navigationContainer.get_Child(0);
						}
						catch (COMException)
						{
							// HACK: About every second time creating new client window it appears.
						}

						if (null == navigationBar) { navigationBar = navigationContainer; }
						
						if (null != navigationBar)
						{
							// Setting the active view also marks ControlChild for refresh when the
							// view actually changes; see the LastActiveView setter.
							LastActiveView = (ViewElement)navigationBar;

							// A bar named FolderBar is not reported to the root; any other bar
							// name is.
							if (navigationBar.Name != "FolderBar")
							{
								rootViewElement.NotifyChildChanged(navigationBar); // trigger update of menu
							}
						}
					}
				}
				else
				{
					// Reused window: navigate again and resend the same ShowMaster notifications
					// as initializeChildren, but through the root view element.
					GotoFolderRecord(parentRecord);
					rootViewElement.NotifyAction(NotifyOperator.ShowMaster, rootViewElement.Name, 2);

					// HACK and DEBT: only needed because ControlWindowElement doesn't work. Get move on rootViewElement, too, then!
					{
						string navigationContainer = getNavigationContainerName();
						rootViewElement.NotifyAction(NotifyOperator.ShowMaster, navigationContainer, 2);
					}
				}
			}
		}

		/**
		 * @brief Focus record of parent and set views showing folder and matching record as visible
		 **/
		protected void GotoFolderRecord(IWebRecord record)
		{
			// COMExceptions from the whole navigation are logged rather than thrown, leaving
			// whatever active view or focus had been set up to that point.
			try
			{
				// parentRecord is replaced even when record is null, so a null call clears the
				// window's record before returning.
				if (record != parentRecord)
				{
					this.parentRecord = record;
				}
				if (null == record)
				{
					return;
				}

				ViewElement movementView = RootViewElement;
				if (null == movementView)
				{
					return;
				}

				ViewElement navigationContainer = null;
				try
				{
					// Child 1 is preferred as the container. With a single child, or when child 1
					// is not a ViewElement, child 0 is used; for example, ChildrenCount 1 gives
					// child 0.
					if (movementView.ChildrenCount > rootChildIndex)
					{
						navigationContainer = movementView.get_Child(1) as ViewElement;
					}
					if (null == navigationContainer)
					{
						navigationContainer = movementView.get_Child(0) as ViewElement;
					}
				}
				catch (COMException)
				{
					// Sometimes exception on __t__too quick__t__, i.e. before view has been added even.
				}
				if (null == navigationContainer)
				{
					// updates activeview, too. Needed for menu generation.
					movementView.IsLastActiveView = true;
					// A root view without child views shows the folder itself, so the record is
					// focused there.
					movementView.Focus(record.RecID);
				}
				else
				{
					// The bar is the container's first child, or failing that the root's first
					// child. That fallback is the container itself when the container came from
					// child 0.
					ViewElement navigationBar = null;

					try
					{
						if (navigationContainer.ChildrenCount > 0)
						{
							navigationBar = navigationContainer.get_Child(0) as ViewElement;
						}
					}
					catch (COMException)
					{
						// HACK: About every second time creating new client window it appears.
					}

					try
					{
						if (null == navigationBar)
						{
							navigationBar = movementView.get_Child(0) as ViewElement;
						}
					}
					catch (COMException)
					{
						// HACK: About every second time creating new client window it appears.
					}

					// last active might not be directly below container, if scaffolding with tab, function and workspace

					if (null == navigationBar)
					{
						// No bar was found, so the container becomes the active view and no record
						// is focused.
						navigationContainer.IsLastActiveView = true;
					}
					else
					{
						navigationBar.IsLastActiveView = true; // so menu is generated correctly

						IWebFolder folder = navigationBar.Folder;
						// A bar without a folder ends navigation here, and focusLastRecord keeps
						// its value.
						if (null == folder) { return; }
						
						// C++ code adds supplied criterium to parentselection as new and into the
						// AIM view
						IWebSelection selection = folder.CreateSelection();
						{
							// The parent record's Substitute builds the criterion from this
							// expression, and it is ANDed into a fresh selection of the bar's
							// folder.
							const string ConstantAndExpression = "AIMKEY=#AIMKEY";

							string substituted = parentRecord.Substitute(ConstantAndExpression);
							selection.And(substituted);
						}

						// The query has to run before Count and GetRecId are read.
						selection.DoUpdate();

						// We need to focus the record we are searching for - or a parent of this record

						{
							// The first RecID other than -1 whose Focus succeeds wins; a throwing
							// Focus is ignored and the next entry is tried. Example: for ids -1,
							// 42, 57, Focus(42) is called, and if it throws, Focus(57). With no
							// usable id, nothing is focused.
							int count = selection.Count;
							int focus = -1;
							for (int i = 0; i < count; i++)
							{
								focus = selection.GetRecId(i);
								try
								{
									if (-1 != focus)
									{
										navigationBar.Focus(focus);
										break;
									}
								}
								catch (Exception)
								{
								}
							}
						}

						// Cleared once a bar with a folder was reached, even if no record could be
						// focused.
						focusLastRecord = false;
					}
				}
			}
			catch (COMException e)
			{
				GlobalFunctions.logError(User, e);
			}
		}

		#region Overridden properties

		/// <summary>
		/// Only the setter is overridden; reads still go to the base getter.
		/// </summary>
		public override IWebViewBase LastActiveView
		{
			set
			{
				IWebViewBase active = base.LastActiveView;
				base.LastActiveView = value;

				// A refresh is requested only when the active view really changed and ControlChild
				// exists. An already pending refresh is not written again.
				if (null != ControlChild && active != base.LastActiveView && !ControlChild.RefreshNeeded)
				{
					ControlChild.RefreshNeeded = true;
				}
			}
		}

		public override ViewElement RootViewElement
		{
			get
			{
				// Looked up lazily at child index 1 and cached once found. A missing or
				// non-ViewElement node gives null and is looked up again on the next call.
				if (null == _rootElement)
				{
					_rootElement = base.ChildNodes.Item(rootChildIndex) as ViewElement;
				}
				return _rootElement;
			}
			set
			{
				// Root can only be set once
				if (_rootElement != null) { return; }

				ViewElement viewElement = value;
				if (null == viewElement)
				{
					throw new ArgumentException(string.Format("RootView can't be of type {0} - has to be ViewElement",
						value.GetType().FullName));
				}

				_rootElement = viewElement;

				// The element is appended when nothing sits at index 1; otherwise it replaces the
				// node there.
				XmlNode node = ChildNodes.Item(rootChildIndex);
				if (null == node)
				{
					AppendChild(viewElement);
				}
				else
				{
					ReplaceChild(viewElement, node);
				}
			}
		}

		public virtual string MainMenuName
		{
			get
			{
				return "WebMenu";
			}
		}

		/// <summary>
		/// Creates the application's menu element by reflection. It passes this window to a public
		/// constructor of the menu type taking one argument of this instance's runtime type.
		/// Without a menu type or such a constructor, no menu is made, and the created object is
		/// not kept here.
		/// </summary>
		private void addMenu(WebUserApplication application)
		{
			Type menuType = null;
			if (null == (menuType = application.MenuElementType))
			{
				return;
			}

			ConstructorInfo constructor = menuType.GetConstructor(new Type[] { GetType() });
			if (null == constructor)
			{
				return;
			}

			constructor.Invoke(new object[] { this });
		}
		#endregion

		#region Disposal

		/// <summary>
		/// RootView and parentRecord are cleared after base disposal. A subclass that still needs
		/// them must use them before calling this, as MainWindowElement does.
		/// </summary>
		protected override void OnDispose()
		{
			base.OnDispose();
			RootView = null;
			parentRecord = null;
		}

		#endregion

		/// <summary>
		/// Position comes from the root view's WindowView. A value of 10 or less, or a missing
		/// root, falls back to 50; for example, X 8 gives 50 and X 200 gives 200.
		/// </summary>
		public override int X
		{
			get
			{
				WindowView window = getWindowView();
				if (null != window)
				{
					int windowX = window.X;
					if (windowX > 10)
					{
						return windowX;
					}
				}
				return 50;
			}
		}

		/// <summary>
		/// Same rule as X: a window value above 10 is used, otherwise 50.
		/// </summary>
		public override int Y
		{
			get
			{
				WindowView window = getWindowView();
				if (null != window)
				{
					int windowY = window.Y;
					if (windowY > 10)
					{
						return windowY;
					}
				}
				return 50;
			}
		}

		/// <summary>
		/// A window width of 10 or less falls back to the base width. The setter writes to the
		/// window view when a root exists, and to the base otherwise.
		/// </summary>
		public override int Width
		{
			get
			{
				WindowView window = getWindowView();
				if (null != window)
				{
					int windowWidth = window.Width;
					if (windowWidth > 10)
					{
						return windowWidth;
					}
				}
				return base.Width;
			}
			set
			{
				WindowView window = getWindowView();
				if (null == window)
				{
					base.Width = value;
				}
				else
				{
					window.Width = value;
				}
			}
		}

		/// <summary>
		/// Same fallback and setter rule as Width, applied to the height.
		/// </summary>
		public override int Height
		{
			get
			{
				WindowView window = getWindowView();
				if (null != window)
				{
					int windowHeight = window.Height;
					if (windowHeight > 10)
					{
						return windowHeight;
					}
				}
				return base.Height;
			}
			set
			{
				WindowView window = getWindowView();
				if (null == window)
				{
					base.Height = value;
				}
				else
				{
					window.Height = value;
				}
			}
		}

		/// <summary>
		/// Builds a new WindowView over the root's View on every call, or returns null without a
		/// root.
		/// </summary>
		private WindowView getWindowView()
		{
			ViewElement view = RootViewElement;
			if (null == view) { return null; }
			return new WindowView(view.View);
		}

		#region Content

		#region Child ... part of visible region

		public WebElement ControlChild
		{
			get
			{
				// Returns null when the window has no child nodes; the LastActiveView setter
				// checks for that.
				return (WebElement)base.ChildNodes[0];
			}
		}

		#endregion

		#endregion

		#region Overrided Notifications

		/// <summary>
		/// Everything is routed to the root view element, so calling this before the root exists
		/// throws COMException.
		/// </summary>
		public override void NotifyAction(NotifyOperator Operation, string TableName, int RecID)
		{
			if (null == RootViewElement)
			{
				throw new COMException("No root view on ControlWindowElement");
			}
			RootViewElement.NotifyAction(Operation, TableName, RecID);
		}

		public override void NotifyChildChanged(IWebViewBase pView)
		{
			// Which view changed is ignored; any change only marks the control child for refresh.
			ControlChild.RefreshNeeded = true;
		}

		#endregion

		#region Selection

		#region Self focus

		public override IWebSelection get_Focus(IWebViewBase pView)
		{
			// The window is its own focus and selection, so callers see the one-record selection
			// over parentRecord.
			return this;
		}

		#endregion

		#region IWebSelection Members

		public int Count
		{
			// Reports one record even while parentRecord is null.
			get { return 1; }
		}

		public override IWebFolder Folder
		{
			get
			{
				return null;
			}

			set
			{
				throw new NotImplementedException(
					"Setting Folder is not implemented on ControlWindowElement");
			}}

		/// <summary>
		/// Runs the function on the folder of the last active view through the four-argument
		/// CallFunction, with empty strings. It returns silently when there is no active view or
		/// folder.
		/// </summary>
		public void CallFunction(string function)
		{
			IWebFolder folder = null;
			if (LastActiveView == null
			    || (folder = LastActiveView.Folder) == null
			    )
			{
				return;
			}

			if (folder != null)
			{
				CallFunction(folder, function, string.Empty, string.Empty);
			}
		}

		public virtual CompassSelection ComSelection
		{
			get
			{
				// A new wrapper is made on each call. Wrappers over the same window still compare
				// equal through the wrapper's == operator.
				return new ControlWindow2CompassSelection(this);
			}
		}

		public void Serialize(int pObjectList)
		{
			throw new NotImplementedException(
				"Serialize not implemented on ControlWindowElement");
		}

		public new virtual void RemoveAll()
		{
			throw new NotImplementedException(
				        "RemoveAll not implemented on ControlWindow");
		}

		public IWebSelection Clone()
		{
			// Returns this same instance, so the "clone" and the original are one object.
			return this;
		}

		public int GetPosAtRecId(int RecID)
		{
			throw new NotImplementedException(
				"GetPosAtRecId is not implemented on ControlWindowElement");
		}

		public void RemoveRecId(int RecID)
		{
			throw new NotImplementedException(
				        "RemoveRecId not implemented on ControlWindow");
		}

		/// <summary>
		/// Criteria, sorting and update calls on this selection are accepted and ignored, since its
		/// content is fixed to parentRecord.
		/// </summary>
		public void And(string Criterium)
		{
		}

		public void SetSortFields(string Fields, string SortDirection)
		{
		}

		public virtual IWebRecord GetRecordAtRecId(int RecID)
		{
			throw new NotImplementedException(
				"GetRecordAtRecId is not implemented on ControlWindowElement");
		}

		public void ClearCriteria()
		{
		}

		public bool HasHiddenElements()
		{
			return false;
		}

		public void EnumSelection(WebRecordFunction pRecBufFunc)
		{
			throw new NotImplementedException(
				"EnumSelection is not implemented on ControlWindowElement");
		}

		public void Remove(int Pos)
		{
			throw new NotImplementedException(
				"Remove not implemented on ControlWindowElement");
		}

		public bool IsUpdateRunning()
		{
			return false;
		}

		/// <summary>
		/// Returns parentRecord and 1 whatever the key holds; only a null key is rejected.
		/// </summary>
		public virtual int GetRecordByKey(IWebRecord pBuffer, out IWebRecord ppBuffer)
		{
			if (null == pBuffer)
			{
				throw new ArgumentException("GetRecordByKey needs record to determine other record");
			}
			ppBuffer = parentRecord;
			return 1;
		}

		public string GetSortValueAt(int Pos)
		{
			throw new NotImplementedException(
				"GetSortValueAt is not implemented on ControlWindowElement");
		}

		public void BreakUpdate()
		{
		}

		public void Or(string Criterium)
		{
		}

		public int GetRecId(int Pos)
		{
			// Returns 1 for every position.
			return 1;
		}

		void IWebSelection.DoUpdate()
		{

		}

		public int GetPosNearSortValue(string SortValue)
		{
			throw new NotImplementedException(
				"GetPosNearSortValue not implemented on ControlWindowElement");
		}


		public void DeSerialize(int pOb)
		{
			throw new NotImplementedException(
				        "DeSerialize is not implemented on ControlWindowElement");
		}

		public void PutRecordAt(int Pos, IWebRecord pBuffer)
		{
			// Accepts only position 0 with the very record already held, and then changes nothing;
			// any other input throws ArgumentException.
			if (null == pBuffer || Pos != 0 || parentRecord != pBuffer)
			{
				throw new ArgumentException("Invalid record or position");
			}
		}

		public void AddANDCriterium(string Field, string value, string Operator)
		{

		}

		public void PutRecId(int Pos, int RecID)
		{
		}

		/// <summary>
		/// Position 0 maps to parentRecord. Other positions throw ArgumentException, and a missing
		/// record throws COMException.
		/// </summary>
		public virtual IWebRecord GetRecordAt(int Pos)
		{
			if (Pos != 0)
			{
				throw new ArgumentException("GetRecordAt needs Pos as 0");
			}
			if (null == parentRecord)
			{
				throw new COMException(
					"Internal record of ControlFrame is null and cannot be gotten");
			}
			return parentRecord;
		}

		public void AddORCriterium(string Field, string value, string Operator)
		{
		}

		public void DoUpdateRange(int StartPos, int EndPos, int RemoveDuplicates)
		{
		}

		public bool HasContent()
		{
			return true;
		}

		public bool IsFake
		{
			get { return false; }
		}

		#region WebSelection2CompassSelection

		/// <summary>
		/// Adapter that presents an IWebSelection as a COM CompassSelection by forwarding each
		/// call. Records and folders are converted through ComRecord, ComFolder and
		/// _application.Types.
		/// </summary>
		public abstract class WebSelection2CompassSelection
			: WebWrapper, CompassSelection
		{
			private IWebSelection Selection;

			protected WebSelection2CompassSelection(
				IWebSelection selection, WebUserApplication application
				)
				: base(selection, application)
			{
				Selection = selection;
			}

			public IWebSelection WebSelection
			{
				get
				{
					return Selection;
				}
			}

			/// <summary>
			/// Compares the wrapped selections by reference. IsNull is used instead of == null so
			/// this operator does not call itself. Two null wrappers are equal, while a null and a
			/// non-null wrapper never are.
			/// </summary>
			public static bool operator ==(WebSelection2CompassSelection firstWrapper, WebSelection2CompassSelection secondWrapper)
			{
				IWebSelection firstSelection = null;
				IWebSelection secondSelection = null;

				if (!IsNull(firstWrapper))
				{
					firstSelection = firstWrapper.Selection;
				}

				if (!IsNull(secondWrapper))
				{
					secondSelection = secondWrapper.Selection;
				}

				return firstSelection == secondSelection;
			}

			public static bool operator !=(WebSelection2CompassSelection firstWrapper, WebSelection2CompassSelection secondWrapper)
			{
				return !(firstWrapper == secondWrapper);
			}
			public override int GetHashCode()
			{
				// Hashes the wrapped selection, matching what == compares.
				return Selection.GetHashCode();
			}

			public override bool Equals(object obj)
			{
				// Objects that are not wrappers become null through as. They compare unequal,
				// because Selection is never null: the base constructor rejects a null object.
				return (this == (obj as WebSelection2CompassSelection));
			}

			#region CompassSelection Members

			public void Serialize(int pObjectList)
			{
				Selection.Serialize(pObjectList);
			}

			public void RemoveAll()
			{
				Selection.RemoveAll();
			}

			public CompassSelection Clone()
			{
				// Clones the wrapped selection and maps the result back to a COM selection through
				// _application.Types.
				return _application.Types.GetComSelection(Selection.Clone());
			}

			public int GetPosAtRecId(int RecID)
			{
				return Selection.GetPosAtRecId(RecID);
			}

			public void RemoveRecId(int RecID)
			{
				Selection.RemoveRecId(RecID);
			}

			public void And(string Criterium)
			{
				Selection.And(Criterium);
			}

			public void SetSortFields(string Fields, string SortDirection)
			{
				Selection.SetSortFields(Fields, SortDirection);
			}

			public int Count
			{
				get { return Selection.Count; }
			}

			public RecordBuffer GetRecordAtRecId(int RecID)
			{
				IWebRecord record = Selection.GetRecordAtRecId(RecID);
				// A null web record maps to a null COM record.
				return null != record ? record.ComRecord : null;
			}

			public void ClearCriteria()
			{
				Selection.ClearCriteria();
			}

			public CompassFolder Folder
			{
				get
				{
					// Converts in both directions; a null web folder reads as null.
					IWebFolder webFolder = Selection.Folder;
					return null != webFolder ? webFolder.ComFolder : null;
				}
				set
				{
					Selection.Folder =
						_application.Types.GetFolder(value);
				}
			}

			public bool HasHiddenElements()
			{
				return Selection.HasHiddenElements();
			}

			public void EnumSelection(IRecBufFunction pRecBufFunc)
			{
				// A null callback is passed on as null; otherwise it is wrapped in a
				// WebRecordFunction bound to the application.
				Selection.EnumSelection(
					(null == pRecBufFunc
						? null
						: new WebRecordFunction(pRecBufFunc, _application))
					);
			}

			public void Remove(int Pos)
			{
				Selection.Remove(Pos);
			}

			public bool IsUpdateRunning()
			{
				return Selection.IsUpdateRunning();
			}

			public int GetRecordByKey(RecordBuffer pBuffer, out RecordBuffer ppBuffer)
			{
				IWebRecord webRecord;
				// Converts the key record to a web record and the found record back to a COM
				// record, or null.
				int returnValue = Selection.GetRecordByKey(
					_application.Types.GetRecord(pBuffer), out webRecord
					);

				ppBuffer = (null == webRecord) ? null : webRecord.ComRecord;
				return returnValue;
			}

			public string GetSortValueAt(int Pos)
			{
				return Selection.GetSortValueAt(Pos);
			}

			public void BreakUpdate()
			{
				Selection.BreakUpdate();
			}

			public void Or(string Criterium)
			{
				Selection.Or(Criterium);
			}

			public int GetRecId(int Pos)
			{
				return Selection.GetRecId(Pos);
			}

			public void DoUpdate()
			{
				Selection.DoUpdate();
			}

			public int GetPosNearSortValue(string SortValue)
			{
				return Selection.GetPosNearSortValue(SortValue);
			}

			public void DeSerialize(int pOb)
			{
				Selection.DeSerialize(pOb);
			}

			public void PutRecordAt(int Pos, RecordBuffer ppBuffer)
			{
				Selection.PutRecordAt(Pos, _application.Types.GetRecord(ppBuffer));
			}

			public void AddANDCriterium(string Field, string value, string Operator)
			{
				Selection.AddANDCriterium(Field, value, Operator);
			}

			public void PutRecId(int Pos, int RecID)
			{
				Selection.PutRecId(Pos, RecID);
			}

			public RecordBuffer GetRecordAt(int Pos)
			{
				IWebRecord webRecord = Selection.GetRecordAt(Pos);
				return (null != webRecord) ? webRecord.ComRecord : null;
			}

			public void AddORCriterium(string Field, string value, string Operator)
			{
				Selection.AddORCriterium(Field, value, Operator);
			}

			public void DoUpdateRange(int StartPos, int EndPos, int RemoveDuplicates)
			{
				Selection.DoUpdateRange(StartPos, EndPos, RemoveDuplicates);
			}

			public bool HasContent()
			{
				return Selection.HasContent();
			}

			public bool IsFake
			{
				get { return false; }
			}

			#endregion
		}

		protected class ControlWindow2CompassSelection
			: WebSelection2CompassSelection
		{
			/// <summary>
			/// Wraps a control window together with that window's own application.
			/// </summary>
			public ControlWindow2CompassSelection(ControlWindowElement element)
				: base(element, element.Application)
			{
			}
		}

		#endregion
		#endregion

		#region IWebViewBase overrided

		public override int ChildrenCount
		{
			// Reports a single child, while get_Child on this class throws for every index.
			get { return 1; }
		}

		#endregion

		#region IWebViewBase renamed

		string IWebViewBase.Name
		{
			// Seen through IWebViewBase, the window has no name.
			get { return null; }
		}

		#endregion

		#region Self selection

		public override int SelectedCount
		{
			get { return 0; }
		}

		#endregion
		#endregion

		#region
		public override int ActiveChild
		{
			// The only child index is 0; setting any other value throws ArgumentException.
			get
			{
				return 0;
			}
			set
			{
				if (value != 0)
				{
					throw new ArgumentException("ActiveChild has to be 0");
				}
			}
		}

		public override string LastCreatedChildName
		{
			// Reports the root view element's name through its IWebViewBase interface.
			get { return ((IWebViewBase)RootViewElement).Name; }
		}
		public override IWebViewBase Parent
		{
			get
			{
				return null;
			}
		}

		#endregion

		#region Odd things

		public override IWebSelection get_Selected(IWebViewBase pView)
		{
			// Selected and focus are the same one-record selection: this window.
			return this.get_Focus(pView);
		}

		#endregion
		#region Empty implementation
		#region Not implemented
		public override void ConfigurationChanged()
		{
			throw new NotImplementedException(
				        "ConfigurationChanged is not implemented on ControlWindowElement");
		}

		public override void Focus(int RecID)
		{
			throw new NotImplementedException(
				        "Focus not implemented on ControlWindowElement");
		}

		public override void SelectNone()
		{
			throw new NotImplementedException(
				        "SelectNone not implemented on ControlWindowElement");
		}

		public override void EditField(int RecID, string FieldName)
		{
			throw new NotImplementedException(
				        "EditField not implemented on ControlWindowElement");
		}

		public override void DoUpdate()
		{
			// Does nothing while no root view exists.
			if (null != RootViewElement)
			{
				RootViewElement.DoUpdate();
			}
		}

		/// <summary>
		/// Walks root, then its child 1, then that container's child 1, then the active child of
		/// that, and returns its first child. A null at any step returns null.
		/// </summary>
		public override IWebViewBase GetActiveFolderView()
		{
			var controlWindowView = RootViewElement;
			if (null == controlWindowView)
			{
				return null;
			}
			var navigationContainer = controlWindowView.get_Child(1);
			if (null == navigationContainer)
			{
				return null;
			}
			var innerContainer = navigationContainer.get_Child(1);
			if (null == innerContainer)
			{
				return null;
			}
			int activechild = innerContainer.ActiveChild;
			var activeView = innerContainer.get_Child(activechild);
			if (null == activeView)
			{
				return null;
			}
			return activeView.get_Child(0);
		}

		public override void SelectInvert()
		{
			throw new NotImplementedException(
				        "SelectInvert not implemented on ControlWindowElement");
		}

		public override IWebSelection get_Shown()
		{
			throw new NotImplementedException(
				        "get_Shown not implemented on ControlWindowElement");
		}
		#endregion
		#endregion
		#region Overhauled
		public override bool DoRefresh()
		{
			// Refreshing without a root throws COMException, which the constructor catches and
			// logs.
			if (null != RootViewElement)
			{
				return RootViewElement.DoRefresh();
			}
			throw new COMException();
		}
		#endregion

		#region Not implemented

		public override IWebViewBase get_Child(int Number)
		{
			throw new NotImplementedException(
				        "get_Child not implemented on ControlWindowElement");
		}

		public override void SelectRemove(int RecID)
		{
			throw new NotImplementedException(
				        "SelectRemove not implemented on ControlWindowElement");
		}

		public override WebConfigurationComponent GetConfiguration(string TypeString)
		{
			// Configuration lookup goes straight to the application.
			return Application.GetConfiguration(TypeString);
		}

		public override void StartDesigner()
		{
			throw new NotImplementedException(
				        "StartDesigner not implemented on ControlWindowElement");
		}

		public override void SelectToggle(int RecID)
		{
			throw new NotImplementedException(
				        "SelectToggle not implemented on ControlWindowElement");
		}

		public override void SelectSet(int RecID)
		{
			throw new NotImplementedException(
				        "SelectSet not implemented on ControlWindowElement");
		}

		public override void SelectAll()
		{
			throw new NotImplementedException(
				        "SelectAll not implemented on ControlWindowElement");
		}
		#endregion
	}
}
