using Zaldetia.ClickToPay.Api.Client.ViewModels;
using Zaldetia.ClickToPay.Api.Client.ViewModels.Documents;
using Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders;
using Zaldetia.ClickToPay.Api.Client.ViewModels.Shipments;
using Zaldetia.ClickToPay.Api.Client.ViewModels.CardBins;
using System;
using System.Threading.Tasks;

namespace Zaldetia.ClickToPay.Api.Client
{
    /// <summary>
    /// ClientApi raises OnError on both its sync and async paths, each time just before it throws a
    /// ClientApiException. Every async member has a sync twin that takes the same request type and
    /// returns the same answer type. GetBinInformation is the only member with no async form.
    /// Several members share types across routes. UpdateCustomer takes the create request,
    /// UpsertInvoice takes the create request and returns the create answer, and UpdateSalesOrder
    /// returns the create answer. A caller cannot tell these operations apart by their types, only
    /// by which member it calls. QueryPayments and QueryPaymentsAsync leave the answer type to the
    /// caller, limited to types derived from QueryPaymentsResponseViewModel. AreFeesEnabled takes
    /// the plain BaseRequestViewModel.
    /// </summary>
    public interface IClientApi
    {
        /// <summary>
        ///   Subscribe to this event to receive exceptions that occur when sync calls are used
        ///   This is made available to facilitate legacy code and should not be used for new development
        /// </summary>
        event EventHandler<ClientApiException> OnError;

        /// <summary>
        ///   Creates a customer
        /// </summary>
        /// <param name="request">The customer create request</param>
        /// <returns>The result of the create process</returns>
        Task<CustomerResponseViewModel> CreateCustomerAsync(CreateCustomerRequestViewModel request);

        /// <summary>
        ///   Updates a customer
        /// </summary>
        /// <param name="request">The customer update request</param>
        /// <returns>The result of the update process</returns>
        Task<CustomerResponseViewModel> UpdateCustomerAsync(CreateCustomerRequestViewModel request);

        /// <summary>
        ///   Renumbers a customer
        /// </summary>
        /// <param name="request">The renumber customer request</param>
        /// <returns>The result of the renumber process</returns>
        Task<CustomerResponseViewModel> RenumberCustomerAsync(RenumberCustomerRequestViewModel request);

        /// <summary>
        ///   Queries a customer
        /// </summary>
        /// <param name="request">The customer query request</param>
        /// <returns>The result of the query process</returns>
        Task<CustomerResponseViewModel> QueryCustomerAsync(QueryCustomerRequestViewModel request);

        /// <summary>
        ///   Deletes a customer
        /// </summary>
        /// <param name="request">The customer request</param>
        /// <returns>The result of the delete process</returns>
        Task<CustomerResponseViewModel> DeleteCustomerAsync(CustomerRequestViewModel request);

        /// <summary>
        ///   Deletes a tokenized credit card or cached bank account
        /// </summary>
        /// <param name="request">The request payment information</param>
        /// <returns>The response from API after processing the delete request</returns>
        Task<CustomerResponseViewModel> DeleteCustomerVaultPaymentAsync(DeleteCustomerPaymentRequestViewModel request);

        /// <summary>
        ///   Creates a customer
        /// </summary>
        /// <param name="request">The customer create request</param>
        /// <returns>The result of the create process</returns>
        CustomerResponseViewModel CreateCustomer(CreateCustomerRequestViewModel request);

        /// <summary>
        ///   Updates a customer
        /// </summary>
        /// <param name="request">The customer update request</param>
        /// <returns>The result of the update process</returns>
        CustomerResponseViewModel UpdateCustomer(CreateCustomerRequestViewModel request);

        /// <summary>
        ///   Renumbers a customer
        /// </summary>
        /// <param name="request">The renumber customer request</param>
        /// <returns>The result of the renumber process</returns>
        CustomerResponseViewModel RenumberCustomer(RenumberCustomerRequestViewModel request);

