using System.Collections.Generic;
using System.Data;
using Aspose.Cells;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// 导出入仓装箱清单：模板第一张表，第一行表头（列名与入仓导入的列名一致），其下每个派送单一行；返回导出文件路径
        /// </summary>
        public static string ExportPackingIncoming(UserSession userSession, string TemplatePath, string ExportPath, List<PackingIncoming> packingIncomings)
        {
            DataTable dt = new DataTable();
            foreach (string column in new[] { "Sticker No", "Cust", "Reference", "Container", "Marking", "Qty", "M3", "KGS", "Address", "State", "PC", "Remark" })
                dt.Columns.Add(column, typeof(string));
            foreach (PackingIncoming p in packingIncomings)
                dt.Rows.Add(p.StickerNo, p.Cust, p.ReferenceNo, p.ContainerNo, p.Marking, p.Qty?.ToString(), p.M3, p.KGS, p.Area, p.State, p.PC, p.Remark);
            Workbook workBook = new Workbook(TemplatePath);
            workBook.Worksheets[0].Cells.ImportDataTable(dt, true, "A1");
            workBook.Save(ExportPath);
            return ExportPath;
        }
    }
}
