using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

namespace Webserver.Tests
{
	[CollectionDefinition("site")]
	public class SiteCollection : ICollectionFixture<SiteFixture> { }

	/// <summary>
	/// Starts the site once with start.sh (settings from site.conf), stops it at the end, and holds
	/// the helpers the tests share: pages, postbacks, login, and the site's own config texts.
	/// </summary>
	public class SiteFixture : IDisposable
	{
		public readonly string Root, SiteDir, BaseUrl, WorkDir;
		readonly Dictionary<string, string> conf = new Dictionary<string, string>();

		public SiteFixture()
		{
			Root = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(Root, "site.conf"))) Root = Path.GetDirectoryName(Root.TrimEnd('/'));
			foreach (Match m in Regex.Matches(File.ReadAllText(Path.Combine(Root, "site.conf")), @"^(\w+)=(.*)$", RegexOptions.Multiline))
				conf[m.Groups[1].Value] = m.Groups[2].Value.Trim();
			SiteDir = Path.Combine(Root, "site");
			BaseUrl = "http://127.0.0.1:" + conf["HTTP_PORT"] + "/";
			WorkDir = conf["WORK_DIR"];
			string log = Path.Combine(Path.GetTempPath(), "webserver-start.log");
			if (Run("./start.sh > " + log + " 2>&1") != 0)
				throw new Exception("start.sh failed:\n" + File.ReadAllText(log));
		}

		int Run(string command)
		{
			var p = Process.Start(new ProcessStartInfo("bash", "-c \"" + command + "\"") { WorkingDirectory = Root, UseShellExecute = false });
			p.WaitForExit();
			return p.ExitCode;
		}

		public void Dispose() { Run("./start.sh stop"); }

		/// <summary>A value from site.conf.</summary>
		public string Setting(string key) { return conf[key]; }

		/// <summary>A browser-like client: keeps cookies, follows redirects unless told not to.</summary>
		public HttpClient Client(bool redirect = true)
		{
			var c = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = redirect });
			c.BaseAddress = new Uri(BaseUrl);
			c.Timeout = TimeSpan.FromMinutes(3);
			c.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", "Mozilla/5.0 (X11; Linux x86_64) Chrome/120.0 Safari/537.36");
			return c;
		}

		public static HttpResponseMessage Get(HttpClient c, string path) { return c.GetAsync(path).Result; }

		public static string Html(HttpResponseMessage r) { return r.Content.ReadAsStringAsync().Result; }

		/// <summary>Hidden inputs of a page (view state, event validation, event target, ...) by name.</summary>
		public static Dictionary<string, string> HiddenFields(string html)
		{
			var fields = new Dictionary<string, string> { { "__EVENTTARGET", "" }, { "__EVENTARGUMENT", "" } };
			foreach (Match tag in Regex.Matches(html, @"<input\b[^>]*>", RegexOptions.IgnoreCase))
			{
				var a = Attributes(tag.Value);
				if (a.ContainsKey("name") && a.ContainsKey("type") && a["type"].ToLower() == "hidden")
					fields[a["name"]] = a.ContainsKey("value") ? a["value"] : "";
			}
			return fields;
		}

		static Dictionary<string, string> Attributes(string tag)
		{
			return Regex.Matches(tag, @"([\w:-]+)\s*=\s*""([^""]*)""").Cast<Match>()
				.GroupBy(m => m.Groups[1].Value.ToLower()).ToDictionary(g => g.Key, g => WebUtility.HtmlDecode(g.First().Groups[2].Value));
		}

		/// <summary>Full name of the input whose name ends in <paramref name="id"/> (master-page prefixes vary).</summary>
		public static string InputName(string html, string id)
		{
			Match m = Regex.Match(html, @"name=""([^""]*\b" + id + @")""");
			Assert.True(m.Success, "no input " + id);
			return m.Groups[1].Value;
		}

		/// <summary>Posts the page's form back to its action, as a browser does: hidden fields plus the given values.</summary>
		public static HttpResponseMessage PostBack(HttpClient c, HttpResponseMessage page, IDictionary<string, string> values)
		{
			string html = Html(page);
			var fields = HiddenFields(html);
			foreach (var v in values) fields[v.Key] = v.Value;
			Match form = Regex.Match(html, @"<form\b[^>]*>", RegexOptions.IgnoreCase);
			string action;
			Attributes(form.Value).TryGetValue("action", out action);
			return c.PostAsync(new Uri(page.RequestMessage.RequestUri, action ?? ""), new FormUrlEncodedContent(fields)).Result;
		}

		/// <summary>Fills and submits the login form.</summary>
		public static HttpResponseMessage Login(HttpClient c, string user, string password)
		{
			var page = Get(c, "Login.aspx");
			string html = Html(page);
			string button = InputName(html, "controllogin");
			string value = Attributes(Regex.Match(html, @"<input\b[^>]*name=""" + Regex.Escape(button) + @"""[^>]*>").Value)["value"];
			return PostBack(c, page, new Dictionary<string, string> {
				{ InputName(html, "controlname"), user }, { InputName(html, "controlpassword"), password },
				{ InputName(html, "dummyinput"), "10_20" }, { button, value } });
		}

		/// <summary>Text of a control in a language, from site/language.config.</summary>
		public string Text(string lang, string id)
		{
			return WebUtility.HtmlDecode(Xml("language.config").SelectSingleNode("//languages/" + lang + "/" + id + "/@text").Value);
		}

		public XmlDocument Xml(string file)
		{
			var doc = new XmlDocument();
			doc.Load(Path.Combine(SiteDir, file));
			return doc;
		}
	}
}
