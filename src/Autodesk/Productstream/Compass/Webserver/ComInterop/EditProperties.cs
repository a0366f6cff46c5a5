/*
 * Kinds of edit control for a field; the two EdtProp_ names reuse existing values.
 */
namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	public enum EditProperties
	{
		Label,
		Field,
		DropDownList,
		CheckBox,
		Image,
		EditDropDownList,
		Picture,
		EdtProp_Alpha = EditDropDownList,
		EdtProp_List = DropDownList
	}
}
