/*
 * Runs xUnit checks of the ClickToPay payment extensions against a Host whose optional data and
 * seed callbacks edit database rows and server payments before each test starts. Each test drives
 * an Acumatica graph and then reads both sides: the server through JSON posts for company 2, and
 * the database through Host.Rows. Press opens a payment on ARPaymentEntry, applies field values
 * through field events, presses one action and saves, so every check sees persisted rows. The Host
 * collection attribute keeps these tests from running in parallel with the other tests in that
 * collection.
 */
using System;
using System.Linq;
using JalleLia;
using JalleLia.DAC;
using Newtonsoft.Json.Linq;
using PX.Data;
using PX.Objects.AR;
using PX.Objects.CA;
using PX.Objects.SO;
using Xunit;

namespace Tests.Host
{
    /// <summary>J6 AR payments, J7 the payment processing screen, J8 the process authorizations screen.</summary>
    [Collection("Host")]
    public class PaymentTests
    {
        /// <summary>A raw post for company 2 to the ClickToPay stand-in at <paramref name="api"/> (the setup's CtpUrl).</summary>
        private static JObject Post(string api, string route, JObject body)
        {
            // The body is changed in place and any companyId already in it is overwritten, so
            // every raw post targets company 2.
            body["companyId"] = "2";
            return Host.Post(api, route, body);
        }

        /// <summary>
        /// Builds the API base from the running server's URL; the string overload is for data
        /// callbacks, where only the setup row's CtpUrl is at hand.
        /// </summary>
        private static JObject Post(Host host, string route, JObject body) => Post(host.Server.Url + "/api/", route, body);

        /// <summary>AR-0002 (50) is at ClickToPay, as an invoice sync leaves it.</summary>
        private static void InvoiceAtClickToPay(JObject db) =>
            Post((string)db["CTPSetup"][0]["CtpUrl"], "invoices/upsert", new JObject { ["customerId"] = "1001", ["invoiceId"] = "AR-0002", ["amount"] = 50 });

        /// <summary>
        /// Reads outstandingAmount from the server's invoice query; the J6 tests compare it against
        /// the 50 that InvoiceAtClickToPay uploads.
        /// </summary>
        private static decimal Outstanding(Host host, string invoice) =>
            (decimal)Post(host, "invoices/query", new JObject { ["invoiceId"] = invoice })["outstandingAmount"];

        /// <summary>
        /// One queryAll call for all the given ids; tests use the returned count to tell whether a
        /// payment still exists at the server.
        /// </summary>
        private static JArray Payments(Host host, params string[] ids) =>
            (JArray)Post(host, "payments/queryAll", new JObject { ["paymentIds"] = new JArray(ids) })["payments"];

        /// <summary>
        /// Single throws unless exactly one row matches, so every lookup also asserts that the row
        /// is unique.
        /// </summary>
        private static JObject Row(string dac, Func<JToken, bool> match) => (JObject)Host.Rows(dac).Single(match);

        private static JObject Payment(string docType, string refNbr) =>
            Row("ARPayment", p => (string)p["DocType"] == docType && (string)p["RefNbr"] == refNbr);

        /// <summary>Opens a payment on the payment screen, sets fields as typed, presses the action.</summary>
        private static void Press(string docType, string refNbr, string action, params (string Field, object Value)[] fields)
        {
            // A new graph for each press keeps cached rows from one action out of the next.
            var graph = PXGraph.CreateInstance<ARPaymentEntry>();
            // Search takes the key fields in declaration order, refNbr first and then docType;
            // setting Current makes the pressed action work on this document.
            var doc = graph.Document.Current = graph.Document.Search<ARPayment.refNbr>(refNbr, docType);
            // SetValueExt raises the field's events as the screen would, so clearing Hold runs the
            // same handlers a user's edit would.
            foreach (var (field, value) in fields) graph.Document.Cache.SetValueExt(doc, field, value);
            graph.Document.Update(doc);
            graph.Actions[action].Press();
            // Saving after the action persists whatever the action changed, so Host.Rows can read
            // it.
            graph.Actions.PressSave();
        }

