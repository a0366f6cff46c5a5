/*
 * Lets an edit window act as the record, the selection and the folder for its own views. Record
 * calls are forwarded to parentRecord, and folder calls are forwarded to the folder of that
 * record, which is fetched lazily. Unsaved edits are tracked in HaveFieldsChanged and
 * IsRecordSaved and mirrored in the "..RecordChanged" value as "1" or "0". DoUpdate, reached from
 * child views through NotifyChildChanged, marks fields as changed, while Insert and Update mark
 * the record as saved. The nested WebRecord2CompassRecord exposes any IWebRecord as a
 * Compass2000Server.RecordBuffer, and two wrappers count as equal when they wrap the same record.
 */
using System;
using Compass2000Server;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.Configuration.WebViews;

namespace Autodesk.Productstream.Compass.Webserver.Application
{
    /// <summary>
    /// Single-record window: any position, RecID or key lookup resolves to this element or to
    /// parentRecord, and Clone, CreateBuffer and CreateSelection return this same instance rather
    /// than a copy.
    /// </summary>
    public sealed class EditWindowElement : ControlWindowElement, IDisposable, IWebRecord, IWebSelection, IWebFolder
    {
        /// <summary>
        /// Becomes true after a successful Insert or Update and is never reset in this class, so
        /// from then on the changed symbol can only be written as "0".
        /// </summary>
        public bool IsRecordSaved;
        private IWebFolder _folder;
        private bool _fieldsChanged;
        /// <summary>
        /// Caches parentRecord.Folder on the first read and returns null while there is no parent
        /// record. OnDispose clears the cache, so a later read fetches the folder again.
        /// </summary>
        private IWebFolder folder
        {
            get
            {
                if ((this._folder == null) && (this.parentRecord != null))
                {
                    this._folder = this.parentRecord.Folder;
                }
                return this._folder;
            }
            set
            {
                this._folder = value;
            }
        }

        public string CloseFunctionName
        {
            get
            {
                return RootView.CloseFunctionName;
            }
        }

        /// <summary>
        /// Setting true also publishes the changed symbol, subject to IsRecordSaved. Setting false
        /// only clears the flag and leaves the "..RecordChanged" value as it was.
        /// </summary>
        public bool HaveFieldsChanged
        {
            get
            {
                return this._fieldsChanged;
            }
            set
            {
                if (value)
                    this.SetRecordBufferChangedSymbol(true);
                this._fieldsChanged = value;
            }
        }
        
        /// <summary>
        /// The changed symbol is written as "0" before the root view updates, so the window starts
        /// out unmodified.
        /// </summary>
        public EditWindowElement(WebElement creatingElement, string title, WebUserApplication application, bool isModal, WebView View, IWebRecord Buffer)
            : base(creatingElement, title, WebElementType.EditWindow.ToString(), application, View, Buffer, isModal, false)
        {
            PageName = "editwindow.aspx";
            this.SetRecordBufferChangedSymbol(false);
            if (this.RootViewElement != null)
            {
                this.RootViewElement.DoUpdate();
            }
        }

        #region overridden members of ControlWindowElement

        /// <summary>
        /// The window serves as its own menu element; menu commands go through its IWebFolder
        /// members to the record's folder.
        /// </summary>
        public override IWebViewBase MenuElement
        {
            get { return this; }
        }

        /// <summary>
        /// Builds the root view element for the view, with this window as its owner.
        /// </summary>
        protected override void focusRecord(WebView View)
        {
            this.RootViewElement = this.Application.createViewElement(this, View);
        }

        protected override void setModalSymbol(bool isModal)
        {
            this.SetValue(modalString, isModal ? modalStringValue1 : modalStringValue0);
        }

        /// <summary>
        /// Returns a new wrapper on every read. Wrappers compare by the record they hold, so two
        /// reads are == equal even though they are different objects.
        /// </summary>
        public Compass2000Server.RecordBuffer ComRecord
        {
            get { return new EditWindow2CompassRecord(this); }
        }

