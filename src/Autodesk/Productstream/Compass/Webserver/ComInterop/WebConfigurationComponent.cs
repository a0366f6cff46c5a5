/*
 * Wraps a COM IConfigurationComponent for the web application by forwarding calls to the held
 * Component. Returned child and super components go through the application's Types lookup, and
 * iterators get new wrapper objects; a null COM result comes back as null. Equality and hashing
 * follow the wrapped COM reference, so two wrappers around one component compare equal. A
 * per-wrapper string-keyed dictionary holds values that callers put there to avoid COM calls; only
 * RemoveAttribute evicts an entry.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;

using Compass2000Server;
using Autodesk.Productstream.Compass.Webserver.Application;
namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
    #region WebUserComponent

    [System.Security.SuppressUnmanagedCodeSecurity]
    public class WebConfigurationComponent : ComWrapper
    {

        /// <summary>
        /// The forwarding members, GetHashCode and equality all read this field, so it must be
        /// assigned before any of them are used.
        /// </summary>
        public IConfigurationComponent Component = null;

        // value cache state so we don't need to hit COM layer
        private Dictionary<string, object> _cachedValues = null;

        /// <summary>
        /// Leaves Component null, so the caller has to set the public field afterwards.
        /// </summary>
        public WebConfigurationComponent(WebUserApplication application)
            : base(application)
        {
        }

        public WebConfigurationComponent(IConfigurationComponent component, WebUserApplication application)
            : base(component, application)
        {
            // Stored here as well as passed to base, because this typed field is the one every
            // forwarding member dereferences.
            Component = component;
        }


        /// <summary>
        /// Compares the wrapped COM references, not the wrappers. A null wrapper counts as a null
        /// component, so two nulls are equal. Null checks go through IsNull because writing
        /// firstWrapper == null here would re-enter this operator.
        /// </summary>
        public static bool operator ==(WebConfigurationComponent firstWrapper, WebConfigurationComponent secondWrapper)
        {
            IConfigurationComponent firstComponent = null;
            IConfigurationComponent secondComponent = null;

            if (!IsNull(firstWrapper))
            {
                firstComponent = firstWrapper.Component;
            }

            if (!IsNull(secondWrapper))
            {
                secondComponent = secondWrapper.Component;
            }

            return firstComponent == secondComponent;

        }

        public static bool operator !=(WebConfigurationComponent firstWrapper, WebConfigurationComponent secondWrapper)
        {
            return !(firstWrapper == secondWrapper);
        }

        /// <summary>
        /// Hashes the component, so wrappers that compare equal hash alike; a null Component makes
        /// this throw.
        /// </summary>
        public override int GetHashCode()
        {
            return Component.GetHashCode();
        }

        public override bool Equals(Object obj)
        {
            // An argument that is not this type becomes null through the as cast and is then
            // compared like a null wrapper.
            return this == (obj as WebConfigurationComponent);
        }

        // what follows is a bunch of functions that get dispatched to the Component object

        protected Dictionary<string, object> CachedValues
        {
            get
            {
                // Created on first access, so wrappers that never cache anything allocate no
                // dictionary.
                if (_cachedValues == null)
                {
                    _cachedValues = new Dictionary<String, object>();
                }

                return _cachedValues;
            }
        }

        // do cacheing work here, try to prevent hits to COM layer
        public void putCachedValue<VT>(String key, VT value)
        {
            // The indexer overwrites an existing key instead of throwing, and value types are
            // boxed on the way in.
            CachedValues[key] = value;
        }


        /// <summary>
        /// A missing key throws NullReferenceException. The unbox needs the exact stored type: an
        /// int stored under the key and read as long throws InvalidCastException.
        /// </summary>
        public VT getCachedStructValue<VT>(String key) where VT : struct
        {
            if (hasCachedValue(key))
            {
                return (VT)CachedValues[key];
            }
            else
            {
                throw new NullReferenceException("Did not retrieve cached int for key " + key);
            }

        }

        /// <summary>
        /// A missing key returns null, the same as a stored null. A stored object of another type
        /// throws InvalidCastException.
        /// </summary>
        public CT getCachedValue<CT>(String key) where CT : class
        {

            if (hasCachedValue(key))
            {
                return (CT)CachedValues[key];
            }

            return null;
        }


        public bool hasCachedValue(String key)
        {
            return CachedValues.ContainsKey(key);
        }

        public void removeCachedValue(String key)
        {
            // Removing a key that is absent returns false from Dictionary.Remove and does not
            // throw.
            CachedValues.Remove(key);
        }

        public void RestoreDefaults()
        {
            Component.RestoreDefaults();
        }

        public void RemoveAttribute(String Name)
        {
            Component.RemoveAttribute(Name);
            // Runs only after the COM removal returns without throwing, and stops a later cache
            // read from returning the removed attribute's value.
            removeCachedValue(Name);
        }

        public String GetAttribute(String Name, bool bIgnoreSuper)
        {
            // you cannot cache attributes, except, maybe, super 
            return Component.GetAttribute(Name, bIgnoreSuper);
        }

        /// <summary>
        /// The new COM child is wrapped through the application's Types lookup; when COM returns
        /// null, no wrapper is made.
        /// </summary>
        public WebConfigurationComponent CreateChild(String Name)
        {
            IConfigurationComponent returnComponent = Component.CreateChild(Name);

            if (returnComponent != null)
            {
                return _application.Types.GetConfigurationComponent(returnComponent);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Each call builds a new iterator wrapper around the COM iterator.
        /// </summary>
        public WebConfigurationComponentIterator GetSuperIterator()
        {
            IConfigurationComponentIterator iterator = Component.GetSuperIterator();

            if (iterator != null)
            {
                return new WebConfigurationComponentIterator(iterator, _application);
            }
            else
            {
                return null;
            }
        }

        public WebConfigurationComponentIterator GetComponentIterator(bool bIgnoreSuper)
        {
            IConfigurationComponentIterator iterator = Component.GetComponentIterator(bIgnoreSuper);

            if (iterator != null)
            {
                return new WebConfigurationComponentIterator(iterator, _application);
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Same null-to-null pattern as the component iterators, but yields attribute iterator
        /// wrappers.
        /// </summary>
        public WebConfigurationAttributeIterator GetAttributeIterator(bool bIgnoreSuper)
        {
            IConfigurationAttributeIterator iterator = Component.GetAttributeIterator(bIgnoreSuper);

            if (iterator != null)
            {
                return new WebConfigurationAttributeIterator(iterator, _application);
            }
            else
            {
                return null;
            }
        }

        public void CreateAttribute(String Name)
        {
            Component.CreateAttribute(Name);
        }

        public void Purge()
        {
            Component.Purge();
        }
        /// <summary>
        /// Does not touch the cache, so a value cached under Name keeps whatever was stored before.
        /// </summary>
        public void SetAttribute(String Name, String value, bool Private)
        {
            Component.SetAttribute(Name, value, Private);
        }

        public Int32 GetComponentCount(bool bIgnoreSuper)
        {
            return Component.GetComponentCount(bIgnoreSuper);
        }

        public virtual String Name
        {
            get
            {
                return Component.Name;
            }

            set
            {
                Component.Name = value;
            }
        }

        public void SetSuper(WebConfigurationComponent pSuper)
        {
            // A null wrapper is unwrapped to a null COM reference before the call.
            Component.SetSuper((pSuper == null) ? null : pSuper.Component);
        }

        public Int32 GetAttributeCount(bool bIgnoreSuper)
        {
            return Component.GetAttributeCount(bIgnoreSuper);
        }

        public WebConfigurationComponentIterator GetSubIterator()
        {
            IConfigurationComponentIterator iterator = Component.GetSubIterator();

            if (iterator != null)
            {
                return new WebConfigurationComponentIterator(iterator, _application);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The out value comes straight from the COM call unchanged.
        /// </summary>
        public void GetProfile(out Int32 pProfile)
        {
            Component.GetProfile(out pProfile);
        }

        /// <summary>
        /// The super goes through the same Types lookup as children, so callers get the wrapper
        /// that lookup returns rather than a new one here.
        /// </summary>
        public WebConfigurationComponent GetSuper()
        {
            IConfigurationComponent super = Component.GetSuper();

            if (super != null)
            {
                return _application.Types.GetConfigurationComponent(super);
            }
            else
            {
                return null;
            }


        }
        public bool Abstract
        {
            get
            {
                return Component.Abstract;
            }

            set
            {
                Component.Abstract = value;
            }
        }

        public void Publish()
        {
            Component.Publish();
        }
        public void GetFullPathName(out String pName)
        {
            Component.GetFullPathName(out pName);
        }
        public void Save(bool bRecursive)
        {
            Component.Save(bRecursive);
        }

        /// <summary>
        /// Name is an Object and is handed to COM as given, so whatever key types COM accepts work
        /// here.
        /// </summary>
        public WebConfigurationComponent GetChildComponent(Object Name, bool bIgnoreSuper)
        {
            IConfigurationComponent childComponent = Component.GetChildComponent(Name, bIgnoreSuper);

            if (childComponent != null)
            {
                // wrap in new object
                return _application.Types.GetConfigurationComponent(childComponent);
            }
            else
            {
                return null;
            }
        }

        public void RemoveChild(String Name)
        {
            Component.RemoveChild(Name);
        }


    }

    #endregion
}
