using System;

namespace Zaldetia.ClickToPay.Api.Client 
{
    /// <summary>
    /// Exception class to be thrown by the Client API for any exception that is recognized and not caused by a <see cref="HttpException"/>
    /// </summary>
    public class ClientApiException : Exception
    {
        /// <summary>
        /// The raw request JSON if it can be discovered
        /// </summary>
        public string RawRequest { get; } = null;

        /// <summary>
        /// The raw response JSON if it can be discovered
        /// </summary>
        public string RawResponse { get; } = null;

        /// <summary>
        /// The <see cref="Exception"/> which occured within an event handler that this <see cref="ClientApiException"/> wraps
        /// </summary>
        public Exception EventHandlerException { get; set; } = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="innerException">The inner exception</param>
        /// <param name="rawRequest">The raw request</param>
        /// <param name="rawResponse">The raw response</param>
        public ClientApiException(string message, Exception innerException, string rawRequest, string rawResponse) : base(message, innerException)
        {
            // RawRequest and RawResponse are get-only, so this constructor is the only place they
            // are set. Either may be null when the JSON could not be found.
            RawRequest = rawRequest;
            // Unlike these two, EventHandlerException stays settable after construction and is
            // null until a caller assigns it.
            RawResponse = rawResponse;
        }
    }
}
