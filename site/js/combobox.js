// Script of EditableDropDownList: on the first click on the list, the hidden text box is laid
// over the list's text area, so a value can be typed or picked from the list.
function toCombo(inputId, buttonId, listId) {
	var input = document.getElementById(inputId);
	var list = document.getElementById(listId);
	var button = document.getElementById(buttonId);
	if (input.style.display != 'none') {
		return;
	}
	input.style.position = 'absolute';
	input.style.boxSizing = 'border-box';
	input.style.width = (list.offsetWidth - 20) + 'px';
	input.style.height = list.offsetHeight + 'px';
	input.style.display = '';
	list.addEventListener('change', function () {
		input.value = list.options[list.selectedIndex].text;
		input.focus();
	});
	if (button) {
		button.onclick = function () {
			list.style.display = list.style.display == 'none' ? '' : 'none';
			return false;
		};
	}
}
