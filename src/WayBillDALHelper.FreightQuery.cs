/*
 * Builds and runs a paged SQL Server query that lists waybills with their receivable, statement,
 * container and receipt details. QueryWayBillFreight first turns the filter model into a WHERE
 * string, changing some of the model's own properties as it goes. It then binds that model as
 * Dapper parameters. On one connection it runs three statements: a row count, a page of ids in the
 * final sort order, and a detail select limited to those ids. The session's login company chooses
 * among alternate date filters, source joins, extra columns and sort orders, so the column list
 * and the two source texts must stay in step.
 */
using System;
using System.Collections.Generic;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System.Data.SqlClient;
using Dapper;
using System.Data;
using System.Linq;

/// <summary>
/// 应收账款DAL
/// </summary>
namespace MIROVIA.Services.LY.DAL
{

    public partial class WayBillDALHelper
    {

        #region 用运费单后查询应收账款


        /// <summary>
        /// Returns one page of rows and writes the total number of matching joined rows into count.
        /// The waybillReceivable model is both the filter and the parameter source, and it is
        /// changed in place: SearchType is cleared, ListKeywords and Keywords may be rewritten, and
        /// page and limit are filled in when either is zero. userSession supplies the company,
        /// country and login-company rules, and LoginCompany is read from it unconditionally
        /// further down, so a session is required. Each join row is a result row, so one waybill
        /// with two receivables can appear twice.
        /// </summary>
        public static List<MIROVIA.Services.LY.Model.WaybillReceivableModel> QueryWayBillFreight(UserSession userSession, WaybillReceivableModel waybillReceivable, ref int count)
        {
            // Left empty and returned as it is when nothing matches or no ids come back, so
            // callers get an empty list rather than null.
            List<MIROVIA.Services.LY.Model.WaybillReceivableModel> listModel = new List<MIROVIA.Services.LY.Model.WaybillReceivableModel>();
            try
            {
                // Picks the column the keywords are matched against: 0 for the waybill number
                // (FNUMBER), 1 for FMARKS, 2 for FTrackNo. Any other value adds no keyword
                // condition at all. It stays 0 when the model leaves SearchType null.
                int keySearch = 0;
                //关键词类型
                if (waybillReceivable.SearchType != null)
                {
                    // Read once into the local and then cleared on the model, so the object later
                    // handed to DynamicParameters carries null for it and the caller's object
                    // comes back with it cleared.
                    keySearch = waybillReceivable.SearchType.ToInt();
                    waybillReceivable.SearchType = null;
                }

                // Starts with an always-true condition so every later fragment can be appended
                // beginning with "and" without checking whether it is the first one.
                string where = " 1=1 ";
                //关键词搜索单号

                if (!string.IsNullOrWhiteSpace(waybillReceivable.Keywords))
                {
                    // Keywords holds one value per line, as pasted from a list. Blank lines are
                    // dropped and each value is trimmed, which also removes the carriage return
                    // left by Windows line endings. For example "A001\r\n\r\n A002 " becomes
                    // ["A001","A002"]. The result replaces any ListKeywords the caller supplied.
                    string[] keywordsArr = waybillReceivable.Keywords.Split('\n');
                    List<string> listKeywords = new List<string>();
                    foreach (string keyword in keywordsArr)
                    {
                        if (!string.IsNullOrWhiteSpace(keyword))
                        {
                            listKeywords.Add(keyword.Trim());
                        }
                    }
                    waybillReceivable.ListKeywords = listKeywords;
                }

                // ListKeywords can also come straight from the caller when Keywords is blank. One
                // value gives a contains match with LIKE, and two or more give exact matches
                // through IN, which Dapper expands into one parameter per list item. So "A001"
                // alone also matches "XA0012", while "A001" and "A002" together match only those
                // two numbers.
                if (waybillReceivable.ListKeywords != null && waybillReceivable.ListKeywords.Count > 0)
                {
                    if (keySearch == 0)
                    {
                        if (waybillReceivable.ListKeywords.Count == 1)
                        {
                            // Keywords is overwritten with the wildcard pattern so that the
                            // @Keywords parameter, bound from the model, carries it: "A001"
                            // becomes "%A001%".
                            waybillReceivable.Keywords = "%" + waybillReceivable.ListKeywords[0] + "%";
                            where += $"and (t1.FNUMBER like @Keywords)";
                        }
                        else
                        {
                            where += $"and (t1.FNUMBER in @ListKeywords)";
                        }
                    }
                    else if (keySearch == 1)
                    {
                        // Same single-versus-multiple split as the number search, applied to the
                        // FMARKS column.
                        if (waybillReceivable.ListKeywords.Count == 1)
                        {
                            waybillReceivable.Keywords = "%" + waybillReceivable.ListKeywords[0] + "%";
                            where += $"and (t1.FMARKS like @Keywords)";
                        }
                        else
                        {
                            where += $"and (t1.FMARKS in @ListKeywords)";
                        }
                    }
                    else if (keySearch == 2)
                    {
                        // Same split again, applied to the FTrackNo column.
                        if (waybillReceivable.ListKeywords.Count == 1)
                        {
                            waybillReceivable.Keywords = "%" + waybillReceivable.ListKeywords[0] + "%";
                            where += $"and (t1.FTrackNo like @Keywords)";
                        }
                        else
                        {
                            where += $"and (t1.FTrackNo in @ListKeywords)";
                        }
                    }
                }


                //账单状态
                string searchField = "t1.FID";
                // Status picks a stage of the receivable flow. It tests whether the waybill has a
                // receivable row (t14, T_AR_RECEIVABLE) and whether that receivable sits on a
                // statement (t17, T_AR_STATEMENT, reached through T_AR_STATEMENTRECEIVABLE). It
                // also sets searchField, the column whose values are paged: waybill ids by
                // default.
                if (!string.IsNullOrWhiteSpace(waybillReceivable.Status))
                {
                    // Pending freight generation: neither a receivable nor a statement is joined,
                    // so only waybills without receivables remain, and paging stays on waybill
                    // ids.
                    if (waybillReceivable.Status == "待生成运费")
                    {
                        where += $" and isnull(t14.FId,0)=0 and isnull(t17.FId,0)=0";
                    }
                    else
                    {
                        // Every status other than pending freight pages on receivable ids. That
                        // includes a status text not listed below, which then adds no condition of
                        // its own.
                        searchField = "t14.FID";
                        string filter = "";
                        if (waybillReceivable.Status == "待审核")
                        {
                            // Pending review: a receivable exists, no statement yet, and the audit
                            // status is null, '0' or empty.
                            filter = $"and (isnull(t14.FAUDITSTATUS,'0')='0' or t14.FAUDITSTATUS='') ";
                            where += $" and isnull(t14.FId,0)>0 and isnull(t17.FId,0)=0 {filter}";
                        }
                        else if (waybillReceivable.Status == "待生成账单")
                        {
                            // Pending bill generation: a receivable exists, no statement yet, and
                            // the audit status is '1'.
                            filter = $"and isnull(t14.FAUDITSTATUS,'0')='1'";
                            where += $" and isnull(t14.FId,0)>0 and isnull(t17.FId,0)=0 {filter}";
                        }
                        else if (waybillReceivable.Status == "所有应收")
                        {
                            // All receivables requires only that a receivable exists.
                            // ReceivableStatus then narrows it with the same rules the
                            // ReceivableStatus CASE column computes, so a filtered row shows the
                            // label it was filtered by. Any other ReceivableStatus text leaves
                            // filter empty.
                            if (!string.IsNullOrWhiteSpace(waybillReceivable.ReceivableStatus))
                            {
                                switch (waybillReceivable.ReceivableStatus)
                                {
                                    // Paid: on a statement, and the write-off status is set to
                                    // something other than empty or the not-written-off text. A
                                    // null status fails both comparisons and so is not counted as
                                    // paid.
                                    case "已付款":
                                        filter = $"and isnull( t17.FId, 0 ) > 0 and t14.FWriteoffStatus<> '' and t14.FWriteoffStatus<>'未核销'";
                                        break;
                                    // Unpaid: on a statement, and the write-off status is null,
                                    // empty or the not-written-off text. Together with the paid
                                    // case this splits statement rows with no overlap.
                                    case "未付款":
                                        filter = $"and isnull( t17.FId, 0 ) > 0 and (isnull(t14.FWriteoffStatus,'')= '' or t14.FWriteoffStatus='未核销')";
                                        break;
                                    // Audited: not on any statement, and the audit status is '1'.
                                    case "已审核":
                                        filter = $"and isnull( t17.FId, 0 ) = 0 and t14.FAUDITSTATUS= '1'";
                                        break;
                                    // Not audited: not on any statement, and the audit status is
                                    // anything but '1'. isnull brings null statuses into this
                                    // group.
                                    case "未审核":
                                        filter = $"and isnull( t17.FId, 0 ) = 0 and isnull(t14.FAUDITSTATUS,'')<> '1'";
                                        break;
                                }
                            }
                            where += $" and isnull(t14.FId,0)>0 {filter}";
                        }
                    }
                }

    

                // WaybillIds is a comma-separated id list. Each piece is trimmed and passed
                // through ToLong before being written into the IN list as text, so " 12, 7"
                // becomes "t1.FID in (12,7)".
                if (!string.IsNullOrWhiteSpace(waybillReceivable.WaybillIds))
                {
                    where += $"  and t1.FID in ({string.Join(",", waybillReceivable.WaybillIds.Split(',').Select(id => id.Trim().ToLong()))})";
                }
                // Each of these id filters applies only when the value converts to a number above
                // zero, so 0 or an unset value means no filter. The ids are written into the SQL
                // as numbers rather than bound as parameters.
                if (waybillReceivable.CustServiceId.ToLong() > 0)
                {
                    where += $"  and t1.FCustServiceId = {waybillReceivable.CustServiceId.ToLong()}";
                }
                if (waybillReceivable.CustomerId.ToLong() > 0)
                {
                    where += $"  and t1.FCustomerId = {waybillReceivable.CustomerId.ToLong()}";
                }
                // SalerId is compared with the saler column of the customer (t4, T_BD_CUSTOMER),
                // not with the waybill's own FSALERID.
                if (waybillReceivable.SalerId.ToLong() > 0)
                {
                    where += $"  and t4.FSALEERID = {waybillReceivable.SalerId.ToLong()}";
                }
                if (waybillReceivable.PortId.ToLong() > 0)
                {
                    where += $"  and t1.FPortId = {waybillReceivable.PortId.ToLong()}";
                }
                if (waybillReceivable.STOCKID.ToLong() > 0)
                {
                    where += $"  and t1.FSTOCKID = {waybillReceivable.STOCKID.ToLong()}";
                }
                if (waybillReceivable.ShippingChannelId.ToLong() > 0)
                {
                    where += $"  and t1.FShippingChannelId = {waybillReceivable.ShippingChannelId.ToLong()}";
                }
                if (waybillReceivable.ShippingMethodId.ToLong() > 0)
                {
                    where += $"  and t1.FShippingMethodId = {waybillReceivable.ShippingMethodId.ToLong()}";
                }
                // Prefix match through the bound @Quality parameter; "A" matches "A1" and "AB".
                if (!string.IsNullOrWhiteSpace(waybillReceivable.Quality))
                {
                    where += $"  and t1.FQuality like @Quality + '%'";
                }

                // AllCompany from the session is inserted verbatim as an IN list, so it must
                // already be a comma-separated list of ids. It is ANDed with the Company and
                // CompanyId filters below, so a row must pass every one that is given.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    where += $" and t1.FCompanyId in ({userSession.AllCompany}) ";
                }

                // Company from the model is a comma-separated id list, converted piece by piece
                // with ToLong like WaybillIds. It is applied only when a session is present.
                if (userSession != null && !string.IsNullOrWhiteSpace(waybillReceivable.Company))
                {
                    where += $" and t1.FCompanyId in ({string.Join(",", waybillReceivable.Company.Split(',').Select(id => id.Trim().ToLong()))}) ";
                }

                // AllCountry limits the port column to the session's list and is written in
                // verbatim, the same way as AllCompany.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry))
                {
                    where += $" and t1.FPortId in ({userSession.AllCountry}) ";
                }

                if (waybillReceivable != null && waybillReceivable.CompanyId > 0)
                {
                    where += $" and t1.FCompanyId in ({waybillReceivable.CompanyId}) ";
                }

                // Bound as a parameter and compared with the receivable's expense type id column,
                // so it must hold that id. Like every filter on t14 columns, it also drops
                // waybills with no receivable, because the left join leaves those columns null and
                // the comparison is then never true.
                if (waybillReceivable != null && !string.IsNullOrWhiteSpace(waybillReceivable.ExpenseTypeNumber))
                {
                    where += $" and t14.FExpenseTypeId = @ExpenseTypeNumber ";
                }

                // PayType and GoodsNatureId filter only when above zero, and their values are
                // written into the SQL text.
                if (waybillReceivable != null && waybillReceivable.PayType > 0)
                {
                    where += $" and t14.FPayType = {waybillReceivable.PayType} ";
                }

                if (waybillReceivable != null && waybillReceivable.GoodsNatureId > 0)
                {
                    where += $" and t1.FGOODSNATUREID = {waybillReceivable.GoodsNatureId} ";
                }

                // Contains match through the bound @GoodsName parameter.
                if (waybillReceivable != null && !string.IsNullOrWhiteSpace(waybillReceivable.GoodsName))
                {
                    where += $" and t1.FGoodsName like '%' + @GoodsName + '%' ";
                }
                where += $@"AND NOT EXISTS (
                                            SELECT scw.FWAYBILLID
                                            FROM T_SAL_CONTAINER_W scw
                                            JOIN T_SAL_CONTAINER sc ON sc.FID = scw.FCONTAINERID
                                            JOIN T_BD_SUPPORTINFO t8 ON sc.FCABINETTYPE = t8.FID
                                            WHERE scw.FWAYBILLID = t1.Fid
                                            AND t8.FISDEFAULT = '1'
                                            GROUP BY scw.FWAYBILLID
                                            HAVING COUNT(DISTINCT sc.FINSIDENO) > 0
                                        )";
                // Dapper opens a closed connection for each call and closes it afterwards, and the
                // using block disposes it once all three statements have run.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The model's properties become named parameters, which is how @Keywords,
                    // @ListKeywords, @Quality, @GoodsName, @InsideNO and @ExpenseTypeNumber get
                    // their values. It is built after the keyword rewrite above, and the date
                    // values are added to it separately below.
                    DynamicParameters queryParams = new DynamicParameters(waybillReceivable);
                    // Matches a linked container's inside number or external number exactly. The
                    // condition is still appended before any SQL is built from where.
                    if (!string.IsNullOrWhiteSpace(waybillReceivable.InsideNO))
                    {
                        where += $"and t1.FID in (select FWAYBILLID from T_SAL_CONTAINER_W a left join  T_SAL_CONTAINER b on a.FCONTAINERID=b.FID  where (b.FINSIDENO=@InsideNO or b.FEXTERNALNO=@InsideNO))";
                    }

