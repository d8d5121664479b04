/*
 * Hooks the credit card Authorize and Capture actions of the payment screen so that the current
 * ARPayment is sent to ClickToPay through CTPARPaymentEntry_Extension before the standard action
 * runs. The extension is loaded only when CTPActivation reports it as activated.
 */
using System.Collections;
using PX.Data;
using PX.Objects.AR;
using PX.Objects.AR.GraphExtensions;
using PX.Objects.Extensions.PaymentTransaction;

namespace PX.Objects.Extensions.PaymentTransaction
{
    public class CTPPaymentTransactionGraphExtension : PXGraphExtension<ARPaymentEntryPaymentTransaction, ARPaymentEntry>
    {
        public static bool IsActive() => JalleLia.CTPActivation.IsActivated;

        public delegate IEnumerable AuthorizeCCPaymentDelegate(PXAdapter adapter);

        /// <summary>
        /// The send happens first, and the base delegate's result is returned unchanged; if the
        /// send throws, the base action does not run.
        /// </summary>
        [PXOverride]
        public IEnumerable AuthorizeCCPayment(PXAdapter adapter, AuthorizeCCPaymentDelegate baseMethod)
        {
            SendExternalPayment(adapter);

            return baseMethod.Invoke(adapter);
        }

        public delegate IEnumerable CaptureCCPaymentDelegate(PXAdapter adapter);

        [PXOverride]
        public IEnumerable CaptureCCPayment(PXAdapter adapter, CaptureCCPaymentDelegate baseMethod)
        {
            SendExternalPayment(adapter);

            return baseMethod.Invoke(adapter);
        }

        /// <summary>
        /// Takes the payment from the adapter's current record; the cast throws if that record is
        /// not an ARPayment, and a null current record is passed on as null.
        /// </summary>
        private static void SendExternalPayment(PXAdapter adapter)
        {
            var doc = (ARPayment)adapter.View.Cache.Current;

            CTPARPaymentEntry_Extension.SendExternalPaymentForCCPayment(doc);
        }
    }
}
