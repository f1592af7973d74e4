/*
 * Reverses the approval of a payment receipt inside one SQL transaction. It first checks the
 * request and the stored record, and rejects member-card top-ups and receipts with a serial
 * number. It then un-audits the receipt and any offsetting receipt, and unwinds every write-off
 * that used the receipt, restoring the written-off amounts and statuses on payments and service
 * statements. Finally it adds an account statement entry and commits.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.DAL.WriteOff;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Model.Payment;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ServersPaymentDALHelper
    {
        /// <summary>
        /// Returns true after the commit; every failure throws instead, so false is never returned.
        /// </summary>
        public static bool DeAuditReceiptPayment(UserSession userSession, PaymentReceiptModel receiptModel)
        {
            bool result = false;
            IDbTransaction trans = null;
            try
            {
                SearchFormateModel model = CommonFunctionHelper.GetSearchFormate(receiptModel);
                if (model == null)
                    throw new Exception("反审核内容不能为空！");
                if (string.IsNullOrWhiteSpace(model.PKField))
                {
                    throw new Exception("反审核时不能没有主键！");
                }
                // Stored fields (pay type, serial number, account, company, recharge amount) come
                // from this lookup, not from the request.
                PaymentReceiptModel entity = QueryReceiptPayment(userSession, new PaymentReceiptModel() { Id = receiptModel.Id, FormNO = receiptModel.FormNO }).FirstOrDefault();
                if (entity == null)
                {
                    throw new Exception("所选充值记录已经不存在！");
                }
                if (!string.IsNullOrWhiteSpace(entity.PayType) && entity.PayType.Equals("TopUpMemberCard"))
                {
                    throw new Exception("所选充值记录为会员卡充值，不可反审核！请联系系统管理员反审核");
                }
                if (!string.IsNullOrWhiteSpace(entity.SerialNumber))
                {
                    throw new Exception("充值类型为[微信]或[支付宝]的充值记录，不允许反审核");
                }
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (connection.State == ConnectionState.Closed) connection.Open();
                    // All later statements share this transaction; any exception before the commit
                    // leaves it uncommitted, so disposing the connection discards the updates.
                    trans = connection.BeginTransaction();
                    if (receiptModel.ServersId == null || receiptModel.ServersId<=0)
                    {
                        throw new Exception("反审核的付款记录不能没有关联服务！");
                    }
                    // The balance is read once, here, outside the transaction, so it reflects the
                    // state before any reversal below.
                    var serversBalanceModel = QueryServersBalanceV2(new V_ServersBalanceModel() { Id = StringHelper.ToStr(receiptModel.ServersId), CurrencyId = receiptModel.CurrencyId }).FirstOrDefault();
                    string queryPaymentSql = $@"select FID,FOFFSETID,FAMOUNT from T_AR_PAYMENT_RECEIPT where FId=@Id;";
                    dynamic paymentModel = connection.QueryFirstOrDefault<dynamic>(queryPaymentSql, new { Id = receiptModel.Id }, trans);
                    if (paymentModel == null)
                    {
                        throw new Exception("对象不存在！");
                    }
                    // A negative amount with an offset id marks the hedging half of a pair; only
                    // the original receipt may be reversed, and that also reverses its offset.
                    if (paymentModel.FAMOUNT < 0 && StringHelper.ToLong(paymentModel.FOFFSETID) > 0)
                    {
                        throw new Exception("对冲付款不能操作,请操作对应的付款单:" + paymentModel.FOFFSETID);
                    }
                    WriteOffPaymentRecordHelper.DeAudit(receiptModel.Id, userSession.UserId, connection, trans);
                    string sql = $@"Update T_AR_PAYMENT_RECEIPT set {model.UpdateField}
                                                                where  {model.PKField};";
                    // Parameters in the generated SET/WHERE text are bound from the request
                    // model's properties.
                    int nTRecord = connection.Execute(sql, receiptModel, trans);

                    // The offsetting receipt gets the same audit status as the one being reversed,
                    // so the pair stays consistent.
                    if (StringHelper.ToLong(paymentModel.FOFFSETID) > 0)
                    {
                        WriteOffPaymentRecordHelper.DeAudit(StringHelper.ToLong(paymentModel.FOFFSETID), userSession.UserId, connection, trans);
                        sql = @"Update T_AR_PAYMENT_RECEIPT set FAUDITSTATUS = @AuditStatus
                                                                where  FID=@OffsetId;";
                        long offsetId = StringHelper.ToLong(paymentModel.FOFFSETID);
                        connection.Execute(sql, new { AuditStatus = receiptModel.AuditStatus, OffsetId = offsetId }, trans);
                    }

                    // Write-off unwinding only runs if the main update actually changed a row.
                    if (nTRecord > 0)
                    {
                        sql = $@"select FPAYMENTID as PaymentId,FRECEIPTID as ReceiptId,FWRITEOFFAmount as Amount,FWRITEOFFId as WriteOffSeq from 
                                                T_AR_PAYMENT_R where  FRECEIPTID=@Id;";
                        List<P_WaterListModel> writeOffmodels = connection.Query<P_WaterListModel>(sql, new { Id = receiptModel.Id }, trans, true).ToList();
                       
                        WriteOffPaymentRecordHelper.DeReceiptUsed(receiptModel.Id, writeOffmodels, userSession.UserId, connection, trans);
                        decimal balanceAmount = 0;
                        if (serversBalanceModel != null)
                        {
                            balanceAmount = serversBalanceModel.BalanceAmount ?? 0;
                        }
                        if (writeOffmodels != null && writeOffmodels.Count > 0)
                        {
                            // The balance check counts the write-offs being returned. For example,
                            // balance 100 plus write-offs 30 and 20 gives 150, and a receipt
                            // amount of 160 would throw.
                            var writeOffAmount = writeOffmodels.Sum(i => i.Amount) ?? 0;
                            balanceAmount += writeOffAmount;
                        }
                        if (receiptModel.Amount > balanceAmount)
                        {
                            throw new Exception("反审核的金额不可大于服务的余额，请先反核销！");
                        }
                        // Each write-off record is disabled, and its amount is subtracted from the
                        // payment and from the linked service statements.
                        foreach (var item in writeOffmodels)
                        {
                            connection.Execute($@"update  T_AR_PAYMENT_WRITEOFFRECORDS set FDISABLESTATUS=1,FREMARKS='反审核付款单' 
                                            where FId =@WriteOffId and FSRCID=@PaymentId;", new { WriteOffId = item.WriteOffSeq, PaymentId = item.PaymentId }, trans);
                            // The new status is computed from the reduced total. For example, with
                            // statement amount 200, written-off 150 and item amount 50, the result
                            // is 100, which is neither 200 nor 0, so the status is Portion. With
                            // item amount 150 the result is 0, giving an empty status on the
                            // payment and Verified on the statement.
                            connection.Execute($@"update t1 set FWRITEOFFAMOUNT=isnull(FWRITEOFFAMOUNT,0)-@Amount,
                                                    FWRITEOFFSTATUS=(case when tas.FAMOUNT=isnull(FWRITEOFFAMOUNT,0)-@Amount then @Complete else case when isnull(FWRITEOFFAMOUNT,0)-@Amount=0 then '' else @Portion END END) 
                                                    from T_AR_PAYMENT t1 
                                                    left join T_AR_STATEMENT_PAYMENT tas on tas.FPAYMENTID = t1.FID where t1.FID=@PaymentId;
                                                    update t1 set FWRITEOFFAMOUNT=isnull(FWRITEOFFAMOUNT,0)-@Amount,
                                                    FSTATUS=(case when t1.FAMOUNT=isnull(FWRITEOFFAMOUNT,0)-@Amount then @Complete else case when isnull(FWRITEOFFAMOUNT,0)-@Amount=0 then @Verified else @Portion END END) 
                                                    from T_AR_SERVICE_STATEMENT t1 left join T_AR_STATEMENT_PAYMENT t2 on t2.FSTATEMENTID=t1.FID
                                                    where t2.FPAYMENTID=@PaymentId;", new { PaymentId = item.PaymentId, Complete = WriteOffStatus.Complete, Portion = WriteOffStatus.Portion, Verified = WriteOffStatus.Verified, Amount = item.Amount }, trans);
                        }
                        logger.Info("关联运单信息：" + Newtonsoft.Json.JsonConvert.SerializeObject(receiptModel));
                    }

                    logger.Info("反审核付款单成功!付款单信息：" + Newtonsoft.Json.JsonConvert.SerializeObject(receiptModel));
                    // The model is marked unaudited and filled with the stored account fields
                    // before it is used to build the statement entry.
                    receiptModel.AuditStatus = "0";
                    receiptModel.AccountId = entity.AccountId;
                    receiptModel.CompanyId = entity.CompanyId;
                    receiptModel.RechargeAmount = entity.RechargeAmount;
                    // The statement entry is written in the same transaction, so it is only kept
                    // if the commit succeeds.
                    AddReceiptAccountStatement(userSession, receiptModel, connection, trans);
                    trans.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // Logs the request model before rethrowing, so callers still see the original
                // exception message.
                logger.Error("反审核记录失败：" + Newtonsoft.Json.JsonConvert.SerializeObject(receiptModel));
                throw ex;
            }
            return result;
        }
    }
}
