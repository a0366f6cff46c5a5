/*
 * Gives modal dialogs a WindowElement base that can stand wherever an IWebViewBase is expected.
 * Every view, folder and configuration lookup answers null, 0 or false, so code walking views from
 * a dialog finds no folder, parent or children. Subclasses override only what a given dialog
 * actually shows.
 */
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.Configuration;

namespace Autodesk.Productstream.Compass.Webserver.Application
{
	/// <summary>
	/// Base for modal dialogs; the view, selection and refresh members are stubs that return empty
	/// values or do nothing, since a dialog shows no folder data.
	/// </summary>
	public abstract class DialogElement : WindowElement, IWebViewBase
    {
        #region constructor
        /// <summary>
        /// Every dialog passes true as the final base argument, and the base receives the title
        /// ahead of the local name.
        /// </summary>
        protected DialogElement(WebElement creatingElement, string localname, WebUserApplication application, string title)
            : base(creatingElement, title, localname, application, true)
        {
        }
        #endregion
        #region overridden IWebViewBase implementations that are not needed for dialog elements

        /// <summary>
        /// Declared virtual rather than override, so a subclass can report its own width; 0 is the
        /// default.
        /// </summary>
        public virtual int MaxTextWidth
        {
            get { return 0; }
        }
        public override IWebFolder Folder
        {
            get { return null; }
        }

        public override int ChildrenCount
        {
            get { return 0; }
        }

        /// <summary>
        /// The setter discards its value, so reading ActiveChild after any assignment still gives
        /// 0.
        /// </summary>
        public override int ActiveChild
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public override int SelectedCount
        {
            get { return 0; }
        }

        public override string LastCreatedChildName
        {
            get { return null; }
        }

        /// <summary>
        /// Explicit interface member: callers holding an IWebViewBase get the element's own Name
        /// through it.
        /// </summary>
        string IWebViewBase.Name
        {
            get
            {
                return this.Name;
            }
        }
        /// <summary>
        /// A walk up the parent chain stops at a dialog, because it reports no parent.
        /// </summary>
        public override IWebViewBase Parent
        {
            get { return null; }
        }

        #endregion
        #region overridden IWebSelection implementations that are not needed for dialog elements

        /// <summary>
        /// The null result comes back for any pView, so callers must handle a missing selection.
        /// </summary>
        public override IWebSelection get_Selected(IWebViewBase pView)
        {
            return null;
        }
        #endregion
        #region overridden IWebRefresh implementations that are not needed for dialog elements

        public override void NotifyChildChanged(IWebViewBase pView) { }

        #endregion
        #region overrides

        public override void ConfigurationChanged()
        {
            //do nothing
        }
        public override void Focus(int RecID)
        {
            //do nothing
        }

        public override void SelectNone()
        {
            //do nothing
        }
        /// <summary>
        /// Dialogs ignore record notifications, so inserts and updates elsewhere never reach them.
        /// </summary>
        public override void NotifyAction(NotifyOperator Operation, string TableName, int RecID)
        {
            //do nothing
        }

        public override void EditField(int RecID, string FieldName)
        {
            // do nothing
        }
        /// <summary>
        /// Null here means no folder view exists beneath a dialog.
        /// </summary>
        public override IWebViewBase GetActiveFolderView()
        {
            return null;
        }

        public override void SelectInvert()
        {
            //do nothing
        }

        public override IWebSelection get_Shown()
        {
            return null;
        }
        public override void DoUpdate()
        {
            //do nothing
        }

        /// <summary>
        /// False tells the caller no refresh took place.
        /// </summary>
        public override bool DoRefresh()
        {
            return false;
        }

        /// <summary>
        /// Agrees with ChildrenCount being 0: any Number, including 0, yields null.
        /// </summary>
        public override IWebViewBase get_Child(int Number)
        {
            return null;
        }

        public override void SelectRemove(int RecID)
        {
            //do nothing
        }

        /// <summary>
        /// Every TypeString, known or not, yields null.
        /// </summary>
        public override WebConfigurationComponent GetConfiguration(string TypeString)
        {
            return null;
        }

        public override void StartDesigner()
        {
            //do nothing
        }

        /// <summary>
        /// Like get_Selected, the result ignores pView and is always null.
        /// </summary>
        public override IWebSelection get_Focus(IWebViewBase pView)
        {
            return null;
        }

        public override void SelectToggle(int RecID)
        {
            //do nothing
        }

        public override void SelectSet(int RecID)
        {
            //do nothing
        }

        public override void SelectAll()
        {
            //do nothing
        }
        #endregion
    }
}
