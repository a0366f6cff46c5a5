/*
 * Runs the web client's login page. On init, any session that already holds a user is abandoned;
 * on load, the language is resolved from the lang query parameter and the language selector is
 * filled. The login button's handler turns the entered credentials into a WebUser through the
 * session's WebApplication. Failures surface through validators for license, server and credential
 * errors, while a success stores the user and its culture in the session and redirects to
 * Index.aspx. languageNode is shared by load, click and prerender; ASP.NET raises Load before
 * postback events and PreRender after them, so the click sees the resolved language.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Windows.Forms;
using System.Xml;
using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.UI;
using Autodesk.Productstream.Compass.Webserver.UI.Pages;
using Autodesk.Productstream.Compass.Webserver.UI.WebControls;
using System.Security.Cryptography;
using System.Web.UI.WebControls.WebParts;
using System.Web.Security;
using System.Globalization;

namespace Autodesk.Productstream.Compass.Webserver
{
    /// <summary>
    /// Displays the login screen of the web client.
    /// </summary>
    public partial class Login : UtilPage
	{
        #region Classes
        public class LoginLanguageException : ApplicationException
        {
            public LoginLanguageException(string message)
                : base(message)
            {
            }
        }
        #endregion

        #region members
        /// <summary>
        /// Set anew on each request in Page_Load and possibly replaced by the matching
        /// language.config node in fillLanguageTable; null means no language could be resolved.
        /// </summary>
        protected XmlNode    languageNode = null;
        #endregion


        #region Initialization of the Web page

        /// <summary>
        /// Init the page.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);

            //Remove the saved WebUser if found.
            if (WebUser.Find(this) != null)
            {
                // Opening the login page therefore ends a running session, so the new login does
                // not reuse the previous user's session data.
                Session.Abandon();
            }

        }
		
		#region Web Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

        #endregion


        /// <summary>
        /// Registrate the page to the server.
        /// </summary>
        protected void Page_Load(Object sender, EventArgs e)
        {
            AddScriptReference("login.js");
            AddLoadFunction("seizure");
            AddInlineScript("focusScript", @"searchElementById(/.*controlname.*/).focus();");

            // register the event handler for login
            controllogin.Click += new EventHandler(this.loginClick);

            // For Security-Scan issues
            HttpResponse response = Page.Response;
            // Server cacheability keeps the page out of client and proxy caches while still
            // allowing output caching on the server.
            response.Cache.SetCacheability(System.Web.HttpCacheability.Server);

            // get current language from the url query
            String url_lang = this.Request.Params["lang"];
            // When this returns null, the rest of the load is skipped: the selector stays empty,
            // no PreRender translation is registered, and a click runs with a null languageNode.
            languageNode = Utils.getLanguageNode(url_lang, this.Request, Server);

            // we could not find a language...
            if (languageNode == null)
            {
                return;
            }
            languageInput.Value = languageNode.Name;

            // fill the selection box with languages
            pageXml = Utils.getLanguageConfig("language.config", Server);

            if (!IsPostBack)
            {
                fillLanguageTable(pageXml);
               
                // Preset only on first display; on postbacks the text box keeps what the user
                // typed.
                controlname.Text = System.Configuration.ConfigurationManager.AppSettings["PresetUserID"];
            }
            
            // Translation is deferred until after click handling and uses languageNode as it
            // stands then.
            Page.PreRender += new EventHandler(pagePreRender);
        }


        /// <summary>
        /// Fill the language selection box.
        /// </summary>
        /// <remarks>
        /// This function is used to fill the selection box with all valid languages. This information
        /// comes from the language config file. As only a few languages are supported by the language
        /// function file, it can be used as an information constrain.
        /// </remarks>
        /// <param name="xml">the xml document containing a list of languages</param>
        protected void fillLanguageTable(XmlDocument xml)
        {
            // Each child element of a languages element is one selectable language, and its
            // element name is the language code.
            XmlNodeList languagenodes = xml.SelectNodes("//languages/*");

            XmlAttribute descriptionAttribute = null;

            foreach (XmlNode node in languagenodes)
            {
                // create a new URL (as it might be that we already have a lang=xx in
                string url = this.Page.Request.Url.ToString();

                // strip out any existing lang=... in the url
                int strip = url.IndexOf("lang=");
                if (strip != -1)
                {
                    // Cuts from the character before "lang=" so its "?" or "&" goes too, along
                    // with any later parameters. E.g. ".../Login.aspx?lang=de" becomes
                    // ".../Login.aspx", which then yields ".../Login.aspx?lang=fr" for node fr.
                    url = url.Substring(0, strip-1);
                }

                // if already ? is inside the url, do not add additional, otherwise, add it
                string separator = "?";
                // After stripping, a remaining "?" means other parameters exist, so lang is
                // appended with "&".
                if (url.IndexOf(separator) != -1)
                {
                    separator = "&";
                }

                // generate the new url with the last URL parameter set
                string new_url = url + separator + "lang=" + node.Name;

                descriptionAttribute = node.Attributes["description"];

                //for the list elements use the description attribute as text, or else the name
                ListItem listItem = new ListItem(node.Name, new_url);
                    
                // The description attribute, when present, replaces the node name as display text;
                // the URL stays the item value.
                if (descriptionAttribute != null)
                    {
                    listItem = new ListItem(descriptionAttribute.Value, new_url);
                    }
                    

                this.languageDropDownList.Items.Add(listItem);
                if (languageNode != null)
                {
                    if (languageNode.Name == node.Name)
                    {
                        // Selects the item just added; replacing languageNode with the config node
                        // lets loginClick read that node's postfix attribute.
                        languageDropDownList.SelectedIndex = languageDropDownList.Items.Count - 1;
                        languageNode = node;
                    }
                }
            }

            // if there is no selected node right now, set it to default
            if (languageNode == null)
            {
                languageDropDownList.SelectedIndex = 0;
                // Falls back to the first configured language when none matched.
                languageNode = languagenodes[0];
            }
        }
       

        ///////////////////////////////////////////////////////////////////////////
        /// loginClick()
        ///
        /// Handles a login try.
        ///////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Handles a login try initiated by a user entering login credentials.
        /// </summary>
        /// <param name="sender">the object triggering this event</param>
        /// <param name="e">the event argument. Irrelevant at this point</param>
        private void loginClick(object sender, EventArgs e)
        {
            HttpResponse response = 
                ((System.Web.UI.WebControls.Button)sender).Page.Response;

            // check if we have a web_application stored in the session already...
            WebApplication webApp = (Session["CompassApplication"]) as WebApplication;
            // One WebApplication per session is reused across login attempts; it is created on
            // first need and stored under "CompassApplication".
            if (webApp == null)
            {
                webApp = new WebApplication();
                Session["CompassApplication"] = webApp;
            }
           
            WebUser webUser = null;

            // build parameters for log in to the database
            string myprogrampath = "-web " + System.Configuration.ConfigurationManager.AppSettings["program.path"];

            // append the language suffix
            if (languageNode != null)
            {
                // A postfix attribute overrides the node name as the LANGPOSTFIX value. E.g.
                // program.path "C:\prg" and node "de" without postfix give "-web C:\prg
                // LANGPOSTFIX=de DBSYNC_INTERVAL=0". Without a language node, only "-web" and the
                // path are passed.
                XmlAttribute postfix = languageNode.Attributes["postfix"];
                if (postfix == null)
                {
                    myprogrampath = myprogrampath + " LANGPOSTFIX=" + languageNode.Name;
                }
                else
                {
                    myprogrampath = myprogrampath + " LANGPOSTFIX=" + postfix.Value;
                }

                myprogrampath = myprogrampath + " DBSYNC_INTERVAL=0";
            }

            // try to log in to database
            // the types of failures are:
            // server connect failed. Are all servers running?
            // license check failed
            try
            {
                // this is a key function
                webUser = webApp.GetUser(controlname.Text, controlpassword.Text, myprogrampath);
            }
            catch (System.Runtime.InteropServices.COMException c)
            {
                // COM error codes are grouped: the first group marks the license validator and the
                // second the server validator, and each ends the handler. Any other code is only
                // logged and falls through with webUser still null, so the credential validator is
                // marked further down.
                switch (c.ErrorCode)
                {
                    // remote licensing failed
                    case unchecked((int)0xD0000006):
                    case -96:
                    case -18:
                    case -15:
                    case -10:
                    case -5:
                    case -4:
                        {
                            licencevalidator.IsValid = false;
                        }
                        return;

                    // remote server communication failed
                    case unchecked((int)0xD0000001):
                    case unchecked((int)0xD0000004):
                    case unchecked((int)0xD0000005):
                        {
                            servervalidator.IsValid = false;
                        }
                        return;

                    // default - cannot determine what is wrong
                    default:
                        {
                            GlobalFunctions.logStaticError("Unhandled Exception (getuser)"+c.Message);
                        }
                        break;
                }    
            }
            catch (Exception ex)
            {
                // anyway, some generical error happened when attempting to log in
                // provide server system information user with a detailed log message
                GlobalFunctions.logStaticError(
                    String.Format("Login of {0} failed due to {1}:\n{2}",
                    controlname.Text, ex.Message, ex.StackTrace));
                // Non-COM failures are shown as server errors after the user name, message and
                // stack trace are logged.
                servervalidator.IsValid = false;

                if (webUser != null)
                {
                    webUser.Dispose();
                }

                return;
            }

            // login failed...
            if (webUser == null)
            {
                // A null user without an exception is treated as wrong credentials.
                loginvalidator.IsValid = false;
                return;
            }
            
            // login succeeded
            try
            {
                string xyOffsetValue = dummyinput.Value;
                // The hidden field carries two integers joined by "_", e.g. "120_45" gives XOffset
                // 120 and YOffset 45. A missing part or a non-number throws and lands in the catch
                // below.
                string[] offsets = xyOffsetValue.Split('_');

                webUser.XOffset = Convert.ToInt32(offsets[0]);
                webUser.YOffset = Convert.ToInt32(offsets[1]);

                // set language information
                CultureInfo culture = null;
                if (languageNode == null)
                {
                    // English is used when there is no language node and whenever the node name is
                    // not a valid culture name.
                    culture = new CultureInfo("en");
                }
                else
                {
                    try
                    {
                        culture = new CultureInfo(languageNode.Name);
                    }
                    catch (Exception ex)
                    {
                        GlobalFunctions.logError(webUser, String.Format("Failed to generate culture {0} due to {1}:\n{2}\nusing default en", languageNode.Name, ex.Message, ex.StackTrace), TraceLevel.Warning);
                        culture = new CultureInfo("en");
                    }
                }

                if (culture.IsNeutralCulture)
                {
                    // Neutral cultures such as "de" are turned into a specific culture, e.g.
                    // "de-DE", because neutral ones cannot format numbers and dates.
                    culture = System.Globalization.CultureInfo.CreateSpecificCulture(culture.Name);
                }
    
                webUser.Culture = culture;  

                // The user is bound to the session only here; earlier failures return without
                // storing it.
                WebUser.setWebUser(Session, webUser);

                // copy the paging information from the cookies to the hidden fields!
                Utils.setPaging(Utils.getPaging(this.Page), this.Page);
            }
            catch (System.Exception ex)
            {
                // provide server system information user with a detailed log message
                GlobalFunctions.logError(webUser,
                    String.Format("Error in reading configuration of WebRootView cause: {0}\nSource: {1}\nTrace: {2}", ex.Message, ex.Source, ex.StackTrace));
                servervalidator.IsValid = false;

                // Logs out silently and drops the authentication before returning to the page with
                // the server error shown.
                Utils.logoutSilent(this);
                Utils.disposeAuthentification();
                return;
            }

            // if password is to be changed...
            string PWD_after_login = "0";
            // Any failure reading CHANGE_PWD is ignored, which keeps "0", so no password change is
            // forced.
            try
            {
                PWD_after_login = webUser.GetEnv("CHANGE_PWD");
            }

            catch (System.Exception)
            {
            }

            if (PWD_after_login == "1")
            {
                // A value of "1" flags the main window to ask for a new password and resets the
                // password state before the redirect.
                webUser.WebUserApplication.MainWindow.PreChangePassword = true;
                webUser.PasswordState = PasswordState.Null;
            }

            // maintain compatibility
            FormsAuthentication.RedirectFromLoginPage(webUser.Name, false);

            // redirect to first normal view page
            Response.Redirect("~/Index.aspx");	
        }

        /// <summary>
        /// Translates the login screen after it's loaded.
        /// </summary>        
        private void pagePreRender(Object sender, EventArgs e)
        {
            // translate the labels
            Utils.translateChildControls(this, languageNode); 
        }
	}
}
