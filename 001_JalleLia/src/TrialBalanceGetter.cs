/*
 * Reads open invoices or sales orders from the ClickToPay service one block at a time, turns them
 * into CTPTrialBalanceDocument records, and can zero a document's balance there. The constructor
 * checks the setup and the company id once, and every request uses the stored CTPSetup URL and API
 * key. GetTrialBalance returns the CtpTrialBalanceResponse that TransformCtpTrialBalanceResults
 * maps. While mapping, it asks Acumatica whether each document still applies and flags those that
 * do not. RemoveCTPInvoice posts an update that sets one document's outstanding balance to 0.
 */
using System;
using System.Collections.Generic;

namespace JalleLia
{
    /// <summary>
    /// One document as the list endpoints return it; LastPaymentDate is kept as object so any JSON
    /// value deserializes, and TransformCtpTrialBalanceResults parses it from its text.
    /// </summary>
    public class CtpTrialBalanceDocument
    {
        public double Amount { get; set; }
        public string CompanyId { get; set; }
        public string CustomerId { get; set; }
        public string Guid { get; set; }
        public object LastPaymentDate { get; set; }
        public System.DateTime LastUpdated { get; set; }
        public int LineItems { get; set; }
        public string Number { get; set; }
        public double OutstandingBalance { get; set; }
    }

    /// <summary>
    /// One filter of a list request; GetTrialBalance sends a single one, outstandingBalance
    /// greaterThan 0.00.
    /// </summary>
    public class CtpTrialBalanceFilters
    {
        public string Parameter { get; set; }
        public bool IsSpecified { get; set; }
        public string Operation { get; set; }
        public string ReferenceValue { get; set; }
    }

    public class CtpTrialBalanceInvResponse
    {
        public List<CtpTrialBalanceDocument> Documents { get; set; }
        public dynamic ClickToPayLinkCode { get; set; }
        public dynamic Guid { get; set; }
        public dynamic ErrorMessage { get; set; }
        public int StatusClassCode { get; set; }
        public double StatusCode { get; set; }
        public dynamic ExceptionId { get; set; }
    }

    /// <summary>
    /// Body of the list call; BlockNumber picks which block of results the service returns.
    /// </summary>
    public class CtpTrialBalanceRequest
    {
        public string ApiKey { get; set; }
        public int BlockNumber { get; set; }
        public List<CtpTrialBalanceFilters> Filters { get; set; }
    }

    public class CtpTrialBalanceResponse
    {
        public List<CtpTrialBalanceDocument> Documents { get; set; }
        public int BlockNumber { get; set; }
        public bool IsEndOfSet { get; set; }
        public int NumItemsPerBlock { get; set; }
        public dynamic ErrorMessage { get; set; }
        public int StatusClassCode { get; set; }
        public double StatusCode { get; set; }
        public dynamic ExceptionId { get; set; }
    }

    public class TrialBalanceGetter
    {
        private CTPSetup CTPSetup { get; }
        private string CompanyId { get; }

        /// <summary>
        /// Each check throws a plain System.Exception, so any instance has a setup with a non-empty
        /// API key and URL and a non-empty company id. CTPSetup is assigned first because the key
        /// and URL checks read it.
        /// </summary>
        public TrialBalanceGetter(CTPSetup ctpSetup, string companyId)
        {
            CTPSetup = ctpSetup ?? throw new System.Exception("A null CTP setup option was not provided in TrialBalanceGetter Constructor");
            if (string.IsNullOrEmpty(companyId)) throw new System.Exception("A company ID was not provided to the TrialBalanceGetter constructor");
            if (string.IsNullOrEmpty(CTPSetup.CtpApiKey)) throw new System.Exception("ApplicationId Key was not provided");
            if (string.IsNullOrEmpty(CTPSetup.CtpUrl)) throw new System.Exception("CtpUrl was not provided");

            CompanyId = companyId;
        }

