/*
 * Base for configuration views that contain child views. The children are built lazily, on the
 * first access to ChildViews, from the component's child components, each through the user
 * application's view lookup. They are then kept for the view's lifetime. The attribute helpers
 * walk a fresh component iterator to the requested child index and read a named attribute. One
 * overload maps lookup and parse failures to a default value; the other raises
 * InvalidAttributeException for an unparsable value.
 */
using System;
using System.Collections.Generic;
using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using System.Threading;

namespace Autodesk.Productstream.Compass.Webserver.Configuration.WebViews {
	public abstract class ContainerView: WebView {
		protected const string PositionText = "Position";
		protected const string GuiViewNameText = "GuiViewName";
		protected List<IWebView> childViews;

		protected WebUserApplication userApplication;

		protected Mutex _childMutex = new Mutex( false );

		protected ContainerView( WebConfigurationComponent component, WebUser user )
			: base( component, user ) {
			userApplication = user.WebUserApplication;
		}

		public virtual IList<IWebView> ChildViews {
			get {
				IList<IWebView> result;
				try {
					// The mutex lets the first caller build the list while concurrent callers
					// wait, so they get the filled list.
					_childMutex.WaitOne();
					if( childViews == null ) {
						int childCount = ChildCount;
						childViews = new List<IWebView>( childCount );
						lock( childViews ) {
							// With no children, readAllComponents is not called, so the list stays
							// empty and _componentsRead stays false.
							if( childCount > 0 ) {
								readAllComponents();
							}
						}
					}
					result = childViews;
				}
				finally {
					_childMutex.ReleaseMutex();
				}
				return result;
			}
		}

		public int ChildCount {
			get {
				return Component.GetComponentCount( false );
			}
		}

		public string getChildAttribute( int index, string name ) {
			if( index < 0 || index >= ChildCount ) {
				throw new IndexOutOfRangeException( String.Format( "Index {0} is out of range (max: {1}) for {2}", index, ChildCount - 1, Name ) );
			}

			WebConfigurationComponentIterator iterator = GetComponentIterator( true );
			iterator.Reset();
			// Each Next moves one child forward, e.g. index 2 calls Next twice after Reset. A COM
			// failure during the walk is reported as an out-of-range index.
			for( int i = 0; i != index; i++ ) {
				try {
					iterator.Next();
				}
				catch( System.Runtime.InteropServices.COMException ex ) {
					throw new IndexOutOfRangeException( String.Format( "Index {0} is out of range (max: {1}) for {2}", index, ChildCount - 1, Name ), ex );
				}
			}

			return GlobalFunctions.getString( iterator.Component, name );
		}

		public bool IsChildAttributeTrue( int index, string name, bool defaultValue ) {
			try {
				return Utils.validateBoolValue( getChildAttribute( index, name ), defaultValue );
			}
			catch( System.Runtime.InteropServices.COMException ) {
			}
			catch( IndexOutOfRangeException ) {
			}
			catch( ArgumentException ) {
			}
			return defaultValue;
		}

		public bool IsChildAttributeTrue( int index, string name ) {
			// Unlike the overload above, an out-of-range index or a COM error propagates here.
			// Only a parse failure is converted, and it carries the raw value.
			string attributeValue = getChildAttribute( index, name );
			try {
				return Utils.validateBoolValue( attributeValue );
			}
			catch( ArgumentException ex ) {
				throw new InvalidAttributeException( ex.Message, attributeValue );
			}
		}

		private bool _componentsRead;

		public virtual void readAllComponents() {
			if( _componentsRead ) {
				return;
			}

			// The flag is set before reading, so if the read fails partway, a later call does not
			// read the remaining components.
			_componentsRead = true;
			WebConfigurationComponentIterator iterator = GetComponentIterator( true );
			iterator.Reset();
			try {
				// The loop ends only through a COMException. The iterator-null error code marks
				// the end of the children; any other code is rethrown.
				while( true ) {
					readComponent( iterator.Component );
					iterator.Next();
				}
			}
			catch( System.Runtime.InteropServices.COMException ex ) {
				if( ex.ErrorCode != ErrorCodes.IteratorComponentIsNull ) {
					throw;
				}
			}
		}

		protected virtual void readComponent( string name ) {
			addChildView( userApplication.getWebView( name ) );
		}

		protected virtual void addChildView( IWebView childView ) {
			childViews.Add( childView );
		}

		protected virtual void readComponent( WebConfigurationComponent component ) {
			addChildView( userApplication.getWebView( component ) );
		}
	}
}
