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
            WriteLog("UpdateDatabase Event: Setting All Existing Customers to use Default CTPOptInOut if never initialized");

            PXDatabase.Update<Customer>(
                new PXDataFieldAssign<CTPCustomerExt.usrCTPCustOptInOut>(PXDbType.NChar, 1, "D"),
                new PXDataFieldRestrict<CTPCustomerExt.usrCTPCustOptInOut>(PXDbType.NChar, 1, null, PXComp.ISNULL));
            
            WriteLog("Updating database: setting all existing customers to use default SO behavior if never initialized");
            
            PXDatabase.Update<Customer>(
                new PXDataFieldAssign<CTPCustomerExt.usrCTPSoBehavior>(PXDbType.NChar, 1, "D"),
                new PXDataFieldRestrict<CTPCustomerExt.usrCTPSoBehavior>(PXDbType.NChar, 1, null, PXComp.ISNULL));
        }
        #pragma warning restore 0618
    }
}
