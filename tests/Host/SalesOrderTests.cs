/*
 * Tests the ClickToPay extension on the sales order screen by opening orders on SOOrderEntry,
 * pressing actions through Host.Press and then comparing three things: the order's extension
 * fields, database rows read with Host.Row, and the server's copy of the order from so/query. Data
 * callbacks run before any graph loads: WithPayment gives SO-0001 a 50 check application, and
 * WithoutPortalAuth empties the server's payment seed. The scenarios cover sync create and update,
 * link navigation, voiding an authorization, delete and cancel rules, and the fields that flag an
 * order for sync.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using PX.Data;
using PX.Objects.SO;
using Xunit;

namespace Tests.Host
{
    /// <summary>J5 sales orders: CTPSalesOrderMaint on SOOrderEntry, as the host runs the screen.</summary>
    [Collection("Host")]
    public class SalesOrderTests
    {
        private static SOOrderEntry Open(string orderNbr)
        {
            var graph = PXGraph.CreateInstance<SOOrderEntry>();
            // Searches by order number with type SO; setting Current makes the extension and the
            // actions work on that order.
            graph.Document.Current = graph.Document.Search<SOOrder.orderNbr>(orderNbr, "SO");
            return graph;
        }

        /// <summary>
        /// Reads the extension of whatever order is current, so after a save or a new insert it
        /// follows the current row.
        /// </summary>
        private static CTPSOOrderExt Ext(SOOrderEntry graph) => graph.Document.Current.GetExtension<CTPSOOrderExt>();

        /// <summary>
        /// ?[0] gives null instead of throwing when the response has no salesOrders field.
        /// </summary>
        private static JObject Order(Host host, string guid) => (JObject)host.Post("so/query", new JObject { ["soGuid"] = guid })["salesOrders"]?[0];

        /// <summary>A check payment of 50 applied to SO-0001 (unpaid balance 100).</summary>
        private static void WithPayment(JObject db)
        {
            // Replaces the whole SOAdjust table, so this is the only application SO-0001 has.
            db["SOAdjust"] = new JArray(new JObject
            {
                ["AdjdOrderType"] = "SO", ["AdjdOrderNbr"] = "SO-0001", ["AdjgDocType"] = "PMT", ["AdjgRefNbr"] = "PM-0100",
                ["CuryAdjdAmt"] = 50.0, ["AdjAmt"] = 50.0, ["AdjdDocDate"] = "2024-05-05", ["Voided"] = false,
            });
            var order = db["SOOrder"].First(o => (string)o["OrderNbr"] == "SO-0001");
            // Both balances are set to 100, so the order total is 150 with 50 already paid.
            order["CuryUnpaidBalance"] = order["UnpaidBalance"] = 100.0;
        }

        private static void WithoutPortalAuth(JObject seed) => seed["payments"] = new JArray();

        [Fact]
        public void J5_sync_creates_the_order_with_its_payments_then_updates_and_reverses_the_excess()
        {
            using var host = new Host(WithPayment);
            var graph = Open("SO-0001");

            Host.Press(graph, "CTPSyncClickToPaySalesOrder");

            var ext = Ext(graph);
            Assert.False(string.IsNullOrEmpty(ext.UsrCTPSOGuid));
            Assert.False(ext.UsrCTPSyncNeeded);
            // The link is the server URL plus the code issued for this order.
            Assert.Equal(host.Server.Url + "/SalesOrders/ClickToPay?code=" + ext.UsrCTPSoCode, ext.UsrCTPSOLink);
            Assert.False(string.IsNullOrEmpty(ext.UsrCTPSoCode));
            // The stored code must equal the one the server reports for this order's guid and
            // customer.
            Assert.Equal((string)host.Post("so/getCode", new JObject { ["companyId"] = "2", ["customerId"] = "1001", ["salesOrderId"] = ext.UsrCTPSOGuid })["clickToPayLinkCode"], ext.UsrCTPSoCode);
            // Syncing the order also gives the customer a server guid.
            Assert.False(string.IsNullOrEmpty((string)Host.Row("Customer", "BAccountID", "1001")["UsrCTPCustomerGuid"]));
            Assert.True((bool)Host.Row("SOAdjust", "AdjgRefNbr", "PM-0100")["UsrCTPSyncedWithClickToPay"]);
            Assert.Equal(ext.UsrCTPSOGuid, (string)Host.Row("SOOrder", "OrderNbr", "SO-0001")["UsrCTPSOGuid"]);
            var sent = Order(host, ext.UsrCTPSOGuid);
            Assert.Equal(100m, (decimal)sent["order"]["outstandingBalance"]);
            // The 50 check application is sent as a transaction, which leaves 100 outstanding.
            Assert.Equal(50m, (decimal)sent["transactions"].Single(t => (string)t["gatewayId"] == "PM-0100")["amount"]);

            // The payment is voided in Acumatica: ClickToPay's balance (100) is now below the unpaid 150.
            var adjust = graph.Adjustments.Select().RowCast<SOAdjust>().Single();
            // Voiding the application in the cache is enough to flag the order for sync.
            adjust.Voided = true;
            graph.Adjustments.Update(adjust);
            Assert.True(Ext(graph).UsrCTPSyncNeeded);
            string guid = ext.UsrCTPSOGuid;
            Host.Press(graph, "CTPSyncClickToPaySalesOrder");

            // The same guid shows that the second sync updated the order instead of creating a new
            // one.
            Assert.Equal(guid, Ext(graph).UsrCTPSOGuid);
            var updated = Order(host, guid);
            Assert.Equal(150m, (decimal)updated["order"]["outstandingBalance"]);
            // The voided transaction is reversed to 0, so the outstanding balance returns to the
            // full 150.
            Assert.Equal(0m, (decimal)updated["transactions"].Single()["amount"]);
        }

        [Fact]
        public void J5_sync_fails_for_a_customer_not_syncing_orders_and_waits_for_a_new_order_to_be_saved()
        {
            using var host = new Host();
            var graph = Open("SO-0002");

            // SO-0002's customer is not opted in, so the sync throws.
            var e = Assert.Throws<PXException>(() => Host.Press(graph, "CTPSyncClickToPaySalesOrder"));
            Assert.Equal("Sales Order could not be uploaded because the customer is not opted into ClickToPay", e.Message);

            graph = PXGraph.CreateInstance<SOOrderEntry>();
            // The new order is inserted but not saved.
            graph.Document.Current = graph.Document.Insert(new SOOrder { OrderType = "SO", CustomerID = 1001 });
            Host.Press(graph, "CTPSyncClickToPaySalesOrder");
            // Before the save, the sync does nothing: no order guid is set and no customer guid is
            // created.
            Assert.True(string.IsNullOrEmpty(Ext(graph).UsrCTPSOGuid));
            Assert.Null(Host.Row("Customer", "BAccountID", "1001")["UsrCTPCustomerGuid"]);

            // Once the order is saved, the sync uploads it with billing details taken from
            // customer 1001.
            graph.Actions.PressSave();
            Host.Press(graph, "CTPSyncClickToPaySalesOrder");
            Assert.Equal("Ada", (string)Order(host, Ext(graph).UsrCTPSOGuid)["billing"]["firstName"]);
        }

        [Fact]
        public void J5_sync_sends_only_the_order_own_lines_and_works_with_manual_numbering()
        {
            using var host = new Host(db =>
            {
                // Manual numbering allows a quote of type QT to reuse the number SO-0001.
                db["Numbering"].First(n => (string)n["NumberingID"] == "SOORDER")["UserNumbering"] = true;
                var quote = (JObject)db["SOOrder"].First(o => (string)o["OrderNbr"] == "SO-0001").DeepClone();
                quote["OrderType"] = "QT";
                ((JArray)db["SOOrder"]).Add(quote);
                ((JArray)db["SOLine"]).Add(new JObject
                {
                    ["OrderType"] = "QT", ["OrderNbr"] = "SO-0001", ["LineNbr"] = 1, ["InventoryID"] = 2, ["TranDesc"] = "Gadget",
                    ["Qty"] = 1.0, ["CuryUnitPrice"] = 20.0, ["CuryExtPrice"] = 20.0, ["CuryLineAmt"] = 20.0,
                });
            });
            var graph = Open("SO-0001");

            Host.Press(graph, "CTPSyncClickToPaySalesOrder");

            var sent = Order(host, Ext(graph).UsrCTPSOGuid);
            // Only the SO order's Widget line is sent; the QT line Gadget with the same number is
            // excluded.
            Assert.Equal(new[] { "Widget" }, sent["lineItems"].Select(l => (string)l["description"]).ToArray());
        }

        [Fact]
        public void J5_link_redirects_to_the_order_link_and_refuses_a_malformed_one()
        {
            using var host = new Host();
            var graph = Open("SO-0001");
            Host.Press(graph, "CTPSyncClickToPaySalesOrder");

            // Navigation is signalled by a redirect exception that carries the stored link.
            var redirect = Assert.Throws<PXRedirectToUrlException>(() => Host.Press(graph, "CTPNavigateToClickToPayLink"));
            Assert.Equal(Ext(graph).UsrCTPSOLink, redirect.Url);
            Assert.StartsWith(host.Server.Url + "/SalesOrders/ClickToPay?code=", redirect.Url);

            // The link is changed only in memory, so the next press sees the malformed value.
            Ext(graph).UsrCTPSOLink = "not a link";
            var e = Assert.Throws<PXException>(() => Host.Press(graph, "CTPNavigateToClickToPayLink"));
            Assert.Equal("Uri is not well-formed", e.Message);
        }

        [Fact]
        public void J5_void_authorization_voids_at_clickToPay_once_then_fails()
        {
            using var host = new Host();
            var graph = Open("SO-0001");
            Host.Press(graph, "CTPSyncClickToPaySalesOrder");
            // The server seed gives this order one payment before the void.
            Assert.Single(Order(host, Ext(graph).UsrCTPSOGuid)["payments"]);

            Host.Press(graph, "CTPVoidAuthorization");

            var row = Host.Row("SOOrder", "OrderNbr", "SO-0001");
            // The void writes "Void" to the link, the transaction id and the payment id, and
            // zeroes the authorized amount.
            Assert.Equal(new[] { "Void", "Void", "Void" },
                new[] { (string)row["UsrCTPSOLink"], (string)row["UsrCTPAuthTransactionID"], (string)row["UsrAuthCtpPaymentId"] });
            Assert.Equal(0m, (decimal)row["UsrCTPAuthAmount"]);
            Assert.Empty(Order(host, Ext(graph).UsrCTPSOGuid)["payments"]);

            // With the authorization already gone at the server, a second void throws.
            var e = Assert.Throws<PXException>(() => Host.Press(graph, "CTPVoidAuthorization"));
            Assert.StartsWith("Void Failed: ", e.Message);
        }

        [Fact]
        public void J5_delete_is_refused_while_authorized_or_with_undownloaded_payments()
        {
            using var host = new Host();
            var graph = Open("SO-0001");
            Host.Press(graph, "CTPSyncClickToPaySalesOrder");
            // An authorization id set only in memory makes the order count as authorized.
            Ext(graph).UsrCTPAuthTransactionID = "GX-5002";

            // The refused delete does not throw; both reasons are written to the trace, the second
            // because the server still holds an undownloaded payment.
            Host.Press(graph, "Delete");

            Assert.Contains(PXTrace.Lines, l => l.Contains("Sales Orders With Active Authorizations Cannot Be Deleted"));
            Assert.Contains(PXTrace.Lines, l => l.Contains("Sales Orders With Undownloaded Authorizations Cannot Be Deleted"));
            Assert.NotNull(Host.Row("SOOrder", "OrderNbr", "SO-0001"));
            // The order remains in the database and at the server, still for 150.
            Assert.Equal(150m, (decimal)Order(host, Ext(graph).UsrCTPSOGuid)["order"]["amount"]);
        }

        [Fact]
        public void J5_delete_refused_while_authorized_leaves_the_order_at_clickToPay()
        {
            // With no server payments, only the active-authorization rule applies to this delete.
            using var host = new Host(seed: WithoutPortalAuth);
            var graph = Open("SO-0001");
            Host.Press(graph, "CTPSyncClickToPaySalesOrder");
            Ext(graph).UsrCTPAuthTransactionID = "GX-5002";

            Host.Press(graph, "Delete");

            Assert.NotNull(Host.Row("SOOrder", "OrderNbr", "SO-0001"));
            Assert.Equal(150m, (decimal)Order(host, Ext(graph).UsrCTPSOGuid)["order"]["outstandingBalance"]);
        }

        [Fact]
        public void J5_delete_goes_ahead_for_an_order_clickToPay_does_not_know()
        {
            // A random guid the server has never seen does not block the delete.
            using var host = new Host(db => db["SOOrder"].First(o => (string)o["OrderNbr"] == "SO-0002")["UsrCTPSOGuid"] = Guid.NewGuid().ToString());
            var graph = Open("SO-0002");

            Host.Press(graph, "Delete");

            Assert.Null(Host.Row("SOOrder", "OrderNbr", "SO-0002"));
        }

        [Fact]
        public void J5_cancel_and_delete_zero_the_order_at_clickToPay()
        {
            using var host = new Host(seed: WithoutPortalAuth);
            var graph = Open("SO-0001");
            Host.Press(graph, "CTPSyncClickToPaySalesOrder");
            string guid = Ext(graph).UsrCTPSOGuid;

            // Setting Cancelled zeroes the order's amount and balance at the server at once,
            // without a save or an action.
            graph.Document.Cache.SetValueExt<SOOrder.cancelled>(graph.Document.Current, true);
            Assert.Equal(new[] { 0m, 0m }, new[] { (decimal)Order(host, guid)["order"]["amount"], (decimal)Order(host, guid)["order"]["outstandingBalance"] });

            // A new sync restores the balance of 150, and the delete then zeroes the order at the
            // server again.
            Host.Press(graph, "CTPSyncClickToPaySalesOrder");
            Assert.Equal(150m, (decimal)Order(host, guid)["order"]["outstandingBalance"]);
            Host.Press(graph, "Delete");

            Assert.Null(Host.Row("SOOrder", "OrderNbr", "SO-0001"));
            Assert.Equal(new[] { 0m, 0m }, new[] { (decimal)Order(host, guid)["order"]["amount"], (decimal)Order(host, guid)["order"]["outstandingBalance"] });
        }

        [Fact]
        public void J5_currency_and_balance_changes_flag_the_order_and_print_or_email_sync_it()
        {
            using var host = new Host();
            var graph = Open("SO-0001");
            var cache = graph.Document.Cache;

            // Changing the currency flags both the currency change and the sync.
            cache.SetValueExt<SOOrder.curyID>(graph.Document.Current, "EUR");
            Assert.Equal(new bool?[] { true, true }, new[] { Ext(graph).UsrCTPIsCurrencyChanged, Ext(graph).UsrCTPSyncNeeded });
            // Recalculating discounts clears the currency flag.
            Host.Press(graph, "RecalculateDiscountsAction");
            Assert.False(Ext(graph).UsrCTPIsCurrencyChanged);

            // Printing syncs the order, which clears the sync flag and sends EUR.
            Host.Press(graph, "PrintSalesOrder");
            Assert.False(Ext(graph).UsrCTPSyncNeeded);
            Assert.Equal("EUR", (string)Order(host, Ext(graph).UsrCTPSOGuid)["order"]["currency"]);

            // A change to the unpaid balance flags the order for sync again.
            cache.SetValueExt<SOOrder.curyUnpaidBalance>(graph.Document.Current, 120m);
            Assert.True(Ext(graph).UsrCTPSyncNeeded);
            // Clearing the link shows that emailing both syncs the order and sets a new link; the
            // email is recorded in the trace.
            Ext(graph).UsrCTPSOLink = null;
            Host.Press(graph, "EmailSalesOrder");
            Assert.False(Ext(graph).UsrCTPSyncNeeded);
            Assert.False(string.IsNullOrEmpty(Ext(graph).UsrCTPSOLink));
            Assert.Contains(PXTrace.Lines, l => l.Contains("emailed for order SO SO-0001"));
        }
    }
}
