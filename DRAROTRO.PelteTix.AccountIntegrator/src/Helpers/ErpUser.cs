/*
 * Holds the login and password returned by an engine's ValidateLogin.
 */
namespace DRAROTRO.PelteTix.AccountIntegrator.Helpers
{
    internal class ErpUser
    {
        public string Login { get; set; }

        public string Pwd { get; set; }
    }
}
