using PX.Data;
using PX.Objects.AR;
using PX.Objects.IN;

namespace JalleLia.Document.Wrappers
{
    public static class CTPExtensions
    {
        public static CTPInvoiceLineItem ToC2PLineItem(this ARTran l, CTPSetup setup, PXGraph graph)
        {
            var item = new PXSelect<
                InventoryItem,
                    Where<
                        InventoryItem.inventoryID,
                            Equal<
                                Required<
                                    InventoryItem.inventoryID>>>>(graph)
                .SelectSingle(l.InventoryID);
            var result = new CTPInvoiceLineItem
            {
                CommodityCode = setup.ItemCommodityCode,
                CustomItemCode = item?.InventoryCD ?? l.LineType,
                Description = l.TranDesc ?? "Null",
                Discount = l.CuryDiscAmt ?? 0,
                DiscountPercent = l.DiscPct ?? 0,
                ErpItemCode = item?.InventoryCD ?? l.LineType,
                ExtendedPrice = l.CuryExtPrice ?? 0,
                Quantity = l.Qty ?? 0,
                Sku = item?.InventoryCD ?? l.LineType,
                Tax = l.CuryTaxAmt ?? 0,
                UnitOfMeasure = l.UOM,
                UnitPrice = l.CuryUnitPrice ?? 0
            };

            return result;
        }
    }
}
