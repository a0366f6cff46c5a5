/*
 * Represents a vault view element whose content is a lazily built folder selection, filtered by a
 * substituted where clause and guarded by a lock. Change notifications arrive through NotifyAction
 * and are queued per record id in a dictionary under a monitor lock, raising dataRefresh.
 * DoRefresh later drains that queue into doInsert, doUpdate and doDelete; a FromDatabase state
 * makes DoUpdate rebuild the selection and call DoRefresh again. A ReaderWriterLock owned by the
 * element serializes access to the selection, and the nested ReadFolderSelection and
 * WriteFolderSelection wrappers take it on construction and release it on Dispose.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.Configuration.WebViews;
using Autodesk.Productstream.Compass;
using Compass2000Server;

namespace Autodesk.Productstream.Compass.Webserver.Application
{
	#region ContentElement
	/// <summary>
	/// Defines a building block used for website composition representing an abstract item in a vault view
	/// </summary>
	public abstract class ContentElement : ViewElement
	{
		#region public properties
		/// <summary>
		/// Gets the items of current selection.
		/// </summary>
		/// <value>The items of current selection.</value>
		public ContentElement.WriteFolderSelection GetWriteFolderSelection()
		{
			// The wrapper takes the writer lock when it is constructed and holds it until Dispose
			// or finalization, so callers wrap the result in a using block.
			return new ContentElement.WriteFolderSelection(this);
		}
		/// <summary>
		/// Gets the items of current selection.
		/// </summary>
		/// <value>The items of current selection.</value>
		public ContentElement.ReadFolderSelection GetReadFolderSelection()
		{
			// Same pattern with a reader lock, so several readers can hold it at once.
			return new ContentElement.ReadFolderSelection(this);
		}

		#endregion

        #region public methods
		public override ViewElement getSaveable()
		{
			return this;
		}

		/// <summary>
		/// Gets an empty node list, content elements have no child nodes
		/// </summary>
		public override System.Xml.XmlNodeList ChildNodes
		{
			get { return new ViewElement.EmptyNodeList(); }
		}

		/// <summary>
		/// Gets or sets the active record, a change is notified to the parent
		/// </summary>
		protected virtual IWebRecord ActiveRecord
		{
			get { return currentActiveRecord; }
			set
			{
				// Reassigning the same reference does nothing, so the parent is notified only on a
				// real change.
				if (value == currentActiveRecord) return;
				currentActiveRecord = value;
				notifyParentOnActiveRecordChange(this);

                // Inside a ControlWindowElement, the window's control child is flagged for
                // refresh, but only when this element is the last active view.
                ControlWindowElement window = Window as ControlWindowElement;
                WebElement nextElement = null;
                if (window != null)
                {
                    nextElement = window.ControlChild;
                    if(nextElement != null
                        && IsLastActiveView)
                    {
                        nextElement.RefreshNeeded = true;
                    }
                }       
			}
		}        
        
        /// <summary>
		/// Updates the options and references of the spezified element.
		/// Then calls the DoRefresh() funktion.
		/// </summary>
		public override void DoUpdate()
		{
			// HasWhereStatementChanged also stores the newly substituted where, so a change in
			// parent record, folder or user forces one full rebuild here.
			if (HasWhereStatementChanged)
				dataRefresh = UpdateStates.FromDatabase;

			// Both FromDatabase and SimpleDataRefresh rebuild the selection; afterwards the state
			// drops to FromSaved, so DoRefresh only redraws from it.
			if (dataRefresh == UpdateStates.FromDatabase || dataRefresh == UpdateStates.SimpleDataRefresh)
			{
				recreateFolderSelection();
				dataRefresh = UpdateStates.FromSaved;
			}

            DoRefresh();
		}
		/// <summary>
		/// Processes the pending notifications and refreshes the element depending on its update state.
		/// </summary>
		public override bool DoRefresh()
		{
			// The field is checked directly because reading the notifyActions property would
			// create an empty dictionary just to find nothing queued.
			if(_notifyActions != null)
			{
				lock(_notifyActionsLock)
				{
					foreach(KeyValuePair<int, NotifyOperator> pair in notifyActions)
					{
						// A COMException for one record is swallowed so the remaining queued
						// records are still applied.
						try
						{
							int recordId = pair.Key;
							switch(pair.Value)
							{
								case NotifyOperator.Insert:
									doInsert(recordId);
									break;
								case NotifyOperator.Update:
									doUpdate(recordId);
									break;
								case NotifyOperator.Delete:
									doDelete(recordId);
									break;
							}
						}
						catch(System.Runtime.InteropServices.COMException)
						{
                            //sorry we could not identify the recID
                            //so we continue, we cannot find
                            //should be part of a different view
						}
					}
					// Dropping the dictionary after clearing it lets the next notification start a
					// fresh queue through the notifyActions property.
					notifyActions.Clear();
                    _notifyActions = null;
				}
			}
			switch (dataRefresh)
			{
				// A pending full reload goes through DoUpdate, which rebuilds the selection, sets
				// FromSaved and calls DoRefresh again, so that nested call does the FromSaved
				// step.
				case UpdateStates.FromDatabase:
					DoUpdate();
					break;
				// FromSaved needs no data access: the element is only marked for redraw and the
				// state is reset to None.
				case UpdateStates.FromSaved:
					RefreshNeeded = true;
					dataRefresh = UpdateStates.None;
					break;
			}
			return base.DoRefresh();
		}
		private ComInterop.SyncWebSelection secureFolderSelection()
		{
			// The selection is built on first access. If none could be made, or it is empty, the
			// active record is cleared through the field, so no parent notification is sent.
			if(_folderSelection == null)
			{
				createFolderSelection();
				if(_folderSelection == null || _folderSelection.Count == 0)
				{
					currentActiveRecord = null;
				}
			}
			return _folderSelection;
		}
		/// <summary>
		/// Reads the field directly, so asking does not build the selection.
		/// </summary>
		public bool isFolderSelectionCreated
		{
			get { return (_folderSelection != null); }
		}
		#endregion public methods

		#region protected methods
		protected abstract void doInsert(int recordId);
		protected virtual void notifyParentOnActiveRecordChange(IWebViewBase viewBase)
		{
			using(Application.Tracer.BeginTrace("ContentElement", "notifyParentOnActiveRecordChange"))
			{
				Parent.NotifyChildChanged(viewBase);
			}
		}
		protected virtual bool HasWhereStatementChanged
		{
			get
			{
				// SubstitutedWhere is read before updateSubstitutedWhere overwrites the stored
				// value, because C# evaluates arguments left to right. The old value is compared
				// with the new, so a second call with unchanged inputs returns false.
				return String.Compare(SubstitutedWhere,
							updateSubstitutedWhere()) != 0;
			}
		}
		protected virtual void recreateFolderSelection()
		{
			// Setting null disposes the old selection and marks the data as not cached; the
			// selection cache is cleared before secureFolderSelection builds the new one.
			folderSelection = null;
			GlobalFunctions.clearSelectionCache(this);
			secureFolderSelection();
		}
		protected Dictionary<int, NotifyOperator> notifyActions
		{
			get
			{
				// Created on demand; writes to it in this class happen under _notifyActionsLock.
				if(_notifyActions == null)
				{
					_notifyActions = new Dictionary<int, NotifyOperator>();
				}
				return _notifyActions;
			}
		}
		protected void addToInsert(int recordId)
		{
			// Negative ids are ignored. A queued Insert or Update is kept, while a queued Delete
			// or no entry becomes Insert, so a delete followed by an insert of id 5 leaves Insert
			// for 5.
			if(recordId < 0) return;

			NotifyOperator action;
			lock(_notifyActionsLock)
			{
				// The lock is held by DoRefresh while it clears and drops the dictionary, so a
				// new dictionary is only made under it.
				if(notifyActions.ContainsKey(recordId))
				{
					action = notifyActions[recordId];
					switch(action)
					{
						case NotifyOperator.Insert:
						case NotifyOperator.Update:
							return;
					}
				}
				notifyActions[recordId] = NotifyOperator.Insert;
			}			
		}
		protected virtual void doUpdate(int recordId)
		{
			bool alive = true;
			try
			{
				// Without a folder the method ends at once: the return inside try leaves the whole
				// method and skips the selection check.
				if(Folder == null)
					return;
				// The lookup is only a probe: a COMException means the record no longer exists,
				// and it is then treated as deleted.
				Folder.GetRecordAtRecId(recordId);
			}
			catch(System.Runtime.InteropServices.COMException)
			{
				alive = false;
			}

			using(GetReadFolderSelection())
			{
				if(alive)
				{
					// A live record that is missing from the selection may now match the where
					// clause, so only a full reload can place it.
					if(!IsInFolderSelection(recordId))
					{
						dataRefresh = UpdateStates.FromDatabase;						
					}
				}
				else
				{
					doDelete(recordId);
				}
			}
		}
		protected virtual void doDelete(int recordId)
		{
			// Reading folderSelection builds the selection first if none exists.
			folderSelection.RemoveRecId(recordId);
		}
		protected bool IsInFolderSelection(int RecID)
		{
			using(ReadFolderSelection selection = GetReadFolderSelection())
			{
				if(selection == null) return false;
				// GetPosAtRecId yields -1 for a record id that is not in the selection.
				return selection.GetPosAtRecId(RecID) != -1;
			}
		}
		protected void removeFromInsert(int recordId)
		{
			removeFromAction(recordId, NotifyOperator.Insert);
		}
		protected void addToUpdate(int recordId)
		{
			// Negative ids are ignored. An existing Insert, Update or Delete entry wins, so an
			// update never weakens a pending insert or delete; only an id without such an entry
			// gets Update.
			if(recordId < 0) return;

			NotifyOperator action;
			lock(_notifyActionsLock)
			{
				if(notifyActions.ContainsKey(recordId))
				{
					action = notifyActions[recordId];
					switch(action)
					{
						case NotifyOperator.Delete:
						case NotifyOperator.Insert:
						case NotifyOperator.Update:
							return;
					}
				}
				notifyActions[recordId] = NotifyOperator.Update;
			}
		}
		protected void removeFromUpdate(int recordId)
		{
			removeFromAction(recordId, NotifyOperator.Update);
		}
		protected void addToDelete(int recordId)
		{
			// Delete overrides any other queued action, so an insert followed by a delete of id 5
			// leaves Delete, which DoRefresh applies as a removal.
			if(recordId < 0) return;
			NotifyOperator action;
			lock(_notifyActionsLock)
			{
				if(notifyActions.ContainsKey(recordId))
				{
					action = notifyActions[recordId];
					switch(action)
					{
						case NotifyOperator.Delete:
							return;
					}
				}
				notifyActions[recordId] = NotifyOperator.Delete;
			}			
		}
		protected void removeFromDelete(int recordId)
		{
			removeFromAction(recordId, NotifyOperator.Delete);
		}
		private void removeFromAction(int recordId, NotifyOperator notifyOperator)
		{
            // With nothing queued there is nothing to remove, and checking the field also avoids
            // creating a dictionary.
            if (_notifyActions == null) return;

			lock(_notifyActionsLock)
			try
			{
                // The indexer throws for an id that is not queued, and the empty catch turns that
                // into a no-op. The entry is removed only when its action matches, so
                // removeFromInsert leaves a queued Delete in place.
                NotifyOperator action = notifyActions[recordId];
				if(action == notifyOperator)
				{
					notifyActions.Remove(recordId);
				}
			}
			catch(Exception)
			{
			}
		}
		
		/// <summary>
		/// This function modifies the data before sending it to the user agent.
		/// It handles reactions on appropriate Vault messages
		/// </summary>
		/// <param name="Operation">An operation referring to a particular Vault event.</param>
		/// <param name="TableName">Name of affected table in Vault event.  The <see cref="Operation"/> NotifyOperator.Invalidate has the TableName set to NULL</param>
        /// <param name="RecID">RecID of the affected record.</param>
        /// <seealso cref="ComInterop.NotifyRecordAction"/>
		public override void NotifyAction(NotifyOperator Operation, string TableName, int RecID)
		{
			// Invalidate forces a full database reload and ignores the table and the record.
			if (Operation == NotifyOperator.Invalidate)
			{
				dataRefresh = UpdateStates.FromDatabase;
				return;
			}

			// A page change (new sort or filter) is queued like a record action, so the next
			// DoRefresh drops the cached selection and builds it again.
			if (Operation == NotifyOperator.NotifyPageChanged)
			{
				lock(_notifyActionsLock)
				{
					notifyActions[RecID] = Operation;
				}
				setUpdateFromSaved();
				return;
			}
			
			//if its the same table then mark the record for the pending action
			if(String.Compare(View.FolderName, TableName, true) == 0)
			{
				switch (Operation)
				{
					case NotifyOperator.Update:
					case NotifyOperator.UpdateInternal:
						addToUpdate(RecID);
						setUpdateFromSaved();						
						break;

					case NotifyOperator.Insert:
						addToInsert(RecID);
						setUpdateFromSaved();						
						break;

					case NotifyOperator.Delete:
						addToDelete(RecID);
						setUpdateFromSaved();						
						break;
				}
			}
		}
		protected void setUpdateFromSaved()
		{
			// The state only moves up: FromDatabase and FromSaved are left alone, and any other
			// state, such as None, becomes FromSaved.
			switch (dataRefresh)
			{
				case UpdateStates.FromDatabase:
					//no need to change this update needs to be as strong as possible
					break;
				case UpdateStates.FromSaved:
					//no need to change this update needs to be as strong as possible
					break;
				default:
					dataRefresh = UpdateStates.FromSaved;					
					break;
			}
		}
		protected string DBWhere
		{
			get { return ContentView.DBWhere; }
		}
		protected Configuration.WebViews.ContentView ContentView
		{
			get { return View as Autodesk.Productstream.Compass.Webserver.Configuration.WebViews.ContentView; }
		}

		/// <summary>
		/// Gets the number of selected records.
		/// </summary>
		/// <returns>one</returns>
		public override int SelectedCount
		{
			// Since ContentElement has ActiveRecord associated, default for SelectedCount() is 1.
			get { return 1; }
		}
		/// <summary>
		/// Created with the element, so every thread locks the same one.
		/// </summary>
		public ReaderWriterLock FolderSelectionSynchronizer
		{
			get
			{
				if(_folderSelectionSynchronizer == null) 
				{
					_folderSelectionSynchronizer = new ReaderWriterLock();
				}
				return _folderSelectionSynchronizer;
			}
		}
		protected ComInterop.SyncWebSelection folderSelection
		{
			get
			{
                return secureFolderSelection();
			}
			set
			{
				// CachedData tracks whether a selection is set. The old selection is disposed
				// under the writer lock before the new one replaces it.
				if(value == null) 
				{
					CachedData = false;
				}
				else
				{
					CachedData = true;
				}
				using(Utils.getWriterLock(FolderSelectionSynchronizer))
				{
					if(_folderSelection != null)
					{
						_folderSelection.Dispose();
					}					
					_folderSelection = value;
				}
			}
		}
		public ComInterop.SyncWebSelection createNewFolderSelection()
		{			
			if(Folder != null)
			{
				// The new selection shares this element's synchronizer, so it and the wrappers use
				// the same lock; without a folder the result is null.
				return new ComInterop.SyncWebSelection(Folder.CreateSelection(), FolderSelectionSynchronizer);
			}
			return null;
		}
		protected ContentElement(string name, WebElement parentElement, ContentView view) : base(name, parentElement, view)
		{
		}
		public override bool needsScrollbars { get { return true; } }
		protected virtual string SubstitutedWhere
		{
			get { return _substitutedWhere; }
			set { _substitutedWhere = value; }
		}
		protected string updateSubstitutedWhere()
		{
			// Substitutes the parent record, folder and user into DBWhere and stores the result,
			// which HasWhereStatementChanged later compares against.
			_substitutedWhere = GlobalFunctions.SubstituteComplete_DBSpec(DBWhere, ParentRecord, this.Folder, User);
			return SubstitutedWhere;
		}
		protected virtual void createFolderSelection()
		{
			// The writer lock is held while the selection is replaced and first loaded.
			using(Autodesk.Productstream.Compass.Threading.WriterLock wLock = Utils.getWriterLock(FolderSelectionSynchronizer))
			{
				try
				{
					folderSelection = createNewFolderSelection();
					// Without a folder there is no selection, and reading folderSelection would
					// build it again.
					if(_folderSelection != null)
					{
						postNewFolderSelection();
						folderSelection.DoUpdate();
					}
				}
				catch( Exception newEx)
				{
					// Failures are logged and not rethrown, so the caller continues with whatever
					// selection was assigned, possibly null.
					GlobalFunctions.logError(User, "Creation of FolderSelection failed", newEx);
				}
			}
			// CachedData is set even after a failure. A pending FromDatabase is kept so the
			// stronger reload still happens, and any other state becomes FromSaved.
			CachedData = true;
			if(dataRefresh != UpdateStates.FromDatabase)
			{
				dataRefresh = UpdateStates.FromSaved;
			}
		}
		protected virtual void postNewFolderSelection()
		{
			// Criteria are reset first so the where clause is not added on top of older criteria;
			// a blank substituted where leaves the selection unfiltered.
			folderSelection.ClearCriteria();
			string substitutedCriterium = updateSubstitutedWhere();
			substitutedCriterium = substitutedCriterium.Trim();
			if(substitutedCriterium.Length != 0)
			{
				folderSelection.And(substitutedCriterium);
			}
		}
		#endregion protected methods

		#region private members
		protected const int defaultLockTimeout = -1; //WaitOne API "-1" is Infinite Timeout
		private IWebRecord currentActiveRecord = null;
		/// <summary>
		/// Starts at FromDatabase so the first DoUpdate loads the selection.
		/// </summary>
		protected UpdateStates dataRefresh = ViewElement.UpdateStates.FromDatabase;
		private Dictionary<int, NotifyOperator> _notifyActions;
		private ReaderWriterLock _folderSelectionSynchronizer = new ReaderWriterLock();
		/// <summary>
		/// Guards the notification queue and is separate from the selection lock.
		/// </summary>
		private readonly object _notifyActionsLock = new object();
		private SyncWebSelection _folderSelection;
        #endregion private members

		private string _substitutedWhere;

        #region folderSelection locked wrappers
        public abstract class LockedFolderSelection:IWebSelection
        {
            /// <summary>
            /// Captured once in the constructor; a later replacement of the element's selection
            /// does not change it.
            /// </summary>
            private IWebSelection _selection;

            public int Count
            {
                get { return _selection.Count; }
            }

            public IWebFolder Folder
            {
                get {return _selection.Folder;}
                set { _selection.Folder = value; }
            }

            public Compass2000Server.CompassSelection ComSelection
            {
                get {return _selection.ComSelection;}
            }

            public void Serialize(int pObjectList)
            {
                _selection.Serialize(pObjectList);
            }
            public void RemoveAll()
            {
                _selection.RemoveAll();
            }
            public IWebSelection Clone()
            {
                return _selection.Clone();
            }
            public int GetPosAtRecId(int RecID)
            {
                return _selection.GetPosAtRecId(RecID);
            }
            public void RemoveRecId(int RecID)
            {
                _selection.RemoveRecId(RecID);
            }            
            public void And(String Criterium)
            {
                _selection.And(Criterium);
            }
            public void SetSortFields(String Fields, String SortDirection)
            {
                _selection.SetSortFields(Fields, SortDirection);
            }
            public IWebRecord GetRecordAtRecId(int RecID)
            {
                return _selection.GetRecordAtRecId(RecID);
            }
            public void ClearCriteria()
            {
                _selection.ClearCriteria();
            }
            public bool HasHiddenElements()
            {
                return _selection.HasHiddenElements();
            }
            public void EnumSelection(WebRecordFunction pRecBufFunc)
            {
                _selection.EnumSelection(pRecBufFunc);
            }
            public void Remove(int Pos)
            {
                _selection.Remove(Pos);
            }
            public bool IsUpdateRunning()
            {
                return _selection.IsUpdateRunning();
            }
            public int GetRecordByKey(IWebRecord pBuffer, out IWebRecord ppBuffer)
            {
                return _selection.GetRecordByKey(pBuffer, out ppBuffer);
            }
            public String GetSortValueAt(int Pos)
            {
                return _selection.GetSortValueAt(Pos);
            }
            public void BreakUpdate()
            {
                _selection.BreakUpdate();
            }
            public void Or(String Criterium)
            {
                _selection.Or(Criterium);
            }
            public int GetRecId(int Pos)
            {
                return _selection.GetRecId(Pos);
            }
            public void DoUpdate()
            {
                _selection.DoUpdate();
            }
            public int GetPosNearSortValue(String SortValue)
            {
                return _selection.GetPosNearSortValue(SortValue);
            }
            public void DeSerialize(int pOb)
            {
                _selection.DeSerialize(pOb);
            }
            public void PutRecordAt(int Pos, IWebRecord ppBuffer)
            {
                _selection.PutRecordAt(Pos, ppBuffer);
            }
            public void AddANDCriterium(String Field, String value, String Operator)
            {
                _selection.AddANDCriterium(Field, value, Operator);
            }
            public void PutRecId(int Pos, int RecID)
            {
                _selection.PutRecId(Pos, RecID);
            }
            public IWebRecord GetRecordAt(int Pos)
            {
                return _selection.GetRecordAt(Pos);
            }
            public void AddORCriterium(String Field, String value, String Operator)
            {
                _selection.AddORCriterium(Field, value, Operator);
            }
            public void DoUpdateRange(int StartPos, int EndPos, int RemoveDuplicates)
            {
                _selection.DoUpdateRange(StartPos, EndPos, RemoveDuplicates);
            }
            public bool HasContent()
            {
                return _selection.HasContent();
            }
            /// <summary>
            /// Reading element.folderSelection may build the selection, and this runs before the
            /// derived constructor takes its lock.
            /// </summary>
            protected LockedFolderSelection(ContentElement element)
            {
                _selection = element.folderSelection;
            }
            #region IWebSelection Members

            public bool IsFake
            {
                get { return false; }
            }

            #endregion
        }

        public class ReadFolderSelection : LockedFolderSelection, IDisposable
        {
            private Autodesk.Productstream.Compass.Threading.ReaderLock _rLock;
            public ReadFolderSelection(ContentElement element)
                : base(element)
            {
                // The reader lock is held from construction until Dispose.
                _rLock = Utils.getReaderLock(element.FolderSelectionSynchronizer);
            }
            ~ReadFolderSelection()
            {
                Dispose();
            }

            #region IDisposable Members
            public void Dispose()
            {
                // Dispose clears the lock field and suppresses finalization, so the finalizer
                // calls Dispose only for a wrapper that was never disposed.
                Utils.removeReaderLock(_rLock);
                _rLock = null;
                System.GC.SuppressFinalize(this);
            }
            #endregion
        }
        public class WriteFolderSelection : LockedFolderSelection, IDisposable
        {
            private Autodesk.Productstream.Compass.Threading.WriterLock _wLock;
            public WriteFolderSelection(ContentElement element)
                : base(element)
            {
                _wLock = Utils.getWriterLock(element.FolderSelectionSynchronizer);
            }
            ~WriteFolderSelection()
            {
                Dispose();
            }

            #region IDisposable Members
            public void Dispose()
            {
                // Same release pattern as ReadFolderSelection, for the writer lock.
                Utils.removeWriterLock(_wLock);
                _wLock = null;
                System.GC.SuppressFinalize(this);
            }
            #endregion
        }
        #endregion

        protected override void OnDispose()
        {
            base.OnDispose();
            currentActiveRecord = null;
            // Setting null disposes the selection and clears CachedData.
            folderSelection = null;
        }
        /// <summary>
        /// Methode for Generating a xml structure of the pagetree
        /// used for the stylesheet clientpageedit and clientwnadmin
        /// </summary>
        /// <param name="stack">association stack for hints node-&gt;hintnode</param>
        public override string getWebStructureString(Stack<int> stack)
        {
            //ContentElements most obviously dont need an index
            //so there association is replaced by -1
            stack.Push(-1);
            return base.getWebStructureString(stack);
        }
	} 
	#endregion ContentElement
}
