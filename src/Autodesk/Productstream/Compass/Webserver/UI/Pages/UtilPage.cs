/*
 * Base page that adds client resources to the page head. It always adds base.js and pngfix.js on
 * init and adds stylesheet links on request. It also registers numbered startup scripts that hook
 * functions into the client-side addLoadEvent. Resource URLs are built from a directory name plus
 * Utils.RootUrl of the file name, then resolved against the application. The directory names are
 * fixed relative paths. The physical path of the view directory is mapped once per page instance
 * and cached.
 */
using Autodesk.Productstream.Compass.Webserver.UI.WebControls;

using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.UI.HtmlControls;

namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
    public class UtilPage : System.Web.UI.Page
    {
        private int _loadEvents = 0;
        private string _physicalViewDirectory = null;

        protected override void OnInit(EventArgs e)
        {
            // Every derived page whose OnInit calls base.OnInit gets these two script references.
            AddScriptReference("base.js");
            AddScriptReference("pngfix.js");

            base.OnInit(e);
        }

        protected virtual void AddLoadFunction(string functionName)
        {
            // Example: AddLoadFunction("init") registers addLoadEvent(init); under key load1, and
            // the next call uses load2.
            AddInlineLoadScript("addLoadEvent(" + functionName + ");");
        }

        protected virtual void AddLoadScript(string loadScript)
        {
            // Wraps raw statements in an anonymous function so that addLoadEvent receives
            // something it can call.
            AddLoadFunction("function(){" + loadScript + "}");
        }

        private void AddInlineLoadScript(string code)
        {
            // The counter gives each script a distinct key, because RegisterStartupScript ignores
            // a second registration with the same type and key.
            AddInlineScript("load" + Interlocked.Increment(ref _loadEvents).ToString(), code);
        }

        protected virtual void AddInlineScript(string key, string code)
        {
            // Passing true makes ASP.NET wrap the code in script tags.
            ClientScript.RegisterStartupScript(typeof(UtilPage), key, code, true);
        }

        protected void AddStyleSheet(string stylesheet)
        {
            AddStyleSheet(StyleDirectory, stylesheet);
        }

        protected void AddStyleSheet(string directoryUrl, string styleSheet)
        {
            HtmlLink link = new HtmlLink();
            link.Href = ResolveApplicationUrl(directoryUrl + Utils.RootUrl(styleSheet));
            link.Attributes["type"] = "text/css";
            link.Attributes["rel"] = "stylesheet";
            // The page must already have a server-side head here, because unlike
            // AddScriptReference this method never creates one.
            this.Header.Controls.Add(link);
        }

        public static string StyleDirectory
        {
            get { return "css"; }
        }

        public static string DefaultStyleDirectory
        {
            get { return ViewDirectory; }
        }

        public static string ViewDirectory
        {
            get { return "temp"; }
        }

        /// <summary>
        /// This is physical path.
        /// </summary>
        public string PhysicalViewDirectory
        {
            get
            {
                if (_physicalViewDirectory == null)
                {
                    // Mapped on first read and then reused by later reads on the same page
                    // instance.
                    _physicalViewDirectory = this.MapPathSecure(ResolveApplicationUrl(UtilPage.ViewDirectory));
                }
                return _physicalViewDirectory;
            }
        }

        public static string ScriptDirectory
        {
            get { return "js"; }
        }

        public static string DefaultScriptDirectory
        {
            get { return ViewDirectory; }
        }

        #region File Management
        protected void AddScriptReference(string javascript)
        {
            AddScriptReference(ScriptDirectory, javascript);
        }

        public string ResolveApplicationUrl(string url)
        {
            return Utils.ResolveApplicationUrl(this, url);
        }

        protected string GetApplicationUrl(string url)
        {
            return Utils.GetApplicationUrl(url);
        }

        protected void AddScriptReference(string directoryUrl, string javascript)
        {
            HtmlGenericControl script = new HtmlGenericControl("script");
            script.Attributes.Add("type", "text/javascript");
            script.Attributes.Add("src", ResolveApplicationUrl(directoryUrl + Utils.RootUrl(javascript)));
            // When the page has no head, an HtmlHead control is added to the page's controls
            // before the script is attached to Header.
            if (Header == null)
            {
                this.Controls.Add(new HtmlHead());
            }
            Header.Controls.Add(script);
        }
        #endregion
    }
}
