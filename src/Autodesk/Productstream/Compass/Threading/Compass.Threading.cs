/*
 * Scoped wrappers over ReaderWriterLock. The static Aquire factories take a reader or writer lock
 * for the calling thread, waiting with no timeout, and Remove gives back what was taken. If a
 * thread already holds a reader lock and asks for a writer lock, the reader lock is upgraded and
 * the cookie is kept, so Remove can downgrade back to the reader lock instead of releasing it.
 */
using System;
using System.Threading;

namespace Autodesk.Productstream.Compass.Threading {
	public class ReaderLock: BaseLock {
		private bool _aquiredWriterLock;

		private ReaderLock( ReaderWriterLock rwLock ): base( rwLock ) {
			if( rwLock == null ) {
				return;
			}

			try {
				// A failed acquisition surfaces as ApplicationException, and then _success is not
				// set here, so Remove returns at once.
				rwLock.AcquireReaderLock( Timeout.Infinite );
				_success = true;
			}
			catch( ApplicationException ) {
			}
		}

		public static ReaderLock Aquire( ReaderWriterLock rwLock ) {
			return new ReaderLock( rwLock );
		}

		public override void Remove() {
			if( !Successfull ) {
				return;
			}

			try {
				if( _aquiredWriterLock ) {
					_rwLock.ReleaseWriterLock();
				}
				else {
					_rwLock.ReleaseReaderLock();
				}
				// Released once: a later Remove or Dispose does nothing.
				_success = false;
			}
			catch( Exception ) {
			}
		}
	}

	public class WriterLock: BaseLock {
		private LockCookie _cookie;
		private bool _isUpgrade;

		public LockCookie Cookie {
			get {
				return _cookie;
			}
		}

		public bool IsUpgrade {
			get {
				return _isUpgrade;
			}
		}

		private WriterLock( ReaderWriterLock rwLock ): base( rwLock ) {
			if( rwLock == null ) {
				return;
			}

			if( _isUpgrade = rwLock.IsReaderLockHeld ) {
				try {
					_cookie = rwLock.UpgradeToWriterLock( Timeout.Infinite );
					_success = true;
				}
				catch( ApplicationException ) {
					_cookie = new LockCookie();
				}
			}
			else {
				try {
					rwLock.AcquireWriterLock( Timeout.Infinite );
					_success = true;
				}
				catch( ApplicationException ) {
				}
			}
		}

		public override void Remove() {
			if( !Successfull ) {
				return;
			}

			if( IsUpgrade ) {
				// This restores the reader lock held before the upgrade, using the cookie from
				// UpgradeToWriterLock. ReaderWriterLock is thread-affine, so Remove must run on
				// the thread that took the lock.
				_rwLock.DowngradeFromWriterLock( ref _cookie );
			}
			else {
				_rwLock.ReleaseWriterLock();
			}
			// Released once: a later Remove or Dispose does nothing.
			_success = false;
		}

		public static WriterLock Aquire( ReaderWriterLock rwLock ) {
			return new WriterLock( rwLock );
		}
	}
}
