/*
 * COM-visible contract that turns a string into a checksum string.
 */
using System.Runtime.InteropServices;

namespace Drarotro.Platform.CoreServices100.Cryptography
{
    [ComVisible(true)]
    [Guid(Guids.IMd5TextChecksumGenerator)]
    public interface IMd5TextChecksumGenerator
    {
        [ComVisible(true)]
        string Generate(string text);
    }
}
