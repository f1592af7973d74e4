/*
 * Runs a per-tenant task queue in a shared SQL Server table, which RPA robots consume, and imports
 * pulled tracking events. Business code adds PENDING rows through CreateTask or
 * CreateDailyTrackPullTask. Robots then reap expired leases and claim batches, which moves rows to
 * PROCESSING under one shared worker_id token and a lease. They renew that lease by heartbeat and
 * finish with complete or fail callbacks, each matched on id and token while the row is still
 * PROCESSING. For TRACK_PULL tasks, a robot lists candidate waybills and returns event batches.
 * ImportWaybillTracksBatch re-checks the task lease, drops duplicate events, bulk-inserts the new
 * ones and queues WX_SEND pushes, all in one serializable transaction. Every queue entry point
 * first checks IsEnabled, and every row is filtered by the tenant key from GetTenant.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    ///企微推送 RPA 任务队列（多租户）。
    /// 业务层仅用到：IsEnabled()、CreateTask(...)。机器人侧
    /// 使用 ClaimTaskBatch / HeartbeatBatch / CompleteTaskBatch / FailTaskBatch / ReapExpiredTasks，租户由
    /// 本库连接串（库名）推导——“连哪个租户库就自动按哪个租户”。
    /// 模块开关：连接串库名 ∈ 白名单 RpaEnabledCatalogs(config，逗号分隔)则启用。
    /// </summary>
    public class WxPushRpaHelper
    {
        /// <summary>
        /// Values written to the type column; TrackPull is also reused as the businessType of daily
        /// pull tasks, so tenant, type, business day and businessType identify one daily task.
        /// </summary>
        public static class TaskType
        {
            public const string WxSend = "WX_SEND";
            public const string TrackPull = "TRACK_PULL";
        }
        private static readonly ILog logger = LogManager.GetLogger("logger");
        /// <summary>
        /// Read once when the type is initialised and used only by IsEnabled; every other method
        /// connects through ConfigHelper.GetDBConnectionValue().
        /// </summary>
        private static string ConnectString = ConfigurationManager.AppSettings["ConnectString"];
        /// <summary>
        /// Reaping and failure callbacks both add one to attempts and set DEAD once attempts + 1
        /// reaches this value: attempts 0 becomes 1 and goes back to PENDING, while attempts 2
        /// becomes 3 and goes to DEAD.
        /// </summary>
        public const int MAX_ATTEMPTS = 3;
        /// <summary>
        /// Claims and heartbeats set lease_expire_at to now plus this many minutes;
        /// ReapExpiredTasks takes back PROCESSING rows whose lease has passed.
        /// </summary>
        public const int LEASE_MINUTES = 5;
        public const string TableName = "DATACENTER.dbo.T_RPA_TaskQueue";
        /// <summary>
        /// Null until the first GetTenant call, then reused for the life of the process.
        /// </summary>
        private static string _tenant;
        /// <summary>
        /// Caps both the number of rows one claim takes and the number of waybill items one import
        /// batch accepts.
        /// </summary>
        public const int MAX_CLAIM_BATCH = 200;

        /// <summary>租户标识：连接串当前库名。</summary>
        public static string GetTenant()
        {
            // Lazy fill: the catalog name becomes the tenant column value for every query and
            // insert in this class.
            if (_tenant == null)
            {
                var csb = new SqlConnectionStringBuilder(ConfigHelper.GetDBConnectionValue());
                _tenant = csb.InitialCatalog;
            }
            return _tenant;
        }

        /// <summary>
        /// 模块开关：当前连接库名 ∈ 白名单(config RpaEnabledCatalogs，逗号分隔)则返回该库名(启用)，否则 null(关闭)。
        /// </summary>
        public static string IsEnabled()
        {
            // Stays empty if the connection string cannot be parsed; no whitelist entry can match
            // it, because zero-length entries are filtered out below, so a parse failure means
            // disabled.
            string currentCatalog = "";

            // Splits, trims and drops blanks, e.g. "A, B,,c" gives ["A","B","c"]; a missing
            // setting yields null through the ?. chain.
            var enabledList = ConfigurationManager.AppSettings["RpaEnabledCatalogs"]?
                                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                .Select(s => s.Trim())
                                .Where(s => s.Length > 0)
                                .ToList();

            if (enabledList == null || enabledList.Count == 0)
                return null;

            try
            {
                // 从 ConnectString 读取当前连接库名
                currentCatalog = new SqlConnectionStringBuilder(ConnectString).InitialCatalog;
            }
            catch { /* 读取失败则视为关闭 */ }

            // Case-insensitive match; on success the catalog name from the connection string is
            // returned, not the whitelist spelling, and callers only test it for null or empty.
            var isEnabled = enabledList.Any(
                c => string.Equals(c, currentCatalog, StringComparison.OrdinalIgnoreCase));

            return isEnabled ? currentCatalog : null;
        }

        /// <summary>
        /// 创建一条 PENDING 推送任务：客户须已设置企微群；isCheckExists 时按业务号+业务类型去重，已存在则返回已有任务 id。
        /// 返回任务 id；模块未启用/无目标/无企微群/插入失败返回 -1（调用方仍走 SQL 降级）。
        /// 业务层只需调用此上层方法，无需接触具体 INSERT/SELECT SQL。
        /// </summary>
        /// <returns>任务 id，失败/未启用返回 -1</returns>
        public static long CreateTask(string payload, string businessNo, string businessType, long? customerId, string type = "WX_SEND", bool isCheckExists = true, DateTime? pushTime = null)
        {
            // -1 tells the caller nothing was queued; the disabled and blank-payload checks return
            // before the try, so they are not logged.
            var enabledTenant = IsEnabled();
            if (string.IsNullOrEmpty(enabledTenant))
            {
                return -1; // 模块未启用，调用方仍按原 SQL 逻辑工作
            }
            if (string.IsNullOrWhiteSpace(payload))
            {
                return -1; // 无目标，无需入队
            }
            // Validation and all database work share this try; an ArgumentException below or any
            // SQL error is logged and turned into -1 rather than thrown.
            try
            {
                // 入队时强校验：业务类型 / 业务号 / 客户 为必填，空则直接抛异常（由下方 catch 记录并返回 -1）。
                if (string.IsNullOrWhiteSpace(type))
                {
                    throw new ArgumentException("任务类型 type 不能为空", nameof(type));
                }
                if (string.IsNullOrWhiteSpace(businessNo))
                {
                    throw new ArgumentException("业务号 businessNo 不能为空", nameof(businessNo));
                }
                if (string.IsNullOrWhiteSpace(businessType))
                {
                    throw new ArgumentException("业务类型 businessType 不能为空", nameof(businessType));
                }
                // Null, zero and negative ids are all rejected.
                if (customerId == null || customerId <= 0)
                {
                    throw new ArgumentException("业务客户ID customerId 不能为空", nameof(customerId));
                }
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Left join keeps a customer that has no group row, but WxGroupName then comes
                    // back null and the task is not created; an unknown customer id also yields
                    // null.
                    string wxGroupSql = @"select c.FID AS Id,c.FWXGROUPID as WxGroupId ,wxgroup.FNAME as WxGroupName
                                         from T_BD_CUSTOMER c
                                         left join dbo.T_BD_SUPPORTINFO wxgroup on wxgroup.FID = c.FWXGROUPID
                                         where c.FID = @Id";
                    V_CustomerModel cus = conn.QueryFirstOrDefault<V_CustomerModel>(wxGroupSql, new { Id = customerId });
                    if (cus == null || string.IsNullOrWhiteSpace(cus.WxGroupName))
                    {
                        return -1;
                    }

                    // 1) 去重保护：该 businessNo 已有任务记录时，直接返回已有任务 id，避免重复入队。
                    if(isCheckExists){
                        string existSql = $@"select id from DATACENTER.dbo.T_RPA_TaskQueue where tenant = @tenant and businessNo =@businessNo and businessType = @businessType ";
                        long existId = conn.QueryFirstOrDefault<long>(existSql, new { tenant = GetTenant(), businessNo, businessType});
                        if (existId > 0) return existId;
                    }                    

                    string tenant = GetTenant();
                    // INSERT and SCOPE_IDENTITY run in one batch on the same connection, so the
                    // scalar returned is the id of this insert.
                    string insertSql =
                        $@"
                    INSERT INTO DATACENTER.dbo.T_RPA_TaskQueue(tenant, type, payload, status, businessNo,businessType,push_time)
                    VALUES(@tenant, @type, @payload, 'PENDING', @businessNo,@businessType,@pushTime);
                    SELECT CAST(SCOPE_IDENTITY() AS BIGINT);";
                    // Without pushTime the row can be claimed at once; a later pushTime holds it
                    // back, because ClaimTaskBatch only takes rows whose push_time has passed.
                    long id = conn.ExecuteScalar<long>(insertSql, new { tenant, type, payload, businessNo, businessType,pushTime = pushTime ?? DateTime.Now });
                    logger.Info($"[RPA]创建任务成功 id={id},tenant={tenant},type={type}");
                    return id;
                }
            }
            catch (Exception ex)
            {
                logger.Error("wxRPA CreateTask 异常," + ex.Message, ex);
                return -1;
            }
        }

        /// <summary>创建物流商级单日轨迹拉取任务；调用方传入业务日期，避免内外部边界日期不一致。</summary>
        public static long CreateDailyTrackPullTask(DateTime businessDate)
        {
            // Returns -1 without touching the database when the module is off.
            var tenant = IsEnabled();
            if (string.IsNullOrEmpty(tenant)) return -1;
            string tenantKey = GetTenant();
            // The business number is the eight-digit year-month-day string, which limits a tenant
            // to one TRACK_PULL task per business day.
            string businessDay = businessDate.ToString("yyyyMMdd");
            // Used only when a new row is inserted; if the day's task already exists, this payload
            // is discarded and the existing row is left unchanged.
            string payload = JsonConvert.SerializeObject(new
            {
                taskDate = businessDate.ToString("yyyy-MM-dd"),
                createdTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            });
            // UPDLOCK with HOLDLOCK locks the looked-up key range until commit, so two concurrent
            // callers cannot both insert; the second waits and then reads the first one's id.
            // XACT_ABORT rolls back the whole batch on any error. The existing id is returned
            // whatever status that row now has.
            const string sql = @"
SET XACT_ABORT ON;
BEGIN TRANSACTION;

DECLARE @id BIGINT;
SELECT @id = id
FROM DATACENTER.dbo.T_RPA_TaskQueue WITH (UPDLOCK, HOLDLOCK)
WHERE tenant = @tenant
  AND type = @type
  AND businessNo = @businessNo
  AND businessType = @businessType;

IF @id IS NULL
BEGIN
    INSERT INTO DATACENTER.dbo.T_RPA_TaskQueue(tenant, type, payload, status, businessNo, businessType)
    VALUES(@tenant, @type, @payload, 'PENDING', @businessNo, @businessType);
    SET @id = CAST(SCOPE_IDENTITY() AS BIGINT);
END

COMMIT TRANSACTION;
SELECT @id;";
            using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                long id = conn.ExecuteScalar<long>(sql, new
                {
                    tenant = tenantKey,
                    type = TaskType.TrackPull,
                    payload,
                    businessNo = businessDay,
                    businessType = TaskType.TrackPull
                });
                logger.Info($"[RPA]TRACK_PULL任务已就绪 id={id},tenant={tenantKey},businessDate={businessDay}");
                return id;
            }
        }

        /// <summary>原子校验 PROCESSING 任务、租户和执行者；成功回写前必须通过该校验。</summary>
        public static bool IsActiveTrackPullTask(long taskId, string workerId)
        {
            // Invalid arguments return false without a query.
            if (taskId <= 0 || string.IsNullOrWhiteSpace(workerId)) return false;
            // The count is 1 only while the row is this tenant's TRACK_PULL task, still PROCESSING
            // under this worker token; after a reap, completion or failure it returns false. No
            // lock is held, so ImportWaybillTracksBatch repeats the check inside its own
            // transaction.
            const string sql = @"
SELECT COUNT(1)
FROM DATACENTER.dbo.T_RPA_TaskQueue
WHERE id = @taskId
  AND tenant = @tenant
  AND type = @type
  AND status = 'PROCESSING'
  AND worker_id = @workerId;";
            using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                return conn.ExecuteScalar<int>(sql, new
                {
                    taskId,
                    tenant = GetTenant(),
                    type = TaskType.TrackPull,
                    workerId
                }) == 1;
            }
        }

        /// <summary>按数据库存储的真实物流商编码集合查询本租户中最近三个月内创建、客户已设置企微群的可轨迹化运单。</summary>
        public static List<TrackPullWaybillDto> GetTrackPullWaybills(IReadOnlyCollection<string> supplierCodes)
        {
            // A null or empty collection throws instead of returning every waybill.
            if (supplierCodes == null || supplierCodes.Count == 0)
                throw new ArgumentException("物流商编码集合不能为空", nameof(supplierCodes));
            // Drops blanks, trims, and keeps the first of any case-insensitive duplicates, e.g. ["
            // ab","AB",""] gives ["ab"].
            string[] codes = supplierCodes
                .Where(code => !string.IsNullOrWhiteSpace(code))
                .Select(code => code.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
            if (codes.Length == 0) throw new ArgumentException("物流商编码集合不能全部为空", nameof(supplierCodes));
            // Codes longer than 50 characters are refused before any query runs.
            if (codes.Any(code => code.Length > 50)) throw new ArgumentException("单个物流商编码不能超过50个字符", nameof(supplierCodes));
            // The inner joins keep only waybills with a channel supplier, an existing customer and
            // an existing group record. The window is three months back from database server time.
            // Dapper expands IN @SupplierCodes into one parameter per code. Results come in
            // waybill id order.
            const string sql = @"
	        SELECT wb.FID AS WaybillId,
                   wb.FNUMBER AS WaybillNumber,
                   wb.FTRACKNO AS TrackNo,
                   wb.FMARKS AS Marks,
                   supplier.SupplierCode,
                   wxgroup.FNAME as WxGroupName
            FROM T_SAL_WAYBILL wb
            INNER JOIN v_BD_CHANNEL_SUPPLIER supplier ON supplier.Id = wb.FCHANNELSUPPLIERID
            INNER JOIN T_BD_CUSTOMER C ON C.FID = WB.FCUSTOMERID
            INNER JOIN T_BD_SUPPORTINFO wxgroup on wxgroup.FID = c.FWXGROUPID
            -- INNER JOIN (
            --     SELECT trackTime.FWAYBILLID, MAX(trackTime.FCREATEDATE) AS LastTrackTime
            --     FROM (
            --         SELECT wt.FWAYBILLID, wt.FCREATEDATE
            --         FROM T_SAL_WAYBILL_T wt
            -- 
            --         UNION ALL
            -- 
            --         -- 柜轨迹同样属于柜内运单的有效轨迹；合并后统一取最新时间，避免遗漏仅更新柜轨迹的运单。
            --         SELECT cw.FWAYBILLID, ct.FCREATEDATE
            --         FROM T_SAL_CONTAINER_W cw
            --         INNER JOIN T_SAL_CONTAINER_T ct ON ct.FCONTAINERID = cw.FCONTAINERID
            --     ) trackTime
            --     GROUP BY trackTime.FWAYBILLID
            -- ) latestTrack ON latestTrack.FWAYBILLID = wb.FID
            WHERE wb.FCREATEDATE >= DATEADD(MONTH, -3, GETDATE())  -- 三个月内
           --   AND latestTrack.LastTrackTime >= DATEADD(DAY, -15, GETDATE()) -- 最新轨迹更新时间在15天内
              AND NULLIF(LTRIM(RTRIM(supplier.SupplierCode)), '') IS NOT NULL -- 有成本渠道供应商编码
              AND supplier.SupplierCode IN @SupplierCodes -- 在选定的范围内
           
            ORDER BY wb.FID";
            using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                return conn.Query<TrackPullWaybillDto>(sql, new { SupplierCodes = codes }).ToList();
        }

        /// <summary>导入单张运单轨迹，保持运单暂未导出时先写T_SAL_WAYBILL_T的契约。</summary>
        public static TrackPullImportResult ImportWaybillTracks(long waybillId, string supplierCode,
            IReadOnlyCollection<TrackPullEventDto> events, long createrId = 0)
        {
            // Wraps one waybill as a batch with clientKey 1 and no task id, so no lease check runs
            // and no push tasks are created; null events become an empty list.
            var result = ImportWaybillTracksBatch(new[] { new TrackPullImportItem {
                clientKey = 1, waybillId = waybillId, supplierCode = supplierCode,
                events = (events ?? new List<TrackPullEventDto>()).ToList() } }, createrId).items[0];
            // Only an item-level rejection throws; rejected individual events are reported through
            // Rejected and Error while the accepted events are still stored.
            if (!result.accepted) throw new InvalidOperationException(result.error);
            return new TrackPullImportResult { Inserted = result.inserted, Duplicate = result.duplicate,
                Rejected = result.rejected, EventCount = result.eventCount, Error = result.error };
        }

        /// <summary>一个数据库事务只导入本批轨迹，同时完成运单反查、重复检查和轨迹原生保存。</summary>
        public static TrackPullImportBatchResult ImportWaybillTracksBatch(IReadOnlyCollection<TrackPullImportItem> sourceItems,
            long createrId = 0, long taskId = 0, string workerId = null)
        {
            // A null batch becomes empty and so fails the size check below.
            var items = (sourceItems ?? new List<TrackPullImportItem>()).ToList();
            // Between 1 and MAX_CLAIM_BATCH (200) items; anything else throws before any database
            // work.
            if (items.Count == 0 || items.Count > MAX_CLAIM_BATCH)
                throw new ArgumentException("单批回写单据数必须在1到200之间！");
            var prepared = new List<TrackPullPreparedItem>(items.Count);
            int totalEvents = 0;
            foreach (var item in items)
            {
                // Every item starts as accepted. eventCount is the raw count, including null
                // events, and the result keeps the caller's clientKey so responses can be matched
                // to requests.
                var itemResult = new TrackPullImportItemResult { clientKey = item?.clientKey ?? 0, waybillId = item?.waybillId ?? 0, accepted = true, eventCount = item?.events?.Count ?? 0 };
                var current = new TrackPullPreparedItem { Source = item, Result = itemResult };
                prepared.Add(current);
                // An item-level failure marks only this item as rejected and moves on; results
                // stay in input order, one per source item.
                if (item == null || item.waybillId < 1) { itemResult.accepted = false; itemResult.error = "运单ID必须大于0！"; continue; }
                current.SupplierCode = (item.supplierCode ?? "").Trim();
                if (current.SupplierCode.Length == 0 || current.SupplierCode.Length > 50) { itemResult.accepted = false; itemResult.error = "供应商代码不能为空且不能超过50个字符！"; continue; }
                // An item with more than 500 events is rejected whole, not cut down.
                if ((item.events?.Count ?? 0) > 500) { itemResult.accepted = false; itemResult.error = "单票轨迹不能超过500条！"; continue; }
                // Running total across accepted items, counted before event-level rejections. For
                // example, with 9800 events taken so far, an item of 300 is rejected, but a
                // following item of 150 still fits at 9950.
                if (totalEvents + (item.events?.Count ?? 0) > 10000) { itemResult.accepted = false; itemResult.error = "本票加入后单批轨迹超过10000条！"; continue; }
                totalEvents += item.events?.Count ?? 0;
                var errors = new List<string>();
                // A bad event adds to rejected and records a message but leaves the item accepted,
                // so its valid events are still imported.
                foreach (var track in item.events ?? new List<TrackPullEventDto>())
                {
                    if (track == null) { itemResult.rejected++; errors.Add("轨迹为空"); continue; }
                    string trackName = (track.track_name ?? "").Trim();
                    string eventTime = (track.event_time ?? "").Trim();
                    string enName = (track.track_en_name ?? "").Trim();
                    string externalEventId = (track.external_event_id ?? "").Trim();
                    string location = (track.location ?? "").Trim();
                    if (trackName.Length == 0) { itemResult.rejected++; errors.Add("轨迹缺少描述"); continue; }
                    if (eventTime.Length == 0) { itemResult.rejected++; errors.Add("轨迹缺少时间"); continue; }
                    if (eventTime.Length > 100) { itemResult.rejected++; errors.Add("轨迹时间文本超过100个字符"); continue; }
                    if (trackName.Length > 500 || enName.Length > 500 || externalEventId.Length > 300 || location.Length > 300) {
                        itemResult.rejected++; errors.Add("轨迹描述、英文描述、外部事件ID或位置超长"); continue; }
                    DateTime createDate;
                    // Parsing requires a recognisable date-time. Taking eventOffset.DateTime drops
                    // the offset and keeps the wall-clock time as written, so "08:30:00+08:00" is
                    // stored as 08:30.
                    if (DateTimeOffset.TryParse(eventTime, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out DateTimeOffset eventOffset))
                        createDate = eventOffset.DateTime;
                    else {
                        itemResult.rejected++; errors.Add("轨迹时间格式无效：" + eventTime); continue;
                    }
                    // Times earlier than the year 1900 are refused before they reach the datetime
                    // column.
                    if (createDate < new DateTime(1900, 1, 1)) { itemResult.rejected++; errors.Add("轨迹时间超出数据库可存储范围：" + eventTime); continue; }
                    // T_SAL_WAYBILL_T 不接收时区信息；物流商应提供缩放点本地日期、时间和时区偏移，并让该日期位于日终接口覆盖范围内。
                    current.Events.Add(new TrackPullImportRow { ClientKey = item.clientKey, WaybillId = item.waybillId,
                        SupplierCode = current.SupplierCode, CreateDate = createDate,
                        TrackName = trackName, TrackEnName = enName, Description = externalEventId,
                        Location = location, CreaterId = createrId });
                }
                // Only the first ten messages are kept, joined into one error string.
                if (errors.Count > 0) itemResult.error = string.Join("；", errors.Take(10));
            }
            // When nothing was accepted, results are returned without opening a connection.
            var acceptedPrepared = prepared.Where(x => x.Result.accepted).ToList();
            if (acceptedPrepared.Count == 0) return new TrackPullImportBatchResult { items = prepared.Select(x => x.Result).ToList() };
            var acceptedWaybillIds = acceptedPrepared.Select(x => x.Source.waybillId).Distinct().ToList();
            using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                conn.Open();
                // The lease check, waybill lookup, duplicate read, track insert and push-task
                // creation commit together. There is no catch, so any exception disposes the
                // uncommitted transaction and reaches the caller.
                using (var transaction = conn.BeginTransaction(IsolationLevel.Serializable))
                {
                    // Runs when either value is supplied; if only one of them is given,
                    // EnsureActiveTrackPullTask throws and the batch is abandoned.
                    if (taskId > 0 || !string.IsNullOrWhiteSpace(workerId))
                        EnsureActiveTrackPullTask(conn, transaction, taskId, workerId);
                    // Ids missing from V_SAL_Waybill are marked as rejected here, after the event
                    // checks, so their parsed events are dropped.
                    var existingWaybills = new HashSet<long>(conn.Query<long>(
                        "select Id from V_SAL_Waybill where Id in @Ids", new { Ids = acceptedWaybillIds }, transaction));
                    foreach (var unknown in acceptedPrepared.Where(x => !existingWaybills.Contains(x.Source.waybillId)))
                    { unknown.Result.accepted = false; unknown.Result.error = "传入运单号不存在！"; }
                    // The final id and code lists exclude waybills just rejected as unknown. The
                    // following read locks matching stored tracks with UPDLOCK and HOLDLOCK and
                    // takes only rows whose FTRACKID is null or -1, which is the value
                    // BulkInsertTracks writes.
                    var finalWaybillIds = acceptedPrepared.Where(x => x.Result.accepted).Select(x => x.Source.waybillId).Distinct().ToList();
                    var finalSupplierCodes = acceptedPrepared.Where(x => x.Result.accepted).Select(x => x.SupplierCode)
                        .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                    // 只读取当前接受运单；标准单独检查 FTRACKID，保证历史轨迹有效性判断与单票入口一致。
                    var existing = finalWaybillIds.Count == 0 ? Enumerable.Empty<TrackPullExistingRow>() : conn.Query<TrackPullExistingRow>(@"
select FWAYBILLID WaybillId,isnull(FREMARKS,'') SupplierCode,
       FCREATEDATE CreateDate,isnull(FTRACKNAME,'') TrackName,
       isnull(FTRACKENNAME,'') TrackEnName,isnull(FLOCATION,'') Location,
       isnull(FDESCRIPTION,'') Description
from T_SAL_WAYBILL_T with (UPDLOCK,HOLDLOCK)
where (FTRACKID is null or FTRACKID=-1)
  and FWAYBILLID in @Ids and FREMARKS in @SupplierCodes",
                        new { Ids = finalWaybillIds, SupplierCodes = finalSupplierCodes }, transaction);
                    // Each new row is added to the same set as the stored ones, so an event
                    // repeated inside one batch also counts as a duplicate after its first copy.
                    var existingIds = new HashSet<string>(existing.Select(TrackIdentity), StringComparer.Ordinal);
                    var insertRows = new List<TrackPullImportRow>(acceptedPrepared.Sum(x => x.Events.Count));
                    // HashSet.Add returns false for an identity already seen; such events count as
                    // duplicates and are not inserted.
                    foreach (var item in acceptedPrepared.Where(x => x.Result.accepted))
                        foreach (var track in item.Events)
                            if (!existingIds.Add(TrackIdentity(track))) item.Result.duplicate++;
                            else { insertRows.Add(track); item.Result.inserted++; }
                    BulkInsertTracks(conn, transaction, insertRows);
                    // Push tasks are only queued for robot callbacks that carry a task id, and in
                    // the same transaction, so a rollback discards tracks and tasks together.
                    if (taskId > 0) CreateExternalTrackPushTasks(conn, transaction, insertRows);
                    transaction.Commit();
                }
            }
            return new TrackPullImportBatchResult { items = prepared.Select(x => x.Result).ToList() };
        }

        /// <summary>事务开始时再次验证原PROCESSING任务租户、类型和执行机。</summary>
        private static void EnsureActiveTrackPullTask(SqlConnection connection, SqlTransaction transaction,
            long taskId, string workerId)
        {
            // Both values are required once a lease check has been requested.
            if (taskId <= 0 || string.IsNullOrWhiteSpace(workerId)) throw new InvalidOperationException("TRACK_PULL任务ID和workerId不能为空！");
            // Holds an update lock on the task row for the rest of the import transaction, so a
            // concurrent reap or callback that would change that row waits until the import
            // commits or rolls back.
            int count = connection.ExecuteScalar<int>(@"
SELECT COUNT(1)
FROM DATACENTER.dbo.T_RPA_TaskQueue WITH (UPDLOCK, HOLDLOCK)
WHERE id = @taskId
  AND tenant = @tenant
  AND type = @type
  AND status = 'PROCESSING'
  AND worker_id = @workerId;", new
            { taskId, tenant = GetTenant(), type = TaskType.TrackPull, workerId }, transaction);
            // Throwing here rolls back the whole import; nothing from the batch is stored.
            if (count != 1) throw new InvalidOperationException("TRACK_PULL任务不存在、已过期或不属于当前机器人！");
        }

        /// <summary>依据轨迹实际插入事实创建外部模板推送任务，保持同租户原生状态机领取。</summary>
        private static void CreateExternalTrackPushTasks(SqlConnection connection, SqlTransaction transaction,
            IReadOnlyCollection<TrackPullImportRow> insertedTracks)
        {
            // No inserted tracks means no push tasks.
            if (insertedTracks == null || insertedTracks.Count == 0) return;
            WxPushRpaTemplateBase sender = WxPushRpaTemplate.Create();
            // Returns silently unless the created template is WxPushRpaTemplate_QS and supports
            // ExternalTrack; the inserted tracks still commit.
            if (!(sender is WxPushRpaTemplate_QS) || !sender.IsSupported("ExternalTrack")) return;
            var waybillIds = insertedTracks.Select(track => track.WaybillId).Distinct().ToList();
            // ExpressQTY comes from the statistics row of FCombineNO when that is non-empty,
            // otherwise from the waybill's own id. The left joins give a null contact when the
            // customer or group row is missing.
            var waybillMap = connection.Query<ExternalTrackPushWaybill>(@"
SELECT wb.FID WaybillId,wb.FNUMBER WaybillNumber,wb.FMARKS Marks,
       CAST(ISNULL(wb.FQTY,0) AS INT) Qty,wb.FCUSTOMERID CustomerId, e.FExpressQTY as ExpressQTY,
       wxgroup.FNAME Contact
FROM T_SAL_WAYBILL wb
LEFT JOIN T_SAL_WAYBILL_STATISTICS e ON e.FWAYBILLID = COALESCE(NULLIF(wb.FCombineNO, ''), wb.FID)
LEFT JOIN T_BD_CUSTOMER customer ON customer.FID=wb.FCUSTOMERID
LEFT JOIN T_BD_SUPPORTINFO wxgroup ON wxgroup.FID=customer.FWXGROUPID
WHERE wb.FID IN @Ids", new { Ids = waybillIds }, transaction)
                .ToDictionary(waybill => waybill.WaybillId);
            // Before 09:00 server time push_time is set to 09:00 the same day, otherwise to now;
            // e.g. an import at 07:15 is claimable from 09:00, one at 14:00 straight away.
            const string insertSql = @"
INSERT INTO DATACENTER.dbo.T_RPA_TaskQueue
    (tenant,type,payload,status,businessNo,businessType,push_time)
VALUES
    (@tenant,@type,@payload,'PENDING',@businessNo,@businessType,
     CASE WHEN CONVERT(time,SYSDATETIME()) < CAST('09:00' AS time)
          THEN DATEADD(HOUR,9,CAST(CAST(SYSDATETIME() AS date) AS datetime2))
          ELSE SYSDATETIME() END);";
            // One WX_SEND task per waybill that received at least one new track in this batch.
            foreach (var waybillTracks in insertedTracks.GroupBy(track => track.WaybillId))
            {
                // A waybill missing from the map throws, which rolls back every track in the
                // batch.
                if (!waybillMap.TryGetValue(waybillTracks.Key, out ExternalTrackPushWaybill waybill))
                    throw new InvalidOperationException($"新增轨迹对应的运单不存在：{waybillTracks.Key}");
                // Only the newest inserted event for the waybill, by CreateDate, is passed to the
                // template.
                var latestFiveTracks = waybillTracks.OrderByDescending(track => track.CreateDate).Take(1)
                    .Select(track => new ExternalTrackPushEvent { CreateDate = track.CreateDate,
                        TrackName = track.TrackName, Location = track.Location }).ToList();
                string payload = WxPushRpaTemplate.ExternalTrackTemplatePush(waybill, latestFiveTracks);
                // An empty payload skips this waybill with a warning; the other waybills still get
                // tasks.
                if (string.IsNullOrWhiteSpace(payload))
                {
                    logger.Warn($"[RPA]外部轨迹未创建推送任务，waybillId={waybill.WaybillId},contact为空或模板未启用");
                    continue;
                }
                // No existing-row check is made here, so every import that inserts tracks for a
                // waybill queues another task for it.
                int rows = connection.Execute(insertSql, new
                {
                    tenant = GetTenant(),
                    type = TaskType.WxSend,
                    payload,
                    businessNo = waybill.WaybillId.ToString(CultureInfo.InvariantCulture),
                    businessType = "ExternalTrack"
                }, transaction);
                // Any row count other than 1 throws and rolls back the whole import.
                if (rows != 1) throw new InvalidOperationException($"外部轨迹推送任务创建失败：{waybill.WaybillId}");
            }
        }

        /// <summary>使用SqlBulkCopy批量写入本批已接受轨迹，提升多租户回写吞吐并降低SQL Server开销。</summary>
        private static void BulkInsertTracks(SqlConnection connection, SqlTransaction transaction,
            IReadOnlyCollection<TrackPullImportRow> rows)
        {
            if (rows.Count == 0) return;
            // The temp table is tied to this connection's session and is created inside the
            // transaction; its column names match the DataTable so the name mappings line up, and
            // FREMARKS allows 50 characters, the supplier-code limit enforced earlier.
            connection.Execute(@"create table #TrackPullImport(
FWAYBILLID bigint not null,FCREATEDATE datetime not null,FREMARKS nvarchar(50) not null,
FTRACKNAME nvarchar(max) null,FTRACKENNAME nvarchar(max) null,FDESCRIPTION nvarchar(max) null,
FLOCATION nvarchar(max) null,FCREATERID bigint null)", transaction: transaction);
            var table = new DataTable { MinimumCapacity = rows.Count };
            table.Columns.Add("FWAYBILLID", typeof(long));
            table.Columns.Add("FCREATEDATE", typeof(DateTime));
            table.Columns.Add("FREMARKS", typeof(string));
            table.Columns.Add("FTRACKNAME", typeof(string));
            table.Columns.Add("FTRACKENNAME", typeof(string));
            table.Columns.Add("FDESCRIPTION", typeof(string));
            table.Columns.Add("FLOCATION", typeof(string));
            table.Columns.Add("FCREATERID", typeof(long));
            foreach (var row in rows)
                table.Rows.Add(row.WaybillId, row.CreateDate, row.SupplierCode, row.TrackName,
                    row.TrackEnName, row.Description, row.Location, row.CreaterId);
            // The bulk copy joins the caller's transaction, so a later failure also discards the
            // rows copied here.
            using (var bulk = new SqlBulkCopy(connection, SqlBulkCopyOptions.CheckConstraints, transaction))
            {
                bulk.DestinationTableName = "#TrackPullImport";
                // Columns are mapped by name rather than position.
                foreach (DataColumn column in table.Columns) bulk.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                bulk.WriteToServer(table);
            }
            // FTRACKID is written as -1, the marker the duplicate query in
            // ImportWaybillTracksBatch reads back.
            connection.Execute(@"insert into T_SAL_WAYBILL_T
(FWAYBILLID,FTRACKID,FCREATEDATE,FREMARKS,FTRACKNAME,FTRACKENNAME,FDESCRIPTION,FLOCATION,FCREATERID)
select FWAYBILLID,-1,FCREATEDATE,FREMARKS,FTRACKNAME,FTRACKENNAME,FDESCRIPTION,FLOCATION,FCREATERID
from #TrackPullImport", transaction: transaction);
        }

        /// <summary>以单元分隔符拼接各字段作为轨迹身份；物流商编码按大写折叠比较。</summary>
        private static string TrackIdentity(TrackPullExistingRow row)
        {
            // Only the supplier code is case-folded; the other fields are compared exactly as they
            // are. The time is formatted to whole seconds, so events that differ only in
            // milliseconds count as the same. Fields are joined with U+001F, which keeps field
            // boundaries apart.
            string supplierCode = (row.SupplierCode ?? "").ToUpperInvariant();
            return string.Join("\u001f", row.WaybillId, supplierCode,
                row.CreateDate.ToString("yyyy-MM-dd HH:mm:ss"), row.TrackName, row.TrackEnName,
                row.Location, row.Description);
        }

        /// <summary>数据库存储事实与导入事实使用同一字段投影和大小写折叠身份算法。</summary>
        private static string TrackIdentity(TrackPullImportRow row) => TrackIdentity((TrackPullExistingRow)row);

        /// <summary>临时调试入口：按调用方输入查询号匹配运单，只允许本租户恰好一张运单被导入轨迹。</summary>
        public static TrackPullImportResult ImportDebugWaybillTracks(string queryNo, string supplierCode,
            IReadOnlyCollection<TrackPullEventDto> events, long createrId = 0)
        {
            // Null becomes an empty string before matching.
            queryNo = (queryNo ?? "").Trim();
            // Matches the text against the id, number, track number and marks; zero or several
            // matches throw, and only a single match is imported, through ImportWaybillTracks on
            // its own connection.
            using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // 这个接口仅供临时调试/联调使用，不属于正式生产运单查询流程；调用方必须显式管理该入口。
                var ids = conn.Query<long>(@"
select FID from T_SAL_WAYBILL
where convert(varchar(50),FID)=@QueryNo or FNUMBER=@QueryNo or FTRACKNO=@QueryNo or FMARKS=@QueryNo",
                    new { QueryNo = queryNo }).ToList();
                if (ids.Count != 1) throw new InvalidOperationException("调试查询号未唯一匹配运单！");
                return ImportWaybillTracks(ids[0], supplierCode, events, createrId);
            }
        }

        /// <summary>
        /// 流程开始前回收超时任务（按租户）：失败 attempts+1，≥3 转 DEAD，否则退回 PENDING。
        /// 由机器人侧在每轮流程开始前调用（内置兜底）。返回处理条数；未启用返回 0。
        /// </summary>
        public static int ReapExpiredTasks()
        {
            // Returns 0 and changes nothing while the module is off.
            var tenant = IsEnabled();
            if (string.IsNullOrEmpty(tenant))
            {
                return 0;
            }
            // Clearing worker_id means the old token's heartbeats and callbacks no longer match
            // these rows. Example: attempts 0 goes to 1 and back to PENDING; attempts 2 goes to 3
            // and to DEAD.
            const string sql = @"
UPDATE DATACENTER.dbo.T_RPA_TaskQueue
SET attempts  = attempts + 1,
    status    = CASE WHEN attempts + 1 >= @max THEN 'DEAD' ELSE 'PENDING' END,
    worker_id = NULL,
    lease_expire_at = NULL
WHERE tenant = @tenant AND status = 'PROCESSING' AND lease_expire_at < SYSDATETIME();";
            using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string tenantKey = GetTenant();
                int reaped = conn.Execute(sql, new { tenant = tenantKey, max = MAX_ATTEMPTS });
                if (reaped > 0)
                {
                    logger.Warn($"[RPA]租约回收(tenant={tenantKey})：拉回/转死信 {reaped} 个超时任务");
                }
                return reaped;
            }
        }

        /// <summary>
        /// 批量领取（租约批任务）：每次领取最多 count 条已到 push_time 的 PENDING，整批标 PROCESSING 并共享同一
        /// 批令牌 worker_id=@wid（整批回写鉴权 INV-5）+ 一个租约 lease_expire_at=now+LEASE_MINUTES。
        /// 原子 CTE 防重：ROWLOCK/UPDLOCK/READPAST 争抢到的是“仍 PENDING”的行，领到的不会被重领
        /// （PROCESSING 行已从匹配集移除）。领到行数即 SQL 的 OUTPUT 行数，无需另查。
        /// </summary>
        public static List<RpaTaskDto> ClaimTaskBatch(string type, int count)
        {
            // Returns an empty list rather than null when disabled.
            var tenant = IsEnabled();
            if (string.IsNullOrEmpty(tenant))
            {
                return new List<RpaTaskDto>();
            }
            // Clamps the request: 0 becomes 1 and 500 becomes 200.
            if (count < 1) count = 1;
            if (count > MAX_CLAIM_BATCH) count = MAX_CLAIM_BATCH;
            // Every row in one call gets the same new NEWID token. READPAST skips rows locked by
            // another claimer, so concurrent robots take different rows, oldest id first. A null
            // @type accepts any type. attempts is not changed, and OUTPUT returns exactly the rows
            // claimed.
            const string sql = @"
DECLARE @wid VARCHAR(64) = CONVERT(VARCHAR(64), NEWID());   -- 整批一个令牌(INV-5)
WITH cte AS (
    SELECT TOP (@count) *
    FROM DATACENTER.dbo.T_RPA_TaskQueue WITH (ROWLOCK, UPDLOCK, READPAST)
	    WHERE tenant = @tenant
	      AND status = 'PENDING'
	      -- push_time 是任务自己的可领取时间；当前时间未到时不加任何临时状态或类型特判。
	      AND push_time <= SYSDATETIME()
	      AND (@type IS NULL OR type = @type)
    ORDER BY id ASC
)
UPDATE cte
SET status          = 'PROCESSING',
    worker_id       = @wid,
    lease_expire_at = DATEADD(MINUTE, @lease, SYSDATETIME())
OUTPUT inserted.id        AS Id,
       inserted.worker_id AS WorkerId,
       inserted.type      AS Type,
       inserted.payload   AS Payload;";
            using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                var tasks = conn.Query<RpaTaskDto>(sql, new { tenant = GetTenant(), type, count, lease = LEASE_MINUTES }).ToList();
                if (tasks.Count > 0)
                {
                    // Logs the first row's token, which all rows in the batch share.
                    logger.Info($"[RPA]批量领取 {tasks.Count} 个任务,type={(type ?? "ANY")},batchToken={tasks[0].WorkerId}");
                }
                return tasks;
            }
        }

        /// <summary>
        /// 批量心跳续租：按批令牌 worker_id 把本批整体租约推到 now+LEASE_MINUTES（INV-5，
        /// 不动 attempts）。返回被续租的行数（异常判别用）。
        /// </summary>
        public static int HeartbeatBatch(string workerId)
        {
            // A blank token or a disabled module returns 0 without a query.
            var tenant = IsEnabled();
            if (string.IsNullOrEmpty(tenant) || string.IsNullOrWhiteSpace(workerId))
            {
                return 0;
            }
            // Only rows still PROCESSING under this token are renewed; once reaped, worker_id is
            // null and the result is 0, which lets the robot see that its batch was lost.
            const string sql = @"
UPDATE DATACENTER.dbo.T_RPA_TaskQueue
SET lease_expire_at = DATEADD(MINUTE, @lease, SYSDATETIME())
WHERE tenant = @tenant AND worker_id = @workerId AND status = 'PROCESSING';";
            using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                return conn.Execute(sql, new { tenant = GetTenant(), workerId, lease = LEASE_MINUTES });
            }
        }

        /// <summary>
        /// 批量完成回写（逐条鉴权，一个连接+一个事务提交整批）：每条按自身 (id, worker_id 令牌)
        /// 鉴权 → 仅当仍 PROCESSING(原子) 才 UPDATE status=SUCCESS + result，故超租约被 Reaper
        /// 回收/重领后迟到的老 worker 不会覆盖新结果（乐观锁兜底，语义不变）。返回逐条 ok 结果，
        /// 调用方按 (id+worker) 对应，行已非 PROCESSING 则 ok=false、不覆盖。
        /// </summary>
        public static List<RpaCallbackResult> CompleteTaskBatch(List<RpaCompleteItem> items)
        {
            // An empty list is returned when the module is off or there are no items.
            var results = new List<RpaCallbackResult>();
            string tenant = IsEnabled();
            if (string.IsNullOrEmpty(tenant) || items == null || items.Count == 0)
            {
                return results;
            }
            // Affects one row only while it still belongs to this tenant and token and is
            // PROCESSING; a reaped, re-claimed or already finished row gives ok=false and is left
            // unchanged.
            const string sql = @"
UPDATE DATACENTER.dbo.T_RPA_TaskQueue
SET status = 'SUCCESS', result = @result
WHERE id = @id AND tenant = @tenant AND worker_id = @workerId AND status = 'PROCESSING';";
            string tenantKey = GetTenant();
            using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                conn.Open();
                // All items share one transaction; an exception before Commit discards every
                // update in the batch and reaches the caller.
                using (var tran = conn.BeginTransaction())
                {
                    foreach (var item in items)
                    {
                        int c = conn.Execute(sql, new { id = item.id, tenant = tenantKey, workerId = item.workerId, result = item.result }, tran);
                        results.Add(new RpaCallbackResult { id = item.id, ok = c == 1 });
                    }
                    tran.Commit();
                }
            }
            int okCount = results.Count(r => r.ok);
            logger.Info($"[RPA]批量完成回写 {okCount}/{results.Count} 生效");
            return results;
        }

        /// <summary>
        /// 批量失败回写（逐条鉴权，一个连接+一个事务提交整批；同完成回写鉴权规则）：
        /// 按 (id, worker_id) 鉴权仅当仍 PROCESSING 才 attempts+1，≥3 转 DEAD 否则退 PENDING。
        /// </summary>
        public static List<RpaCallbackResult> FailTaskBatch(List<RpaCallbackItem> items)
        {
            var results = new List<RpaCallbackResult>();
            string tenant = IsEnabled();
            if (string.IsNullOrEmpty(tenant) || items == null || items.Count == 0)
            {
                return results;
            }
            // Same retry rule as ReapExpiredTasks, applied only to the listed rows still held by
            // the given token.
            const string sql = @"
UPDATE DATACENTER.dbo.T_RPA_TaskQueue
SET attempts  = attempts + 1,
    status    = CASE WHEN attempts + 1 >= @max THEN 'DEAD' ELSE 'PENDING' END,
    worker_id = NULL,
    lease_expire_at = NULL
WHERE id = @id AND tenant = @tenant AND worker_id = @workerId AND status = 'PROCESSING';";
            string tenantKey = GetTenant();
            using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                conn.Open();
                using (var tran = conn.BeginTransaction())
                {
                    foreach (var item in items)
                    {
                        // Each item is checked against its own workerId, so items from different
                        // batches can share one call.
                        int c = conn.Execute(sql, new { id = item.id, tenant = tenantKey, workerId = item.workerId, max = MAX_ATTEMPTS }, tran);
                        results.Add(new RpaCallbackResult { id = item.id, ok = c == 1 });
                    }
                    tran.Commit();
                }
            }
            int okCount = results.Count(r => r.ok);
            logger.Warn($"[RPA]批量失败回写 {okCount}/{results.Count} 生效(已 attempts+1)");
            return results;
        }

        /// <summary>
        /// Per-item working state: the source request, its result, the trimmed supplier code and
        /// the events that passed validation.
        /// </summary>
        private class TrackPullPreparedItem
        {
            public TrackPullImportItem Source { get; set; }
            public TrackPullImportItemResult Result { get; set; }
            public string SupplierCode { get; set; }
            public List<TrackPullImportRow> Events { get; } = new List<TrackPullImportRow>();
        }

        /// <summary>
        /// Shape of stored tracks read back from T_SAL_WAYBILL_T; TrackIdentity builds the
        /// duplicate key from these fields.
        /// </summary>
        private class TrackPullExistingRow
        {
            public long WaybillId { get; set; }
            public string SupplierCode { get; set; }
            public DateTime CreateDate { get; set; }
            public string TrackName { get; set; }
            public string TrackEnName { get; set; }
            public string Location { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// Derives from the stored-row shape so both kinds share one identity calculation;
        /// ClientKey and CreaterId are not part of that identity.
        /// </summary>
        private class TrackPullImportRow : TrackPullExistingRow
        {
            public long ClientKey { get; set; }
            public long CreaterId { get; set; }
        }
    }
}
