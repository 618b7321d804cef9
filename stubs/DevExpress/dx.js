// Client script of the DevExpress stand-in (stubs/DevExpress): one DxControl per control.
function DxControl(id, name) { this.id = id; this.name = name; }
DxControl.prototype = {
    el: function () { return document.getElementById(this.id); },
    GetText: function () { var e = this.el(); return 'value' in e ? e.value : e.innerHTML; },
    SetText: function (text) { var e = this.el(); if ('value' in e) e.value = text; else e.innerHTML = text; },
    GetValue: function () { return this.GetText(); },
    Focus: function () { this.el().focus(); },
    Show: function () {
        this.el().style.display = 'block';
        var focus = this.el().querySelector('[autofocus]');
        if (focus) focus.focus();
    },
    Hide: function () { this.el().style.display = 'none'; },
    ShowAtPos: function (x, y) { var s = this.el().style; s.left = x + 'px'; s.top = y + 'px'; this.Show(); },
    ShowAtElement: function (e) { var r = e.getBoundingClientRect(); this.ShowAtPos(r.left + scrollX, r.bottom + scrollY); },
    GetItemByName: function (name) {
        var item = this.el().querySelector('[data-name="' + name + '"]');
        return { SetEnabled: function (enabled) { item.disabled = !enabled; } };
    },
    PerformCallback: function (parameter) { __doPostBack(this.name, 'C' + parameter); },
    StartEditRow: function (visibleIndex) { __doPostBack(this.name, 'E' + visibleIndex); },
    UpdateEdit: function () { __doPostBack(this.name, 'U'); },
    CancelEdit: function () { __doPostBack(this.name, 'X'); },
    PerformWindowCallback: function (window, parameter) {
        var form = new FormData(document.forms[0]), self = this;
        form.set('__EVENTTARGET', this.name);
        form.set('__EVENTARGUMENT', parameter);
        fetch(location.href, { method: 'POST', body: form }).then(function (r) { return r.text(); }).then(function (html) {
            self.el().innerHTML = new DOMParser().parseFromString(html, 'text/html').getElementById(self.id).innerHTML;
            self.Show();
        });
    }
};
document.addEventListener('click', function () {
    document.querySelectorAll('[data-name]').forEach(function (item) { item.parentNode.style.display = 'none'; });
});
