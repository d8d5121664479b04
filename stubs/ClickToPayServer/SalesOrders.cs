// Stand-in for the ClickToPay server: sales orders. An order is kept as the structure sent (merged
// on update, transactions by gatewayId); its outstanding balance is its amount less its paying
// transactions and the portal payments applied to it, plus refunds and any set correction.
using Newtonsoft.Json.Linq;

namespace ClickToPayServer
{
    public partial class Api
    {
        private class Order
        {
            public string Guid = System.Guid.NewGuid().ToString(), Code = NewCode();
            public JObject Data = new JObject { ["order"] = new JObject() };
            public decimal Refunded, Correction;
            public string? LastPayment;
        }

        private readonly List<Order> _orders = new List<Order>();

        private static string? OrderNumber(Order o) => S(o.Data["order"], "platformDocumentId");

        private static string? OrderCompany(Order o) => S(o.Data["platform"], "companyId");

        private Order OrderOf(JObject request)
        {
            string? guid = S(request, "soGuid") ?? S(request, "salesOrderId") ?? S(request, "guid");
            return _orders.FirstOrDefault(o => guid != null ? Same(o.Guid, guid)
                       : Same(OrderNumber(o), S(request, "platformDocumentId")) && Fits(S(request, "companyId"), OrderCompany(o)))
                   ?? throw Missing();
        }

        /// <summary>Auth and Validate transactions hold or check money; the others pay.</summary>
        private static bool Pays(JObject transaction) =>
            !new[] { "auth", "2", "validate", "3" }.Contains(S(transaction, "type")?.ToLowerInvariant());

        private decimal Paid(Order o) =>
            Items(o.Data["transactions"]).Where(Pays).Sum(t => D(t, "amount")) + PortalPaid(OrderCompany(o), OrderNumber(o) ?? "", "SalesOrder");

        private decimal Outstanding(Order o) => D(o.Data["order"], "amount") - Paid(o) + o.Refunded + o.Correction;

        private JObject CreateOrder(JObject request)
        {
            var guid = S(request, "guid");
            var order = guid == null ? null : _orders.FirstOrDefault(o => Same(o.Guid, guid));
            if (order == null)
                _orders.Add(order = new Order());
            return SaveOrder(order, request, create: true);
        }

        private JObject UpdateOrder(JObject request) => SaveOrder(OrderOf(request), request, create: false);

