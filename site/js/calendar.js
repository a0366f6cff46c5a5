// Script of date inputs (CalendarInput) and of the calendar popup (CalendarPage).
function openCalendar(clientId, value) {
	window.open('calendar.aspx?id=' + encodeURIComponent(clientId) + '&date=' + encodeURIComponent(value) + '&stid=' + structureName,
		'calendar', 'width=260,height=240');
}

// Called by the calendar popup on its opener with the chosen date.
function setCalendarValue(id, date) {
	document.getElementById(id).value = date;
}
