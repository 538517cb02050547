/*
 * Company from the API; Key, read from companyKey, goes into payment and document paths, and
 * ToString yields "Name (Key)".
 */
using Newtonsoft.Json;
using System;

namespace DRAROTRO.PelteTix.AccountIntegrator.CloudConnector.Entities
{
    class Company
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("isActive")]
        public Boolean IsActive { get; set; }

        [JsonProperty("companyKey")]
        public string Key { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }

        public override string ToString()
        {
            return Name + " (" + Key + ")";
        }
    }
}
