/*
 * Drives the main window's documents list through its postbacks and checks what the server
 * renders: frames and menu bar, paging, sorting by header, the search panel, row selection,
 * context-menu actions, refresh, and state kept across logins. The server keeps the list's page,
 * focus, selection and items per page between requests. LoggedIn therefore resets to page one, and
 * each step posts from the previous response through Event. Rows, PageOf and Focused read that
 * state back out of the HTML with regexes. Sql changes the database directly, to show that a
 * refresh reads it again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;
using static Webserver.Tests.SiteFixture;

namespace Webserver.Tests
{
	/// <summary>The main window: menu bar, the documents list with paging, sorting, searching, selection, context menus and refresh.</summary>
	[Collection("site")]
	public class MainWindowTests
	{
		/// <summary>
		/// The list frame of the documents structure, which most tests request.
		/// </summary>
		const string List = "webpages/list.aspx?stid=struct_0_1";
		readonly SiteFixture site;
		public MainWindowTests(SiteFixture site) { this.site = site; }

		/// <summary>
		/// Logs in and opens the main window. The server remembers each user's last record, so the
		/// list is first put back on its first page.
		/// </summary>
		HttpClient LoggedIn(string user = "user")
		{
			var c = site.Client();
			Login(c, user, user);
			Get(c, "webpages/webpage.aspx");
			Get(c, "webpages/controlframe.aspx?stid=struct_0_1");
			var list = Get(c, List);
			// PageOf yields text such as "3 of 4"; any page other than 1 is reset so that tests
			// start from a known page.
			if (!PageOf(list).StartsWith("1 of"))
				GoToPage(c, list, "1");
			return c;
		}

		static HttpResponseMessage GoToPage(HttpClient c, HttpResponseMessage list, string page)
		{
			string html = Html(list);
			// The inputs' full names are taken from the current HTML, and the button's value is
			// posted as if it had been pressed.
			return PostBack(c, list, new Dictionary<string, string> {
				{ InputName(html, "gotoPageTextBox"), page }, { InputName(html, "gotoPageButton"), "Go to page" } });
		}

		/// <summary>The list's rows as cells (key, title, pages, created, status, file), in page order.</summary>
		static List<string[]> Rows(HttpResponseMessage page)
		{
			// A row is either the focused one, carrying the pagegrid_pagegrid id, or a clickable
			// one whose onClick posts back. Each row becomes the decoded texts of its cells.
			return Regex.Matches(Html(page), @"<tr (?:id=""pagegrid_pagegrid|onClick=""__doPostBack\(&#39;pagegrid\$ctl\d+\$postbackButton)[^>]*>(.*?)</tr>", RegexOptions.Singleline)
				.Cast<Match>().Select(r => Regex.Matches(r.Groups[1].Value, @"<td[^>]*>(.*?)</td>").Cast<Match>()
					.Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToArray()).ToList();
		}

		static string PageOf(HttpResponseMessage page) { return Regex.Match(Html(page), @"page (\d+ of \d+)").Groups[1].Value; }

		/// <summary>
		/// Only the focused row carries the pagegrid_pagegrid id, and its first cell is the key;
		/// the result is empty when no row is focused.
		/// </summary>
		static string Focused(HttpResponseMessage page) { return Regex.Match(Html(page), @"<tr id=""pagegrid_pagegrid[^>]*>\s*<td[^>]*>(\d+)<").Groups[1].Value; }

		static HttpResponseMessage Event(HttpClient c, HttpResponseMessage page, string target, string argument = "", IDictionary<string, string> values = null)
		{
			// values may be null. Its entries are copied first, and then the event target and
			// argument are added.
			var v = new Dictionary<string, string>(values ?? new Dictionary<string, string>()) { { "__EVENTTARGET", target }, { "__EVENTARGUMENT", argument } };
			return PostBack(c, page, v);
		}

		/// <summary>
		/// Looks a row's target up by the number after postbackButton_; on the first page, index 2
		/// is key 1003 in these tests.
		/// </summary>
		static string Row(HttpResponseMessage page, int index) { return Regex.Match(Html(page), @"__doPostBack\(&#39;(pagegrid\$ctl\d+\$postbackButton_" + index + @")&#39;,mouseAction\)").Groups[1].Value; }

		void Sql(string sql)
		{
			// Runs the psql client with connection settings from the fixture and passes the
			// password through PGPASSWORD. The statement is wrapped in double quotes, so it must
			// contain none.
			var info = new ProcessStartInfo("psql", string.Format("-h {0} -p {1} -U {2} {3} -c \"{4}\"", site.Setting("PGHOST"),
				site.Setting("PGPORT"), site.Setting("DB_USER"), site.Setting("DB_NAME"), sql)) { UseShellExecute = false, RedirectStandardOutput = true };
			info.EnvironmentVariables["PGPASSWORD"] = site.Setting("DB_PASSWORD");
			// Waits for the statement to finish before the test reads the page again.
			Process.Start(info).WaitForExit();
		}

		[Fact]
		public void MainWindowShowsMenuBarAndFirstPageSortedByTitle()
		{
			var c = LoggedIn();
			string frames = Html(Get(c, "webpages/webpage.aspx"));
			Assert.Contains("control.aspx?stid=struct_0_0", frames);
			Assert.Contains("<noframes>", frames);
			string menu = Html(Get(c, "webpages/control.aspx?stid=struct_0_0"));
			Assert.Contains(">Refresh</a>", menu);
			Assert.Contains(">Change password</a>", menu);
			var list = Get(c, List);
			string html = Html(list);
			foreach (string caption in new[] { "Key", "Title", "Pages", "Created", "Status", "File" })
				Assert.Contains(">" + caption + "</", html);
			var titles = Rows(list).Select(r => r[1]).ToList();
			Assert.Equal(10, titles.Count);
			// Titles must already be in ordinal order, which shows the default sort is by title.
			Assert.Equal(titles.OrderBy(t => t, StringComparer.Ordinal), titles);
			Assert.Equal("1 of 4", PageOf(list));
		}

		[Fact]
		public void PagerPageNumbersAndGoToPage()
		{
			var c = LoggedIn();
			var list = Get(c, List);
			string first = Rows(list)[0][0];
			// Posts the target of the pager link whose text is 2.
			list = Event(c, list, Regex.Match(Html(list), @"__doPostBack\(&#39;([^&]*)&#39;,&#39;&#39;\)"">2</a>").Groups[1].Value);
			Assert.Equal("2 of 4", PageOf(list));
			Assert.NotEqual(first, Rows(list)[0][0]);

			list = GoToPage(c, list, "4");
			Assert.Equal("4 of 4", PageOf(list));
			list = GoToPage(c, list, "1");
			Assert.Equal("1 of 4", PageOf(list));
			// A page past the end shows the last page; a non-number leaves the page unchanged.
			list = GoToPage(c, list, "99");
			Assert.Equal("4 of 4", PageOf(list));
			list = GoToPage(c, list, "abc");
			Assert.Equal("4 of 4", PageOf(list));
		}

		[Fact]
		public void ItemsPerPageFromHeaderMenuSurviveANewLogin()
		{
			var c = LoggedIn();
			// recid=-1 with special=filter asks for the header's menu rather than a record's.
			string menu = Html(Get(c, "webpages/contextmenu.aspx?stid=struct_0_1&special=filter&recid=-1&x=1&y=1"));
			string choice = Regex.Match(menu, @"href=""([^""]*)""[^>]*>20 items per page").Groups[1].Value;
			string result = Html(Get(c, "webpages/" + WebUtility.HtmlDecode(choice)));
			Assert.Contains("hideContextMenu", result);
			Assert.Equal(20, Rows(Get(c, List)).Count);

			Get(c, "logout.aspx");
			Login(c, "user", "user");
			Assert.Equal(20, Rows(Get(c, List)).Count);
			// The count survives a logout and login on the same client, while a new client logged
			// in as the same user still sees ten rows.
			Assert.Equal(10, Rows(Get(LoggedIn(), List)).Count);
		}

		[Fact]
		public void HeaderClickSortsAndSecondClickReverses()
		{
			var c = LoggedIn();
			var list = Get(c, List);
			// This is the Pages header's sort link. The first click sorts ascending, with 1
			// smallest; the second sorts descending, with 120 largest.
			string header = Regex.Match(Html(list), @"__doPostBack\(&#39;([^&]*)&#39;,&#39;&#39;\)"">Pages</a>").Groups[1].Value;
			list = Event(c, list, header);
			var pages = Rows(list).Select(r => int.Parse(r[2])).ToList();
			Assert.Equal(pages.OrderBy(p => p), pages);
			Assert.Equal(1, pages[0]);
			list = Event(c, list, header);
			pages = Rows(list).Select(r => int.Parse(r[2])).ToList();
			Assert.Equal(pages.OrderByDescending(p => p), pages);
			Assert.Equal(120, pages[0]);
		}

		[Fact]
		public void SearchPanelFiltersAndClearBringsAllRowsBack()
		{
			var c = LoggedIn();
			// Fills one column's criteria box and the first select on the page, which holds the
			// match mode, then presses the search button.
			Func<HttpResponseMessage, int, string, string, HttpResponseMessage> search = (page, column, text, mode) => {
				string html = Html(page);
				return Event(c, page, InputName(html, "searchBtn"), "", new Dictionary<string, string> {
					{ InputName(html, "criteria_" + column), text }, { Regex.Match(html, @"<select name=""([^""]*)""").Groups[1].Value, mode } });
			};
			var list = Get(c, List);
			list = search(list, 1, "manual", "contains");
			Assert.Equal(new[] { "Installation manual", "User manual" }, Rows(list).Select(r => r[1]).OrderBy(t => t));
			list = Event(c, list, InputName(Html(list), "clearBtn"));
			Assert.EndsWith("of 4", PageOf(list));
			list = search(list, 1, "b", "starts");
			// A starts search on "b" matches titles beginning with an uppercase B, so matching
			// ignores case.
			Assert.True(Rows(list).All(r => r[1].StartsWith("B")) && Rows(list).Count == 3);
			list = search(list, 2, ">100", "contains");
			Assert.Equal(new[] { "120" }, Rows(list).Select(r => r[2]));
			// Criteria accept comparison operators and OR between conditions. Text without a
			// number in the numeric column adds no condition, and * acts as a wildcard.
			list = search(list, 2, "=7 OR =80", "contains");
			Assert.Equal(new[] { "7", "80" }, Rows(list).Select(r => r[2]).OrderBy(p => p));
			list = search(list, 2, "many", "contains"); // no number: no condition
			Assert.EndsWith("of 4", PageOf(list));
			list = search(list, 1, "ca*", "contains");
			Assert.Equal(new[] { "Cable routing plan", "Calibration report sensor A" }, Rows(list).Select(r => r[1]));
			list = search(list, 3, ">=2023-01-01", "contains");
			// Created dates are parsed as en-US to check that the date comparison kept only 2023
			// rows.
			Assert.Equal(new[] { 2023, 2023, 2023 }, Rows(list).Select(r => DateTime.Parse(r[3], new System.Globalization.CultureInfo("en-US")).Year));
			list = search(list, 1, "<<", "contains");
			// Malformed criteria such as << are answered with a syntax error on the page.
			Assert.Contains("Syntax error", Html(list));
		}

		[Fact]
		public void ClickControlClickAndShiftClickSelectRows()
		{
			var c = LoggedIn();
			// Highlighted rows are those whose tr attributes contain highlight; the key is read
			// from the first cell.
			Func<HttpResponseMessage, List<string>> marked = page => Regex.Matches(Html(page), @"<tr ([^>]*)>\s*<td[^>]*>(\d+)</td>").Cast<Match>()
				.Where(m => m.Groups[1].Value.Contains("highlight")).Select(m => m.Groups[2].Value).ToList();
			var list = Get(c, List);
			list = Event(c, list, Row(list, 2));
			Assert.Equal(new[] { "1003" }, marked(list));
			// The next login focuses 1003 again; after a plain click elsewhere, a Ctrl-click adds it.
			c = LoggedIn();
			list = Get(c, List);
			list = Event(c, list, Row(list, 4));
			Assert.Equal(new[] { "1005" }, marked(list));
			list = Event(c, list, Row(list, 2), "controlclick");
			Assert.Equal(new[] { "1003", "1005" }, marked(list));
			// A plain click resets the selection to that row, and a Ctrl-click toggles a row in or
			// out.
			list = Event(c, list, Row(list, 2));
			Assert.Equal(new[] { "1003" }, marked(list));
			list = Event(c, list, Row(list, 4), "controlclick");
			Assert.Equal(new[] { "1003", "1005" }, marked(list));
			list = Event(c, list, Row(list, 4), "controlclick");
			Assert.Equal(new[] { "1003" }, marked(list));
			// Shift-click marks the range from 1003, the last plainly clicked row, through the
			// clicked row.
			list = Event(c, list, Row(list, 6), "shiftclick");
			Assert.Equal(new[] { "1003", "1004", "1005", "1006", "1007" }, marked(list));
		}

		[Fact]
		public void RecordContextMenuDeletesTheRecord()
		{
			var c = LoggedIn();
			Get(c, List);
			// Record 32 is key 1032, which sits on the last page.
			int recid = 32;
			string menu = Html(Get(c, "webpages/contextmenu.aspx?stid=struct_0_1&special=&recid=" + recid + "&x=5&y=5"));
			Assert.Contains(">Refresh</a>", menu);
			string delete = WebUtility.HtmlDecode(Regex.Match(menu, @"href=""([^""]*)""[^>]*>Delete</a>").Groups[1].Value);
			string result = Html(Get(c, "webpages/" + delete));
			// Deleting answers with a script that reloads the list frame.
			Assert.Contains("loadFrame(null,'parent','list.aspx?stid=struct_0_1')", result);
			var list = Get(c, List);
			list = Event(c, list, Regex.Match(Html(list), @"__doPostBack\(&#39;([^&]*)&#39;,&#39;&#39;\)"">4</a>").Groups[1].Value);
			Assert.DoesNotContain(Rows(list), r => r[0] == "1032");
			// The last page is still page 4 after the delete.
			Assert.Equal("4 of 4", PageOf(list));
		}

		[Fact]
		public void MenuRefreshAndF5ShowTheDatabasesRows()
		{
			var c = LoggedIn();
			Get(c, List);
			// Titles beginning with Aaa and Aab sort first and second, so after a refresh the
			// changed rows show at the top of page one.
			Sql("UPDATE DOCUMENTS SET TITLE='Aaa refreshed by menu' WHERE AIMKEY=1010");
			string refresh = WebUtility.HtmlDecode(Regex.Match(Html(Get(c, "webpages/control.aspx?stid=struct_0_0")), @"href=""([^""]*)""[^>]*>Refresh</a>").Groups[1].Value);
			Assert.Contains("loadFrame(", Html(Get(c, "webpages/" + refresh)));
			Assert.Equal("Aaa refreshed by menu", Rows(Get(c, List))[0][1]);

			Sql("UPDATE DOCUMENTS SET TITLE='Aab refreshed by F5' WHERE AIMKEY=1011");
			// Sending key=F5 to the control window refreshes the list the same way as the menu
			// does.
			Get(c, "webpages/controlwindow.aspx?stid=struct_0&key=F5");
			Assert.Equal("Aab refreshed by F5", Rows(Get(c, List))[1][1]);
		}

		[Fact]
		public void LastFolderRecordIsFocusedAtNextLogin()
		{
			var c = LoggedIn("admin");
			var list = Get(c, List);
			Assert.Equal("1 of 4", PageOf(list));
			list = Event(c, list, Regex.Match(Html(list), @"__doPostBack\(&#39;([^&]*)&#39;,&#39;&#39;\)"">3</a>").Groups[1].Value);
			// Focuses one row on page 3. After logout and login on the same client, the list
			// reopens on that page with that row focused.
			list = Event(c, list, Row(list, 5));
			string focused = Focused(list);
			Assert.NotEqual("", focused);
			Get(c, "logout.aspx");
			Login(c, "admin", "admin");
			list = Get(c, List);
			Assert.Equal(focused, Focused(list));
			Assert.Equal("3 of 4", PageOf(list));
		}
	}
}
