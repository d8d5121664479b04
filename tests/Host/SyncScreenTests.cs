/*
 * Exercises the invoice and sales order sync screens against the host and its ClickToPay server.
 * Invoice and Order seed documents on the server through its HTTP routes and read their balances
 * back. Data rewrites the seeded database so that only chosen rows start with the sync flag set.
 * Each test presses FindSyncIssues or ProcessAll, then checks three things: the trial balance rows
 * FindSyncIssues rebuilds, the per-row processing messages, and the UsrCTPSyncNeeded flags left on
 * the stored documents. Trial packs each trial row into one string so a single assertion covers
 * the whole row.
 */
using System.Collections.Generic;
using System.Linq;
using JalleLia;
using Newtonsoft.Json.Linq;
using PX.Data;
using PX.Objects.AR;
using PX.Objects.SO;
using Xunit;

namespace Tests.Host
{
    /// <summary>J9 the invoice sync screen (CTPInvoiceSync) and J10 the sales order sync screen (CTPSalesOrderSync).</summary>
    [Collection("Host")]
    public class SyncScreenTests
    {
        /// <summary>
        /// Every server invoice these helpers touch belongs to company 2 and customer 1001.
        /// </summary>
        private static void Invoice(Host host, string id, decimal amount) => host.Post("invoices/upsert",
            new JObject { ["companyId"] = "2", ["customerId"] = "1001", ["invoiceId"] = id, ["amount"] = amount });

        private static decimal InvoiceBalance(Host host, string id) => (decimal)host.Post("invoices/query",
            new JObject { ["companyId"] = "2", ["customerId"] = "1001", ["invoiceId"] = id })["outstandingAmount"];

        /// <summary>
        /// so/create answers with the server's guid for the new order. Callers store that guid on
        /// the order or use it to query the order.
        /// </summary>
        private static string Order(Host host, string nbr, decimal amount) => (string)host.Post("so/create", new JObject
        {
            ["platform"] = new JObject { ["companyId"] = "2" }, ["customer"] = new JObject { ["erpId"] = "1001" },
            ["order"] = new JObject { ["platformDocumentId"] = nbr, ["amount"] = amount },
        })["soGuid"];

        private static decimal OrderBalance(Host host, string guid) =>
            (decimal)host.Post("so/query", new JObject { ["soGuid"] = guid })["salesOrders"][0]["order"]["outstandingBalance"];

        /// <summary>
        /// Reading the flag as bool? turns a missing value into null, which both Assert.True and
        /// Assert.False reject.
        /// </summary>
        private static bool? Flag(string dac, string key, string value) => (bool?)Host.Row(dac, key, value)["UsrCTPSyncNeeded"];

        /// <summary>
        /// The string holds the balance, then RemoveInvoices, RemoveSO and SyncNeeded. The balance
        /// prints with at most two decimals, so 40.00 shows as "40" and 40.50 as "40.5".
        /// ToDictionary throws if two trial rows share a number.
        /// </summary>
        private static Dictionary<string, string> Trial() => Host.Rows("CTPTrialBalanceDocument")
            .ToDictionary(r => (string)r["Number"], r => $"{(decimal)r["OutstandingBalance"]:0.##} {r["RemoveInvoices"]} {r["RemoveSO"]} {r["SyncNeeded"]}");

        /// <summary>Each listed row's processing message, by the row's number.</summary>
        private static Dictionary<string, string> Messages<T>(System.Func<T, string> number) =>
            PXProcessing.Messages.ToDictionary(m => number((T)m.Row), m => m.Level + " " + m.Message);

        /// <summary>The rows' sync flags as given (all others cleared) and extra rows.</summary>
        private static System.Action<JObject> Data(string dac, string key, Dictionary<string, bool> flags, params JObject[] add) => db =>
        {
            foreach (var row in add) ((JArray)db[dac]).Add(row);
            // Rows are added before flags are set, so the extra rows get flags too. A key missing
            // from the map, or mapped to false, is cleared.
            foreach (var row in db[dac]) row["UsrCTPSyncNeeded"] = flags.TryGetValue((string)row[key], out var f) && f;
        };

        /// <summary>A released invoice of the opted-in customer in euros: 20 EUR open, 22 in the base currency.</summary>
        private static JObject EuroInvoice(string refNbr) => new JObject
        {
            ["DocType"] = "INV", ["RefNbr"] = refNbr, ["OrigModule"] = "AR", ["CustomerID"] = 1001, ["DocDate"] = "2024-05-06", ["Status"] = "N",
            ["Released"] = true, ["OpenDoc"] = true, ["CuryID"] = "EUR", ["CuryOrigDocAmt"] = 20.0, ["CuryDocBal"] = 20.0, ["DocBal"] = 22.0,
        };

