/*
 * Builds request view models from stored setup values and sends them through a ClientApi to the
 * remote payment service: invoice upserts, invoice and payment queries, payment marking and
 * reversal, invoice code requests and external payment logging. Instances come from Create, either
 * by reading the single CTPSetup row through a graph or by copying fields from a CTPSetupWrapper.
 * Only the graph path sets Graph, which the lazy Setup property and the customer sign-up check
 * depend on. Every request carries the stored ApiKey, and most carry CompanyCode, which defaults
 * to the current company id as a string. Some methods reuse the cached Client, while others build
 * a fresh ClientApi for each call.
 */
using Zaldetia.ClickToPay.Api.Client;
using Zaldetia.ClickToPay.Api.Client.ViewModels;
using JalleLia.Document;
using PX.Data;
using PX.Data.Update;
using System;
using System.Collections.Generic;
using System.Linq;
using PX.Objects.AR;

namespace JalleLia
{
    public class CTPAcumatica
    {
        /// <summary>
        /// Single throws unless exactly one CTPSetup row is selected, so the setup record must
        /// exist exactly once.
        /// </summary>
        private static CTPSetup GetSetup(PXGraph graph)
        {
            return new PXSelect<CTPSetup>(graph).Select().Single<PXResult<CTPSetup>>();
        }

        private CTPSetup? _setup;
        /// <summary>
        /// Loaded on first access and then cached; it is read through Graph, so it depends on the
        /// graph-based constructor.
        /// </summary>
        private CTPSetup Setup => _setup ?? (_setup = GetSetup(Graph));
        /// <summary>
        /// Set when the instance is created, from the company current at that moment; callers may
        /// overwrite it before issuing queries.
        /// </summary>
        public string CompanyCode { get; set; } = PXInstanceHelper.CurrentCompany.ToString();

        public CTPAcumatica(string c2pEndpoint, string apiKey, string shipFromPostal, string summaryCommodityCode, string itemCommodityCode, PXGraph graph)
        {
            C2PEndpoint = c2pEndpoint;
            ApiKey = apiKey;
            ShipFromPostalCode = shipFromPostal;
            SummaryCommodityCode = summaryCommodityCode;
            ItemCommodityCode = itemCommodityCode;
            Graph = graph;
        }

        /// <summary>
        /// Leaves Graph null, so IsCustomerSignedUpForC2P and Setup would pass or use a null graph
        /// on instances built this way.
        /// </summary>
        public CTPAcumatica(string c2pEndpoint, string apiKey, string shipFromPostal, string summaryCommodityCode, string itemCommodityCode)
        {
            C2PEndpoint = c2pEndpoint;
            ApiKey = apiKey;
            ShipFromPostalCode = shipFromPostal;
            SummaryCommodityCode = summaryCommodityCode;
            ItemCommodityCode = itemCommodityCode;
        }

        public static CTPAcumatica Create(PXGraph graph)
        {
            var setup = GetSetup(graph);
            return new CTPAcumatica(setup.CtpUrl, setup.CtpApiKey, setup.ShipFromPostalCode, setup.SummaryCommodityCode, setup.ItemCommodityCode, graph);
        }

        public static CTPAcumatica Create(CTPSetupWrapper wrapper)
        {
            return new CTPAcumatica(wrapper.CtpUrl, wrapper.CtpApiKey, wrapper.ShipFromPostalCode, wrapper.SummaryCommodityCode, wrapper.ItemCommodityCode);
        }

        private string C2PEndpoint { get; }
        private PXGraph Graph { get; }
        private string ApiKey { get; }
        private string ShipFromPostalCode { get; }
        private string SummaryCommodityCode { get; }
        private string ItemCommodityCode { get; }
        
