// Stand-in for the licence library's LicenseUtilities (not the real product), written from its callers in
// 018 (Validator, RSACryptoServiceProvider): settings plus the usual RSA key XML
// <RSAKeyValue><Modulus/><Exponent/>[<P/><Q/><DP/><DQ/><InverseQ/><D/>]</RSAKeyValue> (base64 values).
using System;
using System.Security.Cryptography;
using System.Xml;

namespace Umbraco.Licensing
{
    public static class LicenseUtilities
    {
        /// <summary>When set, licence file read errors give no licence instead of an exception.</summary>
        public static bool HandleIOExceptions { get; set; }

        /// <summary>When set, new RSA keys are made in the machine key store.</summary>
        public static bool UseMachineKeyStore { get; set; }

        public static void ReadRSAParameters(RSACryptoServiceProvider rsa, XmlTextReader reader, string elementName)
        {
            reader.MoveToContent();
            var element = new XmlDocument().ReadNode(reader) as XmlElement;
            if (element == null || element.LocalName != elementName)
            {
                throw new CryptographicException("Expected element " + elementName);
            }

            var parameters = new RSAParameters
            {
                Modulus = ReadValue(element, "Modulus"),
                Exponent = ReadValue(element, "Exponent"),
                P = ReadValue(element, "P"),
                Q = ReadValue(element, "Q"),
                DP = ReadValue(element, "DP"),
                DQ = ReadValue(element, "DQ"),
                InverseQ = ReadValue(element, "InverseQ"),
                D = ReadValue(element, "D"),
            };
            if (parameters.Modulus == null || parameters.Exponent == null)
            {
                throw new CryptographicException(elementName + " needs Modulus and Exponent");
            }

            rsa.ImportParameters(parameters);
        }

        public static void WriteRSAParameters(RSACryptoServiceProvider rsa, XmlTextWriter writer, string elementName, bool includePrivateParameters)
        {
            RSAParameters parameters = rsa.ExportParameters(includePrivateParameters);
            writer.WriteStartElement(elementName);
            writer.WriteElementString("Modulus", Convert.ToBase64String(parameters.Modulus));
            writer.WriteElementString("Exponent", Convert.ToBase64String(parameters.Exponent));
            if (includePrivateParameters)
            {
                writer.WriteElementString("P", Convert.ToBase64String(parameters.P));
                writer.WriteElementString("Q", Convert.ToBase64String(parameters.Q));
                writer.WriteElementString("DP", Convert.ToBase64String(parameters.DP));
                writer.WriteElementString("DQ", Convert.ToBase64String(parameters.DQ));
                writer.WriteElementString("InverseQ", Convert.ToBase64String(parameters.InverseQ));
                writer.WriteElementString("D", Convert.ToBase64String(parameters.D));
            }
            writer.WriteEndElement();
        }

        private static byte[] ReadValue(XmlElement element, string name)
        {
            XmlElement value = element[name];
            return value == null ? null : Convert.FromBase64String(value.InnerText.Trim());
        }
    }
}
