using System;
using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing a request to log an external payment against an invoice
    /// </summary>
    [XmlRoot(ElementName = "Request")]
    public class LogExternalPaymentRequestViewModel : BaseRequestViewModel
    {
        /// <summary>
        /// Backing fields for the two upper-cased IDs. Amount and the other members are plain
        /// auto-properties.
        /// </summary>
        private string _companyId;
        private string _customerId;

        /// <summary>
        /// The amount of the payment applied to the invoice
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// The 4-character code of the company that the invoice being paid belongs to
        /// </summary>
        public string CompanyId
        {
            get => _companyId;
            // Upper-cases on assignment, so a deserialized "ab12" reads back as "AB12". Null
            // throws NullReferenceException.
            set => _companyId = value.ToUpper();
        }

        /// <summary>
        /// The 20-character ID of the customer that the invoice being paid belongs to
        /// </summary>
        public string CustomerId
        {
            get => _customerId;
            // Same normalization as CompanyId. InvoiceId and ReferenceNumber are stored exactly as
            // given.
            set => _customerId = value.ToUpper();
        }

        /// <summary>
        /// This should always be UTC
        /// The UTC date of the payment
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// The 30-character ID of the invoice being paid
        // </summary>
        public string InvoiceId { get; set; }

        /// <summary>
        /// An external reference number for this payment
        /// </summary>
        public string ReferenceNumber { get; set; }

        /// <summary>
        /// New property. Overrides InvoiceId if present. Pass -1 for a credit. Identifies the payment being added to on Credit memos and edits to payments with multiple invoices.
        /// </summary>
        public int? PaymentId { get; set; }
    }
}
