/*
 * Caches, per company, whether the integration is active. A database slot holds one CTPActivation
 * instance. Its Prefetch reads the API key from every CTPSetup row. IsActivated looks up that slot
 * for the current company, and ResetActivated re-reads the table into the cached instance. With no
 * rows the flag is false.
 */
using PX.Data;
using PX.Common;
using System.Linq;

using PX.Data.Update;
using JalleLia;

namespace JalleLia
{
	public class CTPActivation : IPrefetchable, IPXCompanyDependent
	{
		protected bool? IsActive = null;

		public void Prefetch()
		{
			IsActive = false;

			CheckCtpSetupTableAndSetIfActive();
		}

		void CheckCtpSetupTableAndSetIfActive()
		{
			var ctpSetups = PXDatabase.Select<CTPSetup>().Select(c => new { c.CtpApiKey });
			
			if (ctpSetups.Count() == 0)
				IsActive = false;
			else
				foreach (var ctpSetup in ctpSetups)
				{
					// Each row overwrites the flag, so only the last row decides; keys "abc" then
					// "None" leave it false.
					IsActive = !string.IsNullOrEmpty(ctpSetup.CtpApiKey);
					if (!string.IsNullOrEmpty(ctpSetup.CtpApiKey))
					{
						IsActive = ctpSetup.CtpApiKey.ToUpper() != "NONE";
					}
				}
		}

		public static bool IsActivated
		{
			get 
			{
				var compId = PXInstanceHelper.CurrentCompany;

				// The slot key includes the company, so each company keeps its own cached
				// instance.
				var ctpActivation = PXDatabase.GetSlot<CTPActivation>("CTPActivation" + compId, typeof(CTPActivation));

				if (ctpActivation == null)
					return false; 

				return ctpActivation.IsActive == true;
			}
		}

		public static void ResetActivated()
		{
			var compId = PXInstanceHelper.CurrentCompany;

			var ctpActivation = PXDatabase.GetSlot<CTPActivation>("CTPActivation" + compId, typeof(CTPActivation));

			ctpActivation.CheckCtpSetupTableAndSetIfActive();
		}
	}
}
