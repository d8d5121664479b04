/*
 * States run from None 0 to Completed 4, so an unset value reads as None.
 */
namespace Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders
{
  public enum SoStatus
  {
    None,
    Active,
    Paid,
    Imported,
    Completed
  }
}
