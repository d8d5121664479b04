/*
 * Describes an in-memory ClickToPay payment row for screens. Every field uses an unbound attribute
 * (PXBool, PXString, PXDecimal, PXInt, PXDate), so these declarations neither read from nor write
 * to a database table. Id is the only key field. PXPrimaryGraph names CTPPaymentProcess as the
 * graph tied to this record. A separate class with the same name lives in JalleLia.Document, and
 * code in that namespace resolves to that one instead.
 */
using PX.Data;
using System;
using PX.Objects.CT;

namespace JalleLia.DAC
{
	[Serializable]
	[PXCacheName("ClickToPay Payment")]
	[PXPrimaryGraph(typeof(CTPPaymentProcess))]
	public class CTPPayment : IBqlTable
	{
		#region Selected
		[PXBool]
		[PXUIField(DisplayName = "Selected")]
		public virtual bool? Selected { get; set; }
		public abstract class selected : PX.Data.BQL.BqlBool.Field<selected> { }
		#endregion

		#region MarkDownloaded
		/// <summary>
		/// Separate flag from Selected; both start as null because no PXDefault is declared.
		/// </summary>
		[PXBool]
		[PXUIField(DisplayName = "Mark Downloaded")]
		public virtual bool? MarkDownloaded { get; set; }
		public abstract class markDownloaded : PX.Data.BQL.BqlBool.Field<markDownloaded> { }
		#endregion

		#region Id
		/// <summary>
		/// The only key, capped at 50 characters, so two rows with the same Id are the same record
		/// as far as the cache is concerned.
		/// </summary>
		[PXString(50, IsKey = true)]
		[PXUIField(DisplayName = "ClickToPay Id")]
		public virtual string Id { get; set; }
		public abstract class id : PX.Data.BQL.BqlString.Field<id> { }
		#endregion

		#region Customer
		[PXString(100)]
		[PXUIField(DisplayName = "Customer")]
		public virtual string Customer { get; set; }
		public abstract class customer : PX.Data.BQL.BqlString.Field<customer> { }

		#endregion

		#region Description
		[PXString(200)]
		[PXUIField(DisplayName = "Payment Description")]
		public virtual string Description { get; set; }
		public abstract class description : PX.Data.BQL.BqlString.Field<description> { }
		#endregion

		#region Amount
		/// <summary>
		/// Declared with a precision of two decimal places.
		/// </summary>
		[PXDecimal(2)]
		[PXUIField(DisplayName = "Payment Amount")]
		public virtual decimal? Amount { get; set; }
		public abstract class amount : PX.Data.BQL.BqlDecimal.Field<amount> { }
		#endregion

        #region CustomerId
        /// <summary>
        /// Numeric customer identifier kept next to the free-text Customer string; nothing here
        /// ties the two values together.
        /// </summary>
        [PXInt]
        [PXUIField(DisplayName = "Customer ID")]
        public virtual int? CustomerID { get; set; }
        public abstract class customerId : PX.Data.BQL.BqlInt.Field<customerId> { }
        #endregion

        #region TransactionID
        /// <summary>
        /// Unlike the other string fields, no length is given; the BQL class name follows the
        /// property name, not the region title.
        /// </summary>
        [PXString]
        [PXUIField(DisplayName = "Transaction ID")]
        public virtual string GarmenixTransactionID { get; set; }
        public abstract class garmenixTransactionID : PX.Data.BQL.BqlString.Field<garmenixTransactionID> { }
        #endregion

        #region Currency
        [PXString(10)]
        [PXUIField(DisplayName = "Currency")]
        public virtual string Currency { get; set; }
        public abstract class currency : PX.Data.BQL.BqlString.Field<currency> { }
        #endregion

        #region PaymentDate
        [PXDate]
        [PXUIField(DisplayName = "Payment Date")]
        public virtual DateTime? PaymentDate { get; set; }
        public abstract class paymentDate : PX.Data.BQL.BqlDateTime.Field<paymentDate> { }        
        #endregion

        #region Invoices
        /// <summary>
        /// Holds invoice references as a single string of at most 100 characters.
        /// </summary>
        [PXString(100)]
        [PXUIField(DisplayName = "Invoices")]
        public virtual string Invoices { get; set; }
        public abstract class invoices : PX.Data.BQL.BqlString.Field<invoices> { }
        #endregion

        #region TransType
        [PXString(10)]
        [PXUIField(DisplayName = "Transaction Type")]
        public virtual string TransType { get; set; }
        public abstract class transType : PX.Data.BQL.BqlString.Field<transType> { }
        #endregion
    }
}
