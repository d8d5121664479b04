using System;
using System.Diagnostics.Contracts;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Zaldetia.ClickToPay.Api.Client.ViewModels;
using Zaldetia.ClickToPay.Api.Client.ViewModels.CardBins;
using Zaldetia.ClickToPay.Api.Client.ViewModels.Documents;
using Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders;
using Zaldetia.ClickToPay.Api.Client.ViewModels.Shipments;

namespace Zaldetia.ClickToPay.Api.Client
{
	/// <summary>
	/// This class is a wrapper around the JSON API endpoint for CTP.
	/// This class is also thread safe (all members are immutable, and
	/// the events are synchronized).
	/// </summary>
	public class ClientApi : IClientApi
	{
		/// <summary>
		/// This constructor is provided a CTP API endpoint, plus an
		/// instance of an IJsonProvider, in order to perform the
		/// serialization and deserialization.
		/// </summary>
		/// <param name="endpoint">The endpoint URL that the requests should be sent to.</param>
		/// <param name="jsonProvider">The provider that will be used to serialize and deserialize the JSON.</param>
		public ClientApi(
		    string endpoint,
		    IJsonProvider jsonProvider)
		{
			// Neither argument is checked. A null endpoint or provider fails only on the first
			// request, inside the try blocks, and so it reaches the caller wrapped in a
			// ClientApiException.
			this.Endpoint = endpoint;
			this.JsonProvider = jsonProvider;
		}

		// ====================================
		// ASYNC METHODS ----------------------
		// ====================================

		/// <summary>
		/// This is the async version of the Query method, but it wraps
		/// a single call to create an async exception handling mechanism,
		/// calling the same HandleAndGetException on failure and returning
		/// the exception to be thrown.
		/// </summary>
		/// <typeparam name="TRequest">The request type</typeparam>
		/// <typeparam name="TResponse">The response type</typeparam>
		/// <param name="url">The URL target within the API</param>
		/// <param name="request">The request object</param>
		/// <returns>The response object, deserialized from the response JSON</returns>
		private async Task<TResponse> QueryAsync<TRequest, TResponse>(string url, TRequest request)
		{
			// Each call creates its own HttpClient and disposes it when the method returns, so no
			// client is shared between calls or threads.
			using var client = new HttpClient();
			// Both raw strings start as null so the catch can show how far the call got. A null
			// request means serialization itself failed. A null response means the failure came
			// before the body was read.
			string? rawRequest = null;
			string? rawResponse = null;

			TResponse apiResponse;
			try
			{
				// Serialize the request into JSON and submit it via POST
				// to the CTP API. We do not set the ConfigureAwait(false)
				// because the same HandleAndGetException is used.
				rawRequest = JsonProvider.Serialize<TRequest>(request);
				// The HTTP status code is never checked, so an error status still has its body
				// read and deserialized like any other. The join keeps exactly one slash: endpoint
				// "x/api/" with route "/so/list" becomes "x/api/so/list", and so does "x/api" with
				// "so/list".
				using var response = await client.PostAsync(
				                   Endpoint.TrimEnd('/') + "/" + url.TrimStart('/'),
				                   new StringContent(rawRequest, Encoding.UTF8, "application/json")
				               );

				// Read and deserialize the response
				rawResponse = await response.Content.ReadAsStringAsync();
				// The async path has a single catch, so serialization, transport and parse errors
				// all carry the same message. The sync path uses two separate messages for these
				// cases.
				apiResponse = JsonProvider.Deserialize<TResponse>(rawResponse);
			}
			catch (Exception err)
			{
				// Handle the error and throw the expected exception
				throw HandleAndGetException(
				    "Error sending or receiving message from CTP API",
				    err,
				    rawRequest,
				    rawResponse
				);
			}

			return apiResponse;
		}

		//
		// ==================================================================
		//

		// ====================================
		// SYNC METHODS -----------------------
		// ====================================

