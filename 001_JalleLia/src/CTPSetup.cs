/*
 * Defines the ClickToPay setup record as an Acumatica data access class: each property is bound to
 * a database column (or left unbound) through PX attributes that also set its UI label, default
 * value, allowed values and lookup. The nested abstract classes give the fields their BQL names,
 * which queries and other attributes use to refer to them. PXPrimaryGraph ties the record to
 * CTPSetupMaint as its maintenance screen. CTPSetupWrapper is a separate plain object built from a
 * loaded record by GetWrapper. It carries only the endpoint, API key and commodity/postal code
 * values, with no link back to the cached row.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.CM;
using PX.Objects.CA;
using PX.Objects.CM.Extensions;
using PX.Objects.CS;
using PX.Objects.GL;
using PX.Objects.GL.FinPeriods;
using PX.Objects.AR;
using PX.Objects.AR.CCPaymentProcessing;
using PX.Objects.AR.CCPaymentProcessing.Common;
using PX.Objects.AR.CCPaymentProcessing.Helpers.Common;
using PX.Objects.IN;
using PX.Api.Models;
using PX.Api.Webhook;
using PX.Common;
using PX.Data.ReferentialIntegrity.Attributes;

namespace JalleLia
{
    /// <summary>
    /// Plain class with no PX attributes, so the framework does not treat it as a cache record or
    /// table; it only holds five setup values for code outside the graph.
    /// </summary>
    public class CTPSetupWrapper
    {
        public string CtpUrl { get; set; }
        public string CtpApiKey { get; set; }
        public string ShipFromPostalCode { get; set; }
        public string SummaryCommodityCode { get; set; }
        public string ItemCommodityCode { get; set; }
        /// <summary>
        /// Builds a new wrapper by assigning five properties from the given record. Portal URL,
        /// payment methods, webhook settings and flags are not carried over. A null setup throws
        /// NullReferenceException on the first member access.
        /// </summary>
        public static CTPSetupWrapper GetWrapper(CTPSetup setup)
        {
            return new CTPSetupWrapper
            {
                CtpApiKey = setup.CtpApiKey,
                CtpUrl = setup.CtpUrl,
                ItemCommodityCode = setup.ItemCommodityCode,
                ShipFromPostalCode = setup.ShipFromPostalCode,
                SummaryCommodityCode = setup.SummaryCommodityCode
            };

        }
    }
    /// <summary>
    /// PXPrimaryGraph makes CTPSetupMaint the screen opened when this record is navigated to, and
    /// PXCacheName supplies the name shown for the cache in messages.
    /// </summary>
    [Serializable]
    [PXPrimaryGraph(typeof(CTPSetupMaint))]
    [PXCacheName("ClickToPay Setup")]
    public class CTPSetup : IBqlTable
    {
        /// <summary>
        /// Backing fields for the explicit properties below. The auto-properties from
        /// CtpSurchargeItemID onward have no field here.
        /// </summary>
        protected string _CtpApiKey;
        protected string _OldCtpApiKey;
        protected string _CtpUrl;
        protected string _CtpPortalUrl;
        protected string _DefaultCustOptInOut;
        protected string _DefaultSoBehavior;
        protected int? _CCPaymentMethod;
        protected int? _ACHPaymentMethod;
        protected string _SummaryCommodityCode;
        protected string _ItemCommodityCode;
        protected string _ShipFromPostalCode;
        protected string _WebhookUserDeligate;
        /// <summary>
        /// Declared as a non-nullable Guid while the WebHookSharedKey property is Guid?, so the
        /// property getter never returns null.
        /// </summary>
        protected Guid _WebHookSharedKey;
        private bool? _HashSharedKeyEnabled;
        private bool? _SyncVaultedCardsToJalriNo;
        protected int? _CTPCustomerLinkDuration;
        protected int? _BulkInvoiceReleaseThrottleValue;

        #region CtpApiKey
        /// <summary>
        /// Stored encrypted in the database, up to 100 Unicode characters. IsViewDecrypted shows
        /// the decrypted text on screen. A new record starts with the literal "None".
        /// </summary>
        [PXDBCryptString(100, IsUnicode = true, IsViewDecrypted = true)]
        [PXUIField(DisplayName = "ClickToPay API Key", Visibility = PXUIVisibility.Visible)]
        [PXDefault("None")]
        public virtual string CtpApiKey
        {
            get
            {
                return this._CtpApiKey;
            }
            set
            {
                this._CtpApiKey = value;
            }
        }
        /// <summary>
        /// BQL field type used to reference CtpApiKey in queries and attribute arguments, following
        /// the same pattern as every other nested field class here.
        /// </summary>
        public abstract class ctpApiKey : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlString, System.String>.Field<ctpApiKey> { }
        #endregion

        #region OldCtpApiKey
        /// <summary>
        /// PXString without a DB attribute makes this an unbound field: it lives only in the cache
        /// for the current session and is never saved or loaded.
        /// </summary>
        [PXString()]
        public virtual string OldCtpApiKey { get => _OldCtpApiKey; set => _OldCtpApiKey = value; }
        public abstract class oldCtpApiKey : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlString, System.String>.Field<oldCtpApiKey> { }
        #endregion
        #region CtpUrl
        /// <summary>
        /// Endpoint column limited to 100 characters and pre-filled on insert with the default URL.
        /// Any longer address would not fit.
        /// </summary>
        [PXDBString(100, IsUnicode = true)]
        [PXDefault("https://api.payportal.example/api/")]
        [PXUIField(DisplayName = "ClickToPay Endpoint URL")]
        public virtual string CtpUrl
        {
            get
            {
                return this._CtpUrl;
            }
            set
            {
                this._CtpUrl = value;
            }
        }
        public abstract class ctpUrl : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlString, System.String>.Field<ctpUrl> { }
        #endregion
        #region CtpPortalUrl
        /// <summary>
        /// Portal address, stored separately from the API endpoint with the same 100-character
        /// limit and its own default.
        /// </summary>
        [PXDBString(100, IsUnicode = true)]
        [PXDefault("https://portal.payportal.example/Invoices/ClickToPay")]
        [PXUIField(DisplayName = "ClickToPay Portal URL")]
        public virtual string CtpPortalUrl
        {
            get
            {
                return this._CtpPortalUrl;
            }
            set
            {
                this._CtpPortalUrl = value;
            }
        }
        public abstract class ctpPortalUrl : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlString, System.String>.Field<ctpPortalUrl> { }
        #endregion
        #region DefaultCustOptInOut
        /// <summary>
        /// Single-character code. PXStringList limits the dropdown to the two CTPOptInOut constants
        /// with readable labels. A new record defaults to OptOut.
        /// </summary>
        [PXDBString(1, IsUnicode = true)]
        [PXDefault(CTPOptInOut.OptOut)]
        [PXUIField(DisplayName = "Default Customer Opt In/Out")]
        [PXStringList(new[] { CTPOptInOut.OptOut, CTPOptInOut.OptIn }, new[] { "Customer Opt Out", "Customer Opt In" })]
        public virtual string DefaultCustOptInOut
        {
            get
            {
                return this._DefaultCustOptInOut;
            }
            set
            {
                this._DefaultCustOptInOut = value;
            }
        }
        public abstract class defaultCustOptInOut : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlString, System.String>.Field<defaultCustOptInOut> { }
        #endregion
        #region defaultSoBehavior
        /// <summary>
        /// Single-character code chosen from three CTPSoBehavior values. The default None is one of
        /// them, so an untouched record still holds a valid list entry.
        /// </summary>
        [PXDBString(1, IsUnicode = true)]
        [PXDefault(CTPSoBehavior.None)]
        [PXUIField(DisplayName = "Sales Order Behavior")]
        [PXStringList(new[] { CTPSoBehavior.None, CTPSoBehavior.Authorize, CTPSoBehavior.Sale }, new[] { "None", "Authorize", "Sale" })]
        public virtual string DefaultSoBehavior
        {
            get
            {
                return this._DefaultSoBehavior;
            }
            set
            {
                this._DefaultSoBehavior = value;
            }
        }
        public abstract class defaultSoBehavior : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlString, System.String>.Field<defaultSoBehavior> { }
        #endregion
        #region CCPaymentMethod
        /// <summary>
        /// Holds the integer PaymentMethod.pMInstanceID while the selector shows paymentMethodID
        /// through SubstituteKey. PersistingCheck.Nothing lets the record be saved with this left
        /// empty.
        /// </summary>
        [PXDBInt()]
        [PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "CC Payment Method")]
        [PXSelector(typeof(PaymentMethod.pMInstanceID),
        typeof(PaymentMethod.paymentMethodID), typeof(PaymentMethod.descr), SubstituteKey = typeof(PaymentMethod.paymentMethodID))]
        public virtual int? CCPaymentMethod
        {
            get
            {
                return this._CCPaymentMethod;
            }
            set
            {
                this._CCPaymentMethod = value;
            }
        }
        public abstract class cCPaymentMethod : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlInt, System.Int32>.Field<cCPaymentMethod> { }
        #endregion
        #region ACHPaymentMethod
        /// <summary>
        /// Uses the same selector and optional saving rules as CCPaymentMethod, but stores a
        /// separately chosen payment method for bank direct payments.
        /// </summary>
        [PXDBInt()]
        [PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Bank Direct Payment Method")]
        [PXSelector(typeof(PaymentMethod.pMInstanceID),
        typeof(PaymentMethod.paymentMethodID), typeof(PaymentMethod.descr), SubstituteKey = typeof(PaymentMethod.paymentMethodID))]
        public virtual int? ACHPaymentMethod
        {
            get
            {
                return this._ACHPaymentMethod;
            }
            set
            {
                this._ACHPaymentMethod = value;
            }
        }
        public abstract class aCHPaymentMethod : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlInt, System.Int32>.Field<aCHPaymentMethod> { }
        #endregion
        #region SummaryCommodityCode
        /// <summary>
        /// Optional code of up to 20 characters. Because PersistingCheck is Nothing, an empty value
        /// does not block saving.
        /// </summary>
        [PXDBString(20, IsUnicode = true)]
        [PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Summary Commodity Code")]
        public virtual string SummaryCommodityCode
        {
            get
            {
                return this._SummaryCommodityCode;
            }
            set
            {
                this._SummaryCommodityCode = value;
            }
        }
        public abstract class summaryCommodityCode : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlString, System.String>.Field<summaryCommodityCode> { }
        #endregion
        #region ItemCommodityCode
        /// <summary>
        /// Same 20-character optional rule as the summary code, kept as a separate column for
        /// item-level use.
        /// </summary>
        [PXDBString(20, IsUnicode = true)]
        [PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Item Commodity Code")]
        public virtual string ItemCommodityCode
        {
            get
            {
                return this._ItemCommodityCode;
            }
            set
            {
                this._ItemCommodityCode = value;
            }
        }
        public abstract class itemCommodityCode : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlString, System.String>.Field<itemCommodityCode> { }
        #endregion
        #region ShipFromPostalCode
        /// <summary>
        /// Optional postal code of up to 20 characters. GetWrapper copies it together with the
        /// commodity codes.
        /// </summary>
        [PXDBString(20, IsUnicode = true)]
        [PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Ship From Postal Code")]
        public virtual string ShipFromPostalCode
        {
            get
            {
                return this._ShipFromPostalCode;
            }
            set
            {
                this._ShipFromPostalCode = value;
            }
        }
        public abstract class shipFromPostalCode : PX.Data.BQL.BqlType<PX.Data.BQL.IBqlString, System.String>.Field<shipFromPostalCode> { }
        #endregion
        #region WebhookUserDeligate
        /// <summary>
        /// Hidden on the form (Visible = false) and optional. Unlike the neighbouring fields, no
        /// nested BQL field class is declared for it.
        /// </summary>
        [PXDBString(20, IsUnicode = true)]
        [PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "WebHook User Delegate", Visible = false)]
        public virtual string WebhookUserDeligate
        {
            get
            {
                return this._WebhookUserDeligate;
            }
            set
            {
                this._WebhookUserDeligate = value;
            }
        }
        #endregion
        #region WebhookSharedKey
        /// <summary>
        /// Stored as a uniqueidentifier column. It is hidden and may be saved empty.
        /// </summary>
        [PXDBGuid(false)]
        [PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "WebHook Shared Key", Visible = false)]
        public virtual Guid? WebHookSharedKey
        {
            get => _WebHookSharedKey;
            // A null assignment is ignored, so clearing the field leaves the previously held key
            // in place rather than setting it to null.
            set
            {
                if (value.HasValue)
                    this._WebHookSharedKey = value.Value;
            }
        }
        public abstract class webHookSharedKey : PX.Data.BQL.BqlGuid.Field<webHookSharedKey> { }
        #endregion
        #region HashSharedKeyEnabled
        /// <summary>
        /// Hidden flag, defaulted to false on insert. The PersistingCheck.Nothing setting means a
        /// null value is still accepted when saving.
        /// </summary>
        [PXDBBool()]
        [PXDefault(false, PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Security Hash Enabled", Visible = false)]
        public bool? HashSharedKeyEnabled
        {
            get => _HashSharedKeyEnabled;
            set => _HashSharedKeyEnabled = value;
        }
        public abstract class hashSharedKeyEnabled : PX.Data.BQL.BqlBool.Field<hashSharedKeyEnabled> { }
        #endregion
        #region SyncVaultedCardsToJalriNo
        /// <summary>
        /// Another hidden flag that defaults to false and follows the same saving rule as
        /// HashSharedKeyEnabled.
        /// </summary>
        [PXDBBool()]
        [PXDefault(false, PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Sync Vaulted Cards To JalriNo", Visible = false)]
        public bool? SyncVaultedCardsToJalriNo
        {
            get => _SyncVaultedCardsToJalriNo;
            set => _SyncVaultedCardsToJalriNo = value;
        }
        public abstract class syncVaultedCardsToJalriNo : PX.Data.BQL.BqlBool.Field<syncVaultedCardsToJalriNo> { }
        #endregion
        #region CTPCustomerLinkDuration
        /// <summary>
        /// Hidden integer with no default value, so it stays null until set.
        /// </summary>
        [PXDBInt()]
        [PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Customer Link Duration", Visible = false)]
        public virtual int? CTPCustomerLinkDuration
        {
            get
            {
                return this._CTPCustomerLinkDuration;
            }
            set
            {
                this._CTPCustomerLinkDuration = value;
            }
        }
        public abstract class cTPCustomerLinkDuration : PX.Data.BQL.BqlInt.Field<cTPCustomerLinkDuration>
        {
        }
        #endregion
        #region BulkInvoiceReleaseThrottleValue
        /// <summary>
        /// A PXDefault with no value and no PersistingCheck makes this field required: saving while
        /// it is null raises a validation error.
        /// </summary>
        [PXDBInt()]
        [PXDefault]
        [PXUIField(DisplayName = "Bulk Invoice Release Throttle Value")]
        public virtual int? BulkInvoiceReleaseThrottleValue
        {
            get
            {
                return this._BulkInvoiceReleaseThrottleValue;
            }
            set
            {
                this._BulkInvoiceReleaseThrottleValue = value;
            }
        }
        public abstract class bulkInvoiceReleaseThrottleValue : PX.Data.BQL.BqlInt.Field<bulkInvoiceReleaseThrottleValue> { }
        #endregion
        #region ctpSurchargeItemID
        /// <summary>
        /// PXRestrictor rejects any item that is a stock item or is not of the non-stock type,
        /// showing the given message. The selector lists only items that the current user may
        /// access through Match, stores inventoryID and shows inventoryCD. PXForeignReference
        /// records the link to InventoryItem for referential integrity checks.
        /// </summary>
        [PXDBInt]
        [PXDefault(PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Surcharge Item", Visibility = PXUIVisibility.Visible)]
        [PXRestrictor(typeof(Where<InventoryItem.stkItem, NotEqual<True>, And<InventoryItem.itemType, Equal<INItemTypes.nonStockItem>>>), "ClickToPay Surcharge")]
        [PXSelector(typeof(Search<InventoryItem.inventoryID, Where<Match<Current<AccessInfo.userName>>>>), typeof(InventoryItem.inventoryCD), typeof(InventoryItem.descr), SubstituteKey = typeof(InventoryItem.inventoryCD))]
        [PXForeignReference(typeof(Field<ctpSurchargeItemID>.IsRelatedTo<InventoryItem.inventoryID>))]
        public int? CtpSurchargeItemID { get; set; }
        public abstract class ctpSurchargeItemID : PX.Data.BQL.BqlInt.Field<ctpSurchargeItemID> { }
        #endregion
        #region IsMultiCurrency
        /// <summary>
        /// Flag that defaults to false and may be saved empty.
        /// </summary>
        [PXDBBool]
        [PXDefault(false, PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Multi Currency")]
        public bool? IsMultiCurrency { get; set; }
        public abstract class isMultiCurrency : PX.Data.BQL.BqlBool.Field<isMultiCurrency> { }
        #endregion
        #region DefaultImportType
        /// <summary>
        /// Three-character AR document type code, limited to Payment or Prepayment, with Payment as
        /// the default on insert.
        /// </summary>
        [PXDBString(3)]
        [PXStringList(new string[] { ARDocType.Payment, ARDocType.Prepayment }, new string[] { "Payment", "Prepayment" })]
        [PXDefault(ARDocType.Payment)]
        [PXUIField(DisplayName = "Default Import Type")]
        public string DefaultImportType { get; set; }
        public abstract class defaultImportType : PX.Data.BQL.BqlString.Field<defaultImportType> { }
        #endregion
        #region IsEnableContractBilling
        /// <summary>
        /// Flag that defaults to false and may be saved empty.
        /// </summary>
        [PXDBBool]
        [PXDefault(false, PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Enable Contract Billing")]
        public bool? IsEnableContractBilling { get; set; }
        public abstract class isEnableContractBilling : PX.Data.BQL.BqlBool.Field<isEnableContractBilling> { }
        #endregion
        #region IsEnableProjectBilling
        /// <summary>
        /// Flag that defaults to false and may be saved empty, like IsEnableContractBilling.
        /// </summary>
        [PXDBBool]
        [PXDefault(false, PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Enable Project Billing")]
        public bool? IsEnableProjectBilling { get; set; }
        public abstract class isEnableProjectBilling : PX.Data.BQL.BqlBool.Field<isEnableProjectBilling> { }
        #endregion
    }
}
