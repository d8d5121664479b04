using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels.Documents
{
    /// <summary>
    /// Serialized under the root element "Request". BlockNumber counts from 1, so leaving it unset
    /// returns the first block.
    /// </summary>
    [XmlRoot(ElementName = "Request")]
    public class ListDocumentsRequestViewModel : BaseFilteredRequestViewModel
    {
        /// <summary>
        /// The company
        /// </summary>
        public string CompanyId { get; set; }

        /// <summary>
        /// The optional customer
        /// </summary>
        public string CustomerId { get; set; }

        /// <summary>
        /// The block of results to return
        /// </summary>
        public int BlockNumber { get; set; } = 1;
    }
}
