/*
 * Resolves a ClientApi method by reflection, builds its request from JSON, invokes it and prints
 * the answer. The lookup takes public instance methods declared on ClientApi itself, ignoring
 * case, and a generic method is first closed over an answer type. Exit code 2 means bad usage or
 * an unknown method, 1 an unresolved answer type or a caught exception, and 0 success.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Zaldetia.ClickToPay.Api.Client;
using Zaldetia.ClickToPay.Api.Client.ViewModels;

namespace Zaldetia.ClickToPay.Api.Client.Example
{
    /// <summary>
    /// The library's example: calls one ClientApi method with a request read from JSON and prints the answer.
    /// Usage: &lt;endpoint&gt; &lt;ClientApi method&gt; '&lt;request JSON&gt;' [answer type, for QueryPayments/QueryPaymentsAsync]
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: <endpoint> <ClientApi method> '<request JSON>' [answer type]");
                return 2;
            }

            // The DeclaringType test leaves out inherited methods; if overloads share the name,
            // the first one reflection lists wins, and that order is not guaranteed.
            var method = typeof(ClientApi).GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.DeclaringType == typeof(ClientApi) && string.Equals(m.Name, args[1], StringComparison.OrdinalIgnoreCase));
            if (method == null)
            {
                Console.Error.WriteLine("ClientApi has no method " + args[1]);
                return 2;
            }

            if (method.IsGenericMethodDefinition)
            {
                // QueryPayments<T>: the answer type is named, or the one with invoices.
                var answerType = args.Length > 3
                    ? (typeof(BaseResponseViewModel).Assembly.GetTypes().Where(t => t.Name == args[3]).ToArray() is { Length: 1 } named ? named[0] : null)
                    : typeof(QueryInvoicePaymentsResponseViewModel);
                if (answerType == null)
                {
                    Console.Error.WriteLine("No single answer type named " + args[3]);
                    return 1;
                }
                method = method.MakeGenericMethod(answerType);
            }

            var json = new JsonProvider();
            var client = new ClientApi(args[0], json);
            client.OnError += (sender, error) =>
                Console.WriteLine($"OnError: {error.Message}\n  raw request:  {error.RawRequest}\n  raw response: {error.RawResponse}");
            try
            {
                // The JSON becomes the type of the method's first parameter; a method without
                // parameters throws here and ends with exit code 1.
                var request = JsonConvert.DeserializeObject(args[2], method.GetParameters()[0].ParameterType);
                object answer = method.Invoke(client, new[] { request });
                if (answer is Task task)
                {
                    await task;
                    // The Task's result type is known only at run time, so Result is read by
                    // reflection after the await.
                    answer = task.GetType().GetProperty("Result").GetValue(task);
                }

                Console.WriteLine(JsonConvert.SerializeObject(answer, Formatting.Indented,
                    new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
                return 0;
            }
            catch (Exception e)
            {
                // Invoke wraps whatever the method throws in TargetInvocationException, so the
                // inner exception is printed when there is one.
                Console.WriteLine("Exception: " + ((e as TargetInvocationException)?.InnerException ?? e));
                return 1;
            }
        }
    }

    /// <summary>The library leaves JSON to its caller: this one uses Newtonsoft and leaves out nulls.</summary>
    public class JsonProvider : IJsonProvider
    {
        public string Serialize<T>(T obj) =>
            JsonConvert.SerializeObject(obj, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

        public T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
