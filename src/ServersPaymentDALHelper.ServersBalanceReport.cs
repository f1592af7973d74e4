/*
 * Builds a balance report with one row per servers and currency, taken from the newest
 * capital-flow row of each pair. Each row also carries the unaudited receipt total, the
 * unwritten-off statement amount and the sum of payments not tied to any statement. One SQL
 * template is formatted twice with the same filter: first with a count expression to fill the
 * total, then with the full column list to fetch the rows.
 */
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Model.Payment;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace MIROVIA.Services.LY.DAL
{

    public partial class ServersPaymentDALHelper
    {
        /// <summary>
        /// iCount is set to the number of matching servers-currency pairs. The list holds Dapper
        /// rows whose property names are the column aliases.
        /// </summary>
        public static List<object> QueryServersBalanceReport(UserSession userSession, PaymentReceiptModel receiptModel, ref int iCount)
        {
            List<object> list = new List<object>();
            try
            {
                string strWhere = "";
                if (!string.IsNullOrWhiteSpace(receiptModel.Keywords))
                {
                    // Keywords is rewritten on the caller's model, so " abc " becomes "%abc%" and
                    // stays that way after the call. It reaches the query as @Keywords through the
                    // model object.
                    receiptModel.Keywords = receiptModel.Keywords.Trim();
                    receiptModel.Keywords = string.Format("%{0}%", receiptModel.Keywords);
                    strWhere += " and (ct.FNAME like @Keywords or ct.FNUMBER like @Keywords) ";
                }
                // A null or non-positive currency id adds no filter, so every currency is
                // included.
                if (receiptModel.RechargeCurrencyId != null && receiptModel.RechargeCurrencyId > 0)
                {
                    strWhere += "  and  lf.FCURRENCYID = " + receiptModel.RechargeCurrencyId;
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // WayBillNotInBill sums payments whose left join to T_AR_STATEMENT_PAYMENT
                    // finds no statement. That null statement id becomes 0 through isnull. Amount
                    // is the balance stored on the newest flow row.
                    string strField = "ct.FID AS Id,\r\n                                        ct.FNAME AS ServersName,\r\n                                        ct.FNUMBER AS ServersNumber,\r\n                                        cur.FNAME AS CurrencyName,\r\n                                        ( SELECT SUM ( FAMOUNT ) FROM T_AR_PAYMENT_RECEIPT WHERE FAUDITSTATUS <> '1' AND FCURRENCYID = lf.FCURRENCYID AND FSERVERSID = lf.FSERVERSID ) AS ReceiptAmountNotAudit,\r\n                                        ( SELECT SUM ( FAMOUNT - FWRITEOFFAMOUNT ) FROM T_AR_SERVICE_STATEMENT WHERE FCURRENCYID = lf.FCURRENCYID AND FSERVERSID = lf.FSERVERSID ) AS StatementAmountNotAudit,\r\n                                        (\r\n                                          SELECT SUM\r\n                                            ( rec.FAMOUNT ) \r\n                                          FROM\r\n                                            T_AR_PAYMENT rec\r\n                                            LEFT JOIN T_AR_STATEMENT_PAYMENT t16 ON t16.FPAYMENTID= rec.FId \r\n                                          WHERE\r\n                                            isnull( t16.FSTATEMENTID, 0 ) = 0 \r\n                                            AND rec.FSERVERSID= lf.FSERVERSID \r\n                                            AND rec.FCURRENCYID= lf.FCURRENCYID \r\n                                          ) AS WayBillNotInBill,\r\n                                          lf.FBALANCE AS Amount";
                    // LatestFlow numbers flow rows per servers and currency by FID descending.
                    // RowNum = 1 therefore keeps the row with the highest FID. {0} takes the
                    // select list and {1} the filter.
                    string strSql = "WITH LatestFlow AS ( SELECT FSERVERSID, FCURRENCYID, FBALANCE, ROW_NUMBER ( ) OVER ( PARTITION BY FSERVERSID, FCURRENCYID ORDER BY FID DESC ) AS RowNum FROM T_AR_PAYMENT_CAPITALFLOW ) \r\n                                        SELECT\r\n                                            {0} \r\n                                        FROM\r\n                                          T_BD_SERVERS ct\r\n                                          INNER JOIN LatestFlow lf ON ct.FID = lf.FSERVERSID\r\n                                          LEFT JOIN T_BD_CURRENCY cur ON cur.FID = lf.FCURRENCYID \r\n                                        WHERE\r\n                                          lf.RowNum = 1 {1} ";
                    iCount = conn.QueryFirstOrDefault<int>(string.Format(strSql, "count(1) as Id", strWhere), receiptModel);
                    // Every matching row is returned, sorted by servers FID from highest to
                    // lowest.
                    list = conn.Query<object>(string.Format(strSql, strField, strWhere) + " order by ct.FID desc;", receiptModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }

    }


}
