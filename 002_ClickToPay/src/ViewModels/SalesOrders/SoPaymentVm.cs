namespace Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders
{
    /// <summary>
    /// Adds the transaction type, kept as a free string, to the base payment fields.
    /// </summary>
    public class SoPaymentVm : BasePaymentViewModel
    {
        /// <summary>
        /// The type of the transaction
        /// </summary>
        public string TransactionType { get; set; }
    }
}
