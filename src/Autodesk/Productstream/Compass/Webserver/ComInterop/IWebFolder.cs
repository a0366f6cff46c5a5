/*
 * Wraps one server-side folder: its table, view and entity metadata, lookups between field numbers
 * and names, record buffers and selections, menus, conditions, functions, drag-and-drop and key
 * handling. Menus, conditions, functions and menu commands come in two forms, one evaluated
 * against a view and one against a focused record plus a selection, so callers with only a record
 * and no view can still use them. Configuration and the COM folder are exposed for callers that
 * need the raw server objects.
 */
using System;

using Compass2000Server;

namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	public interface IWebFolder
	{
		string DBViewName {get;}
		string Title {get;}
		string DBTableName {get;}
		IInternalConfiguration Configuration {get;}
		int Class {get;}
		string Name {get;}
		string EntityType {get;}
		WebUser User {get;}
		CompassFolder ComFolder {get;}

		int GetFieldDec(int FieldNo);
		void UpdateField(IWebViewBase pView, string FieldName, object value);
		bool TestKey(object Key);
		int GetChkMenuCommandRec(IWebRecord pFocused, IWebSelection pSelected, string MenuName, int Command);
		/// <summary>
		/// The OLE data object and the drop position are passed as plain ints, not typed
		/// references.
		/// </summary>
		void DoDrop(IWebViewBase pView, int Effect, int pOleDataObject, int RecIdAtDropPosition);
		FieldTypeEnum GetFieldType(int FieldNo);
		int GetChkMenuCommand(IWebViewBase pView, string MenuName, int Command);
		bool CheckCondition(IWebViewBase pView, string Name);
		IWebRecord GetRecordAtRecId(int RecID);
		/// <summary>
		/// Returns the text list for ID and reports the selected item through pSelectedItem.
		/// </summary>
		string GetTextListFromID(string ID, out int pSelectedItem);
		void DoMenuCommand(IWebViewBase pView, string MenuName, int Command);
		int GetDropEffect(IWebViewBase pView, int keyState, int pOleDataObject, int RecIdAtDropPosition);
		void DoMenuCommandRec(IWebRecord pFocusedRecord, IWebSelection pSelected, string MenuName, int Command);
		IWebRecord CreateBuffer();
		/// <summary>
		/// The key is read from pBuffer, the found record comes back through ppBuffer, and the int
		/// result is returned separately.
		/// </summary>
		int GetRecordByKey(IWebRecord pBuffer, out IWebRecord ppBuffer);
		void InvalidateCacheAtRecId(IWebViewBase pView, int RecID);
		string GetNewKey(string Argument);
		WebMenu GetMenuRec(IWebRecord pFocusedRecord, IWebSelection pSelected, string Name);
		/// <summary>
		/// The data source handle is passed by ref, so the callee can change the caller's value.
		/// </summary>
		int PutSelectionInDataSource(IWebSelection pSelection, ref int pOleDataSource);
		bool CheckConditionRec(IWebRecord pFocusedRecord, IWebSelection pSelected, string Name);
		int CallFunctionRec(IWebRecord pFocusedRecord, IWebSelection pSelected, string FuncName, string Arg, string Text);
		string GetFieldName(int FieldNo);
		IWebSelection CreateSelection();
		WebConfigurationComponent GetConfiguration(CONFIGTYPE Type);
		WebMenu GetMenu(IWebViewBase pView, string Name);
		int CallFunction(IWebViewBase pView, string FuncName, string Arg, string Text);
		int GetFieldNo(string FieldName);
		int GetFieldLen(int FieldNo);
		string Substitute(string InputString);
		bool IsFieldUpdateable(IWebViewBase pView, string FieldName);
	}
}
