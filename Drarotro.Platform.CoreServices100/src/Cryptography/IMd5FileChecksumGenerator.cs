/*
 * COM-visible contract that turns the file at a given path into a checksum string.
 */
using System.Runtime.InteropServices;

namespace Drarotro.Platform.CoreServices100.Cryptography
{
    [ComVisible(true)]
    [Guid(Guids.IMd5FileChecksumGenerator)]
    public interface IMd5FileChecksumGenerator
    {
        [ComVisible(true)]
        string Generate(string fileName);
    }
}
