using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Autodesk.Productstream.Compass.Webserver {
	/// <summary>
	/// Summary description for MainFrame.
	/// </summary>
	public class MainFrame : System.Web.UI.Page {
	
		protected System.Web.UI.HtmlControls.HtmlControl webpageFrame;
		
		/// <summary>
		/// With no stid in the query string, the frame loads webpage.aspx with no query.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e) {
			String frameUrl = "webpages/webpage.aspx";

			if (Request.QueryString["stid"] != null)
			{
				// generate Select Tree Page URL
				frameUrl += "?stid=" + Request.QueryString["stid"];
			}

			// The relative src resolves against this page's URL.
			webpageFrame.Attributes["src"] = frameUrl;
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e) {
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// The Load handler is wired here, so Page_Load runs on Load.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
