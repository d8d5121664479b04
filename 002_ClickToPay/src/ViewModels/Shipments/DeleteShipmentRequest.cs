namespace Zaldetia.ClickToPay.Api.Client.ViewModels.Shipments
{
    /// <summary>
    /// Shipment delete
    /// </summary>
    public class DeleteShipmentRequest : QueryShipmentsRequest
    {
        /// <summary>
        /// The ShipmentNumber
        /// </summary>
        public string ShipmentNumber { get; set; }
    }
}
