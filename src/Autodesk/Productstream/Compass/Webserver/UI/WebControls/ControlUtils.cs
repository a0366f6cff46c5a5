using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Autodesk.Productstream.Compass.Webserver.UI.WebControls
{
	/// <summary> Collection of Convenience methods </summary>
	public class ControlUtils
	{
		/// <summary> Copys the keys in the sourceStyle to the targetStyle </summary>
		/// <param name="sourceStyle"> Style collection to copy from</param>
		/// <param name="targetStyle"> Style collection to copy to</param>
		public static void copyStyle(CssStyleCollection sourceStyle, CssStyleCollection targetStyle)
		{
			// A null source copies nothing and leaves the target unchanged.
			if (sourceStyle == null)
				return;
			
			// copy each item from the old one into the new one
			IEnumerator iter = sourceStyle.Keys.GetEnumerator();
			// Keys already on the target that the source lacks are left as they are, and matching
			// keys are overwritten.
			while (iter.MoveNext())
			{
				string key = (string)iter.Current;
				targetStyle[key] = sourceStyle[key];
			}
		}

		/// <summary> Copys the style in the souceControl to the targetControl </summary>
		/// <param name="sourceControl"> Control that contains item to copy</param>
		/// <param name="targetControl"> Control to copy to</param>
		public static void copyStyle(WebControl sourceControl, WebControl targetControl)
		{
			if (sourceControl == null) 	
				return;
			// A null target is not checked here and fails on the Style access.
			copyStyle (sourceControl.Style, targetControl.Style);
		}

		/// <summary> Creates a Unit type from a string value </summary>
		/// <param name="unit"> String value containing IIS style unit value</param>
		/// <returns>The unit value</returns>
		public static Unit parseUnit(string unit)
		{
			if (unit != null)
			{
				// Only the suffix picks the unit, for example "50%" gives 50 percent and "12pt"
				// gives 12 points.
				if (unit.EndsWith("%")) 
				{
					unit = unit.Replace("%", string.Empty);
					return Unit.Percentage(Convert.ToDouble(unit));	    
				}
				if (unit.EndsWith("px")) 
				{
					unit = unit.Replace("px", string.Empty);
					// A "px" value such as "10px" becomes "10", which Unit.Parse reads as pixels.
					return Unit.Parse(unit);	    
				}
				if (unit.EndsWith("pt")) 
				{
					unit = unit.Replace("pt", string.Empty);
					// Points, em and ex go through Convert.ToInt32, so a fractional value such as
					// "1.5em" throws a FormatException.
					return Unit.Point(Convert.ToInt32(unit));	    
				}
				if (unit.EndsWith("em")) 
				{
					unit = unit.Replace("em", string.Empty);			
					return new Unit(Convert.ToInt32(unit), UnitType.Em);	    
				}
				if (unit.EndsWith("ex")) 
				{
					unit = unit.Replace("ex", string.Empty);
					return new Unit(Convert.ToInt32(unit), UnitType.Ex);	    
				}
			}
			// Null or an unknown suffix yields an empty Unit rather than an exception.
			return new Unit();
		}
	}
}
