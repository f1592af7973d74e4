// Replacement written for this project (Aspose.Cells is not served): the cell grid of a sheet,
// handing on to NPOI (values, rows, merges, widths, heights, DataTable import and export).
using System;
using System.Collections.Generic;
using System.Data;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Aspose.Cells
{
    /// <summary>
    /// Keeps a sheet's cell grid in an NPOI sheet and makes Cell and Range objects over it on
    /// demand. Inserting or deleting rows also moves the sheet's merges and pictures. Column widths
    /// over 255 characters are cut to 255 in this stub, where Aspose.Cells rejects them.
    /// </summary>
    public class Cells
    {
        internal readonly Worksheet Ws;
        internal ISheet Sheet => Ws.Sheet;

        internal Cells(Worksheet ws)
        {
            Ws = ws;
        }

        public Cell this[int row, int column] => new Cell(this, row, column);

        public Cell this[string cellName]
        {
            get
            {
                var at = new CellReference(cellName);
                return new Cell(this, at.Row, at.Col);
            }
        }

        internal IRow Row(int r, bool create)
        {
            var row = Sheet.GetRow(r);
            if (row == null && create) row = Sheet.CreateRow(r);
            return row;
        }

        /// <summary>Index of the last row that holds a value (-1 when none).</summary>
        public int MaxDataRow
        {
            get
            {
                for (int r = Sheet.LastRowNum; r >= 0; r--)
                {
                    var row = Sheet.GetRow(r);
                    if (row == null) continue;
                    foreach (var c in row.Cells)
                        if (c.CellType != CellType.Blank && !(c.CellType == CellType.String && c.StringCellValue.Length == 0)) return r;
                }
                return -1;
            }
        }

        /// <summary>Index of the last column that holds a value (-1 when none).</summary>
        public int MaxDataColumn
        {
            get
            {
                int max = -1;
                for (int r = 0; r <= Sheet.LastRowNum; r++)
                {
                    var row = Sheet.GetRow(r);
                    if (row == null) continue;
                    foreach (var c in row.Cells)
                        if (c.CellType != CellType.Blank && c.ColumnIndex > max) max = c.ColumnIndex;
                }
                return max;
            }
        }

        /// <summary>Index of the last row that exists, value or not (-1 when none).</summary>
        public int MaxRow => Sheet.PhysicalNumberOfRows == 0 ? -1 : Sheet.LastRowNum;

        public int MaxColumn
        {
            get
            {
                int max = -1;
                for (int r = 0; r <= Sheet.LastRowNum; r++)
                {
                    var row = Sheet.GetRow(r);
                    if (row != null && row.LastCellNum - 1 > max) max = row.LastCellNum - 1;
                }
                return max;
            }
        }

        public int ImportDataTable(DataTable dataTable, bool isFieldNameShown, string startCell)
        {
            var at = new CellReference(startCell);
            return ImportDataTable(dataTable, isFieldNameShown, at.Row, at.Col);
        }

        /// <summary>Inserts rows at a cell and writes the table's rows (and its column names first when asked) there,
        /// what stood from that row on moving down under them; returns the rows written.</summary>
        public int ImportDataTable(DataTable dataTable, bool isFieldNameShown, int firstRow, int firstColumn)
        {
            int r = firstRow;
            int total = dataTable.Rows.Count + (isFieldNameShown ? 1 : 0);
            InsertRows(firstRow, total);
            if (isFieldNameShown)
            {
                for (int c = 0; c < dataTable.Columns.Count; c++) this[r, firstColumn + c].PutValue(dataTable.Columns[c].ColumnName);
                r++;
            }
            foreach (DataRow dr in dataTable.Rows)
            {
                for (int c = 0; c < dataTable.Columns.Count; c++) this[r, firstColumn + c].PutValue(dr[c]);
                r++;
            }
            return total;
        }

        /// <summary>Reads a block of cells into a DataTable (first row as column names when the options ask).</summary>
        public DataTable ExportDataTable(int firstRow, int firstColumn, int totalRows, int totalColumns, ExportTableOptions options)
        {
            options = options ?? new ExportTableOptions();
            var table = new DataTable();
            int r = firstRow;
            for (int c = 0; c < totalColumns; c++)
            {
                string name = options.ExportColumnName ? this[firstRow, firstColumn + c].StringValue : "";
                if (name.Length == 0) name = "Column" + (c + 1);
                string unique = name;
                for (int k = 1; table.Columns.Contains(unique); k++) unique = name + k;
                table.Columns.Add(unique, options.ExportAsString ? typeof(string) : typeof(object));
            }
            if (options.ExportColumnName) r++;
            for (; r < firstRow + totalRows; r++)
            {
                var dr = table.NewRow();
                for (int c = 0; c < totalColumns; c++)
                {
                    var cell = this[r, firstColumn + c];
                    object v = options.ExportAsString ? cell.StringValue : cell.Value;
                    if (v is string s && s.Length == 0 && !options.ExportAsString) v = null;
                    dr[c] = v ?? (options.ExportAsString ? (object)"" : DBNull.Value);
                }
                table.Rows.Add(dr);
            }
            return table;
        }

        /// <summary>Merges totalRows x totalColumns cells from (firstRow, firstColumn).</summary>
        public void Merge(int firstRow, int firstColumn, int totalRows, int totalColumns)
        {
            if (totalRows < 1 || totalColumns < 1 || (totalRows == 1 && totalColumns == 1)) return;
            var area = new CellRangeAddress(firstRow, firstRow + totalRows - 1, firstColumn, firstColumn + totalColumns - 1);
            for (int i = Sheet.NumMergedRegions - 1; i >= 0; i--)
                if (Sheet.GetMergedRegion(i).Intersects(area)) Sheet.RemoveMergedRegion(i);
            Sheet.AddMergedRegion(area);
        }

        public void DeleteRow(int rowIndex) => DeleteRows(rowIndex, 1);

        /// <summary>Deletes rows and moves the rows below up.</summary>
        public void DeleteRows(int rowIndex, int totalRows)
        {
            if (totalRows < 1) return;
            int last = rowIndex + totalRows - 1;
            for (int i = Sheet.NumMergedRegions - 1; i >= 0; i--)
            {
                var m = Sheet.GetMergedRegion(i);
                if (m.FirstRow >= rowIndex && m.LastRow <= last) Sheet.RemoveMergedRegion(i);
            }
            for (int r = rowIndex; r <= last; r++)
            {
                var row = Sheet.GetRow(r);
                if (row != null) Sheet.RemoveRow(row);
            }
            if (last < Sheet.LastRowNum) Sheet.ShiftRows(last + 1, Sheet.LastRowNum, -totalRows, true, false);
            Ws.Pictures.ShiftRows(rowIndex, -totalRows);
        }

        public void InsertRow(int rowIndex) => InsertRows(rowIndex, 1);

        /// <summary>Inserts empty rows and moves the rows from rowIndex down, merges with them (a merge across rowIndex grows).</summary>
        public void InsertRows(int rowIndex, int totalRows)
        {
            if (totalRows < 1) return;
            // NPOI's ShiftRows drops the merges it moves: they are taken out and put back moved
            var merges = new List<CellRangeAddress>();
            for (int i = Sheet.NumMergedRegions - 1; i >= 0; i--)
            {
                var m = Sheet.GetMergedRegion(i);
                if (m.LastRow < rowIndex) continue;
                merges.Add(new CellRangeAddress(m.FirstRow < rowIndex ? m.FirstRow : m.FirstRow + totalRows, m.LastRow + totalRows, m.FirstColumn, m.LastColumn));
                Sheet.RemoveMergedRegion(i);
            }
            if (rowIndex <= Sheet.LastRowNum && Sheet.PhysicalNumberOfRows > 0)
                Sheet.ShiftRows(rowIndex, Sheet.LastRowNum, totalRows, true, false);
            foreach (var m in merges) Sheet.AddMergedRegion(m);
            Ws.Pictures.ShiftRows(rowIndex, totalRows);
        }

        /// <summary>Copies a row (values, formulas, styles, height, merges on that row) over another one.</summary>
        public void CopyRow(Cells sourceCells, int sourceRowIndex, int destinationRowIndex)
            => CopyRowFrom(sourceCells.Ws, sourceRowIndex, destinationRowIndex);

        internal void CopyRowFrom(Worksheet source, int srcIndex, int destIndex)
        {
            var src = source.Sheet.GetRow(srcIndex);
            var dest = Row(destIndex, true);
            for (int c = dest.LastCellNum - 1; c >= 0; c--)
            {
                var old = dest.GetCell(c);
                if (old != null) dest.RemoveCell(old);
            }
            if (src == null) return;
            dest.Height = src.Height;
            bool sameBook = source.Book == Ws.Book;
            foreach (var sc in src.Cells)
            {
                var dc = dest.CreateCell(sc.ColumnIndex);
                if (sc.CellStyle != null)
                {
                    if (sameBook) dc.CellStyle = sc.CellStyle;
                    else
                    {
                        var st = Ws.Book.Book.CreateCellStyle();
                        st.CloneStyleFrom(sc.CellStyle);
                        dc.CellStyle = st;
                    }
                }
                CopyValue(sc, dc, false, srcIndex, destIndex);
            }
            foreach (var m in source.Sheet.MergedRegions)
            {
                if (m.FirstRow != srcIndex || m.LastRow != srcIndex) continue;
                var copy = new CellRangeAddress(destIndex, destIndex, m.FirstColumn, m.LastColumn);
                bool taken = false;
                foreach (var e in Sheet.MergedRegions) if (e.Intersects(copy)) taken = true;
                if (!taken) Sheet.AddMergedRegion(copy);
            }
        }

        // a cell's value: text plain or with its formatting runs (rich), a formula moved by the rows between fromRow and toRow
        static void CopyValue(ICell src, ICell dst, bool rich, int fromRow, int toRow)
        {
            switch (src.CellType)
            {
                case CellType.String:
                    if (rich) dst.SetCellValue(src.RichStringCellValue);
                    else dst.SetCellValue(src.StringCellValue);
                    break;
                case CellType.Numeric: dst.SetCellValue(src.NumericCellValue); break;
                case CellType.Boolean: dst.SetCellValue(src.BooleanCellValue); break;
                case CellType.Formula:
                    dst.SetCellFormula(fromRow == toRow ? src.CellFormula : ShiftFormula(src.CellFormula, fromRow, toRow));
                    break;
            }
        }

        // moves the relative row numbers of a formula by the distance between two rows (A5 -> A9)
        static string ShiftFormula(string formula, int from, int to)
        {
            return System.Text.RegularExpressions.Regex.Replace(formula, @"(?<![A-Za-z_$])(\$?[A-Z]{1,3})(\$?)(\d+)(?![\d(])", m =>
                m.Groups[2].Value == "$" ? m.Value : m.Groups[1].Value + (int.Parse(m.Groups[3].Value) + to - from));
        }

        public void DeleteColumn(int columnIndex) => ShiftColumns(columnIndex + 1, -1);

        public void InsertColumn(int columnIndex) => ShiftColumns(columnIndex, 1);

        // moves the cells from a column on by 'by' columns (left when negative; the column left of them is dropped)
        void ShiftColumns(int from, int by)
        {
            int last = MaxColumn;
            for (int r = 0; r <= Sheet.LastRowNum; r++)
            {
                var row = Sheet.GetRow(r);
                if (row == null) continue;
                if (by < 0)
                {
                    var gone = row.GetCell(from + by);
                    if (gone != null) row.RemoveCell(gone);
                    for (int c = from; c <= last; c++) MoveCell(row, c, c + by);
                }
                else
                    for (int c = last; c >= from; c--) MoveCell(row, c, c + by);
            }
            if (by < 0) for (int c = from; c <= last; c++) Sheet.SetColumnWidth(c + by, Sheet.GetColumnWidth(c));
            else for (int c = last; c >= from; c--) Sheet.SetColumnWidth(c + by, Sheet.GetColumnWidth(c));
            int at = by < 0 ? from - 1 : from; // the column deleted, or where one is inserted
            for (int i = Sheet.NumMergedRegions - 1; i >= 0; i--)
            {
                var m = Sheet.GetMergedRegion(i);
                if (m.LastColumn < at) continue;
                int first = m.FirstColumn > at || (by > 0 && m.FirstColumn == at) ? m.FirstColumn + by : m.FirstColumn;
                int lastCol = m.LastColumn + by;
                Sheet.RemoveMergedRegion(i);
                if (lastCol >= first && (lastCol > first || m.LastRow > m.FirstRow))
                    Sheet.AddMergedRegionUnsafe(new CellRangeAddress(m.FirstRow, m.LastRow, first, lastCol));
            }
        }

        static void MoveCell(IRow row, int from, int to)
        {
            var src = row.GetCell(from);
            var old = row.GetCell(to);
            if (old != null) row.RemoveCell(old);
            if (src == null) return;
            var dst = row.CreateCell(to);
            dst.CellStyle = src.CellStyle;
            CopyValue(src, dst, true, 0, 0);
            row.RemoveCell(src);
        }

        /// <summary>Sets a column's width in characters.</summary>
        public void SetColumnWidth(int column, double width)
            => Sheet.SetColumnWidth(column, (int)Math.Min(255 * 256, Math.Round(width * 256)));

        /// <summary>Sets a row's height in points.</summary>
        public void SetRowHeight(int row, double height) => Row(row, true).HeightInPoints = (float)height;

        public double GetRowHeight(int row) => Row(row, false)?.HeightInPoints ?? Sheet.DefaultRowHeightInPoints;

        public Range CreateRange(int firstRow, int firstColumn, int totalRows, int totalColumns)
            => new Range(this, firstRow, firstColumn, totalRows, totalColumns);

        public Range CreateRange(string upperLeftCell, string lowerRightCell)
        {
            var a = new CellReference(upperLeftCell);
            var b = new CellReference(lowerRightCell);
            return new Range(this, a.Row, a.Col, b.Row - a.Row + 1, b.Col - a.Col + 1);
        }

    }

    public class ExportTableOptions
    {
        public bool ExportColumnName { get; set; }
        public bool ExportAsString { get; set; }
    }

    /// <summary>A block of cells.</summary>
    public class Range : IEnumerable<Cell>
    {
        readonly Cells cells;
        internal Range(Cells cells, int firstRow, int firstColumn, int rowCount, int columnCount)
        {
            this.cells = cells;
            FirstRow = firstRow;
            FirstColumn = firstColumn;
            RowCount = rowCount;
            ColumnCount = columnCount;
        }

        internal int FirstRow { get; }
        internal int FirstColumn { get; }
        internal int RowCount { get; }
        internal int ColumnCount { get; }

        public void Merge() => cells.Merge(FirstRow, FirstColumn, RowCount, ColumnCount);

        /// <summary>Puts the style's settings that the flag names on every cell of the block.</summary>
        public void ApplyStyle(Style style, StyleFlag flag)
        {
            var h = style.Borders[BorderType.HorizontalBorder];
            var v = style.Borders[BorderType.VerticalBorder];
            bool inner = (flag.All || flag.Borders) && (h.line.HasValue || v.line.HasValue);
            foreach (var cell in this)
            {
                if (flag.All) cell.SetStyle(style);
                else
                {
                    var s = cell.GetStyle();
                    s.TakeFrom(style, flag);
                    cell.SetStyle(s);
                }
                if (!inner) continue;
                // lines between the block's cells
                var t = cell.GetStyle();
                int r = cell.Row - FirstRow, c = cell.Column - FirstColumn;
                if (h.line.HasValue && r > 0) t.SetBorder(BorderType.TopBorder, h.line.Value, h.Color);
                if (h.line.HasValue && r < RowCount - 1) t.SetBorder(BorderType.BottomBorder, h.line.Value, h.Color);
                if (v.line.HasValue && c > 0) t.SetBorder(BorderType.LeftBorder, v.line.Value, v.Color);
                if (v.line.HasValue && c < ColumnCount - 1) t.SetBorder(BorderType.RightBorder, v.line.Value, v.Color);
                cell.SetStyle(t);
            }
        }

        public IEnumerator<Cell> GetEnumerator()
        {
            for (int r = 0; r < RowCount; r++)
                for (int c = 0; c < ColumnCount; c++)
                    yield return cells[FirstRow + r, FirstColumn + c];
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
