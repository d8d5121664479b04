using System.Collections.Generic;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders
{
    /// <summary>
    /// PaymentMethods starts as an empty list rather than null, so callers can add to it directly.
    /// Source is used for tracking and need not match the posting platform.
    /// </summary>
    public class PlatformVm
    {
        /// <summary>
        /// The unique identifier of the platform that is posting the order.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The Company Code within Connect+
        /// </summary>
        public string CompanyId { get; set; }

        /// <summary>
        /// Platform type. Connect+, WooCommerce, etc.Note: This does not have to be the actual platform you are posting SO from. This is used primarily for tracking purposes.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// List of payment method to be enabled for this transaction.
        /// </summary>
        public List<PlatformPaymentMethodVm> PaymentMethods { get; set; } = new List<PlatformPaymentMethodVm>();
    }
}
