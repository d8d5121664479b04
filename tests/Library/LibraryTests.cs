/*
 * Runs the ClickToPay client library against the HTTP server the fixture starts, whose seed
 * supplies Key, Company, payments, card BINs and fees. One fixture serves the whole class, so all
 * tests share server state. Each test uses its own customer, invoice, order and shipment numbers
 * to stay apart. Most tests mix sync and async calls so both forms of each endpoint run. Errors
 * come back in two ways: as response status codes, or as a ClientApiException reported through
 * OnError when the call fails or its answer can't be read.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;
using Zaldetia.ClickToPay.Api.Client;
using Zaldetia.ClickToPay.Api.Client.ViewModels;
using Zaldetia.ClickToPay.Api.Client.ViewModels.CardBins;
using Zaldetia.ClickToPay.Api.Client.ViewModels.Documents;
using Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders;
using Zaldetia.ClickToPay.Api.Client.ViewModels.Shipments;
using static Tests.Library.StandInFixture;

namespace Tests.Library
{
    /// <summary>Jobs L1–L8: the client library against the ClickToPay stand-in (seed in StandInFixture).</summary>
    public class LibraryTests : IClassFixture<StandInFixture>
    {
        private readonly ClientApi _api;
        private readonly int _port;

        /// <summary>
        /// The port is kept so the connection test can look for sockets still open to this server.
        /// </summary>
        public LibraryTests(StandInFixture fixture) => (_api, _port) = (fixture.Client(), new Uri(fixture.Server.Url).Port);

        [Fact]
        public async Task L1_customers()
        {
            // Both vaults go in with the creation. The later update sends only guid and email, yet
            // both vaults remain, so fields left out of an update keep their values.
            var customer = new FullCustomerVm { CompanyCode = Company, ErpId = "C1", Name = "Ada" };
            customer.Vaults.Add(new VaultVm { VaultId = "V1" });
            customer.Vaults.Add(new VaultVm { VaultId = "V2" });
            string guid = _api.CreateCustomer(new CreateCustomerRequestViewModel { ApiKey = Key, Customer = customer }).Customer.Guid;

            var updated = await _api.UpdateCustomerAsync(new CreateCustomerRequestViewModel
                { ApiKey = Key, Customer = new FullCustomerVm { Guid = guid, Email = "ada@example.com" } });
            Assert.Equal("ada@example.com", updated.Customer.Email);
            Assert.Equal(2, updated.Customer.Vaults.Count);

            // Renumbering keeps the guid and moves the customer to ERP ID C2, so a lookup by C2
            // finds the same customer.
            _api.RenumberCustomer(new RenumberCustomerRequestViewModel { ApiKey = Key, Guid = guid, CompanyCode = Company, ErpId = "C2" });
            var found = await _api.QueryCustomerAsync(new QueryCustomerRequestViewModel { ApiKey = Key, CompanyCode = Company, CustomerCode = "C2" });
            Assert.Equal(guid, found.Customer.Guid);

            var vaultDeleted = await _api.DeleteCustomerVaultPaymentAsync(new DeleteCustomerPaymentRequestViewModel
                { ApiKey = Key, CustomerGuid = guid, VaultId = "V1" });
            Assert.Equal(new[] { "V2" }, vaultDeleted.Customer.Vaults.Select(v => v.VaultId));

            _api.DeleteCustomer(new CustomerRequestViewModel { ApiKey = Key, Guid = guid });
            // 50006 is the status a lookup returns once the customer no longer exists.
            Assert.Equal(50006m, _api.QueryCustomer(new QueryCustomerRequestViewModel { ApiKey = Key, CompanyCode = Company, CustomerCode = "C2" }).StatusCode);
        }

        [Fact]
        public async Task L2_invoices()
        {
            // The link code can be fetched before the invoice exists, and both the create and the
            // later upsert return that same code.
            string code = _api.GetInvoiceCode(new GetInvoiceCodeRequestViewModel
                { ApiKey = Key, CompanyId = Company, CustomerId = "501", InvoiceId = "INV-L2" }).ClickToPayLinkCode;
            var created = _api.CreateInvoice(new CreateInvoiceRequestViewModel
                { ApiKey = Key, CompanyId = Company, CustomerId = "501", InvoiceId = "INV-L2", Amount = 100m });
            Assert.Equal(code, created.ClickToPayLinkCode);

            // Upsert replaces it: no amount, so 2 x 50 + 20 of products and 5 of tax.
            var upserted = await _api.UpsertInvoiceAsync(new CreateInvoiceRequestViewModel
            {
                ApiKey = Key, CompanyId = Company, CustomerId = "501", InvoiceId = "INV-L2", Tax = 5m,
                Products = new() { new() { Quantity = 2, UnitPrice = 50m }, new() { ExtendedPrice = 20m } },
            });
            Assert.Equal(code, upserted.ClickToPayLinkCode);

            // 125 less the seeded portal payment of 30 and an external payment of 25; then that credit set to 10.
            var logged = _api.LogExternalPayment(new LogExternalPaymentRequestViewModel
                { ApiKey = Key, CompanyId = Company, CustomerId = "501", InvoiceId = "INV-L2", Amount = 25m, Date = DateTime.UtcNow });
            // 2 × 50 + 20 of products plus 5 of tax is 125. Less the seeded 30 and this 25, that
            // leaves 70.
            Assert.Equal(70m, logged.OutstandingAmount);
            var changed = await _api.LogExternalPaymentAsync(new LogExternalPaymentRequestViewModel
                { ApiKey = Key, CompanyId = Company, CustomerId = "501", InvoiceId = "INV-L2", Amount = 10m, PaymentId = int.Parse(logged.Id) });
            // Passing the payment's ID replaces that credit instead of adding one: 125 − 30 − 10 =
            // 85.
            Assert.Equal(85m, changed.OutstandingAmount);

            var query = new QueryInvoiceRequestViewModel { ApiKey = Key, CompanyId = Company, CustomerId = "501", InvoiceId = "INV-L2" };
            var invoice = await _api.QueryInvoiceAsync(query);
            Assert.Equal(85m, invoice.OutstandingAmount);
            // The external payment appears as one credit of 10, and the seeded portal payment as
            // payment 9001.
            Assert.Equal(10m, invoice.Credits.Single().Amount);
            Assert.Equal("9001", invoice.Payments.Single().Id);

            await _api.UpdateInvoiceAsync(new UpdateInvoiceRequestViewModel
                { ApiKey = Key, CompanyId = Company, CustomerId = "501", InvoiceId = "INV-L2", Amount = 150m });
            // The update to 150 gives 150 − 30 − 10 = 110, above the filter's 100, so INV-L2 is
            // listed. IsEndOfSet says no further page follows.
            var open = _api.ListInvoices(new ListDocumentsRequestViewModel
            {
                ApiKey = Key, CompanyId = Company,
                Filters = new() { new Filter { Parameter = "outstandingBalance", Operation = Filter.FilterOperation.GreaterThan, ReferenceValue = "100" } },
            });
            Assert.True(open.IsEndOfSet);
            Assert.Equal(110m, open.Documents.Single(d => d.Number == "INV-L2").OutstandingBalance);

            // The customer ID is optional when the email is given.
            var byEmail = new CreateInvoiceRequestViewModel
                { ApiKey = Key, CompanyId = Company, CustomerId = null, CustomerEmail = "ada@example.com", InvoiceId = "INV-L2E", Amount = 40m };
            // A status class code of 1 marks a successful call throughout these tests.
            Assert.Equal(1, _api.CreateInvoice(byEmail).StatusClassCode);
            await _api.UpdateInvoiceAsync(new UpdateInvoiceRequestViewModel
                { ApiKey = Key, CompanyId = Company, CustomerId = null, CustomerEmail = "ada@example.com", InvoiceId = "INV-L2E", Amount = 45m });
            // The query gives no customer ID, yet it finds the invoice that was created by email.
            Assert.Equal(45m, _api.QueryInvoice(new QueryInvoiceRequestViewModel { ApiKey = Key, CompanyId = Company, InvoiceId = "INV-L2E" }).OutstandingAmount);

            _api.DeleteInvoice(new DeleteInvoiceRequestViewModel { ApiKey = Key, CompanyId = Company, CustomerId = "501", InvoiceId = "INV-L2" });
            var deleted = _api.QueryInvoice(query);
            // After deletion the query returns status 30003 and "Item not found" rather than
            // throwing.
            Assert.Equal(30003m, deleted.StatusCode);
            Assert.Equal("Item not found", deleted.ErrorMessage);
        }

        [Fact]
        public async Task L3_sales_orders()
        {
            var create = new CreateRequestVm
            {
                ApiKey = Key, Platform = new PlatformVm { CompanyId = Company }, Customer = new CustomerVm { ErpId = "503" },
                Order = new OrderVm { PlatformDocumentId = "SO-L3", Amount = 200m },
            };
            create.LineItems.Add(new LineItemVm { Quantity = 4, Amount = 200m });
            string so = _api.CreateSalesOrder(create).SoGuid;

            var update = new UpdateRequestVm { ApiKey = Key, Guid = so };
            // This external transaction of 50 lowers the balance to 150. The seeded Auth of 80
            // doesn't lower it.
            update.Transactions.Add(new TransactionVm { Type = TransactionType.External, GatewayId = "PAY-1", Amount = 50m });
            await _api.UpdateSalesOrderAsync(update);
            string code = _api.GetCodeSalesOrder(new GetSalesOrderCodeRequestViewModel { ApiKey = Key, SoGuid = so }).ClickToPayLinkCode;
            // The async call must return the same link code as the sync one.
            Assert.Equal(code, (await _api.GetCodeSalesOrderAsync(new GetSalesOrderCodeRequestViewModel { ApiKey = Key, SoGuid = so })).ClickToPayLinkCode);

            // The seeded Auth of 80 holds money but pays nothing: 200 less 50.
            var before = _api.QuerySalesOrder(new QueryRequestVm { ApiKey = Key, SoGuid = so }).SalesOrders.Single();
            Assert.Equal(150m, before.Order.OutstandingBalance);
            Assert.Equal("Auth", before.Payments.Single().TransactionType);

            // Voiding removes the Auth. The refund of 20 then raises the balance from 150 to 170,
            // which the list for customer 503 also shows.
            Assert.Equal(1, _api.VoidSalesOrder(new DeleteRequestVm { ApiKey = Key, SoGuid = so }).StatusClassCode);
            Assert.Equal(1, (await _api.RefundSalesOrderAsync(new RefundRequestVm { ApiKey = Key, SoGuid = so, Amount = 20m })).StatusClassCode);
            var after = (await _api.QuerySalesOrderAsync(new QueryRequestVm { ApiKey = Key, SoGuid = so })).SalesOrders.Single();
            Assert.Empty(after.Payments);
            Assert.Equal(170m, after.Order.OutstandingBalance);

            var list = await _api.ListSalesOrdersAsync(new ListDocumentsRequestViewModel { ApiKey = Key, CompanyId = Company, CustomerId = "503" });
            Assert.Equal(170m, list.Documents.Single().OutstandingBalance);
        }

        [Fact]
        public async Task L4_payments()
        {
            var invoice = new QueryInvoiceRequestViewModel { ApiKey = Key, CompanyId = Company, CustomerId = "502", InvoiceId = "INV-L4" };
            _api.CreateInvoice(new CreateInvoiceRequestViewModel { ApiKey = Key, CompanyId = Company, CustomerId = "502", InvoiceId = "INV-L4", Amount = 100m });
            // NotRetrievedOnly limits the query to payments not yet marked retrieved, so marking
            // 9002 empties the second result.
            var request = new QueryPaymentsRequestViewModel { ApiKey = Key, CompanyId = Company, CustomerId = "502", NotRetrievedOnly = true };

            var payment = _api.QueryPayments<QueryInvoicePaymentsResponseViewModel>(request).Payments.Single();
            Assert.Equal("9002", payment.Id);
            // The seeded payment 9002 leaves 60 of the 100 invoice open.
            Assert.Equal(60m, payment.Invoices.Single().RemainingBalance);
            // With no company or customer given, the query still returns 9002.
            var anyCustomer = new QueryPaymentsRequestViewModel { ApiKey = Key, CompanyId = null, CustomerId = null, NotRetrievedOnly = true };
            Assert.Contains(_api.QueryPayments<QueryInvoicePaymentsResponseViewModel>(anyCustomer).Payments, p => p.Id == "9002");

            _api.MarkPaymentRetrieved(new MarkPaymentRetrievedRequestViewModel { ApiKey = Key, Id = 9002 });
            Assert.Empty((await _api.QueryPaymentsAsync<QueryInvoicePaymentsResponseViewModel>(request)).Payments);

            // Reversed, the payment no longer lowers the invoice.
            Assert.Equal(1, _api.ReversePayment(new ReversePaymentRequestViewModel { ApiKey = Key, Id = 9002 }).StatusClassCode);
            // With the payment reversed, the invoice is back to its full 100.
            Assert.Equal(100m, (await _api.QueryInvoiceAsync(invoice)).OutstandingAmount);
        }

        [Fact]
        public async Task L5_shipments()
        {
            // SH-1 carries packages P1 and P2, while SH-2 has none and is deleted later. Deleting
            // P1 leaves only P2's tracking number, T2.
            var first = new ShipmentViewModel { DocumentId = "SO-L5", Number = "SH-1", ShipmentQuantity = 3 };
            first.Packages.Add(new PackageViewModel { Number = "P1", TrackingNumber = "T1" });
            first.Packages.Add(new PackageViewModel { Number = "P2", TrackingNumber = "T2" });
            _api.UpsertShipment(new UpsertShipmentRequest { ApiKey = Key, Shipment = first });
            await _api.UpsertShipmentAsync(new UpsertShipmentRequest { ApiKey = Key, Shipment = new ShipmentViewModel { DocumentId = "SO-L5", Number = "SH-2" } });

            _api.DeletePackage(new DeletePackageRequest { ApiKey = Key, DocumentId = "SO-L5", ShipmentNumber = "SH-1", PackageNumber = "P1" });
            await _api.DeleteShipmentAsync(new DeleteShipmentRequest { ApiKey = Key, DocumentId = "SO-L5", ShipmentNumber = "SH-2" });

            var shipment = (await _api.QueryShipmentsAsync(new QueryShipmentsRequest { ApiKey = Key, DocumentId = "SO-L5" })).Shipments.Single();
            Assert.Equal("SH-1", shipment.Number);
            Assert.Equal(new[] { "T2" }, shipment.Packages.Select(p => p.TrackingNumber));
        }

        [Fact]
        public async Task L6_fees()
        {
            var request = new BaseRequestViewModel { ApiKey = Key };
            // Fees start enabled from the seed. Deleting the credit card fee turns them off, and
            // setting a flat ACH fee of 1.5 turns them on again.
            Assert.True(_api.AreFeesEnabled(request).AreFeesEnabled);
            _api.DeleteFee(new DeleteFeeRequestViewModel { ApiKey = Key, CompanyId = Company, PaymentType = "CreditCard" });
            Assert.False((await _api.AreFeesEnabledAsync(request)).AreFeesEnabled);
            await _api.SetFeeAsync(new SetFeeRequestViewModel { ApiKey = Key, CompanyId = Company, PaymentType = "Ach", FeeFlat = 1.5m });
            Assert.True(_api.AreFeesEnabled(request).AreFeesEnabled);
        }

        [Fact]
        public void L7_card_bin_lookup()
        {
            // Both BINs come from the seed: one is answered as credit, the other as debit.
            Assert.Equal(CardType.Credit, _api.GetBinInformation(new CardBinRequestViewModel { Bin = "41111122" }).Type);
            Assert.Equal(CardType.Debit, _api.GetBinInformation(new CardBinRequestViewModel { Bin = "40000512" }).Type);
        }

        [Fact]
        public async Task L8_failed_or_unreadable_answer_raises_OnError_and_throws()
        {
            ClientApiException reported = null;
            // The handler captures what OnError reports, so the test can check it is the same
            // instance the call throws.
            _api.OnError += (sender, error) => reported = error;

            // The seeded "Prepaid" is no CardType the library knows: the answer can't be read.
            var unreadable = Assert.Throws<ClientApiException>(() => _api.GetBinInformation(new CardBinRequestViewModel { Bin = "22210012" }));
            Assert.Same(unreadable, reported);
            // The exception carries the raw request, holding the BIN, and the raw answer, holding
            // the value that couldn't be read.
            Assert.Contains("22210012", unreadable.RawRequest);
            Assert.Contains("\"type\":\"Prepaid\"", unreadable.RawResponse);

            // Nothing listens on a port just freed: the request fails.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // This separate client points at the freed port, and its own OnError handler writes to
            // the same variable.
            var offline = new ClientApi($"http://127.0.0.1:{port}/api", new JsonProvider());
            offline.OnError += (sender, error) => reported = error;
            var request = new QueryCustomerRequestViewModel { ApiKey = Key, CompanyCode = Company, CustomerCode = "C9" };
            // No answer was received, so RawResponse is null, while RawRequest still holds the
            // customer code.
            void Reported(ClientApiException failed)
            {
                Assert.Same(failed, reported);
                Assert.Contains("C9", failed.RawRequest);
                Assert.Null(failed.RawResponse);
            }

            // Both the sync and the async call must report through OnError and throw.
            Reported(Assert.Throws<ClientApiException>(() => offline.QueryCustomer(request)));
            Reported(await Assert.ThrowsAsync<ClientApiException>(() => offline.QueryCustomerAsync(request)));
        }

        [Fact]
        public async Task Calls_leave_no_connection_open()
        {
            // Five rounds of one sync and one async call send ten requests to the server.
            for (int i = 0; i < 5; i++)
            {
                _api.GetBinInformation(new CardBinRequestViewModel { Bin = "41111122" });
                await _api.AreFeesEnabledAsync(new BaseRequestViewModel { ApiKey = Key });
            }
            // Only established connections to the server's port count; sockets in other states,
            // such as closing, don't fail the test.
            Assert.DoesNotContain(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections(),
                c => c.RemoteEndPoint.Port == _port && c.State == TcpState.Established);
        }

        [Fact]
        public void Error_answers_wrong_key_not_found_customer_exists()
        {
            // A wrong key gives status 20000 with class 2 in the response, not an exception.
            var wrongKey = _api.QueryShipments(new QueryShipmentsRequest { ApiKey = "wrong", DocumentId = "SO-L5" });
            Assert.Equal((20000m, 2), (wrongKey.StatusCode, wrongKey.StatusClassCode));

            // A random guid matches no order, which gives 30003 and "Item not found".
            var notFound = _api.QuerySalesOrder(new QueryRequestVm { ApiKey = Key, SoGuid = Guid.NewGuid().ToString() });
            Assert.Equal((30003m, "Item not found"), (notFound.StatusCode, notFound.ErrorMessage));

            var create = new CreateCustomerRequestViewModel { ApiKey = Key, Customer = new FullCustomerVm { CompanyCode = Company, ErpId = "C5" } };
            // The first create succeeds with 10000. Repeating it with the same company and ERP ID
            // gives 50005.
            Assert.Equal(10000m, _api.CreateCustomer(create).StatusCode);
            Assert.Equal(50005m, _api.CreateCustomer(create).StatusCode);
        }
    }
}
