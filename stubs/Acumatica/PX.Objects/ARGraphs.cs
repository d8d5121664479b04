// Part of the stand-in for Acumatica ERP: AR graphs (customers, invoices, payments, release).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PX.Data;
using PX.Objects.CA;
using PX.Objects.CR;
using PX.Objects.CS;
using PX.Objects.GL;
using PX.Objects.IN;
using PX.Objects.SO;

namespace PX.Objects.AR
{
    public class CustomerMaint : PXGraph<CustomerMaint, Customer>
    {
        public PXSelect<Customer> BAccount;
        public PXSelect<Customer, Where<Customer.bAccountID, Equal<Current<Customer.bAccountID>>>> CurrentCustomer;
        public PXSelect<Address, Where<Address.addressID, Equal<Current<Customer.defBillAddressID>>>> BillAddress;

        public PXAction<Customer> action;
        [PXUIField(DisplayName = "Actions")]
        [PXButton(MenuAutoOpen = true)]
        public virtual IEnumerable Action(PXAdapter adapter) => adapter.Get();
    }

    public class ARInvoiceEntry : PXGraph<ARInvoiceEntry, ARInvoice>
    {
        public PXSelect<ARInvoice, Where<ARInvoice.docType, Equal<Optional<ARInvoice.docType>>>> Document;
        public PXSelect<ARInvoice, Where<ARInvoice.docType, Equal<Current<ARInvoice.docType>>,
            And<ARInvoice.refNbr, Equal<Current<ARInvoice.refNbr>>>>> CurrentDocument;
        public PXSelect<ARTran, Where<ARTran.tranType, Equal<Current<ARInvoice.docType>>,
            And<ARTran.refNbr, Equal<Current<ARInvoice.refNbr>>>>> Transactions;
        public PXSelect<ARAdjust2> Adjustments;

        public PXAction<ARInvoice> action;
        public PXAction<ARInvoice> release;
        public PXAction<ARInvoice> recalculateDiscountsAction;
        public PXAction<ARInvoice> sendEmail;
        public PXAction<ARInvoice> printInvoice;

        protected virtual string Module => BatchModule.AR;

        // The applications of this document: payments applied to it, and the documents it is applied to.
        protected virtual IEnumerable adjustments()
        {
            ARInvoice doc = Document.Current;
            if (doc == null) yield break;
            foreach (ARAdjust adj in PXSelect<ARAdjust, Where<ARAdjust.adjdDocType, Equal<Required<ARAdjust.adjdDocType>>,
                And<ARAdjust.adjdRefNbr, Equal<Required<ARAdjust.adjdRefNbr>>>>>.Select(this, doc.DocType, doc.RefNbr))
                yield return DacCopy.As<ARAdjust2>(adj);
            foreach (ARAdjust adj in PXSelect<ARAdjust, Where<ARAdjust.adjgDocType, Equal<Required<ARAdjust.adjgDocType>>,
                And<ARAdjust.adjgRefNbr, Equal<Required<ARAdjust.adjgRefNbr>>>>>.Select(this, doc.DocType, doc.RefNbr))
                yield return DacCopy.As<ARAdjust2>(adj);
        }

        [PXUIField(DisplayName = "Actions")]
        [PXButton(MenuAutoOpen = true)]
        public virtual IEnumerable Action(PXAdapter adapter) => adapter.Get();

        /// <summary>
        /// Release runs at once on the calling request in this stub, while Acumatica runs document
        /// release as a long operation in the background.
        /// </summary>
        [PXUIField(DisplayName = "Release")]
        [PXButton]
        public virtual IEnumerable Release(PXAdapter adapter)
        {
            ARInvoice doc = Document.Current ?? throw new PXException(Messages.NoDocument);
            Save.Press();
            ARRegister released = CreateInstance<ARReleaseProcess>().ReleaseDocProc(doc);
            Clear();
            Document.Current = Document.Search<ARInvoice.refNbr>(released.RefNbr, released.DocType);
            return new List<ARInvoice> { Document.Current };
        }

