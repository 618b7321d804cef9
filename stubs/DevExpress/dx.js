// Client script of the DevExpress stand-in (stubs/DevExpress): the controls' client members, set on
// their elements, which the page reaches by ID.
Object.assign(HTMLElement.prototype, {
    GetText: function () { return 'value' in this ? this.value : this.innerHTML; },
    SetText: function (text) { if ('value' in this) this.value = text; else this.innerHTML = text; },
    GetValue: function () { return this.GetText(); },
    Show: function () {
        this.style.display = 'block';
        var focus = this.querySelector('[autofocus]');
        if (focus) focus.focus();
    },
    Hide: function () { this.style.display = 'none'; },
    ShowAtPos: function (x, y) { this.style.left = x + 'px'; this.style.top = y + 'px'; this.Show(); },
    ShowAtElement: function (e) { var r = e.getBoundingClientRect(); this.ShowAtPos(r.left + scrollX, r.bottom + scrollY); },
    GetItemByName: function (name) {
        var item = this.querySelector('[data-name="' + name + '"]');
        return { SetEnabled: function (enabled) { item.disabled = !enabled; } };
    },
    PerformCallback: function (parameter) { __doPostBack(this.id, 'C' + parameter); },
    StartEditRow: function (visibleIndex) { __doPostBack(this.id, 'E' + visibleIndex); },
    UpdateEdit: function () { __doPostBack(this.id, 'U'); },
    CancelEdit: function () { __doPostBack(this.id, 'X'); },
    PerformWindowCallback: function (window, parameter) {
        var form = new FormData(document.forms[0]), self = this;
        form.set('__EVENTTARGET', this.id);
        form.set('__EVENTARGUMENT', parameter);
        fetch(location.href, { method: 'POST', body: form }).then(function (r) { return r.text(); }).then(function (html) {
            self.innerHTML = new DOMParser().parseFromString(html, 'text/html').getElementById(self.id).innerHTML;
            self.Show();
        });
    }
});
document.addEventListener('click', function () {
    document.querySelectorAll('[data-name]').forEach(function (item) { item.parentNode.style.display = 'none'; });
});
