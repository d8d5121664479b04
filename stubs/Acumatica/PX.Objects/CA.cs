// Part of the stand-in for Acumatica ERP: CA payment methods and cash accounts.
using System;
using PX.Data;
using PX.Data.BQL;
using PX.Data.ReferentialIntegrity.Attributes;

namespace PX.Objects.CA
{
    /// <summary>
    /// Fewer columns than Acumatica's PaymentMethod, which also has IsActive, UseForAR and
    /// UseForAP.
    /// </summary>
    [Serializable]
    [PXCacheName("Payment Method")]
    public class PaymentMethod : IBqlTable
    {
        public class PK : PrimaryKeyOf<PaymentMethod>.By<paymentMethodID> { }

        [PXDBString(10, IsKey = true, IsUnicode = true)]
        [PXUIField(DisplayName = "Payment Method ID")]
        public virtual string PaymentMethodID { get; set; }
        public abstract class paymentMethodID : BqlString.Field<paymentMethodID> { }

        [PXDBInt]
        public virtual int? PMInstanceID { get; set; }
        public abstract class pMInstanceID : BqlInt.Field<pMInstanceID> { }

        [PXDBString(60, IsUnicode = true)]
        [PXUIField(DisplayName = "Description")]
        public virtual string Descr { get; set; }
        public abstract class descr : BqlString.Field<descr> { }

        [PXDBString(3, IsFixed = true)]
        [PXDefault(PaymentMethodType.CashOrCheck)]
        public virtual string PaymentType { get; set; }
        public abstract class paymentType : BqlString.Field<paymentType> { }
    }

    public static class PaymentMethodType
    {
        public const string CashOrCheck = "CHC";
        public const string CreditCard = "CCD";
        public const string DirectDeposit = "DDT";
    }

    [Serializable]
    [PXCacheName("Payment Method for Cash Account")]
    public class PaymentMethodAccount : IBqlTable
    {
        [PXDBString(10, IsKey = true, IsUnicode = true)]
        public virtual string PaymentMethodID { get; set; }
        public abstract class paymentMethodID : BqlString.Field<paymentMethodID> { }

        [PXDBInt(IsKey = true)]
        public virtual int? CashAccountID { get; set; }
        public abstract class cashAccountID : BqlInt.Field<cashAccountID> { }

        [PXDBBool]
        [PXDefault(true)]
        public virtual bool? UseForAR { get; set; }
        public abstract class useForAR : BqlBool.Field<useForAR> { }

        [PXDBBool]
        [PXDefault(false)]
        public virtual bool? ARIsDefault { get; set; }
        public abstract class aRIsDefault : BqlBool.Field<aRIsDefault> { }
    }

    [Serializable]
    [PXCacheName("Cash Account")]
    public class CashAccount : IBqlTable
    {
        [PXDBIdentity(IsKey = true)]
        public virtual int? CashAccountID { get; set; }
        public abstract class cashAccountID : BqlInt.Field<cashAccountID> { }

        [PXDBString(5, IsUnicode = true)]
        public virtual string CuryID { get; set; }
        public abstract class curyID : BqlString.Field<curyID> { }
    }
}
