/*
 * Builds and runs SQL Server queries through Dapper for three jobs: a paged fee-details report
 * over waybills, a read of one container's payable records, and a batch save of container
 * payables. The report turns the request model's filter fields into a WHERE string. It counts
 * matching waybills, pages their ids, and then loads detail rows for only those ids through two
 * CTEs that aggregate receivables per waybill. The container read starts from the container and
 * left-joins its payables, so an empty container still yields one template row. The batch save
 * first snapshots existing payables, collects changed ones as blocked instead of writing them, and
 * updates or inserts the rest one payment at a time.
 */
using Dapper;
using Quartz.Impl.Triggers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Model.Payment;
using Transformation = MIROVIA.Services.LY.DAL.ToolClass.Transformation;
namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 费用管理
    /// </summary>
    public partial class ServersPaymentDALHelper
    {
        /// <summary>
        /// 费用明细报表
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="waybillReceivable"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static List<WayBillReceivableDetailsModel> WayBillFeeDetailsReport(UserSession userSession, WaybillReceivableModel waybillReceivable,ref int count)
        {
            // Stays empty when the count is zero or the id page comes back empty, so callers get
            // an empty list rather than null.
            List<WayBillReceivableDetailsModel> result = new List<WayBillReceivableDetailsModel>();
            try
            {

                //搜索框选中框
                int searchType = waybillReceivable.SearchType.HasValue ? waybillReceivable.SearchType.ToInt() : 0;//0提单号1标记唛头2柜号3箱号
                waybillReceivable.SearchType = null;
                string whereString = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(waybillReceivable.Keywords))
                {
                    // Keywords are split on newlines, blank lines are dropped and the rest
                    // trimmed, so "A1\n\n B2 " becomes ["A1","B2"]; this replaces ListKeywords
                    // only when Keywords is non-blank, otherwise a preset ListKeywords is used as
                    // it is.
                    string[] arrKey = waybillReceivable.Keywords.Split('\n');
                    List<string> arrKeyword = new List<string>();
                    foreach (var keyword in arrKey)
                    {
                        if (!string.IsNullOrWhiteSpace(keyword))
                        {
                            arrKeyword.Add(keyword.Trim());
                        }
                    }
                    waybillReceivable.ListKeywords = arrKeyword;
                }
                if(waybillReceivable.ListKeywords != null && waybillReceivable.ListKeywords.Count > 0)
                {
                    if (searchType == 0)
                    {
                        // Dapper expands "in @ListKeywords" into one parameter per list item, so
                        // the keyword values are bound rather than spliced into the SQL text.
                        whereString += $"and (sw.FNUMBER in @ListKeywords)";
                    }
                    else if (searchType == 1)
                    {
                        // A single mark keyword becomes a substring match: "ABC" is rewritten into
                        // Keywords as "%ABC%" and bound to @Keywords. This also makes Keywords
                        // non-blank, which later turns off the date-range filter.
                        if(waybillReceivable.ListKeywords.Count == 1)
                        {
                            waybillReceivable.Keywords = "%"+ waybillReceivable.ListKeywords[0] + "%";
                            whereString += $"and (sw.FMARKS like @Keywords)";
                        }
                        else
                        {
                            whereString += $"and (sw.FMARKS in @ListKeywords)";
                        }
                    }
                    else
                    {
                        // Every search type other than 0 and 1 falls through to the
                        // tracking-number column.
                        whereString += $"and (sw.FTrackNo in @ListKeywords)";
                    }

                }

                // This string fills the {1} placeholder of the count and id queries. It stays "
                // 1=1 " unless Status is the all-receivables value and ReceivableStatus matches
                // one of the two cases below.
                string whereStringYs = " 1=1 ";
                // Holds the waybill id column. It is selected by the paging query and then reused
                // as the column of the final IN filter.
                string DistinctContainer = "sw.FID";
                //应收状态
                if (!string.IsNullOrWhiteSpace(waybillReceivable.Status))
                {
                    //所有收款情况
                    if (waybillReceivable.Status == "所有应收")
                    {
                        if (!string.IsNullOrWhiteSpace(waybillReceivable.ReceivableStatus))
                        {
                            //已收全部
                            switch (waybillReceivable.ReceivableStatus)
                            {
                                case "已付款":
                                    // The paid case requires a write-off status that is neither
                                    // empty nor the not-written-off value.
                                    whereStringYs += $" and FWriteoffStatus<> '' and FWriteoffStatus<>'未核销'";
                                    break;
                                case "未付款":
                                    // The unpaid case uses isnull so a NULL write-off status
                                    // counts as empty and matches.
                                    whereStringYs += $"and (isnull(FWriteoffStatus,'')= '' or FWriteoffStatus='未核销')";
                                    break;
                            }
                        }
                    }
                }
                //运单id
                if (!string.IsNullOrWhiteSpace(waybillReceivable.WaybillIds))
                {
                    // Each comma-separated id passes through ToLong before the ids are joined, so
                    // only numeric text reaches the IN list.
                    whereString += $"  and sw.FID in ({string.Join(",", waybillReceivable.WaybillIds.Split(',').Select(r => r.ToLong()))})";
                }
                //客服
                if (waybillReceivable.CustServiceId.ToLong() > 0)
                {
                    // This and the following id filters are applied only when the value converts
                    // to a number above zero; zero or a missing value leaves the filter out.
                    whereString += $"  and sw.FCustServiceId = {waybillReceivable.CustServiceId}";
                }
                //客户
                if (waybillReceivable.CustomerId.ToLong() > 0)
                {
                    whereString += $"  and sw.FCustomerId = {waybillReceivable.CustomerId}";
                }
                //业务员
                if (waybillReceivable.SalerId.ToLong() > 0)
                {
                    whereString += $"  and sw.FSALERID = {waybillReceivable.SalerId}";
                }
                //卸柜港
                if (waybillReceivable.PortId.ToLong() > 0)
                {
                    whereString += $"  and sw.FPortId = {waybillReceivable.PortId}";
                }
                //船公司
                if (waybillReceivable.ShippingChannelId.ToLong() > 0)
                {
                    whereString += $"  and sw.FShippingChannelId = {waybillReceivable.ShippingChannelId}";
                }
                //船名航次
                if (waybillReceivable.ShippingMethodId.ToLong() > 0)
                {
                    whereString += $"  and sw.FShippingMethodId = {waybillReceivable.ShippingMethodId}";
                }
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    // The session's company list and the request's company list are separate ANDed
                    // conditions, so a waybill must fall in both when both are present.
                    whereString += $" and sw.FCompanyId in ({userSession.AllCompany}) ";
                }
                if (userSession != null && !string.IsNullOrWhiteSpace(waybillReceivable.Company))
                {
                    whereString += $" and sw.FCompanyId in ({string.Join(",", waybillReceivable.Company.Split(',').Select(r => r.ToLong()))}) ";
                }
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry))
                {
                    // The session's country list is matched against the waybill's port id column.
                    whereString += $" and sw.FPortId in ({userSession.AllCountry}) ";
                }
                // A positive CompanyId adds a third company condition on top of the two lists
                // above.
                if (waybillReceivable != null && waybillReceivable.CompanyId > 0)
                {
                    whereString += $" and sw.FCompanyId in ({waybillReceivable.CompanyId}) ";
                }
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // Filters by container inside number through the waybill-container link table;
                    // @InsideNO is bound from the model.
                    if (!string.IsNullOrWhiteSpace(waybillReceivable.InsideNO))
                    {
                        whereString += $@" and sw.FID in (select FWAYBILLID from  T_SAL_CONTAINER_W scw left join  T_SAL_CONTAINER sc
                                       ON scw.FCONTAINERID = sc.FID where sc.FINSIDENO = @InsideNO )";

                    }

                    if (!string.IsNullOrWhiteSpace(waybillReceivable.BegEndDate))
                    {
                        // The range text is split on " - ", so "start - end" gives two parts; the
                        // filter is built only when Keywords is blank. Single quotes are doubled
                        // before the parts are placed inside the SQL literals.
                        string[] dates = waybillReceivable.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                        if (string.IsNullOrWhiteSpace(waybillReceivable.Keywords))
                        {
                            string begDate = dates[0].Replace("'", "''");
                            string endDate = dates[1].Replace("'", "''");
                            whereString += " and (";
                            // A waybill matches if either its creation day or its container's
                            // loading day lies in the inclusive range; DATEDIFF in days ignores
                            // the time of day.
                            whereString += $" DATEDIFF(dd,sw.FCreateDate,'{begDate}')<=0 and DATEDIFF(dd,sw.FCreateDate,'{endDate}')>=0";
                            whereString += $" or ";
                            whereString += $" DATEDIFF(dd,sc.FLoadingDate,'{begDate}')<=0 and DATEDIFF(dd,sc.FLoadingDate,'{endDate}')>=0 ";
                            whereString += ") ";
                        }
                    }

                    // The select list for the detail query; its aliases match the model's property
                    // names so Dapper can map each column by name.
                    string sqlString = $@" sws.FINSIDENO InsideNO,
                            Convert(varchar, sc.FLOADINGDATE,23) LoadingDate,
                            company.FCOMPANYNAME CompanyName,
                            bs.FNAME AS SalesName,
                            sw.FNUMBER AS Number,sw.FREMARKS Remarks,sw.FID WaybillId,
                            sw.FMARKS Marks,
                            sw.FGOODSNAME GoodsName,
                            sw.FQTY QTY,
                            sw.FVOLUME Volume,
                            sw.FWEIGHT Weight,
                            g.FNAME AS GoodsNatureName,
                            yf.FUNITPRICE UnitPrice,
                            currency.FNUMBER CurrencyNumber,
                            yf.FCHARGEQUANTITY ChargeQuantity,
                            we.PayTypeName PayType,
                            we.Amount_YDYF,
                            we.Amount_YDBGF,
                            we.Amount_YDCCF,
                            we.Amount_YDXFS,
                            we.Amount_YDPSF,
                            we.Amount_YDMJF,
                            we.Amount_YDQTF,
                            we.TotalAmount,
                            Convert(varchar, yf.FPAIDDATE,23) PaidDate,
                            yf.FBANKNAME BankName,
                            yf.FFILENAME FileName";
                    //费用类型

                    string CTEField = @"WITH WaybillExpense AS (
                            SELECT 
                                ar.FWAYBILLID,
                                -- 支付类型逻辑：有一个费用是1就显示1(到付)，否则显示2(预付)
                                MAX(CASE WHEN ar.FPAYTYPE = '1' THEN '到付' ELSE '预付' END) AS PayTypeName,
                                -- 费用类型聚合
                                SUM(CASE WHEN c2.FNUMBER = 'YDYF' THEN ar.FAMOUNT ELSE 0 END) AS Amount_YDYF,
                                SUM(CASE WHEN c2.FNUMBER = 'YDBGF' THEN ar.FAMOUNT ELSE 0 END) AS Amount_YDBGF,
                             
                                SUM(CASE WHEN c2.FNUMBER = 'YDCCF' THEN ar.FAMOUNT ELSE 0 END) AS Amount_YDCCF,
                                SUM(CASE WHEN c2.FNUMBER = 'YDXFS' THEN ar.FAMOUNT ELSE 0 END) AS Amount_YDXFS,
                                SUM(CASE WHEN c2.FNUMBER = 'YDPSF' THEN ar.FAMOUNT ELSE 0 END) AS Amount_YDPSF,
                                SUM(CASE WHEN c2.FNUMBER = 'YDMJF' THEN ar.FAMOUNT ELSE 0 END) AS Amount_YDMJF,
                                SUM(CASE WHEN c2.FNUMBER NOT IN ('YDBGF','YDYF','YDCCF','YDXFS','YDPSF','YDMJF') 
                                        THEN ar.FAMOUNT ELSE 0 END) AS Amount_YDQTF,
                                SUM(ar.FAMOUNT) AS TotalAmount
                            FROM T_AR_RECEIVABLE ar
                            LEFT JOIN T_BD_SUPPORTINFO c2 ON c2.fid = ar.FEXPENSETYPEID
                            GROUP BY ar.FWAYBILLID
                        ),
                        WaybillYF AS (
                            SELECT 
                                yf.FWAYBILLID,
                                MAX(yf.FCURRENCYID) AS FCURRENCYID,
                                MAX(yf.FUNITPRICE) AS FUNITPRICE,
                                MAX(yf.FCHARGEQUANTITY) AS FCHARGEQUANTITY,
                                MAX(receipt.FPAIDDATE) AS FPAIDDATE,
                                MAX(bank.FBANKNAME) AS FBANKNAME,
                                MAX(receipt.FFILENAME) AS FFILENAME
                            FROM T_AR_RECEIVABLE yf
                            LEFT JOIN T_AR_RECEIVABLE_R arr ON arr.FRECEIVABLEID = yf.FID
                            LEFT JOIN T_AR_RECEIPT receipt ON receipt.FID = arr.FRECEIPTID
                            LEFT JOIN T_BD_BANKACCOUNT bank ON bank.FID = receipt.FACCOUNTID
                            WHERE yf.FEXPENSETYPEID IN (SELECT FId FROM T_BD_SUPPORTINFO WHERE FNUMBER = 'YDYF')
                            GROUP BY yf.FWAYBILLID
                        )
                        SELECT 
                           {0}
                        FROM T_SAL_WAYBILL sw

                        --T_SAL_CONTAINER sc
                        --LEFT JOIN T_SAL_CONTAINER_W scw ON scw.FCONTAINERID = sc.FID
                        LEFT JOIN T_SAL_WAYBILL_STATISTICS sws ON sw.FID = sws.FWAYBILLID
                        left join T_SAL_CONTAINER sc on sc.FID= sws.FCONTAINERID_MAX
                        LEFT JOIN WaybillExpense we ON we.FWAYBILLID = sw.FID
                        LEFT JOIN WaybillYF yf ON yf.FWAYBILLID = sw.FID
                        LEFT JOIN T_BD_SUPPORTINFO g ON g.fid = sw.FGOODSNATUREID
                        LEFT JOIN T_BD_STAFF bs ON bs.FID = sw.FSALERID
                        LEFT JOIN T_BD_COMPANY company ON company.FId = sw.FCOMPANYID 
                        left join T_BD_CURRENCY currency on currency.FId=yf.FCURRENCYID
                       ";

                    // CTEField defines two CTEs. WaybillExpense sums each waybill's receivables
                    // into fixed columns by expense type code, puts every other code in
                    // Amount_YDQTF, and takes MAX over the two pay-type labels. WaybillYF takes
                    // the MAX of price, quantity, currency, paid date, bank and file name for the
                    // YDYF expense type only. {0} is the select list, {{1}} survives interpolation
                    // as the {1} placeholder, and only the listed waybill statuses are kept.
                    string whereStringSql = $" where  {whereString} and {{1}} and sw.FStatus in ('处理中','待出货','已出货','部分出货','已出货', '待转大包', '已转大包','已签收','已扣货')  ";
                    // Both the paging query and the final query use this ordering, so the detail
                    // rows come back in the same order as the paged ids.
                    string whereStringFYLW = $" order by sw.FId desc, sw.FSTORAGEDATE desc";

                    // A zero page or limit falls back to the first page of 999 rows.
                    if (waybillReceivable.page == 0 || waybillReceivable.limit == 0)
                    {
                        waybillReceivable.page = 1;
                        waybillReceivable.limit = 999;
                    }
                    // For example, page 3 with limit 20 gives OFFSET 40 ROWS FETCH NEXT 20 ROWS
                    // ONLY; SQL Server requires the ORDER BY that comes before it.
                    string fenyeSql = $" OFFSET {waybillReceivable.limit * (waybillReceivable.page - 1)} ROWS FETCH NEXT {waybillReceivable.limit} ROWS ONLY ";


                    // The same filtered query is run with "count(1)" as its select list. The model
                    // supplies @ListKeywords, @Keywords and @InsideNO, and the total is returned
                    // through the ref parameter.
                    count = connection.QueryFirstOrDefault<int>(string.Format(CTEField + whereStringSql, "count(1)", whereStringYs), waybillReceivable);
                    if (count > 0)
                    {
                        // Fetches only the ids on the requested page. The detail query after it
                        // then works on this small set instead of repeating every filter.
                        List<long> ids = connection.Query<long>(string.Format(CTEField + whereStringSql, DistinctContainer, whereStringYs) + whereStringFYLW + fenyeSql, waybillReceivable).ToList();
                        if (ids.Count > 0)
                        {
                            // The final query keeps the CTEs but replaces the whole WHERE with the
                            // id list. It has no {1} placeholder and no parameter object, so its
                            // filtering comes from the ids alone.
                            result = connection.Query<WayBillReceivableDetailsModel>(string.Format(CTEField + $" where {DistinctContainer} in ({string.Join(",", ids)})", sqlString, whereStringYs) + whereStringFYLW).ToList();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or running the queries is rethrown to the caller.
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 根据柜子id查询应付信息
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static List<PaymentInfoModel> QueryContainerPaymentById(UserSession userSession, string Id)
        {
            List<PaymentInfoModel> paymentInfoModels = new List<PaymentInfoModel>();
            // A blank id is rejected before any connection is opened.
            if (string.IsNullOrWhiteSpace(Id))
            {
                throw new Exception("请传入柜子Id");
            }
            try
            {
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //根据柜子id查询对应的应付
                    string querySql = "";
                    // The query starts from the container and left-joins its payables. The scw
                    // subquery sums volume and weight over the container's waybills and keeps the
                    // largest waybill id, which supplies Number, Status, CompanyId and PortId. A
                    // container with no payable still yields one row whose payment columns are
                    // null.
                    querySql = $@"SELECT t14.FID Id, sw.FNUMBER Number,0 WaybillId,t4.FNUMBER Marks,sw.FSTATUS Status, t4.FNUMBER as ServersNumber,t4.FNAME as ServersName,t14.FSERVERSID ServersId
                                ,scw.FVolume Volume,scw.FWeight Weight,t14.FCONTAINERID ContainerId
                                ,isnull(t14.FBASECURRENCYAMOUNT,0) BaseCurrencyAmount,isnull(t14.FEXCHANGERATE,1) ExchangeRate,t14.FREMARKS as Remarks			
                                ,0 BillingValue,sc.FINSIDENO InsideNO,t14.FID PaymentId,sw.FCOMPANYID CompanyId,sw.FPORTID PortId,t14.FNUMBER PaymentNo
                                     ,t14.FAMOUNT Amount,t14.FCURRENCYID CurrencyId,t18.FNAME CurrencyName
                                ,t15.FNAME ExpenseTypeName,t14.FExpenseTypeId ExpenseTypeId,Convert(nvarchar,t14.FCREATEDATE,20) CreateDate,Convert(nvarchar,sc.FLOADINGDATE,23) LoadingDate
                                 ,t14.FCHARGEUNIT ChargeUnit,t7.FName ChargeUnitName,isnull(t14.FCALCULATETYPE,1)  as CalculateType
                                ,t14.FUnitPrice UnitPrice,FCHARGEQUANTITY ChargeQuantity,extend.FBOOKINGCOMPANY BookingCompany,extend.FClearanceCompany ClearanceCompany,sc.FId ContainerId
								FROM T_SAL_CONTAINER sc 
                                left join T_SAL_CONTAINER_ZG_EXTEND extend on extend.FCONTAINERID=sc.FID
									left join T_AR_PAYMENT t14 on sc.FId=t14.FCONTAINERID
								left join T_BD_SERVERS t4 on t14.FSERVERSID=t4.FID 
                                left join T_BD_COMPANY bcp on sc.FCOMPANYID=bcp.FID
                                left join (select FCONTAINERID,max(FWAYBILLID) FWaybillId,sum(FVOLUME) FVolume,sum(FWEIGHT) FWEIGHT  
								from  T_SAL_CONTAINER_W group by FCONTAINERID) scw on scw.FCONTAINERID=sc.FID
								left join T_SAL_WAYBILL sw on sw.FId=scw.FWaybillId 
									left join T_BD_CURRENCY t18 on t14.FCURRENCYID = t18.FID --币别
                                left join T_BD_SUPPORTINFO t15 on t14.FExpenseTypeId=t15.FID --费用类型
                                left join T_BD_SUPPORTINFO t7 on t14.FCHARGEUNIT=t7.FID
                                left join T_AR_STATEMENT_PAYMENT t16 on t16.FPAYMENTID=t14.FId --账单应付关联表
                                left join T_AR_SERVICE_STATEMENT t17 on t17.FID=t16.FSTATEMENTID  --对账单
								where sc.FId=@Id order by t14.FID ";
                    // The id is bound as @Id; a container that does not exist returns an empty
                    // list.
                    paymentInfoModels = connection.Query<PaymentInfoModel>(querySql, new { Id }).ToList();
                    // A single row with a null Id means the container has no payable, so the row
                    // is turned into a blank template: Id 0, Amount 0, default ExchangeRate, and
                    // today's date as yyyy-MM-dd.
                    if (paymentInfoModels.Count == 1 && !paymentInfoModels[0].Id.HasValue)
                    {
                        paymentInfoModels[0].Id = 0;
                        paymentInfoModels[0].Amount = 0;
                        paymentInfoModels[0].ExchangeRate = default;
                        paymentInfoModels[0].CreateDate = DateTime.Now.ToString("yyyy-MM-dd");
                    }
                }
            }
            catch (Exception ex) { throw ex; }
            return paymentInfoModels;
        }
        /// <summary>
        /// 统一新增或暂存柜子费用信息
        /// </summary>
        /// <param name="batchPayments">应付参数</param>
        /// <param name="userSession">登录信息</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static HttpResponseModel BatchModifyContainerPaymentInfo(BatchPayments batchPayments, UserSession userSession)
        {
            HttpResponseModel httpResponse = new HttpResponseModel();
            // The response starts as a failure and becomes a success only after the loop finishes.
            httpResponse.code = HttpResponseCode.Fail;
            bool result = false;
            // Collects payments whose edits were not applied; they are returned as the response
            // data.
            var blockedLockFees = new List<StatementBlockedFeeModel>();

            if (batchPayments == null)
            {
                httpResponse.msg = "请传入参数";
                return httpResponse;
            }
            if (batchPayments.Payments == null || !(batchPayments.Payments.Count > 0))
            {
                httpResponse.msg = "请传入要添加的费用信息";
                return httpResponse;
            }
            // A blank audit status becomes null.
            batchPayments.AuditStatus = string.IsNullOrWhiteSpace(batchPayments.AuditStatus) ? null : batchPayments.AuditStatus;
            var supportInfos = CommonCache.GetSupportInfoByNumber("ZCGJ");
            var fySupportInfos = CommonCache.GetSupportInfoByNumber("PYYDFYLX");

            //判断是否有未选择服务商
            if (batchPayments.Payments.Any(r => r.ServersId == null || r.ServersId == 0))
            {
                // A missing or zero server id on any payment rejects the whole batch before
                // anything is written.
                httpResponse.msg = "请传入服务商";
                return httpResponse;
            }
            Dictionary<long, PaymentStatementSnapshot> paymentSnapshots;
            using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                connection.Open();
                // One lookup returns snapshots keyed by payment id for every id in the batch; its
                // connection is closed before the loop starts.
                paymentSnapshots = QueryStatementPaymentSnapshots(
                    connection,
                    batchPayments.Payments.Select(r => r.Id),
                    null);
            }
            foreach (var payment in batchPayments.Payments)
            {
                PaymentStatementSnapshot beforeSnapshot;

                // A payment that has a snapshot is never written. It is reported as blocked only
                // when HasPaymentChanged finds a difference; otherwise it is skipped silently. New
                // payments with a null Id can never match here.
                if (payment.Id != null &&
                    paymentSnapshots.TryGetValue(payment.Id.Value, out beforeSnapshot))
                {
                    // 只有暂存的费用才检查是否修改了锁定字段，新增费用暂存不检查
                    if (HasPaymentChanged(payment, beforeSnapshot))
                    {
                        blockedLockFees.Add(CreatePaymentBlockedFee(payment));
                    }
                    continue;
                }
                //费用类型
                string expenseTypeNumber = CommonCache.GetSupportInfoById(Convert.ToInt64(payment.ExpenseTypeId)).Number;


                // Each payment uses its own connection and no transaction covers the batch, so
                // payments saved earlier stay saved if a later one throws.
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (connection.State == ConnectionState.Closed) connection.Open();

                    // In batch mode the amount is recomputed and rounded to two places; for
                    // example, quantity 3 at unit price 12.333 gives 36.999, which is formatted as
                    // "37.00" and parsed back to 37.00.
                    if (batchPayments.CalculateValue == "batch")
                    {
                        payment.Amount = (payment.ChargeQuantity * payment.UnitPrice).ToDecimal().ToString("0.00").ToDecimal();
                    }
                    // Every saved payment is given audit status "1" and receive type "Z", whatever
                    // the caller sent.
                    payment.AuditStatus = "1";
                    //付款
                    payment.ReceiveType = "Z";
                    if (payment.Id != null && payment.Id > 0)
                    {
                        payment.ModifierId = userSession.UserId;
                        payment.ModifyDate = DateTime.Now.ToString();
                        //更新
                        string sqlStr = "";
                        SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(payment);
                        // The NOT EXISTS guard skips the update when the payment is already linked
                        // to a statement. This covers a link made after the snapshot was taken,
                        // and in that case the affected count is 0.
                        sqlStr = $@"Update T_AR_PAYMENT set {searchFormate.UpdateField}
                                                where {searchFormate.PKField}
                                                and not exists (
                                                    select 1 from T_AR_STATEMENT_PAYMENT
                                                    where FPAYMENTID=@Id
                                                );";
                        int count = connection.Execute(sqlStr, payment);
                        // When nothing was updated, the payment is snapshotted again. If it now
                        // has a snapshot it is handled like a payment that was locked from the
                        // start. If not, the loop falls through with result set to false.
                        if (count <= 0)
                        {
                            var afterSnapshot = QueryStatementPaymentSnapshots(
                                connection,
                                new[] { payment.Id },
                                null);

                            if (afterSnapshot.TryGetValue(payment.Id.Value, out beforeSnapshot))
                            {
                                if (HasPaymentChanged(payment, beforeSnapshot))
                                {
                                    blockedLockFees.Add(CreatePaymentBlockedFee(payment));
                                }
                                continue;
                            }
                        }
                        result = count > 0;
                    }
                    else
                    {
                        //新增
                        payment.CreaterId = userSession.UserId;
                        SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(payment);
                        // SCOPE_IDENTITY returns the new row's identity, which is read as an int
                        // and written back to payment.Id.
                        string sqlStr = $@"insert T_AR_PAYMENT {searchFormate.InsertField}
                                                                values {searchFormate.InsertValue};SELECT SCOPE_IDENTITY();";
                        int newId = connection.QueryFirstOrDefault<int>(sqlStr, payment);
                        result = newId > 0;
                        payment.Id = newId;
                    }

                    var portId = connection.QueryFirstOrDefault<long>("select FENDPORTID from T_SAL_CONTAINER where FID=@ContainerId", new { payment.ContainerId });
                }
            }
            // The call reports success even when some payments were blocked; only the message and
            // the returned blocked list show that some edits did not take effect.
            httpResponse.code = HttpResponseCode.Success;
            httpResponse.data = blockedLockFees;
            httpResponse.msg = blockedLockFees.Count > 0 ? "保存完成，但部分应付修改未生效" : "保存成功";
            return httpResponse;
        }
    }
}
