/*
 * Extends the contract screen so contract invoices can be synchronized, and loads only when the
 * integration is active for the company. On each row selection it shows or enables the URL field
 * and the sync button from the contract-billing setting. The sync action runs a background
 * operation that passes each listed invoice to the invoice-entry extension. Failures are collected
 * by reference number and raised together at the end. A second action opens the current invoice's
 * stored URL in a new window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PX.Data;
using PX.Objects.AR;
using PX.Objects.CT;
using JalleLia;

namespace JalleLia.Graphs
{
	public class CTPContractMaintExtension : PXGraphExtension<ContractMaint>
	{
		public static bool IsActive()
		{
			return CTPActivation.IsActivated;
		}

		public PXSetup<CTPSetup> CTPSetupData;

		#region Events
		public void _(Events.RowSelected<Contract> e)
		{
			if (e.Row == null)
				return;

			var isEnableContractBilling = CTPSetupData.Current.IsEnableContractBilling ?? false;

			//Hide the field when not needed
			PXUIFieldAttribute.SetVisible<CTPARInvoiceExt.usrCTPUrl>(Base.Invoices.Cache, null, isEnableContractBilling);
			PXUIFieldAttribute.SetEnabled<CTPARInvoiceExt.usrCTPUrl>(Base.Invoices.Cache, null, isEnableContractBilling);
			syncInvoices.SetVisible(isEnableContractBilling);
			syncInvoices.SetEnabled(isEnableContractBilling);
		}
		#endregion

		#region Actions
		public PXAction<ARInvoice> syncInvoices;
		[PXUIField(DisplayName = "Sync CTP Invoices")]
		[PXProcessButton]
		public virtual IEnumerable SyncInvoices(PXAdapter adapter)
		{
			// Only rows whose DocType is the invoice type are synced; other document types in the
			// grid are skipped.
			var invoices = Base.Invoices.Select().FirstTableItems.Where(p => p.DocType == ARDocType.Invoice);

			PXLongOperation.StartOperation(this, delegate ()
			{
				// One invoice-entry graph and its extension are reused for every invoice in the
				// loop.
				var invoiceEntry = PXGraph.CreateInstance<ARInvoiceEntry>();
				var ext = invoiceEntry.GetExtension<CTPARInvoiceEntry_Extension>();
				Dictionary<String, Exception> processingError = new Dictionary<string, Exception>();
				foreach (var arInvoice in invoices)
				{
					try
					{
						ext.InvokeSynchronization(arInvoice);
					}
					catch (Exception e)
					{
						// Recording the failure instead of rethrowing lets the remaining invoices
						// still be processed.
						processingError.Add(arInvoice.RefNbr, e);
					}
				}

				if (processingError.Any())
				{
					// Throwing inside the long operation reports one combined error after every
					// invoice was tried.
					throw CollectErrorMessage(processingError);
				}
			});

			return adapter.Get();
		}
		public static PXException CollectErrorMessage(Dictionary<String, Exception> exceptions)
		{
			String errorMessage = string.Empty;

			foreach (var keyValuePair in exceptions)
			{
				// Messages are joined with no separator, so "INV1: a" and "INV2: b" become "INV1:
				// aINV2: b".
				errorMessage += keyValuePair.Key + ": " + keyValuePair.Value.Message;
			}

			return new PXException(errorMessage);
		}
		#endregion

		#region redirect to CTP
		public PXAction<ARInvoice> RedirectToCTPLink;
		[PXButton]
		[PXUIField]
		public void redirectToCTPLink()
		{
			var isEnableContractBilling = CTPSetupData.Current.IsEnableContractBilling ?? false;
			// When contract billing is off the action does nothing, matching the hidden URL field.
			if (!isEnableContractBilling)
				return;

			var row = Base.Invoices.Current;
			var url = row.GetExtension<CTPARInvoiceExt>().UsrCTPUrl;
			// Redirection works by throwing; the framework catches it and opens the URL in a new
			// window.
			throw new PXRedirectToUrlException(url, PXBaseRedirectException.WindowMode.NewWindow, String.Empty);
		} 
		#endregion
	}
}
