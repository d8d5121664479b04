/*
 * Adds two actions to the customer screen's Actions menu. One action syncs the current customer to
 * ClickToPay: it queries by customer code, then creates or updates the customer, fetches or
 * creates a customer link, builds a portal URL and saves the GUID and URL on the customer. The
 * other action runs that sync and then redirects the browser to the saved URL. Endpoint, API key
 * and portal URL come from the CTPSetup record. Two static helpers combine a customer's opt-in and
 * sales-order settings with setup defaults to decide whether ClickToPay applies.
 */
using System;
using Zaldetia.ClickToPay.Api.Client;
using Zaldetia.ClickToPay.Api.Client.ViewModels;
using JalleLia;
using Newtonsoft.Json.Linq;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Data.Update;
using PX.Objects.Common;
using PX.Objects.CR;
using RestSharp;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using PXException = PX.Data.PXException;
using PXRedirectHelper = PX.Data.PXRedirectHelper;

namespace PX.Objects.AR
{
  /// <summary>
  /// CTP exteions to Customer
  /// </summary>
  public class CTPCustomerMaintExt : PXGraphExtension<CustomerMaint>
  {
    public PXSetup<CTPSetup> CTPSetupData;

    #region Properties

    public string CtpApiEndpoint
    {
      get
      {
        return CTPSetupData.Current.CtpUrl;
      }
    }
    /// <summary>
    /// The current company ID as text; CompanyId returns the same value, used under a different
    /// JSON key.
    /// </summary>
    public string CompanyCode
    {
      get
      {
        return PXInstanceHelper.CurrentCompany.ToString();
      }
    }
    public string CompanyId
    {
      get
      {
        return CompanyCode;
      }
    }

    private const int NumberOfMonthsBeforeCustomLinkExpires = 12;

    /// <summary>
    /// Evaluated fresh on each read as twelve months after the current UTC time. It is sent as
    /// yyyy-MM-dd, so a link requested today expires on the same day of the month a year later.
    /// </summary>
    private static DateTime GetCustomerLinkExpirationDate
    {
      get
      {
        return DateTime.UtcNow.AddMonths(NumberOfMonthsBeforeCustomLinkExpires);
      }
    }

    public string CtpApiKey
    {
      get
      {
        return CTPSetupData.Current.CtpApiKey;
      }
    }

    /// <summary>
    /// The customer's BAccountID, boxed; callers turn it into text with ToString or string
    /// interpolation for the requests.
    /// </summary>
    public object CustomerCode
    {
      get
      {
        return Base.CurrentCustomer.Current.BAccountID;
      }
    }

    public object CustomerId
    {
      get
      {
        return CustomerCode;
      }
    }

    /// <summary>
    /// The suffix is appended directly to CtpUrl with no separator added.
    /// </summary>
    public string CTPGetOrCreateCustomerLinkUri
    {
      get
      {
        return CTPSetupData.Current.CtpUrl + CTPGetOrCreateCustomerLinkSuffix;
      }
    }

    /// <summary>
    /// Reads the link saved on the customer; it is empty until a sync has stored one.
    /// </summary>
    public string CTPCustomerLinkUrl
    {
      get
      {
        CTPCustomerExt customerExtension = Base.CurrentCustomer.Current.GetExtension<CTPCustomerExt>();
        return customerExtension.UsrCTPCustomerLink;
      }
    }

    #endregion

    public const string CustomerLinkName = "CTPLink";
    public const string CTPGetOrCreateCustomerLinkSuffix = "/CUSTOMERLINKS/GETORCREATE";

    public PXAction<Customer> CTPNavigateToClickToPayLink;
    public PXAction<Customer> CTPSyncClickToPayCustomer;

    public static bool IsActive()
    {
      return JalleLia.CTPActivation.IsActivated;
    }

    public override void Initialize()
    {
      base.Initialize();

      CTPSetup setup = CTPSetupData.Current;

      // Both actions go into the existing Actions menu rather than appearing as separate toolbar
      // buttons.
      Base.action.AddMenuAction(CTPNavigateToClickToPayLink);
      Base.action.AddMenuAction(CTPSyncClickToPayCustomer);
    }

