using System;
using System.Security;

namespace Autodesk.Productstream.Compass.Webserver.Application
{
	/// <summary>
	/// Marker permission a caller asserts to tell a tracer it may add the stack trace.
	/// </summary>
	public sealed class TraceStackPermission : CodeAccessPermission
	{
		public override IPermission Copy() { return new TraceStackPermission(); }
		public override void FromXml(SecurityElement elem) { }
		public override IPermission Intersect(IPermission target) { return target is TraceStackPermission ? Copy() : null; }
		public override bool IsSubsetOf(IPermission target) { return target is TraceStackPermission; }
		public override SecurityElement ToXml() { return new SecurityElement("IPermission"); }
	}

	/// <summary>
	/// Marker permission asserted around a server call made on behalf of another thread.
	/// </summary>
	public sealed class ThreadedCallPermission : CodeAccessPermission
	{
		public override IPermission Copy() { return new ThreadedCallPermission(); }
		public override void FromXml(SecurityElement elem) { }
		public override IPermission Intersect(IPermission target) { return target is ThreadedCallPermission ? Copy() : null; }
		public override bool IsSubsetOf(IPermission target) { return target is ThreadedCallPermission; }
		public override SecurityElement ToXml() { return new SecurityElement("IPermission"); }
	}

}
