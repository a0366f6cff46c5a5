/*
 * Walks Node items both as an enumerator and as an enumerable, gives the current one already typed
 * as Node, and must be disposed.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Autodesk.Productstream.Compass.Webserver.Application
{
    public interface INodeEnumerator : IDisposable, IEnumerator, IEnumerable
    {
        Node CurrentNode
        {
            get;
        }
    }
}
