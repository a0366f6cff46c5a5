namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
   using System;
   using System.Collections.Generic;
   using System.Collections.Specialized;
   using System.Drawing;

   using System.Web.UI;
   using System.Web.UI.HtmlControls;
   using System.Web.UI.WebControls;

   using Autodesk.Productstream.Compass.Webserver.ComInterop;

   using Autodesk.Productstream.Compass.Webserver.Application;
   using Autodesk.Productstream.Compass.Webserver.Configuration.WebViews;
   using Autodesk.Productstream.Compass.Webserver.UI.WebControls;
   using Autodesk.Productstream.Compass.Webserver.Request;
   using System.Web;

   /// <summary>
   /// Base Page that should be derived from by any page that will render data for a WebUser session
   /// </summary>
   public abstract class RenderablePage : BasePage, Compass2000Server.IUserInteraction, IWebPage, IWebObject
   {
      /// <summary>
      /// the name of the javascript event to add to each control for context menus.
      /// </summary>
      public const string ContextMenuEventName = "onContextMenu";

      private const string _webPageName = "webpage.aspx";
      private const string _ieName = "IE";
      private const string _geckoName = "GECKO";
      private const string _netscapeName = "NETSCAPE";

      private long _unloadScriptCount;

      /// <summary>
      /// Adds the document type declaration to the control.
      /// </summary>
      /// <param name="control">the control to add the declaration to</param>
      protected abstract void createDocType(Control control);

      /// <summary>
      /// Hides the content of the page on the client.
      /// </summary>
      protected abstract void HideContent();

      private Dictionary<string, string> javaScriptFiles = new Dictionary<string, string>();
      private StringCollection styleSheetFiles = new StringCollection();
      private StringCollection javaScript = new StringCollection();
      private StringCollection styleSheet = new StringCollection();
      private Dictionary<string, KeyValuePair<WebElement, string>> _framesToLoad = new Dictionary<string, KeyValuePair<WebElement, string>>();
      private Dictionary<string, string> _startupScripts = new Dictionary<string, string>();
      private Dictionary<string, string> _unloadScripts = new Dictionary<string, string>();
      private List<string> _closeScripts = new List<string>();
      private Html html = new Html();
      protected HtmlHead head = new HtmlHead();
      private Literal javaScriptFileLiteral = new Literal();
      private Literal javaScriptLiteral = new Literal();
      private Literal styleSheetFileLiteral = new Literal();
      private Literal styleSheetLiteral = new Literal();
      private Panel _contextMenuPanel = new Panel();
      protected bool supressRefreshOnCurrent = true;

      /// <summary>
      /// default constructor.  javaScriptFile and styleSheetFile literals are created blank and 
      /// enableviewstate is set to false
      /// </summary>
      protected RenderablePage()
      {
         // The constructor calls the abstract createDocType before the derived constructor body
         // runs, so an override must not depend on fields the derived class sets in its own
         // constructor.
         createDocType(this);

         // The html control is added after the doctype so the declaration is written first; the
         // head is nested inside it and createHeadStart later fills that head.
         Controls.Add(html);

         html.Controls.Add(head);

         // These literals get their text fresh in Render on every request, so keeping it in view
         // state would only add size to the page.
         javaScriptFileLiteral.EnableViewState = false;
         javaScriptLiteral.EnableViewState = false;
         styleSheetFileLiteral.EnableViewState = false;
         styleSheetLiteral.EnableViewState = false;
      }

      /// <summary>
      /// Adds an HTML client control to the page.
      /// </summary>
      /// <param name="ctr"></param>
      protected void AddHtmlControl(Control ctr)
      {
         html.Controls.Add(ctr);
      }

      /// <summary>
      /// The UserInteraction that should be used for this page
      /// </summary>
      protected Autodesk.Productstream.Compass.Webserver.ComInterop.WebUser.UserInteraction Interaction
      {
         // This is null when no WebUser is attached, so the Compass callbacks below that use
         // Interaction need a logged-in session.
         get { return WebUser == null ? null : WebUser.Interaction; }
      }

      #region interface support
      /// <summary>
      /// returns the corresponding WebView for this page.
      /// This is the corresponding WebView for this page's WebElement
      /// </summary>
      protected virtual WebView WebView
      {
         get
         {
            ViewElement element = WebElement as ViewElement;

            return element == null ? null : element.View;
         }
      }

      /// <summary>
      /// The IWebFolder associated with this RenderablePage
      /// </summary>
      public virtual Autodesk.Productstream.Compass.Webserver.ComInterop.IWebFolder Folder
      {
         get { return WebView == null ? null : WebView.Folder; }
      }

      /// <summary>
      /// The IWebRecord associated with this RenderablePage
      /// </summary>
      public Autodesk.Productstream.Compass.Webserver.ComInterop.IWebRecord ParentRecord
      {
         get
         {
            // This throws if the page's WebElement is not a ViewElement, because ViewElement is
            // then null; the same holds for ParentElement and ParentFolder.
            return ViewElement.ParentRecord;
         }
      }

      #region IWebPage Members

      /// <summary>
      /// Return current element of the page, can cast as ViewElement
      /// </summary>
      public virtual ViewElement ViewElement
      {
            get { return WebElement as ViewElement; }
      }

      /// <summary>
      /// Return the parent Element if any, otherwise null
      /// </summary>
      public ViewElement ParentElement
      {
         get { return ViewElement.ParentNode as ViewElement; }
      }

      /// <summary>
      /// Return the parent Folder if any, otherwise null
      /// </summary>
      public IWebFolder ParentFolder
      {
            get
            {
                return ViewElement.ParentFolder;
            }
      }

      #endregion

      #endregion

      protected override void OnInit(EventArgs e)
      {
         base.OnInit(e);

         // Hooking PreRender here lets preRenderPage close a window that is owed a modal return
         // before anything is rendered.
         PreRender += preRenderPage;

         checkElementAllowedByModalStack();

         // The sole interaction taken in LoadPage is released on Unload, so it is freed even when
         // the request ends early.
         Unload += cleanupComCallback;
      }

      private void cleanupComCallback(object sender, EventArgs e)
      {
            if (WebUser != null)
         {
            WebUser.ReleaseSoleInteraction(this);
         }
      }

      /// <summary>
      /// Starts a new child trace using this page's element
      /// </summary>
      /// <returns>New trace for this method</returns>
      protected override ITracer beginTrace()
      {
         if (WebUserApplication == null)
         {
            return base.beginTrace();
         }

         // Because of operator precedence the conditional binds before the concatenation: with no
         // element the trace name is just "aspx.page", and with one it is the page name plus the
         // structure id.
         return WebUserApplication.Tracer.BeginTrace(WebElement == null ? "aspx.page" : WebElement.PageName 
            + " (Structureid=" + WebElement.StructureId + ")", "Request", Trace);
      }

      /// <summary>
      /// Take the ComInterop Webuser Interaction object if available and the call createPage to do the real work
      /// </summary>
      /// <param name="sender">passed down by the Load event</param>
      /// <param name="e"></param>
      protected sealed override void LoadPage(object sender, EventArgs e)
      {
         base.LoadPage(sender, e);

         // The page claims the user's interaction before the data sync, so callbacks raised by the
         // server during the sync and createPage reach this page; cleanupComCallback releases it.
         WebUser.AquireSoleInteraction(this);

         WebUser.DbDatasync();

         createPage((Control)sender);
      }

      #region html/head/pageScripts/styleSheets

      /// <summary>
      /// Calls createHead, with this.head as the control
      /// </summary>
      /// <param name="control">child control that was passed by the Page Load event</param>
      public virtual void createPage(Control control)
      {
         createHead(head);
      }

      /// <summary>
      /// Creates the HTML head control for the page. 
      /// <br>This can be overriden to change the look of the page's head, or to supress it.</br>
      /// <br>Call this method by this.head or implementation's overriden class head property</br>
      /// </summary>
      /// <param name="control">the head control that should be used</param>
      protected virtual void createHead(Control control)
      {
         // These calls always use the head field and ignore the control argument, so an override
         // that passes a different control still fills this.head.
         createHeadStart(head);
         createHeadContent(head);
         createHeadEnd(head);
      }

      /// <summary>
      /// Checks whether a javaScript file is registered under the unique identifier. 
      /// </summary>
      /// <param name="key">unique identifier for this file</param>
      /// <returns>true if this object contains an element with the specified key; otherwise, false.</returns>
      public bool IsJavaScriptFileRegistered(string key)
      {
         return javaScriptFiles.ContainsKey(key);
      }

      /// <summary>
      /// Registers a javaScript file, using a unique identifier. 
      /// </summary>
      /// <param name="key">unique identifier for this file</param>
      /// <param name="file">filename or uri of the javascript file to include</param>
      public void RegisterJavaScriptFile(string key, string file)
      {
         // Registering again under the same key replaces the earlier file, so each key yields only
         // one script reference.
         javaScriptFiles[key] = file;
      }

      /// <summary>
      /// Registers a Javascript function that should be parsed within the client's head
      /// </summary>
      /// <param name="javaScriptFunction"></param>
      public void RegisterJavaScriptFunction(string javaScriptFunction)
      {
         javaScript.Add(javaScriptFunction);
      }

      /// <summary>
      /// Adds a stylesheet entry to this page's head
      /// </summary>
      /// <param name="definition">css definition that should be parsed into the page.</param>
      public void RegisterStyleSheet(string definition)
      {
         styleSheet.Add(definition);
      }

      /// <summary>
      /// Adds Javascript that should be parsed just before the end of the client's body.
      /// Only use this for peculiar startup scripts.  It is preferable to use the javascript
      /// function handlers in the client, which will allow ensured function handling.
      /// </summary>
      /// <param name="key">unique identifier for this script object</param>
      /// <param name="script">javascript string</param>
      public void AddStartupScript(string key, string script)
      {
         // A script added under an existing key replaces the older one; frame loads and window
         // opens rely on this so that only the last request per element is sent.
         _startupScripts[key] = script;
      }

      /// <summary>
      /// Clears all registered javascript that was programmed to be in the client head section and parsed before the load event fires
      /// </summary>
      protected virtual void ClearStartupScripts()
      {
            _startupScripts.Clear();

            _closeScripts.Clear();

         ClearAllLoadScripts();
      }

      /// <summary>
      /// Clears the frames registered to be loaded in the client
      /// </summary>
      protected virtual void ClearAllLoadScripts()
      {
         _framesToLoad.Clear();
      }

      /// <summary>
      /// Registers Javascript that should be parsed before the unload event fires in the client window.
      /// Only use this for peculiar unload scripts.  It is preferable to use the javascript
      /// function handlers in the client, which will allow ensured function handling.
      /// Do not reload pages here, it may cause problems.
      /// </summary>
      /// <param name="javaScript">the javascript string</param>
      protected void AddUnloadJavascript(string javaScript)
      {
         // Unload scripts are keyed by a counter that only grows, so every call adds an entry and
         // none is overwritten, unlike startup scripts.
         _unloadScripts.Add(
            System.Threading.Interlocked.Increment(ref _unloadScriptCount).ToString(),
            javaScript);
      }

      /// <summary>
      /// Clears all javascript functions, parsed just before the client body ends
      /// </summary>
      protected virtual void ClearUnloadJavascriptFunctionCalls()
      {
         _unloadScripts.Clear();
      }

      /// <summary>
      /// javascript file that is rendered into every page this RednerablePage represents.
      /// </summary>
      public virtual string BaseScriptFile
      {
            get { return "renderable.js"; }
      }

      /// <summary>
      /// javascript file that is rendered into every page this RednerablePage represents if the page represents a frame.
      /// </summary>
      public virtual string BaseFrameScriptFile
      {
            get { return "renderableframes.js"; }
      }

      /// <summary>
      /// the file name of the webpage.
      /// </summary>
      public string WebPagePath
      {
            get { return "webpages/webpage.aspx"; }
      }

      /// <summary>
      /// returns the local path to the page specified.
      /// </summary>
      /// <param name="page">the pagename</param>
      /// <returns>the local path to that page.</returns>
      protected virtual string getPagePath(string page)
      {
         return page;
      }

      /// <summary>
      /// Called before head events are created.  Parses this page's head start to the client
      /// </summary>
      /// <param name="control">the control to add child controls to</param>
      protected virtual void createHeadStart(Control control)
      {
         Literal titleLiteral = new Literal();

         control.Controls.Add(titleLiteral);

         titleLiteral.PreRender += preRenderTitle;

         HtmlLink link = new HtmlLink();

         link.Href = this.IconUrl;
         link.Attributes["type"] = "image/x-icon";
         link.Attributes["rel"] = "SHORTCUT ICON";

         control.Controls.Add(link);

         HtmlMeta meta = new HtmlMeta();

         meta.HttpEquiv = "content-type";

         // The meta content is taken from the response, so for example "text/html" with "utf-8"
         // gives "text/html; charset=utf-8".
         meta.Content = string.Format("{0}; charset={1}", Response.ContentType, Response.Charset);

         control.Controls.Add(meta);

         AddStyleSheet(UtilPage.DefaultStyleDirectory, DefaultStyleFile);
         
         AddScriptReference(UtilPage.DefaultScriptDirectory, DefaultScriptFile);

         RegisterJavaScriptFile("base_javascript", BaseScriptFile);

         RegisterJavaScriptFile("baseframe_javascript", BaseFrameScriptFile);

         // The four literals are added empty here and filled in Render, after all later
         // registrations have been made.
         control.Controls.Add(javaScriptFileLiteral);
         control.Controls.Add(javaScriptLiteral);

         control.Controls.Add(styleSheetFileLiteral);
         control.Controls.Add(styleSheetLiteral);
      }

      /// <summary>
      /// Called after the head events are created, by default, registered two javascript 
      /// variables to the client, structureName which is the current object's name, and the webPagePath.
      /// </summary>
      /// <param name="control">the control to add style sheets and javascript to.</param>
      protected virtual void createHeadContent(Control control)
      {
         IStructureElement element = WebElement;

         if (element != null)
         {
            // The structure id is placed unescaped inside a double-quoted JavaScript string;
            // openContextMenu in the client reads this structureName variable.
            RegisterJavaScriptFunction(
               "var structureName = \"" + element.StructureId + "\";");
         }

         RegisterJavaScriptFunction(
            "var webPagePath = \"" + WebPagePath + "\";");
      }

      /// <summary>
      /// Called after head events are created, afterwards in head start, and any overrided createHeadContent meethod
      /// </summary>
      /// <param name="control">the control to add style sheets and javascript to.</param>
      protected virtual void createHeadEnd(Control control)
      {

      }

      private void preRenderTitle(object sender, EventArgs e)
      {
         // The fallback order is the page's own title, then the application title, then a fixed
         // product name.
         if (Title == null || Title.Length == 0)
         {
            if (WebUserApplication != null)
            {
               Title = WebUserApplication.Title;
            }

            if (Title == null || Title.Length == 0)
            {
               Title = "Autodesk Productstream Professional Webserver 2010";
            }
         }

         head.Title = Title;
      }

      #endregion

      #region Compass2000Implementations
      /// <summary>
      /// implements the IUserInteraction method of Compass, translating the webObject through the TypeFactory and calling the before mentioned Interaction command.
      /// </summary>
      /// <param name="folder"></param>
      /// <param name="selection"></param>
      /// <param name="record"></param>
      /// <param name="command"></param>
      /// <param name="argument"></param>
      /// <returns></returns>
      public int Command(Compass2000Server.CompassFolder folder, Compass2000Server.CompassSelection selection, Compass2000Server.RecordBuffer record, string command, string argument)
      {
         Autodesk.Productstream.Compass.Webserver.ComInterop.TypeFactory factory = WebUserApplication.Types;
         // The TypeFactory order of folder, selection and record differs from the
         // Interaction.Command parameter order; the arguments are passed by position as shown.
         return Interaction.Command(this, factory.GetRecord(record), factory.GetSelection(selection), factory.GetFolder(folder), command, argument);
      }

      /// <summary>
      /// implements the IUserInteraction method of Compass, translating the webObject through the TypeFactory and calling the before mentioned Interaction command.
      /// </summary>
      /// <param name="pIFolder"></param>
      /// <param name="pISelection"></param>
      /// <param name="pIRecBuf"></param>
      /// <param name="Command"></param>
      /// <param name="Arg"></param>
      /// <returns></returns>
      public string Substitute(Compass2000Server.CompassFolder pIFolder, Compass2000Server.CompassSelection pISelection, Compass2000Server.RecordBuffer pIRecBuf, string Command, string Arg)
      {
         Autodesk.Productstream.Compass.Webserver.ComInterop.TypeFactory factory = WebUserApplication.Types;
         return Interaction.Substitute(this,
            factory.GetFolder(pIFolder), factory.GetSelection(pISelection), factory.GetRecord(pIRecBuf), Command, Arg);
      }

      /// <summary>
      /// implements the IUserInteraction method of Compass, translating the webObject through the TypeFactory and calling the before mentioned Interaction command.
      /// </summary>
      /// <returns></returns>
      public int MessageBox(string message, string title, int type)
      {
         RenderablePage page = this;

         // Interaction methods take the page by ref, so a local copy is passed, and any page the
         // callee assigns back is dropped here.
         return Interaction.Message(ref page, title, message, type);
      }

      /// <summary>
      /// implements the IUserInteraction method of Compass.  this is not implemented in the webserver
      /// </summary>
      /// <param name="statusText"></param>
      /// <param name="DBobject"></param>
      /// <param name="UserID"></param>
      /// <param name="isConnected"></param>
      public void SetStatusBar(string statusText, string DBobject, string UserID, bool isConnected)
      {
      }

      /// <summary>
      /// implements the IUserInteraction method of Compass, translating the webObject through the TypeFactory and calling the before mentioned Interaction command.
      /// </summary>
      /// <returns></returns>
      public string StringPromptX(string message, string Title, string labelOk, string labelCancel)
      {
         RenderablePage page = this;

         return Interaction.Input(ref page, Title, message, labelOk, labelCancel);
      }

      /// <summary>
      /// implements the IUserInteraction method of Compass, translating the webObject through the TypeFactory and calling the before mentioned Interaction command.
      /// </summary>
      /// <returns></returns>
      public int Choice(string list, string Title, string question, int start)
      {
         RenderablePage page = this;

         return Interaction.Choice(ref page, Title, question, list, start);
      }

      /// <summary>
      /// implements the IUserInteraction method of Compass, translating the webObject through the TypeFactory and calling the before mentioned Interaction command.
      /// </summary>
      public void NotifyAction(int action, string dbName, int RecID)
      {
         // Any exception from a notification is swallowed, so a failed notify never aborts the
         // server call that raised it.
         try
         {
            Interaction.NotifyAction(this, action, dbName, RecID);
         }
         catch { }
      }

      /// <summary>
      /// implements the IUserInteraction method of Compass, translating the webObject through the TypeFactory and calling the before mentioned Interaction command.
      /// </summary>
      /// <returns></returns>
      public Compass2000Server.UI_ASKQ_ENUM AskQuestion(string labelDefault, string label2, string label3, string question, string Title)
      {
         RenderablePage page = this;

         return Interaction.Question(ref page, Title, question, labelDefault, label2, label3);
      }

      /// <summary>
      /// implements the IUserInteraction method of Compass, translating the webObject through the TypeFactory and calling the before mentioned Interaction command.
      /// </summary>
      public void EditRecord(string pTitle, string pCfgName, Compass2000Server.RecordBuffer pIRecBuf, bool modal)
      {
         RenderablePage page = this;

         Interaction.Edit(ref page, pTitle, pCfgName, WebUserApplication.Types.GetRecord(pIRecBuf), modal);
      }

      /// <summary>
      /// implements the IUserInteraction method of Compass, translating the webObject through the TypeFactory and calling the before mentioned Interaction command.
      /// </summary>
      public void OpenArchive(string GUIConfigName, Compass2000Server.RecordBuffer pIRecBuf)
      {
         RenderablePage page = this;

         Interaction.OpenWindow(ref page, GUIConfigName, WebUserApplication.Types.GetRecord(pIRecBuf));
      }

      /// <summary>
      /// implements the IUserInteraction method of Compass, translating the webObject through the TypeFactory and calling the before mentioned Interaction command.
      /// </summary>
      public void CloseArchive(Compass2000Server.IViewBase pIView)
      {
         Interaction.CloseWindow(this, pIView);
      }

      /// <summary>
      /// implements the IUserInteraction method of Compass, translating the webObject through the TypeFactory and calling the before mentioned Interaction command.
      /// </summary>
      /// <returns></returns>
      public string FileDialog(string path, string Name, string ext, string Msg, Compass2000Server.UI_FILE_DIALOG_FLAG flags)
      {
         RenderablePage page = this;

         return Interaction.Upload(ref page, Name, Msg, path, ext, flags);
      }
      #endregion

      #region Frames
      private void renderFrameLoad(KeyValuePair<WebElement, string> frameEntry)
      {
         WebElement frameElement = frameEntry.Key;

         // A frame whose window is no longer open is skipped, so no script targets a closed
         // window.
         if (!frameElement.Window.IsOpen)
         {
            return;
         }

         string url = frameEntry.Value;

         // A null url means the element's own webpage is used; only an explicit url may fall back
         // to "self" when the frame cannot be resolved.
         bool defaultLoc = url == null;

         if (defaultLoc)
         {
            url = getElementRequestLocation(frameElement);
         }

         string frame = null;

         string windowRef = null;

         try
         {
            frame = GetJavaScriptFrame(frameElement, out windowRef);
         }
         catch (ArgumentException)
         {
            if (!defaultLoc)
            {
               frame = "self";
            }
         }
         catch (NullReferenceException exc)
         {
            // A null element is logged and skipped instead of failing the whole render.
            ComInterop.GlobalFunctions.logError(WebUser, "Could not get frame to load", exc);

            return;
         }

         if (frame != null)
         {
            if (windowRef == null || windowRef.Length == 0)
            {
               // An empty window reference becomes the JavaScript literal null, so loadFrame
               // always gets three arguments.
               windowRef = "null";
            }

            string key = frameElement.StructureId + "_load";

            // The key matches the one AddFrameLoad uses by default, so a second load of the same
            // element replaces the first.
            AddStartupScript(key, @"try{loadFrame(" + windowRef + ",'" + frame + "','" + encodeJavaScriptString(url) + "');}catch(e){}");
         }
      }

      #region framesToLoad
      /// <summary>
      /// Adds a frame to be reloaded every time the current page is coming to it's end of it's 
      /// UnLoad event.
      /// </summary>
      /// <param name="element">Element for reaching the frame and the structureId of the element to be loaded</param>
      /// <param name="url">specific url to be used, instead of the element's structureId, used mainly when not using a direct to that element's webpage </param>
      /// <param name="registerName">name to be used in the javascript for registering the frame re-load</param>
      public void AddFrameLoad(WebElement element, string url, string registerName)
      {
         if (element == null)
         {
            return;
         }

         // A later registration with the same name replaces the element and url, so each frame is
         // reloaded only once per response.
         _framesToLoad[registerName] = new KeyValuePair<WebElement, string>(element, url);
      }

      /// <summary>
      /// Adds a frame to be reloaded every time the current page is coming to it's end of it's 
      /// UnLoad event.  renderer will automatically refline and use the element provided's default webpage.
      /// This overload uses the element's structureId.
      /// </summary>
      /// <param name="element">element to reaload</param>
      public void AddFrameLoad(WebElement element)
      {
         AddFrameLoad(element, null);
      }

      /// <summary>
      /// Adds a frame to be reloaded every time the current page is coming to it's end of it's 
      /// UnLoad event.  This overload uses the element's structureId.
      /// </summary>
      /// <param name="element">the element to reload (should have a frame representation)</param>
      /// <param name="url">specific url to be used, instead of the element's default location, used mainly for non element frames</param>
      public void AddFrameLoad(WebElement element, string url)
      {
         // This overload throws on a null element because of StructureId, even though the
         // three-argument overload ignores null.
         AddFrameLoad(element, url, element.StructureId + "_load");
      }
      #endregion

      /// <summary>
      /// Called when rendering a frame load location, this retrieves the correct frame that is appropriate for this client.
      /// </summary>
      /// <param name="element">element to get frame for</param>
      /// <param name="windowReference">output javascript reference for the window</param>
      /// <returns>javascript reference for the frame to reload</returns>
      protected virtual string GetJavaScriptFrame(WebElement element, out string windowReference)
      {
         if (element == null)
         {
            throw new NullReferenceException("GetJavaScriptFrame needs element to retrieve frame");
         }

         return WebElement.getJavaScriptFrame(element, out windowReference);
      }

      /// <summary>
      /// Handles getting location specified of element, using the format of 
      /// webpages/[element.pageName]?stid=[element.structureid]
      /// </summary>
      /// <param name="element">element to retrieve location for</param>
      /// <returns>local location of the element</returns>
      protected string getElementRequestLocation(WebElement element)
      {
            return ResolveClientUrl(
                string.Format("{0}?{1}={2}", getPagePath(element.PageName), RequestDefines.StructureId, element.StructureId));
      }

      /// <summary>
      /// render refresh, this optomizes elements in the current page so it doesn't refline
      /// </summary>
      /// <param name="element">element to refresh, its destination needs to be false </param>
      protected virtual void RenderRefresh(WebElement element)
      {
         // When supressRefreshOnCurrent is set, the element this page is rendering is only marked
         // as refreshed, because the response already carries its current content.
         if (element == WebElement && supressRefreshOnCurrent)
         {
            element.RefreshNeeded = false;
            return;
         }

         _renderRefresh(element);
      }

      /// <summary>
      /// _render refresh just loads the element, doesn't check to see if the element is the same as the current one.
      /// </summary>
      /// <param name="element">element to refresh, its destination needs to be visible</param>
      protected void _renderRefresh(WebElement element)
      {
         AddFrameLoad(element);

         WebUserApplication.Tracer.Trace("Refresh", "Refresh sent for " + element.StructureId, Trace);
      }
      #endregion

      #region Window management
      /// <summary>
      /// Spawns a window for the element using the popup style
      /// </summary>
      /// <param name="element">window element to spawn on the client</param>
      /// <param name="popupStyle">the style the window should be opened in</param>
      public void WindowOpen(Autodesk.Productstream.Compass.Webserver.Application.WindowElement element, string popupStyle)
      {
         registerWindowOpen(element, false, popupStyle);
      }

      public bool IsBrowserIE6
      {
         get { return supportedBrowserName == _ieName; }
      }

      private string supportedBrowserName
      {
         get
         {
            // Gecko browsers whose type is Netscape are reported as Netscape, other Gecko browsers
            // as Gecko, and any other browser by its upper-cased name.
            if (string.Compare(Request.Browser.Browser, _geckoName, true) == 0)
            {
               if (string.Compare(Request.Browser.Type, _netscapeName, true) == 0)
               {
                  return _netscapeName;
               }
               return _geckoName;
            }
            else
            {
               return Request.Browser.Browser.ToUpper();
            }
         }
      }

      private void registerWindowOpen(Autodesk.Productstream.Compass.Webserver.Application.WindowElement element, bool isModal, string popupStyle)
      {
         string title = element.Title;

         if (title != null && title != String.Empty)
         {
            title = title.Replace("\n", " ");

            int currentWidth;
            using (Font fNewFont = new Font("Arial", 10, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point))
               currentWidth = Utils.GetTextWidth(title, fNewFont);

            // The number of characters to drop is estimated from the average character width. For
            // example, a 30-character title measured at 300 units in a 200-unit window gives 100 /
            // 10 = 10 characters, so the result is 17 characters plus "...".
            if (currentWidth > element.Width)
            {
               int amount = (currentWidth - element.Width) / (currentWidth / title.Length);

               string elipsis = "...";

               title = title.Substring(0, Math.Max(0, title.Length - amount - elipsis.Length)) + elipsis;
            }
         }

         // The style is lower-cased but not escaped; the title is escaped and then wrapped in \"
         // inside the feature string.
         string script = String.Format("openWindowElement('{0}',\"left={1},top={2},width={3},height={4},title=\\\"{5}\\\"\",'" + popupStyle.ToLower() + "')",
            element.StructureId, element.X, element.Y, element.Width,
            element.Height, encodeJavaScriptString(title));


         AddStartupScript(element.StructureId + "_open", script);
      }

      /// <summary>
      /// Spawns a window using the URL provided.
      /// </summary>
      /// <param name="url">the url of the page to open</param>
      /// <param name="name">name of the window, which is its structureId, so its trackable</param>
      public void WindowOpen(string url, string name)
      {
         WindowOpen(url, name, String.Empty);
      }

      /// <summary>
      /// Spawns a window using the URL provided, with client format flags
      /// </summary>
      /// <param name="url">the url of the page to open</param>
      /// <param name="name">name of the window, which is its structureId, so its trackable</param>
      /// <param name="arguments">window arguments that the client needs to open using</param>
      public void WindowOpen(string url, string name, string arguments)
      {
         string key = name + "_namedOpen";
         AddStartupScript(key, "openWindow('" + encodeJavaScriptString(url) + "', '" + encodeJavaScriptString(name) + "', '" + encodeJavaScriptString(arguments) + "')");
      }

      /// <summary>
      /// Escapes a value for use inside a quoted javascript string literal.
      /// </summary>
      /// <param name="value">the text to escape</param>
      /// <returns>the escaped text</returns>
      private static string encodeJavaScriptString(string value)
      {
         if (value == null)
         {
            return string.Empty;
         }

         System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);

         foreach (char c in value)
         {
            if (c == '\\' || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&'
               || c < ' ' || c == '\u2028' || c == '\u2029')
            {
               sb.AppendFormat("\\u{0:x4}", (int)c);
            }
            else
            {
               sb.Append(c);
            }
         }

         return sb.ToString();
      }

      /// <summary>
      /// Redirects the main frame to the URL provided.
      /// </summary>
      /// <param name="url">the url of the page to redirect to</param>
      /// <param name="name">name of the window, which is its structureId, so its trackable</param>
      public void WindowRedirect(string url, string name)
      {
         AddStartupScript(name + "_namedOpen", "parent.hideMenu(); top.mainframe.location.href = '" + encodeJavaScriptString(url) + "'; ");
      }

      /// <summary>
      /// Spawns a window using the URL provided.
      /// </summary>
      /// <param name="url">the url of the page to open</param>
      /// <param name="name">name of the window, which is its structureId, so its trackable</param>
      /// <param name="width">Width of the window</param>
      /// <param name="height">Height of the window</param>
      public void WindowOpen(string url, string name, int width, int height)
      {
         string settings = "'" + encodeJavaScriptString(url) + "', '" + encodeJavaScriptString(name) + "', 'height=" + height.ToString() + ", width=" + width.ToString();

         // The left and top offsets are computed in the browser from the screen size, so the
         // quoted string is closed and reopened around the expression; (width / 2) uses integer
         // division.
         settings += ", left =' + (window.screen.width/2 - " + (width / 2).ToString() + ") + '";
         settings += ", top =' + (window.screen.height/2 - " + (height / 2).ToString() + ")";

         AddStartupScript(name + "_namedOpen", "openWindow(" + settings + ")");
      }

      /// <summary>
      /// Closes element and all listening frames with updates to reflect.
      /// </summary>
      /// <param name="element">the window element to be closed</param>
      /// <param name="popupStyle">the style the window was opened in</param>
      public void WindowClose(WindowElement element, string popupStyle)
      {
         if (element.IsClosed)
         {
            return;
         }

         // Closing the page's own window goes through the overload that uses this page's Window,
         // while other windows are closed directly.
         if (WebElement != null && element == WebElement.Window)
         {
            WindowClose(popupStyle);
         }
         else
         {
            windowCloseInternal(element, popupStyle);
         }
      }

      private void windowCloseInternal(WindowElement element, string popupStyle)
      {
         AddCloseScript(element, popupStyle);
      }

      /// <summary>
      /// Closes the current window using this page's window element
      /// </summary>
      public void WindowClose(string popupStyle)
      {
         AddCloseScript(WebElement.Window, popupStyle);
      }

      private void AddCloseScript(WindowElement element, string popupStyle)
      {
         // A main window is sent to logout with the user's culture. A new window is closed. A
         // layer hides its dialog. Each returns; any other style goes on to the question-dialog
         // script below.
         if (popupStyle.ToLower() == "mainwindow")
         {
            Response.Write("<script>top.window.location.href = '../logout.aspx?lang=" + WebUser.Culture.Name + "';</script>");
            return;
         }

         if (popupStyle.ToLower() == "newwindow")
         {
            Response.Write("<script>top.window.close();</script>");
            return;
         }

         if (popupStyle.ToLower() == "layer")
         {
            Response.Write(
                            @"<script>if (top.location.search != """") top.mainframe.window.location.reload();"
                            + @"top.mainframe.document.all.semiTransparentDiv.style.display='none';"
                            + @"top.mainframe.document.all.dialogContent.style.display='none';</script>");
            return;
         }

         Response.Write(
                         @"<script>if (top.location.search != """") top.mainframe.window.location.reload();"
                         + @"if (top.mainframe.document.all.dialogContent.style.display != 'block'){"
                         + @"top.mainframe.document.all.semiTransparentDiv.style.display='none';}"
                         + @"top.mainframe.document.all.questionDialogContent.style.display='none';</script>");
      }
      #endregion

      #region modalWindow

      /// <summary>
      /// Use this method when a window was spawned modally in a different thread 
      /// from the current one. This tells code to resume with the appropriate event.
      /// </summary>
      /// <param name="answer">an answer to pass to the listening thread of subsequent code
      /// execution</param>
      public virtual void ReturnFromModalWindow(object answer, string popupStyle)
      {
         try
         {
            // The answer wakes the thread that is waiting in ModalWindowOpen; the window is closed
            // even if resuming fails.
            WebUserApplication.ThreadResume(answer, this);
         }
         catch (InvalidOperationException exc)
         {
            ComInterop.GlobalFunctions.logError(WebUser, exc);
         }

         WindowClose(popupStyle);
      }

      /// <summary>
      /// use this method only for a different thread as the one that it came in
      /// </summary>
      /// <param name="windowElement">the window element to open</param>
      /// <returns>the object the WebThread is listening to</returns>
      public virtual object ModalWindowOpen(WindowElement windowElement, ref RenderablePage currentPage, string popupStyle)
      {
         WebUserApplication application = WebUser.WebUserApplication;

         // This blocks the calling thread until ReturnFromModalWindow resumes it, then hands back
         // the page and answer from that later request. While it is open the window is the top of
         // the modal stack, so requests for other windows are refused.
         application.ModalWebElements.Push(windowElement);
         registerWindowOpen(windowElement, true, popupStyle);

         application.WaitForModalResume();
         application.ModalWebElements.Pop();

         currentPage = application.LastThreadPage;

         return application.LastThreadAnswer;
      }

      #endregion

      /// <summary>
      /// Calls Render refresh with each element in the refresh list from the web user application.
      /// </summary>
      protected virtual void RenderRefresh()
      {
         IList<WebElement> elements = WebUserApplication.GetElementsToRefresh();

         foreach (WebElement elementToRefresh in elements)
         {
            if (elementToRefresh != null)
            {
               // Each element is locked while it is refreshed and its flag cleared, so another
               // request cannot send the same refresh at the same time.
               lock (elementToRefresh)
               {
                  RenderRefresh(elementToRefresh);

                  elementToRefresh.RefreshNeeded = false;
               }
            }
         }
      }

      /// <summary>
      /// this page's current HttpContext object
      /// </summary>
      public HttpContext RequestContext
      {
         get
         {
            return base.Context;
         }
      }

      /// <summary>
      /// Renders refreshes, and refresh locations last so that the whole page is ensured to be done, so popups and
      /// context menu errors and down not occur
      /// </summary>
      /// <param name="writer">HttpWriter that the Reponse is loaded in</param>
      protected override void Render(HtmlTextWriter writer)
      {
         // The loading overlay is shown before rendering and hidden after base.Render when frames
         // or unload scripts were registered.
         if (_framesToLoad.Count != 0 || _unloadScripts.Count != 0)
         {
            Response.Write("<script>top.mainframe.document.all.semiTransparentLoadingDiv.style.display='block';</script>");
         }

         if (WebUser != null && !WebUser.IsDisposed)
         {
            // Refreshes are collected first because they add to _framesToLoad, which is rendered
            // right after.
            RenderRefresh();
         }

         if (_framesToLoad.Count != 0)
         {
            foreach (KeyValuePair<string, KeyValuePair<WebElement, string>> kvp in _framesToLoad)
            {
               renderFrameLoad(kvp.Value);
            }
         }

         if (_unloadScripts.Count != 0)
         {
            string unloadString;

            foreach (KeyValuePair<string, string> kvp in _unloadScripts)
            {
               unloadString = kvp.Value.Trim();

               if (!unloadString.EndsWith(";"))
               {
                  unloadString += ";";
               }

               javaScript.Add("addEventListener('unload',function(){" + unloadString + "});");
            }
         }

         string loadScript = string.Empty;

         if (_startupScripts.Count != 0)
         {
            foreach (KeyValuePair<string, string> entry in _startupScripts)
            {
               // Startup and close scripts are joined into one load script, with a semicolon added
               // after each one that lacks it.
               loadScript += entry.Value.Trim();

               if (!loadScript.EndsWith(";"))
               {
                  loadScript += ";";
               }
            }
         }

         if (_closeScripts.Count != 0)
         {
            foreach (string script in _closeScripts)
            {
               loadScript += script.Trim();

               if (!loadScript.EndsWith(";"))
               {
                  loadScript += ";";
               }
            }
         }

         if (loadScript != null && loadScript != String.Empty)
         {
            AddLoadScript(loadScript);
         }

         string str = "";

         foreach (string script in javaScript)
         {
            str += "\n" + script;
         }

         javaScriptLiteral.Text = string.Format("<script type=\"text/javascript\">\n{0}\n</script>", str);

         str = String.Empty;

         foreach (string style in styleSheet)
         {
            str += style;
         }

         str = str.Trim();

         if (str.Length != 0)
         {
            styleSheetLiteral.Text = string.Format("<style type=\"text/css\">\n{0}\n</style>", str);
         }

         str = string.Empty;

         foreach (KeyValuePair<string, string> kvp in javaScriptFiles)
         {
            AddScriptReference(kvp.Value);
         }

         styleSheetFileLiteral.Text = str;

         // The literals must be filled before this call, because base.Render writes them out.
         base.Render(writer);

         if (_framesToLoad.Count != 0 || _unloadScripts.Count != 0)
         {
            Response.Write("<script>top.mainframe.document.all.semiTransparentLoadingDiv.style.display='none';</script>");
         }
      }

      private string getContextMenuClickScript(int recordid, bool isLoad)
      {
         string menuName = null;

         if (ViewElement == null)
         {
            return string.Empty;
         }

         menuName = ViewElement.GetContextMenuName(recordid);

         if (menuName == null || menuName.Length == 0)
         {
            return string.Empty;
         }

         return getContextMenuClickScript(string.Empty, recordid, isLoad);
      }

      /// <summary>
      /// Gets the Context Menu javascript that allows this page's control to open context menus.
      /// This will change the render to have a default context menu surrounding the entire page.
      /// </summary>
      /// <param name="recordid">id of the record that this control represents</param>
      /// <returns>javascript preText to call on an onContextMenu event.</returns>
      public string getContextMenuClickScript(int recordid)
      {
         return getContextMenuClickScript(recordid, false);
      }

      /// <summary>
      /// returns the context menu javascript that is required to call for loading context menus.
      /// </summary>
      /// <param name="recordid">id of the record that this control renders</param>
      /// <returns>javascript pretext to run on a body load event</returns>
      public string getContextMenuLoadScript(int recordid)
      {
         return getContextMenuClickScript(recordid, true);
      }

      /// <summary>
      /// use this to create a context menu on a client that has a specialKey, instead on a record Id.
      /// this will be required to call openContextMenu(event, structureName, '[specialKey]', '[recordId]');
      /// </summary>
      /// <param name="specialKey">the special key that should be used</param>
      /// <param name="recordId">specific recordid that should be passed</param>
      /// <returns>the context menu javascript.</returns>
      public string getContextMenuClickScript(string specialKey, int recordId, bool isLoad)
      {
         // This assumes a fixed control tree: the last page control, its second child, then that
         // child's first child, which is taken to be the server form.
         if (!Controls[Controls.Count -1].Controls[1].Controls[0].Controls.Contains(_contextMenuPanel))
         {
            _contextMenuPanel.ID = "contextMenuPanel";

            _contextMenuPanel.Style["visibility"] = "hidden";
            _contextMenuPanel.Style["position"] = "absolute";
            _contextMenuPanel.Style["z-index"] = "19";
            _contextMenuPanel.Width = Unit.Percentage(100);
            _contextMenuPanel.Height = Unit.Percentage(100);

            InlineFrame frame = new InlineFrame();

            frame.ID = "contextMenuFrame";
            frame.Scrolling = false;
            frame.Transparent = true;

            frame.Width = Unit.Percentage(100);
            frame.Height = Unit.Percentage(100);

            _contextMenuPanel.Controls.Add(frame);

            try
            {
               Controls[Controls.Count - 1].Controls[1].Controls[0].Controls.Add(_contextMenuPanel);
            }
            catch (Exception e)
            {
               // Without its panel the page opens no context menu.
               GlobalFunctions.logError(WebUser, "Context menu panel could not be added", e);
               return string.Empty;
            }
            // add context panel to second form, should be main form, the only form with runat server
         }

         // Load scripts leave out "return", so a click handler can return the menu's result to
         // cancel the browser's own menu.
         return string.Format("{0}openContextMenu(event, structureName, '{1}', '{2}');", isLoad ? string.Empty : "return ", specialKey, recordId);
      }

      /// <summary>
      /// use this to create a context menu on a client that has a specialKey, instead on a record Id.
      /// this will be required to call openContextMenu(event, structureName, '[specialKey]', '-1');
      /// </summary>
      /// <param name="specialKey">the special key that should be used</param>
      /// <returns>the context menu javascript.</returns>
      public string getContextMenuClickScript(string specialKey)
      {
         return getContextMenuClickScript(specialKey, -1, false);
      }

      /// <summary>
      /// registers Context menu javascript to a control, using its recordid.
      /// </summary>
      /// <param name="control">control to open context menu</param>
      /// <param name="recordid">the record id of this control</param>
      public void RegisterContextMenuClickScript(WebControl control, int recordid)
      {
         string script = getContextMenuClickScript(recordid);

         if (script != null && script.Length != 0)
         {
            control.Attributes[ContextMenuEventName] = script;
         }
      }

      /// <summary>
      /// registers Context menu javascript to a control, using a special key.
      /// </summary>
      /// <param name="control">control to open context menu</param>
      /// <param name="specialKey">the special key of this control</param>
      public void RegisterContextMenuClickScript(WebControl control, string specialKey)
      {
         string script = getContextMenuClickScript(specialKey);

         if (script != null && script.Length != 0)
         {
            control.Attributes[ContextMenuEventName] = script;
         }
      }

      /// <summary>
      /// this is how to disable the close event for this page.  this page must have controlClicked variable 
      /// declared in the close event for the client.
      /// </summary>
      public void DisableCloseEvent()
      {
         AddStartupScript("disable_close", "var myWindow=getWindow();if(myWindow != null)myWindow." + GetCloseEventDisableScript());
      }

      /// <summary>
      /// Called when getting the close functionality to tell the window that is trying to close to not do it now,
      /// so open a child web element
      /// </summary>
      /// <returns>javascript registered to disable the close event</returns>
      protected virtual string GetCloseEventDisableScript()
      {
         return @"controlClicked=true;";
      }

      /// <summary>
      /// predering the page, returns from the modal window when this page's window is owed a close
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void preRenderPage(object sender, EventArgs e)
      {
         if (WebUserApplication == null || WebUserApplication.ModalWebElements.Count == 0)
         {
            return;
         }

         // A return is only made when this page's window owes a close and is the top of the modal
         // stack, so nested modal windows close in order. A page without an element in the tree
         // (none, or the fallback page's own) has no window to close.
         if (WebElement != null && WebElement.ParentNode != null && WebElement.Window.IsCloseOwing
            && WebUserApplication.ModalWebElements.Peek() == WebElement.Window)
         {
            ReturnFromModalWindow(null, "layer");
         }
      }
   }
}
