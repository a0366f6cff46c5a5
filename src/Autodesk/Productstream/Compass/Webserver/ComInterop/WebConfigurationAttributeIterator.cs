using Compass2000Server;
using Autodesk.Productstream.Compass.Webserver.Application;

namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	/// <summary>
	/// Used for iterators that return configuration attributes
	/// </summary>
	[System.Security.SuppressUnmanagedCodeSecurity]
	public sealed class WebConfigurationAttributeIterator : ComWrapper
	{
		#region Constructor

		/// <summary>
		/// Typed reference to the same object the base receives. Name and value read whatever
		/// position this iterator is at.
		/// </summary>
		private Compass2000Server.IConfigurationAttributeIterator Iterator;
		public WebConfigurationAttributeIterator( Compass2000Server.IConfigurationAttributeIterator iterator, WebUserApplication application)
			: base( iterator, application)
		{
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
		public static bool operator ==( WebConfigurationAttributeIterator firstWrapper, WebConfigurationAttributeIterator secondWrapper)
		{
			Compass2000Server.IConfigurationAttributeIterator firstCom = null;
			Compass2000Server.IConfigurationAttributeIterator secondCom = null;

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
			// Compares interface references by identity, not by attribute name or value.
			return( firstCom == secondCom);
		}

		/// <summary>
		/// Operator inverse
		/// </summary>
		/// <param name="firstWrapper"></param>
		/// <param name="secondWrapper"></param>
		/// <returns></returns>
		public static bool operator !=( WebConfigurationAttributeIterator firstWrapper, WebConfigurationAttributeIterator secondWrapper)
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
			return( this == obj as WebConfigurationAttributeIterator);
		}

		#endregion

		/// <summary>
		/// Resets to initial place in iteration
		/// </summary>
		public void Reset()
		{
			Iterator.Reset();
		}

		/// <summary>
		/// Value of attribute at current position of iterator
		/// </summary>
		public string value
		{ 
			// Nothing is cached, so each read asks the server for the current position. Reads
			// after Next or Reset see the new position.
			get{ return Iterator.value;}
		}

		/// <summary>
		/// Name of attribute at current position of iterator
		/// </summary>
		public string Name
		{ 
			get{ return Iterator.Name;}
		}

		/// <summary>
		/// Move to next position in iterator
		/// </summary>
		public void Next()
		{
			Iterator.Next();
		}

	}
}
