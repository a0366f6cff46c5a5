using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Web.UI.WebControls;
using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.ComInterop;

namespace Autodesk.Productstream.Compass.Webserver.Configuration.WebViews
{
	/// <summary>
	/// A view that shows its folder's records as a list. The child component FIELDS holds one
	/// component per column; sort order and colours are attributes of the view.
	/// </summary>
	public class ListView : ContentView
	{
		public static string GuiID = "{6A1C3F52-8D3B-4E8A-9B0E-2C6F1D7A4E10}";
		private List<Field> _fields;

		public ListView(WebConfigurationComponent component, WebUser user)
			: base(component, user)
		{
			ElementType = typeof(ListElement);
		}

		public IList<Field> Fields
		{
			get
			{
				if (_fields == null)
				{
					_fields = new List<Field>();
					WebConfigurationComponent fields = GetChildComponent("FIELDS", false);
					if (fields != null)
					{
						WebConfigurationComponentIterator iterator = fields.GetComponentIterator(true);
						iterator.Reset();
						try
						{
							for (WebConfigurationComponent field = iterator.Component; field != null; field = iterator.Component)
							{
								_fields.Add(new Field(this, field));
								iterator.Next();
							}
						}
						catch (System.Runtime.InteropServices.COMException ex)
						{
							// The iterator signals its end with this code, as in ContainerView.
							if (ex.ErrorCode != ErrorCodes.IteratorComponentIsNull)
								throw;
						}
						_fields.Sort(delegate(Field a, Field b) { return a.Position.CompareTo(b.Position); });
					}
				}
				return _fields;
			}
		}

		public string DBOrder
		{
			get { return GetString("DBOrder", string.Empty); }
			set { GlobalFunctions.setString(this, "DBOrder", value); }
		}

		public bool IsAscendandingSortOrder
		{
			get { return GetString("DBOrderDirection", "ASC") != "DESC"; }
			set { GlobalFunctions.setString(this, "DBOrderDirection", value ? "ASC" : "DESC"); }
		}

		public Color TextColor { get { return GlobalFunctions.getColor(this, "TextColor", Color.Black); } }
		public Color BackColor { get { return GlobalFunctions.getColor(this, "BackColor", Color.White); } }
		public Color GridColor { get { return GlobalFunctions.getColor(this, "GridColor", Color.Silver); } }
		public Color ActiveFilterHeaderTextColor { get { return GlobalFunctions.getColor(this, "ActiveFilterHeaderTextColor", Color.Empty); } }
		public Color ActiveFilterHeaderColor { get { return GlobalFunctions.getColor(this, "ActiveFilterHeaderColor", Color.Empty); } }

		public GridLines GridLines
		{
			get { return (GridLines)Enum.Parse(typeof(GridLines), GetString("GridLines", "Both"), true); }
		}

		public interface IField
		{
			string getFieldValue(IWebFolder folder);
			void deleteFilter(string structureString);
		}

		/// <summary>
		/// One configured column. Its filters are kept per structure string (the list's place in
		/// the window tree) in the stored form that parser reads back: "1;" then per token
		/// operator, url-encoded value and sensitive flag, each later token led by its AND (1) or
		/// OR (0) combination, every value ended by ';'.
		/// </summary>
		public class Field : IField, IWebField
		{
			private ListView _view;
			private WebConfigurationComponent _component;
			private Dictionary<string, string> _filters = new Dictionary<string, string>();
			private Color _backColor = Color.Empty;

			public Field(ListView view, WebConfigurationComponent component)
			{
				_view = view;
				_component = component;
			}

			public WebControl CriteriaControl;
			public string CriteriaText;
			public string IsStartsWith = string.Empty;

			public int Width { get { return GlobalFunctions.getInt(_component, "Width", 0); } }
			public int Position { get { return GlobalFunctions.getInt(_component, "Position", 0); } }
			public int NumLines { get { return GlobalFunctions.getInt(_component, "NumLines", 1); } }
			public string Caption { get { return GlobalFunctions.TryGetString(_component, "Caption", _component.Name); } }
			public string Description { get { return GlobalFunctions.TryGetString(_component, "Description", string.Empty); } }
			public string EditFormat { get { return GlobalFunctions.TryGetString(_component, "EditFormat", string.Empty); } }
			public int FieldType { get { return GlobalFunctions.getInt(_component, "FieldType", 0); } }
			public string HeaderPicture { get { return GlobalFunctions.TryGetString(_component, "HeaderPicture", string.Empty); } }
			public bool IsObligatory { get { return GlobalFunctions.getBool(_component, "Obligatory", false); } }
			public Color TextColor { get { return GlobalFunctions.getColor(_component, "TextColor", Color.Empty); } }
			public int BorderStyle { get { return GlobalFunctions.getInt(_component, "BorderStyle", 0); } }
			public FontInfo Font { get { return GlobalFunctions.getFont(_component, "Font", null); } }

			public EditProperties EditProperty
			{
				get { return (EditProperties)Enum.Parse(typeof(EditProperties), GlobalFunctions.TryGetString(_component, "EditProperty", "Field"), true); }
			}

			public Color BackColor
			{
				get { return _backColor.IsEmpty ? GlobalFunctions.getColor(_component, "BackColor", Color.Empty) : _backColor; }
				set { _backColor = value; }
			}

