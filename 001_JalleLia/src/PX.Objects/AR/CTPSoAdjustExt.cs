/*
 * Adds a read-only, stored flag to sales order payment applications that marks them as synced with
 * ClickToPay. It exists only while the activation flag is set, and it is null until set because it
 * has no default.
 */
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Objects.Common;
using PX.Objects.CR;
using PX.Objects.SO;

namespace PX.Objects.AR
{
  public sealed class CTPSoAdjustExt : PXCacheExtension<PX.Objects.SO.SOAdjust>
  {
    public static bool IsActive()
    {
      return JalleLia.CTPActivation.IsActivated;
    }

    #region UsrCTPSyncedWithClickToPay
    [PXDBBool()]
    [PXUIField(DisplayName = "Synced With Click To Pay", Enabled = false)]
    public bool? UsrCTPSyncedWithClickToPay { get; set; }
    
    public abstract class usrCTPSyncedWithClickToPay : PX.Data.BQL.BqlBool.Field<usrCTPSyncedWithClickToPay> {}

    #endregion
  }
}
