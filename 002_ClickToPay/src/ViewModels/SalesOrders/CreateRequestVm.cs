using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders
{
    /// <summary>
    /// Takes its sales-order fields from SoStructure rather than BaseRequestViewModel, so it
    /// implements IRequestViewModel directly and declares its own ApiKey.
    /// </summary>
    [XmlRoot(ElementName = "Request")]
    public class CreateRequestVm : SoStructure, IRequestViewModel
    {
        /// <summary>
        /// API Key assigned by Click to Pay Team. Use for additional security and bypasses the need for a signature
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// This is data the ERP sets that is used by ERP aware Display Tasks. Currently this includes ERP specific locale data.
        /// </summary>
        public ErpMetaData ErpMetaData { get; set; }
    }
}
