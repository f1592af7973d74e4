/*
 * Fills an Excel template with waybill and stock-list rows using Aspose.Cells, saves the result as
 * an .xlsx file and returns the saved path. Most public exporters build a DataTable whose column
 * order must match the template's columns. They import it at cell A2 without a header row, so the
 * template's first row stays as the header, and most append a totals row of pieces, volume and
 * weight. The column sets differ per export and, in some, per the session's LoginCompany value.
 * ExportWayBill_SYD writes cells one by one through a private sheet writer, and
 * ExportWayBill_Pelvolin expands each waybill into one row per size entry.
 */
using Aspose.Cells;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.DAL.ToolClass;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        #region 备货列表导出

        /// <summary>
        /// Writes one row per waybill, sorted by Number, and totals each distinct Number only once.
        /// It then merges the cells of consecutive rows that share a Number vertically, so a
        /// receipt spread over several rows reads as one block.
        /// </summary>
        public static string PrintStockList_ZY(UserSession userSession, string TemplatePath, string ExportPath, List<V_WayBillModel> lstWaybill, BatchOperateById batchOperateById)
        {
            string ReturnUrl = "";
            string index = "";
            try
            {
                // Sorting puts rows with the same Number next to each other, which the merge loop
                // below depends on. OrderBy is stable, so rows of one Number keep their input
                // order.
                lstWaybill = lstWaybill.OrderBy(x => x.Number).ToList();
                // The template is opened from disk on each call and only its first worksheet is
                // filled; the result is saved under the export path.
                Workbook serverWorkbook = new Workbook(TemplatePath);
                Worksheet serverWorksheet = serverWorkbook.Worksheets[0];
                // The column order here is the order ImportDataTable writes to the sheet, so NO
                // lands in column A, do in column B and so on. The merge column indexes below rely
                // on this layout.
                var dt = new DataTable();
                dt.Columns.Add("NO", typeof(string));
                dt.Columns.Add("do", typeof(string));
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("InsideNO", typeof(string));
                dt.Columns.Add("StorageDate", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("TOTALQTY", typeof(string));
                dt.Columns.Add("TOTALVolume", typeof(string));
                dt.Columns.Add("TOTALWeight", typeof(string));
                dt.Columns.Add("ExpressNo", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));
                dt.Columns.Add("Length", typeof(string));
                dt.Columns.Add("Width", typeof(string));
                dt.Columns.Add("Height", typeof(string));
                dt.Columns.Add("QTY", typeof(string));

                DataRow dr;
                // These hold the totals for the footer row. Each Number contributes only once,
                // because one Number may appear on several rows that repeat its TotalQty,
                // TotalVolume and TotalWeight.
                int qty = 0;
                decimal weight = 0;
                decimal volume = 0;
                //收货编号去重处理
                HashSet<string> dic = new HashSet<string>();
                for (int i = 0; i < lstWaybill.Count; i++)
                {
                    var item = lstWaybill[i];
                    dr = dt.NewRow();
                    dr["NO"] = i + 1; //序号
                    dr["do"] = item.Number; //入仓号
                    dr["Marks"] = item.Marks; //唛头
                    dr["InsideNO"] = item.InsideNO;
                    // Keeps the first ten characters, which is the date part of a date-time
                    // string. A null StorageDate gives an empty cell, but a non-null value shorter
                    // than ten characters throws.
                    dr["StorageDate"] = item.StorageDate?.Substring(0, 10); //收货日期
                    dr["GoodsName"] = item.GoodsName; //品名
                    dr["TOTALVolume"] = item.TotalVolume; //体积
                    dr["TOTALWeight"] = item.TotalWeight?.ToString("G29");  //重量
                    dr["TOTALQTY"] = item.TotalQty;//总件数
                    // HashSet.Add returns false for a Number already seen, so only the first row
                    // of each Number adds to the totals. Example: rows A (5 pieces), A (5 pieces)
                    // and B (3 pieces) give a total of 8, not 13.
                    if (dic.Add(item.Number))
                    {
                        qty += ToolClass.Transformation.ToInt(item.TotalQty);
                        weight += StringHelper.ToDecimall(item.TotalWeight);
                        volume += StringHelper.ToDecimall(item.TotalVolume);
                    }
                    dr["ExpressNo"] = item.ExpressNo;
                    dr["Remarks"] = item.Remarks;
                    dr["Length"] = item.Length;
                    dr["Width"] = item.Width;
                    dr["Height"] = item.Height;
                    dr["QTY"] = item.QTY;
                    dt.Rows.Add(dr);
                    index = i.ToString();
                }
                // The totals row leaves NO and do empty. The empty do also keeps the merge loop
                // from joining this row to any group.
                var rowTotal = dt.NewRow();
                // qty is an integer, so "0.##" prints it without decimals. Volume and weight are
                // rounded to at most three decimals with trailing zeros dropped, so 1.2500 prints
                // as 1.25.
                rowTotal["TOTALQTY"] = (qty).ToString("0.##");
                rowTotal["TOTALVolume"] = (volume).ToString("0.###");
                rowTotal["TOTALWeight"] = (weight).ToString("0.###");
                dt.Rows.Add(rowTotal);
                // Passing false means no header row is written. The template's first row stays as
                // the header, and the data starts on the second row, which is sheet row index 1.
                serverWorksheet.Cells.ImportDataTable(dt, false, "A2"); //写入数据
                                                                        // ==================== 合并 do 相同的单元格 ====================
                int rowStart = 0;
                int totalRows = dt.Rows.Count;
                // Indexes 1, 5, 6, 7 and 8 are the do, GoodsName, TOTALQTY, TOTALVolume and
                // TOTALWeight columns of the table layout above. Only these are merged, so per-row
                // columns such as ExpressNo and the dimension columns stay separate.
                int[] mergeColumns = new[] { 1, 5, 6, 7, 8 }; // do到总重量 合并

                while (rowStart < totalRows)
                {
                    // A row value that was never set is DBNull, whose ToString is empty. Such
                    // rows, including the totals row, are skipped one at a time.
                    string currentDo = dt.Rows[rowStart]["do"]?.ToString();

                    if (string.IsNullOrEmpty(currentDo))
                    {
                        rowStart++;
                        continue;
                    }

                    // rowStart to rowEnd is a run of adjacent rows with the same do value, and
                    // with sorted input each Number forms exactly one run. Example: do values A,
                    // A, A, B give the run 0 to 2 for A and then the single row 3 for B.
                    int rowEnd = rowStart;

                    // 寻找相同值的结束位置
                    while (rowEnd + 1 < totalRows &&
                           dt.Rows[rowEnd + 1]["do"]?.ToString() == currentDo)
                    {
                        rowEnd++;
                    }

                    // 从第二行开始才合并（只有多于1行才合并）
                    if (rowEnd > rowStart)
                    {
                        foreach (int col in mergeColumns)
                        {
                            // 加 1：因为数据从第 2 行开始
                            serverWorksheet.Cells.Merge(
                                rowStart + 1,
                                col,
                                rowEnd - rowStart + 1,
                                1
                            );

                            // A merge keeps the top-left cell's value, which is the shared value
                            // here. That cell is centred both ways so the value sits in the middle
                            // of the merged block.
                            Aspose.Cells.Cell cell = serverWorksheet.Cells[rowStart + 1, col];
                            Aspose.Cells.Style style = cell.GetStyle();
                            style.HorizontalAlignment = Aspose.Cells.TextAlignmentType.Center;
                            style.VerticalAlignment = Aspose.Cells.TextAlignmentType.Center;
                            cell.SetStyle(style);
                        }
                    }

                    // Jumping past the run means each row is examined only once, so the loop is
                    // linear in the row count.
                    rowStart = rowEnd + 1;
                }

                // Path.GetExtension includes the dot, and String.Replace swaps every occurrence of
                // it, so "out.xls" becomes "out.xlsx". ExportPath must have an extension, because
                // Replace rejects an empty search string.
                string strExtension = Path.GetExtension(ExportPath);
                string filetypenew = ExportPath.Replace(strExtension, ".xlsx");
                serverWorkbook.Save(filetypenew);
                ReturnUrl = filetypenew;
            }
            catch (Exception ex)
            {
                string str = index;
                throw ex;
            }
            return ReturnUrl;
        }

        /// <summary>
        /// Writes one row per waybill without sorting, merging or de-duplication, so the totals add
        /// every row. The column layout depends on userSession.LoginCompany: one company gets Marks
        /// before do, another gets an InsideNO column after Marks, and ExpressNo is left out for
        /// two companies and also when userSession is null. Each company's template must match the
        /// resulting column order, because ImportDataTable writes the columns by position.
        /// </summary>
        public static string PrintStockList_PELVOLIN(UserSession userSession, string TemplatePath, string ExportPath, List<V_WayBillModel> lstWaybill, BatchOperateById batchOperateById)
        {
            string ReturnUrl = "";
            string index = "";
            try
            {
                Workbook serverWorkbook = new Workbook(TemplatePath);
                Worksheet serverWorksheet = serverWorkbook.Worksheets[0];
                var dt = new DataTable();
                dt.Columns.Add("NO", typeof(string));
                // 顺序调整为 合票码 | 编号
                if (userSession != null && userSession.LoginCompany == "众易航")
                {
                    dt.Columns.Add("Marks", typeof(string));
                    dt.Columns.Add("do", typeof(string));
                }
                else
                {
                    dt.Columns.Add("do", typeof(string));
                    dt.Columns.Add("Marks", typeof(string));
                    // 专属内部单号，放在编号右侧
                    if (userSession != null && userSession.LoginCompany == "中运")
                        dt.Columns.Add("InsideNO", typeof(string));
                }
                dt.Columns.Add("StorageDate", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Volume", typeof(string));
                dt.Columns.Add("Weight", typeof(string));
                // 部分公司不要运单号，放在重量右侧
                if (userSession != null && userSession.LoginCompany != "蓝翼" && userSession.LoginCompany != "大马物流")
                    dt.Columns.Add("ExpressNo", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));
                dt.Columns.Add("Size", typeof(string));
                int qty = 0;
                decimal weight = 0;
                decimal volume = 0;
                DataRow dr;
                for (int i = 0; i < lstWaybill.Count; i++)
                {
                    var item = lstWaybill[i];
                    dr = dt.NewRow();
                    dr["NO"] = i + 1; //序号
                    dr["do"] = item.Number; //入仓号
                    dr["Marks"] = item.Marks; //唛头
                    // There is no null check here, so StorageDate must be non-null and at least
                    // ten characters long. Otherwise the row throws, the exception is rethrown and
                    // no file is saved.
                    dr["StorageDate"] = item.StorageDate.Substring(0, 10); //收货日期
                    dr["GoodsName"] = item.GoodsName; //品名
                    dr["Volume"] = item.TotalVolume; //体积
                    dr["Weight"] = item.TotalWeight; //重量
                    dr["QTY"] = item.TotalQty;//总件数
                    dr["Remarks"] = item.Remarks;

                    // Every row adds to the totals here, unlike the stock list above, which counts
                    // each Number only once.
                    qty += ToolClass.Transformation.ToInt(item.TotalQty);
                    weight += StringHelper.ToDecimall(item.TotalWeight);
                    volume += StringHelper.ToDecimall(item.TotalVolume);
                    // dr["ExpressNo"] would throw if the column had not been added for this
                    // company, so this write checks for the column first.
                    if (dt.Columns.Contains("ExpressNo"))
                        dr["ExpressNo"] = item.ExpressNo;
                    // ASCII commas are removed from Size before it is written. A null or empty
                    // Size is written unchanged.
                    if (!string.IsNullOrEmpty(item.Size))
                    {
                        item.Size = item.Size.Replace(",", "");
                    }
                    dr["Size"] = item.Size;
                    dt.Rows.Add(dr);
                    index = i.ToString();
                }
                // The numeric totals go into string columns without the rounding formats used by
                // the stock list above.
                var rowTotal = dt.NewRow();
                rowTotal["QTY"] = qty;
                rowTotal["Volume"] = volume;
                rowTotal["Weight"] = weight;
                dt.Rows.Add(rowTotal);
                serverWorksheet.Cells.ImportDataTable(dt, false, "A2"); //写入数据
                string fileName = Path.GetFileName(ExportPath);
                string strExtension = Path.GetExtension(ExportPath);
                string filetypenew = ExportPath.Replace(strExtension, ".xlsx");
                serverWorkbook.Save(filetypenew);
                ReturnUrl = filetypenew;
            }
            catch (Exception ex)
            {
                string str = index;
                throw ex;
            }
            return ReturnUrl;
        }

        /// <summary>
        /// Loads the template and hands its first worksheet to ExportWayBill_SYDSheet1, which
        /// writes it cell by cell. The result is then saved as .xlsx, the same way the DataTable
        /// exporters save theirs.
        /// </summary>
        public static string ExportWayBill_SYD(UserSession userSession, string TemplatePath, string ExportPath, List<V_WayBillModel> lstWaybill)
        {
            string ReturnUrl = "";
            try
            {
                Workbook serverWorkbook = new Workbook(TemplatePath);
                Worksheet serverWorksheet = serverWorkbook.Worksheets[0];
                ExportWayBill_SYDSheet1(serverWorksheet, lstWaybill);

                string strExtension = Path.GetExtension(ExportPath);
                string filetypenew = ExportPath.Replace(strExtension, ".xlsx");
                serverWorkbook.Save(filetypenew);
                ReturnUrl = filetypenew;
            }
            catch (Exception)
            {
                throw;
            }
            return ReturnUrl;
        }

        /// <summary>
        /// Writes each waybill on one row, starting at sheet row index 2, which is the third row.
        /// Each waybill is followed by one row per VolumeCollection entry, holding its size,
        /// volume, pieces, waybill number and goods name in columns 16 to 20. Example: a waybill
        /// with two volume entries fills row 2 for itself and rows 3 and 4 for its entries, and the
        /// next waybill starts at row 5. After the last waybill one row is left blank, and the
        /// totals row follows it.
        /// </summary>
        private static void ExportWayBill_SYDSheet1(Worksheet oWorksheet, List<V_WayBillModel> lstWaybill)
        {
            int index = 2;
            int allqty = 0;
            decimal allWeight = 0, allVolume = 0, allConfirmVolume = 0;
            int numIndex = 0;
            foreach (var item in lstWaybill)
            {
                // numIndex += 1 yields the new value, so numbering starts at 1 and counts
                // waybills, not sheet rows.
                oWorksheet.Cells[index, 0].PutValue(numIndex += 1); //序号
                oWorksheet.Cells[index, 1].PutValue(item.InsideNO); //客户内部单号
                oWorksheet.Cells[index, 2].PutValue(item.Marks); //收件人
                oWorksheet.Cells[index, 3].PutValue(item.Number);//入库编号
                oWorksheet.Cells[index, 4].PutValue(item.TotalQty); //件数
                oWorksheet.Cells[index, 5].PutValue(item.TotalVolume);//提货体积
                oWorksheet.Cells[index, 6].PutValue(item.ConfirmVolume);//确认体积
                // The weight cell and the weight total both go through the same two-argument
                // Transformation.ToDecimal call, so the summed total matches the values shown in
                // the rows.
                oWorksheet.Cells[index, 7].PutValue(Transformation.ToDecimal(StringHelper.ToDecimall(item.TotalWeight), 2)); //批次实际重量
                oWorksheet.Cells[index, 8].PutValue(item.GoodsName);//品名
                oWorksheet.Cells[index, 9].PutValue(item.StorageDate?.Substring(0, 10));//入库日期
                oWorksheet.Cells[index, 10].PutValue(item.Remarks); //入库备注
                oWorksheet.Cells[index, 11].PutValue(item.GoodsNatureName);
                oWorksheet.Cells[index, 12].PutValue(item.PortName);
                oWorksheet.Cells[index, 13].PutValue(item.ShippingMethodName);
                oWorksheet.Cells[index, 14].PutValue(item.ExpressNo);
                oWorksheet.Cells[index, 15].PutValue(item.CustomerName);
                // The totals add every waybill, including repeated Numbers.
                allqty += Transformation.ToInt(item.TotalQty);
                allWeight += Transformation.ToDecimal(StringHelper.ToDecimall(item.TotalWeight), 2);
                allVolume += StringHelper.ToDecimall(item.TotalVolume);
                allConfirmVolume += StringHelper.ToDecimall(item.ConfirmVolume);
                // Detail rows go below the waybill row because index is advanced before each
                // write. A null or empty collection adds no rows.
                if (item.VolumeCollection != null && item.VolumeCollection.Count > 0)
                {
                    foreach (var row in item.VolumeCollection)
                    {
                        index += 1;
                        oWorksheet.Cells[index, 16].PutValue(string.Format("{0}*{1}*{2}", row.Length, row.Width, row.Height)); //规格
                        oWorksheet.Cells[index, 17].PutValue(row.Volume); //体积
                        oWorksheet.Cells[index, 18].PutValue(row.QTY); //件数
                        oWorksheet.Cells[index, 19].PutValue(row.ExpressNumber); //运单号码
                        oWorksheet.Cells[index, 20].PutValue(row.GoodsName); //品名
                    }
                }
                // Moves past the waybill's own row, or past its last detail row.
                index += 1;
            }
            // Leaves one empty row between the last data row and the totals.
            index += 1;
            oWorksheet.Cells[index, 3].PutValue("合计：");
            oWorksheet.Cells[index, 4].PutValue(allqty);//件数
            oWorksheet.Cells[index, 5].PutValue(allVolume);//体积
            oWorksheet.Cells[index, 6].PutValue(allConfirmVolume);//确认体积
            oWorksheet.Cells[index, 7].PutValue(Transformation.ToDecimal(allWeight, 2)); //批次实际重量
        }

        /// <summary>
        /// Writes one row per piece, so a waybill with TotalQty 3 produces three rows, each with a
        /// quantity of 1. Rows start at sheet row index 2, and each piece number is the waybill's
        /// Number plus a three-digit counter. Volume and weight totals count each distinct Number
        /// once, while the piece total counts every row.
        /// </summary>
        private static void ExportWayBill_SYDSheet2(Worksheet oWorksheet, List<V_WayBillModel> lstWaybill)
        {
            int index = 1;
            int numIndex = 0;
            int allqty = 0;
            decimal allWeight = 0, allVolume = 0, allConfirmVolume = 0;
            HashSet<string> exitNumberList = new HashSet<string>();
            foreach (var item in lstWaybill)
            {
                // A TotalQty that converts to 0 or less produces no rows for the waybill.
                int totalqty = Transformation.ToInt(item.TotalQty);
                // A null Number is treated as empty, so its piece numbers are bare counters such
                // as "001". All such waybills share one entry in the de-duplication set.
                string prenumber = item.Number ?? "";
                for (int i = 1; i <= totalqty; i++)
                {
                    index += 1;
                    oWorksheet.Cells[index, 0].PutValue(numIndex += 1); //序号
                    // "D3" pads the counter to three digits, so Number "A12" and piece 7 give
                    // "A12007". From piece 1000 onward the counter has four digits.
                    string num = prenumber + i.ToString("D3");
                    oWorksheet.Cells[index, 1].PutValue(num); //件数编号
                    oWorksheet.Cells[index, 2].PutValue(item.Marks); //合票码
                    oWorksheet.Cells[index, 3].PutValue(item.InsideNO); //客户内部单号
                    // There is no null check here, so StorageDate must be a non-null string of at
                    // least ten characters.
                    oWorksheet.Cells[index, 4].PutValue(item.StorageDate.Substring(0, 10)); //录单日期
                    oWorksheet.Cells[index, 5].PutValue(item.GoodsNatureName);//货物属性
                    oWorksheet.Cells[index, 6].PutValue(item.PortName); //目的港
                    oWorksheet.Cells[index, 7].PutValue(item.ShippingMethodName);//物流方式
                    oWorksheet.Cells[index, 8].PutValue(item.GoodsName);//品名
                    oWorksheet.Cells[index, 9].PutValue(1);//件数
                    // Each piece row repeats the whole waybill's volume and weight, not a
                    // per-piece share of them.
                    oWorksheet.Cells[index, 10].PutValue(item.TotalVolume);//提货体积
                    oWorksheet.Cells[index, 11].PutValue(item.ConfirmVolume);//确认体积
                    oWorksheet.Cells[index, 12].PutValue(Transformation.ToDecimal(StringHelper.ToDecimall(item.TotalWeight), 2)); //批次实际重量
                    oWorksheet.Cells[index, 13].PutValue(item.ExpressNo);//运单号码
                    oWorksheet.Cells[index, 14].PutValue(item.Remarks);//备注
                    allqty += 1;
                    // Only the first piece row for a given Number adds to the volume and weight
                    // totals. Example: two pieces of a waybill with volume 1.5 contribute 1.5, not
                    // 3.
                    if (!exitNumberList.Contains(prenumber))
                    {
                        allWeight += Transformation.ToDecimal(StringHelper.ToDecimall(item.TotalWeight), 2);
                        allVolume += StringHelper.ToDecimall(item.TotalVolume);
                        allConfirmVolume += StringHelper.ToDecimall(item.ConfirmVolume);
                        exitNumberList.Add(prenumber);
                    }
                }
            }
            // The totals row follows the last piece row directly, with no blank row in between.
            index += 1;
            oWorksheet.Cells[index, 8].PutValue("合计：");
            oWorksheet.Cells[index, 9].PutValue(allqty);//件数
            oWorksheet.Cells[index, 10].PutValue(allVolume);//体积
            oWorksheet.Cells[index, 11].PutValue(allConfirmVolume);//确认体积
            oWorksheet.Cells[index, 12].PutValue(Transformation.ToDecimal(allWeight, 2)); //批次实际重量
        }

        /// <summary>
        /// Writes one row per waybill, with optional columns that depend on the company, and
        /// appends a totals row that sums the pieces, volume and weight of every row. Status is
        /// added only for two LoginCompany values, and GoodsNatureName for those two plus one more.
        /// Both go between StorageDate and GoodsName, so the template must have matching columns
        /// for that company.
        /// </summary>
        public static string ExportWayBill(UserSession userSession, string TemplatePath, string ExportPath, List<V_WayBillModel> lstWaybill, BatchOperateById batchOperateById)
        {
            string ReturnUrl = "";
            try
            {
                Workbook serverWorkbook = new Workbook(TemplatePath);
                Worksheet serverWorksheet = serverWorkbook.Worksheets[0];
                var dt = new DataTable();
                dt.Columns.Add("NO", typeof(string));
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("do", typeof(string));
                dt.Columns.Add("InsideNo", typeof(string));
                dt.Columns.Add("StorageDate", typeof(string));
                // Status is added before GoodsNatureName, so when both are present Status is the
                // column on the left.
                if (userSession != null && new string[] { "扬城", "菲立扬" }.Contains(userSession.LoginCompany))
                {
                    dt.Columns.Add("Status", typeof(string));
                }

                if (userSession != null && new string[] { "扬城", "菲立扬", "中运" }.Contains(userSession.LoginCompany))
                {
                    dt.Columns.Add("GoodsNatureName", typeof(string));
                }
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Volume", typeof(string));
                dt.Columns.Add("Weight", typeof(string));
                dt.Columns.Add("ExpressNo", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));
                dt.Columns.Add("Size", typeof(string));

                // index accumulates the total piece count for the totals row; it is not a row
                // position.
                int index = 0;
                decimal weight = 0;
                decimal volume = 0;
                DataRow dr;
                for (int i = 0; i < lstWaybill.Count; i++)
                {
                    var item = lstWaybill[i];
                    dr = dt.NewRow();
                    dr["NO"] = i + 1; //序号
                    dr["do"] = item.Number; //入仓号
                    dr["InsideNo"] = item.InsideNO;
                    dr["Marks"] = item.Marks; //唛头
                    dr["StorageDate"] = item.StorageDate?.Substring(0, 10); //入仓日期
                    // These checks repeat the column conditions above. Writing to a column that
                    // was not added would throw, so the two sets of checks must stay in step.
                    if (userSession != null && new string[] { "扬城", "菲立扬", "中运" }.Contains(userSession.LoginCompany))
                    {
                        dr["GoodsNatureName"] = item.GoodsNatureName; //货物属性
                    }
                    if (userSession != null && new string[] { "扬城", "菲立扬" }.Contains(userSession.LoginCompany))
                    {
                        dr["Status"] = item.Status; //运单状态
                    }
                    dr["GoodsName"] = item.GoodsName; //品名
                    dr["Volume"] = item.TotalVolume; //体积
                    // Weight goes through the same two-argument Transformation.ToDecimal call as
                    // the running total, so the total agrees with the listed weights.
                    dr["Weight"] = Transformation.ToDecimal(StringHelper.ToDecimall(item.TotalWeight), 2); //重量
                    dr["QTY"] = item.TotalQty;//总件数
                    dr["ExpressNo"] = item.ExpressNo;
                    dr["Remarks"] = item.Remarks;
                    index += Transformation.ToInt(item.TotalQty);
                    weight += Transformation.ToDecimal(StringHelper.ToDecimall(item.TotalWeight), 2);
                    volume += StringHelper.ToDecimall(item.TotalVolume);
                    // When Size is null or empty, the Size cell stays DBNull and is written as
                    // empty. Otherwise ASCII commas are removed before it is written.
                    if (!string.IsNullOrEmpty(item.Size))
                    {
                        item.Size = item.Size.Replace(",", "");
                        dr["Size"] = item.Size;

                    }
                    dt.Rows.Add(dr);
                }
                var rowTotal = dt.NewRow();
                rowTotal["QTY"] = index;
                rowTotal["Volume"] = volume;
                rowTotal["Weight"] = weight;
                dt.Rows.Add(rowTotal);
                serverWorksheet.Cells.ImportDataTable(dt, false, "A2"); //写入数据
                string fileName = Path.GetFileName(ExportPath);
                string strExtension = Path.GetExtension(ExportPath);
                string filetypenew = ExportPath.Replace(strExtension, ".xlsx");
                serverWorkbook.Save(filetypenew);
                ReturnUrl = filetypenew;
            }
            catch (Exception)
            {
                throw;
            }
            return ReturnUrl;
        }

        /// <summary>
        /// Follows the same flow as ExportWayBill, but with a fixed layout for every company. It
        /// adds an EstimatedArrivalDate column after StorageDate and has no Status or
        /// GoodsNatureName columns.
        /// </summary>
        public static string ExportWayBill_YH(UserSession userSession, string TemplatePath, string ExportPath, List<V_WayBillModel> lstWaybill, BatchOperateById batchOperateById)
        {
            string ReturnUrl = "";
            try
            {
                Workbook serverWorkbook = new Workbook(TemplatePath);
                Worksheet serverWorksheet = serverWorkbook.Worksheets[0];
                var dt = new DataTable();
                dt.Columns.Add("NO", typeof(string));
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("do", typeof(string));
                dt.Columns.Add("InsideNo", typeof(string));
                dt.Columns.Add("StorageDate", typeof(string));
                dt.Columns.Add("EstimatedArrivalDate", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Volume", typeof(string));
                dt.Columns.Add("Weight", typeof(string));
                dt.Columns.Add("ExpressNo", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));
                dt.Columns.Add("Size", typeof(string));

                // Accumulates the total piece count for the totals row.
                int index = 0;
                decimal weight = 0;
                decimal volume = 0;
                DataRow dr;
                for (int i = 0; i < lstWaybill.Count; i++)
                {
                    var item = lstWaybill[i];
                    dr = dt.NewRow();
                    dr["NO"] = i + 1; //序号
                    dr["do"] = item.Number; //入仓号
                    dr["InsideNo"] = item.InsideNO;
                    dr["Marks"] = item.Marks; //唛头
                    dr["StorageDate"] = item.StorageDate?.Substring(0, 10); //入仓日期
                    // A null EstimatedArrivalDate is written as empty, as is a null StorageDate on
                    // the line above.
                    dr["EstimatedArrivalDate"] = item.EstimatedArrivalDate?.Substring(0, 10); //预计到仓日期

                    dr["GoodsName"] = item.GoodsName; //品名
                    dr["Volume"] = item.TotalVolume; //体积
                    dr["Weight"] = Transformation.ToDecimal(StringHelper.ToDecimall(item.TotalWeight), 2); //重量
                    dr["QTY"] = item.TotalQty;//总件数
                    dr["ExpressNo"] = item.ExpressNo;
                    dr["Remarks"] = item.Remarks;
                    index += Transformation.ToInt(item.TotalQty);
                    weight += Transformation.ToDecimal(StringHelper.ToDecimall(item.TotalWeight), 2);
                    volume += StringHelper.ToDecimall(item.TotalVolume);
                    if (!string.IsNullOrEmpty(item.Size))
                    {
                        item.Size = item.Size.Replace(",", "");
                        dr["Size"] = item.Size;

                    }
                    dt.Rows.Add(dr);
                }
                // The totals row has no NO, do or date values; only QTY, Volume and Weight are
                // filled.
                var rowTotal = dt.NewRow();
                rowTotal["QTY"] = index;
                rowTotal["Volume"] = volume;
                rowTotal["Weight"] = weight;
                dt.Rows.Add(rowTotal);
                serverWorksheet.Cells.ImportDataTable(dt, false, "A2"); //写入数据
                string fileName = Path.GetFileName(ExportPath);
                string strExtension = Path.GetExtension(ExportPath);
                string filetypenew = ExportPath.Replace(strExtension, ".xlsx");
                serverWorkbook.Save(filetypenew);
                ReturnUrl = filetypenew;
            }
            catch (Exception)
            {
                throw;
            }
            return ReturnUrl;
        }

        /// <summary>
        /// Copies the billing fields of each waybill into the template row by row, with no
        /// numbering column and no totals row. All values, including CreateDate, are written
        /// without trimming or rounding, as text in the string columns.
        /// </summary>
        public static string WaybillExportbyCreateDate(UserSession userSession, string TemplatePath, string ExportPath, List<V_WayBillModel> lstWaybill)
        {
            string ReturnUrl = "";
            try
            {
                Workbook serverWorkbook = new Workbook(TemplatePath);
                Worksheet serverWorksheet = serverWorkbook.Worksheets[0];
                var dt = new DataTable();
                dt.Columns.Add("CustomerName", typeof(string));//客户名称
                dt.Columns.Add("CustomerNumber", typeof(string));//客户编号
                dt.Columns.Add("Number", typeof(string));//编码
                dt.Columns.Add("CreateDate", typeof(string));//创建时间
                dt.Columns.Add("Weight", typeof(string));//重量
                dt.Columns.Add("Volume", typeof(string));//体积
                dt.Columns.Add("ChargeVolume", typeof(string));//计费体积
                dt.Columns.Add("UnitPrice", typeof(string));//单价
                dt.Columns.Add("TotalAmount", typeof(string));//总金额
                dt.Columns.Add("Freight", typeof(string));//总运费
                dt.Columns.Add("ShippingMethodName", typeof(string));//物流方式

                DataRow dr;
                // An empty list still saves a copy of the template, with no data rows under its
                // header.
                for (int i = 0; i < lstWaybill.Count; i++)
                {
                    var item = lstWaybill[i];
                    dr = dt.NewRow();
                    dr["CustomerName"] = item.CustomerName;
                    dr["CustomerNumber"] = item.CustomerNumber;
                    dr["Number"] = item.Number;
                    dr["CreateDate"] = item.CreateDate;
                    dr["Weight"] = item.Weight;
                    dr["Volume"] = item.Volume;
                    dr["ChargeVolume"] = item.ChargeVolume;
                    dr["UnitPrice"] = item.UnitPrice;
                    dr["TotalAmount"] = item.TotalAmount;
                    dr["Freight"] = item.Freight;//总运费
                    dr["ShippingMethodName"] = item.ShippingMethodName;//物流方式
                    dt.Rows.Add(dr);
                }
                serverWorksheet.Cells.ImportDataTable(dt, false, "A2"); //写入数据
                string fileName = Path.GetFileName(ExportPath);
                string strExtension = Path.GetExtension(ExportPath);
                string filetypenew = ExportPath.Replace(strExtension, ".xlsx");
                serverWorkbook.Save(filetypenew);
                ReturnUrl = filetypenew;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ReturnUrl;
        }

        /// <summary>
        /// Produces one row per size entry rather than one per waybill. Each entry adds a row that
        /// copies the waybill's fields plus its own dimensions, pieces and, when given, weight and
        /// volume. The waybill's own row only supplies the copied values and is never added, so a
        /// waybill with no usable Size entry does not appear. No totals row is written.
        /// </summary>
        public static string ExportWayBill_Pelvolin(UserSession userSession, string TemplatePath, string ExportPath, List<V_WayBillModel> lstWaybill, BatchOperateById batchOperateById)
        {
            string ReturnUrl = "";
            try
            {
                Workbook serverWorkbook = new Workbook(TemplatePath);
                Worksheet serverWorksheet = serverWorkbook.Worksheets[0];
                var dt = new DataTable();
                dt.Columns.Add("NO", typeof(string));
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("do", typeof(string));
                dt.Columns.Add("StorageDate", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("InsideNO", typeof(string));
                dt.Columns.Add("Status", typeof(string));
                dt.Columns.Add("LatestTrack", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Volume", typeof(string));
                dt.Columns.Add("Weight", typeof(string));
                dt.Columns.Add("Length", typeof(string));
                dt.Columns.Add("Width", typeof(string));
                dt.Columns.Add("Height", typeof(string));

                for (int i = 0; i < lstWaybill.Count; i++)
                {
                    var item = lstWaybill[i];
                    var dr = dt.NewRow();
                    dr["do"] = item.Number; //入仓号
                    dr["Marks"] = item.Marks; //唛头
                    dr["StorageDate"] = item.StorageDate?.Substring(0, 10);//入仓日期
                    dr["GoodsName"] = item.GoodsName;//品名
                    dr["InsideNO"] = item.InsideNO;//客户单号
                    dr["Status"] = item.Status;//货物状态
                    dr["LatestTrack"] = item.LatestTrack;//最新轨迹
                    dr["Volume"] = item.TotalVolume;
                    dr["Weight"] = item.TotalWeight;
                    dr["QTY"] = item.TotalQty;//总件数


                    // After ASCII commas are removed, Size is split on the full-width comma '，'
                    // into entries of the form Length*Width*Height*pieces, optionally followed by
                    // *weight and *volume. Example: "50*40*30*2" gives a row with dimensions 50,
                    // 40 and 30 and 2 pieces.
                    if (!string.IsNullOrEmpty(item.Size))
                    {
                        item.Size = item.Size.Replace(",", "");
                        string[] sizes = item.Size.Split(new[] { '，' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var size in sizes)
                        {
                            var dims = size.Split('*');
                            // An entry with fewer than four parts is skipped and produces no row.
                            if (dims.Length < 4) continue;
                            var drNew = dt.NewRow();
                            // Copies every column value of the waybill row into the new row. This
                            // includes NO, which is overwritten below.
                            foreach (DataColumn col in dt.Columns)
                            {
                                if (dr.Table.Columns.Contains(col.ColumnName))
                                {
                                    drNew[col.ColumnName] = dr[col.ColumnName];
                                }
                            }
                            drNew["Length"] = dims[0].Trim();
                            drNew["Width"] = dims[1].Trim();
                            drNew["Height"] = dims[2].Trim();
                            // "Qty" reaches the QTY column because DataTable column lookup ignores
                            // case when only one column matches. The entry's piece count replaces
                            // the waybill's TotalQty.
                            drNew["Qty"] = dims[3].Trim();
                            // A fifth part replaces the copied waybill weight; without one, the
                            // row keeps the waybill's TotalWeight.
                            if (dims.Length >= 5)
                                drNew["Weight"] = dims[4].Trim();
                            // A sixth part is used as the volume text exactly as given. Otherwise
                            // the volume is computed from the dimensions below, so the waybill's
                            // TotalVolume is replaced in both cases.
                            if (dims.Length >= 6)
                                drNew["Volume"] = dims[5].Trim();
                            else
                            {
                                // 计算体积
                                decimal L = ToolClass.Transformation.ToDecimal(drNew["Length"]);
                                decimal W = ToolClass.Transformation.ToDecimal(drNew["Width"]);
                                decimal H = ToolClass.Transformation.ToDecimal(drNew["Height"]);
                                // The piece count is converted with ToInt and held as a decimal
                                // for the multiplication.
                                decimal q = ToolClass.Transformation.ToInt(drNew["Qty"]);

                                // 体积 = L*W*H/1,000,000 (m³)
                                decimal candyVolume = (L * W * H) / 1000000m;

                                // 向上取整到两位小数
                                if (item.CompanyId == 2)
                                {
                                    // When CompanyId is 2, the unit volume is rounded up to two
                                    // decimals; otherwise it is rounded up to three, before
                                    // multiplying by the piece count. Example: 33*33*33 gives
                                    // 0.035937, which becomes 0.04 for CompanyId 2 and 0.036
                                    // otherwise. With 2 pieces the totals are 0.08 and 0.072.
                                    candyVolume = Math.Ceiling(candyVolume * 100) / 100;
                                }
                                else
                                {
                                    candyVolume = Math.Ceiling(candyVolume * 1000) / 1000;
                                }



                                // 总体积
                                decimal totalVolume = candyVolume * q;
                                drNew["Volume"] = totalVolume;
                            }
                            // NO is numbered from the rows already added, so numbering runs 1, 2,
                            // 3 across all the size rows of all waybills.
                            drNew["NO"] = dt.Rows.Count + 1;
                            dt.Rows.Add(drNew);
                        }
                    }
                }

                // Row index 1, column 0 is the same start cell as "A2" in the other exporters.
                serverWorksheet.Cells.ImportDataTable(dt, false, 1, 0); //写入数据
                string fileName = Path.GetFileName(ExportPath);
                string strExtension = Path.GetExtension(ExportPath);
                string filetypenew = ExportPath.Replace(strExtension, ".xlsx");
                serverWorkbook.Save(filetypenew);
                ReturnUrl = filetypenew;
            }
            catch (Exception)
            {
                throw;
            }
            return ReturnUrl;
        }
    }
    #endregion
}
