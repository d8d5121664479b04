using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing a request for getting information and payment/credit history for an invoice
    /// </summary>
    [XmlRoot(ElementName = "Request")]
    public class QueryPaymentsRequestViewModel : BaseFilteredRequestViewModel
    {
        /// <summary>
        /// CompanyId and CustomerId are uppercased on assignment, and null passes through
        /// unchanged.
        /// </summary>
        private string _companyId;
        private string _customerId;
        /// <summary>
        /// The default of 50 is used when NumItemsPerBlock is never assigned. It is already under
        /// the cap.
        /// </summary>
        private int _numItemsPerBlock = 50;

        /// <summary>
        /// The maximum number of items a block can retrun. Values above this will be coerced to this 
        // </summary>
        public const int MAX_NUM_ITEMS_PER_BLOCK = 100;

        /// <summary>
        /// The block number to be displayed from the set of all items matching the query
        /// </summary>
        public int BlockNumber { get; set; } = 1;
        /// <summary>
        /// The 4-character alpha-numeric code of the company
        /// </summary>
        public string CompanyId
        {
            get => _companyId;
            set => _companyId = value?.ToUpper();
        }

        /// <summary>
        /// The 20-character alpha-numeric code of the customer that the invoice being queried belongs to
        /// </summary>
        public string CustomerId
        {
            get => _customerId;
            set => _customerId = value?.ToUpper();
        }

        /// <summary>
        /// The maximum <see cref="DateTime"/> of the payments displayed
        /// </summary>
        public DateTime? MaxDate { get; set; }

        /// <summary>
        /// The minimum <see cref="DateTime"/> of the payments displayed
        /// </summary>
        public DateTime? MinDate { get; set; }

        /// <summary>
        /// If specified, the option to retrieve all or only the payments which have not been marked as retrieved already (defaults to TRUE)
        /// </summary>
        public bool NotRetrievedOnly { get; set; }

        /// <summary>
        /// The number of items per block to select for pagination
        /// The payment provider may impose paging limits also, which this value cannot exceed
        /// </summary>
        public int NumItemsPerBlock
        {
            get => _numItemsPerBlock;
            // Only the upper bound is enforced. For example, 250 is stored as 100, while 0 or
            // negative values are stored as given. The provider may also apply a lower limit of
            // its own.
            set => _numItemsPerBlock = (value > MAX_NUM_ITEMS_PER_BLOCK) ? MAX_NUM_ITEMS_PER_BLOCK : value;
        }

        /// <summary>
        /// The collection of payment identifiers to return payments for
        /// </summary>
        public List<long> PaymentIds { get; set; } = new List<long>();
    }
}
