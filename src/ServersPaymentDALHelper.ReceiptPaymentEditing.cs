/*
 * Edits a stored payment receipt in one SQL Server transaction. It checks the receipt's stored
 * state, writes a change record and updates the receipt row, then deletes and rebuilds the
 * receipt's links to payable bills from WaterList. For each linked bill it checks the requested
 * amount against the bill's unverified balance and inserts a link row. If the receipt is audited,
 * it also writes a write-off record and adds the amount to the bill and its statements; otherwise
 * it only sets their status. Every query shares the connection and transaction opened by
 * ModifyReceiptPayment, and nothing is committed until all bills succeed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using System.Data.SqlClient;
using System.Data;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.DAL.WriteOff;
using MIROVIA.Services.LY.Model.Payment;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ServersPaymentDALHelper
    {
        #region 付款单
        /// <summary>
        /// Returns true only after the commit; any failed check or query throws instead of
        /// returning false, and disposing the connection with the transaction uncommitted discards
        /// the partial writes.
        /// </summary>
        public static bool ModifyReceiptPayment(Model.Payment.PaymentReceiptModel receiptModel,Model.UserSession userSession)
        {
            bool result = false;
            IDbTransaction oDbTransaction = null;
            try
            {
                // The returned model carries a ready-made SET clause and WHERE clause for the
                // receipt, which are spliced into the update below; a missing model or key aborts
                // before any connection opens.
                Model.SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(receiptModel);
                if (searchFormateModel == null)
                    throw new Exception("更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                    throw new Exception("更新时不能没有主键！");
                string strSql;
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed)
                        oDapper.Open();
                    // This transaction is passed to every later query and helper call, so the
                    // change record, update, link rebuild and logs commit or fail together.
                    oDbTransaction = oDapper.BeginTransaction();
                    strSql = "";//从没保存前的单据中获取，作为保存记录表的原始数据；
                    strSql = string.Format(@"select FID,FAuditStatus,FOFFSETID from T_AR_PAYMENT_RECEIPT where FId=@Id;");
                    // If no stored row matches the id, both checks are skipped and the update
                    // below may affect no rows.
                    var preReceipt = oDapper.QueryFirstOrDefault(strSql, new { Id = receiptModel.Id }, oDbTransaction);
                    if (preReceipt != null)
                    {
                        // A stored audit status of 1 blocks editing; the receipt has to be
                        // un-audited first.
                        if (preReceipt.FAuditStatus == 1)
                        {
                            logger.Info("ModifyReceipt付款记录已审核不可修改，请反审核后再修改！" + StringUtils.JsonToString(receiptModel));
                            throw new Exception("付款记录已审核不可修改，请反审核后再修改！！");
                        }
                        // A receipt that references an offset id cannot be modified.
                        if (StringHelper.ToLong(preReceipt.FOFFSETID) > 0)
                        {
                            throw new Exception("余额核销的付款不能修改");
                        }

                    }


                    // The change record is written before the row is updated and is given the
                    // incoming model.
                    WriteOffPaymentRecordHelper.AddReceipt(receiptModel.Id, receiptModel, WriteOffPaymentRecordHelper.RecordType.ChangeReceipt, userSession.UserId, oDapper, oDbTransaction);
                    strSql = string.Format(@"Update T_AR_PAYMENT_RECEIPT set {0}
                                                                where  {1};",
                                        searchFormateModel.UpdateField,
                                        searchFormateModel.PKField);
                    // Dapper binds the receipt model's properties to the parameter names used in
                    // the generated clauses.
                    int result2 = oDapper.Execute(strSql, receiptModel, oDbTransaction);
                    // Links are rebuilt only if the update touched a row; with zero rows the
                    // transaction still commits and the method returns true.
                    if (result2 > 0)
                    {
                        // Deleting every existing link first makes WaterList the complete new set
                        // and keeps this receipt's old links out of the unverified-amount query.
                        // An empty or null list leaves the receipt with no links.
                        strSql = string.Format(@"delete T_AR_PAYMENT_R where FRECEIPTID=@ReceiptId;");
                        oDapper.Execute(strSql, new { ReceiptId = receiptModel.Id }, oDbTransaction);
                        if (receiptModel.WaterList != null && receiptModel.WaterList.Count > 0)
                        {
                            try
                            {
                                SaveAndReviewReceiptModel(receiptModel, userSession, oDapper, oDbTransaction);
                            }
                            catch (Exception ex)
                            {
                                throw ex;
                            }
                        }
                    }
                    oDbTransaction.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        static void GenerateReceiptNo(long ReceiptId, SqlConnection oDapper, IDbTransaction oDbTransaction)
        {
            // The id is padded to at least five digits: id 42 gives "SK00042", while 123456 gives
            // "SK123456" unpadded.
            string number = "SK" + ReceiptId.ToString().PadLeft(5, '0');
            string strSql = "update T_AR_PAYMENT_RECEIPT set FNUMBER=@Number where FId=@ReceiptId";
            try
            {
                oDapper.Execute(strSql, new { Number = number, ReceiptId = ReceiptId }, oDbTransaction);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        static bool SaveAndReviewReceiptModel(Model.Payment.PaymentReceiptModel receiptModel, Model.UserSession userSession, SqlConnection oDapper, IDbTransaction oDbTransaction)
        {
            // Called with the full WaterList before any per-bill amount check runs.
            WriteOffPaymentRecordHelper.ReceiptUsed(receiptModel.Id, receiptModel.WaterList, userSession.UserId, oDapper, oDbTransaction);
            bool result = false;
            // A bill entry with no PaymentId is looked up as id 0.
            List<long> paymentIds = receiptModel.WaterList.Select(s => s.PaymentId.GetValueOrDefault()).ToList();
            // The unverified amount is the statement amount minus unlinked-to-write-off amounts in
            // T_AR_PAYMENT_R, minus active Payment-type write-off records. For example, 1000 − 200
            // pending − 300 written off gives 500.
            var sqlWb = $@"select (tas.FAMOUNT-isnull(b.Amount,0)-isnull(c.WriteoffAmount,0)) UnverifiedAmount,a.FId PaymentId 
                                            ,a.FNUMBER PaymentNo from T_AR_PAYMENT a 
                                            left join T_AR_STATEMENT_PAYMENT tas on tas.FPAYMENTID = a.FID
                                            left join (select FPAYMENTID,sum(isnull(FWRITEOFFAMOUNT,0)) Amount from T_AR_PAYMENT_R 
                                            where isnull(FWRITEOFFID,0)=0 group by FPAYMENTID) b on a.FId=b.FPAYMENTID    --查询应付单关联付款单未核销金额
                                            left join (select FSRCID,sum(isnull(FWRITEOFFAMOUNT,0)) WriteoffAmount from  T_AR_PAYMENT_WRITEOFFRECORDS 
											where  FSRCTYPE='{Model.WriteOffSrcType.Payment}' and FDISABLESTATUS=0 group by FSRCID) c on c.FSRCID=a.FID   --查询应付单已核销金额
                                                    where a.FID in @PaymentIds";
            // Dapper expands "in @PaymentIds" into one parameter per id in the list.
            var paymentList = oDapper.Query<WaybillPaymentModel>(sqlWb, new { PaymentIds = paymentIds }, transaction: oDbTransaction).ToList();
            foreach (var item in receiptModel.WaterList)
            {
                var waybill = paymentList.Where(w => w.PaymentId == item.PaymentId).FirstOrDefault();
                // For a positive balance, the amount may not exceed it: 500 with 600 throws. A
                // zero balance with a positive amount always throws. Otherwise, the amount may not
                // fall below the balance: with −50, an amount of −30 passes and −80 throws.
                if (waybill.UnverifiedAmount > 0 || waybill.UnverifiedAmount == 0 && item.Amount > 0)
                {
                    if (waybill.UnverifiedAmount < item.Amount)
                    {
                        throw new Exception($"应付单{waybill.PaymentNo}未核销金额{waybill.UnverifiedAmount}小于本次核销的金额{item.Amount}");
                    }
                }
                else
                {
                    if (item.Amount < waybill.UnverifiedAmount)
                    {
                        throw new Exception($"应付单{waybill.PaymentNo}未核销金额{waybill.UnverifiedAmount}小于本次核销的金额{item.Amount}");
                    }
                }
                // The link row is inserted first so the audit path can stamp it with the new
                // write-off id.
                sqlWb = @"insert T_AR_PAYMENT_R (FPAYMENTID,FRECEIPTID,FWRITEOFFAMOUNT,FCREATERID)
                                                            values (@PaymentId,@ReceiptId,@Amount,@CreaterId);";
                oDapper.Execute(sqlWb, new
                {
                    PaymentId = item.PaymentId,
                    Amount = item.Amount,
                    ReceiptId=receiptModel.Id,
                    CreaterId=receiptModel.CreaterId
                }, transaction: oDbTransaction);


                string operType = OperationLogType.SavePayment;
                // Only the string "1" takes the audit path; any other status just saves the links.
                if (receiptModel.AuditStatus == "1")  //审核   
                {
                    var WriteOffType = Model.WriteOffType.PaymentReceiptBalance;
                    if (!string.IsNullOrWhiteSpace(receiptModel.PayType))
                    {
                        // A non-blank PayType is prefixed onto the online-balance type in place of
                        // the receipt-balance type.
                        WriteOffType = receiptModel.PayType + Model.WriteOffType.OnlineBalance;
                    }
                    //新增核销记录
                    var WriteOffId = oDapper.QueryFirstOrDefault<int>(@"insert T_AR_PAYMENT_WRITEOFFRECORDS(FWRITEOFFSEQ,FSERVERSID,FCURRENCYID,FSRCTYPE,FSRCID,FWRITEOFFAMOUNT,
                                                FWRITEOFFTYPE,FCREATERID)
                                                values (@WriteOffSeq,@ServersId,@CurrencyId,@SrcType,@SrcId,@WriteOffAmount,@WriteOffType,@CreaterId);
                                                    SELECT SCOPE_IDENTITY();",
                                            new
                                            {
                                                WriteOffSeq = receiptModel.Id,
                                                ServersId = receiptModel.ServersId,
                                                CurrencyId = receiptModel.CurrencyId,
                                                SrcType = WriteOffSrcType.Payment,
                                                SrcId = item.PaymentId,
                                                WriteOffAmount = item.Amount,
                                                WriteOffType = WriteOffType,
                                                CreaterId = userSession.UserId
                                            }, transaction: oDbTransaction);
                    // The write-off id returned by SCOPE_IDENTITY() from the insert above is
                    // stored on the link row. This drops the link from the pending sum in the
                    // unverified query, because the write-off record now counts that amount.
                    oDapper.Execute(@"update T_AR_PAYMENT_R set FWRITEOFFId=@WriteOffId  where FRECEIPTID=@Id and FPAYMENTID=@PaymentId;",
                                        new
                                        {
                                            Id = receiptModel.Id,
                                            PaymentId = item.PaymentId,
                                            WriteOffId = WriteOffId
                                        },
                                        transaction: oDbTransaction
                                        );
                    // Both statements add the amount and compare the statement total with the old
                    // value plus the amount, since SQL Server reads pre-update values in SET. For
                    // example, with a total of 1000 and 400 already written off, 600 gives
                    // Complete and 500 gives Portion. The second statement updates every statement
                    // linked to the bill.
                    sqlWb= @"update t1 set FWRITEOFFAMOUNT=isnull(FWRITEOFFAMOUNT,0)+@Amount,
                                                    FWRITEOFFSTATUS=(case when tas.FAMOUNT=isnull(FWRITEOFFAMOUNT,0)+@Amount then @Complete else @Portion end) 
                                                    from T_AR_PAYMENT t1 
                                                    left join T_AR_STATEMENT_PAYMENT tas on tas.FPAYMENTID = t1.FID
                                                    where t1.FID=@PaymentId;
                                                    update t1 set FWRITEOFFAMOUNT=isnull(FWRITEOFFAMOUNT,0)+@Amount,
                                                    FSTATUS=(case when t1.FAMOUNT=isnull(FWRITEOFFAMOUNT,0)+@Amount then @Complete else @Portion end) 
                                                    from T_AR_SERVICE_STATEMENT t1 left join T_AR_STATEMENT_PAYMENT t2 on t2.FSTATEMENTID=t1.FID
                                                    where t2.FPAYMENTID=@PaymentId;";
                    oDapper.Execute(sqlWb, new
                    {
                        PaymentId = item.PaymentId,
                        Amount = item.Amount,
                        Complete = WriteOffStatus.Complete,
                        Portion = WriteOffStatus.Portion
                    }, transaction: oDbTransaction);

                }
                else   //保存
                {
                    // On the save path no amounts change; the bill and every linked statement are
                    // only marked with the WaterBill status.
                    oDapper.Execute(@"update t1 set FWRITEOFFSTATUS=@WaterBill
                                                     from T_AR_PAYMENT t1 where t1.FID=@PaymentId;
                                                    update t1 set FSTATUS=@WaterBill 
                                                    from T_AR_SERVICE_STATEMENT t1 left join T_AR_STATEMENT_PAYMENT t2 on t2.FSTATEMENTID=t1.FID
                                                    where t2.FPAYMENTID=@PaymentId;",
                        new
                        {
                            PaymentId = item.PaymentId,
                            WaterBill = WriteOffStatus.WaterBill,
                            Amount=item.Amount
                        }, transaction: oDbTransaction);
                }

                // One log entry is written per bill, inside the same transaction, with the bill
                // entry serialized as JSON.
                CommonDALHelper.WriteOperateLog(new OperationLogModel
                {
                    UserId = userSession.UserId,
                    BillId = item.PaymentId,
                    TableName = DBTableName.WAYBILL,
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = operType,
                    Contents = $"{operType}及关联应付单{waybill.PaymentNo}",
                    JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(item)
                }, oDapper, oDbTransaction);

            }
            // The flag is not changed in this body, so this returns false; ModifyReceiptPayment
            // ignores the value.
            return result;
        }
        #endregion
    }
}
