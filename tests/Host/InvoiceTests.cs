using System.Linq;
using JalleLia;
using Newtonsoft.Json.Linq;
using PX.Data;
using PX.Data.Update;
using PX.Objects.AR;
using PX.Objects.CT;
using PX.Objects.SO;
using Tests.Library;
using Xunit;
using Zaldetia.ClickToPay.Api.Client;
using Zaldetia.ClickToPay.Api.Client.ViewModels;
using Zaldetia.ClickToPay.Api.Client.ViewModels.Documents;

namespace Tests.Host
{
    /// <summary>
    /// J4 AR invoice, J11 Release AR Documents, J12 contract and J13 SO invoice, as the host runs their screens.
    /// Data: AR-0701 (balanced, 75, contract 1), AR-0702 (released SO invoice, 90), CM-0701 (10) and PM-0701 (check, 20)
    /// applied to AR-0701; customer 1001 is opted in, 1002 out.
    /// </summary>
    [Collection("Host")]
    public class InvoiceTests
    {
        private static T Open<T>(string nbr, string docType = "INV") where T : ARInvoiceEntry, new()
        {
            var graph = PXGraph.CreateInstance<T>();
            graph.Document.Current = graph.Document.Search<ARInvoice.refNbr>(nbr, docType);
            return graph;
        }

        private static CTPARInvoiceExt Ext(ARInvoiceEntry graph) => graph.Document.Current.GetExtension<CTPARInvoiceExt>();

        private static JObject Row(string nbr) => (JObject)Host.Rows("ARInvoice").First(r => (string)r["RefNbr"] == nbr);

        private static ClientApi Ctp(Host host) => new ClientApi(host.Server.Url + "/api", new JsonProvider());

        private static QueryInvoiceResponseViewModel Query(Host host, string nbr) => Ctp(host).QueryInvoice(new QueryInvoiceRequestViewModel
            { ApiKey = "demo-key", CompanyId = PXInstanceHelper.CurrentCompany.ToString(), CustomerId = "1001", InvoiceId = nbr });

        private static void Set(JObject db, string dac, string nbr, string field, JToken value) =>
            db[dac].First(r => (string)r["RefNbr"] == nbr)[field] = value;

        [Fact]
        public void J4_a_new_invoice_gets_the_server_key_once_numbered_only_for_an_opted_in_customer()
        {
            using var host = new Host();
            foreach (int customer in new[] { 1001, 1002 })
            {
                var graph = PXGraph.CreateInstance<ARInvoiceEntry>();
                graph.Document.Insert(new ARInvoice { CustomerID = customer });
                graph.Actions.PressSave();
            }

            var code = Ctp(host).GetInvoiceCode(new GetInvoiceCodeRequestViewModel
                { ApiKey = "demo-key", CompanyId = PXInstanceHelper.CurrentCompany.ToString(), CustomerId = "1001", InvoiceId = "AR-0004" });
            Assert.Equal(code.ClickToPayLinkCode, (string)Row("AR-0004")["UsrCTPKey"]);
            Assert.Equal(host.Server.Url + "/Invoices/ClickToPay?code=" + code.ClickToPayLinkCode, (string)Row("AR-0004")["UsrCTPUrl"]);
            Assert.Empty((string)Row("AR-0005")["UsrCTPKey"]);
        }

        [Fact]
        public void J4_release_sends_the_invoice_and_a_failing_send_is_traced_without_stopping_it()
        {
            using (var host = new Host())
            {
                Host.Press(Open<ARInvoiceEntry>("AR-0701"), "Release");

                var sent = Ctp(host).ListInvoices(new ListDocumentsRequestViewModel { ApiKey = "demo-key", CustomerId = "1001" })
                    .Documents.Single(d => d.Number == "AR-0701");
                Assert.Equal((75m, 2, "1001"), (sent.Amount, sent.LineItems, sent.CustomerId));
            }
            using (new Host(data: db => db["CTPSetup"][0]["CtpApiKey"] = "wrong-key"))
            {
                Host.Press(Open<ARInvoiceEntry>("AR-0701"), "Release");

                Assert.True((bool)Row("AR-0701")["Released"]);
                Assert.Contains(PXTrace.Lines, l => l.Contains("An Error Occured Trying To Send The Invoice AR-0701"));
            }
            using (new Host(data: db => { db["CTPSetup"][0]["CtpApiKey"] = "wrong-key"; Set(db, "ARInvoice", "AR-0701", "UsrCTPKey", "K0701"); }))
            {
                Host.Press(Open<ARInvoiceEntry>("AR-0701"), "Release");

                Assert.True((bool?)Row("AR-0701")["UsrCTPSyncNeeded"] == true);
            }
        }

