/*
 * Updates delivery orders from an uploaded Excel sheet, records one scan-in at a self-pickup point
 * per call, and exports a two-sheet Aspose.Cells workbook for a pickup point. The import checks
 * the file path and the column headers, then applies every row's update inside one transaction, so
 * a row that matches nothing throws and none of the file's updates are committed. The scan-in
 * finds one eligible deliver row, increments its scan counter and may add a waybill track row, all
 * in one transaction. The export parses a day range or a month, runs two read-only queries over
 * the same bounds, and writes them through the private header and format helpers.
 */
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Aspose.Cells;

namespace MIROVIA.Services.LY.DAL
{
    public partial class DeliveryOrderDALHelper
    {
        /// <summary>
        /// Returns true only after the commit succeeds; any failure, from path checks to an
        /// unmatched row, surfaces as a thrown exception rather than a false result.
        /// </summary>
        public static bool ImportDeliveryOrder_Remarks(ChannelNo channelNo, UserSession userSession)
        {
            var rt = false;
            try
            {
                if (string.IsNullOrWhiteSpace(channelNo.FilePath))
                {
                    throw new Exception("文件路径不能为空!");
                }
                // The path is plain concatenation, so FilePath is expected to be a fragment
                // relative to the configured folder, with the folder value carrying its own
                // trailing separator.
                var importFolder = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                var filename = $"{importFolder}{channelNo.FilePath}";

                // Rejects fragments that resolve outside the import folder after normalisation,
                // such as ones that climb out with "..", before the file is checked or opened.
                if (!IsImportFileInsideFolder(importFolder, filename))
                {
                    throw new Exception("文件路径不正确!");
                }

                if (!System.IO.File.Exists(filename))
                {
                    throw new Exception("找不到上传文件!");
                }
                System.Data.DataTable dt = new DataTable();
                // The DataTable's column names are what the header check below compares against,
                // and the row loop reads cells by those same names.
                ExcelHeper.ReadExcelFileFromRow(filename, ref dt, 0, 0);

                if (dt == null || dt.Rows.Count == 0) throw new Exception("文件内容为空!");

                // Required headers; the comparison below ignores case but is otherwise exact, so
                // "Container ." must keep its space and dot.
                var lst = new List<string>();
                lst.Add("STICKER NO");
                lst.Add("Container .");
                lst.Add("Reference");
                lst.Add("Marking");
                lst.Add("Address");
                lst.Add("State");
                lst.Add("PC");
                lst.Add("Remark");

                // Every missing header is collected first, so one error names all absent columns
                // joined by ";" instead of stopping at the first.
                var errlst = new List<string>();
                foreach (var l in lst)
                {
                    var bExist = false;
                    foreach (System.Data.DataColumn d in dt.Columns)
                    {
                        if (string.Compare(d.ColumnName, l, true) == 0)
                        {
                            bExist = true;
                            break;
                        }
                    }
                    if (!bExist)
                    {
                        errlst.Add(l);
                    }
                }

                if (errlst.Count > 0)
                {
                    throw new Exception(string.Format("列{0} 没有找到! ", string.Join(";", errlst)));
                }

                IDbTransaction tran = null;
                var lstLog = new List<OperationLogModel>();
                var lstPost = new List<PostcodeStateModel>();
                // The postcode/state reference list is loaded only for the "ENT" login company;
                // other sessions pass an empty list to PostCodeArea.
                if (userSession.LoginCompany == "ENT")
                {
                    lstPost = WayBillDALHelper.QueryPostcodeState(new PostcodeStateModel());
                }
                // 调用去除空行和无效行的函数
                if (dt.Rows.Count > 0)
                {
                    // The predicate keeps only rows whose sticker number, marking, reference and
                    // container values are non-empty, so blank spacer rows never reach the lookup
                    // that would throw for them.
                    RemoveInvalidRows(dt, row => !string.IsNullOrWhiteSpace(row["STICKER NO"].ToString()) &&
                                                 !string.IsNullOrEmpty(row["Marking"].ToString()) &&
                                                 !string.IsNullOrEmpty(row["Reference"].ToString()) &&
                                                 !string.IsNullOrEmpty(row["Container ."].ToString()));
                }
                // A single transaction spans all rows; if any row throws, the connection is
                // disposed with the transaction uncommitted and SQL Server rolls back the updates
                // already run.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();
                    var sql = "";
                    for (var i = 0; i < dt.Rows.Count; i++)
                    {
                        var row = dt.Rows[i];
                        // The "Reference" column fills ContainerNo and the "Container ." column
                        // fills ExternalNO; the sticker number is the one key used without Trim.
                        string containerNo = Convert.ToString(row["Reference"]).Trim();//柜号
                        string stickerNo = Convert.ToString(row["STICKER NO"]);//运单号
                        string externalNo = Convert.ToString(row["Container ."]).Trim();
                        string marks = Convert.ToString(row["Marking"]).Trim();//唛头
                        string address = Convert.ToString(row["Address"]);
                        string postCode = Convert.ToString(row["PC"]);
                        string state = Convert.ToString(row["State"]);
                        string remark = Convert.ToString(row["Remark"]);

                        var deliveryModel = new DeliveryOrderModel();
                        deliveryModel.Marks = marks;
                        deliveryModel.Number = stickerNo;
                        deliveryModel.ContainerNo = containerNo;
                        deliveryModel.ExternalNO = externalNo;
                        deliveryModel.ShipToADDR = address;
                        deliveryModel.ShipToPostCode = postCode;
                        // The state written back is whatever PostCodeArea derives from the
                        // postcode, the sheet's state and the reference list, not the raw sheet
                        // value.
                        deliveryModel.ShipToState = BaseDataDALHelper.PostCodeArea(postCode, state, lstPost);
                        deliveryModel.Remarks = remark;

                        // A row must match on all four keys; zero matches throws with the sticker
                        // number, while several matches are allowed and the update below then
                        // changes all of them.
                        var sqlsel = $@"select FID,FREMARKS,FNUMBER,FContainerNo,FMARKS,FExternalNO,FSTATUS from  T_SAL_DELIVER 
                              where FNUMBER=@Number and FContainerNo=@ContainerNo and FMARKS=@Marks and FExternalNO=@ExternalNO;";
                        var lstDel = conn.Query(sqlsel, new
                        {
                            Number = deliveryModel.Number,
                            ContainerNo = deliveryModel.ContainerNo,
                            Marks = deliveryModel.Marks,
                            ExternalNO = deliveryModel.ExternalNO,
                        }, tran).ToList();

                        if (lstDel == null || !(lstDel.Count > 0))
                        {
                            throw new Exception($"单号:{deliveryModel.Number}未找到，请核查！");
                        }
                        // The matched rows are logged before they are changed, so the log keeps
                        // the earlier values next to the incoming ones.
                        logger.Info("导入修改派送订单备注,原信息：" + StringUtils.JsonToString(lstDel) + "修改的信息" + StringUtils.JsonToString(deliveryModel) + ",操作人信息：" + StringUtils.JsonToString(userSession));
                        // Builds the SET list from the non-blank sheet values. Example: remark "on
                        // hold", an address, and a blank postcode and state give "
                        // FREMARKS=@Remarks ,FISSHOWADDRESS=1 , FSHIPTOADDR=@ShipToADDR ".
                        var updateFields = "";
                        if (!string.IsNullOrWhiteSpace(deliveryModel.Remarks))
                        {
                            updateFields += $" FREMARKS=@Remarks ";
                            // Case-insensitive substring test, so any remark containing "hold"
                            // anywhere, such as "Withhold", sets the flag to 1.
                            if (deliveryModel.Remarks.ToUpper().Contains("HOLD"))
                            {
                                updateFields += ",FISSHOWADDRESS=1 ";
                            }
                        }
                        else
                        {
                            // A blank remark leaves FREMARKS unchanged but still resets the flag
                            // to 0.
                            updateFields += " FISSHOWADDRESS=0 ";
                        }
                        if (!string.IsNullOrWhiteSpace(deliveryModel.ShipToADDR))
                        {
                            // A comma is added only when an earlier fragment exists, keeping the
                            // SET list free of a leading comma.
                            if (!string.IsNullOrWhiteSpace(updateFields))
                            {
                                updateFields += ",";
                            }
                            updateFields += " FSHIPTOADDR=@ShipToADDR ";
                        }
                        if (!string.IsNullOrWhiteSpace(deliveryModel.ShipToPostCode))
                        {
                            if (!string.IsNullOrWhiteSpace(updateFields))
                            {
                                updateFields += ",";
                            }
                            updateFields += " FSHIPTOPOSTCODE=@ShipToPostCode ";
                        }
                        if (!string.IsNullOrWhiteSpace(deliveryModel.ShipToState))
                        {
                            if (!string.IsNullOrWhiteSpace(updateFields))
                            {
                                updateFields += ",";
                            }
                            updateFields += " FSHIPTOSTATE=@ShipToState ";
                        }

                        if (!string.IsNullOrWhiteSpace(updateFields))
                        {
                            sql = $@"update T_SAL_Deliver set {updateFields} 
                                                         where FNUMBER=@Number and FContainerNo=@ContainerNo and FMARKS=@Marks and FExternalNO=@ExternalNO;";
                            // Dapper binds @Remarks, @ShipToADDR and the four key parameters from
                            // the model's properties of the same names.
                            var n = conn.Execute(sql, deliveryModel, tran);
                        }
                    }
                    tran.Commit();
                    rt = true;
                }
                // The operation log is built only after the commit, so it never records an import
                // that rolled back; it stores the whole filtered table as JSON.
                lstLog.Add(new OperationLogModel()
                {
                    UserId = userSession.UserId,
                    BillId = userSession.UserId,
                    TableName = DBTableName.Deliver,
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = "导入派送订单信息",
                    Contents = string.Format("导入修改派送订单信息"),
                    JsonData = JsonConvert.SerializeObject(dt),
                    Remarks = ""
                });
                logger.Info("导入修改派送订单,读取的信息：" + StringUtils.JsonToString(dt) + "操作人信息" + StringUtils.JsonToString(userSession));
                CommonDALHelper.WriteOperateLog_D(lstLog);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return rt;
        }

