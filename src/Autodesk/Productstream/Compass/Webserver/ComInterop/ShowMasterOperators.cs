/*
 * Actions on a master display: toggle, switch on, switch off or query state.
 */
namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	public enum ShowMasterOperators
	{
		MasterToggle,
		MasterOn,
		MasterOff,
		MasterGetState
	}
}
