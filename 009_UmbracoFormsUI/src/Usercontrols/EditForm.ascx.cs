/*
 * Renders the designer for the form identified by FormGuid. Page_Load chooses the work by
 * RenderMode. In ModalsOnly it hides the main surface and binds only the lookup lists used by
 * dialogs. Otherwise it loads the form, switches the client scripts into limited or read-only mode
 * where needed, and binds the pages repeater. Handlers shaped as repeater item callbacks bind each
 * level's children, from pages to fieldsets to fields, each sorted by SortOrder. String helpers
 * produce preview HTML and attribute fragments, and the prevalue helpers use the default provider
 * when a field has no source.
 */
using System;
using System.Collections.Generic;
using System.Configuration;

using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Attributes;
using Umbraco.Forms.Core.Providers;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.UI.Webservices;
using umbraco.BusinessLogic;

namespace Umbraco.Forms.UI.Usercontrols
{
    public partial class EditForm : UserControl
    {
        /// <summary>
        /// Base URL of the plugin folder, built from the configured Umbraco path and resolved
        /// against this control. Page_Load appends script paths such as
        /// "scripts/umbracoforms.readonlymode.js" to it.
        /// </summary>
        public string MainPath
        {
            get
            {
                return ResolveUrl(umbraco.GlobalSettings.Path) + "/plugins/umbracoContour/";
            }
        }

        /// <summary>
        /// Empty text gives the "Click to edit" caption so the element still has something to
        /// click. A null text throws on Length.
        /// </summary>
        public string GetEditableCaption(string text)
        {
            if(text.Length == 0)
                return "Click to edit";

            return text;
        }

        /// <summary>
        /// Read by Page_Load and RenderFieldTypeSpecificSettings to load the form, so it must be
        /// set before load in any mode other than ModalsOnly.
        /// </summary>
        public Guid FormGuid { get; set; }

