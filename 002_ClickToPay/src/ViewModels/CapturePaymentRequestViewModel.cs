using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing the request to capture a deposited credit payment
    /// </summary>
    [XmlRoot(ElementName = "Request")]
    public class CapturePaymentRequestViewModel : BaseRequestViewModel
    {
        /// <summary>
        /// The identifier of the payment to capture
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// The amount captured (hence freezing the authorized ammount
        /// </summary>
        public decimal Amount { get; set; }
    }
}
