// The forms designer: pages, fieldsets, fields, prevalues and conditions edited in the page (EditForm.ascx);
// DesignerHtml() is the markup that UmbracoContour.Webservices.Designer.Save reads back. New items carry no rel.
var currentField = null;

function esc(text) { return $('<div/>').text(text == null ? '' : text).html(); }
function caption(text) { return text == '' ? 'Click to edit' : text; }
function DesignerHtml() { return $('#formdesigner').html(); }

function newPage() {
    return $('<div class="page"><h2><span class="pagename">Click to edit</span> <span class="actions"></span></h2><div class="fieldsets"></div></div>');
}
function newFieldset() {
    return $('<div class="fieldset"><h3><span class="fieldsetname">Click to edit</span> <span class="actions"></span></h3><div class="fields"></div></div>');
}
function newField() {
    return $('<div class="field" fieldcaption="" fieldtype="" fieldmandatory="false" fieldregex="" fieldtooltip="" fieldrequirederrormessage="" fieldinvaliderrormessage=""'
        + ' fieldenablecondition="false" fieldconditionactiontype="0" fieldconditionlogictype="0"><div class="fieldheader"><span class="fieldcaption"></span>'
        + '<span class="mandatory"></span> <span class="actions"></span></div><div class="fieldpreview"></div><div class="fieldprevalues"></div>'
        + '<div class="additionalsettings" style="display:none"></div><div class="conditionrules" style="display:none"></div></div>');
}

function link(text, handler) { return $('<a href="#" class="designeraction"></a>').text(text).click(function () { handler($(this)); return false; }); }

// Adds the edit links to every item (none in read-only mode; no adding or removing in limited mode).
function Decorate(root) {
    if (window.contourReadOnly) return;
    var limited = window.contourLimited === true;
    $(root).find('.page > h2 > .actions').add($(root).filter('.page').find('> h2 > .actions')).each(function () {
        var a = $(this).empty();
        if (limited) return;
        a.append(link('add fieldset', function (l) { var fs = newFieldset(); l.closest('.page').children('.fieldsets').append(fs); Decorate(fs); }));
        a.append(' ').append(link('delete page', function (l) { if (confirm('Delete this page?')) l.closest('.page').remove(); }));
    });
    $(root).find('.fieldset > h3 > .actions').add($(root).filter('.fieldset').find('> h3 > .actions')).each(function () {
        var a = $(this).empty();
        if (limited) return;
        a.append(link('add field', function (l) { var f = newField(); l.closest('.fieldset').children('.fields').append(f); Decorate(f); OpenFieldDialog(f); }));
        a.append(' ').append(link('delete fieldset', function (l) { if (confirm('Delete this fieldset?')) l.closest('.fieldset').remove(); }));
    });
    $(root).find('.field .fieldheader > .actions').add($(root).filter('.field').find('.fieldheader > .actions')).each(function () {
        var a = $(this).empty();
        a.append(link('edit', function (l) { OpenFieldDialog(l.closest('.field')); }));
        if (!limited) a.append(' ').append(link('delete', function (l) { if (confirm('Delete this field?')) l.closest('.field').remove(); }));
    });
}

function Rename(span) {
    if (window.contourReadOnly) return;
    var current = span.text() == 'Click to edit' ? '' : span.text();
    var name = prompt('Caption', current);
    if (name != null) span.text(caption($.trim(name)));
}

function AddConditionRule(field, operator, value, id) {
    var row = $('<div class="fd_rule"><select class="fd_rulefield"></select> <select class="fd_ruleoperator"></select> <input type="text" class="fd_rulevalue" /> </div>');
    $('#formdesigner .field[rel]').each(function () {
        $('<option/>').val($(this).attr('rel')).text($(this).attr('fieldcaption')).appendTo(row.find('.fd_rulefield'));
    });
    row.find('.fd_ruleoperator').html($('#fd_operators').html());
    row.find('.fd_rulefield').val(field);
    row.find('.fd_ruleoperator').val(String(operator));
    row.find('.fd_rulevalue').val(value);
    row.attr('ruleid', id || '');
    row.append(link('remove', function (l) { l.closest('.fd_rule').remove(); }));
    $('#fd_rules').append(row);
}

// Shows the settings block of the chosen field type in the dialog, filled from the field's settings.
function ShowTypeSettings(type, field) {
    $('#fieldtypesettings').append($('#fd_settings').children());
    var block = $('#fieldtypesettings .fieldtypesettings[rel="' + type + '"]');
    block.find('.fieldtypesetting').each(function () {
        var input = $(this).find('input,select,textarea').first();
        var value = field ? field.find('.additionalsetting[rel="' + $(this).attr('rel') + '"]').text() : '';
        if (input.is(':checkbox')) input.prop('checked', value.toLowerCase() == 'true'); else input.val(value);
    });
    $('#fd_settings').append(block);
    var prevalues = $('#fd_type option:selected').attr('prevalues') == 'true';
    $('#fd_prevaluesblock').toggle(prevalues);
    $('#fd_prevalues').closest('p').toggle($('#fd_prevaluesource option:selected').attr('crud') == '1');
}

