using Compass2000Server;

namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	/// <summary>
	/// Ordered set of records from one folder, reachable either by position or by RecID, with
	/// GetPosAtRecId and GetRecId converting between the two. It holds filter criteria, added as
	/// raw strings or as field, value and operator triples, and sort fields, next to calls that
	/// run, limit or break an update. It can be cloned, serialized to or read back from an object
	/// list passed as an int handle, or walked record by record through EnumSelection.
	/// </summary>
	public interface IWebSelection
	{
		int Count {get;}
		IWebFolder Folder {get; set;}
		CompassSelection ComSelection {get;}
		bool IsFake {get;}

		void Serialize(int pObjectList);
		void RemoveAll();
		IWebSelection Clone();
		int GetPosAtRecId(int RecID);
		void RemoveRecId(int RecID);
		void And(string Criterium);
		void SetSortFields(string Fields, string SortDirection);
		IWebRecord GetRecordAtRecId(int RecID);
		void ClearCriteria();
		bool HasHiddenElements();
		void EnumSelection(WebRecordFunction pRecBufFunc);
		void Remove(int Pos);
		bool IsUpdateRunning();
		int GetRecordByKey(IWebRecord pBuffer, out IWebRecord ppBuffer);
		string GetSortValueAt(int Pos);
		void BreakUpdate();
		void Or(string Criterium);
		int GetRecId(int Pos);
		void DoUpdate();
		int GetPosNearSortValue(string SortValue);
		void DeSerialize(int pOb); 
		void PutRecordAt(int Pos, IWebRecord ppBuffer);
		void AddANDCriterium(string Field, string value, string Operator);
		void PutRecId(int Pos, int RecID);
		IWebRecord GetRecordAt(int Pos);
		void AddORCriterium(string Field, string value, string Operator);
		/// <summary>
		/// RemoveDuplicates is an int flag, not a bool.
		/// </summary>
		void DoUpdateRange(int StartPos, int EndPos, int RemoveDuplicates);
		bool HasContent();
	}
}
