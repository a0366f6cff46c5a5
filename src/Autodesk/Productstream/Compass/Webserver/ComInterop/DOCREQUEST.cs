namespace Autodesk.Productstream.Compass.Webserver.ComInterop
{
	/// <summary>
	/// What a document column asks for: 0 download, 1 view, 2 upload.
	/// </summary>
	public enum DOCREQUEST
	{
		DOC_DOWNLOAD = 0,
		DOC_VIEW = 1,
		DOC_UPLOAD = 2
	}
}
