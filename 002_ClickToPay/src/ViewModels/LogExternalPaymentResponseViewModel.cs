namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing a response for a request to log an external payment against an invoice
    /// </summary>
    public class LogExternalPaymentResponseViewModel : BaseResponseViewModel
    {
        /// <summary>
        /// Whether or not the invoice is paid, as determined by the <see cref="OutstandingAmount"/> being less than or equal to $0 (zero dollars)
        /// </summary>
        public bool IsPaid => OutstandingAmount <= decimal.Zero;

        /// <summary>
        /// The amount left on the invoice that the payment was logged against that has not been paid
        /// A negative <see cref="OutstandingAmount"/> means that the invoice has been overpaid or paid in full with a discount to the tbl_cc_payments entitiy
        /// </summary>
        public decimal OutstandingAmount { get; set; }

        /// <summary>
        /// ID of the payment being returned
        /// </summary>
        public string Id { get; set; }
    }
}
