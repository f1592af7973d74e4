/*
 * Reverses the audit of a receipt (top-up record) and keeps write-off and account statement data
 * in step with it. DeAuditReceipt loads the stored receipt and rejects it if it is missing,
 * already reversed or a member-card top-up. In one transaction it resets the receipt row, deletes
 * child receipt rows, disables the write-off records of each linked waybill and recomputes card
 * and write-off data. It then writes statement entries chosen by the receipt's kind, and
 * AddReceiptAccountStatement is one of those writers, working on the caller's connection and
 * transaction. After commit, for one login company, UpdateCustomerCredit reruns waybill expense
 * write-off on a separate connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Dapper;
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WriteOffDALHelper
    {
        /// <summary>
        /// 审核充值记录后，添加客户账号流水情况
        /// 财务账户（2025） 客户充值（KHCZ）
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="receiptModel"></param>
        public static void AddReceiptAccountStatement(UserSession userSession, ReceiptModel receiptModel, SqlConnection oDapper, IDbTransaction odbTransaction)
        {
            // Only two login companies get account statement rows; every other company returns
            // here without touching the database.
            if (userSession.LoginCompany != "大猫" && userSession.LoginCompany != "obmedor")
            {
                return;
            }

            //---------------------------------------------------
            //整理账户流水信息
            //财务账户（2025） 客户充值（KHCZ）
            //--------------------------------------------------
            if (receiptModel != null && receiptModel.AccountId != null && receiptModel.AccountId > 0 && !string.IsNullOrWhiteSpace(receiptModel.AuditStatus) && receiptModel.Id != null && receiptModel.Id > 0)
            {
                // Status "0" means the audit has just been reversed, so the statement row made at
                // audit time is removed. Status "1" adds one, and any other value does nothing.
                if (receiptModel.AuditStatus == "0")
                {
                    //反审核增加客户账户流水表，同步删除之前的记录
                    long supportInfoId = 0;
                    //获取客户充值账户流水记录流水号
                    string sql1 = string.Format(@"select MAX(FId) Id from  T_AR_ACCOUNTSTATEMENT where FRECEIPTID=@ReceiptId  ;");
                    // Only the highest FId is taken, so if a receipt has several statement rows,
                    // each call removes just the newest one.
                    supportInfoId = oDapper.QueryFirstOrDefault<long>(sql1, new { ReceiptId = receiptModel.Id }, transaction: odbTransaction);
                    logger.Info("反审核充值记录后，删除账户流水记录。充值记录参数：" + JsonConvert.SerializeObject(receiptModel) + "查询到的账号流水Id:" + supportInfoId.ToString());
                    // A zero id means no statement row was found, and nothing is deleted.
                    if (supportInfoId > 0)
                    {
                        BatchOperateById batchOperateModel = new BatchOperateById();
                        batchOperateModel.IdCollection = new List<string>();
                        batchOperateModel.IdCollection.Add(supportInfoId.ToString());//账户流水表Id
                        // As its comment says, this flag is reused here to ask for physical
                        // deletion.
                        batchOperateModel.IsPrintExpress = 1;//是否物理删除
                        ReceiptDALHelper.DeleteBankAccountStatement(batchOperateModel, oDapper, odbTransaction);
                    }
                }
                else if (receiptModel.AuditStatus == "1")
                {
                    //审核时增加客户账户流水表
                    SupportInfoModel supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("KHCZ");//客户充值
                    // If the KHCZ support entry is not in the cache, no statement row is added and
                    // no error is raised.
                    if (supportInfoModel != null)
                    {
                        BankAccountStatementModel itemBankAccountStatement = new BankAccountStatementModel()//添加账户流水记录
                        {
                            AccountId = receiptModel.AccountId,//具体账户，这里的id与充值记录的账户Id对应，传入充值记录的账户Id就可以了
                            CompanyId = receiptModel.CompanyId.ToString(),//公司id（创建预付款记录时对应的公司Id）
                            Amount = receiptModel.RechargeAmount,//充值单金额（创建客户预付款记录时对应预付款金额）
                            StatementId = supportInfoModel.Id,//账户流水单Id(客户充值_KHCZ,这个单据是查询出来的，设置表中对应的主键就可以了)
                            ReceiptId = receiptModel.Id,//充值单Id,
                            Remarks = "客户充值审核添加"
                        };
                        // Runs on the caller's connection and transaction, so the row is rolled
                        // back with everything else if the caller never commits.
                        var aa = ReceiptDALHelper.AddBankAccountStatement(itemBankAccountStatement, oDapper, odbTransaction);//产生客户充值账户流水
                        if (aa)
                        {
                            logger.Info("审核充值记录后，添加账户流水记录。参数：" + JsonConvert.SerializeObject(receiptModel));
                        }

                    }

                }
            }

        }

        /// <summary>
        /// 反审核收款
        /// </summary>
        /// <param name="userSession">当前登录用户的相关信息</param>
        /// <param name="receiptModel">收款实体</param>
        /// <returns>成功失败</returns>
        public static bool DeAuditReceipt(UserSession userSession, ReceiptModel receiptModel)
        {
            // Stays false unless the transaction commits; failures are rethrown instead of
            // returning false.
            bool isSuccess = false;
            IDbTransaction odbTransaction = null;
            try
            {
                // setModel supplies the SET and WHERE clause text built from receiptModel, and
                // both are run below with receiptModel as the parameter object.
                var setModel = CommonFunctionHelper.GetSearchFormate(receiptModel);
                if (setModel == null) throw new Exception("反审核内容不能为空！");
                if (string.IsNullOrWhiteSpace(setModel.PKField)) throw new Exception("反审核时不能没有主键！");

                // The state checks below use the stored record rather than the caller's copy, so a
                // stale client model cannot reverse a receipt twice.
                var sourceModel = ReceiptDALHelper.QueryReceipt(userSession, new ReceiptModel() { Id = receiptModel.Id, FormNO = receiptModel.FormNO }).FirstOrDefault();

                if (sourceModel == null)
                {
                    throw new Exception("所选充值记录已经不存在！");
                }

                if (sourceModel.AuditStatus == "0")
                {
                    throw new Exception("所选充值记录已经反审核！");
                }

                if (!string.IsNullOrWhiteSpace(sourceModel.PayType) && sourceModel.PayType.Equals("TopUpMemberCard"))
                {
                    throw new Exception("所选充值记录为会员卡充值，不可反审核！请联系系统管理员反审核");
                }

                //运单充值记录
                List<WaterListModel> wayBillIds = new List<WaterListModel>();

                // This connection and transaction cover the receipt update, the write-off changes
                // and the statement entries. The later credit update runs after commit on its own
                // connection.
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    odbTransaction = oDapper.BeginTransaction();
                    // This check runs after the transaction has begun; throwing here skips the
                    // commit, and the connection is disposed by the using block.
                    if (!receiptModel.CustomerId.HasValue || receiptModel.CustomerId <= 0)
                    {
                        throw new Exception("反审核的收款记录不能没有关联客户！");
                    }

                    var sql = "";


                    sql = string.Format(@"Update T_AR_RECEIPT set {0}
                                                                where  {1};"
                                                                , setModel.UpdateField
                                                                , setModel.PKField);
                    // Child receipts whose PPARENTID is this receipt are deleted in the same
                    // batch, so result counts the rows affected by both statements.
                    sql += " delete from T_AR_RECEIPT where PPARENTID=" + receiptModel.Id + ";";
                    int result = oDapper.Execute(sql, receiptModel, odbTransaction);
                    // If no row changed, the write-off reversal is skipped, but the statement
                    // entries below are still written and committed.
                    if (result > 0)
                    {
                        sql =
                            string.Format(
                                @"select FWAYBILLID as WayBillId,FRECEIPTID as ReceiptId,FAMOUNT as Amount,FWRITEOFFSEQ as WriteOffSeq,(select FNUmber Number From T_sal_waybill a where a.FID=FWAYBILLID) Number from T_SAL_WAYBILL_R where  FRECEIPTID=@Id;");
                        // Each row links one waybill to this receipt with the amount and write-off
                        // sequence it settled, plus the waybill number taken from a subquery.
                        wayBillIds = oDapper.Query<WaterListModel>(sql, new { Id = receiptModel.Id }, odbTransaction).ToList();
                        if (wayBillIds.Count > 0)
                        { 
                            //jalvera
                            if (userSession != null && userSession.LoginCompany == "jalvera")
                            {
                                foreach (var item in wayBillIds)
                                {
                                    sql = string.Format("delete T_BD_POINTSRECORD where FWayBillId={0} and FCustomerId={1} and FINTEGRAL>0",item.WayBillId,receiptModel.CustomerId);
                                    oDapper.Execute(sql, null, odbTransaction);
                                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                                    {
                                        UserId = userSession.UserId,
                                        BillId = receiptModel.Id,
                                        TableName = DBTableName.WAYBILL,
                                        OperateDate = DateTime.Now.ToString(),
                                        OperateType = "减去充值积分",
                                        Contents = "积分：" + Convert.ToDecimal(receiptModel.Amount).ToString(),
                                        JsonData = sql
                                    }, oDapper, odbTransaction);

                                }
                            }
                        }

                        // 更新核销情况
                        //核销运单
                        //核销金额

                        foreach (var item in wayBillIds)
                        {
                            // 删除本次退款的核销情况
                            oDapper.Execute(@"update  T_AR_WRITEOFFRECORDS set FDISABLESTATUS=1,FREMARKS='反审核充值记录'  where FWRITEOFFSEQ =@WriteOffSeq and FSRCID=@WaybillId;",
                                    new { WriteOffSeq = item.WriteOffSeq, WaybillId = item.WayBillId }, odbTransaction);
                            // A form number containing "DL_" (any case) switches the session's
                            // login type before the card and write-off recalculations, and the
                            // change stays on the shared session object.
                            if (!string.IsNullOrWhiteSpace(receiptModel.FormNO) && receiptModel.FormNO.ToUpper().Contains("DL_"))
                            {
                                userSession.LoginType = "代理";
                            }

                            // The card is recomputed once per waybill using the stored record's
                            // customer id.
                            UpdateCustoemrCard(sourceModel.CustomerId??0, oDapper, odbTransaction, userSession);

                            // Uses the caller's CustomerId, and a null waybill id becomes 0.
                            UpdateWriteOffInfo(userSession,oDapper,new List<long>{item.WayBillId??0},receiptModel.CustomerId??0,odbTransaction);
                        }
                        logger.Info("关联运单信息：" + JsonConvert.SerializeObject(receiptModel));
                    }
                    logger.Info("返审核充值记录成功!充值记录信息：" + JsonConvert.SerializeObject(receiptModel));
                    // These assignments prepare receiptModel for the statement helpers.
                    // AuditStatus "0" makes AddReceiptAccountStatement delete instead of add, and
                    // the account, company and amount come from the stored record.
                    receiptModel.AuditStatus = "0";
                    
                    receiptModel.AccountId = sourceModel.AccountId;
                    receiptModel.CompanyId = sourceModel.CompanyId;
                    receiptModel.RechargeAmount = sourceModel.RechargeAmount;
                    // Exactly one statement path runs: commission receipts, deduction records
                    // (form number "kkjl"), or the default top-up path.
                    if (sourceModel.Status != null && sourceModel.Status == "返佣")
                    {
                        //反审核增加客户账号流水表
                        AddCustomerStatementByReceipt_FanYong(userSession, receiptModel, oDapper, odbTransaction);  //返佣金添加客户账户流水（返审核收款）
                    }
                    else if (receiptModel.FormNO == "kkjl")//扣款记录
                    {
                        AddCustomerStatementByReceipt_KouKuan(userSession, receiptModel, oDapper, odbTransaction);  //反审核扣款添加客户账户流水（返审核收款）
                    }
                    else
                    {
                        //反审核增加客户账号流水表
                        AddReceiptAccountStatement(userSession, receiptModel, oDapper, odbTransaction);  //充值记录，添加客户账户流水（返审核收款）
                        // Both helpers on this path receive the same prepared model and share the
                        // transaction.
                        AddCustomerStatementByReceipt(userSession, receiptModel, oDapper, odbTransaction);  //账户退空运费 添加客户账户流水（返审核收款）
                        //账户退款添加运单报表欠款流水信息
                        if (wayBillIds.Count > 0)
                        {
                            // One model is built per waybill. For example, two waybills settled
                            // for 30 and 70 give two entries, with RechargeAmount 30 and 70 and
                            // their own waybill numbers.
                            var refundForList = new List<ReceiptModel>();
                            foreach (var item in wayBillIds)
                            {
                                // Each waybill gets its own copy of receiptModel, so every list
                                // entry keeps its own Amount and Number.
                                var refundItem = receiptModel.DeepCopyJson();
                                refundItem.RechargeAmount = item.Amount;
                                refundItem.WaybillNumber = item.Number;
                                refundForList.Add(refundItem);
                            }
                            AddCustomerStatementByReceipt_WayBill(userSession, refundForList, oDapper, odbTransaction);//添加账户退款的运单 报表流水信息(反审核收款)

                        }
                    }

                    // The commit comes only after every helper above has returned; an exception
                    // before this point leaves the transaction uncommitted.
                    odbTransaction.Commit();
                    isSuccess = true;
                }

                
                //诚邦更新积分存储
                if (userSession.LoginCompany == "obredex" && wayBillIds != null && wayBillIds.Count > 0)
                {
                    // Waybill ids are converted with StringHelper.ToLong, ids of zero or below are
                    // dropped, and duplicates are removed.
                    var WayBillIds = wayBillIds.Where(w => StringHelper.ToLong(w.WayBillId) > 0).Select(s => StringHelper.ToLong(s.WayBillId)).Distinct().ToList();
                    UpdateCustomerCredit(userSession, StringHelper.ToLong(receiptModel.CustomerId), WayBillIds);
                }


            }
            catch(Exception ex)
            {
                // The model is logged and the exception is rethrown to the caller, so failures
                // surface as exceptions rather than a false result.
                logger.Error("反审核记录失败：" + JsonConvert.SerializeObject(receiptModel));
                throw ex;
            }



            return isSuccess;
        }

        /// <summary>
        /// Runs outside DeAuditReceipt's transaction after the commit. Any exception is caught here
        /// and discarded, so it never reaches the caller.
        /// </summary>
        private static void UpdateCustomerCredit(UserSession userSession,long CustomerId,List<long> WaybillIds)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Reads the customer's remaining credit amount; only the first row is used,
                    // and when there is no row the result is null.
                    string sql = "select FREMAINDERAMOUNT RemainderAmount from T_BD_CUSTOMERCREDIT where FCUSTOMERID=" + CustomerId.ToString();

                    var dueRemainderAmount = conn.Query<decimal?>(sql).FirstOrDefault();
                    // A null, zero or negative remainder skips the expense recheck for every
                    // waybill.
                    if (dueRemainderAmount!=null && dueRemainderAmount>0)
                    {
                        foreach (var item in WaybillIds)
                        {
                            // Each waybill is checked by id with the given customer, passing false
                            // as the third argument.
                            var result = CheckAndWriteOffWayBillExpenses(userSession, new WayBillModel() { Id = item, CustomerId = CustomerId }, false);
                        }

                    }
                }
            }
            catch (Exception ex)
            {

            }
        }



    }

}
