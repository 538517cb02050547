/*
 * Holds a login name and password pair.
 */
namespace Drarotro.Helpers
{
    public class ErpUser
    {
        public string Login { get; set; }

        public string Pwd { get; set; }
    }
}
