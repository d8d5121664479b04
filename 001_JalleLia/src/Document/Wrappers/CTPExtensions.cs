/*
 * Maps an AR invoice line to a ClickToPay line item, looking up the line's inventory item to
 * supply its item codes.
 */
using PX.Data;
using PX.Objects.AR;
using PX.Objects.IN;

namespace JalleLia.Document.Wrappers
{
    public static class CTPExtensions
    {
        /// <summary>
        /// setup must not be null, because its commodity code is read without a check. When no
        /// inventory item matches, the three item codes fall back to the line's LineType. A missing
        /// description becomes the literal text "Null", and missing amounts and quantity become 0.
        /// </summary>
        public static CTPInvoiceLineItem ToC2PLineItem(this ARTran line, CTPSetup setup, PXGraph graph)
        {
            var item = new PXSelect<
                InventoryItem,
                    Where<
                        InventoryItem.inventoryID,
                            Equal<
                                Required<
                                    InventoryItem.inventoryID>>>>(graph)
                .SelectSingle(line.InventoryID);
            return new CTPInvoiceLineItem
            {
                CommodityCode = setup.ItemCommodityCode,
                CustomItemCode = item?.InventoryCD ?? line.LineType,
                Description = line.TranDesc ?? "Null",
                Discount = line.CuryDiscAmt ?? 0,
                DiscountPercent = line.DiscPct ?? 0,
                ErpItemCode = item?.InventoryCD ?? line.LineType,
                ExtendedPrice = line.CuryExtPrice ?? 0,
                Quantity = line.Qty ?? 0,
                Sku = item?.InventoryCD ?? line.LineType,
                Tax = line.CuryTaxAmt ?? 0,
                UnitOfMeasure = line.UOM,
                UnitPrice = line.CuryUnitPrice ?? 0
            };
        }
    }
}
