namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing the documents that a payment is being applied to
    /// </summary
    public class PaymentDocumentViewModel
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
        /// Amount of the payment applied to this document
        /// </summary>
        public decimal Applied { get; set; }

        /// <summary>
        /// The 30-character ID of the document being paid
        // </summary>
        public string DocumentId { get; set; }

        /// <summary>
        /// The remaining balance of this document after the payment applied
        /// </summary>
        public decimal RemainingBalance { get; set; }

        /// <summary>
        /// The document type
        /// </summary>
        public string DocumentType { get; set; }
    }
}
