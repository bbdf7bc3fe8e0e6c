/*
 * Encrypts and decrypts strings with the ASP.NET machine key, turning UTF-8 text into Base64
 * ciphertext and back, bound to a purpose string built from the current thread's user so only the
 * same identity can decrypt.
 */
using System;
using System.Text;
using System.Security.Principal;


namespace Umbraco.Forms.Core.Data.Helpers
{
	internal class EncryptHelperV2
	{
		private const string MachineKeyPurpose = "MyApp:Username:{0}";
		private const string Anonymous = "<anonymous>";

		public static string Encrypt(string toEncrypt)
		{
			// Null or empty input returns null rather than an encrypted empty value.
			if (String.IsNullOrEmpty(toEncrypt)) return null;

			var data = Encoding.UTF8.GetBytes(toEncrypt);
			var purpose = GetMachineKeyPurpose(System.Threading.Thread.CurrentPrincipal);
			// Protect the plain text bytes        
			var cipherBytes = System.Web.Security.MachineKey.Protect(data, purpose);

			// Convert encrypted bytes to Base64 string
			return Convert.ToBase64String(cipherBytes);
		}

		public static string Decrypt(string toDecrypt)
		{
			if (String.IsNullOrEmpty(toDecrypt)) return null;
			// The purpose must match the one used in Encrypt, so decryption has to run under the
			// same user name or as anonymous again.
			var purpose = GetMachineKeyPurpose(System.Threading.Thread.CurrentPrincipal);
			// Unprotect the encrypted bytes        
			var data = Convert.FromBase64String(toDecrypt);
			var unprotectedBytes = System.Web.Security.MachineKey.Unprotect(data, purpose);

			return Encoding.UTF8.GetString(unprotectedBytes);
		}

		// Create a per-user purpose
		private static string GetMachineKeyPurpose(IPrincipal user)
		{
			// An authenticated user named "admin" gives "MyApp:Username:admin"; every
			// unauthenticated caller shares "MyApp:Username:<anonymous>".
			return String.Format(
				EncryptHelperV2.MachineKeyPurpose,
				user.Identity.IsAuthenticated ? user.Identity.Name : EncryptHelperV2.Anonymous);
		}
	}
}
