/*
 * Records fund-flow rows in T_AR_CAPITALFLOW for receipts. Approving a receipt adds its amount,
 * and revoking approval adds the negated amount. Completing a write-off adds negative rows grouped
 * by waybill, and cancelling one adds matching positive rows. Each public method builds
 * CapitalFlowModel rows, reading receipt data through TransModel where needed, then hands each row
 * to AddData, which chains a running balance per currency and customer before inserting. All SQL
 * runs on the caller's connection and transaction, so the caller decides commit or rollback, and
 * every public method holds the shared static lock while it works.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Model;
using Dapper;
using System.Data;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL.WriteOff
{
    /// <summary>
    /// 核销资金流水dal
    /// </summary>
    public class WriteOffRecordHelper
    {
        /// <summary>
        /// Shared by all public methods so that AddData's read of the last balance and its insert
        /// of the next row are not interleaved by another thread in this process; it does nothing
        /// across processes.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// 记录类型
        /// </summary>
        public enum RecordType
        {
            /// <summary>
            /// 支出
            /// </summary>
            PayBill,
            /// <summary>
            /// 收入
            /// </summary>
            DePayBill,
            /// <summary>
            /// 收款单审核
            /// </summary>
            Audit,
            /// <summary>
            /// 收款单弃审
            /// </summary>
            DeAudit,
            /// <summary>
            /// 手动新增收款单操作
            /// </summary>
            AddReceipt,
            /// <summary>
            /// 手动修改收款单操作
            /// </summary>
            ChangeReceipt,
            /// <summary>
            /// 余额核销
            /// </summary>
            BalanceWriteOff
        }

        /// <summary>
        /// 收款单信息录入资金认流水
        /// </summary>
        /// <param name="ReceiptId"></param>
        /// <param name="oDapper"></param>
        public static bool AddReceipt(long? ReceiptId, ReceiptModel receiptModel, RecordType type, long? user_id, SqlConnection oDapper,IDbTransaction odbTransaction)
        {
            lock (_lock)
            {
                // Only receipts whose AuditStatus is the string "1" produce a row; any other value
                // returns false and writes nothing.
                if (receiptModel.AuditStatus != "1")
                {
                    return false;
                }
                // The amount keeps the receipt's sign and is added to the balance as is; WayBillId
                // is left unset because this row is tied to the receipt as a whole.
                CapitalFlowModel model = new CapitalFlowModel
                {
                    CurrencyId = receiptModel.CurrencyId,
                    CapitalType = type.ToStr(""),
                    ReceiptId = ReceiptId,
                    Amount = receiptModel.Amount,
                    CustomerId = receiptModel.CustomerId,
                    CreaterId = user_id,
                    CreateDate = DateTime.Now.ToString("yyyy-MM-dd  HH:mm:ss")
                };
                // AddData fills in Balance on this model before inserting; its return value is not
                // used.
                AddData(model, oDapper, odbTransaction);
                return true;
            }
        }

        /// <summary>
        /// 审核
        /// </summary>
        /// <returns></returns>
        public static bool Audit(long? ReceiptId, long? user_id, SqlConnection oDapper, IDbTransaction odbTransaction)
        {
            lock (_lock)
            {
                // Rejected before any query, so no ledger row can be written against a receipt id
                // that converts to 0.
                if (ReceiptId.ToLong() == 0)
                {
                    throw new Exception("记录资金流水异常,收款ID为0");
                }
                // No approval check here, so the row is built from whatever amount is stored on
                // the receipt, whatever its status.
                CapitalFlowModel model = TransModel(ReceiptId, oDapper, odbTransaction);
                if (model == null)
                {
                    throw new Exception("记录资金流水异常,获取收款失败");
                }
                model.CapitalType = RecordType.Audit.ToStr("");
                model.CreaterId = user_id;
                AddData(model, oDapper, odbTransaction);
                return true;
            }
        }

        /// <summary>
        /// 弃审
        /// </summary>
        /// <returns></returns>
        public static bool DeAudit(long? ReceiptId, long? user_id, SqlConnection oDapper, IDbTransaction odbTransaction)
        {
            int neg = -1;
            lock (_lock)
            {
                if (ReceiptId.ToLong() == 0)
                {
                    throw new Exception("记录资金流水异常,收款ID为0");
                }
                CapitalFlowModel model = TransModel(ReceiptId, oDapper, odbTransaction);
                if (model == null)
                {
                    throw new Exception("记录资金流水异常,获取收款失败");
                }
                model.CapitalType = RecordType.DeAudit.ToStr("");
                model.CreaterId = user_id;
                // Negating makes DeAudit the reverse of Audit: a 500 receipt gives +500 on Audit
                // and -500 here, leaving the chained balance where it started.
                model.Amount = model.Amount * neg;
                AddData(model, oDapper, odbTransaction);
                return true;
            }
        }

        /// <summary>
        /// 完成核销的流水记录
        /// </summary>
        /// <param name="ReceiptId"></param>
        /// <returns></returns>
        public static bool ReceiptUsed(long? ReceiptId, List<WaterListModel> WaterList, long? user_id, SqlConnection oDapper, IDbTransaction odbTransaction) {
            int neg = -1;
            lock (_lock) {
                // An empty or null list returns false with nothing written.
                if (WaterList == null || WaterList.Count == 0)
                {
                    return false;
                }
                // With the approval check on, an unapproved or missing receipt yields null and the
                // method quietly returns false, while DeReceiptUsed throws in that case.
                CapitalFlowModel modelRece = TransModel(ReceiptId, oDapper, odbTransaction, true);
                if (modelRece == null)
                {
                    return false;
                }
                // One query covers every receivable in the list; Dapper expands the list parameter
                // into the IN clause.
                string sql = string.Format(@"select FWAYBILLID,FID from T_AR_RECEIVABLE where FID in @List");
                var queryResult = oDapper.Query<dynamic>(sql, new { List = WaterList.Select(r => r.ReceivableId).ToList() }, odbTransaction);
                //统计每组合同的支出
                Dictionary<long, CapitalFlowModel> billAmount = new Dictionary<long, CapitalFlowModel>();
                foreach (var waterModel in WaterList)
                {
                    // Matching is done in memory against the single result set; a receivable id
                    // with no row aborts the whole call before anything is inserted.
                    var query = queryResult.FirstOrDefault(r => r.FID == waterModel.ReceivableId);
                    if (query == null)
                    {
                        throw new Exception("记录资金流水异常,找不到应收:" + waterModel.ReceivableId);
                    }
                    long waybill_id = query.FWAYBILLID;
                    // Amounts are summed per waybill: receivables of 100 and 50 on waybill 7
                    // become one PayBill row of -150, not two rows.
                    if (billAmount.ContainsKey(waybill_id))
                    {
                        var target = billAmount[waybill_id];
                        target.Amount += waterModel.Amount * neg;
                    }
                    else
                    {
                        CapitalFlowModel model = new CapitalFlowModel();
                        model.CurrencyId = modelRece.CurrencyId;
                        model.WayBillId = waybill_id;
                        model.CustomerId = modelRece.CustomerId;
                        model.ReceiptId = ReceiptId;
                        // Every row in this batch gets the receipt's CreateDate, which TransModel
                        // sets to the current time.
                        model.CreateDate = modelRece.CreateDate;
                        model.CapitalType = RecordType.PayBill.ToStr("");
                        model.Amount = waterModel.Amount * neg;
                        model.CreaterId = user_id;
                        billAmount.Add(waybill_id, model);
                    }
                }
                // Rows are inserted one at a time, so each AddData call chains its balance onto
                // the row inserted just before it.
                foreach (var bill in billAmount) {
                    AddData(bill.Value, oDapper, odbTransaction);
                }
                return true;
            }
        }

        /// <summary>
        /// 取消核销的流水记录
        /// </summary>
        /// <param name="ReceiptId"></param>
        /// <returns></returns>
        public static bool DeReceiptUsed(long? ReceiptId, List<WaterListModel> WaterList, long? user_id, SqlConnection oDapper, IDbTransaction odbTransaction)
        {
            lock (_lock)
            {
                if (WaterList == null || WaterList.Count == 0)
                {
                    return false;
                }
                // Unlike ReceiptUsed, there is no approval check here, and a missing receipt
                // throws instead of returning false.
                CapitalFlowModel modelRece = TransModel(ReceiptId, oDapper, odbTransaction);
                if (modelRece == null)
                {
                    throw new Exception("记录资金流水异常,获取收款失败");
                }
                string sql = string.Format(@"select FWAYBILLID,FID from T_AR_RECEIVABLE where FID in @List");
                var queryResult = oDapper.Query<dynamic>(sql, new { List = WaterList.Select(r => r.ReceivableId).ToList() }, odbTransaction);
                //统计每组合同的支出
                Dictionary<long, CapitalFlowModel> billAmount = new Dictionary<long, CapitalFlowModel>();
                foreach (var waterModel in WaterList)
                {
                    var query = queryResult.FirstOrDefault(r => r.FID == waterModel.ReceivableId);
                    if (query == null)
                    {
                        throw new Exception("记录资金流水异常,找不到应收:" + waterModel.ReceivableId);
                    }
                    long waybill_id = query.FWAYBILLID;
                    if (billAmount.ContainsKey(waybill_id))
                    {
                        var target = billAmount[waybill_id];
                        // Amounts stay positive, mirroring ReceiptUsed: the same 100 and 50 on
                        // waybill 7 give one DePayBill row of +150.
                        target.Amount += waterModel.Amount;
                    }
                    else
                    {
                        CapitalFlowModel model = new CapitalFlowModel();
                        model.CurrencyId = modelRece.CurrencyId;
                        model.WayBillId = waybill_id;
                        model.CustomerId = modelRece.CustomerId;
                        model.ReceiptId = ReceiptId;
                        model.CreateDate = modelRece.CreateDate;
                        model.CapitalType = RecordType.DePayBill.ToStr("");
                        model.Amount = waterModel.Amount;
                        model.CreaterId = user_id;
                        billAmount.Add(waybill_id, model);
                    }
                }
                foreach (var bill in billAmount)
                {
                    AddData(bill.Value, oDapper, odbTransaction);
                }
                return true;
            }
        }

        /// <summary>
        /// 增加流水记录
        /// </summary>
        /// <param name="capitalFlowModel">流水记录</param>
        private static bool AddData(CapitalFlowModel capitalFlowModel, SqlConnection oDapper, IDbTransaction odbTransaction)
        {
            // The newest row for the same currency and customer, by highest FID, holds the balance
            // that the new row builds on, so each currency and customer pair keeps its own chain.
            string sql = string.Format(@"select top 1 FBALANCE from T_AR_CAPITALFLOW where FCURRENCYID=@CurrencyId and FCUSTOMERID=@CustomerId order by FID desc;");
            var balance = oDapper.QueryFirstOrDefault<dynamic>(sql, new { CurrencyId = capitalFlowModel.CurrencyId, CustomerId = capitalFlowModel.CustomerId }, odbTransaction);
            // With no earlier row, the chain starts at this amount: a first Audit of 500 gives a
            // balance of 500, and a following DeAudit of -500 brings it to 0.
            if (balance == null)
            {
                capitalFlowModel.Balance = capitalFlowModel.Amount;
            }
            else {
                capitalFlowModel.Balance = balance.FBALANCE + capitalFlowModel.Amount;
            }
            // The insert's column list and value list come from this helper, and the values are
            // bound from the model's properties when the statement runs.
            var searchModel = CommonFunctionHelper.GetSearchFormate(capitalFlowModel);
            sql = string.Format(@"insert T_AR_CAPITALFLOW {0}
                                                                values {1};", searchModel.InsertField, searchModel.InsertValue);
            // The insert runs through QueryFirstOrDefault, and its result is discarded.
            oDapper.QueryFirstOrDefault<int>(sql, capitalFlowModel, odbTransaction);
            return true;
        }

        /// <summary>
        /// Reads a receipt's currency, amount and customer into a new model. It returns null when
        /// no row matches, or when CheckAudit is set and the receipt is not approved. CapitalType,
        /// CreaterId and WayBillId are left for the caller to set.
        /// </summary>
        private static CapitalFlowModel TransModel(long? ReceiptId, SqlConnection oDapper, IDbTransaction odbTransaction, bool CheckAudit = false) {
            string sql = string.Format(@"select FCURRENCYID,FAMOUNT,FCUSTOMERID from T_AR_RECEIPT where FId=@Id");
            if (CheckAudit)
            {
                // Appended after the id filter, so both conditions must hold.
                sql += " and FAUDITSTATUS=1;";
            }
            var queryReceipt = oDapper.QueryFirstOrDefault<dynamic>(sql, new { Id = ReceiptId }, odbTransaction);
            if (queryReceipt == null)
            {
                return null;
            }
            else
            {
                CapitalFlowModel model = new CapitalFlowModel();
                model.CurrencyId = queryReceipt.FCURRENCYID;
                model.ReceiptId = ReceiptId;
                model.Amount = queryReceipt.FAMOUNT;
                model.CustomerId = queryReceipt.FCUSTOMERID;
                // Uses the same format string as AddReceipt, with two spaces between the date and
                // the time.
                model.CreateDate = System.DateTime.Now.ToString("yyyy-MM-dd  HH:mm:ss");
                return model;
            }
        }
    }
}
