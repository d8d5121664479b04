/*
 * Adds ClickToPay columns to sales orders as database-bound fields on SOOrder, applied only when
 * CTPActivation reports the extension as activated. The defaults use PersistingCheck.Nothing, so
 * an order saves even when these fields are blank. Of the fields shown on screen, only
 * UsrCTPSyncNeeded is editable.
 */
using PX.Data;
using PX.Objects.PO;
using PX.Objects.SO;
using PX.SM;
using System;

namespace PX.Objects.SO
{
    public sealed class CTPSOOrderExt : PXCacheExtension<SOOrder>
    {
        public static bool IsActive() => JalleLia.CTPActivation.IsActivated;

        #region UsrCTPSOGuid

        /// <summary>
        /// New orders get an empty string rather than null, and the column holds at most 256
        /// Unicode characters.
        /// </summary>
        [PXDBString(256, IsUnicode = true)]
        [PXUIField(DisplayName = "ClickToPay Guid", Enabled = false)]
        [PXDefault(defaultValue: "", PersistingCheck = PXPersistingCheck.Nothing)]
        public String UsrCTPSOGuid { get; set; }
        public abstract class usrCTPSOGuid : PX.Data.BQL.BqlString.Field<usrCTPSOGuid> { }

        #endregion

        #region UsrCTPPreviousHash
        
        /// <summary>
        /// Starts at 0 on new orders and stores an integer hash value; this class does no
        /// comparison with it.
        /// </summary>
        [PXDBInt]
        [PXUIField(DisplayName = "ClickToPay Previous Hash", Enabled = false)]
        [PXDefault(0, PersistingCheck = PXPersistingCheck.Nothing)]
        public int? UsrCTPPreviousHash { get; set; }
        public abstract class usrCTPPreviousHash : PX.Data.BQL.BqlInt.Field<usrCTPPreviousHash> { }

        #endregion

        #region UsrCTPSOLink

        [PXDBString(256, IsUnicode = true)]
        [PXUIField(DisplayName = "ClickToPay Url", Enabled = false)]
        [PXDefault(defaultValue: "", PersistingCheck = PXPersistingCheck.Nothing)]
        public String UsrCTPSOLink { get; set; }
        public abstract class usrCTPSOLink : PX.Data.BQL.BqlString.Field<usrCTPSOLink> { }

        #endregion

        #region UsrCTPSoCode

        [PXDBString(256, IsUnicode = true)]
        [PXUIField(DisplayName = "ClickToPay Code", Enabled = false)]
        [PXDefault(defaultValue: "", PersistingCheck = PXPersistingCheck.Nothing)]
        public String UsrCTPSoCode { get; set; }
        public abstract class usrCTPSoCode : PX.Data.BQL.BqlString.Field<usrCTPSoCode> { }

        #endregion

        #region UsrCTPAuthAmount

        /// <summary>
        /// No default is declared, so new orders hold null here rather than 0; the value keeps two
        /// decimal places.
        /// </summary>
        [PXDBDecimal(2)]
        [PXUIField(DisplayName = "ClickToPay Authorization Amount", Enabled = false)]
        public Decimal? UsrCTPAuthAmount { get; set; }
        public abstract class usrCTPAuthAmount : PX.Data.BQL.BqlDecimal.Field<usrCTPAuthAmount> { }

        #endregion

        #region UsrCTPAuthTransactionID
        /// <summary>
        /// Limited to 20 characters, far fewer than the 256 allowed for the link and code fields.
        /// </summary>
        [PXDBString(20, IsUnicode = true)]
        [PXUIField(DisplayName = "ClickToPay Authorization Code",Enabled = false)]
        [PXDefault(defaultValue: "", PersistingCheck = PXPersistingCheck.Nothing)]
        public String UsrCTPAuthTransactionID { get; set; }
        public abstract class usrCTPAuthTransactionID : PX.Data.BQL.BqlString.Field<usrCTPAuthTransactionID> { }

        #endregion

        #region UsrAuthCtpPaymentId
        /// <summary>
        /// Shares the 20-character limit of the authorization transaction field and also defaults
        /// to an empty string.
        /// </summary>
        [PXDBString(20, IsUnicode = true)]
        [PXUIField(DisplayName = "ClickToPay Authorization Payment ID Code", Enabled = false)]
        [PXDefault(defaultValue: "", PersistingCheck = PXPersistingCheck.Nothing)]
        public String UsrAuthCtpPaymentId { get; set; }
        public abstract class usrAuthCtpPaymentId : PX.Data.BQL.BqlString.Field<usrAuthCtpPaymentId> { }

        #endregion

        #region UsrCTPSyncNeeded

        /// <summary>
        /// Defaults to false on new orders and, unlike the other fields, can be edited on screen.
        /// </summary>
        [PXDBBool]
        [PXUIField(DisplayName = "ClickToPay Sync Needed")]
        [PXDefault(false, PersistingCheck = PXPersistingCheck.Nothing)]
        public Boolean? UsrCTPSyncNeeded { get; set; }
        public abstract class usrCTPSyncNeeded : PX.Data.BQL.BqlBool.Field<usrCTPSyncNeeded> { }

        #endregion

        #region UsrCTPIsCurrencyChanged

        /// <summary>
        /// Has neither a UI field nor a default, so it is hidden from screens and stays null on new
        /// orders until code sets it.
        /// </summary>
        [PXDBBool]
        public Boolean? UsrCTPIsCurrencyChanged { get; set; }
        public abstract class usrCTPIsCurrencyChanged : PX.Data.BQL.BqlBool.Field<usrCTPIsCurrencyChanged> { }

        #endregion
    }
}
