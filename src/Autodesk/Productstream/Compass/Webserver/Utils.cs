/*
 * Static helpers for the web server's pages. They parse bool, date, color and font settings from
 * strings, and keep each user's page size in session and a cookie. They turn icon files into PNG
 * thumbnails in the web image folder and return their URLs, falling back to a fixed icon when a
 * conversion fails. They tear down a user and session at logout, put localized text into controls
 * from a language XML file, and provide file, stream, lock and stack-trace helpers. The only state
 * the class holds is BorderColor and its cached HTML string; the image helpers chain path lookup,
 * stale-file deletion, conversion and fallback.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Threading;
using Image = System.Drawing.Image;

namespace Autodesk.Productstream.Compass.Webserver {
	/// <summary>
	/// Every member is static, and nothing here is created per request.
	/// </summary>
	public class Utils {

		/// <summary>
		/// Imported from ole32 so that disposeSession can ask COM to unload DLLs whose objects have
		/// all been released.
		/// </summary>
		[DllImport("ole32.dll")]
		private static extern void CoFreeUnusedLibraries();

		public const string HTML_BLANK = "&nbsp;";

		/// <summary>
		/// Icon that getImageUrl retries with when a requested icon cannot be turned into a PNG; a
		/// failure on this name itself ends the retries.
		/// </summary>
		private const string fallbackImage = "empty.ico";
		/// <summary>
		/// Changing BorderColor after HtmlBorderColor has first been read does not alter that
		/// string, because the string is built once and kept.
		/// </summary>
		public static Color BorderColor = Color.FromArgb(127, 157, 185);
		static string _htmlBorderColor = null;
		public static string HtmlBorderColor
		{
			get
			{
				if(_htmlBorderColor == null)
				{
					// With the default color (127, 157, 185) this yields "rgb(127,157,185)".
					_htmlBorderColor = string.Format("rgb({0},{1},{2})",
						BorderColor.R, BorderColor.G, BorderColor.B);
				}
				return _htmlBorderColor;
			}
		}


		/// <summary>
		/// Only 1 counts as true; 0, 2 and -1 all give false.
		/// </summary>
		public static bool validateBoolValue(int value) {

			if (value == 1) {
				return true;
			} else {
				return false;
			}
		}


		/// <summary>
		/// Text is tried first as "true" or "false" in any letter case, then as an integer; "yes"
		/// ends in ArgumentException and null in ArgumentNullException.
		/// </summary>
		public static bool validateBoolValue(string value) {

			if (value == null) { 
				throw new ArgumentNullException("validateBoolValue needs non empty string to interpret"); 
			}

			if (string.Compare( value, "TRUE", true ) == 0) {
				return true;
			}
			if (string.Compare( value, "FALSE", true ) == 0) {
				return false;
			}
			try {
				// The integer goes through the int overload, so "1" is true while "0" and "7" are
				// false; a format or overflow error becomes ArgumentException carrying the value.
				return Utils.validateBoolValue(Convert.ToInt32(value));
			} catch (Exception) {
				throw new ArgumentException("Value '" + value + "' is not bool or int");
			}
		}


		/// <summary>
		/// ArgumentNullException derives from ArgumentException, so a null value also yields
		/// defaultValue here, as does any unparsable text.
		/// </summary>
		public static bool validateBoolValue(string value, bool defaultValue) {
			try {
				return validateBoolValue(value);
			} catch (ArgumentException) {
				return defaultValue;
			}
		}


		/// <summary>
		/// Helper to convert Compass Date Time values to strings
		/// </summary>
		/// <param name="value">Value to format</param>
		/// <returns>The value as a string</returns>
		public static string convertToString(DateTime value) {
			// The "d" pattern writes the short date of the current thread's culture and drops the
			// time of day.
			return value.ToString("d");
		}


		/// <summary>
		/// A value that matches none of the cases listed yields the empty string.
		/// </summary>
		public static string convertToString(ThreadState state) {
			string retVal = string.Empty;
			switch (state) {
			case ThreadState.Aborted:
				retVal = "Aborted";
				break;
			case ThreadState.AbortRequested:
				retVal = "Abort requested";
				break;
			case ThreadState.Background:
				retVal = "Background";
				break;
			case ThreadState.Running:
				retVal = "Running";
				break;
			case ThreadState.Stopped:
				retVal = "Stopped";
				break;
			case ThreadState.StopRequested:
				retVal = "Stop requested";
				break;
			case ThreadState.Suspended:
				retVal = "Suspended";
				break;
			case ThreadState.SuspendRequested:
				retVal = "Suspend requested";
				break;
			case ThreadState.Unstarted:
				retVal = "Unstarted";
				break;
			case ThreadState.WaitSleepJoin:
				retVal = "Wait|Sleep|Join";
				break;
			}
			return retVal;
		}


		/// <summary>
		/// Helper to convert Compass Date Time values to strings
		/// </summary>
		/// <param name="value">Value to format</param>
		/// <returns>The value as a string</returns>
		public static string convertToString(DateTime value, System.Globalization.CultureInfo culture) {
			// Same short-date format, taken from the given culture instead of the thread's.
			return value.ToString("d", culture);
		}


		/// <summary>
		/// The 1x1 bitmap exists only to supply a Graphics to measure with; the width is in pixels
		/// for Tahoma 8pt bold, with the fraction cut off.
		/// </summary>
		public static int GetTextWidth(string str) {
			using (Bitmap objBitmap = new Bitmap(1, 1))
			using (System.Drawing.Graphics objGraphics = System.Drawing.Graphics.FromImage(objBitmap))
			using (Font objFont = new Font("Tahoma", 8, FontStyle.Bold, GraphicsUnit.Point)) {
				SizeF stringSize = objGraphics.MeasureString(str, objFont);
				return (int)stringSize.Width;
			}
		}


		/// <summary>
		/// The caller owns font and must dispose it; only the bitmap and Graphics are disposed
		/// here.
		/// </summary>
		public static int GetTextWidth(string str, Font font) {
			using (Bitmap bmp = new Bitmap(1, 1))
			using (System.Drawing.Graphics gph = System.Drawing.Graphics.FromImage(bmp)) {
				SizeF strSize = gph.MeasureString(str, font);
				return (int)strSize.Width;
			}
		}


		/// <summary>
		/// Null or empty input gives midnight of today, with no exception.
		/// </summary>
		public static DateTime convertToDateTime(string value) {

			DateTime retVal = DateTime.Today;

			if (value == null || value.Length == 0) {
				return retVal;
			}

			// "0" becomes DateTime.MinValue. Any exception on this path, including a tick count
			// outside DateTime's range, sends the text on to DateTime.Parse, and Parse's own
			// exceptions reach the caller.
			try {
				// integers are saved as compass date times
				// just convert to long and create new datetime
				long ticks = Convert.ToInt64(value);
				retVal = new DateTime(ticks);
			} catch (Exception) {
				// in that case it should be a date string (created with DateTime.ToString() )
				retVal = DateTime.Parse(value);
			}

			return retVal;
		}


		/// <summary>
		/// Culture is used only when the text is parsed as a date string; a numeric value is still
		/// read as raw ticks.
		/// </summary>
		public static DateTime convertToDateTime(string value, System.Globalization.CultureInfo culture) {

			DateTime retVal = DateTime.Today;

			if (value == null || value.Length == 0) {
				return retVal;
			}

			try {
				// integers are saved as compass date times
				// just convert to long and create new datetime
				long ticks = Convert.ToInt64(value);
				retVal = new DateTime(ticks);
			} catch (Exception) {
				// in that case it should be a date string (created with DateTime.ToString() )
				retVal = DateTime.Parse(value, culture);
			}

			return retVal;
		}


		public static string BackupFile(string sourceFilePath, string backupDirectory) {
			// For a source "a.txt" this first tries "a.txt.bak" inside backupDirectory.
			string backupFilePath = Path.Combine( backupDirectory, Path.GetFileName(sourceFilePath) + ".bak" ); // ".bak"
			bool done = false;

			// A failure other than a taken name, such as a missing source file, leaves this loop
			// with its exception.
			while( !done ) {
				try {
					// File.Move throws IOException when the target name already exists, which is
					// what drives the retry below.
					File.Move( sourceFilePath, backupFilePath ); // move but not overwrite
				} catch (PathTooLongException) {
					// rethrow silently
					throw;
				} catch (Exception ex) {
					// Each failed attempt is logged, including the ones that are then retried
					// under a longer name.
					Compass.Webserver.ComInterop.GlobalFunctions.logError(HttpContext.Current, "Error backing up file " + sourceFilePath + " to " + backupFilePath, ex);
					// Only a name that is taken is retried, one character longer; any other
					// failure is passed on.
					if (!File.Exists(backupFilePath))
						throw;
					// Repeated clashes give "a.txt.bak_", then "a.txt.bak__", and so on, one
					// underscore per attempt.
					backupFilePath += "_"; // ".bak_"
					continue;
				}
				done = true;
			}

			// The path actually used is returned, since it can differ from the first name tried.
			return backupFilePath;
		}


		/// <summary>
		/// The datasync runs first, so the refresh that follows works on the state it has just
		/// pulled in.
		/// </summary>
		public static void processPendingRefreshs(WebUserApplication application) {
			application.User.DbDatasync(); // see if anything has changed
			application.DoRefresh(); // do actual refresh
		}


		/// <summary>
		/// Same sequence, but only the given view is refreshed instead of the whole application.
		/// </summary>
		public static void processPendingRefreshs(Compass.Webserver.ComInterop.IWebViewBase viewBase, WebUserApplication application) {
			application.User.DbDatasync(); // see if anything has changed
			viewBase.DoRefresh(); // do actual refresh
		}


		/// <summary>
		/// Gives the file a DACL built from its folder's entries, so it carries the folder's access
		/// rules instead of its own. Errors while reading the folder's security reach the caller;
		/// errors while writing the file's security are logged against user and dropped.
		/// </summary>
		public static void resetAcl(string file, Compass.Webserver.ComInterop.WebUser user) {
			// Create a new DACL with default ACEs.
			Microsoft.Win32.Security.Dacl dacl = new Microsoft.Win32.Security.Dacl();

			Microsoft.Win32.Security.SecurityDescriptor secDescInheritedFromParentFolder
				= Microsoft.Win32.Security.SecurityDescriptor.GetFileSecurity(
				Path.GetDirectoryName(file), Microsoft.Win32.Security.SECURITY_INFORMATION.DACL_SECURITY_INFORMATION);

			Microsoft.Win32.Security.Dacl parentFolderDACL = secDescInheritedFromParentFolder.Dacl;
			Microsoft.Win32.Security.Ace ace = null;
			Microsoft.Win32.Security.AceAccess aceAccess = null;

			// Each of the folder's ACEs is copied with its SID and access mask, re-added as an
			// allowed entry flagged as inherited.
			for( int i = 0; i < parentFolderDACL.AceCount; ++i ) {
				ace = parentFolderDACL.GetAce(i);
				aceAccess = new Microsoft.Win32.Security.AceAccessAllowed(ace.Sid, ace.AccessType, Microsoft.Win32.Security.AceFlags.INHERITED_ACE);
				dacl.AddAce(aceAccess);
			}

			// Set the file security to the new access rights
			try {
				// Create SecurityDescriptor for obtaining this DACL.
				Microsoft.Win32.Security.SecurityDescriptor sdExplicitACLSet
					= Microsoft.Win32.Security.SecurityDescriptor.GetFileSecurity(file, Microsoft.Win32.Security.SECURITY_INFORMATION.DACL_SECURITY_INFORMATION);

				sdExplicitACLSet.SetDacl(dacl, true);

				// Only the DACL part of the descriptor is written; the owner and other parts of
				// the file's security are left as they are.
				sdExplicitACLSet.SetFileSecurity(file, Microsoft.Win32.Security.SECURITY_INFORMATION.DACL_SECURITY_INFORMATION);
				sdExplicitACLSet.Dispose();
			} catch (Exception ex) {
				Compass.Webserver.ComInterop.GlobalFunctions.logError(user, "Could not set file security for " + file, ex);
			}

		}


		/// <summary>
		/// Reads HttpContext.Current, so it only works on a thread that is serving a request.
		/// </summary>
		public static int getPaging() {
			HttpContext context = HttpContext.Current;
			return getPaging(context.Request, context.Session);
		}


		public static int getPaging(Page page) {
			return getPaging(page.Request, page.Session);
		}


		/// <summary>
		/// Page size is looked up in this order: session value, request cookie, the
		/// "user.defaultonpage" app setting, then 10. The key is the user's ID followed by
		/// PagingDefines.itemsOnPage, so each user has an entry of their own.
		/// </summary>
		public static int getPaging(HttpRequest request, HttpSessionState session) {
			int itemsOnPage = 10;
			string cookieName = Autodesk.Productstream.Compass.Webserver.ComInterop.WebUser.Find(session).UserID + Autodesk.Productstream.Compass.Webserver.UI.Pages.PagingDefines.itemsOnPage;
			string sessionValue = Convert.ToString(session.Contents[cookieName]);

			// Convert.ToString turns a missing session entry into the empty string, so both null
			// and empty mean "not yet in session".
			if (sessionValue == null || sessionValue == string.Empty) {
				HttpCookie itemCookie = request.Cookies[cookieName];
				if (itemCookie == null) {
					/* default items on page for new users: */
					string paging = System.Configuration.ConfigurationManager.AppSettings["user.defaultonpage"];

					if (paging == null || paging.Length == 0) {
						itemsOnPage = 10;    /* Defaulting */
					} else {
						// A non-numeric setting throws FormatException here, and the exception
						// reaches the caller.
						itemsOnPage = Convert.ToInt32(paging);
					}

					itemCookie = new HttpCookie(cookieName, itemsOnPage.ToString());
					request.Cookies.Add(itemCookie);
				} else { /* cookie is there */
					itemsOnPage = Convert.ToInt32(itemCookie.Value);
				}

				// Once stored in session, later calls take the session branch and skip the cookie
				// and config lookups.
				session.Contents.Add(cookieName, itemsOnPage);

			} else { /* sessionValue != null */

				HttpCookie cookie = request.Cookies[cookieName];
				if (cookie == null) {
					cookie = new HttpCookie(cookieName, itemsOnPage.ToString());
					request.Cookies.Add(cookie);
				}

				// When session holds a value, it decides the result even if a cookie with a
				// different number exists.
				itemsOnPage = Convert.ToInt32(sessionValue);
			}
			return itemsOnPage;
		}


		/// <summary>
		/// For "report.pdf" the extension ".pdf" is looked up; with no extension, or no mapping for
		/// it, the response's content type stays as it was.
		/// </summary>
		public static void setContentType(HttpContext context, string filePath) {

			string extension = System.IO.Path.GetExtension(filePath);
			if (extension != null && extension.Length > 0) {
				extension = Utils.getMimeType(extension);
				if (extension != null && extension.Length > 0) {
					context.Response.ContentType = extension;
				}
			}

		}


		public static void setContentType(string filePath) {
			setContentType(HttpContext.Current, filePath);
		}


		/// <summary>
		/// Expects a MimeConfiguration object stored earlier in application state under
		/// "MimeConfiguration".
		/// </summary>
		public static string getMimeType(HttpContext context, string extension) {

			// Every leading dot is stripped, so ".png" and "..png" both look up "png".
			extension = extension.TrimStart(".".ToCharArray());

			MimeConfiguration mimes = (MimeConfiguration)context.Application["MimeConfiguration"];

			return mimes.getMimeType(extension);
		}


		public static string getMimeType(string extension) {
			return getMimeType(HttpContext.Current, extension);
		}


		/// <summary>
		/// Maps numeric notify codes to NotifyOperator values, for example 103 to UpdateInternal
		/// and 1025 to ForceRefresh.
		/// </summary>
		public static Autodesk.Productstream.Compass.Webserver.ComInterop.NotifyOperator getNotifyOperator(int operation, Autodesk.Productstream.Compass.Webserver.UI.Pages.RenderablePage Page) {
			ArgumentException ex;

			switch (operation) {
			case 1: return Autodesk.Productstream.Compass.Webserver.ComInterop.NotifyOperator.Delete;
			case 2: return Autodesk.Productstream.Compass.Webserver.ComInterop.NotifyOperator.Insert;
			case 3: return Autodesk.Productstream.Compass.Webserver.ComInterop.NotifyOperator.Update;
			case 4: return Autodesk.Productstream.Compass.Webserver.ComInterop.NotifyOperator.CheckObligatory;
			case 10: return Autodesk.Productstream.Compass.Webserver.ComInterop.NotifyOperator.Invalidate;
			case 20: return Autodesk.Productstream.Compass.Webserver.ComInterop.NotifyOperator.ShowMaster;
			case 103: return Autodesk.Productstream.Compass.Webserver.ComInterop.NotifyOperator.UpdateInternal;
			case 1024: return Autodesk.Productstream.Compass.Webserver.ComInterop.NotifyOperator.LastActiveViewOnInsert;
			case 1025: return Autodesk.Productstream.Compass.Webserver.ComInterop.NotifyOperator.ForceRefresh;
			// An unknown code such as 5 is logged and then thrown as ArgumentException. Errors
			// raised by the logging itself are dropped, so the caller always sees this
			// ArgumentException.
			default: ex = new ArgumentException("NotifyOperator " + operation + " not recognized");
				try {
					if (Page == null) {
						Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.logError(HttpContext.Current, "Could not get notify operator", ex);
					} else {
						Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.logError(Page.WebUser, ex.Message);
					}
				} catch (Exception) { }
				throw ex;
			}
		}


		/// <summary>
		/// Stores the page size under the same per-user key that getPaging reads, both in session
		/// and in a cookie that expires one year from today.
		/// </summary>
		public static void setPaging(int itemsOnPage, Page page) {

			HttpResponse response = page.Response;
			HttpSessionState session = page.Session;

			HttpCookie cookie = null;
			string name = Autodesk.Productstream.Compass.Webserver.ComInterop.WebUser.Find(session).UserID + Autodesk.Productstream.Compass.Webserver.UI.Pages.PagingDefines.itemsOnPage;

			if ((cookie = response.Cookies[name]) != null) {
				cookie.Value = itemsOnPage.ToString();
				cookie.Expires = DateTime.Today.AddYears(1);

			} else {
				cookie = new HttpCookie(name, itemsOnPage.ToString());
				cookie.Secure = false;
				cookie.Expires = DateTime.Today.AddYears(1);
				response.Cookies.Add(cookie);
			}

			// Kept as a string; getPaging converts it back with Convert.ToInt32, so the next
			// getPaging call returns this number.
			session.Contents[name] = itemsOnPage.ToString();
		}


		public static void logoutSilent(Page webPage) {
			if (webPage == null) {
				// Called on a server call's worker thread: the request's page logs out when it ends.
				Page page = (Page)HttpContext.Current.Handler;
				// The handler is cast to Page, so this deferred path only works while a Page is
				// serving the request.
				page.Unload += delegate { logoutSilent(page); };
				return;
			}
			// The user is disposed first, then the session's application object, and then the rest
			// of the session.
			disposeUser(webPage);
			disposeSession(webPage.Session);

		}


		static void disposeUser(Autodesk.Productstream.Compass.Webserver.ComInterop.WebUser user) {
			if (user != null) user.Dispose();
		}


		/// <summary>
		/// BasePage exposes its WebUser directly; any other page falls back to WebUser.Find. A null
		/// user is skipped.
		/// </summary>
		static void disposeUser(Page webPage) {

			Autodesk.Productstream.Compass.Webserver.UI.Pages.BasePage bPage = webPage as Autodesk.Productstream.Compass.Webserver.UI.Pages.BasePage;
			if (bPage == null) {
				disposeUser(Autodesk.Productstream.Compass.Webserver.ComInterop.WebUser.Find(webPage));
			} else {
				disposeUser(bPage.WebUser);
			}
		}


		public static void disposeSession(HttpSessionState session) {

			if (session == null) return;

			// The application object is taken out of the session and disposed by itself before the
			// remaining entries are cleared.
			Autodesk.Productstream.Compass.Webserver.ComInterop.WebApplication app = session["CompassApplication"] as Autodesk.Productstream.Compass.Webserver.ComInterop.WebApplication;
			session.Remove("CompassApplication");
			if (app != null) app.Dispose();

			session.RemoveAll();
			session.Abandon();
			// A forced collection comes just before CoFreeUnusedLibraries, which unloads COM DLLs
			// that report no objects still in use.
			GC.Collect(); // more fun
			CoFreeUnusedLibraries(); // more fun
		}

		public static void disposeAuthentification() {
			try {
				// SignOut errors are dropped so that a logout sequence can carry on.
				FormsAuthentication.SignOut();
			} catch (Exception) { }
		}

		/// <summary>
		/// Each channel is complemented bitwise, for example (127, 157, 185) becomes (128, 98, 70);
		/// the three-argument FromArgb makes the result fully opaque.
		/// </summary>
		public static System.Drawing.Color invertColor(System.Drawing.Color color) {
			return Color.FromArgb(
				(byte)~(color.R),
				(byte)~(color.G),
				(byte)~(color.B));
		}

		/// <summary>
		/// The image folder comes from WebUser.ImagePath, resolved from the application root.
		/// </summary>
		private static string getWebImageUrl(UserControl control) {
			return ResolveApplicationUrl(control, Autodesk.Productstream.Compass.Webserver.ComInterop.WebUser.ImagePath);
		}

		private static string getWebImageUrl(Page page) {
			return ResolveApplicationUrl(page, Autodesk.Productstream.Compass.Webserver.ComInterop.WebUser.ImagePath);
		}

		/// <summary>
		/// Resolves a url relative to the application's root
		/// </summary>
		/// <param name="control">User control which will host the returned url</param>
		/// <param name="url">url to resolve</param>
		/// <returns>Fully qualified url to use inside an html document hosted by control</returns>
		public static string ResolveApplicationUrl(UserControl control, string url) {
			// ResolveClientUrl makes the URL relative to where the control itself is located.
			return control.ResolveClientUrl(GetApplicationUrl(url));
		}

		/// <summary>
		/// Resolves a url relative to the application's root
		/// </summary>
		/// <param name="control">Page which will host the returned url</param>
		/// <param name="url">url to resolve</param>
		/// <returns>Fully qualified url to use inside an html document hosted by control</returns>
		public static string ResolveApplicationUrl(Page control, string url) {
			return control.ResolveClientUrl(GetApplicationUrl(url));
		}

		/// <summary>
		/// "img" and "/img" both give "~/img", which ResolveClientUrl treats as starting at the
		/// application root.
		/// </summary>
		public static string GetApplicationUrl(string url)
		{
			return "~" + RootUrl(url);
		}

		/// <summary>
		/// The image file name is joined to the folder URL with "/".
		/// </summary>
		public static string getWebImageUrl(string webImage, UserControl control)
		{			
			return getWebImageUrl(control) + "/" + webImage;
		}

		public static string getWebImageUrl(string webImage, Page page)
		{
			return getWebImageUrl(page) + "/" + webImage;
		}

		/// <summary>
		/// Returns the URL of a size x size PNG made from the named icon, creating the PNG on
		/// demand and reusing it while it is newer than the icon. Any failure returns the fallback
		/// icon's URL instead.
		/// </summary>
		public static string getImageUrl(string sourceImageName, int size,
			Page page, Autodesk.Productstream.Compass.Webserver.ComInterop.WebUser user) {

			string webImageUrl = null;
			Image sourceImage = null;

			try {

				string sourceImagePath = getImagePath(sourceImageName, user);

				try {

					// For "part.ico" at size 16 the PNG is named "part_16.png".
					webImageUrl = Path.GetFileNameWithoutExtension(sourceImagePath) +
						"_" + size + ".png";

					webImageUrl = getWebImageUrl(webImageUrl, page);
					string webImagePath = null;
					// Without a page, the current request maps the URL to a disk path.
					if (page == null) {
						webImagePath = HttpContext.Current.Request.MapPath(webImageUrl);
					} else {
						webImagePath = page.Request.MapPath(webImageUrl);
					}

					// A PNG older than its icon is deleted first, so the existence check below
					// regenerates it.
					deleteOutdatedWebImage(sourceImagePath, webImagePath, user);

					if (!File.Exists(webImagePath)) {

						sourceImage = getImage(sourceImagePath, size, size);
						// A missing icon file makes getImage return null rather than throw, so
						// this case returns null and does not fall back.
						if (sourceImage == null) {
							webImageUrl = null;
						} else {
							convertToWebImage(sourceImage, webImagePath, new Rectangle(0, 0, size, size), user);
						}
					}

				} catch (OutOfMemoryException ex) {

					// GDI+ reports unsupported image formats as OutOfMemoryException; after
					// logging, the rethrow reaches the outer catch, which falls back.
					Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.logError(user, "GDI+ does not support image format in file " + sourceImagePath, ex.GetBaseException());
					throw;
				}

			} catch (Exception ex) {
				// The fallback is tried once. If the fallback icon fails too, the error is logged
				// and whatever webImageUrl held when the failure happened is returned, which may
				// be null.
				if (sourceImageName != fallbackImage) {
					return getImageUrl(fallbackImage, size, page, user);
				} else {
					Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.logError(user, "Unhandled Exception if sourceImageName == fallbackImage", ex);
				}
			} finally {
				// This also runs after a fallback call has returned, so the bitmap is disposed on
				// every path.
				if (sourceImage != null) sourceImage.Dispose();
			}          

			return webImageUrl;
		}

		/// <summary>
		/// The file name comes from the Image's hash code, so the same instance at the same size
		/// reuses one PNG. The file is written again on each call, as another image may have had
		/// the same hash code.
		/// </summary>
		public static string getImageUrl(Image image, int size, Page page, Autodesk.Productstream.Compass.Webserver.ComInterop.WebUser user) {

			if (image == null) {
				return null;
			}

			string webImageUrl = null;
			System.Drawing.Rectangle size_rect;
			string webImagePath;

			try {

				size_rect = new System.Drawing.Rectangle(0, 0, size, size);
				// A hash code alone names the file, so any two images with equal hash codes at
				// equal sizes share one path.
				webImageUrl = image.GetHashCode() + "_" + size + ".png";
				webImageUrl = getWebImageUrl(webImageUrl, page);                
				webImagePath = page.Request.MapPath(webImageUrl);

				convertToWebImage(image, webImagePath, size_rect, user);

			} catch (Exception) {
				return getImageUrl(fallbackImage, size, page, user);
			}

			return webImageUrl;
		}


		public static string getImagePath(string compassImageName, Autodesk.Productstream.Compass.Webserver.ComInterop.WebUser user) {
			// With PRGPATH set to "X", the icon "part.ico" is looked for at "X\Icons\part.ico".
			return user.GetEnv("PRGPATH") + @"\Icons\" + compassImageName;
		}

		/// <summary>
		/// Returns a bitmap the caller owns and must dispose, or null when the file does not exist;
		/// a file that is not a valid icon throws.
		/// </summary>
		public static Image getImage(string compassImagePath, int width, int height) {

			if (File.Exists(compassImagePath)) {
				// The sized Icon constructor picks the icon's image closest to the requested size,
				// and both Icon objects are disposed after conversion.
				using (Icon file = new Icon(compassImagePath))
				using (Icon icon = new Icon(file, width, height))
					return icon.ToBitmap();
			} else {
				return null;
			}
		}


		/// <summary>
		/// Only builds the URL, using the same naming as getImageUrl(Image, ...), and writes no
		/// file; the URL leads to an image only after that overload has written one.
		/// </summary>
		public static string getIconImageUrl(Image image, int size, Page page, Autodesk.Productstream.Compass.Webserver.ComInterop.WebUser user) {

			string webIconUrl;

			webIconUrl = image.GetHashCode() + "_" + size + ".png";
			webIconUrl = getWebImageUrl(webIconUrl, page);

			return webIconUrl;
		}


		/// <summary>
		/// Nothing happens unless both files exist and the destination was written earlier than the
		/// source. Delete errors are only logged, so an outdated PNG can stay and be reused.
		/// </summary>
		public static void deleteOutdatedWebImage(string sourcePath, string destinationPath, Autodesk.Productstream.Compass.Webserver.ComInterop.WebUser user) {

			if (File.Exists(sourcePath)) {

				DateTime sourceChanged = File.GetLastWriteTimeUtc(sourcePath);
				if (File.Exists(destinationPath)) {
					if (File.GetLastWriteTimeUtc(destinationPath).CompareTo(sourceChanged) < 0) {
						try {
							File.Delete(destinationPath);
						} catch (UnauthorizedAccessException ex) {
							Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.logError(user, String.Format("Could not delete old image due to {0}:\n{1}", ex.Message, ex.StackTrace), 0);
						} catch (PathTooLongException ex) {
							Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.logError(user, String.Format("Could not delete old image due to {0}:\n{1}", ex.Message, ex.StackTrace));
						} catch (DirectoryNotFoundException ex) {
							Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.logError(user, String.Format("Could not delete old image due to {0}:\n{1}", ex.Message, ex.StackTrace));
						} catch (ArgumentNullException ex) {
							Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.logError(user, String.Format("Could not delete old image due to {0}:\n{1}", ex.Message, ex.StackTrace));
						} catch (IOException ex) {
							Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.logError(user, String.Format("Could not delete old image due to {0}:\n{1}", ex.Message, ex.StackTrace));
						} catch (ArgumentException ex) {
							Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.logError(user, String.Format("Could not delete old image due to {0}:\n{1}", ex.Message, ex.StackTrace));
						} catch (NotSupportedException ex) {
							Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.logError(user, String.Format("Could not delete old image due to {0}:\n{1}", ex.Message, ex.StackTrace));
						}
					}
				}
			}
		}


		/// <summary>
		/// Scales the image to the rectangle's size and saves it to the path. The path's extension
		/// picks nothing here, because Image.Save without a format writes PNG for bitmaps. Errors
		/// are logged and passed on, so callers can fall back to another image.
		/// </summary>
		public static void convertToWebImage(Image image, string absoluteDestinationPath, Rectangle size, Autodesk.Productstream.Compass.Webserver.ComInterop.WebUser user) {
			if (image == null) { return; }

			Image thumb = null;

			try {

				// No abort callback is given, and the callback-data argument must be IntPtr.Zero.
				thumb = image.GetThumbnailImage(size.Width, size.Height, null, IntPtr.Zero);
				thumb.Save(absoluteDestinationPath);
				// The new PNG is stamped with the current time, so deleteOutdatedWebImage sees it
				// as newer than its source icon.
				File.SetLastWriteTimeUtc(absoluteDestinationPath, DateTime.Now);

			} catch (Exception ex) {
				Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.logError(user, "Unhandled Exception", ex);
				throw;
			} finally {
				if (thumb != null) thumb.Dispose();
			}
		}



		/// <summary>
		/// Strips every '&amp;' and '~', so "&amp;Save~" becomes "Save"; null input throws.
		/// </summary>
		internal static string convertToWebText(string text) {
			return text.Replace("&", "").Replace("~", "");
		}


		/// <summary>
		/// Copies from each stream's current position in 4096-byte blocks until Read returns 0;
		/// neither stream is flushed or closed here.
		/// </summary>
		public static void copyStream(Stream FromStream, Stream ToStream) {
			int bufferlen = 4096;
			byte[] buffer = new byte[bufferlen];
			int count;
			count = FromStream.Read(buffer, 0, bufferlen);
			while (count > 0) {
				ToStream.Write(buffer, 0, count);
				count = FromStream.Read(buffer, 0, bufferlen);
			}
		}


		/// <summary>
		/// Empty gives empty; "abc" with substituteComplete gives "#((abc))", and without it "abc"
		/// unchanged. Null input throws.
		/// </summary>
		public static string validateTextId(string textId, bool substituteComplete) {
			if (textId.Length == 0) {
				return string.Empty;
			} else {
				if (substituteComplete) {
					textId = "#((" + textId + "))";
				}
				return textId;
			}
		}


		/// <summary>
		/// Reads "R,G,B" text, for example "255,0,0" as red. Null, empty or "%PARENT" in any letter
		/// case gives Color.Empty.
		/// </summary>
		internal static System.Drawing.Color convertToColor(string compassColor) {
			if (compassColor == null) {
				return System.Drawing.Color.Empty;
			}
			System.Drawing.Color returnColor;
			if ((compassColor.Length > 0) && (string.Compare(compassColor, "%PARENT", true) != 0)) {
				string[] rgb = compassColor.Split(new char[] { ',' });
				try {
					// Parts beyond the third are ignored; fewer than three parts, non-numbers or
					// values outside 0 to 255 throw and are turned into Color.Empty.
					returnColor = System.Drawing.Color.FromArgb(Convert.ToInt32(rgb[0]), Convert.ToInt32(rgb[1]), Convert.ToInt32(rgb[2]));
				} catch {
					returnColor = System.Drawing.Color.Empty;
				}
			} else {
				return System.Drawing.Color.Empty;
			}
			return returnColor;
		}

		/// <summary>
		/// Converts an object to System.Drawing.Color. Empty colors are replaced by defaultCol.
		/// </summary>
		/// <param name="color">the color to convert.</param>
		/// <param name="defaultCol">Value to be used when color converts to an empty color. Can be null or an empty System.Drawing.Color.</param>
		/// <returns>the converted color.</returns>
		public static Color convertToColor(object color, object defaultCol) {
			// Both arguments are typed object, so this calls the object overload; with both empty
			// or null, the result is Color.Empty.
			Color c = convertToColor(color);
			if (c.IsEmpty) {
				c = convertToColor(defaultCol);
			}
			return c;
		}

		/// <summary>
		/// Returns the text after the last colon, so "a:b:42" gives "42", text without a colon
		/// comes back as it is, and a trailing colon gives "".
		/// </summary>
		public static string extractIDoffUniqueID(string uniqueId) {

			int idPos = uniqueId.LastIndexOf(":");
			if (idPos == -1) {
				return uniqueId;
			} else {
				uniqueId = uniqueId.Remove(0, idPos + 1);
			}
			return uniqueId;
		}

		/// <summary>
		/// Tries a Color, then a KnownColor value, then a string, and the last one that succeeds
		/// wins. Null and other types end as Color.Empty.
		/// </summary>
		public static Color convertToColor(object color) {
			Color retVal = Color.Empty;
			try {	// handle as System.Drawing.Color
				retVal = (Color)color;
			} catch (Exception) {
				try {	// handle as Enum
					retVal = Color.FromKnownColor((KnownColor)color);
				} catch (Exception) { }
			}

			// A string fails both casts above, so only this block can set the result for it.
			string str = color as string;
			if (str != null && str.Length > 0) {
				if (str.StartsWith("#")) {
					// FromArgb expects the form "AARRGGBB"
					// We assume that the given value is "#RRGGBB"
					// We therefore replace the # sign by AA to be able to work with it now
					str = str.Replace("#", "FF"); // replace # with "FF" as we assume the given color has no transparency
					try {
						// "#FF0000" becomes "FFFF0000", parsed as a packed ARGB int, which is
						// opaque red; text that is not hex leaves the result at Color.Empty.
						retVal = Color.FromArgb(int.Parse(str, System.Globalization.NumberStyles.HexNumber));
					} catch (Exception) { }
				} else {
					try {
						retVal = Color.FromName(str);
					} catch (Exception) { }
				}
			}

			return retVal;
		}


		/// <summary>
		/// The comma-separated fontString is handed to LOGFONT, turned into a Font, and copied onto
		/// fontInfo. An empty or "%PARENT" value leaves fontInfo unchanged.
		/// </summary>
		internal static void changeFontInfo(System.Web.UI.WebControls.FontInfo fontInfo, string fontString) {

			System.Drawing.Font font = null;

			if ((fontString != null) && (fontString.Length > 0) && (string.Compare(fontString, "%PARENT", true) != 0)) {
				LOGFONT lfLogFont = new LOGFONT( fontString.Split(new char[] { ',' }) );
				font = lfLogFont.ToFont();
				// SizeInPoints is rounded to a whole point, since FontUnit.Point takes an int.
				fontInfo.Size = System.Web.UI.WebControls.FontUnit.Point(Convert.ToInt32(font.SizeInPoints));
				fontInfo.Bold = font.Bold;
				fontInfo.Italic = font.Italic;
				fontInfo.Underline = font.Underline;
				fontInfo.Strikeout = font.Strikeout;
				fontInfo.Name = font.Name;
				font.Dispose();
			}
		}


		/// <summary>
		/// Takes the system menu font and converts it to a LOGFONT string, which convertToFontInfo
		/// uses as its default font string.
		/// </summary>
		internal static string getMenuFontString() {

			LOGFONT logFont = new LOGFONT();
			System.Windows.Forms.SystemInformation.MenuFont.ToLogFont(logFont);
			return logFont.ToString();
		}


		/// <summary>
		/// Empty text yields the menu font, "%PARENT" yields null, and any other text that fails to
		/// parse also yields the menu font. Null text throws.
		/// </summary>
		public static FontInfo convertToFontInfo(string fontString) {

			Style style = new Style();
			FontInfo fontInfo = style.Font;

			if (fontString.Length == 0) {
				fontString = getMenuFontString();
			} else if (string.Compare(fontString, "%PARENT", true) == 0) {
				return null;
			}
			try {
				changeFontInfo(fontInfo, fontString);
			} catch { 
				// if invalid font setting we use the default menu font. client settings are not accepted.
				changeFontInfo(fontInfo, getMenuFontString());
			}

			return fontInfo;
		}


		/// <summary>
		/// Each closeStreamSilent overload ignores null and drops any exception from closing, so it
		/// can be used in finally blocks without masking an earlier error.
		/// </summary>
		public static void closeStreamSilent(TextWriter writer) {
			if (writer == null) {
				return;
			}
			try {
				writer.Close();
			} catch (Exception) {
			}
		}


		public static void closeStreamSilent(BinaryReader reader) {
			if (reader == null) {
				return;
			}
			try {
				reader.Close();
			} catch (Exception) {
			}
		}


		public static void closeStreamSilent(Stream stream) {
			if (stream == null) {
				return;
			}
			try {
				stream.Close();
			} catch (Exception) {
			}
		}


		/// <summary>
		/// The java.io stream types are closed through their lowercase close method, with the same
		/// null and error handling.
		/// </summary>
		public static void closeStreamSilent(java.io.InputStream stream) {
			if (stream == null) {
				return;
			}
			try {
				stream.close();
			} catch (Exception) {
			}
		}


		public static void closeStreamSilent(java.io.OutputStream stream) {
			if (stream == null) {
				return;
			}
			try {
				stream.close();
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Walks the control tree depth first. Each control with an ID is matched to a child
		/// element of translateNode with that name, and the element's "text" attribute is placed
		/// into the control's text-bearing property.
		/// </summary>
		internal static void translateChildControls(Control control, XmlNode translateNode) {
			XmlNode childNode = null;

			if (translateNode == null) { return; }

			foreach (Control childControl in control.Controls) {
				// Descendants are handled before the control itself, so nested controls are
				// matched against the same translateNode.
				if (childControl.HasControls()) {
					translateChildControls(childControl, translateNode);
				}
				if (childControl.ID != null && childControl.ID.Length > 0) {
					childNode = translateNode.SelectSingleNode("child::" + childControl.ID);
					if (childNode != null) {
						try {
							// BaseValidator derives from Label, so it must be tested first;
							// otherwise validators would get Text instead of ErrorMessage. An
							// element without a "text" attribute sets the property to null.
							if (childControl is BaseValidator) {
								((BaseValidator)childControl).ErrorMessage = getNodeText(childNode);
							} else if (childControl is Button) {
								((Button)childControl).Text = getNodeText(childNode);
							} else if (childControl is Label) {
								((Label)childControl).Text = getNodeText(childNode);
							} else if (childControl is CheckBox) {
								((CheckBox)childControl).Text = getNodeText(childNode);
							} else if (childControl is System.Web.UI.WebControls.Image) {
								((System.Web.UI.WebControls.Image)childControl).AlternateText = getNodeText(childNode);
							} else if (childControl is RadioButton) {
								((RadioButton)childControl).Text = getNodeText(childNode);
							} else if (childControl is TextBox) {
								((TextBox)childControl).Text = getNodeText(childNode);
							} else if (childControl is HyperLink) {
								((HyperLink)childControl).Text = getNodeText(childNode);
							} else if (childControl is HtmlGenericControl) {
								((HtmlGenericControl)childControl).InnerText = getNodeText(childNode);
							} else if (childControl is HtmlAnchor) {
								((HtmlAnchor)childControl).InnerText = getNodeText(childNode);
							}
						} catch (NullReferenceException ex) {
							// Only NullReferenceException is caught and logged; any other error
							// stops the walk and reaches the caller.
							Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.logStaticError("Unhandled Exception (translateChildNode)" + ex.Message);
						}
					}
				}
			}

		}

		/// <summary>
		/// Picks a language node in this order: the given language, then the "languageInput"
		/// request parameter, then the browser's first language, then "en". Null is returned when
		/// none matches or language.config cannot be found.
		/// </summary>
		internal static XmlNode getLanguageNode(string language, HttpRequest request, HttpServerUtility server) {

			if (language == null || language.Length == 0) {
				// Check for language input
				language = request.Params["languageInput"];
			}

			XmlDocument langXml = null;

			try {
				langXml = getLanguageConfig("language.config", server);
			} catch (FileNotFoundException ex) {
				Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.logStaticError("Unhandled Exception; returns null afterwards." + ex.Message);
			}

			if (langXml == null) {
				return null;
			}

			XmlNode langNode = getLanguageNode(language, request.UserLanguages, langXml);
			if (langNode == null) {
				// The empty array limits this lookup to the explicit "en" path.
				langNode = getLanguageNode("en", new string[0], langXml);
				if (langNode == null) {
					return null;
				}
			}

			return langNode;
		}

		/// <summary>
		/// With a missing file, FileNotFoundException reaches the caller. Malformed XML is logged
		/// and an empty document is returned, in which every language lookup finds nothing.
		/// </summary>
		internal static XmlDocument getLanguageConfig(string url, HttpServerUtility server) {
			XmlDocument xmlDoc = new XmlDocument();
			// With no resolver, external DTDs and entities referenced by the file are not fetched.
			xmlDoc.XmlResolver = null;

			try {
				xmlDoc.Load(server.MapPath(url));
			} catch (XmlException ex) {
				Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.logStaticError(String.Format("getLanuageConfig.Utils.cs: Couldn't load language config due to {0} in {1},{2}:\n{3}", ex.Message, ex.LineNumber, ex.LinePosition, ex.StackTrace));
			}
			return xmlDoc;
		}


		/// <summary>
		/// Returns the first element under "languages" that matches. A language that is not a valid
		/// culture name is logged and skipped.
		/// </summary>
		internal static XmlNode getLanguageNode(string language, string[] languageArray, XmlDocument xml) {

			System.Globalization.CultureInfo culture = null;
			XmlNode langNode = null;

			// it is possible, that an invalid language was given, in that case we continue
			if (language != null && language.Length > 0) {
				try {
					culture = new System.Globalization.CultureInfo(language, false);
					// An explicit language is matched only by its two-letter ISO name, so "de-AT"
					// looks for "de".
					langNode = xml.SelectSingleNode("//languages/" + culture.TwoLetterISOLanguageName.ToLower());
				} catch (ArgumentException) {
					Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.logStaticError("WebServer doesn't support language " + language);
				}
			}
			// Only the browser's first listed language is used, and only when the explicit
			// language found nothing.
			if (langNode == null && languageArray != null && languageArray.Length > 0) {
				language = languageArray[0].ToLower();
				try {
					culture = new System.Globalization.CultureInfo(language, false);
					// For "de-DE" this tries "de-de", then "deu", then "de".
					langNode = xml.SelectSingleNode("//languages/" + culture.Name.ToLower());
					if (langNode == null) {
						// try to get the 3 letter iso language designator
						langNode = xml.SelectSingleNode("//languages/" + culture.ThreeLetterISOLanguageName.ToLower());
						if (langNode == null) {
							// ok, try to get the 2 letter iso language designator only then
							langNode = xml.SelectSingleNode("//languages/" + culture.TwoLetterISOLanguageName.ToLower());
						}
					}
				} catch (ArgumentException) {
					Autodesk.Productstream.Compass.Webserver.ComInterop.GlobalFunctions.logStaticError("WebServer doesn't support language " + language);
				}
			}

			return langNode;
		}

		/// <summary>
		/// Attribute values are HTML-decoded, so "&amp;amp;" becomes "&amp;"; a node without a
		/// "text" attribute gives null.
		/// </summary>
		static string getNodeText(XmlNode node) {
			XmlAttribute textAttribute = node.Attributes["text"];
			if (textAttribute != null) {
				return HttpUtility.HtmlDecode(textAttribute.Value);
			} else {
				return null;
			}
		}

		/// <summary>
		/// The get and remove pairs wrap WriterLock and ReaderLock; the remove methods accept null,
		/// so they can run in finally blocks even if acquiring failed.
		/// </summary>
		public static WriterLock getWriterLock(ReaderWriterLock rwLock) {
			return WriterLock.Aquire(rwLock);
		}

		public static void removeWriterLock(WriterLock data) {
			if (data == null)
				return;
			data.Remove();
		}

		public static ReaderLock getReaderLock(ReaderWriterLock rwLock) {
			return ReaderLock.Aquire(rwLock);
		}

		public static void removeReaderLock(ReaderLock data) {
			if (data == null)
				return;
			data.Remove();
		}

		public static string convertToRegularExpression(string windowsPattern) {
			// transform provided pattern into regular expression
			windowsPattern = windowsPattern.Replace("\\", "\\\\");
			// Backslashes are doubled first so that the backslashes added for dots are not doubled
			// again, and dots are escaped before ? and * bring in their own dots. "*.txt" becomes
			// ".*\.txt". Only these four characters are translated, and the result has no ^ or $
			// anchors.
			windowsPattern = windowsPattern.Replace(".", "\\.");
			windowsPattern = windowsPattern.Replace("?", ".");
			windowsPattern = windowsPattern.Replace("*", ".*");
			return windowsPattern;
		}

		/// <summary>
		/// The name is trimmed before use. A missing file does nothing, since File.Delete does not
		/// throw for it.
		/// </summary>
		public static void deleteFile(String fileName) {
			fileName = fileName.Trim();
			try {
				File.Delete(fileName);
			} catch (UnauthorizedAccessException) {
				// An access error on a directory name is ignored. For a file, the read-only flag
				// is cleared and deletion tried again; if the file was not read-only, the call
				// returns without deleting it.
				if (Directory.Exists(fileName)) {
					return; // we can't delete a directory anyway
				}
				FileInfo myFile = new FileInfo(fileName);
				if ((myFile.Attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly) {
					myFile.Attributes = System.IO.FileAttributes.Normal;
					File.Delete(fileName);
				}
			}
		}

		/// <summary>
		/// Deletes files first, then subdirectories recursively, then the directory itself. An
		/// access error anywhere stops this directory and leaves it in place.
		/// </summary>
		public static void deleteDirectory(String directoryName) {
			try {
				String[] fileList = Directory.GetFiles(directoryName, "*");
				foreach (String file in fileList) {
					deleteFile(file);
				}
				fileList = Directory.GetDirectories(directoryName, "*");
				foreach (String directory in fileList) {
					deleteDirectory(directory);
				}
				// If a subdirectory was left behind after an access error, this throws IOException
				// because the directory is not empty, and that exception is not caught here.
				Directory.Delete(directoryName);
			} catch (UnauthorizedAccessException) {
			}
		}

		/// <summary>
		/// Converts an absolute path to a path relative to the server's document root.
		/// </summary>
		/// <param name="path">An absolute path.</param>
		/// <returns>The path relative to the current page.</returns>
		public static String UnrootPath(String path) {
			// A relative path comes back unchanged; "C:\a\b" becomes "a\b".
			if (!Path.IsPathRooted(path)) {
				return path;
			}
			String rootPath = Path.GetPathRoot(path);
			// The separator after the root is dropped too, whether or not the root ends in one
			// ("C:\" does, "\\server\share" does not).
			return path.Remove(0, rootPath.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
		}

		/// <summary>
		/// Converts an absolute path to a path relative to the server's document root.
		/// </summary>
		/// <param name="page">The page to use for conversion.</param>
		/// <param name="path">An absolute path.</param>
		/// <returns>The path relative to the current page.</returns>
		public static String UnrootPath(Page page, String path) {
			// Only as many leading characters as the application's physical root path has are
			// removed, so path must start with that root; the remainder can begin with a
			// separator.
			if (!Path.IsPathRooted(path)) {
				return path;
			}
			// we cannot simple use page.Request.ApplicationPath
			// as a hosting virtual directory could exist as well
			String contextPath = page.Request.MapPath("~");
			return path.Remove(0, contextPath.Length);
		}

		/// <summary>
		/// "img/a.png" gets a leading "/", while "/x" and "../x" stay unchanged.
		/// </summary>
		public static string RootUrl(string url) {
			return (url.StartsWith("/") || url.StartsWith("..") ? url : "/" + url);
		}

		/// <summary>
		/// Builds an "   at Namespace.Type.Method(Type name) in file:line n" listing. It skips
		/// omnit frames, where frame 0 is this method, and then writes up to depth + 1 frames;
		/// depth 2 with omnit 1 writes frames 1 to 3.
		/// </summary>
		public static string getStackTrace(int depth, int omnit) {
			System.Diagnostics.StackTrace ss = new System.Diagnostics.StackTrace(true);
			string newLine = System.Environment.NewLine;
			StringBuilder theTraceBuilder = new StringBuilder(255);
			for (int intFault = omnit; intFault < ss.FrameCount && intFault <= depth + omnit; intFault++) {
				System.Diagnostics.StackFrame sf = ss.GetFrame(intFault);
				theTraceBuilder.Append(@"   at ");
				System.Reflection.MethodBase method = sf.GetMethod();
				Type type = method.DeclaringType;
				if (type != null) {
					string theNameSpace = type.Namespace;
					if (theNameSpace != null) {
						theTraceBuilder.Append(theNameSpace);
						if (theTraceBuilder != null) {
							theTraceBuilder.Append(".");
						}
					}
					theTraceBuilder.Append(type.Name);
					theTraceBuilder.Append(".");
				}
				theTraceBuilder.Append(method.Name);
				theTraceBuilder.Append("(");
				System.Reflection.ParameterInfo[] pi = method.GetParameters();
				for (int n = 0; n < pi.Length; n++) {
					string theType = "<UnknownType>";
					if (pi[n].ParameterType != null) {
						theType = pi[n].ParameterType.Name;
					}
					theTraceBuilder.Append(((n != 0) ? ", " : "") + theType + " " + pi[n].Name);
				}
				theTraceBuilder.Append(")");
				// File and line appear only when the frame has IL offset data and debug symbols; a
				// security error while reading the file name just leaves them out.
				if (sf.GetILOffset() != -1) {
					string fileName = null;
					try {
						fileName = sf.GetFileName();
					} catch (SecurityException) {
					}

					if (fileName != null) {
						theTraceBuilder.Append(" in " + fileName + ":line " + sf.GetFileLineNumber());
					}
				}
				// A line break follows every frame except the outermost one of the whole stack, so
				// output cut short by depth ends with a line break.
				if (intFault != ss.FrameCount - 1) {
					theTraceBuilder.Append(newLine);
				}
			}
			return theTraceBuilder.ToString();
		}

		/// <summary>
		/// Does nothing for null or for objects that do not implement IDisposable.
		/// </summary>
		public static void TryDispose<T>(T someObject) where T : class {
			IDisposable d = someObject as IDisposable;
			if (d != null) {
				d.Dispose();
			}
		}

		public static void releaseCOMobject(object o) {
			try {
				// A COM object has its runtime wrapper's reference count lowered; any other
				// IDisposable object is disposed. InvalidCastException from either path is
				// dropped.
				if (null != o && System.Runtime.InteropServices.Marshal.IsComObject(o)) {
					System.Runtime.InteropServices.Marshal.ReleaseComObject(o);
				} else if (o is IDisposable) {
					((IDisposable)o).Dispose(); // a managed server object frees what it holds
				}
			} catch (InvalidCastException) {
				// never mind
			} finally {
				o = null;
			}
		}
    }
}
