// Functions the script of every RenderablePage calls (RenderablePage.cs, WebElement.getJavaScriptFrame).

// RenderablePage.Render shows the main window's loading layer before a page that loads frames and
// hides it with a script after the page, which the browser does not run after a frameset: hide it
// when this page and its frames have loaded.
addLoadEvent(function () {
	try {
		top.mainframe.document.getElementById('semiTransparentLoadingDiv').style.display = 'none';
	} catch (e) {}
});

// The top window of the main browser window (popups reach it through their opener).
function mainTop() {
	var t = top;
	try {
		while (!t.mainframe && t.opener) {
			t = t.opener.top;
		}
	} catch (e) {}
	return t;
}

// Window pages by structure id, kept in mainTop() so that all windows and frames share one list.
function windowRegistry() {
	var t = mainTop();
	return t.openWindows || (t.openWindows = {});
}

// The window showing the window element with this structure id; throws when it is not open,
// which the emitted try{loadFrame(findFrame(..),..)}catch(e){} swallows.
function findFrame(windowStructureId) {
	var w = windowRegistry()[windowStructureId];
	if (!w || w.closed) {
		throw new Error('window ' + windowStructureId + ' is not open');
	}
	return w;
}

// Loads url (relative to this page's folder, /webpages/) into the frame named by the dotted path
// frameRef ("self", "parent", or frame names), starting at windowRef, window.frameBase or this page.
// The server's paths do not know the ControlFrame helper frame "<name>---0" that wraps the frame of
// an element in a control window, so going up skips it and a name missing in a window is looked up
// inside its helper.
function loadFrame(windowRef, frameRef, url) {
	try {
		var w = windowRef || window.frameBase || window;
		var names = frameRef ? frameRef.split('.') : [];
		for (var i = 0; i < names.length; i++) {
			if (names[i] == 'parent') {
				w = w.parent;
				if (/---0$/.test(w.name)) {
					w = w.parent;
				}
			} else if (names[i] != 'self') {
				w = w.frames[names[i]] || w.frames[names[i] + '---0'].frames[names[i]];
			}
		}
		w.location.href = new URL(url, location.href).href;
	} catch (e) {}
}

// style is 'newwindow', 'layer' or 'mainwindow'; features is left=..,top=..,width=..,height=..,title="..".
function openWindowElement(stid, features, style) {
	var url = new URL('webpage.aspx?stid=' + encodeURIComponent(stid), location.href).href;
	var t = /,?title="(.*)"$/.exec(features);
	var title = t ? t[1] : '';
	var size = t ? features.slice(0, t.index) : features;
	var w;
	if (style == 'newwindow') {
		w = window.open(url, stid, size);
	} else {
		var doc = mainTop().mainframe.document;
		if (style == 'layer') {
			var n = {};
			size.replace(/(\w+)=(-?\d+)/g, function (m, k, v) { n[k] = v + 'px'; });
			var layer = doc.getElementById('dialogContent');
			layer.innerHTML = '<div style="background:activecaption;color:captiontext;padding:2px"></div><iframe frameborder="0"></iframe>';
			layer.firstChild.textContent = title;
			layer.lastChild.style.width = n.width;
			layer.lastChild.style.height = n.height;
			layer.lastChild.src = url;
			layer.style.left = n.left;
			layer.style.top = n.top;
			layer.style.display = 'block';
			doc.getElementById('semiTransparentDiv').style.display = 'block';
			w = layer.lastChild.contentWindow;
		} else {
			w = doc.getElementById('webpageFrame').contentWindow;
			w.location.href = url;
		}
	}
	windowRegistry()[stid] = w;
}

function openWindow(url, name, features) {
	window.open(url, name, features);
}

// The page that holds controlClicked (the window page, which loads window.js), or null.
function getWindow() {
	for (var w = window; ; w = w.parent) {
		if (typeof w.controlClicked != 'undefined') {
			return w;
		}
		if (w == w.parent) {
			return null;
		}
	}
}

// Last right-click position, for the menu the grid opens from a load script after a postback.
document.addEventListener('contextmenu', function (e) {
	sessionStorage.menuX = e.clientX;
	sessionStorage.menuY = e.clientY;
}, true);

// Shows the page's contextMenuPanel over the visible page and loads the menu into its frame.
function openContextMenu(event, structureName, special, recid) {
	var panel = document.getElementById('contextMenuPanel');
	var x = event.clientX == null ? sessionStorage.menuX : event.clientX;
	var y = event.clientY == null ? sessionStorage.menuY : event.clientY;
	event.stopPropagation();
	event.preventDefault();
	panel.style.left = window.scrollX + 'px';
	panel.style.top = window.scrollY + 'px';
	panel.style.visibility = 'visible';
	panel.onclick = hideContextMenu;
	document.getElementById('contextMenuFrame').src = 'contextmenu.aspx?stid=' + encodeURIComponent(structureName)
		+ '&special=' + encodeURIComponent(special) + '&recid=' + encodeURIComponent(recid)
		+ '&x=' + (x || 0) + '&y=' + (y || 0);
	return false;
}

function hideContextMenu() {
	document.getElementById('contextMenuPanel').style.visibility = 'hidden';
}

// F5 in any frame of a window of frames (a control window) refreshes the window's views through the
// server instead of reloading the page: the window page, without the close post of its unload, loads
// controlwindow.aspx with key=F5. Other windows (edit window, dialogs) keep the browser's F5.
document.addEventListener('keydown', function (e) {
	var w = e.keyCode == 116 ? getWindow() : null;
	if (w && w.document.body.tagName == 'FRAMESET') {
		e.preventDefault();
		w.controlClicked = true;
		w.location.href = new URL('controlwindow.aspx?stid=' + encodeURIComponent(w.structureName) + '&key=F5', w.location.href).href;
	}
}, true);
