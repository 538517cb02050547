/*
 * Gives COM callers a password strength score from the Zxcvbn estimator, shifted by one so its 0
 * to 4 scale becomes 1 to 5.
 */
using System.Runtime.InteropServices;
using Zxcvbn;

namespace Drarotro.Platform.CoreServices100
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ISecurity))]
    [ComVisible(true)]
    [Guid(Guids.Security)]
    public class Security : ISecurity
    {
        [ComVisible(true)]
        public int PasswordScore(string password)
        {
            var result = Zxcvbn.Zxcvbn.MatchPassword(password);

            return result.Score + 1;
        }
    }
}
