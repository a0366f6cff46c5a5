/*
 * Replaces one container file of a record with an uploaded file. OnInit loads the record from
 * recid, derives the target filePath by substituting the container reference for dnr, localizes
 * the texts and reads branding settings. On submit, the upload is validated and any existing
 * target is first copied to a backup. The upload is then written either directly or, for a ZIP
 * with another extension, from the first matching archive entry. A failed write restores the
 * backup and a successful one deletes it; finally the response is replaced by a script that
 * reloads the opener and closes this window.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Autodesk.Productstream.Compass.Webserver;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.UI.WebControls;
using Autodesk.Productstream.Compass.Webserver.UI.Pages;

namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
    public class UploadFile : BodyPage
    {

        /// <summary>
        /// Record id from the recid parameter; -1 until OnInit runs.
        /// </summary>
        protected int recordid = -1;
        /// <summary>
        /// Target path on the server; empty until OnInit substitutes it, and checked again in
        /// submit_Click.
        /// </summary>
        protected String filePath = String.Empty;

        protected System.Web.UI.HtmlControls.HtmlGenericControl FileName;
        protected System.Web.UI.HtmlControls.HtmlGenericControl MyContentType;
        protected System.Web.UI.HtmlControls.HtmlGenericControl ContentLength;
        protected System.Web.UI.WebControls.Button submit;

        protected IWebRecord record;
        protected System.Web.UI.WebControls.Label Label;
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.RequiredFieldValidator fileInputValidator;
        protected System.Web.UI.HtmlControls.HtmlInputFile fileInput;
        protected System.Web.UI.WebControls.PlaceHolder pageStyle;
        protected System.Web.UI.WebControls.CustomValidator fileValidator;
        protected System.Web.UI.WebControls.PlaceHolder cssControl;

        protected System.Web.UI.WebControls.PlaceHolder PlaceHolder1;
        protected System.Web.UI.WebControls.PlaceHolder PlaceHolder2;

        /// <summary>
        /// Branding values filled from appSettings in OnInit.
        /// </summary>
        protected String backgroundcolor;
        protected int tablewidth;
        protected String logofilename;
        protected String additionalimage;

        /////////////////////////////////////////////////////////////////////////////
        /// OnInit() - Load the record, the target file path and the page settings
        /////////////////////////////////////////////////////////////////////////////
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            // The place holder is put into the generated form before base initialization. The
            // multipart encoding is needed, or the browser sends no file content.
            pageForm.Controls.Add(PlaceHolder1);
            pageForm.Enctype = "multipart/form-data";
            base.OnInit(e);

            // imagePath initialization
            imagePath = Utils.getWebImageUrl(String.Empty, this);

            ////////////////////////////////////////////////////
            // get the record
            recordid = Convert.ToInt32(Request.Params["recid"]);
            string stid = WebElement.StructureId;
            // Convert.ToInt32 maps a missing recid, and likewise a missing dnr, to 0.
            record = Folder.GetRecordAtRecId(recordid);
            record.Load(null);
            int containernr = Convert.ToInt32(Request.Params["dnr"]);

            // Builds a substitution expression from the container number, e.g. dnr=2 gives
            // "#(DTY:CONTAINER2)", which the record resolves into that container's file path.
            String container = "#(DTY:CONTAINER" + Convert.ToString(containernr) + ")";
            filePath = record.Substitute(container);

            submit.Text = GlobalFunctions.getText("#TxGUIW168", record, false);
            fileInputValidator.Text = GlobalFunctions.getText("#TxGUIW169", record, false);
            Label.Text = GlobalFunctions.substituteComplete("#TxGUIW160", record, Folder, WebUser);
            Label2.Text = GlobalFunctions.substituteComplete("#TxMNU1828", record, Folder, WebUser);


            String Lbackgroundcolor = System.Configuration.ConfigurationManager.AppSettings["CI.background.color"];
            // A missing or empty setting falls back to a fixed default color.
            if (String.IsNullOrEmpty(Lbackgroundcolor))
            {
                String backgroundcolor_prefix = "#";
                String backgroundcolor_default = "F58220";
                Lbackgroundcolor = String.Concat(backgroundcolor_prefix, backgroundcolor_default);
                backgroundcolor = Convert.ToString(Lbackgroundcolor);
            }
            else
            {
                backgroundcolor = Convert.ToString(Lbackgroundcolor);
            }

            // table-width
            String Ltablewidth = System.Configuration.ConfigurationManager.AppSettings["CI.table.width"];
            // Width defaults to 200 and is capped at 300, e.g. 450 gives 300 and 250 gives 250. A
            // non-numeric setting makes Convert.ToInt32 throw a FormatException.
            if (String.IsNullOrEmpty(Ltablewidth))
            {
                tablewidth = 200;
            }
            else
            {
                int Ttablewidth = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["CI.table.width"]);
                if (Ttablewidth > 300)
                {
                    tablewidth = 300;
                }
                else
                {
                    tablewidth = Convert.ToInt32(Ltablewidth);
                }
            }

            // logo-filename
            String Llogofilename = System.Configuration.ConfigurationManager.AppSettings["CI.logo.filename"];
            if (String.IsNullOrEmpty(Llogofilename))
            {
                logofilename = null;
            }
            else
            {
                String full_logopath;

                full_logopath = Server.MapPath(imagePath + Llogofilename);
                // The image tag is built only when the mapped file exists; otherwise the miss is
                // logged and logofilename keeps its default null.
                if (System.IO.File.Exists(full_logopath))
                {
                    logofilename = Convert.ToString("<img src='" + imagePath + Llogofilename + "' border=0>");
                }
                else
                {
                    GlobalFunctions.logStaticError(" Image (CI.logo.filename) was not found in directory (imagePath/logo)");
                }
            }

            // additionalimg-filename
            String Ladditionalimage = System.Configuration.ConfigurationManager.AppSettings["CI.additionalimage.filename"];
            if (String.IsNullOrEmpty(Ladditionalimage))
            {
                additionalimage = null;
            }
            else
            {
                String full_addimage;

                full_addimage = Server.MapPath(imagePath + Ladditionalimage);
                // Same rule as for the logo: the tag is built only when the file exists under the
                // image path.
                if (System.IO.File.Exists(full_addimage))
                {
                    additionalimage = Convert.ToString("<img src='" + imagePath + Ladditionalimage + "' border=0>");
                }
                else
                {
                    GlobalFunctions.logStaticError("Image (CI.additionalimage.filename) was not found in directory (imagePath/addimg)");
                }
            }
        }

        #region Web-Designer-Generated-InitializeComponent
        private void InitializeComponent()
        {
            submit.Click += new System.EventHandler(submit_Click);
        }
        #endregion

        /////////////////////////////////////////////////////////////////////////////
        /// backupFile() - Backup the upload file if already existing 
        /////////////////////////////////////////////////////////////////////////////
        protected String backupFile(String fileName, System.Web.SessionState.HttpSessionState session)
        {
            // A null session gives an empty prefix, so the backup name then starts with the
            // separator.
            string sessionID = String.Empty;
            if (session != null)
            {
                sessionID = session.SessionID;
            }

            String backupFileName = string.Empty;
            // Returns empty when there is nothing to back up or the copy fails; backup() treats
            // empty as a failure only when the file existed.
            if (File.Exists(fileName))
            {
                // The copy goes to the process's current directory, named from the session id and
                // the tick count, e.g. "abc___<ticks>", which keeps names of different sessions
                // apart.
                backupFileName = Path.Combine(Directory.GetCurrentDirectory(), sessionID + "___" + DateTime.Now.Ticks);
                try
                {
                    File.Copy(fileName, backupFileName, true);
                }
                catch (System.Exception e)
                {
                    GlobalFunctions.logError(WebUser, "UploadFile.backupFile(): Copy file failed because of exception " + e.Message + ":\n" + e.StackTrace, TraceLevel.Warning);
                    backupFileName = string.Empty;
                }
            }
            return backupFileName;
        }

        /////////////////////////////////////////////////////////////////////////////
        /// recoverFile() - recover a file from its backup
        /////////////////////////////////////////////////////////////////////////////
        protected bool recoverFile(String backupFileName, String fileName)
        {
            // A missing backup counts as success; false is returned only when copying back fails.
            if (File.Exists(backupFileName))
            {
                try
                {
                    File.Copy(backupFileName, fileName, true);
                }
                catch (System.Exception e)
                {
                    GlobalFunctions.logError(WebUser, String.Format("UploadFile.recoverFile({0},{1}): Copy file failed due to exception {2}:\n{3}",
                        backupFileName, fileName == null ? string.Empty : fileName, e.Message, e.StackTrace), TraceLevel.Warning);
                    return false;
                }
                try
                {
                    // A failed delete is only logged; the target is already restored, so true is
                    // still returned.
                    File.Delete(backupFileName);
                }
                catch (System.Exception e)
                {
                    GlobalFunctions.logError(WebUser, String.Format("UploadFile.recoverFile({0},{1}): Failed to delete backup file due to exception {2}:\n{3}",
                        backupFileName, fileName == null ? string.Empty : fileName, e.Message, e.StackTrace), TraceLevel.Warning);
                }
            }
            return true;
        }

        /////////////////////////////////////////////////////////////////////////////
        /// removeFile() - Remove a file
        ///   This should be done instead of calling "File.Delete()" directly!
        ///   Usage of this function makes it easier to replace by a different backup mechanism
        ///    without changing URL_UploadFile.
        /////////////////////////////////////////////////////////////////////////////
        protected bool removeFile(String fileName)
        {
            try
            {
                // Any exception is logged and turned into false; the callers here ignore the
                // result.
                File.Delete(fileName);
            }
            catch (System.Exception e)
            {
                GlobalFunctions.logError(WebUser, String.Format("UploadFile.removeFile({0}): Failed to delete file due to exception {1}:\n{2}",
                    fileName == null ? string.Empty : fileName, e.Message, e.StackTrace), TraceLevel.Warning);
                return false;
            }
            return true;
        }

        /////////////////////////////////////////////////////////////////////////////
        /// backup() - Perform a file backup if the file to replace exists or create 
        ///   the dirs for a new file.
        /////////////////////////////////////////////////////////////////////////////
        protected String backup(bool fileExists, System.Web.SessionState.HttpSessionState session)
        {
            String backupFileName = string.Empty;
            // For an existing target, the backup must succeed before writing. For a new file, the
            // missing directories of filePath are created instead and an empty backup name is
            // returned.
            if (fileExists)
            {
                backupFileName = backupFile(filePath, session);
                if (backupFileName == null || backupFileName.Length == 0)
                {
                    RedirectToErrorPage(GlobalFunctions.getText("#TxGUIW201", record, false));
                }
            }
            else
            {
                try
                {
                    String directory = Path.GetDirectoryName(filePath);
                    Directory.CreateDirectory(directory);
                }
                catch (System.Exception e)
                {
                    GlobalFunctions.logError(WebUser,
                        String.Format("UploadFile.submit_Click: Missing directories in {0} could not be created due to {1}:\n{2}",
                        filePath, e.Message, e.StackTrace), TraceLevel.Warning);
                    RedirectToErrorPage(GlobalFunctions.getText("#TxGUIW201", record, false));
                }
            }
            return backupFileName;
        }

        /////////////////////////////////////////////////////////////////////////////
        /// recover() - Perform a file recovery after the copy command has failed.
        /////////////////////////////////////////////////////////////////////////////
        protected void recover(bool fileExists, String backupFile, String arg1, String arg2, String arg3)
        {
            // For a replaced file, the backup is copied back and a failed restore is logged
            // separately; for a new file, only the failure is logged. Both paths end with the
            // error page.
            if (fileExists)
            {
                GlobalFunctions.logError(WebUser,
                    String.Format("UploadFile.submit_Click: Replacing file {0} failed due to {1} :\n{2}", arg1, arg2, arg3), TraceLevel.Warning);
                if (!recoverFile(backupFile, filePath))
                {
                    GlobalFunctions.logError(WebUser, String.Format("UploadFile.submit_Click: Failed to recover file {0}. " +
                                                                    "Consistency check might be necessary.", arg1), TraceLevel.Warning);
                }
            }
            else
            {
                GlobalFunctions.logError(WebUser,
                    String.Format("UploadFile.submit_Click: Saving file {0} failed due to {1}:\n{2}", arg1, arg2, arg3), TraceLevel.Warning);
            }
            RedirectToErrorPage(GlobalFunctions.getText("#TxGUIW201", record, false));
        }

        /////////////////////////////////////////////////////////////////////////////
        /// submit_Click() - Process the submit button click event
        ///    After submission our page will close and call the URL_AddContainerDialog, 
        ///    which will then process the upload and save the uploaded file at the server.
        /////////////////////////////////////////////////////////////////////////////
        private void submit_Click(object sender, System.EventArgs e)
        {
            // Check to see that 'filePath' is valid
            ////////////////////////////////////////
            if (filePath == null || filePath.Length == 0)
            {
                // An empty target path means OnInit could not resolve the container reference.
                GlobalFunctions.logError(WebUser, "UploadFile.submit_Click: FilePath couldn't be generated! Upload failed", TraceLevel.Warning);
                RedirectToErrorPage(GlobalFunctions.getText("#TxGUIW201", record, false));
            }

            // Get the File name from input control
            ///////////////////////////////////////
            System.Web.HttpPostedFile httpPostedFile = fileInput.PostedFile;
            string fileName = string.Empty;
            // A missing file, an empty upload and a name without a file part all set the same
            // message on fileValidator and return, so the closing script is not sent.
            if (httpPostedFile == null)
            {
                fileValidator.ErrorMessage = GlobalFunctions.getText("#TxGUIW169", record, false);
                fileValidator.IsValid = false;
                return;
            }
            //reject empty uploads
            if (httpPostedFile.ContentLength == 0)
            {
                fileValidator.ErrorMessage = GlobalFunctions.getText("#TxGUIW169", record, false);
                fileValidator.IsValid = false;
                return;
            }
            // GetFileName drops any client directory part, e.g. "C:\work\part.dwg" gives
            // "part.dwg".
            fileName = Path.GetFileName(httpPostedFile.FileName);
            if (fileName == null || fileName == String.Empty)
            {
                fileValidator.ErrorMessage = GlobalFunctions.getText("#TxGUIW169", record, false);
                fileValidator.IsValid = false;
                return;
            }

            // Check file extensions of uploadfile and server file
            //////////////////////////////////////////////////////
            String fileExtension = Path.GetExtension(fileName).ToUpper();
            // Extensions are compared upper-cased, so "part.dwg" matches a server file "X.DWG"; a
            // target without an extension only matches uploads without one.
            String serverfileExtension = Path.GetExtension(filePath).ToUpper();
            if (fileExtension == serverfileExtension)   // extension ok
            {
                String backupFile = string.Empty;
                // Existence is read before the backup so recover knows whether to restore the file
                // or only log the failure.
                bool fileExists = File.Exists(filePath);
                backupFile = backup(fileExists, ((System.Web.UI.WebControls.Button)sender).Page.Session);

                // copy the file to server
                try
                {
                    // SaveAs overwrites the target in place; the backup is removed only after the
                    // save succeeds.
                    httpPostedFile.SaveAs(this.filePath);
                    // The file is replaced, so its backup is no longer needed.
                    if (backupFile.Length != 0)
                        removeFile(backupFile);
                }
                catch (System.Exception exception)
                {
                    recover(fileExists, backupFile, this.filePath, exception.Message, exception.StackTrace);
                }
            }
            else																								// extension differs
            {
                // only a ZIP archive is accepted with a different extension
                if ((httpPostedFile.ContentType != "application/x-zip-compressed")
                     || (fileExtension != ".ZIP"))
                {
                    // A mismatched extension needs both the ZIP content type and the .ZIP
                    // extension; otherwise the type-mismatch message is shown.
                    fileValidator.ErrorMessage = GlobalFunctions.getText("#TxGUIW200", record, false);
                    fileValidator.IsValid = false;
                    return;
                }
                // the archive's first file with the server file's extension replaces the file
                using (System.IO.Compression.ZipArchive archive = new System.IO.Compression.ZipArchive(httpPostedFile.InputStream))
                {
                    System.IO.Compression.ZipArchiveEntry entry = null;
                    // The entry == null test keeps the first match, e.g. for a ".IPT" target with
                    // entries a.txt, b.ipt and c.ipt, b.ipt is used.
                    foreach (System.IO.Compression.ZipArchiveEntry candidate in archive.Entries)
                        if (entry == null && Path.GetExtension(candidate.Name).ToUpper() == serverfileExtension)
                            entry = candidate;
                    // An archive without a matching entry is rejected with the type-mismatch
                    // message before any backup is made.
                    if (entry == null)
                    {
                        fileValidator.ErrorMessage = GlobalFunctions.getText("#TxGUIW200", record, false);
                        fileValidator.IsValid = false;
                        return;
                    }
                    bool fileExists = File.Exists(filePath);
                    String backupFile = backup(fileExists, ((System.Web.UI.WebControls.Button)sender).Page.Session);
                    try
                    {
                        // File.Create truncates an existing target, which is why the backup has to
                        // come first.
                        using (Stream source = entry.Open())
                        using (FileStream target = File.Create(this.filePath))
                            Utils.copyStream(source, target);
                        if (backupFile.Length != 0)
                            removeFile(backupFile);
                    }
                    catch (System.Exception exception)
                    {
                        recover(fileExists, backupFile, this.filePath, exception.Message, exception.StackTrace);
                    }
                }
            }

            // Close the dialog
            //////////////////////
            HttpResponse response = ((System.Web.UI.WebControls.Button)sender).Page.Response;
            // Discards whatever the page rendered and sends only a script that reloads the opener
            // page and closes this popup.
            response.ClearContent();
            response.Write("<html><head/><body onLoad=\"opener.location.href=opener.location.href;self.close();\"/></html>");
        }
    }
}
