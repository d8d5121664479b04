namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// Request to create a new security customer
    /// </summary>
    public class CreateCustomerRequestViewModel : BaseRequestViewModel
    {
        /// <summary>
        /// The customer object to create
        /// </summary>
        public FullCustomerVm Customer { get; set; }
    }

    /// <summary>
    /// Response containing the created security customer
    /// </summary>
    public class CustomerResponseViewModel : BaseResponseViewModel
    {
        /// <summary>
        /// The returned Security Customer
        /// </summary>
        public FullCustomerVm Customer { get; set; }
    }
}
