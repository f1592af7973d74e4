/*
 * Keeps a ledger of customer account entries in T_BD_CUSTOMERSTATEMENT and keeps each customer's
 * FBalance in T_BD_Customer in step with it, using Dapper over SQL Server. Whether an entry raises
 * or lowers the balance is decided by the IsDefault value of its type's cached support info.
 * Deleting an entry does not remove it: it flags the entry and inserts a reversing entry that
 * records the balance afterwards, and the variants differ in reversal type, direction and flag
 * values. Methods that take a connection and transaction never commit, while their single-argument
 * wrappers open a connection, begin a transaction and commit only on success. Queries read the
 * V_BD_CUSTOMERSTATEMENT view through a WHERE string that starts at "1=1" and grows by appended
 * conditions.
 */
using System; 
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System.Data.SqlClient;
using Dapper;
using System.Data;

namespace MIROVIA.Services.LY.DAL
{
    public class CustomerStatementDALHelper
    {
        /// <summary>
        /// 增加客户流水
        /// </summary>
        public static bool AddCustomerStatement(CustomerStatementModel customerStatementModel,SqlConnection oDapper,IDbTransaction odbTransaction)
        {
            // Runs inside the caller's transaction and never commits, so oDapper must be open and
            // odbTransaction must have been begun on it. Returns true only when the entry row was
            // inserted, and in that case the customer's FBalance has also been set to the balance
            // worked out here. The caller then commits, or leaves the transaction uncommitted.
            bool flag = false;
            try
            {
                if (customerStatementModel == null)
                {
                    throw new Exception("插入内容不能为空！");
                }

                // A null or non-positive CustomerId or StatementId is rejected before any database
                // work, because both are needed for the balance lookup and the direction rule
                // below.
                if (customerStatementModel.CustomerId == null || customerStatementModel.CustomerId <= 0)
                {
                    throw new Exception("请选择客户！");
                }

                if (customerStatementModel.StatementId == null || customerStatementModel.StatementId <= 0)
                {
                    throw new Exception("请选择流水类型！");
                }
                // updlock with rowlock holds the customer row until the caller's transaction ends.
                // Another call that reads the balance the same way has to wait, so it cannot start
                // from the same value, and the two amounts are applied one after the other.
                string sqlBalance = $"select FBalance Balance from T_BD_Customer with (updlock, rowlock) where FID=@CustomerId";
                // A missing customer row or a NULL FBalance both give null here, which the next
                // steps treat as 0.
                decimal? balance = oDapper.QueryFirstOrDefault<decimal?>(sqlBalance, new { CustomerId = customerStatementModel.CustomerId}, odbTransaction);

                // The entry type's support info decides which way the amount moves the balance.
                var supportInfoModel = CommonCache.GetSupportInfoById(Convert.ToInt64(customerStatementModel.StatementId));
                if (balance == null) balance = 0;
                // IsDefault "1" subtracts the amount and any other value adds it. For example, a
                // balance of 100 with an amount of 30 gives 70 for an IsDefault "1" type and 130
                // otherwise. The result is stored in the model's Balance before the model becomes
                // the insert's parameter object.
                if (supportInfoModel.IsDefault == "1")
                {
                    // Convert.ToDecimal on a null object returns 0, so a null Amount leaves the
                    // balance unchanged.
                    customerStatementModel.Balance = balance - Convert.ToDecimal(customerStatementModel.Amount);
                }
                else
                {
                    customerStatementModel.Balance = balance + Convert.ToDecimal(customerStatementModel.Amount);
                }

                // Builds the insert column list and value list from the model's filled fields;
                // null means there is nothing to insert.
                var ofieldModel = CommonFunctionHelper.GetSearchFormate<CustomerStatementModel>(customerStatementModel);
                if (ofieldModel == null) throw new Exception("插入内容不能为空！");


                // The generated lists are pasted into the SQL text, and the model itself is passed
                // as the parameter object, so any @names in the value list bind to its properties.
                sqlBalance = $@"insert T_BD_CUSTOMERSTATEMENT {ofieldModel.InsertField}
                                                                values {ofieldModel.InsertValue};";
                int i = oDapper.Execute(sqlBalance, customerStatementModel, odbTransaction);
                // Execute returns the number of affected rows, and any positive count counts as
                // success.
                flag = i > 0 ? true : false;
                // The customer balance is written only after the entry exists. It is written as
                // the absolute value computed above, not as an increment, so it depends on the
                // lock taken when the balance was read.
                if (flag)
                {
                    sqlBalance = $@"update T_BD_Customer set FBalance=@Balance where FID=@CustomerId";
                    int bi = oDapper.Execute(sqlBalance, new {customerStatementModel.Balance,customerStatementModel.CustomerId }, odbTransaction);
                }

            }
            catch (Exception ex)
            {
                // Every failure reaches the caller with the transaction still uncommitted.
                throw ex;
            }

            return flag;
        }

