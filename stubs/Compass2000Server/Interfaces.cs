// Stands in for the back-end server's COM interop library: the interfaces and enums of its type library.
namespace Compass2000Server
{
	/// <summary>ADO data type codes.</summary>
	public enum FieldTypeEnum
	{
		adInteger = 3, adDouble = 5, adDate = 7, adBoolean = 11, adDecimal = 14,
		adNumeric = 131, adDBDate = 133, adDBTimeStamp = 135, adVarNumeric = 139, adVarChar = 200
	}

	public enum CONFIGTYPE
	{
		VIEW_TYPE, FOLDER_TYPE, FOLDER_STRUCTURE, FILE_CONFIG_TYPE, FILE_CONFIG_STRUCTURE,
		ENTITY_CONFIG_TYPE, ENTITY_CONFIG_STRUCTURE, APPLICATION_TYPE, APPLICATION_STRUCTURE, STATUS_TYPE
	}

	public enum UI_ASKQ_ENUM { }

	public enum UI_FILE_DIALOG_FLAG { }

	public interface CompassApplication { }

	public interface ICompassUser
	{
		CompassFolder GetFolder(string folderName);
	}

	public interface CompassUser : ICompassUser { }

	public interface ICompassFolder
	{
		string Name { get; }
	}

	public interface CompassFolder : ICompassFolder { }

	public interface CompassSelection
	{
		void Serialize(int pObjectList);
		void RemoveAll();
		CompassSelection Clone();
		int GetPosAtRecId(int RecID);
		void RemoveRecId(int RecID);
		void And(string Criterium);
		void SetSortFields(string Fields, string SortDirection);
		int Count { get; }
		RecordBuffer GetRecordAtRecId(int RecID);
		void ClearCriteria();
		CompassFolder Folder { get; set; }
		bool HasHiddenElements();
		void EnumSelection(IRecBufFunction pRecBufFunc);
		void Remove(int Pos);
		bool IsUpdateRunning();
		int GetRecordByKey(RecordBuffer pBuffer, out RecordBuffer ppBuffer);
		string GetSortValueAt(int Pos);
		void BreakUpdate();
		void Or(string Criterium);
		int GetRecId(int Pos);
		void DoUpdate();
		int GetPosNearSortValue(string SortValue);
		void DeSerialize(int pOb);
		void PutRecordAt(int Pos, RecordBuffer ppBuffer);
		void AddANDCriterium(string Field, string value, string Operator);
		void PutRecId(int Pos, int RecID);
		RecordBuffer GetRecordAt(int Pos);
		void AddORCriterium(string Field, string value, string Operator);
		void DoUpdateRange(int StartPos, int EndPos, int RemoveDuplicates);
		bool HasContent();
		bool IsFake { get; }
	}

	public interface RecordBuffer
	{
		string CallStrFunction(string FuncName, string Arg, string Text);
		object GetValue(object Item);
		void Insert();
		void SetValue(object Item, object newVal);
		void CheckCondition(string Name, out bool pValue);
		CompassFolder Folder { get; }
		IUlmField GetField(object Item);
		int FieldCount { get; }
		int RecID { get; set; }
		void Delete();
		void Update();
		string EntityType { get; }
		void Merge(RecordBuffer pRec);
		void Load(RecordBuffer pRec);
		string KeyWhere { get; }
		int CallFunction(string FuncName, string Arg, string Text);
		string Substitute(string TextIn);
		RecordBuffer Duplicate();
		int ElementRights { get; }
		bool IsFake { get; }
	}

	public interface CompassHelper
	{
		string SubstituteComplete(CompassUser user, CompassFolder folder, RecordBuffer record, string stringToSubstitute);
		string SubstituteComplete_DBSpec(CompassUser user, CompassFolder folder, RecordBuffer record, string stringToSubstitute);
		string skipspace(string strIn);
		string getnextarg(ref string strIn);
		string getnextVarg(ref string strIn);
	}

	public interface IConfigurationComponent
	{
		void RestoreDefaults();
		void RemoveAttribute(string Name);
		string GetAttribute(string Name, bool bIgnoreSuper);
		IConfigurationComponent CreateChild(string Name);
		IConfigurationComponentIterator GetSuperIterator();
		IConfigurationComponentIterator GetComponentIterator(bool bIgnoreSuper);
		IConfigurationAttributeIterator GetAttributeIterator(bool bIgnoreSuper);
		void CreateAttribute(string Name);
		void Purge();
		void SetAttribute(string Name, string value, bool Private);
		int GetComponentCount(bool bIgnoreSuper);
		string Name { get; set; }
		void SetSuper(IConfigurationComponent pSuper);
		int GetAttributeCount(bool bIgnoreSuper);
		IConfigurationComponentIterator GetSubIterator();
		void GetProfile(out int pProfile);
		IConfigurationComponent GetSuper();
		bool Abstract { get; set; }
		void Publish();
		void GetFullPathName(out string pName);
		void Save(bool bRecursive);
		IConfigurationComponent GetChildComponent(object Name, bool bIgnoreSuper);
		void RemoveChild(string Name);
	}

