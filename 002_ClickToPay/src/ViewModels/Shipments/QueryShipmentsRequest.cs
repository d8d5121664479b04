
/*
 * Request naming, by its Guid, the document whose shipments are queried.
 */
namespace Zaldetia.ClickToPay.Api.Client.ViewModels.Shipments
{
    public class QueryShipmentsRequest : BaseRequestViewModel
    {
        /// <summary>
        /// Document Guid
        /// </summary>
        public string DocumentId { get; set; }
    }
}
