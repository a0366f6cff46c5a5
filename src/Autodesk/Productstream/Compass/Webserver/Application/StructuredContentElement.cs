using System;
using System.Collections;
using System.Collections.Generic;

using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.Configuration.WebViews;
using Autodesk.Productstream.Compass;

namespace Autodesk.Productstream.Compass.Webserver.Application
{
	/// <summary>
	/// StructuredContentElement prepares the infrastructure for Elements depending on Nodes
	/// e.g. Connections, Folders or comparision between revisions
	/// </summary>
	public abstract class StructuredContentElement:ContentElement, IStructureable
	{
        /// <summary>
        /// Nodes keyed by record id; child node arrays keyed by parent record id, with -1 for the
        /// root level.
        /// </summary>
        private Dictionary<int, Node> cachedNodes = new Dictionary<int, Node>();
        private Dictionary<int, Node[]> cachedChildNodes = new Dictionary<int, Node[]>();
		private Autodesk.Productstream.Compass.Webserver.Configuration.WebViews.IStructureableView _structuredView;
		
		public abstract IWebFolder ChildFolder
		{
			get;
		}

		protected StructuredContentElement(string name, WebElement parentElement, Autodesk.Productstream.Compass.Webserver.Configuration.WebViews.ContentView view)
			:base(name, parentElement, view)
		{
            _structuredView = view as Autodesk.Productstream.Compass.Webserver.Configuration.WebViews.IStructureableView;
            if (_structuredView == null)
			{
				throw new ArgumentException(this.GetType().Name + " needs IStructureableView to be created");
			}
		}
		#region RecordAccess
		/// <summary>
		/// gets the record from just the recordid, looked up in the root folder
		/// or in the child folder
		/// </summary>
		/// <param name="id">the recordid</param>
		/// <returns>the associated IWebRecord</returns>
		public override Autodesk.Productstream.Compass.Webserver.ComInterop.IWebRecord GetRecordFromId(int id)
		{
			IWebRecord record = null;
			
			// Ids found among root nodes come from the main folder, all others from ChildFolder.
			if(IsRecordAtRootLevel(id))
			{
				record = base.GetRecordFromId(id);
			}
			else
			{
				record = ChildFolder.GetRecordAtRecId(id);
			}
			return record;
		}
		#endregion
		protected bool IsSelectionOnRootLevel
		{
			get {return IsRecordAtRootLevel(ActiveRecord);}
		}
		private bool IsRecordAtRootLevel(IWebRecord record)
		{
			if(record == null) return true;
			return IsRecordAtRootLevel(record.RecID);
		}
		private bool IsRecordAtRootLevel(int recordId)
		{
			// Negative ids and a null record count as root level.
			if(recordId < 0) return true;
			// Scans every root node, so the cost grows with the root selection size.
			INodeEnumerator enumerator = getNodeEnumerator(null);
			foreach(Node node in enumerator)
			{
				if(node.Record.RecID == recordId) return true;
			}
			return false;
		}
		#region cachedNodes
		#region getCachedNodes
		/// <summary>
		/// returns a array of nodes correlated to the selection of the given parentnode
		/// The result is cached if calculated once
		/// </summary>
		/// <param name="parentNode">node which option should be returned</param>
		/// <returns>array of child nodes connected to the given parent node</returns>
        public Node[] getCachedNodes(Node parentNode)
        {
            int key = -1;
            // The root level uses key -1, so a record with id -1 would share its slot.
            if (parentNode != null) key = parentNode.Record.RecID;
            if (cachedChildNodes.ContainsKey(key))
            {
                return cachedChildNodes[key];
            }
            return null;
        }
		#endregion
		#region getChildSelection
		/// <summary>
		/// the function can be overwritten to supply different selections then just the one depending
		/// on ChildFolder and ChildsDBWhere and childsDBOrder
		/// </summary>
		/// <param name="parentRecordBuffer">The record the underlying selection should be fetched for</param>
		/// <returns>The associated IWebSelection</returns>
        public virtual IWebSelection getChildSelection(IWebRecord parentRecordBuffer)
		{
			//get new empty selection
			IWebSelection selection = ChildFolder.CreateSelection();
			//however in all current derivations the child selection is just a selection on a different folder
			string substitutedWhere = parentRecordBuffer.Substitute(_structuredView.ChildDBWhere);
			// The where clause is applied before sorting; a sort or update failure is logged and
			// the selection is returned without results.
			selection.And(substitutedWhere);
			//not to forget the sorting of the underlying selection
			string substitutedOrder = parentRecordBuffer.Substitute(_structuredView.ChildDBOrder);
			try
			{
				setCriteria(selection, substitutedOrder);
				selection.DoUpdate();
			}
			catch(Exception e)
			{
				GlobalFunctions.logError(User,"Unhandled Exception", e);
			}
			return selection;
		}
		#endregion
		#region setCachedNodes
		/// <summary>
		/// used to set the node array connected to the given parent node
		/// </summary>
		/// <param name="parentNode">option owner</param>
		/// <param name="nodes">option content</param>
		public void setCachedNodes(Node parentNode, Node[] nodes)
		{
			int key = -1;
            if (parentNode != null) 
                key = parentNode.Record.RecID;
            cachedChildNodes[key] = nodes;
		}
		#endregion
		#region getNode
		public Node getNode(IWebRecord record)
		{
			// Creates and caches a node on first lookup, so one record always maps to one Node.
			Node node = getNode(record.RecID);
			if (node == null)
			{
				node = new Node(this._structuredView, record);
				setNode(record.RecID, node);
			}
			return node;
		}
		public Node getNode(int recordId)
		{
			if (cachedNodes.ContainsKey(recordId))
			{
				return cachedNodes[recordId];
			}
			return null;
		}
		#endregion
		#region setNode
		public void setNode(int recordId, Node node)
		{
			cachedNodes[recordId] = node;
		}
		#endregion
		#region deleteNode
		public void deleteNode(Node parentNode, Node deleteNode)
		{
			if (cachedChildNodes == null) return;
			//do a lookup with the given RECID
            lock (cachedChildNodes)
            {
                // Entries are nulled rather than removed so positions stay aligned with the
                // selection.
                Node[] nodes = getCachedNodes(parentNode);
                for (int i = 0; i < nodes.Length; i++)
                {
                    if (nodes[i] == deleteNode)
                    {
                        nodes[i] = null;
                    }
                }                
            }
		}
		#endregion
		#endregion
		#region public methods
		public INodeEnumerator getNodeEnumerator(Node parentNode)
		{
			return new NodeEnumerator(this, parentNode);
		}
		protected override void doInsert(int recordId)
		{
			insertUnderlying(null, recordId);
		}
        /// <summary>
        /// updates all cached information on operation in the database
        /// </summary>
        /// <param name="recordId">the record which has been updated in any fashion</param>
		protected override void doUpdate(int recordId)
		{
			IWebRecord record = null;
			try 
			{
                // A null from the main folder falls back to ChildFolder; a COM exception means the
                // record is gone.
                if (Folder == null || (record = Folder.GetRecordAtRecId(recordId)) == null)
                {
                    if (ChildFolder != null)
                    {
                        record = ChildFolder.GetRecordAtRecId(recordId);
                    }
                }
			}
			catch(System.Runtime.InteropServices.COMException)
			{
				doDelete(recordId);
				return;
			}
			Node node = getNode(recordId);
			if (node == null)
			{
				// A record without a cached node is treated as new.
				doInsert(recordId);
				return;
			}
			// Neither folder has the record any more, so it counts as deleted.
			if (record == null)
			{
				doDelete(recordId);
				return;
			}
			node.Record = record;
			node.UpdateNeeded = true;
            updateUnderyling(node);
		}
		protected override void doDelete(int recordId)
		{
			//Node of the present/active record or child record (e.g. revision)
			Node node = getNode(recordId);
			if(node != null)
			{
				// Marking the node deleted makes any reference still held elsewhere throw.
				node.Deleted = true;
			}
			cachedNodes.Remove(recordId);
			cachedChildNodes.Remove(recordId);
			base.doDelete(recordId);
		}
		#endregion public methods
		#region protected methods
		/// <summary>
		/// used to ensure sorting with CompassEngineSemantics on a folderstructure although selection does not supply it
		/// </summary>
		/// <param name="selection">The selection being sorted</param>
		/// <param name="dbOrder">The order string notated as sql-order</param>
		protected void setCriteria(IWebSelection selection, string dbOrder)
		{
			// Criteria are separated by '|', each as "field direction"; for "Name|Date DESC" Name
			// sorts ASC and Date DESC.
			string[] sortCriteria = dbOrder.Split('|');
			string[] sortElements = null;

			foreach(string sortCriterion in sortCriteria) 
			{
				sortElements = sortCriterion.Split(new char[]{' '});
				string order = String.Empty;
				string direction = "ASC";
				if (sortElements != null && sortElements.Length > 0)
				{
					order = sortElements[0];
					if (sortElements.Length > 1 && sortElements[1] != null && sortElements[1].Length > 0)
					{
						direction = sortElements[1];
					}
				}
				selection.SetSortFields(order, direction);
			}
		}
		/// <summary>
		/// in some cases the order of elements of a structured selection has been
		/// identified the be false. This function can be used for correction if
		/// extensively used because of the object oriented nature of the function
		/// the owning object needs to supply its own resortable selection.
		/// The total count of elements sorted must not increase
		/// </summary>
		/// <param name="view">the view supplying correct information about element text.</param>
		/// <param name="selection">the selection to be corrected</param>
        protected void Sort(IStructureableView view, IWebSelection selection)
		{
			if(selection == null || selection.Count < 2) return;

			SortedList newOrder = new SortedList();
			for (int i=0; i<selection.Count; i++)
			{
				IWebRecord wr = selection.GetRecordAt(i);
                // Equal texts get the index appended so SortedList accepts them: a second "A" at 3
                // becomes "A3".
                if (newOrder.ContainsKey(wr.Substitute(view.ElementText)))
					newOrder.Add(wr.Substitute(view.ElementText) + i.ToString(), wr.RecID);
				else
					newOrder.Add(wr.Substitute(view.ElementText), wr.RecID);
				wr = null;
			}
			selection.RemoveAll();
			foreach (int recID in newOrder.Values)
			{
				// Position -1 appends, so ids are put back in text order.
				selection.PutRecId(-1, recID);
			}
		}