        /// <summary>
        ///   Queries a customer
        /// </summary>
        /// <param name="request">The customer query request</param>
        /// <returns>The result of the query process</returns>
        CustomerResponseViewModel QueryCustomer(QueryCustomerRequestViewModel request);

        /// <summary>
        ///   Deletes a customer
        /// </summary>
        /// <param name="request">The customer request</param>
        /// <returns>The result of the delete process</returns>
        CustomerResponseViewModel DeleteCustomer(CustomerRequestViewModel request);

        /// <summary>
        ///   Deletes a tokenized credit card or cached bank account
        /// </summary>
        /// <param name="request">The request payment information</param>
        /// <returns>The response from API after processing the delete request</returns>
        CustomerResponseViewModel DeleteCustomerVaultPayment(DeleteCustomerPaymentRequestViewModel request);

        /// <summary>
        ///   Deletes an invoice
        /// </summary>
        /// <param name="request">The invoice request</param>
        /// <returns>The result of the delete process</returns>
        Task<BaseResponseViewModel> DeleteInvoiceAsync(DeleteInvoiceRequestViewModel request);

        /// <summary>
        ///   Gets a unique auto login token and the invoice hosted link
        /// </summary>
        /// <param name="request">The invoice request</param>
        /// <returns>The result of the get code process</returns>
        Task<GetInvoiceCodeResponseViewModel> GetInvoiceCodeAsync(GetInvoiceCodeRequestViewModel request);

        /// <summary>
        ///   Creates an invoice
        /// </summary>
        /// <param name="request">The invoice create request</param>
        /// <returns>The result of the create process</returns>
        Task<CreateInvoiceResponseViewModel> CreateInvoiceAsync(CreateInvoiceRequestViewModel request);

        /// <summary>
        ///   Logs an external payment
        /// </summary>
        /// <param name="request">The external payment request</param>
        /// <returns>The result of sending the external payment</returns>
        Task<LogExternalPaymentResponseViewModel> LogExternalPaymentAsync(LogExternalPaymentRequestViewModel request);

        /// <summary>
        ///   Gets an invoice
        /// </summary>
        /// <param name="request">The query request</param>
        /// <returns>The result of the query process</returns>
        Task<QueryInvoiceResponseViewModel> QueryInvoiceAsync(QueryInvoiceRequestViewModel request);

        /// <summary>
        ///   Updates an invoice
        /// </summary>
        /// <param name="request">The invoice update request</param>
        /// <returns>The result of the update process</returns>
        Task<UpdateInvoiceResponseViewModel> UpdateInvoiceAsync(UpdateInvoiceRequestViewModel request);

        /// <summary>
        ///   Upserts an invoice (updates if exists, else create)
        /// </summary>
        /// <param name="request">The invoice request</param>
        /// <returns>The result of the upsert process</returns>
        Task<CreateInvoiceResponseViewModel> UpsertInvoiceAsync(CreateInvoiceRequestViewModel request);

        /// <summary>
        ///   Gets a block of Invoice Documents
        /// </summary>
        /// <param name="request">The list document request</param>
        /// <returns>A block of Invoice Documents</returns>
        Task<ListDocumentsResponseViewModel> ListInvoicesAsync(ListDocumentsRequestViewModel request);

        /// <summary>
        ///   Deletes an invoice
        /// </summary>
        /// <param name="request">The invoice request</param>
        /// <returns>The result of the delete process</returns>
        BaseResponseViewModel DeleteInvoice(DeleteInvoiceRequestViewModel request);

        /// <summary>
        ///   Gets a unique auto login token and the invoice hosted link
        /// </summary>
        /// <param name="request">The invoice request</param>
        /// <returns>The result of the get code process</returns>
        GetInvoiceCodeResponseViewModel GetInvoiceCode(GetInvoiceCodeRequestViewModel request);