        /// <summary>
        /// Syncs the database and refreshes the application views before the base dispose runs. An
        /// error is logged and swallowed, so disposal still completes.
        /// </summary>
        protected override void OnDispose()
        {
            if (this.User != null && this.Application != null)
            {
                try
                {
                    this.User.DbDatasync();
                    this.Application.DoRefresh();
                }
                catch (Exception ex)
                {
                    GlobalFunctions.logError(this.User, "Updating views from edit window failed", ex);
                }
            }
            base.OnDispose();
            this._folder = null;
        }

        /// <summary>
        /// Wraps this element itself, so COM callers reach the record through the window's
        /// forwarding members.
        /// </summary>
        private sealed class EditWindow2CompassRecord : WebRecord2CompassRecord
        {
            public EditWindow2CompassRecord(EditWindowElement element) : base(element, element.Application)
            {
            }
        }

        /// <summary>
        /// Each RecordBuffer member forwards to the wrapped IWebRecord. RecordBuffer arguments are
        /// turned back into IWebRecord through the application's Types.GetRecord, and folder, field
        /// and record results are wrapped again through ComFolder, ComField or ComRecord, with null
        /// passed through unchanged.
        /// </summary>
        public abstract class WebRecord2CompassRecord : WebWrapper, Compass2000Server.RecordBuffer
        {
            private IWebRecord Record;
            protected WebRecord2CompassRecord(IWebRecord record, WebUserApplication application)
                : base(record, application)
            {
                this.Record = record;
            }
            /// <summary>
            /// A null wrapper counts as a null record. For example, null == a wrapper of record R
            /// compares null with R and gives false, while two null wrappers give true.
            /// </summary>
            public static bool operator ==(WebRecord2CompassRecord firstWrapper, WebRecord2CompassRecord secondWrapper)
            {
                IWebRecord firstRecord = null;
                IWebRecord secondRecord = null;
                if(!IsNull(firstWrapper))
                    firstRecord = firstWrapper.Record;

                if(!IsNull(secondWrapper))
                    secondRecord = secondWrapper.Record;

                // IWebRecord is an interface type, so == here compares references.
                return firstRecord == secondRecord;
            }
            public static bool operator !=(WebRecord2CompassRecord firstWrapper, WebRecord2CompassRecord secondWrapper)
            {
                return !(firstWrapper == secondWrapper);
            }
            public Autodesk.Productstream.Compass.Webserver.ComInterop.IWebRecord WebRecord
            {
                get
                {
                    return this.Record;
                }
            }

            #region RecordBuffer Members

            /// <summary>
            /// Stays consistent with Equals because both depend only on the wrapped record.
            /// </summary>
            public override int GetHashCode()
            {
                return Record.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                return this == (obj as WebRecord2CompassRecord);
            }

            public string CallStrFunction(string FuncName, string Arg, string Text)
            {
                return Record.CallStrFunction(FuncName, Arg, Text);
            }

            public object GetValue(object Item)
            {
                return Record.GetValue(Item);
            }

            public void Insert()
            {
                Record.Insert();
            }

            public void SetValue(object Item, object newVal)
            {
                Record.SetValue(Item, newVal);
            }

            /// <summary>
            /// Adapts the bool result of IWebRecord to the out parameter that the COM signature
            /// requires.
            /// </summary>
            public void CheckCondition(string Name, out bool pValue)
            {
                pValue = Record.CheckCondition(Name);
            }

            public CompassFolder Folder
            {
                get
                {
                    IWebFolder folder = Record.Folder;
                    if (folder != null)
                    return folder.ComFolder;
                    return null;
                }
            }

            public IUlmField GetField(object Item)
            {
                WebField field = Record.GetField(Item);
                if( field != null )
                    return field.ComField;
                else
                    return null;
            }

            public int FieldCount
            {
                get
                {
                    return this.Record.FieldCount;
                }
            }

            public int RecID
            {
                get
                {
                    return this.Record.RecID;
                }
                set
                {
                    this.Record.RecID = value;
                }
            }

            public void Delete()
            {
                this.Record.Delete();
            }

