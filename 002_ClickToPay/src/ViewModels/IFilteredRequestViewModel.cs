/*
 * Request models that accept filtering expose a settable list of Filter entries.
 */
using System.Collections.Generic;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
  public interface IFilteredRequestViewModel
  {
    List<Filter> Filters { get; set; }
  }

}