        /// <summary>
        /// Maps each document of the response, in order, to one CTPTrialBalanceDocument; a null
        /// Documents list throws. Invoices are checked against Acumatica one query per document,
        /// and sales orders through CheckSalesOrdersExistsInAcumatica with soGraph.
        /// </summary>
        public List<CTPTrialBalanceDocument> TransformCtpTrialBalanceResults(CtpTrialBalanceResponse ctpTrialBalanceResults, CtpTrialBalanceType type, PX.Objects.SO.SOOrderEntry soGraph = null)
        {
            List<CTPTrialBalanceDocument> results = new List<CTPTrialBalanceDocument>();

            foreach (CtpTrialBalanceDocument d in ctpTrialBalanceResults.Documents)
            {
                bool removeInvoice = false;
                // The text is parsed with the current culture; null, empty or unparseable text
                // leaves outDate at DateTime.MinValue, which the next lines turn into null.
                DateTime.TryParse(d.LastPaymentDate?.ToString(), out DateTime outDate);
                DateTime? paymentDate = outDate;
                if (paymentDate == default(DateTime)) paymentDate = null;

                // if invoice then ensure document is still open
                if (type == CtpTrialBalanceType.Invoice)
                {
                    var invoiceRecord = CTPTrialBalanceDocumentMaint.CheckInvoicesInAcumatica(d.Number);
                    if (invoiceRecord.Count == 0) // if no open invoice records with that number then remove from CTP
                    {
                        removeInvoice = true;
                    }
                }

                // LastUpdated is written in the invariant culture's general format and parsed
                // back, which keeps whole seconds only (250 ms comes back as 0 ms) and gives
                // DateTimeKind.Unspecified. The doubles go through invariant text into decimal,
                // e.g. 12.5 becomes "12.5" and then 12.5m, whatever the server culture. RemoveSO
                // is true only for a sales order reported missing, and any type other than Invoice
                // is stored as SalesOrder.
                results.Add(new CTPTrialBalanceDocument
                {
                    Guid = d.Guid,
                    LastPaymentDate = paymentDate,
                    LastUpdated = DateTime.Parse(d.LastUpdated.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture),
                    LineItems = d.LineItems,
                    Number = d.Number,
                    OutstandingBalance = decimal.Parse(d.OutstandingBalance.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture),
                    Amount = decimal.Parse(d.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture),
                    CtpCompanyId = CompanyId,
                    CtpCustomerId = d.CustomerId,
                    RemoveInvoices = removeInvoice,
                    RemoveSO = type == CtpTrialBalanceType.SalesOrder 
                               && !CTPTrialBalanceDocumentMaint.CheckSalesOrdersExistsInAcumatica(soGraph, d.Number),
                    DocumentType = type == CtpTrialBalanceType.Invoice ? CTPTrialBalanceDocumentType.Invoice : CTPTrialBalanceDocumentType.SalesOrder
                });

            }

            return results;

        }

        /// <summary>
        /// Invoice reads from /invoices/list and any other type from /so/list.
        /// </summary>
        public CtpTrialBalanceResponse GetTrialBalance(int blockNumber, CtpTrialBalanceType trialBalanceType)
        {
            var path = trialBalanceType == CtpTrialBalanceType.Invoice ? "/invoices/list" : "/so/list";

            // A Timeout of -1 sets no time limit, so a service that never answers blocks the
            // caller.
            var client = new RestSharp.RestClient(CTPSetup.CtpUrl + path)
            {
                Timeout = -1
            };

            var request = new RestSharp.RestRequest(RestSharp.Method.POST);

            request.AddHeader("Content-Type", "application/json");

            // Filter for open invoices
            CtpTrialBalanceFilters openDocumentsFilter = new CtpTrialBalanceFilters
            {
                IsSpecified = true,
                Parameter = "outstandingBalance",
                Operation = "greaterThan",
                ReferenceValue = "0.00"
            };

            CtpTrialBalanceRequest invRequest = new CtpTrialBalanceRequest
            {
                ApiKey = CTPSetup.CtpApiKey,
                BlockNumber = blockNumber,
                Filters = new List<CtpTrialBalanceFilters> { openDocumentsFilter }
            };

            // Newtonsoft keeps the C# property names, so the body carries ApiKey, BlockNumber and
            // Filters; Indented only adds whitespace.
            var jsonBodyString = Newtonsoft.Json.JsonConvert.SerializeObject(invRequest, Newtonsoft.Json.Formatting.Indented);

            request.AddParameter("application/json", jsonBodyString, RestSharp.ParameterType.RequestBody);

            // Neither the HTTP status nor a transport error is checked; the caller gets whatever
            // the body deserializes to.
            var response = client.Execute(request);

            return Newtonsoft.Json.JsonConvert.DeserializeObject<CtpTrialBalanceResponse>(response.Content);
        }

        /// <summary>
        /// Uses the companyId passed in, not the one stored by the constructor; SalesOrder posts to
        /// /so/update and any other type to /invoices/update.
        /// </summary>
        public CtpTrialBalanceInvResponse RemoveCTPInvoice(string companyId, string customerId, string invoiceId, CtpTrialBalanceType trialBalanceType)
        {
            var client = new RestSharp.RestClient(CTPSetup.CtpUrl + (trialBalanceType == CtpTrialBalanceType.SalesOrder ? "/so/update" : $"/invoices/update"))
            {
                Timeout = -1
            };

            var request = new RestSharp.RestRequest(RestSharp.Method.POST);

            request.AddHeader("Content-Type", "application/json");

            // Set Amount to Zero
            JalleLia.CtpTrialBalanceInv invRequest = new JalleLia.CtpTrialBalanceInv
            {
                APIKey = CTPSetup.CtpApiKey,
                CompanyId = companyId,
                CustomerId = customerId,
                InvoiceId = invoiceId,
                OutstandingBalance = 0.00 // Set it to zero to effectively move it to payment
            };

            // For sales orders only the key, company id, document number and zero balance are
            // sent, so customerId is left out.
            var jsonBodyString = trialBalanceType == CtpTrialBalanceType.SalesOrder // an order is found by its number and zeroed in its order part
                ? Newtonsoft.Json.JsonConvert.SerializeObject(new { invRequest.APIKey, invRequest.CompanyId, PlatformDocumentId = invoiceId, Order = new { invRequest.OutstandingBalance } })
                : Newtonsoft.Json.JsonConvert.SerializeObject(invRequest);
            request.AddParameter("application/json", jsonBodyString, RestSharp.ParameterType.RequestBody);

            var response = client.Execute(request);

            return Newtonsoft.Json.JsonConvert.DeserializeObject<CtpTrialBalanceInvResponse>(response.Content);
        }
    }
}
