/*
 * Response to a shipment query, listing the shipments found for the requested document.
 */
using System.Collections.Generic;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels.Shipments
{
    public class QueryShipmentsResponse : BaseResponseViewModel
    {
        /// <summary>
        /// Collection of shipments
        /// </summary>
        public List<ShipmentViewModel> Shipments { get; set; }
    }
}