        /// <summary>
        /// Merges what is sent. Empty lists and objects leave what is kept (the client sends them by
        /// default); the platform is the one the order was created with.
        /// </summary>
        private JObject SaveOrder(Order order, JObject request, bool create)
        {
            decimal? balance = null;
            foreach (var property in Data(request).Properties())
            {
                var value = property.Value;
                switch (property.Name)
                {
                    case "guid": case "soGuid": case "status": case "lastUpdated": case "payments":
                    case "platform" when !create:
                        break;
                    case "transactions":
                        foreach (var sent in Items(value))
                        {
                            var kept = Items(order.Data["transactions"]).FirstOrDefault(t =>
                                !string.IsNullOrEmpty(S(sent, "gatewayId")) && S(t, "gatewayId") == S(sent, "gatewayId"));
                            if (kept != null)
                                kept.Merge(sent);
                            else
                            {
                                if (order.Data["transactions"] is not JArray list)
                                    order.Data["transactions"] = list = new JArray();
                                var added = (JObject)sent.DeepClone();
                                added["id"] = NextId();
                                list.Add(added);
                            }

                            order.LastPayment = S(sent, "authDate") ?? Now();
                        }

                        break;
                    case "order":
                        var keptOrder = (JObject)order.Data["order"]!;
                        keptOrder.Merge(value, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                        keptOrder.Remove("outstandingBalance");
                        balance = value["outstandingBalance"] is JValue { Type: not JTokenType.Null } ? D(value, "outstandingBalance") : null;
                        break;
                    default:
                        if (value is JObject sentObject && order.Data[property.Name] is JObject keptObject)
                            keptObject.Merge(sentObject);
                        else if (!(value is JContainer { Count: 0 }) || order.Data[property.Name] == null)
                            order.Data[property.Name] = value;
                        break;
                }
            }

            if (create && order.Data["order"]!["amount"] == null)
                order.Data["order"]!["amount"] = Items(order.Data["lineItems"]).Sum(l => D(l, "amount"));
            if (balance != null)
                order.Correction += balance.Value - Outstanding(order);
            order.Data["lastUpdated"] = Now();
            return new JObject
            {
                ["soGuid"] = order.Guid,
                ["customerGuid"] = S(order.Data["customer"], "guid"),
                ["lastUpdated"] = order.Data["lastUpdated"],
            };
        }

        /// <summary>The order's link code; a company or customer sent must be the order's own.</summary>
        private JObject GetOrderCode(JObject request)
        {
            var order = OrderOf(request);
            if (!Fits(S(request, "companyId"), OrderCompany(order)) || !Fits(S(request, "customerId"), S(order.Data["customer"], "erpId")))
                throw Missing();
            return new JObject { ["clickToPayLinkCode"] = order.Code };
        }

        private JObject QueryOrder(JObject request)
        {
            var order = OrderOf(request);
            var view = (JObject)order.Data.DeepClone();
            decimal outstanding = Outstanding(order);
            view["guid"] = order.Guid;
            view["status"] = outstanding <= 0 ? "Paid" : "Active";
            view["order"]!["outstandingBalance"] = outstanding;
            view["order"]!["lineItemCount"] = Items(view["lineItems"]).Count();
            view["payments"] = new JArray(PaymentsOf(OrderCompany(order), OrderNumber(order) ?? "", "SalesOrder").Select(p => PaymentView(p, "documents")));
            return new JObject { ["salesOrders"] = new JArray(view) };
        }

        /// <summary>Voids the order's authorizations: its Auth transactions and Auth portal payments.</summary>
        private JObject VoidOrder(JObject request)
        {
            var order = OrderOf(request);
            var auths = Items(order.Data["transactions"]).Where(t => !Pays(t)).ToList();
            var portalAuths = PaymentsOf(OrderCompany(order), OrderNumber(order) ?? "", "SalesOrder")
                .Where(p => Same(S(p, "transactionType"), "Auth")).ToList();
            if (auths.Count + portalAuths.Count == 0)
                throw new Fault(InvalidOperation, "The sales order has no authorization to void");
            auths.ForEach(t => t.Remove());
            portalAuths.ForEach(p => _reversed.Add(p));
            return new JObject();
        }

        private JObject RefundOrder(JObject request)
        {
            var order = OrderOf(request);
            decimal amount = D(request, "amount");
            if (amount <= 0 || amount > Paid(order) - order.Refunded)
                throw new Fault(Invalid, "The refund amount must be above zero and at most the amount paid");
            order.Refunded += amount;
            return new JObject();
        }

        private JObject ListOrders(JObject request) =>
            Block(_orders.Where(o => Fits(S(request, "companyId"), OrderCompany(o))
                                     && Fits(S(request, "customerId"), S(o.Data["customer"], "erpId")))
                .Select(o => new JObject
                {
                    ["amount"] = D(o.Data["order"], "amount"),
                    ["companyId"] = OrderCompany(o),
                    ["customerId"] = S(o.Data["customer"], "erpId"),
                    ["guid"] = o.Guid,
                    ["lastPaymentDate"] = o.LastPayment,
                    ["lastUpdated"] = o.Data["lastUpdated"],
                    ["lineItems"] = Items(o.Data["lineItems"]).Count(),
                    ["number"] = OrderNumber(o),
                    ["outstandingBalance"] = Outstanding(o),
                }), request, "documents", 100);
    }
}