            public void Update()
            {
                this.Record.Update();
            }

            public string EntityType
            {
                get
                {
                    return this.Record.EntityType;
                }
            }

            public void Merge(Compass2000Server.RecordBuffer pRec)
            {
                this.Record.Merge(this._application.Types.GetRecord(pRec));
            }

            public void Load(Compass2000Server.RecordBuffer pRec)
            {
                this.Record.Load(this._application.Types.GetRecord(pRec));
            }

            public string KeyWhere
            {
                get
                {
                    return this.Record.KeyWhere;
                }
            }

            public int CallFunction(string FuncName, string Arg, string Text)
            {
                return this.Record.CallFunction(FuncName, Arg, Text);
            }

            public string Substitute(string TextIn)
            {
                return this.Record.Substitute(TextIn);
            }

            public Compass2000Server.RecordBuffer Duplicate()
            {
                IWebRecord record = this.Record.Duplicate();
                if (record != null)
                return record.ComRecord;
                return null;
            }

            public int ElementRights
            {
                get
                {
                    return this.Record.ElementRights;
                }
            }

            /// <summary>
            /// A wrapper always stands for a real record, so this is constant false.
            /// </summary>
            public bool IsFake
            {
                get
                {
                    return false;
                }
            }

            #endregion
        }

        /// <summary>
        /// Runs the folder function through _callFunction, with this window passed as the record
        /// argument ahead of the name, argument and text.
        /// </summary>
        public override void CallFunction(IWebFolder folder, string name, string argument, string text)
        {
            _callFunction(this.Application, new InteropCaller.FolderFunction(folder.CallFunction), new object[] { this, name, argument, text });
        }
        
        /// <summary>
        /// The edit window is its own focused record and selection for every view, and pView is
        /// ignored.
        /// </summary>
        public override IWebSelection get_Focus(IWebViewBase pView)
        {
            return this;
        }
        
        /// <summary>
        /// Uses the last active view unless it is null or this window, and falls back to the root
        /// view. Returns false when neither view exists.
        /// </summary>
        public override bool DoRefresh()
        {
            IWebViewBase vb = LastActiveView;
            if (vb == null || vb == this) vb = this.RootViewElement;
            if (vb == null) return false;
            else return vb.DoRefresh();
        }

        public override string MainMenuName
        {
            get { return RootView.Toolbar; }
        }

        public override IWebSelection get_Selected(IWebViewBase pView)
        {
            return this;
        }

        /// <summary>
        /// The window is marked as changed before pView is checked. A null pView therefore still
        /// sets HaveFieldsChanged and then throws.
        /// </summary>
        public override void NotifyChildChanged(IWebViewBase pView)
        {
            this.DoUpdate();
            if (pView != null)
            {
                pView.DoUpdate();
            }
            else
            {
                throw new ArgumentException("NotifyChildChanged needs IViewBase interface");
            }
        }

        /// <summary>
        /// Invalidate goes to the base for every window. When the root view has SendNotifications
        /// off, Delete, Insert and Update are dropped. Other operations go to the last active view,
        /// or to the root view when that is null or this window.
        /// </summary>
        public override void NotifyAction(NotifyOperator Operation, string TableName, int RecID)
        {
            if (Operation == NotifyOperator.Invalidate) // send notifications to all windows
            {
                base.NotifyAction(Operation, TableName, RecID);
                return;
            }
            if (this.RootView != null && !this.RootView.SendNotifications)
            {
                switch (Operation)
                {
                    case NotifyOperator.Delete:
                    case NotifyOperator.Insert:
                    case NotifyOperator.Update:
                        return;
                }                
            }

            IWebViewBase vb = LastActiveView;
            if (vb == null || vb == this)
                vb = this.RootViewElement;
            if (vb != null)
            {
                vb.NotifyAction(Operation, TableName, RecID);
            }
        }

        #endregion
        
