/*
 * Pays waybills from a customer's balance or coupons, binds and unbinds coupons on waybill fees,
 * and maintains expenditure records. UsedCouponWriteoffWaybill first checks that the customer's
 * available balance covers the summed write-off amounts. In one transaction it then rejects
 * waybills that are already written off, records coupon and points use, and inserts a write-off
 * record for each positive amount. It also deletes credit rows, logs the change, and refreshes the
 * customer card and write-off info before committing. WaybillUsedCoupon and
 * WaybillCancelUsedCoupon attach or detach a coupon and recompute the fee's actual payment. The
 * expenditure methods build SQL from the model through GetSearchFormate and refuse to change rows
 * whose FWriteOFFStatus is 1.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using HttpCache = System.Web.HttpContext;
using Newtonsoft.Json;


namespace MIROVIA.Services.LY.DAL
{
    public partial class WriteOffDALHelper
    {

        /// <summary>
        /// 余额或者优惠券付款 当时只传运单id和对应的核销金额
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="writeOffByManualModel"></param>
        /// <returns></returns>
        public static bool UsedCouponWriteoffWaybill(UserSession userSession, WriteOffByManualModel writeOffByManualModel)
        {
            // Stays false until the commit succeeds; every failure path throws rather than
            // returning false.
            bool result = false;

            logger.Info("方法UsedCouponWriteoffWaybill，等待动态计算消费金额");
            try
            {
                if (writeOffByManualModel == null || writeOffByManualModel.CustomerId == 0 || writeOffByManualModel.WayBillCollection == null || writeOffByManualModel.WayBillCollection.Count == 0) throw new Exception("传入参数不对！");

                // Only positive amounts count, and a null amount compares false so it is excluded;
                // amounts 50, 0, -10 and null sum to 50.
                var allWriteOffAmount = writeOffByManualModel.WayBillCollection.Where(i => i.WriteOffAmount > 0).Sum(i => i.WriteOffAmount.GetValueOrDefault());


                // Only the first row for this customer and form number is used, and its
                // BalanceAmount is the limit for the whole batch.
                var customerWriteOff = WriteOffDALHelper.QueryWriteOffData(writeOffByManualModel.CustomerId.ToString(), writeOffByManualModel.FormNO).FirstOrDefault();

                // With balance 40 and a total of 50 this throws before any connection is opened,
                // so nothing is written.
                if (customerWriteOff == null || customerWriteOff.BalanceAmount < allWriteOffAmount) throw new Exception("没有可用的余额及信用额度，请核查！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // Every later write that receives conn and trans joins this transaction; if an
                    // exception leaves the using block before Commit, disposing the connection
                    // discards the uncommitted work.
                    IDbTransaction trans = conn.BeginTransaction();
                    // Includes every item, even those with zero amounts, so a waybill already
                    // written off blocks the whole call.
                    var waybillIds = writeOffByManualModel.WayBillCollection.Select(i => i.WayBillId).ToList();
                    // Only active records count (FDISABLESTATUS null or 0); Dapper expands "in
                    // @Ids" into one parameter per list element.
                    var sql = string.Format(@"select FSRCID from T_AR_WriteOffRecords where isnull(FDISABLESTATUS,0)=0 and FSRCID in @Ids   ");
                    var listExisted = conn.Query<string>(sql, new { Ids = waybillIds }, trans).ToList();
                    if (listExisted != null && listExisted.Count > 0)
                    {
                        // All conflicting ids appear in the message, comma-joined, for example
                        // "12,15".
                        throw new Exception(string.Format("运单{0}已核销，请核查！", string.Join(",", listExisted.ToArray())));
                    }

                    sql = "";
                    // Coupon and points usage is recorded for every item before the amount test,
                    // so items with zero or negative amounts still record usage but get no
                    // write-off row.
                    foreach (var item in writeOffByManualModel.WayBillCollection)
                    {
                        var writeoffType = "余额付款";
                        var waybillno = ((item.WayBillId).ToString());
                        var customerCouponId = item.CustomerCouponId;
                        var userIntegral = item.UserIntegral;
                        var writeoffcustomerId = ToolClass.Transformation.ToInt(writeOffByManualModel.CustomerId);
                        var payeeAmount = (decimal?)null;
                        var integralConsumption = item.Coupon;
                        var pointConsumption = item.PointsAmount;
                        // This call is passed neither the connection nor the transaction opened
                        // above.
                        WayBillDALHelper.UserCouponAndIntergral(writeoffType, waybillno, customerCouponId, userIntegral, writeoffcustomerId, payeeAmount, integralConsumption, pointConsumption);

                        // A null amount compares false here, so such an item goes on to the
                        // insert.
                        if (item.WriteOffAmount <= 0) continue;

                        // The sequence is drawn on the same connection and transaction, once for
                        // each record inserted.
                        var seq = CommonFunctionDALHelper.GetWriteOffSeq(conn, trans);

                        sql = $@"insert T_AR_WRITEOFFRECORDS(FWRITEOFFSEQ,FCUSTOMERID,FCURRENCYID,FSRCTYPE,FSRCID,FWRITEOFFAMOUNT,FWRITEOFFTYPE,FCREATERID)
                                                                                values (@WriteOffSeq,@CustomerId,@CurrencyId,@SrcType,@SrcId,@WriteOffAmount,@WriteOffType,@CreaterId);";

                        // Currency comes from the customer's write-off row; source type is WayBill
                        // and write-off type is Balance for every row.
                        conn.Execute(sql, new
                        {
                            WriteOffSeq = seq,
                            CustomerId = writeOffByManualModel.CustomerId,
                            CurrencyId = customerWriteOff.CurrencyId,
                            SrcType = WriteOffSrcType.WayBill,
                            SrcId = item.WayBillId,
                            WriteOffAmount = item.WriteOffAmount,
                            WriteOffType = WriteOffType.Balance,
                            CreaterId = userSession.UserId
                        }, trans);

                        // Once the waybill is written off, its rows in T_BD_CUSTOMERCREDIT_W are
                        // deleted; only the Id parameter is bound.
                        conn.Execute(string.Format(@"delete T_BD_CUSTOMERCREDIT_W where FWAYBILLID=@Id;", waybillIds), new { Id = item.WayBillId }, trans);

                        // The log row goes into the same transaction, with the whole item
                        // serialized as JSON for reference.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = item.WayBillId,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Create,
                            Contents = string.Format("使用优惠券并手工核销运单{0}", item.WayBillId),
                            JsonData = JsonConvert.SerializeObject(item)
                        }, conn, trans);

                    }
                    // Uses ">= 0", so zero-amount items are kept while negative and null amounts
                    // are dropped; null ids become 0 and duplicates collapse, e.g. (5, 30), (5,
                    // 0), (7, -1) gives [5].
                    var waybillIdList = writeOffByManualModel.WayBillCollection.Where(x => x.WriteOffAmount >= 0).Select(i => i.WayBillId.GetValueOrDefault()).Distinct().ToList();

                    // A form number containing "DL_" in any case changes LoginType on the caller's
                    // session object before UpdateCustoemrCard reads it.
                    if (!string.IsNullOrWhiteSpace(writeOffByManualModel.FormNO) && writeOffByManualModel.FormNO.ToUpper().Contains("DL_")) userSession.LoginType = "代理";

                    // The customer card is updated before the write-off info, and both run inside
                    // the transaction, so either failure prevents the commit.
                    UpdateCustoemrCard(writeOffByManualModel.CustomerId.GetValueOrDefault(), conn, trans, userSession);

                    UpdateWriteOffInfo(userSession, conn, waybillIdList, writeOffByManualModel.CustomerId.GetValueOrDefault(), trans);

                    trans.Commit();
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
        /// 客户选择优惠券付款
        /// </summary>
        /// <param name="writeOffByManualModel"></param>
        /// <returns></returns>
        public static bool WaybillUsedCoupon(WriteOffByManualModel writeOffByManualModel)
        {
            // Same contract as above: true only after commit, otherwise an exception.
            bool result = false;
            if (writeOffByManualModel == null || writeOffByManualModel.CustomerId == 0 || writeOffByManualModel.WayBillCollection == null || writeOffByManualModel.WayBillCollection.Count == 0) throw new Exception("传入参数不对！");

            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                if (conn.State == ConnectionState.Closed) conn.Open();
                // Commit happens only after the loop, so one bad item aborts the whole batch.
                IDbTransaction trans = conn.BeginTransaction();
                foreach (var item in writeOffByManualModel.WayBillCollection)
                {
                    string sql = "";

                    // A missing or non-positive waybill id rejects the whole batch.
                    if (item.WayBillId == null || item.WayBillId <= 0) { throw new Exception("运单号必须有值"); }

                    // Without a coupon, the coupon amount is forced to 0, so the fee update below
                    // sets actual payment to the full total.
                    if (item.CouponId == null || item.CouponId <= 0)
                    {
                        item.CouponId = 0;
                        item.Coupon = 0;
                    }
                    else
                    {
                        // Returns a row when the coupon is unusable: its info is unaudited (status
                        // null or 0), the customer's copy is disabled, or it is already bound to
                        // another non-zero waybill. Re-binding to the same waybill passes.
                        sql = string.Format(@"select FWAYBILLID WaybillId,b.FAUDITSTATUS Auditstatus,a.FISDISABLE IsDisable from T_BD_CUSTOMER_COUPON a left join T_BD_COUPONINFO b on b.FID=a.FCOUPONID
                                                where FCOUPONID=@CouponId and a.FCUSTOMERID = @CustomerId and (isnull(b.FAUDITSTATUS,0)=0 or isnull(a.FISDISABLE,0)=1
                                                or (Isnull(FWAYBILLID,0)<>@WayBillId and Isnull(FWAYBILLID,0)>0))  ");

                        // Any returned row rejects the item; the query only looks for rows, and
                        // none are mapped.
                        var listExisted = conn.Query<string>(sql, new { item.CouponId, customerId = writeOffByManualModel.CustomerId, item.WayBillId }, trans).ToList();

                        if (listExisted == null || listExisted.Count > 0)
                        {
                            throw new Exception($"优惠券不可使用或者已经被运单使用");
                        }

                    }

                    // The coupon amount comes from the request item. For example, total 100 with
                    // coupon 15 gives FACTUALPAYMENT 85 and FCOUPON 15.
                    sql = @"Update T_SAL_WAYBILL_FEE set FACTUALPAYMENT=FTOTALAMOUNT-@Coupon,FCOUPON=@Coupon
                                                                where FWAYBILLID=@WayBillId ;";
                    conn.Execute(sql, new { item.Coupon, item.WayBillId }, trans);


                    // The first statement unbinds whatever coupon this customer had on the waybill
                    // and the second binds the chosen one, so the order matters; swapped, the new
                    // binding would be cleared.
                    sql = @" Update  T_BD_CUSTOMER_COUPON set FWAYBILLID=0 where  FCUSTOMERID=@CustomerId and FWAYBILLID=@WayBillId; 
                                          Update  T_BD_CUSTOMER_COUPON set FWAYBILLID=@WayBillId where FCOUPONID=@CouponId and FCUSTOMERID=@CustomerId;      
                                            ";
                    conn.Execute(sql, new { CustomerId = writeOffByManualModel.CustomerId, item.WayBillId, item.CouponId }, trans);

                    logger.Info($"客户使用的优惠券");
                }

                trans.Commit();
                result = true;
            }
            return result;
        }

        /// <summary>
        /// 客户取消使用优惠券
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static bool WaybillCancelUsedCoupon(WayBillModel wayBillModel)
        {
            bool result = false;
            // A null model or a non-positive Id is rejected before any connection is opened.
            if (wayBillModel == null || wayBillModel.Id <= 0) throw new Exception("传入参数不对！");

            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                if (conn.State == ConnectionState.Closed) conn.Open();
                IDbTransaction trans = conn.BeginTransaction();

                var sql = string.Empty;
                // Finds coupons bound to this waybill that are audited (status 1) and not
                // disabled; if there are none, the cancel is refused.
                sql = string.Format(@"select FWAYBILLID WaybillId,b.FAUDITSTATUS Auditstatus,a.FISDISABLE IsDisable from T_BD_CUSTOMER_COUPON a left join T_BD_COUPONINFO b on b.FID=a.FCOUPONID
                                        where  isnull(b.FAUDITSTATUS,0)=1 and isnull(a.FISDISABLE,0)=0
                                        and Isnull(FWAYBILLID,0)=@WayBillId   ");

                var listExisted = conn.Query<string>(sql, new { WayBillId = wayBillModel.Id }, trans).ToList();

                if (listExisted == null || !(listExisted.Count > 0))
                {
                    throw new Exception($"运单{wayBillModel.Id}未使用优惠券");
                }

                // Restores the payable to the full total and zeroes the coupon, so total 100 gives
                // FACTUALPAYMENT 100.
                sql = @"Update T_SAL_WAYBILL_FEE set FACTUALPAYMENT=FTOTALAMOUNT,FCOUPON=0 where FWAYBILLID=@WayBillId ;";
                conn.Execute(sql, new { WayBillId = wayBillModel.Id }, trans);

                // Unbinds every coupon row pointing at this waybill, whichever customer holds it.
                sql = @"Update T_BD_CUSTOMER_COUPON set FWAYBILLID=0 where FWAYBILLID=@WayBillId;";
                conn.Execute(sql, new { WayBillId = wayBillModel.Id }, trans);

                logger.Info($"客户取消使用的优惠券");
                trans.Commit();
                result = true;
            }
            return result;
        }

        /// <summary>
        /// 新增支出
        /// </summary>
        /// <param name="expenditureModel"></param>
        /// <returns></returns>
        public static bool AddExpenditure(ExpenditureModel expenditureModel)
        {
            bool result = false;
            try
            {
                // Builds the column list and the value list from the model's populated properties;
                // a null result means there is nothing to insert.
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate(expenditureModel);
                if (searchModel == null) throw new Exception("插入内容不能为空！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // SCOPE_IDENTITY in the same batch returns the new row's identity, which
                    // QueryFirstOrDefault reads; Dapper opens the closed connection itself.
                    var sql = string.Format(@"insert T_AR_EXPENDITURE {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchModel.InsertField, searchModel.InsertValue);
                    int i = conn.QueryFirstOrDefault<int>(sql, expenditureModel);
                    // An identity of 0, or no value at all, reports failure.
                    result = i > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 修改支出
        /// </summary>
        /// <param name="expenditureModel"></param>
        /// <returns></returns>
        public static bool ModifyExpenditure(ExpenditureModel expenditureModel)
        {
            bool result = false;
            try
            {
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate(expenditureModel);
                if (searchModel == null) throw new Exception("更新内容不能为空！");
                // PKField becomes the whole WHERE clause, so an empty one is refused rather than
                // letting the UPDATE reach every row.
                if (string.IsNullOrWhiteSpace(searchModel.PKField)) throw new Exception("更新时不能没有主键！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Rows with FWriteOFFStatus 1 count as audited and cannot be modified.
                    var sql = string.Format($"select FID as Id from T_AR_EXPENDITURE where FId = @Id and FWriteOFFStatus=1;");

                    var list = conn.Query<string>(sql, new { expenditureModel.Id }).ToList();
                    if (list != null && list.Count > 0)
                    {
                        throw new Exception("选择的支出记录有已审核的不可删除，请反审核后再修改！");
                    }

                    // UpdateField and PKField are SQL fragments whose parameters Dapper binds from
                    // expenditureModel's properties.
                    sql = string.Format(@"Update T_AR_EXPENDITURE set {0}
                                                                where  {1};", searchModel.UpdateField, searchModel.PKField);
                    int i = conn.Execute(sql, expenditureModel);
                    // Returns the affected row count, so an Id that matches no row gives false.
                    result = i > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 删除支出
        /// </summary>
        /// <returns></returns>
        public static bool DeleteExpenditure(ExpenditureModel expenditureModel)
        {
            bool result = false;
            try
            {
                // Id must be set and non-zero before any database work.
                if (expenditureModel.Id == null || expenditureModel.Id == 0) throw new Exception("删除不能没有主键！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var sql = string.Format($"select FID as Id from T_AR_EXPENDITURE where FId = @Id and FWriteOFFStatus=1;");

                    var list = conn.Query<string>(sql, new { expenditureModel.Id }).ToList();
                    if (list != null && list.Count > 0)
                    {
                        throw new Exception("选择的支出记录有已审核的不可删除，请反审核后再删除！");
                    }

                    sql = string.Format(@"delete T_AR_EXPENDITURE where  FID=@Id;");
                    // Dapper binds @Id from the model; if no row matches, 0 rows are affected and
                    // the result is false.
                    int i = conn.Execute(sql, expenditureModel);
                    result = i > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 支出查询
        /// </summary>
        /// <param name="expenditureModel"></param>
        /// <returns></returns>
        public static List<ExpenditureModel> QueryExpenditure(UserSession userSession, ExpenditureModel expenditureModel)
        {
            List<ExpenditureModel> result = new List<ExpenditureModel>();
            try
            {
                // Company is taken out and nulled before the parameters are built, so it is not
                // treated as a plain column filter; it is applied below as a list filter instead.
                var company = "";
                if (expenditureModel != null)
                {
                    company = expenditureModel.Company;
                    expenditureModel.Company = null;
                }

                // Model properties become named parameters, and the Query* names added below join
                // them.
                var parameters = new DynamicParameters(expenditureModel);
                string queryField = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(expenditureModel.AmountRange))
                {
                    // A range such as "100-500" filters amounts from 100 to 500 inclusive; a
                    // single value gives one part and adds no filter.
                    var range = expenditureModel.AmountRange.Split('-').ToList();
                    if (range.Count > 1)
                    {
                        queryField += " and a.WriteOffAmount>=@QueryAmountFrom and a.WriteOffAmount<=@QueryAmountTo ";
                        parameters.Add("QueryAmountFrom", range[0]);
                        parameters.Add("QueryAmountTo", range[1]);
                    }
                    // Cleared before GetSearchFormate reads the model.
                    expenditureModel.AmountRange = null;
                }
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate(expenditureModel);
                // When a primary key is present, only the Id filter is applied and the other query
                // fields are ignored.
                if (!string.IsNullOrWhiteSpace(searchModel.PKField))
                {
                    queryField += $" and a.Id=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(searchModel.QueryField)) queryField += " and " + searchModel.QueryField;

                if (!string.IsNullOrWhiteSpace(expenditureModel.BegEndDate))
                {
                    // The range must contain " - " with spaces and both parts, as in "start -
                    // end"; listTime[1] is required.
                    var listTime = expenditureModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);

                    // The day-level DATEDIFF makes both ends inclusive whole days, ignoring time
                    // of day.
                    queryField += " and DATEDIFF(dd,a.WriteOffDate,@QueryBegDate)<=0 and DATEDIFF(dd,a.WriteOffDate,@QueryEndDate)>=0 ";
                    parameters.Add("QueryBegDate", listTime[0]);
                    parameters.Add("QueryEndDate", listTime[1]);
                }

                if (userSession != null && userSession.AllCompany != null)
                {
                    // The session's company list is inserted as raw text, so it must already be a
                    // comma-separated list of ids.
                    queryField += $" and a.CompanyId in ({userSession.AllCompany}) ";
                }
                if (!string.IsNullOrWhiteSpace(company))
                {
                    queryField += " and a.CompanyId in @QueryCompanyIds ";
                    // Input such as "3,'7'" becomes ["3","7"] after trimming spaces and quotes,
                    // and Dapper expands it into the IN list.
                    parameters.Add("QueryCompanyIds", company.Split(',').Select(s => s.Trim().Trim('\'')).ToList());
                }

                // queryField is passed by ref so the helper can add conditions based on the form
                // number.
                CommonFunctionDALHelper.GetDefaultProcessStatus(expenditureModel.FormNO, ref queryField);

                // Filters are written against model names with an "a." prefix; here they are
                // mapped to table columns, e.g. "a.CompanyId" becomes "t1.FCompanyId". The
                // unprefixed WriteOffStatus is mapped first, because the second replace only
                // catches "a.".
                queryField = queryField.Replace("and WriteOffStatus", "and t1.FWriteOffStatus");
                queryField = queryField.Replace("a.", "t1.F");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Newest records come first, and the date is rendered in style 20, yyyy-mm-dd
                    // hh:mi:ss.
                    var sql = string.Format(@"select t1.FId Id,t1.FCOMPANYID CompanyId,t2.FCOMPANYNAME CompanyName,t1.FWRITEOFFAMOUNT WriteOffAmount,t1.FWRITEOFFNUMBER WriteOffNumber
                                                        ,t1.FWRITEOFFTYPEID WriteOffTypeId,t3.FNAME WriteOffTypeName,t1.FWRITEOFFREMARKS WriteOffRemarks 
                                                        ,CONVERT(nvarchar,t1.FWRITEOFFDATE,20) as WriteOffDate,FWRITEOFFSTATUS WriteOffStatus
                                                        from T_AR_EXPENDITURE t1 
                                                        left join T_BD_COMPANY t2 on t1.FCOMPANYID=t2.FID
                                                        left join T_BD_SUPPORTINFO t3 on t1.FWRITEOFFTYPEID=t3.FID
                                                                where  {0}   order by t1.FId desc;", queryField);
                    result = conn.Query<ExpenditureModel>(sql, parameters).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
    }
}