		/// <summary>
		/// This is the primary method which sends a POST request to the
		/// CTP API. The request and response codes being serialized and
		/// deserialized must correctly match whatever is returned by the
		/// API or this will fail (as can be expected).
		/// </summary>
		/// <typeparam name="TRequest">The request type</typeparam>
		/// <typeparam name="TResponse">The response type</typeparam>
		/// <param name="url">The URL target within the API</param>
		/// <param name="request">The request object</param>
		/// <returns>The response object, deserialized from the response JSON</returns>
		private TResponse Query<TRequest, TResponse>(string url, TRequest request)
		{
			// Create the http client and format the request and the
			// variable to store the response.
			using var client = new HttpClient();
			string? rawRequest = null;
			// The response is assigned only if PostAsync succeeds. Because the catch always
			// throws, the compiler accepts its use in the next block.
			HttpResponseMessage? response;
			TResponse apiResponse;
			string? rawResponse = null;

			// Serialize the request into JSON and submit it via POST
			// to the CTP API.
			try
			{
				rawRequest = JsonProvider.Serialize<TRequest>(request);
				// In this sync path a failure from PostAsync arrives through Task.Result as an
				// AggregateException, so that wrapper, not the original error, becomes the
				// ClientApiException's inner exception. QueryAsync awaits instead, so its inner
				// exception is the original one.
				response = client.PostAsync(
				               Endpoint.TrimEnd('/') + "/" + url.TrimStart('/'),
				               new StringContent(rawRequest, Encoding.UTF8, "application/json")
				           ).Result;
			}
			catch (Exception err)
			{
				// No response is passed here, because nothing has been read yet at this stage.
				throw HandleAndGetException(
				    "Error when sending the request to CTP, before attempting to parse the response",
				    err,
				    rawRequest,
				    null
				);
			}

			try
			{
				// The response is disposed as soon as the body has been read. Deserialization
				// works only on the string, so it runs after disposal.
				using (response)
					rawResponse = response.Content.ReadAsStringAsync().Result;
				apiResponse = JsonProvider.Deserialize<TResponse>(rawResponse);
			}
			catch (Exception err)
			{
				throw HandleAndGetException(
				    "Error when attempting to parse the response from CTP",
				    err,
				    rawRequest,
				    rawResponse
				);
			}

			return apiResponse;
		}

		//
		// ==================================================================
		//

		// ====================================
		// OTHER ------------------------------
		// ====================================

		/// <summary>
		/// In either the case of an HTTP response or deserialization exception
		/// occurring, this method uses the events to notify the client
		/// of the error. It does not throw an exception; if the event
		/// handler itself raises an error, that error is attached to the
		/// returned exception. This method also wraps the actual
		/// error that occurred and returns this inner exception.
		/// </summary>
		/// <param name="message">The message describing the error</param>
		/// <param name="innerException">The error that occurred during the request</param>
		/// <param name="rawRequest">The raw request, for debugging purposes</param>
		/// <param name="rawResponse">The raw response, for debugging purposes</param>
		/// <returns>The exception that should be thrown</returns>
		private ClientApiException HandleAndGetException(
		    string message, Exception innerException,
		    string? rawRequest, string? rawResponse)
		{
			// Create the exception that should be handled. We then try
			// to invoke the method, and if the handler also fails, we
			// capture that exception and include it with the returned
			// exception.
			var handled = new ClientApiException(message, innerException, rawRequest, rawResponse);
			// Handlers run on the calling thread, after the exception is built and before it is
			// thrown. When no handler is attached, nothing is raised and the exception is returned
			// unchanged.
			try
			{
				// This Invoke is synchronous. If you attach many event
				// listeners to this event in a multi-threaded environment
				// then your event handlers will be slowed down when the
				// request fails to get around slower responses from the
				// other handlers. If this is an issue, either copy the
				// below event invocation into a new thread to make it
				// asynchronous or invoke the event asynchronously if
				// you need to issue responses in the order that they are
				// attached, or use thread pool async calls if the order
				// does not matter (faster).
				this.OnError?.Invoke(
				    this,
				    handled
				);
			}
			catch (Exception eventErr)
			{
				// The handler's failure is recorded rather than thrown, so the caller always
				// receives the ClientApiException built above. With several handlers attached, the
				// first one that throws stops the rest from running, because a multicast invoke
				// stops at the first exception.
				handled.EventHandlerException = eventErr;
			}
			// The exception is returned rather than thrown, and callers write "throw
			// HandleAndGetException(...)". This keeps the throw inside Query and QueryAsync and
			// lets the compiler see that those catch blocks never fall through.
			return handled;
		}

