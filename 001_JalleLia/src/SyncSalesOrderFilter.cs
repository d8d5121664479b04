using System;
using System.Collections.Generic;
using PX.Data;
using PX.Data.BQL;

namespace JalleLia
{
    /// <summary>
    /// Filter row for the sales order sync process. The fields use unbound attributes, and
    /// PersistingCheck.Nothing keeps their defaults from blocking a save.
    /// </summary>
    [Serializable]
    [PXCacheName(CTPMessages.CTPSalesOrderSyncFilter_CacheName)]
    public class SyncSalesOrderFilter : IBqlTable
	{
		#region SyncAction
		/// <summary>
		/// The sync action for this processing invocation
		/// </summary>
		[PXString(1, IsUnicode = false, IsFixed = true)]
		[PXDefault(CTPSyncAction.Sync, PersistingCheck = PXPersistingCheck.Nothing)]
		[PXUIField(DisplayName = "Action")]
		[CTPSyncAction.List]
		public virtual string SyncAction { get; set; }
		/// <summary>
		/// Stores a one-character code drawn from CTPSyncAction.List.
		/// </summary>
		public abstract class syncAction : BqlType<IBqlString, string>.Field<syncAction> { }
		#endregion
		
		#region RemoveSO
		/// <summary>
		/// Whether sales orders not found in Acumatica are removed automatically.
		/// </summary>
		[PXBool]
		[PXDefault(false, PersistingCheck = PXPersistingCheck.Nothing)]
		[PXUIField(DisplayName = "Auto Remove Sales Orders not found in Acumatica")]
		public bool? RemoveSO { get; set; }
		public abstract class removeSo : BqlType<IBqlBool, bool>.Field<removeSo> { }
		#endregion
	}
}
