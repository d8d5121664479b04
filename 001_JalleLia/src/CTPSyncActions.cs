/*
 * Defines the sync action codes "F" (find) and "N" (sync), a list attribute showing find before
 * sync, and BQL constants wrapping each code for use in queries.
 */
using PX.Data;
using PX.Data.BQL;
using JalleLia;
public static class CTPSyncAction
{
   public class ListAttribute : PXStringListAttribute
   {
	  public ListAttribute()
		  : base(new[] {FindSync, Sync}, new[] {CTPMessages.FindSync, CTPMessages.Sync}) { }
   }

   public const string Sync = "N";
   public class SyncActionFixSyncIssues : BqlType<IBqlString, string>.Constant<SyncActionFixSyncIssues>
   {
		public SyncActionFixSyncIssues() : base(Sync) { }
   }

   public const string FindSync = "F";
   public class SyncActionFindSyncIssues : BqlType<IBqlString, string>.Constant<SyncActionFindSyncIssues>
   {
		public SyncActionFindSyncIssues() : base(FindSync) { }
   }
}
