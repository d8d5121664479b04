/*
 * Lists Accounts Receivable invoices on a processing screen and either sends flagged invoices to a
 * remote invoice service or recomputes each invoice's sync-needed flag by querying that service.
 * The filter's action decides which invoices the grid shows and which worker runs. The RowSelected
 * handler binds the process delegate to the current filter, so each run passes every selected
 * invoice through ProcessInvoices to one of two static workers. A separate button refreshes a
 * trial balance in a long operation and flags invoices for sync. Results are reported per invoice
 * through PXProcessing, addressed by the invoice's position in the processed list.
 */
namespace JalleLia
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using PX.Common;
    using PX.Data;
    using PX.Data.BQL;
    using PX.Data.BQL.Fluent;
    using PX.Data.Update;
    using PX.Objects.AR;
    using RestSharp;

    /// <summary>
    /// Filter row: SyncAction picks both the grid query and the processing branch, while
    /// UsrAutoRemoveInv is read only by the Find Sync Issues button.
    /// </summary>
    [Serializable]
    [PXCacheName(CTPMessages.CTPInvoiceSyncFilter_CacheName)]
    public class SyncInvoiceFilter : IBqlTable
    {
        #region SyncAction
        /// <summary>
        /// Defaults to Sync, so the screen first lists only invoices already flagged as needing
        /// sync.
        /// </summary>
        [PXString(1, IsFixed = true)]
        [PXDefault(CTPSyncAction.Sync, PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Action")]
        [CTPSyncAction.List]
        public virtual string SyncAction { get; set; }
        public abstract class syncAction : PX.Data.IBqlField { }
        #endregion
        #region UsrAutoRemoveInv
        [PXDBBool]
        [PXDefault(false, PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Auto Remove Invoices not found in Acumatica")]
        public bool? UsrAutoRemoveInv { get; set; }
        public abstract class usrAutoRemoveInv : PX.Data.BQL.BqlBool.Field<usrAutoRemoveInv> { }
        #endregion
    }

    public class CTPInvoiceSync : PXGraph<CTPInvoiceSync>
    {
        /*************
         * SELECTS
         *************/
        public PXCancel<SyncInvoiceFilter> Cancel;

        public PXFilter<SyncInvoiceFilter> Filter;

        public PXSetup<CTPSetup> ClickToPaySetup;

        [PXFilterable]
        public PXFilteredProcessing<ARInvoice, SyncInvoiceFilter> Invoices;

        public PXAction<SyncInvoiceFilter> FindSyncIssues;

        public PXSelect<CTPTrialBalanceDocument> CTPTrialBalanceDocument;

        /// <summary>
        /// In Sync mode only invoices whose sync-needed flag is true are listed. Any other action
        /// lists every AR invoice, so FindSync can re-evaluate the flag on all of them. Both
        /// queries sort by newest document date first.
        /// </summary>
        protected virtual System.Collections.IEnumerable invoices()
        {
            if (Filter.Current.SyncAction == CTPSyncAction.Sync)
            {
                return SelectFrom<ARInvoice>.Where<CTPARInvoiceExt.usrCTPSyncNeeded.IsEqual<@P.AsBool>>
                    .OrderBy<Desc<ARInvoice.docDate>>.View.Select(this, true);
            }
            else return SelectFrom<ARInvoice>
                   .OrderBy<Desc<ARInvoice.docDate>>.View.Select(this);
        }

        #region FilterActions
        /// <summary>
        /// Finds the Sync issues
        /// </summary>
        [PXButton()]
        [PXUIField(DisplayName = "Find Sync Issues")]
        protected virtual IEnumerable findSyncIssues(PXAdapter adapter)
        {
            // Read into a local before the long operation starts, so the delegate uses the value
            // set when the button was pressed.
            bool? removeInvoice = Filter?.Current?.UsrAutoRemoveInv;
            var tbGraph = CreateInstance<CTPTrialBalanceDocumentMaint>();
            // The trial balance is refreshed and saved first. Then the optional removal, the
            // imbalance flagging and the newly-opted-in flagging run, and a second Persist saves
            // their changes.
            PXLongOperation.StartOperation(this, delegate ()
            {
                tbGraph.RefreshTrialBalance();
                tbGraph.Persist();

                if (removeInvoice == true)
                {
                    tbGraph.RemoveDocumentsNotInAcumatica(CtpTrialBalanceType.Invoice);
                }
                tbGraph.FlagInvoicesWithImbalanceDocumentAmountForSync();
                tbGraph.FlagInvoicesOfNewlyOptedCustomersForSync();
                tbGraph.Persist();
            });
            // Blocks until the operation ends, so the records returned by adapter.Get reflect the
            // newly set flags.
            PXLongOperation.WaitCompletion(UID);
            return adapter.Get();
        }
        #endregion
        #region FieldEvents

        protected virtual void _(Events.RowSelected<SyncInvoiceFilter> e)
        {
            var filter = Filter.Current;
            // The process delegate is rebound on every row selection, so it captures the filter as
            // it is at that moment. The static ProcessInvoices gets the filter and cache only
            // through this closure.
            Invoices.OrderByNew<OrderBy<Desc<ARInvoice.docDate>>>();
            Invoices.SetProcessDelegate(
                list => ProcessInvoices(e.Cache, filter, list));
        }

        /// <summary>
        /// One invoice graph, its extension and the setup record are created once and shared across
        /// the whole list. The customer is looked up for each invoice but used only by the FindSync
        /// path.
        /// </summary>
        private static void ProcessInvoices(PXCache eCache, SyncInvoiceFilter filter, List<ARInvoice> arInvoiceList)
        {
            var invoiceMaint = CreateInstance<ARInvoiceEntry>();
            var invoiceMaintExt = invoiceMaint.GetExtension<CTPARInvoiceEntry_Extension>();
            var ctpSetup = (CTPSetup)SelectFrom<CTPSetup>.View.Select(invoiceMaint);

            foreach (ARInvoice arInvoice in arInvoiceList)
            {
                // Each invoice has its own try block, so one failure marks only that row and the
                // loop goes on to the next invoice.
                try
                {
                    var customerExt = PXCacheEx.GetExtension<CTPCustomerExt>(
                        SelectFrom<Customer>.Where<Customer.bAccountID.IsEqual<@P.AsInt>>
                        .View.Select(invoiceMaint, arInvoice.CustomerID).FirstOrDefault());
                    switch (filter.SyncAction)
                    {
                        case CTPSyncAction.FindSync:
                            ExecuteDetermineSyncStatus(arInvoice, ctpSetup, invoiceMaint, invoiceMaintExt, customerExt, arInvoiceList);
                            break;

                        case CTPSyncAction.Sync:
                            ExecuteFixSyncIssues(eCache, arInvoice, invoiceMaint, invoiceMaintExt, arInvoiceList, ctpSetup);
                            break;
                    }
                }
                catch (Exception e)
                {
                    // IndexOf maps the invoice back to its row in the processing list so the error
                    // lands on the right line.
                    PXProcessing<ARInvoice>.SetError(arInvoiceList.IndexOf(arInvoice),
                        $"CTPInvoiceSync Exception: {e.Message}");
                }
            }
        }
        #endregion

        private static void ExecuteFixSyncIssues(PXCache eCache,
            ARInvoice arInvoice,
            ARInvoiceEntry invoiceMaint,
            CTPARInvoiceEntry_Extension invoiceMaintExt,
            List<ARInvoice> arInvoiceList,
            CTPSetup ctpSetup)
        {
            var arInvoiceExt = PXCacheEx.GetExtension<CTPARInvoiceExt>(arInvoice);
            // An unflagged invoice gets an informational message and is left untouched. A missing
            // flag counts as false.
            if (!arInvoiceExt.UsrCTPSyncNeeded.GetValueOrDefault())
            {
                PXProcessing<ARInvoice>.SetInfo(arInvoiceList.IndexOf(arInvoice),
                    $"Invoice {arInvoice.RefNbr} skipped as it is not flagged as having a sync issue");
                return;
            }

            // The entry graph's current document is set before synchronization runs against it.
            invoiceMaint.CurrentDocument.Current = arInvoice;

            try
            {
                invoiceMaintExt.InvokeSynchronization(arInvoice);

                PXProcessing<ARInvoice>.SetInfo(arInvoiceList.IndexOf(arInvoice), $"Invoice {arInvoice.RefNbr} synchronized");
                // The throttle value is passed to Thread.Sleep as milliseconds after each
                // successful invoice. Zero or unset means no pause; for example, 500 waits half a
                // second between invoices.
                int throttleTime = ctpSetup.BulkInvoiceReleaseThrottleValue.GetValueOrDefault();
                if (throttleTime > 0)
                    System.Threading.Thread.Sleep(throttleTime);
            }
            catch (Exception ex)
            {
                // An exception whose message mentions DocType is treated as an unsupported
                // document type. The flag is cleared so the invoice drops out of the Sync list,
                // and the row gets a warning. Any other exception leaves the flag set, so the
                // invoice is offered again on the next run.
                if (ex.Message.Contains("DocType"))
                {
                    string info = $"Invoice {arInvoice.RefNbr} is an unsupported doc type";
                    invoiceMaintExt.SetCtpSyncIssueFlag(arInvoice.RefNbr, false);
                    PXProcessing<ARInvoice>.SetWarning(arInvoiceList.IndexOf(arInvoice), info);
                }
                else
                {
                    PXProcessing<ARInvoice>.SetWarning(arInvoiceList.IndexOf(arInvoice), $"Error {ex.Message}");
                }
            }
        }

        private static void ExecuteDetermineSyncStatus(ARInvoice arInvoice,
            CTPSetup ctpSetup,
            ARInvoiceEntry arInvoiceEntry,
            CTPARInvoiceEntry_Extension invoiceMaintExt,
            CTPCustomerExt customerExt,
            List<ARInvoice> arInvoiceList)
        {
            // The remote lookup happens first for every invoice, so a failed request or an
            // unparsable response aborts this invoice before any flag is compared.
            JObject clickToPayInvoice = GetClickToPayInvoice(arInvoice, ctpSetup);

            var arInvoiceExt = PXCacheEx.GetExtension<CTPARInvoiceExt>(arInvoice);
            bool needsToBeSentToClickToPay = DetermineIfNeedsToBeSentToClickToPay();
            // The flag is nullable, so a null flag never equals the computed value and is always
            // written. The record is updated and persisted only when the value actually changes.
            if (arInvoiceExt.UsrCTPSyncNeeded == needsToBeSentToClickToPay)
            {
                PXProcessing<ARInvoice>.SetInfo(arInvoiceList.IndexOf(arInvoice),
                    $"No Change in Sync status");
                return;
            }

            arInvoiceExt.UsrCTPSyncNeeded = needsToBeSentToClickToPay;

            arInvoiceEntry.CurrentDocument.Current = arInvoice;
            arInvoiceEntry.CurrentDocument.Cache.Update(arInvoice);
            arInvoiceEntry.Persist();

            PXProcessing<ARInvoice>.SetInfo(arInvoiceList.IndexOf(arInvoice),
                 $"Sync status changed");

            // Unsupported invoice types and customers who are not opted in always yield false,
            // whatever the remote amount. For opted-in customers the result is true only when the
            // remote outstanding amount differs from the open balance. Example: a balance of 150
            // with 100 remote gives true, 150 remote gives false, and a missing remote invoice
            // counts as 0, which gives true.
            bool DetermineIfNeedsToBeSentToClickToPay()
            {
                if (!invoiceMaintExt.IsInvoiceTypeThatNeedsToBeSentToClickToPay(arInvoice))
                    return false;

                bool customerIsOptedIn = IsCustomerOptedIn();
                decimal amtAtClickToPay = AmountAtClickToPay();

                if (!customerIsOptedIn && amtAtClickToPay != 0)
                    return false;

                if (!customerIsOptedIn && amtAtClickToPay == 0)
                    return false;

                return customerIsOptedIn && amtAtClickToPay != arInvoice.CuryDocBal.GetValueOrDefault();
            }

            bool IsClickToPayInvoiceFound()
            {
                // Only the exact text "Item not found" means the invoice is absent remotely. A
                // response with no errorMessage, or with any other message, counts as found.
                var errorText = clickToPayInvoice["errorMessage"]?.ToString();

                return errorText != "Item not found";
            }

            decimal AmountAtClickToPay()
            {
                if (!IsClickToPayInvoiceFound())
                    return 0m;

                // If outstandingAmount is missing, decimal.Parse receives an empty string and
                // throws. ProcessInvoices then reports that as an error on this row.
                return decimal.Parse(clickToPayInvoice["outstandingAmount"]?.ToString() ?? String.Empty);
            }

            bool IsCustomerOptedIn()
            {
                // Default defers to the setup's default choice. If that default is neither OptIn
                // nor OptOut, control reaches the final return, and so does any unlisted value:
                // both count as opted in.
                switch (customerExt.UsrCTPCustOptInOut)
                {
                    case CTPOptInOut.Default:
                        if (CTPOptInOut.OptOut == ctpSetup.DefaultCustOptInOut)
                            return false;
                        else if (CTPOptInOut.OptIn == ctpSetup.DefaultCustOptInOut)
                            return true;
                        break;
                    case CTPOptInOut.OptOut:
                        return false;
                    case CTPOptInOut.OptIn:
                        return true;
                }
                return true;
            }
        }


        private static JObject GetClickToPayInvoice(ARInvoice arInvoice,
            CTPSetup ctpSetup)
        {
            // Posts to the configured base URL plus /invoices/query. The JSON body is assembled by
            // string concatenation from the API key, the current company as tenant, the customer
            // ID and the invoice RefNbr.
            var client = new RestClient($"{ctpSetup.CtpUrl}/invoices/query") { Timeout = -1 };
            var request = new RestRequest(Method.POST);

            request.AddHeader("Content-Type", "application/json");
            // The company identifier of the current tenant is sent as companyId, so lookups are
            // scoped to that tenant.
            var tenantId = PXInstanceHelper.CurrentCompany.ToString();
            request.AddParameter("application/json,text/plain",
                "{\n\tapiKey: \"" + ctpSetup.CtpApiKey + "\",\n\tcompanyId: \"" + tenantId + "\"," +
                $"\n\tcustomerId: \"{arInvoice.CustomerID}\"," +
                "\n\tinvoiceId: \"" + arInvoice.RefNbr + "\"\n}\n", ParameterType.RequestBody);

            IRestResponse response = client.Execute(request);
            Console.WriteLine(response.Content);
            // The response body is parsed as a JSON object, so a non-JSON or empty reply throws
            // here and the invoice is reported as an error.
            return JObject.Parse(response.Content);
        }
    }

}
