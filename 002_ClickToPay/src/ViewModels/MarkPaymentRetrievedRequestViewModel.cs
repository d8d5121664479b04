using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing a request to mark a payment retrieved
    /// </summary>
    [XmlRoot(ElementName = "Request")]
    public class MarkPaymentRetrievedRequestViewModel : BaseRequestViewModel
    {
        /// <summary>
        /// The id of the payment to mark as retrieved
        /// </summary>
        public long Id { get; set; }
    }
}
