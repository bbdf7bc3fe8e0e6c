<%@ Control Language="C#" AutoEventWireup="true" Inherits="Umbraco.Courier.UI.Usercontrols.SystemItemSelector" %>
<div class="systemItemSelector" id="<%= ClientID %>_items"></div>
<script type="text/javascript">
  (function () {
    var service = '<%= ResolveUrl(Umbraco.Courier.Core.Settings.treeWebservicesPath) %>', linkList = <%= LinkList ? "true" : "false" %>;
    var root = jQuery('#<%= ClientID %>_items');
    function load(id, container) {
      jQuery.getJSON(service, { id: id }, function (items) {
        var ul = jQuery('<ul/>').appendTo(container.empty());
        jQuery.each(items, function (i, item) {
          var parts = item.key.split('_'), li = jQuery('<li/>').addClass(item.addClass).appendTo(ul);
          if (linkList) {
            jQuery('<a/>').text(item.title).attr('href', '<%= ResolveUrl("~/umbraco/plugins/courier/dialogs/transferItem.aspx") %>?providerguid=' + parts[parts.length - 1]
              + '&itemid=' + encodeURIComponent(parts.slice(0, -1).join('_')) + '&itemname=' + encodeURIComponent(item.title)).appendTo(li);
          } else {
            jQuery('<input type="checkbox"/>').val(item.key).change(function () {
              if (window.courierItemChecked) window.courierItemChecked(item.key, item.title, this.checked);
            }).appendTo(li);
            jQuery('<span/>').text(' ' + item.title).appendTo(li);
          }
          if (item.isLazy) {
            var children = jQuery('<div/>');
            jQuery('<a href="#"> [+]</a>').click(function () { load(item.key, children); jQuery(this).remove(); return false; }).appendTo(li);
            children.appendTo(li);
          }
        });
      });
    }
    load('<%= ParentID %>', root);
  })();
</script>
