// Stand-in for the ClickToPay server: invoices. An invoice is found by company and invoice id; its
// outstanding amount is its amount less its credits (external payments) and the portal payments
// applied to it, plus any correction an update with outstandingBalance asked for.
using Newtonsoft.Json.Linq;

namespace ClickToPayServer
{
    public partial class Api
    {
        private class Invoice
        {
            public string Company = "", Id = "", Code = NewCode(), Guid = System.Guid.NewGuid().ToString();
            public JObject? Data;            // null until created: getCode comes first
            public readonly List<JObject> Credits = new List<JObject>();
            public decimal Correction;
            public string? LastPayment;
        }

        private readonly List<Invoice> _invoices = new List<Invoice>();

        private Invoice? FindInvoice(string? company, string? id) =>
            _invoices.FirstOrDefault(i => Same(i.Company, company) && Same(i.Id, id));

        private Invoice InvoiceOf(JObject request) =>
            FindInvoice(S(request, "companyId"), S(request, "invoiceId")) is { Data: not null } invoice ? invoice : throw Missing();

        private Invoice GetOrAddInvoice(JObject request)
        {
            string company = Required(request, "companyId"), id = Required(request, "invoiceId");
            var invoice = FindInvoice(company, id);
            if (invoice == null)
                _invoices.Add(invoice = new Invoice { Company = company, Id = id });
            return invoice;
        }

        private decimal Outstanding(Invoice invoice) =>
            D(invoice.Data, "amount") - invoice.Credits.Sum(c => D(c, "amount"))
            - PortalPaid(invoice.Company, invoice.Id, "Invoice") + invoice.Correction;

        /// <summary>The amount sent, or the products' extended prices plus tax and shipping.</summary>
        private static decimal InvoiceAmount(JObject data) =>
            data["amount"] is JValue { Type: not JTokenType.Null } ? D(data, "amount")
            : Items(data["products"]).Sum(p => D(p, "extendedPrice") != 0 ? D(p, "extendedPrice") : D(p, "quantity") * D(p, "unitPrice"))
              + D(data, "tax") + D(data, "shippingAmount");

        private static JObject CodeAnswer(Invoice invoice) =>
            new JObject { ["clickToPayLinkCode"] = invoice.Code, ["guid"] = invoice.Guid };

        private JObject SaveInvoice(JObject request, bool create)
        {
            var invoice = GetOrAddInvoice(request);
            if (create && invoice.Data != null)
                throw new Fault(InvoiceExists, "Invoice already exists");
            invoice.Data = Data(request);
            invoice.Data["amount"] = InvoiceAmount(invoice.Data);
            invoice.Data["lastUpdated"] = Now();
            invoice.Correction = 0;
            return CodeAnswer(invoice);
        }

        /// <summary>Sets what is sent; outstandingBalance sets the outstanding amount.</summary>
        private JObject UpdateInvoice(JObject request)
        {
            var invoice = InvoiceOf(request);
            var data = Data(request);
            data.Remove("outstandingBalance");
            invoice.Data!.Merge(data, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            invoice.Data["lastUpdated"] = Now();
            if (request["outstandingBalance"] != null)
                invoice.Correction += D(request, "outstandingBalance") - Outstanding(invoice);
            return CodeAnswer(invoice);
        }

        private JObject DeleteInvoice(JObject request)
        {
            _invoices.Remove(InvoiceOf(request));
            return new JObject();
        }

        private JObject GetInvoiceCode(JObject request) =>
            new JObject { ["clickToPayLinkCode"] = GetOrAddInvoice(request).Code };

        private JObject QueryInvoice(JObject request)
        {
            var invoice = InvoiceOf(request);
            return new JObject
            {
                ["outstandingAmount"] = Outstanding(invoice),
                ["payments"] = new JArray(PaymentsOf(invoice.Company, invoice.Id, "Invoice").Select(p => PaymentView(p, "invoices"))),
                ["credits"] = new JArray(invoice.Credits.Select(c => c.DeepClone())),
                ["lastUpdated"] = invoice.Data!["lastUpdated"],
            };
        }

        /// <summary>Records a credit, or with paymentId sets that credit's amount.</summary>
        private JObject LogExternalPayment(JObject request)
        {
            var invoice = InvoiceOf(request);
            var credit = request["paymentId"] is JValue { Type: not JTokenType.Null } id
                ? invoice.Credits.FirstOrDefault(c => (long)c["id"]! == (long)id) ?? throw Missing()
                : null;
            if (credit == null)
            {
                string date = DateTime.TryParse(S(request, "date"), out var d) && d.Year > 1 ? d.ToString("o") : Now();
                credit = new JObject { ["id"] = NextId(), ["timeUtc"] = date };
                invoice.Credits.Add(credit);
                invoice.LastPayment = date;
            }
            credit["amount"] = D(request, "amount");
            credit["referenceNumber"] = S(request, "referenceNumber") ?? S(credit, "referenceNumber");
            return new JObject { ["id"] = credit["id"]!.ToString(), ["outstandingAmount"] = Outstanding(invoice) };
        }

        private JObject ListInvoices(JObject request) =>
            Block(_invoices.Where(i => i.Data != null && Fits(S(request, "companyId"), i.Company)
                                       && Fits(S(request, "customerId"), S(i.Data, "customerId")))
                .Select(i => new JObject
                {
                    ["amount"] = D(i.Data, "amount"),
                    ["companyId"] = i.Company,
                    ["customerId"] = S(i.Data, "customerId"),
                    ["guid"] = i.Guid,
                    ["lastPaymentDate"] = i.LastPayment,
                    ["lastUpdated"] = i.Data!["lastUpdated"],
                    ["lineItems"] = Items(i.Data["products"]).Count(),
                    ["number"] = i.Id,
                    ["outstandingBalance"] = Outstanding(i),
                }), request, "documents", 100);
    }
}
