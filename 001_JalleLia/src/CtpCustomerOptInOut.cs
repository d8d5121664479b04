/*
 * Single-letter codes for a customer's opt-in ("I") or opt-out ("O") choice.
 */
namespace JalleLia
{
	public static class CtpCustomerOptInOut
	{
		public const string OptIn = "I";
		public const string OptOut = "O";
	}
}