                    if (!string.IsNullOrWhiteSpace(waybillReceivable.BegEndDate))
                    {
                        // BegEndDate holds "begin - end" and is split on the separator with its
                        // spaces. It must contain that separator, or reading the second element
                        // throws.
                        string[] dateSplit = waybillReceivable.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                        // After any keyword search Keywords is still non-blank, holding either the
                        // raw text or the wildcard pattern, so the date range applies only when no
                        // keywords were typed. A caller-supplied ListKeywords with a blank
                        // Keywords gets both filters.
                        if (string.IsNullOrWhiteSpace(waybillReceivable.Keywords))
                        {
                            queryParams.Add("DateRangeBegin", dateSplit[0]);
                            queryParams.Add("DateRangeEnd", dateSplit[1]);
                            // DATEDIFF by day makes both ends inclusive whatever the time of day:
                            // created on or after the begin day and on or before the end day. For
                            // one login company only the creation date counts. For any other, a
                            // waybill also qualifies when any linked container's loading date
                            // falls in the range, and the parentheses keep that OR from escaping
                            // the surrounding ANDs.
                            if (userSession.LoginCompany == "泛亚")
                            {
                                where += " and ";
                                where += $" DATEDIFF(dd,t1.FCreateDate,@DateRangeBegin)<=0 and DATEDIFF(dd,t1.FCreateDate,@DateRangeEnd)>=0 ";
                            }
                            else
                            {
                                where += " and (";
                                where += $" DATEDIFF(dd,t1.FCreateDate,@DateRangeBegin)<=0 and DATEDIFF(dd,t1.FCreateDate,@DateRangeEnd)>=0";
                                where += " or ";
                                where += $"t1.FID in (select FWAYBILLID from T_SAL_CONTAINER_W a left join  T_SAL_CONTAINER b on a.FCONTAINERID=b.FID  where DATEDIFF(dd,b.FLoadingDate,@DateRangeBegin)<=0 and DATEDIFF(dd,b.FLoadingDate,@DateRangeEnd)>=0) ";
                                where += ") ";
                            }
                        }
                    }

