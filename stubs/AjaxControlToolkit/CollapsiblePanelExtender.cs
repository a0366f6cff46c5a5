// Stands in for the AjaxControlToolkit CollapsiblePanelExtender that CompassGrid puts over its
// criteria panel: collapses and expands the target panel in the browser.
using System.Web;
using System.Web.UI;

namespace AjaxControlToolkit
{
	/// <summary>
	/// Renders no markup; it registers a startup script that shrinks the target panel to
	/// CollapsedSize pixels or restores it, shows CollapsedImage or ExpandedImage in the image
	/// control, and collapses/expands on clicks of the collapse/expand controls (one control for
	/// both toggles). The script object is added to Sys.Application under this control's ClientID,
	/// so $find gives get_Collapsed, add_expandComplete and add_collapseComplete. Control ids are
	/// looked up in the naming container; an id not found there is taken as a client id. AutoExpand
	/// (expand on hover) is kept but has no effect.
	/// </summary>
	public class CollapsiblePanelExtender : Control
	{
		public bool Collapsed { get; set; }
		public string TargetControlID { get; set; }
		public bool SuppressPostBack { get; set; }
		public bool AutoExpand { get; set; }
		public int CollapsedSize { get; set; }
		public string ImageControlID { get; set; }
		public string CollapsedImage { get; set; }
		public string ExpandedImage { get; set; }
		public string ExpandControlID { get; set; }
		public string CollapseControlID { get; set; }

		protected override void Render(HtmlTextWriter writer)
		{
			string script = "(function(){var p=document.getElementById(" + Id(TargetControlID) + "),i=document.getElementById(" + Id(ImageControlID) + "),e=[],c=[];"
				+ "if(!p)return;var o=window.Sys&&Sys.Component?new Sys.Component():{};"
				+ "o.get_Collapsed=function(){return o._c;};o.add_expandComplete=function(h){e.push(h);};o.add_collapseComplete=function(h){c.push(h);};"
				+ "function set(v){o._c=v;p.style.overflow='hidden';p.style.height=v?'" + CollapsedSize + "px':'';if(i)i.src=v?" + Q(CollapsedImage) + ":" + Q(ExpandedImage) + ";}"
				+ "function on(id,v){var b=document.getElementById(id);if(b)b.onclick=function(){set(v==null?!o._c:v);var l=o._c?c:e;for(var k=0;k<l.length;k++)l[k](o,null);return " + (SuppressPostBack ? "false" : "true") + ";};}"
				+ "set(" + (Collapsed ? "true" : "false") + ");"
				+ (ExpandControlID == CollapseControlID ? "on(" + Id(ExpandControlID) + ",null);" : "on(" + Id(ExpandControlID) + ",false);on(" + Id(CollapseControlID) + ",true);")
				+ "if(o.set_id){o.set_id(" + Q(ClientID) + ");Sys.Application.addComponent(o);}})();";
			Page.ClientScript.RegisterStartupScript(GetType(), ClientID, script, true);
		}

		private string Id(string id)
		{
			Control control = NamingContainer.FindControl(id);
			return Q(control != null ? control.ClientID : id);
		}

		private static string Q(string s)
		{
			return HttpUtility.JavaScriptStringEncode(s, true);
		}
	}
}
