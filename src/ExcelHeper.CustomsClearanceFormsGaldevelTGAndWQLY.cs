/*
 * Builds customs clearance spreadsheets for a container load by filling an Aspose.Cells template
 * with one row per box taken from each waybill's volume records. Each export follows the same
 * sequence: collect rows and totals in a DataTable, import it at A2, style the imported rows, add
 * a large merged banner with the vehicle and container details, then place downloaded cabinet
 * photos below it. Finally it saves under a timestamped name in the export directory and returns
 * only that name. The Thailand form merges the per-entry volume cells and sums them with a
 * formula. The land-transport form computes volume from box dimensions and adds a highlighted
 * subtotal row after each waybill.
 */
using Aspose.Cells;
using Aspose.Cells.Drawing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// 清关单导出 -泰国柜子
        /// </summary>
        public static string CustomsClearanceForm_GALDEVEL_TG(System.Collections.Generic.List<ContainerSendWayBillModel> WayBillModel, List<CabinetPhotoModel> cabinetPhotos)
        {
            // The template and the output both live under the configured export root, so the
            // template folder and the export folder must sit beneath the same directory.
            string filepath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
            string exportPath = System.IO.Path.Combine(filepath, ExportFilePath.ExportPath);
            string templatePath = System.IO.Path.Combine(filepath, "Template\\顺意达清关单模板(泰国).xlsx");
            // The export directory is cleaned before any file is written, so the temp photos and
            // the workbook created later in this call are not touched by it.
            FileHelper.DeleteSpecialDirectoryData(exportPath, 5);
            Workbook workbook = new Workbook(templatePath);
            Worksheet sheet1 = workbook.Worksheets[0];
            // ImportDataTable writes columns by position, so the order of these Add calls fixes
            // the sheet layout as A through J. UnitVolume is the eighth column (H), and both the
            // merge at column index 7 and the SUM formula depend on that.
            DataTable outStorage = new DataTable();
            outStorage.Columns.Add("Number", typeof(string));
            outStorage.Columns.Add("Marks", typeof(string));
            outStorage.Columns.Add("Barcode", typeof(string));
            outStorage.Columns.Add("GoodsName", typeof(string));
            outStorage.Columns.Add("PCS", typeof(string));
            outStorage.Columns.Add("Quantity", typeof(string));
            outStorage.Columns.Add("UnitWeight", typeof(decimal));
            outStorage.Columns.Add("UnitVolume", typeof(decimal));
            outStorage.Columns.Add("ExpressNos", typeof(string));
            outStorage.Columns.Add("Remarks", typeof(string));
            int totalQty = 0;
            decimal TotalWeight = 0;
            decimal TotalVolume = 0;
            // The first pass only accumulates totals and skips waybills whose volume collection is
            // null or empty.
            foreach (var item in WayBillModel)
            {
                var listVolume = item.WayBillVolumeCollection;
                if (listVolume == null || !listVolume.Any()) continue;
                // 计算每个运单的数量、重量、体积
                var volumeTotalQty = listVolume.Sum(v => v.QTY) ?? 0;
                // Recorded Weight values win whenever at least one entry has one, and missing ones
                // count as 0. Otherwise each entry contributes UnitWeight × QTY, for example 2.5 ×
                // 4 = 10.
                var volumeTotalWeight = listVolume.Any(v => v.Weight.HasValue) ? listVolume.Sum(v => v.Weight.GetValueOrDefault()) :
                                       listVolume.Sum(v => v.UnitWeight.GetValueOrDefault() * (decimal)v.QTY.GetValueOrDefault());
                // Per entry, TVolume is preferred and Volume is the fallback.
                var volumeTotalVolume = listVolume.Sum(v => v.TVolume ?? v.Volume) ?? 0;

                totalQty += volumeTotalQty;
                TotalWeight += volumeTotalWeight;
                TotalVolume += volumeTotalVolume;
            }
            // 记录需要合并的范围（H列）
            List<Tuple<int, int>> rowsToMerge = new List<Tuple<int, int>>();
            // The second pass expands every volume entry into one sheet row per box.
            foreach (var item in WayBillModel)
            {
                // The suffix is reset per waybill but continues across its volume entries. Entries
                // with QTY 2 and 3 yield barcodes Number-1 through Number-5.
                int barcodeSuffix = 1;
                if (item.WayBillVolumeCollection == null) continue;
                // 处理箱子体积表的导出 
                foreach (var vol in item.WayBillVolumeCollection)
                {
                    int startRow = outStorage.Rows.Count;
                    // A null QTY makes the comparison false, so such an entry adds no rows.
                    for (int j = 0; j < vol.QTY; j++)
                    {
                        DataRow drSend = outStorage.NewRow(); // 创建新行
                        // 只有第一行写入运单编号
                        if (j == 0 && barcodeSuffix == 1)
                        {
                            // barcodeSuffix is already above 1 after the waybill's first row, so
                            // Number and ExpressNos appear only once per waybill, not once per
                            // volume entry.
                            drSend["Number"] = item.Number;
                            drSend["ExpressNos"] = item.ExpressNos;
                        }
                        drSend["Marks"] = item.Marks;
                        drSend["Barcode"] = item.Number.Trim() + "-" + (barcodeSuffix++).ToString();
                        drSend["GoodsName"] = vol.GoodsName;
                        drSend["PCS"] = vol.PCS;
                        drSend["Quantity"] = 1;
                        drSend["UnitWeight"] = vol.UnitWeight;
                        drSend["UnitVolume"] = vol.Volume;
                        drSend["Remarks"] = vol.Remarks;

                        outStorage.Rows.Add(drSend); // 将行添加到表中
                    }
                    // startRow is a DataTable index. Only runs of two or more rows need a merge.
                    int rowsAdded = outStorage.Rows.Count - startRow;
                    if (rowsAdded > 1)
                    {
                        rowsToMerge.Add(new Tuple<int, int>(startRow, rowsAdded));
                    }
                }
            }
            //合计行
            DataRow drNum0 = outStorage.NewRow();
            // The total row fills only Quantity and UnitWeight. Its H cell receives a SUM formula
            // after import.
            drNum0["Quantity"] = totalQty.ToString() + "件";
            drNum0["UnitWeight"] = TotalWeight;
            outStorage.Rows.Add(drNum0);
            // 将outStorage中的数据导入到sheet1中
            sheet1.Cells.ImportDataTable(outStorage, false, "A2");
            //将体积总计的公式写入
            int lastRow0 = outStorage.Rows.Count + 1; // 考虑到合计行
            // The data starts at row 2 with no header row, so Rows.Count + 1 is the 1-based Excel
            // row of the total row. With 3 box rows plus the total, the total is in row 5 and H5 =
            // SUM(H2:H4).
            sheet1.Cells[string.Format("H{0}", lastRow0)].Formula = string.Format("=SUM(H2:H{0})", lastRow0 - 1);
            //再给表格添前加框线
            int lastRow = outStorage.Rows.Count + 1; // 数据表的最后一行
            int lastColumn = outStorage.Columns.Count - 1; // 数据表的最后一列
            // Thin black borders go on columns A–J for 0-based sheet rows 1 through Rows.Count +
            // 1.
            for (int i = 1; i <= lastRow; i++)
            {
                for (int j = 0; j <= lastColumn; j++)
                {
                    Cell cell = sheet1.Cells[i, j];
                    Style style = cell.GetStyle();
                    style.SetBorder(BorderType.TopBorder, CellBorderType.Thin, Color.Black);
                    style.SetBorder(BorderType.BottomBorder, CellBorderType.Thin, Color.Black);
                    style.SetBorder(BorderType.LeftBorder, CellBorderType.Thin, Color.Black);
                    style.SetBorder(BorderType.RightBorder, CellBorderType.Thin, Color.Black);
                    cell.SetStyle(style);
                }
            }
            //把那些需要合并的行的H列合并成一个单元格
            foreach (var mergeRange in rowsToMerge)
            {
                // Adding 1 converts the table index to a 0-based sheet row, because table row 0
                // lands in sheet row index 1 (A2). Each merge spans that entry's box rows in
                // column H, so its volume shows once.
                int rowIndex = mergeRange.Item1 + 1; // 根据之前记录的起始行和添加的行数进行合并
                sheet1.Cells.Merge(rowIndex, 7, mergeRange.Item2, 1);
            }
            // 计算数量TOTAL的起始行
            int totalRowStart = lastRow0 + 2; // 在当前用途表部分后加两行
            // totalRowStart is used as a 0-based index while lastRow0 is 1-based. The banner
            // therefore starts three rows below the total row, leaving two empty rows, and spans 9
            // rows over columns A–S.
            int totalRowEnd = totalRowStart + 8; // 总共占用9行

            // 合并A到S列，从合计开始的9行
            sheet1.Cells.Merge(totalRowStart, 0, totalRowEnd - totalRowStart + 1, 19);
            // Only the top-left cell of a merged range holds a value and a style, so formatting
            // and text go there.
            var cell1 = sheet1.Cells[totalRowStart, 0];
            // 设置字体大小为70和颜色为红色
            Style style1 = cell1.GetStyle();
            style1.Font.Size = 70;
            style1.Font.Color = Color.Red;
            // 设置文本对齐方式为居中
            style1.HorizontalAlignment = TextAlignmentType.Center;
            style1.VerticalAlignment = TextAlignmentType.Center;
            // 设置文本换行
            style1.IsTextWrapped = true;
            // 将样式应用于单元格 
            cell1.SetStyle(style1);
            // 拼接车牌、柜号和封门信息
            if (WayBillModel.Count > 0)
            {
                // Vehicle plate, container number and seal come from the first waybill only. With
                // an empty list the banner stays blank.
                cell1.PutValue("车牌：" + WayBillModel[0].LicensePlate + Environment.NewLine +
                               "柜号：" + WayBillModel[0].InsideNO + " " + "封门：" + WayBillModel[0].TitleNO);
            }

            // The name carries a seconds-resolution timestamp followed by the fixed suffix.
            string postf = DateTime.Now.ToString("yyyyMMddHHmmss");

            string fileName = postf + "清关单.xlsx";
            string fileFullName = System.IO.Path.Combine(exportPath, fileName);
            // Photos start on the first row after the banner.
            int lastDataRow = totalRowEnd + 1; // 获取照片存放区域起始行数
            int photosPerPage = 4; // 每页照片数量
            int verticalSpacing = 8; // 每张照片垂直间距
            int colOne = 0; // 列数参数

            // Cell spacing is 3 columns for indexes 0–2 and 5 columns from index 3 on, with 4
            // photos per band of 8 rows. For example, i = 0, 1, 2 go to columns 0, 3, 6, i = 3
            // goes to column 15, and i = 4 to 7 drop 8 rows to columns 0, 5, 10, 15.
            for (int i = 0; i < cabinetPhotos.Count; i++)
            {
                // 决定放置图片的列数
                var colCur = i > 2 ? 5 : 3;
                var man = cabinetPhotos[i];//要显示的图片

                // A skipped photo still uses its index, so its slot stays empty rather than
                // shifting later photos.
                if (man == null || string.IsNullOrEmpty(man.ImageUri))
                    continue;

                // 计算图片的单元格位置
                int row = lastDataRow + (i / photosPerPage) * verticalSpacing;
                int col = colOne + (i % photosPerPage) * colCur;

                string objectFile = man.ImageUri;// 要下载的OSS文件的完整路径
                string localFilePath = System.IO.Path.GetFileName(objectFile);// 获取文件名
                string localFileTempPath = System.IO.Path.Combine(exportPath, Guid.NewGuid().ToString() + ".jpg");
                // Only the last path segment of ImageUri is passed as the object key. The download
                // goes to a uniquely named temp .jpg in the export directory, and a failed
                // download leaves the slot empty.
                var isSuccess = OSSHelper.GetObject(localFilePath, localFileTempPath);
                if (!isSuccess) continue;

                int imageSerialNo = sheet1.Pictures.Add(row, col, localFileTempPath);
                var currPicture = sheet1.Pictures[imageSerialNo];
                // FreeFloating keeps the picture from moving or resizing when cells change. The
                // 0.2 cm offsets inset it from the anchor cell's corner.
                currPicture.Placement = PlacementType.FreeFloating; // 设置图片位置不受影响而移动
                currPicture.Height = 700;
                currPicture.Width = 360;
                currPicture.LeftCM = 0.2;
                currPicture.TopCM = 0.2;
                sheet1.Cells[row, col].PutValue("");

                // The temp file is removed once the picture has been added, so downloads do not
                // pile up in the export directory.
                if (File.Exists(localFileTempPath)) File.Delete(localFileTempPath);
            }
            workbook.Save(fileFullName);
            // The return value is the bare file name, not fileFullName.
            return fileName;
        }


        /// <summary>
        /// 陆运装柜清关单导出
        /// </summary>
        public static string CustomsClearanceForm_WQLY(List<ContainerSendWayBillModel> WayBillModel, List<MIROVIA.Services.LY.Model.CabinetPhotoModel> cabinetPhotos)
        {
            // The land-transport form uses its own template but the same export root and cleanup
            // as the Thailand form.
            string filepath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
            string exportPath = System.IO.Path.Combine(filepath, ExportFilePath.ExportPath);
            string templatePath = System.IO.Path.Combine(filepath, "Template\\WQ陆运装柜.xlsx");
            FileHelper.DeleteSpecialDirectoryData(exportPath, 5);
            Workbook workbook = new Workbook(templatePath);
            Worksheet sheet1 = workbook.Worksheets[0];
            // These 19 columns map to A–S in order. Quantity is column H (index 7), which the
            // subtotal detection below reads.
            DataTable outStorage = new DataTable();
            outStorage.Columns.Add("Number", typeof(string));
            outStorage.Columns.Add("StorageDate", typeof(string));
            outStorage.Columns.Add("CustomerNumber", typeof(string));
            outStorage.Columns.Add("Barcode", typeof(string));
            outStorage.Columns.Add("TransportType", typeof(string));
            outStorage.Columns.Add("GoodsName", typeof(string));
            outStorage.Columns.Add("PCS", typeof(string));
            outStorage.Columns.Add("Quantity", typeof(string));
            outStorage.Columns.Add("TotalPCS", typeof(int));
            outStorage.Columns.Add("UnitWeight", typeof(decimal));
            outStorage.Columns.Add("TotalWeight", typeof(string));
            outStorage.Columns.Add("Length", typeof(decimal));
            outStorage.Columns.Add("Width", typeof(decimal));
            outStorage.Columns.Add("Height", typeof(decimal));
            outStorage.Columns.Add("UnitVolume", typeof(decimal));
            outStorage.Columns.Add("TotalVolume", typeof(string));
            outStorage.Columns.Add("QTY", typeof(int));
            outStorage.Columns.Add("ExpressNos", typeof(string));
            outStorage.Columns.Add("Remarks", typeof(string));


            int totalQty = 0;

            decimal TotalWeight = 0;
            decimal TotalVolume = 0;

            // Totals are built alongside the rows here. Each waybill's boxes are followed by a
            // subtotal row, and the grand total is the sum of those subtotals.
            foreach (var item in WayBillModel)
            {
                int barcodeSuffix = 1;
                int itemTotalQty = 0;
                decimal itemTotalWeight = 0m;
                decimal itemTotalVolume = 0m;
                //箱子体积表的导出
                foreach (var vol in item.WayBillVolumeCollection)
                {
                    // Quantity is counted per entry as QTY ?? 0, which matches the number of rows
                    // the inner loop emits, since a null QTY yields no rows.
                    itemTotalQty += vol.QTY ?? 0;

                    //第一张sheet的数据循环导出
                    for (int j = 0; j < vol.QTY; j++)
                    {
                        DataRow drSend = outStorage.NewRow(); // 创建新行

                        // Waybill-level fields, including the fixed land-transport label, appear
                        // only on the waybill's first box row.
                        if (j == 0 && barcodeSuffix == 1)
                        {
                            drSend["Number"] = item.Number;
                            drSend["StorageDate"] = item.StorageDate;
                            drSend["CustomerNumber"] = item.CustomerNumber;
                            drSend["TransportType"] = "陆运";
                            drSend["ExpressNos"] = item.ExpressNos;
                        }


                        //此外生成条形码在箱数维度上使用唯一运输条码号
                        drSend["Barcode"] = item.Number.Trim() + "-" + (barcodeSuffix++).ToString();
                        // Goods name and remarks come from the waybill, while PCS, weight and
                        // dimensions come from the volume entry.
                        drSend["GoodsName"] = item.GoodsName;
                        drSend["PCS"] = vol.PCS;
                        drSend["Quantity"] = 1;
                        drSend["TotalPCS"] = vol.PCS;
                        drSend["UnitWeight"] = vol.UnitWeight;
                        // Each row is one box, so its total weight equals the unit weight. Summing
                        // UnitWeight per row gives the waybill weight.
                        drSend["TotalWeight"] = vol.UnitWeight;
                        itemTotalWeight += vol.UnitWeight.GetValueOrDefault();
                        drSend["Length"] = vol.Length;
                        drSend["Width"] = vol.Width;
                        drSend["Height"] = vol.Height;
                        // Dimensions are divided by 1,000,000 to give the CBM figure shown in the
                        // totals. For example, 50 × 40 × 30 = 60,000, which becomes 0.06. Missing
                        // dimensions count as 0.
                        var TotalVolume2 = ((vol.Length.GetValueOrDefault() * vol.Width.GetValueOrDefault() * vol.Height.GetValueOrDefault()) / 1000000);
                        drSend["UnitVolume"] = Math.Round(TotalVolume2, 3);
                        drSend["TotalVolume"] = Math.Round(TotalVolume2, 3);
                        // The unrounded value is accumulated. Rounding to 3 decimals applies only
                        // to the displayed cells.
                        itemTotalVolume += TotalVolume2;
                        drSend["QTY"] = vol.QTY;
                        drSend["Remarks"] = item.Remarks;

                        outStorage.Rows.Add(drSend); // 将行添加到表中
                    }


                }

                totalQty += itemTotalQty;
                TotalVolume += itemTotalVolume;
                TotalWeight += itemTotalWeight;
                // The subtotal row after each waybill formats weight and volume with "0.###" plus
                // a unit, so 0.18 becomes "0.18CBM" and 12.5 becomes "12.5KG".
                DataRow drNum = outStorage.NewRow();
                drNum["Quantity"] = itemTotalQty.ToString() + "件";
                drNum["TotalWeight"] = itemTotalWeight.ToString("0.###") + "KG";
                drNum["TotalVolume"] = itemTotalVolume.ToString("0.###") + "CBM";
                outStorage.Rows.Add(drNum);


            }

            //合计行
            DataRow drNum0 = outStorage.NewRow();
            // The grand total row is labelled in the CustomerNumber column and carries the same
            // "件" suffix as the subtotals.
            drNum0["CustomerNumber"] = "合计：";
            drNum0["Quantity"] = totalQty.ToString() + "件";
            drNum0["TotalWeight"] = TotalWeight.ToString("0.###") + "KG";
            drNum0["TotalVolume"] = TotalVolume.ToString("0.###") + "CBM";
            outStorage.Rows.Add(drNum0);
            // 将outStorage中的数据导入到sheet1中
            sheet1.Cells.ImportDataTable(outStorage, false, "A2");

            //给小计和合计行设置黄色背景并加框线
            int lastRow = outStorage.Rows.Count + 1; // 数据表的最后一行
            int lastColumn = outStorage.Columns.Count - 1; // 数据表的最后一列
            // Rows 1 to Rows.Count are exactly the imported rows. A row counts as a subtotal or
            // total when its column-H text contains "件", which box rows lack because their
            // Quantity is 1. Any change to that text affects the highlighting.
            for (int i = 1; i < lastRow; i++)
            {
                var f8 = sheet1.Cells[i, 7].Value;
                if (f8 != null && f8.ToString().Contains("件"))
                {
                    for (int j = 0; j <= lastColumn; j++)
                    {
                        Cell cell = sheet1.Cells[i, j];
                        Style style = cell.GetStyle();
                        style.Pattern = BackgroundType.Solid;
                        style.ForegroundColor = Color.Yellow;
                        style.Font.IsBold = true;
                        style.HorizontalAlignment = TextAlignmentType.Center;
                        style.VerticalAlignment = TextAlignmentType.Center;
                        style.SetBorder(BorderType.TopBorder, CellBorderType.Thin, Color.Black);
                        style.SetBorder(BorderType.BottomBorder, CellBorderType.Thin, Color.Black);
                        style.SetBorder(BorderType.LeftBorder, CellBorderType.Thin, Color.Black);
                        style.SetBorder(BorderType.RightBorder, CellBorderType.Thin, Color.Black);
                        cell.SetStyle(style);
                    }
                }

            }
            int totalLastRow1 = outStorage.Rows.Count + 1; // 考虑到合计行
            int totalLastColumn1 = outStorage.Columns.Count - 1; // 数据表的最后一列
            // This pass re-reads each style, so the yellow fill and bold set above are kept while
            // borders are added to every imported cell.
            for (int i = 1; i <= totalLastRow1; i++)
            {
                for (int j = 0; j <= totalLastColumn1; j++)
                {
                    Cell cell = sheet1.Cells[i, j];
                    Style style = cell.GetStyle();
                    style.SetBorder(BorderType.TopBorder, CellBorderType.Thin, Color.Black);
                    style.SetBorder(BorderType.BottomBorder, CellBorderType.Thin, Color.Black);
                    style.SetBorder(BorderType.LeftBorder, CellBorderType.Thin, Color.Black);
                    style.SetBorder(BorderType.RightBorder, CellBorderType.Thin, Color.Black);
                    cell.SetStyle(style);
                }
            }

            // 计算数量TOTAL的起始行
            int totalRowStart = lastRow + 2; // 在当前用途表部分后加两行
            // lastRow equals Rows.Count + 1, the same value as lastRow0 in the Thailand form, so
            // the banner sits at the same offset below the total row.
            int totalRowEnd = totalRowStart + 8; // 总共占用9行

            // 合并A到S列，从合计开始的9行
            sheet1.Cells.Merge(totalRowStart, 0, totalRowEnd - totalRowStart + 1, 19);
            var cell1 = sheet1.Cells[totalRowStart, 0];
            // 设置字体大小为70和颜色为红色
            Style style1 = cell1.GetStyle();
            style1.Font.Size = 70;
            style1.Font.Color = Color.Red;
            // 设置文本对齐方式为居中
            style1.HorizontalAlignment = TextAlignmentType.Center;
            style1.VerticalAlignment = TextAlignmentType.Center;
            // 设置文本换行
            style1.IsTextWrapped = true;
            // 将样式应用于单元格 
            cell1.SetStyle(style1);
            // 拼接车牌、柜号和封门信息
            if (WayBillModel.Count > 0)
            {
                // Only the first waybill supplies the banner text, and an empty list leaves the
                // banner blank.
                cell1.PutValue("车牌：" + WayBillModel[0].LicensePlate + Environment.NewLine +
                               "柜号：" + WayBillModel[0].InsideNO + " " + "封门：" + WayBillModel[0].TitleNO);
            }

            string postf = DateTime.Now.ToString("yyyyMMddHHmmss");
            string fileName = postf + "清关单.xlsx";
            string fileFullName = System.IO.Path.Combine(exportPath, fileName);
            int lastDataRow = totalRowEnd + 1; // 获取最后数据行的索引
            int photosPerPage = 4; // 每页照片数量
            int verticalSpacing = 8; // 每张照片垂直间距
            int colOne = 0; // 列数参数
            // Photo placement, download, skipping and temp-file cleanup work the same as in the
            // Thailand form: 3-column spacing for the first three photos, then 5.
            for (int i = 0; i < cabinetPhotos.Count; i++)
            {
                // 决定放置图片的列数
                var colCur = i > 2 ? 5 : 3;
                var man = cabinetPhotos[i];//要显示的图片

                if (man == null || string.IsNullOrEmpty(man.ImageUri))
                    continue;

                // 计算图片的单元格位置
                int row = lastDataRow + (i / photosPerPage) * verticalSpacing;
                int col = colOne + (i % photosPerPage) * colCur;

                string objectFile = man.ImageUri;// 要下载的OSS文件的完整路径
                string localFilePath = System.IO.Path.GetFileName(objectFile);// 获取文件名
                string localFileTempPath = System.IO.Path.Combine(exportPath, Guid.NewGuid().ToString() + ".jpg");
                var isSuccess = OSSHelper.GetObject(localFilePath, localFileTempPath);
                if (!isSuccess) continue;

                int imageSerialNo = sheet1.Pictures.Add(row, col, localFileTempPath);
                var currPicture = sheet1.Pictures[imageSerialNo];
                currPicture.Placement = PlacementType.FreeFloating; // 设置图片位置不受影响而移动
                currPicture.Height = 700;
                currPicture.Width = 360;
                currPicture.LeftCM = 0.2;
                currPicture.TopCM = 0.2;
                sheet1.Cells[row, col].PutValue("");

                if (File.Exists(localFileTempPath)) File.Delete(localFileTempPath);
            }
            workbook.Save(fileFullName);
            // Only the file name is returned, without the export directory.
            return fileName;
        }
    }
}
