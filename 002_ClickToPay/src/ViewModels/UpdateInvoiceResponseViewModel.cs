using System;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing the response for a request to create or update an invoice
    /// </summary>
    public class UpdateInvoiceResponseViewModel : BaseResponseViewModel
    {
        /// <summary>
        /// The unique code given to the invoice by which its ClickToPay link can be formed
        /// </summary>
        public string ClickToPayLinkCode { get; set; }

        /// <summary>
        /// The unique identifier of the invoice document
        /// </summary>
        public string Guid { get; set; }
    }
}
