/*
 * Element with a read-only structure id and a page name that callers may read and replace.
 */
using System;

namespace Autodesk.Productstream.Compass.Webserver.Application
{
    public interface IStructureElement
    {
        string StructureId
        {
            get;
        }

        String PageName
        {
            get;
            set;
        }
    }
}
