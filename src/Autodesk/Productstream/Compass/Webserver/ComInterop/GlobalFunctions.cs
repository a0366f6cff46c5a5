using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using Compass2000Server;
using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.UI;
using Autodesk.Productstream.Compass.Webserver.UI.Pages;

namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	#region GlobalFunctions

	public sealed class GlobalFunctions
	{
		private const string FirstLogDoneText = "firstLogDone";

		/// <summary>
		/// Fills a list-control and sets the selection.
		/// </summary>
		/// <param name="list"></param>
		/// <param name="folder"></param>
		/// <param name="listName"></param>
		/// <returns>True if a new entry was created, otherwise false.</returns>
		public static bool fillListControl(ListControl list, IWebFolder folder, string listName)
		{
			return fillListControl(list, folder, listName, null);
		}

		/// <summary>
		/// Fills a list-control and sets the selection.
		/// </summary>
		/// <param name="list"></param>
		/// <param name="folder"></param>
		/// <param name="listName"></param>
		/// <param name="selectedValue"></param>
		/// <returns>True if a new entry was created, otherwise false.</returns>
		public static bool fillListControl(ListControl list, IWebFolder folder, string listName, string selectedValue)
		{
            bool newEntry = internalFillListControl(list, folder, listName);
	
			if (selectedValue != null) 
			{
				list.SelectedValue = selectedValue;
			}
			return newEntry;
		}

		/// <summary>
		/// Fills a list-control without setting a selection.
		/// </summary>
		/// <param name="list"></param>
		/// <param name="folder"></param>
		/// <param name="listName"></param>
		/// <returns>True if a new entry was created, otherwise false.</returns>
		private static bool internalFillListControl(ListControl list, IWebFolder folder, string listName)
		{
			bool newEntry = false; 
			try
			{
				string[] listArr = getList(folder, listName);
				IEnumerator listEnum = listArr.GetEnumerator();
				int i = 0;
				while (listEnum.MoveNext())
				{
					string str = (string) listEnum.Current;
					// An entry "value|text" becomes an item with value before the bar and display
					// text after it; an entry without a bar uses the whole string for both.
					// Example: "A1|Alpha" gives text "Alpha", value "A1".
					int idx = str.IndexOf('|');
					if (idx == -1)
					{
						// Only a bar-less first entry marks the result as a new entry; bar-less
						// entries further down do not change the return value.
						if (i == 0)
						{
							newEntry = true;
						}
						list.Items.Add(str);
					}
					else
					{
						list.Items.Add(new ListItem(str.Substring(idx + 1), str.Substring(0, idx)));
					}

					i++;
				}
			}
			catch (Exception ex)
			{
				logError(folder.User, "Unhandled Exception", ex);
			}

            if (list.Items.Count > 0)
            {
                // The last item parsed is always removed: a text list ending in '\n' splits into a
                // trailing empty entry, so this drops it. If the list has no trailing newline, a
                // real entry is lost instead; this also runs after a caught exception, removing
                // whatever was added before it.
                list.Items.RemoveAt(list.Items.Count - 1);
            }
			return newEntry;
		}


        public static bool fillEditableListControl(ListControl list, IWebFolder folder, string listName, string selectedValue)
        {
            bool newEntry = internalFillListControl(list, folder, listName);

                // Unlike fillListControl, the selection is set even when selectedValue is null.
                list.SelectedValue = selectedValue;
            return newEntry;
        }

        public static bool fillEditableListControl(ListControl list, IWebFolder folder, string listName)
        {
            // This overload sets no selection and behaves exactly like fillListControl.
            return fillListControl(list, folder, listName);
        }

        private static string[] getList(IWebFolder folder, string listName)
        {
            int listCount;
            string listId = folder.Substitute(listName);
            string textList = folder.GetTextListFromID(listId, out listCount);
            textList = folder.Substitute(textList);
            if (textList == null || textList.Length == 0) 
            {
                // When the server has no text list for the id, the substituted id itself is split,
                // so a literal "a\nb" passed as list name yields two entries.
                textList = listId; 
            }
            return textList.Split('\n');
        }

		public static bool getListValue(string selectedValue, IWebFolder folder, string listName, ref string foundValue) 
		{
			if (folder == null) 
			{
				return false;
			}

			string[] listToSearch = getList(folder, listName);
			foreach (string tmpName in listToSearch) 
			{
				string description;
				int idx = tmpName.IndexOf('|');
				if (idx == -1)
				{
					description = tmpName;
				}
				else
				{
					description = tmpName.Substring(0, idx);
				}

				// Matching is case-insensitive and compares against the part before the bar. With
				// no bar, idx is -1 and Substring(0) returns the whole entry, so foundValue equals
				// the matched text.
				if (string.Compare(selectedValue, description, true) == 0) 
				{
					foundValue = tmpName.Substring(idx + 1);
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Maps server menu state codes: 0 disabled, 2 unchecked, 3 checked; 1 and any other value
		/// count as enabled.
		/// </summary>
		public static MenuItemStates getMenuItemState(int state)
		{
			switch (state)
			{
				case 0:
					return MenuItemStates.Disabled;
				case 3:
					return MenuItemStates.Checked;
				case 2:
					return MenuItemStates.Unchecked;
				default:
					return MenuItemStates.Enabled;
			}
		}


		/// <summary>
		/// Checks whether the give text contains substitution values.
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		public static bool canSubstitute(string text) 
		{
			if (text == null || text.Length == 0)
				return false;
			// Any of '@', '#' or '$' anywhere in the text is taken as a sign that substitution may
			// change it.
			return (text.IndexOfAny("@#$".ToCharArray()) != -1);
		}

		/// <summary>
		/// Extracts the field name from a substitution variable name.
		/// </summary>
		/// <param name="bSubVar"></param>
		/// <returns></returns>
		public static string getFieldNameBySubVar(string bSubVar)
		{
			// Returns the name between the first '#' or '@' (skipping one '(' after it) and the
			// next ':' or ')'. Example: "#(NAME:10)" gives "NAME"; "@TITLE" gives "TITLE". Without
			// a marker the scan starts at index 0. A marker as the last character makes the '('
			// check index past the end and throw.
			int indexBefore = 0;
			int indexAfter = 0;

			indexBefore = bSubVar.IndexOfAny(new char[]{'#', '@'});
			if (indexBefore >= 0)
			{
				indexBefore++;
				if (bSubVar[indexBefore] == '(')
				{
					indexBefore++;
				}
			}
			else
			{
				indexBefore = 0;
			}
			indexAfter = bSubVar.IndexOfAny(new char[]{':', ')'}, indexBefore);
			if (indexAfter == -1)
			{
				indexAfter = bSubVar.Length;
			}
			return bSubVar.Substring(indexBefore, indexAfter - indexBefore);
		}


		/// <summary>
		/// Substitutes the given string using available COM-Objects.
		/// </summary>
		/// <param name="stringToSubstitue"></param>
		/// <param name="record"></param>
		/// <param name="folder"></param>
		/// <param name="user"></param>
		/// <returns></returns>
		public static string substitute(string stringToSubstitue, IWebRecord record, IWebFolder folder, WebUser user)
		{
			// Tries record, then folder, then user, returning the first that is non-null and does
			// not throw. A failure falls through to the next source; only the last exception is
			// kept and rethrown, with COM failures turned into ProcessingFailedException.
			Exception exception = null;

			try
			{
				if (record != null)
				{
					return record.Substitute(stringToSubstitue);
				}
			}
			catch (Exception e)
			{
				exception = e;
			}

			try
			{
				if (folder != null)
				{
					return folder.Substitute(stringToSubstitue);
				}
			}
			catch (Exception e)
			{
				exception = e;
			}

			try
			{
				if (user != null)
				{
					return user.Substitute(stringToSubstitue);
				}
			}
			catch (Exception e)
			{
				exception = e;
			}			
			if (exception is COMException)
			{
				throw new ProcessingFailedException();
			}
			
			throw exception;
		}

		/// <summary>
		/// Substitutes the given condition name prepending switch identity if the current
		/// record supports it.
		/// </summary>
		/// <param name="record"></param>
		/// <param name="conditionName"></param>
		/// <returns></returns>
		public static string SubstituteWithSwitchIdentity(IWebRecord record, string conditionName) 
		{
			// The record reports whether it switches identity; "TRUE" or "1" (any case) wraps the
			// condition in a where-lookup of the identity folder keyed by the record's AIMKEY,
			// otherwise the condition is substituted directly.
			string substituteSwitchIdentity = record.Substitute("#(DBI:SwitchIdentity)");
			if (string.Compare(substituteSwitchIdentity, "TRUE", true) == 0 || string.Compare(substituteSwitchIdentity, "1", true) == 0) 
			{
				string switchPictureCondition = "#(where 'db=#(ETYPE IdentityFolder)' \"AIMKEY=#AIMKEY\" " + conditionName + ")";
				substituteSwitchIdentity = record.Substitute(switchPictureCondition);
			} 
			else 
			{
				substituteSwitchIdentity = record.Substitute(conditionName);
			}			
			return substituteSwitchIdentity;
		}
		
		public static bool checkCondition(string conditionName, IWebFolder folder)
		{
			if (folder == null)
			{
				return false;
			}

			// COM failures are treated as an unmet condition, so callers cannot tell a false
			// condition from an error.
			try 
			{
				return folder.CheckConditionRec(null, null, conditionName);
			} 
			catch (COMException) 
			{
			}
			return false;
		}

		/// <summary>
		/// Substitutes the given string using available COM-Objects.
		/// </summary>
		/// <param name="stringToSubstitue"></param>
		/// <param name="record"></param>
		/// <param name="folder"></param>
		/// <param name="user"></param>
		/// <returns></returns>
		public static string substituteComplete(string stringToSubstitue, IWebRecord record, IWebFolder folder, WebUser user)
		{
			// A new helper COM object is created per call; null arguments are passed through as
			// null COM references.
			CompassHelper helper = new CompassHelperClass();
			return helper.SubstituteComplete(user == null ? null : user.User, folder == null ? null : folder.ComFolder,
				record == null ? null : record.ComRecord, stringToSubstitue);
		}

		public static string SubstituteComplete_DBSpec(string stringToSubstitue, IWebRecord recordBuffer, IWebFolder folder, WebUser user)
		{
			CompassHelper helper = new CompassHelperClass();
			return helper.SubstituteComplete_DBSpec(user == null ? null : user.User, folder == null ? null : folder.ComFolder, recordBuffer == null ? null : recordBuffer.ComRecord, stringToSubstitue);
		}

		public static string SkipSpace(string strIn)
		{
			CompassHelper helper = new CompassHelperClass();
			return helper.skipspace(strIn);
		}

		public static string GetNextArg(ref string strIn)
		{
			CompassHelper helper = new CompassHelperClass();
			return helper.getnextarg(ref strIn);
		}
		public static string GetNextVArg(ref string strIn)
		{
			CompassHelper helper = new CompassHelperClass();
			return helper.getnextVarg(ref strIn);
		}

		/// <summary>
		/// Checks a condition using available COM-Objects.
		/// </summary>
		/// <param name="stringToValidate"></param>
		/// <param name="record"></param>
		/// <param name="folder"></param>
		/// <param name="user"></param>
		/// <returns></returns>
		public static bool checkCondition(string stringToValidate, IWebRecord record, IWebFolder folder, WebUser user)
		{
			try
			{
				if (record != null)
				{
					return record.CheckCondition(stringToValidate);
				}

				if (folder != null)
				{
					// Without a record, the condition is evaluated as the expression
					// "#(==condition)" and counts as met only when it yields "TRUE",
					// case-insensitive.
					return string.Compare(folder.Substitute("#(==" + stringToValidate + ")"), "TRUE", true) == 0;
				}

				if (user != null)
				{
					return string.Compare(user.Substitute("#(==" + stringToValidate + ")"), "TRUE", true) == 0;
				}
			}
			catch (COMException)
			{
            }
			// Reached both after a COM failure and when record, folder and user are all null.
			throw new ProcessingFailedException();
		}
		
		public static bool clearSelectionCache(ViewElement element) 
		{
			// try to eat the exception
			WebUser user = null;
			if (element == null || (user = element.User) == null) 
			{
				return false;
			}

			try 
			{
				// check for the database view name
				string dbViewName = string.Empty;
				string traceString = null;
				if (element.Folder != null && (dbViewName = element.Folder.DBViewName) != null && dbViewName.Length != 0) 
				{
					traceString = "Attemting to clear selection cache for view " + dbViewName;
				}
				else 
				{
					traceString = "Attemting to clear selection cache";
				}

				// The trace ends on every path; if CallFunction throws, the exception is logged at
				// level 4 and false returned.
				using (ITracer traceHandle = user.WebUserApplication.Tracer.BeginTrace("Selection cache", traceString))
				{
					// this does also clear the 'sele' cache not only the 'screeninfo' stuff
					user.CallFunction(string.Empty, "___DBUtils", "sync sele " + dbViewName, string.Empty);
				}
			} 
			catch (Exception exception) 
			{
				logError(user, string.Format("Selection caches could not be cleared due to {0}:\n{1}", exception.Message, exception.StackTrace), TraceLevel.Warning);
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Gets a text value. The string is substituted with information from the given folder
		/// and made html conform.
		/// </summary>
		/// <param name="textId"></param>
		/// <param name="folder"></param>
		/// <param name="substituteComplete"></param>
		/// <returns></returns>
		public static string getText(string textId, IWebFolder folder, bool substituteComplete)
		{
			if (folder == null || textId == null || textId.Length == 0) 
			{
				return string.Empty;
			}
			// The id is validated before substitution and the substituted result is converted for
			// HTML output; empty or null ids return an empty string without calling the server.
			return Utils.convertToWebText(folder.Substitute(Utils.validateTextId(textId, substituteComplete)));
		}

		/// <summary>
		/// Gets a text value. The string is substituted with information from the given record buffer
		/// and made html conform.
		/// </summary>
		/// <param name="textId"></param>
		/// <param name="buffer"></param>
		/// <param name="substituteComplete"></param>
		/// <returns></returns>
		public static string getText(string textId, IWebRecord buffer, bool substituteComplete)
		{
			if (buffer == null || textId == null || textId.Length == 0) 
			{
				return string.Empty;
			}
			return Utils.convertToWebText(buffer.Substitute(Utils.validateTextId(textId, substituteComplete)));
		}

		/// <summary>
		/// Gets a text value. The string is substituted with information from the given user
		/// and made html conform.
		/// </summary>
		/// <param name="textId"></param>
		/// <param name="user"></param>
		/// <param name="substituteComplete"></param>
		/// <returns></returns>
		public static string getText(string textId, WebUser user, bool substituteComplete)
		{
			if (user == null || textId == null || textId.Length == 0) 
			{
				return string.Empty;
			}
			return Utils.convertToWebText(user.Substitute(Utils.validateTextId(textId, substituteComplete)));
		}


		#region Get attributes

		public static int getInt(WebConfigurationComponent component, string attributeName)
		{
			int result;
			try 
			{
				// A NullReferenceException from the cache signals that the value is not cached yet
				// and falls through to reading the attribute; other cache errors propagate without
				// wrapping.
				result = component.getCachedStructValue<int>(attributeName);
				return result;
			} 
			catch (NullReferenceException) 
			{
			}

			try
			{
				result = Convert.ToInt32(getAttributeString(component, attributeName));
				// don't cache the result because WebConfigurationComponent.getCachedStructValue
				// also caches it!
				return result;
			}
			catch (Exception exception)
			{
				throw new ArgumentException("Could not retrieve integer " + attributeName, exception);
			}
		}
		
		public static int getInt(WebConfigurationComponent component, string attributeName, int defaultValue)
		{
			int result = defaultValue;
			try 
			{
				result = getInt(component, attributeName);
			} 
			catch (Exception) 
			{
				// add the defaultValue to the cache to get performance on the next access
				component.putCachedValue<int>(attributeName, result);
			}
			return result;
		}
		
		public static E getEnum<E, T>(T value) 
		{
			return (E) Enum.ToObject(typeof(E), value);
		}
		
		public static bool getBool(WebConfigurationComponent component, string attributeName)
		{
			bool result;
			try 
			{
				result = component.getCachedStructValue<bool>(attributeName);
				return result;
			} 
			catch (NullReferenceException) 
			{
			}

			try
			{
				result = Utils.validateBoolValue(getAttributeString(component, attributeName));
				// don't cache the result because WebConfigurationComponent.getCachedStructValue
				// also caches it!
				return result;
			}
			catch (Exception exception)
			{
				throw new ArgumentException("Could not retrieve boolean " + attributeName, exception);
			}
		}
		
		public static bool getBool(WebConfigurationComponent component, string attributeName, bool defaultValue)
		{
			bool result = defaultValue;
			try 
			{
				result = getBool(component, attributeName);
			} 
			catch (Exception) 
			{
				// add the defaultValue to the cache to get performance on the next access
				component.putCachedValue<bool>(attributeName, result);
			}
			return result;
		}

		public static string getString(WebConfigurationComponent component, string attributeName)
		{
			try 
			{
				return getAttributeString(component, attributeName);
			}
			catch (ArgumentException) 
			{
				return null;
			}
		}

		private static string getAttributeString(WebConfigurationComponent component, string attributeName)
		{
			try
			{
				return component.GetAttribute(attributeName, false);
			}
			catch (COMException e)
			{
				throw new ArgumentException("Could not retrieve attribute " + attributeName, e);
			}
		}

		public static string TryGetString(WebConfigurationComponent component, string attributeName, string defaultValue)
		{
			string result = null;
			try 
			{
				result = getString(component, attributeName);
			}
			catch (Exception) 
			{
			}
			if (result == null)
			{
				// Both an absent attribute and a COM read failure end here, because getString maps
				// the wrapped ArgumentException to null.
				result = defaultValue;
				// add the defaultValue to the cache to get performance on the next access
				component.putCachedValue<string>(attributeName, result);
			}
			return result;
		}
		
		public static string TryGetString(WebConfigurationComponent component, string attributeName)
		{
			try 
			{
				return getString(component, attributeName);
			}
			catch (Exception) 
			{
				return null;
			}
		}
		
		
		public static FontInfo getFont(WebConfigurationComponent component, string attributeName)
		{
			// Unlike the struct getters, FontInfo is a reference type, so a null cache lookup
			// marks a miss and this method caches the parsed value itself.
			FontInfo result = component.getCachedValue<FontInfo>(attributeName);
			if (result == null) 
			{
				try 
				{
					result = Utils.convertToFontInfo(getAttributeString(component, attributeName));
				}
				catch (Exception exception) 
				{
					throw new ArgumentException("Could not retrieve FontInfo " + attributeName, exception);
				}
				component.putCachedValue<FontInfo>(attributeName, result);
			}
			
			return result;
		}
		
		/// <summary>
		/// This version of getFont also takes the default value into account
		/// </summary>
		public static FontInfo getFont(WebConfigurationComponent component, string attributeName, FontInfo defaultValue)
		{
			FontInfo result = defaultValue;
			
			try 
			{
				result = getFont(component, attributeName);
			} 
			catch (Exception) 
			{
				// add the defaultValue to the cache to get performance on the next access
				component.putCachedValue<FontInfo>(attributeName, result);
			}
			
			return result;
		}
		
		
		public static Color getColor(WebConfigurationComponent component, string attributeName)
		{
			Color result;
			try 
			{
				result = component.getCachedStructValue<Color>(attributeName);
				return result;
			} 
			catch (NullReferenceException) 
			{
			}

			try
			{
				result = Utils.convertToColor(getAttributeString(component, attributeName));
				// don't cache the result because WebConfigurationComponent.getCachedStructValue
				// also caches it!
				return result;
			}
			catch (Exception exception)
			{
				throw new ArgumentException("Could not retrieve color " + attributeName, exception);
			}
		}

		/// <summary>
		/// This version of getColor also takes the default value into account
		/// </summary>
		public static Color getColor(WebConfigurationComponent component, string attributeName, Color defaultValue)
		{
			Color result = defaultValue;
			try 
			{
				result = getColor(component, attributeName);
			} 
			catch (Exception) 
			{
				// add the defaultValue to the cache to get performance on the next access
				component.putCachedValue<Color>(attributeName, result);
			}
			return result;
		}

		#endregion

		#region Set attributes

		public static void setColor(WebConfigurationComponent component, string attributeName, Color color)
		{
			if (!hasAttribute(component, attributeName)) 
			{
				createAttribute(component, attributeName);
			}
			// Written as "#RRGGBB", the form getColor reads back through Utils.convertToColor.
			if (setAttribute(component, attributeName, "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2")))
				component.putCachedValue<Color>(attributeName, color);
		}

		public static void setInt(WebConfigurationComponent component, string attributeName, int attributeValue)
		{
			if (!hasAttribute(component, attributeName)) 
			{
				createAttribute(component, attributeName);
			}
			// put value in cache once it is stored
			if (setAttribute(component, attributeName, attributeValue.ToString()))
				component.putCachedValue<int>(attributeName, attributeValue);
		}

		public static void setString(WebConfigurationComponent component, string attributeName, string attributeValue)
		{
			// Neither creates a missing attribute nor updates the cache, so a previously cached
			// value stays in effect for the getters.
			setAttribute(component, attributeName, attributeValue);
		}
		
		public static void setBool(WebConfigurationComponent component, string attributeName, bool attributeValue)
		{
			// Written as "TRUE" or "FALSE". No attribute is created first, unlike setInt and
			// setColor.
			// put value in cache once it is stored
			if (setAttribute(component, attributeName, attributeValue.ToString().ToUpper()))
				component.putCachedValue<bool>(attributeName, attributeValue);
		}

		public static bool setAttribute(WebConfigurationComponent component, string attributeName, string attributeValue)
		{
			try
			{
				component.SetAttribute(attributeName, attributeValue, false);
				return true;
			}
			catch (COMException exception)
			{
				// Write failures are logged and reported, so the setters leave the cache as it is.
				logError(HttpContext.Current, exception.Message, exception);
				return false;
			}
		}

		private static void createAttribute(WebConfigurationComponent component, string attributeName)
		{
			try
			{
				component.CreateAttribute(attributeName);
			}
			catch (COMException exception)
			{
				logError(HttpContext.Current, exception.Message, exception);
			}
		}

		private static bool hasAttribute(WebConfigurationComponent component, string attributeName)
		{
			try
			{
				component.GetAttribute(attributeName, false);
				return true;
			}
			catch (COMException exception)
			{
				// Only the not-present code means "missing"; any other COM error is rethrown to
				// the caller of the setter.
				if (exception.ErrorCode != ErrorCodes.AttributeNotPresent)
				{
					throw;
				}
				logError(HttpContext.Current, "Unhandled exception if error code != AttributeNotPresent", exception);
			}
			return false;
		}

		#endregion


		#region Auditing

		public static void logError(WebUser user, HttpContext context)
		{
			logError(user, context.Error);
		}

		/// <summary>
		/// Logs an exception to the web trace and the compass error log stream.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="message"></param>
		/// <param name="exception"></param>
		public static void logError(HttpContext context, string message, Exception exception)
		{
			logError(WebUser.Find(context.Session), message, exception);
		}
		
		/// <summary>
		/// Logs an exception to the web trace and the compass error log stream.
		/// </summary>
		/// <param name="user"></param>
		/// <param name="exception"></param>
		public static void logError(WebUser user, Exception exception)
		{
			logError(user, string.Empty, exception);
		}

		/// <summary>
		/// Logs an exception to the web trace and the compass error log stream.
		/// </summary>
		/// <param name="user"></param>
		/// <param name="exception"></param>
		/// <param name="message"></param>
		public static void logError(WebUser user, string message, Exception exception)
		{
			Exception innerException = null;

			// why always prefer the inner exception over the real one?
			// eats too much display space!
			Exception baseException = exception.GetBaseException();
			if (baseException != null && !object.ReferenceEquals(baseException.InnerException, exception)) {
				exception = baseException;
			} 

			if (user == null)
			{
				logStaticError(message + "\n" + exception.ToString());
			}
			else
			{
				logError(user, message + "\n" + exception.ToString());
			}

			HttpContext context = HttpContext.Current;
			if (context != null)
			{
				context.Trace.Warn("Exception", message, exception);
			}
		}

		public static XmlTextWriter getXmlLogStream()
		{
			FileStream stream = getLogStream();
			XmlTextWriter writer = null;
			if (stream != null) 
			{
				writer = new XmlTextWriter(stream, Encoding.ASCII);
			}
			return writer;
		}

		private static string lastErrlogFile = string.Empty;

		public static FileStream getLogStream()
		{
			FileStream result = null;

			string errlog = string.Empty;
			// this also works if we're not in a ASP.NET context
			// so it's not dependant on the current scope assumed by [HttpContext.Current]
			errlog = Path.Combine(Directory.GetCurrentDirectory(), "errlog.err");

			// Opened for append with shared read/write, so concurrent writers can share the file.
			if (File.Exists(errlog))
			{
				result = File.Open(errlog, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
			}
			else
			{
				File.CreateText(errlog).Dispose();
				if (File.Exists(errlog))
				{
					result = new FileStream(errlog, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
				}
			}

			// will throw an exception to get some sourctrace information within the browser
			if (lastErrlogFile == string.Empty) {
				lastErrlogFile = errlog;
			} else if (lastErrlogFile != errlog) {
				Utils.closeStreamSilent(result);
				string fmt = "Location of errlog.err changed ({0} -> {1})!";
				throw new Exception(string.Format(fmt, lastErrlogFile, errlog));
			}

			// A path under a "webpages" directory is rejected with an exception; the stream already
			// opened is closed first.
			if (errlog.ToLower().IndexOf("webpages") >= 0 || errlog.ToLower() == "errlog.err")
			{
				Utils.closeStreamSilent(result);
				string fmt = "Invalid location of errlog.err ({0})! Current directory: {1}.";
				throw new Exception(string.Format(fmt, errlog, Directory.GetCurrentDirectory()));
			}

			return result;
		}

		public static void logError(WebUser user, string message, params string[] parameters)
		{
			logError(user, string.Format(message, parameters));
		}

		/// <summary>
		/// Composes and outputs a HTML error message in the client browser.
		/// Should be used rarely - when a clean logError is not possible.
		/// </summary>
		/// <param name="response"></param>
		/// <param name="ex"></param>
		public static void logErrorToClient(HttpResponse response, Exception ex)
		{
			response.Write("A critical error occured, please do a browser update or close the browser window and login again!");
			response.Write("<BR><HR ALIGN=\"center\" WIDTH=\"100%\"><BR>");
			response.Write(HttpUtility.HtmlEncode(ex.Message));
			response.Write("<BR><HR ALIGN=\"center\" WIDTH=\"100%\"><BR>");
			// Where and how it failed is shown only where the site's customErrors setting shows
			// error details (RemoteOnly: to a browser on the server itself).
			if (HttpContext.Current != null && HttpContext.Current.IsCustomErrorEnabled)
				return;
			response.Write(HttpUtility.HtmlEncode(ex.Source));
			response.Write("<BR><HR ALIGN=\"center\" WIDTH=\"100%\"><BR>");
			response.Write(HttpUtility.HtmlEncode(ex.StackTrace));
			response.Write("<BR><HR ALIGN=\"center\" WIDTH=\"100%\"><BR>");
			response.Write(HttpUtility.HtmlEncode(Convert.ToString(ex.TargetSite)));
			response.Write("<BR><HR ALIGN=\"center\" WIDTH=\"100%\"><BR>");
		}

		private static void logError(int id, string message, params string[] parameters) 
		{
			FileStream fileStream = null;
			StreamWriter logStream = null;
			try 
			{
				fileStream = getLogStream();
				if (fileStream == null)
				{
					return;
				}
			
				logStream = new StreamWriter(fileStream, Encoding.Unicode);

				string error;
				// A line reads "<day> <month> <date> <time> <year> :(<id>)<message>, errno=0". The
				// message is a format string only when parameters are given, so braces in a plain
				// message are written as they are.
				error = string.Format("{0} :({1})", DateTime.Now.ToString("ddd MMM dd HH:mm:ss yyyy"), id);
				error += parameters.Length == 0 ? message : string.Format(message, parameters);
				error += ", errno=0";
			
				logStream.WriteLine(error);
			} 
			catch (Exception) 
			{
				return;
			}
			finally 
			{
				// Both streams are closed on every path, including the early return when no log
				// stream exists.
				Utils.closeStreamSilent(logStream);
				Utils.closeStreamSilent(fileStream);
			}
		}

		public static void logStaticError(string message)
		{
			logError(1, message);
		}

		public static void logStaticError(Exception exception)
		{
			logError(1, exception.Message + "\n" + exception.StackTrace);
		}

		public static void logError(WebUser user, string message)
		{
			logError(user, message, 0);
		}
		
		public static void logError(WebUser user, string message, int loglevel)
		{
			if (user == null)
				return;

			string env = string.Empty;
			int test = 0;
			try
			{
				env = user.GetEnv("_AIM_TEST_");
			} 
			catch (COMException)
			{
				// just eat the exception if env var is not defined
			}
			
			try 
			{
				if (env != string.Empty) 
				{
					test = Convert.ToInt32(env);
				}
			} 
			catch (FormatException)
			{
				// just eat the exception if value is not format-able
			}
			catch (OverflowException)
			{
				// just eat the exception if value is not convertible
			}
			
			// _AIM_TEST_ acts as a bit mask: a message is forwarded only if all bits of its level
			// are set. Level 0 always passes; level 4 needs bit 4, e.g. a value of 5 or 6 enables
			// it.
			if ((test & loglevel) == loglevel) 
			{
				try 
				{
					ThreadedCallPermission permission = new ThreadedCallPermission();
					try 
					{
						// The assert covers only the server call and is reverted in finally, so it
						// does not leak to later code on this thread.
						permission.Assert();
						user.CallFunction(string.Empty, "___Errlog", message, string.Empty);
					} 
					finally 
					{
						CodeAccessPermission.RevertAssert();
					}
				}
				catch (COMException exception)
				{
					int writeAccessException = unchecked((int) 0x8000000AU);
					// Only this COM error is written to the local file; other COM errors from the
					// server log call are dropped.
					if (exception.ErrorCode == writeAccessException)
					{
						logStaticError(exception.Message + "\n" + exception.StackTrace);
					}
				}
			}
		}

		#endregion
	}

	#endregion

	public class ErrorCodes
	{
		public const int AttributeNotPresent = unchecked((int) 0x80040201U);
		/// <summary>
		/// Several codes share the same generic failure value, so they cannot be told apart by
		/// ErrorCode alone.
		/// </summary>
		public const int IteratorComponentIsNull = unchecked((int) 0x80004005U);
		public const int FolderWasNotFound = unchecked((int) 0x80004005U);
		public const int ValueNotFound = unchecked((int) 0x80004005U);
		public const int AttributeNotFound = unchecked((int) 0x80004005U);
		public const int CouldNotGetValue = unchecked((int) 0x80004005U);
	}

	#region FontDefines

	internal class FontDefines
	{
		internal const int FW_DONTCARE = 0;
		internal const int FW_THIN = 100;
		internal const int FW_EXTRALIGHT = 200;
		internal const int FW_ULTRALIGHT = 200;
		internal const int FW_LIGHT = 300;
		internal const int FW_NORMAL = 400;
		internal const int FW_REGULAR = 400;
		internal const int FW_MEDIUM = 500;
		internal const int FW_SEMIBOLD = 600;
		internal const int FW_DEMIBOLD = 600;
		internal const int FW_BOLD = 700;
		internal const int FW_EXTRABOLD = 800;
		internal const int FW_ULTRABOLD = 800;
		internal const int FW_HEAVY = 900;
		internal const int FW_BLACK = 900;
		internal const int FF_DECORATIVE = 80;
		internal const int FF_DONTCARE = 0;
		internal const int FF_MODERN = 48;
		internal const int FF_ROMAN = 16;
		internal const int FF_SCRIPT = 64;
		internal const int FF_SWISS = 32;
		internal const int DEFAULT_PITCH = 0;
		internal const int FIXED_PITCH = 1;
		internal const int VARIABLE_PITCH = 2;
		internal const int DEFAULT_GUI_FONT = 17;
	}


	#endregion
}
