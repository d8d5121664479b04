namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing the products for a request to create/update an invoice
    /// </summary>
    public class CreateInvoiceRequestProductViewModel
    {
        /// <summary>
        /// The amount of the discount on the line item
        /// </summary>
        public decimal Discount { get; set; }

        /// <summary>
        /// The percent of the discount on the line item
        /// </summary>
        public decimal DiscountPercent { get; set; }

        /// <summary>
        /// The extended price of the line in monetary format
        /// </summary>
        public decimal ExtendedPrice { get; set; }

        /// <summary>
        /// The NAICS code for the line
        /// </summary>
        public string CommodityCode { get; set; } = "";

        /// <summary>
        /// The numeric custom code  for the line
        /// </summary>
        public string CustomItemCode { get; set; } = "";

        /// <summary>
        /// The description of the product sold on the invoice
        /// </summary>
        public string Description { get; set; } = "";

        /// <summary>
        /// The ERP system supplied unique identifier for the product on the invoice
        /// </summary>
        public string ErpItemCode { get; set; } = "";

        /// <summary>
        /// The unit of measure for each quantity of product on the invoice
        /// </summary>
        public string UnitOfMeasure { get; set; } = "";

        /// <summary>
        /// Whether or not the line item is hidden
        /// </summary>
        public bool HideLineItem { get; set; } = false;

        /// <summary>
        /// The unit SKU of the product to be sold on the invoice
        /// </summary>
        public string Sku { get; set; } = "";

        /// <summary>
        /// The provincial or national tax amount for the product
        /// </summary>
        public decimal Tax { get; set; }

        /// <summary>
        /// Price per unit of product in monetary format
        /// </summary>
        public decimal UnitPrice { get; set; }

        /// <summary>
        /// Number of units purchased by the customer for this product
        /// </summary>
        public decimal Quantity { get; set; }
    }
}