			/// <summary>
			/// The field as a substitution variable, e.g. #TITLE.
			/// </summary>
			public string FieldValue
			{
				get { return GlobalFunctions.TryGetString(_component, "FieldValue", "#" + _component.Name); }
				set { GlobalFunctions.setString(_component, "FieldValue", value); }
			}

			public string getFieldValue(IWebFolder folder)
			{
				return FieldValue;
			}

			public bool hasFilter(string structureString)
			{
				return _filters.ContainsKey(structureString);
			}

			/// <summary>
			/// The stored filter, read back by parser. With createNew the filter comes from the
			/// criteria typed into the column's criteria box instead, through CriteriaParser; no
			/// criteria give no filter. An expression the grammar rejects throws.
			/// </summary>
			public IFilter getFilter(string structureString, bool createNew, ListElement list)
			{
				string stored;
				ListElement.Field listField = list == null ? null : list.Fields[_view.Fields.IndexOf(this)];
				if (createNew)
				{
					TextBox criteria = CriteriaControl as TextBox;
					string text = criteria == null ? string.Empty : criteria.Text.Trim();
					if (text.Length == 0)
						return null;
					CriteriaParser criteriaParser = new CriteriaParser(new CriteriaScanner(text, listField is ListElement.DateField));
					criteriaParser.Field = listField;
					criteriaParser.parse();
					stored = criteriaParser.FilterString;
				}
				else if (!_filters.TryGetValue(structureString, out stored))
				{
					return null;
				}

				Filter filter = new Filter();
				Filter.PutIntoThreadContext(filter);
				new parser(new FilterStringScanner(stored)).parse();
				filter.IsActive = true;
				// A plain word means "contains"; the search panel's "starts with" turns it into
				// that operator on text columns.
				if (createNew && IsStartsWith == "true" && listField is ListElement.StringField)
				{
					foreach (IFilterToken token in filter)
					{
						if (token.Operator == (int)ListElement.StringOperator.Contains)
							token.Operator = (int)ListElement.StringOperator.Starts;
					}
				}
				return filter;
			}

			public IFilter getActiveFilter(string structureString, bool createNew, ListElement list)
			{
				IFilter filter = getFilter(structureString, createNew, list);
				return filter != null && filter.IsActive ? filter : null;
			}

			public IFilter getInactiveFilter(string structureString, bool createNew, ListElement list)
			{
				IFilter filter = getFilter(structureString, createNew, list);
				return filter != null && !filter.IsActive ? filter : null;
			}

			public void setFilter(IFilter filter, string structureString)
			{
				string stored = "1;";
				bool isFirst = true;
				foreach (IFilterToken token in filter)
				{
					stored += token.ToString(isFirst);
					isFirst = false;
				}
				_filters[structureString] = stored;
			}

			public void deleteFilter(string structureString)
			{
				_filters.Remove(structureString);
			}

			public interface IFilterToken
			{
				string Value { get; set; }
				int Operator { get; set; }
				bool IsSensitive { get; set; }
				bool IsAndCombination { get; set; }
				string ToString(bool isFirst);
			}

			public interface IFilter : IEnumerable<IFilterToken>
			{
				bool IsActive { get; set; }
			}

			/// <summary>
			/// The stored form of a column filter: an active flag and its tokens.
			/// </summary>
			public class Filter : IFilter
			{
				[ThreadStatic]
				private static Filter _threadFilter;
				public List<IFilterToken> Tokens = new List<IFilterToken>();
				private bool _isActive;

				public bool IsActive
				{
					get { return _isActive; }
					set { _isActive = value; }
				}

				/// <summary>
				/// Hands a filter to code running later on this thread (the stored-filter parser).
				/// </summary>
				public static void PutIntoThreadContext(Filter filter)
				{
					_threadFilter = filter;
				}

				public static Filter RemoveFromThreadContext()
				{
					Filter filter = _threadFilter;
					_threadFilter = null;
					return filter;
				}

				public void CreateToken()
				{
					Tokens.Add(new FilterToken());
				}

				public IEnumerator<IFilterToken> GetEnumerator()
				{
					return Tokens.GetEnumerator();
				}

				IEnumerator IEnumerable.GetEnumerator()
				{
					return GetEnumerator();
				}
			}

			private class FilterToken : IFilterToken
			{
				private string _value = string.Empty;
				private int _operator;
				private bool _isSensitive;
				private bool _isAndCombination;

				public string Value { get { return _value; } set { _value = value; } }
				public int Operator { get { return _operator; } set { _operator = value; } }
				public bool IsSensitive { get { return _isSensitive; } set { _isSensitive = value; } }
				public bool IsAndCombination { get { return _isAndCombination; } set { _isAndCombination = value; } }

				public override string ToString()
				{
					return ToString(false);
				}

				/// <summary>
				/// The stored form: combination (not for the first token), operator, url-encoded
				/// value and the sensitive flag, each ended by ';'.
				/// </summary>
				public string ToString(bool isFirst)
				{
					return (isFirst ? string.Empty : (IsAndCombination ? "1;" : "0;")) + Operator + ";"
						+ System.Web.HttpUtility.UrlEncode(Value) + ";" + (IsSensitive ? "1;" : "0;");
				}
			}
		}
	}
}
