/*
 * Handles the logout page. On load it adds logout.css, logs the session out silently and disposes
 * authentication. It then looks up the language node for the "lang" request parameter. When a node
 * is found, the page's child controls are translated during PreRender; otherwise the page renders
 * without translation. The gotologin button redirects to default.aspx.
 */
namespace Autodesk.Productstream.Compass.Webserver
{
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Xml;
	using Autodesk.Productstream.Compass.Webserver.UI.Pages;
    public class Logout : Autodesk.Productstream.Compass.Webserver.UI.Pages.UtilPage
    {
        protected System.Web.UI.WebControls.Label logoutmessage;
        protected System.Web.UI.WebControls.Button windowclosebutton;
        protected System.Web.UI.WebControls.Label logoutstatus;
        protected System.Web.UI.WebControls.Button gotologin;
        private XmlNode languageNode = null;
		private void Page_Load(object sender, System.EventArgs e)
        {
            AddStyleSheet("logout.css");

            // Logout runs on every load, including the postback from the gotologin click, because
            // Load fires before the click handler runs.
            Utils.logoutSilent(this.Page);
            Utils.disposeAuthentification();
            string lang = this.Request.Params["lang"];
            languageNode = Utils.getLanguageNode(lang, Request, this.Server);
            if (languageNode == null)
            {
                return;
            }

            // Translation waits for PreRender, which comes after Load and control events, so it
            // applies to the controls in their final state.
            Page.PreRender += new EventHandler(pagePreRender);
        }

        private void pagePreRender(object sender, EventArgs arguments)
        {
            Utils.translateChildControls(this, languageNode);
        }

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
		#endregion

		protected void gotologin_Click(object sender, System.EventArgs e)
        {
            Response.Redirect("default.aspx");
        }
	}
}
