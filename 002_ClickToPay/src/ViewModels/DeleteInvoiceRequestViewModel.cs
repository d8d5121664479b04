using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing a request to delete an invoice
    /// </summary>
    [XmlRoot(ElementName = "Request")]
    public class DeleteInvoiceRequestViewModel : GetInvoiceCodeRequestViewModel
    {
    }
}
