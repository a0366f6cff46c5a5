using System;
using System.Collections.Generic;
using System.Web;
using Autodesk.Productstream.Compass.Webserver.Application;
using static Autodesk.Productstream.Compass.Webserver.Application.EditWindowElement;
using static Autodesk.Productstream.Compass.Webserver.Application.ControlWindowElement;
using System.Runtime.InteropServices;
using System.Threading;

namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
    /// <summary>
    /// One instance per user session. Records, configuration components and folders are cached, so
    /// the same server object maps to the same wrapper. Selections, menus and the COM-facing
    /// adapters are built anew on every call.
    /// </summary>
    public class TypeFactory : IDisposable
    {
        private WebUserApplication _application;
        /// <summary>
        /// Keyed by the IUnknown pointer, which COM keeps identical for the same object whichever
        /// interface or runtime wrapper it arrives through. Each key holds one reference taken by
        /// GetIUnknownForObject, and Dispose releases it.
        /// </summary>
        private Dictionary<IntPtr, IWebRecord> _records = new Dictionary<IntPtr, IWebRecord>();
        private Dictionary<string, WebConfigurationComponent> _componentDictionary = new Dictionary<string, WebConfigurationComponent>();
        private Dictionary<string, IWebFolder> _folders = new Dictionary<string, IWebFolder>();
        /// <summary>
        /// This is 0 while the factory is live and 1 once Dispose has started. It is changed only
        /// through Interlocked.
        /// </summary>
        private int _disposed;

        public TypeFactory(WebUserApplication application)
        {
            this._application = application;
        }

        ~TypeFactory()
        {
            this.Dispose();
        }

        /// <summary>
        /// When a wrapper already exists for the same COM object, it is returned and the incoming
        /// runtime wrapper is released. Callers must not use comObject after this call.
        /// </summary>
        public IWebRecord GetRecord(Compass2000Server.RecordBuffer comObject)
        {
            if (comObject == null)
            {
                return null;
            }
            IWebRecord webRecord = null;
            if (comObject is Compass2000Server.RecordBufferClass)
            {
                IntPtr pKey = IntPtr.Zero;
                try
                {
                    // This adds a reference to the IUnknown. The reference is either kept as the
                    // dictionary key or released below.
                    pKey = Marshal.GetIUnknownForObject(comObject);
                    if (pKey != IntPtr.Zero && _records.ContainsKey(pKey))
                    {
                        webRecord = _records[pKey];
                    }
                    if (webRecord == null)
                    {
                        webRecord = new WebRecord((Compass2000Server.RecordBufferClass) comObject, _application);
                        // A zero pointer still yields a wrapper, but that wrapper is not cached
                        // and its object is not released in Dispose.
                        if (pKey != IntPtr.Zero)
                        {
                            _records[pKey] = webRecord;
                        }
                    }
                    else
                    {
                        Marshal.Release(pKey);
                        // we already have a wrapper around the COM object so we release it as we
                        // won't need it anymore
                        Utils.releaseCOMobject(comObject);
                    }
                    // Marks ownership as handed over, so the finally block leaves the object
                    // alone.
                    comObject = null;
                }
                finally
                {
                    // the COM object is only still set here when an exception was thrown
                    // before it was handed over or released
                    if (comObject != null)
                    {
                        Marshal.Release(pKey);
                        Utils.releaseCOMobject(comObject);
                    }
                }
            }
            else if(comObject is WebRecord2CompassRecord)
            {
                // A COM-facing adapter around one of our own records is unwrapped instead of being
                // wrapped a second time.
                webRecord = ((WebRecord2CompassRecord) comObject).WebRecord;
            }
            else
            {
                webRecord = (IWebRecord)GetDefaultObject(comObject);
            }
            return webRecord;
        }

        /// <summary>
        /// this function actually should only be used for methods wich pass parameters to COM objects
        /// In cases were additional information are needed to deal with wrapper objects the underlying
        /// com object is retrieved this way. For all other cases the wrapper objects should define
        /// according methods themselves.
        /// </summary>
        public Compass2000Server.RecordBuffer GetComRecord(IWebRecord record)
        {
            if (record == null)
            {
                return null;
            }
            return record.ComRecord;
        }

        public WebMenu GetMenu(Compass2000Server.IMenu comObject)
        {
            if (comObject == null)
            {
                return null;
            }
            return new WebMenu(comObject, this._application);
        }

        /// <summary>
        /// Cached by full path name, upper-cased so the comparison ignores case. A second COM
        /// object for the same component reuses the first wrapper and is released.
        /// </summary>
        public WebConfigurationComponent GetConfigurationComponent(Compass2000Server.IConfigurationComponent comObject)
        {
            if (comObject == null)
            {
                return null;
            }
            WebConfigurationComponent webComponent = null;
            String fullPath = null;
            comObject.GetFullPathName(out fullPath);
            fullPath = fullPath.ToUpper();

            if (_componentDictionary.ContainsKey(fullPath))
            {
                webComponent = _componentDictionary[fullPath];
            }
            if (webComponent == null)
            {
                webComponent = new WebConfigurationComponent(comObject, this._application);
                _componentDictionary[fullPath] = webComponent;
            } 
            else
            {
                Utils.releaseCOMobject(comObject);
            }
            return webComponent;
        }

        /// <summary>
        /// Not cached: each call returns a new wrapper, even for the same COM selection.
        /// </summary>
        public IWebSelection GetSelection(Compass2000Server.CompassSelection comObject)
        {
            if (comObject == null)
            {
                return null;
            }
            if (comObject is Compass2000Server.CompassSelectionClass)
            {
                return new WebSelection((Compass2000Server.CompassSelectionClass) comObject, this._application);
            }
            else if(comObject is WebSelection2CompassSelection)
            {
                return ((WebSelection2CompassSelection) comObject).WebSelection;
            }
            return (IWebSelection)GetDefaultObject(comObject);
        }

        /// <summary>
        /// this function actually should only be used for methods wich pass parameters to COM objects
        /// In cases were additional information are needed to deal with wrapper objects the underlying
        /// com object is retrieved this way. For all other cases the wrapper objects should define
        /// according methods themselves.
        /// </summary>
        /// <param name="selection">the wrapper object</param>
        /// <returns>the underlying object</returns>
        public Compass2000Server.CompassSelection GetComSelection(IWebSelection selection)
        {
            if (selection == null)
            {
                return null;
            }
            return selection.ComSelection;
        }

        public IWebFolder GetFolder(Compass2000Server.CompassFolder comObject)
        {
            if (comObject == null)
            {
                return null;
            }
            if (comObject is Compass2000Server.CompassFolderClass)
            {
                string folderName = ((Compass2000Server.ICompassFolder) comObject).Name;
                IWebFolder webFolder = null;
                // A folder without a name gets no wrapper, and null is returned.
                if (folderName != null && folderName.Length != 0)
                {
                    // Upper-cased so that folder names differing only in case share one wrapper.
                    string upperName = folderName.ToUpper();
                    if (_folders.ContainsKey(upperName))
                    {
                        webFolder = _folders[upperName];
                    }
                    if (webFolder == null)
                    {
                        webFolder = new WebFolder((Compass2000Server.CompassFolderClass)comObject, this._application);
                        _folders[upperName] = webFolder;
                    }
                    else
                    {
                        Utils.releaseCOMobject(comObject);
                    }
                }
                else
                {
                    Utils.releaseCOMobject(comObject);
                }
                return webFolder;
            }
            return (IWebFolder) GetDefaultObject(comObject);
        }

        /// <summary>
        /// A null or empty name returns null without querying the server.
        /// </summary>
        public IWebFolder GetFolder(String folderName, Compass2000Server.CompassUser user)
        {
            IWebFolder folder = null;
            if (folderName != null && folderName.Length != 0)
            {
                folder = GetFolder(((Compass2000Server.ICompassUser) user).GetFolder(folderName));
            }
            return folder;
        }

        /// <summary>
        /// this function actually should only be used for methods wich pass parameters to COM objects
        /// In cases were additional information are needed to deal with wrapper objects the underlying
        /// com object is retrieved this way. For all other cases the wrapper objects should define
        /// according methods themselves.
        /// </summary>
        /// <param name="folder">the wrapper object</param>
        /// <returns>the underlying object</returns>
        public Compass2000Server.IFolder GetComFolder(IWebFolder folder)
        {
            if (folder == null)
            {
                return null;
            }
            // A new adapter is created on every call.
            return new WebFolder2Folder(folder, this._application);
        }

        public IWebViewBase GetViewBase(Compass2000Server.IViewBase comObject)
        {
            if(comObject == null)
            {
                return null;
            }
            if(comObject is WebViewBase2ViewBase)
            {
                return ((WebViewBase2ViewBase) comObject).WebViewBase;
            }
            return (IWebViewBase)GetDefaultObject(comObject);
        }

        /// <summary>
        /// this function actually should only be used for methods wich pass parameters to COM objects
        /// In cases were additional information are needed to deal with wrapper objects the underlying
        /// com object is retrieved this way. For all other cases the wrapper objects should define
        /// according methods themselves.
        /// </summary>
        /// <param name="viewBase">the wrapper object</param>
        /// <returns>the underlying object</returns>
        public Compass2000Server.IViewBase GetComViewBase(IWebViewBase viewBase)
        {
            if(viewBase == null)
            {
                return null;
            }
            return new WebViewBase2ViewBase(viewBase, this._application);
        }
        
        /// <summary>
        /// This returns null only for null input. Any other object is a type that no factory method
        /// handles, and it raises ArgumentException.
        /// </summary>
        private object GetDefaultObject(object comObject)
        {
            if (comObject == null)
            {
                return null;
            }
            throw new ArgumentException("Could not create wrapper for type " + comObject.GetType().Name);
        }

        public void Dispose()
        {
            // Exchange ensures that only the first caller runs the clean-up, whether that is the
            // finalizer or the session end, even when both run at the same time.
            if(Interlocked.Exchange(ref _disposed, 1) == 1)
            {
                // we're already in the process of beging disposed. Most likely the session timeout
                // triggered the clean up, and at the same time it was already cleand by other means
                return;
            }
            // Components and folders are disposed before the record pointers are released.
            foreach(WebConfigurationComponent component in _componentDictionary.Values)
            {
                component.Dispose();
            }
            _componentDictionary.Clear();
            foreach(IWebFolder folder in _folders.Values)
            {
                Utils.TryDispose(folder);
            }
            _folders.Clear();
            // As documentation proposes, we must not cal free com.ptr for objects wich where created with COM interop
            int resultRelease;
            // Drops the reference that GetIUnknownForObject took for each key. The record wrappers
            // themselves are disposed afterwards.
            foreach(IntPtr record in _records.Keys)
            {
                resultRelease = Marshal.Release(record);
                if(resultRelease> 1)
                {
                    // something wrong, it should be 1 or less (0)
                    GlobalFunctions.logStaticError("Error releasing records");
                }
            }
            foreach (IWebRecord record in _records.Values)
            {
                Utils.TryDispose(record);
            }
            _records.Clear();
            // Everything has been released by this point, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }
    }
}
