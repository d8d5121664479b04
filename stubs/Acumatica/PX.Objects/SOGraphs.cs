// Part of the stand-in for Acumatica ERP: SO graphs (sales orders, SO invoices).
using System;
using System.Collections;
using System.Linq;
using PX.Data;
using PX.Objects.AR;
using PX.Objects.CS;
using PX.Objects.GL;
using PX.Objects.IN;

namespace PX.Objects.SO
{
    public class SOOrderEntry : PXGraph<SOOrderEntry, SOOrder>
    {
        public PXSelect<SOOrder, Where<SOOrder.orderType, Equal<Optional<SOOrder.orderType>>>> Document;
        public PXSelect<SOOrder, Where<SOOrder.orderType, Equal<Current<SOOrder.orderType>>,
            And<SOOrder.orderNbr, Equal<Current<SOOrder.orderNbr>>>>> CurrentDocument;
        public PXSelect<SOLine, Where<SOLine.orderType, Equal<Current<SOOrder.orderType>>,
            And<SOLine.orderNbr, Equal<Current<SOOrder.orderNbr>>>>> Transactions;
        public PXSelect<SOAdjust, Where<SOAdjust.adjdOrderType, Equal<Current<SOOrder.orderType>>,
            And<SOAdjust.adjdOrderNbr, Equal<Current<SOOrder.orderNbr>>>>> Adjustments;
        public PXSelect<SOOrderType, Where<SOOrderType.orderType, Equal<Current<SOOrder.orderType>>>> soordertype;
        public PXSelect<Customer, Where<Customer.bAccountID, Equal<Current<SOOrder.customerID>>>> customer;

        public PXAction<SOOrder> recalculateDiscountsAction;
        public PXAction<SOOrder> printSalesOrder;
        public PXAction<SOOrder> emailSalesOrder;

        /// <summary>
        /// Acumatica's Recalculate Prices can reprice lines from price lists and redo discounts.
        /// This stub only recomputes each line's amount from its quantity, unit price and existing
        /// discount, then recomputes the totals.
        /// </summary>
        [PXUIField(DisplayName = "Recalculate Prices")]
        [PXButton]
        public virtual IEnumerable RecalculateDiscountsAction(PXAdapter adapter)
        {
            foreach (SOLine line in Transactions.Select())
                SetLineAmounts(line);
            RecalcTotals(Document.Current);
            return adapter.Get();
        }

        [PXUIField(DisplayName = "Print Sales Order")]
        [PXButton]
        public virtual IEnumerable PrintSalesOrder(PXAdapter adapter, string reportID = null)
        {
            // Printing in this stub only writes a trace line naming the report, whereas Acumatica
            // opens the report.
            PXTrace.WriteInformation("Report {0} printed for order {1} {2}.", reportID ?? "SO641010", Document.Current?.OrderType, Document.Current?.OrderNbr);
            return adapter.Get();
        }

        [PXUIField(DisplayName = "Email Sales Order")]
        [PXButton]
        public virtual IEnumerable EmailSalesOrder(PXAdapter adapter, string reportID = null)
        {
            // Emailing likewise only writes a trace line, and no message is sent.
            PXTrace.WriteInformation("Report {0} emailed for order {1} {2}.", reportID ?? "SO641010", Document.Current?.OrderType, Document.Current?.OrderNbr);
            return adapter.Get();
        }

        private string NumberingID(string orderType) =>
            ((SOOrderType)PXSelect<SOOrderType, Where<SOOrderType.orderType, Equal<Required<SOOrderType.orderType>>>>.Select(this, orderType))
            ?.OrderNumberingID ?? "SOORDER";

        // A new order gets the next number of its order type's numbering when it is saved; its lines and payments follow it.
        protected virtual void SOOrder_RowPersisting(PXCache sender, PXRowPersistingEventArgs e)
        {
            var order = (SOOrder)e.Row;
            string numberingID = NumberingID(order.OrderType);
            // Numbering happens here instead of through an AutoNumber attribute as in Acumatica.
            // Only an inserted order that still holds its numbering's new symbol gets a number,
            // and its lines and payments in this graph are renumbered along with it.
            if (e.Operation != PXDBOperation.Insert || order.OrderNbr != AutoNumbering.GetNewNumberSymbol(this, numberingID)) return;
            string nbr = AutoNumbering.GetNextNumber(this, numberingID);
            foreach (SOLine line in PXSelect<SOLine, Where<SOLine.orderType, Equal<Required<SOLine.orderType>>,
                And<SOLine.orderNbr, Equal<Required<SOLine.orderNbr>>>>>.Select(this, order.OrderType, order.OrderNbr))
                line.OrderNbr = nbr;
            foreach (SOAdjust adj in PXSelect<SOAdjust, Where<SOAdjust.adjdOrderType, Equal<Required<SOAdjust.adjdOrderType>>,
                And<SOAdjust.adjdOrderNbr, Equal<Required<SOAdjust.adjdOrderNbr>>>>>.Select(this, order.OrderType, order.OrderNbr))
                adj.AdjdOrderNbr = nbr;
            order.OrderNbr = nbr;
        }

