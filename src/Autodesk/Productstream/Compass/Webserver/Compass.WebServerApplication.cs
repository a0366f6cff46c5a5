/*
 * The ASP.NET application class. At start and at every session start it checks that the registered
 * COM server is at least the minimum version. Each application instance prepares the working
 * directory and MIME configuration on its first request, and each session holds a COM
 * WebApplication. Sessions are stamped with their last request in a static table. A 15-second
 * timer scans that table and raises Session_End for any session idle past its timeout. Session_End
 * removes the table entry and disposes the session's WebUser, authentication, COM application and
 * session data.
 */
using System;
using System.Web;
using System.ComponentModel;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using System.Runtime.InteropServices;
using System.Configuration;
using System.IO;
using System.Collections.Generic;
using System.Web.SessionState;

namespace Autodesk.Productstream.Compass.Webserver {
	public class WebServerApplication: System.Web.HttpApplication {
		public const string SmartLinkStylePath = "SmartLinks/3_1_1101_1112/office";
		public const string SmartLinkStyleFileWithoutExtension = "office";
		public const string SmartLinkToolbarStylePath = "SmartLinks/3_1_1101_1112/toolbar";
		public const string SmartLinkToolbarStyleFileWithoutExtension = "toolbar";
		/// <summary>
		/// These flags are per instance: ASP.NET creates several HttpApplication objects, and each
		/// one runs the setup in Application_BeginRequest once.
		/// </summary>
		private bool workDirectorySet = false;
		private bool mimeConfigurationSet = false;
		private static List<WebUser> _currentWebUsers = new List<WebUser>(); // of all application instances
		// Mono's InProc store never raises Session_End when a session times out: the sessions in use,
		// with their last request, are ended here through the runtime once idle for their timeout.
		private static Dictionary<string, KeyValuePair<IHttpSessionState, DateTime>> _sessionsInUse = new Dictionary<string, KeyValuePair<IHttpSessionState, DateTime>>();
		private static System.Threading.Timer _sessionTimeouts;

		[DllImport( "ole32.dll", EntryPoint = "CoFreeUnusedLibraries" )]
		private static extern void CoFreeUnusedLibraries();

		public WebServerApplication() {
			InitializeComponent();
		}

		public void AddWebUser( WebUser user ) {
			lock( _currentWebUsers ) _currentWebUsers.Add( user );
		}

		public void RemoveWebUser( WebUser user ) {
			lock( _currentWebUsers ) _currentWebUsers.Remove( user );
		}

		public List<WebUser> GetWebUsers() {
			// A copy is returned, so callers can enumerate it without holding the lock while other
			// threads add or remove users.
			lock( _currentWebUsers ) return new List<WebUser>( _currentWebUsers );
		}

		protected void Application_Start( Object sender, EventArgs e ) {
			WebApplication testApp = null;

			if( testApp == null ) {
				testApp = new WebApplication();
				Version registeredVersion = new Version( testApp.Version.Replace( ",", "." ) );
				if( registeredVersion < AssemblyInfo.MinimumCompassVersion ) {
					testApp.Dispose();
					throw new ApplicationException( "The currently registered COMPASS_Server.dll does not meet the requirements for this webserver version. You need at least version: " + AssemblyInfo.MinimumCompassVersion.ToString() );
				}
				else {
					// Force app dispose
					testApp.Dispose();
					testApp = null;
					// Clean up unwanted instances (which are not disposed!?)
					GC.Collect();
					// The collection runs first, so unreferenced COM wrappers release their
					// objects before unused COM DLLs are unloaded.
					CoFreeUnusedLibraries();
				}
				this.Application["mail.administrator"] = ConfigurationManager.AppSettings["mail.administrator"];
				this.Application["mail.webmaster"] = ConfigurationManager.AppSettings["mail.webmaster"];
			}
			// Each Application_Start replaces the static timer. The first scan runs 15 seconds
			// after start, then every 15 seconds.
			_sessionTimeouts = new System.Threading.Timer( endTimedOutSessions, null, 15000, 15000 );
		}

		protected void Application_PostAcquireRequestState( Object sender, EventArgs e ) {
			IHttpSessionState session = SessionStateUtility.GetHttpSessionStateFromContext( Context );
			if( session != null ) {
				// The entry is keyed by SessionID, so each request overwrites the previous
				// timestamp for its session.
				lock( _sessionsInUse ) _sessionsInUse[session.SessionID] = new KeyValuePair<IHttpSessionState, DateTime>( session, DateTime.Now );
			}
		}

