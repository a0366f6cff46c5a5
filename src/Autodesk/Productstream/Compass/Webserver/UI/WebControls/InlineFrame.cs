using System.Web.UI;
using System.Web.UI.WebControls;

namespace Autodesk.Productstream.Compass.Webserver.UI.WebControls
{
	/// <summary> Class HTML Frame </summary>
	public sealed class InlineFrame : WebControl
	{
		/// <summary> The source (target) URL for this control. </summary>
		public string Source = string.Empty;
		/// <summary> Standard HTML border on embedded content. (default is false)</summary>
		public bool FrameHasBorder = false;
		/// <summary> Frame name for this control. Used by script languages to reference targeted objects. </summary>
		public string Name = string.Empty;
		/// <summary> Define frame border thickness.</summary>
		public override Unit BorderWidth 
		{ 
			get { return base.BorderWidth; }
			// Any width over 1 is clamped to 1 in the current unit, so 3px becomes 1px.
			set { if (value.Value > 1) BorderWidth = Unit.Parse("1"); else base.BorderWidth = value;}
		}
		/// <summary> Sets a value indicating whether the Inline Frame has scrolling. </summary>
		public bool Scrolling
		{
			set
			{
				if (value)
					frameHasScrolling = "yes";
				else
					frameHasScrolling = "no";
			}
		}
		/// <summary> Sets a value indicating whether the Inline Frame is transparent. </summary>
		public bool Transparent
		{
			set
			{
				if (value)
					allowTransparency = "true";
				else
					allowTransparency = "false";
			}
		}

		/// <summary> Renders the control onto the HtmlFrame object. </summary>
		/// <param name="writer">An HtmlTextWriter that represents the output stream to render HTML content on the client. </param>
		protected override void Render(HtmlTextWriter writer)
		{
			// Source and Name are written without HTML encoding.
			writer.Write("<iframe src=\"{0}\" frameborder=\"{1}\" name=\"{2}\" id=\"{3}\"", 
				Source, FrameHasBorder? "1" : "0", Name, this.ClientID);			
			// Only the position and left styles are copied; other Style entries are not rendered.
			writer.Write(" style=\"");
			string s = Style[HtmlTextWriterStyle.Position];
			if (s != null && s.Length > 0)
				writer.Write(" position:{0};", s);
			s = Style[HtmlTextWriterStyle.Left];
			if (s != null && s.Length > 0)
				writer.Write(" left:{0};",	s);
			writer.Write("\"");
			
			// Width and height are written as attributes only when set.
			if (Width != Unit.Empty)
				writer.Write(" width=\"{0}\"", Width);
			if (Height != Unit.Empty)
				writer.Write(" height=\"{0}\"", Height);
			writer.Write(" scrolling=\"{0}\"", frameHasScrolling);			
			writer.Write(" allowTransparency=\"{0}\"></iframe>",allowTransparency);			
		}

		private string frameHasScrolling = "auto";
		private string allowTransparency = "false";
	} 
}