                    // Used only by the detail query; the count and id queries put count(1) or
                    // searchField into the same {0} slot. Dapper maps each alias onto the model
                    // property of that name. PayTypeName: empty or '0' gives '', '1' gives the
                    // pay-on-arrival label, anything else the prepaid label. IsGroup is the yes
                    // label when FGROUPID is non-zero. CONVERT styles 23 and 20 give yyyy-mm-dd
                    // and yyyy-mm-dd hh:mi:ss, and StorageDate falls back to the creation date.
                    string queryFields = $@"t1.FId AS Id,  t1.FNUMBER AS Number, t4.FNUMBER AS CustomerNumber,
                                                  t4.FNAME AS CustomerName,
                                                -- 查ReceivableStatus字段
                                                        (
                                                              CASE
      
                                                                  WHEN isnull( t17.FId, 0 ) > 0 THEN
                                                                CASE
        
                                                                    WHEN isnull( t14.FWriteoffStatus, '' ) = '' 
                                                                    OR t14.FWriteoffStatus= '未核销' THEN
                                                                      '未付款' ELSE '已付款' 
                                                                    END ELSE
                                                                  CASE
          
                                                                      WHEN t14.FAUDITSTATUS= '1' THEN
                                                                      '已审核' ELSE '未审核' 
                                                                    END 
                                                                    END 
                                                        ) AS ReceivableStatus,
                                                        t1.fActualDeclaredValue ActualDeclaredValue,
                                                        t1.FPORTID PortId,
                                                        t1.FShippingChannelId ShippingChannelId,
                                                        t1.FShippingMethodId ShippingMethodId,
                                                        t1.FQTY AS QTY,
                                                        t1.FWEIGHT AS Weight,
                                                        t1.FCustomerId AS CustomerId,
                                                        ROUND( t1.FVolume, {CommonDALHelper.DecimalDigitLength} ) AS Volume,
                                                        t1.FGoodsName AS GoodsName,
                                                        t3.FNAME AS ShippingMethodName,
                                                        CONVERT(nvarchar, ISNULL(t1.FSTORAGEDATE, t1.FCreateDate), 23) AS StorageDate,
                                                        vbs.NUMBER AS CustomerAccountPeriodValue,
                                                        vbs.Name AS CustomerAccountPeriodName,
                                                        t1.FRemarks AS Remarks,
                                                        t6.FNUMBER AS ShippingChannelNumber,
                                                        t6.FNAME AS ShippingChannelName,
                                                        t1.FTRACKNO AS TrackNo,
                                                        CONVERT ( nvarchar, t1.FDELIVERYDATE, 23 ) AS DeliveryDate,
                                                        t1.FCOMPANYID AS CompanyId,
                                                        t7.FCOMPANYNAME AS CompanyName,
                                                        t1.FMARKS AS Marks,
                                                        t1.FCreateDate AS CreateDate,
                                                        t1.FStatus AS Status,
                                                        t1.FSALERID AS SalerId,
                                                        t8.FName AS SalerName,
                                                        t1.FORDERTYPE AS OrderType,
                                                        t12.FName PortName,
                                                        t1.FSTOCKID STOCKID,
                                                        t9.FNAME STOCKNAME,
                                                        tg1.InsideNO,--tg1.PSZDate,tg1.YCGDate,
                                                        tg1.LoadingDate,
                                                        tg1.StartDate,
                                                        tg1.EstimatedArrivalDate,
                            (case when (isnull(t14.FPAYTYPE,'') = ''or isnull(t14.FPAYTYPE,'')='0') then '' else case when isnull(t14.FPAYTYPE,'') = '1' then '到付' else '预付' end end) AS PayTypeName,
                                                        t14.FNUMBER ReceivableNo,
                                                        t14.FID ReceivableId,
                                                        t14.FWriteoffStatus WriteoffStatus,
                                                        t14.FAMOUNT Amount,
                                                        t14.FCHARGEUNIT ChargeUnit,
                                                        t14.FEXCHANGERATE AS ExchangeRate,
                                                        t14.FAUDITSTATUS AuditStatus,
                                                        t14.FREMARKS ReceivableRemarks,
                                                        t14.FCHARGEQUANTITY ChargeQuantity,
                                                        t14.FUNITPRICE UnitPrice,
                                                        t14.FCURRENCYID CurrencyId,
                                                        t14.FCalculateType AS CalculateType,
                                                        receCustomer.FID as ReceCustomerId,
                                                        receCustomer.FNAME as ReceCustomerName,
                                                        receCustomer.FNUMBER as ReceCustomerNumber,
                                                        t5.FNAME CurrencyName,
                                                        t5.FNUMBER CurrencyNumber,
                                                        t5.FSysmBOL SysmBOL,
                                                        t4.FCURRENCYID CustomerCurrencyId,
                                                        t2.FNAME CustomerCurrencyName,
                                                        t2.FNUMBER CustomerCurrencyNumber,
                                                        t2.FSysmBOL CustomerSysmBOL,
                                                        t15.FNAME ExpenseTypeName,
                                                        t17.FNUMBER StatementNumber,
                                                        t17.FAccountPeriod AccountPeriod,
                                                        t1.FCOMBINENO AS CombineNO,
                                                        staff.FNAME CustServiceName,
                                                        tg2.FileName,
                                                        tg2.PaidDate,
                                                        t1.FPostcode as Postcode,
                                                        tg2.AccountName,
                                                        tgn.FNAME AS GoodsNatureName,
                                                        t1.FQUALITY AS Quality,
                                                        isnull( CONVERT ( nvarchar, t1.fArrivalTime, 20 ), '' ) ArrivalTime,
                                                        CONVERT ( nvarchar, t1.FPACKEDDATE, 20 ) AS PackedDate,
                                                                                  
