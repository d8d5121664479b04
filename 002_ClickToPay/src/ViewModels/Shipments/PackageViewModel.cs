using System;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels.Shipments
{
    /// <summary>
    /// Package Details
    /// </summary>
    public class PackageViewModel
    {
        /// <summary>
        /// The que package number
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// The package carrier
        /// </summary>
        public string Carrier { get; set; }

        /// <summary>
        /// The package tracking number
        /// </summary>
        public string TrackingNumber { get; set; }

        /// <summary>
        /// The shipped date
        /// </summary>
        public DateTime? ShippedDate { get; set; }

        /// <summary>
        /// How many boxes are in the package
        /// </summary>
        public int BoxCount { get; set; } = 1;
    }
}
