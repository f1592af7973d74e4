/*
 * Fills a statement template with the customer and the invoice number and date in header cells. It
 * then adds one row per waybill starting at A6 and a TOTAL row that sums the money and quantity
 * columns, and saves the workbook as .xlsx. The first waybill supplies the customer and the
 * currency, so the list must not be empty.
 */
using Aspose.Cells;
using System;
using System.Data;
using System.IO;
using System.Linq;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// 导出对账单(六象)
        /// </summary>
        public static void ExportAccountStatement_LiuXiang(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            Workbook workbook = new Workbook(TemplatePath);
            Worksheet sheet = workbook.Worksheets[0];
            var waybills = accountStatementModel.v_WayBillModels;

            // Cell indices are zero-based, so [2,1] is B3, [2,11] is L3 and [3,11] is L4.
            sheet.Cells[2, 1].PutValue("TO : " + waybills[0].CustomerName);
            // The invoice number is built from the current time, to the minute.
            sheet.Cells[2, 11].PutValue("INV" + DateTime.Now.ToString("yyMMdd-HHmm"));
            sheet.Cells[3, 11].PutValue(DateTime.Now.ToString("yyyy/MM/dd"));

            // The column order sets the sheet columns A to N, and the total loop below addresses
            // them by these indices.
            DataTable dt = new DataTable();
            dt.Columns.Add("No", typeof(string));
            dt.Columns.Add("CreateDate", typeof(string));
            dt.Columns.Add("InsideNO", typeof(string));
            dt.Columns.Add("Marks", typeof(string));
            dt.Columns.Add("GoodsName", typeof(string));
            dt.Columns.Add("QTY", typeof(int));
            dt.Columns.Add("Volume", typeof(decimal));
            dt.Columns.Add("Weight", typeof(decimal));
            dt.Columns.Add("CurrencyNumber", typeof(string));
            dt.Columns.Add("UnitPrice", typeof(string));
            dt.Columns.Add("Freight", typeof(decimal));
            dt.Columns.Add("OtherTotalCost", typeof(decimal));
            dt.Columns.Add("TotalAmount", typeof(decimal));
            dt.Columns.Add("ReciveRemarks", typeof(string));
            for (int i = 0; i < waybills.Count; i++)
            {
                // Only the date part of CreateDate before the first space is kept. The reference
                // is "InsideNO/Number", for example "C01/W9", or just the Number when InsideNO is
                // blank.
                V_WayBillModel w_Model = waybills[i];
                // Other charges are what the total holds beyond the freight.
                dt.Rows.Add(i + 1, w_Model.CreateDate?.Split(' ')[0], string.IsNullOrWhiteSpace(w_Model.InsideNO) ? w_Model.Number : w_Model.InsideNO + "/" + w_Model.Number,
                    w_Model.Marks, w_Model.GoodsName, w_Model.QTY ?? 0, StringHelper.ToDecimal(w_Model.ChargeVolume), w_Model.WWeight ?? 0, w_Model.CurrencyNumber, w_Model.UnitPrice,
                    w_Model.Freight ?? 0, (w_Model.TotalAmount ?? 0) - (w_Model.Freight ?? 0), w_Model.TotalAmount ?? 0, w_Model.ReciveRemarks);
            }
            // Rows start at A6, under the template's header row; the totals row follows the last one.
            sheet.Cells.ImportDataTable(dt, false, "A6");
            // Data rows occupy indices 5 to 4+n, so the totals sit at 5+n. With 3 waybills the
            // data fills rows 6 to 8 and TOTAL lands in row 9.
            int totalRow = 5 + waybills.Count;
            sheet.Cells[totalRow, 4].PutValue("TOTAL");
            // Indices 5, 6, 7, 10, 11 and 12 are QTY, Volume, Weight, Freight, OtherTotalCost and
            // TotalAmount, which are columns F, G, H, K, L and M.
            foreach (int col in new[] { 5, 6, 7, 10, 11, 12 })
            {
                sheet.Cells[totalRow, col].PutValue(dt.AsEnumerable().Sum(r => Convert.ToDecimal(r[col])));
            }
            // The currency goes in column I, under the CurrencyNumber column.
            sheet.Cells[totalRow, 8].PutValue(waybills[0].CurrencyNumber);

            string FileExt = Path.GetExtension(ExportPath);
            // Replace swaps every occurrence of the extension text in the path, so "a.xls" is
            // saved as "a.xlsx".
            workbook.Save(ExportPath.Replace(FileExt, ".xlsx"));
        }
    }
}
