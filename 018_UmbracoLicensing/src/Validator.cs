using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Umbraco.Cms.Core.Hosting;
using Umbraco.Cms.Core.IO;
using Umbraco.Licensing.Exceptions;
using Umbraco.Licensing.Settings;

namespace Umbraco.Licensing
{
    /// <summary>
    /// Main umbraco license validator class.
    /// </summary>
    public class Validator
    {
        /// <summary>
        /// A trial licence is accepted while at most 14 days have passed since its order date, with
        /// the boundary included. TrialDaysLeft truncates: an order 3.6 days ago gives 14 - 3 = 11,
        /// and one 20 days ago gives -6, so the result can go negative.
        /// </summary>
        private const int TRIAL_DAYS = 14;
        private bool _licensingInitialized;
        private readonly IHostingEnvironment _hostingEnvironment;
        private EncryptedLicense? _validatedLicense;
        private string? _licensesDirectory;
        private List<EncryptedLicense>? _licenseFiles;
        private List<string>? _licenseDomains;
        private List<string>? _licenseIPs;
        private DateTime _orderDate;
        private bool _isCloud;
        private bool _cloudCheckInitialized;
        private readonly bool _isHosted;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IPhysicalFileSystem _physicalFileSystem;
        public ValidationResult ValidationState { get; private set; } = ValidationResult.TrialLicense; // per instance: one product's state must not show in another's

        /// <summary>
        /// Stays empty unless the product has a path setting. GetLicense reads only this path,
        /// never the licences directory.
        /// </summary>
        private string? _licenseFile = string.Empty;
        private string? _licenseParameters = string.Empty;
        private readonly string? _rootDir = string.Empty;

        public const string UMBRACO_INFO =
            "If you need assistance please contact Umbraco via your vendor.example profile: " +
            " http://vendor.example/profile/options/manage-licenses/license-support.aspx " +
            " You may also send a request to Umbraco at: support@vendor.example";

        private readonly IOptions<LicensingSettings> _licensingSettings;
        private readonly ILogger<Validator> _logger;

        private Validator()
        {
        }

        /// <summary>Form the program's callers use: product name and signed parameters; licence files are read
        /// from ~/bin, where the dashboards save them.</summary>
        public Validator(string product, string licenseParameters)
            : this((LicensedProduct)Enum.Parse(typeof(LicensedProduct), product, true), licenseParameters,
                   new SystemWebHostingEnvironment(), new SystemWebHttpContextAccessor(), null,
                   Options.Create(new LicensingSettings { Directory = "~/bin" }),
                   Microsoft.Extensions.Logging.Abstractions.NullLogger<Validator>.Instance) { }

        /// <summary>
        ///     Instantiates a new Validator
        /// </summary>
        /// <param name="product"> product enum</param>
        /// <param name="licenseParameters">.NET 2.0 JSON serialized object</param>
        /// <param name="hostingEnvironment">The current hosting environment (containing current filePaths)</param>
        /// <param name="httpContextAccessor">The current http context</param>
        /// <param name="physicalFileSystem">The current file system</param>
        /// <param name="licensingSettings">Options object for reading the licensing settings</param>
        /// <param name="logger">The current logger</param>
        public Validator(
            LicensedProduct product,
            string licenseParameters,
            IHostingEnvironment hostingEnvironment,
            IHttpContextAccessor httpContextAccessor,
            IPhysicalFileSystem physicalFileSystem,
            IOptions<LicensingSettings> licensingSettings,
            ILogger<Validator> logger)
        {
            Product = product;
            _licenseParameters = licenseParameters;
            _hostingEnvironment = hostingEnvironment;
            _isHosted = hostingEnvironment.IsHosted;
            _rootDir = hostingEnvironment.ApplicationPhysicalPath;
            _httpContextAccessor = httpContextAccessor;
            _physicalFileSystem = physicalFileSystem;
            _licensingSettings = licensingSettings;
            _logger = logger;

            // Old licensing file path overrides here. Legacy from when you should use
            // <appSettings>.configuration to override these file paths.
            var overrideFile = OverrideLicensePath(product);
            // An empty setting leaves the default in place rather than replacing it with null.
            if (!string.IsNullOrEmpty(overrideFile))
            {
                _licenseFile = overrideFile;
            }
        }

