/*
 * View over a folder that sits in a parent and child tree, with an active child and a flag for the
 * last active view. It keeps selection and focus by record id, exposes the shown, selected and
 * focused records as selections, and takes notices about child changes and about record actions,
 * given as an operation with a table name and RecID.
 */
namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	public interface IWebViewBase
	{
		IWebFolder Folder {get;}
		int ChildrenCount {get;}
		int ActiveChild {get;set;}
		int Class {get;}
		string Name {get;}
		int SelectedCount {get;}
		string LastCreatedChildName {get;}
		IWebViewBase Parent {get;}
		bool RefreshNeeded {get;set;}
		bool IsLastActiveView {get;set;}

		IWebSelection get_Selected(IWebViewBase pView);
		void NotifyChildChanged(IWebViewBase pView);
		void ConfigurationChanged();
		void Focus(int RecID);
		void SelectNone();
		void NotifyAction(NotifyOperator Operation, string TableName, int RecID);
		void EditField(int RecID, string FieldName);
		IWebViewBase GetActiveFolderView();
		void SelectInvert();
		IWebSelection get_Shown();
		void DoUpdate();
		bool DoRefresh();
		IWebViewBase get_Child(int Number);
		void SelectRemove(int RecID);
		WebConfigurationComponent GetConfiguration(string TypeString);
		void StartDesigner();
		IWebSelection get_Focus(IWebViewBase pView);
		void SelectToggle(int RecID);
		void SelectSet(int RecID);
		void SelectAll();
	}
}
