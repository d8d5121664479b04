using System;
using PX.Data;
using PX.Objects.AR;

namespace JalleLia
{
    [Serializable]
    [PXCacheName("ClickToPay Order Authorization Filter")]
    public class OrderFilter : IBqlTable
    {
        [PXString(1, IsUnicode = false, IsFixed = true)]
        [PXDefault("A", PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Action")]
        [CTPOrderAction.List]
        public virtual string OrderAction { get; set; }
        public abstract class orderAction : PX.Data.IBqlField
        {
        }
    }
}
