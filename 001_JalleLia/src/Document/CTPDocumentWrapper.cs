/*
 * Base class for wrapping a business document of type T for ClickToPay. Derived classes supply the
 * keys, the customer and the Info snapshot. This class turns AR adjustments into payment records
 * and fills new adjustments from a ClickToPay payment. GetC2PPayments reads ARAdjust rows whose
 * adjusted side matches RefNbr and DocType, and ApplyC2PPaymentHelper writes those same two keys,
 * so a derived class must return stable values from both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PX.Data;
using PX.Objects.AR;

namespace JalleLia.Document
{
    public abstract class CTPDocumentWrapper<T> : ICTPDocumentWrapper
    {
        public T Document { get; set; }
        public abstract CTPDocumentInformation Info { get; }

        #region ICTPDocumentWrapper

        public abstract int CustomerId { get; }
        public abstract string DocType { get; }
        public abstract string RefNbr { get; }

        public abstract IEnumerable<CTPPayment> C2PPayments { get; }
        public abstract void ApplyC2PPayment(CTPPayment ctpPayment, ARPayment arPayment, Func<ARAdjust> createAdjustment);

        #endregion

        protected ICTPPaymentCreator CtpPaymentCreator { get; set; }

        /// <summary>
        /// A null creator throws ArgumentNullException; the document itself is stored without a
        /// check.
        /// </summary>
        protected CTPDocumentWrapper(T document, ICTPPaymentCreator ctpPaymentCreator)
        {
            Document = document;
            CtpPaymentCreator =
                ctpPaymentCreator ??
                throw new ArgumentNullException(nameof(ctpPaymentCreator));
        }

        /// <summary>
        /// Each matching adjustment becomes one payment whose PaymentId is left unset. A null
        /// StatementDate becomes DateTime.MinValue. A null AdjAmt throws when .Value is read,
        /// because Debug.Assert only runs in debug builds.
        /// </summary>
        protected List<CTPPayment> GetC2PPayments(PXGraph graph)
        {
            var result = new List<CTPPayment>();
            var adjustments = new PXSelect<ARAdjust,
                Where<
                    ARAdjust.adjdRefNbr, Equal<Required<ARAdjust.adjdRefNbr>>,
                    And<ARAdjust.adjdDocType, Equal<Required<ARAdjust.adjdDocType>>>>>(graph)
                .Select(RefNbr, DocType);

            foreach (ARAdjust adj in adjustments)
            {
                System.Diagnostics.Debug.Assert(adj.AdjAmt != null, "adj.AdjAmt != null");
                result.Add(new CTPPayment { Amount = adj.AdjAmt.Value, Timestamp = adj.StatementDate.GetValueOrDefault() });
            }

            return result;
        }

        /// <summary>
        /// Links adj to this document as the adjusted side and to arPayment as the adjusting side,
        /// then copies the amount and timestamp; it only sets fields and does not insert adj into
        /// any cache.
        /// </summary>
        protected void ApplyC2PPaymentHelper(CTPPayment ctpPayment, ARPayment arPayment, ARAdjust adj)
        {
            adj.AdjdDocType = DocType;
            adj.AdjdRefNbr = RefNbr;
            adj.AdjgDocType = arPayment.DocType;
            adj.AdjgRefNbr = arPayment.RefNbr;
            adj.AdjAmt = ctpPayment.Amount;
            adj.StatementDate = ctpPayment.Timestamp;
        }
    }
}
