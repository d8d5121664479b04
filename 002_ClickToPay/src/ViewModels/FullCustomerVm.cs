using Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// Comprehensive security customer view model
    /// </summary>
    public class FullCustomerVm : CustomerVm
    {
        /// <summary>
        /// 4 character SOleMANAGER company code
        /// </summary>
        public string CompanyCode { get; set; }

        /// <summary>
        /// Customer name
        /// </summary>
        public new string Name { get; set; }

        /// <summary>
        /// Default billing/remittance address
        /// </summary>
        public AddressViewModel Billing { get; set; }
    }
}
