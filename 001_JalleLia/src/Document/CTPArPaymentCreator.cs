/*
 * Implements ICTPPaymentCreator over an ARInvoiceEntry graph that is set once in the constructor
 * and exposed read-only.
 */
using PX.Objects.AR;

namespace JalleLia.Document
{
    public class CTPArPaymentCreator : ICTPPaymentCreator
    {
        public ARInvoiceEntry Graph { get; }

        public CTPArPaymentCreator(ARInvoiceEntry graph)
        {
            Graph = graph;
        }

        public void CreatePayment(CTPPayment ctpPayment)
        {
        }
    }
}
