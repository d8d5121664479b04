using System;
using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// View model for AddCustomerLink requests
    /// </summary>
    [XmlRoot(ElementName = "Request")]
    public class AddCustomerLinkRequestViewModel : BaseRequestViewModel
    {
        /// <summary>
        /// Backing fields hold the upper-cased values written by the setters below.
        /// </summary>
        private string _companyId;
        private string _customerId;

        /// <summary>
        /// The CompanyId of the link target
        /// </summary>
        public string CompanyId
        {
            get => _companyId;
            // Upper-cases on every set, including XML deserialization, so "ab12" is stored as
            // "AB12". A null value throws NullReferenceException.
            set => _companyId = value.ToUpper();
        }

        /// <summary>
        /// The CustomerID of the link target
        /// </summary>
        public string CustomerId
        {
            get => _customerId;
            // Same rule as CompanyId, so both IDs reach the server in one case.
            set => _customerId = value.ToUpper();
        }

        /// <summary>
        /// A display name for the link
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Date/time when the link expires by default
        /// </summary>
        public DateTime? Expiration { get; set; }

        /// <summary>
        /// An additional password required to access the link
        /// </summary>
        public string Password { get; set; } = null;
    }
}
