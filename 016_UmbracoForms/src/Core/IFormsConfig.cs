/*
 * Contract exposing a single read-only switch, DisableFormCaching.
 */
namespace Umbraco.Forms.Core
{
    public interface IFormsConfig
    {
        bool DisableFormCaching { get; }
    }
}
