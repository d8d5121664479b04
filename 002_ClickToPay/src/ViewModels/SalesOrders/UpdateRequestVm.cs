/*
 * Sales order update request that reuses every create field unchanged.
 */
using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels.SalesOrders
{
    [XmlRoot(ElementName = "Request")]
    public class UpdateRequestVm : CreateRequestVm
    {
    }
}
