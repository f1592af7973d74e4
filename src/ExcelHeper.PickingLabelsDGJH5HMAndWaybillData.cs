/*
 * Fills copies of an Excel template with waybill data and saves the result as .xlsx next to
 * ExportPath. The three picking-label exporters clone the template's first sheet once per extra
 * waybill so that sheet i holds waybill i. Each writes header cells at fixed positions and then
 * imports parcel rows from a DataTable at a fixed anchor cell. They then save and hand the saved
 * path to TranferExcelToPDF. ExportWaybillData instead writes every waybill as one row on a single
 * sheet and returns the saved path. Errors from any step propagate to the caller after the catch
 * blocks rethrow them.
 */
using Aspose.Cells;
using BarcodeLib;
using iTextSharp.text.pdf;
using iTextSharp.text;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.DAL.ToolClass;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 加载Excel类
    /// </summary>
    public partial class ExcelHeper
    {
        /// <summary>
        /// Builds one picking sheet per waybill with header fields, a charged-services line, a QR
        /// code of the waybill number and a parcel table from row 12. With an empty list no sheet
        /// is filled, but the template is still saved and converted.
        /// </summary>
        public static void ExportPickingLabel_DGJ(UserSession userSession, string TemplatePath, string ExportPath, List<WaybillPickingModel> waybillPickingModels)
        {
            try
            {
                Workbook book = new Workbook(TemplatePath);
                // Starts at 1 because the template already supplies sheet 0, so 3 waybills give 2
                // copies and sheets 0, 1, 2. AddCopy appends at the end, so this pairing assumes
                // the template holds exactly one worksheet.
                for (int i = 1; i < waybillPickingModels.Count; i++)
                {
                    int srcIndex = book.Worksheets.AddCopy(0);
                }
                for (int i = 0; i < waybillPickingModels.Count; i++)
                {
                    Worksheet worksheet = book.Worksheets[i];
                    // A blank company name aborts the whole export before anything is saved, even
                    // if earlier sheets were already filled.
                    if (string.IsNullOrWhiteSpace(waybillPickingModels[i].CompanyName))
                    {
                        throw new Exception(string.Format("运单{0}没有找到所属公司", waybillPickingModels[i].Number));
                    }

                    worksheet.Cells[0, 0].PutValue((waybillPickingModels[i].CompanyName == "" ? "快递拣货单" : waybillPickingModels[i].CompanyName + " - 快递拣货单"));
                    worksheet.Cells[1, 0].PutValue((waybillPickingModels[i].Number == "" ? "" : "订单ID:" + waybillPickingModels[i].Number));
                    worksheet.Cells[1, 2].PutValue((waybillPickingModels[i].Marks == "" ? "" : "唛头：" + waybillPickingModels[i].Marks));
                    worksheet.Cells[2, 0].PutValue(("包裹数量:" + waybillPickingModels[i].ExpressCollection.Count.ToString()));
                    worksheet.Cells[2, 2].PutValue((waybillPickingModels[i].ShippingChannelName == "" ? "" : "渠道:" + waybillPickingModels[i].ShippingChannelName));
                    worksheet.Cells[3, 0].PutValue(("国家：" + waybillPickingModels[i].PortName));
                    worksheet.Cells[3, 2].PutValue(("打单时间：" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                    // The decimal from ToDecimal is rounded to 2 places with Math.Round's default
                    // to-even rule, so 12.345 prints as 12.34 and 12.355 as 12.36.
                    worksheet.Cells[4, 0].PutValue(("总重量：" + System.Math.Round(waybillPickingModels[i].Weight.ToDecimal(), 2).ToString()));
                    worksheet.Cells[4, 2].PutValue((waybillPickingModels[i].SalerName == null ? "" : "客服：" + waybillPickingModels[i].SalerName));

                    // Each entry's Number is compared with the waybill's flag names below; the
                    // list is looked up again for every waybill.
                    List<SupportInfoModel> supportInfoModels = CommonCache.GetSupportInfoByNumber("SFFW");
                    string SupportInfoName = "";
                    // A name is appended with a trailing comma for each entry whose Number matches
                    // a flag set to 1. The output follows list order, and an entry listed twice is
                    // appended twice.
                    for (int j = 0; j < supportInfoModels.Count; j++)
                    {
                        if (waybillPickingModels[i].IsInsurance == 1 && supportInfoModels[j].Number == "IsInsurance")
                        {
                            SupportInfoName = SupportInfoName + supportInfoModels[j].Name + ",";
                        }
                        if (waybillPickingModels[i].ValueAddedServices == 1 && supportInfoModels[j].Number == "ValueAddedServices")
                        {
                            SupportInfoName = SupportInfoName + supportInfoModels[j].Name + ",";
                        }
                        if (waybillPickingModels[i].ExpressBag == 1 && supportInfoModels[j].Number == "ExpressBag")
                        {
                            SupportInfoName = SupportInfoName + supportInfoModels[j].Name + ",";
                        }
                        if (waybillPickingModels[i].WovenBags == 1 && supportInfoModels[j].Number == "WovenBags")
                        {
                            SupportInfoName = SupportInfoName + supportInfoModels[j].Name + ",";
                        }
                        if (waybillPickingModels[i].Cartons == 1 && supportInfoModels[j].Number == "Cartons")
                        {
                            SupportInfoName = SupportInfoName + supportInfoModels[j].Name + ",";
                        }
                    }
                    // Drops the final comma, turning "A,B," into "A,B"; when no service matched,
                    // the string stays empty and the cell shows only the label.
                    if (SupportInfoName != "")
                    {
                        SupportInfoName = SupportInfoName.Substring(0, SupportInfoName.Length - 1);
                    }
                    worksheet.Cells[5, 0].PutValue(("到齐时间:" + waybillPickingModels[i].ArrivalTime));
                    worksheet.Cells[5, 2].PutValue(("总货值:" + waybillPickingModels[i].ActualDeclaredValue));
                    worksheet.Cells[6, 0].PutValue(("收费服务:" + SupportInfoName));
                    worksheet.Cells[7, 0].PutValue((waybillPickingModels[i].CustomerId == null ? "" : "会员号：" + waybillPickingModels[i].CustomerId));
                    worksheet.Cells[7, 2].PutValue((waybillPickingModels[i].Postcode == null ? "" : "邮编：" + waybillPickingModels[i].Postcode));
                    worksheet.Cells[8, 0].PutValue((waybillPickingModels[i].Remarks == "" ? "" : "备注：" + waybillPickingModels[i].Remarks));

                    #region 添加二维码

                    // Encodes the waybill Number as UTF-8 into a QR bitmap, then saves it as BMP
                    // into a memory stream that Aspose reads when adding the picture.
                    ThoughtWorks.QRCode.Codec.QRCodeEncoder qrCodeEncoder = new ThoughtWorks.QRCode.Codec.QRCodeEncoder();
                    Bitmap bitmap = qrCodeEncoder.Encode(waybillPickingModels[i].Number.ToString(), Encoding.UTF8);
                    MemoryStream stream = new MemoryStream();
                    bitmap.Save(stream, ImageFormat.Bmp);
                    int left = -1;
                    // Anchors the picture at row index 1, column index 5 (cell F2). MoveAndSize
                    // makes it follow row and column resizing, and LeftCM then shifts it by the
                    // given centimetres.
                    int picIndex = worksheet.Pictures.Add(1, 5, stream);
                    var pic = worksheet.Pictures[picIndex];
                    pic.Placement = Aspose.Cells.Drawing.PlacementType.MoveAndSize;
                    pic.LeftCM = left;
                    // Hides the first picture in the sheet's collection. That is the template's
                    // own picture if the template carries one; otherwise it is the QR code just
                    // added.
                    worksheet.Pictures[0].IsHidden = true;

                    #endregion 添加二维码

                    // Column order fixes the sheet columns, since the import writes no header: Id
                    // goes to A, ExpressNO to B, and so on through PCS in G. Every column is
                    // string-typed, so assigned values are stored as text.
                    DataTable dt = new DataTable();
                    dt.Columns.Add("Id", typeof(string));
                    dt.Columns.Add("ExpressNO", typeof(string));
                    dt.Columns.Add("ShelfNO", typeof(string));
                    dt.Columns.Add("Weight", typeof(string));
                    dt.Columns.Add("Size", typeof(string));
                    dt.Columns.Add("GoodsName", typeof(string));
                    dt.Columns.Add("PCS", typeof(string));
                    decimal totalPCS = 0;
                    if (waybillPickingModels[i].ExpressCollection.Count > 0)
                    {
                        var initID = 1;
                        for (int k = 0; k < waybillPickingModels[i].ExpressCollection.Count; k++)
                        {
                            DataRow r = dt.NewRow();
                            r["Weight"] = waybillPickingModels[i].ExpressCollection[k].Weight;
                            r["GoodsName"] = waybillPickingModels[i].ExpressCollection[k].GoodsName;
                            r["Size"] = waybillPickingModels[i].ExpressCollection[k].Size;

                            // A 1-based running number per sheet: the first parcel (k = 0) gets 1.
                            r["Id"] = (k + initID);
                            r["ExpressNO"] = waybillPickingModels[i].ExpressCollection[k].ExpressNO;
                            r["ShelfNO"] = waybillPickingModels[i].ExpressCollection[k].ShelfNO;
                            r["PCS"] = waybillPickingModels[i].ExpressCollection[k].PCS;
                            dt.Rows.Add(r);
                        }
                    }
                    // Writes the rows without a header starting at A12. When there are no parcels
                    // the table is empty and nothing below row 11 changes.
                    worksheet.Cells.ImportDataTable(dt, false, "A12");
                }
                string pdfName = System.IO.Path.GetFileName(ExportPath);
                string pdfExt = System.IO.Path.GetExtension(ExportPath);
                // String.Replace swaps every occurrence of the extension text, so "out/a.pdf"
                // becomes "out/a.xlsx". ExportPath must have an extension, because an empty
                // oldValue makes Replace throw.
                string pdfPath = ExportPath.Replace(pdfExt, ".xlsx");
                book.Save(pdfPath);
                // Conversion runs only after the workbook is fully saved to pdfPath, since it
                // works from that file.
                TranferExcelToPDF(pdfPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Puts a barcode of each waybill's Number at cell A5 (row index 4, column 0) of its own
        /// template copy. It writes no text cells, and it rejects blank company names like the DGJ
        /// export.
        /// </summary>
        public static void ExportPickingLabel_h5(UserSession userSession, string TemplatePath, string ExportPath, List<WaybillPickingModel> waybillPickingModels)
        {
            try
            {
                Workbook book = new Workbook(TemplatePath);
                for (int i = 1; i < waybillPickingModels.Count; i++)
                {
                    int srcIndex = book.Worksheets.AddCopy(0);
                }
                for (int i = 0; i < waybillPickingModels.Count; i++)
                {
                    Worksheet worksheet = book.Worksheets[i];
                    if (string.IsNullOrWhiteSpace(waybillPickingModels[i].CompanyName))
                    {
                        throw new Exception(string.Format("运单{0}没有找到所属公司", waybillPickingModels[i].Number));
                    }
                    // GetBarcode returns image bytes that are wrapped in a stream so Aspose can
                    // read them as a picture.
                    byte[] WarningLetter = ExcelHeper.GetBarcode(65, 240, BarcodeLib.TYPE.USD8, waybillPickingModels[i].Number.ToString());
                    System.IO.MemoryStream ms = new System.IO.MemoryStream(WarningLetter);
                    worksheet.Pictures.Add(4, 0, ms);
                }
                string pdfName = System.IO.Path.GetFileName(ExportPath);
                string pdfExt = System.IO.Path.GetExtension(ExportPath);
                string pdfPath = ExportPath.Replace(pdfExt, ".xlsx");
                book.Save(pdfPath);
                TranferExcelToPDF(pdfPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fills one sheet per waybill with header text and a parcel table from row 8. It totals
        /// weight and package count while building the rows. Unlike the other label exports it does
        /// not reject a missing company name; a null value just concatenates as empty text.
        /// </summary>
        public static void ExportPickingLabel_HM(UserSession userSession, string TemplatePath, string ExportPath, List<WaybillPickingModel> waybillPickingModels)
        {
            try
            {
                Workbook book = new Workbook(TemplatePath);
                for (int i = 1; i < waybillPickingModels.Count; i++)
                {
                    int srcIndex = book.Worksheets.AddCopy(0);
                }
                for (int i = 0; i < waybillPickingModels.Count; i++)
                {
                    Worksheet worksheet = book.Worksheets[i];
                    worksheet.Cells[0, 0].PutValue(waybillPickingModels[i].CompanyName + "快递拣货单");
                    worksheet.Cells[1, 0].PutValue("订单号: " + waybillPickingModels[i].Number);
                    worksheet.Cells[2, 0].PutValue("出货渠道: " + waybillPickingModels[i].ShippingChannelName);
                    worksheet.Cells[4, 0].PutValue("邮编: " + waybillPickingModels[i].Postcode);
                    worksheet.Cells[5, 0].PutValue("打包备注: " + waybillPickingModels[i].Remarks);
                    worksheet.Cells[1, 4].PutValue("会员号: " + waybillPickingModels[i].CustomerNumber);
                    worksheet.Cells[2, 4].PutValue("国家: " + waybillPickingModels[i].PortName);
                    worksheet.Cells[4, 4].PutValue("下单时间: " + waybillPickingModels[i].CreateDate);
                    // Import order maps Id..Remarks onto columns A..H; GoodsName comes after QTY
                    // here, unlike the DGJ layout.
                    DataTable dt = new DataTable();
                    dt.Columns.Add("Id", typeof(string));
                    dt.Columns.Add("ExpressNO", typeof(string));
                    dt.Columns.Add("ShelfNO", typeof(string));
                    dt.Columns.Add("Weight", typeof(string));
                    dt.Columns.Add("Volume", typeof(string));
                    dt.Columns.Add("QTY", typeof(string));
                    dt.Columns.Add("GoodsName", typeof(string));
                    dt.Columns.Add("Remarks", typeof(string));

                    decimal? totalWeight = 0;
                    int totalQTY = 0;
                    if (waybillPickingModels[i].ExpressCollection.Count > 0)
                    {
                        var initID = 1;
                        for (int k = 0; k < waybillPickingModels[i].ExpressCollection.Count; k++)
                        {
                            DataRow r = dt.NewRow();
                            // A parcel without a quantity counts as one package, both in its QTY
                            // cell and in the package total.
                            int intQTY = waybillPickingModels[i].ExpressCollection[k].QTY.HasValue
                               ? Convert.ToInt32(waybillPickingModels[i].ExpressCollection[k].QTY) : 1;

                            r["Id"] = (k + initID);
                            r["ExpressNO"] = waybillPickingModels[i].ExpressCollection[k].ExpressNO;
                            r["Weight"] = waybillPickingModels[i].ExpressCollection[k].Weight;
                            r["Volume"] = waybillPickingModels[i].ExpressCollection[k].Volume;
                            r["QTY"] = intQTY;
                            r["ShelfNO"] = waybillPickingModels[i].ExpressCollection[k].ShelfNO;
                            r["Remarks"] = waybillPickingModels[i].ExpressCollection[k].Remarks;
                            r["GoodsName"] = waybillPickingModels[i].ExpressCollection[k].GoodsName;
                            decimal tmpWeight = 0m;
                            // Only positive weights are summed; null, zero or negative weights add
                            // nothing. For weights 2.5, null, -1 and 3 the total is 5.5.
                            if (waybillPickingModels[i].ExpressCollection[k].Weight != null && waybillPickingModels[i].ExpressCollection[k].Weight > 0)
                            {
                                tmpWeight = (decimal)(waybillPickingModels[i].ExpressCollection[k].Weight);
                            }
                            totalWeight = totalWeight + tmpWeight;
                            // The package total sums quantities rather than counting parcels, so
                            // quantities 2, null and 3 give 6.
                            totalQTY = totalQTY + intQTY;
                            dt.Rows.Add(r);
                        }
                    }
                    // The totals are written after the loop because they are known only then.
                    // Formatting and parsing both use the current culture, so the round trip
                    // agrees, and the value is rounded to 2 places as a double.
                    worksheet.Cells[3, 4].PutValue("总重量: " + Math.Round(double.Parse(totalWeight.ToString()), 2).ToString());
                    worksheet.Cells[3, 0].PutValue("总包裹数: " + totalQTY.ToString());
                    // Parcel rows start at A8, below the header block in rows 1 to 6.
                    worksheet.Cells.ImportDataTable(dt, false, "A8");
                }
                string pdfName = System.IO.Path.GetFileName(ExportPath);
                string pdfExt = System.IO.Path.GetExtension(ExportPath);
                string pdfPath = ExportPath.Replace(pdfExt, ".xlsx");
                book.Save(pdfPath);
                TranferExcelToPDF(pdfPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes every waybill as one row on the template's first sheet starting at A2, and
        /// returns the saved .xlsx path without any PDF conversion.
        /// </summary>
        public static string ExportWaybillData(UserSession userSession, string TemplatePath, string ExportPath, List<ExportWaybillModel> exportWaybillModels, bool isIncludeExpressNo)
        {
            string tmpPath = "";
            try
            {
                Workbook book = new Workbook(TemplatePath);
                DataTable dt = new DataTable();
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("TrackNo", typeof(string));
                dt.Columns.Add("Number", typeof(string));
                // With isIncludeExpressNo false this column is absent, so GoodsName and every
                // later field land one column further left; the template's headers must match the
                // chosen layout.
                if (isIncludeExpressNo)
                {
                    dt.Columns.Add("ExpressNos", typeof(string));
                }
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("BoxNo", typeof(string));
                dt.Columns.Add("Weight", typeof(string));
                dt.Columns.Add("Length", typeof(string));
                dt.Columns.Add("Width", typeof(string));
                dt.Columns.Add("Height", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Volume", typeof(string));
                dt.Columns.Add("TotleWeight", typeof(string));
                dt.Columns.Add("LoadingDate", typeof(string));
                dt.Columns.Add("PCS", typeof(string));
                dt.Columns.Add("QTY_T", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));
                Worksheet worksheet = book.Worksheets[0];
                if (exportWaybillModels.Count > 0)
                {
                    // The sheet is named after the first waybill's InsideNO passed through
                    // RemoveSpecialCharacter with "-", plus the row count, so 12 waybills give a
                    // name ending in "(12)". A null InsideNO gives "柜子" without a count.
                    worksheet.Name = exportWaybillModels[0].InsideNO == null ? "柜子" : RemoveSpecialCharacter(exportWaybillModels[0].InsideNO, "-") + "(" + exportWaybillModels.Count.ToString() + ")";
                    for (int i = 0; i < exportWaybillModels.Count; i++)
                    {
                        int initID = 1;
                        DataRow r = dt.NewRow();
                        r["Marks"] = exportWaybillModels[i].Marks;
                        r["TrackNo"] = exportWaybillModels[i].TrackNo;
                        r["Number"] = exportWaybillModels[i].Number;
                        if (isIncludeExpressNo)
                        {
                            r["ExpressNos"] = exportWaybillModels[i].ExpressNos;
                        }
                        r["GoodsName"] = exportWaybillModels[i].GoodsName;
                        // The box number column is always left blank for manual filling.
                        r["BoxNo"] = "";
                        r["Weight"] = exportWaybillModels[i].Weight;
                        r["Length"] = exportWaybillModels[i].Length;
                        r["Width"] = exportWaybillModels[i].Width;
                        r["Height"] = exportWaybillModels[i].Height;
                        r["QTY"] = exportWaybillModels[i].QTY;
                        r["Volume"] = exportWaybillModels[i].Volume;
                        r["TotleWeight"] = exportWaybillModels[i].TotleWeight;
                        r["LoadingDate"] = exportWaybillModels[i].LoadingDate;
                        // Each row counts as one piece, and QTY_T repeats the waybill's QTY in a
                        // second column.
                        r["PCS"] = 1;
                        r["QTY_T"] = exportWaybillModels[i].QTY;
                        r["Remarks"] = exportWaybillModels[i].Remarks;
                        dt.Rows.Add(r);
                        initID = exportWaybillModels.Count;
                    }
                    // Rows go under the template's header row. With an empty list this is skipped,
                    // and the sheet keeps its template name and content but is still saved.
                    worksheet.Cells.ImportDataTable(dt, false, "A2");
                }
                string pdfName = System.IO.Path.GetFileName(ExportPath);
                string pdfExt = System.IO.Path.GetExtension(ExportPath);

                tmpPath = ExportPath.Replace(pdfExt, ".xlsx");
                book.Save(tmpPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // The path is set only after a successful save; any failure has already left the
            // method through the rethrow.
            return tmpPath;
        }

        /// <summary>
        /// PDF添加文本信息
        /// </summary>
        /// <param name="cb">PDF对象</param>
        /// <param name="text">待添加的文本</param>
        /// <param name="x">X坐标</param>
        /// <param name="y">Y坐标</param>
        /// <param name="font">字体</param>
        public static void AddTextToDocumentHadStyle(PdfContentByte cb, string text, float x, float y, iTextSharp.text.Font font)
        {
            var ct = new Phrase(text, font);
            // ALIGN_LEFT makes x the left edge of the text and y its baseline, in PDF user units
            // measured from the page's lower-left corner. The phrase is drawn as a single
            // unwrapped line with no rotation.
            ColumnText.ShowTextAligned(cb, Element.ALIGN_LEFT, ct, x, y, 0);
        }
    }
}
