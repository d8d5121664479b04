// Part of the stand-in for Acumatica ERP: GL modules and batches.
using System;
using PX.Data;
using PX.Data.BQL;

namespace PX.Objects.GL
{
    public static class BatchModule
    {
        public const string GL = "GL";
        public const string AR = "AR";
        public const string AP = "AP";
        public const string CA = "CA";
        public const string IN = "IN";
        public const string SO = "SO";
        public const string PO = "PO";
        public const string EP = "EP";
        public const string PM = "PM";

        public class moduleAR : BqlString.Constant<moduleAR> { public moduleAR() : base(AR) { } }
        public class moduleEP : BqlString.Constant<moduleEP> { public moduleEP() : base(EP) { } }
        public class moduleSO : BqlString.Constant<moduleSO> { public moduleSO() : base(SO) { } }
    }

    [Serializable]
    [PXCacheName("Batch")]
    public class Batch : IBqlTable
    {
        [PXDBString(2, IsKey = true, IsFixed = true)]
        public virtual string Module { get; set; }
        public abstract class module : BqlString.Field<module> { }

        [PXDBString(15, IsKey = true, IsUnicode = true)]
        public virtual string BatchNbr { get; set; }
        public abstract class batchNbr : BqlString.Field<batchNbr> { }
    }
}