        [Fact]
        public void J6_release_logs_external_payments_for_invoices_and_orders()
        {
            // The guid is captured inside the data callback, because the order row must carry it
            // before any graph loads that row.
            string guid = null;
            using var host = new Host(data: db =>
            {
                InvoiceAtClickToPay(db);
                guid = (string)Post((string)db["CTPSetup"][0]["CtpUrl"], "so/create", new JObject
                {
                    ["order"] = new JObject { ["platformDocumentId"] = "SO-0091", ["amount"] = 25 }, ["platform"] = new JObject { ["companyId"] = "2" },
                })["soGuid"];
                // Linking the order row to the server's guid lets release find the order at the
                // server.
                db["SOOrder"].Single(o => (string)o["OrderNbr"] == "SO-0091")["UsrCTPSOGuid"] = guid;
            });

            // Releasing PM-0091 is expected to apply 20 to AR-0002 and the full 25 to SO-0091, as
            // the asserts below show.
            Press("PMT", "PM-0091", "Release", ("Hold", false));

            // The server started AR-0002 at 50, so 30 outstanding means a credit of 20 was logged.
            Assert.Equal(30m, Outstanding(host, "AR-0002"));
            var credit = Post(host, "invoices/query", new JObject { ["invoiceId"] = "AR-0002" })["credits"].Single();
            Assert.Equal("PM-0091", (string)credit["referenceNumber"]);
            // The server's credit id is written back on the payment, which links the payment to
            // its server credit.
            Assert.Equal((string)credit["id"], (string)Payment("PMT", "PM-0091")["UsrCTPArPaymentId"]);
            var order = (JObject)Post(host, "so/query", new JObject { ["soGuid"] = guid })["salesOrders"][0];
            Assert.Equal(25m, (decimal)order["transactions"].Single(t => (string)t["gatewayId"] == "PM-0091")["amount"]);
            Assert.Equal(0m, (decimal)order["order"]["outstandingBalance"]);
            // The order application is also flagged as synced once its transaction has been
            // logged.
            Assert.True((bool)Row("SOAdjust", a => (string)a["AdjgRefNbr"] == "PM-0091")["UsrCTPSyncedWithClickToPay"]);
        }

        [Fact]
        public void J6_release_pays_the_order_of_the_adjusted_type_when_another_type_shares_its_number()
        {
            string guid = null;
            using var host = new Host(data: db =>
            {
                guid = (string)Post((string)db["CTPSetup"][0]["CtpUrl"], "so/create", new JObject
                {
                    ["order"] = new JObject { ["platformDocumentId"] = "SO-0091", ["amount"] = 25 }, ["platform"] = new JObject { ["companyId"] = "2" },
                })["soGuid"];
                var order = (JObject)db["SOOrder"].Single(o => (string)o["OrderNbr"] == "SO-0091");
                // The clone is made before the guid is set, so only the original row carries the
                // server link.
                var other = (JObject)order.DeepClone();
                other["OrderType"] = "IN";
                ((JArray)db["SOOrder"]).Insert(0, other);
                order["UsrCTPSOGuid"] = guid;
            });

            Press("PMT", "PM-0091", "Release", ("Hold", false));

            var order = (JObject)Post(host, "so/query", new JObject { ["soGuid"] = guid })["salesOrders"][0];
            // A zero balance shows the release resolved the order by both its type and its number.
            Assert.Equal(0m, (decimal)order["order"]["outstandingBalance"]);
        }

        [Fact]
        public void J6_when_clicktopay_cannot_be_reached_the_payment_flags_its_invoice_for_sync()
        {
            using var host = new Host();
            // The server is disposed right after start-up, so every post from the sync fails.
            host.Server.Dispose();

            // Syncing PM-0092 must fail softly: the invoice is flagged for a later sync and the
            // payment gets no server id.
            Press("PMT", "PM-0092", "SyncCTPPayments");

            Assert.True((bool)Row("ARInvoice", i => (string)i["RefNbr"] == "AR-0002")["UsrCTPSyncNeeded"]);
            Assert.Null((string)Payment("PMT", "PM-0092")["UsrCTPArPaymentId"]);
        }

        [Fact]
        public void J6_void_of_a_clicktopay_payment_reverses_it_by_its_numeric_reference()
        {
            // Three voids of PM-0094: 5004 is numeric and known, so the void succeeds; X-1 fails
            // to parse; 9999 parses but the server rejects it.
            foreach (var (extRefNbr, error) in new[]
            {
                ("5004", null), ("X-1", "Unable to parse the Reference number"), ("9999", "Reverse Payment for id 9999 failed. Status:30003 message:Item not found"),
            })
            {
                using var host = new Host();
                // Record.Exception returns the thrown exception, or null, so each case can check
                // both outcomes.
                var e = Record.Exception(() => Press("RPM", "PM-0094", "Release", ("Hold", false), ("ExtRefNbr", extRefNbr)));

                // An exception occurs exactly when the case expects an error.
                Assert.Equal(error == null, e == null);
                if (error != null) Assert.StartsWith(error, e.Message);
                // A successful void removes payment 5004 at the server (count 0); after either
                // failure it remains (count 1).
                Assert.Equal(error == null ? 0 : 1, Payments(host, "5004").Count);
            }
        }