        protected virtual void SOOrder_RowInserting(PXCache sender, PXRowInsertingEventArgs e)
        {
            var order = (SOOrder)e.Row;
            order.OrderDate ??= DateTime.Today;
            order.OrderNbr ??= AutoNumbering.GetNewNumberSymbol(this, NumberingID(order.OrderType));
            order.Status = order.Hold == true ? SOOrderStatus.Hold : SOOrderStatus.Open;
        }

        // The order's bill-to and ship-to address and contact are copies of its customer's defaults.
        protected virtual void SOOrder_RowInserted(PXCache sender, PXRowInsertedEventArgs e) => SetAddresses((SOOrder)e.Row);

        protected virtual void SOOrder_CustomerID_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e) => SetAddresses((SOOrder)e.Row);

        private void SetAddresses(SOOrder order)
        {
            Customer customer = PXSelect<Customer, Where<Customer.bAccountID, Equal<Required<Customer.bAccountID>>>>.Select(this, order.CustomerID);
            if (customer == null) return;
            int? CopyAddress(int? id)
            {
                CR.Address a = PXSelect<CR.Address, Where<CR.Address.addressID, Equal<Required<CR.Address.addressID>>>>.Select(this, id);
                return a == null ? null : ((SOAddress)Caches[typeof(SOAddress)].Insert(new SOAddress { AddressLine1 = a.AddressLine1,
                    AddressLine2 = a.AddressLine2, City = a.City, State = a.State, CountryID = a.CountryID, PostalCode = a.PostalCode })).AddressID;
            }
            int? CopyContact(int? id)
            {
                CR.Contact c = PXSelect<CR.Contact, Where<CR.Contact.contactID, Equal<Required<CR.Contact.contactID>>>>.Select(this, id);
                return c == null ? null : ((SOContact)Caches[typeof(SOContact)].Insert(new SOContact { Salutation = (c.FirstName + " " + c.LastName).Trim() })).ContactID;
            }
            order.BillAddressID = CopyAddress(customer.DefBillAddressID ?? customer.DefAddressID);
            order.ShipAddressID = CopyAddress(customer.DefAddressID);
            order.BillContactID = CopyContact(customer.DefContactID);
            order.ShipContactID = CopyContact(customer.DefContactID);
        }

        protected virtual void SOOrder_RowSelected(PXCache sender, PXRowSelectedEventArgs e)
        {
            if (e.Row is not SOOrder order) return;
            soordertype.Current = PXSelect<SOOrderType, Where<SOOrderType.orderType, Equal<Required<SOOrderType.orderType>>>>.Select(this, order.OrderType);
            customer.Current = PXSelect<Customer, Where<Customer.bAccountID, Equal<Required<Customer.bAccountID>>>>.Select(this, order.CustomerID);
        }

