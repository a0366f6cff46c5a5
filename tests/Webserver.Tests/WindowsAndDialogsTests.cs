/*
 * Drives the web server's dialogs and windows end to end, the way a user's browser would. Each
 * test logs in through `Main`, or through `Login` for a fresh user, and picks a menu item with
 * `Run`. It follows the `openWindowElement` call in the response with `Opened` and replies with
 * `Answer` or a postback. The outcome is checked against the HTML and against the database, which
 * `Sql` reads and writes through `psql`. Tests share fixed document rows by recid, so a test that
 * needs a known starting value sets it with SQL first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;
using static Webserver.Tests.SiteFixture;

namespace Webserver.Tests
{
	/// <summary>Windows and dialogs the server opens through its callbacks, answered as a user would.</summary>
	[Collection("site")]
	public class WindowsAndDialogsTests
	{
		/// <summary>
		/// Listing page of the main window's document list, used both to open the view and to probe
		/// whether other windows are currently served.
		/// </summary>
		const string List = "webpages/list.aspx?stid=struct_0_1";
		readonly SiteFixture site;
		public WindowsAndDialogsTests(SiteFixture site) { this.site = site; }

		/// <summary>
		/// Logs in and loads the frameset and the list, so menus are available afterwards; the
		/// password defaults to the user name, matching what `NewUser` stores.
		/// </summary>
		HttpClient Main(string user = "user", string password = null)
		{
			var c = site.Client();
			Login(c, user, password ?? user);
			Get(c, "webpages/webpage.aspx");
			Get(c, List);
			return c;
		}

		/// <summary>Runs the item with this text of a record's context menu (or of the menu bar for recid 0); returns the response.</summary>
		static string Run(HttpClient c, int recid, string item)
		{
			// Record menus come from the context-menu page; the x and y values are fixed and only
			// the recid varies, while recid 0 reads the menu bar instead.
			string menu = Html(Get(c, recid == 0 ? "webpages/control.aspx?stid=struct_0_0" : "webpages/contextmenu.aspx?stid=struct_0_1&special=&recid=" + recid + "&x=5&y=5"));
			// Matches the anchor whose visible text is exactly the item, so "Release..." and
			// "Release" would be different items.
			Match m = Regex.Match(menu, @"href=""([^""]*)""[^>]*>" + Regex.Escape(item) + "</a>");
			Assert.True(m.Success, "no menu item " + item);
			// The href is HTML-encoded in the markup (for example `&amp;` between query
			// parameters) and must be decoded before it is requested.
			return Html(Get(c, "webpages/" + WebUtility.HtmlDecode(m.Groups[1].Value)));
		}

		/// <summary>The window the response opens, as the browser loads it.</summary>
		static HttpResponseMessage Opened(HttpClient c, string response)
		{
			// Only the first `openWindowElement` call counts; its first argument is the stid of
			// the new window element.
			Match m = Regex.Match(response, @"openWindowElement\('([^']*)'");
			Assert.True(m.Success, "no window opened");
			return Get(c, "webpages/webpage.aspx?stid=" + m.Groups[1].Value);
		}

		/// <summary>
		/// Posts the dialog back with the pressed button as `answer`; `fields` must alternate name
		/// and value, so `"text", "abc"` sets `text=abc`, and an odd count throws on the missing
		/// value.
		/// </summary>
		static HttpResponseMessage Answer(HttpClient c, HttpResponseMessage dialog, string button, params string[] fields)
		{
			var values = new Dictionary<string, string> { { "answer", button } };
			for (int i = 0; i < fields.Length; i += 2)
				values[fields[i]] = fields[i + 1];
			return PostBack(c, dialog, values);
		}

		/// <summary>
		/// Tags are replaced by spaces before entities are decoded, so a decoded `&amp;lt;` in the
		/// text is not taken for a tag and adjacent cells stay separated.
		/// </summary>
		static string Text(HttpResponseMessage page) { return WebUtility.HtmlDecode(Regex.Replace(Html(page), "<[^>]*>", " ")); }

		/// <summary>Runs SQL on the site's database and returns the first value.</summary>
		string Sql(string sql)
		{
			Func<string, string> get = site.Setting;
			// `-tA` prints bare unaligned values with no header, so a single-column result is just
			// the value text.
			var info = new ProcessStartInfo("psql", "-h " + get("PGHOST") + " -p " + get("PGPORT") + " -U " + get("DB_USER") + " -tA -d " + get("DB_NAME") + " -c \"" + sql + "\"")
				{ UseShellExecute = false, RedirectStandardOutput = true };
			// The password goes through the environment because `psql` would otherwise prompt for
			// it and block the test.
			info.EnvironmentVariables["PGPASSWORD"] = get("DB_PASSWORD");
			var p = Process.Start(info);
			string output = p.StandardOutput.ReadToEnd().Trim();
			p.WaitForExit();
			// Only the first output line is returned; multi-row results are cut to their first
			// row.
			return output.Split('\n')[0];
		}

		void NewUser(string name, string env)
		{
			// Upserts the user with a password equal to the name and no groups, so reruns reset
			// the password and environment left by an earlier run.
			Sql("INSERT INTO USERS (NAME, PASSWORD, GROUPS, ENV) VALUES ('" + name + "', '" + name + "', '', '" + env + "') ON CONFLICT (NAME) DO UPDATE SET PASSWORD = EXCLUDED.PASSWORD, ENV = EXCLUDED.ENV");
		}

		[Fact]
		public void QuestionYesAndNoLeadToDifferentResults()
		{
			var c = Main();
			// Forces the draft state first, so the release question appears whatever earlier runs
			// left behind.
			Sql("UPDATE DOCUMENTS SET STATUS = 'draft' WHERE RECID = 3");
			var dialog = Opened(c, Run(c, 3, "Release..."));
			Assert.Contains("Release 1003?", Text(dialog));
			// Button "2" declines; the following assertion proves the status was not touched, and
			// button "1" then releases.
			Answer(c, dialog, "2");
			Assert.Equal("draft", Sql("SELECT STATUS FROM DOCUMENTS WHERE RECID = 3"));
			Assert.Contains("loadFrame(", Html(Answer(c, Opened(c, Run(c, 3, "Release...")), "1")));
			Assert.Equal("released", Sql("SELECT STATUS FROM DOCUMENTS WHERE RECID = 3"));
		}

		[Fact]
		public void MessageOkReturns()
		{
			var c = Main();
			var dialog = Opened(c, Run(c, 4, "Show message"));
			Assert.Contains("1004: " + Sql("SELECT TITLE FROM DOCUMENTS WHERE RECID = 4"), Text(dialog));
			// OK hides the dialog layer inside the main frame rather than closing a browser
			// window, after which the list is served again.
			Assert.Contains("top.mainframe.document.all.dialogContent.style.display='none'", Html(Answer(c, dialog, "1")));
			Assert.Equal(HttpStatusCode.OK, Get(c, List).StatusCode);
		}

		[Fact]
		public void InputTextReachesTheServerAndEmptyInputChangesNothing()
		{
			var c = Main();
			string title = Sql("SELECT TITLE FROM DOCUMENTS WHERE RECID = 5");
			// An empty input is answered with OK and must leave the title unchanged; only
			// non-empty text renames.
			Answer(c, Opened(c, Run(c, 5, "Rename...")), "1", "text", "");
			Assert.Equal(title, Sql("SELECT TITLE FROM DOCUMENTS WHERE RECID = 5"));
			Answer(c, Opened(c, Run(c, 5, "Rename...")), "1", "text", title + " (rev 2)");
			Assert.Equal(title + " (rev 2)", Sql("SELECT TITLE FROM DOCUMENTS WHERE RECID = 5"));
		}

		[Fact]
		public void ChoicePicksAnItem()
		{
			var c = Main();
			Sql("UPDATE DOCUMENTS SET STATUS = 'released' WHERE RECID = 8");
			var dialog = Opened(c, Run(c, 8, "Set status..."));
			// Option values are indexes, so index 2 is shown selected for "released" and index 1
			// picked below stands for "in review".
			Assert.Matches(@"<option selected=""selected"" value=""2"">released</option>", Html(dialog));
			Answer(c, dialog, "1", "choice", "1");
			Assert.Equal("in review", Sql("SELECT STATUS FROM DOCUMENTS WHERE RECID = 8"));
			// Button "0" cancels, so the chosen index is ignored and the status stays as set by
			// the previous answer.
			Answer(c, Opened(c, Run(c, 8, "Set status...")), "0", "choice", "0");
			Assert.Equal("in review", Sql("SELECT STATUS FROM DOCUMENTS WHERE RECID = 8"));
		}

		[Fact]
		public void OtherWindowsAreRefusedWhileADialogIsOpen()
		{
			var c = Main();
			var dialog = Opened(c, Run(c, 4, "Show message"));
			// While a dialog is modal, the list and menu bar answer 204 No Content instead of a
			// page.
			Assert.Equal(HttpStatusCode.NoContent, Get(c, List).StatusCode);
			Assert.Equal(HttpStatusCode.NoContent, Get(c, "webpages/control.aspx?stid=struct_0_0").StatusCode);
			Assert.Contains("This view cannot be shown", Html(Get(c, "webpages/webpage.aspx?stid=struct_9"))); // an element that is gone
			Answer(c, dialog, "1");
			Assert.Equal(HttpStatusCode.OK, Get(c, List).StatusCode);
		}

		[Fact]
		public void EditWindowSavesTextListValueAndCalendarDate()
		{
			var c = Main();
			// Snapshot joined with '|' so the finally block can restore the row even if an
			// assertion fails midway.
			string before = Sql("SELECT TITLE || '|' || STATUS || '|' || CREATED FROM DOCUMENTS WHERE RECID = 1");
			try
			{
				var edit = Opened(c, Run(c, 1, "Edit..."));
				string html = Html(edit);
				Assert.Matches(@"<input type=""text"" value=""[^""]*"" name=""TITLE""", html);
				Assert.Contains("<option value=\"in review\">in review</option>", html);
				Assert.Contains("openCalendar(&#39;CREATED&#39;", html);
				string stid = Regex.Match(edit.RequestMessage.RequestUri.Query, @"stid=(\w+)").Groups[1].Value;
				// Opens the calendar for the CREATED field at a given month; the server's page
				// posts back a day index, and the link whose text is 15 is chosen.
				var calendar = Get(c, "webpages/calendar.aspx?stid=" + stid + "&id=CREATED&date=2%2F11%2F2015");
				Match day = Regex.Match(Html(calendar), @"__doPostBack\('(\w+)','(\d+)'\)[^>]*>15<");
				string date = Regex.Match(Html(PostBack(c, calendar, new Dictionary<string, string> { { "__EVENTTARGET", day.Groups[1].Value }, { "__EVENTARGUMENT", day.Groups[2].Value } })),
					@"opener.setCalendarValue\('CREATED','([^']*)'\)").Groups[1].Value;
				// The status input's form name is generated, so it is read from the markup inside
				// the `STATUS` span.
				string status = Regex.Match(html, @"<span id=""STATUS""><input[^>]*name=""(\w+)""").Groups[1].Value;
				edit = PostBack(c, edit, new Dictionary<string, string> { { "save", "1" }, { "TITLE", "Assembly drawing pump housing B" }, { status, "in review" }, { "CREATED", date } });
				// The form date is US-formatted; parsing it with en-US and printing it as
				// yyyy-MM-dd yields the database's text form of CREATED.
				string saved = "Assembly drawing pump housing B|in review|" + DateTime.Parse(date, new System.Globalization.CultureInfo("en-US")).ToString("yyyy-MM-dd");
				Assert.Equal(saved, Sql("SELECT TITLE || '|' || STATUS || '|' || CREATED FROM DOCUMENTS WHERE RECID = 1"));
				string closed = Html(PostBack(c, edit, new Dictionary<string, string> { { "closeWindow", "true" } }));
				Assert.Contains("loadFrame(", closed);
				Assert.DoesNotContain("top.window.close()", closed); // a layer only hides itself
				Assert.Matches(@">1001</td><td[^>]*>Assembly drawing pump housing B</td><td[^>]*>3</td><td[^>]*>" + Regex.Escape(date) + "</td><td[^>]*>in review</td>", Html(Get(c, List)));

				edit = Opened(c, Run(c, 1, "Edit..."));
				// Closing with a changed title but no `save` must discard the change.
				PostBack(c, edit, new Dictionary<string, string> { { "TITLE", "Not saved" }, { "closeWindow", "true" } });
				Assert.Equal(saved, Sql("SELECT TITLE || '|' || STATUS || '|' || CREATED FROM DOCUMENTS WHERE RECID = 1"));
			}
			finally
			{
				// Splitting on '|' relies on the saved title containing no '|'.
				string[] old = before.Split('|');
				Sql("UPDATE DOCUMENTS SET TITLE = '" + old[0] + "', STATUS = '" + old[1] + "', CREATED = '" + old[2] + "' WHERE RECID = 1");
			}
		}

		[Fact]
		public void StatusChangeDialogWritesTheChosenStatus()
		{
			var c = Main();
			var dialog = Opened(c, Run(c, 6, "Change status..."));
			Assert.Contains("<option value=\"draft\">draft</option>", Html(dialog));
			Assert.Contains("loadFrame(", Html(Answer(c, dialog, "1", "status", "draft")));
			Assert.Equal("draft", Sql("SELECT STATUS FROM DOCUMENTS WHERE RECID = 6"));
		}

		[Fact]
		public void SeparateWindowClosesByItsButtonAndByTheServer()
		{
			var c = Main();
			string open = Run(c, 2, "Open in window");
			// The 'newwindow' target marks a separate browser window rather than a layer.
			Assert.Contains("'newwindow')", open);
			var window = Opened(c, open);
			string stid = Regex.Match(window.RequestMessage.RequestUri.Query, @"stid=(\w+)").Groups[1].Value;
			Assert.Contains("control.aspx?stid=" + stid + "_0", Html(window));
			// The window's own menu bar lives under stid plus "_0"; its Close item must make the
			// browser close the window.
			string close = Regex.Match(Html(Get(c, "webpages/control.aspx?stid=" + stid + "_0")), @"href=""([^""]*)""[^>]*>Close</a>").Groups[1].Value;
			Assert.Contains("top.window.close()", Html(Get(c, "webpages/" + WebUtility.HtmlDecode(close))));
			Assert.DoesNotContain("<frame ", Html(Get(c, "webpages/webpage.aspx?stid=" + stid)));

			window = Opened(c, Run(c, 2, "Open in window"));
			stid = Regex.Match(window.RequestMessage.RequestUri.Query, @"stid=(\w+)").Groups[1].Value;
			Assert.Contains("closeWindow=true", Html(window));
			// Second route: the server closes the window itself when `controlwindow.aspx` is asked
			// with closeWindow=true; afterwards the element has no frames.
			Assert.Contains("top.window.close()", Html(Get(c, "webpages/controlwindow.aspx?stid=" + stid + "&closeWindow=true")));
			Assert.DoesNotContain("<frame ", Html(Get(c, "webpages/webpage.aspx?stid=" + stid)));
		}

		[Fact]
		public void PasswordChangeRefusesWrongOldAndShortNewThenLogsInWithTheNew()
		{
			NewUser("pw4", "");
			var c = Main("pw4");
			var dialog = Opened(c, Run(c, 0, "Change password"));
			// Each refusal opens a message, and answering it reopens the password dialog, so the
			// test walks message and dialog in turn.
			var message = Opened(c, Html(Answer(c, dialog, "1", "old", "wrong", "new", "secret", "confirm", "secret")));
			Assert.Contains("could not be changed", Text(message));
			dialog = Opened(c, Html(Answer(c, message, "1")));
			message = Opened(c, Html(Answer(c, dialog, "1", "old", "pw4", "new", "ab", "confirm", "ab")));
			Assert.Contains("at least 4 characters", Text(message));
			dialog = Opened(c, Html(Answer(c, message, "1")));
			message = Opened(c, Html(Answer(c, dialog, "1", "old", "pw4", "new", "secret", "confirm", "secret")));
			Assert.Contains("has been changed", Text(message));
			Assert.DoesNotContain("openWindowElement", Html(Answer(c, message, "1")));
			// Fresh clients check the new password outside the test's session: the new one reaches
			// Index.aspx and the old one stays on Login.aspx.
			Assert.EndsWith("Index.aspx", Login(site.Client(), "pw4", "secret").RequestMessage.RequestUri.AbsolutePath);
			Assert.EndsWith("Login.aspx", Login(site.Client(), "pw4", "pw4").RequestMessage.RequestUri.AbsolutePath);
		}

		[Fact]
		public void ForcedPasswordChangeAtLoginBeforeTheMainWindow()
		{
			// CHANGE_PWD=1 in ENV makes login open the password dialog before the main window.
			NewUser("force4", "CHANGE_PWD=1");
			var c = site.Client();
			Login(c, "force4", "force4");
			var dialog = Opened(c, Html(Get(c, "webpages/webpage.aspx")));
			Assert.Contains("type=\"password\"", Html(dialog));
			Assert.Equal(HttpStatusCode.NoContent, Get(c, List).StatusCode);
			var message = Opened(c, Html(Answer(c, dialog, "1", "old", "force4", "new", "changed4", "confirm", "changed4")));
			Assert.Contains("mainwindow.aspx?stid=struct_0", Html(Answer(c, message, "1")));
			Assert.Contains("controlframe.aspx?stid=struct_0_1", Html(Get(c, "webpages/webpage.aspx")));
			// A successful change stores the new password and clears ENV, hence the trailing empty
			// value after '|'.
			Assert.Equal("changed4|", Sql("SELECT PASSWORD || '|' || ENV FROM USERS WHERE NAME = 'force4'"));

			NewUser("force4", "CHANGE_PWD=1");
			c = site.Client();
			Login(c, "force4", "force4");
			// Cancelling the forced change must not grant the main window; the assertion checks
			// the second request made after the cancel.
			Answer(c, Opened(c, Html(Get(c, "webpages/webpage.aspx"))), "0");
			Get(c, "webpages/webpage.aspx");
			Assert.EndsWith("Login.aspx", Get(c, "webpages/webpage.aspx").RequestMessage.RequestUri.AbsolutePath);
		}

		[Fact]
		public void InfoDialogShowsTheWebAndServerVersions()
		{
			var c = Main();
			string version = AssemblyName.GetAssemblyName(Path.Combine(site.SiteDir, "bin", "Webserver.dll")).Version.ToString();
			// The expected server version is read from the stub server's settings, not hard-coded.
			string server = site.Xml("../stubs/Compass2000Server/server-settings.xml").SelectSingleNode("//env[@name='_PSPSvrFileVer']/@value").Value;
			var dialog = Opened(c, Run(c, 0, "Info"));
			Assert.Contains("Webserver " + version, Text(dialog));
			Assert.Contains("Server " + server, Text(dialog));
			Answer(c, dialog, "1");
			Assert.Contains("Web server " + version, Text(Opened(c, Run(c, 0, "Web server version"))));
		}

		[Fact]
		public void QuitEndsTheSessionOnTheLogoutPage()
		{
			var c = Main();
			// Logging out loads the logout page into the parent frame, which ends the session.
			Assert.Contains("loadFrame(null,'parent','../logout.aspx?lang=", Run(c, 0, "Log out"));
			Assert.EndsWith("Login.aspx", Get(c, "webpages/webpage.aspx").RequestMessage.RequestUri.AbsolutePath);
		}

		[Fact]
		public void ClosingTheMainWindowLogsOut()
		{
			var c = Main();
			Assert.Contains("mainwindow.aspx?stid=struct_0&closeWindow=true", Html(Get(c, "webpages/webpage.aspx")));
			Get(c, "webpages/mainwindow.aspx?stid=struct_0&closeWindow=true");
			// Closing the main window ends the session without waiting for it, so this polls up to
			// 50 times at 100 ms, about 5 seconds, for the login redirect.
			for (int i = 0; i < 50 && !Get(c, "webpages/webpage.aspx").RequestMessage.RequestUri.AbsolutePath.EndsWith("Login.aspx"); i++)
				System.Threading.Thread.Sleep(100);
			Assert.EndsWith("Login.aspx", Get(c, "webpages/webpage.aspx").RequestMessage.RequestUri.AbsolutePath);
		}
	}
}
