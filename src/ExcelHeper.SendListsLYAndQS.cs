/*
 * Fills an Aspose.Cells delivery-note template with one worksheet per container entry and saves it
 * as .xlsx. Entries that carry PDF links get no sheet; their files are downloaded and zipped
 * together with the workbook. Both exporters follow the same path: split the input by whether Pdf
 * is empty, clone sheet 0 until there is a sheet per remaining entry, then write the header,
 * waybill list, totals and an optional QR code into fixed cells shifted by extrarow. After that
 * they save, fetch the PDFs and build the archive. The QS variant also sorts entries by their
 * smallest SerialNumber, keeps sheet names unique and places a company logo, while the LY variant
 * can drop the header rows and writes volume and weight totals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Policy;
using System.IO.Compression;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Aspose.Cells;
using System.Drawing.Imaging;
using Aspose.Cells.Drawing;
using Newtonsoft.Json;
using System.Drawing;
namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        #region 导出派送单
        /// <summary>
        /// 导出派送单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerSendWayBills"></param>
        /// <param name="pdfExportPath"></param>
        /// <returns></returns>
        public static string ExportSendList_LY(UserSession userSession,string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills, string pdfExportPath="")
        {
            logger.Info($"ExportSendList_LY导出派送单开始,userSession:{StringUtils.JsonToString(userSession)}");
            string downloadPath = "";
            try
            {
                //从模板文件中获取workbook对象
                Workbook workbook = new Workbook(TemplatePath);
                //先把pdf的排除
                List<ContainerSendWayBillModel> containerSendWayBillModels = containerSendWayBills.Where(s => !string.IsNullOrEmpty(s.Pdf)).ToList();
                // Entries with a Pdf value are kept aside only for the download step. Reassigning
                // the parameter means every sheet index below refers to this filtered list, not to
                // the caller's original order.
                containerSendWayBills = containerSendWayBills.Where(s => string.IsNullOrEmpty(s.Pdf)).ToList();

                #region 按柜子数量 插入sheet
                // Copies sheet 0 once for each entry after the first, so entries 0..N-1 can each
                // be written to Worksheets[i]. All copies are made before any cell is filled, so
                // each starts as the untouched template; with no non-PDF entries no copy is made
                // and the template is saved unfilled.
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int sheetIndex = workbook.Worksheets.AddCopy(0);
                }
                #endregion

                string uploadPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                var saveDir = $"{ uploadPath}\\{ExportFilePath.PeersPath}";//获取图片上传目录
                #region sheet赋值
                for (int i = 0; i < containerSendWayBills.Count; i++)
                {


                    Worksheet worksheet = workbook.Worksheets[i];
                    // The sheet name is Marks with special characters replaced by '-', cut
                    // together with a suffix of the 1-based position, e.g. '-2' for the second
                    // entry. That suffix keeps names distinct even when two entries share the same
                    // Marks.
                    worksheet.Name = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[i].Marks, "-"), "-" + (i + 1));
                    //logo地方 合并单元格
                    //公司不为空的情况下 并且不需要隐藏信息的情况下 名称的地方 公司编码为空
                    int extrarow = 0;
                    // For this one CustomerId/CustomerName pair the five header rows are deleted.
                    // Setting extrarow to -5 then shifts every later fixed row index up by five,
                    // so the writes still reach the same template fields; e.g. the address goes to
                    // row 2 instead of row 7.
                    if (containerSendWayBills[i].CustomerId == 11809 && containerSendWayBills[i].CustomerName == "YDM")
                    {
                        worksheet.Cells.DeleteRows(0, 5);
                        extrarow = -5;//表示拿掉了地址框

                    }
                    else
                    {
                        // Rows 0-4 and columns 0-8 become one merged block, and cell (0,0)
                        // receives company name, phone and address separated by newlines.
                        worksheet.Cells.Merge(0, 0, 5, 9);
                        if (containerSendWayBills[i].CompanyName != null && containerSendWayBills[i].IsShow != "1")
                        {
                            double blankwidth = 1.5;
                            if (containerSendWayBills[i].CompanyId == 1) blankwidth = -1.5;
                            worksheet.Cells[0, 0].PutValue(containerSendWayBills[i].CompanyName + "\n" + containerSendWayBills[i].CompanyTel + "\n" + containerSendWayBills[i].CompanyAddr);
                        }
                        else
                        {//不展示地址框
                            // With no company name, or with IsShow equal to "1", the header rows
                            // are removed just as in the customer branch above, so the same -5
                            // shift applies.
                            worksheet.Cells.DeleteRows(0, 5);
                            extrarow = -5;
                        }
                    }
                    int totalQTY = 0;
                    double totalVOL = 0;
                    double totalWT = 0;
                    string wayBillNos = "";
                    string barcode = "";
                    // A null or empty WayBillCollection leaves all totals at zero and both strings
                    // empty. Some LoginCompany branches below then fall back to the entry's own
                    // Number and QTY.
                    if (containerSendWayBills[i].WayBillCollection != null && containerSendWayBills[i].WayBillCollection.Count > 0)
                    {
                        for (int wb = 0; wb < containerSendWayBills[i].WayBillCollection.Count; wb++)
                        {
                            //运单号*件数
                            wayBillNos += containerSendWayBills[i].WayBillCollection[wb].Number + "*" + containerSendWayBills[i].WayBillCollection[wb].QTY.ToString() + ",";
                            // barcode collects only the waybill numbers, each followed by a comma,
                            // as input for the QR code.
                            barcode += containerSendWayBills[i].WayBillCollection[wb].Number + ",";
                            // A newline is appended after every fourth waybill, e.g. five waybills
                            // give 'A*1,B*2,C*3,D*4,\nE*5,'.
                            if ((wb + 1) % 4 == 0)
                            {
                                wayBillNos += "\n";//折行显示，4个一折行
                            }
                            totalQTY += Convert.ToInt32(containerSendWayBills[i].WayBillCollection[wb].QTY);
                            totalVOL += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[wb].Volume);
                            totalWT += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[wb].Weight);
                        }

                        // Drops the last character. With five waybills that is the trailing comma;
                        // with exactly four the string ends in ',\n', so only the newline goes and
                        // the comma stays.
                        wayBillNos = wayBillNos.Substring(0, wayBillNos.Length - 1);
                    }

                    // The QR code and the company-specific adjustments run only when a session
                    // exists and LoginCompany is not the value tested here. A null userSession
                    // skips all of them.
                    if (userSession != null && userSession.LoginCompany != "闽菲")
                    {
                        int move = 0;
                        int barcodesize = 200;
                        if (userSession.LoginCompany == "ENT")
                        {
                            // move shifts the QR picture by whole rows. For this company it sits
                            // four rows higher and is drawn at size 150 instead of the default
                            // 200.
                            move = -4;
                            barcodesize = 150;
                            // When no waybills were listed, falls back to the entry's own
                            // Number*QTY with a trailing comma, so the waybill cell and the QR
                            // code still get content. If Number is blank, both stay empty.
                            wayBillNos = !string.IsNullOrWhiteSpace(wayBillNos) ? wayBillNos : (string.IsNullOrWhiteSpace(containerSendWayBills[i].Number) ? "" : containerSendWayBills[i].Number + "*" + containerSendWayBills[i].QTY + ",");
                            barcode = string.IsNullOrWhiteSpace(barcode) ? (!string.IsNullOrWhiteSpace(containerSendWayBills[i].Number) ? containerSendWayBills[i].Number + "," : "") : barcode;
                        }
                        else if (userSession.LoginCompany == "威达" || userSession.LoginCompany == "Exteam")
                        {
                            move = -5;
                        }
                        else if (userSession.LoginCompany == "蓝翼")
                        {
                            wayBillNos = !string.IsNullOrWhiteSpace(wayBillNos) ? wayBillNos : (string.IsNullOrWhiteSpace(containerSendWayBills[i].Number) ? "" : containerSendWayBills[i].Number + "*" + containerSendWayBills[i].QTY + ",");
                            barcode = string.IsNullOrWhiteSpace(barcode) ? (!string.IsNullOrWhiteSpace(containerSendWayBills[i].Number) ? containerSendWayBills[i].Number + "," : "") : barcode;
                        }
                        // When barcode is non-empty it always ends in a comma, and Substring
                        // removes it, e.g. 'A,B,' encodes 'A,B'. One LoginCompany value never gets
                        // a QR code.
                        if (userSession.LoginCompany != "大马物流" && barcode.Length > 0)
                        {
                            Bitmap bitmap = QRCodeHelper.CreateQRCode(barcode.Substring(0, barcode.Length - 1), size: barcodesize);
                            MemoryStream mss = new MemoryStream();
                            bitmap.Save(mss, System.Drawing.Imaging.ImageFormat.Bmp);
                            //图片右对齐

                            int index = worksheet.Pictures.Add(48 + extrarow + move, 6, mss);
                            Aspose.Cells.Drawing.Picture picture = worksheet.Pictures[index];
                            // MoveAndSize ties the picture to its anchor cells. LeftCM and TopCM
                            // then nudge it inside the anchor cell.
                            picture.Placement = PlacementType.MoveAndSize;
                            picture.BorderLineColor = System.Drawing.Color.White;
                            picture.BorderWeight = 5;
                            picture.LeftCM = 1;
                            picture.TopCM = -0.2;
                        }
                    }
                    // Every fixed cell below is offset by extrarow, so the same code fills
                    // templates with or without the header rows.
                    worksheet.Cells[7 + extrarow, 1].PutValue(containerSendWayBills[i].ShipAddress);
                    worksheet.Cells[11 + extrarow, 1].PutValue(containerSendWayBills[i].ShipToContact);
                    worksheet.Cells[12 + extrarow, 1].PutValue(containerSendWayBills[i].ShipToTel);
                    // Row 15 column 0 first receives PsRemarks. For one LoginCompany value
                    // GoodsName then overwrites it.
                    worksheet.Cells[15 + extrarow, 0].PutValue(containerSendWayBills[i].PsRemarks);
                    if (userSession != null && userSession.LoginCompany == "闽菲")
                    {

                        worksheet.Cells[15 + extrarow, 0].PutValue(containerSendWayBills[i].GoodsName);
                    }

                    // InsideNO gets the 1-based sheet position appended, e.g. 'X-3' on the third
                    // sheet.
                    worksheet.Cells[7 + extrarow, 7].PutValue(containerSendWayBills[i].InsideNO + "-" + (i + 1).ToString());
                    worksheet.Cells[9 + extrarow, 7].PutValue(containerSendWayBills[i].LoadingDate);
                    worksheet.Cells[10 + extrarow, 7].PutValue(containerSendWayBills[i].Marks);
                    worksheet.Cells[12 + extrarow, 6].PutValue(wayBillNos);

                    // For this company, if the waybills summed to zero cartons, the entry's own
                    // QTY is used when it is positive. Otherwise the summed total stays.
                    if (userSession != null && userSession.LoginCompany == "蓝翼")
                        totalQTY = containerSendWayBills[i].QTY != null && containerSendWayBills[i].QTY > 0 && totalQTY == 0 ? Convert.ToInt32(containerSendWayBills[i].QTY) : totalQTY;
                    worksheet.Cells[16 + extrarow, 7].PutValue(totalQTY.ToString() + " CTN");
                    // For these LoginCompany values the volume and weight cells are overwritten
                    // with empty text instead of showing the totals.
                    if (userSession != null && (userSession.LoginCompany == "银合" || userSession.LoginCompany == "蓝翼" || userSession.LoginCompany == "浚臣" || userSession.LoginCompany == "正奇专线" || userSession.LoginCompany == "大马物流"))
                    {//这些公司不显示体积和重量
                        worksheet.Cells[17 + extrarow, 7].PutValue("");
                        worksheet.Cells[18 + extrarow, 7].PutValue("");
                    }
                    else
                    {
                        worksheet.Cells[17 + extrarow, 7].PutValue(totalVOL.ToString() + " M³");
                        worksheet.Cells[18 + extrarow, 7].PutValue(totalWT.ToString() + " KG");
                    }
                    worksheet.Cells[19 + extrarow, 7].PutValue(containerSendWayBills[i].JobNo);

                }
                #endregion

                // fileName keeps the original extension. It is reused below to name the zip.
                string fileName = Path.GetFileName(ExportPath);
                var extension = Path.GetExtension(ExportPath);
                // The extension text is replaced with .xlsx, e.g. 'list.xls' becomes 'list.xlsx'.
                // An .xlsx path is left unchanged.
                downloadPath = ExportPath.Replace(extension, ".xlsx");

                // Sheet 0 is made active and selected, so the saved file opens on the first
                // delivery note.
                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;
                workbook.Save(downloadPath);

                //下载pdf
                List<string> imgNames = new List<string>();
                // Each PDF-bearing entry's Pdf string is split on '?' into separate URLs. Every
                // URL is downloaded and written under pdfExportPath, using the file name taken
                // from the URL path.
                if (containerSendWayBillModels.Count > 0)
                {
                    for (int i = 0; i < containerSendWayBillModels.Count; i++)
                    {
                        var containerSendWayBillModel = containerSendWayBillModels[i];

                        var piclists = containerSendWayBillModel.Pdf;
                        if (piclists.Trim() != "")
                        {
                            using (HttpClient hc = new HttpClient())
                            {
                                string[] fileUrls = piclists.Split(new char[] { '?' });

                                foreach (var fileUrl in fileUrls)
                                {
                                    try
                                    {
                                        // .Result blocks until the download finishes, and a failed
                                        // request surfaces here as an exception that the catch
                                        // below handles.
                                        byte[] content = hc.GetByteArrayAsync(fileUrl).Result;
                                        var imgName = Path.GetFileName(new Uri(fileUrl).LocalPath);
                                        var img = Path.Combine(pdfExportPath, imgName);
                                        // CreateDirectory does nothing when the folder already
                                        // exists, so calling it for every file is harmless.
                                        Directory.CreateDirectory(pdfExportPath);//先确保文件夹存在
                                        File.WriteAllBytes(img, content);
                                        imgNames.Add(img);
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any failure for one URL is logged and stops the whole
                                        // export with a message naming the entry's Id. The outer
                                        // catch rethrows that message to the caller.
                                        logger.Info($"派送单pdf失败，地址链接：{fileUrl}");
                                        throw new Exception("运单" + containerSendWayBillModel.Id + "上传的派送单pdf地址有问题请重新上传");
                                    }

                                }
                            }
                        }

                    }
                }
                //下载临时文件至本地,再压缩打成zip包发送给客户
                var zipName = Path.Combine(pdfExportPath, fileName.Replace(".xlsx", ".zip"));
                // The archive is built only when at least one PDF was downloaded. Otherwise the
                // caller receives the .xlsx path.
                if (imgNames.Count > 0)
                {
                    using (FileStream hj = new FileStream(zipName, FileMode.Create))
                    {

                        // The workbook and each PDF are added at the archive root under their own
                        // file names. Each source file is deleted right after it is added, so only
                        // the zip remains on disk.
                        using (ZipArchive archive = new ZipArchive(hj, ZipArchiveMode.Create))
                        {
                            //从指定文件中创建archive
                            archive.CreateEntryFromFile(downloadPath, Path.GetFileName(downloadPath));
                            foreach (var img in imgNames)
                            {
                                archive.CreateEntryFromFile(img, Path.GetFileName(img));
                                File.Delete(img);
                            }
                            File.Delete(downloadPath);
                        }
                        // From here on the returned path points to the zip instead of the
                        // workbook.
                        downloadPath = zipName;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return downloadPath;
        }
        #endregion

        #region 导出派送单
        /// <summary>
        /// 导出派送单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerSendWayBills"></param>
        /// <param name="pdfExportPath"></param>
        /// <returns></returns>
        public static string ExportSendList_QS(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills, string pdfExportPath = "")
        {
            logger.Info($"ExportSendList_QS导出派送单开始,userSession:{StringUtils.JsonToString(userSession)}");
            string downloadPath = "";
            try
            {
                //从模板文件中获取workbook对象
                Workbook workbook = new Workbook(TemplatePath);
                //先把pdf的排除
                List<ContainerSendWayBillModel> containerSendWayBillModels = containerSendWayBills.Where(s => !string.IsNullOrEmpty(s.Pdf)).ToList();
                // As in the LY export, entries with a Pdf value get no sheet and are only
                // downloaded later.
                containerSendWayBills = containerSendWayBills.Where(s => string.IsNullOrEmpty(s.Pdf)).ToList();

                #region 按柜子数量 插入sheet
                // The sheets are copied before the reordering below. Because all copies are still
                // identical, sheet i receives entry i in the sorted order without any problem.
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int sheetIndex = workbook.Worksheets.AddCopy(0);
                }
                #endregion

                string uploadPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                // Logo files are looked up in this folder by the CompanyLogo file name further
                // down.
                var saveDir = $"{ uploadPath}\\{ExportFilePath.PeersPath}";//获取图片上传目录
                // 先按“列表里出现的最小子单号(数值) asc”排序
                containerSendWayBills = containerSendWayBills
                  .OrderBy(c => (c.WayBillCollection != null && c.WayBillCollection.Count > 0)
                                ? c.WayBillCollection.Min(w => Convert.ToInt32(w.SerialNumber))
                                : int.MaxValue)
                  .ToList();
                string paixu = JsonConvert.SerializeObject(containerSendWayBills);
                #region sheet赋值
                // Sheets are filled in the sorted order: ascending by each entry's smallest
                // SerialNumber, with entries that have no waybills last via int.MaxValue. For
                // example, minimums of 12, none and 7 are written as 7, 12, none.
                for (int i = 0; i < containerSendWayBills.Count; i++)
                {


                    Worksheet worksheet = workbook.Worksheets[i];
                    // ======= 安全命名：确保非空 & 去重（Excel 不允许重名） =======
                    string safeName = RemoveSpecialCharacter(containerSendWayBills[i].Marks ?? "", "-");
                    if (string.IsNullOrWhiteSpace(safeName))
                    {
                        safeName = "Sheet"; // 兜底
                    }
                    // Cutting with an empty suffix first makes the base name fit before any
                    // counter is added.
                    safeName = CutSheetName(safeName, "");

                    // 如果Marks已经唯一，这里基本不会影响
                    int k = 1;
                    string tempName = safeName;
                    // The check covers every sheet in the workbook, including earlier ones named
                    // in this loop. On each clash the base name gets '(1)', '(2)', and so on, e.g.
                    // two entries with Marks 'ABC' become 'ABC' and 'ABC(1)'.
                    while (workbook.Worksheets.Cast<Worksheet>().Any(x => x.Name == tempName))
                    {
                        string suffix = $"({k++})";
                        tempName = CutSheetName(safeName, suffix); // 例如 “ABC(1)”
                    }
                    worksheet.Name = tempName;
                    //logo地方 合并单元格
                    //公司不为空的情况下 并且不需要隐藏信息的情况下 名称的地方 公司编码为空
                    int extrarow = 0;
                    // Unlike the LY export, the header rows are never deleted here, so extrarow
                    // stays 0. For the excluded customer pair the block is neither merged nor
                    // filled; when the company is hidden it is merged but left empty.
                    if (containerSendWayBills[i].CustomerId != 11809 || containerSendWayBills[i].CustomerName != "YDM")
                    {
                        worksheet.Cells.Merge(0, 0, 5, 9);
                        if (containerSendWayBills[i].CompanyName != null && containerSendWayBills[i].IsShow != "1")
                        {
                            double blankwidth = 1.5;
                            // blankwidth becomes the logo's left offset below: 1.5 cm normally,
                            // -1.5 cm when CompanyId is 1.
                            if (containerSendWayBills[i].CompanyId == 1) blankwidth = -1.5;
                            if (!string.IsNullOrWhiteSpace(containerSendWayBills[i].CompanyLogo))
                            {
                                // CompanyLogo is a file name inside saveDir. The picture is loaded
                                // from that path and anchored at cell (0,0), beneath the company
                                // text written afterwards.
                                var imagename = $"{saveDir}\\{containerSendWayBills[i].CompanyLogo}";
                                logger.Info(containerSendWayBills[i].Number + "的完整图片链接" + imagename);
                                int index = worksheet.Pictures.Add(0, 0, imagename);//在0行0列插入一张图
                                                                                    //获取刚刚插入的图片
                                Picture picture = worksheet.Pictures[index];
                                //设置图片随单元格移动和缩放
                                picture.Placement = PlacementType.MoveAndSize;
                                //设置图片边框
                                picture.BorderLineColor = System.Drawing.Color.White;
                                picture.BorderWeight = 5;
                                picture.LeftCM = blankwidth;
                                //设置图片高度
                                picture.Height = 107;
                                //设置图片宽度
                                picture.Width = 110;
                            }
                            // Company name, phone and address go into the merged block, as in the
                            // LY export.
                            worksheet.Cells[0, 0].PutValue(containerSendWayBills[i].CompanyName + "\n" + containerSendWayBills[i].CompanyTel + "\n" + containerSendWayBills[i].CompanyAddr);
                        }
                    }
                    int totalQTY = 0;
                    double totalVOL = 0;
                    double totalWT = 0;
                    string wayBillNos = "";
                    string barcode = "";
                    if (containerSendWayBills[i].WayBillCollection != null && containerSendWayBills[i].WayBillCollection.Count > 0)
                    {
                        for (int wb = 0; wb < containerSendWayBills[i].WayBillCollection.Count; wb++)
                        {
                            //运单号*件数,货物名称
                            wayBillNos += containerSendWayBills[i].WayBillCollection[wb].Number + "*" + containerSendWayBills[i].WayBillCollection[wb].QTY.ToString()+","+ containerSendWayBills[i].WayBillCollection[wb].GoodsName + ",";
                            // Each waybill adds two comma-separated parts, Number*QTY and
                            // GoodsName, e.g. 'A*2,Shoes,'. The line break after every fourth
                            // waybill therefore comes after eight parts.
                            barcode += containerSendWayBills[i].WayBillCollection[wb].Number + ",";
                            if ((wb + 1) % 4 == 0)
                            {
                                wayBillNos += "\n";//折行显示，4个一折行
                            }
                            totalQTY += Convert.ToInt32(containerSendWayBills[i].WayBillCollection[wb].QTY);
                            totalVOL += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[wb].Volume);
                            totalWT += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[wb].Weight);
                        }

                        // Removes the last character, just as in the LY export: the trailing
                        // comma, or the newline when the count is a multiple of four.
                        wayBillNos = wayBillNos.Substring(0, wayBillNos.Length - 1);
                    }

                    // Same QR rules as the LY export. Because extrarow is always 0 here, the
                    // picture row is 48 plus move, e.g. 44 for move -4.
                    if (userSession != null && userSession.LoginCompany != "闽菲")
                    {
                        int move = 0;
                        int barcodesize = 200;
                        if (userSession.LoginCompany == "ENT")
                        {
                            move = -4;
                            barcodesize = 150;
                            wayBillNos = !string.IsNullOrWhiteSpace(wayBillNos) ? wayBillNos : (string.IsNullOrWhiteSpace(containerSendWayBills[i].Number) ? "" : containerSendWayBills[i].Number + "*" + containerSendWayBills[i].QTY + ",");
                            barcode = string.IsNullOrWhiteSpace(barcode) ? (!string.IsNullOrWhiteSpace(containerSendWayBills[i].Number) ? containerSendWayBills[i].Number + "," : "") : barcode;
                        }
                        else if (userSession.LoginCompany == "威达" || userSession.LoginCompany == "Exteam")
                        {
                            move = -5;
                        }
                        else if (userSession.LoginCompany == "蓝翼")
                        {
                            wayBillNos = !string.IsNullOrWhiteSpace(wayBillNos) ? wayBillNos : (string.IsNullOrWhiteSpace(containerSendWayBills[i].Number) ? "" : containerSendWayBills[i].Number + "*" + containerSendWayBills[i].QTY + ",");
                            barcode = string.IsNullOrWhiteSpace(barcode) ? (!string.IsNullOrWhiteSpace(containerSendWayBills[i].Number) ? containerSendWayBills[i].Number + "," : "") : barcode;
                        }
                        if (userSession.LoginCompany != "大马物流" && barcode.Length > 0)
                        {
                            Bitmap bitmap = QRCodeHelper.CreateQRCode(barcode.Substring(0, barcode.Length - 1), size: barcodesize);
                            MemoryStream mss = new MemoryStream();
                            bitmap.Save(mss, System.Drawing.Imaging.ImageFormat.Bmp);
                            //图片右对齐

                            int index = worksheet.Pictures.Add(48 + extrarow + move, 6, mss);
                            Aspose.Cells.Drawing.Picture picture = worksheet.Pictures[index];
                            picture.Placement = PlacementType.MoveAndSize;
                            picture.BorderLineColor = System.Drawing.Color.White;
                            picture.BorderWeight = 5;
                            picture.LeftCM = 1;
                            picture.TopCM = -0.2;
                        }
                    }
                    worksheet.Cells[7 + extrarow, 1].PutValue(containerSendWayBills[i].ShipAddress);
                    worksheet.Cells[11 + extrarow, 1].PutValue(containerSendWayBills[i].ShipToContact);
                    worksheet.Cells[12 + extrarow, 1].PutValue(containerSendWayBills[i].ShipToTel);
                    // The remarks cell takes CustRemarks here. No company-specific override is
                    // applied.
                    worksheet.Cells[15 + extrarow, 0].PutValue(containerSendWayBills[i].CustRemarks);


                    // The suffix is the first waybill's SerialNumber truncated toward zero, e.g.
                    // 15.9 gives '15', so InsideNO 'X' is written as 'X-15'. This uses the first
                    // waybill in list order, not the minimum used for sorting. With no waybills or
                    // a null value the cell reads 'X-'.
                    string InsideNO = containerSendWayBills[i].WayBillCollection == null || containerSendWayBills[i].WayBillCollection.Count == 0
                                         || containerSendWayBills[i].WayBillCollection[0].SerialNumber == null ? ""
                                         : ((long)Math.Truncate(containerSendWayBills[i].WayBillCollection[0].SerialNumber.Value)).ToString();
                    worksheet.Cells[7 + extrarow, 7].PutValue(containerSendWayBills[i].InsideNO+"-"+InsideNO);
                    worksheet.Cells[9 + extrarow, 7].PutValue(containerSendWayBills[i].LoadingDate);
                    worksheet.Cells[10 + extrarow, 7].PutValue(containerSendWayBills[i].Marks);
                    worksheet.Cells[12 + extrarow, 6].PutValue(wayBillNos);

                    // Same fallback as the LY export: for this company, a zero waybill total is
                    // replaced by the entry's QTY when that is positive.
                    if (userSession != null && userSession.LoginCompany == "蓝翼")
                        totalQTY = containerSendWayBills[i].QTY != null && containerSendWayBills[i].QTY > 0 && totalQTY == 0 ? Convert.ToInt32(containerSendWayBills[i].QTY) : totalQTY;
                    // Only the carton total is written here. The volume and weight rows are left
                    // as they are in the template.
                    worksheet.Cells[16 + extrarow, 7].PutValue(totalQTY.ToString() + " CTN");
                    worksheet.Cells[19 + extrarow, 7].PutValue(containerSendWayBills[i].JobNo);
                }
                #endregion

                string fileName = Path.GetFileName(ExportPath);
                var extension = Path.GetExtension(ExportPath);
                // As in the LY export, the extension text is replaced with .xlsx to get the saved
                // workbook path.
                downloadPath = ExportPath.Replace(extension, ".xlsx");

                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;
                workbook.Save(downloadPath);
                //下载pdf
                List<string> imgNames = new List<string>();
                if (containerSendWayBillModels.Count > 0)
                {
                    for (int i = 0; i < containerSendWayBillModels.Count; i++)
                    {
                        var containerSendWayBillModel = containerSendWayBillModels[i];

                        var piclists = containerSendWayBillModel.Pdf;
                        // Same download loop as the LY export, but without a catch around each
                        // URL. A failed request or a malformed URL leaves the method through the
                        // outer catch as its original exception.
                        if (piclists.Trim() != "")
                        {
                            using (HttpClient hc = new HttpClient())
                            {
                                string[] fileUrls = piclists.Split(new char[] { '?' });
                                foreach (var fileUrl in fileUrls)
                                {
                                    // .Result blocks until the download completes. Files saved
                                    // before a failure stay in pdfExportPath.
                                    byte[] content = hc.GetByteArrayAsync(fileUrl).Result;
                                    var imgName = Path.GetFileName(new Uri(fileUrl).LocalPath);
                                    var img = Path.Combine(pdfExportPath, imgName);
                                    Directory.CreateDirectory(pdfExportPath);//先确保文件夹存在
                                    File.WriteAllBytes(img, content);
                                    imgNames.Add(img);
                                }
                            }
                        }

                    }
                }
                //下载临时文件至本地,再压缩打成zip包发送给客户
                var zipName = Path.Combine(pdfExportPath, fileName.Replace(".xlsx", ".zip"));
                // The zip is created only when at least one PDF was saved. Otherwise the .xlsx
                // path is returned.
                if (imgNames.Count > 0)
                {
                    using (FileStream hj = new FileStream(zipName, FileMode.Create))
                    {

                        // As before, the workbook and each PDF are stored at the archive root, and
                        // each source is deleted once added. The zip path is then returned in
                        // place of the workbook path.
                        using (ZipArchive archive = new ZipArchive(hj, ZipArchiveMode.Create))
                        {
                            //从指定文件中创建archive
                            archive.CreateEntryFromFile(downloadPath, Path.GetFileName(downloadPath));
                            foreach (var img in imgNames)
                            {
                                archive.CreateEntryFromFile(img, Path.GetFileName(img));
                                File.Delete(img);
                            }
                            File.Delete(downloadPath);
                        }
                        downloadPath = zipName;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return downloadPath;
        }
        #endregion
    }
}