        protected virtual void SOOrder_Hold_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            var order = (SOOrder)e.Row;
            if (order.Status is SOOrderStatus.Open or SOOrderStatus.Hold)
                order.Status = order.Hold == true ? SOOrderStatus.Hold : SOOrderStatus.Open;
        }

        protected virtual void SOOrder_Cancelled_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            var order = (SOOrder)e.Row;
            if (order.Cancelled == true) order.Status = SOOrderStatus.Cancelled;
        }

        protected virtual void SOOrder_RowDeleted(PXCache sender, PXRowDeletedEventArgs e)
        {
            var order = (SOOrder)e.Row;
            foreach (SOLine line in PXSelect<SOLine, Where<SOLine.orderType, Equal<Required<SOLine.orderType>>,
                And<SOLine.orderNbr, Equal<Required<SOLine.orderNbr>>>>>.Select(this, order.OrderType, order.OrderNbr))
                Transactions.Cache.Delete(line);
        }

        protected virtual void SOLine_RowInserting(PXCache sender, PXRowInsertingEventArgs e)
        {
            var line = (SOLine)e.Row;
            SOOrder order = Document.Current;
            if (order != null)
            {
                line.OrderType ??= order.OrderType;
                line.OrderNbr ??= order.OrderNbr;
                if (line.LineNbr == null)
                {
                    order.LineCntr = (order.LineCntr ?? 0) + 1;
                    line.LineNbr = order.LineCntr;
                }
            }
            InventoryItem item = PXSelect<InventoryItem, Where<InventoryItem.inventoryID, Equal<Required<InventoryItem.inventoryID>>>>.Select(this, line.InventoryID);
            line.TranDesc ??= item?.Descr;
            SetLineAmounts(line);
        }

        protected virtual void SOLine_RowInserted(PXCache sender, PXRowInsertedEventArgs e) => RecalcTotals(Document.Current);

        protected virtual void SOLine_RowUpdated(PXCache sender, PXRowUpdatedEventArgs e)
        {
            SetLineAmounts((SOLine)e.Row);
            RecalcTotals(Document.Current);
        }

        protected virtual void SOLine_RowDeleted(PXCache sender, PXRowDeletedEventArgs e) => RecalcTotals(Document.Current);

        protected virtual void SOAdjust_RowInserting(PXCache sender, PXRowInsertingEventArgs e)
        {
            var adj = (SOAdjust)e.Row;
            SOOrder order = Document.Current;
            if (order != null)
            {
                adj.AdjdOrderType ??= order.OrderType;
                adj.AdjdOrderNbr ??= order.OrderNbr;
            }
            SetAmounts(this, adj);
        }

        protected virtual void SOAdjust_RowInserted(PXCache sender, PXRowInsertedEventArgs e) => UpdateUnpaidBalance(this, (SOAdjust)e.Row);

        protected virtual void SOAdjust_RowUpdated(PXCache sender, PXRowUpdatedEventArgs e)
        {
            SetAmounts(this, (SOAdjust)e.Row);
            UpdateUnpaidBalance(this, (SOAdjust)e.Row);
        }

        protected virtual void SOAdjust_RowDeleted(PXCache sender, PXRowDeletedEventArgs e) => UpdateUnpaidBalance(this, (SOAdjust)e.Row);

        private static void SetLineAmounts(SOLine line)
        {
            line.CuryExtPrice = Math.Round((line.Qty ?? 0m) * (line.CuryUnitPrice ?? 0m), 2);
            line.CuryLineAmt = line.CuryExtPrice - (line.CuryDiscAmt ?? 0m);
        }

        // The order total is the sum of its lines (plus tax and freight); the unpaid balance is what its payments leave of it.
        protected virtual void RecalcTotals(SOOrder order)
        {
            if (order == null) return;
            decimal lines = PXSelect<SOLine, Where<SOLine.orderType, Equal<Required<SOLine.orderType>>,
                And<SOLine.orderNbr, Equal<Required<SOLine.orderNbr>>>>>.Select(this, order.OrderType, order.OrderNbr)
                .RowCast<SOLine>().Sum(l => l.CuryLineAmt ?? 0m);
            // Tax is not computed in this stub: CuryTaxTotal and CuryFreightTot are added as they
            // stand, whereas Acumatica calculates taxes from the lines.
            decimal total = lines + (order.CuryTaxTotal ?? 0m) + (order.CuryFreightTot ?? 0m);
            PXCache cache = Document.Cache;
            if (order.CuryLineTotal != lines) cache.SetValueExt<SOOrder.curyLineTotal>(order, lines);
            if (order.CuryOrderTotal != total) cache.SetValueExt<SOOrder.curyOrderTotal>(order, total);
            if (order.OrderTotal != total) cache.SetValueExt<SOOrder.orderTotal>(order, total);
            if (order.CuryDocBal != total) cache.SetValueExt<SOOrder.curyDocBal>(order, total);
            if (order.DocBal != total) cache.SetValueExt<SOOrder.docBal>(order, total);
            if (order.UnbilledOrderTotal != total) cache.SetValueExt<SOOrder.unbilledOrderTotal>(order, total);
            cache.Update(order);
            SetUnpaidBalance(this, order);
        }

        internal static void SetAmounts(PXGraph graph, SOAdjust adj)
        {
            adj.CuryAdjdAmt = adj.AdjAmt = adj.CuryAdjdAmt ?? adj.AdjAmt ?? 0m;
            adj.AdjdDocDate ??= FindOrder(graph, adj.AdjdOrderType, adj.AdjdOrderNbr)?.OrderDate;
        }

        private static SOOrder FindOrder(PXGraph graph, string orderType, string orderNbr) =>
            PXSelect<SOOrder, Where<SOOrder.orderType, Equal<Required<SOOrder.orderType>>,
                And<SOOrder.orderNbr, Equal<Required<SOOrder.orderNbr>>>>>.Select(graph, orderType ?? "SO", orderNbr);

        internal static void UpdateUnpaidBalance(PXGraph graph, SOAdjust adj)
        {
            SOOrder order = FindOrder(graph, adj.AdjdOrderType, adj.AdjdOrderNbr);
            if (order != null) SetUnpaidBalance(graph, order);
        }

        private static void SetUnpaidBalance(PXGraph graph, SOOrder order)
        {
            decimal paid = PXSelect<SOAdjust, Where<SOAdjust.adjdOrderType, Equal<Required<SOAdjust.adjdOrderType>>,
                And<SOAdjust.adjdOrderNbr, Equal<Required<SOAdjust.adjdOrderNbr>>,
                And<SOAdjust.voided, Equal<False>>>>>.Select(graph, order.OrderType, order.OrderNbr)
                .RowCast<SOAdjust>().Sum(a => a.CuryAdjdAmt ?? 0m);
            decimal unpaid = Math.Max(0m, (order.CuryOrderTotal ?? 0m) - paid);
            PXCache cache = graph.Caches[typeof(SOOrder)];
            if (order.CuryUnpaidBalance != unpaid) cache.SetValueExt<SOOrder.curyUnpaidBalance>(order, unpaid);
            if (order.UnpaidBalance != unpaid) cache.SetValueExt<SOOrder.unpaidBalance>(order, unpaid);
            cache.Update(order);
        }
    }

    public class SOInvoiceEntry : ARInvoiceEntry
    {
        protected override string Module => BatchModule.SO;
    }
}
