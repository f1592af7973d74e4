/*
 * Provides Dapper data access for receipts, customer transaction history and bank accounts. Each
 * public method opens its own SqlConnection from ConfigHelper.GetDBConnectionValue(). The
 * exception is AddBankAccountStatement, which runs on the connection and transaction its caller
 * passes in. CancelReceipt and DeleteReceipt refuse audited receipts, undo waybill links, write an
 * operation log and commit one transaction. The query methods build a WHERE clause that starts
 * with "1=1" from fragments that CommonFunctionHelper.GetSearchFormate derives from the model, and
 * they null the fields they filter on by hand before that call reads the model. AddBankAccount and
 * ModifyBankAccount keep T_BD_ACCOUNTCOMPANY link rows in line with a comma-separated company
 * list. Every catch block rethrows to the caller.
 */
using Dapper;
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
    /// <summary>
    /// 收款类
    /// </summary>
    public partial class ReceiptDALHelper
    {
        /// <summary>
        /// 作废/反作废收款
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool CancelReceipt(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            IDbTransaction dbTransaction = null;
            bool isState = false;
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    conn.Open();
                    dbTransaction = conn.BeginTransaction();

                    // Dapper expands @Ids from IdCollection into an IN list. If any one of the
                    // selected receipts has audit status 1, the whole batch is rejected before any
                    // row is changed.
                    string sqlcommand = string.Format(@"select FID as Id from T_AR_RECEIPT where FId in @Ids and FAuditStatus=1;");

                    var receiptList = conn.Query<string>(sqlcommand, new { Ids = forbiddenModel.IdCollection }, dbTransaction).ToList();
                    // ToList never yields null here, so the Count check alone decides whether the
                    // batch is blocked.
                    if (receiptList != null && receiptList.Count > 0)
                    {
                        throw new Exception("选择的收款记录有已审核的不可作废，请反审核后再作废！！");
                    }

                    // The point reversal below runs only when LoginCompany equals this literal.
                    // Any other session goes straight to CommonFunctionDALHelper.Cancel.
                    if (userSession.LoginCompany == "蓝翼")
                    {
                        foreach (var id in forbiddenModel.IdCollection)
                        {
                           // QueryWaterList receives the receipt id as a string and a fixed type
                           // code. It is given neither conn nor dbTransaction.
                           List<WaterListModel> waterListModel=QueryWaterList(id.ToString(), "skjl");
                            foreach (var item in waterListModel)
                            {
                                // Only waybills that had points applied need undoing. Rows with
                                // PointsAmount of zero or less are skipped, for either Status.
                                if(item.PointsAmount > 0)
                                {
                                    // Status 1 is the only direction that reverses points. Worked
                                    // example: PointsAmount 20 with FACTUALPAYMENT 80 leaves
                                    // FACTUALPAYMENT at 100 and FPOINTSAMOUNT at 0. The write-off
                                    // status is cleared, the waybill's negative FINTEGRAL point
                                    // records are deleted and its link to this receipt is removed.
                                    if (forbiddenModel.Status == 1)
                                    {
                                        var insertNum = conn.Execute("delete T_BD_POINTSRECORD where FwaybillId=@WayBillId and FINTEGRAL<0 ", new { WayBillId = item.WayBillId }, dbTransaction);
                                        insertNum = conn.Execute("update T_SAL_WAYBILL_FEE set FWRITEOFFSTATUS='',FACTUALPAYMENT=FACTUALPAYMENT+@PointsAmount,FPOINTSAMOUNT=0 where FWAYBILLID=@WayBillId", new { PointsAmount = item.PointsAmount, WayBillId = item.WayBillId }, dbTransaction);

                                        insertNum = conn.Execute("delete T_SAL_WAYBILL_R where FWAYBILLID =@WayBillId and FRECEIPTID=@ReceiptId; ", new { WayBillId = item.WayBillId, ReceiptId = id }, dbTransaction);
                                    }
                                    else
                                    {
                                        // Any other Status on a waybill that carries points stops
                                        // the whole call. Because the transaction is not
                                        // committed, disposing the connection rolls back the
                                        // reversals already done for earlier waybills or receipts
                                        // in this batch.
                                        throw new Exception($"运单{item.Number}的单据不允许反作废 该单已有积分金额");
                                    }
                                }
                            }
                            //写入日志
                            CommonDALHelper.WriteOperateLog(new OperationLogModel()
                            {
                                UserId = userSession.UserId,
                                BillId = StringHelper.ToLong(id),
                                TableName = DBTableName.Receipt,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = "作废收款单",
                                Contents = $"作废收款单 id:{id}",
                                JsonData = JsonConvert.SerializeObject(waterListModel)

                            }, conn, dbTransaction);
                        }
                    }
                    // Cancel receives userSession and forbiddenModel but not this connection or
                    // transaction. Its changes are therefore not covered by dbTransaction, which
                    // is committed right after it.
                    isState = CommonFunctionDALHelper.Cancel(userSession, DBTableName.Receipt, forbiddenModel);
                   
                    // The commit is reached only after Cancel returns without throwing. If Cancel
                    // throws, the point reversals and log rows are rolled back when the connection
                    // is disposed.
                    dbTransaction.Commit();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // The result is whatever CommonFunctionDALHelper.Cancel reported. A blocked batch
            // never gets here, because it throws instead.
            return isState;
        }
        /// <summary>
        /// 删除收款记录
        /// </summary>
        /// <param name="receiptModel"></param>
        /// <returns></returns>
        public static bool DeleteReceipt(ReceiptModel receiptModel)
        {
            bool isState = false;
            IDbTransaction dbTransaction = null;
            try
            {
                // Id is nullable, so null, zero and negative ids are all rejected before any
                // connection is opened.
                if (receiptModel == null || receiptModel.Id == null || receiptModel.Id <= 0)
                {
                    throw new Exception("删除收款记录必须传入Id.");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The connection was just created and is always closed at this point, so this
                    // opens it before the transaction begins.
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    dbTransaction = conn.BeginTransaction();
                    string sqlcommand = "";
                    // The stored audit status decides, whatever AuditStatus the caller sends:
                    // an audited receipt is never deleted.
                    sqlcommand = string.Format(@"select FID as Id from T_AR_RECEIPT where FId=@Id and FAuditStatus='1';");
                    // The stored audit status decides the outcome. QueryFirstOrDefault<long>
                    // yields 0 when no audited row matches, so both unaudited and missing receipts
                    // pass this check.
                    var s = conn.QueryFirstOrDefault<long>(sqlcommand, new { Id = receiptModel.Id }, dbTransaction);
                    if (s > 0)
                    {
                        throw new Exception("收款记录已审核不可删除,如需修改请联系客户。");
                    }

                    // The receipt row is deleted first. Its waybill links are removed only when
                    // that delete actually hit a row.
                    sqlcommand = string.Format(@"delete T_AR_RECEIPT  where FId=@Id ;");
                    var a = conn.Execute(sqlcommand, new { Id = receiptModel.Id }, dbTransaction);
                    // When no receipt has this Id, a is 0 and T_SAL_WAYBILL_R is left untouched.
                    // The log is still written and the method still returns true.
                    if (a > 0)
                    {
                        sqlcommand = string.Format(@"delete T_SAL_WAYBILL_R where FRECEIPTID=@ReceiptId;");
                        var b = conn.Execute(sqlcommand, new { ReceiptId = receiptModel.Id }, dbTransaction);
                    }
                    
                    //写入日志
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = receiptModel.ModifierId,
                        BillId = receiptModel.Id,
                        TableName = DBTableName.Receipt,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "删除收款记录",
                        Contents = $"收款记录已删除,金额为：{receiptModel.Amount}",
                        JsonData = JsonConvert.SerializeObject(receiptModel)

                    }, conn, dbTransaction);

                    // The delete, the link removal and the log row are committed together. If any
                    // of them throws, disposing the connection rolls all of them back.
                    dbTransaction.Commit();
                    isState = true;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

            return isState;
        }
        /// <summary>
        /// 查询客户账户变动记录
        /// </summary>
        /// <param name="transactionRecords"></param>
        /// <returns></returns>
        public static List<TransactionRecordsModel> QueryTransactionRecords(TransactionRecordsModel transactionRecords)
        {
            List<TransactionRecordsModel> transactionRecordList = new List<TransactionRecordsModel>();
            try
            {
                // MethodTypeName only chooses which query runs. It is kept in flag and nulled
                // before GetSearchFormate and DynamicParameters read the model.
                string flag = transactionRecords.MethodTypeName;
                transactionRecords.MethodTypeName = null;
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<TransactionRecordsModel>(transactionRecords);
                // The remaining model properties become named parameters, such as @CustomerId and
                // @Id, which the SQL below refers to.
                DynamicParameters parameters = new DynamicParameters(transactionRecords);
                string whereClause = " 1=1 ";
                // When a primary-key fragment exists, only Id=@Id is added and QueryField is
                // ignored. The date range below still applies.
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    whereClause += string.Format(@" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    whereClause += " and " + searchFormateModel.QueryField;

                if (!string.IsNullOrWhiteSpace(transactionRecords.BegEndDate))
                {
                    // BegEndDate must have the form "from - to", with spaces around the dash. If
                    // the separator is missing, dd has one element and dd[1] throws.
                    string[] dd = transactionRecords.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // DATEDIFF in days makes both ends inclusive and ignores the time of day.
                    // PaidDate passes when its day is on or after BegDateFrom and on or before
                    // BegDateTo.
                    whereClause += " and DATEDIFF(dd,PaidDate,@BegDateFrom)<=0 and DATEDIFF(dd,PaidDate,@BegDateTo)>=0 ";
                    parameters.Add("BegDateFrom", dd[0]);
                    parameters.Add("BegDateTo", dd[1]);
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Unions three row sources for one customer. The first is audited, uncancelled
                    // receipts whose Status equals the literal, tagged 'FY'. The second is all
                    // other audited, uncancelled receipts, tagged 'Recharge'. The third is
                    // write-off records. For 'FY' rows, Remarks loses its first two and last two
                    // characters: "ab1234cd" (length 8) becomes SUBSTRING(…,3,4) = "1234", and a
                    // length of 4 or less gives ''. 'Recharge' rows show Remarks only for negative
                    // amounts. A write-off row is 'Container' only when it has no waybill number
                    // but its container has an inside number. Otherwise it is 'Order', with the
                    // waybill number or r.WaybillNumber as the remark. The outer whereClause
                    // filters the union's output columns, and the newest rows come first.
                    string sqlcommand = string.Format(@"SELECT *  FROM  (
                                                      SELECT'FY' AS TransactionType,
                                                            CASE 
                                                                WHEN LEN(Remarks) <= 4 THEN '' 
                                                                ELSE SUBSTRING(Remarks, 3, LEN(Remarks) - 4) 
                                                                END as Remark, CustomerId, Amount AS Amount, PaidDate,  CurrencyNumber, CurrencyName, CONVERT ( VARCHAR ( 50 ), AuditStatus ) AS Status 
                                                                FROM V_AR_Receipt 
                                                               WHERE 1=1  AND CustomerId =@CustomerId   AND CancelStatus = 0  and Status='返佣' AND AuditStatus = 1 UNION ALL
                                                      SELECT
                                                                'Recharge' AS TransactionType,
                                                                CASE  WHEN Amount >= 0 THEN '' 
                                                                ELSE Remarks 
                                                                END as Remark,  CustomerId, Amount AS Amount, PaidDate, CurrencyNumber, CurrencyName,
                                                                CONVERT ( VARCHAR ( 50 ), AuditStatus ) AS Status 
                                                              FROM
                                                                V_AR_Receipt 
                                                              WHERE  1=1 AND CustomerId =@CustomerId  AND CancelStatus = 0   and Status<>'返佣' AND AuditStatus = 1 
                                                    UNION ALL
                                                              SELECT case
                                                                         when w.FNUMBER is NULL then
                                                                             case
                                                                                 when c.FINSIDENO is null then 'Order'
                                                                                 else 'Container'
                                                                                 end
                                                                         else
                                                                             'Order'
                                                                         end        AS TransactionType,
                                                                     case
                                                                         when w.FNUMBER is NULL then
                                                                             case
                                                                                 when c.FINSIDENO is null then r.WaybillNumber
                                                                                 else c.FINSIDENO
                                                                                 end
                                                                         else
                                                                             w.FNUMBER
                                                                         end        as Remark, 
                                                                CustomerId, WriteOffAmount AS Amount,
                                                                CreateDate AS PaidDate, CurrencyNumber,  CurrencyName, '已付款' AS Status 
                                                              FROM  V_AR_WriteOffRecords r
                                                              left join T_AR_RECEIVABLE rece on rece.FID = r.SrcId
                                                              left join T_SAL_CONTAINER c on c.FID = rece.FCONTAINERID
                                                              left join T_SAL_WAYBILL w on w.FID = rece.FWAYBILLID
                                                              WHERE 1=1  and CustomerId =@CustomerId  ) a  where {0} order by PaidDate desc ;", whereClause);

                    // GetCost swaps in a write-off-only query. Its remark is WayBillNumber,
                    // falling back to SrcId when that is null. The same whereClause and parameters
                    // apply, so every column the filter names must exist here too.
                    if (flag == "GetCost")
                    {
                        sqlcommand = string.Format(@"SELECT *  FROM  (
                                                              SELECT 'Order' AS TransactionType, isnull( WayBillNumber, SrcId ) as Remark, CustomerId, WriteOffAmount AS Amount,
                                                                CreateDate AS PaidDate, CurrencyNumber,  CurrencyName, '已付款' AS Status 
                                                              FROM  V_AR_WriteOffRecords 
                                                              WHERE 1=1  and CustomerId =@CustomerId  ) a  where {0} order by PaidDate desc ;", whereClause);
                    }

                    // Both query shapes are mapped onto TransactionRecordsModel by column name.
                    transactionRecordList = conn.Query<TransactionRecordsModel>(sqlcommand, parameters).ToList();

                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

            return transactionRecordList;
        }
        /// <summary>
        /// 查询代理商收款记录
        /// </summary>
        /// <returns></returns>
        public static List<ReceiptModel> QueryAgentReceipt(UserSession userSession, ReceiptModel receiptModel)
        {
            List<ReceiptModel> receiptModels = new List<ReceiptModel>();
            try
            {
                long custId = 0;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var sql = "select Id from V_BD_CUSTOMER where Id ={0}";
                    // The customer id is formed from the literal 1000000 and userSession.Company.
                    // FirstOrDefault yields 0 when V_BD_CUSTOMER has no such row.
                    custId = conn.Query<long>(string.Format(sql, 1000000 + userSession.Company)).FirstOrDefault();

                }
                // Any CustomerId the caller sent is overwritten, so the result is limited to the
                // customer derived from the session.
                receiptModel.CustomerId = custId;

                // The shared receipt query is reused with a null session, and the filtering is
                // left to receiptModel.
                receiptModels = ReceiptDALHelper.QueryReceipt(null, receiptModel);

            }
            catch (Exception ex)
            {

                throw ex;
            }

            return receiptModels;
        }
        /// <summary>
        /// 增加银行账户
        /// </summary>
        /// <param name="bankAccountModel"></param>
        /// <returns></returns>
        public static bool AddBankAccount(BankAccountModel bankAccountModel)
        {
            bool isState = false;
            try
            {
                List<string> listcompany = new List<string>();
                // NCompany holds comma-separated company ids. It is kept for the link table and
                // nulled before GetSearchFormate reads the model.
                if (!string.IsNullOrWhiteSpace(bankAccountModel.NCompany))
                {
                    listcompany = bankAccountModel.NCompany.Split(new char[] { ',' }).ToList();
                    bankAccountModel.NCompany = null;
                }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<BankAccountModel>(bankAccountModel);
                // A null format result means the model had nothing to insert.
                if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // SCOPE_IDENTITY() in the same batch returns the FID generated by this insert,
                    // and QueryFirstOrDefault<int> reads it back as BankAccountId.
                    string sqlCommand = string.Format(@"insert T_BD_BANKACCOUNT {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                    int BankAccountId = conn.QueryFirstOrDefault<int>(sqlCommand, bankAccountModel);
                    // Link rows are written only when an identity came back.
                    isState = BankAccountId > 0;
                    if (isState)
                    {
                        sqlCommand = string.Format(@"insert T_BD_ACCOUNTCOMPANY(FACCOUNTID,FCOMPANYID) values");
                        // Builds one multi-row VALUES list. For "3,7" the text becomes "
                        // (@AccountId,@CompanyId0), (@AccountId,@CompanyId1)," before the trailing
                        // comma is cut. An empty NCompany adds no link rows, and duplicate ids in
                        // the list produce duplicate rows.
                        if (listcompany != null && listcompany.Count > 0)
                        {
                            DynamicParameters parameters = new DynamicParameters();
                            parameters.Add("AccountId", BankAccountId);
                            int index = 0;
                            foreach (string s in listcompany)
                            {
                                sqlCommand += $" (@AccountId,@CompanyId{index}),";
                                parameters.Add($"CompanyId{index}", s);
                                index++;
                            }
                            sqlCommand = sqlCommand.Substring(0, sqlCommand.Length - 1);
                            // This insert and the account insert share no transaction. If it
                            // throws, the account row remains and the exception reaches the
                            // caller.
                            conn.Execute(sqlCommand, parameters);
                        }


                    }
                }

            }
            catch (Exception ex)
            {

                throw ex;
            }

            return isState;
        }
        /// <summary>
        /// 修改银行账户
        /// </summary>
        /// <param name="bankAccountModel"></param>
        /// <returns></returns>
        public static bool ModifyBankAccount(BankAccountModel bankAccountModel)
        {
            bool isState = false;
            try
            {
                IDbTransaction dbTransaction = null;
                List<string> listcompany = new List<string>();
                if (!string.IsNullOrWhiteSpace(bankAccountModel.NCompany))
                {
                    listcompany = bankAccountModel.NCompany.Split(new char[] { ',' }).ToList();
                    // As in AddBankAccount, the company list is kept apart from the model so only
                    // T_BD_ACCOUNTCOMPANY receives it.
                    bankAccountModel.NCompany = null;
                }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<BankAccountModel>(bankAccountModel);
                if (searchFormateModel == null) throw new Exception("更新内容不能为空！");
                // PKField becomes the UPDATE's WHERE clause, so an update without a primary key is
                // refused rather than run against every row.
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField)) throw new Exception("更新时不能没有主键！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    dbTransaction = conn.BeginTransaction();
                    string sqlCommand = string.Format(@"Update T_BD_BANKACCOUNT set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                    // If no row is updated, isState stays false and the transaction is never
                    // committed. Disposing the connection rolls it back.
                    int num = conn.Execute(sqlCommand, bankAccountModel, dbTransaction);
                    isState = num > 0;
                    if (isState)
                    {
                        // isState is set back to true only after the commit below succeeds.
                        isState = false;
                        // An empty or missing NCompany leaves the existing company links exactly
                        // as they were; it does not clear them.
                        if (listcompany != null && listcompany.Count > 0)
                        {
                            // Links whose company is no longer in the new list are removed first.
                            // What remains is then read back.
                            conn.Execute("delete T_BD_ACCOUNTCOMPANY where FACCOUNTID=@AccountId and FCOMPANYID not in @CompanyId;", new { AccountId = bankAccountModel.Id, CompanyId = listcompany }, dbTransaction);

                            var fid = conn.Query<string>("select FCOMPANYID from T_BD_ACCOUNTCOMPANY where FACCOUNTID=@AccountId;", new { AccountId = bankAccountModel.Id }, dbTransaction).ToList();   //原有公司id

                            // Only ids not already linked are inserted. Example: existing links
                            // {3,5} and new list "3,7". Link 5 is deleted, fid is {3}, result is
                            // {7}, and one row (AccountId,7) is inserted. Except also drops
                            // duplicates within the list.
                            var result = listcompany.Except(fid).ToList();   //去掉已有的，剩下新添加的

                            sqlCommand = string.Format(@"insert T_BD_ACCOUNTCOMPANY(FACCOUNTID,FCOMPANYID) values");
                            if (result != null && result.Count > 0)
                            {
                                DynamicParameters parameters = new DynamicParameters();
                                parameters.Add("AccountId", bankAccountModel.Id);
                                int index = 0;
                                foreach (string s in result)
                                {
                                    sqlCommand += $" (@AccountId,@CompanyId{index}),";
                                    parameters.Add($"CompanyId{index}", s);
                                    index++;
                                }
                                sqlCommand = sqlCommand.Substring(0, sqlCommand.Length - 1);
                                // This insert joins dbTransaction, so the update, the deletes and
                                // the inserts commit or roll back together.
                                conn.Execute(sqlCommand, parameters, dbTransaction);
                            }
                        }

                        dbTransaction.Commit();
                        isState = true;
                    }
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

            return isState;
        }
        /// <summary>
        /// 删除银行账户
        /// </summary>
        /// <param name="batchOperateById"></param>
        /// <returns></returns>
        public static bool DeleteBankAccount(BatchOperateById batchOperateById)
        {
            bool isState = false;
            try
            {
                if (batchOperateById == null || batchOperateById.IdCollection == null || batchOperateById.IdCollection.Count == 0)
                {
                    throw new Exception("传入参数不对！");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Both deletes skip any account that a non-cancelled receipt (FCANCELSTATUS=0)
                    // still references. Such accounts keep both their row and their company links,
                    // and the other ids in the batch are still deleted.
                    string Command = string.Format(@"delete T_BD_BANKACCOUNT where FID in @Ids and FId not in (select FACCOUNTID from T_AR_RECEIPT where FACCOUNTID in @Ids and FCANCELSTATUS=0 );
                                                  delete T_BD_ACCOUNTCOMPANY where FACCOUNTID in @Ids and FACCOUNTID not in (select FACCOUNTID from T_AR_RECEIPT where FACCOUNTID in @Ids and FCANCELSTATUS=0);  ");
                    // num counts rows deleted across both statements. The result is false only
                    // when every id was skipped or none existed.
                    int num = conn.Execute(Command, new { Ids = batchOperateById.IdCollection });
                    isState = num > 0;
                }

            }
            catch (Exception ex)
            {

                throw ex;
            }
            return isState;
        }
        /// <summary>
        /// 查询银行账户
        /// </summary>
        /// <param name="bankAccountModel"></param>
        /// <param name="oUserSession"></param>
        /// <returns></returns>
        public static List<BankAccountModel> QueryBankAccount(BankAccountModel bankAccountModel, UserSession oUserSession)
        {
            List<BankAccountModel> bankAccounts = new List<BankAccountModel>();
            try
            {
                DynamicParameters parameters = new DynamicParameters();
                string whereClause = " 1=1 ";
                // Each hand-built filter uses a parameter with a Filter prefix and nulls the model
                // field. GetSearchFormate therefore does not see the field, and AddDynamicParams
                // at the end does not carry it.
                if (!string.IsNullOrWhiteSpace(bankAccountModel.CompanyType))
                {
                    whereClause += "and  a.Id in (select FACCOUNTID from T_BD_ACCOUNTCOMPANY where FCOmpanyId  in (select a.ID from V_BD_COMPANY a  where a.CompanyType = @FilterCompanyType) )";
                    parameters.Add("FilterCompanyType", bankAccountModel.CompanyType);
                    bankAccountModel.CompanyType = null;
                }  
                if (!string.IsNullOrWhiteSpace(bankAccountModel.CompanyId))
                {
                    whereClause += "and  a.Id in (select FACCOUNTID from T_BD_ACCOUNTCOMPANY where FCOmpanyId  in (select a.FID from T_BD_COMPANY a  where a.FID = @FilterCompanyId)) ";
                    parameters.Add("FilterCompanyId", bankAccountModel.CompanyId);
                    bankAccountModel.CompanyId = null;
                }
                // CompanyIds works only as a switch. The list actually used is
                // oUserSession.AllCompany, placed into the SQL text, so this branch needs a
                // non-null oUserSession.
                if (!string.IsNullOrWhiteSpace(bankAccountModel.CompanyIds))
                {
                    whereClause += $"and  a.Id in (select FACCOUNTID from T_BD_ACCOUNTCOMPANY where FCOmpanyId  in ({oUserSession.AllCompany})) ";
                    bankAccountModel.CompanyIds = null;
                }
                // Ids is split on commas into an array, which Dapper expands for IN @FilterIds.
                // Ids is nulled whether or not it was set.
                if (!string.IsNullOrWhiteSpace(bankAccountModel.Ids))
                {
                    whereClause += "and  a.Id in @FilterIds ";
                    parameters.Add("FilterIds", bankAccountModel.Ids.Split(new char[] { ',' }));
                }
                bankAccountModel.Ids = null;
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<BankAccountModel>(bankAccountModel);
                // A missing session or an empty PostName restricts the result to accounts whose
                // CustomerShow equals the literal.
                if (oUserSession== null || string.IsNullOrEmpty(oUserSession.PostName) )
                {
                    whereClause += $" and CustomerShow='是' ";
                }
                // Id is written straight into the clause. Zero or less adds no Id filter.
                if (bankAccountModel.Id > 0) whereClause += $" and Id='{bankAccountModel.Id }'";
                if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField)) whereClause += " and " + searchFormateModel.QueryField;
                // @Keywords is not added here. It reaches the query through
                // AddDynamicParams(bankAccountModel) before execution, giving a substring match on
                // BankName.
                if (!string.IsNullOrWhiteSpace(bankAccountModel.Keywords))
                {
                    whereClause += " and BankName like '%' + @Keywords + '%'";
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The view is joined to T_BD_BANKACCOUNT to read FDEFAULTSELECT. Derived table
                    // c turns each account's link rows into comma lists through FOR XML PATH, and
                    // STUFF removes the leading comma: links 3 and 7 give ",3,7", which becomes
                    // "3,7". That is the same format NCompany takes on input. Because of the LEFT
                    // JOIN, accounts with no links get null NCompany and NCompanyName.
                    string sqlCommand = string.Format(@"SELECT
                                                      a.BANKNUMBER,
                                                      Id,
                                                      BankName,
                                                      CreateDate,
                                                      BankDescribe,
                                                      BankImage,
                                                      Seq,
                                                      self.FDEFAULTSELECT as DefaultSelect,
                                                      CustomerShow,
                                                      NCompanyName,
                                                      NCompany,
                                                      CurrencyName,
                                                      CurrencyId,
                                                      Balance,
                                                      ForbidStatus 
                                                    FROM
                                                      V_BD_BankAccount a
                                                      INNER JOIN T_BD_BANKACCOUNT self ON self.fid= a.Id
                                                      LEFT JOIN (
                                                      SELECT
                                                        FACCOUNTID,
                                                        NCompany = STUFF(
                                                          (
                                                          SELECT
                                                            ',' + CONVERT ( VARCHAR, FCOMPANYID ) 
                                                          FROM
                                                            dbo.T_BD_ACCOUNTCOMPANY b 
                                                          WHERE
                                                            a.FACCOUNTID = b.FACCOUNTID FOR xml path ( '' ) 
                                                          ),
                                                          1,
                                                          1,
                                                          '' 
                                                        ),
                                                        NCompanyName = STUFF(
                                                          (
                                                          SELECT
                                                            ',' + c.FCOMPANYNAME 
                                                          FROM
                                                            dbo.T_BD_ACCOUNTCOMPANY b
                                                            LEFT JOIN T_BD_COMPANY c ON c.FID= b.FCOMPANYID 
                                                          WHERE
                                                            a.FACCOUNTID = b.FACCOUNTID FOR xml path ( '' ) 
                                                          ),
                                                          1,
                                                          1,
                                                          '' 
                                                        ) 
                                                      FROM
                                                        dbo.T_BD_ACCOUNTCOMPANY a 
                                                      GROUP BY
                                                      FACCOUNTID 
                                                      ) c ON c.FACCOUNTID= a.Id
                                                                where  {0} order by Seq", whereClause);

                    // The model's remaining properties are merged in, supplying parameters such as
                    // @Keywords and those referenced by QueryField.
                    parameters.AddDynamicParams(bankAccountModel);
                    bankAccounts = conn.Query<BankAccountModel>(sqlCommand, parameters).ToList();

                }
            }
            catch (Exception ex)
            {
                throw ex;

            }
            return bankAccounts;
        }
        /// <summary>
        /// 增加账户交易历史记录
        /// </summary>
        /// <param name="accountStatementModel"></param>
        /// <param name="oDapper"></param>
        /// <param name="odbTransaction"></param>
        /// <returns></returns>
        public static bool AddBankAccountStatement(BankAccountStatementModel accountStatementModel, SqlConnection oDapper, IDbTransaction odbTransaction)
        {
            bool isState = false;
            try
            {
                Double num = 0;
                // Runs entirely on the caller's connection and transaction. The caller owns the
                // commit, and the balance read and balance write below happen inside that
                // transaction.
                if (accountStatementModel == null)
                {
                    throw new Exception("插入内容不能为空！");
                }

                // AccountId and StatementId are nullable. Null, zero and negative values are all
                // rejected before any query runs.
                if (accountStatementModel.AccountId == null || accountStatementModel.AccountId <= 0)
                {
                    throw new Exception("请选择银行账户！");
                }
                if (accountStatementModel.StatementId == null || accountStatementModel.StatementId <= 0)
                {
                    throw new Exception("请选择流水类型！");
                }

                string sql = @"select FBalance Balance from T_BD_BankAccount where FID=@AccountId";
                // A missing account row or a null FBalance gives null, which is then treated as a
                // balance of 0.
                var Balance = oDapper.QueryFirstOrDefault<decimal?>(sql, new { AccountId = accountStatementModel.AccountId }, odbTransaction);
                SupportInfoModel supportInfoModel = CommonCache.GetSupportInfoById(Convert.ToInt64(accountStatementModel.StatementId)); //银行账户变更类型
                if (Balance == null)
                {
                    Balance = 0;
                }
                if (supportInfoModel.IsDefault == "1")
                {//默认支出
                    // An outflow may not overdraw the account. With Balance 100, Amount 30 leaves
                    // 70, while Amount 150 throws and nothing is written.
                    if (Balance < accountStatementModel.Amount)
                    {
                        throw new Exception($"当前账户余额为{Balance}，不够支出{accountStatementModel.Amount}");
                    }
                    accountStatementModel.Balance = Balance - Convert.ToDecimal(accountStatementModel.Amount);
                }
                else
                {//默认收入

                    // An inflow has no upper check: Balance 100 with Amount 30 gives 130.
                    accountStatementModel.Balance = Balance + Convert.ToDecimal(accountStatementModel.Amount);


                }
                // Balance was assigned to the model before GetSearchFormate reads it, so the new
                // running balance is available to the insert.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<BankAccountStatementModel>(accountStatementModel);

                if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                sql = string.Format(@"insert T_AR_ACCOUNTSTATEMENT {0}
                                                                values {1};", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                num = oDapper.Execute(sql, accountStatementModel, odbTransaction);
                isState = num > 0;
                // The account's FBalance is overwritten with the computed balance only when the
                // statement insert affected a row.
                if (isState)
                {
                    sql = string.Format(@"update T_BD_BankAccount set FBalance=@Balance where FID=@AccountId");
                    var a = oDapper.Execute(sql, new { Balance = accountStatementModel.Balance, AccountId = accountStatementModel.AccountId }, odbTransaction);
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

            return isState;
        }
    }
}