        /// <summary>
        ///   Creates an invoice
        /// </summary>
        /// <param name="request">The invoice create request</param>
        /// <returns>The result of the create process</returns>
        CreateInvoiceResponseViewModel CreateInvoice(CreateInvoiceRequestViewModel request);

        /// <summary>
        ///   Logs an external payment
        /// </summary>
        /// <param name="request">The external payment request</param>
        /// <returns>The result of sending the external payment</returns>
        LogExternalPaymentResponseViewModel LogExternalPayment(LogExternalPaymentRequestViewModel request);

        /// <summary>
        ///   Gets an invoice
        /// </summary>
        /// <param name="request">The query request</param>
        /// <returns>The result of the query process</returns>
        QueryInvoiceResponseViewModel QueryInvoice(QueryInvoiceRequestViewModel request);

        /// <summary>
        ///   Updates an invoice
        /// </summary>
        /// <param name="request">The invoice update request</param>
        /// <returns>The result of the update process</returns>
        UpdateInvoiceResponseViewModel UpdateInvoice(UpdateInvoiceRequestViewModel request);

        /// <summary>
        ///   Upserts an invoice (updates if exists, else create)
        /// </summary>
        /// <param name="request">The invoice request</param>
        /// <returns>The result of the upsert process</returns>
        CreateInvoiceResponseViewModel UpsertInvoice(CreateInvoiceRequestViewModel request);

        /// <summary>
        ///   Gets a block of Invoice Documents
        /// </summary>
        /// <param name="request">The list document request</param>
        /// <returns>A block of Invoice Documents</returns>
        ListDocumentsResponseViewModel ListInvoices(ListDocumentsRequestViewModel request);

        /// <summary>
        ///   Creates an sales order
        /// </summary>
        /// <param name="request">The sales order create request</param>
        /// <returns>The result of the create process</returns>
        Task<CreateResponseVm> CreateSalesOrderAsync(CreateRequestVm request);

        /// <summary>
        ///   Updates an sales order
        /// </summary>
        /// <param name="request">The sales order update request</param>
        /// <returns>The result of the update process</returns>
        Task<CreateResponseVm> UpdateSalesOrderAsync(UpdateRequestVm request);

        /// <summary>
        ///   Gets a unique auto login token and the sales order hosted link
        /// </summary>
        /// <param name="request">The sales order request</param>
        /// <returns>The result of the get code process</returns>
        Task<GetSalesOrderCodeResponseViewModel> GetCodeSalesOrderAsync(GetSalesOrderCodeRequestViewModel request);

        /// <summary>
        ///   Voids a sales order
        /// </summary>
        /// <param name="request">The sales order request</param>
        /// <returns>The result of the void process</returns>
        Task<BaseResponseViewModel> VoidSalesOrderAsync(DeleteRequestVm request);

        /// <summary>
        ///   Refunds a sales order
        /// </summary>
        /// <param name="request">The sales order request</param>
        /// <returns>The result of the refund process</returns>
        Task<BaseResponseViewModel> RefundSalesOrderAsync(RefundRequestVm request);

        /// <summary>
        ///   Gets a sales order
        /// </summary>
        /// <param name="request">The query request</param>
        /// <returns>The result of the query process</returns>
        Task<QueryResponseVm> QuerySalesOrderAsync(QueryRequestVm request);

        /// <summary>
        ///   Gets a block of Sales Order Documents
        /// </summary>
        /// <param name="request">The list document request</param>
        /// <returns>A block of Sales Order Documents</returns>
        Task<ListDocumentsResponseViewModel> ListSalesOrdersAsync(ListDocumentsRequestViewModel request);

        /// <summary>
        ///   Creates an sales order
        /// </summary>
        /// <param name="request">The sales order create request</param>
        /// <returns>The result of the create process</returns>
        CreateResponseVm CreateSalesOrder(CreateRequestVm request);

