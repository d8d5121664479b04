/*
 * Calls the webhook handler and the customization plug-in directly, with no screen in between. The
 * webhook test needs no Host. The plug-in test runs against one so its database writes can be read
 * back.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using JalleLia;
using JalleLia.WebHook;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Host
{
    /// <summary>J14 the webhook handler and J15 the customization plug-in, as the host calls them.</summary>
    [Collection("Host")]
    public class WebhookAndPublishTests
    {
        private static HttpRequestMessage Post(string body) =>
            new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1/webhooks") { Content = new StringContent(body, Encoding.UTF8, "application/json") };

        [Fact]
        public void J14_webhook_payload_is_read_and_answered_ok()
        {
            var request = Post("{\"event\":\"payment\",\"id\":5001}");
            // ProcessRequestAsync gives a result that builds the response only when executed. Both
            // tasks are therefore waited on through Result, one after the other.
            var result = new CTPWebhookHandler().ProcessRequestAsync(request, CancellationToken.None).Result;

            var response = result.ExecuteAsync(CancellationToken.None).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        }

        [Fact]
        public void J15_publish_defaults_unset_customer_fields_only()
        {
            using var host = new Host();
            var plugin = new CTPUsrFieldDefaults();

            // UpdateDatabase writes two log entries and fills both fields of customer 1003 with
            // "D". Customers 1001 and 1002 keep the values they already had.
            plugin.UpdateDatabase();

            Assert.Equal(2, plugin.Log.Count);
            var customers = Host.Rows("Customer").ToDictionary(c => (int)c["BAccountID"]);
            Assert.Equal("D", (string)customers[1003]["UsrCTPCustOptInOut"]);
            Assert.Equal("D", (string)customers[1003]["UsrCTPSoBehavior"]);
            Assert.Equal("I", (string)customers[1001]["UsrCTPCustOptInOut"]);
            Assert.Equal("N", (string)customers[1002]["UsrCTPSoBehavior"]);
        }
    }
}
