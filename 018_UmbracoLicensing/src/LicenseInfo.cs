using System;
using System.Collections.Generic;
using System.Xml;
using System.Web;
using System.Net;

namespace Umbraco.Licensing
{
    /// <summary>
    /// A class containing all information regarding a license in Umbraco CMS
    /// </summary>
    public class LicenseInfo
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is trial.
        /// </summary>
        /// <value><c>true</c> if this instance is trial; otherwise, <c>false</c>.</value>
        public bool IsTrial { get; set; }

        /// <summary>
        /// Gets or sets the company.
        /// </summary>
        /// <value>The company.</value>
        public string Company { get; set; }

        /// <summary>
        /// Gets or sets the name of the contact.
        /// </summary>
        /// <value>The name of the contact.</value>
        public string ContactName { get; set; }

        /// <summary>
        /// Gets or sets the invoice numbers.
        /// </summary>
        /// <value>The invoice numbers.</value>
        public List<string> InvoiceNumbers { get; set; }

        /// <summary>
        /// Gets or sets the order numbers.
        /// </summary>
        /// <value>The order numbers.</value>
        public List<string> OrderNumbers { get; set; }

        /// <summary>
        /// Gets or sets the name of the product.
        /// </summary>
        /// <value>The name of the product.</value>
        public string ProductName { get; set; }

        /// <summary>
        /// Gets or sets the product version.
        /// </summary>
        /// <value>The product version.</value>
        public string ProductVersion { get; set; }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        /// <value>The serial number.</value>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the vendor ID.
        /// </summary>
        /// <value>The vendor ID.</value>
        public string VendorID { get; set; }

        /// <summary>
        /// Gets or sets the order date.
        /// </summary>
        /// <value>The order date.</value>
        public DateTime OrderDate { get; set; }

        /// <summary>
        /// Gets or sets the IPs.
        /// </summary>
        /// <value>The IPs.</value>
        public List<string> IPs { get; set; }

        /// <summary>
        /// Gets or sets the domains.
        /// </summary>
        /// <value>The domains.</value>
        public List<string> Domains { get; set; }

