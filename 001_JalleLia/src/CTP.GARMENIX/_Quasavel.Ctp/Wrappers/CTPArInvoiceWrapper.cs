using System;
using System.Collections.Generic;
using System.Linq;
using PX.Data;
using PX.Objects.AR;
using PX.Objects.IN;
using Info = JalleLia.Document.CTPDocumentInformation;

namespace JalleLia.Document.Wrappers
{
    public partial class CTPArInvoiceWrapper : CTPDocumentWrapper<ARInvoice>
    {
        public CTPArInvoiceWrapper(ARInvoice document, ICTPPaymentCreator ctpPaymentCreator, ARInvoiceEntry graph)
            : base(document, ctpPaymentCreator)
        {
            Graph = graph;
        }

        protected ARInvoiceEntry Graph { get; set; }

        private Info _Info;

        public override Info Info => _Info ?? (_Info = InitializeInfo());

        public class CtpContactName
        {
            public string FirstName { get; set; }
            public string LastName { get; set; }
        }

        public static CtpContactName ParseFullName(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
                return new CtpContactName { FirstName = "", LastName = "" };

            var s = fullName.Split(' ');
            if (s.Length < 2)
                return new CtpContactName { FirstName = s.First(), LastName = "" };

            var name = new CtpContactName { LastName = s.Last() };
            name.FirstName = fullName.Replace(name.LastName, " ").Trim();
            return name;
        }

        #region ICTPDocumentWrapper

        public override string DocType => Document.DocType;
        public override string RefNbr => Document.RefNbr;

        public override int CustomerId
        {
            get
            {
                System.Diagnostics.Debug.Assert(Document.CustomerID != null, "Document.CustomerID != null");
                return Document.CustomerID.Value;
            }
        }

        public override IEnumerable<CTPPayment> C2PPayments => GetC2PPayments(Graph);

        public override void ApplyC2PPayment(CTPPayment ctpPayment, ARPayment arPayment, Func<ARAdjust> createAdjust)
        {
            var adj = createAdjust();
            ApplyC2PPaymentHelper(ctpPayment, arPayment, adj);
        }

        #endregion

        public override int GetHashCode()
        {
            var hash = 13;
            hash = (hash * 7) + CustomerId.GetHashCode();
            hash = (hash * 7) + (RefNbr?.GetHashCode() ?? 0);
            hash = (hash * 7) + Info.Amount.GetHashCode();
            hash = (hash * 7) + (Info.CustomerCode?.GetHashCode() ?? 0);
            hash = (hash * 7) + (Info.PoNumber?.GetHashCode() ?? 0);
            foreach (var i in Info.LineItems)
            {
                hash = (hash * 7) + (i.Sku?.GetHashCode() ?? 0);
                hash = (hash * 7) + i.Quantity.GetHashCode();
                hash = (hash * 7) + i.UnitPrice.GetHashCode();
                hash = (hash * 7) + (i.ErpItemCode?.GetHashCode() ?? 0);
            }
            return hash;
        }
    }
}
