/*
 * Fills Excel and Word templates with waybill and account-statement data through Aspose.Cells and
 * Aspose.Words, and saves each result based on ExportPath. Every method loads its template from
 * TemplatePath. It then writes values into fixed cells, imports a DataTable below the template's
 * header block, or writes text at named bookmarks. It saves to ExportPath with the extension text
 * swapped for .xlsx or .doc. The two statement exports build one string-typed row per waybill and
 * keep running sums from the source models, so their totals land in the row just past the last
 * imported one. Nothing is kept between calls, and any exception is rethrown to the caller.
 */
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Aspose.Cells;
using Aspose.Words;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Transactions;
using static Dapper.SqlMapper;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// 导出对账单
        /// </summary>
        public static bool ExportAccountStatementDetails_XC(UserSession userSession, string TemplatePath, string ExportPath,V_WayBillModel v_WayBillModel)
        {
            // Writes a single waybill into fixed cells of the template's first sheet and returns
            // true once saved; a failure is rethrown rather than reported as false. Unlike
            // ExportAccountStatementDetails below, it writes Address and the stored TotalAmount as
            // they are and writes no Remarks.
            bool result = false;
            try
            {
                Workbook wb = new Workbook(TemplatePath);
                Worksheet ws = wb.Worksheets[0];
                string number = v_WayBillModel.Number != null ? v_WayBillModel.Number : ""; 
                // Cell indexes are zero-based, so [7, 1] is B8. Column B rows 8 to 11 take
                // customer, consignee, phone and address, and column F rows 8 to 14 take the job
                // fields. A template whose layout moves must be matched here.
                ws.Cells[7, 1].PutValue(v_WayBillModel.CustomerName);
                ws.Cells[8, 1].PutValue(v_WayBillModel.Consignees);
                ws.Cells[9, 1].PutValue(v_WayBillModel.Tel);
                ws.Cells[10, 1].PutValue(v_WayBillModel.Address);
                ws.Cells[7, 5].PutValue(v_WayBillModel.InsideNO);
                ws.Cells[8, 5].PutValue(v_WayBillModel.EstimatedArrivalDate);
                ws.Cells[9, 5].PutValue(v_WayBillModel.Marks);
                ws.Cells[10, 5].PutValue(v_WayBillModel.Weight);
                ws.Cells[11, 5].PutValue(v_WayBillModel.Volume);
                ws.Cells[12, 5].PutValue(v_WayBillModel.LoadingDate);
                ws.Cells[13, 5].PutValue(v_WayBillModel.PortName);

                // Row 17 holds the charge line: unit price, quantity, charged volume and freight
                // in C to F. F18 to F20 then hold tax, pay charge and other costs, and the total
                // goes to F23, so rows 21 and 22 are left to the template.
                ws.Cells[16, 2].PutValue(v_WayBillModel.UnitPrice);
                ws.Cells[16, 3].PutValue(v_WayBillModel.QTY);
                ws.Cells[16, 4].PutValue(v_WayBillModel.ChargeVolume);
                ws.Cells[16, 5].PutValue(v_WayBillModel.Freight);
                ws.Cells[17, 5].PutValue(v_WayBillModel.Tax);
                ws.Cells[18, 5].PutValue(v_WayBillModel.PayCharge);
                ws.Cells[19, 5].PutValue(v_WayBillModel.OtherTotalCost);
                ws.Cells[22, 5].PutValue(v_WayBillModel.TotalAmount);
                
                string filename = Path.GetFileName(ExportPath);
                string exten = Path.GetExtension(ExportPath);
                // The saved path swaps the extension text for .xlsx, so out.xls becomes out.xlsx;
                // a path already ending in .xlsx stays the same.
                string newPath_xls = ExportPath.Replace(exten, ".xlsx");
                wb.Save(newPath_xls);
                result = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// 导出对账单
        /// </summary>
        public static void ExportAccountStatement_JB(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            // Builds a multi-waybill statement: one table row per waybill imported from A7,
            // followed by a totals row. BegEndDate goes to N5 above the table.
            try
            {
                Workbook wb = new Workbook(TemplatePath);
                Worksheet ws = wb.Worksheets[0];
                ws.Cells[4, 13].PutValue(accountStatementModel.BegEndDate);
                // The order columns are added here fixes the sheet column each value lands in
                // (CustomerName in A through TotalAmount in N, then the remark columns), and the
                // footer indexes below depend on it; inserting a column shifts every total out of
                // line. All columns are typed as string.
                DataTable table = new DataTable();
                table.Columns.Add("CustomerName", System.Type.GetType("System.String"));
                table.Columns.Add("DeliveryDate", System.Type.GetType("System.String"));
                table.Columns.Add("InsideNO", System.Type.GetType("System.String"));
                table.Columns.Add("Marks", System.Type.GetType("System.String"));
                table.Columns.Add("Number", System.Type.GetType("System.String"));
                table.Columns.Add("ShippingChannelName", System.Type.GetType("System.String"));
                table.Columns.Add("GoodsName", System.Type.GetType("System.String"));
                table.Columns.Add("Weight", System.Type.GetType("System.String"));
                table.Columns.Add("Volume", System.Type.GetType("System.String"));
                table.Columns.Add("ChargeVolume", System.Type.GetType("System.String"));
                table.Columns.Add("UnitPrice", System.Type.GetType("System.String"));
                table.Columns.Add("Freight", System.Type.GetType("System.String"));
                table.Columns.Add("OtherTotalCost", System.Type.GetType("System.String"));
                table.Columns.Add("TotalAmount", System.Type.GetType("System.String"));
                table.Columns.Add("Postcode", System.Type.GetType("System.String"));
                table.Columns.Add("TrackNo", System.Type.GetType("System.String"));
                table.Columns.Add("Remarks", System.Type.GetType("System.String"));
                table.Columns.Add("Salesperson", System.Type.GetType("System.String"));
                table.Columns.Add("BillRemarks", System.Type.GetType("System.String"));

                decimal weight = 0;
                decimal volume = 0;
                decimal chargeVolume = 0;
                decimal freight = 0;
                decimal otherTotalCost = 0;
                decimal totalAmount = 0;
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow row = table.NewRow();
                        row["CustomerName"] = accountStatementModel.v_WayBillModels[i].CustomerName;

                        // In this layout other costs fold tax and pay charge in with the extras,
                        // fees and insurance, minus the preferential discount, because the table
                        // has no separate Tax or PayCharge columns. For example extras 5, delivery
                        // 10, insurance 2, tax 3, pay charge 2 and discount 4 give 18.
                        decimal OtherTotalCost_t = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ExtrasAmount)
                           + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].DeliveryCharge) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PackingCharge)
                           + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].SpecialOperationFee) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].CustomsClearanceFee)
                           + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].InsuranceCost) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].FumigationCost)
                           + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].Tax) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PayCharge)
                           - Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PreferentialAmount);

                        // Keeps the text before the first space, dropping any time part;
                        // CreateDate must be non-null here.
                        row["DeliveryDate"] = accountStatementModel.v_WayBillModels[i].CreateDate.Split(' ')[0];
                        row["InsideNO"] = accountStatementModel.v_WayBillModels[i].InsideNO;
                        row["Marks"] = accountStatementModel.v_WayBillModels[i].Marks;
                        row["Number"] = accountStatementModel.v_WayBillModels[i].Number;
                        row["ShippingChannelName"] = accountStatementModel.v_WayBillModels[i].ShippingChannelName;
                        row["GoodsName"] = accountStatementModel.v_WayBillModels[i].GoodsName;
                        // Only the displayed weight is rounded to one decimal; the weight total
                        // below sums the unrounded values.
                        row["Weight"] = Math.Round((decimal)accountStatementModel.v_WayBillModels[i].Weight, 1);
                        row["Volume"] = accountStatementModel.v_WayBillModels[i].Volume;
                        row["ChargeVolume"] = accountStatementModel.v_WayBillModels[i].ChargeVolume;
                        row["UnitPrice"] = accountStatementModel.v_WayBillModels[i].UnitPrice;
                        row["Freight"] = accountStatementModel.v_WayBillModels[i].Freight;
                        row["OtherTotalCost"] = OtherTotalCost_t;
                        // The row shows the stored TotalAmount rather than a sum of the other
                        // columns, and the grand total below adds the same stored values.
                        row["TotalAmount"] = accountStatementModel.v_WayBillModels[i].TotalAmount;
                        row["Postcode"] = accountStatementModel.v_WayBillModels[i].Postcode;
                        row["TrackNo"] = accountStatementModel.v_WayBillModels[i].TrackNo;
                        row["Remarks"] = accountStatementModel.v_WayBillModels[i].Remarks;
                        row["Salesperson"] = accountStatementModel.v_WayBillModels[i].SalerName;
                        row["BillRemarks"] = accountStatementModel.v_WayBillModels[i].BillRemarks;
                        weight += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].Weight);
                        volume += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].Volume);
                        chargeVolume += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ChargeVolume);
                        // The running freight total is rounded once at the end, when it is
                        // written, so every row's fractions count. For example 10.4 + 10.4 gives
                        // 20.8 rounded to 21. Math.Round uses banker's rounding here, so 10.5
                        // becomes 10.
                        freight += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].Freight);
                        // This total is rounded once at the end, just like freight. It sums the
                        // OtherTotalCost_t that was computed and written into each row, so the
                        // footer matches the column above it.
                        otherTotalCost += OtherTotalCost_t;
                        // This grand total is rounded once at the end as well.
                        totalAmount += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].TotalAmount);
                        table.Rows.Add(row);
                    }
                }
                // With field names not shown, the first waybill goes to row 7 (index 6), so N
                // waybills fill indexes 6 to 5+N and the totals row is index 6+N. For example 3
                // waybills fill rows 7 to 9 and the totals land in row 10. With no waybills the
                // totals take row 7.
                ws.Cells.ImportDataTable(table, false, "A7");
                //写外层的数据
                ws.Cells[(6 + accountStatementModel.v_WayBillModels.Count), 6].PutValue("合计：");
                ws.Cells[(6 + accountStatementModel.v_WayBillModels.Count), 7].PutValue(weight);
                ws.Cells[(6 + accountStatementModel.v_WayBillModels.Count), 8].PutValue(volume);
                ws.Cells[(6 + accountStatementModel.v_WayBillModels.Count), 9].PutValue(chargeVolume);
                ws.Cells[(6 + accountStatementModel.v_WayBillModels.Count), 11].PutValue(Math.Round(freight, 0));
                ws.Cells[(6 + accountStatementModel.v_WayBillModels.Count), 12].PutValue(Math.Round(otherTotalCost, 0));
                ws.Cells[(6 + accountStatementModel.v_WayBillModels.Count), 13].PutValue(Math.Round(totalAmount, 0));
                string filename = Path.GetFileName(ExportPath);
                string exten = Path.GetExtension(ExportPath);
                string newPath_xls = ExportPath.Replace(exten, ".xlsx");
                wb.Save(newPath_xls);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 导出对账单
        /// </summary>
        public static void ExportAccountStatement_YH(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            // Builds the second statement layout. It puts company name and period in the header,
            // one row per waybill from A7, and a footer with the currency code and grand total.
            try
            {
                Workbook wb = new Workbook(TemplatePath);
                Worksheet ws = wb.Worksheets[0];
                // A blank CompanyName is replaced on the caller's model by the first waybill's
                // customer, so at least one waybill is needed whenever no company name is
                // supplied.
                if(string.IsNullOrWhiteSpace(accountStatementModel.CompanyName))
                {
                    accountStatementModel.CompanyName = accountStatementModel.v_WayBillModels[0].CustomerName;
                }
                ws.Cells[4, 1].PutValue(accountStatementModel.CompanyName);
                ws.Cells[4, 19].PutValue(accountStatementModel.BegEndDate);
                // Column position follows the order added here: LoadingDate in A through
                // TotalAmount in T (index 19), then Remarks and EstimatedArrivalDate. The footer
                // writes to indexes 18 and 19, so these first twenty columns must keep their
                // order.
                DataTable table = new DataTable();
                table.Columns.Add("LoadingDate", System.Type.GetType("System.String"));
                table.Columns.Add("CreateDate", System.Type.GetType("System.String"));
                table.Columns.Add("InsideNO", System.Type.GetType("System.String"));
                table.Columns.Add("LadingNo", System.Type.GetType("System.String"));
                table.Columns.Add("Number", System.Type.GetType("System.String"));
                table.Columns.Add("TrackNo", System.Type.GetType("System.String"));
                table.Columns.Add("CustNumer", System.Type.GetType("System.String"));
                table.Columns.Add("Marks", System.Type.GetType("System.String"));
                table.Columns.Add("PortName", System.Type.GetType("System.String"));
                table.Columns.Add("GoodsName", System.Type.GetType("System.String"));
                table.Columns.Add("QTY", System.Type.GetType("System.String"));
                table.Columns.Add("Weight", System.Type.GetType("System.String"));
                table.Columns.Add("Volume", System.Type.GetType("System.String"));
                table.Columns.Add("CurrencyName", System.Type.GetType("System.String"));
                table.Columns.Add("UnitPrice", System.Type.GetType("System.String"));
                table.Columns.Add("Freight", System.Type.GetType("System.String"));
                table.Columns.Add("Tax", System.Type.GetType("System.String"));
                table.Columns.Add("PayCharge", System.Type.GetType("System.String"));
                table.Columns.Add("OtherTotalCost", System.Type.GetType("System.String"));
                table.Columns.Add("TotalAmount", System.Type.GetType("System.String"));
                table.Columns.Add("Remarks", System.Type.GetType("System.String"));
                table.Columns.Add("EstimatedArrivalDate", System.Type.GetType("System.String"));
                // Starts as RMB and is overwritten by every waybill's CurrencyNumber, so the
                // footer shows the last waybill's currency; the default remains only when the list
                // is empty.
                decimal totalAmount = 0;
                string currencyNumber = "RMB";
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow row = table.NewRow();
                        // Unlike the statement above, other costs leave out tax and pay charge.
                        // Those have their own columns and are added separately into the row total
                        // below, so including them here would count them twice.
                        decimal OtherTotalCost_t = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ExtrasAmount)
                           + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].DeliveryCharge) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PackingCharge)
                           + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].SpecialOperationFee) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].CustomsClearanceFee)
                           + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].InsuranceCost) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].FumigationCost)
                           - Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PreferentialAmount) ;
                        // Uses LoadingDate if present, otherwise DeliveryDate, otherwise blank,
                        // keeping only the text before the first space. Only null triggers the
                        // fallback, so an empty LoadingDate gives an empty cell rather than the
                        // delivery date.
                        row["LoadingDate"] = accountStatementModel.v_WayBillModels[i].LoadingDate != null ? accountStatementModel.v_WayBillModels[i].LoadingDate.Split(' ')[0] : (accountStatementModel.v_WayBillModels[i].DeliveryDate != null ? accountStatementModel.v_WayBillModels[i].DeliveryDate.Split(' ')[0] : "");
                        row["CreateDate"] = accountStatementModel.v_WayBillModels[i].CreateDate.Split(' ')[0];
                        row["InsideNO"] = accountStatementModel.v_WayBillModels[i].InsideNO;
                        row["LadingNo"] = accountStatementModel.v_WayBillModels[i].LadingNo;
                        row["Number"] = accountStatementModel.v_WayBillModels[i].Number;
                        row["TrackNo"] = accountStatementModel.v_WayBillModels[i].TrackNo;
                        row["CustNumer"] = accountStatementModel.v_WayBillModels[i].CustNumer;
                        row["Marks"] = accountStatementModel.v_WayBillModels[i].Marks;
                        row["PortName"] = accountStatementModel.v_WayBillModels[i].PortName;
                        row["GoodsName"] = accountStatementModel.v_WayBillModels[i].GoodsName;
                        row["QTY"] = accountStatementModel.v_WayBillModels[i].QTY;
                        row["Weight"] = accountStatementModel.v_WayBillModels[i].Weight;
                        // The Volume column is filled from ChargeVolume, not Volume.
                        row["Volume"] = accountStatementModel.v_WayBillModels[i].ChargeVolume;
                        row["CurrencyName"] = accountStatementModel.v_WayBillModels[i].CurrencyName;
                        row["UnitPrice"] = accountStatementModel.v_WayBillModels[i].UnitPrice;
                        row["Freight"] = accountStatementModel.v_WayBillModels[i].Freight;
                        row["Tax"] = accountStatementModel.v_WayBillModels[i].Tax;
                        row["PayCharge"] = accountStatementModel.v_WayBillModels[i].PayCharge;
                        row["OtherTotalCost"] = OtherTotalCost_t;
                        decimal Freight = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].Freight);//运费
                        decimal Tax = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].Tax);//清关费
                        decimal PayCharge = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PayCharge);//yf
                        decimal ExtrasAmount = OtherTotalCost_t;
                        // The row total is recomputed rather than read from the stored
                        // TotalAmount. For example freight 100, tax 3, pay charge 2 and other
                        // costs 13 give 118, and the same value feeds the grand total.
                        decimal TotalAmount_t = Freight + Tax + PayCharge + ExtrasAmount;
                        row["TotalAmount"] = TotalAmount_t;
                        row["Remarks"] = accountStatementModel.v_WayBillModels[i].Remarks;
                        row["EstimatedArrivalDate"] = accountStatementModel.v_WayBillModels[i].EstimatedArrivalDate;
                        totalAmount += TotalAmount_t;
                        currencyNumber = accountStatementModel.v_WayBillModels[i].CurrencyNumber;
                        table.Rows.Add(row);
                    }
                }
                ws.Cells.ImportDataTable(table, false, "A7");
                //写外层的数据
                ws.Cells[(6 + accountStatementModel.v_WayBillModels.Count), 18].PutValue(currencyNumber);
                ws.Cells[(6 + accountStatementModel.v_WayBillModels.Count), 19].PutValue(totalAmount);
                string filename = Path.GetFileName(ExportPath);
                string exten = Path.GetExtension(ExportPath);
                string newPath_xls = ExportPath.Replace(exten, ".xlsx");
                wb.Save(newPath_xls);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 导出客户货量统计
        /// </summary>
        public static void ExportCustomerVolumeStatistics(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            // Exports a per-waybill volume listing with no totals row. It renames the first sheet
            // and imports the rows from A2.
            try
            {
                Workbook wb = new Workbook(TemplatePath);
                Worksheet ws = wb.Worksheets[0];
                ws.Name = "货量";
                // Sheet columns follow this order, not the order the row values are set below, so
                // StorageDate is column A even though LoadingDate is filled first. There is no
                // Freight column; freight only feeds the row total.
                DataTable table = new DataTable();
                table.Columns.Add("StorageDate", System.Type.GetType("System.String"));
                table.Columns.Add("LoadingDate", System.Type.GetType("System.String"));
                table.Columns.Add("InsideNO", System.Type.GetType("System.String"));
                table.Columns.Add("Marks", System.Type.GetType("System.String"));
                table.Columns.Add("Number", System.Type.GetType("System.String"));
                table.Columns.Add("GoodsName", System.Type.GetType("System.String"));
                table.Columns.Add("QTY", System.Type.GetType("System.String"));
                table.Columns.Add("Weight", System.Type.GetType("System.String"));
                table.Columns.Add("Volume", System.Type.GetType("System.String"));
                table.Columns.Add("ChargeVolume", System.Type.GetType("System.String"));
                table.Columns.Add("CurrencyName", System.Type.GetType("System.String"));
                table.Columns.Add("UnitPrice", System.Type.GetType("System.String"));
                table.Columns.Add("TotalAmount", System.Type.GetType("System.String"));
                table.Columns.Add("OtherTotalCost", System.Type.GetType("System.String"));
                table.Columns.Add("PayCharge", System.Type.GetType("System.String"));
                table.Columns.Add("Tax", System.Type.GetType("System.String"));
                table.Columns.Add("Remarks", System.Type.GetType("System.String"));
                table.Columns.Add("PsRemarks", System.Type.GetType("System.String"));
                table.Columns.Add("BillRemarks", System.Type.GetType("System.String"));
                table.Columns.Add("PortName", System.Type.GetType("System.String"));
                table.Columns.Add("StartDate", System.Type.GetType("System.String"));
                table.Columns.Add("EstimatedArrivalDate", System.Type.GetType("System.String"));
                
                decimal totalAmount = 0;
                string currencyNumber = "RMB";
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow row = table.NewRow();
                        // Built as in the second statement layout, without tax and pay charge,
                        // because the row total adds those separately.
                        decimal OtherTotalCost_t = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ExtrasAmount)
                           + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].DeliveryCharge) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PackingCharge)
                           + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].SpecialOperationFee) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].CustomsClearanceFee)
                           + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].InsuranceCost) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].FumigationCost)
                            - Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PreferentialAmount);

                        // Same fallback from LoadingDate to DeliveryDate to blank as in the
                        // statement export; StorageDate on the next line must be non-null.
                        row["LoadingDate"] = accountStatementModel.v_WayBillModels[i].LoadingDate != null ? accountStatementModel.v_WayBillModels[i].LoadingDate.Split(' ')[0] : (accountStatementModel.v_WayBillModels[i].DeliveryDate != null ? accountStatementModel.v_WayBillModels[i].DeliveryDate.Split(' ')[0] : "");
                        row["StorageDate"] = accountStatementModel.v_WayBillModels[i].StorageDate.Split(' ')[0];
                        row["InsideNO"] = accountStatementModel.v_WayBillModels[i].InsideNO;
                        row["Number"] = accountStatementModel.v_WayBillModels[i].Number;
                        row["Marks"] = accountStatementModel.v_WayBillModels[i].Marks;
                        row["PortName"] = accountStatementModel.v_WayBillModels[i].PortName;
                        row["GoodsName"] = accountStatementModel.v_WayBillModels[i].GoodsName;
                        row["QTY"] = accountStatementModel.v_WayBillModels[i].QTY;
                        row["Weight"] = accountStatementModel.v_WayBillModels[i].Weight;
                        row["ChargeVolume"] = accountStatementModel.v_WayBillModels[i].ChargeVolume;
                        row["Volume"] = accountStatementModel.v_WayBillModels[i].Volume;
                        row["CurrencyName"] = accountStatementModel.v_WayBillModels[i].CurrencyName;
                        row["UnitPrice"] = accountStatementModel.v_WayBillModels[i].UnitPrice;
                        row["Tax"] = accountStatementModel.v_WayBillModels[i].Tax;
                        row["PayCharge"] = accountStatementModel.v_WayBillModels[i].PayCharge;
                        row["OtherTotalCost"] = OtherTotalCost_t;
                        decimal Freight = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].Freight);//运费
                        decimal Tax = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].Tax);//清关费
                        decimal PayCharge = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PayCharge);//yf
                        decimal ExtrasAmount = OtherTotalCost_t;
                        decimal TotalAmount_t = Freight + Tax + PayCharge + ExtrasAmount;
                        row["TotalAmount"] = TotalAmount_t;
                        row["Remarks"] = accountStatementModel.v_WayBillModels[i].Remarks;
                        // Remarks, PsRemarks and BillRemarks all receive the waybill's Remarks
                        // value.
                        row["PsRemarks"] = accountStatementModel.v_WayBillModels[i].Remarks;
                        row["BillRemarks"] = accountStatementModel.v_WayBillModels[i].Remarks;
                        row["StartDate"] = accountStatementModel.v_WayBillModels[i].StartDate;
                        row["EstimatedArrivalDate"] = accountStatementModel.v_WayBillModels[i].EstimatedArrivalDate;
                        totalAmount += TotalAmount_t;
                        currencyNumber = accountStatementModel.v_WayBillModels[i].CurrencyNumber;
                        table.Rows.Add(row);
                    }
                }
                // Rows start at A2 with no header row written, so N waybills fill rows 2 to N+1.
                ws.Cells.ImportDataTable(table, false, "A2");
                string filename = Path.GetFileName(ExportPath);
                string exten = Path.GetExtension(ExportPath);
                string newPath_xls = ExportPath.Replace(exten, ".xlsx");
                wb.Save(newPath_xls);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 导出派送清单DOC
        /// </summary>
        public static string ExportSendListDoc(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            // Builds one Word document that holds a filled delivery sheet for each container
            // shipment, in list order, and returns the full path of the saved .doc file.
            bool result = false;
            string xls_fullname = "";
            try
            {
                Aspose.Words.Document doc_All = new Aspose.Words.Document();
                // A new Aspose.Words document starts with one empty section; removing it means the
                // merged file begins with the first filled template rather than an empty section.
                doc_All.RemoveAllChildren();
                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    ContainerSendWayBillModel m = containerSendWayBills[i];
                    // The template is reloaded for each shipment so each copy has its own
                    // bookmarks to fill.
                    Aspose.Words.Document doc = new Aspose.Words.Document(TemplatePath);
                    DocumentBuilder docbuilder = new DocumentBuilder(doc);
                    int qty = 0; double vol = 0; double weight = 0;
                    string reeNos = "";
                    if (containerSendWayBills[i].WayBillCollection.Count > 0)
                    {
                        string nos = "";
                        for (int j = 0; j < containerSendWayBills[i].WayBillCollection.Count; j++)
                        {
                            // Builds entries of the form Number*QTY separated by commas, with a
                            // line break after every fourth entry so the list wraps four per line.
                            reeNos += containerSendWayBills[i].WayBillCollection[j].Number + "*" + containerSendWayBills[i].WayBillCollection[j].QTY.ToString() + ",";
                            nos += containerSendWayBills[i].WayBillCollection[j].Number + ",";
                            if ((j + 1) % 4 == 0)
                            {
                                reeNos += "\n";
                            }
                            // Carton count summed over the shipment's waybills, feeding the QTY
                            // bookmark.
                            qty += Convert.ToInt32(containerSendWayBills[i].WayBillCollection[j].QTY);
                            vol += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[j].Volume);
                            weight += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[j].Weight);
                        }
                        // The newline is trimmed before the comma because a count that is a
                        // multiple of four ends in a comma and a newline. For example four
                        // waybills A to D with 2 cartons each give A*2,B*2,C*2,D*2 followed by
                        // comma and newline, which trims to A*2,B*2,C*2,D*2.
                        reeNos = reeNos.TrimEnd('\n').TrimEnd(',');

                    }

                    // Keys must match bookmark names in the template; each value is written at its
                    // bookmark below, and null fields become empty text.
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("CustomerName", m.ShipToContact != null ? m.ShipToContact : "");//联系人
                    dic.Add("Address", m.ShipAddress != null ? m.ShipAddress : "");//地址
                    dic.Add("CustomerRemarks", m.PsRemarks != null ? m.PsRemarks : "");//备注
                    dic.Add("Tel", m.ShipToTel != null ? m.ShipToTel : "");//电话
                    // reeNos is never null at this point, so the label is always followed by the
                    // joined list. The list is empty when the shipment has no waybills.
                    dic.Add("ReeNo", reeNos != null ? ("REE NO    : " + reeNos) : ("REE NO    : "));//REE NO
                    dic.Add("COMMODITY", !string.IsNullOrWhiteSpace(m.GoodsName) ? ("COMMODITY : " + m.GoodsName) : ("COMMODITY : "));
                    dic.Add("Marks", m.Marks != null ? m.Marks : "");//Marks
                    dic.Add("Date", m.LoadingDate != null ? m.LoadingDate.Split(' ')[0] : "");//Date装柜日期
                    // DO.NO is the job number plus the shipment's 1-based position in the list, so
                    // the second shipment with InsideNO 88 gets 88-2.
                    dic.Add("DONO", m.InsideNO.ToString() != null ? (containerSendWayBills[i].InsideNO + "-" + (i + 1)) : "");//DO.NO
                    dic.Add("JobNo", m.InsideNO.ToString() != null ? m.InsideNO.ToString() : "");//JobNo
                    // A shipment with no waybills, or whose quantities sum to 0, still prints
                    // 1CTN.
                    dic.Add("QTY", qty > 0 ? (qty + "CTN") : "1CTN");//总件数

                    foreach (var k in dic.Keys)
                    {
                        //让DocumentBuilder的光标按照指定的bookmark进行移动
                        docbuilder.MoveToBookmark(k);
                        //写入内容,也就相当于和Replace一样的替换操作了
                        docbuilder.Write(dic[k]);
                    }
                    // Copies are appended in list order; UseDestinationStyles keeps the merged
                    // document's definition when an appended copy has a style of the same name.
                    doc_All.AppendDocument(doc, ImportFormatMode.UseDestinationStyles);
                }

                string filename = Path.GetFileName(ExportPath);
                string exten = Path.GetExtension(ExportPath);
                // The output path swaps the extension text for .doc, and this path is what the
                // method returns.
                xls_fullname = ExportPath.Replace(exten, ".doc");
                doc_All.Save(xls_fullname);
                result = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return xls_fullname;
        }
        /// <summary>
        /// 导出对账单DOC
        /// </summary>
        public static bool ExportAccountStatementDetailsDoc(UserSession userSession, string TemplatePath, string ExportPath, V_WayBillModel v_WayBillModel)
        {
            // Fills one waybill's statement into the Word template's bookmarks and returns true
            // after saving; failures propagate as exceptions instead of a false result.
            bool result = false;
            try
            {
                Aspose.Words.Document doc = new Aspose.Words.Document(TemplatePath);
                DocumentBuilder docbuilder = new DocumentBuilder(doc);
                string number = v_WayBillModel.Number != null ? v_WayBillModel.Number : "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.CustNumer))
                    number += string.Format("({0})", v_WayBillModel.CustNumer);
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("CustomerName", v_WayBillModel.CustomerName != null ? v_WayBillModel.CustomerName : "");
                dic.Add("Address", v_WayBillModel.Address != null ? v_WayBillModel.Address : "");
                dic.Add("InsideNO", v_WayBillModel.InsideNO != null ? v_WayBillModel.InsideNO : "");
                dic.Add("Tel", v_WayBillModel.Tel != null ? v_WayBillModel.Tel : "");
                dic.Add("PortName", v_WayBillModel.PortName != null ? v_WayBillModel.PortName : "");
                dic.Add("Marks", v_WayBillModel.Marks != null ? v_WayBillModel.Marks : "");
                // The DeliveryDate bookmark prefers LoadingDate and falls back to DeliveryDate,
                // keeping only the text before the first space.
                dic.Add("DeliveryDate", v_WayBillModel.LoadingDate != null ? v_WayBillModel.LoadingDate.Split(' ')[0] : (v_WayBillModel.DeliveryDate != null ? v_WayBillModel.DeliveryDate.Split(' ')[0] : ""));
                // The Volume bookmark shows ChargeVolume; the money fields below print 0.00 when
                // null and otherwise their default ToString form.
                dic.Add("Volume", v_WayBillModel.ChargeVolume.ToString() != null ? v_WayBillModel.ChargeVolume.ToString() : "0.00");
                dic.Add("Weight", v_WayBillModel.Weight.ToString() != null ? v_WayBillModel.Weight.ToString() : "0.00");
                dic.Add("PayCharge", v_WayBillModel.PayCharge != null ? v_WayBillModel.PayCharge.ToString() : "0.00");
                dic.Add("Freight", v_WayBillModel.Freight != null ? v_WayBillModel.Freight.ToString() : "0.00");
                dic.Add("UnitPrice", v_WayBillModel.UnitPrice != null ? v_WayBillModel.UnitPrice.ToString() : "0.00");
                dic.Add("Tax", v_WayBillModel.Tax != null ? v_WayBillModel.Tax.ToString() : "0.00");
                dic.Add("OtherTotalCost", v_WayBillModel.OtherTotalCost != null ? v_WayBillModel.OtherTotalCost.ToString() : "0.00");
                dic.Add("TotalAmount", v_WayBillModel.TotalAmount != null ? v_WayBillModel.TotalAmount.ToString() : "0.00");


                foreach (var k in dic.Keys)
                {
                    //让DocumentBuilder的光标按照指定的bookmark进行移动
                    docbuilder.MoveToBookmark(k);
                    //写入内容,也就相当于和Replace一样的替换操作了
                    docbuilder.Write(dic[k]);

                }
                string filename = Path.GetFileName(ExportPath);
                string exten = Path.GetExtension(ExportPath);
                // The extension text is replaced by .doc, so out.xls becomes out.doc.
                string newPath_xls = ExportPath.Replace(exten, ".doc");
                doc.Save(newPath_xls);
                result = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// 导出对账单
        /// </summary>
        public static bool ExportAccountStatementDetails(UserSession userSession, string TemplatePath, string ExportPath, V_WayBillModel v_WayBillModel)
        {
            // Same cell layout as ExportAccountStatementDetails_XC, except that the address comes
            // from WaybillAdress, Remarks goes to B21 and the total is recomputed; returns true
            // after saving.
            bool result = false;
            try
            {
                Workbook wb = new Workbook(TemplatePath);
                Worksheet ws = wb.Worksheets[0];
                string number = v_WayBillModel.Number != null ? v_WayBillModel.Number : "";
                ws.Cells[7, 1].PutValue(v_WayBillModel.CustomerName);
                ws.Cells[8, 1].PutValue(v_WayBillModel.Consignees);
                ws.Cells[9, 1].PutValue(v_WayBillModel.Tel);
                ws.Cells[10, 1].PutValue(v_WayBillModel.WaybillAdress);
                ws.Cells[7, 5].PutValue(v_WayBillModel.InsideNO);
                ws.Cells[8, 5].PutValue(v_WayBillModel.EstimatedArrivalDate);
                ws.Cells[9, 5].PutValue(v_WayBillModel.Marks);
                ws.Cells[10, 5].PutValue(v_WayBillModel.Weight);
                ws.Cells[11, 5].PutValue(v_WayBillModel.Volume);
                ws.Cells[12, 5].PutValue(v_WayBillModel.LoadingDate);
                ws.Cells[13, 5].PutValue(v_WayBillModel.PortName);

                ws.Cells[16, 2].PutValue(v_WayBillModel.UnitPrice);
                ws.Cells[16, 3].PutValue(v_WayBillModel.QTY);
                ws.Cells[16, 4].PutValue(v_WayBillModel.ChargeVolume);
                ws.Cells[16, 5].PutValue(v_WayBillModel.Freight);
                ws.Cells[17, 5].PutValue(v_WayBillModel.Tax);
                ws.Cells[18, 5].PutValue(v_WayBillModel.PayCharge);
                ws.Cells[19, 5].PutValue(v_WayBillModel.OtherTotalCost);
                decimal Freight = Convert.ToDecimal(v_WayBillModel.Freight);//运费
                decimal Tax = Convert.ToDecimal(v_WayBillModel.Tax);//清关费
                decimal PayCharge = Convert.ToDecimal(v_WayBillModel.PayCharge);//yf
                decimal ExtrasAmount = Convert.ToDecimal(v_WayBillModel.OtherTotalCost);
                // The total here is worked out from freight, tax, pay and other costs instead of
                // the stored TotalAmount. For example 100 + 3 + 2 + 19 gives 124. A missing
                // amount counts as 0.
                decimal TotalAmount = Freight + Tax + PayCharge + ExtrasAmount;
                ws.Cells[22, 5].PutValue(TotalAmount);
                // B21 lies just below the other-cost row.
                ws.Cells[20, 1].PutValue(v_WayBillModel.Remarks);
                string filename = Path.GetFileName(ExportPath);
                string exten = Path.GetExtension(ExportPath);
                string newPath_xls = ExportPath.Replace(exten, ".xlsx");
                wb.Save(newPath_xls);
                result = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
    }
}