        /// <summary>
        /// Gets the custom properties.
        /// </summary>
        public Dictionary<string, string> Properties { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseInfo"/> class.
        /// </summary>
        public LicenseInfo()
        {
            this.IsTrial = false;
            this.InvoiceNumbers = new List<string>();
            this.OrderNumbers = new List<string>();
            this.Properties = new Dictionary<string, string>();
            this.Domains = new List<string>();
            this.IPs = new List<string>();
        }

        /// <summary>
        /// Gets the license info.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <returns>An instance of the license.</returns>
        public static LicenseInfo GetLicenseInfo(EncryptedLicense license)
        {
            // A null license yields null, not a trial instance. LoadXml throws on malformed
            // ProductInfo, and the XML constructor throws when the info or restrictions sections
            // are missing.
            XmlDocument licenseDocument = new XmlDocument();
            if (license != null)
            {
                licenseDocument.LoadXml(license.ProductInfo);
                return new LicenseInfo(licenseDocument);
            }
            return null;
        }

        /// <summary>
        /// Gets the trial license.
        /// </summary>
        /// <returns></returns>
        public static LicenseInfo GetTrialLicense()
        {
            // The result has empty collections and IsTrial left false. Callers wanting a trial
            // flag must set it themselves.
            return new LicenseInfo();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseInfo"/> class.
        /// </summary>
        /// <param name="licenseXml">The license XML.</param>
        public LicenseInfo(XmlDocument licenseXml)
        {
            // Only info and restrictions are required; a missing properties section just leaves
            // Properties empty.
            var licenseInfoNode = licenseXml.SelectSingleNode("/license/info");
            var restrictionsNode = licenseXml.SelectSingleNode("/license/restrictions");
            var propertiesNode = licenseXml.SelectSingleNode("/license/properties");
            // This constructor does not chain to this(), so the collections are created here.
            // Fields whose elements are absent then stay empty rather than null.
            this.InvoiceNumbers = new List<string>();
            this.OrderNumbers = new List<string>();
            this.Properties = new Dictionary<string, string>();
            this.Domains = new List<string>();
            this.IPs = new List<string>();
            // An info element with no children counts as corrupt. The exception message carries
            // the whole license XML.
            if (licenseInfoNode != null && licenseInfoNode.ChildNodes.Count > 0)
            {
                bool isTrial;
                // Only text that Boolean.TryParse accepts ("true"/"false", any case) changes
                // IsTrial. Anything else leaves it false.
                if (this.nodeIsSafe(licenseInfoNode.SelectSingleNode("trial")) && Boolean.TryParse(licenseInfoNode.SelectSingleNode("trial").FirstChild.Value, out isTrial))
                {
                    this.IsTrial = isTrial;
                }
                // Each field is read only when its element exists and has a child. An absent or
                // empty element leaves the property null.
                if (this.nodeIsSafe(licenseInfoNode.SelectSingleNode("serialNumber")))
                {
                    this.SerialNumber = licenseInfoNode.SelectSingleNode("serialNumber").FirstChild.Value;
                }
                if (this.nodeIsSafe(licenseInfoNode.SelectSingleNode("company")))
                {
                    this.Company = licenseInfoNode.SelectSingleNode("company").FirstChild.Value;
                }
                if (this.nodeIsSafe(licenseInfoNode.SelectSingleNode("contactName")))
                {
                    this.ContactName = licenseInfoNode.SelectSingleNode("contactName").FirstChild.Value;
                }
                if (this.nodeIsSafe(licenseInfoNode.SelectSingleNode("invoiceNumbers")))
                {
                    // Split on ',' without trimming: "A1, B2" gives "A1" and " B2". This must
                    // mirror the String.Join(",") in ToXml for values to round-trip.
                    this.InvoiceNumbers = new List<string>(licenseInfoNode.SelectSingleNode("invoiceNumbers").FirstChild.Value.Split(','));
                }
                if (this.nodeIsSafe(licenseInfoNode.SelectSingleNode("orderNumbers")))
                {
                    this.OrderNumbers = new List<string>(licenseInfoNode.SelectSingleNode("orderNumbers").FirstChild.Value.Split(','));
                }
                if (this.nodeIsSafe(licenseInfoNode.SelectSingleNode("orderDate")))
                {
                    // DateTime.Parse uses the current culture and throws FormatException on
                    // unreadable text. ToXml writes the sortable "s" pattern, which Parse reads
                    // back.
                    this.OrderDate = DateTime.Parse(licenseInfoNode.SelectSingleNode("orderDate").FirstChild.Value);
                }
                if (this.nodeIsSafe(licenseInfoNode.SelectSingleNode("productName")))
                {
                    this.ProductName = licenseInfoNode.SelectSingleNode("productName").FirstChild.Value;
                }
                if (this.nodeIsSafe(licenseInfoNode.SelectSingleNode("vendorID")))
                {
                    this.VendorID = licenseInfoNode.SelectSingleNode("vendorID").FirstChild.Value;
                }
                if (this.nodeIsSafe(licenseInfoNode.SelectSingleNode("productVersion")))
                {
                    this.ProductVersion = licenseInfoNode.SelectSingleNode("productVersion").FirstChild.Value;
                }
            }
            else
            {
                throw new Exception("The information data in the license is corrupt:\n" + licenseXml.OuterXml.ToString());
            }
            if (restrictionsNode != null)
            {
                // The descendant search finds entries nested under <domains>/<ips>. Document order
                // is kept and duplicates are not removed.
                var domainNodes = restrictionsNode.SelectNodes(".//domain"); // under <restrictions> only
                var ipNodes = restrictionsNode.SelectNodes(".//ip");
                foreach (XmlNode domainNode in domainNodes)
                {
                    // Every <domain> and <ip> must have content; an empty one has no FirstChild
                    // and fails here.
                    this.Domains.Add(domainNode.FirstChild.Value);
                }
                foreach (XmlNode ipNode in ipNodes)
                {
                    this.IPs.Add(ipNode.FirstChild.Value);
                }
            }
            else
            {
                throw new Exception("The information data in the license is corrupt:\n" + licenseXml.OuterXml.ToString());
            }
            if (propertiesNode != null)
            {
                // Only direct children are read. For a repeated name the first occurrence wins,
                // and elements without content are skipped.
                foreach (XmlNode node in propertiesNode.SelectNodes("./*"))
                {
                    if (!this.Properties.ContainsKey(node.Name) && node.FirstChild != null)
                    {
                        this.Properties.Add(node.Name, node.FirstChild.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Indicates if the XmlNode has a safe value present for use. Node is safe as null if not it will crash later.
        /// </summary>
        /// <param name="n">n</param>
        /// <returns>True or false.</returns>
        private bool nodeIsSafe(XmlNode n)
        {
            // True when the node exists and has any first child; the child's type is not checked.
            if (n == null)
            {
                return false;
            }
            if (n.FirstChild == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseInfo"/> class.
        /// </summary>
        /// <param name="company">The company.</param>
        /// <param name="contactName">Name of the contact.</param>
        /// <param name="invoiceNumber">The invoice number.</param>
        /// <param name="orderNumber">The order number.</param>
        /// <param name="orderDate">The order date.</param>
        /// <param name="productName">Name of the product.</param>
        /// <param name="productVersion">The product version.</param>
        /// <param name="vendorID">The vendor ID.</param>
        public LicenseInfo(
            string company,
            string contactName,
            string invoiceNumber,
            string orderNumber,
            DateTime orderDate,
            string productName,
            string productVersion,
            string vendorID)
            : this() // IPs, Domains and Properties start empty
        {
            // The chained this() already created IPs, Domains and Properties. The invoice and
            // order lists are replaced by single-entry lists, so a null argument gives one null
            // entry.
            this.Company = company;
            this.ContactName = contactName;
            this.InvoiceNumbers = new List<string>();
            this.InvoiceNumbers.Add(invoiceNumber);
            this.OrderNumbers = new List<string>();
            this.OrderNumbers.Add(orderNumber);
            this.OrderDate = orderDate;
            this.ProductName = productName;
            this.ProductVersion = productVersion;
            this.VendorID = vendorID;
        }

        /// <summary>
        /// Adds an IP to the allowed IP's in the license.
        /// </summary>
        /// <param name="IP">The IP.</param>
        public void AddIP(string IP)
        {
            IPAddress ip;
            // Unparsable input is ignored silently. The stored text is IPAddress.ToString(), not
            // the string passed in.
            if (!this.IPs.Contains(IP) && IPAddress.TryParse(IP, out ip))
            {
                this.IPs.Add(ip.ToString());
            }
        }

        /// <summary>
        /// Adds a top level domain to the license as well as development and subdomains to the license.
        /// </summary>
        /// <param name="topLevelDomain">The top level domain.</param>
        /// <param name="addDevAndSubDomains">if set to <c>true</c> [add dev and sub domains].</param>
        public void AddTopLevelDomain(string topLevelDomain, bool addDevAndSubDomains)
        {
            // Example: ("Example.com", true) adds "example.com", "localhost", "*.example.com" and
            // "example.com.local". Entries already present are skipped.
            List<string> addableDomains = new List<string>();
            addableDomains.Add(topLevelDomain);
            if (addDevAndSubDomains)
            {
                addableDomains.Add("localhost");
                addableDomains.Add("*." + topLevelDomain);
                addableDomains.Add(topLevelDomain + ".local");
            }
            foreach (var domain in addableDomains)
            {
                if (!this.Domains.Contains(domain.ToLower())) // the list holds lower case
                {
                    this.Domains.Add(domain.ToLower());
                }
            }
        }

        /// <summary>
        /// Creates an XmlDocument based on the license.
        /// </summary>
        /// <returns>
        /// <see cref="XmlDocument"/> containing the license information.
        /// </returns>
        public XmlDocument ToXml()
        {
            XmlDocument xmldoc = new XmlDocument();
            // Each info element holds placeholder text so it has a text child whose Value can be
            // overwritten below. An element left empty would have a null FirstChild. The <assets>
            // element is written but never read by the XML constructor.
            xmldoc.LoadXml(@"<license>
                                        <info>
                                            <serialNumber>empty</serialNumber>
                                            <company>empty</company>
                                            <contactName>empty</contactName>
                                            <orderDate>empty</orderDate>

                                            <vendorID>empty</vendorID>

                                            <productName>empty</productName>
                                            <productVersion>empty</productVersion>

                                            <orderNumbers>empty</orderNumbers>
                                            <invoiceNumbers>empty</invoiceNumbers>
                                        </info>
                                        <restrictions>
                                            <domains/>
                                            <ips/>
                                        </restrictions>
                                        <assets></assets>

                                        <properties/>
                                    </license>");

            xmldoc.SelectSingleNode("/license/info/serialNumber").FirstChild.Value = this.SerialNumber;
            xmldoc.SelectSingleNode("/license/info/company").FirstChild.Value = this.Company;
            xmldoc.SelectSingleNode("/license/info/contactName").FirstChild.Value = this.ContactName;
            // The "s" pattern is yyyy-MM-ddTHH:mm:ss, culture-independent and readable by
            // DateTime.Parse.
            xmldoc.SelectSingleNode("/license/info/orderDate").FirstChild.Value = this.OrderDate.ToString("s");
            xmldoc.SelectSingleNode("/license/info/vendorID").FirstChild.Value = this.VendorID;
            xmldoc.SelectSingleNode("/license/info/productName").FirstChild.Value = this.ProductName;
            xmldoc.SelectSingleNode("/license/info/productVersion").FirstChild.Value = this.ProductVersion;
            // Entries must not contain commas, or they come back split into several entries when
            // the XML is parsed again.
            xmldoc.SelectSingleNode("/license/info/orderNumbers").FirstChild.Value = String.Join(",", this.OrderNumbers.ToArray());
            xmldoc.SelectSingleNode("/license/info/invoiceNumbers").FirstChild.Value = String.Join(",", this.InvoiceNumbers.ToArray());

            var ipsNode = xmldoc.SelectSingleNode("/license/restrictions/ips");
            foreach (string ip in this.IPs)
            {
                XmlNode ipNode = addTextNode(xmldoc, "ip", ip);
                ipsNode.AppendChild(ipNode);
            }

            var domainsNode = xmldoc.SelectSingleNode("/license/restrictions/domains");
            foreach (string domain in this.Domains)
            {
                XmlNode domainNode = addTextNode(xmldoc, "domain", domain);
                domainsNode.AppendChild(domainNode);
            }


			var propertiesNode = xmldoc.SelectSingleNode("/license/properties");
			foreach(var p in this.Properties)
			{
                // Each key becomes an element name, so keys must be valid XML names or
                // CreateElement throws.
                XmlNode node = xmldoc.CreateElement(p.Key);
                node.InnerText = p.Value;
                propertiesNode.AppendChild(node);
            }

            return xmldoc;
        }

        /// <summary>
        /// Adds a child node to an XmlDocument
        /// </summary>
        /// <param name="Xd"></param>
        /// <param name="Name"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static XmlNode addTextNode(XmlDocument Xd, string Name, string Value)
        {
            // The element has no namespace and one text child; the caller must append it.
            XmlNode node = Xd.CreateNode(XmlNodeType.Element, Name, "");
            node.AppendChild(Xd.CreateTextNode(Value));
            return node;
        }
    }
}
