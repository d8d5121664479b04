/*
 * Payment kinds are numbered None 0, CreditCard 1, Ach 2 and Emv 4, so value 3 is unnamed.
 */
namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
  public enum PaymentType
  {
    None,
    CreditCard,
    Ach = 2,
    Emv = 4
  }

}
