/*
 * Guards used when receivables are edited. One check throws when a waybill has any receivable
 * whose write-off status is other than not written off. The others find receivables that already
 * belong to a statement, load their stored values keyed by id, compare an incoming receivable only
 * on the fields it supplies, and build the note reported for a change that did not take effect.
 * The checks run on the caller's connection and optional transaction, so they read within that
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 应收与对账单、运单锁定的检查（BatchModifyReceivableInfo、DeleteReceivableInfo、发票回退、整柜应收用）
    /// </summary>
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 检查运单是否被锁定：运单的应收已核销（部分或全部）时不可再改动应收，抛出异常
        /// </summary>
        public static void CheckWayBillIsLock(string wayBillId, SqlConnection connection, IDbTransaction transaction = null)
        {
            // A non-numeric, zero or negative id returns without any check.
            if (!long.TryParse(wayBillId, out long id) || id <= 0)
            {
                return;
            }
            // A null write-off status counts as not written off. Dapper names the parameter
            // NotWrittenOff after the anonymous member and sends the enum as its numeric value.
            string number = connection.QueryFirstOrDefault<string>(@"select top 1 w.FNUMBER from T_SAL_WAYBILL w
                inner join T_AR_RECEIVABLE r on r.FWAYBILLID = w.FID
                where w.FID = @Id and isnull(r.FWriteoffStatus, @NotWrittenOff) <> @NotWrittenOff", new { Id = id, WriteOffStatus.NotWrittenOff }, transaction);
            if (number != null)
            {
                throw new Exception($"运单{number}的应收已核销，已锁定，不可修改");
            }
        }

        /// <summary>
        /// 应收是否已生成对账单
        /// </summary>
        public static bool IsReceivableLinkedToStatement(SqlConnection connection, long? receivableId, SqlTransaction transaction = null)
        {
            // A null id returns false without querying.
            return receivableId != null && connection.ExecuteScalar<int>(
                "select count(1) from T_AR_STATEMENTRECEIVABLE where FRECEIVABLEID = @Id", new { Id = receivableId }, transaction) > 0;
        }

        /// <summary>
        /// 查询已生成对账单的应收当前值，按应收ID返回
        /// </summary>
        internal static Dictionary<long, ReceivableStatementSnapshot> QueryStatementReceivableSnapshots(SqlConnection connection, IEnumerable<long?> receivableIds, SqlTransaction transaction = null)
        {
            // Nulls, non-positive ids and duplicates are dropped. An empty result returns an empty
            // dictionary without querying.
            List<long> ids = receivableIds.Where(i => i != null && i > 0).Select(i => i.Value).Distinct().ToList();
            if (ids.Count == 0)
            {
                return new Dictionary<long, ReceivableStatementSnapshot>();
            }
            string sql = @"select r.FID Id, r.FEXPENSETYPEID ExpenseTypeId, r.FCHARGEUNIT ChargeUnit, r.FCURRENCYID CurrencyId,
                r.FCUSTOMERID CustomerId, r.FUNITPRICE UnitPrice, r.FCHARGEQUANTITY ChargeQuantity, r.FAMOUNT Amount,
                r.FPAYTYPE PayType, r.FEXCHANGERATE ExchangeRate, r.FHAPPENDATE HappenDate, r.FREMARKS Remarks,
                r.FBASECURRENCYAMOUNT BaseCurrencyAmount, r.FCalculateType CalculateType
                from T_AR_RECEIVABLE r
                where r.FID in @Ids and exists (select 1 from T_AR_STATEMENTRECEIVABLE s where s.FRECEIVABLEID = r.FID)";
            // Ids with no statement link are absent from the result. Grouping keeps the first row
            // per id.
            return connection.Query<ReceivableStatementSnapshot>(sql, new { Ids = ids }, transaction)
                .GroupBy(s => s.Id).ToDictionary(g => g.Key, g => g.First());
        }

        /// <summary>
        /// 传入的应收与已对账的值是否不同（只比较传入了值的字段）
        /// </summary>
        internal static bool HasReceivableChanged(ReceivableData receivable, ReceivableStatementSnapshot stored)
        {
            // A receivable with no stored snapshot counts as changed.
            if (stored == null)
            {
                return true;
            }
            // Incoming nulls are skipped, and PayType, BaseCurrencyAmount and CalculateType are
            // not compared. HappenDate is compared by its date part only, with unparsable text on
            // either side treated as null. An empty Remarks matches a stored null.
            return Differs(receivable.ExpenseTypeId, stored.ExpenseTypeId)
                || Differs(receivable.ChargeUnit, stored.ChargeUnit)
                || Differs(receivable.CurrencyId, stored.CurrencyId)
                || Differs(receivable.CustomerId, stored.CustomerId)
                || Differs(receivable.UnitPrice, stored.UnitPrice)
                || Differs(receivable.ChargeQuantity, stored.ChargeQuantity)
                || Differs(receivable.Amount, stored.Amount)
                || Differs(receivable.ExchangeRate, stored.ExchangeRate)
                || (receivable.HappenDate != null && DateOf(receivable.HappenDate) != DateOf(stored.HappenDate))
                || (receivable.Remarks != null && receivable.Remarks != (stored.Remarks ?? ""));
        }

        /// <summary>
        /// A null incoming value never differs; a value against a null stored value does (5 against
        /// null gives true).
        /// </summary>
        internal static bool Differs<T>(T? value, T? stored) where T : struct
        {
            return value.HasValue && !value.Equals(stored);
        }

        internal static DateTime? DateOf(string value)
        {
            // Parses with the current culture and drops the time of day; text that fails to parse
            // gives null.
            return DateTime.TryParse(value, out DateTime date) ? date.Date : (DateTime?)null;
        }

        /// <summary>
        /// 已生成对账单而未生效的应收
        /// </summary>
        internal static StatementBlockedFeeModel CreateReceivableBlockedFee(ReceivableData receivable)
        {
            // Carries the incoming values, not the stored ones, together with a fixed remark.
            return new StatementBlockedFeeModel
            {
                Id = receivable.Id,
                WayBillId = receivable.WayBillId,
                ExpenseTypeId = receivable.ExpenseTypeId,
                CurrencyId = receivable.CurrencyId,
                Amount = receivable.Amount,
                Remarks = "该应收已生成对账单，修改未生效"
            };
        }
    }
}
