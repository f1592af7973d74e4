/*
 * Manages coupon templates (T_BD_CouponINFO) and the per-customer coupon records issued from them
 * (T_BD_CUSTOMER_COUPON): creating, editing, deleting, issuing or withdrawing, claiming, disabling
 * and listing them. Each public static method opens its own SqlConnection from ConfigHelper and
 * builds SQL by joining literal text with the field, value and key fragments that
 * CommonFunctionHelper.GetSearchFormate returns for a model, then runs it through Dapper or
 * SqlHelper. Writes that need several statements share one transaction that is committed only on
 * the success path. A coupon moves from AddCoupon through AuditCoupon (issue) to ReceiveCoupon,
 * which inserts a customer record and lowers the remaining stock. QueryCoupon is reused inside
 * ModifyCoupon and ReceiveCoupon to load existing templates, and most methods rethrow failures as
 * a new Exception whose message is a prefix plus the original message.
 */
using System.Collections.Generic;
using Dapper;
using System.Data;
using MIROVIA.Services.LY.Model;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Library;
using System;
using System.Globalization;
using System.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// The class has no fields, so calls share no state and each one creates and disposes its own
    /// connection.
    /// </summary>
    public class CouponInfoDALHelper
    {
        /// <summary>
        /// 邀请客户
        /// </summary>
        /// <param name="Inviter">邀请人</param>
        /// <param name="Invitee">受邀人</param>
        /// <returns></returns>
        public static string NewcomerInvitation(string Inviter, long? Invitee)
        {
            // Convert.ToInt64 turns a null Inviter into 0 and throws FormatException for
            // non-numeric text; there is no catch in this method, so that exception reaches the
            // caller unchanged.
            long inviterId = Convert.ToInt64(Inviter);
            /// 拼接SQL
            string sql = @"select b.*,a.FCURRENCYID,a.FCOMPANY from T_BD_CUSTOMER a left join T_BD_SUPPORTINFO b on a.FRETURNID=b.FID where a.fid=" + inviterId + ";";
            // Appending a second statement makes SqlHelper return two result sets from one round
            // trip. Table[0] holds the inviter's support-info row joined through FRETURNID, plus
            // the customer's currency and company. Table[1] holds every coupon template, which is
            // later searched in memory. If the inviter id matches no customer, Rows[0] on the
            // first table throws.
            sql += "select * from T_BD_COUPONINFO;";
            //inviter编码查询
            DataTableCollection Table = SqlHelper.Query(sql).Tables;
            //新人优惠券类型
            DataTable newInfoTable = Table[0];
            //优惠券明细
            DataTable couponInfoTable = Table[1];
            //优惠券类型
            DataRow newInfoRow = newInfoTable.Rows[0];
            /// 定义一个sql插入语句
            string insertSql = "";
            //为赠送优惠券时
            if (newInfoRow["FTYPE"].ToString() == "赠送优惠券")
            {
                //判断是否为空
                if (!String.IsNullOrWhiteSpace(newInfoRow["FNAME"].ToString()))
                {
                    //取出表一
                    DataRow couponInfoRow = couponInfoTable.Select(" FID= " + newInfoRow["FNAME"].ToString())[0];
                    //优惠券有效期
                    string BegEndDate = couponInfoRow["FBEGDATE"].ToString();
                    //判断时间是否为空
                    if (!String.IsNullOrWhiteSpace(BegEndDate))
                    {
                        // When the template has a fixed begin date, both stored dates are quoted
                        // as literals and form the tail of the VALUES list after the customer id.
                        // couponInfoRow came from Select(...)[0], so a FNAME id with no matching
                        // template row throws IndexOutOfRangeException before this point.
                        BegEndDate = ",'" + couponInfoRow["FBEGDATE"]?.ToString() + "','" + couponInfoRow["FENDDATE"]?.ToString() + "'";
                    }
                    else
                    {
                        // Without a fixed begin date the coupon is valid from now for FUSEFULLIFE
                        // days. For example, FUSEFULLIFE 30 yields
                        // ",GETDATE(),DATEADD(DD,30,GETDATE())", which SQL Server evaluates at
                        // insert time.
                        BegEndDate = ",GETDATE(),DATEADD(DD," + couponInfoRow["FUSEFULLIFE"]?.ToString() + ",GETDATE())";
                    }
                    //拼接字符串
                    insertSql += "INSERT INTO [dbo].[T_BD_CUSTOMER_COUPON](FCOUPONID,FCUSTOMERID,FBEGDATE,FENDDATE)VALUES("
                        + newInfoRow["FNAME"].ToString() + "," + inviterId + BegEndDate + ")";
                }
                //判断是否为空
                if (!String.IsNullOrWhiteSpace(newInfoRow["FREMARKS"].ToString()))
                {
                    //取出表一
                    DataRow couponInfoRow = couponInfoTable.Select(" FID= " + newInfoRow["FREMARKS"].ToString())[0];
                    //优惠券有效期
                    string BegEndDate = couponInfoRow["FBEGDATE"].ToString();
                    //判断时间是否为空
                    if (!String.IsNullOrWhiteSpace(BegEndDate))
                    {
                        // Same window rule as the first block, but here FREMARKS holds the
                        // template id and the row goes to the invitee. In the first block the
                        // FNAME template goes to the inviter, so one invitation can produce two
                        // inserts in one batch.
                        BegEndDate = ",'" + couponInfoRow["FBEGDATE"]?.ToString() + "','" + couponInfoRow["FENDDATE"]?.ToString() + "'";
                    }
                    else
                    {
                        // In the gift-amount branch below, FREMARKS is read as a number instead,
                        // and is used as both FAMOUNT and FRECHARGEAMOUNT of a receipt for the
                        // invitee. That receipt carries exchange rate 1, audit status 1 and the
                        // inviter's currency and company.
                        BegEndDate = ",GETDATE(),DATEADD(DD," + couponInfoRow["FUSEFULLIFE"]?.ToString() + ",GETDATE())";
                    }
                    //拼接字符串
                    insertSql += "INSERT INTO [dbo].[T_BD_CUSTOMER_COUPON](FCOUPONID,FCUSTOMERID,FBEGDATE,FENDDATE)VALUES("
                        + newInfoRow["FREMARKS"].ToString() + "," + Invitee + BegEndDate + ")";
                }
            }
            else if (newInfoRow["FTYPE"].ToString() == "赠送金额")//为赠送金额时
            {
                //判断是否为空
                if (!String.IsNullOrWhiteSpace(newInfoRow["FREMARKS"].ToString()))
                {
                    //收款单批量插入
                    insertSql += "INSERT INTO [dbo].[T_AR_RECEIPT](FCUSTOMERID,FCURRENCYID,FAMOUNT,FPAIDDATE,FREMARKS,FAUDITSTATUS,FCOMPANYID,FACCOUNTID,FRECHARGEAMOUNT,FEXCHANGERATE)VALUES("
                        + Invitee + "," + newInfoRow["FCURRENCYID"]?.ToString() + "," + newInfoRow["FREMARKS"].ToString() + ",getdate(),'邀请赠送金额',1" + "," + newInfoRow["FCOMPANY"]?.ToString() + ",0," + newInfoRow["FREMARKS"].ToString() + ",1)";
                }
            }//执行SQL

            // Runs every accumulated INSERT as one batch and reports success as the text "true"
            // when SqlHelper returns a count above zero, otherwise "false".
            return SqlHelper.ExecuteSQL(insertSql) > 0? "true" : "false";
        }
        /// <summary>
        /// 优惠券新增
        /// </summary>
        /// <param name="CouponInfo"></param>
        /// <returns></returns>
        public static bool AddCoupon(CouponInfoModel CouponInfo)
        {
            // Declared outside the try so the transaction object is visible after
            // BeginTransaction.
            IDbTransaction trans = null;

            try
            {
                // Whitespace-only text becomes null for BegDate and CustomerIds before the model
                // is validated and turned into an insert.
                if (string.IsNullOrWhiteSpace(CouponInfo.BegDate)) CouponInfo.BegDate = null;
                if (string.IsNullOrWhiteSpace(CouponInfo.CustomerIds)) CouponInfo.CustomerIds = null;
                if (string.IsNullOrWhiteSpace(CouponInfo.EndDate))
                {
                    CouponInfo.EndDate = null;
                }
                else
                {
                    // The end date is compared with today's date at midnight, so an end date equal
                    // to today passes. Text that Convert.ToDateTime cannot parse throws
                    // FormatException, which the catch below rewraps.
                    if (Convert.ToDateTime(CouponInfo.EndDate) < DateTime.Now.Date)
                    {
                        throw new Exception("结束日期不可小于当前日期时间！");
                    }
                }

                // A missing CustomerId is stored as 0 instead of null.
                if (CouponInfo.CustomerId == null)
                {
                    CouponInfo.CustomerId = 0;
                }
                #region 验证数据
                // Null or non-positive limits are normalised rather than rejected; for example
                // LimitAmount -5 is saved as 0.
                if (CouponInfo.LimitAmount == null || CouponInfo.LimitAmount <= 0)
                {
                    CouponInfo.LimitAmount = 0;
                }
                if (!string.IsNullOrWhiteSpace(CouponInfo.BegDate) && !string.IsNullOrWhiteSpace(CouponInfo.EndDate))
                {
                    // This check runs only when both dates are present. A begin date later than
                    // the end date is rejected, while equal dates are allowed.
                    if (Convert.ToDateTime(CouponInfo.BegDate) > Convert.ToDateTime(CouponInfo.EndDate))
                    {
                        throw new Exception("结束日期不可小于开始时间！");
                    }
                }
                if (CouponInfo.CouponAmount == null || CouponInfo.CouponAmount <= 0)
                {
                    throw new Exception("优惠券的面值不可小于等于零！");
                }
                // Number must parse as Int32 and be positive. "0" is rejected here, and "abc"
                // throws FormatException from Convert.ToInt32, which is rewrapped by the catch.
                if (string.IsNullOrWhiteSpace(CouponInfo.Number) || Convert.ToInt32(CouponInfo.Number) <= 0)
                {
                    throw new Exception("优惠券的发放数量不可小于等于零！");
                }
                // InitialNumber starts as the entered quantity; the customer-specified case below
                // may overwrite it.
                CouponInfo.InitialNumber = CouponInfo.Number;
                if (string.IsNullOrWhiteSpace(CouponInfo.ClaimantLimit))
                {
                    throw new Exception("请选择领取限制！");
                }
                var lstCustomerIds = new List<string>();
                if (!string.IsNullOrWhiteSpace(CouponInfo.CustomerIds)) //通过逗号分隔客户ID字符串，添加多行优惠券
                {
                    // The split neither trims nor drops empty parts. "12,,15" therefore yields an
                    // empty entry, and Convert.ToInt64 throws FormatException on it in the insert
                    // loop.
                    lstCustomerIds = CouponInfo.CustomerIds.Split(',').ToList();
                    // Cleared after the ids are copied into lstCustomerIds, because the model is
                    // then passed to GetSearchFormate and used as the Dapper parameter object for
                    // the template insert.
                    CouponInfo.CustomerIds = null;
                }
                // For customer-specified coupons that come with an id list, the claimable stock
                // Number becomes "0" and InitialNumber becomes the list size. For example "5,8,9"
                // stores InitialNumber "3" whatever Number was entered.
                if (!string.IsNullOrWhiteSpace(CouponInfo.ClaimantLimit) && CouponInfo.ClaimantLimit == ClaimantLimit.CustomerSpecified && lstCustomerIds != null && lstCustomerIds.Count > 0)
                {
                    CouponInfo.Number = "0";
                    CouponInfo.InitialNumber = lstCustomerIds.Count.ToString();
                }
                #endregion
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A newly constructed SqlConnection is closed, so this opens it;
                    // BeginTransaction needs an open connection.
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();

                    SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(CouponInfo);
                    if (searchFormate == null)
                    {
                        throw new Exception("数据不能为空");
                    }
                    // SELECT SCOPE_IDENTITY() follows the insert in the same batch, so
                    // QueryFirstOrDefault<int> receives the new template id.
                    string insertCouponSql = string.Format(@"insert T_BD_CouponINFO {0} values {1};SELECT SCOPE_IDENTITY()"
                                        , searchFormate.InsertField, searchFormate.InsertValue);
                    int CouponId = conn.QueryFirstOrDefault<int>(insertCouponSql, CouponInfo, trans);
                    // A non-positive id means no identity came back, and the template is treated
                    // as not created.
                    if (CouponId > 0)
                    {
                        //通过逗号分隔客户ID字符串，添加多行优惠券
                        if (!string.IsNullOrWhiteSpace(CouponInfo.ClaimantLimit) && CouponInfo.ClaimantLimit == ClaimantLimit.CustomerSpecified && lstCustomerIds != null && lstCustomerIds.Count > 0)
                        {
                            // One model is reused for every customer. Only CustomerId changes per
                            // iteration, so all rows share the coupon id, the creator and the date
                            // window.
                            CustomerCouponModel customerCouponModel = new CustomerCouponModel();
                            customerCouponModel.CouponId = CouponId;
                            customerCouponModel.CreaterId = CouponInfo.CreaterId;
                            //判断优惠券使用期限类型 ,只有发放优惠券时的指定客户的使用期限生效
                            if (CouponInfo.UseTimeLimit == UseTimeLimit.ActivitiesCoupon)
                            {
                                // For ActivitiesCoupon the customer rows copy the template's own
                                // window. For UsefulLife the window starts at the time of this
                                // call. Any other UseTimeLimit leaves both dates unset on the
                                // customer rows.
                                customerCouponModel.BegDate = CouponInfo.BegDate;
                                customerCouponModel.EndDate = CouponInfo.EndDate;
                            }
                            else if (CouponInfo.UseTimeLimit == UseTimeLimit.UsefulLife)
                            {
                                // Convert.ToInt64 maps a null UsefulLife to 0, giving an end equal
                                // to the begin, and throws on non-numeric text. With UsefulLife
                                // "7" the end is seven days after now.
                                long userFulLife = Convert.ToInt64(CouponInfo.UsefulLife);
                                //使用有效期日期范围
                                customerCouponModel.BegDate = DateTime.Now.ToString();
                                // Both dates are formatted with DateTime.ToString under the
                                // current culture before being sent as parameters.
                                customerCouponModel.EndDate = DateTime.Now.AddDays(userFulLife).ToString();
                            }
                            foreach (var customerId in lstCustomerIds)
                            {
                                // Each insert runs in the same transaction as the template insert.
                                // If any customer id fails to convert or insert, the exception
                                // leaves before Commit and the template insert is rolled back with
                                // it.
                                customerCouponModel.CustomerId = Convert.ToInt64(customerId);
                                SearchFormateModel searchCustomerCouponFormate = CommonFunctionHelper.GetSearchFormate(customerCouponModel);
                                insertCouponSql = string.Format(@"insert T_BD_CUSTOMER_COUPON {0} values {1};SELECT SCOPE_IDENTITY()"
                                                    , searchCustomerCouponFormate.InsertField, searchCustomerCouponFormate.InsertValue);
                                // The identity returned for each customer row is not used
                                // afterwards.
                                int CustomerCouponid = conn.QueryFirstOrDefault<int>(insertCouponSql, customerCouponModel, trans);
                            }
                        }
                        // A single commit makes the template and all of its customer rows visible
                        // together.
                        trans.Commit();
                        return true;
                    }
                    else
                    {
                        // Disposing an uncommitted SqlTransaction rolls it back.
                        trans.Dispose();
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // The caller gets a plain Exception whose message is the prefix plus the original
                // message; the original exception is not attached as InnerException.
                throw new Exception("错误信息：" + ex.Message);

            }
        }

        /// <summary>
        /// 优惠券修改
        /// </summary>
        /// <param name="CouponInfo"></param>
        /// <returns></returns>
        public static bool ModifyCoupon(CouponInfoModel CouponInfo)
        {
            IDbTransaction trans = null;
            try
            {
                // IsNullOrEmpty is used here, so an empty date becomes null while a
                // whitespace-only one is kept. The explicit date update further down then writes
                // these values as they are.
                if (String.IsNullOrEmpty(CouponInfo.BegDate)) CouponInfo.BegDate = null;
                if (String.IsNullOrEmpty(CouponInfo.EndDate)) CouponInfo.EndDate = null;
                //删除客户优惠券
                string customerIds = "";
                // FormNO selects the mode. "Edit" may arrive with no customer ids, while any other
                // value, such as "ZhuiJia", must bring at least one.
                if (string.IsNullOrWhiteSpace(CouponInfo.CustomerIds) && CouponInfo.FormNO != "Edit")
                {
                    throw new Exception("未追加任何新客户");
                }
                // Outside edit mode, a missing UseTimeLimit is taken from the stored template,
                // loaded by Id through QueryCoupon. That value decides the date window of any
                // customer rows added below.
                if (CouponInfo.FormNO != "Edit" && string.IsNullOrEmpty(CouponInfo.UseTimeLimit))
                {
                    //修改优惠券信息
                    var couponModel = new CouponInfoModel();
                    couponModel.Id = CouponInfo.Id;
                    // QueryCoupon opens its own connection, so this lookup runs outside the
                    // transaction started later.
                    var couponModelOld = QueryCoupon(couponModel, null).FirstOrDefault();
                    if (couponModelOld == null)
                    {
                        throw new Exception("优惠券已删除");
                    }
                    CouponInfo.UseTimeLimit = couponModelOld.UseTimeLimit;
                }
                // A null list becomes "", and splitting "" yields one empty entry, which the
                // loop's whitespace check skips.
                customerIds = CouponInfo.CustomerIds ?? "";
                CouponInfo.CustomerIds = null;
                //字符串切割
                string[] customerIdsArr = customerIds.Split(',');
                CouponInfo.CustomerIds = null;
                // CustomerIds and CustomerName are both nulled before the model goes to
                // GetSearchFormate, whose UpdateField and PKField build the template update.
                CouponInfo.CustomerName = null;
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(CouponInfo);
                if (searchFormate == null)
                {
                    throw new Exception("数据不能为空");
                }
                // The update is keyed by PKField, so a model without key data is rejected before
                // any connection is opened.
                if (string.IsNullOrWhiteSpace(searchFormate.PKField)) throw new Exception("更新时不能没有主键！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();
                    // Exchange coupons need a non-blank code that no other template uses. A match
                    // on the same Id passes, so re-saving a coupon with its own code is allowed.
                    if (CouponInfo.ClaimantLimit == "Exchange")
                    {
                        if (!string.IsNullOrWhiteSpace(CouponInfo.CouponCode))
                        {
                            var couponCodeModel = new CouponInfoModel();
                            couponCodeModel.CouponCode = CouponInfo.CouponCode;
                            // This uniqueness lookup goes through QueryCoupon on a separate
                            // connection, not through trans.
                            var couponCodeModelOld = QueryCoupon(couponCodeModel, null).FirstOrDefault();
                            if (couponCodeModelOld != null && couponCodeModelOld.Id != CouponInfo.Id)
                            {
                                throw new Exception($"兑换码：[" + CouponInfo.CouponCode + "]已存在或不能为空，请检查");
                            }
                        }
                        else
                        {
                            throw new Exception($"兑换码：[" + CouponInfo.CouponCode + "]已存在或不能为空，请检查");
                        }
                    }
                    string updateSql = string.Format(@"Update T_BD_CouponINFO set {0}
                                                            where  {1};", searchFormate.UpdateField, searchFormate.PKField);

                    // B is the number of template rows changed by the generic update, and it alone
                    // decides whether the transaction is committed.
                    int B = conn.Execute(updateSql, CouponInfo, trans);

                    // Writes FBegDate and FEndDate from the model directly, so dates nulled at the
                    // top are stored as NULL.
                    updateSql = string.Format(@"Update T_BD_CouponINFO set FBegDate=@BegDate,FEndDate=@EndDate
                                                            where  FID=@Id;");
                    conn.Execute(updateSql, CouponInfo, trans);
                    // A single model, marked active with IsDisable "0", serves as the template for
                    // every customer row inserted below.
                    var customerCouponModel = new CustomerCouponModel();
                    customerCouponModel.CouponId = CouponInfo.Id;
                    customerCouponModel.CreaterId = CouponInfo.CreaterId;
                    customerCouponModel.IsDisable = "0";
                    //判断优惠券使用期限类型 ,只有发放优惠券时的指定客户的使用期限生效
                    if (CouponInfo.UseTimeLimit == UseTimeLimit.ActivitiesCoupon)
                    {
                        // As in AddCoupon, ActivitiesCoupon copies the template's window, while
                        // UsefulLife starts at the time of this call.
                        customerCouponModel.BegDate = CouponInfo.BegDate;
                        customerCouponModel.EndDate = CouponInfo.EndDate;
                    }
                    else if (CouponInfo.UseTimeLimit == UseTimeLimit.UsefulLife)
                    {
                        // With UsefulLife "30" the new customer rows run from now to thirty days
                        // later; null gives 0 days, and non-numeric text throws.
                        long userFulLife = Convert.ToInt64(CouponInfo.UsefulLife);
                        //使用有效期日期范围
                        customerCouponModel.BegDate = DateTime.Now.ToString();
                        customerCouponModel.EndDate = DateTime.Now.AddDays(userFulLife).ToString();
                    }
                    // Every FormNO except "ZhuiJia" first deletes all customer rows of this
                    // coupon, so the supplied list replaces them. "ZhuiJia" keeps the existing
                    // rows and only appends.
                    if (CouponInfo.FormNO != "ZhuiJia")
                    {
                        string deleteCustomerCouponSql = "delete T_BD_CUSTOMER_COUPON where FCouponId=" + CouponInfo.Id.ToString();
                        conn.Execute(deleteCustomerCouponSql, null, trans);
                    }
                    foreach (string customerId in customerIdsArr)
                    {
                        // The existence check runs inside the transaction, so rows deleted just
                        // above are already gone. After a replace it therefore finds nothing for
                        // the listed customers.
                        string sels = "select  FID from T_BD_CUSTOMER_COUPON where FCouponId=@CouponId and FCustomerId=@CustomerId";
                        List<long?> ccids = conn.Query<long?>(sels, new { CouponId = customerCouponModel.CouponId, CustomerId = customerId }, trans).ToList();
                        // Skips customers who already hold this coupon and blank entries, such as
                        // the one a trailing comma produces. Blank entries are skipped before
                        // Convert.ToInt64, which would otherwise throw on them.
                        if (ccids.Count > 0 || string.IsNullOrWhiteSpace(customerId)) continue;

                        string insertCouponSql = "";
                        customerCouponModel.CustomerId = Convert.ToInt64(customerId);
                        SearchFormateModel searchCustomerCouponFormate = CommonFunctionHelper.GetSearchFormate(customerCouponModel);
                        // MaxReceie copies of the same INSERT are concatenated into one batch. For
                        // example, MaxReceie 3 gives the customer three identical rows.
                        for (int i = 0; i < CouponInfo.MaxReceie; i++)
                        {
                            insertCouponSql += string.Format(@"insert T_BD_CUSTOMER_COUPON {0} values {1};"
                                , searchCustomerCouponFormate.InsertField, searchCustomerCouponFormate.InsertValue);
                        }
                        // The affected-row count of the batch is not checked.
                        int addexeNum = conn.Execute(insertCouponSql, customerCouponModel, trans);

                    }
                    // Without a changed template row there is no commit. Leaving the using block
                    // disposes the connection with the transaction pending, which undoes the
                    // deletes and inserts, and the method returns false.
                    if (B > 0)
                    {
                        trans.Commit();
                        return B > 0;
                    }

                }

                return false;
            }
            catch (Exception ex)
            {
                // Rewrapped like the other write methods: prefix plus original message, with no
                // inner exception.
                throw new Exception("错误信息：" + ex.Message);

            }
        }

        /// <summary>
        /// 优惠券删除
        /// </summary>
        /// <param name="batchCouponInfo"></param>
        /// <returns></returns>
        public static bool DeleteCoupon(BatchCouponInfoModel batchCouponInfo)
        {
            IDbTransaction trans = null;
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();

                    trans = conn.BeginTransaction();
                    // Reads each requested coupon from the view together with its count of
                    // customer rows and its count of rows with a waybill; COUNT on FWAYBILLID
                    // counts only non-null values.
                    string strSql = string.Format(@"select t1.UseTimeLimit,t1.BegDate,t1.EndDate,t2.ReceivedCount,t2.UsedCount,t1.ClaimantLimit,t1.Number,t1.Id 
                                           ,t1.UsefulLife ,t1.CustomerId,t1.Name,t1.AuditStatus    from V_BD_CouponINFO t1 
                                    left join ( select FCOuponId ,count(FID) as ReceivedCount,count(FWAYBILLID) as UsedCount from  T_BD_CUSTOMER_COUPON group by FCOUPONID)
                                    t2 on t2.FCOUPONID=t1.ID  where t1.Id in @Ids");
                    // Dapper expands the list into separate parameters for "in @Ids".
                    List<CouponInfoModel> couponInfoList = conn.Query<CouponInfoModel>(strSql, new
                    {
                        Ids = batchCouponInfo.CouponIds
                    }, trans).ToList();
                    if (couponInfoList == null || couponInfoList.Count == 0)
                    {
                        throw new Exception("所选择的优惠券不存在或已删除");
                    }
                    // Except compares the requested ids with those found, removing duplicates. A
                    // single missing id, for example 7 in the request [5,7], aborts the whole
                    // batch.
                    var deleteIdList = couponInfoList.Select(i => i.Id.GetValueOrDefault()).ToList();
                    var noFindIdList = batchCouponInfo.CouponIds.Except(deleteIdList).ToList();
                    if (noFindIdList != null && noFindIdList.Count > 0)
                    {
                        throw new Exception("所选择的优惠券部分不存在或已删除");
                    }

                    // Coupons with AuditStatus 1 (issued) block the batch, and the message lists
                    // their names.
                    var auditCouponInfoList = couponInfoList.Where(i => i.AuditStatus == 1).ToList();
                    if (auditCouponInfoList != null && auditCouponInfoList.Count > 0)
                    {
                        var auditCouponName = auditCouponInfoList.Select(i => i.Name).ToList();
                        throw new Exception($"所选择的优惠券{string.Join(",", auditCouponName.ToArray())}已发放不可删除！");
                    }
                    // This statement deletes template rows only; it does not touch
                    // T_BD_CUSTOMER_COUPON.
                    strSql = string.Format(@"delete T_BD_CouponINFO where FId in @CouponIds; ");
                    var variableDeleteSql = conn.Execute(strSql, batchCouponInfo, trans);

                    if (variableDeleteSql > 0)
                    {
                        trans.Commit();
                        return true;
                    }
                    else
                    {
                        // Returning without Commit lets the disposed connection roll the
                        // transaction back.
                        return false;
                    }

                }
            }
            catch (Exception ex)
            {
                throw new Exception("错误信息：" + ex.Message);

            }
        }

        /// <summary>
        /// 优惠券查询
        /// </summary>
        /// <param name="CouponInfo"></param>
        /// <returns></returns>
        public static List<CouponInfoModel> QueryCoupon(CouponInfoModel CouponInfo, UserSession userSession = null)
        {
            List<CouponInfoModel> Models = new List<CouponInfoModel>();
            try
            {
                // " 1=1 " seeds the where clause so every later condition can start with "and".
                string queryString = " 1=1 ";
                SearchFormateModel searchFormate;
                // A customer filter becomes a subquery on issued records. CustomerId is then
                // nulled so GetSearchFormate does not add it as a column condition; this changes
                // the caller's object.
                if (CouponInfo.CustomerId != null && CouponInfo.CustomerId > 0)
                {
                    queryString += string.Format(" and  ID in ( select FCOUPONID from T_BD_CUSTOMER_COUPON   where  FCUSTOMERID ='{0}' )", CouponInfo.CustomerId);
                    CouponInfo.CustomerId = null;
                }
                searchFormate = CommonFunctionHelper.GetSearchFormate(CouponInfo);


                // When PKField is present only the Id condition is added and QueryField is
                // ignored.
                if (!string.IsNullOrWhiteSpace(searchFormate.PKField))
                {
                    queryString += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormate.QueryField))
                    queryString += " and a." + searchFormate.QueryField;

                if (!string.IsNullOrWhiteSpace(CouponInfo.BegEndDate))
                {
                    // BegEndDate is expected as "start - end" with spaces around the dash. Text
                    // without that separator gives a one-element array, strs[1] throws
                    // IndexOutOfRangeException, and the catch rewraps it.
                    var strs = CouponInfo.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // The two DATEDIFF conditions keep rows whose CreateDate falls on or between
                    // the start and end days, inclusive, with both bounds written as invariant
                    // yyyyMMdd.
                    queryString += string.Format(" and DATEDIFF(dd,CreateDate,'{0}')<=0 and DATEDIFF(dd,CreateDate,'{1}')>=0 ",
                        Convert.ToDateTime(strs[0]).ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                        Convert.ToDateTime(strs[1]).ToString("yyyyMMdd", CultureInfo.InvariantCulture));
                }
                if (!string.IsNullOrWhiteSpace(CouponInfo.Keywords))
                {
                    // Wrapping the keyword in % turns the LIKE into a contains match; this also
                    // changes the caller's Keywords.
                    CouponInfo.Keywords = string.Format("%{0}%", CouponInfo.Keywords);
                    queryString += " and Name like @Keywords";
                }
                // CompanyId may hold several comma-separated ids, so both sides are wrapped in
                // commas before matching. ",3,17," matches the pattern for company 17 but not the
                // one for company 1, because ",1," does not occur in it.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    string[] companys = userSession.AllCompany.Split(',');
                    List<string> companyList = new List<string>();
                    foreach (var item in companys)
                    {
                        companyList.Add("',' + CompanyId + ',' LIKE '%,' + '" + item + "' + ',%'");
                    }
                    queryString = queryString + " AND (" + string.Join(" OR ", companyList) + ")";
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format(@"select * from V_BD_CouponINFO a where {0} order by CREATEDATE desc", queryString);
                    // The model is the parameter object, supplying @Id, @Keywords and any
                    // parameters named in QueryField.
                    Models = conn.Query<CouponInfoModel>(strSql, CouponInfo).ToList();
                    return Models;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("错误信息：" + ex.Message);
            }
        }

        /// <summary>
        /// 优惠券查询
        /// </summary>
        /// <param name="receivedCouponModel"></param>
        /// <returns></returns>
        public static List<ReceivedCouponModel> QueryReceivedCoupon(ReceivedCouponModel receivedCouponModel, UserSession userSession = null)
        {
            List<ReceivedCouponModel> Models = new List<ReceivedCouponModel>();
            try
            {
                string queryString = " 1=1 ";
                SearchFormateModel searchFormate;
                // CreateDate is split like a "start - end" range, but only the start is used, as a
                // lower bound on the record's creation day.
                if (!string.IsNullOrWhiteSpace(receivedCouponModel.CreateDate))
                {
                    var strs = receivedCouponModel.CreateDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    queryString += string.Format(" and DATEDIFF(dd,a.FCreateDate,'{0}')<=0 ",
                        Convert.ToDateTime(strs[0]).ToString("yyyyMMdd", CultureInfo.InvariantCulture));
                    // Nulled so GetSearchFormate does not turn the range text into an equality
                    // condition.
                    receivedCouponModel.CreateDate = null;
                }
                searchFormate = CommonFunctionHelper.GetSearchFormate(receivedCouponModel);

                if (!string.IsNullOrWhiteSpace(searchFormate.PKField))
                {
                    queryString += string.Format(" and a.FId=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormate.QueryField))
                {
                    // The model's field names lack the F column prefix, so one is added before
                    // QueryField. Step 502 rewrites every "CouponId=" to "FCouponId=", which
                    // doubles the prefix on the first condition ("a.FFCouponId="), and step 503
                    // reduces that back to "FCouponId=".
                    queryString += " and a.F" + searchFormate.QueryField;
                    queryString = queryString.Replace("CouponId=", "FCouponId=");
                    queryString = queryString.Replace("FFCouponId=", "FCouponId=");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Channel fields come from the template, and IsUsed is the attached waybill
                    // id, or 0 when none is attached.
                    string strSql = string.Format(@"select c.FChannelIds ChannelIds,c.FChannelNames ChannelNames,c.FChannelType ChannelType,a.FID Id, FCOUPONID CouponId,a.FCUSTOMERID CustomerId ,b.FNUMBER CustomerNumber,
                                                Convert(nvarchar,a.FCREATEDATE,20) CreateDate,isnull(FWAYBILLID,0) IsUsed,Convert(nvarchar,a.FENDDATE,23) EndDate,
                                                isnull(FISDISABLE,0) IsDisable,Convert(nvarchar,FDISABLEDATE,20) DisableDate from T_BD_CUSTOMER_COUPON a 
                                                left join T_BD_CUSTOMER b on b.FId=a.FCUSTOMERID 
                                                left join T_BD_CouponINFO c on a.FCOUPONID=c.FID
                                                where {0} order by CREATEDATE desc", queryString);
                    Models = conn.Query<ReceivedCouponModel>(strSql, receivedCouponModel).ToList();
                    return Models;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("错误信息：" + ex.Message);
            }
        }

        /// <summary>
        /// 取消客户优惠券
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool CancelCustomerCoupon(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool result = false;
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Finds requested records that are already used (non-zero waybill) or expired
                    // (end day before today). A null FENDDATE is treated as today, so such a
                    // record never counts as expired.
                    string preGetSql = string.Format(@"select FID as Id from T_BD_CUSTOMER_COUPON a where FId in @Ids 
                                                and (isnull(FWAYBILLID,0)<>0 or datediff(d,isnull(a.FENDDATE,getdate()),getdate())>0);");
                    List<string> oldId = conn.Query<string>(preGetSql, new
                    {
                        Ids = forbiddenModel.IdCollection
                    }).ToList();
                    // One used or expired record rejects the whole batch before anything is
                    // updated.
                    if (oldId != null && oldId.Count > 0)
                    {
                        throw new Exception("选择的领取记录已使用或已过期不可作废！");
                    }

                    // Sets the disable flag to the requested Status and records the user and time.
                    // The check above and this update run as separate statements without a
                    // transaction.
                    preGetSql = string.Format(@"Update T_BD_CUSTOMER_COUPON set FISDISABLE=@ForbidStatus
                                                                ,FDISABLEID=@ForbidderId,FDISABLEDATE=getdate()
                                                                where  FID in @Ids;");
                    var effectRow = conn.Execute(preGetSql, new
                    {
                        ForbidderId = userSession.UserId,
                        forbidStatus = forbiddenModel.Status,
                        Ids = forbiddenModel.IdCollection
                    });
                    // True when at least one record was updated.
                    result = effectRow > 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 优惠券发放/取消发放
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="auditCouponModel"></param>
        /// <returns></returns>
        public static bool AuditCoupon(UserSession userSession, AuditCouponModel auditCouponModel)
        {
            bool result = false;
            IDbTransaction trans = null;
            try
            {
                // A null model or an empty IdCollection is rejected before a connection is opened.
                if (auditCouponModel == null || auditCouponModel.IdCollection.Count == 0) throw new Exception($"Id不允许为空！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();

                    string sql = "";
                    // Counts only customer rows that are used or not disabled. Disabled, unused
                    // rows of customer-specified coupons therefore do not count as received.
                    sql = string.Format(@"select t1.UseTimeLimit,t1.BegDate,t1.EndDate,t2.ReceivedCount,t2.UsedCount,t1.ClaimantLimit,t1.Number,t1.Id 
                                           ,t1.UsefulLife ,t1.CustomerId,t1.Name from V_BD_CouponINFO t1 
                                    left join ( select FCOuponId ,count(FID) as ReceivedCount,count(FWAYBILLID) as UsedCount from  T_BD_CUSTOMER_COUPON where (isnull(FWAYBILLID,0)>0 or isnull(FISDISABLE,0)=0) group by FCOUPONID)
                                    t2 on t2.FCOUPONID=t1.ID  where t1.Id in @Ids");
                    var couponInfoList = conn.Query<CouponInfoModel>(sql, new
                    {
                        Ids = auditCouponModel.IdCollection
                    }, trans).ToList();

                    // Customer-specified coupons already have customer rows from AddCoupon, so
                    // issuing or withdrawing them must switch those rows on or off.
                    var limitAmountQuotaList = couponInfoList.Where(i => i.ClaimantLimit == ClaimantLimit.CustomerSpecified).ToList();
                    // AuditStatus 0 withdraws issue. It is refused when any coupon other than a
                    // customer-specified one already has received rows.
                    if (auditCouponModel.AuditStatus == 0)
                    {
                        var claimedCouponInfo = couponInfoList.Where(i => i.ReceivedCount > 0 && i.ClaimantLimit != ClaimantLimit.CustomerSpecified).ToList();
                        if (claimedCouponInfo != null && claimedCouponInfo.Count > 0)
                        {
                            throw new Exception("优惠券已有客户领取，不可取消发放");
                        }
                    }
                    foreach (var item in couponInfoList)
                    {
                        if (!string.IsNullOrWhiteSpace(item.EndDate))
                        {
                            // When issuing, a coupon whose EndDate is earlier than the current
                            // time blocks the whole batch. A date-only value parses as midnight,
                            // so it already counts as past during its own day.
                            if (Convert.ToDateTime(item.EndDate) < DateTime.Now && auditCouponModel.AuditStatus != 0)
                            {
                                throw new Exception($"优惠券{item.Name}到期日期小于当前日期不可发放");
                            }
                        }
                    }
                    if (limitAmountQuotaList != null && limitAmountQuotaList.Count > 0)
                    {
                        var ids = limitAmountQuotaList.Select(i => i.Id.GetValueOrDefault()).ToList();
                        // FISDISABLE is set to the opposite flag: issuing (AuditStatus 1) enables
                        // the rows with 0, and any other status disables them with 1.
                        sql = string.Format(@"update T_BD_CUSTOMER_COUPON set FISDISABLE=@AuditStatus 
                                                        where FCOUPONID in @Ids");
                        var sqlResult = conn.Execute(sql, new
                        {
                            Ids = ids,
                            AuditStatus = auditCouponModel.AuditStatus == 1 ? 0 : 1,
                            ModifierId = userSession.UserId
                        }, trans);
                    }

                    // The new status is written to every requested id, and the change is stamped
                    // with the modifier and the time.
                    sql = string.Format(@"Update T_BD_CouponINFO set FAUDITSTATUS=@AuditStatus
                                                                ,FMODIFIERID=@ModifierId,FMODIFYDATE=getdate()
                                                                where  FID in @Ids;");
                    var effectRow = conn.Execute(sql, new
                    {
                        ModifierId = userSession.UserId,
                        AuditStatus = auditCouponModel.AuditStatus,
                        Ids = auditCouponModel.IdCollection
                    }, trans);
                    // The customer-row toggle and the status change commit together, and the
                    // result is true when any template row changed.
                    trans.Commit();
                    result = effectRow > 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 客户领取优惠券
        /// </summary>
        /// <param name="customerCouponModel"></param>
        /// <returns></returns>
        public static bool ReceiveCoupon(CustomerCouponModel customerCouponModel)
        {
            IDbTransaction trans = null;
            try
            {
                if (customerCouponModel == null)
                {
                    throw new Exception("关联内容不能为空！");
                }
                if (customerCouponModel.CustomerId == null || customerCouponModel.CustomerId <= 0)
                {
                    throw new Exception("客户不能为空！");
                }
                // With a redemption code, the Exchange template is found by code and its Id
                // becomes CouponId. The code is then cleared so it is not written into the
                // customer row. A null Id fails the ">= 0" test and is reported as an unknown
                // code.
                if (customerCouponModel.CouponCode != null && !string.IsNullOrWhiteSpace(customerCouponModel.CouponCode))
                {
                    //根据券码查询优惠券
                    var couponModel = new CouponInfoModel();
                    couponModel = QueryCoupon(new CouponInfoModel { CouponCode = customerCouponModel.CouponCode, ClaimantLimit = "Exchange" }, null).ToList().FirstOrDefault();
                    if (couponModel != null && couponModel.Id >= 0)
                    {
                        customerCouponModel.CouponId = couponModel.Id;
                        customerCouponModel.CouponCode = null;
                    }
                    else
                    {
                        throw new Exception("兑换码不存在！");
                    }

                }
                // At this point CouponId must be set, either by the caller or from the code
                // lookup.
                if (customerCouponModel.CouponId == null || customerCouponModel.CouponId <= 0)
                {
                    throw new Exception("优惠券不能为空！");
                }


                // If no template has this Id, couponInfo is null, and reading Number throws
                // NullReferenceException, which the catch rewraps.
                var couponInfo = QueryCoupon(new CouponInfoModel { Id = customerCouponModel.CouponId }, null).FirstOrDefault();
                // Number is the remaining claimable stock, so "0" or blank means the coupon is
                // exhausted.
                if (string.IsNullOrWhiteSpace(couponInfo.Number) || Convert.ToInt32(couponInfo.Number) <= 0)
                {
                    throw new Exception("优惠券已领取完了！");
                }
                // Only AuditStatus 1 (issued) can be claimed; null or any other status is
                // rejected.
                if (couponInfo != null && !(couponInfo.AuditStatus != null && couponInfo.AuditStatus == 1))
                {
                    throw new Exception("优惠券未发放。");
                }
                //查询是否领取过该优惠券
                string strSql = "";
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // First duplicate check, run outside the transaction; it is repeated on the
                    // transaction connection before the insert.
                    strSql = @"Select FID as Id From T_BD_CUSTOMER_COUPON  Where FCOUPONID = " + customerCouponModel.CouponId.ToString() + "  And FCUSTOMERID = " + customerCouponModel.CustomerId.ToString();
                    var cc = conn.Query<CouponInfoModel>(strSql).ToList().FirstOrDefault();
                    if (cc != null && cc.Id != null && cc.Id > 0)
                    {
                        throw new Exception("不允许重复领取优惠券");
                    }
                }
                // ActivitiesCoupon copies the template window, and UsefulLife starts at the time
                // of this call, as in AddCoupon. Only for other UseTimeLimit values does the else
                // branch stop a template with a CustomerId above 0 from being claimed by any other
                // customer.
                if (couponInfo.UseTimeLimit == "ActivitiesCoupon")
                {
                    customerCouponModel.BegDate = couponInfo.BegDate;
                    customerCouponModel.EndDate = couponInfo.EndDate;
                }
                else if (couponInfo.UseTimeLimit == "UsefulLife")
                {
                    long userFulLife = Convert.ToInt64(couponInfo.UsefulLife);
                    //使用有效期日期范围
                    customerCouponModel.BegDate = DateTime.Now.ToString();
                    customerCouponModel.EndDate = DateTime.Now.AddDays(userFulLife).ToString();
                }
                else
                {
                    if (couponInfo.CustomerId != null && couponInfo.CustomerId > 0 && customerCouponModel.CustomerId != couponInfo.CustomerId)
                    {
                        throw new Exception("指定客户优惠券不可领取！");
                    }
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();

                    trans = conn.BeginTransaction();

                    strSql = string.Empty;

                    SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(customerCouponModel);
                    if (searchFormate == null)
                    {
                        throw new Exception("数据不能为空");
                    }
                    // The lock takes the monitor of this request's own model instance, so it only
                    // excludes other threads that use that same object.
                    lock (customerCouponModel)
                    {
                        //查询是否领取过该优惠券
                        strSql = @"Select FID as Id From T_BD_CUSTOMER_COUPON  Where  FCOUPONID = " + customerCouponModel.CouponId.ToString() + "  And FCUSTOMERID = " + customerCouponModel.CustomerId.ToString();
                        // Repeats the duplicate check inside the transaction, right before the
                        // insert.
                        var cc = conn.Query<CouponInfoModel>(strSql, "", trans).ToList().FirstOrDefault();
                        if (cc != null && cc.Id != null && cc.Id > 0)
                        {
                            throw new Exception("不允许重复领取优惠券");
                        }
                        strSql = string.Format(@"insert T_BD_CUSTOMER_COUPON {0} values {1};SELECT SCOPE_IDENTITY()"
                                                                       , searchFormate.InsertField, searchFormate.InsertValue);
                        // SCOPE_IDENTITY returns the new customer row id; 0 means no row id came
                        // back.
                        int CustomerCouponId = conn.QueryFirstOrDefault<int>(strSql, customerCouponModel, trans);
                        if (CustomerCouponId > 0)
                        {
                            // The decrement applies only while FNUMBER is above 0. With FNUMBER 1
                            // it becomes 0 and one row is affected; with FNUMBER 0 nothing is
                            // affected.
                            strSql = string.Format(@"update T_BD_CouponINFO set FNUMBER=FNUMBER-1 where FID=@CouponId and FNUMBER>0;");
                            int effectRow = conn.Execute(strSql, new { CouponId = customerCouponModel.CouponId }, trans);
                            if (effectRow > 0)
                            {
                                trans.Commit();
                                return true;
                            }
                            else
                            {
                                // Returning without Commit rolls back the inserted customer row
                                // when the connection is disposed.
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Failures are reported with the prefix "err:" and the original message.
                throw new Exception("err:" + ex.Message);
            }
        }

        /// <summary>
        /// 客户领取的优惠券查询
        /// </summary>
        /// <param name="customerCouponDetails"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<CustomerCouponDetailsModel> QueryCouponbyCustomer(CustomerCouponDetailsModel customerCouponDetails, UserSession userSession = null)
        {
            List<CustomerCouponDetailsModel> models = new List<CustomerCouponDetailsModel>();
            // Checked before the try, so this exception reaches the caller without the "err:"
            // prefix.
            if (customerCouponDetails.CustomerId == null || customerCouponDetails.CustomerId <= 0)
            {
                throw new Exception("请传入客户");
            }
            try
            {
                string QueryString = " 1=1 ";
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = "";
                    // CanReceive lists issued templates the customer could still claim, built as a
                    // union of Unlimited templates and Newcustomer templates.
                    if (customerCouponDetails.Status == CouponStatus.CanReceive)//可领取的招呼优惠券
                    {
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                        {
                            string[] companys = userSession.AllCompany.Split(',');
                            List<string> companyList = new List<string>();
                            foreach (var item in companys)
                            {
                                // Same comma-wrapped company match as in QueryCoupon, applied to
                                // the union's CompanyId.
                                companyList.Add("',' + t1.CompanyId + ',' LIKE '%,' + '" + item + "' + ',%'");
                            }
                            QueryString = QueryString + " AND (" + string.Join(" OR ", companyList) + ")";
                        }
                        // Keeps templates that still have stock and that this customer has not
                        // claimed. Unlimited templates carry WaybillCount 0. Newcustomer templates
                        // carry the customer's waybill count, which is NULL when the customer has
                        // no waybills; isnull makes that 0, so only customers without waybills see
                        // them.
                        QueryString = QueryString + string.Format(" and Number >0 and isnull(WaybillCount,0)=0 and CouponId not in (select FCouponId from T_BD_CUSTOMER_COUPON where FCUstomerId=@CustomerId )");
                        // In "count" mode the query is not run. One model is returned whose
                        // platform field holds the SQL text of a count query, with the status
                        // embedded as an escaped literal.
                        if (customerCouponDetails.platform == "count")
                        {
                            CustomerCouponDetailsModel customerCouponDetailsModel = new CustomerCouponDetailsModel();
                            customerCouponDetailsModel.platform = string.Format(@"select '{1}' as Status, count(1) as CouponCount  from (
                                    select a.FCUSTOMERID as  CustomerId,a.FID AS CouponId,Convert(nvarchar,a.FBEGDATE,23) AS BegDate
	                                    ,Convert(nvarchar,a.FENDDATE,23) AS EndDate  ,a.FCURRENCYID as CurrencyId,a.FCompanyId as CompanyId,
                                    a.FNumber as CouponNumber, a.FNAME as CouponName,a.FCouponAmount CouponAmount,a.FUseRestriction UseRestriction,
                                    a.FLimitAmount LimitAmount,a.FClaimantLimit as ClaimantLimit,a.FUseTimeLimit UseTimeLimit,a.FUsefulLife UsefulLife,
                                    a.FNUMBER as Number,0 WaybillCount
                                    from T_BD_CouponINFO  a where a.FAUDITSTATUS=1  and (a.FENDDATE>GETDATE() or a.FENDDATE is null)
                                    and FCLAIMANTLIMIT='Unlimited' and datediff(d,isnull(a.FENDDATE,getdate()),getdate())<=0
                                    union 
                                    select a.FCUSTOMERID as  CustomerId,a.FID AS CouponId,Convert(nvarchar,a.FBEGDATE,23) AS BegDate
	                                    ,Convert(nvarchar,a.FENDDATE,23) AS EndDate  ,a.FCURRENCYID as CurrencyId,a.FCompanyId as CompanyId,
                                    a.FNumber as CouponNumber, a.FNAME as CouponName,a.FCouponAmount CouponAmount,a.FUseRestriction UseRestriction,
                                    a.FLimitAmount LimitAmount,a.FClaimantLimit as ClaimantLimit,a.FUseTimeLimit UseTimeLimit,a.FUsefulLife UsefulLife,
                                    a.FNUMBER as Number,(select Count(1) from T_SAL_WAYBILL where FCUstomerId=@CustomerId group by FCUSTOMERID ) as WaybillCount
                                    from T_BD_CouponINFO  a 
                                    where a.FAUDITSTATUS=1 and FCLAIMANTLIMIT='Newcustomer' and (a.FENDDATE>=GETDATE() or a.FENDDATE is null) )as t1 
                                    where {0}  ", QueryString, ToSqlLiteralText(customerCouponDetails.Status));
                            models.Add(customerCouponDetailsModel);
                            return models;
                        }
                        // UNION removes duplicate rows, and the result is ordered by end date.
                        strSql = string.Format(@"select MaxReceie,CouponId,BegDate,EndDate,CouponNumber , CouponName,CouponAmount,UseRestriction,
                                    LimitAmount,ClaimantLimit, UseTimeLimit,UsefulLife from (
                                    select a.FMAXRECEIE MaxReceie,a.FCUSTOMERID as  CustomerId,a.FID AS CouponId,Convert(nvarchar,a.FBEGDATE,23) AS BegDate
	                                    ,Convert(nvarchar,a.FENDDATE,23) AS EndDate  ,a.FCURRENCYID as CurrencyId,a.FCompanyId as CompanyId,
                                    a.FNumber as CouponNumber, a.FNAME as CouponName,a.FCouponAmount CouponAmount,a.FUseRestriction UseRestriction,
                                    a.FLimitAmount LimitAmount,a.FClaimantLimit as ClaimantLimit,a.FUseTimeLimit UseTimeLimit,a.FUsefulLife UsefulLife,
                                    a.FNUMBER as Number,0 WaybillCount
                                    from T_BD_CouponINFO  a where a.FAUDITSTATUS=1  and (a.FENDDATE>=GETDATE() or a.FENDDATE is null)
                                    and FCLAIMANTLIMIT='Unlimited' and datediff(d,isnull(a.FENDDATE,getdate()),getdate())<=0
                                    union 
                                    select a.FMAXRECEIE MaxReceie,a.FCUSTOMERID as  CustomerId,a.FID AS CouponId,Convert(nvarchar,a.FBEGDATE,23) AS BegDate
	                                    ,Convert(nvarchar,a.FENDDATE,23) AS EndDate  ,a.FCURRENCYID as CurrencyId,a.FCompanyId as CompanyId,
                                    a.FNumber as CouponNumber, a.FNAME as CouponName,a.FCouponAmount CouponAmount,a.FUseRestriction UseRestriction,
                                    a.FLimitAmount LimitAmount,a.FClaimantLimit as ClaimantLimit,a.FUseTimeLimit UseTimeLimit,a.FUsefulLife UsefulLife,
                                    a.FNUMBER as Number,(select Count(1) from T_SAL_WAYBILL where FCUstomerId=@CustomerId group by FCUSTOMERID ) as WaybillCount
                                    from T_BD_CouponINFO  a
                                    where a.FAUDITSTATUS=1 and FCLAIMANTLIMIT='Newcustomer' and (a.FENDDATE>=GETDATE() or a.FENDDATE is null))as t1 
                                    where {0}  order by t1.EndDate", QueryString);
                    }//全部优惠券
                    else
                    {
                        // Every other status lists the customer's own records joined to templates
                        // with audit status 1.
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                        {
                            string[] companys = userSession.AllCompany.Split(',');
                            List<string> companyList = new List<string>();
                            foreach (var item in companys)
                            {
                                companyList.Add("',' + a.FCOMPANYID + ',' LIKE '%,' + '" + item + "' + ',%'");
                            }
                            QueryString = QueryString + " AND (" + string.Join(" OR ", companyList) + ")";
                        }
                        QueryString = QueryString + string.Format("and b.FCUSTOMERID=@CustomerId and isnull(FCouponId,0)>0 and isnull(a.FAUDITSTATUS,0)=1");
                        // Usable means the end day has not passed and no waybill is attached; when
                        // WaybillId is given, records already attached to that waybill also count.
                        // A null FENDDATE makes DATEDIFF NULL, so such a record is not usable.
                        if (customerCouponDetails.Status == CouponStatus.Usable)
                        {
                            if (customerCouponDetails.WaybillId != null)
                            {
                                QueryString = QueryString + string.Format(" and isnull(FCouponId,0)>0  and  datediff(d,b.FENDDATE,getdate())<=0 and (isnull(FWAYBILLID,0)=0 or isnull(FWAYBILLID,0)=@WaybillId)");
                            }
                            else
                            {
                                QueryString = QueryString + string.Format(" and isnull(FCouponId,0)>0 and  datediff(d,b.FENDDATE,getdate())<=0 and isnull(FWAYBILLID,0)=0");
                            }
                        }
                        else if (customerCouponDetails.Status == CouponStatus.Used)
                        {
                            // Used means a waybill is attached, while Expired means the end day
                            // has passed with no waybill attached. Any other status adds no
                            // condition.
                            QueryString = QueryString + string.Format(" and isnull(FCouponId,0)>0 and isnull(FWAYBILLID,0)>0 ");
                        }
                        else if (customerCouponDetails.Status == CouponStatus.Expired)
                        {
                            QueryString = QueryString + string.Format(" and isnull(FCouponId,0)>0 and datediff(d,b.FENDDATE,getdate())>0 and isnull(FWAYBILLID,0)=0");
                        }
                        if (customerCouponDetails.platform == "count")
                        {
                            CustomerCouponDetailsModel customerCouponDetailsModel = new CustomerCouponDetailsModel();
                            // The count text excludes disabled records, like the list query below.
                            customerCouponDetailsModel.platform = string.Format(@"select '{1}' as Status, count(1) as CouponCount  from T_BD_CouponINFO a left join T_BD_CUSTOMER_COUPON b on FCouponId=a.FID 
                                where isnull(b.FISDISABLE,0)=0 and  {0}  ", QueryString, ToSqlLiteralText(customerCouponDetails.Status));
                            models.Add(customerCouponDetailsModel);
                            return models;
                        }
                        strSql = string.Format(@"select b.FID Id,a.FCouponType CouponType,a.fChannelIds ChannelIds,a.fChannelNames ChannelNames,a.fChannelType ChannelType, a.FCUSTOMERID as  CustomerId,a.FID AS CouponId,Convert(nvarchar,b.FBEGDATE,23) AS BegDate
	                                ,Convert(nvarchar,b.FENDDATE,23) AS EndDate  ,a.FCURRENCYID as CurrencyId,a.FCompanyId as CompanyId,
                                a.FNumber as CouponNumber, a.FNAME as CouponName,a.FCouponAmount CouponAmount,a.FUseRestriction UseRestriction,
                                a.FLimitAmount LimitAmount,a.FClaimantLimit as ClaimantLimit,a.FUseTimeLimit UseTimeLimit,a.FUsefulLife UsefulLife,isnull(b.FWAYBILLID,0) WaybillId
                                    from T_BD_CouponINFO a left join T_BD_CUSTOMER_COUPON b on FCouponId=a.FID 
                                where isnull(b.FISDISABLE,0)=0 and {0} order by b.FENDDATE", QueryString);
                    }
                    // The model supplies @CustomerId and @WaybillId to the query.
                    models = conn.Query<CustomerCouponDetailsModel>(strSql, customerCouponDetails).ToList();
                    if (customerCouponDetails.WaybillId != null)
                    {
                        string strSql02 = @"SELECT fShippingChannelId 
                                    FROM T_SAL_WAYBILL 
                                    WHERE fid = @Fid";
                        // Looks up the shipping channel of the waybill; QueryFirstOrDefault<long>
                        // gives 0 when no waybill row matches.
                        var channelId = conn.QueryFirstOrDefault<long>(strSql02, new { Fid = customerCouponDetails.WaybillId });
                        List<CustomerCouponDetailsModel> Customerfilters = new List<CustomerCouponDetailsModel>();
                        foreach (var item in models)
                        {
                            // ChannelIds is parsed into a set, so "4, 9" becomes {4, 9}. A
                            // non-numeric entry makes long.Parse throw.
                            HashSet<long> set = (item.ChannelIds ?? "")
                                .Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                .Select(s => long.Parse(s.Trim()))
                                .ToHashSet();
                            // A coupon of the first channel type is dropped when the waybill
                            // channel is in its list, and one of the second type is dropped when
                            // it is not. With the set {4, 9} and channel 9, the first type is
                            // dropped and the second kept; any other ChannelType is always kept.
                            if (item.ChannelType == "指定渠道不可用" && set.Contains(channelId)) //运单渠道含 指定渠道不可用已配置渠道。
                            {
                                continue;
                            }
                            if (item.ChannelType == "指定渠道可用" && !set.Contains(channelId)) //运单渠道不含指定渠道已配置渠道。
                            {
                                continue;
                            }
                            Customerfilters.Add(item);

                        }
                        models = Customerfilters;
                    }
                    var CustomerQuery = new CustomerModel { Id = customerCouponDetails.CustomerId };
                    var customerId = CustomerDALHelper.QueryCustomer(CustomerQuery, userSession).FirstOrDefault();
                    // Amounts are converted into the customer's currency only when the customer is
                    // found and has a currency.
                    if (customerId != null && customerId.CurrencyId != null)
                    {
                        var rateModel = CommonDALHelper.QueryRate(new RateModel { ForbidStatus = "0" }, userSession);
                        foreach (var item in models)
                        {
                            if (item.CurrencyId != customerId.CurrencyId)
                            {
                                // Needs an active rate from the coupon's currency to the
                                // customer's; for example CouponAmount 10 with ExchangeRate 7
                                // becomes 70. Without a matching rate the amounts stay as stored.
                                var currencyRateModel = rateModel.FirstOrDefault(s => s.CurrencyId == item.CurrencyId && s.ExchangeCurrencyId == customerId.CurrencyId);
                                if (currencyRateModel != null)
                                {
                                    item.LimitAmount = item.LimitAmount * currencyRateModel.ExchangeRate;
                                    item.CouponAmount = item.CouponAmount * currencyRateModel.ExchangeRate;
                                }
                            }
                        }
                    }
                    return models;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("err:" + ex.Message);
            }
        }

        /// <summary>
        /// 将值转换为可放入SQL单引号字符串中的文本
        /// </summary>
        private static string ToSqlLiteralText(object value)
        {
            // A null value becomes an empty string, and each single quote is doubled so the text
            // fits inside '...'; for example a'b becomes a''b.
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            return text?.Replace("'", "''");
        }
    }
}
