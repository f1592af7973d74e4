/*
 * Fills Aspose.Cells Excel templates with waybill and receivable data from an
 * AccountStatementModel to produce account statements, then saves each result as .xlsx beside the
 * export path. Each method loads the template, writes header cells, builds a DataTable whose
 * column order matches the sheet, imports it at a fixed anchor cell, and then writes totals,
 * merges, styles or deletes rows at indexes offset by the number of imported rows. The first
 * method writes one row per waybill with a fee breakdown and a bank-details block. The second
 * writes a monthly list with one subtotal column per receivable currency. The third writes one
 * worksheet per waybill listing its receivables. Exceptions are rethrown to the caller.
 */
using Aspose.Cells;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Web;
using MIROVIA.Services.LY.Model;


namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
       


        /// <summary>
        /// 导出对账单
        /// </summary>
        public static void ExportAccountStatement_YC(UserSession userSession,string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel, List<BankAccountModel> bankModels,bool isContainer = false)
        {
            try
            {
                // For one specific login company, a first waybill whose currency is neither RMB
                // nor CNY switches to the _NoPic variant of the template; the swap only takes
                // effect when the path contains that exact template file name.
                if (userSession.LoginCompany == "lanrerio")
                {
                    if(accountStatementModel.v_WayBillModels[0].CurrencyNumber != "RMB" && accountStatementModel.v_WayBillModels[0].CurrencyNumber != "CNY")
                    {
                        TemplatePath = TemplatePath.Replace("AccountStatementTemplate_QS.xlsx", "AccountStatementTemplate_QS_NoPic.xlsx");
                    }
                }

                // The workbook is loaded from the template so its layout, styles and fixed text
                // are kept; only the first worksheet is filled.
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet sheet = workbook.Worksheets[0];


                // The first waybill supplies the customer name and currency here and below, so
                // v_WayBillModels needs at least one element. A blank CompanyName is filled in on
                // the caller's model object itself.
                if (string.IsNullOrWhiteSpace(accountStatementModel.CompanyName))
                {
                    accountStatementModel.CompanyName = accountStatementModel.v_WayBillModels[0].CustomerName;
                }

                //创建一张表格 相当于定义列
                sheet.Cells[7, 1].PutValue("TO : " + accountStatementModel.v_WayBillModels[0].CustomerName);

                //对账单编号
                sheet.Cells[7, 14].PutValue("INV" + DateTime.Now.ToString("yyMMdd-HHmm"));
                // Cells[row, column] indexes are zero-based: [7,1] is B8, [7,14] is O8 and [8,14]
                // is O9, under the statement number.
                sheet.Cells[8, 14].PutValue(DateTime.Now.ToString("yyyy/MM/dd"));

                // The table is imported without a header row, so the column order here is the
                // left-to-right order on the sheet from column A; the totals row below relies on
                // these positions, with QTY at index 9 and TotalAmount at index 19.
                DataTable dt = new DataTable();
                dt.Columns.Add("No", typeof(string));
                dt.Columns.Add("LoadingDate", typeof(string));
                dt.Columns.Add("InsideNO", typeof(string));
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("ShippingChannelName", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("CurrencyNumber", typeof(string));
                dt.Columns.Add("WaybillNumber", typeof(string));
                dt.Columns.Add("UnitPrice", typeof(decimal));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Volume", typeof(decimal));
                dt.Columns.Add("Weight", typeof(decimal));
                dt.Columns.Add("Freight", typeof(decimal));
                dt.Columns.Add("InsuranceCost", typeof(decimal));
                dt.Columns.Add("CustomsClearanceFee", typeof(decimal));
                dt.Columns.Add("SpecialOperationFee", typeof(decimal));
                dt.Columns.Add("PackingCharge", typeof(decimal));
                dt.Columns.Add("SST", typeof(decimal));
                dt.Columns.Add("OtherTotalCost", typeof(decimal));
                dt.Columns.Add("TotalAmount", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));
                dt.Columns.Add("ReciveRemarks", typeof(string));



                // Running totals for SST, the derived other-cost column and the grand total,
                // collected while the rows are built.
                decimal TotalSST = 0;
                decimal TotalOtherTotalCost = 0;
                decimal TotalTotalAmount = 0;

                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow dr = dt.NewRow();

                        V_WayBillModel w_Model = accountStatementModel.v_WayBillModels[i];
                        dr["No"] = i + 1;
                        dr["LoadingDate"] = w_Model.CreateDate;
                        // Container exports show ExternalNO in the InsideNO column instead of the
                        // internal number.
                        dr["InsideNO"] = isContainer ? w_Model.ExternalNO : w_Model.InsideNO;
                        dr["Marks"] = w_Model.Marks;
                        dr["ShippingChannelName"] = w_Model.ShippingChannelName;
                        dr["GoodsName"] = w_Model.GoodsName;
                        dr["CurrencyNumber"] = w_Model.CurrencyNumber;
                        dr["WaybillNumber"] = w_Model.Number;
                        dr["UnitPrice"] = w_Model.UnitPrice;
                        dr["QTY"] = w_Model.QTY;
                        dr["Volume"] = StringHelper.ToDecimal(w_Model.ChargeVolume).ToString(CommonDALHelper.GetDecimalDigitString());
                        dr["Weight"] = StringHelper.ToDecimal(w_Model.WWeight);
                        // For 空运 (air) shipments the two columns take different sources: Volume
                        // shows VVolume and Weight shows the charge volume, formatted with the
                        // shared decimal-digit format.
                        if (w_Model.ShippingMethodName == "空运")
                        {
                            dr["Volume"] = StringHelper.ToDecimal(w_Model.VVolume);
                            dr["Weight"] = StringHelper.ToDecimal(w_Model.ChargeVolume).ToString(CommonDALHelper.GetDecimalDigitString());
                        }
                        dr["Freight"] = w_Model.Freight;
                        dr["InsuranceCost"] = w_Model.InsuranceCost;
                        dr["CustomsClearanceFee"] = w_Model.DeliveryCharge;
                        dr["SpecialOperationFee"] = w_Model.SpecialOperationFee;
                        dr["PackingCharge"] = w_Model.BeatingFrameCharge;
                        // A null SST counts as 0, both in the row and in TotalSST.
                        var sstValue = w_Model.SST != null ? Convert.ToDecimal(w_Model.SST) : 0;
                        dr["SST"] = sstValue;
                        // Other costs are the part of TotalAmount the named fees don't cover: a
                        // total of 500 with freight 300, insurance 20, delivery 50, special 0,
                        // packing 30 and SST 10 leaves 90.
                        dr["OtherTotalCost"] = w_Model.TotalAmount - w_Model.InsuranceCost - w_Model.DeliveryCharge - w_Model.SpecialOperationFee - w_Model.BeatingFrameCharge - w_Model.Freight - sstValue;
                        dr["TotalAmount"] = w_Model.TotalAmount;
                        dr["Remarks"] = w_Model.Remarks;
                        dr["ReciveRemarks"] = w_Model.ReciveRemarks;
                        TotalSST += sstValue;
                        // The value is read back from the row, so the total adds the same amount
                        // that is shown in the sheet.
                        TotalOtherTotalCost += Convert.ToDecimal(dr["OtherTotalCost"]);
                        TotalTotalAmount += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].TotalAmount);

                        dt.Rows.Add(dr);
                    }
                }
                // Rows start at A12; with N waybills they fill Excel rows 12 to 11+N.
                sheet.Cells.ImportDataTable(dt, false, "A12");

                // The totals row is at zero-based index 13+N, so index 16 (Excel row 17) for three
                // waybills, and its columns 9 to 19 sit under QTY through TotalAmount. The volume
                // and weight totals sum ChargeVolume and WWeight for every waybill, air shipments
                // included.
                sheet.Cells[13 + accountStatementModel.v_WayBillModels.Count, 9].PutValue(accountStatementModel.v_WayBillModels.Sum(r => StringHelper.ToInt32(r.QTY)));
                sheet.Cells[13 + accountStatementModel.v_WayBillModels.Count, 10].PutValue(accountStatementModel.v_WayBillModels.Sum(r => StringHelper.ToDecimal(r.ChargeVolume)).ToString(CommonDALHelper.GetDecimalDigitString()));
                sheet.Cells[13 + accountStatementModel.v_WayBillModels.Count, 11].PutValue(accountStatementModel.v_WayBillModels.Sum(r => StringHelper.ToDecimal(r.WWeight)).ToString("0.00"));
                sheet.Cells[13 + accountStatementModel.v_WayBillModels.Count, 12].PutValue(accountStatementModel.v_WayBillModels.Sum(r => StringHelper.ToDecimal(r.Freight)).ToString("0.00"));
                sheet.Cells[13 + accountStatementModel.v_WayBillModels.Count, 13].PutValue(accountStatementModel.v_WayBillModels.Sum(r => StringHelper.ToDecimal(r.InsuranceCost)).ToString("0.00"));
                sheet.Cells[13 + accountStatementModel.v_WayBillModels.Count, 14].PutValue(accountStatementModel.v_WayBillModels.Sum(r => StringHelper.ToDecimal(r.DeliveryCharge)).ToString("0.00"));
                sheet.Cells[13 + accountStatementModel.v_WayBillModels.Count, 15].PutValue(accountStatementModel.v_WayBillModels.Sum(r => StringHelper.ToDecimal(r.SpecialOperationFee)).ToString("0.00"));
                sheet.Cells[13 + accountStatementModel.v_WayBillModels.Count, 16].PutValue(accountStatementModel.v_WayBillModels.Sum(r => StringHelper.ToDecimal(r.BeatingFrameCharge)).ToString("0.00"));
                sheet.Cells[13 + accountStatementModel.v_WayBillModels.Count, 17].PutValue(TotalSST.ToString(CommonDALHelper.GetDecimalDigitString()));
                sheet.Cells[13 + accountStatementModel.v_WayBillModels.Count, 18].PutValue(TotalOtherTotalCost.ToString(CommonDALHelper.GetDecimalDigitString()));
                // The grand total carries the first waybill's currency code in front, e.g.
                // "RMB1234.50".
                sheet.Cells[13 + accountStatementModel.v_WayBillModels.Count, 19].PutValue(accountStatementModel.v_WayBillModels[0].CurrencyNumber + TotalTotalAmount.ToString("0.00"));

                //Bank
                dt = new DataTable();
                dt.Columns.Add("BankDescribe", typeof(string));

              
                // One row per bank account, holding only its BankDescribe text; an empty list
                // imports nothing.
                foreach (var model in bankModels)
                {
                    dt.Rows.Add(model.BankDescribe);
                }
                // The bank text goes to column B, starting at Excel row 19+N.
                sheet.Cells.ImportDataTable(dt, false, "B" + (19 + accountStatementModel.v_WayBillModels.Count).ToString());
                for (int i = 0; i < bankModels.Count; i++)
                {
                    // Each bank row is merged across 18 columns, B through S, at zero-based row
                    // 20+N+i; for three waybills and two banks that is indexes 23 and 24.
                    sheet.Cells.Merge(20 + accountStatementModel.v_WayBillModels.Count + i, 1, 1, 18);
                }


                // The row after the merged bank rows, index 20+N+B, is removed; that is index 25
                // in the same example.
                sheet.Cells.DeleteRow(20 + accountStatementModel.v_WayBillModels.Count + bankModels.Count);

                // Save chooses the file format from the extension, so the extension of ExportPath
                // is swapped for .xlsx before saving.
                string FileExt = Path.GetExtension(ExportPath);
                string ExcelFileName = ExportPath.Replace(FileExt, ".xlsx");

                workbook.Save(ExcelFileName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// 导出账单（按月汇出账单）
        /// </summary>
        public static void ExportMonthAccountStatement_MitaZa(UserSession userSession,string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel, List<BankAccountModel> bankModels,bool isContainer = false)
        {
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet sheet = workbook.Worksheets[0];

                // The first waybill supplies the customer name, so v_WayBillModels must not be
                // empty here.
                sheet.Cells["B4"].PutValue("Customer: " + accountStatementModel.v_WayBillModels[0].CustomerName);

                // These 13 columns fill A to M; the currency subtotal columns added after them
                // start at column N.
                DataTable dt = new DataTable();
                dt.Columns.Add("No", typeof(string));
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("CustomerNumber", typeof(string));
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("ShippingChannelName", typeof(string));
                dt.Columns.Add("LoadingDate", typeof(string));
                dt.Columns.Add("PickUpDate", typeof(string));
                dt.Columns.Add("CARRIER", typeof(string));
                dt.Columns.Add("UnitPrice", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Weight", typeof(decimal));
                dt.Columns.Add("Volume", typeof(decimal));
                dt.Columns.Add("Freight", typeof(string));

                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    List<string> CurrencyNumberList = new List<string>();
                    // The currency list holds the distinct receivable currencies; with no
                    // receivables it stays empty, so no subtotal columns and no TOTAL row are
                    // produced.
                    if (accountStatementModel.v_ReceivableModels != null && accountStatementModel.v_ReceivableModels.Count > 0)
                    {
                        CurrencyNumberList = accountStatementModel.v_ReceivableModels.Select(s => s.CurrencyNumber).Distinct().ToList();
                    }
                    if (CurrencyNumberList != null && CurrencyNumberList.Count > 0)
                    {
                        // The first currency labels the template header at N5 (row 4, column 13)
                        // and needs no new sheet column.
                        sheet.Cells[4, 13].PutValue(CurrencyNumberList[0] + " Subtotal");
                        dt.Columns.Add("TotalAmount" + CurrencyNumberList[0], typeof(string));

                        if (CurrencyNumberList.Count > 1)
                        {
                            for (int i = 1; i < CurrencyNumberList.Count; i++)
                            {
                                // Each further currency inserts a sheet column at 13+i, so the
                                // sheet headers and the DataTable columns keep the same order:
                                // three currencies go to N, O and P.
                                sheet.Cells.InsertColumn(13 + i);
                                sheet.Cells[4, 13 + i].PutValue(CurrencyNumberList[i] + " Subtotal");
                                dt.Columns.Add("TotalAmount" + CurrencyNumberList[i], typeof(string));
                            }
                        }
                    }

                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        // One unnamed column is added on each pass, so N waybills leave N blank
                        // columns at the right end of the imported block.
                        dt.Columns.Add();//需增加空列

                        DataRow dr = dt.NewRow();

                        V_WayBillModel w_Model = accountStatementModel.v_WayBillModels[i];
                        dr["No"] = i + 1;
                        dr["LoadingDate"] = w_Model.LoadingDate;
                        dr["Number"] = w_Model.Number;
                        dr["CustomerNumber"] = w_Model.CustomerNumber;
                        dr["Marks"] = w_Model.Marks;
                        dr["ShippingChannelName"] = w_Model.ShippingChannelName;
                        dr["PickUpDate"] = w_Model.PackedDate;
                        dr["CARRIER"] = w_Model.ShipCompany;
                        // Unit price and freight are text with the waybill's currency code in
                        // front, e.g. "USD12.5".
                        dr["UnitPrice"] = w_Model.CurrencyNumber + w_Model.UnitPrice;
                        dr["QTY"] = w_Model.QTY;
                        dr["Volume"] = StringHelper.ToDecimal(w_Model.ChargeVolume).ToString(CommonDALHelper.GetDecimalDigitString());
                        dr["Weight"] = StringHelper.ToDecimal(w_Model.Weight);
                        dr["Freight"] = w_Model.CurrencyNumber + w_Model.Freight + "";
                        // Receivables are matched to the waybill by Number; a null
                        // v_ReceivableModels gives no matches. Several receivables in the same
                        // currency add up into one cell.
                        List<WaybillReceivableModel> ReceivableModels = accountStatementModel.v_ReceivableModels?.Where(w => w.Number == accountStatementModel.v_WayBillModels[i].Number).ToList();
                        if (ReceivableModels != null && ReceivableModels.Count > 0)
                        {
                            foreach (var item in ReceivableModels)
                            {
                                // Every receivable currency has a column here, because the
                                // currency list came from the same receivables.
                                dr["TotalAmount" + item.CurrencyNumber] = StringHelper.ToDecimal(dr["TotalAmount" + item.CurrencyNumber]) + item.Amount;
                            }
                        }

                        dt.Rows.Add(dr);
                    }
                    if (accountStatementModel.v_ReceivableModels != null && accountStatementModel.v_ReceivableModels.Count > 0)
                    {
                        // A TOTAL row follows the waybill rows, with its label in the Freight
                        // column. It sums all receivables per currency, including any whose Number
                        // matches no waybill: USD 100, USD 50 and MYR 30 give 150 and 30.
                        DataRow dr = dt.NewRow();
                        dr["Freight"] = "TOTAL ";
                        foreach (var item in accountStatementModel.v_ReceivableModels)
                        {
                            dr["TotalAmount" + item.CurrencyNumber] = StringHelper.ToDecimal(dr["TotalAmount" + item.CurrencyNumber]) + item.Amount;
                        }
                        dt.Rows.Add(dr);
                    }
                    // Codes are prefixed only after all sums are done, so the additions above
                    // still see plain numbers; 150 becomes "USD150", and empty cells stay blank.
                    foreach (var CurrencyNumber in CurrencyNumberList)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            if (dr["TotalAmount" + CurrencyNumber] != null && !string.IsNullOrWhiteSpace(dr["TotalAmount" + CurrencyNumber].ToString()))
                            {
                                dr["TotalAmount" + CurrencyNumber] = CurrencyNumber + dr["TotalAmount" + CurrencyNumber];
                            }
                        }
                    }
                    
                }

                // The import starts at A6 (index 5), so waybill rows take indexes 5 to 4+N and the
                // TOTAL row, when present, index 5+N.
                sheet.Cells.ImportDataTable(dt, false, "A6");

                #region 横向角标
                // On the TOTAL row, A to M (13 columns) are merged into one bold, right-aligned
                // cell, and the first currency subtotal at column N is made bold.
                sheet.Cells.Merge(5 + accountStatementModel.v_WayBillModels.Count, 0, 1, 13);

                Style style0 = sheet.Cells[5 + accountStatementModel.v_WayBillModels.Count, 0].GetStyle();
                style0.Font.IsBold = true;
                style0.HorizontalAlignment = TextAlignmentType.Right;
                sheet.Cells[5 + accountStatementModel.v_WayBillModels.Count, 0].SetStyle(style0);

                Style style1 = sheet.Cells[5 + accountStatementModel.v_WayBillModels.Count, 13].GetStyle();
                style1.Font.IsBold = true;
                sheet.Cells[5 + accountStatementModel.v_WayBillModels.Count, 13].SetStyle(style1);

                #endregion


                // The higher row is deleted first so the second index still points at its original
                // row; for four waybills indexes 11 and then 10 go, the two rows right after index
                // 5+N.
                sheet.Cells.DeleteRow(7 + accountStatementModel.v_WayBillModels.Count);
                sheet.Cells.DeleteRow(6 + accountStatementModel.v_WayBillModels.Count);


                string FileExt = Path.GetExtension(ExportPath);
                string ExcelFileName = ExportPath.Replace(FileExt, ".xlsx");

                workbook.Save(ExcelFileName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// 导出账单(单票导出)
        /// </summary>
        public static void ExportAccountStatement_MitaZa(UserSession userSession,string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel, List<BankAccountModel> bankModels, bool isEn = false)
        {
            try
            {
                Workbook workbook = new Workbook(TemplatePath);

                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    //多个sheet
                    for (int m = 1; m < accountStatementModel.v_WayBillModels.Count; m++)
                    {
                        // Template sheet 1 is copied once for each waybill beyond the first and
                        // appended, so waybill m is written on sheet m; with more than one waybill
                        // the template needs a second sheet.
                        int n = workbook.Worksheets.AddCopy(1);
                    }

                    for (int m = 0; m < accountStatementModel.v_WayBillModels.Count; m++)
                    {
                        Worksheet sheet = workbook.Worksheets[m];

                        // Each sheet gets its waybill's customer number, waybill number, loading
                        // date, ports and carrier in fixed header cells.
                        sheet.Cells["B6"].PutValue(accountStatementModel.v_WayBillModels[m].CustomerNumber);
                        sheet.Cells["B8"].PutValue(accountStatementModel.v_WayBillModels[m].Number);
                        sheet.Cells["B9"].PutValue(accountStatementModel.v_WayBillModels[m].LoadingDate);
                        sheet.Cells["B10"].PutValue(accountStatementModel.v_WayBillModels[m].CMHC);
                        sheet.Cells["F10"].PutValue(accountStatementModel.v_WayBillModels[m].ShipmentPortName);
                        sheet.Cells["F11"].PutValue(accountStatementModel.v_WayBillModels[m].PortName);
                        sheet.Cells["B12"].PutValue(accountStatementModel.v_WayBillModels[m].ShipCompany);

                        DataTable dt = new DataTable();
                        dt.Columns.Add("ExpenseType", typeof(string));
                        dt.Columns.Add("CurrencyNumber", typeof(string));
                        dt.Columns.Add("QTY", typeof(string));
                        dt.Columns.Add("Weight", typeof(string));
                        dt.Columns.Add("Volume", typeof(string));
                        dt.Columns.Add("UnitPrice", typeof(string));
                        dt.Columns.Add("Amount", typeof(string));
                        decimal TotalAmount = 0;

                        // The charges for this sheet are the receivables whose Number equals the
                        // waybill's; v_ReceivableModels must not be null here.
                        var models = accountStatementModel.v_ReceivableModels.Where(w => w.Number == accountStatementModel.v_WayBillModels[m].Number).ToList();
                        foreach (var model in models)
                        {
                            DataRow dr = dt.NewRow();
                            dr["ExpenseType"] = model.ExpenseTypeName;
                            dr["CurrencyNumber"] = model.CurrencyNumber;
                            dr["UnitPrice"] = model.UnitPrice;
                            dr["Amount"] = model.Amount;
                            // QTY, volume and weight repeat the waybill's values on every charge
                            // row.
                            dr["QTY"] = accountStatementModel.v_WayBillModels[m].QTY;
                            dr["Volume"] = accountStatementModel.v_WayBillModels[m].Volume;
                            dr["Weight"] = accountStatementModel.v_WayBillModels[m].Weight;
                            // The total adds the amounts as plain numbers. It is written as such
                            // only when every charge is in one currency.
                            TotalAmount += Convert.ToDecimal(model.Amount);
                            dt.Rows.Add(dr);
                        }
                        int index = 0;
                        // Rows start at A15, so k charges fill Excel rows 15 to 14+k.
                        sheet.Cells.ImportDataTable(dt, false, "A15");



                        // The row deleted here depends on this sheet's charge count.
                        sheet.Cells.DeleteRow(15 + models.Count);

                        // index is a one-based Excel row, so "F" + index is the row right after
                        // the last charge: with three charges, zero-based row 18 (Excel row 19)
                        // was deleted and the label and total go to F18 and G18.
                        index = 15 + models.Count;

                        // isEn selects the English label; otherwise the Chinese label is written.
                        if (isEn)
                        {
                            sheet.Cells["F" + index.ToString()].PutValue("TOTAL");
                        }
                        else
                        {
                            sheet.Cells["F" + index.ToString()].PutValue("总计");
                        }

                        // Charges in one currency total as a number, without a currency prefix.
                        // Charges in several currencies get a total per currency, each with its
                        // code in front, for example "MYR100 USD5".
                        var currencyTotals = models.GroupBy(g => g.CurrencyNumber).Select(g => g.Key + g.Sum(s => Convert.ToDecimal(s.Amount))).ToList();
                        // The cast to object gives the conditional a common type, so a
                        // single-currency total stays a number in the cell rather than text.
                        sheet.Cells["G" + index.ToString()].PutValue(currencyTotals.Count > 1 ? (object)string.Join(" ", currencyTotals) : TotalAmount);

                    }

                }

                string FileExt = Path.GetExtension(ExportPath);
                string ExcelFileName = ExportPath.Replace(FileExt, ".xlsx");

                workbook.Save(ExcelFileName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
