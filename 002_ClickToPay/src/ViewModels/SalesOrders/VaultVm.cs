using System;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders
{
    /// <summary>
    /// Stored payment method of a customer. VaultId and BillingId are assigned by the system when
    /// the vault or billing record does not yet exist. Expiration applies to cards only; bank
    /// vaults leave it null.
    /// </summary>
    public class VaultVm
    {
        /// <summary>
        /// Vault Guid. If the vault does not exist, this will be assigned.
        /// </summary>
        public string VaultId { get; set; }

        /// <summary>
        /// Billing Guid. If the Billing Information does not exist, this will be assigned.
        /// </summary>
        public string BillingId { get; set; }

        /// <summary>
        /// CREDIT_CARD or BANK_ACCOUNT
        /// </summary>
        public VaultType? Type { get; set; }

        /// <summary>
        /// For credit card transactions: XXXXXXXXXXXX1111 the actual credit card number that was transacted on
        /// </summary>
        public string MaskedCcNumber { get; set; }

        /// <summary>
        /// For bank transactions: Check, Checking, or Saving
        /// </summary>
        public string BankAccountType { get; set; }

        /// <summary>
        /// For bank transactions: 1231231****1879 showing only the first 10 characters of the actual bank account number that was transacted on
        /// </summary>
        public string MaskedBankAccountNumber { get; set; }

        /// <summary>
        /// For bank transactions: 123123123 showing only the first 9 characters of the actual bank routing number that was utilized that was transacted on
        /// </summary>
        public string MaskedBankRoutingNumber { get; set; }

        /// <summary>
        /// Credit Card Expiration Date. Bank Accounts don’t have an expiration date.
        /// </summary>
        public DateTime? Expiration { get; set; }

        /// <summary>
        /// Gateway Name
        /// </summary>
        public Gateway? Gateway { get; set; }

        /// <summary>
        /// Billing address tied to this vault. An order's billing must match it when sent on
        /// create.
        /// </summary>
        public AddressViewModel Billing { get; set; }
    }
}