        [Fact]
        public void J6_sync_and_card_authorize_and_capture_send_the_external_payment_once()
        {
            using var host = new Host(data: db =>
            {
                InvoiceAtClickToPay(db);
                // PM-0095 is a copy of card payment PM-0093 together with its application, so two
                // card payments share one setup.
                var card = (JObject)db["ARPayment"].Single(p => (string)p["RefNbr"] == "PM-0093").DeepClone();
                var adjust = (JObject)db["ARAdjust"].Single(a => (string)a["AdjgRefNbr"] == "PM-0093").DeepClone();
                // The chained assignment renames the copied payment and its copied application
                // together.
                card["RefNbr"] = adjust["AdjgRefNbr"] = "PM-0095";
                ((JArray)db["ARPayment"]).Add(card);
                ((JArray)db["ARAdjust"]).Add(adjust);
            });

            // Order of steps: sync PM-0092, authorize PM-0093, capture PM-0095 without a prior
            // authorization, then capture the authorized PM-0093.
            Press("PMT", "PM-0092", "SyncCTPPayments");
            Press("PMT", "PM-0093", "AuthorizeCCPayment");
            Press("PMT", "PM-0095", "CaptureCCPayment", ("Hold", false));
            Press("PMT", "PM-0093", "CaptureCCPayment", ("Hold", false));

            var credits = Post(host, "invoices/query", new JObject { ["invoiceId"] = "AR-0002" })["credits"];
            // One credit per payment shows that capturing PM-0093 after its authorization did not
            // log it a second time.
            Assert.Equal(new[] { "PM-0092:5", "PM-0093:10", "PM-0095:10" }, credits.Select(c => c["referenceNumber"] + ":" + (decimal)c["amount"]));
            // 50 - 5 - 10 - 10 = 25 outstanding.
            Assert.Equal(25m, Outstanding(host, "AR-0002"));
            foreach (var refNbr in new[] { "PM-0092", "PM-0093", "PM-0095" })
                Assert.Equal((string)credits.Single(c => (string)c["referenceNumber"] == refNbr)["id"], (string)Payment("PMT", refNbr)["UsrCTPArPaymentId"]);
            Assert.True((bool)Payment("PMT", "PM-0093")["Released"]);
            Assert.Contains("[Information] Card payment PMT PM-0093 authorized for 10.", PXTrace.Lines);
        }

        /// <summary>
        /// Builds a server Sale card payment with a single document carrying the full amount; tests
        /// then change its type, amounts or documents.
        /// </summary>
        private static JObject SalePayment(int id, decimal amount, string document, string type) => new JObject
        {
            ["id"] = id, ["companyId"] = "2", ["customerId"] = "1001", ["amount"] = amount, ["currency"] = "USD", ["transactionType"] = "Sale",
            ["paymentType"] = "CreditCard", ["garmenixTransactionId"] = "GX-" + id,
            ["documents"] = new JArray(new JObject { ["documentId"] = document, ["documentType"] = type, ["amount"] = amount }),
        };

