/*
 * Keeps a local copy of the ClickToPay trial balance and reconciles it with AR invoices and sales
 * orders. RefreshTrialBalance deletes and saves away all rows, then pages through ClickToPay,
 * first for invoices and then for sales orders, and inserts each result into the cache. The Flag
 * methods find documents that are missing from that copy or whose balances differ. They set the
 * sync flag through the invoice and sales-order graph extensions, and for newly opted documents
 * they also insert rows. RemoveDocumentsNotInAcumatica removes flagged rows from ClickToPay and
 * zeroes their balances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PX.Data;
using PX.Data.Update;
using PX.Objects.AR;
using PX.Objects.SO;
using static PX.Data.BQL.BqlPlaceholder;

namespace JalleLia
{
    public partial class CTPTrialBalanceDocumentMaint : PXGraph<CTPTrialBalanceDocumentMaint>
    {
        /// <summary>
        /// The setup row supplies the settings passed to TrialBalanceGetter and to the customer
        /// configuration checks.
        /// </summary>
        public PXSelect<CTPSetup> ClickToPaySetup;
        /// <summary>
        /// Every lookup and comparison in this graph reads this view, and every insert goes through
        /// its cache.
        /// </summary>
        public PXSelect<CTPTrialBalanceDocument> CTPTrialBalanceDocument;

        /// <summary>
        /// Purging runs and is saved before any page is fetched, so old and new rows never mix.
        /// Inserted rows are only in the cache when the method returns.
        /// </summary>
        public void RefreshTrialBalance()
        {
            PurgeOldTrialBalanceRecords();

            // This company id string is sent with each trial-balance request.
            string thisCompany = PXInstanceHelper.CurrentCompany.ToString();
            CTPSetup ctpSetup = ClickToPaySetup.Select().FirstOrDefault();

            //Get All Outstanding Invoices
            var trialBalanceGetter = new TrialBalanceGetter(ctpSetup, thisCompany);

            //Do Invoices First
            var blockNumber = 1;

            // This is declared outside the loops so each while condition can read the page just
            // fetched.
            CtpTrialBalanceResponse resp;

            // Blocks are requested as 1, 2, 3 and so on until a response reports IsEndOfSet. If
            // block 3 is the last, three calls are made, and the do-while always makes at least
            // one call.
            do
            {
                resp = trialBalanceGetter.GetTrialBalance(blockNumber, CtpTrialBalanceType.Invoice);
                var results = trialBalanceGetter.TransformCtpTrialBalanceResults(resp, CtpTrialBalanceType.Invoice);

                foreach (var ctpTrialBalanceDocument in results)
                {
                    InsertTrialBalanceDocument(ctpTrialBalanceDocument);
                }

                blockNumber++;
            } while (!resp.IsEndOfSet);
            
         
            // Then Do Sales Orders
            blockNumber = 1;

            // One SOOrderEntry is created and handed to the transformation of every sales-order
            // page, rather than one per page.
            var soGraph = PXGraph.CreateInstance<SOOrderEntry>();
            do
            {
                resp = trialBalanceGetter.GetTrialBalance(blockNumber, CtpTrialBalanceType.SalesOrder);
                var results = trialBalanceGetter.TransformCtpTrialBalanceResults(resp, CtpTrialBalanceType.SalesOrder, soGraph);

                foreach (var ctpTrialBalanceDocument in results)
                {
                    InsertTrialBalanceDocument(ctpTrialBalanceDocument);
                }

                blockNumber++;
            } while (!resp.IsEndOfSet);
        }

        /// <summary>
        /// This looks for released invoices with a positive balance that are absent from the trial
        /// balance and whose customer is configured for ClickToPay. It flags each one and adds a
        /// SyncNeeded row to the cache without saving it.
        /// </summary>
        public void FlagInvoicesOfNewlyOptedCustomersForSync()
        {
            try
            {
                List<ARInvoice> invoices = GetSyncNeededInvoicesFromAcumatica();
                if (invoices == null) return;

                // The count is traced before the zero check, so an empty result is still logged.
                PXTrace.WriteInformation($"{invoices.Count} invoices have been opted and need to flag for sync");

                if (invoices.Count == 0) return;

                // Set sync needed flag and insert in CTPTrialbalance
                var graph = PXGraph.CreateInstance<ARInvoiceEntry>();
                // One ARInvoiceEntry and its extension are created once and reused for every
                // invoice.
                var ctpGraphExtension = graph.GetExtension<CTPARInvoiceEntry_Extension>();

                // Each row records the invoice's number, balances, line count and customer, plus
                // the current company, with SyncNeeded set.
                foreach (var invoice in invoices)
                {
                    // set sync needed flag in AR document
                    ctpGraphExtension.SetCtpSyncIssueFlag(invoice, true);


                    // insert in trailbalance
                    var record = new CTPTrialBalanceDocument
                    {
                        Guid = Guid.NewGuid().ToString(),
                        LastPaymentDate = invoice.LastPaymentDate,
                        LastUpdated = invoice.LastModifiedDateTime,
                        LineItems = invoice.LineCntr,
                        Number = invoice.RefNbr,
                        OutstandingBalance = decimal.Parse(invoice.CuryDocBal.ToString()),
                        Amount = decimal.Parse(invoice.CuryOrigDocAmt.ToString()),
                        CtpCompanyId = PXInstanceHelper.CurrentCompany.ToString(),
                        CtpCustomerId = invoice.CustomerID.ToString(),
                        DocumentType = CTPTrialBalanceDocumentType.Invoice,
                        SyncNeeded = true
                    };

                    //Insert the record
                    InsertTrialBalanceDocument(record);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the loop, is traced and is not rethrown. Invoices handled
                // before it keep their flags and cached rows.
                PXTrace.WriteInformation("Error while setting sync flag of invoices for newly opted customers.");
                PXTrace.WriteError(ex);
            }
        }

        /// <summary>
        /// This is the sales-order version. It takes open orders with an unpaid balance that are
        /// missing from the trial balance and whose customer syncs sales orders, then flags each
        /// one and caches a row.
        /// </summary>
        public void FlagSalesOrdersOfNewlyOptedCustomersForSync()
        {
            try
            {
                List<SOOrder> salesOrders = GetSyncNeededSalesOrdersFromAcumatica();
                if (salesOrders == null) return;

                PXTrace.WriteInformation($"{salesOrders.Count} Sales orders have been opted and need to flag for sync");

                if (salesOrders.Count == 0) return;

                // Set sync needed flag and insert in CTPTrialbalance
                var graphSo = PXGraph.CreateInstance<SOOrderEntry>();
                var graphExtSo = graphSo?.GetExtension<CTPSalesOrderMaint>();
                // Without the CTPSalesOrderMaint extension nothing is flagged or inserted.
                if (graphExtSo == null) return;

                foreach (var so in salesOrders)
                {
                    // set sync needed flag in sales order
                    graphExtSo.SetCtpSyncIssueFlag(so, true);


                    // insert in trailbalance
                    var record = new CTPTrialBalanceDocument()
                    {
                        Guid = Guid.NewGuid().ToString(),
                        LastPaymentDate = null, //Sales orders does not have any payment date fields
                        LastUpdated = so.LastModifiedDateTime,
                        LineItems = so.LineCntr,
                        Number = so.OrderNbr,
                        OutstandingBalance = so.CuryUnpaidBalance,
                        Amount = so.CuryOrderTotal,
                        CtpCompanyId = PXInstanceHelper.CurrentCompany.ToString(),
                        CtpCustomerId = so.CustomerID.ToString(),
                        DocumentType = CTPTrialBalanceDocumentType.SalesOrder,
                    SyncNeeded = true
                    };

                    //Insert the record
                    InsertTrialBalanceDocument(record);
                }
            }
            catch (Exception ex)
            {
                PXTrace.WriteInformation("Error while setting sync flag of sales orders for newly opted customers.");
                PXTrace.WriteError(ex);
            }
        }

        /// <summary>
        /// Sales orders whose unpaid balance differs from their trial-balance row are only flagged,
        /// and no rows are added.
        /// </summary>
        public void FlagSalesOrdersWithImbalanceDocumentAmountForSync()
        {
            try
            {
                List<SOOrder> salesOrders = GetSalesOrderMatchingCtpOrdersWithImbalanceDocumentAmount();
                if (salesOrders == null || salesOrders.Count == 0) return; //Nothing to see here

                PXTrace.WriteError($"{salesOrders.Count} Sales Orders have a document imbalance and need to flag for sync");

                // Set sync needed flag
                var graphSo = PXGraph.CreateInstance<SOOrderEntry>();
                var graphExtSo = graphSo.GetExtension<CTPSalesOrderMaint>();
                
                foreach (var so in salesOrders)
                {
                    // set sync needed flag in sales order
                    graphExtSo.SetCtpSyncIssueFlag(so, true);
                }
            }
            catch (Exception ex)
            {
                PXTrace.WriteInformation("Error while setting sync flag of SalesOrders.");
                PXTrace.WriteError(ex);
            }
        }

        /// <summary>
        /// Invoices whose balance differs from their trial-balance row are only flagged, and no
        /// rows are added.
        /// </summary>
        public void FlagInvoicesWithImbalanceDocumentAmountForSync()
        {
            try
            {
                List<ARInvoice> invoices = GetArInvoiceMatchingCtpInvoiceWithImbalanceDocumentAmount();

                if (invoices == null) return;

                PXTrace.WriteInformation($"{invoices.Count} invoices have a document imbalance and need to flag for sync");

                if (invoices.Count == 0) return;

                // Set sync needed flag
                var graph = PXGraph.CreateInstance<ARInvoiceEntry>();
                var ctpGraphExtension = graph.GetExtension<CTPARInvoiceEntry_Extension>();

                foreach (var invoice in invoices)
                {
                    // set sync needed flag in AR document
                    ctpGraphExtension.SetCtpSyncIssueFlag(invoice, true);
                }
            }
            catch (Exception ex)
            {
                PXTrace.WriteInformation("Error while setting sync flag of invoices.");
                PXTrace.WriteError(ex);
            }
        }

        /// <summary>
        /// This runs on a throwaway PXGraph and matches RefNbr across all AR document types, so it
        /// can return several rows. Only rows with CuryDocBal above 0 are kept.
        /// </summary>
        public static List<ARInvoice> CheckInvoicesInAcumatica(string number)
            => PXSelect<ARInvoice, Where<ARInvoice.refNbr, Equal<Required<ARInvoice.refNbr>>>>
                .Select(CreateInstance<PXGraph>(), number).FirstTableItems
                .Where(invoice => invoice.CuryDocBal > 0m).ToList();

        /// <summary>
        /// A null soGraph falls back to a new SOOrderEntry. The order number is matched across
        /// order types, and any hit gives true.
        /// </summary>
        public static bool CheckSalesOrdersExistsInAcumatica(SOOrderEntry soGraph, string number)
            => PXSelect<SOOrder, Where<SOOrder.orderNbr, Equal<Required<SOOrder.orderNbr>>>>
                .Select(soGraph ?? CreateInstance<SOOrderEntry>(), number).Count > 0;

        /// <summary>
        /// Only rows whose type matches and whose Remove flag for that type is true are sent to
        /// ClickToPay for removal.
        /// </summary>
        public void RemoveDocumentsNotInAcumatica(CtpTrialBalanceType type)
        {
            CTPSetup ctpSetup = ClickToPaySetup.Select();
            var trialBalanceGetter = new TrialBalanceGetter(ctpSetup, PXInstanceHelper.CurrentCompany.ToString());

            foreach (CTPTrialBalanceDocument document in CTPTrialBalanceDocument.Select())
            {
                bool remove = type == CtpTrialBalanceType.Invoice
                    ? document.DocumentType == CTPTrialBalanceDocumentType.Invoice && document.RemoveInvoices == true
                    : document.DocumentType == CTPTrialBalanceDocumentType.SalesOrder && document.RemoveSO == true;
                if (!remove) continue;

                var response = trialBalanceGetter.RemoveCTPInvoice(document.CtpCompanyId, document.CtpCustomerId, document.Number, type);
                // Any status code other than 10000, including a null response, leaves the row
                // unchanged and only logs a warning.
                if (response?.StatusCode != 10000)
                {
                    PXTrace.WriteWarning("Document {0} not found in Acumatica could not be removed from ClickToPay", document.Number);
                    continue;
                }

                PXTrace.WriteInformation("Document {0} not found in Acumatica was removed from ClickToPay", document.Number);
                // Zeroing the balance marks the document as cleared locally, so later imbalance
                // checks compare against 0.
                document.OutstandingBalance = 0m;
                CTPTrialBalanceDocument.Update(document);
            }

            // All balance updates from the loop are saved together here.
            Persist();
        }

        /// <summary>
        /// Invoice-type released invoices are loaded and then filtered in memory. Because of the
        /// &amp;&amp; order, the customer is looked up only after the balance and trial-balance
        /// checks pass.
        /// </summary>
        public List<ARInvoice> GetSyncNeededInvoicesFromAcumatica()
        {
            CTPSetup ctpSetup = ClickToPaySetup.Select();
            var numbers = GetTrialBalanceNumbers(CTPTrialBalanceDocumentType.Invoice);

            return PXSelect<ARInvoice, Where<ARInvoice.docType, Equal<Required<ARInvoice.docType>>, And<ARInvoice.released, Equal<True>>>>
                .Select(this, ARDocType.Invoice).FirstTableItems
                .Where(invoice => invoice.CuryDocBal > 0m && !numbers.Contains(invoice.RefNbr)
                    && CTPCustomerMaintExt.IsConfiguredForClickToPay(GetCustomerExt(invoice.CustomerID), ctpSetup))
                .ToList();
        }

        /// <summary>
        /// All sales orders are loaded and filtered in memory, and an order qualifies only when it
        /// is Open with a positive unpaid balance.
        /// </summary>
        public List<SOOrder> GetSyncNeededSalesOrdersFromAcumatica()
        {
            CTPSetup ctpSetup = ClickToPaySetup.Select();
            var numbers = GetTrialBalanceNumbers(CTPTrialBalanceDocumentType.SalesOrder);

            return PXSelect<SOOrder>.Select(this).FirstTableItems
                .Where(order => order.Status == SOOrderStatus.Open && order.CuryUnpaidBalance > 0m && !numbers.Contains(order.OrderNbr)
                    && CTPCustomerMaintExt.IsConfiguredToSyncSalesOrdersToClickToPay(GetCustomerExt(order.CustomerID), ctpSetup))
                .ToList();
        }

        /// <summary>
        /// Each invoice row is matched to the Invoice-type document with the same RefNbr. A balance
        /// of 100.00 on the row against 60.00 in AR makes the invoice qualify, and so does a null
        /// on just one side.
        /// </summary>
        public List<ARInvoice> GetArInvoiceMatchingCtpInvoiceWithImbalanceDocumentAmount()
            => GetTrialBalanceDocuments(CTPTrialBalanceDocumentType.Invoice)
                .SelectMany(document => PXSelect<ARInvoice, Where<ARInvoice.docType, Equal<Required<ARInvoice.docType>>, And<ARInvoice.refNbr, Equal<Required<ARInvoice.refNbr>>>>>
                    .Select(this, ARDocType.Invoice, document.Number).FirstTableItems
                    .Where(invoice => invoice.CuryDocBal != document.OutstandingBalance))
                .ToList();

        /// <summary>
        /// This works like the invoice comparison but matches OrderNbr across all order types and
        /// compares CuryUnpaidBalance.
        /// </summary>
        public List<SOOrder> GetSalesOrderMatchingCtpOrdersWithImbalanceDocumentAmount()
            => GetTrialBalanceDocuments(CTPTrialBalanceDocumentType.SalesOrder)
                .SelectMany(document => PXSelect<SOOrder, Where<SOOrder.orderNbr, Equal<Required<SOOrder.orderNbr>>>>
                    .Select(this, document.Number).FirstTableItems
                    .Where(order => order.CuryUnpaidBalance != document.OutstandingBalance))
                .ToList();

        /// <summary>
        /// Every trial-balance row is read and then filtered by type in memory.
        /// </summary>
        private IEnumerable<CTPTrialBalanceDocument> GetTrialBalanceDocuments(string documentType)
            => CTPTrialBalanceDocument.Select().FirstTableItems.Where(document => document.DocumentType == documentType);

        /// <summary>
        /// The HashSet gives constant-time Contains checks in the Get*FromAcumatica filters, and
        /// duplicate numbers collapse into one entry.
        /// </summary>
        private HashSet<string> GetTrialBalanceNumbers(string documentType)
            => new HashSet<string>(GetTrialBalanceDocuments(documentType).Select(document => document.Number));

        /// <summary>
        /// This returns null when no customer has that bAccountID.
        /// </summary>
        private CTPCustomerExt GetCustomerExt(int? customerID)
            => ((Customer)PXSelect<Customer, Where<Customer.bAccountID, Equal<Required<Customer.bAccountID>>>>.Select(this, customerID))?.GetExtension<CTPCustomerExt>();

        private void InsertTrialBalanceDocument(CTPTrialBalanceDocument document)
        {
            // PXCache.Insert returns null when the row is rejected. That case is only traced, and
            // the caller goes on with the next row.
            var result = CTPTrialBalanceDocument.Cache.Insert(document);
            if (result == null)
            {
                PXTrace.WriteInformation("There was a problem inserting the Trial Balance Record");
            }
        }

        private void PurgeOldTrialBalanceRecords()
        {
            foreach (CTPTrialBalanceDocument ctpTrialBalanceDocument in CTPTrialBalanceDocument.Select())
            {
                CTPTrialBalanceDocument.Cache.Delete(ctpTrialBalanceDocument);
            }
            // The deletions are saved at once, before RefreshTrialBalance fetches any page.
            Persist();
        }
    }
}
