/*
 * Turns each row's bound value into icon markup for one document slot of a record. The value is
 * read as a record id, the record is looked up in the folder, and a switch expression built from
 * the request kind and file number is evaluated against that record. Only a TRUE result, compared
 * without regard to case, returns the icon link; every other outcome leaves the cell empty.
 */
using System;
using System.Web.UI.WebControls;
using Autodesk.Productstream.Compass.Webserver.ComInterop;

namespace Autodesk.Productstream.Compass.Webserver.UI.WebControls
{
	/// <summary>
	/// Hyperlink column showing a download, view or upload icon for a record's document.
	/// </summary>
	public class CompassFileColumn : HyperLinkColumn
	{
		/// <summary>
		/// When null, every cell renders empty.
		/// </summary>
		protected IWebFolder	columnFolder;
		protected int			fileNumber;
		
		// documentRequest = 0 => download
		// documentRequest = 1 => view
		// documentRequest = 2 => upload

		protected int documentRequest = (int) DOCREQUEST.DOC_VIEW; 
		protected string iconName = "";

		public CompassFileColumn(IWebFolder folder, int fileNr, int docRequest) 
		{
			columnFolder = folder;
			fileNumber = fileNr;
			documentRequest = docRequest;

			// Any request value other than upload or view gets the download icon here, yet
			// FormatDataTextValue returns empty for such values.
			switch (documentRequest)
			{
				case (int) DOCREQUEST.DOC_UPLOAD:
					iconName = "uploadfile.gif";
					break;
				case (int) DOCREQUEST.DOC_VIEW:
					iconName = "viewfile.gif";
					break;
				default:
					iconName = "downloadfile.gif";
					break;
			}

		}

		/// <summary>
		/// Mono's HyperLinkColumn gives the selected row's cell no link; it gets one like any row.
		/// </summary>
		public override void InitializeCell(TableCell cell, int columnIndex, ListItemType itemType)
		{
			base.InitializeCell(cell, columnIndex, itemType == ListItemType.SelectedItem ? ListItemType.Item : itemType);
		}

		protected override string FormatDataTextValue(object dataTextValue) 
		{
			int recordid = -1;
			try
			{
				recordid = Convert.ToInt32 (dataTextValue);
			}
			catch (Exception)
			{
				GlobalFunctions.logError (columnFolder == null ? null : columnFolder.User, 
					String.Format 
					("FormatDataTextValue.SpecialColumn.cs: value {0} cannot be converted to int", 
					dataTextValue.ToString ()));
			}
			// A failed conversion leaves recordid at -1, and a null value converts to 0, so both
			// fall into the "ids of zero or below count as no record" case.
			if (columnFolder == null || recordid <=0)
				return string.Empty;

			IWebRecord wr = columnFolder.GetRecordAtRecId (recordid);
			if (wr == null)
				return "";

			string str = "#(==";
			switch (this.documentRequest)
			{
				case (int) DOCREQUEST.DOC_UPLOAD:
					str += "Upload";
					break;
				case (int) DOCREQUEST.DOC_DOWNLOAD:
					str += "Download";
					break;
				case (int) DOCREQUEST.DOC_VIEW:
					str += "View";
					break;
				default:
					return "";
			}

			string fnstr = System.Convert.ToString(this.fileNumber);
			// For file 2 and a view request this builds #(==ViewDOC2_Active && docexist(2)), while
			// an upload request skips the docexist check and gives #(==UploadDOC2_Active).
			str = str + "DOC" + fnstr + "_Active";
			if (this.documentRequest != (int)DOCREQUEST.DOC_UPLOAD)
				str = str + " && docexist(" + fnstr + ")";
			str += ")";

			fnstr = GlobalFunctions.SubstituteWithSwitchIdentity (wr, str);

			bool showIcon = (string.Compare(fnstr, "TRUE", true) == 0);

			if (!showIcon)
				return "";

			WebUser wu						= columnFolder.User;
			// The icon URL first goes through the base formatting, which applies the column's data
			// text format string, and then through full substitution with record, folder and user.
			fnstr = GlobalFunctions.substituteComplete (base.FormatDataTextValue (Utils.getWebImageUrl (iconName, this.Owner.Page)), wr, columnFolder, wu);
			return fnstr;
		}

	}
}
