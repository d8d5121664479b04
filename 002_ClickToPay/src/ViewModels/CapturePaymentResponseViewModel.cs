namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing the response to a request to capture a deposited credit payment
    /// </summary>
    public class CapturePaymentResponseViewModel : BaseResponseViewModel
    {
    }
}
