/*
 * Adds ClickToPay handling to the AR invoice entry screen by overriding its save, release, email
 * and print paths, so that invoices are given a ClickToPay key and link, are sent to the
 * ClickToPay server, and credit memo applications are reported as external payments. Saving a new
 * invoice gets a key once its reference number exists. Releasing sends each document, and failures
 * set UsrCTPSyncNeeded instead of stopping the release. The Sync action and the email and print
 * overrides re-send the invoice and reconcile its balance against the server, reversing surplus
 * server credits. Static entry points build their own graph and use this same extension on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Zaldetia.ClickToPay.Api.Client.ViewModels;
using JalleLia;
using JalleLia.Document;
using JalleLia.Document.Wrappers;
using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Data.Update;
using PX.Objects.CR;
using PX.Objects.CS;
using PX.Objects.GL;
using PX.Objects.IN;
using PX.Objects.SO;
using PX.Objects.TX;
using Customer = PX.Objects.AR.Customer;
using Location = PX.Objects.CR.Location;
using System.Web.Http;
using System.Web.Http.Description;

namespace PX.Objects.AR
{

    public partial class CTPARInvoiceEntry_Extension : PXGraphExtension<ARInvoiceEntry>
    {
        public PXSetup<CTPSetup> CTPSetupData;
        public PXSelect<TaxZone> CTPTaxZone;
        public PXSelect<Numbering, Where<Numbering.numberingID, Equal<Required<Numbering.numberingID>>>> CTPNumbering;

        /// <summary>
        /// The primary view is declared again here so the three ClickToPay fields are kept out of
        /// copy-paste, while simple import can still show them.
        /// </summary>
        [PXViewName("AR Invoice/Memo")]
        [PXCopyPasteHiddenFields(typeof(CTPARInvoiceExt.usrCTPKey),
            typeof(CTPARInvoiceExt.usrCTPUrl), typeof(CTPARInvoiceExt.usrCTPDocRefNbr),
            FieldsToShowInSimpleImport = new[] { typeof(CTPARInvoiceExt.usrCTPKey), typeof(CTPARInvoiceExt.usrCTPUrl), typeof(CTPARInvoiceExt.usrCTPDocRefNbr) })]
        public PXSelectJoin<ARInvoice,
                            LeftJoinSingleTable<Customer, On<Customer.bAccountID, Equal<ARInvoice.customerID>>>,
                            Where<ARInvoice.docType, Equal<Optional<ARInvoice.docType>>,
                                And2<Where<ARInvoice.origModule, Equal<BatchModule.moduleAR>, Or<ARInvoice.origModule, Equal<BatchModule.moduleEP>, Or<ARInvoice.released, Equal<True>>>>,
                                And<Where<Customer.bAccountID, IsNull,
                                    Or<Match<Customer, Current<AccessInfo.userName>>>>>>>> Document;
        /// <summary>
        /// Credit memos take a separate path throughout: they are never upserted as invoices, and
        /// are only reported as balance adjustments.
        /// </summary>
        private const string CRM = ARDocType.CreditMemo;
        /// <summary>
        /// This flag is raised for the length of the save in SkipPersistRoutineAndSave and is
        /// cleared in its finally block.
        /// </summary>
        private bool persistRoutineIsActive;
        public delegate void PersistDelegate();

        public delegate IEnumerable ReleaseDelegate(PXAdapter adapter);

        /// <summary>
        /// This marker value in UsrCTPKey means the invoice still needs a key, which Persist
        /// generates once the reference number is assigned. IsCtpKeyPresentOnInvoice treats it like
        /// an empty key.
        /// </summary>
        private const string constClickToPayKeyInProgress = "GetKeyInProgress";

        public static bool IsActive() => JalleLia.CTPActivation.IsActivated;
        #region Actions

        public PXAction<ARInvoice> CTPNavigateToClickToPayLink;


        public PXAction<ARInvoice> CTPSyncClickToPayInvoice;
        #endregion



        #region Init
        /// <summary>
        /// The two ClickToPay actions are added to the Actions menu only when the integration is
        /// activated. Otherwise the base screen is left as it is.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            var setup = CTPSetupData.Current;

            if (!IsActive())
                return;

            Base.action.AddMenuAction(CTPNavigateToClickToPayLink);
            Base.action.AddMenuAction(CTPSyncClickToPayInvoice);

        }

        /// <summary>
        /// Each call creates a fresh ARInvoiceEntry graph, so it works from static code with no
        /// current graph. It returns the first CTPSetup row it finds, or null if there is none.
        /// </summary>
        private static CTPSetup GetCtpSetup()
        {
            PXGraph graph = PXGraph.CreateInstance<ARInvoiceEntry>();
            return PXSelect<CTPSetup>.Select(graph);
        }
        #endregion

        #region SkipPersistAndCallSave
        /// <summary>
        /// The save runs with the flag raised, and the finally block clears it again even if the
        /// save throws.
        /// </summary>
        internal void SkipPersistRoutineAndSave()
        {
            try
            {
                persistRoutineIsActive = true;
                Base.Save.Press();
            }
            finally
            {
                persistRoutineIsActive = false;
            }
        }
        #endregion

        #region PersistOverride

        /// <summary>
        /// This can be called statically with no graph. It then builds SOInvoiceEntry for documents
        /// from the SO module and ARInvoiceEntry for all others, and loads the document by RefNbr
        /// and DocType. A failed send records UsrCTPSyncNeeded = true and UsrCTPInvoiceDocHash =
        /// -1, and the hash value is what makes ARInvoice_RowSelected show its warning. Either way,
        /// the document is then updated and saved.
        /// </summary>
        public static void PersistRoutine(ARInvoice doc, ARInvoiceEntry graph)
        {
            if (graph == null)
            {
                if (doc.OrigModule == BatchModule.SO) // SO Invoice
                {
                    graph = PXGraph.CreateInstance<SOInvoiceEntry>();
                    graph.Document.Current = graph.Document.Search<ARInvoice.refNbr>(doc.RefNbr, doc.DocType);
                }
                else //AR Invoice
                {
                    graph = PXGraph.CreateInstance<ARInvoiceEntry>();
                    graph.Document.Current = graph.Document.Search<ARInvoice.refNbr>(doc.RefNbr, doc.DocType);
                }
            }

            var curDoc = graph.Document.Current;
            var graphExt = graph.GetExtension<CTPARInvoiceEntry_Extension>();
            // If the document cannot be loaded, or the graph has no extension, a warning is traced
            // and nothing is saved.
            if (curDoc == null || graphExt == null)
            {
                PXTrace.WriteWarning("Ctp was unable to get a CtpKey as the graph.Document.Current" +
                                     " object is returning null." +
                                     "This usually resolves itself if you release or re-saves the invoice." + 
                                     " Message:", $@"Variable {nameof(curDoc)}|{nameof(graphExt)} Should Never Be Null");
                return;
            }

            CTPARInvoiceExt docExt = curDoc.GetExtension<CTPARInvoiceExt>();

            try
            {
                SendInvoiceDetailToClickToPay(graph, curDoc);
            }
            catch (Exception)
            {
                docExt.UsrCTPSyncNeeded = true;
                docExt.UsrCTPInvoiceDocHash = -1;
            }

            graph.Document.Update(curDoc);
            graphExt.SkipPersistRoutineAndSave();
        }

        /// <summary>
        /// For a new invoice, the key is produced across two passes. Trace: the first save finds
        /// UsrCTPKey null, which is not ready, so the key is set to the in-progress marker. After
        /// baseMethod assigns the number, the marker is still there, so a key is generated and the
        /// invoice is saved again. That nested save re-enters this method, but the key is no longer
        /// the marker, so the second block returns.
        /// </summary>
        [PXOverride]
        public void Persist(PersistDelegate baseMethod)
        {
            var invoice = Base.Document.Current;
            var invoiceExt = invoice?.GetExtension<CTPARInvoiceExt>();

            // Creation of new ARInvoice
            if (invoice?.DocType == ARDocType.Invoice
                && (invoiceExt != null && !IsCtpKeyPresentOnInvoice(invoiceExt))
                && IsCustomerSignedUpForClickToPay(Base, invoice?.CustomerID, CTPSetupData.Current))
            {
                if (IsInvoiceReadyForClickToPayKey(invoice, invoiceExt))
                {
                    GenerateCtpKey(invoice, invoiceExt);
                }
                else
                {
                    invoiceExt.UsrCTPKey = constClickToPayKeyInProgress;
                }
            }

            // The base save assigns the final reference number that is used when the key is
            // requested.
            baseMethod();

            // Creation of new ARInvoice, will arrive here once the invoice number sequence has been set
            if (invoice?.DocType != ARDocType.Invoice)
                return;

            if (invoiceExt == null)
                return;
            if (invoiceExt.UsrCTPKey != constClickToPayKeyInProgress) return;
            // Invoices in an external tax zone keep the in-progress marker and get no key at this
            // point.
            if(IsAvalaraTaxActive(invoice)) return;

            GenerateCtpKey(invoice, invoiceExt);

            Base.CurrentDocument.Update(invoice);
            Base.Save.Press();

        }

        /// <summary>
        /// The invoice is ready only when its RefNbr is no longer the NewSymbol of the ARINVOICE
        /// numbering, and its key already holds the in-progress or error marker. A null key, as on
        /// a brand-new invoice, is never ready. If no numbering row is found, the first condition
        /// holds whenever RefNbr is non-null.
        /// </summary>
        private bool IsInvoiceReadyForClickToPayKey(ARInvoice invoice, CTPARInvoiceExt invoiceExt)
        {
            Numbering numbering = CTPNumbering.Select("ARINVOICE").FirstOrDefault();

            return invoice.RefNbr != numbering?.NewSymbol &&
                   (invoiceExt.UsrCTPKey == constClickToPayKeyInProgress ||
                    invoiceExt.UsrCTPKey == "Error Getting CTPKey");
        }
        #endregion

        #region Private Methods

        private bool TaxZoneMatches(TaxZone taxZone, string taxZoneID)
            => taxZone.TaxZoneID == taxZoneID;

        /// <summary>
        /// This returns true when any tax zone row has the invoice's TaxZoneID and is flagged
        /// IsExternal. A null tax zone only matches a row whose ID is also null.
        /// </summary>
        private bool IsAvalaraTaxActive(ARInvoice invoice)
            => CTPTaxZone.Select().FirstTableItems.Any(taxZone => TaxZoneMatches(taxZone, invoice.TaxZoneID) && taxZone.IsExternal == true);

        /// <summary>
        /// A null customer ID returns false without querying. If no setup is passed in, the
        /// CTPSetup row is selected through the given graph. The final decision is made by
        /// CTPCustomerMaintExt.IsConfiguredForClickToPay.
        /// </summary>
        public static bool IsCustomerSignedUpForClickToPay(PXGraph graph, int? customerID, CTPSetup setup)
        {
            if (customerID == null)
                return false;

            Customer customer = PXSelect<Customer, Where<Customer.bAccountID, Equal<Required<Customer.bAccountID>>>>.Select(graph, customerID);
            return CTPCustomerMaintExt.IsConfiguredForClickToPay(customer?.GetExtension<CTPCustomerExt>(), setup ?? (CTPSetup)PXSelect<CTPSetup>.Select(graph));
        }

        /// <summary>
        ///     Gets a new CTP key from the CTP server.
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="invoice"></param>
        private static string GetNewKeyFromCtpServer(ARInvoiceEntry graph, ARInvoice invoice)
        {
            // The customer ID is sent as its string form together with RefNbr. Any status other
            // than Success throws, and GenerateCtpKey turns that into the error marker.
            var ctp = CTPAcumatica.Create(graph);
            GetInvoiceCodeResponseViewModel response = ctp.GetNewKey(invoice.CustomerID.ToString(), invoice.RefNbr);

            if (response.StatusClassCode == CtpStatusClassCode.Success)
            {
                return response.ClickToPayLinkCode;
            }

            throw new PXException("The call to the ClickToPay server failed to get a new ClickToPay key");
        }

        /// <summary>
        /// Both marker values and a null or empty key count as no key. Any other text counts as a
        /// real key.
        /// </summary>
        private static bool IsCtpKeyPresentOnInvoice(CTPARInvoiceExt docExt)
        {
            switch (docExt.UsrCTPKey)
            {
                case constClickToPayKeyInProgress:
                case "Error Getting CTPKey":
                    return false;
                default:
                    return !string.IsNullOrEmpty(docExt.UsrCTPKey);
            }

        }

        /// <summary>
        /// The link is the portal URL with the key as a query value. For example, key K1 gives
        /// "&lt;portal&gt;?code=K1".
        /// </summary>
        private static string BuildCtpUrl(string ctpKey)
        {
            var setup = GetCtpSetup();
            return $"{setup.CtpPortalUrl}?code={ctpKey}";
        }
        #endregion


        #region ReleaseOverride
        
        /// <summary>
        /// The base release runs first, and each document it returns is then sent to ClickToPay.
        /// The same enumerable is returned so callers still receive the released AR documents.
        /// </summary>
        [PXOverride]
        public IEnumerable Release(PXAdapter adapter, ReleaseDelegate baseMethod)
        {
            IEnumerable baseMethodResult = baseMethod(adapter);
            List<ARRegister> documents = BuildARRegisterList(baseMethodResult);

            ReleaseProcess(documents);

            return baseMethodResult; // returning base result as it is AR Documents enumerated
        }

        private List<ARRegister> BuildARRegisterList(IEnumerable baseMethodResult)
        {
            return baseMethodResult.Cast<ARRegister>().ToList();
        }

        private static CreateInvoiceResponseViewModel SendInvoiceToClickToPay(ARInvoiceEntry graph, ARInvoice invoice)
        {
            CTPAcumatica ctp = CTPAcumatica.Create(graph);
            // The payment creator is built with null, and the wrapper carries the graph and
            // invoice to the upsert call.
            var invoiceWrapper = new CTPArInvoiceWrapper(invoice, new CTPArPaymentCreator(null), graph);
            return ctp.UpsertCtpInvoice(invoiceWrapper);
        }

        public void ReleaseProcess(List<ARRegister> list)
        {
            SendInvoicesToClickToPay(list);
        }

        

        /// <summary>
        /// Each document goes through at most one branch, because one branch needs a
        /// non-credit-memo and the other a credit memo. Both branches need a signed-up customer. A
        /// failure on one document is traced and flags that invoice for sync, and the loop moves on
        /// to the next document.
        /// </summary>
        private void SendInvoicesToClickToPay(List<ARRegister> list)
        {

            foreach (ARRegister doc in list)
            {
                var invoiceExt = doc.GetExtension<CTPARInvoiceExt>();
                try
                {
                    if (IsInvoiceCustomerSignedUpForClickToPay(doc))
                        SendInvoiceDetailToClickToPay(Base, (ARInvoice)doc);
                    if (IsApplicationPaymentCrmSatisfied(doc))
                        SendNotificationToClickToPayToAdjustBalance((ARInvoice)doc, invoiceExt);
                }
                catch (Exception e)
                {
                    PXTrace.WriteError(e);
                    PXTrace.WriteWarning("An Error Occured Trying To Send The Invoice {0} To The ClickToPay Server ", doc?.RefNbr);
                    // The invoice is re-read by type and number so that the flag is set on the
                    // stored row, not on the released record.
                    ARInvoice invoice = PXSelect<ARInvoice, Where<ARInvoice.docType, Equal<Required<ARInvoice.docType>>, And<ARInvoice.refNbr, Equal<Required<ARInvoice.refNbr>>>>>.Select(Base, doc.DocType, doc.RefNbr);
                    SetCtpSyncIssueFlag(invoice, true);
                }
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// This static hook handles a single released document. A BalancedARDocument is first
        /// re-read as an ARInvoice. Anything that is not an ARInvoice, any aborted run, and any
        /// document type other than a credit memo is ignored.
        /// </summary>
        public static void ProcessClickToPayInvoice(ARRegister ardoc, bool isAborted)
        {
            if (ardoc is BalancedARDocument)
                ardoc = CastBalancedARDocumentToARInvoice(ardoc);

            if (!(ardoc is ARInvoice))
                return;

            var invoice = (ARInvoice)ardoc;

            if (!isAborted)
            {
                var invoiceExt = invoice.GetExtension<CTPARInvoiceExt>();
                if (invoice.DocType != CRM)
                {
                    return;
                }
  
                try
                {
                    var graphExt = PXGraph.CreateInstance<ARInvoiceEntry>().GetExtension<CTPARInvoiceEntry_Extension>();
                    // The document is made current on the new graph because
                    // SendNotificationToClickToPayToAdjustBalance reads applications from
                    // Base.Adjustments, which depends on the current document.
                    graphExt.Base.Document.Current = invoice;
                    graphExt.SendNotificationToClickToPayToAdjustBalance(invoice, invoiceExt);
                }
                catch (Exception e)
                {
                    PXTrace.WriteError(e);
                    // No graph save is attempted on failure. The flag is written straight to the
                    // database row instead.
                    StoreSyncNeeded(invoice);
                }
            }
        }

        /// <summary>Flags the invoice for sync straight in the database, for when its graph cannot save.</summary>
        private static void StoreSyncNeeded(ARInvoice invoice)
        {
            PXDatabase.Update<ARInvoice>(new PXDataFieldAssign<CTPARInvoiceExt.usrCTPSyncNeeded>(true),
                new PXDataFieldRestrict<ARInvoice.docType>(invoice.DocType), new PXDataFieldRestrict<ARInvoice.refNbr>(invoice.RefNbr));
        }

        /// <summary>
        /// A null extension does nothing. Any failure, whether from the server call or from
        /// building the URL, leaves the error marker in UsrCTPKey and sets UsrCTPSyncNeeded, so the
        /// next save can try again. The URL is left unchanged in that case.
        /// </summary>
        private void GenerateCtpKey(ARInvoice invoice, CTPARInvoiceExt invoiceExt)
        {
            try
            {
                if (invoiceExt == null)
                    return;
                invoiceExt.UsrCTPKey = GetNewKeyFromCtpServer(Base, invoice);
                invoiceExt.UsrCTPUrl = BuildCtpUrl(invoiceExt.UsrCTPKey);
            }
            catch (Exception)
            {
                if (invoiceExt != null)
                {
                    invoiceExt.UsrCTPKey = "Error Getting CTPKey";
                    invoiceExt.UsrCTPSyncNeeded = true;
                }
            }
        }

        /// <summary>
        /// Each application of the current document is logged as an external payment against the
        /// adjusted document (AdjdRefNbr), using AdjAmt, or 0 if AdjAmt is null, and the current
        /// time. The response's outstanding amount is only traced.
        /// </summary>
        private void SendNotificationToClickToPayToAdjustBalance(ARInvoice invoice, CTPARInvoiceExt invoiceExt)
        {
            var wrapper = CTPSetupWrapper.GetWrapper(GetCtpSetup());
            var ctp = CTPAcumatica.Create(wrapper);
            PXResultset<ARAdjust2> adjustments = Base.Adjustments.Select();
            if (adjustments == null)
                return;

            foreach (PXResult<ARAdjust2> result in adjustments)
            {
                ARAdjust arAdjust = result;

                var req = new LogExternalPaymentRequestViewModel
                {
                    ApiKey = wrapper.CtpApiKey,
                    InvoiceId = arAdjust.AdjdRefNbr,
                    CustomerId = invoice.CustomerID.ToString(),
                    CompanyId = PXInstanceHelper.CurrentCompany.ToString(),
                    Date = DateTime.Now,
                    Amount = arAdjust.AdjAmt.GetValueOrDefault()
                };

                LogExternalPaymentResponseViewModel response = ctp.Client.LogExternalPayment(req);
                PXTrace.WriteVerbose(
                    "Balance Adjustment Sent to Click to Pay for invoice:{0}\r\nClickToPay key:{1}\r\nOutstandingAmount:{2}",
                    invoice.RefNbr, invoiceExt.UsrCTPKey,
                    response.OutstandingAmount);
            }
        }

        /// <summary>
        /// The ClickToPay balance is reconciled before the redirect. Acumatica performs the
        /// navigation by throwing PXRedirectToUrlException, so nothing after that line runs.
        /// </summary>
        [PXButton, PXUIField(DisplayName = "ClickToPay Link")]
        protected void cTPNavigateToClickToPayLink()
        {
            AssertBalanceMatchesCTP();
            ARInvoice invoice = Base.Document.Current;
            var invoiceExt = PXCache<ARInvoice>.GetExtension<CTPARInvoiceExt>(invoice);

            string ctpHostName = CTPSetupData.Current.CtpPortalUrl;
            string url = $"{ctpHostName}?code={invoiceExt.UsrCTPKey}";
            throw new PXRedirectToUrlException(url, "Navigate to ClickToPay");
        }

        /// <summary>
        /// The difference is the ClickToPay balance minus the document balance, and any non-zero
        /// difference is logged as one payment of that signed amount. For example, ClickToPay 120
        /// against a balance of 100 sends a payment of 20, and 90 against 100 sends -10.
        /// </summary>
        private void AssertBalanceMatchesCTP()
        {
            decimal balanceDifference = GetBalanceDifference();

            if (balanceDifference != 0)
            {
                ARInvoice invoice = Base.CurrentDocument.Current;
                var externalPaymentRequest = new LogExternalPaymentRequestViewModel
                {
                    Amount = balanceDifference,
                    CustomerId = invoice.CustomerID.ToString(),
                    InvoiceId = invoice.RefNbr,
                    Date = invoice.DocDate.GetValueOrDefault()
                };
                SendPaymentDataToClickToPay(externalPaymentRequest);
            }
        }

        /// <summary>
        /// This reads the invoice's credits from ClickToPay, works out which of them to reduce, and
        /// sends each reduction as a separate request.
        /// </summary>
        public void ReverseInvoiceCredits(ARInvoice invoice)
        {
            QueryInvoiceResponseViewModel ctpInvoice = GetInvoiceCreditsFromCTP(invoice);
            List<LogExternalPaymentRequestViewModel> externalPaymentRequests = GetPaymentsForReversal(invoice, ctpInvoice);
            SendPaymentDataToClickToPay(externalPaymentRequests);
        }

        /// <summary>
        /// When the document balance is above the ClickToPay outstanding amount, credits are
        /// reduced in order until the gap is covered. Trace: a balance of 100 against 70
        /// outstanding leaves 30. A credit of 20 is zeroed and 10 remains. A credit of 15 is then
        /// cut to 5, and the loop stops. Credits of 0 are skipped. A gap of 0 or less returns an
        /// empty list.
        /// </summary>
        public List<LogExternalPaymentRequestViewModel> GetPaymentsForReversal(ARInvoice invoice, QueryInvoiceResponseViewModel ctpInvoiceResponse)
        {
            var paymentRequest = new List<LogExternalPaymentRequestViewModel>();

            decimal? balanceDifference = invoice?.CuryDocBal.GetValueOrDefault() - ctpInvoiceResponse?.OutstandingAmount;

            if (balanceDifference <= 0)
                return paymentRequest;

            foreach (CreditViewModel ctpCredit in ctpInvoiceResponse.Credits)
            {
                if (ctpCredit.Amount == 0)
                {
                    continue;
                }

                if (balanceDifference > ctpCredit.Amount)
                {
                    paymentRequest.Add(GenerateLogExternalPaymentRequest(invoice, ctpCredit.Id, 0));
                    balanceDifference -= ctpCredit.Amount;
                }
                else
                {
                    paymentRequest.Add(GenerateLogExternalPaymentRequest(invoice, ctpCredit.Id, ctpCredit.Amount - balanceDifference));
                    break;
                }
            }

            return paymentRequest;
        }

        /// <summary>
        /// Convert.ToInt32 throws OverflowException when a payment ID does not fit in an int. A
        /// null amount goes through Convert.ToDecimal(object) and becomes 0.
        /// </summary>
        private static LogExternalPaymentRequestViewModel GenerateLogExternalPaymentRequest(ARInvoice invoice, long paymentId, decimal? amount)
        {
            return new LogExternalPaymentRequestViewModel
            {
                CustomerId = invoice.CustomerID.ToString(),
                InvoiceId = invoice.RefNbr,
                PaymentId = Convert.ToInt32(paymentId),
                Amount = Convert.ToDecimal(amount)
            };
        }

        private QueryInvoiceResponseViewModel GetInvoiceCreditsFromCTP(ARInvoice invoice)
        {
            var ctp = CTPAcumatica.Create(Base);
            return ctp.GetInvoiceDetail(invoice.RefNbr, invoice.CustomerID.GetValueOrDefault());
        }

        /// <summary>
        /// Each request creates a new ARPaymentEntry graph for its ClickToPay client.
        /// </summary>
        private static LogExternalPaymentResponseViewModel SendPaymentDataToClickToPay(LogExternalPaymentRequestViewModel request)
        {
            PXGraph graph = PXGraph.CreateInstance<ARPaymentEntry>();
            CTPAcumatica ctp = CTPAcumatica.Create(graph);
            return ctp.LogExternalPayment(request);
        }

        private static void SendPaymentDataToClickToPay(List<LogExternalPaymentRequestViewModel> externalPaymentRequests)
        {
            foreach (LogExternalPaymentRequestViewModel request in externalPaymentRequests)
            {
                SendPaymentDataToClickToPay(request);
            }
        }

        [PXButton, PXUIField(DisplayName = "Sync ClickToPay Invoice")]
        protected void cTPSyncClickToPayInvoice() => InvokeSynchronization();

        /// <summary>
        /// Unsaved invoices are skipped. For a released, non-credit-memo invoice, this upserts the
        /// invoice, stores a changed key and URL, and then compares balances. Equal balances clear
        /// the sync flag and return. Otherwise, payments on the ClickToPay side block the sync,
        /// surplus credits are reversed, and any difference still left is logged as a payment
        /// before the flag is cleared. Balanced documents and credit memos throw instead.
        /// </summary>
        private void InvokeSynchronization()
        {
            ARInvoice invoice = Base.CurrentDocument.Current;

            if (IsNewInvoice(invoice.RefNbr)) return;

            var invoiceExt = PXCache<ARInvoice>.GetExtension<CTPARInvoiceExt>(invoice);


            if (IsInvoiceTypeThatNeedsToBeSentToClickToPay(invoice))
            {
                CreateInvoiceResponseViewModel response = SendSyncClickToPayInvoice(Base, invoice);

                if (response == null)
                    throw new PXException("The " + nameof(cTPSyncClickToPayInvoice) +
                                          " function failed and returned null response.");

                if (response.StatusClassCode != CtpStatusClassCode.Success)
                {
                    throw new PXException("The " + nameof(cTPSyncClickToPayInvoice) +
                                          " function failed and returned error: " +
                                          response.ErrorMessage);
                }

                // The invoice is saved only when the server returns a different key. A matching
                // key is just traced.
                if (response.ClickToPayLinkCode != invoiceExt.UsrCTPKey)
                {
                    invoiceExt.UsrCTPKey = response.ClickToPayLinkCode;
                    invoiceExt.UsrCTPUrl = BuildCtpUrl(invoiceExt.UsrCTPKey);
                    Base.CurrentDocument.Cache.Update(invoice);
                    Base.Actions.PressSave();
                }
                else
                {
                    PXTrace.WriteInformation("The ClickToPay Key matched previous key");
                }

                decimal balanceDifference = GetBalanceDifference();

                if (balanceDifference == 0)
                {
                    SetCtpSyncIssueFlag(invoice.RefNbr, false);
                    return;
                }

                if (InvoiceHasOpenPayments()) // Can't Reverse Open Payments
                {
                    throw new PXException("This invoice has open payments ");
                }

                ReverseInvoiceCredits(invoice);
            }
            else if(invoice.Status == ARDocStatus.Balanced)
            {
                throw new PXException("The Document Needs To Be Released Before It Can Be Synced");
            }
            else
            {
                throw new PXException("DocType {0} is not supported with ClickToPay", invoice.DocType);
            }

            AssertBalanceMatchesCTP();
            SetCtpSyncIssueFlag(invoice.RefNbr, false);
        }

        /// <summary>
        /// An invoice still carrying the NewSymbol of the ARINVOICE numbering has not been saved
        /// yet. The numbering is only found when it is not user-entered, and both sides are trimmed
        /// before they are compared.
        /// </summary>
        private bool IsNewInvoice(string refNbr)
        {
            Numbering numbering = SelectFrom<Numbering>
                .Where<Numbering.numberingID.IsEqual<@P.AsString>
                    .And<Numbering.userNumbering.IsEqual<boolFalse>>>.View.Select(Base, "ARINVOICE");

            return refNbr?.Trim() == numbering?.NewSymbol?.Trim();
        }

        /// <summary>
        /// The given invoice is made current first, because the parameterless overload works on
        /// Base.CurrentDocument.Current.
        /// </summary>
        public void InvokeSynchronization(ARInvoice arInvoice)
        {
            Base.CurrentDocument.Current = arInvoice;
            InvokeSynchronization();
        }

        /// <summary>
        /// Balanced invoices and credit memos return false. Every other status and type returns
        /// true.
        /// </summary>
        public bool IsInvoiceTypeThatNeedsToBeSentToClickToPay(ARInvoice invoice)
        {
            if( invoice.Status == ARDocStatus.Balanced)
                return false;

            return invoice.DocType != CRM ;
        }
        #endregion

        #region BalanceAdjustments

        /// <summary>
        /// The result is positive when ClickToPay shows more outstanding than the document balance.
        /// A null balance counts as 0, and a null customer ID is sent as 0.
        /// </summary>
        private decimal GetBalanceDifference()
        {
            //get outstand balance from CTP
            var ctp = CTPAcumatica.Create(Base);
            ARInvoice invoice = Base.CurrentDocument.Current;
            QueryInvoiceResponseViewModel response = ctp.GetInvoiceDetail(invoice.RefNbr, invoice.CustomerID.GetValueOrDefault());
            return response.OutstandingAmount - invoice.CuryDocBal.GetValueOrDefault();
        }
        #endregion

        #region CallingCtp
        /// <summary>
        /// The wrapper's hash is stored in UsrCTPInvoiceDocHash on every call, whatever the
        /// response, and the invoice is updated in the cache without being saved. Callers decide
        /// when to persist.
        /// </summary>
        private CreateInvoiceResponseViewModel SendSyncClickToPayInvoice(ARInvoiceEntry graph, ARInvoice invoice)
        {
            CTPAcumatica ctp = CTPAcumatica.Create(graph);

            CTPArInvoiceWrapper invoiceWrapper = GetInvoiceWrapper(graph, invoice);
            CreateInvoiceResponseViewModel response = ctp.UpsertCtpInvoice(invoiceWrapper);

            var invoiceExt = invoice.GetExtension<CTPARInvoiceExt>();
            invoiceExt.UsrCTPInvoiceDocHash = invoiceWrapper.GetHashCode();
            graph.Document.Update(invoice);
            return response;
        }

        private static CTPArInvoiceWrapper GetInvoiceWrapper(ARInvoiceEntry graph, ARInvoice invoice)
        {
            return new CTPArInvoiceWrapper(invoice, new CTPArPaymentCreator(null), graph);
        }
        
        /// <summary>
        /// A null or unsuccessful response throws, so the catch blocks in PersistRoutine and
        /// SendInvoicesToClickToPay record that a sync is needed.
        /// </summary>
        private static void SendInvoiceDetailToClickToPay(ARInvoiceEntry graph, ARInvoice invoice)
        {
            CreateInvoiceResponseViewModel response = SendInvoiceToClickToPay(graph, invoice);

            PXTrace.WriteInformation("Finished AR_InvoiceEntry_Extenstion Release Override now executing stock baseMethod");

            if (response == null)
                throw new PXException("The " + nameof(cTPSyncClickToPayInvoice) + " function failed and returned null response.");

            if (response.StatusClassCode != CtpStatusClassCode.Success)
            {
                throw new PXException($"The {nameof(cTPSyncClickToPayInvoice)} function failed and returned error: {response.ErrorMessage}");
            }
        }
        #endregion
        /// <summary>
        /// The document is re-read from the database by type and number on a new graph. The result
        /// is null if no ARInvoice row matches.
        /// </summary>
        private static ARInvoice CastBalancedARDocumentToARInvoice(ARRegister ardoc)
        {
            ARInvoiceEntry graph = PXGraph.CreateInstance<ARInvoiceEntry>();
            ARInvoice invoice = PXSelect<ARInvoice, Where<ARInvoice.docType, Equal<Required<ARInvoice.docType>>, And<ARInvoice.refNbr, Equal<Required<ARInvoice.refNbr>>>>>.Select(graph, ardoc.DocType, ardoc.RefNbr);
            return invoice;
        }

        /// <summary>
        /// The invoice counts as having open payments when any ClickToPay payment lists an invoice
        /// whose ID equals this RefNbr. InvokeSynchronization stops before reversing credits in
        /// that case.
        /// </summary>
        private bool InvoiceHasOpenPayments()
        {
            //get outstand balance from CTP
            var ctp = CTPAcumatica.Create(Base);
            ARInvoice invoice = Base.CurrentDocument.Current;
            QueryInvoicePaymentsResponseViewModel response = ctp.GetPayments(invoice.RefNbr, invoice.CustomerID.GetValueOrDefault());

            foreach (PaymentViewModel payment in response.Payments)
            {
                foreach (PaymentInvoiceViewModel paymentInvoice in payment.Invoices)
                {
                    if (paymentInvoice.InvoiceId == invoice.RefNbr)
                        return true;
                }
            }

            return false;
        }
        #region IViewEvents

        /// <summary>
        /// The ClickToPay actions and fields are shown only for the Invoice type. A stored hash of
        /// -1, set by PersistRoutine after a failed send, puts a warning on the status field.
        /// </summary>
        protected void ARInvoice_RowSelected(PXCache cache, PXRowSelectedEventArgs e)
        {
            if (!(e.Row is ARInvoice invoice))
                return;
            var invoiceExt = invoice.GetExtension<CTPARInvoiceExt>();

            var invoiceIsBill = invoice.DocType == ARDocType.Invoice;
            CTPNavigateToClickToPayLink.SetVisible(invoiceIsBill);
            CTPSyncClickToPayInvoice.SetVisible(invoiceIsBill);
            PXUIFieldAttribute.SetVisible<CTPARInvoiceExt.usrCTPKey>(cache, null, invoiceIsBill);
            PXUIFieldAttribute.SetVisible<CTPARInvoiceExt.usrCTPUrl>(cache, null, invoiceIsBill);
            PXUIFieldAttribute.SetVisible<CTPARInvoiceExt.usrCTPDocRefNbr>(cache, null, invoiceIsBill);

            if (invoiceExt.UsrCTPInvoiceDocHash == -1)
            {
                
                cache.RaiseExceptionHandling<ARInvoice.status>(invoice, invoice.Status,
                    new PXSetPropertyException(
                        "The Process to send the invoice detail to the ClickToPay server failed. Please contact your Administrator",
                        PXErrorLevel.Warning));
            }

        }

        /// <summary>
        /// Each line shows a price warning while the currency-changed flag is set, until the
        /// recalculation action clears it.
        /// </summary>
        protected virtual void _(Events.RowSelected<ARTran> e)
        {
            ARTran row = e.Row;
            if (row == null)
                return;

            ARInvoice arInvoice = Base.Document.Current;
            var invoiceExt = arInvoice.GetExtension<CTPARInvoiceExt>();

            if (invoiceExt.UsrCTPIsCurrencyChanged.GetValueOrDefault())
            {
                e.Cache.RaiseExceptionHandling<ARTran.curyUnitPrice>(row, row.CuryUnitPrice, new PXSetPropertyException("Currency is updated, please execute Recalculate Prices action", PXErrorLevel.Warning));
            }
        }

        protected virtual void _(Events.FieldUpdated<ARInvoice, ARInvoice.curyID> e)
        {
            ARInvoice invoice = e.Row;
            if (invoice is null) return;

            // No flag is set when the currency is first filled in (old value null) or when the
            // value does not actually change.
            if (e.OldValue is null || Equals(e.OldValue, e.NewValue)) return;

            var invoiceExt = invoice.GetExtension<CTPARInvoiceExt>();
            invoiceExt.UsrCTPIsCurrencyChanged = true;
            invoiceExt.UsrCTPSyncNeeded = true;
        }

        /// <summary>
        /// The base action runs first, and the currency-changed flag is then cleared in the cache
        /// without a save.
        /// </summary>
        [PXOverride]
        public virtual IEnumerable RecalculateDiscountsAction(PXAdapter adapter,
            Func<PXAdapter, IEnumerable> baseFunc)
        {
            IEnumerable result = baseFunc?.Invoke(adapter);

            // clear CurrencyChangeAlert for ARInvoice
            ARInvoice invoice = Base.Document.Current;
            var invoiceExt = invoice.GetExtension<CTPARInvoiceExt>();
            invoiceExt.UsrCTPIsCurrencyChanged = false;

            return result;
        }
        #endregion

        /// <summary>
        /// The invoice is looked up by RefNbr alone, its flag is set, and the graph is saved. Any
        /// error is only traced, so callers keep going.
        /// </summary>
        public void SetCtpSyncIssueFlag(string refNbr, bool isSyncIssue)
        {
            try
            {
                //NOTE: This is only for the UI
                //during a release the cur doc is returning a new doc so this doc has the last doc hash
                ARInvoice invoice = SelectFrom<ARInvoice>
                    .Where<ARInvoice.refNbr.IsEqual<@P.AsString>>.View.Select(Base, refNbr);

                var invoiceExt = PXCache<ARInvoice>.GetExtension<CTPARInvoiceExt>(invoice);
                invoiceExt.UsrCTPSyncNeeded = isSyncIssue;

                Base.CurrentDocument.Update(invoice);
                Base.Persist();
            }
            catch (Exception e)
            {
                PXTrace.WriteInformation("The Set Sync issue flag mechanism error for invoice: " + refNbr);
                PXTrace.WriteError(e);
            }
        }

        /// <summary>
        /// This returns early when the flag already has the requested value, which avoids a save.
        /// Errors are traced, not thrown.
        /// </summary>
        public void SetCtpSyncIssueFlag(ARInvoice invoice, bool isSyncIssue)
        {
            try
            {
                //NOTE: This is only for the UI

                var invoiceExt = PXCache<ARInvoice>.GetExtension<CTPARInvoiceExt>(invoice);

                if (invoiceExt.UsrCTPSyncNeeded == isSyncIssue)
                    return;

                invoiceExt.UsrCTPSyncNeeded = isSyncIssue;

                Base.CurrentDocument.Update(invoice);
                Base.Persist();
            }
            catch (Exception e)
            {
                PXTrace.WriteInformation("The Set Sync issue flag mechanism error for invoice.");
                PXTrace.WriteError(e);
            }

        }

        /// <summary>
        /// This is the hook for bulk release. When BulkInvoiceReleaseThrottleValue is 0 or less,
        /// the invoice is synced at once. Otherwise it is only flagged for a later sync. On
        /// failure, the flag is set both on the record and directly in the database. Nothing is
        /// written if the invoice could not be loaded.
        /// </summary>
        public static void ProcessBulkClickToPayInvoice(ARRegister ardoc, bool isaborted)
        {
            // Handles the Document release Form
            ARInvoice invoice = null;
            try
            {
                invoice = CastBalancedARDocumentToARInvoice(ardoc);

                var graph = PXGraph.CreateInstance<ARInvoiceEntry>();
                graph.Document.Current = invoice;
                CTPARInvoiceEntry_Extension ext = graph.GetExtension<CTPARInvoiceEntry_Extension>();

                if (ext.CTPSetupData.Current.BulkInvoiceReleaseThrottleValue <= 0)
                {
                    ext.SendSyncClickToPayInvoice(graph, invoice);
                }
                else
                {
                    var invoiceExt = invoice.GetExtension<CTPARInvoiceExt>();
                    invoiceExt.UsrCTPSyncNeeded = true;
                }

                graph.Document.Cache.Update(invoice);
                graph.Persist();
            }
            catch (Exception e)
            {
                PXTrace.WriteError(e);
                if(invoice is null)
                    return;

                var invoiceExt = invoice.GetExtension<CTPARInvoiceExt>();
                invoiceExt.UsrCTPSyncNeeded = true;
                StoreSyncNeeded(invoice);
            }
        }

        #region O3013

        /// <summary>
        /// The invoice is synced before the base email action runs. A sync failure is only traced,
        /// so the email still goes out.
        /// </summary>
        [PXOverride]
        public virtual IEnumerable SendEmail(PXAdapter adapter, Func<PXAdapter, IEnumerable> func)
        {
            try
            {
                CTPSyncClickToPayInvoice.Press();
            }
            catch (Exception e)
            {
                PXTrace.WriteError(e);
            }
            return func?.Invoke(adapter);
        }

        /// <summary>
        /// The invoice is synced before the base print runs, and a sync failure is traced without
        /// blocking the print.
        /// </summary>
        [PXOverride]
        public virtual IEnumerable PrintInvoice(PXAdapter adapter, string reportID,
            Func<PXAdapter, string, IEnumerable> func)
        {
            try
            {
                CTPSyncClickToPayInvoice.Press();
            }
            catch (Exception e)
            {
                PXTrace.WriteError(e);
            }
            return func?.Invoke(adapter, reportID);
        }
        #endregion

        internal static bool IsCrmInvoice(ARRegister invoice) => invoice.DocType == CRM;

        /// <summary>
        /// Credit memos always return false here. Other types depend on whether the customer is
        /// signed up.
        /// </summary>
        private bool IsInvoiceCustomerSignedUpForClickToPay(ARRegister invoice)
        {
            if (IsCrmInvoice(invoice)) return false;
            return IsCustomerSignedUpForClickToPay(Base, invoice.CustomerID, CTPSetupData.Current);
        }

        /// <summary>
        /// This is the mirror of the check above: only a credit memo whose customer is signed up
        /// returns true.
        /// </summary>
        private bool IsApplicationPaymentCrmSatisfied(ARRegister invoice)
        {
            if (IsCrmInvoice(invoice) == false) return false;
            return IsCustomerSignedUpForClickToPay(Base, invoice.CustomerID, CTPSetupData.Current);
        }
    }
}
