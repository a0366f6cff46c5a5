/*
 * Base for adapters that keep a reference to an existing web-side object together with the
 * application.
 */
using System;

using System.Xml.XPath;

using Compass2000Server;

using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.Configuration;
using Autodesk.Productstream.Compass.Webserver.Configuration.WebViews;


namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
    public abstract class WebWrapper : Wrapper
	{
        private object webReference = null;

		protected WebWrapper(object webObject, WebUserApplication application)
			: base(application)
		{
			// A null object is logged with its stack trace when an application is given, and the
			// NullReferenceException is rethrown, so no wrapper around null is ever built.
			if (null == webObject)
			{
				try
				{
					throw new NullReferenceException("Web object is null. WebWrapper can only be created using an existing web object");
				}
				catch (NullReferenceException e)
				{
					if (null != application)
					{
						GlobalFunctions.logError(application.User,
							"WebServer tried to create WebWrapper using null object:\n{0}",
							new string[] { e.StackTrace });
					}
					throw;
				}
			}

            webReference = webObject;
		}

        protected static bool IsNull(WebWrapper wrapper)
        {
            // Compares using the static WebWrapper type, so a derived class's own == overload is
            // not called; WebSelection2CompassSelection depends on this inside its operator.
            return wrapper == null;
        }
	}
}
