// Namespaces that the client's view models (and its callers' view models) import.
namespace Zaldetia.ClickToPay.Api.Client.Abstractions { }
namespace Zaldetia.ClickToPay.Api.Client.Constants { }
namespace Zaldetia.ClickToPay.Api.Client.Enums { }
namespace Zaldetia.ClickToPay.Api.Client.Infrastructure.Converters { }
