/*
 * Builds an error page. On load it reads branding settings from the application configuration
 * (background color, table width, logo and extra image) into protected fields, and registers a
 * pre-render handler. That handler then fills the labels with a localized heading and the error
 * text passed in the query string.
 */
using System;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.Configuration;
using System.Resources;

namespace Autodesk.Productstream.Compass.Webserver.UI.Pages {
	/// <summary>
	/// Summary description for WebViewException.
	/// </summary>
	public class WebViewException:BasePage
	{
		protected System.Web.UI.WebControls.Label label;
		protected System.Web.UI.WebControls.Label message;
		protected System.Web.UI.WebControls.Label logoutstatus;
		protected System.Web.UI.WebControls.Label logoutmessage;
		protected int tablewidth;
		protected string backgroundcolor;
		protected string logofilename;
		protected string additionalimage;
		
		protected override void LoadPage(object sender, System.EventArgs e) { 			
			// Label text is filled in the pre-render handler, so it runs after this load logic has
			// finished.
			Page.PreRender+=new EventHandler(PreRenderPage);

			string conf_backgroundcolor=System.Configuration.ConfigurationManager.AppSettings["CI.background.color"];
				
			// A missing or empty setting falls back to the built-in default color.
			if(conf_backgroundcolor==null || conf_backgroundcolor.Length==0) 
			{
				string defaultcolor="#F58220";
				backgroundcolor=System.Convert.ToString(defaultcolor);
			}
			else 
			{
				backgroundcolor=System.Convert.ToString(conf_backgroundcolor);
			}

		
			string tableWidthVariable=System.Configuration.ConfigurationManager.AppSettings["CI.table.width"];
			if(tableWidthVariable==null || tableWidthVariable.Length==0) 
			{
				tablewidth=200;
			}
			else 
			{
				// Width is capped at 300 and defaults to 200 when unset; e.g. "450" gives 300,
				// "250" gives 250.
				int tableWidthValue=System.Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["CI.table.width"]);
				if (tableWidthValue>300)
				{
					tablewidth=300;
				}
				else 
				{
					tablewidth=System.Convert.ToInt32(tableWidthVariable);
				}
			}

			string logofile=System.Configuration.ConfigurationManager.AppSettings["CI.logo.filename"];
				
			if(logofile==null || logofile.Length==0) 
			{
				logofilename=null;
			}
			else 
			{
				// An img tag is built only if the file exists under imagePath; otherwise the error
				// is logged and logofilename stays at its previous value.
				if(System.IO.File.Exists(Server.MapPath(this.imagePath + logofile))) 
				{
					logofilename=System.Convert.ToString("<img src='"+this.imagePath+logofile+"' border=0>");
				}
				else
				{
					GlobalFunctions.logStaticError(" Image (CI.logo.filename) was not found in directory (imagePath/logo)");
				}
			}
				
			
			string additionalfile=System.Configuration.ConfigurationManager.AppSettings["CI.additionalimage.filename"];
			if(additionalfile==null || additionalfile.Length==0) 
			{
				additionalimage=null;
			}
			else 
			{
				// Same existence check as the logo, applied to the additional image.
				if(System.IO.File.Exists(Server.MapPath(this.imagePath +additionalfile))) 
				{
					additionalimage=System.Convert.ToString("<img src='"+this.imagePath+additionalfile+"' border=0>");
				}
				else 
				{
					GlobalFunctions.logStaticError("Image (CI.additionalimage.filename) was not found in directory (imagePath/addimg)");
				}
			}

		}

		private void PreRenderPage(object sender, System.EventArgs e) { 
			label.Text=GlobalFunctions.getText("#TxGUIW113",WebUser,false);
			// The query-string text is HTML-encoded, so any markup in it is shown as literal text
			// instead of being rendered.
			message.Text=Server.HtmlEncode(Request.QueryString["errorMessage"]);
		}

	}
}
