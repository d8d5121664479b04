using System;
using System.Collections.Generic;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders
{
    /// <summary>
    /// Order-level totals. Amount must equal the line amounts plus the order-level charges.
    /// OutstandingBalance tracks partial payments: Amount 250.00 after a 100.00 payment leaves
    /// 150.00. Comments is limited to 10,000 characters, and Currency is USD when omitted.
    /// </summary>
    public class OrderVm : IPagingInfo
    {
        /// <summary>
        /// (Optional) PlatformDocumentId. Similar to CustomerId. If the platform needs to identify the SO by a non-unique Id. Optional.
        /// </summary>
        public string PlatformDocumentId { get; set; }

        /// <summary>
        /// Total amount of ORDER. Must equal the total of the 'amounts' on all the lineItems + the sum of the charges listed below (discount, tax, shipping, etc)
        /// </summary>
        public decimal? Amount { get; set; }

        /// <summary>
        /// The balance of the Sales Order that is still unpaid. This is where partial payments are calculated
        /// </summary>
        public decimal? OutstandingBalance { get; set; }

        /// <summary>
        /// The PO Number, if applicable
        /// </summary>
        public string PoNumber { get; set; }

        /// <summary>
        /// Tax of the item excluding VAT
        /// </summary>
        public decimal? Tax { get; set; }

        /// <summary>
        /// Shipping Amount applied to the entire order
        /// </summary>
        public decimal? Shipping { get; set; }

        /// <summary>
        /// Any additional comments that need to be added
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Max of 10,000 characters
        /// </summary>
        public string Comments { get; set; }

        /// <summary>
        /// ISO currency code. Default is USD.
        /// </summary>
        public string Currency { get; set; }

        /// <summary>
        /// Coupon or any other amount that should be deducted to this SO.
        /// </summary>
        public decimal? Coupon { get; set; }

        /// <summary>
        /// When the Sales Order contains more than 10 Line Items, the Line Items should be returned in blocks of 10. Line Item Count returns the total number of line items that are on the Sales Order regardless of block size
        /// </summary>
        public int? LineItemCount { get; set; }

        /// <summary>
        /// When the Sales Order contains more than 10 Line Items, the Line Items should be returned in blocks of 10. Block Number tells you what block of LineItems is being returned.
        /// </summary>
        public int? LineItemBlockNumber { get; set; }

        /// <summary>
        /// Exposes the line-item block as a page so the IPagingInfo extensions apply. Block 3 at 10
        /// per block covers line items 21 to 30.
        /// </summary>
        int? IPagingInfo.PageNumber => LineItemBlockNumber;

        /// <summary>
        /// When the Sales Order contains more than 10 Line Items, the Line Items should be returned in blocks of 10. Block Count returns the number of Line Items included in each block.
        /// </summary>
        public int? LineItemCountPerBlock { get; set; }

        /// <summary>
        /// Paging counts as enabled only when both this and LineItemBlockNumber are set. If either
        /// is null, the extensions treat all line items as one page, from 1 to int.MaxValue.
        /// </summary>
        int? IPagingInfo.PageLength => LineItemCountPerBlock;

        /// <summary>
        /// This is true when the current block is the last block of LineItems in the Sales Order
        /// </summary>
        public bool? LineItemIsEndOfSet { get; set; }

        /// <summary>
        /// The total of all the bundles in the order (if any)
        /// </summary>
        public decimal? BundleDiscountTotal { get; set; }

        /// <summary>
        /// SKUs of all the bundles in the order (if any)
        /// </summary>
        public List<string> BundleIds { get; set; }

        /// <summary>
        /// Is this Sales Order for a Deposit? True or false.
        /// </summary>
        public bool? IsDeposit { get; set; }

        /// <summary>
        /// This commodity code applies to the Sales Order as a whole.  If a Line Item has an individual value, that will override this field.
        /// </summary>
        public string SummaryCommodityCode { get; set; }

        /// <summary>
        /// This is the platform's date that this SalesOrder was generated on (which may be different than the CTP system date when the order was submitted).
        /// </summary>
        public DateTime? GeneratedDate { get; set; }
    }
}
