namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// Request to search for Security Customers
    /// </summary>
    public class QueryCustomerRequestViewModel : BaseRequestViewModel
    {
        /// <summary>
        /// Optional 4 character SOleMANAGER company code
        /// </summary>
        public string CompanyCode { get; set; }

        /// <summary>
        /// Optional 20 character SOleMASANGER customer code
        /// </summary>
        public string CustomerCode { get; set; }
    }
}
