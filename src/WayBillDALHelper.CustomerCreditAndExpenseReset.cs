/*
 * Resets freight on batches of waybill fee rows and clears the customer credit write-offs that
 * those waybills used. Each method opens its own SqlConnection and runs Dapper queries.
 * Batch_ResetWayBillExpenses picks the fee rows that are still to be paid and have no active
 * write-off record, zeroes their freight fields and writes an operation log. For one login company
 * it then passes the fee IDs of those rows to ClearCustomerCredit. That method deletes the credit
 * write-off rows of the matching waybills and recalculates the used and remaining credit for each
 * affected customer.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {

        /// <summary>
        /// 运单关联了信用额度的自动清除信用额度的核销记录并更新信用额度使用情况
        /// </summary>
        /// <param name="list"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool ClearCustomerCredit(List<long> list, UserSession userSession)
        {
            bool result = false;
            try
            {
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The input IDs are fee-row FIDs. Each row gives back its waybill ID (aliased
                    // Id) and customer ID, so one query supplies both the rows to delete and the
                    // customers to recalculate.
                    string checkSql = string.Format(@"select FCUstomerId CustomerId,FWAYBILLID Id from T_SAL_WAYBILL_FEE where FID in @Ids");

                    var checkList = connection.Query<WayBillModel>(checkSql, new { Ids = list })?.ToList();

                    // Several fee rows can share a waybill, so IDs are made distinct, and
                    // non-positive IDs are dropped.
                    List<long> ids = checkList?.Where(w => w.Id.ToLong() > 0)?.Select(s => s.Id.ToLong())?.Distinct()?.ToList();

                    // The delete runs before the recalculation so that the sums below no longer
                    // count the cleared waybills.
                    int del = connection.Execute(string.Format(@"delete T_BD_CUSTOMERCREDIT_W where FWAYBILLID in @Ids;"), new { Ids = ids });

                    var cuIds = checkList?.Where(w => w.CustomerId.ToLong() > 0)?.Select(s => s.CustomerId.ToLong())?.Distinct()?.ToList();
                    if (cuIds != null && cuIds.Count > 0)
                    {
                        cuIds = cuIds.Distinct().Where(w => w > 0)?.ToList();

                        if (cuIds != null && cuIds.Count > 0)
                        {
                            foreach (var cId in cuIds)
                            {
                                // FUSEDAMOUNT becomes the sum of FWAYBILLAMOUNT minus
                                // FWRITEOFFAMOUNT over the remaining write-off rows of each credit
                                // record, or 0 when none remain. For example, rows of 100−30 and
                                // 50−0 give 120.
                                connection.Execute(
                                    string.Format(@"update t1 set t1.FUSEDAMOUNT=ISNULL((select SUM(FWAYBILLAMOUNT-FWRITEOFFAMOUNT) from T_BD_CUSTOMERCREDIT_W where FCREDITID=t1.FID),0)
                                                                            from T_BD_CUSTOMERCREDIT t1
                                                                            where t1.FCUSTOMERID=@CustomerId;"), new { CustomerId = cId });

                                // This must run after the used-amount update because it reads
                                // FUSEDAMOUNT. For example, FAMOUNT 500 with 120 used leaves 380.
                                // It also stamps the modifier and modify date.
                                connection.Execute(
                                        string.Format(@"update t1 set t1.FREMAINDERAMOUNT=t1.FAMOUNT-t1.FUSEDAMOUNT,FMODIFYDATE=GETDATE(),t1.FMODIFIERID=@ModifierId
                                                                            from T_BD_CUSTOMERCREDIT t1
                                                                            where t1.FCUSTOMERID=@CustomerId;"), new { CustomerId = cId, ModifierId = userSession.UserId });
                                
                            }
                            logger.Info($"更新运单，信用额度的核销信息！参数：WayBillIds:" + JsonConvert.SerializeObject(ids) + "CustomerIds:" + JsonConvert.SerializeObject(cuIds));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The input list is logged, then the exception is rethrown with its stack intact.
                logger.Error("清除信用额度的核销信息失败！参数：" + JsonConvert.SerializeObject(list), ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// 批量重设运费。
        /// </summary>
        /// <param name="list"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool Batch_ResetWayBillExpenses(List<WayBillModel> list, UserSession userSession, out string msg)
        {
            bool result = false;
            msg = "";
            try
            {
                // The first item decides the target table and supplies the log's user for the
                // whole batch.
                var firstModel = list.FirstOrDefault();
                List<string> oldStr = new List<string>();
                // A single template holds the zeroed freight, price, total, payment and volume,
                // plus the updatedFreight status. Only its Id changes per row.
                WayBillFeeDetailsModel model = new WayBillFeeDetailsModel()
                {
                    PaymentStatus = PaymentStatus.updatedFreight,
                    Freight = 0.00M,
                    UnitPrice = 0.00M,
                    TotalAmount = 0.00M,
                    ActualPayment = 0.00M,
                    ChargeVolume = 0.00M
                };
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A row qualifies only if its status is TobePaid and its waybill is not the
                    // source of a write-off record whose FDISABLESTATUS is 0 or null.
                    string strSqlCheck = string.Format(@"select FID as Id from T_SAL_WAYBILL_FEE where FID in @Id and FPaymentStatus=@PaymentStatus and FWAYBILLID not in (select FSRCID from T_AR_WRITEOFFRECORDS where isnull( FDISABLESTATUS,0)=0 ) ;");

                    // When the form number contains "DL_" in any case, the check and the updates
                    // go to the _A table instead.
                    if (!string.IsNullOrWhiteSpace(firstModel.FormNO) && firstModel.FormNO.ToUpper().Contains("DL_"))
                    {
                        strSqlCheck = strSqlCheck.Replace("T_SAL_WAYBILL_FEE", "T_SAL_WAYBILL_FEE_A");
                    }
                    var resultCheck = connection.Query<WayBillModel>(strSqlCheck, new
                    {
                        Id = list.Select(s => s.FeeId),
                        PaymentStatus = PaymentStatus.TobePaid
                    })?.ToList();
                    if (resultCheck != null && resultCheck.Count > 0)
                    {

                        foreach (var item in list)
                        {
                            // Each requested fee that failed the check adds a line to msg.
                            // Qualifying rows still go ahead.
                            if (resultCheck.FirstOrDefault(s => s.Id == item.FeeId) is null)
                            {
                                msg += $"{item.Id.ToString()}运单费用表付款状态不对，没有核销记录的运单才允许重设运费，请检查！<br />"; 
                            }
                        }

                    }
                    else
                    {
                        msg += $"所有运单费用表付款状态不对，没有核销记录的运单才允许重设运费，请检查！<br />";
                    }
                    int ret = 0;
                    foreach (var item in resultCheck)
                    {
                        model.Id = item.Id;

                        // The SET and WHERE fragments are built from the template. A null result
                        // aborts the batch with an exception.
                        var keyValuePairPlus = CommonFunctionHelper.GetSearchFormate(model);
                        if (keyValuePairPlus == null) throw new Exception("修改内容不能为空！");

                        string strSql = string.Format(@"Update T_SAL_WAYBILL_FEE set {0}
                                                                where  {1};", keyValuePairPlus.UpdateField, keyValuePairPlus.PKField);
                        if (!string.IsNullOrWhiteSpace(firstModel.FormNO) && firstModel.FormNO.ToUpper().Contains("DL_"))
                        {
                            strSql = strSql.Replace("T_SAL_WAYBILL_FEE", "T_SAL_WAYBILL_FEE_A");
                        }
                        // ret is overwritten on each row, so it holds only the count of the last
                        // update.
                        ret = connection.Execute(strSql, model);
                        if (ret > 0)
                        {
                            oldStr.Add(item.Id.ToString());
                            msg += $"{item.Id.ToString()}运单费用成功重设运费！<br />";
                        }
                    }
                    // The result is true when the last executed update changed at least one row.
                    result = ret > 0 ? true : false;
                    // 插入日志
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = firstModel.ModifierId,
                        BillId = 0,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "批量重新设置运费",
                        Contents = string.Format("运单费用{0}重设运费", JsonConvert.SerializeObject(oldStr)),
                        JsonData = ""
                    }, connection, null);

                    #region 消除信用额度的核销信息 
                    // Credit write-offs are cleared only when the session's login company equals
                    // this fixed value, and only for the rows that passed the check.
                    if (userSession.LoginCompany == "诚邦")
                    {
                        var bIds = resultCheck?.Where(w => w.Id.ToLong() > 0)?.Select(s => s.Id.ToLong())?.ToList();
                        //批量清除信用额度
                        ClearCustomerCredit(bIds, userSession);
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from ClearCustomerCredit, is passed on to the caller.
                throw ex;
            }
            return result;
        }
    }
}
