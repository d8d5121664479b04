/*
 * Adds four stored fields to the Customer record through a cache extension, which the framework
 * enables only while CTPActivation.IsActivated is true. Two fields are editable choices limited to
 * fixed code lists, each with a default code; the other two are read-only strings that default to
 * empty. Each property has a nested BQL field class used to refer to it in queries and attributes.
 */
using JalleLia;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.AR.GraphExtensions.CustomerMaint_Extensions;
using PX.Objects.PM;

namespace PX.Objects.AR
{
    public sealed  class CTPCustomerExt : PXCacheExtension<Customer>
    {
        /// <summary>
        /// When this returns false, the framework leaves the extension and all four fields off the
        /// Customer record.
        /// </summary>
        public static bool IsActive() => CTPActivation.IsActivated;

        #region UsrCTPCustOptInOut
        /// <summary>
        /// The column holds one character, so every code in the list must fit that length;
        /// PersistingCheck.Nothing lets a record save with this field empty.
        /// </summary>
        [PXDBString(1, IsUnicode = true)]
        [PXDefault(CTPOptInOut.Default, PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "ClickToPay Opt In/Out")]
        [PXStringList(
                new string[] { CTPOptInOut.OptOut, CTPOptInOut.OptIn, CTPOptInOut.Default }, 
                new string[] { "Customer Opt Out", "Customer Opt In", "Default" }
            )]
        public string UsrCTPCustOptInOut { get; set; }
        public abstract class usrCTPCustOptInOut : PX.Data.BQL.BqlString.Field<usrCTPCustOptInOut> { }
        #endregion

        #region UsrCTPSoBehavior
        [PXDBString(1, IsUnicode = true)]
        [PXDefault(CTPSoBehavior.Default, PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "ClickToPay Sales Order Behavior")]
        [PXStringList(new string[]{ CTPSoBehavior.Default, CTPSoBehavior.None, CTPSoBehavior.Authorize, CTPSoBehavior.Sale }, new string[]{ "Default", "None", "Authorize", "Sale" } )]
        public string UsrCTPSoBehavior { get; set; }

        public abstract class usrCTPSoBehavior : PX.Data.BQL.BqlString.Field<usrCTPSoBehavior> { }
        #endregion

        #region UsrCTPCustomerGuid
        /// <summary>
        /// Enabled = false keeps this up to 100-character value from being edited on screen.
        /// </summary>
        [PXDBString(100, IsUnicode = true)]
        [PXDefault("", PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "ClickToPay Code", Enabled = false)]
        public string UsrCTPCustomerGuid { get; set; }
        public abstract class usrCTPCustomerGuid : PX.Data.BQL.BqlString.Field<usrCTPCustomerGuid> { }
        #endregion

        #region UsrCTPCustomerLink
        /// <summary>
        /// Read-only like the code field, but holds up to 256 characters.
        /// </summary>
        [PXDBString(256, IsUnicode = true)]
        [PXDefault("", PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "ClickToPay Url", Enabled = false)]
        public string UsrCTPCustomerLink { get; set; }
        public abstract class usrCTPCustomerLink : PX.Data.BQL.BqlString.Field<usrCTPCustomerLink> { }
        #endregion
    }
}
