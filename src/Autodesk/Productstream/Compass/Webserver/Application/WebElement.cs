using System;
using System.Threading;
using System.Xml;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
namespace Autodesk.Productstream.Compass.Webserver.Application
{
	public abstract class WebElement : XmlElement, IStructureElement, IDisposable
	{
		#region Properites and fields
		
		public virtual WebUserApplication Application {
			get {
				// Null when the element has no document, or when the document root is not a
				// WebUserApplication.
				if (OwnerDocument == null) return null;
				return OwnerDocument.DocumentElement as WebUserApplication;
			}
		}
		
		public virtual WebUser User {
			get {
				WebUserApplication application = Application;
				WebUser user = null;
				if (application != null) user = application.User;
				return user;
			}
		}
		
		/// <summary>
		/// A text representing what parent node of those from the root this element is located in
		/// It is possible to theoretically recreate this element by using only the structure id of the applicaion and the pagename
		/// 
		/// Used to fullfill Id/IDREF presentation of data structure, since in proper XML you are not allowed to have an element referenced with an IDREF more than once.
		/// </summary>
		public virtual string StructureId {
			get {
				if (ParentNode == null) throw new NullReferenceException("Structureid requested though "+this.Name+" is not yet appended to a node");
				IStructureElement parent = ParentNode as IStructureElement;
				if (parent==null) throw new NullReferenceException("WebElement needs to have IStructureElement parent in order to get StructureId");
				// For example, a parent id "app_0" and two preceding element siblings give
				// "app_0_2". The id changes when earlier siblings are inserted or removed.
				return formatStructureId(parent.StructureId,this.Position);
			}
		}
		
		protected virtual string formatStructureId(string parentStructureId,long index) {
			return string.Format("{0}_{1}",parentStructureId,index);
		}
		
				
		public virtual string PageName {
			get { return pageName; }
			set { pageName = value; }
		}
		
		public virtual bool IsVisible {
			get { return false; }
		}
		
		public virtual bool IsChildVisible(XmlNode childNode) {
			return true;
		}
		
		
		/// <summary>
		/// Sets/Reset the Application.RefreshNeeded flag that is used by WebUserApplication.Render
		/// Dont ever set to true unless you've verified that a refresh is absolutely needed, and that calling the parent with a RefreshNeeded true will modify the output DOM
		/// Dont ever set to false unless you understand what Render does with this element
		/// </summary>
		public virtual bool RefreshNeeded
		{
			set { SetBaseRefreshNeeded(value); }
			get { return GetBaseRefreshNeeded(); }
		}
		
		protected bool GetBaseRefreshNeeded() {
			lock (this) { return _refreshNeeded; }
		}
		
		protected void SetBaseRefreshNeeded(bool value) {
			lock (this) {
				// Elements that are not visible ignore both setting and clearing, so the flag
				// keeps its old value.
				if (IsVisible) {
					if (value)
					{
						WebElement parent = ParentNode as WebElement;
						// This element is registered only when no ancestor already needs a
						// refresh. The parent's IsRefreshNeeded walks up the whole chain, so each
						// subtree is registered at most once.
						if (parent == null || !parent.IsRefreshNeeded(this))
						{
							try {
							Application.Tracer.Trace("Refresh", "Registered "+this.Name+" at "+StructureId);
							} catch(Exception e) {
								// If tracing with the name throws, the exception text is traced in
								// its place.
								Application.Tracer.Trace("Refresh", "Registered <" + e.Message + "> at " + StructureId);
							}
							_refreshNeeded = value;

							// Flagged children are reset to false, because redrawing this element
							// covers them.
							foreach (XmlNode node in ChildNodes)
							{
								WebElement el = node as WebElement;
								if (el != null && el.RefreshNeeded) el.RefreshNeeded = !value;
							}
						}
						
					}
					else
					{
						_refreshNeeded = value;
					}
				}
			}
		}
		
		public virtual bool IsRefreshNeeded(WebElement caller) {
			
			// When the parent itself asks, only this element's own flag is returned, so the
			// question is not sent back up to the caller.
			if (caller == ParentNode) return _refreshNeeded;
			WebElement parent = ParentNode as WebElement;

			if (parent == null) return _refreshNeeded;
			else return _refreshNeeded || parent.IsRefreshNeeded(this);
		}
		
		#endregion Properites and fields
		
		#region Constructors
		
