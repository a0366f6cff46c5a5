/*
 * Shows an edit window as a "layer" popup and renders the record's fields as an HTML form in place
 * of frames. create titles the window by substituting the view's "Title" against the record
 * buffer. On a post carrying "save", each input's value is written into the record, Update saves
 * it, and the inputs are then refilled from the record. Closing first publishes the changed
 * symbol, then runs the view's close function on the folder and returns from a modal wait before
 * the base close runs.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.Configuration.WebViews;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.UI.WebControls;

namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
    public class EditWindowPage : ControlWindowPage
    {
        /// <summary>
        /// Set in OnInit after base initialization and null before that point.
        /// </summary>
        private EditWindowElement EditWindowElement;

        private static string _popupStyle = "layer";
        
        public static void create(ref RenderablePage currentPage, string title, WebView View, IWebRecord Buffer, bool isModal)
        {
            EditWindowElement elementWindow = new EditWindowElement(currentPage.WebElement, Buffer.Substitute(GlobalFunctions.TryGetString(View, "Title")), currentPage.WebUser.WebUserApplication, isModal, View, Buffer);
            if (isModal)
            {
                currentPage.ModalWindowOpen(elementWindow, ref currentPage, _popupStyle);
            }
            else
            {
                currentPage.WindowOpen(elementWindow, _popupStyle);
            }
        }

        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
            // Throws InvalidCastException if the page's element is not an EditWindowElement.
            this.EditWindowElement = (EditWindowElement)this.WebElement;
        }
        protected override void createHeadContent(Control control)
        {
            this.RegisterJavaScriptFile("editwindow_scripts", "editwindow.js");
            AddStyleSheet("dialog.css");
            base.createHeadContent(control);
        }

        public override IWebFolder Folder
        {
            get { return this.EditWindowElement.Folder; }
        }
        /// <summary>
        /// The changed symbol is refreshed first so that the close function sees the current
        /// "..RecordChanged" value. base.closeWindow then calls the closeBrowserWindow override, so
        /// a modal window both returns and closes its layer.
        /// </summary>
        protected override void closeWindow(object sender, EventArgs e)
        {
            this.EditWindowElement.UpdateRecordChangedSymbol();
            if (this.Folder != null)
            {
                this.EditWindowElement.CallFunction(this.Folder, this.EditWindowElement.CloseFunctionName, string.Empty, string.Empty);
            }
            if (this.EditWindowElement.IsModal)
            {            
                this.ReturnFromModalWindow(null, _popupStyle);
            }
            base.closeWindow(sender, e);
        }
        /// <summary>
        /// Always closes the layer, whether or not the window is modal, because closeWindow already
        /// returned from the modal wait.
        /// </summary>
        protected override void closeBrowserWindow()
        {
            this.WindowClose(_popupStyle);
        }

        /// <summary>
        /// The record's fields of the edit view as a form in place of the frames: a text box, a
        /// date input or, for list fields, an editable list filled from the text list that
        /// EditFormat names. Save writes the posted values into the record and saves it; Close
        /// posts closeWindow.
        /// </summary>
        protected override void createFramesetContent(Control control)
        {
            // Also switches off _sendDataOnClose, so Render does not add sendPost() for this form.
            ClearUnloadJavascriptFunctionCalls();
            this.pageFrameset.Visible = false;
            HtmlBody body = new HtmlBody();
            HtmlForm form = new HtmlForm();
            Table table = new Table();
            AddHtmlControl(body);
            body.Controls.Add(form);
            form.Controls.Add(table);
            EditWindowElement record = this.EditWindowElement;
            System.Collections.Generic.IList<Configuration.WebViews.ListView.Field> fields = new Configuration.WebViews.ListView(record.RootViewElement.View, WebUser).Fields;
            WebControl[] inputs = new WebControl[fields.Count];
            for (int i = 0; i < fields.Count; i++)
            {
                Compass2000Server.FieldTypeEnum type = record.GetFieldType(record.GetFieldNo(fields[i].FieldValue));
                // The list check comes first, so a date field with a List or Alpha edit property
                // still gets the editable list.
                bool isList = fields[i].EditProperty == EditProperties.EdtProp_List || fields[i].EditProperty == EditProperties.EdtProp_Alpha;
                inputs[i] = isList ? (WebControl)new EditableDropDownList() : type == Compass2000Server.FieldTypeEnum.adDBDate || type == Compass2000Server.FieldTypeEnum.adDate
                    || type == Compass2000Server.FieldTypeEnum.adDBTimeStamp ? new CalendarInput(WebUser.Culture) : new TextBox();
                // The leading '#' is stripped, and the result serves as the field name for
                // UpdateField and GetValue below; for example "#Name" becomes "Name".
                inputs[i].ID = fields[i].FieldValue.TrimStart('#');
                TableRow row = new TableRow();
                row.Cells.Add(new TableCell());
                row.Cells.Add(new TableCell());
                row.Cells[0].Text = fields[i].Caption;
                row.Cells[1].Controls.Add(inputs[i]);
                table.Rows.Add(row);
            }
            // The Save button posts the field "save".
            if (Request.Form["save"] != null)
            {
                foreach (WebControl input in inputs)
                {
                    // For an editable list, the posted text is under the UniqueID of its first
                    // child control.
                    string value = Request.Form[(input is EditableDropDownList ? input.Controls[0] : input).UniqueID];
                    // Empty input becomes null, calendar input is parsed into a DateTime in the
                    // user's culture, and any other input stays a string.
                    record.UpdateField(record, input.ID, string.IsNullOrEmpty(value) ? null : input is CalendarInput ? (object)Utils.convertToDateTime(value, WebUser.Culture) : value);
                }
                // Update marks the record as saved and resets the changed symbol to "0".
                record.Update();
            }
            // Runs after any save, so the inputs show what the record now holds rather than the
            // raw posted text.
            for (int i = 0; i < fields.Count; i++)
            {
                object value = record.GetValue(inputs[i].ID);
                string text = value is DateTime ? Utils.convertToString((DateTime)value, WebUser.Culture) : Convert.ToString(value);
                if (inputs[i] is EditableDropDownList)
                    GlobalFunctions.fillEditableListControl(((EditableDropDownList)inputs[i]).List, record, fields[i].EditFormat, text);
                else
                    ((TextBox)inputs[i]).Text = text;
            }
            // Close posts the field "closeWindow", which drives closeWindow.
            form.Controls.Add(new LiteralControl("<button type=\"submit\" name=\"save\" value=\"1\">Save</button> <button type=\"submit\" name=\"closeWindow\" value=\"true\">Close</button>"));
        }
        #region sendDataOnClose Stuff
        /// <summary>
        /// Controls whether Render registers sendPost() as an unload call;
        /// ClearUnloadJavascriptFunctionCalls turns it off.
        /// </summary>
        private bool _sendDataOnClose = true;
        
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            if (_sendDataOnClose)
            {
                // Added at render time, so anything that clears unload calls before Render
                // prevents it.
                AddUnloadJavascript("sendPost()");
            }
            base.Render(writer);
            
        }

        protected override void ClearUnloadJavascriptFunctionCalls()
        {
            _sendDataOnClose = false;
            base.ClearUnloadJavascriptFunctionCalls();
        }
        #endregion

    }
}
