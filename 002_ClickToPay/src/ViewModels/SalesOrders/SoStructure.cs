using System;
using System.Collections.Generic;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders
{
    /// <summary>
    /// Full sales order. On a fresh instance, Platform, Billing, Shipping, Order, Transactions and
    /// LineItems start as empty objects, but Customer and Payments start null and must be checked.
    /// Customer is required on create. If Billing is supplied on create, it has to match the vault
    /// billing data or the order is rejected.
    /// </summary>
    public class SoStructure
    {
        /// <summary>
        /// The unique Global Unique Identifier (Guid) for the SO. Set by the system at creation.
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// Status of the Sales Order.
        /// </summary>
        public SoStatus? Status { get; set; }

        /// <summary>
        /// The last time this order was successfully updated
        /// </summary>
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// Important meta data about the platform that created/owns the SO.
        /// </summary>
        public PlatformVm Platform { get; set; } = new PlatformVm();

        /// <summary>
        /// Customer Info.Required on SO Create. Optional on over SO types
        /// </summary>
        public CustomerVm Customer { get; set; } = null;

        /// <summary>
        /// Billing Information.  Optional on SO Create, if included it should match the Vault billing information or the SO will be rejected
        /// </summary>
        public AddressViewModel Billing { get; set; } = new AddressViewModel();

        /// <summary>
        /// Shipping Information. Optional on SO Create.
        /// </summary>
        public AddressViewModel Shipping { get; set; } = new AddressViewModel();

        /// <summary>
        /// Collection of payments
        /// </summary>
        public List<SoPaymentVm> Payments { get; set; }

        /// <summary>
        /// Collection of transactions
        /// </summary>
        public List<TransactionVm> Transactions { get; set; } = new List<TransactionVm>();

        /// <summary>
        /// Order Information (which contains overall DISCOUNT, TAX,Etc..).
        /// </summary>
        public OrderVm Order { get; set; } = new OrderVm();

        /// <summary>
        /// Line Items of the Sales Order
        /// </summary>
        public List<LineItemVm> LineItems { get; set; } = new List<LineItemVm>();
    }
}