        #region modify flag changed
        /// <summary>
        /// After a save, a request to show "1" is turned into "0". For example, once Update has
        /// run, a field edit calls DoUpdate, which sets HaveFieldsChanged true, yet
        /// "..RecordChanged" stays "0".
        /// </summary>
        public void SetRecordBufferChangedSymbol(bool hasChanged)
        {
            if (hasChanged && this.IsRecordSaved)
            {
                hasChanged = false;
            }

            if (hasChanged)
            {
                SetValue("..RecordChanged", "1");
            }
            else
            {
                SetValue("..RecordChanged", "0");
            }
        }
        /// <summary>
        /// Writes the current value of HaveFieldsChanged again; the edit page calls this before it
        /// runs the close function.
        /// </summary>
        public void UpdateRecordChangedSymbol()
        {
            this.SetRecordBufferChangedSymbol(this.HaveFieldsChanged);
        }
        #endregion

        #region IWebRecord Members
        /// <summary>
        /// If the parent insert throws, IsRecordSaved and the symbol are left untouched.
        /// _fieldsChanged is not cleared here.
        /// </summary>
        public void Insert()
        {
            this.parentRecord.Insert();
            this.IsRecordSaved = true;
            this.SetRecordBufferChangedSymbol(false);
        }

        /// <summary>
        /// Same order as Insert: the saved state is recorded only after the parent update returns.
        /// </summary>
        public void Update()
        {
            this.parentRecord.Update();
            this.IsRecordSaved = true;
            this.SetRecordBufferChangedSymbol(false);
        }

        public string CallStrFunction(string FuncName, string Arg, string Text)
        {
            return this.parentRecord.CallStrFunction(FuncName, Arg, Text);
        }

        public object GetValue(object Item)
        {
            return this.parentRecord.GetValue(Item);
        }

        public void SetValue(object Item, object newVal)
        {
            this.parentRecord.SetValue(Item, newVal);
        }

        public bool CheckCondition(string Name)
        {
            return this.parentRecord.CheckCondition(Name);
        }

        /// <summary>
        /// Callers receive the window itself as the folder, so folder calls still go through the
        /// forwarding members below; setting the folder is not supported.
        /// </summary>
        public override IWebFolder Folder
        {
            get
            {
                return this;
            }
            set
            {
                throw new NotImplementedException("Setting Folder not implemented on EditWindowElement");
            }
        }

        public WebField GetField(object Item)
        {
            return this.parentRecord.GetField(Item);
        }

        public int FieldCount
        {
            get
            {
                return this.parentRecord.FieldCount;
            }
        }

        public int RecID
        {
            get
            {
                return this.parentRecord.RecID;
            }
            set
            {
                this.parentRecord.RecID = value;
            }
        }

        public void Delete()
        {
            this.parentRecord.Delete();
        }

        public string EntityType
        {
            get { return this.parentRecord.EntityType; }
        }

        public void Merge(IWebRecord pRec)
        {
            this.parentRecord.Merge(pRec);
        }

        public void Load(IWebRecord pRec)
        {
            this.parentRecord.Load(pRec);
        }

        public string KeyWhere
        {
            get { return this.parentRecord.KeyWhere; }
        }

        public int CallFunction(string FuncName, string Arg, string Text)
        {
            return this.parentRecord.CallFunction(FuncName, Arg, Text);
        }

        public string Substitute(string TextIn)
        {
            return this.parentRecord.Substitute(TextIn);
        }

        public IWebRecord Duplicate()
        {
            return this.parentRecord.Duplicate();
        }

        public int ElementRights
        {
            get { return this.parentRecord.ElementRights; }
        }
        #endregion
        public override void RemoveAll()
        {
            base.RemoveAll();
        }
        public IWebSelection Clone()
        {
            return this;
        }

        /// <summary>
        /// RecID is ignored because the window only ever holds its parent record.
        /// </summary>
        public override IWebRecord GetRecordAtRecId(int RecID)
        {
            return this.parentRecord;
        }

        /// <summary>
        /// The key is ignored; the result is always the parent record with a count of 1.
        /// </summary>
        public override int GetRecordByKey(IWebRecord pBuffer, out IWebRecord ppBuffer)
        {
            ppBuffer = this.parentRecord;
            return 1;
        }

