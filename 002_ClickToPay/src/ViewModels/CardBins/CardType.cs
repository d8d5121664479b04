/*
 * Card kinds: Credit is 0, so it is also the default value, and Debit is 1.
 */
namespace Zaldetia.ClickToPay.Api.Client.ViewModels.CardBins
{
  public enum CardType
  {
    Credit,
    Debit
  }

}
