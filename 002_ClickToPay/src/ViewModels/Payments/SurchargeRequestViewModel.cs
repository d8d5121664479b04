
namespace Zaldetia.ClickToPay.Api.Client.ViewModels.Payments
{
    /// <summary>
    /// Request carrying a gateway-specific company code, which may differ from the company ID used
    /// elsewhere.
    /// </summary>
    public class SurchargeRequestViewModel : BaseRequestViewModel
    {
        /// <summary>
        /// The gateway (different processors) specific company Id. This can efficitively be the same as CompanyId. But
        /// this will give the client the opportunity to pass this value in, if for any reason the companyid is different
        /// from the merchanid associated with each gateway account.
        /// </summary>
        public string CompanyCode { get; set; }
    }
}
