namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing the response for a request to create an invoice's unique identifier
    /// </summary>
    public class GetInvoiceCodeResponseViewModel : BaseResponseViewModel
    {
        /// <summary>
        /// The unique identifier of the invoice
        /// </summary>
        public string ClickToPayLinkCode { get; set; }
    }
}
