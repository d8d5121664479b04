// The namespace that the client's view models import.
namespace Zaldetia.ClickToPay.Api.Client.Abstractions { }
