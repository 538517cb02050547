using System.Runtime.InteropServices;
using Zxcvbn;

namespace Drarotro.Platform.CoreServices100
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ISecurity))]
    [ComVisible(true)]
    [Guid("0351433F-F397-4722-A67C-3114178E0F9C")]
    public class Security : ISecurity
    {
        [ComVisible(true)]
        public int PasswordScore(string password)
        {
            // Zxcvbn scores range from 0 to 4.
            var result = Zxcvbn.Zxcvbn.MatchPassword(password);

            // Shifted up by one, so callers receive 1 to 5.
            return result.Score + 1;
        }
    }
}