        /// <summary>
        /// Full binds the design surface and the modals, DesignSurfaceOnly hides phModals, and
        /// ModalsOnly hides phMain and loads no form.
        /// </summary>
        public enum RenderMode { Full, DesignSurfaceOnly, ModalsOnly }
        public RenderMode ControlRenderMode { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {

            // This branch never reads FormGuid, so a modals-only control needs no form.
            if (ControlRenderMode == RenderMode.ModalsOnly)
            {
                phMain.Visible = false;
                this.BindModalControls();
            }
            else
            {
                AjaxHelpers.EnsureDesignerCalls(Page);

                var formGuid = FormGuid;

                var store = new FormStorage();

                var form = store.GetForm(formGuid);
                // The storage is disposed as soon as the form is read; only the returned form
                // object is used afterwards.
                store.Dispose();

                // A form with a non-empty DataSource gets the limited-mode script and a visible
                // notification. The notification text is replaced only in the read-only case
                // below.
                if (form.DataSource != Guid.Empty)
                {
                    ScriptManager.RegisterClientScriptInclude(this, GetType(), "limitedmode", MainPath + "scripts/umbracoforms.limitedmode.js");
                    notification.Visible = true;
                }

                // Read-only applies when the user lacks edit rights or the form is archived. It
                // can be combined with limited mode, and then both scripts are registered.
                if (Security.CanCurrentUserEdit(formGuid) == false || form.Archived == true)
                {
                    ScriptManager.RegisterClientScriptInclude(this, GetType(), "readonlymode", MainPath + "scripts/umbracoforms.readonlymode.js");
                    notification.Visible = true;
                    litNotificationCopy.Text = "Designer in read only mode";
                }
                
                // Inside this else branch only Full can match, so DesignSurfaceOnly always takes
                // the hiding path.
                if (ControlRenderMode == RenderMode.Full || ControlRenderMode == RenderMode.ModalsOnly)
                {
                    this.BindModalControls();
                }
                else
                {
                    phModals.Visible = false;
                }

                // Pages bind in SortOrder order, so orders 2, 0, 1 render as 0, 1, 2.
                rptPages.DataSource = form.Pages.OrderBy(p => p.SortOrder).ToList();
                rptPages.DataBind();

                // Only field types whose HasSettings is true get a settings block; each bound item
                // is a FieldType for RenderFieldTypeSettings.
                var fieldtypes = FieldTypeProviderCollection.Instance.GetProviders().Where(ft => ft.HasSettings());
                rptFieldTypeSettings.DataSource = fieldtypes;
                rptFieldTypeSettings.DataBind();
            }
        }

        /// <summary>
        /// Binds every field type provider, the prevalue sources whose Type is set (sorted by
        /// Name), and the three condition enums. Sources with a null Type are left out of the list.
        /// </summary>
        private void BindModalControls()
        {
            var fieldtypeProviders = FieldTypeProviderCollection.Instance.GetProviders();
            rptFieldTypes.DataSource = fieldtypeProviders;
            rptFieldTypes.DataBind();

            var prevalueStore = new PrevalueSourceStorage();
            var prevalues = prevalueStore.GetAllPrevalueSources().OrderBy(pv => pv.Name).ToList();

            var prevalueTypes = new List<FieldPreValueSource>();
            foreach (var pv in prevalues)
            {
                if (pv.Type != null)
                {
                    prevalueTypes.Add(pv);
                }
            }

            rptPrevalueTypes.DataSource = prevalueTypes;
            rptPrevalueTypes.DataBind();
            prevalueStore.Dispose();
            
            // Enum.GetValues yields each defined member of the enum, ordered by underlying value.
            rptFieldConditionActionTypes.DataSource = Enum.GetValues(typeof(FieldConditionActionType));
            rptFieldConditionActionTypes.DataBind();

            rptFieldConditionLogicTypes.DataSource = Enum.GetValues(typeof(FieldConditionLogicType));
            rptFieldConditionLogicTypes.DataBind();

            rptFieldConditionRuleOperators.DataSource = Enum.GetValues(typeof(FieldConditionRuleOperator));
            rptFieldConditionRuleOperators.DataBind();
        }
        
        /// <summary>
        /// Each item is a FieldType, and its Settings() become the rows of the nested
        /// "rptFieldTypeSpecificSettings" repeater.
        /// </summary>
        protected void RenderFieldTypeSettings(object sender, RepeaterItemEventArgs e)
        {
            var fieldtype = (FieldType)e.Item.DataItem;

            var settings = (Repeater)e.Item.FindControl("rptFieldTypeSpecificSettings");
            settings.DataSource = fieldtype.Settings();
            settings.DataBind();
        }

        /// <summary>
        /// Each row is a setting name and value pair. The setting type builds the input control,
        /// and the label is tied to it through the control's ID.
        /// </summary>
        protected void RenderFieldTypeSpecificSettings(object sender, RepeaterItemEventArgs e)
        {
            var setting = (KeyValuePair<string, Setting>)e.Item.DataItem;
            var settingType = setting.Value.GetFieldSettingType();
            
            var placeholder = (PlaceHolder)e.Item.FindControl("placeholder");
            var label = (Label)e.Item.FindControl("label");

            var formGuid = FormGuid;
            // A fresh storage read happens for each setting row, because the form is not kept from
            // Page_Load.
            var store = new FormStorage();
            var form = store.GetForm(formGuid);
            store.Dispose();

            WebControl c = settingType.RenderControl(setting.Value, form);
            label.Text = setting.Value.GetName();
            label.AssociatedControlID = c.ID;
            placeholder.Controls.Add(c);
        }

        protected void RenderPage(object sender, RepeaterItemEventArgs e)
        {
            var page = (Umbraco.Forms.Core.Page)e.Item.DataItem;


            // A page with no fieldsets leaves its nested repeater unbound.
            if (page.FieldSets.Count > 0)
            {
                var fieldsets = (Repeater)e.Item.FindControl("rptFieldsets");
                fieldsets.DataSource = page.FieldSets.OrderBy(fs => fs.SortOrder).ToList();
                fieldsets.DataBind();
            }

        }

        protected void RenderFieldset(object sender, RepeaterItemEventArgs e)
        {
            var fieldset = (FieldSet)e.Item.DataItem;

            // Fields are bound only when the fieldset has any, ordered by SortOrder.
            if (fieldset.Fields.Count > 0)
            {
                var fields = (Repeater)e.Item.FindControl("rptFields");
                fields.DataSource = fieldset.Fields.OrderBy(f => f.SortOrder).ToList();
                fields.DataBind();
            }
        }
        
        protected void RenderField(Object sender, RepeaterItemEventArgs e)
        {
            var field = (Field)e.Item.DataItem;
            
            // Only mandatory fields get the "*" marker; others keep the label's template text.
            if (field.Mandatory)
            {
                var lbl = (Label)e.Item.FindControl("lblFieldMandatory");
                lbl.Text = "*";
            }
            
            // The prevalue list is bound only when the field type supports prevalues. A field
            // without a source shows its own values, as one with no prevalues source, so that a
            // save keeps them.
            if (field.FieldType.SupportsPrevalues)
            {
                var prevalues = (Repeater)e.Item.FindControl("rptPrevalues");
                prevalues.DataSource = PreValueSourceOf(field).Type.GetPreValues(field);
                prevalues.DataBind();
            }

            // Additional settings are bound for every field, even when Settings is empty.
            var additionalSetttings = (Repeater)e.Item.FindControl("rptAdditionalSettings");
            additionalSetttings.DataSource = field.Settings;
            additionalSetttings.DataBind();

            // Condition rules are bound only when Rules is non-null.
            if (field.Condition.Rules != null)
            {
                var conditionRules = (Repeater)e.Item.FindControl("rptConditionRules");
                conditionRules.DataSource = field.Condition.Rules;
                conditionRules.DataBind();
            }
        }


        protected string RenderFieldPreview(Field f)
        {
            // Unlike RenderField, a field without a source gets the plain preview here rather than
            // the default provider. Only each prevalue's Value is passed to the preview renderer.
            if (f.FieldType.SupportsPrevalues && f.PreValueSource != null)
            {
                var preValues = new List<object>();

                f.PreValueSource.Type.LoadSettings(f.PreValueSource); // should be loaded already, but just to be safe
                foreach (var pv in f.PreValueSource.Type.GetPreValues(f))
                    preValues.Add(pv.Value);
                return f.FieldType.RenderPreviewWithPrevalues(preValues);
            }
            return f.FieldType.RenderPreview();
        }

        /// <summary>
        /// Builds an attribute fragment for the markup, for example ` type="&lt;source id&gt;"
        /// crud="1" `. The no-prevalues source, and a field without a source, give type="" and
        /// crud is always 0 or 1.
        /// </summary>
        public string GetPrevalueAttributes(Field f)
        {
            if (f.FieldType.SupportsPrevalues)
            {
                var preValueSource = PreValueSourceOf(f);
                var typeId = string.Empty;
                if (preValueSource.Id != new Guid("9FFD217D-C8DF-4A59-9C9A-690A6F389DC4")) //No prevalues
                {
                    typeId = preValueSource.Id.ToString();
                }

                // The test uses the runtime type of the source's Type, so a Type implementing
                // IFieldPreValueCrudSupport yields crud="1".
                var supportsCrud = typeof(IFieldPreValueCrudSupport).IsAssignableFrom(preValueSource.Type.GetType());

                return string.Concat(" type=\"", typeId, "\" crud=\"", Convert.ToInt32(supportsCrud), "\" ");
            }
            return string.Empty;
        }

        /// <summary>
        /// The field's prevalue source; a field without one is edited as one with no prevalues.
        /// </summary>
        private static FieldPreValueSource PreValueSourceOf(Field f)
        {
            return f.PreValueSource ?? FieldPreValueSource.GetDefaultProvider();
        }

        /// <summary>
        /// A source with a null Type returns false instead of throwing. BindModalControls already
        /// drops such sources from its list.
        /// </summary>
        public bool SupportsCrud(FieldPreValueSource fpvs)
        {
            if (fpvs.Type != null && typeof(IFieldPreValueCrudSupport).IsAssignableFrom(fpvs.Type.GetType()))
                return true;
            return false;
        }

        /// <summary>
        /// Returns an empty string to show the prevalue editor. Otherwise it returns an inline
        /// style that hides it. A field without a source is edited as one with no prevalues.
        /// </summary>
        public string PreValueEdit(Field fld)
        {
            if (fld.FieldType.SupportsPrevalues)
            {
                // Same interface test as SupportsCrud, applied to the source from
                // PreValueSourceOf, so a field without a source is judged by the default provider.
                if (typeof(IFieldPreValueCrudSupport).IsAssignableFrom(PreValueSourceOf(fld).Type.GetType()))
                {
                    //supports prevalue creation and editing
                    return string.Empty;
                }
                //doesn't support prevalue creation and editing
                return " style='display:none'";
            }
            //doesn't use prevalues
            return " style='display:none'";
        }
    }
}
