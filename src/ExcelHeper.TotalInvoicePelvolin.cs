using Aspose.Cells;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        public static string ExportTotalInvoice_Pelvolin(UserSession userSession, string templatePath, string filePath, string fileName, List<ShippingInvoice> containerSendWayBills)
        {
            var result = "";
            try
            {
                //excel vertion 2007, xlsx 
                Workbook workbook = new Workbook(templatePath);

                Worksheet worksheetInvoice;
                // Rows go on the second sheet (zero-based index 1). A template with one sheet gets
                // a new "Sheet2" instead, so the method never fails on sheet count.
                if (workbook.Worksheets.Count >= 2)
                {
                    worksheetInvoice = workbook.Worksheets[1];
                }
                else
                {
                    int index = workbook.Worksheets.Add();

                    worksheetInvoice = workbook.Worksheets[index];
                    worksheetInvoice.Name = "Sheet2";

                }

                // Cell indexes are zero-based. Writing starts at row 1, so row 0 of the template
                // is never overwritten. Every InsertRow pushes the rows below it down, so later
                // groups always land after the rows written earlier.
                int dataStart = 1;

                // Shipments sharing Marks, InsideNO, CompanyId and InvoiceNo make one invoice
                // block. Blocks are written in Marks order.
                var groupInvoice = containerSendWayBills.GroupBy(g => new { g.Marks, g.InsideNO, g.CompanyId, g.InvoiceNo }).OrderBy(g => g.Key.Marks).ToList();

                foreach (var g in groupInvoice)
                {
                    // Sorting by UnitPrice makes invoiceItems[0] the lowest-priced shipment. The
                    // invoice number, marks and date for the whole block come from that one item.
                    var invoiceItems = g.OrderBy(x => x.UnitPrice).ToList();
                    // Groups from GroupBy always hold at least one element, so this only protects
                    // the [0] access.
                    if (invoiceItems.Count == 0) continue;
                    var invoiceItemData = invoiceItems[0];

                    var exportIoDate = "";
                    if (invoiceItemData.ExportIoDate == null)
                    {
                        var now = DateTime.Now;
                        exportIoDate = now.ToString("dd/M/yyyy");
                        // This sets the date on the caller's object, so the list passed in changes
                        // as a side effect.
                        invoiceItemData.ExportIoDate = now;
                    }
                    else
                    {
                        exportIoDate = invoiceItemData.ExportIoDate.Value.ToString("dd/M/yyyy");
                    }
                    var invoiceNo = invoiceItemData.InvoiceNo;

                    // Only positive Ids are sent, each once, as a comma-separated list. If every
                    // Id is 0 or less, the list is empty.
                    var ids = String.Join(",", invoiceItems.Where(w => w.Id > 0).Select(w => w.Id.ToString()).Distinct().ToArray());
                    // The date written to the sheet is the value this call returns, not the one
                    // computed above. ContainerId.Value throws when ContainerId is null.
                    exportIoDate = ContainerDALHelper.UpdateExportIoDate(ids, invoiceItemData.ContainerId.Value, null);

                    // Each distinct (UnitPrice, Unit) pair among the shipments with Freight above
                    // 0 becomes one freight row, in ascending price order. Shipments with no
                    // freight add no freight row, but they still get the charge rows below.
                    var groupOVOField = invoiceItems.Where(x => x.Freight > 0).GroupBy(x => new { x.UnitPrice, x.Unit }).OrderBy(x => x.Key.UnitPrice).ToList();
                    //海运费

                    foreach (var t in groupOVOField)
                    {
                        worksheetInvoice.Cells.InsertRow(dataStart);
                        // Every new row copies the template row, which sits just below it after the
                        // insertion, so it keeps that row's layout. The cells set below then
                        // overwrite the copied values.
                        worksheetInvoice.Cells.CopyRow(worksheetInvoice.Cells, dataStart + 1, dataStart);
                        worksheetInvoice.Cells[dataStart, 0].PutValue(invoiceNo); //第1列 - 单据号    |  P00008/0003                   E
                        worksheetInvoice.Cells[dataStart, 2].PutValue(exportIoDate);  //第3列 - 进销日期    |  2019-01-22                        E
                        worksheetInvoice.Cells[dataStart, 3].PutValue(invoiceItemData.Marks);//第4列 - 唛头        |  TFY  ABJ  ABJ AET-183  C        
                        worksheetInvoice.Cells[dataStart, 36].PutValue("500-100");//第37列 - 部门       |  国内部-物流       
                        worksheetInvoice.Cells[dataStart, 38].PutValue("OVERSEA FREIGHT");//第39列 - 产品代码   |  500102150210      
                        // Quantity and amount are totals over the band. For example, shipments of
                        // 10 and 5 CBM at 2630 give a quantity of 15 and an amount equal to the
                        // sum of their Freight values. A null volume or freight counts as 0.
                        worksheetInvoice.Cells[dataStart, 41].PutValue(t.Sum(x => x.ChargeVolume ?? 0));//第42列 - 数量       |  872.71            
                        worksheetInvoice.Cells[dataStart, 42].PutValue(t.Key.Unit);//第43列 - 交易单位   |  CBM                               M
                        worksheetInvoice.Cells[dataStart, 43].PutValue(t.Key.UnitPrice ?? 0);//第44列 - 单价       |  2630                              T      
                        worksheetInvoice.Cells[dataStart, 48].PutValue(t.Sum(x => x.Freight ?? 0));//第49列 - 交易额金额  |  2294222.3 
                        worksheetInvoice.Cells[dataStart, 53].PutValue("ST");//第54列 - 币种       |  人民币                            FIXED                      VALUE：ST 
                        dataStart++;
                    }

                    // Charge rows come after all freight rows of the block and are written one
                    // shipment at a time. For each shipment the order is delivery, insurance,
                    // reimbursement, then collect charge, and a charge of 0 or null adds no row.
                    foreach (var r in invoiceItems)
                    {
                        //清关费
                        if (r.DeliveryCharge > 0)
                        {
                            worksheetInvoice.Cells.InsertRow(dataStart);
                            worksheetInvoice.Cells.CopyRow(worksheetInvoice.Cells, dataStart + 1, dataStart);
                            worksheetInvoice.Cells[dataStart, 0].PutValue(invoiceNo); //第1列 - 单据号    |  P00008/0003                   E
                            worksheetInvoice.Cells[dataStart, 2].PutValue(exportIoDate);  //第3列 - 进销日期    |  2019-01-22                        E
                            worksheetInvoice.Cells[dataStart, 3].PutValue(r.Marks);//第4列 - 唛头        |  TFY  ABJ  ABJ AET-183  C        
                            worksheetInvoice.Cells[dataStart, 36].PutValue("500-100");//第37列 - 部门       |  国内部-物流       
                            worksheetInvoice.Cells[dataStart, 38].PutValue("LOCAL TRANSPORT");//第39列 - 产品代码   |  500102150210      
                            // Each charge row is a single unit, so the unit price and the amount
                            // are both the charge itself.
                            worksheetInvoice.Cells[dataStart, 41].PutValue(1);//第42列 - 数量       |  872.71            
                            worksheetInvoice.Cells[dataStart, 42].PutValue("UNIT");//第43列 - 交易单位   |  CBM                               M
                            worksheetInvoice.Cells[dataStart, 43].PutValue(r.DeliveryCharge ?? 0);//第44列 - 单价       |  2630                              T      
                            worksheetInvoice.Cells[dataStart, 48].PutValue(r.DeliveryCharge ?? 0);//第49列 - 交易额金额  |  2294222.3 
                            worksheetInvoice.Cells[dataStart, 53].PutValue("ST");//第54列 - 币种       |  人民币                            FIXED                      VALUE：ST 
                            dataStart++;
                        }

                        //保险
                        if (r.InsuranceCost > 0)
                        {
                            worksheetInvoice.Cells.InsertRow(dataStart);
                            worksheetInvoice.Cells.CopyRow(worksheetInvoice.Cells, dataStart + 1, dataStart);
                            worksheetInvoice.Cells[dataStart, 0].PutValue(invoiceNo); //第1列 - 单据号    |  P00008/0003                   E
                            worksheetInvoice.Cells[dataStart, 2].PutValue(exportIoDate);  //第3列 - 进销日期    |  2019-01-22                        E
                            worksheetInvoice.Cells[dataStart, 3].PutValue(r.Marks);//第4列 - 唛头        |  TFY  ABJ  ABJ AET-183  C        
                            worksheetInvoice.Cells[dataStart, 36].PutValue("500-100");//第37列 - 部门       |  国内部-物流       
                            worksheetInvoice.Cells[dataStart, 38].PutValue("INSURANCE");//第39列 - 产品代码   |  500102150210      
                            worksheetInvoice.Cells[dataStart, 41].PutValue(1);//第42列 - 数量       |  872.71            
                            worksheetInvoice.Cells[dataStart, 42].PutValue("UNIT");//第43列 - 交易单位   |  CBM                               M
                            worksheetInvoice.Cells[dataStart, 43].PutValue(r.InsuranceCost ?? 0);//第44列 - 单价       |  2630                              T      
                            worksheetInvoice.Cells[dataStart, 48].PutValue(r.InsuranceCost ?? 0);//第49列 - 交易额金额  |  2294222.3 
                            worksheetInvoice.Cells[dataStart, 53].PutValue("ST");//第54列 - 币种       |  人民币                            FIXED                      VALUE：ST 
                            dataStart++;
                        }
                        //报销
                        if (r.ExtrasAmount > 0)
                        {
                            worksheetInvoice.Cells.InsertRow(dataStart);
                            worksheetInvoice.Cells.CopyRow(worksheetInvoice.Cells, dataStart + 1, dataStart);
                            worksheetInvoice.Cells[dataStart, 0].PutValue(invoiceNo); //第1列 - 单据号    |  P00008/0003                   E
                            worksheetInvoice.Cells[dataStart, 2].PutValue(exportIoDate);  //第3列 - 进销日期    |  2019-01-22                        E
                            worksheetInvoice.Cells[dataStart, 3].PutValue(r.Marks);//第4列 - 唛头        |  TFY  ABJ  ABJ AET-183  C        
                            worksheetInvoice.Cells[dataStart, 36].PutValue("500-100");//第37列 - 部门       |  国内部-物流       
                            worksheetInvoice.Cells[dataStart, 38].PutValue("REIMBURSEMENT");//第39列 - 产品代码   |  500102150210      
                            worksheetInvoice.Cells[dataStart, 41].PutValue(1);//第42列 - 数量       |  872.71            
                            worksheetInvoice.Cells[dataStart, 42].PutValue("UNIT");//第43列 - 交易单位   |  CBM                               M
                            worksheetInvoice.Cells[dataStart, 43].PutValue(r.ExtrasAmount ?? 0);//第44列 - 单价       |  2630                              T      
                            worksheetInvoice.Cells[dataStart, 48].PutValue(r.ExtrasAmount ?? 0);//第49列 - 交易额金额  |  2294222.3 
                            worksheetInvoice.Cells[dataStart, 53].PutValue("ST");//第54列 - 币种       |  人民币                            FIXED                      VALUE：ST 
                            dataStart++;
                        }
                        //到付电
                        if (r.PayCharge > 0)
                        {
                            worksheetInvoice.Cells.InsertRow(dataStart);
                            worksheetInvoice.Cells.CopyRow(worksheetInvoice.Cells, dataStart + 1, dataStart);
                            worksheetInvoice.Cells[dataStart, 0].PutValue(invoiceNo); //第1列 - 单据号    |  P00008/0003                   E
                            worksheetInvoice.Cells[dataStart, 2].PutValue(exportIoDate);  //第3列 - 进销日期    |  2019-01-22                        E
                            worksheetInvoice.Cells[dataStart, 3].PutValue(r.Marks);//第4列 - 唛头        |  TFY  ABJ  ABJ AET-183  C        
                            worksheetInvoice.Cells[dataStart, 36].PutValue("500-100");//第37列 - 部门       |  国内部-物流       
                            worksheetInvoice.Cells[dataStart, 38].PutValue("PAY CHARGE");//第39列 - 产品代码   |  500102150210      
                            worksheetInvoice.Cells[dataStart, 41].PutValue(1);//第42列 - 数量       |  872.71            
                            worksheetInvoice.Cells[dataStart, 42].PutValue("UNIT");//第43列 - 交易单位   |  CBM                               M
                            worksheetInvoice.Cells[dataStart, 43].PutValue(r.PayCharge ?? 0);//第44列 - 单价       |  2630                              T      
                            worksheetInvoice.Cells[dataStart, 48].PutValue(r.PayCharge ?? 0);//第49列 - 交易额金额  |  2294222.3 
                            worksheetInvoice.Cells[dataStart, 53].PutValue("ST");//第54列 - 币种       |  人民币                            FIXED                      VALUE：ST 
                            dataStart++;
                        }
                    }

                }

                // The ".xlsx" extension is always added here, so fileName should be passed without
                // one. Aspose.Cells picks the save format from this extension.
                result = fileName + ".xlsx";
                string fullName = Path.Combine(filePath, result);

                workbook.Save(fullName);
            }
            catch
            {
                // Exceptions are rethrown unchanged, so a failure never returns the empty result.
                // Nothing is saved if any step above throws.
                throw;
            }
            return result;
        }
    }
}
