using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing the request for creating an EasyPAY-Express
    /// </summary>
    [XmlRoot(ElementName = "Request")]
    public class CreateEasyPayRequestViewModel : BaseRequestViewModel
    {
        /// <summary>
        /// Both fields only ever hold upper-cased text, since the setters are their only writers.
        /// </summary>
        private string _companyId;
        private string _customerId;

        /// <summary>
        /// The ZALDETIA 4-character code of the company this payment is for
        /// </summary>
        public string CompanyId
        {
            get => _companyId;
            // ToUpper uses the current culture's casing rules. Setting null throws
            // NullReferenceException rather than storing null.
            set => _companyId = value.ToUpper();
        }

        /// <summary>
        /// The SOleMANAGER Security Customer ID (cust_id column on tbl_cc_customers) that this payment will be associated with
        /// </summary>
        public string CustomerId
        {
            get => _customerId;
            // Casing matches CompanyId, so "cust01" becomes "CUST01".
            set => _customerId = value.ToUpper();
        }

        /// <summary>
        /// Body of step 1 in the Express Link process with GARMENIX
        /// </summary>
        public string GarmenixStep1BodyXml { get; set; }
    }
}
