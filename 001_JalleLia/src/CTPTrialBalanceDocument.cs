/*
 * Defines the stored row for one document in the local copy of the ClickToPay trial balance. Each
 * row describes either an invoice or a sales order, keyed by a generated string GUID.
 * CTPTrialBalanceDocumentMaint fills these rows from ClickToPay pages or from newly opted
 * documents. It compares their balances with AR invoices and sales orders, and uses the Remove
 * flags to decide which documents to delete from ClickToPay. The platform fills the audit and
 * timestamp fields on insert and update.
 */
using System;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.AR;
using PX.Objects.CM;
using PX.Common;
using PX.Objects.CA;
using System.Collections.Generic;
using PX.Objects.CM.Extensions;
using PX.Objects.IN;
using PX.Objects.AR.CCPaymentProcessing;
using PX.Objects.AR.CCPaymentProcessing.Common;
using PX.Objects.AR.CCPaymentProcessing.Helpers.Common;
namespace JalleLia
{
    [Serializable]
    [PXPrimaryGraph(typeof(CTPTrialBalanceDocumentMaint))]
    [PXCacheName("ClickToPay Trial Balance Document")]
    public class CTPTrialBalanceDocument : IBqlTable
    {
        /// <summary>
        /// Availability of the type follows CTPActivation.IsActivated.
        /// </summary>
        public static bool IsActive() => JalleLia.CTPActivation.IsActivated;
        #region PK
        /// <summary>
        /// This key is the Guid column alone, so Find fetches one row by its string GUID and
        /// returns null when no row has it.
        /// </summary>
        public class PK : PrimaryKeyOf<CTPTrialBalanceDocument>.By<guid>
        {
            public static CTPTrialBalanceDocument Find(PXGraph graph, string guid) => FindBy(graph, guid);
        }
        #endregion

        #region Guid
        /// <summary>
        /// Thirty-six characters fits Guid.NewGuid().ToString(), which the maintenance graph uses
        /// to build keys: 32 hex digits plus 4 hyphens.
        /// </summary>
        [PXDBString(36, IsKey = true)]
        [PXUIField(DisplayName = "Guid")]
        public virtual string Guid { get; set; }
        public abstract class guid : PX.Data.BQL.BqlType<IBqlString, string>.Field<guid>
        {
        }
        #endregion

