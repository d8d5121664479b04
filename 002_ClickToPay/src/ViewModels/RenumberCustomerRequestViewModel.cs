using System;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// View model for renumnberCustomer requests
    /// </summary>
    public class RenumberCustomerRequestViewModel : BaseRequestViewModel
    {
        /// <summary>
        /// Unique id of the ZALDETIA_CUST_ID
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// 4 character SoleMANAGER Company Code
        /// </summary>
        public string CompanyCode { get; set; }

        /// <summary>
        /// New new of the ERP number
        /// </summary>
        public string ErpId { get; set; }

        /// <summary>
        /// New new of the Platform number
        /// </summary>
        public string PlatformId { get; set; }
    }
}
