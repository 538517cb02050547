/*
 * COM-visible contract for text encryption where Key and IV are strings that must be set, directly
 * or through GenerateKeys, before EncryptText or DecryptText.
 */
using System.Runtime.InteropServices;

namespace Drarotro.Platform.CoreServices100.Cryptography
{
    [ComVisible(true)]
    [Guid(Guids.IRijndaelEncryptor)]
    public interface IRijndaelEncryptor
    {
        [ComVisible(true)]
        string Key { get; set; }

        [ComVisible(true)]
        string IV { get; set; }

        [ComVisible(true)]
        bool GenerateKeys();

        [ComVisible(true)]
        string EncryptText(string text);

        [ComVisible(true)]
        string DecryptText(string text);
    }
}