                                                      CASE
          
                                                          WHEN isnull( t1.FGROUPID, 0 ) = 0 THEN
                                                          '否' ELSE '是' 
                                                        END AS IsGroup";
                    // ExpressStorageDate reads the sde join, which only the alternate source below
                    // defines. This test and the one choosing that source must name the same login
                    // companies, or the detail query fails on an unknown alias.
                    if(userSession.LoginCompany == "松树" || userSession.LoginCompany == "志通")
                    {
                        queryFields +=  ",CONVERT ( nvarchar,sde.FSTORAGEDATE,20) as ExpressStorageDate ";
                    }
                    // Default source. {{0}} in this interpolated string yields a literal {0},
                    // which string.Format fills later. The left joins keep every waybill, but the
                    // fee, receivable and statement-link joins add one row per match, which is why
                    // counts and pages run over join rows. tg1 and tg2 are per-waybill aggregates:
                    // each FOR XML PATH('') builds ",A,B" from the grouped distinct values, and
                    // STUFF removes the first character to give "A,B". tg1 covers container
                    // numbers and dates; tg2 covers receipt file names, bank names and paid dates
                    // reached through T_AR_RECEIVABLE_R.
                    string sourceTable = $@"SELECT {{0}} FROM
                                                        T_SAL_WAYBILL t1
                                                    left join t_sal_waybill_fee fee on fee.FwaybillId = t1.fid
                                                        LEFT JOIN T_BD_SUPPORTINFO t3 ON t1.FShippingMethodId= t3.FID
                                                        LEFT JOIN T_BD_CUSTOMER t4 ON t1.FCUSTOMERID= t4.FID
                                                        LEFT JOIN T_BD_STAFF staff on staff.FID=t1.FCUSTSERVICEID
                                                        LEFT JOIN V_BD_SupportInfo vbs ON vbs.Id = t4.F账期
                                                        LEFT JOIN T_BD_CURRENCY t2 ON t4.FCURRENCYID = t2.FID
                                                        LEFT JOIN T_BD_SHIPPINGCHANNELENTRY t6 ON t1.FShippingChannelId= t6.FID
                                                        LEFT JOIN T_BD_COMPANY t7 ON t1.FCOMPANYID= t7.FID
                                                        LEFT JOIN T_BD_STAFF t8 ON t1.FSALERID= t8.FID
                                                        LEFT JOIN T_BD_WAREHOUSE t9 ON t1.FSTOCKID= t9.FID
                                                        LEFT JOIN T_BD_SUPPORTINFO t12 ON t1.FPortId= t12.FID
                                                        LEFT JOIN T_AR_RECEIVABLE t14 ON t1.FID= t14.FWAYBILLID
                                                        LEFT JOIN T_BD_CUSTOMER receCustomer on receCustomer.FID = t14.FCUSTOMERID
                                                        LEFT JOIN T_BD_CURRENCY t5 ON t14.FCURRENCYID = t5.FID
                                                        LEFT JOIN T_BD_SUPPORTINFO t15 ON t14.FExpenseTypeId= t15.FID
                                                        LEFT JOIN T_AR_STATEMENTRECEIVABLE t16 ON t16.FRECEIVABLEID= t14.FId
                                                        LEFT JOIN T_AR_STATEMENT t17 ON t17.FID= t16.FSTATEMENTID
                                                        LEFT JOIN T_BD_SUPPORTINFO tgn ON t1.FGOODSNATUREID= tgn.FID
                                                       