        [Fact]
        public void J7_lists_and_downloads_clicktopay_payments()
        {
            // The seed appends 5005 and 5006 to the server's payment list, next to the 5001 and
            // 5002 listed below.
            using var host = new Host(seed: s =>
            {
                ((JArray)s["payments"]).Add(SalePayment(5005, 40m, "SO-0001", "SalesOrder"));
                ((JArray)s["payments"]).Add(SalePayment(5006, 75m, "SO-0090", "SalesOrder"));
            });
            var graph = PXGraph.CreateInstance<CTPPaymentProcess>();

            var list = graph.payments.Select().RowCast<CTPPayment>().ToList();
            // Each row is formatted as id, customer, amount to two places, trimmed document list
            // and transaction type.
            Assert.Equal(new[] { "5001 C1001:Ada Lovelace 61.80 AR-0001 Sale", "5002 C1001:Ada Lovelace 150.00 SO-0001 Auth",
                "5005 C1001:Ada Lovelace 40.00 SO-0001 Sale", "5006 C1001:Ada Lovelace 75.00 SO-0090 Sale" },
                list.Select(p => $"{p.Id} {p.Customer} {p.Amount:0.00} {p.Invoices.Trim()} {p.TransType}"));
            // ProcessAll runs every listed payment in one pass.
            graph.Actions["ProcessAll"].Press();

            Assert.DoesNotContain(PXProcessing.Messages, m => m.Level == PXErrorLevel.RowError);
            // No payment is still unretrieved, so processing marked each listed payment as
            // retrieved.
            Assert.Empty(Post(host, "payments/queryAll", new JObject { ["notRetrievedOnly"] = true })["payments"]);
            var surcharge = Row("ARInvoice", i => (string)i["UsrCTPDocRefNbr"] == "AR-0001");
            var line = Row("ARTran", t => (string)t["RefNbr"] == (string)surcharge["RefNbr"]);
            // 5001 paid 61.80 for AR-0001; the 1.80 surcharge becomes a separate invoice with one
            // line for item 3.
            Assert.Equal((3, 1.80m), ((int)line["InventoryID"], (decimal)line["CuryUnitPrice"]));
            var sale = Row("ARPayment", p => (string)p["ExtRefNbr"] == "5001");
            // The payment itself is the remaining 60, made with the CTPCC method, released, and
            // described by its transaction id.
            Assert.Equal(("CTPCC", 60m, true, "GarmenixTran:GX-5001"), ((string)sale["PaymentMethodID"], (decimal)sale["CuryOrigDocAmt"], (bool)sale["Released"], (string)sale["DocDesc"]));
            // The 60 applied leaves a balance of 40 on AR-0001.
            Assert.Equal(40m, (decimal)Row("ARInvoice", i => (string)i["RefNbr"] == "AR-0001")["CuryDocBal"]);
            string Adjusted(string ext) => (string)Row("ARPayment", p => (string)p["ExtRefNbr"] == ext)["RefNbr"];
            // 5005 names SO-0001, so it is applied to the order for its full 40.
            Assert.Equal(40m, (decimal)Row("SOAdjust", a => (string)a["AdjgRefNbr"] == Adjusted("5005"))["CuryAdjdAmt"]);
            // 5006 names SO-0090, but it lands on invoice AR-0090, and the 75 clears that invoice
            // to 0.
            Assert.Equal("AR-0090", (string)Row("ARAdjust", a => (string)a["AdjgRefNbr"] == Adjusted("5006"))["AdjdRefNbr"]);
            Assert.Equal(0m, (decimal)Row("ARInvoice", i => (string)i["RefNbr"] == "AR-0090")["CuryDocBal"]);
            var order = Row("SOOrder", o => (string)o["OrderNbr"] == "SO-0001");
            // Authorization 5002 is recorded on its order as an amount, a transaction id and a
            // payment id.
            Assert.Equal((150m, "GX-5002", "5002"), ((decimal)order["UsrCTPAuthAmount"], (string)order["UsrCTPAuthTransactionID"], (string)order["UsrAuthCtpPaymentId"]));
        }

        [Fact]
        public void J7_a_missing_surcharge_item_or_a_bank_method_not_cash_check_fails_the_item()
        {
            using var host = new Host(
                data: db =>
                {
                    // Without a surcharge item, 5001 fails, because it carries a surcharge.
                    db["CTPSetup"][0]["CtpSurchargeItemID"] = null;
                    // With CTPACH typed CCD rather than cash or check, the bank payment 5005
                    // fails.
                    db["PaymentMethod"].Single(m => (string)m["PaymentMethodID"] == "CTPACH")["PaymentType"] = "CCD";
                },
                seed: s =>
                {
                    var ach = SalePayment(5005, 40m, "AR-0002", "Invoice");
                    ach["bankAccountType"] = "Checking";
                    // The list is replaced with exactly these two payments, so messages #0 and #1
                    // refer to 5001 and 5005.
                    s["payments"] = new JArray(s["payments"][0], ach);
                });

            PXGraph.CreateInstance<CTPPaymentProcess>().Actions["ProcessAll"].Press();

            Assert.Equal(new[] { "#0 RowError: Surcharge Item is not configured on ClickToPay Setup",
                "#1 RowError: The Banking Payment Method Cannot Be Other Than Cash Check When Using ClickToPay" }, PXProcessing.Messages.Select(m => m.ToString()));
            // Both failed payments stay unretrieved, and no payment is created for 5005.
            Assert.Equal(2, Post(host, "payments/queryAll", new JObject { ["notRetrievedOnly"] = true })["payments"].Count());
            Assert.Null(Host.Rows("ARPayment").FirstOrDefault(p => (string)p["ExtRefNbr"] == "5005"));
        }

