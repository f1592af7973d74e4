/*
 * Keeps bank-account statement rows and account balances in step with recharge receipts, and reads
 * receipts together with the payments written off against them. AddReceiptAccountStatement runs on
 * a receipt's audit status: auditing adds a statement through AddBankAccountStatement, and
 * reversing finds the receipt's latest statement and reverses it through
 * DeleteBankAccountStatement. Both helpers read the current FBalance, work out the new running
 * balance, write a statement row and then write the balance back. All of this runs on the caller's
 * connection and transaction, so a thrown exception lets the caller roll every step back together.
 * QueryReceiptPayment builds a WHERE clause from the search model, then either returns count SQL
 * as text or runs the list query and attaches each receipt's written-off payments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using Dapper;
using MIROVIA.Services.LY.Model.Payment;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ServersPaymentDALHelper
    {
        /// <summary>
        /// 添加收款充值记录账户流水
        /// </summary>
        static private void AddReceiptAccountStatement(UserSession userSession, PaymentReceiptModel receiptModel, SqlConnection oDapper, IDbTransaction odbTransaction)
        {
            // Only sessions whose login company is one of two fixed names write account
            // statements; every other session returns at once with no database work.
            if (userSession.LoginCompany != "大猫" && userSession.LoginCompany != "正奇")
            {
                return;
            }
            //充值，增加账号流水。
            if (receiptModel != null && receiptModel.AccountId != null && receiptModel.AccountId > 0 && !string.IsNullOrWhiteSpace(receiptModel.AuditStatus) && receiptModel.Id != null && receiptModel.Id > 0)
            {
                //反审核，删除账户流水
                if (receiptModel.AuditStatus == "0")
                {
                    // Any AuditStatus other than "0" or "1" does nothing, and so does a model with
                    // a missing or non-positive AccountId or Id.
                    long accountStatementId = 0;
                    string sqlStr = string.Format(@"select MAX(FId) Id from  T_AR_ACCOUNTSTATEMENT where FRECEIPTID=@ReceiptId  ;");

                    // MAX(FId) picks the newest statement linked to this receipt, so repeated
                    // audit/reverse cycles reverse the latest one; with no match MAX gives NULL
                    // and the result stays 0.
                    accountStatementId = oDapper.QueryFirstOrDefault<long>(sqlStr, new { ReceiptId = receiptModel.Id }, odbTransaction);
                    logger.Info("反审核充值记录后，删除账户流水记录。充值记录参数：" + Newtonsoft.Json.JsonConvert.SerializeObject(receiptModel) + "查询到的账号流水Id:" + accountStatementId);
                    // A zero id means no statement was ever added for this receipt, so there is
                    // nothing to reverse.
                    if (accountStatementId > 0)
                    {
                        BatchOperateById batchOperateById = new BatchOperateById();
                        batchOperateById.IdCollection = new List<string>();
                        batchOperateById.IdCollection.Add(accountStatementId.ToString());
                        //反充值审核记录为1
                        batchOperateById.IsPrintExpress=1;
                        // IsPrintExpress = 1 makes DeleteBankAccountStatement relabel its
                        // compensating row with the receipt-reversal support type; the boolean
                        // result is not checked, and failures surface as exceptions.
                        bool b = DeleteBankAccountStatement(batchOperateById, oDapper, odbTransaction);
                    }
                }
                else if (receiptModel.AuditStatus == "1")//添加
                {
                    //充值，增加账号流水。
                    SupportInfoModel supportModel = CommonCache.GetSupportInfoBySupportInfoNumber("KHCZ");
                    // With no support-info entry for that number, auditing quietly adds no
                    // statement.
                    if (supportModel != null)
                    {


                        // RechargeAmount, not Amount, is what moves the balance; ReceiptId ties
                        // the row to the receipt so a later reversal can find it with MAX(FId).
                        BankAccountStatementModel accountStatementModel = new BankAccountStatementModel()
                        {
                            AccountId = receiptModel.AccountId,
                            CompanyId = receiptModel.CompanyId.ToString(),
                            Amount = receiptModel.RechargeAmount,
                            StatementId = supportModel.Id,
                            ReceiptId = receiptModel.Id,
                            Remarks = "服务充值审核添加",
                        };
                        // The success log is written only when the insert affected a row;
                        // AddBankAccountStatement has already updated the balance by then.
                        bool b = AddBankAccountStatement(accountStatementModel, oDapper, odbTransaction);
                        if (b)
                        {
                            logger.Info("审核充值记录后，添加账户流水记录。参数：" + Newtonsoft.Json.JsonConvert.SerializeObject(receiptModel));

                        }

                    }
                }
            }
        }

        /// <summary>
        /// 删除银行账户流水
        /// </summary>
        private static bool DeleteBankAccountStatement(BatchOperateById batchOperateById, SqlConnection oDapper, IDbTransaction odbTransaction)
        {
            // Reverses one statement by flagging it deleted and inserting a compensating row,
            // adjusting the account balance first; every error is rethrown so the caller's
            // transaction can roll back.
            bool result = false;
            try
            {
                if (batchOperateById is null || (batchOperateById.IdCollection is null) || batchOperateById.IdCollection.Count==0)
                {
                    throw new Exception("传入参数不对！");
                }
                // Exactly one id is accepted; only IdCollection[0] is read further down.
                if (batchOperateById != null && batchOperateById.IdCollection != null && batchOperateById.IdCollection.Count>1)
                {
                    throw new Exception("传入参数不对,不支持多条删除！");
                }


                // The view filter means a reconciled or already deleted statement yields null and
                // raises the exception below.
                string sql = string.Format($@"select Id,AccountName,AccountId,CreateDate,StatementId,AssociatedNumber,PayDate,Amount,StatementName
                                                   ,CurrencyName,CurrencyId,CompanyName,CompanyId,isnull(ReceiptId,'0') ReceiptId,Remarks,Balance from V_BD_AccountStatement
                                                    where Id=@Id and isnull(IsReconcile,0)=0 and isnull(IsDelete,0)=0 ");
                var bankAccountModel = oDapper.QueryFirstOrDefault<BankAccountStatementModel>(sql, new { Id = batchOperateById.IdCollection[0] }, odbTransaction);
                if (bankAccountModel == null)
                {
                    throw new Exception("银行流水记录已对账或已删除。");
                }
                // A missing account or NULL balance is treated as 0 by the check further down.
                sql = "select FBalance Balance from T_BD_BankAccount where FID=@AccountId";
                decimal? curBalance = oDapper.QueryFirstOrDefault<decimal?>(sql, new { AccountId = bankAccountModel.AccountId }, odbTransaction);
                // IsDefault on the statement's support type decides direction: "1" is handled as
                // an expense, anything else as income.
                var supportInfoModel = CommonCache.GetSupportInfoById(Convert.ToInt64(bankAccountModel.StatementId));
                if (curBalance == null)
                {
                    curBalance = 0;
                }
                string remarks = "";
                long newStatementId = 0;
                var transactionType = "0";
                var newTransactionType = "0";

                // Removing an expense gives its money back: with a balance of 500 and an expense
                // of 120, the new balance is 620.
                if (supportInfoModel.IsDefault == "1")//如果是支出流水(IsDefault=1)，那么需要增加一条收入流水。
                {
                    //支出流水=》 可以删除，删除则增加一笔充值流水记录。备注是：删除支出流水增加一笔收入流水
                    remarks = "删除支出流水增加一笔收入流水";
                    supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("DES");
                    newStatementId = Convert.ToInt64(supportInfoModel.Id);
                    newTransactionType = "2";//收支类型(0.支出,1.支出的负数值,2.收入)

                    //重新计算余额
                    bankAccountModel.Balance = curBalance + Convert.ToDecimal(bankAccountModel.Amount);
                }
                else
                {
                    //收入流水=》可以删除，删除则增加一笔支出流水记录。备注是：删除收入流水
                    //支出流水不能大于账户余额。
                    if (curBalance < bankAccountModel.Amount)
                    {
                        // Removing income takes its money back out, so the balance must cover it:
                        // with a balance of 100 and income of 120, this throws; with 300 the new
                        // balance is 180.
                        throw new Exception($"当前账户余额为{curBalance},已有支出项使用所选充值。");
                    }

                    // transactionType "1" is stored on the compensating row to mark an
                    // expense-side entry, following the column note in the expense branch.
                    remarks = "删除收入流水增加一笔支出流水";
                    supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("DRJ");
                    newTransactionType = "2";
                    newStatementId = Convert.ToInt64(supportInfoModel.Id);
                    transactionType = "1";
                    //重新计算余额
                    bankAccountModel.Balance = curBalance - Convert.ToDecimal(bankAccountModel.Amount);
                }

                //修改账户金额
                sql = string.Format($@"update T_BD_BankAccount set FBalance=@Balance where FID=@AccountId");
                // The balance is written before the soft delete and the insert; if either later
                // step throws, only a transaction rollback undoes it.
                int num = oDapper.Execute(sql, new { Balance = bankAccountModel.Balance, AccountId = bankAccountModel.AccountId }, odbTransaction);

                //删除流水记录
                sql = string.Format($@"update T_AR_ACCOUNTSTATEMENT set FISDELETE='1' where FID in @Ids and isnull(FRECEIPTID,0)<=0 ;");

                //充值记录反审核 增加支出流水记录
                if (batchOperateById.IsPrintExpress == 1)
                {
                    //充值记录反审核
                    remarks = "反核销充值记录增加一笔支出流水";
                    // This override changes only the remarks, support type and transaction type of
                    // the compensating row; the balance has already been worked out by the branch
                    // above.
                    supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("NKHCZ");
                    newStatementId = Convert.ToInt64(supportInfoModel.Id);
                    newTransactionType = "2";
                    transactionType = "1";
                }

                // The FRECEIPTID filter flags only statements without a positive receipt link; the
                // compensating row below is inserted either way.
                num = oDapper.Execute(sql, new { Ids = batchOperateById.IdCollection }, odbTransaction);

                //重新增加一条流水记录。
                sql = @" insert T_AR_ACCOUNTSTATEMENT(FACCOUNTID,FSTATEMENTID,FAMOUNT,FTRANSACTIONTYPE,FCOMPANYID,FBALANCE,FREMARKS,FISDELETE,FReceiptId) 
                                            values(@AccountId,@StatementId,@Amount,@TransactionType,@CompanyId,@Balance,@Remarks,@IsDelete,@ReceiptId)";

                // The compensating row copies the original amount, company and receipt id and
                // records the recalculated balance as its running balance.
                num = oDapper.Execute(sql, new
                {
                    AccountId = bankAccountModel.AccountId,
                    StatementId = newStatementId,
                    Amount = bankAccountModel.Amount,
                    TransactionType = transactionType,
                    CompanyId = bankAccountModel.CompanyId,
                    Balance = bankAccountModel.Balance,
                    Remarks = remarks,
                    IsDelete = newTransactionType,
                    ReceiptId = bankAccountModel.ReceiptId
                }, odbTransaction);
               
                // The result depends only on the insert; the balance update and soft-delete counts
                // are not checked.
                result = num > 0;
            }
            catch (Exception er)
            {
                // Rethrowing hands any validation or SQL failure straight to the caller so the
                // shared transaction is not committed.
                throw er;
            }
            return result;
        }

        /// <summary>
        /// 添加银行账户流水
        /// </summary>
        static private bool AddBankAccountStatement(BankAccountStatementModel accountStatementModel, SqlConnection oDapper, IDbTransaction odbTransaction)
        {
            bool result = false;
            try
            {
                // Adds one statement row and moves the account balance by its amount, on the
                // caller's transaction; it returns false only when the insert affects no rows.
                if (accountStatementModel == null) throw new Exception("插入内容不能为空！");

                if (accountStatementModel.AccountId == null || accountStatementModel.AccountId <= 0)
                {
                    throw new Exception("请选择银行账户！");
                }

                // StatementId selects the support-info entry whose IsDefault flag decides whether
                // the amount is added or subtracted.
                if (accountStatementModel.StatementId == null || accountStatementModel.StatementId <= 0)
                {
                    throw new Exception("请选择流水类型！");
                }
                //判断是否需要修改银行余额
                string sql = "select FBalance Balance from T_BD_BankAccount where FID=@AccountId";
                // Reading the balance inside the same transaction makes the check and the later
                // write see one consistent value for this unit of work.
                decimal? curBalance = oDapper.QueryFirstOrDefault<decimal?>(sql, new { AccountId = accountStatementModel.AccountId }, odbTransaction);
                var supportInfoModel = CommonCache.GetSupportInfoById(Convert.ToInt64(accountStatementModel.StatementId));
                if (curBalance == null)
                {
                    curBalance = 0;
                }

                // An expense may not overdraw: with a balance of 150, an expense of 200 throws,
                // while income of 200 would give 350.
                if (supportInfoModel.IsDefault == "1")
                {
                    if (curBalance < accountStatementModel.Amount)
                    {
                        throw new Exception($"当前账户余额为{curBalance}，不够支出{accountStatementModel.Amount}");
                    }
                    //支出
                    accountStatementModel.Balance = curBalance - Convert.ToDecimal(accountStatementModel.Amount);
                }
                else
                {
                    //收入
                    accountStatementModel.Balance = curBalance + Convert.ToDecimal(accountStatementModel.Amount);
                }

                // The column and value lists are generated from the model's populated properties,
                // so Balance set just above is inserted as the row's running balance.
                SearchFormateModel modelCondition = CommonFunctionHelper.GetSearchFormate(accountStatementModel);
                if (modelCondition == null) throw new Exception("插入内容不能为空！");

                sql = $@"insert T_AR_ACCOUNTSTATEMENT {modelCondition.InsertField}
                                                                values {modelCondition.InsertValue};";

                // The whole model is passed as parameters, so the generated value list binds by
                // property name.
                int num = oDapper.Execute(sql, accountStatementModel, odbTransaction);

                result = num > 0;

                //更新账户金额
                if (result)
                {

                    // The account balance changes only after a successful insert, so it always
                    // matches the newest statement row.
                    sql = string.Format($@"update T_BD_BankAccount set FBalance=@Balance where FID=@AccountId");
                    num = oDapper.Execute(sql, new { Balance = accountStatementModel.Balance, AccountId = accountStatementModel.AccountId }, odbTransaction);
                }

            }
            catch (Exception er)
            {
                throw er;
            }
            return result;
        }


        /// <summary>
        /// Formats a value as an N-prefixed SQL Unicode literal with single quotes doubled, for
        /// example O'Neil becomes N'O''Neil', and a null becomes the bare word NULL.
        /// </summary>
        private static string ToSqlStringLiteral(string value)
        {
            return value == null ? "NULL" : "N'" + value.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Lists the payments linked to one receipt through T_AR_PAYMENT_R, with statement,
        /// currency, waybill, container and write-off details for each link.
        /// </summary>
        private static List<PaymentWaterListModel> GetReceiptWaterList(long Id, SqlConnection oDapper, IDbTransaction oDbTransaction = null)
        {
            // When the linked statement's FISORIGINAL is 'R', the currency columns come from the
            // statement, otherwise from the payment; UnverifiedAmount is the statement-payment
            // amount minus the summed write-offs that are not disabled, with NULLs counted as 0
            // (for example 1000 - 400 = 600).
            string sqlStr = string.Format($@"SELECT
                                              a.FPAYMENTID AS PaymentId,
                                              a.FRECEIPTID AS ReceiptId,
                                              a.FWRITEOFFAMOUNT AS CurrentVerificationAmount,
                                              ( CASE WHEN d.FISORIGINAL= 'R' THEN bc_bill.FNAME ELSE f.FNAME END ) CurrencyName,
                                              ( CASE WHEN d.FISORIGINAL= 'R' THEN bc_bill.FNUMBER ELSE f.FNUMBER END ) CurrencyNumber,
                                              ( CASE WHEN d.FISORIGINAL= 'R' THEN bc_bill.FSysmBOL ELSE f.FSysmBOL END ) SysmBOL,
                                              ( CASE WHEN d.FISORIGINAL= 'R' THEN d.FCURRENCYID ELSE b.FCURRENCYID END ) CurrencyId,
                                              g.FNAME ExpenseTypeName,
                                              b.FExpenseTypeId,
                                              b.FNUMBER PaymentNo,
                                              d.FNUMBER StatementNumber,
                                              d.FId StatementId,
                                              b.FWriteoffStatus WriteoffStatus,
                                              c.FAMOUNT Amount,
                                              e.FNUMBER Number,
                                             -- ( CASE WHEN isnull( sczg.FInsideNO, '' ) = '' THEN sc.FInsideNO ELSE sczg.FInsideNO END ) InsideNO,
                                                sczg.FInsideNO  InsideNO,
                                             -- CONVERT ( nvarchar, ( CASE WHEN isnull( sczg.FLoadingDate, '' ) = '' THEN sc.FLoadingDate ELSE sczg.FLoadingDate END ), 23 ) LoadingDate,
                                                sczg.FLoadingDate  LoadingDate,
                                              j.FWRITEOFFAMOUNT WriteoffAmount ,
                                              ( isnull( c.FAMOUNT, 0 ) - isnull( j.FWRITEOFFAMOUNT, 0 ) ) UnverifiedAmount 
                                            FROM
                                              T_AR_PAYMENT_R a
                                              LEFT JOIN T_AR_PAYMENT b ON b.FID= a.FPAYMENTID
                                              LEFT JOIN T_AR_STATEMENT_PAYMENT c ON c.FPAYMENTID= a.FPAYMENTID
                                              LEFT JOIN T_AR_SERVICE_STATEMENT d ON d.FID= c.FSTATEMENTID
                                              LEFT JOIN T_BD_CURRENCY bc_bill ON d.FCURRENCYID = bc_bill.FID
                                              LEFT JOIN T_BD_CURRENCY f ON b.FCURRENCYID = f.FID
                                              LEFT JOIN T_SAL_WAYBILL e ON e.FId= b.FWAYBILLId
                                              LEFT JOIN T_BD_SUPPORTINFO g ON b.FExpenseTypeId= g.FID
                                              LEFT JOIN T_SAL_CONTAINER sczg ON sczg.FID= b.FCONTAINERID
                                              --LEFT JOIN T_SAL_CONTAINER_W scw ON scw.FWAYBILLID= e.FID
                                              ---LEFT JOIN T_SAL_CONTAINER sc ON sc.FID= scw.FCONTAINERID 
                                              LEFT JOIN ( SELECT FSRCID, SUM ( isnull( FWRITEOFFAMOUNT, 0 ) ) FWRITEOFFAMOUNT FROM T_AR_PAYMENT_WRITEOFFRECORDS WHERE FSRCTYPE = '应付单' AND FDISABLESTATUS = 0 GROUP BY FSRCID ) j ON j.FSRCID= b.FId 
                                                where  a.FRECEIPTID=@Id;");

            // The optional transaction is passed through so the query can take part in a caller's
            // unit of work; buffered results let the connection be reused at once.
            return oDapper.Query<PaymentWaterListModel>(sqlStr, new { Id = Id }, oDbTransaction, true).ToList();
        }

        //收款充值
        public static List<PaymentReceiptModel> QueryReceiptPayment(UserSession userSession,PaymentReceiptModel receiptModel)
        {
            // Returns matching receipts, or, when platform is "count", one model whose platform
            // field holds count SQL text; note that StatementId and Keywords on the passed model
            // are changed in place.
            List<PaymentReceiptModel> datas = new List<PaymentReceiptModel>();
            try
            {
                // Starting with "1=1" lets every later condition be appended uniformly with a
                // leading "and".
                string sqlStr = " 1=1 ";

                // A statement filter keeps only receipts linked, through their payments, to that
                // statement.
                if (receiptModel.StatementId > 0)
                {
                    sqlStr += string.Format(@"and t1.FId in (select FRECEIPTID from T_AR_PAYMENT_R a left join T_AR_STATEMENT_PAYMENT b 
                                        on a.FPAYMENTID=b.FPAYMENTID where FSTATEMENTID='{0}')", receiptModel.StatementId);
                    // StatementId is cleared before the model goes to GetSearchFormate and is
                    // later bound as query parameters.
                    receiptModel.StatementId = null;
                }

                //公共模型 查询条件动态生成
                SearchFormateModel modelCondition = CommonFunctionHelper.GetSearchFormate(receiptModel);
                // When a primary key is present, only the Id match is used and the generated query
                // fields are ignored.
                if (!string.IsNullOrWhiteSpace(modelCondition.PKField))
                {
                    sqlStr += string.Format(" and t1.FId=@Id");//返回主键 查询单个实体

                }
                else if (!string.IsNullOrWhiteSpace(modelCondition.QueryField))
                    sqlStr += " and " + modelCondition.QueryField;//查询条件
                //关键字
                if (!string.IsNullOrWhiteSpace(receiptModel.Keywords))
                {
                    // Keywords is rewritten in place to a LIKE pattern, so " abc " becomes
                    // "%abc%", which the condition added by GetKeywordsSearchCondition then binds
                    // from the model.
                    receiptModel.Keywords = receiptModel.Keywords.Trim();
                    receiptModel.Keywords = string.Format("%{0}%", receiptModel.Keywords);

                    string contactsr = CommonFunctionDALHelper.GetKeywordsSearchCondition(receiptModel.FormNO, ref sqlStr);
                }
                if (!string.IsNullOrWhiteSpace(receiptModel.BegEndDate))
                {
                    // BegEndDate must contain the " - " separator; without it, days[1] throws and
                    // the error is rethrown. Both ends are inclusive by day.
                    string[] days = receiptModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    sqlStr += string.Format(" and DATEDIFF(dd,t1.FPAIDDATE,'{0}')<=0 and DATEDIFF(dd,t1.FPAIDDATE,'{1}')>=0 ", days[0].Replace("'", "''"), days[1].Replace("'", "''"));
                }
                // AllCompany is inserted as-is into an IN list, limiting results to the session's
                // companies.
                if (userSession != null && userSession.AllCompany != null)
                {
                    sqlStr += string.Format(" and t1.FCOMPANYID in ({0}) ", userSession.AllCompany);
                }
                //流程状态
                CommonFunctionDALHelper.GetDefaultProcessStatus(receiptModel.FormNO, ref sqlStr);

                // In count mode no query runs here; the SQL is returned to the caller to execute.
                if (receiptModel.platform == "count")
                {
                    // The count SQL cannot carry bound parameters, so the two status placeholders
                    // below are replaced with literal values.
                    PaymentReceiptModel tmpPaymentReceiptModel = new PaymentReceiptModel();
                    //统计各个状态的工单数
                    tmpPaymentReceiptModel.platform = $@"select '{(receiptModel.FormNO ?? "").Replace("'", "''")}' as FormNumber, count(1) as CountStatus from T_AR_PAYMENT_RECEIPT t1 
                                                      LEFT JOIN T_BD_CURRENCY t3 ON t1.FCURRENCYID= t3.FID
                                                      LEFT JOIN T_BD_SERVERS t2 ON t1.FSERVERSID= t2.FId
                                                      LEFT JOIN T_BD_COMPANY t5 ON t1.FCOMPANYID= t5.FID
                                                      LEFT JOIN T_BD_BANKACCOUNT t7 ON t1.FACCOUNTID= t7.FID
                                                      LEFT JOIN T_BD_CURRENCY t8 ON t1.FRECHARGECURRENCYID= t8.FID
                                                        where {sqlStr} ";
                    // A null status becomes the bare word NULL in the returned SQL text.
                    tmpPaymentReceiptModel.platform = tmpPaymentReceiptModel.platform.Replace("@CancelStatus", ToSqlStringLiteral(receiptModel.CancelStatus));
                    tmpPaymentReceiptModel.platform = tmpPaymentReceiptModel.platform.Replace("@AuditStatus", ToSqlStringLiteral(receiptModel.AuditStatus));
                    datas.Add(tmpPaymentReceiptModel);

                    return datas;
                }

                // The connection is not opened explicitly; Dapper opens and closes it around each
                // call, including the nested water-list queries.
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // WriteoffAmount sums every T_AR_PAYMENT_R link for the receipt, and
                    // UnverifiedAmount is the receipt amount minus it, for example 800 - 300 =
                    // 500.
                    sqlStr = $@"SELECT
                                                      t1.FID AS Id,
                                                      t1.FSERVERSID AS ServersId,
                                                      t2.FNUMBER AS ServersNumber,
                                                      t2.FNAME AS ServersName,
                                                      t1.FCURRENCYID AS CurrencyId,
                                                      t3.FNAME AS CurrencyName,
                                                      t3.FSYSMBOL AS SysmBOL,
                                                      t1.FAMOUNT AS Amount,
                                                      t1.FNUMBER AS Number,
                                                      t1.FFILENAME AS FileName,
                                                      t1.FREMARKS AS Remarks,
                                                      t1.FSTATUS AS Status,
                                                      t1.FCANCELSTATUS AS CancelStatus,
                                                      staff.FNAME AS CreaterName,
                                                      CONVERT ( nvarchar, t1.FPAIDDATE, 20 ) AS PaidDate,
                                                      isnull( t1.FAUDITSTATUS, '0' ) AS AuditStatus,
                                                      t1.FCOMPANYID AS CompanyId,
                                                      t5.FCOMPANYNAME AS CompanyName,
                                                      t7.FBANKNAME AS AccountName,
                                                      t1.FACCOUNTID AS AccountId,
                                                      t1.FRECHARGECURRENCYID RechargeCurrencyId,
                                                      t1.FRECHARGEAMOUNT RechargeAmount,
                                                      t1.FEXCHANGERATE ExchangeRate,
                                                      t8.FNAME RechargeCurrencyName ,
                                                      c.WriteoffAmount
                                                      ,
                                                      ( isnull( t1.FAMOUNT, 0 ) - isnull( c.WriteoffAmount, 0 ) ) UnverifiedAmount 
                                                    FROM
                                                      T_AR_PAYMENT_RECEIPT t1
                                                      LEFT JOIN T_BD_CURRENCY t3 ON t1.FCURRENCYID= t3.FID
                                                      LEFT JOIN T_BD_SERVERS t2 ON t1.FSERVERSID= t2.FId
                                                      LEFT JOIN T_BD_STAFF staff ON t1.FCREATERID= staff.FID
                                                      LEFT JOIN T_BD_COMPANY t5 ON t1.FCOMPANYID= t5.FID
                                                      LEFT JOIN T_BD_BANKACCOUNT t7 ON t1.FACCOUNTID= t7.FID
                                                      LEFT JOIN T_BD_CURRENCY t8 ON t1.FRECHARGECURRENCYID= t8.FID
                                                      LEFT JOIN ( SELECT SUM ( FWRITEOFFAMOUNT ) WriteoffAmount, FReceiptId ReceiptId FROM T_AR_PAYMENT_R GROUP BY fReceiptId ) c ON c.ReceiptId= t1.FId 
                                                    WHERE
                                                      {sqlStr}
                                                    ORDER BY
                                                      t1.FId  DESC;";

                    // The model itself supplies the parameters, so @Id, the status values and the
                    // keyword pattern bind from its properties.
                    datas = oDapper.Query<PaymentReceiptModel>(sqlStr, receiptModel, null, true).ToList();

                    if (datas != null && datas.Count > 0)
                    {
                        foreach (var item in datas)
                        {
                            // This runs one extra query per returned receipt, on the same
                            // connection and with no transaction.
                            item.PaymentWaterList = GetReceiptWaterList(StringHelper.ToLong(item.Id), oDapper);
                            if (item.PaymentWaterList != null && item.PaymentWaterList.Count > 0)
                            {
                                // WaterList keeps only the payment id, the receipt id and the
                                // amount written off by this link.
                                item.WaterList = item.PaymentWaterList.Select(water => new P_WaterListModel()
                                {
                                    PaymentId = water.PaymentId,
                                    ReceiptId = water.ReceiptId,
                                    Amount = water.CurrentVerificationAmount,
                                }).ToList();
                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
                // Errors are rethrown unchanged, so callers see the original exception type and
                // message.
                throw er;
            }
            return datas;
        }
    }
}
