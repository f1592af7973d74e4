/*
 * Fills Aspose.Cells workbooks loaded from a template with shipment data, saves each one as .xlsx
 * and returns the saved path. Each method builds a DataTable whose column order must match the
 * template's columns. It imports that table below the template's header rows, then writes totals,
 * merges or borders directly into cells. PrintPackingList_JAJA fills two sheets: a per-parcel
 * list, and a per-customer summary headed by container details. The other methods each fill the
 * first sheet with a handover or unloading list; the general unloading list varies its title and
 * columns by the session's LoginCompany. The methods share no state, and any exception goes back
 * to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Aspose.Cells;
using System.Data;
using System.IO;
using MIROVIA.Services.LY.Model;
using log4net;
using System.Net.Http;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// Sheet 1 gets one row per express entry plus a totals row. Sheet 2 gets one row per
        /// ToatlExpress entry plus a TOTAL row, under header text taken from container. The
        /// template therefore needs at least two worksheets.
        /// </summary>
        public static string PrintPackingList_JAJA(UserSession userSession, string TemplatePath, string ExportPath, List<ExpressModel> express, List<ExpressModel> ToatlExpress, ContainerModel container)
        {
            String MakeFilePath = "";
            try
            {
                // Headers and layout come from the template file; the code writes its data below
                // them.
                Workbook wkbook = new Workbook(TemplatePath);
                Worksheet wksheet = wkbook.Worksheets[0];

                // Column order fixes the sheet columns: Number lands in A and QTY in K (index 10),
                // which the QTY rewrite and the merge pass below depend on.
                DataTable table = new DataTable();
                table.Columns.Add("Number", typeof(string));
                table.Columns.Add("SalerName", typeof(string));
                table.Columns.Add("StorageDate", typeof(string));
                table.Columns.Add("CustomerNumber", typeof(string));
                table.Columns.Add("AA", typeof(string));

                table.Columns.Add("Tel", typeof(string));
                table.Columns.Add("Marks", typeof(string));
                table.Columns.Add("PackagType", typeof(string));
                table.Columns.Add("GoodsName", typeof(string));
                table.Columns.Add("GoodsEnName", typeof(string));
                table.Columns.Add("QTY", typeof(string));
                table.Columns.Add("Volume", typeof(string));
                table.Columns.Add("Weight", typeof(string));
                table.Columns.Add("ExpressCompany", typeof(string));
                table.Columns.Add("ExpressNo", typeof(string));
                // Packages counts parcels once per waybill, while volume and weight add up over
                // every row.
                int Packages = 0;
                decimal PackageVolume = 0, PackageWeight = 0;
                string WaybillID = "";
                if (express != null && express.Count > 0)
                {
                    for (int i = 0; i < express.Count; i++)
                    {
                        DataRow row = table.NewRow();
                        row["Number"] = express[i].Number;
                        row["SalerName"] = express[i].SalerName;
                        string StorageDate = "";
                        if(!string.IsNullOrWhiteSpace( express[i].StorageDate))
                            StorageDate = DateTime.Parse(express[i].StorageDate).ToString("yyyy.M.d");
                        row["StorageDate"] = StorageDate;
                        row["CustomerNumber"] = express[i].CustomerNumber;
                        
                        row["Tel"] = express[i].ExpressTel;
                        row["Marks"] = express[i].Marks;
                        row["PackagType"] = express[i].PackagType;
                        row["GoodsName"] = express[i].GoodsName;
                        row["GoodsEnName"] = express[i].GoodsEnName;
                        row["QTY"] = express[i].QTY;
                        row["Volume"] = express[i].Volume;
                        row["Weight"] = express[i].Weight;
                        row["ExpressCompany"] = express[i].ExpressCompany;
                        row["ExpressNo"] = express[i].ExpressNO;
                        table.Rows.Add(row);
                        // Rows of one waybill must be adjacent, because QTY is added only when
                        // WaybillID differs from the previous row's. Example: WaybillIDs A, A, B
                        // with QTY 3, 3, 2 give Packages 5, since the second A row is not counted.
                        if (WaybillID != express[i].WaybillID)
                        {
                            WaybillID = express[i].WaybillID;
                            Packages += express[i].QTY ?? 0;
                        }
                        PackageVolume += express[i].Volume ?? 0;
                        PackageWeight += express[i].Weight ?? 0;
                    }
                    // The totals row follows the data rows directly, so sheet 1 holds
                    // express.Count + 1 rows.
                    DataRow endRow = table.NewRow();
                    endRow["Number"] = "合计";
                    endRow["QTY"] = Packages;
                    endRow["Volume"] = PackageVolume;
                    endRow["Weight"] = PackageWeight;
                    table.Rows.Add(endRow);
                }
                // With field names off, data starts at A2 (row index 1), leaving the template's
                // first row as the header.
                wksheet.Cells.ImportDataTable(table, false, "A2");
                int startRowIdx = 1;
                int qtyColIdx = 10; // K列：单号数量（QTY）
                // The imported QTY cells hold strings from the DataTable; writing the model's
                // value again puts the numeric QTY into column K instead.
                for (int i = 0; i < express.Count; i++)
                {
                    wksheet.Cells[startRowIdx + i, qtyColIdx].PutValue(express[i].QTY);
                }

                // Walks runs of consecutive equal WaybillID and merges their K cells vertically,
                // so each waybill shows one QTY. Example: WaybillIDs A, A, B put A in row indexes
                // 1-2; index 2's K cell is blanked and K2:K3 merged, while B's single row is left
                // alone. The totals row lies past express.Count and is never merged.
                int mergeStart = 0;
                while (mergeStart < express.Count)
                {
                    int first = mergeStart;
                    var currentWaybill = express[mergeStart].WaybillID;
                    while (mergeStart + 1 < express.Count && express[mergeStart + 1].WaybillID == currentWaybill)
                    {
                        mergeStart++;
                    }
                    int groupSize = mergeStart - first + 1;
                    for (int r = 1; r < groupSize; r++)
                    {
                        // Blanking the lower cells before merging leaves only the first row's
                        // value under the merged cell.
                        wksheet.Cells[startRowIdx + first + r, qtyColIdx].PutValue(string.Empty);
                    }
                    if (groupSize > 1)
                        wksheet.Cells.Merge(startRowIdx + first, qtyColIdx, groupSize, 1);
                    mergeStart++;
                }

                // 边框样式
                int styleIndex = wkbook.Styles.Add();
                // The style gives a thin black border on all four sides and centred text.
                Style sty = wkbook.Styles[styleIndex];
                sty.HorizontalAlignment = Aspose.Cells.TextAlignmentType.Center;
                sty.Borders[Aspose.Cells.BorderType.TopBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                sty.Borders[Aspose.Cells.BorderType.TopBorder].Color = System.Drawing.Color.Black;
                sty.Borders[Aspose.Cells.BorderType.BottomBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                sty.Borders[Aspose.Cells.BorderType.BottomBorder].Color = System.Drawing.Color.Black;
                sty.Borders[Aspose.Cells.BorderType.LeftBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                sty.Borders[Aspose.Cells.BorderType.LeftBorder].Color = System.Drawing.Color.Black;
                sty.Borders[Aspose.Cells.BorderType.RightBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                sty.Borders[Aspose.Cells.BorderType.RightBorder].Color = System.Drawing.Color.Black;
                int count = table.Rows.Count;
                // The range starts at row index 1 to match the import at A2. count includes the
                // totals row, and the range spans every table column.
                wksheet.Cells.CreateRange(1, 0, count, table.Columns.Count).ApplyStyle(sty, new StyleFlag() { All = true });

                //======================sheet2=============================
                Worksheet sheet2 = wkbook.Worksheets[1];
                // Column order puts SalerName in A and CustomerNumber in B, the two columns merged
                // further down.
                DataTable sheetTable = new DataTable();
                sheetTable.Columns.Add("SalerName", typeof(string));
                sheetTable.Columns.Add("CustomerNumber", typeof(string));
                sheetTable.Columns.Add("Marks", typeof(string));
                sheetTable.Columns.Add("QTY", typeof(string));
                sheetTable.Columns.Add("Volume", typeof(string));
                sheetTable.Columns.Add("CBM", typeof(string));
                sheetTable.Columns.Add("FREIGHT", typeof(string));
                // Unlike sheet 1, here every row's QTY adds to the total, with no grouping by
                // waybill.
                int totalPackages = 0;
                decimal totalPackageVolume = 0;

                if (ToatlExpress != null && ToatlExpress.Count > 0)
                {
                    for (int i = 0; i < ToatlExpress.Count; i++)
                    {
                        DataRow row = sheetTable.NewRow();
                        row["SalerName"] = ToatlExpress[i].SalerName;
                        row["CustomerNumber"] = ToatlExpress[i].CustomerNumber;
                        row["Marks"] = ToatlExpress[i].Marks;
                        row["QTY"] = ToatlExpress[i].QTY;
                        row["Volume"] = ToatlExpress[i].Volume;
                        sheetTable.Rows.Add(row);
                        totalPackages += ToatlExpress[i].QTY ?? 0;
                        totalPackageVolume += ToatlExpress[i].Volume ?? 0;
                    }

                    DataRow endRow = sheetTable.NewRow();
                    // The TOTAL label goes in the Marks column. SalerName and CustomerNumber stay
                    // empty, so the merge pass treats this row as its own run unless the rows
                    // above are empty too.
                    endRow["Marks"] = "TOTAL";
                    endRow["QTY"] = totalPackages;
                    endRow["Volume"] = totalPackageVolume;
                    sheetTable.Rows.Add(endRow);
                }

                // Container dates must be written as year-month-day with dashes, or ParseExact
                // throws. They print as day and abbreviated month, and InvariantCulture keeps the
                // month name in English whatever the server locale.
                string LoadingDate = "";
                if (!string.IsNullOrWhiteSpace(container.LoadingDate))
                {
                    LoadingDate = DateTime.ParseExact(container.LoadingDate, "yyyy-MM-dd", null).ToString("d-MMM", System.Globalization.CultureInfo.InvariantCulture);
                }
                string EstimatedArrivalDate = "";
                if (!string.IsNullOrWhiteSpace(container.EstimatedArrivalDate))
                {
                    EstimatedArrivalDate = DateTime.ParseExact(container.EstimatedArrivalDate, "yyyy-MM-dd", null).ToString("d-MMM", System.Globalization.CultureInfo.InvariantCulture);
                }
                // Header texts go into column B and nearby cells in rows 1 and 4 of the sheet. The
                // carrier label puts ShipCompanyName in parentheses after a fixed name.
                sheet2.Cells[0, 1].PutValue("BL: " + container.LadingNo);
                sheet2.Cells[3, 1].PutValue("Packing date: " + LoadingDate);
                sheet2.Cells[3, 2].PutValue("CTN NO.: " + container.InsideNO);
                sheet2.Cells[3, 3].PutValue("ETA: " + EstimatedArrivalDate);
                sheet2.Cells[3, 4].PutValue("BY ZIM(" + container.ShipCompanyName + ")");


                // Data starts at A6 (row index 5), which matches sheet2StartRow below.
                sheet2.Cells.ImportDataTable(sheetTable, false, "A6");

                // 合并A列、B列中内容相同的连续单元格
                int sheet2StartRow = 5;
                // sheet2EndRow is exclusive and takes in the TOTAL row, because Rows.Count counts
                // it.
                int sheet2EndRow = sheet2StartRow + sheetTable.Rows.Count;
                // Example for column A, with values X, X, Y and an empty TOTAL row starting at row
                // index 5: indexes 5-6 merge and index 6 is blanked, while Y and the TOTAL row are
                // runs of one and stay unmerged.
                foreach (int mergeCol in new int[] { 0, 1 })
                {
                    int groupStart = sheet2StartRow;
                    // Each column is grouped on its own values alone, so equal CustomerNumber
                    // values in B can merge across rows whose SalerName in A differs.
                    string groupValue = sheet2.Cells[groupStart, mergeCol].StringValue;
                    for (int rowIdx = sheet2StartRow + 1; rowIdx < sheet2EndRow; rowIdx++)
                    {
                        string cellValue = sheet2.Cells[rowIdx, mergeCol].StringValue;
                        if (cellValue != groupValue)
                        {
                            // A run ends at the first differing row; groupCount is its length, and
                            // only runs longer than one are merged.
                            int groupCount = rowIdx - groupStart;
                            if (groupCount > 1)
                            {
                                sheet2.Cells.Merge(groupStart, mergeCol, groupCount, 1);
                                for (int r = groupStart + 1; r < rowIdx; r++)
                                    sheet2.Cells[r, mergeCol].PutValue(string.Empty);
                            }
                            groupStart = rowIdx;
                            groupValue = cellValue;
                        }
                    }
                    // The last run has no differing row after it, so it is closed here against
                    // sheet2EndRow.
                    int lastCount = sheet2EndRow - groupStart;
                    if (lastCount > 1)
                    {
                        sheet2.Cells.Merge(groupStart, mergeCol, lastCount, 1);
                        for (int r = groupStart + 1; r < sheet2EndRow; r++)
                            sheet2.Cells[r, mergeCol].PutValue(string.Empty);
                    }
                }


                // 边框样式
                styleIndex = wkbook.Styles.Add();
                // This is the same border style as sheet 1, applied from row index 5 over every
                // summary row including TOTAL.
                sty = wkbook.Styles[styleIndex];
                sty.HorizontalAlignment = Aspose.Cells.TextAlignmentType.Center;
                sty.Borders[Aspose.Cells.BorderType.TopBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                sty.Borders[Aspose.Cells.BorderType.TopBorder].Color = System.Drawing.Color.Black;
                sty.Borders[Aspose.Cells.BorderType.BottomBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                sty.Borders[Aspose.Cells.BorderType.BottomBorder].Color = System.Drawing.Color.Black;
                sty.Borders[Aspose.Cells.BorderType.LeftBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                sty.Borders[Aspose.Cells.BorderType.LeftBorder].Color = System.Drawing.Color.Black;
                sty.Borders[Aspose.Cells.BorderType.RightBorder].LineStyle = Aspose.Cells.CellBorderType.Thin;
                sty.Borders[Aspose.Cells.BorderType.RightBorder].Color = System.Drawing.Color.Black;
                count = sheetTable.Rows.Count;
                var num = sheetTable.Columns.Count;
                sheet2.Cells.CreateRange(5, 0, count, num).ApplyStyle(sty, new StyleFlag() { All = true });

                // The file is saved under ExportPath with its extension replaced by .xlsx, and
                // Aspose.Cells picks the output format from that extension. Example: a path ending
                // in .xls is saved and returned ending in .xlsx.
                var workbookName = Path.GetFileName(ExportPath);
                var ext = Path.GetExtension(ExportPath);
                MakeFilePath = ExportPath.Replace(ext, ".xlsx");
                wkbook.Save(MakeFilePath);
            }
            catch (Exception ex)
            {
                // Nothing is handled here; the exception reaches the caller and no path is
                // returned.
                throw ex;
            }
            return MakeFilePath;
        }

        /// <summary>
        /// 交接清单
        /// </summary>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="wayBillVolumeModels"></param>
        /// <returns></returns>
        public static string PrintHandoverList(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerHandoverListModel> wayBillVolumeModels)
        {
            String MakeFilePath = "";
            try
            {
                Workbook wkbook = new Workbook(TemplatePath);
                Worksheet wksheet = wkbook.Worksheets[0];

                // Each model becomes one sheet row in template column order from column A; no
                // totals row is added.
                DataTable table = new DataTable();
                table.Columns.Add("Marks", typeof(string));
                table.Columns.Add("WayBillId", typeof(string));
                table.Columns.Add("GoodsName", typeof(string));
                table.Columns.Add("Seq", typeof(string));
                table.Columns.Add("Weight", typeof(string));
                table.Columns.Add("Length", typeof(string));
                table.Columns.Add("Width", typeof(string));
                table.Columns.Add("Height", typeof(string));
                table.Columns.Add("QTY", typeof(string));
                table.Columns.Add("Volume", typeof(string));
                table.Columns.Add("TotalWeight", typeof(string));
                table.Columns.Add("CreateDate", typeof(string));
                table.Columns.Add("PCS", typeof(string));
                table.Columns.Add("TotalPcs", typeof(string));
                int Packages = 1;
                int ContainerQTY = 0;
                decimal ContainerVolume = 0, ContainerWeight = 0;
                if (wayBillVolumeModels != null && wayBillVolumeModels.Count > 0)
                {
                    for (int i = 0; i < wayBillVolumeModels.Count; i++)
                    {
                        DataRow row = table.NewRow();
                        row["Marks"] = wayBillVolumeModels[i].Marks;
                        row["GoodsName"] = wayBillVolumeModels[i].GoodsName;
                        row["WayBillId"] = wayBillVolumeModels[i].WayBillId;
                        row["Seq"] = wayBillVolumeModels[i].Seq;
                        row["CreateDate"] = wayBillVolumeModels[i].CreateDate;
                        row["PCS"] = wayBillVolumeModels[i].PCS;
                        row["QTY"] = wayBillVolumeModels[i].QTY;

                        // Measurements print with at most two decimals (volume with three) and no
                        // trailing zeros, so 1.50 gives 1.5 and 2.00 gives 2. A missing value
                        // leaves the cell empty.
                        row["Weight"] = wayBillVolumeModels[i].Weight.HasValue ? string.Format("{0:0.##}", wayBillVolumeModels[i].Weight) : "";
                        row["Volume"] = wayBillVolumeModels[i].Volume.HasValue ? string.Format("{0:0.###}", wayBillVolumeModels[i].Volume) : "";
                        row["Length"] = wayBillVolumeModels[i].Length.HasValue ? string.Format("{0:0.##}", wayBillVolumeModels[i].Length) : "";
                        row["Width"] = wayBillVolumeModels[i].Width.HasValue ? string.Format("{0:0.##}", wayBillVolumeModels[i].Width) : "";
                        row["Height"] = wayBillVolumeModels[i].Height.HasValue ? string.Format("{0:0.##}", wayBillVolumeModels[i].Height) : "";
                        // When IsFullVolume is the string "1", TotalPcs and TotalWeight copy PCS
                        // and Weight unchanged. Any other value, null included, multiplies them by
                        // QTY. Example: PCS 2, QTY 3 and Weight 1.5 give TotalPcs 6 and
                        // TotalWeight 4.5.
                        if (wayBillVolumeModels[i].IsFullVolume == "1")
                        {
                            row["TotalPcs"] = wayBillVolumeModels[i].PCS;
                            row["TotalWeight"] = row["Weight"];
                        }
                        else
                        {
                            row["TotalPcs"] = wayBillVolumeModels[i].PCS * wayBillVolumeModels[i].QTY;
                            // If Weight or QTY is null the product is null, Convert.ToDecimal
                            // turns that into 0, and the cell shows "0".
                            row["TotalWeight"] = Convert.ToDecimal(wayBillVolumeModels[i].Weight * wayBillVolumeModels[i].QTY).ToString("0.##");
                        }

                        table.Rows.Add(row);

                    }
                }
                Packages = wayBillVolumeModels.Count;
                // Data starts at A2, below the template's header row.
                wksheet.Cells.ImportDataTable(table, false, "A2");

                String workbookName = Path.GetFileName(ExportPath);
                var ext = Path.GetExtension(ExportPath);
                MakeFilePath = ExportPath.Replace(ext, ".xlsx");
                wkbook.Save(MakeFilePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return MakeFilePath;
        }

        /// <summary>
        /// 装箱单
        /// </summary>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerSendModels"></param>
        /// <returns></returns>
        public static string PrintUnloadingList_LUTE(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            string MakeFilePath = "";
            try
            {
                Workbook wkbook = new Workbook(TemplatePath);
                Worksheet wksheet = wkbook.Worksheets[0];

                // Cell B1 holds only the container's InsideNO.
                string title = containerSendModels.InsideNO;
                wksheet.Cells[0, 1].PutValue(title);

                int dif = 0;
                // Columns fill A to J in this order. The totals row below depends on QTY being
                // index 3 and Volume index 5.
                DataTable table = new DataTable();
                table.Columns.Add("No", typeof(string));
                table.Columns.Add("CustomerName", typeof(string));
                table.Columns.Add("Ztc", typeof(string));
                table.Columns.Add("QTY", typeof(string));
                table.Columns.Add("GoodNames", typeof(string));
                table.Columns.Add("Volume", typeof(string));
                table.Columns.Add("FREIGHT", typeof(string));
                table.Columns.Add("CLEARING", typeof(string));
                table.Columns.Add("Tel", typeof(string));
                table.Columns.Add("Remarks", typeof(string));

                // An empty collection produces neither data rows nor a totals row.
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    decimal qty = 0;
                    decimal volume = 0;
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow row = table.NewRow();
                        // DataTable name lookup falls back to a case-insensitive match, so "NO"
                        // resolves to the No column; No counts from 1.
                        row["NO"] = i + 1;
                        row["CustomerName"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        row["Ztc"] = containerSendModels.SendWayBillCollection[i].LuTeStockName;
                        row["QTY"] = containerSendModels.SendWayBillCollection[i].QTY;
                        row["GoodNames"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        row["Volume"] = containerSendModels.SendWayBillCollection[i].Volume;
                        row["FREIGHT"] = containerSendModels.SendWayBillCollection[i].YDAmount.ToString();
                        row["CLEARING"] = containerSendModels.SendWayBillCollection[i].QGAmount.ToString();
                        row["Tel"] = containerSendModels.SendWayBillCollection[i].Tel;
                        row["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;

                        // Totals are summed from the values just stored in the row, read back
                        // through Transformation.ToDecimal.
                        qty += MIROVIA.Services.LY.DAL.ToolClass.Transformation.ToDecimal(row["QTY"]);
                        volume += MIROVIA.Services.LY.DAL.ToolClass.Transformation.ToDecimal(row["Volume"]);

                        table.Rows.Add(row);
                    }

                    // The totals row is placed by array position: qty under QTY, volume under
                    // Volume, and every other cell blank.
                    table.Rows.Add(new object[] { "", "", "", qty, "", volume, "", "", "", "" });
                }
                // Data starts at A3, leaving rows 1 and 2 to the title and the template.
                wksheet.Cells.ImportDataTable(table, false, "A3");

                String workbookName = Path.GetFileName(ExportPath);
                var ext = Path.GetExtension(ExportPath);
                MakeFilePath = ExportPath.Replace(ext, ".xlsx");
                wkbook.Save(MakeFilePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return MakeFilePath;
        }

        /// <summary>
        /// 其他
        /// </summary>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerSendModels"></param>
        /// <returns></returns>
        public static string PrintUnloadingList(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            String MakeFilePath = "";
            try
            {
                Workbook wkbook = new Workbook(TemplatePath);
                Worksheet wksheet = wkbook.Worksheets[0];

                // The title defaults to InsideNO. Two LoginCompany values get a longer title that
                // combines container numbers with either the loading date or the ETA.
                string title = containerSendModels.InsideNO;
                if(userSession !=null &&  userSession.LoginCompany == "闽菲")
                {
                    title = "No:" + containerSendModels.InsideNO + "    " + containerSendModels.LoadingDate + "装柜" + "    柜号：" + containerSendModels.ExternalNO + "    封号：" + containerSendModels.TitleNO;
                }
                else if (userSession != null && userSession.LoginCompany == "Exteam")
                {
                    title = "No:" + containerSendModels.InsideNO + "   柜号：" + containerSendModels.ExternalNO + "    ETA：" + containerSendModels.EstimatedArrivalDate;
                }

                // The title cell is merged across B1:E1, so the text spans four columns.
                wksheet.Cells.Merge(0, 1, 1, 4);
                wksheet.Cells[0, 1].PutValue(title);
                // dif becomes 1 when the extra Number column is inserted at B. That shifts every
                // later field one column right, the totals written at the end included.
                int dif = 0;
                DataTable table = new DataTable();
                table.Columns.Add("No", typeof(string));
                // Number is added for a fixed set of LoginCompany values, and the row loop checks
                // its own set before writing it. A value added to one check must be added to the
                // other, because writing to a column that was never added throws.
                if (userSession != null && (userSession.LoginCompany == "扬城" || userSession.LoginCompany == "菲立扬" || userSession.LoginCompany == "顺意达" || userSession.LoginCompany == "菲立扬" || userSession.LoginCompany == "顺意达" || userSession.LoginCompany == "正欣" || userSession.LoginCompany == "三达"))
                {
                    table.Columns.Add("Number", typeof(string));
                    dif = 1;
                }
                table.Columns.Add("ShippingMarksNumber", typeof(string));
                table.Columns.Add("QTY", typeof(string));
                table.Columns.Add("Volume", typeof(string));
                // Which optional columns exist depends on LoginCompany, so the column each field
                // lands in depends on which of these blocks ran.
                if (userSession.LoginCompany == "蓝翼" || userSession.LoginCompany =="正奇专线")
                {
                    //增加实点
                    table.Columns.Add("RealityQTY", typeof(string));
                }
                // Weight is added for two companies, and both reach the row branch below that
                // fills it.
                if (userSession.LoginCompany == "Exteam"|| userSession.LoginCompany =="铭速")
                {
                    //增加重量
                    table.Columns.Add("Weight", typeof(string));
                }
                
                // For this company the contact columns come before IsDamaged and Remarks. For
                // SellList companies they come after those two, in a different order.
                if (userSession.LoginCompany == "Exteam")
                {
                    table.Columns.Add("City", typeof(string));
                    table.Columns.Add("Address", typeof(string));
                    table.Columns.Add("Tel", typeof(string));
                    table.Columns.Add("PostCode", typeof(string));
                    table.Columns.Add("Consignees", typeof(string));
                }
                table.Columns.Add("IsDamaged", typeof(string));
                table.Columns.Add("Remarks", typeof(string));

                // SellList membership is tested by substring search in this comma-separated
                // string, not by exact match on an entry.
                string SellList = "闽菲,威达,铭速";
                if (userSession != null && SellList.LastIndexOf(userSession.LoginCompany) > -1)
                {

                    table.Columns.Add("Consignees", typeof(string));
                    table.Columns.Add("Tel", typeof(string));
                    table.Columns.Add("Address", typeof(string));
                    table.Columns.Add("PostCode", typeof(string));

                }

                // RowIndex is 1 while rows are numbered, so No runs from 1; afterwards it is
                // reused as the row count.
                int RowIndex = 1;
                int ShippingMarksCount = 0;
                decimal VolumeCount = 0;
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow row = table.NewRow();
                        row["NO"] = i + RowIndex;
                        if (userSession != null && (userSession.LoginCompany == "扬城" || userSession.LoginCompany == "菲立扬" || userSession.LoginCompany == "顺意达" || userSession.LoginCompany == "正欣" || userSession.LoginCompany == "三达"))
                        {
                            row["Number"] = containerSendModels.SendWayBillCollection[i].Number;
                        }
                        row["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        row["QTY"] = containerSendModels.SendWayBillCollection[i].QTY;
                        row["Volume"] = containerSendModels.SendWayBillCollection[i].Volume;
                        // For one company, Remarks is always left empty.
                        if (userSession != null && userSession.LoginCompany == "正欣")
                        {
                            row["Remarks"] = "";
                        }
                        else
                            row["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;

                        // Contact fields are filled for SellList companies and for the company
                        // with its own contact columns. Weight and City are set only where those
                        // columns were added.
                        if (userSession != null && (SellList.LastIndexOf(userSession.LoginCompany) > -1 || userSession.LoginCompany == "Exteam"))
                        {
                            row["Consignees"] = containerSendModels.SendWayBillCollection[i].Consignees;
                            row["Tel"] = containerSendModels.SendWayBillCollection[i].Tel;
                            row["Address"] = containerSendModels.SendWayBillCollection[i].Address;
                            row["PostCode"] = containerSendModels.SendWayBillCollection[i].Postcode;
                            if (userSession.LoginCompany == "Exteam")
                            {
                                row["Weight"] = containerSendModels.SendWayBillCollection[i].Weight;//重量
                                row["City"] = containerSendModels.SendWayBillCollection[i].City;//城市
                            }
                            if (userSession.LoginCompany ==  "铭速")
                            {
                                row["Weight"] = containerSendModels.SendWayBillCollection[i].Weight;//重量
                            }
                        }

                        // A missing QTY or Volume adds 0, because Convert returns zero for a null
                        // value.
                        ShippingMarksCount += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        VolumeCount += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        table.Rows.Add(row);
                    }
                }
                RowIndex = containerSendModels.SendWayBillCollection.Count;
                wksheet.Cells.ImportDataTable(table, false, "A3");

                // With N data rows imported from A3, data fills row indexes 2 to N + 1 and the
                // totals go to index 3 + N, leaving index N + 2 blank. Example: N = 4 gives data
                // rows 2-5 and totals row 7, with the QTY total in column 2 + dif.
                wksheet.Cells[3 + RowIndex, 2 + dif].PutValue(ShippingMarksCount);
                wksheet.Cells[3 + RowIndex, 3 + dif].PutValue(VolumeCount);

                String workbookName = Path.GetFileName(ExportPath);
                var ext = Path.GetExtension(ExportPath);
                MakeFilePath = ExportPath.Replace(ext, ".xlsx");
                wkbook.Save(MakeFilePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return MakeFilePath;
        }


        /// <summary>
        /// 装箱单
        /// </summary>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerSendModels"></param>
        /// <returns></returns>
        public static string PrintUnloadingList_ZT(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            String MakeFilePath = "";
            try
            {
                Workbook wkbook = new Workbook(TemplatePath);
                Worksheet wksheet = wkbook.Worksheets[0];

                // An empty EstimatedArrivalDate drops the arrival phrase from the A1 heading,
                // which otherwise follows the loading date.
                var arrivalText = containerSendModels.EstimatedArrivalDate == "" ? "" : "预计" + containerSendModels.EstimatedArrivalDate + "到港";
                wksheet.Cells[0, 0].PutValue(containerSendModels.LoadingDate + "卸柜单， " + arrivalText);
                // Container and seal numbers go to F2, and InsideNO goes to G2.
                wksheet.Cells[1, 5].PutValue("柜号:" + containerSendModels.ExternalNO + "  封条:" + containerSendModels.TitleNO);
                wksheet.Cells[1, 6].PutValue(containerSendModels.InsideNO);


                // Typed int and decimal columns keep quantities and measures numeric in the sheet,
                // unlike the string columns in the other lists.
                DataTable table = new DataTable();
                table.Columns.Add("Marks", typeof(string));

                table.Columns.Add("QTY", typeof(int));

                table.Columns.Add("GoodsName", typeof(string));

                table.Columns.Add("Volume", typeof(decimal));

                table.Columns.Add("Weight", typeof(decimal));

                table.Columns.Add("Address", typeof(string));

                int RowIndex = 1;
                int ShippingMarksCount = 0;
                decimal VolumeCount = 0;
                decimal WeightCount = 0;
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow row = table.NewRow();
                        row["Marks"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        // A missing QTY, Volume or Weight is stored as 0, so the typed columns
                        // always receive a value.
                        row["QTY"] = containerSendModels.SendWayBillCollection[i].QTY.HasValue ? Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY) : 0;
                        row["GoodsName"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        row["Volume"] = containerSendModels.SendWayBillCollection[i].Volume.HasValue ? Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume) : 0.00M;
                        row["Weight"] = containerSendModels.SendWayBillCollection[i].Weight.HasValue ? Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight) : 0.00M;
                        //Consignees;收货客户
                        //Tel; //联系电话
                        //Address; 详细地址
                        //Postcode; 邮编
                        StringBuilder str = new StringBuilder();
                        // Non-empty contact parts are joined with " , " into one Address cell, in
                        // the order consignee, phone, address, postcode.
                        if (containerSendModels.SendWayBillCollection[i].Consignees != "")
                        {
                            str.Append(containerSendModels.SendWayBillCollection[i].Consignees);
                        }
                        if (containerSendModels.SendWayBillCollection[i].Tel != "")
                        {
                            str.Append(" , " + containerSendModels.SendWayBillCollection[i].Tel);
                        }
                        if (containerSendModels.SendWayBillCollection[i].Address != "")
                        {
                            str.Append(" , " + containerSendModels.SendWayBillCollection[i].Address);
                        }
                        if (containerSendModels.SendWayBillCollection[i].Postcode != "")
                        {
                            str.Append(" , " + containerSendModels.SendWayBillCollection[i].Postcode);
                        }
                        row["Address"] = str.ToString();

                        string SerialNumberStr = containerSendModels.SendWayBillCollection[i].SerialNumber.ToString().Split('.')[0];
                        SerialNumberStr = SerialNumberStr.Length < 2 ? "0" + SerialNumberStr : SerialNumberStr;


                        // The same values are summed for the totals row; Convert gives 0 for null.
                        ShippingMarksCount += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        VolumeCount += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        WeightCount += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);
                        table.Rows.Add(row);

                    }
                }
                // Only the number of table rows is logged on every export.
                logger.Info("PrintUnloadingList_ZT rows: " + table.Rows.Count);
                // Data starts at A4 (row index 3), so with N rows the last data row is N + 2 and
                // the totals land directly after it at 3 + N. Columns 1, 3 and 4 are QTY, Volume
                // and Weight. Example: N = 5 gives data rows 3-7 and totals row 8.
                RowIndex = containerSendModels.SendWayBillCollection.Count;
                wksheet.Cells.ImportDataTable(table, false, "A4");
                wksheet.Cells[3 + RowIndex, 1].PutValue(ShippingMarksCount);
                wksheet.Cells[3 + RowIndex, 3].PutValue(VolumeCount);
                wksheet.Cells[3 + RowIndex, 4].PutValue(WeightCount);

                // The file is saved under ExportPath with its extension replaced by .xlsx, and
                // that path is returned.
                String workbookName = Path.GetFileName(ExportPath);
                var ext = Path.GetExtension(ExportPath);
                MakeFilePath = ExportPath.Replace(ext, ".xlsx");
                wkbook.Save(MakeFilePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return MakeFilePath;
        }
    }
}
