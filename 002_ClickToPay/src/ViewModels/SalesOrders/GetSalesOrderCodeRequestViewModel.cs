using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders
{
    [XmlRoot(ElementName = "Request")]
    public class GetSalesOrderCodeRequestViewModel : BaseRequestViewModel
    {
        /// <summary>
        /// The unique Global Unique Identifier (Guid) for the SO. Set by the system at creation.
        /// </summary>
        public string SoGuid { get; set; }

        /// <summary>
        /// Alias for <see cref="SoGuid"/>
        /// </summary>
        public string SalesOrderId
        {
            // Shares storage with SoGuid, so setting either property overwrites the other. Both
            // are public read-write, so XmlSerializer writes the value under both element names.
            get => SoGuid;
            set => SoGuid = value;
        }
    }
}
