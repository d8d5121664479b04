namespace Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders
{
    /// <summary>
    /// Ordinal arithmetic for 1-based pages. A null IPagingInfo, or a missing page number or page
    /// length, means no paging.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        ///   Gets the ordinal of the first item in a given page
        /// </summary>
        /// <param name="pi">An instance of <see cref="IPagingInfo"/> or the API Contracts <see cref="QueryRequestVm"/> class</param>
        /// <returns>The ordinal position of the first item in the given page</returns>
        public static int GetPageFirstItemOrdinal(this IPagingInfo pi)
        {
            // The null-conditional reads let a null pi fall through to the unpaged result of 1.
            return GetPagingFirstOrdinal(pi?.PageNumber, pi?.PageLength);
        }

        /// <summary>
        ///   Gets the ordinal of the last item in a given page
        /// </summary>
        /// <param name="pi">An instance of <see cref="IPagingInfo"/> or the API Contracts <see cref="QueryRequestVm"/> class</param>
        /// <returns>The ordinal position of the last item in the given page</returns>
        public static int GetPageLastItemOrdinal(this IPagingInfo pi)
        {
            return GetPagingLastOrdinal(pi?.PageNumber, pi?.PageLength);
        }

        /// <summary>
        ///   Determines if a given query request has paging set or not
        /// </summary>
        /// <param name="pi">An instance of <see cref="IPagingInfo"/> or the API Contracts <see cref="QueryRequestVm"/> class</param>
        /// <returns>Gets an indicator whether paging is requested in the call</returns>
        public static bool IsPagingEnabled(this IPagingInfo pi)
        {
            return PagingIsUsed(pi?.PageNumber, pi?.PageLength);
        }

        /// <summary>
        ///   Determines if a given query request has paging set or not
        /// </summary>
        /// <param name="pageNumber">The 1-based page number of the query</param>
        /// <param name="pageSize">The size of the page to query</param>
        /// <returns>Gets an indicator whether paging is requested in the call</returns>
        internal static bool PagingIsUsed(int? pageNumber, int? pageSize)
        {
            // Both values are required, because a page number without a length cannot locate any
            // items.
            return pageNumber.HasValue && pageSize.HasValue;
        }

        /// <summary>
        ///   Gets the ordinal of the first item in a given page
        /// </summary>
        /// <param name="pageNumber">The 1-based page number used to query the data set</param>
        /// <param name="pageSize">The desired size of the page when the query was executed</param>
        /// <returns>The ordinal of the first item in the given page</returns>
        internal static int GetPagingFirstOrdinal(int? pageNumber, int? pageSize)
        {
            if (!PagingIsUsed(pageNumber, pageSize))
                return 1;

            // Page 3 of size 25 starts at (3 - 1) * 25 + 1 = 51.
            return (((int) pageNumber - 1) * (int) pageSize) + 1;
        }

        /// <summary>
        ///   Gets the ordinal of the last item in a given page
        /// </summary>
        /// <param name="pageNumber">The 1-based page number used to query the data set</param>
        /// <param name="pageSize">The desired size of the page when the query was executed</param>
        /// <returns>The ordinal of the last item in the given page</returns>
        internal static int GetPagingLastOrdinal(int? pageNumber, int? pageSize)
        {
            // Without paging the range is open-ended, so 1 to int.MaxValue covers the whole set.
            if (!PagingIsUsed(pageNumber, pageSize))
                return int.MaxValue;

            // The end is inclusive: page 3 of size 25 ends at 51 + 25 - 1 = 75.
            return GetPagingFirstOrdinal(pageNumber, pageSize) + (int) pageSize - 1;
        }
    }
}
