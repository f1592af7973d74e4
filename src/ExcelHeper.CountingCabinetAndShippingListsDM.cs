/*
 * Builds two Excel packing lists from an Aspose.Cells template: one for a loaded container's
 * waybills and one for a shipment's waybills under an air order number. Both methods follow the
 * same path. Waybills are grouped by Number, and each unit of QTY becomes one DataTable row
 * carrying its own size, volume and weight plus the group's totals. A grand-total row is appended,
 * and the table is imported from the third sheet row down. Adjacent rows of one waybill then get
 * their group-total cells merged, the helper column is deleted, and the workbook is saved as .xlsx
 * at the returned path.
 */
using Aspose.Cells;
using BarcodeLib;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Model;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using MIROVIA.Services.LY.DAL;
using Dapper;
using NPOI.Util;

namespace MIROVIA.Services.LY.DAL
{
    #region 装柜管理

    #region 
    public partial class ExcelHeper
    {
        /// <summary>
        /// 打印柜内件清单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerSendModels"></param>
        /// <returns></returns>
        public static string PrintCountingCabinetList_DM(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            // Holds the saved file path, which is set only after the workbook has been written;
            // any failure is rethrown instead of returning this empty value.
            string result = "";
            try
            {
                //打开模板文件
                Aspose.Cells.Workbook wb = new Aspose.Cells.Workbook(TemplatePath);
                // 获取第一个工作表（默认第一个Sheet）
                Aspose.Cells.Worksheet worksheet = wb.Worksheets[0];
                // Row 1 carries the container's InsideNO and TitleNO; the data is written below
                // the template's header rows, starting at row index 2.
                string Remarks = string.Format("内部柜号:{0}    封条号:{1}", containerSendModels.InsideNO, containerSendModels.TitleNO);
                worksheet.Cells["A1"].PutValue(Remarks);
                // Column order fixes the sheet layout: zero-based indexes 9–11 are AllQty,
                // AllVolume and AllWeight, which the merge step addresses by number, and index 14
                // is GroupNumber, which is deleted from the sheet by number, so adding or
                // reordering columns means updating those indexes.
                DataTable dt = new DataTable();
                dt.Columns.Add("Number", typeof(string)); // 件数
                dt.Columns.Add("ShippingMarksNumber", typeof(string)); // 唛码
                dt.Columns.Add("GoodsName", typeof(string)); // 品名
                dt.Columns.Add("Length", typeof(decimal)); // 长cm
                dt.Columns.Add("Width", typeof(decimal)); // 宽cm
                dt.Columns.Add("Height", typeof(decimal)); // 高cm
                dt.Columns.Add("Qty", typeof(decimal)); // 件数
                dt.Columns.Add("Volume", typeof(decimal)); // 体积M³ 单个体积
                dt.Columns.Add("Weight", typeof(decimal)); // 重量
                dt.Columns.Add("AllQty", typeof(decimal)); // 件数
                dt.Columns.Add("AllVolume", typeof(decimal)); // 体积M³
                dt.Columns.Add("AllWeight", typeof(decimal)); // 重量
                dt.Columns.Add("PackagingTypeName", typeof(string)); // 包装
                dt.Columns.Add("Remarks", typeof(string)); // 备注
                dt.Columns.Add("GroupNumber", typeof(string)); // 用于合并相同 Number（仅导出时用，后续移除）
                                                               // 按原运单号分组，保留原 QTY 拆分逻辑


                List<(string Number, decimal TotalQty, decimal TotalVolume, decimal TotalWeight, List<SendWaybillModel> Items)> grouped = containerSendModels.SendWayBillCollection
     .GroupBy(w => w.Number)
     .Select(g => (
         Number: g.Key,
         TotalQty: g.Sum(x => Convert.ToDecimal(x.QTY)),
         TotalVolume: g.Sum(x => Math.Round(Convert.ToDecimal(x.Length) * Convert.ToDecimal(x.Width) * Convert.ToDecimal(x.QTY) * Convert.ToDecimal(x.Height) / 1000000m, 3, MidpointRounding.AwayFromZero)),
         TotalWeight: g.Sum(x => Convert.ToDecimal(x.Weight)),
         Items: g.ToList()
     ))
     .ToList();

                // Per group, TotalVolume sums each item's L×W×H×QTY/1,000,000 (cm³ to m³) rounded
                // to three decimals, so an item of 50×40×30 cm with QTY 2 adds 0.120; TotalWeight
                // sums item.Weight.
                foreach (var group in grouped)
                {
                    // 仅当总数量不为1时,需要从1开始累加子运单号
                     int order = group.TotalQty > 1 ? 1 : 0;
                    // order is declared per group, not per item, so suffixes keep counting across
                    // every item sharing the Number: items with QTY 2 and 1 give Number-1,
                    // Number-2, Number-3, while a group whose TotalQty is 1 or less keeps the bare
                    // Number.
                    foreach (var item in group.Items)
                    {
                        // Volume of one unit, rounded to three decimals by formatting with 0.000
                        // and parsing back; for 50×40×30 cm that is 60000/1000000 = 0.060.
                        decimal perVolume = ToolClass.Transformation.ToDecimal((ToolClass.Transformation.ToDecimal(item.Length) * ToolClass.Transformation.ToDecimal(item.Width) * ToolClass.Transformation.ToDecimal(item.Height) / 1000000m).ToString("0.000"));
                        // One row per unit; a QTY of zero or below adds no rows for that item.
                        for (int i = 0; i < item.QTY; i++)
                        {
                            // 生成带序号的件数（如DM20250422001...-1,DM20250422001...-2）
                            //表示这个是子快递单号，也就是换号的话，就直接打原快递单号，如果不换号的话，那么就需要打子快递单号
                            decimal TotalVolume = ToolClass.Transformation.ToDecimal((group.TotalVolume).ToString("0.000"));
                            // The group totals are repeated on every row of the group, which lets
                            // the total row take one value per group and lets the merge step join
                            // identical cells.
                            decimal TotalWeight = ToolClass.Transformation.ToDecimal((group.TotalWeight).ToString("0.000"));
                            var row = dt.NewRow();
                            row["Number"] = order > 0 ? $"{item.Number}-{order}" : item.Number;
                            row["ShippingMarksNumber"] = (item.ShippingMarksNumber);
                            row["GoodsName"] = item.GoodsName;
                            row["Length"] = ToolClass.Transformation.ToDecimal(item.Length);
                            row["Width"] = ToolClass.Transformation.ToDecimal(item.Width);
                            row["Height"] = ToolClass.Transformation.ToDecimal(item.Height);
                            // Each row stands for one piece, so the sum of Qty over all rows
                            // equals the number of pieces printed.
                            row["Qty"] = 1;
                            row["Volume"] = perVolume;
                            // The per-piece weight comes from UnitWeight, while AllWeight sums the
                            // items' Weight field.
                            row["Weight"] = ToolClass.Transformation.ToDecimal(item.UnitWeight);
                            // AllQty is rounded to a whole number through the 0 format.
                            row["AllQty"] = ToolClass.Transformation.ToDecimal(group.TotalQty.ToString("0"));
                            row["AllVolume"] = TotalVolume;
                            row["AllWeight"] = TotalWeight;
                            row["PackagingTypeName"] = item.PackagingTypeName.ToStr("");
                            row["Remarks"] = item.Remarks.ToStr("");
                            row["GroupNumber"] = item.Number; // 标记同组运单
                            dt.Rows.Add(row);


                            // 有多个一样的条码或者快递单号的时候，也就是子运单号才需要进行拆分
                            // 如果要完全拆分的时候，那就直接 QTY 逐一输出就可以了
                            if (order > 0)
                                order++;
                        }
                    }
                }

                // 3. 计算总合计（重量/体积/件数）
                var totalRow = dt.NewRow();
                // These sums run before totalRow is added, so it does not count itself; Qty,
                // Volume and Weight add up every per-piece row.
                totalRow["Qty"] = dt.AsEnumerable().Sum(s => ToolClass.Transformation.ToDecimal(s["Qty"]));
                totalRow["Volume"] = dt.AsEnumerable().Sum(s => ToolClass.Transformation.ToDecimal(s["Volume"]));
                totalRow["Weight"] = dt.AsEnumerable().Sum(s => ToolClass.Transformation.ToDecimal(s["Weight"]));

                // Every row of a waybill repeats the same AllQty, so summing all rows would
                // multiply it by the piece count: a 3-piece waybill would add 9 instead of 3.
                totalRow["AllQty"] = dt.AsEnumerable()
                    .GroupBy(g => g["GroupNumber"]) // 按同批次运单（原Number）分组
                    .Sum(s => ToolClass.Transformation.ToDecimal(s.First()["AllQty"])); // 取每组第一条的AllQty求和（避免重复）
                totalRow["AllVolume"] = dt.AsEnumerable()
                    .GroupBy(g => g["GroupNumber"])
                    .Sum(s => ToolClass.Transformation.ToDecimal(s.First()["AllVolume"]));
                totalRow["AllWeight"] = dt.AsEnumerable()
                    .GroupBy(g => g["GroupNumber"])
                    .Sum(s => ToolClass.Transformation.ToDecimal(s.First()["AllWeight"]));

                // The total row has no GroupNumber, so in the merge loop it reads as an empty
                // string and ends the last waybill's run instead of joining it.
                dt.Rows.Add(totalRow);

                // 将表格数据插入Excel
                worksheet.Cells.ImportDataTable(dt, false, 2, 0);

                //合并第10列（AllQty）和第11列（AllVolume）和第12列（AllWeight）相邻的相同值的单元格
                string lastValue = "";
                // startRow and endRow are worksheet row indexes, offset by 2 from DataTable rows
                // to match the import position.
                int startRow = 2;
                int endRow = 2;
                // 遍历DataTable的所有行
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string currentValue = dt.Rows[i]["GroupNumber"].ToString();
                    // Each row is compared only with the previous one, so merging relies on a
                    // waybill's rows being contiguous, which the grouped loops produce.
                    if (currentValue != lastValue)
                    {
                        // 如果当前值与上一个值不同，合并前一组单元格
                        if (i > 0 && startRow < endRow)
                        {
                            // Merges the finished run vertically in AllWeight, AllQty and
                            // AllVolume; every cell in the run holds the same value, so keeping
                            // only the top cell's content loses nothing, and single-row runs are
                            // skipped.
                            worksheet.Cells.Merge(startRow, 11, endRow - startRow + 1, 1); // 合并第十二列
                            worksheet.Cells.Merge(startRow, 9, endRow - startRow + 1, 1); // 合并第十列
                            worksheet.Cells.Merge(startRow, 10, endRow - startRow + 1, 1); // 合并第十一列
                        }

                        // 重置指针
                        lastValue = currentValue;
                        startRow = 2 + i;
                        endRow = 2 + i;
                    }
                    else
                    {
                        // 如果当前值与上一个值相同，更新结束行
                        endRow = 2 + i;
                    }
                }

                // 处理最后一组数据
                if (startRow < endRow)
                {
                    // Closes a run still open when the loop ends, if it spans more than one row.
                    worksheet.Cells.Merge(startRow, 11, endRow - startRow + 1, 1);
                    worksheet.Cells.Merge(startRow, 9, endRow - startRow + 1, 1); // 合并第10列
                    worksheet.Cells.Merge(startRow, 10, endRow - startRow + 1, 1); // 合并第11列
                }


                // 删除GroupNumber列
                worksheet.Cells.DeleteColumn(14);

                // 删除无用的GroupNumber列
                if (dt.Columns.Contains("GroupNumber")) { dt.Columns.Remove("GroupNumber"); }

                // 强制保存为xlsx格式
                string fileName = Path.GetFileName(ExportPath);
                string extension = Path.GetExtension(ExportPath);
                // Swaps ExportPath's extension for .xlsx; Aspose.Cells picks the save format from
                // the file extension.
                result = ExportPath.Replace(extension, ".xlsx");
                wb.Save(result);
            }
            catch (Exception ex)
            {
                // Errors from opening the template, filling the table or saving are passed on to
                // the caller.
                throw ex;
            }
            // The returned path is the file actually written, which may differ from ExportPath in
            // its extension.
            return result;
        }
        #endregion
        #region 打印顺丰机场收件清单导出===========================================================
        /// <summary>
        /// 打印顺丰机场收件清单导出
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="exportShippingModel"></param>
        /// <returns></returns>
        public static string PrintCountingShippingList_DM(UserSession userSession, string TemplatePath, string ExportPath, ExportShippingModel exportShippingModel)
        {
            // Follows the same steps as PrintCountingCabinetList_DM; only the source collection
            // and the heading in A1 differ, so a layout change must be made in both methods.
            string result = "";
            try
            {
                //打开模板文件
                Aspose.Cells.Workbook wb = new Aspose.Cells.Workbook(TemplatePath);
                // 获取第一个工作表（默认第一个Sheet）
                Aspose.Cells.Worksheet worksheet = wb.Worksheets[0];
                // The heading shows the shipment's AviationMation value.
                string Remarks = string.Format("航空订单号:{0}", exportShippingModel.AviationMation);
                worksheet.Cells["A1"].PutValue(Remarks);
                // Same column layout as the container list: indexes 9–11 are merged and index 14
                // is deleted by number later.
                DataTable dt = new DataTable();
                dt.Columns.Add("Number", typeof(string)); // 件数
                dt.Columns.Add("ShippingMarksNumber", typeof(string)); // 唛码
                dt.Columns.Add("GoodsName", typeof(string)); // 品名
                dt.Columns.Add("Length", typeof(decimal)); // 长cm
                dt.Columns.Add("Width", typeof(decimal)); // 宽cm
                dt.Columns.Add("Height", typeof(decimal)); // 高cm
                dt.Columns.Add("Qty", typeof(decimal)); // 件数
                dt.Columns.Add("Volume", typeof(decimal)); // 体积M³ 单个体积
                dt.Columns.Add("Weight", typeof(decimal)); // 重量
                dt.Columns.Add("AllQty", typeof(decimal)); // 件数
                dt.Columns.Add("AllVolume", typeof(decimal)); // 体积M³
                dt.Columns.Add("AllWeight", typeof(decimal)); // 重量
                dt.Columns.Add("PackagingTypeName", typeof(string)); // 包装
                dt.Columns.Add("Remarks", typeof(string)); // 备注
                dt.Columns.Add("GroupNumber", typeof(string)); // 用于合并相同 Number（仅导出时用，后续移除）

                // 按原运单号分组，保留原 QTY 拆分逻辑
                List<(string Number, decimal TotalQty, decimal TotalVolume, decimal TotalWeight, List<SendWaybillModel> Items)> grouped = exportShippingModel.SendWayBillCollection
     .GroupBy(w => w.Number)
     .Select(g => (
         Number: g.Key,
         TotalQty: g.Sum(x => Convert.ToDecimal(x.QTY)),
         TotalVolume: g.Sum(x => Math.Round(Convert.ToDecimal(x.Length) * Convert.ToDecimal(x.Width) * Convert.ToDecimal(x.QTY) * Convert.ToDecimal(x.Height) / 1000000m, 3, MidpointRounding.AwayFromZero)),
         TotalWeight: g.Sum(x => Convert.ToDecimal(x.Weight)),
         Items: g.ToList()
     ))
     .ToList();

                // For a group with items 50×40×30 cm at QTY 2 and 60×40×30 cm at QTY 1,
                // TotalVolume is 0.120 + 0.072 = 0.192 and TotalQty is 3.
                foreach (var group in grouped)
                {
                    // 仅当总数量不为1时,需要从1开始累加子运单号
                    int order = group.TotalQty > 1 ? 1 : 0;
                    // The suffix counter runs across all items of the group, so a Number spread
                    // over several items still numbers its pieces from 1 to TotalQty without
                    // repeats.
                    foreach (var item in group.Items)
                    {
                        // Per-piece volume, rounded to three decimals before it is stored and
                        // added into the total row.
                        decimal perVolume = ToolClass.Transformation.ToDecimal((ToolClass.Transformation.ToDecimal(item.Length) * ToolClass.Transformation.ToDecimal(item.Width) * ToolClass.Transformation.ToDecimal(item.Height) / 1000000m).ToString("0.000"));
                        for (int i = 0; i < item.QTY; i++)
                        {
                            // 生成带序号的件数（如DM20250422001...-1,DM20250422001...-2）
                            //表示这个是子快递单号，也就是换号的话，就直接打原快递单号，如果不换号的话，那么就需要打子快递单号
                            decimal TotalVolume = ToolClass.Transformation.ToDecimal((group.TotalVolume).ToString("0.000"));
                            decimal TotalWeight = ToolClass.Transformation.ToDecimal((group.TotalWeight).ToString("0.000"));
                            var row = dt.NewRow();
                            // With TotalQty 3 this yields Number-1, Number-2 and Number-3; a
                            // single piece keeps the plain Number.
                            row["Number"] = order > 0 ? $"{item.Number}-{order}" : item.Number;
                            row["ShippingMarksNumber"] = (item.ShippingMarksNumber);
                            row["GoodsName"] = item.GoodsName;
                            row["Length"] = ToolClass.Transformation.ToDecimal(item.Length);
                            row["Width"] = ToolClass.Transformation.ToDecimal(item.Width);
                            row["Height"] = ToolClass.Transformation.ToDecimal(item.Height);
                            row["Qty"] = 1;
                            row["Volume"] = perVolume;
                            // Per-piece weight comes from UnitWeight, while AllWeight sums the
                            // items' Weight, so the two columns read different fields.
                            row["Weight"] = ToolClass.Transformation.ToDecimal(item.UnitWeight);
                            row["AllQty"] = ToolClass.Transformation.ToDecimal(group.TotalQty.ToString("0"));
                            row["AllVolume"] = TotalVolume;
                            row["AllWeight"] = TotalWeight;
                            row["PackagingTypeName"] = item.PackagingTypeName.ToStr("");
                            row["Remarks"] = item.Remarks.ToStr("");
                            row["GroupNumber"] = item.Number; // 标记同组运单
                            dt.Rows.Add(row);


                            // 有多个一样的条码或者快递单号的时候，也就是子运单号才需要进行拆分
                            // 如果要完全拆分的时候，那就直接 QTY 逐一输出就可以了
                            if (order > 0)
                                order++;
                        }
                    }
                }

                // 3. 计算总合计（重量/体积/件数）
                var totalRow = dt.NewRow();
                // Grand totals over the piece rows, taken before totalRow is appended.
                totalRow["Qty"] = dt.AsEnumerable().Sum(s => ToolClass.Transformation.ToDecimal(s["Qty"]));
                totalRow["Volume"] = dt.AsEnumerable().Sum(s => ToolClass.Transformation.ToDecimal(s["Volume"]));
                totalRow["Weight"] = dt.AsEnumerable().Sum(s => ToolClass.Transformation.ToDecimal(s["Weight"]));

                // One AllQty per waybill, taken from its first row, because each of its rows
                // repeats the same value.
                totalRow["AllQty"] = dt.AsEnumerable()
                    .GroupBy(g => g["GroupNumber"]) // 按同批次运单（原Number）分组
                    .Sum(s => ToolClass.Transformation.ToDecimal(s.First()["AllQty"])); // 取每组第一条的AllQty求和（避免重复）
                totalRow["AllVolume"] = dt.AsEnumerable()
                    .GroupBy(g => g["GroupNumber"])
                    .Sum(s => ToolClass.Transformation.ToDecimal(s.First()["AllVolume"]));
                totalRow["AllWeight"] = dt.AsEnumerable()
                    .GroupBy(g => g["GroupNumber"])
                    .Sum(s => ToolClass.Transformation.ToDecimal(s.First()["AllWeight"]));

                // Appended last so it lands below all waybill rows and, having no GroupNumber,
                // closes the last waybill's merge run.
                dt.Rows.Add(totalRow);

                // 将表格数据插入Excel
                worksheet.Cells.ImportDataTable(dt, false, 2, 0);

                //合并第10列（AllQty）和第11列（AllVolume）和第12列（AllWeight）相邻的相同值的单元格
                string lastValue = "";
                // DataTable row i sits at sheet row 2 + i because of the import offset.
                int startRow = 2;
                int endRow = 2;
                // 遍历DataTable的所有行
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // The total row's missing GroupNumber reads as an empty string here.
                    string currentValue = dt.Rows[i]["GroupNumber"].ToString();
                    if (currentValue != lastValue)
                    {
                        // 如果当前值与上一个值不同，合并前一组单元格
                        if (i > 0 && startRow < endRow)
                        {
                            // Only runs longer than one row are merged, in the AllWeight, AllQty
                            // and AllVolume columns.
                            worksheet.Cells.Merge(startRow, 11, endRow - startRow + 1, 1); // 合并第十二列
                            worksheet.Cells.Merge(startRow, 9, endRow - startRow + 1, 1); // 合并第十列
                            worksheet.Cells.Merge(startRow, 10, endRow - startRow + 1, 1); // 合并第十一列
                        }

                        // 重置指针
                        lastValue = currentValue;
                        startRow = 2 + i;
                        endRow = 2 + i;
                    }
                    else
                    {
                        // 如果当前值与上一个值相同，更新结束行
                        endRow = 2 + i;
                    }
                }

                // 处理最后一组数据
                if (startRow < endRow)
                {
                    // Merges a multi-row run left open after the last row.
                    worksheet.Cells.Merge(startRow, 11, endRow - startRow + 1, 1);
                    worksheet.Cells.Merge(startRow, 9, endRow - startRow + 1, 1); // 合并第10列
                    worksheet.Cells.Merge(startRow, 10, endRow - startRow + 1, 1); // 合并第11列
                }


                // 删除GroupNumber列
                worksheet.Cells.DeleteColumn(14);

                // 删除无用的GroupNumber列
                if (dt.Columns.Contains("GroupNumber")) { dt.Columns.Remove("GroupNumber"); }

                // 强制保存为xlsx格式
                string fileName = Path.GetFileName(ExportPath);
                string extension = Path.GetExtension(ExportPath);
                // The output always gets an .xlsx extension, which sets the format Aspose.Cells
                // uses on save.
                result = ExportPath.Replace(extension, ".xlsx");
                wb.Save(result);
            }
            catch (Exception ex)
            {
                // Failures while opening, filling or saving are passed on to the caller.
                throw ex;
            }
            // The returned path is the .xlsx file just saved.
            return result;
        }
        #endregion
    }
    #endregion
}
