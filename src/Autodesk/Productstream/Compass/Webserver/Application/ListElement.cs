/*
 * Drives a paged, filterable record list: ListElement keeps an active record and a selection of
 * record ids, wraps each configured column in a typed field, and turns every column's active
 * filter into a where-clause group on the folder selection whenever a new one is built. A column
 * becomes a StringField, SelectionField, NumberField or DateField depending on its edit property
 * and database field type. Each field type takes its operators from an operator manager that is
 * stored once per type name in the application's object collection. Filter tokens pass through
 * wrappers that swap an invalid operator for the manager's default before the SQL text is built
 * from the matching sign table. Paging sizes come from the user.itemsonpage setting and are
 * offered as a context submenu; choosing one sets paging, sends a ForceRefresh notification and
 * refreshes the whole application.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Autodesk.Productstream.Compass.Webserver.Configuration.WebViews;
using ListView = Autodesk.Productstream.Compass.Webserver.Configuration.WebViews.ListView;
using System.Drawing;

namespace Autodesk.Productstream.Compass.Webserver.Application
{

    /// <summary>
    /// Content element rendered by list.aspx. It keeps the active record inside the current folder
    /// selection, holds a separate selection of record ids, and adds filter and sort criteria to
    /// each newly built folder selection.
    /// </summary>
    public class ListElement : ContentElement
    {
        /// <summary>
        /// Prefix that convert inserts to wrap both sides of a string comparison in UPPER(...) when
        /// a filter token is not case sensitive.
        /// </summary>
        protected const string upperWord = "UPPER(";

        private ListView listView;
        /// <summary>
        /// Set by the ActiveRecord setter to the record that was active just before a change. It
        /// moves only when the new value differs from the current record, and OnDispose clears it.
        /// </summary>
        public ComInterop.IWebRecord LastActiveRecord;
        /// <summary>
        /// Opaque per-list data. It is dropped on ForceRefresh, in DoUpdate, and in DoRefresh when
        /// notifications are pending, so anything stored here must be rebuildable.
        /// </summary>
        public object CustomData;
        /// <summary>
        /// Backing field of Selection. It stays null until Selection is first read, which seeds it
        /// from get_Focus. ActiveRecord reads this field directly so that its check does not create
        /// a selection.
        /// </summary>
        private ComInterop.IWebSelection activeSelection;
        /// <summary>
        /// Paging sizes parsed once from the user.itemsonpage setting; the pagingCollection getter
        /// fills it.
        /// </summary>
        private int[] _pagingCollection;
        /// <summary>
        /// Typed column wrappers built on the first read of Fields. Nothing in this class resets
        /// it, so later configuration changes are not picked up by this instance.
        /// </summary>
        private List<Field> _fields;
        /// <summary>
        /// Folder resolved from a substituted folder name. The Folder getter caches it here, and
        /// DoUpdate clears it so the name is resolved again.
        /// </summary>
        private ComInterop.IWebFolder _localFolder;

        public int LastActivePage
        {
            get
            {
                return lastActivePage;
            }
            set
            {
                lastActivePage = value;
            }
        }
        /// <summary>
        /// -1 until a page is stored; the property only stores and returns the value.
        /// </summary>
        private int lastActivePage = -1;

        /// <summary>
        /// Keeps the view typed as ListView for Configuration and Fields, and points the element at
        /// list.aspx.
        /// </summary>
        public ListElement(WebElement parentElement, ListView view)
            : base("List", parentElement, view)
        {
            listView = view;
            this.PageName = "list.aspx";
        }

        /// <summary>
        /// The getter lazily seeds the selection with a clone of get_Focus(this), which holds the
        /// active record alone or nothing. The setter sets RefreshNeeded, so replacing the whole
        /// selection (SelectAll, SelectInvert) always marks the element for re-rendering.
        /// </summary>
        protected ComInterop.IWebSelection Selection
        {
            get
            {
                if (activeSelection == null)
                {
                    this.Selection = this.get_Focus(this).Clone();
                }
                return this.activeSelection;
            }
            set
            {
                activeSelection = value;
                this.RefreshNeeded = true;
            }
        }

        /// <summary>
        /// Runs base cleanup first, then drops the selection, the previous record and the
        /// configuration. Configuration and Fields must not be used afterwards, because Fields
        /// reads listView.Fields when it has not yet been built.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            activeSelection = null;
            LastActiveRecord = null;
            listView = null;
        }

        #region Event Distribution
        /// <summary>
        /// ForceRefresh is handled here and not passed on: custom data is discarded and
        /// setUpdateFromSaved runs. Page-change and all other operators go unchanged to the base
        /// implementation.
        /// </summary>
        public override void NotifyAction(ComInterop.NotifyOperator Operation, string TableName, int RecID)
        {
            if (Operation == ComInterop.NotifyOperator.NotifyPageChanged)
            {
                base.NotifyAction(Operation, TableName, RecID);
            }
            else if (Operation == ComInterop.NotifyOperator.ForceRefresh)
            {
                this.CustomData = null;
                setUpdateFromSaved();
            }
            else
            {
                base.NotifyAction(Operation, TableName, RecID);
            }
        }
        #endregion

        /// <summary>
        /// A newly inserted record is focused only if it is part of the current folder selection;
        /// GetPosAtRecId returns -1 for a record that is filtered out or not loaded.
        /// </summary>
        protected override void doInsert(int recordId)
        {
            if (folderSelection.GetPosAtRecId(recordId) != -1)
            {
                Focus(recordId);
            }
        }

        #region ContentElement Members

        /// this is the currently selected record
        protected override ComInterop.IWebRecord ActiveRecord
        {
            get
            {
                ComInterop.IWebRecord internalActiveRecord = base.ActiveRecord;

                using (ReadFolderSelection folderSelection = GetReadFolderSelection())
                {
                    // Repairs the active record when there is none or when it has left the folder
                    // selection, for example after a filter change. A record that is still listed
                    // is returned without touching the selection.
                    if (internalActiveRecord == null || folderSelection.GetPosAtRecId(internalActiveRecord.RecID) == -1)
                    {
                        // An empty list clears the stored record and yields null, so every caller
                        // of ActiveRecord must handle null.
                        if (folderSelection.Count == 0)
                        {
                            base.ActiveRecord = null;
                            return null;
                        }

                        bool isSelected = false;

                        // When the old record was selected, its id is removed and the replacement
                        // is later added to the existing selection, so other selected ids stay.
                        // The check reads the field rather than Selection so that no selection is
                        // created just for this test.
                        if (internalActiveRecord != null && activeSelection != null)
                        {
                            this.SelectRemove(internalActiveRecord.RecID);
                            isSelected = true;
                        }

                        // The base record is stored before Selection is touched below. Selection's
                        // lazy getter calls get_Focus, which reads ActiveRecord again; with the
                        // first record already stored and listed, that nested read returns at once
                        // instead of repeating this repair.
                        internalActiveRecord = base.ActiveRecord = folderSelection.GetRecordAt(0);
                        if (null == internalActiveRecord) // There is a Selection, but no record anymore, select none
                        {
                            SelectNone();
                        }
                        else if (isSelected)
                        {
                            SelectSet(internalActiveRecord.RecID);
                        }
                        else if (this.Selection.Count != 1 || this.Selection.GetPosAtRecId(internalActiveRecord.RecID) == -1)
                        {
                            SelectNone();
                            SelectSet(internalActiveRecord.RecID);
                        }
                    }
                }

                return internalActiveRecord;
            }
            set
            {
                // Reads through the getter, so a stale record is repaired first. After storing the
                // new value it reads the getter again: a null or unlisted value is replaced by the
                // first listed record, leaving the active record listed, or null for an empty
                // list. The comparison is by object reference.
                ComInterop.IWebRecord currentRecord = this.ActiveRecord;
                if (value != currentRecord)
                {
                    // The previous record is kept only when the active record really changes, so
                    // assigning the current record again keeps LastActiveRecord as it was.
                    LastActiveRecord = currentRecord;
                    base.ActiveRecord = value;

                    currentRecord = this.ActiveRecord;
                }

                // Adds the resulting record to the selection without clearing other ids. Focus
                // clears the selection first when a single selected record is wanted.
                if (currentRecord != null)
                {
                    this.SelectSet(currentRecord.RecID);
                }
            }
        }

        /// <summary>
        /// The filter key builds one entry whose sub-entries are the paging sizes, each with id
        /// PagingStart plus its index. Example: sizes 10;25;50 give ids 100, 101 and 102, each text
        /// being the size followed by a localized suffix. Any other key goes to the base
        /// implementation, and an exception there yields a null menu.
        /// </summary>
        public override ComInterop.IWebMenu GetContextMenu(string specialKey)
        {
            ComInterop.IWebMenu menu;

            if (specialKey == SpecialMenu.FilterKey)
            {
                ComInterop.SpecialWebMenu filterMenu = new ComInterop.SpecialWebMenu();
                ComInterop.WebMenuData[] menuItems = new ComInterop.WebMenuData[1];
                ComInterop.WebMenuData filterMenuData = new ComInterop.WebMenuData();
                filterMenuData.Text = ComInterop.GlobalFunctions.getText("#TxGUIW130", Folder, false);
                filterMenuData.Id = -1;

                ComInterop.WebMenuData[] pagingMenus = new ComInterop.WebMenuData[pagingCollection.Length];
                for (int i = 0; i < pagingCollection.Length; i++)
                {
                    ComInterop.WebMenuData pagingMenu = new ComInterop.WebMenuData();
                    pagingMenu.Text = pagingCollection[i] + ComInterop.GlobalFunctions.getText("#TxGUIW131", Folder, false);
                    pagingMenu.Id = SpecialMenu.PagingStart + i;
                    pagingMenus[i] = pagingMenu;
                }

                filterMenuData.Items = pagingMenus;
                menuItems[0] = filterMenuData;
                filterMenu.Items = menuItems;
                menu = filterMenu;
            }
            else
            {
                try{
                    menu = base.GetContextMenu(specialKey);
                } catch {
                    menu = null;
                }
            }

            return menu;
        }

        /// <summary>
        /// Parses the semicolon-separated setting once and caches it for the element's lifetime.
        /// Example: "10;25;x;50" gives [10, 25, 50] and logs the failed "x". At most 100 pieces are
        /// read, which keeps the menu ids between 100 and 199, below PagingEnd.
        /// </summary>
        protected int[] pagingCollection
        {
            get
            {
                if (_pagingCollection == null)
                {
                    String itemsOnPageString = System.Configuration.ConfigurationManager.AppSettings["user.itemsonpage"];
                    String[] itemsOnPage = itemsOnPageString.Split(';');
                    List<int> itemsOnPageIntArr = new System.Collections.Generic.List<int>();
                    int maxEntries = 100;
                    for (int i = 0; i < itemsOnPage.Length && i != maxEntries; i++)
                    {
                        try
                        {
                            itemsOnPageIntArr.Add(Convert.ToInt32(itemsOnPage[i]));
                        }
                        catch (System.Exception e)
                        {
                            ComInterop.GlobalFunctions.logError(User, "Unhandled Exception", e);
                        }
                    }
                    _pagingCollection = itemsOnPageIntArr.ToArray();
                }
                return _pagingCollection;
            }
        }

        public override void ExecuteContextMenu(Autodesk.Productstream.Compass.Webserver.UI.Pages.RenderablePage callingPage, int commandId)
        {
            if (commandId >= SpecialMenu.PagingStart && commandId <= SpecialMenu.PagingEnd)
            {
                // A command id maps back to the index used when the menu was built. Example: id
                // 101 gives pagingCollection[1], which is 25 for sizes 10;25;50.
                int numItemsOnPage = pagingCollection[commandId - SpecialMenu.PagingStart];
                Utils.setPaging(numItemsOnPage, callingPage);
                // Sends the refresh notification handled in NotifyAction before the whole
                // application refreshes.
                User.Interaction.NotifyAction(null, (int)ComInterop.NotifyOperator.ForceRefresh, "", 0);
                Application.DoRefresh();
            }
            else
            {
                // DefineFilters is consumed here without action so it does not reach the base
                // handler. EnableFilters and DisableFilters act on the calling page, and any other
                // id is passed to the base.
                switch (commandId)
                {
                    case SpecialMenu.DefineFilters:
                        break;
                    case SpecialMenu.EnableFilters:
                        EnableAllFilters(callingPage);
                        break;
                    case SpecialMenu.DisableFilters:
                        DisableAllFilters(callingPage);
                        break;
                    default:
                        base.ExecuteContextMenu(callingPage, commandId);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds one wrapper per configured column, in configuration order, on first access. Alpha
        /// or list edit properties take precedence and give a SelectionField. Otherwise numeric
        /// database types give a NumberField and date types give a DateField. Any other case gives
        /// a StringField that is filterable only if the field exists in the folder.
        /// </summary>
        public IList<Field> Fields
        {
            get
            {
                if (_fields == null)
                {
                    int fieldCount = listView.Fields.Count;
                    _fields = new System.Collections.Generic.List<Field>(fieldCount);
                    string fieldValue = string.Empty;
                    int fieldNo = -1;

                    foreach (ListView.Field configurationField in listView.Fields)
                    {
                        Field field = null;
                        bool fieldExists = false;

                        try
                        {
                            // The configured value is resolved against the current Folder; a
                            // negative field number means the folder has no such field.
                            fieldValue = configurationField.getFieldValue(Folder);
                            fieldNo = Folder.GetFieldNo(fieldValue);
                            if (fieldNo >= 0)
                            {
                                fieldExists = true;

                                if (configurationField.EditProperty == ComInterop.EditProperties.EdtProp_Alpha ||
                                    configurationField.EditProperty == ComInterop.EditProperties.EdtProp_List)
                                {
                                    field = new SelectionField(configurationField, Configuration, Application.ObjectCollection);
                                }
                                else
                                {
                                    switch (Folder.GetFieldType(fieldNo))
                                    {
                                        case Compass2000Server.FieldTypeEnum.adDouble:
                                        case Compass2000Server.FieldTypeEnum.adDecimal:
                                        case Compass2000Server.FieldTypeEnum.adNumeric:
                                        case Compass2000Server.FieldTypeEnum.adVarNumeric:
                                            long decimals;
                                            int length = Folder.GetFieldLen(fieldNo);
                                            decimals = Folder.GetFieldDec(fieldNo);
                                            // The field length and the decimal count are packed
                                            // into one int: the length in the low 16 bits and the
                                            // decimals shifted above them. Example: length 10 and
                                            // 2 decimals give 10 | (2 << 16) = 131082.
                                            length = length | Convert.ToInt32(decimals << 16);
                                            field = new NumberField(configurationField, length, Configuration, Application.ObjectCollection);
                                            break;
                                        case Compass2000Server.FieldTypeEnum.adDate:
                                        case Compass2000Server.FieldTypeEnum.adDBDate:
                                        case Compass2000Server.FieldTypeEnum.adDBTimeStamp:
                                            field = new DateField(configurationField, Configuration, Application.ObjectCollection);
                                            break;
                                    }
                                }
                            }
                        } catch (System.Exception)
                        {
                            //Error exception is thrown, if there is no valid FieldValue
                        }

                        // Covers a negative field number, a database type that is neither numeric
                        // nor date, and a lookup that threw. In the last two cases fieldExists
                        // decides whether the column can be filtered.
                        if (field == null)
                        {
                            field = new StringField(configurationField, fieldExists, Configuration, Application.ObjectCollection);
                        }

                        _fields.Add(field);
                    }
                }
                return _fields;
            }
        }

        /// <summary>
        /// A null page is ignored. Existing filters are deleted first, then each filterable field
        /// is asked for a filter with createNew set to true. The filter is stored under the
        /// structure string of the parent record, so each parent context keeps its own set of
        /// filters. FilterChanged then re-queries the list.
        /// </summary>
        public void EnableAllFilters(Autodesk.Productstream.Compass.Webserver.UI.Pages.RenderablePage callingPage)
        {
            if (callingPage == null)
            {
                return;
            }
            DisableAllFilters(callingPage);
            string expandedStructure = callingPage.ViewElement.getWebStructureString(ParentRecord);
            Field.IFilter filter;

            foreach (IField loopField in Fields)
            {
                if (loopField.IsFilterable)
                {
                    filter = loopField.getFilter(expandedStructure, true, this);
                    if (filter != null)
                    {
                        loopField.setFilter(filter, expandedStructure);
                    }
                }
            }
            this.FilterChanged();
        }

        /// <summary>
        /// Sends a page-changed notification before refreshing. If that leaves entries in
        /// notifyActions, DoRefresh drops the folder selection, and the rebuilt selection picks up
        /// the new filter criteria.
        /// </summary>
        public void FilterChanged()
        {
                this.NotifyAction(ComInterop.NotifyOperator.NotifyPageChanged, "", -1);
                this.DoRefresh();
        }

        /// <summary>
        /// Deletes the filter stored under the current structure string for every filterable field,
        /// then refreshes. callingPage is dereferenced, so it must not be null here.
        /// </summary>
        public void DisableAllFilters(Autodesk.Productstream.Compass.Webserver.UI.Pages.RenderablePage callingPage)
        {
            string expandedStructure = callingPage.ViewElement.getWebStructureString(ParentRecord);
            foreach (Autodesk.Productstream.Compass.Webserver.Application.ListElement.IField loopField in Fields)
            {
                if (loopField.IsFilterable)
                {
                    loopField.deleteFilter(expandedStructure);
                }
            }
            this.FilterChanged();
        }

        /// <summary>
        /// Shortcut that supplies the list's parent record to the base structure-string lookup used
        /// as the filter storage key.
        /// </summary>
        public string getWebStructureString()
        {
            return base.getWebStructureString(ParentRecord);
        }

        /// <summary>
        /// Returns the cached substituted folder when there is one. If the configured folder name
        /// contains substitution variables, they are filled from the first record of the window
        /// focus. The result falls back to base.Folder, uncached, when there is no substitution, no
        /// focus, no record, or GetFolder returned null.
        /// </summary>
        public override ComInterop.IWebFolder Folder
        {
            get
            {
                if (_localFolder != null)
                {
                    return _localFolder;
                }
                string expression = View.FolderName;

                if (ComInterop.GlobalFunctions.canSubstitute(expression))
                {
                    ComInterop.IWebSelection window = Window.get_Focus(null);
                    if (window != null)
                    {
                        ComInterop.IWebRecord record = window.GetRecordAt(0);
                        if (record != null)
                        {
                            this._localFolder = User.GetFolder(record.Substitute(expression));
                        }
                    }
                }
                if (_localFolder == null)
                {
                    return base.Folder;
                }
                else
                {
                    return this._localFolder;
                }
            }
        }

        #endregion

        /// <summary>
        /// After the base builds a fresh folder selection, filter criteria and the configured sort
        /// order are applied to it, so every rebuilt list reflects the current filters.
        /// </summary>
        protected override void postNewFolderSelection()
        {
            base.postNewFolderSelection();
            addWhereToFolderSelection(this.folderSelection);
        }

        /// <summary>
        /// Both steps act on the folderSelection field. Sorting is applied only when DBOrder is not
        /// blank after trimming, in ascending or descending order as configured.
        /// </summary>
        private void addWhereToFolderSelection(ComInterop.IWebSelection selection)
        {
            addFilterCriteria(this.folderSelection);

            string order = Configuration.DBOrder;
            order = order.Trim();
            if (order.Length > 0)
            {
                this.folderSelection.SetSortFields(order, Configuration.IsAscendandingSortOrder ? "ASC" : "DESC");
            }
        }

        /// <summary>
        /// Throws a COMException when there is no parent record. The folder is resolved once with
        /// the old cache, the cache is cleared, and it is resolved again. If a substituted folder
        /// name now gives a different folder object, the update is escalated to a simple data
        /// refresh.
        /// </summary>
        public override void DoUpdate()
        {
            if (ParentRecord == null)
            {
                 throw new System.Runtime.InteropServices.COMException("Could not get parent record in DoUpdate on List");
            }
            ComInterop.IWebFolder folder = this.Folder;
            this._localFolder = null;
            if (folder != Folder)
            {
                dataRefresh = ViewElement.UpdateStates.SimpleDataRefresh;
            }

            this.CustomData = null;
            base.DoUpdate();
        }

        /// <summary>
        /// Pending notifications invalidate the custom data and the folder selection, so the base
        /// refresh rebuilds the list (and its filter criteria) rather than reusing stale rows.
        /// </summary>
        public override bool DoRefresh()
        {
            if (notifyActions.Count != 0)
            {
                this.CustomData = null;
                folderSelection = null;
            }

            return base.DoRefresh();
        }

        #region Intrinsic Filter Functions 
        /// <summary>
        /// Applies the UPPER wrapping from the start of the clause.
        /// </summary>
        private void convert(ref string x)
        {
            convert(ref x, 0);
        }

        /// <summary>
        /// Inserts UPPER( at position i and closes it just before the second space found from i. It
        /// then inserts UPPER( one character before the next quote, which is where the N prefix of
        /// N'...' sits, and closes it with a ')' appended at the end.
        /// </summary>
        private void convert(ref string x, int i)
        {
            x = x.Insert(i, upperWord);
            int pos = x.IndexOf(' ', i);
            pos = x.IndexOf(' ', pos + 1);
            x = x.Insert(pos, ")");
            pos = x.IndexOf('\'', pos + 1);
            x = x.Insert(pos - 1, upperWord);
            x = x + ')';
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside the N'...' literal, for example it's
        /// becomes it''s. Null is returned unchanged.
        /// </summary>
        private static string escapeSqlString(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Accepts invariant-culture numbers with sign, decimal point and exponent, such as "-12.5"
        /// or "1e3". It rejects "1,5" and null, so such number-filter tokens are skipped.
        /// </summary>
        private static bool isNumber(string value)
        {
            double parsed;
            return value != null && double.TryParse(value, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out parsed);
        }
        #endregion

        #region IntrinsicFilters
        /// <summary>
        /// Yesterday and Today resolve to a server-local date in yyyyMMdd form. Every other
        /// operator returns null, which tells addFilterCriteria to parse the token's own value.
        /// </summary>
        private static string getFixedDate(int filter_operator)
        {
            switch ((DateOperator)filter_operator)
            {
                case DateOperator.Yesterday:
                    return DateTime.Today.AddDays(-1).ToString("yyyyMMdd");
                case DateOperator.Today:
                    return DateTime.Today.ToString("yyyyMMdd");
                default:
                    return null;
            }
        }
        #endregion

        #region Filter Functions
        /// <summary>
        /// True when any column, filterable or not, has an active filter under the current
        /// structure string. No filters are created, because createNew is false.
        /// </summary>
        public bool IsFiltered
        {
            get
            {
                bool isAnyListFilterSet = false;
                string dataSelectStructure = getWebStructureString(ParentRecord);

                // Every single Field has to be checked not only the first one
                foreach (Autodesk.Productstream.Compass.Webserver.Application.ListElement.IField loopField in Fields)
                {
                    if (getActiveFilterForField(loopField, dataSelectStructure) != null)
                    {
                        isAnyListFilterSet = true;
                    }
                }
                return isAnyListFilterSet;
            }
        }

        /// <summary>
        /// Throws NullReferenceException for a null field. Otherwise it reports whether that field
        /// has an active filter in the current parent context.
        /// </summary>
        public bool IsFieldFiltered(Autodesk.Productstream.Compass.Webserver.Application.ListElement.Field field)
        {
            if (field == null)
            {
                throw new System.NullReferenceException("IsFieldFiltered needs field to be processed. Null value provided!");
            }
            return (field.getActiveFilter(getWebStructureString(ParentRecord), false, this) != null);
        }

        /// <summary>
        /// Null-tolerant lookup that never creates a filter.
        /// </summary>
        protected Autodesk.Productstream.Compass.Webserver.Application.ListElement.Field.IFilter getActiveFilterForField(Autodesk.Productstream.Compass.Webserver.Application.ListElement.IField field,
                string structureString)
        {
            if (field == null)
            {
                return null;
            }
            return field.getActiveFilter(structureString, false, this);
        }

        /// <summary>
        /// Same as getActiveFilterForField, but asks for the inactive filter of the field.
        /// </summary>
        protected Autodesk.Productstream.Compass.Webserver.Application.ListElement.Field.IFilter getInactiveFilterForField(Autodesk.Productstream.Compass.Webserver.Application.ListElement.IField field,
                string structureString)
        {
            if (field == null)
            {
                return null;
            }
            return field.getInactiveFilter(structureString, false, this);
        }

        /// <summary>
        /// True as soon as any column has a stored filter, active or not. The structure string is
        /// recomputed for each field tested.
        /// </summary>
        private bool hasOneFilter
        {
            get
            {
                foreach (Field loopField in Fields)
                {
                    if (loopField.getFilter(getWebStructureString(ParentRecord), false, this) != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True as soon as any column has an active filter; it stops at the first match.
        /// </summary>
        private bool hasOneActiveFilter
        {
            get
            {
                foreach (Field loopField in Fields)
                {
                    if (loopField.getActiveFilter(getWebStructureString(ParentRecord), false, this) != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// For each filterable column with an active filter, builds one parenthesised SQL condition
        /// per token and joins them with AND or OR, using the flag of the later token. String
        /// tokens use the signs_field table, number tokens signs_number and date tokens signs_date.
        /// Tokens whose value is not a number or cannot be parsed as a date are skipped.
        /// </summary>
        private void addFilterCriteria(ComInterop.IWebSelection selection)
        {
            string dataSelectStructure = getWebStructureString(ParentRecord);
            Field.IFilter filter;
            string argstring;
            bool firstArgument;
            string newWhereClause;
            string signstring, isnull, dateExpression;

            foreach (IField loopField in Fields)
            {
                filter = null;
                if(loopField.IsFilterable)
                {
                    filter = getActiveFilterForField(loopField, dataSelectStructure);
                }
                if (filter != null)
                {
                    argstring = "";
                    firstArgument = true;
                    foreach (Configuration.WebViews.ListView.Field.IFilterToken loopToken in filter)
                    {
                        newWhereClause = "";
                        // isnull first holds the column name. For strings it is wrapped in the
                        // DBSPEC_ISNULL expression and substituted by the folder; numbers and
                        // dates use the plain name.
                        isnull = ComInterop.GlobalFunctions.getFieldNameBySubVar(loopField.getFieldValue(Folder));
                        if (loopField is StringField)
                        {
                            isnull = "#(DBSPEC_ISNULL " + isnull + ")";
                            isnull = Folder.Substitute(isnull);
                            try{
                                // Reading Operator already swaps an operator the manager rejects
                                // for its default. The catch handles an operator that is valid for
                                // the manager but lies beyond the sign table, and it writes the
                                // filter default back into the token before indexing again.
                                signstring = signs_field[loopToken.Operator];
                            }catch(IndexOutOfRangeException){
                                signstring = signs_field[loopToken.Operator = filter.DefaultOperator];
                            }
                            // Example: Contains with value abc gives isnull + " LIKE N'%abc" here;
                            // the % and the closing quote added next complete it to LIKE N'%abc%'.
                            // Starts gives LIKE N'abc%' and Ends gives LIKE N'%abc'.
                            newWhereClause = isnull + ' ' + signstring + escapeSqlString(loopToken.Value);
                            if (loopToken.Operator >= (int)StringOperator.Contains && loopToken.Operator <= (int)StringOperator.StartsNot)
                            {
                                newWhereClause += '%';
                            }
                            newWhereClause += '\'';
                            // The UPPER wrapping is applied only when the token is marked
                            // insensitive and StringUtils reports that the value is case
                            // sensitive.
                            if (!loopToken.IsSensitive)
                            {
                                if (StringUtils.IsStringCaseSensitive(loopToken.Value))
                                {
                                    convert(ref newWhereClause);
                                }
                            }
                            newWhereClause = '(' + newWhereClause + ')';
                            // User wildcards are mapped to SQL ones across the whole clause: *
                            // becomes % and ? becomes _. Example: "ab*c?" becomes "ab%c_".
                            for (int i = 0; (i = newWhereClause.IndexOfAny("*?".ToCharArray(), i)) != -1; )
                            {
                                newWhereClause = newWhereClause.Insert(i, newWhereClause[i] == '*' ? "%" : "_");
                                newWhereClause = newWhereClause.Remove(i + 1, 1);
                            }
                        }
                        else if (loopField is NumberField)
                        {
                            try
                            {
                                signstring = signs_number[loopToken.Operator];
                            }
                            catch (IndexOutOfRangeException)
                            {
                                signstring = signs_number[loopToken.Operator = filter.DefaultOperator];
                            }

                            // A non-numeric value skips the token before it is joined, so it adds
                            // no AND or OR. Example: values "5", "x" and "7" give "(col >= 5)"
                            // joined by the third token's connector to "(col >= 7)".
                            if (!isNumber(loopToken.Value))
                            {
                                continue;
                            }

                            newWhereClause = isnull + ' ' + signstring;
                            newWhereClause += loopToken.Value;
                            newWhereClause = '(' + newWhereClause + ')';
                        }
                        else if (loopField is DateField)
                        {
                            try
                            {
                                signstring = signs_date[loopToken.Operator];
                            }
                            catch (IndexOutOfRangeException)
                            {
                                signstring = signs_date[loopToken.Operator = filter.DefaultOperator];
                            }

                            newWhereClause = isnull + ' ' + signstring;
                            dateExpression = "#(DBSPEC_DATE ";
                            // isnull is reused to hold the fixed date, so Yesterday and Today
                            // ignore the token value. Other operators parse the value with the
                            // current culture, and an unparsable value is logged and skipped.
                            isnull = getFixedDate(loopToken.Operator);
                            if (isnull != null)
                            {
                                dateExpression += isnull;
                            }
                            else
                            {
                                try
                                {

                                    DateTime dt = DateTime.Parse(loopToken.Value);
                                    dateExpression += dt.ToString("yyyyMMdd");
                                }
                                catch (FormatException e)
                                {
                                    ComInterop.GlobalFunctions.logError(User, "Just continues in catch-block", e);
                                    continue;
                                }
                            }
                            dateExpression += " )";
                            newWhereClause += Folder.Substitute(dateExpression);
                            newWhereClause = '(' + newWhereClause + ')';
                        }
                        // The first token kept starts the group with no connector. Each later one
                        // is prefixed by its own flag. Example: A, then B with IsAndCombination,
                        // then C without it, gives "(A) AND (B) OR (C)".
                        if (firstArgument)
                        {
                            argstring += newWhereClause;
                            firstArgument = false;
                        }
                        else
                        {
                            argstring += loopToken.IsAndCombination ? " AND " : " OR ";
                            argstring += newWhereClause;
                        }
                    }
                    // Each filtered field adds one parenthesised group, and the groups of
                    // different fields are always joined with And on the selection. A filter
                    // whose tokens were all skipped adds none.
                    if (argstring.Length != 0)
                        selection.And('(' + argstring + ')');
                }
            }
        }
        #endregion
        #region Focus Functions

        /// <summary>
        /// Returns a new selection on the current Folder holding just the active record, or nothing
        /// when the list is empty. Reading ActiveRecord may repair it first.
        /// </summary>
        public override ComInterop.IWebSelection get_Focus(ComInterop.IWebViewBase pView)
        {
            ComInterop.IWebSelection focus = this.Folder.CreateSelection();
            ComInterop.IWebRecord record = ActiveRecord;
            if (record != null)
            {
                focus.PutRecId(-1, record.RecID);
            }
            return focus;
        }

        /// <summary>
        /// Lists always request scrollbars.
        /// </summary>
        public override bool needsScrollbars
        {
            get
            {
                return true;
            }
        }

        #endregion
        #region Selection Functions

        public override void Focus(int RecID)
        {
            // Every record which is focused has to be selected
            this.SelectNone();
            // The selection is cleared before set_Focus, because set_Focus adds the record through
            // the ActiveRecord setter's SelectSet; the focused record therefore ends up as the
            // only selected id.
            set_Focus(RecID);
            base.Focus(RecID);
        }

        /// <summary>
        /// A failed lookup leaves the record null. The ActiveRecord setter then falls back to the
        /// first listed record, or null for an empty list.
        /// </summary>
        public void set_Focus(int RecID)
        {
            ComInterop.IWebRecord record = null;
            try
            {
                record = this.folderSelection.GetRecordAtRecId(RecID);
            }
            catch (System.Exception)
            {
            }
            ActiveRecord = record;
        }

        /// <summary>
        /// Reading Selection may first seed it with the active record; RemoveAll then empties it
        /// either way.
        /// </summary>
        public override void SelectNone()
        {
            Selection.RemoveAll();
            RefreshNeeded = true;
        }

        /// <summary>
        /// Builds a new selection holding every folder-selection id that is not currently selected.
        /// Example: listed {1, 2, 3} with {2} selected gives {1, 3}. Selected ids no longer listed
        /// are dropped, and an id whose lookup throws is logged and treated as not selected.
        /// </summary>
        public override void SelectInvert()
        {
            ComInterop.IWebSelection newSelection = Selection.Clone();
            ComInterop.IWebSelection toggledSelection = newSelection.Clone();
            toggledSelection.RemoveAll();

            int recId = -1;
            using (Autodesk.Productstream.Compass.Webserver.Application.ListElement.ReadFolderSelection lockedFolderSelection = GetReadFolderSelection())
            {
                for (int i = 0; i < lockedFolderSelection.Count; i++)
                {
                    recId = lockedFolderSelection.GetRecId(i);
                    int position = -1;
                    try
                    {
                        position = newSelection.GetPosAtRecId(recId);
                    }
                    catch (System.Runtime.InteropServices.COMException e)
                    {
                        ComInterop.GlobalFunctions.logError(User, "Unhandled Exception", e);
                    }
                    if (position == -1)
                    {
                        toggledSelection.PutRecId(-1, recId);
                    }
                }
            }
            this.Selection = toggledSelection;
        }

        /// <summary>
        /// A removal error is logged and swallowed; RefreshNeeded is set only when the removal
        /// succeeded.
        /// </summary>
        public override void SelectRemove(int RecID)
        {
            try
            {
                Selection.RemoveRecId(RecID);
                RefreshNeeded = true;
            }
            catch (System.Exception e)
            {
                ComInterop.GlobalFunctions.logError(User, "Unhandled Exception", e);
            }
        }

        /// <summary>
        /// A lookup error is logged and leaves pos at -1, so the record is then added.
        /// RefreshNeeded is set in every case.
        /// </summary>
        public override void SelectToggle(int RecID)
        {
            int pos = -1;
            try
            {
                pos = Selection.GetPosAtRecId(RecID);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                ComInterop.GlobalFunctions.logError(User, "Unhandled Exception", e);
            }

            if (pos == -1)
            {
                Selection.PutRecId(-1, RecID);
            }
            else
            {
                Selection.RemoveRecId(RecID);
            }
            RefreshNeeded = true;
        }

        /// <summary>
        /// Adds the id only when it is absent, so the selection holds no duplicates, and requests a
        /// refresh only when something changed.
        /// </summary>
        public override void SelectSet(int RecID)
        {
            if (Selection.GetPosAtRecId(RecID) < 0)
            {
                Selection.PutRecId(-1, RecID);
                RefreshNeeded = true;
            }
        }

        /// <summary>
        /// Replaces the selection with a clone of every listed record through the Selection setter,
        /// which also requests a refresh.
        /// </summary>
        public override void SelectAll()
        {
            this.Selection = this.folderSelection.Clone();
        }

        public override ComInterop.IWebSelection get_Shown()
        {
            return this.folderSelection.Clone();
        }

        /// <summary>
        /// Returns the live selection object rather than a clone, and ignores pView; a caller
        /// changing it changes this list's selection.
        /// </summary>
        public override ComInterop.IWebSelection get_Selected(ComInterop.IWebViewBase pView)
        {
            return Selection;
        }

        public override int SelectedCount
        {
            get
            {
                return Selection.Count;
            }
        }
        #endregion

        /// <summary>
        /// A list has no child views, so every call throws.
        /// </summary>
        public override ComInterop.IWebViewBase get_Child(int Number)
        {
            throw new System.Runtime.InteropServices.COMException("Cannot get child from list");
        }

        /// <summary>
        /// The ListView passed to the constructor; null after OnDispose.
        /// </summary>
        public ListView Configuration
        {
            get
            {
                return listView;
            }
        }


        /// <summary>
        /// Workaround
        /// The ordering must be the same as already given in the TableView!
        /// First entry has to be 0
        /// </summary>
        protected static string[] signs_field = { "= N'", "!= N'", 
            "LIKE N'%", "NOT LIKE N'%", 
            "LIKE N'", "NOT LIKE N'", 
            "LIKE N'%", "NOT LIKE N'%", 
            "> N'", ">= N'", 
            "< N'", "<= N'" };

        /// <summary>
        /// Indexed by NumberOperator: Is, IsNot, Bigger, BiggerEqual, Lesser, LesserEqual.
        /// </summary>
        protected static string[] signs_number = { "= ", "!= ", 
                                              "> ", ">= ", 
                                              "< ", "<= "
                                         };

        /// <summary>
        /// Indexed by DateOperator. Yesterday, Today and On all compare for equality, OnLater uses
        /// &gt;= and OnBefore uses &lt;=.
        /// </summary>
        protected static string[] signs_date = { "= ", "= ", "= ", ">= ", "<= " };

        #region Field
        /// <summary>
        /// Typed wrapper over one configured column. Display and filter members pass straight
        /// through to the configuration field, while subclasses supply the operator manager and the
        /// filter wrapper type that createFilter returns.
        /// </summary>
        public abstract class Field : IField
        {
            public int Length; // Have to be public to be visible for all Fieldtypes. Set in internal ListTableView

            /// <summary>
            /// Values of FieldType: a column shows its substituted field value, or for a date the
            /// record's value of the column the field value names.
            /// </summary>
            public struct AttributeType
            {
                public const int FIELDTYPE_STRING = 0;
                public const int FIELDTYPE_NUMBER = 1;
                public const int FIELDTYPE_DATE = 2;
                public const int FIELDTYPE_PATTERN = 3;
            }

            /// <summary>
            /// Reuses the other wrapper's configuration field object, so values set through either
            /// wrapper (caption colors, criteria, filters) land on the same column settings.
            /// </summary>
            protected Field(Field field, bool isFilterable, ComInterop.WebConfigurationComponent listConfiguration, IDictionary globalObjectCollection)
                : this(field._field, isFilterable, listConfiguration, globalObjectCollection)
            {
            }

            protected Field(ListView.Field field, bool isFilterable, ComInterop.WebConfigurationComponent listConfiguration, IDictionary globalObjectCollection)
                : this(field, isFilterable, 0, listConfiguration, globalObjectCollection)
            {
            }

            /// <summary>
            /// A length of 0 is used by every field type except NumberField, which passes the
            /// packed length and decimals.
            /// </summary>
            protected Field(ListView.Field field, bool isFilterable, int length, ComInterop.WebConfigurationComponent listConfiguration, IDictionary globalObjectCollection)
            {
                _listConfiguration = listConfiguration;
                _field = field;
                _isFilterable = isFilterable;
                Length = length;
                _globalObjectCollection = globalObjectCollection;
            }

            public System.Web.UI.WebControls.WebControl CriteriaControl
            {
                set
                {
                    _field.CriteriaControl = value;
                }
                get
                {
                    return _field.CriteriaControl;
                }
            }

            public string CriteriaText
            {
                set
                {
                    _field.CriteriaText = value;
                }
            }

            public string IsStartsWith
            {
                set
                {
                    _field.IsStartsWith = value;
                }
                get
                {
                    return _field.IsStartsWith;
                }
            }

            /// <summary>
            /// Keeps one manager per type, keyed by its full name in the shared dictionary, and
            /// creates it with its parameterless constructor on first use. Every field sharing the
            /// dictionary therefore shares the manager and its cached default.
            /// </summary>
            protected IFieldOperatorManager retrieveOperatorManager(Type operatorManager)
            {
                IFieldOperatorManager returnManager = _globalObjectCollection[operatorManager.FullName] as IFieldOperatorManager;
                if (returnManager == null)
                {
                    returnManager = operatorManager.GetConstructor(new Type[0]).Invoke(new object[0]) as IFieldOperatorManager;
                    _globalObjectCollection[operatorManager.FullName] = returnManager;
                }
                return returnManager;
            }

            protected abstract IFieldOperatorManager OperatorManager
            {
                get;
            }

            /// <summary>
            /// Resolved by the manager from this list's configuration component on first use, then
            /// cached inside the shared manager.
            /// </summary>
            public int DefaultOperator
            {
                get
                {
                    return OperatorManager.GetDefault(_listConfiguration);
                }
            }

            public int Width
            {
                get
                {
                    return _field.Width;
                }
            }

            public int Position
            {
                get
                {
                    return _field.Position;
                }
            }

            public int NumLines
            {
                get
                {
                    return _field.NumLines;
                }
            }

            public System.Drawing.Color BackColor
            {
                get
                {
                    return _field.BackColor;
                }
                set
                {
                    _field.BackColor = value;
                }
            }

            public string Caption
            {
                get
                {
                    return _field.Caption;
                }
            }

            public string Description
            {
                get
                {
                    return _field.Description;
                }
            }

            public string EditFormat
            {
                get
                {
                    return _field.EditFormat;
                }
            }

            public ComInterop.EditProperties EditProperty
            {
                get
                {
                    return _field.EditProperty;
                }
            }

            public int FieldType
            {
                get
                {
                    return _field.FieldType;
                }
            }

            public string FieldValue
            {
                get
                {
                    return _field.FieldValue;
                }
                set
                {
                    _field.FieldValue = value;
                }
            }

            public System.Web.UI.WebControls.FontInfo Font
            {
                get
                {
                    return _field.Font;
                }
            }

            public string HeaderPicture
            {
                get
                {
                    return _field.HeaderPicture;
                }
            }

            public bool IsObligatory
            {
                get
                {
                    return _field.IsObligatory;
                }
            }

            public System.Drawing.Color TextColor
            {
                get
                {
                    return _field.TextColor;
                }
            }

            public int BorderStyle
            {
                get
                {
                    return _field.BorderStyle;
                }
            }

            public string getFieldValue(ComInterop.IWebFolder folder)
            {
                return _field.getFieldValue(folder);
            }

            public bool hasFilter(string structureString)
            {
                return _field.hasFilter(structureString);
            }

            /// <summary>
            /// createFilter turns a null configuration filter into null, so callers test for null
            /// to see whether a filter exists.
            /// </summary>
            public Field.IFilter getFilter(string structureString, bool createNew, ListElement list)
            {
                return createFilter(_field.getFilter(structureString, createNew, list));
            }

            public Field.IFilter getActiveFilter(string structureString, bool createNew, ListElement list)
            {
                return createFilter(_field.getActiveFilter(structureString, createNew, list));
            }

            public Field.IFilter getInactiveFilter(string structureString, bool createNew, ListElement list)
            {
                return createFilter(_field.getInactiveFilter(structureString, createNew, list));
            }

            public void setFilter(Field.IFilter filter, string structureString)
            {
                _field.setFilter(filter, structureString);
            }

            public void deleteFilter(string structureString)
            {
                _field.deleteFilter(structureString);
            }

            /// <summary>
            /// Subclasses wrap a configuration filter in their own filter type and must return null
            /// for a null input.
            /// </summary>
            protected abstract Field.IFilter createFilter(ListView.Field.IFilter filter);

            public bool IsFilterable
            {
                get
                {
                    return _isFilterable;
                }
            }

            public System.Collections.IEnumerable OperatorTexts
            {
                get
                {
                    return OperatorManager.Texts;
                }
            }

            /// <summary>
            /// The initializer is overwritten by the constructor, which sets this flag for every
            /// instance.
            /// </summary>
            private bool _isFilterable = true;

            private IDictionary _globalObjectCollection;
            private ComInterop.WebConfigurationComponent _listConfiguration;

            private ListView.Field _field;

            #region Filter
            /// <summary>
            /// Filter as seen by the list: the configuration filter's members plus enumeration of
            /// tokens and the field's default operator.
            /// </summary>
            public interface IFilter : ListView.Field.IFilter, IEnumerable<ListView.Field.IFilterToken>
            {
                int DefaultOperator
                {
                    get;
                }
            }

            /// <summary>
            /// Binds a configuration filter to its field, so tokens produced during enumeration can
            /// validate operators against that field's manager. Both constructor arguments are
            /// required; null throws NullReferenceException.
            /// </summary>
            public abstract class Filter : IFilter
            {
                private Field _field;
                private ListView.Field.IFilter _filter;

                protected Filter(Field field, ListView.Field.IFilter filter)
                {
                    if (field == null)
                    {
                        throw new System.NullReferenceException("Filter needs a field to be instantiated.");
                    }
                    if (filter == null)
                    {
                        throw new System.NullReferenceException("Filter needs a filter configuration to be instantiated.");
                    }
                    _filter = filter;
                    _field = field;
                }

                public int DefaultOperator
                {
                    get
                    {
                        return _field.DefaultOperator;
                    }
                }

                /// <summary>
                /// A filter counts as active only when it is switched on and at least one token has
                /// a non-empty value. Example: active with tokens "" and "abc" gives true; active
                /// with only empty tokens gives false.
                /// </summary>
                public virtual bool IsFilterActive()
                {
                    return IsActive && !AreTokensEmpty();
                }

                protected bool AreTokensEmpty()
                {
                    foreach (ListView.Field.IFilterToken token in this)
                    {
                        if (!String.IsNullOrEmpty(token.Value))
                        {
                            return false;
                        }
                    }
                    return true;
                }

                /// <summary>
                /// Serializes as "1;" or "0;" for the active flag, followed by each wrapped token's
                /// own text with no separator.
                /// </summary>
                public override string ToString()
                {
                    string allTokens = (IsActive ? "1" : "0") + ";";
                    foreach (ListView.Field.IFilterToken token in this)
                    {
                        allTokens += token.ToString();
                    }
                    return allTokens;
                }

                public bool IsActive
                {
                    get
                    {
                        return _filter.IsActive;
                    }

                    set
                    {
                        _filter.IsActive = value;
                    }
                }

                System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
                {
                    return ((IEnumerable<ListView.Field.IFilterToken>)this).GetEnumerator();
                }

                IEnumerator<Autodesk.Productstream.Compass.Webserver.Configuration.WebViews.ListView.Field.IFilterToken> IEnumerable<Autodesk.Productstream.Compass.Webserver.Configuration.WebViews.ListView.Field.IFilterToken>.GetEnumerator()
                {
                    // Each token from the configuration filter is handed out wrapped in a
                    // FilterToken, so operator validation runs on every read.
                    return new FilterTokenEnumerator(_field, _filter.GetEnumerator());
                }

                /// <summary>
                /// Adapts the configuration token enumerator, creating the wrapper for the current
                /// token on demand. Disposing it does nothing.
                /// </summary>
                private class FilterTokenEnumerator : IEnumerator<ListView.Field.IFilterToken>
                {
                    private ListView.Field.IFilterToken _currentToken;
                    private Field _field;
                    private IEnumerator<ListView.Field.IFilterToken> _enumerator;

                    public FilterTokenEnumerator(Field field, IEnumerator<ListView.Field.IFilterToken> enumerator)
                    {
                        _field = field;
                        _enumerator = enumerator;
                    }

                    #region IDisposable Member
                        void IDisposable.Dispose()
                        {
                        }
                    #endregion

                    #region IEnumerator Member

                    object System.Collections.IEnumerator.Current
                    {
                        get
                        {
                            return Current;
                        }
                    }

                    public ListView.Field.IFilterToken Current
                    {
                        get
                        {
                            // The wrapper is cached so that repeated reads of Current return the
                            // same object; MoveNext and Reset clear it.
                            if (_currentToken == null)
                            {
                                _currentToken = new FilterToken(_field, _enumerator.Current);
                            }
                            return _currentToken;
                        }
                    }

                    public bool MoveNext()
                    {
                        _currentToken = null;
                        return _enumerator.MoveNext();
                    }

                    public void Reset()
                    {
                        _currentToken = null;
                        _enumerator.Reset();
                    }
                    #endregion
                }

                public class FilterToken : ListView.Field.IFilterToken
                {
                    public FilterToken(Field field, ListView.Field.IFilterToken token)
                    {
                        _field = field;
                        _token = token;
                    }

                    private ListView.Field.IFilterToken _token;
                    private Field _field;

                    #region IFilterToken Member

                    public string Value
                    {
                        set
                        {
                            _token.Value = value;
                        }
                        get
                        {
                            return _token.Value;
                        }
                    }

                    /// <summary>
                    /// The setter silently ignores operators the field's manager rejects. The
                    /// getter repairs a stored invalid operator by writing the default through the
                    /// setter. Example: a string token holding 15 fails Validate (12 operators) and
                    /// becomes the configured default, or Contains (2) when none is configured.
                    /// </summary>
                    public int Operator
                    {
                        set
                        {
                            if (_field.OperatorManager.Validate(value))
                            {
                                _token.Operator = value;
                            }
                        }
                        get
                        {
                            if (!_field.OperatorManager.Validate(_token.Operator))
                            {
                                Operator = _field.DefaultOperator;
                            }
                            return _token.Operator;
                        }
                    }

                    public bool IsSensitive
                    {
                        set
                        {
                            _token.IsSensitive = value;
                        }
                        get
                        {
                            return _token.IsSensitive;
                        }
                    }

                    public bool IsAndCombination
                    {
                        set
                        {
                            _token.IsAndCombination = value;
                        }
                        get
                        {
                            return _token.IsAndCombination;
                        }
                    }

                    #endregion

                    public override string ToString()
                    {
                        return _token.ToString();
                    }

                    public string ToString(bool isFirst)
                    {
                        return _token.ToString(isFirst);
                    }
                }
            }
            #endregion
        }
        #endregion

        #region DateField
        /// <summary>
        /// Date column; always filterable, with DateOperatorManager operators.
        /// </summary>
        public class DateField : Field
        {
            public DateField(ListView.Field field, ComInterop.WebConfigurationComponent listConfiguration, IDictionary globalObjectCollection) 
                : base(field, true, listConfiguration, globalObjectCollection)
            {
            }

            protected class DateFilter : Field.Filter
            {
                public DateFilter(DateField field, ListView.Field.IFilter filter) 
                    : base(field, filter)
                {
                }

                /// <summary>
                /// Yesterday and Today need no value, so an active filter with such a token counts
                /// even when every value is empty. Otherwise it falls back to the base rule that
                /// requires a non-empty value.
                /// </summary>
                public override bool IsFilterActive()
                {
                    bool returnValue = (IsActive && AreOperatorsValid());
                    if (!returnValue)
                    {
                        returnValue = base.IsFilterActive();
                    }
                    return returnValue;
                }

                protected bool AreOperatorsValid()
                {
                    foreach (ListView.Field.IFilterToken token in this)
                    {
                        if (IsOperatorValid(token.Operator))
                        {
                            return true;
                        }
                    }
                    return false;
                }

                protected bool IsOperatorValid(int checkOperator)
                {
                    // Only Yesterday (0) and Today (1) pass this test.
                    return (((checkOperator >= (int)DateOperator.Yesterday) && (checkOperator <= (int)DateOperator.Today))); // yesterday, today
                }
            }

            /// <summary>
            /// The entry order must match DateOperator and signs_date. The key "ON " carries a
            /// trailing space so that the three-character match in translateToOperator does not
            /// take "ONLATER" or "ONEARLIER" for On.
            /// </summary>
            protected class DateOperatorManager : FieldOperatorManager
            {
                public DateOperatorManager()
                    : base(new OperatorEntry[] {
            new OperatorEntry((int)DateOperator.Yesterday, "YESTERDAY", "#TxSRCH034"),
            new OperatorEntry((int)DateOperator.Today,     "TODAY", "#TxSRCH035"),
            new OperatorEntry((int)DateOperator.On,        "ON ", "#TxSRCH036"),
            new OperatorEntry((int)DateOperator.OnLater,   "ONLATER", "#TxSRCH037"),
            new OperatorEntry((int)DateOperator.OnBefore,  "ONEARLIER", "#TxSRCH038")})
                {
                }

                public override string AttributeName
                {
                    get
                    {
                        return "DefaultFilterOperatorDate";
                    }
                }

                public override int StaticDefault
                {
                    get
                    {
                        return (int)DateOperator.OnLater;
                    }
                }
            }

            protected override IFieldOperatorManager OperatorManager
            {
                get
                {
                    return retrieveOperatorManager(typeof(DateOperatorManager));
                }
            }

            protected override Field.IFilter createFilter(ListView.Field.IFilter filter)
            {
                if (filter == null)
                {
                    return null;
                }
                return new DateFilter(this, filter);
            }
        }
        #endregion

        #region FieldOperatorManager
        /// <summary>
        /// Operator catalogue of one field type: keys for configuration, text ids for display,
        /// validation and the default operator.
        /// </summary>
        public interface IFieldOperatorManager : System.Collections.IEnumerable
        {
            string AttributeName
            {
                get;
            }

            int StaticDefault
            {
                get;
            }

            string GetKey(int keyOperator);

            string GetText(int keyOperator);

            bool Validate(int operatorToBeValidated);

            int GetDefault(ComInterop.WebConfigurationComponent component);

            System.Collections.IEnumerable Texts
            {
                get;
            }
        }

        /// <summary>
        /// Stores [key, text] pairs indexed by operator value. Validate, GetKey and GetText all
        /// rely on an operator number equalling its list index.
        /// </summary>
        public abstract class FieldOperatorManager : IFieldOperatorManager
        {
            private const int _minKeyLength = 3;
            public abstract string AttributeName
            {
                get;
            }

            public abstract int StaticDefault
            {
                get;
            }


            private List<String[]> _strings;
            private int _configuredDefaultOperator = -1;

            /// <summary>
            /// Insert at the operator value requires entries in ascending order starting at 0; an
            /// index above the current count throws ArgumentOutOfRangeException.
            /// </summary>
            protected FieldOperatorManager(OperatorEntry[] entries)
            {
                _strings = new List<String[]>(entries.Length);
                foreach (OperatorEntry loopEntry in entries)
                {
                    _strings.Insert(loopEntry.Operator, new String[]
                        {
                            loopEntry.Key,
                            loopEntry.Text
                        }
                    );
                }
            }

            public string GetKey(int keyOperator)
            {
                return _strings[keyOperator][0];
            }

            public string GetText(int keyOperator)
            {
                return _strings[keyOperator][1];
            }

            public bool Validate(int operatorToBeValidated)
            {
                // Valid operators are 0 through Count - 1; 12 for strings, 6 for numbers, 5 for
                // dates, 2 for selections.
                return (operatorToBeValidated >= 0) && (operatorToBeValidated < _strings.Count);
            }

            /// <summary>
            /// Computed once and cached on the manager. A configured key is translated, and an
            /// untranslatable or absent key falls back to StaticDefault, with a log entry only when
            /// a key was present. Because managers are shared, later calls return the cached value
            /// even for another component.
            /// </summary>
            public int GetDefault(ComInterop.WebConfigurationComponent component)
            {
                if (_configuredDefaultOperator == -1)
                {
                    string operatorKey = null;
                    if (AttributeName != null)
                    {
                        operatorKey = ComInterop.GlobalFunctions.TryGetString(component, AttributeName, null);
                        if (operatorKey != null)
                        {
                            _configuredDefaultOperator = translateToOperator(operatorKey);
                        }
                    }
                    // if configuration could not be translated or is missing, use the static default operator
                    if (!Validate(_configuredDefaultOperator))
                    {
                        _configuredDefaultOperator = StaticDefault;
                        if (operatorKey != null)
                        {
                            ComInterop.WebUser user = ComInterop.WebUser.Find();
                            ComInterop.GlobalFunctions.logError(user, "Could not translate " + operatorKey + " on component " + component.Name +
                                " to a corresponding default operator. Used operator " + _configuredDefaultOperator + " instead.");
                        }
                    }
                }
                return _configuredDefaultOperator;
            }

            /// <summary>
            /// Matches a configured key against operator keys, case-insensitively, on at most their
            /// first three characters. The first match wins and -1 means no match. Example: "gteq"
            /// compares "gte" with "GT " (no) and then with "GTEQ" (yes).
            /// </summary>
            protected int translateToOperator(string operatorKey)
            {
                string translatedOperator = operatorKey.Trim();
                if ((translatedOperator.Length >= _minKeyLength) && (String.Compare(translatedOperator.Substring(0, _minKeyLength), "NOT", true) == 0))
                {
                    // A leading NOT is shortened to its first letter so it lines up with the
                    // N-prefixed keys. Example: "NOTEQ" becomes "NEQ" and matches the IsNot entry.
                    translatedOperator = translatedOperator[0] + translatedOperator.Substring(_minKeyLength, translatedOperator.Length - _minKeyLength);
                }

                for (int loopIndex = 0; loopIndex < _strings.Count; loopIndex++)
                {
                    string loopKey = GetKey(loopIndex);
                    string checkablekeySection = translatedOperator;
                    if (checkablekeySection.Length < loopKey.Length)
                    {
                        // Short input is padded to three characters so that "GT" becomes "GT " and
                        // matches the space-padded key instead of "GTEQ".
                        checkablekeySection = checkablekeySection.PadRight(_minKeyLength);
                    }
                    if (String.Compare(checkablekeySection, 0, loopKey, 0,
                            Math.Min(loopKey.Length, _minKeyLength), true) == 0)
                    {
                        return loopIndex;
                    }
                }

                return -1;
            }
            private bool isTextAvailable(int index)
            {
                return (index >= 0) && (index < _strings.Count);
            }

            public System.Collections.IEnumerator GetEnumerator()
            {
                return _strings.GetEnumerator();
            }

            public System.Collections.IEnumerable Texts
            {
                get
                {
                    return new TextEnumerator(this);
                }
            }

            /// <summary>
            /// Lazily yields each operator's text id in index order. It is its own enumerable, so
            /// one instance supports a single pass; OperatorTexts hands out a new instance on each
            /// read.
            /// </summary>
            protected class TextEnumerator : System.Collections.IEnumerable, System.Collections.IEnumerator
            {
                public TextEnumerator(FieldOperatorManager operatorManager)
                {
                    _operatorManager = operatorManager;
                    Reset();
                }

                public System.Collections.IEnumerator GetEnumerator()
                {
                    return this;
                }

                private FieldOperatorManager _operatorManager;
                private string _currentText;
                private int _currentIndex;

                #region IEnumerator Member

                public void Reset()
                {
                    _currentText = null;
                    _currentIndex = -1;
                }

                public object Current
                {
                    get
                    {
                        if (_currentText == null)
                        {
                            if (!_operatorManager.isTextAvailable(_currentIndex))
                            {
                                throw new System.InvalidOperationException("TextEnumerator out of bounds");
                            }
                            _currentText = _operatorManager.GetText(_currentIndex);
                        }
                        return _currentText;
                    }
                }

                public bool MoveNext()
                {
                    _currentIndex++;
                    _currentText = null;
                    return _operatorManager.isTextAvailable(_currentIndex);
                }

                #endregion
            }
        }
        #endregion
        #region StringField
        /// <summary>
        /// Text column. Filterability is chosen by the caller, and Fields passes whether the
        /// database field exists.
        /// </summary>
        public class StringField : Field
        {
            public StringField(Field field, bool isFilterable, ComInterop.WebConfigurationComponent listConfiguration, IDictionary globalObjectCollection)
                : base(field, isFilterable, listConfiguration, globalObjectCollection)
            {
            }

            public StringField(ListView.Field field, bool isFilterable, ComInterop.WebConfigurationComponent listConfiguration, IDictionary globalObjectCollection) 
                : base(field, isFilterable, listConfiguration, globalObjectCollection)
            {
            }

            protected class StringFilter : Field.Filter
            {
                public StringFilter(StringField field, ListView.Field.IFilter filter) 
                    : base(field, filter)
                {
                }
            }

            /// <summary>
            /// Order must match StringOperator and signs_field. "GT " and "LT " carry a trailing
            /// space so that "GTEQ" and "LTEQ" are not matched by their shorter siblings.
            /// </summary>
            protected class StringOperatorManager : FieldOperatorManager
            {
                public StringOperatorManager()
                    : base(new OperatorEntry[] {
            new OperatorEntry((int)StringOperator.Is, "EQ", "#TxSRCH016"),
            new OperatorEntry((int)StringOperator.IsNot, "NEQ", "#TxSRCH017"),
            new OperatorEntry((int)StringOperator.Contains, "CONTAINS", "#TxSRCH018"),
            new OperatorEntry((int)StringOperator.ContainsNot, "NCONTAINS", "#TxSRCH019"),
            new OperatorEntry((int)StringOperator.Starts, "START", "#TxSRCH020"),
            new OperatorEntry((int)StringOperator.StartsNot, "NSTART", "#TxSRCH021"),
            new OperatorEntry((int)StringOperator.Ends, "END", "#TxSRCH022"),
            new OperatorEntry((int)StringOperator.EndsNot, "NEND", "#TxSRCH023"),
            new OperatorEntry((int)StringOperator.Bigger, "GT ", "#TxSRCH024"),
            new OperatorEntry((int)StringOperator.BiggerEqual, "GTEQ", "#TxSRCH025"),
            new OperatorEntry((int)StringOperator.Lesser, "LT ", "#TxSRCH026"),
            new OperatorEntry((int)StringOperator.LesserEqual, "LTEQ", "#TxSRCH027")})
                {
                }

                public override string AttributeName
                {
                    get
                    {
                        return "DefaultFilterOperatorText";
                    }
                }

                public override int StaticDefault
                {
                    get
                    {
                        return (int)StringOperator.Contains;
                    }
                }
            }

            protected override IFieldOperatorManager OperatorManager
            {
                get
                {
                    return retrieveOperatorManager(typeof(StringOperatorManager));
                }
            }

            protected override Field.IFilter createFilter(ListView.Field.IFilter filter)
            {
                if (filter == null)
                {
                    return null;
                }
                return new StringFilter(this, filter);
            }
        }
        #endregion

        #region SelectionField
        /// <summary>
        /// Column with an alpha or list edit property; always filterable.
        /// </summary>
        public class SelectionField : StringField
        {
            /// <summary>
            /// When true the column offers the full string operator set; when false only Is and
            /// IsNot.
            /// </summary>
            public bool IsValueEqualToText = true;
            public SelectionField(ListView.Field field, ComInterop.WebConfigurationComponent listConfiguration, IDictionary globalObjectCollection)
                : base(field, true, listConfiguration, globalObjectCollection)
            {
            }

            protected class SelectionFilter : StringField.StringFilter
            {
                public SelectionFilter(SelectionField field, ListView.Field.IFilter filter) 
                    : base(field, filter)
                {
                }
            }

            /// <summary>
            /// AttributeName is null, so GetDefault never reads configuration and the default is
            /// always Is.
            /// </summary>
            protected class SelectionOperatorManager : FieldOperatorManager
            {
                public SelectionOperatorManager() : base(new OperatorEntry[] {
            new OperatorEntry((int)SpecialSelectionOperator.Is,    "EQ", "#TxSRCH016"),
            new OperatorEntry((int)SpecialSelectionOperator.IsNot, "NEQ", "#TxSRCH017")})
                {
                }

                public override string AttributeName
                {
                    get
                    {
                        return null;
                    }
                }

                public override int StaticDefault
                {
                    get
                    {
                        return (int)SpecialSelectionOperator.Is;
                    }
                }

                protected enum SpecialSelectionOperator
                {
                    Is,
                    IsNot
                }
            }

            protected override IFieldOperatorManager OperatorManager
            {
                get
                {
                    return retrieveOperatorManager(IsValueEqualToText ? typeof(StringOperatorManager) : typeof(SelectionOperatorManager));
                }
            }

            protected override Field.IFilter createFilter(ListView.Field.IFilter filter)
            {
                if (filter == null)
                {
                    return null;
                }
                return new SelectionFilter(this, filter);
            }
        }
        #endregion

        /// <summary>
        /// One operator definition: its numeric value, which must equal its list position, a
        /// configuration key and a text id.
        /// </summary>
        public class OperatorEntry
        {
            private int _operator;
            private string _key;
            private string _text;

            public int Operator
            {
                get
                {
                    return _operator;
                }
            }

            public string Key
            {
                get
                {
                    return _key;
                }
            }

            public string Text
            {
                get
                {
                    return _text;
                }
            }

            public OperatorEntry(int entryOperator, string key, string text)
            {
                _operator = entryOperator;
                _key = key;
                _text = text;
            }
        }
        #region NumberField
        /// <summary>
        /// Numeric column; always filterable, with the packed length and decimals stored in Length.
        /// </summary>
        public class NumberField : Field
        {
            public NumberField(ListView.Field field, int length, ComInterop.WebConfigurationComponent listConfiguration, IDictionary globalObjectCollection)
                : base(field, true, length, listConfiguration, globalObjectCollection)
            {
            }

            protected class NumberFilter : Field.Filter
            {
                public NumberFilter(NumberField field, ListView.Field.IFilter filter)
                    : base(field, filter)
                {
                }
            }

            /// <summary>
            /// Order must match NumberOperator and signs_number; the default is BiggerEqual unless
            /// configured.
            /// </summary>
            protected class NumberOperatorManager : FieldOperatorManager
            {
                public NumberOperatorManager()
                    : base(new OperatorEntry[] {
            new OperatorEntry((int)NumberOperator.Is,          "EQ", "#TxSRCH016"),
            new OperatorEntry((int)NumberOperator.IsNot,       "NEQ", "#TxSRCH017"),
            new OperatorEntry((int)NumberOperator.Bigger,      "GT ", "#TxSRCH024"),
            new OperatorEntry((int)NumberOperator.BiggerEqual, "GTEQ", "#TxSRCH025"),
            new OperatorEntry((int)NumberOperator.Lesser,      "LT ", "#TxSRCH026"),
            new OperatorEntry((int)NumberOperator.LesserEqual, "LTEQ", "#TxSRCH027")})
                {
                }

                public override string AttributeName
                {
                    get
                    {
                        return "DefaultFilterOperatorNumeric";
                    }
                }

                public override int StaticDefault
                {
                    get
                    {
                        return (int)NumberOperator.BiggerEqual;
                    }
                }
            }

            protected override IFieldOperatorManager OperatorManager
            {
                get
                {
                    return retrieveOperatorManager(typeof(NumberOperatorManager));
                }
            }

            protected override Field.IFilter createFilter(ListView.Field.IFilter filter)
            {
                if (filter == null)
                {
                    return null;
                }
                return new NumberFilter(this, filter);
            }
        }
        #endregion

        /// <summary>
        /// Values 0 to 4 index signs_date and the date manager; Yesterday and Today need no token
        /// value.
        /// </summary>
        public enum DateOperator
        {
            Yesterday,
            Today,
            On,
            OnLater,
            OnBefore
        }

        #region IField
        /// <summary>
        /// Column contract used by the list's filter code: filter lookup and storage per structure
        /// string, the default operator and the operator texts.
        /// </summary>
        public interface IField : ListView.IField, IWebField
        {
            int DefaultOperator
            {
                get;
            }

            bool IsFilterable
            {
                get;
            }

            Field.IFilter getFilter(string currentStructureString, bool createNew, ListElement listElement);

            Field.IFilter getActiveFilter(string structureString, bool createNew, ListElement listElement);

            Field.IFilter getInactiveFilter(string structureString, bool createNew, ListElement listElement);

            void setFilter(Field.IFilter filter, string currentStructureString);

            System.Collections.IEnumerable OperatorTexts
            {
                get;
            }
        }
        #endregion

        public enum NumberOperator
        {
            Is,
            IsNot,
            Bigger,
            BiggerEqual,
            Lesser,
            LesserEqual
        }

        /// <summary>
        /// DefineFilters, EnableFilters and DisableFilters are command ids. Paging commands use ids
        /// from PagingStart up to PagingEnd, offset by the index of the size in pagingCollection.
        /// </summary>
        public struct SpecialMenu
        {
            public const string FilterKey = "filter";
            public const int DefineFilters = 0;
            public const int EnableFilters = 1;
            public const int DisableFilters = 2;
            public const int PagingStart = 100;
            public const int PagingEnd = 200;
        }

        /// <summary>
        /// Values index signs_field and the string manager. Contains through StartsNot (2 to 5) get
        /// a trailing % on their value in addFilterCriteria.
        /// </summary>
        public enum StringOperator
        {
            Is,
            IsNot,
            Contains,
            ContainsNot,
            Starts,
            StartsNot,
            Ends,
            EndsNot,
            Bigger,
            BiggerEqual,
            Lesser,
            LesserEqual
        }
    }

}
