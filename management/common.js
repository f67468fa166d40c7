// Client functions shared by the pages.
function SignOff() {
    window.location = '../stubs/login.aspx?ReturnUrl=' + encodeURIComponent(location.pathname + location.search);
}

// Lists the entries of `key` that begin with what was typed into box; a pick puts the shown text
// into box and the entry's code into box's "_hidden" twin.
function CallAjax(box, key, e) {
    var list = document.getElementById(box.id + '_list');
    if (!list) {
        list = document.createElement('div');
        list.id = box.id + '_list';
        box.parentNode.appendChild(list);
    }
    var request = new XMLHttpRequest();
    request.open('GET', 'CallAjax.ashx?key=' + encodeURIComponent(key) + '&q=' + encodeURIComponent(box.value));
    request.onload = function () {
        list.innerHTML = '';
        request.responseText.split('\n').forEach(function (line) {
            if (!line) return;
            var item = document.createElement('a');
            item.href = '#';
            item.style.display = 'block';
            item.textContent = line.split('~')[0];
            item.onclick = function () {
                box.value = line.split('~')[0];
                document.getElementById(box.id + '_hidden').value = line.split('~')[1];
                list.innerHTML = '';
                return false;
            };
            list.appendChild(item);
        });
    };
    request.send();
}
