using System;

namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	/// <summary>
	/// Thrown when a server call failed for every source it was tried on.
	/// </summary>
	public class ProcessingFailedException : Exception
	{
		public ProcessingFailedException() : base("Processing failed in the server")
		{
		}
	}
}
