using PX.Data;
using PX.Objects.AR;

namespace JalleLia
{
    using Customization;

    public class CTPUsrFieldDefaults : CustomizationPlugin
    {
        #pragma warning disable 0618
        public override void UpdateDatabase()
        {
            WriteLog(CTPMessages.UpdateDatabaseEventSettingAllExistingCustomersToUseDefaultCTPOptInOutIfNeverInitialized);

            // The ISNULL restriction leaves values that are already set, such as an explicit
            // choice, untouched, so publishing again changes nothing.
            PXDatabase.Update<Customer>(
                new PXDataFieldAssign<CTPCustomerExt.usrCTPCustOptInOut>(PXDbType.NChar, 1, CTPOptInOut.Default),
                new PXDataFieldRestrict<CTPCustomerExt.usrCTPCustOptInOut>(PXDbType.NChar, 1, null, PXComp.ISNULL));
            
            WriteLog(CTPMessages.UpdateDatabaseEventSettingAllExistingCustomersToUseDefaultSOBehaviorIfNeverInitialized);
            
            PXDatabase.Update<Customer>(
                new PXDataFieldAssign<CTPCustomerExt.usrCTPSoBehavior>(PXDbType.NChar, 1, CTPSoBehavior.Default),
                new PXDataFieldRestrict<CTPCustomerExt.usrCTPSoBehavior>(PXDbType.NChar, 1, null, PXComp.ISNULL));
        }
        #pragma warning restore 0618
    }
}
