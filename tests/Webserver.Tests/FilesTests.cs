/*
 * Exercises the documents list's file features end to end over HTTP as the admin user: downloading
 * one record's document, or several as a zip, viewing inline, uploading into a record's container
 * directly or through the server's file dialog, and the per-row icons. Each test starts with Open,
 * which logs in and puts the list on page one. Select then posts the row clicks that set focus and
 * selection on the server. Command fetches a record's context-menu item, whose returned script
 * names the download or dialog URL to request next. Expected bytes come from the site's documents
 * folder, and expected messages from the server settings' text entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using static Webserver.Tests.SiteFixture;

namespace Webserver.Tests
{
	/// <summary>Documents: download one or several (zip), view, upload into a record's container, the rows' icons.</summary>
	[Collection("site")]
	public class FilesTests
	{
		readonly SiteFixture site;
		/// <summary>
		/// Folder under the fixture's work directory that holds the served files; responses and
		/// uploads are compared against it.
		/// </summary>
		readonly string documents;
		public FilesTests(SiteFixture site) { this.site = site; documents = Path.Combine(site.WorkDir, "documents"); }

		/// <summary>Logs in and opens the documents list on its first page.</summary>
		HttpClient Open(out HttpResponseMessage list)
		{
			var c = site.Client();
			Login(c, "admin", "admin");
			Get(c, "webpages/webpage.aspx");
			Get(c, "webpages/controlframe.aspx?stid=struct_0_1");
			list = Get(c, "webpages/list.aspx?stid=struct_0_1");
			string html = Html(list);
			// The list may open on another page for this user, so unless the pager already reads
			// page 1 the go-to-page box is posted with 1.
			if (!html.Contains("page 1 of"))
				list = PostBack(c, list, new Dictionary<string, string> { { InputName(html, "gotoPageTextBox"), "1" }, { InputName(html, "gotoPageButton"), "Go to page" } });
			return c;
		}

		static string RowTarget(HttpResponseMessage list, int key)
		{
			// The row's onclick names its postback target with mouseAction, and the next cell must
			// hold exactly the key followed by '<', so key 1006 never matches 10061. Only
			// clickable rows carry that onclick, so a row that is not on the page or has no
			// handler gives null.
			Match m = Regex.Match(Html(list), @"__doPostBack\(&#39;(pagegrid\$ctl\d+\$postbackButton_\d+)&#39;,mouseAction\)""[^>]*>\s*<td[^>]*>" + key + "<");
			return m.Success ? m.Groups[1].Value : null;
		}

		/// <summary>Clicks the first record's row, then control-clicks the others (a focused first row is left through another row).</summary>
		static void Select(HttpClient c, HttpResponseMessage list, params int[] keys)
		{
			// A null target means the first key's row cannot be clicked, as with the focused row,
			// so the first clickable row on the page is clicked to move focus away.
			if (RowTarget(list, keys[0]) == null)
				list = PostBack(c, list, new Dictionary<string, string> { { "__EVENTTARGET", Regex.Match(Html(list), @"pagegrid\$ctl\d+\$postbackButton_\d+").Value } });
			// The first key is a plain click with an empty argument, which replaces the selection;
			// later keys send controlclick to add to it. Each postback is built from the previous
			// response.
			for (int i = 0; i < keys.Length; i++)
				list = PostBack(c, list, new Dictionary<string, string> { { "__EVENTTARGET", RowTarget(list, keys[i]) }, { "__EVENTARGUMENT", i == 0 ? "" : "controlclick" } });
		}

		/// <summary>Runs the record's context-menu item and returns the page, with the scripts' \u0026 as &amp;.</summary>
		static string Command(HttpClient c, int recid, string item)
		{
			// The menu is asked for by record id, which these tests pair with the key minus 1000
			// (1006 gives 6). The item is found by its link text, and its href is HTML-decoded
			// before use.
			string menu = Html(Get(c, "webpages/contextmenu.aspx?stid=struct_0_1&special=&recid=" + recid + "&x=5&y=5"));
			string link = WebUtility.HtmlDecode(Regex.Match(menu, @"href=""([^""]*)""[^>]*>" + item + "</a>").Groups[1].Value);
			return Html(Get(c, "webpages/" + link)).Replace("\\u0026", "&");
		}

		static HttpResponseMessage Download(HttpClient c, string script)
		{
			// The command answers with a loadFrame call whose third argument is the download.aspx
			// URL; if the call is missing, the whole script becomes the failure message.
			Match load = Regex.Match(script, @"loadFrame\([^,]*,'[^']*','(download\.aspx\?[^']*)'\)");
			Assert.True(load.Success, script);
			return Get(c, "webpages/" + load.Groups[1].Value);
		}

		static byte[] Bytes(HttpResponseMessage r) { return r.Content.ReadAsByteArrayAsync().Result; }

		/// <summary>
		/// Reads a message text by id from the server's settings XML, so expectations follow
		/// whatever wording that file holds.
		/// </summary>
		string Text(string id) { return site.Xml("../stubs/Compass2000Server/server-settings.xml").SelectSingleNode("//text[@id='" + id + "']").InnerText; }

		/// <summary>The entries of a zip (local headers with sizes, stored or deflated).</summary>
		static Dictionary<string, byte[]> Unzip(byte[] zip)
		{
			var files = new Dictionary<string, byte[]>();
			// Walks the local headers in order from offset 0 and stops at the first four bytes
			// that are not the local-header signature.
			for (int p = 0; BitConverter.ToInt32(zip, p) == 0x04034b50; )
			{
				// Offsets follow the ZIP local header: compressed size at 18, name length at 26,
				// extra-field length at 28. Data starts after the 30-byte header, the name and the
				// extra field, so a 13-byte name and no extra field at p=0 give start 43.
				int size = BitConverter.ToInt32(zip, p + 18), name = BitConverter.ToInt16(zip, p + 26), start = p + 30 + name + BitConverter.ToInt16(zip, p + 28);
				Stream data = new MemoryStream(zip, start, size), output = new MemoryStream();
				(BitConverter.ToInt16(zip, p + 8) == 8 ? new DeflateStream(data, CompressionMode.Decompress) : data).CopyTo(output);
				files[Encoding.UTF8.GetString(zip, p + 30, name)] = ((MemoryStream)output).ToArray();
				// The next header follows straight after this entry's compressed data.
				p = start + size;
			}
			return files;
		}

		[Fact]
		public void DownloadTheFocusedRecordsDocument()
		{
			HttpResponseMessage list;
			var c = Open(out list);
			Select(c, list, 1006);
			// With a single record selected, the document comes back as its own file rather than
			// as a zip.
			var r = Download(c, Command(c, 6, "Download document"));
			Assert.Equal(File.ReadAllBytes(Path.Combine(documents, "bolt_torque.xls")), Bytes(r));
			Assert.Equal("attachment", r.Content.Headers.ContentDisposition.DispositionType);
			Assert.Equal("bolt_torque.xls", r.Content.Headers.ContentDisposition.FileName.Trim('"'));
			Assert.Equal(site.Xml("mimetypes.config").SelectSingleNode("//xls/@mimetype").Value, r.Content.Headers.ContentType.MediaType);
			// A request that names a file by relative path instead of by record answers 404.
			Assert.Equal(HttpStatusCode.NotFound, Get(c, "webpages/download.aspx?file=../documents/axle_spec.txt&alias=x.txt").StatusCode);
		}

		[Fact]
		public void MissingDocumentGivesTheAlert()
		{
			HttpResponseMessage list;
			var c = Open(out list);
			Select(c, list, 1004);
			string script = Command(c, 4, "Download document");
			// The alert joins two message texts with an escaped \n. In the second text,
			// $(origfile) is replaced by the missing file's full path under the documents folder.
			Assert.Contains("alert('" + Text("TxMSG1850") + "\\n" + Text("TxMSG1797").Replace("$(origfile)", Path.Combine(documents, "bearings.pdf")), script);
		}

		[Fact]
		public void DownloadThreeSelectedRecordsAsZip()
		{
			HttpResponseMessage list;
			var c = Open(out list);
			// Three selected records come back as one zip; the selection order does not matter
			// because the entry names are sorted before comparing.
			Select(c, list, 1002, 1001, 1003);
			var r = Download(c, Command(c, 2, "Download document"));
			Assert.Equal("application/zip", r.Content.Headers.ContentType.MediaType);
			Assert.EndsWith(".zip", r.Content.Headers.ContentDisposition.FileName.Trim('"'));
			var files = Unzip(Bytes(r));
			Assert.Equal(new[] { "axle_spec.txt", "gearbox_instructions.pdf", "pump_housing.dwg" }, files.Keys.OrderBy(k => k));
			foreach (var file in files)
				Assert.Equal(File.ReadAllBytes(Path.Combine(documents, file.Key)), file.Value);
		}

		[Fact]
		public void ViewADocumentInANewWindow()
		{
			HttpResponseMessage list;
			var c = Open(out list);
			Select(c, list, 1002);
			// The command's script opens download.aspx in a window whose name ends in digits.
			Match open = Regex.Match(Command(c, 2, "View document in a new window"), @"openWindow\('(download\.aspx\?[^']*)', 'fileviewing\d+', 'scrollbars=yes'\)");
			Assert.True(open.Success);
			var r = Get(c, "webpages/" + open.Groups[1].Value);
			Assert.Equal("inline", r.Content.Headers.ContentDisposition.DispositionType);
			Assert.Equal("application/pdf", r.Content.Headers.ContentType.MediaType);
			Assert.Equal(File.ReadAllBytes(Path.Combine(documents, "gearbox_instructions.pdf")), Bytes(r));
			// The plain View document item serves the same bytes, through a loadFrame download.
			Assert.Equal(Bytes(r), Bytes(Download(c, Command(c, 2, "View document"))));
		}

		/// <summary>The page's hidden fields and a file posted as the field, as multipart form data.</summary>
		static MultipartFormDataContent Form(HttpClient c, string page, string field, string name, byte[] data)
		{
			var form = new MultipartFormDataContent();
			// Hidden fields are copied from a fresh GET of the page, so the server sees a postback
			// of that page.
			foreach (var hidden in HiddenFields(Html(Get(c, page))))
				form.Add(new StringContent(hidden.Value), hidden.Key);
			var file = new ByteArrayContent(data);
			// Name and file name are quoted by hand, the way browsers write form-data parts.
			file.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"" + field + "\"", FileName = "\"" + name + "\"" };
			form.Add(file);
			return form;
		}

		static string Upload(HttpClient c, string page, string name, byte[] data)
		{
			var form = Form(c, page, "fileInput", name, data);
			// The submit button's name and value are posted as well, so the page handles the post
			// as a press of Upload.
			form.Add(new StringContent("Upload"), "submit");
			return WebUtility.HtmlDecode(Html(c.PostAsync(page, form).Result));
		}

		[Fact]
		public void UploadIntoTheContainerThenDownloadIt()
		{
			HttpResponseMessage list;
			var c = Open(out list);
			// recid 29 with dnr=1 addresses one record's document container, whose file is
			// release_notes.txt in the documents folder.
			string page = "webpages/uploadfile.aspx?stid=struct_0_1&recid=29&dnr=1", path = Path.Combine(documents, "release_notes.txt");
			// The ticks make the content differ from any earlier run, so the later equality proves
			// this upload wrote the file.
			byte[] data = Encoding.UTF8.GetBytes("Software release notes 2.5\n- Uploaded " + DateTime.Now.Ticks + "\n");
			// An empty name with no bytes gets one message. A .pdf name gets another and leaves
			// the file untouched. A .txt name, even one with a space, is stored and closes the
			// window.
			Assert.Contains(Text("TxGUIW169"), Upload(c, page, "", new byte[0]));
			Assert.Contains(Text("TxGUIW200"), Upload(c, page, "notes.pdf", data));
			Assert.NotEqual(data, File.ReadAllBytes(path));
			Assert.Contains("self.close();", Upload(c, page, "my notes.txt", data));
			Assert.Equal(data, File.ReadAllBytes(path));
			// The same bytes come back through download.aspx addressed by folder, record and
			// document number.
			Assert.Equal(data, Bytes(Get(c, "webpages/download.aspx?folder=DOCUMENTS&recid=29&dnr=1")));

			// A zip archive brings the file in it with the container's extension.
			var zip = new MemoryStream();
			// leaveOpen keeps the stream usable after the archive is disposed; disposing writes
			// the archive's directory, so ToArray runs only after the using blocks.
			using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
			using (var entry = archive.CreateEntry("notes/release_notes.txt").Open())
				entry.Write(data, 0, 3);
			var form = Form(c, page, "fileInput", "notes.zip", zip.ToArray());
			((ByteArrayContent)form.Last()).Headers.ContentType = new MediaTypeHeaderValue("application/x-zip-compressed");
			form.Add(new StringContent("Upload"), "submit");
			Assert.Contains("self.close();", Html(c.PostAsync(page, form).Result));
			// The entry was stored under the container's own file name, even though it sat in a
			// folder inside the archive.
			Assert.Equal(data.Take(3), File.ReadAllBytes(path));
		}

		[Fact]
		public void UploadThroughTheServersFileDialog()
		{
			HttpResponseMessage list;
			var c = Open(out list);
			Select(c, list, 1007);
			// The Upload document item's script calls openWindowElement with the dialog's stid as
			// its first argument.
			string dialog = "webpages/filedialog.aspx?stid=" + Regex.Match(Command(c, 7, "Upload document..."), @"openWindowElement\('([^']*)'").Groups[1].Value;
			byte[] data = Encoding.UTF8.GetBytes("cable routing " + DateTime.Now.Ticks);
			var form = Form(c, dialog, "file", "routing.dwg", data);
			// The reply loads a frame, and the file lands under the record's name,
			// cable_routing.dwg, not under the uploaded routing.dwg.
			form.Add(new StringContent("1"), "answer");
			Assert.Contains("loadFrame(", Html(c.PostAsync(dialog, form).Result));
			Assert.Equal(data, File.ReadAllBytes(Path.Combine(documents, "cable_routing.dwg")));
		}

		[Fact]
		public void RowIconsOnlyForExistingDocumentsAndEachLeadsToItsPage()
		{
			HttpResponseMessage list;
			var c = Open(out list);
			// Data rows are those whose first cell is a number, which skips header and pager rows;
			// page one holds ten.
			var rows = Regex.Matches(Html(list), @"<tr [^>]*>\s*(<td[^>]*>\d+</td>.*?)</tr>", RegexOptions.Singleline).Cast<Match>().ToList();
			Assert.Equal(10, rows.Count);
			foreach (Match row in rows)
			{
				// Cells follow the column order key, title, pages, created, status, file, so index
				// 4 is the status and 5 the file name.
				string[] cells = Regex.Matches(row.Groups[1].Value, @"<td[^>]*>(.*?)</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
				var icons = Regex.Matches(row.Value, @"<img src=""[^""]*/(\w+)\.gif").Cast<Match>().Select(m => m.Groups[1].Value);
				// The download and view icons appear only when the named file exists on disk, and
				// the upload icon appears for every status except obsolete, in that order.
				var expected = (File.Exists(Path.Combine(documents, cells[5])) ? new[] { "downloadfile", "viewfile" } : new string[0])
					.Concat(cells[4] == "obsolete" ? new string[0] : new[] { "uploadfile" });
				Assert.Equal(expected, icons);
			}
			string pump = rows.Single(r => r.Value.Contains(">1001</td>")).Value;
			// Each icon's href wraps a script; the page URL is cut from the .aspx name up to the
			// first quote, giving download, view and upload in that order.
			var links = Regex.Matches(pump, @"<a href=""([^""]*)""").Cast<Match>().Select(m => "webpages/" + Regex.Match(WebUtility.HtmlDecode(m.Groups[1].Value), @"\w+\.aspx\?[^']*").Value).ToArray();
			byte[] file = File.ReadAllBytes(Path.Combine(documents, "pump_housing.dwg"));
			var download = Get(c, links[0]);
			Assert.Equal("attachment", download.Content.Headers.ContentDisposition.DispositionType);
			Assert.Equal(file, Bytes(download));
			var view = Get(c, links[1]);
			Assert.Equal("inline", view.Content.Headers.ContentDisposition.DispositionType);
			Assert.Equal(file, Bytes(view));
			// The third link opens the upload page with its file input.
			Assert.Matches(@"<input name=""fileInput""[^>]*type=""file""", Html(Get(c, links[2])));
		}
	}
}
