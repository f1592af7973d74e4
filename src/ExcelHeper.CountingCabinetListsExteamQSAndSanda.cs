/*
 * Fills Aspose.Cells Excel templates with container loading, clearance and unloading lists, saves
 * each workbook as an .xlsx derived from ExportPath and returns that saved path. Each method opens
 * the template at TemplatePath and writes header values into fixed cells. It then builds a
 * DataTable whose column order must match the template's columns and imports it without a header
 * row at a fixed anchor cell. Totals go either into an appended summary row or into cells below
 * the data. The _Exteam methods read a DataSet (table 0 for container header fields, table 1 for
 * item rows), the list methods taking a ContainerSendModel read its SendWayBillCollection, and
 * PrintWaybillVolumeList_QS copies table 0 as it stands. Only PrintCountingCabinetList_Exteam
 * splits items into one worksheet per mark and passes the saved file to TranferExcelToPDF.
 */
using Aspose.Cells;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {


        /// <summary>
        /// Writes one worksheet per distinct FMARKS value of ds.Tables[1], each holding only that
        /// mark's rows plus a summary row, and repeats the container header from ds.Tables[0] on
        /// every sheet. It saves the workbook as .xlsx, then hands it to TranferExcelToPDF and
        /// returns the .xlsx path.
        /// </summary>
        public static string PrintCountingCabinetList_Exteam(UserSession userSession, string TemplatePath, string ExportPath, DataSet ds, InsideNOCollectionModel insideNOCollectionModel)
        {
            string ExportFileRelativePath = "";
            try
            {
                DataTable dtshipList = ds.Tables[1];
                Workbook book = new Workbook(TemplatePath);
                #region 追加sheet

                // A DataRow indexer returns DBNull rather than null, so DBNull marks pass this
                // filter and become an empty-string entry; Distinct then collapses entries that
                // gs's equality treats as equal.
                List<gs<string>> listships = dtshipList.AsEnumerable().Where(item => item["FMARKS"] != null).Select(item => new gs<string>(item["FMARKS"].ToString() ?? string.Empty))?.Distinct().ToList();
                if (listships != null && listships.Count > 0)
                {
                    // Adds Count-1 copies of the first sheet so that sheets 0..Count-1 exist for
                    // the loop below; this relies on the template's first sheet being its only
                    // sheet, since AddCopy appends after any existing ones. With no marks nothing
                    // is copied, the fill loop never runs, and the template is saved unchanged.
                    for (int i = 0; i < listships.Count - 1; i++)
                    {
                        book.Worksheets.AddCopy(0);
                    }
                }
                #endregion

                #region 添加数据

                for (int i = 0; i < listships.Count; i++)
                {
                    Aspose.Cells.Worksheet sheet = book.Worksheets[i];

                    // The header comes from the first row of table 0 and is written again on every
                    // sheet; when table 0 is empty the title cells keep whatever the template
                    // holds.
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        var row0 = ds.Tables[0].Rows[0];
                        // A blank FINSIDENO gives an empty title rather than the fixed suffix
                        // alone, e.g. "A123" becomes "A123" followed by the suffix, while "" stays
                        // "".
                        string c = string.IsNullOrWhiteSpace(ConvertDBNull(row0["FINSIDENO"], "")) ? "" : ConvertDBNull(row0["FINSIDENO"], "") + "柜装柜清单";
                        // The ETA line is only labelled when a date string comes back, so a
                        // missing arrival date leaves A2 empty instead of showing a bare label.
                        string d = string.IsNullOrWhiteSpace(ConvertToDatetimeString(row0["FESTIMATEDARRIVALDATE"], "yyyy-MM-dd")) ? "" : "预计到港日期(ETA):" + ConvertToDatetimeString(row0["FESTIMATEDARRIVALDATE"], "yyyy-MM-dd");
                        sheet.Cells[0, 0].PutValue(c);
                        sheet.Cells[1, 0].PutValue(d);
                    }

                    // The table and all three running totals are declared inside the sheet loop,
                    // so each sheet's summary row covers only its own mark.
                    DataTable table = new DataTable();
                    int count = 1;
                    int ctnstotal = 0;
                    decimal M3total = 0;
                    decimal tgwtotal = 0;
                    DataRow insertRow;
                    #region 组装表格

                    // The fourteen columns map in order onto template columns A to N, so adding,
                    // removing or reordering one shifts every later value into a different Excel
                    // column.
                    table.Columns.Add("SIN", typeof(string));
                    table.Columns.Add("Marking", typeof(string));
                    table.Columns.Add("Ref", typeof(string));
                    table.Columns.Add("Deliverer", typeof(string));
                    table.Columns.Add("DeliveryNo", typeof(string));
                    table.Columns.Add("ChineseName", typeof(string));
                    table.Columns.Add("Ctns", typeof(string));
                    table.Columns.Add("Lengtd", typeof(string));
                    table.Columns.Add("Widtd", typeof(string));
                    table.Columns.Add("High", typeof(string));
                    table.Columns.Add("TGW", typeof(string));
                    table.Columns.Add("M3", typeof(string));
                    table.Columns.Add("IsSensitive", typeof(string));
                    table.Columns.Add("RMK", typeof(string));

                    if (dtshipList != null && dtshipList.Rows.Count > 0)
                    {
                        // Comparing ToString() values means rows whose FMARKS is DBNull match the
                        // empty-string mark created above.
                        var filteredRows = dtshipList.AsEnumerable()
                            .Where(row => row["FMARKS"].ToString() == listships[i].Marks);


                        // CopyToDataTable throws InvalidOperationException on an empty sequence,
                        // so this relies on at least one row carrying the sheet's mark.
                        var result = filteredRows.CopyToDataTable();
                        for (int j = 0; j < result.Rows.Count; j++)
                        {
                            #region 赋值 

                            DataRow drows = result.Rows[j];

                            // Quantities are summed through the int overload of ConvertDBNull, so
                            // a DBNull FQTY counts as 0 in the carton total.
                            ctnstotal += ConvertDBNull(drows["FQTY"], 0);

                            string volumeStr = ConvertDBNull(drows["FVOLUME"], "0");
                            // Convert.ToDecimal parses with the current culture and throws
                            // FormatException on non-numeric text, which aborts the whole export;
                            // e.g. volumes "0.5" and "1.25" give M3total 1.75.
                            M3total += Convert.ToDecimal(ConvertDBNull(drows["FVOLUME"], "0"));
                            tgwtotal += Convert.ToDecimal(ConvertDBNull(drows["FWEIGHT"], "0"));

                            var warePack = table.NewRow();
                            string FSTORAGEDATE = ConvertDBNull(drows["FSTORAGEDATE"], "");
                            // A non-blank storage date must parse with Convert.ToDateTime or the
                            // export throws; a blank value stays blank rather than becoming a
                            // default date.
                            FSTORAGEDATE = string.IsNullOrWhiteSpace(FSTORAGEDATE) ? "" : Convert.ToDateTime(FSTORAGEDATE).ToString("yyyy-MM-dd");

                            warePack["SIN"] = FSTORAGEDATE;
                            warePack["Marking"] = ConvertDBNull(drows["FMARKS"], "");
                            warePack["Ref"] = ConvertDBNull(drows["FNUMBER"], "");
                            warePack["Deliverer"] = ConvertDBNull(drows["FDELIVERYEXPRESSCOMPANY"], "");
                            warePack["DeliveryNo"] = ConvertDBNull(drows["FEXPRESSNUMBER"], "");
                            warePack["ChineseName"] = ConvertDBNull(drows["FGOODSNAME"], "");
                            warePack["Ctns"] = ConvertDBNull(drows["FQTY"], "");
                            // Dimensions and weight go through Transformation.ToDecimal with 2 as
                            // the second argument, volume with 3, and the summary row below uses
                            // the same arguments so totals and detail rows line up.
                            warePack["Lengtd"] = Transformation.ToDecimal(ConvertDBNull(drows["FLENGTH"], ""), 2);
                            warePack["Widtd"] = Transformation.ToDecimal(ConvertDBNull(drows["FWIDTH"], ""), 2);
                            warePack["High"] = Transformation.ToDecimal(ConvertDBNull(drows["FHEIGHT"], ""), 2);
                            warePack["TGW"] = Transformation.ToDecimal(ConvertDBNull(drows["FWEIGHT"], ""), 2);
                            warePack["M3"] = Transformation.ToDecimal(ConvertDBNull(drows["FVOLUME"], ""), 3);
                            // Any goods-nature name containing the marker text gives the bilingual
                            // yes label; every other value, including a blank one, gives the no
                            // label.
                            warePack["IsSensitive"] = ConvertDBNull(drows["GOODSNATURENAME"], "").Contains("敏感") ? "是/Yes" : "否/No";
                            warePack["RMK"] = ConvertDBNull(drows["FREMARKS"], "");
                            table.Rows.Add(warePack);
                            #endregion
                        }
                    }

                    // The summary row sets only Marking, Ctns, TGW and M3; the other columns stay
                    // DBNull and import as empty cells directly under the last data row.
                    insertRow = table.NewRow();
                    insertRow["Marking"] = "汇总";
                    insertRow["Ctns"] = ctnstotal;
                    insertRow["TGW"] = Transformation.ToDecimal(tgwtotal, 2);
                    insertRow["M3"] = Transformation.ToDecimal(M3total, 3);
                    table.Rows.Add(insertRow);
                    #endregion

                    #region 实例化Excel模板
                    count = dtshipList.Rows.Count;
                    // With isFieldNameShown false no header row is written, so the first data row
                    // lands on Excel row 5 and template rows 1 to 4 keep their layout.
                    sheet.Cells.ImportDataTable(table, false, "A5");
                    #endregion
                }
                #endregion
                string fileshortname = Path.GetFileName(ExportPath);
                string extensions = Path.GetExtension(ExportPath);
                // string.Replace swaps every occurrence of the extension in the path, e.g.
                // "C:\exp\list.xls" becomes "C:\exp\list.xlsx"; a path with no extension makes
                // GetExtension return "" and Replace then throws ArgumentException.
                ExportFileRelativePath = ExportPath.Replace(extensions, ".xlsx");//.xlsx

                book.Save(ExportFileRelativePath);


                // The file is converted after it has been saved, and the returned value is still
                // the .xlsx path rather than the PDF.
                TranferExcelToPDF(ExportFileRelativePath);


            }
            catch (Exception ex)
            {
                // Any failure, including a parse error in one row, ends the export with the
                // exception reaching the caller.
                throw ex;
            }
            return ExportFileRelativePath;

        }

        /// <summary>
        /// Writes every item row with a non-blank mark onto the template's first sheet in one
        /// table, with no split by mark and no PDF step. It fills header cells from ds.Tables[0]
        /// and appends a single summary row.
        /// </summary>
        public static string PrintCountingCabinetListNew_Exteam(UserSession userSession, string TemplatePath, string ExportPath, DataSet ds, InsideNOCollectionModel insideNOCollectionModel)
        {
            string ExportFileRelativePath = "";
            try
            {
                DataTable dtshipList = ds.Tables[1];
                Workbook book = new Workbook(TemplatePath);
                List<gs<string>> listships = dtshipList.AsEnumerable().Where(item => item["FMARKS"] != null).Select(item => new gs<string>(item["FMARKS"].ToString() ?? string.Empty))?.Distinct().ToList();
                // This list is built from every row of table 1 including DBNull marks, so the
                // check fails only when table 1 has no rows at all.
                if (listships == null || listships.Count <= 0)
                {
                    throw new Exception("没有要导出的数据");
                }
                Worksheet sheet = book.Worksheets[0];

                if (ds.Tables[0].Rows.Count > 0)
                {
                    var row0 = ds.Tables[0].Rows[0];
                    string d = string.IsNullOrWhiteSpace(ConvertToDatetimeString(row0["FESTIMATEDARRIVALDATE"], "yyyy-MM-dd")) ? "" : ConvertToDatetimeString(row0["FESTIMATEDARRIVALDATE"], "yyyy-MM-dd");
                    // Cell indexes are zero-based: [0,9] is J1, [0,2] is C1, [0,16] is Q1, [1,12]
                    // is M2 and [3,12] is M4, all fixed positions in the template's header block.
                    sheet.Cells[0, 9].PutValue(ConvertDBNull(row0["FEXTERNALNO"], ""));
                    sheet.Cells[0, 2].PutValue(ConvertDBNull(row0["FINSIDENO"], ""));
                    sheet.Cells[0, 16].PutValue(ConvertDBNull(row0["FTITLENO"], ""));
                    sheet.Cells[1, 2].PutValue(ConvertToDatetimeString(row0["FLOADINGDATE"], "yyyy-MM-dd") ?? "");
                    // The same loading date is written twice, once as a yyyy-MM-dd date and once
                    // through the "T" format string, into separate header cells.
                    sheet.Cells[1, 12].PutValue(ConvertToDatetimeString(row0["FLOADINGDATE"], "T") ?? "");
                    sheet.Cells[3, 2].PutValue(ConvertDBNull(row0["FREMARKS"], ""));
                    sheet.Cells[3, 12].PutValue(d);
                }
                DataTable table = new DataTable();
                int count = 1;
                int ctnstotal = 0;
                decimal M3total = 0;
                decimal tgwtotal = 0;
                DataRow insertRow;
                #region 组装表格

                // The 21 columns map in order onto template columns A to U; unlike the first
                // method, M3 comes before TGW here.
                table.Columns.Add("SIN", typeof(string));
                table.Columns.Add("DeliveryRemark", typeof(string));
                table.Columns.Add("Compartment", typeof(string));
                table.Columns.Add("Marking", typeof(string));
                table.Columns.Add("CTN", typeof(string));
                table.Columns.Add("Ref", typeof(string));
                table.Columns.Add("Deliverer", typeof(string));
                table.Columns.Add("DeliveryNo", typeof(string));
                table.Columns.Add("OrderNo", typeof(string));
                table.Columns.Add("ChineseName", typeof(string));
                table.Columns.Add("Packing", typeof(string));
                table.Columns.Add("Material", typeof(string));
                table.Columns.Add("Ctns", typeof(string));
                table.Columns.Add("Lengtd", typeof(string));
                table.Columns.Add("Widtd", typeof(string));
                table.Columns.Add("High", typeof(string));
                table.Columns.Add("M3", typeof(string));
                table.Columns.Add("TGW", typeof(string));
                table.Columns.Add("IsSensitive", typeof(string));
                table.Columns.Add("Amount", typeof(string));
                table.Columns.Add("ContainerNumber", typeof(string));

                #endregion

                if (dtshipList != null && dtshipList.Rows.Count > 0)
                {
                    // Rows with blank or whitespace marks are dropped; if every row is blank,
                    // CopyToDataTable throws InvalidOperationException on the empty sequence.
                    var result = dtshipList.AsEnumerable().Where(e => !string.IsNullOrWhiteSpace(e["FMARKS"].ToString())).CopyToDataTable();
                    for (int j = 0; j < result.Rows.Count; j++)
                    {
                        #region 赋值 

                        DataRow drows = result.Rows[j];

                        ctnstotal += ConvertDBNull(drows["FQTY"], 0);

                        string volumeStr = ConvertDBNull(drows["FVOLUME"], "0");
                        M3total += Convert.ToDecimal(ConvertDBNull(drows["FVOLUME"], "0"));
                        tgwtotal += Convert.ToDecimal(ConvertDBNull(drows["FWEIGHT"], "0"));

                        var warePack = table.NewRow();
                        string FSTORAGEDATE = ConvertDBNull(drows["FSTORAGEDATE"], "");
                        FSTORAGEDATE = string.IsNullOrWhiteSpace(FSTORAGEDATE) ? "" : Convert.ToDateTime(FSTORAGEDATE).ToString("yyyy-MM-dd");

                        warePack["SIN"] = FSTORAGEDATE;
                        warePack["Marking"] = ConvertDBNull(drows["FMARKS"], "");
                        warePack["Ref"] = ConvertDBNull(drows["FNUMBER"], "");
                        warePack["Deliverer"] = ConvertDBNull(drows["FDELIVERYEXPRESSCOMPANY"], "");
                        warePack["DeliveryNo"] = ConvertDBNull(drows["FEXPRESSNUMBER"], "");
                        warePack["ChineseName"] = ConvertDBNull(drows["FGOODSNAME"], "");
                        warePack["Ctns"] = ConvertDBNull(drows["FQTY"], "");
                        warePack["Lengtd"] = Transformation.ToDecimal(ConvertDBNull(drows["FLENGTH"], ""), 2);
                        warePack["Widtd"] = Transformation.ToDecimal(ConvertDBNull(drows["FWIDTH"], ""), 2);
                        warePack["High"] = Transformation.ToDecimal(ConvertDBNull(drows["FHEIGHT"], ""), 2);
                        warePack["TGW"] = Transformation.ToDecimal(ConvertDBNull(drows["FWEIGHT"], ""), 2);
                        warePack["M3"] = Transformation.ToDecimal(ConvertDBNull(drows["FVOLUME"], ""), 3);
                        warePack["IsSensitive"] = ConvertDBNull(drows["GOODSNATURENAME"], "").Contains("敏感") ? "是/Yes" : "否/No";
                        warePack["Packing"] = ConvertDBNull(drows["PACKAGINGNAME"], "");
                        warePack["Material"] = ConvertDBNull(drows["MATERIALQUALITYNAME"], "");
                        warePack["Amount"] = ConvertDBNull(drows["FTOTALAMOUNT"], "");
                        // The source table must carry this non-ASCII column name exactly, or the
                        // DataRow indexer throws ArgumentException.
                        warePack["ContainerNumber"] = ConvertDBNull(drows["货柜序号"], "");
                        warePack["DeliveryRemark"] = ConvertDBNull(drows["FREMARKS"], "");
                        warePack["Compartment"] = ConvertDBNull(drows["FSHELFNO"], "");
                        // The carton label always starts with "1/", e.g. expressQty 3 gives "1/3"
                        // and a DBNull expressQty gives "1/".
                        warePack["CTN"] = "1/" + ConvertDBNull(drows["expressQty"], "");
                        // FNUMBER feeds both the Ref and the OrderNo columns, so both cells show
                        // the same value.
                        warePack["OrderNo"] = ConvertDBNull(drows["FNUMBER"], "");
                        table.Rows.Add(warePack);
                        #endregion
                    }
                }

                insertRow = table.NewRow();
                insertRow["Marking"] = "汇总";
                insertRow["Ctns"] = ctnstotal;
                insertRow["TGW"] = Transformation.ToDecimal(tgwtotal, 2);
                insertRow["M3"] = Transformation.ToDecimal(M3total, 3);
                table.Rows.Add(insertRow);


                #region 实例化Excel模板
                count = dtshipList.Rows.Count;
                // Import starts at A7 without a header row, leaving template rows 1 to 6 for the
                // header block filled above.
                sheet.Cells.ImportDataTable(table, false, "A7");
                #endregion

                string fileshortname = Path.GetFileName(ExportPath);
                string extensions = Path.GetExtension(ExportPath);
                ExportFileRelativePath = ExportPath.Replace(extensions, ".xlsx");//.xlsx

                book.Save(ExportFileRelativePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ExportFileRelativePath;
        }

        /// <summary>
        /// Copies ds.Tables[0] onto the template's first sheet as it stands, with no totals, so the
        /// query's column order decides which Excel column each value lands in.
        /// </summary>
        public static string PrintWaybillVolumeList_QS(UserSession userSession, string TemplatePath, string ExportPath,DataSet ds, InsideNOCollectionModel insideNOCollectionModel)
        {
            string ExportFileRelativePath = "";
            try
            {
                DataTable dtwareList = ds.Tables[0];
                Workbook book = new Workbook(TemplatePath);
                Aspose.Cells.Worksheet sheet = book.Worksheets[0];

                #region 添加数据
                int count = 1;
                int itotal = 0;
                decimal M3total = 0;
                decimal tgwtotal = 0;

                count = dtwareList.Rows.Count;
                // Columns of the source table fill A, B, C and onward in their DataTable order,
                // and rows start on Excel row 7 with no header row.
                sheet.Cells.ImportDataTable(dtwareList, false, "A7");

                #endregion

                string fileshortname = Path.GetFileName(ExportPath);
                string extensions = Path.GetExtension(ExportPath);
                // Uses the same extension swap as the other methods, so an ExportPath without an
                // extension throws here.
                ExportFileRelativePath = ExportPath.Replace(extensions, ".xlsx");//.xlsx

                book.Save(ExportFileRelativePath);



            }
            catch (Exception ex)
            {

                throw ex;
            }
            return ExportFileRelativePath;

        }

        #region 清关清单
        /// <summary>
        /// Builds a clearance list from the model's waybill collection: a one-line header, one
        /// numbered row per waybill, and quantity, volume and weight totals in cells below the
        /// data.
        /// </summary>
        public static string PrintCountingCabinetList_QS(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            string ExportFileRelativePath = "";
            try
            {
                Workbook book = new Workbook(TemplatePath);

                Aspose.Cells.Worksheet sheet = book.Worksheets[0];
                // The header is assembled with composite formatting, so LoadingDate appears
                // through its own ToString and null properties leave empty slots.
                string headerValue = string.Format("No:{0}    {1}装柜   柜号:{2}    封号:{3}", containerSendModels.InsideNO, containerSendModels.LoadingDate, containerSendModels.ExternalNO, containerSendModels.TitleNO);
                sheet.Cells[0, 0].PutValue(headerValue);
                #region 添加数据
                DataTable table = new DataTable();

                // Ten columns fill A to J; the totals below write to column indexes 3, 4 and 7, so
                // Volume must stay in D, QTY in E and Weight in H.
                table.Columns.Add("No", typeof(string));
                table.Columns.Add("Number", typeof(string));
                table.Columns.Add("ShippingMarksNumber", typeof(string));
                table.Columns.Add("Volume", typeof(string));
                table.Columns.Add("QTY", typeof(string));
                table.Columns.Add("RealityQTY", typeof(string));
                table.Columns.Add("GoodsName", typeof(string));
                table.Columns.Add("Weight", typeof(string));
                table.Columns.Add("Remarks", typeof(string));
                table.Columns.Add("SalerName", typeof(string));

                int count = 1;
                int itotal = 0;
                decimal M3total = 0;
                decimal tgwtotal = 0;
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {

                        var warePack = table.NewRow();
                        // DataColumnCollection lookups are case-insensitive when names are unique,
                        // so "NO" resolves to the "No" column; with count still 1 the serial
                        // numbers run 1, 2, 3 and so on.
                        warePack["NO"] = i + count;
                        warePack["Number"] = containerSendModels.SendWayBillCollection[i].Number;
                        warePack["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        warePack["GoodsName"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        // Zero or negative values are shown as blank cells but are still added to
                        // the totals below.
                        warePack["QTY"] = containerSendModels.SendWayBillCollection[i].QTY > 0 ? containerSendModels.SendWayBillCollection[i].QTY.ToString() : "";
                        warePack["RealityQTY"] = "";
                        warePack["Volume"] = containerSendModels.SendWayBillCollection[i].Volume > 0 ? containerSendModels.SendWayBillCollection[i].Volume.ToString() : "";
                        warePack["Weight"] = containerSendModels.SendWayBillCollection[i].Weight > 0 ? containerSendModels.SendWayBillCollection[i].Weight.ToString() : "";
                        warePack["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;
                        warePack["SalerName"] = containerSendModels.SendWayBillCollection[i].SalerName;
                        itotal += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        M3total += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        tgwtotal += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);
                        table.Rows.Add(warePack);


                    }
                }
                // count is reused here as the number of waybills, so it now locates the totals row
                // rather than acting as the serial offset.
                count = containerSendModels.SendWayBillCollection.Count;
                sheet.Cells.ImportDataTable(table, false, "A3");
                // Data starts at row index 2 (Excel row 3); with 4 waybills it fills Excel rows 3
                // to 6 and the totals go to row index 7, Excel row 8, under QTY in E.
                sheet.Cells[(3 + count), 4].PutValue(itotal);
                sheet.Cells[(3 + count), 3].PutValue(M3total);
                sheet.Cells[(3 + count), 7].PutValue(tgwtotal);
                #endregion

                string fileshortname = Path.GetFileName(ExportPath);
                string extensions = Path.GetExtension(ExportPath);
                ExportFileRelativePath = ExportPath.Replace(extensions, ".xlsx");//.xlsx

                book.Save(ExportFileRelativePath);



            }
            catch (Exception ex)
            {

                throw ex;
            }
            return ExportFileRelativePath;
        }
        #endregion

        #region 清关清单
        /// <summary>
        /// Produces its output exactly the way PrintCountingCabinetList_QS does, so any difference
        /// between the two results comes from the template passed in.
        /// </summary>
        public static string PrintCountingCabinetList_Sanda(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            string ExportFileRelativePath = "";
            try
            {
                Workbook book = new Workbook(TemplatePath);

                Aspose.Cells.Worksheet sheet = book.Worksheets[0];
                string headerValue = string.Format("No:{0}    {1}装柜   柜号:{2}    封号:{3}", containerSendModels.InsideNO, containerSendModels.LoadingDate, containerSendModels.ExternalNO, containerSendModels.TitleNO);
                sheet.Cells[0, 0].PutValue(headerValue);
                #region 添加数据
                DataTable table = new DataTable();

                table.Columns.Add("No", typeof(string));
                table.Columns.Add("Number", typeof(string));
                table.Columns.Add("ShippingMarksNumber", typeof(string));
                table.Columns.Add("Volume", typeof(string));
                table.Columns.Add("QTY", typeof(string));
                table.Columns.Add("RealityQTY", typeof(string));
                table.Columns.Add("GoodsName", typeof(string));
                table.Columns.Add("Weight", typeof(string));
                table.Columns.Add("Remarks", typeof(string));
                table.Columns.Add("SalerName", typeof(string));

                int count = 1;
                int itotal = 0;
                decimal M3total = 0;
                decimal tgwtotal = 0;
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {

                        var warePack = table.NewRow();
                        // The "NO" key resolves to the "No" column case-insensitively and gives
                        // 1-based serial numbers because count is still 1.
                        warePack["NO"] = i + count;
                        warePack["Number"] = containerSendModels.SendWayBillCollection[i].Number;
                        warePack["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        warePack["GoodsName"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        // Blank cells for zero or negative quantity, volume and weight still feed
                        // the totals written below.
                        warePack["QTY"] = containerSendModels.SendWayBillCollection[i].QTY > 0 ? containerSendModels.SendWayBillCollection[i].QTY.ToString() : "";
                        warePack["RealityQTY"] = "";
                        warePack["Volume"] = containerSendModels.SendWayBillCollection[i].Volume > 0 ? containerSendModels.SendWayBillCollection[i].Volume.ToString() : "";
                        warePack["Weight"] = containerSendModels.SendWayBillCollection[i].Weight > 0 ? containerSendModels.SendWayBillCollection[i].Weight.ToString() : "";
                        warePack["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;
                        warePack["SalerName"] = containerSendModels.SendWayBillCollection[i].SalerName;
                        itotal += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        M3total += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        tgwtotal += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);
                        table.Rows.Add(warePack);


                    }
                }
                count = containerSendModels.SendWayBillCollection.Count;
                sheet.Cells.ImportDataTable(table, false, "A3");
                // Totals land at row index 3+count, e.g. 2 waybills fill Excel rows 3 and 4 and
                // put totals on Excel row 6 in columns E, D and H.
                sheet.Cells[(3 + count), 4].PutValue(itotal);
                sheet.Cells[(3 + count), 3].PutValue(M3total);
                sheet.Cells[(3 + count), 7].PutValue(tgwtotal);
                #endregion

                string fileshortname = Path.GetFileName(ExportPath);
                string extensions = Path.GetExtension(ExportPath);
                ExportFileRelativePath = ExportPath.Replace(extensions, ".xlsx");//.xlsx

                book.Save(ExportFileRelativePath);



            }
            catch (Exception ex)
            {

                throw ex;
            }
            return ExportFileRelativePath;
        }
        #endregion

        #region 卸柜清单
        /// <summary>
        /// Builds an unloading list with the inside number in B1, one numbered row per waybill and
        /// quantity and volume totals below; weight is neither listed nor totalled.
        /// </summary>
        public static string PrintUnloadingList_QS(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            string ExportFileRelativePath = "";
            try
            {
                Workbook book = new Workbook(TemplatePath);

                Aspose.Cells.Worksheet sheet = book.Worksheets[0];
                sheet.Cells[0, 1].PutValue(containerSendModels.InsideNO);
                #region 添加数据
                DataTable table = new DataTable();
                // The six columns fill A to F, and the totals below target index 2 (C, QTY) and 3
                // (D, Volume), so those two columns must keep their positions.
                table.Columns.Add("No", typeof(string));
                table.Columns.Add("ShippingMarksNumber", typeof(string));
                table.Columns.Add("QTY", typeof(string));
                table.Columns.Add("Volume", typeof(string));
                table.Columns.Add("IsDamaged", typeof(string));
                table.Columns.Add("Remarks", typeof(string));

                int count = 1;
                int itotal = 0;
                decimal M3total = 0;
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {

                        var warePack = table.NewRow();
                        warePack["NO"] = i + count;
                        warePack["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        // As in the clearance list, zero or negative values show as blank but are
                        // still summed into the totals.
                        warePack["QTY"] = containerSendModels.SendWayBillCollection[i].QTY > 0 ? containerSendModels.SendWayBillCollection[i].QTY.ToString() : "";
                        warePack["Volume"] = containerSendModels.SendWayBillCollection[i].Volume > 0 ? containerSendModels.SendWayBillCollection[i].Volume.ToString() : "";

                        warePack["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;
                        itotal += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        M3total += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        table.Rows.Add(warePack);


                    }
                }
                count = containerSendModels.SendWayBillCollection.Count;
                sheet.Cells.ImportDataTable(table, false, "A3");
                // With 3 waybills the data fills Excel rows 3 to 5 and the totals go to row index
                // 6, Excel row 7, in C and D.
                sheet.Cells[(3 + count), 2].PutValue(itotal);
                sheet.Cells[(3 + count), 3].PutValue(M3total);

                #endregion

                string fileshortname = Path.GetFileName(ExportPath);
                string extensions = Path.GetExtension(ExportPath);
                // The same extension swap as the other methods decides the saved and returned
                // path.
                ExportFileRelativePath = ExportPath.Replace(extensions, ".xlsx");//.xlsx

                book.Save(ExportFileRelativePath);



            }
            catch (Exception ex)
            {

                throw ex;
            }
            return ExportFileRelativePath;
        }
        #endregion
    }
}
