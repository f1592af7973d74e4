/*
 * Builds a shipping label for one waybill. It fills the first sheet of a template workbook with
 * shipment text, a CODE128 barcode and a QR code of the waybill number. It then renders that sheet
 * to a JPEG, converts the JPEG to a PDF and returns a web URL for the PDF. The configured export
 * folder holds the template and, under the export sub-path, both output files.
 */
using Aspose.Cells;
using BarcodeLib;
using System;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using Aspose.Cells.Rendering;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// Data is dynamic, so members such as WayBillNumber are looked up at run time; a missing
        /// member throws at that point instead of failing to compile.
        /// </summary>
        public static string ExportPackageLabel(dynamic Data)
        {
            string url = string.Empty;
            try
            {
                string ExportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                string FilePath = string.Format("{0}\\{1}", ExportFilePath, MIROVIA.Services.LY.Model.ExportFilePath.ExportPath);
                string SourceFileName = string.Format("{0}\\{1}", ExportFilePath, MIROVIA.Services.LY.Model.ExportFilePath.WayBillPackageLabel);
                Workbook wb = new Workbook(SourceFileName);
                Worksheet out_ws = wb.Worksheets[0];    //输出excel表
                out_ws.Cells[1, 0].PutValue(Data.ShippingMarks);
                out_ws.Cells[2, 0].PutValue(Data.ShippingMethodName);
                byte[] barcode = GetBarcode(65, 260, BarcodeLib.TYPE.CODE128, Data.WayBillNumber);

                MemoryStream ms = new MemoryStream(barcode);
                // Cell indexes are zero-based, so the barcode is anchored at the fifth row, second
                // column.
                out_ws.Pictures.Add(4, 1, ms);

                out_ws.Cells[6, 0].PutValue(Data.ShipToContact);
                out_ws.Cells[7, 0].PutValue(Data.ShipToAddress);
                out_ws.Cells[8, 0].PutValue(Data.ShipToTel);
                out_ws.Cells[9, 0].PutValue(Data.Volume);
                out_ws.Cells[11, 0].PutValue(Data.GoodsName);
                Bitmap image = QRCodeHelper.CreateQRCode(Data.WayBillNumber, 80);
                MemoryStream stream = new MemoryStream();
                image.Save(stream, ImageFormat.Bmp);
                out_ws.Pictures.Add(10, 2, stream);


                ImageOrPrintOptions opts = new ImageOrPrintOptions();
                opts.ImageFormat = ImageFormat.Jpeg;
                opts.IsCellAutoFit = true;
                // OnePagePerSheet renders the whole sheet as one image, so page 0 in ToImage holds
                // the full label.
                opts.OnePagePerSheet = true;
                opts.HorizontalResolution = 800;
                opts.VerticalResolution = 800;
                SheetRender sr = new SheetRender(out_ws, opts);
                // For example, waybill 123 gives PL123_ followed by a yyyyMMddHHmmss stamp and
                // .jpg, so the same waybill exported twice in one second gets the same name.
                string TargetFileName = string.Format("PL{0}_{1}.jpg", Data.WayBillNumber, DateTime.Now.ToString("yyyyMMddHHmmss"));
                string FileName=string.Format("{0}\\{1}", FilePath, TargetFileName);
                sr.ToImage(0, FileName);
                string newFile = Path.GetExtension(FileName);
                var imgPDFFile = FileName.Replace(newFile, ".pdf");
                // The helper is called in this order: set up the document, open the PDF target,
                // add the JPEG, then close.
                itextPDFHelper.InitDocument(283, 283, 1, 1, 1, 1);
                itextPDFHelper.Open(imgPDFFile);
                itextPDFHelper.AddImage(FileName, 1, 283, 283);
                itextPDFHelper.Close();
                url = string.Format("{0}{1}/{2}", ConfigHelper.GetConfigValue(ConfigKey.WebUri), MIROVIA.Services.LY.Model.ExportFilePath.ExportPath, Path.GetFileName(imgPDFFile));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return url;
        }
    }
}
