/*
 * Lists service-provider statements by building two SQL filter strings from a WaybillPaymentModel
 * and running one SQL Server query through Dapper. Filters on statement and provider columns go
 * into an inner clause that is repeated in both halves of a UNION ALL: one half for bulk-cargo
 * rows tied to waybills, the other for full-container rows tied to containers. Filters on computed
 * columns such as LoadingDate, rowType and the joined container numbers go into an outer clause
 * that applies after those columns exist. The same model object supplies the filters and serves as
 * the Dapper parameter object, so the keyword list and the wildcard-wrapped container text are
 * stored on it before the query runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Model.Payment;
using Dapper;
using System.Data.SqlClient;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ServersPaymentDALHelper
    {
        /// <summary>
        /// 对账单——提单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="waybillPayment"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static List<WaybillPaymentModel> QueryWayBillStatement(UserSession userSession, WaybillPaymentModel waybillPayment, ref int count)
        {
            // Starts empty and is replaced by the query result. An exception is rethrown rather
            // than swallowed, so the caller gets either the matching rows (possibly none) or the
            // exception.
            List<WaybillPaymentModel> listBillPayment = new List<WaybillPaymentModel>();
            try
            {
                //sql条件语句
                string sqlWhere = " 1=1 ";
                // sqlWhere goes inside both UNION ALL branches, where the aliases t1 and t4 exist.
                // sqlWhere2 goes on the outer "query" table and may only use its output column
                // names, such as LoadingDate, rowType and InsideNO. Both start as " 1=1 " so each
                // later condition can be appended as " and ...".
                string sqlWhere2 = " 1=1 ";           //返回

                if (!string.IsNullOrWhiteSpace(waybillPayment.BegEndDate))          //日期
                {
                    // The separator is " - " with its surrounding spaces, so hyphens inside each
                    // date are not split. "start - end" gives two parts, and element 0 is the
                    // first day.
                    string[] arrBegEndDate = waybillPayment.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // The date range only applies when no keyword text is given, so a keyword
                    // search covers all loading dates.
                    if (string.IsNullOrWhiteSpace(waybillPayment.Keywords))
                    {
                        // DATEDIFF(dd, LoadingDate, start) <= 0 means LoadingDate falls on or
                        // after the start day. DATEDIFF(dd, LoadingDate, end) >= 0 means it falls
                        // on or before the end day, so both ends are inclusive at day precision.
                        // LoadingDate is the latest container loading date, or the statement
                        // creation date when no linked container has one. Quotes are doubled so
                        // each value stays inside its string literal.
                        sqlWhere2 += string.Format(" and DATEDIFF(dd,LoadingDate,'{0}')<=0 and DATEDIFF(dd,LoadingDate,'{1}')>=0 ", arrBegEndDate[0].Replace("'", "''"), arrBegEndDate[1].Replace("'", "''"));
                    }
                }

                if (!string.IsNullOrWhiteSpace(waybillPayment.rowType))
                {
                    // rowType is compared with the literal labels that each UNION ALL branch
                    // writes, so only those two values can match. Any other value returns no rows.
                    sqlWhere2 += string.Format(" and rowType='{0}' ", waybillPayment.rowType.Replace("'", "''"));
                }

                if (!string.IsNullOrWhiteSpace(waybillPayment.Keywords))
                {
                    // The keyword text is one value per line. Each line is trimmed, which also
                    // removes a trailing '\r' from CRLF input, and blank lines are dropped. For
                    // example, "A\r\n\r\n B " becomes ["A", "B"].
                    var tempKeywords = waybillPayment.Keywords.Split('\n');
                    List<String> listKeywords = new List<String>();
                    foreach (var s in tempKeywords)
                    {
                        if (!string.IsNullOrWhiteSpace(s))
                        {
                            listKeywords.Add(s.Trim());
                        }
                    }
                    // The list overwrites ListKeywords so Dapper can bind it as @ListKeywords.
                    // When Keywords is blank, a ListKeywords already set by the caller is used as
                    // it is.
                    waybillPayment.ListKeywords = listKeywords;
                }
                if (waybillPayment.ListKeywords != null && waybillPayment.ListKeywords.Count > 0)                      //关键词——提单号和箱号
                {
                    // Dapper expands "in @ListKeywords" into one parameter per list item, and
                    // matching is exact equality with no wildcards. A statement matches on its own
                    // number, the provider number or name, or through its payments. A payment can
                    // match on waybill number, track number or marks. It can also match on the
                    // inside, external, lading or marks value of a container, linked either
                    // directly on the payment or through the waybill's rows in T_SAL_CONTAINER_W.
                    sqlWhere += @" and (
                            t1.FNUMBER in @ListKeywords
                            or t4.FNUMBER in @ListKeywords
                            or t4.FNAME in @ListKeywords
                            or exists (
                                select 1
                                from T_AR_STATEMENT_PAYMENT keywordSp
                                inner join T_AR_PAYMENT keywordPayment on keywordPayment.FID = keywordSp.FPAYMENTID
                                left join T_SAL_WAYBILL keywordWaybill on keywordWaybill.FID = keywordPayment.FWAYBILLID
                                left join T_SAL_CONTAINER keywordContainer on keywordContainer.FID = keywordPayment.FCONTAINERID
                                where keywordSp.FSTATEMENTID = t1.FID
                                  and (
                                      keywordWaybill.FNUMBER in @ListKeywords
                                      or keywordWaybill.FTrackNo in @ListKeywords
                                      or keywordWaybill.FMARKS in @ListKeywords
                                      or keywordContainer.FINSIDENO in @ListKeywords
                                      or keywordContainer.FEXTERNALNO in @ListKeywords
                                      or keywordContainer.FLadingNo in @ListKeywords
                                      or keywordContainer.FMARKS in @ListKeywords
                                  )
                            )
                            or exists (
                                select 1
                                from T_AR_STATEMENT_PAYMENT keywordSp
                                inner join T_AR_PAYMENT keywordPayment on keywordPayment.FID = keywordSp.FPAYMENTID
                                inner join T_SAL_CONTAINER_W keywordContainerWaybill on keywordContainerWaybill.FWAYBILLID = keywordPayment.FWAYBILLID
                                inner join T_SAL_CONTAINER keywordContainer on keywordContainer.FID = keywordContainerWaybill.FCONTAINERID
                                where keywordSp.FSTATEMENTID = t1.FID
                                  and (
                                      keywordContainer.FINSIDENO in @ListKeywords
                                      or keywordContainer.FEXTERNALNO in @ListKeywords
                                      or keywordContainer.FLadingNo in @ListKeywords
                                      or keywordContainer.FMARKS in @ListKeywords
                                  )
                            )
                        )";
                }

                if (waybillPayment.ServersId != null && waybillPayment.ServersId > 0)                    //服务商
                {
                    // ServersId is nullable. Null or any value of zero or less adds no provider
                    // filter, and the numeric value is formatted straight into the clause.
                    sqlWhere += string.Format(" and t1.FSERVERSID = {0} ", waybillPayment.ServersId);
                }

                // The connection is disposed when the using block ends, including when the query
                // throws.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sqlStr = "";
                    if (!string.IsNullOrWhiteSpace(waybillPayment.WriteoffStatus))
                    {
                        // WriteoffStatus is a comma list. Quotes are doubled first, then each
                        // comma becomes "','", which closes one literal and opens the next: "A,B"
                        // gives " and t1.FSTATUS in ('A','B')". Spaces are kept, so "A, B" gives
                        // 'A' and ' B'.
                        sqlWhere += string.Format(" and t1.FSTATUS in ('{0}')", waybillPayment.WriteoffStatus.Replace("'", "''").Replace(",", "','"));
                    }
                    // 结算币种
                    if (waybillPayment.PayCurrencyId != null && waybillPayment.PayCurrencyId > 0)
                    {
                        // The currency filter follows the provider rule: null or a value of zero
                        // or less skips it.
                        sqlWhere += string.Format(" and t1.FCURRENCYID = {0} ", waybillPayment.PayCurrencyId);
                    }
                    if (!string.IsNullOrWhiteSpace(waybillPayment.InsideNO))                //搜索条件，箱号（封条号、海关号）
                    {
                        // This goes into the outer clause because InsideNO, ExternalNO and
                        // LadingNo exist only there, as comma-joined lists of all containers on
                        // the statement. A LIKE on the joined text therefore matches a statement
                        // if any of its containers contains the text. The value is bound as
                        // @InsideNO rather than formatted in.
                        sqlWhere2 += string.Format("and (InsideNO like @InsideNO or ExternalNO like @InsideNO or LadingNo like @InsideNO)", waybillPayment.InsideNO);
                        // The % wrapping happens after the clause is built and before the query
                        // runs, so Dapper sends "%text%" for a contains match. The caller's model
                        // keeps the wrapped value after the call.
                        waybillPayment.InsideNO = "%" + waybillPayment.InsideNO + "%";
                    }

                    // The SQL has three layers. Innermost, a UNION ALL yields bulk-cargo rows and
                    // full-container rows; a statement can appear in both. Bulk-cargo rows are
                    // statements with a non-empty waybill-number list, with ContainerId taken from
                    // the waybills' container links. Full-container rows are statements whose
                    // payments carry container ids. The middle layer splits ContainerId into ints
                    // through XML nodes and joins the distinct container numbers with FOR XML
                    // PATH, where STUFF drops the leading comma. It also takes the latest loading,
                    // start and arrival dates and joins the currency. The outer layer applies
                    // sqlWhere2 and orders by StatementId descending.
                    sqlStr = string.Format(@"
                                            SELECT *
                                            FROM (
                                                SELECT 
                                                    main.rowType, main.StatementId, main.AccountPeriod, main.ServersId, main.ServersNumber, main.ServersName,
                                                    main.Amount, main.StorageDate, main.Status, main.Remarks, main.CurrencyId, main.Number, main.StatementNumber,
                                                    main.WriteoffAmount, main.UnverifiedAmount, t5.FNAME CurrencyName, t5.FNUMBER CurrencyNumber, t5.FSysmBOL SysmBOL,

                                                    STUFF((
                                                        SELECT ',' + CONVERT(VARCHAR, FINSIDENO)
                                                        FROM dbo.T_SAL_CONTAINER
                                                        WHERE FID IN (
                                                            SELECT CAST(Split.a.value('.', 'INT') AS INT)
                                                            FROM (SELECT CAST('<x>' + REPLACE(main.ContainerId, ',', '</x><x>') + '</x>' AS XML)) AS A(Data)
                                                            CROSS APPLY Data.nodes('x') AS Split(a)
                                                        )
                                                        GROUP BY FINSIDENO
                                                        FOR XML PATH('')
                                                    ), 1, 1, '') AS InsideNO,

                                                    STUFF((
                                                        SELECT ',' + CONVERT(VARCHAR, FEXTERNALNO)
                                                        FROM dbo.T_SAL_CONTAINER
                                                        WHERE FID IN (
                                                            SELECT CAST(Split.a.value('.', 'INT') AS INT)
                                                            FROM (SELECT CAST('<x>' + REPLACE(main.ContainerId, ',', '</x><x>') + '</x>' AS XML)) AS A(Data)
                                                            CROSS APPLY Data.nodes('x') AS Split(a)
                                                        )
                                                        GROUP BY FEXTERNALNO
                                                        FOR XML PATH('')
                                                    ), 1, 1, '') AS ExternalNO,

                                                    STUFF((
                                                        SELECT ',' + CONVERT(VARCHAR, FLadingNo)
                                                        FROM dbo.T_SAL_CONTAINER
                                                        WHERE FID IN (
                                                            SELECT CAST(Split.a.value('.', 'INT') AS INT)
                                                            FROM (SELECT CAST('<x>' + REPLACE(main.ContainerId, ',', '</x><x>') + '</x>' AS XML)) AS A(Data)
                                                            CROSS APPLY Data.nodes('x') AS Split(a)
                                                        )
                                                        GROUP BY FLadingNo
                                                        FOR XML PATH('')
                                                    ), 1, 1, '') AS LadingNo,

                                                    ISNULL((
                                                        SELECT TOP 1 CONVERT(nvarchar, FLOADINGDATE, 23)
                                                        FROM T_SAL_CONTAINER
                                                        WHERE FID IN (
                                                            SELECT CAST(Split.a.value('.', 'INT') AS INT)
                                                            FROM (SELECT CAST('<x>' + REPLACE(main.ContainerId, ',', '</x><x>') + '</x>' AS XML)) AS A(Data)
                                                            CROSS APPLY Data.nodes('x') AS Split(a)
                                                        )
                                                        ORDER BY FLOADINGDATE DESC
                                                    ), main.StorageDate) AS LoadingDate,

                                                    (
                                                        SELECT TOP 1 CONVERT(nvarchar, FSTARTDATE, 23)
                                                        FROM T_SAL_CONTAINER
                                                        WHERE FID IN (
                                                            SELECT CAST(Split.a.value('.', 'INT') AS INT)
                                                            FROM (SELECT CAST('<x>' + REPLACE(main.ContainerId, ',', '</x><x>') + '</x>' AS XML)) AS A(Data)
                                                            CROSS APPLY Data.nodes('x') AS Split(a)
                                                        )
                                                        ORDER BY FSTARTDATE DESC
                                                    ) AS StartDate,

                                                    (
                                                        SELECT TOP 1 CONVERT(nvarchar, FESTIMATEDARRIVALDATE, 23)
                                                        FROM T_SAL_CONTAINER
                                                        WHERE FID IN (
                                                            SELECT CAST(Split.a.value('.', 'INT') AS INT)
                                                            FROM (SELECT CAST('<x>' + REPLACE(main.ContainerId, ',', '</x><x>') + '</x>' AS XML)) AS A(Data)
                                                            CROSS APPLY Data.nodes('x') AS Split(a)
                                                        )
                                                        ORDER BY FESTIMATEDARRIVALDATE DESC
                                                    ) AS EstimatedArrivalDate

                                                FROM (
                                                    --散货
                                                    SELECT
                                                        '散货' AS rowType,
                                                        t1.FID StatementId, t1.FAccountPeriod AccountPeriod, t1.FSERVERSID ServersId,
                                                        t4.FNUMBER AS ServersNumber, t4.FNAME AS ServersName, t1.FAMOUNT Amount,
                                                        CONVERT(nvarchar, t1.FCREATEDATE, 23) AS StorageDate,
                                                        t1.FStatus Status, t1.FRemarks AS Remarks, t1.FCURRENCYID CurrencyId,
                                                        t11.WaybillNumber AS Number, t1.FNUMBER StatementNumber,
                                                        t1.FWriteoffAmount WriteoffAmount,
                                                        ISNULL(t1.FAMOUNT, 0) - ISNULL(t1.FWriteoffAmount, 0) AS UnverifiedAmount,

                                                        STUFF((
                                                            SELECT ',' + CONVERT(VARCHAR, tscw.FCONTAINERID)
                                                            FROM T_SAL_CONTAINER_W tscw
                                                            INNER JOIN T_AR_PAYMENT tar ON tar.FWAYBILLID = tscw.FWAYBILLID
                                                            INNER JOIN T_AR_STATEMENT_PAYMENT tas ON tas.FPAYMENTID = tar.FID
                                                            WHERE tas.FSTATEMENTID = t1.FID
                                                            GROUP BY tscw.FCONTAINERID
                                                            FOR XML PATH('')
                                                        ), 1, 1, '') AS ContainerId

                                                    FROM T_AR_SERVICE_STATEMENT t1
                                                    LEFT JOIN T_BD_SERVERS t4 ON t1.FSERVERSID = t4.FID
                                                    LEFT JOIN (
                                                        SELECT FID,
                                                            STUFF((
                                                                SELECT ',' + CONVERT(VARCHAR, d.FNUMBER)
                                                                FROM T_AR_STATEMENT_PAYMENT b
                                                                LEFT JOIN T_AR_PAYMENT c ON c.FID = b.FPAYMENTID
                                                                LEFT JOIN T_SAL_WAYBILL d ON d.FID = c.FWAYBILLID
                                                                WHERE a.FID = b.FSTATEMENTID
                                                                GROUP BY d.FNUMBER
                                                                FOR XML PATH('')
                                                            ), 1, 1, '') AS WaybillNumber
                                                        FROM T_AR_SERVICE_STATEMENT a
                                                        GROUP BY a.FID
                                                    ) t11 ON t1.FID = t11.FID
                                                    WHERE {0}
                                                      AND ISNULL(t11.WaybillNumber, '') <> ''

                                                    UNION ALL

                                                    --整柜
                                                    SELECT
                                                        '整柜' AS rowType,
                                                        t1.FID StatementId, t1.FAccountPeriod AccountPeriod, t1.FSERVERSID ServersId,
                                                        t4.FNUMBER AS ServersNumber, t4.FNAME AS ServersName, t1.FAMOUNT Amount,
                                                        CONVERT(nvarchar, t1.FCREATEDATE, 23) AS StorageDate,
                                                        t1.FStatus Status, t1.FRemarks Remarks, t1.FCURRENCYID CurrencyId,
                                                        '' AS Number, t1.FNUMBER StatementNumber, t1.FWriteoffAmount WriteoffAmount,
                                                        ISNULL(t1.FAMOUNT, 0) - ISNULL(t1.FWriteoffAmount, 0) AS UnverifiedAmount,
                                                        CONVERT(VARCHAR(MAX), t14.FCONTAINERID) AS ContainerId
                                                    FROM T_AR_SERVICE_STATEMENT t1
                                                    LEFT JOIN T_BD_SERVERS t4 ON t1.FSERVERSID = t4.FID
                                                    LEFT JOIN (
                                                        SELECT 
                                                            FSTATEMENTID,
                                                            STUFF((
                                                                SELECT ',' + CAST(FCONTAINERID AS NVARCHAR)
                                                                FROM (
                                                                    SELECT DISTINCT a2.FSTATEMENTID, b2.FCONTAINERID
                                                                    FROM T_AR_STATEMENT_PAYMENT a2
                                                                    LEFT JOIN T_AR_PAYMENT b2 ON a2.FPAYMENTID = b2.FID
                                                                ) AS DistinctValues
                                                                WHERE DistinctValues.FSTATEMENTID = a.FSTATEMENTID
                                                                FOR XML PATH(''), TYPE
                                                            ).value('.', 'NVARCHAR(MAX)'), 1, 1, '') AS FCONTAINERID
                                                        FROM T_AR_STATEMENT_PAYMENT a
                                                        LEFT JOIN T_AR_PAYMENT b ON a.FPAYMENTID = b.FID
                                                        GROUP BY FSTATEMENTID
                                                    ) t14 ON t14.FSTATEMENTID = t1.FID
                                                    WHERE {0}
                                                      AND t14.FCONTAINERID <> ''
                                                ) AS main

                                                LEFT JOIN T_BD_CURRENCY t5 ON main.CurrencyId = t5.FID

                                            ) AS query
                                            WHERE {1}
                                            ORDER BY StatementId DESC
                                            ", sqlWhere, sqlWhere2);
                    // The full query text, the model and the open connection go to
                    // SqlHelper.MakeSqlPage, and the text it returns replaces sqlStr. count is
                    // passed by reference so the helper can set it for the caller.
                    sqlStr = SqlHelper.MakeSqlPage(sqlStr, waybillPayment, conn, ref count, "", "");
                    // waybillPayment is the parameter object, so Dapper binds @ListKeywords,
                    // @InsideNO and any other @name in the final text from properties with the
                    // same name. Result columns map to WaybillPaymentModel properties by name.
                    // UnverifiedAmount treats nulls as 0: Amount 100 with no write-off gives 100 -
                    // 0 = 100.
                    listBillPayment = conn.Query<WaybillPaymentModel>(sqlStr, waybillPayment).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Returns the rows mapped by Dapper, or an empty list when no statement matches the
            // filters.
            return listBillPayment;
        }

    }
}
