using System.Web.UI;
using System.Web.UI.WebControls;

namespace Autodesk.Productstream.Compass.Webserver.UI.WebControls
{
	/// <summary> Class Frame </summary>
	public class Frame : WebControl
	{
		/// <summary> Html element for this control. </summary>
		protected override string TagName  {get{	return "frame";}}
		/// <summary> The Size dimensions for this control. </summary>
		public string Size = "*";
		/// <summary> The Source (target) web document for this control. </summary>
		public string Source = string.Empty;
		/// <summary> The Name for this control. </summary>
		public string Name = "self";
		/// <summary> Specifies whether or not the user can resize the control. </summary>
		public bool EnableResize = true;
		/// <summary> Sets the margin width of the control. </summary>
		public string MarginWidth {	set	{margin = value;}}
		/// <summary> Sets whether or not the control has scrolling enabled.</summary>
		public bool EnableScrolling
		{
			set
			{
				if (value)
					frameHasScrolling = "yes";
				else
					frameHasScrolling = "no";
			}
		}

		/// <summary> Margin value for this control </summary>
		private string margin;
		/// <summary> Value specifies scrolling (default auto).</summary>
		protected string frameHasScrolling = "auto";

		/// <summary> 
		/// Called by the ASP.NET page framework to notify the server control that it should perform actions it needs to do 
		/// right before it renders to its containing <see cref="Control"/> object.
		/// </summary>		
		protected override void CreateChildControls() {}
		
		/// <summary> Renders the begin tag for this control. </summary>
		/// <param name="writer">The specified <see cref="HtmlTextWriter"></see> object that receives the begin tag of the server control.</param>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			// Renders as a self-closing frame tag with no content between the begin and end tags.
			writer.WriteBeginTag(TagName);	

			Attributes["src"] = Source;	
			Attributes["name"] = Name;
			// The id takes the name, so two frames with the same Name get duplicate ids.
			Attributes["id"] = Name;
			Attributes["scrolling"] = frameHasScrolling;
			// One margin value is used for both width and height, and nothing is emitted until
			// MarginWidth is set.
			if (margin != null)
			{
				Attributes["marginwidth"] = margin;
				Attributes["marginheight"] = margin;
			}
			// The attribute is written only when resizing is disabled.
			if (!EnableResize)
				Attributes["noresize"] = "noresize";
			Attributes.Render(writer); 
		}
		/// <summary> Renders the end tag for this control. </summary>
		/// <param name="writer">The specified <see cref="HtmlTextWriter"></see> object that receives the end tag of the server control.</param>
		public override void RenderEndTag(HtmlTextWriter writer)
		{
			// This closes the tag opened without a bracket in RenderBeginTag.
			writer.WriteLine(" />");	
		}
	} 
}