        /// <summary>
        /// Hold is true only for the hold status. Amounts are 10 in both document and base
        /// currency, and callers change them for a foreign-currency order.
        /// </summary>
        private static JObject NewOrder(string nbr, string status) => new JObject
        {
            ["OrderType"] = "SO", ["OrderNbr"] = nbr, ["CustomerID"] = 1001, ["OrderDate"] = "2024-05-05", ["Status"] = status,
            ["Hold"] = status == SOOrderStatus.Hold, ["CuryID"] = "USD", ["CuryOrderTotal"] = 10.0, ["CuryUnpaidBalance"] = 10.0, ["DocBal"] = 10.0,
        };

        [Fact]
        public void J9_find_sync_issues_reads_all_blocks_zeroes_invoices_not_in_acumatica_and_flags()
        {
            using var host = new Host(db =>
            {
                Data("ARInvoice", "RefNbr", new Dictionary<string, bool>(), EuroInvoice("AR-0905"))(db);
                db["CTPTrialBalanceDocument"] = new JArray(new JObject { ["Guid"] = "tb-old", ["Number"] = "AR-0000", ["DocumentType"] = "I" });
            });
            // 100 on the server less a seeded portal payment of 60 leaves 40 open there.
            Invoice(host, "AR-0001", 100m); // 40 at ClickToPay: the seeded portal payment of 60
            // These hundred invoices exist only on the server, and AR-0099 comes after them.
            // Finding AR-0099 therefore shows the read goes beyond the first block.
            for (int i = 0; i < 100; i++) Invoice(host, $"GONE-{i:000}", 1m);
            Invoice(host, "AR-0099", 25m); // second block; Acumatica has no such invoice
            var graph = PXGraph.CreateInstance<CTPInvoiceSync>();
            // With automatic removal on, server invoices that Acumatica lacks are zeroed there and
            // marked RemoveInvoices in their trial rows.
            graph.Filter.Current.UsrAutoRemoveInv = true;

            Host.Press(graph, "FindSyncIssues");

            // AR-0001's trial row holds the server's 40 and no flags. The invoice record itself
            // still gets flagged, because Acumatica shows 100.
            var trial = Trial();
            Assert.Equal("40 False False False", trial["AR-0001"]);
            Assert.Equal("0 True False False", trial["AR-0099"]);
            Assert.Equal("50 False False True", trial["AR-0002"]); // open, opted-in customer, not at ClickToPay
            Assert.Equal("20 False False True", trial["AR-0905"]); // its balance in its own currency
            Assert.False(trial.ContainsKey("AR-0003")); // opted-out customer
            Assert.False(trial.ContainsKey("AR-0000")); // refilled
            Assert.Equal(0m, InvoiceBalance(host, "AR-0099"));
            Assert.Equal(0m, InvoiceBalance(host, "GONE-042"));
            Assert.True(Flag("ARInvoice", "RefNbr", "AR-0001")); // 40 at ClickToPay, 100 here
            Assert.True(Flag("ARInvoice", "RefNbr", "AR-0002"));
            Assert.False(Flag("ARInvoice", "RefNbr", "AR-0003"));
        }

        [Fact]
        public void J9_find_sync_issues_reads_amounts_and_dates_alike_under_a_comma_decimal_culture()
        {
            using var host = new Host(Data("ARInvoice", "RefNbr", new Dictionary<string, bool>()));
            Invoice(host, "AR-0001", 100.5m); // 40.5 at ClickToPay
            var updated = (System.DateTime)host.Post("invoices/query", new JObject { ["companyId"] = "2", ["customerId"] = "1001", ["invoiceId"] = "AR-0001" })["lastUpdated"];
            var graph = PXGraph.CreateInstance<CTPInvoiceSync>();
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // The German culture writes decimals with a comma, so culture-dependent parsing would
            // misread the server's amounts. The old culture is restored even if the press throws.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { Host.Press(graph, "FindSyncIssues"); }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }

            var row = Host.Row("CTPTrialBalanceDocument", "Number", "AR-0001");
            // 100.5 less the seeded 60 gives 40.5. The "s" format compares dates to the second and
            // drops any fraction.
            Assert.Equal(100.5m, (decimal)row["Amount"]);
            Assert.Equal(40.5m, (decimal)row["OutstandingBalance"]);
            Assert.Equal(updated.ToString("s"), ((System.DateTime)row["LastUpdated"]).ToString("s"));
        }

