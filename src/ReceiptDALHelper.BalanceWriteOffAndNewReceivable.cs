/*
 * Records customer receipts in T_AR_RECEIPT and applies them to receivables, with each operation
 * running inside one SQL transaction. AddReceiptReceivable inserts a single receipt.
 * BalanceWriteOff pays from the customer's existing balance by inserting the receipt plus a
 * negated offset receipt linked to it. BalanceWriteOffWithClient gathers the open receivables of a
 * container or waybill and passes a receipt built from them to BalanceWriteOff. Both insert paths
 * then call GenerateReceiptNo and, when the receipt carries a WaterList,
 * SaveAndReviewReceiptModel; these helpers run on the caller's open connection and transaction, so
 * the caller's Commit covers their work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.DAL.WriteOff;
using System.Data;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 收款数据访问帮助类
    /// </summary>
    public partial class ReceiptDALHelper
    {
        /// <summary>
        /// 日志句柄
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// 余额核销
        /// </summary>
        /// <param name="receiptModel"></param>
        /// <returns></returns>
        public static bool BalanceWriteOff(ReceiptModel receiptModel, UserSession userSession)
        {
            // Exchange rate for the receipt; a balance payment does not convert currency, so the
            // recharge amount stays equal to the receipt amount.
            var unit = 1;
            // Multiplier that turns the receipt amount into the offset row's amount, e.g. 200
            // becomes -200.
            var isRed = -1;
            var isSuccess = false;
            IDbTransaction transaction = null;
            
            try
            {
                // The customer id must be set and positive before anything is read or written.
                if (receiptModel.CustomerId== null || receiptModel.CustomerId <= 0)
                {
                    throw new Exception("新增收款记录客户必须选择！");
                }
                // Only a null or zero amount is rejected here; the balance check below bounds it
                // from above.
                if (receiptModel.Amount == null || receiptModel.Amount == 0)
                {
                    throw new Exception("新增收款记录金额必须填并且大于零！");
                }
                // Looks up the customer's balance in the receipt's currency and uses the first row
                // returned.
                var customerBalanceModel = CustomerDALHelper.QueryCustomerBalanceV2(new V_CustomerBalanceModel() { Id = receiptModel.CustomerId.ToStr(), CurrencyId = receiptModel.CurrencyId }, null).FirstOrDefault();
                // The receipt may not exceed the available balance, e.g. a balance of 500 with an
                // amount of 600 throws before any insert.
                if (receiptModel.Amount > customerBalanceModel.BalanceAmount)
                {
                    throw new Exception("收款金额不能大于余额！");
                }
                // A balance payment keeps the receipt currency, so the recharge fields mirror the
                // receipt with a rate of 1.
                receiptModel.RechargeCurrencyId = receiptModel.CurrencyId;
                receiptModel.ExchangeRate = unit;
                receiptModel.RechargeAmount = receiptModel.Amount;


                // Builds the insert's column list and value list from the model; a null result
                // means there is nothing to insert.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(receiptModel);
                if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                // Everything below shares one connection and transaction; if an exception leaves
                // the using block before Commit, disposing the connection discards the uncommitted
                // work.
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    string sqlStr = string.Empty;
                    // The connection is new, so it is opened here before the transaction can
                    // begin.
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    transaction = oDapper.BeginTransaction();

                    // Inserts the receipt and returns its new identity in the same batch; the
                    // model itself is the Dapper parameter object for the value list.
                    sqlStr = string.Format(@"insert T_AR_RECEIPT {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);

                    // The SCOPE_IDENTITY value is read back as an int; QueryFirstOrDefault yields
                    // 0 if no row comes back.
                    var ReceiptId = oDapper.QueryFirstOrDefault<int>(sqlStr, receiptModel, transaction);

                    #region 收款核销记录 增加（余额核销）
                    //收款核销记录 增加（余额核销）
                    WriteOffRecordHelper.AddReceipt(ReceiptId, receiptModel, WriteOffRecordHelper.RecordType.BalanceWriteOff, userSession.UserId, oDapper, transaction);
                    #endregion
                    // A second receipt row cancels the first: it has the same fields, a negated
                    // amount, and points back to the original through OffsetId.
                    var offsetModel = receiptModel.DeepCopyJson();
                    offsetModel.Amount = offsetModel.Amount * isRed;
                    // The recharge amount follows the negated amount because the rate is 1.
                    offsetModel.RechargeAmount = offsetModel.Amount;
                    offsetModel.OffsetId = ReceiptId;
                    searchFormateModel = CommonFunctionHelper.GetSearchFormate(offsetModel);
                    sqlStr = string.Format(@"insert T_AR_RECEIPT {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);

                    // Identity of the offset row, which is logged as a balance write-off just like
                    // the original.
                    var newId = oDapper.QueryFirstOrDefault<int>(sqlStr, offsetModel, transaction);
                    #region 收款核销记录 增加（余额核销）
                    //收款核销记录 增加（余额核销）
                    WriteOffRecordHelper.AddReceipt(newId, offsetModel, WriteOffRecordHelper.RecordType.BalanceWriteOff, userSession.UserId, oDapper, transaction);
                    #endregion

                    #region 修改补偿印记
                    // Completes the two-way link: the original row now stores the offset's id, and
                    // the offset already stores the original's id through OffsetId.
                    sqlStr = string.Format(@"update T_AR_RECEIPT set FOffsetId = {0} where FID={1};", newId,ReceiptId);
                    oDapper.QueryFirstOrDefault<int>(sqlStr, null, transaction);
                    #endregion

                    // Numbering and receivable write-off apply only to the original receipt, not
                    // to the offset row.
                    if (ReceiptId > 0)
                    {
                        //生成业务编号
                        GenerateReceiptNo(ReceiptId, oDapper, transaction);
                        // WaterList holds the receivable lines this receipt pays; the id is set so
                        // that SaveAndReviewReceiptModel can link each line to the new receipt.
                        if (receiptModel.WaterList != null && receiptModel.WaterList.Count > 0)
                        {
                            receiptModel.Id = ReceiptId;
                            try
                            {
                                SaveAndReviewReceiptModel(receiptModel, userSession, oDapper, transaction);
                            }
                            catch (Exception exp)
                            {
                                throw exp;
                            }
                        }
                    }
                    // Commits both receipt rows, the numbering and all receivable updates
                    // together.
                    transaction.Commit();//事务提交
                    isSuccess = true;
                }

            }
            catch (Exception exp)
            {
                #region 异常回滚不再执行后面的语句
                // Failures propagate to the caller, so the method either returns true after the
                // commit or throws.
                throw exp;
                #endregion
            }

            return isSuccess;
        }

        /// <summary>
        /// T端申请
        /// </summary>
        /// <param name="receiptModel"></param>
        /// <returns></returns>
        public static bool BalanceWriteOffWithClient(ReceiptModel receiptModel, UserSession userSession)
        {
            // The rate is fixed at 1 because the built receipt uses the same currency for receipt
            // and recharge.
            var unit = 1;
            var isSuccess = false;

            try
            {
                ReceiptModel receiptModelBalance = new ReceiptModel();
                var receivableWhere = "";
                // Here receiptModel.Id identifies a container when Number is blank and a waybill
                // otherwise; it is not a receipt id.
                if (string.IsNullOrWhiteSpace(receiptModel.Number))
                {
                    receivableWhere += " and t14.FCONTAINERID = " + receiptModel.Id.ToString();
                }
                else
                {
                    receivableWhere += " and t14.FWAYBILLID = " + receiptModel.Id.ToString();
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    var selectSql = "";
                    #region 查询应收信息
                    // Selects each receivable's open amount, which is its statement-line amount
                    // minus the active write-offs recorded against it, and keeps only rows where
                    // that difference is non-zero. The currency comes from the statement when its
                    // FISORIGINAL flag is 'R', otherwise from the receivable.
                    selectSql = string.Format(@"SELECT
                                  t14.FID ReceivableId,
                                    t17.FCUSTOMERID CustomerId,
                                  ( CASE WHEN t17.FISORIGINAL= 'R' THEN t17.FCURRENCYID ELSE t14.FCURRENCYID END ) CurrencyId,
                                  ( isnull( t16.FAMOUNT, 0 ) - isnull( t19.FWRITEOFFAMOUNT, 0 ) ) UnverifiedAmount 
                                FROM
                                  T_AR_RECEIVABLE t14
                                  LEFT JOIN T_BD_CURRENCY t5 ON t14.FCURRENCYID = t5.FID
                                  LEFT JOIN T_BD_SUPPORTINFO t15 ON t14.FExpenseTypeId= t15.FID
                                  LEFT JOIN T_AR_STATEMENTRECEIVABLE t16 ON t16.FRECEIVABLEID= t14.FId
                                  LEFT JOIN T_AR_STATEMENT t17 ON t17.FID= t16.FSTATEMENTID
                                  LEFT JOIN ( SELECT FSRCID, SUM ( isnull( FWRITEOFFAMOUNT, 0 ) ) FWRITEOFFAMOUNT FROM T_AR_WRITEOFFRECORDS WHERE FSRCTYPE = '应收单' AND FDISABLESTATUS = 0 GROUP BY FSRCID ) t19 ON t19.FSRCID= t14.FId 
                                WHERE
                                  1 = 1 
                                  AND isnull( t16.FAMOUNT, 0 ) - isnull( t19.FWRITEOFFAMOUNT, 0 ) <> 0 
                                {0}", receivableWhere);

                    // Runs without a transaction; Dapper opens the closed connection just for this
                    // query.
                    List<WaybillReceivableModel> sourceWaybillreceivableList = oDapper.Query<WaybillReceivableModel>(selectSql, buffered: true).ToList();
                    // Fails unless at least one open receivable is in the requested currency;
                    // receivables in other currencies are ignored from here on.
                    if (sourceWaybillreceivableList == null || sourceWaybillreceivableList.Count == 0 ||
                        sourceWaybillreceivableList.Count(r => r.CurrencyId == receiptModel.CurrencyId) == 0)
                    {
                        throw new Exception("没有需要付款的应收");
                    }
                    #endregion

                    #region 查询银行获取默认账户
                    // The first bank account returned becomes the receipt's account; if there is
                    // none, AccountId stays unset.
                    List<BankAccountModel> bankAccountList = QueryBankAccount(new BankAccountModel(), userSession);
                    if (bankAccountList != null && bankAccountList.Count > 0)
                    {
                        receiptModelBalance.AccountId = bankAccountList[0].Id;
                    }

                    #endregion
                    // Creator, currency and company come from the request, while the customer
                    // comes from the queried receivables.
                    receiptModelBalance.CreaterId = receiptModel.CreaterId;
                    receiptModelBalance.CurrencyId = receiptModel.CurrencyId;
                    // The customer is taken from the first receivable row, even when that row is
                    // in another currency.
                    receiptModelBalance.CustomerId = sourceWaybillreceivableList[0].CustomerId;
                    receiptModelBalance.ExchangeRate = unit;
                    receiptModelBalance.FormNO = "false";
                    receiptModelBalance.PaidDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // The receipt amount is the sum of open amounts in the requested currency,
                    // e.g. open amounts of 300 and 150 in that currency give 450.
                    receiptModelBalance.RechargeAmount = sourceWaybillreceivableList.Where(r => r.CurrencyId== receiptModel.CurrencyId).Sum(r => r.UnverifiedAmount);
                    receiptModelBalance.Amount = receiptModelBalance.RechargeAmount;
                    receiptModelBalance.RechargeCurrencyId = receiptModel.CurrencyId;
                    // Audit status "1" makes SaveAndReviewReceiptModel write the write-offs and
                    // update the totals, rather than only marking the bills.
                    receiptModelBalance.AuditStatus = "1";
                    receiptModelBalance.CompanyId = receiptModel.CompanyId;
                    receiptModelBalance.WaterList = new List<WaterListModel>();
                    // Adds one WaterList line per matching receivable, each paying its full open
                    // amount, so the lines add up to Amount.
                    foreach (WaybillReceivableModel receivableWaterModel in sourceWaybillreceivableList.Where(r => r.CurrencyId == receiptModel.CurrencyId))
                    {
                        receiptModelBalance.WaterList.Add(new WaterListModel()
                        {
                            Amount = receivableWaterModel.UnverifiedAmount,
                            ReceivableId = receivableWaterModel.ReceivableId,
                        });
                    }

                }
                // Runs after the query connection is disposed; BalanceWriteOff opens its own
                // connection and transaction and checks the customer's balance against the total.
                BalanceWriteOff(receiptModelBalance, userSession);
                isSuccess = true;
            }
            catch (Exception exp)
            {
                #region 异常回滚不再执行后面的语句
                // Any failure, including one raised inside BalanceWriteOff, reaches the caller;
                // the method returns true or throws.
                throw exp;
                #endregion
            }

            return isSuccess;
        }

        #region 添加收款单时，自动对该对象下产生的应收进行收取
        /// <summary>
        /// 添加收款单时，自动对该对象下产生的应收进行收取
        /// </summary>
        /// <param name="receiptModel"></param>
        /// <returns></returns>
        public static bool AddReceiptReceivable(ReceiptModel receiptModel, UserSession userSession)
        {
            var unit = 1;
            var isSuccess = false;
            IDbTransaction transaction = null;
            
            try
            {
                if (receiptModel.CustomerId== null || receiptModel.CustomerId <= 0)
                {
                    throw new Exception("新增收款记录客户必须选择！");
                }

                // The recharge fields are filled from the receipt only when all three are missing
                // or non-positive; if any one of them is supplied, the caller's values are kept as
                // given.
                if ((receiptModel.ExchangeRate == null || receiptModel.ExchangeRate <= 0)
                    && (receiptModel.RechargeAmount == null || receiptModel.RechargeAmount <= 0)
                    && (receiptModel.RechargeCurrencyId == null || receiptModel.RechargeCurrencyId <= 0))
                {
                    receiptModel.RechargeCurrencyId = receiptModel.CurrencyId;
                    receiptModel.ExchangeRate = unit;
                    receiptModel.RechargeAmount = receiptModel.Amount;
                }

                // Prefixes a relative file name with the configured file-visit URL; a name that
                // already contains that URL is left as it is, so the prefix is not added twice.
                if (!string.IsNullOrWhiteSpace(receiptModel.FileName))
                {
                    string OssUrlPrefix = ConfigHelper.GetConfigValue(ConfigKey.OSSSrvFileVisitUrl);
                    if (!receiptModel.FileName.Contains(OssUrlPrefix))
                    {
                        receiptModel.FileName = OssUrlPrefix + receiptModel.FileName;
                    }
                }

                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(receiptModel);
                if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    string sqlStr = string.Empty;
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    transaction = oDapper.BeginTransaction();

                    sqlStr = string.Format(@"insert T_AR_RECEIPT {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);

                    // New receipt identity; when it is not positive, the write-off log, numbering
                    // and receivable linking are all skipped, and the transaction still commits.
                    var ReceiptId = oDapper.QueryFirstOrDefault<int>(sqlStr, receiptModel, transaction);
                    if (ReceiptId > 0)
                    {
                        #region 收款核销记录 增加（添加收款）
                        // 收款核销记录 增加（添加收款）
                        WriteOffRecordHelper.AddReceipt(ReceiptId, receiptModel, WriteOffRecordHelper.RecordType.AddReceipt, userSession.UserId, oDapper, transaction);
                        #endregion
                        //生成业务编号
                        GenerateReceiptNo(ReceiptId, oDapper, transaction);
                        // The receivable lines are processed in the same transaction, so a failed
                        // check in SaveAndReviewReceiptModel also undoes the receipt insert.
                        if (receiptModel.WaterList != null && receiptModel.WaterList.Count > 0)
                        {
                            receiptModel.Id = ReceiptId;
                            try
                            {
                                SaveAndReviewReceiptModel(receiptModel, userSession, oDapper, transaction);
                            }
                            catch (Exception exp)
                            {
                                throw exp;
                            }
                        }
                    }
                    // Commits the receipt, its number and all receivable links together.
                    transaction.Commit();//事务提交
                    isSuccess = true;
                }

            }
            catch (Exception exp)
            {
                #region 异常回滚不再执行后面的语句
                throw exp;
                #endregion
            }

            return isSuccess;
        }

        /// <summary>
        /// Links a saved receipt to each receivable in its WaterList inside the caller's
        /// transaction. It first lets WriteOffRecordHelper.ReceiptUsed handle the write-off records
        /// already tied to the receipt. It then reads one snapshot of each receivable's unverified
        /// amount and validates every line against it. Each line gets a T_AR_RECEIVABLE_R row; for
        /// audit status "1" it also gets a write-off record and updates to the receivable and
        /// statement totals. It throws when the receipt id is missing or not positive.
        /// </summary>
        public static bool SaveAndReviewReceiptModel(ReceiptModel receiptModel, UserSession userSession, SqlConnection oDapper, IDbTransaction oDbTransaction)
        {
            var isSuccess = false;
            if(receiptModel == null || receiptModel.Id == null || receiptModel.Id <= 0)
            {
                throw new Exception("请传入收款单信息");
            }
            // 修改收单 清除已关联的核销记录
            WriteOffRecordHelper.ReceiptUsed(receiptModel.Id, receiptModel.WaterList, userSession.UserId, oDapper, oDbTransaction);

            // Receivable ids for the IN list; a null ReceivableId becomes 0.
            var idList = receiptModel.WaterList.Select(s => s.ReceivableId.GetValueOrDefault()).ToList();
            #region 核销前校验
            //核销前，重新计算已核销的金额，然后校验输入的核销金额是否小于等于应收未核销的金额
            string sourceWaybillreceivableSql = string.Format(@"select (tas.FAMOUNT-isnull(b.Amount,0)-isnull(c.WriteoffAmount,0)) UnverifiedAmount,a.FId ReceivableId 
                                            ,a.FNUMBER ReceivableNo from T_AR_RECEIVABLE a 
                                            left join T_AR_STATEMENTRECEIVABLE tas on tas.FRECEIVABLEID = a.FID
                                            left join (select FRECEIVABLEID,sum(isnull(FWRITEOFFAMOUNT,0)) Amount from T_AR_RECEIVABLE_R 
                                            where isnull(FWRITEOFFID,0)=0 group by FRECEIVABLEID) b on a.FId=b.FRECEIVABLEID    --查询应收单关联收款单未核销金额
                                            left join (select FSRCID,sum(isnull(FWRITEOFFAMOUNT,0)) WriteoffAmount from  T_AR_WRITEOFFRECORDS 
											where  FSRCTYPE='{1}' and FDISABLESTATUS=0 group by FSRCID) c on c.FSRCID=a.FID   --查询应收单已核销金额
                                                    where a.FID in ({0})", string.Join(",", idList), WriteOffSrcType.Receivable);

            // Unverified amount is the statement-line amount minus amounts linked through
            // T_AR_RECEIVABLE_R but not yet written off, minus active write-off records; e.g. 1000
            // on the statement, 200 linked but unaudited and 300 written off leave 500. The
            // snapshot is read once, before any line of this call is inserted.
            List<WaybillReceivableModel> sourceWaybillreceivableList = oDapper.Query<WaybillReceivableModel>(sourceWaybillreceivableSql, transaction: oDbTransaction).ToList();
            foreach (var item in receiptModel.WaterList)
            {
                // Matches the line to its snapshot row by receivable id.
                var currentReceiver = sourceWaybillreceivableList.Where(w => w.ReceivableId == item.ReceivableId).FirstOrDefault();
                // Positive balances, and zero balances paid with a positive amount, are capped
                // from above: the line may not exceed the unverified amount, e.g. 500 open with
                // 600 paid throws.
                if (currentReceiver.UnverifiedAmount > 0 || currentReceiver.UnverifiedAmount == 0 && item.Amount > 0)//负金额除外
                {
                    if (currentReceiver.UnverifiedAmount < item.Amount)
                    {
                        throw new Exception(string.Format("应收单{0}未核销金额{1}小于本次核销的金额{2}",
                                       currentReceiver.ReceivableNo, currentReceiver.UnverifiedAmount, item.Amount));
                    }
                }
                else
                {
                    // Negative balances, and zero balances paid with zero or less, are bounded
                    // from below instead, e.g. -50 open allows -30 but rejects -60.
                    if (item.Amount < currentReceiver.UnverifiedAmount)
                    {
                        throw new Exception(string.Format("应收单{0}未核销金额{1}小于本次核销的金额{2}",
                                       currentReceiver.ReceivableNo, currentReceiver.UnverifiedAmount, item.Amount));
                    }
                }
                

                #endregion
                //插入收款与应核对表
                string sqlStr = string.Format(@"insert T_AR_RECEIVABLE_R (FRECEIVABLEID,FRECEIPTID,FWRITEOFFAMOUNT,FCREATERID)
                                                            values (@ReceivableId,@ReceiptId,@Amount,@CreaterId);");
                // The link row starts without a write-off id, so until it is audited its amount
                // counts against the receivable's unverified amount in later checks.
                oDapper.Execute(sqlStr, new { item.ReceivableId, item.Amount, ReceiptId = receiptModel.Id, receiptModel.CreaterId },oDbTransaction);
                var operateType = OperationLogType.SaveReceivable;
                // Audited receipts settle the line immediately; any other receipt only records the
                // link and marks the receivable and its statements with the WaterBill status.
                if (receiptModel.AuditStatus == "1")
                {
                    var writeOffType = WriteOffType.ReceivableReceiptBalance;
                    // With a pay type, the write-off type is the pay type concatenated with the
                    // online-balance suffix; otherwise the receivable-receipt-balance type is
                    // used.
                    if (!string.IsNullOrWhiteSpace(receiptModel.PayType))
                    {
                        writeOffType = receiptModel.PayType + WriteOffType.OnlineBalance;
                    }
                    
                    // Adds one write-off record per line, sequenced by the receipt id and sourced
                    // from the receivable; its identity is then linked back to the
                    // T_AR_RECEIVABLE_R row just inserted.
                    var writeOffId= oDapper.QueryFirstOrDefault<int>(string.Format(@"insert T_AR_WRITEOFFRECORDS(FWRITEOFFSEQ,FCUSTOMERID,FCURRENCYID,FSRCTYPE,FSRCID,FWRITEOFFAMOUNT,
                                                FWRITEOFFTYPE,FCREATERID)
                                                values (@WriteOffSeq,@CustomerId,@CurrencyId,@SrcType,@SrcId,@WriteOffAmount,@WriteOffType,@CreaterId);
                                                    SELECT SCOPE_IDENTITY();"), new { WriteOffSeq = receiptModel.Id, receiptModel.CustomerId,receiptModel.CurrencyId,
                                                        SrcType= WriteOffSrcType.Receivable,SrcId=item.ReceivableId,
                                                        WriteOffAmount=item.Amount, WriteOffType = writeOffType, CreaterId=userSession.UserId }, oDbTransaction);
                    //关联核销记录
                    oDapper.Execute(string.Format(@"update T_AR_RECEIVABLE_R set FWRITEOFFId=@WriteOffId  where FRECEIPTID=@Id and FRECEIVABLEID=@ReceivableId;"),
                        new { Id = receiptModel.Id, ReceivableId = item.ReceivableId, WriteOffId = writeOffId }, oDbTransaction);
                    //同步应收单核销金额
                    sqlStr = string.Format(@"update t1 set FWRITEOFFAMOUNT=isnull(FWRITEOFFAMOUNT,0)+@Amount,
                                                    FWRITEOFFSTATUS=(case when t1.FAMOUNT=isnull(FWRITEOFFAMOUNT,0)+@Amount then @Complete else @Portion end) 
                                                    from T_AR_RECEIVABLE t1 
                                                    where t1.FID=@ReceivableId;
                                                   ");
                    // Adds the line to the receivable's written-off total and sets Complete when
                    // the new total equals FAMOUNT, otherwise Portion; e.g. FAMOUNT 1000 with 400
                    // already written off and 600 now gives Complete.
                    var exeCount = oDapper.Execute(sqlStr, new { ReceivableId = item.ReceivableId
                                    , Complete = WriteOffStatus.Complete
                                   , Portion = WriteOffStatus.Portion
                                    , item.Amount }, oDbTransaction);
                    //同步对账单核销金额
                    sqlStr = string.Format(@" update t1 set FWRITEOFFAMOUNT=isnull(FWRITEOFFAMOUNT,0)+{0},
                                                    FSTATUS=(case when t1.FAMOUNT=isnull(FWRITEOFFAMOUNT,0)+{0} then '{1}' else '{2}' end) 
                                                    from T_AR_STATEMENT t1 left join T_AR_STATEMENTRECEIVABLE t2 on t2.FSTATEMENTID=t1.FID
                                                    where t2.FRECEIVABLEID={3};"
                                                    , item.Amount, WriteOffStatus.Complete, WriteOffStatus.Portion, item.ReceivableId);
                     // Applies the same accumulation and status rule to every statement that holds
                     // this receivable; here the amounts and statuses are embedded in the SQL
                     // text.
                     exeCount = oDapper.Execute(sqlStr, new { ReceivableId = item.ReceivableId
                                    , Complete = WriteOffStatus.Complete
                                   , Portion = WriteOffStatus.Portion
                                    , item.Amount },oDbTransaction);
                    operateType = OperationLogType.SaveAndReviewReceivable;
                    // Runs once per audited line and is passed the whole receipt model.
                    WriteOffDALHelper.AddCustomerStatementByReceipt(userSession, receiptModel, oDapper, oDbTransaction);
                } else
                {
                    //只是添加应核销表，未审核 需要标记账单或应收单已联系
                    oDapper.Execute(string.Format(@"update t1 set FWRITEOFFSTATUS=@WaterBill
                                                     from T_AR_RECEIVABLE t1 where t1.FID=@ReceivableId;
                                                    update t1 set FSTATUS=@WaterBill 
                                                    from T_AR_STATEMENT t1 left join T_AR_STATEMENTRECEIVABLE t2 on t2.FSTATEMENTID=t1.FID
                                                    where t2.FRECEIVABLEID=@ReceivableId;"), new { ReceivableId = item.ReceivableId
                                    , WaterBill = WriteOffStatus.WaterBill
                                    , item.Amount }, oDbTransaction);
                }

                // Logs every line, audited or not, with the operation type chosen above and the
                // line serialized as JSON.
                CommonDALHelper.WriteOperateLog(new OperationLogModel()
                {
                    UserId = userSession.UserId,
                    BillId = item.ReceivableId,
                    TableName = DBTableName.WAYBILL,
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = operateType,
                    Contents = string.Format("{0}{1}关联应收单{2}", operateType, receiptModel.Id, item.ReceivableId),
                    JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(item)
                }, oDapper, oDbTransaction);
            }
            return isSuccess;
        }

        /// <summary>
        /// 生成业务编号
        /// </summary>
        /// <returns></returns>
        private static void GenerateReceiptNo(long ReceiptId, SqlConnection oDapper, IDbTransaction oDbTransaction)
        {
            //格式为SK开头
            var NoStr = "SK" + ReceiptId.ToString().PadLeft(5, '0');

            //重新生成收款编号
            string sqlStr = string.Format(@"update T_AR_RECEIPT set FNUMBER='{0}' where FId={1}", NoStr, ReceiptId);
            // The receipt number is "SK" plus the id left-padded with zeros to five digits, e.g.
            // 42 gives SK00042; longer ids are not cut, so 123456 gives SK123456.
            try
            {
                oDapper.Execute(sqlStr, null, oDbTransaction);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion 
    }
}
