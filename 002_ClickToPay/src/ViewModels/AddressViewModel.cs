namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model containing address information for invoices
    /// </summary>
    public class AddressViewModel
    {
        /// <summary>
        /// The company name at the address
        /// </summary>
        public string Company { get; set; }

        /// <summary>
        /// Line 1 of the street address
        /// </summary>
        public string Line1 { get; set; }

        /// <summary>
        /// Line 2 of the street address
        /// </summary>
        public string Line2 { get; set; }

        /// <summary>
        /// The address City
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// The address Country
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// The addressee of the address first name
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// The addressee of the address last name
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// The address postal code
        /// </summary>
        public string PostalCode { get; set; }

        /// <summary>
        /// The address State (or Region for Canada)
        /// </summary>
        public string State { get; set; }
    }
}