        [Fact]
        public void J9_process_sync_synchronizes_flagged_invoices_and_unflags_unsupported_types()
        {
            var memo = new JObject
            {
                ["DocType"] = "CRM", ["RefNbr"] = "CM-0901", ["OrigModule"] = "AR", ["CustomerID"] = 1001, ["DocDate"] = "2024-05-06",
                ["Status"] = "N", ["Released"] = true, ["OpenDoc"] = true, ["CuryID"] = "USD", ["CuryOrigDocAmt"] = 10.0, ["CuryDocBal"] = 10.0,
            };
            using var host = new Host(Data("ARInvoice", "RefNbr", new Dictionary<string, bool> { ["AR-0002"] = true, ["CM-0901"] = true }, memo));
            var graph = PXGraph.CreateInstance<CTPInvoiceSync>();

            // ProcessAll with the default action synchronizes each flagged invoice. The credit
            // memo isn't synchronized, but it still loses its flag.
            Host.Press(graph, "ProcessAll");

            var messages = Messages<ARInvoice>(i => i.RefNbr);
            Assert.Equal(2, messages.Count); // only the flagged ones are listed
            Assert.Equal("RowInfo Invoice AR-0002 synchronized", messages["AR-0002"]);
            Assert.Equal("RowWarning Invoice CM-0901 is an unsupported doc type", messages["CM-0901"]);
            Assert.False(Flag("ARInvoice", "RefNbr", "AR-0002"));
            Assert.False(Flag("ARInvoice", "RefNbr", "CM-0901"));
            // After the sync the server holds AR-0002's 50.
            Assert.Equal(50m, InvoiceBalance(host, "AR-0002"));
        }

        [Fact]
        public void J9_process_find_decides_each_invoice_flag_from_opt_in_and_clicktopay_amount()
        {
            using var host = new Host(Data("ARInvoice", "RefNbr", new Dictionary<string, bool> { ["AR-0002"] = true, ["AR-0003"] = true }, EuroInvoice("AR-0905")));
            Invoice(host, "AR-0001", 100m); // 40 at ClickToPay
            Invoice(host, "AR-0905", 20m); // its 20 EUR
            var graph = PXGraph.CreateInstance<CTPInvoiceSync>();
            // FindSync recomputes each invoice's flag and reports a change only when it differs.
            // AR-0001 goes from clear to set (40 there, 100 here), and AR-0002 stays set. AR-0003
            // goes from set to clear for its opted-out customer. AR-0905 stays clear because its
            // 20 EUR matches, not its 22 in base currency.
            graph.Filter.Current.SyncAction = CTPSyncAction.FindSync;

            Host.Press(graph, "ProcessAll");

            var messages = Messages<ARInvoice>(i => i.RefNbr);
            Assert.Equal("RowInfo Sync status changed", messages["AR-0001"]);
            Assert.Equal("RowInfo No Change in Sync status", messages["AR-0002"]); // 50 here, none at ClickToPay
            Assert.Equal("RowInfo Sync status changed", messages["AR-0003"]); // opted-out customer
            Assert.Equal("RowInfo No Change in Sync status", messages["AR-0905"]); // 20 EUR at ClickToPay and here
            Assert.True(Flag("ARInvoice", "RefNbr", "AR-0001"));
            Assert.True(Flag("ARInvoice", "RefNbr", "AR-0002"));
            Assert.False(Flag("ARInvoice", "RefNbr", "AR-0003"));
            Assert.False(Flag("ARInvoice", "RefNbr", "AR-0905"));
        }

        [Fact]
        public void J10_find_sync_issues_flags_orders_and_zeroes_orders_not_in_acumatica()
        {
            using var host = new Host(Data("SOOrder", "OrderNbr", new Dictionary<string, bool>(), NewOrder("SO-0903", SOOrderStatus.Open)));
            Order(host, "SO-0001", 100m); // the unpaid balance here is 150
            string unknown = Order(host, "SO-0099", 70m);
            var graph = PXGraph.CreateInstance<CTPSalesOrderSync>();
            // RemoveSO zeroes server orders that Acumatica lacks, here SO-0099's 70, and marks
            // them in the trial rows.
            graph.Filter.Current.RemoveSO = true;

            Host.Press(graph, "FindSyncIssues");

            var trial = Trial();
            // SO-0001's trial row shows the server's 100, while its flag is set because 150 is
            // unpaid here.
            Assert.Equal("100 False False False", trial["SO-0001"]);
            Assert.Equal("0 False True False", trial["SO-0099"]);
            Assert.Equal("10 False False True", trial["SO-0903"]); // open, customer syncs orders, not at ClickToPay
            Assert.False(trial.ContainsKey("SO-0002")); // customer does not sync orders
            Assert.Equal(0m, OrderBalance(host, unknown));
            Assert.True(Flag("SOOrder", "OrderNbr", "SO-0001"));
            Assert.True(Flag("SOOrder", "OrderNbr", "SO-0903"));
            Assert.False(Flag("SOOrder", "OrderNbr", "SO-0002"));
        }

