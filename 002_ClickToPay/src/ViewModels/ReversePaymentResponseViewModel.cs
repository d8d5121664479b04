namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing the response to a request to reverse a deposited credit payment
    /// </summary>
    public class ReversePaymentResponseViewModel : BaseResponseViewModel
    {
    }
}
