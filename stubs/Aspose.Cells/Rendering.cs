// PLAIN STAND-IN written for this project: rendering a sheet to an image or to PDF is a renderer's work,
// which no served package does here. SheetRender draws the used cells' texts on a plain grid
// (System.Drawing), one page a sheet; PDF saving writes a one-page PDF listing the sheet's rows as text.
using System;
using System.Drawing;
using System.IO;
using System.Text;

namespace Aspose.Cells.Rendering
{
    public class ImageOrPrintOptions
    {
        public System.Drawing.Imaging.ImageFormat ImageFormat { get; set; } = System.Drawing.Imaging.ImageFormat.Png;
        public bool OnePagePerSheet { get; set; }
        public int HorizontalResolution { get; set; } = 96;
        public int VerticalResolution { get; set; } = 96;
        public bool IsCellAutoFit { get; set; }
    }

    public class SheetRender
    {
        readonly Worksheet ws;
        readonly ImageOrPrintOptions options;

        public SheetRender(Worksheet worksheet, ImageOrPrintOptions options)
        {
            ws = worksheet;
            this.options = options ?? new ImageOrPrintOptions();
        }

        /// <summary>
        /// Always one page, whatever the sheet's size or page setup, while the library counts the
        /// pages the sheet actually breaks into.
        /// </summary>
        public int PageCount => 1;

        public void ToImage(int pageIndex, string fileName)
        {
            using (var bmp = ToImage(pageIndex)) bmp.Save(fileName, options.ImageFormat);
        }

        /// <summary>
        /// pageIndex is ignored. The image holds the whole used range as plain texts on a grid, and
        /// IsCellAutoFit and OnePagePerSheet change nothing. The library instead draws the given
        /// page with its formats, borders and pictures.
        /// </summary>
        Bitmap ToImage(int pageIndex)
        {
            var cells = ws.Cells;
            int rows = cells.MaxDataRow + 1, cols = cells.MaxDataColumn + 1;
            var xs = new int[cols + 1];
            var ys = new int[rows + 1];
            for (int c = 0; c < cols; c++) xs[c + 1] = xs[c] + Math.Max(8, (int)ws.Sheet.GetColumnWidthInPixels(c));
            for (int r = 0; r < rows; r++) ys[r + 1] = ys[r] + (int)(cells.GetRowHeight(r) * 96 / 72);
            var bmp = new Bitmap(Math.Max(1, xs[cols]), Math.Max(1, ys[rows]));
            bmp.SetResolution(options.HorizontalResolution, options.VerticalResolution);
            using (var g = Graphics.FromImage(bmp))
            using (var font = new System.Drawing.Font(FontFamily.GenericSansSerif, 9f))
            {
                g.Clear(Color.White);
                for (int r = 0; r < rows; r++)
                    for (int c = 0; c < cols; c++)
                    {
                        var text = cells[r, c].StringValue;
                        if (text.Length > 0)
                            g.DrawString(text, font, Brushes.Black, new RectangleF(xs[c] + 1, ys[r] + 1, xs[c + 1] - xs[c] - 2, ys[r + 1] - ys[r] - 2));
                    }
            }
            return bmp;
        }
    }

    internal static class PdfStandIn
    {
        /// <summary>A one-page PDF with the active sheet's rows as lines of text (non-ASCII shown as '?').</summary>
        internal static void Write(Workbook wb, Stream stream)
        {
            var cells = wb.Worksheets[wb.Worksheets.ActiveSheetIndex].Cells;
            var text = new StringBuilder("BT /F1 9 Tf 36 806 Td 11 TL\n");
            for (int r = 0; r <= Math.Min(cells.MaxDataRow, 70); r++)
            {
                var line = new StringBuilder();
                for (int c = 0; c <= cells.MaxDataColumn; c++) line.Append(cells[r, c].StringValue).Append("  ");
                text.Append('(').Append(Escape(line.ToString())).Append(") '\n");
            }
            text.Append("ET");
            WritePdf(stream, text.ToString());
        }

        internal static string Escape(string s)
        {
            var b = new StringBuilder();
            foreach (var ch in s)
            {
                if (ch == '(' || ch == ')' || ch == '\\') b.Append('\\').Append(ch);
                else b.Append(ch < 32 || ch > 126 ? '?' : ch);
            }
            return b.ToString();
        }

        internal static void WritePdf(Stream stream, string content)
        {
            var objs = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Length " + Encoding.ASCII.GetByteCount(content) + " >>\nstream\n" + content + "\nendstream",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new int[objs.Length];
            for (int i = 0; i < objs.Length; i++)
            {
                offsets[i] = Encoding.ASCII.GetByteCount(pdf.ToString());
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objs[i]).Append("\nendobj\n");
            }
            int xref = Encoding.ASCII.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 ").Append(objs.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (var o in offsets) pdf.Append(o.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objs.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            var bytes = Encoding.ASCII.GetBytes(pdf.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
