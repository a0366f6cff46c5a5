// Script of the list page (ListPage, CompassGrid).
// Post-back argument of a row click: set from the modifier keys before the row's onclick runs.
var mouseAction = '';
document.addEventListener('click', function (e) {
	mouseAction = e.shiftKey ? 'shiftclick' : e.ctrlKey ? 'controlclick' : '';
}, true);

// Keeps a row's context-menu event from reaching the page's own context menu.
function quitBubble(event) {
	event.stopPropagation();
}

function releaseKey() {
	mouseAction = '';
}

function scrollToSelected(rowClientId) {
	var row = document.getElementById(rowClientId);
	if (row) {
		row.scrollIntoView({ block: 'nearest' });
	}
}

function SetCookie(name, value) {
	document.cookie = name + '=' + encodeURIComponent(value) + '; path=/; max-age=31536000';
}
