/*
 * Holds the GUID strings that the Guid attributes across the assembly use as COM identities, one
 * interface and class pair per feature, and declares the delegate for license validation events.
 * Each value must stay unique and unchanged, since a changed one gives its type a new COM identity
 * that existing registrations and clients won't match.
 */
using System;
using System.Runtime.InteropServices;

namespace Drarotro.Platform.CoreServices100
{
    /// <summary>
    /// Takes only the sender, the same shape as ILicenseEvents.ExecuteLicenseValidation.
    /// </summary>
    public delegate void ExecuteLicenseValidationEventHandler(object sender);

    internal static class Guids
    {
        #region Public Constants

        //Assembly Base Guid
        public const string Assembly = "75A24229-4206-4F4D-BFD5-FE6BD7F4CD99";

        //Coreservices100.text
        public const string Merger = "57A40AC0-8801-430B-8809-0795B11D2CCC";
        public const string IMerger = "A8DC99F0-0AC7-4688-B53A-242D38EE69AD";

        //Coreservices100.filesystem
        public const string FileSystem = "5F069672-71A3-437E-B95B-28D49ED6E6AD";
        public const string IFileSystem = "E69F18CB-07ED-4622-9601-4BA1A842EE73";

        //Coreservices100.Cryptography
        public const string IRijndaelEncryptor = "051D62C9-4BCE-4E1F-93DD-519377E2CB95";
        /// <summary>
        /// On an interface the value becomes its IID and on a class its CLSID, so each class and
        /// its interface carry different values.
        /// </summary>
        public const string RijndaelEncryptor = "2E68FFBF-89F2-4D32-89D2-75CCA7D1C871";
        public const string Md5TextChecksumGenerator = "1EE1FC90-365D-4AA6-9D12-7EB6ADDD0E2D";
        public const string IMd5TextChecksumGenerator = "A82DF0E4-914A-4ABB-9A93-850F47DE727D";
        public const string Md5FolderChecksumGenerator = "ECF688D6-B9F5-4DFC-B74A-A5CAD651EAFE";
        public const string IMd5FolderChecksumGenerator = "5FEED08D-5449-4B98-AC56-DA792B9D642F";
        public const string Md5FileChecksumGenerator = "DB059A4D-C4B3-4541-88FB-FFBE18EE6627";
        public const string IMd5FileChecksumGenerator = "A964002A-9962-400A-B2FE-10EE61E0825E";

        //Coreservices100
        public const string ISecurity = "4414F3F2-D968-4160-AED2-1BC7402CEFA9";
        public const string ILicense = "CBCFF7EE-6A26-4258-9CCE-24E0991E9B02";
        public const string License = "23485A2C-1640-4F79-BC5A-2848ECE7524E";
        public const string ILicenseEvents = "C92F40AA-9517-454E-A99D-2C72A46146B1";
        public const string Security = "0351433F-F397-4722-A67C-3114178E0F9C";
        #endregion
    }
}