		//
		// ==================================================================
		//

		// ====================================
		// MEMBER VARIABLES -------------------
		// ====================================

		/// <summary>
		/// Defines the error event handler
		/// </summary>
		public event EventHandler<ClientApiException>? OnError;

		/// <summary>
		/// The endpoint for the API
		/// </summary>
		private string Endpoint { get; set; }

		/// <summary>
		/// The serialization provider
		/// </summary>
		private IJsonProvider JsonProvider { get; set; }

		//
		// ==================================================================
		//

		// ==========================================================
		// CTP API ACTIONS ------------------------------------------
		// WE DLEIBERATELY DEFINE ASYNC VS SYNC IN ORDER TO PRESERVE
		// CONFIGUREAWAIT FOR ASYNC FOR A SLIGHT BOOST IN ASYNC
		// PERFORMANCE.
		// ==========================================================

		public Task<CustomerResponseViewModel> CreateCustomerAsync(CreateCustomerRequestViewModel request) =>
		QueryAsync<CreateCustomerRequestViewModel, CustomerResponseViewModel>("customers/create", request);

		/// <summary>
		/// Update posts the same request type as create, but to its own route.
		/// </summary>
		public Task<CustomerResponseViewModel> UpdateCustomerAsync(CreateCustomerRequestViewModel request) =>
		QueryAsync<CreateCustomerRequestViewModel, CustomerResponseViewModel>("customers/update", request);

		public Task<CustomerResponseViewModel> RenumberCustomerAsync(RenumberCustomerRequestViewModel request) =>
		QueryAsync<RenumberCustomerRequestViewModel, CustomerResponseViewModel>("customers/renumber", request);

		public Task<CustomerResponseViewModel> QueryCustomerAsync(QueryCustomerRequestViewModel request) =>
		QueryAsync<QueryCustomerRequestViewModel, CustomerResponseViewModel>("customers/query", request);

		public Task<CustomerResponseViewModel> DeleteCustomerAsync(CustomerRequestViewModel request) =>
		QueryAsync<CustomerRequestViewModel, CustomerResponseViewModel>("customers/delete", request);

		public Task<CustomerResponseViewModel> DeleteCustomerVaultPaymentAsync(DeleteCustomerPaymentRequestViewModel request) =>
		QueryAsync<DeleteCustomerPaymentRequestViewModel, CustomerResponseViewModel>("customers/deleteVaultPayment", request);

		public CustomerResponseViewModel CreateCustomer(CreateCustomerRequestViewModel request) =>
		Query<CreateCustomerRequestViewModel, CustomerResponseViewModel>("customers/create", request);

		public CustomerResponseViewModel UpdateCustomer(CreateCustomerRequestViewModel request) =>
		Query<CreateCustomerRequestViewModel, CustomerResponseViewModel>("customers/update", request);

		public CustomerResponseViewModel RenumberCustomer(RenumberCustomerRequestViewModel request) =>
		Query<RenumberCustomerRequestViewModel, CustomerResponseViewModel>("customers/renumber", request);

		public CustomerResponseViewModel QueryCustomer(QueryCustomerRequestViewModel request) =>
		Query<QueryCustomerRequestViewModel, CustomerResponseViewModel>("customers/query", request);

		public CustomerResponseViewModel DeleteCustomer(CustomerRequestViewModel request) =>
		Query<CustomerRequestViewModel, CustomerResponseViewModel>("customers/delete", request);

		public CustomerResponseViewModel DeleteCustomerVaultPayment(DeleteCustomerPaymentRequestViewModel request) =>
		Query<DeleteCustomerPaymentRequestViewModel, CustomerResponseViewModel>("customers/deleteVaultPayment", request);
		

		// ====================================
		// INVOICES ---------------------------
		// ====================================

		public Task<BaseResponseViewModel> DeleteInvoiceAsync(DeleteInvoiceRequestViewModel request) =>
		QueryAsync<DeleteInvoiceRequestViewModel, BaseResponseViewModel>("invoices/delete", request);

