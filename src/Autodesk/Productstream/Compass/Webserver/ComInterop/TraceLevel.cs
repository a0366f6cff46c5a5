namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	/// <summary>
	/// Log levels for GlobalFunctions.logError: a message of a level is logged when the user's
	/// _AIM_TEST_ value has all its bits set.
	/// </summary>
	public static class TraceLevel
	{
		public const int Warning = 4;
	}
}
