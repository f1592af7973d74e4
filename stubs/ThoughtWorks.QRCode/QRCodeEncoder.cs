// Replacement written for this project (ThoughtWorks.QRCode is not served): QR codes encoded by
// ZXing.Net and drawn module by module (QRCodeScale pixels a module, no quiet zone).
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using ZXing;
using ZXing.QrCode.Internal;

namespace ThoughtWorks.QRCode.Codec
{
    public class QRCodeEncoder
    {
        public enum ERROR_CORRECTION { L, M, Q, H }

        public int QRCodeScale { get; set; } = 4;
        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; } = ERROR_CORRECTION.M;
        public Color QRCodeBackgroundColor { get; set; } = Color.White;
        public Color QRCodeForegroundColor { get; set; } = Color.Black;

        public Bitmap Encode(string content) => Encode(content, Encoding.UTF8);

        public Bitmap Encode(string content, Encoding encoding)
        {
            var level = QRCodeErrorCorrect == ERROR_CORRECTION.L ? ErrorCorrectionLevel.L : QRCodeErrorCorrect == ERROR_CORRECTION.Q ? ErrorCorrectionLevel.Q
                : QRCodeErrorCorrect == ERROR_CORRECTION.H ? ErrorCorrectionLevel.H : ErrorCorrectionLevel.M;
            var hints = new Dictionary<EncodeHintType, object> { { EncodeHintType.CHARACTER_SET, encoding.WebName } };
            var matrix = ZXing.QrCode.Internal.Encoder.encode(content, level, hints).Matrix;
            int scale = QRCodeScale < 1 ? 1 : QRCodeScale;
            var bmp = new Bitmap(matrix.Width * scale + 1, matrix.Height * scale + 1);
            using (var g = Graphics.FromImage(bmp))
            using (var fore = new SolidBrush(QRCodeForegroundColor))
            {
                g.Clear(QRCodeBackgroundColor);
                for (int y = 0; y < matrix.Height; y++)
                    for (int x = 0; x < matrix.Width; x++)
                        if (matrix[x, y] == 1) g.FillRectangle(fore, x * scale, y * scale, scale, scale);
            }
            return bmp;
        }
    }
}