		public Task<GetInvoiceCodeResponseViewModel> GetInvoiceCodeAsync(GetInvoiceCodeRequestViewModel request) =>
		QueryAsync<GetInvoiceCodeRequestViewModel, GetInvoiceCodeResponseViewModel>("invoices/getCode", request);

		public Task<CreateInvoiceResponseViewModel> CreateInvoiceAsync(CreateInvoiceRequestViewModel request) =>
		QueryAsync<CreateInvoiceRequestViewModel, CreateInvoiceResponseViewModel>("invoices/create", request);

		public Task<LogExternalPaymentResponseViewModel> LogExternalPaymentAsync(LogExternalPaymentRequestViewModel request) =>
		QueryAsync<LogExternalPaymentRequestViewModel, LogExternalPaymentResponseViewModel>("invoices/logExternalPayment", request);

		public Task<QueryInvoiceResponseViewModel> QueryInvoiceAsync(QueryInvoiceRequestViewModel request) =>
		QueryAsync<QueryInvoiceRequestViewModel, QueryInvoiceResponseViewModel>("invoices/query", request);

		public Task<UpdateInvoiceResponseViewModel> UpdateInvoiceAsync(UpdateInvoiceRequestViewModel request) =>
		QueryAsync<UpdateInvoiceRequestViewModel, UpdateInvoiceResponseViewModel>("invoices/update", request);

		/// <summary>
		/// Upsert reuses the create request and response types and differs only in its route.
		/// </summary>
		public Task<CreateInvoiceResponseViewModel> UpsertInvoiceAsync(CreateInvoiceRequestViewModel request) =>
		QueryAsync<CreateInvoiceRequestViewModel, CreateInvoiceResponseViewModel>("invoices/upsert", request);

		/// <summary>
		/// Invokes the invoices/list endpoint.
		/// </summary>
		public Task<ListDocumentsResponseViewModel> ListInvoicesAsync(ListDocumentsRequestViewModel request) =>
		QueryAsync<ListDocumentsRequestViewModel, ListDocumentsResponseViewModel>("invoices/list", request);

		
		/// <summary>
		/// The sync members below mirror the async ones above, route for route.
		/// </summary>
		public BaseResponseViewModel DeleteInvoice(DeleteInvoiceRequestViewModel request) =>
		Query<DeleteInvoiceRequestViewModel, BaseResponseViewModel>("invoices/delete", request);

		public GetInvoiceCodeResponseViewModel GetInvoiceCode(GetInvoiceCodeRequestViewModel request) =>
		Query<GetInvoiceCodeRequestViewModel, GetInvoiceCodeResponseViewModel>("invoices/getCode", request);

		public CreateInvoiceResponseViewModel CreateInvoice(CreateInvoiceRequestViewModel request) =>
		Query<CreateInvoiceRequestViewModel, CreateInvoiceResponseViewModel>("invoices/create", request);

		public LogExternalPaymentResponseViewModel LogExternalPayment(LogExternalPaymentRequestViewModel request) =>
		Query<LogExternalPaymentRequestViewModel, LogExternalPaymentResponseViewModel>("invoices/logExternalPayment", request);

		public QueryInvoiceResponseViewModel QueryInvoice(QueryInvoiceRequestViewModel request) =>
		Query<QueryInvoiceRequestViewModel, QueryInvoiceResponseViewModel>("invoices/query", request);

		public UpdateInvoiceResponseViewModel UpdateInvoice(UpdateInvoiceRequestViewModel request) =>
		Query<UpdateInvoiceRequestViewModel, UpdateInvoiceResponseViewModel>("invoices/update", request);

		public CreateInvoiceResponseViewModel UpsertInvoice(CreateInvoiceRequestViewModel request) =>
		Query<CreateInvoiceRequestViewModel, CreateInvoiceResponseViewModel>("invoices/upsert", request);

		/// <summary>
		/// Invokes the invoices/list endpoint.
		/// </summary>
		public ListDocumentsResponseViewModel ListInvoices(ListDocumentsRequestViewModel request) =>
		Query<ListDocumentsRequestViewModel, ListDocumentsResponseViewModel>("invoices/list", request);

		//
		// ==========================================================

		// ====================================
		// SALES ORDERS -----------------------
		// ====================================

