/*
 * Wraps one Compass2000Server user object for a single web session and ties it to the web
 * application, the session and a per-user WebUserApplication. The constructor registers the user
 * with the WebServerApplication and picks a root view from user environment substitution or app
 * settings, then builds the WebUserApplication. The static Find, setWebUser and removeWebUser
 * methods share one session key. Most members forward straight to User, while DbDatasync throttles
 * calls and a mutex serializes swaps of the COM interaction callback. The nested UserInteraction
 * class dispatches named commands and opens dialogs by reflection; OnDispose undoes the
 * registrations and deletes temporary files.
 */
using System;
using System.Threading;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Web.SessionState;
using System.Security;
using System.Xml;

using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.Configuration.WebViews;

using Autodesk.Productstream.Compass.Webserver.UI.Pages;
using System.Configuration;
using System.Web;

namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	/// <summary>
	/// Suppresses the runtime's unmanaged-code permission stack walk for calls made through this
	/// class.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	public sealed class WebUser : ComWrapper, IDisposable
	{
	    /// <summary>
	    /// User environment variable read by TaskInterval, in milliseconds, to throttle DbDatasync.
	    /// </summary>
	    private const string TaskIntervalString = "TASK_INTERVAL";
	    /// <summary>
	    /// Session key shared by Find, setWebUser and removeWebUser, and also used as the root
	    /// element name in LogObject.
	    /// </summary>
	    private const string WebUserDictionaryString = "WebUser";

	    /// <summary>
	    /// Underlying COM user that almost every member forwards to; OnDispose sets it to null, so
	    /// forwarding members cannot be used after disposal.
	    /// </summary>
	    public Compass2000Server.CompassUserClass User = null;
		public System.Globalization.CultureInfo Culture = null;
        public HttpSessionState Session = null;
		public int XOffset = 0;
		public int YOffset = 0;

	    private PasswordState _passwordState = PasswordState.Unchanged;
	    /// <summary>
	    /// Once the state is Changed it latches: later assignments, including Unchanged, are
	    /// ignored for the life of this object.
	    /// </summary>
	    public PasswordState PasswordState
	    {
	        get { return this._passwordState; }
	        set
	        {
                if (this._passwordState == PasswordState.Changed)
                    return;

	            this._passwordState = value;
	        }
	    }

		/// <summary>
		/// Starts at MinValue so the first DbDatasync call always passes the interval check.
		/// </summary>
		private DateTime lastDatasyncTime = DateTime.MinValue;

	    private WebServerApplication _webApplication;

		/// <summary>
		/// Static cache filled on first ImagePath read and shared by every user in the process.
		/// </summary>
		private static string _imagePath = null;
		/// <summary>
		/// Deleted with all its contents in OnDispose if it is set and exists.
		/// </summary>
		public string TemporaryDirectory = null;
		/// <summary>
		/// Paths handed over through AddTempFile; each one is deleted on dispose, and deletion
		/// errors are ignored.
		/// </summary>
		List<string> tempFiles = new List<string>();
		/// <summary>
		/// Tracks the callback last set on User so ReleaseSoleInteraction can tell whether the
		/// releasing caller still owns it.
		/// </summary>
		private Compass2000Server.IUserInteraction _lastCallback = null;
	    /// <summary>
	    /// Created unowned; closed in OnDispose, after which WaitOne throws
	    /// ObjectDisposedException, which the acquire and release methods swallow.
	    /// </summary>
	    private Mutex _interactionMutex = new Mutex(false);
		public UserInteraction Interaction = null;

		/// <summary>
		/// Needs HttpContext.Current with a session. The user is registered before the root view is
		/// resolved, so the failure path has to unregister it again. Root view order: substituted
		/// ROOTVIEW_WEB, then the app setting "configuration.guiviews.start"; if ExternalShareSpace
		/// substitutes to a non-empty value, "webExternalView" is forced instead.
		/// </summary>
		public WebUser(Compass2000Server.CompassUserClass user, WebServerApplication webApplication) : base(user, null)
	    {
            User = user;
            _webApplication = webApplication;

            // Created before the application exists; UserInteraction reads WebUserApplication on
            // each use, so it works once construction finishes.
            Interaction = new UserInteraction(this);
            Session = HttpContext.Current.Session;
            this._webApplication.AddWebUser(this);

            string rootView = Substitute("$(ROOTVIEW_WEB:-)");
            string externalRootView = Substitute("$(ExternalShareSpace)");
            if ((externalRootView != null) && (externalRootView != ""))
            {
                rootView = "webExternalView";
                // Writes the forced view back into the environment so later substitutions of
                // ROOTVIEW_WEB agree with it.
                SetEnv("ROOTVIEW_WEB", "webExternalView");
            }

            if ((rootView == null)
                || (rootView.Length == 0))
            {
                rootView = ConfigurationManager.AppSettings["configuration.guiviews.start"];
            }

            if ((rootView == null)
                    || (rootView.Length == 0))
            {
                // Removes the registration made above so a failed construction does not stay
                // listed in the web application.
                this._webApplication.RemoveWebUser(this);
                throw new ConfigurationErrorsException("Can't initialize cache - no root view defined!");
            }
            else
            {
                // Empty document handed to the WebUserApplication; LogObject later writes the
                // application's OwnerDocument.
                XmlDocument document = new XmlDocument();
                _application = new Autodesk.Productstream.Compass.Webserver.Application.WebUserApplication(rootView, Session, document, this);
            }
        }

		#region Casting operations
	    /// <summary>
	    /// Equality compares the wrapped COM user objects, so two wrappers around the same user are
	    /// equal; the explicit cast maps a wrapper that IsNull reports to null first.
	    /// </summary>
	    public static bool operator ==(WebUser firstWrapper, WebUser secondWrapper)
	    {
	        return (Compass2000Server.CompassUserClass)firstWrapper == (Compass2000Server.CompassUserClass)secondWrapper;
	    }
	    
		public static explicit operator Compass2000Server.CompassUserClass(WebUser wrapper)
		{
			return IsNull(wrapper) ? null : wrapper.User;
		}

		public static bool operator !=(WebUser firstWrapper, WebUser secondWrapper) { return !(firstWrapper == secondWrapper); }
		/// <summary>
		/// Hashes the wrapped user so that it stays consistent with Equals and ==.
		/// </summary>
		public override int GetHashCode()
		{
			return this.User.GetHashCode();
		}
		public override bool Equals(object obj)
		{
			// A non-WebUser argument becomes null through "as" and is then compared by the ==
			// operator above.
			return this == (obj as WebUser);
		}
		#endregion

		public WebUserApplication WebUserApplication
		{
			get { return _application; }
			set { _application = value; }
		}

	    /// <summary>
	    /// The finalizer runs the same disposal path as an explicit Dispose call.
	    /// </summary>
	    ~WebUser()
		{
			Dispose();
		}

        /// <summary>
        /// Reads "image.path" once and trims it; a missing, empty or whitespace-only setting, e.g.
        /// "  ", becomes "images". Later changes to the setting are not seen because the result is
        /// cached.
        /// </summary>
        public static string ImagePath
        {
            get
            {
                if (_imagePath == null)
                {
                    string imagePath = (ConfigurationManager.AppSettings["image.path"] ?? string.Empty).Trim();
                    if (imagePath == null || (imagePath.Length == 0))
                        imagePath = "images";
                    _imagePath = imagePath;
                }

                return _imagePath;
            }
        }

	    /// <summary>
	    /// Falls back to 50 ms when the variable is empty or cannot be converted; e.g. "200" gives
	    /// 200 and "abc" gives 50. A null value also ends in the catch and gives 50.
	    /// </summary>
	    private double TaskInterval
	    {
	        get
	        {
	            string interval = GetEnv(TaskIntervalString);
	            double result = 50;

	            try
	            {
	                if (interval.Length > 0)
	                    result = Convert.ToDouble(interval);
	            }
	            catch (Exception){}

	            return result;
	        }
	    }

		/// <summary>
		/// True when the last stamp plus TaskInterval lies in the past. Setting false stamps the
		/// current time; setting true does nothing.
		/// </summary>
		private bool hasDatasyncIntervalPassed
		{
			get {
				return this.lastDatasyncTime.AddMilliseconds(this.TaskInterval).CompareTo(System.DateTime.Now) < 0;
			}
			set { if ( !value ) this.lastDatasyncTime = DateTime.Now; }
		}

		/// <summary>
		/// Checks that the key exists before reading it. Returns null for a null session, a missing
		/// key, or a stored value that is not a WebUser; keys are matched with case-sensitive
		/// string equality.
		/// </summary>
		public static WebUser Find(HttpSessionState session)
		{
			if (session != null)
			{
				bool found = false;

				foreach (string key in session.Keys)
					if (key == WebUserDictionaryString)
					{
						found = true;
						break;
					}

				if (found)
					return session[WebUserDictionaryString] as WebUser;
			}

			return null;
		}

		public static WebUser Find(System.Web.UI.UserControl control)
		{
			return Find(control.Session);
		}

		public static WebUser Find(System.Web.UI.Page page)
		{
			return Find(page.Session);
		}

		/// <summary>
		/// Uses the current request's session, so a current HttpContext is required.
		/// </summary>
		public static WebUser Find()
		{
			return Find(HttpContext.Current.Session);
		}

		public static void setWebUser(HttpSessionState session, WebUser webUser)
		{
			session[WebUserDictionaryString] = webUser;
		}

		public static void removeWebUser(HttpSessionState session)
		{
			session.Remove(WebUserDictionaryString);
		}
 
	    /// <summary>
	    /// Takes over cleanup of the file; OnDispose deletes it.
	    /// </summary>
	    public void AddTempFile(string path)
	    {
	        this.tempFiles.Add(path);
	    }

	    /// <summary>
	    /// Frees resources in order: mutex, temp files, temp directory, application, then removes
	    /// the registrations. Clearing UserInteractionCallback goes through its setter, which
	    /// writes to User, so it must run before User is set to null.
	    /// </summary>
	    protected override void OnDispose()
		{
			try
			{
				this._interactionMutex.Close();
			}
			catch (Exception e)
			{
				GlobalFunctions.logStaticError("Exception when cleaning up mutex " + e.Message + "\n" + e.StackTrace);
			}

			foreach (string s in this.tempFiles)
			{
				try
				{
					Utils.deleteFile(s);
				}
				catch (Exception){}
			}

			try
			{
				if (TemporaryDirectory != null
						&& TemporaryDirectory.Length > 0
						&& System.IO.Directory.Exists(TemporaryDirectory))
				{	Utils.deleteDirectory(TemporaryDirectory);	}
				// Skipped when deletion throws, so the path stays recorded after an IOException or
				// SecurityException.
				TemporaryDirectory = null;
			}
			catch (System.IO.IOException exception)
			{
				GlobalFunctions.logError(this, exception.Message);
			}
			catch (System.Security.SecurityException exception)
			{
				GlobalFunctions.logError(this, "Unhandled Exception", exception);
			}

			if (WebUserApplication != null)
				WebUserApplication.Dispose();
            this._webApplication.RemoveWebUser(this);
			// Drops the session entry so Find no longer returns this disposed object.
			removeWebUser(Session);
            
			WebUserApplication = null;
			Culture = null;
			UserInteractionCallback = null;
			User = null;
		}

		/// <summary>
		/// The COM call writes its answer into res through the reference parameter.
		/// </summary>
		public bool IsAdmin
		{
			get
			{
				bool res = true;
				User.IsAdmin(ref res);
				return res;
			}
		}
		public string CallStrFunction(string aimkey, string FuncName, string arg1, string argopt)
		{
			return User.CallStrFunction(aimkey, FuncName, arg1, argopt);
		}
		public string ActiveGroup { get { return User.ActiveGroup; } }
		/// <summary>
		/// Write-only; it updates the COM user and _lastCallback together so ownership checks
		/// compare against what User actually holds.
		/// </summary>
		private Compass2000Server.IUserInteraction UserInteractionCallback
		{
            set 
			{ 
				User.UserInteractionCallback = value;
				this._lastCallback = value;
			}
		}

		#region ThreadSave access on UserInterface
		/// <summary>
		/// Lets a caller install its interaction callback. If the mutex has already been closed by
		/// disposal, the call does nothing.
		/// </summary>
		public void AquireSoleInteraction(Compass2000Server.IUserInteraction interaction)
		{
            try
            {
                // Serialized with ReleaseSoleInteraction so that setting and comparing the
                // callback do not interleave; the mutex is released even when setting throws.
                this._interactionMutex.WaitOne();
                try { UserInteractionCallback = interaction; }
                finally { this._interactionMutex.ReleaseMutex(); }
            }
            catch(ObjectDisposedException)
            { }
		}

		/// <summary>
		/// Clears the callback only when it is still the one this caller installed, so an earlier
		/// owner's release cannot remove a later owner's callback. The comparison is by reference.
		/// </summary>
		public void ReleaseSoleInteraction(Compass2000Server.IUserInteraction interaction)
		{
            try
            {
                this._interactionMutex.WaitOne();
                try
                {
                    if (this._lastCallback == interaction)
                        UserInteractionCallback = null;
                }
                finally { this._interactionMutex.ReleaseMutex(); }
            }
            catch (ObjectDisposedException)
            { }
		}
		#endregion

		/// <summary>
		/// Builds a new WebApplication wrapper on every read, and returns null when the COM user
		/// has no application.
		/// </summary>
		public WebApplication Application
		{
			get
			{
			    object application = User.Application;
                return application == null ? null : new WebApplication((Compass2000Server.CompassApplication)application);
			}
		}
		public string AdditionalGroups { get { return User.AdditionalGroups; } }
		public string AllGroups { get { return User.AllGroups; } }
		/// <summary>
		/// A null record is passed to COM as null instead of dereferencing it.
		/// </summary>
		public string CopyToNamedRecord(WebRecord /*RecordBuffer*/ pSource)
		{
			return User.CopyToNamedRecord((pSource == null) ? null : pSource.ComRecord);
		}
		public int CheckAccess(string accessType)
		{
			return User.CheckAccess(accessType);
		}
		/// <summary>
		/// Resolves the COM record into this user's wrapper types through the application's Types.
		/// </summary>
		public IWebRecord GetNamedRecord(string RecordName)
		{
            return this._application.Types.GetRecord(User.GetNamedRecord(RecordName));
		}
		/// <summary>
		/// The stamp is reset on every call, even a skipped one. With a 50 ms interval, the first
		/// call syncs at time T; a call at T+30 skips and restamps, a call at T+60 checks against
		/// T+80 and skips again, so calls spaced under 50 ms apart keep postponing the sync.
		/// </summary>
		public void DbDatasync()
		{
			if (this.hasDatasyncIntervalPassed)
			{
				User.DbDatasync();
			}
			this.hasDatasyncIntervalPassed = false;
		}
		public int ChangeDbPassword(string oldPwd, string newPwd)
		{
			return User.ChangeDbPassword(oldPwd, newPwd);
		}
		public void SetEnv(string Name, string value)
		{
			User.SetEnv(Name, value);
		}
		public string Name { get { return User.Name; } }
		public int ChangePassword(string oldPwd, string newPwd)
		{
			return User.ChangePassword(oldPwd, newPwd);
		}
		public void Trace(int Category, string Name, string Msg)
		{
			User.Trace(Category, Name, Msg);
		}
		/// <summary>
		/// Missing name, session or culture are written as empty attributes. Nothing is written
		/// unless the application exists; then this element and the application's document go to
		/// the same log stream, and the stream is closed even if writing throws.
		/// </summary>
		public void LogObject()
		{
			XmlDocument document = new XmlDocument();
			XmlElement result = document.CreateElement(WebUserDictionaryString);
			document.AppendChild(result);
			result.SetAttribute("Name", User == null ? string.Empty : User.Name);
			result.SetAttribute("Sessionid", Session == null ? string.Empty : Session.SessionID);
			result.SetAttribute("Culture", Culture == null ? string.Empty : Culture.Name);

            if (this._application != null)
            {
                XmlTextWriter writer = null;
                try
                {
                    writer = GlobalFunctions.getXmlLogStream();
                    document.WriteContentTo(writer);
                    this._application.OwnerDocument.WriteContentTo(writer);
                }
                finally
                {
                    if (writer != null)
                    {
                        writer.Flush();
                        writer.Close();
                    }
                }
            }
		}
		public string GetEnv(string Name)
		{
			return User.GetEnv(Name);
		}
		public void SetParentRecord(WebRecord /*RecordBuffer*/ pRec)
		{
			User.SetParentRecord((pRec == null) ? null : pRec.ComRecord);
		}
		/// <summary>
		/// The folder is resolved by the application's Types using the COM user.
		/// </summary>
		public IWebFolder GetFolder(string folderName)
		{
            return this._application.Types.GetFolder(folderName, User);
		}
		public bool isConnected()
		{
			return User.isConnected();
		}
		/// <summary>
		/// A null COM component gives null instead of a wrapper.
		/// </summary>
		public WebConfigurationComponent GetConfiguration(Compass2000Server.CONFIGTYPE Type)
		{
			Compass2000Server.IConfigurationComponent component =  User.GetConfiguration(Type);
			return (component == null) ? null : this._application.Types.GetConfigurationComponent(component);
		}
		public int CallFunction(string aimkey, string FuncName, string arg1, string argopt)
		{
			return User.CallFunction(aimkey, FuncName, arg1, argopt);
		}
		/// <summary>
		/// Expands $(...) expressions through the COM user; the constructor depends on it to
		/// resolve the root view.
		/// </summary>
		public string Substitute(string inStr)
		{
			return User.Substitute(inStr);
		}
		public string GetText(string ID)
		{
			return User.GetText(ID);
		}
		public void SetRootRecord(WebRecord /*RecordBuffer*/ pRec)
		{
			User.SetRootRecord((pRec == null) ? null : pRec.ComRecord);
		}
		public string UserID { get { return User.UserID; } }

		#region UserInteraction
		/// <summary>
		/// Serves the UI callbacks for a WebUser: it maps command and substitute names to handlers
		/// and opens dialog pages by name.
		/// </summary>
		public sealed class UserInteraction
		{
			WebUser User = null;
			/// <summary>
			/// Read through the owner each time, so it reflects reassignment and becomes null after
			/// the owner is disposed.
			/// </summary>
			private WebUserApplication Application { get { return User.WebUserApplication; } }

			public UserInteraction(WebUser user)
			{
				if (user == null)
					throw new NullReferenceException("UserInteraction needs WebUser in constructor");

				User = user;
			}

			/// <summary>
			/// Looks up Command with exact case, unlike Command(), which upper-cases its key.
			/// Unknown names raise COMException. Every failure is logged through Page.WebUser and
			/// rethrown, so Page must not be null.
			/// </summary>
			public string Substitute(RenderablePage Page, IWebFolder pIFolder, IWebSelection pISelection, IWebRecord pIRecBuf, string Command, string Arg)
			{
				try
				{
					SubstituteCommand cmd = null;
					if (substitutes.ContainsKey(Command))
						cmd = substitutes[Command];

					if (cmd == null)
						throw new System.Runtime.InteropServices.COMException("Could not substitute " + Command);

					return cmd(pIFolder, pISelection, pIRecBuf, Arg);
				}
				catch (Exception exception)
				{
					GlobalFunctions.logError(Page.WebUser, exception);
					throw;
				}
			}
			/// <summary>
			/// Built on first use; it currently maps only GETVERSION.
			/// </summary>
			private Dictionary<string, SubstituteCommand> substitutes
			{
				get 
				{
					if (this.substituteDelegates == null)
					{
						this.substituteDelegates = new Dictionary<string, SubstituteCommand>();

						this.substituteDelegates.Add("GETVERSION", this.getVersion);
					}

					return this.substituteDelegates;
				}
			}
			private Dictionary<string, SubstituteCommand> substituteDelegates = null;

			/// <summary>
			/// Ignores its arguments and returns the version of the executing assembly.
			/// </summary>
			private string getVersion(IWebFolder folder, IWebSelection selection, IWebRecord record, string arguments)
			{
				Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
				AssemblyName name = assembly.GetName();

				return name.Version.ToString();
			}
			/// <summary>
			/// The name is upper-cased before lookup, so "infodialog" matches INFODIALOG. Unknown
			/// names raise COMException, which is logged and rethrown like any handler failure.
			/// </summary>
			public int Command(RenderablePage page, IWebRecord pIRecBuf,  IWebSelection pISelection,  IWebFolder pIFolder, string Command, string Arg)
			{
				try
				{
					string key = Command.ToUpper();
					ExecuteCommand cmd = null;
					if (commands.ContainsKey(key))
						cmd = commands[key];

					if (cmd == null)
						throw new System.Runtime.InteropServices.COMException("Could not execute " + Command);


					return cmd(new CommandArguments(page, pIRecBuf, pISelection, pIFolder, Arg));
				}
				catch (Exception exception)
				{
					GlobalFunctions.logError(page.WebUser, exception);
					throw;
				}
			}

			/// <summary>
			/// Built lazily on first use; keys must be upper case because Command upper-cases the
			/// lookup key.
			/// </summary>
			Dictionary<string, ExecuteCommand> commands
			{
				get
				{
					if (this.commandDelegates == null)
					{
						this.commandDelegates = new Dictionary<string, ExecuteCommand>();
						this.commandDelegates.Add("INFODIALOG", this.showInfoDialog);
						this.commandDelegates.Add("SHOWFOLDERSTRUCTURE", this.showFolderStructure);
						this.commandDelegates.Add("CHANGEUSERPW", this.changeUserPassword);
						this.commandDelegates.Add("QUITCOMPASS", this.quitCompass);
						this.commandDelegates.Add("COPYFILESTOLOCAL", this.copyFilesToLocal);
						this.commandDelegates.Add("SHOWWEBVIEWWINDOW", this.showWebView);
					}

					return this.commandDelegates;
				}
			}
			private Dictionary<string, ExecuteCommand> commandDelegates = null;

			/// <summary>
			/// Takes two arguments: a module string, which is also removed everywhere it occurs in
			/// the remaining text, and a numeric id. Returns 1 after notifying the root view, and 0
			/// when no root view or first child exists or when parsing fails, e.g. for a
			/// non-numeric id.
			/// </summary>
			private int showFolderStructure(CommandArguments arguments)
			{
				try
				{
					string remaining = arguments.Arguments;
					Compass2000Server.CompassHelper helper = new Compass2000Server.CompassHelperClass(); 
					string modStr   = helper.getnextarg(ref remaining);
					remaining = remaining.Replace(modStr, string.Empty);
					string  idStr   = helper.getnextarg(ref remaining);
					int id     = Convert.ToInt32(idStr);


					IWebViewBase viewBase = arguments.Page.WebElement.RootViewBase;
					if (viewBase == null) return 0;

					IWebViewBase child = viewBase.get_Child(0);
					if (child == null) return 0;

					viewBase.NotifyAction(NotifyOperator.ShowMaster, modStr, id);
					return 1;
				}
				catch (Exception){}

				return 0;
			}
            /// <summary>
            /// A result of 0 from prepareFileStream means success and opens the view. Otherwise the
            /// messages go into a JavaScript alert: backslashes are escaped first, then quotes and
            /// newlines, so "it's" becomes "it\'s". The tick suffix makes the script key unique on
            /// each call.
            /// </summary>
            private int showWebView(CommandArguments arguments)
            {
                ClientFileStream stream = new ClientFileStream(User, arguments.Page.PhysicalDownloadDirectory, arguments.Page);
                int result = this.prepareFileStream(arguments.Arguments, stream);
				
                if (result == 0)
					stream.createView(arguments.Page);
                else
                {
                    string script = "alert('" + stream.Messages.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\n", "\\n") + "');";
                    arguments.Page.AddStartupScript("download_alert" + DateTime.Now.Ticks,
                        script);
                }

                return result;
            }
			/// <summary>
			/// Suppresses the page's close event, loads logout.aspx with the user's culture into
			/// the main window, disposes that window and logs out. It needs WebUser.Culture to be
			/// set.
			/// </summary>
			private int quitCompass(CommandArguments arguments)
			{
				arguments.Page.DisableCloseEvent();
				arguments.Page.AddFrameLoad(this.Application.MainWindow,
						arguments.Page.ResolveApplicationUrl("logout.aspx?lang=" + User.Culture.Name));
				
			
				this.Application.MainWindow.Dispose();

				Utils.logoutSilent(null);
				return 1;
			}
			private int showInfoDialog(CommandArguments arguments)
			{
				// Page is passed by reference, so a page replaced by the dialog lands in this
				// handler's copy of the struct.
				return (int)this.createDialog(ref arguments.Page, "InfoDialog", arguments.Folder, arguments.Record);
			}
			/// <summary>
			/// Same flow as showWebView, except it starts a download and uses a fixed alert key, so
			/// repeated alerts in one response share that key.
			/// </summary>
			private int copyFilesToLocal(CommandArguments arguments)
			{
                ClientFileStream stream = new ClientFileStream(User, arguments.Page.PhysicalDownloadDirectory, arguments.Page);
                int result = this.prepareFileStream(arguments.Arguments, stream);

				if (result == 0)
					stream.createDownload(arguments.Page);
				else
                {
                    string script = "alert('" + stream.Messages.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\n", "\\n") + "');";
                    arguments.Page.AddStartupScript("download_alert",
                        script);
                }

				return result;
			}
            /// <summary>
            /// Loops while the result is negative. Dialog codes map as follows: 0 or above means an
            /// attempt was made, -1 gives 1, -2 gives -1 and reopens the dialog, -3 gives 2, and
            /// any other code gives 3. The dialog's array holds the code in [0], the new password
            /// in [1] and the old one in [2]; a non-null [3] carries a message and forces a retry.
            /// </summary>
            private int changeUserPassword(CommandArguments arguments)
            {
                int returnValue = 0;
                do
                {
                    // A missing or non-numeric PWDLengthMin leaves the minimum length at 0.
                    int minLength = 0;
                    try
                    {
                        minLength = int.Parse(User.GetEnv("PWDLengthMin"));
                    }
                    catch { }
                    object[] args = (object[])this.createDialog(ref arguments.Page, "ChangePasswordDialog", arguments.Folder, arguments.Record, minLength);
                    int retVal = (int)args[0];

                    string resultMessage = "";

                    if (retVal >= 0)
                    {
                        // Default message type, used for the failure and validation paths.
                        MessageBoxDefines messageType = MessageBoxDefines.MBI_RETRY | MessageBoxDefines.MB_OK;

                        if (args.Length == 4 && args[3] != null)
                        {
                            returnValue = -1;
                            resultMessage = (string)args[3];
                        }
                        else
                        {
                            try
                            {
                                if (changePassword((string)args[2], (string)args[1]) == 0)
                                {
                                    returnValue = 0;
                                    resultMessage = arguments.Page.WebUser.GetText("PWD5008 Das Kennwort ist erfolgreich geändert worden!");
                                    messageType = MessageBoxDefines.MB_ICONINFORMATION | MessageBoxDefines.MB_OK;
                                }
                                else
                                {
                                    // A non-zero COM result is routed to the catch so it shows the
                                    // same retry message as an exception.
                                    throw new InvalidOperationException();
                                }
                            }
                            catch (Exception)
                            {
                                returnValue = -1;
                                resultMessage = arguments.Page.WebUser.GetText("PWD5009 Die Änderung des Kennwort ist fehlgeschlagen! Versuchen Sie es noch ein Mal. Ihr altes Kennwort ist gltig geblieben.");
                            }
                        }

                        // Shown after every attempt, whether it succeeded or failed, before the
                        // loop decides whether to repeat.
                        this.Message(ref arguments.Page, "", resultMessage, (int)(messageType));
                    }
                    // cancel
                    else if (retVal == -1)
                    {
                        returnValue = 1;
                    }
                    // restore
                    else if (retVal == -2)
                    {
                        returnValue = -1;
                    }
                    // Reset
                    else if (retVal == -3)
                    {
                        returnValue = 2;
                    }
                    // Logout
                    else
                    {
                        returnValue = 3;
                    }

                } while (returnValue < 0);

                // Because the setter latches, assigning Unchanged has no effect if an earlier
                // change already set Changed.
                if (returnValue == 0)
                {
                    arguments.Page.WebUser.PasswordState = PasswordState.Changed;
                }
                else
                {
                    arguments.Page.WebUser.PasswordState = PasswordState.Unchanged;
                }
                return returnValue;
            }
			private int changePassword(string old, string newOne)
			{
				return User.ChangePassword(old, newOne);
			}

			/// <summary>
			/// The FileDialog page returns the chosen path as a string.
			/// </summary>
			public string Upload(ref RenderablePage currentPage, string title, string message, string path, string extension, Compass2000Server.UI_FILE_DIALOG_FLAG flags)
			{
				try
				{
					return (string)createDialog(ref currentPage, "FileDialog", title, message, path, extension, flags);
				}
				catch (Exception exception)
				{
					GlobalFunctions.logError(currentPage.WebUser, exception);
					throw;
				}
			}
			public int Message(ref RenderablePage currentPage, string title, string message, int type)
			{
				try
				{
					return (int)(createDialog(ref currentPage, "MessageDialog", title, message, type));
				}
				catch (Exception exception)
				{
					GlobalFunctions.logError(currentPage.WebUser, exception);
					throw;
				}
			}

			/// <summary>
			/// Does nothing when the action cannot be mapped. Otherwise the mapped operator is sent
			/// to every window of the application. Failures are logged against the HttpContext when
			/// Page is null, errors while logging are swallowed, and the original exception is
			/// rethrown.
			/// </summary>
			public void NotifyAction(RenderablePage Page, int action, string dbName, int RecID)
			{
				try
				{
					NotifyOperator notifyOperator = NotifyOperator.LastActiveViewOnInsert;//Any Undefinde NotifyOperator
					try
					{
						notifyOperator = Utils.getNotifyOperator(action, Page);
					}
					catch 
					{
						// if the notify cannot be mapped than we don't 
						// have to do it.
						return;
					}
			
					if (notifyOperator != NotifyOperator.LastActiveViewOnInsert)
					{
						foreach (WindowElement element in this.Application.Windows)
							element.NotifyAction(notifyOperator, dbName, RecID);
					}
				}
				catch(Exception exception)
				{
					try
					{
						if (Page == null)
							GlobalFunctions.logError(System.Web.HttpContext.Current, "NotifyAction threw exception", exception);
						else
							GlobalFunctions.logError(Page.WebUser, exception);
					}
					catch(Exception)
					{
					}

					throw;
				}
			}

			/// <summary>
			/// The first argument token names the GUI view; a second token equal to "MODAL" in any
			/// case opens the window modally.
			/// </summary>
			public void OpenWindow(ref RenderablePage currentPage, string arguments, IWebRecord record)
			{
				try
				{
					bool modal = false;
					string guiViewName = GlobalFunctions.GetNextArg(ref arguments);
					string parameter = GlobalFunctions.GetNextArg(ref arguments);
					if (parameter != null && string.Compare(parameter, "MODAL", true) == 0)
						modal = true;

					WebView view = this.Application.getWebView(guiViewName);
					ControlWindowPage.create(ref currentPage, view, record, modal);
				}
				catch (Exception exception)
				{
					GlobalFunctions.logError(currentPage.WebUser, exception);
					throw;
				}
			}
			
			/// <summary>
			/// Uses the page's own element when pIView has no wrapper, and logs and stops when the
			/// wrapper is not a WebElement. The main window is only closed; other windows are
			/// closed as "newWindow" when named ControlWindow and as "layer" otherwise, and then
			/// disposed, with modal ones marked IsCloseOwing first.
			/// </summary>
			public void CloseWindow(RenderablePage Page, Compass2000Server.IViewBase pIView)
			{
				try
				{
					WebElement element = null;
					IWebViewBase viewBase = this.Application.Types.GetViewBase(pIView);
					if (viewBase == null)
						element = Page.WebElement;
					else if (viewBase is WebElement)
						element = viewBase as WebElement;

					if (element == null)
						GlobalFunctions.logError(User, "IViewBase is of type {0} - closearchiv failed", new string[] { pIView.GetType().Name });
					else
					{
						if (element.Window is MainWindowElement)
							Page.WindowClose(element.Window, "mainWindow");
						else
						{
							if (element.Window.Name == "ControlWindow")
								Page.WindowClose(element.Window, "newWindow");
							else
								Page.WindowClose(element.Window, "layer");
							
							if (element.Window.IsModal)
								element.Window.IsCloseOwing = true;
							element.Window.Dispose();
						}
					}
				}
				catch (Exception exception)
				{
					GlobalFunctions.logError(Page.WebUser, exception);
					throw;
				}
			}

			public void Edit(ref RenderablePage currentPage, string title, string guiName, IWebRecord record, bool modal)
			{
				try
				{
					WebView view = this.Application.getWebView(guiName);
					// This view name gets the status-change dialog instead of an edit window.
					if (guiName == "IEView_StatusChange")
						createDialog(ref currentPage, "StatusChangeDialog", view, record);
					else
						EditWindowPage.create(ref currentPage, title, view, record, modal);

				}
				catch (Exception exception)
				{
					GlobalFunctions.logError(currentPage.WebUser, exception);
					throw;
				}
			}

			/// <summary>
			/// The Values result is cast to int; callers treat 0 as success.
			/// </summary>
			private int prepareFileStream(string argument, ClientFileStream stream)
			{
				ClientFileStream.Values value;
				stream.Prepare(argument, out value);
				return (int)value;
			}

			public int Choice(ref RenderablePage currentPage, string title, string question, string list, int start)
			{
				try
				{
				return (int)(createDialog(ref currentPage, "ChoiceDialog", title, question, list, start));
						}
						catch (Exception exception)
				{
					GlobalFunctions.logError(currentPage.WebUser, exception);
					throw;
				}
			}
			public Compass2000Server.UI_ASKQ_ENUM Question(ref RenderablePage currentPage, string Title, string question, string labelDefault, string label2, string label3)
			{
				try
				{
					return (Compass2000Server.UI_ASKQ_ENUM)createDialog(ref currentPage, "QuestionDialog", Title, question, labelDefault, label2, label3);
				}
				catch (Exception exception)
				{
					GlobalFunctions.logError(currentPage.WebUser, exception);
					throw;
				}
			}
			/// <summary>
			/// A null dialog result raises COMException after the try block, so that case is thrown
			/// without being logged here.
			/// </summary>
			public string Input(ref RenderablePage currentPage, string title, string message, string labelOk, string labelCancel)
			{
				string returnValue = null;
        try
        {				
				    returnValue = (string)createDialog(ref currentPage, "InputDialog", title, message, labelOk, labelCancel);
				}
				catch (Exception exception)
				{
					GlobalFunctions.logError(currentPage.WebUser, exception);
					throw;
				}
				if (returnValue == null)
					throw new System.Runtime.InteropServices.COMException("No return value in InputDialog");

				return returnValue;
			}

			/// <summary>
			/// Looks up the page type by upper-cased name in DialogComponents and calls its public
			/// static create, including inherited ones, with currentPage prepended to the
			/// parameters. Reflection copies ref parameters back into the array, so arguments[0] is
			/// read back to pass on a replaced page. Exceptions thrown by create arrive wrapped in
			/// TargetInvocationException.
			/// </summary>
			private object createDialog(ref RenderablePage currentPage, string Name, params object[] parameters)
			{
				Type pageType;
				Application.DialogComponents.TryGetValue(Name.ToUpper(), out pageType);
				if (pageType == null)
					throw new System.Runtime.InteropServices.COMException("Dialog" + Name + "was not loaded");

				MethodInfo create = pageType.GetMethod("create", BindingFlags.Static | BindingFlags.FlattenHierarchy | BindingFlags.Public);
				
				object[] arguments = new object[parameters.Length+1];
				arguments[0] = currentPage;
				parameters.CopyTo(arguments, 1);

				object returnValue = create.Invoke(null, arguments);
        try
        {

				    currentPage = (RenderablePage)arguments[0];
				}
				catch (Exception exception)
				{
					GlobalFunctions.logError(this.User, "Unhandled Exception", exception);
				}

				return returnValue;
			}

			/// <summary>
			/// Handler signatures for the commands and substitutes dictionaries.
			/// </summary>
			private delegate int ExecuteCommand(CommandArguments	arguments);
			private delegate string SubstituteCommand(IWebFolder folder, IWebSelection selection, IWebRecord record, string arguments);

			/// <summary>
			/// Bundles a command's inputs into one value type that is copied into each handler.
			/// </summary>
			private struct CommandArguments 
			{
				public IWebRecord Record;
				public IWebSelection Selection;
				public IWebFolder Folder;
				public string Arguments;
				public RenderablePage Page;

				public CommandArguments(RenderablePage page, IWebRecord record, IWebSelection selection, IWebFolder folder, string arguments)
				{
					this.Page = page;
					this.Record = record;
					this.Selection = selection;
					this.Folder = folder;
					this.Arguments = arguments;
				}
			}
		}
		#endregion
	}
}
