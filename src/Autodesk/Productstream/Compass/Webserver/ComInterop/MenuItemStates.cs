namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	/// <summary>
	/// Menu item state; -1 marks no state set, the rest run from 0 to 3.
	/// </summary>
	public enum MenuItemStates
	{
		NotSet = -1,
		Disabled = 0,
		Enabled = 1,
		Unchecked = 2,
		Checked = 3
	}
}
