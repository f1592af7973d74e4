/*
 * Fills Aspose.Cells Excel templates with container delivery data, builds a driver route sheet
 * from a data table, renders barcode images with BarcodeLib, and converts finished workbooks into
 * PDF or JPEG files beside the source. Both receipt exports clone the template's first sheet once
 * per container model, fill each copy at fixed cell positions, and save under the export path with
 * its extension swapped for .xlsx. The route export takes its template and output folder from
 * configuration and writes a timestamped file. The fit-page PDF conversion uses GetExcelColumnName
 * to turn a zero-based column index into letters for each sheet's print area.
 */
using Aspose.Cells;
using Aspose.Cells.Rendering;
using BarcodeLib;
using log4net;
using Newtonsoft.Json;
using NPOI.HSSF.Record;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// Writes one sheet per container model: a consignee line, the container number, the
        /// customer and a loading table with a totals row. Sheet i is filled from model i, so the
        /// copy loop below must run first. An empty list adds no copies and fills nothing, so the
        /// template is saved unchanged.
        /// </summary>
        public static string ExportReceiptForm_HB(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBillModel)
        {
            try
            {
                Workbook workbook = new Workbook(TemplatePath);

                //复制多模板
                for (int i = 1; i < containerSendWayBillModel.Count; i++)
                {
                    //按照第一张模板复制
                    int sheetIndex = workbook.Worksheets.AddCopy(0);
                }

                // Sheet i lines up with model i because AddCopy(0) appended Count - 1 copies after
                // the original sheet 0.
                for (int i = 0; i < containerSendWayBillModel.Count; i++)
                {
                    Worksheet worksheet = workbook.Worksheets[i];
                    // A null InsideNO falls back to a fixed name. A blank one yields an empty
                    // prefix, because RemoveSpecialCharacter returns "" for whitespace input.
                    string sheetName = containerSendWayBillModel[i].InsideNO == null ? "柜子" : ExcelHeper.RemoveSpecialCharacter(containerSendWayBillModel[i].InsideNO, "-");
                    worksheet.Name = sheetName + '_' + containerSendWayBillModel[i].Number;

                    // Offset added to every fixed row. It stays 0 in this layout, which has no
                    // header rows to remove.
                    int rowIndex = 0;

                    #region 修改模板

                    //送货日期
                    worksheet.Cells[3 + rowIndex, 6].PutValue("送货日期：");//添加说明是送货日期

                    //收货人
                    worksheet.Cells[2 + rowIndex, 0].PutValue(containerSendWayBillModel[i].ShipToContact + " " +
                                                               containerSendWayBillModel[i].ShipToTel + " " +
                                                               containerSendWayBillModel[i].ShipToPostCode + " " +
                                                               containerSendWayBillModel[i].ShipAddress);

                    //柜号
                    worksheet.Cells[3 + rowIndex, 3].PutValue(containerSendWayBillModel[i].Number);

                    //客户
                    worksheet.Cells[3 + rowIndex, 0].PutValue("客户：" + containerSendWayBillModel[i].CustomerName);

                    #endregion

                    #region 装货数据

                    // With no volume lines the sheet keeps only the header cells written above.
                    if (containerSendWayBillModel[i].WayBillVolumeCollection != null &&
                        containerSendWayBillModel[i].WayBillVolumeCollection.Count > 0)
                    {
                        DataTable dt = new DataTable();
                        dt.Columns.Add(new DataColumn("No", typeof(long)));
                        dt.Columns.Add(new DataColumn("StorageLocation", typeof(string)));
                        dt.Columns.Add(new DataColumn("GoodsName", typeof(string)));
                        dt.Columns.Add(new DataColumn("Length", typeof(string)));
                        dt.Columns.Add(new DataColumn("Width", typeof(string)));
                        dt.Columns.Add(new DataColumn("Height", typeof(string)));
                        dt.Columns.Add(new DataColumn("QTY", typeof(int)));
                        dt.Columns.Add(new DataColumn("CBM/KG", typeof(string)));
                        dt.Columns.Add(new DataColumn("InsideNO", typeof(string)));

                        decimal total_volume = 0;
                        decimal total_weight = 0;
                        decimal total_bulk = 0;
                        long total_qty = 0;

                        for (int j = 0; j < containerSendWayBillModel[i].WayBillVolumeCollection.Count; j++)
                        {
                            ContainerWayBillVolumeModel model = containerSendWayBillModel[i].WayBillVolumeCollection[j];

                            DataRow dr = dt.NewRow();
                            dr["No"] = j + 1;
                            dr["StorageLocation"] = model.StorageLocation;
                            dr["GoodsName"] = model.GoodsName;
                            dr["Length"] = model.Length;
                            dr["Width"] = model.Width;
                            dr["Height"] = model.Height;
                            dr["QTY"] = model.QTY;
                            // A null Volume or Weight fails the lifted "> 0" test and counts as
                            // zero, as does a non-positive one.
                            decimal volume = model.Volume > 0 ? model.Volume.Value : decimal.Zero;
                            decimal weight = model.Weight > 0 ? model.Weight.Value : decimal.Zero;
                            // The chargeable figure is the larger of weight and volume. With
                            // volume 1.2 and weight 350 the row shows 350, and 350 is added to
                            // total_bulk.
                            decimal bulk = weight > volume ? weight : volume;
                            dr["CBM/KG"] = bulk;

                            total_volume += volume;
                            total_weight += weight;
                            total_bulk += bulk;
                            // Lines with a null or non-positive QTY add nothing to the box total.
                            total_qty += (model.QTY > 0 ? model.QTY.Value : 0);

                            dr["InsideNO"] = containerSendWayBillModel[i].InsideNO;

                            dt.Rows.Add(dr);
                        }

                        //添加合计数据
                        DataRow dr2 = dt.NewRow();
                        // The totals row puts its label in the Height column so that it sits just
                        // left of the QTY and CBM/KG sums. No and the other columns stay DBNull.
                        dr2["Height"] = "合计：";
                        dr2["QTY"] = total_qty;
                        dr2["CBM/KG"] = total_bulk;
                        dt.Rows.Add(dr2);


                        worksheet.Cells.ImportDataTable(dt, false, "A" + (rowIndex + 6));
                    }

                    #endregion
                }

                string fileName = Path.GetFileName(ExportPath);
                string ext = Path.GetExtension(ExportPath);
                // Replace swaps every occurrence of the extension text in the whole path:
                // "C:\out\a.xls" becomes "C:\out\a.xlsx". ExportPath needs an extension, because
                // an empty ext would make Replace throw.
                string savePath = ExportPath.Replace(ext, ".xlsx");

                workbook.Save(savePath);

                return savePath;
            }
            catch (Exception ex)
            {
                // Any failure while loading, filling or saving reaches the caller, and no path is
                // returned.
                throw ex;
            }
        }

        /// <summary>
        /// Same per-container sheet cloning and save-path rule as ExportReceiptForm_HB, but this
        /// layout fills a company header, the delivery details, the marks, the box count and the
        /// remarks. It has no loading table.
        /// </summary>
        public static string ExportReceiptForm(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBillModel)
        {
            try
            {
                Workbook workbook = new Workbook(TemplatePath);

                //复制多模板
                for (int i = 1; i < containerSendWayBillModel.Count; i++)
                {
                    //按照第一张模板复制
                    int sheetIndex = workbook.Worksheets.AddCopy(0);
                }

                for (int i = 0; i < containerSendWayBillModel.Count; i++)
                {
                    Worksheet worksheet = workbook.Worksheets[i];
                    string sheetName = containerSendWayBillModel[i].InsideNO == null ? "柜子" : ExcelHeper.RemoveSpecialCharacter(containerSendWayBillModel[i].InsideNO, "-");
                    worksheet.Name = sheetName + '_' + containerSendWayBillModel[i].Number;

                    // Negative offset that tracks how many template rows were deleted above, so
                    // that the fixed row numbers below still hit the intended cells.
                    int rowIndex = 0;

                    #region 修改模板

                    //是否调整了抬头(0无法调整，独立显示，数据库读取0的情况走非单独页面)
                    if (string.IsNullOrWhiteSpace(containerSendWayBillModel[i].CompanyName) && string.IsNullOrWhiteSpace(containerSendWayBillModel[i].CompanyAddr) || (!string.IsNullOrWhiteSpace(containerSendWayBillModel[i].IsShow) && containerSendWayBillModel[i].IsShow == "1"))
                    {
                        // "&&" binds tighter than "||": the header goes when both name and address
                        // are blank, or when IsShow is "1". Deleting the first three rows shifts
                        // everything up by three. For example, the delivery date then lands on row
                        // 4 - 3 = 1 (Excel row 2).
                        worksheet.Cells.DeleteRows(0, 3);//删除单头模块
                        rowIndex = -3;
                    }
                    else
                    {
                        worksheet.Cells[0, 0].PutValue(containerSendWayBillModel[i].CompanyName);//公司名称
                        worksheet.Cells[0, 2].PutValue(containerSendWayBillModel[i].CompanyAddr);//公司地址
                        if (!string.IsNullOrWhiteSpace(containerSendWayBillModel[i].CompanyEnName))//公司英文名
                            worksheet.Cells[0, 1].PutValue(containerSendWayBillModel[i].CompanyEnName);
                        else
                        {
                            // With no English name, only row 1 is removed, so the later rows move
                            // up by one.
                            worksheet.Cells.DeleteRows(1, 1); //没有英文的情况删除
                            rowIndex = -1;
                        }
                    }

                    //送货日期
                    worksheet.Cells[4 + rowIndex, 1].PutValue(containerSendWayBillModel[i].LoadingDate);

                    //送货地址
                    worksheet.Cells[5 + rowIndex, 4].PutValue(containerSendWayBillModel[i].ShipToContact + '\n' +
                                                               containerSendWayBillModel[i].ShipToTel + '\n' +
                                                               containerSendWayBillModel[i].ShipToPostCode + '\n' +
                                                               containerSendWayBillModel[i].ShipAddress);


                    //柜唛
                    worksheet.Cells[6 + rowIndex, 1].PutValue(containerSendWayBillModel[i].Marks + '\n' +
                                                               containerSendWayBillModel[i].Number);

                    //柜号/柜形
                    worksheet.Cells[8 + rowIndex, 1].PutValue(sheetName);

                    //箱数
                    worksheet.Cells[10 + rowIndex, 1].PutValue(containerSendWayBillModel[i].QTY);

                    //备注
                    worksheet.Cells[12 + rowIndex, 1].PutValue(containerSendWayBillModel[i].Remarks);


                    #endregion
                }

                string fileName = Path.GetFileName(ExportPath);
                string ext = Path.GetExtension(ExportPath);
                string savePath = ExportPath.Replace(ext, ".xlsx");

                workbook.Save(savePath);

                return savePath;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 替换字符串里面的所有特殊符号
        /// </summary>
        /// <param name="hexData"></param>
        /// <returns></returns>
        public static string RemoveSpecialCharacter(string hexData, string replaceChar = "-")
        {
            // Null, empty or whitespace input returns "", so callers always get a string.
            if (string.IsNullOrWhiteSpace(hexData)) return "";
            // Each single character listed in the class, including space, tab and slash, is
            // replaced on its own: "A B/C" becomes "A-B-C".
            return Regex.Replace(hexData, @"[ \[ \] \^ \-_*×――(^)|'$%~!@#$…&%￥—+=<>《》!！??？:：•`·、。，；,.;""‘’“”\t / ]", replaceChar);
        }

        /// <summary>
        /// 表名称最大长度为31: name is cut so that it and suffix together fit in a sheet name
        /// </summary>
        private static string CutSheetName(string name, string suffix)
        {
            // Keeps name plus suffix within 31 characters. A 40-character name with suffix "_1"
            // keeps its first 29 characters, giving 31. A suffix longer than 31 makes the length
            // negative, and Substring throws.
            return name.Substring(0, Math.Min(name.Length, 31 - suffix.Length)) + suffix;
        }

        /// <summary>
        /// Builds a driver route sheet from SearchData: driver and trip details come from the first
        /// row, and every row becomes one delivery line followed by totals. It returns only the
        /// saved file name, relative to the export folder.
        /// </summary>
        public static string ExportRoadMapENT(System.Data.DataTable SearchData)
        {
            //设置保存路径
            string ExportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
            // Output folder and template path are both built under the configured export root,
            // joined with backslashes.
            string filePath = string.Format("{0}\\{1}", ExportPath, MIROVIA.Services.LY.Model.ExportFilePath.ExportPath);
            string TemplateFilePath = string.Format("{0}\\{1}", ExportPath, MIROVIA.Services.LY.Model.ExportFilePath.RoadMapENT);
            Workbook workbook = new Workbook(TemplateFilePath);
            Worksheet worksheet = workbook.Worksheets[0];

            // Header cells come only from the first row, so SearchData must hold at least one row,
            // or Rows[0] throws.
            DataRow dataRow0 = SearchData.Rows[0];
            worksheet.Cells[2, 0].PutValue("Driver Name: " + dataRow0["SJMC"]?.ToString());
            worksheet.Cells[4, 0].PutValue("Driver IC: " + dataRow0["SJBM"]?.ToString());
            worksheet.Cells[0, 7].PutValue(dataRow0["SJBM"]);
            worksheet.Cells[6, 0].PutValue("Driver Contact: " + dataRow0["SJDH"]?.ToString());
            worksheet.Cells[0, 4].PutValue(dataRow0["XLLS"]);
            worksheet.Cells[2, 4].PutValue(dataRow0["FAREA"]);
            worksheet.Cells[4, 4].PutValue(dataRow0["FSIGNINDATE"]);
            worksheet.Cells[6, 4].PutValue(dataRow0["FDELIVERYDATE"]);


            DataTable mytable1 = new DataTable();
            mytable1.Columns.Add("NO", typeof(string));
            mytable1.Columns.Add("REFERENCE", typeof(string));
            mytable1.Columns.Add("MARKING", typeof(string));
            mytable1.Columns.Add("QTY", typeof(int));
            mytable1.Columns.Add("M3", typeof(decimal));
            mytable1.Columns.Add("KGS", typeof(decimal));
            mytable1.Columns.Add("LOCATION", typeof(string));
            mytable1.Columns.Add("NS", typeof(string));
            mytable1.Columns.Add("CODE", typeof(string));
            // Running totals, summed as each detail row is built, for the row written under the
            // imported table.
            int intQTY = 0;
            decimal decimalM3 = 0;
            decimal decimalKGS = 0;
            for (int i = 0; i < SearchData.Rows.Count; i++)
            {
                DataRow dr = mytable1.NewRow();
                dr["NO"] = i + 1;
                dr["REFERENCE"] = SearchData.Rows[i]["FCONTAINERNO"];
                dr["MARKING"] = SearchData.Rows[i]["FMARKNO"];
                dr["QTY"] = SearchData.Rows[i]["FCTN"];
                dr["M3"] = SearchData.Rows[i]["FCBM"];
                dr["KGS"] = SearchData.Rows[i]["FWEIGHTA"];
                dr["LOCATION"] = SearchData.Rows[i]["ADDRESS"];
                dr["NS"] = SearchData.Rows[i]["STATE"];
                dr["CODE"] = SearchData.Rows[i]["POSTCODE"];

                intQTY = intQTY + Transformation.ToInt(dr["QTY"]);
                decimalM3 = decimalM3 + Transformation.ToDecimal(dr["M3"]);
                decimalKGS = decimalKGS + Transformation.ToDecimal(dr["KGS"]);
                mytable1.Rows.Add(dr);
            }


            // Detail rows start at A10 (zero-based row 9) with no header row, so the template's
            // own headings above stay in place.
            worksheet.Cells.ImportDataTable(mytable1, false, "A10");
            // The totals row sits directly under the last detail row: with 3 rows, the details
            // fill rows 9 to 11 and the totals go to row 9 + 3 = 12, in columns D to F, which hold
            // QTY, M3 and KGS.
            worksheet.Cells[9 + SearchData.Rows.Count, 3].PutValue(intQTY);
            // The M3 and KGS totals are written as two-decimal strings, so they go into the cells
            // as text, not numbers.
            worksheet.Cells[9 + SearchData.Rows.Count, 4].PutValue(decimalM3.ToString("0.00"));
            worksheet.Cells[9 + SearchData.Rows.Count, 5].PutValue(decimalKGS.ToString("0.00"));

            // The name has second precision, and it is the value handed back to the caller.
            string saveName = DateTime.Now.ToString("yyyyMMddHHmmss") + ".xlsx";
            workbook.Save(filePath + "\\" + saveName);
            //清理导出Excel文件超时文件
            FileHelper.DeleteSpecialDirectoryData(filePath, 5);
            return saveName;
        }

        /// <summary>
        /// 生成条形码
        /// </summary>
        /// <param name="height">高度</param>
        /// <param name="width">宽度</param>
        /// <param name="type">码制列表</param>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static Byte[] GetBarcode(int height, int width, TYPE type, string Value)
        {
            // Encodes Value in the given symbology at height by width and returns the image bytes,
            // with the encoded text printed beneath the bars. Only IncludeLabel differs from
            // GetPureBarcode.
            BarcodeLib.Barcode b = new BarcodeLib.Barcode();

            //设置前景，背景颜色   
            b.BackColor = System.Drawing.Color.White;
            b.ForeColor = System.Drawing.Color.Black;

            b.IncludeLabel = true;
            b.Alignment = AlignmentPositions.CENTER; //对其方式   

            //生成的图片格式   
            b.LabelPosition = BarcodeLib.LabelPositions.BOTTOMCENTER;
            b.ImageFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
            System.Drawing.Font f = new System.Drawing.Font("verdana", 10);
            b.LabelFont = f;
            b.Height = height;
            b.Width = width;
            // The returned Image is not used. GetImageData below reads the result of this last
            // Encode.
            Image bmp = b.Encode(type, Value); //BarcodeLib.TYPE值   
            // The bytes are PNG, whatever ImageFormat was set to above.
            byte[] bmpD = b.GetImageData(BarcodeLib.SaveTypes.PNG);

            return bmpD;
        }

        /// <summary>
        /// 生成条形码
        /// </summary>
        /// <param name="height">高度</param>
        /// <param name="width">宽度</param>
        /// <param name="type">码制列表</param>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static Byte[] GetPureBarcode(int height, int width, TYPE type, string Value)
        {
            // Same settings and output as GetBarcode, but IncludeLabel is false, so only the bars
            // are drawn.
            BarcodeLib.Barcode b = new BarcodeLib.Barcode();

            //设置前景，背景颜色   
            b.BackColor = System.Drawing.Color.White;
            b.ForeColor = System.Drawing.Color.Black;

            //不显示编码及校验和   
            b.IncludeLabel = false;
            b.Alignment = AlignmentPositions.CENTER; //对其方式   

            //生成的图片格式   
            b.LabelPosition = BarcodeLib.LabelPositions.BOTTOMCENTER;
            b.ImageFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
            System.Drawing.Font f = new System.Drawing.Font("verdana", 10);
            b.LabelFont = f;
            b.Height = height;
            b.Width = width;
            Image bmp = b.Encode(type, Value); //BarcodeLib.TYPE值   
            byte[] bmpD = b.GetImageData(BarcodeLib.SaveTypes.PNG);

            return bmpD;
        }

        /// <summary>
        /// Excel转PDF
        /// </summary>
        /// <param name="FilePath"></param>
        /// <returns></returns>
        public static string TranferExcelToPDF(string FilePath)
        {
            // Converts every sheet to a PDF with the same base name in the source folder, and
            // returns its path. A blank path returns "" without touching any file.
            var pdfFilePath = string.Empty;

            if (string.IsNullOrWhiteSpace(FilePath)) return pdfFilePath;

            Workbook workbook = new Workbook(FilePath);
            pdfFilePath = string.Format("{0}\\{1}.pdf", Path.GetDirectoryName(FilePath), Path.GetFileNameWithoutExtension(FilePath));
            // Turning off picture compression keeps embedded images at their stored quality in the
            // output.
            workbook.Settings.AutoCompressPictures = false;
            PdfSaveOptions pso = new PdfSaveOptions();
            pso.EmbedStandardWindowsFonts = true;
            // Fits each sheet's full column width onto the page width, so wide sheets are not
            // split across pages horizontally.
            pso.AllColumnsInOnePagePerSheet = true;
            workbook.Save(pdfFilePath, pso);

            return pdfFilePath;
        }

        /// <summary>
        /// Excel转PDF(修复Excel转PDF打印路径非第一页问题)
        /// </summary>
        /// <param name="FilePath"></param>
        /// <returns></returns>
        public static string TranferExcelToPDFFitPage(string FilePath)
        {
            // Like TranferExcelToPDF, but first narrows each sheet's print area to its used range,
            // and renders every sheet as one page.
            var pdfFilePath = string.Empty;

            if (string.IsNullOrWhiteSpace(FilePath)) return pdfFilePath;

            Workbook workbook = new Workbook(FilePath);
            pdfFilePath = string.Format("{0}\\{1}.pdf", Path.GetDirectoryName(FilePath), Path.GetFileNameWithoutExtension(FilePath));
            workbook.Settings.AutoCompressPictures = false;

            PdfSaveOptions pdfOptions = new PdfSaveOptions
            {
                EmbedStandardWindowsFonts = true,
                OnePagePerSheet = true, // 每页一表
                AllColumnsInOnePagePerSheet = true
            };

            foreach (Worksheet worksheet in workbook.Worksheets)
            {
                var maxRow = 0;
                var maxColumn = 0;

                // Visits every cell up to MaxRow and MaxColumn, so the cost grows with rows times
                // columns. Only cells whose string value is non-empty count as used.
                for (var r = 0; r <= worksheet.Cells.MaxRow; r++)
                for (var c = 0; c <= worksheet.Cells.MaxColumn; c++)
                    if (worksheet.Cells[r, c].Value != null &&
                        !string.IsNullOrEmpty(worksheet.Cells[r, c].StringValue))
                    {
                        maxRow = Math.Max(maxRow, r);
                        maxColumn = Math.Max(maxColumn, c);
                    }

                // The print area is set only when content goes past both the first row and the
                // first column. Otherwise the sheet keeps its existing print settings.
                if (maxRow > 0 && maxColumn > 0)
                {
                    // With the last content at r = 20 and c = 3, this builds GetExcelColumnName(4)
                    // = "E" and row 21, giving "A1:E21".
                    var printArea = string.Format("A1:{0}{1}", GetExcelColumnName(maxColumn + 1), maxRow + 1);
                    worksheet.PageSetup.PrintArea = printArea;
                }
            }
            workbook.Save(pdfFilePath, pdfOptions);

            return pdfFilePath;
        }

        /// <summary>
        /// Excel转图片
        /// </summary>
        /// <param name="FilePath"></param>
        /// <returns></returns>
        public static List<string> TranferExcelToImage(string FilePath, int sheetIndex = 0)
        {
            // Renders one sheet to 200-dpi JPEG files beside the source and returns their paths in
            // page order. A blank path returns an empty list.
            List<string> ImageFilePath = new List<string>();

            if (string.IsNullOrWhiteSpace(FilePath)) return ImageFilePath;

            Workbook workbook = new Workbook(FilePath);
            workbook.Settings.AutoCompressPictures = false;
            ImageOrPrintOptions imageOptions = new ImageOrPrintOptions();//设置转换参数的类
            imageOptions.ImageFormat = System.Drawing.Imaging.ImageFormat.Jpeg;//设置图片保存的格式
            // One page per sheet, so the sheet normally renders as a single image and the loop
            // below runs once.
            imageOptions.OnePagePerSheet = true;//每页表显示一张图片
            imageOptions.HorizontalResolution = 200;
            imageOptions.VerticalResolution = 200;

            Worksheet sheet = workbook.Worksheets[sheetIndex];

            SheetRender sr = new SheetRender(sheet, imageOptions);
            for (int i = 0; i < sr.PageCount; i++)
            {
                string file = "";
                // Page 0 takes the plain base name (report.jpg); later pages add their index
                // (report_1.jpg, report_2.jpg), so page names never clash.
                if (i > 0)
                {
                    file = string.Format("{0}\\{1}.jpg", Path.GetDirectoryName(FilePath), string.Format("{0}_{1}", Path.GetFileNameWithoutExtension(FilePath), i));
                    sr.ToImage(i, file);
                }
                else
                {
                    file = string.Format("{0}\\{1}.jpg", Path.GetDirectoryName(FilePath), Path.GetFileNameWithoutExtension(FilePath));
                    sr.ToImage(i, file);
                }

                ImageFilePath.Add(file);
            }
            return ImageFilePath;
        }

        /// <summary>
        /// Maps a zero-based column index to Excel letters in bijective base 26: 0 is "A", 25 is
        /// "Z", 26 is "AA". Negative input returns "".
        /// </summary>
        private static string GetExcelColumnName(int columnIndex)
        {
            string columnName = "";
            while (columnIndex >= 0)
            {
                int remainder = columnIndex % 26;
                columnName = (char)('A' + remainder) + columnName;
                // The "- 1" makes the scheme bijective. For 27: remainder 1 gives "B" and the
                // index becomes 27 / 26 - 1 = 0; then remainder 0 prepends "A", giving "AB", and
                // the index becomes -1, which ends the loop.
                columnIndex = columnIndex / 26 - 1;
            }
            return columnName;
        }
    }
}
