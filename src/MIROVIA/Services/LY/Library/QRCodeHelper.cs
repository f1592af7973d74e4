/*
 * Renders text as a square QR code bitmap with ZXing.Net, using UTF-8 encoding and
 * error-correction level M.
 */
using System.Drawing;
using ZXing;
using ZXing.QrCode;
using ZXing.QrCode.Internal;

namespace MIROVIA.Services.LY.Library
{
    /// <summary>
    /// 二维码（ZXing.Net）
    /// </summary>
    public static class QRCodeHelper
    {
        /// <summary>
        /// 生成二维码图片
        /// </summary>
        /// <param name="content">内容（UTF-8）</param>
        /// <param name="size">边长（像素）</param>
        /// <param name="margin">四周留白（模块数）</param>
        public static Bitmap CreateQRCode(string content, int size = 100, int margin = 1)
        {
            BarcodeWriter writer = new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions
                {
                    Width = size,
                    Height = size,
                    Margin = margin,
                    CharacterSet = "UTF-8",
                    ErrorCorrection = ErrorCorrectionLevel.M
                }
            };
            // Null content is encoded as an empty string. The returned Bitmap is IDisposable and
            // belongs to the caller.
            return writer.Write(content ?? "");
        }
    }
}
