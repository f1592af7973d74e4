/*
 * Fills Aspose.Cells templates and saves them as .xlsx files. The delivery export gives each
 * delivery line its own worksheet, copied from the template's first sheet. Each sheet gets header
 * cells, then an order table where orders without a pickup site come first, then orders grouped by
 * pickup site under a blank row and a site heading row, then a totals row. The second method
 * writes a DataTable from A2 down and merges columns J to L over each run of consecutive rows that
 * share a "运单号" value.
 */
using Aspose.Cells;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// 导出司机派送单
        /// </summary>
        public static string ExportDriverDeliveryOrder(UserSession userSession, string TemplatePath, string ExportPath, List<V_DeliveryLineModel> v_DeliveryLines)
        {
            // Holds the saved .xlsx path; failures are rethrown, so callers never receive it
            // empty.
            string result = "";
            try
            {
                Workbook workBook = new Workbook(TemplatePath);
                // The list must hold at least one line, because indexing [0] throws on an empty
                // list. Sheet i is filled from line i in the second loop, so this loop must leave
                // one sheet per line in list order.
                string number = v_DeliveryLines[0].Number;
                workBook.Worksheets[0].Name = RemoveSpecialCharacter(number, "-");
                for (int len = 1; len < v_DeliveryLines.Count; len++)
                {
                    // Copies are taken from sheet 0 before any cells are filled, so every copy
                    // starts as the blank template.
                    var k = workBook.Worksheets.AddCopy(0);
                    workBook.Worksheets[k].Name = RemoveSpecialCharacter(v_DeliveryLines[len].Number, "-");


                }
                string finalPath = $"{ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath)}\\{ExportFilePath.PeersPath}";
                List<PostcodeStateModel> postcodeStateModels = new List<PostcodeStateModel>();
                // Postcode-to-state data is loaded only for the three listed LoginCompany values;
                // other users pass an empty list to PostCodeArea.
                if ("ENT" == userSession.LoginCompany || "鑫宏" == userSession.LoginCompany || "鑫成" == userSession.LoginCompany)
                {
                    postcodeStateModels =WayBillDALHelper.QueryPostcodeState(new PostcodeStateModel());
                }
                for (int ool = 0; ool < v_DeliveryLines.Count; ool++)
                {
                    var sheet = workBook.Worksheets[ool];
                    // Indices are zero-based, so [2,0] is A3 and [0,5] is F1; header values go to
                    // rows 3, 5 and 7 of columns A and F.
                    sheet.Cells[2, 0].PutValue("Driver Name: " + v_DeliveryLines[ool].DriverName);
                    sheet.Cells[4, 0].PutValue("Driver IC: " + v_DeliveryLines[ool].DriverIC);
                    sheet.Cells[6, 0].PutValue("Driver Contact: " + v_DeliveryLines[ool].DriverTel);
                    sheet.Cells[0, 5].PutValue(v_DeliveryLines[ool].Number);
                    sheet.Cells[2, 5].PutValue(v_DeliveryLines[ool].Area);
                    sheet.Cells[4, 5].PutValue(v_DeliveryLines[ool].PickUpTime);
                    sheet.Cells[6, 5].PutValue(v_DeliveryLines[ool].DeliveryDateInfo);
                    DataTable dtPacking = new DataTable();
                    #region 添加列表
                    // Column order here decides the spreadsheet columns: Do lands in A through
                    // REMARK in K.
                    dtPacking.Columns.Add("Do", typeof(string));
                    dtPacking.Columns.Add("REFERENCE", typeof(string));
                    dtPacking.Columns.Add("STICKERNO", typeof(string));
                    dtPacking.Columns.Add("MARKING", typeof(string));
                    dtPacking.Columns.Add("QTY", typeof(string));
                    dtPacking.Columns.Add("M3", typeof(string));
                    dtPacking.Columns.Add("KGS", typeof(string));
                    dtPacking.Columns.Add("ADDRESS", typeof(string));
                    dtPacking.Columns.Add("STATE", typeof(string));
                    dtPacking.Columns.Add("POSTCODE", typeof(string));
                    dtPacking.Columns.Add("REMARK", typeof(string));
                    if ("ENT" == userSession.LoginCompany)
                    {
                        // Only for this company, the table gets a twelfth column that writes into
                        // L.
                        dtPacking.Columns.Add("UPDATEREMARK", typeof(string));
                    }
                    #endregion
                    // A line with no orders leaves its template body and totals row untouched.
                    if (v_DeliveryLines[ool].deliveryOrders != null && v_DeliveryLines[ool].deliveryOrders.Count > 0)
                    {
                        long ctns = 0;
                        decimal vol = 0;
                        decimal totalWeight = 0;
                        var deliveryOrders = v_DeliveryLines[ool].deliveryOrders;
                        var pickupList = new List<V_DeliveryOrderModel>();
                        for (int i = 0; i < deliveryOrders.Count; i++)
                        {
                            // A null or non-positive PickUpSiteId means a direct order that goes
                            // in the first block; other orders are held back for the grouped
                            // blocks.
                            if (deliveryOrders[i].PickUpSiteId == null || deliveryOrders[i].PickUpSiteId <= 0)
                            {
                                DataRow addNewRow = dtPacking.NewRow();
                                // Numbering uses the index over all orders, so held-back orders
                                // leave gaps. With direct, pickup, direct, the Do values are 1 and
                                // 3.
                                addNewRow["Do"] = (i + 1);
                                addNewRow["REFERENCE"] = deliveryOrders[i].ContainerNo;
                                addNewRow["STICKERNO"] = deliveryOrders[i].Number;
                                addNewRow["MARKING"] = deliveryOrders[i].Marks;
                                addNewRow["QTY"] = deliveryOrders[i].QTY;
                                ctns += Convert.ToInt32(deliveryOrders[i].QTY);
                                decimal tjVolume = deliveryOrders[i].DeliverVolume == null ? 0 : Convert.ToDecimal(deliveryOrders[i].DeliverVolume);
                                addNewRow["M3"] = Math.Round(tjVolume, 3);
                                // Each value is rounded before it is summed, so the total equals
                                // the sum of the shown cells. For example, 0.1234 and 0.1234 show
                                // as 0.123 each and total 0.246.
                                vol += Math.Round(tjVolume, 3);
                                decimal tjWeight = deliveryOrders[i].Weight == null ? 0 : Convert.ToDecimal(deliveryOrders[i].Weight);
                                addNewRow["KGS"] = Math.Round(tjWeight, 2);
                                totalWeight += Math.Round(tjWeight, 2);
                                addNewRow["ADDRESS"] = deliveryOrders[i].ShipToADDR;
                                addNewRow["STATE"] = BaseDataDALHelper.PostCodeArea(deliveryOrders[i].ShipToPostCode, deliveryOrders[i].ShipToState, postcodeStateModels);
                                addNewRow["POSTCODE"] = deliveryOrders[i].ShipToPostCode;
                                addNewRow["REMARK"] = deliveryOrders[i].Remarks;
                                if ("ENT" == userSession.LoginCompany)
                                {
                                    addNewRow["UPDATEREMARK"] = deliveryOrders[i].UpdateRemarks;
                                }
                                dtPacking.Rows.Add(addNewRow);
                            }
                            else
                            {
                                pickupList.Add(deliveryOrders[i]);
                            }
                        }
                        logger.Info($"司机派送单dtPacking{StringUtils.JsonToString(dtPacking)}");
                        // Groups follow the order in which each site first appears; the ?? 0 and
                        // the p>0 check keep a zero id out of the grouping.
                        var pspIdList =pickupList.Select(s=>s.PickUpSiteId??0).Distinct().ToList();
                        if (pspIdList!=null&&pspIdList.Count>0)
                        {
                            foreach (var p in pspIdList)
                            {
                                if (p>0)
                                {
                                    var pickupLists = pickupList.Where(w => w.PickUpSiteId == p).ToList();
                                    if (pickupLists!=null&& pickupLists.Count>0)
                                    {
                                        //插入一行空行
                                        DataRow addNewRow = dtPacking.NewRow();
                                        dtPacking.Rows.Add(addNewRow);
                                        DataRow addNewRows = dtPacking.NewRow();
                                        addNewRows["REFERENCE"] = pickupLists[0].PickUpSiteName;
                                        addNewRows["MARKING"] = pickupLists[0].PickUpSiteAddress;
                                        dtPacking.Rows.Add(addNewRows);
                                        for (int i = 0; i < pickupLists.Count; i++)
                                        {
                                            DataRow  addNewRow2 = dtPacking.NewRow();
                                            // Do restarts at 1 inside each pickup-site group.
                                            addNewRow2["Do"] = (i + 1);
                                            addNewRow2["REFERENCE"] = pickupLists[i].ContainerNo;
                                            addNewRow2["STICKERNO"] = pickupLists[i].Number;
                                            addNewRow2["MARKING"] = pickupLists[i].Marks;
                                            addNewRow2["QTY"] = pickupLists[i].QTY;
                                            ctns += Convert.ToInt32(pickupLists[i].QTY);
                                            decimal tjVolume = pickupLists[i].DeliverVolume == null ? 0 : Convert.ToDecimal(pickupLists[i].DeliverVolume);
                                            addNewRow2["M3"] = Math.Round(tjVolume, 3);
                                            vol += Math.Round(tjVolume, 3);
                                            decimal tjWeight = pickupLists[i].Weight == null ? 0 : Convert.ToDecimal(pickupLists[i].Weight);
                                            addNewRow2["KGS"] = Math.Round(tjWeight, 2);
                                            totalWeight += Math.Round(tjWeight, 2);
                                            addNewRow2["ADDRESS"] = pickupLists[i].ShipToADDR;
                                            addNewRow2["STATE"] = BaseDataDALHelper.PostCodeArea(pickupLists[i].ShipToPostCode, pickupLists[i].ShipToState, postcodeStateModels);
                                            addNewRow2["POSTCODE"] = pickupLists[i].ShipToPostCode;
                                            addNewRow2["REMARK"] = pickupLists[i].Remarks;
                                            if ("ENT" == userSession.LoginCompany)
                                            {
                                                addNewRow2["UPDATEREMARK"] = pickupLists[i].UpdateRemarks;
                                            }
                                            dtPacking.Rows.Add(addNewRow2);
                                        }
                                    }

                                }
                            }
                        }
                        logger.Info($"dtPacking{StringUtils.JsonToString(dtPacking)}");
                        // No header row is written, so the first data row is row 10 (index 9),
                        // below the template's own headings.
                        sheet.Cells.ImportDataTable(dtPacking, false, "A10");
                        // Totals go at index Count + 10, one row below the last data row at Count
                        // + 8. For example, 5 rows fill indexes 9–13 and totals land at index 15
                        // (row 16), in columns E, F and G under QTY, M3 and KGS.
                        sheet.Cells[dtPacking.Rows.Count + 10, 4].PutValue(ctns);
                        sheet.Cells[dtPacking.Rows.Count + 10, 5].PutValue(Math.Round(vol, 3));
                        sheet.Cells[dtPacking.Rows.Count + 10, 6].PutValue(Math.Round(totalWeight, 2));
                    }
                }
                string fileName = System.IO.Path.GetFileName(ExportPath);//获取文件名string
                string fileExt = System.IO.Path.GetExtension(ExportPath);//获文件后缀
                // Replace swaps every occurrence of the extension text in the path. ExportPath
                // must have an extension, since Replace with an empty string throws.
                result= ExportPath.Replace(fileExt, ".xlsx");
                // The saved file opens on the first delivery line's sheet.
                workBook.Worksheets.ActiveSheetIndex = 0;
                workBook.Worksheets[0].IsSelected = true;
                workBook.Save(result);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Rows with the same "运单号" must be adjacent in dt, because only neighbouring rows are
        /// compared; a value that reappears later starts a new merge.
        /// </summary>
        public static void PrintPC_WD(string TemplatePath, string ExportPath, DataTable dt)
        {

            try
            {
                Workbook workBook = new Workbook(TemplatePath);
                Worksheet worksheet = workBook.Worksheets[0];

                // Data starts at spreadsheet row 2, so dt row r sits on row r + 2, which is why
                // both indices start at 2.
                worksheet.Cells.ImportDataTable(dt, false, "A2");

                int startIndex = 2;
                int endIndex = 2;
                string CNO = "";
                // For example, with values A, A, B: row 0 matches the next row, so endIndex
                // becomes 3. Row 1 differs, so J2:L3 is merged and the indices reset to 4. Row 2
                // is last, so J4:L4 is merged as a single-row range.
                for (var row = 0; row < dt.Rows.Count; row++)
                {
                    CNO = dt.Rows[row]["运单号"].ToString();
                    // The last row has no next row to compare, so it always closes the current
                    // run.
                    if (row != dt.Rows.Count - 1)
                    { //不是最后一行 判断下一行
                        if (CNO == dt.Rows[row + 1]["运单号"].ToString())
                        {
                            endIndex++;
                            continue;
                        }
                    }
                    //单号不等的时候合并
                    Range range = worksheet.Cells.CreateRange("J" + startIndex.ToString(), "L" + endIndex.ToString());
                    range.Merge();
                    // The style is changed on the top-left cell of the merged range, which carries
                    // the merged text, so long content wraps.
                    Style tempStyle = worksheet.Cells["J" + startIndex.ToString()].GetStyle();
                    tempStyle.IsTextWrapped = true;
                    worksheet.Cells["J" + startIndex.ToString()].SetStyle(tempStyle);
                    // AutoFitRow is zero-based, so startIndex - 1 is the run's first spreadsheet
                    // row.
                    worksheet.AutoFitRow(startIndex - 1);
                    // The next run begins at the row of dt row row + 1, which is (row + 1) + 2.
                    startIndex=3+row;
                    endIndex= 3 + row;
                }

                string fileName = System.IO.Path.GetFileName(ExportPath);//获取文件名string
                string fileExt = System.IO.Path.GetExtension(ExportPath);//获文件后缀
                // The saved path is built like the delivery export's but is not returned, so
                // callers must derive the .xlsx name the same way.
                string finalPath = ExportPath.Replace(fileExt, ".xlsx");
                workBook.Save(finalPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }



        }
    }
}
