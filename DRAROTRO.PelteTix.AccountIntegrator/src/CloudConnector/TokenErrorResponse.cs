/*
 * Error body of a token poll; the polling loop compares Error against the pending and slow-down
 * codes.
 */
using System.Security.Policy;
using Newtonsoft.Json;

namespace DRAROTRO.PelteTix.AccountIntegrator.CloudConnector
{
    internal class TokenErrorResponse
    {
        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }
    }
}
