// Replacement written for this project (Aspose.Cells is not served): one cell, its value and style,
// handing on to NPOI's ICell.
using System;
using System.Globalization;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Aspose.Cells
{
    public class Cell
    {
        readonly Cells cells;

        internal Cell(Cells cells, int row, int column)
        {
            this.cells = cells;
            Row = row;
            Column = column;
        }

        public int Row { get; }
        public int Column { get; }
        internal Worksheet Worksheet => cells.Ws;

        internal ICell Native(bool create)
        {
            var row = cells.Row(Row, create);
            if (row == null) return null;
            var cell = row.GetCell(Column);
            if (cell == null && create)
            {
                cell = row.CreateCell(Column);
                // a new cell takes its row's or column's style, as a sheet shows it
                var st = row.RowStyle ?? cells.Sheet.GetColumnStyle(Column);
                if (st != null) cell.CellStyle = st;
            }
            return cell;
        }

        /// <summary>Puts a value: text as text, numbers as numbers, dates as dates, bools as bools, null/DBNull as blank.</summary>
        public void PutValue(object value)
        {
            var c = Native(true);
            switch (value)
            {
                case null:
                case DBNull _:
                    c.SetBlank();
                    break;
                case string s:
                    c.SetCellValue(s);
                    break;
                case bool b:
                    c.SetCellValue(b);
                    break;
                case DateTime d:
                    c.SetCellValue(d);
                    if (!DateUtil.IsCellDateFormatted(c))
                    {
                        var key = "date:" + c.CellStyle.Index;
                        if (!cells.Ws.Book.StyleCache.TryGetValue(key, out var st))
                        {
                            st = cells.Ws.Book.Book.CreateCellStyle();
                            st.CloneStyleFrom(c.CellStyle);
                            st.DataFormat = cells.Ws.Book.Book.CreateDataFormat().GetFormat(
                                d.TimeOfDay == TimeSpan.Zero ? "yyyy/m/d" : "yyyy/m/d h:mm:ss");
                            cells.Ws.Book.StyleCache[key] = st;
                        }
                        c.CellStyle = st;
                    }
                    break;
                case byte _: case sbyte _: case short _: case ushort _: case int _: case uint _:
                case long _: case ulong _: case float _: case double _: case decimal _:
                    c.SetCellValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    break;
                default:
                    c.SetCellValue(value.ToString());
                    break;
            }
        }

        /// <summary>The value: string, double, bool, DateTime (date-formatted numbers) or null.</summary>
        public object Value
        {
            get
            {
                var c = Native(false);
                if (c == null) return null;
                var type = c.CellType == CellType.Formula ? c.CachedFormulaResultType : c.CellType;
                switch (type)
                {
                    case CellType.String:
                        var s = c.StringCellValue;
                        return s.Length == 0 ? null : s;
                    case CellType.Numeric:
                        if (DateUtil.IsCellDateFormatted(c)) return c.DateCellValue;
                        return c.NumericCellValue;
                    case CellType.Boolean: return c.BooleanCellValue;
                    case CellType.Error: return FormulaError.ForInt(c.ErrorCellValue).String;
                    default: return null;
                }
            }
            set => PutValue(value);
        }

        /// <summary>The value as the sheet shows it.</summary>
        public string StringValue
        {
            get
            {
                var c = Native(false);
                if (c == null) return "";
                // For a formula cell this stub gives the cached result as plain text, with a
                // double in invariant form that ignores the cell's number format. Aspose.Cells'
                // StringValue shows the result formatted.
                if (c.CellType == CellType.Formula)
                {
                    var v = Value;
                    return v is double dv ? dv.ToString(CultureInfo.InvariantCulture) : v?.ToString() ?? "";
                }
                return new DataFormatter(CultureInfo.InvariantCulture).FormatCellValue(c);
            }
        }

        public string Formula
        {
            get
            {
                var c = Native(false);
                return c != null && c.CellType == CellType.Formula ? "=" + c.CellFormula : null;
            }
            set => Native(true).SetCellFormula(value == null ? null : value.TrimStart('='));
        }

        /// <summary>A copy of the cell's style; change it and hand it to SetStyle.</summary>
        public Style GetStyle() => new Style(cells.Ws.Book, Native(false)?.CellStyle);

        public void SetStyle(Style style) => Native(true).CellStyle = style.Build();

        /// <summary>Characters from a position of a text cell, whose font can be set apart.</summary>
        public FontSetting Characters(int startIndex, int length) => new FontSetting(this, startIndex, length);

        internal void ApplyRichFont(int start, int length, Font font)
        {
            var c = Native(true);
            var text = c.CellType == CellType.String ? c.RichStringCellValue : cells.Ws.Book.Book.GetCreationHelper().CreateRichTextString(StringValue);
            var rich = cells.Ws.Book.Book.GetCreationHelper().CreateRichTextString(text.String);
            // keep the runs set before, then lay the new font over its characters
            for (int i = 0; i < text.NumFormattingRuns; i++)
            {
                int from = text.GetIndexOfFormattingRun(i);
                int to = i + 1 < text.NumFormattingRuns ? text.GetIndexOfFormattingRun(i + 1) : text.Length;
                short idx = RunFont(text, i);
                if (idx >= 0 && to > from) rich.ApplyFont(from, to, idx);
            }
            int end = Math.Min(text.Length, start + length);
            if (end > start) rich.ApplyFont(start, end, font.Build(c.CellStyle.GetFont(cells.Ws.Book.Book)));
            c.SetCellValue(rich);
        }

        static short RunFont(IRichTextString text, int run)
        {
            if (text is NPOI.XSSF.UserModel.XSSFRichTextString x) return x.GetFontOfFormattingRun(run)?.Index ?? (short)-1;
            if (text is NPOI.HSSF.UserModel.HSSFRichTextString h) return h.GetFontOfFormattingRun(run);
            return -1;
        }

        public override string ToString() => StringValue;
    }

    /// <summary>Part of a cell's text and its font: setting the font's members formats those characters.</summary>
    public class FontSetting
    {
        internal FontSetting(Cell cell, int start, int length)
        {
            Font = new Font(cell.Worksheet.Book) { OnChange = f => cell.ApplyRichFont(start, length, f) };
        }

        public Font Font { get; }
    }
}
