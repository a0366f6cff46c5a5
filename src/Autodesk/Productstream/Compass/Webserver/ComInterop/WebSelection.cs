/*
 * Wraps a COM selection object for the web layer. Almost every member forwards to the wrapped
 * `CompassSelectionClass`. Records, folders and clones coming back from COM are turned into
 * wrappers through `_application.Types`, and wrappers passed in are unwrapped to their COM
 * objects. Criteria and sort changes clear the last-update stamp, and `DoUpdate` uses that stamp
 * to skip repeated refreshes within one second.
 */
namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	using System;
	using Autodesk.Productstream.Compass.Webserver.Application;
	using Compass2000Server;
	using System.Web;
	using Autodesk.Productstream.Compass.Webserver.UI.Pages;
	using System.Security;
	using System.Security.Permissions;
	
	[SuppressUnmanagedCodeSecurity]
    public sealed class WebSelection : ComWrapper, IWebSelection
	{
		/// <summary>
		/// The wrapped COM selection that every member forwards to.
		/// </summary>
		private CompassSelectionClass Selection;
		/// <summary>
		/// Time of the last completed `DoUpdate`. A tick count of zero means there is no recent
		/// update, so the next `DoUpdate` runs without throttling.
		/// </summary>
		private DateTime m_lastUpdate;
		/// <summary>
		/// Folder wrapper, fetched lazily by the `Folder` getter or set through the setter.
		/// </summary>
		private IWebFolder _folder;

		public WebSelection(CompassSelectionClass selection, WebUserApplication application):base(selection, application)
		{
			this.Selection = selection;
		}

		~WebSelection()
		{
			Dispose();
		}

		/// <summary>
		/// Called before every change to criteria or sort order, so that the next `DoUpdate`
		/// refreshes at once instead of being throttled.
		/// </summary>
		private void ResetLastUpdate()
		{
			m_lastUpdate = new DateTime(0);
		}

		/// @interface IWebSelection 
		#region IWebSelection Members
		
		public CompassSelection ComSelection
		{
			get
			{
				return Selection;
			}
		}

		/// <summary>
		/// Both wrappers are cast to their COM objects and those are compared, so two wrappers
		/// around the same COM selection count as equal.
		/// </summary>
		public static bool operator ==(WebSelection firstWrapper, WebSelection secondWrapper)
		{
			return (CompassSelectionClass)firstWrapper == (CompassSelectionClass)secondWrapper;
		}

		public static explicit operator CompassSelectionClass(WebSelection wrapper)
		{
			// `IsNull` is used instead of `== null` because `==` is overloaded here and would call
			// back into this cast.
			if (IsNull(wrapper))
			{
				return null;
			}
			else
			{
				return wrapper.Selection;
			}
		}

		public static bool operator !=(WebSelection firstWrapper, WebSelection secondWrapper)
		{
			return !(firstWrapper == secondWrapper);
		}

		public override int GetHashCode()
		{
			return Selection.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// For a non-`WebSelection` argument, `as` yields null, and the comparison then runs
			// against null.
			return this == obj as WebSelection;
		}


		public void Serialize(int pObjectList)
		{
			Selection.Serialize(pObjectList);
		}


		public void RemoveAll()
		{
			Selection.RemoveAll();
		}

		public IWebSelection Clone()
		{
			return this._application.Types.GetSelection(Selection.Clone());
		}

		public int GetPosAtRecId(int RecID)
		{
			return Selection.GetPosAtRecId(RecID);
		}


		public void RemoveRecId(int RecID)
		{
			Selection.RemoveRecId(RecID);
		}

		public void And(string criterium)
		{
			ResetLastUpdate();
            Selection.And(criterium);
		}

		public void SetSortFields(string Fields, string SortDirection)
		{
            // A null or whitespace-only field list is ignored, and the update stamp is left as it
            // was.
            if(Fields == null)
            {
                return;
            }
            Fields = Fields.Trim();
            if (Fields.Length == 0)
            {
                return;
            }
            ResetLastUpdate();
			Selection.SetSortFields(Fields, SortDirection);
		}

		public int Count
		{
			get
			{
				return Selection.Count;
			}
		}

		public IWebRecord GetRecordAtRecId(int RecID)
		{
			return this._application.Types.GetRecord(Selection.GetRecordAtRecId(RecID));

		}

		public void ClearCriteria()
		{
			ResetLastUpdate();
            Selection.ClearCriteria();
		}

		public IWebFolder Folder
		{
			get
			{
                if (_folder == null)
				{
                    // The folder is fetched once and then cached. Later changes made on the COM
                    // side are not seen here.
                    _folder = this._application.Types.GetFolder(Selection.Folder);
				}
                return _folder;
			}
			set
			{
                this._folder = value;
                // The COM selection gets the folder's own `ComFolder`, or null when the folder is
                // cleared.
                this.Selection.Folder = _folder == null? null : _folder.ComFolder;
			}
		}

		public bool HasHiddenElements()
		{
            return Selection.HasHiddenElements();
		}

		public void EnumSelection(WebRecordFunction pRecBufFunc)
		{
			Selection.EnumSelection(pRecBufFunc == null ? null : pRecBufFunc.ComFunction);
		}

		public void Remove(int Pos)
		{
            Selection.Remove(Pos);
		}

		public bool IsUpdateRunning()
		{
			return Selection.IsUpdateRunning();
		}

		public int GetRecordByKey(IWebRecord pBuffer, out IWebRecord ppBuffer)
		{
		    RecordBuffer record = null;
			// A null wrapper becomes a null COM record. The returned COM record is wrapped by the
			// factory, which returns null for null.
			int error = Selection.GetRecordByKey(pBuffer == null? null : pBuffer.ComRecord, out record);
			ppBuffer = _application.Types.GetRecord(record);
			return error;
		}

		public string GetSortValueAt(int Pos)
		{
			return Selection.GetSortValueAt(Pos);
		}

		public void BreakUpdate()
		{
			Selection.BreakUpdate();
		}

		public void Or(string Criterium)
		{
			ResetLastUpdate();
            Selection.Or(Criterium);
		}

		public int GetRecId(int Pos)
		{
			return Selection.GetRecId(Pos);
		}

		public void DoUpdate()
		{
			// Throttle check. For example, with the last update at 10:00:00.5, a call at
			// 10:00:01.2 is skipped because it falls before 10:00:01.5.
			if (m_lastUpdate.Ticks != 0)
			{
	            DateTime now = DateTime.Now;
				if (now < m_lastUpdate.AddSeconds(1))
				{
					return;
				}
			}
			
            System.Web.HttpContext context = System.Web.HttpContext.Current;
			TraceStackPermission permission = new TraceStackPermission();
			try
			{
				// The assert is undone in `finally`, even if the COM update throws.
				permission.Assert();
				// The `Folder` getter may fetch the folder here so that its name appears in the
				// trace.
				using (ITracer tracer = _application.Tracer.BeginTrace(GetType().Name, "DoUpdate On " + Folder.Name, context == null? null : context.Trace))
				{
					Selection.DoUpdate();
				}
			}
			finally
			{
				TraceStackPermission.RevertAssert();
			}
			// The stamp is set only when the update did not throw. After a failure the previous
			// stamp stays.
			m_lastUpdate = DateTime.Now;
		}

		public int GetPosNearSortValue(string SortValue)
		{
			return Selection.GetPosNearSortValue(SortValue);
		}

		public void DeSerialize(int pOb)
		{
			Selection.DeSerialize(pOb);
		}

		public void PutRecordAt(int Pos, IWebRecord ppBuffer)
		{
			Selection.PutRecordAt(Pos, ppBuffer == null? null : ppBuffer.ComRecord);
		}

		public void AddANDCriterium(string Field, string value, string Operator)
		{
			ResetLastUpdate();
			Selection.AddANDCriterium(Field, value, Operator);
		}

		public void PutRecId(int Pos, int RecID)
		{
			Selection.PutRecId(Pos, RecID);
		}

		public IWebRecord GetRecordAt(int Pos)
		{
			return _application.Types.GetRecord(Selection.GetRecordAt(Pos));
		}

		public void AddORCriterium(string Field, string value, string Operator)
		{
			ResetLastUpdate();
            Selection.AddORCriterium(Field, value, Operator);
		}

		/// <summary>
		/// Range updates neither check nor change the throttle stamp.
		/// </summary>
		public void DoUpdateRange(int StartPos, int EndPos, int RemoveDuplicates)
		{
			Selection.DoUpdateRange(StartPos, EndPos, RemoveDuplicates);
		}

		public bool HasContent()
		{
			return Selection.HasContent();
		}

		public bool IsFake
		{
			get
			{
				return false;
			}
		}
		#endregion
	}
}
