// Stand-in for the licence library's EncryptedLicense (not the real product), written from its callers in
// 018 (Validator, LicenseInfo) and 015 (Error.aspx.cs): a plain holder of a licence that was read.
namespace Umbraco.Licensing
{
    public class EncryptedLicense
    {
        public EncryptedLicense(string key, int serialNumber, string productInfo)
        {
            Key = key;
            SerialNumber = serialNumber;
            ProductInfo = productInfo;
        }

        public string Key { get; }

        public int SerialNumber { get; }

        /// <summary>The product information of the licence (the &lt;license&gt; XML read by LicenseInfo).</summary>
        public string ProductInfo { get; }
    }
}
