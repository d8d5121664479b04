/*
 * Republishes the client library's Success status code as an int constant and as an enum member.
 */
using Zaldetia.ClickToPay.Api.Client.ViewModels;

namespace JalleLia
{
	public static class CtpStatusClassCode
	{
		public const int Success = (int)StatusClassCode.Success;
	}

	public enum CtpResponseStatusClassCode
	{
		Successful = (int)StatusClassCode.Success
	}
}
