/*
 * Opt-in codes in the AR namespace, adding "D" for default.
 */
namespace PX.Objects.AR
{
	public static class CTPOptInOut
	{
		public const string OptIn = "I";
		public const string OptOut = "O";
		public const string Default = "D";
	}
}
