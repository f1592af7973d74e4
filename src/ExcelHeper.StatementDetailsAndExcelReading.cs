/*
 * Fills Aspose.Cells worksheet templates with waybill and customer data and saves them as .xlsx
 * statement workbooks, and reads Excel sheets into DataTables, optionally with their embedded
 * pictures. Each export method opens the template at TemplatePath and writes fixed zero-based cell
 * positions on its first sheet. Two of them also append a variable block of fee rows and then
 * bank-account rows, and every position after the fee block is offset by the number of fee rows
 * written. The export methods share no state, and each saves under ExportPath with the extension
 * swapped. The read methods export cell values as strings, use the first exported row as column
 * names, and ReadExcelAndImg sends each picture through ChangeToImage to get a bitmap.
 */
using Aspose.Cells;
using Aspose.Cells.Drawing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// 导出对账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath">模板路径</param>
        /// <param name="ExportPath">导出路径</param>
        /// <param name="v_WayBillModel">账单实体</param>
        /// <returns></returns>
        public static bool ExportAccountStatementDetails_hxl(UserSession userSession, string TemplatePath, string ExportPath, V_WayBillModel v_WayBillModel)
        {
            // Result only becomes true just before the method returns, so a caller never sees
            // false; any failure inside the try reaches the caller as an exception.
            bool Result = false;
            try
            {
                // Opens the template; all values go into its first worksheet at zero-based row and
                // column indexes, so Cells[7, 1] is cell B8.
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet worksheet = workbook.Worksheets[0];
                string No = v_WayBillModel.Number != null ? v_WayBillModel.Number : "";
                // Customer block in column B rows 8–11 (customer, consignees, phone, address);
                // shipment details in column F rows 8–14.
                worksheet.Cells[7, 1].PutValue(v_WayBillModel.CustomerName);
                worksheet.Cells[8, 1].PutValue(v_WayBillModel.Consignees);
                worksheet.Cells[9, 1].PutValue(v_WayBillModel.Tel);
                worksheet.Cells[10, 1].PutValue(v_WayBillModel.WaybillAdress);
                worksheet.Cells[7, 5].PutValue(v_WayBillModel.InsideNO);
                worksheet.Cells[8, 5].PutValue(v_WayBillModel.EstimatedArrivalDate);
                worksheet.Cells[9, 5].PutValue(v_WayBillModel.Marks);
                worksheet.Cells[10, 5].PutValue(v_WayBillModel.Weight);
                worksheet.Cells[11, 5].PutValue(v_WayBillModel.Volume);
                worksheet.Cells[12, 5].PutValue(v_WayBillModel.LoadingDate);
                worksheet.Cells[13, 5].PutValue(v_WayBillModel.PortName);

                // One fee line on sheet row 17 holds unit price, quantity and charge volume in C–E
                // with freight in F; Tax, PayCharge and OtherTotalCost follow in F18–F20.
                worksheet.Cells[16, 2].PutValue(v_WayBillModel.UnitPrice);
                worksheet.Cells[16, 3].PutValue(v_WayBillModel.QTY);
                worksheet.Cells[16, 4].PutValue(v_WayBillModel.ChargeVolume);
                worksheet.Cells[16, 5].PutValue(v_WayBillModel.Freight);
                worksheet.Cells[17, 5].PutValue(v_WayBillModel.Tax);
                worksheet.Cells[18, 5].PutValue(v_WayBillModel.PayCharge);
                worksheet.Cells[19, 5].PutValue(v_WayBillModel.OtherTotalCost);
                // A fee that is null counts as 0.
                decimal Fre = Convert.ToDecimal(v_WayBillModel.Freight);
                decimal Tax = Convert.ToDecimal(v_WayBillModel.Tax);
                decimal PayCh = Convert.ToDecimal(v_WayBillModel.PayCharge);
                decimal Other = Convert.ToDecimal(v_WayBillModel.OtherTotalCost);
                // The total covers exactly the four fees written to F17–F20, e.g. Freight 800 +
                // Tax 120 + PayCharge 30 + OtherTotalCost 50 = 1000, placed in F24.
                decimal TotalCh = Fre + Tax + PayCh + Other;
                worksheet.Cells[23, 5].PutValue(TotalCh);
                worksheet.Cells[20, 1].PutValue(v_WayBillModel.Remarks);
                worksheet.Cells[21, 1].PutValue(v_WayBillModel.ReceveCompany);
                worksheet.Cells[22, 1].PutValue(v_WayBillModel.PaymentDate);
                string Name = Path.GetFileName(ExportPath);
                // Path.GetExtension includes the dot, and Replace swaps every occurrence of that
                // text in the path, so D:\out\bill.xls is saved as D:\out\bill.xlsx; a path
                // without an extension yields an empty string, which string.Replace rejects with
                // an ArgumentException.
                var ext = Path.GetExtension(ExportPath);
                ExportPath = ExportPath.Replace(ext, ".xlsx");
                // Aspose chooses the saved file format from the .xlsx extension of the path.
                workbook.Save(ExportPath);
                Result = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Result;
        }

        /// <summary>
        /// 导出对账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath">模板路径</param>
        /// <param name="ExportPath">导出路径</param>
        /// <param name="v_WayBillModel">账单实体</param>
        /// <returns></returns>
        public static bool ExportAccountStatementDetails_ZTZG(UserSession userSession, string TemplatePath, string ExportPath, V_WayBillModel v_WayBillModel, CustomerModel customerModel, List<BankAccountModel> bankModels)
        {
            bool Result = false;
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet worksheet = workbook.Worksheets[0];
                string No = v_WayBillModel.Number != null ? v_WayBillModel.Number : "";
                // Header values sit in column D (index 3) and column H (index 7) of the first
                // sheet.
                worksheet.Cells[1, 3].PutValue(v_WayBillModel.ShippingChannelName);
                // The date cell uses LoadingDate, or DeliveryDate when LoadingDate is null, empty
                // or whitespace, and either way formats it as yyyy-MM-dd.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.LoadingDate))
                {
                    worksheet.Cells[2, 3].PutValue(v_WayBillModel.LoadingDate.ToDate().ToString("yyyy-MM-dd"));
                }
                else
                {
                    worksheet.Cells[2, 3].PutValue(v_WayBillModel.DeliveryDate.ToDate().ToString("yyyy-MM-dd"));
                }
                worksheet.Cells[4, 3].PutValue(v_WayBillModel.Marks);
                worksheet.Cells[5, 3].PutValue(v_WayBillModel.CustomerName);
                // The statement date is the server's current local date.
                worksheet.Cells[4, 7].PutValue(DateTime.Now.ToString("yyyy-MM-dd"));
                // Overwrites the D6 value written two lines above: CompanyName wins when it has
                // text, otherwise D6 keeps CustomerName.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.CompanyName))
                    worksheet.Cells[5, 3].PutValue(v_WayBillModel.CompanyName);
                else
                    worksheet.Cells[5, 3].PutValue(v_WayBillModel.CustomerName);
                // The statement number is a fixed prefix plus the current time down to the minute
                // (12 digits), so two exports within the same minute get the same number.
                worksheet.Cells[5, 7].PutValue("ZTINV" + DateTime.Now.ToString("yyyyMMddHHmm"));
                worksheet.Cells[6, 3].PutValue(v_WayBillModel.GoodsName);
                worksheet.Cells[7, 3].PutValue(v_WayBillModel.QTY);
                worksheet.Cells[8, 3].PutValue(v_WayBillModel.WaybillAdress);
                worksheet.Cells[9, 3].PutValue(v_WayBillModel.BillRemarks);
                worksheet.Cells[11, 3].PutValue(v_WayBillModel.LadingNo);
                worksheet.Cells[11, 7].PutValue(v_WayBillModel.ShipmentName);
                worksheet.Cells[12, 3].PutValue(v_WayBillModel.CMHC);
                worksheet.Cells[12, 7].PutValue(v_WayBillModel.PortName);
                worksheet.Cells[13, 3].PutValue(v_WayBillModel.CabinetTypeName);
                worksheet.Cells[13, 7].PutValue(v_WayBillModel.StartDate);
                worksheet.Cells[14, 3].PutValue(v_WayBillModel.ExternalNO);
                worksheet.Cells[14, 7].PutValue(v_WayBillModel.EstimatedArrivalDate);

                // The fee-table buffer has nine string columns that map to sheet columns A–I; the
                // column names never reach the sheet because ImportDataTable is called with field
                // names turned off.
                DataTable dataTable = new DataTable();
                // Index starts at 1 and grows by one per fee row added, so Index - 1 is the number
                // of fee rows, and every position below the fee block is computed from it.
                int Index = 1;
                dataTable.Columns.Add("q", typeof(string));
                dataTable.Columns.Add("w", typeof(string));
                dataTable.Columns.Add("e", typeof(string));
                dataTable.Columns.Add("r", typeof(string));
                dataTable.Columns.Add("t", typeof(string));
                dataTable.Columns.Add("y", typeof(string));
                dataTable.Columns.Add("u", typeof(string));
                dataTable.Columns.Add("i", typeof(string));
                dataTable.Columns.Add("o", typeof(string));
                // Num is the serial number written to column A of each fee row; it advances in
                // step with Index.
                int Num = 1;
                // A null SST becomes 0, so its line is skipped and it subtracts nothing from the
                // remainder.
                var SST = v_WayBillModel.SST != null ? v_WayBillModel.SST : 0;
                // Walks the five fee kinds in switch-case order; the case index picks both the
                // label text and whether the row gets full detail.
                for (int i = 0; i < 5; i++)
                {
                    string col = "";
                    decimal? _total = 0;
                    switch (i)
                    {
                        case 0:
                            col = "运费";
                            _total = v_WayBillModel.Freight;
                            break;
                        case 1:
                            col = "目的港税金";
                            _total = v_WayBillModel.Tax;
                            break;
                        case 2:
                            col = "垫付费";
                            _total = v_WayBillModel.PayCharge;
                            break;
                        case 3:
                            col = "SST税费";
                            _total = SST;
                            break;
                        case 4:
                            col = "其他费用";
                            // Other fees are what TotalAmount leaves after the four named fees,
                            // e.g. 1000 - 600 - 0 - 100 - 50 = 250; if any operand is null, the
                            // lifted arithmetic gives null.
                            _total = v_WayBillModel.TotalAmount - v_WayBillModel.Freight - SST - v_WayBillModel.Tax - v_WayBillModel.PayCharge;
                            break;
                        default:
                            break;
                    }

                    // Only an exact zero is skipped; under lifted comparison null is not equal to
                    // 0, so a null fee still adds a row.
                    if (_total == 0)
                    {
                        continue;
                    }
                    Index++;
                    // Only the freight row carries the unit, currency symbol, unit price and
                    // charge volume; the other fee rows leave those columns blank.
                    if (i == 0)
                    {
                        // decimal.Parse throws on a null or non-numeric ChargeVolume, and only
                        // this row parses it; Math.Round defaults to banker's rounding, so 2.345
                        // becomes 2.34 and 2.355 becomes 2.36.
                        dataTable.Rows.Add(Num++, col, "单", customerModel.SysMBOL, v_WayBillModel.UnitPrice, Math.Round(decimal.Parse(v_WayBillModel.ChargeVolume), 2).ToString(), _total, 1, v_WayBillModel.BillRemarks);
                    }
                    else
                    {
                        dataTable.Rows.Add(Num++, col, "", customerModel.SysMBOL, "", "", _total, 1, v_WayBillModel.BillRemarks);
                    }
                }

                // Writes the fee rows downward from A19 (zero-based row 18), values only.
                worksheet.Cells.ImportDataTable(dataTable, false, "A19");
                // With three fee rows, Index is 4, so the total goes to I23 (row index 22) and the
                // currency symbol to I24 below it.
                worksheet.Cells[18 + Index, 8].PutValue(v_WayBillModel.TotalAmount);
                worksheet.Cells[19 + Index, 8].PutValue(customerModel.SysMBOL);
                // The user name goes to row index 26 + Index (I31 in the same example). It is
                // written before the DeleteRow below, so when the deleted row lies above it, the
                // name moves up one row.
                worksheet.Cells[26 + Index, 8].PutValue(userSession.UserName);
                // A second buffer holds one BankDescribe per account, in list order.
                dataTable = new DataTable();
                dataTable.Columns.Add("BankDescribe", typeof(string));
                foreach (BankAccountModel model in bankModels)
                {
                    dataTable.Rows.Add(model.BankDescribe);
                }
                // Bank lines start in column A at row 22 + Index in A1 notation, which is
                // zero-based row 21 + Index, the same row the merge loop starts from.
                worksheet.Cells.ImportDataTable(dataTable, false, "A" + (22 + Index).ToString());
                for (int i = 0; i < bankModels.Count; i++)
                {
                    // Each bank line is merged across one row and nine columns, A through I, so
                    // its text spans the table width.
                    worksheet.Cells.Merge(21 + Index + i, 0, 1, 9);
                }
                // Deletes the row directly below the last bank line, and the rows beneath shift
                // up; with Index 4 and two accounts, that is zero-based row 27.
                worksheet.Cells.DeleteRow(21 + Index + bankModels.Count);
                string Name = Path.GetFileName(ExportPath);
                // Same extension swap as the other exports, so ExportPath must carry an extension.
                var ext = Path.GetExtension(ExportPath);
                ExportPath = ExportPath.Replace(ext, ".xlsx");
                workbook.Save(ExportPath);
                Result = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Result;
        }


        /// <summary>
        /// 导出对账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath">模板路径</param>
        /// <param name="ExportPath">导出路径</param>
        /// <param name="lstWayBill">账单实体</param>
        /// <returns></returns>
        public static bool ExportAccountStatementDetails_ZT(UserSession userSession, string TemplatePath, string ExportPath, List<V_WayBillModel> lstWayBill, CustomerModel customerModel, List<BankAccountModel> bankModels)
        {
            bool Result = false;
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet worksheet = workbook.Worksheets[0];

                // The header comes from the first waybill alone, so an empty list throws
                // ArgumentOutOfRangeException here.
                V_WayBillModel v_WayBillModel = lstWayBill[0];
                worksheet.Cells[1, 3].PutValue(v_WayBillModel.ShippingChannelName);
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.LoadingDate))
                {
                    worksheet.Cells[2, 3].PutValue(v_WayBillModel.LoadingDate.ToDate().ToString("yyyy-MM-dd"));
                }
                else
                {
                    worksheet.Cells[2, 3].PutValue(v_WayBillModel.DeliveryDate.ToDate().ToString("yyyy-MM-dd"));
                }
                worksheet.Cells[4, 3].PutValue(v_WayBillModel.Marks);

                // Dates and the statement number sit in column I (index 8) in this layout.
                worksheet.Cells[4, 8].PutValue(DateTime.Now.ToString("yyyy-MM-dd"));
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.CompanyName))
                    worksheet.Cells[5, 3].PutValue(v_WayBillModel.CompanyName);
                else
                    worksheet.Cells[5, 3].PutValue(v_WayBillModel.CustomerName);
                worksheet.Cells[5, 8].PutValue("ZTINV" + DateTime.Now.ToString("yyyyMMddHHmm"));
                worksheet.Cells[7, 3].PutValue(v_WayBillModel.WaybillAdress);
                worksheet.Cells[8, 3].PutValue(v_WayBillModel.BillRemarks);
                worksheet.Cells[10, 3].PutValue(v_WayBillModel.ShipmentName);
                worksheet.Cells[10, 8].PutValue(v_WayBillModel.StartDate);
                worksheet.Cells[11, 3].PutValue(v_WayBillModel.PortName);
                worksheet.Cells[11, 8].PutValue(v_WayBillModel.EstimatedArrivalDate);
                worksheet.Cells[12, 3].PutValue(v_WayBillModel.InsideNO);

                #region 导出账单
                // Index counts fee rows across every waybill, plus one; all positions below the
                // table are offsets from it.
                int Index = 1;

                // Eleven string columns, A–K, filled by the rows below with: serial, storage date,
                // fee label, waybill number, goods name, quantity, charge volume, weight, unit,
                // unit price and amount.
                DataTable dataTable = new DataTable();
                dataTable.Columns.Add("q", typeof(string));
                dataTable.Columns.Add("w", typeof(string));
                dataTable.Columns.Add("e", typeof(string));
                dataTable.Columns.Add("r", typeof(string));
                dataTable.Columns.Add("t", typeof(string));
                dataTable.Columns.Add("y", typeof(string));
                dataTable.Columns.Add("u", typeof(string));
                dataTable.Columns.Add("i", typeof(string));
                dataTable.Columns.Add("o", typeof(string));
                dataTable.Columns.Add("p", typeof(string));
                dataTable.Columns.Add("a", typeof(string));
                int Num = 1;
                // SST is read from each waybill and used for that item's SST line and its
                // remainder.
                var SST = v_WayBillModel.SST != null ? v_WayBillModel.SST : 0;
                // Each waybill adds up to five rows, and Num keeps counting across waybills
                // instead of restarting.
                foreach (var item in lstWayBill)
                {
                    SST = item.SST != null ? item.SST : 0;
                    for (int i = 0; i < 5; i++)
                    {
                        string col = "";
                        decimal? _total = 0;
                        switch (i)
                        {
                            case 0://
                                col = "运费";
                                _total = item.Freight;
                                break;
                            case 1://
                                col = "目的港税金";
                                _total = item.Tax;
                                break;
                            case 2://
                                col = "垫付费";
                                _total = item.PayCharge;
                                break;
                            case 3://
                                col = "SST税费";
                                _total = SST;
                                break;
                            case 4://
                                col = "其他费用";
                                // Per item, other fees are TotalAmount minus Freight, SST, Tax and
                                // PayCharge; a null in any operand makes the result null.
                                _total = item.TotalAmount - item.Freight - SST - item.Tax - item.PayCharge;
                                break;
                            default:
                                break;
                        }


                        // An exact zero is skipped; a null amount is not equal to 0 and still adds
                        // a row.
                        if (_total == 0)
                        {
                            continue;
                        }
                        Index++;
                        if (i == 0)
                        {
                            // The freight row fills quantity, charge volume rounded to two places
                            // with banker's rounding, weight, unit and unit price; decimal.Parse
                            // throws if ChargeVolume is null or not a number.
                            dataTable.Rows.Add(Num++, item.StorageDate.ToDate().ToString("yyyy-MM-dd"), col, item.Number, item.GoodsName, item.QTY, Math.Round(decimal.Parse(item.ChargeVolume), 2), item.Weight, "单", item.UnitPrice, _total);
                        }
                        else
                        {
                            // Non-freight rows repeat the date, label, waybill number and goods
                            // name but leave columns F–J empty.
                            dataTable.Rows.Add(Num++, item.StorageDate.ToDate().ToString("yyyy-MM-dd"), col, item.Number, item.GoodsName, "", "", "", "", "", _total);
                        }
                    }
                }


                // Fee rows are written from A17, zero-based row 16.
                worksheet.Cells.ImportDataTable(dataTable, false, "A17");
                // The total is the sum of TotalAmount over all waybills, not of the written rows,
                // placed in column J at row index 16 + Index; e.g. four fee rows in all give Index
                // 5 and put the total in J22.
                worksheet.Cells[16 + Index, 9].PutValue(lstWayBill.Sum(r => r.TotalAmount.ToDecimal()));
                worksheet.Cells[17 + Index, 9].PutValue(customerModel.SysMBOL);
                // The user name goes to row index 24 + Index in column J. It is written before
                // DeleteRow, which shifts up every row below the deleted one.
                worksheet.Cells[24 + Index, 9].PutValue(userSession.UserName);
                dataTable = new DataTable();
                dataTable.Columns.Add("BankDescribe", typeof(string));
                foreach (BankAccountModel model in bankModels)
                {
                    dataTable.Rows.Add(model.BankDescribe);
                }
                // A(20 + Index) is zero-based row 19 + Index, which matches the merge and delete
                // offsets below.
                worksheet.Cells.ImportDataTable(dataTable, false, "A" + (20 + Index).ToString());
                for (int i = 0; i < bankModels.Count; i++)
                {
                    // Merges each bank line across eleven columns, A through K, matching the wider
                    // table.
                    worksheet.Cells.Merge(19 + Index + i, 0, 1, 11);
                }
                // Removes the row just below the last bank line; the rows beneath shift up.
                worksheet.Cells.DeleteRow(19 + Index + bankModels.Count);
                #endregion
                string Name = Path.GetFileName(ExportPath);
                var ext = Path.GetExtension(ExportPath);
                ExportPath = ExportPath.Replace(ext, ".xlsx");
                workbook.Save(ExportPath);
                Result = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Result;
        }



        /// <summary>
        /// 导出对账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath">模板路径</param>
        /// <param name="ExportPath">导出路径</param>
        /// <param name="v_WayBillModel">账单实体</param>
        /// <returns></returns>
        public static bool ExportAccountStatementDetails_YC(UserSession userSession, string TemplatePath, string ExportPath, V_WayBillModel v_WayBillModel, CustomerModel customerModel)
        {
            bool Result = false;
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet worksheet = workbook.Worksheets[0];
                string No = v_WayBillModel.Number != null ? v_WayBillModel.Number : "";
                // These are the same customer and shipment cells as the first export, except that
                // B10 gets the waybill number (blank when Number is null) and B11 gets the Address
                // field.
                worksheet.Cells[7, 1].PutValue(v_WayBillModel.CustomerName);
                worksheet.Cells[8, 1].PutValue(v_WayBillModel.Consignees);
                worksheet.Cells[9, 1].PutValue(No);
                worksheet.Cells[10, 1].PutValue(v_WayBillModel.Address);
                worksheet.Cells[7, 5].PutValue(v_WayBillModel.InsideNO);
                worksheet.Cells[8, 5].PutValue(v_WayBillModel.EstimatedArrivalDate);
                worksheet.Cells[9, 5].PutValue(v_WayBillModel.Marks);
                worksheet.Cells[10, 5].PutValue(v_WayBillModel.Weight);
                worksheet.Cells[11, 5].PutValue(v_WayBillModel.Volume);
                worksheet.Cells[12, 5].PutValue(v_WayBillModel.LoadingDate);
                worksheet.Cells[13, 5].PutValue(v_WayBillModel.PortName);

                // Rows 17–26 each hold one fee: currency name in B, unit price in C, exchange rate
                // in E, and in F the amount combined with customerModel.SysMBOL; only the freight
                // row fills D, with ChargeVolume.
                worksheet.Cells[16, 1].PutValue(customerModel.CurrencyName); //币种
                worksheet.Cells[16, 2].PutValue(v_WayBillModel.UnitPrice); //单价
                worksheet.Cells[16, 3].PutValue(v_WayBillModel.ChargeVolume); //数量（体积）
                worksheet.Cells[16, 4].PutValue(customerModel.OtherExchangeRMBRate);//汇率
                worksheet.Cells[16, 5].PutValue(customerModel.SysMBOL + v_WayBillModel.Freight); //运费金额

                worksheet.Cells[17, 1].PutValue(customerModel.CurrencyName); //币种
                worksheet.Cells[17, 2].PutValue(v_WayBillModel.SpecialOperationFee); //单价
                worksheet.Cells[17, 4].PutValue(customerModel.OtherExchangeRMBRate);//汇率
                worksheet.Cells[17, 5].PutValue(customerModel.SysMBOL + v_WayBillModel.SpecialOperationFee); //特殊作业费

                worksheet.Cells[18, 1].PutValue(customerModel.CurrencyName); //币种
                worksheet.Cells[18, 2].PutValue(v_WayBillModel.DeliveryCharge); //单价
                worksheet.Cells[18, 4].PutValue(customerModel.OtherExchangeRMBRate);//汇率
                worksheet.Cells[18, 5].PutValue(customerModel.SysMBOL + v_WayBillModel.DeliveryCharge); //送货费

                worksheet.Cells[19, 1].PutValue(customerModel.CurrencyName); //币种
                worksheet.Cells[19, 2].PutValue(v_WayBillModel.InsuranceCost); //单价
                worksheet.Cells[19, 4].PutValue(customerModel.OtherExchangeRMBRate);//汇率
                worksheet.Cells[19, 5].PutValue(customerModel.SysMBOL + v_WayBillModel.InsuranceCost); //保险费

                worksheet.Cells[20, 1].PutValue(customerModel.CurrencyName); //币种
                worksheet.Cells[20, 2].PutValue(v_WayBillModel.FumigationCost); //单价
                worksheet.Cells[20, 4].PutValue(customerModel.OtherExchangeRMBRate);//汇率
                worksheet.Cells[20, 5].PutValue(customerModel.SysMBOL + v_WayBillModel.FumigationCost); //熏蒸费

                worksheet.Cells[21, 1].PutValue(customerModel.CurrencyName); //币种
                worksheet.Cells[21, 2].PutValue(v_WayBillModel.CustomsClearanceFee); //单价
                worksheet.Cells[21, 4].PutValue(customerModel.OtherExchangeRMBRate);//汇率
                worksheet.Cells[21, 5].PutValue(customerModel.SysMBOL + v_WayBillModel.CustomsClearanceFee); //报关费

                worksheet.Cells[22, 1].PutValue(customerModel.CurrencyName); //币种
                worksheet.Cells[22, 2].PutValue(v_WayBillModel.PayCharge); //单价
                worksheet.Cells[22, 4].PutValue(customerModel.OtherExchangeRMBRate);//汇率
                worksheet.Cells[22, 5].PutValue(customerModel.SysMBOL + v_WayBillModel.PayCharge); //垫付费

                worksheet.Cells[23, 1].PutValue(customerModel.CurrencyName); //币种
                worksheet.Cells[23, 2].PutValue(v_WayBillModel.PackingCharge); //单价
                worksheet.Cells[23, 4].PutValue(customerModel.OtherExchangeRMBRate);//汇率
                worksheet.Cells[23, 5].PutValue(customerModel.SysMBOL + v_WayBillModel.PackingCharge); //打包费

                worksheet.Cells[24, 1].PutValue(customerModel.CurrencyName); //币种
                worksheet.Cells[24, 2].PutValue(v_WayBillModel.Tax); //单价
                worksheet.Cells[24, 4].PutValue(customerModel.OtherExchangeRMBRate);//汇率
                worksheet.Cells[24, 5].PutValue(customerModel.SysMBOL + v_WayBillModel.Tax); //税费

                worksheet.Cells[25, 1].PutValue(customerModel.CurrencyName); //币种
                worksheet.Cells[25, 2].PutValue(v_WayBillModel.ExtrasAmount); //单价
                worksheet.Cells[25, 4].PutValue(customerModel.OtherExchangeRMBRate);//汇率
                worksheet.Cells[25, 5].PutValue(customerModel.SysMBOL + v_WayBillModel.ExtrasAmount); //其他费用

                // A fee that is null counts as 0. The sum covers the same ten fees listed above.
                // For example, 500 + 20 + 30 + 10 + 0 + 40 + 0 + 0 + 60 + 15 = 675.
                decimal TotalCh = Convert.ToDecimal(v_WayBillModel.Freight) + Convert.ToDecimal(v_WayBillModel.SpecialOperationFee)
                                + Convert.ToDecimal(v_WayBillModel.DeliveryCharge) + Convert.ToDecimal(v_WayBillModel.InsuranceCost)
                                + Convert.ToDecimal(v_WayBillModel.FumigationCost) + Convert.ToDecimal(v_WayBillModel.CustomsClearanceFee)
                                + Convert.ToDecimal(v_WayBillModel.PayCharge) + Convert.ToDecimal(v_WayBillModel.PackingCharge)
                                + Convert.ToDecimal(v_WayBillModel.Tax) + Convert.ToDecimal(v_WayBillModel.ExtrasAmount);
                // The total goes to F29, combined with customerModel.SysMBOL in the same way as
                // each fee amount.
                worksheet.Cells[28, 5].PutValue(customerModel.SysMBOL + TotalCh);
                // Bill remarks go to B27.
                worksheet.Cells[26, 1].PutValue(v_WayBillModel.BillRemarks);
                string Name = Path.GetFileName(ExportPath);
                var ext = Path.GetExtension(ExportPath);
                ExportPath = ExportPath.Replace(ext, ".xlsx");
                workbook.Save(ExportPath);
                Result = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Result;
        }


        /// <summary>
        /// 读取Excel文件到DataTable
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="Table"></param>
        /// <param name="SheetName"></param>
        public static void ReadExcelFile(string FilePath, ref DataTable Table, string SheetName = null)
        {
            try
            {
                // FirstRow stays 0 for the first sheet and becomes 4 only when a sheet named
                // SheetName is found.
                int FirstRow = 0;
                int FirstColumn = 0;
                Workbook workbook = new Workbook(FilePath);
                // Defaults to the first sheet; a SheetName that matches no sheet leaves this sheet
                // and row 0 in place, with no error.
                Worksheet worksheet = workbook.Worksheets[0];
                //判断是否有工作区
                if (!string.IsNullOrWhiteSpace(SheetName))
                {
                    foreach (Worksheet sheet in workbook.Worksheets)
                    {
                        // Names are compared exactly, case and spaces included, and the first
                        // match wins.
                        if (sheet.Name == SheetName)
                        {
                            worksheet = sheet;
                            // On a named sheet, the header is read from zero-based row 4, the
                            // fifth row.
                            FirstRow = 4;
                            break;
                        }
                    }
                }
                Cells cells = worksheet.Cells;
                ExportTableOptions options = new ExportTableOptions();
                // With ExportColumnName on, the first exported row becomes the DataTable's column
                // names instead of data.
                options.ExportColumnName = true;
                options.ExportAsString = true; //启用字符串格式导出数据
                // The row count is MaxDataRow + 1 and the column count MaxColumn + 1, both counted
                // from the start of the sheet whatever FirstRow is; MaxDataRow is the zero-based
                // index of the last row that holds data.
                Table = cells.ExportDataTable(FirstRow, FirstColumn, cells.MaxDataRow + 1, cells.MaxColumn + 1, options);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Null or whitespace gives an empty string; otherwise line breaks and all spaces are
        /// removed, full-width parentheses become ASCII ones and the text is lower-cased, so "Gross
        /// Weight（KG）\r\n" becomes "grossweight(kg)". Tabs survive except at the ends, where Trim
        /// removes them, and ToLower follows the current culture.
        /// </summary>
        public static string NormalizeColumn(string colName)
        {
            if (string.IsNullOrWhiteSpace(colName))
                return string.Empty;
            return colName
                .Replace("\r", "")
                .Replace("\n", "")
                .Replace("（", "(")
                .Replace("）", ")")
                .Replace(" ", "")
                .Trim()
                .ToLower();
        }


        /// <summary>
        /// 读取Excel文件到DataTable,以及图片
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="Table"></param>
        public static void ReadExcelAndImg(string FilePath, ref DataTable Table, ref List<BatchWaybillImage> ts, int RowInex = 0)
        {
            try
            {
                int FirstColumn = 0;
                Workbook workbook = new Workbook(FilePath);
                // Always reads the first sheet; RowInex is the zero-based row that holds the
                // header.
                Worksheet worksheet = workbook.Worksheets[0];

                Cells cells = worksheet.Cells;
                ExportTableOptions options = new ExportTableOptions();
                options.ExportColumnName = true;
                options.ExportAsString = true; //启用字符串格式导出数据
                // The row count runs from RowInex through the last data row, MaxDataRow - RowInex
                // + 1; e.g. RowInex 2 and MaxDataRow 10 give 9 sheet rows, the first of which
                // becomes the column names, leaving 8 data rows.
                Table = cells.ExportDataTable(RowInex, FirstColumn, cells.MaxDataRow - RowInex + 1, cells.MaxColumn + 1, options);

                var Pictures = worksheet.Pictures;
                // Every picture on the sheet is collected and appended to ts without clearing it,
                // so ts must already exist.
                foreach (Picture pic in Pictures)
                {
                    BatchWaybillImage image = new BatchWaybillImage();
                    int row = pic.LowerRightRow;
                    int column = pic.LowerRightColumn;
                    // The row is the picture's lower-right anchor row counted from the header row,
                    // so a picture ending on the first data row gets 1, which is DataTable row 0.
                    image.row = pic.LowerRightRow - RowInex;
                    // Sets the size to 400 by 400 before ChangeToImage renders the picture.
                    pic.Height = 400;
                    pic.Width = 400;
                    image.WaybillImage = ChangeToImage(pic); //直接存储Pic在图片处的画布
                    ts.Add(image);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Excel转换图片
        /// </summary>
        /// <param name="pic"></param>
        /// <returns></returns>
        private static System.Drawing.Image ChangeToImage(Aspose.Cells.Drawing.Picture pic)
        {
            // Renders the picture in its own image format into a memory stream, then wraps that
            // stream in a GDI+ Bitmap.
            Aspose.Cells.Rendering.ImageOrPrintOptions imgOption = new Aspose.Cells.Rendering.ImageOrPrintOptions();
            //获取图片格式
            imgOption.ImageFormat = pic.ImageFormat;
            //创建内存流
            MemoryStream ms = new MemoryStream();
            //转存pic为Bitmap
            pic.ToImage(ms, imgOption);
            // The stream stays open because a Bitmap built from a stream needs that stream for as
            // long as the image lives.
            return new Bitmap(ms);
        } //end of ChangeToImg 

        /// <summary>
        /// 读取Excel文件，指定坐标，对应DataTable
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="Table"></param>
        public static void ReadExcelFileFromRow(string FilePath, ref DataTable Table, int FirstRow, int FirstColumn)
        {
            try
            {

                // Reads the first sheet starting at the caller's FirstRow and FirstColumn; that
                // first row becomes the column names.
                Workbook workbook = new Workbook(FilePath);
                Worksheet worksheet = workbook.Worksheets[0];

                Cells cells = worksheet.Cells;
                ExportTableOptions options = new ExportTableOptions();
                options.ExportColumnName = true;
                options.ExportAsString = true; //启用字符串格式导出数据
                // The size passed is the row and column count of the whole used range, not reduced
                // by FirstRow or FirstColumn.
                Table = cells.ExportDataTable(FirstRow, FirstColumn, cells.MaxDataRow + 1, cells.MaxColumn + 1, options);


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