        /// <summary>
        /// Copies header fields from document.Info and the instance's configured codes into
        /// request, then returns that same object. Line items map one-to-one onto product view
        /// models; if LineItems is null, the null-conditional chain leaves Products null.
        /// </summary>
        private ICreateInvoiceRequestViewModel HydrateRequest(ICreateInvoiceRequestViewModel request, ICTPDocumentWrapper document)
        {
            request.CompanyId = document.Info.CompanyCode;
            request.CustomerId = document.Info.CustomerCode;
            request.InvoiceId = document.Info.InvoiceCode;

            request.Amount = document.Info.Amount;
            request.ApiKey = ApiKey;
            request.Currency = document.Info.Currency;
            request.CustomerEmail = document.Info.CustomerEmail;
            request.CustomerName = document.Info.CustomerName;
            request.DueDate = document.Info.DueDate;
            request.InvoiceDate = document.Info.InvoiceDate;
            request.OrderDescription = document.Info.OrderDescription;
            request.OrderId = document.Info.OrderId;
            request.PoNumber = document.Info.PoNumber;
            request.Products = document.Info.LineItems
                ?.Select(x => new CreateInvoiceRequestProductViewModel
                {
                    CommodityCode = x.CommodityCode,
                    CustomItemCode = x.CustomItemCode,
                    Description = x.Description,
                    Discount = x.Discount,
                    DiscountPercent = x.DiscountPercent,
                    ErpItemCode = x.ErpItemCode,
                    ExtendedPrice = x.ExtendedPrice,
                    Quantity = x.Quantity,
                    Sku = x.Sku,
                    Tax = x.Tax,
                    UnitOfMeasure = x.UnitOfMeasure,
                    UnitPrice = x.UnitPrice
                })
                .ToList();
            // Always false here, so the service is asked not to send its own click-to-pay email
            // for this invoice.
            request.SendClickToPayEmail = false;
            request.ShipFromPostal = ShipFromPostalCode;
            request.ShippingAmount = document.Info.ShippingAmount;
            request.SummaryCommodityCode = SummaryCommodityCode;
            request.Tax = document.Info.Tax;
            request.Billing = document.Info.Billing;
            request.Shipping = document.Info.Shipping;
            return request;
        }

        /// <summary>
        /// Created once on first access and then reused; an empty endpoint throws without caching
        /// anything, so a later access tries again.
        /// </summary>
        public IClientApi Client
        {
            get
            {
                if (_client == null)
                {
                    if (string.IsNullOrEmpty(C2PEndpoint))
                        throw new Exception(CTPMessages.TheEndpointNeedsToBeInitializedBeforeClientAPICanBeSetUp);

                    _client = new ClientApi(C2PEndpoint, new CTPJsonProvider());
                }

                return _client;
            }
        }

        private IClientApi? _client;

        /// <summary>
        /// Sends only the payment id and the API key; the response is returned unchanged.
        /// </summary>
        public BaseResponseViewModel MarkPaymentRetrieved(long id)
        {
            var request = new MarkPaymentRetrievedRequestViewModel
            {
                ApiKey = ApiKey,
                Id = id
            };

            return Client.MarkPaymentRetrieved(request);
        }

        private bool IsCustomerSignedUpForC2P(int customerId)
        {
            return CTPARInvoiceEntry_Extension.IsCustomerSignedUpForClickToPay(Graph, customerId, Setup);
        }

        /// <summary>
        /// Asks for up to max payments not yet retrieved for the current company; max becomes the
        /// block size.
        /// </summary>
        public QueryInvoicePaymentsResponseViewModel CheckForAllNewPayments(int max = 100)
        {
            PXTrace.WriteInformation(CTPMessages.CheckingForAllNewPaymentsFromCtpServerOnClickToPayServer);
            var result = CheckForNewPaymentsHelper(max, r => { r.CompanyId = PXInstanceHelper.CurrentCompany.ToString(); });

            return result;
        }
        
        /// <summary>
        /// Narrows the query to one payment id with a block size of 1. The filter for unretrieved
        /// payments still applies. The method returns null when the response lists no payments.
        /// </summary>
        public PaymentViewModel GetPaymentRecord(long clickToPayTransactionKey)
        {
            PXTrace.WriteInformation(CTPMessages.GettingClickToPayPaymentForKey_0_, clickToPayTransactionKey);
            var response = CheckForNewPaymentsHelper(1, r =>
            {
                r.CompanyId = PXInstanceHelper.CurrentCompany.ToString();
                r.PaymentIds = new List<long> {clickToPayTransactionKey};
            });
            
            return response.Payments.FirstOrDefault();
        }

        /// <summary>
        /// Builds the base query, then lets requestMutator add filters before sending. A new
        /// ClientApi is built for each call instead of using Client, so the empty-endpoint check is
        /// not applied here.
        /// </summary>
        private QueryInvoicePaymentsResponseViewModel CheckForNewPaymentsHelper(int max, Action<QueryPaymentsRequestViewModel>? requestMutator = null)
        {
            var cApi = new ClientApi(C2PEndpoint, new CTPJsonProvider());

            var request = new QueryPaymentsRequestViewModel()
            {
                ApiKey = ApiKey,
                NotRetrievedOnly = true,
                NumItemsPerBlock = max
            };

            requestMutator?.Invoke(request);

            var response = cApi.QueryPayments<QueryInvoicePaymentsResponseViewModel>(request);
            return response;
        }

