/*
 * Shows a pop-up date picker and hands the chosen date back to the window that opened it. On first
 * load it selects the date from the "date" request parameter. It renders a full-size calendar and,
 * below it, a red-bordered swatch and a link that selects today. When the user clicks a day, the
 * SelectionChanged handler sends a startup script that calls setCalendarValue in the opener with
 * the "id" parameter and the formatted date, then closes the pop-up.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.Application;

namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
    public class CalendarPage : BodyPage
    {
        /// <summary>
        /// Kept as a field so that the handler attached in the constructor is on the same instance
        /// that createBodyContent adds to the page on every request.
        /// </summary>
        private Calendar calendar = new Calendar();

        public CalendarPage()
        {
            // Attached at construction so the handler is in place before ASP.NET processes
            // postback events.
            calendar.SelectionChanged += calendarChanged;
        }

        protected override void createHeadContent(Control control)
        {
            base.createHeadContent(control);

            RegisterJavaScriptFile("calendar_javascript", "calendar.js");
        }

        protected override void createBodyContent(Control control)
        {
            base.createBodyContent(control);

            Table content = new Table();

            // Only on the first request; on postbacks the calendar keeps its own selection, so the
            // request date does not override the user's click.
            if (!IsPostBack)
            {
                string value = Request.Params["date"];
                DateTime date = Utils.convertToDateTime(value, WebUser.Culture);
                calendar.SelectedDate = date;
            }

            TableRow row = new TableRow();
            TableCell cell = new TableCell();
            cell.ColumnSpan = 2;

            // The system highlight colours are shared by the selected day and the title bar, so
            // both look the same.
            System.Drawing.Color colorSelected = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Highlight);
            System.Drawing.Color colorSelectedText = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.HighlightText);

            calendar.OtherMonthDayStyle.ForeColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.InactiveCaption);
            calendar.SelectedDayStyle.BackColor = colorSelected;
            calendar.SelectedDayStyle.ForeColor = colorSelectedText;
            calendar.TodayDayStyle.BorderColor = System.Drawing.Color.Red;
            calendar.TodayDayStyle.BorderWidth = Unit.Pixel(2);
            calendar.NextPrevStyle.BorderWidth = Unit.Pixel(2);
            calendar.NextPrevStyle.VerticalAlign = VerticalAlign.Middle;
            calendar.NextPrevStyle.HorizontalAlign = HorizontalAlign.Center;
            calendar.NextPrevStyle.BackColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Control);
            calendar.NextPrevStyle.Font.Bold = true;
            calendar.NextPrevStyle.BorderStyle = BorderStyle.Outset;
            calendar.TitleStyle.BackColor = colorSelected;
            calendar.TitleStyle.ForeColor = colorSelectedText;
            calendar.TitleStyle.Font.Bold = true;
            calendar.TitleFormat = TitleFormat.MonthYear;
            calendar.Style[HtmlTextWriterStyle.Width] = Unit.Percentage(100).ToString();
            calendar.Style[HtmlTextWriterStyle.Height] = Unit.Percentage(100).ToString();

            cell.Controls.Add(calendar);
            row.Cells.Add(cell);
            content.Rows.Add(row);

            row = new TableRow();
            
            cell = new TableCell();
            // This narrow cell is a legend swatch: it copies today's border (red, 2 px) so it
            // matches the marker on today's date in the calendar.
            cell.Style[HtmlTextWriterStyle.Width] = Unit.Pixel(10).ToString();
            cell.BorderColor = calendar.TodayDayStyle.BorderColor;
            cell.BorderWidth = calendar.TodayDayStyle.BorderWidth;
            cell.BorderStyle = BorderStyle.Solid;
            row.Cells.Add(cell);

            cell = new TableCell();
            LinkButton link = new LinkButton();
            // The link text is a localized label, a colon and today's date. Setting SelectedDate
            // in code does not raise SelectionChanged, so this link only moves the selection and
            // leaves the pop-up open.
            link.Text = GlobalFunctions.getText("#TxSRCH035", WebUser, false) + ": " + Utils.convertToString(calendar.TodaysDate);
            link.Click += clickTodayLink;
            cell.Controls.Add(link);
            row.Cells.Add(cell);
            content.Rows.Add(row);

            content.Style[HtmlTextWriterStyle.Width] = Unit.Percentage(100).ToString();
            content.Style[HtmlTextWriterStyle.Height] = Unit.Percentage(100).ToString();

            control.Controls.Add(content);
        }

        /// <summary>
        /// Runs only when the user picks a day. It writes the value back first and then queues the
        /// close, so the opener is updated before the window goes away.
        /// </summary>
        private void calendarChanged(object sender, System.EventArgs e)
        {
            updateInputDate();
            AddStartupScript("calendar_close", "self.close()");
        }

        private void clickTodayLink(object sender, EventArgs e)
        {
            calendar.SelectedDate = calendar.TodaysDate;
        }

        /// <summary>
        /// Builds the script that puts the selected date into the opener's input field named by the
        /// "id" parameter.
        /// </summary>
        private void updateInputDate()
        {
            string id = Request.Params["id"];
            // With no target id there is nowhere to write the date, so no script is added; the
            // caller still closes the pop-up.
            if (id == null || id.Length == 0)
            {
                return;
            }
            // Escapes the id for a single-quoted JavaScript string. Backslashes are doubled first
            // so the escapes added afterwards are not doubled again; for example O'x becomes O\'x
            // and a '<' becomes \x3c.
            id = id.Replace("\\", "\\\\").Replace("'", "\\'").Replace("<", "\\x3c").Replace("\r", "\\r").Replace("\n", "\\n");

            string date = null;
            DateTime selected = calendar.SelectedDate;
            // Formatted with the user's culture, the same culture used to parse the incoming date,
            // so the value round-trips in the opener's format.
            date = Utils.convertToString(selected.Date, WebUser.Culture);

            // The opener check keeps the script from failing when the pop-up was opened without a
            // parent window.
            AddStartupScript("refreshcalendarInput", "if(opener != null)opener.setCalendarValue('" + id + "','" + date + "')");
        }
    }
}
