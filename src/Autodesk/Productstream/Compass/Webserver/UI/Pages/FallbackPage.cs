/*
 * Shows a localized notice above the normal body content. After base initialisation it adds a
 * FallbackElement when no WebElement has been set, so the page always has one to render.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.ComInterop;

namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
    public class FallbackPage : BodyPage
    {
        const string LABEL_TEXT = "#TxGUI1799";

        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);

            if (WebElement == null)
            {
                WebElement = new FallbackElement(WebUserApplication);
            }
        }

        protected override void createBodyContent(Control control)
        {
            Label text = new Label();
            text.Text = GlobalFunctions.getText(LABEL_TEXT, WebUser, true);
            control.Controls.Add(text);

            base.createBodyContent(control);
        }
    }
}