        [Fact]
        public void J4_sync_stores_the_key_reverses_server_credits_logs_acumatica_payments_and_links()
        {
            // AR-0702 was paid down to 60 in Acumatica only.
            using var host = new Host(data: db => Set(db, "ARInvoice", "AR-0702", "CuryDocBal", 60.0));
            var graph = Open<ARInvoiceEntry>("AR-0002");
            Host.Press(graph, "CTPSyncClickToPayInvoice");
            string key = Ext(graph).UsrCTPKey;
            Assert.Equal(host.Server.Url + "/Invoices/ClickToPay?code=" + key, (string)Row("AR-0002")["UsrCTPUrl"]);

            // A credit the server has but Acumatica lacks is reversed.
            Ctp(host).LogExternalPayment(new LogExternalPaymentRequestViewModel
                { ApiKey = "demo-key", CompanyId = PXInstanceHelper.CurrentCompany.ToString(), CustomerId = "1001", InvoiceId = "AR-0002", Amount = 20 });
            Host.Press(Open<ARInvoiceEntry>("AR-0002"), "CTPSyncClickToPayInvoice");
            Assert.Equal((50m, 0m), (Query(host, "AR-0002").OutstandingAmount, Query(host, "AR-0002").Credits.Single().Amount));
            Assert.False((bool)Row("AR-0002")["UsrCTPSyncNeeded"]);

            Host.Press(Open<ARInvoiceEntry>("AR-0702"), "CTPSyncClickToPayInvoice");
            Assert.Equal(60m, Query(host, "AR-0702").OutstandingAmount);

            var redirect = Assert.Throws<PXRedirectToUrlException>(() => Host.Press(Open<ARInvoiceEntry>("AR-0002"), "CTPNavigateToClickToPayLink"));
            Assert.Equal(host.Server.Url + "/Invoices/ClickToPay?code=" + key, redirect.Url);
        }

        [Fact]
        public void J4_sync_refuses_an_unreleased_invoice_and_a_credit_memo()
        {
            using var host = new Host(data: db => { Set(db, "ARInvoice", "CM-0701", "Released", true); Set(db, "ARInvoice", "CM-0701", "Status", "N"); });

            var balanced = Assert.Throws<PXException>(() => Host.Press(Open<ARInvoiceEntry>("AR-0003"), "CTPSyncClickToPayInvoice"));
            var credit = Assert.Throws<PXException>(() => Host.Press(Open<ARInvoiceEntry>("CM-0701", "CRM"), "CTPSyncClickToPayInvoice"));

            Assert.Equal("The Document Needs To Be Released Before It Can Be Synced", balanced.Message);
            Assert.Equal("DocType CRM is not supported with ClickToPay", credit.Message);

            // A new invoice on hold is not sent under its placeholder number.
            var graph = PXGraph.CreateInstance<ARInvoiceEntry>();
            graph.Document.Insert(new ARInvoice { CustomerID = 1001, Hold = true });
            Host.Press(graph, "CTPSyncClickToPayInvoice");
            Assert.Equal("Item not found", Query(host, "<NEW>").ErrorMessage);
        }

        [Fact]
        public void J4_a_currency_change_flags_the_invoice_and_warns_its_lines_until_prices_are_recalculated()
        {
            using var host = new Host();
            var graph = Open<ARInvoiceEntry>("AR-0701");

            graph.Document.Cache.SetValueExt<ARInvoice.curyID>(graph.Document.Current, "EUR");
            var line = graph.Transactions.Select().FirstTableItems.First();
            graph.Transactions.Cache.RaiseRowSelected(line);

            Assert.True(Ext(graph).UsrCTPIsCurrencyChanged == true && Ext(graph).UsrCTPSyncNeeded == true);
            Assert.StartsWith("Currency is updated", PXUIFieldAttribute.GetErrors(graph.Transactions.Cache, line, PXErrorLevel.Warning)["curyUnitPrice"]);
            Host.Press(graph, "RecalculateDiscountsAction");
            Assert.False(Ext(graph).UsrCTPIsCurrencyChanged);
        }

        [Fact]
        public void J4_send_email_and_print_invoice_sync_first()
        {
            using var host = new Host();

            Host.Press(Open<ARInvoiceEntry>("AR-0002"), "SendEmail");
            Host.Press(Open<ARInvoiceEntry>("AR-0702"), "PrintInvoice");

            Assert.Equal(new[] { 50m, 90m }, new[] { "AR-0002", "AR-0702" }.Select(n => Query(host, n).OutstandingAmount));
            Assert.Contains(PXTrace.Lines, l => l.Contains("Email sent for INV AR-0002"));
            Assert.Contains(PXTrace.Lines, l => l.Contains("printed for INV AR-0702"));

            // A document that cannot be synced is still printed or emailed.
            Host.Press(Open<ARInvoiceEntry>("CM-0701", "CRM"), "PrintInvoice");
            Host.Press(Open<ARInvoiceEntry>("AR-0003"), "SendEmail");
            Assert.Contains(PXTrace.Lines, l => l.Contains("printed for CRM CM-0701"));
            Assert.Contains(PXTrace.Lines, l => l.Contains("Email sent for INV AR-0003"));
        }

