/*
 * Extends the ClickToPay payment invoice view model with a document type string.
 */
using Zaldetia.ClickToPay.Api.Client.ViewModels;

namespace JalleLia
{
    public class PaymentInvoiceViewModelV2 : PaymentInvoiceViewModel
    {
        public string DocumentType { get; set; }

        public PaymentInvoiceViewModelV2()
        {
        }

    }
}
