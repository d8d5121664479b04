/*
 * Adapts an ARInvoice to the ClickToPay document model. Info gathers customer, contact, setup,
 * address and line data from the database on first use and then caches it. The ICTPDocumentWrapper
 * members expose keys, customer and payment history through the base class helpers. Freight lines
 * are summed into the shipping amount, while every other line becomes a line item. GetHashCode
 * reads Info, so its first call runs those queries, and later edits to the invoice do not reach
 * the cached Info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PX.Data;
using PX.Data.Update;
using PX.Objects.AR;
using PX.Objects.CR;
using PX.Objects.IN;
using Zaldetia.ClickToPay.Api.Client.ViewModels;
using Info = JalleLia.Document.CTPDocumentInformation;

namespace JalleLia.Document.Wrappers
{
    public partial class CTPArInvoiceWrapper : CTPDocumentWrapper<ARInvoice>
    {
        public CTPArInvoiceWrapper(ARInvoice document, ICTPPaymentCreator ctpPaymentCreator, ARInvoiceEntry graph)
            : base(document, ctpPaymentCreator)
        {
            Graph = graph;
        }

        protected ARInvoiceEntry Graph { get; set; }

        /// <summary>
        /// Null until Info is first read; nothing in this class resets it afterwards.
        /// </summary>
        private Info _Info;

        public override Info Info => _Info ?? (_Info = InitializeInfo());

        /// <summary>
        /// Lines whose LineType equals this value count toward ShippingAmount and are left out of
        /// LineItems.
        /// </summary>
        private const string FreightLineType = "FR";

        /// <summary>
        /// The queries depend on each other: the customer is found by CustomerID, then its default
        /// contact, then the setup row and this invoice's lines are read. When the contact has no
        /// last name, the name is split from the customer's account name instead. A missing
        /// customer or contact leaves the related fields null. DueDate falls back to DocDate and
        /// then to today, and amounts fall back to zero.
        /// </summary>
        private Info InitializeInfo()
        {
            Customer customer = PXSelect<Customer, Where<Customer.bAccountID, Equal<Required<Customer.bAccountID>>>>.Select(Graph, Document.CustomerID);
            Contact contact = PXSelect<Contact, Where<Contact.contactID, Equal<Required<Contact.contactID>>>>.Select(Graph, customer?.DefContactID);
            CTPSetup setup = PXSelect<CTPSetup>.Select(Graph);
            var name = string.IsNullOrEmpty(contact?.LastName)
                ? ParseFullName(customer?.AcctName)
                : new CtpContactName { FirstName = contact.FirstName, LastName = contact.LastName };
            List<ARTran> lines = PXSelect<ARTran, Where<ARTran.tranType, Equal<Required<ARTran.tranType>>, And<ARTran.refNbr, Equal<Required<ARTran.refNbr>>>>>
                .Select(Graph, Document.DocType, Document.RefNbr).FirstTableItems.ToList();

            return new Info
            {
                CompanyCode = PXInstanceHelper.CurrentCompany.ToString(),
                CustomerCode = Document.CustomerID.ToString(),
                InvoiceCode = Document.RefNbr,
                Amount = Document.CuryOrigDocAmt ?? 0m,
                Currency = Document.CuryID,
                CustomerEmail = contact?.EMail,
                CustomerName = customer?.AcctName,
                DueDate = Document.DueDate ?? Document.DocDate ?? DateTime.Today,
                InvoiceDate = Document.DocDate ?? DateTime.Today,
                OrderDescription = Document.DocDesc,
                OrderId = Document.RefNbr,
                PoNumber = Document.InvoiceNbr,
                ShippingAmount = lines.Where(l => l.LineType == FreightLineType).Sum(l => l.CuryExtPrice ?? 0m),
                Tax = Document.CuryTaxTotal ?? 0m,
                Billing = ToAddress(GetAddress(customer?.DefBillAddressID), name),
                Shipping = ToAddress(GetAddress(customer?.DefAddressID), name),
                LineItems = lines.Where(l => l.LineType != FreightLineType).Select(l => l.ToC2PLineItem(setup, Graph)).ToList()
            };
        }

        /// <summary>
        /// When no address row matches, the result is null, which ToAddress turns into a null
        /// address.
        /// </summary>
        private Address GetAddress(int? addressID)
            => PXSelect<Address, Where<Address.addressID, Equal<Required<Address.addressID>>>>.Select(Graph, addressID);

        /// <summary>
        /// Returns null for a missing address; otherwise the same name parts are copied in, so
        /// billing and shipping carry identical names.
        /// </summary>
        private static AddressViewModel ToAddress(Address address, CtpContactName name)
            => address == null ? null : new AddressViewModel
            {
                FirstName = name.FirstName,
                LastName = name.LastName,
                Line1 = address.AddressLine1,
                Line2 = address.AddressLine2,
                City = address.City,
                State = address.State,
                Country = address.CountryID,
                PostalCode = address.PostalCode
            };

        public class CtpContactName
        {
            public string FirstName { get; set; }
            public string LastName { get; set; }
        }

        /// <summary>
        /// Splits on single spaces, takes the last piece as the last name and keeps everything
        /// before it, trimmed, as the first name. For "Alpha Beta Gamma" (16 characters) the last
        /// name is "Gamma" and the first name is the first 11 characters trimmed, "Alpha Beta".
        /// Null or empty input gives two empty strings, and a single word becomes the first name.
        /// </summary>
        public static CtpContactName ParseFullName(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
                return new CtpContactName { FirstName = "", LastName = "" };

            var nameParts = fullName.Split(' ');
            if (nameParts.Length < 2)
                return new CtpContactName { FirstName = nameParts.First(), LastName = "" };

            var name = new CtpContactName { LastName = nameParts.Last() };
            // With a trailing space, "Alpha " splits into "Alpha" and an empty piece, so LastName
            // is empty and FirstName is "Alpha" after trimming.
            name.FirstName = fullName.Substring(0, fullName.Length - name.LastName.Length).Trim();
            return name;
        }

        #region ICTPDocumentWrapper

        public override string DocType => Document.DocType;
        public override string RefNbr => Document.RefNbr;

        /// <summary>
        /// Requires CustomerID to be set: in release builds the assertion is skipped and a null
        /// value throws InvalidOperationException.
        /// </summary>
        public override int CustomerId
        {
            get
            {
                System.Diagnostics.Debug.Assert(Document.CustomerID != null, "Document.CustomerID != null");
                return Document.CustomerID.Value;
            }
        }

        /// <summary>
        /// Each read of this property runs the adjustment query again instead of reusing an earlier
        /// result.
        /// </summary>
        public override IEnumerable<CTPPayment> C2PPayments => GetC2PPayments(Graph);

        /// <summary>
        /// The adjustment row comes from the caller's factory, so where it is inserted is decided
        /// there; this method only fills its fields.
        /// </summary>
        public override void ApplyC2PPayment(CTPPayment ctpPayment, ARPayment arPayment, Func<ARAdjust> createAdjust)
        {
            var adj = createAdjust();
            ApplyC2PPaymentHelper(ctpPayment, arPayment, adj);
        }

        #endregion

        /// <summary>
        /// Starts at 13 and folds in each value as hash * 7 + value in a fixed order, so reordering
        /// line items changes the result, and null strings add 0. With CustomerId 5, the first step
        /// gives 13 * 7 + 5 = 96.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 13;
            hash = (hash * 7) + CustomerId.GetHashCode();
            hash = (hash * 7) + (RefNbr?.GetHashCode() ?? 0);
            hash = (hash * 7) + Info.Amount.GetHashCode();
            hash = (hash * 7) + (Info.CustomerCode?.GetHashCode() ?? 0);
            hash = (hash * 7) + (Info.PoNumber?.GetHashCode() ?? 0);
            foreach (var lineItem in Info.LineItems)
            {
                hash = (hash * 7) + (lineItem.Sku?.GetHashCode() ?? 0);
                hash = (hash * 7) + lineItem.Quantity.GetHashCode();
                hash = (hash * 7) + lineItem.UnitPrice.GetHashCode();
                hash = (hash * 7) + (lineItem.ErpItemCode?.GetHashCode() ?? 0);
            }
            return hash;
        }
    }
}
