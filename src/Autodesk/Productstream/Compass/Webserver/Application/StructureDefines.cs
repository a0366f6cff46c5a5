/*
 * Holds a shared string constant for structure definitions: the attribute name "id", exposed as
 * IdAttribute.
 */
using Compass2000Server;
using Autodesk.Productstream.Compass.Webserver.Configuration.WebViews;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.Configuration;

namespace Autodesk.Productstream.Compass.Webserver.Application
{
    public class StructureDefines
    {
        public const string IdAttribute = "id";
    }
}
