/*
 * Plain payment record holding an identifier, a timestamp and an amount, built from AR
 * adjustments.
 */
using System;

namespace JalleLia.Document
{
    public class CTPPayment
    {
        public string PaymentId { get; set; }
        public DateTime Timestamp { get; set; }
        public decimal Amount { get; set; }
    }
}
