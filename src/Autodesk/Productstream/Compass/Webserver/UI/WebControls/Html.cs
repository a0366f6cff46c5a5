using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.ComponentModel;


namespace Autodesk.Productstream.Compass.Webserver.UI.WebControls
{
	/// <summary>Defines an HTML Control class for HtmlContainerControl HTML control elements.</summary>
	public sealed class Html : HtmlContainerControl
	{
		/// <summary>
		/// The tag name is fixed, so this control always renders as the html element.
		/// </summary>
		private const string tagname = "html";

		/// <summary>Gets the tag name of the HTML element represented by this HtmlControlControl.</summary>
		/// <value>The name of the tag that is associated with the <see cref="HtmlControl"></see>. </value>
		[Browsable(false)]
		public override string TagName { get { return tagname; } }


		/// <summary>Gets an object that represents the collection of child controls for this HtmlContainerControl.</summary>
		/// <value>Represents the child controls for this HtmlContainerControl.</value>
		public override ControlCollection Controls { get { return base.Controls; } }
	}
}