        #region hm...

        /// <summary>
        /// Calls made through the IWebSelection interface do nothing, whereas the public DoUpdate
        /// marks the fields as changed.
        /// </summary>
        void IWebSelection.DoUpdate()
        {

        }
        /// <summary>
        /// Any update notification counts as a field change, which in turn publishes the changed
        /// symbol.
        /// </summary>
        public override void DoUpdate()
        {
            this.HaveFieldsChanged = true;           
        }
        #endregion
        #region new IWebRecord members from the view..view does not support a view at theis time...
        //start of IWebRecord
        public override IWebRecord GetRecordAt(int Pos)
        {
            // The window holds exactly one record, so only position 0 is valid.
            if (Pos != 0)
                throw new System.ArgumentException("Position has to be 0 on GetRecordAt");

            return this;
        }

        public string DBViewName { get { return this.folder.DBViewName; } }

        string IWebFolder.Title { get { return this.folder.Title; } }

        public string DBTableName { get { return this.folder.DBTableName; } }

        public Compass2000Server.IInternalConfiguration Configuration
        {
            get
            {
                throw new System.NotImplementedException("EditWindow has no Configuration");
            }
        }

        #endregion

        #region start of IWebViewBase

        #region IWebViewBase Elements
        public override int ActiveChild
        {
            get
            {
                throw new System.NotImplementedException("ActiveChild is not implemented on EditWindowElement");
            }
            set
            {
                throw new System.NotImplementedException("ActiveChild is not implemented on EditWindowElement");
            }
        }
        #endregion
        #endregion
        #region IWebFolder elements

        /// <summary>
        /// Returns the folder's hash code, which throws if no folder can be obtained.
        /// </summary>
        public override int Class
        {
            get { return this.folder.GetHashCode(); }
        }

        string IWebFolder.Name
        {
            get
            {
                return this.folder.Name;
            }
        }

        public CompassFolder ComFolder
        {
            get
            {
                return this.folder.ComFolder;
            }
        }

        public int GetFieldDec(int FieldNo)
        {
            return this.folder.GetFieldDec(FieldNo);
        }

        /// <summary>
        /// pView is ignored and the value is written straight into the record. HaveFieldsChanged is
        /// not set here.
        /// </summary>
        public void UpdateField(IWebViewBase pView, string FieldName, object value)
        {
            this.SetValue(FieldName, value);
        }

        public bool TestKey(object Key)
        {
            throw new NotImplementedException("EditWindowElement does not implement TestKey");
        }

        public int GetChkMenuCommandRec(IWebRecord pFocused, IWebSelection pSelected, string MenuName, int Command)
        {
            return this.folder.GetChkMenuCommandRec(pFocused, pSelected, MenuName, Command);
        }

        public void DoDrop(IWebViewBase pView, int Effect, int pOleDataObject, int RecIdAtDropPosition)
        {
            throw new NotImplementedException("EditWindowElement does not implement DoDrop");
        }

        public FieldTypeEnum GetFieldType(int FieldNo)
        {
            return this.folder.GetFieldType(FieldNo);
        }

        public int GetChkMenuCommand(IWebViewBase pView, string MenuName, int Command)
        {
            return this.folder.GetChkMenuCommand(pView, MenuName, Command);
        }

        public bool CheckCondition(IWebViewBase pView, string Name)
        {
            return this.folder.CheckCondition(pView, Name);
        }

        public string GetTextListFromID(string ID, out int pSelectedItem)
        {
            return this.folder.GetTextListFromID(ID, out pSelectedItem);
        }


        /// <summary>
        /// pView is replaced by LastActiveView before the command is passed to the folder.
        /// </summary>
        public void DoMenuCommand(IWebViewBase pView, string MenuName, int Command)
        {
            this.folder.DoMenuCommand(this.LastActiveView, MenuName, Command);
        }

