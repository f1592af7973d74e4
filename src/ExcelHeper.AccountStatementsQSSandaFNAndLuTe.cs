/*
 * Builds customer billing statements and grouped load lists from waybill records, and saves them
 * as Excel or Word files at the export path with its extension swapped. The three statement
 * exports each open an Excel template with Aspose.Cells and write header cells. They then copy
 * each waybill into a DataTable whose column order matches the template layout, import that table
 * without a header row at a fixed start cell, and write a grand total in a footer row below the
 * imported rows. The LuTe export first merges waybills by Marks. Depending on a selector string,
 * it then either fills an Excel template or builds a Word document from scratch with Aspose.Words.
 * None of the methods keeps state between calls.
 */
using Aspose.Cells;
using Aspose.Words;
using NPOI.HPSF;
using NPOI.HSSF.Util;
using NPOI.SS.Formula.Eval;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using MIROVIA.Services.LY.Model;
using static Dapper.SqlMapper;
using Document = Aspose.Words.Document;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// Excel辅助类
    /// </summary>
    public partial class ExcelHeper
    {
        /// <summary>
        /// 账单导出
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="accountStatementModel"></param>
        public static void ExportAccountStatement_QS(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            try
            {
                // Only the first worksheet of the template is filled, and all cell indexes below
                // are zero-based: Cells[row, column] with [7, 1] is cell B8.
                Workbook workbook = new Workbook(TemplatePath);
                Aspose.Cells.Worksheet sheet = workbook.Worksheets[0];
                int cellIndex = 0;
                // The list must hold at least one waybill, because index 0 is read here before the
                // Count check further down. The whole statement is addressed to the first
                // waybill's customer.
                sheet.Cells[7, 1].PutValue("TO : " + accountStatementModel.v_WayBillModels[0].CustomerName);
                // The first two company values put the invoice number and date in column L (index
                // 11). The third company value puts them in column M (index 12) with a different
                // prefix. Any other LoginCompany leaves both cells as the template has them.
                if (userSession.LoginCompany == "志通" || userSession.LoginCompany == "六象")
                {
                    // The invoice number comes from the current time in yyMMdd-HHmm form: six date
                    // digits, a dash and four time digits. Two exports in the same minute
                    // therefore get the same number.
                    sheet.Cells[7, 11].PutValue("Inv.No. :     : ZTINV" + DateTime.Now.ToString("yyMMdd-HHmm"));
                    sheet.Cells[8, 11].PutValue("Date:            " + DateTime.Now.ToString("yyyy/MM/dd"));
                }
                else if (userSession.LoginCompany == "骐盛")
                {
                    sheet.Cells[7, 12].PutValue("Inv.No. : RSINV" + DateTime.Now.ToString("yyMMdd-HHmm"));
                    sheet.Cells[8, 12].PutValue("Date: " + DateTime.Now.ToString("yyyy/MM/dd"));
                }


                // The columns are added in the exact left-to-right order of the template.
                // ImportDataTable places them by position, not by name, so reordering or inserting
                // a column shifts every later value into a different template column.
                System.Data.DataTable dt = new System.Data.DataTable();

                dt.Columns.Add("StorageDate", typeof(string));
                dt.Columns.Add("Order", typeof(string));
                dt.Columns.Add("Marks", typeof(string));

                dt.Columns.Add("Volume", typeof(decimal));
                dt.Columns.Add("PortName", typeof(string));

                dt.Columns.Add("Weight", typeof(decimal));

                dt.Columns.Add("CurrencyNumber", typeof(string));
                dt.Columns.Add("UnitPrice", typeof(decimal));
                dt.Columns.Add("ActualDeclaredValue", typeof(decimal));
                dt.Columns.Add("Tax", typeof(decimal));
                dt.Columns.Add("CustomsClearanceFee", typeof(decimal));
                dt.Columns.Add("Freight", typeof(decimal));
                dt.Columns.Add("SpecialOperationFee", typeof(decimal));
                dt.Columns.Add("PayCharge", typeof(decimal));
                dt.Columns.Add("OtherTotalCost", typeof(decimal));


                // TotalAmount is typed string here, so each row holds it as text, while the grand
                // total below is built as a decimal.
                dt.Columns.Add("TotalAmount", typeof(string));

                decimal AmountTotal = 0;

                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        V_WayBillModel v_WayBillModel = accountStatementModel.v_WayBillModels[i];
                        dr["StorageDate"] = v_WayBillModel.StorageDate;
                        // Order joins the internal number and the waybill number with a slash:
                        // InsideNO "A1" and Number "B2" give "A1/B2".
                        dr["Order"] = v_WayBillModel.InsideNO + "/" + v_WayBillModel.Number;
                        dr["Volume"] = v_WayBillModel.ChargeVolume;
                        dr["Marks"] = v_WayBillModel.Marks;
                        dr["PortName"] = v_WayBillModel.PortName;
                        dr["Weight"] = v_WayBillModel.WWeight;
                        dr["CurrencyNumber"] = v_WayBillModel.CurrencyNumber;
                        dr["UnitPrice"] = v_WayBillModel.UnitPrice;
                        dr["ActualDeclaredValue"] = v_WayBillModel.ActualDeclaredValue;
                        dr["Tax"] = v_WayBillModel.Tax;
                        dr["CustomsClearanceFee"] = v_WayBillModel.CustomsClearanceFee;
                        dr["Freight"] = v_WayBillModel.Freight;
                        dr["SpecialOperationFee"] = v_WayBillModel.SpecialOperationFee;
                        dr["PayCharge"] = v_WayBillModel.PayCharge;
                        // Tax, customs clearance, special operation fee and pay charge already
                        // have their own columns, so they are taken out of OtherTotalCost to keep
                        // them from showing twice. For example, 100 - 20 - 10 - 5 - 15 leaves 50.
                        dr["OtherTotalCost"] = v_WayBillModel.OtherTotalCost - v_WayBillModel.Tax - v_WayBillModel.CustomsClearanceFee - v_WayBillModel.SpecialOperationFee - v_WayBillModel.PayCharge;
                        dr["TotalAmount"] = v_WayBillModel.TotalAmount;
                        // Convert.ToDecimal turns a null TotalAmount into 0. If TotalAmount is a
                        // string, text that is not a number throws a FormatException and ends the
                        // export.
                        AmountTotal += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].TotalAmount);
                        dt.Rows.Add(dr);
                    }
                }

                // false means no header row is written. The 16 columns fill B through Q starting
                // at row 12 (index 11), so StorageDate lands in B and TotalAmount in Q.
                sheet.Cells.ImportDataTable(dt, false, "B12");

                // The grand total goes in column Q under the TotalAmount column. With 3 waybills
                // the data fills indexes 11–13, and the total goes to index 16 (Excel row 17),
                // leaving two rows free after the data.
                sheet.Cells[13 + accountStatementModel.v_WayBillModels.Count, 16].PutValue(AmountTotal);

                // This puts the currency of the first waybill into the header cell Q11, directly
                // above the first imported TotalAmount value. The template is assumed to bill one
                // currency.
                sheet.Cells[10, 16].PutValue("应收总费用(" + accountStatementModel.v_WayBillModels[0].CurrencyNumber + ")");


                int count = 0;

                string fileName = Path.GetFileName(ExportPath);
                string fileExtension = Path.GetExtension(ExportPath);
                // ExportPath must carry an extension. With none, GetExtension returns an empty
                // string, and string.Replace throws ArgumentException for an empty search value.
                // With "out.xls" the file is saved as "out.xlsx".
                string destFile = ExportPath.Replace(fileExtension, ".xlsx");

                //导出处理 
                workbook.Save(destFile);
            }
            catch (Exception ex)
            {
                // Any failure from loading the template, filling cells or saving reaches the
                // caller through this rethrow.
                throw ex;
            }
            finally
            {

            }
        }

        /// <summary>
        /// 旧（账单导出）
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="accountStatementModel"></param>
        public static void OldExportAccountStatement_Sanda(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Aspose.Cells.Worksheet sheet = workbook.Worksheets[0];
                int cellIndex = 0;
                sheet.Cells[7, 1].PutValue("TO : " + accountStatementModel.v_WayBillModels[0].CustomerName);

                // Unlike ExportAccountStatement_QS, this always writes the RSINV-prefixed number
                // and the date into column M, whatever LoginCompany is; userSession is not read
                // here.
                sheet.Cells[7, 12].PutValue("Inv.No. : RSINV" + DateTime.Now.ToString("yyMMdd-HHmm"));
                sheet.Cells[8, 12].PutValue("Date: " + DateTime.Now.ToString("yyyy/MM/dd"));



                // This uses the same 16 columns, in the same order, as ExportAccountStatement_QS,
                // so both methods expect the same template layout starting at B12.
                System.Data.DataTable dt = new System.Data.DataTable();

                dt.Columns.Add("StorageDate", typeof(string));
                dt.Columns.Add("Order", typeof(string));
                dt.Columns.Add("Marks", typeof(string));

                dt.Columns.Add("Volume", typeof(decimal));
                dt.Columns.Add("PortName", typeof(string));

                dt.Columns.Add("Weight", typeof(decimal));

                dt.Columns.Add("CurrencyNumber", typeof(string));
                dt.Columns.Add("UnitPrice", typeof(decimal));
                dt.Columns.Add("ActualDeclaredValue", typeof(decimal));
                dt.Columns.Add("Tax", typeof(decimal));
                dt.Columns.Add("CustomsClearanceFee", typeof(decimal));
                dt.Columns.Add("Freight", typeof(decimal));
                dt.Columns.Add("SpecialOperationFee", typeof(decimal));
                dt.Columns.Add("PayCharge", typeof(decimal));
                dt.Columns.Add("OtherTotalCost", typeof(decimal));

                dt.Columns.Add("TotalAmount", typeof(string));

                decimal AmountTotal = 0;


                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        V_WayBillModel v_WayBillModel = accountStatementModel.v_WayBillModels[i];
                        dr["StorageDate"] = v_WayBillModel.StorageDate;
                        dr["Order"] = v_WayBillModel.InsideNO + "/" + v_WayBillModel.Number;
                        dr["Volume"] = v_WayBillModel.ChargeVolume;
                        dr["Marks"] = v_WayBillModel.Marks;
                        dr["PortName"] = v_WayBillModel.PortName;
                        dr["Weight"] = v_WayBillModel.WWeight;
                        dr["CurrencyNumber"] = v_WayBillModel.CurrencyNumber;
                        dr["UnitPrice"] = v_WayBillModel.UnitPrice;
                        dr["ActualDeclaredValue"] = v_WayBillModel.ActualDeclaredValue;
                        dr["Tax"] = v_WayBillModel.Tax;
                        dr["CustomsClearanceFee"] = v_WayBillModel.CustomsClearanceFee;
                        dr["Freight"] = v_WayBillModel.Freight;
                        dr["SpecialOperationFee"] = v_WayBillModel.SpecialOperationFee;
                        dr["PayCharge"] = v_WayBillModel.PayCharge;
                        // As in the QS export, the charges that have their own columns are
                        // subtracted so that OtherTotalCost holds only the remainder.
                        dr["OtherTotalCost"] = v_WayBillModel.OtherTotalCost - v_WayBillModel.Tax - v_WayBillModel.CustomsClearanceFee - v_WayBillModel.SpecialOperationFee - v_WayBillModel.PayCharge;
                        dr["TotalAmount"] = v_WayBillModel.TotalAmount;
                        AmountTotal += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].TotalAmount);
                        dt.Rows.Add(dr);
                    }
                }

                sheet.Cells.ImportDataTable(dt, false, "B12");

                // The footer row sits at index 13 + count in column Q, matching the QS layout:
                // with 2 waybills it lands at index 15.
                sheet.Cells[13 + accountStatementModel.v_WayBillModels.Count, 16].PutValue(AmountTotal);

                sheet.Cells[10, 16].PutValue("应收总费用(" + accountStatementModel.v_WayBillModels[0].CurrencyNumber + ")");


                int count = 0;

                string fileName = Path.GetFileName(ExportPath);
                string fileExtension = Path.GetExtension(ExportPath);
                string destFile = ExportPath.Replace(fileExtension, ".xlsx");

                //导出处理 
                workbook.Save(destFile);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {

            }
        }

        /// <summary>
        /// Export AccountStatement
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="accountStatementModel"></param>
        public static void ExportAccountStatement_FN(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Aspose.Cells.Worksheet sheet = workbook.Worksheets[0];

                //没有公司名属性，这里使用表头，缺陷： 一个账单只能选择一家客户
                if (string.IsNullOrWhiteSpace(accountStatementModel.CompanyName))
                {
                    // This writes back into the caller's model, so the caller sees CompanyName set
                    // to the first customer once the method returns.
                    accountStatementModel.CompanyName = accountStatementModel.v_WayBillModels[0].CustomerName;
                }
                int cellIndex = 0;
                // B5 gets the first waybill's customer name; as in the other exports, the list
                // must not be empty.
                sheet.Cells[4, 1].PutValue(accountStatementModel.v_WayBillModels[0].CustomerName);
                //增加导出时间，对账率更加精准
                sheet.Cells[4, 19].PutValue(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                // These 25 columns fill A through Y by position; for example, TotalAmount lands in
                // column T (index 19).
                System.Data.DataTable dt = new System.Data.DataTable();

                dt.Columns.Add("DeliveryDate", typeof(string));
                dt.Columns.Add("StorageDate", typeof(string));
                dt.Columns.Add("InsideNO", typeof(string));
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("TrackNo", typeof(string));
                dt.Columns.Add("CustNumer", typeof(string));
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("PortName", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("TotalDeclaredValue", typeof(decimal));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Weight", typeof(decimal));
                dt.Columns.Add("Volume", typeof(decimal));
                dt.Columns.Add("CurrencyName", typeof(string));
                dt.Columns.Add("UnitPrice", typeof(decimal));
                dt.Columns.Add("Freight", typeof(decimal));
                dt.Columns.Add("Tax", typeof(decimal));
                dt.Columns.Add("PayCharge", typeof(decimal));
                dt.Columns.Add("OtherTotalCost", typeof(decimal));
                dt.Columns.Add("TotalAmount", typeof(decimal));
                dt.Columns.Add("EstimatedArrivalDate", typeof(string));
                dt.Columns.Add("BillRemarks", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));
                dt.Columns.Add("PsRemarks", typeof(string));
                dt.Columns.Add("CustRemarks", typeof(string));

                decimal AmountTotal = 0;

                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        // Seven extra charges are summed and the preferential amount is
                        // subtracted; Convert.ToDecimal counts a null as 0. For example, 10 + 5 +
                        // 0 + 2 + 3 + 1 + 0 - 4 gives 17.
                        decimal OtherTotalCost = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ExtrasAmount) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].DeliveryCharge) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PackingCharge) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].SpecialOperationFee) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].CustomsClearanceFee) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].InsuranceCost) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].FumigationCost) - Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PreferentialAmount);
                        dr["DeliveryDate"] = accountStatementModel.v_WayBillModels[i].DeliveryDate;
                        // Only the text before the first space is kept, so a stored date followed
                        // by a time shows as the date alone.
                        dr["StorageDate"] = accountStatementModel.v_WayBillModels[i].StorageDate.Split(' ')[0];
                        dr["InsideNO"] = accountStatementModel.v_WayBillModels[i].InsideNO;
                        dr["Number"] = accountStatementModel.v_WayBillModels[i].Number;
                        dr["TrackNo"] = accountStatementModel.v_WayBillModels[i].TrackNo;
                        dr["CustNumer"] = accountStatementModel.v_WayBillModels[i].CustNumer;
                        dr["Marks"] = accountStatementModel.v_WayBillModels[i].Marks;
                        dr["PortName"] = accountStatementModel.v_WayBillModels[i].PortName;
                        dr["GoodsName"] = accountStatementModel.v_WayBillModels[i].GoodsName;
                        dr["TotalDeclaredValue"] = accountStatementModel.v_WayBillModels[i].TotalDeclaredValue;
                        dr["QTY"] = accountStatementModel.v_WayBillModels[i].QTY;
                        dr["Weight"] = accountStatementModel.v_WayBillModels[i].Weight;
                        dr["Volume"] = accountStatementModel.v_WayBillModels[i].ChargeVolume;
                        dr["CurrencyName"] = accountStatementModel.v_WayBillModels[i].CurrencyName;
                        dr["UnitPrice"] = accountStatementModel.v_WayBillModels[i].UnitPrice;
                        // A missing charge leaves its cell empty.
                        dr["Freight"] = (object)accountStatementModel.v_WayBillModels[i].Freight ?? DBNull.Value;
                        // As with Freight, a missing Tax or PayCharge is written as DBNull, and
                        // the column stays typed decimal.
                        dr["Tax"] = (object)accountStatementModel.v_WayBillModels[i].Tax ?? DBNull.Value;
                        dr["PayCharge"] = (object)accountStatementModel.v_WayBillModels[i].PayCharge ?? DBNull.Value;
                        dr["OtherTotalCost"] = OtherTotalCost;
                        var Freight = accountStatementModel.v_WayBillModels[i].Freight.GetValueOrDefault();
                        var Tax = accountStatementModel.v_WayBillModels[i].Tax.GetValueOrDefault();
                        var PayCharge = accountStatementModel.v_WayBillModels[i].PayCharge.GetValueOrDefault();
                        // The row total is built here from freight, tax, pay charge and the
                        // other-cost sum. A null Freight, Tax or PayCharge counts as 0.
                        decimal totalAmount = Freight + Tax + PayCharge + OtherTotalCost;
                        // Unlike the QS export, TotalAmount here is a decimal computed in this
                        // method, not read from the model. For example, Freight 100, Tax null,
                        // PayCharge 20 and other costs 17 give 137.
                        dr["TotalAmount"] = totalAmount;
                        dr["EstimatedArrivalDate"] = accountStatementModel.v_WayBillModels[i].EstimatedArrivalDate;
                        dr["BillRemarks"] = accountStatementModel.v_WayBillModels[i].BillRemarks;
                        dr["Remarks"] = accountStatementModel.v_WayBillModels[i].Remarks;
                        dr["PsRemarks"] = accountStatementModel.v_WayBillModels[i].PsRemarks;
                        dr["CustRemarks"] = accountStatementModel.v_WayBillModels[i].CustRemarks;

                        // The grand total adds the row total computed above, so the footer
                        // matches the sum of the column.
                        AmountTotal += totalAmount;
                        dt.Rows.Add(dr);
                    }
                }
                // With no header row, the first waybill lands on row 7 (index 6), and each further
                // waybill takes the next row.
                sheet.Cells.ImportDataTable(dt, false, "A7");

                // The footer row is at index 7 + count. With 2 waybills the data fills indexes 6–7
                // and the footer is at index 9, one blank row below. Currency and total go in
                // columns X and Y (index 23 and 24), because cellIndex stays 0.
                sheet.Cells[7 + accountStatementModel.v_WayBillModels.Count, cellIndex + 23].PutValue(accountStatementModel.v_WayBillModels[0].CurrencyNumber);
                sheet.Cells[7 + accountStatementModel.v_WayBillModels.Count, cellIndex + 24].PutValue(AmountTotal);

                string fileName = Path.GetFileName(ExportPath);
                string fileExtension = Path.GetExtension(ExportPath);
                string destFile = ExportPath.Replace(fileExtension, ".xlsx");

                workbook.Save(destFile);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {

            }
        }

        /// <summary>
        /// 出库单导出
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerModels"></param>
        public static void ExportAccountStatement_LuTe(UserSession userSession, string TemplatePath, string ExportPath, List<V_WayBillModel> containerModels, string no, NewContainerModel newContainer = null)
        {
            try
            {
                #region 导出处理 
                string fileName = Path.GetFileName(ExportPath);
                string fileExtension = Path.GetExtension(ExportPath);
                string destFile = ExportPath.Replace(fileExtension, ".xlsx");
                // Waybills are grouped by Marks, and GroupBy keeps groups in the order each Marks
                // value first appears. For example, marks A, B, A with QTY 2, 5, 3 give A with 5
                // and B with 5. Names, remarks and phone numbers within a group are joined with
                // commas, and duplicates are kept.
                var dt = containerModels.GroupBy(w => w.Marks).Select(g => new
                {
                    Marks = g.Key,
                    // 对这个组内的所有items的Name属性进行连接
                    GoodsNames = string.Join(",", g.Select(w => w.GoodsName)),
                    TotalQTY = g.Sum(w => w.QTY),
                    TotalVolume = g.Sum(w => w.Volume),
                    TotalWeight = g.Sum(w => w.Weight),
                    Remarks = string.Join(",", g.Select(w => w.Remarks)),
                    Tel = string.Join(",", g.Select(w => w.Tel)),
                    FeeTotal = g.Sum(w => w.FeeTotal)
                }).ToList();


                // The selector decides the output. "1" fills the Excel template, while "2" and "3"
                // build a new Word document and ignore TemplatePath. Any other value writes no
                // file.
                switch (no)
                {
                    case "1"://一程简易出库单
                        Workbook workbook1 = new Workbook(TemplatePath);
                        Aspose.Cells.Worksheet sheet1 = workbook1.Worksheets[0];

                        System.Data.DataTable dt1 = new System.Data.DataTable();

                        // The six columns must follow the order of the object array added per
                        // group below, since Rows.Add assigns values by position.
                        dt1.Columns.Add("Marks", typeof(string));
                        dt1.Columns.Add("GoodsName", typeof(string));
                        dt1.Columns.Add("QTY", typeof(decimal));
                        dt1.Columns.Add("Volume", typeof(decimal));
                        dt1.Columns.Add("Weight", typeof(decimal));
                        dt1.Columns.Add("Remarks", typeof(string));

                        foreach (var item in dt)
                        {
                            // Each group becomes one sheet row holding its merged names, summed
                            // quantity, volume and weight, and joined remarks.
                            dt1.Rows.Add(new object[]
                            {
                            item.Marks, item.GoodsNames, item.TotalQTY, item.TotalVolume,
                            item.TotalWeight, item.Remarks
                            });
                        }

                        // The grouped rows are written from A3 downward with no header row, so the
                        // template's first two rows stay as they are.
                        sheet1.Cells.ImportDataTable(dt1, false, "A3");

                        workbook1.Save(destFile);

                        break;
                    case "2"://台山车队装柜单
                        // 创建一个新的文档 
                        Document doc = new Document();

                        // 创建一个文档构建器来往文档中添加内容
                        DocumentBuilder builder = new DocumentBuilder(doc);


                        // 设置标题
                        builder.ParagraphFormat.Alignment = ParagraphAlignment.Center;
                        // The bold setting applies only to the "CONTAINER" label; it is turned off
                        // before the container number is written on the same centred line.
                        builder.Font.Bold = true; // 设置字体为加粗 
                        builder.Write("CONTAINER   ");
                        builder.Font.Bold = false; // 取消加粗
                        // Cases "2" and "3" need newContainer. With its default of null, reading
                        // InsideNO throws a NullReferenceException.
                        builder.Write(newContainer.InsideNO);

                        builder.InsertParagraph();
                        // 设置文本
                        builder.ParagraphFormat.Alignment = ParagraphAlignment.Left;
                        // LoadingDate is parsed with Convert.ToDateTime using the current culture,
                        // and the estimated arrival is printed as 75 days after that date in
                        // yyyy-MM-dd form. A value that cannot be parsed throws a FormatException.
                        builder.Writeln("LOADING DATE: " + newContainer.LoadingDate + "     ESTIMATED ARRIVAL DATE:" + Convert.ToDateTime(newContainer.LoadingDate).AddDays(75).ToString("yyyy-MM-dd"));
                        builder.Writeln();
                        // Each merged Marks group becomes a numbered block, counting from 1 in the
                        // grouping order, followed by a blank line.
                        var CustomerMark2 = 1;
                        foreach (var item in dt)
                        {
                            builder.Writeln($"{CustomerMark2}. NAME: {item.Marks}");
                            builder.Writeln($"NO OF CTN: {item.TotalQTY}");
                            builder.Writeln($"ITEMS: {item.GoodsNames}");
                            builder.Writeln($"CBM: {item.TotalVolume}");
                            // The CHARGES line prints the group's summed weight.
                            builder.Writeln($"CHARGES: {item.TotalWeight}");
                            builder.Writeln($"PHONE: {item.Tel}");
                            builder.Writeln();
                            CustomerMark2++;
                        }

                        // 保存文档
                        doc.Save(destFile.Replace("xlsx", "docx"));

                        break;
                    case "3"://佛山车队装柜单
                        // 创建一个新的文档 
                        Document doc1 = new Document();

                        // 创建一个文档构建器来往文档中添加内容
                        DocumentBuilder builder1 = new DocumentBuilder(doc1);


                        // 设置标题
                        builder1.ParagraphFormat.Alignment = ParagraphAlignment.Center;
                        builder1.Font.Bold = true; // 设置字体为加粗 
                        builder1.Write("CONTAINER   ");
                        builder1.Font.Bold = false; // 取消加粗
                        builder1.Write(newContainer.InsideNO);

                        builder1.InsertParagraph();
                        // 设置文本
                        builder1.ParagraphFormat.Alignment = ParagraphAlignment.Left;
                        builder1.Writeln("LOADING DATE: " + newContainer.LoadingDate + "     ESTIMATED ARRIVAL DATE:" + Convert.ToDateTime(newContainer.LoadingDate).AddDays(75).ToString("yyyy-MM-dd"));
                        builder1.Writeln();
                        // This case prints the same numbered blocks as case "2", plus one fee line
                        // per group.
                        var CustomerMark = 1;
                        foreach (var item in dt)
                        {
                            builder1.Writeln($"{CustomerMark}. NAME: {item.Marks}");
                            builder1.Writeln($"NO OF CTN: {item.TotalQTY}");
                            builder1.Writeln($"ITEMS: {item.GoodsNames}");
                            builder1.Writeln($"CBM: {item.TotalVolume}");
                            builder1.Writeln($"CHARGES: {item.TotalWeight}");
                            // FeeTotal is the sum of the group's FeeTotal values, printed after
                            // the fixed label text.
                            builder1.Writeln($"FREIGHT $/ CBM, CLEARING #/CBM: {item.FeeTotal}");
                            builder1.Writeln($"PHONE: {item.Tel}");
                            builder1.Writeln();
                            CustomerMark++;
                        }



                        // 保存文档
                        doc1.Save(destFile.Replace("xlsx", "docx"));
                        break;
                    // For an unrecognised selector, the grouping above still runs, but nothing is
                    // saved.
                    default:
                        break;
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Errors from grouping, parsing the loading date or saving reach the caller
                // through this rethrow.
                throw ex;
            }
            finally
            {

            }
        }
    }
}
