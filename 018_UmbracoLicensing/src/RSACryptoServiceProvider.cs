/*
 * Performs RSA encryption, decryption, signing and verification with PKCS#1 v1.5-style padding
 * built byte by byte, on top of big-integer modular exponentiation over key parts held in fields.
 * A key comes from ImportParameters or FromXmlString. Encrypt, signing and both export methods
 * also create one through CreateParameters when no modulus is loaded. Encrypt and signature
 * verification pad or check a block and then apply the public exponent in PublicTransform. Decrypt
 * and signing apply the private exponent in PrivateTransform. Signing and verification accept only
 * twenty-byte SHA1 digests, and the key size fixed in the constructor sets the block length of
 * every transform.
 */
using System;
using System.Xml;
using System.Security.Cryptography;
using System.Text;

namespace Umbraco.Licensing
{
    public class RSACryptoServiceProvider : AsymmetricAlgorithm
    {
        /// <summary>
        /// Stores the size in whole bytes and rejects sizes not divisible by 8: 1020 bits gives 127
        /// bytes, and 127 * 8 = 1016 ≠ 1020, so it throws, while 1024 bits gives 128 bytes.
        /// </summary>
        public RSACryptoServiceProvider(int dwKeySize)
        {
            this._keySizeInBytes = dwKeySize / 8;
            if ((this._keySizeInBytes * 8) != dwKeySize)
            {
                throw new ArgumentException("dwKeySize must be a multiple of 8");
            }
        }

        /// <summary>
        /// Delegates to the size-only constructor, so the size check and byte count are the same as
        /// there.
        /// </summary>
        public RSACryptoServiceProvider(int dwKeySize, CspParameters parameters)
            : this(dwKeySize)
        {
        }

        const int SIGN_RSA = 1;
        const int ENCRYPT_RSA = 2;
        const int SHA1_HASH_LENGTH = 20;

        /// <summary>
        /// Replaces the whole key. Modulus and Exponent are required, while each private part
        /// becomes null when absent, and PrivateTransform tests _D to reject private operations on
        /// a public-only key.
        /// </summary>
        public void ImportParameters(RSAParameters parameters)
        {
            this._Modulus = new BigInteger(parameters.Modulus);
            this._Exponent = new BigInteger(parameters.Exponent);
            this._P = (parameters.P != null) ? new BigInteger(parameters.P) : null;
            this._Q = (parameters.Q != null) ? new BigInteger(parameters.Q) : null; // Q guards Q
            this._DP = (parameters.DP != null) ? new BigInteger(parameters.DP) : null;
            this._DQ = (parameters.DQ != null) ? new BigInteger(parameters.DQ) : null;
            this._InverseQ = (parameters.InverseQ != null) ? new BigInteger(parameters.InverseQ) : null;
            this._D = (parameters.D != null) ? new BigInteger(parameters.D) : null;
        }

        /// <summary>
        /// Generates a key first when none is loaded, so calling this on a fresh instance yields a
        /// new key pair; private parts are filled only when requested.
        /// </summary>
        public RSAParameters ExportParameters(bool includePrivateParameters)
        {
            if (this._Modulus == null)
            {
                this.CreateParameters();
            }
            RSAParameters par;
            par = default(RSAParameters);
            par.Modulus = this._Modulus.getBytes();
            par.Exponent = this._Exponent.getBytes();
            if (includePrivateParameters)
            {
                par.P = this._P.getBytes();
                par.Q = this._Q.getBytes();
                par.DP = this._DP.getBytes();
                par.DQ = this._DQ.getBytes();
                par.InverseQ = this._InverseQ.getBytes();
                par.D = this._D.getBytes();
            }
            return par;
        }

        public override void FromXmlString(string xmlString)
        {
            // The string is read as an element fragment and handed with this instance to
            // LicenseUtilities.ReadRSAParameters under the element name RSAKeyValue.
            using (XmlTextReader reader = new XmlTextReader(xmlString, XmlNodeType.Element, null))
            {
                LicenseUtilities.ReadRSAParameters(this, reader, "RSAKeyValue");
            }
        }