        /// <summary>
        /// Drops are not supported: this effect is always 0 and DoDrop throws.
        /// </summary>
        public int GetDropEffect(IWebViewBase pView, int keyState, int pOleDataObject, int RecIdAtDropPosition)
        {
            return 0;
        }

        public void DoMenuCommandRec(IWebRecord pFocusedRecord, IWebSelection pSelected, string MenuName, int Command)
        {
            this.folder.DoMenuCommandRec(pFocusedRecord, pSelected, MenuName, Command);
        }

        public IWebRecord CreateBuffer()
        {
            return this;
        }

        /// <summary>
        /// Does nothing, because the window keeps no per-record cache.
        /// </summary>
        public void InvalidateCacheAtRecId(IWebViewBase pView, int RecID)
        {
        }

        public string GetNewKey(string Argument)
        {
            throw new NotImplementedException("GetNewKey not implemented on EditWindowElement");
        }

        public WebMenu GetMenuRec(IWebRecord pFocusedRecord, IWebSelection pSelected, string Name)
        {
            return this.folder.GetMenuRec(pFocusedRecord, pSelected, Name);
        }

        public int PutSelectionInDataSource(IWebSelection pSelection, ref int pOleDataSource)
        {
            throw new NotImplementedException("PutSelectionInDataSource not implemented on EditWindowElement");
        }

        public bool CheckConditionRec(IWebRecord pFocusedRecord, IWebSelection pSelected, string Name)
        {
            return this.folder.CheckConditionRec(pFocusedRecord, pSelected, Name);
        }

        public int CallFunctionRec(IWebRecord pFocusedRecord, IWebSelection pSelected, string FuncName, string Arg, string Text)
        {
            return this.folder.CallFunctionRec(pFocusedRecord, pSelected, FuncName, Arg, Text);
        }

        public string GetFieldName(int FieldNo)
        {
            return this.folder.GetFieldName(FieldNo);
        }

        public IWebSelection CreateSelection()
        {
            return this;
        }

        /// <summary>
        /// The enum member's name is used as the configuration key.
        /// </summary>
        public WebConfigurationComponent GetConfiguration(CONFIGTYPE Type)
        {
            return this.Application.GetConfiguration(Type.ToString());
        }

        /// <summary>
        /// Retrieves the menu definition for a specified menu.
        /// </summary>
        /// <param name="pView">
        /// <p>The view in the current folder on which the menu is based.
        /// ie. pView.GetFolder() == this; </p>
        /// <p>pView can be null. This can be checked at runtime using the method CompassFolder.IsNullViewValid().</p>
        /// </param>
        /// <param name="Name">The name of the menu.</param>
        /// <returns><see cref="IMenu" />. If no menu of the specified name is found a null is returned.</returns>
        public WebMenu GetMenu(IWebViewBase pView, string Name)
        {
            return this.folder.GetMenu(pView, Name);

        }

        /// <summary>
        /// Called when an unknown function is called from .ULD or .ULS.
        /// </summary>
        /// <param name="pView">
        /// <p>The view in the current folder on which the method is based.
        /// ie. pView.GetFolder() == this; </p>
        /// <p>pView can be null. This can be checked at runtime using the method CompassFolder.IsNullViewValid().</p>
        /// </param>
        /// <param name="FuncName">the name of the function.</param>
        /// <param name="Arg"> is the result from the argument extaction in in the ULS II file.</param>
        /// <param name="Text"> is the result from the expression extaction in in the ULS II file.</param>
        /// <returns></returns>
        public int CallFunction(IWebViewBase pView, string FuncName, string Arg, string Text)
        {
            return this.folder.CallFunction(pView, FuncName, Arg, Text);
        }

        public int GetFieldNo(string FieldName)
        {
            return this.folder.GetFieldNo(FieldName);
        }

        public int GetFieldLen(int FieldNo)
        {
            return this.folder.GetFieldLen(FieldNo);
        }

        public bool IsFieldUpdateable(IWebViewBase pView, string FieldName)
        {
            return this.folder.IsFieldUpdateable(pView, FieldName);
        }

        #endregion
    }
}
