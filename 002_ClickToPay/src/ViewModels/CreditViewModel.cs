using System;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing information about a credit posted to an invoice
    /// </summary>
    public class CreditViewModel
    {
        /// <summary>
        /// The UTC time that the credit was posted
        /// </summary>
        public DateTime TimeUtc { get; set; }

        /// <summary>
        /// The amount of the credit
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// The ERP reference number associated with the credit
        /// </summary>
        public string ReferenceNumber { get; set; }

        /// <summary>
        /// The unique identifier of the credit
        /// </summary>
        public long Id { get; set; }
    }
}
