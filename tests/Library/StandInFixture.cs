using System;
using ClickToPayServer;
using Newtonsoft.Json;
using Zaldetia.ClickToPay.Api.Client;

namespace Tests.Library
{
    /// <summary>Starts the ClickToPay stand-in in the test process on a free 127.0.0.1 port, with a small seed.</summary>
    public sealed class StandInFixture : IDisposable
    {
        /// <summary>
        /// Key and Company equal the seed's apiKey and every seeded companyId, so tests can reach
        /// the seeded data without repeating literals.
        /// </summary>
        public const string Key = "test-key", Company = "7";

        /// <summary>
        /// Three payments for customers 501 to 503; each document's amount equals its payment's
        /// amount.
        /// </summary>
        private const string Seed = @"{
            apiKey: 'test-key',
            payments: [
                { id: 9001, companyId: '7', customerId: '501', amount: 30.00, transactionType: 'Sale', paymentType: 'CreditCard',
                  documents: [ { documentId: 'INV-L2', documentType: 'Invoice', amount: 30.00 } ] },
                { id: 9002, companyId: '7', customerId: '502', amount: 40.00, transactionType: 'Sale', paymentType: 'Ach',
                  documents: [ { documentId: 'INV-L4', documentType: 'Invoice', amount: 40.00 } ] },
                { id: 9003, companyId: '7', customerId: '503', amount: 80.00, transactionType: 'Auth', paymentType: 'CreditCard',
                  documents: [ { documentId: 'SO-L3', documentType: 'SalesOrder', amount: 80.00 } ] },
            ],
            cardBins: { '411111': 'Credit', '400005': 'Debit', '222100': 'Prepaid' },
            fees: [ { companyId: '7', paymentType: 'CreditCard', feePercentage: 3.0 } ],
        }";

        /// <summary>
        /// Port 0 lets the operating system pick a free port.
        /// </summary>
        public StandInFixture() => Server = StandIn.Start("http://127.0.0.1:0", Api.Parse(Seed));

        public StandIn Server { get; }

        public ClientApi Client() => new ClientApi(Server.Url + "/api", new JsonProvider());

        public void Dispose() => Server.Dispose();
    }

    /// <summary>Serializes as the library's callers do: Newtonsoft, nulls left out.</summary>
    public class JsonProvider : IJsonProvider
    {
        /// <summary>
        /// Null properties are left out rather than written as null.
        /// </summary>
        public string Serialize<T>(T obj) =>
            JsonConvert.SerializeObject(obj, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

        public T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
