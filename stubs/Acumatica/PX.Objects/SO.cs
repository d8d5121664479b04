// Part of the stand-in for Acumatica ERP: SO order types, statuses and DACs.
using System;
using PX.Data;
using PX.Data.BQL;

namespace PX.Objects.SO
{
    public static class SOOrderStatus
    {
        public const string Open = "N";
        public const string Hold = "H";
        public const string PendingApproval = "P";
        public const string CreditHold = "R";
        public const string BackOrder = "B";
        public const string Shipping = "S";
        public const string Invoiced = "I";
        public const string Completed = "C";
        public const string Cancelled = "L";
    }

    [Serializable]
    [PXCacheName("Order Type")]
    public class SOOrderType : IBqlTable
    {
        [PXDBString(2, IsKey = true, IsFixed = true)]
        public virtual string OrderType { get; set; }
        public abstract class orderType : BqlString.Field<orderType> { }

        [PXDBString(10, IsUnicode = true)]
        [PXDefault("SOORDER")]
        public virtual string OrderNumberingID { get; set; }
        public abstract class orderNumberingID : BqlString.Field<orderNumberingID> { }

        [PXDBString(10, IsUnicode = true)]
        [PXDefault("ARINVOICE")]
        public virtual string InvoiceNumberingID { get; set; }
        public abstract class invoiceNumberingID : BqlString.Field<invoiceNumberingID> { }
    }

    [Serializable]
    [PXCacheName("Sales Order")]
    public class SOOrder : IBqlTable
    {
        [PXDBString(2, IsKey = true, IsFixed = true)]
        [PXDefault("SO")]
        [PXUIField(DisplayName = "Order Type")]
        public virtual string OrderType { get; set; }
        public abstract class orderType : BqlString.Field<orderType> { }

        /// <summary>
        /// Unlike Acumatica's SOOrder, this field has no AutoNumber attribute. In this stub only
        /// SOOrderEntry's insert and persist handlers assign the new symbol and the next number, so
        /// an order inserted by another graph keeps whatever number it was given.
        /// </summary>
        [PXDBString(15, IsKey = true, IsUnicode = true)]
        [PXUIField(DisplayName = "Order Nbr.")]
        public virtual string OrderNbr { get; set; }
        public abstract class orderNbr : BqlString.Field<orderNbr> { }

        [PXString(15, IsUnicode = true)]
        public virtual string RefNbr { get => OrderNbr; set { } }
        public abstract class refNbr : BqlString.Field<refNbr> { }

        [PXDBInt]
        [PXUIField(DisplayName = "Customer")]
        public virtual int? CustomerID { get; set; }
        public abstract class customerID : BqlInt.Field<customerID> { }

        [PXDBDate]
        [PXUIField(DisplayName = "Date")]
        public virtual DateTime? OrderDate { get; set; }
        public abstract class orderDate : BqlDateTime.Field<orderDate> { }

        [PXDBString(1, IsFixed = true)]
        [PXDefault(SOOrderStatus.Open)]
        [PXUIField(DisplayName = "Status")]
        public virtual string Status { get; set; }
        public abstract class status : BqlString.Field<status> { }

        [PXDBBool]
        [PXDefault(false)]
        [PXUIField(DisplayName = "Hold")]
        public virtual bool? Hold { get; set; }
        public abstract class hold : BqlBool.Field<hold> { }

        [PXDBBool]
        [PXDefault(false)]
        public virtual bool? Cancelled { get; set; }
        public abstract class cancelled : BqlBool.Field<cancelled> { }

        [PXDBString(40, IsUnicode = true)]
        [PXUIField(DisplayName = "Customer Order Nbr.")]
        public virtual string CustomerOrderNbr { get; set; }
        public abstract class customerOrderNbr : BqlString.Field<customerOrderNbr> { }

        [PXDBString(150, IsUnicode = true)]
        [PXUIField(DisplayName = "Description")]
        public virtual string DocDesc { get; set; }
        public abstract class docDesc : BqlString.Field<docDesc> { }

        [PXDBString(5, IsUnicode = true)]
        [PXDefault("USD")]
        [PXUIField(DisplayName = "Currency")]
        public virtual string CuryID { get; set; }
        public abstract class curyID : BqlString.Field<curyID> { }

        [PXDBString(10, IsUnicode = true)]
        public virtual string PaymentMethodID { get; set; }
        public abstract class paymentMethodID : BqlString.Field<paymentMethodID> { }

