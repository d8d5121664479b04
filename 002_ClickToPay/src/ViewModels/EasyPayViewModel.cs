using System;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// Type for serializing a new non-XML, non-COM payment object
    /// </summary>
    public class EasyPayViewModel
    {
        /// <summary>
        /// The ZALDETIA 4-character code of the company this payment is for
        /// </summary>
        public string CompanyId { get; set; }
        /// <summary>
        /// The SOleMANAGER Security Customer ID (cust_id column on tbl_cc_customers) that this payment will be associated with
        /// </summary>
        public string CustomerId { get; set; }
        /// <summary>
        /// The SOleMANAGER tbl_cc_easy_pays.ID
        /// </summary>
        public long EasyPayInternalId { get; set; }
        /// <summary>
        /// The EasyPAY-Express module's status line
        /// </summary>
        public EasyPayStatus Status { get; set; }
        /// <summary>
        /// The EasyPAY-Express module's last step's action line
        /// </summary>
        public string Action { get; set; }
        /// <summary>
        /// The UTC DateTime representing whenever the tbl_cc_easy_pays was last updated
        /// </summary>
        public DateTime Completed { get; set; }
        /// <summary>
        /// The XML response to Step 3 of the EasyPAY-Express Algorithm
        /// </summary>
        public string GarmenixStep3ResponseXml { get; set; }
    }

    /// <summary>
    /// Enum describing the current status of an EasyPAY-Express
    /// </summary>
    public enum EasyPayStatus
    {
        /// <summary>
        /// The EasyPAY-Express is waiting for an invoice to be entered in the SOleMANAGER web app
        /// </summary>
        PendingInvoice,
        /// <summary>
        /// Waiting for the payment information to be entered in the SOleMANAGER Click-to-Pay web app
        /// </summary>
        PendingPayment,
        /// <summary>
        /// Waiting to settle the EasyPAY-Express with the payment provider
        /// </summary>
        PendingSettle,
        /// <summary>
        /// The EasyPAY-Express has completed all Payment provider verification steps and is awaiting customer confirmation
        /// </summary>
        Confirming,
        /// <summary>
        /// The EasyPAY-Express encountered a problem
        /// </summary>
        Error,
        /// <summary>
        /// The EasyPAY-Express has completed all Payment provider verification steps
        /// </summary>
        Completed,
    }
}
