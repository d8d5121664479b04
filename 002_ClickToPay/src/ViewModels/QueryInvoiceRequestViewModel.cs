using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing a request for getting information and payment/credit history for an invoice
    /// </summary>
    [XmlRoot(ElementName = "Request")]
    public class QueryInvoiceRequestViewModel : BaseRequestViewModel
    {
        /// <summary>
        /// Both IDs are stored upper case. InvoiceId is not normalized.
        /// </summary>
        private string _companyId;
        private string _customerId;

        /// <summary>
        /// The 4-character code of the company that the invoice being queried belongs to
        /// </summary>
        public string CompanyId
        {
            get => _companyId;
            // Upper-cases on set, so "abcd" becomes "ABCD". A null value throws.
            set => _companyId = value.ToUpper();
        }

        /// <summary>
        /// The 20-character ID of the customer that the invoice being queried belongs to
        /// </summary>
        public string CustomerId
        {
            get => _customerId;
            // Normalized the same way as CompanyId.
            set => _customerId = value.ToUpper();
        }

        /// <summary>
        /// The 30-character ID of the invoice being queried
        // </summary>
        public string InvoiceId { get; set; }
    }
}
