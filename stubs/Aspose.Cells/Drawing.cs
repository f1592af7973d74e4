// Replacement written for this project (Aspose.Cells is not served): pictures on a sheet, handing on to
// NPOI's drawing (anchored pictures: place, size, border, hidden). Sizes are in pixels (96 dpi).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Aspose.Cells.Rendering;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Aspose.Cells.Drawing
{
    /// <summary>
    /// Puts pictures and text shapes on a sheet through NPOI drawings, keeping each picture's place
    /// as a cell, an offset and a size in pixels, and rewriting its anchor after every change.
    /// Shapes are read only from .xlsx drawings, so an .xls sheet shows no shapes here, unlike
    /// Aspose.Cells, which reads them from both formats.
    /// </summary>
    public enum PlacementType { MoveAndSize, Move, FreeFloating }

    public class Picture
    {
        readonly Worksheet ws;
        internal IPicture Native;
        internal int row, col;
        internal double offX, offY, width, height; // pixels

        internal Picture(Worksheet ws, IPicture native)
        {
            this.ws = ws;
            Native = native;
            var a = native.ClientAnchor;
            row = a.Row1;
            col = a.Col1;
            offX = ToPxX(a.Dx1, col);
            offY = ToPxY(a.Dy1, row);
            width = Span(true, a.Col1, offX, a.Col2, ToPxX(a.Dx2, a.Col2));
            height = Span(false, a.Row1, offY, a.Row2, ToPxY(a.Dy2, a.Row2));
            if (width <= 0 || height <= 0)
            {
                var size = OriginalSize();
                width = size.Width;
                height = size.Height;
            }
        }

        bool Xssf => ws.Book.IsXlsx;
        ISheet Sheet => ws.Sheet;

        double ColPx(int c) => Sheet.GetColumnWidthInPixels(c);
        double RowPx(int r) => (Sheet.GetRow(r)?.HeightInPoints ?? Sheet.DefaultRowHeightInPoints) * 96 / 72;
        double ToPxX(int d, int c) => Xssf ? d / 9525.0 : d / 1024.0 * ColPx(c);
        double ToPxY(int d, int r) => Xssf ? d / 9525.0 : d / 256.0 * RowPx(r);
        int FromPxX(double px, int c) => Xssf ? (int)Math.Round(px * 9525) : (int)Math.Min(1023, Math.Round(px / Math.Max(1, ColPx(c)) * 1024));
        int FromPxY(double px, int r) => Xssf ? (int)Math.Round(px * 9525) : (int)Math.Min(255, Math.Round(px / Math.Max(1, RowPx(r)) * 256));

        double Span(bool cols, int from, double fromOff, int to, double toOff)
        {
            double px = -fromOff + toOff;
            for (int i = from; i < to; i++) px += cols ? ColPx(i) : RowPx(i);
            return px;
        }

        // (cell, offset) at a pixel distance from the start of a cell
        void Walk(bool cols, int start, double px, out int cell, out double off)
        {
            cell = start;
            while (px < 0 && cell > 0) { cell--; px += cols ? ColPx(cell) : RowPx(cell); }
            if (px < 0) px = 0;
            double size;
            while (px >= (size = cols ? ColPx(cell) : RowPx(cell)) && size > 0) { px -= size; cell++; }
            off = px;
        }

        void Place()
        {
            Walk(true, col, offX, out int c1, out double x1);
            Walk(false, row, offY, out int r1, out double y1);
            Walk(true, c1, x1 + width, out int c2, out double x2);
            Walk(false, r1, y1 + height, out int r2, out double y2);
            var a = Native.ClientAnchor;
            a.Col1 = c1; a.Dx1 = FromPxX(x1, c1);
            a.Row1 = r1; a.Dy1 = FromPxY(y1, r1);
            a.Col2 = c2; a.Dx2 = FromPxX(x2, c2);
            a.Row2 = r2; a.Dy2 = FromPxY(y2, r2);
        }

        internal void ShiftRows(int at, int by)
        {
            if (row < at) return;
            row = Math.Max(0, row + by);
            Place();
        }

        Size OriginalSize()
        {
            try
            {
                using (var img = Image.FromStream(new MemoryStream(Data))) return img.Size;
            }
            catch (Exception) { return new Size(64, 64); }
        }

        /// <summary>The image's bytes; setting them shows another image in the same place.</summary>
        public byte[] Data
        {
            get => Native.PictureData.Data;
            set
            {
                // a new picture in the same place (the old image may be shared with copies of the sheet)
                var place = new Picture(ws, Native) { offX = offX, offY = offY, width = width, height = height, row = row, col = col };
                ws.Pictures.Detach(Native);
                Native = ws.Pictures.Create(value);
                CopyPlaceFrom(place);
                Border();
            }
        }
        public int LowerRightRow
        {
            get => Native.ClientAnchor.Row2;
            set { height = Math.Max(1, Span(false, row, offY, value, 0)); Place(); }
        }
        public int LowerRightColumn
        {
            get => Native.ClientAnchor.Col2;
            set { width = Math.Max(1, Span(true, col, offX, value, 0)); Place(); }
        }
        public int Width { get => (int)Math.Round(width); set { width = value; Place(); } }
        public int Height { get => (int)Math.Round(height); set { height = value; Place(); } }
        public int OriginalWidth => OriginalSize().Width;
        public int OriginalHeight => OriginalSize().Height;

        /// <summary>Offset from the upper-left cell, in centimetres.</summary>
        public double LeftCM { get => offX * 2.54 / 96; set { offX = value / 2.54 * 96; Place(); } }
        public double TopCM { get => offY * 2.54 / 96; set { offY = value / 2.54 * 96; Place(); } }

        public PlacementType Placement
        {
            get
            {
                var t = Native.ClientAnchor.AnchorType;
                return t == AnchorType.MoveAndResize ? PlacementType.MoveAndSize : t == AnchorType.MoveDontResize ? PlacementType.Move : PlacementType.FreeFloating;
            }
            set
            {
                Native.ClientAnchor.AnchorType = value == PlacementType.MoveAndSize ? AnchorType.MoveAndResize
                    : value == PlacementType.Move ? AnchorType.MoveDontResize : AnchorType.DontMoveAndResize;
            }
        }

        double borderWeight;
        Color borderColor = Color.Empty;

        /// <summary>Border line width in points.</summary>
        public double BorderWeight
        {
            get => borderWeight;
            set { borderWeight = value; Border(); }
        }

        public Color BorderLineColor
        {
            get => borderColor;
            set { borderColor = value; Border(); }
        }

        void Border()
        {
            if (Native is XSSFPicture x)
            {
                if (!borderColor.IsEmpty) x.SetLineStyleColor(borderColor.R, borderColor.G, borderColor.B);
                var sp = x.GetCTPicture().spPr;
                var ln = sp.IsSetLn() ? sp.ln : sp.AddNewLn();
                ln.w = (int)(borderWeight * 12700);
                ln.wSpecified = true;
            }
            else if (Native is HSSFPicture h)
            {
                h.LineWidth = (int)(borderWeight * 12700);
                if (!borderColor.IsEmpty) h.SetLineStyleColor(borderColor.R, borderColor.G, borderColor.B);
            }
        }

        public bool IsHidden
        {
            // For an .xls picture this stub always reads false and ignores the value set, unlike
            // Aspose.Cells, which keeps the hidden flag in both formats.
            get => Native is XSSFPicture x && x.GetCTPicture().nvPicPr.cNvPr.hidden;
            set
            {
                if (Native is XSSFPicture x) x.GetCTPicture().nvPicPr.cNvPr.hidden = value;
            }
        }

        public System.Drawing.Imaging.ImageFormat ImageFormat
        {
            get
            {
                switch (Native.PictureData.PictureType)
                {
                    case PictureType.JPEG: return System.Drawing.Imaging.ImageFormat.Jpeg;
                    case PictureType.GIF: return System.Drawing.Imaging.ImageFormat.Gif;
                    case PictureType.BMP: case PictureType.DIB: return System.Drawing.Imaging.ImageFormat.Bmp;
                    case PictureType.EMF: return System.Drawing.Imaging.ImageFormat.Emf;
                    case PictureType.WMF: return System.Drawing.Imaging.ImageFormat.Wmf;
                    default: return System.Drawing.Imaging.ImageFormat.Png;
                }
            }
        }

        /// <summary>Writes the picture, at its shown size, as an image in the options' format.</summary>
        public void ToImage(Stream stream, ImageOrPrintOptions options)
        {
            using (var src = Image.FromStream(new MemoryStream(Data)))
            using (var bmp = new Bitmap(Math.Max(1, Width), Math.Max(1, Height)))
            {
                using (var g = Graphics.FromImage(bmp)) g.DrawImage(src, 0, 0, bmp.Width, bmp.Height);
                bmp.Save(stream, options?.ImageFormat ?? ImageFormat);
            }
            stream.Position = 0;
        }

        internal void CopyPlaceFrom(Picture p)
        {
            offX = p.offX; offY = p.offY; width = p.width; height = p.height;
            Place();
            Placement = p.Placement;
            if (p.borderWeight > 0) BorderWeight = p.borderWeight;
            if (!p.borderColor.IsEmpty) BorderLineColor = p.borderColor;
            IsHidden = p.IsHidden;
        }

        internal void Init(int r, int c)
        {
            row = r; col = c; offX = 0; offY = 0;
            var size = OriginalSize();
            width = size.Width;
            height = size.Height;
            Place();
        }
    }

    public class PictureCollection : IEnumerable<Picture>
    {
        readonly Worksheet ws;
        List<Picture> list;

        internal PictureCollection(Worksheet ws) { this.ws = ws; }

        IDrawing Patriarch => ws.Sheet.DrawingPatriarch ?? ws.Sheet.CreateDrawingPatriarch();

        internal List<Picture> All
        {
            get
            {
                if (list != null) return list;
                list = new List<Picture>();
                var d = ws.Sheet.DrawingPatriarch;
                if (d is XSSFDrawing x)
                {
                    foreach (var s in x.GetShapes()) if (s is XSSFPicture p) list.Add(new Picture(ws, p));
                }
                else if (d is HSSFPatriarch h)
                {
                    foreach (var s in h.Children) if (s is HSSFPicture p) list.Add(new Picture(ws, p));
                }
                return list;
            }
        }

        public int Count => All.Count;
        public Picture this[int index] => All[index];

        /// <summary>Adds a picture at a cell, at its own size; returns its index.</summary>
        public int Add(int upperLeftRow, int upperLeftColumn, Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            return Add(upperLeftRow, upperLeftColumn, ms.ToArray());
        }

        public int Add(int upperLeftRow, int upperLeftColumn, string fileName)
            => Add(upperLeftRow, upperLeftColumn, File.ReadAllBytes(fileName));

        int Add(int row, int col, byte[] data)
        {
            var all = All;
            var p = new Picture(ws, Create(data));
            p.Init(row, col);
            all.Add(p);
            return all.Count - 1;
        }

        public void RemoveAt(int index)
        {
            Detach(All[index].Native);
            All.RemoveAt(index);
        }

        internal void Detach(IPicture native)
        {
            if (native is XSSFPicture xp)
            {
                var ct = ((XSSFDrawing)xp.GetDrawing()).GetCTDrawing();
                ct.CellAnchors.RemoveAll(a => a is NPOI.OpenXmlFormats.Dml.Spreadsheet.CT_TwoCellAnchor t && t.picture == xp.GetCTPicture()
                    || a is NPOI.OpenXmlFormats.Dml.Spreadsheet.CT_OneCellAnchor o && o.picture == xp.GetCTPicture());
            }
            else if (native is HSSFPicture hp && ws.Sheet.DrawingPatriarch is HSSFPatriarch h)
                h.RemoveShape(hp);
        }

        internal IPicture Create(byte[] data)
        {
            var book = ws.Book.Book;
            int idx = book.AddPicture(data, TypeOf(data));
            var anchor = book.GetCreationHelper().CreateClientAnchor();
            anchor.Col2 = 1; anchor.Row2 = 1;
            return Patriarch.CreatePicture(anchor, idx);
        }


        /// <summary>
        /// Only the JPEG, GIF and BMP checks below are made, and any other bytes are stored as PNG,
        /// whereas Aspose.Cells also recognises other picture formats, such as EMF and WMF.
        /// </summary>
        internal static PictureType TypeOf(byte[] d)
        {
            if (d.Length > 3 && d[0] == 0xFF && d[1] == 0xD8) return PictureType.JPEG;
            if (d.Length > 3 && d[0] == 'G' && d[1] == 'I' && d[2] == 'F') return PictureType.GIF;
            if (d.Length > 2 && d[0] == 'B' && d[1] == 'M') return PictureType.BMP;
            return PictureType.PNG;
        }

        internal void ShiftRows(int at, int by)
        {
            if (list == null && ws.Sheet.DrawingPatriarch == null) return;
            foreach (var p in All) p.ShiftRows(at, by);
        }

        public IEnumerator<Picture> GetEnumerator() => All.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A drawn shape of a template (a text box): its name, text, font and wrapping.</summary>
    public class Shape
    {
        internal readonly XSSFSimpleShape Native;
        internal Shape(XSSFSimpleShape native)
        {
            Native = native;
            Font = new ShapeFont(this);
            TextFrame = new TextFrame(this);
        }

        public string Name => Native.Name;
        public ShapeFont Font { get; }
        public TextFrame TextFrame { get; }

        public string Text
        {
            get => Native.Text;
            set
            {
                Native.SetText(value ?? "");
                Font.Apply();
            }
        }

        public bool IsTextWrapped { get => Native.WordWrap; set => Native.WordWrap = value; }

        /// <summary>Width in pixels; setting it moves the right edge.</summary>
        public int Width
        {
            get
            {
                var a = Native.GetAnchor() as XSSFClientAnchor;
                // An anchor that is not an .xlsx client anchor gives a width of 0 and makes the
                // setter do nothing in this stub.
                if (a == null) return 0;
                double px = (a.Dx2 - a.Dx1) / 9525.0;
                for (int c = a.Col1; c < a.Col2; c++) px += Sheet.GetColumnWidthInPixels(c);
                return (int)px;
            }
            set
            {
                var a = Native.GetAnchor() as XSSFClientAnchor;
                if (a == null) return;
                double px = a.Dx1 / 9525.0 + value;
                int c = a.Col1;
                while (px >= Sheet.GetColumnWidthInPixels(c)) px -= Sheet.GetColumnWidthInPixels(c++);
                a.Col2 = c;
                a.Dx2 = (int)(px * 9525);
            }
        }

        NPOI.SS.UserModel.ISheet Sheet => (NPOI.SS.UserModel.ISheet)Native.GetDrawing().GetParent();
    }

    /// <summary>The font of a shape's text (all its runs).</summary>
    public class ShapeFont
    {
        readonly Shape shape;
        double? size;
        bool? bold;
        internal ShapeFont(Shape shape) { this.shape = shape; }

        /// <summary>
        /// Until a size or bold value is set, this stub returns a fixed 11 and false without
        /// reading the shape's text, unlike Aspose.Cells, which reports the font the text really
        /// has.
        /// </summary>
        public double Size { get => size ?? 11; set { size = value; Apply(); } }
        public bool IsBold { get => bold ?? false; set { bold = value; Apply(); } }

        internal void Apply()
        {
            foreach (var p in shape.Native.TextParagraphs)
                foreach (var r in p.TextRuns)
                {
                    if (size.HasValue) r.FontSize = size.Value;
                    if (bold.HasValue) r.IsBold = bold.Value;
                }
        }
    }

    public class TextFrame
    {
        readonly Shape shape;
        internal TextFrame(Shape shape) { this.shape = shape; }

        public bool AutoSize
        {
            get => shape.Native.TextAutofit == NPOI.XSSF.UserModel.TextAutofit.SHAPE;
            set => shape.Native.TextAutofit = value ? NPOI.XSSF.UserModel.TextAutofit.SHAPE : NPOI.XSSF.UserModel.TextAutofit.NONE;
        }
    }

    public class ShapeCollection : CollectionBase<Shape>
    {
        internal ShapeCollection(Worksheet ws)
        {
            if (ws.Sheet.DrawingPatriarch is XSSFDrawing d)
                foreach (var s in d.GetShapes())
                    if (s is XSSFSimpleShape simple) InnerList.Add(new Shape(simple));
        }
    }
}

namespace Aspose.Cells
{
    public class CollectionBase<T> : IEnumerable<T>
    {
        protected readonly List<T> InnerList = new List<T>();
        public int Count => InnerList.Count;
        public T this[int index] => InnerList[index];
        public IEnumerator<T> GetEnumerator() => InnerList.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
