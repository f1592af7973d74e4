/*
 * Backs the recycle bin for deleted express records and deleted waybills. It runs filtered, paged
 * listings, permanently removes chosen or all bin entries together with their child rows, and
 * restores entries by rebuilding the live row from the XML snapshot kept in the bin. Every method
 * opens its own SqlConnection from ConfigHelper and binds values through Dapper, so no state is
 * shared between calls apart from the static logger. Posts other than the administrator post only
 * see and purge the rows they deleted themselves. Only the restore methods wrap their work in a
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System.Xml;
using System.Data.SqlClient;
using Dapper;
using System.Data;
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// Stateless static helper; each call builds its SQL from the request object and the caller's
    /// UserSession, then logs who ran it.
    /// </summary>
    public class DeleteRecoveryDALHelper
    {
        /// <summary>
        /// Shared log4net logger named "logger"; every public method writes one Info entry with the
        /// session user's name and id.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");
        /// <summary>
        /// 查询删除快递表格
        /// </summary>
        /// <param name="recoveryExpress"></param>
        /// <returns></returns>
        public static List<DeleteRecoveryExpress> QueryDeleteExpress(
            UserSession userSession,
            DeleteRecoveryExpress recoveryExpress,
            ref int count
        )
        {
            // Starts empty and is replaced by the query result, so the method returns an empty
            // list when nothing matches.
            List<DeleteRecoveryExpress> list = new List<DeleteRecoveryExpress>();
            // 查询条件


            long? customerId = null;
            // These locals copy request fields only when they carry a value; a null or empty field
            // leaves its local unset, and that turns the matching WHERE clause off.
            if (recoveryExpress.CustomerId != null)
            {
                customerId = recoveryExpress.CustomerId;
            }

            // 用户编码
            string customerNumber = string.Empty;
            if (!string.IsNullOrEmpty(recoveryExpress.CustomerNumber))
            {
                customerNumber = recoveryExpress.CustomerNumber;
            }

            // 单号
            List<string> expressNoList = null;
            // An empty list is treated like null, so no IN clause is added and the number filter
            // is skipped.
            if (recoveryExpress.ExpressNoList != null && recoveryExpress.ExpressNoList.Count > 0)
            {
                expressNoList = recoveryExpress.ExpressNoList;
            }

            // 删除人
            long? deleteUserId = null;
            if (recoveryExpress.DeleteUserId != null)
            {
                deleteUserId = recoveryExpress.DeleteUserId;
            }

            // 删除日期
            string deleteDate = string.Empty;
            if (!string.IsNullOrEmpty(recoveryExpress.DeleteDate))
            {
                deleteDate = recoveryExpress.DeleteDate;
            }

            // 剩余时间
            long? remainTime = null;
            // Zero or negative RemainTime disables the remaining-time filter, so only a positive
            // number of seconds narrows the result.
            if (recoveryExpress.RemainTime != null && recoveryExpress.RemainTime > 0)
            {
                remainTime = recoveryExpress.RemainTime;
            }

            // Starting with "where 1=1" lets each optional filter be appended as " and ..."
            // without tracking whether it is the first condition.
            string queryConditions = "where 1=1";
            if (customerId != null)
            {
                queryConditions += string.Format(" and a.FCUSTOMERID = @CustomerId");
            }
            if (remainTime != null)
            {
                // Keeps rows whose purge moment (delete date plus retention days) is fewer than
                // @RemainTime seconds away. For example, with 30 retention days and a row deleted
                // 29 days ago, about 86400 seconds remain, so RemainTime 90000 keeps it and 80000
                // drops it. Rows already past expiry give negative values and always pass.
                queryConditions += string.Format(" and DATEDIFF(SECOND, GETDATE(), DATEADD(DAY, a.FRETENTIONDAYS, a.FDELETEDATE)) < @RemainTime");
            }
            if (expressNoList != null && expressNoList.Count > 0)
            {
                // Dapper expands the list parameter into an IN list with one bound value per
                // element.
                queryConditions += string.Format(" and a.FEXPRESSNO in @ExpressNoList");
            }
            if (!string.IsNullOrEmpty(customerNumber))
            {
                queryConditions += string.Format(" and b.FNUMBER = @CustomerNumber");
            }
            if (deleteUserId != null)
            {
                queryConditions += string.Format(" and a.FDELETEUSERID = @DeleteUserId");
            }
            // Any post name other than the administrator post adds a filter on the session user's
            // id. It is ANDed with the DeleteUserId filter, so a non-administrator asking for
            // another deleter gets zero rows.
            if (userSession.PostName != "管理员")
            {
                queryConditions += string.Format(" and a.FDELETEUSERID = @SessionUserId");
            }
            DateTime? startDate = null;
            DateTime? endDate = null;
            if (!string.IsNullOrEmpty(deleteDate))
            {
                // DeleteDate must look like "start - end" with spaces around the dash. A string
                // without that separator throws IndexOutOfRangeException at dateRange[1], and text
                // DateTime.Parse cannot read throws FormatException.
                string[] dateRange = deleteDate.Split(new[] { " - " }, StringSplitOptions.None);
                startDate = DateTime.Parse(dateRange[0]);
                endDate = DateTime.Parse(dateRange[1]);
                // The end day is pushed forward by one and compared with "<", so rows deleted at
                // any time on the end day are still included.
                endDate = endDate.Value.AddDays(1);
                queryConditions += " AND a.FDELETEDATE >= @StartDate AND a.FDELETEDATE < @EndDate";
            }
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // RemainTime is computed in SQL as the seconds from now until delete date plus
                // retention days, so it is negative for entries past their retention.
                string sql = $@"
                    SELECT 
                            a.FID AS Id,
                            a.FEXPRESSID AS ExpressId,
                            a.FCUSTOMERID AS CustomerId,                            
                            b.FNUMBER AS CustomerNumber,
                            a.FEXPRESSNO AS ExpressNo,
                            a.FDELETEUSERID AS DeleteUserId,
                            a.FDELETEDATE AS DeleteDate,
                            a.FBackUpData AS BackUpData,
                            a.FRETENTIONDAYS AS RetentionDay,
                            CONVERT(varchar(19), a.FDELETEDATE, 120) AS DeleteDate,
                            c.FNAME AS DeleteUser,
                            DATEDIFF(SECOND, GETDATE(), DATEADD(DAY, a.FRETENTIONDAYS, a.FDELETEDATE)) AS RemainTime
                        FROM T_SAL_DELIVERYEXPRESS_DELETE a
                        LEFT JOIN T_BD_CUSTOMER b ON a.FCUSTOMERID = b.FID
                        LEFT JOIN T_BD_STAFF c ON a.FDELETEUSERID = c.FID
                        {queryConditions}
                ";
                // Uses the same joins and conditions as the row query but no paging, so count
                // reports the total number of matches across all pages.
                string countSql = $@"
                                    SELECT COUNT(1) 
                                    FROM T_SAL_DELIVERYEXPRESS_DELETE a
                                    LEFT JOIN T_BD_CUSTOMER b ON a.FCUSTOMERID = b.FID
                                    LEFT JOIN T_BD_STAFF c ON a.FDELETEUSERID = c.FID
                                    {queryConditions}
                                ";

                // Pages are 1-based: page 3 with limit 20 gives OFFSET 40 ROWS and FETCH NEXT 20,
                // that is rows 41 to 60, newest deletions first.
                string pageSql = $@"
                            ORDER BY a.FDELETEDATE DESC
                            OFFSET (@Page - 1) * @Limit ROWS
                            FETCH NEXT @Limit ROWS ONLY;
                        ";
                sql = sql + pageSql;

                // Property names must match the @ placeholders in queryConditions and pageSql.
                // StartDate and EndDate come from the parsed range, not from the raw DeleteDate
                // text.
                var param = new
                {
                    Page = recoveryExpress.page,
                    Limit = recoveryExpress.limit,
                    CustomerId = recoveryExpress.CustomerId,
                    RemainTime = recoveryExpress.RemainTime,
                    ExpressNoList = recoveryExpress.ExpressNoList,
                    CustomerNumber = recoveryExpress.CustomerNumber,
                    DeleteUserId = recoveryExpress.DeleteUserId,
                    SessionUserId = userSession.UserId,
                    StartDate = startDate,
                    EndDate = endDate,
                };

                // The total is read in its own round trip before the page query, and it is written
                // to the ref parameter the caller passes in.
                count = conn.QuerySingleOrDefault<int>(countSql, param);

                var result = conn.Query<DeleteRecoveryExpress>(sql, param);

                list = result.ToList();
            }
            // Written only after the connection is disposed, so a failing query throws before
            // anything is logged.
            logger.Info($"查询回收站（快递），执行人：{userSession.UserName}({userSession.UserId})，查询结果快递：{list}");
            return list;
        }

        /// <summary>
        /// 查询删除运单表格
        /// </summary>
        /// <param name="recoveryWayBill"></param>
        /// <returns></returns>
        public static List<DeleteRecoveryWayBill> QueryDeleteWayBill(
            UserSession userSession,
            DeleteRecoveryWayBill recoveryWayBill,
            ref int count)
        {
            List<DeleteRecoveryWayBill> list = new List<DeleteRecoveryWayBill>();
            // 查询条件

            // 运单编号
            List<string> waybillNumberList = null;
            // Same copy-if-present pattern as the express query; null or empty lists leave their
            // filter off.
            if (recoveryWayBill.WaybillNumberList != null && recoveryWayBill.WaybillNumberList.Count > 0)
            {
                waybillNumberList = recoveryWayBill.WaybillNumberList;
            }


            // 标记
            List<string> waybillMarksList = null;
            if (recoveryWayBill.WaybillMarksList != null && recoveryWayBill.WaybillMarksList.Count > 0)
            {
                waybillMarksList = recoveryWayBill.WaybillMarksList;
            }

            // 删除人
            long? deleteUserId = null;
            if (recoveryWayBill.DeleteUserId != null)
            {
                deleteUserId = recoveryWayBill.DeleteUserId;
            }

            // 删除日期
            string deleteDate = string.Empty;
            if (!string.IsNullOrEmpty(recoveryWayBill.DeleteDate))
            {
                deleteDate = recoveryWayBill.DeleteDate;
            }

            // Same "where 1=1" base so that each optional waybill filter can simply append " and
            // ...".
            string queryConditions = "where 1=1";
            if (waybillNumberList != null && waybillNumberList.Count > 0)
            {
                queryConditions += string.Format(" and a.FNumber in @WaybillNumberList");
            }

            if (waybillMarksList != null && waybillMarksList.Count > 0)
            {
                // The placeholder is spelled @WaybilMarksList, and the anonymous parameter object
                // below uses the same spelling; renaming only one of them breaks the binding.
                queryConditions += string.Format(" and a.FMarks in @WaybilMarksList");
            }
            if (deleteUserId != null)
            {
                queryConditions += string.Format(" and a.FDELETEUSERID = @DeleteUserId");
            }
            // Non-administrator posts are limited to waybills they deleted themselves, exactly as
            // in the express query.
            if (userSession.PostName != "管理员")
            {
                queryConditions += string.Format(" and a.FDELETEUSERID = @SessionUserId");
            }
            DateTime? startDate = null;
            DateTime? endDate = null;
            if (!string.IsNullOrEmpty(deleteDate))
            {
                // Parses the same "start - end" range as the express query, with the same one-day
                // extension of the end date and the same exceptions on bad input.
                string[] dateRange = deleteDate.Split(new[] { " - " }, StringSplitOptions.None);
                startDate = DateTime.Parse(dateRange[0]);
                endDate = DateTime.Parse(dateRange[1]);
                endDate = endDate.Value.AddDays(1);
                queryConditions += " AND a.FDELETEDATE >= @StartDate AND a.FDELETEDATE < @EndDate";
            }
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // RemainTime holds the seconds left before the retention period ends, measured
                // against the database server clock.
                string sql = $@"
                    SELECT 
                            a.FID AS Id,
                            a.FWAYBILLID AS WaybillId,
                            a.FCUSTOMERID AS CustomerId,                            
                            b.FNUMBER AS CustomerNumber,
                            a.FNUMBER AS WaybilNumber,
                            a.FDELETEUSERID AS DeleteUserId,
                            a.FDELETEDATE AS DeleteDate,
                            a.FBackUpData AS BackUpData,
                            a.FMARKS AS Marks,
                            a.FRETENTIONDAYS AS RetentionDay,
                            CONVERT(varchar(19), a.FDELETEDATE, 120) AS DeleteDate,
                            c.FNAME AS DeleteUser,
                            DATEDIFF(SECOND, GETDATE(), DATEADD(DAY, a.FRETENTIONDAYS, a.FDELETEDATE)) AS RemainTime
                        FROM T_SAL_WAYBILL_DELETE a
                        LEFT JOIN T_BD_CUSTOMER b ON a.FCUSTOMERID = b.FID
                        LEFT JOIN T_BD_STAFF c ON a.FDELETEUSERID = c.FID
                        {queryConditions}
                ";
                // Shares queryConditions with the row query, so the count ignores paging and
                // matches the full filtered set.
                string countSql = $@"
                                    SELECT COUNT(1) 
                                    FROM T_SAL_WAYBILL_DELETE a
                                    LEFT JOIN T_BD_CUSTOMER b ON a.FCUSTOMERID = b.FID
                                    LEFT JOIN T_BD_STAFF c ON a.FDELETEUSERID = c.FID
                                    {queryConditions}
                                ";

                // Paging works as in the express query: (page - 1) * limit rows are skipped,
                // newest deletions first.
                string pageSql = $@"
                            ORDER BY a.FDELETEDATE DESC
                            OFFSET (@Page - 1) * @Limit ROWS
                            FETCH NEXT @Limit ROWS ONLY;
                        ";
                sql = sql + pageSql;

                // Every placeholder used in queryConditions and pageSql needs a property here with
                // the same name.
                var param = new
                {
                    Page = recoveryWayBill.page,
                    Limit = recoveryWayBill.limit,
                    WaybillNumberList = recoveryWayBill.WaybillNumberList,
                    CustomerNumber = recoveryWayBill.CustomerNumber,
                    DeleteUserId = recoveryWayBill.DeleteUserId,
                    WaybilMarksList = recoveryWayBill.WaybillMarksList,
                    SessionUserId = userSession.UserId,
                    StartDate = startDate,
                    EndDate = endDate
                };

                // The total count is stored in the ref parameter before the page of rows is
                // fetched.
                count = conn.QuerySingleOrDefault<int>(countSql, param);

                var result = conn.Query<DeleteRecoveryWayBill>(sql, param);

                list = result.ToList();
            }
            logger.Info($"查询回收站（快递），执行人：{userSession.UserName}({userSession.UserId})，查询结果快递：{list}");
            return list;
        }


        /// <summary>
        /// 删除快递表格
        /// </summary>
        /// <param name="recoveryExpress"></param>
        /// <returns></returns>
        public static bool RemoveDeleteExpress(
            UserSession userSession,
            DeleteRecoveryExpress recoveryExpress)
        {


            // Holds the affected-row count that the batch reports, and it decides the boolean
            // result.
            int num = 0;
            // 快递单号
            if (recoveryExpress.ExpressNoList == null || recoveryExpress.ExpressNoList.Count < 0)
            {
                throw new Exception("请传入快递单号");
            }

            // 快递id
            if (recoveryExpress.ExpressIdList == null || recoveryExpress.ExpressIdList.Count < 0)
            {
                throw new Exception("请传入快递单号");
            }
            // The checks above only reject null lists; the ids alone choose what is deleted, and
            // the number list is used only in the log entry.
            using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // For non-administrators the id list is narrowed by a subquery to ids they deleted
                // themselves. Administrators bind the caller's list directly.
                string idFilter = userSession.PostName != "管理员"
                    ? "(SELECT FEXPRESSID FROM T_SAL_DELIVERYEXPRESS_DELETE where FEXPRESSID in @ExpressIdList and FDELETEUSERID = @SessionUserId)"
                    : "@ExpressIdList";
                // The recycle-bin table must be deleted last. The non-administrator subquery reads
                // it, so clearing it first would make the later child-table deletes match nothing.
                string sql = $@"
                    DELETE T_SAL_DELIVERYEXPRESS_V where FEXPRESSID in {idFilter};
                    DELETE T_SAL_DELIVERYEXPRESS_P where FEXPRESSID in {idFilter};
                    DELETE T_SAL_DELIVERYEXPRESS_DELETE where FEXPRESSID in {idFilter};
                ";
                // The batch is sent as one command without a transaction; num is the affected-row
                // total reported for the batch.
                num = conn.Execute(sql, new { ExpressIdList = recoveryExpress.ExpressIdList, SessionUserId = userSession.UserId });
            }
            logger.Info($"批量删除回收站(快递)，执行人：{userSession.UserName}({userSession.UserId})，影响条数：{num}，影响运单：{string.Join(",", recoveryExpress.ExpressNoList)}，运单ID:{string.Join(",", recoveryExpress.ExpressIdList)}");
            // Returns true when at least one row in any of the three tables was removed. An id
            // list that matches nothing, or only other users' entries, gives false.
            if (num > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 清空快递表格
        /// </summary>
        /// <returns></returns>
        public static bool RemoveAllDeleteExpress(
            UserSession userSession)
        {


            int num = 0;
            // Only a session whose UserName equals this fixed literal may empty the bin; every
            // other caller gets an exception before any SQL runs.
            if (userSession.UserName != "admini")
            {
                throw new Exception("你没有权限清空删除，请联系超级管理员");
            }
            using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Child rows in the V and P tables are deleted only where their FEXPRESSID is
                // still listed in the bin, and the bin is emptied last. Reversing that order would
                // leave the EXISTS checks with nothing to match.
                string sql = $@"
                DELETE V
                FROM T_SAL_DELIVERYEXPRESS_V V
                WHERE EXISTS (
                    SELECT 1
                    FROM T_SAL_DELIVERYEXPRESS_DELETE D
                    WHERE D.FEXPRESSID = V.FEXPRESSID
                );

                DELETE P
                FROM T_SAL_DELIVERYEXPRESS_P P
                WHERE EXISTS (
                    SELECT 1
                    FROM T_SAL_DELIVERYEXPRESS_DELETE D
                    WHERE D.FEXPRESSID = P.FEXPRESSID
                );

                DELETE FROM T_SAL_DELIVERYEXPRESS_DELETE;
                ";
                // No parameters are bound; the whole batch runs as a single command without a
                // transaction.
                num = conn.Execute(sql);
            }
            logger.Info($"批量删除回收站(快递)，执行人：{userSession.UserName}({userSession.UserId})，影响条数：{num}");
            // Returns false when the bin and its linked child rows were already empty.
            if (num > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// 删除运单
        /// </summary>
        /// <param name="recoveryWayBill"></param>

        /// <returns></returns>
        public static bool RemoveDeleteWaybill(
            UserSession userSession,
            DeleteRecoveryWayBill recoveryWayBill)
        {


            // Same validation and owner filtering as the express removal, but six waybill tables
            // are cleared.
            int num = 0;
            // 运单单号
            if (recoveryWayBill.WaybillNumberList == null || recoveryWayBill.WaybillNumberList.Count < 0)
            {
                throw new Exception("请传入运单单号");
            }

            // 运单Id
            if (recoveryWayBill.WaybillIdList == null || recoveryWayBill.WaybillIdList.Count < 0)
            {
                throw new Exception("请传入运单ID");
            }
            using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Non-administrators are narrowed through a subquery on T_SAL_WAYBILL_DELETE,
                // keeping only ids they deleted themselves.
                string idFilter = userSession.PostName != "管理员"
                    ? "(SELECT FWAYBILLID FROM T_SAL_WAYBILL_DELETE where FWAYBILLID in @WaybillIdList and FDELETEUSERID = @SessionUserId)"
                    : "@WaybillIdList";
                // T_SAL_WAYBILL_DELETE is deleted last because the owner subquery in the earlier
                // statements reads it.
                string sql = $@"
                    DELETE T_SAL_WAYBILL_E_DELETE where FWAYBILLID in {idFilter};
                    DELETE T_SAL_WAYBILL_V where FWAYBILLID in {idFilter};
                    DELETE T_SAL_WAYBILL_D where FWAYBILLID in {idFilter};
                    DELETE T_SAL_WAYBILL_T where FWAYBILLID in {idFilter};
                    DELETE T_SAL_WAYBILL_FEE where FWAYBILLID in {idFilter};
                    DELETE T_SAL_WAYBILL_DELETE where FWAYBILLID in {idFilter};
                ";
                // Only WaybillIdList and the session user id are bound; the waybill numbers appear
                // only in the log line.
                num = conn.Execute(sql, new { WaybillIdList = recoveryWayBill.WaybillIdList, SessionUserId = userSession.UserId });
            }
            logger.Info($"批量删除回收站(快递)，执行人：{userSession.UserName}({userSession.UserId})，影响条数：{num}，影响运单：{string.Join(",", recoveryWayBill.WaybillNumberList)}，运单Id{string.Join(",", recoveryWayBill.WaybillIdList)}");
            // True when any row in any of the six tables was removed.
            if (num > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 清空运单
        /// </summary>

        /// <returns></returns>
        public static bool RemoveAllDeleteWaybill(
            UserSession userSession)
        {


            int num = 0;
            // Emptying the waybill bin is limited to the same fixed user name as the express bin.
            if (userSession.UserName != "admini")
            {
                throw new Exception("你没有权限清空删除，请联系超级管理员");
            }
            using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Each child table is filtered by EXISTS against the bin, and the bin itself is
                // emptied last so those checks still find their ids.
                string sql = $@"
                   DELETE ED
                    FROM T_SAL_WAYBILL_E_DELETE ED
                    WHERE EXISTS (
                        SELECT 1
                        FROM T_SAL_WAYBILL_DELETE D
                        WHERE D.FWAYBILLID = ED.FWAYBILLID
                    );

                    DELETE V
                    FROM T_SAL_WAYBILL_V V
                    WHERE EXISTS (
                        SELECT 1
                        FROM T_SAL_WAYBILL_DELETE D
                        WHERE D.FWAYBILLID = V.FWAYBILLID
                    );

                    DELETE WD
                    FROM T_SAL_WAYBILL_D WD
                    WHERE EXISTS (
                        SELECT 1
                        FROM T_SAL_WAYBILL_DELETE D
                        WHERE D.FWAYBILLID = WD.FWAYBILLID
                    );

                    DELETE T
                    FROM T_SAL_WAYBILL_T T
                    WHERE EXISTS (
                        SELECT 1
                        FROM T_SAL_WAYBILL_DELETE D
                        WHERE D.FWAYBILLID = T.FWAYBILLID
                    );

                    DELETE FEE
                    FROM T_SAL_WAYBILL_FEE FEE
                    WHERE EXISTS (
                        SELECT 1
                        FROM T_SAL_WAYBILL_DELETE D
                        WHERE D.FWAYBILLID = FEE.FWAYBILLID
                    );
                    DELETE FROM T_SAL_WAYBILL_DELETE;
                ";
                // The batch runs without parameters and without a transaction.
                num = conn.Execute(sql);
            }
            logger.Info($"批量删除回收站(快递)，执行人：{userSession.UserName}({userSession.UserId})，影响条数：{num}");
            if (num > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// 恢复删除的快递单
        /// </summary>
        /// <param name="recoveryExpress"></param>
        /// <returns></returns>
        public static bool RecoveryDeleteExpress(
            UserSession userSession,
            DeleteRecoveryExpress recoveryExpress)
        {


            // Stays false unless at least one backup row is inserted and its bin row removed.
            bool status = false;
            // 快递单号
            if (recoveryExpress.ExpressNoList == null || recoveryExpress.ExpressNoList.Count < 0)
            {
                throw new Exception("请传入快递单号");
            }

            if (recoveryExpress.ExpressIdList == null || recoveryExpress.ExpressIdList.Count < 0)
            {
                throw new Exception("请传入快递id");
            }
            // At most five ids may be restored per call; the check counts ids, not numbers.
            if (recoveryExpress.ExpressIdList.Count > 5)
            {
                throw new Exception("一次最多恢复5条数据");
            }
            // 快递单号去重如果大于1，不允许批量恢复
            var hasDuplicate = recoveryExpress.ExpressNoList.GroupBy(x => x).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
            // Repeated numbers are rejected up front. For example, ["A","B","A"] groups A with
            // count 2, so the call throws listing A before any database work.
            if (hasDuplicate != null && hasDuplicate.Count > 0)
            {
                throw new Exception($"下面快递单号存在重复，只许恢复一个：{string.Join(",", hasDuplicate)}");

            }

            // The connection is opened explicitly because BeginTransaction requires an open
            // connection.
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                conn.Open();
                // Every query and insert below passes this transaction. SqlClient refuses commands
                // on a connection with a pending local transaction unless the command carries that
                // transaction.
                using (var transaction = conn.BeginTransaction())
                {
                    try
                    {
                        string sql = $@"
                            SELECT FEXPRESSNO FROM T_SAL_DELIVERYEXPRESS WHERE FEXPRESSNO IN @ExpressNoList
                        ";
                        // Any requested number that already exists in the live express table
                        // aborts the restore, so no live number is duplicated.
                        var nos = conn.Query<string>(sql, new { ExpressNoList = recoveryExpress.ExpressNoList }, transaction: transaction).ToList();
                        if (nos.Count > 0)
                        {
                            throw new Exception($"以下快递单号在快递表中重复不可恢复{string.Join(",", nos)}");

                        }

                        // The live table's current column names decide which XML elements are read
                        // back, so the snapshot is matched against the table as it exists now.
                        var expressColumns = conn.Query<string>(
                           "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='T_SAL_DELIVERYEXPRESS'"
                           , transaction: transaction
                        ).ToList();


                        // Ids that have no bin row are silently ignored, because the loop only
                        // visits rows returned here.
                        var expressBackUps = conn.Query<(long Fid, string BackUpData)>(
                            "SELECT FID, FBACKUPDATA FROM T_SAL_DELIVERYEXPRESS_DELETE WHERE FEXPRESSID in @ExpressIdList", new
                            {

                                ExpressIdList = recoveryExpress.ExpressIdList
                            }
                            , transaction: transaction
                        ).ToList();

                        foreach (var item in expressBackUps)
                        {

                            {
                                var xmlString = item.BackUpData;
                                XmlDocument doc = new XmlDocument();
                                // A snapshot that is not well-formed XML throws, and the catch
                                // below rolls back every row restored so far.
                                doc.LoadXml(xmlString);
                                // The snapshot is expected to have a root element named row, with
                                // one child element per column; a missing row element makes the
                                // next lookup throw.
                                XmlNode rowNode = doc.SelectSingleNode("/row");
                                // 构造字段名和参数名列表
                                var param = new DynamicParameters();
                                var fieldNameList = new List<string>();
                                var fieldParamList = new List<string>();

                                // Only columns with a non-blank text value are inserted, so blank
                                // or absent columns fall back to the table defaults or NULL. All
                                // values are bound as strings and converted by SQL Server.
                                foreach (var column in expressColumns)
                                {
                                    var columnNode = rowNode.SelectSingleNode(column);
                                    if (columnNode != null && !string.IsNullOrWhiteSpace(columnNode.InnerText))
                                    {
                                        param.Add("@" + column, columnNode.InnerText);
                                        fieldNameList.Add(column);
                                        fieldParamList.Add("@" + column);
                                    }
                                }
                                // A snapshot that yields no usable column is skipped rather than
                                // treated as a failure, and it stays in the bin.
                                if (fieldNameList.Count == 0)
                                {
                                    continue;
                                }
                                var fields = string.Join(",", fieldNameList);
                                var paramsSql = string.Join(",", fieldParamList);
                                int restored = 0;


                                // IDENTITY_INSERT is switched on so the restored row keeps its
                                // original FID instead of receiving a new identity value.
                                string resumeSql = $@"
                                    SET IDENTITY_INSERT T_SAL_DELIVERYEXPRESS ON; --允许插入FID
                                    INSERT INTO T_SAL_DELIVERYEXPRESS ({fields}) VALUES ({paramsSql});
                                    SET IDENTITY_INSERT T_SAL_DELIVERYEXPRESS OFF;
                                ";
                                restored = conn.Execute(resumeSql, param, transaction: transaction);
                                // Zero rows inserted is treated as a failure and aborts the whole
                                // batch through the catch below.
                                if (restored > 0)
                                {
                                    int deleteNum = 0;
                                    string deleteSql = $@"DELETE T_SAL_DELIVERYEXPRESS_DELETE WHERE FEXPRESSID = @ExpressId;";
                                    // The bin row is located by the FID read from the snapshot, so
                                    // the restored FID must equal the bin's FEXPRESSID. If no bin
                                    // row is removed, the restore throws and everything rolls
                                    // back.
                                    deleteNum = conn.Execute(deleteSql, new { ExpressId = param.Get<string>("@FID") }, transaction: transaction);
                                    if (deleteNum <= 0)
                                    {
                                        throw new Exception("快递 " + param.Get<string>("@FEXPRESSNO") + " 恢复失败");
                                    }
                                    status = true;
                                }
                                else
                                {
                                    throw new Exception("快递 " + param.Get<string>("@FEXPRESSNO") + " 恢复失败");
                                }
                            }
                        }
                        // The commit runs only after every snapshot has been processed, so the
                        // restore is all-or-nothing across the up to five ids.
                        transaction.Commit();
                    }
                    catch
                    {
                        // Rolls back every insert and bin delete made so far, then rethrows the
                        // original exception to the caller.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
            // Logged only after a successful commit; a failed restore leaves no log entry here.
            logger.Info($"批量恢复回收站(快递)，执行人：{userSession.UserName}({userSession.UserId})，影响快递：{string.Join(",", recoveryExpress.ExpressNoList)},影响ID:{string.Join(",", recoveryExpress.ExpressIdList)}");
            // False means every matching snapshot was skipped for having no usable columns, or no
            // bin rows matched the ids.
            return status;
        }

        /// <summary>
        /// 恢复删除的运单单
        /// </summary>
        /// <param name="recoveryWayBill"></param>
        /// <returns></returns>
        public static bool RecoveryDeleteWaybill(
            UserSession userSession,
            DeleteRecoveryWayBill recoveryWayBill)
        {


            // Mirrors the express restore: at most five ids, no repeated numbers, no number
            // already present in T_SAL_WAYBILL, all in one transaction.
            bool status = false;
            // 运单单号
            if (recoveryWayBill.WaybillNumberList == null || recoveryWayBill.WaybillNumberList.Count < 0)
            {
                throw new Exception("请传入运单号");
            }

            if (recoveryWayBill.WaybillIdList == null || recoveryWayBill.WaybillIdList.Count < 0)
            {
                throw new Exception("请传入运单Id");
            }
            if (recoveryWayBill.WaybillIdList.Count > 5)
            {
                throw new Exception("一次最多恢复5条数据");
            }
            // 运单单号去重如果大于1，不允许批量恢复
            var hasDuplicate = recoveryWayBill.WaybillNumberList.GroupBy(x => x).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
            if (hasDuplicate != null && hasDuplicate.Count > 0)
            {
                throw new Exception($"下面运单号存在重复，只许恢复一个：{string.Join(",", hasDuplicate)}");

            }

            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                conn.Open();
                using (var transaction = conn.BeginTransaction())
                {
                    try
                    {
                        string sql = $@"
                            SELECT FNUMBER FROM T_SAL_WAYBILL WHERE FNUMBER IN @WaybillNumberList
                        ";
                        // Any requested waybill number already in the live table aborts the
                        // restore before any insert.
                        var nos = conn.Query<string>(sql, new { WaybillNumberList = recoveryWayBill.WaybillNumberList }, transaction: transaction).ToList();
                        if (nos.Count > 0)
                        {
                            throw new Exception($"以下运单号在运单表中重复不可恢复{string.Join(",", nos)}");

                        }

                        // Columns are read from T_SAL_WAYBILL so that only elements matching
                        // current live columns are taken from the snapshot.
                        var expressColumns = conn.Query<string>(
                           "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='T_SAL_WAYBILL'"
                           , transaction: transaction
                        ).ToList();


                        var expressBackUps = conn.Query<(long Fid, string BackUpData)>(
                            "SELECT FID, FBACKUPDATA FROM T_SAL_WAYBILL_DELETE WHERE FWAYBILLID in @WaybillIdList", new
                            {

                                WaybillIdList = recoveryWayBill.WaybillIdList
                            }
                            , transaction: transaction
                        ).ToList();

                        foreach (var item in expressBackUps)
                        {

                            {
                                var xmlString = item.BackUpData;
                                XmlDocument doc = new XmlDocument();
                                // Malformed XML throws here and rolls back the whole batch.
                                doc.LoadXml(xmlString);
                                XmlNode rowNode = doc.SelectSingleNode("/row");
                                // 构造字段名和参数名列表
                                var param = new DynamicParameters();
                                var fieldNameList = new List<string>();
                                var fieldParamList = new List<string>();

                                // Blank or missing elements are left out of the INSERT, so those
                                // columns take the table default or NULL.
                                foreach (var column in expressColumns)
                                {
                                    var columnNode = rowNode.SelectSingleNode(column);
                                    if (columnNode != null && !string.IsNullOrWhiteSpace(columnNode.InnerText))
                                    {
                                        param.Add("@" + column, columnNode.InnerText);
                                        fieldNameList.Add(column);
                                        fieldParamList.Add("@" + column);
                                    }
                                }
                                // Snapshots with no usable column are skipped and stay in the bin.
                                if (fieldNameList.Count == 0)
                                {
                                    continue;
                                }
                                var fields = string.Join(",", fieldNameList);
                                var paramsSql = string.Join(",", fieldParamList);
                                int restored = 0;


                                // Unlike the express restore, no IDENTITY_INSERT is issued;
                                // whatever FID the snapshot carries is inserted as an ordinary
                                // column.
                                string resumeSql = $@"
                                    INSERT INTO T_SAL_WAYBILL ({fields}) VALUES ({paramsSql});
                                ";
                                restored = conn.Execute(resumeSql, param, transaction: transaction);
                                if (restored > 0)
                                {
                                    int deleteNum = 0;
                                    string deleteSql = $@"DELETE T_SAL_WAYBILL_DELETE WHERE FWAYBILLID = @WaybillId;";
                                    // The bin row is matched on FWAYBILLID using the snapshot's
                                    // FID value.
                                    deleteNum = conn.Execute(deleteSql, new { WaybillId = param.Get<string>("@FID") }, transaction: transaction);
                                    if (deleteNum < 0)
                                    {
                                        throw new Exception("快递 " + param.Get<string>("@FNUMBER") + " 恢复失败");
                                    }
                                    int reNum = 0;
                                    // Reattaches express links from T_SAL_WAYBILL_E_DELETE for
                                    // this waybill, but only for express ids that have no link in
                                    // T_SAL_WAYBILL_E yet; express ids already linked keep their
                                    // current link. The saved links for the waybill are then
                                    // cleared whether or not they were reinserted.
                                    string reSql = $@"
                                        INSERT INTO T_SAL_WAYBILL_E(
                                                FWAYBILLID,FEXPRESSID,FXBWAYBILLID
                                            )
                                             SELECT
                                               FWAYBILLID,FEXPRESSID,FXBWAYBILLID
                                            FROM T_SAL_WAYBILL_E_DELETE a
                                            WHERE FWAYBILLID = @WaybillId
                                            and FEXPRESSID not in(
                                                    SELECT FEXPRESSID from T_SAL_WAYBILL_E b WHERE b.FEXPRESSID =  a.FEXPRESSID   --恢复没有关系的FEXPRESSID，存在关系的说明下了新的单
                                                );
                                        DELETE T_SAL_WAYBILL_E_DELETE WHERE FWAYBILLID = @WaybillId  ;
                                ";
                                    // The relation batch runs inside the same transaction, so a
                                    // failure here also undoes the waybill insert.
                                    reNum = conn.Execute(reSql, new { WaybillId = param.Get<string>("@FID") }, transaction: transaction);
                                    if (reNum < 0)
                                    {
                                        throw new Exception("快递 " + param.Get<string>("@FNUMBER") + " 关系恢复失败");
                                    }
                                    status = true;
                                }
                                else
                                {
                                    throw new Exception("快递 " + param.Get<string>("@FNUMBER") + " 恢复失败");
                                }
                            }
                        }
                        // Committed only after every snapshot and its relations are handled, so
                        // the restore succeeds or fails as a whole.
                        transaction.Commit();
                    }
                    catch
                    {
                        // Undoes all inserts and deletes made in this call and rethrows the
                        // original exception.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
            // Logs the restored waybill numbers only after a successful commit.
            logger.Info($"批量恢复回收站(快递)，执行人：{userSession.UserName}({userSession.UserId})，影响快递：{string.Join(",", recoveryWayBill.WaybillNumberList)}");
            return status;
        }
    }
}
