/*
 * Vault kinds use explicit values, CreditCard 0 and Ach 10, so values 1 to 9 are unnamed.
 */
namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
  public enum VaultType
  {
    CreditCard = 0,
    Ach = 10
  }
}
