/*
 * Hashes a string with MD5 and returns the 16-byte digest as Base64, always 24 characters ending
 * in "==". The COM-visible Generate only forwards to the public static GenerateStatic, so both
 * give identical results.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Drarotro.Platform.CoreServices100.Utilities;

namespace Drarotro.Platform.CoreServices100.Cryptography
{
    [Guid(Guids.Md5TextChecksumGenerator)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IMd5TextChecksumGenerator))]
    [ComVisible(true)]
    public class Md5TextChecksumGenerator : IMd5TextChecksumGenerator
    {
        #region IMd5TextChecksumGenerator Members

        [ComVisible(true)]
        public string Generate(string text)
        {
            return GenerateStatic(text);
        }

        #endregion

        #region Public Methods

        public static string GenerateStatic(string text)
        {
            var md5 = MD5.Create();
            // The digest covers whatever bytes ConvertHelper.StringToByteArray produces, so
            // checksums compared elsewhere must come from the same conversion.
            var bytes = ConvertHelper.StringToByteArray(text);
            return Convert.ToBase64String(md5.ComputeHash(bytes));
        }

        #endregion
    }
}
