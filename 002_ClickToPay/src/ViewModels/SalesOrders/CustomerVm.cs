using System.Collections.Generic;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders
{
    /// <summary>
    /// Guid is the system's identifier, while PlatformId and ErpId are the caller's own. Vaults
    /// starts as an empty list, so ContainsVaultInfo is false on a new instance. It reads
    /// Vaults.Count directly, so Vaults must not be null.
    /// </summary>
    public class CustomerVm
    {
        /// <summary>
        /// Global Unique Identifier (GUID) of the Customer.
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// Identifies the customer by PlatformId. This would be KnownAs in Connect+, CustId in AE, customer_number in Magento, WooCommerce or Shopify
        /// </summary>
        public string PlatformId { get; set; }

        /// <summary>
        /// Identifies the customer by ErpId. This would be the ORG Id in Connect+ or Cust/Parent Id in AE
        /// </summary>
        public string ErpId { get; set; }

        /// <summary>
        /// Indicates whether any vault information is present
        /// </summary>
        internal bool ContainsVaultInfo => Vaults.Count > 0;

        /// <summary>
        /// A collection of vault information
        /// </summary>
        public List<VaultVm> Vaults { get; set; } = new List<VaultVm>();

        /// <summary>
        /// Email address of CTP contact for the order
        /// </summary>
        public string Email { get; set; }
    }
}
