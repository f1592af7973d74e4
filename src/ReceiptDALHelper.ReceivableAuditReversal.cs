/*
 * Reverses the audit of a receipt. The stored receipt is checked first, then one SQL transaction
 * does the work: it reverses the write-off records for the receipt and for any paired offset
 * receipt, writes the new audit status, and voids each linked write-off. It then takes the
 * released amounts back off the receivables and statements, and adds account and customer
 * statement entries before committing. If anything throws before the commit, the work is discarded
 * and the exception reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System.Data.Common;
using Newtonsoft.Json;
using MIROVIA.Services.LY.DAL.WriteOff;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ReceiptDALHelper
    {

        /// <summary>
        /// 收款单反审核
        /// </summary>
        /// <param name="userSession">当前登录用户</param>
        /// <param name="receiptModel">收款单模型</param>
        /// <returns></returns>
        public static bool DeAuditReceiptReceivable(UserSession userSession, ReceiptModel receiptModel)
        {
            bool isSuccess = false;
            IDbTransaction tran = null;
            try
            {
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate<ReceiptModel>(receiptModel);
                if (searchModel == null) throw new Exception("反审核内容不能为空！");
                if (string.IsNullOrWhiteSpace(searchModel.PKField)) throw new Exception("反审核时不能没有主键！");
                // The stored copy is loaded by Id with a fixed form number. Only the first match
                // is used, and it supplies account, company and recharge amount later.
                var receiptOldModel = QueryReceipt(userSession, new ReceiptModel { Id = receiptModel.Id,FormNO="skjlv2" }).FirstOrDefault();
                if (receiptOldModel == null)
                {
                    throw new Exception("所选充值记录已经不存在！");
                }
                if (!string.IsNullOrWhiteSpace(receiptOldModel.PayType) && receiptOldModel.PayType.Equals("TopUpMemberCard"))
                {
                    throw new Exception("所选充值记录为会员卡充值，不可反审核！请联系系统管理员反审核");
                }
                // Any non-blank serial number blocks the reversal, whatever the pay type.
                if (!string.IsNullOrWhiteSpace(receiptOldModel.SerialNumber))
                {
                    throw new Exception("充值类型为[微信]或[支付宝]的充值记录，不允许反审核");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();
                    // This check runs after the transaction has begun. Throwing here leaves
                    // nothing committed, and disposing the connection discards the open
                    // transaction.
                    if (receiptModel.CustomerId == null || receiptModel.CustomerId <= 0)
                    {
                        throw new Exception("反审核的收款记录不能没有关联客户！");
                    }
                    //查询当前客户余额
                    V_CustomerBalanceModel backCustomer= CustomerDALHelper.QueryCustomerBalanceV2(new V_CustomerBalanceModel() { Id = StringHelper.ToStr(receiptModel.CustomerId), CurrencyId = receiptModel.CurrencyId }).FirstOrDefault();

                    string sql = $@"select FID,FOFFSETID,FAMOUNT from T_AR_RECEIPT where FId=@Id;";
                    dynamic dy = conn.QueryFirstOrDefault<dynamic>(sql, new { Id = receiptModel.Id }, tran); //不加锁：另一事务连续提交反审核会导致 FRECEIPTUSED 更新不准
                    if (dy == null)
                    {
                        throw new Exception("对象不存在！");
                    }
                    // A negative amount with an offset id marks the offsetting half of a pair. For
                    // example, FAMOUNT -100 with FOFFSETID 5 is rejected, while FAMOUNT 100 with
                    // FOFFSETID 5 goes on and also reverses receipt 5 below.
                    if (dy.FAMOUNT<0 && StringHelper.ToLong(dy.FOFFSETID)>0)
                    {
                        throw new Exception("对冲收款不能操作,请操作对应的收款单:" + dy.FOFFSETID);
                    }
                    //1、反审核核销记录
                    WriteOff.WriteOffRecordHelper.DeAudit(receiptModel.Id, userSession.UserId,conn,tran);

                    // The SET and WHERE fragments come from GetSearchFormate, and their parameters
                    // bind to the properties of receiptModel. The incoming AuditStatus is
                    // therefore what gets stored.
                    sql = $@"Update T_AR_RECEIPT set {searchModel.UpdateField}
                                                                where  {searchModel.PKField};";
                    int cnt = conn.Execute(sql, receiptModel, tran);

                    // The paired offset receipt gets its write-offs reversed and takes the same
                    // audit status, so both halves stay in step.
                    if (StringHelper.ToLong(dy.FOFFSETID) > 0)
                    {
                        WriteOffRecordHelper.DeAudit(StringHelper.ToLong(dy.FOFFSETID), userSession.UserId, conn, tran);
                        sql = @"Update T_AR_RECEIPT set FAUDITSTATUS = @AuditStatus
                                                                where  FID=@OffsetId;";
                        conn.Execute(sql, new { AuditStatus = receiptModel.AuditStatus, OffsetId = (long)StringHelper.ToLong(dy.FOFFSETID) }, tran);
                    }
                    // The link cleanup below runs only if the UPDATE matched at least one row.
                    if (cnt > 0)
                    {
                    //2 反审核账单关联
                    sql = $@"select FRECEIVABLEID as ReceivableId,FRECEIPTID as ReceiptId,FWRITEOFFAmount as Amount,FWRITEOFFId as WriteOffSeq from 
                                                T_AR_RECEIVABLE_R where  FRECEIPTID=@Id;";
                    List<WaterListModel> waterList = conn.Query<WaterListModel>(sql, new { Id = receiptModel.Id }, tran, true).ToList();
                    //3、更改核销状态，取消收款单
                    WriteOff.WriteOffRecordHelper.DeReceiptUsed(receiptModel.Id, waterList, userSession.UserId, conn, tran);
                    //收款金额不能大于余额
                    var balanceAmount = backCustomer?.BalanceAmount??0;

                    if (waterList !=null && waterList.Count>0)
                        balanceAmount += waterList.Sum(i => i.Amount) ?? 0;

                    if (receiptModel.Amount > balanceAmount)
                        throw new Exception("反审核的金额不可大于客户的余额，请先反核销！");
                    // For each link, the write-off is voided and its amount is taken off the
                    // receivable and its statements, clamped at 0. With a written-off amount of
                    // 100 and a link Amount of 40, the result is 60. This gives Complete if it
                    // equals the compared amount, otherwise Portion. If the link Amount is 100,
                    // the result is 0: the receivable status becomes empty and the statement
                    // status becomes Verified. If the link Amount is 150, the result is clamped to
                    // 0.
                    foreach (var i in waterList)
                    {
                        //(1)对应的核销记录作废
                        conn.Execute($@"update  T_AR_WRITEOFFRECORDS set FDISABLESTATUS=1,FREMARKS='反审核收款单' 
                                            where FId =@WriteOffId and FSRCID=@ReceivableId;", new { WriteOffId = i.WriteOffSeq, ReceivableId = i.ReceivableId }, tran);
                        //(2)运单数据属性复原：核销金额减去当前反审核的金额，然后重新判断状态
                        conn.Execute($@"update t1 set FWRITEOFFAMOUNT=(case when isnull(FWRITEOFFAMOUNT,0)-@Amount <0 then 0 else isnull(FWRITEOFFAMOUNT,0)-@Amount end),
                                                    FWRITEOFFSTATUS=(case when tas.FAMOUNT=(case when isnull(FWRITEOFFAMOUNT,0)-@Amount <0 then 0 else isnull(FWRITEOFFAMOUNT,0)-@Amount end) then @Complete else case when isnull(FWRITEOFFAMOUNT,0)-@Amount=0 then '' else @Portion END END) 
                                                    from T_AR_RECEIVABLE t1 
                                                    left join T_AR_STATEMENTRECEIVABLE tas on tas.FRECEIVABLEID = t1.FID where t1.FID=@ReceivableId;
                                                    update t1 set FWRITEOFFAMOUNT=(case when isnull(FWRITEOFFAMOUNT,0)-@Amount <0 then 0 else isnull(FWRITEOFFAMOUNT,0)-@Amount end),
                                                    FSTATUS=(case when t1.FAMOUNT=(case when isnull(FWRITEOFFAMOUNT,0)-@Amount <0 then 0 else isnull(FWRITEOFFAMOUNT,0)-@Amount end) then @Complete else case when isnull(FWRITEOFFAMOUNT,0)-@Amount=0 then @Verified else @Portion END END) 
                                                    from T_AR_STATEMENT t1 left join T_AR_STATEMENTRECEIVABLE t2 on t2.FSTATEMENTID=t1.FID
                                                    where t2.FRECEIVABLEID=@ReceivableId;",
                                                   new { ReceivableId = i.ReceivableId, Complete = WriteOffStatus.Complete, Portion = WriteOffStatus.Portion, Verified = WriteOffStatus.Verified, Amount = i.Amount }, tran);

                    }

                        // This is logged only when the receipt row was updated.
                        logger.Info("关联运单信息：" + JsonConvert.SerializeObject(receiptModel));
                    }
                    logger.Info("反审核收款单成功!收款单信息：" + JsonConvert.SerializeObject(receiptModel));
                    // These values are set after the SQL update, so they reach only the two
                    // statement writers below. Those writers see the receipt as unaudited and
                    // carry the stored account, company and recharge amount.
                    receiptModel.AuditStatus = "0";//反审核状态：未审核
                    receiptModel.AccountId = receiptOldModel.AccountId;
                    receiptModel.CompanyId = receiptOldModel.CompanyId;
                    receiptModel.RechargeAmount = receiptOldModel.RechargeAmount;

                    // Both writers receive this connection and transaction, so their rows commit
                    // or roll back together with the reversal.
                    WriteOffDALHelper.AddReceiptAccountStatement(userSession,receiptModel, conn, tran);

                    WriteOffDALHelper.AddCustomerStatementByReceipt(userSession, receiptModel, conn, tran);

                    tran.Commit();
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                // The failure is logged with the incoming model and rethrown, so callers must
                // handle the exception.
                logger.Error("反审核记录失败：" + JsonConvert.SerializeObject(receiptModel));
                throw ex;
            }
            // Every path either sets isSuccess to true before this line or throws, so callers
            // receive true or an exception.
            return isSuccess;
        }
    }
}
