using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// Request for View model for QueryCustomerLinks requests
    /// </summary>
    [XmlRoot(ElementName = "Request")]
    public class QueryCustomerLinksRequestViewModel : BaseRequestViewModel
    {
        /// <summary>
        /// Only the setters below write these, so they stay upper case.
        /// </summary>
        private string _companyId;
        private string _customerId;

        /// <summary>
        /// The Company Id the customer belongs to
        /// </summary>
        public string CompanyId
        {
            get => _companyId;
            // Null throws here, as ToUpper is called on the value.
            set => _companyId = value.ToUpper();
        }

        /// <summary>
        /// The Id of the customer
        /// </summary>
        public string CustomerId
        {
            get => _customerId;
            // Upper-cased like CompanyId.
            set => _customerId = value.ToUpper();
        }
    }
}
