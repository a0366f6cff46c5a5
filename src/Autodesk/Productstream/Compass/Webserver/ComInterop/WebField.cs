using System;
using Autodesk.Productstream.Compass.Webserver.Application;

namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	/// <summary>
	/// Used to wrap a compass field object and return it to the web
	/// </summary>
	[System.Security.SuppressUnmanagedCodeSecurity]
	public class WebField : ComWrapper
	{
		/// <summary>
		/// Typed reference to the same object the base receives. Every property below reads or
		/// writes it directly.
		/// </summary>
		private Compass2000Server.IUlmField Field;
		#region Constructor
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="field"></param>
		/// <param name="application"></param>
		public WebField( Compass2000Server.IUlmField field, WebUserApplication application)
			: base( field, application)
		{
			this.Field = field;
		}
		/// <summary>
		/// Exposes the raw COM field for code that must pass it back to the server.
		/// </summary>
		public Compass2000Server.IUlmField ComField
		{
			get{ return Field;}
		}

		#endregion Constructors
		#region Operators

		/// <summary>
		/// Operator checks for null 
		/// </summary>
		/// <param name="firstWrapper"></param>
		/// <param name="secondWrapper"></param>
		/// <returns></returns>
		public static bool operator ==( WebField firstWrapper, WebField secondWrapper)
		{
			Compass2000Server.IUlmField firstField = null;
			Compass2000Server.IUlmField secondField = null;

			// IsNull avoids calling this operator recursively. A null wrapper counts as wrapping a
			// null field.
			if( !IsNull( firstWrapper))
			{
				firstField = firstWrapper.Field;
			}
			if( !IsNull( secondWrapper))
			{
				secondField = secondWrapper.Field;
			}
			// Equal only when both wrappers hold the same COM field reference.
			return( firstField == secondField);
		}

		/// <summary>
		/// Operator inverse
		/// </summary>
		/// <param name="firstWrapper"></param>
		/// <param name="secondWrapper"></param>
		/// <returns></returns>
		public static bool operator !=( WebField firstWrapper, WebField secondWrapper)
		{
			return( !( firstWrapper == secondWrapper));
		}

		/// <summary>
		/// Override to get hash code
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// Hashes the wrapped field so that the hash agrees with operator ==.
			return( this.Field.GetHashCode());
		}

		/// <summary>
		/// Override equals
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals( object obj)
		{
			return( this == obj as WebField);
		}

		#endregion
		/// <summary>
		/// Set the numeric scale
		/// </summary>
		public ushort NumericScale
		{
			get{ return Field.NumericScale;}
			// ushort limits the scale to 0 through 65535 before it reaches the server.
			set{ Field.NumericScale = value;}
		}
		/// <summary>
		/// Length of data in field
		/// </summary>
		public int ActualSize
		{
			get{ return Field.ActualSize;}
		}
		/// <summary>
		/// Gets a chunk of the field
		/// </summary>
		/// <param name="Length"></param>
		/// <returns></returns>
		public object GetChunk( int Length)
		{
			// Length is passed unchecked, and the chunk comes back as the server's untyped object.
			return( Field.GetChunk( Length));
		}
		/// <summary>
		/// Gets data format
		/// </summary>
		public object DataFormat
		{
			get{ return Field.DataFormat;}
			set{ Field.DataFormat = value;}
		}
		/// <summary>
		/// Gets or sets the precision
		/// </summary>
		public ushort Precision
		{
			get{ return Field.Precision;}
			set{ Field.Precision = value;}
		}
		/// <summary>
		/// gets the original value
		/// </summary>
		public object OriginalValue
		{
			get{ return Field.OriginalValue;}
		}
		/// <summary>
		/// Get the underlying value
		/// </summary>
		public object UnderlyingValue
		{
			get{ return Field.UnderlyingValue;}
		}
		/// <summary>
		/// display attributes
		/// </summary>
		public int Attributes
		{
			get{ return Field.Attributes;}
			set{ Field.Attributes = value;}
		}
		/// <summary>
		/// Add a chunk of data to the field
		/// </summary>
		/// <param name="Data"></param>
		public void AppendChunk( object Data)
		{
			Field.AppendChunk( Data);
		}
		/// <summary>
		/// Gets the value fo this field
		/// </summary>
		public object value
		{
			get{ return Field.value;}
			// Writes go straight to the server field. This wrapper holds no copy of the value.
			set{ Field.value = value;}
		}
		/// <summary>
		/// Gets the name of the field
		/// </summary>
		public string Name
		{
			get{ return Field.Name;}
		}
		/// <summary>
		/// Gets the type of this field
		/// </summary>
		public int Type
		{
			get{ return Field.Type;}
			set{ Field.Type = value;}
		}
		/// <summary>
		/// Gets the defined size of this field, always returns 0 
		/// </summary>
		public int DefinedSize
		{
			// The setter discards its value, so assigning DefinedSize has no effect and a later
			// read still gives 0.
			get{ return 0;}
			set{}
		}

	}
}