                                                        LEFT JOIN (
                                                                SELECT
                                                                  FWAYBILLID,
                                                                  STUFF(
                                                                    (
                                                                    SELECT
                                                                      ',' + CONVERT ( VARCHAR, sc.FINSIDENO ) 
                                                                    FROM
                                                                      T_SAL_CONTAINER_W scw
                                                                      LEFT JOIN T_SAL_CONTAINER sc ON sc.FID= scw.FCONTAINERID 
                                                                    WHERE
                                                                      a.FWAYBILLID = scw.FWAYBILLID 
                                                                    GROUP BY
                                                                      sc.FINSIDENO FOR xml path ( '' ) 
                                                                    ),
                                                                    1,
                                                                    1,
                                                                    '' 
                                                                  ) AS InsideNO,
                                                                STUFF(
                                                                    (
                                                                    SELECT
                                                                    ',' + CONVERT ( VARCHAR, sc.FINSIDENO ) 
                                                                    FROM
                                                                    T_SAL_CONTAINER_W scw
                                                                    LEFT JOIN T_SAL_CONTAINER sc ON sc.FID= scw.FCONTAINERID 
                                                            left join T_BD_SUPPORTINFO t8 on sc.FCABINETTYPE=t8.FID
                                                                    WHERE
                                                                    a.FWAYBILLID = scw.FWAYBILLID and t8.FISDEFAULT='1'
                                                                    GROUP BY
                                                                    sc.FINSIDENO FOR xml path ( '' ) 
                                                                    ),
                                                                    1,
                                                                    1,
                                                                    '' 
                                                                ) AS InsideNO_ZG,
                                                                  STUFF(
                                                                    (
                                                                    SELECT
                                                                      ',' + CONVERT ( VARCHAR ( 100 ), sc.FLoadingDate, 23 ) 
                                                                    FROM
                                                                      T_SAL_CONTAINER_W scw
                                                                      LEFT JOIN T_SAL_CONTAINER sc ON sc.FID= scw.FCONTAINERID 
                                                                    WHERE
                                                                      a.FWAYBILLID = scw.FWAYBILLID 
                                                                    GROUP BY
                                                                      sc.FLoadingDate FOR xml path ( '' ) 
                                                                    ),
                                                                    1,
                                                                    1,
                                                                    '' 
                                                                  ) AS LoadingDate,
                                                                  STUFF(
                                                                    (
                                                                    SELECT
                                                                      ',' + CONVERT ( VARCHAR ( 100 ), sc.FSTARTDATE, 23 ) 
                                                                    FROM
                                                                      T_SAL_CONTAINER_W scw
                                                                      LEFT JOIN T_SAL_CONTAINER sc ON sc.FID= scw.FCONTAINERID 
                                                                    WHERE
                                                                      a.FWAYBILLID = scw.FWAYBILLID 
                                                                    GROUP BY
                                                                      sc.FSTARTDATE FOR xml path ( '' ) 
                                                                    ),
                                                                    1,
                                                                    1,
                                                                    '' 
                                                                  ) AS StartDate,
                                                                  STUFF(
                                                                    (
                                                                    SELECT
                                                                      ',' + CONVERT ( VARCHAR ( 100 ), sc.FEstimatedArrivalDate, 23 ) 
                                                                    FROM
                                                                      T_SAL_CONTAINER_W scw
                                                                      LEFT JOIN T_SAL_CONTAINER sc ON sc.FID= scw.FCONTAINERID 
                                                                    WHERE
                                                                      a.FWAYBILLID = scw.FWAYBILLID 
                                                                    GROUP BY
                                                                      sc.FEstimatedArrivalDate FOR xml path ( '' ) 
                                                                    ),
                                                                    1,
                                                                    1,
                                                                    '' 
                                                                  ) AS EstimatedArrivalDate 
                                                                FROM
                                                                  T_SAL_CONTAINER_W a 
                                                                GROUP BY
                                                                  a.FWAYBILLID 
                                                                ) tg1 ON t1.Fid= tg1.FWAYBILLID
                                                                LEFT JOIN (
                                                                SELECT
                                                                    FWAYBILLID,
                                                                    STUFF(
                                                                    (
                                                                    SELECT
                                                                        ',' + CONVERT ( VARCHAR(250), ar.FFILENAME ) 
                                                                    FROM
                                                                        T_AR_RECEIPT ar
                                                                        inner join T_AR_RECEIVABLE_R ar_r on ar_r.FRECEIPTID = ar.FID
                                                                        inner join T_AR_RECEIVABLE ar_t on ar_t.fid = ar_r.FRECEIVABLEID
                                                                    WHERE
                                                                        a.FWAYBILLID = ar_t.FWAYBILLID 
                                                                    GROUP BY
                                                                        ar.FFILENAME FOR xml path ( '' ) 
                                                                    ),
                                                                    1,
                                                                    1,
                                                                    '' 
                                                                    ) AS FileName,
                                                                    STUFF(
                                                                    (
                                                                    SELECT
                                                                        ',' + CONVERT ( VARCHAR, ar1.FBANKNAME ) 
                                                                    FROM
                                                                        T_AR_RECEIPT ar
                                                                        LEFT JOIN T_BD_BANKACCOUNT ar1 ON ar.FACCOUNTID= ar1.FID
                                                                        inner join T_AR_RECEIVABLE_R ar_r on ar_r.FRECEIPTID = ar.FID
                                                                        inner join T_AR_RECEIVABLE ar_t on ar_t.fid = ar_r.FRECEIVABLEID
                                                                    WHERE
                                                                        a.FWAYBILLID = ar_t.FWAYBILLID 
                                                                    GROUP BY
                                                                        ar1.FBANKNAME FOR xml path ( '' ) 
                                                                    ),
                                                                    1,
                                                                    1,
                                                                    '' 
                                                                    ) AS AccountName,
                                                                    STUFF(
                                                                    (
                                                                    SELECT
                                                                        ',' + CONVERT ( VARCHAR ( 100 ), ar.FPAIDDATE, 23 ) 
                                                                    FROM
                                                                        T_AR_RECEIPT ar
                                                                        inner join T_AR_RECEIVABLE_R ar_r on ar_r.FRECEIPTID = ar.FID
                                                                        inner join T_AR_RECEIVABLE ar_t on ar_t.fid = ar_r.FRECEIVABLEID
                                                                    WHERE
                                                                        a.FWAYBILLID = ar_t.FWAYBILLID 
                                                                    GROUP BY
                                                                        ar.FPAIDDATE FOR xml path ( '' ) 
                                                                    ),
                                                                    1,
                                                                    1,
                                                                    '' 
                                                                    ) AS PaidDate 
                                                                FROM
                                                                    T_AR_RECEIVABLE a 
                                                                GROUP BY
                                                                    a.FWAYBILLID 
                                                                ) tg2 ON t1.Fid= tg2.FWAYBILLID  ";
                    // Alternate source for two login companies: the same joins, plus sde, which
                    // holds the latest express storage date per waybill from T_SAL_WAYBILL_E and
                    // T_SAL_DELIVERYEXPRESS. Its tg1 uses STRING_AGG, which skips nulls and,
                    // unlike the XML PATH form, keeps repeated values. It also builds PSZDate and
                    // YCGDate from two track records per container, which the column list does not
                    // select. This is a plain verbatim string, so {0} is written with single
                    // braces.
                    if (userSession.LoginCompany == "松树" || userSession.LoginCompany == "志通")
                    {
                        sourceTable = @"SELECT {0} 
                                                FROM T_SAL_WAYBILL t1
                                                LEFT JOIN t_sal_waybill_fee fee ON fee.FwaybillId = t1.fid
                                                LEFT JOIN T_BD_SUPPORTINFO t3 ON t1.FShippingMethodId = t3.FID
                                                LEFT JOIN T_BD_CUSTOMER t4 ON t1.FCUSTOMERID = t4.FID
                                                LEFT JOIN T_BD_STAFF staff ON staff.FID = t1.FCUSTSERVICEID
                                                LEFT JOIN V_BD_SupportInfo vbs ON vbs.Id = t4.F账期
                                                LEFT JOIN T_BD_CURRENCY t2 ON t4.FCURRENCYID = t2.FID
                                                LEFT JOIN T_BD_SHIPPINGCHANNELENTRY t6 ON t1.FShippingChannelId = t6.FID
                                                LEFT JOIN T_BD_COMPANY t7 ON t1.FCOMPANYID = t7.FID
                                                LEFT JOIN T_BD_STAFF t8 ON t1.FSALERID = t8.FID
                                                LEFT JOIN T_BD_WAREHOUSE t9 ON t1.FSTOCKID = t9.FID
                                                LEFT JOIN T_BD_SUPPORTINFO t12 ON t1.FPortId = t12.FID
                                                LEFT JOIN T_AR_RECEIVABLE t14 ON t1.FID = t14.FWAYBILLID
                                                LEFT JOIN T_BD_CUSTOMER receCustomer on receCustomer.FID = t14.FCUSTOMERID
                                                LEFT JOIN T_BD_CURRENCY t5 ON t14.FCURRENCYID = t5.FID
                                                LEFT JOIN T_BD_SUPPORTINFO t15 ON t14.FExpenseTypeId = t15.FID
                                                LEFT JOIN T_AR_STATEMENTRECEIVABLE t16 ON t16.FRECEIVABLEID = t14.FId
                                                LEFT JOIN T_AR_STATEMENT t17 ON t17.FID = t16.FSTATEMENTID
                                                LEFT JOIN T_BD_SUPPORTINFO tgn ON t1.FGOODSNATUREID = tgn.FID
                                                left join (select b.FWAYBILLID, max(c.FSTORAGEDATE) FSTORAGEDATE from  T_SAL_WAYBILL_E b 
                                                        left join T_SAL_DELIVERYEXPRESS c on c.FID=b.FEXPRESSID group by b.FWAYBILLID)
                                                        as sde on sde.FWAYBILLID=t1.FID
                                                LEFT JOIN (
                                                   SELECT 
                                                        a.FWAYBILLID,
                                                        STRING_AGG(CONVERT(VARCHAR, sc.FINSIDENO), ',') AS InsideNO,
                                                        STRING_AGG(CONVERT(VARCHAR, CASE WHEN t8.FISDEFAULT = '1' THEN sc.FINSIDENO END), ',') AS InsideNO_ZG,
                                                        STRING_AGG(CONVERT(VARCHAR(100), sc.FLoadingDate, 23), ',')   AS LoadingDate,
                                                        STRING_AGG(CONVERT(VARCHAR(100), sc.FSTARTDATE, 23), ',') AS StartDate,
                                                        STRING_AGG(CONVERT(VARCHAR(100), sc.FEstimatedArrivalDate, 23), ',') AS EstimatedArrivalDate,
                                                        STRING_AGG(CONVERT(VARCHAR(100), PSZ.FCREATEDATE, 23), ',') AS PSZDate,
                                                        STRING_AGG(CONVERT(VARCHAR(100), YCG.FCREATEDATE, 23), ',') AS YCGDate
                                                      
                                                    FROM 
                                                        T_SAL_CONTAINER_W a
                                                        LEFT JOIN T_SAL_CONTAINER sc ON sc.FID = a.FCONTAINERID
                                                        LEFT JOIN T_BD_SUPPORTINFO t8 ON sc.FCABINETTYPE = t8.FID
                                                        LEFT JOIN V_SAL_DeliveryTrack_GZ PSZ on sc.FID=PSZ.FID and PSZ.FNUMBER='PSZ'                                                  
                                                        LEFT JOIN V_SAL_DeliveryTrack_GZ YCG on sc.FID=YCG.FID and YCG.FNUMBER='YCG'
                                                    GROUP BY a.FWAYBILLID
                                                ) tg1 ON t1.Fid = tg1.FWAYBILLID

                                                LEFT JOIN (
                                                    SELECT
                                                        FWAYBILLID,
                                                        STUFF((
                                                            SELECT ',' + CONVERT(VARCHAR(250), ar.FFILENAME)
                                                            FROM T_AR_RECEIPT ar
                                                            INNER JOIN T_AR_RECEIVABLE_R ar_r ON ar_r.FRECEIPTID = ar.FID
                                                            INNER JOIN T_AR_RECEIVABLE ar_t ON ar_t.fid = ar_r.FRECEIVABLEID
                                                            WHERE a.FWAYBILLID = ar_t.FWAYBILLID
                                                            GROUP BY ar.FFILENAME
                                                            FOR XML PATH('')
                                                        ), 1, 1, '') AS FileName,
                                                        STUFF((
                                                            SELECT ',' + CONVERT(VARCHAR, ar1.FBANKNAME)
                                                            FROM T_AR_RECEIPT ar
                                                            LEFT JOIN T_BD_BANKACCOUNT ar1 ON ar.FACCOUNTID = ar1.FID
                                                            INNER JOIN T_AR_RECEIVABLE_R ar_r ON ar_r.FRECEIPTID = ar.FID
                                                            INNER JOIN T_AR_RECEIVABLE ar_t ON ar_t.fid = ar_r.FRECEIVABLEID
                                                            WHERE a.FWAYBILLID = ar_t.FWAYBILLID
                                                            GROUP BY ar1.FBANKNAME
                                                            FOR XML PATH('')
                                                        ), 1, 1, '') AS AccountName,
                                                        STUFF((
                                                            SELECT ',' + CONVERT(VARCHAR(100), ar.FPAIDDATE, 23)
                                                            FROM T_AR_RECEIPT ar
                                                            INNER JOIN T_AR_RECEIVABLE_R ar_r ON ar_r.FRECEIPTID = ar.FID
                                                            INNER JOIN T_AR_RECEIVABLE ar_t ON ar_t.fid = ar_r.FRECEIVABLEID
                                                            WHERE a.FWAYBILLID = ar_t.FWAYBILLID
                                                            GROUP BY ar.FPAIDDATE
                                                            FOR XML PATH('')
                                                        ), 1, 1, '') AS PaidDate
                                                    FROM T_AR_RECEIVABLE a
                                                    GROUP BY a.FWAYBILLID
                                                ) tg2 ON t1.Fid = tg2.FWAYBILLID
                                                ";
                    }