		private static void endTimedOutSessions( object state ) {
			List<IHttpSessionState> timedOut = new List<IHttpSessionState>();
			lock( _sessionsInUse ) {
				// The loop works on a copy of the values because entries are removed inside it.
				foreach( KeyValuePair<IHttpSessionState, DateTime> use in new List<KeyValuePair<IHttpSessionState, DateTime>>( _sessionsInUse.Values ) ) {
					// Timeout is in minutes, e.g. a 20-minute session last stamped at 10:00 is
					// ended on the first scan after 10:20.
					if( use.Value.AddMinutes( use.Key.Timeout ) < DateTime.Now ) {
						_sessionsInUse.Remove( use.Key.SessionID );
						timedOut.Add( use.Key );
					}
				}
			}
			// Session_End is raised outside the lock, because the Session_End handler takes the
			// same lock to remove the entry.
			foreach( IHttpSessionState session in timedOut ) {
				SessionStateUtility.RaiseSessionEnd( session, null, EventArgs.Empty );
			}
		}

		protected void Session_Start( Object sender, EventArgs e ) {
			// An application already stored in the session is reused; otherwise a new one is
			// created and checked against the minimum version.
			WebApplication app = Session["CompassApplication"] as WebApplication;
			if( app == null ) {
				app = new WebApplication();
				Version registeredVersion = new Version( app.Version.Replace( ",", "." ) );
				if( registeredVersion < AssemblyInfo.MinimumCompassVersion ) {
					app.Dispose();
					throw new ApplicationException( "The currently registered COMPASS_Server.dll does not meet the requirements for this webserver version. You need at least version: " + AssemblyInfo.MinimumCompassVersion.ToString() );
				}
			}
			Session.Add( "CompassApplication", app );
		}

		protected void Application_BeginRequest( Object sender, EventArgs e ) {
			if( workDirectorySet && mimeConfigurationSet ) {
				return;
			}

			string appPath = Request.PhysicalApplicationPath;
			if( !workDirectorySet ) {
				// This defines CommonAppData so that the program.work setting can refer to
				// %CommonAppData% when it is expanded.
				Environment.SetEnvironmentVariable( "CommonAppData", Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ) );
				String workPath = Environment.ExpandEnvironmentVariables( ConfigurationManager.AppSettings["program.work"] );
				try {
					// The current directory is process-wide, so this moves it for every
					// application instance. Application_End later deletes the subfolders of that
					// directory.
					if( workPath != Directory.GetCurrentDirectory() ) {
						bool exists = false;
						if( !( exists = Directory.Exists( workPath ) ) ) {
							Directory.CreateDirectory( workPath );
						}
						if( exists || Directory.Exists( workPath ) ) {
							Directory.SetCurrentDirectory( workPath );
						}
						else {
							throw new ApplicationException();
						}
					}
				}
				catch( Exception ) {
					// Any failure, including the bare exception above, is turned into one message
					// that names the path.
					throw new ApplicationException( "Could not create work directory " + workPath + " please attempt to create manually" );
				}
				this.Application.Add( "CompassAppWorkPath", workPath );
				workDirectorySet = true;
			}
			if( !mimeConfigurationSet ) {
				MimeConfiguration mimeConfiguration = new MimeConfiguration( Path.Combine( appPath, "mimetypes.config" ) );
				this.Application.Add( "MimeConfiguration", mimeConfiguration );
				mimeConfigurationSet = true;
			}
		}

		protected void Application_EndRequest( Object sender, EventArgs e ) {
		}

		protected void Application_AuthenticateRequest( Object sender, EventArgs e ) {
		}

		protected void Application_Error( Object sender, EventArgs e ) {
			if( Context == null ) {
				return;
			}

			foreach( Exception error in Context.AllErrors ) {
				// The inner exception is logged when present, since page errors commonly arrive
				// wrapped in an outer exception.
				GlobalFunctions.logError( Context, "An unhandled exception occured", error.InnerException == null ? error : error.InnerException );
			}
		}

		protected void Session_End( Object sender, EventArgs e ) {
			// The entry is removed first, so the timer does not raise Session_End again for this
			// session.
			lock( _sessionsInUse ) _sessionsInUse.Remove( Session.SessionID );
			WebUser user = WebUser.Find( Session );
			if( user != null ) {
				Session.Remove( "WebUser" );
				user.Dispose();
			}
			// If one cleanup step fails, the steps after it are skipped and the failure is not
			// reported.
			try {
				Utils.disposeAuthentification();
				disposeCompassApplication();
				Utils.disposeSession( Session );
			}
			catch( Exception ) {
			}
		}

		private void disposeCompassApplication() {
			WebApplication compassApplication = Session["CompassApplication"] as WebApplication;
			if( compassApplication != null ) {
				Session.Remove( "CompassApplication" );
				compassApplication.Dispose();
			}
		}

		protected void Application_End( Object sender, EventArgs e ) {
			// No session exists here (HttpApplication.Session throws); each session's application went in Session_End.
			GC.Collect();

			// Trying to delete the temp dirs
			string[] subFolders = Directory.GetDirectories( Directory.GetCurrentDirectory() );

			foreach( string subFolder in subFolders ) {
				try {
					Utils.deleteDirectory( subFolder );
				}
				catch( Exception ) {
				}
			}
		}

		#region Web Form Designer generated code

		private void InitializeComponent() {
		}
		#endregion
	}
}
