/*
 * Asks the remote service for a sales order by its GUID and inspects the payments on the first
 * returned order. Execute must run before HasPayments or HasUnDownloadedPayments, since it fills
 * the array they read.
 */
using Newtonsoft.Json.Linq;
using PX.Common;
using System.Linq;
using JalleLia;

namespace JalleLia.Helpers
{
	internal class CheckForActivePaymentsOrAuth
	{
		public CheckForActivePaymentsOrAuth(string soGuid, CTPSetup setup)
		{
			this.SoGuid = soGuid;
			this.Setup = setup;
		}

		public CTPSetup Setup { get; set; }
		public string SoGuid { get; set; }

		private GetSalesOrderDocumentFromClickToPay soHelper { get; set; }
		public JArray PaymentsJArray { get; set; }

		public bool Execute()
		{
			soHelper = new GetSalesOrderDocumentFromClickToPay(SoGuid, Setup);

			var salesOrderAsJObject = soHelper.Execute();

			// A missing order list, order or payments field gives an empty array, so HasPayments
			// returns false.
			PaymentsJArray = salesOrderAsJObject["salesOrders"]?.FirstOrDefault()?["payments"] as JArray ?? new JArray();

			return HasPayments();
		}
		public bool HasPayments()
		{
			return PaymentsJArray.Count > 0;
		}

		public bool HasUnDownloadedPayments()
		{
			return PaymentsJArray.Any(payment => (bool)payment["isMarkedRetrieved"] == false);
		}
	}
}
