/*
 * Holds everything one ClickToPay document request needs: identifying codes, amounts, dates,
 * contact data, addresses and line items. It has no behavior of its own.
 */
using System;
using System.Collections.Generic;
using Zaldetia.ClickToPay.Api.Client.ViewModels;

namespace JalleLia.Document
{
    /// <summary>
    /// Class that represents a document with imported Acumatica information. 
    /// </summary>
    public class CTPDocumentInformation
    {
        public string CompanyCode { get; set; }
        public string CustomerCode { get; set; }
        public string InvoiceCode { get; set; }
        public bool HasC2PInvoiceBeenSent { get; set; }
        public decimal Amount { get; set; }
        public string Currency { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerName { get; set; }
        public DateTime DueDate { get; set; }
        public DateTime InvoiceDate { get; set; }
        public string OrderDescription { get; set; }
        public string OrderId { get; set; }
        public string PoNumber { get; set; }
        /// <summary>
        /// ShippingAmount is nullable so that shipping can be absent, while Tax is a plain decimal
        /// that defaults to 0.
        /// </summary>
        public decimal? ShippingAmount { get; set; }
        public decimal Tax { get; set; }
        public AddressViewModel Billing { get; set; }
        public AddressViewModel Shipping { get; set; }
        public bool IsPaid { get; set; }
        /// <summary>
        /// LineItems starts as an empty list, so readers can enumerate it unless a caller assigns
        /// null.
        /// </summary>
        public IEnumerable<CTPInvoiceLineItem> LineItems { get; set; } = new List<CTPInvoiceLineItem>();
    }
}
