/*
 * Answers licensing questions for Courier (valid, invalid, trial, light) through a single
 * Umbraco.Licensing.Validator that is created lazily from the product name and the parameters XML.
 * Each check first looks for a current HTTP context; when none exists it returns a fixed answer
 * and leaves the validator alone. IsInvalid can throw, depending on ThrowExceptionsOnError.
 * IsLight depends on IsTrial, and TrialLimitsCheck combines IsTrial with IsLocalIpAddress to
 * reject trial use on hosts that are not local.
 */
using System;
using Umbraco.Licensing;
using log4net;

namespace Umbraco.Courier.Core.Licensing
{
    public class InfralutionLicensing
    {
        /// <summary>
        /// When true, IsInvalid throws InvalidLicenseException instead of returning true for an
        /// invalid license; the other checks ignore this flag.
        /// </summary>
        public static bool ThrowExceptionsOnError = true;
        /// <summary>
        /// Cached validator shared by every check; it stays null until the first getValidator call.
        /// </summary>
        private static Umbraco.Licensing.Validator _validator = null;

        public const string LICENSE_CONTACTINFO = "If you need assistance please contact Umbraco via your licensing.example profile:  http://licensing.example/profile/options/manage-licenses/license-support.aspx  You may also send a request to Umbraco at: support@licensing.example";
        /// <summary>
        /// The {0} placeholder receives a DLL name when the message is formatted.
        /// </summary>
        public const string LICENSE_APIERROR = "The DLL: {0} cannot call Courier APIs as you do not have the right licensing in place";

