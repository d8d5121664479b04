// Part of the stand-in for Acumatica ERP: the session's access information (Acumatica keeps it in PX.Data).
using System;
using PX.Data.BQL;

namespace PX.Data
{
    /// <summary>
    /// Only UserName here; Acumatica's AccessInfo also has BusinessDate and BranchID.
    /// </summary>
    [Serializable]
    [PXCacheName("Access Info")]
    public class AccessInfo : IBqlTable
    {
        [PXString(256, IsUnicode = true)]
        public virtual string UserName { get; set; }
        public abstract class userName : BqlString.Field<userName> { }
    }
}
