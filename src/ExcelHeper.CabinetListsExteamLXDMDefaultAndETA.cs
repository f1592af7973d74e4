/*
 * Builds container loading-list spreadsheets from a ContainerSendModel. Each method opens an
 * Aspose.Cells template, writes header cells on the first worksheet, and builds a DataTable from
 * SendWayBillCollection whose column order must match the template columns. It imports that table
 * without headers at a fixed anchor cell, adds totals where the layout has them, and saves the
 * workbook beside ExportPath with an .xlsx extension, returning that path. The methods differ in
 * which columns they emit, whether waybills are merged into one row, where the table starts and
 * how totals are placed. Calls share no state beyond the logger that two of them write to.
 */
using System;
using System.Linq;
using System.Web;
using System.Data;
using Aspose.Cells;
using System.IO;
using System.Drawing;
using log4net;
using MIROVIA.Services.LY.Library;


namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// 打印柜单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerSendModels"></param>
        /// <param name="IsPrintExpress"></param>
        /// <returns></returns>
        public static string PrintCabinetList_Exteam(MIROVIA.Services.LY.Model.UserSession userSession, string TemplatePath, string ExportPath, Model.ContainerSendModel containerSendModels, bool IsPrintExpress)
        {
            // Merges waybills that share shipping mark, postcode, InsideNO, consignee and address
            // into one sheet row. It then writes the container header and appends a
            // totals-and-remarks row. The result is the saved .xlsx path; any exception is
            // rethrown, so callers get either a path or an exception.
            string resultPath = "";
            try
            {
                // Only the first worksheet is used, and the code assumes a header on row 1 and
                // data from row 4.
                Workbook workbook = new Workbook(TemplatePath);
                Aspose.Cells.Worksheet sheet = workbook.Worksheets[0];//工作表 

                // Row 1 header: C1 gets ExternalNO and TitleNO joined by a slash (e.g. X1 and S9
                // give X1/S9), E1 the loading date and I1 InsideNO.
                sheet.Cells[0, 2].PutValue(containerSendModels.ExternalNO + "/" + containerSendModels.TitleNO);
                sheet.Cells[0, 4].PutValue(containerSendModels.LoadingDate);
                sheet.Cells[0, 8].PutValue(containerSendModels.InsideNO);

                //第一步：创建C#的数据模型，DataTable
                DataTable dtdata = new DataTable();
                {
                    // The import writes no headers, so this order is the sheet column order: No
                    // goes to A, id to B, and so on through CreateDate in N. Inserting or moving a
                    // column shifts every value to its right, which breaks the fixed totals
                    // columns F–H and the red-text check on column E.
                    dtdata.Columns.Add("No", typeof(string));
                    dtdata.Columns.Add("id", typeof(string));
                    dtdata.Columns.Add("ShippingMarksNumber", typeof(string));//唛头

                    dtdata.Columns.Add("GoodsName", typeof(string));//品名
                    dtdata.Columns.Add("GoodsNatureName", typeof(string));//类型
                    dtdata.Columns.Add("QTY", typeof(int));
                    dtdata.Columns.Add("Volume", typeof(decimal));
                    dtdata.Columns.Add("Weight", typeof(decimal));
                    dtdata.Columns.Add("Address", typeof(string));
                    dtdata.Columns.Add("Remarks", typeof(string));

                    dtdata.Columns.Add("ExpressNo", typeof(string));//快递单号
                    dtdata.Columns.Add("CustomerNumber", typeof(string));//客户唛头
                    dtdata.Columns.Add("postCode", typeof(string));
                    dtdata.Columns.Add("CreateDate", typeof(string));
                }

                // Running totals across all groups feed the totals row. NO is reassigned from the
                // row count before it is used.
                int NO = 1;
                int QTY = 0;
                decimal Volume = 0;
                decimal Weight = 0;
                // With an empty collection no rows are added, so the totals row lands on row index
                // 3 with zeros.
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    // 1-based row number that counts groups, not waybills.
                    int num = 1;
                    //分组
                    var list = containerSendModels.SendWayBillCollection.GroupBy(g => new { g.ShippingMarksNumber, g.Postcode, g.InsideNO, g.Consignees, g.Address });
                    foreach (var np in list)
                    {
                        var goodslist = np;
                        DataRow dr2 = dtdata.NewRow();
                        // The indexer name NO reaches the No column because DataTable column
                        // lookup falls back to a case-insensitive match.
                        dr2["NO"] = num;
                        dr2["ShippingMarksNumber"] = np.Key.ShippingMarksNumber;


                        //分配id 
                        string id = "";
                        // Per-group accumulators. Numbers, goods names and remarks are built as
                        // comma-terminated lists and trimmed afterwards; quantity, volume and
                        // weight are summed, with a null value counting as 0.
                        string goodsname = "";
                        string Remarks = "";
                        int GoodsQTY = 0;
                        decimal m3 = 0;
                        decimal weight = 0;
                        foreach (Model.SendWaybillModel p in np.ToList())
                        {
                            id += p.Number + ",";
                            // Empty goods names and remarks are skipped, so names A, empty and B
                            // give A,B, not A,,B.
                            if (p.GoodsName != "")
                            {
                                goodsname += p.GoodsName + ",";
                            }
                            if (p.Remarks != "")
                            {
                                Remarks += p.Remarks + ",";
                            }
                            GoodsQTY += p.QTY.HasValue ? Convert.ToInt32(p.QTY) : 0;
                            m3 += p.Volume.HasValue ? Convert.ToDecimal(p.Volume) : 0;
                            weight += p.Weight.HasValue ? Convert.ToDecimal(p.Weight) : 0;
                        }

                        // A group always holds at least one waybill, so id ends in a comma and
                        // removing the last character only drops it. For example, W1 and W2 give
                        // W1,W2.
                        dr2["id"] = id.Substring(0, id.Length - 1);
                        // If every goods name or remark was skipped the text is empty, hence the
                        // check before trimming.
                        dr2["GoodsName"] = goodsname == "" ? "" : goodsname.Substring(0, goodsname.Length - 1);
                        // Type and creation date are taken from the group's first waybill only;
                        // other values in the group do not appear.
                        dr2["GoodsNatureName"] = goodslist.First().GoodsNatureName;
                        dr2["QTY"] = GoodsQTY;
                        dr2["Volume"] = m3;
                        dr2["Weight"] = weight;
                        dr2["Address"] = np.Key.Address;
                        dr2["Remarks"] = Remarks == "" ? "" : Remarks.Substring(0, Remarks.Length - 1);

                        // Express numbers and customer labels are joined per waybill without the
                        // empty-skip used above, so a group of two gives two entries even if one
                        // is blank. Each customer entry reads CustomerName/CustNumer.
                        dr2["ExpressNo"] = string.Join(",", np.Select(e => e.ExpressNo).ToList());
                        dr2["CustomerNumber"] = string.Join(",", np.Select(e => e.CustomerName + "/" + e.CustNumer).ToList());
                        dr2["CreateDate"] = goodslist.First().CreateDate;
                        dr2["postCode"] = np.Key.Postcode;

                        // Group sums feed the sheet totals; the conversions keep the values
                        // unchanged, since they are already int and decimal.
                        QTY += Convert.ToInt32(GoodsQTY);
                        Volume += Convert.ToDecimal(m3);
                        Weight += Convert.ToDecimal(weight);
                        dtdata.Rows.Add(dr2);
                        num++;
                    }
                }

                logger.Info(StringUtils.JsonToString(dtdata));
                // NO is the number of grouped rows, not the number of waybills, so the totals row
                // follows the last group directly.
                NO = dtdata.Rows.Count;

                // ImportDataTable writes without headers, so the first data row lands on sheet row
                // index 3 (A4). The totals row at 3 + NO only sits directly under the data because
                // NO is set just above from the grouped row count.
                sheet.Cells.ImportDataTable(dtdata, false, "A4");
                // Indexes 5–7 (columns F–H) line up with QTY, Volume and Weight in the table
                // above. For example, with 2 groups the data fills rows 4–5 and the totals go on
                // row 6.
                sheet.Cells[3 + NO, 5].PutValue(QTY);
                sheet.Cells[3 + NO, 6].PutValue(Volume);
                sheet.Cells[3 + NO, 7].PutValue(Weight);
                // A–D of the totals row become one merged cell, which receives the container
                // remarks after the 备注： prefix.
                sheet.Cells.Merge(3 + NO, 0, 1, 4);
                sheet.Cells[3 + NO, 0].PutValue("备注：" + containerSendModels.Remarks);

                //敏感样式
                Aspose.Cells.Style stylered = sheet.Cells[3, 4].GetStyle();
                stylered.Font.Color = System.Drawing.Color.Red;
                stylered.VerticalAlignment = TextAlignmentType.Center;
                stylered.HorizontalAlignment = TextAlignmentType.Center;

                // Scans column E, which holds GoodsNatureName, from row index 2 and turns any text
                // containing 敏感 (sensitive) red. MaxDataRow is the index of the last row holding
                // data, and the strict comparison leaves that row unchecked; when it is the totals
                // row, its E cell is empty anyway.
                for (int i = 2; i < sheet.Cells.MaxDataRow; i++)
                {

                    // Empty cells are skipped before ToString is called.
                    if (sheet.Cells[i, 4].Value != null)
                    {
                        if (sheet.Cells[i, 4].Value.ToString().Contains("敏感"))
                        {
                            sheet.Cells[i, 4].SetStyle(stylered);
                        }
                    }
                }

                string fileName = System.IO.Path.GetFileName(ExportPath);
                string ext = System.IO.Path.GetExtension(ExportPath);
                // The extension text of ExportPath is replaced with .xlsx, e.g. out.xls becomes
                // out.xlsx, and the workbook is saved there.
                resultPath = ExportPath.Replace(ext, ".xlsx");
                workbook.Save(resultPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return resultPath;
        }
        public static string PrintCabinetList_LX(MIROVIA.Services.LY.Model.UserSession userSession, string TemplatePath, string ExportPath, Model.ContainerSendModel containerSendModels, bool IsPrintExpress)
        {
            // Writes one sheet row per waybill in collection order, then removes the template row
            // just below the data and fills labelled header cells. The result is the saved .xlsx
            // path; any exception is rethrown.
            string resultPath = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);

                Aspose.Cells.Worksheet sheet = workbook.Worksheets[0];//工作表  

                //第一步：创建C#的数据模型，DataTable
                DataTable dtdata = new DataTable();
                {
                    // These columns map to sheet columns A–K because the import has no headers.
                    // QTY, Volume and Weight are typed so that they import as numbers.
                    dtdata.Columns.Add("No", typeof(string));
                    dtdata.Columns.Add("Number", typeof(string));
                    dtdata.Columns.Add("CustomerNumber", typeof(string));//客户唛头
                    dtdata.Columns.Add("Address", typeof(string));
                    dtdata.Columns.Add("QTY", typeof(int));
                    dtdata.Columns.Add("Volume", typeof(decimal));
                    dtdata.Columns.Add("Weight", typeof(decimal));
                    dtdata.Columns.Add("Tel", typeof(string));
                    dtdata.Columns.Add("Tel2", typeof(string));
                    dtdata.Columns.Add("Remarks", typeof(string));
                    dtdata.Columns.Add("GoosName", typeof(string));
                }

                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        var list = containerSendModels.SendWayBillCollection[i];
                        DataRow drall = dtdata.NewRow();
                        // 1-based row number, stored as text in the No column.
                        drall["No"] = i + 1;
                        drall["Number"] = list.Number;
                        drall["CustomerNumber"] = list.CustNumer;
                        // Recipient name and address share one cell on two lines separated by
                        // CRLF.
                        drall["Address"] = string.Format("收件人：{0}\r\n收货地址：{1}", list.CustomerName, list.Address);
                        // A missing quantity, volume or weight is stored as DBNull, so the cell
                        // gets no value rather than 0.
                        drall["QTY"] = (object)list.QTY ?? DBNull.Value;
                        drall["Volume"] = (object)list.Volume ?? DBNull.Value;
                        drall["Weight"] = (object)list.Weight ?? DBNull.Value;
                        drall["Tel"] = list.Tel;
                        // The second phone column is always blank.
                        drall["Tel2"] = "";
                        drall["Remarks"] = list.Remarks;
                        drall["GoosName"] = list.GoodsName;
                        dtdata.Rows.Add(drall);
                    }
                }

                // Data starts at A4 (row index 3), so N waybills occupy row indexes 3 to N+2.
                sheet.Cells.ImportDataTable(dtdata, false, "A4");
                // Index Count+3 is the first row below the data, and deleting it shifts the later
                // template rows up by one. With 5 waybills, sheet row 9 is removed; with none, row
                // 4 itself is removed.
                sheet.Cells.DeleteRow(dtdata.Rows.Count + 3);

                // Header cells are written after the import and the deletion, which touch only row
                // 4 onward, so rows 1–2 keep these values. Each value follows its own Chinese
                // label.
                sheet.Cells["A1"].Value = "柜号：" + containerSendModels.InsideNO;
                sheet.Cells["F1"].Value = "装柜日期：" + containerSendModels.LoadingDate;
                sheet.Cells["F2"].Value = "ETD：" + containerSendModels.ExpectedDeliveryDate;
                sheet.Cells["I1"].Value = "ETA：" + containerSendModels.EstimatedArrivalDate;
                sheet.Cells["I2"].Value = "内部柜号：" + containerSendModels.ExternalNO;
                sheet.Cells["J2"].Value = "封号：" + containerSendModels.TitleNO;

                string fileName = System.IO.Path.GetFileName(ExportPath);
                string ext = System.IO.Path.GetExtension(ExportPath);
                resultPath = ExportPath.Replace(ext, ".xlsx");
                workbook.Save(resultPath);

            }
            catch (Exception ex)
            {

                throw ex;
            }
            return resultPath;
        }
        public static string PrintCabinetList_DM(MIROVIA.Services.LY.Model.UserSession userSession, string TemplatePath, string ExportPath, Model.ContainerSendModel containerSendModels, bool IsPrintExpress)
        {
            // Writes one text-typed row per waybill from A3 plus a trailing totals row, and sets
            // row 1 header cells. The result is the saved .xlsx path; any exception is rethrown.
            string resultPath = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);

                Aspose.Cells.Worksheet sheet = workbook.Worksheets[0];//工作表  

                // A1 is cleared, replacing whatever the template held there.
                sheet.Cells["A1"].Value = "";

                sheet.Cells["D1"].Value = containerSendModels.Remarks;
                // Labels and values are concatenated with no separator: InsideNO C1 and TitleNO S2
                // give 内部柜号C1封条号S2.
                sheet.Cells["G1"].Value = "内部柜号" + containerSendModels.InsideNO + "封条号" + containerSendModels.TitleNO;

                //第一步：创建C#的数据模型，DataTable
                DataTable dtdata = new DataTable();
                {
                    // Every column is string-typed, so numbers and totals are stored and imported
                    // as text. Column order maps to sheet columns A–M.
                    dtdata.Columns.Add("No", typeof(string));

                    dtdata.Columns.Add("类型", typeof(string));
                    dtdata.Columns.Add("运单号", typeof(string));
                    dtdata.Columns.Add("唛头", typeof(string));
                    dtdata.Columns.Add("客户", typeof(string));
                    dtdata.Columns.Add("品名", typeof(string));
                    dtdata.Columns.Add("地区", typeof(string));
                    dtdata.Columns.Add("位置", typeof(string));
                    dtdata.Columns.Add("件数", typeof(string));
                    dtdata.Columns.Add("重量", typeof(string));
                    dtdata.Columns.Add("体积", typeof(string));
                    dtdata.Columns.Add("包装类型", typeof(string));
                    dtdata.Columns.Add("备注", typeof(string));
                }

                if (containerSendModels.SendWayBillCollection.Count > 0)
                {

                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        var p = containerSendModels.SendWayBillCollection[i];
                        DataRow dr2 = dtdata.NewRow();
                        // 1-based row number, converted to text by the string column.
                        dr2["No"] = i + 1;
                        dr2["类型"] = p.GoodsNatureName;
                        dr2["运单号"] = p.Number;
                        dr2["唛头"] = p.Marks;
                        dr2["客户"] = p.CustomerName;
                        dr2["品名"] = p.GoodsName;
                        dr2["地区"] = p.PortName;
                        // The position column is always blank.
                        dr2["位置"] = "";
                        dr2["件数"] = p.QTY;
                        dr2["重量"] = p.Weight;
                        dr2["体积"] = p.Volume;
                        dr2["包装类型"] = p.PackagingTypeName;
                        dr2["备注"] = p.Remarks;

                        dtdata.Rows.Add(dr2);
                    }

                    // The totals row is the table's last row, so it sits directly under the data.
                    // It exists only when there is at least one waybill.
                    DataRow drall = dtdata.NewRow();
                    drall["No"] = "";
                    drall["类型"] = "";
                    drall["运单号"] = "";
                    drall["唛头"] = "";
                    drall["客户"] = "";
                    drall["品名"] = "";
                    drall["地区"] = "";
                    drall["位置"] = "";
                    // Quantity, weight and volume are each summed over every waybill after going
                    // through ToolClass.Transformation.ToDecimal, then stored as text.
                    drall["件数"] = containerSendModels.SendWayBillCollection.Sum(s => ToolClass.Transformation.ToDecimal(s.QTY));
                    drall["重量"] = containerSendModels.SendWayBillCollection.Sum(s => ToolClass.Transformation.ToDecimal(s.Weight));
                    drall["体积"] = containerSendModels.SendWayBillCollection.Sum(s => ToolClass.Transformation.ToDecimal(s.Volume));
                    drall["包装类型"] = "";
                    drall["备注"] = "";
                    dtdata.Rows.Add(drall);
                }

                // Imported at A3 (row index 2), one row higher than the other layouts.
                sheet.Cells.ImportDataTable(dtdata, false, "A3");

                string fileName = System.IO.Path.GetFileName(ExportPath);
                string ext = System.IO.Path.GetExtension(ExportPath);
                resultPath = ExportPath.Replace(ext, ".xlsx");

                workbook.Save(resultPath);

            }
            catch (Exception ex)
            {

                throw ex;
            }
            return resultPath;
        }

        /// <summary>
        /// 打印柜单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerSendModels"></param>
        /// <param name="IsPrintExpress"></param>
        /// <returns></returns>
        public static string PrintCabinetList(MIROVIA.Services.LY.Model.UserSession userSession, string TemplatePath, string ExportPath, Model.ContainerSendModel containerSendModels, bool IsPrintExpress)
        {
            // Writes one row per waybill from A4, with a column set that depends on
            // userSession.LoginCompany, followed by a totals-and-remarks row. The result is the
            // saved .xlsx path; any exception is rethrown.
            string resultPath = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Aspose.Cells.Worksheet sheet = workbook.Worksheets[0];//工作表 

                // Same header as the grouped layout, except that InsideNO goes to H1.
                sheet.Cells[0, 2].PutValue(containerSendModels.ExternalNO + "/" + containerSendModels.TitleNO);
                sheet.Cells[0, 4].PutValue(containerSendModels.LoadingDate);
                sheet.Cells[0, 7].PutValue(containerSendModels.InsideNO);

                //第一步：创建C#的数据模型，DataTable
                DataTable dtdata = new DataTable();
                {
                    dtdata.Columns.Add("No", typeof(string));
                    dtdata.Columns.Add("id", typeof(string));
                    dtdata.Columns.Add("ShippingMarksNumber", typeof(string));
                    // For one company value, an extra type column sits between ShippingMarksNumber
                    // and GoodsName. This shifts every later column one place right in the sheet.
                    if (userSession != null && userSession.LoginCompany == MIROVIA.Services.LY.Model.EnumCompany.亚泽.ToString())
                    {
                        dtdata.Columns.Add("GoodsNatureName", typeof(string));
                    }

                    dtdata.Columns.Add("GoodsName", typeof(string));
                    dtdata.Columns.Add("QTY", typeof(int));
                    dtdata.Columns.Add("Volume", typeof(decimal));
                    dtdata.Columns.Add("Weight", typeof(decimal));
                    // Another company value gets a Size column after Weight, before ExpressNo and
                    // Remarks.
                    if (userSession.LoginCompany == MIROVIA.Services.LY.Model.EnumCompany.大马物流.ToString())
                    {
                        dtdata.Columns.Add("Size", typeof(string));
                    }
                    // ExpressNo is added for every company not in this exclusion list. The
                    // row-filling condition below repeats the same set in another order, and both
                    // must change together, because writing to a column that does not exist
                    // throws.
                    if (userSession != null && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.蓝翼.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.亚泽.ToString()
                    && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.银合.ToString() 
                    && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.弘丰马来.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.大马物流.ToString()
                    && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.凯普.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.弘丰.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.捷腾.ToString()&&
                    userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.六象.ToString()
                            && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.浚臣.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.正奇专线.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.志通.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.晟东.ToString()
                                && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.飞鸟.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.威达.ToString()  && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.Exteam.ToString()
                                   && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.松树.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.WQ.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.诚邦.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.东马.ToString()
                                   && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.菲律宾测试.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.菲鑫杰.ToString()
                                   && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.正奇.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.泛亚.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.SNYPOST.ToString())
                    {
                        dtdata.Columns.Add("ExpressNo", typeof(string));
                    }
                    dtdata.Columns.Add("Remarks", typeof(string));
                    // StorageDate is the last column and is typed DateTime; the string assigned to
                    // it below is converted on assignment.
                    dtdata.Columns.Add("StorageDate", typeof(System.DateTime));
                }

                int NO = 1;
                int QTY = 0;
                decimal Volume = 0;
                decimal Weight = 0;
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow dr2 = dtdata.NewRow();
                        // NO is still 1 here, so numbering is 1-based; NO resolves to the No
                        // column case-insensitively.
                        dr2["NO"] = i + NO;
                        dr2["id"] = containerSendModels.SendWayBillCollection[i].Number;
                        dr2["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        dr2["GoodsName"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        if (userSession != null && userSession.LoginCompany == MIROVIA.Services.LY.Model.EnumCompany.亚泽.ToString())
                        {
                            dr2["GoodsNatureName"] = containerSendModels.SendWayBillCollection[i].GoodsNatureName;
                        }
                        // A null quantity, volume or weight is written as 0.
                        dr2["QTY"] = containerSendModels.SendWayBillCollection[i].QTY.HasValue ? Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY) : 0;
                        dr2["Volume"] = containerSendModels.SendWayBillCollection[i].Volume.HasValue ? Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume) : 0;
                        dr2["Weight"] = containerSendModels.SendWayBillCollection[i].Weight.HasValue ? Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight) : 0;
                        if (userSession.LoginCompany == MIROVIA.Services.LY.Model.EnumCompany.大马物流.ToString())
                        {
                            dr2["Size"] = containerSendModels.SendWayBillCollection[i].Size;
                        }
                        if (userSession != null && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.蓝翼.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.亚泽.ToString()
                    && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.银合.ToString()
                    && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.弘丰马来.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.大马物流.ToString()
                    && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.凯普.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.弘丰.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.捷腾.ToString() &&
                    userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.浚臣.ToString()
                            && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.正奇专线.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.志通.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.晟东.ToString()
                             && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.泛亚.ToString()
                                && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.飞鸟.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.威达.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.Exteam.ToString()
                                   && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.松树.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.WQ.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.六象.ToString()
                                    && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.诚邦.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.东马.ToString()
                                   && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.菲律宾测试.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.菲鑫杰.ToString()
                                   && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.正奇.ToString() && userSession.LoginCompany != MIROVIA.Services.LY.Model.EnumCompany.SNYPOST.ToString())
                        {
                            dr2["ExpressNo"] = containerSendModels.SendWayBillCollection[i].ExpressNo;
                        }

                        dr2["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;
                        // Only the first ten characters of StorageDate are kept, which drops any
                        // time part after the date. StorageDate must be at least ten characters
                        // long, or Substring throws.
                        dr2["StorageDate"] = containerSendModels.SendWayBillCollection[i].StorageDate.Substring(0, 10);

                        string serialnumber = containerSendModels.SendWayBillCollection[i].SerialNumber.ToString().Split('.')[0];
                        serialnumber = serialnumber.Length < 2 ? "0" + serialnumber : serialnumber;

                        // Convert.ToInt32 and Convert.ToDecimal return 0 for a null nullable
                        // value, so the totals agree with the 0s written in the rows.
                        QTY += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        Volume += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        Weight += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);
                        dtdata.Rows.Add(dr2);
                    }
                }

                logger.Info(StringUtils.JsonToString(dtdata));
                // There is one row per waybill, so the waybill count equals the row count and the
                // totals row lands directly under the data.
                NO = containerSendModels.SendWayBillCollection.Count;

                sheet.Cells.ImportDataTable(dtdata, false, "A4");
                // Totals go under the QTY, Volume and Weight columns, found by name, so the extra
                // 亚泽 column is taken into account.
                sheet.Cells[3 + NO, dtdata.Columns.IndexOf("QTY")].PutValue(QTY);
                sheet.Cells[3 + NO, dtdata.Columns.IndexOf("Volume")].PutValue(Volume);
                sheet.Cells[3 + NO, dtdata.Columns.IndexOf("Weight")].PutValue(Weight);
                // The merge stays on A–D for every company. The QTY total at index 4, or 5 with
                // the extra type column, lies outside it.
                sheet.Cells.Merge(3 + NO, 0, 1, 4);
                sheet.Cells[3 + NO, 0].PutValue("备注：" + containerSendModels.Remarks);


                string fileName = System.IO.Path.GetFileName(ExportPath);
                string ext = System.IO.Path.GetExtension(ExportPath);
                resultPath = ExportPath.Replace(ext, ".xlsx");
                workbook.Save(resultPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return resultPath;

        }


        /// <summary>
        /// ETA柜单
        /// </summary>
        /// <returns></returns>
        public static string PrintCabinetList_ETA(MIROVIA.Services.LY.Model.UserSession userSession, string TemplatePath, string ExportPath, Model.ContainerSendModel containerSendModels, bool IsPrintExpress)
        {
            // Same layout as PrintCabinetList, except that ExpressNo is always included and there
            // is no Size column. Only the extra type column depends on the company.
            string resultPath = "";

            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Aspose.Cells.Worksheet sheet = workbook.Worksheets[0];//工作表 
                // Header layout: C1 gets ExternalNO/TitleNO, E1 the loading date and H1 InsideNO.
                sheet.Cells[0, 2].PutValue(containerSendModels.ExternalNO + "/" + containerSendModels.TitleNO);
                sheet.Cells[0, 4].PutValue(containerSendModels.LoadingDate);
                sheet.Cells[0, 7].PutValue(containerSendModels.InsideNO);

                #region 第一步：创建C#的数据模型，DataTable
                DataTable dtdata = new DataTable();
                {
                    dtdata.Columns.Add("No", typeof(string));
                    dtdata.Columns.Add("id", typeof(string));
                    dtdata.Columns.Add("ShippingMarksNumber", typeof(string));
                    // For the one company value, the type column shifts GoodsName and every later
                    // column one place right.
                    if (userSession != null && userSession.LoginCompany == MIROVIA.Services.LY.Model.EnumCompany.亚泽.ToString())
                    {
                        dtdata.Columns.Add("GoodsNatureName", typeof(string));
                    }
                    dtdata.Columns.Add("GoodsName", typeof(string));
                    dtdata.Columns.Add("QTY", typeof(int));
                    dtdata.Columns.Add("Volume", typeof(decimal));
                    dtdata.Columns.Add("Weight", typeof(decimal));
                    dtdata.Columns.Add("ExpressNo", typeof(string));
                    dtdata.Columns.Add("Remarks", typeof(string));
                    // StorageDate is the last sheet column and is converted from the assigned
                    // string to DateTime.
                    dtdata.Columns.Add("StorageDate", typeof(System.DateTime));
                }
                #endregion

                int NO = 1;
                int QTY = 0;
                decimal Volume = 0;
                decimal Weight = 0;
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {

                        DataRow dr2 = dtdata.NewRow();
                        // 1-based numbering, because NO is still 1 during the loop.
                        dr2["NO"] = i + NO;
                        dr2["id"] = containerSendModels.SendWayBillCollection[i].Number;
                        dr2["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        // Keeps the first ten characters, dropping any time part; StorageDate
                        // shorter than ten characters makes Substring throw.
                        dr2["StorageDate"] = containerSendModels.SendWayBillCollection[i].StorageDate.Substring(0, 10);
                        dr2["GoodsName"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        if (userSession != null && userSession.LoginCompany == MIROVIA.Services.LY.Model.EnumCompany.亚泽.ToString())
                        {
                            dr2["GoodsNatureName"] = containerSendModels.SendWayBillCollection[i].GoodsNatureName;
                        }
                        // A null quantity, volume or weight is written as 0.
                        dr2["QTY"] = containerSendModels.SendWayBillCollection[i].QTY.HasValue ? Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY) : 0;
                        dr2["Volume"] = containerSendModels.SendWayBillCollection[i].Volume.HasValue ? Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume) : 0;
                        dr2["Weight"] = containerSendModels.SendWayBillCollection[i].Weight.HasValue ? Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight) : 0;
                        dr2["ExpressNo"] = containerSendModels.SendWayBillCollection[i].ExpressNo;
                        dr2["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;

                        string serialnumber = containerSendModels.SendWayBillCollection[i].SerialNumber.ToString().Split('.')[0];
                        serialnumber = serialnumber.Length < 2 ? "0" + serialnumber : serialnumber;

                        // Null values convert to 0, so the totals match the row values.
                        QTY += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        Volume += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        Weight += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);
                        dtdata.Rows.Add(dr2);
                    }
                }
                // One row per waybill, so the totals row goes directly under the last data row.
                NO = containerSendModels.SendWayBillCollection.Count;

                //把数据加载到sheet1中
                sheet.Cells.ImportDataTable(dtdata, false, "A4");
                // Totals are placed by column name. Without the type column, QTY is at index 4
                // (column E); with it, QTY is at index 5 (column F).
                sheet.Cells[3 + NO, dtdata.Columns.IndexOf("QTY")].PutValue(QTY);
                sheet.Cells[3 + NO, dtdata.Columns.IndexOf("Volume")].PutValue(Volume);
                sheet.Cells[3 + NO, dtdata.Columns.IndexOf("Weight")].PutValue(Weight);
                // Columns A–D of the totals row are merged, and the remarks after 备注： are written
                // there.
                sheet.Cells.Merge(3 + NO, 0, 1, 4);
                sheet.Cells[3 + NO, 0].PutValue("备注：" + containerSendModels.Remarks);


                string fileName = System.IO.Path.GetFileName(ExportPath);
                string ext = System.IO.Path.GetExtension(ExportPath);
                resultPath = ExportPath.Replace(ext, ".xlsx");
                workbook.Save(resultPath);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return resultPath;

        }

    }
}
