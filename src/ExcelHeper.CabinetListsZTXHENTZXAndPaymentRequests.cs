/*
 * Fills Excel templates with Aspose.Cells for container loading lists and payment requests. Each
 * method opens the template at TemplatePath and writes header cells on the first worksheet. It
 * then builds a DataTable from the supplied model, logs it as JSON, and imports it without a
 * header row at a fixed anchor cell. Where there are totals, their rows and merges are placed by
 * counting the imported rows. The workbook is saved next to ExportPath with a .xlsx extension and
 * that path is returned. The column order of each DataTable decides which template column each
 * value lands in, so the tables and templates must change together.
 */
using Aspose.Cells;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System.IO;


namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// 打印装柜清单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerSendModels"></param>
        /// <param name="IsPrintExpress"></param>
        /// <returns></returns>
        public static string PrintCabinetList_ZT(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels, bool IsPrintExpress)
        {
            string path = "";
            try
            {
                // The template is only read here; all output goes to the path built at the end, so
                // the template file itself is left unchanged.
                Workbook workbook = new Workbook(TemplatePath);

                Worksheet worksheet = workbook.Worksheets[0];

                // Row 0, column 1 (cell B1) gets the loading date followed by the list title.
                worksheet.Cells[0, 1].PutValue(containerSendModels.LoadingDate + "装柜清单 ");


                DataTable dtone = new DataTable();


                // Column order maps to sheet columns from A: Number A, Marks B, QTY C, GoodsName
                // D, Volume E, Weight F, Remarks G. The totals written below use columns 2, 4 and
                // 5, which are QTY, Volume and Weight.
                dtone.Columns.Add("Number", typeof(string));
                dtone.Columns.Add("Marks", typeof(string));
                dtone.Columns.Add("QTY", typeof(int));
                dtone.Columns.Add("GoodsName", typeof(string));
                dtone.Columns.Add("Volume", typeof(decimal));
                dtone.Columns.Add("Weight", typeof(decimal));
                dtone.Columns.Add("Remarks", typeof(string));
                // An eighth column H exists only for the listed company values, holding either the
                // clearance way or the declared value; for any other company the table has seven
                // columns.
                if (userSession.LoginCompany == "松树" || userSession.LoginCompany == "WQ" || userSession.LoginCompany == "泛亚")
                {
                    dtone.Columns.Add("ClearanceWayName", typeof(string));
                }else if(userSession.LoginCompany== "志通")
                {
                    dtone.Columns.Add("ActualDeclaredValue", typeof(decimal));
                }

                int a = 1;
                int total_Num = 0;
                decimal total_V = 0;
                decimal total_W = 0;
                // Waybills are grouped by ShippingMarksNumber into this list. Its entries are the
                // same objects as in the input collection, so the merging below changes the
                // caller's first waybill for each mark.
                List<SendWaybillModel> SendWayBillCollection = new List<SendWaybillModel>();
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    foreach (SendWaybillModel sendItem in containerSendModels.SendWayBillCollection)
                    {

                        // Each item is compared against every entry kept so far. Null marks
                        // compare equal to each other, so all waybills without a mark merge into
                        // one row.
                        var tempList = SendWayBillCollection.Where(item => item.ShippingMarksNumber == sendItem.ShippingMarksNumber).ToList();
                        if (tempList.Count == 0)
                        {
                            //只有第一条记录才需要放到临时列表中
                            SendWayBillCollection.Add(sendItem);
                        }
                        else
                        {
                            // This finds the entry kept for the same mark.
                            var index = SendWayBillCollection.FindIndex(item => item.ShippingMarksNumber == tempList[0].ShippingMarksNumber);
                            // Example: waybills A (goods X) and B (goods Y) with the same mark
                            // become Number "A,B" and GoodsName "X,Y". Remarks, ClearanceWayName
                            // and ActualDeclaredValue keep the first waybill's values.
                            SendWayBillCollection[index].Number = SendWayBillCollection[index].Number + "," + sendItem.Number;
                            SendWayBillCollection[index].GoodsName = SendWayBillCollection[index].GoodsName + "," + sendItem.GoodsName;
                            // These are nullable sums. A null side counts as 0, and the result
                            // stays null only when both sides are null, which then prints 0 for
                            // the field (lines 92–95). For example, QTY 5 plus a null QTY gives 5.
                            SendWayBillCollection[index].QTY = (SendWayBillCollection[index].QTY.HasValue || sendItem.QTY.HasValue) ? (SendWayBillCollection[index].QTY ?? 0) + (sendItem.QTY ?? 0) : SendWayBillCollection[index].QTY;
                            SendWayBillCollection[index].Volume = (SendWayBillCollection[index].Volume.HasValue || sendItem.Volume.HasValue) ? (SendWayBillCollection[index].Volume ?? 0) + (sendItem.Volume ?? 0) : SendWayBillCollection[index].Volume;
                            SendWayBillCollection[index].Weight = (SendWayBillCollection[index].Weight.HasValue || sendItem.Weight.HasValue) ? (SendWayBillCollection[index].Weight ?? 0) + (sendItem.Weight ?? 0) : SendWayBillCollection[index].Weight;

                        }
                    }
                    // There is one row per distinct mark, in the order in which each mark first
                    // appears.
                    foreach (SendWaybillModel sendItem in SendWayBillCollection)
                    {
                        DataRow dr = dtone.NewRow();
                        dr["Number"] = sendItem.Number;
                        dr["Marks"] = sendItem.ShippingMarksNumber;
                        dr["QTY"] = sendItem.QTY.HasValue ? Convert.ToInt32(sendItem.QTY) : 0;
                        dr["GoodsName"] = sendItem.GoodsName;
                        dr["Volume"] = sendItem.Volume.HasValue ? Convert.ToDecimal(sendItem.Volume) : 0;
                        dr["Weight"] = sendItem.Weight.HasValue ? Convert.ToDecimal(sendItem.Weight) : 0;
                        dr["Remarks"] = sendItem.Remarks;
                        // The column check must match the one at the table definition, since
                        // writing to a column that was not added throws.
                        if (userSession.LoginCompany == "松树" || userSession.LoginCompany == "WQ" || userSession.LoginCompany== "泛亚")
                        {
                            dr["ClearanceWayName"] = sendItem.ClearanceWayName;
                        }else if(userSession.LoginCompany == "志通")
                        {
                            dr["ActualDeclaredValue"] = sendItem.ActualDeclaredValue.HasValue ? Convert.ToDecimal(sendItem.ActualDeclaredValue) : 0;
                        }

                        // Totals add the merged values, and a null quantity, volume or weight adds
                        // 0.
                        total_Num += Convert.ToInt32(sendItem.QTY);
                        total_V += Convert.ToDecimal(sendItem.Volume);
                        total_W += Convert.ToDecimal(sendItem.Weight);
                        dtone.Rows.Add(dr);
                    }
                }
                logger.Info(StringUtils.JsonToString(dtone));
                // a becomes the number of merged rows, not the number of input waybills, so the
                // totals row follows the rows actually imported.
                a = SendWayBillCollection.Count;
                // Import starts at A3, which is row index 2, so data fills rows 2 through 1+a.
                worksheet.Cells.ImportDataTable(dtone, false, "A3");
                // Totals go to row 3+a, which leaves an empty row 2+a between the data and the
                // totals.
                worksheet.Cells[3 + a, 2].PutValue(total_Num);//总件数
                worksheet.Cells[3 + a, 4].PutValue(total_V);//总体积
                worksheet.Cells[3 + a, 5].PutValue(total_W);//总重量

                // Deleting row 2+a moves the totals up directly under the data. Example: with 4
                // rows, the data is in rows 2–5, the totals are written to row 7, and after row 6
                // is removed they sit in row 6.
                worksheet.Cells.DeleteRow(2 + a);

                // Path.GetExtension includes the dot. For an export path ending in ".xls", the
                // saved file ends in ".xlsx".
                string exe = Path.GetExtension(ExportPath);
                //获取到时候输出的文件全名（带后缀）
                path = ExportPath.Replace(exe, ".xlsx"); ;
                // Aspose picks the save format from the .xlsx extension.
                workbook.Save(path);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return path;
        }
        /// <summary>
        /// 打印请款单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="printRequestPayment"></param>
        /// <returns></returns>
        public static string PrintPaymentRequest(UserSession userSession, string TemplatePath, string ExportPath, PrintRequestPayment printRequestPayment)
        {
            string path = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);

                Worksheet worksheet = workbook.Worksheets[0];
                // The creation date is reformatted to yyyy-MM-dd. Null gives a blank cell; any
                // other text must parse as a date under the current culture, or the exception
                // reaches the caller.
                worksheet.Cells[2, 1].PutValue(printRequestPayment.FCREATEDATE == null ? "" : DateTime.Parse(printRequestPayment.FCREATEDATE).ToString("yyyy-MM-dd"));
                worksheet.Cells[2, 9].PutValue(printRequestPayment.FNUMBER);
                worksheet.Cells[3, 1].PutValue(printRequestPayment.STAFFName);
                worksheet.Cells[4, 1].PutValue(printRequestPayment.SERVIECEREMARKS);
                worksheet.Cells[5, 9].PutValue(printRequestPayment.FREMAKE);

                DataTable dtone = new DataTable();

                // Fourteen columns, of which the ones with a numeric suffix are never filled. They
                // leave blank cells that the merges below cover: JobNo A–B, LadingNo C, StartDate
                // D–E, FEETYPENAME F–H, CURRENCYNAME I–J. CURRENCYNAME2 in K is left blank and
                // unmerged, FAMOUNT is in L, FAMOUNT1 in M is blank, and FREMARKS is in N.
                dtone.Columns.Add("JobNo", typeof(string));
                dtone.Columns.Add("JobNo1", typeof(string));
                dtone.Columns.Add("LadingNo", typeof(string));
                dtone.Columns.Add("StartDate", typeof(string));
                dtone.Columns.Add("StartDate1", typeof(string));
                dtone.Columns.Add("FEETYPENAME", typeof(string));
                dtone.Columns.Add("FEETYPENAME1", typeof(string));
                dtone.Columns.Add("FEETYPENAME2", typeof(string));
                dtone.Columns.Add("CURRENCYNAME", typeof(string));
                dtone.Columns.Add("CURRENCYNAME1", typeof(string));
                dtone.Columns.Add("CURRENCYNAME2", typeof(string));
                dtone.Columns.Add("FAMOUNT", typeof(string));
                dtone.Columns.Add("FAMOUNT1", typeof(string));
                dtone.Columns.Add("FREMARKS", typeof(string));


                int a = 1;
                decimal AMOUNT = 0;
                // This holds each row's offset from the first data row, which is simply 0 to n-1.
                List<int> i_count = new List<int>();
                if (printRequestPayment.pContainerFee.Count > 0)
                {
                    for (int j = 0; j < printRequestPayment.pContainerFee.Count; j++)
                    {
                        DataRow dr = dtone.NewRow();
                        dr["JobNo"] = printRequestPayment.pContainerFee[j].WayBillNumber;
                        dr["LadingNo"] = printRequestPayment.pContainerFee[j].LadingNo;
                        // A null start date gives a blank cell; other text must parse as a date or
                        // the whole export fails.
                        dr["StartDate"] = printRequestPayment.pContainerFee[j].StartDate == null ? "" : DateTime.Parse(printRequestPayment.pContainerFee[j].StartDate).ToString("yyyy-MM-dd");
                        dr["FEETYPENAME"] = printRequestPayment.pContainerFee[j].FeeTypeName;
                        dr["CURRENCYNAME"] = printRequestPayment.pContainerFee[j].CurrencyName;
                        // The amount is copied as text without rounding. The sum below converts
                        // the same text to decimal, so a null amount adds 0 and text that does not
                        // parse throws.
                        dr["FAMOUNT"] = printRequestPayment.pContainerFee[j].Amount;
                        dr["FREMARKS"] = printRequestPayment.pContainerFee[j].Remarks;
                        AMOUNT += Convert.ToDecimal(printRequestPayment.pContainerFee[j].Amount);
                        i_count.Add(j);

                        dtone.Rows.Add(dr);
                    }
                }

                logger.Info(StringUtils.JsonToString(dtone));
                a = printRequestPayment.pContainerFee.Count;
                // Anchor A8 is row index 7, so fee j lands on row 7+j, which is the row the merges
                // use.
                worksheet.Cells.ImportDataTable(dtone, false, "A8");
                foreach (int coll_i in i_count)
                {
                    // The merges span the blank companion columns listed at the table definition.
                    worksheet.Cells.Merge(7 + coll_i, 0, 1, 2);////单元格合并
                    worksheet.Cells.Merge(7 + coll_i, 3, 1, 2);////单元格合并
                    worksheet.Cells.Merge(7 + coll_i, 5, 1, 3);////单元格合并
                    worksheet.Cells.Merge(7 + coll_i, 8, 1, 2);////单元格合并
                }

                // The sum goes to row 8+a, column A, leaving row 7+a untouched. Example: 3 fees
                // fill rows 7–9 and the sum lands in row 11.
                worksheet.Cells[8 + a, 0].PutValue("合计：" + AMOUNT.ToString());

                string exe = Path.GetExtension(ExportPath);
                //获取到时候输出的文件全名（带后缀）
                path = ExportPath.Replace(exe, ".xlsx"); ;
                workbook.Save(path);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return path;
        }
        /// <summary>
        /// Builds a cost-split payment request. Shipment details come from the first fee only, and
        /// then there is one row per fee whose remark shows how its share was worked out. The sum
        /// is rounded to two places.
        /// </summary>
        public static string PrintPaymentRequest_SK(UserSession userSession, string TemplatePath, string ExportPath, PrintRequestPayment printRequestPayment)
        {
            string path = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);

                Worksheet worksheet = workbook.Worksheets[0];


                DataTable dtone = new DataTable();

                // Columns: FEETYPENAME A–B (merged with FEETYPENAME1), CURRENCYNAME C, FAMOUNT D–F
                // (merged with the next two), FREMARKS G.
                dtone.Columns.Add("FEETYPENAME", typeof(string));
                dtone.Columns.Add("FEETYPENAME1", typeof(string));
                dtone.Columns.Add("CURRENCYNAME", typeof(string));
                dtone.Columns.Add("FAMOUNT", typeof(string));
                dtone.Columns.Add("FAMOUNT1", typeof(string));
                dtone.Columns.Add("FAMOUNT2", typeof(string));
                dtone.Columns.Add("FREMARKS", typeof(string));


                int a = 1;
                decimal AMOUNT = 0;
                List<int> i_count = new List<int>();
                if (printRequestPayment.pContainerFee.Count > 0)
                {
                    for (int j = 0; j < printRequestPayment.pContainerFee.Count; j++)
                    {
                        // The header block in rows 8–11 is written once from the first fee. Values
                        // carried by later fees are not shown there.
                        if (j == 0)
                        {
                            worksheet.Cells[8, 1].PutValue(printRequestPayment.pContainerFee[j].LadingNo);
                            worksheet.Cells[8, 5].PutValue(printRequestPayment.pContainerFee[j].CabinetTypeName);
                            worksheet.Cells[9, 1].PutValue(printRequestPayment.pContainerFee[j].CMHC);
                            // Unlike the other payment request, the start date here is written as
                            // stored, without reformatting.
                            worksheet.Cells[10, 1].PutValue(printRequestPayment.pContainerFee[j].StartDate);
                            worksheet.Cells[10, 5].PutValue(printRequestPayment.pContainerFee[j].EstimatedArrivalDate);
                            worksheet.Cells[11, 1].PutValue(printRequestPayment.pContainerFee[j].FromPortName);
                            worksheet.Cells[11, 5].PutValue(printRequestPayment.pContainerFee[j].EndPortName);
                        }
                        DataRow dr = dtone.NewRow();
                        // The label combines the fee type and waybill number, for example
                        // "Freight-W1" from fee type "Freight" and waybill "W1".
                        dr["FEETYPENAME"] = printRequestPayment.pContainerFee[j].FeeTypeName + "-" + printRequestPayment.pContainerFee[j].WayBillNumber;
                        dr["CURRENCYNAME"] = printRequestPayment.pContainerFee[j].CurrencyName;
                        // decimal.Parse throws on null or non-numeric text. Math.Round on a
                        // decimal rounds half to even, so 1.005 shows as 1.00 and 1.015 as 1.02.
                        dr["FAMOUNT"] = Math.Round(decimal.Parse(printRequestPayment.pContainerFee[j].Amount), 2);
                        // Example: currency USD, FeeAmount "1000", Proportion "0.25" and Amount
                        // "250" give "USD 1000*25.00%=250,体积" followed by DisVolume, "总体积" and
                        // TotalVolume. Numbers are formatted with the current culture.
                        dr["FREMARKS"] = printRequestPayment.pContainerFee[j].CurrencyName + " " + decimal.Round(decimal.Parse(printRequestPayment.pContainerFee[j].FeeAmount), 2).ToString() + "*" + (decimal.Parse(printRequestPayment.pContainerFee[j].Proportion) * 100).ToString() + "%="+ Math.Round(decimal.Parse(printRequestPayment.pContainerFee[j].Amount), 2).ToString()+",体积"+ printRequestPayment.pContainerFee[j].DisVolume+"总体积"+ printRequestPayment.pContainerFee[j].TotalVolume; ;
                        // The sum adds the unrounded amounts and is rounded only when written. So
                        // two rows of 1.005 each show 1.00, while the sum shows 2.01.
                        AMOUNT += Convert.ToDecimal(printRequestPayment.pContainerFee[j].Amount);
                        i_count.Add(j);

                        dtone.Rows.Add(dr);
                    }
                }

                logger.Info(StringUtils.JsonToString(dtone));
                a = printRequestPayment.pContainerFee.Count;
                // Anchor A15 is row index 14, so fee j lands on row 14+j.
                worksheet.Cells.ImportDataTable(dtone, false, "A15");
                foreach (int coll_i in i_count)
                {
                    worksheet.Cells.Merge(14 + coll_i, 0, 1, 2);////单元格合并
                    worksheet.Cells.Merge(14 + coll_i, 3, 1, 3);////单元格合并
                }

                // The sum goes to row 16+a, column C, two rows below the last fee row 13+a.
                // Example: 2 fees fill rows 14–15 and the sum lands in row 18.
                worksheet.Cells[16 + a, 2].PutValue("合计：" + Math.Round(AMOUNT, 2).ToString());

                string exe = Path.GetExtension(ExportPath);
                //获取到时候输出的文件全名（带后缀）
                path = ExportPath.Replace(exe, ".xlsx"); ;
                workbook.Save(path);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return path;
        }
        /// <summary>
        /// Writes one row per waybill with consignee and contact details. There is no grouping,
        /// numbering or totals row, and the container line goes in cell A4.
        /// </summary>
        public static string PrintCabinetList_XH(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels, bool IsPrintExpress)
        {
            string path = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);

                Worksheet worksheet = workbook.Worksheets[0];

                // Null container values appear as empty text in the formatted line.
                string cabinetInfo = string.Format("柜号:{0}   船公司柜号:{1}   预计到港日期:{2}  ", containerSendModels.InsideNO, containerSendModels.ExternalNO, containerSendModels.EstimatedArrivalDate);
                worksheet.Cells[3, 0].PutValue(cabinetInfo);

                DataTable dtone = new DataTable();


                // Columns A–L in this order. Weight is in column I, before CTN in J and CBM in K.
                dtone.Columns.Add("Customer", typeof(string));
                dtone.Columns.Add("MarkNo", typeof(string));
                dtone.Columns.Add("DONO", typeof(string));
                dtone.Columns.Add("Address", typeof(string));
                dtone.Columns.Add("Postcode", typeof(string));
                dtone.Columns.Add("Consignee", typeof(string));
                dtone.Columns.Add("Tel", typeof(string));
                dtone.Columns.Add("COD", typeof(string));
                dtone.Columns.Add("Weight", typeof(decimal));
                dtone.Columns.Add("CTN", typeof(int));
                dtone.Columns.Add("CBM", typeof(decimal));
                dtone.Columns.Add("Remarks", typeof(string));

                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int j = 0; j < containerSendModels.SendWayBillCollection.Count; j++)
                    {
                        DataRow dr = dtone.NewRow();
                        dr["Customer"] = containerSendModels.SendWayBillCollection[j].CustomerName;
                        dr["MarkNo"] = containerSendModels.SendWayBillCollection[j].ShippingMarksNumber;
                        dr["DONO"] = containerSendModels.SendWayBillCollection[j].Number;
                        dr["Address"] = containerSendModels.SendWayBillCollection[j].Address;
                        dr["Postcode"] = containerSendModels.SendWayBillCollection[j].Postcode;
                        dr["Consignee"] = containerSendModels.SendWayBillCollection[j].Consignees;
                        dr["Tel"] = containerSendModels.SendWayBillCollection[j].Tel;
                        // Null carton count, volume and weight are written as 0.
                        dr["CTN"] = containerSendModels.SendWayBillCollection[j].QTY.HasValue ? Convert.ToInt32(containerSendModels.SendWayBillCollection[j].QTY) : 0;
                        dr["CBM"] = containerSendModels.SendWayBillCollection[j].Volume.HasValue ? Convert.ToDecimal(containerSendModels.SendWayBillCollection[j].Volume) : 0;
                        dr["Weight"] = containerSendModels.SendWayBillCollection[j].Weight.HasValue ? Convert.ToDecimal(containerSendModels.SendWayBillCollection[j].Weight) : 0;
                        dr["Remarks"] = containerSendModels.SendWayBillCollection[j].Remarks;

                        dtone.Rows.Add(dr);
                    }
                }
                logger.Info(StringUtils.JsonToString(dtone));
                // Anchor A7 is row index 6. Nothing is written after the data, so the template's
                // own rows below it are left as they are.
                worksheet.Cells.ImportDataTable(dtone, false, "A7");

                string exe = Path.GetExtension(ExportPath);
                //获取到时候输出的文件全名（带后缀）
                path = ExportPath.Replace(exe, ".xlsx"); ;
                workbook.Save(path);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return path;
        }

        /// <summary>
        /// Writes a numbered waybill list with storage dates, then one closing row under the data
        /// with a remark on the left and the totals on the right. Header row 0 gets the external
        /// and title numbers in D1, the loading date in F1 and the inside number in I1.
        /// </summary>
        public static string PrintCabinetList_ENT(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels, bool IsPrintExpress)
        {
            string path = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);

                Worksheet worksheet = workbook.Worksheets[0];
                worksheet.Cells[0, 3].PutValue(containerSendModels.ExternalNO + "/"+ containerSendModels.TitleNO);
                worksheet.Cells[0, 5].PutValue(containerSendModels.LoadingDate);
                worksheet.Cells[0, 8].PutValue(containerSendModels.InsideNO);

                DataTable dtone = new DataTable();


                // Columns: No A, id B, mark C, StorageDate D, GoodsName E, QTY F, Volume G, Weight
                // H. The totals written at columns 5–7 match QTY, Volume and Weight.
                dtone.Columns.Add("No", typeof(string));
                dtone.Columns.Add("id", typeof(string));
                dtone.Columns.Add("ShippingMarksNumber", typeof(string));//唛头
                dtone.Columns.Add("StorageDate", typeof(DateTime));
                dtone.Columns.Add("GoodsName", typeof(string));
                dtone.Columns.Add("QTY", typeof(int));
                dtone.Columns.Add("Volume", typeof(decimal));
                dtone.Columns.Add("Weight", typeof(decimal));
              
                if (userSession != null)
                { 
                   if(userSession.LoginCompany != "蓝翼" && userSession.LoginCompany != "银合" && userSession.LoginCompany != "飞鸟")
                    dtone.Columns.Add("ExpressNo", typeof(string));
                }
                dtone.Columns.Add("Remarks", typeof(string));

                int a = 1;
                int total_Num = 0;
                decimal total_V = 0;
                decimal total_W = 0;
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int j = 0; j < containerSendModels.SendWayBillCollection.Count; j++)
                    {
                        DataRow dr = dtone.NewRow();
                        // DataRow falls back to a case-insensitive column name, so "NO" reaches
                        // column "No". Since a is still 1 here, rows are numbered from 1, and the
                        // number is stored as text.
                        dr["NO"] = j + a;
                        dr["id"] = containerSendModels.SendWayBillCollection[j].Number;
                        dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[j].ShippingMarksNumber;
                        dr["StorageDate"] = containerSendModels.SendWayBillCollection[j].StorageDate;
                        dr["GoodsName"] = containerSendModels.SendWayBillCollection[j].GoodsName;
                        dr["QTY"] = containerSendModels.SendWayBillCollection[j].QTY.HasValue ? Convert.ToInt32(containerSendModels.SendWayBillCollection[j].QTY) : 0;
                        dr["Volume"] = containerSendModels.SendWayBillCollection[j].Volume.HasValue ? Convert.ToDecimal(containerSendModels.SendWayBillCollection[j].Volume) : 0;
                        dr["Weight"] = containerSendModels.SendWayBillCollection[j].Weight.HasValue ? Convert.ToDecimal(containerSendModels.SendWayBillCollection[j].Weight) : 0;
                        // This repeats the column check above so that ExpressNo is set only when
                        // that column exists.
                        if (userSession != null)
                        {
                            if (userSession.LoginCompany != "蓝翼" && userSession.LoginCompany != "银合" && userSession.LoginCompany != "飞鸟")
                                dr["ExpressNo"] = containerSendModels.SendWayBillCollection[j].ExpressNo;
                        }
                        dr["Remarks"] = containerSendModels.SendWayBillCollection[j].Remarks; 

                        // A null quantity, volume or weight adds 0 to the totals.
                        total_Num += Convert.ToInt32(containerSendModels.SendWayBillCollection[j].QTY);
                        total_V += Convert.ToDecimal(containerSendModels.SendWayBillCollection[j].Volume);
                        total_W += Convert.ToDecimal(containerSendModels.SendWayBillCollection[j].Weight);
                        dtone.Rows.Add(dr);
                    }
                }

                a = containerSendModels.SendWayBillCollection.Count;
                // Anchor A4 is row index 3, so data fills rows 3 through 2+a and the totals row
                // 3+a follows immediately. Example: 5 waybills fill rows 3–7 and the totals go in
                // row 8.
                worksheet.Cells.ImportDataTable(dtone, false, "A4");
                worksheet.Cells[3 + a, 5].PutValue(total_Num);//总件数
                worksheet.Cells[3 + a, 6].PutValue(total_V);//总体积
                worksheet.Cells[3 + a, 7].PutValue(total_W);//总重量
                // Columns A–E of the totals row are merged, and the container remark is written
                // into that merged cell at 420.
                worksheet.Cells.Merge(3 + a, 0, 1, 5);////单元格合并

                worksheet.Cells[3 + a, 0].PutValue("备注："+containerSendModels.Remarks);

                string exe = Path.GetExtension(ExportPath);
                //获取到时候输出的文件全名（带后缀）
                path = ExportPath.Replace(exe, ".xlsx"); ;
                workbook.Save(path);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return path;
        }

        /// <summary>
        /// Writes a numbered customer list with address, phone, direct-clearance flag and inspected
        /// volume. A totals row follows with quantity, volume and amount. Header row 0 gets the
        /// external and title numbers in C1, the loading date in G1 and the inside number in I1.
        /// </summary>
        public static string PrintCabinetList_ZX(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            string path = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);

                Worksheet worksheet = workbook.Worksheets[0];
                worksheet.Cells[0, 2].PutValue(containerSendModels.ExternalNO + "/" + containerSendModels.TitleNO);
                worksheet.Cells[0, 6].PutValue(containerSendModels.LoadingDate);
                worksheet.Cells[0, 8].PutValue(containerSendModels.InsideNO);

                DataTable dtone = new DataTable();


                // Columns: No A, CustomerName B, mark C, QTY D, Volume E, Amount F, Address G, Tel
                // H, Postcode I, Remarks J, clearance flag K, ConfirmVolume L. The totals at
                // columns 3–5 match QTY, Volume and Amount.
                dtone.Columns.Add("No", typeof(string));
                dtone.Columns.Add("CustomerName", typeof(string));
                dtone.Columns.Add("ShippingMarksNumber", typeof(string));//唛头
                dtone.Columns.Add("QTY", typeof(string));
                dtone.Columns.Add("Volume", typeof(string));
                dtone.Columns.Add("Amount", typeof(decimal));
                dtone.Columns.Add("Address", typeof(string));
                dtone.Columns.Add("Tel", typeof(string));
                dtone.Columns.Add("Postcode", typeof(string));
                dtone.Columns.Add("Remarks", typeof(string));
                dtone.Columns.Add("IsSeparateCustomsClearance", typeof(string));//直通车标志
                dtone.Columns.Add("ConfirmVolume", typeof(decimal)); //验货体积

                int a = 1;
                int total_Num = 0;
                decimal total_V = 0;
                decimal total_W = 0;
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int j = 0; j < containerSendModels.SendWayBillCollection.Count; j++)
                    {
                        DataRow dr = dtone.NewRow();
                        dr["NO"] = j + a;
                        dr["CustomerName"] = containerSendModels.SendWayBillCollection[j].CustomerName;
                        dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[j].ShippingMarksNumber;
                        // Quantity and volume go into string columns, so they land in the sheet as
                        // text, while Amount and ConfirmVolume stay numeric.
                        dr["QTY"] = containerSendModels.SendWayBillCollection[j].QTY;
                        dr["Volume"] = containerSendModels.SendWayBillCollection[j].Volume;
                        // A null amount is written as 0.
                        dr["Amount"] = containerSendModels.SendWayBillCollection[j].Amount.HasValue ? containerSendModels.SendWayBillCollection[j].Amount : 0;
                        dr["Address"] = containerSendModels.SendWayBillCollection[j].Address;
                        dr["Tel"] = containerSendModels.SendWayBillCollection[j].Tel;
                        dr["Postcode"] = containerSendModels.SendWayBillCollection[j].Postcode;
                        dr["Remarks"] = containerSendModels.SendWayBillCollection[j].Remarks;
                        string isSeparate = "";
                        // Only the codes "0", "1" and "2" get a label. Any other value, including
                        // null, leaves the cell empty.
                        if (containerSendModels.SendWayBillCollection[j].IsSeparateCustomsClearance == "0")//0：不，1：是，2：问
                        {
                            isSeparate = "不";
                        }
                        else if(containerSendModels.SendWayBillCollection[j].IsSeparateCustomsClearance == "1")
                        {
                            isSeparate = "是";
                        }
                        else if (containerSendModels.SendWayBillCollection[j].IsSeparateCustomsClearance == "2")
                        {
                            isSeparate = "问";
                        }
                        dr["IsSeparateCustomsClearance"] = isSeparate;
                        dr["ConfirmVolume"] = containerSendModels.SendWayBillCollection[j].ConfirmVolume;

                        // Despite its name, total_W adds up the Amount values, and it is written
                        // as the total amount in column F. Null values add 0.
                        total_Num += Convert.ToInt32(containerSendModels.SendWayBillCollection[j].QTY);
                        total_V += Convert.ToDecimal(containerSendModels.SendWayBillCollection[j].Volume);
                        total_W += Convert.ToDecimal(containerSendModels.SendWayBillCollection[j].Amount);
                        dtone.Rows.Add(dr);
                    }
                }

                a = containerSendModels.SendWayBillCollection.Count;
                // Anchor A4 is row index 3, so the totals row 3+a sits directly under the last
                // waybill.
                worksheet.Cells.ImportDataTable(dtone, false, "A4");
                worksheet.Cells[3 + a, 3].PutValue(total_Num);//总件数
                worksheet.Cells[3 + a, 4].PutValue(total_V);//总体积
                worksheet.Cells[3 + a, 5].PutValue(total_W);//总金额

                // The label goes in column B of the totals row, next to the number column.
                worksheet.Cells[3 + a, 1].PutValue("合计：");

                string exe = Path.GetExtension(ExportPath);
                //获取到时候输出的文件全名（带后缀）
                path = ExportPath.Replace(exe, ".xlsx"); ;
                workbook.Save(path);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return path;
        }
    }
}
