using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing a request for an invoice's unique identifier
    /// </summary>
    [XmlRoot(ElementName = "Request")]
    public class GetInvoiceCodeRequestViewModel : BaseRequestViewModel
    {
        /// <summary>
        /// DeleteInvoiceRequestViewModel derives from this class, so it inherits the same
        /// upper-casing.
        /// </summary>
        private string _companyId;
        private string _customerId;

        /// <summary>
        /// The 4-character code of the company that the invoice belongs to
        /// </summary>
        public string CompanyId
        {
            get => _companyId;
            // A null assignment throws NullReferenceException. "abcd" is kept as "ABCD".
            set => _companyId = value.ToUpper();
        }

        /// <summary>
        /// The 20-character ID of the customer that the invoice belongs to
        /// </summary>
        public string CustomerId
        {
            get => _customerId;
            // InvoiceId, unlike the two IDs, keeps its original case.
            set => _customerId = value.ToUpper();
        }

        /// <summary>
        /// The 30-character ID of the invoice that the GUID is requested for
        // </summary>
        public string InvoiceId { get; set; }
    }
}
