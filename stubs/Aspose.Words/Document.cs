// Replacement written for this project (Aspose.Words is not served): Word documents (.docx) read and
// written through NPOI's XWPF - a new or template document, a builder writing text and paragraphs or
// writing at a bookmark, appending documents. A name ending in .doc still gets .docx content (NPOI writes no .doc).
using System.Collections.Generic;
using System.IO;
using NPOI.OpenXmlFormats.Wordprocessing;
using NPOI.XWPF.UserModel;

namespace Aspose.Words
{
    public enum ImportFormatMode { UseDestinationStyles, KeepSourceFormatting, KeepDifferentStyles }

    public enum ParagraphAlignment { Left, Center }

    public class Document
    {
        internal XWPFDocument Doc;

        /// <summary>A new document holding one empty paragraph.</summary>
        public Document()
        {
            Doc = new XWPFDocument();
            Doc.CreateParagraph();
        }

        public Document(string fileName)
        {
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                Doc = new XWPFDocument(fs);
        }

        /// <summary>Empties the body.</summary>
        public void RemoveAllChildren()
        {
            for (int i = Doc.BodyElements.Count - 1; i >= 0; i--) Doc.RemoveBodyElement(i);
        }

        /// <summary>Appends another document's paragraphs and tables, starting on a new page.</summary>
        public void AppendDocument(Document source, ImportFormatMode importFormatMode)
        {
            if (Doc.BodyElements.Count > 0) Doc.CreateParagraph().CreateRun().AddBreak(BreakType.PAGE);
            foreach (var element in source.Doc.BodyElements)
            {
                if (element is XWPFParagraph p)
                {
                    var copy = Doc.CreateParagraph();
                    Doc.SetParagraph(p, Doc.GetPosOfParagraph(copy));
                }
                else if (element is XWPFTable t)
                {
                    var copy = Doc.CreateTable();
                    Doc.SetTable(Doc.GetPosOfTable(copy), t);
                }
            }
        }

        public void Save(string fileName)
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                Doc.Write(fs);
        }

        internal IEnumerable<XWPFParagraph> AllParagraphs()
        {
            foreach (var p in Doc.Paragraphs) yield return p;
            foreach (var t in Doc.Tables)
                foreach (var row in t.Rows)
                    foreach (var cell in row.GetTableCells())
                        foreach (var p in cell.Paragraphs) yield return p;
        }
    }

    public class Font
    {
        public bool Bold { get; set; }
    }

    public class ParagraphFormat
    {
        readonly DocumentBuilder builder;
        internal ParagraphFormat(DocumentBuilder builder) { this.builder = builder; }

        ParagraphAlignment alignment;
        public ParagraphAlignment Alignment
        {
            get => alignment;
            set
            {
                alignment = value;
                builder.Align(builder.Current);
            }
        }

        internal NPOI.XWPF.UserModel.ParagraphAlignment Native
        {
            get
            {
                switch (alignment)
                {
                    case ParagraphAlignment.Center: return NPOI.XWPF.UserModel.ParagraphAlignment.CENTER;
                    default: return NPOI.XWPF.UserModel.ParagraphAlignment.LEFT;
                }
            }
        }
    }

    /// <summary>Writes into a document at a cursor: the end of the document, or a bookmark it moved to.</summary>
    public class DocumentBuilder
    {
        readonly Document document;
        internal XWPFParagraph Current;
        int itemIndex = -1; // where in the paragraph's items the next run goes (-1: at its end)

        public DocumentBuilder(Document doc)
        {
            document = doc;
            var paragraphs = doc.Doc.Paragraphs;
            Current = paragraphs.Count > 0 ? paragraphs[paragraphs.Count - 1] : doc.Doc.CreateParagraph();
            ParagraphFormat = new ParagraphFormat(this);
        }

        public Font Font { get; } = new Font();
        public ParagraphFormat ParagraphFormat { get; }

        internal void Align(XWPFParagraph p) => p.Alignment = ParagraphFormat.Native;

        /// <summary>Writes text in the builder's font at the cursor ("\n" breaks the line).</summary>
        public void Write(string text)
        {
            var ctr = new CT_R();
            var items = Current.GetCTP().Items;
            if (itemIndex < 0 || itemIndex >= items.Count)
            {
                items.Add(ctr);
                Current.GetCTP().ItemsElementName.Add(ParagraphItemsChoiceType.r);
            }
            else
            {
                items.Insert(itemIndex, ctr);
                Current.GetCTP().ItemsElementName.Insert(itemIndex, ParagraphItemsChoiceType.r);
                itemIndex++;
            }
            var run = new XWPFRun(ctr, (IRunBody)Current);
            run.IsBold = Font.Bold;
            var lines = (text ?? "").Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0) run.AddBreak();
                run.AppendText(lines[i]);
            }
        }

        public void Writeln(string text)
        {
            Write(text);
            InsertParagraph();
        }

        public void Writeln() => InsertParagraph();

        /// <summary>Ends the paragraph: the cursor moves to a new one at the document's end, aligned as ParagraphFormat says.</summary>
        public void InsertParagraph()
        {
            Current = document.Doc.CreateParagraph();
            itemIndex = -1;
            Align(Current);
        }

        /// <summary>Moves the cursor to the start of a bookmark; false when the document has none of that name.</summary>
        public bool MoveToBookmark(string bookmarkName)
        {
            foreach (var p in document.AllParagraphs())
            {
                var items = p.GetCTP().Items;
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i] is CT_Bookmark b && b.name == bookmarkName && p.GetCTP().ItemsElementName[i] == ParagraphItemsChoiceType.bookmarkStart)
                    {
                        Current = p;
                        itemIndex = i + 1;
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
