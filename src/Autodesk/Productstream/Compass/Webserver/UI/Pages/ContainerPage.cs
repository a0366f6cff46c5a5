using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.ComInterop;

namespace Autodesk.Productstream.Compass.Webserver.UI.Pages {
	/// <summary>
	/// The main page containing the navigation, menu and toolbar frames. The left frame just contains javascript functions.
	/// </summary>
	public class ContainerPage:FramesetPage
	{
		public ContainerPage():base(){}

		public ContainerPage(bool overrideLoadHandler) : base(overrideLoadHandler) {}
		protected override void OnInit(EventArgs e) {
			base.OnInit(e);
			// Failures enabling cached data are ignored so page initialisation still continues.
			try{
				this.ViewElement.CachedData = true;
			}catch(Exception){
			}
		}
        protected override void RenderRefresh() {//overwrite
            IList<WebElement> refreshList = WebUserApplication.GetElementsToRefresh();	

            //Refresh all if we should or only what we need
            foreach(WebElement webElement in refreshList) {
                // Elements inside this page's own subtree are skipped and keep their refresh flag;
                // only outside elements are rendered and then cleared.
                if (!WebElement.IsDescendantOrSelf(webElement.StructureId)) {
                    RenderRefresh(webElement);
                    webElement.RefreshNeeded=false;
                }
            }
        }
	}
}
