/*
 * Wraps an IWebSelection so that each call goes through a ReaderWriterLock passed in by the
 * creator. Queries such as Count, GetRecordAt and Serialize run under a reader lock. Calls that
 * change the selection, its criteria, sort order or folder, or that start or break an update, run
 * under a writer lock. Each member takes its lock through Utils, forwards to the wrapped
 * selection, and releases the lock in a finally block, so an exception from the inner call still
 * frees it. IsFake answers false without locking or forwarding, and Dispose takes the writer lock
 * before disposing the wrapped selection.
 */
using Autodesk.Productstream.Compass.Threading;
using System;

namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
    public sealed class SyncWebSelection : IWebSelection, IDisposable
    {
        /// <summary>
        /// Inner selection that every member forwards to. It is set only in the constructor and
        /// never replaced.
        /// </summary>
        private IWebSelection _selection;
        /// <summary>
        /// Being public, this lets outside code take the same lock around a sequence of calls.
        /// Count followed by GetRecordAt(Count - 1) otherwise releases the lock between the two
        /// calls, so a writer could shrink the selection in between.
        /// </summary>
        public System.Threading.ReaderWriterLock SyncRoot;

        /// <summary>
        /// Stores both references as given, with no null check. The lock is not created here, so
        /// the caller decides which wrappers share it.
        /// </summary>
        public SyncWebSelection(IWebSelection selection, System.Threading.ReaderWriterLock rwLock)
        {
            _selection = selection;
            SyncRoot = rwLock;
        }


        #region IWebSelection Members

        public Compass2000Server.CompassSelection ComSelection
        {
            get
            {
                // Reading the COM selection counts as a read. The lock is released before the
                // caller uses the returned object.
                ReaderLock rl = Utils.getReaderLock(SyncRoot);
                try
                {
                    return _selection.ComSelection;
                }
                finally
                {
                    Utils.removeReaderLock(rl);
                }
            }
        }

        public void Serialize(int pObjectList)
        {
            // Serializing only reads the selection, so a reader lock is enough. pObjectList is
            // passed on untouched.
            ReaderLock rl = Utils.getReaderLock(SyncRoot);
            try
            {
                _selection.Serialize(pObjectList);
            }
            finally
            {
                Utils.removeReaderLock(rl);
            }
        }

        public void RemoveAll()
        {
            // Emptying the selection changes it, so this takes the writer lock rather than a
            // reader lock.
            WriterLock wl = Utils.getWriterLock(SyncRoot);
            try
            {
                _selection.RemoveAll();
            }
            finally
            {
                Utils.removeWriterLock(wl);
            }
        }

        public IWebSelection Clone()
        {
            // The clone comes straight from the wrapped selection and is not wrapped with SyncRoot
            // here.
            ReaderLock rl = Utils.getReaderLock(SyncRoot);
            try
            {
                return _selection.Clone();
            }
            finally
            {
                Utils.removeReaderLock(rl);
            }
        }

        public int GetPosAtRecId(int RecID)
        {
            // The position is computed under the lock but can be stale once the lock is released,
            // if a writer such as Remove or DoUpdate runs before the caller uses it.
            ReaderLock rl = Utils.getReaderLock(SyncRoot);
            try
            {
                return _selection.GetPosAtRecId(RecID);
            }
            finally
            {
                Utils.removeReaderLock(rl);
            }
        }

        public void RemoveRecId(int RecID)
        {
            WriterLock wl = Utils.getWriterLock(SyncRoot);
            try
            {
                _selection.RemoveRecId(RecID);
            }
            finally
            {
                Utils.removeWriterLock(wl);
            }
        }

        public void And(string criterium)
        {
            // Adding a criterion changes the selection's state, so it takes the writer lock, like
            // Or, AddANDCriterium and AddORCriterium.
            WriterLock wl = Utils.getWriterLock(SyncRoot);
            try
            {
                _selection.And(criterium);
            }
            finally
            {
                Utils.removeWriterLock(wl);
            }
        }

        public void SetSortFields(string Fields, string SortDirection)
        {
            // Changing the sort order affects later GetSortValueAt and GetPosNearSortValue
            // results, so it is done under the writer lock.
            WriterLock wl = Utils.getWriterLock(SyncRoot);
            try
            {
                _selection.SetSortFields(Fields, SortDirection);
            }
            finally
            {
                Utils.removeWriterLock(wl);
            }
        }

        public int Count
        {
            get
            {
                // The count is exact only while the lock is held; see SyncRoot for combining it
                // with other calls.
                ReaderLock rl = Utils.getReaderLock(SyncRoot);
                try
                {
                    return _selection.Count;
                }
                finally
                {
                    Utils.removeReaderLock(rl);
                }
            }
        }

        public IWebRecord GetRecordAtRecId(int RecID)
        {
            ReaderLock rl = Utils.getReaderLock(SyncRoot);
            try
            {
                return _selection.GetRecordAtRecId(RecID);
            }
            finally
            {
                Utils.removeReaderLock(rl);
            }
        }

        public void ClearCriteria()
        {
            WriterLock wl = Utils.getWriterLock(SyncRoot);
            try
            {
                _selection.ClearCriteria();
            }
            finally
            {
                Utils.removeWriterLock(wl);
            }
        }

        public IWebFolder Folder
        {
            get
            {
                // The getter and setter lock differently: reading the folder takes a reader lock,
                // and assigning one takes the writer lock.
                ReaderLock rl = Utils.getReaderLock(SyncRoot);
                try
                {
                    return _selection.Folder;
                }
                finally
                {
                    Utils.removeReaderLock(rl);
                }
            }
            set
            {
                WriterLock wl = Utils.getWriterLock(SyncRoot);
                try
                {
                    _selection.Folder = value;
                }
                finally
                {
                    Utils.removeWriterLock(wl);
                }
            }
        }

        public bool HasHiddenElements()
        {
            ReaderLock rl = Utils.getReaderLock(SyncRoot);
            try
            {
                return _selection.HasHiddenElements();
            }
            finally
            {
                Utils.removeReaderLock(rl);
            }
        }

        public void EnumSelection(WebRecordFunction pRecBufFunc)
        {
            // pRecBufFunc is called while this reader lock is still held, for as long as the
            // enumeration runs.
            ReaderLock rl = Utils.getReaderLock(SyncRoot);
            try
            {
                _selection.EnumSelection(pRecBufFunc);
            }
            finally
            {
                Utils.removeReaderLock(rl);
            }
        }

        public void Remove(int Pos)
        {
            // Removing by position is a change, so it takes the writer lock.
            WriterLock wl = Utils.getWriterLock(SyncRoot);
            try
            {
                _selection.Remove(Pos);
            }
            finally
            {
                Utils.removeWriterLock(wl);
            }
        }

        public bool IsUpdateRunning()
        {
            ReaderLock rl = Utils.getReaderLock(SyncRoot);
            try
            {
                return _selection.IsUpdateRunning();
            }
            finally
            {
                Utils.removeReaderLock(rl);
            }
        }

        public int GetRecordByKey(IWebRecord pBuffer, out IWebRecord ppBuffer)
        {
            // ppBuffer is assigned by the inner call inside the try block, and the int result is
            // passed back unchanged.
            ReaderLock rl = Utils.getReaderLock(SyncRoot);
            try
            {
                return _selection.GetRecordByKey(pBuffer, out ppBuffer);
            }
            finally
            {
                Utils.removeReaderLock(rl);
            }
        }

        public string GetSortValueAt(int Pos)
        {
            ReaderLock rl = Utils.getReaderLock(SyncRoot);
            try
            {
                return _selection.GetSortValueAt(Pos);
            }
            finally
            {
                Utils.removeReaderLock(rl);
            }
        }

        public void BreakUpdate()
        {
            // BreakUpdate takes the writer lock, the same kind DoUpdate and DoUpdateRange hold.
            WriterLock wl = Utils.getWriterLock(SyncRoot);
            try
            {
                _selection.BreakUpdate();
            }
            finally
            {
                Utils.removeWriterLock(wl);
            }
        }

        public void Or(string Criterium)
        {
            WriterLock wl = Utils.getWriterLock(SyncRoot);
            try
            {
                _selection.Or(Criterium);
            }
            finally
            {
                Utils.removeWriterLock(wl);
            }
        }

        public int GetRecId(int Pos)
        {
            ReaderLock rl = Utils.getReaderLock(SyncRoot);
            try
            {
                return _selection.GetRecId(Pos);
            }
            finally
            {
                Utils.removeReaderLock(rl);
            }
        }

        public void DoUpdate()
        {
            // Running an update takes the writer lock, so it is not run alongside the
            // reader-locked queries in this class.
            WriterLock wl = Utils.getWriterLock(SyncRoot);
            try
            {
                _selection.DoUpdate();
            }
            finally
            {
                Utils.removeWriterLock(wl);
            }
        }

        public int GetPosNearSortValue(string SortValue)
        {
            ReaderLock rl = Utils.getReaderLock(SyncRoot);
            try
            {
                return _selection.GetPosNearSortValue(SortValue);
            }
            finally
            {
                Utils.removeReaderLock(rl);
            }
        }

        public void DeSerialize(int pOb)
        {
            // DeSerialize replaces state, so it takes the writer lock, while Serialize only needs
            // a reader lock.
            WriterLock wl = Utils.getWriterLock(SyncRoot);
            try
            {
                _selection.DeSerialize(pOb);
            }
            finally
            {
                Utils.removeWriterLock(wl);
            }
        }

        public void PutRecordAt(int Pos, IWebRecord ppBuffer)
        {
            WriterLock wl = Utils.getWriterLock(SyncRoot);
            try
            {
                _selection.PutRecordAt(Pos, ppBuffer);
            }
            finally
            {
                Utils.removeWriterLock(wl);
            }
        }

        public void AddANDCriterium(string Field, string value, string Operator)
        {
            WriterLock wl = Utils.getWriterLock(SyncRoot);
            try
            {
                _selection.AddANDCriterium(Field, value, Operator);
            }
            finally
            {
                Utils.removeWriterLock(wl);
            }
        }

        public void PutRecId(int Pos, int RecID)
        {
            WriterLock wl = Utils.getWriterLock(SyncRoot);
            try
            {
                _selection.PutRecId(Pos, RecID);
            }
            finally
            {
                Utils.removeWriterLock(wl);
            }
        }

        public IWebRecord GetRecordAt(int Pos)
        {
            ReaderLock rl = Utils.getReaderLock(SyncRoot);
            try
            {
                return _selection.GetRecordAt(Pos);
            }
            finally
            {
                Utils.removeReaderLock(rl);
            }
        }

        public void AddORCriterium(string Field, string value, string Operator)
        {
            WriterLock wl = Utils.getWriterLock(SyncRoot);
            try
            {
                _selection.AddORCriterium(Field, value, Operator);
            }
            finally
            {
                Utils.removeWriterLock(wl);
            }
        }

        public void DoUpdateRange(int StartPos, int EndPos, int RemoveDuplicates)
        {
            // Start, end and RemoveDuplicates are passed through unchanged, with no range check
            // here.
            WriterLock wl = Utils.getWriterLock(SyncRoot);
            try
            {
                _selection.DoUpdateRange(StartPos, EndPos, RemoveDuplicates);
            }
            finally
            {
                Utils.removeWriterLock(wl);
            }
        }

        public bool HasContent()
        {
            ReaderLock rl = Utils.getReaderLock(SyncRoot);
            try
            {
                return _selection.HasContent();
            }
            finally
            {
                Utils.removeReaderLock(rl);
            }
        }

        public bool IsFake
        {
            // Answered directly, with no lock and no call to the wrapped selection.
            get { return false; }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // The writer lock is freed by the using block's disposal here, not by
            // Utils.removeWriterLock. The inner object is disposed only if it implements
            // IDisposable.
            using (WriterLock wl = Utils.getWriterLock(SyncRoot))
            {
                if (_selection is IDisposable)
                    ((IDisposable)_selection).Dispose();
            }
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
