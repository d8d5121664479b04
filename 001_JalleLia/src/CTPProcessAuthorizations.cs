/*
 * Captures ClickToPay authorizations on sales orders. The list shows orders whose authorized
 * amount is above zero and above the unpaid balance. For each selected order whose unbilled total
 * is below that amount, the processing delegate works in a fixed order: it sends a capture for the
 * sum of the order's invoice balances, reads the payment back from ClickToPay, records it through
 * CTPPaymentProcess, and then clears the order's authorization fields. Setup is read in
 * RowSelected and passed to the static delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders;
using JalleLia.DAC;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Objects.AR;
using PX.Objects.CM;
using PX.Objects.CS;
using PX.Objects.SO;
using RestSharp;
using PX.Data.Update;
using PX.Objects.Common.Extensions;
using PX.Common;
using PX.Objects.Common;

namespace JalleLia
{
    public partial class CTPProcessAuthorizations : PXGraph<CTPProcessAuthorizations>
    {
        public PXCancel<OrderFilter> Cancel;
        public PXFilter<OrderFilter> Filter;
        public PXSetup<CTPSetup> ClickToPaySetup;

        public PXFilteredProcessing<SOOrder, OrderFilter> Orders;

        /// <summary>
        /// The 0 passed to P.AsDecimal sets the lower bound, so orders without an authorized amount
        /// never appear, whichever OrderAction is chosen.
        /// </summary>
        protected virtual IEnumerable orders()
        {
            if (Filter.Current.OrderAction == CTPOrderAction.Authorizations)
            {
                return SelectFrom<SOOrder>

                    .Where<Where<CTPSOOrderExt.usrCTPAuthAmount, Greater<P.AsDecimal>>
                    .And<SOOrder.unpaidBalance.IsLess<CTPSOOrderExt.usrCTPAuthAmount>>>

                    .OrderBy<Desc<SOOrder.orderDate>>
                    .View.Select(this, 0);
            }
            else
            {
                return SelectFrom<SOOrder>

                    .Where<Where<CTPSOOrderExt.usrCTPAuthAmount, Greater<P.AsDecimal>>
                    .And<SOOrder.unpaidBalance.IsLess<CTPSOOrderExt.usrCTPAuthAmount>>>

                    .OrderBy<Desc<SOOrder.orderDate>>
                    .View
                    .Select(this, 0);
            }

        }

        protected virtual void _(Events.RowSelected<OrderFilter> e)
        {
            OrderFilter filter = Filter.Current;

            Orders.OrderByNew<OrderBy<Desc<SOOrder.orderDate>>>();

            var setup = ClickToPaySetup.Current;
            // The static delegate cannot read this graph's views, so setup is captured from
            // Current here and passed in.
            Orders.SetProcessDelegate
            (
                list => ProcessSalesOrderAuthorizations(list, setup)
            );
        }

        private static void ProcessSalesOrderAuthorizations(List<SOOrder> orderList, CTPSetup setup)
        {
            var soMaintGraph = CreateInstance<SOOrderEntry>();

            foreach (var order in orderList)
            {
                CTPSOOrderExt orderExt = order.GetExtension<CTPSOOrderExt>();

                // Only a strictly smaller unbilled total is processed: unbilled 80 against an
                // authorization of 100 is captured, while 100 against 100 is skipped.
                if (order.UnbilledOrderTotal < orderExt.UsrCTPAuthAmount)
                {
                    var invoices = GetInvoicesReadyForCapture(order);
                    var payment = CaptureAuthorizedPayment(order, orderExt, setup, invoices);
                    bool isDownloadedSuccessfully = DownloadPaymentToAcumatica(payment, soMaintGraph, invoices);
                    if (isDownloadedSuccessfully)
                    {
                        MarkCtpPaymentAsDownloaded(order, orderExt, setup);
                    }
                }
            }
        }

        /// <summary>
        /// This step sets the amount to 0 and both ids to "-1", then persists through a fresh
        /// graph. That removes the order from the list, because the list requires an amount above
        /// zero.
        /// </summary>
        private static void MarkCtpPaymentAsDownloaded(SOOrder order, CTPSOOrderExt orderExt, CTPSetup setup)
        {
            var soMaintGraph = CreateInstance<SOOrderEntry>();
            soMaintGraph.CurrentDocument.Current = order;
            orderExt.UsrCTPAuthAmount = 0.0m;
            orderExt.UsrCTPAuthTransactionID = "-1";
            orderExt.UsrAuthCtpPaymentId = "-1";
            soMaintGraph.CurrentDocument.Update(order);
            soMaintGraph.Persist();
        }

        /// <summary>
        /// Returns true whenever ProcessPayment returns; an exception from any step propagates to
        /// the processing loop.
        /// </summary>
        private static bool DownloadPaymentToAcumatica(JObject payment, SOOrderEntry soMaintGraph, List<ARInvoice> invoices)
        {
            var ctpPayment = CTPPaymentProcess.ConvertJsonPaymentToCtpPayment(payment);
            var paymentProcessGraph = CreateInstance<CTPPaymentProcess>();
            var paymentRecord = paymentProcessGraph.BuildCtpPayment(ctpPayment);
            paymentProcessGraph.ProcessPayment(paymentRecord, soMaintGraph, invoices);
            return true;
        }


        private static JObject CaptureAuthorizedPayment(SOOrder order, CTPSOOrderExt orderExt, CTPSetup setup, List<ARInvoice> invoices)
        {
            return SendCaptureAndGetPayment(invoices, setup, orderExt.UsrAuthCtpPaymentId);
        }

        private static List<ARInvoice> GetInvoicesReadyForCapture(SOOrder order)
            => CTPPaymentProcess.GetInvoicesFromSo(order.OrderNbr);

        private static JObject SendCaptureAndGetPayment(IEnumerable<ARInvoice> invoices, CTPSetup setup,
            string ctpPaymentId)
        {
            // Open balances are summed with nulls counted as 0; for example, invoices with
            // balances of 40 and 60 capture 100.
            var amount = invoices.Sum(invoice => invoice.DocBal.GetValueOrDefault());

            // Every "/Invoice" is removed from the configured URL before "/payments/capture" is
            // appended.
            var url = setup.CtpUrl.Replace("/Invoice", "") + "/payments/capture";
            var client = new RestClient(url)
            {
                Timeout = -1
            };
            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/json");
            request.AddParameter("application/json", @"{
    ""apiKey"": """ + setup.CtpApiKey + @""",
    ""id"": """ + ctpPaymentId + @"""," +
                $"\n    \"amount\": {amount}" + "\n}",
ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);

            // Success is judged by the text "statusCode":1 appearing anywhere in the raw response.
            // Otherwise the PXException ends the processing loop, so later orders in the list are
            // not captured.
            if (!response.Content.Contains("\"statusCode\":1"))
                throw new PXException("Unexpected Status Code Method:{0} Code:{1}", nameof(SendCaptureAndGetPayment), response.Content);
            return GetPaymentFromCtp(ctpPaymentId, setup);
        }

        private static string CompanyID => PXInstanceHelper.CurrentCompany.ToString();

        /// <summary>
        /// Queries one payment id and returns the first entry of the payments array, or null when
        /// the response has no payments property.
        /// </summary>
        public static JObject GetPaymentFromCtp(string ctpPaymentId, CTPSetup setup)
{
    var client = new RestClient(setup.CtpUrl + "/payments/queryAll")
    {
        Timeout = -1
    };
    var request = new RestRequest(Method.POST);
    request.AddHeader("Content-Type", "application/json");

    string requestBody = @"{
	""apiKey""     : """ + setup.CtpApiKey + @""", 
	""companyId""  : """ + CompanyID + @""",
	""paymentIds"" : [""" + ctpPaymentId + @"""]
}";

    request.AddParameter("application/json", requestBody, ParameterType.RequestBody);
    IRestResponse response = client.Execute(request);

    var queryResult = JObject.Parse(response.Content);
    var payments = (JArray)queryResult["payments"];

    return (JObject)payments?[0];
}
    }
}
