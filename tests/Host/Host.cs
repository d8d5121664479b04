using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using ClickToPayServer;
using Newtonsoft.Json.Linq;
using PX.Data;
using Xunit;

namespace Tests.Host
{
    /// <summary>Host tests share the Acumatica stand-in's static database: they run one at a time.</summary>
    [CollectionDefinition("Host", DisableParallelization = true)]
    public class HostCollection { }

    /// <summary>
    /// Plays Acumatica's part for one test, as the host example does: the example's database file
    /// (changed by the test where it needs to be), and a fresh ClickToPay stand-in in this process
    /// (seeded from its seed file) that the setup's CtpUrl points at.
    /// </summary>
    public sealed class Host : IDisposable
    {
        public static readonly string Root = FindRoot();

        public Host(Action<JObject> data = null, Action<JObject> seed = null)
        {
            var seedJson = Api.Parse(File.ReadAllText(Path.Combine(Root, "stubs/ClickToPayServer/seed.json")));
            seed?.Invoke(seedJson);
            Server = StandIn.Start("http://127.0.0.1:0", seedJson);
            var db = JObject.Parse(File.ReadAllText(Path.Combine(Root, "001_JalleLia/example/data.json")));
            db["CTPSetup"][0]["CtpUrl"] = Server.Url + "/api/";
            db["CTPSetup"][0]["CtpPortalUrl"] = Server.Url + "/Invoices/ClickToPay";
            data?.Invoke(db);
            PXGraph.RegisterAssembly(typeof(JalleLia.CTPSetup).Assembly);
            PXDatabase.LoadJson(db.ToString());
            PXTrace.Lines.Clear();
            PXProcessing.Messages.Clear();
        }

        public StandIn Server { get; }

        /// <summary>The database's rows of one DAC, as the host's file holds them.</summary>
        public static JArray Rows(string dac) => (JArray)JObject.Parse(PXDatabase.SaveJson())[dac];

        /// <summary>The first database row of a DAC whose field has that value.</summary>
        public static JObject Row(string dac, string key, string value) => (JObject)Rows(dac)?.FirstOrDefault(r => (string)r[key] == value);

        /// <summary>Presses a screen's action as the host does.</summary>
        public static void Press(PXGraph graph, string action) => graph.Actions[action].Press().Cast<object>().ToList();

        /// <summary>A raw post to this test's ClickToPay stand-in, with the seed's API key.</summary>
        public JObject Post(string route, JObject body) => Post(Server.Url + "/api/", route, body);

        /// <summary>A raw post to the ClickToPay stand-in at <paramref name="api"/> (the setup's CtpUrl), with the seed's API key.</summary>
        public static JObject Post(string api, string route, JObject body)
        {
            body["apiKey"] ??= "demo-key";
            using var http = new HttpClient();
            var content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
            return JObject.Parse(http.PostAsync(api + route, content).Result.Content.ReadAsStringAsync().Result);
        }

        public void Dispose() => Server.Dispose();

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "ClickToPay.sln"))) dir = dir.Parent;
            return dir.FullName;
        }
    }
}
