/*
 * DataGrid subclass that makes each data row post back when clicked and applies its own styling
 * pass when the control hierarchy is prepared. On ItemDataBound, the first control in a row's last
 * cell is cast to LinkButton and given an index-based ID. That button's postback script is placed
 * on the row's onClick. Init turns off column autogeneration, keeps view state on and sets the
 * header CSS class. PrepareControlHierarchy copies grid attributes and styles onto the inner table
 * and merges a row style per item type. It then applies per-column visibility and styles through
 * ApplyColumnStyle and GetStyle.
 */
using System;

using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;


namespace Autodesk.Productstream.Compass.Webserver.UI.WebControls
{
	/// <summary>
	/// Custom web data grid.
	/// </summary>
	public class WebGrid : DataGrid
	{
		public WebGrid()
		{
			ItemDataBound += new DataGridItemEventHandler(itemDataBound);
			Init += new EventHandler(Initialize);
        }

        /// <summary>
        /// The getters always report 0 whatever was assigned, while the setters still store the
        /// value in the base.
        /// </summary>
        public override int CellSpacing
        {
            get { return 0; }
            set { base.CellSpacing = value; }
        }

        public override int CellPadding
        {
            get { return 0; }
            set { base.CellPadding = value; }
        }

        protected virtual void itemDataBound(object sender, DataGridItemEventArgs e)
		{
			DataGridItem item = e.Item;
			ListItemType itemType = item.ItemType;

			//don't do anything for pager, header or footer
			if (itemType == ListItemType.Pager ||
				itemType == ListItemType.Header ||
				itemType == ListItemType.Footer)
			{
				return;
			}

			// Rows with no cells, or with an empty last cell, are left without a click handler.
			int count = item.Cells.Count;
			//there should always be cells
			if (count == 0)
			{
				return;
			}

			ControlCollection controls = item.Cells[count - 1].Controls;
			//there should always be controls
			if (controls.Count == 0)
			{
				return;
			}

			// This is a hard cast, so a first control that is not a LinkButton throws
			// InvalidCastException. The ID comes from ItemIndex, for example postbackButton_3 for
			// the fourth row, so each row's postback targets its own button.
			LinkButton button = (LinkButton)controls[0];
			//set id to index
			button.ID = "postbackButton_" + item.ItemIndex;
			//create postback script
			string script = Page.ClientScript.GetPostBackEventReference(button, String.Empty);
			//set onclick script
			item.Attributes["onClick"] = script;
		}

		private void Initialize(object sender, EventArgs e)
		{
			// With autogeneration off, Columns holds only the declared columns, which
			// ApplyColumnStyle relies on.
			this.AutoGenerateColumns = false;
			this.EnableViewState = true;
			this.HeaderStyle.CssClass = "header";
		}

		/// <summary>
		/// Every read writes the system highlight colors onto the base style, so any selected
		/// colors set elsewhere are overwritten.
		/// </summary>
		public override TableItemStyle SelectedItemStyle
		{
			get
			{
				TableItemStyle selected = base.SelectedItemStyle;
				selected.BackColor = Color.FromKnownColor(KnownColor.Highlight);
				selected.ForeColor = Color.FromKnownColor(KnownColor.HighlightText);
				return selected;
			}
		}

