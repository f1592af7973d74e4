/*
 * Records agency collection for waybills, undoes it, and keeps the customer statement ledger in
 * step with receipt audits and waybill write-offs. WaybillAgencyCollection and CancelProxyBilling
 * each open their own connection: the first adds rows to the agency fee table and, for most login
 * companies, marks the main fee rows as transferred; the second deletes those rows and, for most
 * login companies, resets the main fee status. The AddCustomerStatement* methods run on a
 * connection and transaction supplied by the caller. In each of them, an audit or receipt flag of
 * "0" deletes the matching statement entry and "1" adds a new one through
 * CustomerStatementDALHelper, using a statement type looked up by code in CommonCache. Commit or
 * rollback of that shared transaction is left to the caller.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;


namespace MIROVIA.Services.LY.DAL
{
    public partial class WriteOffDALHelper
    {

        /// <summary>
        /// One static log4net logger shared by every method of this partial class. It records which
        /// statement rows were found, deleted or added, so receipt and write-off changes can be
        /// traced afterwards.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("logger");



        /// <summary>
        /// 运单代理收款
        /// </summary> 
        public static bool WaybillAgencyCollection(WaybillAgencyCollectionModel waybillAgencyCollectionModel, UserSession userSession)
        {
            bool result = false;
            // Declared outside the using block so the transaction started inside can be committed
            // further down. It is only committed when the final row count is positive; otherwise
            // the connection is disposed with the transaction still open, and its work is rolled
            // back.
            IDbTransaction dbTransaction = null;
            try
            {
                // Input is checked before any connection is opened, so a bad request never touches
                // the database. Both the waybill list and a positive customer id are required.
                if (waybillAgencyCollectionModel.WaybillIds == null || waybillAgencyCollectionModel.WaybillIds.Count <= 0)
                    throw new Exception("请传入运单号");
                if (waybillAgencyCollectionModel.CustomerId == null || waybillAgencyCollectionModel.CustomerId <= 0)
                {
                    throw new Exception("请选择收款的代理");
                }

                using (SqlConnection dapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (dapper.State == ConnectionState.Closed)
                        dapper.Open();
                    // The fee-status read, the agency-row inserts and the main fee update all run
                    // under this one transaction, so the waybill set cannot change between
                    // checking and writing.
                    dbTransaction = dapper.BeginTransaction();

                    // This is the default filter: only waybills whose main fee row is still "to be
                    // paid" qualify. The branches below widen the allowed statuses for specific
                    // login companies.
                    string paymentStatus = "and b.FPaymentStatus=@PaymentStatus;";

                    // For these four login companies, waybills whose freight has already been
                    // updated also qualify for agency collection.
                    if (userSession.LoginCompany == "扬城" || userSession.LoginCompany == "菲立扬" || userSession.LoginCompany == "顺意达" || userSession.LoginCompany == "威达")
                    {
                        paymentStatus = "and b.FPaymentStatus in (@PaymentStatus,@updatedFreight);";
                    }
                    else if (userSession.LoginCompany == "诚邦")
                    {
                        // For this one login company, already-paid waybills qualify as well. The
                        // same company also skips the main fee update further down.
                        paymentStatus = "and b.FPaymentStatus in (@PaymentStatus,@updatedFreight,@Paid)";
                    }

                    // The status condition sits on the joined fee table in the WHERE clause. A
                    // waybill with no fee row has a null status and is therefore dropped, just
                    // like one in a disallowed status.
                    string sqlWaybillIds = $@"select a.FID as Id from T_SAL_Waybill a left join T_SAL_Waybill_FEE b on a.FID=b.FWAYBILLID 
                                                    
                                                    where a.FId in @Ids {paymentStatus} ";
                    List<string> lstWaybillIds = dapper.Query<string>(sqlWaybillIds, new
                    {
                        Ids = waybillAgencyCollectionModel.WaybillIds,
                        PaymentStatus = PaymentStatus.TobePaid,
                        updatedFreight = PaymentStatus.updatedFreight,
                        Paid = PaymentStatus.Paid
                    }, dbTransaction).ToList();

                    // An empty result means none of the requested waybills is in an allowed
                    // status. The whole call then fails before anything is written.
                    if (lstWaybillIds == null || lstWaybillIds.Count <= 0)
                    {
                        throw new Exception("未找到运单或运单已转代理,请核查");
                    }

                    // The agency's company id is read from the customer record and copied onto
                    // every inserted fee row. If the customer is not found, or has no company, the
                    // call stops.
                    sqlWaybillIds = $@"select FCompany as CompanyId from T_BD_CUSTOMER where FId = @CustomerId;";

                    string companyId = dapper.QueryFirstOrDefault<string>(sqlWaybillIds, new
                    {
                        waybillAgencyCollectionModel.CustomerId
                    }, dbTransaction);

                    if (string.IsNullOrWhiteSpace(companyId))
                    {
                        throw new Exception("未找到代理,请核查");
                    }

                    // Finds which of the qualifying waybills already have an agency fee row. These
                    // are filtered out so the same waybill is not inserted twice.
                    sqlWaybillIds = $@"select FWAYBILLID as WaybillId from  T_SAL_WAYBILL_FEE_A where FWAYBILLID in @Ids; ";

                    var lstWaybillId = dapper.Query<string>(sqlWaybillIds, new
                    {
                        Ids = lstWaybillIds
                    }, dbTransaction);


                    if (lstWaybillId != null && lstWaybillId.Count() > 0)
                    {
                        // Worked example: waybills 1, 2 and 3 pass the status filter and waybill 2
                        // already has an agency row, so only 1 and 3 go on to be inserted and
                        // updated.
                        lstWaybillIds = lstWaybillIds.Where(x => !lstWaybillId.Contains(x)).ToList();
                    }

                    // If every qualifying waybill already had an agency row, the list is now
                    // empty. That case is reported as an error instead of returning false.
                    if (lstWaybillIds != null && lstWaybillIds.Count > 0)
                    {
                        List<WayBillFeeDetailsModel> wayBillFeeDetailsModels = new List<WayBillFeeDetailsModel>();

                        for (int i = 0; i < lstWaybillIds.Count; i++)
                        {
                            // Each new agency fee row starts with zero payment, zero total and
                            // zero coupon, has the "freight updated" status, and records the
                            // acting user, the chosen customer and that customer's company.
                            WayBillFeeDetailsModel model = new WayBillFeeDetailsModel()
                            {
                                ActualPayment = 0,
                                TotalAmount = 0,
                                Coupon = 0,
                                PaymentStatus = PaymentStatus.updatedFreight,
                                CreaterId = Convert.ToInt64(userSession.UserId),
                                CreateDate = DateTime.Now.ToString(),
                                CustomerId = Convert.ToInt64(waybillAgencyCollectionModel.CustomerId),
                                CompanyId = Convert.ToInt64(companyId),
                                WayBillId = Convert.ToInt64(lstWaybillIds[i]),
                                CustomerType = CustomerType.customer
                            };

                            wayBillFeeDetailsModels.Add(model);

                        }

                        // The write-off status is fixed to an empty string and the write-off
                        // amount to 0 in the statement text itself, not taken from the model.
                        sqlWaybillIds = $@"insert T_SAL_WAYBILL_FEE_A (FWAYBILLID,FCUSTOMERID,FCOMPANYID,FPAYMENTSTATUS,FCREATERID,FCREATEDATE,FCUSTOMERTYPE,
                                                                        FActualPayment,FTotalAmount,FCoupon,FWRITEOFFSTATUS,FWRITEOFFAMOUNT)
                                                                values (@WayBillId,@CustomerId,@CompanyId,@PaymentStatus,@CreaterId,@CreateDate,@CustomerType,
                                                                @ActualPayment,@TotalAmount,@Coupon,'',0);SELECT SCOPE_IDENTITY();";

                        // Dapper runs the insert once for each model in the list and returns the
                        // total number of affected rows. For example, two waybills give a count of
                        // 2.
                        int count = dapper.Execute(sqlWaybillIds, wayBillFeeDetailsModels, dbTransaction);

                        // For most companies the main fee rows are then marked as transferred to
                        // an agent with write-off complete. For the one excluded company the main
                        // fee rows are left unchanged, and only the insert count decides the
                        // result.
                        if (count > 0 && userSession.LoginCompany != "诚邦")
                        {
                            sqlWaybillIds = $@"Update T_SAL_WAYBILL_FEE set FWRITEOFFSTATUS=@writeOffStatus,FPAYMENTSTATUS=@paymentStatus,FREMARKS='代理收款'
                                                where FWAYBILLID in @Ids";
                            count = dapper.Execute(sqlWaybillIds, new
                            {
                                Ids = lstWaybillIds,
                                writeOffStatus = WriteOffStatus.Complete,
                                paymentStatus = PaymentStatus.TransferredAgent
                            }, dbTransaction);
                        }

                        // The count here comes from the update when it ran, otherwise from the
                        // insert. Zero affected rows means no commit, so the inserted rows are
                        // rolled back when the connection is disposed.
                        result = count > 0 ? true : false;

                        if (result)
                        {
                            dbTransaction.Commit();
                        }
                    }
                    else
                    {
                        throw new Exception("选择的运单已转代理或未找到运单,请核查");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }




        /// <summary>
        /// 根据充值记录添加客户对账明细 
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="receiptModel"></param>
        /// <param name="oDapper"></param>
        /// <param name="odbTransaction"></param>
        /// <exception cref="Exception"></exception>
        public static void AddCustomerStatementByReceipt(UserSession userSession, ReceiptModel receiptModel, SqlConnection oDapper, IDbTransaction odbTransaction)
        {
            // All five fields must be present, and the ids must be positive, or the method
            // silently does nothing. This keeps a half-filled receipt from adding or deleting
            // ledger entries.
            if (receiptModel != null && receiptModel.AccountId != null && receiptModel.AccountId > 0 && !string.IsNullOrWhiteSpace(receiptModel.AuditStatus) && receiptModel.Id != null && receiptModel.Id > 0)
            {
                // Audit status "0" removes the statement entry that was created when the receipt
                // was approved. Status "1" creates one. Any other value is ignored.
                if (receiptModel.AuditStatus == "0")
                {
                    long customerStatementId = 0;
                    // Only a live (not deleted) entry with no waybill number matches. A null
                    // waybill number and the literal '0' are treated the same, which keeps
                    // waybill-linked entries for the same receipt out of this delete.
                    var sqlCustomerStatementId = $@"select FId Id from  T_BD_CUSTOMERSTATEMENT where FRECEIPTID=@ReceiptId and isnull(FIsDelete,0)=0 and isnull(FWayBillNumber,'0')='0';";
                    // QueryFirstOrDefault of long yields 0 when no row matches. The positive check
                    // below relies on this to skip the delete.
                    customerStatementId = oDapper.QueryFirstOrDefault<long>(sqlCustomerStatementId, new
                    {
                        ReceiptId = receiptModel.Id
                    }, odbTransaction);

                    logger.Info("反审核充值记录后，删除客户流水记录。充值记录参数：" + JsonConvert.SerializeObject(receiptModel) + "查询到的客户流水Id:" + customerStatementId.ToString());


                    if (customerStatementId > 0)
                    {
                        // DeleteCustomerStatement takes a batch object, so the single id is
                        // wrapped in a one-item collection. IsPrintExpress is set to 1 only on
                        // this path.
                        BatchOperateById batchOperateById = new BatchOperateById();
                        batchOperateById.IdCollection = new List<string>();
                        batchOperateById.IdCollection.Add(customerStatementId.ToString());
                        batchOperateById.IsPrintExpress = 1;
                        CustomerStatementDALHelper.DeleteCustomerStatement(batchOperateById, oDapper, odbTransaction);
                    }
                }
                else if (receiptModel.AuditStatus == "1")
                {
                    // The statement type id comes from the cached support-info entry with code
                    // "CZ". If that entry is missing, no ledger row is added and no error is
                    // raised.
                    SupportInfoModel supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("CZ");
                    if (supportInfoModel != null)
                    {
                        CustomerStatementModel addModel = new CustomerStatementModel();
                        // The receipt's recharge amount is stored as is. The receipt id links the
                        // row back, so the "0" branch above can later find and delete it.
                        addModel.Amount = receiptModel.RechargeAmount;
                        addModel.StatementId = supportInfoModel.Id;
                        addModel.CustomerId = receiptModel.CustomerId;
                        addModel.ReceiptId = receiptModel.Id;
                        addModel.Remarks = "充值审核添加";
                        var resultProcess = CustomerStatementDALHelper.AddCustomerStatement(addModel, oDapper, odbTransaction);
                        if (resultProcess)
                        {
                            logger.Info("审核充值记录后，添加客户流水记录。参数：" + JsonConvert.SerializeObject(receiptModel));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 根据核销记录添加客户对账明细 
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WriteOffRecords"></param>
        /// <param name="oDapper"></param>
        /// <param name="odbTransaction"></param>
        /// <exception cref="Exception"></exception>
        public static void AddCustomerStatementByWriteOff(UserSession userSession, V_WriteOffRecordsModel v_WriteOffRecords, SqlConnection oDapper, IDbTransaction odbTransaction)
        {
            // A waybill number, a receipt flag and a positive write-off amount are all required. A
            // zero or null amount skips both adding and deleting.
            if (v_WriteOffRecords != null && !string.IsNullOrWhiteSpace(v_WriteOffRecords.WayBillNumber) && !string.IsNullOrWhiteSpace(v_WriteOffRecords.IsReceipt) && v_WriteOffRecords.WriteOffAmount != null && v_WriteOffRecords.WriteOffAmount > 0)
            {
                // IsReceipt "1" reverses an earlier write-off by deleting its ledger entry. "0"
                // records a new write-off.
                if (v_WriteOffRecords.IsReceipt == "1")
                {
                    long customerStatementId = 0;
                    // The match is by waybill number only. If several live entries share that
                    // number, only the first row returned is deleted.
                    var sqlCustomerStatementId = $@"select FId Id from  T_BD_CUSTOMERSTATEMENT where FWayBillNumber=@WayBillNumber and isnull(FIsDelete,0)=0 ;";
                    customerStatementId = oDapper.QueryFirstOrDefault<long>(sqlCustomerStatementId, new { v_WriteOffRecords.WayBillNumber }, odbTransaction);

                    logger.Info("反核销运单后，增加客户流水记录。核销记录参数：" + JsonConvert.SerializeObject(v_WriteOffRecords) + "查询到的客户流水Id:" + customerStatementId.ToString());


                    if (customerStatementId > 0)
                    {
                        BatchOperateById batchOperateById = new BatchOperateById();
                        batchOperateById.IdCollection = new List<string>();
                        batchOperateById.IdCollection.Add(customerStatementId.ToString());
                        // The batch Status marks this delete as a write-off reversal. The receipt
                        // path above sets IsPrintExpress instead.
                        batchOperateById.Status = "反核销";

                        CustomerStatementDALHelper.DeleteCustomerStatement(batchOperateById, oDapper, odbTransaction);
                    }
                }
                else if (v_WriteOffRecords.IsReceipt == "0")
                {
                    // The write-off ledger row uses the support-info entry with code "YFHX". A
                    // missing cache entry means nothing is added.
                    SupportInfoModel supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("YFHX");

                    if (supportInfoModel != null)
                    {
                        CustomerStatementModel addModel = new CustomerStatementModel();
                        // The amount is the written-off amount, and the row carries the waybill
                        // number. That number is how the "1" branch later finds the row again.
                        addModel.Amount = v_WriteOffRecords.WriteOffAmount;
                        addModel.StatementId = supportInfoModel.Id;
                        addModel.CustomerId = v_WriteOffRecords.CustomerId;
                        addModel.WaybillNumber = v_WriteOffRecords.WayBillNumber;
                        addModel.Remarks = "运单核销添加";

                        var resultProcess = CustomerStatementDALHelper.AddCustomerStatement(addModel, oDapper, odbTransaction);
                        if (resultProcess)
                        {
                            logger.Info("运单核销后，添加客户流水记录。参数：" + JsonConvert.SerializeObject(v_WriteOffRecords));
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 取消转代理计费
        /// </summary> 
        public static bool CancelProxyBilling(WaybillAgencyCollectionModel waybillAgencyCollectionModel, UserSession userSession)
        {
            bool result = false;
            try
            {
                // Unlike WaybillAgencyCollection, no customer is needed here, because cancelling
                // only removes existing agency rows.
                if (waybillAgencyCollectionModel.WaybillIds == null || waybillAgencyCollectionModel.WaybillIds.Count <= 0)
                    throw new Exception("请选择需要取消转代理计费的运单");

                // No transaction is opened. The delete and the optional update are sent together
                // as one batched command further down.
                using (SqlConnection dapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // Only waybills whose agency fee row is still in the "freight updated" status
                    // qualify, meaning no freight has been set on the agency row since it was
                    // created.
                    string sqlWaybillIds = $@"select sw.FID as Id from T_SAL_Waybill sw left join T_SAL_Waybill_FEE_A swfa on sw.FID=swfa.FWAYBILLID 
                                                    where sw.FId in @Ids and swfa.FPaymentStatus=@PaymentStatus;";
                    List<string> lstWaybillIds = dapper.Query<string>(sqlWaybillIds, new
                    {
                        Ids = waybillAgencyCollectionModel.WaybillIds,
                        PaymentStatus = PaymentStatus.updatedFreight
                    }).ToList();

                    if (lstWaybillIds == null && lstWaybillIds.Count <= 0)
                    {
                        throw new Exception("未设置运费的转代理计费运单才可以取消转代理计费,请核查");
                    }

                    // This is the payment status the main fee row is reset to. The default is "to
                    // be paid", while the three companies below reset to "freight updated"
                    // instead.
                    string tobepaid = PaymentStatus.TobePaid;
                    if (userSession.LoginCompany == "扬城" || userSession.LoginCompany == "菲立扬" || userSession.LoginCompany == "顺意达")
                    {
                        tobepaid = PaymentStatus.updatedFreight;
                    }

                    // 删除代理收款记录，更新运单应收付款状态
                    sqlWaybillIds = $@"delete T_SAL_Waybill_FEE_A where FWAYBILLID in @Ids; ";
                    // The excluded company never had its main fee rows changed when transferring,
                    // so for it only the agency rows are deleted.
                    if (userSession.LoginCompany != "诚邦")
                    {
                        sqlWaybillIds += $@" update T_SAL_Waybill_FEE set FWRITEOFFSTATUS='',FPAYMENTSTATUS=@TobePaid where FWAYBILLID in @Ids;";
                    }
                    // Both statements run in one command. The returned count is the total rows
                    // affected across the delete and the update, and any positive total is
                    // reported as success.
                    int count = dapper.Execute(sqlWaybillIds, new
                    {
                        Ids = lstWaybillIds,
                        TobePaid = tobepaid
                    });


                    result = count > 0 ? true : false;
                    logger.Info("取消转代理计费成功，参数：" + JsonConvert.SerializeObject(waybillAgencyCollectionModel) + "操作人信息：" + JsonConvert.SerializeObject(userSession));

                }
            }
            catch (Exception ex)
            {
                // The failure is logged with the request and the session before the exception is
                // thrown again, so the caller still sees the error.
                logger.Info("取消转代理计费失败,错误：" + ex.Message + "参数：" + JsonConvert.SerializeObject(waybillAgencyCollectionModel) + "操作人信息：" + JsonConvert.SerializeObject(userSession));
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 运单充值收款添加客户流水记录
        /// </summary> 
        public static void AddCustomerStatementByReceipt_WayBill(UserSession userSession, List<ReceiptModel> receiptList, SqlConnection oDapper, IDbTransaction odbTransaction)
        {
            // Every receipt in the list is handled independently inside the caller's transaction.
            // There is no null guard on the list or its items, and a status other than "0" or "1"
            // is skipped.
            foreach (var receiptModel in receiptList)
            {
                if (receiptModel.AuditStatus == "0")
                {
                    // Unlike AddCustomerStatementByReceipt, this match does not exclude
                    // waybill-linked entries. Any live entry for the receipt can be found.
                    var sqlCustomerStatementId = $@"select FId Id from  T_BD_CUSTOMERSTATEMENT where FRECEIPTID=@ReceiptId and isnull(FIsDelete,0)=0 ;";
                    // The id is read as a string, and FirstOrDefault gives null when nothing
                    // matches. That is why the check below is a null test instead of a
                    // positive-number test.
                    string customerStatementId = oDapper.Query<string>(sqlCustomerStatementId, new
                    {
                        ReceiptId = receiptModel.Id
                    }, odbTransaction).FirstOrDefault();
                    logger.Info("水单审核记录反审核充值记录后，删除客户流水记录。充值记录参数：" + JsonConvert.SerializeObject(receiptModel) + "查询到的客户流水Id:" + customerStatementId);


                    if (customerStatementId != null)
                    {
                        BatchOperateById batchOperateById = new BatchOperateById();
                        batchOperateById.IdCollection = new List<string>();
                        batchOperateById.IdCollection.Add(customerStatementId);
                        // Deletion goes through the waybill-specific delete helper, not the
                        // general DeleteCustomerStatement.
                        CustomerStatementDALHelper.DeleteCustomerStatement_WayBill(batchOperateById, oDapper, odbTransaction);
                    }
                }
                else if (receiptModel.AuditStatus == "1")
                {
                    // Waybill recharge entries reuse the "YFHX" type, the same type
                    // AddCustomerStatementByWriteOff uses.
                    SupportInfoModel supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("YFHX");
                    if (supportInfoModel != null)
                    {
                        CustomerStatementModel addModel = new CustomerStatementModel();
                        addModel.Amount = receiptModel.RechargeAmount;
                        addModel.StatementId = supportInfoModel.Id;
                        addModel.CustomerId = receiptModel.CustomerId;
                        addModel.ReceiptId = receiptModel.Id;
                        // The row carries both the receipt id and the waybill number, and
                        // TransactionType "1" is set, unlike in AddCustomerStatementByReceipt.
                        addModel.WaybillNumber = receiptModel.WaybillNumber;
                        addModel.Remarks = "运单充值核销";
                        addModel.TransactionType = "1";

                        var resultProcess = CustomerStatementDALHelper.AddCustomerStatement(addModel, oDapper, odbTransaction);
                        if (resultProcess)
                        {
                            logger.Info("水单审核记录审核充值记录后，添加客户流水记录。参数：" + JsonConvert.SerializeObject(receiptModel));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 余额充值收款添加客户流水记录
        /// </summary> 
        public static void AddCustomerStatementByReceipt_YUE(UserSession userSession, List<ReceiptModel> receiptList, SqlConnection oDapper, IDbTransaction odbTransaction)
        {
            // This follows the same per-receipt pattern as AddCustomerStatementByReceipt_WayBill.
            // The differences are the balance-specific delete helper and the "YEHX" statement
            // type.
            foreach (var receiptModel in receiptList)
            {
                if (receiptModel.AuditStatus == "0")
                {
                    var sqlCustomerStatementId = $@"select FId Id from  T_BD_CUSTOMERSTATEMENT where FRECEIPTID=@ReceiptId and isnull(FIsDelete,0)=0 ;";
                    string customerStatementId = oDapper.Query<string>(sqlCustomerStatementId, new
                    {
                        ReceiptId = receiptModel.Id
                    }, odbTransaction).FirstOrDefault();
                    logger.Info("余额核销反审核充值记录后，删除客户流水记录。充值记录参数：" + JsonConvert.SerializeObject(receiptModel) + "查询到的客户流水Id:" + customerStatementId);


                    if (customerStatementId != null)
                    {
                        BatchOperateById batchOperateById = new BatchOperateById();
                        batchOperateById.IdCollection = new List<string>();
                        batchOperateById.IdCollection.Add(customerStatementId);

                        // The matching delete goes through the balance-specific helper, so this
                        // path is handled apart from the waybill and general deletes.
                        CustomerStatementDALHelper.DeleteCustomerStatement_YUE(batchOperateById, oDapper, odbTransaction);
                    }
                }
                else if (receiptModel.AuditStatus == "1")
                {
                    SupportInfoModel supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("YEHX");
                    if (supportInfoModel != null)
                    {
                        CustomerStatementModel addModel = new CustomerStatementModel();
                        addModel.Amount = receiptModel.RechargeAmount;
                        addModel.StatementId = supportInfoModel.Id;
                        addModel.CustomerId = receiptModel.CustomerId;
                        addModel.ReceiptId = receiptModel.Id;
                        addModel.WaybillNumber = receiptModel.WaybillNumber;
                        // The recharge amount is stored without changing its sign, even though the
                        // remark describes a deduction. TransactionType "1" is set, as on the
                        // waybill path.
                        addModel.Remarks = "余额核销扣款";
                        addModel.TransactionType = "1";
                        var resultProcess = CustomerStatementDALHelper.AddCustomerStatement(addModel, oDapper, odbTransaction);
                        if (resultProcess)
                        {
                            logger.Info("余额核销审核充值记录后，添加客户流水记录。参数：" + JsonConvert.SerializeObject(receiptModel));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 返佣充值收款添加客户流水记录
        /// </summary> 
        public static void AddCustomerStatementByReceipt_FanYong(UserSession userSession, ReceiptModel receiptModel, SqlConnection oDapper, IDbTransaction odbTransaction)
        {
            // This method handles a single receipt with no null checks. Status "0" deletes the
            // linked ledger row through the matching delete helper, and "1" adds one.
            if (receiptModel.AuditStatus == "0")
            {
                var sqlCustomerStatementId = $@"select FId Id from  T_BD_CUSTOMERSTATEMENT where FRECEIPTID=@ReceiptId and isnull(FIsDelete,0)=0 ;";
                string customerStatementId = oDapper.Query<string>(sqlCustomerStatementId, new
                {
                    ReceiptId = receiptModel.Id
                }, odbTransaction).FirstOrDefault();
                logger.Info("返佣反审核充值记录后，删除客户流水记录。充值记录参数：" + JsonConvert.SerializeObject(receiptModel) + "查询到的客户流水Id:" + customerStatementId);


                if (customerStatementId != null)
                {
                    BatchOperateById batchOperateById = new BatchOperateById();
                    batchOperateById.IdCollection = new List<string>();
                    batchOperateById.IdCollection.Add(customerStatementId);

                    CustomerStatementDALHelper.DeleteCustomerStatement_FanYong(batchOperateById, oDapper, odbTransaction);
                }

            }
            else if (receiptModel.AuditStatus == "1")
            {
                // This uses the "FLSR" statement type. The row records receipt.Amount rather than
                // RechargeAmount, with an empty waybill number and TransactionType "0".
                SupportInfoModel supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("FLSR");
                if (supportInfoModel != null)
                {
                    CustomerStatementModel addModel = new CustomerStatementModel();
                    addModel.Amount = receiptModel.Amount;
                    addModel.StatementId = supportInfoModel.Id;
                    addModel.CustomerId = receiptModel.CustomerId;
                    addModel.ReceiptId = receiptModel.Id;
                    addModel.WaybillNumber = "";
                    addModel.Remarks = "返佣充值收入";
                    addModel.TransactionType = "0";
                    var resultProcess = CustomerStatementDALHelper.AddCustomerStatement(addModel, oDapper, odbTransaction);
                    if (resultProcess)
                    {
                        logger.Info("返佣审核充值记录后，添加客户流水记录。参数：" + JsonConvert.SerializeObject(receiptModel));
                    }
                }
            }
        }
        /// <summary>
        /// 扣款充值收款添加客户流水记录
        /// </summary> 
        public static void AddCustomerStatementByReceipt_KouKuan(UserSession userSession, ReceiptModel receiptModel, SqlConnection oDapper, IDbTransaction odbTransaction)
        {
            // This mirrors AddCustomerStatementByReceipt_FanYong. The differences are the
            // deduction-specific delete helper, the "KKZC" type, a negated amount and
            // TransactionType "1".
            if (receiptModel.AuditStatus == "0")
            {
                var sqlCustomerStatementId = $@"select FId Id from  T_BD_CUSTOMERSTATEMENT where FRECEIPTID=@ReceiptId and isnull(FIsDelete,0)=0 ;";
                string customerStatementId = oDapper.Query<string>(sqlCustomerStatementId, new
                {
                    ReceiptId = receiptModel.Id
                }, odbTransaction).FirstOrDefault();
                logger.Info("扣款记录反审核充值记录后，删除客户流水记录。充值记录参数：" + JsonConvert.SerializeObject(receiptModel) + "查询到的客户流水Id:" + customerStatementId);


                if (customerStatementId != null)
                {
                    BatchOperateById batchOperateById = new BatchOperateById();
                    batchOperateById.IdCollection = new List<string>();
                    batchOperateById.IdCollection.Add(customerStatementId);

                    CustomerStatementDALHelper.DeleteCustomerStatement_KouKuan(batchOperateById, oDapper, odbTransaction);
                }

            }
            else if (receiptModel.AuditStatus == "1")
            {
                SupportInfoModel supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("KKZC");
                if (supportInfoModel != null)
                {
                    CustomerStatementModel addModel = new CustomerStatementModel();
                    // The amount is negated before it is stored. For example, a deduction receipt
                    // with Amount 100 is written to the ledger as -100.
                    addModel.Amount = -receiptModel.Amount;
                    addModel.StatementId = supportInfoModel.Id;
                    addModel.CustomerId = receiptModel.CustomerId;
                    addModel.ReceiptId = receiptModel.Id;
                    addModel.WaybillNumber = "";
                    addModel.Remarks = "扣款记录";
                    addModel.TransactionType = "1";
                    var resultProcess = CustomerStatementDALHelper.AddCustomerStatement(addModel, oDapper, odbTransaction);
                    if (resultProcess)
                    {
                        logger.Info("扣款记录审核充值记录后，添加客户流水记录。参数：" + JsonConvert.SerializeObject(receiptModel));
                    }
                }
            }
        }
    }
}
