/*
 * Base page that builds its markup in code: a body control holding a single form, with a lazily
 * created ScriptManager as the form's first child. createPage lets the base build the document and
 * then calls createBody. createBody runs three hooks in order: start on the body, content inside
 * the form, and end on the body. Subclasses override only the hooks they need.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.UI.WebControls;

[assembly: TagPrefix("ProductStream.Webforms.UI", "cmp")]
namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
    public abstract class BodyPage : RenderablePage
    {
        #region Fields:
        private ScriptManager _manager;
        private HtmlBody _body;
        private HtmlForm _form;
        #endregion

        #region Properties:
        protected HtmlBody pageBody
        {
            get
            {
                return _body;
            }
            set
            {
                // The body must be assigned before pageForm, because the pageForm setter inserts
                // into pageBody.Controls.
                _body = value;
                AddHtmlControl(value);
            }
        }
        protected HtmlForm pageForm
        {
            get
            {
                return _form;
            }
            set
            {
                // IndexOf gives -1 on the first assignment, while _form is still null, so the form
                // is appended. Later assignments put the new form at the old form's position,
                // keeping sibling order.
                int formIndex = pageBody.Controls.IndexOf(_form);
                _form = value;
                if (formIndex < 0)
                {
                    pageBody.Controls.Add(_form);
                }
                else
                {
                    pageBody.Controls.RemoveAt(formIndex);
                    pageBody.Controls.AddAt(formIndex, _form);
                }
            }
        }
        #endregion

        #region Constructor:
        protected BodyPage()
        {
            pageBody = new HtmlBody();
            pageForm = new HtmlForm();
            // Adding the manager here makes it the form's first child, ahead of any content added
            // by the hooks.
            pageForm.Controls.Add(ScriptManager);            
        }
        #endregion

        #region method:ScriptManager
        protected ScriptManager ScriptManager
        {
            get
            {
                if (_manager == null)
                {
                    _manager = new ScriptManager();
                    // Globalization and localization are enabled so client scripts get
                    // culture-specific formatting and localized resources.
                    _manager.EnableScriptGlobalization = true;
                    _manager.EnableScriptLocalization = true;
                }
                return _manager;
            }
        } 
        #endregion

        #region method:createPage
        public override void createPage(Control control)
        {
            base.createPage(control);
            createBody(pageBody);
        } 
        #endregion

        #region method:createBody
        virtual protected string DocType
        {
            get
            {
                return DocTypes.Transitional;
            }
        }
        protected override void createDocType(Control control)
        {
            Literal literal = new Literal();
            literal.Text = DocType;
            control.Controls.Add(literal);
        } 
        #endregion

        #region method:createBody
        virtual protected void createBody(Control control)
        {
            // Uses pageBody and pageForm directly; the control argument is not read.
            createBodyStart(pageBody);
            createBodyContent(pageForm);
            createBodyEnd(pageBody);
        }
        virtual protected void createBodyStart(Control control)
        {   
        }
        virtual protected void createBodyContent(Control control)
        {
        }
        virtual protected void createBodyEnd(Control control)
        {
        }
        #endregion

        #region overrides
        protected override void HideContent()
        {
            // Hides every element inside the body with a stylesheet rule instead of removing
            // controls.
            RegisterStyleSheet("body * {display:none;}");
        }
        #endregion
    }
}
