/*
 * Base page for content views. At init it takes its view element as a ContentElement, and every
 * later member reads that field. Styles for marked and selected items take their colors from
 * whether the element was the last active view, and the folder selection reader is fetched from
 * the element on demand.
 */
using System;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;

using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.Configuration.WebViews;

namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
    public abstract class ContentPage : BodyPage
    {
        private const double FOCUSED_DARK_SCALE = 0.66;

        protected ContentElement ContentElement;
        private Style markedItemStyle;
        private Style selectedItemStyle;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Direct cast, so a view element of any other type throws InvalidCastException here
            // instead of leaving the field null.
            ContentElement = (ContentElement)ViewElement;
        }

        protected ContentElement.ReadFolderSelection getReadFolderSelection()
        {
            return ContentElement.GetReadFolderSelection();
        }

        public Style MarkedItemStyle
        {
            get
            {
                if (markedItemStyle == null)
                {
                    markedItemStyle = new Style();
                }
                // Colors are set on every read, not only when the style is created, so the one
                // cached Style follows changes to IsLastActiveView: highlight colors while the
                // view is last active, inactive caption colors otherwise.
                markedItemStyle.BackColor = Color.FromKnownColor(
                    ContentElement.IsLastActiveView ? KnownColor.Highlight : KnownColor.InactiveCaption);
                markedItemStyle.ForeColor = Color.FromKnownColor(
                    ContentElement.IsLastActiveView ? KnownColor.HighlightText : KnownColor.InactiveCaptionText);
                return markedItemStyle;
            }
        }

        public Style SelectedItemStyle
        {
            get
            {
                if (selectedItemStyle == null)
                {
                    selectedItemStyle = new Style();
                }
                // Reading MarkedItemStyle refreshes its colors first, and CopyFrom then carries
                // them over, so selected items always show the same current colors as marked ones.
                selectedItemStyle.CopyFrom(MarkedItemStyle);
                return selectedItemStyle;
            }
        }
    }
}
