using System;
using Compass2000Server;
using Autodesk.Productstream.Compass.Webserver.Application;

namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	/// <summary>
	/// Used for going from a web application user to a compass application
	/// </summary>
	[System.Security.SuppressUnmanagedCodeSecurity]
	public sealed class WebApplication : ComWrapper
	{
		#region Constructors

		/// <summary>
		/// compass com application
		/// </summary>
		private CompassApplicationClass Application;

		/// <summary>
		/// Default constructor
		/// </summary>
		public WebApplication() : this (new CompassApplicationClass())
		{
		}

		/// <summary>
		/// Instantiate using a com application object
		/// </summary>
		/// <param name="application"></param>
		public WebApplication( Compass2000Server.CompassApplication application)
			: base(application,null)
		{
			// The cast throws InvalidCastException if the passed object is not a
			// CompassApplicationClass, so only that concrete class can be wrapped.
			this.Application = (CompassApplicationClass)application;
		}

		#endregion Constructors
		#region Operators

		/// <summary>
		/// Operator checks for null 
		/// </summary>
		/// <param name="firstWrapper"></param>
		/// <param name="secondWrapper"></param>
		/// <returns></returns>
		public static bool operator ==( WebApplication firstWrapper, WebApplication secondWrapper)
		{
			// Both sides go through the explicit cast, which turns a null wrapper into null. Two
			// null wrappers compare equal, and otherwise equality means both wrap the same COM
			// object reference.
			return( (CompassApplicationClass)firstWrapper == (CompassApplicationClass)secondWrapper);
		}

		/// <summary>
		/// Operator returns the wrapped com application object
		/// </summary>
		/// <param name="wrapper"></param>
		/// <returns></returns>
		public static explicit operator CompassApplicationClass( WebApplication wrapper)
		{
			// IsNull is used rather than "wrapper == null", because that would call this class's
			// operator ==, which calls this cast again and never returns.
			if( IsNull( wrapper))
			{
				return( null);
			}
			return( wrapper.Application);
		}

		/// <summary>
		/// Operator inverse
		/// </summary>
		/// <param name="firstWrapper"></param>
		/// <param name="secondWrapper"></param>
		/// <returns></returns>
		public static bool operator !=( WebApplication firstWrapper, WebApplication secondWrapper)
		{
			return( !( firstWrapper == secondWrapper));
		}

		/// <summary>
		/// Override to get hash code
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// Hashes the wrapped object so that wrappers that compare equal also hash equally.
			return( Application.GetHashCode());
		}

		/// <summary>
		/// Override equals
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals( object obj)
		{
			// An argument that is not a WebApplication becomes null through "as" and is compared
			// as a null wrapper.
			return( this == obj as WebApplication);
		}

		#endregion

		/// <summary>
		/// Wraps compass get user method, turns it into a web user
		/// </summary>
		/// <param name="Name"></param>
		/// <param name="pwd"></param>
		/// <param name="startOptions"></param>
		/// <returns></returns>
		public WebUser GetUser( string Name, string pwd, string startOptions){
			// The cast throws if the server returns a user object of another class. A null user is
			// returned as null rather than wrapped.
			CompassUserClass user = (CompassUserClass)Application.GetUser(Name,pwd,startOptions);
			if( user != null){
				// Needs a current HTTP request, because HttpContext.Current is null outside one.
				// The cast fails unless the site's application class is a WebServerApplication.
				return( new WebUser(user, (WebServerApplication)System.Web.HttpContext.Current.ApplicationInstance));
			}
			return null;
		}

		/// <summary>
		/// Version 
		/// </summary>
		public string Version{
			get{return( Application.Version);}
		}

	}
}