        /// <summary>
        ///   Updates an sales order
        /// </summary>
        /// <param name="request">The sales order update request</param>
        /// <returns>The result of the update process</returns>
        CreateResponseVm UpdateSalesOrder(UpdateRequestVm request);

        /// <summary>
        ///   Gets a unique auto login token and the sales order hosted link
        /// </summary>
        /// <param name="request">The sales order request</param>
        /// <returns>The result of the get code process</returns>
        GetSalesOrderCodeResponseViewModel GetCodeSalesOrder(GetSalesOrderCodeRequestViewModel request);

        /// <summary>
        ///   Voids a sales order
        /// </summary>
        /// <param name="request">The sales order request</param>
        /// <returns>The result of the void process</returns>
        BaseResponseViewModel VoidSalesOrder(DeleteRequestVm request);

        /// <summary>
        ///   Refunds a sales order
        /// </summary>
        /// <param name="request">The sales order request</param>
        /// <returns>The result of the refund process</returns>
        BaseResponseViewModel RefundSalesOrder(RefundRequestVm request);

        /// <summary>
        ///   Gets a sales order
        /// </summary>
        /// <param name="request">The query request</param>
        /// <returns>The result of the query process</returns>
        QueryResponseVm QuerySalesOrder(QueryRequestVm request);

        /// <summary>
        ///   Gets a block of Sales Order Documents
        /// </summary>
        /// <param name="request">The list document request</param>
        /// <returns>A block of Sales Order Documents</returns>
        ListDocumentsResponseViewModel ListSalesOrders(ListDocumentsRequestViewModel request);

        /// <summary>
        ///   Marks a payment as retrieved
        /// </summary>
        /// <param name="request">The payment retrieved request</param>
        /// <returns>The response from the API</returns>
        Task<BaseResponseViewModel> MarkPaymentRetrievedAsync(MarkPaymentRetrievedRequestViewModel request);

        /// <summary>
        ///   Queries payments
        /// </summary>
        /// <typeparam name="T">The specialized response type that should be returned from the API to the caller</typeparam>
        /// <param name="request">The query payments request</param>
        /// <returns>The response from the API</returns>
        Task<T> QueryPaymentsAsync<T>(QueryPaymentsRequestViewModel request)
            where T : QueryPaymentsResponseViewModel;

        /// <summary>
        ///   Reverses a payment
        /// </summary>
        /// <param name="request">The reverse payment request</param>
        /// <returns>The response from the API</returns>
        Task<ReversePaymentResponseViewModel> ReversePaymentAsync(ReversePaymentRequestViewModel request);

        /// <summary>
        ///   Marks a payment as retrieved
        /// </summary>
        /// <param name="request">The payment retrieved request</param>
        /// <returns>The response from the API</returns>
        BaseResponseViewModel MarkPaymentRetrieved(MarkPaymentRetrievedRequestViewModel request);

        /// <summary>
        ///   Queries payments
        /// </summary>
        /// <typeparam name="T">The specialized response type that should be returned from the API to the caller</typeparam>
        /// <param name="request">The query payments request</param>
        /// <returns>The response from the API</returns>
        T QueryPayments<T>(QueryPaymentsRequestViewModel request)
            where T : QueryPaymentsResponseViewModel;

        /// <summary>
        ///   Reverses a payment
        /// </summary>
        /// <param name="request">The reverse payment request</param>
        /// <returns>The response from the API</returns>
        ReversePaymentResponseViewModel ReversePayment(ReversePaymentRequestViewModel request);

        /// <summary>
        /// Insert / Updates a Sales Order shipment and packages/tracking numbers
        /// </summary>
        /// <param name="request">The shipment data</param>
        /// <returns>The response from the API</returns>
        Task<BaseResponseViewModel> UpsertShipmentAsync(UpsertShipmentRequest request);

