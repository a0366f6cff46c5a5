/*
 * Operations sent with view notifications; Delete starts at 1, so Insert, Update and
 * CheckObligatory follow as 2 to 4.
 */
namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	public enum NotifyOperator
	{
		Delete = 1,
		Insert,
		Update,
		CheckObligatory,
		Invalidate = 10,
		ShowMaster = 20,
		UpdateInternal = 103,
		LastActiveViewOnInsert = 1024,
		ForceRefresh = 1025,
		NotifyPageChanged = 1026
	}
}
