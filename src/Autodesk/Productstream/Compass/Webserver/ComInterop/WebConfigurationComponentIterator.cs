using Compass2000Server;
using Autodesk.Productstream.Compass.Webserver.Application;

namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	/// <summary>
	/// Used for iterators that return configuration components
	/// </summary>
	[System.Security.SuppressUnmanagedCodeSecurity]
	public sealed class WebConfigurationComponentIterator : ComWrapper
	{
		#region Constructor

		/// <summary>
		/// com iterator object
		/// </summary>
		private Compass2000Server.IConfigurationComponentIterator Iterator;
		
		/// <summary>
		/// Set private members to arguments
		/// </summary>
		/// <param name="iterator"></param>
		/// <param name="application"></param>
		public WebConfigurationComponentIterator( Compass2000Server.IConfigurationComponentIterator iterator, WebUserApplication application)
			: base( iterator, application)
		{
			// Keeps a typed reference to the same object that the base receives untyped.
			this.Iterator = iterator;
		}

		#endregion Constructors
		#region Operators

		/// <summary>
		/// Operator checks for null 
		/// </summary>
		/// <param name="firstWrapper"></param>
		/// <param name="secondWrapper"></param>
		/// <returns></returns>
		public static bool operator ==( WebConfigurationComponentIterator firstWrapper, WebConfigurationComponentIterator secondWrapper)
		{
			Compass2000Server.IConfigurationComponentIterator firstCom = null;
			Compass2000Server.IConfigurationComponentIterator secondCom = null;

			// IsNull avoids calling this operator recursively. A null wrapper counts as wrapping
			// null.
			if( !IsNull( firstWrapper))
			{
				firstCom = firstWrapper.Iterator;
			}
			if( !IsNull( secondWrapper))
			{
				secondCom = secondWrapper.Iterator;
			}
			// Interface references compare by identity, so two wrappers are equal only when they
			// share one server iterator.
			return( firstCom == secondCom);
		}

		/// <summary>
		/// Operator inverse
		/// </summary>
		/// <param name="firstWrapper"></param>
		/// <param name="secondWrapper"></param>
		/// <returns></returns>
		public static bool operator !=( WebConfigurationComponentIterator firstWrapper, WebConfigurationComponentIterator secondWrapper)
		{
			return( !( firstWrapper == secondWrapper));
		}

		/// <summary>
		/// Override to get hash code
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// Hashes the wrapped iterator so that the hash agrees with operator ==.
			return( this.Iterator.GetHashCode());
		}

		/// <summary>
		/// Override equals
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals( object obj)
		{
			return( this == obj as WebConfigurationComponentIterator);
		}

		#endregion
		/// <summary>
		/// Wraps the compass configuration component
		/// </summary>
		public WebConfigurationComponent Component
		{
			get 
			{
				Compass2000Server.IConfigurationComponent component = this.Iterator.Component;
				// A null component is returned as null, not wrapped, so callers can test the
				// result directly.
				if( component != null)
				{
					// Wrapping goes through the owning user application's Types instead of
					// constructing a wrapper here.
					return this._application.Types.GetConfigurationComponent( component);
				}
				return null;
			}
		}

		/// <summary>
		/// Resets the iterator to the beginning(null)
		/// </summary>
		public void Reset()
		{
			Iterator.Reset();
		}

		/// <summary>
		/// Move to next component
		/// </summary>
		public void Next()
		{
			Iterator.Next();
		}

	}
}
