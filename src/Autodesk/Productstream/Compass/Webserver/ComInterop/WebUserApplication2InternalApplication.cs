/*
 * Adapts a WebUserApplication to the IInternalApplication interface by forwarding calls to the
 * wrapped application that the base class holds. Most members pass arguments and results straight
 * through, while GetConfiguration unwraps the returned web component and get_Folder converts the
 * looked-up folder with the application's Types.GetComFolder.
 */
using Autodesk.Productstream.Compass.Webserver.Application;
using Compass2000Server;

namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
    /// <summary>
    /// Summary description for WebUserApplication2InternalApplication.
    /// </summary>
    [System.Security.SuppressUnmanagedCodeSecurity()]
	public sealed class WebUserApplication2InternalApplication : WebWrapper, IInternalApplication
	{
        #region IInternalApplication Members

        public int EmergencyView
        {
            get { return _application.EmergencyView; }
        }

        public CompassUser CompassUser
        {
            get { return _application.User.User; }
        }

        public IInternalConfiguration Configuration
        {
            get { return _application.Configuration; }
        }

        #endregion

        /// <summary>
        /// The same application object fills both base-constructor arguments.
        /// </summary>
        public WebUserApplication2InternalApplication(WebUserApplication application)
            : base(application, application)
        {
		}

		public IUser GetUser()
		{
			return null;
		}

		public int get_ImageListSmall(string Name, out int pList)
		{
			// The name is passed through and the application sets pList; its int result is
			// returned unchanged.
			return _application.get_ImageListSmall(Name, out pList);
		}

		public int get_ImageListLarge(string Name, out int pList)
		{
			return _application.get_ImageListLarge(Name, out pList);
		}

		public int get_ImageList48(string Name, out int pList)
		{
            pList = 0;
			return 0;
		}

		public void Trace(int Category, string Name, string Msg)
		{
			_application.Trace(Category, Name, Msg);
		}

		public IConfigurationComponent GetConfiguration(string TypeString)
		{
            WebConfigurationComponent webConfigurationComponent = _application.GetConfiguration(TypeString);
			// A missing configuration yields null instead of reading Component from a null
			// reference.
			if (webConfigurationComponent != null)
				return webConfigurationComponent.Component;
			return null;
		}

		public string Substitute(string InputString)
		{
			return _application.Substitute(InputString);
		}

		public IFolder get_Folder(string Name)
		{
			// The folder is found by name on the application first, then converted for COM
			// callers.
			return _application.Types.GetComFolder(_application.get_Folder(Name));
		}
    }
}
