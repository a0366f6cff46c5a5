/*
 * Declares a view element that stands in when no real view applies and behaves inertly: it reports
 * no focus, ignores notifications and updates, reports that no refresh happened, and gives a null
 * StructureId instead of throwing. All three constructors funnel into the private one, which fixes
 * the element name and the page. The public view constructor makes a non-temporary element under a
 * parent. The application constructor makes a temporary one with a null view.
 */
using System;

using Autodesk.Productstream.Compass.Webserver;
using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.Configuration.WebViews;

namespace Autodesk.Productstream.Compass.Webserver.Application
{
    public sealed class FallbackElement : ViewElement
    {
        #region Constructor

        public FallbackElement(WebElement parentElement, WebView view)
            : this(parentElement, view, false)
        {
        }

        /// <summary>
        /// Every instance is named Fallback and served by fallback.aspx, whichever public
        /// constructor built it.
        /// </summary>
        private FallbackElement(WebElement parentElement, WebView view, bool temporary)
            : base("Fallback", parentElement, view, temporary)
        {
            this.PageName = "fallback.aspx";
        }

        /// <summary>
        /// Application-level instance: marked temporary and built with no view.
        /// </summary>
        public FallbackElement(WebUserApplication application)
            : this(application, null, true)
        {
        }
        #endregion

        #region Public properties

        public override string StructureId
        {
            get
            {
                // Any exception from the base getter yields null, so callers must handle a null
                // StructureId.
                try
                {
                    return base.StructureId;
                }
                catch (Exception)
                {
                }
                return null;
            }
        }
        #endregion

        #region Public Methods

        public override IWebSelection get_Focus(IWebViewBase pView)
        {
            // No selection exists here, so the focus is null for any view passed in.
            return null;
        }

        public override void NotifyAction(NotifyOperator Operation, string TableName, int RecID)
        {
        }

        public override void DoUpdate()
        {
        }

        public override bool DoRefresh()
        {
            // False reports that nothing was refreshed.
            return false;
        }
        #endregion
    }
}