        /// <summary>
        /// Still referenced by TrialLimitsCheck, so removing it would break that method.
        /// </summary>
        [System.Obsolete("Use LICENSE_DNSERROR_HEADER and LICENSE_DNSERROR_MESSAGE instead")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public const string LICENSE_DNSERROR = "Courier is running in Trial Mode, you can therefore only run it on your local machine, and only transfer to other local instances, non-local locations cannot be used";

        public const string LICENSE_DNSERROR_HEADER = "Courier is running in Trial Mode";
        public const string LICENSE_DNSERROR_MESSAGE = "You can only run Courier on your local machine, and only transfer to other local instances, non-local locations cannot be used";
        /// <summary>
        /// The {0} placeholder receives the repository name.
        /// </summary>
        public const string LICENSE_REPOERROR = "Courier is running in Trial Mode, you can therefore not connect to the repository '{0}', which is not on this local machine";

        public const string LICENSE_PRODUCTNAME = "UmbracoCourier";
        /// <summary>
        /// Passed unchanged, together with LICENSE_PRODUCTNAME, to the Validator constructor in
        /// getValidator.
        /// </summary>
        public const string LICENSE_PARAMETERS = @"<EncryptedLicenseParameters>
	                                          <ProductName>Umbraco.Courier</ProductName>
	                                          <RSAKeyValue>
	                                            <Modulus>s59usXpXPdir7QcZX+Nz6dXBm2JwsbkGhONYd0wjXqkiyhJu2y/nj/+9njs4O5OUDOcL6gKBlIOkRrAr5wXBBKaPFUEPQM3/vGEK/qFMfdyjdH6+uywSlt6+LMHtgKdNJu0fnnXf6AYpedxJuYqcFTQ/Ps4Cc2iKj2gGzCXcsqE=</Modulus>
	                                            <Exponent>AQAB</Exponent>
	                                          </RSAKeyValue>
	                                          <DesignSignature>XaBsSmKoWEv9ZOs5xsmhcUhUzc3GHh4RsXgr3hOyM6Iu6142J/EdHJ/wTzyqIqo46fj8x9dQdDqP/I7OMzAFFXCwwRm+sVReXWCkW9+H5OXGvw3skzMaQHlfR+6rUonVF/weTlPA8S+T4GqbkG2rFn5yu37NWLb3VXGhHVwg0W4=</DesignSignature>
	                                          <RuntimeSignature>LQ7dtcpLjcdOmEwU/TN1dRFr2b+e14zsex+U/UwW61NKCxVkh25ZnulYZFTWmtMnYBdIJY48gQZZOuePezEPlij2zIBFBkJUy558F1ra5pudH23dPnbG5rIrapU0vJncu90lzcw3upbdBsHtJvGzZ4qPzBqaVjKL7gh+LGrE0cA=</RuntimeSignature>
	                                          <KeyStrength>7</KeyStrength>
	                                        </EncryptedLicenseParameters>";

        /// <summary>
        /// Returns the validator's verdict, or true early when the settings flag is set or when no
        /// HTTP context exists.
        /// </summary>
        public static bool IsValid()
        {
            // When this setting is true, the validator is never created or consulted.
            if (Settings.diversifyBitStreamLimit)
            {
                return true;
            }


            if (!Context.Current.HasHttpContext)
            {
                // if there is no HttpContext, the license component has not been loaded
                // so the license check is not enforced and assumed to have run sometime before
                // and to return true
                return true;
            }

            return getValidator().IsValid();

        }
        /// <summary>
        /// With no HTTP context this returns true, while IsValid also returns true, so callers
        /// outside a web request see both answers as true at once.
        /// </summary>
        public static bool IsInvalid()
        {
            if (!Context.Current.HasHttpContext)
            {
                // if there is no HttpContext, the license component has not been loaded
                // so the license check is not enforced and assumed to have run sometime before
                // and to return true
                return true;
            }

            bool invalid = getValidator().IsInvalid();

            // Throws only when the license is invalid and the static flag allows it; otherwise the
            // boolean is returned.
            if (invalid && InfralutionLicensing.ThrowExceptionsOnError)
            {
                // The message lists the validator's license limitations, which come from the same
                // cached instance.
                throw new Umbraco.Licensing.Exceptions.InvalidLicenseException(String.Format("This license is invalid. {0}\n\nYour license has been approved for the following IPs/Domains:\n\n{1}", LICENSE_CONTACTINFO, getValidator().GetLicenseLimitations()));
            }

            return invalid;
        }

        /// <summary>
        /// Returns false with no HTTP context, so console runs never count as trial.
        /// </summary>
        public static bool IsTrial()
        {
            //If there is no HttpContext we are very possibly in a console test
            if (!Context.Current.HasHttpContext)
            {
                return false;
            }

            return getValidator().IsTrial();
        }

        /// <summary>
        /// The checks run in order: the settings flag, the HTTP context, then IsTrial, and only
        /// after that the license serial number; a trial license is never reported as light.
        /// </summary>
        public static bool IsLight()
        {

            if (Settings.diversifyBitStreamLimit)
            {
                return false;
            }


            //If there is no HttpContext we are very possibly in a console test
            if (!Context.Current.HasHttpContext)
            {
                return false;
            }

            if (IsTrial())
            {
                return false;
            }


            try
            {
                Umbraco.Licensing.Validator validate = getValidator();
                // Builds license details from the license the validator has already checked; both
                // calls sit inside the try so that any failure is rewrapped.
                LicenseInfo licenseInfo = LicenseInfo.GetLicenseInfo(validate.ValidatedLicense);

                string serialNumber = licenseInfo.SerialNumber;
                // string.Contains compares ordinally, so the marker must appear in exactly this
                // case within the serial number.
                if (serialNumber.Contains("UMBRACOCOURIEREXPRESS"))
                {
                    return true;
                }


                return false;
            }
            catch (Exception ex)
            {
                // Any exception raised while reading the license is rethrown as a general
                // Exception that keeps the original as its inner exception.
                throw new Exception("Your umbraco.licensing.dll is outdated, please download the latest from: http://nightly.licensing.example/umbraco.licensing/", ex);
            }

        }

        public static void TrialLimitsCheck(bool throwException)
        {
            if (InfralutionLicensing.IsTrial())
            {
                // The machine's own host name is checked here, and IsLocalIpAddress resolves that
                // same name a second time for its list of local addresses.
                string host = System.Net.Dns.GetHostName();
                if (!IsLocalIpAddress(host))
                {
                    // Builds the message from the obsolete combined text followed by the contact
                    // information, separated by a blank line.
                    throw new Umbraco.Licensing.Exceptions.TrialLicenseException(InfralutionLicensing.LICENSE_DNSERROR + "\n\n" + InfralutionLicensing.LICENSE_CONTACTINFO);
                }
            }
        }

        /// <summary>
        /// Returns true if any resolved address of the host is a loopback address or matches one of
        /// this machine's addresses; any DNS exception also returns true.
        /// </summary>
        public static bool IsLocalIpAddress(string host)
        {
            try
            {
                // get host IP addresses
                System.Net.IPAddress[] hostIPs = System.Net.Dns.GetHostAddresses(host);
                // get local IP addresses
                System.Net.IPAddress[] localIPs = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());

                // test if any host IP equals to any local IP or to localhost
                foreach (System.Net.IPAddress hostIP in hostIPs)
                {
                    // is localhost
                    if (System.Net.IPAddress.IsLoopback(hostIP)) return true;
                    // is local address
                    foreach (System.Net.IPAddress localIP in localIPs)
                    {
                        if (hostIP.Equals(localIP)) return true;
                    }
                }
            }
            catch { return true; }
            // Reached when no address matched, including when the host resolves to an empty list.
            return false;
        }

        /// <summary>
        /// Creates the validator on first use and returns the same cached instance on every later
        /// call.
        /// </summary>
        public static Umbraco.Licensing.Validator getValidator()
        {
            if (_validator == null)
                _validator = new Umbraco.Licensing.Validator(LICENSE_PRODUCTNAME, LICENSE_PARAMETERS);
            return _validator;
        }

    }
}
