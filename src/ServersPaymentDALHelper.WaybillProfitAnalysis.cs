using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Dapper;

using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ServersPaymentDALHelper
    {
		public static List<ProfitAnalysisReportModel> WaybillProfitAnalysisReport(UserSession userSession, ProfitAnalysisReportModel model, ref int count, bool isExport = false)
		{
			// An export has no paging, so it must be bounded by at least one date range. The check
			// runs before any connection is opened.
			if (isExport && string.IsNullOrWhiteSpace(model.CreatedDate) && string.IsNullOrWhiteSpace(model.LoadingDate))
			{
				throw new Exception("导出报表时，装货日期/入库日期必须其一作为筛选项");
			}

			List<ProfitAnalysisReportModel> portList = new List<ProfitAnalysisReportModel>();
			try
			{
				StringBuilder sb = new StringBuilder(" ");
				StringBuilder sb2 = new StringBuilder(" ");
				string loadingStartDate = "";
				string loadingEndDate = "";
				// Passing the model seeds its properties as parameters, so later clauses can use
				// names like @SalerId and @LadingNo without adding them by hand. Only derived
				// values, such as lists and LIKE patterns, are added explicitly.
				DynamicParameters parameters = new DynamicParameters(model);

				// number
				if (!string.IsNullOrWhiteSpace(model.Number))
				{
					// Waybill numbers are entered one per line. Blank lines are dropped and
					// entries are trimmed, and Dapper expands the list into an IN clause.
					string[] numberArry = model.Number.Split('\n');
					List<string> numberList = new List<string>();
					foreach (string item in numberArry)
					{
						if (!string.IsNullOrWhiteSpace(item))
						{
							numberList.Add(item.Trim());
						}
					}

					parameters.Add("NumberList", numberList);
					sb.Append(" and t1.FNUMBER in @NumberList ");
				}

				// insiderNo
				if (!string.IsNullOrWhiteSpace(model.InsideNo))
				{
					parameters.Add("InsideNoLike", "%" + model.InsideNo + "%");
					sb.Append(" and tg1.FINSIDENO like @InsideNoLike ");
				}

				// TrackNo
				if (!string.IsNullOrWhiteSpace(model.TrackNo))
				{
					// Track numbers are split on commas or spaces, and empty entries are removed,
					// so adjacent separators do not put an empty string in the IN list.
					string[] trackArry = model.TrackNo.Trim().Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
					parameters.Add("TrackNoList", trackArry);
					sb.Append(" and t1.FTRACKNO in @TrackNoList ");
				}

				// ExternalNo
				if (!string.IsNullOrWhiteSpace(model.ExternalNo))
				{
					parameters.Add("ExternalNoLike", "%" + model.ExternalNo + "%");
					sb.Append(" and tg1.FEXTERNALNO like @ExternalNoLike ");
				}

				// 入库日期
				if (!string.IsNullOrWhiteSpace(model.CreatedDate))
				{
					string[] dateArry = model.CreatedDate.Split(new string[] { " - " }, StringSplitOptions.None);
					DateTime sTime, eTime;
					// When both ends parse as dates, the range is half-open up to the day after
					// the end date, so the whole end day is included. For example, "2024-01-01 -
					// 2024-01-31" gives >= 2024-01-01 and < 2024-02-01.
					if (dateArry.Length > 1 && DateTime.TryParse(dateArry[0], out sTime) && DateTime.TryParse(dateArry[1], out eTime))
					{
						sb.Append($" and t1.FCREATEDATE >= '{sTime.Date.ToString("yyyy-MM-dd")}' and t1.FCREATEDATE < '{eTime.Date.AddDays(1).ToString("yyyy-MM-dd")}' ");
					} else if (dateArry.Length > 1)
					{
						parameters.Add("CreatedStartDate", dateArry[0]);
						parameters.Add("CreatedEndDate", dateArry[1]);
						sb.Append(" and  CAST(t1.FCREATEDATE AS DATE) >= @CreatedStartDate and CAST(t1.FCREATEDATE AS DATE)<=@CreatedEndDate ");
					}
				}

				// 装柜日期
				if (!string.IsNullOrWhiteSpace(model.LoadingDate))
				{
					string[] dateArry = model.LoadingDate.Split(new string[] { " - " }, StringSplitOptions.None);
					DateTime sTime, eTime;
					// The loading range is not appended to sb here, because it selects between the
					// two storage-date and loading-date branches when the candidate set is built.
					if (dateArry.Length > 1 && DateTime.TryParse(dateArry[0], out sTime) && DateTime.TryParse(dateArry[1], out eTime))
					{
						loadingStartDate = sTime.Date.ToString("yyyy-MM-dd");
						loadingEndDate = eTime.Date.AddDays(1).ToString("yyyy-MM-dd");
					}
				}

				// 唛头
				if (!string.IsNullOrWhiteSpace(model.Marks))
				{
					parameters.Add("MarksLike", "%" + model.Marks + "%");
					sb.Append(" and t1.FMARKS like @MarksLike ");
				}

				// 运输方式
				if (model.ShippingMethodId.HasValue && model.ShippingMethodId.Value > 0)
				{
					sb.Append(" and t1.FSHIPPINGMETHODID = @ShippingMethodId ");
				}

				// 销售
				if (userSession.PostName.Contains("销售"))
				{
					parameters.Add("SessionUserId", userSession.UserId);
					sb.Append(" and t1.FSALERID = @SessionUserId ");
				}
				if (model.SalerId.HasValue && model.SalerId.Value > 0)
				{
					sb.Append(" and t1.FSALERID = @SalerId ");
				}

				// CustomerService
				if (model.CustServiceId.HasValue && model.CustServiceId.Value > 0)
				{
					sb.Append(" and t1.FCUSTSERVICEID = @CustServiceId ");
				}

				// ShippingChannel
				if (model.ShippingChannelId.HasValue && model.ShippingChannelId.Value > 0)
				{
					sb.Append(" and t1.FShippingChannelId  = @ShippingChannelId ");
				}

				// stockId
				if (model.StockId.HasValue && model.StockId.Value > 0)
				{
					sb.Append(" and t1.FSTOCKID  = @StockId ");
				}

				// port
				if (model.FromPortId.HasValue && model.FromPortId.Value > 0)
				{
					sb.Append(" and tg1.FFROMPORTID  = @FromPortId ");
				}
				if (model.EndPortId.HasValue && model.EndPortId.Value > 0)
				{
					sb.Append(" and tg1.FENDPORTID = @EndPortId ");
				}

				// ladingNo
				if (!string.IsNullOrWhiteSpace(model.LadingNo))
				{
					sb.Append($" and tg1.FLADINGNO like @LadingNo ");
				}

				//收入费用
				if (model.ReceExpensiveTypeId.HasValue && model.ReceExpensiveTypeId.Value > 0)
					sb2.Append($" and ReceExpensiveTypeId  = @ReceExpensiveTypeId ");

				//服务商
				if (model.ServerId.HasValue && model.ServerId.Value > 0)
					sb2.Append($" and PayServersId = @ServerId ");

				//支出费用
				if (model.PayExpensiveTypeId.HasValue && model.PayExpensiveTypeId.Value > 0)
					sb2.Append($" and PayExpensiveTypeId = @PayExpensiveTypeId ");

				// Every filter in sb applies to the waybill and container joins in wbFilter. That
				// is why the clauses use the t1 and tg1 aliases.
				using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
				{
                    // 候选运单：先把主表 / 柜表上所有非日期的筛选条件过滤一遍，
                    // 后面的聚合（OUTER APPLY 明细、应收、应付）只沿这个小集合走
                    string wbFilter = " FROM T_SAL_WAYBILL t1\r\n" +
                        "                             LEFT JOIN T_SAL_CONTAINER_W scw ON scw.FWAYBILLID = t1.FID\r\n" +
                        "                             LEFT JOIN T_SAL_CONTAINER   tg1 ON tg1.FID = scw.FCONTAINERID\r\n" +
                        "                             LEFT JOIN T_BD_SUPPORTINFO  t7  ON t7.FID  = t1.FSHIPPINGMETHODID\r\n" +
                        "                        WHERE 1 = 1 AND t7.FNUMBER <> 'ZGHY' ";

                    string candidateSql;
                    // When a loading date range is given, the candidate set is a UNION ALL of two
                    // branches. Shipping methods KY, LY, LY2 and JK are matched on the waybill
                    // storage date, and every other method is matched on the container loading
                    // date. Both branches apply the same non-date filters from sb.
                    if (!string.IsNullOrEmpty(loadingStartDate))
                    {
                        // 指定的运输方式按入库日期筛选，其余按装柜日期筛选
                        candidateSql = "\r\nSELECT WaybillId, ContainerId INTO #WIds FROM (\r\n" +
                            "    SELECT t1.FID AS WaybillId, tg1.FID AS ContainerId" + wbFilter + sb + "\r\n" +
                            "       AND t7.FNUMBER NOT IN ('KY','LY','LY2','JK')\r\n" +
                            "       AND tg1.FLOADINGDATE >= '" + loadingStartDate + "' AND tg1.FLOADINGDATE < '" + loadingEndDate + "'\r\n" +
                            "    UNION ALL\r\n" +
                            "    SELECT t1.FID AS WaybillId, tg1.FID AS ContainerId" + wbFilter + sb + "\r\n" +
                            "       AND t7.FNUMBER IN ('KY','LY','LY2','JK')\r\n" +
                            "       AND t1.FSTORAGEDATE >= '" + loadingStartDate + "' AND t1.FSTORAGEDATE < '" + loadingEndDate + "'\r\n" +
                            ") x;";
                    }
                    else
                    {
                        // Without a loading date range, every waybill and container pair that
                        // passes the filters becomes a candidate. A waybill with no container
                        // still appears once, with a null ContainerId, because of the left joins.
                        candidateSql = "\r\nSELECT t1.FID AS WaybillId, tg1.FID AS ContainerId INTO #WIds" + wbFilter + sb + ";";
                    }

                    // The script drops any leftover temp tables first, so a second run on the same
                    // pooled session does not fail on CREATE. The tables are built in a fixed
                    // order: #WIds, #WD, #R, #P, #PD, then #Agg, and each step reads the one
                    // before it.
                    string ser =
                        "\r\nSET NOCOUNT ON;\r\n\r\n" +
                        "IF OBJECT_ID('tempdb..#WIds') IS NOT NULL DROP TABLE #WIds;\r\n" +
                        "IF OBJECT_ID('tempdb..#WD')   IS NOT NULL DROP TABLE #WD;\r\n" +
                        "IF OBJECT_ID('tempdb..#R')    IS NOT NULL DROP TABLE #R;\r\n" +
                        "IF OBJECT_ID('tempdb..#P')    IS NOT NULL DROP TABLE #P;\r\n" +
                        "IF OBJECT_ID('tempdb..#PD')   IS NOT NULL DROP TABLE #PD;\r\n" +
                        "IF OBJECT_ID('tempdb..#Agg')  IS NOT NULL DROP TABLE #Agg;\r\n" +
                        candidateSql + "\r\n" +
                        "CREATE CLUSTERED INDEX IX_WIds ON #WIds(WaybillId, ContainerId);\r\n\r\n" +
                        "-- 运单主数据（原 #WaybillContainerData）：只对候选运单关联维表，每个运单一行（多柜时柜号、外部柜号逗号拼接，其余柜信息取第一个柜）\r\n" +
                        "SELECT w.WaybillId                                                                     AS WaybillId,           -- 运单id\r\n" +
                        "       w.ContainerId                                                                   AS ContainerId,\r\n" +
                        "       t1.FNUMBER                                                                      AS Number,              -- 收货单号\r\n" +
                        "       STUFF((SELECT ',' + c.FINSIDENO FROM #WIds x INNER JOIN T_SAL_CONTAINER c ON c.FID = x.ContainerId WHERE x.WaybillId = w.WaybillId GROUP BY c.FINSIDENO FOR XML PATH('')), 1, 1, '') AS InsideNo, -- 柜号\r\n" +
                        "       ISNULL(STUFF((SELECT ',' + c.FEXTERNALNO FROM #WIds x INNER JOIN T_SAL_CONTAINER c ON c.FID = x.ContainerId WHERE x.WaybillId = w.WaybillId GROUP BY c.FEXTERNALNO FOR XML PATH('')), 1, 1, ''), '_') AS ExternalNo, -- 外部柜号\r\n" +
                        "       ISNULL(t1.FTRACKNO, '_')                                                        AS TrackNo,             -- 国际单号\r\n" +
                        "       ISNULL(CONVERT(VARCHAR(10), ISNULL(tg1.FLOADINGDATE, t1.FSTORAGEDATE), 120),'_') AS LoadingDate,         -- 装柜日期\r\n" +
                        "       ISNULL(CONVERT(VARCHAR(10), t1.FCREATEDATE, 120), '_')                          AS CreatedDate,         -- 入库日期\r\n" +
                        "       t1.FMARKS                                                                       AS Marks,               -- 唛头\r\n" +
                        "       t7.FNAME                                                                        AS ShippingMethod,      -- 运输方式\r\n" +
                        "       t1.FGOODSNAME                                                                   AS GoodsName,           -- 货物品名\r\n" +
                        "       t1.FQTY                                                                         AS QTY,                 -- 件数\r\n" +
                        "       t1.FVOLUME                                                                      AS Volume,              -- 体积（入库）\r\n" +
                        "       t1.FWEIGHT                                                                      AS Weight,              -- 重量（入库）\r\n" +
                        "       t8.FNAME                                                                        AS SalerName,           -- 销售员\r\n" +
                        "       t9.FNAME                                                                        AS CustServiceName,     -- 归属客服\r\n" +
                        "       t6.FNAME                                                                        AS ShippingChannel,     -- 销售渠道\r\n" +
                        "       tbw.FNAME                                                                       AS WarehouseName,       -- 仓库\r\n" +
                        "       fromPort.FNAME                                                                  AS FromPortName,        -- 始发港\r\n" +
                        "   --    endPort.FNAME                                                                   AS EndPortName,         -- 目的港\r\n" +
                        "       Port.FNAME                                                                      AS EndPortName,         -- 目的港(散货\\单票用目的地)\r\n" +
                        "       tg1.FLADINGNO                                                                   AS LadingNo,            -- 提单号\r\n" +
                        "       cus.FNAME                                                                       AS CustomerName,        -- 客户名称\r\n" +
                        "       t10.FNAME                                                                       AS GoodsNature,         -- 货物性质\r\n" +
                        "       t1.FACTUALDECLAREDVALUE                                                         AS ActualDeclaredValue, -- 货值\r\n" +
                        "       t1.FPACKDATE                                                                    AS PackDate,            -- 打包日期\r\n" +
                        "       ShipTrack.ShippingDate                                                          AS ShippingDate,        -- 开船日期\r\n" +
                        "       EndPortTrack.EndPortDate                                                        AS EndPortDate,         -- 到港日期\r\n" +
                        "       ISNULL(cTax.ConsumptionTax, 0)                                                  AS ConsumptionTax,      -- 消费税\r\n" +
                        "       ISNULL(dff.Advance, 0)                                                          AS Advance              -- 垫付费\r\n" +
                        "INTO #WD\r\n" +
                        "FROM (SELECT WaybillId, MIN(ContainerId) AS ContainerId FROM #WIds GROUP BY WaybillId) w\r\n" +
                        "     INNER JOIN T_SAL_WAYBILL   t1  ON t1.FID  = w.WaybillId\r\n" +
                        "     LEFT JOIN T_SAL_CONTAINER  tg1 ON tg1.FID = w.ContainerId\r\n" +
                        "     LEFT JOIN T_BD_CUSTOMER    cus      ON cus.FID      = t1.FCUSTOMERID\r\n" +
                        "     LEFT JOIN T_BD_STAFF       t8       ON t8.FID       = t1.FSALERID\r\n" +
                        "     LEFT JOIN T_BD_STAFF       t9       ON t9.FID       = t1.FCUSTSERVICEID\r\n" +
                        "     LEFT JOIN T_BD_SUPPORTINFO t10      ON t10.FID      = t1.FGOODSNATUREID\r\n" +
                        "     LEFT JOIN T_BD_WAREHOUSE   tbw      ON tbw.FID      = t1.FSTOCKID\r\n" +
                        "     LEFT JOIN T_BD_SHIPPINGCHANNELENTRY t6 ON t6.FID    = t1.FShippingChannelId\r\n" +
                        "     LEFT JOIN T_BD_SUPPORTINFO t7       ON t7.FID       = t1.FSHIPPINGMETHODID\r\n" +
                        "     LEFT JOIN T_BD_SUPPORTINFO fromPort ON fromPort.FID = tg1.FFROMPORTID\r\n" +
                        "     LEFT JOIN T_BD_SUPPORTINFO endPort  ON endPort.FID  = tg1.FENDPORTID\r\n" +
                        "     LEFT JOIN T_BD_SUPPORTINFO Port     ON Port.FID     = t1.FPORTID\r\n" +
                        "     OUTER APPLY (SELECT ROUND(SUM(CASE WHEN r.FCALCULATETYPE = 2\r\n" +
                        "                                        THEN ISNULL(r.FAMOUNT / NULLIF(r.FEXCHANGERATE, 0), 0)\r\n" +
                        "                                        ELSE ISNULL(r.FEXCHANGERATE, 0) * r.FAMOUNT END), 2) AS ConsumptionTax\r\n" +
                        "                  FROM T_AR_RECEIVABLE r\r\n" +
                        "                       JOIN T_BD_SUPPORTINFO rt ON rt.FID = r.FExpenseTypeId\r\n" +
                        "                  WHERE r.FWAYBILLID = t1.FID AND rt.FNUMBER IN ('YDXFS','SST.1')) cTax\r\n" +
                        "     OUTER APPLY (SELECT ROUND(SUM(CASE WHEN r.FCALCULATETYPE = 2\r\n" +
                        "                                        THEN ISNULL(r.FAMOUNT / NULLIF(r.FEXCHANGERATE, 0), 0)\r\n" +
                        "                                        ELSE ISNULL(r.FEXCHANGERATE, 0) * r.FAMOUNT END), 2) AS Advance\r\n" +
                        "                  FROM T_AR_RECEIVABLE r\r\n" +
                        "                       JOIN T_BD_SUPPORTINFO rt ON rt.FID = r.FExpenseTypeId\r\n" +
                        "                  WHERE r.FWAYBILLID = t1.FID AND rt.FNUMBER = 'YDDFF') dff\r\n" +
                        "     OUTER APPLY (SELECT MAX(ct.FCREATEDATE) AS ShippingDate\r\n" +
                        "                  FROM T_SAL_CONTAINER_T ct\r\n" +
                        "                       INNER JOIN T_BD_SUPPORTINFO bs ON bs.FID = ct.FTRACKID AND bs.FNUMBER = 'YKC'\r\n" +
                        "                  WHERE ct.FCONTAINERID = tg1.FID) ShipTrack        -- 最新的开船轨迹\r\n" +
                        "     OUTER APPLY (SELECT MAX(ct.FCREATEDATE) AS EndPortDate\r\n" +
                        "                  FROM T_SAL_CONTAINER_T ct\r\n" +
                        "                       INNER JOIN T_BD_SUPPORTINFO bs ON bs.FID = ct.FTRACKID AND bs.FNUMBER = 'YDG'\r\n" +
                        "                  WHERE ct.FCONTAINERID = tg1.FID) EndPortTrack;    -- 最新的到港轨迹\r\n\r\n" +
                        "CREATE CLUSTERED INDEX IX_WD ON #WD(WaybillId);\r\n\r\n" +
                        "-- 应收明细：原来扫的是整张 T_AR_RECEIVABLE，现在只取候选运单的费用行。\r\n" +
                        "-- 用 DISTINCT WaybillId 驱动，避免一运单多柜时把应收行复制多份\r\n" +
                        "SELECT rece.FCHARGEQUANTITY                                     AS ChargeQuantity,    -- 计费体积/重量\r\n" +
                        "       rece.FUNITPRICE                                          AS receUnitPrice,     -- 单价(应收)\r\n" +
                        "       rece.FExpenseTypeId                                      AS ReceExpensiveTypeId,\r\n" +
                        "       receT.FNAME                                              AS ReceExpensiveType, -- 应收费用类型\r\n" +
                        "       receC.FNAME                                              AS ReceCurrency,      -- 应收币别\r\n" +
                        "       ROUND(rece.FAMOUNT, 2)                                   AS ReceAmount,        -- 应收金额 (本位币)\r\n" +
                        "       ROUND(CASE WHEN rece.FCALCULATETYPE = 2\r\n" +
                        "                  THEN ISNULL(rece.FAMOUNT / NULLIF(rece.FEXCHANGERATE, 0), 0)\r\n" +
                        "                  ELSE ISNULL(rece.FEXCHANGERATE, 0) * rece.FAMOUNT END, 2) AS ReceAmount_R,   -- 应收金额CNY\r\n" +
                        "       (CASE WHEN ISNULL(sta.FId, 0) > 0\r\n" +
                        "             THEN CASE WHEN ISNULL(rece.FWriteoffStatus, '') = '' OR rece.FWriteoffStatus = '未核销'\r\n" +
                        "                       THEN '未付款' ELSE '已付款' END\r\n" +
                        "             ELSE CASE WHEN rece.FAUDITSTATUS = '1' THEN '已审核' ELSE '未审核' END\r\n" +
                        "        END)                                                    AS ReceStatue,        -- 收款状态\r\n" +
                        "       ROW_NUMBER() OVER (PARTITION BY rece.FWAYBILLID ORDER BY rece.FID) AS rrn,\r\n" +
                        "       rece.FWAYBILLID                                          AS receWaybillId\r\n" +
                        "INTO #R\r\n" +
                        "FROM (SELECT DISTINCT WaybillId FROM #WD) w\r\n" +
                        "     INNER JOIN T_AR_RECEIVABLE rece ON rece.FWAYBILLID = w.WaybillId\r\n" +
                        "     LEFT JOIN T_BD_SUPPORTINFO receT ON receT.FID = rece.FExpenseTypeId\r\n" +
                        "     LEFT JOIN T_BD_CURRENCY    receC ON receC.FID = rece.FCURRENCYID\r\n" +
                        "     LEFT JOIN T_AR_STATEMENTRECEIVABLE stadetail ON stadetail.FRECEIVABLEID = rece.fid\r\n" +
                        "     LEFT JOIN T_AR_STATEMENT   sta   ON sta.fid  = stadetail.FSTATEMENTID;\r\n\r\n" +
                        "CREATE CLUSTERED INDEX IX_R ON #R(receWaybillId, rrn);\r\n\r\n" +
                        "-- 应付明细：由 #WD 驱动（每个运单一行）\r\n" +
                        "SELECT pay.FWAYBILLID                                           AS pWaybillId,\r\n" +
                        "       server.FNAME                                             AS ServerName,       -- 服务商 应付\r\n" +
                        "       pay.FExpenseTypeId                                       AS PayExpensiveTypeId,\r\n" +
                        "       pay.FSERVERSID                                           AS PayServersId,\r\n" +
                        "       payT.FNAME                                               AS PayExpensiveType, -- 应付费用类型\r\n" +
                        "       payc.FNAME                                               AS PayCurrency,      -- 应付币别\r\n" +
                        "       ROUND(pay.FAMOUNT, 2)                                    AS PayAmount,        -- 应付金额 (本位币)\r\n" +
                        "       ROUND(CASE WHEN pay.FCALCULATETYPE = 2\r\n" +
                        "                  THEN ISNULL(pay.FAMOUNT / NULLIF(pay.FEXCHANGERATE, 0), 0)\r\n" +
                        "                  ELSE ISNULL(pay.FEXCHANGERATE, 0) * pay.FAMOUNT END, 2) AS PayAmount_R,      -- 应付金额CNY\r\n" +
                        "       (CASE WHEN ISNULL(sta_pay.FId, 0) > 0\r\n" +
                        "             THEN CASE WHEN ISNULL(pay.FWriteoffStatus, '') = '' OR pay.FWriteoffStatus = '未核销'\r\n" +
                        "                       THEN '未付款' ELSE '已付款' END\r\n" +
                        "             ELSE CASE WHEN pay.FAUDITSTATUS = '1' THEN '已审核' ELSE '未审核' END\r\n" +
                        "        END)                                                    AS PayStatue,        -- 付款状态\r\n" +
                        "       ROW_NUMBER() OVER (PARTITION BY pay.FWAYBILLID ORDER BY pay.FID) AS prn\r\n" +
                        "INTO #P\r\n" +
                        "FROM #WD tg1\r\n" +
                        "     LEFT JOIN T_AR_PAYMENT     pay    ON pay.FWAYBILLID = tg1.WaybillId\r\n" +
                        "     LEFT JOIN T_BD_SUPPORTINFO payT   ON payT.FID = pay.FEXPENSETYPEID\r\n" +
                        "     LEFT JOIN T_BD_CURRENCY    payC   ON payC.FID = pay.FCURRENCYID\r\n" +
                        "     LEFT JOIN T_BD_SERVERS     server ON server.FID = pay.FSERVERSID\r\n" +
                        "     LEFT JOIN T_AR_STATEMENT_PAYMENT  asp     ON asp.FPAYMENTID = pay.FID\r\n" +
                        "     LEFT JOIN T_AR_SERVICE_STATEMENT  sta_pay ON sta_pay.FID = asp.FSTATEMENTID\r\n" +
                        "WHERE payT.FNUMBER <> 'YDDFF';\r\n\r\n" +
                        "CREATE CLUSTERED INDEX IX_P ON #P(pWaybillId, prn);\r\n\r\n" +
                        "-- 明细结果（原 ProfixData）：物化一次，供下面的合计和最终查询共用，\r\n" +
                        "-- 而不是像原来那样作为 CTE 被展开 3 遍\r\n" +
                        "SELECT *\r\n" +
                        "INTO #PD\r\n" +
                        "FROM #WD c\r\n" +
                        "     INNER JOIN (SELECT COALESCE(p.pWaybillId, r.receWaybillId) AS prWaybillId, p.*, r.*\r\n" +
                        "                 FROM #P p\r\n" +
                        "                      FULL JOIN #R r ON p.pWaybillId = r.receWaybillId AND p.prn = r.rrn) bc\r\n" +
                        "             ON bc.prWaybillId = c.WaybillId;\r\n\r\n" +
                        "CREATE CLUSTERED INDEX IX_PD ON #PD(WaybillId);\r\n\r\n" +
                        "-- 合计：分组口径与原 AggregatedPayData / AggregatedReceData 完全一致，\r\n" +
                        "-- 且同样基于明细结果计算，只是只算一次\r\n" +
                        "SELECT WaybillId,\r\n" +
                        "       SUM(ISNULL(ReceAmount_R, 0))                           AS TotalReceAmount,\r\n" +
                        "       SUM(ISNULL(PayAmount_R, 0)) + ConsumptionTax + Advance AS TotalPayAmount\r\n" +
                        "INTO #Agg\r\n" +
                        "FROM #PD\r\n" +
                        "GROUP BY WaybillId, ConsumptionTax, Advance;\r\n\r\n" +
                        "CREATE CLUSTERED INDEX IX_Agg ON #Agg(WaybillId);\r\n";

                    // Filters on charge type and service provider (sb2) are applied only to the
                    // final detail rows. They run after the totals in #Agg are computed, so the
                    // per-waybill totals still include charges that the filter hides.
                    string sqlT =
                        "\r\nSELECT pd.*, a.TotalReceAmount, a.TotalPayAmount,\r\n" +
                        "       ISNULL(a.TotalReceAmount, 0) - ISNULL(a.TotalPayAmount, 0) AS TotalProfit\r\n" +
                        "FROM #PD pd\r\n" +
                        "     LEFT JOIN #Agg a ON a.WaybillId = pd.WaybillId\r\n" +
                        "WHERE 1 = 1 " + sb2 + "\r\n" +
                        "ORDER BY pd.LoadingDate, pd.ShippingMethod, pd.InsideNo, pd.Number, pd.WaybillId, pd.ContainerId, pd.prn, pd.rrn";

                    // The count uses the same sb2 filter as the detail query, so the total matches
                    // the rows that paging can return.
                    string sql2 =
                        "\r\nSELECT COUNT(1)\r\n" +
                        "FROM #PD pd\r\n" +
                        "WHERE 1 = 1 " + sb2;

					if (isExport)
					{
						portList = conn.Query<ProfitAnalysisReportModel>(ser + sqlT, parameters, commandTimeout: 600).ToList();
					} else
					{
						// If page or limit is zero, the query falls back to the first page of 999
						// rows, so the OFFSET arithmetic never uses a zero page size.
						if (model.page == 0 || model.limit == 0)
						{
							model.page = 1;
							model.limit = 999;
						}
						// Paging is applied only to the final detail query; the count query runs
						// first in the same batch and counts detail rows, not distinct waybills.
						// With limit 20 and page 3 the offset is 20 * (3 - 1) = 40, so rows 41 to
						// 60 are returned in the order set by sqlT.
						string limi = $" OFFSET {model.limit * (model.page - 1)} ROWS FETCH NEXT {model.limit} ROWS ONLY ";
						// The setup batch, the count and the paged select share one command,
						// because the temp tables it creates only exist for this connection's
						// session. The count is read before the rows to match the order of the two
						// result sets.
						using (var reader = conn.QueryMultiple(ser + sql2 + ";" + sqlT + limi, parameters, commandTimeout: 600))
						{
							count = reader.Read<int>().FirstOrDefault();
							portList = reader.Read<ProfitAnalysisReportModel>().ToList();
						}
					}
				}
			} catch (Exception ex)
			{
				throw ex;
			}

			return portList;
		}
	}
}
