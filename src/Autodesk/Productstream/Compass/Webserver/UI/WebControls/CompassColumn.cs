using System.Web.UI.WebControls;
using Autodesk.Productstream.Compass.Webserver.Application;

namespace Autodesk.Productstream.Compass.Webserver.UI.WebControls
{
	/// <summary>
	/// Grid column of one list field: its header, width and the text box where the user types
	/// the field's search criteria.
	/// </summary>
	public class CompassColumn : BoundColumn
	{
		private ListElement.Field _field;
		private TextBox _criteriaControl = new TextBox();

		public CompassColumn(ListElement.Field field, ListElement listElement)
		{
			_field = field;
			HeaderText = field.Caption;
			if (field.Width > 0)
			{
				ItemStyle.Width = Unit.Pixel(field.Width);
			}
			_criteriaControl.ID = "criteria_" + listElement.Fields.IndexOf(field);
			_criteriaControl.Width = Unit.Percentage(100);
			_criteriaControl.Enabled = field.IsFilterable;
			field.CriteriaControl = _criteriaControl;
		}

		public string CriteriaText
		{
			set
			{
				_criteriaControl.Text = value;
				_field.CriteriaText = value;
			}
		}

		/// <summary>
		/// "true" or "false" while a search applies the filters, empty otherwise; with no choice
		/// the grid's default decides.
		/// </summary>
		public string IsStartsWith
		{
			get { return _field.IsStartsWith; }
			set { _field.IsStartsWith = value; }
		}

		/// <summary>
		/// The grid applies its default through its contains/starts-with list; the column keeps no copy.
		/// </summary>
		public bool IsDefaultStartsWith
		{
			set { }
		}

		public WebControl CriteriaControl
		{
			get { return _criteriaControl; }
		}

		public int CriteriaWidth
		{
			get { return _field.Width; }
		}
	}
}
