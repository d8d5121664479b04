/*
 * Payment gateways are listed here, with None as the default zero value.
 */
namespace Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders
{
  public enum Gateway
  {
    None,
    Nmi,
    Repay,
    Erp
  }
}
