/*
 * Audits a receipt inside one SQL transaction. It first loads the receipt row and rejects the
 * request if the row is missing, is the negative offset side of a pair, is voided, or is already
 * audited. It then checks that the recorded write-off amounts fit within the receipt amount. Next
 * it audits the write-off records and applies the model's update fields. If the receipt has an
 * offset receipt, that receipt gets the same audit status. Finally the receivable links are
 * rebuilt. Every query shares one connection and transaction, which is committed only after all
 * steps succeed.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using Dapper;
using MIROVIA.Services.LY.DAL.WriteOff;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ReceiptDALHelper
    {
        /// <summary>
        /// 收款审核-审核
        /// </summary>
        public static bool AuditReceiptReceivable(ReceiptModel receiptModel, UserSession userSession)
        {
            bool result = false;
            IDbTransaction ibt = null;
            try
            {
                // The formatted model supplies both the SET clause and the WHERE clause for the
                // later update, so a missing primary key would leave that statement without a
                // target.
                SearchFormateModel sm = CommonFunctionHelper.GetSearchFormate<ReceiptModel>(receiptModel);
                if (sm == null)
                    throw new Exception("更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(sm.PKField))
                    throw new Exception("更新时不能没有主键！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    ibt = conn.BeginTransaction();
                    string SqlStr = "";
                    SqlStr = string.Format(@"select FID,FAuditStatus,FOFFSETID,FAMOUNT Amount, FCANCELSTATUS from T_AR_RECEIPT where FId=@Id;");
                    var ob = conn.QueryFirstOrDefault(SqlStr, new { Id = receiptModel.Id }, ibt);
                    if (ob == null)
                    {
                        throw new Exception("对象不存在！");
                    }
                    // A negative amount with an offset id marks the offsetting counterpart, so the
                    // caller is sent to the receipt named by FOFFSETID instead.
                    if (ob.Amount < 0 && StringHelper.ToLong(ob.FOFFSETID) > 0)
                    {
                        throw new Exception("对冲收款不能操作,请操作对应的收款单:" + ob.FOFFSETID);
                    }
                    // A cancel status of 1 means the receipt is voided.
                    dynamic isRepeal = StringHelper.ToLong(ob.FCANCELSTATUS);
                    if (isRepeal == 1)//作废状态修改不允许
                    {
                        string msg = "收款记录{0}已作废,不允许修改";
                        throw new Exception(string.Format(msg, ob.FID));
                    }
                    if (ob.FAuditStatus == 1)
                    {
                        logger.Info("ModifyReceipt收款记录已审核不可修改，请反审核后再修改！" + StringUtils.JsonToString(receiptModel));
                        throw new Exception("收款记录已审核不可修改，请反审核后再修改！！");
                    }

                    //核销总金额不可大于收款记录总金额
                    var list = GetReceiptWaterList(StringHelper.ToLong(receiptModel.Id), conn, ibt);
                    if (list != null && list.Count > 0)
                    {
                        // Stored water rows replace any WaterList the caller sent. Each row's
                        // CurrentVerificationAmount becomes its Amount, and this list is used
                        // later to rebuild the links.
                        receiptModel.WaterList = list.Select(item => new WaterListModel
                        {
                            ReceivableId = item.ReceivableId,
                            ReceiptId = item.ReceiptId,
                            Amount = item.CurrentVerificationAmount
                        }).ToList();
                    }
                    // The total is taken from each row's Amount, with null counted as 0. For
                    // example, rows of 300 and 250 against a receipt of 500 give 550 > 500, so the
                    // audit is refused.
                    var count = list.Sum(s => s.Amount.GetValueOrDefault());
                    if (count > ob.Amount)
                    {
                        throw new Exception(string.Format("核销的总金额{0}大于收款记录的充值金额{1}不可核销！", count, ob.Amount));
                    }
                    
                    //更新应收核销记录
                    WriteOffRecordHelper.Audit(receiptModel.Id, userSession.UserId, conn, ibt);
                    //更新收款记录
                    var up = sm;
                    // Dapper binds the formatted fields' parameters from receiptModel's
                    // properties.
                    SqlStr = string.Format(@"Update T_AR_RECEIPT set {0}
                                                                where  {1};", up.UpdateField, up.PKField);
                    var flag = conn.Execute(SqlStr, receiptModel, ibt);
                    //审核，则关联业务的状态同时改变为已审核，若关联业务已经审核完成，不再重复维护关联业务状态。
                    if (StringHelper.ToLong(ob.FOFFSETID) > 0)
                    {
                        WriteOffRecordHelper.Audit(StringHelper.ToLong(ob.FOFFSETID), userSession.UserId, conn, ibt);
                        // The offset receipt is given the same AuditStatus as this one.
                        SqlStr = @"Update T_AR_RECEIPT set FAUDITSTATUS = @AuditStatus
                                                                where  FID=@OffsetId;";
                        conn.Execute(SqlStr, new { AuditStatus = receiptModel.AuditStatus, OffsetId = (long)StringHelper.ToLong(ob.FOFFSETID) }, ibt);
                    }
                    // Links are rebuilt only when the update matched a row. Existing
                    // T_AR_RECEIVABLE_R rows are deleted first, and if WaterList is empty none are
                    // re-added.
                    if (flag > 0)
                    {
                        SqlStr = string.Format(@"delete T_AR_RECEIVABLE_R where FRECEIPTID=@ReceiptId;");
                        var newFlag = conn.Execute(SqlStr, new { ReceiptId = receiptModel.Id }, ibt);
                        //更新核销记录明细
                        if (receiptModel.WaterList != null && receiptModel.WaterList.Count > 0)
                        {
                            try
                            {
                                SaveAndReviewReceiptModel(receiptModel, userSession, conn, ibt);
                            }
                            catch (Exception ex)
                            {
                                throw ex;
                            }
                        }
                    }
                    // Any exception before this line skips the commit, so no step of the audit is
                    // saved.
                    ibt.Commit();
                    result = true;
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
