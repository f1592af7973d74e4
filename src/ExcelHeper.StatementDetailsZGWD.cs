/*
 * Fills the first sheet of an Excel template with a statement of waybill charges and saves it as
 * .xlsx. It writes today's date and the first waybill's customer name into the header. It then
 * builds a ten-column table with one row per receivable of each waybill, appends a total row, and
 * imports the table at A5. Cell I3 gets the outstanding balance.
 */
using Aspose.Cells;
using MIROVIA.Services.LY.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;


namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {

        #region

        /// <summary>
        /// 提单费用清单
        /// </summary>

        public static bool ExportAccountStatementDetails_ZG_WD(UserSession userSession, string TemplatePath, string ExportPath, List<V_WayBillModel> v_WayBillModel, 
            CustomerModel customerModel, List<BankAccountModel> bankModels,List<object> lstResult)
        {
            // The method only returns true after a successful save; any failure is thrown instead.
            bool result = false;
            try
            {
                Workbook wb = new Workbook(TemplatePath);
                Worksheet excelSheet = wb.Worksheets[0];
                var jzd = v_WayBillModel.FirstOrDefault();
                // An empty waybill list stops here with an exception, before anything is written.
                if (jzd == null)
                {
                    throw new Exception("无数据");
                }
                #region 导Excel

                excelSheet.Cells["I2"].PutValue(DateTime.Now.ToString("yyyy-MM-dd"));
                excelSheet.Cells["B2"].PutValue(jzd.CustomerName);

                DataTable dt = new DataTable();
                // Ten string columns map in order onto sheet columns A through J when imported.
                for (int i = 0; i < 10; i++)
                {
                    dt.Columns.Add("c" + i.ToString(), typeof(string));
                }
                decimal heji = 0;
                decimal jianqu = 0;
                // The currency code shown in I3 comes from the first receivable found, even if
                // later ones use other currencies; with no receivables at all it is null and adds
                // nothing to the text.
                string huibiCode = v_WayBillModel
                    .Where(w => w.ReceivableList != null)
                    .SelectMany(w => w.ReceivableList)
                    .Select(r => r.CurrencyNumber)
                    .FirstOrDefault();
                foreach (var item in v_WayBillModel)
                {
                    if (item.ReceivableList != null && item.ReceivableList.Count > 0)
                    {
                        foreach (var item1 in item.ReceivableList)
                        {
                            DataRow dataRow = dt.NewRow();
                            dataRow[0] = item.LoadingDate;
                            dataRow[1] = item.InsideNO;
                            dataRow[2] = item.ExternalNO;
                            dataRow[3] = item.STOCKNAME;
                            dataRow[4] = item.PortName;
                            dataRow[5] = item.CabinetTypeName;
                            dataRow[6] = item1.ExpenseTypeName;
                            dataRow[7] = item1.CurrencyName;
                            dataRow[8] = item1.Amount;
                            dataRow[9] = item1.BillRemarks;
                            dt.Rows.Add(dataRow);
                            // Null amounts and write-offs count as zero in both running sums.
                            heji += item1.Amount.GetValueOrDefault();
                            jianqu += item1.WriteOffAmount.GetValueOrDefault();
                        }
                    }
                    else
                    {
                        // A waybill without receivables still gets one row, with only its waybill
                        // columns filled.
                        DataRow dataRow = dt.NewRow();
                        dataRow[0] = item.LoadingDate;
                        dataRow[1] = item.InsideNO;
                        dataRow[2] = item.ExternalNO;
                        dataRow[3] = item.STOCKNAME;
                        dataRow[4] = item.PortName;
                        dataRow[5] = item.CabinetTypeName;
                        dt.Rows.Add(dataRow);
                    }
                }

                // The total row puts its label in column H and the gross amount sum in column I.
                DataRow row = dt.NewRow();
                row[7] = "合计";
                row[8] = heji;
                dt.Rows.Add(row);
                // For example, amounts 100 and 50 with a write-off of 30 give 120, appended
                // directly after the currency code.
                excelSheet.Cells["I3"].PutValue(huibiCode + (heji - jianqu).ToString());
                // The column headers are not imported, so data starts exactly at row 5.
                excelSheet.Cells.ImportDataTable(dt, false, "A5");

                string ext = Path.GetExtension(ExportPath);
                string newPath = ExportPath.Replace(ext, ".xlsx");
                // DeleteRow takes a zero-based index, so with 3 table rows (indices 4 to 6) this
                // removes index 7, the first row after the table.
                int rowCount = 4 + dt.Rows.Count;
                excelSheet.Cells.DeleteRow(rowCount);
                wb.Save(newPath);
                result = true;
                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion


    }
}
