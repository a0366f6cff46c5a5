using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Xunit;
using static Webserver.Tests.SiteFixture;

namespace Webserver.Tests
{
	/// <summary>Error page, error log, session end, request tracing and the admin trace page.</summary>
	[Collection("site")]
	public class ErrorsAndTracingTests
	{
		readonly SiteFixture site;
		readonly string errlog, serverLog;
		public ErrorsAndTracingTests(SiteFixture site)
		{
			this.site = site;
			errlog = Path.Combine(site.WorkDir, "errlog.err");
			serverLog = Path.Combine(site.WorkDir, "server.log");
		}

		string Text(string id) { return site.Xml("../stubs/Compass2000Server/server-settings.xml").SelectSingleNode("//text[@id='" + id + "']").InnerText; }

		/// <summary>Runs a bash script and returns what it printed (not read when it leaves servers running: they inherit the pipe).</summary>
		static string Sh(string script, bool output = true)
		{
			var p = Process.Start(new ProcessStartInfo("bash") { RedirectStandardInput = true, RedirectStandardOutput = output, UseShellExecute = false });
			p.StandardInput.Write(script);
			p.StandardInput.Close();
			string text = output ? p.StandardOutput.ReadToEnd() : null;
			p.WaitForExit();
			return text;
		}

		static long Size(string file) { return File.Exists(file) ? new FileInfo(file).Length : 0; }

		/// <summary>What a log got after its first <paramref name="from"/> bytes; UTF-16 lines and ASCII both read as text.</summary>
		static string Added(string file, long from)
		{
			byte[] all = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
			return Encoding.GetEncoding(28591).GetString(all, (int)from, all.Length - (int)from).Replace("\0", "");
		}

		/// <summary>The database connections that the stand-in's users hold (application name "user #n", with the backend's pid).</summary>
		string[] Connections()
		{
			return Sh(string.Format("PGPASSWORD='{0}' psql -h {1} -p {2} -U {3} -d {4} -tAc \"SELECT application_name || ' ' || pid FROM pg_stat_activity WHERE application_name LIKE 'user #%'\"",
				site.Setting("DB_PASSWORD"), site.Setting("PGHOST"), site.Setting("PGPORT"), site.Setting("DB_USER"), site.Setting("DB_NAME"))).Split('\n');
		}

		[Fact]
		public void ErrorPageShowsTheMessageWithTheLogoutLink()
		{
			var c = site.Client();
			Login(c, "user", "user");
			string html = Html(Get(c, "webpages/message.aspx?errorMessage=" + Uri.EscapeDataString("File <a.txt> was not saved")));
			Assert.Contains(">File &lt;a.txt&gt; was not saved<", html);
			Assert.Contains(">" + Text("TxGUIW113") + "<", html);
			Assert.Contains("href=\"../logout.aspx\"", html);
		}

		[Fact]
		public void FailingRequestShowsTheErrorAndIsLogged()
		{
			long e0 = Size(errlog), s0 = Size(serverLog);
			// Without a user: the login page rejects a forged view state; the error goes to errlog.err.
			var r = site.Client().PostAsync("Login.aspx", new FormUrlEncodedContent(new Dictionary<string, string> { { "__VIEWSTATE", "forged!" } })).Result;
			Assert.Equal(HttpStatusCode.InternalServerError, r.StatusCode);
			Assert.Matches("An unhandled exception occured\\s+System.FormatException", Added(errlog, e0));
			// With a user: the calendar rejects a date; the page writes the error, the server's ___Errlog logs it.
			var c = site.Client();
			Login(c, "user", "user");
			string page = Html(Get(c, "webpages/calendar.aspx?stid=struct_0&date=notadate"));
			Assert.StartsWith("A critical error occured", page);
			Assert.Matches(@" in &lt;\w+&gt;:0", page); // the stack trace is shown as text
			Assert.Contains("user: \nSystem.FormatException", Added(serverLog, s0));
		}

		/// <summary>Logs in and downloads a document, which makes the session's folder in <paramref name="workDir"/>; returns it and the user's new connection.</summary>
		string[] LoginAndDownload(HttpClient c, string workDir)
		{
			string[] folders = Directory.GetDirectories(workDir), connections = Connections();
			Login(c, "user", "user");
			Get(c, "webpages/webpage.aspx");
			Get(c, "webpages/list.aspx?stid=struct_0_1");
			string menu = Html(Get(c, "webpages/contextmenu.aspx?stid=struct_0_1&special=&recid=6&x=5&y=5"));
			Get(c, "webpages/" + WebUtility.HtmlDecode(Regex.Match(menu, @"href=""([^""]*)""[^>]*>" + Text("TxMNU3001") + "</a>").Groups[1].Value));
			return new[] { Directory.GetDirectories(workDir).Except(folders).Single(), Connections().Except(connections).Single() };
		}

		[Fact]
		public void SessionEndRemovesTheTempFolderAndClosesTheConnection()
		{
			var c = site.Client();
			string[] folderAndConnection = LoginAndDownload(c, site.WorkDir);
			Get(c, "Login.aspx"); // the login page abandons a logged-in user's session
			Assert.False(Directory.Exists(folderAndConnection[0]));
			Assert.DoesNotContain(folderAndConnection[1], Connections());
		}

