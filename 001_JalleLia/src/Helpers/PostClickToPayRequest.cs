/*
 * Sends one JSON POST to the setup's base URL plus a path suffix and parses the reply body into a
 * JObject. The raw response is kept in Response for callers. The timeout comes from a shared
 * static setting, which holds -1 here.
 */
using Newtonsoft.Json.Linq;
using RestSharp;


using System;
using PX.Data;
using JalleLia;

namespace JalleLia.Helpers
{
	internal class PostClickToPayRequest
	{
		const string ContentTypeConst = "Content-Type";
		const string ApplicationJsonConst = "application/json";

		public PostClickToPayRequest(string suffix, string body, CTPSetup ctpSetup)
		{
			Suffix = suffix;
			RequestBody = body;
			CtpSetup = ctpSetup;
		}
		public string RequestBody { get; set; }
		public string Suffix { get; set; }

		public JObject Execute()
		{
			var client = new RestClient(CtpSetup.CtpUrl + Suffix) {Timeout = CtpTempSetup.RestTimeout}; //-1 means infinity

			var request = new RestRequest(Method.POST);

			request.AddHeader(ContentTypeConst, ApplicationJsonConst);
			request.AddParameter(ApplicationJsonConst, RequestBody, ParameterType.RequestBody);

			Response = client.Execute(request);

			// Parsing throws if the body is empty or is not a JSON object.
			return JObject.Parse(Response.Content);
		}

		public CTPSetup CtpSetup { get; set; }
		public IRestResponse Response { get; set; }
	}

	internal class CtpTempSetup
	{
		public static int RestTimeout = -1;
	}
}
