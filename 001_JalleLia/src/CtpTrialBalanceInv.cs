/*
 * Plain data holder for one invoice's outstanding balance, along with the key, company and
 * customer it belongs to.
 */
using PX.Objects.IN;

namespace JalleLia
{
	public class CtpTrialBalanceInv
	{
		public string APIKey { get; set; }
		public string CompanyId { get; set; }
		public string CustomerId { get; set; }
		public string InvoiceId { get; set; }
		public double OutstandingBalance { get; set; }
	}
}
