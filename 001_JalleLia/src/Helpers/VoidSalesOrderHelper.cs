/*
 * Asks the remote service to void a sales order. Execute posts the API key and order GUID as JSON
 * to the setup URL plus "/SO/VOID" and logs the reply. It returns true only when the reply's
 * statusClassCode equals the successful class code. Transport errors are stored in
 * ExecutionException and rethrown, whereas an empty or unreadable reply yields false.
 */
using System;
using Newtonsoft.Json.Linq;
using PX.Objects.SO;
using RestSharp;
using PX.Data;
using JalleLia;

namespace JalleLia.Helpers
{
	internal class VoidSalesOrderHelper
	{

		private const string EndpointSuffix = "/SO/VOID";
		private const int CtpTimeout = -1;

		private string EndPointUri { get; }
		private CTPSetup Setup { get; }
		private string SoGuid { get; }
		public IRestResponse Response { get; set; }

		public VoidSalesOrderHelper(string soGuid, CTPSetup setup)
		{
			EndPointUri = setup.CtpUrl + EndpointSuffix;
			Setup = setup;
			SoGuid = soGuid;
		}

		public bool Execute()
		{
			try
			{
				var client = new RestClient(EndPointUri) {Timeout = CtpTimeout}; //-1 means infinity

				var request = new RestRequest(Method.POST);
				request.AddHeader("Content-Type", "application/json");
				var body =
$@"{{
    ""apiKey"": ""{Setup.CtpApiKey}"",
    ""soGuid"": ""{SoGuid}""
}}
";
				request.AddParameter("application/json", body, ParameterType.RequestBody);

				Response = client.Execute(request);
				PXTrace.WriteVerbose("Response:{0}", Response.Content);
				return DetermineResult();
			}
			catch (Exception ex)
			{
				ExecutionException = ex;
				// Rethrowing with a bare throw keeps the original stack trace for the caller.
				throw;
			}
		}

		public Exception ExecutionException { get; set; }

		private bool DetermineResult()
		{
			try
			{
				if (string.IsNullOrEmpty(Response.Content))
					throw new Exception("The response from the CTP server was not in the expected format");

				var rawBody = JObject.Parse(Response.Content);

				// A missing or non-numeric statusClassCode throws here and is turned into false by
				// the catch.
				return (int) rawBody["statusClassCode"] == (int) CtpResponseStatusClassCode.Successful;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