        /// <summary>
        /// Queries Shipment for a given Document ID, which is a solution to create a packing slip
        /// </summary>
        /// <param name="request">The shipment query request</param>
        /// <returns>The shipments of the document</returns>
        Task<QueryShipmentsResponse> QueryShipmentsAsync(QueryShipmentsRequest request);

        /// <summary>
        /// Deletes a package including all of its Tracking Numbers
        /// </summary>
        /// <param name="request">The delete shipment request</param>
        /// <returns>The response from the API</returns>
        Task<BaseResponseViewModel> DeleteShipmentAsync(DeleteShipmentRequest request);

        /// <summary>
        /// Deletes a shipping label and its tracking number(s)
        /// </summary>
        /// <param name="request">The delete package request</param>
        /// <returns>The response from the API</returns>
        Task<BaseResponseViewModel> DeletePackageAsync(DeletePackageRequest request);

        /// <summary>
        /// Insert / Updates a Sales Order shipment and packages/tracking numbers
        /// </summary>
        /// <param name="request">The shipment data</param>
        /// <returns>The response from the API</returns>
        BaseResponseViewModel UpsertShipment(UpsertShipmentRequest request);

        /// <summary>
        /// Queries Shipment for a given Document ID, which is a solution to create a packing slip
        /// </summary>
        /// <param name="request">The shipment query request</param>
        /// <returns>The shipments of the document</returns>
        QueryShipmentsResponse QueryShipments(QueryShipmentsRequest request);

        /// <summary>
        /// Deletes a package including all of its Tracking Numbers
        /// </summary>
        /// <param name="request">The delete shipment request</param>
        /// <returns>The response from the API</returns>
        BaseResponseViewModel DeleteShipment(DeleteShipmentRequest request);

        /// <summary>
        /// Deletes a shipping label and its tracking number(s)
        /// </summary>
        /// <param name="request">The delete package request</param>
        /// <returns>The response from the API</returns>
        BaseResponseViewModel DeletePackage(DeletePackageRequest request);

        /// <summary>
        /// Asynchronously determines if fees (surcharges) are enabled for a given company
        /// </summary>
        /// <param name="request">The request identifying the company</param>
        /// <returns>Whether fees are enabled</returns>
        Task<AreFeesEnabledResponseViewModel> AreFeesEnabledAsync(BaseRequestViewModel request);
        
        /// <summary>
        /// Asynchronously deletes a Surcharge.
        /// </summary>
        /// <param name="request">The delete fee request</param>
        /// <returns>The response from the API</returns>
        Task<BaseResponseViewModel> DeleteFeeAsync(DeleteFeeRequestViewModel request);

        /// <summary>
        /// Asynchronously creates/updates a Surcharge.
        /// </summary>
        /// <param name="request">The set fee request</param>
        /// <returns>The response from the API</returns>
        Task<BaseResponseViewModel> SetFeeAsync(SetFeeRequestViewModel request);

        /// <summary>
        /// Determines if fees (surcharges) are enabled for a given company
        /// </summary>
        /// <param name="request">The request identifying the company</param>
        /// <returns>Whether fees are enabled</returns>
        AreFeesEnabledResponseViewModel AreFeesEnabled(BaseRequestViewModel request);

        /// <summary>
        /// Deletes a Surcharge.
        /// </summary>
        /// <param name="request">The delete fee request</param>
        /// <returns>The response from the API</returns>
        BaseResponseViewModel DeleteFee(DeleteFeeRequestViewModel request);

        /// <summary>
        /// Creates/updates a Surcharge.
        /// </summary>
        /// <param name="request">The set fee request</param>
        /// <returns>The response from the API</returns>
        BaseResponseViewModel SetFee(SetFeeRequestViewModel request);

        /// <summary>
        /// Fetch information on a given bin
        /// </summary>
        /// <param name="request">An object informing the API of the details we need </param>
        /// <returns>A response object containing the details of the bin</returns>
        CardBinResponseViewModel GetBinInformation(CardBinRequestViewModel request);
    }
}
