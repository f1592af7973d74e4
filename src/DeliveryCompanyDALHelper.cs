/*
 * Data-access layer for delivery-company accounting and last-mile delivery notices, built on
 * Dapper over SQL Server. Receipts paid by a delivery company are added, edited, audited and
 * cancelled. Audited, uncancelled receipts minus active write-off records give the company
 * balance, which manual write-offs consume against unpaid waybills and reverse write-offs restore.
 * Delivery notices are imported from spreadsheets, then move through check-in, shelving, check-out
 * and batch status updates, each followed by operation-log entries. Selected status transitions
 * call AddTrack, which writes an internal waybill track or posts a JSON tracking event to an HTTP
 * endpoint held in the static fields.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Data;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using Console = System.Console;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// All members are static, so the class keeps no state between calls apart from the logger and
    /// the configuration values read when the type is initialized; each method opens and disposes
    /// its own connection.
    /// </summary>
    public class DeliveryCompanyDALHelper
    {
        /// <summary>
        /// Used by the de-audit and reverse write-off paths to record the serialized request on
        /// success and, for de-audit, also on failure before the exception is rethrown.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");
        /// <summary>
        /// Tracking endpoints and key are read from configuration once, when the type is first
        /// used. url is the target of PustTrackEvents, curl is the target of
        /// PustContainerTrackEvents, and apiKey is sent as the API-Key header by both, so
        /// configuration changes made after that point are not seen here.
        /// </summary>
        static string url = ConfigHelper.GetConfigValue(Model.ConfigKey.WaybillTrackUrl);
        static string curl = ConfigHelper.GetConfigValue(Model.ConfigKey.ContainerTrackUrl);
        static string apiKey = ConfigHelper.GetConfigValue(Model.ConfigKey.TrackKey);
        #region 派送公司收款记录
        /// <summary>
        /// 新增派送公司收款记录
        /// </summary>
        /// <param name="receiptDeliveryModel"></param>
        /// <returns></returns>
        public static bool AddReceiptDelivery(ReceiptDeliveryModel receiptDeliveryModel)
        {
            // Validates company and amount, checks that the chosen currency is the company's own,
            // then inserts the receipt inside a transaction. The flag turns true only after
            // commit; every failure path throws instead of returning false, so callers see either
            // true or an exception.
            bool result = false;
            IDbTransaction tran = null;
            try
            {
                // DeliveryId is nullable: null, zero and negative ids are all rejected before any
                // database work starts.
                if (receiptDeliveryModel.DeliveryId == null || receiptDeliveryModel.DeliveryId <= 0)
                {
                    throw new Exception("新增派送公司收款记录派送公司必须选择！");
                }
                // Only null and an amount of exactly zero are rejected here; any other value,
                // including a negative one, continues to the currency check.
                if (receiptDeliveryModel.Amount == null || receiptDeliveryModel.Amount == 0)
                {
                    throw new Exception("新增收款记录金额必须填并且大于零！");
                }
                // The generic helper turns the model's populated properties into the column list
                // and VALUES clause used by the insert below; a null result means there is nothing
                // to insert.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<ReceiptDeliveryModel>(receiptDeliveryModel);
                if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Empty;
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // The transaction starts before the currency lookup so that lookup and insert
                    // share one connection and transaction; an exception thrown in between leaves
                    // it uncommitted, and disposing the connection rolls it back.
                    tran = conn.BeginTransaction();
                    sql = string.Format(@"select FCurrencyId from T_BD_Company where FId=@DeliveryId");
                    // QueryFirstOrDefault<long> yields 0 when the company row is missing, so an
                    // unknown DeliveryId fails the comparison unless CurrencyId is also 0.
                    // Example: company currency 3 with model currency 5 throws; 3 with 3 proceeds
                    // to the insert.
                    long CompanyCurrencyId = conn.QueryFirstOrDefault<long>(sql, new { DeliveryId = receiptDeliveryModel.DeliveryId }, tran);
                    if (CompanyCurrencyId != receiptDeliveryModel.CurrencyId)
                    {
                        throw new Exception("选择币别与派送公司币别不同请确认！");
                    }
                    // Dapper binds each @Name in the generated VALUES clause from the same-named
                    // property of receiptDeliveryModel; SCOPE_IDENTITY returns the identity
                    // created by this insert in this scope.
                    sql = string.Format(@"insert T_AR_RECEIPT_DELIVERY {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);


                    int FId = conn.QueryFirstOrDefault<int>(sql, receiptDeliveryModel, tran);
                    tran.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Partial update of a receipt: only properties set on the model become SET clauses, and
        /// the row is located through the primary-key clause produced by the helper. Editing is
        /// refused while the stored record is audited, unless the model itself carries an
        /// AuditStatus value.
        /// </summary>
        public static bool ModifyReceiptDelivery(ReceiptDeliveryModel receiptDeliveryModel)
        {
            bool result = false;
            IDbTransaction tran = null;
            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<ReceiptDeliveryModel>(receiptDeliveryModel);
                if (searchFormateModel == null) throw new Exception("更新内容不能为空！");
                // Without a primary-key clause the UPDATE would have no WHERE target, so the call
                // is refused before a connection is opened.
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField)) throw new Exception("更新时不能没有主键！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();
                    
                    // The currency check runs only when both ids are supplied and positive; an
                    // edit that sets neither, or only one of them, skips it and the stored pairing
                    // is not rechecked.
                    if (receiptDeliveryModel.CurrencyId != null && receiptDeliveryModel.CurrencyId > 0 && receiptDeliveryModel.DeliveryId != null && receiptDeliveryModel.DeliveryId > 0)
                    {
                        string sql111 = string.Format(@"select FCurrencyId from T_BD_Company where FId=@DeliveryId");
                        long CompanyCurrencyId = conn.QueryFirstOrDefault<long>(sql111, new { DeliveryId = receiptDeliveryModel.DeliveryId }, tran);
                        if (CompanyCurrencyId != receiptDeliveryModel.CurrencyId)
                        {
                            throw new Exception("选择币别与客户币别不同请确认！");
                        }
                    }
                   
                    string sql = "";
                    // A null AuditStatus marks an ordinary edit, which must not touch an audited
                    // record; when AuditStatus is present the lock check is skipped and the update
                    // goes through whatever the stored state is.
                    if (receiptDeliveryModel.AuditStatus == null)
                    {
                        // FAuditStatus='1' is the audited state that CancelReceiptDelivery and the
                        // balance query also test; a returned id above 0 means the record exists
                        // and is audited.
                        sql = string.Format(@"select FID as Id from T_AR_RECEIPT_DELIVERY where FId=@Id and FAuditStatus='1';");
                        long FId = conn.QueryFirstOrDefault<long>(sql, new { Id = receiptDeliveryModel.Id }, tran);
                        if (FId > 0)
                        {
                            throw new Exception("收款记录已审核不可修改，请反审核后再修改！！");
                        }
                    }
                    sql = string.Format(@"Update T_AR_RECEIPT_DELIVERY set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                    // The affected-row count is not examined, so a primary key that matches no row
                    // still commits and returns true.
                    int countNum = conn.Execute(sql, receiptDeliveryModel, tran);

                    tran.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;

        }

        
        /// <summary>
        /// 查询派送公司收款记录
        /// </summary>
        /// <param name="receiptDeliveryModel"></param>
        /// <returns></returns>
        public static List<ReceiptDeliveryModel> QueryReceiptDelivery(UserSession userSession, ReceiptDeliveryModel receiptDeliveryModel)
        {
            // Builds a WHERE clause from the model in stages: amount range, generic field filters
            // or the primary key, keyword search, date range and the default status filter. With
            // platform "count" it returns one model carrying count SQL instead of querying;
            // otherwise it reads matching rows from the receipt view, newest Id first.
            List<ReceiptDeliveryModel> list = new List<ReceiptDeliveryModel>();
            try
            {
                string defStatus = "";
                string condition = @" 1=1 ";
                // AmountRange is "low-high" split on '-', parsed with invariant culture;
                // "100-250.5" adds Amount>=100 and Amount<=250.5. A value without a dash adds
                // nothing. The property is cleared afterwards so the generic helper does not also
                // turn it into an equality filter.
                if (!string.IsNullOrWhiteSpace(receiptDeliveryModel.AmountRange))
                {
                    List<string> amountRanges = receiptDeliveryModel.AmountRange.Split('-').ToList();
                    if (amountRanges.Count > 1)
                        condition += string.Format(CultureInfo.InvariantCulture, " and Amount>={0} and Amount<={1} ",
                            Convert.ToDecimal(amountRanges[0], CultureInfo.InvariantCulture), Convert.ToDecimal(amountRanges[1], CultureInfo.InvariantCulture));
                    receiptDeliveryModel.AmountRange = null;
                }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<ReceiptDeliveryModel>(receiptDeliveryModel);
                // When the primary key is set, only Id=@Id is added and every other generic field
                // filter is ignored; otherwise the helper's QueryField conditions are appended.
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    condition += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    condition += " and " + searchFormateModel.QueryField;
                #region 处理查询框内的查询条件
                // Keywords is wrapped in % on the model itself, so the condition appended by the
                // keyword helper, chosen by FormNO, can bind @Keywords as a LIKE pattern when the
                // model is passed as parameters below.
                if (!string.IsNullOrWhiteSpace(receiptDeliveryModel.Keywords))
                {
                    receiptDeliveryModel.Keywords = string.Format("%{0}%", receiptDeliveryModel.Keywords);
                    CommonFunctionDALHelper.GetKeywordsSearchCondition(receiptDeliveryModel.FormNO, ref condition);

                }
                #endregion
                #region 处理时间选项
                // BegEndDate must be "start - end" with spaces around the dash; without that
                // separator dates[1] is out of range and the call throws. Both days are inclusive:
                // DATEDIFF(dd,PaidDate,start)<=0 keeps rows on or after start,
                // DATEDIFF(dd,PaidDate,end)>=0 keeps rows on or before end. Single quotes are
                // doubled before the values enter the SQL text.
                if (!string.IsNullOrWhiteSpace(receiptDeliveryModel.BegEndDate))
                {

                    string[] dates = receiptDeliveryModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    condition += string.Format(" and DATEDIFF(dd,PaidDate,'{0}')<=0 and DATEDIFF(dd,PaidDate,'{1}')>=0 ", dates[0].Replace("'", "''"), dates[1].Replace("'", "''"));
                }
                #endregion
                CommonFunctionDALHelper.GetDefaultProcessStatus(receiptDeliveryModel.FormNO, ref condition);
                // Count mode returns SQL instead of data: the model's platform field holds a
                // SELECT that yields FormNO as FormNumber and a row count for the same condition,
                // with the status placeholders replaced by literals so the string needs no
                // parameters.
                if (receiptDeliveryModel.platform == "count")
                {
                    ReceiptDeliveryModel model = new ReceiptDeliveryModel();
                    model.platform = string.Format(@"select '{1}' as FormNumber, count(1) as CountStatus from V_AR_RECEIPT_DELIVERY  where {0} "
                        , condition, receiptDeliveryModel.FormNO?.Replace("'", "''"));
                    model.platform = BindCountStatus(model.platform, receiptDeliveryModel.CancelStatus, receiptDeliveryModel.AuditStatus);

                    list.Add(model);
                    return list;
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {


                    string sql = string.Format(@"select Id,DeliveryId,DeliveryNumber,DeliveryName,CurrencyId,CurrencyName,SysmBOL
                                                    ,Amount,Number,FileName,Remarks,Status,CancelStatus,PaidDate,AuditStatus
                                                    ,AccountName,AccountId  
                                                    from V_AR_RECEIPT_DELIVERY a	
                                                                where  {0}   order by Id desc;", condition);

                    // The whole model is the parameter object, so @Id, @Keywords and any
                    // placeholders produced by the helper bind from its properties.
                    list = conn.Query<ReceiptDeliveryModel>(sql, receiptDeliveryModel).ToList();

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }

        private static string BindCountStatus(string sql, string cancelStatus, string auditStatus)
        {
            return Regex.Replace(sql, @"'(?:[^']|'')*'|@(CancelStatus|AuditStatus)", m =>
            {
                if (!m.Groups[1].Success) return m.Value;
                string value = m.Groups[1].Value == "CancelStatus" ? cancelStatus : auditStatus;
                return value == null ? string.Empty : "'" + value.Replace("'", "''") + "'";
            });
        }
        #endregion

        /// <summary>
        /// 收款记录作废
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool CancelReceiptDelivery(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            // Cancels a batch of receipts only when none of them is audited; a single audited id
            // blocks the whole batch.
            bool result = false;
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Dapper expands "in @Ids" into one parameter per element of IdCollection and
                    // opens and closes the connection itself. That connection is disposed before
                    // the cancel helper runs, so the audit check and the cancellation use separate
                    // connections.
                    string sql = string.Format(@"select FID as Id from T_AR_RECEIPT_DELIVERY where FId in @Ids and FAuditStatus=1;");
                    List<string> existIds = conn.Query<string>(sql, new { Ids = forbiddenModel.IdCollection }).ToList();
                    if (existIds != null && existIds.Count > 0)
                    {
                        throw new Exception("选择的收款记录有已审核的不可作废，请反审核后再作废！！");
                    }
                }
                // The cancellation of the rows themselves is delegated to the shared cancel
                // helper, given the receipt table name.
                result = CommonFunctionDALHelper.Cancel(userSession, DBTableName.ReceiptDelivery, forbiddenModel);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 收款记录审核
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="receiptDeliveryModel"></param>
        /// <returns></returns>
        public static bool AuditReceiptDelivery(UserSession userSession, ReceiptDeliveryModel receiptDeliveryModel)
        {
            // Audits a receipt by applying the model's populated fields through the generic
            // update; the method does not set any audit status itself, so the caller's model must
            // carry it.
            bool result = false;
            IDbTransaction tran = null;
            bool isContainKPI = false;

            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<ReceiptDeliveryModel>(receiptDeliveryModel);
                if (searchFormateModel == null) throw new Exception("审核内容不能为空！");
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField)) throw new Exception("审核时不能没有主键！");


                // The existence check goes through QueryReceiptDelivery with only Id set, which
                // takes the primary-key branch there and also applies its default process-status
                // condition; a record filtered out by that condition counts as missing here.
                ReceiptDeliveryModel receiptDeliveryModel1 = QueryReceiptDelivery(userSession, new ReceiptDeliveryModel { Id = receiptDeliveryModel.Id }).FirstOrDefault();
                if (receiptDeliveryModel1 == null)
                {
                    throw new Exception("所选充值记录已经不存在！");
                }


                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();
                    string sql = "";

                    sql = string.Format(@"Update T_AR_RECEIPT_DELIVERY set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                    // The row count is ignored and the transaction holds only this statement, so
                    // success means only that the UPDATE raised no error.
                    int countNum = conn.Execute(sql, receiptDeliveryModel, tran);
                    tran.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 收款记录反审核
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="receiptDeliveryModel"></param>
        /// <returns></returns>
        public static bool DeAuditReceiptDelivery(UserSession userSession, ReceiptDeliveryModel receiptDeliveryModel)
        {
            // De-audit follows the same path as audit, with an extra requirement that the model
            // names its delivery company, and logs the serialized model on both success and
            // failure.
            bool result = false;
            IDbTransaction tran = null;


            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<ReceiptDeliveryModel>(receiptDeliveryModel);
                if (searchFormateModel == null) throw new Exception("反审核内容不能为空！");
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField)) throw new Exception("反审核时不能没有主键！");
                ReceiptDeliveryModel receiptDeliveryModel1 = QueryReceiptDelivery(userSession, new ReceiptDeliveryModel { Id = receiptDeliveryModel.Id }).FirstOrDefault();
                if (receiptDeliveryModel1 == null)
                {
                    throw new Exception("所选充值记录已经不存在！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();
                    // This check runs after the transaction has started; throwing here leaves it
                    // uncommitted, and disposing the connection rolls it back.
                    if (receiptDeliveryModel.DeliveryId == null || receiptDeliveryModel.DeliveryId <= 0)
                    {
                        throw new Exception("反审核的派送公司收款记录不能没有关联派送公司！");
                    }
                    string sql = "";
                    
                    sql = string.Format(@"Update T_AR_RECEIPT_DELIVERY set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                    int countNum = conn.Execute(sql, receiptDeliveryModel, tran);
                    // The success entry is written before Commit, so a failing commit produces
                    // both this entry and the failure entry in the catch block.
                    logger.Info("返审核充值记录成功!充值记录信息：" + JsonConvert.SerializeObject(receiptDeliveryModel));

                    tran.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // Logs the request model before rethrowing, whether the failure came from
                // validation, the existence lookup or the database.
                logger.Error("反审核记录失败：" + JsonConvert.SerializeObject(receiptDeliveryModel));
                throw ex;
            }
            return result;
        }
        #region  待核销派送公司运单
        /// <summary>
        /// 核销--查询派送公司余额
        /// </summary>
        /// <param name="deliveryBalanceModel"></param>
        /// <returns></returns>
        public static List<DeliveryBalanceModel> QueryDeliveryBalance(DeliveryBalanceModel deliveryBalanceModel)
        {
            // Returns one row per delivery company, or every company when Id is blank, with its
            // currency and available balance.
            List<DeliveryBalanceModel> list = new List<DeliveryBalanceModel>();
            try
            {
                // A null model is rejected, but a blank Id is accepted and lists all companies.
                if (deliveryBalanceModel == null)
                {
                    throw new Exception("查询余额必须传入派送公司Id");
                }
                string condition = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(deliveryBalanceModel.Id))
                {
                    condition += string.Format(" and t2.FID=@Id");
                }


                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Balance is the sum of receipts in the company's own currency that are
                    // uncancelled (FCANCELSTATUS=0) and audited (FAUDITSTATUS=1), minus write-off
                    // records in that currency that are not disabled; ISNULL turns a missing sum
                    // into 0. Example: audited receipts 500 and 300, an unaudited 200 and active
                    // write-offs 350 give 500+300-350=450. The inner join with the currency table
                    // drops companies whose currency row is missing.
                    string sql = string.Format(@"select t2.FID as Id, t2.FCompanyName as CompanyName
                                    ,t2.FCURRENCYID as CurrencyId,t3.FNAME as CurrencyName,t3.FNUMBER as CurrencyNumber,t3.FSYSMBOL as SysmBOL
                                    ,ISNULL((select SUM(re.FAMOUNT) from T_AR_RECEIPT_DELIVERY re where re.FDELIVERYID=t2.FID and re.FCURRENCYID=t2.FCURRENCYID and re.FCANCELSTATUS=0 and re.FAUDITSTATUS=1),0)
                                    -ISNULL((select SUM(wc.FWRITEOFFAMOUNT) from T_AR_WRITEOFFRECORDS_DELIVERY wc where wc.FDELIVERYID=t2.FID and wc.FCURRENCYID=t2.FCURRENCYID and isnull(wc.FDISABLESTATUS,0)=0),0) as BalanceAmount
                                    from  T_BD_Company t2 inner join T_BD_CURRENCY t3 on t2.FCURRENCYID=t3.FID
                                    where  {0}  order by t2.FId desc;", condition);
                    list = conn.Query<DeliveryBalanceModel>(sql, deliveryBalanceModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }
        /// <summary>
        /// 派送公司核销数据运行后可以查询数据
        /// </summary>
        /// <param name="DeliveryId"></param>
        /// <returns></returns>
        public static List<DeliveryWriteOffModel> QueryDeliveryWriteOffData(string DeliveryId)
        {
            // Lists the unpaid waybills of one delivery company together with that company's
            // balance; manual write-off reads its balance from here.
            List<DeliveryWriteOffModel> list = new List<DeliveryWriteOffModel>();
            try
            {
                if (string.IsNullOrWhiteSpace(DeliveryId))
                {
                    throw new Exception("传入派送公司Id错误！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The inner query keeps waybills whose FISPAYMENT_D is not 1 and whose company
                    // has the FCOMPANYTYPE value in the text. ReceivedAmount and UsedAmount are
                    // company-wide sums, so BalanceAmount repeats on every row.
                    // CurrentWriteOffAmount is preset to the waybill's delivery-company fee.
                    // InsideNO joins all container inside numbers, with STUFF removing the leading
                    // comma that FOR XML PATH leaves, and LoadingDate comes from the container
                    // with the highest ContainerId.
                    string sql = string.Format(@"select Id,WayBillNumber,WayBillStatus,WayBillStorageDate,DeliveryId,DeliveryName,
                                                    CurrencyId,CurrencyName,CurrencyNumber,SysmBOL
                                                   ,DeliveryCompanyFee as TotalAmount, WriteOffStatus,
                                                    (ReceivedAmount-UsedAmount) as BalanceAmount,DeliveryCompanyFee as CurrentWriteOffAmount,
                                                     TrackNo,LoadingDate,InsideNO,DeliveryDate
                                                    from (select t1.FId Id, convert(varchar, t1.FId) as WayBillNumber,t1.FStatus as WayBillStatus
                                                ,t1.FCREATEDATE as WayBillStorageDate
                                                ,t1.FDELIVERYCOMPANYID as DeliveryId,t2.FCOMPANYNAME as DeliveryName
                                                ,t1.FTrackNo TrackNo,t5.LoadingDate,t4.InsideNO,t1.FDeliveryDate as DeliveryDate,t1.FISPAYMENT_D WriteOffStatus
                                                ,t2.FCURRENCYID as CurrencyId,t3.FNAME as CurrencyName,t3.FNUMBER as CurrencyNumber,t3.FSYSMBOL as SysmBOL
                                                ,t1.FDELIVERYCOMPANYFEE DeliveryCompanyFee
                                                ,ISNULL((select SUM(re.FAMOUNT) from T_AR_RECEIPT_DELIVERY re where re.FDELIVERYID=t1.FDELIVERYCOMPANYID 
                                                and re.FCURRENCYID=t2.FCURRENCYID and re.FCANCELSTATUS=0 and re.FAUDITSTATUS=1),0) as ReceivedAmount--总收款金额
                                                ,ISNULL((select SUM(wc.FWRITEOFFAMOUNT) from T_AR_WRITEOFFRECORDS_DELIVERY wc where wc.FDELIVERYID=t1.FDELIVERYCOMPANYID 
                                                and wc.FCURRENCYID=t2.FCURRENCYID and isnull(wc.FDISABLESTATUS,0)=0),0) as UsedAmount--已核销金额
                                                ,0 as CurrentWriteOffAmount
                                                from T_SAL_WAYBILL t1 
                                                left join T_BD_COMPANY t2 on t1.FDELIVERYCOMPANYID=t2.FId
                                                left join T_BD_CURRENCY t3 on t2.FCURRENCYID=t3.FID
                                                left join (select t3.BillId,max(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from V_SAL_ContrainerEntry t1 
                                                left join V_SAL_Container  t2 on t1.ContainerId=t2.Id where t1.BillId=t3.BillId for xml path('')),1,1,'') as InsideNO from 
                                                V_SAL_ContrainerEntry t3 group by t3.BillId ) t4 on t1.fId=t4.BillId
                                                left join(select Id,EstimatedArrivalDate,LoadingDate from  V_SAL_Container) t5 on t5.id=t4.ContainerId 
                                                where t1.FISPAYMENT_D<>1 and  t2.FCOMPANYTYPE='派送分公司') a
                                                    where DeliveryId=@DeliveryId;");

                    // DeliveryId is sent as a string parameter and SQL Server converts it for the
                    // comparison with the integer column, so a non-numeric id raises a conversion
                    // error.
                    list = conn.Query<DeliveryWriteOffModel>(sql, new { DeliveryId = DeliveryId }).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }
        #endregion
        #region 手工核销-派送公司
        /// <summary>
        /// 运单核销操作
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="writeOffByManualModel"></param>
        /// <returns></returns>
        public static bool DeliveryWriteOffByManual(UserSession userSession, WriteOffByManualModel writeOffByManualModel)
        {
            // Writes off a set of waybills against one delivery company's balance in a single
            // transaction: it checks the balance, refuses waybills that already have an active
            // write-off, inserts one record and one log entry per positive amount, then marks the
            // waybills paid.
            bool result = false;
            try
            {
                // A DeliveryId of 0 is rejected here; a null id fails in the lookup below because
                // it becomes an empty string, and a negative id finds no rows and fails at the
                // balance check.
                if (writeOffByManualModel == null ||
                    writeOffByManualModel.DeliveryId == 0 ||
                    writeOffByManualModel.WayBillCollection == null || writeOffByManualModel.WayBillCollection.Count == 0)
                {
                    throw new Exception("传入参数不对！");
                }
                // Only positive amounts count toward the total, and null amounts are left out by
                // the filter. Example: amounts 100, 0, -5 and 40 give 140, which must not exceed
                // the company balance.
                var writeOffTotal = writeOffByManualModel.WayBillCollection.Where(i => i.WriteOffAmount > 0).Sum(i => i.WriteOffAmount.GetValueOrDefault());
                // Only the first row is read because the balance repeats on every row. A company
                // with no unpaid waybills returns no rows, so the call fails with the balance
                // message even when its balance is positive.
                DeliveryWriteOffModel deliveryData = QueryDeliveryWriteOffData(writeOffByManualModel.DeliveryId.ToString()).FirstOrDefault();
                if (deliveryData == null || deliveryData.BalanceAmount < writeOffTotal)
                {
                    throw new Exception("没有可用的余额及信用额度，请核查！");
                }



                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    IDbTransaction tran = conn.BeginTransaction();
                    List<long?> lstWaybillIds = writeOffByManualModel.WayBillCollection.Select(i => i.WayBillId).ToList();
                    // Any requested waybill, whatever its amount, that already has a non-disabled
                    // write-off record aborts the whole call before anything is inserted; the ids
                    // found are listed in the message.
                    string sql = string.Format(@"select FSRCID from T_AR_WRITEOFFRECORDS_DELIVERY where isnull(FDISABLESTATUS,0)=0 and FSRCID in @Ids   ");
                    List<string> existDoNos = conn.Query<string>(sql, new { Ids = lstWaybillIds }, tran, true).ToList();
                    if (existDoNos != null && existDoNos.Count > 0)
                    {
                        throw new Exception(string.Format("运单{0}已核销，请核查！", string.Join(",", existDoNos.ToArray())));
                    }
                    foreach (var i in writeOffByManualModel.WayBillCollection)
                    {
                        // Zero and negative amounts produce no record and no log entry; a null
                        // amount compares false here, so it is not skipped.
                        if (i.WriteOffAmount <= 0) continue;
                        #region 核销记录
                        // Each record takes its own sequence number from the shared helper, called
                        // with this connection and transaction.
                        long WriteOffSeq = CommonFunctionDALHelper.GetWriteOffSeq(conn, tran);
                        string WriteOfSql = string.Format(@"insert T_AR_WRITEOFFRECORDS_DELIVERY(FWRITEOFFSEQ,FDeliveryId,FCURRENCYID,FSRCTYPE,FSRCID,FWRITEOFFAMOUNT,FWRITEOFFTYPE,FCREATERID)
                                                                                values (@WriteOffSeq,@DeliveryId,@CurrencyId,@SrcType,@SrcId,@WriteOffAmount,@WriteOffType,@CreaterId);");
                        // The record takes its currency from the balance row, not from the
                        // waybill, with source type WayBill and write-off type Balance; as a
                        // non-disabled record it is subtracted in the balance formula of
                        // QueryDeliveryBalance.
                        conn.Execute(WriteOfSql, new
                        {
                            WriteOffSeq = WriteOffSeq,
                            DeliveryId = writeOffByManualModel.DeliveryId,//运单的派送公司Id
                            CurrencyId = deliveryData.CurrencyId,
                            SrcType = WriteOffSrcType.WayBill,
                            SrcId = i.WayBillId,
                            WriteOffAmount = i.WriteOffAmount,
                            WriteOffType = WriteOffType.Balance,
                            CreaterId = userSession.UserId
                        }, tran);
                        #endregion
                        #region 写日志
                        // The log entry is passed the same connection and transaction as the
                        // write-off record it describes.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = userSession.UserId,
                            BillId = i.WayBillId,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Create,
                            Contents = string.Format("手工核销运单{0}", i.WayBillId),
                            JsonData = JsonConvert.SerializeObject(i)
                        }, conn, tran);
                        #endregion
                    }

                    // Waybills are marked paid when their amount is zero or more, so a zero entry
                    // gets FISPAYMENT_D=1 without a write-off record, while negative and null
                    // entries stay unpaid. Distinct removes repeated ids from the IN list.
                    List<long> waybillIds = writeOffByManualModel.WayBillCollection.Where(x => x.WriteOffAmount>=0)
                        .Select(i => i.WayBillId.GetValueOrDefault()).Distinct().ToList();
                    //核销派送公司运单后，更新派送公司核销状态
                    string sql03 = string.Format(@"Update T_SAL_WAYBILL set FISPAYMENT_D=1 where FID in @Ids;");
                    conn.Execute(sql03, new { Ids = waybillIds }, tran);

                    // Commit covers every insert, log entry and flag update; an exception before
                    // this point leaves all of them uncommitted.
                    tran.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 查询派送公司核销记录
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WriteOffRecordsModel"></param>
        /// <returns></returns>
        public static List<V_WriteOffRecordsModel> QueryDeliveryWriteOffRecords(UserSession userSession, V_WriteOffRecordsModel v_WriteOffRecordsModel)
        {
            // Lists active write-off records with company, waybill, creator and currency names,
            // newest sequence first, using the same primary-key, keyword and date-range rules as
            // the receipt query.
            List<V_WriteOffRecordsModel> list = new List<V_WriteOffRecordsModel>();
            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<V_WriteOffRecordsModel>(v_WriteOffRecordsModel);
                string condition = @" 1=1 ";
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    // With the primary key set only t1.FId=@Id is added and the generic filters
                    // are ignored.
                    condition += string.Format(" and t1.FId=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    condition += " and " + searchFormateModel.QueryField;
                #region 处理查询框内的查询条件
                if (!string.IsNullOrWhiteSpace(v_WriteOffRecordsModel.Keywords))
                {
                    v_WriteOffRecordsModel.Keywords = string.Format("%{0}%", v_WriteOffRecordsModel.Keywords);
                    CommonFunctionDALHelper.GetKeywordsSearchCondition(v_WriteOffRecordsModel.FormNO, ref condition);

                }
                #endregion
                #region 处理时间选项
                if (!string.IsNullOrWhiteSpace(v_WriteOffRecordsModel.BegEndDate))
                {
                    string[] dates = v_WriteOffRecordsModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // Dates filter on the record's creation day, inclusive at both ends, and need
                    // the "start - end" format or the split leaves no second element.
                    condition += string.Format(" and DATEDIFF(dd,t1.FCreateDate,'{0}')<=0 and DATEDIFF(dd,t1.FCreateDate,'{1}')>=0 ", dates[0].Replace("'", "''"), dates[1].Replace("'", "''"));
                }
                #endregion
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"select t1.FID as Id,t1.FWRITEOFFSEQ as WriteOffSeq,t1.FDELIVERYID as DeliveryId,t2.FCOMPANYNAME as CustomerName
                                                ,t1.FSRCTYPE as SrcType,t1.FSRCID as SrcId,t3.FNUMBER as WayBillNumber,t1.FWRITEOFFAMOUNT as WriteOffAmount
                                                ,t1.FWRITEOFFTYPE as WriteOffType,CONVERT(nvarchar,t1.FCREATEDATE,20) as CreateDate
                                                ,t4.FNAME as CreaterName,t1.FCURRENCYID as CurrencyId,t5.FNAME as CurrencyName,t5.FNUMBER as CurrencyNumber,t5.FSYSMBOL as SysmBOL
                                                from T_AR_WRITEOFFRECORDS_DELIVERY t1
                                                left join T_SAL_WAYBILL t3 on t1.FSRCID=t3.FID 
                                                left join T_BD_COMPANY t2 on t1.FDELIVERYID=t2.FID
                                                left join T_BD_STAFF t4 on t1.FCREATERID=t4.FID
                                                left join T_BD_CURRENCY t5 on t1.FCURRENCYID=t5.FID
                                                where isnull(t1.FDISABLESTATUS,0)=0 
                                                and {0} order by t1.FWRITEOFFSEQ desc;", condition);

                    // Records with FDISABLESTATUS=1, which reverse write-off sets, never appear in
                    // this list.
                    list = conn.Query<V_WriteOffRecordsModel>(sql, v_WriteOffRecordsModel).ToList();

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }

        /// <summary>
        /// 派送公司运单核销记录反核销
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="batchOperateById"></param>
        /// <returns></returns>
        public static bool CancelDeliveryWriteOff(UserSession userSession, BatchOperateById batchOperateById)
        {
            // Reverses write-offs: each selected active record is disabled and its waybill's
            // FISPAYMENT_D reset to 0 in one transaction, which returns the amount to the company
            // balance and the waybill to the unpaid list.
            bool result = false;
            try
            {
                if (batchOperateById == null || batchOperateById.IdCollection == null || batchOperateById.IdCollection.Count == 0)
                {
                    throw new Exception("传入参数不对，Id必填！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    IDbTransaction tran = conn.BeginTransaction();
                    // Ids that are unknown or already disabled are dropped here, so repeating the
                    // call on the same ids changes nothing further.
                    string sql = string.Format(@"select FID as Id,FDELIVERYID as DeliveryId, FSRCID as SrcId from T_AR_WRITEOFFRECORDS_DELIVERY 
                                                                    where FID in @Ids and  isnull(FDISABLESTATUS,0)=0;");
                    List<V_WriteOffRecordsModel> writeOffRecords = conn.Query<V_WriteOffRecordsModel>(sql, new { Ids = batchOperateById.IdCollection }, tran, true).ToList();
                    if (writeOffRecords != null && writeOffRecords.Count > 0)
                    {
                        #region 核销核销记录
                        // Example: disabling a record of 140 raises the company's computed balance
                        // by 140, since the balance subtracts only records that are not disabled.
                        foreach (V_WriteOffRecordsModel writeOffRecord in writeOffRecords)
                        {
                            //反核销记录表
                            conn.Execute(string.Format(@"update T_AR_WRITEOFFRECORDS_DELIVERY set FDISABLESTATUS=1,FREMARKS='反核销' where FID =@Id;")
                                , new { Id = writeOffRecord.Id }, tran);

                            //更新派送公司核销状态
                            conn.Execute(string.Format(@"Update T_SAL_WAYBILL set FISPAYMENT_D=0 where FID =@Id;")
                                                            , new { Id = writeOffRecord.SrcId }, tran);
                        }

                        #endregion
                    }
                    // The call commits and returns true even when no active record matched; the
                    // log then shows an empty record list.
                    logger.Info("反核销成功！参数：" + JsonConvert.SerializeObject(batchOperateById) + "核销记录信息：" + JsonConvert.SerializeObject(writeOffRecords));
                    tran.Commit();
                    result = true;
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion

        #region 派送公司业务逻辑
        /// <summary>
        /// Queries delivery notices from the notice view using generic filters, keyword search, a
        /// date range on the column chosen by DateType and a comma-separated Status list.
        /// </summary>
        public static List<DeliveryNoticeModel> QueryDeliveryNotice(UserSession userSession, DeliveryNoticeModel deliveryNoticeModel)
        {
            List<DeliveryNoticeModel> list = new List<DeliveryNoticeModel>();
            try
            {
                string status = "";
                string datetype = "";
                // Status and DateType are moved into locals and nulled on the caller's model so
                // the generic helper does not turn them into equality filters; the caller's object
                // is changed as a result.
                if (deliveryNoticeModel != null && !string.IsNullOrWhiteSpace(deliveryNoticeModel.Status))
                {
                    status = deliveryNoticeModel.Status;
                    deliveryNoticeModel.Status = null;
                }
                if (deliveryNoticeModel != null && !string.IsNullOrWhiteSpace(deliveryNoticeModel.DateType))
                {
                    datetype = deliveryNoticeModel.DateType;
                    deliveryNoticeModel.DateType = null;
                }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<DeliveryNoticeModel>(deliveryNoticeModel);
                string condition = @" 1=1 ";
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    condition += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    condition += " and " + searchFormateModel.QueryField;
                #region 处理查询框内的查询条件
                // A null model passes the guards above but fails here when Keywords is read.
                if (!string.IsNullOrWhiteSpace(deliveryNoticeModel.Keywords))
                {
                    deliveryNoticeModel.Keywords = string.Format("%{0}%", deliveryNoticeModel.Keywords);
                    CommonDALHelper.GetKeywordsSearchCondition(deliveryNoticeModel.FormNO, ref condition);

                }
                #endregion
                #region 处理时间选项
                if (!string.IsNullOrWhiteSpace(deliveryNoticeModel.BegEndDate))
                {
                    string[] dates = deliveryNoticeModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    string begDate = dates[0].Replace("'", "''");
                    string endDate = dates[1].Replace("'", "''");
                    // DateType picks the date column case-insensitively: CheckIn, CheckOut or
                    // Delivered. Any other value, or none, adds no date filter even when
                    // BegEndDate is set.
                    if (string.Compare(datetype, "CheckIn", true) == 0)
                    {
                        condition += string.Format(" and DATEDIFF(dd,CheckInDate,'{0}')<=0 and DATEDIFF(dd,CheckInDate,'{1}')>=0 ", begDate, endDate);
                    }
                    else if (string.Compare(datetype, "CheckOut", true) == 0)
                    {
                        condition += string.Format(" and DATEDIFF(dd,CheckOutDate,'{0}')<=0 and DATEDIFF(dd,CheckOutDate,'{1}')>=0 ", begDate, endDate);
                    }
                    else if (string.Compare(datetype, "Delivered", true) == 0)
                    {
                        condition += string.Format(" and DATEDIFF(dd,DeliveryDate,'{0}')<=0 and DATEDIFF(dd,DeliveryDate,'{1}')>=0 ", begDate, endDate);
                    }

                }
                #endregion
                if (!string.IsNullOrWhiteSpace(status))
                {
                    // A comma-separated status string becomes a quoted IN list after quotes are
                    // doubled: "A,B" yields Status in ('A','B').
                    condition += string.Format(" and Status in ('{0}') ", status.Replace("'", "''").Replace(",", "','"));
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    string sql = string.Format(@"select Id,Date,ContainerNO,Consignee,DONO,Address,PostCode,Phone,MarkNo,JOBNO,CTN,JobReceivedDate,DeliveryDate
                                                                    ,Status,CBM,Remarks,WeightA,Customer,COD,State,City,ShelfNO,CheckInCTN,CheckOutCTN
                                                                   ,DeliveryCompanyName,DeliveryCompanyId
                                                                    from V_SAL_DeliveryNotice
                                                                where  {0};", condition);

                    list = conn.Query<DeliveryNoticeModel>(sql, deliveryNoticeModel).ToList();

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return list;
        }

        /// <summary>
        /// Updates a notice from the model's populated fields without a transaction; when the
        /// status moves into Outgoing from another status it records a tracking step, and every
        /// successful update is logged.
        /// </summary>
        public static bool ModifyExpress(DeliveryNoticeModel deliveryNoticeModel)
        {
            bool result = false;
            try
            {
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<DeliveryNoticeModel>(deliveryNoticeModel);
                if (searchFormateModel == null) throw new Exception("Update content cannot be empty!");
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField)) throw new Exception("Cannot update without primary key!");
                // The stored notice is read before the update so the transition test below
                // compares the old status with the new one.
                DeliveryNoticeModel oDeliveryNotice = QueryDeliveryNotice(null, new DeliveryNoticeModel { Id = deliveryNoticeModel.Id }).FirstOrDefault();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    sql = string.Format(@"Update T_SAL_DELIVERYNOTICE set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                    int countNum = conn.Execute(sql, deliveryNoticeModel, null);
                    // True only when at least one row was updated; tracking and logging happen
                    // only then.
                    result = countNum > 0 ? true : false;
                    if (result)
                    {
                        if (!string.IsNullOrWhiteSpace(deliveryNoticeModel.Status))
                        {
                            // Only a change into Outgoing triggers tracking; saving Outgoing again
                            // on a notice already Outgoing does not repeat the step.
                            if (deliveryNoticeModel.Status == DeliveryNoticeStatus.Outgoing && oDeliveryNotice.Status!= DeliveryNoticeStatus.Outgoing)
                            {
                                // "SSD" is the support-info number AddTrack looks up; a State
                                // given in the request replaces the stored one for the tracking
                                // call, and the AddTrack result is not checked.
                                oDeliveryNotice.platform = "SSD";
                                if (!string.IsNullOrWhiteSpace(deliveryNoticeModel.State))
                                {
                                    oDeliveryNotice.State = deliveryNoticeModel.State;
                                }
                                AddTrack(oDeliveryNotice);
                            }

                        }
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = deliveryNoticeModel.ModifierId,
                            BillId = deliveryNoticeModel.Id,
                            TableName = DBTableName.DeliveryNotice,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Modify,
                            Contents = "Modify Delivery Infomation",
                            JsonData = JsonConvert.SerializeObject(deliveryNoticeModel)
                        }, null, null);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// Checks in cartons of one notice found by D.O. or mark number. The requested quantity is
        /// capped at the cartons still outstanding, an Incoming notice moves to CheckIn with a
        /// tracking step, and the returned model holds the carton total and the new checked-in
        /// count.
        /// </summary>
        public static DeliveryNoticeModel CheckIn(UserSession userSession, DeliveryNoticeModel deliveryNoticeModel)
        {
            bool result = false;
            DeliveryNoticeModel oDeliveryNoticeModel = new DeliveryNoticeModel();
            try
            {
                int checkIntCTN = 0;
                int CTN = 1;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // ISNULL gives a missing checked-in count 0 and a missing carton total 1, so a
                    // notice without a CTN value accepts one carton.
                    string sql = string.Format(@"select FID as Id ,isnull(FCHECKINCTN,0) CheckInCTN,FPOSTCODE as PostCode,isnull(FCTN,1) as CTN,FSTATUS as Status,FMarkNO as MarkNo,
                                                    FCOMPANY Company,FDONO DONO,FSTate as State from T_SAL_DELIVERYNOTICE 
                        where (FDONO=@DONO or FMARKNO=@DONO) ;");
                    // The input DONO is trimmed and may match either FDONO or FMARKNO; when
                    // several notices match, only the first row returned is used, and a null DONO
                    // throws on Trim.
                    DeliveryNoticeModel oDeliveryNotice = conn.QueryFirstOrDefault<DeliveryNoticeModel>(sql, new { DONO = deliveryNoticeModel.DONO.Trim() });
                    if (oDeliveryNotice == null)
                    {
                        throw new Exception(string.Format("运单号{0}未找到!", deliveryNoticeModel.JOBNO, deliveryNoticeModel.DONO));
                    }
                    string status = oDeliveryNotice.Status;
                    string position = GetPosition(oDeliveryNotice.PostCode);
                    CTN = Convert.ToInt32(oDeliveryNotice.CTN);
                    checkIntCTN = Convert.ToInt32(oDeliveryNotice.CheckInCTN);
                    string statusStr = "";
                    // Only Incoming is advanced; a notice in any later status keeps it while still
                    // taking more cartons.
                    if (!string.IsNullOrWhiteSpace(status) && status == DeliveryNoticeStatus.Incoming)
                    {
                        statusStr = string.Format(" ,FSTATUS = '{0}'", DeliveryNoticeStatus.CheckIn);
                    }
                    // Example: CTN 10 with 10 already checked in is refused as fully checked in.
                    if (CTN <= checkIntCTN)
                    {
                        throw new Exception(string.Format("D.O. No.\\MarkNo  {0} is  Checked In, please check!", deliveryNoticeModel.DONO));
                    }
                    if (string.IsNullOrWhiteSpace(deliveryNoticeModel.ShelfNO))
                    {
                        deliveryNoticeModel.ShelfNO = "";
                    }
                    int checkintctn = Convert.ToInt32(deliveryNoticeModel.CheckInCTN);
                    // Clamps the request to what remains. Example: CTN 10, 7 already in and a
                    // request of 5 give 12>10, so CheckInCTN becomes 3.
                    if ((checkintctn + checkIntCTN) > CTN)
                    {
                        deliveryNoticeModel.CheckInCTN = (CTN - checkIntCTN);
                    }
                    // FCHECKINCTN is incremented in SQL rather than overwritten, while check-in
                    // date, operator and shelf are replaced on every call.
                    sql = string.Format(@"Update T_SAL_DELIVERYNOTICE set FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE(),FCHECKINCTN=FCHECKINCTN+@CheckInCTN
                                                            ,FCHECKINOPERAERID=@CheckInOperaterId,FCHECKINDATE=GETDATE(),FSHELFNO=@ShelfNO {0}
                                                                where  FID=@Id;", statusStr);
                    int countNum = conn.Execute(sql, new { ModifierId = userSession.UserId, Id = oDeliveryNotice.Id, CheckInOperaterId = userSession.UserId, ShelfNO = deliveryNoticeModel.ShelfNO, CheckInCTN = deliveryNoticeModel.CheckInCTN });
                    result = countNum > 0 ? true : false;
                    if (result)
                    {
                        // The returned count is the previous count plus the amount just added,
                        // capped at CTN.
                        checkIntCTN = checkIntCTN + Convert.ToInt32(deliveryNoticeModel.CheckInCTN);
                        oDeliveryNoticeModel.CTN = CTN;
                        if (checkIntCTN >= CTN)
                        {
                            checkIntCTN = CTN;
                        }
                        // Tracking with "SIS" fires only for the first check-in of an Incoming
                        // notice; the status tested is still the value read before the update.
                        if (oDeliveryNotice.Status == DeliveryNoticeStatus.Incoming)
                        {
                            oDeliveryNotice.platform = "SIS";
                            AddTrack(oDeliveryNotice);
                        }
                        oDeliveryNoticeModel.MarkNo = oDeliveryNotice.MarkNo;
                        oDeliveryNoticeModel.DONO = oDeliveryNotice.DONO;
                        oDeliveryNoticeModel.CheckInCTN = checkIntCTN;
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = userSession.UserId,
                            BillId = oDeliveryNotice.Id,
                            TableName = DBTableName.DeliveryNotice,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Modify,
                            Contents = "CheckIn",
                            JsonData = JsonConvert.SerializeObject(deliveryNoticeModel)
                        }, null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // An update that affected no rows returns the empty model created at the start.
            return oDeliveryNoticeModel;
        }

        /// <summary>
        /// Looks up the area stored for a mark equal to the given postcode; returns null when no
        /// row matches.
        /// </summary>
        private static string GetPosition(string PostCode)
        {
            string area = "";
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string sql = string.Format(@"select FAREA from T_SAL_MARKAREA where FMark=@Mark;");
                area = conn.QueryFirstOrDefault<string>(sql, new { Mark = PostCode });
            }
            return area;
        }
        /// <summary>
        /// Checks out a notice found by D.O. or mark number. It requires status CheckIn or
        /// CheckOut, moves CheckIn to CheckOut, commits only when a row was updated, and returns
        /// the notice with its check-out count raised by the requested cartons.
        /// </summary>
        public static DeliveryNoticeModel CheckOut(UserSession userSession, DeliveryNoticeModel deliveryNoticeModel)
        {
            bool result = false;
            DeliveryNoticeModel oDeliveryNotice = new DeliveryNoticeModel();
            try
            {
                if (deliveryNoticeModel == null)
                {
                    throw new Exception("修改的内容不可为空!");
                }
                IDbTransaction tran = null;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    
                    tran = conn.BeginTransaction();
                    string sql = string.Format(@"select FID as Id,FDONO as DONO,FCHECKINCTN AS CheckInCTN ,FCHECKOUTCTN AS CheckOutCTN ,FCTN as CTN,FStatus as Status,FMarkNO as MarkNo
                                                            ,FCOMPANY Company,FSTATE State
                                                    from T_SAL_DELIVERYNOTICE where (FDONO = @DONO or FMarkNO=@DONO );");
                    DeliveryNoticeModel oDeliveryNotice1 = conn.Query<DeliveryNoticeModel>(sql, new { DONO = deliveryNoticeModel.DONO }, tran)
                        .FirstOrDefault();
                    if (oDeliveryNotice1 == null)
                    {
                        throw new Exception(string.Format("D.O. No. {0} is not found, please check!", deliveryNoticeModel.DONO));
                    }
                    string status = oDeliveryNotice1.Status;
                    // Notices still Incoming, or in any other status, are refused; only checked-in
                    // notices, or ones already partly checked out, proceed.
                    if (string.IsNullOrWhiteSpace(status) || (status != DeliveryNoticeStatus.CheckIn && status != DeliveryNoticeStatus.CheckOut))
                    {
                        throw new Exception(string.Format("The order {0} has not been routed and ready for delivery, so it cannot be checked out.", deliveryNoticeModel.DONO));
                    }
                    string statusStr = "";
                    if (status == DeliveryNoticeStatus.CheckIn)
                    {
                        statusStr = string.Format(" ,FSTATUS= '{0}'", DeliveryNoticeStatus.CheckOut);
                    }
                    // A notice whose check-out count has reached its carton total is refused as
                    // fully checked out.
                    if (oDeliveryNotice1.CheckOutCTN >= oDeliveryNotice1.CTN)
                    {
                        throw new Exception(string.Format("D.O. No. {0} is  Checked Out, please check!", deliveryNoticeModel.DONO));
                    }
                    int checkoutctn = Convert.ToInt32(deliveryNoticeModel.CheckOutCTN);
                    // Same clamp as check-in. Example: CTN 8, 6 already out and a request of 4
                    // give 10>8, so the request becomes 2.
                    if ((checkoutctn + oDeliveryNotice1.CheckOutCTN) > oDeliveryNotice1.CTN)
                    {
                        deliveryNoticeModel.CheckOutCTN = (oDeliveryNotice1.CTN - oDeliveryNotice1.CheckOutCTN);
                    }
                    string status1 = oDeliveryNotice1.Status;
                    int countNum = 0;
                    sql = string.Format(@"Update T_SAL_DELIVERYNOTICE set FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE()
                                                           --,FDRIVERID=@DriverId,FCHECKOUTCTN=FCHECKOUTCTN+@CheckOutCTN,FLicensePlate=@LicensePlate,FDELIVERYCOMPANYID=@DeliveryCompanyId
                                                           ,FCHECKOUTOPERAERID=@CheckOutOperaterId,FCHECKOUTDATE=GETDATE() {0}
                                                            where  FID =@Id;", statusStr);
                    countNum = countNum + conn.Execute(sql,
                            new
                            {
                                ModifierId = userSession.UserId,
                                CheckOutCTN = deliveryNoticeModel.CheckOutCTN,
                                CheckOutOperaterId = userSession.UserId,
                                Id = oDeliveryNotice1.Id
                            }, tran);

                    // With zero affected rows the transaction is never committed and rolls back
                    // when the connection is disposed, and the method returns the empty model
                    // created at the start.
                    result = countNum > 0 ? true : false;
                    if (result)
                    {
                        tran.Commit();
                        // The returned count adds the clamped request to the count read at the
                        // start.
                        oDeliveryNotice1.CheckOutCTN = deliveryNoticeModel.CheckOutCTN + oDeliveryNotice1.CheckOutCTN;
                        oDeliveryNotice = oDeliveryNotice1;
                        // Tracking with "SOD" happens only on the first check-out, since Status
                        // still holds the value read before the update.
                        if (oDeliveryNotice1.Status == DeliveryNoticeStatus.CheckIn)
                        {
                            oDeliveryNotice1.platform = "SOD";
                            AddTrack(oDeliveryNotice1);
                        }
                        List<OperationLogModel> operationLogModels = new List<OperationLogModel>();
                        operationLogModels.Add(new OperationLogModel
                        {
                            UserId = userSession.UserId,
                            BillId = oDeliveryNotice1.Id,
                            TableName = DBTableName.DeliveryNotice,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Modify,
                            Contents = "CheckOut",
                            JsonData = JsonConvert.SerializeObject(deliveryNoticeModel)
                        });
                        CommonDALHelper.WriteOperateLog(operationLogModels, null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return oDeliveryNotice;
        }
        #region 収派 - 装貨 绑定派送公司
        /// <summary>
        /// Assigns a delivery company to a waybill, refreshing its delivery fee when the company
        /// changes, then tries to write that fee off against the company balance. Missing waybills
        /// and waybills not flagged unpaid are left alone without error.
        /// </summary>
        public static void BindingDeliveryCompany(string WaybillId, long DeliveryCompanyId, UserSession userSession)
        {
            if (string.IsNullOrWhiteSpace(WaybillId))
            {
                throw new System.Exception("请传入运单号");
            }
            if (DeliveryCompanyId <= 0)
            {
                throw new System.Exception("请选择派送公司");
            }
            int iCount = 0;
            // WaybillId must be an integer string; Convert.ToInt32 throws otherwise.
            var wayBillInfo = WayBillDALHelper.QueryWayBillUpdateFreight(userSession, new V_WayBillModel() { Id = Convert.ToInt32(WaybillId) }, ref iCount).FirstOrDefault();
            if (wayBillInfo == null) //不存在
            {

                return;
            }
            decimal actualPayment = !wayBillInfo.ActualPayment.HasValue ? 0 : wayBillInfo.ActualPayment.Value;
            decimal actualVolume = string.IsNullOrWhiteSpace(wayBillInfo.ChargeVolume) ? 0 : Convert.ToDecimal(wayBillInfo.ChargeVolume);//收派的体积
            // Fee is actual payment minus half the charge volume, rounded to 2 decimals, with
            // missing values read as 0. Example: payment 120 and volume 30 give 120-15=105;
            // payment 10 and volume 30 give -5, which the write-off below skips.
            decimal currentWriteOffAmount = Math.Round(actualPayment - (actualVolume * 0.5m), 2);
            // Only waybills whose IsPayment_D is "0" are processed; any other value, including
            // null, returns without changes.
            if (wayBillInfo.IsPayment_D == "0")
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The fee column is rewritten only when the company changes; with the company
                    // unchanged the stored fee is kept, yet the write-off below still uses the
                    // freshly computed amount.
                    if (wayBillInfo != null && wayBillInfo.DeliveryCompanyId != DeliveryCompanyId) //运单派送公司被改变了啊，需要更新运单派送公司费用
                    {
                        string sql = string.Format(@"Update T_SAL_WAYBILL set FDELIVERYCOMPANYFEE=@DeliveryCompanyFee,FDELIVERYCOMPANYID=@DeliveryCompanyId
                                                                    where FID=@Id   ;");
                        int count = conn.Execute(sql, new
                        {
                            DeliveryCompanyFee = currentWriteOffAmount,
                            Id = wayBillInfo.Id,
                            DeliveryCompanyId = DeliveryCompanyId
                        });
                        wayBillInfo.DeliveryCompanyId = DeliveryCompanyId;
                    }

                    WriteOffByManualModel writeOffByManual = new WriteOffByManualModel();
                    // A write-off runs only for a positive fee and a known company, through
                    // DeliveryWriteOffByManual and its own transaction; the company update above
                    // is already saved and stays whatever the write-off does.
                    if (currentWriteOffAmount > 0 && wayBillInfo.DeliveryCompanyId != null)
                    {
                        //信用额度核销派送公司费用
                        try
                        {
                            writeOffByManual.DeliveryId = wayBillInfo.DeliveryCompanyId;
                            writeOffByManual.WayBillCollection = new List<WriteOffByManualWayBillModel>();
                            writeOffByManual.WayBillCollection.Add(new WriteOffByManualWayBillModel
                            {
                                WayBillId = wayBillInfo.Id,
                                WriteOffAmount = currentWriteOffAmount
                            });
                            // Any exception from the write-off, such as too little balance or an
                            // existing write-off record, is swallowed, so the caller cannot tell
                            // whether the fee was written off.
                            DeliveryWriteOffByManual(userSession, writeOffByManual);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Imports delivery notices from an uploaded spreadsheet: it checks the required headers,
        /// validates each row, inserts valid rows as Incoming notices with a log entry, and returns
        /// one result per processed row with failures sorted first.
        /// </summary>
        public static List<ImportDeliveryNoticeModel> ImportData(UserSession userSession, ImportDataModel importDataModel)
        {
            List<ImportDeliveryNoticeModel> lstImportDeliveryNoticeModel = new List<ImportDeliveryNoticeModel>();
            try
            {
                if (string.IsNullOrWhiteSpace(importDataModel.FilePath))
                {
                    throw new Exception("The file path cannot be empty!");
                }
                // The configured import folder and the relative path are joined by plain
                // concatenation, so any separator between them must come from one of the two
                // values.
                string fileFullPath = string.Format("{0}{1}", ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath), importDataModel.FilePath);
                if (!File.Exists(fileFullPath))
                {
                    throw new Exception("The uploaded file was not found!");
                }
                DataTable dataTable = new DataTable();
                ExcelHeper.ReadExcelFile(fileFullPath, ref dataTable);
                if (dataTable == null || dataTable.Rows.Count == 0)
                    throw new Exception("File content is empty!");
                #region 校验文件字段
                // Headers are matched case-insensitively; every missing header is collected and
                // reported in one exception before any row is read.
                List<string> columnNames = new List<string>();
                columnNames.Add("Date");
                columnNames.Add("Customer");
                columnNames.Add("Container No.");
                columnNames.Add("MarkNo");
                columnNames.Add("JOBNO");
                columnNames.Add("D.O. No.");
                columnNames.Add("Address");
                columnNames.Add("Postal Code");
                columnNames.Add("Consignee");
                columnNames.Add("Phone No.");
                columnNames.Add("C.O.D");
                columnNames.Add("Weight-A");
                columnNames.Add("CTN");
                columnNames.Add("CBM");
                List<string> notExistColNames = new List<string>();
                foreach (string columnName in columnNames)
                {
                    bool con = false;
                    foreach (DataColumn dataColumn in dataTable.Columns)
                    {
                        if (string.Compare(dataColumn.ColumnName, columnName, true) == 0)
                        {
                            con = true;
                            break;
                        }
                    }
                    if (!con)
                    {
                        notExistColNames.Add(columnName);
                    }
                }
                if (notExistColNames.Count > 0)
                {
                    throw new Exception(string.Format("The columns field：{0} not found! ", string.Join(";", notExistColNames)));
                }
                #endregion
                // The loop starts at index 1, so the first row of the table is neither imported
                // nor reported.
                for (int i = 1; i < dataTable.Rows.Count; i++)
                {
                    DataRow dataRow = dataTable.Rows[i];
                    DeliveryNoticeModel oDeliveryNoticeModel = new DeliveryNoticeModel();
                    ImportDeliveryNoticeModel importDeliveryNoticeModel = new ImportDeliveryNoticeModel();
                    string Date = Convert.ToString(dataRow["Date"]);
                    string Customer = Convert.ToString(dataRow["Customer"]);
                    string ContainerNO = Convert.ToString(dataRow["Container No."]);
                    string MarkNo = Convert.ToString(dataRow["MarkNo"]);
                    string JOBNO = Convert.ToString(dataRow["JOBNO"]);
                    string DONO = Convert.ToString(dataRow["D.O. No."]);
                    string Address = Convert.ToString(dataRow["Address"]);
                    string PostCode = Convert.ToString(dataRow["Postal Code"]);
                    string Consignee = Convert.ToString(dataRow["Consignee"]);
                    string Phone = Convert.ToString(dataRow["Phone No."]);
                    string COD = Convert.ToString(dataRow["C.O.D"]);
                    string WeightAStr = Convert.ToString(dataRow["Weight-A"]);
                    string CTNStr = Convert.ToString(dataRow["CTN"]);
                    string CBMStr = Convert.ToString(dataRow["CBM"]);
                    importDeliveryNoticeModel.Date = Date;
                    importDeliveryNoticeModel.ContainerNO = ContainerNO;
                    importDeliveryNoticeModel.MarkNo = MarkNo;
                    importDeliveryNoticeModel.JOBNO = JOBNO;
                    importDeliveryNoticeModel.DONO = DONO;
                    importDeliveryNoticeModel.Address = Address;
                    importDeliveryNoticeModel.PostCode = PostCode;
                    importDeliveryNoticeModel.Consignee = Consignee;
                    importDeliveryNoticeModel.Phone = Phone;
                    importDeliveryNoticeModel.WeightA = WeightAStr;
                    importDeliveryNoticeModel.CTN = CTNStr;
                    importDeliveryNoticeModel.CBM = CBMStr;
                    importDeliveryNoticeModel.COD = COD;
                    #region 数据解析
                    string DOSql = string.Format(@"Select FID as Id from T_SAL_DELIVERYNOTICE where FDONO=@DONO;");
                    using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // Validation stops at the first empty required field: the row gets status
                        // Fail with one message, is added to the results, and the loop moves on
                        // without inserting.
                        if (string.IsNullOrWhiteSpace(DONO))
                        {
                            importDeliveryNoticeModel.Status = "Fail";
                            importDeliveryNoticeModel.ErrorMessage = string.Format("D. O. No. cannot be empty!");
                            lstImportDeliveryNoticeModel.Add(importDeliveryNoticeModel);
                            continue;
                        }
                        // Duplicates are checked against the database only. Because each valid row
                        // is inserted before the next one is read, a D.O. number repeated later in
                        // the same file is caught as a duplicate of the earlier row.
                        string existDO = conn.QueryFirstOrDefault<string>(DOSql, new { DONO = DONO });
                        if (!string.IsNullOrWhiteSpace(existDO))
                        {
                            importDeliveryNoticeModel.Status = "Fail";
                            importDeliveryNoticeModel.ErrorMessage = string.Format("D.O. No.{0} duplicate import not allowed!", DONO);
                            lstImportDeliveryNoticeModel.Add(importDeliveryNoticeModel);
                            continue;
                        }
                        if (string.IsNullOrWhiteSpace(Date))
                        {
                            importDeliveryNoticeModel.Status = "Fail";
                            importDeliveryNoticeModel.ErrorMessage = string.Format("Date cannot be empty!");
                            lstImportDeliveryNoticeModel.Add(importDeliveryNoticeModel);
                            continue;
                        }
                        oDeliveryNoticeModel.Date = Date;
                        if (string.IsNullOrWhiteSpace(ContainerNO))
                        {
                            importDeliveryNoticeModel.Status = "Fail";
                            importDeliveryNoticeModel.ErrorMessage = string.Format("Container NO cannot be empty!");
                            lstImportDeliveryNoticeModel.Add(importDeliveryNoticeModel);
                            continue;
                        }
                        oDeliveryNoticeModel.Customer = Customer;
                        oDeliveryNoticeModel.ContainerNO = ContainerNO;
                        oDeliveryNoticeModel.MarkNo = MarkNo;
                        oDeliveryNoticeModel.JOBNO = JOBNO;
                        oDeliveryNoticeModel.DONO = DONO;
                        if (string.IsNullOrWhiteSpace(Address))
                        {
                            importDeliveryNoticeModel.Status = "Fail";
                            importDeliveryNoticeModel.ErrorMessage = string.Format("Address  cannot be empty!");
                            lstImportDeliveryNoticeModel.Add(importDeliveryNoticeModel);
                            continue;
                        }
                        oDeliveryNoticeModel.Address = Address;
                        if (string.IsNullOrWhiteSpace(PostCode))
                        {
                            importDeliveryNoticeModel.Status = "Fail";
                            importDeliveryNoticeModel.ErrorMessage = string.Format("Postal Code cannot be empty!");
                            lstImportDeliveryNoticeModel.Add(importDeliveryNoticeModel);
                            continue;
                        }
                        oDeliveryNoticeModel.PostCode = PostCode;
                        if (string.IsNullOrWhiteSpace(Consignee))
                        {
                            importDeliveryNoticeModel.Status = "Fail";
                            importDeliveryNoticeModel.ErrorMessage = string.Format("Consignee cannot be empty!");
                            lstImportDeliveryNoticeModel.Add(importDeliveryNoticeModel);
                            continue;
                        }
                        oDeliveryNoticeModel.Consignee = Consignee;
                        if (string.IsNullOrWhiteSpace(Phone))
                        {
                            importDeliveryNoticeModel.Status = "Fail";
                            importDeliveryNoticeModel.ErrorMessage = string.Format("Phone NO. cannot be empty!");
                            lstImportDeliveryNoticeModel.Add(importDeliveryNoticeModel);
                            continue;
                        }
                        oDeliveryNoticeModel.Phone = Phone;
                        
                        decimal WeightA = 0;
                        decimal CBM = 0;
                        decimal CODO = 0;
                        decimal CBMV = 0;
                        int CTN = 0;
                        decimal WeightV = 0;
                        decimal TotalCBM = 0;
                        decimal TotalWeight = 0;
                        bool isSuccess = true;
                        StringBuilder sb = new StringBuilder();

                        if (string.IsNullOrWhiteSpace(WeightAStr))
                        {
                            importDeliveryNoticeModel.Status = "Fail";
                            importDeliveryNoticeModel.ErrorMessage = string.Format("Weight-A cannot be empty!");
                            lstImportDeliveryNoticeModel.Add(importDeliveryNoticeModel);
                            continue;
                        }
                        // Unlike empty fields, format errors do not stop the row: each appends a
                        // line to sb, and the row fails with all collected messages. Parsing uses
                        // the current culture.
                        if (decimal.TryParse(WeightAStr, out WeightA))
                        {
                            oDeliveryNoticeModel.WeightA = WeightA;
                        }
                        else
                        {
                            isSuccess = false;
                            sb.AppendLine(string.Format("Field 'Weight-A' incorrect column format"));
                        }
                        if (string.IsNullOrWhiteSpace(CTNStr))
                        {
                            importDeliveryNoticeModel.Status = "Fail";
                            importDeliveryNoticeModel.ErrorMessage = string.Format("CTN cannot be empty!");
                            lstImportDeliveryNoticeModel.Add(importDeliveryNoticeModel);
                            continue;
                        }
                        if (int.TryParse(CTNStr, out CTN))
                        {
                            oDeliveryNoticeModel.CTN = CTN;
                        }
                        else
                        {
                            isSuccess = false;
                            sb.AppendLine(string.Format("Field 'CTN' incorrect column format"));
                        }
                        if (string.IsNullOrWhiteSpace(CBMStr))
                        {
                            importDeliveryNoticeModel.Status = "Fail";
                            importDeliveryNoticeModel.ErrorMessage = string.Format("CBM cannot be empty!");
                            lstImportDeliveryNoticeModel.Add(importDeliveryNoticeModel);
                            continue;
                        }
                        if (decimal.TryParse(CBMStr, out CBM))
                        {
                            oDeliveryNoticeModel.CBM = CBM;
                            
                        }
                        else
                        {
                            isSuccess = false;
                            sb.AppendLine(string.Format("Field 'CBM' incorrect column format"));
                        }
                        
                        // An empty C.O.D cell is read as 0 instead of being rejected.
                        if (string.IsNullOrWhiteSpace(COD))
                        {
                            COD = "0";
                        }
                        if (decimal.TryParse(COD, out CODO))
                        {
                            oDeliveryNoticeModel.COD = CODO;
                        }
                        else
                        {
                            isSuccess = false;
                            sb.AppendLine(string.Format("Field 'C.O.D' incorrect column format"));
                        }
                        #endregion
                        if (isSuccess)
                        {
                            oDeliveryNoticeModel.CreaterId = userSession.UserId;
                            oDeliveryNoticeModel.Status = DeliveryNoticeStatus.Incoming;
                            // The generic helper builds the insert from the notice's populated
                            // properties, including the creator and the Incoming status set just
                            // above.
                            SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<DeliveryNoticeModel>(oDeliveryNoticeModel);
                            DOSql = string.Format(@"insert T_SAL_DELIVERYNOTICE {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                            int id = conn.QueryFirstOrDefault<int>(DOSql, oDeliveryNoticeModel);
                            // An identity of 0 or less marks the row Fail without an error
                            // message.
                            if (id > 0)
                            {
                                importDeliveryNoticeModel.Id = id;
                                importDeliveryNoticeModel.Status = "Success";
                                //记录操作日志
                                CommonDALHelper.WriteOperateLog(new OperationLogModel
                                {
                                    UserId = userSession.UserId,
                                    BillId = id,
                                    TableName = DBTableName.DeliveryNotice,
                                    OperateDate = DateTime.Now.ToString(),
                                    OperateType = OperationLogType.Modify,
                                    Contents = "Create Delivery Infomation",
                                    JsonData = JsonConvert.SerializeObject(oDeliveryNoticeModel)
                                }, null, null);
                            }
                            else
                            {
                                importDeliveryNoticeModel.Status = "Fail";
                            }
                        }
                        else
                        {
                            importDeliveryNoticeModel.Status = "Fail";
                            importDeliveryNoticeModel.ErrorMessage = sb.ToString();
                        }
                        lstImportDeliveryNoticeModel.Add(importDeliveryNoticeModel);
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Ordering by the status string puts Fail rows before Success rows.
            lstImportDeliveryNoticeModel = lstImportDeliveryNoticeModel.OrderBy(i => i.Status).ToList();
            return lstImportDeliveryNoticeModel;
        }

        /// <summary>
        /// Spreadsheet import for the DEX layout: headers differ, several fields are fixed or left
        /// blank, and every inserted notice gets Company "DEX", which AddTrack later uses to choose
        /// the HTTP tracking branch.
        /// </summary>
        public static List<ImportDeliveryNoticeModel> ImportData_DEX(UserSession userSession, ImportDataModel importDataModel)
        {
            List<ImportDeliveryNoticeModel> lstImportDeliveryNoticeModel = new List<ImportDeliveryNoticeModel>();
            try
            {
                if (string.IsNullOrWhiteSpace(importDataModel.FilePath))
                {
                    throw new Exception("The file path cannot be empty!");
                }
                string fileFullPath = string.Format("{0}{1}", ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath), importDataModel.FilePath);
                if (!File.Exists(fileFullPath))
                {
                    throw new Exception("The uploaded file was not found!");
                }
                DataTable dataTable = new DataTable();
                ExcelHeper.ReadExcelFile(fileFullPath, ref dataTable, "直派");

                if (dataTable == null || dataTable.Rows.Count == 0)
                    throw new Exception("File content is empty!");
                #region 校验文件字段
                List<string> columnNames = new List<string>();
                columnNames.Add("快递单号(CONNOTE)");
                columnNames.Add("品名(Description)");
                columnNames.Add("件数(pcs)");
                columnNames.Add("数量(quantity)");
                columnNames.Add("总体积(CBM)");
                // This header holds a carriage return and line feed, so the sheet's header cell
                // must contain the same line break; the comparison ignores only case.
                columnNames.Add("金额\r\nrmb");
                columnNames.Add("电话");
                columnNames.Add("地址");
                columnNames.Add("姓名");
                columnNames.Add("邮编");
                List<string> notExistColNames = new List<string>();
                List<string> xx = new List<string>();
                foreach (string columnName in columnNames)
                {
                    bool con = false;
                    foreach (DataColumn dataColumn in dataTable.Columns)
                    {
                        xx.Add(dataColumn.ColumnName);
                        if (string.Compare(dataColumn.ColumnName, columnName, true) == 0)
                        {
                            con = true;
                            break;
                        }
                    }
                    if (!con)
                    {
                        notExistColNames.Add(columnName);
                    }
                }
                if (notExistColNames.Count > 0)
                {
                    throw new Exception(string.Format("The columns field：{0} not found! ", string.Join(";", notExistColNames)));
                }
                #endregion
                // Unlike ImportData, this loop starts at row 0, so every table row is processed.
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    DataRow dataRow = dataTable.Rows[i];
                    DeliveryNoticeModel oDeliveryNoticeModel = new DeliveryNoticeModel();
                    ImportDeliveryNoticeModel importDeliveryNoticeModel = new ImportDeliveryNoticeModel();
                    string DONO = Convert.ToString(dataRow["快递单号(CONNOTE)"]);
                    // Rows without a D.O. number are skipped silently and produce no result entry.
                    if (string.IsNullOrWhiteSpace(DONO))
                    {
                        continue;
                    }
                    string CTNStr = Convert.ToString(dataRow["件数(pcs)"]);
                    string CBMStr = Convert.ToString(dataRow["总体积(CBM)"]);
                    string COD = Convert.ToString(dataRow["金额\r\nrmb"]);
                    string Phone = Convert.ToString(dataRow["电话"]);
                    string Address = Convert.ToString(dataRow["地址"]);
                    string Consignee = Convert.ToString(dataRow["姓名"]);
                    string PostCode = Convert.ToString(dataRow["邮编"]);

                    // Date is the current server time in its default format, and ContainerNO,
                    // MarkNo and JOBNO are blank because the sheet has no such columns.
                    importDeliveryNoticeModel.Date = System.DateTime.Now.ToString();
                    importDeliveryNoticeModel.ContainerNO = "";
                    importDeliveryNoticeModel.MarkNo = "";
                    importDeliveryNoticeModel.JOBNO = "";
                    importDeliveryNoticeModel.DONO = DONO;
                    importDeliveryNoticeModel.Address = Address;
                    importDeliveryNoticeModel.PostCode = PostCode;
                    importDeliveryNoticeModel.Consignee = Consignee;
                    importDeliveryNoticeModel.Phone = Phone;
                    importDeliveryNoticeModel.WeightA = "0";
                    importDeliveryNoticeModel.CTN = CTNStr;
                    importDeliveryNoticeModel.CBM = CBMStr;
                    importDeliveryNoticeModel.COD = COD;
                    #region 数据解析
                    string DOSql = string.Format(@"Select FID as Id from T_SAL_DELIVERYNOTICE where FDONO=@DONO;");
                    using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        if (string.IsNullOrWhiteSpace(DONO))
                        {
                            importDeliveryNoticeModel.Status = "Fail";
                            importDeliveryNoticeModel.ErrorMessage = string.Format("D. O. No. cannot be empty!", DONO);
                            lstImportDeliveryNoticeModel.Add(importDeliveryNoticeModel);
                            continue;
                        }
                        string existDO = conn.QueryFirstOrDefault<string>(DOSql, new { DONO = DONO });
                        if (!string.IsNullOrWhiteSpace(existDO))
                        {
                            importDeliveryNoticeModel.Status = "Fail";
                            importDeliveryNoticeModel.ErrorMessage = string.Format("D.O. No.{0} duplicate import not allowed!", DONO);
                            lstImportDeliveryNoticeModel.Add(importDeliveryNoticeModel);
                            continue;
                        }
                        oDeliveryNoticeModel.Customer = "";
                        oDeliveryNoticeModel.ContainerNO = "";
                        oDeliveryNoticeModel.MarkNo = "";
                        oDeliveryNoticeModel.JOBNO = "";
                        oDeliveryNoticeModel.DONO = DONO;
                        oDeliveryNoticeModel.Date = System.DateTime.Now.ToString();
                        if (string.IsNullOrWhiteSpace(Address))
                        {
                            importDeliveryNoticeModel.Status = "Fail";
                            importDeliveryNoticeModel.ErrorMessage = string.Format("Address  cannot be empty!");
                            lstImportDeliveryNoticeModel.Add(importDeliveryNoticeModel);
                            continue;
                        }
                        oDeliveryNoticeModel.Address = Address;
                        if (string.IsNullOrWhiteSpace(PostCode))
                        {
                            importDeliveryNoticeModel.Status = "Fail";
                            importDeliveryNoticeModel.ErrorMessage = string.Format("Postal Code cannot be empty!");
                            lstImportDeliveryNoticeModel.Add(importDeliveryNoticeModel);
                            continue;
                        }
                        oDeliveryNoticeModel.PostCode = PostCode;
                        if (string.IsNullOrWhiteSpace(Consignee))
                        {
                            importDeliveryNoticeModel.Status = "Fail";
                            importDeliveryNoticeModel.ErrorMessage = string.Format("Consignee cannot be empty!");
                            lstImportDeliveryNoticeModel.Add(importDeliveryNoticeModel);
                            continue;
                        }
                        oDeliveryNoticeModel.Consignee = Consignee;
                        if (string.IsNullOrWhiteSpace(Phone))
                        {
                            importDeliveryNoticeModel.Status = "Fail";
                            importDeliveryNoticeModel.ErrorMessage = string.Format("Phone NO. cannot be empty!");
                            lstImportDeliveryNoticeModel.Add(importDeliveryNoticeModel);
                            continue;
                        }
                        oDeliveryNoticeModel.Phone = Phone;

                        decimal WeightA = 0;
                        decimal CBM = 0;
                        decimal CODO = 0;
                        decimal CBMV = 0;
                        int CTN = 0;
                        decimal WeightV = 0;
                        decimal TotalCBM = 0;
                        decimal TotalWeight = 0;
                        bool isSuccess = true;
                        StringBuilder sb = new StringBuilder();
                        // Weight-A is fixed at "0", so its empty and format checks always pass and
                        // WeightA is stored as 0.
                        string WeightAStr1 = "0";
                        if (string.IsNullOrWhiteSpace(WeightAStr1))
                        {
                            importDeliveryNoticeModel.Status = "Fail";
                            importDeliveryNoticeModel.ErrorMessage = string.Format("Weight-A cannot be empty!");
                            lstImportDeliveryNoticeModel.Add(importDeliveryNoticeModel);
                            continue;
                        }
                        if (decimal.TryParse(WeightAStr1, out WeightA))
                        {
                            oDeliveryNoticeModel.WeightA = WeightA;
                        }
                        else
                        {
                            isSuccess = false;
                            sb.AppendLine(string.Format("Field 'Weight-A' incorrect column format"));
                        }
                        if (string.IsNullOrWhiteSpace(CTNStr))
                        {
                            importDeliveryNoticeModel.Status = "Fail";
                            importDeliveryNoticeModel.ErrorMessage = string.Format("CTN cannot be empty!");
                            lstImportDeliveryNoticeModel.Add(importDeliveryNoticeModel);
                            continue;
                        }
                        if (int.TryParse(CTNStr, out CTN))
                        {
                            oDeliveryNoticeModel.CTN = CTN;
                        }
                        else
                        {
                            isSuccess = false;
                            sb.AppendLine(string.Format("Field 'CTN' incorrect column format"));
                        }
                        if (string.IsNullOrWhiteSpace(CBMStr))
                        {
                            importDeliveryNoticeModel.Status = "Fail";
                            importDeliveryNoticeModel.ErrorMessage = string.Format("CBM cannot be empty!");
                            lstImportDeliveryNoticeModel.Add(importDeliveryNoticeModel);
                            continue;
                        }
                        if (decimal.TryParse(CBMStr, out CBM))
                        {
                            oDeliveryNoticeModel.CBM = CBM;

                        }
                        else
                        {
                            isSuccess = false;
                            sb.AppendLine(string.Format("Field 'CBM' incorrect column format"));
                        }

                        if (string.IsNullOrWhiteSpace(COD))
                        {
                            COD = "0";
                        }
                        if (decimal.TryParse(COD, out CODO))
                        {
                            oDeliveryNoticeModel.COD = CODO;
                        }
                        else
                        {
                            isSuccess = false;
                            sb.AppendLine(string.Format("Field 'C.O.D' incorrect column format"));
                        }
                        #endregion
                        if (isSuccess)
                        {
                            oDeliveryNoticeModel.CreaterId = userSession.UserId;
                            oDeliveryNoticeModel.Status = DeliveryNoticeStatus.Incoming;
                            // Company is set only on this import path; ImportData leaves it unset.
                            oDeliveryNoticeModel.Company = "DEX";
                            SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<DeliveryNoticeModel>(oDeliveryNoticeModel);
                            DOSql = string.Format(@"insert T_SAL_DELIVERYNOTICE {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                            int id = conn.QueryFirstOrDefault<int>(DOSql, oDeliveryNoticeModel);
                            if (id > 0)
                            {
                                importDeliveryNoticeModel.Id = id;
                                importDeliveryNoticeModel.Status = "Success";
                                //记录操作日志
                                CommonDALHelper.WriteOperateLog(new OperationLogModel
                                {
                                    UserId = userSession.UserId,
                                    BillId = id,
                                    TableName = DBTableName.DeliveryNotice,
                                    OperateDate = DateTime.Now.ToString(),
                                    OperateType = OperationLogType.Modify,
                                    Contents = "Create Delivery Infomation",
                                    JsonData = JsonConvert.SerializeObject(oDeliveryNoticeModel)
                                }, null, null);
                            }
                            else
                            {
                                importDeliveryNoticeModel.Status = "Fail";
                            }
                        }
                        else
                        {
                            importDeliveryNoticeModel.Status = "Fail";
                            importDeliveryNoticeModel.ErrorMessage = sb.ToString();
                        }
                        lstImportDeliveryNoticeModel.Add(importDeliveryNoticeModel);
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            lstImportDeliveryNoticeModel = lstImportDeliveryNoticeModel.OrderBy(i => i.Status).ToList();
            return lstImportDeliveryNoticeModel;
        }

        /// <summary>
        /// Sets one status on a batch of notices given by D.O. number, after confirming that every
        /// number exists. Each notice that moves into Outgoing from another status gets a tracking
        /// step, and every notice gets a log entry.
        /// </summary>
        public static bool BatchCheckState(UserSession userSession, BatchDeliveryNoticeModel batchDeliveryNoticeModel)
        {
            bool result = false;
            try
            {
                if (batchDeliveryNoticeModel == null || batchDeliveryNoticeModel.DONOCollection == null || batchDeliveryNoticeModel.DONOCollection.Count == 0)
                {
                    throw new Exception("Insert content cannot be empty!");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //重新校验一遍物流单号，系统中记录是否存在
                    List<string> doNOLists = new List<string>();
                    // Duplicate D.O. numbers in the request are collapsed before the lookup.
                    doNOLists = batchDeliveryNoticeModel.DONOCollection.Select(item => item.DONO).Distinct().ToList();
                    string sql = string.Format(@"select FID as Id,FDONO as DONO,FSTATE State,FCOMPANY Company,FSTATUS as Status  from T_SAL_DELIVERYNOTICE where FDONO in @DONOS;");
                    List<DeliveryNoticeModel> deliveryNoticeModels = conn.Query<DeliveryNoticeModel>(sql, new { DONOS = doNOLists }).ToList();
                    if (deliveryNoticeModels == null || deliveryNoticeModels.Count == 0)
                    {
                        throw new Exception(string.Format("D.O. No. {0} is not found, please check!", string.Join(";", doNOLists)));
                    }
                    // Every requested number must match at least one notice; unmatched numbers are
                    // listed in the exception and nothing is updated.
                    List<string> notExistList = doNOLists.Except(deliveryNoticeModels.Select(i => i.DONO).Distinct().ToList()).ToList();
                    if (notExistList != null && notExistList.Count > 0)
                    {
                        throw new Exception(string.Format("D.O. No. {0} is not found, please check!", string.Join(";", notExistList)));
                    }



                    // The check-in operator and date are overwritten whatever status is being set,
                    // and every matched row is updated, including several rows that share one D.O.
                    // number.
                    sql = string.Format(@"Update T_SAL_DELIVERYNOTICE set FSTATUS=@Status,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE()
                                                        ,FCHECKINOPERAERID=@CheckInOperaterId,FCHECKINDATE=GETDATE()                                                          
                                                        where  FID in @Ids;");
                    int countNum = conn.Execute(sql, new
                    {
                        Status = batchDeliveryNoticeModel.State,
                        ModifierId = userSession.UserId,
                        Ids = deliveryNoticeModels.Select(i => i.Id).ToList()
                        ,CheckInOperaterId=userSession.UserId
                    });
                    result = countNum > 0 ? true : false;
                    if (result)
                    {
                        //记录操作日志
                        List<OperationLogModel> operationLogModels = new List<OperationLogModel>();
                        foreach (DeliveryNoticeModel oDeliveryNotice in deliveryNoticeModels)
                        {
                            // batchDeliveryNoticeModel.State is the value written to FSTATUS,
                            // while each notice's Status is the one loaded before the update, so
                            // this picks out a real move into Outgoing and tracks it with "SSD".
                            if (batchDeliveryNoticeModel.State == DeliveryNoticeStatus.Outgoing && oDeliveryNotice.Status != DeliveryNoticeStatus.Outgoing)
                            {
                                oDeliveryNotice.platform = "SSD";
                                AddTrack(oDeliveryNotice);
                            }
                            operationLogModels.Add(new OperationLogModel
                            {
                                UserId = userSession.UserId,
                                BillId = oDeliveryNotice.Id,
                                TableName = DBTableName.DeliveryNotice,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = OperationLogType.Modify,
                                Contents = "Batch CheckState",
                                JsonData = JsonConvert.SerializeObject(batchDeliveryNoticeModel)
                            });
                        }
                        CommonDALHelper.WriteOperateLog(operationLogModels, null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Deletes notices by id without a log entry; ids that match no row are ignored, and true
        /// means at least one row was deleted.
        /// </summary>
        public static bool BatchDeleteDeliveryNotice(BatchDeliveryNoticeModel batchDeliveryNoticeModel)
        {
            bool result = false;
            try
            {
                if (batchDeliveryNoticeModel == null || batchDeliveryNoticeModel.IdCollection == null || batchDeliveryNoticeModel.IdCollection.Count == 0)
                {
                    throw new Exception("DO.NO. ID cannot be empty！!");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"delete T_SAL_DELIVERYNOTICE where FID in @Ids;");
                    int countNum = conn.Execute(sql, new { Ids = batchDeliveryNoticeModel.IdCollection });
                    result = countNum > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Assigns one driver to a batch of notices by id and logs each requested id; true means at
        /// least one row changed.
        /// </summary>
        public static bool BatchTransferDriver(UserSession userSession, BatchDeliveryNoticeModel batchDeliveryNoticeModel)
        {
            bool result = false;
            try
            {
                if (batchDeliveryNoticeModel == null || batchDeliveryNoticeModel.IdCollection == null || batchDeliveryNoticeModel.IdCollection.Count == 0)
                {
                    throw new Exception("DO.NO. ID cannot be empty！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"Update T_SAL_DELIVERYNOTICE set FDRIVERID=@DriverId,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE()                                                     
                                                        where  FID in @Ids;");
                    int countNum = conn.Execute(sql, new
                    {
                        DriverId = batchDeliveryNoticeModel.DriverId,
                        ModifierId = userSession.UserId,
                        Ids = batchDeliveryNoticeModel.IdCollection
                    });
                    result = countNum > 0 ? true : false;
                    if (result)
                    {
                        //记录操作日志
                        List<OperationLogModel> operationLogModels = new List<OperationLogModel>();
                        // A log entry is built for every requested id, including ids that matched
                        // no row, and each id must be numeric for Convert.ToInt64.
                        foreach (string id in batchDeliveryNoticeModel.IdCollection)
                        {
                            operationLogModels.Add(new OperationLogModel
                            {
                                UserId = userSession.UserId,
                                BillId = Convert.ToInt64(id),
                                TableName = DBTableName.DeliveryNotice,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = OperationLogType.Modify,
                                Contents = "Batch Transfer Driver",
                                JsonData = JsonConvert.SerializeObject(batchDeliveryNoticeModel)
                            });
                        }


                        CommonDALHelper.WriteOperateLog(operationLogModels, null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Counts delivery notices in total and per status; every counter starts at 0, so an empty
        /// result returns all zeros.
        /// </summary>
        public static SummaryDeliveryNotieModel QuerySummaryDeliveryNotice(UserSession userSession)
        {
            SummaryDeliveryNotieModel summary = new SummaryDeliveryNotieModel();
            summary.All = 0;
            summary.CheckIn = 0;
            summary.CheckOut = 0;
            summary.Incoming = 0;
            summary.OutForDelivery = 0;
            summary.Delivered = 0;
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // All notices are loaded through QueryDeliveryNotice with an empty model, so
                    // only its default filtering applies and the counting happens in memory.
                    List<DeliveryNoticeModel> lstModel = QueryDeliveryNotice(userSession, new DeliveryNoticeModel { });
                    if (lstModel != null && lstModel.Count > 0)
                    {
                        summary.All = lstModel.Count;
                        // All counts rows, while each status counts distinct D.O. numbers with
                        // case-insensitive matching. Example: two Incoming rows sharing one D.O.
                        // number and one CheckIn row give All 3, Incoming 1 and CheckIn 1.
                        // Statuses not listed here appear only in All.
                        summary.Incoming = lstModel.Where(i => string.Compare(i.Status, DeliveryNoticeStatus.Incoming, true) == 0).Select(i => i.DONO).Distinct().ToList().Count;
                        summary.CheckIn = lstModel.Where(i => string.Compare(i.Status, DeliveryNoticeStatus.CheckIn, true) == 0).Select(i => i.DONO).Distinct().ToList().Count;
                        summary.CheckOut = lstModel.Where(i => string.Compare(i.Status, DeliveryNoticeStatus.CheckOut, true) == 0).Select(i => i.DONO).Distinct().ToList().Count;
                        summary.OutForDelivery = lstModel.Where(i => string.Compare(i.Status, DeliveryNoticeStatus.OutForDelivery, true) == 0).Select(i => i.DONO).Distinct().ToList().Count;
                        summary.Delivered = lstModel.Where(i => string.Compare(i.Status, DeliveryNoticeStatus.Delivered, true) == 0).Select(i => i.DONO).Distinct().ToList().Count;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return summary;
        }

        /// <summary>
        /// Puts notices on a shelf: the given numbers are matched by D.O. or mark number within one
        /// JOBNO, and the whole batch is refused if any match is Incoming or CheckOut.
        /// </summary>
        public static bool PutOnShelf(UserSession userSession, OnShelfModel onShelfModel)
        {
            bool result = false;
            try
            {
                // A null model fails here; a null JOBNO fails when it is trimmed below.
                if (string.IsNullOrWhiteSpace(onShelfModel.ShelfNO) || onShelfModel.lstDONO == null || onShelfModel.lstDONO.Count == 0)
                {
                    throw new Exception("Shelf No and D.O.No. cannot be empty during shelf operation. Please check！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"select FID as Id ,FSHELFNO as ShelfNO ,FSTATUS as Status,FMarkNO as MarkNo,FDONO as DONO from T_SAL_DELIVERYNOTICE 
                        where (FDONO in @DONO or FMARKNO in @DONO) and FJOBNO=@JOBNO;");
                    // Dapper expands lstDONO into both IN lists. Requested numbers that match
                    // nothing are ignored as long as at least one notice matches.
                    List<DeliveryNoticeModel> deliveryNoticeModels = conn.Query<DeliveryNoticeModel>(sql, new { DONO = onShelfModel.lstDONO, JOBNO = onShelfModel.JOBNO.Trim() }).ToList();
                    if (deliveryNoticeModels != null && deliveryNoticeModels.Count > 0)
                    {
                        List<string> lstIncomingDONos = new List<string>();
                        List<string> lstCheckOutDONos = new List<string>();
                        foreach (DeliveryNoticeModel deliveryNoticeModel in deliveryNoticeModels)
                        {
                            if (deliveryNoticeModel.Status == DeliveryNoticeStatus.Incoming)
                            {
                                lstIncomingDONos.Add(deliveryNoticeModel.DONO);
                            }
                            else if (deliveryNoticeModel.Status == DeliveryNoticeStatus.CheckOut)
                            {
                                lstCheckOutDONos.Add(deliveryNoticeModel.DONO);
                            }
                        }
                        // Incoming notices are reported first; CheckOut notices are reported only
                        // when no Incoming notice is present.
                        if (lstIncomingDONos != null && lstIncomingDONos.Count > 0)
                        {
                            throw new Exception(string.Format("D.O.NO: {0} status is Incoming,cannot be put on the shelf", string.Join(";", lstIncomingDONos)));
                        }
                        if (lstCheckOutDONos != null && lstCheckOutDONos.Count > 0)
                        {
                            throw new Exception(string.Format("D.O.NO: {0} status is CheckOut,cannot be put on the shelf", string.Join(";", lstCheckOutDONos)));
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format("D.O.NO/MarkNO: {0} not founded", string.Join(";", onShelfModel.lstDONO)));
                    }
                    List<long> Ids = deliveryNoticeModels.Select(i => i.Id.GetValueOrDefault()).ToList();
                    sql = string.Format(@"update T_SAL_DELIVERYNOTICE set FMODIFYDATE=getdate(),FMODIFIERID=@ModifierId
                                                        ,FSHELFNO=@ShelfNO
                                                        where FID in @Ids;");
                    // True when at least one row changed; every matched notice receives the same
                    // shelf number.
                    int count = conn.Execute(sql, new { ModifierId = userSession.UserId, ShelfNO = onShelfModel.ShelfNO, Ids = Ids });
                    result = count > 0 ? true : false;
                    // A separate single-entry log list is written for each notice, using the
                    // still-open connection.
                    foreach (DeliveryNoticeModel deliveryNoticeModel in deliveryNoticeModels)
                    {
                        List<OperationLogModel> operationLogModels = new List<OperationLogModel>();
                        operationLogModels.Add(new OperationLogModel
                        {
                            UserId = userSession.UserId,
                            BillId = deliveryNoticeModel.Id,
                            TableName = DBTableName.DeliveryNotice,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.OnShelf,
                            Contents = string.Format("DONO{0}上架到{1}", deliveryNoticeModel.DONO, onShelfModel.ShelfNO),
                            JsonData = JsonConvert.SerializeObject(onShelfModel),
                            Remarks=""
                        });
                        CommonDALHelper.WriteOperateLog_E(operationLogModels,conn);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Posts one waybill tracking event as JSON to the configured url with the API-Key header
        /// and turns the response into a success or failure result.
        /// </summary>
        public static HttpResponseModel PustTrackEvents(PustTrackModel pustTrackModel)
        {
            HttpResponseModel oHttpResponse = new HttpResponseModel();
            string posturl = url;
            Dictionary<string, string> headers = new Dictionary<string, string> { { "API-Key", apiKey } };
            var data = new
            {
                AWBNum = pustTrackModel.AWBNum,
                Location = pustTrackModel.Location,
                ActionDateTime = pustTrackModel.ActionDateTime,
                Status = pustTrackModel.Status,
                ReceivedBy = pustTrackModel.ReceivedBy,
                Remarks = pustTrackModel.Remarks
            };
            // Property names of the anonymous object become the JSON keys, so renaming them
            // changes the request body.
            var postData = JsonConvert.SerializeObject(data);
            string resultJson = WayBillDALHelper.HttpPostData(posturl, postData, Encoding.UTF8, "application/json", headers);
            TrackResponseModel responseModel = JsonConvert.DeserializeObject<TrackResponseModel>(resultJson);
            // Error "0", compared as a string, means success; any other value, including null, is
            // a failure. The server's message is returned in both cases, and a response without a
            // Response object throws here.
            if (responseModel.Response.Error == "0")
            {
                oHttpResponse.code = HttpResponseCode.Success;
                oHttpResponse.msg = responseModel.Response.Message;
            }
            else
            {
                oHttpResponse.code = HttpResponseCode.Fail;
                oHttpResponse.msg = responseModel.Response.Message;
            }
            return oHttpResponse;
        }

        /// <summary>
        /// Same flow as PustTrackEvents, but posts to curl with container_num in place of AWBNum
        /// and without ReceivedBy.
        /// </summary>
        public static HttpResponseModel PustContainerTrackEvents(PustTrackModel pustTrackModel)
        {
            HttpResponseModel oHttpResponse = new HttpResponseModel();
            string posturl = curl;
            Dictionary<string, string> headers = new Dictionary<string, string> { { "API-Key", apiKey } };
            var data = new
            {
                container_num = pustTrackModel.container_num,
                Location = pustTrackModel.Location,
                ActionDateTime = pustTrackModel.ActionDateTime,
                Status = pustTrackModel.Status,
                Remarks = pustTrackModel.Remarks
            };
            var postData = JsonConvert.SerializeObject(data);
            string resultJson = WayBillDALHelper.HttpPostData(posturl, postData, Encoding.UTF8, "application/json", headers);
            TrackResponseModel responseModel = JsonConvert.DeserializeObject<TrackResponseModel>(resultJson);
            if (responseModel.Response.Error == "0")
            {
                oHttpResponse.code = HttpResponseCode.Success;
                oHttpResponse.msg = responseModel.Response.Message;
            }
            else
            {
                oHttpResponse.code = HttpResponseCode.Fail;
                oHttpResponse.msg = responseModel.Response.Message;
            }
            return oHttpResponse;
        }

       
        /// <summary>
        /// Records one tracking step for a notice, finding the support-info entry by the platform
        /// code its caller set (SIS, SSD or SOD). Companies ENT and obmedor get an internal waybill
        /// track, DEX gets an HTTP event, and any other company gets nothing and false.
        /// </summary>
        public static bool AddTrack(DeliveryNoticeModel oDeliveryNotice)
        {
            bool result = false;
            // If this lookup returns null, both branches below throw when they read its fields.
            SupportInfoModel supportInfo = CommonCache.GetSupportInfoBySupportInfoNumber(oDeliveryNotice.platform);
            if (oDeliveryNotice.Company == "ENT" || oDeliveryNotice.Company == "obmedor")
            {
                // For these companies the D.O. number must be an integer string, because it is
                // converted into the waybill id of the track.
                SupportTrackModel oSupportTrackModel = new SupportTrackModel
                {
                    WayBillId = Convert.ToInt32(oDeliveryNotice.DONO),
                    TrackId = supportInfo.Id
                };
                oSupportTrackModel.Token = oDeliveryNotice.Token;
                result = TrackDALHelper.AddWayBillTrack(oSupportTrackModel);
            }
            else if (oDeliveryNotice.Company == "DEX")
            {
                PustTrackModel pustTrack = new PustTrackModel();
                pustTrack.AWBNum = oDeliveryNotice.DONO;
                // Location is fixed text, the timestamp is the server's local time in its default
                // format, and status and remarks come from the support-info entry's EName and
                // Name.
                pustTrack.Location = "WEST MALAYSIA(西马)";
                pustTrack.ActionDateTime = DateTime.Now.ToString();
                pustTrack.Status = supportInfo.EName;
                pustTrack.Remarks = supportInfo.Name;
                HttpResponseModel oHttpResponseModel = DeliveryCompanyDALHelper.PustTrackEvents(pustTrack);
                // Only a Success response code makes the method return true.
                if (oHttpResponseModel.code == HttpResponseCode.Success)
                {
                    result = true;
                }
            }
            return result;
        }
        /// <summary>
		///派送公司查询业务逻辑
		/// </summary>
		/// <param name="userSession"></param>
        /// <param name="distributionDeliveryModel"></param>
        /// <returns></returns>
        public static List<DistributionDeliveryModel> QueryDistributionDeliveryNotice(UserSession userSession, DistributionDeliveryModel distributionDeliveryModel)
        {
            // Lists notices that can be assigned to a delivery company, joined with their waybill,
            // port and shipping channel, and optionally filtered by assignment state, generic
            // fields, keywords, date and status.
            List<DistributionDeliveryModel> list = new List<DistributionDeliveryModel>();
            try
            {
                string status = "";
                string datetype = "";
                if (distributionDeliveryModel != null && !string.IsNullOrWhiteSpace(distributionDeliveryModel.Status))
                {
                    status = distributionDeliveryModel.Status;
                    distributionDeliveryModel.Status = null;
                }
                // The condition starts without 1=1 because it is appended after fixed WHERE terms;
                // every fragment added below therefore begins with " and ".
                string condition = "  ";
                if (distributionDeliveryModel != null && !string.IsNullOrWhiteSpace(distributionDeliveryModel.IsDistribution))
                {
                    // IsDistribution "1" keeps notices that have a delivery company; any other
                    // non-blank value keeps those without one. The property is then cleared so the
                    // generic helper does not filter on it.
                    if (distributionDeliveryModel.IsDistribution == "1")
                    {
                        condition += string.Format(@" and Isnull(t1.FDELIVERYCOMPANYID,0)>0  "
                        , distributionDeliveryModel.IsDistribution);
                    }
                    else
                    {
                        condition += string.Format(@" and Isnull(t1.FDELIVERYCOMPANYID,0)=0  "
                        , distributionDeliveryModel.IsDistribution);
                    }
                    
                    distributionDeliveryModel.IsDistribution = null;
                }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<DistributionDeliveryModel>(distributionDeliveryModel);
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    condition += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    condition += " and " + searchFormateModel.QueryField;
                #region 处理查询框内的查询条件
                if (!string.IsNullOrWhiteSpace(distributionDeliveryModel.Keywords))
                {
                    distributionDeliveryModel.Keywords = string.Format("%{0}%", distributionDeliveryModel.Keywords);
                    CommonDALHelper.GetKeywordsSearchCondition(distributionDeliveryModel.FormNO, ref condition);

                }
                #endregion
                #region 处理时间选项
                if (!string.IsNullOrWhiteSpace(distributionDeliveryModel.BegEndDate))
                {
                    string[] dates = distributionDeliveryModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    condition += string.Format(" and DATEDIFF(dd,t1.FDate,'{0}')<=0 and DATEDIFF(dd,t1.FDate,'{1}')>=0 ", dates[0].Replace("'", "''"), dates[1].Replace("'", "''"));
                }

                if (!string.IsNullOrWhiteSpace(status))
                {
                    condition += string.Format(" and t1.FStatus in ('{0}') ", status.Replace("'", "''").Replace(",", "','"));
                }
                #endregion
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // The inner join on shipping method drops notices without a matching waybill
                    // or method, and methods whose number starts with DB are excluded. A notice is
                    // also dropped when any write-off record, disabled or not, has a source id
                    // equal to the notice id. Date uses style 101, month/day/year.
                    string sql = string.Format(@"select t1.FID as Id,CONVERT(nvarchar,t1.FDATE,101) as Date,t1.FCONSIGNEE as Consignee
                                                ,t1.FDONO as DONO,t1.FADDRESS as Address,t1.FPOSTCODE as PostCode,t1.FPHONE as Phone
                                                ,t1.FMARKNO as MarkNo,t1.FCTN as CTN,t1.FSTATUS as Status,t1.FREMARKS as Remarks 
                                                ,t1.FSTATE as State,t1.FCITY as City,case when Isnull(t1.FDELIVERYCOMPANYID,0)=0 then 0 else 1 end as IsDistribution
                                                ,t1.FDELIVERYCOMPANYID as DeliveryCompanyId,t3.FCOmpanyName DeliveryCompanyName
                                                ,t2.FPortId as PortId,t4.FNAME as PortName,t2.FShippingChannelId ShippingChannelId,t5.FNAME ShippingChannelName
                                                from T_SAL_DELIVERYNOTICE t1
                                                left join T_SAL_WAYBILL t2 on t1.FDONO=t2.FNUMBER
                                                left join T_BD_COMPANY t3 on t1.FDELIVERYCOMPANYID=t3.FID
                                                left join T_BD_SUPPORTINFO t4 on t2.FPortId=t4.FID
                                                left join T_BD_SHIPPINGCHANNELENTRY t5 on t2.FShippingChannelId=t5.FID
                                                inner join T_BD_SUPPORTINFO t6 on t2.FShippingMethodId=t6.FID
                                                left join T_AR_WRITEOFFRECORDS_DELIVERY t7 on t7.FSRCID=t1.FID
                                                WHERE t6.FNUMBER not like 'DB%' and isnull(t2.FNUMBER,'')<>'' and isnull(t7.FId,0)=0 {0};", condition);

                    list = conn.Query<DistributionDeliveryModel>(sql, distributionDeliveryModel).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }
        /// <summary>
        /// 批量转派送公司出货
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="batchDeliveryNoticeModel"></param>
        /// <returns></returns>
        public static bool BatchTransfDeliveryCompany(UserSession userSession, BatchDeliveryNoticeModel batchDeliveryNoticeModel)
        {
            // Assigns one delivery company to a batch of notices by id and logs every requested
            // id; true means at least one row changed.
            bool result = false;
            try
            {
                if (batchDeliveryNoticeModel == null || batchDeliveryNoticeModel.IdCollection == null || batchDeliveryNoticeModel.IdCollection.Count == 0)
                {
                    throw new Exception("DO.NO. ID cannot be empty！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"Update T_SAL_DELIVERYNOTICE set FDELIVERYCOMPANYID=@DeliveryCompanyId,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE()                                                     
                                                        where  FID in @Ids;");
                    int countNum = conn.Execute(sql, new
                    {
                        DeliveryCompanyId = batchDeliveryNoticeModel.DeliveryCompanyId,
                        ModifierId = userSession.UserId,
                        Ids = batchDeliveryNoticeModel.IdCollection
                    });
                    result = countNum > 0 ? true : false;
                    if (result)
                    {
                        //记录操作日志
                        List<OperationLogModel> operationLogModels = new List<OperationLogModel>();
                        foreach (string id in batchDeliveryNoticeModel.IdCollection)
                        {
                            operationLogModels.Add(new OperationLogModel
                            {
                                UserId = userSession.UserId,
                                BillId = Convert.ToInt64(id),
                                TableName = DBTableName.DeliveryNotice,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = OperationLogType.Modify,
                                Contents = "Batch Transfer Delivery Company",
                                JsonData = JsonConvert.SerializeObject(batchDeliveryNoticeModel)
                            });
                        }


                        CommonDALHelper.WriteOperateLog(operationLogModels, null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion
    }
}