        /// <summary>
        /// 东马自提点扫描入库
        /// </summary>
        public static int ScanStorage(DeliveryOrderModel deliveryOrderModel, UserSession userSession)
        {
            // A null model or a blank number is rejected before any connection is opened.
            if (deliveryOrderModel == null || string.IsNullOrWhiteSpace(deliveryOrderModel.Number))
            {
                throw new Exception("单号不能为空！");
            }
            IDbTransaction tran = null;
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                if (conn.State == ConnectionState.Closed) conn.Open();
                // The counter increment and the optional track insert share this transaction; an
                // exception before Commit leaves neither in place.
                tran = conn.BeginTransaction();
                /***
                 * 1、只查找处于交货状态的订单，其他状态一律报异常
                 * 2、入仓件数到齐之后，再扫描需报错
                 * 3、入库件数增加入库时间
                 */
                var sql = $@"
                    select top 1
                        sd.FID as Id,sw.FID as WaybillId,
                        sd.FNUMBER as Number,
                        sd.FISSCAN as IsScan,
                        sd.FPickUpScanQty as PickUpScanQty,
                        sd.FQTY AS Qty
                    from T_SAL_DELIVER sd
                    left join T_sal_Waybill sw on sw.FNUMBER=sd.FNumber
                    left join T_BD_PROBLEMWAYBILL bp on bp.FDELIVERID = sd.FID
                    where 1 = 1
                        and sd.FNUMBER = @Number
                        and isnull(sd.FISSELFPICKUP,'0') = '1'
                        and FPLATENO=''
                        and sd.FSTATUS = '已卸载'
                        and isnull(bp.FPROCESSINGPROGRESS,'') <> '处理中'
                    order by isnull(sd.FUrgentLevel,99), sd.FId desc;";

                // Only deliver rows flagged self-pickup, with an empty FPLATENO, in status '已卸载'
                // and with no problem record whose progress is '处理中' qualify; the lowest urgent
                // level (null treated as 99) wins, then the newest FID. The number is trimmed for
                // the lookup, but the messages show it untrimmed.
                var deliveryScanModel = conn.QueryFirstOrDefault<DeliveryScanModel>(sql, new { Number = deliveryOrderModel.Number.Trim() }, transaction: tran);
                if (deliveryScanModel == null)
                {
                    throw new Exception("运单号 " + deliveryOrderModel.Number + " 不处于交货状态！\nThe waybill number " + deliveryOrderModel.Number + " is not in delivery status!");
                }

                // Example: Qty 3 with 3 scans already is rejected; with 2 scans it proceeds and
                // the count becomes 3.
                if (deliveryScanModel.PickUpScanQty >= deliveryScanModel.Qty)
                {
                    throw new Exception(string.Format("运单 {0} 件数已经到齐，不允许再入库！The quantity for waybill {0} has already been fully received. Further inbound processing is not allowed.", deliveryOrderModel.Number));
                }

                // The update matches on the FID selected above, so only that deliver row is
                // incremented. OUTPUT then returns its new count.
                var sql3 = $@"
                    update T_SAL_DELIVER with (rowlock)
                    set FPickUpScanQty = isnull(FPickUpScanQty, 0) + 1,
                        FPickUpScanDate = isnull(FPickUpScanDate, getdate())
                    output inserted.FPickUpScanQty
                    where FID = @Id;";

                // OUTPUT returns the incremented count; FPickUpScanDate keeps its existing value,
                // so it records the first scan, not the latest. No updated row yields null and
                // throws.
                var storageCounts = conn.QueryFirstOrDefault<int?>(sql3, new { Id = deliveryScanModel.Id }, tran);
                if (!storageCounts.HasValue)
                {
                    throw new Exception($"入库失败：{deliveryOrderModel.Number.Trim()}！");
                }
                // The track row is added only when support info YDYRGWC resolves to a positive Id;
                // the NOT EXISTS guard means repeat scans of the same waybill do not add another
                // track row with blank remarks.
                var supportInfoDtlNew = CommonCache.GetSupportInfoBySupportInfoNumber("YDYRGWC");
                if (supportInfoDtlNew != null && supportInfoDtlNew.Id.HasValue && supportInfoDtlNew.Id > 0)
                {
                    var sqlInfo = @"
                                IF NOT EXISTS (
                                    SELECT 1
                                    FROM T_SAL_WAYBILL_T
                                    WHERE FWAYBILLID = @WaybillId
                                      AND FTRACKID = @TrackId
                                      AND ISNULL(FREMARKS, '') = ''
                                )
                                BEGIN
                                    INSERT INTO T_SAL_WAYBILL_T (FWAYBILLID, FTRACKID, FCREATERID, FCREATEDATE)
                                    VALUES (@WaybillId, @TrackId, @UserId, getdate());
                                END;";

                    conn.Execute(sqlInfo, new { WaybillId = deliveryScanModel.WaybillId, TrackId = supportInfoDtlNew.Id, UserId = userSession.UserId }, tran);
                }
                if (storageCounts.HasValue)
                {
                    // The log text shows the count read by the select plus one, while the info
                    // line below logs the count as read before the increment.
                    var operationLog = new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = deliveryScanModel.WaybillId,
                        TableName = DBTableName.Deliver,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.Modify,
                        Contents = $"运单自提点{deliveryOrderModel.Number}自提点入仓1次，当前入仓件数：{deliveryScanModel.PickUpScanQty + 1}",
                        JsonData = JsonConvert.SerializeObject(deliveryOrderModel)
                    };
                    CommonDALHelper.WriteOperateLog(operationLog, null);
                    logger.Info($"东马自提点入仓，单号：{deliveryScanModel.Number},件数：{deliveryScanModel.PickUpScanQty}");
                }
                tran.Commit();
                // Returns the counter after this scan, for example 1 on the first scan of an
                // order.
                return storageCounts.Value;
            }
        }

        /// <summary>
        /// 导出自提点报表
        /// </summary>
        public static string ExportPickupPointReport(UserSession userSession, PickupPointReportModel reportModel)
        {
            // Date input is either "yyyy-MM-dd - yyyy-MM-dd", an inclusive day range, or
            // "yyyy-MM", a whole month; both become a start date and an exclusive end for
            // half-open queries.
            if (reportModel == null)
            {
                throw new Exception("报表条件不能为空！");
            }

            DateTime startDate;
            DateTime endDateExclusive;
            var pickUpScanDate = (reportModel.PickUpScanDate ?? "").Trim();
            // The split needs whitespace around the hyphen, so the hyphens inside each date stay
            // intact and a bare "yyyy-MM" yields one part and falls through to the month branch.
            var dateRange = Regex.Split(pickUpScanDate, @"\s+-\s+");
            DateTime endDate;
            if (dateRange.Length == 2
                && DateTime.TryParseExact(dateRange[0], "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out startDate)
                && DateTime.TryParseExact(dateRange[1], "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out endDate))
            {
                // Equal start and end dates are allowed and give a one-day range.
                if (endDate < startDate)
                {
                    throw new Exception("结束日期不能早于开始日期！");
                }
                // The exclusive end is the day after the chosen end day, so scans at any time on
                // that last day fall inside "< @EndDate".
                endDateExclusive = endDate.AddDays(1);
            }
            else if (DateTime.TryParseExact(pickUpScanDate, "yyyy-MM", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out startDate))
            {
                // A month gives the range from its first day up to, but not including, the first
                // day of the next month.
                endDateExclusive = startDate.AddMonths(1);
            }
            else
            {
                throw new Exception("请选择正确的自提点入库日期范围！");
            }
            if (!reportModel.PickupAddressId.HasValue || reportModel.PickupAddressId.Value <= 0)
            {
                throw new Exception("请选择自提点！");
            }

            List<PickupPointReportRow> receiveRows;
            List<PickupPointReportRow> sendRows;
            // Both queries share the same bounds and run without a transaction. Receive rows are
            // selected by scan date whatever their status, while send rows also need status '已自提'
            // and are bounded by pickup time.
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                var param = new { PickupAddressId = reportModel.PickupAddressId.Value, StartDate = startDate, EndDate = endDateExclusive };

                // Marks fall back to the waybill's marks when the deliver row has none; style 120
                // formats the time as "yyyy-mm-dd hh:mi:ss" in 19 characters.
                receiveRows = conn.Query<PickupPointReportRow>(@"
                    select sd.FCONTAINERNO as ContainerNo,
                           sd.FNUMBER as Number,
                           isnull(sd.FMARKS, sw.FMARKS) as Marks,
                           convert(nvarchar(19), sd.FPickUpScanDate, 120) as PickUpScanDate
                    from T_SAL_DELIVER sd
                    left join T_SAL_WAYBILL sw on sw.FNUMBER = sd.FNUMBER
                    where isnull(sd.FISSELFPICKUP, '0') = '1'
                      and sd.FPickupAddressId = @PickupAddressId
                      and sd.FPickUpScanDate >= @StartDate
                      and sd.FPickUpScanDate < @EndDate
                    order by sd.FPickUpScanDate, sd.FID;", param).ToList();

                sendRows = conn.Query<PickupPointReportRow>(@"
                    select sd.FCONTAINERNO as ContainerNo,
                           sd.FNUMBER as Number,
                           isnull(sd.FMARKS, sw.FMARKS) as Marks,
                           convert(nvarchar(19), sd.FPickUpTime, 120) as PickUpTime,
                           sd.FIdCard as IdCard
                    from T_SAL_DELIVER sd
                    left join T_SAL_WAYBILL sw on sw.FNUMBER = sd.FNUMBER
                    where isnull(sd.FISSELFPICKUP, '0') = '1'
                      and sd.FPickupAddressId = @PickupAddressId
                      and sd.FSTATUS = '已自提'
                      and sd.FPickUpTime >= @StartDate
                      and sd.FPickUpTime < @EndDate
                    order by sd.FPickUpTime, sd.FID;", param).ToList();
            }

            var exportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
            var directoryPath = $"{exportPath}\\{ExportFilePath.ExportPath}";
            // The export subfolder is created if absent, then a cleanup helper runs over it before
            // the new file is added.
            Directory.CreateDirectory(directoryPath);
            FileHelper.DeleteSpecialDirectoryData(directoryPath, 5);

            // The name shows the start day and the inclusive end day (the exclusive end minus one
            // day, the last day of the month for month input) plus a millisecond timestamp, so
            // repeated exports do not collide.
            var fileName = $"自提点报表_{startDate:yyyyMMdd}-{endDateExclusive.AddDays(-1):yyyyMMdd}_{DateTime.Now:yyyyMMddHHmmssfff}.xlsx";
            var filePath = Path.Combine(directoryPath, fileName);
            var workbook = new Workbook();
            // A new Workbook already holds one sheet, which is renamed; the second sheet is added
            // by name.
            var receiveSheet = workbook.Worksheets[0];
            receiveSheet.Name = "所有包裹明细";
            var sendSheet = workbook.Worksheets.Add("递出包裹明细");

            var receiveHeaders = new[] { "柜号", "运单号", "唛头", "接收时间" };
            var sendHeaders = new[] { "柜号", "运单号", "唛头", "递交时间", "签收人" };
            WritePickupPointReportHeader(receiveSheet, receiveHeaders);
            WritePickupPointReportHeader(sendSheet, sendHeaders);

            // Receive data begins at row 1, directly under the header in row 0.
            for (var rowIndex = 0; rowIndex < receiveRows.Count; rowIndex++)
            {
                var row = receiveRows[rowIndex];
                receiveSheet.Cells[rowIndex + 1, 0].PutValue(row.ContainerNo);
                receiveSheet.Cells[rowIndex + 1, 1].PutValue(row.Number);
                receiveSheet.Cells[rowIndex + 1, 2].PutValue(row.Marks);
                receiveSheet.Cells[rowIndex + 1, 3].PutValue(row.PickUpScanDate);
            }

            // Send data begins at row 2 because row 1 holds the merged summary line written below.
            for (var rowIndex = 0; rowIndex < sendRows.Count; rowIndex++)
            {
                var row = sendRows[rowIndex];
                sendSheet.Cells[rowIndex + 2, 0].PutValue(row.ContainerNo);
                sendSheet.Cells[rowIndex + 2, 1].PutValue(row.Number);
                sendSheet.Cells[rowIndex + 2, 2].PutValue(row.Marks);
                sendSheet.Cells[rowIndex + 2, 3].PutValue(row.PickUpTime);
                sendSheet.Cells[rowIndex + 2, 4].PutValue(row.IdCard);
            }

            // Row 1 is merged across all five send columns and shows the inclusive date range and
            // the number of send rows.
            sendSheet.Cells.Merge(1, 0, 1, 5);
            sendSheet.Cells[1, 0].PutValue($"{startDate:yyyy年MM月dd日}-{endDateExclusive.AddDays(-1):yyyy年MM月dd日} 共计包裹数{sendRows.Count}个");
            var summaryStyle = workbook.CreateStyle();
            summaryStyle.Font.Name = "宋体";
            summaryStyle.Font.Size = 12;
            summaryStyle.Font.IsBold = true;
            summaryStyle.HorizontalAlignment = TextAlignmentType.Center;
            summaryStyle.VerticalAlignment = TextAlignmentType.Center;
            sendSheet.Cells.CreateRange(1, 0, 1, 5).ApplyStyle(summaryStyle, new StyleFlag { All = true });
            sendSheet.Cells.SetRowHeight(1, 24d);
            // Each body start row matches where that sheet's data begins, so the body style covers
            // only data rows and never the summary line.
            FormatPickupPointReportSheet(receiveSheet, 1, receiveRows.Count, 4);
            FormatPickupPointReportSheet(sendSheet, 2, sendRows.Count, 5);
            // Both sheets freeze just the header row, so the send sheet's summary row scrolls with
            // the data.
            receiveSheet.FreezePanes(1, 0, 1, 0);
            sendSheet.FreezePanes(1, 0, 1, 0);

            workbook.Save(filePath, SaveFormat.Xlsx);
            logger.Info($"导出自提点报表成功，日期范围：{reportModel.PickUpScanDate}，自提点：{reportModel.PickupAddressId}，接收：{receiveRows.Count}，递出：{sendRows.Count}");
            // Only the file name is returned, not the full path; the file sits in the export
            // subfolder built above.
            return fileName;
        }

        /// <summary>
        /// Compares normalised absolute paths case-insensitively; an empty folder means the current
        /// directory.
        /// </summary>
        private static bool IsImportFileInsideFolder(string folder, string filePath)
        {
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            // The trailing separator stops a sibling folder sharing the prefix, such as "imports2"
            // beside "imports", from passing the StartsWith test.
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            var fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes the headers into row 0 from column 0, then styles exactly that many cells.
        /// </summary>
        private static void WritePickupPointReportHeader(Worksheet worksheet, string[] headers)
        {
            for (var columnIndex = 0; columnIndex < headers.Length; columnIndex++)
            {
                worksheet.Cells[0, columnIndex].PutValue(headers[columnIndex]);
            }

            ApplyPickupPointHeaderStyle(worksheet, 0, headers.Length);
        }

        private static void ApplyPickupPointHeaderStyle(Worksheet worksheet, int startColumn, int columnCount)
        {
            // A new style object is created for each sheet's header rather than shared across
            // sheets.
            var headerStyle = CreatePickupPointHeaderStyle(worksheet.Workbook);
            var headerRange = worksheet.Cells.CreateRange(0, startColumn, 1, columnCount);
            headerRange.ApplyStyle(headerStyle, new StyleFlag { All = true });
        }

        private static Style CreatePickupPointHeaderStyle(Workbook workbook)
        {
            var style = workbook.CreateStyle();
            style.Font.Name = "宋体";
            style.Font.Size = 14;
            style.Font.IsBold = true;
            style.HorizontalAlignment = TextAlignmentType.Center;
            style.VerticalAlignment = TextAlignmentType.Center;
            // The solid pattern is required for the foreground colour to show as the cell fill.
            style.ForegroundColor = Color.FromArgb(180, 199, 231);
            style.Pattern = BackgroundType.Solid;
            return style;
        }

        /// <summary>
        /// Column widths and the header row height are set even when there are no data rows; only
        /// the body style depends on a positive row count.
        /// </summary>
        private static void FormatPickupPointReportSheet(Worksheet worksheet, int bodyStartRow, int rowCount, int columnCount)
        {
            var bodyStyle = worksheet.Workbook.CreateStyle();
            bodyStyle.Font.Name = "宋体";
            bodyStyle.Font.Size = 11;
            bodyStyle.VerticalAlignment = TextAlignmentType.Center;
            if (rowCount > 0)
            {
                var bodyRange = worksheet.Cells.CreateRange(bodyStartRow, 0, rowCount, columnCount);
                bodyRange.ApplyStyle(bodyStyle, new StyleFlag { All = true });
            }
            worksheet.Cells.SetColumnWidth(0, 18);
            worksheet.Cells.SetColumnWidth(1, 22);
            worksheet.Cells.SetColumnWidth(2, 22);
            worksheet.Cells.SetColumnWidth(3, 22);
            // The fifth width applies only to the five-column send sheet.
            if (columnCount > 4)
            {
                worksheet.Cells.SetColumnWidth(4, 24);
            }
            worksheet.Cells.SetRowHeight(0, 25);
        }
    }
}