                    // Both source forms share this WHERE: the built conditions, a fixed set of
                    // eight waybill statuses, and a fee condition. COALESCE keeps waybills with no
                    // fee row as well as those whose fee payment status is the
                    // pending-freight-update text.
                    string whereStr = $@" where  {where}   and t1.FStatus in ('处理中','待出货','已出货','部分出货', '待转大包', '已转大包','已签收','已扣货') AND COALESCE(fee.fpaymentstatus, '待更新运费') = '待更新运费' ";
                    // Sorts by newest waybill id, then newest receivable, then newest storage
                    // date. OFFSET/FETCH needs an ORDER BY, and the detail query reuses this order
                    // so the page keeps the order in which its ids were chosen.
                    string orderBy = $" order by t1.FId desc,t14.FCREATEDATE desc, t1.FSTORAGEDATE desc";
                    if(userSession != null && userSession.LoginCompany == "威达")
                    {
                        // For one login company rows sort first by tg1.LoadingDate. That value is
                        // comma-joined text, so the sort compares strings starting with each
                        // waybill's first listed date.
                        orderBy=$" order by  tg1.LoadingDate desc, t1.FId desc, t1.FSTORAGEDATE desc";
                    }
                    // A missing page or limit falls back to the first page of 999 rows, and both
                    // values are written back to the model.
                    if (waybillReceivable.page == 0 || waybillReceivable.limit == 0)
                    {
                        waybillReceivable.page = 1;
                        waybillReceivable.limit = 999;
                    }
                    // Skips limit × (page − 1) rows with page numbers starting at 1: page 3 with
                    // limit 20 gives OFFSET 40 ROWS FETCH NEXT 20 ROWS ONLY, which is rows 41 to
                    // 60.
                    string takeText = $" OFFSET {waybillReceivable.limit * (waybillReceivable.page - 1)} ROWS FETCH NEXT {waybillReceivable.limit} ROWS ONLY ";
                    // Counts joined rows, not distinct waybills or receivables, under the same
                    // source and WHERE. count is written even when zero, and both page queries are
                    // skipped in that case.
                    count = conn.QueryFirstOrDefault<int>(string.Format(sourceTable + whereStr, "count(1)"), queryParams);
                    if (count > 0)
                    {
                        // Fetches only the paged key column, either waybill or receivable ids, in
                        // final order, so the filtered and sorted pass returns that one column
                        // rather than the full column list. A key can repeat when it matches
                        // several join rows.
                        List<long> ids = conn.Query<long>(string.Format(sourceTable + whereStr,searchField) + orderBy + takeText, queryParams, buffered: true).ToList();
                        if (ids.Count > 0)
                        {
                            // Rebuilds the detail query from the ids alone, for example " where
                            // t1.FID in (105,98)", with the column list in the {0} slot and the
                            // same ORDER BY. The filters are not repeated, so every join row for
                            // those ids comes back, and the row count can differ from the page
                            // size. The guard above keeps the IN list from being empty, which SQL
                            // Server would reject.
                            string querySql = string.Format(sourceTable + string.Format(" where {0} in ({1})", searchField, string.Join(",", ids)), queryFields) + orderBy;
                            // No parameters are passed, because the ids are written into the text
                            // and the detail query uses no @ names.
                            listModel = conn.Query<MIROVIA.Services.LY.Model.WaybillReceivableModel>(querySql, buffered: true).ToList();
                        }
                    }


                }

            }
            catch (Exception ex)
            {
                // Any failure reaches the caller, including SQL errors or a date range without its
                // separator. throw ex rethrows the same exception object but restarts its stack
                // trace at this method.
                throw ex;
            }
            // Empty when nothing matched; otherwise the detail rows in the chosen sort order.
            return listModel;
        }

        #endregion
    }
}
