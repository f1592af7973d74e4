/*
 * Builds a package label from a dynamic record by filling the first sheet of an Excel template
 * with the mark, the waybill number, the package count and the country code, plus a QR code of the
 * waybill number. The sheet is rendered to a JPEG in the export folder, and that image is placed
 * on a single PDF page. The PDF calls run in the order InitDocument, Open, AddImage, Close, and
 * the method returns a web URL that points at the PDF.
 */
using System;
using System.Drawing;
using System.Web.UI.WebControls;
using Aspose.Cells;
using Aspose.Cells.Rendering;
using System.IO;
using System.Web.UI;
using System.Web;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// Excel助手类
    /// </summary>
    public partial class ExcelHeper
    {
        /// <summary>
        /// 导出包裹标签
        /// </summary>
        /// <param name="Data"></param>
        /// <returns></returns>
        public static string ExportHYPackageLabel(dynamic Data)
        {
            string Url = string.Empty;
            try
            {
                //打开模板
                string Path = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                // The export folder and the template both sit under the configured base path.
                string SavePath = string.Format("{0}\\{1}", Path, ExportFilePath.ExportPath);
                string TemplatePath = string.Format("{0}\\{1}", Path, ExportFilePath.WayHYBillPackageLabel);
                Workbook Wb = new Workbook(TemplatePath);
                Worksheet Sheet = Wb.Worksheets[0];
                //填充Excel
                Sheet.Cells[1, 0].PutValue(Data.Mark);
                Sheet.Cells[2, 0].PutValue("NO:" + Data.WayBillNumber);

                //Excel页面转图片
                //生成QRCode
                Bitmap QRImage = QRCodeHelper.CreateQRCode(Data.WayBillNumber, 50);
                //定位二维码
                MemoryStream ms = new MemoryStream();
                // The QR bitmap is written as BMP into memory, so it can be inserted at row 2,
                // column 1 without a temporary file.
                QRImage.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                //二维码导入Excel
                Sheet.Pictures.Add(2, 1, ms);
                //填充包裹信息
                string PackageInfo = string.Format("PKG:{0}          POD:{1}", Data.Qty, Data.CountryCode);
                Sheet.Cells[3, 0].PutValue(PackageInfo);
                //图片转换格式
                ImageOrPrintOptions opts = new ImageOrPrintOptions();
                opts.ImageFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
                opts.IsCellAutoFit = true;
                // With one page per sheet the whole label becomes one image, so rendering page 0
                // captures all of it.
                opts.OnePagePerSheet = true;
                opts.HorizontalResolution = 800;
                opts.VerticalResolution = 800;
                //转换成图片
                SheetRender sr = new SheetRender(Sheet, opts);
                // The name is "PL", the waybill number, "_" and a 14-digit timestamp, so exports
                // of the same waybill made a second or more apart get different files.
                string PhotoName = string.Format("PL{0}_{1}.jpg", Data.WayBillNumber, DateTime.Now.ToString("yyyyMMddHHmmss"));
                string SaveFilePath = string.Format("{0}\\{1}", SavePath, PhotoName);
                sr.ToImage(0, SaveFilePath);

                //图片合成PDF纸张格式大小
                string FileExtension = System.IO.Path.GetExtension(SaveFilePath);
                // The PDF gets the image's path with .pdf in place of .jpg, so it lands beside the
                // image.
                string PDFFilePath = SaveFilePath.Replace(FileExtension, ".pdf");
                //文件存储路径
                itextPDFHelper.InitDocument(227, 170, 1, 1, 1, 1);
                //初始化PDF,获取到pdfWriter
                itextPDFHelper.Open(PDFFilePath);
                // The image is sized to 227 by 170, matching the page size passed to InitDocument.
                itextPDFHelper.AddImage(SaveFilePath, 1, 227, 170);//给pdf添加图片
                itextPDFHelper.Close();//关闭pdf

                // WebUri is joined directly to ExportPath, so WebUri must end with its own
                // separator.
                Url = string.Format("{0}{1}/{2}", ConfigHelper.GetConfigValue(ConfigKey.WebUri), ExportFilePath.ExportPath, System.IO.Path.GetFileName(PDFFilePath));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Url;
        }
    }
}
