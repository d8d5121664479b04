using System;
using System.Collections.Generic;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing the payment details
    /// </summary
    public class PaymentViewModel : BasePaymentViewModel
    {
        /// <summary>
        /// The collection of invoices that the payment is being applied to
        /// </summary>
        public List<PaymentInvoiceViewModel> Invoices { get; set; }
    }

    /// <summary>
    /// A payment applied to documents of any type rather than only invoices. Each entry in
    /// Documents carries its own DocumentType. This class adds TransactionType and Vault, and Vault
    /// is null when no vault data is available. It is returned in
    /// QueryDocumentPaymentsResponseViewModel.Payments.
    /// </summary>
    public class DocumentPaymentViewModel : BasePaymentViewModel
    {
        /// <summary>
        /// The collection of documents that the payment is being applied to
        /// </summary>
        public List<PaymentDocumentViewModel> Documents { get; set; }

        /// <summary>
        /// The type of transaction
        /// </summary>
        public string TransactionType { get; set; }

        /// <summary>
        /// Backing vault data if available
        /// </summary>
        public SalesOrders.VaultVm Vault { get; set; }
    }

    /// <summary>
    /// Fields shared by PaymentViewModel and DocumentPaymentViewModel. Date is a string, so no date
    /// parsing happens on deserialization and the text is kept as sent. RetrievedAt and UpdatedAt
    /// are nullable DateTime values instead. Discount and Surcharge are nullable, so null means
    /// none was sent. Adjustment is not nullable and defaults to 0. Id is a string here, but
    /// MarkPaymentRetrievedRequestViewModel and ReversePaymentRequestViewModel take a long Id, so
    /// "123" must be parsed to 123 before reuse.
    /// </summary>
    public class BasePaymentViewModel
    {
        /// <summary>
        /// The source name on the account/payment method
        /// E.g. bank account -> bank name / Cc -> Cc type
        /// </summary>
        public string AccountName { get; set; }

        /// <summary>
        /// The amount of the payment
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// The transaction ID of the payment from the payment provider
        /// </summary>
        public string GarmenixTransactionId { get; set; }

        /// <summary>
        /// The type of bank account, if bank account payment
        /// (c)hecking or (s)avings
        /// </summary>
        public string BankAccountType { get; set; }

        /// <summary>
        /// The brand of the credit card, if credit card payment
        /// </summary>
        public string CcBrand { get; set; }

        /// <summary>
        /// The last 4 digits of the credit card used in the payment, if a credit card payment was made
        /// </summary>
        public string CcLast4 { get; set; }

        /// <summary>
        /// The short-form code name of the type of credit card used to pay the invoice, if credit payment
        /// e.g. visa, amex
        /// </summary>
        public string CcTypeCode { get; set; }

        /// <summary>
        /// The common name of the type of credit card used to pay the invoice, if credit payment
        /// e.g. visa, amex
        /// </summary>
        public string CcTypeName { get; set; }

        /// <summary>
        /// The 4-character code for the company that the invoice being paid belongs to
        /// </summary>
        public string CompanyId { get; set; }

        /// <summary>
        /// The 3-character currency code of the payment
        /// </summary>
        public string Currency { get; set; }

        /// <summary>
        /// The 20-character customer ID that the invoice being paid belongs to
        /// </summary>
        public string CustomerId { get; set; }

        /// <summary>
        /// The UTC date of the payment
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        /// A dollar amount discount applied to the payment, if any
        /// </summary>
        public decimal? Discount { get; set; }

        /// <summary>
        /// An adjustment applied to the payment, if any
        /// </summary>
        public decimal Adjustment { get; set; }

        /// <summary>
        /// The payment flags
        /// </summary>
        public long Flags { get; set; }
        /// <summary>
        /// Whether or not the payment has been marked retrieved
        /// </summary>
        public bool IsMarkedRetrieved { get; set; }
        /// <summary>
        /// The unique identifier of the payment
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The masked account number of the bank account used to make the payment, if a bank payment was made
        /// </summary>
        public string MaskedBankAccountNumber { get; set; }

        /// <summary>
        /// The masked credit card number used to pay the invoice, if credit payment
        /// </summary>
        public string MaskedCcNumber { get; set; }

        /// <summary>
        /// The masked routing number of the bank account used to make the payment, if a bank payment was made
        /// </summary>
        public string MaskedBankRoutingNumber { get; set; }

        /// <summary>
        /// One of (BankTransfer or CreditCard) - Represents the remittance method used to pay the invoice
        /// </summary>
        public string PaymentType { get; set; }

        /// <summary>
        /// Timestamp of when the payment got marked retrieved if the payment has been retrieved
        /// </summary>
        public DateTime? RetrievedAt { get; set; }

        /// <summary>
        /// UTC timestamp of the last update to this payment
        /// </summary>
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// A surcharge applied to the payment, if any
        /// </summary>
        public decimal? Surcharge { get; set; }
        /// <summary>
        /// Amount of the payment applied to invoices
        /// </summary>
        public decimal Applied { get; set; }
    }
}
