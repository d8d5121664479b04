// Stand-in for the ClickToPay server: shipments of a document, fees (surcharges) by company and
// payment type, and card BIN types (from the seed's table, longest matching prefix).
using Newtonsoft.Json.Linq;

namespace ClickToPayServer
{
    public partial class Api
    {
        private static readonly string[] PaymentTypes = { "CreditCard", "Ach", "Emv" };
        private readonly List<JObject> _shipments = new List<JObject>();
        private readonly List<JObject> _fees = new List<JObject>();
        private readonly JObject _bins;

        private IEnumerable<JObject> ShipmentsOf(string? documentId) => _shipments.Where(s => Same(S(s, "documentId"), documentId));

        private JObject ShipmentOf(JObject request) =>
            ShipmentsOf(Required(request, "documentId")).FirstOrDefault(s => Same(S(s, "number"), Required(request, "shipmentNumber")))
            ?? throw Missing();

        private JObject UpsertShipment(JObject request)
        {
            var shipment = request["shipment"] as JObject ?? throw new Fault(Invalid, "shipment is required");
            string documentId = Required(shipment, "documentId"), number = Required(shipment, "number");
            _shipments.RemoveAll(s => Same(S(s, "documentId"), documentId) && Same(S(s, "number"), number));
            _shipments.Add((JObject)shipment.DeepClone());
            return new JObject();
        }

        private JObject QueryShipments(JObject request) =>
            new JObject { ["shipments"] = new JArray(ShipmentsOf(Required(request, "documentId")).Select(s => s.DeepClone())) };

        private JObject DeleteShipment(JObject request)
        {
            _shipments.Remove(ShipmentOf(request));
            return new JObject();
        }

        private JObject DeletePackage(JObject request)
        {
            var package = Items(ShipmentOf(request)["packages"]).FirstOrDefault(p => Same(S(p, "number"), Required(request, "packageNumber")))
                          ?? throw Missing();
            package.Remove();
            return new JObject();
        }

        // ---- fees -------------------------------------------------------------------------------

        /// <summary>The payment types named, one or several joined by '|'.</summary>
        private static List<string> TypesOf(JObject request) =>
            Required(request, "paymentType").Split('|', ',').Select(t => t.Trim())
                .Select(t => PaymentTypes.FirstOrDefault(n => Same(n, t)) ?? throw new Fault(Invalid, "Payment type not recognized: " + t))
                .ToList();

        private bool IsFee(JObject fee, string company, List<string> types) =>
            Same(S(fee, "companyId"), company) && types.Any(t => Same(t, S(fee, "paymentType")));

        private JObject AreFeesEnabled(JObject request) => new JObject
        {
            ["areFeesEnabled"] = _fees.Any(f => Fits(S(request, "companyId"), S(f, "companyId"))
                                                && (D(f, "feeFlat") != 0 || D(f, "feePercentage") != 0)),
        };

        private JObject SetFee(JObject request)
        {
            string company = Required(request, "companyId");
            var types = TypesOf(request);
            _fees.RemoveAll(f => IsFee(f, company, types));
            _fees.AddRange(types.Select(t => new JObject
            {
                ["companyId"] = company, ["paymentType"] = t,
                ["feeFlat"] = D(request, "feeFlat"), ["feePercentage"] = D(request, "feePercentage"),
            }));
            return new JObject();
        }

        private JObject DeleteFee(JObject request)
        {
            string company = Required(request, "companyId");
            var types = TypesOf(request);
            if (_fees.RemoveAll(f => IsFee(f, company, types)) == 0)
                throw Missing();
            return new JObject();
        }

        // ---- card BINs --------------------------------------------------------------------------

        private JObject GetBinInformation(JObject request)
        {
            string bin = Required(request, "bin");
            var match = _bins.Properties().Where(p => bin.StartsWith(p.Name, StringComparison.Ordinal))
                            .OrderByDescending(p => p.Name.Length).FirstOrDefault() ?? throw Missing();
            return new JObject { ["type"] = match.Value.DeepClone() };
        }
    }
}
