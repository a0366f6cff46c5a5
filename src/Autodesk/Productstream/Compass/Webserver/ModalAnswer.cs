namespace Autodesk.Productstream.Compass.Webserver
{
	/// <summary>
	/// The answer a modal window hands back to whoever waits for it (see ModalAnswerMethod).
	/// </summary>
	public class ModalAnswer
	{
	}
}
