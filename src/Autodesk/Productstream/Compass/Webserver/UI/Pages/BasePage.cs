namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
    using Autodesk.Productstream.Compass.Webserver.Application;
    using Autodesk.Productstream.Compass.Webserver.ComInterop;
    using System;
    using System.Drawing;
    using System.IO;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Threading;

    /// <summary>
    /// This is the page class which will be inherited by all other pages that require user level authentication.
    /// <para>
    /// The class provisions certain facilities that will be used by all pages inheriting from it like WebUser,
    /// IconUrl, the work directory and image path.
    /// </para>
    /// <para>
    /// Subclasses do their loading in LoadPage, which is only hooked into the page processing cycle
    /// when the requested element is allowed by the modal stack.
    /// </para>
    /// </summary>
    public abstract class BasePage : UtilPage
    {
        #region public members

        #region members

        /// <summary>
        /// Name of the default css file<br />
        /// </summary>
        private const string _defaultStyleFile = "style.css";

        /// <summary>
        /// Name of the js file<br />
        /// </summary>
        private const string _defaultScriptFile = "script.js";


        public string IconUrl;          // Url to the application icon

        private string _workDirectory;

        #endregion

        #region properties
        /// <summary>
        /// gets the directory where temporary files are to be stored<br />
        /// </summary>
        public string WorkDirectory
        {
            get
            {
                // Create the work directory if it hasn't been created yet
                if (this._workDirectory == null)
                {
                    // Each session gets its own folder under the process current directory, named
                    // by the session id.
                    string tempDir = Path.Combine(Directory.GetCurrentDirectory(), Session.SessionID);
                    try
                    {
                        Directory.CreateDirectory(tempDir);
                        // The path is only cached after the folder exists, so a failed creation is
                        // retried on the next access and null is returned meanwhile.
                        this.WebUser.TemporaryDirectory = this._workDirectory = tempDir;
                    }
                    catch (System.Exception err)
                    {
                        GlobalFunctions.logError(this.WebUser, "Could not create temporary user directory " + tempDir, err);
                    }
                }
                return this._workDirectory;
            }
        }

        /// <summary>
        /// The directory that is accessible by the browser via http<br />
        /// </summary>
        public string DownloadDirectory
        {
            get
            {
                return this.WorkDirectory;
            }
        }

        private string _physicalDownloadDirectory = null;
        /// <summary>
        /// The physical path of the downloadDirectory<br />
        /// </summary>
        public string PhysicalDownloadDirectory
        {
            get
            {
                // Cached per page instance; the download directory already is a physical path. If
                // WorkDirectory was null, the next read tries again.
                if (this._physicalDownloadDirectory == null)
                    this._physicalDownloadDirectory = this.DownloadDirectory;
                return this._physicalDownloadDirectory;
            }
        }

        /// <summary>
        /// The default style for the web pages
        /// </summary>
        private static Mutex _defaultStyleMutex = new Mutex();
        public string DefaultStyleFile
        {
            get
            {
                // The file is written on first use and reused afterwards; deleting it causes
                // regeneration on the next page load.
                createDefaultStyle();
                return BasePage._defaultStyleFile;
            }
        }

        void createStyle(string forTag, System.Web.UI.WebControls.Style style, StreamWriter writer)
        {
            writer.WriteLine("{0} {{", forTag);
            if (!style.ForeColor.IsEmpty)
                writer.WriteLine("color:{0};", System.Drawing.ColorTranslator.ToHtml(style.ForeColor));
            if (style.Font.Names.Length > 0)
            {
                // Font names are written as a comma-separated list.
                writer.WriteLine("font-family:");
                writer.Write(string.Join(",", style.Font.Names));
                writer.WriteLine(";");
            }

            writer.WriteLine("font-weight:{0};", style.Font.Bold ? "bold" : "normal");
            writer.WriteLine("font-style:{0};", style.Font.Italic ? "italic" : "normal");

            writer.Write("text-decoration:");
            // Tracks whether a decoration has been written, so items are separated by commas and
            // "none" is written when there are none.
            bool wroteItem = false;
            if (style.Font.Overline)
            {
                writer.Write("overline");
                wroteItem = true;
            }
            if (style.Font.Strikeout)
            {
                writer.Write((wroteItem ? "," : "") + "line-through");
                wroteItem = true;
            }
            if (style.Font.Underline)
            {
                writer.Write((wroteItem ? "," : "") + "underline");
                wroteItem = true;
            }
            if (!wroteItem)
                writer.Write("none");

            writer.WriteLine(";");
            if (!style.Height.IsEmpty)
                writer.WriteLine("height:{0};", style.Height.ToString());
            if (!style.Width.IsEmpty)
                writer.WriteLine("width:{0};", style.Width.ToString());

            if (!style.BorderColor.IsEmpty)
                writer.WriteLine("border-color:{0};", System.Drawing.ColorTranslator.ToHtml(style.BorderColor));
            if (!style.BorderWidth.IsEmpty)
                writer.WriteLine("border-width:{0};", style.BorderWidth.ToString());

            if (!style.Font.Size.IsEmpty)
                writer.WriteLine("font-size:{0};", style.Font.Size.ToString());

            if (!style.BackColor.IsEmpty)
                writer.WriteLine("background-color:{0};", System.Drawing.ColorTranslator.ToHtml(style.BackColor));
            writer.WriteLine("}");
        }

        private void createDefaultStyle()
        {
            StreamWriter writer = null;
            // Held by one page of the application at a time until the file is written, so no
            // other page creates it or reads it half written.
            _defaultStyleMutex.WaitOne();
            try
            {
                string physicalDefaultStylePath = this.PhysicalDefaultStylePath;

                if (File.Exists(physicalDefaultStylePath))
                    return;

                writer = File.CreateText(physicalDefaultStylePath);
                System.Web.UI.WebControls.Style style = new System.Web.UI.WebControls.Style();
                // An empty string is passed to obtain the default font used for all generated
                // tags.
                style.Font.CopyFrom(Utils.convertToFontInfo(""));

                createStyle("*", style, writer);

                System.Web.UI.WebControls.Style htmlStyle = new System.Web.UI.WebControls.Style();
                htmlStyle.Width = Unit.Percentage(100);
                htmlStyle.Height = Unit.Percentage(100);
                createStyle("html", htmlStyle, writer);

                System.Web.UI.WebControls.Style bodyStyle = new System.Web.UI.WebControls.Style();
                // The body copies the base font before the foreground color is set below, so body
                // has no color rule.
                bodyStyle.CopyFrom(style);
                bodyStyle.Width = Unit.Percentage(100);
                bodyStyle.Height = Unit.Percentage(100);
                createStyle("body", bodyStyle, writer);

                // Setting ForeColor here affects only the tags written after this point, not "*"
                // or body.
                style.ForeColor = Color.FromKnownColor(KnownColor.ControlText);
                createStyle("div", style, writer);
                createStyle("span", style, writer);
                createStyle("input", style, writer);
                createStyle("select", style, writer);
                createStyle("textarea", style, writer);

                // An empty style still writes normal weight, normal style and no text decoration,
                // which removes underlines from links in every state.
                System.Web.UI.WebControls.Style linkStyle = new System.Web.UI.WebControls.Style();
                createStyle("a", linkStyle, writer);
                createStyle("a:active", linkStyle, writer);
                createStyle("a:hover", linkStyle, writer);
                createStyle("a:link", linkStyle, writer);
                createStyle("a:visited", linkStyle, writer);
            }
            finally
            {
                Utils.closeStreamSilent(writer);
                _defaultStyleMutex.ReleaseMutex();
            }
        }

        private string _physicalDefaultStylePath;
        /// <summary>
        /// The physical path of the style directory<br />
        /// </summary>
        public string PhysicalDefaultStylePath
        {
            get
            {
                // The style file lives in the shared application style directory, not in the
                // session work folder.
                if (this._physicalDefaultStylePath == null)
                    this._physicalDefaultStylePath = Path.Combine(this.MapPathSecure(this.GetApplicationUrl(BasePage.DefaultStyleDirectory)), BasePage._defaultStyleFile);
                return _physicalDefaultStylePath;
            }
        }

        /// <summary>
        /// The default script for the web pages
        /// </summary>
        private static Mutex _defaultScriptMutex = new Mutex();
        public string DefaultScriptFile
        {
            get
            {
                createDefaultScript();
                return BasePage._defaultScriptFile;
            }
        }

        private void createDefaultScript()
        {
            StreamWriter writer = null;
            _defaultScriptMutex.WaitOne();
            try
            {
                string physicalDefaultScriptPath = this.PhysicalDefaultScriptPath;

                // If the script file exists, close up and return
                if (File.Exists(physicalDefaultScriptPath))
                    return;

                writer = File.CreateText(physicalDefaultScriptPath);

                // These names match the request parameters read by the pages, such as "stid" in
                // OnInit.
                writer.WriteLine("var structureParameterName = \"stid\";");
                writer.WriteLine("var recordIdParameterName = \"recid\";");
            }
            finally
            {
                Utils.closeStreamSilent(writer);
                _defaultScriptMutex.ReleaseMutex();
            }
        }

        private string _physicalDefaultScriptPath;
        /// <summary>
        /// The physical path of the script directory<br />
        /// </summary>
        public string PhysicalDefaultScriptPath
        {
            get
            {
                if (this._physicalDefaultScriptPath == null)
                    this._physicalDefaultScriptPath = Path.Combine(this.MapPathSecure(this.GetApplicationUrl(BasePage.DefaultScriptDirectory)), BasePage._defaultScriptFile);
                return _physicalDefaultScriptPath;
            }
        }

        public string CreateTempFileName(string fileDirectory, string suggestedFileName)
        {
            // A suggested name without a base name, such as only an extension, goes straight to a
            // generated temporary name.
            string retVal = Path.GetFileNameWithoutExtension(suggestedFileName);
            if (retVal != null && retVal.Length != 0)
            {
                retVal = getWebFile(fileDirectory, Path.GetFileName(suggestedFileName));
                // The suggested name is used unchanged only when no file of that name is in the
                // directory.
                if (!File.Exists(retVal)) return retVal;
            }

            // find a file name that does not already exist
            string tempFile = Path.GetTempFileName();
            // Path.GetTempFileName creates an empty file, which is then moved, so the new name is
            // reserved on disk.
            retVal = getWebFile(fileDirectory, Path.GetFileName(tempFile));
            // give the temp file the extension that was suggested
            retVal = Path.ChangeExtension(retVal, Path.GetExtension(suggestedFileName));
            // move the temp file name to the new path
            File.Move(tempFile, retVal);
            // The moved file gets permissions for the current web user.
            Utils.resetAcl(retVal, this.WebUser);
            return retVal;
        }

        private string getWebFile(string fileDirectory, string fileName)
        {
            return Path.Combine(fileDirectory, fileName);
        }

        protected string imagePath;     // The root to the image files

        public string PostEventArgumentID
        {
            get
            {
                return postEventArgumentID;
            }
        }

        private WebElement element;
        /// <summary>
        /// the element this page is attached to
        /// </summary>
        public WebElement WebElement
        {
            get
            {
                return this.element;
            }
            set
            {
                this.element = value;
            }
        }
        /// <summary>
        /// Get the application the current user is associated with<br />
        /// </summary>
        public WebUserApplication WebUserApplication
        {
            get
            {
                if (this.WebUser == null)
                    return null;
                return this.WebUser.WebUserApplication;
            }
        }
        #endregion
        #endregion

        #region private members
        public WebUser WebUser;        // The COM object that represents the currently logged in user

        private bool _executeEvents = true; // will be set to off if page is no longer to directed to its usual values
        #endregion

        #region protected members
        protected BasePage()
        {
            // Unhandled page errors are logged together with the current user.
            this.Error += new EventHandler(this.ErrorOccured);
        }

        /// <summary>
        /// Checks whether the element is allowed by the modal stack, otherwise answers the request with no content<br />
        /// </summary>
        protected virtual bool checkElementAllowedByModalStack()
        {
            if (!isElementAllowedByModalStack())
            {
                // Output a status code of NO CONTENT
                // The client interprets this as though the post request did not return, thereby causing the UI to stay
                //  in the state it was left at prior to invoking the post request, without invoking the error handler
                if (this._executeEvents)
                {
                    this._executeEvents = false;
                    Response.Clear();
                    // 204 makes the client keep its current state without running its error
                    // handler.
                    Response.StatusCode = 204; // No content.
                    Response.Flush();
                    Response.Close();
                    // Once events are disabled, OnLoad skips the base load, so LoadPage and
                    // control loading do not run.
                    Controls.Clear();
                }
                return false;
            }
            return true;
        }

        protected bool isElementAllowedByModalStack()
        {
            // Only when both are null is the request allowed; a null application with a non-null
            // element throws here.
            if (WebUserApplication == null && WebElement == null)
                return true;
            return WebUserApplication.isElementAllowedByModalStack(WebElement);
        }

        protected sealed override void OnLoad(EventArgs e)
        {
            try
            {
                if (this._executeEvents)
                    base.OnLoad(e);
            }
            catch (ThreadAbortException)
            {
                // do nothing
            }
            catch (Exception err)
            {
                GlobalFunctions.logError(this.WebUser, err);
                GlobalFunctions.logErrorToClient(this.Response, err);
            }
        }

        /// <summary>
        /// @see Page#OnInit<br />
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // The user persists with the session while pages are new for each request, so it is
            // looked up on every request.
            base.OnInit(e);
            // Get the current web user from session
            // We can't store the user as a member of the pages, as new pages are instantiated
            // for each page request, whereas the user persists with the session

            this.WebUser = WebUser.Find(this);
            // Redirect page to login page if we couldn't find the Web User
            if (this.WebUser == null)
            {
                Utils.disposeAuthentification();
                // Passing true ends the response, so the code after the redirect does not normally
                // run.
                Response.Redirect("~/index.aspx", true);
                return;
            }

            if (this.WebUser.IsDisposed)
            {
                throw new System.InvalidOperationException("Called already disposed user");
            }

            // Set the Current Culture to the Culture of the current user
            Thread.CurrentThread.CurrentCulture = this.WebUser.Culture;

            //only check if the element can be resolved
            string nodePath = this.Request.Params["stid"];
            // A missing or empty structure id resolves to the root structure node.
            if (nodePath == null || nodePath == string.Empty)
                nodePath = "struct_0";
            this.WebElement = this.WebUserApplication.getNode(nodePath);
            // The request's trace runs from here until the page unloads.
            ITracer requestTrace = beginTrace();
            if (requestTrace != null)
                this.Unload += delegate { requestTrace.Dispose(); };
            // LoadPage is only hooked when the element is allowed; otherwise the 204 response has
            // already been sent.
            if (this.checkElementAllowedByModalStack())
                this.Load += new System.EventHandler(this.LoadPage);

            // Create the image path for the pages to use
            this.imagePath = Utils.getWebImageUrl(string.Empty, this);

            // Create the icon path
            this.IconUrl = Utils.getWebImageUrl("compass.ico", this);
        }

        protected virtual ITracer beginTrace()
        {
            return null;
        }

        protected void ErrorOccured(object sender, EventArgs e)
        {
            GlobalFunctions.logError(this.WebUser, this.Context);
        }

        /// <summary>
        /// Redirects user to the error page<br />
        /// </summary>
        /// <param name="errorMessage">The error message to pass to the userr.</param>
        protected void RedirectToErrorPage(string errorMessage)
        {
            // The message is URL-encoded, so characters such as & or # stay in the value.
            Server.Transfer("message.aspx?errorMessage=" + HttpUtility.UrlEncode(errorMessage), true);
        }

        // The subclass calls this method to do the actual loading (to make sure that it is called after all the controls are loaded)
        protected virtual void LoadPage(object sender, EventArgs e)
        {
        }

        #endregion
    }
}
