/*
 * Provides the abstract base for per-user configuration views. Each view holds a reference to its
 * WebUser and reads named settings through GlobalFunctions helpers. A view is built from a user
 * alone, or from another configuration component whose Component is passed to the base. FolderName
 * is read lazily from the "FolderName" setting and cached. Setting Folder writes that setting and
 * clears the cache. Reading Folder asks the user for the folder by that name and returns null for
 * tolerated lookup failures. FallbackView is a concrete view that only sets ElementType to
 * FallbackElement.
 */
using System;

using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.ComInterop;

namespace Autodesk.Productstream.Compass.Webserver.Configuration.WebViews
{
	#region WebView
	public abstract class WebView : WebConfigurationComponent, IWebView
	{
        /// <summary>
        /// Concrete views assign the element type they work with here; FallbackView assigns
        /// FallbackElement from both of its constructors.
        /// </summary>
        public Type ElementType;
		private WebUser user;
        private bool _disposed = false;
        private string _folderName = null;

        #region External Attributes
        public WebUser User
		{
			get { return user; }
		}

        public WebUserApplication WebUserApplication
		{
			get { return user.WebUserApplication; }
		}

		public string PopupMenu
		{
			get { return GlobalFunctions.TryGetString(this, PopupMenuText, ""); }
		}

		public virtual string PopupMenuElement
		{
			get { return GlobalFunctions.TryGetString(this, PopupMenuElementText, ""); }
		}
		#endregion

        #region Internal Attribute Names
        private const string PopupMenuText = "PopupMenu";
        private const string PopupMenuElementText = "PopupMenuElement";
        #endregion

        #region COM Error Codes
        /// <summary>
        /// The unchecked cast keeps the bit pattern of these HRESULTs, which exceed int.MaxValue,
        /// so they compare equal to COMException.ErrorCode. Folder treats both codes as "no folder"
        /// rather than as errors.
        /// </summary>
        private const int RecordNotFoundErrorCode = unchecked((int)0x80040201);
        private const int FailedErrorCode = unchecked((int)0x80004005);
        #endregion

        #region Exceptions

        public class InvalidAttributeException : ApplicationException
        {
            public string Attribute;
            public InvalidAttributeException(string message, string attribute)
                : base(message) { Attribute = attribute; }
        }
		#endregion

		#region Initialization
        protected WebView(WebUser webUser)
            : base(webUser.WebUserApplication)
		{
			initView(webUser);
		}

        /// <summary>
        /// When the other component is null, the base receives null as its component instead of
        /// throwing.
        /// </summary>
        protected WebView(WebConfigurationComponent component, WebUser webUser)
            : base(component == null ? null : component.Component, webUser.WebUserApplication)
		{
			initView(webUser);
		}

        private void initView(WebUser webUser)
        {
            user = webUser;
        }
		#endregion

        #region Disposal
        /// <summary>
        /// The _disposed flag makes repeat calls do nothing; the first call drops the reference to
        /// the WebUser.
        /// </summary>
        protected override void OnDispose()
        {
            if (_disposed)
                return;

            user = null;
            _disposed = true;
        }
        #endregion

        #region IWebView Members
        /// <summary>
        /// Returns the view itself, so callers going through IWebView reach this same object.
        /// </summary>
        public IWebView BaseView
        {
            get { return this; }
        }
        #endregion

        /// <summary>
        /// Read once and cached until this view's Folder is set, so a change to the FolderName
        /// setting made elsewhere is not seen by this view.
        /// </summary>
        public string FolderName
        {
            get
            {
                if (_folderName == null)
                {
                    _folderName = GlobalFunctions.TryGetString(this, "FolderName", string.Empty);
                }

                return _folderName;
            }
        }

        public IWebFolder Folder
        {
            get
            {
                // Stays null when the lookup throws one of the two tolerated COM codes or an
                // ArgumentException, and the ArgumentException is logged, so callers must handle a
                // null folder.
                IWebFolder folder = null;
                try
                {
                    folder = user.GetFolder(FolderName);
                }
                catch (System.Runtime.InteropServices.COMException exc)
                {
                    // Any other COM error is rethrown with its original stack intact.
                    if (exc.ErrorCode != RecordNotFoundErrorCode && exc.ErrorCode != FailedErrorCode)
                    {
                        throw;
                    }
                }
                catch (ArgumentException exc)
                {
                    GlobalFunctions.logError(this.user, "Unhandled Exception", exc);
                }

                return folder;
            }
            set
            {
                // A null value is ignored, which leaves both the stored setting and the cached
                // name unchanged.
                if (value == null)
                    return;
                // The setting is written and the cached FolderName dropped, so the next read
                // gets the new folder.
                GlobalFunctions.setString(this, "FolderName", value.Name);
                _folderName = null;
            }
        }

        #region Implementation
        /// <summary>
        /// Thin wrappers that read this view's settings by name and return the given default when
        /// no value is found.
        /// </summary>
        public string GetString(string name, string defaultString)
        {
            return GlobalFunctions.TryGetString(this, name, defaultString);
        }

        public bool GetBool(string name, bool defaultBoolean)
        {
            return GlobalFunctions.getBool(this, name, defaultBoolean);
        }
        #endregion
    }
	#endregion

	#region Fallback WebView
	/// <summary>
	/// Minimal concrete view that adds nothing beyond setting ElementType to FallbackElement in
	/// either constructor.
	/// </summary>
	public sealed class FallbackView : WebView
	{
        public FallbackView(WebUser user) : base(user) { initFallback(); }
        public FallbackView(WebConfigurationComponent component, WebUser user) : base(component, user) { initFallback(); }
        private void initFallback()
        {
            ElementType = typeof(FallbackElement);
		}
	}
	#endregion
}