		/// <summary>
		/// Use this constructor if you want to place the new element within an existing XmlReader, for use in IWebControl.RefreshHtmlControl
		/// Do not use this constructor unless you intend to use the created element within the scope of the parentElements OwnerDocument!
		/// </summary>
		protected WebElement(string localname, XmlDocument document) :
			base(document.Prefix, localname, document.NamespaceURI, document)
		{

		}
		
		protected WebElement(string localname, WebElement parentElement)
			: this(localname, parentElement, false)
		{}
		
		protected WebElement(string localname, WebUserApplication application) :
			this(localname, application, false)
		{}

		

		/// <summary>
		/// Warning, you must be sure to specify a uniqueue ID attribute manually if you specify "temporary" as true
		/// </summary>
		protected WebElement(string localname, WebElement parentElement, bool temporary) :
			base(parentElement.OwnerDocument.Prefix, localname, parentElement.OwnerDocument.NamespaceURI, parentElement.OwnerDocument)
		{
			// Temporary elements are neither appended nor given an id, so StructureId throws for
			// them until they get a parent.
			if (temporary) return;
			// The element must be appended first, because StructureId needs ParentNode.
			parentElement.AppendChild(this);
	        // Sets a default id. It might be necessary that controls will need to reset this id themselves.
	        XmlAttribute idAttr = Attributes[StructureDefines.IdAttribute];
	        if (idAttr == null) {
	          idAttr = parentElement.OwnerDocument.CreateAttribute(StructureDefines.IdAttribute);
	          Attributes.Append(idAttr);
	        }
	        // An id that is already present and non-empty is kept.
	        if ((idAttr.Value == null) || (idAttr.Value.Length == 0)) {
	          idAttr.Value = StructureId;
	        }
		}
		
		#endregion
		
		#region IWebElement Members

		public virtual void WriteAttributesTo(System.Xml.XmlWriter w) {
			// Write out any attributes that are present
		    if (HasAttributes) {
		      foreach (XmlAttribute attr in Attributes) {
		        attr.WriteTo(w);
		      }
		    }
		}
		
		/// <summary>
		/// Overridden in order to have last tag be written as full end element
		/// </summary>
		public override void WriteTo(XmlWriter w)
		{

	      w.WriteStartElement(Prefix, LocalName, NamespaceURI);

	      // Write out any attributes that are present
	      WriteAttributesTo(w);

	      // Write out child nodes recursively, if we have any
	      if (!IsEmpty) {
	        WriteContentTo(w);
	      }

	      // If the node is empty, then write a single tag, otherwise write a full ending tag
	      if (IsEmpty) {
	        // End this element
	        w.WriteEndElement();
	      }
	      else {
	        // Write a full ending element, in case we used EndElement earlier
	        w.WriteFullEndElement();
	      }
		}
		
		public virtual void CallFunction(IWebRecord record, string name, string arguments, string text) {
			this._callFunction(Application, new InteropCaller.RecordFunction(record.CallFunction), name, arguments, text);
		}
		
		public virtual void CallFunction(IWebFolder folder, string name, string argument, string text) {
			// Unlike the record and user variants, the folder call gets this element as its first
			// argument.
			this._callFunction(Application, new InteropCaller.FolderFunction(folder.CallFunction), this, name, argument, text);
		}

		public virtual void CallFunction(WebUser user, string aimkey, string functionName, string argument, string text) {
			this._callFunction(Application, new InteropCaller.UserFunction(user.CallFunction), aimkey, functionName, argument, text);
		}

		#endregion
		
		#region Internal designpattern helpers
		
		protected void _callFunction(WebUserApplication application, Delegate methodDelegate, params object[] parameters) {
			new InteropCaller(application).Execute(this, methodDelegate, parameters);
		}
		
		#endregion
		
		public virtual WindowElement Window {
			get {
				WebElement parent = ParentNode as WebElement;
				WindowElement window = parent as WindowElement;
				if (window != null) return window;
				else return parent.Window;
			}
		}
		
		public int Position
        {
            get
            {
                // Only element siblings are counted, so the position is zero-based and ignores
                // text nodes.
                return SelectNodes("preceding-sibling::*").Count;
            }
        }
		
		public bool IsDescendantOrSelf(WebElement element)
		{
			foreach (XmlNode node in DescendantOrSelf)
			{
				if (element == node) return true;
			}
			return false;
		}
		
		public bool IsDescendantOrSelf(string structureId)
		{
			// A descendant's id is this id followed by "_" and its index path.
			if (structureId != this.StructureId && !structureId.StartsWith(this.StructureId + "_")) return false;
			return true;
		}
		
		public XmlNodeList DescendantOrSelf
		{
			get { return SelectNodes("descendant-or-self::*"); }
		}
		