    [PXButton()]
    [PXUIField(DisplayName = "ClickToPay Link")]
    protected void cTPNavigateToClickToPayLink()
    {
      // The sync runs first to refresh the link. Its errors are caught and shown as a warning, so
      // the redirect below still happens with whatever link was stored before.
      cTPSyncClickToPayCustomer();

      // Redirection is done by throwing this exception, which the framework turns into a
      // navigation to the URL.
      throw new PXRedirectToUrlException(CTPCustomerLinkUrl, "Navigate to ClickToPay");
    }

    [PXButton()]
    [PXUIField(DisplayName = "Sync ClickToPay Customer")]
    protected void cTPSyncClickToPayCustomer()
    {
      try
      {
        CTPCustomerExt ctpCustomerExt = Base.CurrentCustomer.Current.GetExtension<CTPCustomerExt>();
        var ctpAcumatica = CTPAcumatica.Create(Base);
        var ctpCustomer = SyncCTPCustomer(ctpAcumatica);
        // Null means create or update failed; that method already reported the warning, so nothing
        // is saved.
        if (ctpCustomer == null)
          return;
        ctpCustomerExt.UsrCTPCustomerGuid = ctpCustomer?.Guid;

        JObject custLinkJSON = GetOrCreateCustomerLink();
        // Takes the code of the first returned link; if any part is missing, code is null and the
        // URL ends with an empty code= value.
        var code = custLinkJSON["customerLinks"]?[0]?["code"]?.ToString();

        string regexpToExtractUriFromUrl = @"^(?:https?:\/\/)?(?:[^@\/\n]+@)?(?:www\.)?([^:\/?\n]+)";
        string uriFromUrl = Regex.Match(CTPSetupData.Current.CtpPortalUrl, regexpToExtractUriFromUrl).Value;
        var url = uriFromUrl + "/Invoices/CustomerLink?code=" + code;
        ctpCustomerExt.UsrCTPCustomerLink = url;

        // Marking the row updated is what makes Persist write the new GUID and link.
        Base.CurrentCustomer.Cache.Update(Base.CurrentCustomer.Current);
        Base.Persist();
      }
      catch (Exception e)
      {
        // Any failure, including a parse error on the link response, is traced and shown as a
        // warning on the GUID field; nothing is persisted.
        PXTrace.WriteError(e);
        PXUIFieldAttribute.SetWarning<CTPCustomerExt.usrCTPCustomerGuid>(
            Base.CurrentCustomer.Cache, Base.CurrentCustomer.Current, "Error occured during call to ClickToPay: " + e.Message);
      }
    }

    /// <summary>
    /// Looks the customer up by API key, company code and customer code. If the service reports
    /// that the customer does not exist, an empty GUID is passed on and a create follows. If the
    /// customer is found, its GUID is passed on and an update follows. Any other non-success status
    /// throws. A success with no customer yields a null GUID, which is also treated as a create.
    /// </summary>
    private FullCustomerVm SyncCTPCustomer(CTPAcumatica ctpAcumatica)
    {
      QueryCustomerRequestViewModel queryCustomerRequestViewModel = new QueryCustomerRequestViewModel
      {
        ApiKey = CTPSetupData.Current.CtpApiKey,
        CompanyCode = CompanyCode,
        CustomerCode = CustomerCode.ToString(),
      };
      var queryCustomerResponseViewModel = ctpAcumatica.Client.QueryCustomer(queryCustomerRequestViewModel);
      var guid = queryCustomerResponseViewModel?.Customer == null && queryCustomerResponseViewModel.StatusCode == (decimal)CTPResponseStatus.Customer_Does_Not_Exist ? string.Empty : queryCustomerResponseViewModel.Customer?.Guid;

      if (queryCustomerResponseViewModel.StatusCode != StatusCodes.Success
        && queryCustomerResponseViewModel.StatusCode != (decimal)CTPResponseStatus.Customer_Does_Not_Exist)
      {
        throw new PXException("Error: " + queryCustomerResponseViewModel.ErrorMessage);
      }

      return CreateOrUpdateCtpCustomer(ctpAcumatica, guid);
    }

