/*
 * Mirrors each sales order in the remote CTP service and keeps the order's CTP fields in step with
 * it. The sync action checks that the order is saved and that the customer is set to sync, then
 * builds a request from the addresses, lines and not-yet-synced payments and creates or updates
 * the remote order. It then stores the returned guid, hash and portal link on CTPSOOrderExt and
 * trims remote transactions when the remote balance is below the local unpaid balance. Changes to
 * currency or unpaid balance set UsrCTPSyncNeeded, and printing or emailing runs the sync first
 * while that flag is set. Deleting or cancelling an order zeroes the remote order, and a delete is
 * refused while an authorization is active. The API key and service URLs come from the shared
 * CTPSetup record, and the CTP fields on the current order are read and written by most helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zaldetia.ClickToPay.Api.Client.ViewModels;
using Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders;
using JalleLia;
using JalleLia.Helpers;
using JalleLia.Document.Wrappers;
using Newtonsoft.Json.Linq;
using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Data.Update;
using PX.Objects.AR;
using PX.Objects.CM.Extensions;
using PX.Objects.CS;
using PX.Objects.IN;
using PX.Objects.SO.DAC;
using RestSharp;
using RestSharp.Extensions;

namespace PX.Objects.SO
{
    public class CTPSalesOrderMaint : PXGraphExtension<SOOrderEntry>
    {
        //My Variables
        public PXSetup<CTPSetup> CTPSetupData;

        /// <summary>
        /// Menu container; the other three actions are attached to it in Initialize, so they appear
        /// as its dropdown items.
        /// </summary>
        public PXAction<SOOrder> ClickToPay;
        public PXAction<SOOrder> CTPNavigateToClickToPayLink;
        public PXAction<SOOrder> CTPSyncClickToPaySalesOrder;
        public PXAction<SOOrder> CTPVoidAuthorization;

        public bool AutoSyncOnSave { get; set; } = false;
        
        public Dictionary<string, DateTime> RecentSendDateTimes { get; set;  } = new Dictionary<string, DateTime>();
        
        /// <summary>
        /// The platform calls this to decide whether the extension is loaded at all, so none of the
        /// handlers below run unless CTPActivation reports activation.
        /// </summary>
        public static bool IsActive() => CTPActivation.IsActivated;

        public override void Initialize()
        {
            base.Initialize();
            // Reads the setup record once while the graph is initialised; the local variable
            // itself is not used afterwards.
            CTPSetup ctpSetup = CTPSetupData.Current;
            
            // Adds the link, sync and void actions under the ClickToPay menu button, in that
            // order.
            ClickToPay.AddMenuAction(CTPNavigateToClickToPayLink);
            ClickToPay.AddMenuAction(CTPSyncClickToPaySalesOrder);
            ClickToPay.AddMenuAction(CTPVoidAuthorization);
        }

        #region "ButtonActions"

        /// <summary>
        /// MenuAutoOpen makes a click open the dropdown, which is why the handler below has an
        /// empty body.
        /// </summary>
        [PXButton(MenuAutoOpen = true)]
        [PXUIField(DisplayName = "ClickToPay")]
        protected void clickToPay()
        {
        }

        [PXUIField(DisplayName = "ClickToPay Link")]
        [PXButton]
        protected void cTPNavigateToClickToPayLink()
        {
            // Opens the stored portal link for the current order in the browser.
            SOOrder order = Base.Document.Current;
            CTPSOOrderExt orderExt = order.GetExtension<CTPSOOrderExt>();
            // After a void, ClearDataFromDacAfterVoid sets the link to "Void", which is not an
            // absolute URI, so this check raises the error rather than redirecting.
            if (!Uri.IsWellFormedUriString(orderExt.UsrCTPSOLink, UriKind.Absolute)) throw new PXException("Uri is not well-formed");
            
            // PXRedirectToUrlException is how the platform tells the client to navigate; throwing
            // it is the normal success path, not an error.
            throw new PXRedirectToUrlException(orderExt.UsrCTPSOLink, "Navigate to ClickToPay");
        }

        [PXUIField(DisplayName = "Sync ClickToPay SalesOrder")]
        [PXButton(DisplayOnMainToolbar = false)]
        protected void cTPSyncClickToPaySalesOrder()
        {
            //Get the current sales order
            SOOrder salesOrder = Base.CurrentDocument.Current;

            //Don't do anything if the salesOrderOrder is new
            if (IsNewSalesOrder(salesOrder.OrderNbr)) return;
            
            //Check if the sales order is supposed to sync with CTP
            if (!IsConfiguredToSyncToClickToPay())
            {
                // The customer extension and setup decide opt-in; when they say no, nothing is
                // sent and the user sees this message.
                throw new PXException(
                    "Sales Order could not be uploaded because the customer is not opted into ClickToPay");
            }

            //Send the Sales Order to CTP
            SendSalesOrderToClickToPay(salesOrder);
            
            

            // Ensure CTP and SO account balance is up-to date 
            // after successfully sending order
            decimal? clickToPayBalanceDifference = GetClickToPayBalanceDifference();
            // A negative difference means the remote outstanding balance is lower than the local
            // unpaid balance, for example 70 remote against 100 local gives -30, so 30 is trimmed
            // from the remote transactions; a zero or positive difference leaves them alone.
            if (clickToPayBalanceDifference < 0)
            {
                // Passes the negative difference on; the helper flips its sign to get the amount
                // to trim.
                ReverseClickToPayExternalPayment(clickToPayBalanceDifference);
            }

            // Save updated SO account balance
            SOOrder currentOrder = Base.Document.Current;
            // Saves only while the order is Open or on Hold, so orders in other statuses are
            // synced without being persisted here.
            if (currentOrder != null && currentOrder.Status.IsIn(SOOrderStatus.Open, SOOrderStatus.Hold))
            {
                Base.Actions.PressSave();
            }
        }

        /// <summary>
        /// Voids the order's remote authorization through VoidSalesOrderHelper, keyed by the stored
        /// CTP order guid.
        /// </summary>
        [PXUIField(DisplayName = "Void Authorization")]
        [PXButton(DisplayOnMainToolbar = false)]
        protected void cTPVoidAuthorization()
        {
            CTPSOOrderExt orderExt = Base.CurrentDocument.Current.GetExtension<CTPSOOrderExt>();

            VoidSalesOrderHelper helper = new VoidSalesOrderHelper(orderExt.UsrCTPSOGuid, CTPSetupData.Current);
            bool success = helper.Execute();
            if (success)
            {
                // On success the CTP fields are overwritten with "Void" markers and the order is
                // saved at once.
                ClearDataFromDacAfterVoid();
            }
            else
            {
                // Used when the helper reports failure without an exception; otherwise the
                // helper's exception is wrapped so its message and inner exception reach the user.
                PXException pxException = new PXException("Void Failed: {0}", "No Exception Data");
                if (helper.ExecutionException != null)
                {
                    pxException = new PXException(helper.ExecutionException, "Void Failed: {0}", helper.ExecutionException.Message);
                }
                throw pxException;
            }
        }

        #endregion


        #region "Event Handlers"

        /// <summary>
        /// Runs the base recalculation first, then clears the currency-changed flag, which removes
        /// the line price error raised in the SOLine RowSelected handler.
        /// </summary>
        [PXOverride]
        public virtual IEnumerable RecalculateDiscountsAction(PXAdapter adapter, Func<PXAdapter, IEnumerable> baseFunc)
        {
            IEnumerable result = baseFunc?.Invoke(adapter);
            SOOrder row = Base.Document.Current;
            CTPSOOrderExt orderExt = row.GetExtension<CTPSOOrderExt>();
            orderExt.UsrCTPIsCurrencyChanged = false;
            return result;
        }

        /// <summary>
        /// When the order needs a sync, the sync action runs before the base print so the remote
        /// order matches the printed document; if the sync throws, the print does not happen.
        /// </summary>
        [PXOverride]
        public IEnumerable PrintSalesOrder(PXAdapter adapter, string reportID,
            PrintSalesOrderDelegate baseMethod)
        {
            var order = Base.Document.Current;
            if (order?.GetExtension<CTPSOOrderExt>()?.UsrCTPSyncNeeded == true)
                CTPSyncClickToPaySalesOrder.Press();
            return baseMethod(adapter, reportID);
        }

        /// <summary>
        /// Same pre-sync as printing: the sync runs before the base email while UsrCTPSyncNeeded is
        /// true.
        /// </summary>
        [PXOverride]
        public IEnumerable EmailSalesOrder(PXAdapter adapter, string reportID,
            PrintSalesOrderDelegate baseMethod)
        {
            var order = Base.Document.Current;
            if (order?.GetExtension<CTPSOOrderExt>()?.UsrCTPSyncNeeded == true)
                CTPSyncClickToPaySalesOrder.Press();
            return baseMethod(adapter, reportID);
        }

        /// <summary>
        /// Flags the unit price of every displayed line as an error while the order's currency has
        /// changed and prices have not been recalculated.
        /// </summary>
        protected virtual void _(Events.RowSelected<SOLine> e)
        {
            SOLine row = e.Row;
            if (row == null) return;
            SOOrder order = Base.Document.Current;
            CTPSOOrderExt orderExt = order.GetExtension<CTPSOOrderExt>();
            // The flag is set by the curyID FieldUpdated handler and cleared only by the
            // RecalculateDiscountsAction override.
            if (orderExt.UsrCTPIsCurrencyChanged == true)
            {
                e.Cache.RaiseExceptionHandling<SOLine.curyUnitPrice>(row, row.CuryUnitPrice,
                    new PXSetPropertyException("Currency is updated, please execute Recalculate Prices action",
                        PXErrorLevel.Error));
            }
        }
        
        /// <summary>
        /// Changing currency both marks line prices as stale and queues a remote sync.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<SOOrder, SOOrder.curyID> e)
        {
            SOOrder row = e.Row;
            if (row == null) return;
            // Skips the first assignment from null and writes that keep the same value, so only a
            // real change from one currency to another sets the flags.
            if (e.OldValue == null || Equals(e.OldValue, e.NewValue)) return;
            CTPSOOrderExt orderExt = row.GetExtension<CTPSOOrderExt>();
            orderExt.UsrCTPIsCurrencyChanged = true;
            orderExt.UsrCTPSyncNeeded = true;
        }
        
        /// <summary>
        /// Any real change of the unpaid balance, such as a payment applied, marks the order for a
        /// remote sync; the initial set from null and no-change writes are ignored.
        /// </summary>
        protected virtual void _(Events.FieldUpdated<SOOrder, SOOrder.curyUnpaidBalance> e)
        {
            SOOrder row = e.Row;
            if (row == null) return;
            if (e.OldValue == null || Equals(e.OldValue, e.NewValue)) return;
            CTPSOOrderExt orderExt = row.GetExtension<CTPSOOrderExt>();
            orderExt.UsrCTPSyncNeeded = true;
        }
        
        /// <summary>
        /// Both checks run in turn; either one can cancel the delete, and the remote order is
        /// zeroed only when neither did.
        /// </summary>
        public virtual void _(Events.RowDeleting<SOOrder> e)
        {
            var orderExt = Base.CurrentDocument.Current.GetExtension<CTPSOOrderExt>();

            // An authorization counts as downloaded when UsrCTPAuthTransactionID is set and is not
            // the "Void" marker.
            if (HasDownloadedAuthorization(orderExt))
            {
                e.Cancel = true;
                NotifyUserOfBlockedDelete("Sales Orders With Active Authorizations Cannot Be Deleted. You must first "+
                                          "Void the Authorization before you can delete a SO");
            }

            
            // This check asks the remote service whether payments exist that have not been
            // downloaded yet, so it makes a network call on every delete of a synced order.
            if (HasAClickToPaySoGuid(orderExt) && HasUnDownloadedPayments(orderExt))
            {
                e.Cancel = true;
                NotifyUserOfBlockedDelete("Sales Orders With Undownloaded Authorizations Cannot Be Deleted. You must first download " +
                                          "then void the Authorization before you can delete a SO");
            }
            else if (HasAClickToPaySoGuid(orderExt) && !e.Cancel)
            {
                MarkSOAsZeroBalance(orderExt.UsrCTPSOGuid);
            }
        }

        /// <summary>
        /// When an order is cancelled, its remote order's amounts and line amounts are set to zero.
        /// </summary>
        public virtual void _(Events.FieldUpdated<SOOrder, SOOrder.cancelled> e)
        {
            var row = e.Row;
            var orderExt = Base.CurrentDocument.Current.GetExtension<CTPSOOrderExt>();
            if (row.Cancelled == true)
            {
                MarkSOAsZeroBalance(orderExt.UsrCTPSOGuid);
            }   
        }

        /// <summary>
        /// Handler form that receives the base handler and simply calls it with the same cache and
        /// arguments.
        /// </summary>
        public void _(Events.RowDeleting<SOOrder> e, PXRowDeleting baseMethod)
        {
            baseMethod(e.Cache, e.Args);
        }
        
        

        #endregion


        #region "Helper Methods"
        
        /// <summary>
        /// The Order number that is used to create and update CTP Sales orders.
        /// This is used to check if a Sales Order is new or not because new Sales
        /// Orders don't have an order number.
        /// </summary>
        private bool IsNewSalesOrder(string orderNbr)
        {
            // Reads the auto-numbering sequence of the current order type; its NewSymbol is the
            // placeholder shown as the order number before the first save.
            Numbering newNumbering = SelectFrom<Numbering>.Where<Numbering.numberingID.
                    IsEqual<SOOrderType.orderNumberingID.FromCurrent>.
                    And<Numbering.userNumbering.IsEqual<boolFalse>>>.
                    View.Select(Base);

            // An order counts as new when its number, trimmed, equals that placeholder;
            // surrounding spaces on either side are ignored.
            return orderNbr?.Trim() == newNumbering?.NewSymbol?.Trim();
        }
        
        /// <summary>
        /// Trims the remote order's transactions by the given shortfall, taking as much as possible
        /// from each one in turn.
        /// </summary>
        private void ReverseClickToPayExternalPayment(decimal? clickToPayBalanceDifference)
        {
            // Reverse amount changed when the order balance updated by SO_Update in Cytpto Pay
            // by sending a negated external payment item to rebalance the order Transaction amounts
            int multiplierToReverseWriteOff = -1;
            // With a difference of -30 this gives 30 to trim.
            decimal? tranAmountToWriteOff = clickToPayBalanceDifference * multiplierToReverseWriteOff;
            
            string apiKey = CTPSetupData.Current.CtpApiKey;
                
            //Connect to CTP and get SO data using the Guid
            CTPSOOrderExt salesOrderExt = Base.CurrentDocument.Current.GetExtension<CTPSOOrderExt>();
            string soGuid = salesOrderExt.UsrCTPSOGuid;

            var requestModel = new QueryRequestVm
            {
                ApiKey = apiKey,
                SoGuid = soGuid
            };

            // The remote query here goes through a client created on a new payment entry graph,
            // while the updates in AdjustTransactionAmount use the sales order graph.
            PXGraph paymentEntryGraph = PXGraph.CreateInstance<ARPaymentEntry>();
            CTPAcumatica ctpAcumatica = CTPAcumatica.Create(paymentEntryGraph);
            var queryResponse = ctpAcumatica.Client.QuerySalesOrder(requestModel);
            
            // Only the first returned sales order is used; no orders or no transactions both end
            // in the exception below.
            var transactions = queryResponse.SalesOrders.FirstOrDefault()?.Transactions;

            if (transactions == null)
            {
                throw new PXException("No transaction Data was found from the SO data retrieved from acumatica");
            }
            
            // Example with 30 to trim and remote amounts 20 then 50: the first is cut by 20 to 0,
            // leaving 10; the second is cut by 10 to 40, leaving 0; any later transaction is sent
            // back with a cut of 0.
            foreach (var transaction in transactions)
            {
                decimal? tranAmountForWriteOff = transaction.Amount;
                if (tranAmountForWriteOff > tranAmountToWriteOff) 
                    tranAmountForWriteOff = tranAmountToWriteOff;

                // Each transaction is sent as a separate remote update.
                AdjustTransactionAmount(transaction, tranAmountForWriteOff);

                tranAmountToWriteOff -= tranAmountForWriteOff;
            }
        }
        
        /// <summary>
        /// Sends one update that replaces a remote transaction's amount with its current amount
        /// minus the given write-off, keeping the gateway and gateway id so the service can match
        /// it.
        /// </summary>
        private void AdjustTransactionAmount(TransactionVm transactionVm, decimal? tranAmountToWriteOff)
        {
            string apiKey = CTPSetupData.Current.CtpApiKey;
                
            //Connect to CTP and get SO data using the Guid
            CTPSOOrderExt salesOrderExt = Base.CurrentDocument.Current.GetExtension<CTPSOOrderExt>();
            string soGuid = salesOrderExt.UsrCTPSOGuid;

            // For example an amount of 50 with a write-off of 10 is sent as 40; a write-off equal
            // to the amount sends 0.
            decimal? remainingTransactionAmount = transactionVm.Amount - tranAmountToWriteOff;
            
            TransactionVm adjustedTransaction = new TransactionVm
            {
                Gateway = transactionVm.Gateway,
                GatewayId = transactionVm.GatewayId,
                Amount = remainingTransactionAmount
            };
                
            var requestModel = new UpdateRequestVm
            {
                ApiKey = apiKey,
                Guid = soGuid,
                Transactions = new List<TransactionVm>
                {
                    adjustedTransaction
                }
            };

            CTPAcumatica ctpAcumatica = CTPAcumatica.Create(Base);
            var response = ctpAcumatica.Client.UpdateSalesOrder(requestModel);
                
            // Any status other than success is turned into a user-facing exception carrying the
            // service's error message.
            if (response.StatusCode != StatusCodes.Success)
            {
                throw new PXException("Error: " + response.ErrorMessage);
            }
        }
        
        /// <summary>
        /// Returns the difference between the outstanding order balance in ClickToPay
        /// and the unpaid balance of the order in Acumatica.
        /// </summary>
        private decimal? GetClickToPayBalanceDifference()
        { 
            //Connect to CTP and get SO data using the Guid
            string apiKey = CTPSetupData.Current.CtpApiKey;                    
            // The difference is remote OutstandingBalance minus local CuryUnpaidBalance, for
            // example 70 - 100 = -30.
            CTPSOOrderExt salesOrderExt = Base.CurrentDocument.Current.GetExtension<CTPSOOrderExt>();
            string soGuid = salesOrderExt.UsrCTPSOGuid;

            var requestModel = new QueryRequestVm
            {
                ApiKey = apiKey,
                SoGuid = soGuid
            };
            
            CTPAcumatica ctpAcumatica = CTPAcumatica.Create(Base);
            var queryResponse = ctpAcumatica?.Client?.QuerySalesOrder(requestModel);
            SoStructure soRecord = queryResponse?.SalesOrders?.FirstOrDefault();
            // Fails when the query returns nothing or no client could be created, since there is
            // no balance to compare.
            if (soRecord == null) throw new Exception("Failed to retrieve Sales Order balance from ClickToPay");
            var unPaidBalanceInCtp = queryResponse.SalesOrders.FirstOrDefault().Order.OutstandingBalance;
            // A null local unpaid balance counts as 0, so the difference then equals the remote
            // outstanding balance.
            var soUnpaidBalance = Base.CurrentDocument.Current.CuryUnpaidBalance ?? 0;
            return unPaidBalanceInCtp - soUnpaidBalance;
        }

        /// <summary>
        /// An adjustment counts as unsynced when it has no CTP extension or its synced flag is
        /// false or null.
        /// </summary>
        private bool IsSoAdjustUnSynced(PXResult<SOAdjust> pxResult)
        {
            var adjustExt = ((SOAdjust)pxResult).GetExtension<PX.Objects.AR.CTPSoAdjustExt>();
            return adjustExt == null || adjustExt.UsrCTPSyncedWithClickToPay != true;
        }
        
        /// <summary>
        /// Writes the "Void" marker into the link, authorization transaction id and payment id and
        /// zeroes the authorized amount, then saves right away so the markers are stored.
        /// </summary>
        private void ClearDataFromDacAfterVoid()
        {
            CTPSOOrderExt orderExt = Base.CurrentDocument.Current.GetExtension<CTPSOOrderExt>();
            // HasDownloadedAuthorization treats this marker as no authorization, which lets a
            // voided order be deleted.
            orderExt.UsrCTPSOLink = "Void";
            orderExt.UsrCTPAuthTransactionID = "Void";
            orderExt.UsrAuthCtpPaymentId = "Void";
            orderExt.UsrCTPAuthAmount = 0.0M;
            Base.CurrentDocument.Update(Base.CurrentDocument.Current);
            Base.Persist();
        }
        
        [PXOverride]
        public void Persist(PersistDelegate baseMethod)
        {
            var order = Base.CurrentDocument.Current;
            
            if (order is not null)
            {
                CTPSOOrderExt orderExt = order.GetExtension<CTPSOOrderExt>();
                
            }

            baseMethod();
        }

        /// <summary>
        /// Builds the same JSON body that UpdateCtpSalesOrder hashes, with the order guid left out
        /// in both, so the two hashes can be compared for the same order data.
        /// </summary>
        private bool HashDoesNotMatchPreviousSave()
        {
            SOOrder order = Base.CurrentDocument.Current;
            CTPSOOrderExt salesOrderExt = order.GetExtension<CTPSOOrderExt>();
            var customerGuid = GetCustomerGuid(Base.customer.Current);
            var hashCode = GetHashCode(BuildSoJsonBody(order, salesOrderExt, customerGuid, true));
            return (salesOrderExt.UsrCTPPreviousHash != hashCode);
        }
        
        /// <summary>
        /// Success is judged by the raw response text containing a statusClassCode of 1, not by the
        /// HTTP status.
        /// </summary>
        private static bool HasExpectedSendExternalPaymentResponse(IRestResponse response)
            => response.Content.Contains("statusClassCode\":1");

        /// <summary>
        /// Root URL of the service API; SendExternalPayment appends its own path to it.
        /// </summary>
        private string EndPointRoot => CTPSetupData.Current.CtpUrl;

        private bool IsConfiguredToSyncToClickToPay()
        {
            Customer customer = Base.customer.Current;
            var customerExt = customer?.GetExtension<PX.Objects.AR.CTPCustomerExt>();
            // Loads the setup record on demand when the view has none, which throws if no setup
            // row exists.
            if (CTPSetupData.Current == null) InitializeCtpSetupData();
            // The customer extension may be null here when no customer is current; the decision is
            // left to CTPCustomerMaintExt.
            return PX.Objects.AR.CTPCustomerMaintExt.IsConfiguredToSyncSalesOrdersToClickToPay(customerExt, CTPSetupData.Current);
        }

        private void InitializeCtpSetupData()
        {
            CTPSetupData.Current =
                SelectFrom<CTPSetup>.View.
                    Select(Base).FirstOrDefault();
            
            if (CTPSetupData.Current == null) throw new PXException("ClickToPay was unable to find a valid setup record");
        }
        
        /// <summary>
        /// Chooses which pair of default names ParseContactName falls back to.
        /// </summary>
        private enum SoContactType
        {
            BillTo, ShipTo
        }

        private const string ContentType = "Content-Type";
        private const string ApplicationJson = "application/json";
        private const string SoUpdateEndpointSuffix = "/SO/UPDATE";
        private const string SoQueryEndpointSuffix = "/SO/QUERY";
        private const string CtpCreateSoEndpoint = "/SO/CREATE";
        /// <summary>
        /// Fallback bill-to name used when the bill-to contact is missing or has no parsable name.
        /// </summary>
        private const string DefaultBillToFirstName = "Accounts";
        private const string DefaultBillToLastName = "Receivable";
        /// <summary>
        /// Fallback ship-to name used when the ship-to contact is missing or has no parsable name.
        /// </summary>
        private const string DefaultShipToFirstName = "Receiving";
        private const string DefaultShipToLastName = "Department";

        /// <summary>
        /// Sends the order to the service and stores the results on the order extension. Any
        /// exception, including ones raised by the helpers it calls, marks the order as needing a
        /// sync and is rethrown as a PXException holding only the original message.
        /// </summary>
        private void SendSalesOrderToClickToPay(SOOrder salesOrder)
        {
            try
            {
                // Send request for the following fields.
                CTPSOOrderExt salesOrderExt = salesOrder.GetExtension<CTPSOOrderExt>();
                // A stored CTP order guid means the remote order already exists, so the order is
                // updated rather than created.
                bool soIsAlreadyDefined = salesOrderExt.UsrCTPSOGuid.HasValue();

                // May run the customer sync action when the customer has no CTP guid yet.
                string customerGuid = GetCustomerGuid(Base.customer.Current);

                if (string.IsNullOrEmpty(customerGuid))
                {
                    throw new PXException("Customer is not found in ClickToPay. Please synchronize CTP customer details using Customers screen");
                }
                
                CTPAcumatica ctpAcumatica = CTPAcumatica.Create(Base);
                
                // Building the request also marks unvoided, unsynced payment adjustments as synced
                // in the cache.
                SoStructure soBaseRequest = CreateRequestBody(salesOrder, salesOrderExt, customerGuid);

                if (!soIsAlreadyDefined)
                {
                    // Create stores the new remote guid on the extension, which SetCtpSoLink below
                    // needs to fetch the link code.
                    CreateCtpSalesOrder(ctpAcumatica, soBaseRequest, salesOrder);
                }
                else
                {
                    UpdateCtpSalesOrder(ctpAcumatica, soBaseRequest, salesOrder);
                }

                SetCustomerGuidIfNotAlreadySet(salesOrderExt);
                
                // Must follow create or update, because GetCtpSoCode throws when the order has no
                // remote guid.
                SetCtpSoLink(salesOrder, salesOrderExt);

                // The flag is cleared only after every remote call above has succeeded.
                salesOrderExt.UsrCTPSyncNeeded = false;
                Base.CurrentDocument.Update(salesOrder);
            }
            catch (Exception ex)
            {
                MarkSoAsHavingASyncIssue(salesOrder);
                throw new PXException(ex.Message);
            }
        }
        
        /// <summary>
        /// Sets UsrCTPSyncNeeded and pushes the change to the cache; if the flag is already true it
        /// returns without touching the cache.
        /// </summary>
        private void MarkSoAsHavingASyncIssue(SOOrder salesOrder)
        {
            var salesOrderExt = salesOrder.GetExtension<CTPSOOrderExt>();
            var current = salesOrderExt.UsrCTPSyncNeeded;
            if (current == true) return;
            salesOrderExt.UsrCTPSyncNeeded = true;
            Base.CurrentDocument.Update(salesOrder);
        }
        
        /// <summary>
        /// Returns the customer's CTP guid, syncing the customer to the service first when the guid
        /// is empty.
        /// </summary>
        private static string GetCustomerGuid(Customer customer)
        {
            var customerGuid = customer?.GetExtension<PX.Objects.AR.CTPCustomerExt>()?.UsrCTPCustomerGuid;
            if (!string.IsNullOrEmpty(customerGuid)) return customerGuid;

            // Fetch CTP Customer Guid if it's not there
            var custMaint = PXGraph.CreateInstance<PX.Objects.AR.CustomerMaint>();
            custMaint.CurrentCustomer.Current = customer;
            var extension = custMaint.GetExtension<PX.Objects.AR.CTPCustomerMaintExt>();
            extension.CTPSyncClickToPayCustomer.Press();
            // The guid is read again from the customer record passed in; a null result means the
            // sync produced no guid for it.
            return customer?.GetExtension<PX.Objects.AR.CTPCustomerExt>()?.UsrCTPCustomerGuid;
        }
        
        /// <summary>
        /// Requests the order's link code from the service and builds the customer-facing order
        /// link from the portal root and that code.
        /// </summary>
        private void SetCtpSoLink(SOOrder salesOrder, CTPSOOrderExt salesOrderExt)
        {
            //Get the portal root URL (everything except /Invoices/ClickToPay)
            string ctpPortalUrl = CTPSetupData.Current.CtpPortalUrl.Replace("/Invoices/ClickToPay", "");

            //Get CTP SO Code
            salesOrderExt.UsrCTPSoCode = GetCtpSoCode(
                salesOrderExt.UsrCTPSOGuid, PXInstanceHelper.CurrentCompany.ToString(), salesOrder.CustomerID.ToString());

            //Set CTP SO Link to the SO
            string customerSoLink = ctpPortalUrl + "/SalesOrders/ClickToPay" + "?code=" + salesOrderExt.UsrCTPSoCode;
            // The field is assigned only when the link changed, so an unchanged link leaves the
            // field as it was.
            if (salesOrderExt.UsrCTPSOLink != customerSoLink)
                salesOrderExt.UsrCTPSOLink = customerSoLink;
        }
        
        /// <summary>
        /// Asks the service's /SO/GETCODE endpoint for the link code of a remote order, identified
        /// by the API key, company, customer and order guid.
        /// </summary>
        private string GetCtpSoCode(string usrCtpSoGuid, string companyId, string customerId)
        {
            if (string.IsNullOrEmpty(usrCtpSoGuid))
            {
                throw new PXException("GetCTPSoCode Expects a Guid where none was provided");
            }
            
            // The request body is assembled by string concatenation, so the values are inserted
            // without JSON escaping.
            var json = @"{
 apiKey: """ + CTPSetupData.Current.CtpApiKey + @""",
  companyId: """ + companyId + @""",
 customerId: """ + customerId + @""",
 salesOrderId: """ + usrCtpSoGuid + @"""}";

            
            //Endpoint to CTP to get the sales order code
            JObject data = PostCtpRequest("/SO/GETCODE", json);

            //Jtoken object we're interested in
            return (string)data["clickToPayLinkCode"];
        }

        /// <summary>
        /// Fills the customer's CTP guid and portal link from the remote order data when the
        /// customer has none yet, and saves the customer through its own graph.
        /// </summary>
        private void SetCustomerGuidIfNotAlreadySet(CTPSOOrderExt salesOrderExt)
        {
            var customer = Base.customer.Current;
            var customerExt = customer.GetExtension<PX.Objects.AR.CTPCustomerExt>();
            // Stops when the customer has no CTP extension, already has a guid, or the order has
            // no remote guid to query.
            if (customerExt == null) return;
            if (!string.IsNullOrEmpty(customerExt.UsrCTPCustomerGuid)) return;
            if (salesOrderExt.UsrCTPSOGuid is null) return;
            JObject data = GetSoData(salesOrderExt.UsrCTPSOGuid);
            JArray salesOrders = (JArray)data["salesOrders"];
            
            // Takes the "guid" of the first entry in the returned "salesOrders" array; null when
            // the array is missing or empty.
            string value = salesOrders?.First?["guid"]?.ToString();
            string ctpPortalUri = CTPSetupData.Current.CtpPortalUrl + "/Customer/" + value;
            
            // Guards against writing the same value again before a separate customer graph is
            // created and saved.
            if (customerExt.UsrCTPCustomerGuid == value) return;

            PX.Objects.AR.CustomerMaint graph = PXGraph.CreateInstance<PX.Objects.AR.CustomerMaint>();
            graph.CurrentCustomer.Current = customer;
            customerExt.UsrCTPCustomerGuid = value;
            customerExt.UsrCTPCustomerLink = ctpPortalUri;
            graph.CurrentCustomer.Update(customer);
            graph.Persist();
        }

        /// <summary>
        /// Queries the remote order by guid through the raw JSON endpoint and returns the parsed
        /// response.
        /// </summary>
        public JObject GetSoData(string soGuid)
        {
            if (string.IsNullOrEmpty(soGuid)) throw new PXException("The expected soGuid is missing from the DAC extension");

            string apiKey = CTPSetupData.Current.CtpApiKey;
            string json = @"{
  ""apiKey"": """ + apiKey + @""",
  ""SoGuid"": """ + soGuid + @"""
}";

            return PostCtpRequest(SoQueryEndpointSuffix, json);
        }
        
        /// <summary>
        /// Assembles the typed request used by both create and update: bill-to and ship-to
        /// addresses with names, one item per order line, unsynced payments, platform ids, order
        /// totals and customer ids.
        /// </summary>
        public SoStructure CreateRequestBody(SOOrder salesOrder, CTPSOOrderExt salesOrderExt, string customerGuid)
        {
            // Billing    
            var billAddress = GetSoAddress(salesOrder.BillAddressID);
            // The contact and address lookups use First and throw when no record matches, so a
            // missing address or contact fails the whole sync.
            var billContact = GetSoContact(salesOrder.BillContactID);
            CTPArInvoiceWrapper.CtpContactName billToNames = ParseContactName(billContact, SoContactType.BillTo);
            
            // Shipping
            var shipAddress = GetSoAddress(salesOrder.ShipAddressID);
            var shipContact = GetSoContact(salesOrder.ShipContactID);
            var shipToNames = ParseContactName(shipContact, SoContactType.ShipTo);
            
            List<LineItemVm> lineItems = new List<LineItemVm>();

            // Lines are selected by the order's RefNbr and OrderType; each becomes one item with
            // bundle "bundle1" and zero tax fields.
            foreach (var row in PXSelect<SOLine, Where<SOLine.orderNbr, Equal<Required<SOOrder.orderNbr>>,
                         And<SOLine.orderType, Equal<Required<SOOrder.orderType>>>>>.Select(Base, salesOrder.RefNbr, salesOrder.OrderType))
            {
                SOLine line = row;
                LineItemVm lineItemVm = new LineItemVm
                {
                    BundleId = "bundle1",
                    IsKit = false,
                    Description = line.TranDesc,
                    Amount = line.CuryExtPrice ?? 0,
                    BasePrice = line.CuryUnitPrice ?? 0,
                    BundleDiscount = line.CuryDiscAmt ?? 0,
                    Quantity = line.Qty,
                    Tax = 0,
                    VatTax = 0,
                    Discount = line.CuryDiscAmt ?? 0,
                    DiscountPer = 0,
                };
                
                lineItems.Add(lineItemVm);
            }
            
            // Transactions
            var adjustmentResultList = Base.Adjustments.Select();
            // Only adjustments not yet flagged as synced become transactions, so each payment is
            // sent once per successful sync.
            var adjustmentEnumerable = adjustmentResultList.Where(IsSoAdjustUnSynced);
            List<TransactionVm> transactions = new List<TransactionVm>();
            foreach (var row in adjustmentEnumerable)
            {
                var soAdjust = (SOAdjust)row;
                // Voided adjustments are neither sent nor flagged here; a null Voided value does
                // not equal false, so such rows are skipped as well.
                if (soAdjust.Voided == false)
                {
                    var transaction = new TransactionVm
                    {
                        Type = TransactionType.External,
                        Gateway = Gateway.Erp,
                        GatewayId = soAdjust.AdjgRefNbr,
                        Amount = soAdjust.AdjAmt ?? 0,
                        AuthDate = soAdjust.AdjdDocDate ?? default
                    };

                    var adjustExt = soAdjust.GetExtension<PX.Objects.AR.CTPSoAdjustExt>();
                    // The synced flag is set while the body is built, before any request is sent,
                    // and is written to the database only when the graph is saved.
                    adjustExt.UsrCTPSyncedWithClickToPay = true;
                    Base.Adjustments.Cache.Update(soAdjust);
                    transactions.Add(transaction);
                }
            }
            
            //API Request Body
            SoStructure payload = new SoStructure
            {
                Billing = new AddressViewModel
                {
                    Line1 = billAddress.AddressLine1,
                    Line2 = string.IsNullOrEmpty(billAddress.AddressLine2) ? "-" : billAddress.AddressLine2,
                    City = billAddress.City,
                    State = billAddress.State,
                    Country = billAddress.CountryID,
                    FirstName = billToNames.FirstName,
                    LastName = billToNames.LastName,
                    PostalCode = billAddress.PostalCode
                },
                Shipping = new AddressViewModel
                {
                    Line1 = shipAddress.AddressLine1,
                    Line2 = string.IsNullOrEmpty(shipAddress.AddressLine2) ? "-" : shipAddress.AddressLine2,
                    City = shipAddress.City,
                    State = shipAddress.State,
                    Country = shipAddress.CountryID,
                    FirstName = shipToNames.FirstName,
                    LastName = shipToNames.LastName,
                    PostalCode = shipAddress.PostalCode
                },
                Platform = new PlatformVm
                {
                    Id = PXInstanceHelper.InstanceID,
                    CompanyId = PXInstanceHelper.CurrentCompany.ToString()
                },
                Order = new OrderVm
                {
                    Currency = salesOrder.CuryID,
                    Amount = salesOrder.CuryDocBal,
                    PlatformDocumentId = salesOrder.OrderNbr,
                    IsDeposit = IsConfiguredForCapture(),
                    PoNumber = salesOrder.CustomerOrderNbr ?? "verbal",
                    Tax = salesOrder.CuryTaxTotal ?? 0,
                    Shipping = salesOrder.CuryFreightTot ?? 0,
                    Description = !string.IsNullOrEmpty(salesOrder.DocDesc) ? salesOrder.DocDesc : "-",
                    Comments = !string.IsNullOrEmpty(salesOrder.DocDesc) ? salesOrder.DocDesc : "-",
                    Coupon = 0,
                    LineItemCount = 0,
                    BundleDiscountTotal = 0,
                    BundleIds = new List<string> {"bundle1", "bundle2", "bundle3"}
                },   
                LineItems = lineItems,
                Customer = new CustomerVm
                {
                    Guid = customerGuid,
                    PlatformId = salesOrder.CustomerID.ToString(),
                    ErpId = salesOrder.CustomerID.ToString()
                }
            };
            
            // Transactions are attached only when at least one was collected, leaving the field
            // unset otherwise.
            if (transactions.Count > 0)
            {
                payload.Transactions = transactions;
            }
            
            // The guid is included only for an order that already exists remotely;
            // UpdateCtpSalesOrder reads it from here.
            if (!string.IsNullOrEmpty(salesOrderExt.UsrCTPSOGuid))
            {
                payload.Guid = salesOrderExt.UsrCTPSOGuid;
            }

            
            return payload;
        }

        /// <summary>
        /// Creates the remote order from the prepared request and stores the returned guid and a
        /// hash of the request.
        /// </summary>
        private void CreateCtpSalesOrder(CTPAcumatica ctpAcumatica, SoStructure soBaseRequest,
            SOOrder salesOrder)
        {
            CreateRequestVm body = new CreateRequestVm();
            Numbering? newNumbering = SelectFrom<Numbering>.Where<Numbering.numberingID.
                    IsEqual<SOOrderType.orderNumberingID.FromCurrent>.
                    And<Numbering.userNumbering.IsEqual<boolFalse>>>.
                    View.Select(Base);
            // Orders still showing the numbering placeholder are skipped without any request or
            // error.
            if (salesOrder.OrderNbr.Trim() != newNumbering?.NewSymbol?.Trim()) 
            {
                CTPSOOrderExt ctpSoOrderExt = salesOrder.GetExtension<CTPSOOrderExt>();
                if (ctpSoOrderExt != null)
                {
                    body.ApiKey = CTPSetupData.Current.CtpApiKey;
                    body.Billing = soBaseRequest.Billing;
                    body.Shipping = soBaseRequest.Shipping;
                    body.Platform = soBaseRequest.Platform;
                    body.Order = soBaseRequest.Order;
                    body.LineItems = soBaseRequest.LineItems;
                    body.Customer = soBaseRequest.Customer;
                    body.Transactions = soBaseRequest.Transactions;
                    // The hash is taken from body.ToString() before the guid is set, so the
                    // optional guid does not affect it.
                    var hashCode = GetHashCode(body.ToString());
                    // Don't set the GUID in the request if its new
                    if (!string.IsNullOrEmpty(ctpSoOrderExt.UsrCTPSOGuid))
                    {
                        body.Guid = ctpSoOrderExt.UsrCTPSOGuid;
                    }

                    // A non-success status raises an error and leaves the guid and hash unchanged.
                    CreateResponseVm response = ctpAcumatica.Client.CreateSalesOrder(body);
                    if (response.StatusCode != StatusCodes.Success)
                    {
                        throw new PXException("Error: " + response.ErrorMessage);
                    }

                    // From here on SendSalesOrderToClickToPay treats the order as existing and
                    // uses update instead of create.
                    ctpSoOrderExt.UsrCTPSOGuid = response.SoGuid;
                    ctpSoOrderExt.UsrCTPPreviousHash = hashCode;
                }
            }
        }

        /// <summary>
        /// Sends the prepared request as an update of the existing remote order and stores a hash
        /// of the order JSON on success.
        /// </summary>
        private void UpdateCtpSalesOrder(CTPAcumatica ctpAcumatica, SoStructure soBaseRequest, 
            SOOrder salesOrder)
        {
            CTPSOOrderExt ctpSoOrderExt = salesOrder.GetExtension<CTPSOOrderExt>();
            // With this payment id stored the method returns at once: no update is sent and the
            // stored hash stays as it was.
            if (ctpSoOrderExt.UsrAuthCtpPaymentId == "-1") return;
            UpdateRequestVm body = new UpdateRequestVm
            {
                ApiKey = CTPSetupData.Current.CtpApiKey,
                Guid = soBaseRequest.Guid,
                Billing = soBaseRequest.Billing,
                Shipping = soBaseRequest.Shipping,
                Platform = soBaseRequest.Platform,
                Order = soBaseRequest.Order,
                LineItems = soBaseRequest.LineItems,
                Customer = soBaseRequest.Customer,
                Transactions = soBaseRequest.Transactions
            };
            // The hash is built from BuildSoJsonBody with the guid suppressed, the same form
            // HashDoesNotMatchPreviousSave uses, so those two can be compared.
            var hashCode = GetHashCode(BuildSoJsonBody(salesOrder, ctpSoOrderExt, soBaseRequest.Customer.Guid, true));
            CreateResponseVm response = ctpAcumatica.Client.UpdateSalesOrder(body);
            if (response.StatusCode != StatusCodes.Success)
            {
                throw new PXException("Error: " + response.ErrorMessage);
            }

            // Stored only after a successful response, so a failed update keeps the previous hash.
            ctpSoOrderExt.UsrCTPPreviousHash = hashCode;
        }

        /// <summary>
        /// Decides the order's IsDeposit value: the customer's behavior wins, the setup default
        /// applies when the customer's value matches none of the three cases, and None at either
        /// level throws.
        /// </summary>
        private bool IsConfiguredForCapture()
        {
            CTPSOOrderExt so = Base.CurrentDocument.Current.GetExtension<CTPSOOrderExt>();
            var customerExt = Base.customer.Current.GetExtension<PX.Objects.AR.CTPCustomerExt>() ?? throw new ArgumentNullException("Null value found in IsConfiguredForCapture() for customerExt variable");
            // For example a customer set to Authorize returns false even when the setup default is
            // Sale.
            switch (customerExt.UsrCTPSoBehavior)
            {
                case CTPSoBehavior.Sale:
                    return true;
                case CTPSoBehavior.Authorize:
                    return false;
                case CTPSoBehavior.None:
                    throw new Exception("system is configured to not engage CTP for this order");
            }

            // Fall back to the setup-level behavior
            switch (CTPSetupData.Current.DefaultSoBehavior)
            {
                case CTPSoBehavior.Authorize:
                    return false;
                case CTPSoBehavior.Sale:
                    return true;
                case CTPSoBehavior.None:
                    throw new Exception("system is configured to not engage CTP for this order");
            }

            // Always default to deposit for now
            return true;
        }
        
        /// <summary>
        /// Run a CTP Request
        /// </summary>
        private JObject PostCtpRequest(string suffix, string body)
        {
            var client = new RestClient(CTPSetupData.Current.CtpUrl + suffix)
            {
                Timeout = -1,
            };
            var request = new RestRequest(Method.POST);
            request.AddHeader(ContentType, ApplicationJson);
            request.AddParameter(ApplicationJson, body, ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            // Only a 404 becomes a specific error; any other status goes on to parsing, and a
            // reply that is not JSON makes JObject.Parse throw.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                throw new PXException("Requested resource not found");
            }

            return JObject.Parse(response.Content);
        }

        /// <summary>
        /// Sets the remote order's amount and outstanding balance to zero and replaces each remote
        /// line item with a zero-amount item, so the remote order no longer asks for payment.
        /// </summary>
        public void MarkSOAsZeroBalance(string soGuid)
        {
            string apiKey = CTPSetupData.Current.CtpApiKey;
            
            //Validate the SO and get the balance
            var requestModel = new QueryRequestVm
            {
                ApiKey = apiKey,
                SoGuid = soGuid
            };

            CTPAcumatica ctpAcumatica = CTPAcumatica.Create(Base);
            var queryResponse = ctpAcumatica.Client.QuerySalesOrder(requestModel);
            var order = queryResponse.SalesOrders?.FirstOrDefault()?.Order;

            //No need to do anything if there's no data
            if (order == null) return;
            
            var ctpLineItems = queryResponse.SalesOrders?.FirstOrDefault()?.LineItems;
            var lineItems = new List<LineItemVm>();

            // Builds one zero-amount item per remote line item so the update carries the same
            // number of lines; no line items gives an empty list.
            for (int i = 0; i < ctpLineItems?.Count; i++)
            {
                lineItems.Add(
                    new LineItemVm()
                    {
                        Amount = decimal.Zero
                    });
            }

            // The customer guid is included with the update and may trigger a customer sync when
            // it is missing.
            var customer = new CustomerVm {Guid = GetCustomerGuid(Base.customer.Current)};
            var updateModel = new UpdateRequestVm
            {
                ApiKey = apiKey,
                Guid = soGuid,
                LineItems = lineItems,
                Customer = customer,
                Order = new OrderVm
                {
                    Amount = decimal.Zero,
                    OutstandingBalance = decimal.Zero
                }
            };

            var response = ctpAcumatica.Client.UpdateSalesOrder(updateModel);
            if (response.StatusCode != StatusCodes.Success)
            {
                throw new PXException("Error: " + response.ErrorMessage);
            }
        }

        private static bool HasAClickToPaySoGuid(CTPSOOrderExt soExt) => !string.IsNullOrEmpty(soExt.UsrCTPSOGuid);

        /// <summary>
        /// Calls the service to look for payments or authorizations recorded remotely but not yet
        /// brought into the order.
        /// </summary>
        private bool HasUnDownloadedPayments(CTPSOOrderExt soExt)
        {
            CheckForActivePaymentsOrAuth checkAction = new (soExt.UsrCTPSOGuid, CTPSetupData.Current);
            checkAction.Execute();
            return checkAction.HasUnDownloadedPayments();
        }

        private void NotifyUserOfBlockedDelete(string message)
        {
            // Shows a message box with an OK button; the delete is already cancelled by the
            // caller.
            CTPSetupData.Ask(message, MessageButtons.OK);
        }
        
        /// <summary>
        /// True only for a non-empty authorization transaction id that is not the "Void" marker
        /// written after a void.
        /// </summary>
        private static bool HasDownloadedAuthorization(CTPSOOrderExt soExt)
        {
            if (string.IsNullOrEmpty(soExt.UsrCTPAuthTransactionID)) return false;
            if (soExt.UsrCTPAuthTransactionID == "Void") return false;
            return !string.IsNullOrEmpty(soExt.UsrCTPAuthTransactionID);
        }
        
        /// <summary>
        /// Every order not on hold qualifies; a null Hold also counts as not on hold.
        /// </summary>
        public bool IsTypeThatSyncsWithClickToPay(SOOrder soOrder) => 
            !(soOrder.Hold == true);

        /// <summary>
        /// Records or clears the sync-needed flag on the given order, logging rather than throwing
        /// on any error.
        /// </summary>
        public void SetCtpSyncIssueFlag(SOOrder order, bool isSyncIssue)
        {
            try
            {
                CTPSOOrderExt salesOrderExt = PXCache<SOOrder>.GetExtension<CTPSOOrderExt>(order);
                // No change is needed when the flag already matches the requested value.
                if (salesOrderExt.UsrCTPSyncNeeded == isSyncIssue)
                {
                }
                else if (order.Status.IsNotIn(SOOrderStatus.Open, SOOrderStatus.Hold))
                {
                    // Here the flag differs from isSyncIssue and is false, so isSyncIssue is true;
                    // for an order that is not Open or on Hold the sync is run straight away
                    // instead of setting the flag.
                    if (salesOrderExt?.UsrCTPSyncNeeded == false)
                    {
                        // The order is made current by number and type before pressing the action,
                        // because the sync works on the current document.
                        Base.Document.Current = Base.Document.Search<SOOrder.orderNbr>(order.OrderNbr, order.OrderType);
                        CTPSyncClickToPaySalesOrder.Press();
                        PXTrace.WriteInformation("Sales Order " + order.OrderNbr + " with non-editable status was successfully synchronized with CTP.");
                    }
                }
                else
                {
                    // Open or held orders just store the flag and are saved immediately.
                    salesOrderExt.UsrCTPSyncNeeded = isSyncIssue;
                    Base.CurrentDocument.Update(order);
                    Base.Persist();
                }
            }
            catch (Exception ex)
            {
                PXTrace.WriteInformation(
                    $"The Set Sync issue flag mechanism error for orders.");

                PXTrace.WriteError(ex);
            }
        }
        
        /// <summary>
        /// Posts one external payment as a transaction on the remote order through the raw update
        /// endpoint and reports whether the service accepted it.
        /// </summary>
        public static bool SendExternalPayment(decimal amount, string transactionId, string soGuid,
                DateTime transactionDate, string apiKey, string endpointRoot)
        {
            // The date is sent as yyyy-MM-dd, for example 2024-03-05 for 5 March 2024.
            string dateString = $"{transactionDate:yyyy-MM-dd}";
            string uri = $"{endpointRoot}/so/update/";
            var client = new RestClient(uri)
            {
                Timeout = -1,
            };
            // Built by interpolation, so values are inserted without escaping; the amount uses the
            // invariant culture so a value of 12.5 is written as 12.5 whatever the server's
            // locale.
            string payload = $@"{{
    ""apiKey"": ""{apiKey}"",
    ""guid"": ""{soGuid}"",
    ""transactions"": [
        {{
            ""type"": ""External"",
            ""gateway"": ""ERP"",
            ""gatewayId"": ""{transactionId}"",
            ""authDate"": ""{dateString}"",
            ""amount"": {amount.ToString(CultureInfo.InvariantCulture)}
        }}
    ],
    ""customer"": 
        {{
        }},
    ""platform"": 
        {{
            ""companyId"": ""2""
        }}
}}
";
            // The trace copy of the payload has the API key replaced with asterisks; with an empty
            // key the payload is written unchanged.
            PXTrace.WriteInformation(string.IsNullOrEmpty(apiKey) ? payload : payload.Replace(apiKey, "********"));
            var request = new RestRequest(Method.POST);
            request.AddHeader(ContentType, ApplicationJson);
            request.AddParameter(ApplicationJson, payload, ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            PXTrace.WriteInformation(response.Content);

            return HasExpectedSendExternalPaymentResponse(response);
        }
        
        /// <summary>
        /// Backup plan for a scenario where sales order
        /// was created without Transactions, so none were synced
        /// with Sales Order. But Sales Order did receive payments at lter point.
        /// Sends current payment to CTP under generic ID
        /// </summary>
        private void SendGenericExternalPayment(decimal? clickToPayBalanceDifference)
        {
            string soGuid = Base.CurrentDocument.Current.GetExtension<CTPSOOrderExt>().UsrCTPSOGuid;
            string apiKey = CTPSetupData.Current.CtpApiKey;
            // Local server time is used as the payment date.
            DateTime transactionDate = DateTime.Now;

            // The gateway id is the fixed text "Sync Adjustment", and a null difference is sent as
            // an amount of 0.
            PXTrace.WriteInformation(SendExternalPayment(
                clickToPayBalanceDifference ?? decimal.Zero, "Sync Adjustment",
                soGuid, transactionDate, apiKey, EndPointRoot)
                ? "External Payment Sent to ClickToPay for SOGuid " + soGuid
                : "External Payment failed to Send to ClickToPay for SOGuid " + soGuid);
        }

        /// <summary>
        /// For each voided adjustment whose synced flag is true or null, sets every remote
        /// transaction that matches its reference number and amount to 0.
        /// </summary>
        private void ProcessUnSyncedVoidedExternalPayments()
        {
            if (!IsConfiguredToSyncToClickToPay()) return;
            var adjustmentResultList = Base.Adjustments.Select();

            // Reverse amount changed when the order balance updated by SO_Update in Cytpto Pay
            // by sending a negated external payment item to rebalance the order Transaction amounts
            foreach (var row in adjustmentResultList)
            {
                SOAdjust adjustment = (SOAdjust)row;
                var adjustExt = adjustment.GetExtension<PX.Objects.AR.CTPSoAdjustExt>();
                if (adjustment.Voided == true && 
                    (adjustExt.UsrCTPSyncedWithClickToPay == true || adjustExt.UsrCTPSyncedWithClickToPay == null))
                {
                    string apiKey = CTPSetupData.Current.CtpApiKey;
                
                    //Connect to CTP and get SO data using the Guid
                    CTPSOOrderExt salesOrderExt = Base.CurrentDocument.Current.GetExtension<CTPSOOrderExt>();
                    string soGuid = salesOrderExt.UsrCTPSOGuid;
                    
                    var requestModel = new QueryRequestVm
                    {
                        ApiKey = apiKey,
                        SoGuid = soGuid
                    };

                    // A fresh remote query is made for each matching voided adjustment.
                    PXGraph paymentEntryGraph = PXGraph.CreateInstance<ARPaymentEntry>();
                    CTPAcumatica ctpAcumatica = CTPAcumatica.Create(paymentEntryGraph);
                    var queryResponse = ctpAcumatica.Client.QuerySalesOrder(requestModel);
                    
                    var transactions = queryResponse.SalesOrders.FirstOrDefault()?.Transactions;

                    if (transactions == null)
                    {
                        throw new PXException("No transaction Data was found from the SO data retrieved from acumatica");
                    }
                    
                    // A remote transaction matches only when both gateway id and amount equal the
                    // adjustment's, so a remote amount already reduced no longer matches.
                    foreach (var transaction in transactions.Where(transaction => 
                                 transaction.GatewayId == adjustment.AdjgRefNbr)
                                 .Where(transaction => transaction.Amount == adjustment.AdjAmt))
                    {
                        // Writing off the whole adjustment amount makes AdjustTransactionAmount
                        // send 50 - 50 = 0 for a 50 payment.
                        AdjustTransactionAmount(transaction, adjustment.AdjAmt);
                    }

                    // The flag and the cache update are applied whether or not any remote
                    // transaction matched.
                    adjustExt.UsrCTPSyncedWithClickToPay = true;
                    Base.Adjustments.Cache.Update(adjustment);
                }
                
            }
        }
        
        /// <summary>
        /// Sends each unsynced, unvoided adjustment to the service as an external payment and flags
        /// it as synced once accepted.
        /// </summary>
        private void ProcessUnSyncedPayment()
        {
            IQueryable<PXResult<SOAdjust>> unSyncedAdjustmentEnumerable = Base.Adjustments
                .Select().Where(x => IsSoAdjustUnSynced(x));
            CTPSOOrderExt salesOrderExt = Base.CurrentDocument.Current.GetExtension<CTPSOOrderExt>();

            foreach (var row in unSyncedAdjustmentEnumerable)
            {
                var soAdjust = (SOAdjust)row;
                // Voided adjustments are not sent but still fall through to be flagged as synced.
                if (soAdjust.Voided == false)
                {
                    if (!SendExternalPayment(soAdjust.AdjAmt ?? 0, soAdjust.AdjgRefNbr, salesOrderExt.UsrCTPSOGuid,
                            soAdjust.AdjdDocDate ?? default, CTPSetupData.Current.CtpApiKey, EndPointRoot))
                    {
                        // A rejected payment keeps its unsynced flag, so it is tried again on the
                        // next run.
                        continue;
                    }
                }

                var adjustExt = soAdjust.GetExtension<PX.Objects.AR.CTPSoAdjustExt>();
                adjustExt.UsrCTPSyncedWithClickToPay = true;
                Base.Adjustments.Cache.Update(soAdjust);
            }
        }

        private bool OrderHasPayments()
        {
            PXSelect<SOAdjust,Where<SOAdjust.voided, Equal<False>>> adjusts = new(Base);
            // Counts every row returned by the Adjustments view.
            return Base.Adjustments.Select().Count > 0;
        }
        
        private void ValidateResponse(JObject content)
        {
            // The statusCode token is read as a decimal and compared with the success code; a
            // missing token throws while casting.
            if ((decimal)content["statusCode"] != StatusCodes.Success)
            {
                throw new PXException(content["errorMessage"].ToString());
            }
        }
        
        /// <summary>
        /// Produces the order JSON used for hashing: apiKey, optional guid, billing, shipping,
        /// platform, order, lineItems and customer, added in that order.
        /// </summary>
        private string BuildSoJsonBody(SOOrder salesOrder, CTPSOOrderExt salesOrderExt, string customerGuid, bool suppressAddingSoGuid = false)
        {
            // A null extension yields a null body, and GetHashCode then throws on it.
            if (salesOrderExt == null) return null;
            string apiKey = CTPSetupData.Current.CtpApiKey;
            JObject joBody = new JObject
            {
                { "apiKey", apiKey },
            };
            
            // suppressAddingSoGuid keeps the guid out, so an order hashes the same before and
            // after it has a remote guid.
            if (!string.IsNullOrEmpty(salesOrderExt.UsrCTPSOGuid) && !suppressAddingSoGuid)
            {
                joBody.Add("guid", salesOrderExt.UsrCTPSOGuid);
            }

            joBody = SerializeBillToAndShipToAddress(salesOrder, joBody);
            joBody = SerializePlatform(joBody);
            joBody = SerializeOrder(salesOrder, joBody);
            JObject customer = new JObject
            {
                { "guid", customerGuid ?? "" },
                { "customerAction", "None" },
                { "platformId", salesOrder.CustomerID.ToString() },
                { "erpId", salesOrder.CustomerID.ToString() },
                
            };
            joBody.Add("customer", customer);
            return joBody.ToString();
        }
        
        /// <summary>
        /// Adds the order totals object and one line item object per order line to the body.
        /// </summary>
        private JObject SerializeOrder(SOOrder salesOrder, JObject joBody)
        {
            JArray lineItemsOut = new JArray();

            JObject order = new JObject
            {
                { "currency", salesOrder.CuryID },
                { "amount", salesOrder.CuryDocBal },
                { "platformDocumentId", salesOrder.OrderNbr },
                { "isDeposit", IsConfiguredForCapture() },
                { "poNumber", salesOrder.CustomerOrderNbr ?? "verbal" },
                { "tax", (salesOrder.CuryTaxTotal ?? 0).ToString("F", CultureInfo.InvariantCulture) },
                { "shipping", (salesOrder.CuryFreightTot ?? 0).ToString("F", CultureInfo.InvariantCulture)},
                { "description", !string.IsNullOrEmpty(salesOrder.DocDesc) ? salesOrder.DocDesc : "-"},
                { "comments", !string.IsNullOrEmpty(salesOrder.DocDesc) ? salesOrder.DocDesc : "-"},
                { "coupon", 0 },
                { "lineItemCount", 0 },
                { "bundleDiscountTotal", 0 },
                { "bundleIds", new JArray("bundle1", "bundle2", "bundle3") }
            
            };
            
            foreach (var soLine in PXSelect<SOLine, Where<SOLine.orderNbr, 
                         Equal<Required<SOOrder.orderNbr>>, And<SOLine.orderType, Equal<Required<SOOrder.orderType>>>>>.Select(Base, salesOrder.RefNbr, salesOrder.OrderType))
            {
                SOLine line = soLine;
                JObject thisItem = new JObject
                {
                    { "bundleId", "bundle1"},
                    { "isKit", false},
                    { "description", line.TranDesc },
                    { "amount", line.CuryExtPrice ?? 0},
                    { "basePrice", line.CuryUnitPrice ?? 0},
                    { "bundleDiscount", line.CuryDiscAmt ?? 0},
                    { "quantity", line.Qty },
                    { "tax", 0 },
                    { "vatTax", 0 },
                    { "discount", line.CuryDiscAmt ?? 0},
                    { "discountPer", 0},
                };
                lineItemsOut.Add(thisItem);
            }
            
            joBody.Add("order", order);
            joBody.Add("lineItems", lineItemsOut);

            return joBody;
        }
        
        /// <summary>
        /// Adds billing and shipping objects; a failed contact lookup falls back to the default
        /// names, and a failed address lookup replaces every field with "-".
        /// </summary>
        private JObject SerializeBillToAndShipToAddress(SOOrder salesOrder, JObject joBody)
        {
            JObject bill;
            try
            {
                var billAddress = GetSoAddress(salesOrder.BillAddressID);
                SOContact billContact = null;
                try
                {
                    // GetSoContact throws when no contact matches; the error is logged and
                    // ParseContactName then uses the bill-to defaults.
                    billContact = GetSoContact(salesOrder.BillContactID);
                }
                catch (Exception exception)
                {
                    PXTrace.WriteError(exception);
                }

                CTPArInvoiceWrapper.CtpContactName billToNames = ParseContactName(billContact, SoContactType.BillTo);

                bill = new JObject
                {
                    { "line1", billAddress.AddressLine1 },
                    { "line2", string.IsNullOrEmpty(billAddress.AddressLine2) ? "-" : billAddress.AddressLine2 },
                    { "city", billAddress.City },
                    { "state", billAddress.State },
                    { "country", billAddress.CountryID },
                    { "firstName", billToNames.FirstName },
                    { "lastName", billToNames.LastName },
                    { "postalCode", billAddress.PostalCode },
                };
            }
            catch (Exception exception)
            {
                // Any failure in the address lookup or object construction ends up here, so the
                // body is still built with placeholder values.
                bill = new JObject
                {
                    { "line1", "-" },
                    { "line2", "-"},
                    { "city", "-"},
                    { "state", "-"},
                    { "country", "-"},
                    { "firstName", "-"},
                    { "lastName", "-"},
                    { "postalCode", "-"},
                };
            }

            joBody.Add("billing", bill);

            JObject ship;

            try
            {
                var shipAddress = GetSoAddress(salesOrder.ShipAddressID);
                SOContact shipContact = null;

                try
                {
                    shipContact = GetSoContact(salesOrder.ShipContactID);
                }
                catch (Exception exception)
                {
                    PXTrace.WriteError(exception);
                }

                var shipToNames = ParseContactName(shipContact, SoContactType.ShipTo);
                ship = new JObject
                {
                    { "line1", shipAddress.AddressLine1 },
                    { "line2", string.IsNullOrEmpty(shipAddress.AddressLine2) ? "-" : shipAddress.AddressLine2},
                    { "city", shipAddress.City },
                    { "state", shipAddress.State },
                    { "country", shipAddress.CountryID },
                    { "firstName", shipToNames.FirstName },
                    { "lastName", shipToNames.LastName },
                    { "postalCode", shipAddress.PostalCode },
                };
            }
            catch (Exception exception)
            {
                ship = new JObject
                {
                    { "line1", "-" },
                    { "line2", "-"},
                    { "city", "-"},
                    { "state", "-"},
                    { "country", "-"},
                    { "firstName", "-"},
                    { "lastName", "-"},
                    { "postalCode", "-"},
                };
            }

            joBody.Add("shipping", ship);

            return joBody;
        }

        /// <summary>
        /// Starts from the default names for the contact type and uses the contact's salutation
        /// instead only when it parses into both a first and last name.
        /// </summary>
        private static CTPArInvoiceWrapper.CtpContactName ParseContactName(SOContact soContact, SoContactType type)
        {
            CTPArInvoiceWrapper.CtpContactName toNames = type == SoContactType.BillTo
                ? new CTPArInvoiceWrapper.CtpContactName
                    { FirstName = DefaultBillToFirstName, LastName = DefaultBillToLastName }
                : new CTPArInvoiceWrapper.CtpContactName
                    { FirstName = DefaultShipToFirstName, LastName = DefaultShipToLastName };

            if (soContact == null) return toNames;

            // The full name is taken from the Salutation field and split by
            // CTPArInvoiceWrapper.ParseFullName.
            CTPArInvoiceWrapper.CtpContactName salutation =
                CTPArInvoiceWrapper.ParseFullName(soContact.Salutation);

            // For example a bill-to salutation giving only a first name falls back to "Accounts"
            // "Receivable".
            return string.IsNullOrEmpty(salutation.LastName) || string.IsNullOrEmpty(salutation.FirstName)
                ? toNames
                : salutation;
        }

        /// <summary>
        /// Adds the instance id and current company id as the platform object.
        /// </summary>
        private static JObject SerializePlatform(JObject joBody)
        {
            string id = PXInstanceHelper.InstanceID;
            string companyId = PXInstanceHelper.CurrentCompany.ToString();
            var platform = new JObject
            {
                {"id", id},
                {"companyId", companyId}
            };

            joBody.Add("platform", platform);
            return joBody;
        }
        
        /// <summary>
        /// Returns the first contact with the given id; First throws when there is none, including
        /// for a null id that matches nothing.
        /// </summary>
        private SOContact GetSoContact(int? contactId)
        {
            var soContacts =
                SelectFrom<SOContact>.Where<SOContact.contactID.IsEqual<@P.AsInt>>.View.
                    Select(Base,contactId);
            return soContacts.First();
        }
        
        /// <summary>
        /// Returns the first address with the given id and throws when there is none.
        /// </summary>
        private SOAddress GetSoAddress(int? addressId)
        {
            var soAddresses =
                SelectFrom<SOAddress>.Where<SOAddress.addressID.IsEqual<@P.AsInt>>.View.
                    Select(Base, addressId);
            return soAddresses.First();
        }
        
        /// <summary>
        /// Returns the string's own hash code; a null body throws.
        /// </summary>
        private static int GetHashCode(string body)
        {
            return body.GetHashCode();
        }
        #endregion

        #region "Helper Delegates"

        /// <summary>
        /// Base-method signature passed to the print and email overrides.
        /// </summary>
        public delegate IEnumerable PrintSalesOrderDelegate(PXAdapter adapter, string reportID = null);

        public delegate IEnumerable EmailSalesOrderDelegate(PXAdapter adapter, string reportID = null);

        /// <summary>
        /// Base save signature passed to the Persist override.
        /// </summary>
        public delegate void PersistDelegate();

        private bool voidFlagCheck = false;

        #endregion
    }
}
