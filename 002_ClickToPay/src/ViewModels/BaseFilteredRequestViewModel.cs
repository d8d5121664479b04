using System.Collections.Generic;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// View model for API requests
    /// </summary>
    public class BaseFilteredRequestViewModel : BaseRequestViewModel, IFilteredRequestViewModel
    {
        /// <summary>
        /// The collection of filters to apply to the request
        /// </summary>
        public List<Filter> Filters { get; set; }
    }
}
