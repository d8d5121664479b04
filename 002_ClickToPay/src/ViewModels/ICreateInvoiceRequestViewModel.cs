/*
 * Declares the settable fields of an invoice create request, so callers can fill or read one
 * through this contract instead of a concrete class.
 */
using System;
using System.Collections.Generic;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    public interface ICreateInvoiceRequestViewModel
    {
        string ApiKey { get; set; }
        /// <summary>
        /// Amount, ShippingAmount and Tax are nullable, so an unset value stays distinct from zero.
        /// </summary>
        decimal? Amount { get; set; }
        string CompanyId { get; set; }
        string Currency { get; set; }
        string CustomerName { get; set; }
        string BillingContactCompanyName { get; set; }
        string CustomerId { get; set; }
        DateTime? DueDate { get; set; }
        DateTime? InvoiceDate { get; set; }
        string InvoiceId { get; set; }
        /// <summary>
        /// Billing and Shipping both use AddressViewModel.
        /// </summary>
        AddressViewModel Billing { get; set; }
        string CustomerEmail { get; set; }
        /// <summary>
        /// Unlike the amounts, these flags can never be null.
        /// </summary>
        bool IsLevelIII { get; set; }
        string OrderId { get; set; }
        string OrderDescription { get; set; }
        string PoNumber { get; set; }
        List<CreateInvoiceRequestProductViewModel> Products { get; set; }
        string ShipFromPostal { get; set; }
        bool SendClickToPayEmail { get; set; }
        AddressViewModel Shipping { get; set; }
        decimal? ShippingAmount { get; set; }
        string SummaryCommodityCode { get; set; }
        decimal? Tax { get; set; }
    }
}