        protected override void PrepareControlHierarchy()
        {
            // If the datagrid uses default styles, initialize them here
            TableItemStyle selectedItemStyle = SelectedItemStyle;
            // There is nothing to style until the child table has been created.
            if (!HasControls() || Controls.Count == 0)
                return;

            // We have the Table Control Inside
            Table ctrlTable = (Controls[0] as Table);
            ctrlTable.CopyBaseAttributes(this);
            ctrlTable.ApplyStyle(base.ControlStyle);
            ctrlTable.Caption = this.Caption;
            ctrlTable.CaptionAlign = this.CaptionAlign;
            ctrlTable.Enabled = this.Enabled;

            // Built once at the first alternating row and reused for the rest.
            Style alternateItemStyle = null;

            foreach (DataGridItem gridItem in ctrlTable.Rows)
            {
                switch (gridItem.ItemType)
                {
                    case ListItemType.Item:
                        gridItem.MergeStyle(ItemStyle);
                        ApplyColumnStyle(gridItem.Cells, ListItemType.Item);
                        break;

                    case ListItemType.AlternatingItem:
                        if (alternateItemStyle == null)
                        {
                            if (AlternatingItemStyle != null)
                            {
                                // Copying AlternatingItemStyle after ItemStyle lets the
                                // alternating properties that are set override the item ones. For
                                // example, an alternating BackColor replaces the item BackColor
                                // while the item font carries over.
                                alternateItemStyle = new TableItemStyle();
                                alternateItemStyle.CopyFrom(ItemStyle);
                                alternateItemStyle.CopyFrom(AlternatingItemStyle);
                            }
                            else
                            {
                                alternateItemStyle = ItemStyle;
                            }
                        }
                        gridItem.MergeStyle(alternateItemStyle);
                        ApplyColumnStyle(gridItem.Cells, ListItemType.AlternatingItem);
                        break;

                    case ListItemType.EditItem:
                        gridItem.MergeStyle(EditItemStyle);
                        ApplyColumnStyle(gridItem.Cells, ListItemType.EditItem);
                        break;

                    case ListItemType.Footer:
                        // If ShowFooter is set to false, hide the footer
                        if (!ShowFooter)
                            gridItem.Visible = false;
                        else
                        {
                            if (FooterStyle != null)
                                gridItem.MergeStyle(FooterStyle);
                            ApplyColumnStyle(gridItem.Cells, ListItemType.Footer);
                        }
                        break;

                    case ListItemType.Header:
                        // If ShowHeader is set to false, hide the header
                        if (!ShowHeader)
                            gridItem.Visible = false;
                        else
                        {
                            if (HeaderStyle != null)
                                gridItem.MergeStyle(HeaderStyle);
                            ApplyColumnStyle(gridItem.Cells, ListItemType.Header);
                        }
                        break;

                    case ListItemType.SelectedItem:
                        // The SelectedItemStyle getter always returns a style, so this branch
                        // merges the highlight colors.
                        if (SelectedItemStyle != null)
                            gridItem.MergeStyle(SelectedItemStyle);
                        else
                            gridItem.MergeStyle(ItemStyle);
                        ApplyColumnStyle(gridItem.Cells, ListItemType.SelectedItem);
                        break;

                    case ListItemType.Separator:
                        ApplyColumnStyle(gridItem.Cells, ListItemType.Separator);
                        break;

                    // Pager rows receive only PagerStyle and no column styles.
                    case ListItemType.Pager:
                        gridItem.MergeStyle(PagerStyle);
                        break;
                }   // switch
            }   // foreach
        }


        private void ApplyColumnStyle(TableCellCollection cells, ListItemType type)
        {
            // Only the columns available in the Columns collection are considered.
            // For autogenerated columns, the column styles are already applied to the cells
            // by rendering it with column styles.

            // Merge the cells count to make
            // sure cells style aren't applied to dummy cells
            int cellCount = Math.Min(cells.Count, Columns.Count);

            if (cellCount <= 0)
                return;

            for (int i = 0; i < cellCount; i++)
            {
                Style columnStyle = null;
                TableCell gridCell = cells[i];
                DataGridColumn column = Columns[i];

                // For a hidden column, its cell is hidden instead of being styled.
                if (!column.Visible)
                {
                    gridCell.Visible = false;
                }
                else
                {
                    columnStyle = GetStyle(column, type);
                    if (columnStyle != null)
                        gridCell.MergeStyle(columnStyle);
                }
            }
        }

        /// <summary>
        /// Header and footer rows take the column's header and footer styles. Every other row type,
        /// including selected, edit and separator rows, takes the column's ItemStyle.
        /// </summary>
        private TableItemStyle GetStyle(DataGridColumn column, ListItemType type)
        {

            if (type == ListItemType.Header)
            {
                return column.HeaderStyle;
            }
            else if (type == ListItemType.Footer)
            {
                return column.FooterStyle;
            }
            else
            {
                return column.ItemStyle;
            }
        }
    }
}
