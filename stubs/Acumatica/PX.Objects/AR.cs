// Part of the stand-in for Acumatica ERP: AR document types, statuses and DACs.
using System;
using System.Collections.Generic;
using PX.Data;
using PX.Data.BQL;

namespace PX.Objects.AR
{
    public static class ARDocType
    {
        public const string Invoice = "INV";
        public const string DebitMemo = "DRM";
        public const string CreditMemo = "CRM";
        public const string FinCharge = "FCH";
        public const string SmallCreditWO = "SMC";
        public const string SmallBalanceWO = "SMB";
        public const string Payment = "PMT";
        public const string Prepayment = "PPM";
        public const string Refund = "REF";
        public const string VoidRefund = "VRF";
        public const string VoidPayment = "RPM";
        public const string CashSale = "CSL";
        public const string CashReturn = "RCS";

        internal static bool IsPayment(string docType) => docType is Payment or Prepayment or Refund or VoidRefund or VoidPayment or SmallBalanceWO;
        internal static string NumberingID(string docType) => IsPayment(docType) ? "ARPAYMENT" : "ARINVOICE";
    }

    public static class ARDocStatus
    {
        public const string Hold = "H";
        public const string Balanced = "B";
        public const string Voided = "V";
        public const string Scheduled = "S";
        public const string Open = "N";
        public const string Closed = "C";
        public const string PendingPrint = "P";
        public const string PendingEmail = "E";
        public const string CCHold = "W";
        public const string Reserved = "R";
    }

    [Serializable]
    [PXCacheName("AR Document")]
    public class ARRegister : IBqlTable
    {
        [PXBool]
        public virtual bool? Selected { get; set; }
        public abstract class selected : BqlBool.Field<selected> { }

        [PXDBString(3, IsKey = true, IsFixed = true)]
        [PXUIField(DisplayName = "Type")]
        public virtual string DocType { get; set; }
        public abstract class docType : BqlString.Field<docType> { }

        [PXDBString(15, IsKey = true, IsUnicode = true)]
        [PXUIField(DisplayName = "Reference Nbr.")]
        public virtual string RefNbr { get; set; }
        public abstract class refNbr : BqlString.Field<refNbr> { }

        [PXDBString(2, IsFixed = true)]
        [PXDefault(GL.BatchModule.AR)]
        public virtual string OrigModule { get; set; }
        public abstract class origModule : BqlString.Field<origModule> { }

        [PXDBInt]
        [PXUIField(DisplayName = "Customer")]
        public virtual int? CustomerID { get; set; }
        public abstract class customerID : BqlInt.Field<customerID> { }

        [PXDBDate]
        [PXUIField(DisplayName = "Date")]
        public virtual DateTime? DocDate { get; set; }
        public abstract class docDate : BqlDateTime.Field<docDate> { }

        [PXDBString(1, IsFixed = true)]
        [PXDefault(ARDocStatus.Balanced)]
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
        [PXUIField(DisplayName = "Released")]
        public virtual bool? Released { get; set; }
        public abstract class released : BqlBool.Field<released> { }

        [PXDBBool]
        [PXDefault(true)]
        public virtual bool? OpenDoc { get; set; }
        public abstract class openDoc : BqlBool.Field<openDoc> { }

        [PXDBBool]
        [PXDefault(false)]
        public virtual bool? Voided { get; set; }
        public abstract class voided : BqlBool.Field<voided> { }

        /// <summary>
        /// The currency defaults to the fixed value USD in this stub, whereas Acumatica takes a new
        /// document's currency from the customer or the company's base currency.
        /// </summary>
        [PXDBString(5, IsUnicode = true)]
        [PXDefault("USD")]
        [PXUIField(DisplayName = "Currency")]
        public virtual string CuryID { get; set; }
        public abstract class curyID : BqlString.Field<curyID> { }

