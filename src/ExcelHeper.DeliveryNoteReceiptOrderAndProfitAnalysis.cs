/*
 * Fills Aspose.Cells workbooks from shipment data and saves them as .xlsx or PDF. The outputs are
 * delivery notes with one worksheet per container send record, a receipt order, and a profit
 * analysis sheet whose equal cells are merged by group. It also splits an address into fixed-width
 * chunks and wraps text as a small RTF document. The template exports load TemplatePath, copy
 * sheet 0 once for each extra record, write fixed cells, and import a DataTable at an anchor cell.
 * They then save beside ExportPath with the extension swapped. The profit export writes rows from
 * column metadata, then MergeCol finds groups and calls MergeColumnIfSame for each merge column.
 */
using Aspose.Cells;
using Aspose.Cells.Rendering;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {

        /// <summary>
        /// Returns exactly four strings of at most 120 characters each, filled in order, and unused
        /// slots stay "". For example, a 250-character address gives chunks of 120, 120 and 10
        /// characters plus one "". Null or empty input returns four empty strings.
        /// </summary>
        public static string[] SplitAddress(string address)
        {
            string[] addr = new string[] { "", "", "", "" };
            if (string.IsNullOrEmpty(address)) return addr;
            // 480 is four chunks of 120, so the loop below always consumes the whole capped text
            // and nothing is left over after the fourth slot.
            if (address.Length > 480) address = address.Substring(0, 480);
            for (int i = 0; i < 4; i++)
            {
                // Stops once the text is used up, so the remaining slots keep their initial "".
                if (address.Length == 0) break;
                addr[i] = address.Length <= 120 ? address : address.Substring(0, 120);
                address = address.Length <= 120 ? "" : address.Substring(120);
            }

            return addr;
        }


        /// <summary>
        /// 生成RTF富文本内容
        /// </summary>
        /// <param name="input">原始文本，用\n换行，最多4行</param>
        /// <returns>RTF格式文本</returns>
        public static string GenerateRtf(string input)
        {
            // 标准化换行符
            input = input.Replace("\r\n", "\n").Replace("\r", "\n");

            // 按换行拆分
            string[] lines = input.Split('\n');

            // 最多4行
            if (lines.Length == 0) return GenerateEmptyRtf();
            // Lines past the fourth are dropped silently; for example "a\nb\nc\nd\ne" keeps a to
            // d. Null input throws at the Replace call above, since nothing guards it.
            if (lines.Length > 4)
                lines = lines.Take(4).ToArray();

            // The header built here must stay identical to the literal in GenerateEmptyRtf, so
            // change both together.
            StringBuilder rtf = new StringBuilder();

            // RTF 头部
            rtf.Append(@"{");
            rtf.Append(@"\rtf1\ansi\ansicpg1252");
            rtf.Append(@"\deff0\deflang2057");
            rtf.Append(@"{");
            rtf.Append(@"\fonttbl");
            rtf.Append(@"{");
            rtf.Append(@"\f0\fnil\fcharset0 Microsoft Sans Serif;");
            rtf.Append(@"}");
            rtf.Append(@"}");
            rtf.Append(@"\viewkind4\uc1\pard\f0\fs17 ");

            // 处理每行
            for (int i = 0; i < lines.Length; i++)
            {
                // Each line loses leading and trailing whitespace, so indentation in the input is
                // not kept.
                string line = lines[i].Trim(); // 去除首尾空白

                // 转义特殊字符
                string escapedLine = EscapeRtfSpecialChars(line);

                // 添加文本
                rtf.Append(escapedLine);

                // 不是最后一行或只有一行时添加换行
                if (i < lines.Length - 1 || lines.Length == 1)
                {
                    // Separates lines. Together with the closing \par, "a\nb" yields "a\par
                    // b\par}". A single line "a" yields "a\par \par}", which is two paragraph
                    // marks.
                    rtf.Append(@"\par ");
                }
            }

            // 关闭段落
            rtf.Append(@"\par");

            // RTF 尾部
            rtf.Append(@"}");

            return rtf.ToString();
        }

        /// <summary>
        /// 转义RTF特殊字符
        /// </summary>
        private static string EscapeRtfSpecialChars(string input)
        {
            // Empty or null lines produce an empty string, so a blank input line still gets its
            // \par in GenerateRtf.
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            StringBuilder escaped = new StringBuilder();

            foreach (char c in input)
            {
                // Backslash and braces are the RTF control characters and are escaped with a
                // backslash; all other ASCII characters pass through as is.
                switch (c)
                {
                    case '\\':
                        escaped.Append(@"\\");
                        break;
                    case '{':
                        escaped.Append(@"\{");
                        break;
                    case '}':
                        escaped.Append(@"\}");
                        break;
                    default:
                        // 处理非ASCII字符
                        if (c > 127)
                        {
                            escaped.Append($@"\u{(int)c}?");
                        }
                        else
                        {
                            escaped.Append(c);
                        }
                        break;
                }
            }

            return escaped.ToString();
        }

        /// <summary>
        /// 生成空内容的RTF
        /// </summary>
        private static string GenerateEmptyRtf()
        {
            // The same header as GenerateRtf with one paragraph mark and no text.
            return @"{\rtf1\ansi\ansicpg1252\deff0\deflang2057{\fonttbl{\f0\fnil\fcharset0 Microsoft Sans Serif;}}\viewkind4\uc1\pard\f0\fs17\par}";
        }

        /// <summary>
        /// 导出派送单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerSendWayBills"></param>
        public static string ExportDeliveryNote(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            // Keeps the saved path in scope for the return after the try block.
            string destinationFilePath = "";
            try
            {

                // The template's first sheet is the layout every record's sheet is copied from, so
                // it must be filled last, which the loop below does by index.
                Workbook workbook = new Workbook(TemplatePath);

                // Adds Count - 1 copies so that sheet i belongs to record i. An empty list adds
                // none and saves the template as is. A null list throws here.
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int n = workbook.Worksheets.AddCopy(0);
                }

                string rootPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                string filePath = string.Format(@"{0}\{1}", rootPath, ExportFilePath.PeersPath);

                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    Worksheet workSheet = workbook.Worksheets[i];
                    // Special characters in Marks are replaced with "-", and the 1-based position
                    // is passed as a suffix; the third record gets "-3". This keeps repeated Marks
                    // from asking for the same sheet name.
                    workSheet.Name = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[i].Marks, "-"), "-" + (i + 1));

                    workSheet.Cells["B3"].PutValue(containerSendWayBills[i].ShipToContact);
                    workSheet.Cells["D3"].PutValue(containerSendWayBills[i].Marks);
                    workSheet.Cells["B4"].PutValue(containerSendWayBills[i].ShipToTel);
                    workSheet.Cells["B5"].PutValue(containerSendWayBills[i].ShipAddress);


                    int totalNum = 0;
                    double totalVolume = 0.0;
                    double totalWeight = 0.0;
                    string wayBillSummary = "";

                    string wayNumList = "";

                    //创建表头
                    DataTable dt = new DataTable();
                    dt.Columns.Add("GoodsName", typeof(string));
                    dt.Columns.Add("Number", typeof(string));
                    dt.Columns.Add("QTY", typeof(string));

                    if (containerSendWayBills[i].WayBillCollection != null && containerSendWayBills[i].WayBillCollection.Count > 0)
                    {
                        for (int j = 0; j < containerSendWayBills[i].WayBillCollection.Count; j++)
                        {
                            // Builds "Number*QTY," entries with a line break after every fourth.
                            // For five bills A to E with one carton each, the result after the
                            // trim below is "A*1,B*1,C*1,D*1,\nE*1".
                            wayBillSummary += containerSendWayBills[i].WayBillCollection[j].Number + "*" + containerSendWayBills[i].WayBillCollection[j].QTY.ToString() + ",";
                            wayNumList = wayNumList + containerSendWayBills[i].WayBillCollection[j].Number + ",";
                            if ((j + 1) % 4 == 0)
                            {
                                wayBillSummary += "\n";
                            }
                            DataRow drow = dt.NewRow();
                            drow["GoodsName"] = containerSendWayBills[i].WayBillCollection[j].GoodsName;
                            drow["Number"] = containerSendWayBills[i].WayBillCollection[j].Number;
                            drow["QTY"] = containerSendWayBills[i].WayBillCollection[j].QTY;
                            dt.Rows.Add(drow);

                            // The carton total written under the table is the sum of QTY over all
                            // bills of this record.
                            totalNum += Convert.ToInt32(containerSendWayBills[i].WayBillCollection[j].QTY);
                        }
                        // Drops the last character appended in the loop; this only runs when the
                        // collection has entries, so an empty summary is never cut.
                        wayBillSummary = wayBillSummary.Substring(0, wayBillSummary.Length - 1);
                    }


                    // Writes without a header row, starting at zero-based row 6 (A7), in the
                    // column order GoodsName, Number, QTY.
                    workSheet.Cells.ImportDataTable(dt, false, "A7");

                    // The footer rows follow the imported rows at fixed offsets in column C. With
                    // 3 bills, the total goes to C12, Remarks to C13 and PsRemarks to C14.
                    workSheet.Cells[8 + dt.Rows.Count, 2].PutValue(totalNum);
                    workSheet.Cells[9 + dt.Rows.Count, 2].PutValue(containerSendWayBills[i].Remarks);
                    workSheet.Cells[10 + dt.Rows.Count, 2].PutValue(containerSendWayBills[i].PsRemarks);
                }

                string fileName = Path.GetFileName(ExportPath);
                var extension = Path.GetExtension(ExportPath);

                // Swaps the extension text for .xlsx, so "D:\exp\note.xls" becomes
                // "D:\exp\note.xlsx". ExportPath needs an extension, because Replace throws on an
                // empty search string.
                destinationFilePath = ExportPath.Replace(extension, ".xlsx");
                // Makes the file open on the first record's sheet.
                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;
                workbook.Save(destinationFilePath);

            }
            catch (Exception ex)
            {
                // Any failure while loading, filling or saving reaches the caller, and no partial
                // path is returned.
                throw ex;
            }

            return destinationFilePath;

        }

        /// <summary>
        /// 导出派送送单（订单号 柜号 提单号）格式
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerSendWayBills"></param>
        /// <returns></returns>
        public static string ExportSendList_DMWL(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            // Logs the session as JSON at the start of the export.
            logger.Info("ExportSendList_DMWL导出派送单开始,userSession:" + StringUtils.JsonToString(userSession));
            string destinationFilePath = "";
            try
            {

                // Same sheet-per-record setup as ExportDeliveryNote: sheet 0 is the template, and
                // a copy is added for every further record.
                Workbook workbook = new Workbook(TemplatePath);

                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int n = workbook.Worksheets.AddCopy(0);
                }

                string rootPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                string filePath = string.Format(@"{0}\{1}", rootPath, ExportFilePath.PeersPath);

                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    Worksheet workSheet = workbook.Worksheets[i];
                    workSheet.Name = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[i].Marks, "-"), "-" + (i + 1));
                    // Row shift applied to every later cell write; it becomes -5 when the company
                    // block is removed.
                    int offsetNum = 0;


                    // Merges A1:I5 (five rows by nine columns) into the company header block
                    // before deciding whether it stays.
                    workSheet.Cells.Merge(0, 0, 5, 9);

                    //是否展示公司信息
                    if (containerSendWayBills[i].CompanyName != null && containerSendWayBills[i].IsShow != "1")
                    {
                        double leftCm = 1.5;
                        // A logo for company 1 is shifted 1.5 cm left; a logo for any other
                        // company is shifted 1.5 cm right.
                        if (containerSendWayBills[i].CompanyId == 1)
                        {
                            leftCm = -1.5;
                        }
                        if (!string.IsNullOrWhiteSpace(containerSendWayBills[i].CompanyLogo))
                        {
                            // The logo file is looked up under the configured import root joined
                            // with the peers folder.
                            string imgPath = string.Format(@"{0}\{1}", filePath, containerSendWayBills[i].CompanyLogo);
                            logger.Info(containerSendWayBills[i].Number + "的完整图片链接" + imgPath);
                            // Anchored at A1 with MoveAndSize, so it stays with the header block
                            // if rows or columns change.
                            var lg = workSheet.Pictures.Add(0, 0, imgPath);//插入图片
                            Aspose.Cells.Drawing.Picture p1 = workSheet.Pictures[lg];
                            p1.Placement = Aspose.Cells.Drawing.PlacementType.MoveAndSize;
                            p1.LeftCM = leftCm;
                            p1.Height = 107;
                            p1.Width = 110;
                        }
                        // Name, phone and address go on three lines inside the merged A1 block.
                        workSheet.Cells[0, 0].PutValue(containerSendWayBills[i].CompanyName + "\n" + containerSendWayBills[i].CompanyTel + "\n" + containerSendWayBills[i].CompanyAddr);
                    }
                    else
                    {
                        // DeleteRows shifts the template up, which is why offsetNum must be
                        // applied to every fixed row index written below.
                        workSheet.Cells.DeleteRows(0, 5);
                        offsetNum = -5;//删除5行将所有原先的位置往上移5行
                    }



                    int totalNum = 0;
                    double totalVolume = 0.0;
                    double totalWeight = 0.0;
                    string wayBillSummary = "";
                    string wayNumList = "";
                    // The three totals cover every bill. Only the carton count is written to the
                    // sheet, as "N CTN".
                    if (containerSendWayBills[i].WayBillCollection != null && containerSendWayBills[i].WayBillCollection.Count > 0)
                    {
                        for (int j = 0; j < containerSendWayBills[i].WayBillCollection.Count; j++)
                        {
                            wayBillSummary += containerSendWayBills[i].WayBillCollection[j].Number + "*" + containerSendWayBills[i].WayBillCollection[j].QTY.ToString() + ",";
                            wayNumList = wayNumList + containerSendWayBills[i].WayBillCollection[j].Number + ",";
                            if ((j + 1) % 4 == 0)
                            {
                                wayBillSummary += "\n";
                            }
                            totalNum += Convert.ToInt32(containerSendWayBills[i].WayBillCollection[j].QTY);
                            totalVolume += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[j].Volume);
                            totalWeight += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[j].Weight);
                        }
                        // Same trailing-character trim as in ExportDeliveryNote, done only when
                        // there was at least one bill.
                        wayBillSummary = wayBillSummary.Substring(0, wayBillSummary.Length - 1);
                    }

                    //需要根据是否有公司信息调整行数 插入公司信息5行

                    int size = 100;
                    int startX = 0;
                    // The QR code encodes Marks and is written to an in-memory BMP, so no
                    // temporary file is needed to insert it.
                    var qrcode = QRCodeHelper.CreateQRCode(containerSendWayBills[i].Marks, size, 5);
                    MemoryStream ms = new MemoryStream();
                    qrcode.Save(ms, ImageFormat.Bmp);
                    // Inserted at zero-based row 1, column 8 (I2) without offsetNum, so it keeps
                    // that anchor even when the company rows were deleted.
                    var picIndex = workSheet.Pictures.Add(1, 8, ms);//插入图片
                    Aspose.Cells.Drawing.Picture pic = workSheet.Pictures[picIndex];
                    pic.Placement = Aspose.Cells.Drawing.PlacementType.MoveAndSize;
                    pic.BorderLineColor = Color.White;
                    // A negative top offset nudges the image 0.2 cm up from its anchor; the white
                    // border hides the frame line.
                    pic.TopCM = -0.2;
                    pic.Height = 100;

                    // With the company block, ShipAddress lands in B8; without it, offsetNum -5
                    // moves it to B3. The same shift applies to every write below.
                    workSheet.Cells[7 + offsetNum, 1].PutValue(containerSendWayBills[i].ShipAddress);
                    workSheet.Cells[11 + offsetNum, 1].PutValue(containerSendWayBills[i].ShipToContact);
                    workSheet.Cells[13 + offsetNum, 1].PutValue(containerSendWayBills[i].ShipToTel);

                    workSheet.Cells[15 + offsetNum, 0].PutValue(containerSendWayBills[i].PsRemarks);

                    // The internal number gets the 1-based sheet position appended, for example
                    // "-2" on the second sheet.
                    workSheet.Cells[7 + offsetNum, 7].PutValue(containerSendWayBills[i].InsideNO + "-" + (i + 1));
                    workSheet.Cells[9 + offsetNum, 7].PutValue(containerSendWayBills[i].LoadingDate);
                    workSheet.Cells[10 + offsetNum, 7].PutValue(containerSendWayBills[i].Marks);
                    // The multi-line bill summary goes into G14 (or G9 without the company block).
                    workSheet.Cells[13 + offsetNum, 6].PutValue(wayBillSummary);
                    workSheet.Cells[17 + offsetNum, 7].PutValue(totalNum.ToString() + " CTN");
                    workSheet.Cells[19 + offsetNum, 7].PutValue(containerSendWayBills[i].JobNo);
                }

                string fileName = Path.GetFileName(ExportPath);
                var extension = Path.GetExtension(ExportPath);

                // Same extension swap as the other exports; ExportPath must contain an extension.
                destinationFilePath = ExportPath.Replace(extension, ".xlsx");
                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;
                workbook.Save(destinationFilePath);

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return destinationFilePath;

        }

        /// <summary>
        /// 收货单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="printReceiptOrder"></param>
        public static void PrintReceiptOrder_WQ(UserSession userSession, string TemplatePath, string ExportPath, V_WayBillModel printReceiptOrder)
        {
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet workSheet = workbook.Worksheets[0];

                // The title cell combines a fixed receipt label with the waybill number.
                workSheet.Cells["F1"].PutValue("收货单NO." + printReceiptOrder.Number);
                if (!string.IsNullOrWhiteSpace(printReceiptOrder.CreateDate))
                {
                    // Parsed with the current culture. A value that cannot be parsed is skipped
                    // silently, leaving B8 to D8 as in the template.
                    if (DateTime.TryParse(printReceiptOrder.CreateDate, out DateTime createDate))
                    {
                        // Year, month and day go into B8, C8 and D8 as plain numbers without
                        // leading zeros, each followed by its Chinese unit character.
                        int year = createDate.Year;
                        int month = createDate.Month;
                        int day = createDate.Day;
                        workSheet.Cells["B8"].PutValue(string.Format("{0}年", year));
                        workSheet.Cells["C8"].PutValue(string.Format("{0}月", month));
                        workSheet.Cells["D8"].PutValue(string.Format("{0}日", day));
                    }
                }

                workSheet.Cells["B9"].PutValue(printReceiptOrder.CustomerNumber);
                workSheet.Cells["B10"].PutValue(printReceiptOrder.GoodsName);
                workSheet.Cells["B11"].PutValue(printReceiptOrder.ShippingMethodName);
                workSheet.Cells["E22"].PutValue(printReceiptOrder.STOCKNAME + " " + printReceiptOrder.StorageName);


                // With no volume rows, only the order-level QTY is printed as the total in the
                // else branch.
                if (printReceiptOrder.VolumeCollection != null && printReceiptOrder.VolumeCollection.Count > 0)
                {
                    //创建表头
                    DataTable dt = new DataTable();
                    dt.Columns.Add("Index", typeof(string));
                    dt.Columns.Add("Size", typeof(string));
                    dt.Columns.Add("QTY", typeof(string));
                    dt.Columns.Add("Volume", typeof(string));
                    dt.Columns.Add("UnitWeight", typeof(string));
                    dt.Columns.Add("Weight", typeof(string));
                    dt.Columns.Add("Remarks", typeof(string));

                    int totalNum = 0;
                    decimal totalVolume = 0.0M;
                    decimal totalWeight = 0.0M;
                    decimal totalUnitWeight = 0.0M;
                    // The number of volume rows, which also shifts the position of the totals row.
                    int nOffsetRow = printReceiptOrder.VolumeCollection.Count;//插入行 用于偏移
                    // Zero-based row 12 (Excel row 13) is the first detail row of the template.
                    int startOffsetRow = 12;//操作的偏移数量 手动表头原本占11行
                    //前7条直接写入单元格，其余写入表格
                    for (int j = 0; j < nOffsetRow; j++)
                    {
                        // Entries 0 to 6 are written straight into template rows 13 to 19. From
                        // the eighth entry on, rows are gathered in dt and imported at A20.
                        if (j >= 7)
                        {
                            DataRow drow = dt.NewRow();
                            drow["Index"] = j + 1;
                            // Dimensions are rounded to whole numbers and a null becomes 0.
                            // Math.Round on decimal rounds halves to even, so 40.5 becomes 40 and
                            // 41.5 becomes 42.
                            drow["Size"] = string.Format("{0}*{1}*{2}",
                            Math.Round(printReceiptOrder.VolumeCollection[j].Length ?? 0.0M),
                            Math.Round(printReceiptOrder.VolumeCollection[j].Width ?? 0.0M),
                            Math.Round(printReceiptOrder.VolumeCollection[j].Height ?? 0.0M));
                            drow["QTY"] = printReceiptOrder.VolumeCollection[j].QTY;
                            drow["Volume"] = printReceiptOrder.VolumeCollection[j].Volume;
                            drow["UnitWeight"] = printReceiptOrder.VolumeCollection[j].UnitWeight;
                            drow["Weight"] = printReceiptOrder.VolumeCollection[j].Weight;
                            drow["Remarks"] = printReceiptOrder.VolumeCollection[j].Remarks;
                            dt.Rows.Add(drow);

                            // After the tenth entry (j = 9) an empty row is added, so entries from
                            // the eleventh on are imported one row lower.
                            if (j == 9)//第10条后增加一个空行
                            {
                                DataRow kongrow = dt.NewRow();
                                dt.Rows.Add(kongrow);
                            }
                        }
                        else
                        {
                            workSheet.Cells[startOffsetRow + j, 0].PutValue(j + 1);
                            workSheet.Cells[startOffsetRow + j, 1].PutValue(string.Format("{0}*{1}*{2}",
                            Math.Round(printReceiptOrder.VolumeCollection[j].Length ?? 0.0M),
                            Math.Round(printReceiptOrder.VolumeCollection[j].Width ?? 0.0M),
                            Math.Round(printReceiptOrder.VolumeCollection[j].Height ?? 0.0M)));
                            workSheet.Cells[startOffsetRow + j, 2].PutValue(printReceiptOrder.VolumeCollection[j].QTY);
                            workSheet.Cells[startOffsetRow + j, 3].PutValue(printReceiptOrder.VolumeCollection[j].Volume);
                            workSheet.Cells[startOffsetRow + j, 4].PutValue(printReceiptOrder.VolumeCollection[j].UnitWeight);
                            workSheet.Cells[startOffsetRow + j, 5].PutValue(printReceiptOrder.VolumeCollection[j].Weight);

                            workSheet.Cells[startOffsetRow + j, 6].PutValue(printReceiptOrder.VolumeCollection[j].Remarks);
                        }

                        // Totals include every entry, fixed or imported, and count null values as
                        // 0.
                        totalNum += printReceiptOrder.VolumeCollection[j].QTY ?? 0;
                        totalVolume += printReceiptOrder.VolumeCollection[j].Volume ?? 0;
                        totalWeight += printReceiptOrder.VolumeCollection[j].Weight ?? 0;
                        totalUnitWeight += printReceiptOrder.VolumeCollection[j].UnitWeight ?? 0;
                    }
                    //起始插入行
                    if (dt.Rows.Count > 0)
                    {
                        // Only runs when there were more than seven entries; the import starts at
                        // zero-based row 19 (A20).
                        workSheet.Cells.ImportDataTable(dt, false, "A20");
                    }

                    // Totals go to zero-based row 12 + count + 1. With 5 entries the details fill
                    // rows 13 to 17, row 18 stays empty, and the totals sit in row 19. With 11
                    // entries the totals land in row 25, one row below the imported block
                    // including its empty row.
                    workSheet.Cells[startOffsetRow + nOffsetRow + 1, 1].PutValue("总计：");
                    workSheet.Cells[startOffsetRow + nOffsetRow + 1, 2].PutValue(totalNum);
                    workSheet.Cells[startOffsetRow + nOffsetRow + 1, 3].PutValue(totalVolume);
                    workSheet.Cells[startOffsetRow + nOffsetRow + 1, 4].PutValue(totalUnitWeight);
                    workSheet.Cells[startOffsetRow + nOffsetRow + 1, 5].PutValue(totalWeight);
                }
                else
                {
                    // Without volume detail, only the label and the order's own QTY are written,
                    // at row 20.
                    workSheet.Cells["B20"].PutValue("总计：");
                    workSheet.Cells["C20"].PutValue(printReceiptOrder.QTY);

                }

                string extension = Path.GetExtension(ExportPath);
                // The workbook is rendered as PDF beside ExportPath with the extension swapped; no
                // .xlsx is kept.
                string destinationFilePath = ExportPath.Replace(extension, ".pdf");
                workbook.Save(destinationFilePath, Aspose.Cells.SaveFormat.Pdf);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 收支利润导出
        /// </summary>
        /// <param name="ExportPath"></param>
        /// <param name="dataList"></param>
        /// <param name="isWayBill">是否单据 默认为否 调整合并数据</param>
        public static void ExportProfitAnalysis(string ExportPath, List<ProfitAnalysisReportModel> dataList, bool isWayBill = false)
        {
            try
            {
                if (dataList == null && dataList.Count <= 0)
                {
                    throw new Exception("导出内容为空");
                }
                // The model supplies the column list: each entry's Description becomes a header,
                // PropertyGetter reads the value, and IsMerge, PropertyName and ColumnIndex drive
                // merging.
                var exportModel = new ExportModel<ProfitAnalysisReportModel>();


                Workbook workbook = new Workbook();

                Worksheet workSheet = workbook.Worksheets[0];
                // Bold, centered style used only for header row 0.
                Aspose.Cells.Style header = workbook.CreateStyle();
                header.Font.IsBold = true;
                header.HorizontalAlignment = TextAlignmentType.Center;
                header.VerticalAlignment = TextAlignmentType.Center;


                // Header cells follow the metadata order, so column i of every data row below
                // matches header i.
                for (int i = 0; i < exportModel._columnInfos.Count; i++)
                {
                    Cell headerCell = workSheet.Cells[0, i];
                    headerCell.PutValue(exportModel._columnInfos[i].Description);
                    headerCell.SetStyle(header);
                }

                var style = workbook.CreateStyle();
                style.HorizontalAlignment = TextAlignmentType.Center;
                style.VerticalAlignment = TextAlignmentType.Center;
                // Data starts at row 1 under the header; every cell gets the centered style, which
                // merged cells keep.
                for (int i = 0; i < dataList.Count; i++)
                {
                    var info = dataList[i];
                    for (int j = 0; j < exportModel._columnInfos.Count; j++)
                    {
                        object val = exportModel._columnInfos[j].PropertyGetter(info);
                        workSheet.Cells[i + 1, j].PutValue(val);
                        workSheet.Cells[i + 1, j].SetStyle(style);
                    }
                }


                //合并处理
                var mergeCols = exportModel.GetMergeColumnIndexes();
                if (mergeCols != null && mergeCols.Count > 0)
                {
                    // Groups by waybill Number when isWayBill is set and by InsideNo otherwise.
                    // Either column must itself be a merge column, or the group falls back to
                    // column 0.
                    var groupcol = isWayBill ? exportModel._columnInfos.FirstOrDefault(e => e.IsMerge && e.PropertyName == "Number")?.ColumnIndex : exportModel._columnInfos.FirstOrDefault(e => e.IsMerge && e.PropertyName == "InsideNo")?.ColumnIndex;
                    // The default startRow of 1 keeps the header row out of every group.
                    MergeCol(workSheet, mergeCols, groupcol ?? 0);
                }

                for (int i = 0; i < exportModel._columnInfos.Count; i++)
                {
                    // Autofit runs after merging, so it measures the final layout.
                    workSheet.AutoFitColumn(i);
                }

                string extension = Path.GetExtension(ExportPath);
                // Saved as .xlsx beside ExportPath; ExportPath must contain an extension.
                string destinationFilePath = ExportPath.Replace(extension, ".xlsx");
                workbook.Save(destinationFilePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        ///<summary>
        ///合并Excel列单元格
        ///</summary>
        ///<param name="oWorksheet">操作的工作表</param>
        ///<param name="mergeColumns">合并的列数组</param>
        ///<param name="groupCol">作为分组条件的列</param> 
        ///<param name="startRow">起始行</param>
        ///<param name="totalRow">哪行结束</param>
        ///<remarks></remarks>
        private static void MergeCol(
            Worksheet oWorksheet,
            List<int> mergeColumns,
            int groupCol = 0,
            int startRow = 1,
            int? totalRow = null)
        {
            //记住每个分组的起始行

            int start = startRow;


            // MaxDataRow is the last zero-based row holding data, so by default the scan covers
            // the whole filled sheet.
            totalRow = totalRow ?? oWorksheet.Cells.MaxDataRow;


            //从start+1行开始往下遍例所有的行

            for (int i = startRow + 1; i <= totalRow + 1; i++)
            {

                // A group is the run of consecutive rows whose groupCol text equals the text at
                // its first row; merges never cross a group boundary.
                bool groupDone = false;
                //如果进入函数时的指定行或者Excel文件的最大行，那么该组也算结束，处理上一组

                if (i > totalRow)
                {
                    // Going one row past totalRow flushes the last group, which would otherwise
                    // never be merged.
                    groupDone = true;

                }
                else
                {
                    //获取当前行与分组起始行的分组字段
                    string cellGroupV = oWorksheet.Cells[start, groupCol].StringValue;
                    // Compares text through StringValue, so cells are matched by their displayed
                    // value rather than their type.
                    string cellGroupN = oWorksheet.Cells[i, groupCol].StringValue;

                    //如果当前行与上一行的分组不同，说明该组结束
                    if (cellGroupV != cellGroupN)
                    {
                        groupDone = true;
                    }
                }

                //如果这一组结束
                if (groupDone)
                {
                    //根据指定的列进行合并处理
                    foreach (var col in mergeColumns)
                    {
                        // With groupCol values A, A, B, B in rows 1 to 4, rows 1 to 2 are handled
                        // when i reaches 3, and rows 3 to 4 when i reaches 5.
                        MergeColumnIfSame(oWorksheet, start, i - 1, col);
                    }

                    //标记上一组分割后剩下内容的起始行,为接下来的比较分割做好准备
                    start = i;

                }
            }
        }

        /// <summary>
        /// Merges each run of equal StringValue in one column between rows start and end inclusive.
        /// For values x, x, y in rows 1 to 3, rows 1 to 2 are merged and row 3 stays alone. Empty
        /// cells compare equal, so runs of blanks are merged too.
        /// </summary>
        static void MergeColumnIfSame(Worksheet ws, int start, int end, int column)
        {
            int startRow = start;
            //拆分并合并内容
            for (int i = start + 1; i <= end + 1; i++)
            {
                // As in MergeCol, stepping to end + 1 closes the final run.
                bool SectionDone = false;
                //如果当前已经到达指定结束行
                if (i > end)
                {
                    SectionDone = true;
                }
                else
                {
                    string cellGroupV = ws.Cells[startRow, column].StringValue;
                    string cellGroupN = ws.Cells[i, column].StringValue;

                    //如果发现此行与上一行内容不同，则可以确定上一行为止此内容可以合并
                    if (cellGroupV != cellGroupN) SectionDone = true;
                }

                if (SectionDone)
                {
                    //如果发现此行与上一行内容不同，则可以确定上一行为止此内容可以合并
                    int endRow = i - 1;
                    // A run of one row is left alone; only runs of two or more rows are merged.
                    if (endRow > startRow)
                    {
                        //满足合并的条件就进行合并
                        ws.Cells.Merge(startRow, column, endRow - startRow + 1, 1);
                    }
                    // The next run starts at the first row that differed.
                    startRow = i;
                }
            }
        }


        /// <summary>
        /// 导出派送单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerSendWayBills"></param>
        public static string ExportSendList_SYD_Thailand(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            string destinationFilePath = "";
            try
            {
                // Declared for page setup text and kept empty here.
                string pageSetupString = "";

                // Same sheet-per-record setup: template sheet 0 plus one copy for each further
                // record.
                Workbook workbook = new Workbook(TemplatePath);
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int n = workbook.Worksheets.AddCopy(0);
                }

                // The first pass numbers repeated sheet names so each gets a distinct name. For
                // Marks X, Y, X the postfixes are 0, 0, 1, giving sheets X, Y and X（1）.
                List<int> nameAddPostfix = new List<int>();
                Dictionary<string, int> nameDic = new Dictionary<string, int>();

                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    var marks = RemoveSpecialCharacter(containerSendWayBills[i].Marks, "-");
                    marks = CutSheetName(marks, "");
                    // Keys are the cleaned Marks passed through CutSheetName with no suffix, so
                    // two Marks that clean to the same text share a counter.
                    if (!nameDic.ContainsKey(marks))
                    {
                        nameDic[marks] = 0;
                        nameAddPostfix.Add(0);
                    }
                    else
                    {
                        nameDic[marks]++;
                        nameAddPostfix.Add(nameDic[marks]);
                    }
                }

                string rootPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                string filePath = string.Format(@"{0}\{1}", rootPath, ExportFilePath.PeersPath);

                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    Worksheet workSheet = workbook.Worksheets[i];

                    List<int> repearData = new List<int>();

                    var marks = RemoveSpecialCharacter(containerSendWayBills[i].Marks, "-");
                    int b = nameAddPostfix[i];
                    // A postfix of 0 adds nothing; later repeats get a full-width parenthesised
                    // counter.
                    string sheetSuffix = b == 0 ? "" : string.Format("（{0}）", b);
                    workSheet.Name = CutSheetName(marks, sheetSuffix);


                    // Assigns Value directly, so the template's cell formats apply to the raw
                    // values.
                    workSheet.Cells["A2"].Value = containerSendWayBills[i].LoadingDate;
                    workSheet.Cells["A3"].Value = containerSendWayBills[i].InsideNO;
                    // C2 holds the address, contact name and phone on one line, then the receiving
                    // company on the next.
                    workSheet.Cells["C2"].Value = containerSendWayBills[i].ShipAddress + "     联系人 电话" + containerSendWayBills[i].ShipToContact + "  " + containerSendWayBills[i].ShipToTel + "\n收货公司：" + containerSendWayBills[i].ReceveCompany;
                    workSheet.Cells["H2"].Value = containerSendWayBills[i].Marks;
                    workSheet.Cells["A4"].Value = containerSendWayBills[i].ShippingMethodName;


                    //创建表头
                    DataTable dt = new DataTable();
                    dt.Columns.Add("No", typeof(string));
                    dt.Columns.Add("Number", typeof(string));
                    dt.Columns.Add("GoodsName", typeof(string));
                    dt.Columns.Add("QTY", typeof(string));
                    dt.Columns.Add("Weight", typeof(string));
                    dt.Columns.Add("UnitPrice", typeof(string));
                    dt.Columns.Add("Amount", typeof(string));
                    dt.Columns.Add("Remarks", typeof(string));

                    int totalNum = 0;
                    decimal totalVolume = 0.0M;
                    decimal totalWeight = 0.0M;
                    decimal totalCost = 0.0M;
                    decimal totalBalance = 0.0M;

                    // WayBillCollection must not be null here, since Count is read without a
                    // check.
                    if (containerSendWayBills[i].WayBillCollection.Count > 0)
                    {
                        for (int j = 0; j < containerSendWayBills[i].WayBillCollection.Count; j++)
                        {
                            repearData.Add(j);
                            DataRow drow = dt.NewRow();
                            drow["No"] = (j + 1).ToString();
                            drow["Number"] = containerSendWayBills[i].WayBillCollection[j].Number;
                            drow["GoodsName"] = containerSendWayBills[i].WayBillCollection[j].GoodsName;
                            drow["QTY"] = containerSendWayBills[i].WayBillCollection[j].QTY;
                            drow["Weight"] = containerSendWayBills[i].WayBillCollection[j].Weight;
                            drow["UnitPrice"] = containerSendWayBills[i].WayBillCollection[j].UnitPrice;
                            drow["Amount"] = containerSendWayBills[i].WayBillCollection[j].TotalAmount;
                            drow["Remarks"] = containerSendWayBills[i].WayBillCollection[j].PsRemarks;

                            // Only the carton total is written out, in the QTY column of the
                            // summary row.
                            totalNum += Convert.ToInt32(containerSendWayBills[i].WayBillCollection[j].QTY);
                            totalCost += Convert.ToDecimal(containerSendWayBills[i].WayBillCollection[j].TotalAmount);
                            totalVolume += Convert.ToDecimal(containerSendWayBills[i].WayBillCollection[j].Volume);
                            totalWeight += Convert.ToDecimal(containerSendWayBills[i].WayBillCollection[j].Volume);
                            dt.Rows.Add(drow);
                        }

                        // The summary row labelled 合计 follows the bill rows and fills only No and
                        // QTY.
                        DataRow totalRow = dt.NewRow();
                        totalRow["No"] = "合计";
                        totalRow["QTY"] = totalNum;
                        dt.Rows.Add(totalRow);

                    }
                    // Bill count, used below to locate the row to delete.
                    int nOffsetRow = containerSendWayBills[i].WayBillCollection.Count;//插入行 用于偏移

                    //起始插入行
                    workSheet.Cells.ImportDataTable(dt, false, "A6");
                    //删掉不需要的行
                    workSheet.Cells.DeleteRow(13 + nOffsetRow);

                }

                string fileName = Path.GetFileName(ExportPath);
                var extension = Path.GetExtension(ExportPath);
                destinationFilePath = ExportPath.Replace(extension, ".xlsx");
                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;
                // Pictures are saved without compression.
                workbook.Settings.AutoCompressPictures = false;
                workbook.Save(destinationFilePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return destinationFilePath;

        }


    }
}
