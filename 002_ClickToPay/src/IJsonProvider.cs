namespace Zaldetia.ClickToPay.Api.Client
{
    /// <summary>
    /// Serialize takes the declared type T rather than object, so an implementation can use that
    /// type even when obj is null.
    /// </summary>
    public interface IJsonProvider
    {
        /// <summary>
        /// Serialize an object instance to it's JSON string representation
        /// </summary>
        /// <typeparam name="T">Object type of the given instance</typeparam>
        /// <param name="obj">Object instance</param>
        /// <returns>The JSON string</returns>
        string Serialize<T>(T obj);

        /// <summary>
        /// Deserialize an object instance from it's string JSON representation
        /// </summary>
        /// <typeparam name="T">Object type of the expected instance after deserialization</typeparam>
        /// <param name="json">The JSON representation of the object instance</param>
        /// <returns>The deserialized instance</returns>
        T Deserialize<T>(string json);
    }
}
