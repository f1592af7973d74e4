/*
 * Handles statement bank-account links, statement detail lookup, service balance and capital-flow
 * queries, payables still open, and paying payables out of a service's balance. Each method opens
 * its own SqlConnection from ConfigHelper, except that QueryServersBalanceV2 can run on a caller's
 * transaction. BalanceWriteOff first calls QueryServersBalanceV2 to check the balance. It then
 * inserts a positive and a negated receipt in one transaction and links them through FOffsetId. It
 * posts flow records for both through WriteOffPaymentRecordHelper.AddReceipt and numbers the
 * positive receipt. The link rows that ModifyStatementAccount rewrites in
 * T_AR_SERVICE_STATEMENT_BANK are the ones QueryWayBillStatementById reads back as the statement's
 * bank accounts.
 */
using Dapper;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.DAL.WriteOff;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Model.Payment;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ServersPaymentDALHelper
    {
        /// <summary>
        /// 修改对账单银行账户
        /// </summary>
        /// <param name="statementAccount"></param>
        /// <returns></returns>
        public static bool ModifyStatementAccount(StatementAccount statementAccount,UserSession userSession)
        {
            // result only becomes true after the commit, so the method either returns true or
            // throws.
            bool result = false;
            System.Data.IDbTransaction oTransaction = null;
            try
            {
                if (statementAccount == null)
                {
                    throw new Exception(string.Format("传入的参数不可为空"));
                }
                if (statementAccount.StatementId == null && statementAccount.StatementId <= 0)
                {
                    throw new Exception(string.Format("传入的参数对账单Id"));
                }
                // AccountIds is a comma-separated list of bank account ids, and at least one
                // non-blank value is required.
                if (string.IsNullOrWhiteSpace(statementAccount.AccountIds))
                {
                    throw new Exception($"请选择需要修改的银行账户");
                }
                // For example "3,7" becomes ["3","7"]. An empty entry such as the middle one in
                // "3,,7" reaches Convert.ToInt32 below and throws, so nothing is committed.
                List<string> list = statementAccount.AccountIds.Split(',').ToList();
                logger.Info(DateTime.Now.ToString() + " 修改对账单银行账户开始，操作人：" + StringUtils.JsonToString(userSession) + "参数：" + StringUtils.JsonToString(statementAccount));
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (connection.State == System.Data.ConnectionState.Closed)
                        connection.Open();
                    // 创建Transaction对象
                    oTransaction = connection.BeginTransaction();
                    // Confirms the statement exists, reading inside the same transaction that will
                    // rewrite its links.
                    string sql = string.Format(@"select t1.FNUMBER StatementNumber,t1.FID StatementId from T_AR_SERVICE_STATEMENT t1 
                                                  where t1.FID = {0}", statementAccount.StatementId);
                    List<PaymentInfoModel> PaymentInfoModelList = connection.Query<PaymentInfoModel>(sql, null, oTransaction, true).ToList();
                    if (PaymentInfoModelList == null || PaymentInfoModelList.Count == 0)
                    {
                        // The message uses the StatementNumber passed in, not a value read from
                        // the database.
                        throw new Exception(string.Format("对账单{0}未找到。", statementAccount.StatementNumber));
                    }

                    // The links are replaced, not merged. All existing rows for the statement are
                    // deleted, then the list is re-inserted, so afterwards the statement is linked
                    // to exactly the ids passed.
                    if (list != null && list.Count > 0)
                    {
                        sql = string.Format("delete T_AR_SERVICE_STATEMENT_BANK where FSTATEMENTID=@StatementId");
                        connection.Execute(sql, new { StatementId = statementAccount.StatementId }, oTransaction);

                        // Builds one multi-row insert. For StatementId 12 and "3,7" the loop
                        // appends "(12,3),(12,7),". The Substring then drops the final comma
                        // before execution.
                        sql = string.Format("insert T_AR_SERVICE_STATEMENT_BANK(FSTATEMENTID,FACCOUNTID) values ");
                        foreach (var e in list)
                        {
                            // Entries that convert to a negative number are left out of the
                            // insert.
                            if(e != null && Convert.ToInt32(e)>=0)
                            {
                                sql += string.Format("({0},{1}),", statementAccount.StatementId, e);
                            }
                        }
                        sql = sql.Substring(0, sql.Length - 1);
                        int i = connection.Execute(sql, null, oTransaction);

                    }

                    // Commit comes only after both the delete and the insert succeed. If either
                    // throws, the uncommitted transaction is discarded when the connection is
                    // disposed, so the old links stay.
                    oTransaction.Commit();
                    result = true;
                }
                //记录操作日志：操作对账单银行账户
                CommonDALHelper.WriteOperateLog(new OperationLogModel()
                {
                    UserId = userSession.UserId,
                    BillId = statementAccount.StatementId,
                    TableName = "T_AR_SERVICE_STATEMENT_BANK",
                    OperateDate = System.DateTime.Now.ToString(),
                    OperateType = "修改对账单银行账户",
                    Contents = string.Format("对账单{0}修改银行账户", statementAccount.StatementNumber),
                    JsonData = ((result == true) ? "成功" : "失败"),
                    Remarks = ""
                }, null, null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 根据Id查询对账单详情
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static WaybillPaymentDetails QueryWayBillStatementById(UserSession userSession, string Id)
        {
            // This default is replaced by the query result below, so an Id with no matching
            // statement makes the method return null.
            WaybillPaymentDetails result = new WaybillPaymentDetails();
            // The Id is checked before any connection is opened.
            if (string.IsNullOrWhiteSpace(Id))
            {
                throw new Exception("请传入对账单Id");
            }
            try
            {
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    // Reads the statement header. UnverifiedAmount treats a null amount or
                    // write-off as 0, so an amount of 500 with no write-off gives 500. Style 23
                    // formats the creation date as yyyy-mm-dd.
                    sql = string.Format(@"select t1.FID StatementId,t1.FAccountPeriod AccountPeriod,t1.FSERVERSID ServersId,t4.FNUMBER as ServersNumber,t1.FREMARKS Remarks
                                              ,t4.FNAME as ServersName,t1.FAMOUNT Amount,CONVERT(nvarchar,t1.FCREATEDATE,23) as StorageDate,t1.FStatus Status
                                            ,t1.FCURRENCYID CurrencyId,t5.FNAME CurrencyName,t5.FNUMBER CurrencyNumber,t5.FSysmBOL SysmBOL 
                                            ,t1.FNUMBER StatementNumber,t1.FWriteoffAmount WriteoffAmount,isnull(t1.FAMOUNT,0)-isnull(t1.FWriteoffAmount,0) UnverifiedAmount
                                            from T_AR_SERVICE_STATEMENT t1  left join T_BD_SERVERS t4 on t1.FSERVERSID=t4.FID
                                            left join T_BD_CURRENCY t5 on t1.FCURRENCYID = t5.FID
                                        where  t1.FId=@Id
                                        order by t1.FCREATEDATE;");
                    result = connection.QueryFirstOrDefault<WaybillPaymentDetails>(sql, new { Id = Id });
                    // The payment and bank-account lists are only loaded when the header was
                    // found.
                    if (result != null)
                    {
                        result.PaymentList = new List<PaymentInfoModel>();
                        // Loads the payments linked to the statement through
                        // T_AR_STATEMENT_PAYMENT. ReceiptIds is the comma-joined list of
                        // T_AR_PAYMENT_R ids per payment, built with STUFF and FOR XML PATH;
                        // receipts 4 and 9 give "4,9". InsideNo falls back to the container's
                        // number when the waybill statistics row has none.
                        sql = string.Format(@"select t1.FNUMBER Number,t1.FID Id,t1.FWAYBILLID WayBillId,t1.FWriteoffStatus WriteoffStatus,t1.FAMOUNT Amount,t1.FUnitPrice UnitPrice
                                                ,t1.FAUDITSTATUS AuditStatus,t1.FREMARKS Remarks,t1.FCURRENCYID CurrencyId,t1.FCHARGEQUANTITY ChargeQuantity
                                                ,t2.FNAME CurrencyName,t2.FNUMBER CurrencyNumber,t2.FSysmBOL SysmBOL,t1.FWriteoffAmount WriteoffAmount
                                                ,t1.FExpenseTypeId ExpenseTypeId,t3.FNAME ExpenseTypeName,t10.FNUMBER StatementNumber
                                                ,t1.FCHARGEUNIT ChargeUnit,t6.FName ChargeUnitName,CONVERT(nvarchar,t8.FStorageDate,23) StorageDate
                                                    ,CONVERT(nvarchar,container.FLoadingDate,23) LoadingDate
                                                ,CONVERT(nvarchar,t1.FCreateDate,23) as CreateDate--,CONVERT(nvarchar,t8.FDeliveryDate,23) DeliveryDate
                                                ,t8.FSTATUS WayBillStatus,t8.FNUMBER WayBillNumber,t11.ReceiptIds,t8.FTel as Tel
                                                ,isnull(t9.FINSIDENO,container.FINSIDENO) InsideNo
                                                from T_AR_PAYMENT t1 left join T_BD_CURRENCY t2 on t1.FCURRENCYID = t2.FID
                                                left join T_BD_SUPPORTINFO t3 on t1.FExpenseTypeId=t3.FID
                                                left join T_BD_SERVERS t4 on t1.FSERVERSID=t4.FID 
                                                left join T_BD_SUPPORTINFO t6 on t1.FCHARGEUNIT=t6.FID
                                                left join T_AR_STATEMENT_PAYMENT t7 on t7.FPAYMENTID=t1.FId
                                                left join T_AR_SERVICE_STATEMENT t10 on t10.FId=t7.FSTATEMENTID
                                                left join T_SAL_WAYBILL t8 on t8.FId=t1.FWAYBILLID
                                                left join T_SAL_CONTAINER container on container.FID = t1.FCONTAINERID
                                                left join T_SAL_WAYBILL_STATISTICS t9 on t8.FID=t9.FWAYBILLID
												  left join (select FPAYMENTID, STUFF((select ','+CONVERT(varchar,FID) from dbo.T_AR_PAYMENT_R b where a.FPAYMENTID = b.FPAYMENTID  for xml path('')),1,1,'') as ReceiptIds
				                                from  T_AR_PAYMENT_R a group by a.FPAYMENTID) t11 on t1.Fid=t11.FPAYMENTID 
                                                where t7.FStatementId={0} ", result.StatementId);
                        result.PaymentList = connection.Query<PaymentInfoModel>(sql, buffered: true).ToList();

                        result.BankAccountList = new List<BankAccountModel>();

                        // Bank accounts come through the link rows written by
                        // ModifyStatementAccount. The WHERE on asb.FStatementId keeps only
                        // accounts linked to this statement, despite the LEFT JOIN.
                        sql = string.Format(@"SELECT
                                                  a.FID AS Id,
                                                  a.FBANKNAME AS BankName,
                                                  CONVERT ( nvarchar, a.FCREATEDATE, 20 ) AS CreateDate,
                                                  a.FBANKDESCRIBE AS BankDescribe,
                                                  a.FBANKIMAGE AS BankImage,
                                                  a.FSEQ AS Seq,
                                                  a.FCUSTOMERSHOW AS CustomerShow,
                                                  t5.FNAME AS CurrencyName,
                                                  a.FCURRENCYID CurrencyId,
                                                  a.FBALANCE Balance,
                                                  asb.FStatementId 
                                                FROM
                                                  T_BD_BANKACCOUNT a
                                                  LEFT JOIN T_BD_CURRENCY t5 ON a.FCURRENCYID= t5.FID
                                                  LEFT JOIN T_AR_SERVICE_STATEMENT_BANK asb ON asb.FACCOUNTID= a.FId where asb.FStatementId={0} ", result.StatementId);
                        result.BankAccountList = connection.Query<BankAccountModel>(sql, buffered: true).ToList();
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
        /// 查询服务余额(支持事务)；根据Id和币别
        /// </summary>
        /// <param name="v_ServersBalanceModel"></param>
        /// <param name="oDbTransaction"></param>
        /// <returns></returns>
        public static List<V_ServersBalanceModel> QueryServersBalanceV2(V_ServersBalanceModel v_ServersBalanceModel, System.Data.IDbTransaction oDbTransaction = null)
        {
            List<V_ServersBalanceModel> result = new List<V_ServersBalanceModel>();
            try
            {
                // A null model is rejected. An empty Id or currency just means that filter is not
                // applied.
                if (v_ServersBalanceModel == null)
                {
                    throw new Exception("查询余额必须传入服务Id");
                }
                // The "1=1" seed lets each optional filter be appended with "and". @Id and
                // @CurrencyId are bound by Dapper from the model's properties.
                string where = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(v_ServersBalanceModel.Id))
                {
                    where += string.Format(" and FSERVERSID=@Id");
                }
                // The currency filter is only added when the converted CurrencyId is positive.
                if (StringHelper.ToLong(v_ServersBalanceModel.CurrencyId) > 0)
                {
                    where += string.Format(" and FCURRENCYID=@CurrencyId");
                }
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The balance is not summed. It is the FBALANCE stored on the newest
                    // capital-flow row (highest FID) that matches the filters, so each flow row is
                    // expected to carry the running balance.
                    string sql = string.Format(@"SELECT
                                                  top 1 FBALANCE as BalanceAmount
                                                FROM
                                                  T_AR_PAYMENT_CAPITALFLOW 
                                    where  {0} order by FID desc", where);
                    // With a transaction, the query runs on that transaction's connection, so it
                    // sees rows the caller has written but not yet committed. The local connection
                    // is then left unused.
                    result = (oDbTransaction != null ? oDbTransaction.Connection : connection).Query<V_ServersBalanceModel>(sql, v_ServersBalanceModel, oDbTransaction, true).ToList();
                    // When no flow row matches, a single row with BalanceAmount 0 is returned.
                    // Callers can then take FirstOrDefault and read a balance of zero instead of
                    // null.
                    if (result == null || result.Count == 0)
                    {
                        result.Add(new V_ServersBalanceModel() { BalanceAmount = 0 });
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
        /// 查询应付余额 ；根据对账单id
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="waybillPayment"></param>
        /// <returns></returns>
        public static List<WaybillPaymentModel> QueryUnverifiedWayBillPayment(UserSession userSession, WaybillPaymentModel waybillPayment)
        {
            List<WaybillPaymentModel> result = new List<WaybillPaymentModel>();

            try
            {
                string where = " 1=1 ";
                if (waybillPayment != null && !string.IsNullOrWhiteSpace(waybillPayment.StatementIds))
                {
                    // Keeps only entries that parse as long, after trimming. "5, x ,7" becomes
                    // "5,7" before being placed in the IN list.
                    string statementIds = string.Join(",", waybillPayment.StatementIds.Split(',').Select(s => s.Trim()).Where(s => long.TryParse(s, out _)));
                    where += string.Format("  and isnull(t17.FId,0) in ({0})", statementIds);
                }

                // The service id is inlined as a converted long and only used when positive.
                if (waybillPayment != null && StringHelper.ToLong(waybillPayment.ServersId) > 0)
                {
                    where += string.Format("  and t14.FServersId={0}", StringHelper.ToLong(waybillPayment.ServersId));
                }
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";

                    // Lists payables with an open remainder. When the statement's FISORIGINAL is
                    // 'R', the currency shown is the statement's, otherwise the payment's. Amount
                    // comes from the statement link row. Write-offs are summed from records of
                    // source type '应付单' with FDISABLESTATUS 0. Only rows whose amount minus
                    // write-off is non-zero are returned: 300 with 120 written off shows 180, and
                    // 300 with 300 is left out.
                    sql = string.Format(@"SELECT
                                  t14.FID PaymentId,
                                  waybill.FNUMBER AS Number,
                              --( CASE WHEN isnull( sczg.FInsideNO, '' ) = '' THEN sc.FInsideNO ELSE sczg.FInsideNO END ) InsideNO,
                                sczg.FInsideNO InsideNO,
                              --CONVERT ( nvarchar, ( CASE WHEN isnull( sczg.FLoadingDate, '' ) = '' THEN sc.FLoadingDate ELSE sczg.FLoadingDate END ), 23 ) LoadingDate,
                            sczg.FLoadingDate LoadingDate,
                                  t15.FNAME ExpenseTypeName,
                                  ( CASE WHEN t17.FISORIGINAL= 'R' THEN bc_bill.FNAME ELSE t5.FNAME END ) CurrencyName,
                                  ( CASE WHEN t17.FISORIGINAL= 'R' THEN bc_bill.FNUMBER ELSE t5.FNUMBER END ) CurrencyNumber,
                                  ( CASE WHEN t17.FISORIGINAL= 'R' THEN bc_bill.FSysmBOL ELSE t5.FSysmBOL END ) SysmBOL,
                                  ( CASE WHEN t17.FISORIGINAL= 'R' THEN t17.FCURRENCYID ELSE t14.FCURRENCYID END ) CurrencyId,
                                  t16.FAMOUNT Amount,
                                  t19.FWRITEOFFAMOUNT WriteoffAmount,
                                  0 CurrentVerificationAmount,
                                  ( isnull( t16.FAMOUNT, 0 ) - isnull( t19.FWRITEOFFAMOUNT, 0 ) ) UnverifiedAmount 
                                FROM
                                  T_AR_PAYMENT t14
                                  LEFT JOIN T_SAL_WAYBILL waybill ON waybill.FID= t14.FWAYBILLID
                                    LEFT JOIN T_SAL_CONTAINER sczg ON sczg.FID= t14.FCONTAINERID
                                    --LEFT JOIN T_SAL_CONTAINER_W scw ON scw.FWAYBILLID= waybill.FID
                                    --LEFT JOIN T_SAL_CONTAINER sc ON sc.FID= scw.FCONTAINERID 
                                  LEFT JOIN T_BD_CURRENCY t5 ON t14.FCURRENCYID = t5.FID
                                  LEFT JOIN T_BD_SUPPORTINFO t15 ON t14.FExpenseTypeId= t15.FID
                                  LEFT JOIN T_AR_STATEMENT_PAYMENT t16 ON t16.FPAYMENTID= t14.FId
                                  LEFT JOIN T_AR_SERVICE_STATEMENT t17 ON t17.FID= t16.FSTATEMENTID
                                  LEFT JOIN T_BD_CURRENCY bc_bill ON t17.FCURRENCYID = bc_bill.FID
                                  LEFT JOIN ( SELECT FSRCID, SUM ( isnull( FWRITEOFFAMOUNT, 0 ) ) FWRITEOFFAMOUNT FROM T_AR_PAYMENT_WRITEOFFRECORDS WHERE FSRCTYPE = '应付单' AND FDISABLESTATUS = 0 GROUP BY FSRCID ) t19 ON t19.FSRCID= t14.FId 
                                        where  {0}  
                                          and isnull(t16.FAMOUNT,0) - isnull(t19.FWRITEOFFAMOUNT,0) <> 0
                                        order by t14.FId desc;", where);
                    result = connection.Query<WaybillPaymentModel>(sql, waybillPayment, null, true).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 余额冲销应付
        /// </summary>
        /// <param name="receiptModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool BalanceWriteOff(PaymentReceiptModel receiptModel, UserSession userSession)
        {
            // iRate is the exchange rate of 1 used because payment and recharge share one
            // currency. iRatetwo negates the amount for the offsetting receipt.
            int iRate = 1;
            int iRatetwo = -1;
            bool result = false;
            System.Data.IDbTransaction oTransaction = null;
            try
            {
                if (receiptModel.ServersId == null || receiptModel.ServersId <= 0)
                {
                    throw new Exception("新增付款记录服务必须选择！");
                }
                if (receiptModel.Amount == null || receiptModel.Amount <= 0)
                {
                    throw new Exception("新增付款记录金额必须填并且大于零！");
                }

                // The balance is read before the transaction starts, for this service and
                // currency. The result is never empty, because QueryServersBalanceV2 returns a
                // zero row when no flow exists.
                V_ServersBalanceModel v_ServersBalanceModel = QueryServersBalanceV2(new V_ServersBalanceModel { Id = StringHelper.ToStr(receiptModel.ServersId), CurrencyId = receiptModel.CurrencyId }).FirstOrDefault();

                // For example, a balance of 1000 allows an amount of 1000 but rejects 1200.
                if (receiptModel.Amount > v_ServersBalanceModel.BalanceAmount)
                {
                    throw new Exception("付款金额不能大于余额！");
                }

                // Recharge fields mirror the payment: same currency, rate 1 and the same amount.
                receiptModel.RechargeCurrencyId = receiptModel.CurrencyId;
                receiptModel.ExchangeRate = iRate;
                receiptModel.RechargeAmount = receiptModel.Amount;

                // GetSearchFormate supplies the InsertField and InsertValue fragments used in the
                // insert below. A null result stops the write-off before any connection is opened.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(receiptModel);

                if (searchFormateModel == null)
                    throw new Exception("插入内容不能为空！");

                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Empty;

                    if (connection.State == System.Data.ConnectionState.Closed)
                        connection.Open();
                    oTransaction = connection.BeginTransaction();

                    // SCOPE_IDENTITY returns the id generated by this insert in this scope, read
                    // back as an int.
                    sql = string.Format(@"insert T_AR_PAYMENT_RECEIPT {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);

                    int iReceiptId = connection.QueryFirstOrDefault<int>(sql, receiptModel, oTransaction);
                    //添加流水账记录
                    WriteOffPaymentRecordHelper.AddReceipt(iReceiptId, receiptModel, WriteOffPaymentRecordHelper.RecordType.BalanceWriteOff, userSession.UserId, connection, oTransaction);

                    // The JSON deep copy keeps receiptModel unchanged while the copy is negated.
                    // An amount of 200 gives 200 on the first receipt and -200 on the second,
                    // whose OffsetId points to the first.
                    PaymentReceiptModel updatemodel = StringHelper.DeepCopyJson<PaymentReceiptModel>(receiptModel);
                    updatemodel.RechargeAmount = updatemodel.Amount = updatemodel.Amount * iRatetwo;
                    updatemodel.OffsetId = iReceiptId;

                    SearchFormateModel searchFormateModeltwo = CommonFunctionHelper.GetSearchFormate(updatemodel);

                    sql = string.Format(@"insert T_AR_PAYMENT_RECEIPT {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModeltwo.InsertField, searchFormateModeltwo.InsertValue);

                    int Id = connection.QueryFirstOrDefault<int>(sql, updatemodel, oTransaction);
                    WriteOffPaymentRecordHelper.AddReceipt(Id, updatemodel, WriteOffPaymentRecordHelper.RecordType.BalanceWriteOff, userSession.UserId, connection, oTransaction);

                    // Completes the pairing in the other direction. With ids 101 and 102, 102
                    // already carries OffsetId 101, and this sets 101's FOffsetId to 102.
                    sql = string.Format(@"update T_AR_PAYMENT_RECEIPT set FOffsetId = {0} where FID={1};", Id, iReceiptId);
                    connection.QueryFirstOrDefault<int>(sql, null, oTransaction);
                    // Only the positive receipt gets a receipt number and the optional
                    // save-and-review step.
                    if (iReceiptId > 0)
                    {
                        //生成收付款单-收款单号
                        GenerateReceiptNo(iReceiptId, connection, oTransaction);
                        // When WaterList has entries, the receipt id is copied onto receiptModel
                        // so SaveAndReviewReceiptModel works on the saved row. It runs within the
                        // same transaction.
                        if (receiptModel.WaterList != null && receiptModel.WaterList.Count > 0)
                        {
                            receiptModel.Id = iReceiptId;
                            try
                            {
                                //收款单保存并审核
                                SaveAndReviewReceiptModel(receiptModel, userSession, connection, oTransaction);
                            }
                            catch (Exception ex)
                            {
                                throw ex;
                            }
                        }
                    }


                    // Commit happens once both receipts, their flow records, the link update and
                    // the optional review have succeeded. An exception before this point leaves
                    // everything uncommitted.
                    oTransaction.Commit();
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
        /// 查询资金流动
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="receiptModel"></param>
        /// <param name="iCount"></param>
        /// <returns></returns>
        public static List<PaymentReceiptModel> QueryCapitalFlow(UserSession userSession, PaymentReceiptModel receiptModel, ref int iCount)
        {
            List<PaymentReceiptModel> result = new List<PaymentReceiptModel>();

            try
            {
                string where = " 1=1 ";

                // An empty Marks is turned into null. Whitespace-only values are also ignored by
                // the check below.
                if (receiptModel.Marks != null && receiptModel.Marks == "")
                {
                    receiptModel.Marks = null;
                }

                // Marks matches a waybill number exactly and is trimmed before being bound as
                // @Marks.
                if (!string.IsNullOrWhiteSpace(receiptModel.Marks))
                {
                    receiptModel.Marks = receiptModel.Marks.Trim();
                    where += string.Format("  and  sw.FNUMBER = @Marks ");
                }
                // AuditStatus is used here as the capital-type filter on FCAPITALTYPE.
                if (!string.IsNullOrWhiteSpace(receiptModel.AuditStatus))
                {
                    where += "  and  cf.FCAPITALTYPE = @AuditStatus";
                }

                // The currency id is inlined as a number and only filters when positive.
                if (receiptModel.RechargeCurrencyId > 0)
                {
                    where += "  and  cf.FCURRENCYID = " + receiptModel.RechargeCurrencyId;
                }

                if (!string.IsNullOrWhiteSpace(receiptModel.Keywords))
                {
                    receiptModel.Keywords = receiptModel.Keywords.Trim();
                    // Wraps the keyword for a contains match: "abc" becomes "%abc%". It is matched
                    // against both the service name and the service number.
                    receiptModel.Keywords = string.Format("%{0}%", receiptModel.Keywords);
                    where += string.Format(" and (ct.FNAME like @Keywords or ct.FNUMBER like @Keywords) ");
                }

                if (!string.IsNullOrWhiteSpace(receiptModel.BegEndDate))
                {
                    // BegEndDate holds a start and an end separated by " - ". Without that
                    // separator there is no second element, and the index throws. The two DATEDIFF
                    // checks keep rows created on or after the start day and on or before the end
                    // day, both inclusive by whole days. Single quotes are doubled before the
                    // values are inlined.
                    string[] BegEndDate = receiptModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    where += string.Format(" and DATEDIFF(dd,cf.FCREATEDATE,'{0}')<=0 and DATEDIFF(dd,cf.FCREATEDATE,'{1}')>=0 ", BegEndDate[0].Replace("'", "''"), BegEndDate[1].Replace("'", "''"));
                }

                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // PointsAmount carries the running balance stored on each flow row, and rows
                    // are ordered newest first.
                    string sql = string.Format(@"SELECT
                                                      cf.FRECEIPTID AS Id,
                                                      cf.FCAPITALTYPE AS PayType,
                                                      sw.FNUMBER as WaybillNumber,
                                                      cf.FAMOUNT AS Amount,
                                                      cf.FBALANCE AS PointsAmount,
                                                      CONVERT(nvarchar,cf.FCREATEDATE,20) AS CreateDate,
                                                      currency.FNAME as CurrencyName,
                                                      cf.FSERVERSID AS ServersId,
                                                      ct.FNUMBER AS ServersNumber 
                                                    FROM 
                                                      T_AR_PAYMENT_CAPITALFLOW cf
                                                      LEFT JOIN T_SAL_WAYBILL sw ON sw.fid= cf.FWAYBILLID
                                                      LEFT JOIN T_BD_CURRENCY currency ON currency.fid = cf.FCURRENCYID
                                                      LEFT JOIN T_BD_SERVERS ct ON ct.FID = cf.FSERVERSID
                                               
                                                                where  {0}   order by cf.FId desc;", where);
                    // MakeSqlPage's result replaces the query text, and it fills iCount through
                    // the ref parameter with the same filters.
                    sql = SqlHelper.MakeSqlPage(sql, receiptModel, connection, ref iCount, "", "");
                    // @Marks, @AuditStatus and @Keywords are bound from receiptModel, using the
                    // trimmed and wildcard-wrapped values set above.
                    result = connection.Query<PaymentReceiptModel>(sql, receiptModel, null, true).ToList();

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