        /// <summary>
        /// Only the line amounts are recomputed from quantity, unit price and discount percent in
        /// this stub; Acumatica also looks prices and discounts up again and offers options for
        /// doing so.
        /// </summary>
        [PXUIField(DisplayName = "Recalculate Prices")]
        [PXButton]
        public virtual IEnumerable RecalculateDiscountsAction(PXAdapter adapter)
        {
            foreach (ARTran tran in Transactions.Select())
                SetLineAmounts(tran);
            RecalcTotals(Document.Current);
            return adapter.Get();
        }

        /// <summary>
        /// No email is sent in this stub: the action only writes a trace line, while Acumatica
        /// sends the invoice through its notification setup.
        /// </summary>
        [PXUIField(DisplayName = "Email Invoice")]
        [PXButton]
        public virtual IEnumerable SendEmail(PXAdapter adapter)
        {
            PXTrace.WriteInformation("Email sent for {0} {1}.", Document.Current?.DocType, Document.Current?.RefNbr);
            return adapter.Get();
        }

        /// <summary>
        /// No report is produced in this stub: the action only traces the report ID, which defaults
        /// to AR641000, while Acumatica opens the report for the document.
        /// </summary>
        [PXUIField(DisplayName = "Print Invoice")]
        [PXButton]
        public virtual IEnumerable PrintInvoice(PXAdapter adapter, string reportID = null)
        {
            PXTrace.WriteInformation("Report {0} printed for {1} {2}.", reportID ?? "AR641000", Document.Current?.DocType, Document.Current?.RefNbr);
            return adapter.Get();
        }

        // A new document gets the next number of its numbering when it is saved; its lines follow it.
        protected virtual void ARInvoice_RowPersisting(PXCache sender, PXRowPersistingEventArgs e)
        {
            var doc = (ARInvoice)e.Row;
            string numberingID = ARDocType.NumberingID(doc.DocType);
            if (e.Operation != PXDBOperation.Insert || doc.RefNbr != AutoNumbering.GetNewNumberSymbol(this, numberingID)) return;
            string nbr = AutoNumbering.GetNextNumber(this, numberingID);
            foreach (ARTran tran in PXSelect<ARTran, Where<ARTran.tranType, Equal<Required<ARTran.tranType>>,
                And<ARTran.refNbr, Equal<Required<ARTran.refNbr>>>>>.Select(this, doc.DocType, doc.RefNbr))
                tran.RefNbr = nbr;
            doc.RefNbr = nbr;
        }

        protected virtual void ARInvoice_RowInserting(PXCache sender, PXRowInsertingEventArgs e)
        {
            var doc = (ARInvoice)e.Row;
            doc.DocType ??= ARDocType.Invoice;
            doc.DocDate ??= DateTime.Today;
            if (doc.OrigModule is null or BatchModule.AR) doc.OrigModule = Module;
            doc.RefNbr ??= AutoNumbering.GetNewNumberSymbol(this, ARDocType.NumberingID(doc.DocType));
            doc.Status = doc.Hold == true ? ARDocStatus.Hold : ARDocStatus.Balanced;
        }

        protected virtual void ARInvoice_Hold_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            var doc = (ARInvoice)e.Row;
            if (doc.Released != true) doc.Status = doc.Hold == true ? ARDocStatus.Hold : ARDocStatus.Balanced;
        }

        protected virtual void ARInvoice_RowDeleted(PXCache sender, PXRowDeletedEventArgs e)
        {
            var doc = (ARInvoice)e.Row;
            foreach (ARTran tran in PXSelect<ARTran, Where<ARTran.tranType, Equal<Required<ARTran.tranType>>,
                And<ARTran.refNbr, Equal<Required<ARTran.refNbr>>>>>.Select(this, doc.DocType, doc.RefNbr))
                Transactions.Cache.Delete(tran);
        }

