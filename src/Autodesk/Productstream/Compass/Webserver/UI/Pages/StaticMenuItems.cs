namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
	/// <summary>
	/// Defines the static menu items
	/// </summary>
	public class StaticMenuItems
	{
		/// <summary>
		/// Key of the options menu entry; as a const, its value is compiled into callers.
		/// </summary>
		public const string Options = "OPTIONS";
		
		/// <summary>
		/// Default Constructor
		/// </summary>
		public StaticMenuItems()
		{
		}
    }
}
