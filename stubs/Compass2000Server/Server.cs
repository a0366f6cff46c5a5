// Stands in for the back-end server's COM interop library: the application, the logged-in user,
// the helper, the substitution of $(..), #.. and #(..) forms, and the database access on PostgreSQL.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Npgsql;

namespace Compass2000Server
{
	static class Server
	{
		public const int E_FAIL = unchecked((int)0x80004005);

		public static COMException Fail(string message)
		{
			return new COMException(message, E_FAIL);
		}

		public static XmlDocument Load(string path)
		{
			XmlDocument document = new XmlDocument();
			document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
			return document;
		}

		/// <summary>Runs one statement with parameters @p0.. on a pooled connection.</summary>
		static T Run<T>(string connection, string sql, object[] args, Func<NpgsqlCommand, T> run)
		{
			try
			{
				using (NpgsqlConnection db = new NpgsqlConnection(connection))
				using (NpgsqlCommand cmd = new NpgsqlCommand(sql, db))
				{
					// Text goes untyped, so PostgreSQL converts it to the column's type (dates, numbers).
					for (int i = 0; i < args.Length; i++)
						cmd.Parameters.Add(args[i] is string ? new NpgsqlParameter("p" + i, NpgsqlTypes.NpgsqlDbType.Unknown) { Value = args[i] }
							: new NpgsqlParameter("p" + i, args[i] ?? DBNull.Value));
					db.Open();
					return run(cmd);
				}
			}
			catch (NpgsqlException e)
			{
				throw Fail(e.Message + " (" + sql + ")");
			}
		}

		public static int Execute(string connection, string sql, params object[] args)
		{
			return Run(connection, sql, args, cmd => cmd.ExecuteNonQuery());
		}

		/// <summary>The rows of a query, each as column name → value (null for SQL NULL).</summary>
		public static List<Dictionary<string, object>> Query(string connection, string sql, params object[] args)
		{
			return Run(connection, sql, args, cmd =>
			{
				List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
				using (NpgsqlDataReader reader = cmd.ExecuteReader())
					while (reader.Read())
					{
						Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
						for (int i = 0; i < reader.FieldCount; i++)
							row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
						rows.Add(row);
					}
				return rows;
			});
		}

