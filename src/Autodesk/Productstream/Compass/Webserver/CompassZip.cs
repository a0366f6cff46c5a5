using System.IO;
using Autodesk.Productstream.Compass.Webserver.ComInterop;

namespace Autodesk.Productstream.Compass.Webserver
{
	/// <summary>
	/// Writes files into a zip download; each file becomes an entry under its own name.
	/// </summary>
	public class CompassZip
	{
		private WebUser _user;

		public CompassZip(WebUser user)
		{
			_user = user;
		}

		/// <summary>
		/// Adds sourcePath/fileName as the entry fileName (a rooted fileName by its name alone); a
		/// file that cannot be read is logged and left out.
		/// </summary>
		public void WriteFileToZip(string fileName, string sourcePath, java.util.zip.ZipOutputStream zipStream)
		{
			try
			{
				byte[] content = File.ReadAllBytes(Path.Combine(sourcePath, fileName));
				zipStream.putNextEntry(new java.util.zip.ZipEntry(Path.IsPathRooted(fileName) ? Path.GetFileName(fileName) : fileName));
				zipStream.write(content, 0, content.Length);
				zipStream.closeEntry();
			}
			catch (IOException exception)
			{
				GlobalFunctions.logError(_user, "Could not add " + fileName + " to the zip file", exception);
			}
		}
	}
}
