using System.Collections.Generic;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// The response for AddCustomerLinks
    /// </summary>
    public class AddCustomerLinkResponseViewModel : BaseResponseViewModel
    {
        /// <summary>
        /// Collection of customer links created for the given customer ID, which may have resulted in a merger and thus multiple links
        /// </summary>
        public List<CustomerLinkResponseViewModel> CustomerLinks { get; set; }
    }
}
