using System.Collections.Generic;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing a response for getting information about pending EasyPAY-Express Invoices
    /// </summary>
    public class QueryEasyPayResponseViewModel : BaseResponseViewModel
    {
        /// <summary>
        /// The block number to be displayed from the set of all items matching the query
        /// </summary>
        public int BlockNumber { get; set; }

        /// <summary>
        /// Whether or not the block being displayed is the last available in the set of all items matching the query
        /// </summary>
        public bool IsEndOfSet { get; set; }

        /// <summary>
        /// The number of items per block to select for pagination
        /// The payment provider may impose paging limits also, which this value cannot exceed
        /// </summary>
        public int NumItemsPerBlock { get; set; }

        /// <summary>
        /// The collection of EasyPAY-Exprss that match the query
        /// </summary>
        public List<EasyPayViewModel> EasyPays { get; set; }
    }
}
