/*
 * Builds and runs SQL Server queries with Dapper for four things: receipt records, capital flow
 * entries, customer balances, and the waybills and receivables tied to one receipt. Each query
 * method builds a WHERE string from the filled-in properties of a ReceiptModel. Text that goes
 * straight into the SQL passes through the private helpers SqlText, SqlLiteral, SqlIdList and
 * SqlNumber at the end of the class; other values are bound as Dapper parameters taken from the
 * model itself. Several methods change the model they receive: they clear consumed filters and
 * wrap keywords in wildcards. Each method opens its own connection and rethrows any exception it
 * catches.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Dapper;
using System.Data;
using MIROVIA.Services.LY.DAL.ToolClass;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ReceiptDALHelper
    {
        /// <summary>
        /// 查询收款记录
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="receiptModel"></param>
        /// <returns></returns>
        public static List<ReceiptModel> QueryReceiptV2(UserSession userSession, ReceiptModel receiptModel)
        {


            List<ReceiptModel> list = new List<ReceiptModel>();

            try
            {
                // Company, InsideNo, AmountRange, Ids, IsRecharge and Marks are copied out or
                // turned into SQL text here, then set to null. GetSearchFormate and Dapper
                // therefore see null for them, and the caller's model comes back with them
                // cleared.
                string Company = "";
                if (receiptModel != null)
                {
                    Company = receiptModel.Company;
                    receiptModel.Company = null;
                }
                // The inner number is held until after the special search handling, then matched
                // against both the aggregated InsideNo and ExternalNo of the receipt.
                string innerNo = receiptModel.InsideNo;
                receiptModel.InsideNo = null;

                // Starting with the always-true " 1=1 " lets every later filter begin with " and "
                // whether or not an earlier one was added.
                string query = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(receiptModel.AmountRange))
                {

                    // A range such as "100-500" splits into ["100","500"] and gives " and
                    // Amount>=100 and Amount<=500 ". A value with only one part adds no filter but
                    // is still cleared. A leading minus splits into an empty first part, which
                    // SqlNumber's decimal.Parse rejects with a FormatException.
                    var amounts = receiptModel.AmountRange.Split('-').ToList();
                    if (amounts.Count > 1)
                        query += @$" and Amount>={SqlNumber(amounts[0])} and Amount<={SqlNumber(amounts[1])} ";
                    receiptModel.AmountRange = null;

                }
                if (!string.IsNullOrWhiteSpace(receiptModel.Ids))
                {
                    // Ids may be separated by newlines or commas. Newlines become commas, and
                    // SqlIdList keeps only integer entries, so "3\n7,x" becomes "Id in (3,7)".
                    query += @$" and Id in ({SqlIdList(receiptModel.Ids.Replace("\n", ","))}) ";

                    receiptModel.Ids = null;
                }
                if (receiptModel.Marks != null && receiptModel.Marks == "")
                {
                    receiptModel.Marks = null;
                }
                // IsRecharge is kept aside so it can pick a WaybillNumber null test further down
                // instead of being matched as an ordinary field.
                string IsRecharge = "";

                if (!string.IsNullOrWhiteSpace(receiptModel.IsRecharge))
                {
                    IsRecharge = receiptModel.IsRecharge;
                    receiptModel.IsRecharge = null;
                }

                // The trimmed marks text is matched with a LIKE on the aggregated ad columns and
                // on the view's own waybill column. The alias ad exists in both the count
                // statement (OUTER APPLY) and the list statement (join to AggregatedDetails), so
                // this fragment works in either.
                if (!string.IsNullOrWhiteSpace(receiptModel.Marks))
                {
                    receiptModel.Marks = receiptModel.Marks.Trim();
                    string marks = SqlText(receiptModel.Marks);
                    query += $@"  and  ( ad.WaybillNumber like '%{marks}%' or ad.Marks like '%{marks}%'
                     or a.WayBillNum like '%{marks}%' ) ";
                    receiptModel.Marks = null;
                }

                //特殊搜索处理
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(receiptModel);

                // When the search format reports a key field, only "Id=@Id" is added, and Dapper
                // binds it from receiptModel.Id. Otherwise any QueryField text is appended exactly
                // as returned.
                if (!string.IsNullOrWhiteSpace(searchFormate.PKField))
                {
                    query += @" and Id=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(searchFormate.QueryField))
                    query += " and " + searchFormate.QueryField;

                // The model's Keywords property is overwritten with the wrapped value, so "abc"
                // becomes "%abc%". The caller sees that change, and Dapper binds it as @Keywords.
                if (!string.IsNullOrWhiteSpace(receiptModel.Keywords))
                {
                    receiptModel.Keywords = receiptModel.Keywords.Trim();
                    receiptModel.Keywords = string.Format("%{0}%", receiptModel.Keywords);
                    query += @" and (CustomerId like @Keywords or CustomerName like @Keywords or CustomerNumber like @Keywords )";
                }
                if (!string.IsNullOrWhiteSpace(receiptModel.BegEndDate))
                {
                    // The text is split on " - " as "start - end". DATEDIFF(dd,PaidDate,start)<=0
                    // keeps payments on or after the start day, and DATEDIFF(dd,PaidDate,end)>=0
                    // keeps those on or before the end day, so the time of day is ignored.
                    string[] DateRange = receiptModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    if (DateRange.Length > 1)
                    {
                        query += string.Format(" and DATEDIFF(dd,PaidDate,'{0}')<=0 and DATEDIFF(dd,PaidDate,'{1}')>=0 ", SqlText(DateRange[0]), SqlText(DateRange[1]));
                    }
                    else if (DateRange.Length == 1)
                    {
                        // A single date with no separator is used as both bounds, which selects
                        // payments made on that one day.
                        query += string.Format(" and DATEDIFF(dd,PaidDate,'{0}')<=0 and DATEDIFF(dd,PaidDate,'{1}')>=0 ", SqlText(DateRange[0]), SqlText(DateRange[0]));

                    }
                }

                if (!string.IsNullOrWhiteSpace(IsRecharge))
                {
                    // "1" selects receipts with no waybill number. Any other non-blank value
                    // selects receipts that have one.
                    if (IsRecharge == "1")
                    {
                        query += " and WaybillNumber is null";
                    }
                    else
                    {
                        query += " and WaybillNumber is not null";
                    }
                }

                if (!string.IsNullOrWhiteSpace(innerNo))
                {
                    // The same escaped text is tested with LIKE against both the internal and the
                    // external container number, so either one matching keeps the receipt.
                    query += $@" and (ad.InsideNo like '%{SqlText(innerNo)}%' or ad.ExternalNo like '%{SqlText(innerNo)}%') ";
                }

                if (userSession != null && userSession.AllCompany != null)
                {
                    // The session's AllCompany string is placed unchanged inside the IN list and
                    // limits results to the session's companies.
                    query += string.Format(" and CompanyId in ({0}) ", userSession.AllCompany);
                }

                //列表页查询处理
                if (!string.IsNullOrWhiteSpace(Company))
                {

                    // The company filter from the list page is added on top of the session filter,
                    // so a row must satisfy both. Entries that are not integers are dropped by
                    // SqlIdList.
                    query += string.Format(" and CompanyId in ({0}) ", SqlIdList(Company));

                }


                // The query is passed by ref so CommonFunctionDALHelper can extend the filter for
                // this form number before the statements are built.
                CommonFunctionDALHelper.GetDefaultProcessStatus(receiptModel.FormNO, ref query);

                // When a specific Id or serial number is requested, the exclusion in the else
                // branch is skipped. Those records can then be found even when they are unaudited,
                // and only a blank is appended here.
                if (receiptModel?.Id > 0 || !string.IsNullOrWhiteSpace(receiptModel.SerialNumber))
                {
                    query += $@" ";
                }
                else
                {
                    //排除流水号不为空但未审核的记录
                    query += $@" and not (isnull(SerialNumber,'')<>'' and isnull(auditStatus,0)=0) ";
                }



                // Receipts that already have a row in T_SAL_WAYBILL_R are always excluded, in both
                // count and list mode.
                query += $@" and  NOT EXISTS (SELECT 1 FROM T_SAL_WAYBILL_R WHERE FRECEIPTID = a.Id)";
                // In count mode nothing is executed. The count SQL text is returned in the
                // platform field of a single ReceiptModel for the caller to run.
                if (receiptModel.platform == "count")
                {
                    ReceiptModel ret = new ReceiptModel();
                    //统计语句须以select开头（不能带WITH），ad按下面列表的AggregatedDetails逐条收款记录算出
                    string receiptDetails = @"(SELECT MAX(CASE WHEN sw1.Fmarks IS NOT NULL THEN sw1.Fmarks ELSE sw4.FMARKS END) AS SampleMark,
                                                    MAX(CASE WHEN sw1.FNUMBER IS NOT NULL THEN sw1.FNUMBER ELSE sw4.FNUMBER END) AS SampleNumber,
                                                    MAX(CASE WHEN sc1.FINSIDENO IS NOT NULL THEN sc1.FINSIDENO ELSE sd.FINSIDENO END) AS SampleInsideNo,
                                                    MAX(CASE WHEN sc1.FEXTERNALNO IS NOT NULL THEN sc1.FEXTERNALNO ELSE sd.FEXTERNALNO END) AS SampleExternalNo
                                                FROM T_AR_RECEIVABLE_R rr LEFT JOIN T_AR_RECEIVABLE ar ON ar.FID = rr.FRECEIVABLEID
                                                LEFT JOIN T_SAL_WAYBILL sw1 ON ar.FWAYBILLID = sw1.FId LEFT JOIN T_SAL_CONTAINER_W b ON ar.FWAYBILLID = b.FWAYBILLID
                                                LEFT JOIN T_SAL_CONTAINER sc1 ON b.FCONTAINERID = sc1.FID LEFT JOIN T_SAL_CONTAINER sd ON ar.FCONTAINERID = sd.FID
                                                LEFT JOIN T_SAL_CONTAINER_W b1 ON ar.FCONTAINERID = b1.FCONTAINERID LEFT JOIN T_SAL_WAYBILL sw4 ON b1.FWAYBILLID = sw4.FId
                                                WHERE rr.FRECEIPTID = a.Id GROUP BY ar.FID) rd2";
                    // {0} picks the Sample column and {1} names the result. FOR XML PATH('') with
                    // TYPE and .value joins the distinct values as NVARCHAR text, and STUFF
                    // removes the leading comma, so values A and B give ",A,B" and then "A,B".
                    string joined = "STUFF((SELECT DISTINCT ',' + rd2.Sample{0} FROM " + receiptDetails + " WHERE rd2.Sample{0} IS NOT NULL FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, '') AS {1}";
                    // {0} is the filter, {1} the escaped form number returned as FormNumber, and
                    // {2} to {5} the four joined columns. OUTER APPLY keeps receipts that have no
                    // receivables; their ad columns are simply null.
                    ret.platform = string.Format(@"select '{1}' as FormNumber, count(1) as CountStatus from V_AR_Receipt a left join T_BD_CUSTOMER b on a.CustomerId=b.FId
                                                OUTER APPLY (SELECT {2}, {3}, {4}, {5}) ad  where {0} ", query, SqlText(receiptModel.FormNO),
                        string.Format(joined, "Mark", "Marks"), string.Format(joined, "Number", "WaybillNumber"), string.Format(joined, "InsideNo", "InsideNo"), string.Format(joined, "ExternalNo", "ExternalNo"));
                    // The text is returned instead of being run with parameters, so the status
                    // placeholders are replaced by quoted literals here. A null status makes
                    // Replace remove the placeholder entirely.
                    ret.platform = ret.platform.Replace("@CancelStatus", SqlLiteral(receiptModel.CancelStatus));
                    ret.platform = ret.platform.Replace("@AuditStatus", SqlLiteral(receiptModel.AuditStatus));
                    list.Add(ret);
                    return list;
                }

                using (SqlConnection cnn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // ReceiptDetails gives one row per receipt and receivable, using the same
                    // fallbacks as the count branch. AggregatedDetails then collapses these into
                    // one row per receipt with comma-joined distinct marks, waybill numbers,
                    // inside numbers and external numbers.
                    string query1 = String.Format(@"WITH ReceiptDetails AS (
                                                            SELECT 
                                                                rr.FRECEIPTID,
                                                                MAX(CASE WHEN sw1.Fmarks IS NOT NULL THEN sw1.Fmarks ELSE sw4.FMARKS END) AS SampleMark,
                                                                MAX(CASE WHEN sw1.FNUMBER IS NOT NULL THEN sw1.FNUMBER ELSE sw4.FNUMBER END) AS SampleNumber,
                                                                MAX(CASE WHEN sc1.FINSIDENO IS NOT NULL THEN sc1.FINSIDENO ELSE sd.FINSIDENO END) AS SampleInsideNo,
                                                                MAX(CASE WHEN sc1.FEXTERNALNO IS NOT NULL THEN sc1.FEXTERNALNO ELSE sd.FEXTERNALNO END) AS SampleExternalNo
                                                            FROM T_AR_RECEIVABLE_R rr
                                                            LEFT JOIN T_AR_RECEIVABLE ar ON ar.FID = rr.FRECEIVABLEID
                                                            LEFT JOIN T_SAL_WAYBILL sw1 ON ar.FWAYBILLID = sw1.FId
                                                            LEFT JOIN T_SAL_CONTAINER_W b ON ar.FWAYBILLID = b.FWAYBILLID
                                                           
                                                            LEFT JOIN T_SAL_CONTAINER sc1 ON b.FCONTAINERID = sc1.FID
                                                            LEFT JOIN T_SAL_CONTAINER sd ON ar.FCONTAINERID = sd.FID
                                                            LEFT JOIN T_SAL_CONTAINER_W b1 ON ar.FCONTAINERID = b1.FCONTAINERID
                                                                LEFT JOIN T_SAL_WAYBILL sw4 ON b1.FWAYBILLID = sw4.FId
                                                            GROUP BY rr.FRECEIPTID,ar.FID
                                                        ),
                                                        AggregatedDetails AS (
                                                            SELECT 
                                                                rd.FRECEIPTID,
                                                                STUFF((
                                                                    SELECT DISTINCT ',' + rd2.SampleMark
                                                                    FROM ReceiptDetails rd2
                                                                    WHERE rd2.FRECEIPTID = rd.FRECEIPTID 
                                                                        AND rd2.SampleMark IS NOT NULL
                                                                    FOR XML PATH(''), TYPE
                                                                ).value('.', 'NVARCHAR(MAX)'), 1, 1, '') AS Marks,
                                                                STUFF((
                                                                    SELECT DISTINCT ',' + rd2.SampleNumber
                                                                    FROM ReceiptDetails rd2
                                                                    WHERE rd2.FRECEIPTID = rd.FRECEIPTID 
                                                                        AND rd2.SampleNumber IS NOT NULL
                                                                    FOR XML PATH(''), TYPE
                                                                ).value('.', 'NVARCHAR(MAX)'), 1, 1, '') AS WaybillNumber,
                                                                STUFF((
                                                                    SELECT DISTINCT ',' + rd2.SampleInsideNo
                                                                    FROM ReceiptDetails rd2
                                                                    WHERE rd2.FRECEIPTID = rd.FRECEIPTID 
                                                                        AND rd2.SampleInsideNo IS NOT NULL
                                                                    FOR XML PATH(''), TYPE
                                                                ).value('.', 'NVARCHAR(MAX)'), 1, 1, '') AS InsideNo,
                                                                STUFF((
                                                                    SELECT DISTINCT ',' + rd2.SampleExternalNo
                                                                    FROM ReceiptDetails rd2
                                                                    WHERE rd2.FRECEIPTID = rd.FRECEIPTID 
                                                                        AND rd2.SampleExternalNo IS NOT NULL
                                                                    FOR XML PATH(''), TYPE
                                                                ).value('.', 'NVARCHAR(MAX)'), 1, 1, '') AS ExternalNo
                                                            FROM ReceiptDetails rd
                                                            GROUP BY rd.FRECEIPTID
                                                        )");
                    // The LEFT JOIN to AggregatedDetails keeps receipts that have no receivable
                    // links, with null detail columns. Rows come back newest Id first.
                    string query2 = string.Format(@"select a.WayBillNum,Id,CustomerId,CustomerNumber,CustomerName,CurrencyId,CurrencyName,SysmBOL,BankName,BankId
                                                ,Amount,Number,FileName,Remarks,Status,CancelStatus,PaidDate,AuditStatus,CompanyId,CompanyName,RechargeMethodId,RechargeMethodName,RechargeMethodNumber,AccountName,AccountId, SerialNumber, PayType 
                                                ,RechargeCurrencyId,RechargeAmount,ExchangeRate,RechargeCurrencyName,ad.InsideNo,ad.ExternalNo ,ad.Marks,ad.WaybillNumber                                    
                                                from V_AR_Receipt a	 left join T_BD_CUSTOMER b on a.CustomerId=b.FId
                                                LEFT JOIN AggregatedDetails ad ON ad.FRECEIPTID = a.Id
	                                            where  {0}   order by Id desc;", query);

                    // The CTEs and the SELECT are sent together because a WITH clause must lead
                    // the statement that uses it. The model supplies @Id, @Keywords and any
                    // parameters the helper calls added.
                    list = cnn.Query<ReceiptModel>(query1 + query2, receiptModel).ToList();

                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

            return list;

        }

        /// <summary>
        /// 查询资金流水
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="receiptModel"></param>
        /// <returns></returns>
        public static List<ReceiptModel> QueryCapitalFlow(UserSession userSession, ReceiptModel receiptModel,ref int iCount)
        {
            List<ReceiptModel> list = new List<ReceiptModel>();

            try
            {
                // Builds the filter for capital flow rows. Unlike the receipt query, marks here
                // are an exact waybill number, and AuditStatus is reused as the capital type.
                string query = " 1=1 ";
                if (receiptModel.Marks != null && receiptModel.Marks == "")
                {
                    receiptModel.Marks = null;
                }

                // The trimmed value must equal the waybill number exactly and is bound as @Marks.
                // No wildcards are added.
                if (!string.IsNullOrWhiteSpace(receiptModel.Marks))
                {
                    receiptModel.Marks = receiptModel.Marks.Trim();
                    query +=  $@"  and  sw.FNUMBER = @Marks ";
                }


                if (!string.IsNullOrWhiteSpace(receiptModel.AuditStatus))
                {
                    // The AuditStatus property carries the capital type code. It is escaped and
                    // quoted into the SQL rather than bound.
                    query += $@"  and  cf.FCAPITALTYPE = '{SqlText(receiptModel.AuditStatus)}'";
                }
                // Only a positive currency Id adds a filter, and its numeric text is placed
                // directly into the SQL.
                if (receiptModel.RechargeCurrencyId!=null &&receiptModel.RechargeCurrencyId>0)
                {
                    query += $"  and  cf.FCURRENCYID = " + receiptModel.RechargeCurrencyId.ToString() ;
                }



                if (!string.IsNullOrWhiteSpace(receiptModel.Keywords))
                {
                    receiptModel.Keywords = receiptModel.Keywords.Trim();
                    receiptModel.Keywords = string.Format("%{0}%", receiptModel.Keywords);
                    // Keywords are wrapped as "%text%" in the caller's model and matched against
                    // the customer's name or number.
                    query += " and (ct.FNAME like @Keywords or ct.FNUMBER like @Keywords) ";
                }
                if (!string.IsNullOrWhiteSpace(receiptModel.BegEndDate))
                {
                    // Split always returns at least one element, so the first and last parts bound
                    // the range. A single date uses the same day for both ends.
                    string[] DateRange = receiptModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);

                    query += string.Format(" and DATEDIFF(dd,cf.FCREATEDATE,'{0}')<=0 and DATEDIFF(dd,cf.FCREATEDATE,'{1}')>=0 ", SqlText(DateRange[0]), SqlText(DateRange[DateRange.Length - 1]));
                }

                using (SqlConnection cnn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                   // The running balance FBALANCE is returned in the PointsAmount property. The
                   // creation time is converted with style 20 into ODBC canonical text.
                   string query1= string.Format(@"SELECT
                                                      cf.FRECEIPTID AS Id,
                                                      cf.FCAPITALTYPE AS PayType,
                                                      sw.FNUMBER as WaybillNumber,
                                                      cf.FAMOUNT AS Amount,
                                                      cf.FBALANCE AS PointsAmount,
                                                      CONVERT(nvarchar,cf.FCREATEDATE,20) AS CreateDate,
                                                      currency.FNAME as CurrencyName,
                                                      cf.FCUSTOMERID AS CustomerId,
                                                      ct.FNUMBER AS CustomerNumber 
                                                    FROM 
                                                      T_AR_CAPITALFLOW cf
                                                      LEFT JOIN T_SAL_WAYBILL sw ON sw.fid= cf.FWAYBILLID
                                                      LEFT JOIN T_BD_CURRENCY currency ON currency.fid = cf.FCURRENCYID
                                                      LEFT JOIN T_BD_CUSTOMER ct ON ct.FID = cf.FCUSTOMERID
                                               
                                                                where  {0}   order by cf.FId desc;",query);
                    // The query, model and connection go to ToolClass.SqlHelper.MakeSqlPage, which
                    // returns the SQL to execute and can set the caller's iCount through ref.
                    query1 = ToolClass.SqlHelper.MakeSqlPage(query1, receiptModel, cnn, ref iCount, "", "");

                    // The model is the parameter object, supplying @Marks, @Keywords and whatever
                    // the paged SQL refers to.
                    list = cnn.Query<ReceiptModel>(query1, receiptModel).ToList();


                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

            return list;

        }

        /// <summary>
        /// 查询客户余额表
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="receiptModel"></param>
        /// <returns></returns>
        public static List<object> QueryCustomerBalanceReport(UserSession userSession, ReceiptModel receiptModel, ref int iCount)
        {
            var result = new List<object>();
            try
            {
                // The filter starts empty because every fragment is appended after "lf.RowNum = 1"
                // and begins with " and ".
                string query = "";
             
                if (!string.IsNullOrWhiteSpace(receiptModel.Keywords))
                {
                    receiptModel.Keywords = receiptModel.Keywords.Trim();
                    receiptModel.Keywords = string.Format("%{0}%", receiptModel.Keywords);
                    query += " and (ct.FNAME like @Keywords or ct.FNUMBER like @Keywords) ";
                }
             
                if (receiptModel.RechargeCurrencyId != null && receiptModel.RechargeCurrencyId > 0)
                {
                    // The currency filter applies to the latest flow row, so each customer
                    // contributes only its rows in that currency.
                    query += $@"  and  lf.FCURRENCYID = " + receiptModel.RechargeCurrencyId.ToString();
                }
              
                using (SqlConnection cnn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Besides the balance, four subtotals are computed per customer and currency.
                    // They are unaudited, uncancelled receipt amounts; statement amounts still to
                    // write off (FAMOUNT minus FWRITEOFFAMOUNT); and receivables not on any
                    // statement, where a missing statement link reads as 0. A SUM over no matching
                    // rows yields NULL.
                    var query0 = @"ct.FID AS Id,
                                        ct.FNAME AS CustomerName,
                                        ct.FNUMBER AS CustomerNumber,
                                        t6.FNAME AS SaleerName,
                                        cur.FNAME AS CurrencyName,
                                        ( SELECT SUM ( FAMOUNT ) FROM T_AR_RECEIPT WHERE FAUDITSTATUS <> '1' AND FCANCELSTATUS <> '1'  AND FCURRENCYID = lf.FCURRENCYID AND FCUSTOMERID = lf.FCUSTOMERID ) AS ReceiptAmountNotAudit,
                                        ( SELECT SUM ( FAMOUNT - FWRITEOFFAMOUNT ) FROM T_AR_STATEMENT WHERE FCURRENCYID = lf.FCURRENCYID AND FCUSTOMERID = lf.FCUSTOMERID ) AS StatementAmountNotAudit,
                                        (
                                          SELECT SUM
                                            ( rec.FAMOUNT ) 
                                          FROM
                                            T_AR_RECEIVABLE rec
                                            LEFT JOIN T_AR_STATEMENTRECEIVABLE t16 ON t16.FRECEIVABLEID= rec.FId 
                                          WHERE
                                            isnull( t16.FSTATEMENTID, 0 ) = 0 
                                            AND rec.FCUSTOMERID= lf.FCUSTOMERID 
                                            AND rec.FCURRENCYID= lf.FCURRENCYID 
                                          ) AS WayBillNotInBill,
                                          lf.FBALANCE AS Amount";
                    // ROW_NUMBER numbers each customer and currency's flows from highest FID down,
                    // so RowNum = 1 is the latest entry and its FBALANCE is the current balance.
                    // The inner join leaves out customers with no capital flow.
                    var query5 = @"WITH LatestFlow AS ( SELECT FCUSTOMERID, FCURRENCYID, FBALANCE, ROW_NUMBER ( ) OVER ( PARTITION BY FCUSTOMERID, FCURRENCYID ORDER BY FID DESC ) AS RowNum FROM T_AR_CAPITALFLOW ) 
                                        SELECT
                                            {0} 
                                        FROM
                                          T_BD_CUSTOMER ct
                                          INNER JOIN LatestFlow lf ON ct.FID = lf.FCUSTOMERID
                                          LEFT JOIN T_BD_STAFF t6 ON ct.FSALEERID= t6.FID
                                          LEFT JOIN T_BD_CURRENCY cur ON cur.FID = lf.FCURRENCYID 
                                        WHERE
                                          lf.RowNum = 1 {1} ";
                    // The same template with count(1) as the select list gives the total under
                    // identical filters. QueryFirstOrDefault reads it into iCount.
                    iCount=cnn.QueryFirstOrDefault<int>(string.Format(query5, "count(1) as Id", query), receiptModel);


                    // The rows are returned untyped, with no paging, ordered by customer Id
                    // descending.
                    result = cnn.Query<object>(string.Format(query5, query0, query) + " order by ct.FID desc;", receiptModel).ToList();

                  

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// 查询收款记录水单关联关系
        /// </summary>
        /// <param name="ReceiptId">收款记录Id</param>
        /// <returns></returns>
        public static List<WaterListModel> QueryWaterList(string ReceiptId, string FormNO)
        {

            var list = new List<WaterListModel>();

            try
            {
                // A blank Id raises an exception inside the try. It is caught and rethrown, so the
                // caller receives this message.
                if (string.IsNullOrWhiteSpace(ReceiptId))
                {
                    throw new Exception("查询收款记录水单信息必须传入收款记录Id");
                }

                using (SqlConnection cnn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // One row per waybill linked to the receipt. Fee coupon and points default to
                    // 0 when there is no fee row. InsideNO joins every container number of the
                    // bill's container entries, and InvoiceNo takes the largest invoice number
                    // among the waybill's container links.
                    string query = string.Format(@"select sw.FDeliveryDate as DeliveryDate,sw.fnumber as Number,a.FWAYBILLID as WayBillId,FRECEIPTID as ReceiptId,FAMOUNT as Amount,e.InsideNO,scw.InvoiceNo,isnull(b.FCOUPON,0) as Coupon,isnull(b.FPointsAmount,0) as PointsAmount from T_SAL_WAYBILL_R a 
                                                left join  T_SAL_WAYBILL_FEE b on b.FWAYBILLID= a.FWAYBILLID
                                                left join (select t3.BillId,max(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from V_SAL_ContrainerEntry t1 
                                                left join V_SAL_Container  t2 on t1.ContainerId=t2.Id where t1.BillId=t3.BillId for xml path('')),1,1,'') as InsideNO
												 from  V_SAL_ContrainerEntry t3 group by t3.BillId) e on a.FWAYBILLID=e.BillId 
                                                	left join T_SAL_WAYBILL sw on sw.fid=a.FWAYBILLID
                             left join (select FWAYBILLID,max( FINVOICENO) InvoiceNo from T_SAL_CONTAINER_W group by FWAYBILLID)as scw on scw.FWAYBILLID=a.FWAYBILLID
                                                where  a.FRECEIPTID=@Id;");

                    // A form number containing "DL_" in any letter case reads fees from
                    // T_SAL_WAYBILL_FEE_A instead. Replace swaps every occurrence of the table
                    // name in the text.
                    if (!string.IsNullOrWhiteSpace(FormNO) && FormNO.ToUpper().Contains("DL_"))
                    {
                        query = query.Replace("T_SAL_WAYBILL_FEE", "T_SAL_WAYBILL_FEE_A");
                    }

                    // ReceiptId is bound as the string parameter @Id and is not parsed first.
                    list = cnn.Query<WaterListModel>(query, new { Id = ReceiptId }).ToList();

                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

            return list;
        }


        public static List<object> QueryWriteOffWaterList(string ReceiptId, string FormNO)
        {

            var list = new List<object>();

            try
            {
                // Uses the same blank-Id check and message as QueryWaterList.
                if (string.IsNullOrWhiteSpace(ReceiptId))
                {
                    throw new Exception("查询收款记录水单信息必须传入收款记录Id");
                }

                using (SqlConnection cnn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Receivables are found through T_AR_RECEIVABLE_R. The WHERE on t11.FRECEIPTID
                    // drops receivables with no link to this receipt, so each row is one
                    // receivable link with its written-off amount. InsideNo and ExternalNO come
                    // from the receivable's own container. InsideNos and ExternalNos list every
                    // container of its waybill in sorted order, and STUFF(...,1,2,'') strips the
                    // leading ", ". Dates use style 23, giving the date part only.
                    string query = string.Format(@"SELECT
                                                        t8.FNUMBER AS WayBillNumber,
                                                        sczg.FInsideNO InsideNo,
                                                        sczg.FEXTERNALNO  ExternalNO,
                                                        STUFF((
                                                            SELECT ', ' + sc2.FInsideNO
                                                            FROM T_SAL_CONTAINER sc2
                                                            INNER JOIN T_SAL_CONTAINER_W scw2 ON scw2.FCONTAINERID = sc2.FID
                                                            WHERE scw2.FWAYBILLID = t8.FID
                                                            ORDER BY sc2.FInsideNO
                                                            FOR XML PATH(''), TYPE
                                                        ).value('.', 'NVARCHAR(MAX)'), 1, 2, '') AS InsideNos,
                                                        STUFF((
                                                            SELECT ', ' + sc2.FEXTERNALNO
                                                            FROM T_SAL_CONTAINER sc2
                                                            INNER JOIN T_SAL_CONTAINER_W scw2 ON scw2.FCONTAINERID = sc2.FID
                                                            WHERE scw2.FWAYBILLID = t8.FID
                                                            ORDER BY sc2.FEXTERNALNO
                                                            FOR XML PATH(''), TYPE
                                                        ).value('.', 'NVARCHAR(MAX)'), 1, 2, '') AS ExternalNos,
                                                        t1.FAMOUNT Amount,
                                                        t1.FNUMBER Number,
                                                        t11.FWriteoffAmount WriteoffAmount,
                                                        t1.FWriteoffStatus WriteoffStatus,
                                                        t2.FNAME CurrencyName,
                                                        t2.FNUMBER CurrencyNumber,
                                                        t2.FSysmBOL SysmBOL,
                                                        t1.FCHARGEQUANTITY ChargeQuantity,
                                                        t1.FEXCHANGERATE ExchangeRage,
                                                        t1.FCalculateType CalculateType,
                                                        t10.FNUMBER StatementNumber,
                                                        t1.FID Id,
                                                        t1.FWAYBILLID WayBillId,
                                                        t1.FUnitPrice UnitPrice,
                                                        t1.FAUDITSTATUS AuditStatus,
                                                        t1.FREMARKS Remarks,
                                                        t1.FCURRENCYID CurrencyId,
                                                        t1.FExpenseTypeId ExpenseTypeId,
                                                        t3.FNAME ExpenseTypeName,
                                                        t4.FCURRENCYID CustomerCurrencyId,
                                                        t1.FCHARGEUNIT ChargeUnit,
                                                        CONVERT ( nvarchar, t8.FStorageDate, 23 ) StorageDate,
                                                        CONVERT ( nvarchar, t1.FCreateDate, 23 ) AS CreateDate,
                                                        t8.FSTATUS WayBillStatus,
                                                        t8.FTel AS Tel
                                                    FROM
                                                      T_AR_RECEIVABLE t1
                                                      LEFT JOIN T_BD_CURRENCY t2 ON t1.FCURRENCYID = t2.FID
                                                      LEFT JOIN T_BD_SUPPORTINFO t3 ON t1.FExpenseTypeId= t3.FID
                                                      LEFT JOIN T_BD_CUSTOMER t4 ON t1.FCUSTOMERID= t4.FID
                                                      LEFT JOIN T_AR_STATEMENTRECEIVABLE t7 ON t7.FRECEIVABLEID= t1.FId
                                                      LEFT JOIN T_AR_STATEMENT t10 ON t10.FId= t7.FSTATEMENTID
                                                      LEFT JOIN T_SAL_WAYBILL t8 ON t8.FId= t1.FWAYBILLID 
                                                      left join T_AR_RECEIVABLE_R t11 on t11.FRECEIVABLEID = t1.FID
                                                        LEFT JOIN T_SAL_CONTAINER sczg ON sczg.FID= t1.FCONTAINERID
                                                        --LEFT JOIN T_SAL_CONTAINER_W scw ON scw.FWAYBILLID=t8.FID
                                                        --LEFT JOIN T_SAL_CONTAINER sc ON sc.FID= scw.FCONTAINERID 
                                                    WHERE
                                                      t11.FRECEIPTID=@Id;");


                    // Rows are returned as untyped objects whose column aliases become the
                    // property names.
                    list = cnn.Query<object>(query, new { Id = ReceiptId }).ToList();


                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

            return list;
        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        private static string SqlText(string value)
        {
            // Doubles every single quote so the value stays inside a '...' literal, turning O'Neil
            // into O''Neil. Null is returned unchanged.
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// 转换为SQL字符串常量
        /// </summary>
        private static string SqlLiteral(string value)
        {
            // Quotes an escaped value, so it's becomes 'it''s'. Null stays null, which lets the
            // Replace calls in count mode remove the placeholder.
            return value == null ? value : "'" + SqlText(value) + "'";
        }

        /// <summary>
        /// 只保留逗号分隔的整数Id
        /// </summary>
        private static string SqlIdList(string value)
        {
            // Null passes through. Otherwise the value is split on commas, empty entries are
            // dropped and the rest trimmed.
            if (value == null)
            {
                return value;
            }
            // Only entries that parse as long survive, so " 5, ,x,12" gives "5,12". When none
            // survive, the result is an empty string.
            return string.Join(",", value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim())
                .Where(x => long.TryParse(x, out _)));
        }

        /// <summary>
        /// 转换为SQL数值常量
        /// </summary>
        private static string SqlNumber(string value)
        {
            // NumberStyles.Number with the invariant culture accepts a sign, a decimal point and
            // thousands separators, so "1,200.50" becomes "1200.50" with its scale kept. Text that
            // is not a number throws FormatException, which the calling method catches and
            // rethrows.
            return decimal.Parse(value.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }
    }
}
