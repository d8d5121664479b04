using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders
{
    /// <summary>
    /// Amount is not nullable, so an omitted refund amount is sent as 0 rather than left out.
    /// </summary>
    [XmlRoot(ElementName = "Request")]
    public class RefundRequestVm : BaseRequestViewModel
    {
        /// <summary>
        /// The unique Global Unique Identifier (Guid) for the SO. Set by the system at creation.
        /// </summary>
        public string SoGuid { get; set; }

        /// <summary>
        /// The amount to refund
        /// </summary>
        public decimal Amount { get; set; }
    }
}
