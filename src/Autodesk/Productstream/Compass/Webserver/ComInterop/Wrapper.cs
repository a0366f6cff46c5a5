/*
 * Base classes that hold a web user application and, for COM wrappers, a single COM object
 * reference that lives until Dispose. The constructor refuses a null object, and Dispose runs the
 * OnDispose hook before the reference is released and cleared.
 */
using System;
using System.Diagnostics;
using Autodesk.Productstream.Compass.Webserver.Application;

namespace Autodesk.Productstream.Compass.Webserver.ComInterop
	{
	/// <summary>
	/// Summary description for Wrapper.
	/// </summary>
	public abstract class Wrapper 
		{
        protected WebUserApplication _application;

        protected Wrapper()
            {
            }

        protected Wrapper(WebUserApplication application)
            {
            _application = application;
            }
        }

	/// <summary>
	/// Summary description for ComWrapper.
	/// </summary>
    public abstract class ComWrapper : Wrapper
		{
        private object /* RCW Type */ ComReference;


        protected ComWrapper(WebUserApplication application) : base(application){}

        protected static bool IsNull(ComWrapper wrapper)
            {
            return wrapper == null;
            }

		protected ComWrapper(object /* RCW Type */ comObject, WebUserApplication application) : base(application) 
			{
            if (comObject == null)
                {
                // Throwing and catching fills in the exception's StackTrace for the log entry, and
                // the exception is then rethrown to the caller.
                try { throw new System.NullReferenceException("Com object is null. ComWrapper can only be created using an existing com object"); }
                catch (System.NullReferenceException ex)
                    {
                    if (application != null)
                        GlobalFunctions.logError(application.User, "WebServer tried to create ComWrapper using null object:\n{0}", ex.StackTrace);
                    throw;
                    }
                }
			ComReference = comObject;
			}
			
        private int _disposed;

        public void Dispose()
            {
            // Exchange sets the flag to 1 and returns the old value, so only the first call runs
            // the cleanup; later or concurrent calls see 1 and skip it.
            if (System.Threading.Interlocked.Exchange(ref _disposed, 1) != 1)
                {
                OnDispose();

                Utils.releaseCOMobject(ComReference);
                ComReference = null;
                }
            }

        public bool IsDisposed
            {
            get
                {
                lock(this)
                    {
                    return _disposed == 1;
                    }
                }
            }

        /// <summary>
        /// Subclasses put their cleanup here; Dispose calls it at most once, before the COM object
        /// is released.
        /// </summary>
        protected virtual void OnDispose() { }
        }
	}
