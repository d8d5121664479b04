namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// Request for Security Customer information
    /// </summary>
    public class CustomerRequestViewModel : BaseRequestViewModel
    {
        /// <summary>
        /// The unique ID (guid) of the customer record to return
        /// </summary>
        public string Guid { get; set; }
    }
}
