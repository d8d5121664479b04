namespace Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders
{
    /// <summary>
    /// PaymentType is free text, so values outside any enum still round-trip intact.
    /// </summary>
    public class PlatformPaymentMethodVm
    {
        /// <summary>
        /// The payment class (CREDIT_CARD, BANK_ACCOUNT, FEE)
        /// </summary>
        public PaymentClass PaymentClass { get; set; }

        /// <summary>
        /// The detailed payment type specified as a string. Kept as a string to support unknown payment types.
        /// </summary>
        public string PaymentType { get; set; }
    }
}