	public interface IConfigurationComponentIterator
	{
		IConfigurationComponent Component { get; }
		void Reset();
		void Next();
	}

	public interface IConfigurationAttributeIterator
	{
		void Reset();
		string value { get; }
		string Name { get; }
		void Next();
	}

	public interface IInternalConfiguration { }

	public interface IMenu
	{
		string Argument { get; }
		bool HasBitmap();
		string CommandString { get; }
		bool HasSubMenu();
		string TooltipText { get; }
		bool IsSeparator();
		bool HasTooltipText();
		IMenu SubMenu { get; }
		string BitmapName { get; }
		int CommandId { get; }
		IMenu Next { get; }
		bool HasNext();
		string Text { get; }
	}

	public interface IUlmField
	{
		ushort NumericScale { get; set; }
		int ActualSize { get; }
		object GetChunk(int Length);
		object DataFormat { get; set; }
		ushort Precision { get; set; }
		object OriginalValue { get; }
		object UnderlyingValue { get; }
		int Attributes { get; set; }
		void AppendChunk(object Data);
		object value { get; set; }
		string Name { get; }
		int Type { get; set; }
	}

	public interface IRecBufFunction
	{
		int Execute(RecordBuffer pBuf);
	}

	/// <summary>A view of the client; the server asks it for the focused records and tells it of changes.</summary>
	public interface IViewBase
	{
		CompassSelection get_Focus(IViewBase pView);
		void NotifyAction(int Operation, string TableName, int RecID);
	}

	public interface IFolder
	{
		string DBViewName { get; }
		IInternalApplication Application { get; }
		string DBTableName { get; }
		IInternalConfiguration Configuration { get; }
		int Class { get; }
		CompassFolder CompassFolder { get; }
		string EntityType { get; }
		int get_DropEffect(IViewBase pView, int keyState, int pOleDataObject, int RecIdAtDropPos);
		void UpdateField(IViewBase pView, string FieldName, object value);
		string get_TextListFromID(string ID, out int pSelectedItem);
		bool TestKey(object Key);
		int get_FieldDec(int FieldNo);
		void DoDrop(IViewBase pView, int Effect, int pOleDataObject, int RecIdAtDropPos);
		bool CheckCondition(IViewBase pView, string Name);
		int get_FieldLen(int FieldNo);
		void DoMenuCommand(IViewBase pView, string MenuName, int Command);
		FieldTypeEnum get_FieldType(int FieldNo);
		RecordBuffer CreateBuffer();
		int get_ChkMenuCommand(IViewBase pView, string MenuName, int Command);
		string get_FieldName(int FieldNo);
		void GetRecordByKey(RecordBuffer pBuffer, out RecordBuffer ppBuffer, out int pCountRecBuf);
		void InvalidateCacheAtRecId(IViewBase pView, int RecID);
		int get_FieldNo(string FieldName);
		void Name(out string pName);
		void PutSelectionInDataSource(CompassSelection pSelection, out int pOleDataSource, out int DropEffects);
		IMenu get_Menu(IViewBase pView, string Name);
		void CreateSelection(out CompassSelection ppResult);
		string get_NewKey(string Argument);
		IConfigurationComponent GetConfiguration(string TypeString);
		int CallFunction(IViewBase pView, string FuncName, string Arg, string Text);
		RecordBuffer get_RecordAtRecId(int RecID);
		void Substitute(string InputString, out string pOutputString);
		bool IsFieldUpdateable(IViewBase pView, string FieldName);
	}

	public interface IInternalApplication
	{
		int EmergencyView { get; }
		CompassUser CompassUser { get; }
		IInternalConfiguration Configuration { get; }
		IUser GetUser();
		int get_ImageListSmall(string Name, out int pList);
		int get_ImageListLarge(string Name, out int pList);
		int get_ImageList48(string Name, out int pList);
		void Trace(int Category, string Name, string Msg);
		IConfigurationComponent GetConfiguration(string TypeString);
		string Substitute(string InputString);
		IFolder get_Folder(string Name);
	}

	public interface IUser { }

	public interface IUserInteraction
	{
		int Command(CompassFolder folder, CompassSelection selection, RecordBuffer record, string command, string argument);
		string Substitute(CompassFolder pIFolder, CompassSelection pISelection, RecordBuffer pIRecBuf, string Command, string Arg);
		int MessageBox(string message, string title, int type);
		void SetStatusBar(string statusText, string DBobject, string UserID, bool isConnected);
		string StringPromptX(string message, string Title, string labelOk, string labelCancel);
		int Choice(string list, string Title, string question, int start);
		void NotifyAction(int action, string dbName, int RecID);
		UI_ASKQ_ENUM AskQuestion(string labelDefault, string label2, string label3, string question, string Title);
		void EditRecord(string pTitle, string pCfgName, RecordBuffer pIRecBuf, bool modal);
		void OpenArchive(string GUIConfigName, RecordBuffer pIRecBuf);
		void CloseArchive(IViewBase pIView);
		string FileDialog(string path, string Name, string ext, string Msg, UI_FILE_DIALOG_FLAG flags);
	}
}
