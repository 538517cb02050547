/*
 * Computes the MD5 digest of a file's contents and returns it Base64-encoded, a 24-character
 * string for the 16-byte digest. A missing file becomes a CoreServicesException carrying a
 * formatted resource message, and the folder checksum calls this once per included file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Drarotro.Platform.CoreServices100.Exceptions;
using Drarotro.Platform.CoreServices100.FileSystem;
using Drarotro.Platform.CoreServices100.Properties;

namespace Drarotro.Platform.CoreServices100.Cryptography
{
    [Guid(Guids.Md5FileChecksumGenerator)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IMd5FileChecksumGenerator))]
    [ComVisible(true)]
    public class Md5FileChecksumGenerator : IMd5FileChecksumGenerator
    {
        #region IMd5FileChecksumGenerator Members

        [ComVisible(true)]
        public string Generate(string fileName)
        {
            var fsHelper = new FileSystemHelper();
            if (!fsHelper.FileExists(fileName))
            {
                throw new CoreServicesException(
                    string.Format(CultureInfo.InvariantCulture, Resources.RES_FileNotFound, fileName));
            }

            // The file is hashed as a stream, so its size doesn't bound memory use, and the using
            // block releases the handle even if hashing throws.
            using (var fileStream = File.OpenRead(fileName))
            {
                var md5 = MD5.Create();
                var checksum = md5.ComputeHash(fileStream);
                return Convert.ToBase64String(checksum);
            }
        }

        #endregion
    }
}
