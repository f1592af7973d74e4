// Replacement written for this project (Aspose.Cells is not served): the members the project calls,
// handing the real work on to NPOI - .xlsx/.xls workbooks are read and written through NPOI.
// Saving as PDF is rendering: a plain stand-in (see PdfStandIn in Rendering.cs).
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Aspose.Cells
{
    public enum SaveFormat { Xlsx, Pdf }

    public class WorkbookSettings
    {
        public bool AutoCompressPictures { get; set; }
    }

    public class Workbook
    {
        internal IWorkbook Book;
        internal readonly Dictionary<string, ICellStyle> StyleCache = new Dictionary<string, ICellStyle>();
        internal readonly Dictionary<string, short> FontCache = new Dictionary<string, short>();

        /// <summary>A new workbook with one sheet, Sheet1 (.xlsx).</summary>
        public Workbook()
        {
            Book = new XSSFWorkbook();
            Book.CreateSheet("Sheet1");
            Worksheets = new WorksheetCollection(this);
            Styles = new StyleCollection(this);
        }

        /// <summary>Opens an .xlsx or .xls file.</summary>
        public Workbook(string file)
        {
            Styles = new StyleCollection(this);
            Open(file);
        }

        public WorksheetCollection Worksheets { get; private set; }
        public StyleCollection Styles { get; }

        /// <summary>Loads a file into this workbook, in place of what it held.</summary>
        public void Open(string file)
        {
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                Book = WorkbookFactory.Create(fs);
            StyleCache.Clear();
            FontCache.Clear();
            Worksheets = new WorksheetCollection(this);
        }

        /// <summary>Appends copies of another workbook's sheets.</summary>
        public void Combine(Workbook source)
        {
            foreach (var sheet in source.Worksheets)
            {
                var name = sheet.Name;
                for (int k = 2; Book.GetSheet(name) != null; k++) name = sheet.Name + " (" + k + ")";
                Worksheets.Add(name).Copy(sheet);
            }
        }

        /// <summary>Makes this workbook a copy of another one (its sheets).</summary>
        public void Copy(Workbook source)
        {
            Worksheets.Clear();
            foreach (var sheet in source.Worksheets) Worksheets.Add(sheet.Name).Copy(sheet);
            if (source.Worksheets.Count > 0) Worksheets.ActiveSheetIndex = source.Worksheets.ActiveSheetIndex;
        }
        public WorkbookSettings Settings { get; } = new WorkbookSettings();
        internal bool IsXlsx => Book is XSSFWorkbook;

        public Style CreateStyle() => new Style(this);

        public void Save(string fileName) => Save(fileName, FormatOf(fileName));

        public void Save(string fileName, SaveFormat format)
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                Save(fs, format);
        }

        public void Save(string fileName, PdfSaveOptions options) => Save(fileName, SaveFormat.Pdf);

        void Save(Stream stream, SaveFormat format)
        {
            if (format == SaveFormat.Pdf)
            {
                Rendering.PdfStandIn.Write(this, stream);
                return;
            }
            // NPOI keeps the workbook's own format (.xlsx or .xls); it has no converter between the two.
            Book.Write(stream, true);
        }

        internal static SaveFormat FormatOf(string fileName)
        {
            switch (Path.GetExtension(fileName ?? "").ToLowerInvariant())
            {
                case ".pdf": return SaveFormat.Pdf;
                default: return SaveFormat.Xlsx;
            }
        }
    }

    public class PdfSaveOptions
    {
        public bool OnePagePerSheet { get; set; }
        public bool AllColumnsInOnePagePerSheet { get; set; }
        public bool EmbedStandardWindowsFonts { get; set; }
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        readonly Workbook wb;
        readonly List<Worksheet> sheets = new List<Worksheet>();

        internal WorksheetCollection(Workbook wb)
        {
            this.wb = wb;
            for (int i = 0; i < wb.Book.NumberOfSheets; i++)
                sheets.Add(new Worksheet(wb, wb.Book.GetSheetAt(i)));
        }

        public Worksheet this[int index] => sheets[index];

        /// <summary>The sheet with this name, or null when none has it.</summary>
        public Worksheet this[string name] => sheets.Find(s => s.Name == name);

        public int Count => sheets.Count;

        public int ActiveSheetIndex
        {
            get => wb.Book.ActiveSheetIndex;
            set
            {
                wb.Book.SetActiveSheet(value);
                wb.Book.FirstVisibleTab = value;
            }
        }

        public int Add()
        {
            int n = sheets.Count + 1;
            string name = null;
            while (name == null || wb.Book.GetSheet(name) != null) name = "Sheet" + n++;
            Add(name);
            return sheets.Count - 1;
        }

        public Worksheet Add(string name)
        {
            var ws = new Worksheet(wb, wb.Book.CreateSheet(name));
            sheets.Add(ws);
            return ws;
        }

        public void Clear()
        {
            for (int i = sheets.Count - 1; i >= 0; i--) wb.Book.RemoveSheetAt(i);
            sheets.Clear();
        }

        /// <summary>Copies a sheet (cells, styles, merges, drawings) to the end; returns the new sheet's index.</summary>
        public int AddCopy(int sheetIndex)
        {
            var copy = wb.Book.CloneSheet(sheetIndex);
            sheets.Add(new Worksheet(wb, copy));
            return sheets.Count - 1;
        }

        public void RemoveAt(int index)
        {
            wb.Book.RemoveSheetAt(index);
            sheets.RemoveAt(index);
            if (wb.Book.NumberOfSheets > 0 && wb.Book.ActiveSheetIndex >= wb.Book.NumberOfSheets)
                wb.Book.SetActiveSheet(0);
        }

        public IEnumerator<Worksheet> GetEnumerator() => sheets.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Styles made for the workbook, to be set on cells.</summary>
    public class StyleCollection
    {
        readonly Workbook wb;
        readonly List<Style> styles = new List<Style>();
        internal StyleCollection(Workbook wb) { this.wb = wb; }

        public int Add()
        {
            styles.Add(wb.CreateStyle());
            return styles.Count - 1;
        }

        public Style this[int index] => styles[index];
    }
}
