/*
 * Source of tree nodes: it maps records to nodes, gets the child selection for a parent record,
 * and keeps a cache of child nodes per parent that callers can read, replace or remove single
 * nodes from.
 */
using System.Web.UI.WebControls;

using Autodesk.Productstream.Compass.Webserver.ComInterop;

namespace Autodesk.Productstream.Compass.Webserver.Application
{
    public interface IStructureable
    {
        Node[] getCachedNodes(Node parentNode);
        IWebSelection getChildSelection(IWebRecord parentRecord);
        ContentElement.ReadFolderSelection GetReadFolderSelection();
        void setCachedNodes(Node parentNode, Node[] nodes);
        WebUser User { get; }
        Node getNode(IWebRecord record);
        void deleteNode(Node parentNode, Node node);
    }
}
