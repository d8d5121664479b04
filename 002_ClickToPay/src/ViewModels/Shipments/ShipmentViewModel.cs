/*
 * One shipment of a document: number, date, quantity and packages.
 */
using System;
using System.Collections.Generic;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels.Shipments
{
    public class ShipmentViewModel
    {
        public string DocumentId { get; set; }
        public string Number { get; set; }
        public DateTime ShipmentDate { get; set; }
        /// <summary>
        /// Starts empty, so it is non-null unless assigned null.
        /// </summary>
        public List<PackageViewModel> Packages { get; set; } = new List<PackageViewModel>();
        public int ShipmentQuantity { get; set; }
    }
}
