/*
 * Adds a transaction type string to the ClickToPay payment view model.
 */
using Zaldetia.ClickToPay.Api.Client.ViewModels;
using Newtonsoft.Json;

namespace JalleLia
{
    public class PaymentViewModelV2 : PaymentViewModel
    {
        public string TransType { get; set; }
    }
}
