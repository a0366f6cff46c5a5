// Stores the window offset as "x_y" in the hidden dummyinput; Login.aspx.cs parses it on login.
function seizure() {
	var x = typeof window.screenX == 'number' ? window.screenX : window.screenLeft;
	var y = typeof window.screenY == 'number' ? window.screenY : window.screenTop;
	searchElementById(/dummyinput/).value = Math.round(x || 0) + '_' + Math.round(y || 0);
}
