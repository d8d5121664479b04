// Stand-in for the ClickToPay server: customers (keyed by guid, found by company code and ERP id)
// and their customer links.
using Newtonsoft.Json.Linq;

namespace ClickToPayServer
{
    public partial class Api
    {
        private readonly List<JObject> _customers = new List<JObject>();
        private readonly List<(string Company, string Customer, JObject Link)> _links = new List<(string, string, JObject)>();

        private JObject CustomerByGuid(string? guid) =>
            _customers.FirstOrDefault(c => !string.IsNullOrEmpty(guid) && Same(S(c, "guid"), guid))
            ?? throw new Fault(CustomerMissing, "Customer does not exist");

        private JObject? CustomerByCode(string? company, string? erpId) =>
            _customers.FirstOrDefault(c => Same(S(c, "companyCode"), company) && Same(S(c, "erpId"), erpId));

        private static JObject CustomerAnswer(JObject customer) => new JObject { ["customer"] = customer.DeepClone() };

        private static JObject CustomerOf(JObject request) =>
            request["customer"] as JObject ?? throw new Fault(Invalid, "customer is required");

        private JObject CreateCustomer(JObject request)
        {
            var customer = (JObject)CustomerOf(request).DeepClone();
            Required(customer, "companyCode");
            Required(customer, "erpId");
            if (CustomerByCode(S(customer, "companyCode"), S(customer, "erpId")) != null)
                throw new Fault(CustomerExists, "Customer already exists");
            customer["guid"] = Guid.NewGuid().ToString();
            customer["vaults"] ??= new JArray();
            _customers.Add(customer);
            return CustomerAnswer(customer);
        }

        /// <summary>Merges what is sent; an empty list (the client sends no vaults by default) keeps what is kept.</summary>
        private JObject UpdateCustomer(JObject request)
        {
            var sent = (JObject)CustomerOf(request).DeepClone();
            sent.Properties().Where(p => p.Value is JArray { Count: 0 }).ToList().ForEach(p => p.Remove());
            var customer = CustomerByGuid(S(sent, "guid"));
            var other = CustomerByCode(S(sent, "companyCode") ?? S(customer, "companyCode"), S(sent, "erpId") ?? S(customer, "erpId"));
            if (other != null && other != customer)
                throw new Fault(CustomerExists, "Customer already exists");
            customer.Merge(sent, new JsonMergeSettings
            {
                MergeArrayHandling = MergeArrayHandling.Replace,
                MergeNullValueHandling = MergeNullValueHandling.Ignore,
            });
            return CustomerAnswer(customer);
        }

        private JObject RenumberCustomer(JObject request)
        {
            var customer = CustomerByGuid(S(request, "guid"));
            string company = S(request, "companyCode") ?? S(customer, "companyCode") ?? "";
            string erpId = Required(request, "erpId");
            var other = CustomerByCode(company, erpId);
            if (other != null && other != customer)
                throw new Fault(CustomerExists, "Customer already exists");
            customer["companyCode"] = company;
            customer["erpId"] = erpId;
            customer["platformId"] = S(request, "platformId") ?? S(customer, "platformId");
            return CustomerAnswer(customer);
        }

        private JObject QueryCustomer(JObject request) =>
            CustomerAnswer(CustomerByCode(Required(request, "companyCode"), Required(request, "customerCode"))
                           ?? throw new Fault(CustomerMissing, "Customer does not exist"));

        private JObject DeleteCustomer(JObject request)
        {
            var customer = CustomerByGuid(S(request, "guid"));
            _customers.Remove(customer);
            return CustomerAnswer(customer);
        }

        private JObject DeleteVaultPayment(JObject request)
        {
            var customer = CustomerByGuid(S(request, "customerGuid"));
            var vault = Items(customer["vaults"]).FirstOrDefault(v =>
                            Same(S(v, "vaultId"), Required(request, "vaultId")) && Fits(S(request, "billingId"), S(v, "billingId")))
                        ?? throw Missing();
            vault.Remove();
            return CustomerAnswer(customer);
        }

        // ---- customer links -----------------------------------------------------------------

        private JObject LinksAnswer(IEnumerable<JObject> links) => new JObject { ["customerLinks"] = new JArray(links) };

        private JObject NewLink(JObject request)
        {
            var link = new JObject
            {
                ["code"] = NewCode(),
                ["name"] = Required(request, "name"),
                ["expiration"] = request["expiration"],
                ["hasPassword"] = !string.IsNullOrEmpty(S(request, "password")),
            };
            _links.Add((Required(request, "companyId"), Required(request, "customerId"), link));
            return link;
        }

        private IEnumerable<JObject> LinksOf(JObject request) =>
            _links.Where(l => Same(l.Company, Required(request, "companyId")) && Same(l.Customer, Required(request, "customerId")))
                .Select(l => l.Link);

        /// <summary>Reuses the customer's link of the same name, else makes one.</summary>
        private JObject GetOrCreateLink(JObject request) =>
            LinksAnswer(new[] { LinksOf(request).FirstOrDefault(l => Same(S(l, "name"), S(request, "name"))) ?? NewLink(request) });

        private JObject CreateLink(JObject request) => LinksAnswer(new[] { NewLink(request) });

        private JObject QueryLinks(JObject request) => LinksAnswer(LinksOf(request));
    }
}
