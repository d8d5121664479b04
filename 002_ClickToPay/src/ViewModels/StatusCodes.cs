namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// The status codes returned in API responses
    /// </summary>
    public static class StatusCodes
    {
        /// <summary>
        /// The request succeeded
        /// </summary>
        public const decimal Success = 10000;

        /// <summary>
        /// The request could not be authorized
        /// </summary>
        public const decimal AuthorizationFailure = 20000;

        /// <summary>
        /// An unspecified system error occured
        /// </summary>
        public const decimal UnspecifiedSystemError = 30000;

        /// <summary>
        /// The request failed validation
        /// </summary>
        public const decimal GeneralValidationError = 30001;

        /// <summary>
        /// The requested operation was invalid
        /// </summary>
        public const decimal InvalidOperationException = 30002;

        /// <summary>
        /// The requested item was not found
        /// </summary>
        public const decimal ItemNotFoundException = 30003;
    }
}
