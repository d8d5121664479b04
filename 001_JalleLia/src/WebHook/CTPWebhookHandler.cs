/*
 * Receives webhook calls. Each request runs under a login scope for the admin user, qualified with
 * the current company or else the first company. The handler reads and deserializes the JSON body
 * and answers OK. Any exception is returned as an exception result rather than propagating.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Results;
using Newtonsoft.Json;
using PX.Data;
using PX.Data.Webhooks;

namespace JalleLia.WebHook
{
	public class CTPWebhookHandler : IWebhookHandler
	{
		private IHttpActionResult result;

		public async Task<IHttpActionResult> ProcessRequestAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			try
			{
				using (var adminScope = GetAdminScope())
					return await ProcessPayload(request);
			}
			catch (Exception ex)
			{
				return new ExceptionResult(ex, null);
			}
		}

		private static async Task<IHttpActionResult> ProcessPayload(HttpRequestMessage request)
		{
			var payload = JsonConvert.DeserializeObject(await request.Content.ReadAsStringAsync());

			return new OkResult(request);
		}

		#region Helper Methods

		private IDisposable GetAdminScope()
		{
			var username = "admin";

			if (PXDatabase.Companies.Length != 0)
			{
				string companyName = PXAccess.GetCompanyName();
				if (string.IsNullOrEmpty(companyName))
					companyName = PXDatabase.Companies[0];
				// With company "X" the login becomes "admin@X"; with no companies it stays
				// "admin".
				username += $"@{companyName}";
			}

			return new PXLoginScope(username);
		} 

		#endregion
	}
}
