/*
 * Adds a read-only, database-stored ClickToPay payment ID of up to 64 characters to AR payments,
 * present only while the activation flag is set.
 */
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Objects.Common;
using PX.Objects.CR;

namespace PX.Objects.AR
{
  public sealed class CTPARPaymentExt : PXCacheExtension<PX.Objects.AR.ARPayment>
  {
    public static bool IsActive()
    {
      return JalleLia.CTPActivation.IsActivated;
    }
            
    #region UsrCTPArPaymentId
    [PXDBString(64)]
    [PXUIField(DisplayName = "Click To Pay Payment ID", Enabled=false)]
    public string UsrCTPArPaymentId { get; set; }
    
    public abstract class usrCTPArPaymentId : PX.Data.BQL.BqlString.Field<usrCTPArPaymentId> {}
    #endregion
  }
}