		public XmlNodeList AncestorOrSelf
		{
			get { return SelectNodes("ancestor-or-self::*"); }
		}
		
		public override XmlNode AppendChild(XmlNode newChild)
		{
			// Refresh registration, structure ids, script paths and disposal all assume that every
			// child is a WebElement.
			if (!(newChild is WebElement)) throw new ArgumentException("Cannot append non WebElement objects");
			return base.AppendChild(newChild);
		}
		
		public virtual string getJavaScriptFrame(WebElement targetElement, out string windowReference)
		{
			windowReference = null;
			// A target that is this element itself is rejected.
			if (this == targetElement) throw new ArgumentException("Cannot refresh node while it is rendered");
			string parentReference = string.Empty;
			WindowElement window = null;
			if (Window == (window = targetElement.Window)) {
				XmlNodeList thisancestors = this.AncestorOrSelf;
				XmlNodeList targetancestors = targetElement.AncestorOrSelf;
				WebElement commonparent = null;
				int i;
				// Both lists run from the root downwards. The entry just before the first mismatch
				// is the deepest common ancestor. If no mismatch is found within this element's
				// ancestors, commonparent stays null and the method returns null.
				for (i=0;i<thisancestors.Count;i++) {
					if (thisancestors[i] != targetancestors[i]) {
						if (i==0) break; //This should never happen since this.window == target.window
						commonparent = thisancestors[i-1] as WebElement;
						break;
					}
				}
				if (commonparent == null) return null;
				// For example, if this element is two levels below the common parent and the
				// target is its direct child "app_0_1", the result is "parent.parent.app_0_1".
				parentReference = getJavaScriptParentReference(commonparent);
				string childReference = targetElement.getJavaScriptChildReference(commonparent);
				if (childReference != null && childReference.Length > 0) parentReference += "." + childReference;
			} else {
				// The target is in another window, so the path starts at that window.
				// windowReference names the frame through findFrame with the window's StructureId.
				parentReference = targetElement.getJavaScriptChildReference(window);
				windowReference = "findFrame('" + window.StructureId + "')";
			}
			return parentReference;
		}
		
		protected string getJavaScriptParentReference(WebElement targetElement)
		{
			if (this == targetElement) return string.Empty;
			WebElement parent = ParentNode as WebElement;
			if (parent == null) throw new NullReferenceException("Parent element was not of type WebElement");

			string postfix = parent.getJavaScriptParentReference(targetElement);
			if (postfix != null && postfix.Length > 0) postfix = "." + postfix;
			
			return "parent" + postfix;
		}
		
		protected string getJavaScriptChildReference(WebElement targetElement)
		{
			if (this == targetElement) return string.Empty;
			WebElement parent = ParentNode as WebElement;
			if (parent == null) throw new NullReferenceException("Parent element was not of type WebElement");

			string postfix = parent.getJavaScriptChildReference(targetElement);
			if (postfix != null && postfix.Length > 0) postfix += ".";
			return postfix + StructureId;
		}

		#region IDisposable Members

		protected virtual void OnDispose()
		{
			// Every child is cast to WebElement, which AppendChild makes sure of.
			foreach (WebElement node in this)
			{
				if (node != null) node.Dispose();
			}
		}
		
		public void Dispose()
		{
		    // Interlocked.Exchange sets the flag to 1 and returns the old value, so only the first
		    // call, from Dispose or from the finalizer, runs OnDispose. Any later call returns at
		    // once.
		    if (Interlocked.Exchange(ref _disposed, 1) > 0) return;
		    OnDispose();		    
		    System.GC.SuppressFinalize(this);
		}
		
		public bool IsDisposed
		{
			get { return _disposed == 1; }
		}
		
		~WebElement()
		{
			Dispose();
		}

		
		#endregion


		#region Custom web messaging
		public Autodesk.Productstream.Compass.Webserver.ComInterop.IWebViewBase RootViewBase {
			get {
				// Null when the window is not a ControlWindowElement. In that case the setter
				// changes nothing, but it still rejects values that are not a ViewElement.
				ControlWindowElement window = Window as ControlWindowElement;
				if (window == null) return null;
				return window.RootViewElement;
			}
			set {
				ViewElement view = value as ViewElement;
				if (view == null) throw new ArgumentException("RootView must be of type ViewElement");
				ControlWindowElement window = Window as ControlWindowElement;
				if (window != null) window.RootViewElement = view;
			}
		}
		#endregion

		private bool _refreshNeeded;
		private int _disposed = 0;
		
		private string pageName;
	}
}
