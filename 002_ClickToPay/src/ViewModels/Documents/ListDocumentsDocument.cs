using System;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels.Documents
{
    /// <summary>
    /// Summary row of one listed document. LastPaymentDate is null when nothing has been paid,
    /// while LastUpdated is non-nullable and reads DateTime.MinValue if absent. With Amount 100.00
    /// and 40.00 paid, OutstandingBalance is 60.00.
    /// </summary>
    public class ListDocumentsDocument
    {
        /// <summary>
        /// The total amount of the document
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// The company
        /// </summary>
        public string CompanyId { get; set; }

        /// <summary>
        /// The optional customer
        /// </summary>
        public string CustomerId { get; set; }

        /// <summary>
        /// The unique GUID of the document (most typically an SoGuid)
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// The date of the last payment made to the document
        /// </summary>
        public DateTime? LastPaymentDate { get; set; }

        /// <summary>
        /// The date the document was last updated
        /// </summary>
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// The number of line items on the document
        /// </summary>
        public int LineItems { get; set; }

        /// <summary>
        /// The document number
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// The outstanding balance on the document
        /// </summary>
        public decimal OutstandingBalance { get; set; }
    }
}
