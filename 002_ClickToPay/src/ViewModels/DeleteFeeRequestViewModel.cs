using System;
using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing the input to remove all overriden fee values for a company
    /// </summary>
    [XmlRoot(ElementName = "Request")]
    public class DeleteFeeRequestViewModel : BaseRequestViewModel
    {
        private string _companyId;
        /// <summary>
        /// The 4-character alpha-numeric code of the company
        /// </summary>
        public string CompanyId
        {
            get => _companyId;
            // Stored uppercased so codes match whatever case is typed. There is no null check, so
            // assigning null throws a NullReferenceException.
            set => _companyId = value.ToUpper();
        }
        /// <summary>
        /// The SleMANAGER PscCore.Constants.EasyPayPaymentType flags to remove fees for
        /// </summary>
        public string PaymentType { get; set; }
    }
}
