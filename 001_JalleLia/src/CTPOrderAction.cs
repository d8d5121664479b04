/*
 * Defines the order-action codes "A" and "B", a list attribute pairing them with CTPMessages
 * labels in that order, and BQL string constants so queries can compare fields against each code.
 */
using PX.Data;
using PX.Data.BQL;
using JalleLia;

public static class CTPOrderAction
{
   public class ListAttribute : PXStringListAttribute
   {
	  public ListAttribute()
		 : base(new[] { Authorizations, BackOrders }, new[] { CTPMessages.OrdersWithAuthorizations, CTPMessages.BackOrdersToResend }
	  ) { }
   }

	public const string Authorizations = "A";
	public class OrdersWithAuthorizations : BqlType<IBqlString, string>.Constant<OrdersWithAuthorizations>
	{
		public OrdersWithAuthorizations() : base(Authorizations) { }
	}

	public const string BackOrders = "B";
	public class BackOrdersToResend : BqlType<IBqlString, string>.Constant<BackOrdersToResend>
	{
		public BackOrdersToResend() : base(BackOrders) { }
	}
}
