/*
 * Checks the site from the outside: static files with their media type and caching, localized
 * pages, the login form's validation, the frames after login, and logout. Expected texts and
 * settings are read from the site's own config files through the fixture, so they follow whatever
 * those files hold. WithEditedFile changes a site file only for the length of one callback and
 * always restores it. This lets tests watch the running server pick up edits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;
using static Webserver.Tests.SiteFixture;

namespace Webserver.Tests
{
	/// <summary>The site starts and a user gets from the login page to the main window and out again.</summary>
	[Collection("site")]
	public class LoginTests
	{
		readonly SiteFixture site;
		public LoginTests(SiteFixture site) { this.site = site; }

		/// <summary>The visible error text of the validator whose id ends in <paramref name="id"/>, or null.</summary>
		static string Shown(string html, string id)
		{
			// Captures the span's attributes and inner text. The validator counts as shown only
			// when its attributes mention neither hidden nor none, which covers visibility:hidden
			// and display:none.
			Match m = Regex.Match(html, @"<span\b([^>]*id=""[^""]*" + id + @"""[^>]*)>(.*?)</span>");
			return m.Success && !Regex.IsMatch(m.Groups[1].Value, "hidden|none") ? WebUtility.HtmlDecode(m.Groups[2].Value) : null;
		}

		/// <summary>Runs <paramref name="test"/> with a site file edited in place as <paramref name="change"/> says, then puts it back.</summary>
		void WithEditedFile(string file, Func<string, string> change, Action test)
		{
			// The original text is read before the edit and written back in finally, so a failing
			// assertion inside test still leaves the file as it was.
			string path = Path.Combine(site.SiteDir, file), original = File.ReadAllText(path);
			try
			{
				File.WriteAllText(path, change(original));
				test();
			}
			finally
			{
				File.WriteAllText(path, original);
			}
		}

		[Fact]
		public void StaticFilesAreServedWithTypeAndCaching()
		{
			var c = site.Client();
			var r = Get(c, "js/base.js");
			Assert.Equal(HttpStatusCode.OK, r.StatusCode);
			string type = site.Xml("mimetypes.config").SelectSingleNode("//js/@mimetype").Value;
			Assert.Equal(type, r.Content.Headers.ContentType.MediaType);
			int[] t = { 0, 0, 0, 0 };
			var setting = site.Xml("web.config").SelectSingleNode("//appSettings/add[@key='configuration.static.timeout']/@value");
			// The setting is read as up to four semicolon-separated numbers for days, hours,
			// minutes and seconds. Missing or unparsable parts stay 0, so "1;12" gives 1 day 12
			// hours.
			if (setting != null) foreach (var p in setting.Value.Split(';').Select((v, i) => new { v, i })) int.TryParse(p.v, out t[p.i]);
			var age = new TimeSpan(t[0], t[1], t[2], t[3]);
			// With no timeout configured, or all parts zero, a seven-day max-age is expected.
			Assert.Equal(age.Ticks == 0 ? TimeSpan.FromDays(7) : age, r.Headers.CacheControl.MaxAge);
			Assert.NotEmpty(Html(r));

			// A HEAD request gets the same status and media type but an empty body.
			var head = c.SendAsync(new HttpRequestMessage(HttpMethod.Head, "js/base.js")).Result;
			Assert.Equal(HttpStatusCode.OK, head.StatusCode);
			Assert.Equal(type, head.Content.Headers.ContentType.MediaType);
			Assert.Empty(head.Content.ReadAsByteArrayAsync().Result);

			Assert.Equal(HttpStatusCode.NotFound, Get(c, "js/nothere.js").StatusCode);

			// An edited mimetypes.config is read again while the site runs.
			Func<string, bool> served = wanted => { for (int i = 0; i < 40 && Get(c, "js/base.js").Content.Headers.ContentType.MediaType != wanted; i++) System.Threading.Thread.Sleep(250); return Get(c, "js/base.js").Content.Headers.ContentType.MediaType == wanted; };
			// Swaps the quoted type for a new one and asserts while the edit is in place;
			// afterwards the original type must come back once the file is restored.
			WithEditedFile("mimetypes.config", s => s.Replace("\"" + type + "\"", "\"text/x-edited\""), () => Assert.True(served("text/x-edited")));
			Assert.True(served(type));
		}

		[Fact]
		public void PrerequisitesShowInGerman()
		{
			string html = WebUtility.HtmlDecode(Html(Get(site.Client(), "prerequisites.aspx?lang=de")));
			Assert.Contains(site.Text("de", "refreshbyf5"), html);
		}

		[Fact]
		public void LoginPageShowsFormAndLanguages()
		{
			var c = site.Client();
			var r = Get(c, "Login.aspx");
			Assert.Equal(HttpStatusCode.OK, r.StatusCode);
			string html = WebUtility.HtmlDecode(Html(r));
			InputName(html, "controlname");
			InputName(html, "controlpassword");
			Assert.Contains(site.Text("en", "username"), html);
			// Every language in language.config must appear as an option labelled with its
			// description.
			foreach (System.Xml.XmlNode lang in site.Xml("language.config").SelectNodes("//languages/*"))
				Assert.Matches("<option[^>]*>" + Regex.Escape(lang.Attributes["description"].Value) + "</option>", html);

			html = WebUtility.HtmlDecode(Html(Get(c, "Login.aspx?lang=de")));
			Assert.Contains(site.Text("de", "username"), html);
			Assert.Contains(site.Text("de", "userpassword"), html);

			// A language without a description is listed by its name.
			WithEditedFile("language.config", s => Regex.Replace(s, @"<de description=""[^""]*""", "<de"),
				() => Assert.Matches("<option[^>]*>de</option>", Html(Get(site.Client(), "Login.aspx"))));
		}

		[Fact]
		public void LoginChecksCredentialsAndOpensMainWindow()
		{
			// An empty user name trips the name validator; a wrong password trips the login
			// validator instead.
			string html = Html(Login(site.Client(), "", "user"));
			Assert.Equal(site.Text("en", "usernamevalidator"), Shown(html, "usernamevalidator"));

			html = Html(Login(site.Client(), "user", "wrong"));
			Assert.Equal(site.Text("en", "loginvalidator"), Shown(html, "loginvalidator"));

			// The login reply must be the 302 itself, pointing at Index.aspx, rather than the page
			// it leads to.
			var c = site.Client(false);
			var r = Login(c, "user", "user");
			Assert.Equal(HttpStatusCode.Found, r.StatusCode);
			Assert.EndsWith("Index.aspx", r.Headers.Location.OriginalString);
			Assert.Contains("mainframe.aspx", Html(Get(c, "Index.aspx")));
			Assert.Contains("webpages/webpage.aspx", Html(Get(c, "mainframe.aspx")));
			r = Get(c, "webpages/webpage.aspx");
			html = Html(r);
			Assert.Equal(HttpStatusCode.OK, r.StatusCode);
			Assert.DoesNotContain("Server Error", html);
			// The frameset must have exactly two frames: the first a page carrying an stid, the
			// second the control frame.
			var frames = Regex.Matches(html, @"<frame\b[^>]*src=""([^""]*)""", RegexOptions.IgnoreCase).Cast<Match>().Select(m => m.Groups[1].Value).ToList();
			Assert.Equal(2, frames.Count);
			Assert.Contains("stid=", frames[0]);
			Assert.Contains("controlframe.aspx?stid=", frames[1]);
		}

		[Fact]
		public void LogoutEndsTheSession()
		{
			var c = site.Client();
			// With the redirect followed, the login ends on Index.aspx.
			Assert.EndsWith("Index.aspx", Login(c, "user", "user").RequestMessage.RequestUri.AbsolutePath);
			var r = Get(c, "logout.aspx");
			Assert.Equal(HttpStatusCode.OK, r.StatusCode);
			Assert.Contains(site.Text("en", "logoutmessage"), WebUtility.HtmlDecode(Html(r)));

			// After logout, a protected page leads back to Login.aspx with its form.
			r = Get(c, "webpages/webpage.aspx");
			Assert.Equal("/Login.aspx", r.RequestMessage.RequestUri.AbsolutePath);
			InputName(Html(r), "controlname");
		}
	}
}
