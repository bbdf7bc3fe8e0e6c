/*
 * Licensing options read by the validator: licence directory, per-product licence paths, failure
 * handling.
 */
using Microsoft.Extensions.Configuration;

namespace Umbraco.Licensing.Settings;

public class LicensingSettings
{
    /// <summary>
    /// Parsed as a boolean; empty or unparseable text counts as true, so failures only log.
    /// </summary>
    public string? HandleIO { get; set; }

    public string? Directory { get; set; }

    public string? UmbracoFormsLicensePath { get; set; }

    public string? UmbracoDeployLicensePath { get; set; }
}
