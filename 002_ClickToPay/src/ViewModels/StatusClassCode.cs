/*
 * Outcome classes start at 1, so the default zero matches no named member.
 */
namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
  public enum StatusClassCode
  {
    Success = 1,
    AuthorizationFailure,
    Error
  }
}