        /// <summary>
        ///     Gets or sets the parameters of the configured license on the current server
        /// </summary>
        public string? LicensesParameters
        {
            get => _licenseParameters;
            set => _licenseParameters = value;
        }

        /// <summary>
        ///     Enum of product license's to validate
        /// </summary>
        public LicensedProduct Product { get; set; }

        /// <summary>
        ///     Containing the license which validated and gave this class a valid status
        /// </summary>
        public EncryptedLicense? ValidatedLicense
        {
            get
            {
                if (_validatedLicense is null)
                {
                    // A failed Check leaves the licence null, so each read repeats Check until one
                    // validates.
                    Check();
                }

                return _validatedLicense;
            }
        }

        /// <summary>
        ///     The directory containing Umbraco license files ({product}.Umbraco.lic)
        /// </summary>
        public string? LicensesDirectory
        {
            get
            {
                if (_licensesDirectory is null)
                {
                    // Resolved once per instance, so later changes to the settings or to the
                    // working directory are not seen.
                    if (_isHosted)
                    {
                        // Use LicensingSettings.Directory for file path, if it's not there just try with ~/umbraco/Licenses
                        var settingsDir = _licensingSettings.Value.Directory;
                        if (!string.IsNullOrEmpty(settingsDir))
                        {
                            _licensesDirectory = _hostingEnvironment.MapPathContentRoot(settingsDir);
                        }
                        else
                        {
                            _licensesDirectory = _hostingEnvironment.MapPathContentRoot("~/umbraco/Licenses");
                        }
                    }
                    else
                    {
                        // fallback, just to make sure that the Umbraco Backoffice works for any ussage of this method.
                        _licensesDirectory = Directory.GetCurrentDirectory();
                    }
                }

                return _licensesDirectory;
            }
        }

        /// <summary>
        ///     When License is validated by domain, this returns the list of license GetLicenseLimitations
        /// </summary>
        public List<string>? GetValidDomains() => _licenseDomains;

        /// <summary>
        ///     When License is validated by IP, this returns the list of license GetLicenseLimitations
        /// </summary>
        public List<string>? GetValidIPs() => _licenseIPs;

        /// <summary>
        ///     Re-path to use when handling Licensed Product overriding
        /// </summary>
        private string? OverrideLicensePath(LicensedProduct product)
        {
            // Only these three products are accepted. Any other value throws, which makes the
            // constructor throw.
            switch (product)
            {
                case LicensedProduct.UmbracoForms:
                    return _licensingSettings.Value.UmbracoFormsLicensePath;
                case LicensedProduct.UmbracoDeploy:
                    return _licensingSettings.Value.UmbracoDeployLicensePath;
                case LicensedProduct.UmbracoCourier:
                    return null;
                default:
                    throw new NotSupportedException("Unexpected product: " + product);
            }
        }

        /// <summary>
        /// Gets the license files of the validator product from the licenses directory
        /// </summary>
        /// <returns></returns>
        public List<EncryptedLicense> GetAllLicenseFiles() => GetAllLicenseFiles(LicensesDirectory!);

        /// <summary>
        /// Returns true if the "*.Umbraco.Licences" directory contains at least one license file of the given product
        /// </summary>
        /// <param name="product">Product to check for</param>
        /// <returns></returns>
        public bool HasProductLicenseFiles(LicensedProduct product)
            => GetLicenseFiles(LicensesDirectory!, product).Length > 0;

        /// <summary>
        /// Returns true if the "*.Umbraco.Licences" directory contains at least one license file of the validator product
        /// </summary>
        /// <returns></returns>
        public bool HasProductLicenseFiles() => GetLicenseFiles(LicensesDirectory!, Product).Length > 0;

        /// <summary>
        /// Gets the license files of the validator product
        /// </summary>
        /// <param name="directory">The directory containing license files</param>
        /// <returns>An List of license files</returns>
        public List<EncryptedLicense> GetAllLicenseFiles(string directory)
        {
            if (_licenseFiles != null && directory == LicensesDirectory) // the cache holds the licences directory only
            {
                return _licenseFiles;
            }

            var provider = new EncryptedLicenseProvider();
            var licenseFiles = new List<EncryptedLicense>();
            // The list is cached before it is filled, so an empty result is cached too and files
            // added later are not picked up by this instance.
            if (directory == LicensesDirectory) _licenseFiles = licenseFiles;

            var allLicenseFiles = GetLicenseFiles(directory, Product);
            if (allLicenseFiles.Length == 0)
            {
                _logger.LogWarning(
                    "Could not find any {Product} licensing files in {Directory}.",
                    Product,
                    directory);
            }

            // Get them all
            foreach (var file in allLicenseFiles)
            {
                // Files the provider cannot decode come back null and are skipped without a log
                // entry.
                EncryptedLicense? license = provider.GetLicense(LicensesParameters!, file);
                if (license != null)
                {
                    licenseFiles.Add(license);
                }
            }

            return licenseFiles;
        }