    /// <summary>
    /// Builds the customer payload from the customer name, the default contact and the billing
    /// address. An empty GUID means create, and a non-empty one means update. Failures are caught,
    /// traced and attached as a warning to the GUID field, and then null is returned.
    /// </summary>
    private FullCustomerVm CreateOrUpdateCtpCustomer(CTPAcumatica ctpAcumatica, string guid = "")
    {
      Customer customer = Base.CurrentCustomer.Current;

      try
      {
        // TopFirst gives null when the contact is missing. The dereferences below then throw and
        // end in the catch, so the method returns null.
        var contact = SelectFrom<Contact>.Where<Contact.contactID.IsEqual<@P.AsInt>>.View.Select(Base, Base.CurrentCustomer.Current.DefContactID).TopFirst;
        // Falls back to selecting the billing address view when no current address is loaded.
        var address = Base.BillAddress.Current ?? Base.BillAddress.Select();

        FullCustomerVm fullCustomerVm = new FullCustomerVm
        {
          PlatformId = PXInstanceHelper.InstanceID,
          ErpId = CustomerCode.ToString(),
          Name = customer.AcctName,
          Email = contact.EMail,
          Billing = new AddressViewModel()
          {
            FirstName = contact.FirstName,
            LastName = contact.LastName,
            Line1 = address.AddressLine1,
            Line2 = address.AddressLine2,
            City = address.City,
            Country = address.CountryID,
            PostalCode = address.PostalCode,
            State = address.State,
          },
        };

        // The company code is sent only on create; an update identifies the customer by GUID
        // instead.
        if (string.IsNullOrEmpty(guid))
        {
          fullCustomerVm.CompanyCode = CompanyCode;
        }

        if (!string.IsNullOrEmpty(guid))
        {
          fullCustomerVm.Guid = guid;
        }

        var createCustomerRequestViewModel = new CreateCustomerRequestViewModel()
        {
          ApiKey = CTPSetupData.Current.CtpApiKey,
          Customer = fullCustomerVm
        };

        CustomerResponseViewModel customerResponseViewModel = null;

        var isUpdate = !string.IsNullOrEmpty(guid);
        if ( isUpdate )
        {
          customerResponseViewModel = ctpAcumatica.Client.UpdateCustomer(createCustomerRequestViewModel);
        } else
        {
          customerResponseViewModel = ctpAcumatica.Client.CreateCustomer(createCustomerRequestViewModel);
        }

        // A non-success status is thrown as a PXException only to reach the catch below, which
        // turns it into a field warning.
        bool isSuccess = customerResponseViewModel.StatusCode == StatusCodes.Success;
        if (isSuccess == false)
        {
          throw new PXException("Error: " + customerResponseViewModel.ErrorMessage);
        }

        return customerResponseViewModel.Customer;
      }
      catch (Exception e)
      {
        PXTrace.WriteError(e);

        Base.CurrentCustomer.Cache.RaiseExceptionHandling<CTPCustomerExt.usrCTPCustomerGuid>(
            customer, null, new PXSetPropertyException(e.Message, PXErrorLevel.Warning));
      }

      return null;
    }

    /// <summary>
    /// Posts a hand-built JSON body with apiKey, companyId, customerId, the fixed link name and the
    /// expiration date. It uses the getorcreate endpoint when isDirectCreateLinkCall says a link
    /// named CTPLink already exists, and the create endpoint otherwise. The response body is parsed
    /// as JSON, and non-JSON content throws to the caller's catch.
    /// </summary>
    private JObject GetOrCreateCustomerLink()
    {
      string url = 
        isDirectCreateLinkCall() == false ? 
          CTPGetOrCreateCustomerLinkUri : 
          CTPSetupData.Current.CtpUrl + "customerLinks/create";
      
      RestClient client = new RestClient(url);
      // A timeout of -1 removes the client-side limit, so the call waits as long as the service
      // takes.
      client.Timeout = -1;
      var request = new RestRequest(Method.POST);
      request.AddHeader("Content-Type", "application/json");
      request.AddParameter("application/json",
        "{\r\n    \"apiKey\": \"" + CtpApiKey + "\",\r\n    \"companyId\": \"" + CompanyId + "\"," +
        $"\r\n    \"customerId\": \"{CustomerId}\"," +
        "\r\n    \"name\": \"" + CustomerLinkName + "\"," +
        $"\r\n    \"expiration\": \"{GetCustomerLinkExpirationDate:yyyy-MM-dd}\"" +
        "\r\n}\r\n\r\n", ParameterType.RequestBody);
      IRestResponse response = client.Execute(request);
      return JObject.Parse(response.Content);
    }

