/*
 * Contracts for handling documents generically. A wrapper exposes a document's identity, customer
 * and linked payments, and applies one payment using the supplied adjustment factory. A creator
 * makes a payment from a remote payment record.
 */
using System;
using System.Collections.Generic;

namespace JalleLia.Document
{
	public interface ICTPDocumentWrapper
	{
		CTPDocumentInformation Info { get; }

		int CustomerId { get; }

		string DocType { get; }

		string RefNbr { get; }

		IEnumerable<CTPPayment> C2PPayments { get; }

		void ApplyC2PPayment(CTPPayment ctpPayment, PX.Objects.AR.ARPayment arPayment, Func<PX.Objects.AR.ARAdjust> createAdjustment);
	}

	public interface ICTPPaymentCreator
	{
		void CreatePayment(CTPPayment ctpPayment);
	}
}