        public override string ToXmlString(bool includePrivateParameters)
        {
            // As in ExportParameters, a key is generated before serializing when none is loaded.
            if (this._Modulus == null)
            {
                this.CreateParameters();
            }
            using (System.IO.StringWriter sw = new System.IO.StringWriter())
            {
                // The writer is disposed before sw.ToString is read, so its buffered output has
                // been flushed into the StringWriter.
                using (XmlTextWriter writer = new XmlTextWriter(sw))
                {
                    LicenseUtilities.WriteRSAParameters(this, writer, "RSAKeyValue", includePrivateParameters);
                }
                return sw.ToString();
            }
        }

        /// <summary>
        /// Builds a key-size block of 00 02, nonzero random padding, 00, then the message
        /// right-aligned, and applies the public exponent to it.
        /// </summary>
        public byte[] Encrypt(byte[] rgb, bool fOAEP)
        {
            if (fOAEP)
            {
                throw new ArgumentException("OAEP padding not supported", "fOAEP");
            }
            if (this._Modulus == null)
            {
                this.CreateParameters();
            }
            // Bytes left for padding after the message and the three fixed bytes; at least 11 are
            // required, so with a 128-byte key the message may be at most 114 bytes (128 - 114 - 3
            // = 11).
            int cb = ((int)this._keySizeInBytes) - rgb.Length - 3;
            if (cb < 11)
            {
                throw new CryptographicException("Input data too long");
            }
            byte[] buffer = new byte[(int)this._keySizeInBytes];
            buffer[0] = 0;
            buffer[1] = 2;
            byte[] rgbRandomPad = new byte[cb];
            new RNGCryptoServiceProvider().GetBytes(rgbRandomPad);
            // A zero here would be read by Decrypt as the end of the padding, so each zero becomes
            // i % 255 + 1, a value from 1 to 255.
            for (int i = 0; i < cb; i++)
            {
                if (rgbRandomPad[i] == 0)
                {
                    rgbRandomPad[i] = (byte)(i % 255 + 1); // pad bytes must not be zero
                }
            }
            Array.Copy(rgbRandomPad, 0, buffer, 2, cb);
            // With a 128-byte key and a 20-byte message, cb is 105, padding fills indexes 2 to
            // 106, this separator sits at 107, and the message is copied to 128 - 20 = 108 onward.
            buffer[cb + 2] = 0;
            Array.Copy(rgb, 0, buffer, ((int)this._keySizeInBytes) - rgb.Length, rgb.Length);
            return this.PublicTransform(buffer);
        }

        /// <summary>
        /// Needs a loaded private exponent; unlike Encrypt it never generates a key, so
        /// PrivateTransform throws when _D is null.
        /// </summary>
        public byte[] Decrypt(byte[] rgb, bool fOAEP)
        {
            if (fOAEP)
            {
                throw new ArgumentException("OAEP padding not supported");
            }
            byte[] msg = this.PrivateTransform(rgb);
            if ((msg[0] != 0) || (msg[1] != 2))
            {
                throw new CryptographicException("Invalid Header Bytes");
            }
            // Returns everything after the first zero found from index 2. The scan stops before
            // the last byte, so a block whose only zero after the header is its final byte fails
            // with Invalid Padding.
            for (int i = 2; i < (msg.Length - 1); i++)
            {
                if (msg[i] == 0)
                {
                    int n = i + 1;
                    int cb = msg.Length - n;
                    byte[] res = new byte[cb];
                    Array.Copy(msg, n, res, 0, cb);
                    return res;
                }
            }
            throw new CryptographicException("Invalid Padding");
        }

        /// <summary>
        /// The hash object must be a SHA1CryptoServiceProvider; its digest is then signed as a raw
        /// SHA1 hash.
        /// </summary>
        public byte[] SignData(byte[] buffer, HashAlgorithm halg)
        {
            this.CheckHashAlgorithm(halg);
            byte[] hash = halg.ComputeHash(buffer);
            return this.SignSHA1Hash(hash);
        }

