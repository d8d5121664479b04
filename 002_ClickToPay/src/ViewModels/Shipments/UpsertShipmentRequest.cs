
/*
 * Request wrapping the single shipment to insert or update.
 */
namespace Zaldetia.ClickToPay.Api.Client.ViewModels.Shipments
{
    public class UpsertShipmentRequest : BaseRequestViewModel
    {
        public ShipmentViewModel Shipment { get; set; }
    }
}
