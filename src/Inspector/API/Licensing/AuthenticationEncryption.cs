/*
 * Encrypts strings to bytes and back with a Rijndael cipher in CBC mode with PKCS7 padding, using
 * a fixed key and an IV generated once per instance. The constructor builds the algorithm and one
 * encryptor and decryptor from that key and IV. EncodeString and DecodeString pass straight to
 * private methods that stream text through those transforms. Output decodes correctly only with
 * the same key and IV; the IV is exposed through the IV property, and each new instance draws a
 * fresh one.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace BrileDor.Inspector.API.Licensing
{
    class AuthenticationEncryption : IDisposable
    {
        private RijndaelManaged? encryptionAlgorithm;
        private ICryptoTransform? decryptor;
        private ICryptoTransform? encryptor;
        /// <summary>
        /// Encoded as ASCII, one byte per character, this string has to give exactly 32 bytes to
        /// match KeySize 256.
        /// </summary>
        private readonly string key = "PLACEHOLDER_KEY_0000000000000000";

        private bool disposedValue;

        /// <summary>
        /// Null after Dispose; otherwise the IV drawn in the constructor, which both transforms
        /// were built with.
        /// </summary>
        public byte[]? IV => encryptionAlgorithm?.IV;

        public AuthenticationEncryption()
        {
            encryptionAlgorithm = new RijndaelManaged
            {
                KeySize = 256,
                BlockSize = 256,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7
            };
            // GenerateIV runs after BlockSize is set, so the IV is 32 bytes, one full block.
            encryptionAlgorithm.GenerateIV();
            encryptionAlgorithm.Key = Encoding.ASCII.GetBytes(key);
            // Both transforms are created once here and reused by every encode and decode call on
            // this instance.
            decryptor = encryptionAlgorithm.CreateDecryptor(encryptionAlgorithm.Key, encryptionAlgorithm.IV);
            encryptor = encryptionAlgorithm.CreateEncryptor(encryptionAlgorithm.Key, encryptionAlgorithm.IV);
        }

        private byte[] AesEncryptString(string toEncrypt)
        {
            // Empty strings are rejected as well as null, and both throw ArgumentNullException.
            if (toEncrypt == null || toEncrypt.Length <= 0)
            {
                throw new ArgumentNullException(nameof(toEncrypt));
            }

            byte[]? encrypted;
            var msEncrypt = new MemoryStream();
            using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
            {
                var toEncrypted = Encoding.UTF8.GetBytes(toEncrypt);
                csEncrypt.Write(toEncrypted, 0, toEncrypted.Length);
                // FlushFinalBlock writes the padded last block before ToArray reads the buffer.
                // With 256-bit blocks, 5 UTF-8 bytes come out as 32 bytes, and exactly 32 bytes
                // come out as 64.
                csEncrypt.FlushFinalBlock();
                encrypted = msEncrypt.ToArray();
            }

            return encrypted;

        }

        private string DecryptStringFromBytes(byte[] cipherText)
        {
            if (cipherText == null || cipherText.Length == 0)
            {
                throw new ArgumentNullException(nameof(cipherText));
            }

            string toDecrypt;

            using (var msDecrypt = new MemoryStream(cipherText))
            {
                using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    // StreamReader reads UTF-8 by default, which matches the encoding used when
                    // encrypting.
                    using (var srDecrypt = new StreamReader(csDecrypt))
                    {
                        toDecrypt = srDecrypt.ReadToEnd();
                    }
                }
            }

            return toDecrypt;

        }

        public byte[] EncodeString(string stringToEncode)
        {
            return AesEncryptString(stringToEncode);
        }

        public string DecodeString(byte[] bytesToDecode)
        {
            return DecryptStringFromBytes(bytesToDecode);
        }


        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeated Dispose calls do nothing; the fields are nulled, so IV
            // reads null afterwards.
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (encryptionAlgorithm != null)
                    {
                        encryptionAlgorithm.Dispose();
                        encryptionAlgorithm = null;
                    }
                    if (encryptor != null)
                    {
                        encryptor.Dispose();
                        encryptor = null;
                    }
                    if (decryptor != null)
                    {
                        decryptor.Dispose();
                        decryptor = null;
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