        [PXDBDecimal(2)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        [PXUIField(DisplayName = "Amount")]
        public virtual decimal? CuryOrigDocAmt { get; set; }
        public abstract class curyOrigDocAmt : BqlDecimal.Field<curyOrigDocAmt> { }

        [PXDBDecimal(2)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? OrigDocAmt { get; set; }
        public abstract class origDocAmt : BqlDecimal.Field<origDocAmt> { }

        [PXDBDecimal(2)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        [PXUIField(DisplayName = "Balance")]
        public virtual decimal? CuryDocBal { get; set; }
        public abstract class curyDocBal : BqlDecimal.Field<curyDocBal> { }

        [PXDBDecimal(2)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? DocBal { get; set; }
        public abstract class docBal : BqlDecimal.Field<docBal> { }

        [PXDBString(150, IsUnicode = true)]
        [PXUIField(DisplayName = "Description")]
        public virtual string DocDesc { get; set; }
        public abstract class docDesc : BqlString.Field<docDesc> { }

        [PXDBString(15, IsUnicode = true)]
        public virtual string OrigRefNbr { get; set; }
        public abstract class origRefNbr : BqlString.Field<origRefNbr> { }

        [PXDBInt]
        [PXDefault(0)]
        public virtual int? LineCntr { get; set; }
        public abstract class lineCntr : BqlInt.Field<lineCntr> { }

        [PXDBBool]
        [PXDefault(false)]
        public virtual bool? PaymentsByLinesAllowed { get; set; }
        public abstract class paymentsByLinesAllowed : BqlBool.Field<paymentsByLinesAllowed> { }

        [PXDBLastModifiedDateTime]
        public virtual DateTime? LastModifiedDateTime { get; set; }
        public abstract class lastModifiedDateTime : BqlDateTime.Field<lastModifiedDateTime> { }
    }

    [Serializable]
    [PXCacheName("AR Invoice")]
    public class ARInvoice : ARRegister
    {
        [PXDBDate]
        [PXUIField(DisplayName = "Due Date")]
        public virtual DateTime? DueDate { get; set; }
        public abstract class dueDate : BqlDateTime.Field<dueDate> { }

        [PXDBDate]
        public virtual DateTime? DiscDate { get; set; }
        public abstract class discDate : BqlDateTime.Field<discDate> { }

        [PXDBString(40, IsUnicode = true)]
        [PXUIField(DisplayName = "Customer Order Nbr.")]
        public virtual string InvoiceNbr { get; set; }
        public abstract class invoiceNbr : BqlString.Field<invoiceNbr> { }

        [PXDBDecimal(2)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? CuryLineTotal { get; set; }
        public abstract class curyLineTotal : BqlDecimal.Field<curyLineTotal> { }

        [PXDBDecimal(2)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? CuryTaxTotal { get; set; }
        public abstract class curyTaxTotal : BqlDecimal.Field<curyTaxTotal> { }

        [PXDBString(10, IsUnicode = true)]
        public virtual string PaymentMethodID { get; set; }
        public abstract class paymentMethodID : BqlString.Field<paymentMethodID> { }

        [PXDBString(10, IsUnicode = true)]
        [PXUIField(DisplayName = "Tax Zone")]
        public virtual string TaxZoneID { get; set; }
        public abstract class taxZoneID : BqlString.Field<taxZoneID> { }

        [PXDBInt]
        public virtual int? ProjectID { get; set; }
        public abstract class projectID : BqlInt.Field<projectID> { }

        [PXDBDate]
        public virtual DateTime? LastPaymentDate { get; set; }
        public abstract class lastPaymentDate : BqlDateTime.Field<lastPaymentDate> { }
    }

    [Serializable]
    [PXCacheName("AR Payment")]
    public class ARPayment : ARRegister
    {
        [PXDBString(10, IsUnicode = true)]
        [PXUIField(DisplayName = "Payment Method")]
        public virtual string PaymentMethodID { get; set; }
        public abstract class paymentMethodID : BqlString.Field<paymentMethodID> { }

        [PXDBInt]
        [PXUIField(DisplayName = "Cash Account")]
        public virtual int? CashAccountID { get; set; }
        public abstract class cashAccountID : BqlInt.Field<cashAccountID> { }

        [PXDBString(40, IsUnicode = true)]
        [PXUIField(DisplayName = "Payment Ref.")]
        public virtual string ExtRefNbr { get; set; }
        public abstract class extRefNbr : BqlString.Field<extRefNbr> { }

        [PXDBInt]
        public virtual int? ProjectID { get; set; }
        public abstract class projectID : BqlInt.Field<projectID> { }
    }

    /// <summary>
    /// This stub adds nothing to ARRegister and has no select of its own, unlike Acumatica's class
    /// of this name, which is a projection over AR documents for the release screen.
    /// </summary>
    [Serializable]
    [PXCacheName("Balanced AR Document")]
    public class BalancedARDocument : ARRegister
    {
    }

    [Serializable]
    [PXCacheName("AR Transaction")]
    public class ARTran : IBqlTable
    {
        [PXDBString(3, IsKey = true, IsFixed = true)]
        public virtual string TranType { get; set; }
        public abstract class tranType : BqlString.Field<tranType> { }

        [PXDBString(15, IsKey = true, IsUnicode = true)]
        public virtual string RefNbr { get; set; }
        public abstract class refNbr : BqlString.Field<refNbr> { }

        [PXDBInt(IsKey = true)]
        public virtual int? LineNbr { get; set; }
        public abstract class lineNbr : BqlInt.Field<lineNbr> { }

        [PXDBString(2, IsFixed = true)]
        public virtual string LineType { get; set; }
        public abstract class lineType : BqlString.Field<lineType> { }

        [PXDBInt]
        [PXUIField(DisplayName = "Inventory ID")]
        public virtual int? InventoryID { get; set; }
        public abstract class inventoryID : BqlInt.Field<inventoryID> { }

        [PXDBString(256, IsUnicode = true)]
        public virtual string TranDesc { get; set; }
        public abstract class tranDesc : BqlString.Field<tranDesc> { }

        [PXDBString(6, IsUnicode = true)]
        public virtual string UOM { get; set; }
        public abstract class uOM : BqlString.Field<uOM> { }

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

        [PXDBDecimal(2)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? CuryExtPrice { get; set; }
        public abstract class curyExtPrice : BqlDecimal.Field<curyExtPrice> { }

        [PXDBDecimal(6)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? DiscPct { get; set; }
        public abstract class discPct : BqlDecimal.Field<discPct> { }

        [PXDBDecimal(2)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? CuryDiscAmt { get; set; }
        public abstract class curyDiscAmt : BqlDecimal.Field<curyDiscAmt> { }

        [PXDBDecimal(2)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? CuryTaxAmt { get; set; }
        public abstract class curyTaxAmt : BqlDecimal.Field<curyTaxAmt> { }

        [PXDBDecimal(2)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        [PXUIField(DisplayName = "Amount")]
        public virtual decimal? CuryTranAmt { get; set; }
        public abstract class curyTranAmt : BqlDecimal.Field<curyTranAmt> { }

        [PXDBBool]
        [PXDefault(false)]
        public virtual bool? ManualPrice { get; set; }
        public abstract class manualPrice : BqlBool.Field<manualPrice> { }

        [PXDBString(15, IsUnicode = true)]
        public virtual string SOOrderNbr { get; set; }
        public abstract class sOOrderNbr : BqlString.Field<sOOrderNbr> { }
    }

    [Serializable]
    [PXCacheName("AR Application")]
    public class ARAdjust : IBqlTable
    {
        [PXDBString(3, IsKey = true, IsFixed = true)]
        public virtual string AdjgDocType { get; set; }
        public abstract class adjgDocType : BqlString.Field<adjgDocType> { }

        [PXDBString(15, IsKey = true, IsUnicode = true)]
        public virtual string AdjgRefNbr { get; set; }
        public abstract class adjgRefNbr : BqlString.Field<adjgRefNbr> { }

        [PXDBString(3, IsKey = true, IsFixed = true)]
        [PXDefault(ARDocType.Invoice)]
        public virtual string AdjdDocType { get; set; }
        public abstract class adjdDocType : BqlString.Field<adjdDocType> { }

        [PXDBString(15, IsKey = true, IsUnicode = true)]
        [PXUIField(DisplayName = "Reference Nbr.")]
        public virtual string AdjdRefNbr { get; set; }
        public abstract class adjdRefNbr : BqlString.Field<adjdRefNbr> { }

        [PXDBInt(IsKey = true)]
        [PXDefault(0)]
        public virtual int? AdjdLineNbr { get; set; }
        public abstract class adjdLineNbr : BqlInt.Field<adjdLineNbr> { }

        [PXDBInt(IsKey = true)]
        [PXDefault(0)]
        public virtual int? AdjNbr { get; set; }
        public abstract class adjNbr : BqlInt.Field<adjNbr> { }

        [PXDBInt]
        public virtual int? CustomerID { get; set; }
        public abstract class customerID : BqlInt.Field<customerID> { }

        [PXDBDecimal(2)]
        [PXUIField(DisplayName = "Amount Paid")]
        public virtual decimal? CuryAdjgAmt { get; set; }
        public abstract class curyAdjgAmt : BqlDecimal.Field<curyAdjgAmt> { }

        [PXDBDecimal(2)]
        public virtual decimal? CuryAdjdAmt { get; set; }
        public abstract class curyAdjdAmt : BqlDecimal.Field<curyAdjdAmt> { }

        [PXDBDecimal(2)]
        public virtual decimal? AdjAmt { get; set; }
        public abstract class adjAmt : BqlDecimal.Field<adjAmt> { }

        [PXDBBool]
        [PXDefault(false)]
        public virtual bool? Released { get; set; }
        public abstract class released : BqlBool.Field<released> { }

        [PXDBBool]
        [PXDefault(false)]
        public virtual bool? Voided { get; set; }
        public abstract class voided : BqlBool.Field<voided> { }

        [PXDBDate]
        public virtual DateTime? StatementDate { get; set; }
        public abstract class statementDate : BqlDateTime.Field<statementDate> { }
    }

    [Serializable]
    [PXCacheName("AR Application (Invoice Side)")]
    public class ARAdjust2 : ARAdjust
    {
    }

    [Serializable]
    [PXCacheName("Customer")]
    public class Customer : IBqlTable
    {
        [PXDBIdentity(IsKey = true)]
        [PXUIField(DisplayName = "Customer ID")]
        public virtual int? BAccountID { get; set; }
        public abstract class bAccountID : BqlInt.Field<bAccountID> { }

        [PXDBString(30, IsUnicode = true)]
        [PXUIField(DisplayName = "Customer ID")]
        public virtual string AcctCD { get; set; }
        public abstract class acctCD : BqlString.Field<acctCD> { }

        [PXDBString(255, IsUnicode = true)]
        [PXUIField(DisplayName = "Customer Name")]
        public virtual string AcctName { get; set; }
        public abstract class acctName : BqlString.Field<acctName> { }

        [PXDBInt]
        public virtual int? DefContactID { get; set; }
        public abstract class defContactID : BqlInt.Field<defContactID> { }

        [PXDBInt]
        public virtual int? DefAddressID { get; set; }
        public abstract class defAddressID : BqlInt.Field<defAddressID> { }

        [PXDBInt]
        public virtual int? DefBillAddressID { get; set; }
        public abstract class defBillAddressID : BqlInt.Field<defBillAddressID> { }

        /// <summary>
        /// The customer's currency is fixed to USD by default in this stub, unlike Acumatica, where
        /// it defaults from the company's base currency.
        /// </summary>
        [PXDBString(5, IsUnicode = true)]
        [PXDefault("USD")]
        public virtual string CuryID { get; set; }
        public abstract class curyID : BqlString.Field<curyID> { }
    }

    [Serializable]
    [PXCacheName("Customer Payment Method")]
    public class CustomerPaymentMethod : IBqlTable
    {
        [PXDBIdentity(IsKey = true)]
        public virtual int? PMInstanceID { get; set; }
        public abstract class pMInstanceID : BqlInt.Field<pMInstanceID> { }

        [PXDBInt]
        public virtual int? BAccountID { get; set; }
        public abstract class bAccountID : BqlInt.Field<bAccountID> { }

        [PXDBString(10, IsUnicode = true)]
        public virtual string PaymentMethodID { get; set; }
        public abstract class paymentMethodID : BqlString.Field<paymentMethodID> { }

        [PXDBBool]
        [PXDefault(true)]
        public virtual bool? IsActive { get; set; }
        public abstract class isActive : BqlBool.Field<isActive> { }
    }
}
