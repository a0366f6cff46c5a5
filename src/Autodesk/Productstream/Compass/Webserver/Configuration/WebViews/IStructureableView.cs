/*
 * Tree display settings for a view: the element bitmap and text, plus where and order strings used
 * for its children.
 */
namespace Autodesk.Productstream.Compass.Webserver.Configuration.WebViews
{
	public interface IStructureableView
	{
		string ElementBitmap {get;}
		string ElementText {get;}
		string ChildDBWhere {get;}
		string ChildDBOrder {get;}
	}
}
