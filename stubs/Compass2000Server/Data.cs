// Stands in for the back-end server's COM interop library: folders, selections, record buffers
// and fields, running on the PostgreSQL tables the settings file names.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Compass2000Server
{
	public class CompassFolderClass : CompassFolder
	{
		internal readonly CompassUserClass User;
		readonly XmlElement definition;
		readonly List<string> names = new List<string>();
		readonly List<FieldTypeEnum> types = new List<FieldTypeEnum>();
		readonly List<int> lengths = new List<int>(), decimals = new List<int>();

		/// <summary>The folder named in the settings (&lt;folder name table title entity key class&gt;); its fields are the table's columns.</summary>
		internal CompassFolderClass(CompassUserClass user, string name)
		{
			User = user;
			foreach (XmlElement e in user.Settings.DocumentElement.SelectNodes("folder"))
				if (string.Compare(e.GetAttribute("name"), name, true) == 0)
					definition = e;
			if (definition == null)
				throw Server.Fail("Folder " + name + " not found");
			foreach (Dictionary<string, object> column in Server.Query(user.Connection,
				"SELECT column_name, data_type, character_maximum_length, numeric_precision, numeric_precision_radix, numeric_scale FROM information_schema.columns WHERE table_name=@p0 ORDER BY ordinal_position",
				DBTableName.ToLowerInvariant()))
			{
				string type = (string)column["data_type"];
				names.Add(((string)column["column_name"]).ToUpperInvariant());
				// Integers count as numbers with no decimals: the client treats only these codes as number columns.
				types.Add(type == "double precision" || type == "real" ? FieldTypeEnum.adDouble
					: type == "integer" || type == "smallint" || type == "bigint" || type == "numeric" ? FieldTypeEnum.adNumeric
					: type == "date" ? FieldTypeEnum.adDBDate
					: type.StartsWith("timestamp") ? FieldTypeEnum.adDBTimeStamp
					: type == "boolean" ? FieldTypeEnum.adBoolean : FieldTypeEnum.adVarChar);
				// Binary precisions (integers, floats) are given in bits: report decimal digits.
				int length = Convert.ToInt32(column["character_maximum_length"] ?? column["numeric_precision"] ?? 255);
				lengths.Add(Convert.ToInt32(column["numeric_precision_radix"] ?? 10) == 2 ? (int)Math.Ceiling(length * Math.Log10(2)) : length);
				decimals.Add(Convert.ToInt32(column["numeric_scale"] ?? 0));
			}
		}

		string Definition(string attribute, string fallback)
		{
			string value = definition.GetAttribute(attribute);
			return value.Length > 0 ? value : fallback;
		}

		public string Name { get { return definition.GetAttribute("name"); } }
		public string Title { get { return User.Substitute(Definition("title", Name)); } }
		public string DBTableName { get { return Definition("table", Name); } }
		public string DBViewName { get { return Definition("view", DBTableName); } }
		public string EntityType { get { return Definition("entity", string.Empty); } }
		public int Class { get { return int.Parse(Definition("class", "1")); } }
		internal string KeyField { get { return Definition("key", "AIMKEY"); } }
		internal List<string> Fields { get { return names; } }

		void Check(int FieldNo)
		{
			if (FieldNo < 0 || FieldNo >= names.Count)
				throw Server.Fail("Field number " + FieldNo + " out of range in " + Name);
		}

		/// <summary>Accepts "NAME" as well as "#NAME"/"#(NAME)"; -1 when the folder has no such field.</summary>
		public int GetFieldNo(string FieldName) { return names.IndexOf(Server.FieldName(FieldName).ToUpperInvariant()); }
		public string GetFieldName(int FieldNo) { Check(FieldNo); return names[FieldNo]; }
		public FieldTypeEnum GetFieldType(int FieldNo) { Check(FieldNo); return types[FieldNo]; }
		public int GetFieldLen(int FieldNo) { Check(FieldNo); return lengths[FieldNo]; }
		public int GetFieldDec(int FieldNo) { Check(FieldNo); return decimals[FieldNo]; }
		public bool IsFieldUpdateable(IViewBase pView, string FieldName) { return GetFieldNo(FieldName) >= 0 && Server.FieldName(FieldName).ToUpperInvariant() != "RECID"; }

		public CompassSelection CreateSelection() { return new CompassSelectionClass(this); }
		public RecordBuffer CreateBuffer() { return new RecordBufferClass(this); }

		readonly Dictionary<int, RecordBufferClass> records = new Dictionary<int, RecordBufferClass>();

		/// <summary>The folder keeps one buffer per record, so the same record is the same object; it is read again on each call.</summary>
		public RecordBuffer GetRecordAtRecId(int RecID)
		{
			RecordBufferClass record;
			lock (records)
				if (!records.TryGetValue(RecID, out record))
					records[RecID] = record = new RecordBufferClass(this);
			record.Read(RecID);
			return record;
		}

		/// <summary>Finds the record whose key equals the buffer's key; returns how many matched.</summary>
		public int GetRecordByKey(RecordBuffer pBuffer, ref RecordBuffer ppBuffer)
		{
			List<Dictionary<string, object>> rows = Server.Query(User.Connection,
				"SELECT RECID FROM " + DBTableName + " WHERE " + KeyField + "=@p0 ORDER BY RECID", Server.Format(pBuffer.GetValue(KeyField)));
			ppBuffer = rows.Count == 0 ? null : GetRecordAtRecId(Convert.ToInt32(rows[0]["RECID"]));
			return rows.Count;
		}

		public string Substitute(string InputString) { return Server.Substitute(InputString, User, this, null); }
		public IConfigurationComponent GetConfiguration(CONFIGTYPE Type) { return User.GetConfiguration(Type); }
		public string GetTextListFromID(string ID, ref int pSelectedItem) { return User.FindText(ID) ?? string.Empty; }
		public bool CheckCondition(IViewBase pView, string Name) { return Server.Condition(Name, User, this, null); }
		public bool CheckConditionRec(RecordBuffer pFocusedRecord, CompassSelection pSelected, string Name) { return Server.Condition(Name, User, this, pFocusedRecord); }
		/// <summary>
		/// m_Refresh_All tells the calling view to reload its records; other functions are the user's.
		/// </summary>
		public int CallFunction(IViewBase pView, string FuncName, string Arg, string Text)
		{
			if (pView != null && string.Compare(FuncName, "m_Refresh_All", true) == 0)
			{
				pView.NotifyAction(10, string.Empty, 0);
				return 0;
			}
			return User.CallFunction(string.Empty, FuncName, Arg, Text);
		}
		public int CallFunctionRec(RecordBuffer pFocusedRecord, CompassSelection pSelected, string FuncName, string Arg, string Text) { return User.CallFunction(string.Empty, FuncName, Arg, Text); }

		/// <summary>Nothing is cached.</summary>
		public void InvalidateCacheAtRecId(IViewBase pView, int RecID) { }

		public IMenu GetMenu(IViewBase pView, string Name) { return MenuItem.First(User.Menu(Name), User); }
		public IMenu GetMenuRec(RecordBuffer pFocusedRecord, CompassSelection pSelected, string Name) { return GetMenu(null, Name); }
		public int GetChkMenuCommand(IViewBase pView, string MenuName, int Command) { return GetChkMenuCommandRec(FocusOf(pView), null, MenuName, Command); }

		/// <summary>1 (enabled) unless the item sets state; record commands without a focused record are disabled (0); unknown items -1.</summary>
		public int GetChkMenuCommandRec(RecordBuffer pFocused, CompassSelection pSelected, string MenuName, int Command)
		{
			XmlElement item = MenuItem.Find(User.Menu(MenuName), Command);
			if (item == null)
				return -1;
			if (pFocused == null && item.GetAttribute("command").StartsWith("delete"))
				return 0;
			return item.HasAttribute("state") ? int.Parse(item.GetAttribute("state")) : 1;
		}

		public void DoMenuCommand(IViewBase pView, string MenuName, int Command) { DoMenuCommandRec(FocusOf(pView), null, MenuName, Command); }

		/// <summary>The first record the view has in focus, or null.</summary>
		private static RecordBuffer FocusOf(IViewBase view)
		{
			CompassSelection focus = view == null ? null : view.get_Focus(view);
			return focus != null && focus.Count > 0 ? focus.GetRecordAt(0) : null;
		}

		/// <summary>
		/// Runs the item's command: "delete" deletes the focused record, "refresh" reloads the views,
		/// "open VIEW" / "edit VIEW" open a window, "message TEXT" shows a message, and
		/// "command NAME ARGS" hands a named command to the client, "upload N" asks the client for a file
		/// and stores it as the focused record's document N; "ask", "input" and "choice" ask the user and
		/// write the answer into a field, "close" and "version" close the window and report the web
		/// server's version; each ends in the matching callback.
		/// </summary>
		public void DoMenuCommandRec(RecordBuffer pFocusedRecord, CompassSelection pSelected, string MenuName, int Command)
		{
			XmlElement item = MenuItem.Find(User.Menu(MenuName), Command);
			if (item == null)
				throw Server.Fail("Menu command " + Command + " not found in " + MenuName);
			string arguments = Server.Substitute(item.GetAttribute("command"), User, this, pFocusedRecord);
			// "each" adds its text once per selected record (for the focused one when none is selected).
			bool selected = pSelected != null && pSelected.Count > 0;
			for (int i = 0; item.HasAttribute("each") && i < (selected ? pSelected.Count : 1); i++)
				arguments += " " + Server.Substitute(item.GetAttribute("each"), User, this, selected ? pSelected.GetRecordAt(i) : pFocusedRecord);
			CompassHelper helper = new CompassHelperClass();
			string verb = helper.getnextarg(ref arguments) ?? string.Empty;
			arguments = arguments.Trim();
			IUserInteraction ui = User.Callback;
			switch (verb.ToLowerInvariant())
			{
				case "delete":
					if (pFocusedRecord == null)
						throw Server.Fail("No record to delete");
					int recId = pFocusedRecord.RecID;
					pFocusedRecord.Delete();
					if (ui != null)
						ui.NotifyAction(1, Name, recId);
					break;
				case "refresh":
					if (ui != null)
						ui.NotifyAction(10, Name, 0);
					break;
				case "open":
					if (ui != null)
						ui.OpenArchive(arguments, pFocusedRecord);
					break;
				case "edit":
					if (ui != null)
						ui.EditRecord(Title, arguments, pFocusedRecord, true);
					User.Callback.NotifyAction(3, Name, pFocusedRecord.RecID);
					break;
				case "message":
					if (ui != null)
						ui.MessageBox(arguments, Title, 0);
					break;
				case "command":
					string name = helper.getnextarg(ref arguments);
					if (ui != null)
						ui.Command(this, pSelected, pFocusedRecord, name, arguments.Trim());
					break;
				case "upload":
					string target = pFocusedRecord == null ? null : pFocusedRecord.Substitute("#(DTY:CONTAINER" + arguments + ")");
					if (string.IsNullOrEmpty(target) || ui == null)
						throw Server.Fail("No document " + arguments + " to upload");
					string file = ui.FileDialog(System.IO.Path.GetDirectoryName(target), System.IO.Path.GetFileName(target), System.IO.Path.GetExtension(target), User.Substitute(item.GetAttribute("text")), 0);
					if (!string.IsNullOrEmpty(file) && file != target)
					{
						System.IO.File.Copy(file, target, true);
						ui.NotifyAction(3, Name, pFocusedRecord.RecID);
					}
					break;
				case "ask":
					// ask FIELD=VALUE QUESTION: the first button (Yes) writes VALUE into the field.
					string[] assignment = helper.getnextarg(ref arguments).Split(new char[] { '=' }, 2);
					if ((int)ui.AskQuestion("Yes", "No", string.Empty, arguments.Trim(), Title) == 1)
						Store(pFocusedRecord, assignment[0], assignment[1]);
					break;
				case "input":
					// input FIELD PROMPT: the answer goes into the field; no answer (an exception) leaves it.
					string field = helper.getnextarg(ref arguments), answer;
					try
					{
						answer = ui.StringPromptX(arguments.Trim(), Title, "OK", "Cancel");
					}
					catch (System.Runtime.InteropServices.COMException)
					{
						break;
					}
					Store(pFocusedRecord, field, answer);
					break;
				case "choice":
					// choice FIELD "A|B|.." QUESTION: the chosen item goes into the field.
					field = helper.getnextarg(ref arguments);
					List<string> items = new List<string>(helper.getnextarg(ref arguments).Split('|'));
					int chosen = ui.Choice(string.Join("\n", items), Title, arguments.Trim(), items.IndexOf(Server.Format(pFocusedRecord.GetValue(field))));
					if (chosen >= 0)
						Store(pFocusedRecord, field, items[chosen]);
					break;
				case "close":
					ui.CloseArchive(null);
					break;
				case "version":
					ui.MessageBox("Web server " + ui.Substitute(this, pSelected, pFocusedRecord, "GETVERSION", string.Empty), Title, 0);
					break;
				default:
					throw Server.Fail("Unknown command " + verb);
			}
		}

		/// <summary>Writes the value into the record's field, saves it and tells the client the record changed.</summary>
		void Store(RecordBuffer record, string field, object value)
		{
			record.SetValue(field, value);
			record.Update();
			User.Callback.NotifyAction(3, Name, record.RecID);
		}

		public IInternalConfiguration Configuration { get { throw new NotSupportedException(); } }
		public void UpdateField(IViewBase pView, string FieldName, object value) { throw new NotSupportedException(); }
		public bool TestKey(object Key) { throw new NotSupportedException(); }
		public void DoDrop(IViewBase pView, int Effect, int pOleDataObject, int RecIdAtDropPosition) { throw new NotSupportedException(); }
		public int GetDropEffect(IViewBase pView, int keyState, int pOleDataObject, int RecIdAtDropPosition) { throw new NotSupportedException(); }
		public string GetNewKey(string Argument) { throw new NotSupportedException(); }
		public int PutSelectionInDataSource(CompassSelection pSelection, ref int pOleDataSource) { throw new NotSupportedException(); }
	}

	public class CompassSelectionClass : CompassSelection
	{
		CompassFolderClass folder;
		string where = string.Empty, order = string.Empty;
		List<object> parameters = new List<object>();
		List<int> recIds = new List<int>();

		internal CompassSelectionClass(CompassFolderClass folder)
		{
			this.folder = folder;
		}

		/// <summary>Criteria are SQL conditions on the folder's table, kept as given.</summary>
		public void And(string Criterium) { Combine(" AND ", Criterium); }
		public void Or(string Criterium) { Combine(" OR ", Criterium); }

		void Combine(string op, string criterium)
		{
			where = where.Length == 0 ? "(" + criterium + ")" : "(" + where + op + "(" + criterium + "))";
		}

		/// <summary>FIELD OPERATOR value, with the value passed as a parameter.</summary>
		public void AddANDCriterium(string Field, string value, string Operator) { And(Field + " " + Operator + " @p" + parameters.Count); parameters.Add(value); }
		public void AddORCriterium(string Field, string value, string Operator) { Or(Field + " " + Operator + " @p" + parameters.Count); parameters.Add(value); }

		public void ClearCriteria()
		{
			where = string.Empty;
			parameters.Clear();
		}

		/// <summary>Appends each comma-separated field with the direction (ASC or DESC).</summary>
		public void SetSortFields(string Fields, string SortDirection)
		{
			string direction = string.Compare(SortDirection, "DESC", true) == 0 ? " DESC" : " ASC";
			foreach (string field in Fields.Split(','))
				if (field.Trim().Length > 0)
					order += (order.Length > 0 ? ", " : string.Empty) + Server.FieldName(field) + direction;
		}

		/// <summary>Reads the record ids that match the criteria, in sort order.</summary>
		public void DoUpdate()
		{
			string sql = "SELECT RECID FROM " + folder.DBTableName + (where.Length > 0 ? " WHERE " + where : string.Empty)
				+ " ORDER BY " + (order.Length > 0 ? order + ", " : string.Empty) + "RECID";
			List<int> ids = new List<int>();
			foreach (Dictionary<string, object> row in Server.Query(folder.User.Connection, sql, parameters.ToArray()))
				ids.Add(Convert.ToInt32(row["RECID"]));
			recIds = ids;
		}

		public int Count { get { return recIds.Count; } }

		public int GetRecId(int Pos)
		{
			if (Pos < 0 || Pos >= recIds.Count)
				throw Server.Fail("Position " + Pos + " out of range");
			return recIds[Pos];
		}

		public RecordBuffer GetRecordAt(int Pos) { return folder.GetRecordAtRecId(GetRecId(Pos)); }
		public RecordBuffer GetRecordAtRecId(int RecID) { return folder.GetRecordAtRecId(RecID); }
		public int GetPosAtRecId(int RecID) { return recIds.IndexOf(RecID); }

		/// <summary>Inserts the id at the position; -1 (or past the end) appends.</summary>
		public void PutRecId(int Pos, int RecID)
		{
			if (Pos < 0 || Pos > recIds.Count)
				recIds.Add(RecID);
			else
				recIds.Insert(Pos, RecID);
		}

		public void PutRecordAt(int Pos, RecordBuffer ppBuffer) { PutRecId(Pos, ppBuffer.RecID); }
		public void RemoveRecId(int RecID) { recIds.Remove(RecID); }
		public void Remove(int Pos) { GetRecId(Pos); recIds.RemoveAt(Pos); }
		public void RemoveAll() { recIds.Clear(); }
		public bool HasContent() { return recIds.Count > 0; }

		public CompassSelection Clone()
		{
			CompassSelectionClass copy = (CompassSelectionClass)MemberwiseClone();
			copy.parameters = new List<object>(parameters);
			copy.recIds = new List<int>(recIds);
			return copy;
		}

		public CompassFolder Folder
		{
			get { return folder; }
			set { folder = (CompassFolderClass)value; }
		}

		public void EnumSelection(IRecBufFunction pRecBufFunc)
		{
			foreach (int recId in recIds.ToArray())
				pRecBufFunc.Execute(folder.GetRecordAtRecId(recId));
		}

		public int GetRecordByKey(RecordBuffer pBuffer, out RecordBuffer ppBuffer)
		{
			ppBuffer = null;
			int count = folder.GetRecordByKey(pBuffer, ref ppBuffer);
			if (ppBuffer != null && !recIds.Contains(ppBuffer.RecID))
			{
				ppBuffer = null;
				count = 0;
			}
			return count;
		}

		public bool HasHiddenElements() { return false; }
		public bool IsUpdateRunning() { return false; }
		public void BreakUpdate() { }
		public bool IsFake { get { return false; } }
		public void Serialize(int pObjectList) { throw new NotSupportedException(); }
		public void DeSerialize(int pOb) { throw new NotSupportedException(); }
		public string GetSortValueAt(int Pos) { throw new NotSupportedException(); }
		public int GetPosNearSortValue(string SortValue) { throw new NotSupportedException(); }
		public void DoUpdateRange(int StartPos, int EndPos, int RemoveDuplicates) { throw new NotSupportedException(); }
	}

	public class RecordBufferClass : RecordBuffer
	{
		readonly CompassFolderClass folder;
		internal Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		internal Dictionary<string, object> Original = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		int recId;

		/// <summary>An empty buffer of the folder; values that are no columns (client flags) are kept but never written.</summary>
		internal RecordBufferClass(CompassFolderClass folder)
		{
			this.folder = folder;
			foreach (string field in folder.Fields)
				Values[field] = null;
		}

		internal void Read(int id)
		{
			List<Dictionary<string, object>> rows = Server.Query(folder.User.Connection, "SELECT * FROM " + folder.DBTableName + " WHERE RECID=@p0", id);
			if (rows.Count == 0)
				throw Server.Fail("Record " + id + " not found in " + folder.Name);
			foreach (KeyValuePair<string, object> pair in rows[0])
				Values[pair.Key] = Original[pair.Key] = pair.Value;
			recId = id;
		}

		string Key(object Item)
		{
			if (Item is int)
				return folder.GetFieldName((int)Item);
			string name = Server.FieldName(Convert.ToString(Item));
			if (!Values.ContainsKey(name))
				throw Server.Fail("Field " + name + " not found in " + folder.Name);
			return name;
		}

		public object GetValue(object Item) { return Values[Key(Item)]; }

		public void SetValue(object Item, object newVal)
		{
			string name = Item is int ? folder.GetFieldName((int)Item) : Server.FieldName(Convert.ToString(Item));
			Values[name] = newVal;
		}

		public IUlmField GetField(object Item) { return new UlmField(this, Key(Item)); }
		public int FieldCount { get { return folder.Fields.Count; } }
		public int RecID { get { return recId; } set { recId = value; } }
		public CompassFolder Folder { get { return folder; } }
		public string EntityType { get { return folder.EntityType; } }

		/// <summary>The condition that finds this record by its key, e.g. AIMKEY='1001'.</summary>
		public string KeyWhere { get { return folder.KeyField + "='" + Server.Format(Values[folder.KeyField]).Replace("'", "''") + "'"; } }

		List<string> Written()
		{
			List<string> fields = new List<string>();
			foreach (string field in folder.Fields)
				if (field != "RECID" && (Values[field] != null || Original.ContainsKey(field)))
					fields.Add(field);
			return fields;
		}

		object[] Arguments(List<string> fields)
		{
			object[] args = new object[fields.Count + 1];
			for (int i = 0; i < fields.Count; i++)
				args[i] = Values[fields[i]];
			args[fields.Count] = recId;
			return args;
		}

		public void Insert()
		{
			List<string> fields = Written();
			string[] markers = new string[fields.Count];
			for (int i = 0; i < fields.Count; i++)
				markers[i] = "@p" + i;
			string sql = "INSERT INTO " + folder.DBTableName + " (" + string.Join(", ", fields) + ") VALUES (" + string.Join(", ", markers) + ") RETURNING RECID";
			Read(Convert.ToInt32(Server.Query(folder.User.Connection, sql, Arguments(fields))[0]["RECID"]));
		}

		public void Update()
		{
			List<string> fields = Written();
			string[] sets = new string[fields.Count];
			for (int i = 0; i < fields.Count; i++)
				sets[i] = fields[i] + "=@p" + i;
			if (fields.Count == 0 || Server.Execute(folder.User.Connection,
				"UPDATE " + folder.DBTableName + " SET " + string.Join(", ", sets) + " WHERE RECID=@p" + fields.Count, Arguments(fields)) == 0)
				throw Server.Fail("Record " + recId + " not found in " + folder.Name);
			Read(recId);
		}

		public void Delete()
		{
			if (Server.Execute(folder.User.Connection, "DELETE FROM " + folder.DBTableName + " WHERE RECID=@p0", recId) == 0)
				throw Server.Fail("Record " + recId + " not found in " + folder.Name);
		}

		/// <summary>Takes over every field value and the record id of the other buffer.</summary>
		public void Load(RecordBuffer pRec)
		{
			if (pRec == null)
			{
				Read(recId);
				return;
			}
			foreach (string field in folder.Fields)
				Values[field] = pRec.GetValue(field);
			recId = pRec.RecID;
		}

		/// <summary>Takes over the values the other buffer has set.</summary>
		public void Merge(RecordBuffer pRec)
		{
			foreach (string field in folder.Fields)
			{
				object value = pRec.GetValue(field);
				if (value != null && field != "RECID")
					Values[field] = value;
			}
		}

		public RecordBuffer Duplicate()
		{
			RecordBufferClass copy = new RecordBufferClass(folder);
			foreach (string field in folder.Fields)
				copy.Values[field] = field == "RECID" ? null : Values[field];
			return copy;
		}

		public string Substitute(string TextIn) { return Server.Substitute(TextIn, folder.User, folder, this); }
		public void CheckCondition(string Name, out bool pValue) { pValue = Server.Condition(Name, folder.User, folder, this); }
		public int CallFunction(string FuncName, string Arg, string Text) { return folder.User.CallFunction(string.Empty, FuncName, Arg, Text); }
		public string CallStrFunction(string FuncName, string Arg, string Text) { return folder.User.CallStrFunction(string.Empty, FuncName, Arg, Text); }
		public bool IsFake { get { return false; } }
		public int ElementRights { get { throw new NotSupportedException(); } }
	}

	/// <summary>One field of a record buffer.</summary>
	sealed class UlmField : IUlmField
	{
		readonly RecordBufferClass record;
		readonly string name;
		readonly int number;

		public UlmField(RecordBufferClass record, string name)
		{
			this.record = record;
			this.name = name;
			number = ((CompassFolderClass)record.Folder).GetFieldNo(name);
		}

		CompassFolderClass Folder { get { return (CompassFolderClass)record.Folder; } }
		public string Name { get { return name; } }
		public object value { get { return record.GetValue(name); } set { record.SetValue(name, value); } }
		public object OriginalValue { get { object v; return record.Original.TryGetValue(name, out v) ? v : null; } }
		public object UnderlyingValue { get { return OriginalValue; } }
		public int Type { get { return number < 0 ? (int)FieldTypeEnum.adVarChar : (int)Folder.GetFieldType(number); } set { throw new NotSupportedException(); } }
		public int ActualSize { get { return Server.Format(value).Length; } }
		public ushort Precision { get { return (ushort)(number < 0 ? 0 : Folder.GetFieldLen(number)); } set { throw new NotSupportedException(); } }
		public ushort NumericScale { get { return (ushort)(number < 0 ? 0 : Folder.GetFieldDec(number)); } set { throw new NotSupportedException(); } }
		public object DataFormat { get { return null; } set { throw new NotSupportedException(); } }
		public int Attributes { get { return 0; } set { throw new NotSupportedException(); } }
		public object GetChunk(int Length) { throw new NotSupportedException(); }
		public void AppendChunk(object Data) { throw new NotSupportedException(); }
	}
}
