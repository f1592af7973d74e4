/*
 * Builds shipping documents from logistics data: a 10 cm square PDF waybill label drawn with
 * iTextSharp, and two customs clearance spreadsheets filled from Excel templates with
 * Aspose.Cells. The PDF method places text, lines, a logo and a Code128 barcode at absolute
 * coordinates on a single page, using the private font loader and text helper. The spreadsheet
 * methods read the export root from configuration and open a template from its Template folder.
 * They flatten the input into a DataTable, import it at cell A2, then merge, style and add
 * formulas by row index, so every index offset depends on that A2 anchor. Each spreadsheet method
 * saves under a timestamped name in the export directory and returns only that file name.
 */
using Aspose.Cells;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Cell = Aspose.Cells.Cell;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
namespace MIROVIA.Services.LY.DAL
{ 
    public partial class ExcelHeper
    {

        /// <summary>
        /// 生成物流PDF面单（283.46pt标准尺寸）
        /// </summary>
        /// <param name="ExportPath">导出路径</param>
        /// <param name="wayBill">物流数据</param>
        public static void GeneratePelvoLinWayBillPDF(string ExportPath, HY_LABELModel wayBill)
        {
            // fs is declared outside the try so the catch block can release a stream that was
            // opened before a later step threw.
            FileStream fs = null;
            try
            {
                // 1. 确保目录存在
                string directoryPath = Path.GetDirectoryName(ExportPath);
                // The target folder is created on demand, and any existing file at ExportPath is
                // removed before the new label is written.
                if (!Directory.Exists(directoryPath))
                    Directory.CreateDirectory(directoryPath);

                // 若文件已存在，删除旧文件
                if (File.Exists(ExportPath))
                    File.Delete(ExportPath);

                // 2. 创建PDF文档（283.46pt×283.46pt = 10cm×10cm）
                iTextSharp.text.Document document = new iTextSharp.text.Document(new iTextSharp.text.Rectangle(283.46f, 283.46f)); // 直接使用pt单位
                // On success the stream is disposed only after document.Close(), which has to run first so
                // the PDF is written out completely before the file handle goes away.
                fs = new FileStream(ExportPath, FileMode.Create);
                // The writer must be bound to the document before Open so that all page content
                // goes to fs.
                PdfWriter writer = PdfWriter.GetInstance(document, fs);
                // These margins have little effect, because every item below is placed at absolute
                // coordinates.
                document.SetMargins(0.2f, 0.2f, 0.2f, 0.2f); // 微调边距，适配小尺寸
                document.AddAuthor("PelvoLin Logistics");
                // Open must come before any drawing; DirectContent and document.Add are only used
                // after this call.
                document.Open();

                // 3. 字体配置（支持中文、加粗）
                BaseFont baseFont = LoadChineseFont(); // 调用加载中文字体方法
                // The bold face comes from a fixed path, takes face 0 of the TTC collection and is
                // embedded; if the file is missing, CreateFont throws and the catch below wraps
                // the error.
                BaseFont boldBaseFont = BaseFont.CreateFont("C:\\Windows\\Fonts\\msyhbd.ttc,0", BaseFont.IDENTITY_H, true);
                // 加粗样式（iTextSharp 5.5.13正确用法）
                iTextSharp.text.Font ItemFont = new iTextSharp.text.Font(boldBaseFont, 35f, iTextSharp.text.Font.BOLD);
                // All three text fonts share the loader's base font. AddTextToDocument passes on
                // only BaseFont and Size, so the BOLD flag on boldFont and lsFont does not change
                // the drawn glyphs; only the 35pt ItemFont, built on the bold face, prints
                // heavier.
                iTextSharp.text.Font normalFont = new iTextSharp.text.Font(baseFont, 10f);       // 普通10字体
                iTextSharp.text.Font boldFont = new iTextSharp.text.Font(baseFont, 12f, iTextSharp.text.Font.BOLD); // 加粗12字体
                iTextSharp.text.Font lsFont = new iTextSharp.text.Font(baseFont, 12f, iTextSharp.text.Font.BOLD); // 加粗12字体

                // 4. 绘制边框（简化边框，提升打印清晰度）
                PdfContentByte cb = writer.DirectContent;
                // PDF coordinates start at the bottom-left, so y = 283.36 is the top edge; the
                // frame sits 0.1pt inside the 283.46pt page edges.
                DrawLine(cb, 0.1f, 0.1f, 0.1f, 283.36f); // 左侧边框
                DrawLine(cb, 283.36f, 0.1f, 283.36f, 283.36f); // 右侧边框
                DrawLine(cb, 0.1f, 0.1f, 283.36f, 0.1f); // 底部边框
                DrawLine(cb, 0.1f, 283.36f, 283.36f, 283.36f); // 顶部边框
                                                               // 4. 加载Logo
                string logoPath;
                // Any company other than "XL" gets XBLogo.png and only "XL" gets DMXL.jpg. The
                // path is resolved through HttpContext.Current, so this method needs a live web
                // request.
                if (wayBill.CompanyName != "XL") // 注意：字符串比较用 != 而非 ==
                {
                    logoPath = System.Web.HttpContext.Current.Server.MapPath("~/Image/XBLogo.png");
                }
                else
                {
                    logoPath = System.Web.HttpContext.Current.Server.MapPath("~/Image/DMXL.jpg");
                }
                // A missing logo file is skipped without error, and the rest of the label still
                // renders.
                if (File.Exists(logoPath))
                {
                    iTextSharp.text.Image logo = iTextSharp.text.Image.GetInstance(logoPath);
                    // 直接适配283pt，无需复杂缩放（简化逻辑，避免空白）
                    logo.ScaleToFit(85f, 30f); // iTextSharp logo 的宽高
                    logo.SetAbsolutePosition(14.17f, 240f); // iTextSharp logo 的x、y位置
                    document.Add(logo);
                }

                // 4. 绘制条形码 -Code128格式
                Barcode128 wayCode = new Barcode128();
                // The waybill number is encoded as Code128. Because the human-readable bar text is
                // switched off, the same number is printed as text in the date line and the REFE
                // line.
                wayCode.Code = (wayBill.WayBillNumber);
                wayCode.BarHeight = 35f; // 条形码高度35pt
                wayCode.X = 1.0f; // 条码粗细（1.0最清晰）
                wayCode.TextAlignment = iTextSharp.text.Element.ALIGN_LEFT;
                wayCode.Font = null; // 不显示条码文字

                float way_Row0_X = 141.73f;
                float way_Row0_Y = 230f;
                iTextSharp.text.Image wayBarcodeImage = wayCode.CreateImageWithBarcode(cb, BaseColor.Black, BaseColor.Black);
                // x = 240.12 − 141.73 = 98.39pt, so the bars start to the right of the logo. With
                // a 35pt bar height, the bars cover roughly y 230 to 265.
                wayBarcodeImage.SetAbsolutePosition(240.12f - way_Row0_X, way_Row0_Y);
                document.Add(wayBarcodeImage);
                //时间 215
                AddTextToDocument(cb, ($"Date: {  StringHelper.ToDateTime(wayBill.StorageDate).ToString("yyyy-MM-dd")}    {wayBill.WayBillNumber}"), 28.34f, 220, normalFont);
                // 分割线 (上移10pt)
                DrawLine(cb, 0.1f, 210f, 283.36f, 210f);
                //LOGO
                AddTextToDocument(cb, (wayBill.CompanyName == "XL" ? "XL示例物流" : "ST示例物流"), 28.34f, 195, lsFont);
                // 分割线
                DrawLine(cb, 0.1f, 190f, 283.36f, 190f);
                //0X0
                AddTextToDocument(cb, ($"{wayBill.Mark ?? ""}"), 5.34f, 145, ItemFont);
                //主要地址
                string address = $"ADDR: {wayBill.ShipToAddress}";
                // ShowTextAligned draws a single unwrapped line, so a long address is not broken
                // across lines.
                AddTextToDocument(cb,address, 28.34f, 128, normalFont);
                //137（分割线）
                DrawLine(cb, 0.1f, 120f, 283.36f, 120f);
                //目的地
                string OData = $"{wayBill.ShortNumber}{wayBill.CountryCode}    派送    PCS:{wayBill.Qty}";
                // ShortNumber and CountryCode are joined with no separator; for example, "12" and
                // "MY" with Qty 3 give "12MY    派送    PCS:3".
                AddTextToDocument(cb, OData, 28.34f, 100, normalFont);
                //0X0
                AddTextToDocument(cb, ($"{wayBill.Mark ?? ""}"), 28.34f, 80, boldFont);
             
                 
                //单号
                AddTextToDocument(cb, ($"REFE:{wayBill.WayBillNumber  }"), 28.34f, 60, normalFont);

                // 11. 关闭文档
                document.Close();
                // Close flushes the page into fs, so it must run before Dispose; disposing first
                // would leave a truncated file.
                fs.Dispose();
                
            }
            catch (Exception ex)
            {
                // On failure the document is not closed, the stream is released, and the error is
                // rethrown with the original as InnerException; a partial file may remain at
                // ExportPath.
                fs?.Dispose();
                throw new Exception("生成示例物流PDF面单失败: " + ex.Message, ex);
            }
        }
        /// <summary>
        /// 加载Windows系统的宋体字体作为中文字体（核心！）
        /// </summary>
        /// <returns>iTextSharp的BaseFont对象</returns>
        private static BaseFont LoadChineseFont()
        {
            // Candidates are tried in order, and the first one whose file exists and loads is
            // returned. The ",0" suffix selects the first face of a TrueType collection and is
            // stripped before the existence check; NOT_EMBEDDED leaves the font data out of the
            // PDF.
            try
            {
                // 中文字体候选路径（SIMSUN）
                string[] fontPaths =
                {
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "simsun.ttc,0"),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "simsun.ttf,0"),
                    "c:\\windows\\fonts\\simsun.ttc,0",
                    "c:\\winnt\\fonts\\simsun.ttc,0",
                    // 本地字体（放在exe目录的Fonts文件夹）
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fonts", "simsun.ttc,0"),
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "simsun.ttc,0")
                };

