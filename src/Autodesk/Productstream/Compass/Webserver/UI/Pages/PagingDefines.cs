/*
 * Defines the string key for the number of items on a page.
 */
namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
    public class PagingDefines
    {       
        public const string itemsOnPage = "itemsOnPage";
    }
}
