/*
 * Master page that reads branding settings from appSettings on each load. It exposes them as
 * protected fields for the markup: a background color, a table width, and HTML img tags for a logo
 * and an additional image. A setting falls back to a default only when its value is an empty
 * string. An img tag is built only when its file exists under the web image path. Otherwise an
 * error is logged and the field stays null.
 */
namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
	using System;
	using System.Configuration;
	using System.Web;
	using System.Web.Security;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.IO;
	using Autodesk.Productstream.Compass.Webserver;
    using Autodesk.Productstream.Compass.Webserver.ComInterop;

    public class ProductPage : System.Web.UI.MasterPage
    {
        protected System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolder1;
        protected int tablewidth;
        protected string IconUrl;
        protected string backgroundcolor;
        protected string logofilename;
        protected string cssUrl;
        protected string additionalimage;
        protected string additionalbanner;
        protected System.Web.UI.HtmlControls.HtmlForm form;
        protected System.Web.UI.WebControls.Label dummylabel;
        protected string imagePath;
        protected System.Web.UI.HtmlControls.HtmlHead htmlHead;
        protected void Page_Load(object sender, System.EventArgs e)
        {
            imagePath = Utils.getWebImageUrl(string.Empty, this);

            // Always a non-breaking space entity, so the banner slot in the markup is never empty.
            additionalbanner = "&nbsp;";

            string bkgcolor = System.Configuration.ConfigurationManager.AppSettings["CI.background.color"];
            // Only an empty string selects the default color. A missing key gives null, which is
            // not equal to "", so backgroundcolor ends up null.
            if (bkgcolor == "")
            {
                String backgroundcolor_;
                backgroundcolor_ = "#004284";
                backgroundcolor = System.Convert.ToString(backgroundcolor_);
            }
            else
            {
                backgroundcolor = System.Convert.ToString(bkgcolor);
            }

            string tablewidth_ = System.Configuration.ConfigurationManager.AppSettings["CI.table.width"];
            // Traced values for CI.table.width: 450 gives 300, 250 stays 250, and empty gives 200.
            // A missing key gives 0 because Convert.ToInt32 of null is 0, and non-numeric text
            // throws FormatException.
            if (tablewidth_ == "")
            {
                tablewidth = 200;
            }
            else
            {
                int tablewidth__;
                tablewidth__ = System.Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["CI.table.width"]);

                if (tablewidth__ > 300)
                {
                    tablewidth = 300;
                }
                else
                {
                    tablewidth = System.Convert.ToInt32(tablewidth_);
                }
            }

            string logofilename_ = System.Configuration.ConfigurationManager.AppSettings["CI.logo.filename"];

            if (logofilename_ == "")
            {
                logofilename = null;
            }
            else
            {
                // The configured file name is appended to the image URL and mapped to disk, so the
                // tag is emitted only for a file that is actually present.
                if (System.IO.File.Exists(this.Server.MapPath(imagePath + logofilename_)))
                {
                    logofilename = System.Convert.ToString("<img src='" + imagePath + logofilename_ +"' border=0>");
                }
                else
                {
                    GlobalFunctions.logStaticError(" Image (CI.logo.filename) was not found in directory (imagePath/logo)");
                }
            }

            string additionalimage_ = System.Configuration.ConfigurationManager.AppSettings["CI.additionalimage.filename"];

            if (additionalimage_ == "")
            {
                additionalimage = null;
            }
            else
            {
                // Checked the same way as the logo: a missing file leaves additionalimage null and
                // is only logged.
                if (System.IO.File.Exists(this.Server.MapPath(imagePath + additionalimage_)))
                {
                    additionalimage = System.Convert.ToString("<img src='" + imagePath + additionalimage_ + "' border=0>");
                }
                else
                {
                    GlobalFunctions.logStaticError("Image (CI.additionalimage.filename) was not found in directory (imagePath/addimg)");
                }
            }
        }
    }
}
