/*
 * Reads and changes receivable statements through Dapper on SQL Server, and computes a waybill's
 * billing quantity from its shipping channel. Two query methods build a WHERE clause as text, run
 * one large SELECT and map rows onto WaybillReceivableModel. The first lists a statement's
 * receivables that still have an open amount; the second lists waybill freight receivables
 * attached to statements. WithdrawStatement deletes a statement with its lines, bank rows and
 * linked receipts, and VerifyStatement moves statements between to-be-verified and verified; each
 * runs inside its own transaction and then writes an operation log. Every comma-separated
 * statement ID list passes through ToSafeStatementIds before it is placed in a SQL IN list.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.DAL.ToolClass;
using System.Data;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 应收账单管理的相关方法
    /// </summary>
    public partial class WayBillDALHelper
    {
        #region 网页端确认账
        /// <summary>
        /// 查询未核销账单应收款
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="waybillReceivable"></param>
        /// <returns></returns>
        public static List<WaybillReceivableModel> QueryUnverifiedWayBillReceivable(UserSession userSession, WaybillReceivableModel waybillReceivable)
        {
            List<WaybillReceivableModel> waybillReceivableList = new List<WaybillReceivableModel>();
            try
            {
                // " 1=1 " lets each optional filter be appended with a leading "and", whichever
                // filters apply.
                string whereSql = " 1=1 ";
                if (waybillReceivable != null && !string.IsNullOrWhiteSpace(waybillReceivable.StatementIds))
                {
                    // The isnull wrapper lets receivables with no statement link match when the
                    // list holds 0; because unparsable parts become 0, "12,abc" turns into "12,0"
                    // and also returns receivables not attached to any statement.
                    whereSql += $"  and isnull(t17.FId,0) in ({ToSafeStatementIds(waybillReceivable.StatementIds)})";
                }
                if (waybillReceivable != null && waybillReceivable.CustomerId.ToLong() > 0)
                {
                    // The customer filter applies only to a positive ID, and the number is written
                    // into the SQL text rather than bound as a parameter.
                    whereSql += $"  and t17.FCustomerId={waybillReceivable.CustomerId.ToLong()}";
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = "";
                    // Each row is one receivable (t14) joined to its statement line (t16) and
                    // statement (t17). Container numbers and loading date come from the
                    // receivable's own container when that value is non-empty; otherwise they come
                    // from tg1. Currency comes from the statement when its FISORIGINAL is 'R', and
                    // from the receivable otherwise. t19 totals the amounts of non-disabled
                    // write-off records whose source type is the receivable type. UnverifiedAmount
                    // is the statement line amount minus that total, for example 500 - 120 = 380.
                    strSql = $@"SELECT
                              t14.FID ReceivableId,
                              waybill.FNUMBER AS Number,
                              ( CASE WHEN isnull( sczg.FInsideNO, '' ) = '' THEN tg1.InsideNO ELSE sczg.FInsideNO END ) InsideNO,
                              ( CASE WHEN isnull( sczg.FExternalNO, '' ) = '' THEN tg1.ExternalNO ELSE sczg.FExternalNO END ) ExternalNO,
                              ( CASE WHEN isnull( sczg.FLoadingDate, '' ) = '' THEN tg1.LoadingDate ELSE CONVERT ( nvarchar, sczg.FLoadingDate, 23 ) END ) LoadingDate,
                              t15.FNAME ExpenseTypeName,
                              ( CASE WHEN t17.FISORIGINAL= 'R' THEN bc_bill.FNAME ELSE t5.FNAME END ) CurrencyName,
                              ( CASE WHEN t17.FISORIGINAL= 'R' THEN bc_bill.FNUMBER ELSE t5.FNUMBER END ) CurrencyNumber,
                              ( CASE WHEN t17.FISORIGINAL= 'R' THEN bc_bill.FSysmBOL ELSE t5.FSysmBOL END ) SysmBOL,
                              ( CASE WHEN t17.FISORIGINAL= 'R' THEN t17.FCURRENCYID ELSE t14.FCURRENCYID END ) CurrencyId,
                              t16.FAMOUNT Amount,
                              t19.FWRITEOFFAMOUNT WriteoffAmount,
                              0 CurrentVerificationAmount,
                              ( isnull( t16.FAMOUNT, 0 ) - isnull( t19.FWRITEOFFAMOUNT, 0 ) ) UnverifiedAmount 
                            FROM
                              T_AR_RECEIVABLE t14
                              LEFT JOIN T_SAL_WAYBILL waybill ON waybill.FID= t14.FWAYBILLID
                              LEFT JOIN T_SAL_CONTAINER sczg ON sczg.FID= t14.FCONTAINERID
                              LEFT JOIN T_BD_CURRENCY t5 ON t14.FCURRENCYID = t5.FID
                              LEFT JOIN T_BD_SUPPORTINFO t15 ON t14.FExpenseTypeId= t15.FID
                              LEFT JOIN T_AR_STATEMENTRECEIVABLE t16 ON t16.FRECEIVABLEID= t14.FId
                              LEFT JOIN T_AR_STATEMENT t17 ON t17.FID= t16.FSTATEMENTID
                              LEFT JOIN T_BD_CURRENCY bc_bill ON t17.FCURRENCYID = bc_bill.FID
                              LEFT JOIN ( SELECT FSRCID, SUM ( isnull( FWRITEOFFAMOUNT, 0 ) ) FWRITEOFFAMOUNT FROM T_AR_WRITEOFFRECORDS WHERE FSRCTYPE = '应收单' AND FDISABLESTATUS = 0 GROUP BY FSRCID ) t19 ON t19.FSRCID= t14.FId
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
                                    ',' + CONVERT ( VARCHAR, sc.FExternalNO ) 
                                  FROM
                                    T_SAL_CONTAINER_W scw
                                    LEFT JOIN T_SAL_CONTAINER sc ON sc.FID= scw.FCONTAINERID 
                                  WHERE
                                    a.FWAYBILLID = scw.FWAYBILLID 
                                  GROUP BY
                                    sc.FExternalNO FOR xml path ( '' ) 
                                  ),
                                  1,
                                  1,
                                  '' 
                                ) AS ExternalNO,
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
                                ) AS LoadingDate 
                              FROM
                                T_SAL_CONTAINER_W a 
                              GROUP BY
                                a.FWAYBILLID 
                              ) tg1 ON waybill.Fid= tg1.FWAYBILLID 
                                        where  {whereSql}  
                                          and isnull(t16.FAMOUNT,0) - isnull(t19.FWRITEOFFAMOUNT,0) <> 0
                                        order by t14.FId desc;";
                    // All filters are already written into the SQL text, which contains no @
                    // parameters.
                    waybillReceivableList = conn.Query<WaybillReceivableModel>(strSql, waybillReceivable).ToList();
                }
            }
            catch (Exception)
            {
                throw;
            }
            return waybillReceivableList;

        }

        /// <summary>
        /// Lists receivables that are both attached to a waybill and linked to a statement. It
        /// filters by a loading or delivery date range, by the generic search fields of the model
        /// and optionally by statement IDs, and returns one row per waybill, receivable and
        /// statement line combination.
        /// </summary>
        public static List<WaybillReceivableModel> QueryWayBillStatementFreight(UserSession userSession, WaybillReceivableModel waybillReceivable)
        {
            List<WaybillReceivableModel> waybillReceivableList = new List<WaybillReceivableModel>();
            try
            {
                // StatementIds is moved out of the model and set to null on the caller's object,
                // so it does not reach GetSearchFormate. It is added by hand as an IN list further
                // down.
                string statementIds = "";
                if (waybillReceivable != null && !string.IsNullOrWhiteSpace(waybillReceivable.StatementIds))
                {
                    statementIds = waybillReceivable.StatementIds;
                    waybillReceivable.StatementIds = null;
                }
                // The PKField and QueryField of the result decide which generic filter is appended
                // below.
                SearchFormateModel postSQLDataMdel = CommonFunctionHelper.GetSearchFormate<WaybillReceivableModel>(waybillReceivable);

                string whereSql = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(waybillReceivable.BegEndDate))
                {
                    // BegEndDate is expected as "begin - end", split on " - ". Single quotes are
                    // doubled so each part stays inside its SQL string literal.
                    string[] date = waybillReceivable.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    string begDate = date[0].Replace("'", "''");
                    string endDate = date[1].Replace("'", "''");
                    // DATEDIFF(dd,x,beg)<=0 means x falls on or after the begin day, and
                    // DATEDIFF(dd,x,end)>=0 means on or before the end day. A waybill matches when
                    // its loading date is in range, or when it has no loading date and its
                    // delivery date is in range.
                    whereSql += $@" and (DATEDIFF(dd,a.LoadingDate,'{begDate}')<=0 and DATEDIFF(dd,a.LoadingDate,'{endDate}')>=0 or 
                                                (DATEDIFF(dd,a.DeliveryDate,'{begDate}')<=0 and DATEDIFF(dd,a.DeliveryDate,'{endDate}')>=0 
                                                and isnull(a.LoadingDate,'')=''  ) )";
                }

                if (!string.IsNullOrWhiteSpace(postSQLDataMdel.PKField))
                {
                    // When a primary key is present, only @Id is used and QueryField is ignored.
                    // @Id is bound from the model's Id by the Query call.
                    whereSql += $" and a.Id=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(postSQLDataMdel.QueryField))
                {
                    // Every "and " gets an "a." prefix, and the first condition gets one from the
                    // concatenation. The "a." rewrite below then maps the property names to
                    // waybill columns, so "Number='X' and Status='Y'" ends as "t1.FNumber='X' and
                    // t1.FStatus='Y'".
                    postSQLDataMdel.QueryField = postSQLDataMdel.QueryField.Replace("and ", "and a.");
                    whereSql += " and a." + postSQLDataMdel.QueryField;
                }
                if (!string.IsNullOrWhiteSpace(statementIds))
                {
                    // In both branches a receivable and a statement link must exist. With IDs, the
                    // rows are also restricted to those statements.
                    whereSql += $"  and isnull(t14.FId,0)>0 and t17.FID in ({ToSafeStatementIds(statementIds)})";
                }
                else
                {
                    whereSql += $"  and isnull(t14.FId,0)>0 and isnull(t17.FId,0)>0";
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = "";
                    // A property name written as a.Name becomes column t1.FName, so a.LoadingDate
                    // becomes t1.FLoadingDate. The replacement is plain text over the whole
                    // clause, and it also covers the date-range conditions added above.
                    whereSql = whereSql.Replace("a.", "t1.F");
                    // Customer name is not a waybill column, so after the rewrite it is pointed at
                    // the customer table's name column.
                    whereSql = whereSql.Replace("t1.FCustomerName", "t4.FNAME");
                    // The waybill (t1) is joined to its lookup tables and then to receivables,
                    // statement lines and statements. Because every join is a LEFT JOIN, a waybill
                    // appears once per receivable line. InsideNo concatenates all of the waybill's
                    // container inside numbers without GROUP BY, so repeated numbers stay. Only
                    // waybills in the five listed statuses are returned, ordered by receivable
                    // customer, then newest storage date, then newest waybill ID.
                    strSql = $@"select t1.FId as Id, t1.FNUMBER as Number, t4.FNUMBER as CustomerNumber, t4.FNAME as CustomerName
                                    ,t1.FQTY as QTY,t1.FWEIGHT as Weight,t1.FCustomerId as CustomerId,t1.FShippingChannelId as ShippingChannelId
                                    --,t1.FGoodsNatureId,t1.FTRACKNO as TrackNo,t1.FBillRemarks BillRemarks,t1.FCUSTOMERVOLUME as CustomerVolume
									,t1.FVolume as Volume,t1.FGoodsName as GoodsName
                                    ,t3.FNUMBER  as ShippingMethodNumber,t3.FNAME as ShippingMethodName,t1.FSHIPPINGCHANNELID as ShippingMethodId
                                    ,t1.FRemarks as Remarks,t6.FNUMBER as ShippingChannelNumber,t6.FNAME as ShippingChannelName
                                    --,CONVERT(nvarchar,t1.FDELIVERYDATE,23) as DeliveryDate,t1.FCUSTNUMER as CustNumer,t1.FORDERTYPE AS OrderType,t4.F账期 账期
									,CONVERT(nvarchar,t1.FSTORAGEDATE,23) as StorageDate,t1.FCOMPANYID as CompanyId,t7.FCOMPANYNAME as CompanyName
									,t1.FMARKS as Marks,t1.FCreateDate as CreateDate,t1.FStatus as Status
                                    ,t1.FSALERID as SalerId,t8.FName as SalerName 
                                    ,t12.FName PortName,t12.FNUMBER PortNumber,t1.FSTOCKID STOCKID,t9.FNAME STOCKNAME,t6.FBillingMethod BillingMethod
                                    ,t14.FNUMBER ReceivableNo,t14.FID ReceivableId,t14.FWriteoffStatus WriteoffStatus,t14.FAMOUNT Amount
                                    ,t14.FAUDITSTATUS AuditStatus,t14.FREMARKS ReceivableRemarks,t14.FCHARGEQUANTITY ChargeQuantity
									,t14.FCURRENCYID CurrencyId,t5.FNAME CurrencyName,t5.FNUMBER CurrencyNumber,t5.FSysmBOL SysmBOL
									,t4.FCURRENCYID CustomerCurrencyId,t2.FNAME CustomerCurrencyName,t2.FNUMBER CustomerCurrencyNumber,t2.FSysmBOL CustomerSysmBOL 
                                    ,t15.FNAME ExpenseTypeName,t15.FNUMBER ExpenseTypeNumber,t17.FNUMBER StatementNumber,t17.FAccountPeriod AccountPeriod
                                    ,t14.FUNITPRICE UnitPrice,t14.FCHARGEUNIT ChargeUnit,--t18.FNAME ChargeUnitName,,CONVERT(nvarchar,sc.FLoadingDate,23) LoadingDate
                                     STUFF((
                                                     SELECT ',' + sc.FINSIDENO
                                                     FROM T_SAL_CONTAINER_W scw
                                                     LEFT JOIN T_SAL_CONTAINER sc ON sc.FID = scw.FCONTAINERID
                                                     WHERE scw.FWAYBILLID = t1.FID
                                                     FOR XML PATH('')
                                                 ), 1, 1, '') AS InsideNo 
                                    from T_SAL_WAYBILL t1 
                                    left join T_BD_SUPPORTINFO t3 on t1.FSHIPPINGCHANNELID=t3.FID
                                    left join T_BD_CUSTOMER t4 on t1.FCUSTOMERID=t4.FID 
                                    left join T_BD_CURRENCY t2 on t4.FCURRENCYID = t2.FID
                                    left join T_BD_SHIPPINGCHANNELENTRY t6 on t1.FShippingChannelId=t6.FID
                                    left join T_BD_COMPANY t7 on t1.FCOMPANYID=t7.FID
                                    left join T_BD_STAFF t8 on t1.FSALERID=t8.FID
                                    left join T_BD_WAREHOUSE t9 on t1.FSTOCKID=t9.FID
                                    left join T_BD_SUPPORTINFO t12 on t1.FPortId=t12.FID
									--left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=t1.FID
									--left join T_SAL_CONTAINER sc on sc.FID=scw.FCONTAINERID
                                    left join T_SAL_WAYBILL_STATISTICS t13 on t1.FID=t13.FWAYBILLID
                                    left join T_SAL_CONTAINER t11 on t11.FID=t13.FCONTAINERID_MAX
                                    left join T_AR_RECEIVABLE t14 on t1.FID=t14.FWAYBILLID
                                    left join T_BD_CURRENCY t5 on t14.FCURRENCYID = t5.FID
                                    left join T_BD_SUPPORTINFO t15 on t14.FExpenseTypeId=t15.FID
                                    left join T_AR_STATEMENTRECEIVABLE t16 on t16.FRECEIVABLEID=t14.FId
                                    left join T_AR_STATEMENT t17 on t17.FID=t16.FSTATEMENTID
                                    --left join T_BD_SUPPORTINFO t18 on t14.FCHARGEUNIT=t18.FID
                                    where  {whereSql}  and t1.FStatus in ('待出货','部分出货','已出库','待转大包','已转大包')
                                    order by t14.FCUSTOMERID, t1.FSTORAGEDATE desc, t1.FId desc;";
                    // The model is passed as the parameter object, which supplies @Id when the
                    // primary-key filter was added.
                    waybillReceivableList = conn.Query<WaybillReceivableModel>(strSql, waybillReceivable).ToList();
                }
            }
            catch (Exception)
            {
                throw;
            }
            return waybillReceivableList;
        }
        /// <summary>
        /// 撤回对账单
        /// </summary>
        /// <param name="waybillReceivableDetails"></param>
        /// <returns></returns>
        public static bool WithdrawStatement(WaybillReceivableDetails waybillReceivableDetails, UserSession userSession)
        {
            bool result = false;
            try
            {
                IDbTransaction idbTransaction = null;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = "";
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    idbTransaction = conn.BeginTransaction();
                    // The status is read only for a statement that has at least one receivable
                    // line. A statement without lines yields null and is deleted without a status
                    // check.
                    strSql = $@"select a.FSTATUS Status  from  T_AR_STATEMENT a left join T_AR_STATEMENTRECEIVABLE b on a.FId=b.FSTATEMENTID
                                          where a.FID = @Id and isnull(b.FRECEIVABLEID,0)>0 ";
                    var res = conn.Query<string>(strSql, new { Id = waybillReceivableDetails.StatementId }, idbTransaction).FirstOrDefault();
                    // A statement whose status is Complete or Portion is refused, and the
                    // exception is thrown before anything is deleted or committed.
                    if (!string.IsNullOrWhiteSpace(res) && (res == WriteOffStatus.Complete || res == WriteOffStatus.Portion))
                    {
                        throw new Exception("未关联收款单的对账单才可以");
                    }
                    strSql = $@"delete T_AR_STATEMENT where FID=@Id;delete T_AR_STATEMENTRECEIVABLE where FSTATEMENTID=@Id; 
                            delete T_AR_STATEMENT_BANK where FSTATEMENTID=@Id;";
                    //删除收款单
                    var rList = conn.Query<ReceiptModel>($@"
                                       select  a.Id,b.FID as AccountId  from V_AR_Receipt  a
                                       left join T_AR_RECEIVABLE_R b on b.FRECEIPTID=a.Id
                                       where a.Id in (select FRECEIPTID from T_AR_RECEIVABLE_R a left join T_AR_STATEMENTRECEIVABLE b 
                                       on a.FRECEIVABLEID=b.FRECEIVABLEID where FSTATEMENTID=@Id)
                                       ", new { Id = waybillReceivableDetails.StatementId }, idbTransaction).ToList();
                    foreach (var item in rList)
                    {
                        // One receipt delete and one receivable-receipt link delete are appended
                        // per row found, with the IDs written into the SQL text as quoted
                        // literals.
                        strSql += $"delete T_AR_Receipt where FID='{item.Id}';delete T_AR_RECEIVABLE_R where FID='{item.AccountId}';";
                    }
                    // All deletes run as one batch. flag is the total number of affected rows, so
                    // withdrawal counts as successful when any row was removed. An exception
                    // before Commit leaves nothing committed.
                    int flag = conn.Execute(strSql, new { Id = waybillReceivableDetails.StatementId }, idbTransaction);
                    idbTransaction.Commit();
                    result = flag > 0 ? true : false;
                }
                // The log is written only when no exception occurred. It records 成功 or 失败 from
                // result.
                CommonDALHelper.WriteOperateLog(new OperationLogModel
                {
                    UserId = userSession.UserId,
                    BillId = waybillReceivableDetails.StatementId,
                    TableName = "T_AR_STATEMENT",
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = "撤回对账单",
                    Contents = $"撤回对账单{waybillReceivableDetails.StatementNumber}",
                    JsonData = result == true ? "成功" : "失败",
                    Remarks = ""
                });
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }
        /// <summary>
        /// 确认账
        /// </summary>
        /// <param name="waybillReceivable"></param>
        /// <returns></returns>
        public static bool VerifyStatement(WaybillReceivableModel waybillReceivable, UserSession userSession)
        {
            bool result = false;
            try
            {
                if (waybillReceivable == null)
                {
                    throw new Exception("请传入需要处理的数据");
                }
                if (string.IsNullOrWhiteSpace(waybillReceivable.StatementIds))
                {
                    throw new Exception("请传入需要处理的对账单Id");
                }
                string oper = "";
                // For a Status other than the two handled below, oper stays empty, neither check
                // runs, and the update still writes that value.
                if (string.IsNullOrWhiteSpace(waybillReceivable.Status))
                {
                    throw new Exception("请传入需要做的操作");
                }
                if (waybillReceivable.Status == WriteOffStatus.Verified)
                {
                    oper = "确认";
                }
                else if (waybillReceivable.Status == WriteOffStatus.ToBeVerified)
                {
                    oper = "退回待确认";
                }
                IDbTransaction idbTransaction = null;
                logger.Info(DateTime.Now.ToString() + $" 对账单{oper}" + "参数：" + StringUtils.JsonToString(waybillReceivable));
                // The IDs are normalized once, and the same text is used in both the status query
                // and the update.
                string statementIds = ToSafeStatementIds(waybillReceivable.StatementIds);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = "";
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    idbTransaction = conn.BeginTransaction();
                    //待确认或已确认的账单才可以
                    strSql = $@"select distinct a.FSTATUS Status  from  T_AR_STATEMENT a left join T_AR_STATEMENTRECEIVABLE b on a.FId=b.FSTATEMENTID
                                          where a.FID in ({statementIds}) and isnull(b.FRECEIVABLEID,0)>0 ";
                    var statusList = conn.Query<string>(strSql, null, idbTransaction).ToList();
                    if (oper == "确认")
                    {
                        // Confirming needs exactly one distinct status, and it must be
                        // ToBeVerified. The statuses {ToBeVerified, Verified} give a count of 2
                        // and are rejected; an empty list fails the Contains test and is also
                        // rejected.
                        if (statusList != null && (statusList.Count > 1 || !statusList.Contains(WriteOffStatus.ToBeVerified)))
                        {
                            throw new Exception("待确认的对账单才能确认账单");
                        }
                    }
                    else if (oper == "退回待确认")
                    {
                        // Sending back needs every status found to be Verified, by the same
                        // single-status rule as confirming.
                        if (statusList == null || (statusList != null && (statusList.Count > 1 || !statusList.Contains(WriteOffStatus.Verified))))
                        {
                            throw new Exception("已确认的对账单才能退回待确认");
                        }
                    }

                    // Every listed statement is updated, including any that has no receivable
                    // lines. The new status and modifier are bound as parameters, and the modify
                    // date comes from the database clock.
                    strSql = $"Update T_AR_STATEMENT set FSTATUS=@Verified,FMODIFIERID=@UserId,FMODIFYDATE=getDate() where FID in ({statementIds})";
                    int flag = conn.Execute(strSql, new { Verified = waybillReceivable.Status, UserId = userSession.UserId }, idbTransaction);
                    idbTransaction.Commit();
                    // Success means at least one statement row was updated.
                    result = flag > 0 ? true : false;
                }
                CommonDALHelper.WriteOperateLog(new OperationLogModel
                {
                    UserId = userSession.UserId,
                    BillId = userSession.UserId,
                    TableName = "T_AR_STATEMENT",
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = $"对账单{oper}",
                    Contents = $"对账单{waybillReceivable.StatementNumber}" + oper,
                    JsonData = result == true ? "成功" : "失败",
                    Remarks = ""
                });
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }

        /// <summary>
        /// 将逗号分隔的对账单Id转换为纯数字列表
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        private static string ToSafeStatementIds(string ids)
        {
            if (string.IsNullOrWhiteSpace(ids))
                return ids;
            return string.Join(",", ids.Split(',')
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => long.TryParse(s.Trim(), out long id) ? id : 0L));
        }
        #endregion
        #region
        /// <summary>
        /// 计算运单计费数量
        /// </summary>
        /// <param name="wayBillModel">运单</param>
        /// <param name="oUserSession"></param>
        /// <returns></returns>
        public static decimal CalWaybillBillingValueFromChannel(WayBillModel wayBillModel, UserSession oUserSession)
        {
            var decValue = default(decimal);
            ShippingChannelModel channelModel = CommonDALHelper.QueryShippingChannelDetail(wayBillModel.ShippingChannelId.ToStr(""));
            if (channelModel == null)
            {
                throw new Exception("请选择渠道");
            }
            // CalRadio is the divisor in both formulas below, so a channel without a ratio is
            // rejected.
            if (channelModel.CalRadio == 0)
            {
                throw new Exception("该渠道未设置体积系数");
            }
            string[] gs = new string[] { "melbenia", "taltefen", "alrania" };
            // For the three listed login company codes, the channel ratio is replaced by
            // CalWaybillBillingCalRadio converted with ToInt32. The zero check above runs before
            // this replacement.
            if (gs.Contains(oUserSession.LoginCompany))
            {
                channelModel.CalRadio = CalWaybillBillingCalRadio(wayBillModel, oUserSession).ToInt32();
            }

            if (channelModel.BillingMethod == 1)
            {
                // With billing method 1, weight divided by the ratio is compared with volume. For
                // weight 500 and ratio 200 the result is 2.5; against volume 3 the result is 3.
                decValue = Math.Max((wayBillModel.Weight.ToDecimal() / channelModel.CalRadio.ToDecimal()), wayBillModel.Volume.ToDecimal());
            }
            else
            {
                // For any other billing method, volume times 1,000,000 divided by the ratio is
                // compared with weight. For volume 0.5 and ratio 6000 the result is 83.33; against
                // weight 60 the result is 83.33.
                decValue = Math.Max(wayBillModel.Volume.ToDecimal() * 1000000 / channelModel.CalRadio.ToDecimal(), wayBillModel.Weight.ToDecimal());
            }
            // For one login company code, a result below the channel's MinVolume is raised to that
            // minimum.
            if (oUserSession.LoginCompany == "alrania")
            {
                if (decValue < channelModel.MinVolume)
                {
                    decValue = channelModel.MinVolume.ToDecimal();
                }
            }
            return decValue;
        }

        #endregion

    }
}
