/*
 * Abstract base for disposable lock holders that share a ReaderWriterLock. Subclasses acquire the
 * lock and record success in _success, and Dispose forwards to Remove so a using block releases
 * the lock.
 */
using System;
using System.Threading;

namespace Autodesk.Productstream.Compass.Threading
{
    public abstract class BaseLock : IDisposable
    {
        #region fields
        /// <summary>
        /// Indicates the success of a Compass.Threading.Lock action.
        /// </summary>
        protected bool _success;
        /// <summary>
        /// Shared ReaderWriterLock-Object
        /// </summary>
        protected ReaderWriterLock _rwLock;

        #endregion fields

        #region properties
        public bool Successfull
        {
            get { return _success; }
        }
        #endregion properties

        #region constructor
        protected BaseLock(ReaderWriterLock rwLock)
        {
            // A null lock is ignored, leaving _rwLock null and Successfull false.
            if (rwLock == null)
                return;
            _rwLock = rwLock;
        }
        #endregion constructor

        #region methods
        /// <summary>
        /// Releases the ReaderWriterLock of the current lock-object
        /// </summary>
        public abstract void Remove();

        public virtual void Dispose()
        {
            this.Remove();
        }
        #endregion methods
    }
}
