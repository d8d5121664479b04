/*
 * Payments are classed by card brand, Ach or Eft, with None as the default zero value.
 */
namespace Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders
{
  public enum PaymentClass
  {
    None,
    Visa,
    MasterCard,
    Discover,
    AmericanExpress,
    Ach, 
    Eft
  }
}