        [Fact]
        public void J10_process_sync_presses_each_flagged_orders_sync()
        {
            using var host = new Host(Data("SOOrder", "OrderNbr", new Dictionary<string, bool> { ["SO-0001"] = true }));
            var graph = PXGraph.CreateInstance<CTPSalesOrderSync>();

            Host.Press(graph, "ProcessAll");

            Assert.Equal("RowInfo SalesOrder SO-0001 synchronized", Messages<SOOrder>(o => o.OrderNbr).Single(m => m.Key == "SO-0001").Value);
            var order = Host.Row("SOOrder", "OrderNbr", "SO-0001");
            Assert.False((bool)order["UsrCTPSyncNeeded"]);
            // The sync sends the 150 unpaid here and stores the server guid on the order, which
            // the balance query then uses.
            Assert.Equal(150m, OrderBalance(host, (string)order["UsrCTPSOGuid"]));
        }

        [Fact]
        public void J10_process_find_lists_open_held_and_clicktopay_open_orders_and_stores_their_flags()
        {
            var euro = NewOrder("SO-0905", SOOrderStatus.Open);
            euro["CuryID"] = "EUR";
            euro["CuryDocBal"] = 10.0;
            euro["DocBal"] = 11.0; // in the base currency
            using var host = new Host(db =>
            {
                // SO-0001 is completed here but stays open on the server, and a trial row for it
                // already holds 100 before the press.
                Data("SOOrder", "OrderNbr", new Dictionary<string, bool>(), NewOrder("SO-0903", SOOrderStatus.Completed), NewOrder("SO-0904", SOOrderStatus.Hold), euro)(db);
                db["SOOrder"].First(o => (string)o["OrderNbr"] == "SO-0001")["Status"] = SOOrderStatus.Completed;
                db["CTPTrialBalanceDocument"] = new JArray(new JObject { ["Guid"] = "tb-1", ["Number"] = "SO-0001", ["DocumentType"] = "S", ["OutstandingBalance"] = 100.0 });
            });
            string guid = Order(host, "SO-0001", 100m); // completed here, still open at ClickToPay
            // Writing the server guids straight onto the orders ties SO-0001 and SO-0905 to their
            // server copies without running a sync.
            PXDatabase.Update<SOOrder>(new PXDataFieldAssign<CTPSOOrderExt.usrCTPSOGuid>(guid), new PXDataFieldRestrict<SOOrder.orderNbr>("SO-0001"));
            PXDatabase.Update<SOOrder>(new PXDataFieldAssign<CTPSOOrderExt.usrCTPSOGuid>(Order(host, "SO-0905", 10m)), new PXDataFieldRestrict<SOOrder.orderNbr>("SO-0905"));
            var graph = PXGraph.CreateInstance<CTPSalesOrderSync>();
            graph.Filter.Current.SyncAction = CTPSyncAction.FindSync;

            Host.Press(graph, "ProcessAll");

            // A completed order is listed only while the server still has it open. SO-0903 was
            // never sent, so it is left out, while SO-0001 is listed and flagged.
            var messages = Messages<SOOrder>(o => o.OrderNbr);
            Assert.False(messages.ContainsKey("SO-0903")); // completed and never sent
            Assert.Equal("RowInfo Sync status changed", messages["SO-0001"]); // 100 at ClickToPay, 150 here
            Assert.Equal("RowInfo No Change in Sync status", messages["SO-0002"]); // never sent; customer does not sync orders
            Assert.Equal("RowInfo No Change in Sync status", messages["SO-0904"]); // held
            Assert.Equal("RowInfo No Change in Sync status", messages["SO-0905"]); // 10 EUR at ClickToPay and here
            Assert.True(Flag("SOOrder", "OrderNbr", "SO-0001"));
            // SO-0905 matches on its 10 EUR rather than the 11 in base currency, so its flag stays
            // cleared.
            Assert.False(Flag("SOOrder", "OrderNbr", "SO-0905"));
        }
    }
}
