/*
 * COM-visible contract that scores a password and returns an integer.
 */
using System.Runtime.InteropServices;

namespace Drarotro.Platform.CoreServices100
{
    [ComVisible(true)]
    [Guid(Guids.ISecurity)]
    public interface ISecurity
    {
        [ComVisible(true)]
        int PasswordScore(string password);
    }
}
