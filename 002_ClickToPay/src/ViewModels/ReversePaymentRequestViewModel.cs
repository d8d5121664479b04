using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing a request to reverse a payment
    /// </summary>
    [XmlRoot(ElementName = "Request")]
    public class ReversePaymentRequestViewModel : BaseRequestViewModel
    {
        /// <summary>
        /// The id of the payment to reverse
        /// </summary>
        public long Id { get; set; }
    }
}
