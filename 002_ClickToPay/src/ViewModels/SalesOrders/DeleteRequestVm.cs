using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders
{
    /// <summary>
    /// Identifies the sales order to delete only by its system-assigned SoGuid.
    /// </summary>
    [XmlRoot(ElementName = "Request")]
    public class DeleteRequestVm : BaseRequestViewModel
    {
        /// <summary>
        /// The unique Global Unique Identifier (Guid) for the SO. Set by the system at creation.
        /// </summary>
        public string SoGuid { get; set; }
    }
}
