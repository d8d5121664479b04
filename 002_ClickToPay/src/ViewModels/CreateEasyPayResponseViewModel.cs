namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing the response for a request to create an EasyPAY-Express
    /// </summary>
    public class CreateEasyPayResponseViewModel : BaseResponseViewModel
    {
        /// <summary>
        /// The path to the Click-To-Pay page from which the GUID may be extracted after the Click-To-Pay page loads
        /// </summary>
        public string RelativeLink { get; set; }

        /// <summary>
        /// The poll token to be used to check on status of the GUID on the Click-To-Pay page/>
        /// </summary>
        public string PollToken { get; set; }
    }
}
