/*
 * Carries one document's type, identifier and ClickToPay invoice number as plain properties.
 */
namespace JalleLia
{
    public class CTPInvoiceNumber
    {
        public string DocumentType { get; set; }
        public string DocumentIdentifier { get; set; }
        public string C2PInvoiceNumber { get; set; }
    }
}
