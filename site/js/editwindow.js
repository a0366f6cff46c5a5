// Script of the edit window (EditWindowPage).
// Posts the form of the content page, which sits in the helper iframe of the second frame.
function sendPost() {
	frames[1].frames[0].document.forms[0].submit();
}
