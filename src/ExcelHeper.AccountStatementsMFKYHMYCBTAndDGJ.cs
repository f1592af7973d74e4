/*
 * Fills Excel templates with statement data using Aspose.Cells, and reads an address sheet back
 * into a DataTable. Each export method opens the template at TemplatePath and writes header cells
 * on the first worksheet. It then builds a DataTable whose column order mirrors the template's
 * columns, imports it without headers at a fixed anchor cell, and writes totals at a row offset
 * derived from the row count. The workbook is saved as .xlsx beside ExportPath. The methods share
 * no state; ReadExcel_Address relies on RemoveEmpty to drop blank rows before numbering the rest.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using Aspose.Cells;
using log4net;
using MIROVIA.Services.LY.Model;
using System.IO;
using MIROVIA.Services.LY.DAL.ToolClass;
using Newtonsoft.Json;
using System.Security.Cryptography;
namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        #region 账单
        /// <summary>
        /// Writes one sheet: a customer line, an optional date line, one row per item of
        /// WaybillVoluemList, and a red totals row. If CompanyName is blank, WaybillVoluemList must
        /// hold at least one item, because item 0 supplies the name.
        /// </summary>
        public static void ExportAccountStatement_MF_KY(UserSession userSession, string TemplatePath, string ExportPath, AccountStatement_MF_KY statement_MF_KY)
        {
            try
            {
                // The template supplies layout and styling, and only its first worksheet is
                // filled; the rest of the workbook is saved unchanged.
                Workbook excel = new Workbook(TemplatePath);
                Worksheet workSheet = excel.Worksheets[0];

                // The fallback writes back into the caller's model, so the caller sees the
                // filled-in CompanyName after the call returns.
                if (string.IsNullOrWhiteSpace(statement_MF_KY.CompanyName))
                {
                    statement_MF_KY.CompanyName = statement_MF_KY.WaybillVoluemList[0].CustomerName;
                }
                // Cell indices are zero-based, so [5, 0] is cell A6 and [6, 0] below is A7.
                workSheet.Cells[5, 0].PutValue("  客户：" + statement_MF_KY.CompanyName);
                string batedate = "";
                if (!string.IsNullOrWhiteSpace(statement_MF_KY.BegEndDate))
                {
                    batedate = statement_MF_KY.BegEndDate;
                }
                if (!string.IsNullOrWhiteSpace(batedate))
                {

                    // The run of spaces is part of the stored text and shifts the date to the
                    // right within the cell; the date line is written only when BegEndDate has
                    // content.
                    workSheet.Cells[6, 0].PutValue("                                                                                                                                                                                                                                                    账单日期" + batedate);
                }
                // ImportDataTable writes columns by position, so this column order fixes the sheet
                // layout from column A to Q. GoodsValue, OtherTotalCost and the insurance column
                // are never assigned, so their cells are written empty.
                DataTable dt = new DataTable();
                dt.Columns.Add("No", typeof(string));
                dt.Columns.Add("StorageDate", typeof(string));
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("Weight", typeof(string));
                dt.Columns.Add("Length", typeof(string));
                dt.Columns.Add("Width", typeof(string));
                dt.Columns.Add("Height", typeof(string));
                dt.Columns.Add("GoodsValue", typeof(string));
                dt.Columns.Add("UnitPrice", typeof(string));
                dt.Columns.Add("OtherTotalCost", typeof(string));
                dt.Columns.Add("Insurance\u200C", typeof(string));
                dt.Columns.Add("TotalAmount", typeof(string));
                dt.Columns.Add("GoodsNatureName", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));


                // Running totals for the red totals row. QTY is a long and Freight sums amounts
                // already rounded to two places.
                long QTY = 0;
                decimal Freight = 0;
                if (statement_MF_KY.WaybillVoluemList.Count > 0)
                {
                    for (int i = 0; i < statement_MF_KY.WaybillVoluemList.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        AccountStatementWaybill_MF_KY waybillMF_KY = statement_MF_KY.WaybillVoluemList[i];
                        // The sequence number is 1-based, so the third item shows 3.
                        dr["No"] = i + 1;
                        // Keeps only the text before the first space, so a date followed by a time
                        // keeps only the date part. A blank value becomes an empty string.
                        dr["StorageDate"] = !string.IsNullOrWhiteSpace(waybillMF_KY.StorageDate) ? waybillMF_KY.StorageDate.Split(' ')[0] : "";
                        dr["Marks"] = waybillMF_KY.Marks;
                        dr["Number"] = waybillMF_KY.Number;
                        dr["QTY"] = waybillMF_KY.QTY;
                        QTY = QTY + Transformation.ToInt(waybillMF_KY.QTY);
                        dr["GoodsName"] = waybillMF_KY.GoodsName;
                        // The Weight column is filled from ChargeVolume. The value is rounded to
                        // two places, and "0.##" drops trailing zeros: 3.456 gives "3.46", 2.50
                        // gives "2.5" and 4 gives "4".
                        dr["Weight"] = Math.Round(Transformation.ToDecimal(waybillMF_KY.ChargeVolume), 2).ToString("0.##");
                        dr["Length"] = Math.Round(Transformation.ToDecimal(waybillMF_KY.Length), 2).ToString("0.##");
                        dr["Width"] = Math.Round(Transformation.ToDecimal(waybillMF_KY.Width), 2).ToString("0.##");
                        dr["Height"] = Math.Round(Transformation.ToDecimal(waybillMF_KY.Height), 2).ToString("0.##");
                        dr["UnitPrice"] = Math.Round(Transformation.ToDecimal(waybillMF_KY.UnitPrice), 2).ToString("0.##");
                        // The row shows freight formatted to two places, and the total adds the
                        // same value rounded to two places, so 12.346 is shown as "12.35" and adds
                        // 12.35.
                        decimal freight = Transformation.ToDecimal(waybillMF_KY.Freight);
                        Freight = Freight + Math.Round(freight, 2);
                        dr["TotalAmount"] = freight.ToString("#0.00");
                        dr["GoodsNatureName"] = waybillMF_KY.GoodsNatureName;
                        dr["Remarks"] = waybillMF_KY.Remarks;
                        dt.Rows.Add(dr);

                    }
                }

                // "A9" is zero-based row 8, so n items fill rows 8 to 7+n. The totals row is index
                // 8+n, directly under the last item; with 3 items it is index 11, Excel row 12.
                workSheet.Cells.ImportDataTable(dt, false, "A9");
                // Columns A to D of the totals row are merged to hold the label.
                workSheet.Cells.Merge(8 + dt.Rows.Count, 0, 1, 4);
                workSheet.Cells[8 + dt.Rows.Count, 0].PutValue("合计：");
                // The modified style takes effect only after SetStyle puts it back on the cell.
                // The same get, change and set sequence is repeated for each red cell.
                Aspose.Cells.Style acs_style1 = workSheet.Cells[8 + dt.Rows.Count, 0].GetStyle();
                acs_style1.Font.Color = System.Drawing.Color.Red;
                workSheet.Cells[8 + dt.Rows.Count, 0].SetStyle(acs_style1);

                // Column index 4 is E, the same column as QTY in the data rows, so the quantity
                // total lines up under them.
                workSheet.Cells[8 + dt.Rows.Count, 4].PutValue(QTY);
                Aspose.Cells.Style acs_style2 = workSheet.Cells[8 + dt.Rows.Count, 4].GetStyle();
                acs_style2.Font.Color = System.Drawing.Color.Red;
                workSheet.Cells[8 + dt.Rows.Count, 4].SetStyle(acs_style2);


                // The merge covers column indices 11 to 16 (L to Q), and the freight total is
                // written into its first cell.
                workSheet.Cells.Merge(8 + dt.Rows.Count, 11, 1, 6);
                workSheet.Cells[8 + dt.Rows.Count, 11].PutValue(Freight);

                Aspose.Cells.Style acs_style3 = workSheet.Cells[8 + dt.Rows.Count, 11].GetStyle();
                acs_style3.Font.Color = System.Drawing.Color.Red;
                workSheet.Cells[8 + dt.Rows.Count, 11].SetStyle(acs_style3);


                // The new path swaps the extension text for ".xlsx", so "out/stmt.xls" becomes
                // "out/stmt.xlsx". Save picks the file format from that extension.
                String filename = Path.GetFileName(ExportPath);
                String extension = Path.GetExtension(ExportPath);
                var newPath = ExportPath.Replace(extension, ".xlsx");
                excel.Save(newPath);
            }
            catch (Exception ex)
            {
                // Any failure is passed on to the caller. Save is the last step, so no file is
                // written when an earlier step fails.
                throw ex;
            }

        }

        #endregion

        #region 账单
        /// <summary>
        /// Writes the company and date range into row 8, imports the items from A10 and writes one
        /// currency-prefixed total. RowIndex stays 0 and is used only as a column offset.
        /// </summary>
        public static void ExportAccountStatement_HM(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            try
            {
                Workbook excel = new Workbook(TemplatePath);
                Worksheet workSheet = excel.Worksheets[0];

                if (string.IsNullOrWhiteSpace(accountStatementModel.CompanyName))
                {
                    // A blank CompanyName requires v_WayBillModels to hold at least one item,
                    // because the fallback reads item 0.
                    accountStatementModel.CompanyName = accountStatementModel.v_WayBillModels[0].CustomerName;
                }

                int RowIndex = 0;
                workSheet.Cells[7, 2].PutValue(accountStatementModel.CompanyName);
                if (!string.IsNullOrWhiteSpace(accountStatementModel.BegEndDate))
                {

                    // BegEndDate is split on "至": the text before it goes to G8 and the text after
                    // it goes to J8, so "A至B" yields "A" and "B". The separator must be present,
                    // or the [1] index throws.
                    workSheet.Cells[7, RowIndex + 6].PutValue(accountStatementModel.BegEndDate.Split(new string[] { "至" }, StringSplitOptions.None)[0]);
                    workSheet.Cells[7, RowIndex + 9].PutValue(accountStatementModel.BegEndDate.Split(new string[] { "至" }, StringSplitOptions.None)[1]);
                }
                // Column order matches the template from column A. FeeTotal and Difference are
                // added before Remarks only for matching form numbers, which moves Remarks two
                // columns to the right (12 columns in all, or 14).
                DataTable dt = new DataTable();
                dt.Columns.Add("Seq", typeof(string));
                dt.Columns.Add("CreateDate", typeof(string));
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("TrackNo", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Volume", typeof(string));
                dt.Columns.Add("ShippingChannelName", typeof(string));
                dt.Columns.Add("PortName", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("ActualPayment", typeof(string));
                // ToUpper makes the check case-insensitive, so "dl_001" also matches. The same
                // test is repeated per row so the extra columns are filled only when they exist.
                if (!string.IsNullOrWhiteSpace(accountStatementModel.FormNO) && accountStatementModel.FormNO.ToUpper().Contains("DL_"))
                {
                    dt.Columns.Add("FeeTotal", typeof(string));
                    dt.Columns.Add("Difference", typeof(string));
                }
                dt.Columns.Add("Remarks", typeof(string));
                decimal TotalAmount = 0;
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        // Seq is always blank, so the first imported column stays empty.
                        dr["Seq"] = "";
                        // CreateDate must be non-null; only the part before the first space is
                        // kept.
                        dr["CreateDate"] = accountStatementModel.v_WayBillModels[i].CreateDate.Split(' ')[0];
                        dr["Marks"] = accountStatementModel.v_WayBillModels[i].Marks;
                        dr["Number"] = accountStatementModel.v_WayBillModels[i].Number;
                        dr["TrackNo"] = accountStatementModel.v_WayBillModels[i].TrackNo;
                        dr["ShippingChannelName"] = accountStatementModel.v_WayBillModels[i].ShippingChannelName;
                        dr["PortName"] = accountStatementModel.v_WayBillModels[i].PortName;
                        dr["GoodsName"] = accountStatementModel.v_WayBillModels[i].GoodsName;
                        dr["QTY"] = accountStatementModel.v_WayBillModels[i].QTY;
                        dr["Volume"] = accountStatementModel.v_WayBillModels[i].ChargeVolume;
                        dr["ActualPayment"] = accountStatementModel.v_WayBillModels[i].ActualPayment;
                        if (!string.IsNullOrWhiteSpace(accountStatementModel.FormNO) && accountStatementModel.FormNO.ToUpper().Contains("DL_"))
                        {
                            dr["FeeTotal"] = accountStatementModel.v_WayBillModels[i].FeeTotal;
                            dr["Difference"] = accountStatementModel.v_WayBillModels[i].Difference;
                        }
                        dr["Remarks"] = accountStatementModel.v_WayBillModels[i].Remarks;
                        // The total is the plain sum of ActualPayment and is later printed with
                        // decimal's default ToString, without rounding.
                        TotalAmount = TotalAmount + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ActualPayment);
                        dt.Rows.Add(dr);

                    }
                    // "A10" is zero-based row 9, so n items fill rows 9 to 8+n, and the total goes
                    // to row 12+n in column C. With 3 items the data fills Excel rows 10 to 12 and
                    // the total lands in Excel row 16. With an empty list this block is skipped,
                    // and the file is saved with only the header values.
                    workSheet.Cells.ImportDataTable(dt, false, "A10");
                    workSheet.Cells[12 + accountStatementModel.v_WayBillModels.Count, RowIndex + 2].PutValue(accountStatementModel.v_WayBillModels[0].CurrencyName + ":" + TotalAmount.ToString());


                }


                String filename = Path.GetFileName(ExportPath);
                String extension = Path.GetExtension(ExportPath);
                var newPath = ExportPath.Replace(extension, ".xlsx");
                excel.Save(newPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        #endregion

        #region 账单
        /// <summary>
        /// Writes a title into A3 and the date range into V3, imports one row per item from A5, and
        /// writes a totals row right after the data. CompanyName is not given a fallback here.
        /// </summary>
        public static void ExportAccountStatement_YC(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            try
            {
                Workbook excel = new Workbook(TemplatePath);
                Worksheet workSheet = excel.Worksheets[0];

                // C# string concatenation treats a null CompanyName as empty, so only the suffix
                // is written.
                workSheet.Cells[2, 0].PutValue(accountStatementModel.CompanyName + "发货清单明细");

                workSheet.Cells[2, 21].PutValue(accountStatementModel.BegEndDate);
                // The decimal-typed columns make these cells import as numbers; each value
                // assigned to a row is converted to its column's type.
                DataTable dt = new DataTable();
                dt.Columns.Add("CustomerName", typeof(string));
                dt.Columns.Add("DeliveryDate", typeof(string));
                dt.Columns.Add("InsideNO", typeof(string));
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("ShippingChannelName", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("QTY", typeof(decimal));
                dt.Columns.Add("Volume", typeof(decimal));
                dt.Columns.Add("Weight", typeof(decimal));
                dt.Columns.Add("SysmBOL", typeof(string));
                dt.Columns.Add("UnitPrice", typeof(decimal));
                dt.Columns.Add("Freight", typeof(decimal));
                dt.Columns.Add("SpecialOperationFee", typeof(decimal));
                dt.Columns.Add("DeliveryCharge", typeof(decimal));
                dt.Columns.Add("InsuranceCost", typeof(decimal));
                dt.Columns.Add("FumigationCost", typeof(decimal));
                dt.Columns.Add("PackingCharge", typeof(decimal));
                dt.Columns.Add("Tax", typeof(decimal));
                dt.Columns.Add("ExtrasAmount", typeof(decimal));
                dt.Columns.Add("TotalAmount", typeof(decimal));
                dt.Columns.Add("Remarks", typeof(string));
                //QTY,Weight,Volume,UnitPrice,Freight,SpecialOperationFee,DeliveryCharge,InsuranceCost ,FumigationCost,
                //PackingCharge,Tax,ExtrasAmount, TotalAmount
                decimal Weight = 0;
                // Running totals, one per summed field.
                decimal Volume = 0;
                int QTY = 0;
                decimal Freight = 0;
                decimal SpecialOperationFee = 0;
                decimal DeliveryCharge = 0;
                decimal InsuranceCost = 0;
                decimal FumigationCost = 0;
                decimal CustomsClearanceFee = 0;
                decimal PayCharge = 0;
                decimal PackingCharge = 0;
                decimal Tax = 0;
                decimal ExtrasAmount = 0;
                decimal TotalAmount = 0;

                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        dr["CustomerName"] = accountStatementModel.v_WayBillModels[i].CustomerName;
                        dr["DeliveryDate"] = accountStatementModel.v_WayBillModels[i].CreateDate.Split(' ')[0];
                        dr["InsideNO"] = accountStatementModel.v_WayBillModels[i].InsideNO;
                        dr["Marks"] = accountStatementModel.v_WayBillModels[i].Marks;
                        dr["Number"] = accountStatementModel.v_WayBillModels[i].Number;
                        dr["ShippingChannelName"] = accountStatementModel.v_WayBillModels[i].ShippingChannelName;
                        dr["GoodsName"] = accountStatementModel.v_WayBillModels[i].GoodsName;
                        dr["Volume"] = accountStatementModel.v_WayBillModels[i].ChargeVolume;
                        dr["QTY"] = accountStatementModel.v_WayBillModels[i].QTY;
                        // Weight is rounded to one decimal place, so 12.34 is shown as 12.3, while
                        // the running sum below adds the unrounded weight.
                        dr["Weight"] = Math.Round((decimal)accountStatementModel.v_WayBillModels[i].Weight, 1);
                        dr["SysmBOL"] = accountStatementModel.v_WayBillModels[i].CurrencyName;
                        dr["UnitPrice"] = accountStatementModel.v_WayBillModels[i].UnitPrice;
                        dr["Freight"] = accountStatementModel.v_WayBillModels[i].Freight;
                        dr["SpecialOperationFee"] = accountStatementModel.v_WayBillModels[i].SpecialOperationFee;
                        dr["DeliveryCharge"] = accountStatementModel.v_WayBillModels[i].DeliveryCharge;
                        dr["InsuranceCost"] = accountStatementModel.v_WayBillModels[i].InsuranceCost;
                        dr["FumigationCost"] = accountStatementModel.v_WayBillModels[i].FumigationCost;
                        dr["PackingCharge"] = accountStatementModel.v_WayBillModels[i].PackingCharge;
                        dr["Tax"] = accountStatementModel.v_WayBillModels[i].Tax;
                        dr["ExtrasAmount"] = accountStatementModel.v_WayBillModels[i].ExtrasAmount;
                        dr["TotalAmount"] = accountStatementModel.v_WayBillModels[i].TotalAmount;
                        dr["Remarks"] = accountStatementModel.v_WayBillModels[i].Remarks;

                        Weight = Weight + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].Weight);
                        Freight = Freight + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].Freight);
                        SpecialOperationFee = SpecialOperationFee + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].SpecialOperationFee);
                        DeliveryCharge = DeliveryCharge + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].DeliveryCharge);
                        InsuranceCost = InsuranceCost + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].InsuranceCost);
                        FumigationCost = FumigationCost + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].FumigationCost);
                        CustomsClearanceFee = CustomsClearanceFee + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].CustomsClearanceFee);
                        PayCharge = PayCharge + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PayCharge);
                        PackingCharge = PackingCharge + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PackingCharge);
                        Tax = Tax + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].Tax);
                        ExtrasAmount = ExtrasAmount + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ExtrasAmount);

                        Volume = Volume + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ChargeVolume);
                        // A null QTY counts as zero in the total.
                        QTY = QTY + (accountStatementModel.v_WayBillModels[i].QTY == null ? 0 : Transformation.ToInt(accountStatementModel.v_WayBillModels[i].QTY));
                        // The running total is rounded to two places after every addition, so
                        // adding 1.234 then 2.001 gives 1.23 and then 3.23.
                        TotalAmount = TotalAmount + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].TotalAmount);
                        TotalAmount = Math.Round(TotalAmount, 2);
                        dt.Rows.Add(dr);

                    }

                }

                
                // "A5" is zero-based row 4, so n items fill rows 4 to 3+n and the totals sit on
                // row 4+n, directly under them. Each total's column index matches its field's
                // position in the table: QTY 7, Volume 8, Freight 12 through TotalAmount 20.
                workSheet.Cells.ImportDataTable(dt, false, "A5");

                // The label goes to column G, the column just before QTY.
                workSheet.Cells[4 + accountStatementModel.v_WayBillModels.Count, 6].PutValue("合计：");
                workSheet.Cells[4 + accountStatementModel.v_WayBillModels.Count, 7].PutValue(QTY);
                // The totals are written as strings formatted with two decimals, unlike the
                // numeric data cells above them.
                workSheet.Cells[4 + accountStatementModel.v_WayBillModels.Count, 8].PutValue(Volume.ToString("0.00"));
                workSheet.Cells[4 + accountStatementModel.v_WayBillModels.Count, 12].PutValue(Freight.ToString("0.00"));
                workSheet.Cells[4 + accountStatementModel.v_WayBillModels.Count, 13].PutValue(SpecialOperationFee.ToString("0.00"));
                workSheet.Cells[4 + accountStatementModel.v_WayBillModels.Count, 14].PutValue(DeliveryCharge.ToString("0.00"));
                workSheet.Cells[4 + accountStatementModel.v_WayBillModels.Count, 15].PutValue(InsuranceCost.ToString("0.00"));
                workSheet.Cells[4 + accountStatementModel.v_WayBillModels.Count, 16].PutValue(FumigationCost.ToString("0.00"));
                workSheet.Cells[4 + accountStatementModel.v_WayBillModels.Count, 17].PutValue(PackingCharge.ToString("0.00"));
                workSheet.Cells[4 + accountStatementModel.v_WayBillModels.Count, 18].PutValue(Tax.ToString("0.00"));
                workSheet.Cells[4 + accountStatementModel.v_WayBillModels.Count, 19].PutValue(ExtrasAmount.ToString("0.00"));
                workSheet.Cells[4 + accountStatementModel.v_WayBillModels.Count, 20].PutValue(TotalAmount.ToString("0.00"));

                String filename = Path.GetFileName(ExportPath);
                String extension = Path.GetExtension(ExportPath);
                var newPath = ExportPath.Replace(extension, ".xlsx");
                excel.Save(newPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        #endregion

        #region 账单
        /// <summary>
        /// Imports one row per item from A2 with no header values and no totals row.
        /// </summary>
        public static void ExportAccountStatement_BT(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            try
            {
                Workbook excel = new Workbook(TemplatePath);
                Worksheet workSheet = excel.Worksheets[0];
                DataTable dt = new DataTable();
                dt.Columns.Add("DeliveryDate", typeof(string));
                dt.Columns.Add("InsideNO", typeof(string));
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("QTY", typeof(decimal));
                dt.Columns.Add("Weight", typeof(decimal));
                dt.Columns.Add("Volume", typeof(decimal));
                dt.Columns.Add("UnitPrice", typeof(decimal));
                dt.Columns.Add("UnitPrice1", typeof(decimal));
                dt.Columns.Add("FumigationCost", typeof(decimal));
                dt.Columns.Add("Freight", typeof(decimal));
                dt.Columns.Add("InsuranceCost", typeof(decimal));
                dt.Columns.Add("CustomsClearanceFee", typeof(decimal));
                dt.Columns.Add("Tel", typeof(string));
                dt.Columns.Add("SalerName", typeof(string));
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        dr["DeliveryDate"] = accountStatementModel.v_WayBillModels[i].CreateDate.Split(' ')[0];
                        dr["InsideNO"] = accountStatementModel.v_WayBillModels[i].InsideNO;
                        dr["Marks"] = accountStatementModel.v_WayBillModels[i].Marks;
                        // The Number column is filled from CustomerNumber.
                        dr["Number"] = accountStatementModel.v_WayBillModels[i].CustomerNumber;
                        dr["GoodsName"] = accountStatementModel.v_WayBillModels[i].GoodsName;
                        dr["QTY"] = accountStatementModel.v_WayBillModels[i].QTY;
                        dr["Weight"] = Math.Round((decimal)accountStatementModel.v_WayBillModels[i].Weight, 1);
                        dr["Volume"] = accountStatementModel.v_WayBillModels[i].ChargeVolume;
                        // BillingMethod "1" puts the parsed price into UnitPrice1 (column J); any
                        // other value puts it into UnitPrice (column I), and the unused column
                        // stays empty. decimal.Parse throws on a null or non-numeric UnitPrice.
                        if (accountStatementModel.v_WayBillModels[i].BillingMethod == "1") {
                            dr["UnitPrice1"] = decimal.Parse(accountStatementModel.v_WayBillModels[i].UnitPrice);
                        }
                        else {dr["UnitPrice"] = decimal.Parse(accountStatementModel.v_WayBillModels[i].UnitPrice);}
                        dr["FumigationCost"] = accountStatementModel.v_WayBillModels[i].FumigationCost;
                        dr["Freight"] = accountStatementModel.v_WayBillModels[i].Freight;
                        dr["InsuranceCost"] = accountStatementModel.v_WayBillModels[i].InsuranceCost;
                        dr["CustomsClearanceFee"] = accountStatementModel.v_WayBillModels[i].CustomsClearanceFee;
                        dr["Tel"] = accountStatementModel.v_WayBillModels[i].Tel;
                        dr["SalerName"] = accountStatementModel.v_WayBillModels[i].SalerName;
                        dt.Rows.Add(dr);

                    }

                }

                
                // "A2" is zero-based row 1, so data starts on the row after the template's first
                // row.
                workSheet.Cells.ImportDataTable(dt, false, "A2");

                String filename = Path.GetFileName(ExportPath);
                String extension = Path.GetExtension(ExportPath);
                var newPath = ExportPath.Replace(extension, ".xlsx");
                excel.Save(newPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        #endregion

        #region 账单

        /// <summary>
        /// Writes header cells taken from the first item, imports the items from A11 with a derived
        /// Weight1 column, and writes the grand total in column N.
        /// </summary>
        public static void ExportAccountStatement_DGJ(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {

            // Weight1 is computed as Volume × 100 × 100 × 100 ÷ 6000, so a Volume of 0.3 gives
            // 300000 ÷ 6000 = 50.
            int CmToM = 100;
            int CmMToM = 6000;
            try
            {
                Workbook excel = new Workbook(TemplatePath);
                Worksheet workSheet = excel.Worksheets[0];
                DataTable dt = new DataTable();
                dt.Columns.Add("DeliveryDate", typeof(string));
                dt.Columns.Add("CustomerNumber", typeof(string));
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("ShippingMethodName", typeof(string));
                dt.Columns.Add("PortName", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Weight", typeof(string));
                dt.Columns.Add("Weight1", typeof(string));
                dt.Columns.Add("Volume", typeof(string));
                dt.Columns.Add("ChargeVolume", typeof(string));
                dt.Columns.Add("ActualDeclaredValue", typeof(string));
                dt.Columns.Add("UnitPrice", typeof(string));
                dt.Columns.Add("TotalAmount", typeof(string));
                dt.Columns.Add("Formula", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));
                decimal TotalAmount = 0;
                // The header cells are written only when there is at least one item. Customer
                // number, customer name and date range go to B8, D8 and G8 only when BegEndDate
                // has content.
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    //表头
                    if (!string.IsNullOrWhiteSpace(accountStatementModel.BegEndDate))
                    {
                        workSheet.Cells[7, 1].PutValue(accountStatementModel.v_WayBillModels[0].CustomerNumber);
                        workSheet.Cells[7, 3].PutValue(accountStatementModel.v_WayBillModels[0].CustomerName);
                        workSheet.Cells[7, 6].PutValue(accountStatementModel.BegEndDate);
                    }
                    // Row 1 gets prefixed values from the first item in columns D and C.
                    workSheet.Cells[0, 3].PutValue("业务：" + accountStatementModel.v_WayBillModels[0].SalesTal);
                    workSheet.Cells[0, 2].PutValue("地址：" + accountStatementModel.v_WayBillModels[0].COMPANYADDRESS);

                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        dr["DeliveryDate"] = accountStatementModel.v_WayBillModels[i].CreateDate.Split(' ')[0];
                        dr["CustomerNumber"] = accountStatementModel.v_WayBillModels[i].CustomerNumber;
                        dr["Marks"] = accountStatementModel.v_WayBillModels[i].Marks;
                        dr["Number"] = accountStatementModel.v_WayBillModels[i].Number;
                        dr["ShippingMethodName"] = accountStatementModel.v_WayBillModels[i].ShippingMethodName;
                        dr["PortName"] = accountStatementModel.v_WayBillModels[i].PortName;
                        dr["QTY"] = accountStatementModel.v_WayBillModels[i].QTY;
                        dr["Weight"] = Math.Round((decimal)accountStatementModel.v_WayBillModels[i].Weight, 1);
                        // Weight1 is filled only for a positive Volume; otherwise the cell stays
                        // empty.
                        if (accountStatementModel.v_WayBillModels[i].Volume != null && accountStatementModel.v_WayBillModels[i].Volume > 0)
                        {
                            dr["Weight1"] = accountStatementModel.v_WayBillModels[i].Volume * CmToM * CmToM * CmToM / CmMToM;
                        }
                        dr["Volume"] = accountStatementModel.v_WayBillModels[i].Volume;
                        // BillingMethod "1" shows ChargeVolume; any other value shows the weight
                        // as text, unrounded, unlike the Weight column.
                        dr["ChargeVolume"] = accountStatementModel.v_WayBillModels[i].BillingMethod == "1" ? accountStatementModel.v_WayBillModels[i].ChargeVolume : accountStatementModel.v_WayBillModels[i].Weight.ToString();
                        dr["ActualDeclaredValue"] = accountStatementModel.v_WayBillModels[i].ActualDeclaredValue;
                        dr["UnitPrice"] = accountStatementModel.v_WayBillModels[i].UnitPrice;
                        dr["TotalAmount"] = accountStatementModel.v_WayBillModels[i].TotalAmount;
                        dr["Remarks"] = accountStatementModel.v_WayBillModels[i].Remarks;
                        TotalAmount = TotalAmount + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].TotalAmount);
                        // Rounding after every addition keeps the running total at two places, as
                        // in the method above.
                        TotalAmount = Math.Round(TotalAmount, 2);
                        dt.Rows.Add(dr);

                    }

                }
                // "A11" is zero-based row 10, so n items fill rows 10 to 9+n. The total goes to
                // row 13+n in column index 13, the TotalAmount column; with 2 items the data fills
                // Excel rows 11 and 12 and the total lands in Excel row 16. Formula is never
                // assigned and stays blank. With an empty list, "0.00" is written at row index 13.
                workSheet.Cells.ImportDataTable(dt, false, "A11");

                workSheet.Cells[13 + accountStatementModel.v_WayBillModels.Count, 13].PutValue(TotalAmount.ToString("0.00"));

                String filename = Path.GetFileName(ExportPath);
                String extension = Path.GetExtension(ExportPath);
                var newPath = ExportPath.Replace(extension, ".xlsx");
                excel.Save(newPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        #endregion

        /// <summary>
        /// 去掉dt中的空行
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        protected static DataTable RemoveEmpty(DataTable dt)
        {
            // Rows to delete are collected first and removed after the scan, because removing
            // inside the index loop would shift later rows and skip some. The table passed in is
            // changed in place and returned.
            var rowsToRemove = new List<DataRow>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Boolean allcolnull = true;//假设全部为空
                for (int j = 0; j < dt.Columns.Count; j++)//一行中单个元素不为空，则标识改行存在数据+
                {
                    // DBNull converts to an empty string, so null cells and cells holding only
                    // whitespace both count as empty.
                    if (!string.IsNullOrEmpty(dt.Rows[i][j].ToString().Trim()))
                    {
                        allcolnull = false;//有一个不为空就为false
                    }
                }

                if (allcolnull)//如果标识为真，则表明该行没有数据
                {
                    rowsToRemove.Add(dt.Rows[i]);
                }
            }
            // Each row is removed by reference, so the positions of the rows still to be removed
            // do not matter.
            for (int i = 0; i < rowsToRemove.Count; i++)
            {
                dt.Rows.Remove(rowsToRemove[i]);//在dt中去除这一行
            }

            return dt;
        }


        /// <summary>
        /// Reads the first worksheet from zero-based row RowInex, which becomes the column-name
        /// row, across MaxColumn columns, with every value as a string. Table is replaced through
        /// ref.
        /// </summary>
        public static void ReadExcel_Address(string FilePath, ref DataTable Table, int RowInex = 3, int MaxColumn = 30)
        {
            try
            {
                int ColIndex = 0;
                Workbook excel = new Workbook(FilePath);
                Worksheet workSheet = excel.Worksheets[0];
                Cells cells = workSheet.Cells;
                ExportTableOptions option = new ExportTableOptions();
                option.ExportColumnName = true;
                option.ExportAsString = true;
                // The row count runs from RowInex through MaxDataRow inclusive: with MaxDataRow 10
                // and RowInex 3 it reads 8 rows, one for the names and 7 for data.
                Table = cells.ExportDataTable(RowInex, ColIndex, cells.MaxDataRow - RowInex + 1, MaxColumn, option);
                Table = RemoveEmpty(Table);
                // This lookup needs a column with this header and at least one row left after
                // RemoveEmpty; otherwise it throws, and the exception reaches the caller.
                string preText = Table.Rows[0]["收货单号"].ToString().Trim();
                List<DataRow> r2 = new List<DataRow>();
                // rowId is added after blank rows are removed, so the kept rows are numbered 0 to
                // count−1 without gaps, stored as strings.
                Table.Columns.Add(new DataColumn("rowId", typeof(string)));
                for (int i = 0; i < Table.Rows.Count; i++)
                {
                    Table.Rows[i]["rowId"] = i.ToString();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
    }
}
