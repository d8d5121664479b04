/*
 * Drives the ClickToPay setup screen and the customer screen through the host, then checks what
 * each action leaves in the host's stored database. OpenSetup and OpenCustomer build a fresh graph
 * with its row made current, so each call sees the database as last saved rather than another
 * graph's cache. Customer reads the persisted row directly. Each test starts its own Host, whose
 * data delegate edits the seed before any screen opens. The shared "Host" collection makes xUnit
 * run these tests one at a time over that state.
 */
using System.Linq;
using JalleLia;
using Newtonsoft.Json.Linq;
using PX.Data;
using PX.Objects.AR;
using Xunit;

namespace Tests.Host
{
    /// <summary>J1 the setup screen, J2 the activation and J3 the customer's ClickToPay actions, as the host runs them.</summary>
    [Collection("Host")]
    public class SetupAndCustomerTests
    {
        /// <summary>
        /// SetValueExt runs the field's events before Update puts the row in the cache. Nothing
        /// reaches the database until Save is pressed, so a caller that only reads values can skip
        /// saving.
        /// </summary>
        private static CTPSetupMaint OpenSetup(string field = null, object value = null)
        {
            var graph = PXGraph.CreateInstance<CTPSetupMaint>();
            var row = graph.ClickToPaySetup.Current = graph.ClickToPaySetup.SelectSingle();
            if (field != null)
            {
                graph.ClickToPaySetup.Cache.SetValueExt(row, field, value);
                graph.ClickToPaySetup.Update(row);
            }
            return graph;
        }

        private static CustomerMaint OpenCustomer(int id)
        {
            var graph = PXGraph.CreateInstance<CustomerMaint>();
            // Searching by bAccountID loads the customer so the screen's actions run against that
            // record.
            graph.BAccount.Current = graph.BAccount.Search<Customer.bAccountID>(id);
            return graph;
        }

        /// <summary>
        /// Single throws unless exactly one stored customer has the ID, so a missing or duplicated
        /// seed row fails the test here.
        /// </summary>
        private static JObject Customer(int id) => (JObject)Host.Rows("Customer").Single(c => (int)c["BAccountID"] == id);

        [Fact]
        public void J1_save_clears_customers_ctp_fields_only_when_the_key_changes()
        {
            using var host = new Host(data: db =>
            {
                db["Customer"][0]["UsrCTPCustomerGuid"] = "guid-1001";
                db["Customer"][0]["UsrCTPCustomerLink"] = "http://127.0.0.1/Invoices/CustomerLink?code=X";
            });

            // With the key untouched, OldCtpApiKey matches the saved key, and saving must leave
            // customer 1001's seeded guid in place.
            var same = OpenSetup();
            Assert.Equal("demo-key", same.ClickToPaySetup.Current.OldCtpApiKey);
            same.Actions.PressSave();
            Assert.Equal("guid-1001", (string)Customer(1001)["UsrCTPCustomerGuid"]);

            // Changing the key and saving clears customer 1001's guid, link and opt-in field.
            // Customer 1002 keeps its opt-in value, so the clearing doesn't reach every customer.
            // The new key becomes both the stored key and the next OldCtpApiKey.
            var changed = OpenSetup(nameof(CTPSetup.CtpApiKey), "rotated-key");
            changed.Actions.PressSave();

            var ada = Customer(1001);
            Assert.Null((string)ada["UsrCTPCustomerGuid"]);
            Assert.Null((string)ada["UsrCTPCustomerLink"]);
            Assert.Null((string)ada["UsrCTPCustOptInOut"]);
            Assert.Equal("O", (string)Customer(1002)["UsrCTPCustOptInOut"]);
            Assert.Equal("rotated-key", (string)Host.Rows("CTPSetup")[0]["CtpApiKey"]);
            Assert.Equal("rotated-key", OpenSetup().ClickToPaySetup.Current.OldCtpApiKey);

            // A save that touches only the link duration must still persist it, read back as 6 on
            // a fresh screen.
            OpenSetup(nameof(CTPSetup.CTPCustomerLinkDuration), 6).Actions.PressSave();
            Assert.Equal(6, OpenSetup().ClickToPaySetup.Current.CTPCustomerLinkDuration);
        }