                foreach (var path in fontPaths)
                {
                    try
                    {
                        string filePath = path.Split(',')[0];
                        if (File.Exists(filePath))
                        {
                            return BaseFont.CreateFont(path, BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED);
                        }
                    }
                    catch { continue; }
                }

                // 最终兜底
                return BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
            }
            catch
            {
                // Helvetica with CP1252 covers only Western characters, so Chinese text drawn with
                // it will not show. This fallback is returned both when no candidate exists and
                // when building the list itself throws.
                return BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
            }
        }
        /// <summary>
        /// 文本添加方法（使用iTextSharp的Font类型）
        /// </summary>
        private static void AddTextToDocument(iTextSharp.text.pdf.PdfContentByte cb, string text, float x, float y, iTextSharp.text.Font font, int alignment=0)
        {
            // Each call opens and closes its own text block, which the content stream requires
            // around text operators. Rotation is 0, and alignment 0 means left, so (x, y) is the
            // start of the baseline.
            cb.BeginText();
            cb.SetFontAndSize(font.BaseFont, font.Size); // 取出底层BaseFont
            cb.ShowTextAligned(alignment, text, x, y, 0); // 0=左对齐，2=右对齐
            cb.EndText();
        }

        /// <summary>
        /// Builds a clearance sheet in which each waybill in dt2 becomes a block of rows, one per
        /// matching dt row; the per-waybill columns of each block are then merged vertically.
        /// </summary>
        public static string CustomsClearanceForm(DataTable dt, DataTable dt2)
        {

            string DownloadPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
            //源文件路径
            string filePath = $"{DownloadPath}\\{ExportFilePath.ExportPath}";
            // The template and the output folder both live under the configured export root, and
            // only the template's first sheet is filled.
            string fileMuBan = $"{DownloadPath}\\{"Template\\样例清关单.xlsx"}";

            FileHelper.DeleteSpecialDirectoryData(filePath, 5);


            Workbook workbook = new Workbook(fileMuBan);
             
            Worksheet WorksheetBook = workbook.Worksheets[0];

            // Sixteen string columns map in order to sheet columns A to P; each Rows.Add below
            // supplies fifteen values, so column p stays empty.
            DataTable dt1 = new DataTable();
            dt1.Columns.Add("a", typeof(string));
            dt1.Columns.Add("b", typeof(string));
            dt1.Columns.Add("c", typeof(string));
            dt1.Columns.Add("d", typeof(string));
            dt1.Columns.Add("e", typeof(string));
            dt1.Columns.Add("f", typeof(string));
            dt1.Columns.Add("g", typeof(string));
            dt1.Columns.Add("h", typeof(string));
            dt1.Columns.Add("i", typeof(string));
            dt1.Columns.Add("j", typeof(string));
            dt1.Columns.Add("k", typeof(string));
            dt1.Columns.Add("l", typeof(string));
            dt1.Columns.Add("m", typeof(string));
            dt1.Columns.Add("n", typeof(string));
            dt1.Columns.Add("o", typeof(string));
            dt1.Columns.Add("p", typeof(string));
            // u is the zero-based sheet row where the next block starts. It begins at 1 because
            // the import at A2 puts the first data row in zero-based row 1.
            int u = 1;
            // merge holds each block's start row and merge2 its row count, paired by index.
            List<int> merge = new List<int>();
            List<int> merge2 = new List<int>();

            foreach (DataRow dr in dt2.Rows)
            {
                // A dt2 row without a waybill id adds no block and no merge entry.
                if (string.IsNullOrWhiteSpace(dr["FWAYBILLID"].ToString()))//如果订单编号为空
                {
                    continue;
                }
                // Single quotes are doubled so the id forms a valid DataTable filter literal.
                DataRow[] dtrow = dt.Select($" FWAYBILLID='{dr["FWAYBILLID"]?.ToString().Replace("'", "''")}'");
                for (int i = 0; i < dtrow.Count(); i++)
                {
                    var row = dtrow[i];
                    // b and c come from the dt2 row, so they are the same on every row of a block;
                    // the dt row's own SBQTY and FAMOUNT fill columns k and n.
                    int b = dr["SBQTY"].ToInt();//申报数量
                    decimal c = dr["FAMOUNT"].ToDecimal(); 
                    // Column a numbers the rows 1..n within the block, not across the whole sheet.
                    dt1.Rows.Add((i + 1).ToString(), row["FConsignees"].ToString(), row["FMARKS"].ToString(), row["FQTY"].ToString(), row["FVOLUME"].ToString(), row["FWEIGHT"].ToString(),
                        row["FAddress"].ToString(), row["FTEL"].ToString(), row["FPostcode"].ToString(), row["FDECLARENAME"].ToString(), row["SBQTY"].ToString(), b, row["FPRICE"].ToString(), row["FAMOUNT"].ToString(), c);

                }
                merge.Add(u);
                merge2.Add(dtrow.Count());
                // Example: blocks of 3 and 2 rows give merge = [1, 4] and merge2 = [3, 2].
                u += dtrow.Count();

            }
            // Passing false skips field names, so the template's header in row 1 stays intact.
            WorksheetBook.Cells.ImportDataTable(dt1, false, "A2");
            for (var i = 0 ; i < merge.Count; i++) {
                // Columns A–I, L and O of each block are merged, since they hold the per-waybill
                // fields and the dt2 quantity and amount. A merged range shows its top cell's
                // value, so column A shows 1 for each block.
                WorksheetBook.Cells.Merge(merge[i], 0, merge2[i], 1);
                WorksheetBook.Cells.Merge(merge[i], 1, merge2[i], 1);
                WorksheetBook.Cells.Merge(merge[i], 2, merge2[i], 1);
                WorksheetBook.Cells.Merge(merge[i], 3, merge2[i], 1);
                WorksheetBook.Cells.Merge(merge[i], 4, merge2[i], 1);
                WorksheetBook.Cells.Merge(merge[i], 5, merge2[i], 1);
                WorksheetBook.Cells.Merge(merge[i], 6, merge2[i], 1);
                WorksheetBook.Cells.Merge(merge[i], 7, merge2[i], 1);
                WorksheetBook.Cells.Merge(merge[i], 8, merge2[i], 1);
                WorksheetBook.Cells.Merge(merge[i], 11, merge2[i], 1);
                WorksheetBook.Cells.Merge(merge[i], 14, merge2[i], 1);
            }
            // Names have one-second precision, so two exports within the same second get the same
            // name.
            string newFileName = DateTime.Now.ToString("yyyyMMddHHmmss") + "清关单.xlsx";
            string savePath = filePath + "\\" + newFileName;
            workbook.Save(savePath);

            // Only the file name is returned, not savePath.
            return newFileName;



        }

        /// <summary>
        /// 柜边单 清关单
        /// </summary>
        /// <param name="WayBillModel"></param>
        /// <param name="cabinetPhotos"></param>
        /// <returns></returns>
        public static string CustomsClearanceForm_GALDEVEL_ML(List<ContainerSendWayBillModel> WayBillModel, List<CabinetPhotoModel> cabinetPhotos)
        {
            // Builds the container sheet: one row per barcode (each unit of QTY), a yellow
            // subtotal row after each waybill, a grand total row, a large merged container title,
            // and then the downloaded cabinet photos.
            string DownloadPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
            string filePath = System.IO.Path.Combine(DownloadPath, ExportFilePath.ExportPath);
            string fileMuBan = System.IO.Path.Combine(DownloadPath, "Template\\范例清关单模板(马来).xlsx");

            FileHelper.DeleteSpecialDirectoryData(filePath, 5);

            Workbook workbook = new Workbook(fileMuBan);
            Worksheet WorksheetBook = workbook.Worksheets[0];
            // 重量和体积为小数型
            DataTable dt1 = new DataTable();
            // Eleven columns map to A through K. UnitWeight (H) and UnitVolume (I) are decimal, so
            // Excel receives numbers that SUM formulas can add.
            dt1.Columns.Add("Number", typeof(string));
            dt1.Columns.Add("CustomerNumber", typeof(string));
            dt1.Columns.Add("Barcode", typeof(string));
            dt1.Columns.Add("TransportType", typeof(string));
            dt1.Columns.Add("GoodsName", typeof(string));
            dt1.Columns.Add("PCS", typeof(string));
            dt1.Columns.Add("Quantity", typeof(string));
            dt1.Columns.Add("UnitWeight", typeof(decimal));
            dt1.Columns.Add("UnitVolume", typeof(decimal));
            dt1.Columns.Add("ExpressNos", typeof(string));
            dt1.Columns.Add("Remarks", typeof(string));

            // 9. 统计合计（条码件数、总重量、总体积）
            int totalBarcodeCount = 0;
            decimal totalWeight = 0;
            decimal totalVolume = 0;
            // statDict is keyed by model.Id, or 0 for a null Id. Models sharing a key keep only
            // the last stored stats, while the running totals still add every model.
            Dictionary<long, (int BarcodeCount, decimal TotalWeight, decimal TotalVolume)> statDict = new Dictionary<long, (int, decimal, decimal)>();
            foreach (var model in WayBillModel)
            {
                var volumeList = model.WayBillVolumeCollection;
                // A model without volume entries counts as zero barcodes, zero weight and zero
                // volume.
                if (volumeList == null || !volumeList.Any())
                {
                    statDict[model.Id ?? 0] = (0, 0, 0);
                    continue;
                }
                // SUM的空值按0处理
                int modelBarcodeCount = volumeList.Sum(v => v.QTY ?? 0);
                // weightSum skips null Weights and is null only when every Weight is null; only
                // then is weight rebuilt as UnitWeight × QTY.
                decimal? weightSum = volumeList.Any(v => v.Weight.HasValue) ? volumeList.Sum(v => v.Weight) : null;
                // Example: if both Weights are null, UnitWeight 2.5 × QTY 4 plus 1 × QTY 3 gives
                // 13; if any Weight is set, only the set Weights are summed.
                decimal modelTotalWeight = weightSum ?? volumeList.Sum(v => (v.UnitWeight ?? 0) * (v.QTY ?? 0));
                // Each entry contributes its TVolume when set, otherwise its Volume, otherwise 0.
                decimal modelTotalVolume = volumeList.Sum(v => (v?.TVolume) ?? (v.Volume ?? 0));

                statDict[model.Id ?? 0] = (modelBarcodeCount, modelTotalWeight, modelTotalVolume);
                totalBarcodeCount += modelBarcodeCount;
                totalWeight += modelTotalWeight;
                totalVolume += modelTotalVolume;
            }

            // 10. 批量填充柜子数据
            List<Tuple<int, int>> needMergeRows = new List<Tuple<int, int>>();
            List<(int StartRow, int SumRow1, int SumRow2)> stat_startrow = new List<(int StartRow, int SumRow1, int SumRow2)>();

            foreach (var model in WayBillModel)
            {
                // After the import at A2, dt1 row r lands on 1-based sheet row r + 2, so this is
                // the sheet row of the model's first barcode row.
                int modelDataStart = dt1.Rows.Count + 2;
                // colum runs across all of a model's volume entries, so barcodes are numbered
                // continuously; for example, QTY 2 and 3 give suffixes -1 to -5, and header fields
                // fill only the first row.
                int colum = 1; // QTY序号计数器
                var modelStat = statDict[model.Id ?? 0];

                foreach (var vol in model.WayBillVolumeCollection ?? new List<ContainerWayBillVolumeModel>())
                {
                    int beforeRows = dt1.Rows.Count;

                    // 生成条码行（QTY条数量）
                    for (int i = 0; i < vol.QTY; i++)
                    {
                        // A null QTY makes the loop condition false, so such an entry adds no
                        // rows.
                        DataRow newRow = dt1.NewRow();
                        // 仅第一条QTY填表头字段
                        if (colum == 1)
                        {
                            newRow["Number"] = model.Number;
                            newRow["CustomerNumber"] = model.CustomerNumber;
                            // The first match wins, in the order 陆运, 海运, 空运; a name containing
                            // none of them leaves TransportType empty.
                            if (model.ShippingMethodName.Contains("陆运"))
                            {
                                newRow["TransportType"] = "陆运";
                            }
                            else if (model.ShippingMethodName.Contains("海运"))
                            {
                                newRow["TransportType"] = "海运";
                            }
                            else if (model.ShippingMethodName.Contains("空运"))
                            {
                                newRow["TransportType"] = "空运";
                            }
                            newRow["ExpressNos"] = model.ExpressNos;
                        }
                        newRow["Barcode"] = model.Number.Trim() + "-" + colum++;
                        newRow["GoodsName"] = vol.GoodsName;
                        newRow["PCS"] = vol.PCS;
                        newRow["Quantity"] = 1; // 签收数量=1件
                        newRow["UnitWeight"] = vol.UnitWeight;
                        newRow["UnitVolume"] = vol.Volume;
                        newRow["Remarks"] = vol.Remarks;
                        dt1.Rows.Add(newRow);
                    }

                    // 记录合并行
                    int afterRows = dt1.Rows.Count;
                    int rowSpan = afterRows - beforeRows;
                    // Only entries that produced two or more rows need a merge, and beforeRows is
                    // the dt1 index of the first of them.
                    if (rowSpan > 1)
                    {
                        needMergeRows.Add(new Tuple<int, int>(beforeRows, rowSpan));
                    }
                }

                // 生成柜子统计行（件/重）
                int SumDataEnd = dt1.Rows.Count + 1;
                // Before the stat row is added, Count + 1 is the 1-based sheet row of the model's
                // last barcode row and Count + 2 is the stat row itself. Example: a first model
                // with 3 rows gives StartRow 2, SumRow1 4, SumRow2 5.
                int SumDataEnd1 = dt1.Rows.Count + 2;
                DataRow statRow = dt1.NewRow();
                // The 件 suffix in Quantity (column G) is what the styling pass later uses to find
                // stat and total rows.
                statRow["Quantity"] = modelStat.BarcodeCount.ToString() + "件";
                statRow["UnitWeight"] = modelStat.TotalWeight;
                // Weight is written as a value here, while volume is left for the formula set
                // after the import.
                dt1.Rows.Add(statRow);

                stat_startrow.Add((modelDataStart, SumDataEnd, SumDataEnd1));
            }

            // 11. 填充合计行
            DataRow totalRow = dt1.NewRow();
            totalRow["CustomerNumber"] = "合计：";
            totalRow["Quantity"] = totalBarcodeCount.ToString() + "件";
            totalRow["UnitWeight"] = totalWeight;
            dt1.Rows.Add(totalRow);

            // 12. 导入数据到Excel
            WorksheetBook.Cells.ImportDataTable(dt1, false, "A2");

            // The total row is the last dt1 row, so Count + 1 is its 1-based sheet row, which is
            // also its zero-based index plus one.
            int totalRowIndex = dt1.Rows.Count + 1; // 总合计行索引（Excel从1开始）
            // With eleven columns this is 9, so the styling pass colours columns A through J.
            int totalColIndex = dt1.Columns.Count - 2; // 总列数

            // 13. 填充柜子统计行公式
            foreach (var range in stat_startrow)
            {
                // A model with no barcode rows has StartRow greater than SumRow1 (2 and 1 for an
                // empty first model), which would make a reversed range, so it gets =0 instead.
                WorksheetBook.Cells[$"I{range.SumRow2}"].Formula = range.StartRow <= range.SumRow1
    ? $"=SUM(I{range.StartRow}:I{range.SumRow1})"
    : "=0";
            }

            // 14. 填充总合计行公式
            string sumRangeStr = string.Join(",", stat_startrow.Select(range => $"I{range.SumRow2}"));
            // The grand total sums only the stat-row cells, for example =SUM(I5,I9), so
            // barcode-row volumes are not counted twice.
            WorksheetBook.Cells[$"I{totalRowIndex}"].Formula = string.IsNullOrEmpty(sumRangeStr)
                ? "=0"
                : "=SUM(" + sumRangeStr + ")";
            // 15. 统计行样式
            for (int row = 1; row < totalRowIndex; row++)
            {
                // Cells here are zero-based: row 1 is sheet row 2 and column 6 is G. The loop
                // stops before totalRowIndex, which is one past the total row's zero-based index,
                // so the total row is included.
                var qtyValue = WorksheetBook.Cells[row, 6].Value;
                if (qtyValue != null && qtyValue.ToString().Contains("件"))
                {
                    for (int col = 0; col <= totalColIndex; col++)
                    {
                        // 设置背景色和字体
                        Cell cell = WorksheetBook.Cells[row, col];
                        // GetStyle returns a copy to edit, and the changes take effect only when
                        // SetStyle applies it back to the cell.
                        Style style = cell.GetStyle();
                        style.Pattern = BackgroundType.Solid;
                        style.ForegroundColor = System.Drawing.Color.Yellow;
                        style.Font.IsBold = true; // 统计行字体加粗
                        style.HorizontalAlignment = TextAlignmentType.Center; // 统计行字体自动居中
                        style.VerticalAlignment = TextAlignmentType.Center;
                        style.SetBorder(BorderType.TopBorder, CellBorderType.Thin, System.Drawing.Color.Black);
                        style.SetBorder(BorderType.BottomBorder, CellBorderType.Thin, System.Drawing.Color.Black);
                        style.SetBorder(BorderType.LeftBorder, CellBorderType.Thin, System.Drawing.Color.Black);
                        style.SetBorder(BorderType.RightBorder, CellBorderType.Thin, System.Drawing.Color.Black);
                        cell.SetStyle(style);
                    }
                }

            }

            // 16. 统一全表格边框（所有有内容单元格）
            int totalDataRows = dt1.Rows.Count + 1;
            int totalDataCols = dt1.Columns.Count - 1;
            // Zero-based rows 1 to Count + 1 across columns A to K get thin borders on all sides.
            // Because each cell's current style is edited, the yellow fill and bold set above are
            // kept.
            for (int row = 1; row <= totalDataRows; row++)
            {
                for (int col = 0; col <= totalDataCols; col++)
                {
                    Cell cell = WorksheetBook.Cells[row, col];
                    Style style = cell.GetStyle();
                    // 设置边框
                    style.SetBorder(BorderType.TopBorder, CellBorderType.Thin, System.Drawing.Color.Black);
                    style.SetBorder(BorderType.BottomBorder, CellBorderType.Thin, System.Drawing.Color.Black);
                    style.SetBorder(BorderType.LeftBorder, CellBorderType.Thin, System.Drawing.Color.Black);
                    style.SetBorder(BorderType.RightBorder, CellBorderType.Thin, System.Drawing.Color.Black);

                    // 应用样式
                    cell.SetStyle(style);
                }
            }

            // 17. 执行合并单元格
            foreach (var mergeItem in needMergeRows)
            {
                // beforeRows is a dt1 index, and adding 1 gives the zero-based sheet row because
                // of the A2 import; column index 8 is I.
                int excelRowIndex = mergeItem.Item1 + 1;
                WorksheetBook.Cells.Merge(excelRowIndex, 8, mergeItem.Item2, 1); // 合并I列
            }
            // 柜号整合为一个单元格
            int titleStartRow = totalRowIndex + 2;
            // The title block starts two empty rows below the total row and spans nine rows and 19
            // columns from column A.
            int titleEndRow = titleStartRow + 8;

            WorksheetBook.Cells.Merge(titleStartRow, 0, titleEndRow - titleStartRow + 1, 19);

            Cell titleCell = WorksheetBook.Cells[titleStartRow, 0];
            Aspose.Cells.Style titleStyle = titleCell.GetStyle();
            titleStyle.Font.Size = 70;
            titleStyle.Font.Color = System.Drawing.Color.Red;
            titleStyle.HorizontalAlignment = TextAlignmentType.Center;
            titleStyle.VerticalAlignment = TextAlignmentType.Center;
            titleStyle.IsTextWrapped = true;

            titleCell.SetStyle(titleStyle);

            // The title text comes from the first model only; with an empty list the merged block
            // stays blank.
            if (WayBillModel.Count > 0)
            {
                titleCell.PutValue($"车牌：{WayBillModel[0].LicensePlate}{Environment.NewLine}柜号：{WayBillModel[0].InsideNO} 封门：{WayBillModel[0].TitleNO}");
            }

            string newFileName = DateTime.Now.ToString("yyyyMMddHHmmss") + "清关单.xlsx";
            string savePath = System.IO.Path.Combine(filePath, newFileName);

            #region 插入图片进excel中

            // 配置插入位置和图片规格
            int photoRowHeight = 4; // 每行图片数量
            // Photos start on the first row after the title block.
            int photoStartRow = titleEndRow + 1; // 图片起始行
            int photoStartCol = 0; // 起始列
            int photoColInterval = 8;

            // 遍历柜子图片，下载后插入Excel
            for (int i = 0; i < cabinetPhotos.Count; i++)
            {
                // The column step is 3 for the first three photos and 5 from the fourth on. For
                // example, photos 0–3 land in columns 0, 3, 6 and 15 of photoStartRow, while
                // photos 4 and 5 land in columns 0 and 5 eight rows lower.
                var extraIndex = i > 2 ? 5 : 3;
                var photo = cabinetPhotos[i];
                // Null entries and empty URIs are skipped but still use up their grid slot, since
                // position is derived from i.
                if (photo == null || string.IsNullOrEmpty(photo.ImageUri)) continue;

                // 计算图片插入位置（每行4张）

                int targetRow = photoStartRow + (i / photoRowHeight) * photoColInterval;
                int targetCol = photoStartCol + (i % photoRowHeight) * extraIndex;

                #region 图片根据uri下载到本地

                // Only the last path segment of the URI is passed to OSSHelper as the object name,
                // and a fresh GUID file name keeps local copies from colliding.
                string oUrl = photo.ImageUri;
                //取图片名称
                string oFileName = System.IO.Path.GetFileName(oUrl);
                //设置本地路径
                string oFileLocal = System.IO.Path.Combine(filePath, Guid.NewGuid().ToString() + ".jpg");
                bool flag = OSSHelper.GetObject(oFileName, oFileLocal);
                // When the download reports failure, the photo is skipped and no cell is touched.
                if (!flag) continue;
                #endregion

                #region 图片插入到excel单元格
                int index = WorksheetBook.Pictures.Add(targetRow, targetCol, oFileLocal);
                Aspose.Cells.Drawing.Picture picture = WorksheetBook.Pictures[index];

                // 配置图片大小
                picture.Placement = Aspose.Cells.Drawing.PlacementType.Move; // 不随单元格拉伸
                picture.Height = 700; // 图片高度（像素）
                picture.Width = 360;  // 图片宽度（像素）

                // 图片在单元格内的偏移
                picture.LeftCM = 0.2;
                picture.TopCM = 0.2;
                // Clears any value in the anchor cell under the picture.
                WorksheetBook.Cells[targetRow, targetCol].PutValue("");

                // The temporary download is removed once the picture has been added.
                if (File.Exists(oFileLocal)) File.Delete(oFileLocal);
                #endregion
            }
            #endregion
            // The workbook is saved only after the pictures are added, so they are part of the
            // file.
            workbook.Save(savePath);

            return newFileName;
        }



    }
}
