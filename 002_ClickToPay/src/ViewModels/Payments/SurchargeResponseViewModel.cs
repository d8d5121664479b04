namespace Zaldetia.ClickToPay.Api.Client.ViewModels.Payments
{
    /// <summary>
    /// SurchargeRate is a percentage, not a fraction: 3.5 on a 100.00 charge adds 3.50.
    /// </summary>
    public class SurchargeResponseViewModel : BaseResponseViewModel
    {
        /// <summary>
        /// Surcharge Rate as a percentage.
        /// </summary>
        public decimal SurchargeRate { get; set; }
    }
}