		public Task<CreateResponseVm>
		CreateSalesOrderAsync(CreateRequestVm request) =>
		QueryAsync<CreateRequestVm, CreateResponseVm>("so/create", request);

		/// <summary>
		/// Update answers with the same response type as create.
		/// </summary>
		public Task<CreateResponseVm>
		UpdateSalesOrderAsync(UpdateRequestVm request) =>
		QueryAsync<UpdateRequestVm, CreateResponseVm>("so/update", request);

		public Task<GetSalesOrderCodeResponseViewModel>
		GetCodeSalesOrderAsync(GetSalesOrderCodeRequestViewModel request) =>
		QueryAsync<GetSalesOrderCodeRequestViewModel, GetSalesOrderCodeResponseViewModel>("so/getCode", request);

		/// <summary>
		/// Void takes the sales order DeleteRequestVm, and the route it posts to is "so/void".
		/// </summary>
		public Task<BaseResponseViewModel>
		VoidSalesOrderAsync(DeleteRequestVm request) =>
		QueryAsync<DeleteRequestVm, BaseResponseViewModel>("so/void", request);

		public Task<BaseResponseViewModel>
		RefundSalesOrderAsync(RefundRequestVm request) =>
		QueryAsync<RefundRequestVm, BaseResponseViewModel>("so/refund", request);

		public Task<QueryResponseVm>
		QuerySalesOrderAsync(QueryRequestVm request) =>
		QueryAsync<QueryRequestVm, QueryResponseVm>("so/query", request);

		public Task<ListDocumentsResponseViewModel>
		ListSalesOrdersAsync(ListDocumentsRequestViewModel request) =>
		QueryAsync<ListDocumentsRequestViewModel, ListDocumentsResponseViewModel>("so/list", request);

		//
		// =======================================

		public CreateResponseVm CreateSalesOrder(CreateRequestVm request) =>
		Query<CreateRequestVm, CreateResponseVm>("so/create", request);

		public CreateResponseVm UpdateSalesOrder(UpdateRequestVm request) =>
		Query<UpdateRequestVm, CreateResponseVm>("so/update", request);

		public GetSalesOrderCodeResponseViewModel GetCodeSalesOrder(GetSalesOrderCodeRequestViewModel request) =>
		Query<GetSalesOrderCodeRequestViewModel, GetSalesOrderCodeResponseViewModel>("so/getCode", request);

		public BaseResponseViewModel VoidSalesOrder(DeleteRequestVm request) =>
		Query<DeleteRequestVm, BaseResponseViewModel>("so/void", request);

		public BaseResponseViewModel RefundSalesOrder(RefundRequestVm request) =>
		Query<RefundRequestVm, BaseResponseViewModel>("so/refund", request);

		public QueryResponseVm QuerySalesOrder(QueryRequestVm request) =>
		Query<QueryRequestVm, QueryResponseVm>("so/query", request);

		public ListDocumentsResponseViewModel ListSalesOrders(ListDocumentsRequestViewModel request) =>
		Query<ListDocumentsRequestViewModel, ListDocumentsResponseViewModel>("so/list", request);

		//
		// ==========================================================

		// ====================================
		// PAYMENTS ---------------------------
		// ====================================

		public Task<BaseResponseViewModel>
		MarkPaymentRetrievedAsync(MarkPaymentRetrievedRequestViewModel request) =>
		QueryAsync<MarkPaymentRetrievedRequestViewModel, BaseResponseViewModel>("payments/markRetrieved", request);

		/// <summary>
		/// Every T posts to the same "payments/query" route, and T only decides how the answer is
		/// deserialized. T must derive from QueryPaymentsResponseViewModel.
		/// </summary>
		public Task<T>
		QueryPaymentsAsync<T>(QueryPaymentsRequestViewModel request)
		where T : QueryPaymentsResponseViewModel =>
		QueryAsync<QueryPaymentsRequestViewModel, T>("payments/query", request);

		public Task<ReversePaymentResponseViewModel>
		ReversePaymentAsync(ReversePaymentRequestViewModel request) =>
		QueryAsync<ReversePaymentRequestViewModel, ReversePaymentResponseViewModel>("payments/reverse", request);

		//
		// =========================================