        private static string[] GetLicenseFiles(string directory, LicensedProduct product)
        {
            if (directory == null)
            {
                throw new ArgumentNullException(nameof(directory));
            }

            var di = new DirectoryInfo(directory);
            // A missing directory counts as no files, not as an error.
            if (!di.Exists)
            {
                return Array.Empty<string>();
            }

            IEnumerable<FileInfo> allLicenseFiles = di.GetFiles(
                "*.lic", // the product prefix is matched case-insensitively below (file patterns are case-sensitive on Mono)
                SearchOption.TopDirectoryOnly).Where(f => f.Name.StartsWith(product.ToString(), StringComparison.InvariantCultureIgnoreCase));

            // This is a prefix match: for UmbracoForms, both "umbracoforms.Umbraco.lic" and
            // "UmbracoFormsBackup.lic" qualify.
            return allLicenseFiles.Select(f => f.FullName).ToArray();
        }

        /// <summary>
        ///     Checks the available Umbraco licenses, and gets the first valid one.
        /// </summary>
        public void Check()
        {
            // Are we running on the Umbraco Cloud?
            if (IsCloud())
            {
                // On Cloud no file is read and the IP and domain lists stay as they were.
                // _licensingInitialized is not set, so IsValid and the others call Check again,
                // and IsCloud answers from its cache.
                ValidationState = ValidationResult.ValidLicenseByCloud;
                _validatedLicense = new EncryptedLicense(
                    "Umbraco Cloud License",
                    99,
                    "Umbraco Cloud License");
                return;
            }

            // Each run starts with fresh lists, because ValidateLicense appends to them for every
            // file it checks.
            _licenseDomains = new List<string>();
            _licenseIPs = new List<string>();

            // Go through all license files in the licenses directory and find the 
            // first one that is valid
            foreach (EncryptedLicense license in GetAllLicenseFiles())
            {
                ValidationResult licenseResult = ValidateLicense(license);
                // The first valid file wins, and file order follows the directory listing.
                if (licenseResult == ValidationResult.ValidLicense ||
                    licenseResult == ValidationResult.ValidLicenseByDomain ||
                    licenseResult == ValidationResult.ValidLicenseByIp)
                {
                    ValidationState = licenseResult;
                    _validatedLicense = license;
                    break;
                }

                // Each non-valid result overwrites the previous one, so the last such file decides
                // the state. InValidLicense is not in this list, so a domain mismatch leaves the
                // state as it was, which starts as TrialLicense.
                if (licenseResult == ValidationResult.CorruptedLicense ||
                    licenseResult == ValidationResult.TrialLicense ||
                    licenseResult == ValidationResult.AuthorizedTrialLicense || // a trial licence within its days is recorded too
                    licenseResult == ValidationResult.InvalidUseOfCloudLicense)
                {
                    ValidationState = licenseResult;
                }
            }

            // Trying to obtain the validated license will use this bool, so we only try once
            _licensingInitialized = true;

            // We didn't find any valid licenses, log and throw exception with the license limitations
            if (ValidationState == ValidationResult.CorruptedLicense ||
                ValidationState == ValidationResult.TrialLicense ||
                ValidationState == ValidationResult.InvalidUseOfCloudLicense)
            {
                // Carryon nonetheless?
                if (HandleIO() is false)
                {
                    if (ValidationState == ValidationResult.InvalidUseOfCloudLicense)
                    {
                        throw new InvalidLicenseException(
                            $"This license can only be used on Umbraco Cloud. {UMBRACO_INFO}");
                    }

                    throw new InvalidLicenseException(
                        $"This license is invalid. {UMBRACO_INFO}\n\nYour license has been approved for the following IPs/domains: {GetLicenseLimitations()}");
                }


                // A failure while building the warning is logged instead of escaping Check.
                try
                {
                    if (ValidationState == ValidationResult.InvalidUseOfCloudLicense)
                    {
                        _logger.LogWarning(
                            "Could not validate license for '{CurrentDomain}':\n\nThe license found can only be used on Umbraco Cloud.",
                            GetCurrentDomain());
                    }
                    else
                    {
                        _logger.LogWarning(
                            "Could not validate license for '{CurrentDomain}':\n\nYour license has been approved for the following IPs/domains: {LicenseLimitations}",
                            GetCurrentDomain(),
                            GetLicenseLimitations());
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, ex.Message);
                }
            }
        }

