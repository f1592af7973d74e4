/*
 * Fills Excel templates with waybill and account-statement data using Aspose.Cells and saves each
 * result under an .xlsx name. Every method takes the same path: it opens the template at
 * TemplatePath, uses its first worksheet, writes rows below the template's header area, then swaps
 * ExportPath's extension for .xlsx and saves there. The waybill and simple statement exports write
 * cell by cell at fixed column indexes. The account-statement exports first build a DataTable
 * whose column order decides the sheet layout, import it at a fixed anchor cell, and some then add
 * footer totals. The methods share no state, and userSession is read only by
 * ExportAccountStatement, where the login company changes the columns, the anchor cell and the
 * footer position.
 */
using Aspose.Cells;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// excel操作
    /// </summary>
    public partial class ExcelHeper
    {
        /// <summary>
        /// 导出
        /// </summary>
        public static void ALNOZOExportWaybillZALROVEX(UserSession userSession, List<WayBillExportModel> datas, string TemplatePath, string ExportPath)
        {
            try
            {
                // Loading the template keeps its header row and formatting. Data starts at row
                // index 1, one row per item in datas, so an empty list saves the template with no
                // rows added.
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet sheet1 = workbook.Worksheets[0];
                for (int i = 0; i < datas.Count; i++)
                {
                    // Only the listed column indexes are written, and skipped indexes such as 1, 3
                    // and 5 keep whatever the template holds. Number is written again at index 27,
                    // and GoodsName goes to both 33 and 34.
                    sheet1.Cells[i + 1, 0].PutValue(datas[i].ShippingChannelName);
                    sheet1.Cells[i + 1, 2].PutValue(datas[i].Number);//货运单号
                    sheet1.Cells[i + 1, 4].PutValue(datas[i].Consignees);//收件人
                    sheet1.Cells[i + 1, 6].PutValue(datas[i].Address);//收件地址
                    sheet1.Cells[i + 1, 9].PutValue(datas[i].City);//收件地址
                    sheet1.Cells[i + 1, 10].PutValue(datas[i].State);//收件地址
                    sheet1.Cells[i + 1, 11].PutValue(datas[i].Postcode);//收件地址
                    sheet1.Cells[i + 1, 12].PutValue(datas[i].PortId);
                    sheet1.Cells[i + 1, 13].PutValue(datas[i].Tel);//电话
                    sheet1.Cells[i + 1, 14].PutValue(datas[i].Email);//邮箱
                    sheet1.Cells[i + 1, 15].PutValue(datas[i].Shipper);//Shipper"
                    sheet1.Cells[i + 1, 22].PutValue(datas[i].ShipperTel);//取货电话
                    sheet1.Cells[i + 1, 25].PutValue(datas[i].CurrencyName);//货币代码
                    sheet1.Cells[i + 1, 27].PutValue(datas[i].Number);//"同上内部单号",
                    sheet1.Cells[i + 1, 28].PutValue(datas[i].WaybillWeight);//重量
                    sheet1.Cells[i + 1, 29].PutValue(datas[i].WaybillLength);//长
                    sheet1.Cells[i + 1, 30].PutValue(datas[i].WaybillWidth);//宽
                    sheet1.Cells[i + 1, 31].PutValue(datas[i].WaybillHeight);//高
                    sheet1.Cells[i + 1, 33].PutValue(datas[i].GoodsName);//品名"
                    sheet1.Cells[i + 1, 34].PutValue(datas[i].GoodsName);//"英文品名",
                    sheet1.Cells[i + 1, 35].PutValue(datas[i].ActualDeclaredValue);//"申报值",
                    sheet1.Cells[i + 1, 36].PutValue(datas[i].QTY);//"件数",
                    sheet1.Cells[i + 1, 52].PutValue(datas[i].ClearanceWay);//"清关方式",
                }
                string exportPath = Path.GetFileName(ExportPath); //返回 MyExcel.xls 带格式
                // GetExtension returns the last extension including its dot. Replace then swaps
                // every occurrence of that text in the path, so a.xls becomes a.xlsx.
                string ex = Path.GetExtension(ExportPath); //返回 .xls
                //导出新模板格式
                ExportPath = ExportPath.Replace(ex, ".xlsx");
                // Save picks the output format from the .xlsx extension, so an .xls template still
                // produces an Open XML workbook.
                workbook.Save(ExportPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 导出(华星)
        /// </summary>
        public static void ALNOZOExportWaybillIxdaTra(UserSession userSession, List<WayBillExportModel> datas, string TemplatePath, string ExportPath)
        {
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet sheet1 = workbook.Worksheets[0];
                for (int i = 0; i < datas.Count; i++)
                {
                    // Columns 0 to 17 are filled without gaps, unlike the sparse layout above.
                    // State comes before City and Address here.
                    sheet1.Cells[i + 1, 0].PutValue(datas[i].Number);//货运单号
                    sheet1.Cells[i + 1, 1].PutValue(datas[i].ShippingMethodName);//货类型
                    sheet1.Cells[i + 1, 2].PutValue(datas[i].PortName);//始发口岸
                    sheet1.Cells[i + 1, 3].PutValue(datas[i].Consignees);//收件人
                    sheet1.Cells[i + 1, 4].PutValue(datas[i].State);//收件地址
                    sheet1.Cells[i + 1, 5].PutValue(datas[i].City);//收件地址
                    sheet1.Cells[i + 1, 6].PutValue(datas[i].Address);//收件地址
                    sheet1.Cells[i + 1, 7].PutValue(datas[i].Tel);//电话
                    sheet1.Cells[i + 1, 8].PutValue(datas[i].Email);//邮箱
                    sheet1.Cells[i + 1, 9].PutValue(datas[i].Postcode);//收件邮编
                    sheet1.Cells[i + 1, 10].PutValue(datas[i].WaybillWeight);//重量
                    sheet1.Cells[i + 1, 11].PutValue(datas[i].WaybillLength);//长
                    sheet1.Cells[i + 1, 12].PutValue(datas[i].WaybillWidth);//宽
                    sheet1.Cells[i + 1, 13].PutValue(datas[i].WaybillHeight);//高
                    sheet1.Cells[i + 1, 14].PutValue(datas[i].GoodsName);//品名"
                    sheet1.Cells[i + 1, 15].PutValue(datas[i].GoodsName);//"英文品名",
                    sheet1.Cells[i + 1, 16].PutValue(datas[i].ActualDeclaredValue);//"申报值",
                    // A null QTY is written as 0, so the count cell always gets a number.
                    sheet1.Cells[i + 1, 17].PutValue(datas[i].QTY != null ? datas[i].QTY : 0);//"件数",
                }
                string ex = Path.GetExtension(ExportPath); //返回 .xls
                //导出新模板格式
                ExportPath = ExportPath.Replace(ex, ".xlsx");
                // The path is changed to .xlsx the same way as in the export above.
                workbook.Save(ExportPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 导出对账单 GO
        /// </summary>
        public static void ExportStatement(UserSession userSession, List<V_WayBillModel> datas, string TemplatePath, string ExportPath)
        {
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet sheet1 = workbook.Worksheets[0];
                for (int i = 0; i < datas.Count; i++)
                {
                    // Row index 0 stays as the template header. Column index 10 is never written,
                    // so it keeps whatever the template has there.
                    sheet1.Cells[i + 1, 0].PutValue(datas[i].InsideNO);
                    sheet1.Cells[i + 1, 1].PutValue(datas[i].Marks);
                    sheet1.Cells[i + 1, 2].PutValue(datas[i].QTY);
                    sheet1.Cells[i + 1, 3].PutValue(datas[i].Volume);
                    sheet1.Cells[i + 1, 4].PutValue(datas[i].ChargeVolume);
                    sheet1.Cells[i + 1, 5].PutValue(datas[i].UnitPrice);
                    // Each nullable amount from column 6 onward becomes 0 when null. QTY, Volume,
                    // ChargeVolume and UnitPrice are written with no default.
                    sheet1.Cells[i + 1, 6].PutValue(datas[i].ActualDeclaredValue != null ? datas[i].ActualDeclaredValue : 0);
                    sheet1.Cells[i + 1, 7].PutValue(datas[i].Freight != null ? datas[i].Freight : 0);
                    sheet1.Cells[i + 1, 8].PutValue(datas[i].Tax != null ? datas[i].Tax : 0);
                    sheet1.Cells[i + 1, 9].PutValue(datas[i].TotalAmount != null ? datas[i].TotalAmount : 0);
                    sheet1.Cells[i + 1, 11].PutValue(datas[i].PayCharge != null ? datas[i].PayCharge : 0);
                }
                string exportPath = Path.GetFileName(ExportPath); //返回 MyExcel.xls 带格式
                string ex = Path.GetExtension(ExportPath); //返回 .xls
                //导出新模板格式
                ExportPath = ExportPath.Replace(ex, ".xlsx");
                // Saved under an .xlsx name like every other export here.
                workbook.Save(ExportPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 导出账单
        /// </summary>
        public static void ExportAccountStatement_IxmeVia(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet sheet1 = workbook.Worksheets[0];

                // 创建新的DataTable来填充Excel
                DataTable dt = new DataTable();
                // Columns import in the order they are added. Anchored at B11, Number lands in B,
                // GoodsName in C, ETA in D, Qty in E, AllQty in F, AllVolume in G, UnitPrice in H
                // and Total in I.
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("ETA", typeof(string));
                dt.Columns.Add("Qty", typeof(string));
                // AllQty, AllVolume and Total are decimal copies used by the sums below. Qty keeps
                // the quantity as text for display.
                dt.Columns.Add("AllQty", typeof(decimal));
                dt.Columns.Add("AllVolume", typeof(decimal));
                dt.Columns.Add("UnitPrice", typeof(string));
                dt.Columns.Add("Total", typeof(decimal));
                foreach (V_WayBillModel item in accountStatementModel.v_WayBillModels)
                {
                    DataRow newRow = dt.NewRow();
                    newRow["Number"] = item.Number;
                    newRow["GoodsName"] = item.GoodsName;
                    // Removing the midnight time text leaves only the date part and a trailing
                    // space. A null arrival date stays null through the ?. operator and leaves the
                    // cell empty.
                    newRow["ETA"] = item.EstimatedArrivalDate?.Replace("00:00:00", "");
                    newRow["Qty"] = item.QTY;
                    newRow["AllQty"] = Transformation.ToDecimal(item.QTY);
                    newRow["AllVolume"] = Transformation.ToDecimal(item.Volume);
                    newRow["UnitPrice"] = item.UnitPrice;
                    newRow["Total"] = Transformation.ToDecimal(item.TotalAmount);
                    dt.Rows.Add(newRow);
                }
                // With isFieldNameShown false, no header row is written. The first waybill fills
                // row 11, and the template's headings above are kept.
                sheet1.Cells.ImportDataTable(dt, false, "B11");
                // 计算总计项的值
                decimal totalQty = dt.AsEnumerable().Sum(row => row.Field<decimal>("AllQty"));
                // The totals are summed from the DataTable, not the sheet, so they match exactly
                // what was imported. totalQty1 is the volume total.
                decimal totalQty1 = dt.AsEnumerable().Sum(row => row.Field<decimal>("AllVolume"));
                decimal totalCost = dt.AsEnumerable().Sum(row => Transformation.ToDecimal(row["UnitPrice"])); // 若列本不是数值型，Field()可能报错，用Transformation.ToDecimal转换
                decimal totalPrice = dt.AsEnumerable().Sum(row => row.Field<decimal>("Total"));

                //第一个加总行
                sheet1.Cells[$"F{dt.Rows.Count + 12}"].Value = totalQty;
                // The footer sits one blank row below the data. With 3 waybills the data fills
                // rows 11 to 13 and the totals go to row 15. The quantity total is written to both
                // E and F, under the Qty and AllQty columns.
                sheet1.Cells[$"E{dt.Rows.Count + 12}"].Value = totalQty;
                sheet1.Cells[$"G{dt.Rows.Count + 12}"].Value = totalQty1;
                sheet1.Cells[$"H{dt.Rows.Count + 12}"].Value = totalCost;
                sheet1.Cells[$"I{dt.Rows.Count + 12}"].Value = totalPrice;
                string ex = Path.GetExtension(ExportPath); //返回 .xls
                //导出新模板格式
                ExportPath = ExportPath.Replace(ex, ".xlsx");
                workbook.Save(ExportPath);
            }
            catch (Exception ex)
            {
                // Unlike the other exports, a failure here is wrapped with a prefixed message, and
                // the original exception is kept as InnerException.
                throw new Exception("导出 Excel 失败: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// 导出账单
        /// </summary>
        public static void ExportAccountStatement_DM(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet sheet1 = workbook.Worksheets[0];

                // 创建新的DataTable来填充Excel
                DataTable dt = new DataTable();
                // Sheet order follows the Add order, not the assignment order below: DOCDATE goes
                // to A, DEBTORCODE to B, DOCNO to C, DESCRIPTION to D, QTY to E, UNITPRICE to F
                // and AMOUNT to G. Every column is string-typed, so numbers reach the sheet as
                // text.
                dt.Columns.Add("DOCDATE", typeof(string));
                dt.Columns.Add("DEBTORCODE", typeof(string));
                dt.Columns.Add("DOCNO", typeof(string));
                dt.Columns.Add("DESCRIPTION", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("UNITPRICE", typeof(string));
                dt.Columns.Add("AMOUNT", typeof(string));
                // An empty list skips the loop, and since no header row is imported, the template
                // is saved with nothing added.
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow newRow = dt.NewRow();
                        newRow["DOCDATE"] = accountStatementModel.v_WayBillModels[i].CreateDate;
                        newRow["DOCNO"] = accountStatementModel.v_WayBillModels[i].Number;
                        newRow["DEBTORCODE"] = accountStatementModel.v_WayBillModels[i].CustomerNumber;
                        newRow["DESCRIPTION"] = accountStatementModel.v_WayBillModels[i].Remarks;
                        newRow["QTY"] = accountStatementModel.v_WayBillModels[i].QTY;
                        newRow["UNITPRICE"] = accountStatementModel.v_WayBillModels[i].UnitPrice;
                        newRow["AMOUNT"] = accountStatementModel.v_WayBillModels[i].TotalAmount;
                        dt.Rows.Add(newRow);
                    }
                }
                // Anchoring at A2 leaves row 1 for the template's headings.
                sheet1.Cells.ImportDataTable(dt, false, "A2");
                string exportPath = Path.GetFileName(ExportPath); //返回 MyExcel.xls 带格式
                string ex = Path.GetExtension(ExportPath); //返回 .xls
                //导出新模板格式
                ExportPath = ExportPath.Replace(ex, ".xlsx");
                workbook.Save(ExportPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds an invoice-style sheet. Waybills are sorted by invoice number, numbered within
        /// each invoice, and imported from A2 with no header row, filling columns A (NO) through M
        /// (TOTALAMOUNT) in Add order.
        /// </summary>
        public static void ExportAccountStatementINV_DM(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet sheet1 = workbook.Worksheets[0];

                // 创建新的DataTable来填充Excel
                DataTable dt = new DataTable();
                dt.Columns.Add("NO", typeof(string));
                dt.Columns.Add("DOCDATE", typeof(string));
                dt.Columns.Add("DOCNO", typeof(string));
                dt.Columns.Add("CODE", typeof(string));
                dt.Columns.Add("InsideNO", typeof(string));
                dt.Columns.Add("DESCRIPTION_HDR", typeof(string));
                dt.Columns.Add("DESCRIPTION", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("UOM", typeof(string));
                dt.Columns.Add("UNITPRICE", typeof(string));
                dt.Columns.Add("AMOUNT", typeof(string));
                dt.Columns.Add("OHTERAMOUNT", typeof(string));
                dt.Columns.Add("TOTALAMOUNT", typeof(string));
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    int indexNO = 1;
                    // Sorting puts the waybills of one invoice next to each other, and the line
                    // numbering below depends on that. Null invoice numbers sort first under the
                    // default string comparer.
                    var v_WayBillModels = accountStatementModel.v_WayBillModels.OrderBy(o => o.InvoiceNo).ToList();
                    for (int i = 0; i < v_WayBillModels.Count; i++)
                    {
                        DataRow newRow = dt.NewRow();

                        // NO restarts at 1 on the first row, on any blank invoice number, and
                        // whenever the invoice number differs from the previous row. Otherwise it
                        // counts up, so invoices X, X, X, Y are numbered 1, 2, 3, 1, and each
                        // blank-invoice row gets 1.
                        if (i == 0 || string.IsNullOrWhiteSpace(v_WayBillModels[i].InvoiceNo) || (i > 0 && v_WayBillModels[i].InvoiceNo != v_WayBillModels[i - 1].InvoiceNo))
                        {
                            indexNO = 1;
                        }
                        else
                        {
                            indexNO = indexNO + 1;
                        }
                        newRow["NO"] = indexNO;
                        newRow["DOCDATE"] = v_WayBillModels[i].ExportIoDate;
                        newRow["DOCNO"] = v_WayBillModels[i].InvoiceNo;
                        newRow["CODE"] = v_WayBillModels[i].Marks;
                        newRow["InsideNO"] = v_WayBillModels[i].InsideNO;
                        newRow["DESCRIPTION_HDR"] = v_WayBillModels[i].SalerName;
                        // Every line gets the same fixed description and unit text. QTY holds the
                        // charged volume, and AMOUNT holds the freight.
                        newRow["DESCRIPTION"] = "OVERSEA FREIGHT CHARGES";
                        newRow["QTY"] = v_WayBillModels[i].ChargeVolume;
                        newRow["UOM"] = "UNIT";
                        newRow["UNITPRICE"] = v_WayBillModels[i].UnitPrice;
                        newRow["AMOUNT"] = v_WayBillModels[i].Freight;
                        newRow["OHTERAMOUNT"] = v_WayBillModels[i].OtherTotalCost;
                        newRow["TOTALAMOUNT"] = v_WayBillModels[i].TotalAmount;
                        dt.Rows.Add(newRow);
                    }
                }
                // Starting at A2 keeps row 1 for the template's headings. An empty list imports
                // nothing.
                sheet1.Cells.ImportDataTable(dt, false, "A2");
                string exportPath = Path.GetFileName(ExportPath); //返回 MyExcel.xls 带格式
                string ex = Path.GetExtension(ExportPath); //返回 .xls
                //导出新模板格式
                ExportPath = ExportPath.Replace(ex, ".xlsx");
                workbook.Save(ExportPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 导出账单
        /// </summary>
        public static void ExportAccountStatement(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet sheet1 = workbook.Worksheets[0];
                // A blank statement company name falls back to the first waybill's customer name,
                // which is then written to cell B5.
                if (string.IsNullOrWhiteSpace(accountStatementModel.CompanyName))
                {
                    accountStatementModel.CompanyName = accountStatementModel.v_WayBillModels[0].CustomerName;
                }

                // colsIndex counts the columns the login company adds before the currency
                // position, and the header date cells and footer cells are shifted by it. One
                // login company starts at 2 for its ExternalNO and GoodsName columns.
                int colsIndex = 0;
                if (userSession.LoginCompany == "闽菲")
                {
                    colsIndex = 2;
                }
                // The first waybill is read unconditionally, so at least one waybill is required,
                // and an empty list throws here, before the row loop's count check. When the first
                // waybill's company name matches, or the login company is one of the listed ones,
                // the top three rows of column A get that company's name, address and website.
                if (accountStatementModel.v_WayBillModels[0].CompanyName.LastIndexOf("闽菲国际") > -1 || userSession.LoginCompany == "威达" || userSession.LoginCompany == "Exteam")
                {
                    sheet1.Cells[0, 0].PutValue(accountStatementModel.v_WayBillModels[0].CompanyName);
                    sheet1.Cells[1, 0].PutValue(accountStatementModel.v_WayBillModels[0].COMPANYADDRESS);
                    sheet1.Cells[2, 0].PutValue(accountStatementModel.v_WayBillModels[0].COMPANYWEBSITE);
                }
                sheet1.Cells[4, 1].PutValue(accountStatementModel.CompanyName);
                // These row-5 header cells use the offset as it stands now, only the initial 0 or
                // 2. One login company gets the export time at column index 12 plus offset and the
                // period at 14, while all others get the period at 13.
                if (userSession.LoginCompany == "浚臣")
                {
                    sheet1.Cells[4, colsIndex + 12].PutValue(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    sheet1.Cells[4, colsIndex + 14].PutValue(accountStatementModel.BegEndDate);
                }
                else
                {
                    sheet1.Cells[4, colsIndex + 13].PutValue(accountStatementModel.BegEndDate);
                }
                // 创建新的DataTable来填充Excel
                DataTable dt = new DataTable();
                // The sheet columns follow this Add order from the anchor cell, so each
                // conditional column pushes every later column one to the right.
                dt.Columns.Add("CreateDate", typeof(string));
                dt.Columns.Add("InsideNO", typeof(string));
                if (userSession.LoginCompany == "闽菲")
                {
                    dt.Columns.Add("ExternalNO", typeof(string));
                }

                dt.Columns.Add("Marks", typeof(string));
                if (userSession.LoginCompany == "闽菲")
                {
                    dt.Columns.Add("GoodsName", typeof(string));
                }
                // For two login companies, QTY takes PortName's place. All others get a PortName
                // column, which one company fills with the quantity instead.
                if (userSession.LoginCompany == "鑫宏" || userSession.LoginCompany == "鑫成")
                {
                    dt.Columns.Add("QTY", typeof(string));
                }
                else
                {
                    dt.Columns.Add("PortName", typeof(string));
                }
                // Membership is tested by substring search in a comma-separated text, and
                // userLoginCompany below is checked the same way.
                if ("蓝翼,浚臣".Contains(userSession.LoginCompany))
                {
                    dt.Columns.Add("Channel", typeof(string));
                }
                //==================翻一行
                if (userSession.LoginCompany == "蓝翼" || userSession.LoginCompany == "蓝鲸灵" || userSession.LoginCompany == "正奇专线")
                {
                    // These companies add a QTY column that lies before the footer cells, so the
                    // footer offset grows by one. The company that adds QTY just below leaves the
                    // offset unchanged.
                    colsIndex = colsIndex + 1;
                    dt.Columns.Add("QTY", typeof(string));
                }
                if (userSession.LoginCompany == "铭速")
                {

                    dt.Columns.Add("QTY", typeof(string));
                }
                // From Weight on, the columns are shared by every company. Decimal typing keeps
                // the amounts numeric in the sheet.
                dt.Columns.Add("Weight", typeof(decimal));
                dt.Columns.Add("Volume", typeof(decimal));
                dt.Columns.Add("CurrencyName", typeof(string));
                dt.Columns.Add("UnitPrice", typeof(decimal));
                dt.Columns.Add("Freight", typeof(decimal));
                dt.Columns.Add("Tax", typeof(decimal));
                dt.Columns.Add("PayCharge", typeof(decimal));
                dt.Columns.Add("OtherTotalCost", typeof(decimal));
                dt.Columns.Add("TotalAmount", typeof(decimal));
                dt.Columns.Add("Remarks", typeof(string));
                string userLoginCompany = "银合、威达、飞鸟,Exteam";
                if (userLoginCompany.Contains(userSession.LoginCompany))
                {
                    dt.Columns.Add("EstimatedArrivalDate", typeof(string));
                }
                // This is the running grand total, filled in the loop and written in the footer.
                decimal setFrontValue = 0;
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow newRow = dt.NewRow();
                        // Other charges are the seven surcharges minus the discount, and
                        // Convert.ToDecimal turns a null into zero. For example, extras of 10 and
                        // delivery of 5, with a discount of 3 and the rest empty, give 12.
                        decimal OtherTotalCost = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ExtrasAmount) +
                                           Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].DeliveryCharge) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PackingCharge)
                                           + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].SpecialOperationFee) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].CustomsClearanceFee)
                                           + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].InsuranceCost) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].FumigationCost)
                                          - Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PreferentialAmount);  //其他费用
                        // Keeps the text before the first space, so a value with a time part is
                        // reduced to its date. A null CreateDate throws here.
                        newRow["CreateDate"] = accountStatementModel.v_WayBillModels[i].CreateDate.Split(' ')[0];
                        string InsideNOvalue = "";
                        // InsideNO and Number are joined as InsideNO/Number when both are present,
                        // so A1 and B2 give A1/B2. If only one is present it is used alone, and if
                        // neither is present the cell is empty.
                        if (!string.IsNullOrWhiteSpace(accountStatementModel.v_WayBillModels[i].InsideNO))
                        {
                            InsideNOvalue = accountStatementModel.v_WayBillModels[i].InsideNO;                          
                            if (!string.IsNullOrWhiteSpace(accountStatementModel.v_WayBillModels[i].Number))
                            {
                                InsideNOvalue = InsideNOvalue + "/" + accountStatementModel.v_WayBillModels[i].Number;
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrWhiteSpace(accountStatementModel.v_WayBillModels[i].Number))
                            {
                                InsideNOvalue = accountStatementModel.v_WayBillModels[i].Number;
                            }
                        }
                        newRow["InsideNO"] = InsideNOvalue;
                        newRow["Marks"] = accountStatementModel.v_WayBillModels[i].Marks;
                        // 鑫宏 and 鑫成 have no PortName column, because QTY was added in its place,
                        // so writing PortName would throw.
                        if (userSession.LoginCompany != "鑫宏" && userSession.LoginCompany != "鑫成")
                        {
                            newRow["PortName"] = accountStatementModel.v_WayBillModels[i].PortName;
                        }
                        if ("蓝翼,浚臣".Contains(userSession.LoginCompany))
                        {
                            // The channel column adds one to the offset, once, on the first row.
                            // Later rows don't shift it again.
                            if (i == 0)
                            {
                                colsIndex = colsIndex + 1;
                            }
                            newRow["Channel"] = accountStatementModel.v_WayBillModels[i].ShippingChannelName;
                        }
                        if (userSession.LoginCompany == "蓝翼" || userSession.LoginCompany == "鑫宏" || userSession.LoginCompany == "蓝鲸灵" || userSession.LoginCompany == "正奇专线" || userSession.LoginCompany == "鑫成")
                        {
                            newRow["QTY"] = accountStatementModel.v_WayBillModels[i].QTY;
                        }
                        if (userSession.LoginCompany == "闽菲")
                        {
                            // This login company has a PortName column but puts the quantity in
                            // it.
                            newRow["PortName"] = accountStatementModel.v_WayBillModels[i].QTY;
                            newRow["ExternalNO"] = accountStatementModel.v_WayBillModels[i].ExternalNO;
                            newRow["GoodsName"] = accountStatementModel.v_WayBillModels[i].GoodsName;
                        }
                        if (userSession.LoginCompany == "铭速")
                        {
                            newRow["QTY"] = accountStatementModel.v_WayBillModels[i].QTY;
                        }
                        newRow["Weight"] = accountStatementModel.v_WayBillModels[i].Weight;
                        // The Volume column shows the charged volume, not the raw volume.
                        newRow["Volume"] = accountStatementModel.v_WayBillModels[i].ChargeVolume;
                        newRow["CurrencyName"] = accountStatementModel.v_WayBillModels[i].CurrencyName;
                        newRow["UnitPrice"] = accountStatementModel.v_WayBillModels[i].UnitPrice;
                        // A missing charge leaves its cell empty.
                        newRow["Freight"] = (object)accountStatementModel.v_WayBillModels[i].Freight ?? DBNull.Value;
                        newRow["Tax"] = (object)accountStatementModel.v_WayBillModels[i].Tax ?? DBNull.Value;
                        newRow["PayCharge"] = (object)accountStatementModel.v_WayBillModels[i].PayCharge ?? DBNull.Value;
                        newRow["OtherTotalCost"] = OtherTotalCost;
                        // Freight, Tax and PayCharge are read with GetValueOrDefault, so a null
                        // one counts as zero in the row total.
                        decimal Freight = accountStatementModel.v_WayBillModels[i].Freight.GetValueOrDefault();
                        decimal Tax = accountStatementModel.v_WayBillModels[i].Tax.GetValueOrDefault();
                        decimal PayCharge = accountStatementModel.v_WayBillModels[i].PayCharge.GetValueOrDefault();
                        // The row total is recomputed from the charges rather than taken from the
                        // waybill's TotalAmount. Freight 100, tax 8, paid-on-behalf 0 and other 12
                        // give 120.
                        decimal TotalAmount = Freight + Tax + PayCharge + OtherTotalCost;//运费，税费，代付，其他费用
                        newRow["TotalAmount"] = TotalAmount;

                        if (userSession.LoginCompany == "蓝翼")
                        {
                            // One login company gets the bill remarks appended after two spaces.
                            newRow["Remarks"] = accountStatementModel.v_WayBillModels[i].Remarks + "  " + accountStatementModel.v_WayBillModels[i].BillRemarks;
                        }
                        else
                        {
                            newRow["Remarks"] = accountStatementModel.v_WayBillModels[i].Remarks;
                        }
                        if (userLoginCompany.Contains(userSession.LoginCompany))
                        {
                            // Only companies found in userLoginCompany have this column, so the
                            // same check guards the write.
                            newRow["EstimatedArrivalDate"] = accountStatementModel.v_WayBillModels[i].EstimatedArrivalDate;
                        }
                        // The grand total written under the table sums the recomputed row
                        // totals, so the footer matches the sum of the TotalAmount column.
                        setFrontValue += TotalAmount;
                        dt.Rows.Add(newRow);
                    }
                }
                // These companies' templates put the table at B12 instead of A7, so the footer
                // row and columns move with it.
                int startRow = 6;
                if (userSession.LoginCompany == "骐盛" || userSession.LoginCompany == "志通" || userSession.LoginCompany == "六象")
                {
                    sheet1.Cells.ImportDataTable(dt, false, "B12");
                    startRow = 11;
                    colsIndex = colsIndex + 1;
                }
                else
                {
                    // All other companies import at A7, row index 6, which matches the default
                    // startRow.
                    sheet1.Cells.ImportDataTable(dt, false, "A7");
                }

                int index = 0;
                // Three login companies leave one extra row between the data and the footer,
                // moving the footer down by one.
                if (userSession.LoginCompany == "旭晨" || userSession.LoginCompany == "铭盛" || userSession.LoginCompany == "利昇")
                {
                    index = 1;
                }
                // The footer row sits right under the imported rows: when the table starts at row
                // index 6 (A7), with 3 waybills the footer is row index 9, or 10 when index is 1;
                // colsIndex moves the currency and total cells right by as many columns as were
                // added for the login company.
                sheet1.Cells[startRow + index + accountStatementModel.v_WayBillModels.Count, colsIndex + 11]
                   .PutValue(accountStatementModel.v_WayBillModels[0].CurrencyNumber);
                // The grand total goes one column to the right of the currency code. That code is
                // taken from the first waybill alone, even when later waybills use another
                // currency.
                sheet1.Cells[startRow + index + accountStatementModel.v_WayBillModels.Count, colsIndex + 12]
                   .PutValue(setFrontValue);

                string exportPath = Path.GetFileName(ExportPath); //返回 MyExcel.xls 带格式
                string ex = Path.GetExtension(ExportPath); //返回 .xls
                //导出新模板格式
                ExportPath = ExportPath.Replace(ex, ".xlsx");
                // Saved under an .xlsx name like the other exports, whatever extension ExportPath
                // had.
                workbook.Save(ExportPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
