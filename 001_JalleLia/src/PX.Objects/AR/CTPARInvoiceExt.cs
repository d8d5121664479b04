/*
 * Adds ClickToPay tracking columns to AR invoices when the activation flag is set: the link key
 * and URL, two invoice hash integers, a sync-needed flag, a reference number and a
 * currency-changed flag. It also adds an unbound Selected flag. All string, hash and sync-flag
 * columns default to empty, zero or false. PersistingCheck is Nothing on them, so a save never
 * fails because they are blank.
 */
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Objects.Common;
using PX.Objects.CR;
using System.Security.Cryptography;

namespace PX.Objects.AR
{
  public sealed class CTPARInvoiceExt
    : PXCacheExtension<PX.Objects.AR.ARInvoice>
  {
    public static bool IsActive()
    {
      return JalleLia.CTPActivation.IsActivated;
    }

    #region UsrCTPKey
    /// <summary>
    /// Stored in at most 32 Unicode characters.
    /// </summary>
    [PXDBString(32, IsUnicode = true)]
    [PXDefault("", PersistingCheck = PXPersistingCheck.Nothing)]
    [PXUIField(DisplayName = "ClickToPay LinkID")]
    public string UsrCTPKey { get; set; }
    public abstract class usrCTPKey : PX.Data.BQL.BqlString.Field<usrCTPKey> { }
    #endregion

    #region UsrCTPUrl
    [PXDBString(256, IsUnicode = true)]
    [PXDefault("", PersistingCheck = PXPersistingCheck.Nothing)]
    [PXUIField(DisplayName = "ClickToPay Url")]
    public string UsrCTPUrl { get; set; }
    public abstract class usrCTPUrl : PX.Data.BQL.BqlString.Field<usrCTPUrl> { }
    #endregion

    #region UsrCTPInvoiceDocHash
    /// <summary>
    /// Holds the hash of the invoice as last sent. A mismatch with UsrCTPInvoiceCurrentHash is what
    /// marks the invoice as changed since then; both start at 0, so a new invoice compares equal
    /// until a hash is written.
    /// </summary>
    [PXDBInt()]
    [PXDefault(0, PersistingCheck = PXPersistingCheck.Nothing)]
    [PXUIField(DisplayName = "Invoice Hashcode of invoice sent to ClickToPay")]
    public int? UsrCTPInvoiceDocHash { get; set; }
    public abstract class usrCTPInvoiceDocHash : PX.Data.BQL.BqlInt.Field<usrCTPInvoiceDocHash> { }
    #endregion

    #region UsrCTPInvoiceCurrentHash
    [PXDBInt()]
    [PXDefault(0, PersistingCheck = PXPersistingCheck.Nothing)]
    [PXUIField(DisplayName = "A new hash is checked and stored here every time the document is saved and has and invoice. This value is compared to the UsrCTPInvoiceDocHash to determine if changes need to be sent to click to pay")]
    public int? UsrCTPInvoiceCurrentHash { get; set; }
    public abstract class usrCTPInvoiceCurrentHash : PX.Data.BQL.BqlInt.Field<usrCTPInvoiceCurrentHash> { }
    #endregion

    #region UsrCTPSyncNeeded
    /// <summary>
    /// Set when the invoice has changes still to be pushed to ClickToPay; false by default.
    /// </summary>
    [PXDBBool()]
    [PXDefault(false, PersistingCheck = PXPersistingCheck.Nothing)]
    [PXUIField(DisplayName = "ClickToPay Sync Needed")]
    public bool? UsrCTPSyncNeeded { get; set; }
    public abstract class usrCTPSyncNeeded : PX.Data.BQL.BqlBool.Field<usrCTPSyncNeeded> { }
    #endregion

    #region Selected
    /// <summary>
    /// PXBool rather than PXDBBool, so this flag lives only in the cache and is never written to
    /// the database.
    /// </summary>
    [PXBool()]
    [PXUIField(DisplayName = "Selected")]
    public bool? Selected { get; set; }
    public abstract class selected : PX.Data.BQL.BqlBool.Field<selected> { }
    #endregion

    #region UsrCTPDocRefNbr
    [PXDBString(100, IsUnicode = true)]
    [PXDefault("", PersistingCheck = PXPersistingCheck.Nothing)]
    [PXUIField(DisplayName = "ClickToPay Doc Ref Nbr", Enabled=false)]
    public string UsrCTPDocRefNbr { get; set; }
    public abstract class usrCTPDocRefNbr : PX.Data.BQL.BqlString.Field<usrCTPDocRefNbr> { }
    #endregion

    #region UsrCTPIsCurrencyChanged
    
    /// <summary>
    /// Unlike the other stored fields it has no PXDefault and no UI field, so it stays null until
    /// code sets it.
    /// </summary>
    [PXDBBool()]
    public bool? UsrCTPIsCurrencyChanged { get; set; }
    public abstract class usrCTPIsCurrencyChanged : PX.Data.BQL.BqlBool.Field<usrCTPIsCurrencyChanged> { }

    #endregion
  }
  
}
