/*
 * Fills Excel account-statement templates with waybill charges through Aspose.Cells and saves each
 * result as an .xlsx file. Each of the three exporters opens a template, writes header cells from
 * the first waybill, builds a DataTable whose column order must match the template's columns, and
 * imports it at a fixed start cell. It then writes totals at rows offset by the waybill count. Two
 * exporters add one bank-description line per account below the totals and delete the row after
 * them. Every exporter reads v_WayBillModels[0] directly, so the list needs at least one waybill.
 */
using Aspose.Cells;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// 导出账单
        /// </summary>
        /// <param name="isContainer">当前账单是否为柜号账单</param>
        public static void ExportAccountStatement_RX(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel, List<BankAccountModel> bankModels, bool isContainer = false)
        {
            //生成Excel文件            
            try
            {
                //账单模板根据账单币种生成对应模板
                if (userSession.LoginCompany == "骐盛" && accountStatementModel.v_WayBillModels[0].CurrencyNumber != "RMB" && accountStatementModel.v_WayBillModels[0].CurrencyNumber != "CNY")
                {
                    // For this one login company, a first-waybill currency other than RMB or CNY
                    // switches to the "_NoPic" template by renaming the file in the path. This
                    // only works when TemplatePath contains that exact file name.
                    TemplatePath = TemplatePath.Replace("AccountStatementTemplate_QS.xlsx", "AccountStatementTemplate_QS_NoPic.xlsx");
                }

                //打开Excel模板文件
                Aspose.Cells.Workbook workbook = new Aspose.Cells.Workbook(TemplatePath);
                //第一个Sheet
                Aspose.Cells.Worksheet sheet = workbook.Worksheets[0];
                //赋值公司名、订舱单编号
                if (string.IsNullOrWhiteSpace(accountStatementModel.CompanyName))
                {
                    // Fills CompanyName on the caller's model from the first waybill's customer,
                    // so the caller sees the change after the call.
                    accountStatementModel.CompanyName = accountStatementModel.v_WayBillModels[0].CustomerName;
                }

                //赋值
                int dataTableColumnCount = 0;
                // Cell indexes are zero-based, so [7, 1] is B8.
                sheet.Cells[7, 1].PutValue("TO : " + accountStatementModel.v_WayBillModels[0].CustomerName);

                // The invoice-number cell depends on the company: N8 for this company, T8 ([7,
                // 19]) for every other one. The stamp "yyMMdd-HHmm" gives six date digits, a
                // hyphen and four time digits.
                if (userSession.LoginCompany == "顺意达")
                {
                    sheet.Cells["N8"].PutValue("SYDINV" + DateTime.Now.ToString("yyMMdd-HHmm"));
                }
                else
                {
                    sheet.Cells[7, 19].PutValue("ZTINV" + DateTime.Now.ToString("yyMMdd-HHmm"));
                }

                // [8, 19] is T9, the statement date under the invoice number.
                sheet.Cells[8, 19].PutValue(DateTime.Now.ToString("yyyy/MM/dd"));

                // ImportDataTable writes columns left to right in the order they are added here.
                // Each conditional column therefore shifts every later column one cell right, and
                // the template must have matching headings.
                DataTable dt = new DataTable();
                dt.Columns.Add("LoadingDate", typeof(string));
                dt.Columns.Add("InsideNO", typeof(string));
                // The row loop writes Number under the same four-company test. The two conditions
                // must stay identical, or DataRow throws for an unknown column.
                if (userSession.LoginCompany == "松树" || userSession.LoginCompany == "WQ" || userSession.LoginCompany == "诚邦" || userSession.LoginCompany == "泛亚")
                {
                    dt.Columns.Add("Number", typeof(string));
                }
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                // Volume and Weight are decimal columns. The formatted strings assigned to them
                // below are converted back to decimal by the DataTable.
                dt.Columns.Add("Volume", typeof(decimal));
                dt.Columns.Add("Weight", typeof(decimal));
                // Only this company gets ChargeQuantity, which sits between Weight and
                // CurrencyNumber.
                if (userSession.LoginCompany == "诚邦")
                {
                    dt.Columns.Add("ChargeQuantity", typeof(string));
                }
                dt.Columns.Add("CurrencyNumber", typeof(string));
                dt.Columns.Add("GoodValues", typeof(string));
                dt.Columns.Add("UnitPrice", typeof(decimal));
                dt.Columns.Add("Freight", typeof(decimal));
                dt.Columns.Add("InsuranceCost", typeof(decimal));
                dt.Columns.Add("CustomsClearanceFee", typeof(decimal));
                dt.Columns.Add("SpecialOperationFee", typeof(decimal));
                dt.Columns.Add("PackingCharge", typeof(decimal));
                dt.Columns.Add("FumigationCost", typeof(decimal));
                dt.Columns.Add("PayCharge", typeof(decimal));
                dt.Columns.Add("SST", typeof(decimal));
                dt.Columns.Add("OtherTotalCost", typeof(decimal));
                dt.Columns.Add("TotalAmount", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));
                // These four trailing columns are filled by the matching case group in the switch
                // below.
                if (userSession.LoginCompany == "松树" || userSession.LoginCompany == "WQ" || userSession.LoginCompany == "泛亚")
                {
                    dt.Columns.Add("WayBillStorageDate", typeof(string));
                    dt.Columns.Add("PSWCDate", typeof(string));
                    dt.Columns.Add("CustomerServiceName", typeof(string));
                    dt.Columns.Add("ShippingMethodName", typeof(string));
                }

                // sum is the statement total shown in the footer cell, built from each row's
                // TotalAmount.
                decimal sum = 0;
                sum = 0;
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        V_WayBillModel wayBill = accountStatementModel.v_WayBillModels[i];
                        dr["LoadingDate"] = wayBill.LoadingDate;
                        // Container statements are listed by ExternalNO instead of InsideNO.
                        dr["InsideNO"] = isContainer ? wayBill.ExternalNO : wayBill.InsideNO;
                        if (userSession.LoginCompany == "松树" || userSession.LoginCompany == "WQ" || userSession.LoginCompany == "诚邦" || userSession.LoginCompany == "泛亚")
                        {
                            dr["Number"] = wayBill.Number;
                        }
                        dr["Marks"] = wayBill.Marks;
                        dr["GoodsName"] = wayBill.GoodsName;
                        dr["QTY"] = wayBill.QTY;
                        if (userSession.LoginCompany == "诚邦")
                        {
                            // For this company Volume is the plain Volume value. Every other
                            // company gets ChargeVolume formatted with the project's decimal-digit
                            // format string.
                            dr["Volume"] = StringHelper.ToDecimal(wayBill.Volume).ToString();
                        }
                        else
                        {
                            dr["Volume"] = StringHelper.ToDecimal(wayBill.ChargeVolume).ToString(CommonDALHelper.GetDecimalDigitString());
                        }
                        dr["Weight"] = StringHelper.ToDecimal(wayBill.WWeight);
                        // Air-freight waybills ("空运") overwrite both measures. Volume takes
                        // VVolume and Weight takes the formatted ChargeVolume, so the chargeable
                        // figure lands in the Weight column.
                        if (wayBill.ShippingMethodName == "空运")
                        {
                            dr["Volume"] = StringHelper.ToDecimal(wayBill.VVolume);
                            dr["Weight"] = StringHelper.ToDecimal(wayBill.ChargeVolume).ToString(CommonDALHelper.GetDecimalDigitString());
                        }
                        dr["CurrencyNumber"] = wayBill.CurrencyNumber;
                        dr["GoodValues"] = wayBill.ActualDeclaredValue;
                        dr["UnitPrice"] = wayBill.UnitPrice;
                        dr["Freight"] = wayBill.Freight;
                        dr["InsuranceCost"] = wayBill.InsuranceCost;
                        dr["CustomsClearanceFee"] = wayBill.CustomsClearanceFee;
                        dr["SpecialOperationFee"] = wayBill.SpecialOperationFee;
                        dr["PackingCharge"] = wayBill.PackingCharge;
                        dr["FumigationCost"] = wayBill.FumigationCost;
                        dr["PayCharge"] = wayBill.PayCharge;
                        // A missing SST counts as 0 both in its own column and in the remainder
                        // below.
                        var sst = wayBill.SST ?? 0;
                        dr["SST"] = sst;
                        // OtherTotalCost is whatever TotalAmount is left after the listed fees and
                        // SST. For example, total 100 with freight 60, insurance 5, customs 10,
                        // SST 5 and the rest 0 leaves 20.
                        dr["OtherTotalCost"] = wayBill.TotalAmount - wayBill.InsuranceCost - wayBill.CustomsClearanceFee - wayBill.SpecialOperationFee - wayBill.PackingCharge - wayBill.FumigationCost - wayBill.PayCharge - wayBill.Freight - sst;
                        dr["TotalAmount"] = wayBill.TotalAmount;
                        // These cases match the conditional column groups added above. A company
                        // outside all cases leaves its row with only the common columns.
                        switch (userSession.LoginCompany)
                        {
                            case "松树":
                            case "WQ":
                            case "泛亚":
                                dr["PSWCDate"] = wayBill.PSWCDate;
                                var stock = "";
                                if (!string.IsNullOrWhiteSpace(wayBill.STOCKNAME))
                                {
                                    stock = wayBill.STOCKNAME.Replace("仓库", "");
                                }
                                // The warehouse name loses the substring "仓库" and is prefixed to
                                // the shipping method in one cell.
                                dr["ShippingMethodName"] = stock + wayBill.ShippingMethodName;
                                // Keeps only the first 10 characters, the date part of a
                                // "yyyy-MM-dd ..." string. A shorter StorageDate is kept whole,
                                // and a missing one is left empty.
                                dr["WayBillStorageDate"] = wayBill.StorageDate == null ? "" : wayBill.StorageDate.Substring(0, Math.Min(10, wayBill.StorageDate.Length));
                                dr["CustomerServiceName"] = wayBill.CustomerServiceName;
                                break;
                            case "诚邦":
                                dr["ChargeQuantity"] = wayBill.ChargeQuantity;
                                break;
                        }
                        dr["Remarks"] = wayBill.Remarks;
                        // Convert.ToDecimal on a null boxed value returns 0, so a waybill without
                        // TotalAmount adds nothing to sum.
                        sum += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].TotalAmount);

                        dt.Rows.Add(dr);
                    }
                }

                // Passing false means no header row is written. Data starts at B12 (row index 11),
                // so n waybills fill row indexes 11 to 10 + n.
                sheet.Cells.ImportDataTable(dt, false, "B12");
                // This is the zero-based column of the footer total: 20 is U, 21 is V and 22 is W.
                // It grows with the extra columns each company group adds.
                int count = dataTableColumnCount = 20;
                if (userSession.LoginCompany == "松树" || userSession.LoginCompany == "WQ" || userSession.LoginCompany == "泛亚")
                {
                    dataTableColumnCount = 21;
                }
                else if (userSession.LoginCompany == "诚邦")
                { dataTableColumnCount = 22; }

                // The footer sits at row index 13 + n. With 3 waybills the data ends at index 13
                // and the total goes to index 16. The text is the currency code joined directly to
                // the number, such as "USD1250.50".
                sheet.Cells[13 + accountStatementModel.v_WayBillModels.Count, dataTableColumnCount].PutValue(accountStatementModel.v_WayBillModels[0].CurrencyNumber + sum.ToString());

                #region 银行账户
                int bankCount = 0;
                //新建datatable赋值给模板Execl
                dt = new DataTable();
                // The table has a single column, one row per bank account, holding its description
                // text.
                dt.Columns.Add("BankDescribe", typeof(string));
                // A null bankModels gives an empty table, so no bank lines are imported.
                if (bankModels != null)
                {
                    foreach (BankAccountModel item in bankModels)
                    {
                        dt.Rows.Add(new object[] { item.BankDescribe });
                    }
                }
                // "B" + (21 + n) is one-based, which is row index 20 + n. The merge loop below
                // uses that same index plus i for each bank line.
                sheet.Cells.ImportDataTable(dt, false, "B" + (21 + accountStatementModel.v_WayBillModels.Count));
                for (int i = 0; i < (bankModels?.Count ?? 0); i++)
                {
                    // Each bank line is merged across 18 columns starting at column B, one row
                    // high, so long descriptions span the block.
                    sheet.Cells.Merge(20 + accountStatementModel.v_WayBillModels.Count + i, 1, 1, 18);
                }
                // Deletes the row just below the last bank line and shifts later rows up. With no
                // accounts this is row index 20 + n itself.
                sheet.Cells.DeleteRow(20 + accountStatementModel.v_WayBillModels.Count + (bankModels?.Count ?? 0));
                #endregion

                //另存为
                string fileName = Path.GetFileName(ExportPath);
                string ext = Path.GetExtension(ExportPath);
                // The file is always saved as .xlsx by swapping the extension text. For example,
                // "out/bill.xls" becomes "out/bill.xlsx".
                string xlsName = ExportPath.Replace(ext, ".xlsx");
                workbook.Save(xlsName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
		/// 导出账单,文档专用
		/// </summary>
		public static void ExportAccountStatementNew_WD(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            //生成Excel文件            
            try
            {
                // A fixed template on the local C: drive takes precedence whenever it exists.
                // Otherwise the caller's TemplatePath is used.
                string dirFanYa = @"C:\LYExportFile\Template\泛亚账单模板.xlsx";
                if (File.Exists(dirFanYa))
                {
                    TemplatePath = dirFanYa;
                }

                //打开Excel模板文件
                Aspose.Cells.Workbook workbook = new Aspose.Cells.Workbook(TemplatePath);
                //第一个Sheet
                Aspose.Cells.Worksheet sheet = workbook.Worksheets[0];
                //赋值公司名、订舱单编号
                if (string.IsNullOrWhiteSpace(accountStatementModel.CompanyName))
                {
                    // Sets CompanyName on the caller's model from the first waybill's customer
                    // when it is blank.
                    accountStatementModel.CompanyName = accountStatementModel.v_WayBillModels[0].CustomerName;
                }
                //赋值

                DataTable dt = new DataTable();
                dt.Columns.Add("LoadingDate", typeof(string));
                dt.Columns.Add("STOCKNAME", typeof(string));
                dt.Columns.Add("InsideNO", typeof(string));
                dt.Columns.Add("Number", typeof(string));

                dt.Columns.Add("Marks", typeof(string));
                // PackageNumber is filled from the waybill's ExpressNo.
                dt.Columns.Add("PackageNumber", typeof(string));
                dt.Columns.Add("PortName", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                // Unlike the other exporters, there is no air-freight swap here. Weight, Volume
                // and ChargeQuantity always take WWeight, VVolume and the formatted ChargeVolume.
                dt.Columns.Add("Weight", typeof(decimal));
                dt.Columns.Add("Volume", typeof(decimal));
                dt.Columns.Add("ChargeQuantity", typeof(decimal));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("GoodsNatureName", typeof(string));
                dt.Columns.Add("ShippingChannelName", typeof(string));
                dt.Columns.Add("UnitPrice", typeof(string));
                dt.Columns.Add("OtherTotalCost", typeof(string));
                dt.Columns.Add("TotalAmount", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));

                decimal sum = 0;
                decimal unReceiveAmount = 0;
                sum = 0;
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        V_WayBillModel wayBill = accountStatementModel.v_WayBillModels[i];
                        dr["LoadingDate"] = wayBill.LoadingDate;
                        dr["STOCKNAME"] = wayBill.STOCKNAME;
                        dr["InsideNO"] = wayBill.InsideNO;
                        dr["Number"] = wayBill.Number;

                        dr["Marks"] = wayBill.Marks;
                        dr["PackageNumber"] = wayBill.ExpressNo;
                        dr["PortName"] = wayBill.PortName;
                        dr["QTY"] = wayBill.QTY;
                        dr["Weight"] = StringHelper.ToDecimal(wayBill.WWeight);
                        dr["Volume"] = StringHelper.ToDecimal(wayBill.VVolume);
                        dr["ChargeQuantity"] = StringHelper.ToDecimal(wayBill.ChargeVolume).ToString(CommonDALHelper.GetDecimalDigitString());

                        dr["GoodsName"] = wayBill.GoodsName;
                        dr["GoodsNatureName"] = wayBill.GoodsNatureName;
                        dr["ShippingChannelName"] = wayBill.ShippingChannelName;
                        dr["UnitPrice"] = wayBill.UnitPrice;

                        // OtherTotalCost is read as stored, with null shown as 0, rather than
                        // derived from the fees.
                        dr["OtherTotalCost"] = wayBill.OtherTotalCost.GetValueOrDefault();

                        dr["TotalAmount"] = wayBill.TotalAmount.GetValueOrDefault();
                        dr["Remarks"] = wayBill.Remarks;
                        sum += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].TotalAmount);
                        // unReceiveAmount is the outstanding balance for the header, summed per
                        // waybill with a null value adding zero.
                        unReceiveAmount += Convert.ToDecimal(wayBill.UnReceiveAmount);

                        dt.Rows.Add(dr);
                    }
                }
                // The header cells B6, P6 and P7 come from the first waybill and the summed
                // outstanding amount.
                sheet.Cells["B6"].PutValue(accountStatementModel.v_WayBillModels[0].CustomerName);
                sheet.Cells["P6"].PutValue(accountStatementModel.v_WayBillModels[0].AccountPeriod);
                sheet.Cells["P7"].PutValue(unReceiveAmount);
                //账单币种不是人民币,自动加上币种
                var currencyName = accountStatementModel.v_WayBillModels[0].CurrencyNumber.ToUpper();
                // For a foreign currency, P7 is rewritten as text with the code prepended, such as
                // "USD1234.5". The Q9 heading also gets the code in parentheses. For RMB or CNY,
                // P7 keeps the plain number.
                if (currencyName != "RMB" && currencyName != "CNY")
                {
                    sheet.Cells["P7"].PutValue(currencyName + unReceiveAmount.ToString());
                    sheet.Cells["Q9"].PutValue(string.Format("应收金额\r\n({0})\r\n", currencyName));
                }

                // sum is the total of every row's TotalAmount, with a null value counted as zero.
                sheet.Cells["Q11"].PutValue(sum);

                // No header row is written, and the first waybill lands on row 10.
                sheet.Cells.ImportDataTable(dt, false, "A10");


                //另存为
                string fileName = Path.GetFileName(ExportPath);
                string ext = Path.GetExtension(ExportPath);
                // The file is saved with an .xlsx extension in place of ExportPath's own.
                string xlsName = ExportPath.Replace(ext, ".xlsx");
                workbook.Save(xlsName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
		/// 导出账单
		/// </summary>
		/// <param name="isContainer">当前账单是否为柜号账单</param>
		public static void ExportAccountStatement_ZG(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel, List<BankAccountModel> bankModels, bool isContainer = false)
        {
            //生成Excel文件            
            try
            {
                //打开Excel模板文件
                Aspose.Cells.Workbook workbook = new Aspose.Cells.Workbook(TemplatePath);
                //第一个Sheet
                Aspose.Cells.Worksheet sheet = workbook.Worksheets[0];
                //赋值公司名、订舱单编号
                if (string.IsNullOrWhiteSpace(accountStatementModel.CompanyName))
                {
                    // Sets CompanyName on the caller's model from the first waybill's customer
                    // when it is blank.
                    accountStatementModel.CompanyName = accountStatementModel.v_WayBillModels[0].CustomerName;
                }
                //赋值
                int dataTableColumnCount = 0;
                sheet.Cells[7, 1].PutValue("TO : " + accountStatementModel.v_WayBillModels[0].CustomerName);

                // [8, 13] is N9, the billing date with its Chinese label.
                sheet.Cells[8, 13].PutValue("出账日期:" + DateTime.Now.ToString("yyyy/MM/dd"));

                // From A12 these 15 columns map to A through O. OtherTotalCost is column M (index
                // 12) and TotalAmount is column N (index 13), which the footer cells below line up
                // with.
                DataTable dt = new DataTable();
                dt.Columns.Add("LoadingDate", typeof(string));
                dt.Columns.Add("InsideNO", typeof(string));
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Volume", typeof(decimal));
                dt.Columns.Add("Weight", typeof(decimal));
                dt.Columns.Add("ChargeVolume", typeof(decimal));
                dt.Columns.Add("CurrencyNumber", typeof(string));
                dt.Columns.Add("UnitPrice", typeof(decimal));
                dt.Columns.Add("Freight", typeof(decimal));
                dt.Columns.Add("OtherTotalCost", typeof(decimal));
                dt.Columns.Add("TotalAmount", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));

                decimal sum = 0;
                decimal unReceiveAmount = 0;
                sum = 0;
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        V_WayBillModel wayBill = accountStatementModel.v_WayBillModels[i];
                        //dd/MMM/yy格式
                        dr["LoadingDate"] = DateTime.TryParse(wayBill.LoadingDate, out DateTime dt1) ? dt1.ToString("dd/MMM/yy", System.Globalization.CultureInfo.InvariantCulture).ToUpper() : wayBill.LoadingDate;
                        dr["InsideNO"] = isContainer ? wayBill.ExternalNO : wayBill.InsideNO;
                        dr["Marks"] = wayBill.Marks;
                        dr["Number"] = wayBill.Number;
                        dr["GoodsName"] = wayBill.GoodsName;
                        dr["QTY"] = wayBill.QTY;
                        // Volume takes the waybill's Volume unconverted. Every other measure goes
                        // through StringHelper.ToDecimal.
                        dr["Volume"] = (wayBill.Volume);
                        dr["ChargeVolume"] = StringHelper.ToDecimal(wayBill.ChargeVolume).ToString(CommonDALHelper.GetDecimalDigitString());
                        dr["Weight"] = StringHelper.ToDecimal(wayBill.WWeight);
                        // Air-freight waybills put VVolume in the ChargeVolume column and the
                        // formatted ChargeVolume in Weight.
                        if (wayBill.ShippingMethodName == "空运")
                        {
                            dr["ChargeVolume"] = StringHelper.ToDecimal(wayBill.VVolume);
                            dr["Weight"] = StringHelper.ToDecimal(wayBill.ChargeVolume).ToString(CommonDALHelper.GetDecimalDigitString());
                        }
                        dr["CurrencyNumber"] = wayBill.CurrencyNumber;
                        dr["UnitPrice"] = wayBill.UnitPrice;
                        dr["Freight"] = wayBill.Freight;
                        // OtherTotalCost is everything except freight; for example, total 150 with
                        // freight 100 gives 50.
                        dr["OtherTotalCost"] = wayBill.TotalAmount - wayBill.Freight;
                        dr["TotalAmount"] = wayBill.TotalAmount;


                        dr["Remarks"] = wayBill.Remarks;
                        sum += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].TotalAmount);
                        // Despite its name, unReceiveAmount adds up the same TotalAmount minus
                        // Freight remainder as OtherTotalCost. A null result adds 0.
                        unReceiveAmount += Convert.ToDecimal(wayBill.TotalAmount - wayBill.Freight);
                        dt.Rows.Add(dr);
                    }
                }

                // No header row is written, so n waybills fill row indexes 11 to 10 + n.
                sheet.Cells.ImportDataTable(dt, false, "A12");
                // The footer row is index 14 + n; with 3 waybills that is index 17. sum goes under
                // TotalAmount (N) and unReceiveAmount under OtherTotalCost (M).
                sheet.Cells[14 + accountStatementModel.v_WayBillModels.Count, 13].PutValue(sum);
                sheet.Cells[14 + accountStatementModel.v_WayBillModels.Count, 12].PutValue(unReceiveAmount);

                #region 银行账户

                //新建datatable赋值给模板Execl
                dt = new DataTable();
                dt.Columns.Add("BankDescribe", typeof(string));
                // Unlike the bank block in ExportAccountStatement_RX, bankModels is used without a
                // null check, so it must not be null.
                foreach (BankAccountModel item in bankModels)
                {
                    dt.Rows.Add(new object[] { item.BankDescribe });
                }
                // "A" + (21 + n) is one-based, which is row index 20 + n, the same row the first
                // merge uses.
                sheet.Cells.ImportDataTable(dt, false, "A" + (21 + accountStatementModel.v_WayBillModels.Count));
                for (int i = 0; i < bankModels.Count; i++)
                {
                    sheet.Cells.Merge(20 + accountStatementModel.v_WayBillModels.Count + i, 1, 1, 18);
                }
                // Deletes the row just below the last bank line, which shifts later template rows
                // up.
                sheet.Cells.DeleteRow(20 + accountStatementModel.v_WayBillModels.Count + bankModels.Count);

                #endregion

                //另存为
                string fileName = Path.GetFileName(ExportPath);
                string ext = Path.GetExtension(ExportPath);
                // The file is saved with an .xlsx extension in place of ExportPath's own.
                string xlsName = ExportPath.Replace(ext, ".xlsx");
                workbook.Save(xlsName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }


}
