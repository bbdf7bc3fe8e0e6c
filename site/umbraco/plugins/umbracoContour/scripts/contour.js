// In-page dialog of the forms section: the dialog page, in an iframe over this page, reaches this page as parent.
function ContourOpenDialog(url, width, height) {
    var d = document.getElementById('contourdialog');
    if (!d) {
        d = document.createElement('div');
        d.id = 'contourdialog';
        d.style.cssText = 'position:fixed;left:40px;top:40px;background:#fff;border:1px solid #888;padding:4px;z-index:1000';
        d.innerHTML = '<div style="text-align:right"><a href="#" onclick="ContourCloseDialog();return false;">close</a></div><iframe frameborder="0"></iframe>';
        document.body.appendChild(d);
    }
    var frame = d.getElementsByTagName('iframe')[0];
    frame.style.width = (width || 600) + 'px';
    frame.style.height = (height || 400) + 'px';
    frame.src = url;
    d.style.display = '';
}
function ContourCloseDialog() {
    var d = document.getElementById('contourdialog');
    if (d) { d.style.display = 'none'; d.getElementsByTagName('iframe')[0].src = 'about:blank'; }
}
