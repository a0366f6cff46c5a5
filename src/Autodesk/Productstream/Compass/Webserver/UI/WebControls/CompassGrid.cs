/*
 * Shows a ListElement's folder records as a paged ASP.NET DataGrid and maps row clicks onto that
 * element's focus and selection. A hidden Select button column posts back, and OnBubbleEvent reads
 * the postback argument ("shiftclick", "controlclick", "context") to choose a handler. Binding
 * fills a string DataTable with only the current page's records, or reuses the table that Render
 * caches on the list element. Row positions are converted between page-relative and absolute form
 * using the current page index and Utils.getPaging(). Load builds the columns and inserts a
 * collapsible search and criteria bar into the pager row, and Render restores its collapsed state
 * from a cookie.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Configuration;

using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.UI.Pages;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using static Autodesk.Productstream.Compass.Webserver.Application.ContentElement;

using CompassField = Autodesk.Productstream.Compass.Webserver.Application.ListElement.Field;
using static Autodesk.Productstream.Compass.Webserver.Application.ListElement;
using AjaxControlToolkit;
#endregion

namespace Autodesk.Productstream.Compass.Webserver.UI.WebControls
{
    /// <summary>
    /// Grid tied to one ListElement for its whole life. Nearly every member reads or writes that
    /// element's focus, selection, last active page and record, filter flags, configuration or
    /// cached table, so grid state outlives the request only through it.
    /// </summary>
    public class CompassGrid : WebGrid
    {
        #region Data members
        /// <summary>
        /// Set through IsDefaultStartsWith. On the first request fillCriteria uses it to preselect
        /// the "starts" match mode, and it passes it on to every CompassColumn.
        /// </summary>
        private bool _isDefaultStartsWith;
        /// <summary>
        /// Created in embedSearchBar, which runs through ApplyFilterUI on Load. Render reads and
        /// writes Collapsed, so embedSearchBar must have run before Render.
        /// </summary>
        AjaxControlToolkit.CollapsiblePanelExtender _collapsiblePanel;
        ListElement _listElement;
        /// <summary>
        /// The expand image button built in fillSearchBar. embedSearchBar uses its ClientID as the
        /// extender's image, expand and collapse control, so fillSearchBar has to run before the
        /// extender is configured.
        /// </summary>
        System.Web.UI.Control _expandControl;
        /// <summary>
        /// Panel holding the criteria table and target of the collapsible extender. When the panel
        /// is collapsed, Render emits a script that sets its height to 0.
        /// </summary>
        private Panel criteriaPanel;
        #endregion

        /// <summary>
        /// Public delegate fields rather than events. The constructor subscribes the grid's own
        /// handlers, and the OnXxx methods invoke the fields directly.
        /// </summary>
        public ControlClickHandler ControlIndexChanged;
        public EventHandler ShiftIndexChanged;
        public ContextClickHandler ContextIndexChanged;

        #region Properties
        /// <summary>
        /// preRenderGrid reads this to decide whether to register the active-filter header colours.
        /// </summary>
        public bool IsFiltered
        {
            get { return _listElement.IsFiltered; }
        }

        public bool IsDefaultStartsWith
        {
            set { _isDefaultStartsWith = value; }
        }

        public bool IsFieldFiltered(ListElement.Field field)
        {
            return _listElement.IsFieldFiltered(field);
        }
        #endregion

        #region Interface
        /// <summary>
        /// One dropdown per grid, reused by every fillCriteria call. Its items are added only while
        /// it is empty, so rebuilding the filter UI after a rebind adds no duplicates.
        /// searchButton_Click reads its SelectedValue ("contains" or "starts").
        /// </summary>
        private DropDownList _criteriaDropDown = new DropDownList();

        /// <summary>
        /// Maps an attribute name to a script. itemDataBound copies each pair with a non-empty key
        /// and value onto every data row. Keys ignore case, so "onkeyup" and "onKeyUp" share one
        /// entry, and OnDataBinding appends "releaseKey();" to the onKeyUp entry on every binding.
        /// </summary>
        public Dictionary<string, string> ItemClientEvents = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        #endregion

        #region Construction
        /// <summary>
        /// Hooks the page lifecycle (Init, Load, PreRender) and the grid's own command events to
        /// private handlers, then restores the page index stored on the list element.
        /// </summary>
        public CompassGrid(ListElement listElement)
        {
            this.Init += new EventHandler(initialize);
            this.PreRender += new EventHandler(preRenderGrid);
            this.Load += new EventHandler(loadGrid);

            this.PageIndexChanged += new DataGridPageChangedEventHandler(pageChanged);
            this.ControlIndexChanged += new ControlClickHandler(controlIndexChanged);
            this.ShiftIndexChanged += new EventHandler(shiftIndexChanged);
            this.SelectedIndexChanged += new EventHandler(selectedIndexChanged);
            this.SortCommand += new DataGridSortCommandEventHandler(sortGrid);
            this.ContextIndexChanged += new ContextClickHandler(contextClicked);

            // Must be assigned before the next line, because the CurrentPageIndex setter writes to
            // _listElement.
            _listElement = listElement;
            this.CurrentPageIndex = listElement.LastActivePage;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Name of the request parameter that carries the postback argument. A BasePage supplies
        /// its own name, and any other page falls back to the literal. OnBubbleEvent reads this
        /// parameter.
        /// </summary>
        protected string PostEventArgumentID
        {
            get
            {
                if (this.Page as BasePage != null)
                    return ((BasePage)this.Page).PostEventArgumentID;
                else
                    return "__EventArgument";
            }
        }

        // The grid selects the first item.
        // The list wants to clear all items.
        // Therefore we need an additional index.
        int selectedIndex = -1;

        /// <summary>
        /// Row for LastSelectedIndex, or null when the last active record is not on the current
        /// page or is missing.
        /// </summary>
        public virtual DataGridItem LastSelectedItem
        {
            get
            {
                int index = this.LastSelectedIndex;
                if (index < 0 || index >= this.Items.Count)
                    return null;
                else
                    return this.Items[index];
            }
        }
        #endregion

        #region Protected members

        /// <summary>
        /// Hides the base property with the same name, so code that holds the grid as a DataGrid
        /// reads base.CurrentPageIndex. The getter prefers the list element's stored page when it
        /// is 0 or more. The setter stores any value, including -1, on the list element but gives
        /// the base at least 0. For example, DataBind with no rows sets -1: LastActivePage becomes
        /// -1 and the base gets 0, so the getter then returns 0.
        /// </summary>
        public int CurrentPageIndex
        {
            get
            {
                if (_listElement.LastActivePage >= 0)
                    return _listElement.LastActivePage;
                return base.CurrentPageIndex;
            }
            set
            {
                _listElement.LastActivePage = value;
                if (value >= 0)
                {
                    base.CurrentPageIndex = value;
                }
                else
                {
                    base.CurrentPageIndex = 0;
                }
            }
        }

        /// <summary>
        /// True when an absolute record position falls inside the current page window. With paging
        /// 15 on page 2, positions 30 to 44 are visible and 29 or 45 are not. Negative positions
        /// are never visible.
        /// </summary>
        protected bool isVisible(int absoluteIndex)
        {
            if (AbsoluteFirstVisibleIndex > absoluteIndex)
                return false;
            else if (absoluteIndex > AbsoluteLastVisibleIndex)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Absolute position of the first row on the current page, using Utils.getPaging() rather
        /// than PageSize. For example, page 2 with paging 15 gives 30.
        /// </summary>
        protected int AbsoluteFirstVisibleIndex
        {
            get
            {
                return this.CurrentPageIndex * Utils.getPaging();
            }
        }

        /// <summary>
        /// Last position of the window, counted as a full page. It can lie past the end of the
        /// record set, so callers still check against the record count or catch exceptions.
        /// </summary>
        protected int AbsoluteLastVisibleIndex
        {
            get
            {
                return this.AbsoluteFirstVisibleIndex + Utils.getPaging() - 1;
            }
        }
        /// <summary>
        /// Record at the top of the current page, or null if the lookup throws for any reason, for
        /// example on an empty page. The read selection is disposed before the record is returned.
        /// </summary>
        protected IWebRecord FirstVisibleRecord
        {
            get
            {
                try
                {
                    using (ReadFolderSelection rfs = this.getReadFolderSelection())
                    {
                        return rfs.GetRecordAt(this.AbsoluteFirstVisibleIndex);
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Record id of the top row, or -1 on any failure. The SelectedIndex getter uses it to
        /// refocus after a page change.
        /// </summary>
        protected int FirstVisibleRecID
        {
            get
            {
                try
                {
                    using (ReadFolderSelection rfs = this.getReadFolderSelection())
                    {
                        return rfs.GetRecId(this.AbsoluteFirstVisibleIndex);
                    }
                }
                catch (Exception)
                {
                    return -1;
                }
            }
        }
        #endregion

        #region Selection Handling

        // The selected index is handled in terms of the active page.
        // Ex: The LastActiveRecord is at position 44 on record set.
        // The paging is 15 records/page and the last active page is 2 (page 0, 1 and 2).
        // The CurrentPageIndex is set to 2 from the LastActivePage, then the current page number is 44 / 15 = 2.
        public int LastSelectedIndex
        {
            // Derives the row from the list element's LastActiveRecord: it finds the record's
            // absolute position, then converts it to a page row. The result is -1 when no record
            // is stored, the record is not found, or it lies on another page.
            get
            {
                IWebRecord lastActiveRecord = _listElement.LastActiveRecord;
                if (lastActiveRecord == null)
                    return -1;
                else
                {
                    // Find the index (second part is relative to the record set)
                    int index = -1;
                    using (ReadFolderSelection rfs = this.getReadFolderSelection())
                    {
                        index = rfs.GetPosAtRecId(lastActiveRecord.RecID);
                    }
                    // getRelativeIndex passes negative positions through unchanged and returns -1
                    // for positions off the page. The check below folds any negative value to -1.
                    index = getRelativeIndex(index);
                    if (index < 0)
                        index = -1;
                    return index;
                }
            }
            set
            {
                // The value is a page row. It is turned into an absolute position and the record
                // there becomes LastActiveRecord. The SelectedIndex setter calls this to remember
                // the row being left.
                int absoluteIndex = this.getAbsoluteIndex(value);
                using (ReadFolderSelection rfs = this.getReadFolderSelection())
                {
                    _listElement.LastActiveRecord = rfs.GetRecordAt(absoluteIndex);
                }
            }
        }
        public override int SelectedIndex
        {
            // Derived from the list element's focus, not from the DataGrid's own state. The first
            // focused record id is located in the folder selection and converted to a row on the
            // current page, and the result is cached in selectedIndex and pushed into the base.
            get
            {
                using (ITracer tr = _listElement.Application.Tracer.BeginTrace("CompassGrid", "get_SelectedIndex", this.Page.Trace))
                {
                    int index = -1;
                    try
                    {
                        IWebSelection sel = _listElement.get_Focus(_listElement);
                        if (sel.Count != 0)
                        {
                            int recID = sel.GetRecId(0);
                            if (recID >= 0)
                            {
                                using (ReadFolderSelection rfs = this.getReadFolderSelection())
                                {
                                    index = rfs.GetPosAtRecId(recID);
                                }
                            }
                        }

                        int relativeIndex = -1;
                        // If the focused record is on this page, its row is returned directly.
                        if (this.isVisible(index))
                        {
                            relativeIndex = this.getRelativeIndex(index);
                        }
                        else
                        {
                            // Once the page has changed in this request, a focus that lies
                            // elsewhere is moved to the first record on the new page, which
                            // becomes row 0. Without the flag, every read would jump back to the
                            // focused record's page and undo the user's page change.
                            if (_pageHasChanged)
                            {
                                int recid = this.FirstVisibleRecID;
                                if (recid >= 0)
                                {
                                    _listElement.Focus(recid);
                                    relativeIndex = 0;
                                }
                            }
                            else
                            {
                                // Otherwise the grid moves to the page that holds the focus, which
                                // raises PageIndexChanged and so runs pageChanged and rebinds.
                                // With paging 15 and focus at position 44, page 2 is shown and row
                                // 14 is returned. With no focus, index -1 divides to page 0 and
                                // the row stays -1.
                                this.OnPageIndexChanged(new DataGridPageChangedEventArgs(this, this.getPageIndex(index)));
                                _pageHasChanged = true;
                                relativeIndex = this.getRelativeIndex(index);
                            }
                        }

                        // The base is updated only when the row differs from the cached one. Any
                        // exception is logged, and the previously cached value is returned.
                        if (selectedIndex != relativeIndex)
                        {
                            selectedIndex = relativeIndex;
                            base.SelectedIndex = selectedIndex;
                        }
                    }
                    catch (Exception e)
                    {
                        GlobalFunctions.logError(
                                HttpContext.Current,
                                "Unhandled Exception",
                                e);
                    }

                    return selectedIndex;
                }
            }
            // Takes a page row. Only when its absolute position lies inside the folder selection
            // does it move the focus to that record, record the row being left as
            // LastSelectedIndex, and select the new row in the base. Out-of-range rows, including
            // -1, change nothing.
            set // value is relative index
            {
                using (ITracer tr = _listElement.Application.Tracer.BeginTrace("CompassGrid", "set_SelectedIndex", this.Page.Trace))
                {
                    try
                    {
                        int index = this.getAbsoluteIndex(value);
                        using (ReadFolderSelection rfs = this.getReadFolderSelection())
                        {
                            if (index >= 0 && index < rfs.Count)
                            {
                                int recID = rfs.GetRecId(index);
                                _listElement.set_Focus(recID);
                                // The old base.SelectedIndex must be read before the next line
                                // overwrites it. Otherwise the previous row, which serves as the
                                // shift-click anchor, would be lost.
                                this.LastSelectedIndex = base.SelectedIndex;
                                base.SelectedIndex = value;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        GlobalFunctions.logError(
                                HttpContext.Current,
                                "Unhandled Exception",
                                e);
                    }
                }
            }
        }

        // Returns the index relative to the page
        // Eg. if each page = 14 and index (which is abosult) is 14
        // the return value is 0
        // Takes into account the page size
        private int getRelativeIndex(int index)
        {
            // Negative positions are returned unchanged, so -1 ("not found") survives the
            // conversion.
            if (index < 0)
            {
                return index;
            }
            else if (isVisible(index))
            {
                // A visible position lies in the current window, so the remainder is its row. For
                // example, position 44 with paging 15 on page 2 gives row 14.
                return index % Utils.getPaging();
            }
            else
            {
                return -1;
            }
        }

        // Returns the page index from an absolute index
        // Eg. if each page = 14 and index (which is abosult) is 14
        // the return value is 1
        private int getPageIndex(int index)
        {
            // Uses truncating integer division, so any position from -1 up to paging - 1 maps to
            // page 0. With paging 15, position 44 maps to page 2.
            return index / Utils.getPaging();
        }

        // Returns the absolute index from a relative index
        // Eg. if currentindex = 2 (third page) and index = 5
        // the return value is 35
        private int getAbsoluteIndex(int index)
        {
            // Page row to absolute position. The result is not range-checked, so callers compare
            // it with the record count or catch the lookup failure.
            if (this.CurrentPageIndex < 0)
            {
                throw new ArgumentException("Set currentPageIndex prior to retrieving absolute index");
            }
            else
            {
                return this.AbsoluteFirstVisibleIndex + index;
            }
        }
        #region Multi-Selection Handling
        // Removes all selected items
        public void clearSelectedItems()
        {
            // Clears the list element's whole selection, not only the rows on this page.
            _listElement.SelectNone();
        }

        // Adds an item to the selected items
        public void addSelectedItem(int absoluteIndex)
        {
            // Takes an absolute position. Positions that do not resolve to a record, because they
            // are out of range or failed to load, are skipped silently.
            int recId = getRecordId(absoluteIndex);
            if (recId < 0)
                return;
            _listElement.SelectSet(recId);
        }

        /// <summary>
        /// Any lookup exception is logged and reported as -1, which callers treat as "no record".
        /// </summary>
        private int getRecordId(int absoluteIndex)
        {
            IWebRecord r = null;
            using (ReadFolderSelection rfs = this.getReadFolderSelection())
            {
                try
                {
                    r = rfs.GetRecordAt(absoluteIndex);
                }
                catch (Exception e)
                {
                    GlobalFunctions.logError(
                      HttpContext.Current,
                      "Unhandled Exception",
                      e);
                }
            }
            if (r == null)
            {
                return -1;
            }
            else
            {
                return r.RecID;
            }
        }
        /// <summary>
        /// Callers wrap the result in using, so no folder selection is held between calls.
        /// </summary>
        private ReadFolderSelection getReadFolderSelection()
        {
            return _listElement.GetReadFolderSelection();
        }
        // Toggles the specified relative item in the list
        public void toggleSelectedItem(int index)
        {
            // Takes a page row. The record there is added to the selection if it is absent and
            // removed if it is present. Nothing happens when the row does not resolve to a record.
            int recId = -1;
            using (ReadFolderSelection rfs = this.getReadFolderSelection())
            {
                int absindex = this.getAbsoluteIndex(index);

                try
                {
                    recId = rfs.GetRecId(absindex);
                }
                catch (Exception e)
                {
                    GlobalFunctions.logError(
                                    HttpContext.Current,
                                    "Unhandled Exception",
                                    e);
                }

            }

            if (recId == -1)
                return;

            IWebSelection sel = _listElement.get_Selected(_listElement);
            int position = -1;
            try
            {
                // If this lookup throws, position stays -1, so the record is treated as unselected
                // and added.
                position = sel.GetPosAtRecId(recId);
            }
            catch (Exception e)
            {
                GlobalFunctions.logError(
                                HttpContext.Current,
                                "Unhandled Exception",
                                e);
            }

            if (position == -1)
            {
                sel.PutRecId(-1, recId);
            }
            else
            {
                sel.RemoveRecId(recId);
            }
        }
        #endregion
        #endregion

        #region Event Handling
        /// <summary>
        /// Marks this list as the last active view before notifying subscribers. bindClientEvents
        /// checks that flag to decide whether the selected row keeps its click postback.
        /// </summary>
        protected virtual void OnShiftIndexChanged(EventArgs e)
        {
            _listElement.IsLastActiveView = true;
            ShiftIndexChanged(this, e);
        }
        /// <summary>
        /// Raising PageIndexChanged runs pageChanged, which the constructor hooked. The
        /// SelectedIndex getter calls this to follow the focus to another page.
        /// </summary>
        protected override void OnPageIndexChanged(DataGridPageChangedEventArgs e)
        {
            base.OnPageIndexChanged(e);
        }

        protected virtual void OnContextIndexChanged(ContextClickArgs e)
        {
            this.ContextIndexChanged(this, e);
        }

        protected virtual void OnControlIndexChanged(ControlClickArgs e)
        {
            this.ControlIndexChanged(this, e);
        }

        /// <summary>
        /// Default plain-click path, reached when the base DataGrid handles the Select command. It
        /// focuses the record under the selected row, or -1 when the position is invalid. It
        /// rebinds if no rows exist, then rewires the client scripts of the row being left and of
        /// the newly selected row.
        /// </summary>
        protected void selectedIndexChanged(object sender, EventArgs e)
        {
            using (ITracer tr = _listElement.Application.Tracer.BeginTrace("CompassGrid", "indexChanged", this.Page.Trace))
            {
                int absoluteIndex = this.getAbsoluteIndex(this.SelectedIndex);
                using (ReadFolderSelection rfs = this.getReadFolderSelection())
                {
                    int id = -1;
                    try
                    {
                        id = rfs.GetRecId(absoluteIndex);
                    }
                    catch (ArgumentException)
                    {
                    }
                    _listElement.Focus(id);
                }
                if (Items.Count == 0)
                {
                    DataBind();
                }
                this.bindClientEvents(this.LastSelectedItem, false);
                this.bindClientEvents(this.SelectedItem, true);
            }
        }

        /// <summary>
        /// Runs after OnBubbleEvent has already set SelectedIndex, so the clicked record is
        /// focused. PreviousSelection is a clone taken before that change. If the clicked record
        /// was already selected, focus goes back to a remaining record and the clicked record is
        /// toggled off. If it was not, nothing more happens here.
        /// </summary>
        protected void controlIndexChanged(object sender, ControlClickArgs e)
        {
            if (e == null)
            {
                throw new NullReferenceException("Corrupted click argument in controlIndexChanged");
            }

            using (ReadFolderSelection rfs = this.getReadFolderSelection())
            {
                IWebRecord r = rfs.GetRecordAt(this.getAbsoluteIndex(this.SelectedIndex));
                int recid = r.RecID;

                IWebSelection previousSelection = e.PreviousSelection;
                int count = previousSelection.Count;

                bool found = false;
                for (int i = 0; i < count; i++)
                {
                    if (previousSelection.GetRecId(i) == recid)
                    {
                        found = true;
                        break;
                    }
                }

                if (found)
                {
                    // The preferred refocus target is the last active record. It is dropped when
                    // it is the clicked record or is no longer in the previous selection.
                    int last = _listElement.LastActiveRecord == null ? -1 : _listElement.LastActiveRecord.RecID;
                    if (last == recid || ((last != -1) && previousSelection.GetPosAtRecId(last) == -1))
                        last = -1;

                    // Fallbacks in order: first record of the previous selection, then the top
                    // record of the page. If neither exists, the focus is left alone.
                    if (last == -1 && previousSelection.Count != 0)
                    {
                        IWebRecord wr = null;
                        try
                        {
                            wr = previousSelection.GetRecordAt(0);
                        }
                        catch (Exception) { }

                        if (wr != null)
                            last = wr.RecID;
                    }

                    if (last == -1)
                    {
                        IWebRecord rec = null;
                        try
                        {
                            rec = rfs.GetRecordAt(this.AbsoluteFirstVisibleIndex);
                        }
                        catch (Exception) { }

                        if (rec != null)
                            last = rec.RecID;
                    }

                    if (last != -1)
                    {
                        _listElement.set_Focus(last);
                    }
                    _listElement.SelectToggle(recid);
                }
            }
            this.bindClientEvents(this.LastSelectedItem, false);
            this.bindClientEvents(this.SelectedItem, true);
        }

        /// <summary>
        /// Shift-click replaces the selection with the inclusive range between the anchor and the
        /// clicked row, in either direction. The anchor is LastActiveRecord, which the
        /// SelectedIndex setter has just set to the previously selected row, so it must not be null
        /// here. With the anchor at 3 and a click at 7, positions 3 to 7 are added, and the same
        /// five are added for the reverse case.
        /// </summary>
        protected void shiftIndexChanged(object sender, EventArgs e)
        {
            this.clearSelectedItems();

            int lastIndex = -1;
            using (ReadFolderSelection rfs = this.getReadFolderSelection())
            {
                lastIndex = rfs.GetPosAtRecId(_listElement.LastActiveRecord.RecID);
            }
            int currentIndex = this.getAbsoluteIndex(this.SelectedIndex);
            if (currentIndex > lastIndex)
            {
                for (int i = lastIndex; i <= currentIndex; i++)
                {
                    this.addSelectedItem(i);
                }
            }
            else
            {
                for (int i = lastIndex; i >= currentIndex; i--)
                {
                    this.addSelectedItem(i);
                }
            }
            this.bindClientEvents(this.LastSelectedItem, false);
            this.bindClientEvents(this.SelectedItem, true);
        }

        /// <summary>
        /// Right-click handler that requires a RenderablePage. It focuses the clicked record only
        /// if it was not in the selection before the click, rewires row scripts and queues a
        /// startup script that opens the context menu for that record, with -1 when the row has no
        /// record.
        /// </summary>
        protected void contextClicked(object sender, ContextClickArgs e)
        {
            RenderablePage rPage = (RenderablePage)Page;
            int recid = -1;
            using (ReadFolderSelection rfs = this.getReadFolderSelection())
            {
                IWebRecord r = rfs.GetRecordAt(this.getAbsoluteIndex(this.SelectedIndex));
                recid = r == null ? -1 : r.RecID;
            }

            bool wasSelected = (e.PreviousSelection.GetPosAtRecId(recid) != -1);

            if (!wasSelected)
                _listElement.Focus(recid);

            this.bindClientEvents(this.LastSelectedItem, false);
            this.bindClientEvents(this.SelectedItem, true);
            rPage.AddStartupScript("open_context", rPage.getContextMenuLoadScript(recid));
        }

        /// <summary>
        /// Attaches the row's client handlers. The last cell's first control is taken to be the
        /// LinkButton of the hidden Select column, which createGridColumns adds last. Null rows are
        /// ignored.
        /// </summary>
        protected virtual void bindClientEvents(DataGridItem item, bool selected)
        {
            if (item == null)
            {
                return;
            }

            RenderablePage rPage = (RenderablePage)Page;

            int cellsCount = item.Cells.Count;
            LinkButton postBackButton = (LinkButton)item.Cells[cellsCount - 1].Controls[0];

            // Unselected rows, and every row while another view is the last active one, get an
            // onClick postback.
            if (!_listElement.IsLastActiveView || selected == false)
            {
                // The empty postback argument is replaced with the client variable mouseAction,
                // whose value OnBubbleEvent reads on the server. For example,
                // "__doPostBack('id','')" becomes "__doPostBack('id',mouseAction)": the text
                // between the last comma and the last ')' is swapped.
                String js = this.Page.ClientScript.GetPostBackEventReference(postBackButton, string.Empty);
                int i = js.LastIndexOf(")");
                int j = js.LastIndexOf("(");
                if (j != -1 && i != -1)
                {
                    int k = js.LastIndexOf(",");
                    if (k != -1)
                    {
                        js = js.Remove(k + 1, i - k - 1);
                        js = js.Insert(k + 1, "mouseAction");
                    }
                }
                if (!String.IsNullOrEmpty(js))
                {
                    item.Attributes["onClick"] = js;
                }
            }

            // The selected row gets the page's context-menu click script for the focused record,
            // or -1 when nothing is focused.
            if (selected)
            {
                IWebSelection focus = _listElement.get_Focus(_listElement);
                int record = -1;
                if (focus.Count != 0)
                {
                    record = focus.GetRecId(0);
                }
                rPage.RegisterContextMenuClickScript(item, record);
            }
            else if (cellsCount != 0)
            {
                // Other rows post back with the argument "context" on right-click, and "return
                // false" suppresses the browser's own menu.
                String js = "quitBubble(event);"
                        + this.Page.ClientScript.GetPostBackEventReference(postBackButton, "context")
                        + ";return false;";

                item.Attributes["onContextMenu"] = js;
            }
        }

        #region DataGrid
        /// <summary>
        /// Skips pager and footer rows. The header row gets the filter context menu. For data rows,
        /// the select button gets a stable ID, the click scripts are attached and then
        /// ItemClientEvents is applied.
        /// </summary>
        protected override void itemDataBound(object sender, DataGridItemEventArgs e)
        {
            DataGridItem item = e.Item;

            ListItemType type = item.ItemType;
            if (type == ListItemType.Pager || type == ListItemType.Footer)
            {
                return;
            }
            if (type == ListItemType.Header)
            {
                RenderablePage rPage = (RenderablePage)Page;
                rPage.RegisterContextMenuClickScript(item, SpecialMenu.FilterKey);
                return;
            }

            int cellCount = item.Cells.Count;
            if (cellCount == 0)
            {
                return;
            }

            ControlCollection controlCollection = item.Cells[item.Cells.Count - 1].Controls;
            if (controlCollection != null)
            {
                if (controlCollection.Count != 0)
                {
                    if (controlCollection[0] is LinkButton)
                    {
                        // The ID is built from the row's ItemIndex, so each row's select button
                        // gets a predictable ID.
                        controlCollection[0].ID = "postbackButton_" + item.ItemIndex;
                    }
                }
            }
            if (item.ItemType == ListItemType.SelectedItem)
            {
                this.bindClientEvents(item, true);
            }
            else
            {
                this.bindClientEvents(item, false);
            }

            String key, value;
            // Applied after bindClientEvents, so an entry for the same attribute name, such as
            // onClick, replaces the script set above.
            foreach (KeyValuePair<String, String> pair in this.ItemClientEvents)
            {
                key = pair.Key;
                value = pair.Value;
                if (!String.IsNullOrEmpty(key) &&
                    !String.IsNullOrEmpty(value))
                {
                    item.Attributes[key] = value;
                }
            }
        }


        protected override void OnDataBinding(EventArgs e)
        {
            // Reading SelectedIndex first lets the getter move to the focused record's page, which
            // can trigger a nested rebind, before the page window below is computed.
            string old = this.SelectedIndex.ToString();
            using (ITracer tr = _listElement.Application.Tracer.BeginTrace("CompassGrid", "OnDataBind", this.Page.Trace))
            {
                // Tells preRenderGrid that binding already happened in this request, so it does
                // not bind again.
                _dataWasBound = true;

                // Table cached by Render on the previous request. It is reused unless a record on
                // the page fails to load.
                CachedDataTable data = this.getDataFromCache();

                DataTable dt = null;
                if (data != null)
                {
                    dt = data.DataSource as DataTable;
                }

                using (WriteFolderSelection wfs = _listElement.GetWriteFolderSelection())
                {

                    // Schema: one string column "column_i" per field, matching
                    // CompassColumn.DataField, and a final long "recid" column used by the file
                    // columns.
                    DataTable table = new DataTable("CompassTable");

                    #region Fill defaults
                    int numFields = _listElement.Fields.Count;

                    DataColumnCollection columns = table.Columns;
                    if (columns.Count == 0)
                    {
                        for (int i = 0; i < numFields; i++)
                        {
                            columns.Add(new DataColumn("column_" + i, typeof(string)));
                        }
                        columns.Add(new DataColumn("recid", typeof(long)));
                    }
                    // Now the field count plus one, so numFields - 1 is the recid column.
                    numFields = columns.Count;
                    #endregion

                    #region Paging
                    int pageSize = this.PageSize;
                    int fullsize = wfs.Count;
                    // With AllowCustomPaging set in initialize, the data source holds only the
                    // current page's rows and VirtualItemCount supplies the total used to count
                    // pages.
                    this.VirtualItemCount = fullsize;
                    int currentPage = this.CurrentPageIndex;
                    int firstVisibleRow = currentPage * pageSize;
                    if (fullsize <= 0)
                    {
                        firstVisibleRow = 0;
                        this.CurrentPageIndex = 0;
                        _pageHasChanged = true;
                    }
                    else if (firstVisibleRow >= fullsize)
                    {
                        // Clamps to the last page when the stored page lies past the end. With 30
                        // records and page size 15, page 3 starts at 45, so 30 / 15 = 2, the
                        // remainder 0 lowers it to page 1 and the rows start at 15. With 31
                        // records the page is 2 and the rows start at 30.
                        currentPage = fullsize / pageSize;
                        if (fullsize % pageSize == 0 && currentPage > 0)
                            currentPage--;
                        this.CurrentPageIndex = currentPage;
                        _pageHasChanged = true;
                        firstVisibleRow = currentPage * pageSize;
                    }
                    int lastVisibleRow = Math.Min(fullsize, firstVisibleRow + pageSize);
                    // The pager is shown only when there is more than one page, and sorting only
                    // when there is more than one record.
                    this.AllowPaging = (fullsize > PageSize);

                    this.AllowSorting = (fullsize > 1);
                    #endregion



                    // Checks each visible record. One that throws COMException is removed from the
                    // write selection and the cache is dropped, then the same position is retried,
                    // since later records move down. The page end is recomputed from the reduced
                    // count.
                    for (int i = firstVisibleRow; i < lastVisibleRow; i++)
                    {
                        try
                        {
                            wfs.GetRecordAt(i);
                        }
                        catch (COMException)
                        {
                            dt = null;
                            removeDataFromCache();
                            wfs.Remove(i);
                            lastVisibleRow = Math.Min(wfs.Count, firstVisibleRow + pageSize);
                            i--;
                        }
                    }


                    // Builds fresh rows when nothing was cached or a record failed.
                    if (dt == null)
                    {
                        dt = table;
                        for (int i = firstVisibleRow; i < lastVisibleRow; i++)
                        {
                            IWebRecord r = null;
                            // The row is added before it is filled, so a record that fails to load
                            // still produces a row: every cell reads "Not available" and recid is
                            // -1.
                            DataRow row = dt.NewRow();
                            dt.Rows.Add(row);
                            try
                            {
                                r = wfs.GetRecordAt(i);
                            }
                            catch (COMException)
                            {
                                r = null;
                            }
                            int j = -1;
                            foreach (ListElement.IField field in this._listElement.Fields)
                            {
                                string fieldText = this.getCellText(field, r);
                                // j starts at -1, so the first field fills cell 0.
                                row[++j] = fieldText;
                            }
                            if (r != null)
                            {
                                row[numFields - 1] = r.RecID;
                            }
                            else
                            {
                                row[numFields - 1] = -1;
                            }
                        }
                        if (fullsize == 0)
                        {
                            this.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        // On the cached path, the paging flags and total stored with the table
                        // replace the values computed above.
                        this.AllowPaging = data.AllowPaging;
                        this.AllowSorting = data.AllowSorting;
                        this.VirtualItemCount = data.VirtualItemCount;
                    }
                }
                this.DataSource = dt;

                if (this.ItemClientEvents.ContainsKey("onKeyUp"))
                {
                    this.ItemClientEvents["onKeyUp"] += "releaseKey();";
                }
                else
                {
                    this.ItemClientEvents["onKeyUp"] = "releaseKey();";
                }

                try
                {
                    // If base binding throws NullReferenceException, it is retried once with
                    // EventArgs.Empty. A second exception propagates.
                    base.OnDataBinding(e);
                }
                catch (System.NullReferenceException)
                {
                    base.OnDataBinding(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Cell text for one field of one record. Number, pattern and string fields substitute the
        /// field's value template against the record. Date fields substitute the template to get an
        /// attribute name and format that attribute's raw value. Other field types yield an empty
        /// string.
        /// </summary>
        protected string getCellText(ListElement.IField field, IWebRecord record)
        {
            if (record == null)
            {
                return "Not available";
            }

            WebUser user = this._listElement.User;

            switch (field.FieldType)
            {
                case Application.ListElement.Field.AttributeType.FIELDTYPE_NUMBER:
                case Application.ListElement.Field.AttributeType.FIELDTYPE_PATTERN:
                case Application.ListElement.Field.AttributeType.FIELDTYPE_STRING:
                    {
                        return GlobalFunctions.substitute(field.getFieldValue(_listElement.Folder),
                                                            record,
                                                            _listElement.ParentFolder,
                                                            user);
                    }
                case Application.ListElement.Field.AttributeType.FIELDTYPE_DATE:
                    {
                        object val = null;
                        try
                        {
                            string dbname = GlobalFunctions.substitute(field.getFieldValue(_listElement.Folder),
                                                                        record,
                                                                        _listElement.ParentFolder,
                                                                        user);
                            // A COMException from reading the value leaves val null, so the cell
                            // is empty.
                            try
                            {
                                val = record.GetValue(dbname);
                            }
                            catch (COMException)
                            {
                            }
                        }
                        catch (COMException ex)
                        {
                            // From the substitution, a COMException is swallowed only for this one
                            // error code, and any other code is rethrown.
                            if (ex.ErrorCode != -2147467259)
                            {
                                throw;
                            }
                        }

                        if (val != null)
                        {
                            if (val is DateTime)
                            {
                                DateTime d = (DateTime)val;
                                // A value at exactly midnight shows only the short date pattern
                                // ("d") in the user's culture. Any other time uses the culture's
                                // general date and time format.
                                if (d.TimeOfDay == TimeSpan.Zero)
                                {
                                    return d.ToString("d", user.Culture);
                                }
                                else
                                {
                                    return d.ToString(user.Culture);
                                }
                            }
                            else
                            {
                                return Convert.ToString(val);
                            }
                        }
                        else
                        {
                            return String.Empty;
                        }
                    }
            }
            return String.Empty;
        }
        #region Properties

        /// <summary>
        /// The getters read the list configuration and the setters write to the base, so a value
        /// that is set is not what the getter returns.
        /// </summary>
        public override Color ForeColor
        {
            get { return this._listElement.Configuration.TextColor; }
            set { base.ForeColor = value; }
        }

        public override Color BorderColor
        {
            get { return this._listElement.Configuration.GridColor; }
            set { base.BorderColor = value; }
        }

        public override GridLines GridLines
        {
            get { return this._listElement.Configuration.GridLines; }
            set { base.GridLines = value; }
        }
        #endregion
        #endregion

        /// <summary>
        /// Handles the hidden Select column's command. A "SELECT" command with a string argument
        /// marks this view active and dispatches on the postback argument. Each special case sets
        /// SelectedIndex, which moves the focus and records the anchor, raises its handler and
        /// returns true so the base never sees the command. Other arguments and other commands go
        /// to the base DataGrid, which for Select raises SelectedIndexChanged.
        /// </summary>
        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            using (ITracer tr = _listElement.Application.Tracer.BeginTrace("CompassGrid", "OnBubbleEvent", this.Page.Trace))
            {
                DataGridCommandEventArgs e = args as DataGridCommandEventArgs;
                if (e != null)
                {

                    if (String.Compare(e.CommandName, "SELECT", true) == 0 && e.CommandArgument is string)
                    {
                        _listElement.IsLastActiveView = true;

                        switch (this.Page.Request.Params[this.PostEventArgumentID])
                        {
                            case "shiftclick":
                                {
                                    this.SelectedIndex = e.Item.ItemIndex;
                                    this.OnShiftIndexChanged(EventArgs.Empty);
                                    return true;
                                }
                            case "controlclick":
                                {
                                    // The selection is cloned before SelectedIndex changes, so the
                                    // handler can compare against the state before the click.
                                    ControlClickArgs controlClickArgs = new ControlClickArgs(this._listElement.get_Selected(_listElement).Clone());
                                    this.SelectedIndex = e.Item.ItemIndex;
                                    this.OnControlIndexChanged(controlClickArgs);
                                    return true;
                                }
                            case "context":
                                {
                                    ContextClickArgs contextClickArgs = new ContextClickArgs(this._listElement.get_Selected(_listElement).Clone());
                                    this.SelectedIndex = e.Item.ItemIndex;
                                    this.OnContextIndexChanged(contextClickArgs);
                                    return true;
                                }
                            default:
                                {
                                    return doOrdinaryBubbleEvent(source, args);
                                }
                        }
                    }
                    return doOrdinaryBubbleEvent(source, args);
                }
                return doOrdinaryBubbleEvent(source, args);
            }
        }

        private bool doOrdinaryBubbleEvent(object source, EventArgs args)
        {
            return base.OnBubbleEvent(source, args);
        }

        /// <summary>
        /// Rebuilds all columns from the list fields. The width assignments leave the grid at 0
        /// pixels, so column widths come from the item styles.
        /// </summary>
        private void createGridColumns()
        {
            this.Columns.Clear();
            this.Width = Unit.Pixel(0);
            int allWidths = (int)this.Width.Value;

            int index = 0;
            foreach (ListElement.Field field in _listElement.Fields)
            {
                // A field whose value names a document request and number ("DownloadDOC1",
                // "ViewDOC1", "UploadDOC1") shows that request's icon for the record's document.
                System.Text.RegularExpressions.Match doc = System.Text.RegularExpressions.Regex.Match(field.FieldValue, @"^#?(Download|View|Upload)DOC(\d+)$");
                if (doc.Success)
                {
                    // For example, "#ViewDOC2" parses the enum name "DOC_VIEW" with file number 2.
                    // index still advances, so "column_i" stays aligned with the field order that
                    // OnDataBinding fills.
                    this.Columns.Add(createFileColumn(field, (int)Enum.Parse(typeof(DOCREQUEST), "DOC_" + doc.Groups[1].Value.ToUpper()), int.Parse(doc.Groups[2].Value)));
                    index++;
                    continue;
                }
                CompassColumn column = new CompassColumn(field, this._listElement);
                this.Columns.Add(column);
                String StrIndex = index.ToString();
                column.DataField = "column_" + StrIndex;
                // The sort expression is the field's position, which sortGrid converts back into
                // an index into _listElement.Fields.
                column.SortExpression = StrIndex;
                index++;
            }

            this.Width = Unit.Pixel(allWidths);

            // The hidden Select column must be last: bindClientEvents and itemDataBound read the
            // LinkButton from the row's final cell. A ButtonColumn renders a LinkButton by
            // default.
            ButtonColumn selectColumn = new ButtonColumn();
            selectColumn.CommandName = "Select";
            selectColumn.Visible = false;

            this.Columns.Add(selectColumn);
            // Hooked here, so pager rows get the page-jump controls only on a grid whose columns
            // were built by this method.
            this.ItemCreated += new DataGridItemEventHandler(createdItem);
        }

        /// <summary>
        /// The icon of one document request per row, linked to the page that serves it in a new
        /// window: the download page (inline for view), or the upload page, opened by script so that
        /// it has the list as the opener it reloads when it closes.
        /// </summary>
        private DataGridColumn createFileColumn(ListElement.Field field, int docRequest, int fileNumber)
        {
            CompassFileColumn column = new CompassFileColumn(_listElement.Folder, fileNumber, docRequest);
            column.HeaderText = field.Caption;
            column.ItemStyle.Width = Unit.Pixel(field.Width);
            // Both the link text and the URL come from the record id, and CompassFileColumn
            // receives the folder, file number and request kind.
            column.DataTextField = column.DataNavigateUrlField = "recid";
            column.DataTextFormatString = "<img src=\"{0}\" border=\"0\"/>";
            // For example, recid 12 and file 1 give "&recid=12&dnr=1". Uploads open
            // uploadfile.aspx in a sized window through script. Downloads and views go to
            // download.aspx with the URL-encoded folder name, and views add "&view=1".
            string query = "&recid={0}&dnr=" + fileNumber;
            if (docRequest == (int)DOCREQUEST.DOC_UPLOAD)
                column.DataNavigateUrlFormatString = "javascript:void(window.open('uploadfile.aspx?stid=" + _listElement.StructureId + query + "','_blank','width=500,height=300'))";
            else
            {
                column.DataNavigateUrlFormatString = "download.aspx?folder=" + HttpUtility.UrlEncode(_listElement.Folder.Name) + (docRequest == (int)DOCREQUEST.DOC_VIEW ? "&view=1" : "") + query;
                column.Target = "_blank";
            }
            return column;
        }

        /// <summary>
        /// Adds a page-number text box and a go button to each pager row. Both the box's
        /// TextChanged and the button's Click lead to processPagingText. The pager sits at top and
        /// bottom, and each pager item is its own naming container, so the same IDs repeat per
        /// item.
        /// </summary>
        private void createdItem(Object sender, DataGridItemEventArgs e)
        {
            DataGridItem item = e.Item;
            if (item.ItemType == ListItemType.Pager)
            {
                ControlCollection collection = item.Cells[0].Controls;
                Button goPage = new Button();
                goPage.ID = "gotoPageButton";
                goPage.Text = GlobalFunctions.getText("#TxGUIW402", _listElement.Folder, false);
                goPage.Click += new EventHandler(this.pagingButtonClicked);
                goPage.Height = Unit.Percentage(100);
                goPage.Font.Size = FontUnit.Smaller;

                TextBox pageIndex = new TextBox();
                pageIndex.ID = "gotoPageTextBox";
                pageIndex.Style.Add("margin-left", "10pt");
                pageIndex.EnableViewState = true;
                pageIndex.Height = Unit.Percentage(100);
                pageIndex.Font.Size = FontUnit.Smaller;
                pageIndex.Rows = 4;
                pageIndex.TextChanged += new EventHandler(this.pagingTextChanged);


                // The text box is added directly before the button. pagingButtonClicked finds it
                // by that position, and moveToPagingCell keeps the order.
                collection.Add(pageIndex);
                collection.Add(goPage);
            }
        }

        private void pagingTextChanged(object sender, EventArgs e)
        {
            TextBox text = (TextBox)sender;
            processPagingText(text);
        }

        private void pagingButtonClicked(Object sender, EventArgs e)
        {
            Button b = (Button)sender;
            // The text box is taken to be the control just before the button in the same parent.
            TextBox text = (TextBox)b.Parent.Controls[b.Parent.Controls.IndexOf(b) - 1];
            processPagingText(text);
        }

        private void processPagingText(TextBox input)
        {
            try
            {
                // The user enters a 1-based page, so "3" becomes index 2. Text that is not a
                // number is logged and ignored. Pages past the end are clamped during binding, and
                // "0" gives -1, which the CurrentPageIndex setter stores but shows as page 0.
                this.pageChanged(input, new DataGridPageChangedEventArgs(input, Convert.ToInt32(input.Text) - 1));
            }
            catch (Exception x)
            {
                GlobalFunctions.logError(
                  HttpContext.Current,
                  "Invalid page index entered",
                  x);
            }

        }

        /// <summary>
        /// After the base bind, an empty grid resets the stored page to -1, marks the page as
        /// changed, sends -1 to the SelectedIndex setter and clears the whole selection.
        /// </summary>
        public override void DataBind()
        {
            using (ITracer tr = _listElement.Application.Tracer.BeginTrace("CompassGrid", "DataBind", this.Page.Trace))
            {
                base.DataBind();

                //Make sure there is no negative paging.
                if (this.Items.Count == 0)
                {
                    this.CurrentPageIndex = -1;
                    _pageHasChanged = true;
                    this.SelectedIndex = -1;

                    this.clearSelectedItems();
                }
            }
        }

        /** @description - Overwrite of the SelectedItemStyle - If the page is a render page then
         * copy the selections from the widget and add a dashed border (depending on the color).
         * 
         *  @return - The new element style.
         */
        public override TableItemStyle SelectedItemStyle
        {
            // Every read changes the base style: it copies the ContentPage's selected style, if
            // any, then sets a dashed border in the inverted background colour.
            // PrepareControlHierarchy reads it before base styling for that effect.
            get
            {
                TableItemStyle retVal = base.SelectedItemStyle;
                
                if (this.Page as ContentPage != null)
                {
                    //Copy the style from the widget
                    retVal.CopyFrom(((ContentPage)this.Page).SelectedItemStyle);
                }
                retVal.BorderColor = Utils.invertColor(retVal.BackColor);
                retVal.BorderStyle = System.Web.UI.WebControls.BorderStyle.Dashed;
                return retVal;
            }
        }

        private TableItemStyle markedItemStyle = null;

        /// <summary>
        /// One cached style object, refreshed from the page's marked style on every read, or from
        /// the base selected style when the page is not a ContentPage.
        /// </summary>
        public virtual TableItemStyle MarkedItemStyle
        {
            get
            {
                ContentPage cp = this.Page as ContentPage;
                if (markedItemStyle == null)
                    markedItemStyle = new TableItemStyle();
                if (cp == null)
                    markedItemStyle.CopyFrom(base.SelectedItemStyle);
                else
                    markedItemStyle.CopyFrom(cp.MarkedItemStyle);
                return markedItemStyle;
            }

        }

        /// <summary>
        /// Styles selected records that are not focused after base styling has run. Every other
        /// row's style is reset, the last-selected row's cells are restored to ItemStyle, the
        /// selected style is reapplied if that row is also focused, and the remaining selected rows
        /// on the page get MarkedItemStyle.
        /// </summary>
        private void markItems()
        {
            using (ITracer tr = _listElement.Application.Tracer.BeginTrace("CompassGrid", "markItems"))
            {
                using (ReadFolderSelection rfs = this.getReadFolderSelection())
                {
                    IWebSelection selection = _listElement.get_Selected(_listElement);
                    if (rfs == null || rfs.Count == 0 || this.Items.Count == 0)
                        return;

                    int index = 0;
                    int count = selection.Count;
                    List<int> selectedIndices = new List<int>(count);

                    for (int i = 0; i < count; i++)
                    {
                        int recId = selection.GetRecId(i);
                        int position = rfs.GetPosAtRecId(recId);
                        // Records off this page map to -1 and are filtered out by the range check
                        // below.
                        index = this.getRelativeIndex(position);
                        selectedIndices.Add(index);
                    }

                    // Only the focused row is removed, and only its first occurrence. For example,
                    // with paging 15 on page 1, selected positions 16, 18 and 40 give rows 1, 3
                    // and -1. With row 3 focused, only row 1 is marked.
                    selectedIndices.Remove(this.SelectedIndex);

                    //Strip selection styles
                    DataGridItem selected = this.SelectedItem;
                    foreach (DataGridItem item in this.Items)
                    {
                        if (item != selected)
                            item.ControlStyle.Reset();
                    }

                    if (this.LastSelectedItem != null)
                    {
                        foreach (TableCell cell in this.LastSelectedItem.Cells)
                        {
                            cell.ControlStyle.CopyFrom(this.ItemStyle);
                        }


                        if (this.LastSelectedIndex == this.SelectedIndex && this.SelectedItem != null)
                        {
                            this.SelectedItem.ControlStyle.CopyFrom(this.SelectedItemStyle);
                        }
                    }

                    foreach (int  i in selectedIndices)
                    {
                        if (i >= 0 && i < this.Items.Count)
                        {
                            DataGridItem item = this.Items[i];
                            item.ControlStyle.Reset();
                            item.ControlStyle.CopyFrom(this.MarkedItemStyle);
                        }
                    }

                    // The focused row's style is copied onto its cells, so cell-level styles set
                    // above do not hide it.
                    if (selected != null)
                    {
                        foreach (TableCell cell in selected.Cells)
                        {
                            cell.ControlStyle.CopyFrom(selected.ControlStyle);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads SelectedIndex before any bind so the focus can still move the page. It binds only
        /// if nothing bound in this request. On a RenderablePage it registers the active-filter
        /// header colours and a script that scrolls to the selected row.
        /// </summary>
        private void preRenderGrid(object sender, EventArgs e)
        {
            using (ITracer tr = _listElement.Application.Tracer.BeginTrace("CompassGrid", "preRenderGrid",this.Page.Trace))
            {
                int index = this.SelectedIndex;
                if (!_dataWasBound)
                {
                    DataBind();
                }

                RenderablePage rPage = this.Page as RenderablePage;

                if (rPage == null)
                    return;

                if (this.IsFiltered)
                {
                    string style = String.Empty;
                    if (!_listElement.Configuration.ActiveFilterHeaderTextColor.IsEmpty)
                    {
                        String clr = ColorTranslator.ToHtml(_listElement.Configuration.ActiveFilterHeaderTextColor);
                        // Header links and header cells are recoloured through page stylesheet
                        // rules, covering every link state.
                        rPage.RegisterStyleSheet(String.Format(".header a{{color:{0};}}", clr));
                        rPage.RegisterStyleSheet(String.Format(".header a:active{{color:{0};}}", clr));
                        rPage.RegisterStyleSheet(String.Format(".header a:hover{{color:{0};}}", clr));
                        rPage.RegisterStyleSheet(String.Format(".header a:link{{color:{0};}}", clr));
                        rPage.RegisterStyleSheet(String.Format(".header a:visited{{color:{0};}}", clr));
                        style += String.Format("color:{0}; ", clr);
                    }
                    if (!_listElement.Configuration.ActiveFilterHeaderColor.IsEmpty)
                    {
                        style += String.Format("background-color:{0}; ", ColorTranslator.ToHtml(_listElement.Configuration.ActiveFilterHeaderColor));
                    }
                    if (!String.IsNullOrEmpty(style))
                    {
                        rPage.RegisterStyleSheet(String.Format(".header td{{{0}}}", style));
                    }
                }

                if (index < 0 || index >= this.Items.Count)
                {
                    return;
                }
                DataGridItem d = null;
                if ((d = this.Items[index]) != null)
                {
                    // Gives the row an ID derived from its UniqueID, so it renders with an id that
                    // the scroll script can find by ClientID.
                    d.ID = Utils.extractIDoffUniqueID(d.UniqueID);

                    rPage.AddStartupScript(
                            "scrollToSelected",
                            "scrollToSelected('" + d.ClientID + "');");
                }
            }
        }

        /// <summary>
        /// Called from Render. It saves the bound table and its paging flags on the list element,
        /// so the next request's OnDataBinding can reuse them. pageChanged and failed record loads
        /// drop this cache.
        /// </summary>
        private void addDataToCache()
        {
            if (this.DataSource != null)
            {
                if (_listElement != null)
                {
                    _listElement.CustomData = new CachedDataTable(
                        this.DataSource,
                        this.AllowSorting,
                        this.AllowPaging,
                        this.VirtualItemCount);
                }
            }
        }

        /// <summary>
        /// Read-only holder for one bound data source and the paging and sorting settings that were
        /// in effect when it was cached.
        /// </summary>
        private sealed class CachedDataTable
        {
            public int VirtualItemCount
            {
                get { return _virtualItemCount; }
            }
            public bool AllowPaging
            {
                get { return _allowPaging; }
            }
            public bool AllowSorting
            {
                get { return _allowSorting; }
            }
            public object DataSource
            {
                get { return _dataSource; }
            }

            public CachedDataTable(object dataSource, bool allowSorting, bool allowPaging, int virtualItemCount)
            {
                _allowPaging = allowPaging;
                _dataSource = dataSource;
                _allowSorting = allowSorting;
                _virtualItemCount = virtualItemCount;
            }

            int _virtualItemCount;
            bool _allowPaging;
            bool _allowSorting;
            object _dataSource;
        }

        private CachedDataTable getDataFromCache()
        {
            if (_listElement == null)
            {
                return null;
            }
            // CustomData is expected to hold either null or a CachedDataTable.
            return (CachedDataTable)_listElement.CustomData;
        }

        private void removeDataFromCache()
        {
            if (_listElement != null)
            {
               _listElement.CustomData = null;
            }
        }
        #endregion
        #region Rendering

        /// <summary>
        /// Builds a client script. ASP.NET AJAX calls the global pageLoad, which finds the
        /// collapsible extender and, after each expand or collapse, writes a "true" or "false"
        /// cookie named from the structure string plus "collapsed". For example, structure "S"
        /// gives the cookie "Scollapsed", which Render reads on the next request.
        /// </summary>
        private String RegisterString(string structure)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<script type=\"text/javascript\" language=\"javascript\">");
            sb.AppendLine("var objExtender;");
            sb.AppendLine("function pageLoad(){");
            sb.Append("objExtender = $find(\"");
            sb.Append(_collapsiblePanel.ClientID);
            sb.AppendLine("\");");
            sb.AppendLine("objExtender.add_expandComplete(getCollapsibleState);");
            sb.AppendLine("objExtender.add_collapseComplete(getCollapsibleState);");
            sb.AppendLine("}");
            sb.AppendLine("function getCollapsibleState(){");
            sb.AppendLine("if(objExtender.get_Collapsed()){");
            sb.AppendLine("SetCookie(\"" + structure + "collapsed\", \"true\");}");
            sb.AppendLine("else{");
            sb.AppendLine("SetCookie(\"" + structure + "collapsed\", \"false\");}}");
            sb.AppendLine("</script>");
            return sb.ToString();
        }

        /// <summary>
        /// Restores the collapsed state from the cookie, caches the data and applies row styling,
        /// then writes the table itself instead of calling the base render. A hidden first row
        /// fixes each column's width, including the hidden Select column, and the rows of the
        /// DataGrid's inner table follow.
        /// </summary>
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            String getCookieCollapsibleState = String.Empty;
            String myWebStruc = ((RenderablePage)this.Page).ViewElement.getWebStructureString(((RenderablePage)this.Page).ViewElement.ParentRecord);
            if (this.Page.Request.Cookies[myWebStruc + "collapsed"] != null)
            {
                getCookieCollapsibleState = this.Page.Request.Cookies[myWebStruc + "collapsed"].Value;
            }
            if (!String.IsNullOrEmpty(getCookieCollapsibleState))
            {
                // Convert.ToBoolean accepts only "true" or "false", ignoring case.
                _collapsiblePanel.Collapsed = Convert.ToBoolean(getCookieCollapsibleState);
            }

            this.addDataToCache();
            this.PrepareControlHierarchy();

            this.AddAttributesToRender(writer);
            writer.RenderBeginTag(HtmlTextWriterTag.Table);

            writer.Write("<tr style=\"visibility:hidden; border:none; display:none;\">" + writer.NewLine);
            // Controls which columns are shown because the piece of
            // code has to be placed inside the <TABLE> tags.
            for (int i = 0; i < this.Columns.Count; i++)
            {
                writer.Write("<td width=\"{0}\" style=\"border:none;\"/>", this.Columns[i].ItemStyle.Width.ToString());
                writer.Write(writer.NewLine);
            }
            writer.Write("</tr>" + writer.NewLine);
            

            // Controls[0] is the DataGrid's inner table, and its rows are rendered one by one
            // inside the table tag written above.
            ControlCollection childControls = Controls[0].Controls;
            for (int i = 0; i < childControls.Count; i++)
            {
                childControls[i].RenderControl(writer);
            }
            writer.RenderEndTag();
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "list_load", RegisterString(myWebStruc));
            // When collapsed, a startup script also sets the criteria panel's height to 0.
            if (criteriaPanel != null && _collapsiblePanel.Collapsed)
            {
                string changeCriteriaSize = "document.getElementById('" + criteriaPanel.ClientID + "').style.height = 0;";
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "List_load", changeCriteriaSize, true);
            }
        }

        /// <summary>
        /// Builds a one-row bar. The left cell holds the expand button and the "title, page x of y"
        /// label. The right cell is the pager cell that moveToPagingCell has already filled with
        /// the page links.
        /// </summary>
        private void fillSearchBar(ControlCollection controls, TableCell pageCell)
        {
            Table searchBarTable = new Table();
            searchBarTable.CssClass = "searchBarTable";
            TableRow pagingRow = new TableRow();

            TableCell expandCell = new TableCell();
            expandCell.CssClass = "leftSearching";

            ImageButton imgButton = new ImageButton();
            imgButton.ImageUrl = Utils.getWebImageUrl("ExpandArrow_16.png", this.Page);
            imgButton.ID = "expandButton";
            imgButton.AlternateText = _listElement.Folder.Substitute("#TxGUIW406");
            // Kept so embedSearchBar can point the extender's image and toggle controls at this
            // button.
            _expandControl = imgButton;
            expandCell.Controls.Add(imgButton);


            Label searchDescriptionLabel = new Label();
            searchDescriptionLabel.CssClass = "description";
            fillDescriptionLabels(searchDescriptionLabel); //fill in the text
            expandCell.Controls.Add(searchDescriptionLabel);

            pagingRow.Cells.Add(expandCell);
            pageCell.CssClass = "rightSearching";


            pagingRow.Cells.Add(pageCell);
            searchBarTable.Rows.Add(pagingRow);
            controls.Add(searchBarTable);
        }

        /// <summary>
        /// Empties every column's criteria text, turns all filters off, rebinds and rebuilds the
        /// filter UI. The panel is left expanded.
        /// </summary>
        private void clearButton_Click(Object sender, EventArgs e)
        {
            foreach (DataGridColumn dgc in Columns)
            {
                if (dgc is CompassColumn)
                {
                    CompassColumn cc = (CompassColumn)dgc;
                    cc.CriteriaText = string.Empty;
                }
            }

            this._listElement.DisableAllFilters(this.Page as RenderablePage);

            DataBind();
            ApplyFilterUI();

            this._collapsiblePanel.Collapsed = false;
        }

        /// <summary>
        /// Sets each column's match mode from the dropdown, enables the filters, rebinds and
        /// rebuilds the UI, then resets the mode to empty. The per-column "true" or "false" string
        /// is therefore set only while the filters are applied.
        /// </summary>
        private void searchButton_Click(Object sender, EventArgs e)
        {
            foreach (DataGridColumn dgc in Columns)
            {
                if (dgc is CompassColumn)
                {
                    CompassColumn cc = (CompassColumn)dgc;
                    if (_criteriaDropDown.SelectedValue == "starts")
                    {
                        cc.IsStartsWith = "true";
                    }
                    else
                    {
                        cc.IsStartsWith = "false";
                    }
                }
            }

            this._listElement.EnableAllFilters(this.Page as RenderablePage);

            DataBind();
            ApplyFilterUI();

            this._collapsiblePanel.Collapsed = false;

            foreach (DataGridColumn dgc in Columns)
            {
                if (dgc is CompassColumn)
                {
                    CompassColumn cc = (CompassColumn)dgc;
                    cc.IsStartsWith = String.Empty;
                }
            }
        }
        /// <summary>
        /// Builds the criteria table. The first row has one cell spanning every column except the
        /// hidden Select column, holding the search and clear buttons and the match-mode dropdown.
        /// The second row has one cell per visible column with that column's criteria control.
        /// </summary>
        private void fillCriteria(ControlCollection controls)
        {
            Table criteriaTable = new Table();
            criteriaTable.CssClass = "criteriaTable";
            TableRow firstRow = new TableRow();

            TableCell c = new TableCell();
            c.ColumnSpan = Columns.Count - 1;
            firstRow.Cells.Add(c);

            Table leftControlsTable = new Table();
            leftControlsTable.Width = Unit.Percentage(100);
            c.Controls.Add(leftControlsTable);
            TableRow tr1 = new TableRow();
            leftControlsTable.Rows.Add(tr1);

            TableCell leftControlCell = new TableCell();
            leftControlCell.CssClass = "leftSearching";
            
            #region Fill search buttons
            Button searchButton = new Button();
            searchButton.ID = "searchBtn";
            searchButton.Text = _listElement.Folder.Substitute("#TxGUIW403");
            searchButton.Click += new EventHandler(searchButton_Click);

            Button clearButton = new Button();
            clearButton.ID = "clearBtn";
            clearButton.Text = _listElement.Folder.Substitute("#TxGUIW404");
            clearButton.Click += new EventHandler(clearButton_Click);

            Panel searchButtons = new Panel();
            searchButtons.ID = "searchButtonsPanel";
            if (searchButtons.Controls.Count == 0)
            {
                searchButtons.Controls.Add(searchButton);
                searchButtons.Controls.Add(clearButton);
            }
            leftControlCell.Controls.Add(searchButtons);
            #endregion
            tr1.Cells.Add(leftControlCell);

            #region Fill Ignore Case List Box
            TableCell rightControlCell = new TableCell();
            rightControlCell.CssClass = "rightSearching";
            if (_criteriaDropDown.Items.Count == 0)
            {
                _criteriaDropDown.Items.Add(new ListItem(_listElement.Folder.Substitute("#TxSRCH018"), "contains"));
                _criteriaDropDown.Items.Add(new ListItem(_listElement.Folder.Substitute("#TxSRCH020"), "starts"));
            }

            // On the first request only, the dropdown starts from the default match mode, unless a
            // column carries the opposite flag. That flag then wins and is cleared. For example,
            // with starts-with as the default, a column holding "false" selects "contains".
            if (!this.Page.IsPostBack)
            {
                if (_isDefaultStartsWith)
                {
                    this._criteriaDropDown.SelectedIndex = 1;

                    foreach (DataGridColumn dgc in this.Columns)
                    {
                        CompassColumn cc = dgc as CompassColumn;
                        if (cc != null)
                        {
                            if (cc.IsStartsWith == "false")
                            {
                                this._criteriaDropDown.SelectedIndex = 0;
                                cc.IsStartsWith = String.Empty;  
                                break;                                                             
                            }                           
                        }
                    }
                }
                else
                {
                    foreach (DataGridColumn dgc in this.Columns)
                    {
                        CompassColumn cc = dgc as CompassColumn;
                        if (cc != null)
                        {
                            if (cc.IsStartsWith == "true")
                            {
                                this._criteriaDropDown.SelectedIndex = 1;
                                cc.IsStartsWith = String.Empty;  
                                break;                                                             
                            }                           
                        }
                    }
                }
            }

            Label label = new Label();
            label.Text = _listElement.Folder.Substitute("#TxGUIW405");
            rightControlCell.Controls.Add(label);

            rightControlCell.Controls.Add(this._criteriaDropDown);
            #endregion
            tr1.Cells.Add(rightControlCell);

            criteriaTable.Rows.Add(firstRow);
            firstRow = new TableRow();
            firstRow.CssClass = "criteria";
            foreach (DataGridColumn col in Columns)
            {
                CompassColumn cc = col as CompassColumn;
                TableCell headcell = new TableCell();
                headcell.Width = col.ItemStyle.Width;

                // Invisible columns, such as the hidden Select column, get no criteria cell.
                if (col.Visible)
                {
                    if (cc != null)
                    {
                        headcell.Controls.Add(cc.CriteriaControl);

                        // A criteria width of 0 means none. A wider criteria control widens both
                        // the column and its criteria cell in pixels.
                        if (cc.CriteriaWidth != 0)
                            if (cc.CriteriaWidth >= col.ItemStyle.Width.Value)
                            {
                                col.ItemStyle.Width = new Unit(cc.CriteriaWidth);
                                headcell.Width = new Unit(cc.CriteriaWidth);
                            }

                        cc.IsDefaultStartsWith = _isDefaultStartsWith;

                    }
                    firstRow.Cells.Add(headcell);
                }
            }

            criteriaTable.Rows.Add(firstRow);
            controls.Add(criteriaTable);
        }

        /// <summary>
        /// Moves every control from the collection into pageCell. It always takes controls[0],
        /// since adding a control to another collection removes it from its old one. Each moved
        /// control's ID is reset to the third '$' segment of its UniqueID, so "a$b$c" becomes "c".
        /// This assumes pageCell starts empty, so Controls[i] is the control just moved. Labels get
        /// the "pageNumber" class and link buttons get "pageNumberLink".
        /// </summary>
        private void moveToPagingCell(ControlCollection controls, TableCell pageCell)
        {
            int childrenCount = controls.Count;
            for (int i = 0; i < childrenCount; i++)
            {
                string uid = controls[0].UniqueID;
                string shortuid = uid.Split('$')[2];

                pageCell.Controls.Add(controls[0]);
                pageCell.Controls[i].ID = shortuid;
                WebControl wc = pageCell.Controls[i] as WebControl;
                if (wc != null)
                {
                    if (wc is Label)
                    {
                        wc.CssClass = "pageNumber";
                    }
                    else if (wc is LinkButton)
                    {
                        wc.CssClass = "pageNumberLink";
                    }
                }


            }
        }

        /// <summary>
        /// The order matters: the pager controls move into the new cell first, then the search bar
        /// creates the expand button and the criteria panel is filled. Only then is the extender
        /// configured against both, and the extender, panels and script are added to the pager
        /// cell.
        /// </summary>
        private void embedSearchBar(ControlCollection childControls)
        {
            TableCell pagingCell = new TableCell();
            moveToPagingCell(childControls, pagingCell);

            Panel searchingPanel = new Panel();
            searchingPanel.ID = "searchingPanel";

            criteriaPanel = new Panel();
            criteriaPanel.ID = "criteriaPanel";

            HtmlGenericControl scriptGenericControl = new HtmlGenericControl();

            fillSearchBar(searchingPanel.Controls, pagingCell);
            fillCriteria(criteriaPanel.Controls);


            _collapsiblePanel = new AjaxControlToolkit.CollapsiblePanelExtender();
            _collapsiblePanel.TargetControlID = criteriaPanel.ID;
            _collapsiblePanel.SuppressPostBack = true;

            _collapsiblePanel.Collapsed = true;
            _collapsiblePanel.AutoExpand = false;
            // When collapsed, the panel shrinks to a 1-pixel height instead of disappearing.
            _collapsiblePanel.CollapsedSize = 1;
            _collapsiblePanel.ImageControlID = this._expandControl.ClientID;
            _collapsiblePanel.CollapsedImage = Utils.getWebImageUrl("ExpandArrow_16.png", this.Page);
            _collapsiblePanel.ExpandedImage = Utils.getWebImageUrl("CollapseArrow_16.png", this.Page);
            _collapsiblePanel.ExpandControlID = this._expandControl.ClientID;
            _collapsiblePanel.CollapseControlID = this._expandControl.ClientID;

            childControls.Add(_collapsiblePanel);

            childControls.Add(searchingPanel);
            childControls.Add(criteriaPanel);


            // DropDownListOnChange focuses the search button and then scrolls to the top, keeping
            // the saved horizontal scroll position.
            string textBoxJavascript = string.Empty;
            if (criteriaPanel.FindControl("searchBtn") != null)
            {
                textBoxJavascript = "var scrollLeft = document.documentElement.scrollLeft;"  //save curremt window's horisontal position
                    + "document.getElementById('" + criteriaPanel.FindControl("searchBtn").ClientID + "').focus();"
                    +"scrollTo(scrollLeft, 0);"; //restore horisontal position (actually vertical scrolling prevents!)
            }

            // Blocks text selection in the page except inside INPUT elements. It relies on
            // window.event, so it works only in browsers that expose that object.
            string turnedOffSelectionJavascript = "document.onselectstart = function() {"
                + "srcEle = window.event.srcElement;"
                + "  if (srcEle != null && srcEle.tagName != 'INPUT') window.event.returnValue = false; }";

            scriptGenericControl.InnerHtml = "<script>"
                + "function DropDownListOnChange() { " + textBoxJavascript + "}"
                + turnedOffSelectionJavascript
                + "</script>";

            childControls.Add(scriptGenericControl);
        }

        /// <summary>
        /// The last row of the inner table is the bottom pager. Its controls move into the right
        /// cell of a new two-cell table, which is then put back in that row. The left cell stays
        /// empty.
        /// </summary>
        private void formatPagingFooter(Table table)
        {
            Table pagingTable = new Table();
            pagingTable.CssClass = "pagingTable";
            TableRow pagingRow = new TableRow();

            TableCell leftPage = new TableCell();
            leftPage.CssClass = "leftPaging";
            pagingRow.Cells.Add(leftPage);

            TableCell rightCell = new TableCell();
            moveToPagingCell(table.Rows[table.Rows.Count - 1].Cells[0].Controls, rightCell);
            rightCell.CssClass = "rightPaging";
            pagingRow.Cells.Add(rightCell);
            pagingTable.Rows.Add(pagingRow);
            table.Rows[table.Rows.Count - 1].Cells[0].Controls.Add(pagingTable);
        }

        private void fillDescriptionLabels(Label label)
        {
            String desc = String.Empty;
            if (_listElement.Folder != null)
            {
                desc += _listElement.Folder.Title;
            }
            // The format receives the folder title, the 1-based current page and the page count.
            // For example, page index 1 of 3 passes "2" and "3".
            label.Text =
            string.Format(GlobalFunctions.getText("#TxGUIW401", _listElement.Folder, false), desc, (CurrentPageIndex + 1).ToString(), PageCount.ToString());
        }


        /// <summary>
        /// Builds the columns and binds only while the column collection is empty. The filter UI is
        /// inserted on every load, because it is not kept between requests.
        /// </summary>
        private void loadGrid(object sender, EventArgs e)
        {
            if (this.Columns.Count == 0)
            {
                this.createGridColumns();
                DataBind();
            }

            this.ApplyFilterUI();
        }

        /// <summary>
        /// Hosts the search bar in the top pager row. With one page or fewer there is no visible
        /// pager, so a synthetic pager row spanning all but the hidden column is inserted at the
        /// top. With more pages the bottom pager is also reformatted. Every rebind recreates the
        /// rows, so rebinding handlers call this again.
        /// </summary>
        private void ApplyFilterUI()
        {
            Table table = (Table)Controls[0];
            DataGridItem pagerItem = null;
            if (this.PageCount <= 1)
            {
                pagerItem = new DataGridItem(0, -1, ListItemType.Pager);
                TableCell pagerCell = new TableCell();
                pagerCell.ColumnSpan = Columns.Count - 1;
                pagerItem.Cells.Add(pagerCell);
                table.Rows.AddAt(0, pagerItem);
            }

            if (pagerItem == null)
            {
                pagerItem = (DataGridItem)table.Rows[0];
            }

            embedSearchBar(pagerItem.Cells[0].Controls);


            if (this.PageCount > 1)
            {
                this.formatPagingFooter(table);
            }
        }

        protected override void PrepareControlHierarchy()
        {
            TableItemStyle style = this.SelectedItemStyle;
            // Row marking runs after base styling so the marked styles override it.
            base.PrepareControlHierarchy();
            this.markItems();
        }

        /// <summary>
        /// Stores the new page, marks it as changed so the SelectedIndex getter refocuses there
        /// instead of jumping back, drops the cached table, rebinds and rebuilds the filter UI.
        /// </summary>
        private void pageChanged(Object source, DataGridPageChangedEventArgs e)
        {
            this.CurrentPageIndex = e.NewPageIndex;

            _pageHasChanged = true;
            removeDataFromCache();
            DataBind();

            ApplyFilterUI();
        }

        /// <summary>
        /// Runs on Init. It turns on custom paging, sizes pages from the page's setting and reads
        /// the "list.navigation.withpages" app setting for numeric or next/previous pager links. A
        /// value that cannot be parsed is logged and numeric links are kept. The top-and-bottom
        /// pager is required by ApplyFilterUI, which uses the first and last rows.
        /// </summary>
        private void initialize(object sender, EventArgs e)
        {
            this.AllowCustomPaging = true;
            this.PageSize = Utils.getPaging(this.Page);
            this.PagerStyle.PageButtonCount = 10;
            string pagerWithNumber = ConfigurationManager.AppSettings["list.navigation.withpages"];
            bool withNumber = true;
            if (pagerWithNumber != null && pagerWithNumber.Length > 0)
            {
                try
                {
                    withNumber = Convert.ToBoolean(pagerWithNumber);
                }
                catch (FormatException fe)
                {
                    GlobalFunctions.logError(
                            HttpContext.Current,
                            "configuration setting list.navigation.withpages could not be read",
                            fe);
                }
            }
            if (withNumber)
            {
                this.PagerStyle.Mode = PagerMode.NumericPages;
            }
            else
            {
                this.PagerStyle.Mode = PagerMode.NextPrev;
            }
            this.PagerStyle.Position = PagerPosition.TopAndBottom;
            this.CssClass = "fixedTable";
        }

        /// <summary>
        /// Per-request flag, set by page changes, sorting, end-of-range clamping and empty binds.
        /// The SelectedIndex getter reads it.
        /// </summary>
        private bool _pageHasChanged = false;
        private bool _dataWasBound = false;

        /// <summary>
        /// The sort expression is a field index. Only filterable fields, and only while a sort
        /// order is configured, change the order: clicking the current sort attribute flips the
        /// direction, and a different one sorts ascending. In every case the grid returns to page
        /// 0, reports a filter change and rebinds.
        /// </summary>
        private void sortGrid(object source, DataGridSortCommandEventArgs e)
        {
            int fieldIndex = Convert.ToInt32(e.SortExpression);
            if (fieldIndex < 0)
                return;
            CompassField field = _listElement.Fields[fieldIndex];
            string currentSortAttribute = GlobalFunctions.getFieldNameBySubVar(_listElement.Configuration.DBOrder);

            if (field.IsFilterable && (currentSortAttribute.Length > 0))
            {
                String newSortAttribute = GlobalFunctions.getFieldNameBySubVar(field.getFieldValue(_listElement.Folder));

                if (currentSortAttribute == newSortAttribute)
                {
                    _listElement.Configuration.IsAscendandingSortOrder = !_listElement.Configuration.IsAscendandingSortOrder;
                }
                else
                {
                    _listElement.Configuration.DBOrder = newSortAttribute;
                    _listElement.Configuration.IsAscendandingSortOrder = true;
                }
            }

            this.CurrentPageIndex = 0;
            _pageHasChanged = true;
            _listElement.FilterChanged();
            this.DataBind();

            ApplyFilterUI();
        }
        #endregion

        /// <summary>
        /// Carries the selection as it was before the click, cloned by OnBubbleEvent before
        /// SelectedIndex changes.
        /// </summary>
        public class ControlClickArgs : EventArgs
        {
            public IWebSelection PreviousSelection;

            public ControlClickArgs(IWebSelection selection)
                : base()
            {
                this.PreviousSelection = selection;
            }
        }

        /// <summary>
        /// Same snapshot for right-clicks. contextClicked uses it to tell whether the clicked
        /// record was already selected.
        /// </summary>
        public class ContextClickArgs : EventArgs
        {
            public IWebSelection PreviousSelection;

            public ContextClickArgs(IWebSelection selection)
                : base()
            {
                this.PreviousSelection = selection;
            }
        }

        #region Delegates
        public delegate void ControlClickHandler(object sender, ControlClickArgs e);
        public delegate void ContextClickHandler(object sender, ContextClickArgs e);
        #endregion
    }
}