        /// <summary>
        ///     Returns true if this product license is only running on a trial license
        /// </summary>
        /// <returns></returns>
        public bool IsTrial()
        {
            if (!_licensingInitialized)
            {
                Check();
            }

            // This is true whenever no licence validated, including corrupted or mismatched ones,
            // not only real trials.
            return _validatedLicense is null;
        }

        /// <summary>
        ///     Validation method, checks a licenses validity.
        /// </summary>
        /// <returns><see cref="bool" /> - true if this product license is valid</returns>
        public bool IsValid()
        {
            if (!_licensingInitialized)
            {
                Check();
            }

            // The && binds first, so the Cloud state counts only while IsCloud still holds. The
            // other three states stand alone.
            return ValidationState == ValidationResult.ValidLicenseByCloud && IsCloud() ||
                   ValidationState == ValidationResult.ValidLicense ||
                   ValidationState == ValidationResult.ValidLicenseByDomain ||
                   ValidationState == ValidationResult.ValidLicenseByIp;
        }

        /// <summary>
        /// Collects the Cloud variables, the request host and its resolved addresses. A failed DNS
        /// lookup propagates to the caller.
        /// </summary>
        public List<KeyValuePair<string, string>> GetCloudDebugInfo()
        {
            var hostEntries = Environment.GetEnvironmentVariables()
                .OfType<System.Collections.DictionaryEntry>()
                .ToArray();

            var debugKeys = hostEntries
                .Where(x => x.Key.ToString()!.StartsWith("APPSETTING_Umbraco_Cloud_") || x.Key.Equals("APPSETTING_WEBSITE_SITE_NAME"))
                .ToList();

            var result = new List<KeyValuePair<string, string>>();
            foreach (var item in debugKeys)
            {
                result.Add(new KeyValuePair<string, string>(item.Key.ToString()!, item.Value?.ToString()!));
            }

            var currentHostName = _httpContextAccessor.HttpContext?.Request.Host.Host;
            if (currentHostName is not null)
            {
                var hostEntry = Dns.GetHostEntry(currentHostName);
                result.Add(new KeyValuePair<string, string>("Hostname", currentHostName));
                foreach (IPAddress ipAddress in hostEntry.AddressList)
                {
                    // Every address uses the same key, which a list of pairs allows and a
                    // dictionary would not.
                    result.Add(new KeyValuePair<string, string>("IP: ", ipAddress.ToString()));
                }
            }

            return result;
        }

        public bool IsCloud()
        {
            // Cached for the lifetime of the instance, so environment changes after the first call
            // are ignored.
            if (_cloudCheckInitialized)
            {
                return _isCloud;
            }

            DictionaryEntry[] hostEntries = Environment.GetEnvironmentVariables()
                .OfType<DictionaryEntry>()
                .ToArray();

            // Check for Umbraco Cloud prefix APPSETTING_Umbraco_Cloud_ on Environment Variable (any will do)
            if (hostEntries.Any(x => x.Key.ToString()!.StartsWith("APPSETTING_Umbraco_Cloud_")))
            {
                // Check that we have a site name, since ASP.Net Core environment probably also uses the UMBRACO_CLOUD_ prefix,
                // we can't trust it to determine if this is cloud or not
                if (hostEntries.Any(x => x.Key.Equals("APPSETTING_WEBSITE_SITE_NAME")))
                {
                    _isCloud = true;
                }

                // check that the Umbraco Cloud debugger didn't force this to an azure app service (this is for debugging only, so probably don't care, but still)
                if (hostEntries.Any(x => x.Key.Equals("APPSETTING_Umbraco_Cloud_Deploy_EnvironmentName")))
                {
                    _isCloud = true;
                }
            }

            _cloudCheckInitialized = true;
            return _isCloud;
        }