        public void clearCachedNodes()
        {
            cachedChildNodes.Clear();
            cachedNodes.Clear();
        }
        protected override void recreateFolderSelection()
        {
            // Node caches are cleared first so no node refers to the old selection.
            clearCachedNodes();
            base.recreateFolderSelection();
        }
        private bool RefreshNodeSelection(IWebSelection selection, int recordId)
        {
            try
            {
                selection.DoUpdate();
            }
            catch (Exception e)
            {
                GlobalFunctions.logError(User, "Unhandled Exception", e);
                return false;
            }
            return true;
        }

        //called by doUpdate
		protected virtual void updateUnderyling(Node node)
		{
			if (node.ChildSelection == null) return;
			// A failed update keeps the cached child nodes as they were.
			if (!RefreshNodeSelection(node.ChildSelection, node.Record.RecID)) return;
			// The child array is rebuilt in selection order from existing nodes; records without a
			// cached node give null entries.
			Node[] orderedNodes = new Node[node.ChildSelection.Count];
			int recordId = -1;
			for (int i = 0; i < node.ChildSelection.Count; i++)
			{
				recordId = node.ChildSelection.GetRecId(i);
				orderedNodes[i] = getNode(recordId);
			}
			setCachedNodes(node, orderedNodes);
		}
        //called by doInsert
		protected virtual bool insertUnderlying(Node parentNode, int recordId)
		{
			using (INodeEnumerator enumerator = new NodeEnumerator(this, parentNode))
			{
				int count = 0;
				//try to protect for other details some where down the tree
				while (enumerator.MoveNext())
				{
					// The id is searched depth-first; if a deeper level places it, this level
					// stops.
					if (insertUnderlying(enumerator.CurrentNode, recordId))
                        return true;
					count++;
				}
				//after last nodes have been checked it is known that recordId is unknown
                //sort the results to find new destined slot

                int pos = -1;
                IWebSelection selection = null;
                Autodesk.Productstream.Compass.Threading.WriterLock wLock = null;
                try
                {
                    if (parentNode == null)
                    {
                        //lock restricted to root selection otherwise recursion does deadlock because of not allowed promotions from reader to writer
                        wLock = Utils.getWriterLock(FolderSelectionSynchronizer);
                        selection = folderSelection;
                    }
                    else
                    {
                        selection = parentNode.ChildSelection;
                    }
                    selection.DoUpdate();
                    //now recalculate all cached nodes
                    if (selection.Count == 0) return false;
                    pos = selection.GetPosAtRecId(recordId);
                }
                finally
                {
                    Utils.removeWriterLock(wLock);
                    wLock = null;
                }
                if (pos == -1) return false;
                
                // A level without cached nodes is read from its selection when it is next
                // enumerated, so there is nothing to insert into; a nulled entry holds no node.
                Node[] nodes = getCachedNodes(parentNode);
                if (nodes == null) return true;
                // The record already sits at its position, so nothing is inserted.
                if (nodes.Length > pos && nodes[pos] != null && nodes[pos].Record.RecID == recordId)
                {
                    return true;
                }
				// The new array is one larger than the nodes counted: for 3 nodes and pos 1 it
				// holds old 0, the new node, then old 1 and 2.
				Node[] newOrderedNodes = new Node[count+1];
                int i;
				for(i = 0; i != pos && i < nodes.Length; i++)
				{
					newOrderedNodes[i] = nodes[i];
				}
				
                //create a node for this recordId first
				IWebRecord record = selection.GetRecordAtRecId(recordId);
				newOrderedNodes[pos] = getNode(record);

                for (i = pos + 1; i < newOrderedNodes.Length; i++)
                {
                    newOrderedNodes[i] = nodes[i-1];
                }
                setCachedNodes(parentNode, newOrderedNodes);
                return true;
            }
		}
		#endregion protected methods
	}
}
