namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing the invoices that a payment is being applied to
    /// </summary
    public class PaymentInvoiceViewModel
    {
        /// <summary>
        /// The amount of the invoice being paid
        /// </summary>
        public decimal Amount { get; set; }
        /// <summary>
        /// A dollar amount discount applied to this payment, if any
        /// </summary>
        public decimal? Discount { get; set; }

        /// <summary>
        /// A surcharge applied to the payment, if any
        /// </summary>
        public decimal? Surcharge { get; set; }

        /// <summary>
        /// Amount of the payment applied to this invoice
        /// </summary>
        public decimal Applied { get; set; }

        /// <summary>
        /// The 30-character ID of the invoice being paid
        // </summary>
        public string InvoiceId { get; set; }

        /// <summary>
        /// The remaining balance of this invoice after the payment applied
        /// </summary>
        public decimal RemainingBalance { get; set; }
    }
}
