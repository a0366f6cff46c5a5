using System.Collections;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using static Autodesk.Productstream.Compass.Webserver.Application.ContentElement;
namespace Autodesk.Productstream.Compass.Webserver.Application {
	/// <summary>
	///This class is a helper for iterating over the secondary children of the given node
	/// It can be a static/configured list or the current result of a structurefolder child list
	/// While were iterating we cache the results, but never accepting an error node since
	/// the caller may issue an updateRecord, and if any element is in err state we'll lose
	/// all data (since the records are part of the fillresult!!)
	/// </summary> 
	public sealed class NodeEnumerator: INodeEnumerator {
		private Node _parentNode;
		private IStructureable _nodeableElement;
		private IWebSelection _childSelection;
		private int position;
		private Node[] _cachedNodes;
		private Node _current;
		private bool _fillCache = true;

		public NodeEnumerator( IStructureable element, Node parentNode ) {
			_nodeableElement = element;
			_parentNode = parentNode;
			// Check if we do have some cached nodes, if we do just enumerate over
			// the cached nodes false otherwise
			_cachedNodes = _nodeableElement.getCachedNodes( parentNode );
			// With no cached nodes the children come from a selection; a null parent means the
			// export read folder selection.
			if( _fillCache = _cachedNodes == null ) {
				if( parentNode == null ) {
					// read from the export functionality
					_childSelection = _nodeableElement.GetReadFolderSelection();
				}
				else if( parentNode.ChildSelection == null ) {
					// The child selection is stored on the parent so later enumerators of the same
					// parent reuse it.
					_childSelection = parentNode.ChildSelection = _nodeableElement.getChildSelection( _parentNode.Record );
				}
				else {
					_childSelection = parentNode.ChildSelection;
				}
				_cachedNodes = new Node[_childSelection.Count];
			}
			Reset();
		}

		public IEnumerator GetEnumerator() {
			return this;
		}

		public void Reset() {
			_current = null;
			position = -1;
		}

		public Node CurrentNode {
			get {
				return _current;
			}
		}

		public object Current {
			get {
				return CurrentNode;
			}
		}

		public bool MoveNext() {
			position++;
			if( _fillCache ) {
				if( position >= _childSelection.Count ) {
					// The cache is stored only after a complete pass, so a pass abandoned early
					// leaves it unset.
					_nodeableElement.setCachedNodes( _parentNode, _cachedNodes );
					_current = null;
					return false;
				}

				IWebRecord record = _childSelection.GetRecordAt( position );
				if( record == null ) {
					GlobalFunctions.logError( _nodeableElement.User, "Could not get record buffer " + position + " of " + _childSelection.Folder.Name );
					// An unreadable record is logged and skipped by recursing to the next
					// position.
					if( !MoveNext() ) {
						return false;
					}
				}
				else {
					_current = _nodeableElement.getNode( record );
				}
				_cachedNodes[position] = _current;
			}
			else {
				if( position >= _cachedNodes.Length ) {
					_current = null;
					return false;
				}
				_current = _cachedNodes[position];
			}

			// Null slots, from skipped records or in the cache, are skipped by advancing again.
			if( _current == null && !MoveNext() ) {
				return false;
			}

			// Nodes marked deleted are removed from the parent and skipped, so callers never see
			// them.
			if( _current != null && _current.Deleted ) {
				_nodeableElement.deleteNode( _parentNode, _current );
				if( !MoveNext() ) {
					return false;
				}
			}

			return true;
		}

		public void Dispose() {
			// Only a read folder selection is owned here and disposed; child selections belong to
			// the parent node.
			if( _childSelection is ReadFolderSelection ) {
				((ReadFolderSelection)_childSelection).Dispose();
			}
			System.GC.SuppressFinalize( this );
		}
	}
}
