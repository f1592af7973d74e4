/*
 * Fills Excel templates through Aspose.Cells for container delivery lists, and also holds small
 * PDF-drawing, string and file helpers. ExportSendList_Sanda makes one worksheet per waybill by
 * copying the template's first sheet, then writes each waybill's fields into fixed cells.
 * PrintCabinetList_QS and PrintCabinetList_Sanda copy a container's waybills into a DataTable,
 * import it into sheet 0 at a fixed start cell and write quantity, weight and volume totals in the
 * row under it. The flb flag picks one of two cell layouts. Each export saves to the export path
 * with its extension changed to .xlsx and returns that path. No state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Aspose.Cells;
using Aspose.Words;
using System.Drawing;
using iTextSharp.text;
using iTextSharp.text.pdf;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.DAL;
using System.Data;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// Writes one delivery sheet per waybill into a single workbook and returns the saved .xlsx
        /// path. The template must exist at TemplatePath, and each waybill's Marks needs at least
        /// two characters. With an empty list no sheet is filled, and the template's sheet 0 is
        /// saved as it stands.
        /// </summary>
        public static string ExportSendList_Sanda(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            // Stays empty unless the save succeeds, because any exception leaves the method before
            // the return.
            string returnVal = "";
            try
            {
                // The workbook is loaded from the template on every call, so edits never reach the
                // template file.
                Aspose.Cells.Workbook workbook = new Aspose.Cells.Workbook(TemplatePath);
                // Adds Count - 1 copies of sheet 0, so there are as many sheets as waybills when
                // the template has one sheet. Copies are added after the template's existing
                // sheets, which the indexing below relies on.
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int slevel = workbook.Worksheets.AddCopy(0);
                }
                // Sheet i receives waybill i. The sheets are indexed from 0, and so is the list.
                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    Aspose.Cells.Worksheet worksheet = workbook.Worksheets[i];

                    // The name comes from the marks passed through the two name helpers, with a
                    // one-based suffix such as "(1)" or "(2)". The suffix helps keep names apart
                    // when several waybills share the same marks.
                    worksheet.Name = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[i].Marks, "-"), "(" + (i + 1).ToString() + ")");
                    // Only the first two characters of Marks choose the pictures. Marks of one
                    // character or null throw here, and the catch passes that on to the caller.
                    if (containerSendWayBills[i].Marks.Substring(0, 2) == "QS")
                    {
                        // For the "QS" prefix, picture 1 is shown and picture 2 is hidden.
                        worksheet.Pictures[2].IsHidden = true;
                        worksheet.Pictures[1].IsHidden = false;
                    }
                    else if (containerSendWayBills[i].Marks.Substring(0, 2) == "RS")
                    {
                        // For the "RS" prefix, both pictures are hidden.
                        worksheet.Pictures[2].IsHidden = true;
                        worksheet.Pictures[1].IsHidden = true;
                    }
                    else
                    {
                        // For any other prefix, picture 2 is shown and picture 1 is hidden.
                        // Picture 0 is never touched, whatever the marks.
                        worksheet.Pictures[2].IsHidden = false;
                        worksheet.Pictures[1].IsHidden = true;
                    }
                    // Treats a null date and the "1900-01-01" value alike and writes a blank date.
                    // This also changes the caller's waybill object, not just the sheet.
                    if (containerSendWayBills[i].EstimatedArrivalDate == null || containerSendWayBills[i].EstimatedArrivalDate == "1900-01-01")
                        containerSendWayBills[i].EstimatedArrivalDate = "";

                    // The cells are zero-based (row, column): column 0 holds the recipient's
                    // address, contact and phone in rows 6 to 8. Column 7 holds the shipment
                    // details.
                    worksheet.Cells[8, 0].PutValue(containerSendWayBills[i].ShipAddress);
                    worksheet.Cells[6, 0].PutValue(containerSendWayBills[i].ShipToContact);
                    worksheet.Cells[7, 0].PutValue(containerSendWayBills[i].ShipToTel);

                    worksheet.Cells[6, 7].PutValue(containerSendWayBills[i].LoadingDate);
                    // Drops everything from the first '.' and pads to at least two digits, so
                    // "3.00" becomes "3" and then "03". "12" stays "12".
                    string SerialNumber = containerSendWayBills[i].SerialNumber.ToString().Split('.')[0];
                    SerialNumber = SerialNumber.Length < 2 ? "0" + SerialNumber : SerialNumber;
                    // Writes the reference as InsideNO, an underscore and the padded serial, for
                    // example "ABC_03". The cabinet lists below join the same parts with a hyphen
                    // instead.
                    worksheet.Cells[5, 7].PutValue(containerSendWayBills[i].InsideNO + "_" + SerialNumber);
                    worksheet.Cells[8, 7].PutValue(containerSendWayBills[i].EstimatedArrivalDate);
                    worksheet.Cells[7, 7].PutValue("CHINA / " + containerSendWayBills[i].PortNumber);
                    worksheet.Cells[9, 7].PutValue(containerSendWayBills[i].Marks);
                    worksheet.Cells[10, 7].PutValue(containerSendWayBills[i].GoodsName);
                    // A quantity of zero or less is written as an empty string, so the cell shows
                    // blank instead of 0.
                    worksheet.Cells[11, 7].PutValue(containerSendWayBills[i].QTY <= 0 ? "" : containerSendWayBills[i].QTY.ToString());
                    // Amount, tax and clearance fee follow the same rule: a value of zero or less
                    // is left blank.
                    worksheet.Cells[16, 6].PutValue(containerSendWayBills[i].TotalAmount <= 0 ? "" : containerSendWayBills[i].TotalAmount.ToString());
                    worksheet.Cells[17, 6].PutValue(containerSendWayBills[i].Tax <= 0 ? "" : containerSendWayBills[i].Tax.ToString());
                    worksheet.Cells[18, 6].PutValue(containerSendWayBills[i].CustomsClearanceFee <= 0 ? "" : containerSendWayBills[i].CustomsClearanceFee.ToString());
                    // The total is the sum of the three raw values, blank only when that sum is
                    // zero or less. For example, 100 + 10 + 5 writes "115". With 100, -20 and 0,
                    // the tax cell is blank but the total still shows 80.
                    worksheet.Cells[19, 6].PutValue((containerSendWayBills[i].TotalAmount + containerSendWayBills[i].Tax + containerSendWayBills[i].CustomsClearanceFee) <= 0 ? "" : (containerSendWayBills[i].TotalAmount + containerSendWayBills[i].Tax + containerSendWayBills[i].CustomsClearanceFee).ToString());

                }
            string fileName = Path.GetFileName(ExportPath);
            string Extension = Path.GetExtension(ExportPath);
            // Swaps the extension for .xlsx, so "report.xls" becomes "report.xlsx". This path is
            // both where the file is saved and the value returned.
            returnVal = ExportPath.Replace(Extension, ".xlsx");
            // Makes sheet 0 the active and selected sheet, so the saved file opens on the first
            // waybill and not on the last one written.
            workbook.Worksheets.ActiveSheetIndex = 0;
            workbook.Worksheets[0].IsSelected = true; //激活
            // The .xlsx extension on the path decides the saved format.
            workbook.Save(returnVal);

        }
            catch (Exception e)
            {
                // Every failure, from loading, filling or saving, reaches the caller. No partial
                // path is returned.
                throw e;
            }

            return returnVal;
        }
        /// <summary>
        /// 柜子派送清单-澳邮（QS）,兼容LCL
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerSendModels"></param>
        /// <param name="flb"></param>
        /// <returns></returns>
        public static string PrintCabinetList_QS(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels, bool flb = false)
        {
            // Returns the path of the saved .xlsx file. The flb flag chooses between two template
            // layouts, which place the header cells, import start row and totals columns
            // differently.
            string returnVal = "";
            try
            {
                // The flb layout: the header is in rows 1 and 2, the data starts at A6, and the
                // totals go in columns D to F.
                if (flb)
                {
                // Only the first worksheet of the template is filled.
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet sheet = workbook.Worksheets[0];
                // Writes ExternalNO and TitleNO joined by "/", for example "EXT1/T22", into cell
                // A3.
                sheet.Cells[2, 0].PutValue(containerSendModels.ExternalNO + "/" + containerSendModels.TitleNO);

                // The labels are written by code, not taken from the template, so this layout
                // works with templates that lack them.
                sheet.Cells[1, 8].PutValue("STUFFING DATE:");
                sheet.Cells[1, 9].PutValue("INVOICE / PACKING LIST NUMBER:");
                sheet.Cells[2, 7].PutValue(containerSendModels.CMHC);
                sheet.Cells[2, 8].PutValue(containerSendModels.LoadingDate);
                sheet.Cells[2, 9].PutValue(containerSendModels.InsideNO);
                // The column order here sets the sheet column each value lands in: No is A, Number
                // B, marks C, QTY D, Weight E, Volume F and so on up to UEN in L. Reordering these
                // lines moves the data and breaks the totals columns below.
                DataTable dt = new DataTable();
                dt.Columns.Add("No", typeof(string));
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("ShippingMarksNumber", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Weight", typeof(string));
                dt.Columns.Add("Volume", typeof(string));
                dt.Columns.Add("GoodName", typeof(string));
                dt.Columns.Add("CustomerName", typeof(string));
                dt.Columns.Add("Address", typeof(string));
                dt.Columns.Add("ContactNumber", typeof(string));
                dt.Columns.Add("Remark", typeof(string));
                dt.Columns.Add("UEN", typeof(string));
                // rowNo starts at 1, so the No column counts from 1. After the loop it is reused
                // to hold the number of waybills.
                int rowNo = 1;
                int totalQty = 0;
                decimal totalVolume = 0, totalWeight = 0;
                // With no waybills, the table stays empty, and the totals below are written as 0
                // at the first data row.
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        // The lookup "NO" still finds the "No" column, because DataTable column
                        // names fall back to a case-insensitive match.
                        dr["NO"] = i + rowNo;
                        dr["Number"] = containerSendModels.SendWayBillCollection[i].Number;
                        dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY <= 0 ? "" : containerSendModels.SendWayBillCollection[i].QTY.ToString();
                        dr["Weight"] = containerSendModels.SendWayBillCollection[i].Weight <= 0 ? "" : containerSendModels.SendWayBillCollection[i].Weight.ToString();
                        dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume <= 0 ? "" : containerSendModels.SendWayBillCollection[i].Volume.ToString();
                        dr["GoodName"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        dr["CustomerName"] = containerSendModels.SendWayBillCollection[i].CustomerName;
                        dr["Address"] = containerSendModels.SendWayBillCollection[i].Address;
                        dr["ContactNumber"] = containerSendModels.SendWayBillCollection[i].Tel;
                        dr["Remark"] = containerSendModels.SendWayBillCollection[i].PsRemarks;
                        // This uses the same serial rule as the send list: keep the text before
                        // the first '.' and pad it to two digits. Here the parts are joined with a
                        // hyphen, for example "ABC-03".
                        string SerialNumber = containerSendModels.SendWayBillCollection[i].SerialNumber.ToString().Split('.')[0];
                        SerialNumber = SerialNumber.Length < 2 ? "0" + SerialNumber : SerialNumber;
                        dr["UEN"] = containerSendModels.SendWayBillCollection[i].InsideNO + "-" + SerialNumber;

                        // The totals add the raw values, including ones of zero or less that the
                        // row shows blank. For example, quantities 5 and -1 give a total of 4
                        // while the second cell is empty.
                        totalQty += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        totalVolume += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        totalWeight += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);
                        dt.Rows.Add(dr);
                    }
                }
                // From here on rowNo is the number of imported rows, used to find the row under
                // the data.
                rowNo = containerSendModels.SendWayBillCollection.Count;

                // The import has no header row and starts at A6, zero-based row 5. With 3 waybills
                // the data fills rows 5 to 7.
                sheet.Cells.ImportDataTable(dt, false, "A6");
                // Deletes zero-based row 5 + count, the first row under the data. With 3 waybills
                // that is row 8, and the totals are then written into whatever row moves up to
                // that index.
                sheet.Cells.DeleteRow(5 + rowNo);
                
                // Total quantity, weight and volume go in columns D, E and F, under the QTY,
                // Weight and Volume columns of the table.
                sheet.Cells[5 + rowNo, 3].PutValue(totalQty);
                sheet.Cells[5 + rowNo, 4].PutValue(totalWeight);
                sheet.Cells[5 + rowNo, 5].PutValue(totalVolume);



                string fileName = Path.GetFileName(ExportPath);
                string Extension = Path.GetExtension(ExportPath);
                // Saves as .xlsx beside the requested path, for example "list.xls" becomes
                // "list.xlsx".
                returnVal = ExportPath.Replace(Extension, ".xlsx");

                workbook.Save(returnVal);
            }
                else //其他公司的模板
                {
                    // The other layout: the header is in row 1, the data starts at A4, and the
                    // totals go in columns C to E.
                    Workbook workbook = new Workbook(TemplatePath);
                    Worksheet sheet = workbook.Worksheets[0];
                    // Writes ExternalNO/TitleNO into C1, the loading date into G1 and InsideNO
                    // into J1.
                    sheet.Cells[0, 2].PutValue(containerSendModels.ExternalNO + "/" + containerSendModels.TitleNO);

                    sheet.Cells[0, 6].PutValue(containerSendModels.LoadingDate);
                    sheet.Cells[0, 9].PutValue(containerSendModels.InsideNO);
                    // There are 13 columns, in this order: No A, marks B, QTY C, Weight D, Volume
                    // E, then Freight, Tax, fee, customer, address, Tel, Postcode and UEN. The
                    // order here, not the order of the assignments in the loop, sets where each
                    // value appears.
                    DataTable dt = new DataTable();
                    dt.Columns.Add("No", typeof(string));
                    dt.Columns.Add("ShippingMarksNumber", typeof(string));
                    dt.Columns.Add("QTY", typeof(string));
                    dt.Columns.Add("Weight", typeof(string));
                    dt.Columns.Add("Volume", typeof(string));
                    dt.Columns.Add("Freight", typeof(string));
                    dt.Columns.Add("Tax", typeof(string));
                    dt.Columns.Add("CustomsClearanceFee", typeof(string));
                    dt.Columns.Add("CustomerName", typeof(string));
                    dt.Columns.Add("Address", typeof(string));
                    dt.Columns.Add("Tel", typeof(string));
                    dt.Columns.Add("Postcode", typeof(string));
                    dt.Columns.Add("UEN", typeof(string));
                    int rowNo = 1;
                    int totalQty = 0;
                    decimal totalVolume = 0, totalWeight = 0;
                    if (containerSendModels.SendWayBillCollection.Count > 0)
                    {
                        for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                        {
                            DataRow dr = dt.NewRow();
                            dr["NO"] = i + rowNo;
                            // The customer column is filled from Consignees, not from CustomerName
                            // as in the flb layout.
                            dr["CustomerName"] = containerSendModels.SendWayBillCollection[i].Consignees; //提取货信息 -- [sendway].[Consignees]
                            dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                            dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY <= 0 ? "" : containerSendModels.SendWayBillCollection[i].QTY.ToString();
                            dr["Weight"] = containerSendModels.SendWayBillCollection[i].Weight <= 0 ? "" : containerSendModels.SendWayBillCollection[i].Weight.ToString();
                            dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume <= 0 ? "" : containerSendModels.SendWayBillCollection[i].Volume.ToString();
                            dr["Freight"] = containerSendModels.SendWayBillCollection[i].Freight <= 0 ? "" : containerSendModels.SendWayBillCollection[i].Freight.ToString();
                            dr["Tax"] = containerSendModels.SendWayBillCollection[i].Tax <= 0 ? "" : containerSendModels.SendWayBillCollection[i].Tax.ToString();
                            dr["CustomsClearanceFee"] = containerSendModels.SendWayBillCollection[i].CustomsClearanceFee <= 0 ? "" : containerSendModels.SendWayBillCollection[i].CustomsClearanceFee.ToString();
                            dr["Address"] = containerSendModels.SendWayBillCollection[i].Address;
                            dr["Postcode"] = containerSendModels.SendWayBillCollection[i].Postcode;
                            dr["Tel"] = containerSendModels.SendWayBillCollection[i].Tel;
                            string SerialNumber = containerSendModels.SendWayBillCollection[i].SerialNumber.ToString().Split('.')[0];
                            SerialNumber = SerialNumber.Length < 2 ? "0" + SerialNumber : SerialNumber;
                            dr["UEN"] = containerSendModels.SendWayBillCollection[i].InsideNO + "-" + SerialNumber;

                            totalQty += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                            totalVolume += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                            totalWeight += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);
                            dt.Rows.Add(dr);
                        }
                    }
                    // Now holds the number of waybills, so 3 + rowNo is the first zero-based row
                    // under the data.
                    rowNo = containerSendModels.SendWayBillCollection.Count;

                    // Imports without a header from A4, zero-based row 3. No row is deleted in
                    // this layout, unlike the flb layout.
                    sheet.Cells.ImportDataTable(dt, false, "A4");

                    // Totals go in columns C, D and E, matching QTY, Weight and Volume. With 2
                    // waybills they land in zero-based row 5.
                    sheet.Cells[3 + rowNo, 2].PutValue(totalQty);
                    sheet.Cells[3 + rowNo, 3].PutValue(totalWeight);
                    sheet.Cells[3 + rowNo, 4].PutValue(totalVolume);



                    string fileName = Path.GetFileName(ExportPath);
                    string Extension = Path.GetExtension(ExportPath);
                    // The same extension swap and save as the other branch, so both layouts return
                    // a .xlsx path.
                    returnVal = ExportPath.Replace(Extension, ".xlsx");

                    workbook.Save(returnVal);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return returnVal;
        }

        /// <summary>
        /// 柜子派送清单-SANDA，兼容LCL
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerSendModels"></param>
        /// <param name="flb"></param>
        /// <returns></returns>
        public static string PrintCabinetList_Sanda(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels, bool flb = false)
        {
            // The body matches PrintCabinetList_QS line for line, with the same two layouts, cells
            // and totals. A layout change made in one of these methods has to be made in the other
            // as well.
            string returnVal = "";
            try
            {
                // flb selects the layout with the data at A6, totals in D to F and the row under
                // the data deleted. Otherwise the data starts at A4 and the totals go in C to E.
                if (flb)
                {
                    Workbook workbook = new Workbook(TemplatePath);
                    Worksheet sheet = workbook.Worksheets[0];
                    sheet.Cells[2, 0].PutValue(containerSendModels.ExternalNO + "/" + containerSendModels.TitleNO);

                    sheet.Cells[1, 8].PutValue("STUFFING DATE:");
                    sheet.Cells[1, 9].PutValue("INVOICE / PACKING LIST NUMBER:");
                    sheet.Cells[2, 7].PutValue(containerSendModels.CMHC);
                    sheet.Cells[2, 8].PutValue(containerSendModels.LoadingDate);
                    sheet.Cells[2, 9].PutValue(containerSendModels.InsideNO);
                    DataTable dt = new DataTable();
                    dt.Columns.Add("No", typeof(string));
                    dt.Columns.Add("Number", typeof(string));
                    dt.Columns.Add("ShippingMarksNumber", typeof(string));
                    dt.Columns.Add("QTY", typeof(string));
                    dt.Columns.Add("Weight", typeof(string));
                    dt.Columns.Add("Volume", typeof(string));
                    dt.Columns.Add("GoodName", typeof(string));
                    dt.Columns.Add("CustomerName", typeof(string));
                    dt.Columns.Add("Address", typeof(string));
                    dt.Columns.Add("ContactNumber", typeof(string));
                    dt.Columns.Add("Remark", typeof(string));
                    dt.Columns.Add("UEN", typeof(string));
                    int rowNo = 1;
                    int totalQty = 0;
                    decimal totalVolume = 0, totalWeight = 0;
                    if (containerSendModels.SendWayBillCollection.Count > 0)
                    {
                        for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                        {
                            DataRow dr = dt.NewRow();
                            dr["NO"] = i + rowNo;
                            dr["Number"] = containerSendModels.SendWayBillCollection[i].Number;
                            dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                            dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY <= 0 ? "" : containerSendModels.SendWayBillCollection[i].QTY.ToString();
                            dr["Weight"] = containerSendModels.SendWayBillCollection[i].Weight <= 0 ? "" : containerSendModels.SendWayBillCollection[i].Weight.ToString();
                            dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume <= 0 ? "" : containerSendModels.SendWayBillCollection[i].Volume.ToString();
                            dr["GoodName"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                            dr["CustomerName"] = containerSendModels.SendWayBillCollection[i].CustomerName;
                            dr["Address"] = containerSendModels.SendWayBillCollection[i].Address;
                            dr["ContactNumber"] = containerSendModels.SendWayBillCollection[i].Tel;
                            dr["Remark"] = containerSendModels.SendWayBillCollection[i].PsRemarks;
                            string SerialNumber = containerSendModels.SendWayBillCollection[i].SerialNumber.ToString().Split('.')[0];
                            SerialNumber = SerialNumber.Length < 2 ? "0" + SerialNumber : SerialNumber;
                            dr["UEN"] = containerSendModels.SendWayBillCollection[i].InsideNO + "-" + SerialNumber;

                            totalQty += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                            totalVolume += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                            totalWeight += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);
                            dt.Rows.Add(dr);
                        }
                    }
                    rowNo = containerSendModels.SendWayBillCollection.Count;

                    sheet.Cells.ImportDataTable(dt, false, "A6");
                    // As in the QS version, this deletes the first row under the imported data
                    // before the totals are written at that index.
                    sheet.Cells.DeleteRow(5 + rowNo);

                    sheet.Cells[5 + rowNo, 3].PutValue(totalQty);
                    sheet.Cells[5 + rowNo, 4].PutValue(totalWeight);
                    sheet.Cells[5 + rowNo, 5].PutValue(totalVolume);



                    string fileName = Path.GetFileName(ExportPath);
                    string Extension = Path.GetExtension(ExportPath);
                    returnVal = ExportPath.Replace(Extension, ".xlsx");

                    workbook.Save(returnVal);
                }
                else //其他公司的模板
                {        
                  Workbook workbook = new Workbook(TemplatePath);
                    Worksheet sheet = workbook.Worksheets[0];
                    sheet.Cells[0,2].PutValue(containerSendModels.ExternalNO + "/" + containerSendModels.TitleNO);

                    sheet.Cells[0, 6].PutValue(containerSendModels.LoadingDate);
                    sheet.Cells[0, 9].PutValue(containerSendModels.InsideNO);
                    DataTable dt = new DataTable();
                    dt.Columns.Add("No", typeof(string));
                    dt.Columns.Add("ShippingMarksNumber", typeof(string));
                    dt.Columns.Add("QTY", typeof(string));
                    dt.Columns.Add("Weight", typeof(string));
                    dt.Columns.Add("Volume", typeof(string));
                    dt.Columns.Add("Freight", typeof(string));
                    dt.Columns.Add("Tax", typeof(string));
                    dt.Columns.Add("CustomsClearanceFee", typeof(string));
                    dt.Columns.Add("CustomerName", typeof(string));
                    dt.Columns.Add("Address", typeof(string));
                    dt.Columns.Add("Tel", typeof(string));
                    dt.Columns.Add("Postcode", typeof(string));
                    dt.Columns.Add("UEN", typeof(string));
                    int rowNo = 1;
                    int totalQty = 0;
                    decimal totalVolume = 0, totalWeight = 0;
                    if (containerSendModels.SendWayBillCollection.Count > 0)
                    {
                        for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                        {
                            DataRow dr = dt.NewRow();
                            dr["NO"] = i + rowNo;
                            dr["CustomerName"] = containerSendModels.SendWayBillCollection[i].Consignees; //提取货信息 -- [sendway].[Consignees]
                            dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                            dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY <= 0 ? "" : containerSendModels.SendWayBillCollection[i].QTY.ToString();
                            dr["Weight"] = containerSendModels.SendWayBillCollection[i].Weight <= 0 ? "" : containerSendModels.SendWayBillCollection[i].Weight.ToString();
                            dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume <= 0 ? "" : containerSendModels.SendWayBillCollection[i].Volume.ToString();
                            dr["Freight"] = containerSendModels.SendWayBillCollection[i].Freight <= 0 ? "" : containerSendModels.SendWayBillCollection[i].Freight.ToString();
                            dr["Tax"] = containerSendModels.SendWayBillCollection[i].Tax <= 0 ? "" : containerSendModels.SendWayBillCollection[i].Tax.ToString();
                            dr["CustomsClearanceFee"] = containerSendModels.SendWayBillCollection[i].CustomsClearanceFee <= 0 ? "" : containerSendModels.SendWayBillCollection[i].CustomsClearanceFee.ToString();
                            dr["Address"] = containerSendModels.SendWayBillCollection[i].Address;
                            dr["Postcode"] = containerSendModels.SendWayBillCollection[i].Postcode;
                            dr["Tel"] = containerSendModels.SendWayBillCollection[i].Tel;
                            string SerialNumber = containerSendModels.SendWayBillCollection[i].SerialNumber.ToString().Split('.')[0];
                            SerialNumber = SerialNumber.Length < 2 ? "0" + SerialNumber : SerialNumber;
                            dr["UEN"] = containerSendModels.SendWayBillCollection[i].InsideNO + "-" + SerialNumber;

                            totalQty += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                            totalVolume += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                            totalWeight += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);
                            dt.Rows.Add(dr);
                        }
                    }
                    rowNo = containerSendModels.SendWayBillCollection.Count;

                    sheet.Cells.ImportDataTable(dt, false, "A4");
                  
                    sheet.Cells[3 + rowNo, 2].PutValue(totalQty);
                    sheet.Cells[3 + rowNo, 3].PutValue(totalWeight);
                    sheet.Cells[3 + rowNo, 4].PutValue(totalVolume);
                   


                    string fileName = Path.GetFileName(ExportPath);
                    string Extension = Path.GetExtension(ExportPath);
                    returnVal = ExportPath.Replace(Extension, ".xlsx");

                    workbook.Save(returnVal);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return returnVal;
        }
        /// <summary>
        /// Writes one line of left-aligned, unrotated text with its baseline start at (x, y) in PDF
        /// user-space units. The text uses the font's BaseFont and size.
        /// </summary>
        public static void AddTextToDocument(PdfContentByte cb, string text, float x, float y, iTextSharp.text.Font font)
        {
            //开始写入文本  
            cb.BeginText();
            // SetFontAndSize must come after BeginText and before ShowTextAligned, because PDF
            // text operators only take effect inside a text object.
            cb.SetFontAndSize(font.BaseFont, font.Size);
            cb.ShowTextAligned(PdfContentByte.ALIGN_LEFT, text, x, y, 0);
            // EndText closes the text object that BeginText opened. Without it, later graphics
            // calls on cb would fall inside an unclosed text block.
            cb.EndText();
        }

        /// <summary>
        /// Strokes a straight segment from (sx, sy) to (ex, ey), using whatever line width and
        /// colour are already set on cb.
        /// </summary>
        public static void DrawLine(PdfContentByte cb, float sx, float sy, float ex, float ey)
        {
            // Stroke draws the path built by MoveTo and LineTo and ends it, so each call draws a
            // separate line.
            cb.MoveTo(sx, sy);
            cb.LineTo(ex, ey);
            cb.Stroke();
        }


        /// <summary>
        /// Splits a string at the first character that is not an ASCII letter. For example, "Tea茶叶"
        /// gives ("Tea", "茶叶").
        /// </summary>
        public static (string English, string China) SplitEngAndChiness(string str)
        {

            // After the loop, i is the count of leading ASCII letters. The loop stops at digits,
            // spaces and any non-ASCII character.
            int i = 0;
            for (i = 0; i < str.Length; i++)
            {
                // Only A-Z and a-z count as English here. "Green tea绿茶" splits into "Green" and "
                // tea绿茶", because the space ends the run.
                if ((str[i] >= 'a' && str[i] <= 'z') || (str[i] >= 'A' && str[i] <= 'Z'))
                {

                    continue;
                }
                else { break; }
            }
            // An empty string gives ("", ""). A string of only letters gives (str, ""), because i
            // equals the length.
            return (str.Substring(0, i), str.Substring(i, str.Length - i));
        }


        /// <summary>
        /// Adds up the QTY strings of the declaration items as integers. For example, "3", "5" and
        /// "10" give 18.
        /// </summary>
        public static int GetContent(List<DeclarationInformation> list)
        {
            // A null list returns 0, and so does an empty list, since the loop then never runs.
            if (list == null) return 0;
            int result = 0;
            foreach (var item in list)
            {
                // int.Parse throws on an empty, null or non-integer QTY such as "2.5", and the
                // exception is not caught here.
                int resultIndex = int.Parse(item.QTY);
                result += resultIndex;
            }
            return result;
        }
        /// <summary>  
        /// 删除指定文件夹下指定时间前创建的文件  
        /// </summary>  
        /// <param name="FilePath">传入的文件夹</param>  
        /// <param name="Day">文件创建时间与目前时间比较</param>  

        public static void DeleteSpecialDirectoryData(string FilePath, int Day)
        {
            // A missing folder is a silent no-op, so callers need not create it first.
            if (!System.IO.Directory.Exists(FilePath))
            {
                return;
            }
            try
            {
                // Only files directly in the folder are checked, not files in subfolders.
                DirectoryInfo info = new DirectoryInfo(FilePath);//将路径封装  
                FileInfo[] files = info.GetFiles();//取出路径下所有文件的文件名  

                foreach (FileInfo NextFile in files)
                {//通过迭代器依次取出  
                    // The UTC creation time is compared with UtcNow, so local time-zone changes do
                    // not move the cut-off.
                    DateTime dtFile = NextFile.CreationTimeUtc;//取出文件的创建时间  
                    // Days is whole days, rounded down. With Day = 1, a file 30 hours old is
                    // deleted but one 20 hours old is kept. Day = 0 or less deletes every file.
                    if (DateTime.UtcNow.Subtract(dtFile).Days >= Day)
                    {//判断文件进行删除  
                        // If a delete throws, the empty catch ends the loop quietly, and the
                        // remaining files are not checked in that call.
                        File.Delete(NextFile.FullName);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
