using Compass2000Server;
using Autodesk.Productstream.Compass.Webserver.Application;

namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	/// <summary>
	/// Used to wrap a compass record buffer function and return it to the web
	/// </summary>
	[System.Security.SuppressUnmanagedCodeSecurity]
	public class WebRecordFunction : ComWrapper
	{
		private Compass2000Server.IRecBufFunction Function;
		#region Constructor
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="function"></param>
		/// <param name="application"></param>
		public WebRecordFunction( Compass2000Server.IRecBufFunction function, WebUserApplication application)
			: base( function, application)
		{
			// Typed reference to the same object the base receives.
			this.Function = function;
		}
		/// <summary>
		/// gets the com interface member for this class
		/// </summary>
		public Compass2000Server.IRecBufFunction ComFunction
		{
			get{ return Function;}
		}

		#endregion Constructors
		#region Operators

		/// <summary>
		/// Operator checks for null 
		/// </summary>
		/// <param name="firstWrapper"></param>
		/// <param name="secondWrapper"></param>
		/// <returns></returns>
		public static bool operator ==( WebRecordFunction firstWrapper, WebRecordFunction secondWrapper)
		{
			Compass2000Server.IRecBufFunction firstFunction = null;
			Compass2000Server.IRecBufFunction secondFunction = null;

			// IsNull avoids calling this operator recursively. A null wrapper counts as wrapping a
			// null function.
			if( !IsNull( firstWrapper))
			{
				firstFunction = firstWrapper.Function;
			}
			if( !IsNull( secondWrapper))
			{
				secondFunction = secondWrapper.Function;
			}
			// Equal only when both wrappers hold the same COM function reference.
			return( firstFunction == secondFunction);
		}

		/// <summary>
		/// Operator inverse
		/// </summary>
		/// <param name="firstWrapper"></param>
		/// <param name="secondWrapper"></param>
		/// <returns></returns>
		public static bool operator !=( WebRecordFunction firstWrapper, WebRecordFunction secondWrapper)
		{
			return( !( firstWrapper == secondWrapper));
		}

		/// <summary>
		/// Override to get hash code
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// Hashes the wrapped function so that the hash agrees with operator ==.
			return( this.Function.GetHashCode());
		}

		/// <summary>
		/// Override equals
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals( object obj)
		{
			return( this == obj as WebRecordFunction);
		}

		#endregion
		/// <summary>
		/// Executes the function specified on the given buffer
		/// </summary>
		/// <param name="pBuf"></param>
		/// <returns></returns>
		public int Execute( WebRecord pBuf)
		{
			// A null record is passed to the server as null instead of dereferencing ComRecord.
			// The server's integer result is returned unchanged.
			return Function.Execute( pBuf == null ? null : pBuf.ComRecord);
		}
	}
}
