/*
 * Builds the API paths for subscriptions, companies, payments and the accounting document of a
 * payment, and fetches each through one Connector. Every call goes through Connector.GetAsync, so
 * any call may trigger the login dialog. Documents get each line's dimension list parsed from its
 * embedded JSON before they are returned.
 */
using DRAROTRO.PelteTix.AccountIntegrator.CloudConnector.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DRAROTRO.PelteTix.AccountIntegrator.CloudConnector
{
    internal class Engine
    {
        /// <summary>
        /// Owns the HTTP client and the token state; every request from this engine shares them.
        /// </summary>
        Connector Connector;

        public Engine(IWin32Window parentWindow, string identityServerBaseAddress, string productBaseAddress)
        {
            Connector = new Connector(parentWindow, identityServerBaseAddress, productBaseAddress);
        }

        public async Task<Subscription[]> GetSubscriptionsAsync()
        {
            // Uses the overload without a subscription, so the path gets the "api/" prefix
            // relative to the product base.
            return await Connector.GetAsync<Subscription[]>("cmsSubscriptions/getSubscriptions").ConfigureAwait(false);
        }

        public async Task<Company[]> GetCompaniesAsync(Subscription subscription)
        {
            return await Connector.GetAsync<Company[]>("corepatterns/companies", subscription).ConfigureAwait(false);
        }

        public async Task<Payment[]> GetPaymentsAsync(Subscription subscription, Company company, DateTime period)
        {
            // Period contributes only year and month as unpadded integers, so March gives .../3;
            // the day is ignored.
            return await Connector.GetAsync<Payment[]>(string.Format("payroll/payments/getPaymentsByPeriod/{0}/{1}/{2}", company.Key, period.Year, period.Month), subscription).ConfigureAwait(false);
        }

        public async Task<AccountDocument> GetDocumentAsync(Subscription subscription, Company company, Payment payment)
        {
            // Addresses the document by payment Id, whereas GetDocumentExAsync uses the company
            // key and payment key.
            var result = await Connector.GetAsync<AccountDocument>(string.Format("payroll/payments/{0}/downloadIntegrationData", payment.Id), subscription).ConfigureAwait(false);

            return FillDimensions(result);
        }

        public async Task<AccountDocument> GetDocumentExAsync(Subscription subscription, Company company, Payment payment)
        {
            var result = await Connector.GetAsync<AccountDocument>(string.Format("payroll/payments/getIntegrationObject/{0}/{1}", company.Key, payment.Key), subscription).ConfigureAwait(false);

            return FillDimensions(result);
        }

        /// <summary>
        /// Fills each line's Dimensions from its dimensionSetJson. Lines with the same JSON share
        /// one array, so the posting groups them as having the same dimensions.
        /// </summary>
        private static AccountDocument FillDimensions(AccountDocument document)
        {
            // Caches parsed arrays by exact JSON text: ten lines with identical JSON are parsed
            // once and share one array instance.
            var dimensionSets = new Dictionary<string, Dimension[]>();
            // Lines with empty or blank JSON are skipped, so their Dimensions keep whatever
            // deserialization left there.
            foreach (var line in document.JournalLines.Where(l => !string.IsNullOrWhiteSpace(l.dimensionSetJson)))
            {
                if (!dimensionSets.TryGetValue(line.dimensionSetJson, out var dimensions))
                {
                    dimensions = JsonConvert.DeserializeObject<Dimension[]>(line.dimensionSetJson);
                    dimensionSets.Add(line.dimensionSetJson, dimensions);
                }
                // Arrays are shared, so changing an element through one line changes it for every
                // line with the same JSON.
                line.Dimensions = dimensions;
            }
            return document;
        }
    }
}
