/*
 * Writes entries to the T_AR_PAYMENT_CAPITALFLOW ledger for receipt events, and each entry carries
 * a running balance per currency and ServersId. The public methods build PaymentCapitalFlowModel
 * rows in one of three ways: from a receipt model passed in, from the stored receipt through
 * TransModel, or grouped per waybill from a list of payment items. Each row then goes to AddData,
 * which reads the latest balance for that currency and branch and inserts the row with the balance
 * plus its amount. All work runs on the caller's connection and transaction, so commit or rollback
 * belongs to the caller. DeAudit and ReceiptUsed store negated amounts, while DeReceiptUsed stores
 * positive ones.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model.Payment;

namespace MIROVIA.Services.LY.DAL.WriteOff
{
    public class WriteOffPaymentRecordHelper
    {
        /// <summary>
        /// Shared by every public method so that AddData's steps (read the latest balance, then
        /// insert) do not interleave between threads of this process.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Writes one flow row straight from the supplied model without reloading the receipt; the
        /// receipt id comes in separately and the type is chosen by the caller.
        /// </summary>
        public static bool AddReceipt(
            long? ReceiptId,
            PaymentReceiptModel receiptModel,
            RecordType type,
            long? user_id,
            SqlConnection oDapper,
            IDbTransaction odbTransaction)
        {
            lock (_lock)
            {
                // An ordinal string comparison, so only the exact value "1" counts as audited;
                // anything else returns false and writes nothing.
                if (receiptModel.AuditStatus != "1")
                {
                    return false;
                }
                var model = new PaymentCapitalFlowModel
                {
                    CurrencyId = receiptModel.CurrencyId, //币种
                    CapitalType = StringHelper.ToStr(type), //类型
                    ReceiptId = ReceiptId, //收款ID
                    Amount = receiptModel.Amount, //金额
                    ServersId = receiptModel.ServersId, //分公司
                    CreaterId = user_id, //记录生成人
                    CreateDate = DateTime.Now.ToString("yyyy-MM-dd  HH:mm:ss") //记录生成时间
                };
                AddData(model, oDapper, odbTransaction);
                return true;
            }
        }


        /// <summary>
        /// Reloads amount, currency and branch from T_AR_PAYMENT_RECEIPT without checking audit
        /// status, and logs them as a positive Audit row.
        /// </summary>
        public static bool Audit(long? ReceiptId, long? user_id, SqlConnection oDapper, IDbTransaction odbTransaction)
        {
            lock (_lock)
            {
                // An id that StringHelper.ToLong turns into 0 throws before any query runs.
                if (StringHelper.ToLong(ReceiptId) == 0)
                {
                    throw new Exception("记录资金流水异常,收款ID为0");
                }
                var model = TransModel(ReceiptId, oDapper, odbTransaction);
                if (model == null)
                {
                    throw new Exception("记录资金流水异常,获取收款失败");
                }
                model.CapitalType = StringHelper.ToStr(RecordType.Audit);
                model.CreaterId = user_id;
                AddData(model, oDapper, odbTransaction);
                return true;
            }
        }

        /// <summary>
        /// Same as Audit, except that the stored amount is negated, so a receipt of 500 is logged
        /// as -500.
        /// </summary>
        public static bool DeAudit(long? ReceiptId, long? user_id, SqlConnection oDapper, IDbTransaction odbTransaction)
        {
            var sign = -1;
            lock (_lock)
            {
                if (StringHelper.ToLong(ReceiptId) == 0)
                {
                    throw new Exception("记录资金流水异常,收款ID为0");
                }
                var model = TransModel(ReceiptId, oDapper, odbTransaction);
                if (model == null)
                {
                    throw new Exception("记录资金流水异常,获取收款失败");
                }
                model.CapitalType = StringHelper.ToStr(RecordType.DeAudit);
                model.CreaterId = user_id;
                // An Audit row followed by a DeAudit row for one receipt leaves the running
                // balance where it started.
                model.Amount = model.Amount * sign;
                AddData(model, oDapper, odbTransaction);
                return true;
            }
        }

        /// <summary>
        /// Records a PayBill row per waybill for payment items drawn from an audited receipt.
        /// </summary>
        public static bool ReceiptUsed(
            long? ReceiptId,
            List<P_WaterListModel> WaterList,
            long? user_id,
            SqlConnection oDapper,
            IDbTransaction odbTransaction)
        {
            var sign = -1;
            lock (_lock)
            {
                // A null or empty list returns false quietly, as does a receipt that is missing or
                // lacks FAUDITSTATUS=1.
                if (WaterList == null ||
                    WaterList.Count == 0)
                {
                    return false;
                }
                var model = TransModel(ReceiptId, oDapper, odbTransaction, true);
                if (model == null)
                {
                    return false;
                }
                // Maps every payment id to its waybill in one round trip; Dapper expands @List
                // into an IN parameter list.
                var sql = $@"select FWAYBILLID,FID from T_AR_PAYMENT where FID in @List";
                var CollectDatas = oDapper.Query<dynamic>(sql, new { List = WaterList.Select(r => r.PaymentId).ToList() }, odbTransaction);
                var GroupModels = new Dictionary<long, PaymentCapitalFlowModel>();
                foreach (var waterModel in WaterList)
                {
                    var CollectData = CollectDatas.FirstOrDefault(r => r.FID == waterModel.PaymentId);
                    if (CollectData == null)
                    {
                        // All rows are written after the loop, so an unknown payment id throws
                        // before this call inserts anything.
                        throw new Exception($@"记录资金流水异常,找不到应收:{waterModel.PaymentId}");
                    }
                    // Items on one waybill add into a single row: items of 100 and 30 on the same
                    // waybill give one row of -130.
                    if (GroupModels.ContainsKey(CollectData.FWAYBILLID))
                    {
                        var GroupData = GroupModels[CollectData.FWAYBILLID];
                        GroupData.Amount += waterModel.Amount * sign;
                    }
                    else
                    {
                        // The new row takes currency and branch from the receipt rather than from
                        // the payment, and uses the timestamp that TransModel set.
                        GroupModels.Add(CollectData.FWAYBILLID, new PaymentCapitalFlowModel
                        {
                            CurrencyId = model.CurrencyId, //币种
                            ReceiptId = ReceiptId, //收款ID
                            WayBillId = CollectData.FWAYBILLID, //运单ID
                            ServersId = model.ServersId, //分公司ID
                            CapitalType = StringHelper.ToStr(RecordType.PayBill), //类型
                            Amount = waterModel.Amount * sign, //金额
                            CreaterId = user_id, //操作人
                            CreateDate = model.CreateDate //记录生成日期
                        });
                    }
                }
                // Each grouped row goes through AddData on its own, so each row's balance builds
                // on the row inserted just before it.
                foreach (var item in GroupModels)
                {
                    AddData(item.Value, oDapper, odbTransaction);
                }
                return true;
            }
        }

        /// <summary>
        /// Mirrors ReceiptUsed with DePayBill and positive amounts, but it loads the receipt
        /// without the audit check and throws if the receipt is missing.
        /// </summary>
        public static bool DeReceiptUsed(
            long? ReceiptId,
            List<P_WaterListModel> WaterList,
            long? user_id,
            SqlConnection oDapper,
            IDbTransaction odbTransaction)
        {
            lock (_lock)
            {
                if (WaterList == null ||
                    WaterList.Count == 0)
                {
                    return false;
                }
                var model = TransModel(ReceiptId, oDapper, odbTransaction);
                if (model == null)
                {
                    throw new Exception("记录资金流水异常,获取收款失败");
                }
                var sql = $@"select FWAYBILLID,FID from T_AR_PAYMENT where FID in @List";
                var CollectDatas = oDapper.Query<dynamic>(sql, new { List = WaterList.Select(r => r.PaymentId).ToList() }, odbTransaction);
                var GroupModels = new Dictionary<long, PaymentCapitalFlowModel>();
                foreach (var waterModel in WaterList)
                {
                    var CollectData = CollectDatas.FirstOrDefault(r => r.FID == waterModel.PaymentId);
                    if (CollectData == null)
                    {
                        throw new Exception($@"记录资金流水异常,找不到应收:{waterModel.PaymentId}");
                    }
                    if (GroupModels.ContainsKey(CollectData.FWAYBILLID))
                    {
                        var GroupData = GroupModels[CollectData.FWAYBILLID];
                        // Positive here, so reversing a use of 130 on a waybill adds 130 back to
                        // the running balance.
                        GroupData.Amount += waterModel.Amount;
                    }
                    else
                    {
                        GroupModels.Add(CollectData.FWAYBILLID, new PaymentCapitalFlowModel
                        {
                            CurrencyId = model.CurrencyId, //币种
                            ReceiptId = ReceiptId, //收款ID
                            WayBillId = CollectData.FWAYBILLID, //运单ID
                            ServersId = model.ServersId, //分公司ID
                            CapitalType = StringHelper.ToStr(RecordType.DePayBill), //类型
                            Amount = waterModel.Amount, //金额
                            CreaterId = user_id, //操作人
                            CreateDate = model.CreateDate //记录生成日期
                        });
                    }
                }
                foreach (var item in GroupModels)
                {
                    AddData(item.Value, oDapper, odbTransaction);
                }
                return true;
            }
        }

        /// <summary>
        /// Balance is the FBALANCE of the newest row for the same currency and ServersId, plus
        /// Amount. With a prior balance of 1000 and an Amount of -130, the row stores 870; the
        /// first row for a pair stores just its Amount.
        /// </summary>
        private static bool AddData(PaymentCapitalFlowModel capitalFlowModel, SqlConnection oDapper, IDbTransaction odbTransaction)
        {
            // Ordering by FID, not CreateDate, makes the last inserted row the source of the
            // balance.
            var sql = $@"select top 1 FBALANCE from T_AR_PAYMENT_CAPITALFLOW where FCURRENCYID=@CurrencyId and FSERVERSID=@ServersId order by FID desc;";
            var bl = oDapper.QueryFirstOrDefault<dynamic>(sql, new { CurrencyId = capitalFlowModel.CurrencyId, ServersId = capitalFlowModel.ServersId }, odbTransaction);
            if (bl == null)
            {
                capitalFlowModel.Balance = capitalFlowModel.Amount;
            }
            else
            {
                capitalFlowModel.Balance = bl.FBALANCE + capitalFlowModel.Amount;
            }
            // GetSearchFormate supplies the column list and VALUES clause from the model, which is
            // then bound as the parameter object.
            var model = CommonFunctionHelper.GetSearchFormate(capitalFlowModel);
            sql = $@"insert T_AR_PAYMENT_CAPITALFLOW {model.InsertField}
                                                                values {model.InsertValue};";
            // The insert runs through QueryFirstOrDefault and its result is ignored; any database
            // error surfaces as an exception, never as false.
            oDapper.QueryFirstOrDefault<int>(sql, capitalFlowModel, odbTransaction);
            return true;
        }

        /// <summary>
        /// Reads a receipt's currency, amount and branch into a fresh flow model stamped with the
        /// current time, and leaves CapitalType and CreaterId for the caller; returns null if no
        /// row matches.
        /// </summary>
        private static PaymentCapitalFlowModel TransModel(long? ReceiptId, SqlConnection oDapper, IDbTransaction odbTransaction, bool CheckAudit = false)
        {
            var sql = $@"select FCURRENCYID,FAMOUNT,FSERVERSID from T_AR_PAYMENT_RECEIPT where FId=@Id";
            if (CheckAudit)
            {
                // Appended after the WHERE clause, so it is combined with the id by AND and an
                // unaudited receipt yields null.
                sql += " and FAUDITSTATUS=1;";
            }
            var rModel = oDapper.QueryFirstOrDefault<dynamic>(sql, new { Id = ReceiptId }, odbTransaction);
            if (rModel == null)
            {
                return null;
            }
            return new PaymentCapitalFlowModel()
            {
                CurrencyId = rModel.FCURRENCYID,
                ReceiptId = ReceiptId,
                Amount = rModel.FAMOUNT,
                ServersId = rModel.FSERVERSID,
                CreateDate = DateTime.Now.ToString("yyyy-MM-dd  HH:mm:ss")
            };
        }

        /// <summary>
        /// Stored in CapitalType as text through StringHelper.ToStr; AddReceipt takes its value
        /// from the caller, while the other methods set theirs.
        /// </summary>
        public enum RecordType
        {
            PayBill = 0,
            DePayBill = 1,
            Audit = 2,
            DeAudit = 3,
            AddReceipt = 4,
            ChangeReceipt = 5,
            BalanceWriteOff = 6
        }
    }
}
