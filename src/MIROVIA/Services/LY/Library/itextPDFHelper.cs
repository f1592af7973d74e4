/*
 * Builds a PDF from images and saves shipping-label PDFs to disk. The document and file stream
 * live in static fields shared by the whole process, so one PDF can be built at a time. Calls must
 * run InitDocument, Open, any number of AddImage, then Close. DownloadPDF stands apart and uses
 * none of that state.
 */
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace MIROVIA.Services.LY.Library
{
    /// <summary>
    /// 图片合成 PDF：InitDocument 定纸张与边距，Open 建文件，AddImage 按尺寸放图，Close 写完关闭
    /// </summary>
    public static class itextPDFHelper
    {
        /// <summary>
        /// Set by InitDocument and consumed by Open, AddImage and Close. Calling them out of order
        /// leaves document null or unopened.
        /// </summary>
        private static Document document;
        private static FileStream stream;

        /// <summary>
        /// 初始化纸张（宽、高，单位 pt）与左右上下边距
        /// </summary>
        public static void InitDocument(float width, float height, float marginLeft, float marginRight, float marginTop, float marginBottom)
        {
            document = new Document(new Rectangle(width, height), marginLeft, marginRight, marginTop, marginBottom);
        }

        /// <summary>
        /// 在 filePath 建 PDF 并打开文档
        /// </summary>
        public static void Open(string filePath)
        {
            // FileMode.Create overwrites an existing file. PdfWriter binds the document to this
            // stream before Open.
            stream = new FileStream(filePath, FileMode.Create);
            PdfWriter.GetInstance(document, stream);
            document.Open();
        }

        /// <summary>
        /// 加入图片，缩放到 width×height 以内，alignment 为 Element 对齐值（1 居中）
        /// </summary>
        public static void AddImage(string imagePath, int alignment, float width, float height)
        {
            Image image = Image.GetInstance(imagePath);
            image.Alignment = alignment;
            // ScaleToFit keeps the aspect ratio: a 400×200 image fitted to 100×100 becomes 100×50.
            image.ScaleToFit(width, height);
            document.Add(image);
        }

        /// <summary>
        /// 关闭文档并释放文件
        /// </summary>
        public static void Close()
        {
            document.Close();
            // The stream field is reset to null so that a later Open starts with a new file.
            stream?.Dispose();
            stream = null;
        }

        /// <summary>
        /// 面单 PDF 存到 ExportFilePath\ShippingLable\{fileName}.pdf：input 为 http(s) 地址时下载，否则按 Base64 解码；返回文件名
        /// </summary>
        public static string DownloadPDF(string input, string fileName)
        {
            string folder = string.Format("{0}\\{1}", ConfigHelper.GetConfigValue(Model.ConfigKey.ExportFilePath), "ShippingLable");
            Directory.CreateDirectory(folder);
            string name = fileName + ".pdf";
            byte[] data;
            if (input.StartsWith("http://") || input.StartsWith("https://"))
                data = Model.CommonFun.HttpGetPdf(input);
            else
                data = System.Convert.FromBase64String(input);
            // Overwrites any file of the same name. Only the file name, e.g. "A123.pdf", is
            // returned, not the full path.
            File.WriteAllBytes(string.Format("{0}\\{1}", folder, name), data);
            return name;
        }
    }
}