function OpenFieldDialog(field) {
    currentField = field;
    $('#fd_caption').val(field.attr('fieldcaption'));
    if (field.attr('fieldtype')) $('#fd_type').val(field.attr('fieldtype'));
    $('#fd_mandatory').prop('checked', field.attr('fieldmandatory') == 'true');
    $('#fd_regex').val(field.attr('fieldregex'));
    $('#fd_tooltip').val(field.attr('fieldtooltip'));
    $('#fd_requirederrormessage').val(field.attr('fieldrequirederrormessage'));
    $('#fd_invaliderrormessage').val(field.attr('fieldinvaliderrormessage'));
    $('#fd_prevaluesource').val(field.find('.fieldprevalues').attr('type') || '');
    $('#fd_prevalues').val(field.find('.prevalue').map(function () { return $(this).text(); }).get().join('\n'));
    $('#fd_condition').prop('checked', field.attr('fieldenablecondition') == 'true');
    $('#fd_actiontype').val(field.attr('fieldconditionactiontype'));
    $('#fd_logictype').val(field.attr('fieldconditionlogictype'));
    $('#fd_rules').empty();
    field.find('.conditionrule').each(function () {
        AddConditionRule($(this).attr('field'), $(this).attr('operator'), $(this).text(), $(this).attr('id'));
    });
    $('#fd_type').prop('disabled', window.contourLimited === true);
    ShowTypeSettings($('#fd_type').val(), field);
    $('#fielddialog').show();
}

function CloseFieldDialog() {
    if (currentField && !currentField.attr('fieldtype')) currentField.remove();
    currentField = null;
    $('#fielddialog').hide();
}

function SaveFieldDialog() {
    var f = currentField, type = $('#fd_type').val();
    f.attr('fieldcaption', $('#fd_caption').val()).attr('fieldtype', type).attr('fieldmandatory', String($('#fd_mandatory').prop('checked')))
        .attr('fieldregex', $('#fd_regex').val()).attr('fieldtooltip', $('#fd_tooltip').val())
        .attr('fieldrequirederrormessage', $('#fd_requirederrormessage').val()).attr('fieldinvaliderrormessage', $('#fd_invaliderrormessage').val())
        .attr('fieldenablecondition', String($('#fd_condition').prop('checked')))
        .attr('fieldconditionactiontype', $('#fd_actiontype').val()).attr('fieldconditionlogictype', $('#fd_logictype').val());
    f.find('.fieldcaption').text($('#fd_caption').val());
    f.find('.fieldheader .mandatory').text($('#fd_mandatory').prop('checked') ? '*' : '');

    // prevalues: a value already there keeps its id
    var pv = f.find('.fieldprevalues'), values = [];
    if ($('#fd_type option:selected').attr('prevalues') == 'true') {
        var old = {};
        pv.find('.prevalue').each(function () { old[$(this).text()] = $(this).attr('rel'); });
        pv.attr('type', $('#fd_prevaluesource').val()).empty();
        if ($('#fd_prevaluesource option:selected').attr('crud') == '1')
            $.each($('#fd_prevalues').val().split('\n'), function (i, v) {
                v = $.trim(v);
                if (v == '') return;
                values.push(v);
                var item = $('<div class="prevalue"></div>').text(v);
                if (old[v]) item.attr('rel', old[v]);
                pv.append(item);
            });
    } else pv.removeAttr('type').empty();

    var settings = f.find('.additionalsettings').empty();
    $('#fd_settings .fieldtypesetting').each(function () {
        var input = $(this).find('input,select,textarea').first();
        var value = input.is(':checkbox') ? String(input.prop('checked')) : input.val();
        settings.append($('<div class="additionalsetting"></div>').attr('rel', $(this).attr('rel')).text(value || ''));
    });

    var rules = f.find('.conditionrules').empty();
    $('#fd_rules .fd_rule').each(function () {
        var rule = $('<div class="conditionrule"></div>').attr('field', $(this).find('.fd_rulefield').val())
            .attr('operator', $(this).find('.fd_ruleoperator').val()).text($(this).find('.fd_rulevalue').val());
        if ($(this).attr('ruleid')) rule.attr('id', $(this).attr('ruleid'));
        if (rule.attr('field')) rules.append(rule);
    });

    UmbracoContour.Webservices.Designer.RenderFieldPreview(type, values, function (html) { f.find('.fieldpreview').html(html); });
    currentField = null;
    $('#fielddialog').hide();
}

$(document).ready(function () {
    $('#fd_type').change(function () { ShowTypeSettings($(this).val(), null); });
    $('#fd_prevaluesource').change(function () {
        var source = $(this).val();
        $('#fd_prevalues').closest('p').toggle($('option:selected', this).attr('crud') == '1');
        if (source != '') UmbracoContour.Webservices.Designer.GetPrevalues(source, function (xml) {
            $('#fd_prevalues').val($(xml).find('Value').map(function () { return $(this).text(); }).get().join('\n'));
        });
    });
    $(document).on('click', '#formdesigner .pagename, #formdesigner .fieldsetname', function () { Rename($(this)); });
    Decorate($('#formdesigner'));
    if (!window.contourReadOnly && !window.contourLimited)
        $('#designeractions').append(link('add page', function () { var p = newPage(); $('#formdesigner').append(p); Decorate(p); }));
});
