/*
 * Response carrying the link code returned for a sales order.
 */
namespace Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders
{
    public class GetSalesOrderCodeResponseViewModel : BaseResponseViewModel
    {
        public string ClickToPayLinkCode { get; set; }
    }
}
