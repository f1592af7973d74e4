/*
 * Builds a one-waybill account statement by filling an Excel template with Aspose.Cells and saving
 * it as .xlsx. Fee rows in lstResult whose Id matches the waybill become a table pasted at A20,
 * and their amounts are summed back onto the waybill model. Header cells are copied straight from
 * the waybill. The totals, currency, user name and bank block go below the fee rows, at offsets
 * set by a row counter. Each bank row is merged across the first nine columns, and the template
 * row after them is deleted.
 */
using Aspose.Cells;
using Aspose.Cells.Drawing;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Model;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// Returns true once the file is saved; any exception is rethrown to the caller, so false
        /// is never returned.
        /// </summary>
        public static bool ExportAccountStatementDetails_ZG_V2(UserSession userSession,string TemplatePath, string ExportPath, V_WayBillModel v_WayBillModel, CustomerModel customerModel, List<BankAccountModel> bankModels, List<dynamic> lstResult)
        {
            bool result = false;
            try
            {
                DataTable table = new DataTable();
                // Row counter that starts at 1 and grows by one per fee row; every cell placed
                // after the fee table is offset by it.
                int num = 1;
                table.Columns.Add("q", typeof(string));
                table.Columns.Add("w", typeof(string));
                table.Columns.Add("e", typeof(string));
                table.Columns.Add("r", typeof(string));
                table.Columns.Add("t", typeof(string));
                table.Columns.Add("y", typeof(string));
                table.Columns.Add("u", typeof(string));
                table.Columns.Add("i", typeof(string));
                table.Columns.Add("o", typeof(string));
                // Sequence number written in the first column of each fee row, starting at 1.
                int num2 = 1;
                var res = lstResult.Where(r => r.Id == v_WayBillModel.Id);
                // Currency shown under the total; it starts as the customer's symbol and each fee
                // row may overwrite it, so the last row decides.
                string text = customerModel.SysMBOL;
                if (res.Any())
                {
                    // Totals are reset only when matching rows exist; with none, the waybill keeps
                    // its incoming totals and the fee table stays empty.
                    v_WayBillModel.TotalAmount = 0;
                    v_WayBillModel.BaseCurrencyAmountTotal = 0;
                    foreach (var re in res)
                    {
                        num++;
                        // The exchange-rate column shows 1 for rows flagged "O", otherwise the
                        // row's own rate.
                        table.Rows.Add(num2, re.FNAME, "单", re.SysmBol, re.UnitPrice, re.ChargeQuantity.ToString(CommonDALHelper.GetDecimalDigitString()), re.Amount, ((re.IsOriginal == "O") ? 1 : re.ExchangeRate), re.Remark);
                        num2++;
                        if (re.IsOriginal == "R")
                        {
                            text = "RMB";
                        }
                        else if (!string.IsNullOrWhiteSpace((string)re.SysmBol))
                        {
                            text = (string)re.SysmBol;
                        }

                        v_WayBillModel.TotalAmount += StringHelper.ToDecimal(re.Amount);
                        v_WayBillModel.BaseCurrencyAmountTotal += StringHelper.ToDecimal(re.BaseCurrencyAmount);
                    }
                }

                // For this login company, a currency other than RMB or CNY switches to the NoPic
                // template, but only if the path contains that exact template file name.
                if (userSession.LoginCompany == "骐盛" && text != "RMB" && text != "CNY")
                {
                    TemplatePath = TemplatePath.Replace("dAccountStatementTemplate_QSZG.xlsx", "dAccountStatementTemplate_QSZG_NoPic.xlsx");
                }
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet ws = workbook.Worksheets[0];
                ws.Cells[1, 3].PutValue(v_WayBillModel.ShippingChannelName);
                // The printed date is the loading date when present, else the delivery date.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.LoadingDate))
                {
                    ws.Cells[2, 3].PutValue(Transformation.ToDate(v_WayBillModel.LoadingDate).ToString("yyyy-MM-dd"));
                }
                else
                {
                    ws.Cells[2, 3].PutValue(Transformation.ToDate(v_WayBillModel.DeliveryDate).ToString("yyyy-MM-dd"));
                }

                ws.Cells[4, 3].PutValue(v_WayBillModel.Marks);
                ws.Cells[5, 3].PutValue(v_WayBillModel.CustomerName);
                ws.Cells[4, 7].PutValue(DateTime.Now.ToString("yyyy-MM-dd"));
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.CompanyName))
                {
                    ws.Cells[5, 3].PutValue(v_WayBillModel.CompanyName);
                }
                else
                {
                    ws.Cells[5, 3].PutValue(v_WayBillModel.CustomerName);
                }

                // The statement number is a fixed prefix plus the current time to the minute, so
                // two exports in the same minute get the same number.
                ws.Cells[5, 7].PutValue("ZTINV" + DateTime.Now.ToString("yyyyMMddHHmm"));
                ws.Cells[6, 3].PutValue(v_WayBillModel.GoodsName);
                ws.Cells[7, 3].PutValue((object)v_WayBillModel.QTY);
                ws.Cells[8, 3].PutValue(v_WayBillModel.Address);
                ws.Cells[9, 3].PutValue(v_WayBillModel.WaybillAdress);                
                ws.Cells[10, 3].PutValue(v_WayBillModel.BillRemarks);
                ws.Cells[12, 3].PutValue(v_WayBillModel.LadingNo);
                ws.Cells[12, 7].PutValue(v_WayBillModel.ShipmentName);
                ws.Cells[13, 3].PutValue(v_WayBillModel.CMHC);
                ws.Cells[13, 7].PutValue(v_WayBillModel.PortName);
                ws.Cells[14, 3].PutValue(v_WayBillModel.CabinetTypeName);
                ws.Cells[14, 7].PutValue(v_WayBillModel.StartDate);
                ws.Cells[15, 3].PutValue(v_WayBillModel.ExternalNO);
                ws.Cells[15, 7].PutValue(v_WayBillModel.EstimatedArrivalDate);
                // A20 is zero-based row 19; with three fee rows num is 4 and the rows fill
                // zero-based rows 19 to 21.
                ws.Cells.ImportDataTable(table, isFieldNameShown: false, "A20");
                double num3 = (double)(v_WayBillModel.BaseCurrencyAmountTotal ?? default(decimal));
                // For this login company, the base-currency total, rounded to 2 places, goes in
                // column E; with num 4 that is E24, the same row as the total amount, with the
                // yuan sign in E25.
                if(userSession.LoginCompany == "顺意达")
                {
                    ws.Cells["E" + (20 + num).ToString()].PutValue(Math.Round(num3, 2));
                    ws.Cells["E" + (21 + num).ToString()].PutValue("￥");
                }
                // Column 8 is column I; with num 4 the total lands on zero-based row 23, the
                // currency on row 24 and the user name on row 31.
                ws.Cells[19 + num, 8].PutValue((object)v_WayBillModel.TotalAmount);
                ws.Cells[20 + num, 8].PutValue(text);
                ws.Cells[27 + num, 8].PutValue(userSession.UserName);
                table = new DataTable();
                table.Columns.Add("BankDescribe", typeof(string));
                foreach (BankAccountModel bankModel in bankModels)
                {
                    table.Rows.Add(bankModel.BankDescribe);
                }
                // Bank descriptions start at A(23+num), which is zero-based row 22+num, the same
                // row where the merge loop begins.
                ws.Cells.ImportDataTable(table, isFieldNameShown: false, "A" + (23 + num).ToString());
                for (int num4 = 0; num4 < bankModels.Count; num4++)
                {
                    ws.Cells.Merge(22 + num + num4, 0, 1, 9);
                }
                // Removes the row right after the last bank row; with num 4 and two banks that is
                // zero-based row 28.
                ws.Cells.DeleteRow(22 + num + bankModels.Count);
                string fileExt = Path.GetExtension(ExportPath);
                // Replace swaps every occurrence of the extension text in the path, not only the
                // final suffix.
                string text3 = ExportPath.Replace(fileExt, ".xlsx");
                workbook.Save(text3);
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
