/*
 * Marks an SO invoice for resynchronization when a line's unit price changes. After the save
 * completes, it clears the mark and presses the invoice sync action. The extension loads only when
 * the integration is active.
 */
using PX.Objects.SO;
using PX.Objects.AR;
using PX.Data;
using PX.Objects.IN.Overrides.INDocumentRelease;
using PX.Objects.Common;
using PX.Objects.Common.Extensions;
using static PX.Data.PXGraph;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.CT;

namespace JalleLia.Graphs
{
	public class CTPSOInvoiceEntryExtension : PXGraphExtension<SOInvoiceEntry>
	{
		public static bool IsActive()
		{
			return CTPActivation.IsActivated;
		}

		#region Event Handlers
		[PXOverride]
		public virtual void Persist(System.Action baseMethod)
		{
			// Saving first means the sync action works on the stored invoice, and the flag is
			// reset before pressing.
			baseMethod();
			var ext = Base.Document.Current?.GetExtension<CTPARInvoiceExt>();
			if (ext?.UsrCTPSyncNeeded == true)
			{
				ext.UsrCTPSyncNeeded = false;
				Base.Actions["cTPSyncClickToPayInvoice"].Press();
			}
		}

		#endregion

		public void _(Events.RowUpdated<ARTran> e)
		{
			if (e.Row == null) return;

			// Only a changed unit price sets the flag; quantity or other edits leave it unchanged.
			if (e.Row.CuryUnitPrice != e.OldRow.CuryUnitPrice)
					Base.Document.Cache.SetValueExt<CTPARInvoiceExt.usrCTPSyncNeeded>(Base.Document.Current, true);
		}
	}
}
