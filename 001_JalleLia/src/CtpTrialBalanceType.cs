/*
 * Numeric trial-balance kinds, with sales order as 0 and invoice as 1.
 */
namespace JalleLia
{
	public enum CtpTrialBalanceType
	{
		SalesOrder = 0,
		Invoice = 1
	}
}
