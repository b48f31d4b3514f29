/*
 * Supplies report data sets for order general-data subreports. ProductOrderOrderGeneralData keeps
 * the data-set logic of the resolver it derives from and only names its own RDLC layout.
 * OrderGeneralDataSorwp turns the report parameters into one order GUID. It takes that GUID
 * directly or through a transaction union's main transaction, then reads three entries for it from
 * ReportDataSourcePool, so the pool must already hold data for that order before ResolveDataSets
 * runs. Both types are exported through MEF as IReportDataSourceResolver.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using NormeRa.Reporting;
using NormeRa.Reporting.Proxies;

namespace NormeRa.Reports.Standard.OrderGeneralData
{
    /// <summary>
    /// Exported so the MEF container finds it among the IReportDataSourceResolver parts; all
    /// data-set logic comes from Reporting.OrderGeneralData.
    /// </summary>
    [Export(typeof(IReportDataSourceResolver))]
    public class ProductOrderOrderGeneralData : Reporting.OrderGeneralData, IReportDataSourceResolver
    {
        #region Constructor 

        /// <summary>
        /// Layout name of this resolver's RDLC; it is the only member that differs from the base
        /// class.
        /// </summary>
        public override string RdlcName => "ProductOrder_OrderGeneralData";

        #endregion
    }

    /// <summary>
    /// Resolves the data sets of the layout named by RdlcName below, "OrderGeneralDataSORWP".
    /// </summary>
    [Export(typeof (IReportDataSourceResolver))]
    public class OrderGeneralDataSorwp : IReportDataSourceResolver
    {
        public Dictionary<string, object> ResolveDataSets(IList<string> reportDataSets,
                                                                INormeRaDataProvider dataProvider,
                                                                Dictionary<string, object> parameters)
        {

            // Each parameter value must be an enumerable with exactly one element, since Single
            // throws on zero or several; a non-null element that isn't a string makes the cast
            // throw.
            string orderGuidString = (string)((IEnumerable<object>)parameters["OrderGuid"]).Single();
            string transactionUnionGuidString = (string)((IEnumerable<object>)parameters["TransactionUnionGuid"]).Single();
            Guid orderGuid;
            // A union GUID, when given, takes precedence: the data is read for the union's main
            // transaction. If both are null, new Guid(null) throws ArgumentNullException, and text
            // that isn't a GUID throws FormatException.
            if (transactionUnionGuidString != null)
            {
                orderGuid = dataProvider.GetOneTransactionUnion(new Guid(transactionUnionGuidString)).TransactionUnion.MainTransaction.Id;
            }
            else
            {
                orderGuid = new Guid(orderGuidString);
            }
            
            // The two proxy entries are wrapped in one-element arrays so each becomes a data set
            // of one record, while "PriceRows" is handed over as the pooled object itself. All
            // three are looked up by the same GUID, so they describe one transaction.
            var dict = new Dictionary<string, object>();
            dict.Add("GeneralReportDataProxy", new object[] { ReportDataSourcePool.GetDataSource(orderGuid, "GeneralReportDataProxy") });
            dict.Add("OrderGeneralDataProxy", new object[] { ReportDataSourcePool.GetDataSource(orderGuid, "OrderGeneralDataProxy") });
            dict.Add("PriceRows", ReportDataSourcePool.GetDataSource(orderGuid, "PriceRows"));
            return dict;
        }

        /// <summary>
        /// Overrides each member of GeneralDataProxyBase with fixed literals (an empty image, short
        /// text values and one price row), so it needs no data provider or transaction.
        /// </summary>
        public class DummyGeneralDataProxy : GeneralDataProxyBase
        {
            #region Overrides of GeneralDataProxyBase

            public override byte[] TransactionImageByte
            {
                get { return new byte[0]; }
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

            /// <summary>
            /// A new collection is built on every read, holding one row whose only set value is
            /// Column01.
            /// </summary>
            public override System.Collections.ObjectModel.Collection<TableHelper> PriceRows
            {
                get
                {
                    return new Collection<TableHelper>
                               {
                                    new Reporting.Proxies.TableHelper
                                        {
                                            Column01 = "1131"
                                        }
                               };
                }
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
            #endregion
        }

        /// <summary>
        /// Virtual so a derived resolver can name another layout; the value matches the subreport
        /// name listed by StandardMultiOrderReportWithPic.
        /// </summary>
        public virtual string RdlcName => "OrderGeneralDataSORWP";
    }
}
