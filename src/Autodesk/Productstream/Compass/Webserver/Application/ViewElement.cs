namespace Autodesk.Productstream.Compass.Webserver.Application
{
    using Autodesk.Productstream.Compass.Webserver.ComInterop;
    using Autodesk.Productstream.Compass.Webserver.Configuration.WebViews;
    using Autodesk.Productstream.Compass.Webserver.UI.Pages;

    using System.Collections.Generic;
    using System;
    using System.Xml;

    /// <summary>
    /// Represents a folder view
    /// </summary>
    /// <remarks>Corresponds to COM interface IWebViewBase</remarks>
    public abstract class ViewElement : WebElement, IWebViewBase
    {
        public WebView View;
        public bool CachedData;
        public override XmlNode CloneNode(bool deep)
        { return null; }

        public override string LocalName
        {
            get
            {
                if (this.View == null)
                    return null;
                return this.View.Name;
            }
        }

        public override XmlNodeType NodeType
        {
            get { return XmlNodeType.Element; }
        }

        public override string Name
        {
            get { return this.LocalName; }
        }

        private bool _isCreated;

        public WebElement GetWebElement()
        {
            return this;
        }

        public bool IsLastActiveView
        {
            get { return this== Window.LastActiveView; }
            set
            {
                // Only true is accepted, because clearing the active view here would leave the
                // window with no defined replacement.
                if (!value) throw new System.InvalidOperationException("Can only set IsLastActiveView to true");
                Window.LastActiveView = this;
            }
        }

        public override bool IsVisible 
        {
            get
            {
                // Visibility is decided by the parent element when there is one, and by the base
                // class for a root element.
                WebElement we = this.ParentNode as WebElement;
                if (we == null)
                    return base.IsVisible;
                return we.IsChildVisible(this);
            }
        }

        private bool _creatingParentBuffer;
        public virtual IWebRecord ParentRecord
        {
            get
            {
                IWebSelection selectParent = null;
                IWebRecord parentRecord = null;
                try
                {
                    // Only the first record of the parent's focus is used as this view's parent
                    // record.
                    selectParent = this.Parent.get_Focus(this);
                    parentRecord = selectParent.GetRecordAt(0);
                }
                catch (System.Exception)
                {
                    // Any failure reading the parent's focus, including an empty focus or a
                    // missing parent, falls back to a new buffer from this view's folder, so
                    // callers get a record instead of an exception. Folder may ask for this
                    // record again; that inner request gets none, so Folder goes on to the parent.
                    if (!_creatingParentBuffer)
                    {
                        _creatingParentBuffer = true;
                        try { parentRecord = this.Folder.CreateBuffer(); }
                        finally { _creatingParentBuffer = false; }
                    }
                    //create the buffer to make the system not fail
                }
                return parentRecord;
            }
        }

        public IWebFolder ParentFolder
        {
            get
            {
                IWebRecord rec = ParentRecord;
                if (rec == null)
                    return null;
                return rec.Folder;
            }
        }

        protected ViewElement(string localname, WebElement parentElement, WebView view)
            : this(localname, parentElement, view, false)
        {
        }

        protected ViewElement(string localname, WebElement parentElement, WebView view, bool temporary)
            : base(localname, parentElement, temporary)
        {
            View = view;
        }

        /// <summary>
        /// Equality is reference identity, so two elements over the same view are still different
        /// nodes.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            // A constant hash is consistent with reference equality but puts every element in one
            // bucket of a hashed collection.
            return 0;
        }
        #region ViewElement Members

        /// <summary>
        /// Determines wether this element requires scrollbars
        /// </summary>
        /// <remarks>
        /// scrollbars are not deemed necessary for this element
        /// </remarks>
        public virtual bool needsScrollbars
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the current menu of this element or if none exists the menu of the folder
        /// </summary>
        /// <param name="menuName">The name of the menu that is searched for</param>
        /// <returns>The specic webMenuObject for the folder or for the element</returns>
        public virtual IWebMenu GetMenu(string menuName)
        {
            if (this.Folder != null)
                return this.Folder.GetMenu(this, menuName);
            return null;
        }


        /// <summary>
        /// Gets an individual context menu of this element
        /// </summary>
        /// <param name="menuName">The name of the menu that is searched for</param>
        /// <returns>The specic webMenuObject for the element or null of none was found</returns>
        public virtual IWebMenu GetContextMenu(string menuName)
        {
            // Remote objects (this is like COM) throw an exception if the object doesn't exist, catch it so we can return null
            try
            {
                return this.GetMenu(menuName);
            }
            catch(System.Runtime.InteropServices.COMException)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the context menu name for the rightclick
        /// </summary>
        /// <param name="recordid">The position within the webTable object where the rightclick occured -1 if not in a table</param>
        /// <returns>The popup menu to display</returns>
        public virtual string GetContextMenuName(int recordid)
        {
            // Stays empty when there is no view, so callers receive an empty menu name instead of
            // null.
            string displayMenu = string.Empty;
            if (this.View != null)
            {
                // A negative record id means the click was outside any table row, so the
                // view-level popup menu applies.
                if (recordid < 0)
                {
                    displayMenu = this.View.PopupMenu;
                    if (this.Folder != null)
                        displayMenu = this.Folder.Substitute(displayMenu);

                }
                else
                {
                    displayMenu = this.View.PopupMenuElement;

                    IWebRecord rec = this.GetRecordFromId(recordid);

                    // When the record id does not resolve, the menu name is substituted against
                    // the folder, if there is one, instead of a record.
                    if (rec == null)
                    {
                        if (this.Folder != null)
                            displayMenu = this.Folder.Substitute(displayMenu);
                    }
                    else
                        displayMenu = rec.Substitute(displayMenu);
                }
            }
            return displayMenu;
        }

        /// <summary>
        /// Executes the contextMenu for the element on the userPage
        /// </summary>
        /// <param name="callingPage">The page on which the context menu was called</param>
        /// <param name="commandId">The id of the context menu</param>
        public virtual void ExecuteContextMenu(RenderablePage callingPage, int commandId)
        {
            //do nothing for now, menu calling methods are executed client side
        }

        public virtual IWebRecord GetRecordFromId(int id)
        {
            // Remote objects (this is like COM) throw an exception if the object doesn't exist, catch it so we can return null
            try
            {
                return (this.Folder == null) ? null : this.Folder.GetRecordAtRecId(id);
            }
            catch(System.Runtime.InteropServices.COMException)
            {
                return null;
            }
        }

        /// <summary>
        /// The stack starts empty and is filled by the overrides on the way up the tree, so the
        /// string reflects the active child path at call time.
        /// </summary>
        public string getWebStructureString(IWebRecord record)
        {
            Stack<int> stack = new Stack<int>();
            // Without a record the unsubstituted root filter prefix is returned and no structure
            // path is appended.
            if (record != null)
                return record.Substitute(this.Application.MainWindow.RootView.FilterPrefix) + this.getWebStructureString(stack);
            return this.Application.MainWindow.RootView.FilterPrefix;
        }

        #endregion



        /// <summary>
        /// @see IWebViewBase#getWebStructureString
        /// </summary>
        public virtual string getWebStructureString(Stack<int> stack)
        {
            // Recursion climbs to the root first and pops on the way back, so the root level comes
            // first in the string; for pushes 2 then 0 the result is "_0_2".
            ViewElement ve = this.ParentNode as ViewElement;
            if (ve == null)
                return "_" + stack.Pop();
            return ve.getWebStructureString(stack) + "_" + stack.Pop();
        }

        #region ViewElement implementation of IWebViewBase Members
        /// <summary>
        /// @see IWebViewBase#get_Selected
        /// </summary>
        public virtual IWebSelection get_Selected(IWebViewBase pView)
        {
            throw new System.NotImplementedException("get_Selected is not implemented on ViewElement");
        }

        /// <summary>
        /// @see IWebViewBase#NotifyChildChanged
        /// </summary>
        public virtual void NotifyChildChanged(IWebViewBase pView)
        {
        }

        /// <summary>
        /// @see IWebViewBase#ConfigurationChanged
        /// </summary>
        public virtual void ConfigurationChanged()
        {
        }

        /// <summary>
        /// @see IWebViewBase#get_Folder
        /// </summary>
        public virtual IWebFolder Folder
        {
            get
            {
                IWebFolder folder = null;
                // Folder lookup order is the own view, then the parent record, then the parent
                // view, and the first non-null result wins.
                if (this.View != null)
                {
                    folder = this.View.Folder;
                }
                if (folder == null && this.ParentRecord != null)
                    folder = this.ParentRecord.Folder;
                if (folder == null && this.Parent != null)
                    folder = this.Parent.Folder;

                return folder;
            }
        }

        /// <summary>
        /// @see IWebViewBase#Focus
        /// </summary>
        public virtual void Focus(int RecID)
        {
        }

        /// <summary>
        /// @see IWebViewBase#SelectNone
        /// </summary>
        public virtual void SelectNone()
        {
        }

        /// <summary>
        /// @see IWebViewBase#EditField
        /// </summary>
        public virtual void EditField(int RecID, string FieldName)
        {
        }

        /// <summary>
        /// @see IWebViewBase#GetActiveFolderView
        /// </summary>
        public virtual IWebViewBase GetActiveFolderView()
        {
            return Parent.GetActiveFolderView();
        }


        /// <summary>
        /// @see IWebViewBase#ChildrenCount
        /// </summary>
        public virtual int ChildrenCount
        {
            get { return this.ChildNodes.Count; }
        }

        /// <summary>
        /// @see IWebViewBase#SelectInvert
        /// </summary>
        public virtual void SelectInvert()
        {
        }

        /// <summary>
        /// @see IWebViewBase#get_Shown
        /// </summary>
        public virtual IWebSelection get_Shown()
        {
            return null;
        }

        /// <summary>
        /// @see IWebViewBase#ActiveChild
        /// </summary>
        public virtual int ActiveChild
        {
            get
            {
                return -1;
            }
            set
            {

            }
        }

        /// <summary>
        /// @see IWebViewBase#Class
        /// </summary>
        public virtual int Class
        {
            get { return 1; }
        }

        /// <summary>
        /// @see IWebViewBase#SelectedCount
        /// </summary>
        public virtual int SelectedCount
        {
            get { return 0; }
        }


        /// <summary>
        /// @see IWebViewBase#DoRefresh
        /// </summary>
        public virtual bool DoRefresh()
        {
            return false;
        }

        /// <summary>
        /// check wether this element has been created
        /// </summary>
        public bool IsCreated { get { return _isCreated; } }
        /// <summary>
        /// @see IWebViewBase#Create
        /// </summary>
        public virtual bool Create()
        {
            // Always returns true and marks the element created, so ActiveChild only calls Create
            // once per element.
            return _isCreated = true;
        }

        /// <summary>
        /// @see IWebViewBase#get_Child
        /// </summary>
        public virtual IWebViewBase get_Child(int Number)
        {
            XmlNode node = this.ChildNodes.Item(Number);
            // Non-view child nodes read as null, and an out-of-range Number also yields null from
            // Item.
            if (node is ViewElement)
                return (ViewElement)node;
            return null;
        }

        /// <summary>
        /// @see IWebViewBase#SelectRemove
        /// </summary>
        public virtual void SelectRemove(int RecID)
        {
        }

        /// <summary>
        /// @see IWebViewBase#LastCreatedChildName
        /// </summary>
        public virtual string LastCreatedChildName
        {
            get { throw new System.NotImplementedException("Do not use LastCreatedChildName on WebServer"); }
        }

        /// <summary>
        /// @see IWebViewBase#GetConfiguration
        /// </summary>
        public virtual WebConfigurationComponent GetConfiguration(string TypeString)
        {
            return this.Parent.GetConfiguration(TypeString);
        }

        /// <summary>
        /// not implemented on webserver side
        /// </summary>
        public virtual void StartDesigner()
        {
        }

        IWebViewBase _parent;
        /// <summary>
        /// @see IWebViewBase#Parent
        /// </summary>
        public virtual IWebViewBase Parent
        {
            get
            {
                // The parent is cached on first read, so moving the node to another parent later
                // is not reflected.
                if (this._parent == null)
                    this._parent = this.ParentNode as IWebViewBase;
                return this._parent;
            }
        }

        /// <summary>
        /// @see IWebViewBase#get_Focus
        /// </summary>
        public virtual IWebSelection get_Focus(IWebViewBase pView)
        {
            throw new System.NotImplementedException("get_Focus is not implemented on ViewElement");
        }

        /// <summary>
        /// @see IWebViewBase#SelectToggle
        /// </summary>
        public virtual void SelectToggle(int RecID)
        {
        }

        /// <summary>
        /// @see IWebViewBase#SelectSet
        /// </summary>
        public virtual void SelectSet(int RecID)
        {
        }

        /// <summary>
        /// @see IWebViewBase#SelectAll
        /// </summary>
        public virtual void SelectAll()
        {
        }
        #endregion

        #region implementation specific members
        /// <summary>
        /// @see Webcomponent#NotifyAction
        /// </summary>
        public abstract void NotifyAction(NotifyOperator Operation, string TableName, int RecID);

        /// <summary>
        /// @see Webcomponent#DoUpdate
        /// </summary>
        public abstract void DoUpdate();


        /// <summary>
        /// return the element that is used for saving information about the view. May be null to indicate that no saving is to be done.
        /// </summary>
        public virtual ViewElement getSaveable()
        {
            return null;
        }

        /// <summary>
        /// Records where the last update's data came from: nothing yet, the database, or saved
        /// state.
        /// </summary>
        protected enum UpdateStates { None, FromDatabase, FromSaved, SimpleDataRefresh };

        // This just returns an empty node list containing no XmlNodes
        protected class EmptyNodeList : XmlNodeList
        {
            public EmptyNodeList() { }
            protected class EmptyNodeEnumerator : System.Collections.IEnumerator
            {
                public void Reset() {}
                public bool MoveNext() { return false; }
                public object Current { get { return null; } }
            }
            public override System.Collections.IEnumerator GetEnumerator() { return new EmptyNodeEnumerator(); }
            public override int Count { get { return 0; } }
            public override XmlNode Item(int index) { return null; }
        }
        #endregion
    }

    /// <summary>
    /// A view element whose children are built from the child views of a container view and of
    /// which one child is active at a time.
    /// </summary>
    public abstract class ContainerElement : ViewElement
    {
        #region ContainerElement Members

        private bool _isInUpdate;

        /// <summary>
        /// A small structure for locking of the current update if recursive
        /// applied at: NotifyChildChanged
        /// </summary>
        protected struct UpdateLock
        {
            bool boolLock;
            public UpdateLock(ref bool lockingBoolean) { boolLock = lockingBoolean; }
            public bool IsLocked { get { return false; } }
            public void AquireLock() { }
            public void ReleaseLock() { }
        }
        protected UpdateLock updateLock;

        protected ContainerElement(string localname, WebElement parentElement, WebView view)
            : base(localname, parentElement, view)
        {           
            // The struct copies the boolean value at construction, so later changes to _isInUpdate
            // are not seen and IsLocked always reports false.
            this.updateLock = new UpdateLock(ref this._isInUpdate);
        }

        /// <summary>
        /// @see ViewElement#get_Focus
        /// </summary>
        public override IWebSelection get_Focus(IWebViewBase pView)
        {
            // A request from the parent is answered by the active child; any other caller is
            // delegated upward to the parent.
            if (pView == this.Parent)
            {
                // COMException is thrown so COM-style callers, such as GetContextMenu, handle a
                // missing active child as they would a missing remote object.
                if (ActiveChildElement == null)
                    throw new System.Runtime.InteropServices.COMException("No active child on container to get the focus of");
                return this.ActiveChildElement.get_Focus(this);
            }
            return Parent.get_Focus(this);
        }

        /// <summary>
        /// @see ViewElement#Focus
        /// </summary>
        public override void Focus(int RecordId)
        {
            // Focus is forwarded up to the nearest ancestor that implements it; a parent that is
            // not a ViewElement ignores it.
            if (Parent is ViewElement)
                ((ViewElement)Parent).Focus(RecordId);
        }
        

        /// <summary>
        /// @see ViewElement#NotifyAction
        /// </summary>
        public override void NotifyAction(NotifyOperator Operation, string TableName, int RecID)
        {
            // Notifications go only to the active child; inactive children are not told about
            // changes.
            if (ActiveChildElement != null)
                ActiveChildElement.
                    NotifyAction(Operation, TableName, RecID);
        }

        /// <summary>
        /// @see ViewElement#NotifyChildChanged
        /// </summary>
        public override void NotifyChildChanged(IWebViewBase pView)
        {
            if (this.updateLock.IsLocked)
                return;
            this.Parent.NotifyChildChanged(this);
        }

        /// <summary>
        /// is the child node specified visible in the current view?
        /// </summary>
        /// <remarks>
        /// a child node is deemed visible when it is one of the child nodes of this container
        /// </remarks>
        public override bool IsChildVisible(XmlNode childNode)
        {
            // Reading ChildNodes may build the children from the view structure on first use.
            foreach (XmlNode node in this.ChildNodes)
                if (node == childNode)
                    return true;
            return false;
        }


        /// <summary>
        /// read the next structure level from the web view
        /// </summary>
        /// <remarks>
        /// adds the child nodes of this element in the web view structure
        /// </remarks>
        private void readNextStructureLevel()
        {
            // Non-container views have no child level, so nothing is added.
            ContainerView cv = View as ContainerView;
            if (cv == null)
                return;

            foreach (IWebView iwv in cv.ChildViews)
            {
                // createWebElement is expected to append the new element to this container, which
                // is what makes HasChildNodes true afterwards.
                Application.
                    createWebElement(this, (WebView)iwv.BaseView);
            }
        }

        public override System.Xml.XmlNodeList ChildNodes
        {
            get
            {
                // Children are built lazily on first access; a container view with no child views
                // is rebuilt on every access because it stays empty.
                if (!this.HasChildNodes)
                    readNextStructureLevel();
                if (this.HasChildNodes)
                    return base.ChildNodes;
                return new EmptyNodeList();
            }
        }



        /// <summary>
        /// @see ViewElement#getWebStructureString
        /// </summary>
        public override string getWebStructureString(Stack<int> stack)
        {
            if (ActiveChildElement == null)
            {
                // -1 marks that no child is active at this level.
                stack.Push(-1);
            }
            else
            {
                stack.Push(ActiveChild);
            }
            return base.getWebStructureString(stack);
        }

        int activeChildIndex = -1;
        /// <summary>
        /// @see IWebViewBase#ActiveChild
        /// </summary>
        public override int ActiveChild
        {
            get
            {
                return activeChildIndex;
            }
            set
            {
                // Item also builds the children if needed, and an index outside the range yields
                // null and is rejected.
                XmlNode node = ChildNodes.Item(value);
                if (node == null)
                    throw new System.ArgumentException("ActiveChild " + value + "could not be set");
                // Setting the same index again does nothing, so a redundant set causes no refresh
                // and no update.
                if (activeChildIndex != value)
                {
                    activeChildIndex = value;
                    this.RefreshNeeded = true;
                    if (ActiveChildElement != null)
                    {
                        if (!ActiveChildElement.IsCreated)
                            ActiveChildElement.Create();
                        try
                        {
                            // Update failures of the newly active child are swallowed so the
                            // switch of active child still takes effect.
                            ActiveChildElement.DoUpdate();
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// get the currentlu active child node
        /// </summary>
        public ViewElement ActiveChildElement
        {
            get
            {
                // With activeChildIndex at -1 the indexer yields null, so no child is active until
                // one is set.
                return ChildNodes[ActiveChild] as ViewElement;
            }
        }
        #endregion
    }
}
