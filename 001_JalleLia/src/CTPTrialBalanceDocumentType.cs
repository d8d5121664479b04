/*
 * Codes "I" and "S" for choosing invoice or sales-order trial balances, with a list attribute
 * showing their CTPMessages labels.
 */
using PX.Data;
namespace JalleLia
{
	public static class CTPTrialBalanceDocumentType
	{
		public class ListAttribute : PXStringListAttribute
		{
			public ListAttribute()
				: base(new[] { Invoice, SalesOrder }, new[] { CTPMessages.Invoice, CTPMessages.SalesOrder }) { }
		}

		public const string Invoice = "I";

		public const string SalesOrder = "S";
	}
}
