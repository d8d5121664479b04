using System;
using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing the base of a response to an API method
    /// </summary>
    [XmlInclude(typeof(QueryInvoiceResponseViewModel))]
    [XmlInclude(typeof(CreateInvoiceResponseViewModel))]
    [XmlInclude(typeof(LogExternalPaymentResponseViewModel))]
    [XmlInclude(typeof(QueryPaymentsResponseViewModel))]
    [XmlInclude(typeof(QueryInvoicePaymentsResponseViewModel))]
    [XmlInclude(typeof(QueryDocumentPaymentsResponseViewModel))]
    [XmlInclude(typeof(UpdateInvoiceResponseViewModel))]
    [XmlInclude(typeof(GetInvoiceCodeResponseViewModel))]
    [XmlInclude(typeof(AreFeesEnabledResponseViewModel))]
    [XmlRoot(ElementName = "Response")]
    public class BaseResponseViewModel
    {
        /// <summary>
        /// The human readable description of whatever error occured
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// The primary status code of the response, which indicates the general state of response along with more detailed secondary and tertiary codes
        /// </summary>
        public decimal StatusCode { get; set; } = StatusCodes.Success;

        /// <summary>
        /// The general state of the response, obtained by taking the floor of the quotient of <see cref="StatusCode"/> / 10,000
        /// </summary>
        public int StatusClassCode => (int)Math.Floor(StatusCode / 10000);

        /// <summary>
        /// The Id of the stored exception that can be found in ElmahDump
        /// </summary>
        public string ExceptionId { get; set; }
    }
}
