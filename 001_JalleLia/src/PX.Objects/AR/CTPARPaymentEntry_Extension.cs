/*
 * Extends AR payment entry so that released payments are reported to the ClickToPay server as
 * external payments against the invoices and sales orders they were applied to, and voids reverse
 * those reports. Release, the hidden sync action and the release-page and credit-card entry points
 * all gather ARPayment rows, turn their adjustments into LogExternalPaymentRequestViewModel
 * requests and send them, mostly inside PXLongOperation. Invoice requests go through
 * CTPAcumatica's client, and the returned id is saved on the payment. Sales-order payments go
 * through CTPSalesOrderMaint.SendExternalPayment. Endpoint, API key and payment-method checks all
 * come from the CTPSetup record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Zaldetia.ClickToPay.Api.Client.ViewModels;
using JalleLia;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Data.Update;
using PX.Objects.CA;
using PX.Objects.CR;
using PX.Objects.GL;
using PX.Objects.SO;


namespace PX.Objects.AR
{
    
    /// <summary>
    /// Graph extension of ARPaymentEntry; IsActive limits it to the state reported by the
    /// activation flag, and it keeps a lazily created CTPAcumatica instance per extension instance.
    /// </summary>
    public class CTPARPaymentEntry_Extension:PXGraphExtension<ARPaymentEntry>
    {
        public PXSetup<CTPSetup> CTPSetup;
        public PXAction<ARPayment> SyncCTPPayments;

        private CTPAcumatica _ctpAcumatica;

        /// <summary>
        /// Released adjustments of the current payment. Each row is joined to its invoice and, only
        /// when that invoice allows payments by lines, to the applied ARTran line. Rows are read as
        /// [0] adjustment and [1] invoice elsewhere in this extension.
        /// </summary>
        [PXCopyPasteHiddenView]
        public PXSelectReadonly2<ARAdjust,
            LeftJoin<ARInvoice,
                On<ARInvoice.docType, Equal<ARAdjust.adjdDocType>,
                    And<ARInvoice.refNbr, Equal<ARAdjust.adjdRefNbr>>>,
                LeftJoin<ARTran, On<ARInvoice.paymentsByLinesAllowed, Equal<True>,
                    And<ARTran.tranType, Equal<ARInvoice.docType>,
                        And<ARTran.refNbr, Equal<ARInvoice.refNbr>,
                            And<ARTran.lineNbr, Equal<ARAdjust.adjdLineNbr>>>>>>>,
            Where<ARAdjust.adjgDocType, Equal<Optional<ARPayment.docType>>,
                And<ARAdjust.adjgRefNbr, Equal<Optional<ARPayment.refNbr>>,
                    And<ARAdjust.released, Equal<True>>>>> Adjustments_History;
        


        /// <summary>
        /// The framework asks this before loading the extension; the result follows
        /// CTPActivation.IsActivated alone.
        /// </summary>
        public static bool IsActive()
        {
            return JalleLia.CTPActivation.IsActivated;
        }

        public override void Initialize()
        {
            base.Initialize();

            // Reading the setup and hiding the button sit in a try block, so any exception they
            // raise is traced and graph initialisation still goes on.
            try
            {
                var setup = CTPSetup.Current;

                SyncCTPPayments.SetVisible(false);
            }
            catch (Exception err)
            {
                PXTrace.WriteError(err);
                PXTrace.WriteInformation("Exception Occurred Within Initilize Method");
            }

        }

        /// <summary>
        /// Handler for the hidden SyncCTPPayments action; it sends only the current document,
        /// through the same path Release uses.
        /// </summary>
        [PXUIField(DisplayName = "Sync CTP Payments")]
        [PXButton]
        protected IEnumerable syncCTPPayments(PXAdapter adapter)
        {
            var list = new List<ARPayment>(){
                Base.Document.Current
            };
            SendAdjustmentsToClickToPayServer(list);
            return adapter.Get();

        }


        /// <summary>
        /// Created on first use from the base graph and reused afterwards by
        /// ReverseClickToPayCapture.
        /// </summary>
        public CTPAcumatica CtpAcumatica => _ctpAcumatica ?? (_ctpAcumatica = CTPAcumatica.Create(Base));

        /// <summary>
        /// True only for a Void Payment document whose payment method matches one of the two
        /// ClickToPay methods in setup; false when no document is current.
        /// </summary>
        private bool IsClickToPayVoid
    {
        get
        {
            if (Base.CurrentDocument.Current == null)
                return false;
            return Base.CurrentDocument.Current.DocType == ARDocType.VoidPayment
                    && IsPaymentMethodUsedForClickToPay(Base.CurrentDocument.Current);
        }
    }

    /// <summary>
    /// Matches the payment method's PMInstanceID against the setup's CCPaymentMethod and
    /// ACHPaymentMethod. A payment method that is not found yields null, which matches only a setup
    /// field that is also null.
    /// </summary>
    private bool IsPaymentMethodUsedForClickToPay(ARPayment arPayment)
    {
        PaymentMethod paymentMethod = PaymentMethod.PK
                .Find(Base, arPayment.PaymentMethodID);
        int? pMInstanceId = paymentMethod?.PMInstanceID;
        return pMInstanceId == CTPSetup.Current.CCPaymentMethod ||
               pMInstanceId == CTPSetup.Current.ACHPaymentMethod;

    }

        

#region Methods

    public delegate IEnumerable ReleaseDelegate(PXAdapter adapter);

        /// <summary>
        /// Runs the standard release first, so the adjustments are already released when the
        /// returned documents are handed on to the ClickToPay sync.
        /// </summary>
        [PXOverride]
        public IEnumerable Release(PXAdapter adapter, ReleaseDelegate baseMethod)
        {
            IEnumerable list = baseMethod(adapter);
            SendAdjustmentsToClickToPayServer(list);
            return adapter.Get();
        }
     
      

        /// <summary>
        /// Invoices are handled before sales orders. The invoice path may itself start a long
        /// operation or throw while reversing a void.
        /// </summary>
        private void SendAdjustmentsToClickToPayServer(IEnumerable listBaseMethod)
        {
             ProcessExternalPaymentsForInvoices(listBaseMethod);

            ProcessExternalPaymentsForSalesOrders();
    }

        /// <summary>
        /// Casts each PXResult row of the resultset to its SOAdjust part.
        /// </summary>
        private List< SOAdjust> ConvertAdjustmentsToList(PXResultset<SOAdjust> adjustmentsResult)
        {
            return adjustmentsResult.Select(res => (SOAdjust) res).ToList();

        }

        /// <summary>
        /// Filters by AdjgRefNbr alone, so adjustments from any payment doc type that shares this
        /// reference number are returned.
        /// </summary>
        private  List<SOAdjust> GetSoAdjustmentsByAdjgRefNbr(string adjgRefNbr)
        {
            
            PXResultset<SOAdjust> soAdjustments = PXSelect<SOAdjust, Where<SOAdjust.adjgRefNbr, Equal<@P.AsString>>>.Select(Base,adjgRefNbr);
            return ConvertAdjustmentsToList(soAdjustments);
        }

        /// <summary>
        /// The adjustments come from the base graph's SOAdjustments view of the current payment.
        /// For a Void Payment they are replaced by the adjustments of the voided original, looked
        /// up through OrigRefNbr.
        /// </summary>
        private void ProcessExternalPaymentsForSalesOrders()
        {
            var soAdjustments = Base.SOAdjustments.Select().RowCast<SOAdjust>().ToList();
            var orderPayments = GetOrderPayments(soAdjustments);

            // Recomputes the list from the original payment, since those adjustments belong to it
            // and not to the void document.
            if (IsCurrentDocumentAVoidedPaymentType)
            {
                orderPayments = GetOrderPaymentsFromVoidTarget();
            }

            if (orderPayments == null || orderPayments.Count==0)
                return;

            // Voids send every order payment with a zero amount and leave the sync flags
            // unchanged. Other payments send real amounts and then flag their adjustments as
            // synced.
            if (IsCurrentDocumentAVoidedPaymentType)
            {
                ReverseVoidExternalSalesOrderPayment(orderPayments);
            }
            else
            {
                SendExternalSalesOrderPaymentToCtpServer(orderPayments, false);
                UpdateSyncStatusFlag(soAdjustments, orderPayments);
            }
        }

        /// <summary>
        /// Looks up the document named in OrigRefNbr of the current void and builds order payments
        /// from its SO adjustments.
        /// </summary>
        private  List<SoOrderPayments> GetOrderPaymentsFromVoidTarget()
        {
            var origRefNbr = Base.CurrentDocument.Current.OrigRefNbr;
            var soAdjustments = GetSoAdjustmentsByAdjgRefNbr(origRefNbr);
            return GetOrderPayments(soAdjustments);
        }

        private void ReverseVoidExternalSalesOrderPayment(List<SoOrderPayments> orderPayments)
        {
            SendExternalSalesOrderPaymentToCtpServer(orderPayments,true);
        }

        /// <summary>
        /// The API key and endpoint are read from setup before the operation starts, and the
        /// closure captures them. Each order payment becomes one SendExternalPayment call; for
        /// example, a void of a 250.00 payment sends 0 with the same transaction id, order GUID and
        /// date.
        /// </summary>
        private void SendExternalSalesOrderPaymentToCtpServer(List<SoOrderPayments> orderPayments,bool isVoidedExternalPayment=false)
        {
            var apiKey = CTPSetup.Current.CtpApiKey;
            var endPoint = EndPointRoot;
            var soOrderEntry = PXGraph.CreateInstance<SOOrderEntry>();

            PXLongOperation.StartOperation(soOrderEntry, ()=>
            {
                foreach (var payment in orderPayments)
                {
                    decimal amount = payment.Amount;
                    if (isVoidedExternalPayment)
                        amount = 0;
                    CTPSalesOrderMaint.SendExternalPayment(amount, 
                        payment.TransactionID, 
                        payment.SoGuid,
                        payment.TransactionDate, 
                        apiKey, endPoint);
                }

            });

        }

        /// <summary>
        /// One order-level payment line built from an SOAdjust: order number, the order's
        /// ClickToPay GUID, applied amount, paying reference number as transaction id, and date.
        /// </summary>
        private class SoOrderPayments
        {
            public string OrderNbr { get; set; }
            public string  SoGuid { get; set; }
            public decimal Amount { get; set; }
            public string TransactionID { get; set; }
            public DateTime TransactionDate { get; set; }
        }


        /// <summary>
        /// An adjustment is flagged as synced when at least one order payment has the same order
        /// number. Only the cache row is updated here; nothing is persisted in this method.
        /// </summary>
        private void UpdateSyncStatusFlag(List<SOAdjust> adjustments,List<SoOrderPayments> orderPayments)
        {
           
            foreach (var adjust in adjustments)
            {
                var matchingPayments =orderPayments?.Where(x=>x.OrderNbr==adjust.AdjdOrderNbr);
                if (matchingPayments == null || !matchingPayments.Any())
                    continue;
                adjust.GetExtension<CTPSoAdjustExt>().UsrCTPSyncedWithClickToPay = true;
                Base.SOAdjustments.Cache.Update(adjust);
                
            }
        }



        /// <summary>
        /// Reads DocType without a null check, so a current document must exist when this is
        /// evaluated.
        /// </summary>
        private bool IsCurrentDocumentAVoidedPaymentType => Base.CurrentDocument.Current.DocType == ARDocType.VoidPayment;


        /// <summary>
        /// A ClickToPay void is reversed at the server and ends the invoice path there. Otherwise
        /// requests are built from the released documents, and when any exist they are sent in a
        /// long operation.
        /// </summary>
        private void ProcessExternalPaymentsForInvoices(IEnumerable listBaseMethod)
        {
            if (IsClickToPayVoid)
            {
                ReverseClickToPayCapture();
                return;
            }
            var listArRegister = ConvertBaseMethodListToArRegisterList(listBaseMethod);
            // This payment can be applied to multiple invoices. 
            var externalPaymentRequests = GetListOfExternalPaymentRequests(listArRegister);
            if (externalPaymentRequests.Count == 0)
                return;
            var graph = PXGraph.CreateInstance<ARPaymentEntry>();
            // If sending throws, every invoice in the request list gets the sync-issue flag,
            // including invoices whose request had already gone out.
            PXLongOperation.StartOperation(graph, () =>
            {
                try
                {
                    SendInvoicePaymentDataToClickToPay(externalPaymentRequests, listArRegister);
                }
                catch (Exception excp)
                {
                    SetInvoiceWithCtpSyncErrorFlag(externalPaymentRequests);
                }
            });
        }

        /// <summary>
        /// Resolves the setup's credit-card and ACH payment-method selectors to PaymentMethod rows
        /// and compares their PaymentMethodID with the adjustment's.
        /// </summary>
        private bool IsSoAdjustAClickToPayType(SOAdjust soAdjust)
        {
            var creditCardPaymentMethod = (PaymentMethod)PXSelectorAttribute.Select<CTPSetup.cCPaymentMethod>(CTPSetup.Cache,CTPSetup.Current);
            var achPaymentMethod = (PaymentMethod)PXSelectorAttribute.Select<CTPSetup.aCHPaymentMethod>(CTPSetup.Cache, CTPSetup.Current);
            return (soAdjust.PaymentMethodID == creditCardPaymentMethod.PaymentMethodID || soAdjust.PaymentMethodID == achPaymentMethod.PaymentMethodID);

        }

        /// <summary>
        /// Null input gives null, while an empty list gives an empty list. Adjustments whose
        /// payment method is one of the ClickToPay methods are skipped. Each remaining one loads
        /// its SOOrder to read the ClickToPay GUID.
        /// </summary>
        private List<SoOrderPayments> GetOrderPayments(List<SOAdjust> adjustments)
        {
            if (adjustments == null)
                return null;
            var orderPayments = new List<SoOrderPayments>();

            foreach (var adjust in adjustments)
            {

                bool isClickToPayPayment = IsSoAdjustAClickToPayType(adjust);
                if (isClickToPayPayment)
                    continue;
                // The order is found by AdjdOrderType and AdjdOrderNbr; its CTPSOOrderExt supplies
                // the GUID sent to the server.
                var order = (SOOrder)SelectFrom<SOOrder>.Where<SOOrder.orderType.IsEqual<@P.AsString>.And<SOOrder.orderNbr.IsEqual<@P.AsString>>>.View.Select(Base, adjust.AdjdOrderType, adjust.AdjdOrderNbr);
                var ctpSoOrderExt = order.GetExtension<CTPSOOrderExt>();
                orderPayments.Add(new SoOrderPayments()
                {
                    OrderNbr = adjust.AdjdOrderNbr,
                    SoGuid = ctpSoOrderExt.UsrCTPSOGuid,
                    Amount = Convert.ToDecimal(adjust.AdjAmt),
                    TransactionID = adjust.AdjgRefNbr,
                    TransactionDate = Convert.ToDateTime(adjust.AdjdDocDate)
                });
            }

            return orderPayments;
        }

        private string EndPointRoot => CTPSetup.Current.CtpUrl;

        /// <summary>
        /// Opens one ARInvoiceEntry graph and uses its ClickToPay extension to set the sync-issue
        /// flag on each request's InvoiceId.
        /// </summary>
        private void SetInvoiceWithCtpSyncErrorFlag(List<LogExternalPaymentRequestViewModel> externalPaymentRequests)
        {
            var graph = PXGraph.CreateInstance<ARInvoiceEntry>();
            var invoiceExtMaint = graph.GetExtension<CTPARInvoiceEntry_Extension>();
            foreach (var externalPaymentRequest in externalPaymentRequests)
            {
                SetInvoiceWithCtpSyncErrorFlag(externalPaymentRequest.InvoiceId, invoiceExtMaint);
            }
            

        }
        private void SetInvoiceWithCtpSyncErrorFlag(string refNbr,CTPARInvoiceEntry_Extension invoiceExtMaint)
        {
            invoiceExtMaint.SetCtpSyncIssueFlag(refNbr, true);

        }
        /// <summary>
        /// Single-document variant that creates its own invoice graph for each call.
        /// </summary>
        private void SetInvoiceWithCtpSyncErrorFlag(string arRegisterRefNbr)
        {
            
            var graph = PXGraph.CreateInstance<ARInvoiceEntry>();
            var invoiceExtMaint = graph.GetExtension<CTPARInvoiceEntry_Extension>();
            SetInvoiceWithCtpSyncErrorFlag(arRegisterRefNbr, invoiceExtMaint);
        }


        /// <summary>
        /// Overload that first keeps only the ARRegister items of a released-documents list.
        /// </summary>
        private List<LogExternalPaymentRequestViewModel> GetListOfExternalPaymentRequests(IEnumerable listBaseMethod)
        {
            var listArRegister = ConvertBaseMethodListToArRegisterList(listBaseMethod);
            return GetListOfExternalPaymentRequests(listArRegister);
        }

        /// <summary>
        /// Each register is handled on its own and any exception is traced, so a failure stops only
        /// that register. Requests already added from it stay in the result.
        /// </summary>
        public List<LogExternalPaymentRequestViewModel> GetListOfExternalPaymentRequests(List<ARRegister> listArRegister)
        {
            var externalPaymentRequests = new List<LogExternalPaymentRequestViewModel>();
            foreach (var arRegister in listArRegister)
            {
                try
                {
                    // Continues unless the row is an ARPayment whose payment method is not one of
                    // the ClickToPay methods and whose customer is configured for ClickToPay.
                    if (!(arRegister is ARPayment arPayment && !IsPaymentMethodUsedForClickToPay(arPayment)) || !IsEligibleForExternalPayment(arRegister))
                        continue; // is payment
                    
                    var refNbr = arPayment.RefNbr;
                    var docType = arPayment.DocType;
                    var graph = PXGraph.CreateInstance<ARPaymentEntry>();
                    // The payment is reloaded into a fresh graph so that its adjustment views run
                    // against that document.
                    graph.Document.Current = (ARPayment)graph.Document.Search<ARPayment.refNbr>(refNbr, docType);
                    
                        PXResultset<ARAdjust> adjustments = graph.Adjustments_Invoices.Select();
                        PXResultset<ARAdjust> adjustmentsHistory = graph.Adjustments_History.Select();
                        // When the open-adjustment view returns no rows, the released history rows
                        // are used instead.
                        if (adjustments.Count == 0 && !(adjustmentsHistory.Count < 0))
                            adjustments = adjustmentsHistory;

                        foreach (PXResult<ARAdjust> result in adjustments)
                        {

                            ARAdjust adjust = (ARAdjust)result[0];
                            ARInvoice invoice = (ARInvoice)result[1];
                            // One request is built for each adjustment with an amount.
                            // ReferenceNumber carries the payment's RefNbr, so the response can be
                            // matched back to the payment later.
                            if (adjust.AdjAmt != null)
                            {
                                var externalPaymentRequest = new LogExternalPaymentRequestViewModel
                                {
                                    ApiKey = CTPSetup.Current.CtpApiKey,
                                    InvoiceId = invoice.RefNbr,
                                    CustomerId = adjust.CustomerID.ToString(),
                                    CompanyId = PXInstanceHelper.CurrentCompany.ToString(),
                                    Date = adjust.StatementDate ?? DateTime.Now,
                                    Amount = adjust.AdjAmt.Value,
                                    ReferenceNumber = refNbr
                                };
                                externalPaymentRequests.Add(externalPaymentRequest);
                            }
                            else
                            {
                                // Raised inside the per-register try block, so it only ends this
                                // register's processing and is traced.
                                throw new PXException("Adjust Amount Cannot Be Null");
                            }
                        }
                    
                }
                catch (Exception exc)
                {
                    PXTrace.WriteError(exc);
                }
            }

            return externalPaymentRequests;
        }
        #endregion
        #region Actions
        /// <summary>
        /// Each request is paired with the register whose RefNbr equals its ReferenceNumber. The
        /// server's response id is then written back to that payment.
        /// </summary>
        public static void SendInvoicePaymentDataToClickToPay(List<LogExternalPaymentRequestViewModel> externalPaymentRequests
            ,List<ARRegister> registerList=null)
        {
            foreach (var request in externalPaymentRequests)
            {
                var register = registerList.Where(x => x.RefNbr == request?.ReferenceNumber).FirstOrDefault();
                var response = SendInvoicePaymentDataToClickToPay(request, register);
                UpdateCustomValuesInArPayment(register,response);
            }
        }

        /// <summary>
        /// Returns null, with nothing sent, when the customer is not configured for ClickToPay or
        /// the register already holds a ClickToPay payment id. Otherwise it returns the
        /// LogExternalPayment response.
        /// </summary>
        private static LogExternalPaymentResponseViewModel SendInvoicePaymentDataToClickToPay(LogExternalPaymentRequestViewModel request, ARRegister register = null)
        {
            
            if (!IsEligibleForExternalPayment(request))
                return null;
            var paymentEntryGraph = PXGraph.CreateInstance(typeof(ARPaymentEntry));
            var invoiceGraph = PXGraph.CreateInstance(typeof(ARInvoiceEntry));
            var invExtMaint = invoiceGraph.GetExtension<CTPARInvoiceEntry_Extension>();
            CTPAcumatica ctpAcumatica = CTPAcumatica.Create(paymentEntryGraph);
            // A non-null id means this payment was logged before, so it is not sent again.
            var ctpId=register.GetExtension<CTPARPaymentExt>()?.UsrCTPArPaymentId;
            if (ctpId != null)
            {
                return null;
            }
            return ctpAcumatica.Client.LogExternalPayment(request);
        }

        /// <summary>
        /// Loads the customer by the register's CustomerID in a fresh CustomerMaint graph and
        /// checks its ClickToPay extension against setup.
        /// </summary>
        private static bool IsEligibleForExternalPayment(ARRegister register)
        {
            var customerGraph = (CustomerMaint) PXGraph.CreateInstance(typeof(CustomerMaint));
            var customer = (Customer)PXSelect<Customer,
                Where<Customer.bAccountID, Equal<Required<Customer.bAccountID>>>>.Select(customerGraph,
                register.CustomerID);
            var custExt = customer.GetExtension<CTPCustomerExt>();
            bool isConfiguredForCtp = IsConfiguredForClickToPay(customerGraph, custExt);
            return isConfiguredForCtp;
        }

        /// <summary>
        /// Reads the first CTPSetup row through the given graph and defers the decision to
        /// CTPCustomerMaintExt.
        /// </summary>
        private static bool IsConfiguredForClickToPay(CustomerMaint graph, CTPCustomerExt custExt)
        {
            var ctpSetup = (CTPSetup)PXSelect<CTPSetup>.Select(graph);
            return CTPCustomerMaintExt.IsConfiguredForClickToPay(custExt, ctpSetup);
        }

        /// <summary>
        /// Same check as the register overload, keyed by the request's CustomerId string, which
        /// holds the ToString of the adjustment's CustomerID.
        /// </summary>
        private static bool IsEligibleForExternalPayment(LogExternalPaymentRequestViewModel request)
        {
            var customerGraph = (CustomerMaint) PXGraph.CreateInstance(typeof(CustomerMaint));
            var customer = (Customer)PXSelect<Customer,
                Where<Customer.bAccountID, Equal<Required<Customer.bAccountID>>>>.Select(customerGraph,
                request.CustomerId);
            var custExt = customer.GetExtension<CTPCustomerExt>();
            bool isConfiguredForCtp = IsConfiguredForClickToPay(customerGraph, custExt);
            return isConfiguredForCtp;
        }

        

        /// <summary>
        /// Items that are not ARRegister are dropped; an empty input gives an empty list.
        /// </summary>
        private static List<ARRegister> ConvertBaseMethodListToArRegisterList(IEnumerable listBaseMethod)
        {
            var listArRegister = new List<ARRegister>();
            foreach (object obj in listBaseMethod)
            {
                if (obj is ARRegister arRegisterObj)
                {
                    listArRegister.Add(arRegisterObj);
                }
            }

            return listArRegister;
        }

        /// <summary>
        /// Release-page path. A ClickToPay void is reversed first and the loop still runs. Payments
        /// whose method is one of the ClickToPay methods, and non-payments, are skipped. Any
        /// failure while posting flags that register's invoice reference with the sync-issue flag.
        /// </summary>
        private void ClickToPayReleaseFunctions(List<ARRegister> list)
        {
            if (IsClickToPayVoid)
                ReverseClickToPayCapture();
            foreach (var arRegister in list)
            {
                try
                {
                    if (!(arRegister is ARPayment arPayment) || IsPaymentMethodUsedForClickToPay(arPayment))
                        continue; // is payment
                    var refNbr = arPayment.RefNbr;
                    var docType = arPayment.DocType;
                    var graph = PXGraph.CreateInstance<ARPaymentEntry>();
                    graph.Document.Current = (ARPayment)graph.Document.Search<ARPayment.refNbr>(refNbr, docType);
                    PostInvoiceAdjustmentToClickToPay(graph);
                }
                catch (Exception exc)
                {
                    SetInvoiceWithCtpSyncErrorFlag(arRegister.RefNbr);
                }
            }
        }

        /// <summary>
        /// Uses the same open-then-history fallback as request building. It sends one request per
        /// adjustment and traces the returned id and outstanding amount.
        /// </summary>
        private void PostInvoiceAdjustmentToClickToPay(ARPaymentEntry arPaymentEntry)
        {
            PXResultset<ARAdjust> adjustments = arPaymentEntry.Adjustments_Invoices.Select();
            PXResultset<ARAdjust> adjustmentsHistory = arPaymentEntry.Adjustments_History.Select();
            if (adjustments.Count == 0 && !(adjustmentsHistory.Count < 0))
                adjustments = adjustmentsHistory;

            foreach (PXResult<ARAdjust> result in adjustments)
            {
                ARAdjust adjust = (ARAdjust)result[0];
                ARInvoice invoice = (ARInvoice)result[1];
                var response = SendPaymentDataToClickToPay(invoice, adjust);
                PXTrace.WriteVerbose($"Payment update sent to ClickToPay made \r\n" +
                                     $"invoice:{invoice.RefNbr} \r\n" +
                                     $"ID:{response.Id} \r\n" +
                                     $"Balance:{response.OutstandingAmount}");
            }
        }

        /// <summary>
        /// Builds the request inline for one invoice and adjustment. Unlike the requests built in
        /// GetListOfExternalPaymentRequests, this one carries no ReferenceNumber.
        /// </summary>
        private Zaldetia.ClickToPay.Api.Client.ViewModels.LogExternalPaymentResponseViewModel SendPaymentDataToClickToPay(ARInvoice invoice,
            ARAdjust adjust)
        {
            CTPAcumatica ctpAcumatica = CTPAcumatica.Create(Base);
            Debug.Assert(adjust.AdjAmt != null, "adjust.AdjAmt != null");
            var response = ctpAcumatica.Client.LogExternalPayment(new LogExternalPaymentRequestViewModel
            {
                ApiKey = CTPSetup.Current.CtpApiKey,
                InvoiceId = invoice.RefNbr,
                CustomerId = adjust.CustomerID.ToString(),
                CompanyId = PXInstanceHelper.CurrentCompany.ToString(),
                Date = adjust.StatementDate ?? DateTime.Now,
                Amount = adjust.AdjAmt.Value
            });

            return response;
        }

        /// <summary>
        /// The current document's ExtRefNbr must parse as a long ClickToPay payment id. If it does
        /// not parse, or the reversal status class is not Success, a PXException is thrown.
        /// </summary>
        private void ReverseClickToPayCapture()
        {
            PXTrace.WriteInformation("Reversing ClickToPay capture");
            long id;
            if (long.TryParse(Base.CurrentDocument.Current.ExtRefNbr, out id))
            {

                var response = CtpAcumatica.ReversePayment(id);

                PXTrace.WriteVerbose("Reversing ClickToPay for id {0} \r\nreturned status{1} \r\nmessage:{2}", id, response.StatusCode, response.ErrorMessage);
                if (response.StatusClassCode != CtpStatusClassCode.Success)
                {
                    throw new PXException("Reverse Payment for id {0} failed. Status:{1} message:{2}", id, response.StatusCode, response.ErrorMessage);
                }
            }
            else
            {
                throw new PXException("Unable to parse the Reference number into a ClickToPay long. Value:{0}", Base.CurrentDocument.Current.RefNbr);
            }
        }

        #endregion
        #region Release Page
        /// <summary>
        /// Entry point for the release page. It reloads the document as an ARPayment in a new
        /// graph, makes it current and runs the release functions on it.
        /// </summary>
        public static void ProcessClickToPayPayment(ARRegister ardoc,bool isaborted)
        {
            var graphExt = PXGraph.CreateInstance<ARPaymentEntry>().GetExtension<CTPARPaymentEntry_Extension>();

            var payment = CastArRegisterToArPayment(graphExt.Base, ardoc);
            graphExt.Base.Document.Current=payment;
            var arRegisters = new List<ARRegister>{payment};
           
             graphExt.ClickToPayReleaseFunctions(arRegisters);
            
        }

        /// <summary>
        /// Looks the payment up by DocType and RefNbr; the result is null when no such ARPayment
        /// exists.
        /// </summary>
        private static ARPayment CastArRegisterToArPayment(PXGraph graph, ARRegister ardoc)
        {
            var payment = (ARPayment)PXSelect<ARPayment,
                Where<ARPayment.docType, Equal<Required<ARPayment.docType>>,
                    And<ARPayment.refNbr, Equal<Required<ARPayment.refNbr>>>>>.Select(graph,
                ardoc.DocType, ardoc.RefNbr);

            return payment;
        }
        #endregion
        
        #region Credit Card Payment
        /// <summary>
        /// Credit-card path. The payment is made current in a fresh graph, and the customer must be
        /// configured for ClickToPay. It is then sent as a one-item list through the same
        /// request-building and sending code.
        /// </summary>
        public static void SendExternalPaymentForCCPayment(ARPayment arPayment)
        {
            ARPaymentEntry graph = PXGraph.CreateInstance<ARPaymentEntry>();
            graph.CurrentDocument.Current=arPayment;
            var graphExt = graph.GetExtension<CTPARPaymentEntry_Extension>();
            if (!IsClickToPayActiveForCustomer(graphExt))
                return;
            var listArRegister = ConvertResultSetToArRegisterList(arPayment);
            SendPaymentDataToClickToPay(listArRegister, graphExt);
        }

        private static List<ARRegister> ConvertResultSetToArRegisterList(ARPayment arPayment)
        {
            return new List<ARRegister> {arPayment};
        }

        private static void SendPaymentDataToClickToPay(List<ARRegister> arRegisterList, CTPARPaymentEntry_Extension graphExt)
        {
            List<LogExternalPaymentRequestViewModel> externalPaymentRequests = graphExt.GetListOfExternalPaymentRequests(arRegisterList);
            SendInvoicePaymentDataToClickToPay(externalPaymentRequests, arRegisterList);
        }

        /// <summary>
        /// Any missing link in graph, customer, customer extension or setup gives false before the
        /// configuration check runs.
        /// </summary>
        private static bool IsClickToPayActiveForCustomer(CTPARPaymentEntry_Extension graphExt)
        {
            
            if (graphExt == null)
                return false;
            var custExt = graphExt.Base?.customer?.Current?.GetExtension<CTPCustomerExt>();
            if (custExt == null)
                return false;
            var ctpSetup = graphExt.CTPSetup?.Current;

            return (ctpSetup != null && CTPCustomerMaintExt.IsConfiguredForClickToPay(custExt, ctpSetup));
        }

        #endregion

        #region Shared Utilities
        
        /// <summary>
        /// Nothing happens when there is no register, no response or no response id. Otherwise the
        /// id is stored in usrCTPArPaymentId and the graph is persisted, and any error is traced,
        /// not rethrown.
        /// </summary>
        private static void UpdateCustomValuesInArPayment(ARRegister register,LogExternalPaymentResponseViewModel response)
        {
            if (register == null || response == null || response?.Id==null )
                return;
            ARPaymentEntry graph = (ARPaymentEntry)PXGraph.CreateInstance(typeof(ARPaymentEntry));
            graph.CurrentDocument.Current=(ARPayment)register;
            try
            {
                graph.Document.Cache
                    .SetValueExt<CTPARPaymentExt.usrCTPArPaymentId>(graph.Document.Current,response?.Id);
                // The row's status and dirty flag are set before Update and Persist.
                graph.Document.Cache.SetStatus(register, PXEntryStatus.Held);
                graph.Document.Cache.IsDirty = true;
                graph.Document.Cache.Update(register);
                graph.Persist();
            }
            catch (Exception exc)
            {
                PXTrace.WriteError("Error Occurred in UpdateCustomValuesInArPayment Message:" + exc.Message, exc);
            }
        }
        #endregion

        /// <summary>
        /// Marks the order as needing a ClickToPay sync only when an existing unpaid balance
        /// changes. For example, 100 to 60 sets the flag, while null to 100 or 60 to 60 does not.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<SOOrder, SOOrder.curyUnpaidBalance> e)
        { 
            SOOrder row = e.Row;
            if (row == null) return;
            if (e.OldValue == null || Equals(e.OldValue, e.NewValue)) return;

            var ctpExt=row.GetExtension<CTPSOOrderExt>();
            ctpExt.UsrCTPSyncNeeded=true;
            
        }


       
    }
}
