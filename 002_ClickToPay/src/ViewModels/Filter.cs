using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// The filter to add to the request
    /// </summary>

    public class Filter
    {
        /// <summary>
        /// The Parameter of the filter
        /// </summary>
        public string Parameter { get; set; }
        /// <summary>
        /// Whether or not the filter is specified
        /// </summary>
        public bool? IsSpecified { get; set; } 
        /// <summary>
        /// The filter operation
        /// </summary>
        public FilterOperation Operation { get; set; }
        /// <summary>
        /// The reference value of the filter
        /// </summary>
        public string ReferenceValue { get; set; }
        /// <summary>
        /// Enumerates the relational operations used for applying a filter through LINQ
        /// </summary>
        public enum FilterOperation
        {
            /// <summary>
            /// Represents an equality operation
            /// </summary>
            EqualTo = 0,
            /// <summary>
            /// Represents an inequality operation
            /// </summary>
            NotEqualTo = 1,
            /// <summary>
            /// Represents a strict comparison greater than operation
            /// </summary>
            GreaterThan = 2,
            /// <summary>
            /// Represents a strict comparison less than operation
            /// </summary>
            LessThan = 3,
            /// <summary>
            /// Represents a comparison greater than or equal to (not strict) operation
            /// </summary>
            GreaterThanEqualTo = 4,
            /// <summary>
            /// Represents a comparison less than or equal to (not strict) operation
            /// </summary>
            LessThanEqualTo = 5
        }
    }
}
