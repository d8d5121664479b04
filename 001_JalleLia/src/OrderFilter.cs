/*
 * Unbound filter row whose single field chooses the order action, defaulting to authorizations.
 */
using System;
using PX.Data;
using PX.Objects.AR;

namespace JalleLia
{
    [Serializable]
    [PXCacheName(CTPMessages.CTPOrderAuthorizationFilter_CacheName)]
    public class OrderFilter : IBqlTable
    {
        /// <summary>
        /// PXString keeps this value out of the database, and the default never blocks a save.
        /// </summary>
        [PXString(1, IsUnicode = false, IsFixed = true)]
        [PXDefault(CTPOrderAction.Authorizations, PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Action")]
        [CTPOrderAction.List]
        public virtual string OrderAction { get; set; }
        public abstract class orderAction : PX.Data.IBqlField
        {
        }
    }
}
