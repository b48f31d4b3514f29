/*
 * Supplies an order report's data sets by pulling prepared objects out of ReportDataSourcePool. It
 * is exported through MEF as an IReportDataSourceResolver. ResolveDataSets picks one transaction
 * id from the report parameters and reads three named entries stored under that id. Those entries
 * must already have been put in the pool with AddOrReplaceDataSource, because a lookup that finds
 * nothing gives null rather than building the data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.Reporting.Proxies;

namespace NormeRa.Reporting
{
	[Export(typeof(IReportDataSourceResolver))]
	public class OrderGeneralData : IReportDataSourceResolver
	{
		/// <summary>
		/// A GeneralDataProxyBase whose overridden members each return a fixed literal, with an
		/// empty byte array for the image.
		/// </summary>
		public class DummyGeneralDataProxy : GeneralDataProxyBase
		{
			public override byte[] TransactionImageByte
			{
				get { return new Byte[0]; }
			}

			public override string CustomerName
			{
				get { return "CustName"; }
			}

			public override string CustomerBillingAddress
			{
				get { return "CustBilAddr"; }
			}

			public override string CustomerDeliveryAddress
			{
				get { return "CustDelAddr"; }
			}

			public override string CustomerPhone
			{
				get { return "CustPhone"; }
			}

			public override string CustomerEmail
			{
				get { return "CustEmail"; }
			}

			public override string CustomerFax
			{
				get { return "CustFax"; }
			}

			public override string ResellerName
			{
				get { return "ResName"; }
			}

			public override string ResellerAddress
			{
				get { return "RedAddr"; }
			}

			public override string SalespersonName
			{
				get { return "SalesName"; }
			}

			public override string SalespersonPhone
			{
				get { return "SalesPhone"; }
			}

			public override string SalespersonFax
			{
				get { return "SalesFax"; }
			}

			public override string SalespersonEmail
			{
				get { return "SalesEmail"; }
			}

			public override string PricesTitle
			{
				get { return "PricTitle"; }
			}

			public override string DeliveryTerms
			{
				get { return "DelTe"; }
			}

			public override string DeliveryMethod
			{
				get { return "DelMe"; }
			}

			public override string PaymentTerms
			{
				get { return "PayTe"; }
			}

			public override string OfferValidUntil
			{
				get { return "OffVal"; }
			}

			public override Collection<TableHelper> PriceRows
			{
				get {
					// Each get builds a new collection holding one row with only Column01 set, so
					// callers never share an instance.
					var xx = new TableHelper();
					xx.Column01 = "1131";
					return new Collection<TableHelper> { xx };}
			}

			public override string GeneralTexts
			{
				get { return "GenTe"; }
			}

			public override string ReportSubtitle
			{
				get { return "RepSub"; }
			}

			public override string DeliveryTimeFromOrder
			{
				get { return "999 days"; }
			}
		}

		/// <summary>
		/// Both parameters must hold an enumerable with exactly one element that casts to string.
		/// Single throws on zero or several elements, and the indexer throws if a key is absent.
		/// </summary>
		public virtual Dictionary<string, object> ResolveDataSets(
			IList<string> reportDataSets, INormeRaDataProvider dataProvider, Dictionary<string, object> parameters)
		{
			// Get using custom method, due to releasing the context properly too.
			string id = (string)((IEnumerable<object>)parameters["OrderGuid"]).Single();
			
			// A non-null union guid wins: the union's main transaction id replaces the order id,
			// which is still read but then unused.
			string unionGuidStr = (string)((IEnumerable<object>)parameters["TransactionUnionGuid"]).Single();
			Guid workingId;
			
			if (unionGuidStr != null)
			{
				var union = dataProvider.GetOneTransactionUnion(new Guid(unionGuidStr));
				workingId = union.TransactionUnion.MainTransaction.Id;
			}
			else
			{
				workingId = new Guid(id);
			}

			// NOTE: If there's anything that doesn't work, then look if changing the order
			// of the price row generation earlier doesn't work.
			
			var result = new Dictionary<string, object>();
			// The two proxies are each wrapped in a one-element array, while PriceRows is passed
			// on exactly as stored, or null if it was never added.
			result.Add("GeneralReportDataProxy", new object[] { ReportDataSourcePool.GetDataSource(workingId,
				"GeneralReportDataProxy") });
			result.Add("OrderGeneralDataProxy", new object[] { ReportDataSourcePool.GetDataSource(workingId,
				"OrderGeneralDataProxy") });
			result.Add("PriceRows", ReportDataSourcePool.GetDataSource(workingId,
				"PriceRows"));

			return result;
		}

		public virtual string RdlcName
		{
			get { return "OrderGeneralData"; }
		}
	}
}