        [Fact]
        public void J11_release_ar_documents_sends_the_invoice_then_the_credit_memo_and_payment_applications()
        {
            using var host = new Host();

            Host.Press(PXGraph.CreateInstance<ARDocumentRelease>(), "ProcessAll");

            Assert.Equal(new[] { true, true }, new[] { "AR-0701", "CM-0701" }.Select(n => (bool)Row(n)["Released"]));
            var ctp = Query(host, "AR-0701");
            Assert.Equal(new[] { 10m, 20m }, ctp.Credits.Select(c => c.Amount));
            Assert.Equal(45m, ctp.OutstandingAmount);
        }

        [Fact]
        public void J11_with_a_bulk_release_throttle_the_invoice_is_only_flagged()
        {
            using var host = new Host(data: db => db["CTPSetup"][0]["BulkInvoiceReleaseThrottleValue"] = 5);

            Host.Press(PXGraph.CreateInstance<ARDocumentRelease>(), "ProcessAll");

            Assert.True((bool)Row("AR-0701")["UsrCTPSyncNeeded"]);
            Assert.Equal("Item not found", Query(host, "AR-0701").ErrorMessage);
        }

        [Fact]
        public void J11_when_the_server_cannot_be_reached_the_released_invoice_and_credit_memo_are_flagged()
        {
            using var host = new Host(data: db => db["CTPSetup"][0]["CtpUrl"] = "http://127.0.0.1:1/api/");

            Host.Press(PXGraph.CreateInstance<ARDocumentRelease>(), "ProcessAll");

            Assert.Equal(new bool?[] { true, true, true, true }, new[] { "AR-0701", "CM-0701" }
                .SelectMany(n => new[] { (bool?)Row(n)["Released"], (bool?)Row(n)["UsrCTPSyncNeeded"] }));
        }

        [Fact]
        public void J12_contract_syncs_its_invoices_gathers_the_failures_and_redirects_to_the_link_when_billing_is_on()
        {
            using (var host = new Host())
            {
                var graph = Contract1();
                var failed = Assert.Throws<PXException>(() => Host.Press(graph, "syncInvoices"));

                Assert.Equal("AR-0701: The Document Needs To Be Released Before It Can Be Synced", failed.Message);
                Assert.Equal(50m, Query(host, "AR-0002").OutstandingAmount);
                var redirect = Assert.Throws<PXRedirectToUrlException>(() => Host.Press(graph, "RedirectToCTPLink"));
                Assert.Equal((string)Row("AR-0002")["UsrCTPUrl"], redirect.Url);
            }
            using (new Host(data: db => db["CTPSetup"][0]["IsEnableContractBilling"] = false))
                Host.Press(Contract1(), "RedirectToCTPLink");
        }

        private static ContractMaint Contract1()
        {
            var graph = PXGraph.CreateInstance<ContractMaint>();
            graph.Contracts.Current = graph.Contracts.Search<Contract.contractID>(1);
            return graph;
        }

        [Fact]
        public void J13_a_price_change_flags_the_so_invoice_and_its_save_syncs_and_saves()
        {
            using var host = new Host();
            var graph = Open<SOInvoiceEntry>("AR-0702");
            var line = graph.Transactions.Select().FirstTableItems.First();

            line.CuryUnitPrice = 50m;
            graph.Transactions.Update(line);
            Assert.True(Ext(graph).UsrCTPSyncNeeded);
            graph.Actions.PressSave();

            Assert.Equal(50m, (decimal)Host.Rows("ARTran").First(t => (string)t["RefNbr"] == "AR-0702")["CuryUnitPrice"]);
            Assert.False((bool)Row("AR-0702")["UsrCTPSyncNeeded"]);
            Assert.Equal(90m, Query(host, "AR-0702").OutstandingAmount);
        }

        [Fact]
        public void J13_a_deleted_so_invoice_is_saved_without_error()
        {
            using var host = new Host();
            var graph = PXGraph.CreateInstance<SOInvoiceEntry>();
            graph.Document.Insert(new ARInvoice { CustomerID = 1002 });
            graph.Actions.PressSave();
            Assert.NotNull(Host.Row("ARInvoice", "RefNbr", "AR-0004"));

            Host.Press(graph, "Delete");

            Assert.Null(Host.Row("ARInvoice", "RefNbr", "AR-0004"));
        }
    }
}