		/// <summary>
		/// Starts a second copy of the site on the next ports, with trace.default false, tracing on, a one-minute
		/// session timeout and a start view that is not configured in its web.config (the shipped one keeps its
		/// defaults), runs <paramref name="test"/> with a client for it and the copy's work folder, and stops it.
		/// </summary>
		void WithSecondSite(Action<HttpClient, string> test)
		{
			string run = site.Setting("RUN_DIR"), alt = run + "-alt";
			string http = site.Setting("HTTP_PORT"), fcgi = site.Setting("FASTCGI_PORT"), altHttp = (int.Parse(http) + 1).ToString(), altFcgi = (int.Parse(fcgi) + 1).ToString();
			string stop = "for f in " + alt + "/run/nginx.pid " + alt + "/run/fastcgi.pid; do [ -f $f ] || continue; p=$(cat $f); kill $p; "
				+ "for i in $(seq 50); do kill -0 $p 2>/dev/null || break; sleep 0.2; done; kill -9 $p 2>/dev/null; done";
			Sh(stop + "; rm -rf " + alt + " && mkdir -p " + alt + "/run " + alt + "/work && cp -a " + site.SiteDir + " " + alt + "/site && cp -R " + site.WorkDir + "/documents " + alt + "/work/");
			XmlDocument config = site.Xml("web.config");
			((XmlElement)config.SelectSingleNode("//appSettings/add[@key='trace.default']")).SetAttribute("value", "false");
			((XmlElement)config.SelectSingleNode("//appSettings/add[@key='configuration.guiviews.start']")).SetAttribute("value", "NOSUCHVIEW");
			var path = (XmlElement)config.SelectSingleNode("//appSettings/add[@key='program.path']");
			path.SetAttribute("value", Path.GetFullPath(Path.Combine(site.SiteDir, path.GetAttribute("value"))));
			((XmlElement)config.SelectSingleNode("//sessionState")).SetAttribute("timeout", "1");
			XmlElement trace = config.CreateElement("trace");
			trace.SetAttribute("enabled", "true");
			trace.SetAttribute("pageOutput", "false");
			config.SelectSingleNode("//system.web").AppendChild(trace);
			config.Save(alt + "/site/web.config");
			File.WriteAllText(alt + "/run/nginx.conf", File.ReadAllText(run + "/nginx.conf").Replace(run, alt + "/run")
				.Replace("127.0.0.1:" + http, "127.0.0.1:" + altHttp).Replace("127.0.0.1:" + fcgi, "127.0.0.1:" + altFcgi).Replace("root " + site.SiteDir, "root " + alt + "/site"));
			Sh("cd " + alt + "/run; WEBSERVER_WORK=" + alt + "/work setsid fastcgi-mono-server4 /applications=/:" + alt + "/site /socket=tcp:127.0.0.1:" + altFcgi
				+ " </dev/null >fastcgi.log 2>&1 & echo $! >" + alt + "/run/fastcgi.pid; nginx -p " + alt + "/run -c " + alt + "/run/nginx.conf </dev/null >>" + alt + "/run/error.log 2>&1", false);
			try
			{
				var c = site.Client();
				c.BaseAddress = new Uri("http://127.0.0.1:" + altHttp + "/");
				var started = Stopwatch.StartNew();
				while (started.Elapsed.TotalSeconds < 150 && Sh("curl -s -m 60 -o /dev/null -w '%{http_code}' " + c.BaseAddress + "Login.aspx") != "200")
					Thread.Sleep(1000);
				test(c, alt + "/work");
			}
			finally
			{
				Sh(stop);
			}
		}

		[Fact]
		public void SessionTimeoutRemovesTheTempFolderAndClosesTheConnection()
		{
			WithSecondSite((c, work) =>
			{
				string[] folderAndConnection = LoginAndDownload(c, work);
				var idle = Stopwatch.StartNew();
				while (idle.Elapsed.TotalSeconds < 150 && (Directory.Exists(folderAndConnection[0]) || Connections().Contains(folderAndConnection[1])))
					Thread.Sleep(2000);
				Assert.False(Directory.Exists(folderAndConnection[0]));
				Assert.DoesNotContain(folderAndConnection[1], Connections());
				Assert.InRange(idle.Elapsed.TotalSeconds, 40, 150); // ended by its one-minute timeout
			});
		}

		[Fact]
		public void WithTraceDefaultFalseAndTracingOnARequestWritesTraceTxt()
		{
			WithSecondSite((c, work) =>
			{
				Login(c, "user", "user");
				Get(c, "webpages/webpage.aspx?stid=struct_0");
				string lines = File.ReadAllText(work + "/trace.txt");
				Assert.Contains("Category: webpage.aspx (Structureid=struct_0) Message: Begin Request", lines);
				Assert.Contains("Category: webpage.aspx (Structureid=struct_0) Message: End   Request", lines);
				// The start view is not configured, so the main window shows WEBROOTVIEW's list.
				Assert.Matches(@"page \d+ of 4", Html(Get(c, "webpages/list.aspx?stid=struct_0_1")));
			});
		}

		[Fact]
		public void AdminTracePageWritesTheLoggedInUsers()
		{
			var user = site.Client();
			Login(user, "user", "user");
			Get(user, "webpages/webpage.aspx");
			long e0 = Size(errlog);
			Get(user, "webpages/trace.aspx");
			Assert.DoesNotContain("<WebUser ", Added(errlog, e0));
			var admin = site.Client();
			Login(admin, "admin", "admin");
			Get(admin, "webpages/trace.aspx");
			string added = Added(errlog, e0);
			Assert.Matches("<WebUser Name=\"user\" Sessionid=\"\\w+\" Culture=\"[^\"]*\" /><WebUserApplication[^>]*><MainWindow id=\"struct_0\"", added);
			Assert.Contains("<WebUser Name=\"admin\"", added);
			Assert.Equal("/webpages/webpage.aspx", Get(admin, "webpages/webpage.aspx").RequestMessage.RequestUri.AbsolutePath); // still logged in
		}
	}
}
