using System;
using System.IO;
using System.Web;
using Autodesk.Productstream.Compass.Webserver.ComInterop;

namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
	/// <summary>
	/// download.aspx?file=&amp;alias=: sends a file of the session's download folder, under the alias,
	/// with the MIME type mimetypes.config gives its extension; no other file is served. With
	/// folder, recid and dnr instead (the document columns), the record's document
	/// #(DTY:CONTAINER&lt;dnr&gt;) is first copied there; view=1 shows it inline instead of saving it.
	/// </summary>
	public class DownloadPage : BasePage
	{
		protected override void LoadPage(object sender, EventArgs e)
		{
			Controls.Clear();
			string file = Request.QueryString["file"], alias = Request.QueryString["alias"];
			if (file == null)
			{
				IWebRecord record = WebUser.GetFolder(Request.QueryString["folder"]).GetRecordAtRecId(Convert.ToInt32(Request.QueryString["recid"]));
				string source = record.Substitute("#(DTY:CONTAINER" + Convert.ToInt32(Request.QueryString["dnr"]) + ")");
				ClientFileStream stream = new ClientFileStream(WebUser, PhysicalDownloadDirectory, this);
				ClientFileStream.Values result;
				file = stream.Prepare("\"" + source + "\"", out result);
				if (result != ClientFileStream.Values.Successfull)
				{
					Response.Write("<script>alert('" + HttpUtility.JavaScriptStringEncode(stream.Messages) + "');</script>");
					return;
				}
				alias = Path.GetFileName(source);
			}
			string path = Path.Combine(PhysicalDownloadDirectory, Path.GetFileName(file));
			if (!File.Exists(path))
			{
				Response.StatusCode = 404;
				return;
			}
			Utils.setContentType(Context, path);
			Response.AppendHeader("Content-Disposition", (Request.QueryString["view"] == "1" ? "inline" : "attachment")
				+ "; filename=\"" + Path.GetFileName(alias ?? file).Replace("\"", "") + "\"");
			Response.TransmitFile(path);
		}
	}
}
