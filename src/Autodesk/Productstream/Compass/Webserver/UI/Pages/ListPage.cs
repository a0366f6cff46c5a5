using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Autodesk.Productstream.Compass.Webserver.Configuration.WebViews;

namespace Autodesk.Productstream.Compass.Webserver.UI.Pages {
	/// <summary>
	/// Page that shows a list view with its grid.
	/// </summary>
	public class ListPage : ContentPage {
		/// <summary>
		/// A list of all table descriptions, on for each element.
		/// </summary>
		private System.Collections.Generic.IList<Table> listDescriptions;

		/// <summary>
		/// This is the list element configuration object from the infrastructure.
		/// </summary>
		protected Autodesk.Productstream.Compass.Webserver.Application.ListElement listElement;

		/// <summary>
		/// This variable contains the control for the sort image.
		/// </summary>
		protected System.Web.UI.WebControls.Image sortImage;
		private Autodesk.Productstream.Compass.Webserver.UI.WebControls.CompassGrid pageGrid;

		/// <summary>
		/// Returns the current filled and validated folder of this page
		/// </summary>
		public Autodesk.Productstream.Compass.Webserver.ComInterop.IWebFolder PageFolder {
			get {
				// Exposes the base Folder so image button columns can look up records by recid.
				return Folder;
			} //get
		} // Folder

		/// <summary>
		/// Initializes a new instance of the <see cref="ListPage"/> class.
		/// </summary>
		public ListPage() {
			// Hooks the page Error event so a request that fails still releases the cache lock
			// taken in OnInit.
			Error += new EventHandler(exceptionHandling);
		} // ListPage constructor

		/// <summary>
		/// OnInit event.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e) {
			// First call the init event from the base class
			base.OnInit(e);
			// Measure the performance of the page's Init event.
			using (WebUserApplication.Tracer.BeginTrace("ListPage", "OnInit", Trace)) {
				// Get the configuration for this element.
				listElement = (Autodesk.Productstream.Compass.Webserver.Application.ListElement)ViewElement;

				// Initialize a list of table descriptions, one for each element (one row)
				listDescriptions = new List<Table>(2);

				// aquire lock on cache for all requests
				aquireLockOnCache();
			} // using

		} // OnInit


		/// <summary>
		/// OnDataBinding event
		/// </summary>
		protected override void OnDataBinding(EventArgs e) {
			// Measure the performance of the page's DataBinding event.
			using (WebUserApplication.Tracer.BeginTrace("ListPage", "OnDatabind", Trace)) {
				base.OnDataBinding(e);
			} // using
		} // OnDataBinding


		/// <summary>
		/// OnPreRender event
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender(EventArgs e) {
			// Measure the performance of the page's PreRender event.
			using (WebUserApplication.Tracer.BeginTrace("ListPage", "OnPreRender", Trace)) {
				base.OnPreRender(e);
			} // using
		} // OnPreRender

		/// <summary>
		/// This method is called to write all the content to the head section of the page (output html).
		/// </summary>
		/// <param name="control"></param>
		protected override void createHeadContent(Control control) {
			// Call the base class to add all the default stuff
			base.createHeadContent(control);

			// Add the text config page style sheets
			AddStyleSheet("list.css");

			// Add the JavaScript file to this page
			RegisterJavaScriptFile("list_javascript", "list.js");

			// The header color comes from the server's system Control color, not from the list
			// configuration.
			string headerColor = ColorTranslator.ToHtml(Color.FromKnownColor(KnownColor.Control));
			RegisterStyleSheet(".header{ background-color: " + headerColor + "; }");

			// Lists cannot use the global styles hyperlink coloring scheme.
			RegisterStyleSheet("a { color: " + ColorTranslator.ToHtml(listElement.Configuration.TextColor) + "; }");
			RegisterStyleSheet("a:active { color: " + ColorTranslator.ToHtml(listElement.Configuration.TextColor) + "; }");
			RegisterStyleSheet("a:hover { color: " + ColorTranslator.ToHtml(listElement.Configuration.TextColor) + "; }");
			RegisterStyleSheet("a:link { color: " + ColorTranslator.ToHtml(listElement.Configuration.TextColor) + "; }");
			RegisterStyleSheet("a:visited { color: " + ColorTranslator.ToHtml(listElement.Configuration.TextColor) + "; }");

			// Checks the web.config app setting that is sets the list.cell.wrap Styles in the page
			if (ConfigurationManager.AppSettings["list.cell.wrap"] == "true") {
				// Only the exact lowercase value "true" turns wrapping on; "True", any other value
				// or a missing key keeps the default.
				RegisterStyleSheet(".item {white-space:normal;}");
			} // if
		} // createHeadContent

