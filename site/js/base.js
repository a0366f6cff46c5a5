// Helpers every page loads (UtilPage).
function addLoadEvent(fn) {
	window.addEventListener('load', fn, false);
}

// First element whose id matches regex (ids carry master/naming-container prefixes).
function searchElementById(regex) {
	var all = document.getElementsByTagName('*');
	for (var i = 0; i < all.length; i++) {
		if (all[i].id && regex.test(all[i].id)) {
			return all[i];
		}
	}
	return null;
}
