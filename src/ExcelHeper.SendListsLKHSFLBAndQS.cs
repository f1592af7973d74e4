/*
 * Builds shipment-list Excel workbooks from Aspose.Cells templates, with one worksheet per
 * consignment, in four layouts (LK, HS, FLB and QS). It also has a helper that gives a volume
 * line's share of its totals. Each export loads the template at TemplatePath and copies a template
 * sheet once for every consignment after the first. It then fills each sheet by fixed cell
 * positions from the matching ContainerSendWayBillModel and saves an .xlsx next to ExportPath,
 * with the first sheet active, returning that path. LK also collects every volume line into a
 * summary on sheet 0, HS lists per-line dimensions with totals, and FLB and QS write header fields
 * and charges and show or hide template pictures by the start of Marks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Aspose.Cells;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// Returns the line's share of its consignment total: Volume/TVolume when BillingMethod is
        /// "1", Weight/TWeight when it is "0". For example, Volume 2 against TVolume 8 gives 0.25.
        /// The result is 0 when UnitPrice is not positive, the billing method is blank or any other
        /// code, or either operand of the chosen pair is not positive. The positive checks also
        /// keep the division away from a zero divisor.
        /// </summary>
        public static decimal GetPercentage(ContainerWayBillVolumeModel containerWayBillVolumes)
        {
            decimal percentage = 0;
            if (containerWayBillVolumes.UnitPrice > 0 && !string.IsNullOrWhiteSpace(containerWayBillVolumes.BillingMethod))
            {
                if (containerWayBillVolumes.BillingMethod == "1")
                {
                    if (containerWayBillVolumes.Volume > 0 && containerWayBillVolumes.TVolume>0)
                    {
                        percentage = (decimal)(containerWayBillVolumes.Volume / containerWayBillVolumes.TVolume);
                    }
                }
                else if (containerWayBillVolumes.BillingMethod == "0")
                {
                    if (containerWayBillVolumes.Weight > 0 && containerWayBillVolumes.TWeight > 0)
                    {
                        percentage = (decimal)(containerWayBillVolumes.Weight / containerWayBillVolumes.TWeight);
                    }
                }
            }
            return percentage;
        }

        #region 导出LK发货清单
        /// <summary>
        /// Template sheet 0 is the summary and sheet 1 is the consignment layout, so consignment i
        /// is written to sheet i + 1. Every volume line of every consignment is added both to one
        /// shared summary table and to that consignment's own detail table, and the running QTY,
        /// volume and weight totals are written under the summary. The list must hold at least one
        /// consignment, because the summary sheet is named from element 0.
        /// </summary>
        public static string ExportSendList_LK(UserSession userSession, string TemplatePath, string ExportPath,
               List<ContainerSendWayBillModel> containerSendWayBills)
        {
            // Multiplies volume into charge volume, both per line and in the totals row; for
            // example, a volume of 1.5 gives 300.
            int ChargeVolumeWeight = 200;//立方体转换系数
            string url = "";
            try
            {
                //创建文件副本
                Workbook workbook = new Workbook(TemplatePath);
                // Copies sheet 1 Count - 1 times, so that with sheet 1 itself there is one
                // consignment sheet per model at indexes 1..Count. Sheet 0 stays the only summary
                // sheet.
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int sheetIndex = workbook.Worksheets.AddCopy(1);//不需要复制 Sheet1
                }
                string importPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                string filePath = string.Format(@"{0}\{1}", importPath, ExportFilePath.PeersPath);
                //创建父表格，用于合并数据
                DataTable parentDataTable = new DataTable();
                // Column order is the order the values land in, starting at column A of the
                // summary sheet, so QTY, Weight, Volume and ChargeVolume fall in columns 6 to 9
                // (zero-based), where the totals row writes its sums. DistributionMethod and
                // DistributionRemarks are never set, so they import as empty cells.
                parentDataTable.Columns.Add("Number", typeof(string));
                parentDataTable.Columns.Add("Marks", typeof(string));
                parentDataTable.Columns.Add("LoadingDate", typeof(string));
                parentDataTable.Columns.Add("GoodsNatureName", typeof(string));
                parentDataTable.Columns.Add("ShippingMethodName", typeof(string));
                parentDataTable.Columns.Add("GoodsName", typeof(string));
                parentDataTable.Columns.Add("QTY", typeof(int));
                parentDataTable.Columns.Add("Weight", typeof(decimal));
                parentDataTable.Columns.Add("Volume", typeof(decimal));
                parentDataTable.Columns.Add("ChargeVolume", typeof(decimal));
                parentDataTable.Columns.Add("DistributionMethod", typeof(string));
                parentDataTable.Columns.Add("DistributionRemarks", typeof(string));
                parentDataTable.Columns.Add("ShipToContact", typeof(string));
                parentDataTable.Columns.Add("ShipToTel", typeof(string));
                parentDataTable.Columns.Add("ShipAddress", typeof(string));
                parentDataTable.Columns.Add("ShipToState", typeof(string));
                int totalQTY = 0;//总件数
                decimal totalVolume = 0;//总立方
                decimal totalWeight = 0;//总毛重
                // Shares the loop index with the sheet offset: model i fills worksheet i + 1. A
                // consignment with no volume lines only gets its sheet renamed, and its header
                // cells and detail rows stay as the template has them.
                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    int rowNumber = 1;
                    Worksheet consignmentSheet = workbook.Worksheets[(i + 1)];
                    // The sheet name is built from Marks with special characters replaced by "-",
                    // plus the consignment Id.
                    consignmentSheet.Name = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[i].Marks, "-"), $"{containerSendWayBills[i].Id}");

                    if (containerSendWayBills[i].WayBillVolumeCollection != null && containerSendWayBills[i].WayBillVolumeCollection.Count > 0)
                    {
                        List<ContainerWayBillVolumeModel> wayBillVolumeCollection = containerSendWayBills[i].WayBillVolumeCollection;
                        //填充明细数据
                        //创建一张新的表
                        DataTable childrenDataTable = new DataTable();
                        // Number_k, QTY_k, Weight_k0 and Weight_k1 are never filled, so they
                        // import as blank columns A, F, H and I. This puts Number in B, QTY in E,
                        // Weight in G and Volume in J of the detail area.
                        childrenDataTable.Columns.Add("Number_k", typeof(string));
                        childrenDataTable.Columns.Add("Number", typeof(string));
                        childrenDataTable.Columns.Add("GoodsNatureName", typeof(string));
                        childrenDataTable.Columns.Add("GoodsName", typeof(string));
                        childrenDataTable.Columns.Add("QTY", typeof(int));
                        childrenDataTable.Columns.Add("QTY_k", typeof(string));
                        childrenDataTable.Columns.Add("Weight", typeof(decimal));
                        childrenDataTable.Columns.Add("Weight_k0", typeof(decimal));
                        childrenDataTable.Columns.Add("Weight_k1", typeof(decimal));
                        childrenDataTable.Columns.Add("Volume", typeof(decimal));

                        for (int j = 0; j < wayBillVolumeCollection.Count; j++)
                        {
                            //第一步添加到父表格
                            DataRow dataRow = parentDataTable.NewRow();
                            dataRow["Number"] = containerSendWayBills[i].Id;
                            dataRow["Marks"] = containerSendWayBills[i].Marks;
                            dataRow["LoadingDate"] = containerSendWayBills[i].LoadingDate;
                            dataRow["GoodsNatureName"] = containerSendWayBills[i].GoodsNatureName;
                            dataRow["ShipToContact"] = containerSendWayBills[i].ShipToContact;
                            dataRow["ShipToTel"] = containerSendWayBills[i].ShipToTel;
                            dataRow["ShippingMethodName"] = containerSendWayBills[i].ShippingMethodName;
                            dataRow["ShipAddress"] = containerSendWayBills[i].ShipAddress;
                            dataRow["ShipToState"] = containerSendWayBills[i].ShipToState;
                            dataRow["GoodsName"] = wayBillVolumeCollection[j].GoodsName;//数据明细
                            dataRow["QTY"] = wayBillVolumeCollection[j].QTY;
                            dataRow["Volume"] = wayBillVolumeCollection[j].Volume;
                            dataRow["ChargeVolume"] = wayBillVolumeCollection[j].Volume * ChargeVolumeWeight;
                            dataRow["Weight"] = wayBillVolumeCollection[j].Weight;

                            // A null QTY, Volume or Weight adds 0 to the grand totals, while the
                            // summary row itself still receives the raw value.
                            totalQTY += wayBillVolumeCollection[j].QTY != null ? Convert.ToInt32(wayBillVolumeCollection[j].QTY) : 0;
                            totalVolume += wayBillVolumeCollection[j].Volume != null ? Convert.ToDecimal(wayBillVolumeCollection[j].Volume) : 0;
                            totalWeight += wayBillVolumeCollection[j].Weight != null ? Convert.ToDecimal(wayBillVolumeCollection[j].Weight) : 0;

                            parentDataTable.Rows.Add(dataRow);

                            //第二步添加到子表格
                            DataRow dataRow_C = childrenDataTable.NewRow();

                            dataRow_C["Number"] = containerSendWayBills[i].Id;
                            dataRow_C["GoodsNatureName"] = containerSendWayBills[i].GoodsNatureName;
                            dataRow_C["GoodsName"] = wayBillVolumeCollection[j].GoodsName;//数据明细
                            dataRow_C["QTY"] = wayBillVolumeCollection[j].QTY;
                            dataRow_C["Volume"] = wayBillVolumeCollection[j].Volume;
                            dataRow_C["Weight"] = wayBillVolumeCollection[j].Weight;

                            childrenDataTable.Rows.Add(dataRow_C);
                        }
                        //填充文件模板数据
                        consignmentSheet.Cells[1, 2].PutValue(containerSendWayBills[i].Marks);
                        consignmentSheet.Cells[1, 7].PutValue("");//Invoice
                        consignmentSheet.Cells[3, 2].PutValue(containerSendWayBills[i].ShipToContact);
                        consignmentSheet.Cells[3, 8].PutValue(containerSendWayBills[i].ShippingMethodName);
                        consignmentSheet.Cells[4, 2].PutValue(containerSendWayBills[i].ShipToTel);
                        consignmentSheet.Cells[4, 8].PutValue("");//Customs Broker
                        consignmentSheet.Cells[5, 1].PutValue(containerSendWayBills[i].ShipAddress);
                        consignmentSheet.Cells[5, 7].PutValue("0");//Tariff Amt
                        int rowCount = wayBillVolumeCollection.Count;
                        // Detail rows start at A9 (row index 8) with no header row, one row per
                        // volume line in collection order.
                        consignmentSheet.Cells.ImportDataTable(childrenDataTable, false, $"A9");
                    }
                }
                Worksheet summarySheet = workbook.Worksheets[0];
                summarySheet.Name = RemoveSpecialCharacter(containerSendWayBills[0].InsideNO, "-");
                int sheetCount = containerSendWayBills.Count;
                // Summary rows start at A2 (row index 1) with no header row, so the last of n rows
                // sits at index n.
                summarySheet.Cells.ImportDataTable(parentDataTable, false, $"A2");
                // The totals row sits at row index 8 + the number of consignments, or below the
                // last imported summary row when the summary runs past that.
                int totalRow = Math.Max(8 + sheetCount, 1 + parentDataTable.Rows.Count);
                summarySheet.Cells[totalRow, 6].PutValue(totalQTY);
                summarySheet.Cells[totalRow, 8].PutValue(totalVolume);
                // Charge volume total is recomputed from the volume total, matching the per-line
                // multiplication by the same factor.
                summarySheet.Cells[totalRow, 9].PutValue(totalVolume * ChargeVolumeWeight);
                summarySheet.Cells[totalRow, 7].PutValue(totalWeight);

                string fileName = System.IO.Path.GetFileName(ExportPath);
                string ext = System.IO.Path.GetExtension(ExportPath);
                // Swaps the extension for .xlsx. ExportPath must have an extension, because
                // string.Replace throws on an empty search string.
                url = ExportPath.Replace(ext, ".xlsx");
                // Activating and selecting sheet 0 makes the saved file open on the summary sheet
                // (LK) or the first consignment sheet (the other layouts).
                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;
                workbook.Save(url);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return url;
        }
        #endregion

        #region 导出HS发货清单
        /// <summary>
        /// Every consignment, including the first, uses a copy of template sheet 0, so consignment
        /// index equals sheet index. Each sheet gets two text header cells, a detail table at A7
        /// and a totals row directly below the detail rows.
        /// </summary>
        public static string ExportSendList_HS(UserSession userSession, string TemplatePath, string ExportPath,
               List<ContainerSendWayBillModel> containerSendWayBills)
        {
            string url = "";
            try
            {
                //创建文件副本
                Workbook workbook = new Workbook(TemplatePath);
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int sheetIndex = workbook.Worksheets.AddCopy(0);
                }

                string importPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                string filePath = string.Format(@"{0}\{1}", importPath, ExportFilePath.PeersPath);

                for (int index = 0; index < containerSendWayBills.Count; index++)
                {
                    Worksheet consignmentSheet = workbook.Worksheets[index];
                    // Names the sheet from cleaned Marks plus the consignment Id, like LK.
                    consignmentSheet.Name = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[index].Marks, "-"), $"{containerSendWayBills[index].Id}");

                    consignmentSheet.Cells[2, 0].PutValue($"客户代码：{containerSendWayBills[index].Marks}" + $"    装柜日期：{containerSendWayBills[index].LoadingDate}" + $"  柜号：{containerSendWayBills[index].ExternalNO}");
                    // Embedded newlines put address, contact and phone on separate lines within
                    // the single cell at row 3, column 0.
                    consignmentSheet.Cells[3, 0].PutValue(($"ADDRESS：{containerSendWayBills[index].ShipAddress}" + $"\nATTN：{containerSendWayBills[index].ShipToContact}" + $"\nTel：{containerSendWayBills[index].ShipToTel}"));//display tel

                    DataTable dataTable = new DataTable();
                    // Columns land in A..H from A7: SEQ, waybill number, goods name, QTY, the
                    // three dimensions and the computed volume. Weight has no column and is only
                    // summed into the totals row.
                    dataTable.Columns.Add("SEQ", typeof(string));
                    dataTable.Columns.Add("Number", typeof(string));
                    dataTable.Columns.Add("GoodsName", typeof(string));
                    dataTable.Columns.Add("QTY", typeof(int));
                    dataTable.Columns.Add("Length", typeof(decimal));
                    dataTable.Columns.Add("Width", typeof(decimal));
                    dataTable.Columns.Add("Height", typeof(decimal));
                    dataTable.Columns.Add("Volume", typeof(decimal));

                    int allQTY = 0;
                    decimal allVolume = default;
                    decimal allWeight = default;
                    // A consignment with a null collection counts as having no lines.
                    for (int j = 0; j < (containerSendWayBills[index].WayBillVolumeCollection?.Count ?? 0); j++)
                    {
                        if (containerSendWayBills[index].WayBillVolumeCollection != null && containerSendWayBills[index].WayBillVolumeCollection.Count > 0)
                        {
                            DataRow dataRow = dataTable.NewRow();
                            dataRow["GoodsName"] = containerSendWayBills[index].WayBillVolumeCollection[j].GoodsName;
                            // SEQ counts from 1 within each consignment; the int is stored as text
                            // because the column is a string column.
                            dataRow["SEQ"] = j + 1;
                            dataRow["Number"] = containerSendWayBills[index].WayBillVolumeCollection[j].WayBillId;
                            // A missing QTY is written as 1 and a missing dimension as 0, so every
                            // line still produces a volume.
                            dataRow["QTY"] = containerSendWayBills[index].WayBillVolumeCollection[j].QTY != null ? containerSendWayBills[index].WayBillVolumeCollection[j].QTY : 1;
                            dataRow["Length"] = containerSendWayBills[index].WayBillVolumeCollection[j].Length ?? 0;
                            dataRow["Width"] = containerSendWayBills[index].WayBillVolumeCollection[j].Width ?? 0;
                            dataRow["Height"] = containerSendWayBills[index].WayBillVolumeCollection[j].Height ?? 0;
                            decimal length, width, height, volume;
                            int qty;
                            length = width = height = volume = 0; qty = 1;
                            // Each dimension is divided by 100 and rounded to two decimals, then
                            // written back over the raw value. For example, 55 becomes 0.55 and
                            // 123.456 becomes 1.23. The formatting and parsing both use the
                            // current culture, so the decimal reads back the same.
                            if (decimal.TryParse(dataRow["Length"].ToString(), out decimal _lenth))
                            {
                                length = Math.Round(_lenth / 100, 2);
                                dataRow["Length"] = length.ToString();
                            }
                            if (decimal.TryParse(dataRow["Width"].ToString(), out decimal _width))
                            {
                                width = Math.Round(_width / 100, 2);
                                dataRow["Width"] = width.ToString();
                            }
                            if (decimal.TryParse(dataRow["Height"].ToString(), out decimal _height))
                            {
                                height = Math.Round(_height / 100, 2);
                                dataRow["Height"] = height.ToString();
                            }
                            // QTY already holds an int here, so the parse succeeds; if it ever
                            // failed, TryParse would set qty to 0, overriding the initial 1.
                            int.TryParse(dataRow["QTY"].ToString(), out qty);
                            // Volume is the product of the scaled dimensions and the quantity. For
                            // example, 55, 40 and 30 with QTY 2 give 0.55 × 0.4 × 0.3 × 2 = 0.132.
                            volume = Math.Round(length * width * height * qty, 20);
                            dataRow["Volume"] = volume.ToString();
                            allQTY += qty;
                            allVolume += volume;
                            allWeight += containerSendWayBills[index].WayBillVolumeCollection[j].Weight != null ? Convert.ToDecimal(containerSendWayBills[index].WayBillVolumeCollection[j].Weight) : 0;
                            dataTable.Rows.Add(dataRow);
                        }
                    }
                    // Null collections count as 0 lines, so the totals row then lands on row index
                    // 6, where the first detail row would be.
                    int rowCount = containerSendWayBills[index].WayBillVolumeCollection?.Count ?? 0;
                    consignmentSheet.Cells.ImportDataTable(dataTable, false, $"A7");//写入明细
                    // Detail rows occupy indexes 6..5 + rowCount, so the totals go directly under
                    // them. With 3 lines they land on index 9, in column D for QTY, column H for
                    // volume and column J for weight.
                    consignmentSheet.Cells[6 + rowCount, 3].PutValue(allQTY);//总件数
                    consignmentSheet.Cells[6 + rowCount, 7].PutValue(allVolume);//总体积
                    consignmentSheet.Cells[6 + rowCount, 9].PutValue(allWeight);//总重量
                }

                string fileName = System.IO.Path.GetFileName(ExportPath);
                string ext = System.IO.Path.GetExtension(ExportPath);
                url = ExportPath.Replace(ext, ".xlsx");
                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;
                workbook.Save(url);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return url;
        }
        #endregion

        #region 导出FLB发货清单
        /// <summary>
        /// Fills one copy of template sheet 0 per consignment with address, contact, remarks,
        /// arrival date, goods, quantity and charges at fixed cells. It also chooses which template
        /// pictures show from the first letters of Marks. Marks must be at least two characters
        /// long, or the Substring call throws.
        /// </summary>
        public static string ExportSendList_FLB(UserSession userSession, string TemplatePath, string ExportPath,
               List<ContainerSendWayBillModel> containerSendWayBills)
        {
            string url = "";
            try
            {
                //创建文件副本
                Workbook workbook = new Workbook(TemplatePath);
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int sheetIndex = workbook.Worksheets.AddCopy(0);
                }
                for (int index = 0; index < containerSendWayBills.Count; index++)
                {
                    Worksheet consignmentSheet = workbook.Worksheets[index];
                    // FLB and QS name each sheet from the cleaned Marks plus "(n)", where n is the
                    // 1-based position in the list, instead of the Id.
                    consignmentSheet.Name = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[index].Marks, "-"), $"({(index + 1)})");

                    // With the prefix "QS" or any prefix other than "RS", picture 0 is shown and
                    // picture 1 hidden; with "RS", both are hidden. The count checks let templates
                    // with fewer pictures pass without an index error.
                    if (containerSendWayBills[index].Marks.Substring(0, 2) == "QS")
                    {
                        if (consignmentSheet.Pictures.Count > 0)
                        {
                            consignmentSheet.Pictures[0].IsHidden = false;
                        }
                        if (consignmentSheet.Pictures.Count > 1)
                        {
                            consignmentSheet.Pictures[1].IsHidden = true;
                        }
                    }
                    else if (containerSendWayBills[index].Marks.Substring(0, 2) == "RS")
                    {
                        if (consignmentSheet.Pictures.Count > 0)
                        {
                            consignmentSheet.Pictures[0].IsHidden = true;
                        }
                        if (consignmentSheet.Pictures.Count > 1)
                        {
                            consignmentSheet.Pictures[1].IsHidden = true;
                        }
                    }
                    else
                    {
                        if (consignmentSheet.Pictures.Count > 0)
                        {
                            consignmentSheet.Pictures[0].IsHidden = false;
                        }
                        if (consignmentSheet.Pictures.Count > 1)
                        {
                            consignmentSheet.Pictures[1].IsHidden = true;
                        }
                    }

                    ////主单没有查到 预计到达日期为空
                    if (containerSendWayBills[index].EstimatedArrivalDate == null || containerSendWayBills[index].EstimatedArrivalDate == "1900-01-01")
                    {
                        containerSendWayBills[index].EstimatedArrivalDate = "";
                    }
                    string Marks = containerSendWayBills[index].Marks;
                    // Runs after the prefix choice, so for these Marks picture 0 ends up hidden
                    // whatever was chosen above, and the title cell becomes Marks followed by the
                    // delivery-note suffix. Here picture 0 is indexed without a count check, so
                    // the template must contain at least one picture.
                    if (Marks.StartsWith("PHT") || Marks.StartsWith("SPHT") || Marks.StartsWith("NPHT") || Marks.StartsWith("CEBUT") || Marks.Contains("-PHT-") || Marks.Contains("-SPHT-") || Marks.Contains("-NPHT-") || Marks.Contains("-CEBUT-"))
                    {
                        consignmentSheet.Pictures[0].IsHidden = true;
                        consignmentSheet.Cells[0, 0].PutValue($"{Marks}派送单");
                    }

                    consignmentSheet.Cells[3, 1].PutValue(containerSendWayBills[index].ShipAddress);
                    consignmentSheet.Cells[2, 1].PutValue(containerSendWayBills[index].ShipToContact);
                    consignmentSheet.Cells[6, 1].PutValue(containerSendWayBills[index].Remarks);
                    consignmentSheet.Cells[5, 1].PutValue(containerSendWayBills[index].ShipToTel);
                    consignmentSheet.Cells[8, 7].PutValue(containerSendWayBills[index].EstimatedArrivalDate); //Estimated Arrival Date
                    consignmentSheet.Cells[9, 0].PutValue(containerSendWayBills[index].Marks);//Code
                    consignmentSheet.Cells[9, 2].PutValue(containerSendWayBills[index].GoodsName);
                    // Quantity and each charge are written only when greater than 0; otherwise the
                    // cell gets an empty string, which clears any template value.
                    consignmentSheet.Cells[9, 5].PutValue((containerSendWayBills[index].QTY > 0 ? containerSendWayBills[index].QTY.ToString() : ""));//Qty
                    consignmentSheet.Cells[16, 6].PutValue((containerSendWayBills[index].TotalAmount > 0 ? containerSendWayBills[index].TotalAmount.ToString() : ""));
                    consignmentSheet.Cells[17, 6].PutValue((containerSendWayBills[index].Tax > 0 ? containerSendWayBills[index].Tax.ToString() : ""));
                    consignmentSheet.Cells[18, 6].PutValue((containerSendWayBills[index].CustomsClearanceFee > 0 ? containerSendWayBills[index].CustomsClearanceFee.ToString() : ""));
                    //总金额
                    decimal? totalCost = containerSendWayBills[index].TotalAmount + containerSendWayBills[index].Tax + containerSendWayBills[index].CustomsClearanceFee;
                    consignmentSheet.Cells[19, 6].PutValue(totalCost > 0 ? totalCost.ToString() : "");//Total
                }
                string fileName = System.IO.Path.GetFileName(ExportPath);
                string ext = System.IO.Path.GetExtension(ExportPath);
                url = ExportPath.Replace(ext, ".xlsx");
                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;
                workbook.Save(url);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return url;
        }
        #endregion

        #region 导出QS发货清单
        /// <summary>
        /// Works like FLB: one copy of sheet 0 per consignment, with header fields and charges at
        /// fixed cells, but it uses pictures 1 and 2 and adds loading date, a loading number with
        /// sequence, and the port. Marks must be at least two characters long, and the template
        /// must have at least three pictures, because pictures 1 and 2 are indexed without count
        /// checks.
        /// </summary>
        public static string ExportSendList_QS(UserSession userSession, string TemplatePath, string ExportPath,
               List<ContainerSendWayBillModel> containerSendWayBills)
        {
            string url = "";
            try
            {
                //创建文件副本
                Workbook workbook = new Workbook(TemplatePath);
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int sheetIndex = workbook.Worksheets.AddCopy(0);
                }
                for (int index = 0; index < containerSendWayBills.Count; index++)
                {
                    Worksheet consignmentSheet = workbook.Worksheets[index];
                    consignmentSheet.Name = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[index].Marks, "-"), $"({(index + 1)})");

                    // "QS" shows picture 1 and hides picture 2, "RS" hides both, and any other
                    // prefix shows picture 2 and hides picture 1.
                    if (containerSendWayBills[index].Marks.Substring(0, 2) == "QS")
                    {
                        consignmentSheet.Pictures[2].IsHidden = true;
                        consignmentSheet.Pictures[1].IsHidden = false;
                    }
                    else if (containerSendWayBills[index].Marks.Substring(0, 2) == "RS")
                    {
                        consignmentSheet.Pictures[2].IsHidden = true;
                        consignmentSheet.Pictures[1].IsHidden = true;
                    }
                    else
                    {
                        consignmentSheet.Pictures[2].IsHidden = false;
                        consignmentSheet.Pictures[1].IsHidden = true;
                    }

                    ////主单没有查到 预计到达日期为空
                    if (containerSendWayBills[index].EstimatedArrivalDate == null || containerSendWayBills[index].EstimatedArrivalDate == "1900-01-01")
                    {
                        containerSendWayBills[index].EstimatedArrivalDate = "";
                    }

                    consignmentSheet.Cells[8, 0].PutValue(containerSendWayBills[index].ShipAddress);
                    consignmentSheet.Cells[6, 0].PutValue(containerSendWayBills[index].ShipToContact);
                    consignmentSheet.Cells[7, 0].PutValue(containerSendWayBills[index].ShipToTel);
                    consignmentSheet.Cells[6, 7].PutValue(containerSendWayBills[index].LoadingDate); //出发日期
                    // Keeps only the text before the first '.', then pads a single character to
                    // two. For example, "3.0" gives "03" and "12" stays "12".
                    string serialNumber = containerSendWayBills[index].SerialNumber.ToString().Split('.')[0];
                    serialNumber = serialNumber.Length < 2 ? "0" + serialNumber : serialNumber;
                    // Written as InsideNO, an underscore and the padded serial, for example
                    // InsideNO_03.
                    consignmentSheet.Cells[5, 7].PutValue($"{containerSendWayBills[index].InsideNO}" + "_" + $"{serialNumber}");//Loading No._SEQ
                    consignmentSheet.Cells[8, 7].PutValue(containerSendWayBills[index].EstimatedArrivalDate); //Estimated Arrival Date
                    // Prefixes the port number with the fixed text "CHINA / ".
                    consignmentSheet.Cells[7, 7].PutValue($"CHINA / {containerSendWayBills[index].PortNumber}");//CHINA / Port Number
                    consignmentSheet.Cells[9, 7].PutValue(containerSendWayBills[index].Marks);//Code
                    consignmentSheet.Cells[10, 7].PutValue(containerSendWayBills[index].GoodsName);
                    consignmentSheet.Cells[11, 7].PutValue((containerSendWayBills[index].QTY > 0 ? containerSendWayBills[index].QTY.ToString() : ""));//Qty
                    // Charge cells and their total use the same rows and column as FLB, and are
                    // also left empty unless greater than 0.
                    consignmentSheet.Cells[16, 6].PutValue((containerSendWayBills[index].TotalAmount > 0 ? containerSendWayBills[index].TotalAmount.ToString() : ""));
                    consignmentSheet.Cells[17, 6].PutValue((containerSendWayBills[index].Tax > 0 ? containerSendWayBills[index].Tax.ToString() : ""));
                    consignmentSheet.Cells[18, 6].PutValue((containerSendWayBills[index].CustomsClearanceFee > 0 ? containerSendWayBills[index].CustomsClearanceFee.ToString() : ""));
                    //总金额
                    decimal? totalCost = containerSendWayBills[index].TotalAmount + containerSendWayBills[index].Tax + containerSendWayBills[index].CustomsClearanceFee;
                    consignmentSheet.Cells[19, 6].PutValue(totalCost > 0 ? totalCost.ToString() : "");//Total
                }
                string fileName = System.IO.Path.GetFileName(ExportPath);
                string ext = System.IO.Path.GetExtension(ExportPath);
                url = ExportPath.Replace(ext, ".xlsx");
                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;
                workbook.Save(url);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return url;
        }
        #endregion
    }
}
