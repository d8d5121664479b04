namespace Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders
{
    /// <summary>
    /// All amounts are nullable, and null means not supplied. Tax and VatTax are summed amounts,
    /// not rates; Tax should be 0 when VatTax is used. DiscountPer is a 0–1 fraction, so 0.15 means
    /// 15%. The order-level discount adds up the line Discounts and bundle discounts: two lines at
    /// 2.00 and 3.00 plus one bundle discount of 5.00 give 10.00.
    /// </summary>
    public class LineItemVm
    {
        /// <summary>
        /// If the related item is a bundle, this is the bundle Id.
        /// </summary>
        public string BundleId { get; set; }

        /// <summary>
        /// Is the item a kit.
        /// </summary>
        public bool? IsKit { get; set; }

        /// <summary>
        /// Platform reference to the SKU
        /// </summary>
        public string PlatformSku { get; set; }

        /// <summary>
        /// Item Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Item's total price
        /// </summary>
        public decimal? Amount { get; set; }

        /// <summary>
        /// Item's base price
        /// </summary>
        public decimal? BasePrice { get; set; }

        /// <summary>
        /// Discount given to the entire bundle. If the SO line item is not part of a bundle, the value is 0.00.
        /// </summary>
        public decimal? BundleDiscount { get; set; }

        /// <summary>
        /// Quantity ordered
        /// </summary>
        public decimal? Quantity { get; set; }

        /// <summary>
        /// Applicable Tax Amount. Note: This is not the tax rate/percent between 0 and 1. It is the sum of all taxes applicable to this line item. In some cases VAT and non-VAT taxes are treated different. TaxBundleData can only be used for non-VAT tax. If VAT is used see VatTax.
        /// </summary>
        public decimal? Tax { get; set; }

        /// <summary>
        /// Applicable VAT Tax Amount. Note: This is not the tax rate/percent between 0 and 1. It is the sum of all VAT taxes applicable to this line item. Tax should be 0 when using VAT.
        /// </summary>
        public decimal? VatTax { get; set; }

        /// <summary>
        /// Discount Amount.  Note: The total Discount of the SO is the sum of all the Item DiscountAmounts and the Bundle Discount Amounts (If there is a Bundle that has a discount then it will need to be part of the calculation for the Discount at the SO level).
        /// </summary>
        public decimal? Discount { get; set; }

        /// <summary>
        /// Discount Percent (0-1)
        /// </summary>
        public decimal? DiscountPer { get; set; }

        /// <summary>
        /// User defined category/class/group defining the type of product. Normally environmental type of commodity
        /// </summary>
        public string CommodityCode { get; set; }

        /// <summary>
        /// Unit of measure for line item.  This maps to Line Item Data
        /// </summary>
        public string UnitOfMeasure { get; set; }
    }
}
