/*
 * Defines a parameterless exception type that derives from ApplicationException and carries no
 * message or data.
 */
using Autodesk.Productstream.Compass.Webserver.ComInterop;

using System;

namespace Autodesk.Productstream.Compass.Webserver.Configuration
{
    public class ConfigurationException : System.ApplicationException
    {
        public ConfigurationException()
        {
        }
    }
}
