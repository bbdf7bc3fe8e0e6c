/*
 * Fetches the Examine index provider registered as "FormsIndexer", typed as SimpleRecordIndexer.
 */
using Examine;
using Umbraco.Core.Services;
using Umbraco.Forms.Core.Data.RecordIndex;

namespace Umbraco.Forms.Web.BusinessLogic
{
    public class FormRecordIndexer
    {
        public static SimpleRecordIndexer Current()
        {
            // The cast throws InvalidCastException if that provider is another type.
            return (SimpleRecordIndexer)ExamineManager.Instance.IndexProviderCollection["FormsIndexer"];
        }
    }
}
