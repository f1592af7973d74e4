/*
 * Audits a payment receipt in one SQL transaction. It builds the update and key clauses from the
 * model, then loads the stored row. Missing receipts, offset reversals and receipts that are
 * already audited are refused. Next it loads the write-off rows into the model, audits the
 * write-off records, updates the receipt and copies the audit status to any linked offset receipt.
 * Last it rebuilds the receipt's link rows and commits; all of these steps share the same
 * connection and transaction.
 */
using Dapper;
using System;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Model.Payment;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 服务商付款
    /// </summary>
    public partial class ServersPaymentDALHelper
    {
        #region AuditReceiptPayment 审核付款单
        /// <summary>
        /// 审核付款单
        /// </summary>
        /// <param name="receiptModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool AuditReceiptPayment(PaymentReceiptModel receiptModel, UserSession userSession)
        {
            // Because every failure is rethrown, a normal return always yields true.
            bool b = false;
            System.Data.IDbTransaction transaction = null;

            try
            {
                // The helper supplies the SET clause (UpdateField) and WHERE clause (PKField) used
                // in the update below, so both must be present.
                var searchFormate = CommonFunctionHelper.GetSearchFormate(receiptModel);
                if (searchFormate == null)
                    throw new Exception("更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(searchFormate.PKField))
                    throw new Exception("更新时不能没有主键！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();

                    // Any exception before Commit leaves this transaction uncommitted, and
                    // disposing the connection discards its work.
                    transaction = conn.BeginTransaction();

                    //验证需要审核的付款单的状态，未审核的才允许进行审核操作
                    string sql = "";
                    // The row is read inside the transaction, so the checks and the later updates
                    // see the same state.
                    sql = string.Format(@"select FID,FAuditStatus,FOFFSETID,FAMOUNT from T_AR_PAYMENT_RECEIPT where FId=@Id;");

                    var receiptObj = conn.QueryFirstOrDefault<dynamic>(sql, new { Id = receiptModel.Id }, transaction);
                    if (receiptObj == null)
                    {
                        throw new Exception("对象不存在！");
                    }
                    //验证一下对冲付款不能传值来操作，需要去付款的地方操作
                    if (receiptObj.FAMOUNT < 0 && StringHelper.ToLong(receiptObj.FOFFSETID) > 0)
                    {

                        // For example, amount -100 with FOFFSETID 12 is refused, and receipt 12
                        // must be audited instead. A positive receipt with an offset id passes and
                        // audits its offset receipt below.
                        throw new Exception("对冲付款不能操作,请操作对应的付款单:" + (receiptObj.FOFFSETID));
                    }
                    // Only status 1 blocks auditing; any other stored value passes.
                    if (receiptObj.FAuditStatus == 1)
                    {
                        logger.Info("ModifyReceipt付款记录已审核不可修改，请反审核后再修改！" + StringUtils.JsonToString(receiptModel));
                        throw new Exception("付款记录已审核不可修改，请反审核后再修改！！");
                    }

                    // 更新核销金额
                    var waterList = GetReceiptWaterList(StringHelper.ToLong(receiptModel.Id), conn, transaction);
                    // The caller's WaterList is replaced only when stored write-off rows exist,
                    // taking each row's CurrentVerificationAmount as Amount.
                    if (waterList != null && waterList.Count > 0)
                    {
                        receiptModel.WaterList = waterList.Select(item => new P_WaterListModel
                        {
                            PaymentId = item.PaymentId,
                            ReceiptId = item.ReceiptId,
                            Amount = item.CurrentVerificationAmount
                        }).ToList();
                    }

                    // Write-off records are audited before the receipt row itself is updated.
                    WriteOff.WriteOffPaymentRecordHelper.Audit(receiptModel.Id, userSession.UserId, conn, transaction);

                    sql = $@"Update T_AR_PAYMENT_RECEIPT set {searchFormate.UpdateField}
                                                                where  {searchFormate.PKField};";

                    // Dapper binds the clause parameters from receiptModel properties by name.
                    // iRst is the number of affected rows, which is 0 when the key matches
                    // nothing.
                    int iRst = conn.Execute(sql, receiptModel, transaction);

                    if (StringHelper.ToLong(receiptObj.FOFFSETID) > 0)
                    {
                        //如果是自己的对冲单要去找引用单
                        WriteOff.WriteOffPaymentRecordHelper.Audit(StringHelper.ToLong(receiptObj.FOFFSETID), userSession.UserId, conn, transaction);

                        // The offset receipt gets the same AuditStatus that the model sets on this
                        // receipt.
                        sql = @"Update T_AR_PAYMENT_RECEIPT set FAUDITSTATUS = @AuditStatus
                                                                where  FID=@OffsetId;";
                        long offsetId = StringHelper.ToLong(receiptObj.FOFFSETID);
                        conn.Execute(sql, new { AuditStatus = receiptModel.AuditStatus, OffsetId = offsetId }, transaction);
                    }

                    #region 需要把每条记录的关联数量保存一下
                    // Link rows are rebuilt only when the update actually changed a row.
                    if (iRst > 0)
                    {
                        // Existing links are deleted first so that re-saving does not duplicate
                        // them.
                        sql = string.Format(@"delete T_AR_PAYMENT_R where FRECEIPTID=@ReceiptId;");
                        conn.Execute(sql, new { ReceiptId = receiptModel.Id }, transaction);

                        if (receiptModel.WaterList != null && receiptModel.WaterList.Count > 0)
                        {
                            try
                            {
                                SaveAndReviewReceiptModel(receiptModel, userSession, conn, transaction);
                            }
                            catch (Exception ex)
                            {
                                throw ex;
                            }
                        }
                    }
                    #endregion

                    // Nothing is persisted until this point.
                    transaction.Commit();

                    b = true;
                }
            }
            catch (Exception ex)
            {
                // Errors propagate to the caller rather than returning false.
                throw ex;
            }
            return b;
        }
        #endregion
    }
}
