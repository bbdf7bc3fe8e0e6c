/*
 * Contract pairing a string value with building a WebControl from a Setting and a Form.
 */
using System.Web.UI.WebControls;
using Umbraco.Forms.Core.Attributes;

namespace Umbraco.Forms.Core
{
    public interface IFieldSettingType
    {
        string Value { get; set; }
        WebControl RenderControl( Setting setting, Form form );
    }
}