        /// <summary>
        /// Hashes the buffer the same way SignData does, so a signature from SignData over the same
        /// bytes verifies here.
        /// </summary>
        public bool VerifyData(byte[] buffer, HashAlgorithm halg, byte[] signature)
        {
            this.CheckHashAlgorithm(halg);
            byte[] hash = halg.ComputeHash(buffer);
            return this.VerifySHA1Hash(hash, signature);
        }

        /// <summary>
        /// Signs an already computed hash; a null OID skips the algorithm check, but the hash must
        /// still be twenty bytes.
        /// </summary>
        public byte[] SignHash(byte[] rgbHash, string str)
        {
            this.CheckHashAlgorithmOID(str);
            return this.SignSHA1Hash(rgbHash);
        }

        public bool VerifyHash(byte[] rgbHash, string str, byte[] rgbSignature)
        {
            this.CheckHashAlgorithmOID(str);
            return this.VerifySHA1Hash(rgbHash, rgbSignature);
        }

        public override string KeyExchangeAlgorithm
        {
            get { return "RSA-PKCS1-KeyEx"; }
        }

        public override string SignatureAlgorithm
        {
            get { return "http://www.w3.org/2000/09/xmldsig#rsa-sha1"; }
        }

        /// <summary>
        /// Reported in bits from the byte count fixed at construction; the setter always throws, so
        /// the size cannot change afterwards.
        /// </summary>
        public override int KeySize
        {
            get { return (this._keySizeInBytes * 8); }
            set { throw new InvalidOperationException("KeySize must be set in constructor"); }
        }

		/// <summary>
		/// Generates the RSA public and private keys using the Windows CSP (Cryptographic Service Provider). 
		/// If the caller is interactive and UseMachineKeyStore is not set, then user credentials stored in the user container will be used.
		/// Otherwise local machine credentials are used.
		/// </summary>
        private void CreateParameters()
        {
            
            //Handle the error where we might write to the HKLM registry component
            // The error is related to the fact that we might not have access to HKLM or that we run it in aspnet, which will end in a CryptographicException
            // Per default, if in UserInteractive mode, we will run with a user setting, per default the aspnet setting, even if we request otherwise
            // With this updated enhancement you can tell the binary to run only with machine settings
            System.Security.Cryptography.RSACryptoServiceProvider csp = null;
		    // A user key container is tried only for interactive processes when
		    // LicenseUtilities.UseMachineKeyStore is off; any failure there leaves csp null and
		    // falls through to the machine store.
		    if (Environment.UserInteractive && !LicenseUtilities.UseMachineKeyStore)
		    {
                try
                {
                    csp = new System.Security.Cryptography.RSACryptoServiceProvider(this.KeySize);
                }
                catch 
                {
                    //skip generating a user specific provider as we would like to have one independent from the user
                }
		    }

            // Reached when the process is not interactive, when the machine store is requested, or
            // when the user-store attempt failed.
            if (csp == null)
            {
                System.Security.Cryptography.CspParameters cspParams = new System.Security.Cryptography.CspParameters();
                cspParams.Flags = CspProviderFlags.UseMachineKeyStore;//Will store the keypair in the registry. It will ensure that the identity using the library will have access to use the decryption library.
                csp = new System.Security.Cryptography.RSACryptoServiceProvider(this.KeySize, cspParams);
            }

            // Set the properties based on the CSP generated keypair
            this.ImportParameters(csp.ExportParameters(true));
        }

