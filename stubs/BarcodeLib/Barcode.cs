// Replacement written for this project (BarcodeLib is not served): 1D barcodes drawn by ZXing.Net.
// TYPE.USD8 (Code 11, which ZXing does not write) is encoded here and drawn by ZXing's renderer.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ZXing;
using ZXing.Common;
using ZXing.OneD;
using ZXing.Rendering;

namespace BarcodeLib
{
    public enum TYPE { CODE128, USD8 }

    public enum SaveTypes { JPG, BMP, PNG, GIF, TIFF }

    public enum AlignmentPositions { CENTER, LEFT, RIGHT }

    public enum LabelPositions { TOPLEFT, TOPCENTER, TOPRIGHT, BOTTOMLEFT, BOTTOMCENTER, BOTTOMRIGHT }

    public class Barcode
    {
        Image encoded;

        public Color BackColor { get; set; } = Color.White;
        public Color ForeColor { get; set; } = Color.Black;
        public bool IncludeLabel { get; set; }
        public AlignmentPositions Alignment { get; set; } = AlignmentPositions.CENTER;
        public LabelPositions LabelPosition { get; set; } = LabelPositions.BOTTOMCENTER;
        public ImageFormat ImageFormat { get; set; } = ImageFormat.Jpeg;
        public System.Drawing.Font LabelFont { get; set; } = new System.Drawing.Font("Microsoft Sans Serif", 10, FontStyle.Bold);
        public int Width { get; set; } = 300;
        public int Height { get; set; } = 150;

        /// <summary>Draws the value as a barcode of the type, Width x Height, the value written under it when IncludeLabel.</summary>
        public Image Encode(TYPE type, string value)
        {
            var writer = new BarcodeWriter
            {
                Format = type == TYPE.USD8 ? BarcodeFormat.CODE_39 : BarcodeFormat.CODE_128,
                Options = new EncodingOptions { Width = Width, Height = Height, PureBarcode = !IncludeLabel, Margin = 0 },
                Renderer = new BitmapRenderer { Background = BackColor, Foreground = ForeColor, TextFont = LabelFont },
            };
            if (type == TYPE.USD8) writer.Encoder = new Code11Writer();
            encoded = writer.Write(value);
            return encoded;
        }

        /// <summary>The image made by the last Encode, in the given format.</summary>
        public byte[] GetImageData(SaveTypes savetype)
        {
            if (encoded == null) throw new InvalidOperationException("Encode first");
            var format = savetype == SaveTypes.JPG ? ImageFormat.Jpeg : savetype == SaveTypes.BMP ? ImageFormat.Bmp
                : savetype == SaveTypes.GIF ? ImageFormat.Gif : savetype == SaveTypes.TIFF ? ImageFormat.Tiff : ImageFormat.Png;
            using (var ms = new MemoryStream())
            {
                encoded.Save(ms, format);
                return ms.ToArray();
            }
        }
    }

    /// <summary>Code 11: digits and '-', one check digit C (two, C and K, from ten characters on), between start/stop marks.</summary>
    class Code11Writer : OneDimensionalCodeWriter
    {
        // bar, space, bar, space, bar; 1 = wide
        static readonly string[] Patterns = { "00001", "10001", "01001", "11000", "00101", "10100", "01100", "00011", "10010", "10000", "00100" };
        const string StartStop = "00110";

        protected override IList<BarcodeFormat> SupportedWriteFormats => new[] { BarcodeFormat.CODE_39 };

        static int Value(char c)
        {
            if (c == '-') return 10;
            if (c >= '0' && c <= '9') return c - '0';
            throw new ArgumentException("Code 11 holds digits and '-' only: " + c);
        }

        static int Check(List<int> values, int maxWeight)
        {
            int sum = 0, weight = 1;
            for (int i = values.Count - 1; i >= 0; i--)
            {
                sum += values[i] * weight;
                weight = weight == maxWeight ? 1 : weight + 1;
            }
            return sum % 11;
        }

        public override bool[] encode(string contents)
        {
            var values = new List<int>();
            foreach (var c in contents) values.Add(Value(c));
            values.Add(Check(values, 10));
            if (contents.Length >= 10) values.Add(Check(values, 9));
            var modules = new List<bool>();
            void Add(string p)
            {
                for (int i = 0; i < 5; i++)
                    for (int w = 0; w < (p[i] == '1' ? 2 : 1); w++) modules.Add(i % 2 == 0);
                modules.Add(false); // gap between characters
            }
            Add(StartStop);
            foreach (var v in values) Add(Patterns[v]);
            Add(StartStop);
            modules.RemoveAt(modules.Count - 1);
            return modules.ToArray();
        }
    }
}
