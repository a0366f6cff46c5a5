using System;
using System.Reflection;

[assembly: AssemblyTitle("Webserver")]
[assembly: AssemblyDescription("Web client for the document-management server")]
[assembly: AssemblyVersion("3.1.1101.0")]
[assembly: AssemblyFileVersion("3.1.1101.0")]

namespace Autodesk.Productstream.Compass.Webserver {
	/// <summary>
	/// Assembly facts the application checks at start: the oldest server version this web
	/// server works with.
	/// </summary>
	public static class AssemblyInfo {
		public static readonly Version MinimumCompassVersion = new Version(3, 1, 0, 0);
	}
}
