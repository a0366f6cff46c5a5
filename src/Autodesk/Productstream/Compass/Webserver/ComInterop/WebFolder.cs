/*
 * Adapts folders between the server's COM folder objects and the web layer's IWebFolder, in both
 * directions. WebFolder2Folder exposes an IWebFolder through the COM IFolder interface. It maps
 * each COM view, record or selection argument to its web wrapper through _application.Types, then
 * unwraps the web results back to COM objects such as ComRecord, ComMenu and ComFolder. WebFolder
 * goes the other way: it wraps a COM folder as IWebFolder, converts web arguments to COM, and
 * wraps COM results through the same Types registry. In both classes equality means wrapping the
 * same underlying object. WebFolder caches some properties on first read and processes pending
 * refreshes after every menu command.
 */
using System;
using System.Data;
using Autodesk.Productstream.Compass.Webserver.Application;

using Compass2000Server;

namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	#region Legacy 1.3 binary type...
    /// <summary>
    /// Lets code that expects a COM IFolder be handed a web folder. Every member delegates to
    /// _folder, translating arguments and results between the COM and web representations.
    /// </summary>
    public sealed class WebFolder2Folder : WebWrapper, Compass2000Server.IFolder
    {
        #region 1.3 binary interface...
        /// <summary>
        /// Set once by the constructor and the target of every call. Apart from CompassFolder and
        /// the equality operators, members dereference it without checking for null.
        /// </summary>
        private IWebFolder _folder;

        /// <summary>
        /// Two wrappers are equal when they hold the same IWebFolder instance, since == on
        /// interface types compares references. A null wrapper counts as wrapping null, so two
        /// nulls are equal.
        /// </summary>
        public static bool operator ==(WebFolder2Folder firstWrapper, WebFolder2Folder secondWrapper)
        {
            IWebFolder firstFolder = null;
            IWebFolder secondFolder = null;
            // The null test goes through WebWrapper.IsNull because writing firstWrapper == null
            // here would call this same operator again.
            if (!WebWrapper.IsNull(firstWrapper))
            {
                firstFolder = firstWrapper._folder;
            }
            if (!WebWrapper.IsNull(secondWrapper))
            {
                 secondFolder = secondWrapper._folder; 
            }
            
            return(firstFolder == secondFolder);
        }

        public static bool operator !=(WebFolder2Folder firstWrapper, WebFolder2Folder secondWrapper)
        {
	        // Defined as the negation of == so that the two operators always agree.
	        return (!(firstWrapper == secondWrapper));
        }

        public override int GetHashCode()
        {
	        // Hashes the wrapped folder so that wrappers equal under == hash alike. This requires
	        // _folder to be non-null.
	        return _folder.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // An object of any other type becomes null through the as cast. It therefore compares
            // equal only if this wrapper's _folder is null.
            return this == (obj as WebFolder2Folder);
        }

        public string DBViewName { get { return _folder.DBViewName; } }

        public Compass2000Server.IInternalApplication Application
        {
            // Builds a new adapter around _application on every read. Nothing is cached, so two
            // reads give different instances.
            get { return new WebUserApplication2InternalApplication(_application); }
        }

        public string DBTableName { get { return _folder.DBTableName; } }

        public Compass2000Server.IInternalConfiguration Configuration { get { return _folder.Configuration; } }

        public int Class { get { return _folder.Class; } }

        public Compass2000Server.CompassFolder CompassFolder
        {
            get
            {
                // The only member here that tolerates a null wrapped folder: it gives null instead
                // of throwing.
                if (_folder != null)
                {
                    return _folder.ComFolder;
                }
                return null;
            }
        }

        public string EntityType { get { return _folder.EntityType; } }
        #endregion

        public WebFolder2Folder(IWebFolder folder, WebUserApplication application)
            : base(folder,application)
	    {
            _folder = folder;
        }

        /// <summary>
        /// The COM view argument is turned into its web view wrapper by
        /// _application.Types.GetViewBase before delegating. Every method here that takes pView
        /// maps it the same way.
        /// </summary>
        public int get_DropEffect(IViewBase pView, int keyState, int pOleDataObject, int RecIdAtDropPos)
        {
            return _folder.GetDropEffect(_application.Types.GetViewBase(pView), keyState, pOleDataObject, RecIdAtDropPos);
        }

        public void UpdateField(IViewBase pView, string FieldName, object value)
        {
            _folder.UpdateField(_application.Types.GetViewBase(pView), FieldName, value);
        }

        public string get_TextListFromID(string ID, out int pSelectedItem)
        {
            return _folder.GetTextListFromID(ID, out pSelectedItem);
        }

        public bool TestKey(object Key)
        {
            return _folder.TestKey(Key);
        }

        public int get_FieldDec(int FieldNo)
        {
            return _folder.GetFieldDec(FieldNo);
        }

        public void DoDrop(IViewBase pView, int Effect, int pOleDataObject, int RecIdAtDropPos)
        {
            _folder.DoDrop(_application.Types.GetViewBase(pView), Effect, pOleDataObject, RecIdAtDropPos);
        }

        public bool CheckCondition(IViewBase pView, string Name)
        {
            return _folder.CheckCondition(_application.Types.GetViewBase(pView), Name);
        }

        public int get_FieldLen(int FieldNo)
        {
            return _folder.GetFieldLen(FieldNo);
        }

        public void DoMenuCommand(IViewBase pView, string MenuName, int Command)
        {
            _folder.DoMenuCommand(_application.Types.GetViewBase(pView), MenuName, Command);
        }

        public FieldTypeEnum get_FieldType(int FieldNo)
        {
            return _folder.GetFieldType(FieldNo);
        }

        public RecordBuffer CreateBuffer()
        {
            // A null record from the folder stays null; otherwise the COM buffer it wraps is
            // returned.
            IWebRecord record = _folder.CreateBuffer();
            if (record != null)
            {
                return record.ComRecord;
            }
            return null;
        }

        public int get_ChkMenuCommand(IViewBase pView, string MenuName, int Command)
        {
            return _folder.GetChkMenuCommand(_application.Types.GetViewBase(pView), MenuName, Command);
        }

        public string get_FieldName(int FieldNo)
        {
            return _folder.GetFieldName(FieldNo);
        }

        public void GetRecordByKey(RecordBuffer pBuffer, out RecordBuffer ppBuffer, out int pCountRecBuf)
        {
            IWebRecord webRecordBuffer;
            // The COM buffer is first mapped to its web record. The folder's int result becomes
            // pCountRecBuf, and the record it found is unwrapped to its COM buffer, or null when
            // there is none.
            pCountRecBuf = _folder.GetRecordByKey(_application.Types.GetRecord(pBuffer), out webRecordBuffer);
            ppBuffer = (webRecordBuffer == null) ? null : webRecordBuffer.ComRecord; 
        }

        public void InvalidateCacheAtRecId(IViewBase pView, int RecID)
        {
            _folder.InvalidateCacheAtRecId(_application.Types.GetViewBase(pView), RecID);
        }

        public int get_FieldNo(string FieldName)
        {
            return _folder.GetFieldNo(FieldName);
        }

        public void Name(out string pName)
        {
             pName = _folder.Name;
        }

        public void PutSelectionInDataSource(CompassSelection pSelection, out int pOleDataSource, out int DropEffects)
        {
            // Seeded with -1 and passed by reference, so the caller gets -1 unless the folder
            // writes another value. The folder's return value becomes DropEffects.
            pOleDataSource = -1;
            DropEffects = _folder.PutSelectionInDataSource(_application.Types.GetSelection(pSelection), ref pOleDataSource);
        }

        public IMenu get_Menu(IViewBase pView, string Name)
        {
             // Same null-in, null-out unwrapping as CreateBuffer, here from WebMenu to its COM
             // menu.
             WebMenu webMenu = _folder.GetMenu(_application.Types.GetViewBase(pView), Name);
             if (webMenu != null)
             {
	             return webMenu.ComMenu;
             }
             return null;
        }

        public void CreateSelection(out CompassSelection ppResult)
        {
             // The folder's web selection is converted back to a COM selection through
             // Types.GetComSelection.
             ppResult = _application.Types.GetComSelection(_folder.CreateSelection());
        }

        public string get_NewKey(string Argument)
        {
	        return _folder.GetNewKey(Argument);
        }

        public IConfigurationComponent GetConfiguration(string TypeString)
        {
	        // Unlike the other lookups here, this is resolved by the application from a type
	        // string, not by the folder. The COM component inside the result is returned.
	        WebConfigurationComponent webComponent = _application.GetConfiguration(TypeString);
	        return webComponent.Component;
        }

        public int CallFunction(IViewBase pView, string FuncName, string Arg, string Text)
        {
            return _folder.CallFunction(_application.Types.GetViewBase(pView),FuncName, Arg, Text);
        }

        public RecordBuffer get_RecordAtRecId(int RecID)
        {
	        IWebRecord record = _folder.GetRecordAtRecId(RecID);
	        if (record != null)
	        {
		        return record.ComRecord;
	        }
	        return null;
        }

        public void Substitute(string InputString, out string pOutputString)
        {
             // Substitution is done by the web folder; the result only changes from a return value
             // to an out parameter.
             pOutputString = _folder.Substitute(InputString);
        }

        public bool IsFieldUpdateable(IViewBase pView, string FieldName)
        {
	        return _folder.IsFieldUpdateable(_application.Types.GetViewBase(pView), FieldName);
        }
    }
	#endregion


	/// <summary>
	/// IWebFolder View Model för en web folder wrapper...
	/// </summary>
	[System.Security.SuppressUnmanagedCodeSecurity]
	public sealed class WebFolder : ComWrapper,IWebFolder
	{
        /// <summary>
        /// The wrapped COM folder. Every IWebFolder member calls through it, after converting web
        /// arguments to COM ones.
        /// </summary>
        private Compass2000Server.CompassFolderClass Folder;
		/// <summary>
		/// Filled on the first read of Configuration. A null from the server is not kept, so the
		/// next read asks again.
		/// </summary>
		private IInternalConfiguration _configuration;
		/// <summary>
		/// 0 until first read. Any value below 1 counts as unread, so a folder whose Class is 0 or
		/// negative is fetched from the server on every read.
		/// </summary>
		private int _class;
		/// <summary>
		/// Null means not yet read; a folder whose name comes back null is asked again on each
		/// read.
		/// </summary>
		private string _name;
		/// <summary>
		/// Cached from the application, not from the folder.
		/// </summary>
		private WebUser _user;

	    #region constructor...
        public WebFolder(CompassFolderClass folder, WebUserApplication application) : base (folder,application)
        {
            Folder = folder;
        }
        #endregion

        #region properties...
        public CompassFolder ComFolder
        {
            get { return Folder; }
        }

        #endregion

        #region operators...
        public static bool operator ==(WebFolder firstWrapper, WebFolder secondWrapper)
        {
            // Both wrappers go through the explicit cast below, which maps a null wrapper to null.
            // Two null wrappers are therefore equal, and otherwise the wrapped COM folders are
            // compared.
            return ((CompassFolderClass)firstWrapper == (CompassFolderClass)secondWrapper);
        }

        public static explicit operator CompassFolderClass(WebFolder wrapper)
        {
            // IsNull is used because comparing the wrapper with == null would call the overloaded
            // == and recurse.
            if (WebFolder.IsNull(wrapper)) return null;

            return wrapper.Folder;
        }

        public static bool operator !=(WebFolder firstWrapper, WebFolder secondWrapper)
        {
            return !(firstWrapper==secondWrapper);
        }

        public override int GetHashCode()
        {
            // Hashes the COM folder, matching the equality used by ==.
            return Folder.GetHashCode();
        }
        
        public override bool Equals(object obj)
        {
            return this == (obj as WebFolder);
        }
        #endregion

        #region IFolder2 Members

        public int GetFieldDec(int FieldNo)
        {
            return this.Folder.GetFieldDec(FieldNo);
        }

        public void UpdateField(IWebViewBase pView, string FieldName, object value)
        {
            // The reverse of WebFolder2Folder's mapping: web views become COM views through
            // Types.GetComViewBase. Every pView method below does the same.
            this.Folder.UpdateField(this._application.Types.GetComViewBase(pView), FieldName, value);
        }

        public string DBViewName
        {
            get
            {
                return this.Folder.DBViewName;
            }
        }

        public string Title
        {
            get
            {
                return this.Folder.Title;
            }
        }

        public bool TestKey(object Key)
        {
            return this.Folder.TestKey(Key);
        }

        public int GetChkMenuCommandRec(IWebRecord pFocused, IWebSelection pSelected, string MenuName, int Command)
        {
            // A null focused record is passed to the server as null rather than dereferenced. The
            // selection goes through Types.GetComSelection.
            return this.Folder.GetChkMenuCommandRec(pFocused == null ? null : pFocused.ComRecord, this._application.Types.GetComSelection(pSelected), MenuName, Command);
        }

        public void DoDrop(IWebViewBase pView, int Effect, int pOleDataObject, int RecIdAtDropPosition)
        {
            this.Folder.DoDrop(this._application.Types.GetComViewBase(pView), Effect, pOleDataObject, RecIdAtDropPosition);
        }

        public FieldTypeEnum GetFieldType(int FieldNo)
        {
            // Negative field numbers never reach the server. For example, GetFieldType(-1) returns
            // default(FieldTypeEnum), the enum's zero value.
            if (FieldNo >= 0)
            {
                return this.Folder.GetFieldType(FieldNo);
            }
            return default(Compass2000Server.FieldTypeEnum);
        }

        public int GetChkMenuCommand(IWebViewBase pView, string MenuName, int Command)
        {
            return this.Folder.GetChkMenuCommand(this._application.Types.GetComViewBase(pView), MenuName, Command);
        }

        public bool CheckCondition(IWebViewBase pView, string Name)
        {
            return this.Folder.CheckCondition(this._application.Types.GetComViewBase(pView), Name);
        }

        public IWebRecord GetRecordAtRecId(int RecID)
        {
            return this._application.Types.GetRecord(this.Folder.GetRecordAtRecId(RecID));
        }

        public string GetTextListFromID(string ID, out int pSelectedItem)
        {
            // The server takes this by ref, so it has to be assigned first. The caller sees 0
            // unless the server writes a value.
            pSelectedItem = 0;
            return this.Folder.GetTextListFromID(ID, ref pSelectedItem);
        }
        public void DoMenuCommand(IWebViewBase pView, string MenuName, int Command)
        {
            // The finally block runs the pending refreshes whether the command succeeds or throws,
            // and any exception still propagates afterwards.
            try
            {
                this.Folder.DoMenuCommand(this._application.Types.GetComViewBase(pView), MenuName, Command);
            }
            finally
            {
                Utils.processPendingRefreshs(_application);
            }
        }

        public int GetDropEffect(IWebViewBase pView, int keyState, int pOleDataObject, int RecIdAtDropPosition)
        {
            return this.Folder.GetDropEffect(this._application.Types.GetComViewBase(pView), keyState, pOleDataObject, RecIdAtDropPosition);
        }

        public void DoMenuCommandRec(IWebRecord pFocusedRecord, IWebSelection pSelected, string MenuName, int Command)
        {
            // Same rule as DoMenuCommand: refreshes are processed even when the record-based
            // command fails.
            try
            {
                this.Folder.DoMenuCommandRec((pFocusedRecord == null) ? null : pFocusedRecord.ComRecord, this._application.Types.GetComSelection(pSelected), MenuName, Command);
            }
            finally
            {
                Utils.processPendingRefreshs(_application);
            }
        }

       public IWebRecord CreateBuffer()
        {
            return this._application.Types.GetRecord(this.Folder.CreateBuffer());
        }

        public string DBTableName
        {
            get
            {
                return this.Folder.DBTableName;
            }
        }

        public IInternalConfiguration Configuration
        {
            get
            {
                if (this._configuration == null)
                {
                    this._configuration = this.Folder.Configuration;
                }
                return this._configuration;
            }
        }



        public int GetRecordByKey(IWebRecord pBuffer, out IWebRecord ppBuffer)
        {
            // Starts null and is filled by the server through ref. Whatever comes back, including
            // null, is handed to Types.GetRecord. The server's int result is returned unchanged,
            // and WebFolder2Folder reports it as the record count.
            RecordBuffer buffer = null;
            int recordByKey = this.Folder.GetRecordByKey((pBuffer == null) ? null : pBuffer.ComRecord, ref buffer);
            ppBuffer = this._application.Types.GetRecord(buffer);
            return recordByKey;
        }

        public int Class
        {
            get
            {
                if (this._class < 1)
                {
                    this._class = this.Folder.Class;
                }
                return this._class;
            }
        }

        public void InvalidateCacheAtRecId(IWebViewBase pView, int RecID)
        {
            this.Folder.InvalidateCacheAtRecId(this._application.Types.GetComViewBase(pView), RecID);
        }

        public string Name
        {
            get
            {
                if (this._name == null)
                {
                    this._name = this.Folder.Name;
                }
                return this._name;
            }
        }

        public string GetNewKey(string Argument)
        {
            return this.Folder.GetNewKey(Argument);
        }

        public WebMenu GetMenuRec(IWebRecord pFocusedRecord, IWebSelection pSelected, string Name)
        {
            // Null focused records pass through as null. The COM menu that comes back is wrapped
            // by Types.GetMenu.
            IMenu menu = this.Folder.GetMenuRec((pFocusedRecord == null) ? null : pFocusedRecord.ComRecord, this._application.Types.GetComSelection(pSelected), Name);
            return this._application.Types.GetMenu(menu);
        }

        public int PutSelectionInDataSource(IWebSelection pSelection, ref int pOleDataSource)
        {
            // pOleDataSource is handed through by reference, so the value the caller seeds, such
            // as -1 from WebFolder2Folder, reaches the server unchanged.
            return this.Folder.PutSelectionInDataSource(this._application.Types.GetComSelection(pSelection), ref pOleDataSource);
        }

        public bool CheckConditionRec(IWebRecord pFocusedRecord, IWebSelection pSelected, string Name)
        {
            return this.Folder.CheckConditionRec((pFocusedRecord == null) ? null : pFocusedRecord.ComRecord, this._application.Types.GetComSelection(pSelected), Name);
        }

        public int CallFunctionRec(IWebRecord pFocusedRecord, IWebSelection pSelected, string FuncName, string Arg, string Text)
        {
            return this.Folder.CallFunctionRec((pFocusedRecord == null) ? null : pFocusedRecord.ComRecord, this._application.Types.GetComSelection(pSelected), FuncName, Arg, Text);
        }

        public string GetFieldName(int FieldNo)
        {
            return this.Folder.GetFieldName(FieldNo);
        }

        public string EntityType
        {
            get
            {
                return this.Folder.EntityType;
            }
        }

        public IWebSelection CreateSelection()
        {
            return this._application.Types.GetSelection(this.Folder.CreateSelection());
        }

        public WebConfigurationComponent GetConfiguration(CONFIGTYPE Type)
        {
            // Only a non-null component is wrapped; when the server has no configuration of that
            // type, the result is null.
            IConfigurationComponent configurationComponent = this.Folder.GetConfiguration(Type);
            if (configurationComponent != null)
            {
                return this._application.Types.GetConfigurationComponent(configurationComponent);
            }
            return null;
        }

        public WebMenu GetMenu(IWebViewBase pView, string Name)
        {
            IMenu menu = this.Folder.GetMenu(this._application.Types.GetComViewBase(pView), Name);
            return this._application.Types.GetMenu(menu);
        }

        public WebUser User
        {
            get
            {
                if (this._user == null)
                {
                    this._user = this._application.User;
                }
                return this._user;
            }
        }

        public int CallFunction(IWebViewBase pView, string FuncName, string Arg, string Text)
        {
            return this.Folder.CallFunction(this._application.Types.GetComViewBase(pView), FuncName, Arg, Text);
        }

        public int GetFieldNo(string FieldName)
        {
            return this.Folder.GetFieldNo(FieldName);
        }

        public int GetFieldLen(int FieldNo)
        {
            return this.Folder.GetFieldLen(FieldNo);
        }

        public string Substitute(string InputString)
        {
            return this.Folder.Substitute(InputString);
        }

        public bool IsFieldUpdateable(IWebViewBase pView, string FieldName)
        {
            return this.Folder.IsFieldUpdateable(this._application.Types.GetComViewBase(pView), FieldName);
        }
        #endregion
	}

}
