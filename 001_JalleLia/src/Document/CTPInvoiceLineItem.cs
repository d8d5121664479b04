/*
 * Plain data holder for one invoice line sent to ClickToPay. ToC2PLineItem fills it from an
 * ARTran, using document-currency amounts with nulls replaced by zero. Sku, Quantity, UnitPrice
 * and ErpItemCode also feed the invoice wrapper's hash.
 */
using PX.Data;
using PX.Objects.IN;
using PX.Objects.SO;
using PX.Objects.AR;
using PX.Objects.CA;
using PX.Objects.CS;
using PX.Objects.TX;

namespace JalleLia.Document
{
    public class CTPInvoiceLineItem
    {
        public string CommodityCode { get; set; }
        public string CustomItemCode { get; set; }
        public string Description { get; set; }
        public decimal Discount { get; set; }
        public decimal DiscountPercent { get; set; }
        public string ErpItemCode { get; set; }
        public decimal ExtendedPrice { get; set; }
        public decimal Tax { get; set; }
        public string UnitOfMeasure { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Quantity { get; set; }
        public string Sku { get; set; }
    }
}
