/*
 * Builds a page whose body, after the base start, links two stylesheets and, when a WebElement is
 * set, embeds a full-size borderless inline frame loading that element's request location.
 */
using Autodesk.Productstream.Compass.Webserver.UI.WebControls;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
    public class ControlFrame : BodyPage
    {
        public override string BaseFrameScriptFile
        {
            get
            {
                return "controlframe.js";
            }
        }  
	
        /// <summary>
        /// Empty override, so this page adds no doc type at this step.
        /// </summary>
        protected override void createDocType(Control control)
        {

        }

        protected override void createBodyStart(Control control)
        {
            base.createBodyStart(control);

            AddStyleSheet("SmartLinks/3_1_1101_1112/office", "office.css");
            AddStyleSheet("SmartLinks/3_1_1101_1112/toolbar", "toolbar.css"); 

            if (WebElement != null)
            {
                InlineFrame frame = new InlineFrame();
                string name = WebElement.StructureId;
                frame.Name = name;
                frame.ID = name;
                // The frame's Name and ID both come from StructureId.
                frame.Source = getElementRequestLocation(WebElement);
                frame.Width = Unit.Percentage(100);
                frame.Height = Unit.Percentage(100);
                frame.BorderStyle = BorderStyle.None;
                frame.BorderWidth = Unit.Pixel(0);
                // The element is marked as refreshed once its frame has been set up.
                WebElement.RefreshNeeded = false;
                pageForm.Controls.Add(frame);
            }
        }
    }
}
