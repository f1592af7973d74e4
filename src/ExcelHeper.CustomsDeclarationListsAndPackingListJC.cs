/*
 * Fills Excel templates through Aspose.Cells to produce a packing list and several customs
 * declaration lists from waybill models. Each method loads the workbook at TemplatePath and builds
 * a DataTable whose column order matches the template's columns. It imports that table from a
 * fixed start cell, writes totals or header values into fixed cells, and saves the workbook beside
 * ExportPath with the extension swapped for .xlsx, returning that path. The methods share no
 * state, and none of them reads the userSession argument. Exceptions are caught and rethrown to
 * the caller, so a failed run returns no path.
 */
using System;
using System.Collections.Generic;
using System.IO;

using MIROVIA.Services.LY.Model;
using System.Data;
using Aspose.Cells;
using System.Drawing;
using Aspose.Cells.Drawing;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        #region 井程运单打印模板 +string PrintPackingList_JC(UserSession userSession, string TemplatePath, string ExportPath, List<JCWayBillModel> wayBillModel)
        /// <summary>
        /// 井程运单打印模板
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static string PrintPackingList_JC(UserSession userSession, string TemplatePath, string ExportPath, List<JCWayBillModel> wayBillModel)
        {
            // Gives each waybill its own copy of the first template sheet, named by its Number,
            // lists that waybill's details from row 4 and writes quantity, weight and volume
            // totals below them; e.g. 3 waybills yield sheets at indexes 0, 1 and 2.
            string excelName = "";
            try
            {               
                Workbook workbook = new Workbook(TemplatePath);//工作簿
                if (wayBillModel != null && wayBillModel.Count > 0)
                {
                    // All copies are made from sheet 0 before any sheet is filled, so each copy
                    // starts as the blank template; n waybills need n-1 copies because sheet 0
                    // itself serves the first waybill.
                    for (int i = 0; i < wayBillModel.Count - 1; i++)
                    {
                        int num = workbook.Worksheets.AddCopy(0);
                    }
                }
                if (wayBillModel != null && wayBillModel.Count > 0)
                {
                    // Sheet index k matches waybill index k because the copies were appended in
                    // order after sheet 0.
                    for (int k = 0; k < wayBillModel.Count; k++)
                    {
                        Worksheet sheet = workbook.Worksheets[k];
                        workbook.Worksheets[k].Name = wayBillModel[k].Number;

                        // Column order fixes the template columns, A GoodsEnName through I
                        // Volume_V; the columns left blank keep the later values aligned under
                        // their headers.
                        DataTable dl = new DataTable();
                        dl.Columns.Add("GoodsEnName", typeof(string));
                        dl.Columns.Add("GoodsName", typeof(string));
                        dl.Columns.Add("Material", typeof(string));
                        dl.Columns.Add("QTY", typeof(string));
                        dl.Columns.Add("QTY_V", typeof(string));
                        dl.Columns.Add("PCS", typeof(string));
                        dl.Columns.Add("NetWeight", typeof(string));
                        dl.Columns.Add("Weight_V", typeof(string));
                        dl.Columns.Add("Volume_V", typeof(string));

                        // Totals are declared inside the loop, so they restart at zero for each
                        // waybill's sheet.
                        int count = 0;
                        int sumQTY = 0;
                        decimal sumWeight = 0;
                        decimal sumVolume = 0;

                        foreach (var vol in wayBillModel[k].wayBillDetailModel)
                        {
                            DataRow dr = dl.NewRow();
                            dr["GoodsEnName"] = "";
                            dr["GoodsName"] = wayBillModel[k].GoodsName;
                            dr["Material"] = "";
                            dr["QTY"] = "";
                            dr["QTY_V"] = vol.QTY_V;
                            dr["PCS"] = "";
                            dr["NetWeight"] = "";
                            // Weight and volume are rounded to three decimals, e.g. 1.23456
                            // becomes 1.235; a null value writes 0.
                            dr["Weight_V"] = vol.Weight_V != null ? Math.Round(Convert.ToDecimal(vol.Weight_V), 3) : 0;
                            dr["Volume_V"] = vol.Volume_V != null ? Math.Round(Convert.ToDecimal(vol.Volume_V), 3) : 0;
                            dl.Rows.Add(dr);

                            // The sums use the same rounded values as the rows, so the totals
                            // agree with what is printed; a QTY_V that does not convert to an
                            // integer throws, and the whole export fails.
                            sumQTY += vol.QTY_V != null ? Convert.ToInt32(vol.QTY_V) : 0;
                            sumWeight += vol.Weight_V != null ? Math.Round(Convert.ToDecimal(vol.Weight_V), 3) : 0;
                            sumVolume += vol.Volume_V != null ? Math.Round(Convert.ToDecimal(vol.Volume_V), 3) : 0;

                        }
                        // Imports without a header row, starting at cell A4 (row index 3).
                        sheet.Cells.ImportDataTable(dl, false, "A" + (4));
                        count = wayBillModel[k].wayBillDetailModel.Count;
                        // Totals go in row index 4 + count, under QTY_V (column E), Weight_V (H)
                        // and Volume_V (I); e.g. 2 detail rows fill indexes 3 and 4 and the totals
                        // land at index 6.
                        sheet.Cells[4 + count, 4].PutValue(sumQTY);
                        sheet.Cells[4 + count, 7].PutValue(sumWeight);
                        sheet.Cells[4 + count, 8].PutValue(sumVolume);
                    }
                }
                string ext = Path.GetExtension(ExportPath);//文件拓展名                                                        

                // The output name keeps ExportPath but ends in .xlsx, e.g. out.xls becomes
                // out.xlsx.
                excelName = ExportPath.Replace(ext, ".xlsx");
                workbook.Save(excelName);
            }
            catch (Exception ex)
            {
                // Rethrows to the caller, so nothing is returned when any step fails.
                throw ex;
            }
            return excelName;
        }
        #endregion

        #region 打印报关单 PrintCustomsDeclarationList_DGJ(UserSession userSession, string TemplatePath, string ExportPath, List<DGJPrintWayBillModel> wayBillVolumeModels)
        /// <summary>
        /// 打印报关单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="wayBillVolumeModels"></param>
        /// <returns></returns>
        public static string PrintCustomsDeclarationList_DGJ(UserSession userSession, string TemplatePath, string ExportPath, List<DGJPrintWayBillModel> wayBillVolumeModels)
        {
            // Writes one declaration sheet, with header cells taken from the first waybill and
            // then one row per waybill starting at A4.
            string excelName = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);//工作簿
                Worksheet sheet = workbook.Worksheets[0];//工作表

                DataTable dl = new DataTable();
                dl.Columns.Add("ExpressNumber", typeof(string));
                dl.Columns.Add("Marks", typeof(string));
                dl.Columns.Add("QTY", typeof(string));
                dl.Columns.Add("Volume", typeof(string));
                dl.Columns.Add("Tax", typeof(string));
                dl.Columns.Add("CustomerAddress", typeof(string));
                dl.Columns.Add("Consignees", typeof(string));
                dl.Columns.Add("Tel", typeof(string));
                dl.Columns.Add("Address", typeof(string));

                int count = 1;
                if (wayBillVolumeModels != null && wayBillVolumeModels.Count > 0)
                {
                    // Header values come only from the first model: InsideNO in A1, TitleNO in C1
                    // and the loading date, after a label, in F1.
                    sheet.Cells[0, 0].PutValue(wayBillVolumeModels[0].InsideNO);
                    sheet.Cells[0, 2].PutValue(wayBillVolumeModels[0].TitleNO);
                    sheet.Cells[0, 5].PutValue("STUFFING DATE:" + wayBillVolumeModels[0].LoadingDate);
                    for (int i = 0; i < wayBillVolumeModels.Count; i++)
                    {
                        DataRow dr = dl.NewRow();
                        dr["ExpressNumber"] = wayBillVolumeModels[i].ExpressNumber;
                        dr["Marks"] = wayBillVolumeModels[i].Marks;
                        dr["QTY"] = wayBillVolumeModels[i].QTY;
                        // For a numeric value, Volume and Tax print with at most three decimals
                        // and no trailing zeros, e.g. 2.500 prints as 2.5; a null value leaves the
                        // cell empty.
                        dr["Volume"] = wayBillVolumeModels[i].Volume != null ? string.Format("{0:0.###}", wayBillVolumeModels[i].Volume) : "";
                        dr["Tax"] = wayBillVolumeModels[i].Tax != null ? string.Format("{0:0.###}", wayBillVolumeModels[i].Tax) : "";
                        // Consignee, phone and the address parts are joined with commas in a fixed
                        // order; a null part adds nothing between its commas, e.g. a missing City
                        // gives "State,,Area".
                        dr["CustomerAddress"] = wayBillVolumeModels[i].Consignees + "," + wayBillVolumeModels[i].Tel + "," + wayBillVolumeModels[i].State + "," + wayBillVolumeModels[i].City + "," + wayBillVolumeModels[i].Area + "," + wayBillVolumeModels[i].Address + "," + wayBillVolumeModels[i].Postcode;
                        dr["Consignees"] = wayBillVolumeModels[i].Consignees;
                        dr["Tel"] = wayBillVolumeModels[i].Tel;
                        // The same join without consignee and phone fills the separate Address
                        // column.
                        dr["Address"] = wayBillVolumeModels[i].State + "," + wayBillVolumeModels[i].City + "," + wayBillVolumeModels[i].Area + "," + wayBillVolumeModels[i].Address + "," + wayBillVolumeModels[i].Postcode;
                        dl.Rows.Add(dr);
                    }
                }
                count = wayBillVolumeModels.Count;
                // Rows import from A4 without a header row.
                sheet.Cells.ImportDataTable(dl, false, "A" + (4));
                string ext = Path.GetExtension(ExportPath);//文件拓展名  
                excelName = ExportPath.Replace(ext, ".xlsx");
                workbook.Save(excelName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return excelName;
        }
        #endregion

        #region 打印报关单 PrintCustomsDeclarationList_DM(UserSession userSession, string TemplatePath, string ExportPath, List<DMCustomsClearanceWayBillModel> wayBillVolumeModels)
        /// <summary>
        /// 打印报关单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="wayBillVolumeModels"></param>
        /// <returns></returns>
        public static string PrintCustomsDeclarationList_DM(UserSession userSession, string TemplatePath, string ExportPath, List<DMCustomsClearanceWayBillModel> wayBillVolumeModels)
        {
            // Sorts waybills by shipping method code into two lists, "DB" and "TXB", each closed
            // by its own totals row. It then writes both sets of totals and their sum to the first
            // sheet. Waybills with any other code appear on no sheet and in no total.
            string excelName = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);//工作簿
                Worksheet sheet = workbook.Worksheets[0];//工作表
                // The template holds the summary at index 0, the "DB" list at index 1 and the
                // "TXB" list at index 2.
                Worksheet sheet1 = workbook.Worksheets[1];
                Worksheet sheet2 = workbook.Worksheets[2];

                //总件数
                int Dbvolume = 0;
                //序号
                int Txbvolume = 0;
                //计费体积
                decimal Dbsumvolume = 0;
                //重量
                decimal Dbsumweight = 0;
                //报关值
                decimal Dbsumvalue = 0;



                // Columns for the "DB" list, in template order from column A; this table is
                // imported at A6.
                DataTable dldb = new DataTable();
                dldb.Columns.Add("Marks", typeof(string));
                dldb.Columns.Add("GoodsName", typeof(string));
                dldb.Columns.Add("GoodsEnName", typeof(string));
                dldb.Columns.Add("QTY", typeof(string));
                dldb.Columns.Add("PCS", typeof(string));
                dldb.Columns.Add("Weight", typeof(string));
                dldb.Columns.Add("Volume", typeof(string));
                dldb.Columns.Add("ActualDeclaredValue", typeof(string));
                dldb.Columns.Add("Tel", typeof(string));
                dldb.Columns.Add("Address", typeof(string));
                dldb.Columns.Add("Consignees", typeof(string));
                dldb.Columns.Add("PostCode", typeof(string));


                //总件数
                int volume = 0;
                //计费体积
                decimal sumvolume = 0;
                //重量
                decimal sumweight = 0;
                //报关值
                decimal sumvalue = 0;
                // Columns for the "TXB" list. No and BagNo carry a running count, and "empty"
                // keeps column B blank.
                DataTable dldbs = new DataTable();

                dldbs.Columns.Add("No", typeof(string));
                dldbs.Columns.Add("empty", typeof(string));
                dldbs.Columns.Add("BagNo", typeof(string));
                dldbs.Columns.Add("Number", typeof(string));
                dldbs.Columns.Add("GoodsName", typeof(string));
                dldbs.Columns.Add("GoodsEnName", typeof(string));
                dldbs.Columns.Add("PCS", typeof(string));
                dldbs.Columns.Add("QTY", typeof(string));
                dldbs.Columns.Add("ActualDeclaredValue", typeof(string));
                dldbs.Columns.Add("Volume", typeof(string));
                dldbs.Columns.Add("Weight", typeof(string));
                dldbs.Columns.Add("Account", typeof(string));
                dldbs.Columns.Add("Tel", typeof(string));
                dldbs.Columns.Add("Address", typeof(string));
                dldbs.Columns.Add("Consignees", typeof(string));
                dldbs.Columns.Add("PostCode", typeof(string));
                if (wayBillVolumeModels != null && wayBillVolumeModels.Count > 0)
                {
                    for (int i = 0; i < wayBillVolumeModels.Count; i++)
                    {
                        // All four numbers are parsed for every waybill before the code check.
                        // Blank text counts as 0, while non-numeric text throws and aborts the
                        // export, even for a row whose code is neither list.
                        int qty = !string.IsNullOrWhiteSpace(wayBillVolumeModels[i].QTY) ? Convert.ToInt32(wayBillVolumeModels[i].QTY) : 0;
                        //计费体积
                        decimal volumes = !string.IsNullOrWhiteSpace(wayBillVolumeModels[i].Volume) ? Convert.ToDecimal(wayBillVolumeModels[i].Volume) : 0;
                        //重量
                        decimal weights = !string.IsNullOrWhiteSpace(wayBillVolumeModels[i].Weight) ? Convert.ToDecimal(wayBillVolumeModels[i].Weight) : 0;
                        //报关值
                        decimal values = !string.IsNullOrWhiteSpace(wayBillVolumeModels[i].ActualDeclaredValue) ? Convert.ToDecimal(wayBillVolumeModels[i].ActualDeclaredValue) : 0;
                        // Codes are compared exactly and case-sensitively.
                        if (wayBillVolumeModels[i].ShippingMethodNumber == "DB")
                        {
                            DataRow dr = dldb.NewRow();
                            dr["Marks"] = wayBillVolumeModels[i].Marks;
                            dr["GoodsName"] = wayBillVolumeModels[i].GoodsName;
                            dr["GoodsEnName"] = wayBillVolumeModels[i].GoodsEnName;
                            dr["QTY"] = wayBillVolumeModels[i].QTY;
                            // Each waybill counts as one piece in PCS.
                            dr["PCS"] = 1;
                            dr["Weight"] = wayBillVolumeModels[i].Weight != null ? string.Format("{0:0.##}", wayBillVolumeModels[i].Weight) : "";
                            dr["Volume"] = wayBillVolumeModels[i].Volume != null ? string.Format("{0:0.##}", wayBillVolumeModels[i].Volume) : "";
                            dr["ActualDeclaredValue"] = wayBillVolumeModels[i].ActualDeclaredValue != null ? string.Format("{0:0.##}", wayBillVolumeModels[i].ActualDeclaredValue) : "";
                            dr["Consignees"] = wayBillVolumeModels[i].Consignees;
                            dr["Tel"] = wayBillVolumeModels[i].Tel;
                            dr["Address"] = wayBillVolumeModels[i].Address;
                            dr["PostCode"] = wayBillVolumeModels[i].Postcode;
                            Dbvolume += qty;
                            Dbsumvolume += volumes;
                            Dbsumweight += weights;
                            Dbsumvalue += values;


                            dldb.Rows.Add(dr);
                        }
                        else if (wayBillVolumeModels[i].ShippingMethodNumber == "TXB")
                        {
                            // This counter advances only on "TXB" rows, so No and BagNo run 1, 2,
                            // 3 across "TXB" waybills whatever "DB" rows fall between them.
                            Txbvolume += 1;

                            DataRow dr = dldbs.NewRow();
                            dr["empty"] = "";
                            dr["No"] = Txbvolume;
                            dr["BagNo"] = Txbvolume;
                            dr["Number"] = wayBillVolumeModels[i].Number;
                            dr["GoodsName"] = wayBillVolumeModels[i].GoodsName;
                            dr["GoodsEnName"] = wayBillVolumeModels[i].GoodsEnName;
                            dr["PCS"] = 1;
                            dr["QTY"] = wayBillVolumeModels[i].QTY;
                            dr["ActualDeclaredValue"] = wayBillVolumeModels[i].ActualDeclaredValue;
                            dr["Volume"] = wayBillVolumeModels[i].Volume;
                            dr["Weight"] = wayBillVolumeModels[i].Weight;
                            // Every "TXB" row gets the same fixed account value.
                            dr["Account"] = "600678";
                            dr["Tel"] = wayBillVolumeModels[i].Tel;
                            dr["Consignees"] = wayBillVolumeModels[i].Consignees;
                            dr["Address"] = wayBillVolumeModels[i].Address;
                            dr["PostCode"] = wayBillVolumeModels[i].Postcode;
                            volume += qty;
                            sumvolume += volumes;
                            sumweight += weights;
                            sumvalue += values;


                            dldbs.Rows.Add(dr);
                        }
                    }
                }

                // The date and port come from the first waybill, whatever its code.
                string date = wayBillVolumeModels[0].LoadingDate;
                string PortName = wayBillVolumeModels[0].EndPortName;
                // "DB" sheet: date in B2, port in B3, and the quantity, volume and declared value
                // totals in B4, E4 and H4.
                sheet1.Cells[1, 1].PutValue(date);
                sheet1.Cells[2, 1].PutValue(PortName);
                sheet1.Cells[3, 1].PutValue(Dbvolume);
                sheet1.Cells[3, 4].PutValue(Dbsumvolume);
                sheet1.Cells[3, 7].PutValue(Dbsumvalue);
                // The totals row is added as the last DataTable row with only its total columns
                // set, so it imports directly under the "DB" rows; the weight total appears only
                // here.
                DataRow drbly = dldb.NewRow();
                drbly["Weight"] = Dbsumweight;
                drbly["Volume"] = Dbsumvolume;
                drbly["QTY"] = Dbvolume;
                drbly["ActualDeclaredValue"] = Dbsumvalue;
                dldb.Rows.Add(drbly);
                sheet1.Cells.ImportDataTable(dldb, false, "A" + (6));
                // "TXB" sheet: the date goes in A2 and a fixed mark text in A3.
                sheet2.Cells[1, 0].PutValue("出货日期：" + date);
                sheet2.Cells[2, 0].PutValue("唛头（mark）：ninjavan");
                // Same closing totals row for the "TXB" list, imported from A5.
                DataRow drbls = dldbs.NewRow();
                drbls["Weight"] = sumweight;
                drbls["Volume"] = sumvolume;
                drbls["QTY"] = volume;
                drbls["ActualDeclaredValue"] = sumvalue;
                dldbs.Rows.Add(drbls);
                sheet2.Cells.ImportDataTable(dldbs, false, "A" + (5));
                #region 总计输入框
                // Summary sheet: rows 1 and 2 get their labels in column A and count, volume and
                // value labels in B, D and F, with the values in C, E and G; row 3 holds the
                // combined totals in B, D and F. Weight is not summarized here.
                sheet.Cells[0, 0].PutValue("DHL慢递");
                sheet.Cells[1, 0].PutValue("海运直派");
                sheet.Cells[2, 0].PutValue("总计");
                for (int i = 0; i < 2; i++)
                {
                    sheet.Cells[i, 1].PutValue("总件数");
                    sheet.Cells[i, 3].PutValue("总体积");
                    sheet.Cells[i, 5].PutValue("总价值");
                }
                // Row 1 takes the "TXB" totals and row 2 the "DB" totals; e.g. 2 "TXB" pieces and
                // 3 "DB" pieces give C1 = 2, C2 = 3 and B3 = 5.
                sheet.Cells[0, 2].PutValue(volume);
                sheet.Cells[0, 4].PutValue(sumvolume);
                sheet.Cells[0, 6].PutValue(sumvalue);

                sheet.Cells[1, 2].PutValue(Dbvolume);
                sheet.Cells[1, 4].PutValue(Dbsumvolume);
                sheet.Cells[1, 6].PutValue(Dbsumvalue);

                sheet.Cells[2, 1].PutValue((Dbvolume + volume));
                sheet.Cells[2, 3].PutValue((Dbsumvolume + sumvolume));
                sheet.Cells[2, 5].PutValue((Dbsumvalue + sumvalue));
                #endregion


                string ext = Path.GetExtension(ExportPath);//文件拓展名  
                excelName = ExportPath.Replace(ext, ".xlsx");
                workbook.Save(excelName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return excelName;
        }
        #endregion
        #region 打印报关单
        /// <summary>
        /// Lists each waybill's marks, quantity, volume and goods name into columns A to D from row
        /// 2 of the first sheet, with no totals row.
        /// </summary>
        public static string PrintCustomsDeclarationList_MINGSU(UserSession userSession, string TemplatePath, string ExportPath, List<WayBillVolumeModel> wayBillVolumeModels)
        {
            string excelName = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);//工作簿
                Worksheet sheet = workbook.Worksheets[0];//工作表

                // The column names do not matter, only their order, which maps them to columns A
                // to D.
                DataTable dl = new DataTable();
                dl.Columns.Add("a", typeof(string));
                dl.Columns.Add("b", typeof(string));
                dl.Columns.Add("c", typeof(string));
                dl.Columns.Add("d", typeof(string));


                if (wayBillVolumeModels != null && wayBillVolumeModels.Count > 0)
                {

                    for (int i = 0; i < wayBillVolumeModels.Count; i++)
                    {
                        DataRow dr = dl.NewRow();
                        dr["a"] = wayBillVolumeModels[i].Marks;
                        dr["b"] = wayBillVolumeModels[i].CWQTY;
                        // Volume is written with at most two decimals; a null value leaves the
                        // cell empty.
                        dr["c"] = wayBillVolumeModels[i].CWVolume != null ? string.Format("{0:0.##}", wayBillVolumeModels[i].CWVolume) : "";
                        dr["d"] = wayBillVolumeModels[i].CWGoodsName;
                        dl.Rows.Add(dr);
                    }
                }
                sheet.Cells.ImportDataTable(dl, false, "A" + (2));
                string ext = Path.GetExtension(ExportPath);//文件拓展名  
                excelName = ExportPath.Replace(ext, ".xlsx");
                workbook.Save(excelName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return excelName;
        }
        #endregion
        #region 打印报关单
        /// <summary>
        /// Writes one row per waybill from row 3 and works out a total for each row. It then puts
        /// grand totals under the last row. Where an image download succeeds, the picture path in
        /// column C is replaced by an embedded thumbnail, and every non-empty path gets a link to
        /// the stored image.
        /// </summary>
        public static string PrintCustomsDeclarationList(UserSession userSession, string TemplatePath, string ExportPath, List<WayBillVolumeModel> wayBillVolumeModels)
        {
            string excelName = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);//工作簿
                Worksheet sheet = workbook.Worksheets[0];//工作表

                // Columns map to A through N in this order; the totals and picture code below rely
                // on Picture at C, TotalPcs at E, QTY at F, TotalWeight at H and TotalVolume at M.
                DataTable dl = new DataTable();
                dl.Columns.Add("CustomerName", typeof(string));
                dl.Columns.Add("GoodsName", typeof(string));
                dl.Columns.Add("Picture", typeof(string));
                dl.Columns.Add("PCS", typeof(string));
                dl.Columns.Add("TotalPcs", typeof(string));
                dl.Columns.Add("QTY", typeof(string));
                dl.Columns.Add("Weight", typeof(string));
                dl.Columns.Add("TotalWeight", typeof(string));
                dl.Columns.Add("Length", typeof(string));
                dl.Columns.Add("Width", typeof(string));
                dl.Columns.Add("Height", typeof(string));
                dl.Columns.Add("Volume", typeof(string));
                dl.Columns.Add("TotalVolume", typeof(string));
                dl.Columns.Add("Remarks", typeof(string));

                // count is later set to the waybill count to place the totals row.
                int count = 1;
                int sumpcj = 0;
                decimal sumvolume = 0;
                decimal sumweight = 0;
                if (wayBillVolumeModels != null && wayBillVolumeModels.Count > 0)
                {

                    for (int i = 0; i < wayBillVolumeModels.Count; i++)
                    {
                        DataRow dr = dl.NewRow();
                        dr["CustomerName"] = wayBillVolumeModels[i].CustomerName;
                        dr["GoodsName"] = wayBillVolumeModels[i].GoodsName;
                        dr["Picture"] = wayBillVolumeModels[i].Picture;
                        dr["PCS"] = wayBillVolumeModels[i].PCS;
                        dr["QTY"] = wayBillVolumeModels[i].QTY;
                        dr["Weight"] = wayBillVolumeModels[i].Weight != null ? string.Format("{0:0.##}", wayBillVolumeModels[i].Weight) : "";
                        dr["Volume"] = wayBillVolumeModels[i].Volume != null ? string.Format("{0:0.###}", wayBillVolumeModels[i].Volume) : "";
                        dr["Length"] = wayBillVolumeModels[i].Length != null ? string.Format("{0:0.##}", wayBillVolumeModels[i].Length) : "";
                        dr["Width"] = wayBillVolumeModels[i].Width != null ? string.Format("{0:0.##}", wayBillVolumeModels[i].Width) : "";
                        dr["Height"] = wayBillVolumeModels[i].Height != null ? string.Format("{0:0.##}", wayBillVolumeModels[i].Height) : "";

                        // When IsFullVolume is "1", the row's figures already cover the whole
                        // line, so the totals copy PCS, Weight and Volume unchanged; otherwise
                        // they are per unit and multiplied by QTY.
                        if (wayBillVolumeModels[i].IsFullVolume == "1")//是否整体
                        {
                            dr["TotalPcs"] = wayBillVolumeModels[i].PCS;
                            dr["TotalWeight"] = dr["Weight"];
                            dr["TotalVolume"] = dr["Volume"];
                        }
                        else
                        {
                            // E.g. PCS 2, QTY 3, Weight 1.5 and Volume 0.02 give TotalPcs 6,
                            // TotalWeight 4.5 and TotalVolume 0.06; a null factor makes the
                            // product null, which Convert.ToDecimal turns into 0.
                            dr["TotalPcs"] = wayBillVolumeModels[i].PCS * wayBillVolumeModels[i].QTY;
                            dr["TotalWeight"] = Convert.ToDecimal(wayBillVolumeModels[i].Weight * wayBillVolumeModels[i].QTY).ToString("0.##");
                            dr["TotalVolume"] = Convert.ToDecimal(wayBillVolumeModels[i].Volume * wayBillVolumeModels[i].QTY).ToString("0.###");
                        }

                        // The count total adds QTY, not TotalPcs. The weight and volume totals
                        // re-read the formatted row strings, so they add the rounded values, and
                        // an empty string counts as 0.
                        sumpcj += Convert.ToInt32(wayBillVolumeModels[i].QTY);
                        sumvolume += !string.IsNullOrEmpty(dr["TotalVolume"].ToString()) ? Convert.ToDecimal(dr["TotalVolume"]) : 0;
                        sumweight += !string.IsNullOrEmpty(dr["TotalWeight"].ToString()) ? Convert.ToDecimal(dr["TotalWeight"]) : 0;
                        dl.Rows.Add(dr);
                    }
                }
                count = wayBillVolumeModels.Count;
                // Rows import from A3 (index 2), so n rows fill indexes 2 to n+1 and the totals
                // row at 2 + count sits directly below them.
                sheet.Cells.ImportDataTable(dl, false, "A" + (3));
                // Totals go under QTY (F), TotalVolume (M) and TotalWeight (H); volume and weight
                // are written as formatted text.
                sheet.Cells[2 + count, 5].PutValue(sumpcj);
                sheet.Cells[2 + count, 12].PutValue(sumvolume.ToString("0.###"));
                sheet.Cells[2 + count, 7].PutValue(sumweight.ToString("0.##"));

                #region 添加图片
                //给图片添加超链接
                for (int i = 2; i < wayBillVolumeModels.Count + 2; i++)
                {
                    // Scans the imported rows, indexes 2 to count+1, in column C; a blank or empty
                    // cell is skipped.
                    if (sheet.Cells[i, 2].Value != null && !string.IsNullOrWhiteSpace(sheet.Cells[i, 2].Value.ToString()))
                    {

                        // Only the text after the last '/' is kept as the storage key, e.g.
                        // a/b/c.jpg gives c.jpg, which is appended to a fixed base address to form
                        // the link.
                        string[] str = sheet.Cells[i, 2].Value.ToString().Split('/');
                        string url = "http://oss.imagestore.example/" + str[str.Length - 1];

                        // The link covers the single column C cell of that row; the screen tip
                        // shows the zero-based index i.
                        int iDl = sheet.Hyperlinks.Add(i, 2, 1, 1, url);
                        Hyperlink hyperLink = sheet.Hyperlinks[iDl];
                        hyperLink.ScreenTip = string.Format("提示：这是第{0}行，第3列", i);
                        hyperLink.TextToDisplay = "";

                        // The image downloads to a temporary file named like ExportPath but ending
                        // in .png; this overwrites excelName, and every row reuses the same
                        // temporary path.
                        string ext = Path.GetExtension(ExportPath);//文件拓展名  
                        excelName = ExportPath.Replace(ext, ".png");

                        // GetObject reports whether the download succeeded; on false the link
                        // stays and the cell keeps its original text.
                        bool isTrue = OSSHelper.GetObject(str[str.Length - 1], excelName);
                        // The display text ends up as the full address, replacing the empty text
                        // set just before.
                        hyperLink.TextToDisplay = url;
                        if (isTrue)
                        {
                            try
                            {
                                // The picture is anchored at the cell, moves and resizes with it
                                // and is sized 60 by 60. Once it is added, the temporary file is
                                // deleted and the cell text cleared, so only the picture shows.
                                // Any failure in this block is swallowed, and the row stays as far
                                // as it got.
                                int index = sheet.Pictures.Add(i, 2, excelName);
                                Picture picture = sheet.Pictures[index];
                                picture.Placement = PlacementType.MoveAndSize;//随单元格移动和调整大小  
                                picture.BorderLineColor = Color.White; // 图片的边线颜色  
                                picture.BorderWeight = 3;   //图片的边线宽度  
                                picture.LeftCM = 0.2;  // 图片的左边沿位置  
                                picture.TopCM = 0.2;   //图片的顶端位置  
                                picture.Height = 60; //图片的高度  
                                picture.Width = 60;    //图片的宽度  
                                if (File.Exists(excelName))
                                {
                                    //删除文件
                                    File.Delete(excelName);
                                }
                                sheet.Cells[i, 2].PutValue("");
                            }
                            catch { }
                        }
                    }
                }
                #endregion
                
                string ext1 = Path.GetExtension(ExportPath);//文件拓展名  
                // excelName was last set to the temporary .png path, so it is rebuilt here with the
                // .xlsx name before saving and returning.
                excelName = ExportPath.Replace(ext1, ".xlsx");
                workbook.Save(excelName);
            }
            catch (Exception ex)
            {
                // Rethrows to the caller, so no path is returned when loading, downloading or
                // saving fails outside the inner picture block.
                throw ex;
            }
            return excelName;
        }
        #endregion

    }
}
