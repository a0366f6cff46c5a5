// Script of window pages (WindowPage, Dialog).
// Set to true (DisableCloseEvent) while a control of the window posts, read by dialog forms.
var controlClicked = false;

// Closes this window page: hides it when it is shown as a layer, else closes the browser window.
function closeWindow(arg, silent) {
	var f = window.frameElement;
	if (f && f.parentNode.id == 'dialogContent') {
		f.parentNode.style.display = 'none';
		f.ownerDocument.getElementById('semiTransparentDiv').style.display = 'none';
	} else {
		top.close();
	}
}

function focusInput(clientId) {
	var input = document.getElementById(clientId);
	if (input) {
		input.focus();
	}
}
