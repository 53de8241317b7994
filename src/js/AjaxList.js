// As the user types in obj, offers the entries of the list named listName (a datalist in the page)
// and puts the chosen entry's id in the box whose id is obj's id followed by "_hidden".
function CallAjax(obj, listName, e) {
    obj.setAttribute('list', listName);
    var hidden = document.getElementById(obj.id + '_hidden'), options = document.getElementById(listName).options;
    hidden.value = '';
    for (var i = 0; i < options.length; i++) {
        if (options[i].value == obj.value) hidden.value = options[i].getAttribute('data-id');
    }
}
var CallList = CallAjax;
