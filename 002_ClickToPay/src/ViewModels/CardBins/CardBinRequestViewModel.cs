using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels.CardBins
{
    /// <summary>
    /// XmlSerializer writes this as a Request root element, not under the class name.
    /// </summary>
    [XmlRootAttribute(ElementName = "Request")]
    public class CardBinRequestViewModel
    {
        /// <summary>
        /// The first 8 digits of the credit card number
        /// </summary>
        public string Bin { get; set; }
    }
}
