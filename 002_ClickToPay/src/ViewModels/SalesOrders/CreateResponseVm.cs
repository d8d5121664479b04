using System;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders
{
    /// <summary>
    /// Returned after creating a sales order. SoGuid and CustomerGuid are assigned by the system;
    /// LastUpdated reads DateTime.MinValue if absent.
    /// </summary>
    public class CreateResponseVm : BaseResponseViewModel
    {
        /// <summary>
        /// The unique Global Unique Identifier (Guid) for the SO. Set by the system at creation.
        /// </summary>
        public string SoGuid { get; set; }

        /// <summary>
        /// The unique Global Unique Identifier (Guid) for the Customer. Set by the system at creation.
        /// </summary>
        public string CustomerGuid { get; set; }

        /// <summary>
        /// The last time this order was successfully updated
        /// </summary>
        public DateTime LastUpdated { get; set; }
    }
}
