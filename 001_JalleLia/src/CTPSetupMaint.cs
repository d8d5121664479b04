/*
 * Maintains the ClickToPay setup record and checks that the configured service can be reached.
 * RowSelecting records the API key as loaded into OldCtpApiKey. Persist compares that copy with
 * the current key, and on a change it clears the ClickToPay link fields on every linked customer
 * before saving the setup. TestConnection first validates both configured payment methods. It then
 * sends a lookup for a nonexistent invoice and judges the connection by the class of status
 * returned.
 */
using System;
using System.Linq;
using Zaldetia.ClickToPay.Api.Client;
using Zaldetia.ClickToPay.Api.Client.ViewModels;
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Objects.AR;
using PX.Objects.CA;
using static PX.Data.BQL.BqlPlaceholder;

namespace JalleLia
{
    public class CTPSetupMaint : PXGraph<CTPSetupMaint>
    {
        public PXSave<CTPSetup> Save;
        public PXCancel<CTPSetup> Cancel;
        public PXSelect<CTPSetup> ClickToPaySetup;

        /// <summary>
        /// Each customer is saved by its own cm.Persist call inside the loop, before base.Persist
        /// saves the setup row itself.
        /// </summary>
        public override void Persist()
        {
            CustomerMaint cm = PXGraph.CreateInstance<CustomerMaint>();

            // OldCtpApiKey holds the key as read by RowSelecting, so loading "A" and then typing
            // "B" makes this true.
            var apikeyHasChanged = this.ClickToPaySetup.Current.CtpApiKey != this.ClickToPaySetup.Current.OldCtpApiKey;

            if (apikeyHasChanged)
            {
                // Clear all clickToPay Flags from Customers
                this.ClickToPaySetup.Current.OldCtpApiKey = this.ClickToPaySetup.Current.CtpApiKey;

                // Only customers with a ClickToPay customer GUID are touched, and the query runs
                // on the CustomerMaint graph whose cache is then updated.
                foreach (Customer cust in PXSelect<Customer, Where<CTPCustomerExt.usrCTPCustomerGuid, IsNotNull>>.Select(cm))
                {
                    cm.CurrentCustomer.Current = cust;
                    var customerExtension = cm.CurrentCustomer.Current.GetExtension<CTPCustomerExt>();
                    customerExtension.UsrCTPCustomerGuid = null;
                    customerExtension.UsrCTPCustOptInOut = null;
                    customerExtension.UsrCTPCustomerLink = null;
                    // The update goes through the graph cache, so the customer graph's own events
                    // and persistence handle the cleared fields.
                    cm.CurrentCustomer.Update(cm.CurrentCustomer.Current);
                    cm.Persist();
                }
            }
            base.Persist();
        }

        public void _(Events.RowSelecting<CTPSetup> e)
        {
            if (e.Row == null) return;
            
            using (new PXConnectionScope())
            {
                // This fills the baseline that Persist compares against, so every freshly read
                // setup row starts with the two keys equal.
                e.Row.OldCtpApiKey = e.Row.CtpApiKey;
            }
        }

        public PXAction<CTPSetup> TestConnection;

        [PXProcessButton]
        [PXUIField(DisplayName = "Test Connection")]
        protected virtual void testConnection()
        {
            PXTrace.WriteInformation(CTPMessages.StartingTestConnection);

            var ctpBaseUrl = ClickToPaySetup.Current.CtpUrl;
            var ctpApiKey = ClickToPaySetup.Current.CtpApiKey;
            // Both checks run before any network call, so a missing or non-Cash/Check payment
            // method throws without contacting the service.
            MakeSurePaymentMethodIsCompatible(GetBankingPaymentMethod(ClickToPaySetup.Current.ACHPaymentMethod));
            MakeSurePaymentMethodIsCompatible(GetBankingPaymentMethod(ClickToPaySetup.Current.CCPaymentMethod));

            IClientApi clientApi = new ClientApi(ctpBaseUrl, new CTPJsonProvider());
            // The placeholder ids are not expected to match an invoice; the request only exercises
            // the URL and API key.
            var response = clientApi.QueryInvoice(new QueryInvoiceRequestViewModel
            {
                ApiKey = ctpApiKey,
                CompanyId = "nonexist",
                CustomerId = "nonexist",
                InvoiceId = "nonexist"
            });

            // Either an Error or a Success status class means the service answered, while a null
            // response or any other class falls through to ConnectionError.
            if (response?.StatusClassCode == (int)StatusClassCode.Error
                || response?.StatusClassCode == (int)StatusClassCode.Success)
            {
                // CTPActivation.ResetActivated is called before the confirmation dialog is shown.
                JalleLia.CTPActivation.ResetActivated();
                ClickToPaySetup.Ask(CTPMessages.ConnectionSuccess, MessageButtons.OK);
            }
            else
            {
                throw new PXException(CTPMessages.ConnectionError);
            }

            // This runs only after a successful check, because the else branch throws.
            PXTrace.WriteInformation(CTPMessages.FinishingTestConnection);
        }

        /// <summary>
        /// A null argument means the lookup found no payment method, for example when the setup
        /// field is empty.
        /// </summary>
        private static void MakeSurePaymentMethodIsCompatible(PaymentMethod bankPaymentMethod)
        {
            if (bankPaymentMethod == null)
                throw new ArgumentNullException(nameof(bankPaymentMethod));

            // Any payment type other than CTPConstants.CashOrCheckCode is rejected with a
            // user-facing PXException.
            if (bankPaymentMethod.PaymentType != CTPConstants.CashOrCheckCode)
            {
                throw new PXException(CTPMessages.TheBankingPaymentMethodCannotBeOtherThanCashCheckWhenUsingClickToPay);
            }
        }

        private PaymentMethod GetBankingPaymentMethod(int? bankingPaymentMethodPmInstanceId)
        {
            var query = new PXSelect<PaymentMethod, Where<PaymentMethod.pMInstanceID, Equal<Required<PaymentMethod.pMInstanceID>>>>(this);

            // This returns null when no payment method has the given pMInstanceID.
            var record = (PaymentMethod)query.Select(bankingPaymentMethodPmInstanceId).FirstOrDefault();

            return record;
        }
    }
}
