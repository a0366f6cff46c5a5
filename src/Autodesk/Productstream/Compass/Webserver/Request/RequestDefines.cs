/*
 * Short request parameter names kept as constants, so every place that reads or writes a request
 * uses the same key.
 */
using System.Web;

using Autodesk.Productstream.Compass.Webserver.ComInterop;

namespace Autodesk.Productstream.Compass.Webserver.Request {
	public struct RequestDefines {
		public const string ParentRecordId = "prid";
		public const string StructureId = "stid";
		public const string RecordId = "recid";
		public const string SpecialKey = "special";
		public const string File = "file";
		public const string DocumentNr = "dnr";
		public const string Alias = "alias";
	}
}
