// Replacement written for this project (Aspose.Cells is not served): cell styles and fonts.
// A Style records what the caller changes over the style it was taken from; SetStyle hands it to NPOI
// as an ICellStyle (made once per distinct look and reused, as a workbook holds a limited number).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Aspose.Cells
{
    // HorizontalBorder / VerticalBorder: the lines between the cells of a range (Range.ApplyStyle)
    public enum BorderType { TopBorder, BottomBorder, LeftBorder, RightBorder, HorizontalBorder, VerticalBorder }

    // same order as NPOI's BorderStyle
    public enum CellBorderType { None, Thin, Medium, Dashed, Dotted, Thick, Double, Hair, MediumDashed, DashDot, MediumDashDot, DashDotDot, MediumDashDotDot, SlantedDashDot }

    public enum TextAlignmentType { General, Left, Center, Right, Top, Bottom, Justify, Fill, Distributed, CenterAcross }

    public enum BackgroundType { None, Solid, Gray50, Gray75, Gray25, Gray12, Gray6 }

    /// <summary>
    /// Only these two flags exist here, and TakeFrom acts on Borders alone. All, which in the
    /// library applies every setting, changes nothing in this stub.
    /// </summary>
    public class StyleFlag
    {
        public bool All { get; set; }
        public bool Borders { get; set; }
    }

    static class Colors
    {
        internal static bool IsSet(Color c) => !c.IsEmpty;

        internal static XSSFColor Xssf(Color c) => new XSSFColor(new[] { c.R, c.G, c.B });

        internal static short Indexed(IWorkbook wb, Color c)
        {
            if (wb is HSSFWorkbook h)
            {
                var found = h.GetCustomPalette().FindSimilarColor(c.R, c.G, c.B);
                if (found != null) return found.Indexed;
            }
            return IndexedColors.Black.Index;
        }
    }

    public class Border
    {
        internal CellBorderType? line;
        internal Color? color;

        public CellBorderType LineStyle { get => line ?? CellBorderType.None; set => line = value; }
        public Color Color { get => color ?? Color.Black; set => color = value; }
    }

    public class BorderCollection
    {
        internal readonly Dictionary<BorderType, Border> Items = new Dictionary<BorderType, Border>();
        internal BorderCollection()
        {
            foreach (BorderType t in Enum.GetValues(typeof(BorderType))) Items[t] = new Border();
        }
        public Border this[BorderType type] => Items[type];
    }

    /// <summary>
    /// Each getter here, and in Border and Font, reports only what was set on this object, or else
    /// a fixed default such as General, Bottom, None, black or Calibri 11. A library Style taken
    /// from a cell reports that cell's own values instead, so code that reads a style back sees
    /// other values in this stub.
    /// </summary>
    public class Style
    {
        readonly Workbook wb;
        readonly ICellStyle baseStyle;
        TextAlignmentType? hAlign, vAlign;
        bool? wrap;
        Color? foreground;
        BackgroundType? pattern;

        internal Style(Workbook wb) : this(wb, null) { }

        internal Style(Workbook wb, ICellStyle baseStyle)
        {
            this.wb = wb;
            this.baseStyle = baseStyle;
            Font = new Font(wb);
            Borders = new BorderCollection();
        }

        public Font Font { get; }
        public BorderCollection Borders { get; }

        public TextAlignmentType HorizontalAlignment
        {
            get => hAlign ?? TextAlignmentType.General;
            set => hAlign = value;
        }

        public TextAlignmentType VerticalAlignment
        {
            get => vAlign ?? TextAlignmentType.Bottom;
            set => vAlign = value;
        }

        public bool IsTextWrapped { get => wrap ?? false; set => wrap = value; }
        public Color ForegroundColor { get => foreground ?? Color.Empty; set => foreground = value; }
        public BackgroundType Pattern { get => pattern ?? BackgroundType.None; set => pattern = value; }

        public void SetBorder(BorderType borderEdge, CellBorderType lineStyle, Color color)
        {
            Borders[borderEdge].LineStyle = lineStyle;
            Borders[borderEdge].Color = color;
        }

        /// <summary>Takes the other style's settings that the flag names (the callers use Borders).</summary>
        internal void TakeFrom(Style o, StyleFlag f)
        {
            if (!f.Borders) return;
            foreach (var t in new[] { BorderType.TopBorder, BorderType.BottomBorder, BorderType.LeftBorder, BorderType.RightBorder })
            {
                if (!o.Borders[t].line.HasValue && !o.Borders[t].color.HasValue) continue;
                Borders[t].line = o.Borders[t].LineStyle;
                Borders[t].color = o.Borders[t].color;
            }
        }

        string Key()
        {
            var k = new StringBuilder("s").Append(baseStyle?.Index ?? 0);
            k.Append('|').Append(hAlign).Append('|').Append(vAlign).Append('|').Append(wrap)
             .Append('|').Append(foreground?.ToArgb()).Append('|').Append(pattern).Append('|').Append(Font.Key());
            foreach (var b in Borders.Items) k.Append('|').Append(b.Value.line).Append(',').Append(b.Value.color?.ToArgb());
            return k.ToString();
        }

        /// <summary>The NPOI style for this look (made once a workbook).</summary>
        internal ICellStyle Build()
        {
            var book = wb.Book;
            var key = Key();
            if (wb.StyleCache.TryGetValue(key, out var made)) return made;
            var st = book.CreateCellStyle();
            st.CloneStyleFrom(baseStyle ?? book.GetCellStyleAt(0));
            if (hAlign.HasValue) st.Alignment = ToH(hAlign.Value);
            if (vAlign.HasValue) st.VerticalAlignment = ToV(vAlign.Value);
            if (wrap.HasValue) st.WrapText = wrap.Value;
            // Every pattern but None becomes a solid fill, so Gray50, Gray25 and the other Gray
            // patterns lose their shading.
            if (pattern.HasValue) st.FillPattern = pattern.Value == BackgroundType.None ? FillPattern.NoFill : FillPattern.SolidForeground;
            if (foreground.HasValue && Colors.IsSet(foreground.Value))
            {
                // A foreground colour with no Pattern set still fills the cell solid. In the
                // library the colour shows only once Pattern is set to Solid.
                if (!pattern.HasValue) st.FillPattern = FillPattern.SolidForeground;
                if (st is XSSFCellStyle x) x.SetFillForegroundColor(Colors.Xssf(foreground.Value));
                else st.FillForegroundColor = Colors.Indexed(book, foreground.Value);
            }
            foreach (var pair in Borders.Items)
            {
                var b = pair.Value;
                if (b.line.HasValue)
                {
                    var line = (BorderStyle)(int)b.line.Value;
                    switch (pair.Key)
                    {
                        case BorderType.TopBorder: st.BorderTop = line; break;
                        case BorderType.BottomBorder: st.BorderBottom = line; break;
                        case BorderType.LeftBorder: st.BorderLeft = line; break;
                        case BorderType.RightBorder: st.BorderRight = line; break;
                    }
                }
                if (b.color.HasValue && Colors.IsSet(b.color.Value) && pair.Key != BorderType.HorizontalBorder && pair.Key != BorderType.VerticalBorder)
                {
                    var c = b.color.Value;
                    if (st is XSSFCellStyle x)
                    {
                        var side = pair.Key == BorderType.TopBorder ? NPOI.XSSF.UserModel.Extensions.BorderSide.TOP
                            : pair.Key == BorderType.BottomBorder ? NPOI.XSSF.UserModel.Extensions.BorderSide.BOTTOM
                            : pair.Key == BorderType.LeftBorder ? NPOI.XSSF.UserModel.Extensions.BorderSide.LEFT
                            : NPOI.XSSF.UserModel.Extensions.BorderSide.RIGHT;
                        x.SetBorderColor(side, Colors.Xssf(c));
                    }
                    else
                    {
                        short i = Colors.Indexed(book, c);
                        switch (pair.Key)
                        {
                            case BorderType.TopBorder: st.TopBorderColor = i; break;
                            case BorderType.BottomBorder: st.BottomBorderColor = i; break;
                            case BorderType.LeftBorder: st.LeftBorderColor = i; break;
                            case BorderType.RightBorder: st.RightBorderColor = i; break;
                        }
                    }
                }
            }
            if (Font.Changed) st.SetFont(book.GetFontAt(Font.Build(baseStyle?.GetFont(book))));
            wb.StyleCache[key] = st;
            return st;
        }

        static HorizontalAlignment ToH(TextAlignmentType t)
        {
            switch (t)
            {
                case TextAlignmentType.Left: return NPOI.SS.UserModel.HorizontalAlignment.Left;
                case TextAlignmentType.Center: return NPOI.SS.UserModel.HorizontalAlignment.Center;
                case TextAlignmentType.Right: return NPOI.SS.UserModel.HorizontalAlignment.Right;
                case TextAlignmentType.Justify: return NPOI.SS.UserModel.HorizontalAlignment.Justify;
                case TextAlignmentType.Fill: return NPOI.SS.UserModel.HorizontalAlignment.Fill;
                case TextAlignmentType.Distributed: return NPOI.SS.UserModel.HorizontalAlignment.Distributed;
                case TextAlignmentType.CenterAcross: return NPOI.SS.UserModel.HorizontalAlignment.CenterSelection;
                default: return NPOI.SS.UserModel.HorizontalAlignment.General;
            }
        }

        static NPOI.SS.UserModel.VerticalAlignment ToV(TextAlignmentType t)
        {
            switch (t)
            {
                case TextAlignmentType.Top: return NPOI.SS.UserModel.VerticalAlignment.Top;
                case TextAlignmentType.Center: return NPOI.SS.UserModel.VerticalAlignment.Center;
                case TextAlignmentType.Justify: return NPOI.SS.UserModel.VerticalAlignment.Justify;
                case TextAlignmentType.Distributed: return NPOI.SS.UserModel.VerticalAlignment.Distributed;
                default: return NPOI.SS.UserModel.VerticalAlignment.Bottom;
            }
        }
    }

    public class Font
    {
        readonly Workbook wb;
        internal string name;
        internal double? size;
        internal bool? bold;
        internal Color? color;
        internal Action<Font> OnChange;

        internal Font(Workbook wb)
        {
            this.wb = wb;
        }

        void Changed_() => OnChange?.Invoke(this);

        public string Name { get => name ?? "Calibri"; set { name = value; Changed_(); } }
        public double Size { get => size ?? 11; set { size = value; Changed_(); } }
        public bool IsBold { get => bold ?? false; set { bold = value; Changed_(); } }
        public Color Color { get => color ?? Color.Black; set { color = value; Changed_(); } }

        internal bool Changed => name != null || size.HasValue || bold.HasValue || color.HasValue;

        internal string Key() => name + "," + size + "," + bold + "," + color?.ToArgb();

        /// <summary>An NPOI font: the given font with the changes made here; returns its index.</summary>
        internal short Build(IFont from)
        {
            var book = wb.Book;
            var key = "f" + (from?.Index ?? -1) + "|" + Key();
            if (wb.FontCache.TryGetValue(key, out var made)) return made;
            var f = book.CreateFont();
            if (from != null)
            {
                f.FontName = from.FontName;
                f.FontHeight = from.FontHeight;
                f.IsBold = from.IsBold;
                f.IsItalic = from.IsItalic;
                f.IsStrikeout = from.IsStrikeout;
                f.Underline = from.Underline;
                f.Color = from.Color;
                f.Charset = from.Charset;
                if (f is XSSFFont xf && from is XSSFFont xfrom && xfrom.GetXSSFColor() != null) xf.SetColor(xfrom.GetXSSFColor());
            }
            if (name != null) f.FontName = name;
            if (size.HasValue) f.FontHeightInPoints = size.Value;
            if (bold.HasValue) f.IsBold = bold.Value;
            if (color.HasValue && Colors.IsSet(color.Value))
            {
                if (f is XSSFFont xf) xf.SetColor(Colors.Xssf(color.Value));
                else f.Color = Colors.Indexed(book, color.Value);
            }
            wb.FontCache[key] = f.Index;
            return f.Index;
        }
    }
}