        /// <summary>
        /// Input must be exactly the key size and numerically below the modulus; the modPow result
        /// is left-padded back to the key size so callers can index fixed positions.
        /// </summary>
        private byte[] PublicTransform(byte[] data)
        {
            if (this._Modulus == null)
            {
                throw new CryptographicException("Key not initialized");
            }
            if (data.Length != ((int)this._keySizeInBytes))
            {
                throw new CryptographicException("Invalid data length for encryption");
            }
            BigInteger bi = new BigInteger(data);
            if (bi >= this._Modulus)
            {
                throw new CryptographicException("Invalid input data");
            }
            BigInteger result = bi.modPow(this._Exponent, _Modulus);
            return this.PadData(result.getBytes(), (int)this._keySizeInBytes);
        }

        /// <summary>
        /// Mirrors PublicTransform with the private exponent, and has the same length and range
        /// checks.
        /// </summary>
        private byte[] PrivateTransform(byte[] data)
        {
            if (this._D == null)
            {
                throw new CryptographicException("Private Key not initialized");
            }
            if (data.Length != ((int)this._keySizeInBytes))
            {
                throw new CryptographicException("Invalid data length for decryption");
            }
            BigInteger bi = new BigInteger(data);
            if (bi >= this._Modulus)
            {
                throw new CryptographicException("Invalid input data");
            }
            BigInteger result = bi.modPow(this._D, _Modulus);
            return this.PadData(result.getBytes(), ((int)this._keySizeInBytes));
        }

        /// <summary>
        /// Fills a key-size block with 00 01, a run of FF bytes, 00, the SHA1_BYTES table and the
        /// hash, then applies the private exponent; a key is generated when none is loaded.
        /// </summary>
        private byte[] SignSHA1Hash(byte[] hash)
        {
            if (this._Modulus == null)
            {
                this.CreateParameters();
            }
            if (hash.Length != RSACryptoServiceProvider.SHA1_HASH_LENGTH)
            {
                throw new CryptographicException("Invalid SHA1 hash length");
            }
            byte[] buff = new byte[this._keySizeInBytes];
            buff[0] = 0x00;
            buff[1] = 0x01;
            // With a 128-byte key, 128 - 20 - 15 - 1 = 92, so indexes 2 to 91 are FF, index 92 is
            // zero, the 15-byte table fills 93 to 107 and the hash fills 108 to 127.
            int cbToPad = (this._keySizeInBytes - hash.Length) - SHA1_BYTES.Length - 1;
            for (int i = 2; i < cbToPad; i++)
            {
                buff[i] = 0xff;
            }
            buff[cbToPad] = 0x00;
            Array.Copy(SHA1_BYTES, 0, buff, cbToPad + 1, SHA1_BYTES.Length);
            Array.Copy(hash, 0, buff, this._keySizeInBytes - hash.Length, hash.Length);
            return this.PrivateTransform(buff);
        }

        /// <summary>
        /// Copied verbatim into every signature block between the zero separator and the hash, and
        /// compared byte for byte in VerifySHA1Hash.
        /// </summary>
        static byte[] SHA1_BYTES = new byte[] {
				0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2b, 0x0e, 0x03, 0x02, 0x1a, 0x05, 0x00, 0x04, 0x14
			};

        /// <summary>
        /// Reverses SignSHA1Hash by applying the public exponent and checking each part of the
        /// block layout in turn, returning false at the first mismatch instead of throwing.
        /// </summary>
        private bool VerifySHA1Hash(byte[] hash, byte[] signature)
        {
            if (hash.Length != SHA1_HASH_LENGTH)
            {
                return false;
            }
            // Wrong lengths are rejected before any transform, so PublicTransform's own length
            // exception is not relied on here.
            if (signature.Length != this._keySizeInBytes)
            {
                return false;
            }

            try
            {
                byte[] sigBytes = this.PublicTransform(signature);

                // Compare the first two bytes

                if ((sigBytes[0] != 0x00) || (sigBytes[1] != 0x01))
                {
                    return false;
                }

                // Make sure that the rest of the bytes are 0xff;

                int bytesToVerify = (this._keySizeInBytes - hash.Length) - SHA1_BYTES.Length - 1;

                // bytesToVerify is the same offset SignSHA1Hash computes as cbToPad, so both sides
                // agree on where the FF run ends and the separator sits.
                for (int i = 2; i < bytesToVerify; i++)
                {
                    if (sigBytes[i] != 0xff)
                    {
                        return false;
                    }
                }

                // Byte past the 0xff run should be 0x00;

                if (sigBytes[bytesToVerify] != 0x00)
                {
                    return false;
                }

                // Check the SHA1 OID

                if (!this.CompareBytes(sigBytes,
                                bytesToVerify + 1,
                                SHA1_BYTES,
                                0,
                                SHA1_BYTES.Length))
                {
                    return false;
                }

                // Verify the hash

                return this.CompareBytes(sigBytes,
                                this._keySizeInBytes - hash.Length,
                                hash,
                                0,
                                hash.Length);
            }
            catch (CryptographicException)
            {
                // PublicTransform throws CryptographicException when no key is loaded or the
                // signature is not below the modulus; either case counts as a failed verification.
                return false;
            }
        }

