using System;
using System.Data;
using Autodesk.Productstream.Compass.Webserver.Application;

using Compass2000Server;

namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	/// <summary>
	/// IWebView View Model för en web record wrapper...
	/// </summary>	
	[System.Security.SuppressUnmanagedCodeSecurity]
	public sealed class WebRecord : ComWrapper,IWebRecord
	{
        /// <summary>
        /// The wrapped COM buffer that every member calls through.
        /// </summary>
        private Compass2000Server.RecordBufferClass RecordBuffer;
		/// <summary>
		/// Owning folder, wrapped lazily on the first read of Folder.
		/// </summary>
		private IWebFolder _folder;
		/// <summary>
		/// -1 means not yet read or invalidated, and the RecID getter goes back to the server while
		/// it holds -1.
		/// </summary>
		private int m_recid=-1;

	    #region Public Methods...

        public WebRecord(Compass2000Server.RecordBufferClass record, WebUserApplication application) : base (record,application)
        {
            RecordBuffer = record;
            
        }
   
        public RecordBuffer ComRecord
        {
            get { return RecordBuffer; }
        }

        public static bool operator ==(WebRecord firstWrapper, WebRecord secondWrapper)
        {
            // Both sides go through the explicit cast, so a null wrapper becomes a null buffer and
            // two nulls are equal.
            return ((Compass2000Server.RecordBufferClass)firstWrapper == (Compass2000Server.RecordBufferClass)secondWrapper);
        }
        
        public static explicit operator Compass2000Server.RecordBufferClass(WebRecord wrapper)
        {
            // IsNull avoids the recursion that == null would cause through the overloaded
            // operator.
            if (WebRecord.IsNull(wrapper)) return null;

            return wrapper.RecordBuffer;
        }

        public static bool operator !=(WebRecord firstWrapper, WebRecord secondWrapper)
        {
            return !(firstWrapper==secondWrapper);
        }

        public override int GetHashCode()
        {
            return RecordBuffer.GetHashCode();
        }
        
        public override bool Equals(object obj)
        {
            return this == (obj as WebRecord);
        }
        #endregion


        #region IRecordBuffer2 Members
     
        public string CallStrFunction(string FuncName, string Arg, string Text)
        {
            return this.RecordBuffer.CallStrFunction(FuncName, Arg, Text);
        }

        public object GetValue(object Item)
        {
            // An empty string item is answered with an empty string without asking the buffer, so
            // GetValue("") gives "". Any other item, including null, goes to the server.
            if (Item is string && string.Equals(string.Empty, Item))
                return string.Empty;
            return this.RecordBuffer.GetValue(Item);
        }


        public void Insert()
        {
            // Clearing the cache before the server call means a stale id is gone even if Insert
            // throws.
            resetRecId();//since its no longer unique
            this.RecordBuffer.Insert();
        }

        public void SetValue(object Item, object newVal)
        {
            this.RecordBuffer.SetValue(Item, newVal);
        }

        public bool CheckCondition(string Name)
        {
            // The server reports the match through an out parameter; this method returns that
            // flag.
            bool pMatched = false;
            this.RecordBuffer.CheckCondition(Name, out pMatched);
            return pMatched;
        }

        public IWebFolder Folder
        {
            get
            {
                if (this._folder == null)
                {
                    this._folder = this._application.Types.GetFolder(this.RecordBuffer.Folder);
                }
                return this._folder;
            }
        }

        public WebField GetField(object Item)
        {
            IUlmField field = this.RecordBuffer.GetField(Item);
            if (field != null)
            {
                // A new WebField is created on every call rather than obtained through the Types
                // registry, so repeated calls give distinct wrappers.
                return new WebField(field,this._application);
            }
            return null;
        }

        public int FieldCount
        {
            get
            {
                return this.RecordBuffer.FieldCount;
            }
        }

        public int RecID
        {
            get
            {
                if (this.m_recid == -1)
                {
                    // A COMException is swallowed, leaving -1 in the cache and returning it. The
                    // next read tries the server again. A record id of -1 from the server is
                    // likewise refetched on every read.
                    try
                    {
                        this.m_recid = this.RecordBuffer.RecID;
                    }
                    catch (System.Runtime.InteropServices.COMException)
                    {
                    }
                }
                return this.m_recid;
            }
            set
            {
                // The cache is assigned before the server's setter runs, so it already holds value
                // even if the COM call fails.
                this.RecordBuffer.RecID = (this.m_recid = value);
            }
        }

        public void Delete()
        {
            resetRecId();//since its no longer unique
            this.RecordBuffer.Delete();
        }

        public void Update()
        {
            resetRecId();//since its no good anymore
            this.RecordBuffer.Update();
        }

        public string EntityType
        {
            get
            {
                return this.RecordBuffer.EntityType;
            }
        }

        public void Merge(IWebRecord pRec)
        {
            resetRecId();//since its no good anymore
            this.RecordBuffer.Merge(pRec == null ? null : pRec.ComRecord);
        }
        private void resetRecId()
        {
            this.m_recid = -1;
        }
        public void Load(IWebRecord pRec)
        {
            resetRecId();//since its no good anymore
            this.RecordBuffer.Load(pRec == null ? null : pRec.ComRecord);
        }

        public string KeyWhere
        {
            get
            {
                return this.RecordBuffer.KeyWhere;
            }
        }

        public int CallFunction(string FuncName, string Arg, string Text)
        {
            return this.RecordBuffer.CallFunction(FuncName, Arg, Text);
        }

        public string Substitute(string TextIn)
        {
            return this.RecordBuffer.Substitute(TextIn);
        }

        public IWebRecord Duplicate()
        {
            // The COM duplicate is wrapped through Types.GetRecord, like other records from the
            // server.
            return this._application.Types.GetRecord(this.RecordBuffer.Duplicate());
        }

        public int ElementRights
        {
            get
            {
                return this.RecordBuffer.ElementRights;
            }
        } 

        #endregion
	}
}
