using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing a request to create or udpate an invoice
    /// </summary>
    [XmlRoot(ElementName = "Request")]
    public class UpdateInvoiceRequestViewModel : BaseRequestViewModel, ICreateInvoiceRequestViewModel
    {
        /// <summary>
        /// Backing fields let the setters upper-case company and customer IDs on assignment, so
        /// both callers and XML deserialization store normalised values.
        /// </summary>
        private string _companyId;
        private string _customerId;

        /// <summary>
        /// The total monetary amount for the invoice, exclusive of the Tax and Shipping Amount contributions
        /// </summary>
        public decimal Amount { get; set; }
        /// <summary>
        /// The interface sees Amount as nullable. Reads always give a value, and writing null
        /// through the interface stores zero (null becomes 0m).
        /// </summary>
        decimal? ICreateInvoiceRequestViewModel.Amount
        {
            get => Amount;
            set => Amount = value ?? decimal.Zero;
        }
        /// <summary>
        /// The 4-character conmpany code of the company which the invoice is for
        /// </summary>
        public string CompanyId
        {
            get => _companyId;
            // Upper-cases with the current culture and throws NullReferenceException on null,
            // unlike CustomerId, which keeps null.
            set => _companyId = value.ToUpper();
        }
        /// <summary>
        /// The 20-character customer ID of the customer that the invoice is for
        /// </summary>
        public string CustomerId
        {
            get => _customerId;
            // Null stays null, so an absent customer ID survives; "ab12" is stored as "AB12".
            set => _customerId = value?.ToUpper();
        }
        /// <summary>
        /// The new due date (optional)
        /// </summary>
        public DateTime? DueDate { get; set; }
        /// <summary>
        /// The new invoice date (optional)
        /// </summary>
        public DateTime? InvoiceDate { get; set; }
        /// <summary>
        /// The 30-character alpha-numeric invoice identifier
        // </summary>
        public string InvoiceId { get; set; }
        /// <summary>
        /// The view model containing billing address information
        /// </summary>
        public AddressViewModel Billing { get; set; }
        /// <summary>
        /// The 3-character currency code of the invoice
        /// </summary>
        public string Currency { get; set; }
        /// <summary>
        /// The unique email address of the invoice's customer (optional when EasyLink or CustomerID is user)
        /// </summary>
        public string CustomerEmail { get; set; }
        /// <summary>
        /// The name of the customer on the invoice  (optional when EasyLink or CustomerID is user)
        /// </summary>
        public string CustomerName { get; set; }
        /// <summary>
        /// The name of the company billed by the invoice, when no billing address is provided
        /// </summary>
        public string BillingContactCompanyName { get; set; }
        /// <summary>
        /// The order identifier on the invoice
        /// </summary>
        public string OrderId { get; set; }
        /// <summary>
        /// An order description to be applied to the <see cref="CompanyId">company's</see> customer invoices
        // If <see cref="OrderId">OrderId</see> is already included and parsed as a search tag,
        /// it will not add it to the search tags
        /// </summary>
        public string OrderDescription { get; set; }
        /// <summary>
        /// The purchase order number customer has assigned to the invoice
        /// </summary>
        public string PoNumber { get; set; }
        /// <summary>
        /// The products sold on the invoice, which impacts the total amount
        /// </summary>
        public List<CreateInvoiceRequestProductViewModel> Products { get; set; }
        /// <summary>
        /// Whether or not to send the Click-To-Pay email for the invoice
        /// </summary>
        public bool? SendClickToPayEmail { get; set; }
        /// <summary>
        /// Through the interface an unset value reads as false, and writing through it always
        /// leaves a non-null value.
        /// </summary>
        bool ICreateInvoiceRequestViewModel.SendClickToPayEmail
        {
            get => SendClickToPayEmail ?? false;
            set => SendClickToPayEmail = value;
        }
        /// <summary>
        /// The optional value to be checked against the client's PostalCodeSet, if not null / empty
        /// </summary>
        public string ShipFromPostal { get; set; }
        /// <summary>
        /// The view model containing shipping address information
        /// </summary>
        public AddressViewModel Shipping { get; set; }
        /// <summary>
        /// The total shipping amount of all products
        /// </summary>
        public decimal? ShippingAmount { get; set; }
        /// <summary>
        /// The NAICS code assocated with the commodities on the invoice
        /// </summary>
        public string SummaryCommodityCode { get; set; }
        /// <summary>
        /// The provincial or national tax amount for the invoice
        /// Includes the shipping tax amounts
        /// </summary>
        public decimal? Tax { get; set; }
        /// <summary>
        /// Whether or not the invoice is considered "Level III" online. 
        // Impacts vendor acceptance and interchange fees for invoice
        /// </summary>
        public bool IsLevelIII { get; set; } = false;
    }
}
