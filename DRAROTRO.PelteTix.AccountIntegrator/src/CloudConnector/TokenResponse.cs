using System;
using Newtonsoft.Json;

namespace DRAROTRO.PelteTix.AccountIntegrator.CloudConnector
{
    /// <summary>
    /// Reply of the token endpoint. ValidUntil is the local time when the token lapses, set from
    /// expires_in; public so that it can be kept in the user settings.
    /// </summary>
    public class TokenResponse
    {
        private int expiresIn;

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn
        {
            get { return expiresIn; }
            set
            {
                expiresIn = value;
                ValidUntil = DateTime.Now.AddSeconds(value);
            }
        }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonIgnore]
        public DateTime ValidUntil { get; set; }
    }
}
