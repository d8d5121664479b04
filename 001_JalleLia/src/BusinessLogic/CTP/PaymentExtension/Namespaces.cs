// Namespaces that PaymentViewModelV2 and PaymentInvoiceViewModelV2 import.
namespace Zaldetia.ClickToPay.Api.Client.Constants { }
namespace Zaldetia.ClickToPay.Api.Client.Enums { }
namespace Zaldetia.ClickToPay.Api.Client.Infrastructure.Converters { }