        /// <summary>
        /// In this stub every order amount is a plain stored decimal. In Acumatica, currency and
        /// base amounts are paired through the order's currency info, and totals are kept by
        /// formulas. Here nothing ties CuryOrderTotal to OrderTotal beyond what SOOrderEntry sets.
        /// </summary>
        [PXDBDecimal(2)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? CuryLineTotal { get; set; }
        public abstract class curyLineTotal : BqlDecimal.Field<curyLineTotal> { }

        [PXDBDecimal(2)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? CuryTaxTotal { get; set; }
        public abstract class curyTaxTotal : BqlDecimal.Field<curyTaxTotal> { }

        [PXDBDecimal(2)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? CuryFreightTot { get; set; }
        public abstract class curyFreightTot : BqlDecimal.Field<curyFreightTot> { }

        [PXDBDecimal(2)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        [PXUIField(DisplayName = "Order Total")]
        public virtual decimal? CuryOrderTotal { get; set; }
        public abstract class curyOrderTotal : BqlDecimal.Field<curyOrderTotal> { }

        [PXDBDecimal(2)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? OrderTotal { get; set; }
        public abstract class orderTotal : BqlDecimal.Field<orderTotal> { }

        [PXDBDecimal(2)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? CuryDocBal { get; set; }
        public abstract class curyDocBal : BqlDecimal.Field<curyDocBal> { }

        [PXDBDecimal(2)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? DocBal { get; set; }
        public abstract class docBal : BqlDecimal.Field<docBal> { }

        [PXDBDecimal(2)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        [PXUIField(DisplayName = "Unpaid Balance")]
        public virtual decimal? CuryUnpaidBalance { get; set; }
        public abstract class curyUnpaidBalance : BqlDecimal.Field<curyUnpaidBalance> { }

        [PXDBDecimal(2)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? UnpaidBalance { get; set; }
        public abstract class unpaidBalance : BqlDecimal.Field<unpaidBalance> { }

        [PXDBDecimal(2)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? UnbilledOrderTotal { get; set; }
        public abstract class unbilledOrderTotal : BqlDecimal.Field<unbilledOrderTotal> { }

        [PXDBInt]
        public virtual int? BillAddressID { get; set; }
        public abstract class billAddressID : BqlInt.Field<billAddressID> { }

        [PXDBInt]
        public virtual int? BillContactID { get; set; }
        public abstract class billContactID : BqlInt.Field<billContactID> { }

        [PXDBInt]
        public virtual int? ShipAddressID { get; set; }
        public abstract class shipAddressID : BqlInt.Field<shipAddressID> { }

        [PXDBInt]
        public virtual int? ShipContactID { get; set; }
        public abstract class shipContactID : BqlInt.Field<shipContactID> { }

        [PXDBInt]
        [PXDefault(0)]
        public virtual int? LineCntr { get; set; }
        public abstract class lineCntr : BqlInt.Field<lineCntr> { }

        [PXDBLastModifiedDateTime]
        public virtual DateTime? LastModifiedDateTime { get; set; }
        public abstract class lastModifiedDateTime : BqlDateTime.Field<lastModifiedDateTime> { }
    }

    [Serializable]
    [PXCacheName("Sales Order Line")]
    public class SOLine : IBqlTable
    {
        [PXDBString(2, IsKey = true, IsFixed = true)]
        public virtual string OrderType { get; set; }
        public abstract class orderType : BqlString.Field<orderType> { }

        [PXDBString(15, IsKey = true, IsUnicode = true)]
        public virtual string OrderNbr { get; set; }
        public abstract class orderNbr : BqlString.Field<orderNbr> { }

        [PXDBInt(IsKey = true)]
        public virtual int? LineNbr { get; set; }
        public abstract class lineNbr : BqlInt.Field<lineNbr> { }

        [PXDBInt]
        public virtual int? InventoryID { get; set; }
        public abstract class inventoryID : BqlInt.Field<inventoryID> { }

        [PXDBString(256, IsUnicode = true)]
        public virtual string TranDesc { get; set; }
        public abstract class tranDesc : BqlString.Field<tranDesc> { }

        [PXDBDecimal(6)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        [PXUIField(DisplayName = "Quantity")]
        public virtual decimal? Qty { get; set; }
        public abstract class qty : BqlDecimal.Field<qty> { }

        [PXDBDecimal(6)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        [PXUIField(DisplayName = "Unit Price")]
        public virtual decimal? CuryUnitPrice { get; set; }
        public abstract class curyUnitPrice : BqlDecimal.Field<curyUnitPrice> { }

        /// <summary>
        /// Line amounts have no formula in this stub, whereas Acumatica computes them as fields
        /// change. Here they hold only what SOOrderEntry writes, and lines changed through other
        /// graphs keep their default of zero.
        /// </summary>
        [PXDBDecimal(2)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? CuryExtPrice { get; set; }
        public abstract class curyExtPrice : BqlDecimal.Field<curyExtPrice> { }

        [PXDBDecimal(2)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? CuryDiscAmt { get; set; }
        public abstract class curyDiscAmt : BqlDecimal.Field<curyDiscAmt> { }

        [PXDBDecimal(2)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        [PXUIField(DisplayName = "Amount")]
        public virtual decimal? CuryLineAmt { get; set; }
        public abstract class curyLineAmt : BqlDecimal.Field<curyLineAmt> { }
    }

    [Serializable]
    [PXCacheName("Sales Order Payment")]
    public class SOAdjust : IBqlTable
    {
        [PXDBString(2, IsKey = true, IsFixed = true)]
        [PXDefault("SO")]
        public virtual string AdjdOrderType { get; set; }
        public abstract class adjdOrderType : BqlString.Field<adjdOrderType> { }

        [PXDBString(15, IsKey = true, IsUnicode = true)]
        public virtual string AdjdOrderNbr { get; set; }
        public abstract class adjdOrderNbr : BqlString.Field<adjdOrderNbr> { }

        [PXDBString(3, IsKey = true, IsFixed = true)]
        public virtual string AdjgDocType { get; set; }
        public abstract class adjgDocType : BqlString.Field<adjgDocType> { }

        [PXDBString(15, IsKey = true, IsUnicode = true)]
        public virtual string AdjgRefNbr { get; set; }
        public abstract class adjgRefNbr : BqlString.Field<adjgRefNbr> { }

        [PXDBString(10, IsUnicode = true)]
        public virtual string PaymentMethodID { get; set; }
        public abstract class paymentMethodID : BqlString.Field<paymentMethodID> { }

        /// <summary>
        /// Unlike Acumatica's currency fields, these applied amounts have no default and no
        /// currency pairing. SOOrderEntry copies whichever of the two is set into both.
        /// </summary>
        [PXDBDecimal(2)]
        public virtual decimal? CuryAdjdAmt { get; set; }
        public abstract class curyAdjdAmt : BqlDecimal.Field<curyAdjdAmt> { }

        [PXDBDecimal(2)]
        public virtual decimal? AdjAmt { get; set; }
        public abstract class adjAmt : BqlDecimal.Field<adjAmt> { }

        [PXDBDate]
        public virtual DateTime? AdjdDocDate { get; set; }
        public abstract class adjdDocDate : BqlDateTime.Field<adjdDocDate> { }

        [PXDBBool]
        [PXDefault(false)]
        public virtual bool? Voided { get; set; }
        public abstract class voided : BqlBool.Field<voided> { }
    }

    [Serializable]
    [PXCacheName("Sales Order Address")]
    public class SOAddress : IBqlTable
    {
        [PXDBIdentity(IsKey = true)]
        public virtual int? AddressID { get; set; }
        public abstract class addressID : BqlInt.Field<addressID> { }

        [PXDBString(50, IsUnicode = true)]
        public virtual string AddressLine1 { get; set; }
        public abstract class addressLine1 : BqlString.Field<addressLine1> { }

        [PXDBString(50, IsUnicode = true)]
        public virtual string AddressLine2 { get; set; }
        public abstract class addressLine2 : BqlString.Field<addressLine2> { }

        [PXDBString(50, IsUnicode = true)]
        public virtual string City { get; set; }
        public abstract class city : BqlString.Field<city> { }

        [PXDBString(50, IsUnicode = true)]
        public virtual string State { get; set; }
        public abstract class state : BqlString.Field<state> { }

        [PXDBString(2, IsFixed = true)]
        public virtual string CountryID { get; set; }
        public abstract class countryID : BqlString.Field<countryID> { }

        [PXDBString(20, IsUnicode = true)]
        public virtual string PostalCode { get; set; }
        public abstract class postalCode : BqlString.Field<postalCode> { }
    }

    [Serializable]
    [PXCacheName("Sales Order Contact")]
    public class SOContact : IBqlTable
    {
        /// <summary>
        /// A sales order contact in this stub has only an identity and a salutation, while
        /// Acumatica's SOContact also holds names, email and phone numbers.
        /// </summary>
        [PXDBIdentity(IsKey = true)]
        public virtual int? ContactID { get; set; }
        public abstract class contactID : BqlInt.Field<contactID> { }

        [PXDBString(255, IsUnicode = true)]
        public virtual string Salutation { get; set; }
        public abstract class salutation : BqlString.Field<salutation> { }
    }
}
