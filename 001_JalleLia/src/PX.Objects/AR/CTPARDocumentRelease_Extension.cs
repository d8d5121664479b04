/*
 * Makes the Release AR Documents screen run an extra step for each released document. It swaps the
 * list's processing delegate for one that still calls the standard ARDocumentRelease.ReleaseDoc
 * but passes ReleaseDocHandler as a per-document callback. That callback routes payments, credit
 * memos and invoices to ClickToPay routines in the payment and invoice extensions.
 */
using System.Collections.Generic;
using PX.Data;
using PX.Objects.CA;
using PX.Objects.CR;
using PX.Objects.AR.CCPaymentProcessing.Repositories;
using PX.Objects.AR;
using PX.Objects.CM;
using JalleLia;

namespace PX.Objects.AR
{
  /// <summary>
  /// CTP Exteions to ARDocumentRelease
  /// </summary>
  public class CTPARDocumentRelease_Extension : PXGraphExtension<ARDocumentRelease>
  {
    /// <summary>
    /// The extension loads only while the ClickToPay activation flag is set; otherwise the standard
    /// delegate stays in place.
    /// </summary>
    public static bool IsActive()
    {
      return JalleLia.CTPActivation.IsActivated;
    }

    public override void Initialize()
    {
      base.Initialize();
      //Set the delegate to our mass processing so we 
      //will fire our code after invoices and receipts within 
      //Release AR Documents are released
      Base.ARDocumentList.SetProcessDelegate(delegate (List<BalancedARDocument> list)
      {
        // ReleaseDoc takes a List<ARRegister>, so the balanced documents are copied into one, with
        // capacity preset to the count.
        List<ARRegister> docList = new List<ARRegister>(list.Count);
        docList.AddRange(list);
        ARDocumentRelease.ReleaseDoc(docList, true, null, ReleaseDocHandler);
      });
    }

    /// <summary>
    /// Called once per document after its release attempt; isaborted is passed on unchanged so each
    /// routine can react to a failed release.
    /// </summary>
    private static void ReleaseDocHandler(ARRegister ardoc, bool isaborted)
    {
      switch (ardoc.DocType)
      {
        case ARDocType.Payment:
          CTPARPaymentEntry_Extension.ProcessClickToPayPayment(ardoc, isaborted);
          break;
        // Credit memos use the single-invoice routine, while plain invoices use the bulk variant.
        case ARDocType.CreditMemo:
          CTPARInvoiceEntry_Extension.ProcessClickToPayInvoice(ardoc, isaborted);
          break;
        case ARDocType.Invoice:
          CTPARInvoiceEntry_Extension.ProcessBulkClickToPayInvoice(ardoc, isaborted);
          break;
        // Any other document type only gets a trace warning and is otherwise left alone.
        default:
          PXTrace.WriteWarning("The DocType:{0} is not handled in the CTP ARDocument Release extenstion.", ardoc.DocType);
          break;
      }
    }
  }
}
