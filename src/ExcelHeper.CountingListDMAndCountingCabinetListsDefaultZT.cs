/*
 * Generates Excel counting-list workbooks from an Aspose.Cells template. Each method loads the
 * template, takes its first worksheet and fills a DataTable with one row per waybill. It imports
 * that table at a fixed start cell, saves the workbook to the export path with its extension
 * swapped for .xlsx, and returns that saved path. PrintCountingList_DM groups waybills by Number,
 * repeats group totals on each row, appends a grand-total row and merges the total cells of each
 * group vertically. PrintCountingCabinetList writes a container title, picks its columns from
 * LoginCompany, colours cells containing 敏感 red and writes sums below the data.
 * PrintCountingCabinetList_ZT writes the same title and a fixed wider column set, and the methods
 * share no state.
 */
using Aspose.Cells;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {

        /// <summary>
        /// 点木单
        /// </summary>
        /// <param name="sendWayBillCollection">运单集合</param>
        /// <param name="ExportPath">导出路径</param>
        public static string PrintCountingList_DM(UserSession userSession, string TemplatePath, string ExportPath, List<SendWaybillModel> sendWayBillCollection)
        {
            // Holds the returned path; it gets a value only just before saving, and any failure is
            // rethrown, so callers never receive the empty value.
            string fileName = "";

            try
            {
                // The template is opened fresh on every call and the result is saved under a
                // separate path.
                Workbook book = new Workbook(TemplatePath);
                Worksheet excelSheet = book.Worksheets[0];

                // Column order decides sheet column order because the import writes columns left
                // to right from column 0, putting AllQty, AllVolume and AllWeight at column
                // indexes 9, 10 and 11, which the merge step relies on. userSession is not read
                // anywhere in this method.
                DataTable dt = new DataTable();
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("ShippingMarksNumber", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("Length", typeof(decimal));
                dt.Columns.Add("Width", typeof(decimal));
                dt.Columns.Add("Height", typeof(decimal));
                dt.Columns.Add("Qty", typeof(decimal));
                dt.Columns.Add("Volume", typeof(decimal));
                dt.Columns.Add("Weight", typeof(decimal));
                dt.Columns.Add("AllQty", typeof(decimal));
                dt.Columns.Add("AllVolume", typeof(decimal));
                dt.Columns.Add("AllWeight", typeof(decimal));
                dt.Columns.Add("PackagingTypeName", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));

                // GroupBy keeps keys in order of first appearance and items in input order, so
                // rows with the same Number become adjacent in the table, which the merge loop
                // below needs.
                var groupWayBillNumber = sendWayBillCollection.GroupBy(w => w.Number).Select(g => new
                {
                    Number = g.Key,
                    TotalQty = g.Sum(x => Convert.ToDecimal(x.QTY)),
                    TotalVolume = g.Sum(x => Convert.ToDecimal(x.Volume)),
                    TotalWeight = g.Sum(x => Convert.ToDecimal(x.Weight)),
                    Items = g.ToList()
                }).ToList();

                // These are overwritten for every row with the current group's totals rather than
                // accumulated across groups.
                decimal TotalVolume = 0;       //总体积
                decimal TotalWeight = 0;       //总重量
                foreach (var WayBillGroup in groupWayBillNumber)
                {
                    foreach (var WayBillRow in WayBillGroup.Items)
                    {
                        // The group total is formatted to three decimals and parsed back, e.g.
                        // 1.23456 becomes "1.235" and then 1.235.
                        TotalVolume = ToolClass.Transformation.ToDecimal(WayBillGroup.TotalVolume.ToString("0.000"));
                        TotalWeight = ToolClass.Transformation.ToDecimal(WayBillGroup.TotalWeight.ToString("0.000"));

                        DataRow row = dt.NewRow();
                        row["Number"] = WayBillRow.Number;
                        row["ShippingMarksNumber"] = WayBillRow.ShippingMarksNumber;
                        row["GoodsName"] = WayBillRow.GoodsName;
                        row["Length"] = ToolClass.Transformation.ToDecimal(WayBillRow.Length);
                        row["Width"] = ToolClass.Transformation.ToDecimal(WayBillRow.Width);
                        row["Height"] = ToolClass.Transformation.ToDecimal(WayBillRow.Height);
                        row["Qty"] = ToolClass.Transformation.ToDecimal(WayBillRow.QTY);
                        row["Volume"] = ToolClass.Transformation.ToDecimal(WayBillRow.Volume);
                        row["Weight"] = ToolClass.Transformation.ToDecimal(WayBillRow.Weight);

                        // Formatting with "0" rounds the group quantity to a whole number, e.g.
                        // 12.6 gives "13" before conversion.
                        row["AllQty"] = ToolClass.Transformation.ToDecimal(WayBillGroup.TotalQty.ToString("0"));
                        row["AllVolume"] = TotalVolume;
                        row["AllWeight"] = TotalWeight;

                        row["PackagingTypeName"] = WayBillRow.PackagingTypeName.ToStr("");
                        row["Remarks"] = WayBillRow.Remarks.ToStr("");
                        dt.Rows.Add(row);
                    }
                }

                // The totals row leaves Number empty; it is built before being added, so the sums
                // below cover only waybill rows.
                DataRow totalRow = dt.NewRow();
                totalRow["Length"] = dt.AsEnumerable().Sum(s => ToolClass.Transformation.ToDecimal(s["Length"]));
                totalRow["Width"] = dt.AsEnumerable().Sum(s => ToolClass.Transformation.ToDecimal(s["Width"]));
                totalRow["Height"] = dt.AsEnumerable().Sum(s => ToolClass.Transformation.ToDecimal(s["Height"]));
                totalRow["Qty"] = dt.AsEnumerable().Sum(s => ToolClass.Transformation.ToDecimal(s["Qty"]));
                totalRow["Volume"] = dt.AsEnumerable().Sum(s => ToolClass.Transformation.ToDecimal(s["Volume"]));
                totalRow["Weight"] = dt.AsEnumerable().Sum(s => ToolClass.Transformation.ToDecimal(s["Weight"]));
                // Group totals repeat on every row of their waybill, so only the first row of each
                // Number group is summed: waybill A with two rows of AllQty 5 and waybill B with
                // AllQty 3 give 8, not 13.
                totalRow["AllQty"] = dt.AsEnumerable().GroupBy(s => s["Number"].ToString()).Sum(g => ToolClass.Transformation.ToDecimal(g.First()["AllQty"]));
                totalRow["AllVolume"] = dt.AsEnumerable().GroupBy(s => s["Number"].ToString()).Sum(g => ToolClass.Transformation.ToDecimal(g.First()["AllVolume"]));
                totalRow["AllWeight"] = dt.AsEnumerable().GroupBy(s => s["Number"].ToString()).Sum(g => ToolClass.Transformation.ToDecimal(g.First()["AllWeight"]));
                // The table is then imported with no header row starting at sheet row 1, column 0,
                // so table row i lands on sheet row i+1 and the template header in row 0 stays.
                dt.Rows.Add(totalRow);

                //表格导入数据
                excelSheet.Cells.ImportDataTable(dt, false, 1, 0);

                // tempstr tracks the current Number, while sN and eN are the first and last sheet
                // rows of its run, offset by one for the header row.
                string tempstr = "";
                int sN = 1;
                int eN = 1;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string temp = dt.Rows[i]["Number"].ToString();      //运单号
                    // On a Number change, a finished run spanning more than one row has its
                    // AllQty, AllVolume and AllWeight cells merged. For rows A, A, B: i=0 sets
                    // sN=eN=1, i=1 sets eN=2, and i=2 merges two rows from sheet row 1, then
                    // restarts at 3.
                    if (temp != tempstr)
                    {
                        if (i > 0 && sN < eN)
                        {
                            excelSheet.Cells.Merge(sN, 11, eN - sN + 1, 1);
                            excelSheet.Cells.Merge(sN, 9, eN - sN + 1, 1);
                            excelSheet.Cells.Merge(sN, 10, eN - sN + 1, 1);
                        }
                        tempstr = temp;
                        // The totals row has an empty Number, so after the last waybill it starts
                        // a run of its own.
                        sN = 1 + i;
                        eN = 1 + i;
                    }
                    else
                    {
                        eN = 1 + i;
                    }
                }
                // Handles the run still open after the loop, since merges inside the loop happen
                // only when the Number changes.
                if (sN < eN)
                {
                    excelSheet.Cells.Merge(sN, 11, eN - sN + 1, 1);
                    excelSheet.Cells.Merge(sN, 9, eN - sN + 1, 1);
                    excelSheet.Cells.Merge(sN, 10, eN - sN + 1, 1);
                }


                string FileName = Path.GetFileName(ExportPath);    //获取文件名称
                string extens = Path.GetExtension(ExportPath);      //获取文件扩展名
                // Swaps the extension for .xlsx, e.g. "out/list.xls" becomes "out/list.xlsx". An
                // ExportPath without an extension gives an empty old value, which makes Replace
                // throw.
                fileName = ExportPath.Replace(extens, ".xlsx");     //保存的文件名
                book.Save(fileName);

            }
            catch (Exception ex)
            {
                // Any failure while loading, filling or saving reaches the caller, so no
                // half-built path is returned.
                throw ex;
            }

            return fileName;
        }


        /// <summary>
        /// 点木货柜单
        /// </summary>
        /// <param name="userSession">当前登录用户信息</param>
        /// <param name="TemplatePath">模板路径</param>
        /// <param name="ExportPath">导出路径</param>
        /// <param name="containerSendModels">柜子信息</param>
        public static string PrintCountingCabinetList(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            string fileName = "";//生成的文件名
            try
            {
                Workbook book = new Workbook(TemplatePath);
                // Only the first worksheet of the template is filled.
                Worksheet excelSheet = book.Worksheets[0];

                //表头格式化
                var title = string.Empty;
                // The title goes into cell A1, built from the container's internal number, loading
                // date, external number and seal number.
                title = string.Format
               ("No:{0}    {1}装柜   柜号:{2}    封号:{3}",
                containerSendModels.InsideNO, containerSendModels.LoadingDate, containerSendModels.ExternalNO,
                containerSendModels.TitleNO);

                excelSheet.Cells[0, 0].PutValue(title);
                DataTable dt = new DataTable();
                #region  //表头
                // Column sets depend on LoginCompany. For the first three listed companies the
                // order is No, Number, ShippingMarksNumber, GoodsName, QTY, RealityQTY, Volume,
                // Weight. Otherwise it is No, Number, ShippingMarksNumber, an optional
                // GoodsNatureName, then Volume, QTY, RealityQTY, GoodsName, Weight, and the totals
                // positions further down match these orders.
                dt.Columns.Add("No", typeof(string));
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("ShippingMarksNumber", typeof(string));
                if (userSession != null && (userSession.LoginCompany == "旭晨" || userSession.LoginCompany == "铭盛" || userSession.LoginCompany == "利昇"))
                {
                    dt.Columns.Add("GoodsName", typeof(string));
                    dt.Columns.Add("QTY", typeof(string));
                    dt.Columns.Add("RealityQTY", typeof(string));
                    dt.Columns.Add("Volume", typeof(string));
                    dt.Columns.Add("Weight", typeof(string));
                }
                else
                {
                    if (userSession != null && userSession.LoginCompany == "亚泽")
                    {
                        dt.Columns.Add("GoodsNatureName", typeof(string));
                    }
                    dt.Columns.Add("Volume", typeof(decimal));
                    dt.Columns.Add("QTY", typeof(int));
                    dt.Columns.Add("RealityQTY", typeof(string));
                    dt.Columns.Add("GoodsName", typeof(string));
                    dt.Columns.Add("Weight", typeof(decimal));
                }



                // userSession must not be null: this check and later ones read LoginCompany
                // without the null guard used above.
                if (userSession.LoginCompany != "正欣" && userSession.LoginCompany != "三达")
                {
                    dt.Columns.Add("Remarks", typeof(string));
                    // This condition is true for every company except the first value it compares
                    // against, so SalerName is added for all others that got Remarks.
                    if (userSession.LoginCompany != "旭晨" || userSession.LoginCompany == "铭盛" || userSession.LoginCompany == "利昇")
                        dt.Columns.Add("SalerName", typeof(string));
                }
                // StorageDate always follows the company-specific columns, and ShelfNO comes last
                // only for the company that also gets GoodsNatureName.
                dt.Columns.Add("StorageDate", typeof(string));
                if (userSession != null && userSession.LoginCompany == "亚泽")
                {
                    dt.Columns.Add("ShelfNO", typeof(string));
                }
                #endregion


                #region 根据运单集合生成DataTable
                int num = 1;        //序号
                int sumQTY = 0;     //总件数
                decimal sumVolume = 0;   //总体积
                decimal sumWeight = 0;   //总重量
                // Data rows are imported at A3, so each waybill lands at sheet row index i+2.
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow row = dt.NewRow();
                        // The column is named "No"; the DataRow indexer falls back to a
                        // case-insensitive match, so "NO" resolves to it. The value i+1 is a
                        // 1-based serial number.
                        row["NO"] = i + num;
                        row["Number"] = containerSendModels.SendWayBillCollection[i].Number;
                        row["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;

                        if (userSession != null && userSession.LoginCompany == "亚泽")
                        {
                            row["GoodsNatureName"] = containerSendModels.SendWayBillCollection[i].GoodsNatureName;
                            row["ShelfNO"] = containerSendModels.SendWayBillCollection[i].ShelfNO;
                        }

                        // Keeps the first 10 characters, the date part; a null or shorter
                        // StorageDate throws here.
                        row["StorageDate"] = containerSendModels.SendWayBillCollection[i].StorageDate.Substring(0, 10);

                        row["GoodsName"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        // Missing quantity, volume or weight is written as 0; in the first layout
                        // these columns are strings, so the value is stored as "0".
                        row["QTY"] = containerSendModels.SendWayBillCollection[i].QTY ?? 0;
                        row["RealityQTY"] = "";
                        row["Volume"] = containerSendModels.SendWayBillCollection[i].Volume ?? 0;
                        row["Weight"] = containerSendModels.SendWayBillCollection[i].Weight ?? 0;

                        // This mirrors the column check above, so Remarks and SalerName are only
                        // written when those columns exist. Two companies take SalerName from
                        // PickerName instead.
                        if (userSession != null && (userSession.LoginCompany != "正欣" && userSession.LoginCompany != "三达"))
                        {
                            row["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;
                            if (userSession.LoginCompany == "蓝翼" || userSession.LoginCompany == "正奇专线")
                            {
                                row["SalerName"] = containerSendModels.SendWayBillCollection[i].PickerName;
                            }
                            else if (userSession.LoginCompany != "旭晨" || userSession.LoginCompany == "铭盛" || userSession.LoginCompany == "利昇")
                            {
                                row["SalerName"] = containerSendModels.SendWayBillCollection[i].SalerName;
                            }
                        }

                        // For this company the otherwise blank RealityQTY column carries
                        // GoodsNatureName.
                        if (userSession.LoginCompany == "中运")
                        {
                            row["RealityQTY"] = containerSendModels.SendWayBillCollection[i].GoodsNatureName;
                        }
                        // A null QTY, Volume or Weight is boxed as null, which Convert turns into
                        // 0, so those rows add nothing to the sums.
                        sumQTY += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        sumVolume += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        sumWeight += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);

                        dt.Rows.Add(row);
                    }
                }

                #endregion

                // num is reused as the data row count to place the totals. Data fills row indexes
                // 2 to num+1 and the sums go to index num+3, e.g. 5 waybills put the sums at index
                // 8, Excel row 9.
                num = containerSendModels.SendWayBillCollection.Count;  //数据行数

                //表格导入内容
                excelSheet.Cells.ImportDataTable(dt, false, "A3");

                //设置样式
                Style titleStyleB = excelSheet.Cells[2, 5].GetStyle();
                // Starts from the style of the first data cell in column index 5 and switches it
                // to red, centred text. Column 5 is RealityQTY unless the extra GoodsNatureName
                // column shifts it.
                titleStyleB.Font.Color = Color.Red;
                titleStyleB.VerticalAlignment = TextAlignmentType.Center;
                titleStyleB.HorizontalAlignment = TextAlignmentType.Center;
                for (int i = 2; i < excelSheet.Cells.MaxDataRow; i++)
                {
                    if (excelSheet.Cells[i, 5].Value != null &&
                        excelSheet.Cells[i, 5].Value.ToString().Contains("敏感"))
                    {
                        // SetStyle replaces the whole style of each matching cell with this copied
                        // one.
                        excelSheet.Cells[i, 5].SetStyle(titleStyleB);
                    }
                }

                //添加总计行
                int index = 0;
                // These column indexes match the positions of Volume, QTY and Weight in the first
                // layout.
                if (userSession.LoginCompany == "旭晨" || userSession.LoginCompany == "铭盛" || userSession.LoginCompany == "利昇")
                {
                    excelSheet.Cells[3 + num, 6].PutValue(sumVolume);
                    excelSheet.Cells[3 + num, 4].PutValue(sumQTY);
                    excelSheet.Cells[3 + num, 7].PutValue(sumWeight);
                }
                else
                {
                    // The extra GoodsNatureName column moves Volume, QTY and Weight one column to
                    // the right.
                    if (userSession.LoginCompany == "亚泽")
                        index = 1;
                    excelSheet.Cells[3 + num, 3+index].PutValue(sumVolume);
                    excelSheet.Cells[3 + num, 4+index].PutValue(sumQTY);
                    excelSheet.Cells[3 + num, 7+index].PutValue(sumWeight);
                }

                string FileName = Path.GetFileName(ExportPath);    //获取文件名称
                string extens = Path.GetExtension(ExportPath);      //获取文件扩展名
                fileName = ExportPath.Replace(extens, ".xlsx");     //保存的文件名
                book.Save(fileName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileName;
        }

        /// <summary>
        /// 整托车点木货柜单
        /// </summary>
        /// <param name="userSession">当前登录用户信息</param>
        /// <param name="TemplatePath">模板路径</param>
        /// <param name="ExportPath">导出路径</param>
        /// <param name="containerSendModels">柜子信息</param>
        public static string PrintCountingCabinetList_ZT(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            string fileName = "";//生成的文件名
            try
            {
                Workbook book = new Workbook(TemplatePath);
                Worksheet excelSheet = book.Worksheets[0];

                //表头格式化
                var title = string.Format
               ("No:{0}    {1}装柜   柜号:{2}    封号:{3}",
                containerSendModels.InsideNO, containerSendModels.LoadingDate, containerSendModels.ExternalNO,
                containerSendModels.TitleNO);

                // Same title format as the general cabinet list, written to A1.
                excelSheet.Cells[0, 0].PutValue(title);
                DataTable dt = new DataTable();
                #region  //表头
                // This fixed set of 20 columns is used for every company; userSession is never
                // read in this method. Rows are imported from A4, leaving the first three template
                // rows untouched.
                dt.Columns.Add("StorageDate", typeof(string));
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("PortName", typeof(string));
                dt.Columns.Add("ShippingMethodName", typeof(string));
                dt.Columns.Add("ShippingChannelName", typeof(string));
                dt.Columns.Add("STOCKNAME", typeof(string));
                dt.Columns.Add("ExpressNo", typeof(string));
                dt.Columns.Add("ShelfNO", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("Quality", typeof(string));
                dt.Columns.Add("QTY", typeof(int));
                dt.Columns.Add("Length", typeof(decimal));
                dt.Columns.Add("Width", typeof(decimal));
                dt.Columns.Add("Height", typeof(decimal));
                dt.Columns.Add("UnitWeight", typeof(decimal));
                dt.Columns.Add("Weight", typeof(decimal));
                dt.Columns.Add("Volume", typeof(decimal));
                dt.Columns.Add("Remarks", typeof(string));
                dt.Columns.Add("WayBillRemarks", typeof(string));
                #endregion


                #region 根据运单集合生成DataTable
                int num = 1;        //序号
                int sumQTY = 0;     //总件数
                decimal sumVolume = 0;   //总体积
                decimal sumWeight = 0;   //总重量
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow row = dt.NewRow();
                        // Prefers ExStorageDate, falls back to StorageDate, and uses an empty
                        // string when both are null; either date is cut to its first 10
                        // characters.
                        row["StorageDate"] = containerSendModels.SendWayBillCollection[i].ExStorageDate != null ? containerSendModels.SendWayBillCollection[i].ExStorageDate.Substring(0, 10) : containerSendModels.SendWayBillCollection[i].StorageDate != null ? containerSendModels.SendWayBillCollection[i].StorageDate.Substring(0, 10) : "";
                        row["Marks"] = containerSendModels.SendWayBillCollection[i].Marks;
                        row["Number"] = containerSendModels.SendWayBillCollection[i].Number;
                        row["PortName"] = containerSendModels.SendWayBillCollection[i].PortName;
                        row["ShippingMethodName"] = containerSendModels.SendWayBillCollection[i].ShippingMethodName;
                        row["ShippingChannelName"] = containerSendModels.SendWayBillCollection[i].ShippingChannelName;
                        row["STOCKNAME"] = containerSendModels.SendWayBillCollection[i].StockName;
                        row["ExpressNo"] = containerSendModels.SendWayBillCollection[i].ExpressNo;
                        // Uses ExShelfNO when ShelfNO is null, empty or whitespace.
                        row["ShelfNO"] = string.IsNullOrWhiteSpace(containerSendModels.SendWayBillCollection[i].ShelfNO) ? containerSendModels.SendWayBillCollection[i].ExShelfNO : containerSendModels.SendWayBillCollection[i].ShelfNO;
                        row["GoodsName"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        row["Quality"] = containerSendModels.SendWayBillCollection[i].Quality;
                        row["QTY"] = containerSendModels.SendWayBillCollection[i].QTY;
                        // These strings are converted to the column's decimal type when assigned
                        // to the row.
                        row["Length"] = containerSendModels.SendWayBillCollection[i].Length.ToString();
                        row["Width"] = containerSendModels.SendWayBillCollection[i].Width.ToString();
                        row["Height"] = containerSendModels.SendWayBillCollection[i].Height.ToString();
                        // Unit weight, weight and volume that are not above zero are written as
                        // "0".
                        row["UnitWeight"] = containerSendModels.SendWayBillCollection[i].UnitWeight > 0 ? containerSendModels.SendWayBillCollection[i].UnitWeight.ToString() : "0";
                        row["Weight"] = containerSendModels.SendWayBillCollection[i].Weight > 0 ? containerSendModels.SendWayBillCollection[i].Weight.ToString() : "0";
                        row["Volume"] = containerSendModels.SendWayBillCollection[i].Volume > 0 ? containerSendModels.SendWayBillCollection[i].Volume.ToString() : "0";
                        row["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;
                        row["WayBillRemarks"] = containerSendModels.SendWayBillCollection[i].WayBillRemarks;
                        dt.Rows.Add(row);
                    }
                }

                #endregion

                num = containerSendModels.SendWayBillCollection.Count;  //数据行数

                //表格导入内容
                excelSheet.Cells.ImportDataTable(dt, false, "A4");
                int index = 0;
                string FileName = Path.GetFileName(ExportPath);    //获取文件名称
                string extens = Path.GetExtension(ExportPath);      //获取文件扩展名
                fileName = ExportPath.Replace(extens, ".xlsx");     //保存的文件名
                // As in the other methods, the extension is swapped for .xlsx before saving, and
                // that path is returned.
                book.Save(fileName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileName;
        }
    }
}
