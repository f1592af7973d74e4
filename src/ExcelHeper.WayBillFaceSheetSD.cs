/*
 * Builds shipping documents from order and container data: a small PDF label returned as base64,
 * and several Excel workbooks built from Aspose.Cells templates. Each Excel method opens the
 * template and writes header values into fixed cells. It then fills a string-typed DataTable whose
 * column order matches the template columns and imports it at a fixed start row. Totals go into
 * rows computed from how many rows were imported, and the workbook is saved beside ExportPath with
 * an .xlsx extension. Sheet names pass through RemoveSpecialCharacter, and caught exceptions are
 * rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MIROVIA.Services.LY.Model;
using Aspose.Cells;
using System.IO;
using MIROVIA.Services.LY.Library;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Cell = Aspose.Cells.Cell;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// Draws a label onto a fixed-size PDF page held in memory and returns the finished file as
        /// a base64 string. The page has three text lines at the top, a Code128 barcode of
        /// ExpressNo in the middle, and the express number as text at the bottom. All positions are
        /// absolute PDF coordinates measured from the bottom-left corner, so a larger y sits higher
        /// on the page.
        /// </summary>
        public static string SDPrintWayBillFaceSheet(Stream stream, SDExpressPrint labels)
        {
            try
            {
                var author = "HARBORLINE";

                #region 定义pdf文档的大小和位置
                // The page is 141.73 by 85.04 points. The same 141.73 width is used below to
                // centre the barcode and the number text, so changing the page size means changing
                // those two calculations as well.
                Document doc = new Document(new Rectangle(141.7300000000f, 85.04000000000f));
                using (MemoryStream ms = new MemoryStream())
                {
                    // The writer must be attached to the document before Open, so that everything
                    // drawn afterwards goes into the MemoryStream.
                    PdfWriter writer = PdfWriter.GetInstance(doc, ms);
                    doc.SetMargins(2, 2, 2, 2);
                    doc.AddAuthor(author);

                    doc.Open();
                    #endregion

                    ///指定字体和字号
                    // IDENTITY_H 代表需要字符的 Unicode 编码
                    var baseFont = iTextSharp.text.pdf.BaseFont.CreateFont("C:\\WINDOWS\\FONTS\\SIMSUN.TTC,0", iTextSharp.text.pdf.BaseFont.IDENTITY_H, false);
                    // Two sizes of one SimSun base font: 8 points for the info lines and 13 points
                    // for the printed express number.
                    iTextSharp.text.Font f = new iTextSharp.text.Font(baseFont, 8);
                    iTextSharp.text.Font fBarcode = new iTextSharp.text.Font(baseFont, 13);
                    iTextSharp.text.pdf.PdfContentByte content = writer.DirectContent;

                    // The info lines start at x=7 and step down 10 points at a time, from y=67 to
                    // y=47, which keeps them above the barcode placed at y=20.
                    AddTextToDocument(content, string.Format("会员ID: {0}", labels.CustomerId), 7, 67, f);
                    AddTextToDocument(content, string.Format("实重: {0} KG ", labels.Weight), 7, 57, f);
                    AddTextToDocument(content, string.Format("尺寸: {0} * {1} * {2} CM", labels.Length, labels.Width, labels.Height), 7, 47, f);

                    // BarHeight sets the bar length in points and X sets the width of the
                    // narrowest bar. Font is null, so the barcode image carries no human-readable
                    // text; the number is drawn separately below it.
                    iTextSharp.text.pdf.Barcode128 barcode128Mshp = new iTextSharp.text.pdf.Barcode128();
                    barcode128Mshp.Code = labels.ExpressNo;
                    barcode128Mshp.BarHeight = 20;
                    barcode128Mshp.X = 0.6f;
                    barcode128Mshp.TextAlignment = Element.ALIGN_CENTER;
                    barcode128Mshp.Size = 5;
                    barcode128Mshp.Font = null;
                    iTextSharp.text.pdf.Barcode barcode = barcode128Mshp;
                    // BarcodeSize is worked out from Code and X, so its width grows with the
                    // length of ExpressNo. The barcode is then centred on the page, for example a
                    // 100-point-wide barcode gives x = (141.73 - 100) / 2 = 20.865.
                    float barcodeWidth = barcode.BarcodeSize.Width;
                    float x = (141.73F - barcodeWidth) / 2;

                    // Bars and text colour are both black. The image's lower-left corner is placed
                    // at (x, 20), so the bars rise from y=20 and the number text at y=8 sits
                    // beneath them.
                    iTextSharp.text.Image img = barcode128Mshp.CreateImageWithBarcode(writer.DirectContent, iTextSharp.text.BaseColor.Black, iTextSharp.text.BaseColor.Black);

                    img.SetAbsolutePosition(x, 20); //设置PDF中图片的位置
                    doc.Add(img);

                    // GetWidthPoint returns the width of the string in points at the given size.
                    // LabelX centres that width on the page in the same way as the barcode.
                    var labelWidth = baseFont.GetWidthPoint(labels.ExpressNo, 12);
                    float LabelX = (141.73F - labelWidth) / 2;
                    AddTextToDocument(content, labels.ExpressNo, LabelX, 8, fBarcode);

                    // The PDF is complete only after Close flushes it into ms, so ToArray has to
                    // come after this call.
                    doc.Close();
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Fills a container settlement sheet. The header comes from the container model. Each
        /// waybill row carries its freight in either an RMB column or a foreign-currency column,
        /// and the container fees are listed below the waybills. Summary rows convert foreign
        /// freight to RMB with the container exchange rate. Returns the path of the saved .xlsx
        /// file.
        /// </summary>
        static public string ExportCabinetReport(UserSession userSession, string TemplatePath, string ExportPath, V_ContainerModel v_ContainerModel, bool isIncludeExpressNo)
        {
            var retPath = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet worksheet = workbook.Worksheets[0];
                // The cells at [1,1] and [2,4] are overwritten with empty strings, which clears
                // whatever the template holds there.
                worksheet.Cells[1, 1].PutValue("");
                worksheet.Cells[1, 4].PutValue(v_ContainerModel.LoadingDate);
                worksheet.Cells[1, 7].PutValue(v_ContainerModel.StartDate);
                worksheet.Cells[2, 1].PutValue(v_ContainerModel.ExternalNO);
                worksheet.Cells[2, 4].PutValue("");
                worksheet.Cells[2, 7].PutValue(v_ContainerModel.FromPortName);
                worksheet.Cells[3, 1].PutValue(v_ContainerModel.CMHC);
                worksheet.Cells[3, 4].PutValue(v_ContainerModel.CabinetTypeName);
                worksheet.Cells[3, 7].PutValue(v_ContainerModel.EndPortName);
                //货柜汇率
                var exchangeRate = !v_ContainerModel.ExchangeRate.HasValue ? 1 : v_ContainerModel.ExchangeRate.Value;

                // ActualPayment sums freight in any currency other than RMB, and ActualPayment_r
                // sums RMB freight. Only ActualPayment is later divided by the container
                // exchangeRate, which falls back to 1 when the container has no rate.
                decimal ActualPayment = 0;
                decimal ActualPayment_r = 0;
                #region 运单
                // WayBillCollection must not be null. Its Count is read here and again in the fee
                // and summary row positions, even when the list is empty.
                var wayBillList = v_ContainerModel.WayBillCollection;
                if (wayBillList.Count > 0)
                {
                    // ImportDataTable writes the columns left to right from column A, so this
                    // order decides the target columns A to H. ActualPayment_r lands in G (index
                    // 6) and ActualPayment in H (index 7), where the totals are written later.
                    var tableS = new System.Data.DataTable();
                    tableS.Columns.Add("Number", typeof(string));
                    tableS.Columns.Add("Marks", typeof(string));
                    tableS.Columns.Add("QTY", typeof(string));
                    tableS.Columns.Add("Volume", typeof(string));
                    tableS.Columns.Add("Weight", typeof(string));
                    tableS.Columns.Add("UnitPrice", typeof(string));
                    tableS.Columns.Add("ActualPayment_r", typeof(string));
                    tableS.Columns.Add("ActualPayment", typeof(string));

                    // The sheet is named after the first waybill's InsideNO, with special
                    // characters replaced by "-". When that InsideNO is null, the fixed name "柜子"
                    // is used instead.
                    worksheet.Name = wayBillList[0].InsideNO==null?"柜子": RemoveSpecialCharacter(wayBillList[0].InsideNO, "-");

                    for (int i = 0; i < wayBillList.Count; i++)
                    {

                        var dataRow = tableS.NewRow();
                        dataRow["Marks"] = wayBillList[i].Marks;
                        dataRow["Number"] = wayBillList[i].Number;
                        dataRow["Weight"] = wayBillList[i].Weight;
                        dataRow["UnitPrice"] = wayBillList[i].UnitPrice;
                        dataRow["QTY"] = wayBillList[i].QTY;
                        dataRow["Volume"] = wayBillList[i].Volume;

                        // Weight, TWeight, Volume and TVolume are read with .Value, so a waybill
                        // with any of them null throws InvalidOperationException and stops the
                        // whole export.
                        var Freight = CalculateFreight(new ContainerWayBillVolumeModel()
                        {
                            UnitPrice = Convert.ToDecimal(wayBillList[i].UnitPrice),
                            Weight = wayBillList[i].Weight.Value,
                            TWeight = wayBillList[i].TWeight.Value,
                            Volume = wayBillList[i].Volume.Value,
                            TVolume = wayBillList[i].TVolume.Value,
                            ChargeVolume = Convert.ToDecimal(wayBillList[i].ChargeVolume),
                            BillingMethod = wayBillList[i].BillingMethod
                        });
                        // Only the exact string "RMB" counts as RMB. Null, blank or any other
                        // text, including "rmb", puts the freight into the foreign-currency column
                        // and total.
                        if (!string.IsNullOrWhiteSpace(wayBillList[i].CurrencyNumber) && wayBillList[i].CurrencyNumber == "RMB")
                        {
                            dataRow["ActualPayment_r"] = Freight;
                            ActualPayment_r += Freight;
                        }
                        else
                        {
                            dataRow["ActualPayment"] = Freight;
                            ActualPayment += Freight;
                        }
                        tableS.Rows.Add(dataRow);

                    }
                    // "A7" is zero-based row 6. No header row is written, so N waybills fill rows
                    // 6 to N+5 and the totals land on row N+6, directly below them. For example, 3
                    // waybills fill rows 6 to 8 and the totals go on row 9.
                    worksheet.Cells.ImportDataTable(tableS, false, "A" + (6 + 1));
                    worksheet.Cells[wayBillList.Count + 6, 6].PutValue(ActualPayment_r);
                    worksheet.Cells[wayBillList.Count + 6, 7].PutValue(ActualPayment);
                }
                #endregion

                #region 货柜费用
                var feeList = v_ContainerModel.FeeCollection;
                decimal ActualPayment_t = 0;
                // A null or empty fee list skips the fee table and the cell for the container
                // rate. ActualPayment_t then stays 0 in the summary rows.
                if (feeList != null && feeList.Count > 0)
                {
                    var tableT = new System.Data.DataTable();
                    tableT.Columns.Add("FeeTypeName", typeof(string));
                    tableT.Columns.Add("CurrencyName", typeof(string));
                    tableT.Columns.Add("Amount", typeof(string));
                    for (int i = 0; i < feeList.Count; i++)
                    {
                        var dataRow = tableT.NewRow();
                        dataRow["FeeTypeName"] = feeList[i].FeeTypeName;
                        dataRow["CurrencyName"] = feeList[i].CurrencyName;
                        // A fee with no amount counts as 0.
                        var amount = !feeList[i].Amount.HasValue ? 0 : feeList[i].Amount.Value;

                        // The row is added before Amount is set. This still works because the
                        // DataRow is a reference already held by the table, so the later
                        // assignments show up in it.
                        tableT.Rows.Add(dataRow);
                        // RMB fees add their rounded amount directly. Other fees are divided by
                        // their own rate and rounded, for example an amount of 100 at rate 6.5
                        // adds 15.38. A fee rate of zero throws DivideByZeroException. The Amount
                        // cell always shows the unconverted amount.
                        if (!string.IsNullOrWhiteSpace(feeList[i].CurrencyNumber) && feeList[i].CurrencyNumber == "RMB")
                        {
                            dataRow["Amount"] = Math.Round(amount, 2);
                            ActualPayment_t += Math.Round(amount, 2);
                        }

                        else
                        {
                            dataRow["Amount"] = Math.Round(amount, 2);
                            // The fee's own rate (or 1 if it has none) is kept apart from the
                            // container's exchangeRate, which the freight below still uses.
                            var feeExchangeRate = !feeList[i].ExchangeRate.HasValue ? 1 : feeList[i].ExchangeRate.Value;
                            ActualPayment_t += Math.Round(amount / feeExchangeRate, 2);
                        }

                    }
                    // Row N+10 in Excel terms is zero-based row N+9, so F fees fill rows N+9 to
                    // N+8+F and the fee total lands on row N+9+F, right after them. For example,
                    // with N=3 and F=2 the fees go on rows 12 and 13 and the total on row 14.
                    worksheet.Cells.ImportDataTable(tableT, false, "A" + (wayBillList.Count + 10));
                    worksheet.Cells[wayBillList.Count + 9 + feeList.Count, 2].PutValue(ActualPayment_t);
                    worksheet.Cells[wayBillList.Count + 9 + feeList.Count, 1].PutValue("人民币");
                    // Written once after the loop: this cell shows the container rate.
                    worksheet.Cells[wayBillList.Count + 8, 4].PutValue(exchangeRate);
                }
                #endregion

                // With no fees the count is 0, so the summary rows still land at fixed offsets
                // below the waybills.
                var feeCount = feeList == null ? 0 : feeList.Count;
                //换算金额
                decimal ActualPayment_m = Math.Round(ActualPayment / exchangeRate, 2);
                // Three summary rows: net, gross and fees. Net equals RMB freight plus converted
                // foreign freight minus fees. For example, RMB freight 1000 plus foreign freight
                // 650 at rate 6.5 (which gives 100), minus 200 in fees, gives a net of 900, a
                // gross of 1100 and fees of 200. A container rate of zero throws
                // DivideByZeroException before these rows are written.
                worksheet.Cells[wayBillList.Count + 11 + feeCount, 1].PutValue(ActualPayment_r + ActualPayment_m - ActualPayment_t);
                worksheet.Cells[wayBillList.Count + 11 + feeCount, 3].PutValue(exchangeRate);
                worksheet.Cells[wayBillList.Count + 12 + feeCount, 1].PutValue(ActualPayment_r + ActualPayment_m);
                worksheet.Cells[wayBillList.Count + 13 + feeCount, 1].PutValue(ActualPayment_t);

                var exportExcelName = Path.GetFileName(ExportPath);
                var extension = Path.GetExtension(ExportPath);
                // Replace swaps every occurrence of the extension text anywhere in the path, not
                // only at its end. A path with no extension gives an empty string here, and
                // Replace throws ArgumentException on an empty oldValue.
                retPath = ExportPath.Replace(extension, ".xlsx");
                workbook.Save(retPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retPath;
        }

        /// <summary>
        /// Writes a monthly list of containers: income and cost in RMB and in foreign currency,
        /// with column totals and one profit figure converted to RMB row by row. The title and
        /// sheet name embed mouth. The saved file's path is not returned; it is ExportPath with its
        /// extension text replaced by .xlsx.
        /// </summary>
        static public void ExportCabinetMonthlyReport(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerTotalExpenseModel> v_WayBillModels, string mouth)
        {
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet worksheet = workbook.Worksheets[0];
                var name = $"示例货运{mouth}月份营业报表";
                worksheet.Name = name;
                worksheet.Cells[0, 0].PutValue(name);

                var table = new System.Data.DataTable();
                table.Columns.Add("No", typeof(string));
                table.Columns.Add("LoadingDate", typeof(string));
                table.Columns.Add("InsideNO", typeof(string));
                table.Columns.Add("ActualPayment_r", typeof(string));
                table.Columns.Add("ActualPayment", typeof(string));
                table.Columns.Add("TotalCost_r", typeof(string));
                table.Columns.Add("TotalCost", typeof(string));

                decimal TotalCost = 0;//总成本
                decimal ActualPayment = 0;//总收入
                decimal TotalCost_r = 0;//总成本
                decimal ActualPayment_r = 0;//总收入
                // Reassigned for every row, so each container's amounts are converted with that
                // container's own rate, or 1 when it has none.
                decimal exchangeRate = 1;//汇率
                decimal TTotal = 0;

                // An empty list imports no rows, but the total and profit cells are still written,
                // as zeros. A null list throws NullReferenceException when Count is read.
                if (v_WayBillModels.Count > 0)
                {
                    for (var i = 0; i < v_WayBillModels.Count; i++)
                    {
                        var dataRow = table.NewRow();
                        exchangeRate = !v_WayBillModels[i].ExchangeRate.HasValue ? 1 : v_WayBillModels[i].ExchangeRate.Value;
                        dataRow["No"] = i + 1;
                        // Keeps only the text before the first space of LoadingDate, which drops
                        // any time part. A null LoadingDate becomes an empty cell.
                        dataRow["LoadingDate"] = v_WayBillModels[i].LoadingDate != null ? v_WayBillModels[i].LoadingDate.Split(' ')[0] : "";
                        dataRow["InsideNO"] = v_WayBillModels[i].InsideNO;
                        var ActualPayment_r1 = !v_WayBillModels[i].ActualPayment_r.HasValue ? 0 : v_WayBillModels[i].ActualPayment_r.Value;
                        var TotalCost_r1 = !v_WayBillModels[i].TotalCost_r.HasValue ? 0 : v_WayBillModels[i].TotalCost_r.Value;
                        var TotalCost1 = !v_WayBillModels[i].TotalCost.HasValue ? 0 : v_WayBillModels[i].TotalCost.Value;
                        var ActualPayment1 = !v_WayBillModels[i].ActualPayment.HasValue ? 0 : v_WayBillModels[i].ActualPayment.Value;

                        // Each amount is rounded to 2 places once, and the same rounded value is
                        // both displayed and summed, so every column total equals the sum of the
                        // figures shown.
                        dataRow["ActualPayment_r"] = Math.Round(ActualPayment_r1, 2);
                        dataRow["ActualPayment"] = Math.Round(ActualPayment1, 2);
                        dataRow["TotalCost_r"] = Math.Round(TotalCost_r1, 2);
                        dataRow["TotalCost"] = Math.Round(TotalCost1, 2);

                        ActualPayment_r += Math.Round(ActualPayment_r1, 2);
                        ActualPayment += Math.Round(ActualPayment1, 2);
                        TotalCost_r += Math.Round(TotalCost_r1, 2);
                        TotalCost += Math.Round(TotalCost1, 2);

                        // Profit in RMB per container equals (RMB income minus RMB cost) plus the
                        // foreign margin divided by that container's rate and rounded. For
                        // example, 500 minus 300 plus (130 minus 65) / 6.5 gives 200 + 10 = 210. A
                        // rate of zero throws DivideByZeroException.
                        TTotal += Math.Round(ActualPayment_r1, 2) - Math.Round(TotalCost_r1, 2) + Math.Round((Math.Round(ActualPayment1, 2) - Math.Round(TotalCost1, 2)) / exchangeRate, 2);

                        table.Rows.Add(dataRow);
                    }
                }
                // "A3" is zero-based row 2, so M containers fill rows 2 to M+1. The totals are
                // written on row M+3 and the profit on row M+5; for example, 4 containers put the
                // totals on row 7 and the profit on row 9.
                worksheet.Cells.ImportDataTable(table, false, "A3");
                worksheet.Cells[3 + v_WayBillModels.Count, 3].PutValue(ActualPayment_r);
                worksheet.Cells[3 + v_WayBillModels.Count, 4].PutValue(ActualPayment);
                worksheet.Cells[3 + v_WayBillModels.Count, 5].PutValue(TotalCost_r);
                worksheet.Cells[3 + v_WayBillModels.Count, 6].PutValue(TotalCost);
                worksheet.Cells[5 + v_WayBillModels.Count, 2].PutValue(TTotal);

                var exportExcelName = Path.GetFileName(ExportPath);
                var extension = Path.GetExtension(ExportPath);
                var retPath = ExportPath.Replace(extension, ".xlsx");
                workbook.Save(retPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Creates one sheet per InsideNO. Each sheet is a copy of the first template sheet, filled
        /// from row 2 with the waybills for that InsideNO. Returns the saved path. The list must
        /// contain at least one item, because element 0 is read without a check.
        /// </summary>
        static public string ExportIncoming(UserSession userSession, string TemplatePath, string ExportPath, List<SendWaybillModel> containerSendWayBills)
        {
            string retPath = "";
            try
            {

                Workbook workbook = new Workbook(TemplatePath);
                var oldInsideNo = containerSendWayBills[0].InsideNO;
                workbook.Worksheets[0].Name = RemoveSpecialCharacter(oldInsideNo, "-") + "-Incoming";
                var lstInsideNo = new List<string>();
                lstInsideNo.Add(oldInsideNo);
                // New sheets start only where InsideNO differs from the previous item, so the
                // input should be grouped by InsideNO. If a value comes back after another value,
                // it gets a second sheet and a duplicate entry in lstInsideNo. Both sheets are
                // then filled with every waybill for that value, because rows are selected with
                // Where.
                for (var i = 1; i < containerSendWayBills.Count; i++)
                {
                    if (containerSendWayBills[i].InsideNO != oldInsideNo)
                    {
                        // All copies are made before any sheet is filled, so each one is a copy of
                        // the still-empty template. The new sheet's index n is added to its name,
                        // for example "X-Incoming1", so sheet names stay different.
                        var n = workbook.Worksheets.AddCopy(0);
                        oldInsideNo = containerSendWayBills[i].InsideNO;
                        workbook.Worksheets[n].Name = RemoveSpecialCharacter(oldInsideNo, "-") + "-Incoming" + n;
                        lstInsideNo.Add(oldInsideNo);
                    }
                }
                var importPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                var FileFullPath = string.Format(@"{0}\{1}", importPath, ExportFilePath.PeersPath);
                for (int i = 0; i < lstInsideNo.Count; i++)
                {
                    // Sheet i belongs to lstInsideNo[i], because sheets are appended in the same
                    // order as the values were added to the list.
                    Worksheet worksheet = workbook.Worksheets[i];
                    List<SendWaybillModel> lstSendWaybillModel = containerSendWayBills.Where(w => w.InsideNO == lstInsideNo[i]).ToList();

                    // Columns such as Do, ETA, G, PU D., Dlvr D. and Remark are never filled. They
                    // still hold their positions, so the filled columns land under the right
                    // template headings.
                    System.Data.DataTable dtPacking = new System.Data.DataTable();
                    dtPacking.Columns.Add("Do", typeof(string));
                    dtPacking.Columns.Add("Cust", typeof(string));
                    dtPacking.Columns.Add("Container", typeof(string));
                    dtPacking.Columns.Add("ETA", typeof(string));
                    dtPacking.Columns.Add("A. Wsh", typeof(string));
                    dtPacking.Columns.Add("Unst D.", typeof(string));
                    dtPacking.Columns.Add("G", typeof(string));
                    dtPacking.Columns.Add("Reference", typeof(string));
                    dtPacking.Columns.Add("Marks", typeof(string));
                    dtPacking.Columns.Add("QTY", typeof(string));
                    dtPacking.Columns.Add("Volume", typeof(string));
                    dtPacking.Columns.Add("Weight", typeof(string));
                    dtPacking.Columns.Add("Area", typeof(string));
                    dtPacking.Columns.Add("State", typeof(string));
                    dtPacking.Columns.Add("PC", typeof(string));
                    dtPacking.Columns.Add("PU D.", typeof(string));
                    dtPacking.Columns.Add("Dlvr D.", typeof(string));
                    dtPacking.Columns.Add("Remark", typeof(string));

                    if (lstSendWaybillModel != null && lstSendWaybillModel.Count > 0)
                    {
                        for (int r = 0; r < lstSendWaybillModel.Count; r++)
                        {
                            var dataRow = dtPacking.NewRow();
                            dataRow["Cust"] = lstSendWaybillModel[r].Number;
                            dataRow["Container"] = lstSendWaybillModel[r].ExternalNO;
                            dataRow["Reference"] = lstSendWaybillModel[r].InsideNO;
                            dataRow["Marks"] = lstSendWaybillModel[r].ShippingMarksNumber;
                            dataRow["QTY"] = lstSendWaybillModel[r].QTY;
                            dataRow["Volume"] = lstSendWaybillModel[r].Volume;
                            dataRow["Weight"] = lstSendWaybillModel[r].Weight;
                            dataRow["Area"] = lstSendWaybillModel[r].Address;
                            dataRow["State"] = lstSendWaybillModel[r].State;
                            dataRow["PC"]= lstSendWaybillModel[r].Postcode;
                            dtPacking.Rows.Add(dataRow);
                        }
                        // "A2" leaves the template's heading row (row 1) untouched.
                        worksheet.Cells.ImportDataTable(dtPacking, false, "A2");
                    }
                }
                var exportExcelName = Path.GetFileName(ExportPath);
                var extension = Path.GetExtension(ExportPath);
                retPath = ExportPath.Replace(extension, ".xlsx");
                // Makes the first sheet the active and selected one when the file is opened,
                // whichever sheet was copied last.
                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;
                workbook.Save(retPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retPath;
        }

        /// <summary>
        /// Like ExportIncoming, but it splits the items into sheets by ReferenceNo. Within each
        /// sheet, rows are grouped by Marking and Area, and each group is followed by a bold,
        /// double-height Total row. The same rules apply: the list must not be empty, and it should
        /// be ordered by ReferenceNo.
        /// </summary>
        static public string ExportPackingIncoming(UserSession userSession, string TemplatePath, string ExportPath, List<PackingIncoming> containerSendWayBills)
        {
            string retPath = "";
            try
            {

                Workbook workbook = new Workbook(TemplatePath);
                var oldReferenceNo = containerSendWayBills[0].ReferenceNo;
                workbook.Worksheets[0].Name = RemoveSpecialCharacter(oldReferenceNo, "-") + "-Incoming";
                var lstInsideNo = new List<string>();
                lstInsideNo.Add(oldReferenceNo);
                for (var i = 1; i < containerSendWayBills.Count; i++)
                {
                    if (containerSendWayBills[i].ReferenceNo != oldReferenceNo)
                    {
                        var n = workbook.Worksheets.AddCopy(0);
                        oldReferenceNo = containerSendWayBills[i].ReferenceNo;
                        workbook.Worksheets[n].Name = RemoveSpecialCharacter(oldReferenceNo, "-") + "-Incoming" + n;
                        lstInsideNo.Add(oldReferenceNo);
                    }
                }
                var importPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                var FileFullPath = string.Format(@"{0}\{1}", importPath, ExportFilePath.PeersPath);
                for (int i = 0; i < lstInsideNo.Count; i++)
                {
                    Worksheet worksheet = workbook.Worksheets[i];
                    List<PackingIncoming> lstSendWaybillModel = containerSendWayBills.Where(w => w.ReferenceNo == lstInsideNo[i]).ToList();

                    System.Data.DataTable dtPacking = new System.Data.DataTable();
                    dtPacking.Columns.Add("Do", typeof(string));
                    dtPacking.Columns.Add("StickerNo", typeof(string));
                    dtPacking.Columns.Add("Cust", typeof(string));
                    dtPacking.Columns.Add("Container", typeof(string));
                    dtPacking.Columns.Add("Reference", typeof(string));
                    dtPacking.Columns.Add("Marks", typeof(string));
                    dtPacking.Columns.Add("QTY", typeof(string));
                    dtPacking.Columns.Add("Volume", typeof(string));
                    dtPacking.Columns.Add("Weight", typeof(string));
                    dtPacking.Columns.Add("Area", typeof(string));
                    dtPacking.Columns.Add("State", typeof(string));
                    dtPacking.Columns.Add("PC", typeof(string));
                    dtPacking.Columns.Add("Remark", typeof(string));

                    // A null Area is grouped together with an empty string. GroupBy keeps groups
                    // in the order their keys first appear and keeps items within a group in
                    // source order, so each Total row follows the rows it sums.
                    var list = lstSendWaybillModel.GroupBy(x => new { Marking = x.Marking, Area = x.Area ?? "" }).ToList();

                    if (lstSendWaybillModel != null && lstSendWaybillModel.Count > 0)
                    {
                        foreach (var item in list)
                        {
                            // Running sums for one group, reset for each group. Null Qty, M3 or
                            // KGS values count as 0, both in the cells and in the sums.
                            long qty = 0; decimal m3 = 0; decimal kgs = 0;
                            foreach (var item2 in item)
                            {
                                var dataRow = dtPacking.NewRow();
                                dataRow["StickerNo"] = item2.StickerNo;
                                dataRow["Cust"] = item2.Cust;
                                dataRow["Container"] = item2.ContainerNo;
                                dataRow["Reference"] = item2.ReferenceNo;
                                dataRow["Marks"] = item2.Marking;
                                dataRow["QTY"] = item2.Qty.GetValueOrDefault();
                                dataRow["Volume"] = item2.M3.GetValueOrDefault();
                                dataRow["Weight"] = item2.KGS.GetValueOrDefault();
                                dataRow["Area"] = item2.Area;
                                dataRow["State"] = item2.State;
                                dataRow["PC"] = item2.PC;
                                dataRow["Remark"] = item2.Remark;
                                dtPacking.Rows.Add(dataRow);
                                qty += item2.Qty.GetValueOrDefault();
                                m3 += item2.M3.GetValueOrDefault();
                                kgs += item2.KGS.GetValueOrDefault();
                            }
                            // The summary row is marked only by "Total" in Marks. The styling loop
                            // below looks for that text, so a data row whose Marking is "Total"
                            // gets the same styling.
                            var dataRow1 = dtPacking.NewRow();
                            dataRow1["Marks"] = "Total";
                            dataRow1["QTY"] = qty;
                            dataRow1["Volume"] = m3;
                            dataRow1["Weight"] = kgs;
                            dtPacking.Rows.Add(dataRow1);
                        }
                        /*导入数据从第二行开始 第一行留标题使用*/
                        worksheet.Cells.ImportDataTable(dtPacking, false, "A2");

                        // The table was imported starting at zero-based row 1, so table row r sits
                        // on worksheet row 1 + r.
                        int startRow = 1;
                        int startColumn = dtPacking.Columns.IndexOf("Marks");
                        for (int r = 0; r < dtPacking.Rows.Count; r++)
                        {
                            if (dtPacking.Rows[r]["Marks"].ToString() == "Total")
                            {
                                int row = startRow + r;
                                // Total rows get twice their current height, and every one of the
                                // 13 imported columns in that row is made bold.
                                worksheet.Cells.SetRowHeight(row, worksheet.Cells.GetRowHeight(row) * 2);
                                int columnCount = dtPacking.Columns.Count;
                                for (int j = 0; j < columnCount; j++)
                                {
                                    Cell cell = worksheet.Cells[row, j];
                                    Style cellStyle = cell.GetStyle();
                                    cellStyle.Font.IsBold = true;
                                    cell.SetStyle(cellStyle);
                                }
                            }
                        }
                    }
                    // This save sits inside the per-sheet loop, so the same file is written once
                    // per sheet. The last write happens after the final sheet is filled and
                    // contains all of them. The list always has at least one entry, so the file is
                    // always saved.
                    var exportExcelName = Path.GetFileName(ExportPath);
                    var extension = Path.GetExtension(ExportPath);
                    retPath = ExportPath.Replace(extension, ".xlsx");
                    workbook.Worksheets.ActiveSheetIndex = 0;
                    workbook.Worksheets[0].IsSelected = true;
                    workbook.Save(retPath);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retPath;
        }

        /// <summary>
        /// Fills a delivery sheet for one pickup site. The header comes from the first delivery
        /// order, followed by one row per order starting at row 10, with quantity, volume and
        /// weight totals underneath. Returns the saved path.
        /// </summary>
        static public string ExportDriverDeliveryOrder2(UserSession userSession, string TemplatePath, string ExportPath, V_DeliveryLineModel v_DeliveryLines)
        {
            var retPath = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                // deliveryOrders must hold at least one order. Element 0 is read here, before the
                // null and count check further down.
                var sheetName = v_DeliveryLines.deliveryOrders[0].PickUpSiteName;
                workbook.Worksheets[0].Name = RemoveSpecialCharacter(sheetName, "-");
                var importPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);

                var FileFullPath = string.Format(@"{0}\{1}", importPath, ExportFilePath.PeersPath);

                var postcodeStates = new List<PostcodeStateModel>();

                // The postcode table is loaded only for these three LoginCompany values. For every
                // other company, PostCodeArea receives an empty list.
                if (userSession.LoginCompany == "ENT" || userSession.LoginCompany == "鑫宏" || userSession.LoginCompany == "鑫成")
                {
                    postcodeStates = WayBillDALHelper.QueryPostcodeState(new PostcodeStateModel());
                }

                Worksheet worksheet = workbook.Worksheets[0];

                #region "加载数据"
                // Each header cell is written only when its value is not blank. Otherwise the
                // template's own content stays in that cell.
                if (!string.IsNullOrWhiteSpace(v_DeliveryLines.deliveryOrders[0].PickUpSiteName))
                    worksheet.Cells[2, 0].PutValue("Site Name: " + v_DeliveryLines.deliveryOrders[0].PickUpSiteName);

                if (!string.IsNullOrWhiteSpace(v_DeliveryLines.deliveryOrders[0].PickUpTel))
                    worksheet.Cells[4, 0].PutValue("Site Tel: " + v_DeliveryLines.deliveryOrders[0].PickUpTel);

                if (!string.IsNullOrWhiteSpace(v_DeliveryLines.deliveryOrders[0].PartitionArea))
                    worksheet.Cells[2, 5].PutValue(v_DeliveryLines.deliveryOrders[0].PartitionArea);

                if (!string.IsNullOrWhiteSpace(v_DeliveryLines.deliveryOrders[0].PickUpTime))
                    worksheet.Cells[4, 5].PutValue(v_DeliveryLines.deliveryOrders[0].PickUpTime);

                if (!string.IsNullOrWhiteSpace(v_DeliveryLines.deliveryOrders[0].DeliveryDateInfo))
                    worksheet.Cells[6, 5].PutValue(v_DeliveryLines.deliveryOrders[0].DeliveryDateInfo);

                //送货主表
                System.Data.DataTable packingTable = new System.Data.DataTable();
                packingTable.Columns.Add("Do", typeof(string));
                packingTable.Columns.Add("REFERENCE", typeof(string));
                packingTable.Columns.Add("STICKERNO", typeof(string));
                packingTable.Columns.Add("MARKING", typeof(string));
                packingTable.Columns.Add("QTY", typeof(string));
                packingTable.Columns.Add("M3", typeof(string));
                packingTable.Columns.Add("KGS", typeof(string));
                packingTable.Columns.Add("ADDRESS", typeof(string));
                packingTable.Columns.Add("STATE", typeof(string));
                packingTable.Columns.Add("POSTCODE", typeof(string));
                packingTable.Columns.Add("REMARK", typeof(string));
                //送货明细
                if (v_DeliveryLines.deliveryOrders != null && v_DeliveryLines.deliveryOrders.Count > 0)
                {
                    long TQty = 0;
                    decimal TM3 = 0;
                    decimal TKGS = 0;

                    var deliveryOrders = v_DeliveryLines.deliveryOrders;
                    for (int r = 0; r < deliveryOrders.Count; r++)
                    {
                        var dataRow = packingTable.NewRow();
                        // Do is a running number starting at 1. The REFERENCE column gets
                        // ContainerNo and STICKERNO gets Number.
                        dataRow["Do"] = r + 1;
                        dataRow["REFERENCE"] = ((DeliveryOrderModel)deliveryOrders[r]).ContainerNo;
                        dataRow["STICKERNO"] = ((DeliveryOrderModel)deliveryOrders[r]).Number;
                        dataRow["MARKING"] = ((DeliveryOrderModel)deliveryOrders[r]).Marks;
                        dataRow["QTY"] = ((DeliveryOrderModel)deliveryOrders[r]).QTY;

                        // Convert.ToInt32 gives 0 for a null QTY. Text that is not a whole number
                        // throws FormatException.
                        TQty += Convert.ToInt32(((DeliveryOrderModel)deliveryOrders[r]).QTY);

                        // Volume is rounded to 3 places and weight to 2, and null values count as
                        // 0. The totals sum the rounded values, so they match the figures shown,
                        // and rounding them again at output changes nothing.
                        var M3 = deliveryOrders[r].DeliverVolume.HasValue ? Convert.ToDecimal(deliveryOrders[r].DeliverVolume) : 0;
                        dataRow["M3"] = Math.Round(M3, 3);

                        TM3 += Math.Round(M3, 3);

                        var KGS = ((DeliveryOrderModel)deliveryOrders[r]).Weight.HasValue ? Convert.ToDecimal(((DeliveryOrderModel)deliveryOrders[r]).Weight) : 0;

                        dataRow["KGS"] = Math.Round(KGS, 2);

                        TKGS += Math.Round(KGS, 2);

                        dataRow["ADDRESS"] = ((DeliveryOrderModel)deliveryOrders[r]).ShipToADDR;
                        // The state shown comes from PostCodeArea, which is given the postcode,
                        // the state and the loaded postcode table.
                        dataRow["STATE"] = BaseDataDALHelper.PostCodeArea(((DeliveryOrderModel)deliveryOrders[r]).ShipToPostCode, ((DeliveryOrderModel)deliveryOrders[r]).ShipToState, postcodeStates);


                        dataRow["POSTCODE"] = ((DeliveryOrderModel)deliveryOrders[r]).ShipToPostCode;
                        dataRow["REMARK"] = ((DeliveryOrderModel)deliveryOrders[r]).Remarks;

                        packingTable.Rows.Add(dataRow);
                    }

                    // Logs the whole table as JSON before it is written to the sheet.
                    logger.Info("dtPacking" + StringUtils.JsonToString(packingTable));

                    // "A10" is zero-based row 9, so D orders fill rows 9 to D+8. The totals are
                    // written on row D+10 in columns 4 to 6, under QTY, M3 and KGS; for example, 5
                    // orders put the totals on row 15.
                    worksheet.Cells.ImportDataTable(packingTable, false, "A" + (10));

                    worksheet.Cells[deliveryOrders.Count + 10, 4].PutValue(TQty);
                    worksheet.Cells[deliveryOrders.Count + 10, 5].PutValue(Math.Round(TM3, 3));
                    worksheet.Cells[deliveryOrders.Count + 10, 6].PutValue(Math.Round(TKGS, 2));


                }
                #endregion

                var exportExcelName = Path.GetFileName(ExportPath);
                var extension = Path.GetExtension(ExportPath);
                retPath = ExportPath.Replace(extension, ".xlsx");

                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;
                workbook.Save(retPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }


            return retPath;
        }
    }
}