        protected virtual void ARTran_RowInserting(PXCache sender, PXRowInsertingEventArgs e)
        {
            var tran = (ARTran)e.Row;
            ARInvoice doc = Document.Current;
            if (doc != null)
            {
                tran.TranType ??= doc.DocType;
                tran.RefNbr ??= doc.RefNbr;
                if (tran.LineNbr == null)
                {
                    doc.LineCntr = (doc.LineCntr ?? 0) + 1;
                    tran.LineNbr = doc.LineCntr;
                }
            }
            InventoryItem item = PXSelect<InventoryItem, Where<InventoryItem.inventoryID, Equal<Required<InventoryItem.inventoryID>>>>.Select(this, tran.InventoryID);
            tran.TranDesc ??= item?.Descr;
            tran.UOM ??= item?.SalesUnit;
            SetLineAmounts(tran);
        }

        protected virtual void ARTran_RowInserted(PXCache sender, PXRowInsertedEventArgs e) => RecalcTotals(Document.Current);

        protected virtual void ARTran_RowUpdated(PXCache sender, PXRowUpdatedEventArgs e)
        {
            SetLineAmounts((ARTran)e.Row);
            RecalcTotals(Document.Current);
        }

        protected virtual void ARTran_RowDeleted(PXCache sender, PXRowDeletedEventArgs e) => RecalcTotals(Document.Current);

        private static void SetLineAmounts(ARTran tran)
        {
            tran.CuryExtPrice = Math.Round((tran.Qty ?? 0m) * (tran.CuryUnitPrice ?? 0m), 2);
            if (tran.DiscPct > 0) tran.CuryDiscAmt = Math.Round(tran.CuryExtPrice.Value * tran.DiscPct.Value / 100m, 2);
            tran.CuryTranAmt = tran.CuryExtPrice - (tran.CuryDiscAmt ?? 0m);
        }