        /// <summary>
        /// 增加客户流水(独立事务)
        /// </summary>
        public static bool AddCustomerStatement(CustomerStatementModel accountStatementModel)
        {
            // Wraps the transactional overload in a transaction of its own on a new connection
            // built from the configured connection string.
            bool flag = false;
            SqlTransaction odbTransaction = null;
            try
            {
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    odbTransaction = oDapper.BeginTransaction();
                    flag = AddCustomerStatement(accountStatementModel, oDapper, odbTransaction);
                    // Commits only on success. If the insert affected no row or anything throws,
                    // the using block disposes the connection with the transaction uncommitted,
                    // SQL Server rolls it back, and neither the entry nor the balance change is
                    // kept.
                    if (flag)
                    {
                        odbTransaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return flag;
        }

        /// <summary>
        /// 修改客户流水
        /// </summary>
        public static bool ModifyCustomerStatement(CustomerStatementModel accountStatementModel)
        {
            // Updates one entry by primary key and, in one transaction, moves its balance effect
            // from the old values to the new ones. Entries linked to a receipt are refused, and
            // unlike adding, a null or zero Amount is rejected.
            bool flag = false;
            try
            {
                if (accountStatementModel == null)
                {
                    throw new Exception("插入内容不能为空！");
                }

                if (accountStatementModel.CustomerId == null || accountStatementModel.CustomerId <= 0)
                {
                    throw new Exception("请选择客户！");
                }
                if (accountStatementModel.StatementId == null || accountStatementModel.StatementId <= 0)
                {
                    throw new Exception("请选择流水类型！");
                }
                // Only null and zero are refused; a negative amount passes.
                if (accountStatementModel.Amount == null || accountStatementModel.Amount == 0)
                {
                    throw new Exception("请输入金额！");
                }

                // The SET list and the primary-key condition come from the model, and a missing
                // key condition is refused before any SQL is built.
                var ofieldModel = CommonFunctionHelper.GetSearchFormate<CustomerStatementModel>(accountStatementModel);
                if (ofieldModel == null) throw new Exception("更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(ofieldModel.PKField)) throw new Exception("更新时不能没有主键！");
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // This check runs before the connection is opened and outside the transaction;
                    // Dapper opens the closed connection for the call and closes it afterwards.
                    // Any entry whose ReceiptId is above zero is treated as a recharge entry and
                    // blocks the update.
                    string sqlBalance = $@"select Id,CustomerName,CustomerId,CreateDate,StatementId,AssociatedNumber,PayDate,Amount,StatementName
                                                   ,CurrencyName,CurrencyId,CompanyName,CompanyId,isnull(ReceiptId,'0') ReceiptId,Remarks,Balance from V_BD_CUSTOMERSTATEMENT
                                                    where Id=@Id  and isnull(ReceiptId,0)>0";
                    CustomerStatementModel model = oDapper.QueryFirstOrDefault<CustomerStatementModel>(sqlBalance, new { accountStatementModel.Id});
                    if (model != null)
                    {
                        throw new Exception("客户充值流水记录不可修改。");
                    }
                    // From here the connection is opened explicitly, since a transaction needs an
                    // open connection.
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    IDbTransaction odbTransaction = oDapper.BeginTransaction();
                    // The entry as stored, if it is not deleted, so that its effect on its
                    // customer's balance can be taken back below.
                    sqlBalance = $"select FCUSTOMERID CustomerId,FSTATEMENTID StatementId,FAMOUNT Amount from T_BD_CUSTOMERSTATEMENT with (updlock, rowlock) where FID=@Id and isnull(FISDELETE,0)=0";
                    // Null when the entry is missing or soft-deleted. The update below still runs
                    // in that case, but no balance is changed.
                    CustomerStatementModel oldModel = oDapper.QueryFirstOrDefault<CustomerStatementModel>(sqlBalance, new { accountStatementModel.Id }, odbTransaction);
                    sqlBalance = $@"Update T_BD_CUSTOMERSTATEMENT set {ofieldModel.UpdateField}
                                                                where  {ofieldModel.PKField};";

                    // Dapper binds the generated SET list and key condition to the incoming
                    // model's properties.
                    int i = oDapper.Execute(sqlBalance, accountStatementModel, odbTransaction);
                    flag = i > 0 ? true : false;
                    // As in AddCustomerStatement, IsDefault "1" entry types lower the balance and
                    // all others raise it: the old entry's effect is taken back from its customer
                    // and the new one applied, so a changed amount, type or customer keeps
                    // FBalance in step with the entries.
                    if (flag && oldModel != null)
                    {
                        sqlBalance = $@"update T_BD_Customer set FBalance=isnull(FBalance,0)-@OldAmount where FID=@OldCustomerId;
                                        update T_BD_Customer set FBalance=isnull(FBalance,0)+@Amount where FID=@CustomerId;";
                        // Worked example: the stored entry has customer 5, an IsDefault "1" type
                        // and amount 40, so OldAmount is -40 and customer 5 gets 40 back. The new
                        // values have customer 5, another type and amount 25, so Amount is 25 and
                        // customer 5 gains another 25, which is 65 in all. When the customer
                        // changes, each customer receives only its own half.
                        oDapper.Execute(sqlBalance, new { OldAmount = (CommonCache.GetSupportInfoById(Convert.ToInt64(oldModel.StatementId)).IsDefault == "1" ? -1 : 1) * Convert.ToDecimal(oldModel.Amount), OldCustomerId = oldModel.CustomerId, Amount = (CommonCache.GetSupportInfoById(Convert.ToInt64(accountStatementModel.StatementId)).IsDefault == "1" ? -1 : 1) * Convert.ToDecimal(accountStatementModel.Amount), accountStatementModel.CustomerId }, odbTransaction);
                    }
                    // Commits whether or not the update matched a row; only the returned flag
                    // tells the caller.
                    odbTransaction.Commit();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return flag;
        }

        /// <summary>
        /// 取消客户账户流水核销状态
        /// </summary>
        public static bool CancelReconciliation(UserSession userSession, BatchOperateById batchOperateById)
        {
            // Sets the reconcile flag of every listed entry to batchOperateById.Status and stamps
            // the modifier and the current time. Returns true when at least one row changed.
            // Customer balances are not touched, and no transaction is used.
            bool flag = false;
            try
            {
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sqlBalance = $@"select FID as Id,FISRECONCILE Status from T_BD_CUSTOMERSTATEMENT where FId in @Ids;";
                    var lstStruc = oDapper.Query<CustomerStatementModel>(sqlBalance,  new { Ids=batchOperateById.IdCollection }).ToList();
                    if (lstStruc == null || lstStruc.Count < 0)
                    {
                        throw new Exception("选择的客户流水记录不存在");
                    }
                   
                    // Dapper reads Status and IdCollection straight from batchOperateById and
                    // expands the IdCollection list into an IN list. The user id is written into
                    // the SQL text itself.
                    sqlBalance = $@"Update T_BD_CUSTOMERSTATEMENT set FISRECONCILE=@Status
                                                                ,FMODIFIERID={userSession.UserId},FMODIFYDATE=getdate()
                                                                where  FID in @IdCollection;";
                    int i = oDapper.Execute(sqlBalance, batchOperateById);
                    flag = i > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return flag;
        }

        /// <summary>
        /// 批量删除客户流水-非正常删除同步变更客户余额
        /// </summary>
        public static bool BatchDeleteCustomerStatement(BatchOperateById batchOperateById)
        {
            // Physically removes the listed entries, with no transaction, no change to any
            // customer balance and no reversing entry.
            bool flag = false;
            try
            {
                if(batchOperateById == null || batchOperateById.IdCollection == null || batchOperateById.IdCollection.Count == 0)
                {
                    throw new Exception("传入参数不对！");
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Entries with a ReceiptId above zero are silently left out by the WHERE
                    // clause. For IDs 7 and 8 where only 8 has a receipt, only 7 is removed and
                    // the method still returns true; it returns false only when no listed row
                    // qualified.
                    string sqlBalance = $@"delete T_BD_CUSTOMERSTATEMENT where FID in @Ids and isnull(FRECEIPTID,0)<=0 ;";
                    int i = oDapper.Execute(sqlBalance, new { Ids = batchOperateById.IdCollection });
                    flag = i > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return flag;
        }

        public static bool DeleteCustomerStatement(BatchOperateById batchOperateById)
        {
            // Runs the transactional overload in a transaction of its own and commits only when it
            // returns true. Otherwise, disposing the connection discards the uncommitted work.
            bool flag = false;
            SqlTransaction odbTransaction=null;
            try
            {
                
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    odbTransaction = oDapper.BeginTransaction();
                    flag = DeleteCustomerStatement(batchOperateById, oDapper, odbTransaction);
                    if (flag)
                    {
                        odbTransaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return flag;
        }
        /// <summary>
        /// 批量删除客户流水
        /// 1、同步变更客户余额
        /// 2、自动增加1笔冲减流水
        /// </summary>
        public static bool DeleteCustomerStatement(BatchOperateById batchOperateById, SqlConnection oDapper,IDbTransaction odbTransaction)
        {
            // Soft-deletes one entry and books its reverse inside the caller's transaction,
            // without committing. The customer's balance is moved back by the entry's amount and
            // the entry is flagged FISDELETE '1'. A new entry with the same amount, receipt and
            // waybill number then records the resulting balance and is flagged FISDELETE '2'.
            bool flag = false;
            try
            {
                if(batchOperateById == null || batchOperateById.IdCollection == null || batchOperateById.IdCollection.Count == 0)
                {
                    throw new Exception("传入参数不对！");
                }
                // Exactly one id is accepted, because the balance arithmetic below works on a
                // single entry.
                if (batchOperateById != null && batchOperateById.IdCollection != null && batchOperateById.IdCollection.Count > 1)
                {
                    throw new Exception("传入参数不对,暂不支持多条删除！");
                }
                // The view row must exist and must not be soft-deleted, so deleting the same entry
                // twice fails with the "already deleted" message. ReceiptId comes back as 0
                // instead of NULL and WaybillNumber as an empty string, and both are copied onto
                // the reversing entry.
                string sqlBalance = $@"select Id,CustomerName,CustomerId,CreateDate,StatementId,AssociatedNumber,PayDate,Amount,StatementName,isnull(WaybillNumber,'') WaybillNumber
                                                   ,CurrencyName,CurrencyId,CompanyName,CompanyId,isnull(ReceiptId,'0') ReceiptId,Remarks,Balance from V_BD_CUSTOMERSTATEMENT
                                                    where Id=@Id and isnull(IsDelete,0)=0 ";
                CustomerStatementModel model = oDapper.QueryFirstOrDefault<CustomerStatementModel>(sqlBalance,new {Id= batchOperateById.IdCollection[0] },odbTransaction);
                if (model == null)
                {
                    throw new Exception("客户流水记录已删除。");
                }
                sqlBalance = $"select FBalance Balance from T_BD_Customer where FID=@CustomerId";
                // Read inside the caller's transaction; a missing row or NULL balance becomes 0
                // below.
                decimal? balance = oDapper.QueryFirstOrDefault<decimal?>(sqlBalance, new { CustomerId = model.CustomerId },odbTransaction);

                var supportInfoModel = CommonCache.GetSupportInfoById(Convert.ToInt64(model.StatementId));
                string statementName = "";
                long statementId = 0;
                string transactionType = "0";
                string isDelete = "0";
                int bi;
                if (balance == null) balance = 0;
                // The reversal runs against the entry's own direction. An IsDefault "1" entry had
                // lowered the balance, so its amount is added back under support info QRSK. Any
                // other entry's amount is subtracted under QTZC with transaction type "1". For a
                // balance of 200 and an amount of 50 these give 250 and 150.
                if (supportInfoModel.IsDefault == "1")
                {
                    statementName = "删除支出流水增加一笔收入流水";
                    supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("QRSK");
                    statementId = Convert.ToInt64(supportInfoModel.Id);
                    isDelete = "2";
                    model.Balance = balance + Convert.ToDecimal(model.Amount);
                }
                else
                {
                    statementName = "删除收入流水增加一笔支出流水";
                    supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("QTZC");
                    isDelete = "2";
                    statementId = Convert.ToInt64(supportInfoModel.Id);
                    transactionType = "1";
                    model.Balance = balance - Convert.ToDecimal(model.Amount);
                }

                // The customer balance is set to the absolute value just computed.
                sqlBalance = $@"update T_BD_Customer set FBalance=@Balance where FID=@CustomerId";
                bi = oDapper.Execute(sqlBalance, new {model.Balance,model.CustomerId }, odbTransaction);
                // The soft-delete statement is prepared here but run only after the overrides
                // below, which change nothing it uses.
                sqlBalance = $@"update T_BD_CUSTOMERSTATEMENT set FISDELETE='1' where FID in @Ids ;";
                // These overrides replace the reversing entry's type, remark and transaction type,
                // but not its balance, which was already fixed from the original entry's
                // direction. When IsPrintExpress is 1, the Status check is not reached.
                if (batchOperateById.IsPrintExpress == 1)
                {
                    statementName = "反审核充值记录增加一笔支出流水";
                    supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("NCZ");
                    statementId = Convert.ToInt64(supportInfoModel.Id);
                    transactionType = "1";
                }
                else if (batchOperateById.Status == "反核销")
                {
                    statementName = "反核销运单费用增加一笔收入流水";
                    supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("NYFHX");
                    statementId = Convert.ToInt64(supportInfoModel.Id);
                    transactionType = "0";
                }
                bi = oDapper.Execute(sqlBalance, new { Ids = batchOperateById.IdCollection }, odbTransaction);
                // The reversing entry repeats the original amount without a sign; its direction
                // shows only through its statement type and transaction type. FBALANCE holds the
                // customer balance after the reversal.
                sqlBalance= @" insert T_BD_CUSTOMERSTATEMENT(FCUSTOMERID,FSTATEMENTID,FAMOUNT,FTRANSACTIONTYPE,FBALANCE,FREMARKS,FISDELETE,FReceiptId,FWAYBILLNUMBER) 
                                            values(@CustomerId,@StatementId,@Amount,@TransactionType,@Balance,@Remarks,@IsDelete,@ReceiptId,@WaybillNumber)";
                bi = oDapper.Execute(sqlBalance, new { model.CustomerId, StatementId = statementId, model.Amount, TransactionType = transactionType, model.Balance, Remarks = statementName, IsDelete = isDelete, model.ReceiptId, model.WaybillNumber }, odbTransaction);
                // The result reflects only this insert; the counts from the two earlier updates do
                // not affect it.
                flag = bi > 0 ? true : false;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return flag;
        }

        /// <summary>
        /// 查询客户流水
        /// </summary>
        public static List<CustomerStatementModel> QueryTransactionFlow(CustomerStatementModel accountStatementModel, UserSession oUserSession)
        {
            // Lists entries from the view in PayDate order. Filters are the conditions
            // GetSearchFormate derives from the model, an optional Id and, for a logged-in user,
            // the companies linked to that staff member.
            List<CustomerStatementModel> lstModel = new List<CustomerStatementModel>();
            try
            {
                // " 1=1 " lets every later condition begin with "and" whether or not any came
                // before, and its trailing space keeps the first appended "and" apart from it.
                string queryField = " 1=1 ";

                var ofieldModel = CommonFunctionHelper.GetSearchFormate<CustomerStatementModel>(accountStatementModel);
                // With no session, or a UserId of 0 or less, no company restriction is added.
                if (oUserSession != null && oUserSession.UserId > 0)
                {
                    queryField += $"and CompanyId in (select b.FCOMPANYID from T_BD_STAFF a left join T_BD_STAFFCOMPANY b on a.FID = b.FSTAFFID where FSTAFFID = {oUserSession.UserId}) ";
                }

                if (accountStatementModel.Id != null && accountStatementModel.Id > 0) queryField += $" and Id='{accountStatementModel.Id}'";
                // The generated conditions bind to the model, which is passed as the parameter
                // object below.
                if (!string.IsNullOrWhiteSpace(ofieldModel.QueryField)) queryField += $" and {ofieldModel.QueryField}";
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // IsReconcile sits after "--" on its line, so it is not selected and stays
                    // unset on the results.
                    string sqlBalance = $@"select Id,CustomerName,CustomerId,CustomerNumber,CreateDate,StatementId,AssociatedNumber,PayDate,Amount,StatementName,TransactionType
                                                   ,CurrencyName,CurrencyId,CompanyName,CompanyId,isnull(ReceiptId,'0') ReceiptId,Remarks,Balance ,WaybillNumber
                                                    ,IsDelete  --,IsReconcile
                                                from V_BD_CUSTOMERSTATEMENT
                                                                where  {queryField} order by PayDate ";
                    var lstStruc = oDapper.Query<CustomerStatementModel>(sqlBalance, accountStatementModel);
                    lstModel = lstStruc.ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return lstModel;
        }

        /// <summary>
        /// 查询客户流水-目前用于订单里面。
        /// </summary>
        public static List<CustomerStatementModel> QueryCustomerStatement(CustomerStatementModel accountStatementModel, UserSession oUserSession)
        {
            // Works like QueryTransactionFlow, but adds a PayDate day range, a keyword match and a
            // comma-separated company list, and returns the newest Id first. Keywords and Company
            // are changed on the caller's model along the way, so reusing that model changes later
            // results.
            List<CustomerStatementModel> lstModel = new List<CustomerStatementModel>();
            try
            {
                string queryField = " 1=1 ";
                DynamicParameters parameters = new DynamicParameters();

                string[] strs;
                // BegEndDate holds two dates joined by " - "; a value without that separator has
                // no second part, and strs[1] then throws. The DATEDIFF tests compare whole days,
                // so both end days count in full whatever the time part of PayDate.
                if (!string.IsNullOrWhiteSpace(accountStatementModel.BegEndDate))
                {
                    strs = accountStatementModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    queryField += " and DATEDIFF(dd,PayDate,@BegPayDate)<=0 and DATEDIFF(dd,PayDate,@EndPayDate)>=0 ";
                    parameters.Add("BegPayDate", strs[0]);
                    parameters.Add("EndPayDate", strs[1]);
                }

                if (!string.IsNullOrWhiteSpace(accountStatementModel.Keywords))
                {
                    // The % wrapping makes a contains-match. A keyword also matches entries whose
                    // receipt appears on a waybill whose id, read as text, contains it.
                    accountStatementModel.Keywords = $"%{accountStatementModel.Keywords}%";
                    queryField += $@" and (AssociatedNumber like @Keywords
                    or ReceiptId in (select FReceiptId from T_SAL_WAYBILL_R where Convert(varchar,FWAYBILLID) like @Keywords))";
                }
                // The ids are split on commas into a list that Dapper expands for the IN clause.
                // Company is then cleared on the model before the model is passed to
                // GetSearchFormate and added to the parameters.
                if (!string.IsNullOrWhiteSpace(accountStatementModel.Company))
                {
                    queryField += " and CompanyId in @CompanyIdList";
                    parameters.Add("CompanyIdList", accountStatementModel.Company.Split(','));
                    accountStatementModel.Company = null;
                }
                
                var ofieldModel = CommonFunctionHelper.GetSearchFormate<CustomerStatementModel>(accountStatementModel);
                if (oUserSession != null && oUserSession.UserId > 0)
                {
                    queryField += $"and CompanyId in (select b.FCOMPANYID from T_BD_STAFF a left join T_BD_STAFFCOMPANY b on a.FID = b.FSTAFFID where FSTAFFID = {oUserSession.UserId}) ";
                }

                if (accountStatementModel.Id != null && accountStatementModel.Id > 0) queryField += $" and Id='{accountStatementModel.Id}'";
                if (!string.IsNullOrWhiteSpace(ofieldModel.QueryField)) queryField += $" and {ofieldModel.QueryField}";
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sqlBalance = $@"select Id,CustomerName,CustomerId,CustomerNumber,CreateDate,StatementId,AssociatedNumber,PayDate,Amount,StatementName,TransactionType
                                                   ,CurrencyName,CurrencyId,CompanyName,CompanyId,isnull(ReceiptId,'0') ReceiptId,Remarks,Balance ,WaybillNumber
                                                    ,IsDelete  --,IsReconcile
                                                from V_BD_CUSTOMERSTATEMENT
                                                                where  {queryField} order by Id desc ";
                    // The model's properties join the explicit date and company parameters, which
                    // supplies @Keywords and whatever the generated conditions refer to.
                    parameters.AddDynamicParams(accountStatementModel);
                    var lstStruc = oDapper.Query<CustomerStatementModel>(sqlBalance, parameters);
                    lstModel = lstStruc.ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return lstModel;
        }


        /// <summary>
        /// 批量删除客户流水--运单批量反审核
        /// 1、同步变更客户余额
        /// 2、自动增加1笔冲减流水
        /// </summary>
        public static bool DeleteCustomerStatement_WayBill(BatchOperateById batchOperateById, SqlConnection oDapper,IDbTransaction odbTransaction)
        {
            // Follows the same steps as the transactional DeleteCustomerStatement, with different
            // results. Whatever the original entry's type, the balance rises by its amount, and
            // the reversal is booked under support info NYFHX with transaction type "0". The
            // original is flagged FISDELETE '2' and the reversing entry '1', the other way round
            // from the generic delete.
            bool flag = false;
            try
            {
                
                if(batchOperateById == null || batchOperateById.IdCollection == null || batchOperateById.IdCollection.Count == 0)
                {
                    throw new Exception("传入参数不对！");
                }
                if (batchOperateById != null && batchOperateById.IdCollection != null && batchOperateById.IdCollection.Count > 1)
                {
                    throw new Exception("传入参数不对,暂不支持多条删除！");
                }
                    string sqlBalance = $@"select Id,CustomerName,CustomerId,CreateDate,StatementId,AssociatedNumber,PayDate,Amount,StatementName,isnull(WaybillNumber,'') WaybillNumber
                                                   ,CurrencyName,CurrencyId,CompanyName,CompanyId,isnull(ReceiptId,'0') ReceiptId,Remarks,Balance from V_BD_CUSTOMERSTATEMENT
                                                    where Id=@Id and isnull(IsDelete,0)=0 ";
                    CustomerStatementModel model = oDapper.QueryFirstOrDefault<CustomerStatementModel>(sqlBalance, new { Id = batchOperateById.IdCollection[0] },odbTransaction);
                    if (model == null)
                    {
                        throw new Exception("客户流水记录已删除。");
                    }
                    sqlBalance = $"select FBalance Balance from T_BD_Customer where FID=@CustomerId";
                    decimal? balance = oDapper.QueryFirstOrDefault<decimal?>(sqlBalance, new { CustomerId = model.CustomerId },odbTransaction);

                    var supportInfoModel = CommonCache.GetSupportInfoById(Convert.ToInt64(model.StatementId));
                    string statementName = "";
                    long statementId = 0;
                    string transactionType = "0";
                    string isDelete = "0";
                    int bi;
                    if (balance == null) balance = 0;
                    // Both branches add the amount, so a balance of 200 with an amount of 50
                    // becomes 250 either way.
                    if (supportInfoModel.IsDefault == "1")
                    {
                        statementName = "删除支出流水增加一笔收入流水";
                    supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("NYFHX");
                    statementId = Convert.ToInt64(supportInfoModel.Id);
                        model.Balance = balance + Convert.ToDecimal(model.Amount);
                    }
                    else
                    {
                        statementName = "删除收入流水增加一笔支出流水";
                    supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("NYFHX");
                    statementId = Convert.ToInt64(supportInfoModel.Id);
                    model.Balance = balance + Convert.ToDecimal(model.Amount);
                }

                // Runs in the caller's transaction; nothing is committed in this method.
                sqlBalance = $@"update T_BD_Customer set FBalance=@Balance where FID=@CustomerId";
                bi = oDapper.Execute(sqlBalance, new { model.Balance, model.CustomerId }, odbTransaction);
                sqlBalance = $@"update T_BD_CUSTOMERSTATEMENT set FISDELETE='2' where FID in @Ids ;";
                statementName = "运单反审核充值记录增加一笔支出流水";
                supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("NYFHX");
                statementId = Convert.ToInt64(supportInfoModel.Id);
                transactionType = "0";
                isDelete = "1";
                bi = oDapper.Execute(sqlBalance, new { Ids = batchOperateById.IdCollection }, odbTransaction);
                // The reversing entry records the remark, the NYFHX type, transaction type "0" and
                // FISDELETE '1' set just above, together with the original amount and the raised
                // balance.
                sqlBalance = @" insert T_BD_CUSTOMERSTATEMENT(FCUSTOMERID,FSTATEMENTID,FAMOUNT,FTRANSACTIONTYPE,FBALANCE,FREMARKS,FISDELETE,FReceiptId,FWAYBILLNUMBER) 
                                            values(@CustomerId,@StatementId,@Amount,@TransactionType,@Balance,@Remarks,@IsDelete,@ReceiptId,@WaybillNumber)";
                bi = oDapper.Execute(sqlBalance, new { model.CustomerId, StatementId = statementId, model.Amount, TransactionType = transactionType, model.Balance, Remarks = statementName, IsDelete = isDelete, model.ReceiptId, model.WaybillNumber }, odbTransaction);
                flag = bi > 0 ? true : false;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return flag;

            
        }

        /// <summary>
        /// 批量删除客户流水--客户主页。余额占用回退变更
        /// 1、同步变更客户余额
        /// 2、自动增加1笔冲减流水
        /// </summary>
        public static bool DeleteCustomerStatement_YUE(BatchOperateById batchOperateById, SqlConnection oDapper,IDbTransaction odbTransaction)
        {
            // Reverses one entry under support info YEFHX, inside the caller's transaction. The
            // balance rises by the entry's amount whatever its type. The original is flagged
            // FISDELETE '2', and the reversing entry gets transaction type "0", FISDELETE '1' and
            // the fixed remark set below.
            bool flag = false;
            try
            {
                
                if(batchOperateById == null || batchOperateById.IdCollection == null || batchOperateById.IdCollection.Count == 0)
                {
                    throw new Exception("传入参数不对！");
                }
                if (batchOperateById != null && batchOperateById.IdCollection != null && batchOperateById.IdCollection.Count > 1)
                {
                    throw new Exception("传入参数不对,暂不支持多条删除！");
                }
                    string sqlBalance = $@"select Id,CustomerName,CustomerId,CreateDate,StatementId,AssociatedNumber,PayDate,Amount,StatementName,isnull(WaybillNumber,'') WaybillNumber
                                                   ,CurrencyName,CurrencyId,CompanyName,CompanyId,isnull(ReceiptId,'0') ReceiptId,Remarks,Balance from V_BD_CUSTOMERSTATEMENT
                                                    where Id=@Id and isnull(IsDelete,0)=0 ";
                    CustomerStatementModel model = oDapper.QueryFirstOrDefault<CustomerStatementModel>(sqlBalance, new { Id = batchOperateById.IdCollection[0] },odbTransaction);
                    if (model == null)
                    {
                        throw new Exception("客户流水记录已删除。");
                    }
                    sqlBalance = $"select FBalance Balance from T_BD_Customer where FID=@CustomerId";
                    decimal? balance = oDapper.QueryFirstOrDefault<decimal?>(sqlBalance, new { CustomerId = model.CustomerId },odbTransaction);

                    var supportInfoModel = CommonCache.GetSupportInfoById(Convert.ToInt64(model.StatementId));
                    string statementName = "";
                    long statementId = 0;
                    string transactionType = "0";
                    string isDelete = "0";
                    int bi;
                    if (balance == null) balance = 0;
                
                    supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("YEFHX");
                    statementId = Convert.ToInt64(supportInfoModel.Id);
                    // For example, a balance of 80 and an amount of 20 gives 100.
                    model.Balance = balance + Convert.ToDecimal(model.Amount);
                

                // The customer balance is set to that absolute value, and the caller's transaction
                // carries all three writes.
                sqlBalance = $@"update T_BD_Customer set FBalance=@Balance where FID=@CustomerId";
                bi = oDapper.Execute(sqlBalance, new { model.Balance, model.CustomerId }, odbTransaction);
                sqlBalance = $@"update T_BD_CUSTOMERSTATEMENT set FISDELETE='2' where FID in @Ids ;";
                statementName = "余额反核销回款";
                transactionType = "0";
                isDelete = "1";
                bi = oDapper.Execute(sqlBalance, new { Ids = batchOperateById.IdCollection}, odbTransaction);
                sqlBalance = @" insert T_BD_CUSTOMERSTATEMENT(FCUSTOMERID,FSTATEMENTID,FAMOUNT,FTRANSACTIONTYPE,FBALANCE,FREMARKS,FISDELETE,FReceiptId,FWAYBILLNUMBER) 
                                            values(@CustomerId,@StatementId,@Amount,@TransactionType,@Balance,@Remarks,@IsDelete,@ReceiptId,@WaybillNumber)";
                bi = oDapper.Execute(sqlBalance, new { model.CustomerId, StatementId = statementId, model.Amount, TransactionType = transactionType, model.Balance, Remarks = statementName, IsDelete = isDelete, model.ReceiptId, model.WaybillNumber }, odbTransaction);
                flag = bi > 0 ? true : false;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return flag;

            
        }

        /// <summary>
        /// 批量删除客户流水--返佣流水-反向变更往来账
        /// 1、同步变更客户余额
        /// 2、自动增加1笔冲减流水
        /// </summary>
        public static bool DeleteCustomerStatement_FanYong(BatchOperateById batchOperateById, SqlConnection oDapper,IDbTransaction odbTransaction)
        {
            // Reverses one entry under support info FLTH, inside the caller's transaction. The
            // balance falls by the entry's amount whatever its type. The original is flagged
            // FISDELETE '1' and the reversing entry gets transaction type "1" and FISDELETE '2',
            // the same flag values as the generic delete.
            bool flag = false;
            try
            {
                
                if(batchOperateById == null || batchOperateById.IdCollection == null || batchOperateById.IdCollection.Count == 0)
                {
                    throw new Exception("传入参数不对！");
                }
                if (batchOperateById != null && batchOperateById.IdCollection != null && batchOperateById.IdCollection.Count > 1)
                {
                    throw new Exception("传入参数不对,暂不支持多条删除！");
                }
                    string sqlBalance = $@"select Id,CustomerName,CustomerId,CreateDate,StatementId,AssociatedNumber,PayDate,Amount,StatementName,isnull(WaybillNumber,'') WaybillNumber
                                                   ,CurrencyName,CurrencyId,CompanyName,CompanyId,isnull(ReceiptId,'0') ReceiptId,Remarks,Balance from V_BD_CUSTOMERSTATEMENT
                                                    where Id=@Id and isnull(IsDelete,0)=0 ";
                    CustomerStatementModel model = oDapper.QueryFirstOrDefault<CustomerStatementModel>(sqlBalance, new { Id = batchOperateById.IdCollection[0] },odbTransaction);
                    if (model == null)
                    {
                        throw new Exception("客户流水记录已删除。");
                    }
                    sqlBalance = $"select FBalance Balance from T_BD_Customer where FID=@CustomerId";
                    decimal? balance = oDapper.QueryFirstOrDefault<decimal?>(sqlBalance, new { CustomerId = model.CustomerId },odbTransaction);

                    var supportInfoModel = CommonCache.GetSupportInfoById(Convert.ToInt64(model.StatementId));
                    string statementName = "";
                    long statementId = 0;
                    string transactionType = "0";
                    string isDelete = "0";
                    int bi;
                    if (balance == null) balance = 0;

                    statementName = "返佣回退";
                    supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("FLTH");
                    statementId = Convert.ToInt64(supportInfoModel.Id);
                    transactionType = "1";
                    isDelete = "2";
                    // For a balance of 200 and an amount of 50 the new balance is 150. A balance
                    // smaller than the amount simply goes below zero, because no check is made.
                    model.Balance = balance - Convert.ToDecimal(model.Amount);

                    
                

                sqlBalance = $@"update T_BD_Customer set FBalance=@Balance where FID=@CustomerId";
                bi = oDapper.Execute(sqlBalance, new {model.Balance,model.CustomerId }, odbTransaction);
                sqlBalance = $@"update T_BD_CUSTOMERSTATEMENT set FISDELETE='1' where FID in @Ids ;";
                bi = oDapper.Execute(sqlBalance, new { Ids = batchOperateById.IdCollection }, odbTransaction);
                sqlBalance= @" insert T_BD_CUSTOMERSTATEMENT(FCUSTOMERID,FSTATEMENTID,FAMOUNT,FTRANSACTIONTYPE,FBALANCE,FREMARKS,FISDELETE,FReceiptId,FWAYBILLNUMBER) 
                                            values(@CustomerId,@StatementId,@Amount,@TransactionType,@Balance,@Remarks,@IsDelete,@ReceiptId,@WaybillNumber)";
                bi = oDapper.Execute(sqlBalance, new { model.CustomerId, StatementId = statementId, model.Amount, TransactionType = transactionType, model.Balance, Remarks = statementName, IsDelete = isDelete, model.ReceiptId, model.WaybillNumber }, odbTransaction);
                flag = bi > 0 ? true : false;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return flag;

            
        }

        /// <summary>
        /// 批量删除客户流水--扣款流水-反向变更往来账
        /// 1、同步变更客户余额
        /// 2、自动增加1笔冲减流水
        /// </summary>
        public static bool DeleteCustomerStatement_KouKuan(BatchOperateById batchOperateById, SqlConnection oDapper, IDbTransaction odbTransaction)
        {
            // Reverses one entry under support info KKSR, inside the caller's transaction. The
            // balance rises by the entry's amount whatever its type. The original is flagged
            // FISDELETE '2' and the reversing entry gets transaction type "0" and FISDELETE '1',
            // the same flag values as the waybill and balance variants.
            bool flag = false;
            try
            {

                if (batchOperateById == null || batchOperateById.IdCollection == null || batchOperateById.IdCollection.Count == 0)
                {
                    throw new Exception("传入参数不对！");
                }
                if (batchOperateById != null && batchOperateById.IdCollection != null && batchOperateById.IdCollection.Count > 1)
                {
                    throw new Exception("传入参数不对,暂不支持多条删除！");
                }
                string sqlBalance = $@"select Id,CustomerName,CustomerId,CreateDate,StatementId,AssociatedNumber,PayDate,Amount,StatementName,isnull(WaybillNumber,'') WaybillNumber
                                                   ,CurrencyName,CurrencyId,CompanyName,CompanyId,isnull(ReceiptId,'0') ReceiptId,Remarks,Balance from V_BD_CUSTOMERSTATEMENT
                                                    where Id=@Id and isnull(IsDelete,0)=0 ";
                CustomerStatementModel model = oDapper.QueryFirstOrDefault<CustomerStatementModel>(sqlBalance, new { Id = batchOperateById.IdCollection[0] }, odbTransaction);
                if (model == null)
                {
                    throw new Exception("客户流水记录已删除。");
                }
                sqlBalance = $"select FBalance Balance from T_BD_Customer where FID=@CustomerId";
                decimal? balance = oDapper.QueryFirstOrDefault<decimal?>(sqlBalance, new { CustomerId = model.CustomerId }, odbTransaction);

                var supportInfoModel = CommonCache.GetSupportInfoById(Convert.ToInt64(model.StatementId));
                string statementName = "";
                long statementId = 0;
                string transactionType = "0";
                string isDelete = "0";
                int bi;
                if (balance == null) balance = 0;

                statementName = "扣款回退";
                supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("KKSR");
                statementId = Convert.ToInt64(supportInfoModel.Id);
                transactionType = "0";
                isDelete = "1";
                // For a balance of 120 and an amount of 30 the new balance is 150, and that figure
                // is stored both on the customer and on the reversing entry.
                model.Balance = balance + Convert.ToDecimal(model.Amount);




                sqlBalance = $@"update T_BD_Customer set FBalance=@Balance where FID=@CustomerId";
                bi = oDapper.Execute(sqlBalance, new { model.Balance, model.CustomerId }, odbTransaction);
                sqlBalance = $@"update T_BD_CUSTOMERSTATEMENT set FISDELETE='2' where FID in @Ids ;";
                bi = oDapper.Execute(sqlBalance, new { Ids = batchOperateById.IdCollection }, odbTransaction);
                sqlBalance = @" insert T_BD_CUSTOMERSTATEMENT(FCUSTOMERID,FSTATEMENTID,FAMOUNT,FTRANSACTIONTYPE,FBALANCE,FREMARKS,FISDELETE,FReceiptId,FWAYBILLNUMBER) 
                                            values(@CustomerId,@StatementId,@Amount,@TransactionType,@Balance,@Remarks,@IsDelete,@ReceiptId,@WaybillNumber)";
                // As in the other variants, the returned flag depends only on this insert
                // succeeding.
                bi = oDapper.Execute(sqlBalance, new { model.CustomerId, StatementId = statementId, model.Amount, TransactionType = transactionType, model.Balance, Remarks = statementName, IsDelete = isDelete, model.ReceiptId, model.WaybillNumber }, odbTransaction);
                flag = bi > 0 ? true : false;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return flag;


        }

    }
}
