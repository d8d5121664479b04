/*
 * Holds string codes for document states. Two are single letters ("R", "B") while the rest equal
 * their own names, so values must be matched exactly as written.
 */
using PX.Data;
namespace JalleLia
{
	public static class CTPDocumentStatus
	{
		public const string Voided = "Voided";
		public const string Released = "R";
		public const string Balanced = "B";
		public const string CreditHold = "CreditHold";
		public const string Hold = "Hold";
		public const string Scheduled = "Scheduled";
		public const string OpenDoc = "OpenDoc";
		public const string PrintInvoice = "PrintInvoice";
		public const string EmailInvoice = "EmailInvoice";
	}
}
