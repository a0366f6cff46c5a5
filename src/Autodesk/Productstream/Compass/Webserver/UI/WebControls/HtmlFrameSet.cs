using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Autodesk.Productstream.Compass.Webserver.UI.WebControls
{
	/// <summary>
	/// Summary description for HtmlFrameSet.
	/// </summary>
	public class HtmlFrameSet : WebControl
	{
		/// <summary>
		/// 0 means columns and 1 means rows, and these are the only values the properties set.
		/// </summary>
		protected int orientation;

		/// <summary> Sets the Orientation of the Frame to Vertical </summary>
		public bool OrientationVertical
		{
			get {return orientation == 0;}
			// Assigning false changes nothing, so the orientation switches only when the other
			// property is set to true.
			set { if (value) orientation = 0;}
		}
		/// <summary> Sets the Orientation of the Frame to Horizontal </summary>
		public bool OrientationHorizontal
		{
			get {return orientation == 1;}
			set { if (value) orientation = 1;}
		}
		/// <summary> Default message to display if the browser does not support frames </summary>
		public string NoFramesContent = "<p><a href=\"http://validator.w3.org/check/referer\"><img border=\"0\" src=\"http://www.w3.org/Icons/valid-html401\" alt=\"Valid HTML 4.01!\" height=\"31\" width=\"88\"></a></p>";

		/// <summary> Default Constructor </summary>
		public HtmlFrameSet()
		{
			// Frames stack as rows unless OrientationVertical is set to true.
			OrientationHorizontal = true;
			this.EnableViewState = false;
		}

		/// <summary> Render the Frame Group Beginning </summary>
		/// <param name="writer"> The HTML writer to write out to </param>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			writer.WriteBeginTag("frameset");
			string dims = string.Empty;
			// Every child must be a Frame, otherwise the cast throws an InvalidCastException.
			for (int i = 0, ii = this.Controls.Count - 1; i <= ii; i++)
			{
				Frame frame = (Frame) this.Controls[i];
				// The sizes are joined in child order, for example sizes "100" and "*" give
				// "100,*".
				dims += frame.Size;
				if (i != this.Controls.Count - 1)
					dims += ",";
			}
			// With no children the value is an empty string.
			Attributes[orientation == 1  ? "rows" : "cols"] = dims;

			Attributes.Render(writer);
			writer.WriteLine(">");
		} 

		/// <summary> 				
		/// When overridden in a derived class, outputs the content of a server control's children to a provided <see cref="HtmlTextWriter"></see> object, 
		/// which writes the content to be rendered on the client.
		/// </summary>
		/// <param name="writer">The <see cref="HtmlTextWriter"></see> object that receives the server control content.</param>
		/// <exception cref="ArgumentNullException">
		/// 	The <paramref name="writer">writer</paramref> parameter is null.
		/// </exception>
		protected override void RenderContents(HtmlTextWriter writer)
		{
			base.RenderContents(writer);
			LiteralControl lit = new LiteralControl("<noframes>" + NoFramesContent + "</noframes>\n");
			lit.RenderControl(writer);
		}

		/// <summary> Render the Frame Group Ending </summary>
		/// <param name="writer"> The HTML writer to write out to </param>
		public override void RenderEndTag(HtmlTextWriter writer)
		{
			writer.WriteEndTag("frameset");
		}
		
		private string buildAttributeValue(System.Collections.Specialized.HybridDictionary collection)
		{
			string value = string.Empty;		
			lock(collection.SyncRoot)
			{
				foreach(System.Collections.DictionaryEntry entry in collection)
				{
					string attributeValue = (string) entry.Value;
					if (attributeValue != null && attributeValue.Length > 0)
					{
						if (value == null || value.Length == 0)
							value += attributeValue;
						else if (value[value.Length-1] == ';' || attributeValue[0] == ';')
							value += attributeValue;
						else
							value = value + ";" + attributeValue;
					}
				}			
			}
			
			return value;
		}

	}
	
}
