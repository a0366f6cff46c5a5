/*
 * Application-level entry point for the current user, configuration, folders by name, image lists,
 * text substitution and tracing; the image-list getters return an int and hand the list back
 * through pList.
 */
using Compass2000Server;

namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	public interface IWebInternalApplication
	{
		WebUser CompassUser {get;}
		IInternalConfiguration Configuration {get;}
		int EmergencyView {get;}

		IWebFolder get_Folder(string Name);
		int get_ImageListLarge(string Name, out int pList);
		int get_ImageListSmall(string Name, out int pList);
		WebConfigurationComponent GetConfiguration(string TypeString);
		WebUser GetUser();
		string Substitute(string InputString);
		void Trace(int Category, string Name, string Msg);
	}
}
