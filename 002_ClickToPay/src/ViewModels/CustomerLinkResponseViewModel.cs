using System;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// Object representing customer link attributes for responses
    /// </summary>
    public class CustomerLinkResponseViewModel
    {
        /// <summary>
        /// The code string in the customer link URL
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// The friendly display name of the link
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Date/time when the link expires by default
        /// </summary>
        public DateTime? Expiration { get; set; }

        /// <summary>
        /// Is there an autentication password set on the link
        /// </summary>
        public bool HasPassword { get; set; }
    }
}