        [Fact]
        public void J1_test_connection_succeeds_and_resets_the_activation()
        {
            // The "None" key keeps the customer extension off at start. Saving a real key and
            // pressing TestConnection attaches it with no reload of the database.
            using var host = new Host(data: db => db["CTPSetup"][0]["CtpApiKey"] = "None");
            Assert.Null(PXGraph.CreateInstance<CustomerMaint>().GetExtension<CTPCustomerMaintExt>());

            var setup = OpenSetup(nameof(CTPSetup.CtpApiKey), "demo-key");
            setup.Actions.PressSave();
            setup.Actions["TestConnection"].Press();

            Assert.Contains("[Ask] Successfully Connected to ClickToPay Server", PXTrace.Lines);
            Assert.NotNull(PXGraph.CreateInstance<CustomerMaint>().GetExtension<CTPCustomerMaintExt>());
        }

        [Fact]
        public void J1_test_connection_fails_on_a_wrong_key_or_a_non_cash_payment_method()
        {
            using var host = new Host();

            // A wrong key and payment method 4 each make TestConnection throw a PXException with
            // its own message. Neither run writes the success trace line.
            var wrongKey = OpenSetup(nameof(CTPSetup.CtpApiKey), "wrong-key");
            var e = Assert.Throws<PXException>(() => wrongKey.Actions["TestConnection"].Press());
            Assert.Equal("The connection to the C2P server was unsuccessful.", e.Message);

            var card = OpenSetup(nameof(CTPSetup.CCPaymentMethod), 4);
            e = Assert.Throws<PXException>(() => card.Actions["TestConnection"].Press());
            Assert.Equal("The Banking Payment Method Cannot Be Other Than Cash Check When Using ClickToPay", e.Message);
            Assert.DoesNotContain(PXTrace.Lines, l => l.Contains("Successfully Connected"));
        }

        [Fact]
        public void J2_extensions_attach_only_while_a_real_key_is_set()
        {
            // Both the empty key and "nOnE", whose letter case differs from the "None" in J1, must
            // keep the extensions and the sync action away.
            foreach (var key in new[] { "", "nOnE" })
            {
                using var host = new Host(data: db => db["CTPSetup"][0]["CtpApiKey"] = key);
                var customers = PXGraph.CreateInstance<CustomerMaint>();
                Assert.Null(customers.GetExtension<CTPCustomerMaintExt>());
                Assert.False(customers.Actions.ContainsKey("CTPSyncClickToPayCustomer"));
                Assert.Null(PXGraph.CreateInstance<ARInvoiceEntry>().GetExtension<CTPARInvoiceEntry_Extension>());

                OpenSetup(nameof(CTPSetup.CtpApiKey), "demo-key").Actions.PressSave();
                // Reloading the database from its own JSON makes the graphs created next see the
                // new key.
                PXDatabase.LoadJson(PXDatabase.SaveJson()); // the host's next start, from the saved database

                customers = PXGraph.CreateInstance<CustomerMaint>();
                Assert.NotNull(customers.GetExtension<CTPCustomerMaintExt>());
                Assert.True(customers.Actions.ContainsKey("CTPSyncClickToPayCustomer"));
                Assert.NotNull(PXGraph.CreateInstance<ARInvoiceEntry>().GetExtension<CTPARInvoiceEntry_Extension>());
            }
        }

