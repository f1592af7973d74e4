// Replacement written for this project (Aspose.Cells is not served): a worksheet over an NPOI ISheet.
using System.Collections.Generic;
using Aspose.Cells.Drawing;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Aspose.Cells
{
    public class Worksheet
    {
        internal readonly Workbook Book;
        internal ISheet Sheet;

        internal Worksheet(Workbook book, ISheet sheet)
        {
            Book = book;
            Sheet = sheet;
            Cells = new Cells(this);
            Pictures = new PictureCollection(this);
            PageSetup = new PageSetup(this);
            Hyperlinks = new HyperlinkCollection(this);
        }

        public Workbook Workbook => Book;
        public Cells Cells { get; }
        public PictureCollection Pictures { get; }
        public PageSetup PageSetup { get; }
        public HyperlinkCollection Hyperlinks { get; }
        internal int Index => Book.Book.GetSheetIndex(Sheet);

        public string Name
        {
            get => Sheet.SheetName;
            set => Book.Book.SetSheetName(Index, value);
        }

        public bool IsSelected
        {
            get => Sheet.IsSelected;
            set => Sheet.IsSelected = value;
        }

        /// <summary>Makes this sheet a copy of another one: cells, styles, widths, heights, merges and pictures.</summary>
        public void Copy(Worksheet source)
        {
            for (int r = Sheet.LastRowNum; r >= 0; r--)
            {
                var row = Sheet.GetRow(r);
                if (row != null) Sheet.RemoveRow(row);
            }
            for (int i = Sheet.NumMergedRegions - 1; i >= 0; i--) Sheet.RemoveMergedRegion(i);
            var src = source.Sheet;
            int maxCol = 0;
            for (int r = src.FirstRowNum; r <= src.LastRowNum; r++)
            {
                var row = src.GetRow(r);
                if (row == null) continue;
                Cells.CopyRowFrom(source, r, r);
                if (row.LastCellNum > maxCol) maxCol = row.LastCellNum;
            }
            for (int c = 0; c < maxCol; c++)
            {
                Sheet.SetColumnWidth(c, src.GetColumnWidth(c));
                Sheet.SetColumnHidden(c, src.IsColumnHidden(c));
            }
            foreach (var region in src.MergedRegions) Sheet.AddMergedRegionUnsafe(region.Copy());
            Sheet.DefaultRowHeight = src.DefaultRowHeight;
            foreach (var p in source.Pictures.All)
            {
                int i = Pictures.Add(p.row, p.col, new System.IO.MemoryStream(p.Data));
                Pictures[i].CopyPlaceFrom(p);
            }
        }

        public void AutoFitColumn(int columnIndex) => Sheet.AutoSizeColumn(columnIndex);

        /// <summary>Gives the row back its automatic height (Excel sizes it to the text).</summary>
        public void AutoFitRow(int rowIndex)
        {
            var row = Sheet.GetRow(rowIndex);
            // No height is measured here. The row is only reset to the default height, and a
            // missing row is left as it is. The library measures the texts and sets the fitted
            // height itself.
            if (row != null) row.Height = -1;
        }

        /// <summary>Freezes the rows above and the columns left of (row, column).</summary>
        public void FreezePanes(int row, int column, int freezedRows, int freezedColumns)
            => Sheet.CreateFreezePane(freezedColumns, freezedRows, column, row);

        public System.Drawing.Color TabColor
        {
            // Always reads Color.Empty, even after a colour is set, unlike the library, which
            // gives the tab colour back. For .xls sheets the setter does nothing.
            get => System.Drawing.Color.Empty;
            set
            {
                if (Sheet is NPOI.XSSF.UserModel.XSSFSheet x) x.TabColor = new NPOI.XSSF.UserModel.XSSFColor(new[] { value.R, value.G, value.B });
            }
        }

        public ShapeCollection Shapes => new ShapeCollection(this);
    }

    public enum PageOrientationType { Portrait, Landscape }

    public enum PaperSizeType { PaperLetter = 1, PaperA3 = 8, PaperA4 = 9, PaperA5 = 11, PaperB4 = 12, PaperB5 = 13 }

    public class PageSetup
    {
        readonly Worksheet ws;
        internal PageSetup(Worksheet ws) { this.ws = ws; }
        IPrintSetup Print => ws.Sheet.PrintSetup;

        public PageOrientationType Orientation
        {
            get => Print.Landscape ? PageOrientationType.Landscape : PageOrientationType.Portrait;
            set => Print.Landscape = value == PageOrientationType.Landscape;
        }

        public PaperSizeType PaperSize
        {
            get => (PaperSizeType)Print.PaperSize;
            set => Print.PaperSize = (short)value;
        }

        public int Zoom
        {
            get => Print.Scale;
            set => Print.Scale = (short)value;
        }

        public int FitToPagesWide
        {
            get => Print.FitWidth;
            set { ws.Sheet.FitToPage = true; Print.FitWidth = (short)value; }
        }

        public int FitToPagesTall
        {
            get => Print.FitHeight;
            set { ws.Sheet.FitToPage = true; Print.FitHeight = (short)value; }
        }

        // margins in centimetres, as the callers give them; NPOI keeps inches
        public double LeftMargin { get => ws.Sheet.GetMargin(MarginType.LeftMargin) * 2.54; set => ws.Sheet.SetMargin(MarginType.LeftMargin, value / 2.54); }
        public double RightMargin { get => ws.Sheet.GetMargin(MarginType.RightMargin) * 2.54; set => ws.Sheet.SetMargin(MarginType.RightMargin, value / 2.54); }
        public double TopMargin { get => ws.Sheet.GetMargin(MarginType.TopMargin) * 2.54; set => ws.Sheet.SetMargin(MarginType.TopMargin, value / 2.54); }
        public double BottomMargin { get => ws.Sheet.GetMargin(MarginType.BottomMargin) * 2.54; set => ws.Sheet.SetMargin(MarginType.BottomMargin, value / 2.54); }

        public string PrintArea
        {
            get => ws.Book.Book.GetPrintArea(ws.Index);
            set => ws.Book.Book.SetPrintArea(ws.Index, value);
        }
    }

    public class Hyperlink
    {
        internal IHyperlink Link;
        internal Hyperlink(IHyperlink link) { Link = link; }
        public string TextToDisplay { get => Link.Label; set => Link.Label = value; }
        public string ScreenTip
        {
            // For .xls links the screen tip is not kept: the getter gives null and the setter is
            // ignored. The library keeps the screen tip in any format.
            get => (Link as NPOI.XSSF.UserModel.XSSFHyperlink)?.Tooltip;
            set { if (Link is NPOI.XSSF.UserModel.XSSFHyperlink x) x.Tooltip = value; }
        }
    }

    public class HyperlinkCollection
    {
        readonly Worksheet ws;
        /// <summary>
        /// Starts empty even for a sheet opened from a file, so links already in the file cannot be
        /// reached through this collection, unlike the library, which lists them.
        /// </summary>
        readonly List<Hyperlink> links = new List<Hyperlink>();
        internal HyperlinkCollection(Worksheet ws) { this.ws = ws; }

        public Hyperlink this[int index] => links[index];

        /// <summary>Adds a link over a block of cells; returns its index.</summary>
        public int Add(int firstRow, int firstColumn, int totalRows, int totalColumns, string address)
        {
            var type = address != null && address.Contains("@") && !address.Contains("/") ? HyperlinkType.Email
                : address != null && (address.Contains("://") || address.StartsWith("www")) ? HyperlinkType.Url
                : address != null && address.Contains("!") ? HyperlinkType.Document : HyperlinkType.File;
            var link = ws.Book.Book.GetCreationHelper().CreateHyperlink(type);
            link.Address = address;
            link.FirstRow = firstRow;
            link.FirstColumn = firstColumn;
            link.LastRow = firstRow + totalRows - 1;
            link.LastColumn = firstColumn + totalColumns - 1;
            ws.Cells[firstRow, firstColumn].Native(true).Hyperlink = link;
            links.Add(new Hyperlink(link));
            return links.Count - 1;
        }
    }
}
