/*
 * Describes how one field is shown and edited. Only FieldValue and BackColor can be set; the
 * caption, edit control kind, colors, font and obligatory flag are all read-only.
 */
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;

namespace Autodesk.Productstream.Compass.Webserver.Configuration.WebViews {
	public interface IWebField {
		string EditFormat {get;}
		string Description {get;}
		string Caption {get;}
		Autodesk.Productstream.Compass.Webserver.ComInterop.EditProperties EditProperty {get;}
		int FieldType {get;}
		string FieldValue {get; set;}
		Color BackColor {get;set;}
		Color TextColor {get;}
		FontInfo Font{get;}
		string HeaderPicture {get;}
		bool IsObligatory {get;}
		int BorderStyle {get;}
	}
}