        /// <summary>
        ///     Returns true if no valid license was found
        /// </summary>
        /// <returns><see cref="bool" /> - true if this product license is invalid</returns>
        public bool IsInvalid()
        {
            if (!_licensingInitialized)
            {
                Check();
            }

            // AuthorizedTrialLicense falls in neither group, so for an in-date trial both IsValid
            // and IsInvalid return false.
            return ValidationState == ValidationResult.CorruptedLicense ||
                   ValidationState == ValidationResult.TrialLicense ||
                   ValidationState == ValidationResult.InvalidUseOfCloudLicense;
        }

        /// <summary>
        ///     Get IPs and Domains associated with validated license for display purposes
        /// </summary>
        /// <returns></returns>
        public string GetLicenseLimitations()
        {
            if (!_licensingInitialized)
            {
                Check();
            }

            var limitations = string.Empty;
            // The lists hold entries from every file Check examined up to the valid one, not just
            // from the validated licence.
            foreach (var ip in GetValidIPs()!)
            {
                limitations += $"- IP: {ip}\n";
            }

            foreach (var domain in GetValidDomains()!)
            {
                limitations += $"- Domain: {domain}\n";
            }

            if (string.IsNullOrEmpty(limitations))
            {
                limitations = $"- This license is *not* associated with any ips or domains at all\n";
            }

            return limitations;
        }

        /// <summary>
        ///     How many days left of the trial period
        /// </summary>
        /// <returns></returns>
        public int TrialDaysLeft()
        {
            if (!_licensingInitialized)
            {
                Check();
            }

            return _orderDate == DateTime.MinValue ? 0 : TRIAL_DAYS - (int)(DateTime.Now - _orderDate).TotalDays; // 0 when no licence was read
        }

        private string GetLicenseLimitations(EncryptedLicense license)
        {
            var limitations = string.Empty;

            var info = LicenseInfo.GetLicenseInfo(license);
            foreach (var ip in info.IPs)
            {
                limitations += $"- IP: {ip}\n";
            }

            foreach (var domain in info.Domains)
            {
                limitations += $"- Domain: {domain}\n";
            }

            if (string.IsNullOrEmpty(limitations))
            {
                limitations = $"- This license is *not* associated with any ips or domains at all\n";
            }

            return limitations;
        }

        /// <summary>
        ///     Validates the license file for the current product
        /// </summary>
        public ValidationResult ValidateLicense() => ValidateLicense(GetLicense());

        /// <summary>
        ///     Validates a single license
        /// </summary>
        /// <returns></returns>
        public ValidationResult ValidateLicense(EncryptedLicense license)
        {
            // Returned unchanged for a null licence and for an expired trial.
            ValidationResult result = ValidationResult.TrialLicense;

            // This is a static setting shared by every validator in the process, so the last call
            // wins.
            LicenseUtilities.HandleIOExceptions = HandleIO();

            if (license != null)
            {
                // Get info; a licence whose XML cannot be read is corrupted
                LicenseInfo info;
                try { info = LicenseInfo.GetLicenseInfo(license); } catch (Exception) { return ValidationResult.CorruptedLicense; }
                // Stored before any other check, so TrialDaysLeft uses the last licence read,
                // whatever its kind.
                _orderDate = info.OrderDate;

                if (info.IsTrial is false)
                {
                    // Since data is not empty we validate
                    var currentDomain = GetCurrentDomain();

                    // Check if this is set to run on * (anywhere)
                    if (info.IPs.Contains("*") || info.Domains.Contains("*"))
                    {
                        // localhost runs on wildcard
                        if (string.IsNullOrEmpty(currentDomain) || currentDomain.ToLowerInvariant() == "localhost")
                        {
                            return ValidationResult.ValidLicense;
                        }

                        // Invalid use of the Umbraco Cloud license. Will need to run on Cloud
                        if (info.Company == "Only for usage on Umbraco as a Service")
                        {
                            return ValidationResult.InvalidUseOfCloudLicense;
                        }

                        // Run on any licensed
                        return ValidationResult.ValidLicense;
                    }

                    IPHostEntry ips = Dns.GetHostEntry(Dns.GetHostName());
                    if (info.IPs.Count > 0)
                    {
                        foreach (var ip in info.IPs)
                        {
                            _licenseIPs!.Add(ip);

                            // Check IP addresses on this machine
                            foreach (IPAddress ipAddress in ips.AddressList)
                            {
                                if (ip == ipAddress.ToString())
                                {
                                    result = ValidationResult.ValidLicenseByIp;
                                    break;
                                }
                            }

                            if (result == ValidationResult.ValidLicenseByIp)
                            {
                                break;
                            }
                        }
                    }

                    // No domain info available?
                    if (string.IsNullOrEmpty(currentDomain))
                    {
                        return ValidationResult.ValidLicense;
                    }

                    // Domains are tried only when no IP matched. With no domains listed and no IP
                    // match, the result stays TrialLicense, not InValidLicense.
                    if (result != ValidationResult.ValidLicenseByIp && info.Domains.Count > 0)
                    {
                        result = ValidationResult.InValidLicense;

                        // Check domains
                        foreach (var domain in info.Domains)
                        {
                            _licenseDomains!.Add(domain);
                            var d = domain.Replace("*.", "").Trim();
                            if (currentDomain == d || currentDomain.EndsWith("." + d)) // whole labels only: badexample.com is not example.com
                            {
                                result = ValidationResult.ValidLicenseByDomain;
                                break;
                            }
                        }
                    }
                }
                // Trial license are enabled.. for 14 days (based on token)
                else if ((DateTime.Now - info.OrderDate).TotalDays <= TRIAL_DAYS)
                {
                    result = ValidationResult.AuthorizedTrialLicense;
                }
            }

            return result;
        }