        // An unreleased document's amount and balance are the sum of its lines (plus tax).
        protected virtual void RecalcTotals(ARInvoice doc)
        {
            // No tax is calculated in this stub; the stored CuryTaxTotal is just added to the line
            // sum, whereas Acumatica computes tax lines from the document's tax zone.
            if (doc == null || doc.Released == true) return;
            decimal lines = PXSelect<ARTran, Where<ARTran.tranType, Equal<Required<ARTran.tranType>>,
                And<ARTran.refNbr, Equal<Required<ARTran.refNbr>>>>>.Select(this, doc.DocType, doc.RefNbr)
                .RowCast<ARTran>().Sum(t => t.CuryTranAmt ?? 0m);
            decimal total = lines + (doc.CuryTaxTotal ?? 0m);
            PXCache cache = Document.Cache;
            if (doc.CuryLineTotal != lines) cache.SetValueExt<ARInvoice.curyLineTotal>(doc, lines);
            if (doc.CuryOrigDocAmt != total) cache.SetValueExt<ARInvoice.curyOrigDocAmt>(doc, total);
            if (doc.OrigDocAmt != total) cache.SetValueExt<ARInvoice.origDocAmt>(doc, total);
            if (doc.CuryDocBal != total) cache.SetValueExt<ARInvoice.curyDocBal>(doc, total);
            if (doc.DocBal != total) cache.SetValueExt<ARInvoice.docBal>(doc, total);
            cache.Update(doc);
        }
    }

    public class ARPaymentEntry : PXGraph<ARPaymentEntry, ARPayment>
    {
        public PXSelect<ARPayment, Where<ARPayment.docType, Equal<Optional<ARPayment.docType>>>> Document;
        public PXSelect<ARPayment, Where<ARPayment.docType, Equal<Current<ARPayment.docType>>,
            And<ARPayment.refNbr, Equal<Current<ARPayment.refNbr>>>>> CurrentDocument;
        public PXSelect<ARAdjust, Where<ARAdjust.adjgDocType, Equal<Current<ARPayment.docType>>,
            And<ARAdjust.adjgRefNbr, Equal<Current<ARPayment.refNbr>>,
            And<ARAdjust.released, Equal<False>>>>> Adjustments;
        public PXSelectJoin<ARAdjust,
            LeftJoin<ARInvoice, On<ARInvoice.docType, Equal<ARAdjust.adjdDocType>, And<ARInvoice.refNbr, Equal<ARAdjust.adjdRefNbr>>>>,
            Where<ARAdjust.adjgDocType, Equal<Current<ARPayment.docType>>,
            And<ARAdjust.adjgRefNbr, Equal<Current<ARPayment.refNbr>>,
            And<ARAdjust.released, Equal<False>>>>> Adjustments_Invoices;
        public PXSelectJoin<ARAdjust,
            LeftJoin<ARInvoice, On<ARInvoice.docType, Equal<ARAdjust.adjdDocType>, And<ARInvoice.refNbr, Equal<ARAdjust.adjdRefNbr>>>>,
            Where<ARAdjust.adjgDocType, Equal<Current<ARPayment.docType>>,
            And<ARAdjust.adjgRefNbr, Equal<Current<ARPayment.refNbr>>,
            And<ARAdjust.released, Equal<True>>>>> Adjustments_History;
        public PXSelect<SOAdjust, Where<SOAdjust.adjgDocType, Equal<Current<ARPayment.docType>>,
            And<SOAdjust.adjgRefNbr, Equal<Current<ARPayment.refNbr>>>>> SOAdjustments;
        public PXSelect<PaymentMethod, Where<PaymentMethod.paymentMethodID, Equal<Current<ARPayment.paymentMethodID>>>> paymentmethod;
        public PXSelect<Customer, Where<Customer.bAccountID, Equal<Current<ARPayment.customerID>>>> customer;

        public PXAction<ARPayment> release;

        /// <summary>
        /// Like the invoice Release, this stub releases synchronously, whereas Acumatica runs
        /// release as a long operation.
        /// </summary>
        [PXUIField(DisplayName = "Release")]
        [PXButton]
        public virtual IEnumerable Release(PXAdapter adapter)
        {
            ARPayment doc = Document.Current ?? throw new PXException(Messages.NoDocument);
            Save.Press();
            return new List<ARPayment> { ReleaseDocument(doc) };
        }

        internal ARPayment ReleaseDocument(ARPayment doc)
        {
            ARRegister released = CreateInstance<ARReleaseProcess>().ReleaseDocProc(doc);
            Clear();
            Document.Current = Document.Search<ARPayment.refNbr>(released.RefNbr, released.DocType);
            return Document.Current;
        }

        // A new payment gets the next number of its numbering when it is saved; its applications follow it.
        protected virtual void ARPayment_RowPersisting(PXCache sender, PXRowPersistingEventArgs e)
        {
            var doc = (ARPayment)e.Row;
            string numberingID = ARDocType.NumberingID(doc.DocType);
            if (e.Operation != PXDBOperation.Insert || doc.RefNbr != AutoNumbering.GetNewNumberSymbol(this, numberingID)) return;
            string nbr = AutoNumbering.GetNextNumber(this, numberingID);
            foreach (ARAdjust adj in PXSelect<ARAdjust, Where<ARAdjust.adjgDocType, Equal<Required<ARAdjust.adjgDocType>>,
                And<ARAdjust.adjgRefNbr, Equal<Required<ARAdjust.adjgRefNbr>>>>>.Select(this, doc.DocType, doc.RefNbr))
                adj.AdjgRefNbr = nbr;
            foreach (SOAdjust adj in PXSelect<SOAdjust, Where<SOAdjust.adjgDocType, Equal<Required<SOAdjust.adjgDocType>>,
                And<SOAdjust.adjgRefNbr, Equal<Required<SOAdjust.adjgRefNbr>>>>>.Select(this, doc.DocType, doc.RefNbr))
                adj.AdjgRefNbr = nbr;
            doc.RefNbr = nbr;
        }

        protected virtual void ARPayment_RowInserting(PXCache sender, PXRowInsertingEventArgs e)
        {
            var doc = (ARPayment)e.Row;
            doc.DocType ??= ARDocType.Payment;
            doc.DocDate ??= DateTime.Today;
            doc.RefNbr ??= AutoNumbering.GetNewNumberSymbol(this, ARDocType.NumberingID(doc.DocType));
            doc.Status = doc.Hold == true ? ARDocStatus.Hold : ARDocStatus.Balanced;
            doc.CashAccountID ??= DefaultCashAccountID(doc.PaymentMethodID);
            SetBalance(doc);
        }

        protected virtual void ARPayment_RowUpdated(PXCache sender, PXRowUpdatedEventArgs e) => SetBalance((ARPayment)e.Row);

        protected virtual void ARPayment_PaymentMethodID_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            var doc = (ARPayment)e.Row;
            doc.CashAccountID = DefaultCashAccountID(doc.PaymentMethodID) ?? doc.CashAccountID;
        }

        protected virtual void ARPayment_Hold_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            var doc = (ARPayment)e.Row;
            if (doc.Released != true) doc.Status = doc.Hold == true ? ARDocStatus.Hold : ARDocStatus.Balanced;
        }

        private static void SetBalance(ARPayment doc)
        {
            if (doc.Released == true) return;
            doc.OrigDocAmt = doc.CuryOrigDocAmt;
            doc.CuryDocBal = doc.DocBal = doc.CuryOrigDocAmt;
        }

        // The cash account that the payment method names as its AR default.
        private int? DefaultCashAccountID(string paymentMethodID)
        {
            if (paymentMethodID == null) return null;
            PaymentMethodAccount account = PXSelect<PaymentMethodAccount,
                Where<PaymentMethodAccount.paymentMethodID, Equal<Required<PaymentMethodAccount.paymentMethodID>>,
                And<PaymentMethodAccount.useForAR, Equal<True>, And<PaymentMethodAccount.aRIsDefault, Equal<True>>>>>
                .Select(this, paymentMethodID);
            return account?.CashAccountID;
        }

        protected virtual void ARAdjust_RowInserting(PXCache sender, PXRowInsertingEventArgs e)
        {
            var adj = (ARAdjust)e.Row;
            ARPayment doc = Document.Current;
            if (doc != null)
            {
                adj.AdjgDocType ??= doc.DocType;
                adj.AdjgRefNbr ??= doc.RefNbr;
                adj.CustomerID ??= doc.CustomerID;
            }
            SetAmounts(adj);
        }

        protected virtual void ARAdjust_RowUpdated(PXCache sender, PXRowUpdatedEventArgs e) => SetAmounts((ARAdjust)e.Row);

        private static void SetAmounts(ARAdjust adj)
        {
            decimal? amount = adj.CuryAdjgAmt ?? adj.CuryAdjdAmt ?? adj.AdjAmt;
            adj.CuryAdjgAmt = adj.CuryAdjdAmt = adj.AdjAmt = amount ?? 0m;
        }

        protected virtual void SOAdjust_RowInserting(PXCache sender, PXRowInsertingEventArgs e)
        {
            var adj = (SOAdjust)e.Row;
            ARPayment doc = Document.Current;
            if (doc != null)
            {
                adj.AdjgDocType ??= doc.DocType;
                adj.AdjgRefNbr ??= doc.RefNbr;
                adj.PaymentMethodID ??= doc.PaymentMethodID;
            }
            SOOrderEntry.SetAmounts(this, adj);
        }

        protected virtual void SOAdjust_RowInserted(PXCache sender, PXRowInsertedEventArgs e) => SOOrderEntry.UpdateUnpaidBalance(this, (SOAdjust)e.Row);

        protected virtual void SOAdjust_RowUpdated(PXCache sender, PXRowUpdatedEventArgs e)
        {
            SOOrderEntry.SetAmounts(this, (SOAdjust)e.Row);
            SOOrderEntry.UpdateUnpaidBalance(this, (SOAdjust)e.Row);
        }

        protected virtual void SOAdjust_RowDeleted(PXCache sender, PXRowDeletedEventArgs e) => SOOrderEntry.UpdateUnpaidBalance(this, (SOAdjust)e.Row);
    }

    // Releases one AR document: an invoice opens with its amount, less what was applied to it, as balance; a payment or
    // credit memo applies its applications to the documents they name; a void payment reverses the payment it voids.
    public class ARReleaseProcess : PXGraph<ARReleaseProcess>
    {
        public PXSelect<ARInvoice> Invoices;
        public PXSelect<ARPayment> Payments;
        public PXSelect<ARAdjust> Adjustments;
        public PXSelect<SOAdjust> SOAdjustments;

        /// <summary>
        /// This stub's release only updates balances, statuses and applications and creates no GL
        /// batch, unlike Acumatica's release, which posts the document to the general ledger.
        /// </summary>
        public virtual ARRegister ReleaseDocProc(ARRegister doc)
        {
            ARRegister released = ARDocType.IsPayment(doc.DocType) ? ReleasePayment(doc) : ReleaseInvoice(doc);
            Persist();
            return released;
        }

        private ARRegister ReleaseInvoice(ARRegister register)
        {
            ARInvoice doc = PXSelect<ARInvoice, Where<ARInvoice.docType, Equal<Required<ARInvoice.docType>>,
                And<ARInvoice.refNbr, Equal<Required<ARInvoice.refNbr>>>>>.Select(this, register.DocType, register.RefNbr);
            CheckReleasable(doc, register);
            decimal paid = PXSelect<ARAdjust, Where<ARAdjust.adjdDocType, Equal<Required<ARAdjust.adjdDocType>>,
                And<ARAdjust.adjdRefNbr, Equal<Required<ARAdjust.adjdRefNbr>>, And<ARAdjust.released, Equal<True>, And<ARAdjust.voided, Equal<False>>>>>>
                .Select(this, doc.DocType, doc.RefNbr).RowCast<ARAdjust>().Sum(a => a.CuryAdjdAmt ?? 0m);
            doc.CuryDocBal = doc.DocBal = Math.Max(0m, (doc.CuryOrigDocAmt ?? 0m) - paid - ApplyAdjustments(doc));
            SetReleased(doc);
            Invoices.Cache.Update(doc);
            return doc;
        }

        private ARRegister ReleasePayment(ARRegister register)
        {
            ARPayment doc = FindPayment(register.DocType, register.RefNbr);
            CheckReleasable(doc, register);
            if (doc.DocType == ARDocType.VoidPayment)
            {
                VoidPayment(doc);
                doc.CuryDocBal = doc.DocBal = 0m;
            }
            else
            {
                doc.CuryDocBal = doc.DocBal = doc.CuryOrigDocAmt - ApplyAdjustments(doc);
                foreach (SOAdjust adj in SelectSOAdjustments(doc.DocType, doc.RefNbr))
                    SOOrderEntry.UpdateUnpaidBalance(this, adj);
            }
            SetReleased(doc);
            Payments.Cache.Update(doc);
            return doc;
        }

        private static void CheckReleasable(ARRegister doc, ARRegister register)
        {
            if (doc == null) throw new PXException(Messages.DocumentNotFound, register.DocType, register.RefNbr);
            if (doc.Released == true) throw new PXException(Messages.DocumentReleased, doc.DocType, doc.RefNbr);
            if (doc.Hold == true) throw new PXException(Messages.DocumentOnHold, doc.DocType, doc.RefNbr);
        }

        private static void SetReleased(ARRegister doc)
        {
            doc.Released = true;
            doc.OpenDoc = doc.CuryDocBal > 0m;
            doc.Status = doc.Voided == true ? ARDocStatus.Voided : doc.OpenDoc == true ? ARDocStatus.Open : ARDocStatus.Closed;
        }

        private ARPayment FindPayment(string docType, string refNbr) =>
            PXSelect<ARPayment, Where<ARPayment.docType, Equal<Required<ARPayment.docType>>,
                And<ARPayment.refNbr, Equal<Required<ARPayment.refNbr>>>>>.Select(this, docType, refNbr);

        private IEnumerable<SOAdjust> SelectSOAdjustments(string docType, string refNbr) =>
            PXSelect<SOAdjust, Where<SOAdjust.adjgDocType, Equal<Required<SOAdjust.adjgDocType>>,
                And<SOAdjust.adjgRefNbr, Equal<Required<SOAdjust.adjgRefNbr>>>>>.Select(this, docType, refNbr).RowCast<SOAdjust>().ToList();

        private List<ARAdjust> SelectAdjustments(ARRegister doc, bool released) =>
            PXSelect<ARAdjust, Where<ARAdjust.adjgDocType, Equal<Required<ARAdjust.adjgDocType>>,
                And<ARAdjust.adjgRefNbr, Equal<Required<ARAdjust.adjgRefNbr>>,
                And<ARAdjust.released, Equal<Required<ARAdjust.released>>>>>>.Select(this, doc.DocType, doc.RefNbr, released)
                .RowCast<ARAdjust>().Where(a => a.Voided != true).ToList();

        // Applies the document's unreleased applications to the documents they name; returns the amount applied.
        private decimal ApplyAdjustments(ARRegister doc)
        {
            decimal applied = 0m;
            foreach (ARAdjust adj in SelectAdjustments(doc, false))
            {
                decimal amount = adj.CuryAdjdAmt ?? adj.CuryAdjgAmt ?? 0m;
                ChangeBalance(adj, -amount, doc.DocDate);
                adj.Released = true;
                Adjustments.Cache.Update(adj);
                applied += amount;
            }
            return applied;
        }

        private void ChangeBalance(ARAdjust adj, decimal change, DateTime? paymentDate)
        {
            ARInvoice invoice = PXSelect<ARInvoice, Where<ARInvoice.docType, Equal<Required<ARInvoice.docType>>,
                And<ARInvoice.refNbr, Equal<Required<ARInvoice.refNbr>>>>>.Select(this, adj.AdjdDocType, adj.AdjdRefNbr);
            if (invoice == null) throw new PXException(Messages.DocumentNotFound, adj.AdjdDocType, adj.AdjdRefNbr);
            invoice.CuryDocBal = Math.Max(0m, (invoice.CuryDocBal ?? 0m) + change);
            invoice.DocBal = Math.Max(0m, (invoice.DocBal ?? 0m) + change);
            if (change < 0m) invoice.LastPaymentDate = paymentDate;
            if (invoice.Released == true)
            {
                invoice.OpenDoc = invoice.CuryDocBal > 0m;
                invoice.Status = invoice.OpenDoc == true ? ARDocStatus.Open : ARDocStatus.Closed;
            }
            Invoices.Cache.Update(invoice);
        }

        // A void payment gives back to the documents what the voided payment took, and voids the payment and its applications.
        private void VoidPayment(ARPayment voiding)
        {
            string refNbr = voiding.OrigRefNbr ?? voiding.RefNbr;
            ARPayment orig = FindPayment(ARDocType.Payment, refNbr) ?? FindPayment(ARDocType.Prepayment, refNbr)
                ?? throw new PXException(Messages.DocumentNotFound, ARDocType.Payment, refNbr);
            voiding.OrigRefNbr = orig.RefNbr;
            foreach (ARAdjust adj in SelectAdjustments(orig, true))
            {
                ChangeBalance(adj, adj.CuryAdjdAmt ?? adj.CuryAdjgAmt ?? 0m, null);
                adj.Voided = true;
                Adjustments.Cache.Update(adj);
            }
            foreach (SOAdjust adj in SelectSOAdjustments(orig.DocType, orig.RefNbr))
            {
                adj.Voided = true;
                SOAdjustments.Cache.Update(adj);
                SOOrderEntry.UpdateUnpaidBalance(this, adj);
            }
            orig.Voided = true;
            orig.OpenDoc = false;
            orig.CuryDocBal = orig.DocBal = 0m;
            orig.Status = ARDocStatus.Voided;
            Payments.Cache.Update(orig);
        }
    }

    public class ARDocumentRelease : PXGraph<ARDocumentRelease>
    {
        public delegate void ARMassProcessDelegate(ARRegister ardoc, bool isAborted);

        public PXCancel<BalancedARDocument> Cancel;
        public PXProcessing<BalancedARDocument> ARDocumentList;

        public ARDocumentRelease()
        {
            ARDocumentList.SetProcessDelegate(delegate (List<BalancedARDocument> list)
            {
                ReleaseDoc(list.Cast<ARRegister>().ToList(), true);
            });
        }

        // The documents ready to release: unreleased invoices and payments that are not on hold.
        protected virtual IEnumerable ardocumentlist()
        {
            foreach (ARInvoice doc in PXSelect<ARInvoice, Where<ARInvoice.released, Equal<False>, And<ARInvoice.hold, Equal<False>>>>.Select(this))
                yield return DacCopy.As<BalancedARDocument>(doc);
            foreach (ARPayment doc in PXSelect<ARPayment, Where<ARPayment.released, Equal<False>, And<ARPayment.hold, Equal<False>>>>.Select(this))
                yield return DacCopy.As<BalancedARDocument>(doc);
        }

        /// <summary>
        /// externalPostList is ignored in this stub, since no batches are created; in Acumatica the
        /// batches produced by the release are added to it for later posting.
        /// </summary>
        public static void ReleaseDoc(List<ARRegister> list, bool isMassProcess, List<Batch> externalPostList = null, ARMassProcessDelegate onsuccess = null)
        {
            var graph = CreateInstance<ARReleaseProcess>();
            for (int i = 0; i < list.Count; i++)
            {
                ARRegister doc = list[i];
                try
                {
                    graph.Clear();
                    ARRegister released = graph.ReleaseDocProc(doc);
                    doc.Released = released.Released;
                    doc.Status = released.Status;
                    doc.CuryDocBal = released.CuryDocBal;
                    doc.DocBal = released.DocBal;
                    onsuccess?.Invoke(doc, false);
                    if (isMassProcess) PXProcessing<ARRegister>.SetInfo(i, Messages.RecordProcessed);
                }
                catch (Exception e)
                {
                    if (!isMassProcess) throw;
                    PXProcessing<ARRegister>.SetError(i, e.Message);
                }
            }
        }
    }

    public static class Messages
    {
        public const string NoDocument = "There is no current document.";
        public const string DocumentNotFound = "The document {0} {1} cannot be found.";
        public const string DocumentReleased = "The document {0} {1} is already released.";
        public const string DocumentOnHold = "The document {0} {1} is on hold and cannot be released.";
        public const string RecordProcessed = "The record has been processed successfully.";
    }

    internal static class DacCopy
    {
        // A new row of type T with the values of the same-named properties of the source row.
        public static T As<T>(object source) where T : new()
        {
            var target = new T();
            foreach (var prop in typeof(T).GetProperties().Where(p => p.CanWrite))
            {
                var from = source.GetType().GetProperty(prop.Name);
                if (from != null && prop.PropertyType.IsAssignableFrom(from.PropertyType)) prop.SetValue(target, from.GetValue(source));
            }
            return target;
        }
    }
}

