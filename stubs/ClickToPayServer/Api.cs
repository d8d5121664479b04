// Stand-in for the ClickToPay server: the routes, the request checks and the shared helpers.
// Every answer is computed from the requests received so far and the seed; nothing is canned.
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace ClickToPayServer
{
    /// <summary>An error answer: its status code and message.</summary>
    public class Fault : Exception
    {
        public Fault(int code, string message) : base(message) => Code = code;

        public int Code { get; }
    }

    public partial class Api
    {
        public const int Success = 10000, WrongKey = 20000, Unspecified = 30000, Invalid = 30001,
            InvalidOperation = 30002, NotFound = 30003, Malformed = 30004, InvoiceExists = 50003,
            CustomerExists = 50005, CustomerMissing = 50006;

        private static readonly CamelCaseNamingStrategy Camel = new CamelCaseNamingStrategy();
        private readonly Dictionary<string, Func<JObject, JObject>> _routes;
        private readonly object _gate = new object();
        private readonly string? _apiKey;
        private long _nextId = 1;

        public Api(JObject? seed)
        {
            seed = (JObject)CamelNames(seed ?? new JObject());
            _apiKey = S(seed, "apiKey");
            _payments.AddRange(Items(seed["payments"]));
            _fees.AddRange(Items(seed["fees"]));
            _bins = seed["cardBins"] as JObject ?? new JObject();
            _routes = new Dictionary<string, Func<JObject, JObject>>(StringComparer.OrdinalIgnoreCase)
            {
                ["customers/create"] = CreateCustomer, ["customers/update"] = UpdateCustomer,
                ["customers/renumber"] = RenumberCustomer, ["customers/query"] = QueryCustomer,
                ["customers/delete"] = DeleteCustomer, ["customers/deleteVaultPayment"] = DeleteVaultPayment,
                ["customerLinks/getOrCreate"] = GetOrCreateLink, ["customerLinks/create"] = CreateLink,
                ["customerLinks/query"] = QueryLinks,
                ["invoices/create"] = r => SaveInvoice(r, create: true), ["invoices/upsert"] = r => SaveInvoice(r, create: false),
                ["invoices/update"] = UpdateInvoice, ["invoices/delete"] = DeleteInvoice, ["invoices/query"] = QueryInvoice,
                ["invoices/getCode"] = GetInvoiceCode, ["invoices/logExternalPayment"] = LogExternalPayment,
                ["invoices/list"] = ListInvoices,
                ["so/create"] = CreateOrder, ["so/update"] = UpdateOrder, ["so/getCode"] = GetOrderCode,
                ["so/query"] = QueryOrder, ["so/void"] = VoidOrder, ["so/refund"] = RefundOrder, ["so/list"] = ListOrders,
                ["payments/query"] = r => QueryPayments(r, all: false), ["payments/queryAll"] = r => QueryPayments(r, all: true),
                ["payments/markRetrieved"] = MarkRetrieved, ["payments/reverse"] = ReversePayment,
                ["payments/capture"] = CapturePayment,
                ["shipments/upsert"] = UpsertShipment, ["shipments/query"] = QueryShipments,
                ["shipments/delete"] = DeleteShipment, ["shipments/deletePackage"] = DeletePackage,
                ["fees/areEnabled"] = AreFeesEnabled, ["fees/set"] = SetFee, ["fees/delete"] = DeleteFee,
                ["cardBins/getBinInformation"] = GetBinInformation,
            };
        }

        /// <summary>Answers one POST: the route is the path's last two non-empty segments.</summary>
        public (int Status, string Json) Handle(string path, string body)
        {
            var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            string route = segments.Length < 2 ? path : segments[^2] + "/" + segments[^1];
            if (!_routes.TryGetValue(route, out var handler))
                return (404, Error(InvalidOperation, "Unknown route: " + route));
            JObject request;
            try
            {
                request = Parse(body);
            }
            catch (Exception e) when (e is JsonException || e is ArgumentException)
            {
                return (200, Error(Malformed, "The request is not readable JSON"));
            }

            // The card BIN request carries no API key.
            bool keyed = !route.StartsWith("cardBins/", StringComparison.OrdinalIgnoreCase);
            if (keyed && _apiKey != null && S(request, "apiKey") != _apiKey)
                return (200, Error(WrongKey, "Invalid API key"));
            lock (_gate)
            {
                try
                {
                    var answer = handler(request);
                    answer["statusCode"] = Success;
                    answer["statusClassCode"] = Success / 10000;
                    return (200, answer.ToString(Formatting.None));
                }
                catch (Fault fault)
                {
                    return (200, Error(fault.Code, fault.Message));
                }
                catch (Exception e)
                {
                    bool invalid = e is FormatException || e is InvalidCastException || e is ArgumentException || e is InvalidOperationException;
                    return (200, Error(invalid ? Invalid : Unspecified, e.Message));
                }
            }
        }

        private static string Error(int code, string message) =>
            new JObject { ["errorMessage"] = message, ["statusCode"] = code, ["statusClassCode"] = code / 10000 }
                .ToString(Formatting.None);

        /// <summary>Reads JSON leniently (unquoted names, trailing commas) with camelCase names.</summary>
        public static JObject Parse(string json)
        {
            using var reader = new JsonTextReader(new StringReader(json))
            {
                FloatParseHandling = FloatParseHandling.Decimal,
                DateParseHandling = DateParseHandling.None,
            };
            return (JObject)CamelNames(JObject.Load(reader));
        }

        private static JToken CamelNames(JToken token)
        {
            if (token is JObject o)
                return new JObject(o.Properties().Select(p => new JProperty(Camel.GetPropertyName(p.Name, false), CamelNames(p.Value))));
            if (token is JArray a)
                return new JArray(a.Select(CamelNames));
            return token;
        }

        // ---- helpers -------------------------------------------------------------------------

        internal static string? S(JToken? o, string name)
        {
            var v = o?[name];
            return v == null || v.Type == JTokenType.Null ? null : (string?)v;
        }

        internal static decimal D(JToken? o, string name)
        {
            var v = o?[name];
            return v == null || v.Type == JTokenType.Null ? 0m : Convert.ToDecimal(((JValue)v).Value, CultureInfo.InvariantCulture);
        }

        internal static bool Same(string? a, string? b) => string.Equals(a ?? "", b ?? "", StringComparison.OrdinalIgnoreCase);

        /// <summary>True when the filter value is not given or matches.</summary>
        internal static bool Fits(string? filter, string? value) => string.IsNullOrEmpty(filter) || Same(filter, value);

        internal static IEnumerable<JObject> Items(JToken? array) => array is JArray a ? a.OfType<JObject>() : Enumerable.Empty<JObject>();

        internal static string Required(JObject request, string name) =>
            S(request, name) is { Length: > 0 } value ? value : throw new Fault(Invalid, name + " is required");

        internal static Fault Missing() => new Fault(NotFound, "Item not found");

        internal static string Now() => DateTime.UtcNow.ToString("o");

        internal static string NewCode() => Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant();

        internal long NextId() => _nextId++;

        /// <summary>The request less the API key and ERP metadata.</summary>
        internal static JObject Data(JObject request)
        {
            var data = (JObject)request.DeepClone();
            data.Remove("apiKey");
            data.Remove("erpMetaData");
            return data;
        }

        /// <summary>The documents that pass every filter, one block of them, as a list answer.</summary>
        internal static JObject Block(IEnumerable<JObject> documents, JObject request, string name, int size)
        {
            int block = Math.Max(1, (int)D(request, "blockNumber"));
            var passed = documents.Where(d => Items(request["filters"]).All(f => Passes(d, f))).ToList();
            return new JObject
            {
                [name] = new JArray(passed.Skip((block - 1) * size).Take(size)),
                ["blockNumber"] = block,
                ["numItemsPerBlock"] = size,
                ["isEndOfSet"] = block * size >= passed.Count,
            };
        }

        private static readonly string[] Operations =
            { "equalTo", "notEqualTo", "greaterThan", "lessThan", "greaterThanEqualTo", "lessThanEqualTo" };

        private static bool Passes(JObject document, JObject filter)
        {
            string parameter = Camel.GetPropertyName(S(filter, "parameter") ?? "", false);
            var op = filter["operation"];
            int operation = op?.Type == JTokenType.Integer ? (int)op
                : Array.FindIndex(Operations, o => Same(o, (string?)op));
            string? left = S(document, parameter), right = S(filter, "referenceValue");
            int c = decimal.TryParse(left, NumberStyles.Number, CultureInfo.InvariantCulture, out var l)
                    && decimal.TryParse(right, NumberStyles.Number, CultureInfo.InvariantCulture, out var r)
                ? l.CompareTo(r)
                : string.Compare(left, right, StringComparison.OrdinalIgnoreCase);
            return operation switch
            {
                0 => c == 0, 1 => c != 0, 2 => c > 0, 3 => c < 0, 4 => c >= 0, 5 => c <= 0,
                _ => throw new Fault(Invalid, "Unknown filter operation: " + op),
            };
        }
    }
}
