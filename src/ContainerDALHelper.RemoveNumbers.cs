/*
 * Clears a container's delivery, invoice or serial numbers from its waybill rows and, for two of
 * the methods, winds back the per-month serial counters so those numbers can be issued again.
 * RemoveNo and RemoveNo_Pelvolin read the container's numbers and group them by their
 * four-character year-month prefix. They refuse when another container holds a later number. Then,
 * in one transaction, they null the columns, lock the tracker row with UPDLOCK, lower the month
 * counters and commit only if the newest month's row was updated. RemoveIODO clears the three
 * columns for chosen waybills after checking that each invoice number keeps at least one waybill.
 * Each method opens its own connection and reports every failure by throwing.
 */
using Dapper;
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System.Data.SqlClient;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 柜子的所有逻辑
    /// </summary>
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// Returns true only after the transaction commits; every other path throws. NoType picks
        /// both the column and how many trailing characters RIGHT keeps: "DO" uses FDELIVERYNO with
        /// 8, "IO" uses FINVOICENO with 9.
        /// </summary>
        public static bool RemoveNo(RemoveNoModel removeNo, UserSession userSession)
        {
            bool returnValue = false;
            try
            {
                // ContianerId is nullable, so both a missing id and 0 are rejected before any
                // connection is opened.
                if (removeNo.ContianerId == null || removeNo.ContianerId == 0L)
                {
                    throw new Exception("柜子Id未传入");
                }

                if (string.IsNullOrEmpty(removeNo.NoType))
                {
                    throw new Exception("No类型未传入");
                }

                string column = "";
                int noTailLength = 8;
                switch (removeNo.NoType)
                {
                    case "DO":
                        column = "FDELIVERYNO";
                        noTailLength = 8;
                        break;
                    case "IO":
                        column = "FINVOICENO";
                        noTailLength = 9;
                        break;
                    default:
                        throw new Exception("请输入合理的No类型");
                }

                using SqlConnection conn = new(ConfigHelper.GetDBConnectionValue());
                conn.Open();
                // RIGHT keeps only the trailing noTailLength characters, so every later step assumes that
                // tail starts with a four-character year-month prefix and ends in a '-'-separated
                // integer suffix.
                string sql = $@"SELECT FWayBillId as WayBillId,RIGHT({column}, {noTailLength}) AS Last3Digits
                                                    FROM T_SAL_CONTAINER_W
                                                    WHERE FCONTAINERID = @ContinarId and {column} is not null;";
                // Keyed by waybill id, so a WayBillId that appears twice in the container makes
                // ToDictionary throw.
                Dictionary<int, string> noByWaybillId = conn.Query(sql, new { ContinarId = removeNo.ContianerId }).ToDictionary((dynamic row) => (int)row.WayBillId, (dynamic row) => (string)row.Last3Digits);
                List<string> numbers = noByWaybillId.Values.ToList();
                // Several waybills can share one number, so every later count is of distinct
                // numbers, not of rows.
                numbers = numbers.Distinct().ToList();
                if (numbers == null || numbers.Count == 0)
                {
                    throw new Exception("此柜子中没有所需的No号");
                }

                // The first four characters are the year-month prefix. A tail such as "2405-012"
                // falls in group "2405", and a tail shorter than four characters throws here.
                Dictionary<string, List<string>> numbersByPrefix = (from no in numbers
                                                                group no by no.Substring(0, 4)).ToDictionary((g) => g.Key, (g) => g.ToList());
                List<string> earlierMonthNumbers = new();
                List<string> newestMonthNumbers = new();
                int earlierPrefix = 0;
                int newestPrefix = 0;
                // Prefixes must parse as integers; they are sorted numerically so the smaller one
                // is the earlier month.
                List<int> sortedPrefixes = numbersByPrefix.Keys.Select((string k) => int.Parse(k)).OrderBy((int k) => k).ToList();
                // With one prefix, all numbers count as the newest month, and earlierPrefix stays 0. With
                // two, earlierMonthNumbers holds the earlier month and newestMonthNumbers the later one.
                if (sortedPrefixes.Count == 1)
                {
                    newestMonthNumbers = numbersByPrefix[sortedPrefixes[0].ToString()];
                }
                else if (sortedPrefixes.Count == 2)
                {
                    earlierPrefix = sortedPrefixes[0];
                    newestPrefix = sortedPrefixes[1];
                    earlierMonthNumbers = numbersByPrefix[earlierPrefix.ToString()];
                    newestMonthNumbers = numbersByPrefix[newestPrefix.ToString()];
                }

                // Takes the integer after the last '-' of each newest-month number and keeps the
                // largest. For example, "2405-007" and "2405-012" give 12. DefaultIfEmpty(0) makes
                // an empty list yield 0 instead of throwing.
                int nearTheNewestNoMaxId = (from s in (from no in newestMonthNumbers
                                                       select no.Split(new char[1] { '-' }).Last()).Select((string s) => int.Parse(s)).DefaultIfEmpty(0)
                                            select s).Max();
                string newestTrackerYearMonth = "";
                string earlierTrackerYearMonth = "";
                string yearMonth = "";
                switch (removeNo.NoType)
                {
                    case "DO":
                        // With three or more prefixes, neither branch above runs and
                        // newestMonthNumbers stays empty, so this index throws.
                        yearMonth = newestMonthNumbers[0].Substring(0, 4);
                        // DO tracker keys carry a "20" century prefix, so "2405" becomes "202405".
                        // IO keys use the four characters as they are. The earlier key is built
                        // from the parsed int.
                        newestTrackerYearMonth = "20" + newestMonthNumbers[0].Substring(0, 4);
                        earlierTrackerYearMonth = "20" + earlierPrefix;
                        break;
                    case "IO":
                        yearMonth = newestMonthNumbers[0].Substring(0, 4);
                        newestTrackerYearMonth = newestMonthNumbers[0].Substring(0, 4);
                        earlierTrackerYearMonth = earlierPrefix.ToString();
                        break;
                    default:
                        throw new Exception("请输入合理的No类型");
                }

                // Finds numbers in other containers whose column contains the year-month anywhere,
                // not only at its start.
                string sql2 = $@"
                                SELECT RIGHT({column}, {noTailLength}) AS Last3Digits
                                FROM T_SAL_CONTAINER_W
                                WHERE {column} like '%' + @YearMonth + '%' AND FCONTAINERID <> @ContinarId;";
                List<string> otherContainerNumbers = conn.Query<string>(sql2, new
                {
                    ContinarId = removeNo.ContianerId,
                    YearMonth = yearMonth
                }).ToList();
                // Same suffix maximum as above, over the other containers; it is 0 when none
                // match.
                int year_month_lastIndex = (from s in (from no in otherContainerNumbers
                                                        select no.Split(new char[1] { '-' }).Last()).Select((string s) => int.Parse(s)).DefaultIfEmpty(0)
                                            select s).Max();
                // The counter rollback below treats this container's numbers as the last ones
                // issued. If another container holds a higher suffix in the same month, for
                // example 15 against this container's 12, it throws before anything is changed. An
                // equal suffix passes.
                if (year_month_lastIndex > nearTheNewestNoMaxId)
                {
                    throw new Exception($"时间：{newestTrackerYearMonth}，前面还有柜子，占据了序号，截取会导致序号错乱，请先处理前面的柜子");
                }

                using SqlTransaction trans = conn.BeginTransaction();
                // Runs inside the transaction, so any throw before Commit leaves the rows as they
                // were once the undisposed transaction rolls back.
                string sql3 = $@"UPDATE T_SAL_CONTAINER_W set {column} = null WHERE FCONTAINERID = @ContianerId and {column} is not null";
                int clearedCount = conn.Execute(sql3, new
                {
                    ContianerId = removeNo.ContianerId
                }, trans);
                string trackerTable = "";
                switch (removeNo.NoType)
                {
                    case "DO":
                        trackerTable = "T_BD_SERIALNUMBERTRACKER";
                        break;
                    case "IO":
                        trackerTable = "T_BD_INVOICE_SERIALNUMBERTRACKER";
                        break;
                    default:
                        throw new Exception("请输入合理的No类型");
                }

                // UPDLOCK holds the tracker row until the transaction ends, so no other
                // transaction can take the same lock on it between this read and the update below.
                string sql5 = $@"SELECT FYearMonth YearMonth,FLastNumber LastNumber,FLastUpdateTime LastUpdateTime FROM {trackerTable} WITH (UPDLOCK) WHERE FYearMonth = @YearMonth";
                SerialNumberTracker serialNumberTracker = conn.QueryFirstOrDefault<SerialNumberTracker>(sql5, new
                {
                    YearMonth = newestTrackerYearMonth
                }, trans);
                // A missing tracker row leaves lastNumber at 0. Because newestMonthNumbers always
                // has at least one entry here, the check below then throws.
                long lastNumber = 0L;
                if (serialNumberTracker != null)
                {
                    lastNumber = serialNumberTracker.LastNumber.GetValueOrDefault();
                }

                // The newest month's counter drops by the distinct count. For example, LastNumber
                // 20 with 3 distinct numbers becomes 17.
                long newRemainingNoCount = lastNumber - newestMonthNumbers.Count;
                if (newRemainingNoCount < 0)
                {
                    throw new Exception("存在程序错误，请联系开发者检查，错误出处：Container.RemoveNo");
                }

                // The newest month is set to an absolute value, while the earlier month below is
                // decremented in SQL from its stored value.
                string sql6 = $@"UPDATE {trackerTable} SET FLastNumber = @NewNumber WHERE FYearMonth =  @YearMonth";
                int newestMonthUpdateCount = conn.Execute(sql6, new
                {
                    NewNumber = newRemainingNoCount,
                    YearMonth = newestTrackerYearMonth
                }, trans);
                // The earlier month's counter is decremented relative to its stored value. With a
                // single prefix, earlierPrefix is 0, so this targets the month "200" (DO) or "0" (IO).
                sql6 = $"UPDATE {trackerTable} SET FLastNumber = FLastNumber-@NewNumber WHERE FYearMonth =  @YearMonth";
                int earlierMonthUpdateCount = conn.Execute(sql6, new
                {
                    NewNumber = earlierMonthNumbers.Count,
                    YearMonth = earlierTrackerYearMonth
                }, trans);
                // Only the newest month's update decides success. The earlier month's update may
                // touch no rows, as in the single-prefix case, and the transaction still commits.
                if (newestMonthUpdateCount > 0)
                {
                    returnValue = true;
                    trans.Commit();
                    // Written after the commit. It lists every waybill with its tail, so a shared
                    // number appears once per waybill.
                    List<string> resetEntries = noByWaybillId.Select((KeyValuePair<int, string> kv) => $"[WayBillId=\"{kv.Key}\", No=\"{kv.Value}\"]").ToList();
                    string resetList = string.Join(",", resetEntries);
                    logger.Info($"用户{userSession.UserName}重置{removeNo.NoType}成功,重置列表：{resetList}");
                }
                else
                {
                    // Throwing here leaves the transaction uncommitted, so the column clear and
                    // both counter updates are rolled back on dispose.
                    throw new Exception("重置的条数不等于原柜子中的No条数，请联系开发者");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return returnValue;
        }

        /// <summary>
        /// Clears invoice, delivery and serial numbers for chosen waybills of one container without
        /// changing any tracker table.
        /// </summary>
        public static bool RemoveIODO(RemoveIODOModel removeNo, UserSession userSession)
        {
            bool returnValue = false;
            try
            {
                if (removeNo.ContainerId == null || removeNo.ContainerId == 0L)
                {
                    throw new Exception("柜子Id未传入");
                }

                if (removeNo.WaybillIds == null || removeNo.WaybillIds.Count == 0)
                {
                    throw new Exception("运单Id未传入");
                }

                using SqlConnection conn = new(ConfigHelper.GetDBConnectionValue());
                conn.Open();

                string sql = "select FWAYBILLID as WaybillId,FINVOICENO as InvoiceNo,FDELIVERYNO as DeliveryNo,FIVDOSERIALNUMBER as IvDoSerailNumber from T_SAL_CONTAINER_W where FCONTAINERID = @ContainerId and FWAYBILLID in @WaybillIds ";
                // Dapper binds ContainerId and WaybillIds from removeNo by name and expands the
                // list into an IN parameter set.
                IEnumerable<ContainerWaybillModel> waybillModels = conn.Query<ContainerWaybillModel>(sql, removeNo);
                if (waybillModels == null || waybillModels.Count() == 0)
                {
                    throw new Exception("找不到要清除的发票");
                }

                // Only waybills with a non-blank invoice number are checked, one group per invoice
                // number.
                var filterWaybillModels = waybillModels.Where(e => !string.IsNullOrWhiteSpace(e.InvoiceNo)).GroupBy(e => e.InvoiceNo);
                foreach (var item in filterWaybillModels)
                {
                    var _WaybillIds = item.Select(e => e.WayBillId).ToList();
                    // Looks for any other waybill, in any container, that still carries the same
                    // invoice number outside the chosen ids. These checks run before the
                    // transaction starts.
                    sql = "select 1 from T_SAL_CONTAINER_W where FWAYBILLID not in @WaybillIds and FINVOICENO = @InvoiceNo ;";
                    // QueryFirstOrDefault<int> yields 0 when no row matches, so 0 means the
                    // invoice would lose all its waybills and the method throws.
                    var exeval = conn.QueryFirstOrDefault<int>(sql, new
                    {
                        WaybillIds = _WaybillIds,
                        InvoiceNo = item.Key
                    });
                    if (exeval == 0)
                    {
                        throw new Exception($"已生成的发票号:{item.Key} 至少保留一个");
                    }
                }

                using SqlTransaction trans = conn.BeginTransaction();
                try
                {
                    sql = @" update T_SAL_CONTAINER_W set FINVOICENO = null ,FDELIVERYNO = null ,FIVDOSERIALNUMBER = null where  FCONTAINERID = @ContainerId and FWAYBILLID in @WaybillIds  ";
                    var result = conn.Execute(sql, removeNo, trans);
                    // Every requested id must be updated. An id not in this container, or an id
                    // listed twice, makes the counts differ and triggers the rollback.
                    if (result != removeNo.WaybillIds.Count)
                    {
                        throw new Exception("执行异常");
                    }

                    trans.Commit();
                    returnValue = true;
                }
                catch (Exception)
                {
                    // Rolls back explicitly, then rethrows with the original stack.
                    trans.Rollback();
                    throw;
                }
            }
            catch (Exception)
            {
                throw;
            }

            return returnValue;
        }

        /// <summary>
        /// Works like RemoveNo but always on FIVDOSERIALNUMBER and the invoice tracker table. It
        /// never checks NoType, which appears only in the log line. The whole serial value is read
        /// without RIGHT, and blank values are skipped.
        /// </summary>
        public static bool RemoveNo_Pelvolin(RemoveNoModel removeNo, UserSession userSession)
        {
            bool returnValue = false;
            try
            {
                if (removeNo.ContianerId == null || removeNo.ContianerId == 0L)
                {
                    throw new Exception("柜子Id未传入");
                }

                using SqlConnection conn = new(ConfigHelper.GetDBConnectionValue());
                conn.Open();

                string sql = $@"SELECT FWayBillId as WayBillId,FIVDOSERIALNUMBER AS SerialNumber
                                                    FROM T_SAL_CONTAINER_W
                                                    WHERE FCONTAINERID = @ContinarId and isnull(FIVDOSERIALNUMBER, '') != '';";
                Dictionary<int, string> noByWaybillId = conn.Query(sql, new { ContinarId = removeNo.ContianerId }).ToDictionary((dynamic row) => (int)row.WayBillId, (dynamic row) => (string)row.SerialNumber);
                List<string> numbers = noByWaybillId.Values.ToList();
                numbers = numbers.Distinct().ToList();
                if (numbers == null || numbers.Count == 0)
                {
                    throw new Exception("此柜子中没有所需的No号");
                }

                // Groups by the first four characters of the full serial number, as RemoveNo does
                // with its tails.
                Dictionary<string, List<string>> numbersByPrefix = (from no in numbers
                                                                group no by no.Substring(0, 4)).ToDictionary((g) => g.Key, (g) => g.ToList());
                List<string> earlierMonthNumbers = new();
                List<string> newestMonthNumbers = new();
                int earlierPrefix = 0;
                int newestPrefix = 0;
                List<int> sortedPrefixes = numbersByPrefix.Keys.Select((string k) => int.Parse(k)).OrderBy((int k) => k).ToList();
                if (sortedPrefixes.Count == 1)
                {
                    newestMonthNumbers = numbersByPrefix[sortedPrefixes[0].ToString()];
                }
                else if (sortedPrefixes.Count == 2)
                {
                    earlierPrefix = sortedPrefixes[0];
                    newestPrefix = sortedPrefixes[1];
                    earlierMonthNumbers = numbersByPrefix[earlierPrefix.ToString()];
                    newestMonthNumbers = numbersByPrefix[newestPrefix.ToString()];
                }


                // The prefix is used as the tracker key with no "20" added, matching the IO branch
                // of RemoveNo.
                string yearMonth = newestMonthNumbers[0].Substring(0, 4);
                string earlierTrackerYearMonth = earlierPrefix.ToString();
                // Takes the maximum serial across all other containers, whatever their month. MAX
                // on this column compares the values as text.
                string queryCurrentMaxSql = $@"
                                SELECT Max(FIVDOSERIALNUMBER) as SerialNumber
                                FROM T_SAL_CONTAINER_W
                                WHERE  FCONTAINERID <> @ContinarId;";

                string currentMaxSerialNumber = conn.QueryFirstOrDefault<string>(queryCurrentMaxSql, new
                {
                    ContinarId = removeNo.ContianerId
                });

                // Parses the entire serial as an int, so a serial containing '-' or letters throws
                // FormatException.
                int currentMaxSerialNo = string.IsNullOrWhiteSpace(currentMaxSerialNumber) ? 0 : int.Parse(currentMaxSerialNumber);

                // Any positive serial held by another container blocks the removal, so it only
                // proceeds when no other container holds one.
                if (currentMaxSerialNo > 0)
                {
                    throw new Exception($"时间：{yearMonth}，前面还有柜子，占据了序号，截取会导致序号错乱，请先处理前面的柜子");
                }

                using SqlTransaction trans = conn.BeginTransaction();
                // Clears the serial together with both invoice and delivery numbers for every
                // waybill of the container that has a serial.
                string sql3 = $@"UPDATE T_SAL_CONTAINER_W set FIVDOSERIALNUMBER = null ,FINVOICENO = null ,FDELIVERYNO = null WHERE FCONTAINERID = @ContianerId and FIVDOSERIALNUMBER is not null";
                int clearedCount = conn.Execute(sql3, new
                {
                    ContianerId = removeNo.ContianerId
                }, trans);
                string trackerTable = "T_BD_INVOICE_SERIALNUMBERTRACKER";

                string sql5 = $@"SELECT FYearMonth YearMonth,FLastNumber LastNumber,FLastUpdateTime LastUpdateTime FROM {trackerTable} WITH (UPDLOCK) WHERE FYearMonth = @YearMonth";
                SerialNumberTracker serialNumberTracker = conn.QueryFirstOrDefault<SerialNumberTracker>(sql5, new
                {
                    YearMonth = yearMonth
                }, trans);
                long lastNumber = 0L;
                if (serialNumberTracker != null)
                {
                    lastNumber = serialNumberTracker.LastNumber.GetValueOrDefault();
                }

                // Same arithmetic as RemoveNo: LastNumber 20 with 3 distinct serials leaves 17,
                // and a missing tracker row throws below.
                long newRemainingNoCount = lastNumber - newestMonthNumbers.Count;
                if (newRemainingNoCount < 0)
                {
                    throw new Exception("存在程序错误，请联系开发者检查，错误出处：Container.RemoveNo..");
                }

                string sql6 = $@"UPDATE {trackerTable} SET FLastNumber = @NewNumber WHERE FYearMonth =  @YearMonth";
                int newestMonthUpdateCount = conn.Execute(sql6, new
                {
                    NewNumber = newRemainingNoCount,
                    YearMonth = yearMonth
                }, trans);
                // With a single prefix, earlierPrefix is 0, so this decrement targets the key "0"
                // and usually updates nothing.
                sql6 = $"UPDATE {trackerTable} SET FLastNumber = FLastNumber-@NewNumber WHERE FYearMonth =  @YearMonth";
                int earlierMonthUpdateCount = conn.Execute(sql6, new
                {
                    NewNumber = earlierMonthNumbers.Count,
                    YearMonth = earlierTrackerYearMonth
                }, trans);
                // As in RemoveNo, success depends only on the newest month's row being updated.
                if (newestMonthUpdateCount > 0)
                {
                    returnValue = true;
                    trans.Commit();
                    List<string> resetEntries = noByWaybillId.Select((KeyValuePair<int, string> kv) => $"[WayBillId=\"{kv.Key}\", No=\"{kv.Value}\"]").ToList();
                    string resetList = string.Join(",", resetEntries);
                    logger.Info($"用户{userSession.UserName}重置{removeNo.NoType}成功,重置列表：{resetList}");
                }
                else
                {
                    throw new Exception("重置的条数不等于原柜子中的No条数，请联系开发者");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return returnValue;
        }
    }
}
