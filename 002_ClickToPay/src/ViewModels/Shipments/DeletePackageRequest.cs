namespace Zaldetia.ClickToPay.Api.Client.ViewModels.Shipments
{
    /// <summary>
    /// Package delete
    /// </summary>
    public class DeletePackageRequest : DeleteShipmentRequest
    {
        /// <summary>
        /// The PackageNumber
        /// </summary>
        public string PackageNumber { get; set; }
    }
}
