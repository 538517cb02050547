/*
 * Encrypts and decrypts strings with the Rijndael algorithm, holding the key and IV as Base64
 * strings in two fields. GenerateKeys fills both from a freshly created algorithm instance, or
 * callers set Key and IV themselves. EncryptText and DecryptText each decode them again on every
 * call and build a new transform. Plaintext passes through ConvertHelper's byte conversion and
 * ciphertext travels as Base64, so DecryptText expects exactly what EncryptText returned under the
 * same Key and IV.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Drarotro.Platform.CoreServices100.Utilities;

namespace Drarotro.Platform.CoreServices100.Cryptography
{
    [Guid(Guids.RijndaelEncryptor)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IRijndaelEncryptor))]
    [ComVisible(true)]
    public class RijndaelEncryptor : IRijndaelEncryptor
    {
        /// <summary>
        /// Holds Base64 text, not raw bytes; it is decoded on each encrypt or decrypt, so an
        /// invalid value only fails there with a FormatException.
        /// </summary>
        [ComVisible(false)]
        private string _key;

        [ComVisible(false)]
        private string _iv;

        [ComVisible(true)]
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        [ComVisible(true)]
        public string IV
        {
            get { return _iv; }
            set { _iv = value; }
        }

        [ComVisible(true)]
        public bool GenerateKeys()
        {
            // A new instance comes with a random key and IV of the algorithm's default sizes, e.g.
            // a 32-byte key becomes a 44-character Base64 string and a 16-byte IV a 24-character
            // one.
            var rm = Rijndael.Create();
            var keyBytes = rm.Key;
            var ivBytes = rm.IV;

            _key = Convert.ToBase64String(keyBytes);
            _iv = Convert.ToBase64String(ivBytes);

            // Both fields are overwritten, so text encrypted under the earlier values can't be
            // decrypted by this instance unless they are restored; the return value is always
            // true.
            return true;
        }

        [ComVisible(true)]
        public string EncryptText(string text)
        {
            // Unset values are rejected before any decoding takes place.
            if (_key == null)
            {
                throw new ArgumentNullException("Key");
            }
            if (_iv == null)
            {
                throw new ArgumentNullException("IV");
            }

            var key = Convert.FromBase64String(_key);
            var iv = Convert.FromBase64String(_iv);

            // The key and IV lengths must suit the algorithm or creating the transform fails; mode
            // and padding stay at the defaults, CBC with PKCS7.
            var encryptor = Rijndael.Create().CreateEncryptor(key, iv);

            var bytes = ConvertHelper.StringToByteArray(text);

            var ms = new MemoryStream();
            var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write);
            cs.Write(bytes, 0, bytes.Length);
            // FlushFinalBlock writes the padded last block, and PKCS7 always adds at least one
            // byte, so with a 16-byte block 20 plaintext bytes give 32 ciphertext bytes and 16
            // also give 32.
            cs.FlushFinalBlock();
            cs.Close();
            ms.Close();

            // MemoryStream.ToArray still returns the data after the stream is closed, which is why
            // it can run last.
            return Convert.ToBase64String(ms.ToArray());
        }

        [ComVisible(true)]
        public string DecryptText(string text)
        {
            if (_key == null)
            {
                throw new ArgumentNullException("Key");
            }
            if (_iv == null)
            {
                throw new ArgumentNullException("IV");
            }

            var key = Convert.FromBase64String(_key);
            var iv = Convert.FromBase64String(_iv);

            var rm = Rijndael.Create();
            // The argument must be Base64 as produced by EncryptText; any other text throws
            // FormatException here.
            var encryptedBytes = Convert.FromBase64String(text);

            using var ct = rm.CreateDecryptor(key, iv);

            using var ms = new MemoryStream(encryptedBytes);
            using var cs = new CryptoStream(ms, ct, CryptoStreamMode.Read);

            // The buffer is sized to the ciphertext length, which is at least the plaintext length
            // after padding removal. Read may return fewer bytes than asked, so it is repeated
            // until the end, and only the bytes read are decoded.
            var unEncryptedBytes = new byte[encryptedBytes.Length];
            int read, total = 0;
            // A wrong Key or IV usually surfaces from Read as a CryptographicException when the
            // padding can't be removed.
            while ((read = cs.Read(unEncryptedBytes, total, unEncryptedBytes.Length - total)) > 0)
            {
                total += read;
            }
            // e.g. 32 ciphertext bytes from a 20-byte plaintext leave total at 20, and the buffer
            // is cut to that.
            Array.Resize(ref unEncryptedBytes, total);
            cs.Close();
            ms.Close();

            // Turns the bytes back into text with ConvertHelper's reverse conversion, the
            // counterpart of the one EncryptText used.
            return ConvertHelper.ByteArrayToString(unEncryptedBytes);
        }
    }
}
