using System.Collections.Generic;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels.Documents
{
    /// <summary>
    /// Documents arrive in blocks of fixed size; keep requesting blocks until IsEndOfSet is true.
    /// </summary>
    public class ListDocumentsResponseViewModel : BaseResponseViewModel
    {
        /// <summary>
        /// NumItemsPerBlock mirrors this and has no setter, so a deserializer cannot change it and
        /// it always reads 100.
        /// </summary>
        public const int NUM_ITEMS_PER_BLOCK = 100;

        /// <summary>
        /// Collection of Invoice Documents
        /// </summary>
        public List<ListDocumentsDocument> Documents { get; set; }

        /// <summary>
        /// The current block of results being returned
        /// </summary>
        public int BlockNumber { get; set; }

        /// <summary>
        /// The number of items in each block. This value is fixed.
        /// </summary>
        public int NumItemsPerBlock => NUM_ITEMS_PER_BLOCK;

        /// <summary>
        /// Identifies the last block being returned
        /// </summary>
        public bool IsEndOfSet { get; set; }
    }
}
