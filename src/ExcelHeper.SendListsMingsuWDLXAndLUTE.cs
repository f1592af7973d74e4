/*
 * Builds delivery-list Excel workbooks from waybill data using Aspose.Cells, one public export
 * method per shipping line. Each method opens a template workbook, turns its first worksheet into
 * one filled sheet per group or container, names the sheets from the shipping marks, and saves the
 * result as .xlsx. The WD variant also places a company logo and QR codes built from waybill
 * numbers. The LX variant merges containers by marks and puts a summary sheet in front of the
 * merged sheets. The LUTE variant writes per-waybill rows and then converts the saved workbook to
 * PDF.
 */
using Aspose.Cells;
using Aspose.Cells.Drawing;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Data;
namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        #region 中港专线
        /// <summary>
        /// Makes one worksheet per distinct combination of trimmed marks, address, consignee,
        /// telephone, port and currency, and sums QTY and PayCharge within each combination.
        /// Returns the saved .xlsx path, and any exception is rethrown unchanged.
        /// </summary>
        public static string ExportSendList_MINGSU(UserSession userSession, string TemplatePath, string ExportPath, List<WayBillModel> WayBillCollection)
        {
            string filePath = "";
            try
            {
                Workbook wk = new Workbook(TemplatePath);

                // Counts how many groups have produced each sheet base name, so that repeated base
                // names get a numeric suffix.
                Dictionary<string, int> dic = new Dictionary<string, int>();

                string importFilePath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                string peerspath = string.Format("{0}\\{1}", importFilePath, ExportFilePath.PeersPath);

                // Trimming inside the key means waybills that differ only by surrounding spaces
                // fall into the same group. A null field stays null in the key and groups with
                // other nulls.
                var groups = WayBillCollection
                .GroupBy(e => new
                {
                    Marks = e.Marks?.Trim(),
                    Address = e.Address?.Trim(),
                    Consignees = e.Consignees?.Trim(),
                    Tel = e.Tel?.Trim(),
                    PortName = e.PortName?.Trim(),
                    CurrencyName = e.CurrencyName?.Trim()
                });

                // 处理逻辑
                foreach (var group in groups)
                {

                    // 复制第一个工作表
                    int index = wk.Worksheets.AddCopy(0);
                    // AddCopy(0) always copies the untouched template at index 0, so every group
                    // starts from a clean layout. The template itself is removed after the loop.
                    var ws = wk.Worksheets[index];

                    // 更新Marks编号（无唛头时用Sheet，表名称最大长度为31）
                    string sheetBase = RemoveSpecialCharacter(group.Key.Marks, "-");
                    // An empty cleaned mark falls back to "Sheet", so every unmarked group shares
                    // the base name "Sheet".
                    sheetBase = sheetBase == "" ? "Sheet" : CutSheetName(sheetBase, "");
                    // First occurrence of a base name stores 1. Each later one increments the
                    // stored count, so three groups with base "ABC" get counts 1, 2 and 3.
                    if (!dic.TryGetValue(sheetBase, out int currentCount))
                    {
                        currentCount = 1;
                        dic[sheetBase] = currentCount;
                    }
                    else
                    {
                        currentCount++;
                        dic[sheetBase] = currentCount;
                    }

                    // 设置sheet名称
                    string sheetSuffix = currentCount > 1 ? $"-{currentCount}" : "";
                    // A count of 1 gives no suffix. Counts 2 and 3 give "-2" and "-3", so the
                    // sheets become "ABC", "ABC-2" and "ABC-3".
                    ws.Name = CutSheetName(sheetBase, sheetSuffix);
                    // Cell indexes are zero-based row then column, so [4, 1] is cell B5 of the
                    // template.
                    ws.Cells[4, 1].PutValue(group.Key.Consignees);
                    ws.Cells[3, 1].PutValue(group.Key.Marks);
                    ws.Cells[4, 5].PutValue("Date:" + DateTime.Now.ToString("yyyy-MM-dd"));
                    ws.Cells[6, 1].PutValue(group.Key.Address);
                    ws.Cells[6, 6].PutValue(group.Key.Tel);
                    ws.Cells[9, 3].PutValue(group.Key.PortName);
                    // GetValueOrDefault counts a null QTY or PayCharge as 0 in the group totals.
                    ws.Cells[11, 3].PutValue(group.Sum(e => e.QTY.GetValueOrDefault()));
                    ws.Cells[16, 6].PutValue(group.Key.CurrencyName);
                    ws.Cells[17, 6].PutValue(group.Sum(e => e.PayCharge.GetValueOrDefault()));
                }

                // 删除原始模板
                wk.Worksheets.RemoveAt(0);

                string fileName = Path.GetFileName(ExportPath);
                string fileExtension = Path.GetExtension(ExportPath);

                // Whatever the export path's extension is, the file is saved with an .xlsx
                // extension.
                filePath = ExportPath.Replace(fileExtension, ".xlsx");

                // Index 0 is the first group's sheet here, because the template was removed just
                // above.
                wk.Worksheets.ActiveSheetIndex = 0;
                wk.Worksheets[0].IsSelected = true;
                wk.Save(filePath);
            }
            catch (Exception ex)
            {
                // The bare throw rethrows with the original stack trace. No file path is returned
                // on failure.
                throw;
            }

            return filePath;
        }
        #endregion
        #region WD,KD
        /// <summary>
        /// Writes one worksheet per container. Unless its header is removed, each sheet carries a
        /// company header and logo. It also gets totals and a list of waybill numbers and
        /// quantities, plus, depending on the session's LoginCompany, a QR code of the waybill
        /// numbers.
        /// </summary>
        public static string ExportSendList_WD(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            string filePath = "";
            try
            {
                Workbook wk = new Workbook(TemplatePath);
                // The template counts as the first sheet, so Count - 1 copies give exactly one
                // sheet per container. With zero containers nothing is added and the template is
                // saved unchanged.
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int sindex = wk.Worksheets.AddCopy(0);
                }
                string importFilePath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                string peerspath = string.Format("{0}\\{1}", importFilePath, ExportFilePath.PeersPath);
                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    Worksheet ws = wk.Worksheets[i];
                    // The 1-based position is always appended, for example "-1", "-2", which keeps
                    // the names distinct even when containers share marks.
                    ws.Name = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[i].Marks, "-"), "-" + (i + 1).ToString());


                    int position = 0;
                    // For this one customer id and name pair, the five header rows are always
                    // dropped, whatever the company settings are.
                    if (containerSendWayBills[i].CustomerId == 11809 && containerSendWayBills[i].CustomerName == "YDM")
                    {
                        // 删除前5行
                        ws.Cells.DeleteRows(0, 5);
                        // position shifts every later row address up by five to follow the deleted
                        // rows. For example, the ship address at 7 + position lands on row 2
                        // instead of row 7.
                        position = -5;
                    }
                    else
                    {
                        //logo
                        ws.Cells.Merge(0, 0, 5, 9);
                        // The header is kept only when a company name exists and IsShow is not
                        // "1". Otherwise the else branch removes the header rows just as for the
                        // special customer.
                        if (containerSendWayBills[i].CompanyName != null && (containerSendWayBills[i].IsShow != "1"))
                        {
                            double leftcm = 1.5;//控制logo在左侧位置
                            // Company 1 gets a negative left offset, so its logo starts 1.5 cm
                            // further left than the default of 1.5 cm.
                            if (containerSendWayBills[i].CompanyId == 1)
                            {
                                leftcm = -1.5;
                            }
                            if (!string.IsNullOrWhiteSpace(containerSendWayBills[i].CompanyLogo))
                            {
                                string imgPath = string.Format("{0}\\{1}", peerspath, containerSendWayBills[i].CompanyLogo);
                                if (File.Exists(imgPath))
                                {
                                    // The logo is inserted only when a logo file name is set and
                                    // that file exists under the peers folder. Otherwise the
                                    // header shows only the text.
                                    int pindex = ws.Pictures.Add(0, 0, imgPath);
                                    Picture p = ws.Pictures[pindex];
                                    p.Placement = PlacementType.FreeFloating;
                                    p.BorderLineColor = Color.White;
                                    p.BorderWeight = 5;
                                    p.LeftCM = leftcm;
                                    p.Height = 107;
                                    p.Width = 110;
                                }
                            }

                            // Name, telephone and address go on separate lines of the merged
                            // header cell A1:I5.
                            ws.Cells[0, 0].PutValue(containerSendWayBills[i].CompanyName + "\n" + containerSendWayBills[i].CompanyTel + "\n" + containerSendWayBills[i].CompanyAddr);
                        }
                        else
                        {
                            // 删除前5行
                            ws.Cells.DeleteRows(0, 5);
                            position = -5;
                        }
                    }

                    int totalqty = 0;
                    double totalvolume = 0;
                    double totalweight = 0;
                    string qrcontent = "";
                    string qrwaybillcontent = "";
                    // Totals stay 0 and both waybill strings stay empty when the collection is
                    // null or empty, and later steps test for that empty string.
                    if (containerSendWayBills[i].WayBillCollection != null && containerSendWayBills[i].WayBillCollection.Count > 0)
                    {
                        for (int j = 0; j < containerSendWayBills[i].WayBillCollection.Count; j++)
                        {
                            qrcontent += containerSendWayBills[i].WayBillCollection[j].Number + "*" + containerSendWayBills[i].WayBillCollection[j].QTY.ToString() + ",";
                            qrwaybillcontent += containerSendWayBills[i].WayBillCollection[j].Number + ",";
                            // A newline follows every fourth "number*qty," entry, so four waybills
                            // fill each line of the waybill list cell.
                            if ((j + 1) % 4 == 0)
                            {
                                qrcontent += "\n";
                            }
                            totalqty += Convert.ToInt32(containerSendWayBills[i].WayBillCollection[j].QTY);
                            totalvolume += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[j].Volume);
                            totalweight += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[j].Weight);
                        }
                        // Drops the last character. For three waybills this is the final comma.
                        // For four, it is the newline after the fourth entry, so that entry's
                        // comma stays.
                        qrcontent = qrcontent.Substring(0, qrcontent.Length - 1);
                    }
                    // This company's QR code sits at a fixed cell G37 and does not follow
                    // position, so it stays in place even when the header rows were removed.
                    if (userSession != null && userSession.LoginCompany == "威达")
                    {
                        if (!string.IsNullOrWhiteSpace(qrwaybillcontent))
                        {
                            Bitmap qrpictures_wd = QRCodeHelper.CreateQRCode(qrwaybillcontent.TrimEnd(','), 200, 5);
                            MemoryStream ms_wd = new MemoryStream();
                            qrpictures_wd.Save(ms_wd, ImageFormat.Bmp);
                            // The bitmap is written to the stream as BMP, and Aspose reads the
                            // picture from that stream.
                            int pindex_wd = ws.Pictures.Add(36, 6, ms_wd);
                            Picture p_wd = ws.Pictures[pindex_wd];
                            p_wd.Placement = PlacementType.FreeFloating;
                            p_wd.BorderLineColor = Color.White;
                            p_wd.BorderWeight = 5;
                            p_wd.TopCM = 0.2;
                            p_wd.Height = 70;
                            p_wd.Width = 70;
                        }

                    }

                    // The two companies named here are excluded, so the company handled just above
                    // gets only its own QR code.
                    if (userSession != null && userSession.LoginCompany != "闽菲" && userSession.LoginCompany != "威达" && !string.IsNullOrEmpty(qrwaybillcontent))
                    {

                        // neg moves the QR code five more rows up for the LoginCompany values in
                        // the else-if branch, and w is the pixel size requested for the code.
                        int neg = 0;
                        int w = 200;
                        if (userSession.LoginCompany == "ENT")
                        {
                        }
                        else if (userSession.LoginCompany == "威达" || userSession.LoginCompany == "Exteam")
                        {
                            neg = -5;
                        }
                        // Substring on qrwaybillcontent assumes at least one waybill number was
                        // appended. With a null or empty WayBillCollection the string is "", so
                        // the enclosing check skips the QR code in that case.
                        Bitmap qrpictures = QRCodeHelper.CreateQRCode(qrwaybillcontent.Substring(0, qrwaybillcontent.Length - 1), w, 5);
                        MemoryStream ms = new MemoryStream();
                        qrpictures.Save(ms, ImageFormat.Bmp);
                        // The row is 48 + position + neg - 1. With the header removed and neg 0 it
                        // is row 42. With both offsets at -5 it is row 37, in column G.
                        int pindex = ws.Pictures.Add(48 + position + neg - 1, 6, ms);
                        Picture p = ws.Pictures[pindex];
                        p.Placement = PlacementType.FreeFloating;
                        p.BorderLineColor = Color.White;
                        p.BorderWeight = 5;
                        p.LeftCM = 1;
                        p.TopCM = -0.2;
                        p.Height = 70;
                        p.Width = 70;
                    }


                    // Every row below is offset by position, so these cells line up whether or not
                    // the five header rows were deleted.
                    ws.Cells[7 + position, 1].PutValue(containerSendWayBills[i].ShipAddress);
                    ws.Cells[11 + position, 1].PutValue(containerSendWayBills[i].ShipToContact);
                    ws.Cells[12 + position, 1].PutValue(containerSendWayBills[i].ShipToTel);
                    ws.Cells[15 + position, 0].PutValue(containerSendWayBills[i].PsRemarks);
                    // The container number gets the same 1-based position suffix as the sheet
                    // name.
                    ws.Cells[7 + position, 7].PutValue(containerSendWayBills[i].InsideNO + "-" + (i + 1).ToString());
                    ws.Cells[9 + position, 7].PutValue(containerSendWayBills[i].LoadingDate);
                    ws.Cells[6 + position, 0].PutValue("MARKING: " + containerSendWayBills[i].Marks);
                    ws.Cells[10 + position, 7].PutValue(containerSendWayBills[i].Marks);
                    ws.Cells[12 + position, 6].PutValue(qrcontent);
                    if (userSession != null && userSession.LoginCompany == "蓝翼")
                    {
                        // For this company, when the waybills add up to 0 cartons but the
                        // container itself has a positive QTY, the container quantity is shown
                        // instead.
                        totalqty = containerSendWayBills[i].QTY != null && containerSendWayBills[i].QTY > 0 && totalqty == 0 ? Convert.ToInt32(containerSendWayBills[i].QTY) : totalqty;
                    }
                    ws.Cells[16 + position, 7].PutValue(totalqty.ToString() + " CTN");

                    // 隐藏体积和重量
                    if (userSession != null && (userSession.LoginCompany == "银合" || userSession.LoginCompany == "蓝翼" || userSession.LoginCompany == "浚臣" || userSession.LoginCompany == "正奇专线" || userSession.LoginCompany == "威达"))
                    {
                    }
                    else
                    {
                        // For the companies listed in the condition, the volume and weight cells
                        // keep whatever the template holds.
                        ws.Cells[17 + position, 7].PutValue(totalvolume.ToString() + " M³");
                        ws.Cells[18 + position, 7].PutValue(totalweight.ToString() + " KG");
                    }
                    ws.Cells[19 + position, 7].PutValue(containerSendWayBills[i].JobNo);
                }

                string fileName = Path.GetFileName(ExportPath);
                string fileExtension = Path.GetExtension(ExportPath);

                // Same extension swap as the other exports: the workbook is always saved as .xlsx.
                filePath = ExportPath.Replace(fileExtension, ".xlsx");



                wk.Worksheets.ActiveSheetIndex = 0;
                wk.Worksheets[0].IsSelected = true;
                wk.Save(filePath);
            }
            catch (Exception ex)
            {
                throw;
            }
            return filePath;
        }

        #endregion
        #region LX
        /// <summary>
        /// 按唛头合并派送单并生成汇总表
        /// </summary>
        /// <param name="TemplatePath"></param>
        /// <param name="TemplatePath_two"></param>
        /// <param name="ExportPath"></param>
        /// <param name="ExportPath_two"></param>
        /// <param name="containerSendWayBills"></param>
        /// <returns></returns>
        public static string ExportSendList_LX(UserSession userSession, string TemplatePath, string TemplatePath_two, string ExportPath, string ExportPath_two, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            // Writes two workbooks' worth of content into one file. Containers are merged by marks
            // into one sheet each, and a summary sheet is placed in front of them.
            string filePath = "";
            try
            {

                // Grouping uses the raw Marks value, so marks that differ only in case or spacing
                // stay separate groups.
                var groupedWayBillList = containerSendWayBills
                    .GroupBy(wb => wb.Marks)
                    .ToList();

                // 将分组后的结果转换为 List<ContainerSendWayBillModel>
                var containerSendWayBillList = groupedWayBillList.Select(group =>
                {
                    // Every group has at least one member, so firstWayBill is set. Company and
                    // container-number fields are taken from it alone.
                    var firstWayBill = group.FirstOrDefault();
                    // Volume, quantity and weight are summed across every container in the group
                    // sharing the mark.
                    var volumeSum = group.Sum(wb => wb.Volume);
                    var qtySum = group.Sum(wb => wb.QTY);
                    var weightSum = group.Sum(wb => wb.Weight);
                    // Text fields are joined with commas after empty values are dropped, so two
                    // customers "A" and "" give just "A".
                    var customerNames = string.Join(",", group.Select(wb => wb.CustomerName).Where(name => !string.IsNullOrEmpty(name)));
                    var shipToTels = string.Join(",", group.Select(wb => wb.ShipToTel).Where(tel => !string.IsNullOrEmpty(tel)));
                    var shipAddresses = string.Join(",", group.Select(wb => wb.ShipAddress).Where(addr => !string.IsNullOrEmpty(addr)));
                    var remarks = string.Join(",", group.Select(wb => wb.Remarks).Where(remark => !string.IsNullOrEmpty(remark)));
                    var goodsNames = string.Join(",", group.Select(wb => wb.GoodsName).Where(name => !string.IsNullOrEmpty(name)));

                    return new ContainerSendWayBillModel
                    {
                        CompanyName = firstWayBill.CompanyName,
                        CompanyAddr = firstWayBill.CompanyAddr,
                        CompanyTel = firstWayBill.CompanyTel,
                        CompanyLogo = firstWayBill.CompanyLogo,
                        Marks = firstWayBill.Marks,
                        InsideNO = firstWayBill.InsideNO,
                        GoodsName = goodsNames,
                        CustomerName = customerNames,
                        ShipToTel = shipToTels,
                        ShipAddress = shipAddresses,
                        Remarks = remarks,
                        Volume = volumeSum,
                        QTY = qtySum,
                        Weight = weightSum
                    };
                }).ToList();



                // After filling the template's first sheet, the loop copies it for each further
                // group and overwrites the same cells.
                Workbook wk = new Workbook(TemplatePath);
                for (int i = 0; i < containerSendWayBillList.Count; i++)
                {
                    // Each copy is made from sheet 0 after sheet 0 already holds the first group's
                    // values. Only the cells assigned below change per sheet.
                    if (i > 0)
                    {
                        wk.Worksheets.AddCopy(0);
                    }
                    var model = containerSendWayBillList[i];
                    // Index i is the copy just added only while the template holds a single
                    // worksheet.
                    Worksheet ws = wk.Worksheets[i];
                    ws.Cells["B3"].Value = model.CompanyName;
                    ws.Cells["B4"].Value = model.CompanyAddr;
                    ws.Cells["B6"].Value = model.CompanyTel;
                    ws.Cells["G4"].Value = model.CompanyLogo;
                    ws.Cells["B7"].Value = model.CustomerName;
                    ws.Cells["B8"].Value = model.ShipToTel;
                    ws.Cells["B9"].Value = model.ShipAddress;
                    ws.Cells["A12"].Value = model.GoodsName;
                    ws.Cells["E12"].Value = model.QTY;
                    ws.Cells["H3"].Value = model.Marks;
                    ws.Cells["F2"].Value = model.InsideNO;
                    ws.Cells["G12"].Value = model.QTY;
                    // Cleaned marks that come out empty use the base "Sheet", as in the export to
                    // the China–Hong Kong line.
                    string baseName = RemoveSpecialCharacter(model.Marks, "-");
                    baseName = baseName == "" ? "Sheet" : CutSheetName(baseName, "");
                    string uniqueName = baseName;
                    int counter = 1;
                    // 循环检查是否存在相同名称的工作表
                    foreach (Worksheet sheet in wk.Worksheets)
                    {
                        // Walks the sheets once in order. Each name match replaces the candidate
                        // with base plus "_1", "_2" and so on, so a second "ABC" group becomes
                        // "ABC_1".
                        if (sheet.Name == uniqueName)
                        {
                            // 如果存在，生成新的名称，例如: elephant_1, elephant_2, ...
                            uniqueName = CutSheetName(baseName, "_" + counter);
                            counter++;
                        }
                    }

                    // 设置唯一的工作表名称
                    ws.Name = uniqueName;
                }
                string fileExtension = Path.GetExtension(ExportPath);
                filePath = ExportPath.Replace(fileExtension, ".xlsx");
                wk.Save(filePath);

                Workbook wk_two = new Workbook(TemplatePath_two);
                Worksheet ws_two = wk_two.Worksheets[0];
                // The summary has fifteen columns. Shipment number, postcode, state, delivery
                // date, driver and status are written as empty strings to be filled in by hand.
                System.Data.DataTable dt = new System.Data.DataTable
                {
                    Columns =
                    {
                        "No",
                        "ShipmentNo",
                        "Marking",
                        "Name",
                        "Contact",
                        "Address",
                        "PostCode",
                        "State",
                        "M3",
                        "Quantity",
                        "Weight",
                        "Remarks",
                        "DeliverDate",
                        "DriverName",
                        "Status"
                    }
                };

                for (int i = 0; i < containerSendWayBillList.Count; i++)
                {
                    var model = containerSendWayBillList[i];
                    System.Data.DataRow row = dt.NewRow();
                    // Rows are numbered from 1 in the order the groups first appear in the input.
                    row["No"] = i + 1;
                    row["ShipmentNo"] = "";
                    row["Marking"] = model.Marks;
                    row["Name"] = model.CustomerName;
                    row["Contact"] = model.ShipToTel;
                    row["Address"] = model.ShipAddress;
                    row["PostCode"] = "";
                    row["State"] = "";
                    row["M3"] = model.Volume;
                    row["Quantity"] = model.QTY;
                    row["Weight"] = model.Weight;
                    row["Remarks"] = model.Remarks;
                    row["DeliverDate"] = "";
                    row["DriverName"] = "";
                    row["Status"] = "";
                    dt.Rows.Add(row);

                }

                // Rows go in from A4 with no header row, below the header rows already in the
                // second template.
                ws_two.Cells.ImportDataTable(dt, false, "A4");
                // The container number and loading date in the title come from the first ungrouped
                // input container.
                var firstModel = containerSendWayBills.FirstOrDefault();
                ws_two.Cells["A1"].Value = "柜号:" + firstModel.InsideNO;
                ws_two.Cells["E1"].Value = "装柜日期:" + firstModel.LoadingDate;
                wk_two.Save(filePath);
                // Combine appends the merged per-mark sheets after the summary sheet, and the
                // second save overwrites the file with the combined workbook.
                wk_two.Combine(wk);
                wk_two.Worksheets.ActiveSheetIndex = 0;
                wk_two.Worksheets[0].IsSelected = true;
                wk_two.Save(filePath);
            }
            catch (Exception ex)
            {
                throw;
            }
            return filePath;
        }
        #endregion

        #region LUTE

        /// <summary>
        /// Writes one sheet per container. Each sheet gets the container number, the loading date
        /// and a date 75 days later, and a table with one row per waybill. The workbook is then
        /// saved and converted to PDF, and the PDF converter's returned path is what this method
        /// returns.
        /// </summary>
        public static string ExportSendList_LUTE(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            string filePath = "";
            try
            {
                Workbook wk = new Workbook(TemplatePath);

                // As in the WD export, Count - 1 copies of the template give one sheet per
                // container.
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int sindex = wk.Worksheets.AddCopy(0);
                }

                string importFilePath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                string peerspath = string.Format("{0}\\{1}", importFilePath, ExportFilePath.PeersPath);
                for (int i = 0; i < containerSendWayBills.Count; ++i)
                {
                    Worksheet ws = wk.Worksheets[i];
                    ws.Name = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[i].Marks, "-"), "-" + (i + 1).ToString());
                    // Column index 8 is column I, so the container number, loading date and
                    // derived date fill I4, I5 and I6.
                    ws.Cells[3, 8].Value = containerSendWayBills[i].InsideNO;
                    ws.Cells[4, 8].Value = containerSendWayBills[i].LoadingDate;

                    DateTime parsedDate1;
                    // The loading date is a string. If it parses, for example "2020-01-01", I6
                    // gets "2020-03-16", which is 75 days later. If it does not parse, I6 is
                    // cleared.
                    if (DateTime.TryParse(containerSendWayBills[i].LoadingDate, out parsedDate1))
                    {
                        ws.Cells[5, 8].Value = parsedDate1.AddDays(75).ToString("yyyy-MM-dd");
                    }
                    else
                    {
                        ws.Cells[5, 8].Value = "";
                    }
                    int totalqty = 0;
                    double totalvolume = 0;
                    double totalweight = 0;
                    string qrcontent = "";
                    string qrwaybillcontent = "";
                    if (containerSendWayBills[i].WayBillCollection != null && containerSendWayBills[i].WayBillCollection.Count > 0)
                    {
                        // The eight columns are filled by position in the Rows.Add call below, so
                        // their order must match that argument order.
                        DataTable dt = new DataTable
                        {
                            Columns =
                            {
                                "Name", "item", "CTNS", "CBN", "TEL", "UNITPRICE", "TOTAL", "DESTINATION"
                            }
                        };
                        for (int j = 0; j < containerSendWayBills[i].WayBillCollection.Count; j++)
                        {
                            var model = containerSendWayBills[i].WayBillCollection[j];
                            // The volume is rounded up to 2 decimals, for example 1.231 gives
                            // 123.1, then 124, then 1.24. A waybill with no volume is counted
                            // as 0.
                            decimal multipliedValue = model.Volume.GetValueOrDefault() * 100;//乘以 100
                            decimal roundedValue = Math.Ceiling(multipliedValue);
                            decimal finalValue = roundedValue / 100;//除以 100
                            // The volume cell receives the rounded-up value, and the other seven
                            // values are passed as the model holds them.
                            dt.Rows.Add(
                            model.Marks, model.GoodsName, model.QTY, finalValue, model.Tel,
                            model.UnitPrice, model.TotalAmount, model.LUTESTOCKName
                            );
                        }
                        // Rows go in from A23 with no header row, directly under the template's
                        // own column headings. Sheets whose container has no waybills get no rows.
                        ws.Cells.ImportDataTable(dt, false, "A23");
                    }
                }
                string fileName = Path.GetFileName(ExportPath);
                string fileExtension = Path.GetExtension(ExportPath);

                // The .xlsx file is saved first because the PDF conversion below reads the saved
                // workbook from this path.
                filePath = ExportPath.Replace(fileExtension, ".xlsx");



                wk.Worksheets.ActiveSheetIndex = 0;
                wk.Worksheets[0].IsSelected = true;
                wk.Save(filePath);
                // The returned path is replaced by the PDF converter's result, so callers receive
                // that path instead of the .xlsx one.
                filePath = TranferExcelToPDF(filePath);
            }
            catch (Exception ex)
            {
                // Any failure, including one in the PDF conversion, is rethrown with its original
                // stack trace.
                throw;
            }
            return filePath;
        }
        #endregion
    }
}