        [Fact]
        public void J3_sync_creates_then_updates_the_customer_and_the_link_redirects_to_the_same_link()
        {
            using var host = new Host();
            // The same request body serves both customers/query and customerLinks/query. Status
            // 50006 before the sync is what a lookup returns for a customer the server doesn't
            // have.
            const string query = "{apiKey:'demo-key',companyCode:'2',customerCode:'1001',companyId:'2',customerId:'1001'}";
            Assert.Equal(50006, (int)host.Post("customers/query", JObject.Parse(query))["statusCode"]);

            // Sync creates the server customer, then stores on customer 1001 its guid and a link
            // built from the server's single link code.
            OpenCustomer(1001).Actions["CTPSyncClickToPayCustomer"].Press();

            var server = (JObject)host.Post("customers/query", JObject.Parse(query))["customer"];
            var code = (string)host.Post("customerLinks/query", JObject.Parse(query))["customerLinks"][0]["code"];
            var link = "http://127.0.0.1/Invoices/CustomerLink?code=" + code;
            Assert.Equal((string)server["guid"], (string)Customer(1001)["UsrCTPCustomerGuid"]);
            Assert.Equal(link, (string)Customer(1001)["UsrCTPCustomerLink"]);

            // Rename without saving, then navigate. This must redirect to the stored link, keep
            // the guid, push the new name to the server and still leave exactly one link there.
            var again = OpenCustomer(1001);
            again.BAccount.Cache.SetValueExt<Customer.acctName>(again.BAccount.Current, "Ada King");
            var redirect = Assert.Throws<PXRedirectToUrlException>(() => again.Actions["CTPNavigateToClickToPayLink"].Press());

            Assert.Equal(link, redirect.Url);
            Assert.Equal(link, (string)Customer(1001)["UsrCTPCustomerLink"]);
            Assert.Equal((string)server["guid"], (string)Customer(1001)["UsrCTPCustomerGuid"]);
            Assert.Equal("Ada King", (string)host.Post("customers/query", JObject.Parse(query))["customer"]["name"]);
            Assert.Single(host.Post("customerLinks/query", JObject.Parse(query))["customerLinks"]);
        }

        [Fact]
        public void J3_failing_call_leaves_a_warning_on_the_guid_field()
        {
            // With a wrong key the sync raises no exception. The failure shows as exactly one
            // warning on the customer row, and no guid is stored.
            using var host = new Host(data: db => db["CTPSetup"][0]["CtpApiKey"] = "wrong-key");
            var graph = OpenCustomer(1002);

            graph.Actions["CTPSyncClickToPayCustomer"].Press();

            var warnings = PXUIFieldAttribute.GetErrors(graph.BAccount.Cache, graph.BAccount.Current, PXErrorLevel.Warning);
            Assert.Equal("Error occured during call to ClickToPay: Error: Invalid API key", Assert.Single(warnings).Value);
            Assert.Null((string)Customer(1002)["UsrCTPCustomerGuid"]);
        }

        [Fact]
        public void J3_failed_update_keeps_the_stored_guid_and_link()
        {
            using var host = new Host();
            OpenCustomer(1001).Actions["CTPSyncClickToPayCustomer"].Press();
            var guid = (string)Customer(1001)["UsrCTPCustomerGuid"];
            var link = (string)Customer(1001)["UsrCTPCustomerLink"];
            // Removing contact 1 from the saved database and reloading makes the second sync fail.
            // The guid and link stored by the first sync must survive it.
            var db = JObject.Parse(PXDatabase.SaveJson());
            db["Contact"].First(c => (int)c["ContactID"] == 1).Remove();
            PXDatabase.LoadJson(db.ToString());

            var graph = OpenCustomer(1001);
            graph.Actions["CTPSyncClickToPayCustomer"].Press();

            Assert.Single(PXUIFieldAttribute.GetErrors(graph.BAccount.Cache, graph.BAccount.Current, PXErrorLevel.Warning));
            // Checking the guid is non-empty first rules out a pass where both values were null
            // all along.
            Assert.False(string.IsNullOrEmpty(guid));
            Assert.Equal(guid, (string)Customer(1001)["UsrCTPCustomerGuid"]);
            Assert.Equal(link, (string)Customer(1001)["UsrCTPCustomerLink"]);
        }
    }
}
