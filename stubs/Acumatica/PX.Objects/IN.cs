// Part of the stand-in for Acumatica ERP: IN inventory items.
using System;
using PX.Data;
using PX.Data.BQL;

namespace PX.Objects.IN
{
    public static class INItemTypes
    {
        public const string FinishedGood = "F";
        public const string Component = "M";
        public const string SubAssembly = "A";
        public const string NonStockItem = "N";
        public const string LaborItem = "L";
        public const string ServiceItem = "S";
        public const string ChargeItem = "C";
        public const string ExpenseItem = "E";

        public class nonStockItem : BqlString.Constant<nonStockItem> { public nonStockItem() : base(NonStockItem) { } }
    }

    [Serializable]
    [PXCacheName("Inventory Item")]
    public class InventoryItem : IBqlTable
    {
        [PXDBIdentity(IsKey = true)]
        public virtual int? InventoryID { get; set; }
        public abstract class inventoryID : BqlInt.Field<inventoryID> { }

        [PXDBString(30, IsUnicode = true)]
        [PXUIField(DisplayName = "Inventory ID")]
        public virtual string InventoryCD { get; set; }
        public abstract class inventoryCD : BqlString.Field<inventoryCD> { }

        [PXDBString(255, IsUnicode = true)]
        [PXUIField(DisplayName = "Description")]
        public virtual string Descr { get; set; }
        public abstract class descr : BqlString.Field<descr> { }

        [PXDBBool]
        [PXDefault(true)]
        public virtual bool? StkItem { get; set; }
        public abstract class stkItem : BqlBool.Field<stkItem> { }

        [PXDBString(1, IsFixed = true)]
        [PXDefault(INItemTypes.FinishedGood)]
        public virtual string ItemType { get; set; }
        public abstract class itemType : BqlString.Field<itemType> { }

        [PXDBString(6, IsUnicode = true)]
        public virtual string SalesUnit { get; set; }
        public abstract class salesUnit : BqlString.Field<salesUnit> { }
    }
}
