using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// View model for follow doc requests
    /// </summary>
    [XmlRoot(ElementName = "Request")]
    public class FollowDocumentRequestViewModel : BaseRequestViewModel
    {
        /// <summary>
        /// ErpId of Target follow doc
        /// </summary>
        public string Target { get; set; }

        /// <summary>
        /// ErpId of Source follow doc
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Whether or not the follow doc should replace the existing document on reprocess
        /// </summary>
        public bool ReplaceExisting { get; set; } = false;
    }
}
