using System.Web.UI;
using System.Web.UI.WebControls;


namespace Autodesk.Productstream.Compass.Webserver.UI.WebControls
{
	/// <summary>Summary description for HtmlBody.</summary>
	public class HtmlBody : WebControl
	{
		public string backgroundImage = string.Empty;
		public Unit bodyMargin = Unit.Pixel(0);
		public HtmlBody()
		{
			this.EnableViewState = false;
		}

		protected override string TagName { get { return "body"; }}


		/// <summary>
		/// Render this control to the output parameter specified.
		/// </summary>
		/// <param name="writer"> The HTML writer to write out to </param>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			// Writes the opening tag by hand so the margin, color and image styles built below go
			// into the same attribute list that is rendered before the closing bracket.
			writer.WriteBeginTag("body");
			// The margin is always emitted, so a body with no configured margin still renders as
			// margin 0px, not the browser default.
			Attributes.CssStyle[HtmlTextWriterStyle.Margin] = bodyMargin.ToString();			
			if (!BackColor.IsEmpty)
				Attributes.CssStyle[HtmlTextWriterStyle.BackgroundColor] = System.Drawing.ColorTranslator.ToHtml(BackColor);
			// An empty or null image name adds no background-image style at all.
			if (backgroundImage != null && backgroundImage.Length > 0)
				Attributes.CssStyle[HtmlTextWriterStyle.BackgroundImage] = "url(" + backgroundImage + ")";
			Attributes.Render(writer);
			writer.WriteLine(">");
		}

		/// <summary>
		/// Render this control to the output parameter specified.
		/// </summary>
		/// <param name="writer"> The HTML writer to write out to </param>
		public override void RenderEndTag(HtmlTextWriter writer)
		{
			writer.WriteEndTag("body");
		}
	}
}
