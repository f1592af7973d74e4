/*
 * Data access for bank account statement rows (T_AR_ACCOUNTSTATEMENT, read through the
 * V_BD_AccountStatement view) and for receipts that can be written off against receivables. It
 * covers adding, editing, cancelling reconciliation, deleting and querying statement rows, and
 * listing receipts together with their receivable links. Each public method opens its own
 * SqlConnection from ConfigHelper. The add and single-delete entry points open a transaction and
 * hand the connection and transaction to an overload, which does the work and can be reused inside
 * a caller's transaction. Query filters are built as SQL text in a whereStr string. Values that
 * must be bound are then supplied by passing the input model itself to Dapper as the parameter
 * object.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ReceiptDALHelper
    {

        /// <summary>
        /// 新增一笔银行流水
        /// </summary>
        /// <param name="accountStatementModel"></param>
        /// <returns></returns>
        public static bool AddBankAccountStatement(BankAccountStatementModel accountStatementModel)
        {
            // Stays false unless the overload reports success, and only a true result leads to a
            // commit.
            bool result = false;
            IDbTransaction odbTransaction = null;
            try
            {
                using (var oDapper = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed)
                        oDapper.Open();
                    // The transaction is opened here so that every statement run by the overload
                    // commits or is discarded together.
                    odbTransaction = oDapper.BeginTransaction();

                    // The transaction-aware overload does all the work; this wrapper only adds
                    // connection and transaction handling around it.
                    result = AddBankAccountStatement(accountStatementModel, oDapper, odbTransaction);

                    // On a false result the transaction is never committed, so nothing the
                    // overload wrote is kept once the connection is disposed.
                    if (result)
                    {
                        odbTransaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the connection or the overload pass to the caller unchanged in
                // type and message, and the transaction is not committed.
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 修改一笔银行流水
        /// </summary>
        /// <param name="accountStatementModel"></param>
        /// <returns></returns>
        public static bool ModifyBankAccountStatement(BankAccountStatementModel accountStatementModel)
        {
            bool result = false;
            try
            {
                // Input checks run before any connection is opened. Null AccountId, StatementId or
                // Amount fail the same way as zero, and a negative Amount is allowed.
                if (accountStatementModel == null)
                {
                    throw new Exception("插入内容不能为空！");
                }
                if (accountStatementModel.AccountId == null || accountStatementModel.AccountId <= 0)
                {
                    throw new Exception("请选择银行账户！");
                }
                if (accountStatementModel.StatementId == null || accountStatementModel.StatementId <= 0)
                {
                    throw new Exception("请选择流水类型！");
                }
                if (accountStatementModel.Amount == null || accountStatementModel.Amount == 0)
                {
                    throw new Exception("请输入金额！");
                }
                // GetSearchFormate turns the model into SQL fragments. Its UpdateField becomes the
                // SET list and its PKField becomes the WHERE clause of the update below.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(accountStatementModel);
                if (searchFormateModel == null)
                    throw new Exception("更新内容不能为空！");

                // Without a key condition the update would have no WHERE clause and would touch
                // every row.
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                    throw new Exception("更新时不能没有主键！");

                using (var oDapper = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Edits are blocked only when the row is both reconciled (IsReconcile > 0) and
                    // linked to a receipt (ReceiptId > 0). A row that is reconciled but has no
                    // receipt still passes this check.
                    string sqlWhere = $@"select Id,AccountName,AccountId,CreateDate,StatementId,AssociatedNumber,PayDate,Amount,StatementName
                                                   ,CurrencyName,CurrencyId,CompanyName,CompanyId,isnull(ReceiptId,'0') ReceiptId,Remarks,Balance from V_BD_AccountStatement
                                                    where Id=@Id and isnull(IsReconcile,0)>0 and isnull(ReceiptId,0)>0";
                    BankAccountStatementModel vDBAccountStatementModel = oDapper.QueryFirstOrDefault<BankAccountStatementModel>(sqlWhere, new { Id = accountStatementModel.Id });
                    if (vDBAccountStatementModel != null)
                    {
                        throw new Exception("银行流水记录已对账。");
                    }

                    // The fragments from GetSearchFormate are spliced into the statement as text.
                    // Their parameter names are bound from accountStatementModel, which is passed
                    // as the parameter object.
                    sqlWhere = $@"Update T_AR_ACCOUNTSTATEMENT set {searchFormateModel.UpdateField}
                                                                where  {searchFormateModel.PKField};";
                    var tsql1 = oDapper.Execute(sqlWhere, accountStatementModel);
                    // True when at least one row was updated. If the key matches nothing, the
                    // result is false and no exception is raised.
                    result = (tsql1 > 0) ? true : false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 取消对账
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="batchOperateById"></param>
        /// <returns></returns>
        public static bool CancelReconciliation(UserSession userSession, BatchOperateById batchOperateById)
        {
            bool result = false;
            try
            {
                using (var oDapper = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Dapper expands "in @Ids" into one parameter per element of IdCollection.
                    string sqlWhere = $@"select FID as Id,FISRECONCILE Status from T_AR_ACCOUNTSTATEMENT where FId in @Ids;";
                    List<BankAccountStatementModel> bankAccountStatementModelList = oDapper.Query<BankAccountStatementModel>(sqlWhere
                        , new { Ids = batchOperateById.IdCollection }).ToList();
                    if (bankAccountStatementModelList == null || bankAccountStatementModelList.Count < 0)
                    {
                        throw new Exception("选择的银行流水记录不存在");
                    }

                    // Status and IdCollection are read from batchOperateById, so the caller
                    // decides the new FISRECONCILE value. The modifier id is written into the SQL
                    // text and the modify date comes from the server clock.
                    sqlWhere = $@"Update T_AR_ACCOUNTSTATEMENT set FISRECONCILE=@Status
                                                                ,FMODIFIERID={userSession.UserId},FMODIFYDATE=getdate()
                                                                where  FID in @IdCollection;";
                    var tsql1 = oDapper.Execute(sqlWhere, batchOperateById);
                    // True if any of the listed rows was updated, even when only some of the ids
                    // exist.
                    result = (tsql1 > 0) ? true : false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        public static bool BatchDeleteBankAccountStatement(BatchOperateById batchOperateById)
        {
            bool result = false;
            try
            {
                // A null object, a null list or an empty list is rejected before any database
                // work.
                if (batchOperateById == null || batchOperateById.IdCollection == null || batchOperateById.IdCollection.Count == 0)
                {
                    throw new Exception("传入参数不对！");
                }
                
                using (var oDapper = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // This is a physical delete, and it only removes rows with no linked receipt
                    // (FRECEIPTID null or <= 0). Linked ids in the batch are skipped silently.
                    string sqlWhere = $@"delete T_AR_ACCOUNTSTATEMENT where FID in @Ids and isnull(FRECEIPTID,0)<=0 ;";
                    var tsql1 = oDapper.Execute(sqlWhere, new { Ids = batchOperateById.IdCollection });
                    // True if at least one row was deleted. If every id was linked to a receipt,
                    // the result is false.
                    result = (tsql1 > 0) ? true : false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Runs the single-row delete below inside its own transaction and commits only when it
        /// reports success. The balance update, the soft delete and the reversal insert are kept or
        /// discarded together.
        /// </summary>
        public static bool DeleteBankAccountStatement(BatchOperateById batchOperateById)
        {
            bool result = false;
            IDbTransaction odbTransaction = null;
            try
            {
                using (var oDapper = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed)
                        oDapper.Open();
                    odbTransaction = oDapper.BeginTransaction();

                    result = DeleteBankAccountStatement(batchOperateById, oDapper, odbTransaction);

                    if (result)
                    {
                        odbTransaction.Commit();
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
        /// Deletes one statement row without removing it. It marks the original as deleted, moves
        /// the bank account balance back by the row's amount, and inserts a reversing row
        /// (FISDELETE '2') that carries the new balance. It expects an open connection and a
        /// transaction from the caller.
        /// </summary>
        public static bool DeleteBankAccountStatement(BatchOperateById batchOperateById, System.Data.SqlClient.SqlConnection oDapper, IDbTransaction odbTransaction)
        {
            bool result = false;
            try
            {
                if (batchOperateById == null || batchOperateById.IdCollection == null || batchOperateById.IdCollection.Count == 0)
                {
                    throw new Exception("传入参数不对！");
                }
                // Exactly one id is accepted. Only IdCollection[0] is loaded and checked, and the
                // balance is reversed once.
                if (batchOperateById != null && batchOperateById.IdCollection != null && batchOperateById.IdCollection.Count > 1)
                {
                    throw new Exception("传入参数不对,不支持多条删除！");
                }

                // The row must be unreconciled and not yet deleted. A row that is missing,
                // reconciled or already deleted all give the same error.
                string sqlWhere = $@"select Id,AccountName,AccountId,CreateDate,StatementId,AssociatedNumber,PayDate,Amount,StatementName
                                                   ,CurrencyName,CurrencyId,CompanyName,CompanyId,isnull(ReceiptId,'0') ReceiptId,Remarks,Balance from V_BD_AccountStatement
                                                    where Id=@Id and isnull(IsReconcile,0)=0 and isnull(IsDelete,0)=0 ";
                BankAccountStatementModel vDBAccountStatementModel = oDapper.QueryFirstOrDefault<BankAccountStatementModel>(sqlWhere, new { Id = batchOperateById.IdCollection[0] }, odbTransaction);
                if (vDBAccountStatementModel == null)
                {
                    throw new Exception("银行流水记录已对账或已删除。");
                }

                // The account's current balance is read inside the same transaction as the later
                // update, so the new balance is based on this value.
                sqlWhere = @"select FBalance Balance from T_BD_BankAccount where FID=@AccountId";
                decimal? decimalSum = oDapper.QueryFirstOrDefault<decimal?>(sqlWhere, new { AccountId = vDBAccountStatementModel.AccountId }, odbTransaction);
                // The statement type's support info decides the direction of the reversal.
                // IsDefault "1" adds the amount back to the balance, and any other value subtracts
                // it.
                SupportInfoModel supportInfoModel = CommonCache.GetSupportInfoById(Convert.ToInt64(vDBAccountStatementModel.StatementId));

                // An account with no balance or no row is treated as having a balance of 0.
                if (decimalSum == null) decimalSum = 0;
                string Remarks = "";
                long StatementId = 0;
                string TransactionType = "0";
                string IsDelete = "0";
                // Example: balance 500 and amount 200 give a new Balance of 700. The reversing row
                // uses the "DES" support info and keeps TransactionType "0".
                if (supportInfoModel.IsDefault == "1")  //收入流水
                {
                    Remarks = "删除支出流水增加一笔收入流水";
                    supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("DES");
                    StatementId = Convert.ToInt64(supportInfoModel.Id);
                    IsDelete = "2";
                    vDBAccountStatementModel.Balance = decimalSum + Convert.ToDecimal(vDBAccountStatementModel.Amount);
                }
                else//支出流水
                {
                    // The subtraction is refused if the balance would go negative. Example:
                    // balance 150 and amount 200 throw here, while balance 500 and amount 200
                    // leave 300.
                    if (decimalSum < vDBAccountStatementModel.Amount)
                    {
                        throw new Exception($"当前账户余额为{decimalSum},已有支出项使用所选充值。");
                    }

                    Remarks = "删除收入流水增加一笔支出流水";
                    // The reversing row uses the "DRJ" support info and TransactionType "1".
                    supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("DRJ");
                    IsDelete = "2";
                    StatementId = Convert.ToInt64(supportInfoModel.Id);
                    TransactionType = "1";
                    vDBAccountStatementModel.Balance = decimalSum - Convert.ToDecimal(vDBAccountStatementModel.Amount);
                }

                sqlWhere = $@"update T_BD_BankAccount set FBalance=@Balance where FID=@AccountId";
                // The new balance is written to the account before the original row is marked
                // deleted and before the reversal is inserted.
                var tsql1 = oDapper.Execute(sqlWhere, new { Balance = vDBAccountStatementModel.Balance, vDBAccountStatementModel.AccountId }, odbTransaction);

                // The row is only flagged FISDELETE '1' and is not removed. As in the batch
                // delete, rows linked to a receipt are left untouched.
                sqlWhere = $@"update T_AR_ACCOUNTSTATEMENT set FISDELETE='1' where FID in @Ids and isnull(FRECEIPTID,0)<=0 ;";
                // IsPrintExpress 1 only relabels the reversing row: it gets the "NKHCZ" support
                // info, TransactionType "1" and a different remark. The balance written above was
                // already computed by the IsDefault branch and stays as it is.
                if (batchOperateById.IsPrintExpress == 1)//反核销充值记录
                {
                    Remarks = "反核销充值记录增加一笔支出流水";
                    supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("NKHCZ");
                    StatementId = Convert.ToInt64(supportInfoModel.Id);
                    IsDelete = "2";
                    TransactionType = "1";
                }
                var tsql2 = oDapper.Execute(sqlWhere, new { Ids = batchOperateById.IdCollection }, odbTransaction);

                // The reversing row copies the original's account, amount, company and receipt id.
                // It records the recalculated balance and marks itself with FISDELETE '2'.
                sqlWhere = @" insert T_AR_ACCOUNTSTATEMENT(FACCOUNTID,FSTATEMENTID,FAMOUNT,FTRANSACTIONTYPE,FCOMPANYID,FBALANCE,FREMARKS,FISDELETE,FReceiptId) 
                                            values(@AccountId,@StatementId,@Amount,@TransactionType,@CompanyId,@Balance,@Remarks,@IsDelete,@ReceiptId)";
                var tsql3 = oDapper.Execute(sqlWhere, new
                {
                    vDBAccountStatementModel.AccountId,
                    StatementId,
                    vDBAccountStatementModel.Amount,
                    TransactionType,
                    vDBAccountStatementModel.CompanyId,
                    vDBAccountStatementModel.Balance,
                    Remarks,
                    IsDelete,
                    ReceiptId = Convert.ToString(vDBAccountStatementModel.ReceiptId)
                }, odbTransaction);

                // Success depends only on the insert. The row counts of the balance update and the
                // soft delete are not part of the result.
                result = (tsql3 > 0) ? true : false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 查询银行对账单
        /// </summary>
        /// <param name="accountStatementModel"></param>
        /// <returns></returns>
        public static List<BankAccountStatementModel> QueryBankAccountStatement(BankAccountStatementModel accountStatementModel, UserSession oUserSession )
        {
            List<BankAccountStatementModel> resultObject = new List<BankAccountStatementModel>();
            try
            {
                // " 1=1 " lets each optional filter be appended with a leading "and".
                string whereStr = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(accountStatementModel.BegEndDate))
                {
                    // BegEndDate must have the form "start - end". Single quotes are doubled
                    // before both parts go into the SQL text. A value without " - " has no second
                    // element, so indexing [1] throws.
                    var searchBegEndDate = accountStatementModel.BegEndDate.Replace("'", "''").Split(new string[] { " - " }, StringSplitOptions.None);
                    // DATEDIFF in days makes both ends inclusive on whole days, whatever the time
                    // of day in PayDate.
                    whereStr += $" and DATEDIFF(dd,PayDate,'{searchBegEndDate[0]}')<=0 and DATEDIFF(dd,PayDate,'{searchBegEndDate[1]}')>=0 ";
                }

                if (!string.IsNullOrWhiteSpace(accountStatementModel.Keywords))
                {
                    // The caller's model is changed here. Keywords gets wrapped in % signs so that
                    // @Keywords, bound from the model, matches anywhere in the associated number
                    // or in a waybill id of the linked receipt.
                    accountStatementModel.Keywords = string.Format("%{0}%", accountStatementModel.Keywords);
                    whereStr += $@" and (AssociatedNumber like @Keywords
                    or ReceiptId in (select FReceiptId from T_SAL_WAYBILL_R where Convert(varchar,FWAYBILLID) like @Keywords))";
                }
                if (!string.IsNullOrWhiteSpace(accountStatementModel.Company))
                {
                    // A comma-separated Company value becomes a quoted IN list. For example "3,7"
                    // becomes in ('3','7').
                    whereStr += $@" and CompanyId in ('{accountStatementModel.Company.Replace("'", "''").Replace(",", "','")}')";
                    // Company is cleared so that GetSearchFormate finds no value for it when it
                    // builds the remaining filter.
                    accountStatementModel.Company = null;
                }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(accountStatementModel);
                if (oUserSession != null && oUserSession.UserId > 0)
                {
                    // When a logged-in user is given, results are limited to the companies that
                    // T_BD_STAFFCOMPANY links to that staff member.
                    whereStr += $@"and CompanyId in (select b.FCOMPANYID from T_BD_STAFF a left join T_BD_STAFFCOMPANY b on a.FID = b.FSTAFFID where FSTAFFID = {oUserSession.UserId}) ";
                }

                if (accountStatementModel.Id > 0)
                    whereStr += $" and Id='{accountStatementModel.Id}'";
                // QueryField holds the filters GetSearchFormate derived from the other model
                // properties. Its parameters are bound from accountStatementModel in the query
                // below.
                if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    whereStr += " and " + searchFormateModel.QueryField;

                using (var oDapper = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sqlWhere = $@"select Id,AccountName,AccountId,CreateDate,StatementId,AssociatedNumber,PayDate,Amount,StatementName,TransactionType
                                                   ,CurrencyName,CurrencyId,CompanyName,CompanyId,isnull(ReceiptId,'0') ReceiptId,Remarks,Balance ,WaybillNumber,IsReconcile
                                                    ,IsDelete
                                                from V_BD_AccountStatement
                                                                where  {whereStr} order by Id desc";
                    // The model is the parameter object, so @Keywords and any parameters from
                    // QueryField take their values from it. Rows come back newest Id first.
                    resultObject = oDapper.Query<BankAccountStatementModel>(sqlWhere, accountStatementModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return resultObject;
        }


        /// <summary>
        /// 获取充值可核销待选列表
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="receiptModel"></param>
        /// <returns></returns>
        public static List<ReceiptModel> QueryReceiptReceivable(UserSession userSession, ReceiptModel receiptModel)
        {
            List<ReceiptModel> resultObject = new List<ReceiptModel>();
            try
            {
                string whereStr = " 1=1 ";
                // The statement filter keeps receipts linked through T_AR_RECEIVABLE_R to
                // receivables on that statement. StatementId is then nulled so that
                // GetSearchFormate does not turn it into a second condition.
                if (receiptModel.StatementId != null && receiptModel.StatementId > 0)
                {
                    whereStr += $@"and a.Id in (select FRECEIPTID from T_AR_RECEIVABLE_R a left join T_AR_STATEMENTRECEIVABLE b 
                                        on a.FRECEIVABLEID=b.FRECEIVABLEID where FSTATEMENTID='{receiptModel.StatementId}')";

                    receiptModel.StatementId = null;
                }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(receiptModel);
                // When GetSearchFormate finds a key value, only "Id=@Id" is added and its
                // QueryField is ignored.
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    whereStr = whereStr + $@" and Id=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    whereStr += " and " + searchFormateModel.QueryField;
                if (!string.IsNullOrWhiteSpace(receiptModel.Keywords))
                {
                    receiptModel.Keywords = receiptModel.Keywords.Trim();
                    receiptModel.Keywords = string.Format("%{0}%", receiptModel.Keywords);
                    // Keywords is trimmed and wrapped in % signs on the caller's model.
                    // GetKeywordsSearchCondition then appends a condition for the FormNO to
                    // whereStr through the ref parameter.
                    string Keywords = CommonFunctionDALHelper.GetKeywordsSearchCondition(receiptModel.FormNO, ref whereStr);
                }
                if (!string.IsNullOrWhiteSpace(receiptModel.BegEndDate))
                {
                    // Same "start - end" format and inclusive day range as
                    // QueryBankAccountStatement, here applied to PaidDate.
                    var searchBegEndDate = receiptModel.BegEndDate.Replace("'", "''").Split(new string[] { " - " }, StringSplitOptions.None);
                    whereStr += $" and DATEDIFF(dd,PaidDate,'{searchBegEndDate[0]}')<=0 and DATEDIFF(dd,PaidDate,'{searchBegEndDate[1]}')>=0 ";
                }

                if (userSession != null && userSession.AllCompany != null)
                {
                    // AllCompany is inserted into the IN list as text, so it must already be a
                    // valid SQL list.
                    whereStr += $" and CompanyId in ({userSession.AllCompany}) ";
                }

                // GetDefaultProcessStatus can append status conditions to whereStr through ref,
                // and these may use @CancelStatus and @AuditStatus.
                string processStatus = CommonFunctionDALHelper.GetDefaultProcessStatus(receiptModel.FormNO, ref whereStr);
                // In "count" mode nothing is executed. A single model is returned whose platform
                // field holds a count query, labelled with the quoted FormNO.
                if (receiptModel.platform == "count")
                {
                    ReceiptModel countModel = new ReceiptModel();
                    countModel.platform= $@"select '{receiptModel.FormNO?.Replace("'", "''")}' as FormNumber, count(1) as CountStatus from V_AR_Receipt a left join T_BD_CUSTOMER b on a.CustomerId=b.FId  where {whereStr} ";                    
                    // The count SQL leaves this method as plain text with no parameter object. The
                    // @CancelStatus and @AuditStatus placeholders are therefore replaced with
                    // literals from receiptModel, and NULL is used when a value is missing.
                    countModel.platform = Regex.Replace(countModel.platform, "@CancelStatus|@AuditStatus",
                        m => m.Value == "@CancelStatus" ? ToSqlLiteral(receiptModel.CancelStatus) : ToSqlLiteral(receiptModel.AuditStatus));
                    resultObject.Add(countModel);
                    return resultObject;
                }

                using (var oDapper = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // UnverifiedAmount is the receipt amount minus the total written off through
                    // T_AR_RECEIVABLE_R, with missing values counted as 0. For example 1000
                    // received and 350 written off gives 650.
                    string sqlWhere = $@"SELECT
                                                      Id,
                                                      CustomerId,
                                                      CustomerNumber,
                                                      CustomerName,
                                                      CurrencyId,
                                                      CurrencyName,
                                                      SysmBOL,
                                                      Amount,
                                                      Number,
                                                      FileName,
                                                      Remarks,
                                                      Status,
                                                      CancelStatus,
                                                      PaidDate,
                                                      AuditStatus,
                                                      staff.FNAME AS CreaterName,
                                                      CompanyId,
                                                      CompanyName,
                                                      AccountName,
                                                      AccountId,
                                                      RechargeCurrencyId,
                                                      RechargeAmount,
                                                      ExchangeRate,
                                                      RechargeCurrencyName,
                                                      c.WriteoffAmount ,
                                                      ( isnull( Amount, 0 ) - isnull( c.WriteoffAmount, 0 ) ) UnverifiedAmount 
                                                    FROM
                                                      V_AR_Receipt a
                                                      INNER JOIN T_AR_RECEIPT ar ON ar.fid= a.Id
                                                      LEFT JOIN T_BD_STAFF staff ON ar.FCREATERID= staff.FID
                                                      LEFT JOIN T_BD_CUSTOMER b ON a.CustomerId= b.FId
                                                      LEFT JOIN ( SELECT SUM ( FWRITEOFFAMOUNT ) WriteoffAmount, FReceiptId ReceiptId FROM T_AR_RECEIVABLE_R GROUP BY fReceiptId ) c ON c.ReceiptId= a.Id 
                                                where  {whereStr}   order by Id desc;";
                    // receiptModel is the parameter object, so @Id, @Keywords and any QueryField
                    // parameters are bound from it.
                    resultObject = oDapper.Query<ReceiptModel>(sqlWhere, receiptModel).ToList();

                    if (resultObject != null && resultObject.Count > 0)
                    {
                        // Each receipt costs one more query on the same open connection. WaterList
                        // is filled only when links exist, so a receipt without links keeps its
                        // default WaterList.
                        foreach (var item in resultObject)
                        {
                            item.ReceivableWaterList = GetReceiptWaterList(item.Id.ToLong(), oDapper);
                            if (item.ReceivableWaterList != null && item.ReceivableWaterList.Count > 0)
                            {
                                // Each link is reduced to its receivable id, its receipt id and
                                // the amount written off by this receipt.
                                item.WaterList = item.ReceivableWaterList.Select(water => new WaterListModel { ReceivableId = water.ReceivableId, ReceiptId = water.ReceiptId, Amount = water.CurrentVerificationAmount }).ToList();
                            }
                        }
                    }
                }
                return resultObject;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds an N-prefixed SQL string literal with embedded quotes doubled. For example a'b
        /// becomes N'a''b', and null becomes the keyword NULL.
        /// </summary>
        private static string ToSqlLiteral(string value)
        {
            return value == null ? "NULL" : "N'" + value.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Loads the receivables linked to one receipt, showing for each link how much this receipt
        /// wrote off and how much of the receivable is still open. It works on a connection
        /// supplied by the caller and takes an optional transaction.
        /// </summary>
        public static List<ReceivableWaterListModel> GetReceiptWaterList(long Id, System.Data.SqlClient.SqlConnection oDapper, IDbTransaction oDbTransaction = null)
        {
            // Currency fields come from the statement when its FISORIGINAL is 'R', and otherwise
            // from the receivable. UnverifiedAmount is the statement line amount minus the
            // write-offs of source type 应收单 with FDISABLESTATUS 0. For example 800 minus 300 gives
            // 500.
            string sql = $@"SELECT
                                              a.FRECEIVABLEID AS ReceivableId,
                                              a.FRECEIPTID AS ReceiptId,
                                              a.FWRITEOFFAMOUNT AS CurrentVerificationAmount,
                                              ( CASE WHEN d.FISORIGINAL= 'R' THEN bc_bill.FNAME ELSE f.FNAME END ) CurrencyName,
                                              ( CASE WHEN d.FISORIGINAL= 'R' THEN bc_bill.FNUMBER ELSE f.FNUMBER END ) CurrencyNumber,
                                              ( CASE WHEN d.FISORIGINAL= 'R' THEN bc_bill.FSysmBOL ELSE f.FSysmBOL END ) SysmBOL,
                                              ( CASE WHEN d.FISORIGINAL= 'R' THEN d.FCURRENCYID ELSE b.FCURRENCYID END ) CurrencyId,
                                              g.FNAME ExpenseTypeName,
                                              b.FExpenseTypeId,
                                              b.FNUMBER ReceivableNo,
                                              d.FNUMBER StatementNumber,
                                              d.FId StatementId,
                                              b.FWriteoffStatus WriteoffStatus,
                                              c.FAMOUNT Amount,
                                              e.FNUMBER Number,
                                             -- ( CASE WHEN isnull( sczg.FInsideNO, '' ) = '' THEN sc.FInsideNO ELSE sczg.FInsideNO END ) InsideNO,
                                            sczg.FInsideNO  InsideNO,
                                             -- CONVERT ( nvarchar, ( CASE WHEN isnull( sczg.FLoadingDate, '' ) = '' THEN sc.FLoadingDate ELSE sczg.FLoadingDate END ), 23 ) LoadingDate,
                                                sczg.FLoadingDate LoadingDate,
                                              j.FWRITEOFFAMOUNT WriteoffAmount ,
                                              ( isnull( c.FAMOUNT, 0 ) - isnull( j.FWRITEOFFAMOUNT, 0 ) ) UnverifiedAmount 
                                            FROM
                                              T_AR_RECEIVABLE_R a
                                              LEFT JOIN T_AR_RECEIVABLE b ON b.FID= a.FRECEIVABLEID
                                              LEFT JOIN T_AR_STATEMENTRECEIVABLE c ON c.FRECEIVABLEID= a.FRECEIVABLEID
                                              LEFT JOIN T_AR_STATEMENT d ON d.FID= c.FSTATEMENTID
                                              LEFT JOIN T_BD_CURRENCY bc_bill ON d.FCURRENCYID = bc_bill.FID
                                              LEFT JOIN T_BD_CURRENCY f ON b.FCURRENCYID = f.FID
                                              LEFT JOIN T_SAL_WAYBILL e ON e.FId= b.FWAYBILLId
                                              LEFT JOIN T_BD_SUPPORTINFO g ON b.FExpenseTypeId= g.FID
                                              LEFT JOIN T_SAL_CONTAINER sczg ON sczg.FID= b.FCONTAINERID
                                              --LEFT JOIN T_SAL_CONTAINER_W scw ON scw.FWAYBILLID= e.FID
                                              --LEFT JOIN T_SAL_CONTAINER sc ON sc.FID= scw.FCONTAINERID 
                                             left join (
                                              select t3.FWAYBILLID,MAX(FLoadingDate) FLoadingDate, STUFF((select ',' + t2.FInsideNO from T_SAL_CONTAINER_W t1
                                            left join T_SAL_Container t2 on t1.FContainerId = t2.FId where t1.FWAYBILLID = t3.FWAYBILLID group by t2.FInsideNO for xml path('')),1,1,'') as FInsideNO
                                            from T_SAL_CONTAINER_W t3 left join T_SAL_Container sc on sc.FID=t3.FCONTAINERID group by t3.FWAYBILLID) sc on sc.FWAYBILLID=e.FID
  LEFT JOIN ( SELECT FSRCID, SUM ( isnull( FWRITEOFFAMOUNT, 0 ) ) FWRITEOFFAMOUNT FROM T_AR_WRITEOFFRECORDS WHERE FSRCTYPE = '应收单' AND FDISABLESTATUS = 0 GROUP BY FSRCID ) j ON j.FSRCID= b.FId 
                                                where  a.FRECEIPTID=@Id;";

            // Id is bound as @Id. When oDbTransaction is passed, the query can run inside a
            // caller's open transaction.
            return oDapper.Query<ReceivableWaterListModel>(sql, new { Id }, oDbTransaction).ToList();
        }

    }
}