namespace PX.Objects.AR.GraphExtensions
{
    // Card processing of a payment: authorizing holds the amount at the processing center, capturing collects it and releases the payment.
    public class ARPaymentEntryPaymentTransaction : PXGraphExtension<ARPaymentEntry>
    {
        public PXAction<ARPayment> authorizeCCPayment;
        public PXAction<ARPayment> captureCCPayment;

        /// <summary>
        /// No processing center is contacted in this stub: authorizing saves the payment and writes
        /// a trace line, leaving the payment unchanged.
        /// </summary>
        [PXUIField(DisplayName = "Authorize")]
        [PXButton]
        public virtual IEnumerable AuthorizeCCPayment(PXAdapter adapter)
        {
            ARPayment doc = Base.Document.Current ?? throw new PXException(Messages.NoDocument);
            Base.Save.Press();
            PXTrace.WriteInformation("Card payment {0} {1} authorized for {2}.", doc.DocType, doc.RefNbr, doc.CuryOrigDocAmt);
            return adapter.Get();
        }

        /// <summary>
        /// Capture contacts no processing center in this stub; it saves the payment and then
        /// releases it through ARPaymentEntry.ReleaseDocument.
        /// </summary>
        [PXUIField(DisplayName = "Capture")]
        [PXButton]
        public virtual IEnumerable CaptureCCPayment(PXAdapter adapter)
        {
            ARPayment doc = Base.Document.Current ?? throw new PXException(Messages.NoDocument);
            Base.Save.Press();
            PXTrace.WriteInformation("Card payment {0} {1} captured for {2}.", doc.DocType, doc.RefNbr, doc.CuryOrigDocAmt);
            return new List<ARPayment> { Base.ReleaseDocument(Base.Document.Current) };
        }
    }
}
