// Stand-in for the ClickToPay server: payments made at the portal. They come from the seed (with
// the documents they pay), lower those documents' outstanding amounts (an Auth only holds money),
// and can be marked retrieved, reversed, or captured.
using Newtonsoft.Json.Linq;

namespace ClickToPayServer
{
    public partial class Api
    {
        private readonly List<JObject> _payments = new List<JObject>();
        private readonly HashSet<JObject> _reversed = new HashSet<JObject>();

        private IEnumerable<JObject> Active => _payments.Where(p => !_reversed.Contains(p));

        /// <summary>True unless both are given and differ.</summary>
        private static bool Agree(string? a, string? b) => string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b) || Same(a, b);

        private static IEnumerable<JObject> DocumentsOf(JObject payment, string documentId, string type) =>
            Items(payment["documents"]).Where(d => Same(S(d, "documentId"), documentId) && Same(S(d, "documentType") ?? "Invoice", type));

        private IEnumerable<JObject> PaymentsOf(string? company, string documentId, string type) =>
            Active.Where(p => Agree(company, S(p, "companyId")) && DocumentsOf(p, documentId, type).Any());

        private decimal PortalPaid(string? company, string documentId, string type) =>
            PaymentsOf(company, documentId, type).Where(p => !Same(S(p, "transactionType"), "Auth"))
                .Sum(p => DocumentsOf(p, documentId, type).Sum(d => D(d, "amount")));

        private decimal Remaining(JObject payment, JObject document)
        {
            string? company = S(payment, "companyId"), id = S(document, "documentId");
            if (Same(S(document, "documentType"), "SalesOrder"))
                return _orders.Where(o => Same(OrderNumber(o), id) && Agree(company, OrderCompany(o))).Select(Outstanding).FirstOrDefault();
            return FindInvoice(company, id) is { Data: not null } invoice ? Outstanding(invoice) : 0m;
        }

        /// <summary>A payment as answered, with its documents under <paramref name="documentsName"/>.</summary>
        private JObject PaymentView(JObject payment, string documentsName)
        {
            var view = (JObject)payment.DeepClone();
            view.Remove("documents");
            view["flags"] ??= 0;
            view["isMarkedRetrieved"] ??= false;
            view["applied"] = D(payment, "amount");
            view[documentsName] = new JArray(Items(payment["documents"]).Select(d =>
            {
                var document = (JObject)d.DeepClone();
                document["invoiceId"] = S(d, "documentId");
                document["applied"] = D(d, "amount");
                document["remainingBalance"] = Remaining(payment, d);
                return document;
            }));
            return view;
        }

        /// <summary>payments/query (paged, with invoices) and payments/queryAll (with documents).</summary>
        private JObject QueryPayments(JObject request, bool all)
        {
            var ids = (request["paymentIds"] as JArray ?? new JArray()).Select(i => i.ToString()).ToList();
            bool notRetrievedOnly = (bool?)request["notRetrievedOnly"] == true;
            var found = Active.Where(p => Fits(S(request, "companyId"), S(p, "companyId"))
                                          && Fits(S(request, "customerId"), S(p, "customerId"))
                                          && (ids.Count == 0 || ids.Contains(S(p, "id") ?? ""))
                                          && !(notRetrievedOnly && (bool?)p["isMarkedRetrieved"] == true));
            if (all)
                return new JObject { ["payments"] = new JArray(found.Select(p => PaymentView(p, "documents"))) };
            int size = (int)D(request, "numItemsPerBlock");
            return Block(found.Select(p => PaymentView(p, "invoices")), request, "payments", size <= 0 ? 50 : Math.Min(size, 100));
        }

        private JObject PaymentOf(JObject request) =>
            Active.FirstOrDefault(p => Same(S(p, "id"), Required(request, "id"))) ?? throw Missing();

        private JObject MarkRetrieved(JObject request)
        {
            var payment = PaymentOf(request);
            payment["isMarkedRetrieved"] = true;
            payment["retrievedAt"] = Now();
            return new JObject();
        }

        private JObject ReversePayment(JObject request)
        {
            _reversed.Add(PaymentOf(request));
            return new JObject();
        }

        /// <summary>An Auth becomes a Capture of the amount sent, spread over its documents in order.</summary>
        private JObject CapturePayment(JObject request)
        {
            var payment = PaymentOf(request);
            if (!Same(S(payment, "transactionType"), "Auth"))
                throw new Fault(InvalidOperation, "Only an authorization can be captured");
            decimal amount = D(request, "amount"), left = amount;
            if (amount <= 0 || amount > D(payment, "amount"))
                throw new Fault(Invalid, "The capture amount must be above zero and at most the amount authorized");
            payment["transactionType"] = "Capture";
            payment["amount"] = amount;
            foreach (var document in Items(payment["documents"]))
            {
                decimal part = Math.Min(D(document, "amount"), left);
                document["amount"] = part;
                left -= part;
            }

            return new JObject();
        }
    }
}
