/*
 * Checks waybill fee figures and writes waybill cost rows and export DO/IO numbers to SQL Server
 * through Dapper. Two static helpers only check figures: one turns a fee line into an arithmetic
 * expression and checks it against the actual payment, and the other re-adds a waybill's charges
 * and rejects a stated total that is off by more than one unit. Each write method opens its own
 * connection and records an operation log entry per affected bill on that connection. All but the
 * freight reset run their reads, writes and log entries in one transaction that is committed only
 * at the end. The DO/IO methods check the new number against a serial tracker row before writing
 * it to every selected container row.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.DAL.ToolClass;
using System.Data.Common;
using System.Transactions;
using System.Net.Http;
using System.Web;
using Newtonsoft.Json.Linq;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// Builds a readable formula from the non-zero charges of a fee line, adding charges and
        /// subtracting PreferentialAmount and Coupon, then evaluates it. Example: Freight 100, Tax
        /// 20, Coupon 5 and ActualPayment 115 give "100+20-5=115.00". It returns an empty string
        /// when the evaluated total, rounded to two decimals, differs from ActualPayment rounded
        /// the same way, and also when every charge is zero.
        /// </summary>
        private static string GetFormula(WayBillFeeDetailsModel objModel)
        {
            // Each term is appended with its own sign in front, so the string starts with a sign
            // character that is removed before evaluation.
            StringBuilder sb = new StringBuilder();
            if (objModel.Freight.ToDecimal() != 0m)
            {
                sb.Append("+" + objModel.Freight.ToString());
            }
            if (objModel.EXTRALONGFEE.ToDecimal() != 0m)
            {
                sb.Append("+" + objModel.EXTRALONGFEE.ToString());
            }
            if (objModel.SURCHARGE.ToDecimal() != 0m)
            {
                sb.Append("+" + objModel.SURCHARGE.ToString());
            }
            if (objModel.OVERWEIGHTFEE.ToDecimal() != 0m)
            {
                sb.Append("+" + objModel.OVERWEIGHTFEE.ToString());
            }
            if (objModel.Tax.ToDecimal() != 0m)
            {
                sb.Append("+" + objModel.Tax.ToString());
            }
            if (objModel.SST.ToDecimal() != 0m)
            {
                sb.Append("+" + objModel.SST.ToString());
            }
            if (objModel.ExtrasAmount.ToDecimal() != 0m)
            {
                sb.Append("+" + objModel.ExtrasAmount.ToString());
            }
            if (objModel.DeliveryCharge.ToDecimal() != 0m)
            {
                sb.Append("+" + objModel.DeliveryCharge.ToString());
            }
            if (objModel.PackingCharge.ToDecimal() != 0m)
            {
                sb.Append("+" + objModel.PackingCharge.ToString());
            }
            if (objModel.SpecialOperationFee.ToDecimal() != 0m)
            {
                sb.Append("+" + objModel.SpecialOperationFee.ToString());
            }
            if (objModel.PayCharge.ToDecimal() != 0m)
            {
                sb.Append("+" + objModel.PayCharge.ToString());
            }
            if (objModel.CustomsClearanceFee.ToDecimal() != 0m)
            {
                sb.Append("+" + objModel.CustomsClearanceFee.ToString());
            }
            if (objModel.InsuranceCost.ToDecimal() != 0m)
            {
                sb.Append("+" + objModel.InsuranceCost.ToString());
            }
            if (objModel.FumigationCost.ToDecimal() != 0m)
            {
                sb.Append("+" + objModel.FumigationCost.ToString());
            }
            // Deductions come after all the charges, so the expression reads as the sum of the
            // charges minus the discounts.
            if (objModel.PreferentialAmount.ToDecimal() != 0m)
            {
                sb.Append("-" + objModel.PreferentialAmount.ToString());
            }
            if (objModel.Coupon.ToDecimal() != 0m)
            {
                sb.Append("-" + objModel.Coupon.ToString());
            }
            string strFormula = string.Empty;
            // When no charge is non-zero, the builder is empty and the empty string falls through
            // to the final return.
            if (sb.Length > 0)
            {
                // Drops the first character, the sign in front of the first term, so that the text
                // can be evaluated as an expression.
                strFormula = StringHelper.ToStr(sb).Substring(1);

                DataTable table = new DataTable();
                // DataTable.Compute evaluates the arithmetic string. The result is formatted to
                // "0.00" and parsed back, which rounds it to two decimals before the comparison.
                decimal formulaTotal = table.Compute(strFormula, string.Empty).ToDecimal().ToString("0.00").ToDecimal();
                // Both sides are rounded to two decimals first, so a difference below half a cent
                // does not count as a mismatch.
                if (formulaTotal != objModel.ActualPayment.ToDecimal().ToString("0.00").ToDecimal())
                {
                    return string.Empty;
                }
                // On a match, the rounded total is appended after "=", so callers get both the
                // parts and the result in one string.
                return strFormula + "=" + formulaTotal.ToString("0.00");
            }

            return (StringHelper.ToStr(sb));
        }

        /// <summary>
        /// Checks the TotalAmount of a waybill against the sum of its charges and throws when they
        /// disagree. Missing nullable charges count as zero. Freight is rounded to two decimals
        /// first, and preferential and membership amounts are subtracted. The method changes
        /// nothing on success. It exists only to stop a write that carries an inconsistent total.
        /// </summary>
        public static void CalculationTotalAmount(WayBillModel wayBillModel)
        {
            // The tolerance allows for rounding error. A difference of exactly 1 still passes and
            // only a larger gap fails.
            decimal residualFreight = 1m;//以免计算	小数计算误差导致无法更新	，仅允许部分精度缺失	

            // Only freight is rounded here. The other charges are added at full precision.
            decimal tipFreight = Math.Round((decimal)wayBillModel.Freight, 2);//提货费
            decimal sst = wayBillModel.SST.HasValue ? wayBillModel.SST.Value : 0;
            decimal tax = wayBillModel.Tax.HasValue ? wayBillModel.Tax.Value : 0;
            decimal extra = wayBillModel.ExtrasAmount.HasValue ? wayBillModel.ExtrasAmount.Value : 0;
            decimal delivery = wayBillModel.DeliveryCharge.HasValue && wayBillModel.DeliveryCharge.HasValue ? wayBillModel.DeliveryCharge.Value : 0;
            decimal packing = wayBillModel.PackingCharge.HasValue && wayBillModel.PackingCharge.HasValue ? wayBillModel.PackingCharge.Value : 0;
            decimal specialOperation = wayBillModel.SpecialOperationFee.HasValue && wayBillModel.SpecialOperationFee.HasValue ? wayBillModel.SpecialOperationFee.Value : 0;
            decimal payment = wayBillModel.PayCharge.HasValue && wayBillModel.PayCharge.HasValue ? wayBillModel.PayCharge.Value : 0;
            decimal fumigation = wayBillModel.FumigationCost.HasValue ? wayBillModel.FumigationCost.Value : 0;
            decimal insurance = wayBillModel.InsuranceCost.HasValue ? wayBillModel.InsuranceCost.Value : 0;
            decimal customsClearance = wayBillModel.CustomsClearanceFee.HasValue ? wayBillModel.CustomsClearanceFee.Value : 0;
            decimal preferential = wayBillModel.PreferentialAmount.HasValue ? wayBillModel.PreferentialAmount.Value : 0;
            decimal extralongfee = wayBillModel.EXTRALONGFEE.HasValue ? wayBillModel.EXTRALONGFEE.Value : 0;
            decimal surcharge = wayBillModel.SURCHARGE.HasValue ? wayBillModel.SURCHARGE.Value : 0;
            decimal overweightfee = wayBillModel.OVERWEIGHTFEE.HasValue ? wayBillModel.OVERWEIGHTFEE.Value : 0;
            decimal membershipAmount = (wayBillModel.MembershipAmount ?? 0);
            decimal forkliftFee = (decimal)(wayBillModel.ForkliftFee ?? 0);//叉车费
            //验算运费

            decimal verifyAmount = overweightfee + surcharge + extralongfee + tipFreight + tax + sst + extra + delivery + packing + specialOperation + payment + fumigation + insurance + customsClearance - preferential - membershipAmount + forkliftFee;
            // A missing total is logged with the whole model and rejected before any comparison is
            // made.
            if (!wayBillModel.TotalAmount.HasValue)
            {
                WayBillDALHelper.logger.Error("缺少参数：总运费!" + JsonConvert.SerializeObject(wayBillModel));
                throw new Exception("缺少参数：总运费!");
            }
            // Both directions are tested, so the check works as an absolute difference. Example: a
            // sum of 100.50 with a total of 101.40 differs by 0.90 and passes, while a total of
            // 102.00 differs by 1.50 and throws.
            if ((verifyAmount - wayBillModel.TotalAmount) > residualFreight || (wayBillModel.TotalAmount - verifyAmount) > residualFreight)
            {
                WayBillDALHelper.logger.Error("总运费计算有误!" + JsonConvert.SerializeObject(wayBillModel) + ",验算的总运费：" + verifyAmount);
                throw new Exception("总运费计算有误!");
            }
        }

        /// <summary>
        /// Inserts or updates the cost row of one waybill and logs the operation, all in one
        /// transaction. A waybill with no cost row gets a new one. A row with audit status "1" is
        /// refused, and a row with status "0" is updated by its primary key. The method returns
        /// true only after the commit. Any exception is rethrown, and the transaction is left
        /// uncommitted.
        /// </summary>
        public static bool SetWayBillCost(UserSession userSession, WayBillCostModel wayBillCost)
        {
            bool result = false;
            IDbTransaction tran = null;
            try
            {
                string operateType = "";
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    // The lookup, the insert or update, and the log entry share this transaction.
                    // If any step throws, the using block closes the connection without a commit
                    // and the pending work is rolled back.
                    tran = conn.BeginTransaction();
                    // The existing cost row, if any, is found by waybill id. Only its key and
                    // audit status are read, because they are all that decide between insert,
                    // refusal and update.
                    string strSql = string.Format(@"select FID as Id,FAUDITSTATUS as AuditStatus from T_SAL_WAYBILL_C where FWAYBILLID=@WayBillId ;");
                    var shipModel = conn.QueryFirstOrDefault<WayBillCostModel>(strSql, new { WayBillId = wayBillCost.WayBillId }, tran);
                    // With no cost row yet, the creator fields are stamped from the session before
                    // the insert fields are generated, so that they are included in the insert.
                    if (shipModel == null)
                    {
                        wayBillCost.CreaterId = userSession.UserId;
                        wayBillCost.CreateDate = DateTime.Now.ToString();
                        SearchFormateModel insertFormate = CommonFunctionHelper.GetSearchFormate<WayBillCostModel>(wayBillCost);
                        if (insertFormate == null)
                            throw new Exception("插入内容不能为空！");
                        // SCOPE_IDENTITY returns the identity generated by this insert in the same
                        // batch. An id above zero marks the insert as done.
                        strSql = string.Format(@"insert T_SAL_WAYBILL_C {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", insertFormate.InsertField, insertFormate.InsertValue);
                        int Id = conn.QueryFirstOrDefault<int>(strSql, wayBillCost, tran);
                        if (Id > 0)
                        {
                            operateType = "设置成本费用";
                        }
                    }
                    else
                    {
                        // An audited cost row must be un-audited before it can change, so the
                        // method throws here and nothing is committed.
                        if (shipModel.AuditStatus != null && shipModel.AuditStatus == "1")
                        {
                            throw new Exception(string.Format("运单{0}的成本费用已审核不可修改！请反审核后再修改！", shipModel.Id));
                        }

                        // Id is copied from the existing row before the update text is built,
                        // because the WHERE clause is matched on the primary key of the model.
                        if (shipModel.AuditStatus != null && shipModel.AuditStatus == "0")
                        {
                            wayBillCost.Id = shipModel.Id;
                            wayBillCost.ModifierId = userSession.UserId;
                            wayBillCost.ModifyDate = DateTime.Now.ToString();
                            SearchFormateModel updateFormate = CommonFunctionHelper.GetSearchFormate<WayBillCostModel>(wayBillCost);
                            if (updateFormate == null)
                                throw new Exception("修改内容不能为空！");
                            strSql = string.Format(@"Update T_SAL_WAYBILL_C set {0}
                                                                where  {1};", updateFormate.UpdateField, updateFormate.PKField);
                            int Id = conn.Execute(strSql, wayBillCost, tran);
                            if (Id > 0)
                            {
                                operateType = "修改成本费用";
                            }
                        }

                    }
                    // The log entry is written on the same connection and transaction, so it is
                    // committed or rolled back together with the cost change.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = userSession.UserId,
                        BillId = wayBillCost.WayBillId,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = operateType,
                        Contents = string.Format("运单{0}{1}成功", wayBillCost.WayBillId, operateType),
                        JsonData = JsonConvert.SerializeObject(wayBillCost)
                    }, conn, tran);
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
        /// 批量修改IO/DO
        /// </summary>
        /// <returns></returns>
        public static bool updateIIODO(UserSession userSession, UpdateIODOMODEL updateIODOMODEL)
        {

            // Sets one DO or IO number on the container rows of several waybills in one
            // transaction, then writes one log entry per waybill. The entry holds the number the
            // waybill had before. It returns true when at least one container row was updated.
            IDbTransaction tran = null;
            int nresult = 0;
            List<string> olddo = null;
            List<string> oldno = null;
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    // Every check, the read of the old numbers, the update and the log entries run
                    // in this transaction, so a failed check leaves the rows unchanged.
                    tran = conn.BeginTransaction();
                    #region  根据类型修改 DO 号与
                    // Only the exact string "DO" selects the delivery-number branch. Any other
                    // type value, null included, is treated as an IO number.
                    if (updateIODOMODEL.type == "DO")
                    {
                        // 去掉前缀，例如 "GDO-2025-008" → 8
                        string number = updateIODOMODEL.No;
                        string year = "";
                        string num = "";
                        // The DO number must match the GDO prefix, a four-digit year and a
                        // three-digit serial. Example: "GDO-2025-008" gives year "2025" and serial
                        // "008", which parses to 8.
                        var match = System.Text.RegularExpressions.Regex.Match(number ?? "", @"^GDO-(\d{4})-(\d{3})$");
                        if (match.Success)
                        {
                            year = match.Groups[1].Value;   // "2025"
                            num = match.Groups[2].Value;   // "008"
                        }
                        else
                        {
                            throw new Exception("DO号格式不正确：" + number);
                        }

                        // FLastNumber is the highest serial issued so far. A new number may not
                        // exceed it, so only numbers that were already issued can be assigned.
                        string strSql = string.Format(@"select FLastNumber from T_BD_SERIALNUMBERTRACKER where FYearMonth=@YearMonth ;");
                        string maxDO = conn.QueryFirstOrDefault<string>(strSql, new { YearMonth = $"20{year}" }, tran);
                        if (string.IsNullOrWhiteSpace(maxDO)) { throw new Exception("新月份不允许修改"); }
                        // 成功转换
                        if (int.TryParse(num, out int result) && int.TryParse(maxDO, out int maxresult))
                        {
                            // Example: serial 8 with a tracker value of "12" passes, while serial
                            // 15 is rejected and the error quotes the maximum.
                            if (result > maxresult) { throw new Exception("当前号码大于本月最大值：" + maxresult); }

                            // The old numbers are read in waybill id order so that the logging
                            // loop can match them to the sorted ids by position.
                            strSql = string.Format(@"select FDELIVERYNO from T_SAL_CONTAINER_W  WHERE FWAYBILLID IN @WayBillIds ORDER BY FWAYBILLID ASC");
                            olddo = conn.Query<string>(strSql, updateIODOMODEL, tran).ToList();


                            // Every selected container row gets the same DO number, and its DO
                            // date is stamped with the database server time.
                            strSql = string.Format("UPDATE  T_SAL_CONTAINER_W SET FDELIVERYNO=@No,FExportDoDate=GETDATE()  WHERE FWAYBILLID IN @WayBillIds");
                            nresult = conn.Execute(strSql, updateIODOMODEL, tran);
                        }
                        else
                        {
                            throw new Exception("未找到有效数值");
                        }

                    }
                    else
                    {
                        // 去掉前缀，例如 "GEX-2025-3032" → 3032
                        string number = updateIODOMODEL.No;
                        string year = "";
                        string num = "";
                        // The IO number must be GEX, a four-digit year and a four-digit serial.
                        // Example: "GEX-2025-3032" gives year "2025" and serial 3032.
                        var match = System.Text.RegularExpressions.Regex.Match(number ?? "", @"^GEX-(\d{4})-(\d{4})$");
                        if (match.Success)
                        {
                            year = match.Groups[1].Value;   // "2025"
                            num = match.Groups[2].Value;   // "3032"
                        }
                        else
                        {
                            throw new Exception("IO号格式不正确：" + number);
                        }

                        // The IO tracker is looked up with the four-digit year as its key, and it
                        // plays the same role as the DO tracker above.
                        string strSql = string.Format(@"select FLastNumber from T_BD_INVOICE_SERIALNUMBERTRACKER where FYearMonth=@YearMonth ;");
                        string maxio = conn.QueryFirstOrDefault<string>(strSql, new { YearMonth = year }, tran);
                        if (string.IsNullOrWhiteSpace(maxio)) { throw new Exception("新月份不允许修改"); }
                        // 成功转换
                        if (int.TryParse(num, out int result) && int.TryParse(maxio, out int maxresult))
                        {
                            // As in the DO branch, a serial above the last issued number is
                            // rejected before any row is read or changed.
                            if (result > maxresult) { throw new Exception("当前号码大于本月最大值：" + maxresult); }

                            // The old invoice numbers are read in ascending waybill id order,
                            // matching the sort applied to the ids before logging.
                            strSql = string.Format(@"select FINVOICENO from T_SAL_CONTAINER_W  WHERE FWAYBILLID IN @WayBillIds ORDER BY FWAYBILLID ASC ");
                            oldno = conn.Query<string>(strSql, updateIODOMODEL, tran).ToList();

                            // All selected container rows receive the same IO number, and their IO
                            // date is stamped with the server time.
                            strSql = string.Format("UPDATE T_SAL_CONTAINER_W SET FINVOICENO=@No,FExportIoDate=GETDATE()  WHERE FWAYBILLID IN @WayBillIds");
                            nresult = conn.Execute(strSql, updateIODOMODEL, tran);
                        }
                        else
                        {
                            throw new Exception("未找到有效数值");
                        }
                    }
                    #endregion

                    // Log entries are written only when the update touched rows. With no rows
                    // matched, the transaction is still committed, but it holds no changes.
                    if (nresult > 0)
                    {
                        // Sorting the ids gives them the same order as the ORDER BY FWAYBILLID
                        // reads, so that index lines up each id with its old number.
                        updateIODOMODEL.WayBillIds = updateIODOMODEL.WayBillIds.OrderBy(x => x).ToList();
                        int index = 0;

                        foreach (long id in updateIODOMODEL.WayBillIds)
                        {
                            OperationLogModel operationLogModel = new OperationLogModel();
                            operationLogModel.UserId = userSession.UserId;
                            operationLogModel.BillId = id;
                            operationLogModel.TableName = DBTableName.WAYBILL;
                            operationLogModel.OperateDate = DateTime.Now.ToString();
                            operationLogModel.OperateType = updateIODOMODEL.type + "号修改";
                            // olddo and oldno were both read with ORDER BY FWAYBILLID ASC, and the
                            // ids were sorted ascending at line 321, so olddo[index] or
                            // oldno[index] is the previous number of the waybill with this id.
                            // Only the list for the current type is filled.
                            // When fewer old numbers came back than ids, the missing entry is logged as empty.
                            List<string> oldList = updateIODOMODEL.type == "DO" ? olddo : oldno;
                            string oldValue = oldList != null && oldList.Count > index ? oldList[index] : "";
                            index++;
                            operationLogModel.Contents = string.Format("运单{0}修改{1}号为{2}成功,原来的单号是：{3}", id, updateIODOMODEL.type, updateIODOMODEL.No, oldValue);
                            operationLogModel.JsonData = JsonConvert.SerializeObject(updateIODOMODEL);
                            CommonDALHelper.WriteOperateLog(operationLogModel, conn, tran);
                        }
                    }
                    // The commit is reached only after every check, the update and every log entry
                    // have succeeded.
                    tran.Commit();
                }

            }
            catch (Exception e)
            {
                // A failure is logged with its message only, then rethrown, and the uncommitted
                // transaction is discarded when the connection closes.
                WayBillDALHelper.logger.Info("修改IO、DO号失败，原因：" + e.Message);
                throw e;
            }
            // The result reflects only the update count. A type that passed every check but
            // matched no container rows returns false.
            return nresult > 0 ? true : false;
        }


        /// <summary>
        /// 批量修改IO/DO(东马)
        /// </summary>
        /// <returns></returns>
        public static bool updateIIODO_PelvoLin(UserSession userSession, UpdateIODOMODEL updateIODOMODEL)
        {
            // Variant of the DO/IO update whose prefix and serial tracker depend on the company of
            // the selected waybills' customer. The number is the prefix followed by a four-digit
            // year and the serial digits. The digits after the prefix are also saved as
            // FIVDOSERIALNUMBER.
            IDbTransaction tran = null;
            int nresult = 0;
            List<string> oldValues = null;

            try
            {
                // Input is validated before any connection is opened, so an empty id list or a
                // blank number costs no database round trip.
                if (updateIODOMODEL == null)
                {
                    throw new Exception("参数不能为空");
                }

                if (updateIODOMODEL.WayBillIds == null || updateIODOMODEL.WayBillIds.Count == 0)
                {
                    throw new Exception("请至少选择一条运单");
                }

                if (string.IsNullOrWhiteSpace(updateIODOMODEL.No))
                {
                    throw new Exception("号码不能为空");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    tran = conn.BeginTransaction();

                    // The type is compared in upper case, so "do" and "Io" are accepted. Any value
                    // other than DO or IO is refused, which keeps the column names below limited
                    // to two fixed pairs.
                    string typeUpper = (updateIODOMODEL.type ?? "").ToUpper();
                    string fieldName;
                    string dateFieldName;
                    string prefix;

                    if (typeUpper == "DO")
                    {
                        fieldName = "FDELIVERYNO";
                        dateFieldName = "FExportDoDate";
                        prefix = "DO-";
                    }
                    else if (typeUpper == "IO")
                    {
                        fieldName = "FINVOICENO";
                        dateFieldName = "FExportIoDate";
                        prefix = "IV-";
                    }
                    else
                    {
                        throw new Exception("请输入合理的修改类型");
                    }

                    // Waybills without a customer, or customers without a company, map to company
                    // 0 through isnull.
                    var strSql = @"select distinct isnull(c.FCOMPANY, 0)
                                    from T_SAL_WAYBILL w
                                    left join T_BD_CUSTOMER c on c.FID = w.FCUSTOMERID
                                    where w.FID in @WayBillIds;";
                    // The ids are made distinct again on the client. When the waybills belong to
                    // several companies, the next lines use only the first id returned.
                    var companyIds = conn.Query<long>(strSql, updateIODOMODEL, tran).Distinct().ToList();

                    if (companyIds.Count == 0)
                    {
                        throw new Exception("未找到所选运单客户所属公司");
                    }

                    // This one company id decides both the required prefix and which tracker row
                    // limits the serial.
                    long effectiveCompanyId = companyIds.FirstOrDefault();
                    string effectivePrefix = prefix;
                    // The prefix configured for the company replaces the default "DO-" or "IV-". A
                    // configured null becomes an empty prefix, which every number satisfies.
                    var companyExtend = BaseDataDALHelper.QueryCompanyExtend(new V_CompanyExtendModel { CompanyId = effectiveCompanyId });
                    if (companyExtend != null && companyExtend.CompanyId != null)
                    {
                        effectivePrefix = typeUpper == "DO" ? companyExtend.DOPrefix : companyExtend.IVPrefix;
                        effectivePrefix = effectivePrefix ?? "";
                    }

                    // The StartsWith check is case-sensitive and matches the exact configured
                    // prefix text.
                    if (!updateIODOMODEL.No.StartsWith(effectivePrefix))
                    {
                        throw new Exception(string.Format("{0}号前缀不正确，正确前缀应为：{1}", typeUpper, effectivePrefix));
                    }

                    // What follows the prefix must be digits only and longer than four, because
                    // the first four digits are the year and at least one serial digit must
                    // follow.
                    string number = updateIODOMODEL.No.Substring(effectivePrefix.Length);
                    if (number.Length <= 4 || !number.All(char.IsDigit))
                    {
                        throw new Exception(string.Format("{0}号格式不正确：{1}", typeUpper, updateIODOMODEL.No));
                    }

                    // Example: with prefix "DO-", "DO-20250042" leaves "20250042", so year "2025"
                    // and serial "0042", which parses to 42.
                    string year = number.Substring(0, 4);
                    string num = number.Substring(4);
                    // UPDLOCK holds this company's tracker row for the rest of the transaction, so
                    // other transactions cannot change its last number until the commit.
                    strSql = @"select FLastNumber from T_BD_INVOICE_SERIALNUMBERTRACKER WITH (UPDLOCK) where FYearMonth=@YearMonth and FCompanyId=@CompanyId ;";
                    string maxSerial = conn.QueryFirstOrDefault<string>(strSql, new { YearMonth = year, CompanyId = effectiveCompanyId }, tran);
                    if (string.IsNullOrWhiteSpace(maxSerial)) { throw new Exception("新月份不允许修改"); }

                    // A serial that is too long for an int, or a tracker value that is not
                    // numeric, makes the parse fail and stops the change.
                    if (!int.TryParse(num, out int currentSerialValue) || !int.TryParse(maxSerial, out int maxSerialValue))
                    {
                        throw new Exception("未找到有效数值");
                    }

                    // Only serials that were already issued may be assigned. Example: 42 is
                    // rejected when the tracker says "40".
                    if (currentSerialValue > maxSerialValue)
                    {
                        throw new Exception("当前号码大于当前最大值：" + maxSerialValue.ToString());
                    }

                    // fieldName is one of the two fixed column names, chosen by type. The old
                    // values are ordered by waybill id so that they can be matched to the sorted
                    // ids when logging.
                    strSql = string.Format("select {0} from T_SAL_CONTAINER_W WHERE FWAYBILLID IN @WayBillIds ORDER BY FWAYBILLID ASC", fieldName);
                    oldValues = conn.Query<string>(strSql, updateIODOMODEL, tran).ToList();

                    // Besides the number and its date, the digit part after the prefix, year
                    // included, is stored as the serial number.
                    strSql = string.Format(@"UPDATE T_SAL_CONTAINER_W SET {0}=@No,{1}=GETDATE(),FIVDOSERIALNUMBER=@SerialNumber WHERE FWAYBILLID IN @WayBillIds", fieldName, dateFieldName);
                    nresult = conn.Execute(strSql, new { No = updateIODOMODEL.No, WayBillIds = updateIODOMODEL.WayBillIds, SerialNumber = number }, tran);

                    if (nresult > 0)
                    {
                        // The ids are sorted ascending to match the order of oldValues, so the
                        // entry at index belongs to this id.
                        updateIODOMODEL.WayBillIds = updateIODOMODEL.WayBillIds.OrderBy(x => x).ToList();
                        int index = 0;

                        foreach (long id in updateIODOMODEL.WayBillIds)
                        {
                            // If fewer old values came back than there are ids, the missing entry
                            // is logged as empty instead of failing.
                            string oldValue = oldValues != null && oldValues.Count > index ? oldValues[index] : "";

                            OperationLogModel operationLogModel = new OperationLogModel();
                            operationLogModel.UserId = userSession.UserId;
                            operationLogModel.BillId = id;
                            operationLogModel.TableName = DBTableName.WAYBILL;
                            operationLogModel.OperateDate = DateTime.Now.ToString();
                            operationLogModel.OperateType = typeUpper + "号修改";
                            operationLogModel.Contents = string.Format("修改人:{0}, 运单{1}修改{2}号成功, 原{2}号:{3}, 新{2}号:{4}", userSession.UserName, id, typeUpper, oldValue, updateIODOMODEL.No);
                            operationLogModel.JsonData = JsonConvert.SerializeObject(updateIODOMODEL);
                            CommonDALHelper.WriteOperateLog(operationLogModel, conn, tran);
                            index++;
                        }
                    }

                    // The tracker lock, the update and the log entries all end with this commit.
                    tran.Commit();
                }
            }
            catch (Exception ex)
            {
                // The failure is logged with its message and rethrown. The transaction is not
                // committed, so no container row keeps the new number.
                WayBillDALHelper.logger.Info("东马修改IO、DO号失败，原因：" + ex.Message);
                throw ex;
            }

            return nresult > 0 ? true : false;
        }

        /// <summary>
        /// 修改运单后，重新设置运单运费（根据客户资料）
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool ResetWayBillExpenses(WayBillModel wayBillModel, UserSession userSession)
        {

            // Clears the freight on the fee row of a waybill so that it can be priced again. This
            // is allowed only while the fee is still to be paid and the waybill has no active
            // write-off record. Freight, unit price, total, actual payment and charge volume are
            // set to zero, and the status is moved to updatedFreight. It returns true when the
            // update changed a row.
            bool isSuccess = false;
            try
            {
                // Only the fields set here are meant to go into the generated update, and Id
                // becomes its key.
                WayBillFeeDetailsModel wayBillFeeDetailsModel = new WayBillFeeDetailsModel
                {
                    Id = wayBillModel.FeeId,
                    PaymentStatus = PaymentStatus.updatedFreight,
                    Freight = 0,
                    UnitPrice = 0,
                    TotalAmount = 0,
                    ActualPayment = 0,
                    ChargeVolume = 0,
                };
                SearchFormateModel updateFormate = CommonFunctionHelper.GetSearchFormate<WayBillFeeDetailsModel>(wayBillFeeDetailsModel);
                if (updateFormate == null)
                    throw new Exception("修改内容不能为空！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The fee row must still have status TobePaid. Waybills with a write-off
                    // record whose disable status is null or 0 are excluded, so a written-off
                    // waybill cannot be reset.
                    string strSql = String.Format(@"select FID as Id from T_SAL_WAYBILL_FEE where FID=@Id and FPaymentStatus=@PaymentStatus and FWAYBILLID not in (select FSRCID from T_AR_WRITEOFFRECORDS where isnull( FDISABLESTATUS,0)=0 ) ;");

                    // FormNO is upper-cased before the test, so "DL_" anywhere in it, in any case,
                    // points both the check and the update at the _A fee table.
                    if (!string.IsNullOrWhiteSpace(wayBillModel.FormNO) && wayBillModel.FormNO.ToUpper().Contains("DL_"))
                    {
                        strSql = strSql.Replace("T_SAL_WAYBILL_FEE", "T_SAL_WAYBILL_FEE_A");
                    }

                    // No transaction and no explicit Open are used. Dapper opens the closed
                    // connection for each call, so the check and the update are separate
                    // statements.
                    var shipModel = conn.QueryFirstOrDefault<WayBillModel>(strSql, new { Id = wayBillFeeDetailsModel.Id, PaymentStatus = PaymentStatus.TobePaid });
                    // No matching row means the status is wrong or the waybill is written off, and
                    // the update is never run.
                    if (shipModel == null)
                    {
                        throw new Exception("该运单付款状态不对，没有核销记录的运单才允许重设运费，请检查！");
                    }

                    // The update has the same form as the check above, and the same table swap is
                    // applied to it below.
                    strSql = String.Format(@"Update T_SAL_WAYBILL_FEE set {0}
                                                                where  {1};", updateFormate.UpdateField, updateFormate.PKField);

                    if (!string.IsNullOrWhiteSpace(wayBillModel.FormNO) && wayBillModel.FormNO.ToUpper().Contains("DL_"))
                    {
                        strSql = strSql.Replace("T_SAL_WAYBILL_FEE", "T_SAL_WAYBILL_FEE_A");
                    }

                    // The log entry below is written even if this update changed no row. In that
                    // case only the return value shows the difference.
                    int Id = conn.Execute(strSql, wayBillFeeDetailsModel);
                    isSuccess = Id > 0 ? true : false;
                    logger.Info(string.Format("运单{0}重置运费成功", wayBillModel.Id) + JsonConvert.SerializeObject(wayBillFeeDetailsModel));
                    //日志信息
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = wayBillModel.ModifierId,
                        BillId = wayBillModel.Id,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "重新设置运费",
                        Contents = string.Format("运单{0}重设运费", wayBillModel.Id),
                        JsonData = JsonConvert.SerializeObject(wayBillModel)
                    }, conn);
                }


                // Only sessions logged into this one company also clear the customer's used
                // credit, passing the fee id. This happens after the connection above is closed.
                if (userSession.LoginCompany == "诚邦")
                {
                    //清空客户授信使用金额
                    ClearCustomerCredit(new List<long>() { StringHelper.ToLong(wayBillFeeDetailsModel.Id) }, userSession);
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return isSuccess;
        }

    }
}
