/*
 * Payment action codes: "S" for sale, "A" for authorization only.
 */
namespace JalleLia
{
	public static class CtpPaymentActions
	{
		public const string Sales = "S";
		public const string AuthorizationOnly = "A";
	}
}
