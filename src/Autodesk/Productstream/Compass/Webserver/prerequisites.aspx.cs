/*
 * Shows a prerequisites page whose labels are translated into the language named by the "lang"
 * request parameter. Load only registers a PreRender handler. That handler fetches the language
 * node and applies it to the page's child controls.
 */
namespace Autodesk.Productstream.Compass.Webserver
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Xml;

	public class Prerequisites : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.Label activatecookieandpopup;
        protected System.Web.UI.WebControls.Label refreshbyf5;
        protected System.Web.UI.WebControls.Label forwardsbackwards;
        protected System.Web.UI.WebControls.Label activexcontrol;
        protected System.Web.UI.WebControls.Label windowclosebutton;

		protected void Page_Load(object sender, System.EventArgs e)
		{
            // The handler is registered on every load, including postbacks, so translation runs on
            // every request.
            Page.PreRender += new EventHandler(pagePreRender);
		}

        private void pagePreRender(object sender, EventArgs e)
        {
            string lang = this.Request.Params["lang"];
            XmlNode languageNode = Utils.getLanguageNode(lang, Request, this.Server);
            Utils.translateChildControls(this, languageNode);
        }
	}
}
