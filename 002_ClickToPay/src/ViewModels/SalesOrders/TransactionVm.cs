using System;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders
{
    /// <summary>
    /// One gateway transaction against an order. Amount can be less than the order total, as with a
    /// 40.00 partial payment on a 100.00 order. Card fields apply to card payments and bank fields
    /// to bank payments. Avs and Cvv may be inferred when the gateway returns none.
    /// </summary>
    public class TransactionVm
    {
        /// <summary>
        /// transaction id at CTP
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// the date the transaction was authorized at the gateway
        /// </summary>
        public DateTime? AuthDate { get; set; }

        /// <summary>
        /// the transaction id at the gateway
        /// </summary>
        public string GatewayId { get; set; }

        /// <summary>
        /// the authorization code provided by the gateway
        /// </summary>
        public string AuthCode { get; set; }

        /// <summary>
        /// The amount charged for this transaction.  It may less than the amount shown if the order too.
        /// </summary>
        public decimal? Amount { get; set; }

        /// <summary>
        /// the name of the gateway the order was processed against e.g. CyberSource2017
        /// </summary>
        public Gateway? Gateway { get; set; }

        /// <summary>
        /// avs response from the gateway (if gateway does not provide, we make our best guess based on the response)
        /// </summary>
        public string Avs { get; set; }

        /// <summary>
        ///  cvv response from the gateway (if gateway does not provide, we make our best guess based on the response)
        /// </summary>
        public string Cvv { get; set; }

        /// <summary>
        /// SALE, VOID, REFUND
        /// </summary>
        public TransactionType? Type { get; set; }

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
        /// CREDIT_CARD or BANK_ACCOUNT
        /// </summary>
        public PaymentType? PaymentType { get; set; }

        /// <summary>
        /// For credit card transactions: XXXXXXXXXXXX1111 the actual credit card number that was transacted on
        /// </summary>
        public string MaskedCcNum { get; set; }

        /// <summary>
        /// Nullable; stays null when no expiration is given, as with bank payments.
        /// </summary>
        public DateTime? ExpirationDate { get; set; }

        /// <summary>
        /// Null means no receipt preference was given, which is distinct from false.
        /// </summary>
        public bool? SendReceipt { get; set; }
    }
}
