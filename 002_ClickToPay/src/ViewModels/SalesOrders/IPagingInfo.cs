/*
 * Paging values are read-only and nullable, so either may be absent.
 */
namespace Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders
{
  public interface IPagingInfo
  {

    int? PageNumber { get; }

    int? PageLength { get; }

  }
}
