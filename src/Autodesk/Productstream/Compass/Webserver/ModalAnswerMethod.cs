/*
 * Callback that receives a modal answer together with its sender.
 */
namespace Autodesk.Productstream.Compass.Webserver
{
	public delegate void ModalAnswerMethod(object sender, ModalAnswer answer);
}
