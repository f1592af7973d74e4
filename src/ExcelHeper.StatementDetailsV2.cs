/*
 * Builds an account-statement workbook from a template: each waybill's matching fee entries from
 * the dynamic result list become numbered detail rows, and the first waybill supplies the header
 * cells. Detail rows go into a DataTable whose columns are named arbitrarily, because the table is
 * imported by position at A17 without headers. The grand total, its currency unit and the bank
 * description lines are then placed at offsets derived from the count of detail rows. The workbook
 * is saved beside the export path with an .xlsx extension.
 */
using Aspose.Cells;
using Aspose.Cells.Drawing;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        public static bool ExportAccountStatementDetails_V2(UserSession userSession, string TemplatePath, string ExportPath, List<V_WayBillModel> lstWayBill, CustomerModel customerModel, List<BankAccountModel> bankModels, List<object> lstResult)
        {
            // The method either returns true after the save or lets the exception propagate,
            // because the catch block rethrows.
            bool IsTrue = false;
            try
            {
                // Header cells are filled from the first waybill only. An empty list throws here,
                // and that exception reaches the caller.
                V_WayBillModel waybillmodel = lstWayBill[0];
                // Starts at 1 and gains one per detail row. For N rows it ends at N+1, which
                // positions the total just below the last detail row.
                int BankLength = 1;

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
                dataTable.Columns.Add("x", typeof(string));
                // Running sequence number for the first column, continuous across all waybills.
                int sort = 1;

                // Starts as the customer's symbol. Each fee entry below may overwrite it, so the
                // last entry that sets it decides the unit shown beside the total.
                string Unit = customerModel.SysMBOL;
                decimal SST = waybillmodel.SST ?? 0;

                foreach (var item in lstWayBill)
                {
                    // Fee entries are matched to the waybill through a runtime Id lookup. A
                    // waybill with no entries adds no rows, and its TotalAmount is left untouched
                    // but still counted in the grand total.
                    var query = lstResult.Where(r => ((dynamic)r).Id == item.Id);
                    if (query.Any())
                    {
                        var totalAmt = 0;
                        // Reset before accumulating, so the total reflects only this waybill's
                        // matched entries.
                        item.TotalAmount = 0;
                        foreach (dynamic waybill in query)
                        {
                            BankLength++;
                            if (totalAmt == 0)
                            {
                                // For the shipping method matching this literal, column 7 holds
                                // Volume and column 8 holds the charge quantity. The other branch
                                // puts the quantity or Volume in column 7 and Weight in column 8.
                                if (item.ShippingMethodName == "空运")
                                {
                                    dataTable.Rows.Add(new object[]
                                   {
                                        sort++,
                                        ToolClass.Transformation.ToDate(item.StorageDate).ToString("yyyy-MM-dd"),
                                        waybill.FNAME,
                                        item.Number,
                                        item.GoodsName,
                                        item.QTY,
                                        item.Volume,
                                        waybill.ChargeQuantity.ToString(CommonDALHelper.GetDecimalDigitString()),
                                        "单",
                                        waybill.UnitPrice,
                                        waybill.Amount,
                                        waybill.Remark
                                   });
                                }
                                else
                                {
                                    dataTable.Rows.Add(new object[]
                                   {
                                        sort++,
                                        ToolClass.Transformation.ToDate(item.StorageDate).ToString("yyyy-MM-dd"),
                                        waybill.FNAME,
                                        item.Number,
                                        item.GoodsName,
                                        item.QTY,
                                        userSession.LoginCompany == "lanrerio" ? item.Volume : waybill.ChargeQuantity.ToString(CommonDALHelper.GetDecimalDigitString()),
                                        item.Weight,
                                        "单",
                                        waybill.UnitPrice,
                                        waybill.Amount,
                                        waybill.Remark
                                   });
                                }
                            }
                            else
                            {
                                // Continuation rows leave quantity, measure, unit and price blank
                                // and carry only the fee amount and remark.
                                dataTable.Rows.Add(new object[]
                                   {
                                        sort++,
                                        ToolClass.Transformation.ToDate(item.StorageDate).ToString("yyyy-MM-dd"),
                                        waybill.FNAME,
                                        item.Number,
                                        item.GoodsName,
                                        "",
                                        "",
                                        "",
                                        "",
                                        "",
                                        waybill.Amount,
                                        waybill.Remark
                                   });
                            }
                            //合计费用，需转换
                            if (waybill.IsOriginal == "R")
                            {
                                Unit = "RMB";
                            }
                            else if (!string.IsNullOrWhiteSpace(waybill.SysmBol))
                            {
                                Unit = waybill.SysmBol;
                            }
                            item.TotalAmount += StringHelper.ToDecimal(waybill.Amount);
                        }
                    }
                }

                // For this login company, any final unit other than RMB or CNY switches to the
                // template variant without the picture. This only happens when the path contains
                // that exact template file name.
                if (userSession.LoginCompany == "lanrerio")
                {
                    if (Unit != "RMB" && Unit != "CNY")  // Rmb显示印章
                    {
                        //不显示印章。
                        TemplatePath = TemplatePath.Replace("dAccountStatementTemplate_QS.xlsx", "dAccountStatementTemplate_QS_NoPic.xlsx");
                    }
                }
                var workbook = new Workbook(TemplatePath);
                var worksheet = workbook.Worksheets[0];
                worksheet.Cells[1, 3].PutValue(waybillmodel.ShippingChannelName);
                if (!string.IsNullOrWhiteSpace(waybillmodel.LoadingDate))
                {
                    worksheet.Cells[2, 3].PutValue(ToolClass.Transformation.ToDate(waybillmodel.LoadingDate).ToString("yyyy-MM-dd"));
                }
                else
                {
                    worksheet.Cells[2, 3].PutValue(ToolClass.Transformation.ToDate(waybillmodel.DeliveryDate).ToString("yyyy-MM-dd"));
                }

                worksheet.Cells[4, 3].PutValue(waybillmodel.Marks);
                worksheet.Cells[4, 8].PutValue(DateTime.Now.ToString("yyyy-MM-dd"));
                if (!string.IsNullOrWhiteSpace(waybillmodel.CompanyName))
                    worksheet.Cells[5, 3].PutValue(waybillmodel.CompanyName);
                else
                    worksheet.Cells[5, 3].PutValue(waybillmodel.CustomerName);
                // The statement number is a fixed prefix plus the current time to the minute.
                worksheet.Cells[5, 8].PutValue("ZTINV" + DateTime.Now.ToString("yyyyMMddHHmm"));
                worksheet.Cells[7, 3].PutValue(waybillmodel.WaybillAdress);
                worksheet.Cells[8, 3].PutValue(waybillmodel.BillRemarks);
                worksheet.Cells[10, 3].PutValue(waybillmodel.ShipmentName);
                worksheet.Cells[10, 8].PutValue(waybillmodel.StartDate);
                worksheet.Cells[11, 3].PutValue(waybillmodel.PortName);
                worksheet.Cells[11, 8].PutValue(waybillmodel.EstimatedArrivalDate);
                worksheet.Cells[12, 3].PutValue(waybillmodel.InsideNO);
                // A17 is zero-based row 16, so N detail rows occupy rows 16 through 15+N.
                worksheet.Cells.ImportDataTable(dataTable, false, "A17");
                // With BankLength = N+1, the total lands at row 17+N and the unit at row 18+N,
                // both in column J. For example, with 3 rows the total goes in row 20 and the unit
                // in row 21.
                worksheet.Cells[16 + BankLength, 9].PutValue(lstWayBill.Sum(r => ToolClass.Transformation.ToDecimal(r.TotalAmount)));
                worksheet.Cells[17 + BankLength, 9].PutValue(Unit);
                dataTable = new DataTable();
                dataTable.Columns.Add("BankDescribe", typeof(string));

                foreach (var bank in bankModels)
                {
                    dataTable.Rows.Add(new object[]
                    {
                        bank.BankDescribe
                    });
                }
                // Bank lines start at "A" + (21+N), which is zero-based row 20+N. This is the same
                // start row that the merge loop computes as 19 + BankLength + i.
                worksheet.Cells.ImportDataTable(dataTable, false, "A" + (20 + BankLength));
                for (int i = 0; i < bankModels.Count; i++)
                {
                    // Each bank line spans a single row merged across the first 11 columns.
                    worksheet.Cells.Merge(19 + BankLength + i, 0, 1, 11);
                }
                // Removes the template row just after the last bank line.
                worksheet.Cells.DeleteRow(19 + BankLength + bankModels.Count);
                string fileName = Path.GetFileName(ExportPath);
                string fileExt = Path.GetExtension(ExportPath);
                // The export file's extension is substituted with .xlsx, so a path already ending
                // in .xlsx is unchanged.
                string fileNewPath = ExportPath.Replace(fileExt, ".xlsx");
                workbook.Save(fileNewPath);
                IsTrue = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return IsTrue;
        }
    }
}
