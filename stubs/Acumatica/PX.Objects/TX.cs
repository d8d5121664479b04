// Part of the stand-in for Acumatica ERP: TX tax zones.
using System;
using PX.Data;
using PX.Data.BQL;

namespace PX.Objects.TX
{
    [Serializable]
    [PXCacheName("Tax Zone")]
    public class TaxZone : IBqlTable
    {
        [PXDBString(10, IsKey = true, IsUnicode = true)]
        public virtual string TaxZoneID { get; set; }
        public abstract class taxZoneID : BqlString.Field<taxZoneID> { }

        [PXDBBool]
        [PXDefault(false)]
        public virtual bool? IsExternal { get; set; }
        public abstract class isExternal : BqlBool.Field<isExternal> { }
    }
}
