/*
 * Takes edits from the form designer through ASP.NET script-service calls and writes them into
 * stored forms. SaveWithoutSettings parses the posted designer markup with HtmlAgilityPack and CSS
 * selectors. It first notes which stored pages, fieldsets and fields are missing from the markup.
 * It then rebuilds the form's page, fieldset and field tree in document order, saves the form, and
 * only after that deletes the missing items. Save writes form-level settings first and then passes
 * the same guid and markup to SaveWithoutSettings. The other methods give the designer field
 * previews and prevalue lists, and store default form settings.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Configuration;
using Fizzler.Systems.HtmlAgilityPack;
using System.ComponentModel;
using Umbraco.Forms.Core;
using Umbraco.Forms.Data.Storage;
using System.Web.Script.Services;
using umbraco;

namespace UmbracoContour.Webservices
{
    /// <summary>
    /// Summary description for Designer
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.Web.Script.Services.ScriptService]
    [ToolboxItem(false)]
    public class Designer : System.Web.Services.WebService
    {

        [WebMethod]
        [ScriptMethod]
        public bool SaveWithoutSettings(string guid, string design)
        {
            // Drops the cached entry keyed by the raw guid string before the form is loaded and
            // rewritten.
            Umbraco.Forms.Core.Services.CacheService.ClearCacheItem(guid);

            // A guid that is not a valid GUID string throws FormatException here, before any
            // storage is opened.
            var formGuid = new Guid(guid);
            
            // This storage stays open until the rebuilt form is saved. Every other storage below
            // is created and disposed around a single lookup or loop.
            var service = new FormStorage();

            var form = service.GetForm(formGuid);

            //feed our design to the HtmlAgilityPack to do our magic
            HtmlDocument doc = new HtmlDocument();

            // The markup marks items with the classes page, fieldset and field. A rel attribute
            // holds the stored Guid of an existing item. An item without rel is created as new.
            doc.LoadHtml(design);

            var rootNode = doc.DocumentNode;

            //Here we find all the fields which are still placed in the form. We use this to find which fields should be deleted

            List<Guid> fieldIdsToDelete = new List<Guid>();

            // Holds the Guids of every .field with a rel anywhere in the markup, whichever
            // fieldset it sits in. A CSS class selector matches whole class names, so .field does
            // not pick up .fieldset elements.
            var fieldIds = new List<Guid>();

            foreach (HtmlNode item in rootNode.QuerySelectorAll(".field"))
            {
                var node = item;
                if (node.Attributes["rel"] != null)
                {
                    // A rel that is not a valid Guid throws, and nothing is saved.
                    fieldIds.Add(new Guid(node.Attributes["rel"].Value));
                }

            }

            //get list of all fields
            var allFields = new List<Field>();

            // Reads the stored tree before form.Pages is cleared further down, so the comparison
            // is against what was saved before.
            foreach (var page in form.Pages)
            {
                foreach(var fieldSet in page.FieldSets)
                {
                    allFields.AddRange(fieldSet.Fields);
                }
            }

            //loop through field and check if the field exist in the new form
            foreach (var field in allFields)
            {
                // Example: stored fields A, B and C with markup holding A and C puts only B on the
                // delete list. A field dragged to another fieldset keeps its rel and survives.
                if (!fieldIds.Contains(field.Id)) {
                    fieldIdsToDelete.Add(field.Id);
                }
            }

            //All fieldsets

            List<Guid> fieldSetIds = new List<Guid>();

            // Same collection step as for fields, applied to fieldset elements.
            foreach (HtmlNode item in rootNode.QuerySelectorAll(".fieldset"))
            {
                var node = item;                
                var rel = node.Attributes["rel"];
                if (rel != null)
                {
                    fieldSetIds.Add(new Guid(rel.Value));
                }

            }

            // Flattens the stored fieldsets of all pages so a fieldset moved between pages is
            // still matched by its Guid.
            var allFieldSets = new List<FieldSet>();

            foreach (var page in form.Pages)
            {
                allFieldSets.AddRange(page.FieldSets);
            }

            List<Guid> fieldSetIdsToDelete = new List<Guid>();
            //loop through fieldsets and check if the fieldset exist in the new form
            foreach (var fieldSet in allFieldSets)
            {
                // Example: stored fieldsets F1 and F2 with only F1 in the markup marks F2 for
                // deletion after the save.
                if (!fieldSetIds.Contains(fieldSet.Id))
                {
                    fieldSetIdsToDelete.Add(fieldSet.Id);
                }
            }

            //All Pages

            List<Guid> pageIds = new List<Guid>();

            // Page Guids still present in the markup. Pages without rel are new and cannot be on
            // the delete list.
            foreach (HtmlNode item in rootNode.QuerySelectorAll(".page"))
            {
                var node = item;
                var rel = node.Attributes["rel"];

                if (rel != null)
                {
                    pageIds.Add(new Guid(rel.Value));
                }
            }

            List<Guid> pageIdsToDelete = new List<Guid>();

            //loop through pages and check if the page exist in the new form
            foreach (var page in form.Pages)
            {
                // Stored pages whose Guid is missing from the markup are deleted after the form is
                // saved.
                if (!pageIds.Contains(page.Id)) {
                    pageIdsToDelete.Add(page.Id);
                }
                
            }

            //FIELDSETS, PAGES AND FIELDS
            form.Pages.Clear();
            // Sort orders follow document order: the first .page gets 0, the next 1, and so on.
            // Fieldsets and fields are numbered the same way within their parent.
            var pageCount = 0;

            // The delete lists are already fixed at this point, so rebuilding the tree below
            // cannot change what gets deleted.
            foreach (HtmlNode pageNode in rootNode.QuerySelectorAll(".page"))
            {
                var node = pageNode;

                Umbraco.Forms.Core.Page page = null;

                if (node.Attributes["rel"] != null)
                {
                    var pageService = new PageStorage();
                    // An existing page is reloaded from storage by its Guid rather than taken from
                    // the form's old list. Any page property not set below keeps its stored value.
                    page = pageService.GetPage(new Guid(node.Attributes["rel"].Value));
                    pageService.Dispose();
                }
                else {                    
                    // No rel means the designer added this page, so a fresh page object is
                    // created.
                    page = Page.CreatePage();
                }

                var pageName = string.Empty;
                // A caption still showing the placeholder "Click to edit" is saved as an empty
                // string. Every .page must contain a .pagename element, otherwise reading
                // InnerText throws.
                if (StripLineBreaks(node.QuerySelector(".pagename").InnerText) != "Click to edit")
                    pageName = StripLineBreaks(node.QuerySelector(".pagename").InnerText);
                                                
                // Any literal "</form>" text is removed from the caption before it is stored.
                page.Caption = pageName.Replace("</form>", "");
                page.SortOrder = pageCount;

                // Fieldsets are cleared and refilled from the markup so the reloaded page does not
                // carry its stored list as well.
                page.FieldSets.Clear();
                var fieldsetCount = 0;

                // The search covers descendants of this page only, so each fieldset is attached to
                // the page that contains it in the markup.
                foreach (HtmlNode fieldsetNode in node.QuerySelectorAll(".fieldset"))
                    {
                        var fieldsetDiv = fieldsetNode;

                        FieldSet fieldset = null;

                        if (fieldsetDiv.Attributes["rel"] != null)
                        {
                            //existing fieldset
                            var fieldSetService = new FieldSetStorage();                                                        
                            // An existing fieldset is reloaded by its rel Guid, just as pages are.
                            // A fieldset without rel is created new.
                            fieldset = fieldSetService.GetFieldSet(new Guid(fieldsetDiv.Attributes["rel"].Value));
                            fieldSetService.Dispose();
                        }
                        else {
                            fieldset = FieldSet.Create();
                        }

                        var fieldsetName = string.Empty;

                        // Each .fieldset must contain a .fieldsetname element. The placeholder
                        // caption becomes an empty string.
                        if (StripLineBreaks(fieldsetDiv.QuerySelector(".fieldsetname").InnerText) != "Click to edit")
                            fieldsetName = StripLineBreaks(fieldsetDiv.QuerySelector(".fieldsetname").InnerText);

                        fieldset.Caption = fieldsetName.Replace("</form>", "");

                        fieldset.SortOrder = fieldsetCount;
                        
                        var fieldCount = 0;

                        // Fields are rebuilt from the markup in order, replacing the reloaded
                        // list.
                        fieldset.Fields.Clear();

                        foreach (HtmlNode fieldNode in fieldsetDiv.QuerySelectorAll(".field"))
                        {
                            var fieldDiv = fieldNode;

                            Field field = null;

                            // An existing field is reloaded by its rel Guid, so properties not set
                            // from the markup keep their stored values.
                            if (fieldDiv.Attributes["rel"] != null)
                            {
                                var fieldService = new FieldStorage();
                                //existing field
                                field = fieldService.GetField(new Guid(fieldDiv.Attributes["rel"].Value));
                                fieldService.Dispose();

                            }
                            else {
                                field = Field.Create();
                            }

                            // The fieldcaption, fieldtype, fieldmandatory and fieldregex
                            // attributes are required, and a missing one throws
                            // NullReferenceException. The optional attributes below leave the
                            // loaded or default value alone when absent.
                            field.Caption = StripLineBreaks(fieldDiv.Attributes["fieldcaption"].Value);

                            field.SortOrder = fieldCount;

                            // The fieldtype attribute must hold the Guid of a field type
                            // registered in the provider collection.
                            field.FieldType = Umbraco.Forms.Core.Providers.FieldTypeProviderCollection.Instance.GetProvider(new Guid(fieldDiv.Attributes["fieldtype"].Value));

                            // Convert.ToBoolean accepts "true" or "false" in any letter case and
                            // throws FormatException on other text.
                            field.Mandatory = Convert.ToBoolean(fieldDiv.Attributes["fieldmandatory"].Value);
                            field.RegEx = fieldDiv.Attributes["fieldregex"].Value;

                            //optional field
                            if (fieldDiv.Attributes["fieldtooltip"] != null)
                                field.ToolTip = fieldDiv.Attributes["fieldtooltip"].Value;

                            //optional field
                            if (fieldDiv.Attributes["fielddatasourcefield"] != null)
                                field.DataSourceFieldKey = fieldDiv.Attributes["fielddatasourcefield"].Value;

                            //optional field
                            if (fieldDiv.Attributes["fieldrequirederrormessage"] != null)
                                field.RequiredErrorMessage = fieldDiv.Attributes["fieldrequirederrormessage"].Value;

                            //optional field
                            if (fieldDiv.Attributes["fieldinvaliderrormessage"] != null)
                                field.InvalidErrorMessage = fieldDiv.Attributes["fieldinvaliderrormessage"].Value;

                            //reset settings
                            field.Settings.Clear();

                            // Settings are rebuilt only from .additionalsetting elements. Those
                            // with a missing or empty rel are skipped. The inner text is stored as
                            // the value without line-break stripping.
                            foreach (HtmlNode settingNode in fieldDiv.QuerySelectorAll(".additionalsetting"))
                            {
                                if (settingNode.Attributes["rel"] != null && !string.IsNullOrEmpty(settingNode.Attributes["rel"].Value)) {
                                    Setting<string, string> setting = default(Setting<string, string>);
                                    setting.Key = settingNode.Attributes["rel"].Value;
                                    setting.Value = settingNode.InnerText;
                                    field.Settings.Add(setting);
                                }
                            }

                            //pre-values

                            //If our field has pre-values, collect them
                            if (field.FieldType.SupportsPrevalues)
                            {
                                //get type or default type:
                                bool resetPrevalues = true;

                                // For field types that support prevalues, the field needs a
                                // .fieldprevalues element with a type attribute. A non-empty type
                                // is the Guid of a stored prevalue source. An empty type falls
                                // back to the default provider and sets resetPrevalues.
                                if (fieldDiv.QuerySelector(".fieldprevalues").Attributes["type"].Value != string.Empty)
                                {

                                    var prevalueTypeStorage = new PrevalueSourceStorage();
                                    var prevalueType = prevalueTypeStorage.GetPrevalueSource(new Guid(fieldDiv.QuerySelector(".fieldprevalues").Attributes["type"].Value));
                                    prevalueTypeStorage.Dispose();

                                    field.PreValueSource = prevalueType;
                                    resetPrevalues = false;

                                }
                                else
                                {
                                    field.PreValueSource = FieldPreValueSource.GetDefaultProvider();
                                    resetPrevalues = true;
                                }

                                // Prevalues are synced only when the source type's runtime class
                                // implements IFieldPreValueCrudSupport. For other sources this
                                // whole block is skipped.
                                if (typeof(IFieldPreValueCrudSupport).IsAssignableFrom(field.PreValueSource.Type.GetType()))
                                {
                                    // Stale prevalues are deleted only for a field that already
                                    // exists (it has a rel) or when a named source was chosen. A
                                    // new field on the default source skips deletion.
                                    if (fieldDiv.Attributes["rel"] != null || !resetPrevalues) {
                                       
                                        List<string> prevalueIds = new List<string>();
                                        foreach (HtmlNode prevalueNode in fieldDiv.QuerySelectorAll(".prevalue"))
                                        {
                                            var preValueDiv = prevalueNode;
                                            var prevalueNodeId = preValueDiv.Attributes["rel"];
                                            if (prevalueNodeId != null && !string.IsNullOrEmpty(prevalueNodeId.Value))
                                                prevalueIds.Add(prevalueNodeId.Value);
                                        }

                                        Field existingField = null;
                                        // A field whose Id is still the empty Guid is passed as
                                        // null, so the source returns its values without a field.
                                        if (field.Id != default(Guid))
                                            existingField = field;
                                        //remove all prevalue that is not in the lisk
                                        foreach (var prevalue in field.PreValueSource.Type.GetPreValues(existingField))
                                        {
                                            // Ids are compared as strings, so a rel must equal
                                            // Id.ToString() exactly. Example: stored ids 1, 2 and
                                            // 3 with markup rels 1 and 3 deletes 2 through the
                                            // source's DeleteValue.
                                            if (!prevalueIds.Contains(prevalue.Id.ToString())) {
                                                ((IFieldPreValueCrudSupport)field.PreValueSource.Type).DeleteValue(prevalue);
                                            }
                                        }

                                    }

                                    // Every .prevalue in the markup is added to field.PreValues
                                    // with sort orders 0, 1, 2 and so on, following markup order.
                                    var preValueSortOrder = 0;
                                    //add new
                                    foreach (HtmlNode prevalueNode in fieldDiv.QuerySelectorAll(".prevalue"))
                                    {
                                        var preValueDiv = prevalueNode;

                                        var prevalueNodeId = preValueDiv.Attributes["rel"];                                        

                                        // The text is HTML-decoded first, so "&amp;" becomes "&".
                                        // Line breaks are then stripped.
                                        var strValue = HttpUtility.HtmlDecode(preValueDiv.InnerText);

                                        var prevalue = Umbraco.Forms.Core.PreValue.Create();

                                        prevalue.Value = StripLineBreaks(strValue);

                                        prevalue.SortOrder = preValueSortOrder;

                                        // A prevalue without a rel keeps whatever Id
                                        // PreValue.Create gave it.
                                        if (prevalueNodeId != null && !string.IsNullOrEmpty(prevalueNodeId.Value))
                                            prevalue.Id = prevalueNodeId.Value;

                                        field.PreValues.Add(prevalue);

                                        preValueSortOrder++;
                                    }
                                }
                                
                            }

                            //conditional logic
                            Umbraco.Forms.Core.FieldCondition condition = new Umbraco.Forms.Core.FieldCondition();

                            // A new condition object replaces whatever condition the reloaded
                            // field had. It is tied to the field by field.Id.
                            condition.Rules = new List<Umbraco.Forms.Core.FieldConditionRule>();

                            condition.Field = field.Id;

                            // The fieldenablecondition, fieldconditionactiontype and
                            // fieldconditionlogictype attributes are required. The integers are
                            // cast to the enums without a range check.
                            condition.Enabled = Convert.ToBoolean(fieldDiv.Attributes["fieldenablecondition"].Value);
                            condition.ActionType = (Umbraco.Forms.Core.FieldConditionActionType)Convert.ToInt32(fieldDiv.Attributes["fieldconditionactiontype"].Value);
                            condition.LogicType = (Umbraco.Forms.Core.FieldConditionLogicType)Convert.ToInt32(fieldDiv.Attributes["fieldconditionlogictype"].Value);

                            // Each rule reads the Guid of the field it tests, an operator integer
                            // cast to the enum, and its inner text unchanged as the compared
                            // value. Rules without an id attribute keep the Id from the
                            // constructor.
                            foreach (HtmlNode ruleNode in fieldDiv.QuerySelectorAll(".conditionrule"))
                            {
                                var ruleDiv = ruleNode;

                                var rule = new Umbraco.Forms.Core.FieldConditionRule();
                                rule.Field = new Guid(ruleDiv.Attributes["field"].Value);
                                rule.Operator = (Umbraco.Forms.Core.FieldConditionRuleOperator)Convert.ToInt32(ruleDiv.Attributes["operator"].Value);
                                rule.Value = ruleDiv.InnerText;

                                if (ruleDiv.Attributes["id"] != null)
                                    rule.Id = new Guid(ruleDiv.Attributes["id"].Value);

                                condition.Rules.Add(rule);
                            }

                            field.Condition = condition;

                            fieldset.Fields.Add(field);

                            fieldCount += 1;
                        }

                        page.FieldSets.Add(fieldset);

                        fieldsetCount += 1;

                }

                // The page is added only after all its fieldsets and fields are built, so
                // form.Pages ends up in markup order.
                form.Pages.Add(page);

                pageCount += 1;
                    
            }

            //save
            service.UpdateForm(form);
            service.Dispose();

            //delete field
            var fieldStorage = new FieldStorage() ;
            // Deletion runs after UpdateForm, so the saved form no longer lists these fields. Each
            // id is reloaded and then passed to DeleteField.
            foreach (var fieldId in fieldIdsToDelete)
            {
                fieldStorage.DeleteField(fieldStorage.GetField(fieldId));
            }
            fieldStorage.Dispose();

            //delete fieldsets
            var fieldsetStorage = new FieldSetStorage();
            // Fieldsets are deleted after fields, using the same reload-then-delete pattern.
            foreach (var fieldsetId in fieldSetIdsToDelete)
            {
                fieldsetStorage.DeleteFieldSet(fieldsetStorage.GetFieldSet(fieldsetId));
            }
            fieldsetStorage.Dispose();

            //delete pages
            var pageStorage = new PageStorage();
            // Pages are deleted last, after their fields and fieldsets have been handled.
            foreach (var pageId in pageIdsToDelete)
            {
                pageStorage.DeletePage(pageStorage.GetPage(pageId));
            }
            pageStorage.Dispose();

            //clear cookies
            var coll = System.Web.HttpContext.Current.Request.Cookies;
            // Looks for the first request cookie whose name contains the fixed prefix followed by
            // the form id with its hyphens removed. It sends that cookie back dated one day in the
            // past so the browser drops it. The break means at most one cookie is expired.
            for (int i = 0; i < coll.AllKeys.Length; i++)
            {
                var cookieName = coll[i].Name;
                if (cookieName.Contains("SpryMedia_DataTables_entries" + form.Id.ToString().Replace("-", "")))
                {
                    var cookie = coll[i];
                    cookie.Expires = DateTime.Now.AddDays(-1);
                    System.Web.HttpContext.Current.Response.Cookies.Add(cookie);
                    break;
                }
            }            

            // Returns true whenever no exception escaped. Failures reach the caller as exceptions
            // and are caught only when the call comes through Save.
            return true;
        }

        /// <summary>
        /// Saves the settings panel and then the layout. Any exception, including one from
        /// SaveWithoutSettings, is logged and turned into false. Settings already saved stay saved
        /// if the layout step fails.
        /// </summary>
        [WebMethod]
        [ScriptMethod]
        public bool Save(string guid, string name, bool manualapproval, string message, string nodeid, string requiredmessage, string invalidmessage, bool showvalsum, bool hidefieldval, string value, int indicationtype, string indicator, bool disablestylesheet, bool saverecordlocaly)
        {
            // The cache is cleared outside the try, so a failure here is not logged or turned into
            // false.
            Umbraco.Forms.Core.Services.CacheService.ClearCacheItem(guid);

            try
            {
                var formGuid = new Guid(guid);

                var service = new FormStorage();

                var form = service.GetForm(formGuid);

				form.Name = name;
				form.ManualApproval = manualapproval;				
				form.RequiredErrorMessage = requiredmessage;
				form.InvalidErrorMessage = invalidmessage;
				form.ShowValidationSummary = showvalsum;
				form.HideFieldValidation = hidefieldval;
				form.MessageOnSubmit = message;
                form.Indicator = indicator;
                // The integer goes through its string form into Enum.Parse. A numeric string
                // parses even when it matches no defined member.
                form.FieldIndicationType = (Umbraco.Forms.Core.Enums.FormFieldIndication)Enum.Parse(typeof(Umbraco.Forms.Core.Enums.FormFieldIndication), indicationtype.ToString());
                form.DisableDefaultStylesheet = disablestylesheet;
                form.StoreRecordsLocally = saverecordlocaly;

                // An integer nodeid becomes the page id to redirect to. Any other non-empty text
                // is stored as an XPath. Example: "1050" sets GoToPageOnSubmit to 1050, while
                // "//home" sets XPathOnSubmit. An empty nodeid clears both.
                if (nodeid != string.Empty)
                {
                    //overwrite umbraco page, if not empty
                    var nodeidint = 0;
                    // one target at a time: the submit paths test GoToPageOnSubmit first
                    if (int.TryParse(nodeid, out nodeidint))
                    {
                        form.GoToPageOnSubmit = nodeidint;
                        form.XPathOnSubmit = string.Empty;
                    }
                    else
                    {
                        form.XPathOnSubmit = nodeid;
                        form.GoToPageOnSubmit = 0;
                    }
                }
                else
                {
                    //clear it if empty
                    form.GoToPageOnSubmit = 0;
                    form.XPathOnSubmit = string.Empty;
                }

                //save
                service.UpdateForm(form);
                service.Dispose();

                // SaveWithoutSettings clears the cache and reloads the form after this UpdateForm,
                // so the settings just written are kept in the form it saves.
                return SaveWithoutSettings(guid, value);
            }
            catch (Exception ex)
            {
                // The full exception text is logged, and the client only gets false.
                Umbraco.Forms.Data.LogHelper.Error(ex.ToString());
                return false;
            }

        }

        [WebMethod]
        [ScriptMethod]
        public string RenderFieldPreview(string fieldTypeGuid, string[] prevalues)
        {
            // The fieldTypeGuid must name a registered field type provider.
            var fieldype = Umbraco.Forms.Core.Providers.FieldTypeProviderCollection.Instance.GetProvider(new Guid(fieldTypeGuid));
            if (fieldype.SupportsPrevalues)
            {
                // The string array is copied into a List<object> for the provider. A null
                // prevalues array with a prevalue-supporting type makes AddRange throw
                // ArgumentNullException.
                List<object> convertedPrevalues = new List<object>();
                convertedPrevalues.AddRange(prevalues);
                return fieldype.RenderPreviewWithPrevalues(convertedPrevalues);              
            }
            else
            {
                // Field types without prevalue support ignore the prevalues argument.
                return fieldype.RenderPreview();
            }
        }


        /// <summary>
        /// Returns the values of one stored prevalue source as XML.
        /// </summary>
        [WebMethod]
        [ScriptMethod(ResponseFormat = ResponseFormat.Xml)]
        public List<Umbraco.Forms.Core.PreValue> GetPrevalues(string PrevalueSource)
        {
            
            var prevalueSourceStorage = new PrevalueSourceStorage();
            var preValueSource = prevalueSourceStorage.GetPrevalueSource(new Guid(PrevalueSource));
            prevalueSourceStorage.Dispose();

            // The source type loads its settings only when the stored source has a Settings value.
            if (preValueSource.Settings != null)
            {
                preValueSource.Type.LoadSettings(preValueSource);
            }                     

            // Passing null asks for the source's values without field-specific context.
            return preValueSource.Type.GetPreValues(null);
            
        }

        [WebMethod]
        [ScriptMethod]
        public bool SetDefaultSettings(bool manualapproval, bool disablestylesheet, int indicationtype, string indicator, string requiredmessage, string invalidmessage, bool showvalsum, bool hidefieldval, string message, string nodeid)
        {
            // Builds a FormSettings object from the arguments and returns the result of its Save.
            // The indication type is parsed the same way as in Save.
            return new Umbraco.Forms.Core.FormSettings()
            {
                ManualApprove = manualapproval,
                DisableStylesheet = disablestylesheet,
                MarkFieldsIndicator = (Umbraco.Forms.Core.Enums.FormFieldIndication)Enum.Parse(typeof(Umbraco.Forms.Core.Enums.FormFieldIndication), indicationtype.ToString()),
                Indicator = indicator,
                RequiredErrorMessage = requiredmessage,
                InvalidErrorMessage = invalidmessage,
                ShowValidationSummary = showvalsum,
                HideFieldValidationLabels = hidefieldval,
                MessageOnSubmit = message
            }.Save();
        }

        /// <summary>
        /// Removes every "\n" and then trims surrounding whitespace, including "\r". Example: "
        /// Name\r\n " becomes "Name", while "a\r\nb" becomes "a\rb".
        /// </summary>
        private string StripLineBreaks(string value)
        {
            return value.Replace("\n", "").Trim();
        }

    }
}
