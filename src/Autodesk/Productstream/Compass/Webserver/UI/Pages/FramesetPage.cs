/*
 * Builds a page whose body is an HTML frameset, on top of RenderablePage's head and script
 * handling. Assigning the frameset attaches it to the html control. createPage builds the head
 * first, then runs the start, content and end steps on the frameset, skipping content when
 * _omnitContent is set.
 */
namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
   using System.Web.UI;
   using System.Web.UI.WebControls;

   public abstract class FramesetPage : RenderablePage
   {
      private WebControls.HtmlFrameSet _frameset;
      protected bool _omnitContent;
      protected WebControls.HtmlFrameSet pageFrameset
      {
         get
         {
            return _frameset;
         }
         set
         {
            _frameset = value;

            AddHtmlControl(value);
         }
      }

      protected FramesetPage() : this(false)
      {
      }

      protected override void createDocType(Control control)
      {
         Literal lit = new Literal();

         lit.Text = DocTypes.Frameset;

         control.Controls.Add(lit);
      }

      /// <summary>
      /// When overrideLoadHandler is true no frameset is created, so a subclass must assign
      /// pageFrameset before createPage runs, because createFrameset receives it.
      /// </summary>
      protected FramesetPage(bool overrideLoadHandler)
      {
         if (!overrideLoadHandler)
         {
            pageFrameset = new WebControls.HtmlFrameSet();
         }
      }

      public override void createPage(Control control)
      {
         base.createPage(control);

         createFrameset(pageFrameset);
      }

      protected virtual void createFrameset(Control control)
      {
         createFramesetStart(control);

         if (!_omnitContent)
         {
            createFramesetContent(control);
         }

         createFramesetEnd(control);
      }

      protected virtual void createFramesetStart(Control control)
      {

      }

      protected virtual void createFramesetContent(Control control)
      {

      }

      protected virtual void createFramesetEnd(Control control)
      {

      }

      protected override void HideContent()
      {
         // A stylesheet rule registered for the head hides every element inside the frameset.
         RegisterStyleSheet(@"frameset * {display:none;}");
      }

      protected override void AddInlineScript(string key, string script)
      {
         Literal lit = new Literal();

         script = script.Trim();

         // A blank or whitespace-only script still adds a Literal to the head, but with no text,
         // so nothing is written.
         if (script.Length != 0)
         {
            lit.Text =
               string.Format("\r\n<script type=\"text/javascript\">\r\n<!--\r\n{0}// -->\r\n</script>\r\n",
                             script);
         }

         head.Controls.Add(lit);
      }
   }
}
