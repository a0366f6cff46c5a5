/*
 * Points the page's mainframe element at mainframe.aspx, forwarding any stid query value; OnInit
 * hooks Page_Load to Load.
 */
namespace Autodesk.Productstream.Compass.Webserver
{
  using System;
  using System.Web.UI.HtmlControls;

  public class Index : System.Web.UI.Page
  {
    protected HtmlControl mainframe;

    protected void Page_Load(object sender, System.EventArgs e)
    {
      string sURL = "mainframe.aspx";
      // Without stid, the frame loads plain mainframe.aspx with no query string.
      if (Request.QueryString["stid"] != null)
      {
        sURL = sURL + "?stid=" + Request.QueryString["stid"];
      }

      mainframe.Attributes["src"] = sURL;
    }

    override protected void OnInit(EventArgs e)
    {
      InitializeComponent();
      base.OnInit(e);
    }

    private void InitializeComponent()
    {
      this.Load += new System.EventHandler(this.Page_Load);
    }
  }
}
