/*
 * Builds delivery-note spreadsheets with Aspose.Cells from a template, with one worksheet per
 * consignment record or group. ExportSendList_LY_Delivery fills copies of the template's first
 * sheet with a company header, a QR code, address and reference cells, and summed pieces, volume
 * and weight. It saves an .xlsx, and when records carry PDF links it downloads those files and
 * zips them with the workbook. ExportSendList_DM groups SendWaybillModel records by Marks,
 * InsideNO and CompanyId and copies the template into a fresh workbook for each group. It writes a
 * line-item table with totals into each sheet and saves either .xlsx or A5-landscape .pdf.
 */
using Aspose.Cells;
using Aspose.Cells.Drawing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// Records with a Pdf link get no worksheet and are only downloaded; every other record
        /// gets one sheet. Returns the full path of the saved .xlsx, or of the .zip when at least
        /// one PDF was downloaded. Any exception, including a failed download, reaches the caller.
        /// </summary>
        public static string ExportSendList_LY_Delivery(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills, string pdfExportPath = "")
        {
            logger.Info($"ExportSendList_LY_Delivery导出派送单开始,userSession:{StringUtils.JsonToString(userSession)}");
            string resultPath = "";
            try
            {
                Workbook work = new Workbook(TemplatePath);
                // The two filters split the input on Pdf being null or empty, so each record lands
                // in exactly one list.
                var containerSendWayBillsPdf = containerSendWayBills.Where(s => { return !String.IsNullOrEmpty(s.Pdf); }).ToList();
                containerSendWayBills = containerSendWayBills.Where(s => { return String.IsNullOrEmpty(s.Pdf); }).ToList();
                // Starts at 1 because the template's first sheet serves the first record. For 3
                // records two copies are appended, giving sheets 0 to 2 with a one-sheet template.
                // With no records lacking a Pdf, nothing is added and the template sheet is saved
                // unfilled.
                for (int d = 1; d < containerSendWayBills.Count; d++)
                {
                    int index = work.Worksheets.AddCopy(0);//从第一个表拷贝过来
                }
                string ImportPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                // Folder of company logo files on disk; each logo file name is appended to it
                // below.
                var PhotoPath = String.Format("{0}\\{1}", ImportPath, ExportFilePath.PeersPath);
                for (int c = 0; c < containerSendWayBills.Count; c++)
                {
                    Worksheet work1 = work.Worksheets[c];
                    // The sheet name is built from Marks with the 1-based sheet position as a "-N"
                    // suffix.
                    work1.Name = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[c].Marks, "-"), $"-{c + 1}");
                    // Despite its name, this is a row offset. Once the 5-row header is deleted,
                    // every later row moves up 5, so each fixed row index below adds it (row 7
                    // becomes row 2).
                    int colShiftLeft = 0;
                    // This one customer, matched by both id and name, always has the header rows
                    // removed.
                    if (containerSendWayBills[c].CustomerId == 11809 && (containerSendWayBills[c].CustomerName == "YDM"))
                    {
                        work1.Cells.DeleteRows(0, 5);//删除5行
                        colShiftLeft = -5;//整体左移
                    }
                    else
                    {
                        // A1:I5 becomes one merged cell that holds the company text written below.
                        work1.Cells.Merge(0, 0, 5, 9);
                        // The company header is shown only when CompanyName is set and IsShow is
                        // not "1"; otherwise the header rows are deleted as in the customer case
                        // above.
                        if (containerSendWayBills[c].CompanyName != null && containerSendWayBills[c].IsShow != "1")
                        {
                            // Logo offset from the left in centimetres: 1.5 normally, and -1.5 for
                            // CompanyId 1.
                            double picLeftShift = 1.5;
                            if (containerSendWayBills[c].CompanyId == 1)
                            {
                                picLeftShift = -1.5;
                            }
                            if (!string.IsNullOrWhiteSpace(containerSendWayBills[c].CompanyLogo))
                            {
                                var url = $"{PhotoPath}\\{containerSendWayBills[c].CompanyLogo}";
                                logger.Info($"{containerSendWayBills[c].Number}的完整图片链接{url}");
                                //图片,得到返回行的索引
                                int pictureIdx = work1.Pictures.Add(0, 0, url);
                                Picture picture = work1.Pictures[pictureIdx];
                                picture.Placement = PlacementType.FreeFloating; //指定位置和大小，为浮动效果，即放大缩小时，图片不会跟着浮动 

                                picture.BorderLineColor = Color.White;//白色边线
                                picture.BorderWeight = 5;
                                picture.LeftCM = picLeftShift;
                                picture.Height = 107;
                                picture.Width = 110;
                            }
                            // Name, phone and address go on separate lines of the merged A1 cell.
                            work1.Cells[0, 0].PutValue(containerSendWayBills[c].CompanyName + "\n" + containerSendWayBills[c].CompanyTel + "\n" + containerSendWayBills[c].CompanyAddr);
                        }
                        else
                        {
                            work1.Cells.DeleteRows(0, 5);//删除5行
                            colShiftLeft = -5;//整体左移
                        }
                    }

                    int piece = 0;
                    double volume = 0;
                    double weight = 0;

                    string serialNumbers = "";
                    string barCode = "";
                    // This guard keeps the Substring below from running on an empty string, where
                    // a length of -1 would throw.
                    if (containerSendWayBills[c].WayBillCollection != null && containerSendWayBills[c].WayBillCollection.Count > 0)
                    {
                        for (int n = 0; n < containerSendWayBills[c].WayBillCollection.Count; n++)
                        {
                            // Each waybill adds "Number*QTY,", and a newline follows every fourth
                            // entry. Five entries give "A*1,B*2,C*1,D*1,\nE*3,".
                            serialNumbers += containerSendWayBills[c].WayBillCollection[n].Number + "*" + containerSendWayBills[c].WayBillCollection[n].QTY + ",";
                            barCode += containerSendWayBills[c].WayBillCollection[n].Number + ",";
                            if ((n + 1) % 4 == 0)
                            {
                                serialNumbers += "\n";
                            }
                            // Pieces, volume and weight are summed over the bill's waybills for
                            // the summary cells.
                            piece += Convert.ToInt32(containerSendWayBills[c].WayBillCollection[n].QTY);
                            volume += Convert.ToDouble(containerSendWayBills[c].WayBillCollection[n].Volume);
                            weight += Convert.ToDouble(containerSendWayBills[c].WayBillCollection[n].Weight);
                        }
                        // This drops the last character: the five-entry example ends as
                        // "...\nE*3". With a count that is a multiple of 4, the character removed
                        // is the newline, so the final comma stays.
                        serialNumbers = serialNumbers.Substring(0, serialNumbers.Length - 1);
                    }
                    // The QR code and the fallbacks below apply only to sessions whose login
                    // company differs from the first excluded value; a null session skips them.
                    if (userSession != null && userSession.LoginCompany != "闽菲")
                    {
                        // By default the QR code is size 200 at its base row. Some login companies
                        // move it up rows, and one also shrinks it to 150.
                        int barCodeShiftLeft = 0;
                        int barCodeSize = 200;
                        if (userSession.LoginCompany == "ENT")
                        {
                            barCodeShiftLeft = -4;
                            barCodeSize = 150;
                            // When the bill had no waybills, its own Number and QTY stand in, so
                            // the sheet still shows one "Number*QTY," entry. If Number is blank,
                            // both strings stay empty.
                            serialNumbers = !string.IsNullOrWhiteSpace(serialNumbers) ? serialNumbers : !string.IsNullOrWhiteSpace(containerSendWayBills[c].Number) ? $"{containerSendWayBills[c].Number}*{containerSendWayBills[c].QTY}," : "";
                            barCode = string.IsNullOrWhiteSpace(barCode) ? !string.IsNullOrWhiteSpace(containerSendWayBills[c].Number) ? $"{containerSendWayBills[c].Number}," : "" : barCode;
                        }
                        else if (userSession.LoginCompany == "威达" || userSession.LoginCompany == "Exteam")
                        {
                            barCodeShiftLeft = -5;
                        }
                        else if (userSession.LoginCompany == "蓝翼")
                        {
                            serialNumbers = !string.IsNullOrWhiteSpace(serialNumbers) ? serialNumbers : !string.IsNullOrWhiteSpace(containerSendWayBills[c].Number) ? $"{containerSendWayBills[c].Number}*{containerSendWayBills[c].QTY}," : "";
                            barCode = string.IsNullOrWhiteSpace(barCode) ? !string.IsNullOrWhiteSpace(containerSendWayBills[c].Number) ? $"{containerSendWayBills[c].Number}," : "" : barCode;
                        }
                        // A non-empty barCode is required, so a bill with neither waybills nor a
                        // fallback number gets no QR code.
                        if (userSession.LoginCompany != "大马物流" && !string.IsNullOrEmpty(barCode))
                        {
                            // The QR code encodes the comma-joined waybill numbers without the
                            // trailing comma.
                            string zmBarCode = barCode.Substring(0, barCode.Length - 1);
                            Image image = QRCodeHelper.CreateQRCode(zmBarCode, barCodeSize, 5);
                            MemoryStream ms = new MemoryStream();
                            image.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                            // Pictures.Add takes the row and then the column, so the code is
                            // anchored in column G at row 48 with the header kept. It moves to row
                            // 43 after the header deletion, and to row 39 when also shifted by 4.
                            int pictureIdx2 = work1.Pictures.Add(6 + colShiftLeft + 42 + barCodeShiftLeft, 6, ms);
                            Picture picture2 = work1.Pictures[pictureIdx2];
                            picture2.Placement = PlacementType.FreeFloating; //指定位置和大小，为浮动效果，即放大缩小时，图片不会跟着浮动 
                            picture2.BorderLineColor = Color.White;//白色边线
                            picture2.BorderWeight = 5;
                            picture2.LeftCM = 1;
                            picture2.TopCM = -0.2;
                        }
                    }

                    // Fixed template cells, each moved by colShiftLeft: column B holds consignee
                    // data and column H reference data.
                    work1.Cells[7 + colShiftLeft, 1].PutValue(containerSendWayBills[c].ShipAddress);
                    work1.Cells[11 + colShiftLeft, 1].PutValue(containerSendWayBills[c].ShipToContact);
                    work1.Cells[12 + colShiftLeft, 1].PutValue(containerSendWayBills[c].ShipToTel);
                    work1.Cells[15 + colShiftLeft, 0].PutValue(containerSendWayBills[c].PsRemarks);
                    // For this login company the goods name replaces the remarks in the same cell.
                    if (userSession != null && userSession.LoginCompany == "闽菲")
                    {
                        work1.Cells[15 + colShiftLeft, 0].PutValue(containerSendWayBills[c].GoodsName);
                    }
                    // The internal number is joined with the 1-based sheet position, e.g. InsideNO
                    // "A100" on the second sheet gives "A100-2".
                    work1.Cells[7 + colShiftLeft, 7].PutValue(containerSendWayBills[c].InsideNO + "-" + (c + 1).ToString());
                    work1.Cells[9 + colShiftLeft, 7].PutValue(containerSendWayBills[c].LoadingDate);
                    work1.Cells[10 + colShiftLeft, 7].PutValue(containerSendWayBills[c].Marks);
                    work1.Cells[12 + colShiftLeft, 6].PutValue(serialNumbers);
                    if (userSession != null && userSession.LoginCompany == "蓝翼")
                    {
                        // When no waybill pieces were summed and the bill's own QTY is positive,
                        // that QTY is used as the piece count.
                        piece = containerSendWayBills[c].QTY > 0 && piece == 0 ? Convert.ToInt32(containerSendWayBills[c].QTY) : piece;
                    }
                    work1.Cells[16 + colShiftLeft, 7].PutValue(piece.ToString() + " CTN");

                    // For these login companies the volume and weight cells are blanked,
                    // overwriting whatever the template holds there.
                    if (userSession != null && (userSession.LoginCompany == "银合" || userSession.LoginCompany == "蓝翼" || userSession.LoginCompany == "浚臣" || userSession.LoginCompany == "正奇专线" || userSession.LoginCompany == "大马物流"))
                    {
                        work1.Cells[17 + colShiftLeft, 7].PutValue("");
                        work1.Cells[18 + colShiftLeft, 7].PutValue("");
                    }
                    else
                    {
                        work1.Cells[17 + colShiftLeft, 7].PutValue(volume.ToString() + " M³");
                        work1.Cells[18 + colShiftLeft, 7].PutValue(weight.ToString() + " KG");
                    }

                    work1.Cells[19 + colShiftLeft, 7].PutValue(containerSendWayBills[c].JobNo);
                }
                // The file name is taken from the original ExportPath and later reused for the zip
                // name.
                var FileName = Path.GetFileName(ExportPath);
                var extension = Path.GetExtension(ExportPath);
                resultPath = ExportPath.Replace(extension, ".xlsx");
                // Makes the workbook open on the first sheet.
                work.Worksheets.ActiveSheetIndex = 0;//将第一张做为默认激活状态
                work.Worksheets[0].IsSelected = true;
                work.Save(resultPath);
                List<string> pdfPathAy = new List<string>();
                // Each download blocks on .Result using a new HttpClient. The file keeps the last
                // segment of its URL path as its name and is written under pdfExportPath, which is
                // created if needed.
                if (containerSendWayBillsPdf.Count > 0)
                {
                    for (int i = 0; i < containerSendWayBillsPdf.Count; i++)
                    {
                        var containerSendWayBill = containerSendWayBillsPdf[i];
                        var pdfUrl = containerSendWayBill.Pdf;
                        // Links that are only whitespace are skipped.
                        if (pdfUrl.Trim() != "")
                        {
                            using (HttpClient client = new HttpClient())
                            {
                                var fileBytes = client.GetByteArrayAsync(pdfUrl).Result;
                                var fileName = Path.GetFileName(new Uri(pdfUrl).LocalPath);
                                var output = Path.Combine(pdfExportPath, fileName);
                                Directory.CreateDirectory(pdfExportPath);
                                File.WriteAllBytes(output, fileBytes);
                                pdfPathAy.Add(output);
                            }
                        }
                    }
                }
                // The zip name reuses the export file name with ".xlsx" replaced by ".zip", and
                // the zip is placed beside the downloaded PDFs.
                var zipOutput = Path.Combine(pdfExportPath, FileName.Replace(".xlsx", ".zip"));
                // The zip is built only when something was downloaded; otherwise the .xlsx path is
                // returned.
                if (pdfPathAy.Count > 0)
                {
                    using (FileStream zipToOpen = new FileStream(zipOutput, FileMode.Create))
                    {
                        using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Create))
                        {
                            // The workbook and each PDF are added under their bare file names and
                            // then deleted, so afterwards only the zip is left of them.
                            archive.CreateEntryFromFile(resultPath, Path.GetFileName(resultPath));
                            foreach (var file in pdfPathAy)
                            {
                                archive.CreateEntryFromFile(file, Path.GetFileName(file));
                                File.Delete(file);
                            }
                            File.Delete(resultPath);
                        }
                        // The result now points to the zip instead of the deleted workbook.
                        resultPath = zipOutput;
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return resultPath;
        }

        /// <summary>
        /// Returns only the file name of the saved file, not the full path returned by
        /// ExportSendList_LY_Delivery. Throws when a group's company has no extended record. It
        /// also writes the computed Volume back onto the input models.
        /// </summary>
        public static string ExportSendList_DM(UserSession userSession, string TemplatePath, string ExportPath, List<SendWaybillModel> containerSendWayBills, ToolClass.ExportType exportType = ToolClass.ExportType.Excel, string MethodTypeName = null)
        {
            string resultPath = "";
            try
            {
                Workbook workBook = new Workbook();
                // Starts from an empty workbook, so every sheet comes from a template copy.
                workBook.Worksheets.Clear();//清掉所有自带表格
                Workbook workBookTemplate = new Workbook(TemplatePath);//模板Sheet
                //根据封条号整理数据
                var allData = containerSendWayBills.Where(item => item.Marks != null).Select(item => new gp<string, string, long>(item.Marks ?? string.Empty, item.InsideNO ?? string.Empty, item.CompanyId ?? 0)).Distinct().OrderBy(e => e.Marks).ToList();//封条号去重-》InsideNo（主单）-》公司ID去重
                var allCompanyIds = containerSendWayBills.Where(e => e.CompanyId != null).Select(e => (long)e.CompanyId).Distinct().ToList();//所有开单公司
                List<V_CompanyExtendModel> allCompanies = BaseDataDALHelper.QueryCompanyExtends(allCompanyIds);
                //提前加载公司LOGO
                foreach (var p in allCompanies)
                {
                    // Each company's logo is fetched once here, using the last '/' segment of Logo
                    // as the object name, so all sheets of that company reuse the same bytes.
                    if (!string.IsNullOrWhiteSpace(p.Logo))
                    {
                        var Logourl2 = p.Logo.Split('/');
                        var picName2 = Logourl2[Logourl2.Length - 1].ToString();
                        p.LogoByte = ToolDAL.CustomsOssHelper.GetObjectByte(picName2);
                    }
                }
                // Adds one template copy per group, named SheetN; index d matches allData[d], and
                // the next loop renames the sheet.
                for (var d = 0; d < allData.Count; d++)
                {
                    Worksheet templateSheet = workBookTemplate.Worksheets[0];
                    Worksheet sheet = workBook.Worksheets.Add(String.Format("Sheet{0}", d + 1));
                    sheet.Copy(templateSheet);
                }
                string ImportPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                var PhotoPath = String.Format("{0}\\{1}", ImportPath, ExportFilePath.PeersPath);
                for (var d = 0; d < allData.Count; d++)
                {
                    var sheet = workBook.Worksheets[d];
                    var sheetIndex = CutSheetName(RemoveSpecialCharacter(allData[d].Marks, "-"), $"-{d + 1}");
                    sheet.Name = sheetIndex;
                    //Line Item
                    List<SendWaybillModel> sheetNumbers = containerSendWayBills.Where(w => w.Marks == allData[d].Marks && (w.InsideNO ?? string.Empty) == allData[d].InsideNO && (w.CompanyId ?? 0) == allData[d].CompanyId).ToList();
                    DataTable dt;
                    // Two column layouts. Empty names get DataTable default column names and only
                    // hold positions that line up with the template's columns.
                    if (MethodTypeName == "无体积") dt = new DataTable()
                    {
                        Columns = { "No", "PARCEL NO", "", "PCS", "", "", "Weight" },
                    };
                    else
                    {
                        dt = new DataTable()
                        {
                            Columns = { "No", "PARCEL NO", "", "PCS", "LENGTH", "WIDTH", "HEIGHT", "TOTAL", "Weight" },
                        };
                    }
                    if (sheetNumbers != null && sheetNumbers.Count > 0)
                    {
                        decimal totalVolume = 0;
                        decimal totalChWeight = 0;
                        Int64 totalPiece = 0;
                        // 1-based line number shown in column A.
                        long number1 = 1;
                        foreach (var sn in sheetNumbers)
                        {
                            DataRow row = dt.NewRow();
                            row["No"] = number1;
                            row["PARCEL NO"] = sn.Number;
                            row["PCS"] = sn.QTY;
                            if (MethodTypeName != "无体积")
                            {
                                // Dimensions are written with two decimals.
                                row["LENGTH"] = Transformation.ToDecimal(sn.Length, 2);
                                row["WIDTH"] = Transformation.ToDecimal(sn.Width, 2);
                                row["HEIGHT"] = Transformation.ToDecimal(sn.Height, 2);
                            }
                            if (MethodTypeName != "无体积")
                            {
                                // Volume is L×W×H / 1,000,000 per carton, passed through RoundUp,
                                // then multiplied by QTY. CompanyId 2 uses 2 decimals and the
                                // others use 3. For example, 50×40×30 gives 0.06, and QTY 3 gives
                                // 0.18.
                                if (sn.CompanyId == 2)
                                {
                                    var mjVolume = Transformation.RoundUp(Transformation.ToDecimal(sn.Length, 2) * Transformation.ToDecimal(sn.Width, 2) * Transformation.ToDecimal(sn.Height, 2) / 1000000, 2);
                                    // Overwrites Volume on the caller's model.
                                    sn.Volume = Transformation.RoundUp(mjVolume * Transformation.ToInt(sn.QTY), 2);
                                }
                                else
                                {
                                    var dmVolume = Transformation.RoundUp(Transformation.ToDecimal(sn.Length, 2) * Transformation.ToDecimal(sn.Width, 2) * Transformation.ToDecimal(sn.Height, 2) / 1000000, 3);
                                    sn.Volume = Transformation.RoundUp(dmVolume * Transformation.ToInt(sn.QTY), 3);
                                }
                                row["TOTAL"] = Transformation.ToDecimal(sn.Volume);
                                totalVolume += Transformation.ToDecimal(sn.Volume);
                                // The row and the weight total use the same SafeRoundUp value, so
                                // the total matches the listed rows.
                                row["Weight"] = Transformation.SafeRoundUp(sn.Weight);
                                totalChWeight += Transformation.SafeRoundUp(sn.Weight);
                            }
                            // Pieces are totalled in both layouts; volume and weight only in the
                            // full layout.
                            totalPiece += Transformation.ToInt(sn.QTY);
                            number1++;
                            dt.Rows.Add(row);
                        }
                        // Header fields come from the group's first record.
                        var sheetNum = sheetNumbers[0];
                        // The company is looked up by the group's CompanyId. A group with a null
                        // CompanyId has key 0 and finds no company unless one with id 0 exists,
                        // which leads to the exception below.
                        var _companyInfo = allCompanies.FirstOrDefault(e => e.CompanyId == allData[d].CompanyId);
                        if (_companyInfo != null)
                        {
                            if (_companyInfo.LogoByte != null)
                            {
                                // The logo stream is disposed after Pictures.Add, and the picture
                                // sits at A1 with small margins.
                                using (MemoryStream ms = new MemoryStream(_companyInfo.LogoByte))
                                {
                                    int pictureIdx = sheet.Pictures.Add(0, 0, ms);
                                    Picture picture = sheet.Pictures[pictureIdx];
                                    picture.Placement = PlacementType.FreeFloating; //指定位置和大小，为浮动效果，即放大缩小时，图片不会跟着浮动 
                                    picture.BorderLineColor = System.Drawing.Color.White;//白色边线
                                    picture.BorderWeight = 5;
                                    picture.LeftCM = 0.3;
                                    picture.TopCM = 0.2;
                                    picture.Height = 80;
                                    picture.Width = 130;
                                }
                            }
                            sheet.Cells["C1"].Value = _companyInfo.CompanyName;
                            sheet.Cells["C2"].Value = _companyInfo.Address;
                            sheet.Cells["C3"].Value = _companyInfo.Phone + "\n" + _companyInfo.COMPANYWEBSITE;

                            sheet.Cells["C5"].Value = sheetNum.CompanyName;
                            sheet.Cells["C6"].Value = sheetNum.Consignees;
                            sheet.Cells["C7"].Value = sheetNum.Tel;
                            sheet.Cells["C8"].Value = sheetNum.Marks;
                            sheet.Cells["C9"].Value = sheetNum.Address;

                            // The cargo label in B16 and B19 depends on the short name, matched
                            // after upper-casing. The first branch wins when both texts occur, and
                            // no match leaves the template cells as they are.
                            if (!string.IsNullOrWhiteSpace(_companyInfo.CompanyShortName) && _companyInfo.CompanyShortName.ToUpper().Contains("ST"))
                            {
                                sheet.Cells["B16"].Value = "SAMPLE CARGO";
                                sheet.Cells["B19"].Value = "SAMPLE CARGO";
                            }
                            else if (!string.IsNullOrWhiteSpace(_companyInfo.CompanyShortName) && (_companyInfo.CompanyShortName.ToUpper().Contains("XL")))
                            {
                                sheet.Cells["B16"].Value = "DEMO FREIGHT";
                                sheet.Cells["B19"].Value = "DEMO FREIGHT";
                            }
                            var no1 = sheetNum.InvoiceNo;
                            var no2 = sheetNum.DeliveryNo;
                            // When either the invoice or the delivery number is missing on the
                            // first record, both are regenerated together.
                            if (string.IsNullOrWhiteSpace(no1) || string.IsNullOrWhiteSpace(no2))
                            {
                                // Ids come from every record in the group that has a WaybillId and
                                // a positive ContainerId, deduplicated and comma-joined. The
                                // container and customer come from the first record.
                                var waybillIds = string.Join(",", sheetNumbers.Where(w => w.WaybillId != null && w.ContainerId > 0).Select(w => w.WaybillId.ToString()).Distinct().ToArray());
                                var number = ContainerDALHelper.GenerateIVDONumber(DateTime.Now, waybillIds, Transformation.ToInt(sheetNumbers[0].ContainerId), userSession, sheetNumbers[0].CustomerId);
                                no1 = number.Item1;
                                no2 = number.Item2;
                            }
                            sheet.Cells["G5"].Value = no1;
                            sheet.Cells["G6"].Value = no2;
                            sheet.Cells["G7"].Value = allData[d].InsideNO;
                            sheet.Cells["G9"].Value = sheetNum.LoadingDate;

                            //Lineitem
                            sheet.Cells.ImportDataTable(dt, false, "A13");
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                sheet.Cells.Merge(12 + i, 1, 1, 2);
                                if (MethodTypeName == "无体积")
                                {
                                    sheet.Cells.Merge(12 + i, 3, 1, 6);
                                }
                            }
                            // Totals go one row below a blank row after the items: with 3 items on
                            // rows 13 to 15, the totals sit on row 17. The 无体积 layout puts the
                            // piece total in H as well as D.
                            if (MethodTypeName == "无体积")
                            {
                                sheet.Cells[$"H{14 + dt.Rows.Count}"].Value = totalPiece;
                            }
                            else
                            {
                                sheet.Cells[$"H{14 + dt.Rows.Count}"].Value = totalVolume;
                                sheet.Cells[$"I{14 + dt.Rows.Count}"].Value = totalChWeight;
                            }
                            sheet.Cells[$"D{14 + dt.Rows.Count}"].Value = totalPiece;

                        }
                        else
                        {
                            // This aborts the whole export before anything is saved.
                            throw new Exception("公司信息缺失");
                        }
                    }
                }
                var FileName = Path.GetFileName(ExportPath);
                var extension = Path.GetExtension(ExportPath);
                string xlsPath = "";
                //指定导出格式
                if (exportType == ToolClass.ExportType.Pdf)
                {
                    // For PDF output each sheet is set to A5 landscape; Save then picks the PDF
                    // format from the .pdf extension.
                    foreach (var workSheet in workBook.Worksheets)
                    {
                        workSheet.PageSetup.PaperSize = PaperSizeType.PaperA5;//a5
                        workSheet.PageSetup.Orientation = PageOrientationType.Landscape;//横向打印
                    }
                    xlsPath = ExportPath.Replace(extension, ".pdf");
                    workBook.Worksheets.ActiveSheetIndex = 0;//将第一张做为默认激活状态
                    workBook.Worksheets[0].IsSelected = true;
                    workBook.Save(xlsPath);
                }
                else
                {
                    xlsPath = ExportPath.Replace(extension, ".xlsx");
                    workBook.Worksheets.ActiveSheetIndex = 0;//将第一张做为默认激活状态
                    workBook.Worksheets[0].IsSelected = true;
                    workBook.Save(xlsPath);
                }
                // Only the file name is returned; the caller must already know the folder of
                // ExportPath.
                resultPath = Path.GetFileName(xlsPath);
            }
            catch (Exception ee)
            {
                throw ee;
            }
            return resultPath;
        }
    }
}
