using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders
{
    [XmlRoot(ElementName = "Request")]
    public class QueryRequestVm : BaseRequestViewModel, IPagingInfo
    {
        /// <summary>
        /// The unique Global Unique Identifier (Guid) for the SO. Set by the system at creation.
        /// </summary>
        public string SoGuid { get; set; }

        /// <summary>
        /// Identifies the customer by CustomerId. This would be CustId in AE and customer_number in Magento/WC through CTP
        /// </summary>
        public string CustomerId { get; set; }

        /// <summary>
        /// Identifies the company
        /// </summary>
        public string CompanyId { get; set; }

        /// <summary>
        /// Platform generated ID of a document
        /// </summary>
        public string PlatformDocumentId { get; set; }

        /// <summary>
        /// When the Sales Order contains more than 10 Line Items, the Line Items should be returned in blocks of 10. Block Number tells you what block of LineItems is being returned.
        /// </summary>
        public int? LineItemBlockNumber { get; set; }

        /// <summary>
        /// Exposes the line-item block as the generic page number. Null passes through, leaving the
        /// page unspecified.
        /// </summary>
        int? IPagingInfo.PageNumber => LineItemBlockNumber;

        /// <summary>
        /// When the Sales Order contains more than 10 Line Items, the Line Items should be returned in blocks of 10. Block Count returns the number of Line Items included in each block.
        /// </summary>
        public int? LineItemCountPerBlock { get; set; }

        /// <summary>
        /// Exposes the line-item count per block as the generic page length. Null passes through
        /// rather than defaulting to 10.
        /// </summary>
        int? IPagingInfo.PageLength => LineItemCountPerBlock;
    }
}
