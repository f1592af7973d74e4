/*
 * Builds waybill numbers and creates the matching fee rows. UpdateWaybillNumberSql picks a number
 * for an existing waybill row and returns an UPDATE statement for the caller to run. The number
 * comes from a configured prefix or, when that setting is absent, from rules keyed on the
 * session's login company. One of those rules draws a dated serial from GenerateWaybillNumber,
 * which keeps a per-month counter in its own transaction. AddWaybillFee inserts one customer fee
 * row inside the caller's connection and transaction, while AddWaybillFee_T inserts fee rows on a
 * fresh connection for waybill records shaped like those QueryWaybillInfo returns.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using static Dapper.SqlMapper;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// Returns SQL text only; nothing is written until the caller executes it. oDapper and
        /// oDbTransaction are read only by the branches that query the waybill row, and those
        /// branches keep the bare Id unless both are set. When model is given, its Number is set to
        /// the result.
        /// </summary>
        public static string UpdateWaybillNumberSql(long Id, UserSession userSession, SqlConnection oDapper = null, IDbTransaction oDbTransaction = null, WayBillModel model = null)
        {
            string sql = "";
            //旧规则：分公司id+月份+序号， 新规则：序号
            string number = Id.ToString();
            //从公共配置获取
            var waybillNumber= BaseDataDALHelper.QueryAllocation("AddWaybill.Number");
            // A configured prefix wins outright and the login company is then ignored: prefix P
            // with Id 12345 gives "P12345".
            if (waybillNumber != null)
            {
                number = waybillNumber.FPARAMETERVALUE + number;
            }
            else
            {
                // With no setting, the rule is chosen by exact match on the login company name; a
                // name that matches no branch leaves the bare Id.
                if (userSession.LoginCompany == "正奇" || userSession.LoginCompany== "扬城")
                {
                    number = "YC" + number;
                }
                else if (userSession.LoginCompany == "菲立扬")
                {
                    number = "FLY" + number;
                }
                else if (userSession.LoginCompany == "顺意达")
                {
                    number = "SYD" + number;
                }
                else if (userSession.LoginCompany == "赋能")
                {
                    number = "BCK" + number;
                }
                else if (userSession.LoginCompany == "艺达")
                {
                    number = "YD" + number;
                }
                else if (userSession.LoginCompany == "豪亿")
                {
                    number = "HY" + number;
                }
                else if (userSession.LoginCompany == "全鑫达")
                {
                    number = "888" + number;
                }
                else if (userSession.LoginCompany == "派达兴")
                {
                    number = "PDX" + number;
                }
                else if (userSession.LoginCompany == "六象")
                {
                    // The Id is dropped here: the number is the fixed prefix plus a dated serial
                    // from GenerateWaybillNumber, which commits on its own connection, separately
                    // from oDbTransaction.
                    number = "LX" + GenerateWaybillNumber();
                }
                else if (userSession.LoginCompany == "泛亚")
                {
                    // The two-digit year sits between the prefix and the Id, so the same Id yields
                    // a different number in each calendar year.
                    string year = DateTime.Now.ToString("yy");
                    number = "XYHC" + year + number;
                }
                else if (userSession.LoginCompany == "亚泽")
                {
                    // Marks, when not blank, is used as the prefix in place of the fixed one.
                    if (model != null && !string.IsNullOrWhiteSpace(model.Marks))
                    {
                        number = model.Marks + number;
                        model.Number = number;
                    }
                    else
                    {
                        number = "YZ" + number;
                    }
                }
                else if (userSession.LoginCompany == "东马" || userSession.LoginCompany == "菲律宾测试")
                {
                    // Without both a connection and a transaction, the bare Id is kept.
                    if (oDapper != null && oDbTransaction != null)
                    {
                        // Reads the row's stored FNUMBER and its port's number inside the caller's
                        // transaction, so a value written earlier in that transaction is visible
                        // here. If no row is found, the bare Id stays.
                        var wayBillModels = oDapper.Query<WayBillModel>($@"select  a.FNUMBER Number,a.FDELIVERYEXPRESSNO DELIVERYEXPRESSNO,b.FNUMBER PortName from T_SAL_WAYBILL a
                                                                                left join T_BD_SUPPORTINFO b on a.FPORTID=b.FID where a.FID={Id}", null, oDbTransaction);
                        var wayBillModel = wayBillModels.FirstOrDefault();
                        if (wayBillModel != null)
                        {
                            number = "";
                            string portName = "";
                            // A stored number longer than 7 characters is kept as is. Since a
                            // built number is always longer than that, calling this again does not
                            // stack prefixes.
                            if (wayBillModel.Number.Length > 7)
                            {
                                number = wayBillModel.Number;
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(wayBillModel.PortName))
                                {
                                    portName = wayBillModel.PortName;
                                }

                                // Otherwise the number is the port number (empty if none), then
                                // the ten-digit yyMMddHHmm time, then the stored short number;
                                // port ABC with stored 42 gives ABC, ten digits, then 42.
                                number += portName;

                                string dateTime = DateTime.Now.ToString("yyMMddHHmm");
                                number += dateTime;
                                number += wayBillModel.Number;
                            }
                        }
                    }
                }
                else if(userSession.LoginCompany == "诚邦")
                {
                    // The port number replaces any fixed prefix: port P1 with Id 12345 gives
                    // "P112345". With no joined port (inner join) or a blank value, the bare Id
                    // stays.
                    if (oDapper != null && oDbTransaction != null)
                    {
                        var portNumber = oDapper.QueryFirstOrDefault<string>(@"
                        select si.FNUMBER as PortNumber
                        from T_SAL_WAYBILl wb
                        join T_BD_SUPPORTINFO si on wb.FPORTID = si.FID
                        where wb.FID = @Id ", new { Id = Id }, oDbTransaction);
                        if (!string.IsNullOrWhiteSpace(portNumber))
                        {
                            number = $"{portNumber}{Id}";
                        }
                    }
                }
                else if(userSession.LoginCompany == "WQ")
                {
                    if (oDapper != null && oDbTransaction != null)
                    {
                        // Same shape as the previous branch, but the prefix is the number of the
                        // waybill's stock record instead of its port.
                        var portNumber = oDapper.QueryFirstOrDefault<string>(@"
                        select st.FNUMBER
                        from T_SAL_WAYBILl tswb
                        join T_BD_STOCK st on st.FID = tswb.FSTOCKID
                        where tswb.FID = @Id ", new { Id = Id }, oDbTransaction);
                        if (!string.IsNullOrWhiteSpace(portNumber))
                        {
                            number = $"{portNumber}{Id}";
                        }
                    }
                }

            }

            if (model != null) 
            {
                // Keeps the caller's model in step with the number the returned SQL will write.
                model.Number = number;
            }

            // Single quotes are doubled so the number stays inside the SQL string literal; a null
            // number is written as an empty string.
            sql = string.Format("Update T_SAL_WAYBILL set FNUMBER='{0}'  where FID={1} ;", (number ?? "").Replace("'", "''"), Id);
            return sql;
        }

        //生成单号
        public static string GenerateWaybillNumber()
        {
            // Returns six date digits (yyMMdd) plus a serial padded to at least three digits. The
            // serial counts per month in T_SAL_WAYBILL_SERIAL, not per day, so it does not restart
            // when the day changes. Past 999 it simply grows to four digits, because PadLeft never
            // truncates.
            string serialNo = "";

            IDbTransaction tran = null;
            try
            {
                using (var connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (connection.State == ConnectionState.Closed)
                        connection.Open();//打开连接
                    // The transaction holds the lock taken by the SELECT until Commit, so the read
                    // and the following update or insert act as one step.
                    tran = connection.BeginTransaction();

                    //生成单号=日期+3位序号
                    string sql = "";

                    // UPDLOCK with HOLDLOCK makes a concurrent caller wait on this month's row, or
                    // on the key range where it would be inserted, until this transaction ends.
                    // Two callers therefore cannot read the same serial or both insert the first
                    // row.
                    sql = string.Format(@"select isnull( FSERIALNO,0) FSERIALNO from T_SAL_WAYBILL_SERIAL with (updlock, holdlock) where FMONTH='{0}'", DateTime.Now.ToString("yyMM"));

                    // No row yields default(long), which is 0, and that selects the insert branch.
                    var FSERIALNO = connection.QueryFirstOrDefault<long>(sql, null, tran);
                    string resultSerialNo = "";
                    if (FSERIALNO > 0)
                    {
                        // A stored 41 returns 42 and bumps the row to 42. The value computed here
                        // matches the SQL increment because the row stays locked.
                        resultSerialNo = (FSERIALNO + 1).ToString();
                        sql = string.Format(@"update T_SAL_WAYBILL_SERIAL set FSERIALNO=FSERIALNO+1 where FMONTH='{0}'", DateTime.Now.ToString("yyMM"));
                        connection.Execute(sql, null, tran);
                    }
                    else
                    {
                        // The first call in a month creates that month's row with serial 1.
                        resultSerialNo = "1";
                        sql = string.Format(@"insert T_SAL_WAYBILL_SERIAL (FDATE,FSERIALNO,FMONTH) values ('{0}','{1}','{2}') ", DateTime.Now.ToString(), 1, DateTime.Now.ToString("yyMM"));
                        connection.Execute(sql, null, tran);
                    }

                    // For example, "42" becomes "042".
                    resultSerialNo = resultSerialNo.PadLeft(3, '0');
                    serialNo = DateTime.Now.ToString("yyMMdd") + resultSerialNo;
                    tran.Commit();
                    return serialNo;
                }
            }
            catch (Exception ex)
            {
                // The failure propagates to the caller. Commit was not reached, so closing the
                // connection discards the counter change.
                throw ex;
            }
        }

        /// <summary>
        /// Writes through the caller's oDapper and oDbTransaction, so the fee row commits or rolls
        /// back together with the waybill. Returns true when a row was inserted; any exception is
        /// caught and shows up only as false.
        /// </summary>
        public static bool AddWaybillFee(WayBillModel wayBillModel, IDbTransaction oDbTransaction, SqlConnection oDapper, UserSession userSession = null)
        {
            bool execResult = false;
            try
            {
                List<WayBillFeeDetailsModel> wayBillFeeDetailsModels = new List<WayBillFeeDetailsModel>();
                //新增客户费用
                WayBillFeeDetailsModel wayBillFeeDetailsModel = new WayBillFeeDetailsModel();
                // A new fee starts with zero payment, total and coupon.
                wayBillFeeDetailsModel.ActualPayment = 0;
                wayBillFeeDetailsModel.TotalAmount = 0;
                wayBillFeeDetailsModel.Coupon = 0;
                wayBillFeeDetailsModel.PaymentStatus = PaymentStatus.updatedFreight;
                wayBillFeeDetailsModel.CreaterId =  wayBillModel.CreaterId;
                // Falls back to the session user when the waybill has no creator, so a caller
                // passing a waybill without CreaterId must also supply userSession.
                if (!wayBillFeeDetailsModel.CreaterId.HasValue) 
                {
                    wayBillFeeDetailsModel.CreaterId = userSession.UserId;
                }
                wayBillFeeDetailsModel.CreateDate = DateTime.Now.ToString();
                // A missing customer is stored as 0 rather than NULL.
                wayBillFeeDetailsModel.CustomerId = wayBillModel.CustomerId.HasValue ? wayBillModel.CustomerId : 0;
                wayBillFeeDetailsModel.CompanyId = wayBillModel.CompanyId;
                wayBillFeeDetailsModel.WayBillId = wayBillModel.Id;

                #region 新增费用为任意代理操作，保持运单的保险费，熏蒸费，清关费，客户费用添加相应费用
                // Each cost is copied only when it is positive; a null, zero or negative cost is
                // stored as 0.
                if (wayBillModel.InsuranceCost != null && wayBillModel.InsuranceCost > 0)
                {
                    wayBillFeeDetailsModel.InsuranceCost = wayBillModel.InsuranceCost;
                }
                else
                {
                    wayBillFeeDetailsModel.InsuranceCost = 0;
                }
                if (wayBillModel.FumigationCost != null && wayBillModel.FumigationCost > 0)
                {
                    wayBillFeeDetailsModel.FumigationCost = wayBillModel.FumigationCost;
                }
                else
                {
                    wayBillFeeDetailsModel.FumigationCost = 0;
                }
                if (wayBillModel.CustomsClearanceFee != null && wayBillModel.CustomsClearanceFee > 0)
                {
                    wayBillFeeDetailsModel.CustomsClearanceFee = wayBillModel.CustomsClearanceFee;
                }
                else
                {
                    wayBillFeeDetailsModel.CustomsClearanceFee = 0;
                }
                // ForkliftFee is stored in the special-operation fee column.
                if (wayBillModel.ForkliftFee != null && wayBillModel.ForkliftFee > 0)
                {
                    wayBillFeeDetailsModel.SpecialOperationFee = wayBillModel.ForkliftFee;
                }
                else
                {
                    wayBillFeeDetailsModel.SpecialOperationFee = 0;
                }
                #endregion

                var v_CompanyInfoModel = CommonCache.GetCompanyInfo(wayBillModel.CompanyId.ToString());
                wayBillFeeDetailsModel.CustomerType = CustomerType.customer;
                wayBillFeeDetailsModels.Add(wayBillFeeDetailsModel);

                string sql = "";
                //使用费对账系统数据库
                string connectionString = ConfigHelper.GetConfigValue(ConfigKey.ConnectString_CheckPay);
                sql = string.Format($@"insert T_SAL_WAYBILL_FEE (FWAYBILLID,FCUSTOMERID,FCOMPANYID,FPAYMENTSTATUS,FCREATERID,FCREATEDATE,FCUSTOMERTYPE,FActualPayment,FTotalAmount,FCoupon,fInsuranceCost,FFumigationCost,FCustomsClearanceFee,FSPECIALOPERATIONFEE)
                                                                values (@WayBillId,@CustomerId,@CompanyId,@PaymentStatus,@CreaterId,@CreateDate,@CustomerType,@ActualPayment,@TotalAmount,@Coupon,@InsuranceCost,@FumigationCost,@CustomsClearanceFee,@SpecialOperationFee);SELECT SCOPE_IDENTITY();");

                // Dapper runs the INSERT once per list item and returns the summed affected-row
                // count, not the SCOPE_IDENTITY value. The single row here therefore gives 1 and
                // true.
                int newLimitaryId = oDapper.Execute(sql, wayBillFeeDetailsModels, oDbTransaction);
                execResult = newLimitaryId > 0 ? true : false;

            }
            catch (Exception ex)
            {
            }
            return execResult;
        }

        //标杆--用于t单历史运单生成费用
        public static bool AddWaybillFee_T(List<V_WayBillModel> wayBillModels)
        {
            // Creates one fee row for each waybill whose company type matches the value checked
            // below; all other waybills are skipped. Returns false on empty input, when no waybill
            // matches, or on any exception.
            bool execResult = false;
            try
            {
                List<WayBillFeeDetailsModel> wayBillFeeDetailsModels = new List<WayBillFeeDetailsModel>();
                foreach (var wayBillModel in wayBillModels)
                {
                    //新增客户费用
                    WayBillFeeDetailsModel wayBillFeeDetailsModel = new WayBillFeeDetailsModel();

                    var v_CompanyInfoModel = CommonCache.GetCompanyInfo(wayBillModel.CompanyId.ToString());
                    if (v_CompanyInfoModel.CompanyType == "代理")
                    {
                        // The payment status is copied from the input rather than set to
                        // updatedFreight as AddWaybillFee does.
                        wayBillFeeDetailsModel.PaymentStatus = wayBillModel.PaymentStatus;
                        wayBillFeeDetailsModel.CreaterId = 0;
                        wayBillFeeDetailsModel.CreateDate = DateTime.Now.ToString();
                        wayBillFeeDetailsModel.WayBillId = wayBillModel.Id;
                        // The customer Id is derived from the waybill's company, so company 25
                        // becomes customer 1000025, and the head company owns the fee.
                        wayBillFeeDetailsModel.CustomerId = 1000000 + wayBillModel.CompanyId;
                        wayBillFeeDetailsModel.CompanyId = CommonCache.GetHeadCompanyId();
                        wayBillFeeDetailsModel.CustomerType = CustomerType.customer;
                        wayBillFeeDetailsModels.Add(wayBillFeeDetailsModel);
                    }
                }

                using (var connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format($@"insert T_SAL_WAYBILL_FEE (FWAYBILLID,FCUSTOMERID,FCOMPANYID,FPAYMENTSTATUS,FCREATERID,FCREATEDATE,FCUSTOMERTYPE)
                                                                values (@WayBillId,@CustomerId,@CompanyId,@PaymentStatus,@CreaterId,@CreateDate,@CustomerType);SELECT SCOPE_IDENTITY();");

                    // There is no transaction, so each row commits on its own and rows inserted
                    // before a failure remain.
                    int newLimitaryId = connection.Execute(sql, wayBillFeeDetailsModels);
                    execResult = newLimitaryId > 0 ? true : false;
                }

            }
            catch (Exception ex)
            {
            }
            return execResult;
        }


        /// <summary>
        /// Reads every waybill together with the payment status of its fee rows, which are the
        /// fields AddWaybillFee_T uses. The LEFT JOIN keeps waybills that have no fee, with a null
        /// PaymentStatus, and repeats a waybill once for each of its fee rows.
        /// </summary>
        public static List<V_WayBillModel> QueryWaybillInfo()
        {
            var v_WayBillModels = new List<V_WayBillModel>();
            using (var connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string sql = string.Format($@"select FID Id,FCUSTOMERID CustomerId,FCOMPANYID CompanyId,b.FPAYMENTSTATUS PaymentStatus,
                                                        FCREATERID CreaterId from T_SAL_WAYBILL a left join (select FPAYMENTSTATUS,FWAYBILLID from T_SAL_WAYBILL_FEE) b on b.FWAYBILLID=a.FId;");


                v_WayBillModels = connection.Query<V_WayBillModel>(sql).ToList();

            }
            return v_WayBillModels;
        }
    }
}
