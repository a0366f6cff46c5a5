using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Autodesk.Productstream.Compass.Webserver.UI.WebControls
{
	/// <summary>Defines an HTML Control class for HtmlContainerControl HTML control elements.</summary>
	public class HtmlDiv : HtmlContainerControl
    {
        #region public properties
		/// <summary>Gets the tag name of the HTML element represented by this HtmlControlControl.</summary>
		/// <value>The name of the tag that is associated with the <see cref="HtmlControl"></see>. </value>
		public override string TagName { get { return tagname; } }

        #endregion        
		
        /// <summary>
        /// Every instance renders as a div element.
        /// </summary>
        private const string tagname = "div";		

    }
}
