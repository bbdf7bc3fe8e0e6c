/*
 * Builds a licence with every kind of field, turns it into XML with ToXml and parses it back
 * through the string constructor, then checks that each value survives the round trip.
 */
using System;
using Xunit;

namespace Umbraco.Licensing.Tests
{
    public class LicenseInfoTests
    {
        [Fact]
        public void ToXml_ReadsBackAsTheSameLicence()
        {
            var info = new LicenseInfo("Company", "Contact", "INV-1", "ORD-1", new DateTime(2020, 5, 6, 7, 8, 9), "UmbracoCourier", "3.0", "vendor");
            info.SerialNumber = "SERIAL";
            info.AddIP("10.0.0.1");
            info.AddTopLevelDomain("Example.com", true);
            // Adds the same domain again in another case and with the other flag; the expected
            // list below holds example.com only once, lower-cased, beside localhost, the wildcard
            // and the .local forms.
            info.AddTopLevelDomain("EXAMPLE.com", false);
            // A "domain" key in Properties is checked apart from the Domains list.
            info.Properties.Add("domain", "other.example");

            var read = new LicenseInfo(info.ToXml());

            Assert.Equal("Company", read.Company);
            Assert.Equal("Contact", read.ContactName);
            Assert.Equal("SERIAL", read.SerialNumber);
            Assert.Equal(new[] { "INV-1" }, read.InvoiceNumbers);
            Assert.Equal(new[] { "ORD-1" }, read.OrderNumbers);
            Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), read.OrderDate);
            Assert.Equal("UmbracoCourier", read.ProductName);
            Assert.Equal("3.0", read.ProductVersion);
            Assert.Equal("vendor", read.VendorID);
            Assert.Equal(new[] { "10.0.0.1" }, read.IPs);
            Assert.Equal(new[] { "example.com", "localhost", "*.example.com", "example.com.local" }, read.Domains);
            Assert.Equal("other.example", read.Properties["domain"]);
        }
    }
}
