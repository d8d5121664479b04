using System;
using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing a request for getting information about pending EasyPAY-Express Invoices
    /// </summary>
    [XmlRoot(ElementName = "Request")]
    public class QueryEasyPayRequestViewModel : BaseRequestViewModel
    {
        private string _companyId;
        private string _customerId;
        /// <summary>
        /// Default page size when NumItemsPerBlock is never set.
        /// </summary>
        private int _numItemsPerBlock = 50;

        /// <summary>
        /// The maximum number of items a block can issue for. Values above this will be coerced to this 
        // </summary>
        public const int MAX_NUM_ITEMS_PER_BLOCK = 100;
        /// <summary>
        /// The block number to be displayed from the set of all items matching the query
        /// </summary>
        public int BlockNumber { get; set; } = 1;

        /// <summary>
        /// If specified, the option to retrieve all or only the EasyPAY-Express actions which have not been
        /// retrieved already (defaults to TRUE). When retrieving the output from step 3, set this to FALSE
        /// </summary>
        public bool NotRetrievedOnly { get; set; }

        /// <summary>
        /// The 4-character alpha-numeric code of the company
        /// </summary>
        public string CompanyId
        {
            get => _companyId;
            // Upper-cases on set. A null value throws NullReferenceException.
            set => _companyId = value.ToUpper();
        }

        /// <summary>
        /// The 20-character alpha-numeric code of the customer
        /// </summary>
        public string CustomerId
        {
            get => _customerId;
            // Same casing rule as CompanyId.
            set => _customerId = value.ToUpper();
        }

        /// <summary>
        /// The maximum <see cref="DateTime"/> of the payment actions displayed
        /// </summary>
        public DateTime? MaxDate { get; set; }

        /// <summary>
        /// The minimum <see cref="DateTime"/> of the payment actions displayed
        /// </summary>
        public DateTime? MinDate { get; set; }

        /// <summary>
        /// The number of items per block to select for pagination
        /// The payment provider may impose paging limits also, which this value cannot exceed
        /// </summary>
        public int NumItemsPerBlock
        {
            get => _numItemsPerBlock;
            // Only the upper bound is enforced: 250 becomes 100 and 100 stays 100, but 0 or -5 are
            // stored unchanged. The cap also applies during XML deserialization, since
            // XmlSerializer goes through this setter.
            set => _numItemsPerBlock = (value > MAX_NUM_ITEMS_PER_BLOCK) ? MAX_NUM_ITEMS_PER_BLOCK : value;
        }
    }
}
