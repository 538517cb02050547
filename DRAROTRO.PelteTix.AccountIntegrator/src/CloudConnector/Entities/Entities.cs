/*
 * Defines the JSON data shapes that Newtonsoft.Json fills from payloads, mapping each property to
 * the camelCase key named in its attribute. Payment describes one company payment for a period,
 * with optional closing date and totals and a state. Subscription pairs an account key with an
 * alias and a description. Each class overrides ToString to give display text.
 */
using Newtonsoft.Json;
using System;

namespace DRAROTRO.PelteTix.AccountIntegrator.CloudConnector.Entities
{
    internal class Payment
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("companyId")]
        public Guid CompanyId { get; set; }
        [JsonProperty("isActive")]
        public bool IsActive { get; set; }
        [JsonProperty("paymentKey")]
        public string Key { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("period")]
        public DateTime Period { get; set; }
        [JsonProperty("closingDate")]
        public DateTime? ClosingDate { get; set; }
        /// <summary>
        /// Totals are nullable, so a missing or null JSON value stays null rather than becoming 0.
        /// </summary>
        [JsonProperty("totalEarnings")]
        public decimal? TotalEarnings { get; set; }
        [JsonProperty("totalDeductions")]
        public decimal? TotalDeductions { get; set; }
        [JsonProperty("totalCompanyDeductions")]
        public decimal? TotalCompanyDeductions { get; set; }
        [JsonProperty("totalNetValue")]
        public decimal? TotalNetValue { get; set; }
        [JsonProperty("paymentState")]
        public PaymentStates State { get; set; }
        [JsonProperty("paymentStateDescription")]
        public string StateDescription { get; set; }
        public override string ToString()
        {
            string name = this.Key;
            // Key "P01" with Name "June" gives "P01 - June"; a null or whitespace-only Name leaves
            // just "P01".
            if (!string.IsNullOrWhiteSpace(this.Name))
            {
                name += " - " + this.Name;
            }
            return name;
        }
    }
    internal class Subscription
    {
        [JsonProperty("accountKey")]
        public string AccountKey { get; set; }
        [JsonProperty("subscriptionId")]
        public string SubscriptionId { get; set; }
        [JsonProperty("subscriptionAlias")]
        public string Alias { get; set; }
        [JsonProperty("subscriptionDescription")]
        public string Description { get; set; }
        public override string ToString()
        {
            return this.Description;
        }
        public string ToUrl()
        {
            // Joins the parts with a slash without escaping; AccountKey "acme" and Alias "main"
            // give "acme/main".
            return this.AccountKey + "/" + this.Alias;
        }
    } 
    internal enum PaymentStates
    {
        /// <summary>
        /// None is the default a Payment gets when "paymentState" is absent.
        /// </summary>
        None = 0,
        Open = 1,
        Closed = 2
    }
}
