// The entries grid: pages of entries from webservices/Records.aspx (grid JSON), one column per field,
// approve/delete per entry, record actions per entry and record set actions on the checked entries.
function stateValue() { return $('select[id$="dd_state"]').val(); }
function dateValue() { return $('select[id$="dd_timespan"]').val(); }
function cell(text) { return $('<td/>').text(text == null ? '' : text); }
function renderString(o) { return o.aData[o.iDataColumn]; }
function renderLongString(o) { var v = o.aData[o.iDataColumn] || ''; return v.length > 100 ? v.substring(0, 100) + '...' : v; }
function renderInteger(o) { return o.aData[o.iDataColumn]; }
function renderDate(o) { return (o.aData[o.iDataColumn] || '').replace('T', ' '); }
function renderBoolean(o) { var v = (o.aData[o.iDataColumn] || '').toLowerCase(); return v == 'true' || v == 'on' ? 'yes' : (v == '' ? '' : 'no'); }

function FetchRecords() {
    $.get('webservices/Records.aspx', { guid: formGuid, state: stateValue(), date: dateValue(), iDisplayStart: start, iDisplayLength: length, iSortDir_0: sortDir, r: Math.random() },
        function (text) {
            var data = JSON.parse(text), body = $('#entries tbody').empty();
            $.each(data.aaData, function (i, row) {
                var tr = $('<tr/>');
                var first = $('<td/>').append($('<input type="checkbox" class="select"/>').val(row[0]));
                first.append(' ').append($('<a href="#">actions</a>').click(function (e) { ShowRecordActions(row[0], e); return false; }));
                first.append(' ').append($('<a href="#">approve</a>').click(function () { RecordMode('approve', row[0]); return false; }));
                first.append(' ').append($('<a href="#">delete</a>').click(function () { if (confirm('Delete this entry?')) RecordMode('delete', row[0]); return false; }));
                tr.append(first);
                for (var c = 1; c < row.length; c++) {
                    var col = columns[c] || {};
                    var td = cell(col.fnRender ? col.fnRender({ aData: row, iDataColumn: c }) : row[c]);
                    if (hidden[c]) td.hide();
                    tr.append(td);
                }
                body.append(tr);
            });
            $('#pageinfo').text((data.iTotalRecords == 0 ? 0 : start + 1) + '-' + Math.min(start + length, data.iTotalRecords) + ' of ' + data.iTotalRecords);
            window.totalRecords = data.iTotalRecords;
        }, 'text');
}
function Page(step) {
    var next = start + step * length;
    if (next < 0 || next >= (window.totalRecords || 0)) return;
    start = next;
    FetchRecords();
}
function ToggleSort() { sortDir = sortDir == 'desc' ? 'asc' : 'desc'; start = 0; FetchRecords(); }
function fnShowHide(col, el) {
    hidden[col] = !hidden[col];
    $('#entries tr').each(function () { $(this).children().eq(col).toggle(!hidden[col]); });
    $(el).css('text-decoration', hidden[col] ? 'line-through' : 'none');
}
function RecordMode(mode, id) {
    $.get('webservices/Records.aspx', { mode: mode, guid: formGuid, record: id, r: Math.random() }, function () { FetchRecords(); });
}
function ShowRecordActions(id, e) {
    selectedContextGuid = id;
    $('#recordactions').css({ left: e.pageX, top: e.pageY }).show();
}
function CheckedRecords() { return $('#entries tbody .select:checked').map(function () { return this.value; }).get().join(','); }

function ExecuteRecordAction(id, needsConfirm, message) {
    $('#recordactions').hide();
    if (needsConfirm && !confirm(message)) return;
    $.get('webservices/RecordActions.aspx', { form: formGuid, action: id, record: selectedContextGuid, r: Math.random() }, function (status) {
        if (status.indexOf('Complete') != 0) alert(status);
        FetchRecords();
    }, 'text');
}
function ShowRecordActionSettingsDialog(id) {
    $('#recordactions').hide();
    ContourOpenDialog('executeRecordAction.aspx?action=' + id + '&form=' + formGuid + '&record=' + selectedContextGuid, 500, 400);
}
function ExecuteRecordSetAction(id, needsConfirm, message) {
    var records = CheckedRecords();
    if (records == '') { alert('Check one or more entries first'); return; }
    if (needsConfirm && !confirm(message)) return;
    $.get('webservices/RecordActions.aspx', { form: formGuid, action: id, records: records, r: Math.random() }, function (status) {
        if (status.indexOf('Complete') != 0) alert(status);
        FetchRecords();
    }, 'text');
}
function ShowRecordSetActionSettingsDialog(id) {
    var records = CheckedRecords();
    if (records == '') { alert('Check one or more entries first'); return; }
    ContourOpenDialog('executeRecordAction.aspx?action=' + id + '&form=' + formGuid + '&records=' + records, 500, 400);
}
function CloseRecordActionSettingsDialog(refresh) {
    ContourCloseDialog();
    if (refresh) FetchRecords();
}
function ShowExportFormEntriesDialog() {
    ContourOpenDialog('exportFormEntriesDialog.aspx?guid=' + formGuid, 500, 400);
}
$(document).ready(function () {
    FetchRecords();
    $(document).click(function (e) { if (!$(e.target).closest('#recordactions, #entries a').length) $('#recordactions').hide(); });
});