    /// <summary>
    /// Returns true, meaning create a link directly, when the customer has no saved GUID or link.
    /// Otherwise it queries the customer's links and returns false only if one is named CTPLink, so
    /// getorcreate reuses that link.
    /// </summary>
    private bool isDirectCreateLinkCall()
    {
      if ( string.IsNullOrEmpty(Base?.CurrentCustomer?.Current?.GetExtension<CTPCustomerExt>()?.UsrCTPCustomerGuid)
        || string.IsNullOrEmpty(Base?.CurrentCustomer?.Current?.GetExtension<CTPCustomerExt>()?.UsrCTPCustomerLink) )
      {
        // Customer doesn't exist in CTP, so we need to look for
        // its link in the old queries way / business process:
        return true;
      }

      string url = CTPSetupData.Current.CtpUrl + "customerLinks/query";
      RestClient client = new RestClient(url);
      client.Timeout = -1;
      var request = new RestRequest(Method.POST);
      request.AddHeader("Content-Type", "application/json");
      request.AddParameter("application/json",
        "{\r\n    \"apiKey\": \"" + CtpApiKey + "\",\r\n    \"companyId\": \"" + CompanyId + "\"," +
        $"\r\n    \"customerId\": \"{CustomerId}\"" +
        "\r\n}\r\n\r\n", ParameterType.RequestBody);
      IRestResponse response = client.Execute(request);
      JObject queryResponse = JObject.Parse(response.Content);
      // Iterates the name of every entry in the customerLinks array; an absent array yields no
      // names, and the method returns true.
      foreach (var name in queryResponse.SelectTokens("customerLinks[*].name"))
      {
        // If we found a customer link that is already
        // created, we should call the
        // getorcreate API because this call will use
        // that link and avoid returning a new one:
        if (name.ToString() == CustomerLinkName)
          return false;
      }

      return true;
    }

    /// <summary>
    /// A null extension or an explicit opt-out gives false. Default follows the setup, and is false
    /// only when the setup default is opt-out. Every other value, including null, gives true.
    /// ctpSetup is read only in the Default case.
    /// </summary>
    public static bool IsConfiguredForClickToPay(CTPCustomerExt customerExt, CTPSetup ctpSetup)
    {
      if ( customerExt == null )
        return false;

      switch (customerExt.UsrCTPCustOptInOut)
      {
        case CTPOptInOut.OptOut:
          return false;
        case CTPOptInOut.Default:
          if ( ctpSetup.DefaultCustOptInOut == CTPOptInOut.OptOut )
            return false;
          break;
      }

      return true;
    }

    /// <summary>
    /// The setup record is required here and a null one throws at once. After the opt-in check,
    /// None gives false and Authorize or Sale give true. Default follows the setup default the same
    /// way, so a customer on Default with a setup default of Sale gives true. Any other value,
    /// including null, falls through to false.
    /// </summary>
    public static bool IsConfiguredToSyncSalesOrdersToClickToPay(CTPCustomerExt customerExt, CTPSetup ctpSetup)
    {
      if (ctpSetup == null)
        throw new NullReferenceException("Click To Pay Setup record is expected in the CTPCustomerMaintExt IsConfiguredToSyncSalesOrdersToClickToPay method");

      if (IsConfiguredForClickToPay(customerExt, ctpSetup) == false)
        return false;
      
      switch (customerExt?.UsrCTPSoBehavior)
      {
        case CTPSoBehavior.None:
          return false;
        case CTPSoBehavior.Authorize:
        case CTPSoBehavior.Sale:
          return true;
        case CTPSoBehavior.Default:
          if (ctpSetup.DefaultSoBehavior == CTPSoBehavior.None)
            return false;
          else if (ctpSetup.DefaultSoBehavior == CTPSoBehavior.Authorize || ctpSetup.DefaultSoBehavior == CTPSoBehavior.Sale)
            return true;
          break;
      }

      return false;
    }
  }
}