		/// <summary>
		/// This method creates the HTML body element for this page.
		/// </summary>
		/// <param name="control"></param>
		protected override void createBodyStart(Control control) {
			// Set before base.createBodyStart writes the body element, so the color and image are
			// in place when it renders.
			pageBody.BackColor = listElement.Configuration.BackColor;
			string backgroundImage = string.Empty;
			// Set the background image if the configuration file tells us to
			// This variable name is a holdover from earlier versions.  It doesn't have to be an .htm file.
			// You can use any image file you want.
			backgroundImage = ConfigurationManager.AppSettings["list.background.image"];

			// A missing or empty setting adds no background image; the configured back color still
			// applies.
			if (!string.IsNullOrEmpty(backgroundImage)) {
				//Replaced relative URL path with Absolute URL path
				pageBody.Style[HtmlTextWriterStyle.BackgroundImage] = Utils.getWebImageUrl(backgroundImage, Page);
			} // if

			// Create the HTML from the base class.
			base.createBodyStart(control);
		} // createBodyStart


		/// <summary>
		/// This method creates the necessary (datagrid, buttons and hidden form fields) in the body tag
		/// of the page. this gives all subclasses the possibility to write the whole page by themselves
		/// in one structure
		/// </summary>
		/// <param name="control"></param>
		protected override void createBodyContent(Control control) {
			base.createBodyContent(control);

			// View state is switched off after the base content is built, so the grid below is
			// created again on every request.
			EnableViewState = false;

			RegisterContextMenuClickScript(pageBody, -1);

			
			// Add the compass grid control
			pageGrid = new Autodesk.Productstream.Compass.Webserver.UI.WebControls.CompassGrid(listElement);
			pageGrid.ID = "pagegrid";
			// The attribute is lowercased before comparing, so "Starts With" in any case enables
			// starts-with filtering; any other text leaves it false.
			pageGrid.IsDefaultStartsWith = WebView.GetAttribute("DefaultFilterOperatorText", false).ToLower() == "starts with";
			this.pageForm.Controls.Add(pageGrid);
		}//createBodyContent

		#region Exception / Cleanup stuff
		
		/// <summary>
		/// Runs when the page raises Error. Dispose releases the lock again, so one failed request
		/// calls releaseLockOnCache twice and that method has to allow it.
		/// </summary>
		private void exceptionHandling(object sender, EventArgs e){
			releaseLockOnCache();
		}

		// called for all requests
		private void aquireLockOnCache(){
			// One request at a time builds and reads the list's cached rows (CustomData).
			System.Threading.Monitor.Enter(listElement);
			cacheLocked = true;
		}

		private void releaseLockOnCache(){
			if (cacheLocked) {
				cacheLocked = false;
				System.Threading.Monitor.Exit(listElement);
			}
		}

		private bool cacheLocked;
		
		// cleanup for all requests
		public override void Dispose(){
			base.Dispose();
			// Runs for every request after base.Dispose, including requests whose lock was already
			// released on error.
			releaseLockOnCache();
			GC.SuppressFinalize(this);
		}
		#endregion

	} //ListPage
} //UI.Pages
