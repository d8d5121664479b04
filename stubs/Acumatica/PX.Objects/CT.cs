// Part of the stand-in for Acumatica ERP: CT contracts.
using System;
using PX.Data;
using PX.Data.BQL;
using PX.Objects.AR;

namespace PX.Objects.CT
{
    [Serializable]
    [PXCacheName("Contract")]
    public class Contract : IBqlTable
    {
        [PXDBIdentity(IsKey = true)]
        public virtual int? ContractID { get; set; }
        public abstract class contractID : BqlInt.Field<contractID> { }

        [PXDBString(30, IsUnicode = true)]
        [PXUIField(DisplayName = "Contract ID")]
        public virtual string ContractCD { get; set; }
        public abstract class contractCD : BqlString.Field<contractCD> { }
    }

    public class ContractMaint : PXGraph<ContractMaint, Contract>
    {
        public PXSelect<Contract> Contracts;
        // The invoices billed for the contract.
        public PXSelect<ARInvoice, Where<ARInvoice.projectID, Equal<Current<Contract.contractID>>>> Invoices;
    }
}
