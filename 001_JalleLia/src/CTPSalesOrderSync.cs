/*
 * Finds and repairs sales orders whose balance differs from their ClickToPay copy. The Find Sync
 * Issues button refreshes the trial balance in a long operation and flags imbalanced orders.
 * Processing with the FindSync action recomputes each order's UsrCTPSyncNeeded flag from customer
 * opt-in, sales-order behavior and the ClickToPay outstanding balance. The Sync action presses the
 * extension's sync action for each flagged order. Orders that are neither Open nor on Hold stay
 * listed only when they have a guid, ClickToPay shows a nonzero amount or balance, and a matching
 * trial balance document exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zaldetia.ClickToPay.Api.Client.ViewModels;
using Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders;
using Newtonsoft.Json.Linq;
using PX.Api.Models;
using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.AR;
using PX.Objects.CM;
using PX.Objects.CS;
using PX.Objects.SO;
using PX.Data.Update;
using PX.Objects.Common;
using System.Collections;
using PX.Objects.Common.Extensions;

namespace JalleLia
{
	public class CTPSalesOrderSync : PXGraph<CTPSalesOrderSync>
	{
		public PXCancel<SyncSalesOrderFilter> Cancel;

		public PXFilter<SyncSalesOrderFilter> Filter;

		public PXSetup<CTPSetup> ClickToPaySetup;

		public PXFilteredProcessing<SOOrder, SyncSalesOrderFilter> SalesOrders;

		public PXAction<SyncSalesOrderFilter> FindSyncIssues;

		/// <summary>
		/// Builds the grid from the filter's action, then keeps only orders passing
		/// IsSalesOrderValidForSync; a null filter yields an empty list.
		/// </summary>
		protected virtual IEnumerable salesOrders()
		{
			var filter = Filter.Current;
			if (filter == null) yield break;

			var ordersIssuesToFix = GetSalesOrdersProcess(filter);
			foreach (SOOrder order in GetOrdersRequiredForSync(ordersIssuesToFix))
			{
				yield return order;
			}
		}

		/// <summary>
		/// Sync lists only orders already flagged UsrCTPSyncNeeded, FindSync lists every order
		/// newest first, and any other action gives an empty result.
		/// </summary>
		protected virtual PXResultset<SOOrder> GetSalesOrdersProcess(SyncSalesOrderFilter filter)
		{
			switch (filter.SyncAction)
			{
				case CTPSyncSalesOrderAction.Sync: //Synced but Needs Review
					return SelectFrom<SOOrder>
						.Where<CTPSOOrderExt.usrCTPSyncNeeded.IsEqual<P.AsBool>>
						.OrderBy<Desc<SOOrder.orderDate>>
						.View
						.Select(this, true);
				case CTPSyncSalesOrderAction.FindSync://Find SO Issues
					return SelectFrom<SOOrder>
						.OrderBy<Desc<SOOrder.orderDate>>
						.View
						.Select(this);
				default:
					return new PXResultset<SOOrder>();
			}
		}

		private IEnumerable<SOOrder> GetOrdersRequiredForSync(IEnumerable ordersIssuesToFix)
		{
			return ordersIssuesToFix?
				.RowCast<SOOrder>()?
				.Where(IsSalesOrderValidForSync);
		}

		/// <summary>
		/// Open and Hold orders are listed without calling ClickToPay. Each other order with a guid
		/// costs one ClickToPay query every time the list is built.
		/// </summary>
		private bool IsSalesOrderValidForSync(SOOrder soOrder)
		{
			if (soOrder.Status.IsIn(SOOrderStatus.Open, SOOrderStatus.Hold))
				return true;

			var guid = soOrder.GetExtension<CTPSOOrderExt>()?.UsrCTPSOGuid;
			return !string.IsNullOrEmpty(guid) && !IsSalesOrderHasZeroBalanceOnCTP(this, guid);
		}

		/// <summary>
		/// Returns true when ClickToPay has no such order or reports both its amount and
		/// outstanding balance as 0. Otherwise it returns true only when no trial balance document
		/// has the order's PlatformDocumentId as its number.
		/// </summary>
		private bool IsSalesOrderHasZeroBalanceOnCTP(PXGraph graph, string soGuid)
		{
			var request = new QueryRequestVm
			{
				ApiKey = ClickToPaySetup.Current.CtpApiKey,
				SoGuid = soGuid
			};

			//In the event that the sales order was created in Acums and deleted in CTP we can sync to find out
			var queryResponse = CTPAcumatica
				.Create(graph)
				.Client
				.QuerySalesOrder(request);
			var ctpSo = queryResponse
				.SalesOrders?
				.FirstOrDefault()?.Order;

			if (ctpSo == null || (ctpSo.Amount == 0 && ctpSo.OutstandingBalance == 0)) return true;
			//If it doesn't exist in Acums but does in CTP then the document balance should be 0 when syncing.
			var trialBalanceDoc = (CTPTrialBalanceDocument)SelectFrom<CTPTrialBalanceDocument>
				.Where<CTPTrialBalanceDocument.number.IsEqual<P.AsString>>
				.View.Select(this, ctpSo.PlatformDocumentId);

			return trialBalanceDoc == null;
		}

		[PXProcessButton()]
		[PXUIField(DisplayName = "Find Sync Issues")]
		protected virtual IEnumerable findSyncIssues(PXAdapter adapter)
		{
			// RemoveSO is read here, before the lambda, so the long operation uses the value
			// chosen at click time.
			bool? removeSalesOrder = Filter?.Current?.RemoveSO;
			var tbGraph = CreateInstance<CTPTrialBalanceDocumentMaint>();

			// The trial balance is refreshed and saved before documents are removed and orders
			// flagged; the final Persist saves those flags.
			PXLongOperation.StartOperation(this, () =>
			{
				tbGraph.RefreshTrialBalance();
				tbGraph.Persist();

				if (removeSalesOrder.GetValueOrDefault())
					tbGraph.RemoveDocumentsNotInAcumatica(CtpTrialBalanceType.SalesOrder);

				tbGraph.FlagSalesOrdersWithImbalanceDocumentAmountForSync();

				tbGraph.FlagSalesOrdersOfNewlyOptedCustomersForSync();

				tbGraph.Persist();
			});

			// Blocks until the operation ends, so the action returns only after flagging is
			// complete.
			PXLongOperation.WaitCompletion(UID);
			return adapter.Get();
		}

		protected virtual void _(Events.RowSelected<SyncSalesOrderFilter> e)
		{
			var filter = Filter.Current;
			SalesOrders.OrderByNew<OrderBy<Desc<SOOrder.orderDate>>>();

			SalesOrders.SetProcessDelegate(
				list => ProcessSalesOrders(e.Cache, filter, list)
			);
		}

		/// <summary>
		/// One SOOrderEntry graph and its extension are reused for every order. An exception for
		/// one order becomes that row's error, and the loop continues with the next order.
		/// </summary>
		private static void ProcessSalesOrders(PXCache eCache, SyncSalesOrderFilter filter, List<SOOrder> soOrderList)
		{
			PXTrace.WriteInformation("Start Processing SalesOrders");
			var soOrderEntry = CreateInstance<SOOrderEntry>();
			var soOrderEntryExt = soOrderEntry.GetExtension<CTPSalesOrderMaint>();

			var ctpSetup = (CTPSetup) SelectFrom<CTPSetup>.View.Select(soOrderEntry);

			foreach (var soOrder in soOrderList)
			{
				try
				{
					var customerExt = SelectFrom<Customer>
						.Where<Customer.bAccountID.IsEqual<@P.AsInt>>
						.View.Select(soOrderEntry, soOrder.CustomerID)
						.FirstTableItems.FirstOrDefault().GetExtension<CTPCustomerExt>();
					var soOrderExt = soOrder.GetExtension<CTPSOOrderExt>();

					switch (filter.SyncAction)
					{
						case CTPSyncSalesOrderAction.FindSync:
							ExecuteDetermineSyncStatus(soOrder, soOrderExt, ctpSetup, soOrderEntry, soOrderEntryExt, customerExt, soOrderList);
							break;
						case CTPSyncSalesOrderAction.Sync:
							ExecuteFixSyncIssues(eCache, soOrder, soOrderEntry, soOrderEntryExt, soOrderList, ctpSetup);
							break;
					}
				}
				catch (Exception e)
				{
					PXProcessing<SOOrder>.SetError(soOrderList.IndexOf(soOrder),
						"CTPSalesOrderSync Exception: " + e.Message);
				}
			}
		}

		private static void ExecuteFixSyncIssues(PXCache eCache, SOOrder soOrder, SOOrderEntry soOrderEntry, CTPSalesOrderMaint soOrderEntryExt,
			List<SOOrder> soOrderList, CTPSetup ctpSetup)
		{
			var soOrderExt = soOrder.GetExtension<CTPSOOrderExt>();
			// Only orders flagged UsrCTPSyncNeeded are synced; others get an info message and are
			// not touched.
			if (soOrderExt.UsrCTPSyncNeeded != true)
			{
				PXProcessing<SOOrder>.SetInfo(soOrderList.IndexOf(soOrder),
					$"Sales Order {soOrder.OrderNbr} skipped as it is not flagged as having a sync issue");
				return;
			}

			soOrderEntry.CurrentDocument.Current = soOrder;
			try
			{
				soOrderEntryExt.CTPSyncClickToPaySalesOrder.Press();
				PXProcessing<SOOrder>.SetInfo(soOrderList.IndexOf(soOrder), $"SalesOrder {soOrder.OrderNbr} synchronized");
				// BulkInvoiceReleaseThrottleValue is used as a pause in milliseconds after each
				// successful sync; null or 0 means no pause.
				var throttleTime = ctpSetup.BulkInvoiceReleaseThrottleValue ?? 0;
				if (throttleTime > 0)
				{
					Thread.Sleep(throttleTime);
				}
			}
			catch (Exception e)
			{
				PXProcessing<SOOrder>.SetWarning(soOrderList.IndexOf(soOrder),
					string.Format(CTPMessages.Error_0, e.Message));
			}
		}

		private static void ExecuteDetermineSyncStatus(SOOrder soOrder, CTPSOOrderExt soOrderExt, CTPSetup ctpSetup,
			SOOrderEntry soOrderEntry,
			CTPSalesOrderMaint soEntryExtension, CTPCustomerExt customerExt, List<SOOrder> soOrderList)
		{
			// Auto-sync on save is turned off before the Persist below, which saves the changed
			// flag.
			soEntryExtension.AutoSyncOnSave = false;

			JObject clickToPaySalesOrder = GetClickToPaySalesOrder(soOrderExt, soEntryExtension);
			bool syncNeeded = IsSalesOrderImbalanced();

			// When the computed value equals the stored flag, nothing is persisted.
			if (soOrderExt.UsrCTPSyncNeeded == syncNeeded)
			{
				PXProcessing<ARInvoice>.SetInfo(
					soOrderList.IndexOf(soOrder), "No Change in Sync status");
				return;
			}

			soOrderExt.UsrCTPSyncNeeded = syncNeeded;

			soOrderEntry.CurrentDocument.Current = soOrder;
			soOrderEntry.CurrentDocument.Cache.Update(soOrder);

			soOrderEntry.Persist();
			PXProcessing<ARInvoice>.SetInfo(
				soOrderList.IndexOf(soOrder), "Sync status changed");

			bool IsSalesOrderImbalanced()
			{
				// Order types that do not sync with ClickToPay are never flagged.
				if (!soEntryExtension.IsTypeThatSyncsWithClickToPay(soOrder)) return false;

				// OptIn gives false and OptOut gives true. Default follows the setup's
				// DefaultCustOptInOut, and any other combination counts as not opted out.
				bool SoBehaviorOptOut()
				{
					switch (customerExt.UsrCTPCustOptInOut)
					{
						case CTPOptInOut.OptIn:
							return false;
						case CTPOptInOut.OptOut:
							return true;
						case CTPOptInOut.Default when CTPOptInOut.OptOut == ctpSetup.DefaultCustOptInOut:
							return true;
						case CTPOptInOut.Default when CTPOptInOut.OptIn == ctpSetup.DefaultCustOptInOut:
							return false;
						default:
						{
							return false;
						}
					}
				}

				// An opted-out customer never syncs. Behavior None, or Default with a None setup
				// default, means no sync, while Authorize or Sale, given directly or through the
				// default, means sync.
				bool SoBehaviorNoSync()
				{
					if (SoBehaviorOptOut()) return true;
					switch (customerExt.UsrCTPSoBehavior)
					{
						case CTPSoBehavior.None:
							return true;
						case CTPSoBehavior.Authorize:
						case CTPSoBehavior.Sale:
							return false;
						case CTPSoBehavior.Default when CTPSoBehavior.None == ctpSetup.DefaultSoBehavior:
							return true;
						case CTPSoBehavior.Default when CTPSoBehavior.Authorize == ctpSetup.DefaultSoBehavior
									|| CTPSoBehavior.Sale == ctpSetup.DefaultSoBehavior:
							return false;
						default:
						{
							return false;
						}
					}
				}

				// Returns 0 when the order has no guid or ClickToPay answers "Item not found".
				// Otherwise it parses outstandingBalance from the first sales order; a missing
				// value makes decimal.Parse throw, which ProcessSalesOrders records as that row's
				// error.
				decimal GetOutstandingBalance()
				{
					if (clickToPaySalesOrder == null) return 0m; // not sent to ClickToPay yet (no guid)
					var errorText = clickToPaySalesOrder["errorMessage"]?.ToString();
					bool isInClickToPay = errorText != "Item not found";

					var outstandingBalance = clickToPaySalesOrder["salesOrders"]?[0]?["order"]?["outstandingBalance"];
					return isInClickToPay ? decimal.Parse(outstandingBalance?.ToString() ?? string.Empty) : 0m;
				}

				decimal ctpBalance = GetOutstandingBalance();

				//Won't sync no matter what so skip
				if (SoBehaviorNoSync() && ctpBalance != decimal.Zero) return false;

				//Won't Sync so all good - SOB is imbalanced but doesn't matter
				if (SoBehaviorNoSync() && ctpBalance == decimal.Zero) return false;

				//SOB here will sync so it needs to be fixed if imbalanced
				//The ctp balance will be zero if it doesnt sync for some reason like it was already synced
				//IN CTP but has been deleted there - in that case its out of sync
				decimal acumaticaBalance = soOrder.CuryDocBal.GetValueOrDefault();
				// Orders that do not sync always come out balanced through the two checks above.
				// For syncing orders, the ClickToPay balance is compared with CuryDocBal: an order
				// deleted in ClickToPay gives 0 against 150 and is flagged, while 100 against 100
				// is not.
				return SoBehaviorNoSync() == false && ctpBalance != acumaticaBalance;
			}
		}

		/// <summary>
		/// Returns null without calling ClickToPay when the order has no guid, and
		/// GetOutstandingBalance treats that as a balance of 0.
		/// </summary>
		private static JObject GetClickToPaySalesOrder(CTPSOOrderExt soOrderExt, CTPSalesOrderMaint soEntryExtension)
		{
			return string.IsNullOrEmpty(soOrderExt.UsrCTPSOGuid)
				? null
				: soEntryExtension.GetSoData(soOrderExt.UsrCTPSOGuid);
		}
	}
}
