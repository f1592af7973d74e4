/*
 * Queries and rolls back container-level payables: T_SAL_CONTAINER rows, their T_AR_PAYMENT rows,
 * and the links from those payments to statements through T_AR_STATEMENT_PAYMENT and
 * T_AR_SERVICE_STATEMENT. The two query methods build a WHERE string by appending conditions to "
 * 1=1 ". They then run it with Dapper, passing the request model as the parameter object so that
 * names such as @Keywords, @InsideNO or @Marks bind to the model's same-named members. The two
 * rollback methods open a connection and start a transaction, refuse if any of the container's
 * payments is already linked to a statement, delete the payments, commit, and only then write an
 * operation log. Each method opens its own connection from ConfigHelper, and exceptions go back to
 * the caller.
 */
using Dapper;
using ICSharpCode.SharpZipLib.Zip;
using log4net;
using Quartz.Impl.AdoJobStore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Policy;
using System.Web.UI.WebControls;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Model.Payment;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 服务商类数据库操作
    /// </summary>
    public partial class ServersPaymentDALHelper
    {
        /// <summary>
        /// 回退到柜子初始
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static bool BackConfirmContainer(UserSession userSession, ContainerModel containerModel)
        {
            // Stays false unless the delete is committed; the value is also written into the log's
            // JsonData.
            bool result = false;
            // A missing or non-positive container Id is rejected before any logging or database
            // work.
            if (containerModel == null || containerModel.Id == null || containerModel.Id <= 0)
            {
                throw new Exception(string.Format("传入的参数不对，请传入收货单Id! "));
            }
            System.Data.IDbTransaction tran = null;
            try
            {

                // The attempt is logged before the connection opens, so it is recorded even if the
                // database call later fails.
                logger.Info(DateTime.Now + "回退到柜子初始，操作人：" + StringUtils.JsonToString(userSession) + "参数：" + StringUtils.JsonToString(containerModel));
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A newly constructed connection is closed, so in practice this always opens
                    // it.
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    // The statement check and the delete share one transaction. If an exception is
                    // thrown before Commit, disposing the connection at the end of the using block
                    // leaves the transaction uncommitted.
                    tran = conn.BeginTransaction();
                    // Returns the container's InsideNO once for each of its payments that has a
                    // statement link row; isnull(t3.FID,0)>0 drops payments without a link and
                    // containers without payments.
                    string selectSql = string.Format("select t1.FINSIDENO InsideNO from T_SAL_CONTAINER t1 "
                        + @"                                                left join T_AR_PAYMENT t2 on t2.FCONTAINERID=t1.FID 
                                                left join T_AR_STATEMENT_PAYMENT t3 on t3.FPAYMENTID=t2.FID
                                                where t1.FID in ({0}) and isnull(t3.FID,0)>0",
                        containerModel.Id);
                    // QueryFirstOrDefault gives null when no row matches, so a non-blank value
                    // means at least one payment of this container is already on a statement.
                    var nos = conn.QueryFirstOrDefault<string>(selectSql, transaction: tran);
                    if (!string.IsNullOrWhiteSpace(nos))
                    {
                        // A single linked payment blocks the whole rollback; nothing has been
                        // deleted at this point.
                        throw new Exception(string.Format("柜子有应付已生成对账单，不可回退。", nos));
                    }
                    // Removes every payment row of the container, returning it to the state before
                    // costs were set.
                    selectSql = string.Format("delete T_AR_PAYMENT where FCONTAINERID in ({0});", containerModel.Id);
                    var count = conn.Execute(selectSql, transaction: tran);
                    // Commit happens only after both the check and the delete have run without an
                    // exception.
                    tran.Commit();
                    // The operation log below is written after the connection is disposed; because
                    // every failure throws before this point, it is only reached with result true.
                    result = true;
                }
                //写入操作日志表
                CommonDALHelper.WriteOperateLog(
                    new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = containerModel.Id,
                        TableName = "T_AR_PAYMENT",
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "批量返回柜子确认",
                        Contents = string.Format("柜子{0}批量返回柜子确认", containerModel.Id),
                        JsonData = result ? "成功" : "失败",
                        Remarks = ""
                    }
                    );
            }
            catch (Exception ex)
            {
                // Any failure, including the statement-link refusal, goes back to the caller.
                throw ex;
            }
            return result;
        }
        
        /// <summary>
        /// Counts container payables per service provider for the list tabs selected by FormNO, or
        /// counts service statements per provider when FormNO is DZD. For example, FormNO "DSH"
        /// maps to the audit-pending status. The WHERE clause then requires a payment that exists,
        /// is not on a statement, has audit status '0' or null, and has a non-zero amount.
        /// </summary>
        public static List<ServersFeightCount> QueryContainerServersFreightCount(UserSession userSession, ServersModel serversModel)
        {
            // Returned empty when the query yields no rows.
            List<ServersFeightCount> listServers = new List<ServersFeightCount>();

            string status = "";
            try
            {
                // Only the three codes DSCYF, DSH and DSCZD map to a status; any other FormNO
                // leaves status empty, and no status filter is added.
                if (serversModel != null && !string.IsNullOrWhiteSpace(serversModel.FormNO))
                {
                    if (serversModel.FormNO == "DSCYF")
                    {
                        status = "待生成成本";
                    }
                    else if (serversModel.FormNO == "DSH")
                    {
                        status = "待审核";
                    }
                    else if (serversModel.FormNO == "DSCZD")
                    {
                        status = "待生成账单";
                    }
                }

                // Only PKField of the search format is used here, to decide whether to restrict
                // the result to one container by @Id.
                var searchFormate = CommonFunctionHelper.GetSearchFormate(serversModel);
                // " 1=1 " lets every later condition be appended with a leading " and " whether or
                // not earlier ones were added.
                string whereSql = " 1=1 ";
                //判断是否是查询指定ID
                if (!string.IsNullOrWhiteSpace(searchFormate.PKField))
                {
                    whereSql += string.Format(" and sc.FId=@Id");
                }
                if (!string.IsNullOrWhiteSpace(serversModel.Keywords))
                {
                    // Wraps the keyword in place on the caller's model, e.g. "ABC" becomes
                    // "%ABC%". Because the model is the Dapper parameter object, @Keywords then
                    // matches the text anywhere in the provider name.
                    serversModel.Keywords = string.Format("%{0}%", serversModel.Keywords);
                    whereSql += string.Format(" and t4.FNAME like @Keywords");
                }

                if (!string.IsNullOrWhiteSpace(status))
                {
                    if (status == "待生成成本")
                    {
                        // Pending cost: no payment row or a zero amount (both read as 0 through
                        // isnull), and no statement linked.
                        whereSql += string.Format(" and isnull(t14.FAMOUNT,0)=0  and isnull(t17.FId,0)=0");
                    }
                    else
                    {
                        var strAddWhereSql = "";
                        if (status == "待审核")
                        {
                            // Pending audit: the payment exists, is not on a statement, is
                            // unaudited ('0' or null) and has a non-zero amount.
                            strAddWhereSql = string.Format("and isnull(t14.FAUDITSTATUS,'0')='0' and isnull(t14.FAMOUNT,0)!=0 ");
                            whereSql += string.Format(" and isnull(t14.FId,0)>0 and isnull(t17.FId,0)=0 {0}", strAddWhereSql);
                        }
                        else if (status == "待生成账单")
                        {
                            // Pending statement: the same as pending audit, except that the audit
                            // status must be '1'.
                            strAddWhereSql = string.Format("and isnull(t14.FAUDITSTATUS,'0')='1' and isnull(t14.FAMOUNT,0)!=0 ");
                            whereSql += string.Format(" and isnull(t14.FId,0)>0 and isnull(t17.FId,0)=0 {0}", strAddWhereSql);
                        }
                    }
                }
                // The session's company list is pasted into an IN clause on the container. DZD is
                // excluded because the statement query below has no sc alias to filter on.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany) && (StringHelper.ToStr(serversModel.FormNO, "").ToUpper() != "DZD"))
                {
                    whereSql += string.Format(" and sc.FCompanyId in ({0}) ", userSession.AllCompany);
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //服务商分组
                    string sqlSelect3 = "";
                    // DZD groups T_AR_SERVICE_STATEMENT rows by provider, so its Count is a number
                    // of statements rather than payments.
                    if (!string.IsNullOrWhiteSpace(serversModel.FormNO) && serversModel.FormNO.ToUpper() == "DZD")
                    {
                        //服务商分组
                        sqlSelect3 =string.Format( "select max(isnull(t4.FNUMBER,'无')) as ServersNumber, max(isnull(t4.FNAME,'无')) as Number\r\n                                    ,t1.FServersId as ServersId ,Count(t1.FId) Count\r\n                                            from T_AR_SERVICE_STATEMENT t1  left join T_BD_SERVERS t4 on t1.FSERVERSID=t4.FID\r\n                                            left join T_BD_CURRENCY t5 on t1.FCURRENCYID = t5.FID\r\n                                             where  {0}  group by t1.FSERVERSID ", whereSql);
                    }
                    else {
                        //服务商分组
                        sqlSelect3 = string.Format("select  max(isnull(t4.FNUMBER,'无')) as ServersNumber, max(isnull(t4.FNAME,'无')) as Number\r\n                                    ,t14.FServersId as ServersId,Count(t14.FID) Count \r\n                                    from T_AR_PAYMENT t14\r\n                                    left join T_BD_SERVERS t4 on t14.FSERVERSID=t4.FID \r\n                                    left join T_SAL_CONTAINER sc on sc.FId=t14.FCONTAINERID\r\n\t\t\t\t\t\t\t\t\tleft join T_AR_STATEMENT_PAYMENT t16 on t16.FPAYMENTID=t14.FId\r\n\t\t\t\t\t\t\t\t\tleft join T_AR_SERVICE_STATEMENT t17 on t17.FID=t16.FSTATEMENTID\r\n                                    where  {0}   and isnull(t14.FCONTAINERID,0)>0 \r\n\t\t                            and isnull(t14.FSERVERSID,0)>0 group by t14.FSERVERSID \r\n                                    order by Count desc;", whereSql);
        }
                    // Columns map by alias onto ServersFeightCount: Number holds the provider
                    // name, and missing provider values show as '无'. Only the non-DZD branch is
                    // ordered, by Count descending, and it counts only payments that have both a
                    // container and a provider.
                    listServers = conn.Query<ServersFeightCount>(sqlSelect3, serversModel).ToList();

                }
            }
            catch (Exception ex)
            {
                // Errors from building or running the query go back to the caller.
                throw ex;
            }
            return listServers;
        }

        /// <summary>
        /// 获取柜子维度的服务商
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="waybillPayment"></param>
        /// <returns></returns>
        public static List<WaybillPaymentModel> QueryContainerWayBillFreight(UserSession userSession, WaybillPaymentModel waybillPayment)
        {
            // Returned empty when nothing matches.
            List<WaybillPaymentModel> list = new List<WaybillPaymentModel>();

            string status = "";
            try
            {
                // An explicit Status on the model takes precedence; the FormNO mapping is used
                // only when Status is blank.
                if (waybillPayment != null && !string.IsNullOrWhiteSpace(waybillPayment.Status))
                {
                    status = waybillPayment.Status.Trim();
                }
                else
                {
                    // Adds SYYS, meaning all payables, to the codes used by the count query;
                    // unknown codes leave the status empty.
                    if (!string.IsNullOrWhiteSpace(waybillPayment.FormNO))
                    {
                        if (waybillPayment.FormNO == "DSCYF")
                        {
                            status = "待生成成本";
                        }
                        else if (waybillPayment.FormNO == "DSH")
                        {
                            status = "待审核";
                        }
                        else if (waybillPayment.FormNO == "DSCZD")
                        {
                            status = "待生成账单";
                        }
                        else if (waybillPayment.FormNO == "SYYS")
                        {
                            status = "所有应付";
                        }
                    }
                }

                string whereSql = " 1=1 ";
                // BegEndDate is expected as "start - end". Both halves are inserted as quoted
                // literals after their single quotes are doubled.
                if (!string.IsNullOrWhiteSpace(waybillPayment.BegEndDate))
                {
                    string[] BegEndDate = waybillPayment.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);

                    // The loading-date range applies only when there are no keywords, so a keyword
                    // search covers containers from any date.
                    if (string.IsNullOrWhiteSpace(waybillPayment.Keywords))
                    {
                        // DATEDIFF(dd, loading, start) <= 0 means loading on or after the start
                        // day, and DATEDIFF(dd, loading, end) >= 0 means on or before the end day,
                        // both compared in whole days.
                        whereSql += string.Format(" and DATEDIFF(dd,sc.FLOADINGDATE,'{0}')<=0 and DATEDIFF(dd,sc.FLOADINGDATE,'{1}')>=0 ", BegEndDate[0].Replace("'", "''"), BegEndDate[1].Replace("'", "''"));
                    }
                }

                if (!string.IsNullOrWhiteSpace(waybillPayment.Keywords))
                {
                    // Keywords arrive one per line; blank lines are dropped, and each entry is
                    // trimmed with its single quotes doubled.
                    string[] arr = waybillPayment.Keywords.Split('\n');
                    List<string> listKeywords = new List<string>();

                    foreach (var item in arr)
                    {
                        if (!string.IsNullOrWhiteSpace(item))
                        {
                            listKeywords.Add(item.Trim().Replace("'", "''"));
                        }
                    }

                    // Joined with commas here; the commas are then replaced by "','" below. For
                    // example, "C1\nC2" becomes "C1,C2", then "C1','C2", which gives in
                    // ('C1','C2').
                    string strKeywords = string.Join(",", listKeywords.ToArray());

                    // Exact matches on either the customer number or the container inside number;
                    // a keyword that itself contains a comma is split into two values.
                    whereSql += string.Format(
                            "and (t4.FNUMBER in ('{0}') or sc.FINSIDENO in ('{0}'))"
                        , strKeywords.Replace(",", "','"));
                }

                var wherePaymentSql = " ";
                if (!string.IsNullOrWhiteSpace(status))
                {
                    if (status == "待生成成本")
                    {
                        // Pending cost here checks only a zero or missing amount. Unlike the count
                        // query, it does not also require the payment to be off any statement.
                        whereSql += ("  and isnull(t14.FAMOUNT,0)=0  ");
                    }
                    else
                    {
                        var strAddWhereSql = "";
                        if (status == "待审核")
                        {
                            // Pending audit: the payment exists, is not on a statement, is
                            // unaudited and has a non-zero amount.
                            strAddWhereSql = string.Format("and isnull(t14.FAUDITSTATUS,0)=0 and isnull(t14.FAMOUNT,0)!=0");
                            whereSql += string.Format(" and isnull(t14.FId,0)>0 and isnull(t17.FId,0)=0 {0}", strAddWhereSql);
                        }
                        else if (status == "待生成账单")
                        {
                            // Pending statement: the same as pending audit, with audit status 1.
                            strAddWhereSql = string.Format("and isnull(t14.FAUDITSTATUS,0)=1 and isnull(t14.FAMOUNT,0)!=0");
                            whereSql += string.Format(" and isnull(t14.FId,0)>0 and isnull(t17.FId,0)=0 {0}", strAddWhereSql);
                        }
                        else if (status == "所有应付")
                        {

                            // The four PaymentStatus values repeat the conditions of the
                            // PaymentStatus CASE in the select below. Filtering by one of them
                            // therefore returns rows whose computed PaymentStatus equals it; any
                            // other value adds no sub-filter.
                            if (!string.IsNullOrWhiteSpace(waybillPayment.PaymentStatus))
                            {
                                switch (waybillPayment.PaymentStatus)
                                {
                                    case "已付款":
                                        // Paid: on a statement, with a write-off status that is
                                        // neither empty nor '未核销'.
                                        strAddWhereSql = @"and isnull( t17.FId, 0 ) > 0 and t14.FWriteoffStatus<> '' and t14.FWriteoffStatus<>'未核销'";
                                        break;
                                    case "未付款":
                                        // Unpaid: on a statement, with an empty, null or '未核销'
                                        // write-off status.
                                        strAddWhereSql = @"and isnull( t17.FId, 0 ) > 0 and (isnull(t14.FWriteoffStatus,'')= '' or t14.FWriteoffStatus='未核销')";
                                        break;
                                    case "已审核":
                                        // Audited: not on any statement, with audit status '1'.
                                        strAddWhereSql = @"and isnull( t17.FId, 0 ) = 0 and t14.FAUDITSTATUS= '1'";
                                        break;
                                    case "未审核":
                                        strAddWhereSql = @"and isnull( t17.FId, 0 ) = 0 and t14.FAUDITSTATUS<> '1'";
                                        break;
                                }
                            }
                            // All payables only requires a payment row to exist, plus whichever
                            // PaymentStatus condition was chosen.
                            whereSql += string.Format(" and isnull(t14.FId,0)>0 {0}", strAddWhereSql);
                        }
                    }
                }
                // The session company list and an explicit CompanyId are both ANDed in, so the
                // result is their intersection.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    whereSql += string.Format(" and sc.FCompanyId in ({0}) ", userSession.AllCompany);
                }
                if (StringHelper.ToLong(waybillPayment.CompanyId) > 0)
                {
                    whereSql += string.Format(" and sc.FCompanyId in ({0}) ", waybillPayment.CompanyId);
                }
                if (!string.IsNullOrWhiteSpace(waybillPayment.InsideNO))
                {
                    // Wrapped in % on the caller's model, so @InsideNO matches within the inside,
                    // external or lading number.
                    waybillPayment.InsideNO = "%" + waybillPayment.InsideNO + "%";
                    whereSql += string.Format("and (sc.FINSIDENO like @InsideNO or sc.FEXTERNALNO like @InsideNO or sc.FLadingNo like @InsideNO)", waybillPayment.InsideNO);
                }
                // Numeric ids are checked with ToLong > 0 before they are formatted into the SQL;
                // zero or unparsable values skip the filter.
                if (StringHelper.ToLong(waybillPayment.ServersId) > 0)
                {
                    whereSql += string.Format("  and t14.FSERVERSID = {0}", waybillPayment.ServersId);
                }
                if (StringHelper.ToLong(waybillPayment.CustomerId) > 0)
                {
                    // Matches the customer recorded on either the container's waybill or the
                    // container itself.
                    whereSql += string.Format("  and (sw.FCUSTOMERID = {0} or sc.FCUSTOMERID = {0}) ", waybillPayment.CustomerId);
                }
                if (!string.IsNullOrWhiteSpace(waybillPayment.Marks))
                {
                    whereSql += string.Format("  and sc.FMarks = @Marks ");
                }
                if (StringHelper.ToLong(waybillPayment.SalerId) > 0)
                {
                    // The salesperson comes from the container customer's FSALEERID through the bs
                    // join.
                    whereSql += string.Format("  and bs.FID = {0}", waybillPayment.SalerId);
                }
                if (StringHelper.ToLong(waybillPayment.PortId) > 0)
                {
                    whereSql += string.Format("  and sw.FPortId = {0}", waybillPayment.PortId);
                }
                if (StringHelper.ToLong(waybillPayment.STOCKID) > 0)
                {
                    whereSql += string.Format("  and sc.FStockId = {0}", waybillPayment.STOCKID);
                }

                // The expense-type filter is bound as @ExpenseTypeNumber against FExpenseTypeId,
                // and is applied only when a session is present.
                if (userSession != null && !string.IsNullOrWhiteSpace(waybillPayment.ExpenseTypeNumber))
                {
                    whereSql += string.Format(" and t14.FExpenseTypeId = @ExpenseTypeNumber ");
                }
                if (waybillPayment.CurrencyId > 0)
                {
                    // CurrencyId filters the waybill currency, which is taken from the container's
                    // YDYF receivables; PayCurrencyId filters the payment's own currency.
                    whereSql += string.Format(" and wbCurrency.FID = {0} ", waybillPayment.CurrencyId);
                }
                if (waybillPayment.PayCurrencyId > 0)
                {
                    whereSql += string.Format(" and t14.FCURRENCYID = {0} ", waybillPayment.PayCurrencyId);
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sqlSelect1 = "";
                    // DZD is rejected because this query returns container and payment rows, not
                    // statements.
                    if (!string.IsNullOrWhiteSpace(waybillPayment.FormNO) && waybillPayment.FormNO.ToUpper() == "DZD")
                    {
                        throw new Exception("查询类型异常");
                    }
                    
                    // Produces one row per container and payment. A container without payments
                    // still appears, with null payment columns, because every join starts from sc.
                    // The scw subquery collapses container-waybill rows, summing volume and weight
                    // and keeping the highest waybill id, so the waybill columns come from that
                    // single waybill. Results are ordered by loading date, newest first.
                    sqlSelect1 = string.Format("SELECT\r\n                                                      sw.FNUMBER Number," //运单号
                        + @"                                                      (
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
                                                        ) AS PaymentStatus,"
                        + @"                                                      t14.FID WaybillId,
                                                      sc.FMARKS Marks,
                                                      sw.FSTATUS Status," //运单状态
                        + @"                                                      t4.FNUMBER AS CustomerNumber,
                                                      t4.FNAME AS CustomerName,
                                                      sw.FCUSTOMERID CustomerId," //客户名称
                        + @"                                                        t14.FSERVERSID AS ServersId,
                                                        servers.FNUMBER AS ServersNumber,
                                                        servers.FNAME AS ServersName," //服务商
                        + @"                                                      scw.FVolume Volume, 
                                                      scw.FWeight Weight,
                                                      sw.FTrackNo as TrackNo," //运单号
                        + @"                                                      t14.FCONTAINERID ContainerId,
                                                      isnull( t14.FBASECURRENCYAMOUNT, 0 ) BaseCurrencyAmount,
                                                      isnull( t14.FEXCHANGERATE, 1 ) ExchangeRate,
                                                      0 BillingValue," //计费值
                        + @"                                                      sc.FINSIDENO InsideNO,
                                                      sc.FEXTERNALNO AS ExternalNO ,
                                                      sc.FLadingNo as LadingNo,
                                                      CONVERT ( nvarchar, sc.FLOADINGDATE, 23 ) LoadingDate,
                                                      CONVERT ( nvarchar, sc.FSTARTDATE, 23 ) as StartDate,
                                                      CONVERT ( nvarchar, sc.FESTIMATEDARRIVALDATE, 23 ) as EstimatedArrivalDate,
                                                      t14.FID PaymentId,
                                                      t4.FSCHEMEID SchemeId,
                                                        wbCurrency.FNAME WayBillCurrencyName,
                                                      sw.FCOMPANYID CompanyId,
                                                      sw.FPORTID PortId,
                                                      t14.FNUMBER PaymentNo,
                                                      t4.FCURRENCYID CustomerCurrencyId,
                                                      t5.FNAME CustomerCurrencyName,
                                                      t14.FAMOUNT Amount,
                                                      t14.FCURRENCYID CurrencyId,
                                                      t18.FNAME CurrencyName,
                                                      t15.FNAME ExpenseTypeName,
                                                      t14.FExpenseTypeId ExpenseTypeId,
                                                      CONVERT ( nvarchar, t14.FCREATEDATE, 20 ) CreateDate,
                                                      t14.FUnitPrice UnitPrice,
                                                      t14.FREMARKS PaymentRemarks,
                                                      FCHARGEQUANTITY ChargeQuantity,
                                                      sc.FId ContainerId,
                                                      bs.FNAME SalerName,
                                                      bs.FId SalerId
														FROM T_SAL_CONTAINER sc 
														left join T_AR_PAYMENT t14 on sc.FId=t14.FCONTAINERID
                                                LEFT JOIN T_BD_SERVERS servers ON t14.FSERVERSID= servers.FID
                                                left join T_BD_COMPANY bcp on sc.FCOMPANYID=bcp.FID
                                                left join (select FCONTAINERID,max(FWAYBILLID) FWaybillId,sum(FVOLUME) FVolume,sum(FWEIGHT) FWEIGHT  
														from  T_SAL_CONTAINER_W group by FCONTAINERID) scw on scw.FCONTAINERID=sc.FID
														left join T_SAL_WAYBILL sw on sw.FId=scw.FWaybillId 
														left join T_BD_CUSTOMER t4 on sc.FCUSTOMERID=t4.FID 
                                                left join T_BD_STAFF bs on bs.FID=t4.FSALEERID
                                                left join T_BD_CURRENCY t5 on t4.FCURRENCYID = t5.FID --币别
														 left join T_BD_CURRENCY t18 on t14.FCURRENCYID = t18.FID --币别
                                                left join T_BD_SUPPORTINFO t15 on t14.FExpenseTypeId=t15.FID --费用类型
                                                left join T_AR_STATEMENT_PAYMENT t16 on t16.FPAYMENTID=t14.FId --账单应付关联表
                                                left join T_AR_SERVICE_STATEMENT t17 on t17.FID=t16.FSTATEMENTID  --对账单
                                                LEFT JOIN (
                                                                SELECT
                                                                    inn_rece.FCONTAINERID,
                                                                    MAX ( inn_rece.FCURRENCYID ) FCURRENCYID 
                                                                FROM
                                                                    T_AR_RECEIVABLE inn_rece
                                                                    INNER JOIN T_BD_SUPPORTINFO inn_sup ON inn_sup.fid= inn_rece.FEXPENSETYPEID 
                                                                    AND inn_sup.FNUMBER= 'YDYF' 
                                                                GROUP BY
                                                                    inn_rece.FCONTAINERID 
                                                        ) wbCurrencyId ON wbCurrencyId.FCONTAINERID = sc.FID
                                                LEFT JOIN T_BD_CURRENCY wbCurrency ON wbCurrencyId.FCURRENCYID = wbCurrency.FID
														where {0}  -- and isnull( t14.FCONTAINERID,0)>0
														order by sc.FLOADINGDATE desc", whereSql, wherePaymentSql);
                    // Columns map by alias onto WaybillPaymentModel. The same model supplies
                    // @InsideNO, @Marks and @ExpenseTypeNumber, including the %-wrapped InsideNO
                    // set above.
                    list = conn.Query<WaybillPaymentModel>(sqlSelect1, waybillPayment).ToList();

                }
            }
            catch (Exception ex)
            {
                // Errors go back to the caller unchanged in type.
                throw ex;
            }
            return list;
        }

        /// <summary>
        /// 批量运费回退设置成本,拼柜
        /// </summary>
        public static bool BatchBackSetFreightByFCL(BatchWaybillVolumeModel batchWaybillVolumeModel, UserSession userSession)
        {
            // Stays false unless the delete commits; it is also logged as JsonData.
            var result = false;
            // A null model, a null IdList or an empty IdList is rejected before any work.
            if (batchWaybillVolumeModel == null || batchWaybillVolumeModel.IdList == null || batchWaybillVolumeModel.IdList.Count <= 0)
            {
                throw new Exception(string.Format("传入的参数不对，请传入收货单Id! "));
            }
            // Exactly one id is accepted, so the IN @Ids list below always holds a single
            // container FID.
            if (batchWaybillVolumeModel.IdList.Count > 1)
            {
                throw new Exception(string.Format("请选择单个发票回退! "));
            }
            System.Data.IDbTransaction tran = null;
            try
            {
                // The attempt and its parameters are logged before the database is touched.
                logger.Info(DateTime.Now + " 返回设置成本开始，操作人：" + StringUtils.JsonToString(userSession) + "参数：" + StringUtils.JsonToString(batchWaybillVolumeModel));
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    // The lookup, the statement check and the delete share this transaction; an
                    // exception before Commit leaves it uncommitted when the connection is
                    // disposed.
                    tran = conn.BeginTransaction();
                    // Lists each payment of the container with its statement link. A container
                    // without payments still yields one row, with null Id, Number and StatementId,
                    // because of the left joins.
                    string selectSql = "select t2.FID Id, t2.FNUMBER Number,t1.FId ContainerId,t3.FSTATEMENTID StatementId from T_SAL_CONTAINER t1 "
                        + @"                                                left join T_AR_PAYMENT t2 on t2.FCONTAINERID=t1.FID 
                                                left join T_AR_STATEMENT_PAYMENT t3 on t3.FPAYMENTID=t2.FID
                                                where t1.FID in @Ids";
                    // Dapper expands the @Ids list into separate IN parameters; the trailing true
                    // buffers every row into memory before ToList.
                    var payments = conn.Query<PaymentInfoModel>(selectSql, new { Ids = batchWaybillVolumeModel.IdList }, tran, true).ToList();
                    if (payments==null||payments.Count<=0)
                    {
                        // Reached when the id matches no container row at all.
                        throw new Exception($"未找到发票{string.Join("','", batchWaybillVolumeModel.IdList.ToArray())}");
                    }
                    // Collects the distinct numbers of payments whose StatementId is zero or more;
                    // any such payment blocks the rollback.
                    var nos = payments.Where(w => w.StatementId >= 0).Select(s => s.Number).Distinct().ToList();
                    if (nos != null && nos.Count > 0)
                    {
                        throw new Exception(string.Format("应付单{0}已经生成对账单，不可回退。", string.Join(",", nos.ToArray())));
                    }
                    
                    // GetValueOrDefault turns a null payment Id into 0, so a container with no
                    // payments produces "FID in (0)".
                    var paymentIds = payments.Select(s => s.Id.GetValueOrDefault()).Distinct().ToList();
                    // The ids are numeric values joined into the IN list, e.g. payments 12 and 15
                    // give "FID in (12,15)".
                    selectSql = string.Format("delete T_AR_PAYMENT where FID in ({0});", string.Join(",", paymentIds.ToArray()));
                    var count = conn.Execute(selectSql, transaction: tran);
                    
                    // Commit runs only after the lookup, the check and the delete have all
                    // succeeded.
                    tran.Commit();
                    // The log below uses the current tick count as BillId, and the container id
                    // appears only in Contents.
                    result = true;
                }
                //写入操作日志表
                CommonDALHelper.WriteOperateLog(
                    new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = DateTime.Now.Ticks,
                        TableName = "T_AR_PAYMENT",
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "批量返回设置成本",
                        Contents = string.Format("发票{0}批量返回设置成本", string.Join(",", batchWaybillVolumeModel.IdList.ToArray())),
                        JsonData = result ? "成功" : "失败",
                        Remarks = ""
                    }
                    );
            }
            catch (Exception ex)
            {
                // Validation and database errors go back to the caller.
                throw ex;
            }
            // True only when the delete was committed.
            return result;
        }
    }
}
