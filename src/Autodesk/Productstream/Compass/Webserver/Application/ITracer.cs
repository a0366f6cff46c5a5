using System;

namespace Autodesk.Productstream.Compass.Webserver.Application
{
	/// <summary>
	/// A running trace section; disposing it ends the section.
	/// </summary>
	public interface ITracer : IDisposable
	{
	}
}