        /// <summary>
        ///     Gets the host of the current request via IHttpContextAccessor.HttpContext
        /// </summary>
        /// <returns>String containing the host name for the request</returns>
        private string GetCurrentDomain()
        {
            try
            {
                var domain = _httpContextAccessor.HttpContext?.Request.Host.Value;

                if (string.IsNullOrEmpty(domain))
                {
                    return string.Empty;
                }

                // Drops the port: "example.com:8080" gives "example.com".
                if (domain.Contains(":"))
                {
                    return domain.Split(':')[0];
                }

                return domain;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        ///     Gets the license info object for a valid license or a trial license
        /// </summary>
        /// <returns></returns>
        public LicenseInfo GetLicenseInfo(EncryptedLicense license)
        {
            // In the trial state the argument is ignored and placeholder trial data is returned.
            if (ValidationState == ValidationResult.TrialLicense)
            {
                return LicenseInfo.GetTrialLicense();
            }

            return LicenseInfo.GetLicenseInfo(license);
        }

        private bool HandleIO()
        {
            bool handleIO = true;
            var handleIOValue = _licensingSettings.Value.HandleIO;

            // Only text that parses as false, in any case, turns handling off. Empty or unparsable
            // text keeps it on.
            if (string.IsNullOrEmpty(handleIOValue))
            {
                return true;
            }

            if (bool.TryParse(handleIOValue, out handleIO).Equals(false))
            {
                return true;
            }

            return handleIO;
        }

        /// <summary>
        ///     Returns the valid license file for the current product in the licenses directory
        /// </summary>
        private EncryptedLicense? GetLicense()
        {
            var licenseProvider = new EncryptedLicenseProvider();
            LicenseUtilities.HandleIOExceptions = HandleIO(); // read below, before ValidateLicense(license) sets it

            // With handling on, a missing file is not an error and the provider is still called
            // with the path.
            if (System.IO.File.Exists(_licenseFile) is false &&
                LicenseUtilities.HandleIOExceptions is false)
            {
                throw new LicenseFileNotFound($"No license file was found: ({_licenseFile})");
            }

            // License File exists, but can be accessed by the executing user. Do not HandleIOExceptions
            try
            {
                // The file is read only to surface access errors, and the bytes are discarded.
                System.IO.File.ReadAllBytes(_licenseFile!);
            }
            catch (Exception e)
            {
                if (LicenseUtilities.HandleIOExceptions is false)
                {
                    throw new LicenseReadException($"Could not read file: {_licenseFile}. {e.Message}");
                }
            }

            // Try to get the license out of the license file
            return licenseProvider.GetLicense(_licenseParameters!, _licenseFile!);
        }
    }
}