        #region CtpCompanyId
        /// <summary>
        /// The maintenance graph fills this with PXInstanceHelper.CurrentCompany.ToString(), and
        /// removal sends it back to ClickToPay unchanged.
        /// </summary>
        [PXDBString(50)]
        [PXUIField(DisplayName = "Company Id")]
        public virtual string CtpCompanyId { get; set; }
        public abstract class ctpCompanyId : PX.Data.BQL.BqlType<IBqlString, string>.Field<ctpCompanyId>
        {
        }
        #endregion
        #region CtpCustomerId
        /// <summary>
        /// Flagging code stores the numeric CustomerID as text, so customer 1234 is saved as
        /// "1234".
        /// </summary>
        [PXDBString(50)]
        [PXUIField(DisplayName = "Customer Id")]
        public virtual string CtpCustomerId { get; set; }
        public abstract class ctpCustomerId : PX.Data.BQL.BqlType<IBqlString, string>.Field<ctpCustomerId>
        {
        }
        #endregion
        #region LastPaymentDate
        /// <summary>
        /// This stays null for sales-order rows, which have no payment date.
        /// </summary>
        [PXDBDate]
        [PXUIField(DisplayName = "Last Payment Date")]
        public virtual DateTime? LastPaymentDate { get; set; }
        public abstract class lastPaymentDate : PX.Data.BQL.BqlType<IBqlDateTime, DateTime>.Field<lastPaymentDate>
        {
        }
        #endregion
        #region LastUpdated
        /// <summary>
        /// PXDBDate keeps the date value even though callers assign a modification date-time.
        /// </summary>
        [PXDBDate]
        [PXUIField(DisplayName = "Last Updated")]
        public virtual DateTime? LastUpdated { get; set; }
        public abstract class lastUpdated : PX.Data.BQL.BqlType<IBqlDateTime, DateTime>.Field<lastUpdated>
        {
        }
        #endregion
        #region LineItems
        /// <summary>
        /// This is filled from the source document's LineCntr.
        /// </summary>
        [PXDBInt]
        [PXUIField(DisplayName = "Line Items")]
        public virtual int? LineItems { get; set; }
        public abstract class lineItems : PX.Data.BQL.BqlType<IBqlInt, int>.Field<lineItems>
        {
        }
        #endregion
        #region Number
        /// <summary>
        /// This holds an invoice RefNbr or a sales-order OrderNbr, and lookups match on it together
        /// with DocumentType because it is not the key.
        /// </summary>
        [PXDBString(50)]
        [PXUIField(DisplayName = "Number")]
        public virtual string Number { get; set; }
        public abstract class number : PX.Data.BQL.BqlType<IBqlString, string>.Field<number>
        {
        }
        #endregion
        #region Amount
        /// <summary>
        /// This is the document's original total: CuryOrigDocAmt for invoices and CuryOrderTotal
        /// for orders.
        /// </summary>
        [PXDBDecimal()]
        [PXUIField(DisplayName = "Amount")]
        public virtual decimal? Amount { get; set; }
        public abstract class amount : PX.Data.BQL.BqlType<IBqlDecimal, decimal>.Field<amount>
        {
        }
        #endregion
        #region OutstandingBalance
        /// <summary>
        /// Imbalance checks compare this with CuryDocBal or CuryUnpaidBalance. It is set to 0 after
        /// the document is removed from ClickToPay.
        /// </summary>
        [PXDBDecimal()]
        [PXUIField(DisplayName = "Outstanding Balance")]
        public virtual decimal? OutstandingBalance { get; set; }
        public abstract class outstandingBalance : PX.Data.BQL.BqlType<IBqlDecimal, decimal>.Field<outstandingBalance>
        {
        }
        #endregion
        #region DocumentType
        /// <summary>
        /// This one-character code from CTPTrialBalanceDocumentType separates invoice rows from
        /// sales-order rows in every filter of the maintenance graph.
        /// </summary>
        [PXDBString(1, IsUnicode = true)]
        [PXUIField(DisplayName = "Document Type")]
        [CTPTrialBalanceDocumentType.List]
        public virtual string DocumentType { get; set; }
        public abstract class documentType : PX.Data.BQL.BqlType<IBqlString, string>.Field<documentType>
        {
        }
        #endregion
        #region CreatedByID
        /// <summary>
        /// This field and the audit fields below are set by the platform attributes, not by the
        /// ClickToPay code.
        /// </summary>
        [PXDBCreatedByID()]
        public virtual Guid? CreatedByID { get; set; }
        public abstract class createdByID : PX.Data.BQL.BqlType<IBqlGuid, System.Guid>.Field<createdByID>
        {
        }
        #endregion
        #region LastModifiedByID
        [PXDBLastModifiedByID()]
        public virtual Guid? LastModifiedByID { get; set; }
        public abstract class lastModifiedByID : PX.Data.BQL.BqlType<IBqlGuid, System.Guid>.Field<lastModifiedByID>
        {
        }
        #endregion
        #region CreatedByScreenID
        [PXDBCreatedByScreenID()]
        public virtual string CreatedByScreenID { get; set; }
        public abstract class createdByScreenID : PX.Data.BQL.BqlType<IBqlString, string>.Field<createdByScreenID>
        {
        }
        #endregion
        #region LastModifiedByScreenID
        [PXDBLastModifiedByScreenID()]
        public virtual string LastModifiedByScreenID { get; set; }
        public abstract class lastModifiedByScreenID : PX.Data.BQL.BqlType<IBqlString, string>.Field<lastModifiedByScreenID>
        {
        }
        #endregion
        #region CreatedDateTime
        [PXDBCreatedDateTime(DisplayMask = "g", InputMask = "g")]
        [PXUIField(DisplayName = "Created Date Time")]
        public virtual DateTime? CreatedDateTime { get; set; }
        public abstract class createdDateTime : PX.Data.BQL.BqlType<IBqlDateTime, DateTime>.Field<createdDateTime>
        {
        }
        #endregion
        #region LastModifiedDateTime
        [PXDBLastModifiedDateTime(DisplayMask = "g", InputMask = "g")]
        [PXUIField(DisplayName = "Created Date Time")]
        public virtual DateTime? LastModifiedDateTime { get; set; }
        public abstract class lastModifiedDateTime : PX.Data.BQL.BqlType<IBqlDateTime, DateTime>.Field<lastModifiedDateTime>
        {
        }
        #endregion
        #region Tstamp
        /// <summary>
        /// The platform uses this row version for concurrency checks when the row is updated or
        /// deleted.
        /// </summary>
        [PXDBTimestamp()]
        public virtual byte[] tstamp { get; set; }
        public abstract class Tstamp : PX.Data.BQL.BqlType<IBqlByteArray, byte[]>.Field<Tstamp>
        {
        }
        #endregion
        #region RemoveInvoices
        /// <summary>
        /// RemoveDocumentsNotInAcumatica for invoices acts only on invoice rows where this is true.
        /// It defaults to false and may stay null without blocking a save.
        /// </summary>
        [PXDBBool()]
        [PXDefault(false, PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "RemoveInvoices")]
        public virtual bool? RemoveInvoices { get; set; }
        public abstract class removeInvoices : PX.Data.BQL.BqlType<IBqlBool, bool>.Field<removeInvoices> { }

        #endregion
        #region RemoveSO
        /// <summary>
        /// This is the sales-order counterpart of RemoveInvoices and is read only for rows of the
        /// SalesOrder type.
        /// </summary>
        [PXDBBool()]
        [PXDefault(false, PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "RemoveSO")]
        public virtual bool? RemoveSO { get; set; }
        public abstract class removeSO : PX.Data.BQL.BqlType<IBqlBool, bool>.Field<removeSO> { }

        #endregion
        #region SyncNeeded
        /// <summary>
        /// This is set to true on rows inserted for newly opted documents. Rows loaded from
        /// ClickToPay keep the false default.
        /// </summary>
        [PXDBBool()]
        [PXDefault(false, PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "SyncNeeded")]
        public virtual bool? SyncNeeded { get; set; }
        public abstract class syncNeeded : PX.Data.BQL.BqlType<IBqlBool, bool>.Field<syncNeeded> { }

        #endregion
    }
}