        /// <summary>
        /// Drops the key references, so a later Encrypt or signing call generates a fresh key
        /// through CreateParameters, and Decrypt or verification fails.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._Modulus = null;
                this._Exponent = null;
                this._P = null;
                this._Q = null;
                this._DP = null;
                this._DQ = null;
                this._InverseQ = null;
                this._D = null;
            }
        }

        /// <summary>
        /// Compares n bytes of a1 starting at i1 with a2 starting at i2; callers pass ranges that
        /// lie inside both arrays.
        /// </summary>
        private bool CompareBytes(byte[] a1, int i1, byte[] a2, int i2, int n)
        {
            int endIndex = i1 + n;
            for (int i = i1, j = i2; i < endIndex; i++, j++)
            {
                if (a1[i] != a2[j])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Left-pads with zeros to n bytes because the big-integer result can be shorter than the
        /// key size; a 126-byte result for a 128-byte key gains two leading zeros. Data already n
        /// bytes or longer is returned unchanged.
        /// </summary>
        private byte[] PadData(byte[] data, int n)
        {
            if (data.Length >= n)
            {
                return data;
            }
            byte[] padded = new byte[n];
            int cbPad = n - data.Length;
            for (int i = 0; i < cbPad; i++)
            {
                padded[i] = (byte)0;
            }
            Array.Copy(data, 0, padded, cbPad, data.Length);
            return padded;
        }

        /// <summary>
        /// The check is by type, so a hash object of any class other than SHA1CryptoServiceProvider
        /// or a subclass of it is rejected, even if it computes SHA1.
        /// </summary>
        private void CheckHashAlgorithm(HashAlgorithm halg)
        {
            if (!(halg is SHA1CryptoServiceProvider))
            {
                throw new ArgumentException("SHA1 is the only supported hash algorithm");
            }
        }
        /// <summary>
        /// A null OID passes unchecked; otherwise the string must equal, ignoring case, the OID
        /// that CryptoConfig maps SHA1 to.
        /// </summary>
        private void CheckHashAlgorithmOID(string str)
        {
            if (str != null)
            {
                if (string.Compare(str, CryptoConfig.MapNameToOID("SHA1"), true) != 0)
                {
                    throw new ArgumentException("SHA1 is the only supported hash algorithm");
                }
            }
        }
        /// <summary>
        /// Block length of every transform, set once in the constructor.
        /// </summary>
        private int _keySizeInBytes;
        /// <summary>
        /// Null until a key is imported or generated; operations test it to decide whether to call
        /// CreateParameters or to fail.
        /// </summary>
        private BigInteger _Modulus;
        private BigInteger _Exponent;
        private BigInteger _P;
        private BigInteger _Q;
        private BigInteger _DP;
        private BigInteger _DQ;
        private BigInteger _InverseQ;
        /// <summary>
        /// Private exponent; when it is null, PrivateTransform throws, so Decrypt and signing need
        /// an imported or generated private key.
        /// </summary>
        private BigInteger _D;
    }
}