        [Fact]
        public void J7_an_authorization_stays_undownloaded_until_each_of_its_orders_is_marked()
        {
            using var host = new Host(seed: s =>
            {
                // One authorization of 35 is split into 25 for SO-0091 and 10 for SO-0099.
                var auth = SalePayment(5007, 35m, "SO-0091", "SalesOrder");
                auth["transactionType"] = "Auth";
                auth["documents"][0]["amount"] = 25m;
                // SO-0099 is not in the database: that order fails after SO-0091 is saved
                ((JArray)auth["documents"]).Add(new JObject { ["documentId"] = "SO-0099", ["documentType"] = "SalesOrder", ["amount"] = 10m });
                s["payments"] = new JArray(auth);
            });

            PXGraph.CreateInstance<CTPPaymentProcess>().Actions["ProcessAll"].Press();

            Assert.Contains(PXProcessing.Messages, m => m.Level == PXErrorLevel.RowError);
            // A failure on any one order keeps the whole authorization unretrieved, even though
            // SO-0091 was saved.
            Assert.Equal("5007", (string)Post(host, "payments/queryAll", new JObject { ["notRetrievedOnly"] = true })["payments"].Single()["id"]);
        }

        [Fact]
        public void J7_a_payment_processed_again_after_a_failure_gets_one_surcharge_invoice()
        {
            using var host = new Host(
                data: db => db["PaymentMethod"].Single(m => (string)m["PaymentMethodID"] == "CTPCC")["PaymentType"] = "CCD",
                seed: s => s["payments"] = new JArray(s["payments"][0]));

            PXGraph.CreateInstance<CTPPaymentProcess>().Actions["ProcessAll"].Press();
            Assert.Equal("#0 RowError: The Banking Payment Method Cannot Be Other Than Cash Check When Using ClickToPay", PXProcessing.Messages.Single().ToString());
            // The method is corrected directly in the database, between the two runs.
            PXDatabase.Update<PaymentMethod>(new PXDataFieldAssign<PaymentMethod.paymentType>("CHC"), new PXDataFieldRestrict<PaymentMethod.paymentMethodID>("CTPCC"));
            PXGraph.CreateInstance<CTPPaymentProcess>().Actions["ProcessAll"].Press();

            // After the retry exactly one surcharge invoice references AR-0001, and the payment is
            // the full 60.
            Assert.Single(Host.Rows("ARInvoice"), i => (string)i["UsrCTPDocRefNbr"] == "AR-0001");
            Assert.Equal(60m, (decimal)Row("ARPayment", p => (string)p["ExtRefNbr"] == "5001")["CuryOrigDocAmt"]);
            Assert.Empty(Post(host, "payments/queryAll", new JObject { ["notRetrievedOnly"] = true })["payments"]);
        }

        [Fact]
        public void J8_captures_released_invoices_of_authorized_orders_and_downloads_the_payment()
        {
            using var host = new Host();
            var graph = PXGraph.CreateInstance<CTPProcessAuthorizations>();

            // Only SO-0090 is listed for capture.
            Assert.Equal(new[] { "SO-0090" }, graph.Orders.Select().RowCast<SOOrder>().Select(o => o.OrderNbr));
            graph.Actions["ProcessAll"].Press();

            var captured = (JObject)Payments(host, "5003").Single();
            // Authorization 5003 becomes a 75 capture at the server and is marked retrieved.
            Assert.Equal(("Capture", 75m, true), ((string)captured["transactionType"], (decimal)captured["amount"], (bool)captured["isMarkedRetrieved"]));
            var payment = Row("ARPayment", p => (string)p["ExtRefNbr"] == "5003");
            Assert.Equal((75m, true), ((decimal)payment["CuryOrigDocAmt"], (bool)payment["Released"]));
            var adjust = Row("ARAdjust", a => (string)a["AdjgRefNbr"] == (string)payment["RefNbr"]);
            // The captured payment is released and applied to AR-0090 for 75, which leaves that
            // invoice at 0.
            Assert.Equal(("AR-0090", 75m), ((string)adjust["AdjdRefNbr"], (decimal)adjust["CuryAdjgAmt"]));
            Assert.Equal(0m, (decimal)Row("ARInvoice", i => (string)i["RefNbr"] == "AR-0090")["CuryDocBal"]);
            var order = Row("SOOrder", o => (string)o["OrderNbr"] == "SO-0090");
            // The order's authorization fields are reset to 0 and "-1" after the capture.
            Assert.Equal((0m, "-1", "-1"), ((decimal)order["UsrCTPAuthAmount"], (string)order["UsrCTPAuthTransactionID"], (string)order["UsrAuthCtpPaymentId"]));
        }
    }
}
