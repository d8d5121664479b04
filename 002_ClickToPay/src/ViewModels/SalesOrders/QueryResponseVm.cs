using System.Collections.Generic;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders
{
    /// <summary>
    /// SalesOrders has no initializer, so it is null unless assigned.
    /// </summary>
    public class QueryResponseVm : BaseResponseViewModel
    {
        /// <summary>
        /// Collection of sales orders returned
        /// </summary>
        public List<SoStructure> SalesOrders { get; set; }
    }
}
