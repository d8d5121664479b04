namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing the response for an AreFeesEnabled request
    /// </summary>
    public class AreFeesEnabledResponseViewModel : BaseResponseViewModel
    {
        /// <summary>
        /// A value indicating whether or not fees are enabled for the company
        /// </summary>
        public bool AreFeesEnabled { get; set; }
    }
}
