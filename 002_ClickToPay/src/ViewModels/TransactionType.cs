/*
 * Transaction kinds run from Sale 1 to External 5, and zero is unnamed.
 */
namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
  public enum TransactionType
  {
    Sale = 1,
    Auth,
    Validate,
    Capture,
    External
  }
}
