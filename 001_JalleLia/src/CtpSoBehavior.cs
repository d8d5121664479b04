/*
 * Sales-order behavior codes: "N" none, "A" authorize, "S" sale.
 */
namespace JalleLia
{
	public static class CtpSoBehavior
	{
		public const string None = "N";
		public const string Authorize = "A";
		public const string Sale = "S";
	}
}