        private QueryInvoicePaymentsResponseViewModel CheckForNewPaymentsHelperV2(int max, Action<QueryPaymentsRequestViewModel>? requestMutator = null)
        {
            var cApi = new ClientApi(C2PEndpoint, new CTPJsonProvider());

            var request = new QueryPaymentsRequestViewModel()
            {
                ApiKey = ApiKey,
                NotRetrievedOnly = true,
                NumItemsPerBlock = max
            };

            requestMutator?.Invoke(request);

            var response = cApi.QueryPayments<QueryInvoicePaymentsResponseViewModel>(request);
            return response;
        }

        /// <summary>
        /// DocumentType is the first two characters, so "INV001" gives "IN". Input shorter than two
        /// characters makes Substring throw. DocumentIdentifier keeps the whole string.
        /// </summary>
        public static CTPInvoiceNumber ParseCtpInvoiceNumber(string ctpInvoiceNumber)
        {
            return new CTPInvoiceNumber
            {
                C2PInvoiceNumber = ctpInvoiceNumber,
                DocumentType = ctpInvoiceNumber.Substring(0, 2),
                DocumentIdentifier = ctpInvoiceNumber,
            };
        }

        /// <summary>
        /// Sends only the payment id and the API key to the reversal call.
        /// </summary>
        public ReversePaymentResponseViewModel ReversePayment(long id)
        {
            var request = new ReversePaymentRequestViewModel
            {   ApiKey = ApiKey,
                Id = id
            };

            return Client.ReversePayment(request);
        }

        /// <summary>
        /// Returns null without contacting the service when the customer is not signed up, so
        /// callers must handle a null result.
        /// </summary>
        public CreateInvoiceResponseViewModel? UpsertCtpInvoice(Document.Wrappers.CTPArInvoiceWrapper document)
        {
            if (!IsCustomerSignedUpForC2P(document.CustomerId))
                return null;

            var cApi = new ClientApi(C2PEndpoint, new CTPJsonProvider());

            var request = new CreateInvoiceRequestViewModel();
            // The cast holds because HydrateRequest returns the same instance it received.
            request = (CreateInvoiceRequestViewModel)HydrateRequest(request, document);
            var response = cApi.UpsertInvoice(request);
            return response;
        }

        /// <summary>
        /// Looks up one invoice by company code, the customer id rendered as a decimal string, and
        /// the reference number.
        /// </summary>
        public QueryInvoiceResponseViewModel GetInvoiceDetail(string invoiceRefNbr, int invoiceCustomerId)
        {
            var request = new QueryInvoiceRequestViewModel
            {
                CompanyId = CompanyCode,
                CustomerId = invoiceCustomerId.ToString(),
                InvoiceId = invoiceRefNbr,
                ApiKey = ApiKey,
            };

            var c2PResponse = Client.QueryInvoice(request);

            return c2PResponse;
        }

        /// <summary>
        /// invoiceRefNbr is never put into the request, so the query filters by company and
        /// customer only and returns at most 100 unretrieved payments.
        /// </summary>
        public QueryInvoicePaymentsResponseViewModel GetPayments(string invoiceRefNbr, int customerId)
        {
            var request = new QueryPaymentsRequestViewModel
            {
                CompanyId = CompanyCode,
                CustomerId = customerId.ToString(),
                ApiKey = ApiKey,
                NotRetrievedOnly = true,
                NumItemsPerBlock = 100,
            };

            var c2PResponse = Client.QueryPayments<QueryInvoicePaymentsResponseViewModel>(request);

            return c2PResponse;
        }

        /// <summary>
        /// Asks the service for an invoice code for this customer and invoice under the current
        /// company code.
        /// </summary>
        public GetInvoiceCodeResponseViewModel GetNewKey(string customerID, string invoiceID)
        {
            GetInvoiceCodeRequestViewModel request = new GetInvoiceCodeRequestViewModel()
            {
                CompanyId = CompanyCode,
                ApiKey = ApiKey,
                CustomerId = customerID,
                InvoiceId = invoiceID
            };

            var response = Client.GetInvoiceCode(request);
            return response;
        }

        /// <summary>
        /// Fills ApiKey and CompanyId only when the caller left them null, so explicit values,
        /// including empty strings, are kept.
        /// </summary>
        public LogExternalPaymentResponseViewModel LogExternalPayment(LogExternalPaymentRequestViewModel request)
        {
            if (request.ApiKey == null)
                request.ApiKey = this.ApiKey;

            if (request.CompanyId == null)
                request.CompanyId = this.CompanyCode;

            return Client.LogExternalPayment(request);
        }
    }
}
