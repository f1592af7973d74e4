// The ExcelHeper writers that ContainerDALHelper's container exports call: each
// opens the template its caller names, writes the records it is given on the first sheet (a header
// row of the field names, then one row a record; a DataSet gets a sheet a table), saves the
// workbook at the path given and returns the file name.
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Aspose.Cells;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// Table i is written to sheet i from cell A1, starting with a header row. Template sheets
        /// beyond the table count are left as they are, and only the file name of the saved path is
        /// returned.
        /// </summary>
        private static string WriteTables(string templatePath, string exportPath, params DataTable[] tables)
        {
            Workbook workbook = new Workbook(templatePath);
            for (int i = 0; i < tables.Length; i++)
            {
                // Tables are written in order, so appending one sheet is enough to make index i
                // exist. Two tables written into a one-sheet template therefore add a second
                // sheet.
                if (i >= workbook.Worksheets.Count) workbook.Worksheets.Add();
                workbook.Worksheets[i].Cells.ImportDataTable(tables[i], true, 0, 0);
            }
            workbook.Save(exportPath);
            return Path.GetFileName(exportPath);
        }

        /// <summary>
        /// A null sequence is turned into an empty list before conversion.
        /// </summary>
        private static DataTable Table<T>(IEnumerable<T> rows) => Transformation.EntityToDataTable((rows ?? new List<T>()).ToList());

        /// <summary>
        /// Dapper's dynamic rows (field name to value) as a table.
        /// </summary>
        private static DataTable Table(IEnumerable<dynamic> rows)
        {
            // The columns are the union of the row keys in order of first appearance. A row
            // without a later key leaves that cell DBNull, and null values are stored as DBNull.
            DataTable table = new DataTable();
            foreach (IDictionary<string, object> row in rows ?? new List<dynamic>())
            {
                foreach (string name in row.Keys.Where(k => !table.Columns.Contains(k)))
                    table.Columns.Add(name, typeof(object));
                DataRow dataRow = table.NewRow();
                foreach (var field in row) dataRow[field.Key] = field.Value ?? System.DBNull.Value;
                table.Rows.Add(dataRow);
            }
            return table;
        }

        /// <summary>
        /// Each send-list entry writes the same one-sheet table and differs only in the template
        /// the caller passes.
        /// </summary>
        public static string ExportSendList_GALDEVEL_Thailand(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
            => WriteTables(TemplatePath, ExportPath, Table(containerSendWayBills));

        public static string ExportSendList_GALDEVEL_Malay(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
            => WriteTables(TemplatePath, ExportPath, Table(containerSendWayBills));

        public static string ExportSendList_Midedor(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
            => WriteTables(TemplatePath, ExportPath, Table(containerSendWayBills));

        public static string ExportSendList_ObviVik(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
            => WriteTables(TemplatePath, ExportPath, Table(containerSendWayBills));

        public static string ExportSendList_FN(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
            => WriteTables(TemplatePath, ExportPath, Table(containerSendWayBills));

        /// <summary>
        /// Writes ExportDirectory\FileName.xlsx.
        /// </summary>
        public static string ExportSendList_Quasadex(UserSession userSession, string TemplatePath, string ExportDirectory, string FileName, List<ContainerSendWayBillModel> containerSendWayBills)
            => WriteTables(TemplatePath, Path.Combine(ExportDirectory, FileName + ".xlsx"), Table(containerSendWayBills));

        /// <summary>
        /// Because List&lt;dynamic&gt; is List&lt;object&gt;, overload resolution prefers the
        /// non-generic Table. Each row is therefore expanded by field name.
        /// </summary>
        public static string ExportInvoice_Quasadex(UserSession userSession, string TemplatePath, string ExportDirectory, string FileName, List<dynamic> wayBills)
            => WriteTables(TemplatePath, Path.Combine(ExportDirectory, FileName + ".xlsx"), Table(wayBills));

        /// <summary>
        /// The first sheet gets a single row for the container header, and the second gets its
        /// waybills.
        /// </summary>
        public static string PrintCabinetList_Quasadex(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSend, bool isPutOn)
            => WriteTables(TemplatePath, ExportPath, Table(new[] { containerSend }), Table(containerSend.SendWayBillCollection));

        /// <summary>
        /// Each DataSet table goes to its own sheet in order. An empty DataSet saves the template
        /// unchanged.
        /// </summary>
        public static string PrintCountingCabinetList_Quasadex(UserSession userSession, string TemplatePath, string ExportPath, DataSet dataSet, InsideNOCollectionModel insideNOCollectionModel)
            => WriteTables(TemplatePath, ExportPath, dataSet.Tables.Cast<DataTable>().ToArray());

        public static string PrintCountingCabinetListNew_Quasadex(UserSession userSession, string TemplatePath, string ExportPath, DataSet dataSet, InsideNOCollectionModel insideNOCollectionModel)
            => WriteTables(TemplatePath, ExportPath, dataSet.Tables.Cast<DataTable>().ToArray());

        public static string PrintCountingCabinetList_LorneVel(UserSession userSession, string TemplatePath, string ExportPath, List<JCWayBillModel> wayBills)
            => WriteTables(TemplatePath, ExportPath, Table(wayBills));

        /// <summary>
        /// The expresses go to the first sheet, and the container becomes one row on the second.
        /// </summary>
        public static string PrintCustomsDeclarationList_JAJA(UserSession userSession, string TemplatePath, string ExportPath, List<ExpressModel> expresses, ContainerModel container)
            => WriteTables(TemplatePath, ExportPath, Table(expresses), Table(new[] { container }));

        public static string PrintPackingList_DGJ(UserSession userSession, string TemplatePath, string ExportPath, List<ExportContainerListModel> wayBills)
            => WriteTables(TemplatePath, ExportPath, Table(wayBills));

        /// <summary>
        /// The grouped rows go to the first sheet and the individual expresses to the second.
        /// </summary>
        public static string PrintPackingList_CALNENOR(UserSession userSession, string TemplatePath, string ExportPath, List<ExpressModel> expresses, List<ExpressModel> groups, ContainerModel container)
            => WriteTables(TemplatePath, ExportPath, Table(groups), Table(expresses));

        public static string PrintPackingList_LX(UserSession userSession, string TemplatePath, string ExportPath, List<SendWaybillModel> wayBills)
            => WriteTables(TemplatePath, ExportPath, Table(wayBills));

        public static string PrintPackingList(UserSession userSession, string TemplatePath, string ExportPath, List<WayBillVolumeModel> wayBills)
            => WriteTables(TemplatePath, ExportPath, Table(wayBills));
    }
}
