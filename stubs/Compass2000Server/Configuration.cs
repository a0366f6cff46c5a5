// Stands in for the back-end server's COM interop library: configuration components, their
// iterators and menus, read from the XML trees of the settings file.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Compass2000Server
{
	/// <summary>A component is an XML element: its attributes are the component's attributes, its child elements its children.</summary>
	sealed class ConfigComponent : IConfigurationComponent
	{
		internal readonly XmlElement Element;

		public ConfigComponent(XmlElement element)
		{
			Element = element;
		}

		static string Encode(string name) { return XmlConvert.EncodeLocalName(name); }

		internal static List<XmlNode> Children(XmlElement element)
		{
			List<XmlNode> list = new List<XmlNode>();
			foreach (XmlNode node in element.ChildNodes)
				if (node is XmlElement)
					list.Add(node);
			return list;
		}

		XmlElement Child(string name)
		{
			foreach (XmlNode node in Children(Element))
				if (string.Compare(XmlConvert.DecodeName(node.LocalName), name, true) == 0)
					return (XmlElement)node;
			return null;
		}

		public string Name
		{
			get { return XmlConvert.DecodeName(Element.LocalName); }
			set { throw new NotSupportedException(); }
		}

		/// <summary>A missing attribute fails like the server does (E_FAIL).</summary>
		public string GetAttribute(string Name, bool bIgnoreSuper)
		{
			XmlAttribute attribute = Element.Attributes[Encode(Name)];
			if (attribute == null)
				throw Server.Fail("Attribute " + Name + " not found in " + this.Name);
			return attribute.Value;
		}

		public void SetAttribute(string Name, string value, bool Private) { Element.SetAttribute(Encode(Name), value); }

		public void CreateAttribute(string Name)
		{
			if (!Element.HasAttribute(Encode(Name)))
				Element.SetAttribute(Encode(Name), string.Empty);
		}

		public void RemoveAttribute(string Name) { Element.RemoveAttribute(Encode(Name)); }
		public int GetAttributeCount(bool bIgnoreSuper) { return Element.Attributes.Count; }
		public int GetComponentCount(bool bIgnoreSuper) { return Children(Element).Count; }

		/// <summary>By name or by position; null when there is no such child.</summary>
		public IConfigurationComponent GetChildComponent(object Name, bool bIgnoreSuper)
		{
			XmlElement child = null;
			if (Name is int)
			{
				List<XmlNode> children = Children(Element);
				if ((int)Name >= 0 && (int)Name < children.Count)
					child = (XmlElement)children[(int)Name];
			}
			else
				child = Child(Convert.ToString(Name));
			return child == null ? null : new ConfigComponent(child);
		}

		public IConfigurationComponent CreateChild(string Name)
		{
			return new ConfigComponent((XmlElement)Element.AppendChild(Element.OwnerDocument.CreateElement(Encode(Name))));
		}

		public void RemoveChild(string Name)
		{
			XmlElement child = Child(Name);
			if (child != null)
				Element.RemoveChild(child);
		}

		public IConfigurationComponentIterator GetComponentIterator(bool bIgnoreSuper) { return new ConfigIterator(Element, false); }
		public IConfigurationAttributeIterator GetAttributeIterator(bool bIgnoreSuper) { return new ConfigIterator(Element, true); }

		/// <summary>Configuration type and the names from the root down, e.g. VIEW_TYPE\VIEW_DEFINITION\WEBROOTVIEW.</summary>
		public void GetFullPathName(out string pName)
		{
			pName = Name;
			for (XmlElement e = (XmlElement)Element.ParentNode; e.LocalName != "config"; e = (XmlElement)e.ParentNode)
				pName = XmlConvert.DecodeName(e.LocalName) + "\\" + pName;
			pName = ((XmlElement)Element.SelectSingleNode("ancestor::config")).GetAttribute("type") + "\\" + pName;
		}

		/// <summary>Changes live in this user's copy of the settings only.</summary>
		public void Save(bool bRecursive) { }
		public void Publish() { }

		public IConfigurationComponent GetSuper() { return null; }
		public bool Abstract { get { return false; } set { throw new NotSupportedException(); } }
		public void RestoreDefaults() { throw new NotSupportedException(); }
		public IConfigurationComponentIterator GetSuperIterator() { throw new NotSupportedException(); }
		public void Purge() { throw new NotSupportedException(); }
		public void SetSuper(IConfigurationComponent pSuper) { throw new NotSupportedException(); }
		public IConfigurationComponentIterator GetSubIterator() { throw new NotSupportedException(); }
		public void GetProfile(out int pProfile) { throw new NotSupportedException(); }
	}

	/// <summary>Walks the children or the attributes of a component; reading past the end fails with E_FAIL, as the client expects.</summary>
	sealed class ConfigIterator : IConfigurationComponentIterator, IConfigurationAttributeIterator
	{
		readonly XmlElement element;
		readonly bool attributes;
		int position;

		public ConfigIterator(XmlElement element, bool attributes)
		{
			this.element = element;
			this.attributes = attributes;
		}

		int Count { get { return attributes ? element.Attributes.Count : ConfigComponent.Children(element).Count; } }

		XmlNode Current
		{
			get
			{
				if (position >= Count)
					throw Server.Fail("End of iteration");
				return attributes ? element.Attributes[position] : ConfigComponent.Children(element)[position];
			}
		}

		public IConfigurationComponent Component { get { return new ConfigComponent((XmlElement)Current); } }
		public string value { get { return Current.Value; } }
		public string Name { get { return XmlConvert.DecodeName(Current.LocalName); } }
		public void Reset() { position = 0; }

		public void Next()
		{
			if (position >= Count)
				throw Server.Fail("End of iteration");
			position++;
		}
	}

	/// <summary>One entry of a settings menu (&lt;item&gt; or &lt;separator&gt;); items nested in an item form its submenu.</summary>
	sealed class MenuItem : IMenu
	{
		readonly XmlElement element;
		readonly CompassUserClass user;

		public MenuItem(XmlElement element, CompassUserClass user)
		{
			this.element = element;
			this.user = user;
		}

		internal static MenuItem First(XmlNode parent, CompassUserClass user)
		{
			List<XmlNode> children = ConfigComponent.Children((XmlElement)parent);
			return children.Count == 0 ? null : new MenuItem((XmlElement)children[0], user);
		}

		/// <summary>The item with the command id anywhere below a menu, or null.</summary>
		internal static XmlElement Find(XmlElement menu, int command)
		{
			return (XmlElement)menu.SelectSingleNode(".//item[@id='" + command + "']");
		}

		string Attribute(string name) { return element.GetAttribute(name); }

		public string Text { get { return user.Substitute(Attribute("text")); } }
		public string TooltipText { get { return user.Substitute(Attribute("tooltip")); } }
		public string CommandString { get { return Attribute("command"); } }
		public string Argument { get { return Attribute("arg"); } }
		public string BitmapName { get { return Attribute("bitmap"); } }
		public int CommandId { get { int id; return int.TryParse(Attribute("id"), out id) ? id : 0; } }
		public bool HasBitmap() { return BitmapName.Length > 0; }
		public bool HasTooltipText() { return Attribute("tooltip").Length > 0; }
		public bool IsSeparator() { return element.LocalName == "separator"; }
		public bool HasSubMenu() { return SubMenu != null; }
		public IMenu SubMenu { get { return First(element, user); } }
		public bool HasNext() { return Next != null; }

		public IMenu Next
		{
			get
			{
				XmlNode next = element.NextSibling;
				while (next != null && !(next is XmlElement))
					next = next.NextSibling;
				return next == null ? null : new MenuItem((XmlElement)next, user);
			}
		}
	}
}