		public BaseResponseViewModel
		MarkPaymentRetrieved(MarkPaymentRetrievedRequestViewModel request) =>
		Query<MarkPaymentRetrievedRequestViewModel, BaseResponseViewModel>("payments/markRetrieved", request);

		/// <summary>
		/// This is the same route and constraint as QueryPaymentsAsync, run through the blocking
		/// path.
		/// </summary>
		public T
		QueryPayments<T>(QueryPaymentsRequestViewModel request)
		where T : QueryPaymentsResponseViewModel =>
		Query<QueryPaymentsRequestViewModel, T>("payments/query", request);

		public ReversePaymentResponseViewModel
		ReversePayment(ReversePaymentRequestViewModel request) =>
		Query<ReversePaymentRequestViewModel, ReversePaymentResponseViewModel>("payments/reverse", request);
		
		

		// ====================================
		// SHIPMENTS --------------------------
		// ====================================

		public Task<BaseResponseViewModel>
		UpsertShipmentAsync(UpsertShipmentRequest request) =>
		QueryAsync<UpsertShipmentRequest, BaseResponseViewModel>("shipments/upsert", request);

		public Task<QueryShipmentsResponse>
		QueryShipmentsAsync(QueryShipmentsRequest request) =>
		QueryAsync<QueryShipmentsRequest, QueryShipmentsResponse>("shipments/query", request);

		public Task<BaseResponseViewModel>
		DeleteShipmentAsync(DeleteShipmentRequest request) =>
		QueryAsync<DeleteShipmentRequest, BaseResponseViewModel>("shipments/delete", request);

		public Task<BaseResponseViewModel>
		DeletePackageAsync(DeletePackageRequest request) =>
		QueryAsync<DeletePackageRequest, BaseResponseViewModel>("shipments/deletePackage", request);

		//
		// =========================================

		public BaseResponseViewModel
		UpsertShipment(UpsertShipmentRequest request) =>
		Query<UpsertShipmentRequest, BaseResponseViewModel>("shipments/upsert", request);

		public QueryShipmentsResponse
		QueryShipments(QueryShipmentsRequest request) =>
		Query<QueryShipmentsRequest, QueryShipmentsResponse>("shipments/query", request);

		public BaseResponseViewModel
		DeleteShipment(DeleteShipmentRequest request) =>
		Query<DeleteShipmentRequest, BaseResponseViewModel>("shipments/delete", request);

		public BaseResponseViewModel
		DeletePackage(DeletePackageRequest request) =>
		Query<DeletePackageRequest, BaseResponseViewModel>("shipments/deletePackage", request);

		//
		// ==========================================================

		// ====================================
		// FEES -------------------------------
		// ====================================

		public Task<AreFeesEnabledResponseViewModel>
		AreFeesEnabledAsync(BaseRequestViewModel request) =>
		QueryAsync<BaseRequestViewModel, AreFeesEnabledResponseViewModel>("fees/areEnabled", request);

		public Task<BaseResponseViewModel>
		DeleteFeeAsync(DeleteFeeRequestViewModel request) =>
		QueryAsync<DeleteFeeRequestViewModel, BaseResponseViewModel>("fees/delete", request);

		public Task<BaseResponseViewModel>
		SetFeeAsync(SetFeeRequestViewModel request) =>
		QueryAsync<SetFeeRequestViewModel, BaseResponseViewModel>("fees/set", request);

		//
		// =========================================

		public AreFeesEnabledResponseViewModel
		AreFeesEnabled(BaseRequestViewModel request) =>
		Query<BaseRequestViewModel, AreFeesEnabledResponseViewModel>("fees/areEnabled", request);

		public BaseResponseViewModel
		DeleteFee(DeleteFeeRequestViewModel request) =>
		Query<DeleteFeeRequestViewModel, BaseResponseViewModel>("fees/delete", request);

		public BaseResponseViewModel
		SetFee(SetFeeRequestViewModel request) =>
		Query<SetFeeRequestViewModel, BaseResponseViewModel>("fees/set", request);
		
		// ====================================
		// CARDBINS  --------------------------
		// ====================================

		public CardBinResponseViewModel GetBinInformation(CardBinRequestViewModel request) =>
			Query<CardBinRequestViewModel, CardBinResponseViewModel>("cardBins/getBinInformation", request);
	}
}
