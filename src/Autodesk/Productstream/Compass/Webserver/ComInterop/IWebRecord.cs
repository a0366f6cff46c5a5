/*
 * Record buffer tied to a folder. Values are read and written by item, Insert, Update and Delete
 * act on the record as a whole, Load and Merge take another record, Duplicate returns a copy, and
 * ComRecord exposes the raw buffer.
 */
using Compass2000Server;

namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	public interface IWebRecord
	{
		IWebFolder Folder {get;}
		int FieldCount {get;}
		int RecID {get;set;}
		string EntityType {get;}
		string KeyWhere {get;}
		int ElementRights {get;}
		RecordBuffer ComRecord {get;}

		string CallStrFunction(string FuncName, string Arg, string Text);
		object GetValue(object Item);
		void Insert();
		void SetValue(object Item, object newVal);
		bool CheckCondition(string Name);
		WebField GetField(object Item);
		void Delete();
		void Update();
		void Merge(IWebRecord pRec);
		void Load(IWebRecord pRec);
		int CallFunction(string FuncName, string Arg, string Text);
		string Substitute(string TextIn);
		IWebRecord Duplicate();
	}
}
