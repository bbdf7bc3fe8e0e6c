// Client helpers of the Courier pages: page-method calls and query values.
function courierCall(url, args, done, failed) {
    jQuery.ajax({
        type: 'POST', url: url, data: JSON.stringify(args || {}), contentType: 'application/json; charset=utf-8', dataType: 'json',
        success: function (r) { done(r.d); },
        error: function (x) { if (failed) failed(x.responseText); }
    });
}
function courierQuery(name) {
    var m = new RegExp('[?&]' + name + '=([^&#]*)', 'i').exec(location.search);
    return m ? decodeURIComponent(m[1].replace(/\+/g, ' ')) : '';
}
function courierText(v) { return jQuery('<span/>').text(v == null ? '' : String(v)).html(); }
