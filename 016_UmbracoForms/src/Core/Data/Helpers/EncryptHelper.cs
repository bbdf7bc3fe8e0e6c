/*
 * Encrypts a string with RSA into Base64 text and reverses it. Each call builds a fresh provider
 * from the same XML key pair, so text from Encrypt can only be read by Decrypt with that pair.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Umbraco.Forms.Core.Data.Helpers
{
    [Obsolete("I do not think this is used at all, so consider removing this", true)]
    internal class EncryptHelper
    {
        public static string Encrypt(string toEncrypt)
        {
            // Sets a static, process-wide flag so key containers use the machine store instead of
            // the user profile.
            RSACryptoServiceProvider.UseMachineKeyStore = true;

            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString("YOUR_RSA_KEY_PAIR_XML");
            // The false argument selects PKCS#1 v1.5 padding, which limits input to key size in
            // bytes minus 11, e.g. 245 bytes for a 2048-bit key.
            var encryptedBytes = rsa.Encrypt(Encoding.UTF8.GetBytes(toEncrypt), false);

            return Convert.ToBase64String(encryptedBytes);
        }

        public static string Decrypt(string toDecrypt)
        {
            RSACryptoServiceProvider.UseMachineKeyStore = true;
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString("YOUR_RSA_KEY_PAIR_XML");

            byte[] encryptedBytes = Convert.FromBase64String(toDecrypt);
            // Must use the same padding flag as Encrypt.
            var bytes = rsa.Decrypt(encryptedBytes, false);

            return Encoding.UTF8.GetString(bytes);
        }
    }
}
