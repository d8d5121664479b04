/*
 * Request models must carry an API key and ErpMetaData, both settable.
 */
namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
  public interface IRequestViewModel
  {
    string ApiKey { get; set; }

    ErpMetaData ErpMetaData { get; set; }
  }

}
