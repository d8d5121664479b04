/*
 * Same behavior codes as CtpSoBehavior, plus "D" for default.
 */
namespace PX.Objects.AR
{
	public static class CTPSoBehavior
	{
		public const string None = "N";
		public const string Authorize = "A";
		public const string Sale = "S";

		public const string Default = "D";

	}
}
