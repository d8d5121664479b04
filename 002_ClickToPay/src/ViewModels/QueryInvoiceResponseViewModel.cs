using System;
using System.Collections.Generic;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing a response for getting information and payment/credit history for an invoice
    /// </summary>
    public class QueryInvoiceResponseViewModel : BaseResponseViewModel
    {
        /// <summary>
        /// Whether or not the invoice is paid, as determined by the <see cref="OutstandingAmount"/> being less than or equal to $0 (zero dollars)
        /// </summary>
        public bool IsPaid => OutstandingAmount <= decimal.Zero;

        /// <summary>
        /// The amount left on the invoice that the payment was logged against that has not been paid
        /// A negative <see cref="OutstandingAmount"/> means that the invoice has been overpaid or paid in full with a discount to the tbl_cc_payments entitiy
        /// </summary>
        public decimal OutstandingAmount { get; set; }

        /// <summary>
        /// The collection of payments posted to the invoice
        /// </summary>
        public List<PaymentViewModel> Payments { get; set; }

        /// <summary>
        /// The collection of credit postings to the invoice
        /// </summary>
        public List<CreditViewModel> Credits { get; set; }

        /// <summary>
        /// UTC timestamp of the last update to this invoice
        /// </summary>
        public DateTime LastUpdated { get; set; }
    }
}
