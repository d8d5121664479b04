/*
 * Builds a JSON body holding the setup's API key and the sales-order GUID, posts it to
 * "/SO/QUERY", and keeps the parsed reply in SalesOrderAsJObject as well as returning it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.Http;
using JalleLia;

namespace JalleLia.Helpers
{
	internal class GetSalesOrderDocumentFromClickToPay
	{
		 
		public GetSalesOrderDocumentFromClickToPay(string soGuid, CTPSetup setup)
		{
			this.SoGuid = soGuid;
			this.Setup = setup;
		}

		public CTPSetup Setup { get; set; }
		public string SoGuid { get; set; }

		public JObject Execute()
		{
			string bodyText = 
$@"{{
  ""apiKey"": ""{Setup.CtpApiKey}"",
  ""SoGuid"": ""{SoGuid}""
}}";

			var helper = new PostClickToPayRequest("/SO/QUERY", bodyText, Setup);
			SalesOrderAsJObject = helper.Execute();
			
			return SalesOrderAsJObject;
		}

		public JObject SalesOrderAsJObject { get; set; }
	}
}
