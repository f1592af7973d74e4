/*
 * Builds a profit analysis report that puts waybills and containers into one list of rows. The
 * request model's filters become three SQL condition buffers and one shared Dapper parameter set.
 * These are spliced by string.Format into a single T-SQL batch. The batch stages base rows,
 * receivables and payments into temp tables, pairs fees row by row, computes totals and profit for
 * each waybill and each container, and unions both halves. Export mode returns every row in sorted
 * order. Otherwise a count query runs first and then one page of rows is fetched, and the temp
 * tables are dropped on the same connection afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ServersPaymentDALHelper
    {
        #region 业绩分析/利润分析报表

        /// <summary>
        /// Returns report rows whose columns map by name onto ProfitAnalysisReportModel. When
        /// isExport is false, count receives the total number of unpaged rows. On export, count is
        /// left as the caller passed it. The session is used only to narrow rows for sales posts.
        /// </summary>
        public static List<ProfitAnalysisReportModel> PerformanceAnalysisReport(UserSession userSession, ProfitAnalysisReportModel model, ref int count, bool isExport = false)
        {
            // The export check runs before any database work. Without a date filter, an export
            // would read every waybill and container with no paging.
            if (isExport)
            {
                // Only non-blank text is required here. A value that later fails to split into a
                // range passes this check but adds no date filter.
                if (string.IsNullOrWhiteSpace(model.CreatedDate) && string.IsNullOrWhiteSpace(model.LoadingDate))
                {
                    throw new Exception("导出报表时，装货日期/入库日期必须其一作为筛选项");
                }
            }

            // Starts as an empty list, so the method returns an empty list rather than null when
            // the count is zero or nothing matches.
            List<ProfitAnalysisReportModel> models = new List<ProfitAnalysisReportModel>();

            try
            {
                #region 筛选条件

                // whereStrR is spliced into the WHERE of the waybill staging query as {1}. Its
                // t1/tg1/t7/t8 aliases refer to that query's waybill, container, shipping method
                // and salesperson joins.
                StringBuilder whereStrR = new StringBuilder(" ");
                // whereStrB is spliced into the container staging query as {2}. There t1 is a
                // waybill reached through the container link table, so waybill-level conditions
                // keep only containers holding at least one matching waybill.
                StringBuilder whereStrB = new StringBuilder(" ");
                // whereStrBC is spliced as {3} into the final container result step. It filters
                // detail rows after container totals are computed, so the totals still include
                // every fee. It never touches the waybill half.
                StringBuilder whereStrBC = new StringBuilder(" ");
                // One parameter set serves every query built below, including the count and the
                // data queries. Each buffer can therefore reference any name added here.
                DynamicParameters parameters = new DynamicParameters();

                // Numbers arrive one per line. Trim also strips a trailing carriage return, so
                // Windows line endings still match. IsNullOrWhiteSpace has already excluded input
                // made only of blank lines, so the list always gets at least one entry.
                if (!string.IsNullOrWhiteSpace(model.Number))
                {
                    string[] numberStr = model.Number.Split('\n');
                    List<string> numList = new List<string>();
                    foreach (var item in numberStr)
                    {
                        if (!string.IsNullOrWhiteSpace(item))
                        {
                            numList.Add(item.Trim());
                        }
                    }

                    // Dapper expands a list parameter used with IN into one parameter per element,
                    // for example @NumberList1, @NumberList2.
                    parameters.Add("NumberList", numList);
                    whereStrR.Append(" and t1.FNUMBER in @NumberList ");
                    whereStrB.Append(" and t1.FNUMBER in @NumberList ");
                }

                // This is a substring match on the container inside number in both halves. In the
                // waybill half the container is left-joined, so waybills with no container drop
                // out once this filter is set, because a NULL never matches LIKE.
                if (!string.IsNullOrWhiteSpace(model.InsideNo))
                {
                    parameters.Add("InsideNo", model.InsideNo);
                    whereStrR.Append(" and tg1.FINSIDENO like '%' + @InsideNo + '%' ");
                    whereStrB.Append(" and tg1.FINSIDENO like '%' + @InsideNo + '%' ");
                }

                // This is a substring match on the container external number, applied to both
                // halves like the inside number.
                if (!string.IsNullOrWhiteSpace(model.ExternalNo))
                {
                    parameters.Add("ExternalNo", model.ExternalNo);
                    whereStrR.Append(" and tg1.FEXTERNALNO like '%' + @ExternalNo + '%' ");
                    whereStrB.Append(" and tg1.FEXTERNALNO like '%' + @ExternalNo + '%' ");
                }

                if (!string.IsNullOrWhiteSpace(model.TrackNo))
                {
                    // Track numbers are split on commas and spaces, and empty parts are removed,
                    // so "A, B" sends no empty string into the IN list.
                    string[] trackStr = model.TrackNo.Trim().Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    parameters.Add("TrackNoList", trackStr);
                    whereStrR.Append(" and t1.FTRACKNO in @TrackNoList ");
                    whereStrB.Append(" and t1.FTRACKNO in @TrackNoList ");
                }

                // Expects "start - end" with spaces around the dash, so hyphens inside the dates
                // themselves are not split. For "A - B", A is the start and B the end. Without " -
                // " the array has length 1 and no filter is added. Casting the column to DATE
                // drops the time, so both ends are inclusive.
                if (!string.IsNullOrWhiteSpace(model.CreatedDate))
                {
                    string[] dateArr = model.CreatedDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    if (dateArr.Length > 1)
                    {
                        parameters.Add("CreatedDateStart", dateArr[0]);
                        parameters.Add("CreatedDateEnd", dateArr[1]);
                        whereStrR.Append(" and  CAST(t1.FCREATEDATE AS DATE) >= @CreatedDateStart and CAST(t1.FCREATEDATE AS DATE)<=@CreatedDateEnd ");
                        whereStrB.Append(" and  CAST(t1.FCREATEDATE AS DATE) >= @CreatedDateStart and CAST(t1.FCREATEDATE AS DATE)<=@CreatedDateEnd ");
                    }
                }

                // The range is parsed the same way as the created date.
                if (!string.IsNullOrWhiteSpace(model.LoadingDate))
                {
                    string[] loadArr = model.LoadingDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    if (loadArr.Length > 1)
                    {
                        parameters.Add("LoadingDateStart", loadArr[0]);
                        parameters.Add("LoadingDateEnd", loadArr[1]);
                        // In the waybill half the date column depends on the shipping method code.
                        // The four listed codes compare the waybill storage date, and every other
                        // method compares the container loading date. This matches the staging
                        // query's LoadingDate column, which falls back from container loading date
                        // to storage date.
                        whereStrR.Append(@" AND ((t7.FNUMBER in ('KY','LY','LY2','JK') AND CAST(t1.FSTORAGEDATE AS DATE) >= @LoadingDateStart AND CAST(t1.FSTORAGEDATE AS DATE) <= @LoadingDateEnd)
                                                                OR
                                                                (t7.FNUMBER not in ('KY','LY','LY2','JK') AND CAST(tg1.FLOADINGDATE AS DATE) >= @LoadingDateStart AND CAST(tg1.FLOADINGDATE AS DATE) <= @LoadingDateEnd)) ");
                        // The container half has no storage date, so it always filters on the
                        // container loading date.
                        whereStrB.Append(@" and (CAST(tg1.FLOADINGDATE AS DATE) >= @LoadingDateStart and CAST(tg1.FLOADINGDATE AS DATE) <= @LoadingDateEnd) ");
                    }
                }

                // The waybill half matches waybill marks and the container half matches container
                // marks, each as a substring.
                if (!string.IsNullOrWhiteSpace(model.Marks))
                {
                    parameters.Add("Marks", model.Marks);
                    whereStrR.Append(" and t1.FMARKS like '%' + @Marks + '%' ");
                    whereStrB.Append(" and tg1.FMARKS like '%' + @Marks + '%' ");
                }

                // Values of zero or less count as "not set" here and in each id filter below. In
                // the waybill half this compares the waybill's shipping method, and in the
                // container half the container's own shipping method.
                if (model.ShippingMethodId.HasValue && model.ShippingMethodId.Value > 0)
                {
                    parameters.Add("ShippingMethodId", model.ShippingMethodId);
                    whereStrR.Append($" and t1.FSHIPPINGMETHODID = @ShippingMethodId ");
                    whereStrB.Append($" and tg1.FSHIPPINGMETHODID = @ShippingMethodId ");
                }

                // Users whose post name contains this text are limited to rows where t8 is
                // themselves. In the waybill half t8 is the waybill's salesperson. In the
                // container half it is the salesperson of the container's customer. If SalerId is
                // also given, both conditions apply, so a different SalerId yields no rows.
                if (userSession.PostName.Contains("销售"))
                {
                    parameters.Add("SessionUserId", userSession.UserId);
                    whereStrR.Append(" and t8.FID = @SessionUserId ");
                    whereStrB.Append(" and t8.FID = @SessionUserId ");
                }

                // The salesperson filter uses the same t8 alias as the session filter, with the
                // same waybill and customer distinction between the halves.
                if (model.SalerId.HasValue && model.SalerId.Value > 0)
                {
                    parameters.Add("SalerId", model.SalerId);
                    whereStrR.Append($" and t8.FID = @SalerId ");
                    whereStrB.Append($" and t8.FID = @SalerId ");
                }

                // Customer service and shipping channel are waybill fields in both halves. In the
                // container half they act through the linked waybills.
                if (model.CustServiceId.HasValue && model.CustServiceId.Value > 0)
                {
                    parameters.Add("CustServiceId", model.CustServiceId);
                    whereStrR.Append($" and t1.FCUSTSERVICEID = @CustServiceId ");
                    whereStrB.Append($" and t1.FCUSTSERVICEID = @CustServiceId ");
                }

                if (model.ShippingChannelId.HasValue && model.ShippingChannelId.Value > 0)
                {
                    parameters.Add("ShippingChannelId", model.ShippingChannelId);
                    whereStrR.Append($" and t1.FShippingChannelId  = @ShippingChannelId ");
                    whereStrB.Append($" and t1.FShippingChannelId  = @ShippingChannelId ");
                }

                // The waybill half compares the waybill's warehouse, and the container half
                // compares the container's warehouse.
                if (model.StockId.HasValue && model.StockId.Value > 0)
                {
                    parameters.Add("StockId", model.StockId);
                    whereStrR.Append($" and t1.FSTOCKID  = @StockId ");
                    whereStrB.Append($" and tg1.FSTOCKID  = @StockId ");
                }

                // Port filters use container columns in both halves. In the waybill half, waybills
                // without a container therefore fall out.
                if (model.FromPortId.HasValue && model.FromPortId.Value > 0)
                {
                    parameters.Add("FromPortId", model.FromPortId);
                    whereStrR.Append($" and tg1.FFROMPORTID  = @FromPortId ");
                    whereStrB.Append($" and tg1.FFROMPORTID  = @FromPortId ");
                }

                if (model.EndPortId.HasValue && model.EndPortId.Value > 0)
                {
                    parameters.Add("EndPortId", model.EndPortId);
                    whereStrR.Append($" and tg1.FENDPORTID = @EndPortId ");
                    whereStrB.Append($" and tg1.FENDPORTID = @EndPortId ");
                }

                // The value is passed to LIKE as given, with no % added. It behaves as an exact
                // match unless the caller supplies wildcards.
                if (!string.IsNullOrWhiteSpace(model.LadingNo))
                {
                    parameters.Add("LadingNo", model.LadingNo);
                    whereStrR.Append($" and tg1.FLADINGNO like @LadingNo ");
                    whereStrB.Append($" and tg1.FLADINGNO like @LadingNo ");
                }

                // These three fee filters use column names of the final container result rows
                // (ReceExpensiveTypeId, PayServersId, PayExpensiveTypeId). They are only valid in
                // whereStrBC.
                if (model.ReceExpensiveTypeId.HasValue && model.ReceExpensiveTypeId.Value > 0)
                {
                    parameters.Add("ReceExpensiveTypeId", model.ReceExpensiveTypeId);
                    whereStrBC.Append($" and ReceExpensiveTypeId  = @ReceExpensiveTypeId ");
                }

                if (model.ServerId.HasValue && model.ServerId.Value > 0)
                {
                    parameters.Add("ServerId", model.ServerId);
                    whereStrBC.Append($" and PayServersId = @ServerId ");
                }

                if (model.PayExpensiveTypeId.HasValue && model.PayExpensiveTypeId.Value > 0)
                {
                    parameters.Add("PayExpensiveTypeId", model.PayExpensiveTypeId);
                    whereStrBC.Append($" and PayExpensiveTypeId = @PayExpensiveTypeId ");
                }
                #endregion

                // The whole batch runs on this one connection, so the temp tables it creates stay
                // visible to the cleanup below. Each staging step first drops its temp table if it
                // exists, so running the batch twice on one session works, as the count and data
                // queries do. The batch contains no literal braces besides {0} to {3}. Adding one
                // would break string.Format unless it is doubled.
                using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // 核心SQL
                    string tempSql = @"
-- =====================================================
-- 步骤1: 提取基础数据到临时表（
-- =====================================================

-- 运单维度基础数据
IF OBJECT_ID('tempdb..#WaybillContainerData') IS NOT NULL DROP TABLE #WaybillContainerData;
SELECT
    t1.FID AS WaybillId,
    tg1.FID AS ContainerId,
    t1.FNUMBER AS Number,
    tg1.FINSIDENO AS InsideNo,
    ISNULL(tg1.FEXTERNALNO, '_') AS ExternalNo,
    ISNULL(t1.FTRACKNO, '_') AS TrackNo,
    ISNULL(CONVERT(VARCHAR(10), ISNULL(tg1.FLOADINGDATE, t1.FSTORAGEDATE), 120),'_') AS LoadingDate,
    ISNULL(CONVERT(VARCHAR(10), t1.FCREATEDATE, 120), '_') AS CreatedDate,
    t1.FMARKS AS Marks,
    t7.FNAME AS ShippingMethod,
    t1.FGOODSNAME AS GoodsName,
    t1.FQTY AS QTY,
    t1.FVOLUME AS Volume,
    t1.FWEIGHT AS Weight,
    t8.FNAME AS SalerName,
    t9.FNAME AS CustServiceName,
    t6.FNAME AS ShippingChannel,
    tbw.FNAME AS WarehouseName,
    fromPort.FNAME AS FromPortName,
  --  endPort.FNAME AS EndPortName,
    Port.FNAME AS EndPortName,         -- 目的港(散货\单票用目的地)
    tg1.FLADINGNO AS LadingNo,
    cus.FNAME AS CustomerName,
    t10.FNAME AS GoodsNature,
    t1.FACTUALDECLAREDVALUE AS ActualDeclaredValue,
    t1.FPACKDATE AS PackDate,
    ShipTrack.ShippingDate AS ShippingDate,
    EndPortTrack.EndPortDate AS EndPortDate,
    ISNULL(ConsumptionTax.ConsumptionTax, 0) AS ConsumptionTax,
    ISNULL(DFF.Advance, 0) AS Advance,
  tg1.FSALESMANCOMMISSION SalesManCommission,
 CONVERT ( nvarchar,sde.FSTORAGEDATE,20) as ExpressStorageDate
INTO #WaybillContainerData
FROM T_SAL_WAYBILL t1
LEFT JOIN T_SAL_CONTAINER_W scw ON scw.FWAYBILLID = t1.FID
LEFT JOIN T_SAL_CONTAINER tg1 ON tg1.FId = scw.FCONTAINERID
LEFT JOIN T_BD_COMPANY bcp ON t1.FCOMPANYID = bcp.FID
LEFT JOIN T_BD_CUSTOMER cus ON cus.fid = t1.FCUSTOMERID
LEFT JOIN T_BD_STAFF t8 ON t1.FSALERID = t8.FID
LEFT JOIN T_BD_STAFF t9 ON t1.FCUSTSERVICEID = t9.FID
LEFT JOIN T_BD_SUPPORTINFO t10 ON t10.FID = t1.FGOODSNATUREID
LEFT JOIN T_BD_WAREHOUSE tbw ON tbw.FID = t1.FSTOCKID
LEFT JOIN T_BD_SHIPPINGCHANNELENTRY t6 ON t1.FShippingChannelId = t6.FID
LEFT JOIN T_BD_SUPPORTINFO t7 ON t1.FSHIPPINGMETHODID = t7.FID
LEFT JOIN T_BD_SUPPORTINFO fromPort ON fromPort.FID = tg1.FFROMPORTID
LEFT JOIN T_BD_SUPPORTINFO endPort ON endPort.FID = tg1.FENDPORTID
LEFT JOIN T_BD_SUPPORTINFO Port    ON Port.FID    = t1.FPORTID
left join (select b.FWAYBILLID, max(c.FSTORAGEDATE) FSTORAGEDATE from  T_SAL_WAYBILL_E b 
left join T_SAL_DELIVERYEXPRESS c on c.FID=b.FEXPRESSID group by b.FWAYBILLID)
    sde on sde.FWAYBILLID=t1.FID
LEFT JOIN (
    SELECT rece.FWAYBILLID AS WayBillId,
           ROUND(SUM(CASE WHEN rece.FCALCULATETYPE = 2
                          THEN ISNULL(rece.FAMOUNT / NULLIF(rece.FEXCHANGERATE, 0), 0)
                          ELSE ISNULL(rece.FEXCHANGERATE, 0) * rece.FAMOUNT END), 2) AS ConsumptionTax
    FROM T_AR_RECEIVABLE rece
    JOIN T_BD_SUPPORTINFO receT ON rece.FExpenseTypeId = receT.FID
    WHERE receT.FNUMBER IN ('YDXFS','SST.1')
    GROUP BY rece.FWAYBILLID
) AS ConsumptionTax ON ConsumptionTax.WayBillId = t1.FID
LEFT JOIN (
    SELECT rece.FWAYBILLID AS WayBillId,
           ROUND(SUM(CASE WHEN rece.FCALCULATETYPE = 2
                          THEN ISNULL(rece.FAMOUNT / NULLIF(rece.FEXCHANGERATE, 0), 0)
                          ELSE ISNULL(rece.FEXCHANGERATE, 0) * rece.FAMOUNT END), 2) AS Advance
    FROM T_AR_RECEIVABLE rece
    JOIN T_BD_SUPPORTINFO receT ON rece.FExpenseTypeId = receT.FID
    WHERE receT.FNUMBER = 'YDDFF'
    GROUP BY rece.FWAYBILLID
) AS DFF ON DFF.WayBillId = t1.FID
LEFT JOIN (
    SELECT ct.FCONTAINERID, MAX(ct.FCREATEDATE) AS ShippingDate
    FROM T_SAL_CONTAINER_T ct
    INNER JOIN T_BD_SUPPORTINFO bs ON bs.FID = ct.FTRACKID AND bs.FNUMBER = 'YKC'
    GROUP BY ct.FCONTAINERID
) ShipTrack ON ShipTrack.FCONTAINERID = tg1.FID
LEFT JOIN (
    SELECT ct.FCONTAINERID, MAX(ct.FCREATEDATE) AS EndPortDate
    FROM T_SAL_CONTAINER_T ct
    INNER JOIN T_BD_SUPPORTINFO bs ON bs.FID = ct.FTRACKID AND bs.FNUMBER = 'YDG'
    GROUP BY ct.FCONTAINERID
) EndPortTrack ON EndPortTrack.FCONTAINERID = tg1.FID
WHERE 1 = 1 AND t7.FNUMBER <> 'ZGHY' {1};

CREATE INDEX IX_WaybillId ON #WaybillContainerData(WaybillId);

-- =====================================================
-- 运单应收数据
-- =====================================================
IF OBJECT_ID('tempdb..#WaybillReceivable') IS NOT NULL DROP TABLE #WaybillReceivable;
SELECT
    rece.FCHARGEQUANTITY AS ChargeQuantity,
    rece.FUNITPRICE AS receUnitPrice,
    rece.FExpenseTypeId AS ReceExpensiveTypeId,
    receT.FNAME AS ReceExpensiveType,
    receC.FNAME AS ReceCurrency,
    ROUND(rece.FAMOUNT, 2) AS ReceAmount,
    ROUND(CASE WHEN rece.FCALCULATETYPE = 2
               THEN ISNULL(rece.FAMOUNT / NULLIF(rece.FEXCHANGERATE, 0), 0)
               ELSE ISNULL(rece.FEXCHANGERATE, 0) * rece.FAMOUNT END, 2) AS ReceAmount_R,
    CASE
        WHEN ISNULL(sta.FId, 0) > 0 THEN
            CASE WHEN ISNULL(rece.FWriteoffStatus, '') = '' OR rece.FWriteoffStatus = '未核销'
                 THEN '未付款' ELSE '已付款' END
        ELSE CASE WHEN rece.FAUDITSTATUS = '1' THEN '已审核' ELSE '未审核' END
    END AS ReceStatue,
    ROW_NUMBER() OVER (PARTITION BY rece.FWAYBILLID ORDER BY rece.FID) AS rrn,
    rece.FWAYBILLID AS receWaybillId
INTO #WaybillReceivable
FROM T_AR_RECEIVABLE rece
LEFT JOIN T_BD_SUPPORTINFO receT ON rece.FExpenseTypeId = receT.FID
LEFT JOIN T_BD_CURRENCY receC ON rece.FCURRENCYID = receC.FID
LEFT JOIN T_AR_STATEMENTRECEIVABLE stadetail ON stadetail.FRECEIVABLEID = rece.fid
LEFT JOIN T_AR_STATEMENT sta ON sta.fid = stadetail.FSTATEMENTID;

CREATE INDEX IX_ReceWaybillId ON #WaybillReceivable(receWaybillId, rrn);

-- =====================================================
-- 运单应付数据
-- =====================================================
IF OBJECT_ID('tempdb..#WaybillPayment') IS NOT NULL DROP TABLE #WaybillPayment;
SELECT
    pay.FWAYBILLID AS pWaybillId,
    server.FNAME AS ServerName,
    pay.FExpenseTypeId AS PayExpensiveTypeId,
    pay.FSERVERSID AS PayServersId,
    payT.FNAME AS PayExpensiveType,
    payc.FNAME AS PayCurrency,
    ROUND(pay.FAMOUNT, 2) AS PayAmount,
    ROUND(CASE WHEN pay.FCALCULATETYPE = 2
               THEN ISNULL(pay.FAMOUNT / NULLIF(pay.FEXCHANGERATE, 0), 0)
               ELSE ISNULL(pay.FEXCHANGERATE, 0) * pay.FAMOUNT END, 2) AS PayAmount_R,
    CASE
        WHEN ISNULL(sta_pay.FId, 0) > 0 THEN
            CASE WHEN ISNULL(pay.FWriteoffStatus, '') = '' OR pay.FWriteoffStatus = '未核销'
                 THEN '未付款' ELSE '已付款' END
        ELSE CASE WHEN pay.FAUDITSTATUS = '1' THEN '已审核' ELSE '未审核' END
    END AS PayStatue,
    ROW_NUMBER() OVER (PARTITION BY pay.FWAYBILLID ORDER BY pay.FID) AS prn
INTO #WaybillPayment
FROM #WaybillContainerData tg1
LEFT JOIN T_AR_PAYMENT pay ON pay.FWAYBILLID = tg1.WaybillId
LEFT JOIN T_BD_SUPPORTINFO payT ON pay.FEXPENSETYPEID = payT.FID
LEFT JOIN T_BD_CURRENCY payC ON payC.FID = pay.FCURRENCYID
LEFT JOIN T_BD_SERVERS server ON pay.FSERVERSID = server.FID
LEFT JOIN T_AR_STATEMENT_PAYMENT asp ON asp.FPAYMENTID = pay.FID
LEFT JOIN T_AR_SERVICE_STATEMENT sta_pay ON asp.FSTATEMENTID = sta_pay.FID
where payT.FNUMBER <> 'YDDFF';

CREATE INDEX IX_PayWaybillId ON #WaybillPayment(pWaybillId, prn);

-- =====================================================
-- 柜子维度基础数据
-- =====================================================
IF OBJECT_ID('tempdb..#ContainerData') IS NOT NULL DROP TABLE #ContainerData;
SELECT DISTINCT
    tg1.FID AS ContainerId,
    tg1.FINSIDENO AS InsideNo,
    ISNULL(tg1.FEXTERNALNO, '_') AS ExternalNo,
    ISNULL(CONVERT(VARCHAR(10), tg1.FLOADINGDATE, 120), '_') AS LoadingDate,
    t7.FNAME AS ShippingMethod,
    tbw.FNAME AS WarehouseName,
    t8.FNAME AS SalerName,
    cus.FNAME AS CustomerName,
    fromPort.FNAME AS FromPortName,
    endPort.FNAME AS EndPortName,
    tg1.FLADINGNO AS LadingNo,
    ShipTrack.ShippingDate AS ShippingDate,
    EndPortTrack.EndPortDate AS EndPortDate,
    ISNULL(ConsumptionTax.ConsumptionTax, 0) AS ConsumptionTax,
    ISNULL(DFF.Advance, 0) AS Advance,
    tg1.FID AS WaybillId,
    tg1.FINSIDENO AS Number,
    CAST('' AS VARCHAR(50)) AS TrackNo,
    CAST('' AS VARCHAR(10)) AS CreatedDate,
    tg1.FMARKS              AS Marks,
    CAST('' AS NVARCHAR(200)) AS GoodsName,
    CAST(NULL AS DECIMAL(18,2)) AS QTY,
    CAST(NULL AS DECIMAL(18,4)) AS Volume,
    CAST(NULL AS DECIMAL(18,4)) AS Weight,
    CAST('' AS NVARCHAR(100)) AS CustServiceName,
    CAST('' AS NVARCHAR(100)) AS ShippingChannel,
    CAST('' AS NVARCHAR(100)) AS GoodsNature,
    CAST(0 AS DECIMAL(18,2)) AS ActualDeclaredValue,
    CAST('' AS VARCHAR(50)) AS PackDate,
    tg1.FSALESMANCOMMISSION SalesManCommission,
    -- CONVERT ( nvarchar,sde.FSTORAGEDATE,20) as ExpressStorageDate
    '' as ExpressStorageDate
INTO #ContainerData
FROM T_SAL_CONTAINER tg1
LEFT JOIN T_SAL_CONTAINER_W scw ON tg1.FId = scw.FCONTAINERID
LEFT JOIN T_SAL_WAYBILL t1 ON scw.FWAYBILLID = t1.FID
-- left join (select b.FWAYBILLID, max(c.FSTORAGEDATE) FSTORAGEDATE from  T_SAL_WAYBILL_E b 
-- left join T_SAL_DELIVERYEXPRESS c on c.FID=b.FEXPRESSID group by b.FWAYBILLID)
--    sde on sde.FWAYBILLID=t1.FID
INNER JOIN T_BD_SUPPORTINFO carbinetType ON tg1.FCABINETTYPE = carbinetType.FID
    AND ISNULL(carbinetType.FISDEFAULT, '0') = '1'
LEFT JOIN T_BD_WAREHOUSE tbw ON tbw.FID = tg1.FSTOCKID
LEFT JOIN T_BD_SUPPORTINFO t7 ON tg1.FSHIPPINGMETHODID = t7.FID
LEFT JOIN T_BD_CUSTOMER cus ON cus.FID = tg1.FCUSTOMERID
LEFT JOIN T_BD_STAFF t8 ON cus.FSALEERID = t8.FID
LEFT JOIN T_BD_SUPPORTINFO fromPort ON fromPort.FID = tg1.FFROMPORTID
LEFT JOIN T_BD_SUPPORTINFO endPort ON endPort.FID = tg1.FENDPORTID
LEFT JOIN (
    SELECT rece.FCONTAINERID AS ContainerId,
           ROUND(SUM(CASE WHEN rece.FCALCULATETYPE = 2
                          THEN ISNULL(rece.FAMOUNT / NULLIF(rece.FEXCHANGERATE, 0), 0)
                          ELSE ISNULL(rece.FEXCHANGERATE, 0) * rece.FAMOUNT END), 2) AS ConsumptionTax
    FROM T_AR_RECEIVABLE rece
    JOIN T_BD_SUPPORTINFO receT ON rece.FExpenseTypeId = receT.FID
    WHERE receT.FNUMBER IN ('YDXFS','SST.1') 
    GROUP BY rece.FCONTAINERID
) AS ConsumptionTax ON ConsumptionTax.ContainerId = tg1.FID
LEFT JOIN (
    SELECT rece.FCONTAINERID AS ContainerId,
           ROUND(SUM(CASE WHEN rece.FCALCULATETYPE = 2
                          THEN ISNULL(rece.FAMOUNT / NULLIF(rece.FEXCHANGERATE, 0), 0)
                          ELSE ISNULL(rece.FEXCHANGERATE, 0) * rece.FAMOUNT END), 2) AS Advance
    FROM T_AR_RECEIVABLE rece
    JOIN T_BD_SUPPORTINFO receT ON rece.FExpenseTypeId = receT.FID
    WHERE receT.FNUMBER = 'YDDFF'
    GROUP BY rece.FCONTAINERID
) AS DFF ON DFF.ContainerId = tg1.FID
LEFT JOIN (
    SELECT ct.FCONTAINERID, MAX(ct.FCREATEDATE) AS ShippingDate
    FROM T_SAL_CONTAINER_T ct
    INNER JOIN T_BD_SUPPORTINFO bs ON bs.FID = ct.FTRACKID AND bs.FNUMBER = 'YKC'
    GROUP BY ct.FCONTAINERID
) ShipTrack ON ShipTrack.FCONTAINERID = tg1.FID
LEFT JOIN (
    SELECT ct.FCONTAINERID, MAX(ct.FCREATEDATE) AS EndPortDate
    FROM T_SAL_CONTAINER_T ct
    INNER JOIN T_BD_SUPPORTINFO bs ON bs.FID = ct.FTRACKID AND bs.FNUMBER = 'YDG'
    GROUP BY ct.FCONTAINERID
) EndPortTrack ON EndPortTrack.FCONTAINERID = tg1.FID
WHERE 1 = 1 {2};

CREATE INDEX IX_ContainerId ON #ContainerData(ContainerId);

-- =====================================================
-- 柜子应收数据
-- =====================================================
IF OBJECT_ID('tempdb..#ContainerReceivable') IS NOT NULL DROP TABLE #ContainerReceivable;
SELECT
    rece.FCHARGEQUANTITY AS ChargeQuantity,
    rece.FUNITPRICE AS receUnitPrice,
    rece.FExpenseTypeId AS ReceExpensiveTypeId,
    receT.FNAME AS ReceExpensiveType,
    receC.FNAME AS ReceCurrency,
    ROUND(rece.FAMOUNT, 2) AS ReceAmount,
    ROUND(CASE WHEN rece.FCALCULATETYPE = 2
               THEN ISNULL(rece.FAMOUNT / NULLIF(rece.FEXCHANGERATE, 0), 0)
               ELSE ISNULL(rece.FEXCHANGERATE, 0) * rece.FAMOUNT END, 2) AS ReceAmount_R,
    CASE
        WHEN ISNULL(sta.FId, 0) > 0 THEN
            CASE WHEN ISNULL(rece.FWriteoffStatus, '') = '' OR rece.FWriteoffStatus = '未核销'
                 THEN '未付款' ELSE '已付款' END
        ELSE CASE WHEN rece.FAUDITSTATUS = '1' THEN '已审核' ELSE '未审核' END
    END AS ReceStatue,
    ROW_NUMBER() OVER (PARTITION BY rece.FCONTAINERID ORDER BY rece.FID) AS rrn,
    tg1.ContainerId AS rContainerId
INTO #ContainerReceivable
FROM #ContainerData tg1
LEFT JOIN T_AR_RECEIVABLE rece ON rece.FCONTAINERID = tg1.ContainerId
LEFT JOIN T_BD_SUPPORTINFO receT ON rece.FExpenseTypeId = receT.FID
LEFT JOIN T_BD_CURRENCY receC ON rece.FCURRENCYID = receC.FID
LEFT JOIN T_AR_STATEMENTRECEIVABLE stadetail ON stadetail.FRECEIVABLEID = rece.fid
LEFT JOIN T_AR_STATEMENT sta ON sta.fid = stadetail.FSTATEMENTID;

CREATE INDEX IX_ReceContainerId ON #ContainerReceivable(rContainerId, rrn);

-- =====================================================
-- 柜子应付数据
-- =====================================================
IF OBJECT_ID('tempdb..#ContainerPayment') IS NOT NULL DROP TABLE #ContainerPayment;
SELECT
    pay.FCONTAINERID AS pContainerId,
    server.FNAME AS ServerName,
    pay.FFEETYPEID AS PayExpensiveTypeId,
    pay.FSERVERSID AS PayServersId,
    payT.FNAME AS PayExpensiveType,
    payc.FNAME AS PayCurrency,
    ROUND(pay.FAMOUNT, 2) AS PayAmount,
    ROUND(ISNULL(pay.FEXCHANGERATE, 0) * pay.FAMOUNT, 2) AS PayAmount_R,
    CASE
        WHEN ISNULL(sta_pay.FId, 0) > 0 THEN
            CASE WHEN ISNULL(pay.FPAYSTATUS, '') = '' OR pay.FPAYSTATUS = '未核销'
                 THEN '未付款' ELSE '已付款' END
        ELSE CASE WHEN pay.FPAYSTATUS = '1' THEN '已审核' ELSE '未审核' END
    END AS PayStatue,
    ROW_NUMBER() OVER (PARTITION BY pay.FCONTAINERID ORDER BY pay.FID) AS prn
INTO #ContainerPayment
FROM T_SAL_CONTAINER_FEE_V2 pay
LEFT JOIN T_BD_SUPPORTINFO payT ON pay.FFEETYPEID = payT.FID
LEFT JOIN T_BD_CURRENCY payC ON payC.FID = pay.FCURRENCYID
LEFT JOIN T_BD_SERVERS server ON pay.FSERVERSID = server.FID
LEFT JOIN T_AR_STATEMENT_PAYMENT asp ON asp.FPAYMENTID = pay.FID
LEFT JOIN T_AR_SERVICE_STATEMENT sta_pay ON asp.FSTATEMENTID = sta_pay.FID
WHERE  payT.FNUMBER <> 'YDDFF';

CREATE INDEX IX_PayContainerId ON #ContainerPayment(pContainerId, prn);

-- =====================================================
-- 步骤2: 运单维度利润计算
-- =====================================================
WITH WaybillBC AS (
    SELECT
        COALESCE(p.pWaybillId, r.receWaybillId) AS prWaybillId,
        p.*,
        r.*
    FROM #WaybillPayment p
    FULL JOIN #WaybillReceivable r ON p.pWaybillId = r.receWaybillId AND p.prn = r.rrn
),
WaybillProfitData AS (
    SELECT c.*, bc.*
    FROM #WaybillContainerData c
    JOIN WaybillBC bc ON bc.prWaybillId = c.WaybillId
    WHERE 1=1
),
WaybillAggPay AS (
    SELECT WaybillId, SUM(ISNULL(PayAmount_R, 0)) + ConsumptionTax + Advance AS TotalPayAmount
    FROM WaybillProfitData
    GROUP BY WaybillId, ConsumptionTax, Advance
),
WaybillAggRece AS (
    SELECT WaybillId, SUM(ISNULL(ReceAmount_R, 0)) AS TotalReceAmount
    FROM WaybillProfitData
    GROUP BY WaybillId
),
WaybillResult AS (
    SELECT
        pd.*,
        apd.TotalPayAmount,
        ard.TotalReceAmount,
        ISNULL(ard.TotalReceAmount, 0) - ISNULL(apd.TotalPayAmount, 0) AS TotalProfit,
        'Waybill' AS AnalysisType
    FROM WaybillProfitData pd
    LEFT JOIN WaybillAggPay apd ON apd.WaybillId = pd.WaybillId
    LEFT JOIN WaybillAggRece ard ON ard.WaybillId = pd.WaybillId
),

-- =====================================================
-- 步骤3: 柜子维度利润计算
-- =====================================================
ContainerBC AS (
    SELECT
        COALESCE(p.pContainerId, r.rContainerId) AS prContainerId,
        p.*,
        r.*
    FROM #ContainerPayment p
    FULL JOIN #ContainerReceivable r ON p.pContainerId = r.rContainerId AND p.prn = r.rrn
),
ContainerProfitData AS (
    SELECT c.*, bc.*
    FROM #ContainerData c
    LEFT JOIN ContainerBC bc ON bc.prContainerId = c.ContainerId
    WHERE 1=1
),
ContainerAggPay AS (
    SELECT ContainerId, SUM(ISNULL(PayAmount_R, 0)) + ConsumptionTax + Advance AS TotalPayAmount
    FROM ContainerProfitData
    GROUP BY ContainerId, ConsumptionTax, Advance
),
ContainerAggRece AS (
    SELECT ContainerId, SUM(ISNULL(ReceAmount_R, 0)) AS TotalReceAmount
    FROM ContainerProfitData
    GROUP BY ContainerId
),
ContainerResult AS (
    SELECT
        pd.*,
        apd.TotalPayAmount,
        ard.TotalReceAmount,
        ISNULL(ard.TotalReceAmount, 0) - ISNULL(apd.TotalPayAmount, 0) AS TotalProfit,
        'Container' AS AnalysisType
    FROM ContainerProfitData pd
    LEFT JOIN ContainerAggPay apd ON apd.ContainerId = pd.ContainerId
    LEFT JOIN ContainerAggRece ard ON ard.ContainerId = pd.ContainerId
    WHERE 1=1 {3} 
)

-- =====================================================
-- 步骤4: 合并结果
-- =====================================================
SELECT {0} FROM (
SELECT
    WaybillId, ContainerId, Number, InsideNo, ExternalNo, LoadingDate, CreatedDate,TrackNo,
    Marks, ShippingMethod, GoodsName, QTY, Volume, Weight, SalerName, CustServiceName,
    ShippingChannel, WarehouseName, FromPortName, EndPortName, LadingNo, CustomerName,
    GoodsNature, ActualDeclaredValue, PackDate, ShippingDate, EndPortDate, ConsumptionTax,
    ChargeQuantity, receUnitPrice, ReceExpensiveTypeId, ReceExpensiveType, ReceCurrency,
    ReceAmount, ReceAmount_R, ReceStatue, ServerName, PayExpensiveTypeId, PayServersId,
    PayExpensiveType, PayCurrency, PayAmount, PayAmount_R, PayStatue,
    TotalPayAmount, TotalReceAmount, TotalProfit, AnalysisType, Advance,
    SalesManCommission,TotalProfit*SalesManCommission/100 SalesManCommissionAmount,ExpressStorageDate,prn,rrn
FROM WaybillResult
UNION ALL
SELECT
    WaybillId, ContainerId, Number, InsideNo, ExternalNo, LoadingDate, CreatedDate,TrackNo,
    Marks, ShippingMethod, GoodsName, QTY, Volume, Weight, SalerName, CustServiceName,
    ShippingChannel, WarehouseName, FromPortName, EndPortName, LadingNo, CustomerName,
    GoodsNature, ActualDeclaredValue, PackDate, ShippingDate, EndPortDate, ConsumptionTax,
    ChargeQuantity, receUnitPrice, ReceExpensiveTypeId, ReceExpensiveType, ReceCurrency,
    ReceAmount, ReceAmount_R, ReceStatue, ServerName, PayExpensiveTypeId, PayServersId,
    PayExpensiveType, PayCurrency, PayAmount, PayAmount_R, PayStatue,
    TotalPayAmount, TotalReceAmount, TotalProfit, AnalysisType, Advance,
    SalesManCommission,TotalProfit*SalesManCommission/100 SalesManCommissionAmount,ExpressStorageDate,prn,rrn
FROM ContainerResult ) t
";
                    // Sorting ends with prn and rrn, the per-record sequence numbers of payments
                    // and receivables. A record's fee rows therefore come out in fee id order.
                    // OFFSET/FETCH below needs this ORDER BY to be present.
                    string orderBy = @" order by t.LoadingDate,t.ShippingMethod,t.InsideNo,t.Number,t.AnalysisType,t.WaybillId,t.ContainerId,t.prn,t.rrn ";
                    // 导出时查询全部数据，不分页
                    if (isExport)
                    {
                        // Export uses "*" as the select list and adds ordering but no paging, so
                        // every row of both halves is returned in one result. Dapper maps columns
                        // onto model properties by name.
                        string sqlPayReceiveBill = string.Format(tempSql, "*", whereStrR, whereStrB, whereStrBC) + orderBy;
                        // Payments and receivables of a record are each numbered from 1 by fee id
                        // and full-joined on that number, so the i-th payment and i-th receivable
                        // share a row. With 3 payments and 2 receivables, the record gets 3 rows,
                        // and the third has null receivable columns.
                        models = conn.Query<ProfitAnalysisReportModel>(sqlPayReceiveBill, parameters).ToList();
                    }
                    else
                    {
                        // When either value is missing, this fallback sends at most 999 rows from
                        // the first page.
                        if (model.page == 0 || model.limit == 0)
                        {
                            model.page = 1;
                            model.limit = 999;
                        }

                        // Offset is limit times page minus one. Page 3 with limit 20 skips 40 rows
                        // and fetches the next 20. Only integers are interpolated, so the values
                        // never come from user text.
                        string pageStr = $" OFFSET {model.limit * (model.page - 1)} ROWS FETCH NEXT {model.limit} ROWS ONLY ";

                        // 统计数量
                        count = conn.QueryFirstOrDefault<int>(string.Format(tempSql, "count(1)", whereStrR, whereStrB, whereStrBC), parameters);

                        // Runs the batch a second time for the page, rebuilding all temp tables.
                        // The page query is skipped when nothing matches.
                        if (count > 0)
                        {
                            // Each row carries record totals. TotalPayAmount is the sum of
                            // converted payment amounts plus that record's consumption tax and
                            // advance. TotalProfit is TotalReceAmount minus TotalPayAmount. For
                            // payments 100 and 50, tax 10, advance 5 and receivables of 200, pay
                            // is 165 and profit 35. A commission of 10 gives
                            // SalesManCommissionAmount 35*10/100 = 3.5.
                            string sqlPayReceiveBill = string.Format(tempSql, "*", whereStrR, whereStrB, whereStrBC) + orderBy + pageStr;
                            // Converted amounts divide by the exchange rate when the calculate
                            // type is 2 and multiply otherwise. For an amount of 700 at rate 7,
                            // that is 100 or 4900. A zero or missing rate yields 0 either way.
                            // Container payments always multiply.
                            models = conn.Query<ProfitAnalysisReportModel>(sqlPayReceiveBill, parameters).ToList();
                        }
                    }

                    // 清理临时表
                    if (models != null && models.Count > 0)
                    {
                        // Lists the six temp tables the batch creates. DROP TABLE IF EXISTS does
                        // nothing for a table that is already gone.
                        string cleanupSql = @"
                            -- 清理临时表
                            DROP TABLE IF EXISTS #WaybillContainerData;
                            DROP TABLE IF EXISTS #WaybillReceivable;
                            DROP TABLE IF EXISTS #WaybillPayment;
                            DROP TABLE IF EXISTS #ContainerData;
                            DROP TABLE IF EXISTS #ContainerReceivable;
                            DROP TABLE IF EXISTS #ContainerPayment;";
                        // Runs only when rows were returned. The next run of the batch on a reused
                        // session still starts clean because of the drop guards at the head of
                        // each staging step.
                        conn.Execute(cleanupSql);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Rows mix both halves. AnalysisType is 'Waybill' or 'Container'. Container rows use
            // the container id as WaybillId and its inside number as Number, and leave
            // waybill-only columns empty.
            return models;
        }

        #endregion
    }
}
