/*
 * Lists payments that a remote payment API reports as not yet retrieved and turns each selected
 * one into ERP documents. The Payments view delegate posts a query to the API, converts each JSON
 * payment into view models, and keeps each unretrieved one as a held CTPPayment row in the
 * processing grid. For each processed row, the delegate set up in the constructor first creates
 * surcharge AR invoices, which lowers the row's Amount. It then either stamps authorized amounts
 * on sales orders or creates, applies and releases an AR payment. Each successful path ends by
 * reporting the payment back as retrieved through CtpAcumatica.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Zaldetia.ClickToPay.Api.Client.ViewModels;
using JalleLia.DAC;
using Newtonsoft.Json.Linq;
using RestSharp;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.AR;
using PX.Objects.CA;
using PX.Objects.CM;
using PX.Objects.CR;
using PX.Objects.IN;
using PX.Objects.SO;
using CTPPayment = JalleLia.DAC.CTPPayment;

namespace JalleLia
{
    public partial class CTPPaymentProcess : PXGraph<CTPPaymentProcess>
    {
        /// <summary>
        /// Setup record supplying the API key and URL, payment method instance IDs, the
        /// multi-currency flag, the default payment doc type and the surcharge item.
        /// </summary>
        public PXSetup<CTPSetup> setup;

        public PXSelect<ARInvoice> invoices;

        /// <summary>
        /// Processing grid; its rows are produced by the Payments() delegate below rather than read
        /// from the database.
        /// </summary>
        public PXProcessing<CTPPayment> payments;

        /// <summary>
        /// Current company ID as a string, sent as companyId in the query body so the API returns
        /// only this company's payments.
        /// </summary>
        public String CompanyID => PX.Data.Update.PXInstanceHelper.CurrentCompany.ToString();

        /// <summary>
        /// View delegate for payments: the rows it places in the cache are held, so the grid shows
        /// them without them being saved to any table.
        /// </summary>
        public IEnumerable Payments()
        {
            var unDownloadedPayments = GetUnDownloadedCTPPayments();
            var paymentsCache = Caches[typeof(CTPPayment)];
            // Rows may be edited (for example MarkDownloaded) but not added by hand.
            paymentsCache.AllowInsert = false;
            paymentsCache.AllowUpdate = true;
            // Once a row is current the cache already holds the loaded rows, so they are returned
            // as they are instead of being added again.
            if (paymentsCache.Current != null)
                return this.payments.Cache.Cached;
            foreach (var jsonPayment in unDownloadedPayments)
            {
                var payment = ConvertJsonPaymentToCtpPayment((JObject) jsonPayment);
                
                // Payments the API flags as retrieved are left out of the grid.
                if (payment.IsMarkedRetrieved)
                    continue;
                // Held status keeps the row in the cache for processing without making it a
                // pending insert.
                paymentsCache.SetStatus(BuildCtpPayment(payment), PXEntryStatus.Held);
            }

            return this.payments.Cache.Cached;
        }

        /// <summary>
        /// Maps one JSON payment to a PaymentViewModelV2. A missing amount or adjustment becomes 0
        /// and a missing or null surcharge becomes decimal.Zero. Each entry of the documents array
        /// becomes a PaymentInvoiceViewModelV2 stored in the base-typed Invoices list, which is
        /// what allows the later casts back to V2 when reading DocumentType.
        /// </summary>
        public static PaymentViewModelV2 ConvertJsonPaymentToCtpPayment(JObject jsonPayment)
        {
            var payment = new PaymentViewModelV2
            {
                AccountName = ((string) jsonPayment["accountName"]),
                Amount = (decimal) (jsonPayment["amount"] ?? 0.0),
                GarmenixTransactionId = ((string) jsonPayment["garmenixTransactionId"]),
                BankAccountType = ((string) jsonPayment["bankAccountType"]),
                CcBrand = ((string) jsonPayment["ccBrand"]),
                CcLast4 = ((string) jsonPayment["ccLast4"]),
                CcTypeCode = ((string) jsonPayment["ccTypeCode"]),
                CcTypeName = ((string) jsonPayment["ccTypeName"]),
                CompanyId = ((string) jsonPayment["companyId"]),
                Currency = ((string) jsonPayment["currency"]),
                CustomerId = ((string) jsonPayment["customerId"]),
                Date = ((string) jsonPayment["date"]),
                Adjustment = (decimal)(jsonPayment["adjustment"] ?? 0.0),
                Flags = ((long) jsonPayment["flags"]),
                IsMarkedRetrieved = (bool) (jsonPayment["isMarkedRetrieved"] ?? false),
                Id = ((string) jsonPayment["id"]),
                MaskedBankAccountNumber = ((string) jsonPayment["maskedBankAccountNumber"]),
                MaskedCcNumber = ((string) jsonPayment["maskedCcNumber"]),
                MaskedBankRoutingNumber = ((string) jsonPayment["maskedBankRoutingNumber"]),
                PaymentType = ((string) jsonPayment["paymentType"]),
                TransType = ((string) jsonPayment["transactionType"]),
                Invoices = new List<PaymentInvoiceViewModel>()
            };
            // The nullable cast lets an absent or null surcharge fall back to zero instead of
            // failing the conversion.
            payment.Surcharge = ((decimal?)(jsonPayment["surcharge"]) ?? decimal.Zero);
            // Each document's documentId is treated downstream as an invoice RefNbr or a sales
            // order number, depending on documentType.
            foreach (var document in jsonPayment["documents"])
            {
                var paymentInvoice = new PaymentInvoiceViewModelV2
                {
                    Amount = (decimal)(document["amount"] ?? 0.0),
                    InvoiceId = (string)document["documentId"],
                    RemainingBalance = (decimal)(document["remainingBalance"] ?? 0.0),
                    DocumentType = (string)document["documentType"]
                };

                // Per-document surcharge, read the same way as the payment-level one;
                // CreateARInvoiceForSurcharge bills it when it is above zero.
                paymentInvoice.Surcharge = ((decimal?)(document["surcharge"]) ?? decimal.Zero);
              
                payment.Invoices.Add(paymentInvoice);
            }

            return payment;
        }

      
        /// <summary>
        /// Both values are null while no setup record is current, and then the request URL and
        /// apiKey are built from empty text.
        /// </summary>
        private string ApiKeyCtp => setup.Current?.CtpApiKey;
        private string ApiEndpointCtp => setup.Current?.CtpUrl;

        /// <summary>
        /// Posts the query and returns the payments array from the JSON reply; the body asks only
        /// for payments not yet retrieved and includes sales-order documents.
        /// </summary>
        private JArray GetUnDownloadedCTPPayments()
        {
            var client = new RestClient($"{ApiEndpointCtp}/payments/queryAll")
            {
                Timeout = -1
            };
            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/json");
            // The JSON body is built by string concatenation, with the API key and company ID
            // inserted directly between quotes.
            request.AddParameter("application/json", "{\n\t\"apiKey\": \"" + ApiKeyCtp + "\",\n\t\"companyId\": \"" + CompanyID + "\",\n\t\"notRetrievedOnly\": true,\n\"includeSalesOrders\": true\n}", ParameterType.RequestBody);
            var response = client.Execute(request);
            Console.WriteLine(response.Content);
            // JObject.Parse throws if the reply content is not a JSON object.
            JObject jsonResponse = JObject.Parse(response.Content);
            // The cast yields null when the reply has no payments property.
            var payments = (JArray) jsonResponse["payments"];
            return payments;
        }

        /// <summary>
        /// Builds the grid row for one payment. The customer label is "AcctCD:AcctName", or the
        /// literal text "null" when no customer matches.
        /// </summary>
        public CTPPayment BuildCtpPayment(PaymentViewModelV2 payment)
        {
            Customer customer =
                PXSelect<Customer, Where<Customer.bAccountID, Equal<Required<Customer.bAccountID>>>>
                        .Select(this, payment.CustomerId)
                        .FirstOrDefault();
            // When the date does not parse, paymentDate keeps default(DateTime), which is
            // DateTime.MinValue.
            DateTime.TryParse(payment.Date, out DateTime paymentDate);
            
            // int.Parse throws for a customer ID that is not numeric, so such a payment fails
            // while the grid is loading.
            return new CTPPayment
            {
                CustomerID = int.Parse(payment.CustomerId),
                Customer = customer == null ? "null" : $"{customer.AcctCD}:{customer.AcctName}",
                Amount = payment.Amount,
                Description = $"Payment:{payment.Id}",
                Id = payment.Id,
                GarmenixTransactionID = payment.GarmenixTransactionId,
                Currency = payment.Currency,
                PaymentDate = paymentDate,
                Invoices = InvoicesAsSpaceDelimitedString(payment),
                MarkDownloaded = false,
                TransType = payment.TransType
            };
        }

        /// <summary>
        /// Joins the document IDs, each followed by one space, so the result has a trailing space.
        /// Text over 100 characters is cut to its first 96 and gets "...", 99 in all. Example: 20
        /// five-character IDs give 120 characters, which become 96 plus "...".
        /// </summary>
        private static string InvoicesAsSpaceDelimitedString(PaymentViewModel payment)
        {
            var invoices = payment.Invoices.Select(x => x.InvoiceId);
            StringBuilder sb = new StringBuilder();
            const int maxLength = 100;
            const char delimiter = ' ';
            foreach (string s in invoices) sb.AppendFormat("{0}{1}", s,delimiter);
            var result = sb.ToString();
            if (result.Length > maxLength) result = result.Substring(0, maxLength-4) + "...";

            return result;
        }


        /// <summary>
        /// Created on first use and then reused for the life of this graph instance.
        /// </summary>
        private CTPAcumatica _ctpAcumatica;

        /// <summary>
        /// Backed by a separate, plain PXGraph instance; every MarkPaymentRetrieved call in this
        /// class goes through it.
        /// </summary>
        public CTPAcumatica CtpAcumatica =>
            _ctpAcumatica ?? (_ctpAcumatica = CTPAcumatica.Create(CreateInstance<PXGraph>()));

        /// <summary>
        /// Registers the per-row processing delegate, which gets fresh sales order and AR invoice
        /// entry graphs for each payment.
        /// </summary>
        public CTPPaymentProcess()
        {
            payments.SetProcessCaption("Process Payments");
            payments.SetProcessAllCaption("Process All Payments");
            payments.SetProcessDelegate<CTPPaymentProcess>((ctpPaymentGraph, payment) =>
            {
                var soMaintGraph = CreateInstance<SOOrderEntry>();
                var arInvoiceEntry = CreateInstance<ARInvoiceEntry>();
                // Clears the processing graph's caches so state left from the previous row is not
                // carried into this one.
                ctpPaymentGraph.Clear();
                // Must run before ProcessPayment: it subtracts billed surcharges from
                // payment.Amount, which CreatePayment uses as the payment amount. Example: a
                // 103.00 payment with a 3.00 surcharge posts as 100.00.
                ctpPaymentGraph.CreateARInvoiceForSurcharge(payment, arInvoiceEntry);
                ctpPaymentGraph.ProcessPayment(payment, soMaintGraph);
            });
            var s = setup.Current;
        }

        /// <summary>
        /// Sends Auth payments to the sales order path and every other TransType to CreatePayment.
        /// Only Capture passes invoiceList; when that list is null, CreatePayment applies the
        /// documents listed by the API. Elapsed seconds are traced at the end.
        /// </summary>
        public void ProcessPayment(CTPPayment payment, SOOrderEntry soMaintGraph, List<ARInvoice> invoiceList = null)
        {
            PXTrace.WriteInformation(CTPMessages.Processing_0_, payment);
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            switch (payment.TransType)
            {
                // An authorization creates no AR payment; it only records the authorized amount on
                // the sales orders.
                case "Auth":
                    MarkDocumentWithAuthAmount(payment, soMaintGraph);
                    break;
                case "Capture":
                    CreatePayment(payment, invoiceList);
                    break;
                default:
                    CreatePayment(payment);
                    break;
            }
            stopwatch.Stop();
            PXTrace.WriteInformation(CTPMessages.Payment_0_FinishedIn_1_Seconds, payment.GarmenixTransactionID,
                stopwatch.Elapsed.TotalSeconds);
        }

        /// <summary>
        /// Fetches the payment again from the API and treats each document ID as a sales order
        /// number, looked up by number alone with the first match taken. Each order is updated and
        /// persisted on its own, so orders saved before a failure stay saved.
        /// </summary>
        private void MarkDocumentWithAuthAmount(CTPPayment payment, SOOrderEntry soMaintGraph)
        {
            var paymentObject = GetPaymentRecord(payment.Id);
            foreach (var paymentInvoiceViewModel in paymentObject.Invoices)
            {
                SOOrder soOrder =
                    SelectFrom<SOOrder>
                            .Where<SOOrder.orderNbr.IsEqual<P.AsString>>.View
                            .Select(soMaintGraph, paymentInvoiceViewModel.InvoiceId).FirstOrDefault();
                var ctpSoOrderExtension = soOrder.GetExtension<CTPSOOrderExt>();
                soMaintGraph.CurrentDocument.Current = soOrder;
                ctpSoOrderExtension.UsrCTPAuthAmount = paymentInvoiceViewModel.Amount;
                ctpSoOrderExtension.UsrCTPAuthTransactionID = payment.GarmenixTransactionID;
                ctpSoOrderExtension.UsrAuthCtpPaymentId = payment.Id;

                soMaintGraph.CurrentDocument.Update(soOrder);
                // Persisting inside the loop saves one order at a time.
                soMaintGraph.Persist();
            }
            // Reached only after every order has been saved; if one fails, the payment is not
            // reported as retrieved and the query can return it again.
            CtpAcumatica.MarkPaymentRetrieved(long.Parse(paymentObject.Id));
        }
        
        /// <summary>
        /// Creates, applies, saves and releases an AR payment for one grid row. Document data comes
        /// from a fresh API fetch, while the amount comes from the row after the surcharge
        /// deduction.
        /// </summary>
        private void CreatePayment(CTPPayment paymentData, List<ARInvoice> invoiceList = null)
        {
           
            var payment = GetPaymentRecord(paymentData.Id);
            try
            {
                var arPaymentEntry = CreateInstance<ARPaymentEntry>();
                var pmInstanceId = setup.Current.CCPaymentMethod;
                // A non-empty bank account type means the ACH payment method instance is used
                // instead of the credit card one.
                if (!string.IsNullOrEmpty(payment.BankAccountType)) pmInstanceId = setup.Current.ACHPaymentMethod;
                var bankPaymentMethod = GetBankingPaymentMethod(pmInstanceId);
                // Throws unless the resolved method is the cash/check type.
                MakeSurePaymentMethodIsCompatible(bankPaymentMethod);
               
                // The payment is put on hold = false so that the release step below can act on it
                // right after saving.
                var paymentCreated = new ARPayment
                {
                    CustomerID = int.Parse(payment.CustomerId),
                    CuryOrigDocAmt = paymentData.Amount,
                    PaymentMethodID = bankPaymentMethod.PaymentMethodID,
                    ExtRefNbr = payment.Id,
                    DocDesc = $"GarmenixTran:{payment.GarmenixTransactionId}",
                    Hold = false,
                    DocType = setup.Current.DefaultImportType
                };
                // In multi-currency mode the cash account is chosen by matching the payment
                // currency; otherwise the graph's defaulting supplies it.
                if (setup.Current.IsMultiCurrency == true)
                {
                    paymentCreated.CashAccountID = GetMultiCurCashAcctID(arPaymentEntry,
                        bankPaymentMethod.PaymentMethodID, paymentData.Currency);
                }

                // Gives the graph a current payment method before the insert, so defaulting during
                // Insert can use it.
                if (arPaymentEntry.paymentmethod.Current == null)
                    arPaymentEntry.paymentmethod.Current = bankPaymentMethod;
                var inserted = arPaymentEntry.CurrentDocument.Insert(paymentCreated);
                // A null cash account after insert means defaulting found no account for this
                // method, so processing stops before anything is saved.
                if (inserted.CashAccountID == null)
                    throw new PXException(
                        CTPMessages.TheClickToPayProcessorWasUnableToCreateAPayment,
                        bankPaymentMethod.PaymentMethodID);
                // The project is filled in before documents are applied and the payment is saved.
                inserted = MakeSurePaymentHasAProjectId(inserted, arPaymentEntry);
                // An explicit invoice list takes priority; otherwise documents come from the API
                // payment record.
                arPaymentEntry = invoiceList == null
                    ? AddDocumentsFromCTPPaymentObject(payment, arPaymentEntry)
                    : AddAppliedDocumentsFromInvoiceList(arPaymentEntry, invoiceList);
                // The payment is saved before Release is pressed; a failure in Release therefore
                // leaves the saved payment in place.
                arPaymentEntry.Persist();
                PXTrace.WriteInformation(CTPMessages._0_WasGeneratedAndSaved, new object[] {inserted.RefNbr});
                PXTrace.WriteInformation(CTPMessages.PaymentWrittenToSystem_0_ProceedingToMarkClickToPayAsPaid,
                    payment.GarmenixTransactionId);

                // Release is looked up by action name on the payment entry graph.
                var releaseAction = arPaymentEntry.Actions["Release"];
                releaseAction.Press();
                // The payment is reported as retrieved last, so any earlier failure leaves it
                // listed by the next query.
                CtpAcumatica.MarkPaymentRetrieved(long.Parse(payment.Id));
            }
            catch (Exception exception)
            {
                PXTrace.WriteInformation(
                    CTPMessages.AnExceptionOccuredWhenAttemptingToProcessPaymentToDB__Transaction_0__Message_1_,
                    payment.GarmenixTransactionId, exception.Message);
                // On failure the payment is reported as retrieved only when the row's
                // MarkDownloaded flag is true; otherwise the API keeps listing it.
                if (paymentData.MarkDownloaded == true)
                {
                    CtpAcumatica.MarkPaymentRetrieved(long.Parse(payment.Id));
                }

                // Rethrowing lets the processing framework mark this row as failed.
                throw;
            }
        }

        /// <summary>
        /// Applies each given invoice for its whole DocBal, using 0 when DocBal is null. The first
        /// failed insert stops the loop with an exception.
        /// </summary>
        private static ARPaymentEntry AddAppliedDocumentsFromInvoiceList(ARPaymentEntry arPaymentEntry,
            IEnumerable<ARInvoice> invoiceList)
        {
            foreach (var invoice in invoiceList)
            {
                // Only the reference number and amount are set; the rest of the application is
                // left to the graph's defaulting.
                var aradjust = new ARAdjust
                {
                    AdjdRefNbr = invoice.RefNbr,
                    CuryAdjgAmt = invoice.DocBal ?? 0.0m
                };
                var insertedAdjust = arPaymentEntry.Adjustments.Insert(aradjust);
                if (insertedAdjust == null)
                {
                    throw new PXException(CTPMessages.TheARAdjustRecordFailedToInsertIntoTheAdjustmentsView);
                }
            }

            return arPaymentEntry;
        }

        /// <summary>
        /// Applies each API document by type. Non-order documents become AR applications for the
        /// API amount. Completed sales orders are applied through their released invoices. Open
        /// orders become sales order applications. A document's amount is used as given, with no
        /// check against the payment total.
        /// </summary>
        private static ARPaymentEntry AddDocumentsFromCTPPaymentObject(PaymentViewModel paymentFromCtp,
            ARPaymentEntry arPaymentEntry)
        {
            foreach (var invoice in paymentFromCtp.Invoices)
            {
                // The cast holds because ConvertJsonPaymentToCtpPayment fills Invoices with
                // PaymentInvoiceViewModelV2 objects.
                var document = (PaymentInvoiceViewModelV2) invoice;
                if (document.DocumentType != CTPMessages.SalesOrder)
                {
                    var aradjust = new ARAdjust
                    {
                        AdjdRefNbr = invoice.InvoiceId,
                        CuryAdjgAmt = invoice.Amount
                    };
                    var insertedAdjust = arPaymentEntry.Adjustments.Insert(aradjust);
                    if (insertedAdjust == null)
                    {
                        throw new PXException(CTPMessages.TheARAdjustRecordFailedToInsertIntoTheAdjustmentsView);
                    }
                }
                else
                {
                    var soNbr = document.InvoiceId;
                    //Get The SO
                    if (IsSoComplete(soNbr))
                    {
                        // Failures in this block are caught below, so a completed order whose
                        // invoices cannot be matched leaves the payment without applications for
                        // that order.
                        try
                        {
                            PXTrace.WriteInformation("The SO indicates it is complete: Looking for invoices to apply");
                            var invoices = GetInvoicesFromSo(soNbr);
                            // Sum over an empty list is 0, so an order with no open released
                            // invoices matches only a document amount of 0.
                            var totalBalance = invoices.Sum(x => x.CuryDocBal);
                            // Amounts must match exactly. Example: balances of 60 and 40 match a
                            // document amount of 100 and give two applications; a document amount
                            // of 90 throws and is caught below.
                            if (totalBalance != document.Amount)
                                throw new PXException(CTPMessages.PaymentAmountDoesNotMatchSumOfInvoices,
                                    document.Amount,
                                    totalBalance);

                            foreach (var invoiceData in invoices)
                            {
                                var aradjust = new ARAdjust
                                {
                                    AdjdRefNbr = invoiceData.RefNbr,
                                    CuryAdjgAmt = invoiceData.CuryDocBal ?? 0.0m
                                };
                                var insertedAdjust = arPaymentEntry.Adjustments.Insert(aradjust);
                                if (insertedAdjust == null)
                                {
                                    throw new PXException(CTPMessages.TheARAdjustRecordFailedToInsertIntoTheAdjustmentsView);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Applications inserted before the failure stay in the cache; the
                            // trace records the error and that manual application is expected.
                            PXTrace.WriteError(e);
                            PXTrace.WriteInformation(
                                "A SO indicates it is complete but there was an issue in determining the invoices to be applied to the document. So, We will download the payment without applications and let the user apply the applications manaully");
                        }
                    }
                    else
                    {
                        // An order not yet completed takes the payment as a sales order
                        // application for the document amount; a failure here is not caught
                        // locally and fails the whole payment.
                        var soAdjust = new SOAdjust
                        {
                            AdjdOrderNbr = soNbr,
                            CuryAdjdAmt = document.Amount
                        };
                        var insertedSoAdjust = arPaymentEntry.SOAdjustments.Insert(soAdjust);

                        if (insertedSoAdjust == null)
                        {
                            throw new PXException(CTPMessages.TheARAdjustRecordFailedToInsertIntoTheAdjustmentsView);
                        }
                    }
                }
            }

            return arPaymentEntry;
        }

        /// <summary>
        /// Looks the order up by number alone in a new sales order graph and compares its status
        /// with Completed.
        /// </summary>
        private static bool IsSoComplete(string soNbr)
        {
            var soGraph = CreateInstance<SOOrderEntry>();
            SOOrder soOrder =
                SelectFrom<SOOrder>
                        .Where<SOOrder.orderNbr.IsEqual<P.AsString>>.View
                        .Select(soGraph, soNbr).FirstOrDefault();
            return soOrder.Status == SOOrderStatus.Completed;
        }

        /// <summary>
        /// Finds released invoices that have lines billed from the given order and still have a
        /// positive balance.
        /// </summary>
        public static List<ARInvoice> GetInvoicesFromSo(string orderNbr)
        {
            // The join returns one row per invoice line, so grouping by RefNbr keeps a single
            // invoice per number. Example: an invoice with three lines from the order appears
            // three times and is kept once.
            return PXSelectJoin<ARInvoice,
                    LeftJoin<ARTran, On<ARTran.tranType, Equal<ARInvoice.docType>,
                        And<ARTran.refNbr, Equal<ARInvoice.refNbr>>>>,
                    Where<ARTran.sOOrderNbr, Equal<Required<ARTran.sOOrderNbr>>,
                        And<ARInvoice.released, Equal<True>>>>
                .Select(CreateInstance<PXGraph>(), orderNbr).FirstTableItems
                .Where(invoice => invoice.CuryDocBal > 0m)
                .GroupBy(invoice => invoice.RefNbr).Select(group => group.First())
                .ToList();
        }

        /// <summary>
        /// Fetches the payment by ID through CTPProcessAuthorizations and converts it; returns null
        /// when the fetch returns null.
        /// </summary>
        private PaymentViewModel GetPaymentRecord(string paymentId)
        {
            var paymentJObject = CTPProcessAuthorizations.GetPaymentFromCtp(paymentId, setup.Current);
            return paymentJObject == null ? null : ConvertJsonPaymentToCtpPayment(paymentJObject);
        }

        /// <summary>
        /// Returns the record unchanged when a project is already set. Otherwise it sets ProjectID
        /// to 0 and passes the record through the graph's Update, returning the updated copy that
        /// the caller must use from then on.
        /// </summary>
        private static ARPayment MakeSurePaymentHasAProjectId(ARPayment payment, ARPaymentEntry arPaymentEntry)
        {
            if (payment.ProjectID != null)
                return payment;
            payment.ProjectID = 0;
            payment = arPaymentEntry.CurrentDocument.Update(payment);

            return payment;
        }

        /// <summary>
        /// The payment method's type must equal CTPConstants.CashOrCheckCode, or processing stops
        /// with a message.
        /// </summary>
        private static void MakeSurePaymentMethodIsCompatible(PaymentMethod bankPaymentMethod)
        {
            if (bankPaymentMethod.PaymentType != CTPConstants.CashOrCheckCode)
            {
                throw new PXException(CTPMessages.TheBankingPaymentMethodCannotBeOtherThanCashCheckWhenUsingClickToPay);
            }
        }

        /// <summary>
        /// Resolves the payment method instance, then finds the customer's active payment method of
        /// that method ID. SingleOrDefault throws if more than one row matches.
        /// </summary>
        private int? GetCustomerPaymentMethodPMInstanceID(int? bankingPaymentMethodPmInstanceId, int? bAccountID)
        {
            var bankingPaymentMethod = GetBankingPaymentMethod(bankingPaymentMethodPmInstanceId);

            CustomerPaymentMethod cpmRow = PXSelect<CustomerPaymentMethod,
                Where<CustomerPaymentMethod.paymentMethodID, Equal<Required<CustomerPaymentMethod.paymentMethodID>>,
                    And<CustomerPaymentMethod.isActive, Equal<Required<CustomerPaymentMethod.isActive>>,
                        And<CustomerPaymentMethod.bAccountID, Equal<Required<CustomerPaymentMethod.bAccountID>>>>>>
                .Select(this, bankingPaymentMethod.PaymentMethodID, true, bAccountID).SingleOrDefault();

            return cpmRow.PMInstanceID;
        }

        /// <summary>
        /// Looks up the payment method by pMInstanceID and returns the first match, or null when
        /// none matches.
        /// </summary>
        private PaymentMethod GetBankingPaymentMethod(int? bankingPaymentMethodPmInstanceId)
        {
            PaymentMethod bankingPaymentMethod =
                PXSelect<PaymentMethod,
                        Where<PaymentMethod.pMInstanceID, Equal<Required<PaymentMethod.pMInstanceID>>>>
                        .Select(this, bankingPaymentMethodPmInstanceId).FirstOrDefault();
      
            return bankingPaymentMethod;
        }

        /// <summary>
        /// Finds a payment method account that is enabled for AR and whose joined cash account has
        /// the given currency, using the first row found. It throws when none exists, naming the
        /// currency and method.
        /// </summary>
        private static int? GetMultiCurCashAcctID(ARPaymentEntry graph, string paymentMethodID, string currency)
        {
            PaymentMethodAccount account = PXSelectJoin<PaymentMethodAccount,
                    LeftJoin<CashAccount, On<CashAccount.cashAccountID, Equal<PaymentMethodAccount.cashAccountID>>>,
                    Where<PaymentMethodAccount.paymentMethodID, Equal<Required<PaymentMethodAccount.paymentMethodID>>,
                        And<PaymentMethodAccount.useForAR, Equal<True>,
                        And<CashAccount.curyID, Equal<Required<CashAccount.curyID>>>>>>
                .Select(graph, paymentMethodID, currency);

            return account?.CashAccountID
                ?? throw new PXException(CTPMessages.CashAccountNotFoundForCurrentCurrency, currency, paymentMethodID);
        }
       
        /// <summary>
        /// Fetches the payment again and, for each document with a surcharge above zero, creates a
        /// surcharge invoice and lowers payment.Amount by that surcharge. The lowered amount on the
        /// row is what CreatePayment later posts.
        /// </summary>
        private void CreateARInvoiceForSurcharge(CTPPayment payment, ARInvoiceEntry arInvoiceEntry)
        {
            PXTrace.WriteInformation(CTPMessages.Processing_Surcharge_Invoice_For_0,payment.Invoices);
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            var paymentObject = CTPProcessAuthorizations.GetPaymentFromCtp(payment.Id, setup.Current);
            var paymentData = ConvertJsonPaymentToCtpPayment(paymentObject);
            foreach (var invoice in paymentData.Invoices)
            {
                // Cast to reach DocumentType and the V2 Surcharge; it holds for lists built by
                // ConvertJsonPaymentToCtpPayment.
                var document = (PaymentInvoiceViewModelV2)invoice;
                var surchargeAmount = invoice.Surcharge;

                if (surchargeAmount > decimal.Zero)
                {
                    // The check runs only when a surcharge is due, so setups without a surcharge
                    // item still process payments that carry no surcharge.
                    if (setup.Current?.CtpSurchargeItemID is null)
                    {
                        PXTrace.WriteError(CTPMessages.SurchargeItemNotConfigured);
                        throw new PXException(CTPMessages.SurchargeItemNotConfigured);
                    }

                    CreateARInvoice(document.InvoiceId, payment.CustomerID, document.Surcharge,
                        document.DocumentType,
                        arInvoiceEntry, paymentData.Currency, payment.Id);
                    // Deducted even when CreateARInvoice returns early for an existing surcharge
                    // invoice, so a retried payment still posts without the surcharge.
                    payment.Amount = payment.Amount - surchargeAmount;
                }
                else
                {
                    PXTrace.WriteInformation(CTPMessages.SurchargeAmountForDocument_0_IsLessThanOrEqualToZero,
                        invoice.InvoiceId);
                }
                
                
            }
            stopwatch.Stop();
            
            PXTrace.WriteInformation(CTPMessages.SurchargeInvoiceForTransactionID_0_WithDocumentNumber_1_FinishedIn_2_Seconds,payment.GarmenixTransactionID,payment.Invoices, stopwatch.Elapsed.TotalSeconds);
        }

        /// <summary>
        /// Creates one surcharge invoice for a payment/document pair and saves it. The invoice
        /// carries the payment ID as InvoiceNbr, the source document number in UsrCTPDocRefNbr, a
        /// single line of the surcharge item and the source document's payment method.
        /// </summary>
        private void CreateARInvoice(string documentNbr, int? customerId, decimal? surchargeAmount, string documentType,
            ARInvoiceEntry arInvoiceEntry, string currency, string paymentId)
        {

            var qty = 1;
            // An existing invoice with this payment ID and document number ends the call, so
            // reprocessing does not create a second surcharge invoice for the same pair.
            if (PXSelect<ARInvoice, Where<ARInvoice.invoiceNbr, Equal<Required<ARInvoice.invoiceNbr>>,
                    And<CTPARInvoiceExt.usrCTPDocRefNbr, Equal<Required<CTPARInvoiceExt.usrCTPDocRefNbr>>>>>
                    .Select(this, paymentId, documentNbr).Count > 0)
                return;
            // Payment method comes from the source sales order or invoice, and is null for other
            // document types.
            var paymentMethod = GetDocumentPaymentMethod(documentNbr, documentType);
            // Discount and due dates are set 30 days from now.
            var arInvoice = new ARInvoice
            {
                CustomerID = customerId,
                PaymentMethodID = paymentMethod,
                DocDesc = "ClickToPay Surcharge Invoice",
                InvoiceNbr = paymentId,
                DiscDate = DateTime.Now.AddDays(30),
                DueDate = DateTime.Now.AddDays(30)
            };
            var inserted = arInvoiceEntry.CurrentDocument.Insert(arInvoice);
            // Currency is set after insert and pushed back through Update so the graph's currency
            // handling runs.
            if (inserted != null && setup.Current.IsMultiCurrency == true)
            {
                inserted.CuryID = currency;
                arInvoiceEntry.CurrentDocument.Update(inserted);
            }
            // A null RefNbr means the insert did not produce a document.
            if (inserted?.RefNbr == null)
            {
                PXTrace.WriteError(CTPMessages.TheARInvoiceRecordFailedToInsertIntoTheARInvoiceView);
                throw new PXException(CTPMessages.TheARInvoiceRecordFailedToInsertIntoTheARInvoiceView);
            }
            //Create the ARTran
            var arTran = new ARTran
            {
                RefNbr = inserted.RefNbr,
                InventoryID = setup.Current?.CtpSurchargeItemID,
                Qty = qty,
                CuryUnitPrice = surchargeAmount,
                ManualPrice = true,
            };
            // One surcharge-item line with quantity 1 and ManualPrice set, so the surcharge stays
            // the unit price. Example: a 3.50 surcharge gives a single 3.50 line.
            var tran = arInvoiceEntry.Transactions.Insert(arTran);
            if (tran == null)
            {
                PXTrace.WriteError(CTPMessages.TheARInvoiceRecordFailedToInsertIntoTheARTranView);
                throw new PXException(CTPMessages.TheARInvoiceRecordFailedToInsertIntoTheARTranView);
            }
            // The document number is written to the extension of the current invoice before
            // saving; the duplicate check above relies on it.
            var ctpArInvoiceExt = arInvoiceEntry.CurrentDocument.Current.GetExtension<CTPARInvoiceExt>();
            ctpArInvoiceExt.UsrCTPDocRefNbr = documentNbr;
            arInvoiceEntry.Persist();
        }

        /// <summary>
        /// Reads the payment method from the sales order (by order number) or the AR invoice (by
        /// RefNbr) that the document refers to.
        /// </summary>
        private string GetDocumentPaymentMethod(string documentNbr, string documentType)
        {
            string paymentMethod = null;
            // Any other document type falls through and returns null.
            switch (documentType)
            {
                case CTPMessages.SalesOrder:
                    paymentMethod = ((SOOrder)PXSelectReadonly<SOOrder,
                            Where<SOOrder.orderNbr, Equal<P.AsString>>>
                            .Select(this, documentNbr).FirstOrDefault()).PaymentMethodID;
                    break;
                case CTPMessages.Invoice:
                    paymentMethod = ((ARInvoice)PXSelectReadonly<ARInvoice,
                            Where<ARInvoice.refNbr, Equal<P.AsString>>>
                            .Select(this, documentNbr).FirstOrDefault()).PaymentMethodID;
                    break;
            }

            return paymentMethod;
        }
    }
}
