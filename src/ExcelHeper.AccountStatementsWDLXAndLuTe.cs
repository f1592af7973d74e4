/*
 * Builds account-statement workbooks from a spreadsheet template in four layouts, each filling the
 * template's first worksheet with one row per waybill in AccountStatementModel.v_WayBillModels and
 * saving the result as .xlsx. Each method follows the same path: open the template, build a
 * DataTable whose column order matches the template, copy and derive values per waybill, import
 * the table at a fixed anchor cell, then place totals or summary rows at positions computed from
 * the row count. Two layouts convert freight with a rate fetched through CommonDALHelper.QueryRate
 * for the given session. Exceptions from any step are caught and rethrown to the caller.
 */
using Aspose.Cells;
using System;
using System.Data;
using System.IO;
using System.Linq;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// Fills the template from sheet row 7 with 19 columns per waybill, removes the row below
        /// the data, stamps today's date and the first waybill's customer number in the header, and
        /// writes per-currency receivable totals below the table.
        /// </summary>
        public static void ExportAccountStatement_WD(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            try
            {
                Workbook wb = new Workbook(TemplatePath);
                Worksheet ws = wb.Worksheets[0];
                // The table's column order is the cell order in the sheet, because ImportDataTable
                // writes columns left to right from column A without headers, so reordering these
                // Add calls moves the data between template columns.
                DataTable dt = new DataTable();
                dt.Columns.Add("LoadingDate", typeof(string)); //日期
                dt.Columns.Add("InsideNO", typeof(string));
                dt.Columns.Add("ExternalNO", typeof(string));
                dt.Columns.Add("CustomerName", typeof(string));
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("ExpressNo", typeof(string));
                dt.Columns.Add("Address", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Weight", typeof(string));
                dt.Columns.Add("Volume", typeof(string));
                dt.Columns.Add("M_Volume", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("Type", typeof(string));
                dt.Columns.Add("Price", typeof(string));
                dt.Columns.Add("OtherPrice", typeof(decimal)); //费用
                dt.Columns.Add("RmbYS", typeof(decimal));
                dt.Columns.Add("CNYYS", typeof(decimal));
                dt.Columns.Add("Remark", typeof(string));

                // v_WayBillModels must not be null; with zero waybills the table stays empty, yet
                // the row deletion, header cells and zero totals below are still written.
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        V_WayBillModel wayBill = accountStatementModel.v_WayBillModels[i];
                        DataRow dr = dt.NewRow();
                        // An empty LoadingDate gives an empty cell; a non-empty value that
                        // DateTime.Parse cannot read throws FormatException, which ends the whole
                        // export.
                        dr["LoadingDate"] = string.IsNullOrEmpty(accountStatementModel.v_WayBillModels[i].LoadingDate) ? "" : DateTime.Parse(accountStatementModel.v_WayBillModels[i].LoadingDate).ToString("yyyy-MM-dd");
                        dr["InsideNO"] = accountStatementModel.v_WayBillModels[i].InsideNO;
                        dr["ExternalNO"] = accountStatementModel.v_WayBillModels[i].ExternalNO;
                        dr["CustomerName"] = accountStatementModel.v_WayBillModels[i].CustomerName;
                        dr["Number"] = accountStatementModel.v_WayBillModels[i].Number;
                        dr["Marks"] = accountStatementModel.v_WayBillModels[i].Marks;
                        dr["Address"] = accountStatementModel.v_WayBillModels[i].PortName;
                        dr["ExpressNo"] = accountStatementModel.v_WayBillModels[i].ExpressNo;
                        dr["QTY"] = accountStatementModel.v_WayBillModels[i].QTY;
                        dr["Weight"] = accountStatementModel.v_WayBillModels[i].Weight;
                        dr["Volume"] = accountStatementModel.v_WayBillModels[i].Volume;
                        dr["M_Volume"] = accountStatementModel.v_WayBillModels[i].ChargeVolume;
                        dr["GoodsName"] = accountStatementModel.v_WayBillModels[i].GoodsName;
                        dr["Type"] = accountStatementModel.v_WayBillModels[i].CabinetTypeName;
                        dr["Price"] = accountStatementModel.v_WayBillModels[i].UnitPrice;
                        // Other charges are what remains of TotalAmount after subtracting the
                        // seven listed fees, e.g. TotalAmount 500 with insurance 20, clearance 10,
                        // special 0, packing 0, fumigation 0, pay charge 50 and freight 300 gives
                        // 120.
                        dr["OtherPrice"] = wayBill.TotalAmount - wayBill.InsuranceCost - wayBill.CustomsClearanceFee - wayBill.SpecialOperationFee - wayBill.PackingCharge - wayBill.FumigationCost - wayBill.PayCharge - wayBill.Freight; //其他费用
                        // Both receivable columns start at 0 so a waybill whose CurrencyName
                        // matches neither check still sums as zero; the two checks are
                        // independent, so a name containing both strings fills both columns with
                        // TotalAmount.
                        dr["RmbYS"] = dr["CNYYS"] = 0;
                        if (!string.IsNullOrEmpty(wayBill.CurrencyName) && wayBill.CurrencyName.Contains("人民币"))
                        {
                            dr["RmbYS"] = accountStatementModel.v_WayBillModels[i].TotalAmount;
                        }
                        if (!string.IsNullOrEmpty(wayBill.CurrencyName) && wayBill.CurrencyName.Contains("马币"))
                        {
                            dr["CNYYS"] = accountStatementModel.v_WayBillModels[i].TotalAmount;
                        }
                        dr["Remark"] = accountStatementModel.v_WayBillModels[i].Remarks;

                        dt.Rows.Add(dr);
                    }
                }

                // The anchor A7 is zero-based row index 6, so n waybills occupy sheet rows 7
                // through 6 + n.
                ws.Cells.ImportDataTable(dt, false, "A7");
                // DeleteRow takes a zero-based index, so 6 + n is the row directly below the last
                // imported row; with 3 waybills the data fills rows 7 to 9 and sheet row 10 is
                // removed.
                ws.Cells.DeleteRow(6 + dt.Rows.Count);
                ws.Cells["N3"].PutValue(DateTime.Now.ToString("yyyy-MM-dd"));
                ws.Cells["B4"].PutValue(accountStatementModel.v_WayBillModels.Count > 0 ? accountStatementModel.v_WayBillModels[0].CustomerNumber : "");

                // The totals row is the 1-based sheet row n + 9, counted after the deletion above;
                // with 3 waybills the two receivable totals go to Q12 and R12.
                int a = 5 + dt.Rows.Count + 4;
                // Totals are summed from the table, so each includes only the waybills whose
                // CurrencyName passed the matching check.
                decimal jz = dt.AsEnumerable().Sum(s => ToolClass.Transformation.ToDecimal(s["RmbYS"]));//人民币应收金额     
                decimal mb = dt.AsEnumerable().Sum(s => ToolClass.Transformation.ToDecimal(s["CNYYS"]));//马币应收金额
                ws.Cells["Q" + a.ToString()].Value = jz;
                ws.Cells["R" + a.ToString()].Value = mb;

                // The saved file always gets a .xlsx extension whatever the template format, e.g.
                // an ExportPath of "out/statement.xls" is saved as "out/statement.xlsx".
                string fileExtension = Path.GetExtension(ExportPath);
                string xlsxPath = ExportPath.Replace(fileExtension, ".xlsx");
                wb.Save(xlsxPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Shorter layout: 11 columns per waybill from sheet row 3, one deleted row below the data,
        /// and the sum of TotalAmount written in column K under the table.
        /// </summary>
        public static void ExportAccountStatement_LX(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            try
            {
                Workbook wb = new Workbook(TemplatePath);
                Worksheet ws = wb.Worksheets[0];
                // Columns map in order to sheet columns A through K, so AllPrice lands in column
                // K, the same column the grand total is written to.
                DataTable dt = new DataTable();
                dt.Columns.Add("LoadingDate", typeof(string)); //日期
                dt.Columns.Add("InsideNO", typeof(string));
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Volume", typeof(string));
                dt.Columns.Add("M_Volume", typeof(string));
                dt.Columns.Add("Price", typeof(string));
                dt.Columns.Add("Freight", typeof(string));
                dt.Columns.Add("OtherPrice", typeof(decimal)); //费用
                dt.Columns.Add("DaoFuPrice", typeof(decimal));//到付金额
                dt.Columns.Add("AllPrice", typeof(decimal));//合计金额

                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        V_WayBillModel wayBill = accountStatementModel.v_WayBillModels[i];
                        DataRow dr = dt.NewRow();
                        dr["InsideNO"] = accountStatementModel.v_WayBillModels[i].InsideNO;
                        dr["Marks"] = accountStatementModel.v_WayBillModels[i].Marks;
                        dr["LoadingDate"] = string.IsNullOrEmpty(accountStatementModel.v_WayBillModels[i].LoadingDate) ? "" : DateTime.Parse(accountStatementModel.v_WayBillModels[i].LoadingDate).ToString("yyyy-MM-dd");
                        dr["QTY"] = accountStatementModel.v_WayBillModels[i].QTY;
                        dr["Volume"] = accountStatementModel.v_WayBillModels[i].Volume;
                        dr["M_Volume"] = accountStatementModel.v_WayBillModels[i].ChargeVolume;
                        dr["Price"] = accountStatementModel.v_WayBillModels[i].UnitPrice;
                        dr["Freight"] = accountStatementModel.v_WayBillModels[i].Freight;
                        // Same derivation as the other layout, leaving TotalAmount minus the seven
                        // listed fees; DaoFuPrice repeats PayCharge and AllPrice repeats
                        // TotalAmount.
                        dr["OtherPrice"] = wayBill.TotalAmount - wayBill.InsuranceCost - wayBill.CustomsClearanceFee - wayBill.SpecialOperationFee - wayBill.PackingCharge - wayBill.FumigationCost - wayBill.PayCharge - wayBill.Freight; //其他费用
                        dr["DaoFuPrice"] = accountStatementModel.v_WayBillModels[i].PayCharge;
                        dr["AllPrice"] = accountStatementModel.v_WayBillModels[i].TotalAmount;

                        dt.Rows.Add(dr);
                    }
                }

                // Anchor A3 is zero-based row index 2, so n waybills fill sheet rows 3 through 2 +
                // n.
                ws.Cells.ImportDataTable(dt, false, "A3");
                // Index 2 + n is the row right after the data; with 4 waybills rows 3 to 6 are
                // filled and sheet row 7 is removed.
                ws.Cells.DeleteRow(2 + dt.Rows.Count);
                // The total goes to 1-based row n + 3 in column K, e.g. K7 for 4 waybills, the row
                // that shifted up into the removed row's place; the cast to decimal needs every
                // AllPrice cell to hold a value.
                ws.Cells["k" + (2 + dt.Rows.Count + 1).ToString()].PutValue(dt.AsEnumerable().Sum(s => (decimal)s["AllPrice"]));//合计金额

                string fileExtension = Path.GetExtension(ExportPath);
                string xlsxPath = ExportPath.Replace(fileExtension, ".xlsx");
                wb.Save(xlsxPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Lays out one row per waybill from sheet row 8 with container, contact, goods, volume,
        /// freight in two currencies and expense details, then appends a summary row carrying only
        /// the summed expense amount.
        /// </summary>
        public static void ExportAccountStatement_LuTe(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            try
            {
                Workbook wb = new Workbook(TemplatePath);
                Worksheet ws = wb.Worksheets[0];
                // A blank CompanyName on the caller's model is replaced by the first waybill's
                // CustomerName, and the change stays on the passed-in object.
                if (string.IsNullOrWhiteSpace(accountStatementModel.CompanyName) && accountStatementModel.v_WayBillModels.Count > 0)
                {
                    accountStatementModel.CompanyName = accountStatementModel.v_WayBillModels[0].CustomerName;
                }

                int i = 0;
                DataTable dt = new DataTable();
                dt.Columns.Add("CONTAINER NO", typeof(string));
                dt.Columns.Add("NAME", typeof(string));
                dt.Columns.Add("TEL", typeof(string));
                dt.Columns.Add("ITEMS", typeof(string));
                dt.Columns.Add("CBM", typeof(decimal));
                dt.Columns.Add("FREIGHT(DOLLAR)", typeof(decimal));
                dt.Columns.Add("CLEARING(NAIRA)", typeof(string));
                dt.Columns.Add("费用类型", typeof(string));
                dt.Columns.Add("费用金额", typeof(string)); //费用
 
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    // Running total of ExpenseAmount over all waybills, written to the summary row
                    // after the loop.
                    decimal? expenceMoney = 0;
                    for (i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        dr["CONTAINER NO"] = accountStatementModel.v_WayBillModels[i].InsideNO;
                        dr["NAME"] = accountStatementModel.v_WayBillModels[i].Marks;
                        dr["TEL"] = accountStatementModel.v_WayBillModels[i].Tel;
                        dr["ITEMS"] = accountStatementModel.v_WayBillModels[i].GoodsName;
                        dr["CBM"] = accountStatementModel.v_WayBillModels[i].Volume;

                        dr["费用类型"] = accountStatementModel.v_WayBillModels[i].ExpenseTypeName;
                        dr["费用金额"] = accountStatementModel.v_WayBillModels[i].ExpenseAmount;
                        // A null ExpenseAmount is counted as 0, so the total stays a number.
                        expenceMoney = expenceMoney + (accountStatementModel.v_WayBillModels[i].ExpenseAmount ?? 0);

                        // Freight is multiplied by the rate found for the "奈拉" to "USD" pair; when
                        // QueryRate returns no row the raw freight is kept, so the FREIGHT(DOLLAR)
                        // and CLEARING(NAIRA) columns then show the same amount.
                        decimal? aa = accountStatementModel.v_WayBillModels[i].Freight;
                        RateModel rate = new RateModel { CurrencyName = "奈拉", ExchangeCurrencyName = "USD" };
                        rate = CommonDALHelper.QueryRate(rate, userSession).FirstOrDefault();
                        if (rate != null)
                        {
                            aa = aa * rate.ExchangeRate;
                        }
                        dr["FREIGHT(DOLLAR)"] = Math.Round(Convert.ToDouble(aa), 2);
                        // The unconverted Freight goes into the CLEARING(NAIRA) column, beside the
                        // converted value.
                        dr["CLEARING(NAIRA)"] = accountStatementModel.v_WayBillModels[i].Freight;
                       
                        dt.Rows.Add(dr);
                    }




                    // The summary row is added only when there is at least one waybill; every cell
                    // except 费用金额 stays empty.
                    DataRow dr2 = dt.NewRow();

                    dr2["费用金额"] = expenceMoney;
                    dt.Rows.Add(dr2);
                }

                // Data starts at sheet row 8; nothing is deleted and no total is placed by
                // address, since the summary row is imported with the table.
                ws.Cells.ImportDataTable(dt, false, "A8");


                string fileExtension = Path.GetExtension(ExportPath);
                string xlsxPath = ExportPath.Replace(fileExtension, ".xlsx");
                wb.Save(xlsxPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Clearance layout: numbered rows from sheet row 8 with loading date, converted and
        /// unconverted freight, the reverse exchange rate and remarks, with no summary row.
        /// </summary>
        public static void ExportAccountStatement_LuTe_QingGuan(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            try
            {
                Workbook wb = new Workbook(TemplatePath);
                Worksheet ws = wb.Worksheets[0];
                if (string.IsNullOrWhiteSpace(accountStatementModel.CompanyName) && accountStatementModel.v_WayBillModels.Count > 0)
                {
                    accountStatementModel.CompanyName = accountStatementModel.v_WayBillModels[0].CustomerName;
                }

                int i = 0;
                DataTable dt = new DataTable();
                dt.Columns.Add("DATE", typeof(string));
                dt.Columns.Add("ITEM NO", typeof(string));
                dt.Columns.Add("CONTAINER NO", typeof(string));
                dt.Columns.Add("NAME", typeof(string));
                dt.Columns.Add("TEL", typeof(string));
                dt.Columns.Add("ITEMS", typeof(string));
                dt.Columns.Add("CBM", typeof(decimal));
                dt.Columns.Add("FREIGHT(DOLLAR)", typeof(decimal));
                dt.Columns.Add("CLEARING(NAIRA)", typeof(decimal));
                dt.Columns.Add("RATE", typeof(decimal));
                dt.Columns.Add("REMARKS", typeof(string));
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow dr = dt.NewRow();

                        // Convert.ToDateTime maps a null LoadingDate to DateTime.MinValue, printed
                        // as 0001-01-01, while an empty or unparseable string throws and ends the
                        // export.
                        dr["DATE"] = Convert.ToDateTime(accountStatementModel.v_WayBillModels[i].LoadingDate).ToString("yyyy-MM-dd");
                        // ITEM NO is the 1-based position in v_WayBillModels, so numbering follows
                        // list order.
                        dr["ITEM NO"] = i + 1;
                        dr["CONTAINER NO"] = accountStatementModel.v_WayBillModels[i].InsideNO;
                        dr["NAME"] = accountStatementModel.v_WayBillModels[i].Marks;
                        dr["TEL"] = accountStatementModel.v_WayBillModels[i].Tel;
                        dr["ITEMS"] = accountStatementModel.v_WayBillModels[i].GoodsName;

                        dr["CBM"] = accountStatementModel.v_WayBillModels[i].Volume;
                        // Same conversion as the other layout: freight times the "奈拉" to "USD"
                        // rate, falling back to the raw freight when no rate is found.
                        decimal? aa = accountStatementModel.v_WayBillModels[i].Freight;
                        RateModel rate = new RateModel { CurrencyName = "奈拉", ExchangeCurrencyName = "USD" };
                        rate = CommonDALHelper.QueryRate(rate, userSession).FirstOrDefault();
                        if (rate != null)
                        {
                            aa = aa * rate.ExchangeRate;
                        }
                        dr["FREIGHT(DOLLAR)"] = Math.Round(Convert.ToDouble(aa), 2);
                        dr["CLEARING(NAIRA)"] = accountStatementModel.v_WayBillModels[i].Freight;
                        // The RATE column shows the opposite pair, "USD" to "奈拉", and stays 0 when
                        // QueryRate returns nothing; both rate lookups run again for every
                        // waybill.
                        decimal? rate2 = 0;
                        rate = new RateModel { CurrencyName = "USD", ExchangeCurrencyName = "奈拉" };
                        rate = CommonDALHelper.QueryRate(rate, userSession).FirstOrDefault();
                        if (rate != null)
                        {
                            rate2 = rate.ExchangeRate;
                        }
                        dr["RATE"] = rate2;
                        dr["REMARKS"] = accountStatementModel.v_WayBillModels[i].Remarks;
                        dt.Rows.Add(dr);
                    }

                   

                  
                }

                // Anchor A8 places the first waybill on sheet row 8, and no rows are deleted
                // afterwards.
                ws.Cells.ImportDataTable(dt, false, "A8");

                string fileExtension = Path.GetExtension(ExportPath);
                string xlsxPath = ExportPath.Replace(fileExtension, ".xlsx");
                wb.Save(xlsxPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
