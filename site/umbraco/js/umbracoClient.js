// Stand-in for the CMS host's back-office client script: the shell's API (UmbClientMgr, openModal, openDialog,
// speech bubbles, tree sync) and its trees, loaded from tree.aspx. Pages in the shell's frames include this file
// too and then call the shell's API. Not the host itself. All relative URLs are relative to /umbraco/.
(function () {
    if (window !== top && top.UmbClientMgr) {
        window.UmbClientMgr = top.UmbClientMgr;
        window.openModal = top.openModal;
        window.openDialog = top.openDialog;
        return;
    }
    var actionNode = null, activeTree = null, onModalClose = null, loaded = {};

    function byId(id) { return document.getElementById(id); }
    function enc(v) { return encodeURIComponent(v == null ? '' : v); }
    function request(method, url, body, done) {
        var x = new XMLHttpRequest();
        x.open(method, url);
        if (body) x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
        x.onload = function () { done(x.status == 200 ? JSON.parse(x.responseText) : { error: x.status + ' ' + x.responseText }); };
        x.send(body);
    }
    function run(script) { if (script) (0, eval)(script.replace(/^javascript:/, '')); }
    function loadScripts(list) { (list || []).forEach(function (s) { if (!loaded[s]) { loaded[s] = true; run(s); } }); }

    // A tree node: its text runs its action, [+] loads its children from its source, the menu button (or a right
    // click) shows its menu.
    function nodeElement(node) {
        var li = document.createElement('li');
        li.node = node;
        li.setAttribute('data-id', node.id);
        li.innerHTML = (node.source ? '<a href="#" class="toggle">[+]</a> ' : '') + '<a href="#" class="text"></a> <a href="#" class="menu">&#8230;</a><ul></ul>';
        li.querySelector('.text').textContent = node.text;
        if (node.dimmed) li.className = 'dimmed';
        li.querySelector('.text').onclick = function () { actionNode = node; select(li); run(node.action); return false; };
        li.querySelector('.menu').onclick = function (e) { showMenu(li, e); return false; };
        li.oncontextmenu = function (e) { e.stopPropagation(); showMenu(li, e); return false; };
        if (node.source) li.querySelector('.toggle').onclick = function () {
            if (li.expanded) { li.lastChild.innerHTML = ''; li.expanded = false; } else expand(li);
            return false;
        };
        return li;
    }
    function expand(li, done) {
        var ul = li.lastChild;
        if (!li.node.source) { if (done) done(); return; }
        request('GET', li.node.source + (li.node.source.indexOf('?') < 0 ? '?' : '&') + 'rnd=' + Math.random(), null, function (r) {
            ul.innerHTML = '';
            if (r.error) { ul.textContent = r.error; return; }
            loadScripts(r.scripts);
            r.nodes.forEach(function (n) { ul.appendChild(nodeElement(n)); });
            li.expanded = true;
            if (done) done();
        });
    }
    function select(li) {
        Array.prototype.forEach.call(document.querySelectorAll('#trees li.selected'), function (e) { e.classList.remove('selected'); });
        li.classList.add('selected');
    }
    function parentNodeElement(li) { var p = li.parentNode.parentNode; return p && p.node ? p : null; }

    function showMenu(li, e) {
        actionNode = li.node;
        var menu = byId('menu'), items = li.node.menu.filter(function (m, i, all) {
            return !m.separator || (i > 0 && i < all.length - 1 && !all[i - 1].separator);
        });
        menu.innerHTML = '';
        items.forEach(function (m) {
            var item = document.createElement('li');
            if (m.separator) { item.innerHTML = '<hr/>'; menu.appendChild(item); return; }
            item.innerHTML = '<a href="#"></a>';
            item.firstChild.textContent = m.label;
            item.firstChild.setAttribute('data-alias', m.alias);
            item.firstChild.onclick = function () {
                menu.style.display = 'none';
                actionNode = li.node;
                window.actionElement = li;
                if (m.dialog) UmbClientMgr.openModalWindow(m.dialog, m.title, true, 600, 500);
                else run(m.js);
                return false;
            };
            menu.appendChild(item);
        });
        window.actionElement = li;
        menu.style.left = (e ? e.pageX : 0) + 'px';
        menu.style.top = (e ? e.pageY : 0) + 'px';
        menu.style.display = items.length ? '' : 'none';
    }

    // The host's own menu actions.
    window.actionNew = function () {
        var li = window.actionElement;
        UmbClientMgr.openModalWindow('create.aspx?nodeType=' + enc(li.node.nodeType) + '&nodeId=' + enc(li.node.id), 'Create', true, 500, 300,
            0, 0, [], function () { expand(li); });
    };
    window.actionDelete = function () {
        var li = window.actionElement;
        if (!confirm('Delete ' + li.node.text + '?')) return;
        request('POST', 'tree.aspx', 'delete=' + enc(li.node.id) + '&nodeType=' + enc(li.node.nodeType), function (r) {
            if (r.error) UmbClientMgr.speechBubble('error', 'Delete', r.error);
            var parent = parentNodeElement(li);
            if (parent) expand(parent); else li.parentNode.removeChild(li);
        });
    };
    window.actionRefresh = function () { expand(window.actionElement); };

    window.UmbClientMgr = {
        contentFrame: function (url) { byId('right').src = url; },
        openModalWindow: function (url, title, showHeader, width, height, top, left, closeTriggers, onClose) {
            var modal = byId('modal'), frame = byId('modalFrame');
            onModalClose = onClose || null;
            byId('modalTitle').textContent = title || '';
            frame.style.width = (width || 600) + 'px';
            frame.style.height = (height || 400) + 'px';
            frame.src = url;
            modal.style.display = '';
        },
        closeModalWindow: function (value) {
            var callback = onModalClose;
            onModalClose = null;
            byId('modal').style.display = 'none';
            byId('modalFrame').src = 'about:blank';
            if (callback) callback({ outVal: value });
        },
        mainTree: function () {
            return {
                getActionNode: function () { return actionNode ? { nodeId: actionNode.id, nodeType: actionNode.nodeType, nodeName: actionNode.text } : null; },
                reloadActionNode: function () { if (window.actionElement) expand(window.actionElement); }
            };
        },
        mainWindow: function () { return window; },
        setActiveTreeType: function (alias) { activeTree = alias; },
        // Expands the active tree along a path of node ids ("-1,init,x"), reloading on the way when forced.
        syncTree: function (path, forceReload) {
            var ids = path.split(','), i = 0;
            var tree = document.querySelector('#trees ul.tree[data-alias="' + activeTree + '"]') || document.querySelector('#trees ul.tree');
            (function step(container) {
                while (container && i < ids.length) {
                    var id = ids[i++], li = Array.prototype.filter.call(container.children, function (c) { return c.getAttribute('data-id') == id; })[0];
                    if (!li) continue;
                    select(li);
                    if (i < ids.length) { if (forceReload || !li.expanded) expand(li, function () { step(li.lastChild); }); else step(li.lastChild); }
                    else if (forceReload) expand(li);
                    return;
                }
            })(tree);
        },
        speechBubble: function (icon, header, body) {
            var bubble = byId('speechbubble');
            bubble.className = icon;
            bubble.textContent = header + ': ' + body;
            bubble.style.display = '';
            setTimeout(function () { bubble.style.display = 'none'; }, 6000);
        }
    };
    window.openModal = function (url, title, height, width) { UmbClientMgr.openModalWindow(url, title, true, width, height); };
    window.openDialog = function (title, url, width, height) { UmbClientMgr.openModalWindow(url, title, true, width, height); };

    // Each tree of the section: its root node, expanded.
    window.addEventListener('load', function () {
        var app = byId('trees').getAttribute('data-app');
        Array.prototype.forEach.call(document.querySelectorAll('#trees ul.tree'), function (ul) {
            request('GET', 'tree.aspx?app=' + enc(app) + '&treeType=' + enc(ul.getAttribute('data-alias')) + '&rootNode=true', null, function (r) {
                if (r.error) { ul.textContent = r.error; return; }
                loadScripts(r.scripts);
                var li = nodeElement(r.root);
                ul.appendChild(li);
                expand(li);
            });
        });
        document.addEventListener('click', function () { byId('menu').style.display = 'none'; });
        // A route "#/<section>/framed/<url>" (the url encoded twice) opens the url in the section's content frame.
        var route = /^#\/(\w+)\/framed\/(.+)$/.exec(location.hash);
        if (route && route[1] != app) location.replace('umbraco.aspx?app=' + route[1] + location.hash);
        else if (route) UmbClientMgr.contentFrame(decodeURIComponent(decodeURIComponent(route[2])));
    });
})();