		public static string Format(object value)
		{
			if (value == null || value is DBNull)
				return string.Empty;
			if (value is DateTime)
			{
				DateTime d = (DateTime)value;
				return d.ToString(d.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			}
			IFormattable f = value as IFormattable;
			return f != null ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
		}

		/// <summary>Field name out of "#NAME", "#(NAME:fmt)", "@NAME" or "NAME".</summary>
		public static string FieldName(string item)
		{
			string name = item.Trim().TrimStart('#', '@').Trim('(', ')');
			int colon = name.IndexOf(':');
			return colon < 0 ? name : name.Substring(0, colon);
		}

		static int Identifier(string s, int start)
		{
			int end = start;
			while (end < s.Length && (char.IsLetterOrDigit(s[end]) || s[end] == '_'))
				end++;
			return start < s.Length && (char.IsLetter(s[start]) || s[start] == '_') ? end : start;
		}

		static int Closing(string s, int open)
		{
			for (int depth = 0, i = open; i < s.Length; i++)
			{
				if (s[i] == '(')
					depth++;
				else if (s[i] == ')' && --depth == 0)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Expands $(NAME), $(NAME:-default), $NAME (when set), text ids #TxXXX, record fields #FIELD
		/// and #(FIELD), #((text)), #(==condition) and the DBSPEC macros; anything else passes unchanged.
		/// </summary>
		public static string Substitute(string s, CompassUserClass user, CompassFolderClass folder, RecordBuffer record)
		{
			if (s == null)
				return null;
			if (folder == null && record != null)
				folder = record.Folder as CompassFolderClass;
			if (user == null && folder != null)
				user = folder.User;
			StringBuilder result = new StringBuilder();
			int i = 0;
			while (i < s.Length)
			{
				char c = s[i];
				int end = i + 1 < s.Length && s[i + 1] == '(' ? Closing(s, i + 1) : Identifier(s, i + 1);
				if (c == '$' && end > i + 1 && s[i + 1] == '(')
				{
					string inner = s.Substring(i + 2, end - i - 2);
					int dash = inner.IndexOf(":-");
					string value = user == null ? string.Empty : user.GetEnv(dash < 0 ? inner : inner.Substring(0, dash));
					result.Append(value.Length == 0 && dash >= 0 ? Substitute(inner.Substring(dash + 2), user, folder, record) : value);
					i = end + 1;
				}
				else if (c == '$' && end > i + 1 && user != null && user.GetEnv(s.Substring(i + 1, end - i - 1)).Length > 0)
				{
					result.Append(user.GetEnv(s.Substring(i + 1, end - i - 1)));
					i = end;
				}
				else if (c == '#' && end > i + 1 && s[i + 1] == '(')
				{
					result.Append(Macro(s.Substring(i + 2, end - i - 2), user, folder, record));
					i = end + 1;
				}
				else if (c == '#' && end > i + 1)
				{
					string name = s.Substring(i + 1, end - i - 1);
					string value = name.StartsWith("Tx") && user != null ? user.FindText(name) : Field(name, folder, record);
					result.Append(value ?? "#" + name);
					i = end;
				}
				else
				{
					result.Append(c);
					i++;
				}
			}
			return result.ToString();
		}

		static string Macro(string inner, CompassUserClass user, CompassFolderClass folder, RecordBuffer record)
		{
			string[] parts = inner.Trim().Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			string arg = parts.Length > 1 ? parts[1].Trim() : string.Empty;
			if (inner.StartsWith("(") && inner.EndsWith(")"))
				return Substitute(inner.Substring(1, inner.Length - 2), user, folder, record);
			if (inner.StartsWith("=="))
				return Condition(inner.Substring(2), user, folder, record) ? "TRUE" : "FALSE";
			if (inner.StartsWith("DTY:CONTAINER"))
				return Container(inner.Substring(13), user, folder, record);
			if (parts.Length > 0 && parts[0] == "DBSPEC_ISNULL")
				return "COALESCE(" + arg + ", '')";
			if (parts.Length > 0 && parts[0] == "DBSPEC_DATE")
				return "DATE '" + DateTime.ParseExact(arg, "yyyyMMdd", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";
			return Field(inner, folder, record) ?? string.Empty;
		}

		/// <summary>
		/// The path of the record's document n: the settings' &lt;container id="n"&gt; path, substituted by
		/// the record, a relative one against the work folder; empty if there is no such container.
		/// </summary>
		static string Container(string n, CompassUserClass user, CompassFolderClass folder, RecordBuffer record)
		{
			string path = user == null ? null : user.Setting("container", n.Trim());
			return path == null ? string.Empty : Path.GetFullPath(Substitute(path, user, folder, record));
		}

		/// <summary>The record's value of a field; empty for a field of the folder without a record; null if unknown.</summary>
		static string Field(string name, CompassFolderClass folder, RecordBuffer record)
		{
			name = FieldName(name);
			if (record != null)
			{
				try
				{
					return Format(record.GetValue(name));
				}
				catch (COMException)
				{
				}
			}
			return folder != null && folder.GetFieldNo(name) >= 0 ? string.Empty : null;
		}

		/// <summary>
		/// A condition is a configured name or an expression; after substitution TRUE/1 and FALSE/0/empty
		/// decide directly, anything else is asked of PostgreSQL against the record's row. "a &amp;&amp; b"
		/// holds when both hold; docexist(n) when the record's document n is a file.
		/// </summary>
		public static bool Condition(string name, CompassUserClass user, CompassFolderClass folder, RecordBuffer record)
		{
			if (name.Contains("&&"))
				return Array.TrueForAll(name.Split(new string[] { "&&" }, StringSplitOptions.None), part => Condition(part, user, folder, record));
			if (name.Trim().StartsWith("docexist(", StringComparison.OrdinalIgnoreCase))
				return File.Exists(Container(name.Trim().Substring(9).TrimEnd(')'), user, folder, record));
			string expression = Substitute(user == null ? name : user.Setting("condition", name.Trim()) ?? name, user, folder, record).Trim();
			if (expression.Length < 2 || string.Compare(expression, "TRUE", true) == 0 || string.Compare(expression, "FALSE", true) == 0)
				return expression == "1" || string.Compare(expression, "TRUE", true) == 0;
			try
			{
				string sql = "SELECT (" + expression + ") AS v";
				List<Dictionary<string, object>> rows = record != null && folder != null
					? Query(user.Connection, sql + " FROM " + folder.DBTableName + " WHERE RECID=@p0", record.RecID)
					: Query(user.Connection, sql);
				return rows.Count > 0 && Convert.ToBoolean(rows[0]["v"]);
			}
			catch (Exception)
			{
				return false;
			}
		}
	}

	public class CompassApplicationClass : CompassApplication
	{
		/// <summary>The version written in the settings file that appSetting program.path names.</summary>
		public string Version
		{
			get
			{
				string path = ConfigurationManager.AppSettings["program.path"];
				if (path == null)
					throw Server.Fail("appSetting program.path is not set");
				return Server.Load(path).DocumentElement.GetAttribute("version");
			}
		}

		/// <summary>Start options: "-web &lt;settings file&gt;" and NAME=VALUE environment values.</summary>
		public CompassUser GetUser(string Name, string pwd, string startOptions)
		{
			CompassHelper helper = new CompassHelperClass();
			Dictionary<string, string> env = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			string path = null, arg;
			while ((arg = helper.getnextarg(ref startOptions)) != null)
			{
				if (arg == "-web")
					path = helper.getnextarg(ref startOptions);
				else if (arg.IndexOf('=') > 0)
					env[arg.Substring(0, arg.IndexOf('='))] = arg.Substring(arg.IndexOf('=') + 1);
			}
			if (path == null)
				throw Server.Fail("No settings file given with -web");
			CompassUserClass user = new CompassUserClass(this, Server.Load(path), env);
			try
			{
				return user.Login(Name, pwd) ? user : null;
			}
			catch (COMException e)
			{
				throw new COMException(e.Message, unchecked((int)0xD0000001));
			}
		}
	}

	public class CompassUserClass : CompassUser, IDisposable
	{
		static int logins;
		internal readonly XmlDocument Settings;
		internal string Connection;
		internal IUserInteraction Callback;
		readonly CompassApplicationClass application;
		readonly Dictionary<string, string> env;
		readonly Dictionary<string, CompassFolderClass> folders = new Dictionary<string, CompassFolderClass>(StringComparer.OrdinalIgnoreCase);
		string name;
		string[] groups;
		bool admin;
		RecordBuffer rootRecord, parentRecord;

		internal CompassUserClass(CompassApplicationClass application, XmlDocument settings, Dictionary<string, string> startEnv)
		{
			this.application = application;
			Settings = settings;
			Connection = settings.DocumentElement.SelectSingleNode("connection").InnerText;
			env = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (XmlElement e in settings.DocumentElement.SelectNodes("env"))
				env[e.GetAttribute("name")] = e.GetAttribute("value");
			foreach (KeyValuePair<string, string> pair in startEnv)
				env[pair.Key] = pair.Value;
		}

		internal bool Login(string user, string password)
		{
			List<Dictionary<string, object>> rows = Server.Query(Connection,
				"SELECT NAME, GROUPS, ISADMIN, ENV FROM USERS WHERE NAME=@p0 AND PASSWORD=@p1", user, password);
			if (rows.Count == 0)
				return false;
			name = (string)rows[0]["NAME"];
			groups = ((string)rows[0]["GROUPS"] ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			admin = (bool)rows[0]["ISADMIN"];
			foreach (string pair in ((string)rows[0]["ENV"] ?? string.Empty).Split(';'))
				if (pair.IndexOf('=') > 0)
					env[pair.Substring(0, pair.IndexOf('=')).Trim()] = pair.Substring(pair.IndexOf('=') + 1);
			env["USERID"] = name;
			// From here on the user's statements run on connections of its own pool, which Dispose closes.
			Connection = new NpgsqlConnectionStringBuilder(Connection) { ApplicationName = name + " #" + System.Threading.Interlocked.Increment(ref logins) }.ConnectionString;
			return true;
		}

		/// <summary>Ends the user's session: the database connections it holds are closed.</summary>
		public void Dispose()
		{
			NpgsqlConnection.ClearPool(new NpgsqlConnection(Connection));
		}

		/// <summary>Value of a named settings entry (text, condition, ...), or null.</summary>
		internal string Setting(string kind, string id)
		{
			foreach (XmlElement e in Settings.DocumentElement.SelectNodes(kind))
				if (string.Compare(e.GetAttribute("id"), id, true) == 0)
					return e.InnerText;
			return null;
		}

		internal string FindText(string id)
		{
			return Setting("text", id.TrimStart('#'));
		}

		internal XmlElement Menu(string menuName)
		{
			foreach (XmlElement e in Settings.DocumentElement.SelectNodes("menu"))
				if (string.Compare(e.GetAttribute("name"), menuName, true) == 0)
					return e;
			throw Server.Fail("Menu " + menuName + " not found");
		}

		public CompassFolder GetFolder(string folderName)
		{
			CompassFolderClass folder;
			lock (folders)
				if (!folders.TryGetValue(folderName, out folder))
					folders[folderName] = folder = new CompassFolderClass(this, folderName);
			return folder;
		}

		public void IsAdmin(ref bool pIsAdmin) { pIsAdmin = admin; }
		public string CallStrFunction(string aimkey, string FuncName, string arg1, string argopt) { return string.Empty; }
		public string ActiveGroup { get { return groups.Length > 0 ? groups[0] : string.Empty; } }
		public IUserInteraction UserInteractionCallback { set { Callback = value; } }
		public object Application { get { return application; } }
		public string AdditionalGroups { get { return string.Join(",", groups, Math.Min(1, groups.Length), Math.Max(0, groups.Length - 1)); } }
		public string AllGroups { get { return string.Join(",", groups); } }
		public string CopyToNamedRecord(RecordBuffer pSource) { throw new NotSupportedException(); }
		public int CheckAccess(string accessType) { throw new NotSupportedException(); }
		public RecordBuffer GetNamedRecord(string RecordName) { throw new NotSupportedException(); }
		public int ChangeDbPassword(string oldPwd, string newPwd) { throw new NotSupportedException(); }

		/// <summary>Nothing is cached, so there is nothing to synchronise.</summary>
		public void DbDatasync() { }

		public void SetEnv(string Name, string value) { lock (env) env[Name] = value; }
		public string Name { get { return name; } }
		public string UserID { get { return name; } }

		/// <summary>Returns 0 on success; a wrong old password changes nothing and returns 1.</summary>
		public int ChangePassword(string oldPwd, string newPwd)
		{
			if (Server.Execute(Connection, "UPDATE USERS SET PASSWORD=@p2, ENV=regexp_replace(COALESCE(ENV,''),'(^|;)CHANGE_PWD=[^;]*','') WHERE NAME=@p0 AND PASSWORD=@p1",
				name, oldPwd, newPwd) == 0)
				return 1;
			lock (env) env.Remove("CHANGE_PWD");
			return 0;
		}

		public void Trace(int Category, string Name, string Msg) { Log(Name + " " + Msg); }

		internal void Log(string message)
		{
			lock (application)
				File.AppendAllText(Path.Combine(Environment.CurrentDirectory, "server.log"),
					DateTime.Now.ToString("s") + " " + name + ": " + message + Environment.NewLine);
		}

		public string GetEnv(string Name)
		{
			string value;
			lock (env)
				return env.TryGetValue(Name, out value) ? value : string.Empty;
		}

		public void SetParentRecord(RecordBuffer pRec) { parentRecord = pRec; }
		public void SetRootRecord(RecordBuffer pRec) { rootRecord = pRec; }
		public bool isConnected() { return name != null; }

		/// <summary>
		/// The tree of the settings' &lt;config type="..."&gt; entry. The server keeps each user's
		/// trees as that user's profile, so edits (sort order, last folder) hold for later logins.
		/// </summary>
		public IConfigurationComponent GetConfiguration(CONFIGTYPE Type)
		{
			XmlElement root;
			lock (profiles)
			{
				if (!profiles.TryGetValue(name + "|" + Type, out root))
				{
					root = (XmlElement)Settings.DocumentElement.SelectSingleNode("config[@type='" + Type + "']");
					if (root == null)
						return null;
					profiles[name + "|" + Type] = root = (XmlElement)root.CloneNode(true);
				}
			}
			return new ConfigComponent((XmlElement)root.SelectSingleNode("*"));
		}

		static readonly Dictionary<string, XmlElement> profiles = new Dictionary<string, XmlElement>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Server functions the client calls by name; unknown names do nothing and return 0.</summary>
		public int CallFunction(string aimkey, string FuncName, string arg1, string argopt)
		{
			switch (FuncName.ToLowerInvariant())
			{
				case "___errlog":
					Log(arg1);
					return 0;
				case "___changepassword":
					return Callback == null ? 0 : Callback.Command(null, null, null, "CHANGEUSERPW", arg1);
				case "m_refresh_all":
					if (Callback != null)
						Callback.NotifyAction(10, string.Empty, 0);
					return 0;
				default:
					return 0;
			}
		}

		public string Substitute(string inStr) { return Server.Substitute(inStr, this, null, null); }

		/// <summary>The configured text of an id ("#TxGUI1799", "PWD5008 default text"); unknown ids come back unchanged.</summary>
		public string GetText(string ID)
		{
			string id = ID.Trim();
			return FindText(id.IndexOf(' ') > 0 ? id.Substring(0, id.IndexOf(' ')) : id) ?? ID;
		}
	}

	public class CompassHelperClass : CompassHelper
	{
		public string SubstituteComplete(CompassUser user, CompassFolder folder, RecordBuffer record, string stringToSubstitute)
		{
			return Server.Substitute(stringToSubstitute, user as CompassUserClass, folder as CompassFolderClass, record);
		}

		public string SubstituteComplete_DBSpec(CompassUser user, CompassFolder folder, RecordBuffer record, string stringToSubstitute)
		{
			return SubstituteComplete(user, folder, record, stringToSubstitute);
		}

		public string skipspace(string strIn)
		{
			return strIn == null ? null : strIn.TrimStart();
		}

		public string getnextarg(ref string strIn) { return Next(ref strIn, false); }

		public string getnextVarg(ref string strIn) { return Next(ref strIn, true); }

		/// <summary>Splits off the next whitespace-separated argument; double quotes group (and are kept only by getnextVarg).</summary>
		static string Next(ref string s, bool keepQuotes)
		{
			s = (s ?? string.Empty).TrimStart();
			if (s.Length == 0)
				return null;
			StringBuilder arg = new StringBuilder();
			bool quoted = false;
			int i = 0;
			for (; i < s.Length && (quoted || !char.IsWhiteSpace(s[i])); i++)
			{
				if (s[i] == '"')
				{
					quoted = !quoted;
					if (!keepQuotes)
						continue;
				}
				arg.Append(s[i]);
			}
			s = s.Substring(i);
			return arg.ToString();
		}
	}
}
