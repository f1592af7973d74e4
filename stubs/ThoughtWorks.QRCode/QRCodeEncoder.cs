// Replacement written for this project (ThoughtWorks.QRCode is not served): QR codes encoded by
// ZXing.Net and drawn module by module (4 pixels a module, no quiet zone).
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using ZXing;
using ZXing.QrCode.Internal;

namespace ThoughtWorks.QRCode.Codec
{
    public class QRCodeEncoder
    {
        const int Scale = 4; // pixels a module

        /// <summary>The text's QR code (error correction M), black on white.</summary>
        public Bitmap Encode(string content, Encoding encoding)
        {
            var level = ErrorCorrectionLevel.M;
            var hints = new Dictionary<EncodeHintType, object> { { EncodeHintType.CHARACTER_SET, encoding.WebName } };
            var matrix = ZXing.QrCode.Internal.Encoder.encode(content, level, hints).Matrix;
            const int scale = Scale;
            var bmp = new Bitmap(matrix.Width * scale + 1, matrix.Height * scale + 1);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                for (int y = 0; y < matrix.Height; y++)
                    for (int x = 0; x < matrix.Width; x++)
                        if (matrix[x, y] == 1) g.FillRectangle(Brushes.Black, x * scale, y * scale, scale, scale);
            }
            return bmp;
        }
    }
}
