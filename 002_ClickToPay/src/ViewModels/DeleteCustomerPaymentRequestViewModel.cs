namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing a request to delete a customer's payment
    /// </summary>
    public class DeleteCustomerPaymentRequestViewModel : BaseRequestViewModel
    {
        /// <summary>
        /// The customer's tbl_auth_customers.ID
        /// </summary>
        public string CustomerGuid { get; set; }

        /// <summary>
        /// The payment method's tbl_cc_vault.ID
        /// </summary>
        public string VaultId { get; set; }

        /// <summary>
        /// The payment method's tbl_cc_billing.ID
        /// </summary>
        public string BillingId { get; set; }
    }
}
