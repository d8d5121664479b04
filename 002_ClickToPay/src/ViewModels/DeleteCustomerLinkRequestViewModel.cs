using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing a request to deactivate a customer link
    /// </summary>
    [XmlRoot(ElementName = "Request")]
    public class DeleteCustomerLinkRequestViewModel : BaseRequestViewModel
    {
        /// <summary>
        /// Written only through the upper-casing setters below.
        /// </summary>
        private string _companyId;
        private string _customerId;

        /// <summary>
        /// The CompanyId of the customer to delete
        /// </summary>
        public string CompanyId
        {
            get => _companyId;
            // Assigning null here throws, because ToUpper runs on the incoming value.
            set => _companyId = value.ToUpper();
        }

        /// <summary>
        /// The CustomerId of the customer to delete
        /// </summary>
        public string CustomerId
        {
            get => _customerId;
            // Normalized like CompanyId. Name is left as given.
            set => _customerId = value.ToUpper();
        }

        /// <summary>
        /// The Name of the customer link to delete
        /// </summary>
        public string Name { get; set; }
    }
}
