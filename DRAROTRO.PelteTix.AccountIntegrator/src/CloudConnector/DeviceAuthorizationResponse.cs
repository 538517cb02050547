/*
 * Deserializes the device authorization reply. Its device code drives the token polling, its user
 * code appears in the dialog, its complete URI is opened in a browser, and its interval sets the
 * initial polling wait.
 */
using Newtonsoft.Json;

namespace DRAROTRO.PelteTix.AccountIntegrator.CloudConnector
{
    class DeviceAuthorizationResponse
    {
        [JsonProperty("device_code")]
        public string DeviceCode { get; set; }

        [JsonProperty("user_code")]
        public string UserCode { get; set; }

        [JsonProperty("verification_uri")]
        public string VerificationUri { get; set; }

        [JsonProperty("verification_uri_complete")]
        public string VerificationUriComplete { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("interval")]
        public int Interval { get; set; }
    }
}
