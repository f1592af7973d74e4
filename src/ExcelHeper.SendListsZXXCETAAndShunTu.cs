/*
 * Exports container shipping lists to Excel with Aspose.Cells, each method filling a different
 * workbook template from the same list of ContainerSendWayBillModel items. Three of the methods
 * copy the template's first sheet once per extra item and fill sheet j from item j with header
 * data, fees or waybill details, and in one case a logo and QR code. The fourth copies the
 * template's second sheet per item, writes one summary table of all items to sheet 0 and fills a
 * label sheet per item after it. Each method saves the workbook under ExportPath with an .xlsx
 * extension and returns that path, rethrowing any failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Aspose.Cells;
using Aspose.Cells.Drawing;
using Newtonsoft.Json;
using System.Drawing;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using log4net;
namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 导出Excel类
    /// </summary>
    public partial class ExcelHeper
    {
        /// <summary>
        /// 导出发货清单到Excel（pelvovan）
        /// </summary>
        /// <param name="userSession">当前用户信息</param>
        /// <param name="TemplatePath">导出模板路径</param>
        /// <param name="ExportPath">导出路径</param>
        /// <param name="containerSendWayBills">装柜单对象集合</param>
        /// <returns></returns>
        public static string ExportSendList_ZX(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            // Builds one sheet per item from a template whose first sheet is the layout; when an
            // item has no company name its five header rows are deleted, and every later row index
            // moves up by five through Rows.
            string returnPath = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                // Starting at 1 keeps the template sheet itself for item 0, so n items give n
                // sheets; an empty list saves the template unchanged.
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int CopyIndex = workbook.Worksheets.AddCopy(0);
                }
                // The logo folder is the configured upload root joined with the peers subfolder
                // using backslashes.
                string ImportPhotoPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);//上传文档存储地址
                string SavePeersPath = $"{ImportPhotoPath}\\{ExportFilePath.PeersPath}";
                for (int j = 0; j < containerSendWayBills.Count; j++)
                {
                    Worksheet workbookSheet = workbook.Worksheets[j];
                    // The 1-based position suffix, such as "-3" for the third item, is passed with
                    // the cleaned marks to form the sheet name.
                    workbookSheet.Name = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[j].Marks, "-"), "-" + (j + 1));
                    // Row offset added to every later cell write: 0 while the header block stays,
                    // -5 once it is deleted.
                    int Rows = 0;
                    if (containerSendWayBills[j].CompanyName != null)
                    {
                        // The logo file must exist at this path whenever a company name is set;
                        // Pictures.Add reads it, and a failure ends the export through the catch
                        // below.
                        string SrcFilePath = $"{SavePeersPath}\\{containerSendWayBills[j].CompanyLogo}";
                        int index = workbookSheet.Pictures.Add(0, 0, SrcFilePath);
                        Picture picture = workbookSheet.Pictures[index];
                        picture.Placement = PlacementType.FreeFloating;
                        picture.BorderLineColor = Color.White;
                        picture.BorderWeight = 5;
                        picture.LeftCM = 0.25;
                        picture.TopCM = 0.25;
                        picture.Height = 100;
                        picture.Width = 220;
                        // A multi-line company name puts its first line in row 0 and its second in
                        // row 2 of column E; lines past the second are not written.
                        if (containerSendWayBills[j].CompanyName.Contains("\n"))
                        {
                            workbookSheet.Cells[0, 4].PutValue(containerSendWayBills[j].CompanyName.Split('\n')[0]);
                            workbookSheet.Cells[2, 4].PutValue(containerSendWayBills[j].CompanyName.Split('\n')[1]);
                        }
                        else
                        {
                            workbookSheet.Cells[0, 4].PutValue(containerSendWayBills[j].CompanyName);
                        }
                        workbookSheet.Cells[4, 0].PutValue(containerSendWayBills[j].CompanyAddr);
                    }
                    else
                    {
                        // Without a company, rows 0 to 4 are removed, so a cell the template keeps
                        // at row 9, such as the ship address, is written at row 4.
                        workbookSheet.Cells.DeleteRows(0, 5);//删除空白行
                        Rows = -5;
                    }
                    // Per-sheet totals summed over the item's waybills; Convert turns null values
                    // into 0, and a quantity outside the int range throws.
                    var QTYTotal = 0;
                    var VolumeTotal = 0.0;
                    var WeightTotal = 0.0;
                    var Qrcodeno = "";

                    var FreightTotal = 0.0;
                    var TaxTotal = 0.0;
                    var ExtrasAmountTotal = 0.0;

                    if (containerSendWayBills[j].WayBillCollection.Count > 0)
                    {
                        string waybillnos = "";
                        for (int a = 0; a < containerSendWayBills[j].WayBillCollection.Count; a++)
                        {
                            // Entries take the form Number*QTY, comma separated, with a line break
                            // after every fourth, e.g. four waybills give "A*1,B*2,C*3,D*4,"
                            // followed by a line break.
                            Qrcodeno += containerSendWayBills[j].WayBillCollection[a].Number+"*"+ containerSendWayBills[j].WayBillCollection[a].QTY+",";
                            waybillnos += containerSendWayBills[j].WayBillCollection[a].Number + ",";
                            if ((a + 1) % 4 == 0)
                            {
                                Qrcodeno += "\n";
                            }
                            QTYTotal += Convert.ToInt32(containerSendWayBills[j].WayBillCollection[a].QTY);
                            VolumeTotal += Convert.ToDouble(containerSendWayBills[j].WayBillCollection[a].ConfirmVolume);
                            WeightTotal += Convert.ToDouble(containerSendWayBills[j].WayBillCollection[a].Weight);

                            FreightTotal += Convert.ToDouble(containerSendWayBills[j].WayBillCollection[a].Freight);
                            TaxTotal += Convert.ToDouble(containerSendWayBills[j].WayBillCollection[a].Tax);
                            ExtrasAmountTotal += Convert.ToDouble(containerSendWayBills[j].WayBillCollection[a].ExtrasAmount);
                        }
                        // Drops the last character: a trailing comma, or the line break when the
                        // count is a multiple of four, in which case the comma before it stays.
                        Qrcodeno = Qrcodeno.Substring(0, Qrcodeno.Length - 1);
                        //插入二维码
                        var bitmap = QRCodeHelper.CreateQRCode(waybillnos.Substring(0, waybillnos.Length-1), 100, 5);
                        // The QR code encodes the comma-joined waybill numbers without their
                        // trailing comma; its bitmap is saved as BMP into a stream that Aspose
                        // reads the picture from.
                        MemoryStream ms = new MemoryStream();
                        bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                        // Anchored at row 40 plus the offset in column I, so it follows the header
                        // deletion, e.g. row 35 when the item has no company.
                        int index1 = workbookSheet.Pictures.Add(40 + Rows, 8, ms);
                        Picture picture1 = workbookSheet.Pictures[index1];
                        picture1.Placement = PlacementType.FreeFloating;
                        picture1.BorderLineColor = Color.White;
                        picture1.BorderWeight = 5;
                        picture1.LeftCM = 1.0;
                        picture1.TopCM = 0.0;
                    }

                    // A missing date or the value 1900-01-01 is blanked on the caller's model
                    // itself, so the cleared value remains after the export.
                    if(containerSendWayBills[j].EstimatedArrivalDate == null || containerSendWayBills[j].EstimatedArrivalDate== "1900-01-01")
                    {
                        containerSendWayBills[j].EstimatedArrivalDate = "";
                    }
                    workbookSheet.Cells[9 + Rows, 0].PutValue(containerSendWayBills[j].ShipAddress);
                    workbookSheet.Cells[7 + Rows, 0].PutValue(containerSendWayBills[j].ShipToContact);
                    workbookSheet.Cells[8 + Rows, 0].PutValue(containerSendWayBills[j].ShipToTel);

                    // The container number gets the same 1-based suffix as the sheet name.
                    workbookSheet.Cells[6 + Rows, 7].PutValue(containerSendWayBills[j].InsideNO + "-" + (j + 1));
                    workbookSheet.Cells[9 + Rows, 7].PutValue(containerSendWayBills[j].LoadingDate);
                    workbookSheet.Cells[12 + Rows, 7].PutValue(containerSendWayBills[j].Marks);
                    workbookSheet.Cells[13 + Rows, 7].PutValue(containerSendWayBills[j].PsRemarks);
                    workbookSheet.Cells[11 + Rows, 7].PutValue(containerSendWayBills[j].EstimatedArrivalDate);
                    workbookSheet.Cells[10 + Rows, 7].PutValue("CHINA / " + containerSendWayBills[j].PortNumber);

                    // The totals row is written as text with units, e.g. 12 becomes "12 CTN",
                    // while the fee cells below stay numeric.
                    workbookSheet.Cells[16 + Rows, 6].PutValue(QTYTotal + " CTN");
                    workbookSheet.Cells[16 + Rows, 3].PutValue(VolumeTotal + " M³");
                    workbookSheet.Cells[16 + Rows, 0].PutValue(WeightTotal + " KG");

                    workbookSheet.Cells[18 + Rows, 6].PutValue(FreightTotal);
                    workbookSheet.Cells[19 + Rows, 6].PutValue(TaxTotal);
                    workbookSheet.Cells[20 + Rows, 6].PutValue(ExtrasAmountTotal);
                    // The grand total is freight plus extras plus tax, from the same sums written
                    // in the three rows above.
                    workbookSheet.Cells[21 + Rows, 6].PutValue(FreightTotal + ExtrasAmountTotal + TaxTotal);
                }
                //操作文件
                string FileName = Path.GetFileName(ExportPath);
                // ExportPath must carry an extension, since Replace needs a non-empty old value;
                // "out.xls" becomes "out.xlsx".
                string FileSuffix = Path.GetExtension(ExportPath);
                returnPath = ExportPath.Replace(FileSuffix, ".xlsx");
                // Makes the saved workbook open on the first sheet, with that sheet selected.
                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;
                workbook.Save(returnPath);
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing template or logo file, reaches the caller, and no
                // path is returned.
                throw ex;
            }
            return returnPath;
        }

        /// <summary>
        /// 导出发货清单到Excel（galtalia）
        /// </summary>
        /// <param name="userSession">当前用户信息</param>
        /// <param name="TemplatePath">导出模板路径</param>
        /// <param name="ExportPath">导出路径</param>
        /// <param name="containerSendWayBills">装柜单对象集合</param>
        /// <returns></returns>
        public static string ExportSendList_XC(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            // Fills one sheet per item from a template whose first sheet holds a logo picture at
            // index 1; the company header is written only for items with a company name when the
            // session's login company is one of two fixed values, otherwise the template header
            // stays.
            string returnPath = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int CopyIndex = workbook.Worksheets.AddCopy(0);
                }
                for (int j = 0; j < containerSendWayBills.Count; j++)
                {
                    Worksheet workbookSheet = workbook.Worksheets[j];
                    // Sheet names take the cleaned marks plus a 1-based suffix in parentheses,
                    // such as "(2)".
                    workbookSheet.Name = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[j].Marks, "-"), $"({j+1})");
                    var CompanyName = containerSendWayBills[j].CompanyName;
                    if (containerSendWayBills[j].CompanyName != null && (userSession.LoginCompany == "galtalia" || userSession.LoginCompany == "teldavel"))
                    {
                        string ImportPhotoPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);//上传文档存储地址
                        string SavePeersPath = $"{ImportPhotoPath}\\{ExportFilePath.PeersPath}";
                        string SrcFilePath = $"{SavePeersPath}\\{containerSendWayBills[j].CompanyLogo}";

                        byte[] bytes = null;
                        // The whole logo file is read into memory; a missing file throws and ends
                        // the export.
                        using (FileStream fs = new FileStream(SrcFilePath, FileMode.Open, FileAccess.Read))
                        {
                            using (BinaryReader br = new BinaryReader(fs))
                            {
                                bytes = br.ReadBytes((int)fs.Length);
                            }
                        }
                        // The logo replaces the image data of the template's second picture and
                        // keeps its anchor; with fewer than two pictures no logo is set, but the
                        // text below is still written.
                        if (workbookSheet.Pictures.Count >=2)
                        {
                            workbookSheet.Pictures[1].Data = bytes;
                            Picture picture = workbookSheet.Pictures[1];
                            picture.Placement = PlacementType.FreeFloating;
                            picture.BorderLineColor = Color.White;
                            picture.BorderWeight = 3;
                            picture.Height = 80;
                            picture.Width = 80;
                        }

                        // A multi-line name puts its second line in row 1 and its first line in
                        // row 0.
                        var CompanyName_Arr = CompanyName.Split('\n');
                        if (CompanyName_Arr.Length >= 2)
                        {
                            workbookSheet.Cells[1, 0].PutValue(containerSendWayBills[j].CompanyName.Split('\n')[1]);
                        }
                        var CompanyName1 = containerSendWayBills[j].CompanyName.Split('\n')[0];
                        // A first line of 28 to 34 characters is left-padded to 35, e.g. 30
                        // characters gain five leading spaces; other lengths are written as they
                        // are.
                        if (CompanyName1.Length < 35 && CompanyName1.Length > 27)
                        {
                            CompanyName1 = CompanyName1.PadLeft(35);
                        }
                        workbookSheet.Cells[0, 0].PutValue(CompanyName1);

                        workbookSheet.Cells[2, 0].PutValue(containerSendWayBills[j].CompanyAddr);
                    }

                    // Same blanking as in the other exports, again changing the caller's model.
                    if (containerSendWayBills[j].EstimatedArrivalDate == null || containerSendWayBills[j].EstimatedArrivalDate == "1900-01-01")
                    {
                        containerSendWayBills[j].EstimatedArrivalDate = "";
                    }
                    // The remarks are appended to the ship address after a comma; row indexes here
                    // are fixed because this template keeps its company rows.
                    workbookSheet.Cells[8, 0].PutValue(containerSendWayBills[j].ShipAddress+ "," + containerSendWayBills[j].PsRemarks);
                    workbookSheet.Cells[6, 0].PutValue(containerSendWayBills[j].ShipToContact);
                    workbookSheet.Cells[7, 0].PutValue(containerSendWayBills[j].ShipToTel);

                    workbookSheet.Cells[8, 7].PutValue(containerSendWayBills[j].LoadingDate);
                    workbookSheet.Cells[5, 7].PutValue(containerSendWayBills[j].InsideNO);
                    workbookSheet.Cells[10, 7].PutValue(containerSendWayBills[j].EstimatedArrivalDate);
                    workbookSheet.Cells[9, 7].PutValue("CHINA / " + containerSendWayBills[j].PortNumber);
                    workbookSheet.Cells[11, 7].PutValue(containerSendWayBills[j].Marks);

                    // These cells take the item's own weight, quantity and volume, not sums over
                    // its waybills.
                    workbookSheet.Cells[15, 0].PutValue(containerSendWayBills[j].Weight);
                    workbookSheet.Cells[15, 6].PutValue(containerSendWayBills[j].QTY);
                    workbookSheet.Cells[15, 3].PutValue(containerSendWayBills[j].Volume);

                    // Fee rows are filled only when the write-off status is not the literal "完全";
                    // otherwise the template's cells are left as they are.
                    if (containerSendWayBills[j].WriteOffStatus != "完全")
                    {
                        workbookSheet.Cells[18, 6].PutValue(containerSendWayBills[j].Freight);
                        workbookSheet.Cells[19, 6].PutValue(containerSendWayBills[j].CustomsClearanceFee);
                        // Tax and other costs share one cell.
                        workbookSheet.Cells[20, 6].PutValue(containerSendWayBills[j].Tax + containerSendWayBills[j].OtherTotalCost);
                        // The grand total adds freight, tax, clearance fee and other costs and
                        // rounds to two decimals with the default to-even rule, e.g. 120.125
                        // becomes 120.12.
                        workbookSheet.Cells[21, 6].PutValue(Math.Round(Convert.ToDecimal(containerSendWayBills[j].Freight + containerSendWayBills[j].Tax + containerSendWayBills[j].CustomsClearanceFee + containerSendWayBills[j].OtherTotalCost),2));
                    }
                }
                //操作文件
                string FileName = Path.GetFileName(ExportPath);
                string FileSuffix = Path.GetExtension(ExportPath);
                returnPath = ExportPath.Replace(FileSuffix, ".xlsx");
                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;
                workbook.Save(returnPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnPath;
        }

        /// <summary>
        /// 导出发货清单到Excel(privalia)
        /// </summary>
        /// <param name="userSession">当前用户信息</param>
        /// <param name="TemplatePath">导出模板路径</param>
        /// <param name="ExportPath">导出路径</param>
        /// <param name="containerSendWayBills">装柜单对象集合</param>
        /// <returns></returns>
        public static string ExportSendList_ETA(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            // Fills one sheet per item with no logo or company header, listing the waybills as
            // text instead of a QR code.
            string returnPath = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int CopyIndex = workbook.Worksheets.AddCopy(0);
                }
                string ImportPhotoPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);//上传文档存储地址
                string SavePeersPath = $"{ImportPhotoPath}\\{ExportFilePath.PeersPath}";
                for (int j = 0; j < containerSendWayBills.Count; j++)
                {
                    Worksheet workbookSheet = workbook.Worksheets[j];
                    workbookSheet.Name = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[j].Marks, "-"), $"({j+1})");
                    var QTYTotal = 0;
                    var VolumeTotal = 0.0;
                    var WeightTotal = 0.0;
                    var Qrcodeno = "";
                    // Builds the Number*QTY list for cell C15 with a line break after every fourth
                    // waybill; the sums follow the same Convert rules as in the first export.
                    for (int a = 0; a < containerSendWayBills[j].WayBillCollection.Count; a++)
                    {
                        Qrcodeno += containerSendWayBills[j].WayBillCollection[a].Number + "*" + containerSendWayBills[j].WayBillCollection[a].QTY + ",";
                        if ((a + 1) % 4 == 0)
                        {
                            Qrcodeno += "\n";
                        }
                        QTYTotal += Convert.ToInt32(containerSendWayBills[j].WayBillCollection[a].QTY);
                        VolumeTotal += Convert.ToDouble(containerSendWayBills[j].WayBillCollection[a].Volume);
                        WeightTotal += Convert.ToDouble(containerSendWayBills[j].WayBillCollection[a].Weight);
                    }
                    // The guard skips trimming when there are no waybills; otherwise the last
                    // comma or line break is removed, e.g. "A*1,B*2," becomes "A*1,B*2".
                    if (Qrcodeno.Length > 0)
                    {
                        Qrcodeno = Qrcodeno.Substring(0, Qrcodeno.Length - 1);
                    }

                    // The remarks appear twice: appended to the address here and on their own in
                    // row 28.
                    workbookSheet.Cells[8, 2].PutValue(containerSendWayBills[j].ShipAddress + "," + containerSendWayBills[j].PsRemarks);
                    workbookSheet.Cells[11, 2].PutValue(containerSendWayBills[j].ShipToContact);
                    workbookSheet.Cells[7, 9].PutValue(containerSendWayBills[j].JobNo);
                    // The container number carries the same 1-based position as the sheet.
                    workbookSheet.Cells[8, 9].PutValue(containerSendWayBills[j].InsideNO + "-" + (j + 1));
                    workbookSheet.Cells[14, 2].PutValue(Qrcodeno);
                    workbookSheet.Cells[12, 2].PutValue(containerSendWayBills[j].ShipToTel);
                    workbookSheet.Cells[27, 0].PutValue(containerSendWayBills[j].PsRemarks);
                    workbookSheet.Cells[9, 9].PutValue(containerSendWayBills[j].LoadingDate);
                    workbookSheet.Cells[7, 2].PutValue(containerSendWayBills[j].Marks);
                    workbookSheet.Cells[19, 2].PutValue(containerSendWayBills[j].ExpressNo);
                    // These header figures come from the item's own weight, quantity and volume,
                    // not from the waybill sums above.
                    workbookSheet.Cells[12, 9].PutValue(containerSendWayBills[j].Weight + " KG");
                    workbookSheet.Cells[10, 9].PutValue(containerSendWayBills[j].QTY + " CTN");
                    workbookSheet.Cells[11, 9].PutValue(containerSendWayBills[j].Volume + " M³");
                }
                //操作文件
                string FileName = Path.GetFileName(ExportPath);
                string FileSuffix = Path.GetExtension(ExportPath);
                returnPath = ExportPath.Replace(FileSuffix, ".xlsx");
                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;
                workbook.Save(returnPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnPath;
        }

        /// <summary>
        /// 导出发货清单到Excel（zentano）
        /// </summary>
        /// <param name="userSession">当前用户信息</param>
        /// <param name="TemplatePath">导出模板路径</param>
        /// <param name="ExportPath">导出路径</param>
        /// <param name="containerSendWayBills">装柜单对象集合</param>
        /// <returns></returns>
        public static string ExportSendList_ShunTu(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            // Writes a summary table of all items to the template's first sheet and one label
            // sheet per item from its second sheet; the list needs at least one item, since the
            // summary header reads item 0.
            string returnPath = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    // Copies of sheet 1 are appended after the template sheets, so with a
                    // two-sheet template item i lands on sheet i + 1.
                    int CopyIndex = workbook.Worksheets.AddCopy(1);
                }

                string ImportPhotoPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);//上传文档存储地址

                Worksheet workbookSheet = workbook.Worksheets[0];
                // All twelve columns are string-typed, because each is added by name alone;
                // ImportDataTable writes them left to right from column A in this order.
                DataTable dataTable = new DataTable
                {
                    Columns =
                    {
                    "日期",
                    "唛头",
                    "收件人地址",
                    "邮编",
                    "收件人姓名",
                    "收件人电话",
                    "代收款",
                    "重量",
                    "品名",
                    "件数",
                    "体积",
                    "备注"
                    }
                };
                // The container number, carrier container number and arrival date come from the
                // first item only.
                workbookSheet.Cells["A4"].PutValue($"柜号：{containerSendWayBills[0].InsideNO}   船公司柜号：{containerSendWayBills[0].ExternalNO}    预计到港日期：{containerSendWayBills[0].EstimatedArrivalDate}");
                decimal CountWeight = 0;
                long CountQty = 0;
                decimal CountVolume = 0;
                for (int j = 0; j < containerSendWayBills.Count; j++)
                {
                    DataRow dr = dataTable.NewRow();

                    dr["日期"] = containerSendWayBills[j].WaybillDate;
                    dr["唛头"] = containerSendWayBills[j].Marks;
                    dr["收件人地址"] = containerSendWayBills[j].ShipAddress;
                    dr["邮编"] = containerSendWayBills[j].ShipToPostCode;
                    dr["收件人姓名"] = containerSendWayBills[j].ShipToContact;
                    dr["收件人电话"] = containerSendWayBills[j].ShipToTel;
                    // The 代收款 column is written as 0 on every row, including the summary row.
                    dr["代收款"] = 0;
                    dr["重量"] = containerSendWayBills[j].Weight;
                    dr["品名"] = containerSendWayBills[j].GoodsName;
                    dr["件数"] = containerSendWayBills[j].QTY;
                    dr["体积"] = containerSendWayBills[j].Volume;
                    dr["备注"] = containerSendWayBills[j].Remarks;
                    // Null weight, volume and quantity count as 0 in the totals, while the row
                    // itself receives the raw value.
                    decimal weightSum = containerSendWayBills[j].Weight == null ? 0 : containerSendWayBills[j].Weight.GetValueOrDefault();
                    decimal volumeSum = containerSendWayBills[j].Volume == null ? 0 : containerSendWayBills[j].Volume.GetValueOrDefault();
                    long qtySum = containerSendWayBills[j].QTY == null ? 0 : containerSendWayBills[j].QTY.GetValueOrDefault();
                    CountWeight += weightSum;
                    CountVolume += volumeSum;
                    CountQty += qtySum;
                    dataTable.Rows.Add(dr);
                }
                // The summary row carries only the totals and the 汇总 label in the phone column;
                // its other cells stay empty.
                DataRow sumRow = dataTable.NewRow();
                sumRow["收件人电话"] = "汇总";
                sumRow["代收款"] = 0;
                sumRow["重量"] = CountWeight;
                sumRow["件数"] = CountQty;
                sumRow["体积"] = CountVolume;
                dataTable.Rows.Add(sumRow);
                // Imported without a header row starting at A7, so three items fill rows 7 to 9
                // and the summary lands on row 10.
                workbookSheet.Cells.ImportDataTable(dataTable, false, "A7");
                //sheet 0赋值完成
                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    // Sheet i + 1 is the label copy for item i.
                    Worksheet sheet = workbook.Worksheets[i + 1];
                    // The company name and phone go in the header only when the name is set and
                    // does not contain "zentano".
                    if (!string.IsNullOrWhiteSpace(containerSendWayBills[i].CompanyName) && !containerSendWayBills[i].CompanyName.Contains("zentano"))
                    {
                        sheet.Cells["A1"].PutValue(containerSendWayBills[i].CompanyName);
                        if (!string.IsNullOrWhiteSpace(containerSendWayBills[i].CompanyTel))
                            sheet.Cells["A2"].PutValue(containerSendWayBills[i].CompanyTel);
                    }
                    sheet.Cells["B3"].PutValue(containerSendWayBills[i].ShipAddress);
                    sheet.Cells["I3"].PutValue(containerSendWayBills[i].InsideNO);
                    sheet.Cells["I5"].PutValue(containerSendWayBills[i].Marks);
                    sheet.Cells["B6"].PutValue(containerSendWayBills[i].ShipToContact);
                    sheet.Cells["I6"].PutValue(containerSendWayBills[i].GoodsName);
                    sheet.Cells["B7"].PutValue(containerSendWayBills[i].ShipToTel);
                    sheet.Cells["I9"].PutValue($"{containerSendWayBills[i].QTY}CTN");
                    // The label sheet is named from its cleaned marks; if a sheet with that name
                    // already exists, the 0-based index is appended, e.g. a second item with the
                    // same marks gets "_1".
                    string sheetName = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[i].Marks, "-"), "");
                    if (workbook.Worksheets[sheetName] == null)
                        sheet.Name = sheetName;
                    else
                    {
                        string suffix = $"_{i}";
                        sheet.Name = CutSheetName(sheetName, suffix);
                    }
                    // A logo is placed only when the item names a logo file and passes the same
                    // company-name check as the header above.
                    if (!string.IsNullOrWhiteSpace(containerSendWayBills[i].CompanyLogo) && !string.IsNullOrWhiteSpace(containerSendWayBills[i].CompanyName) && !containerSendWayBills[i].CompanyName.Contains("zentano"))
                    {
                        string SavePeersPath = $"{ImportPhotoPath}\\{ExportFilePath.PeersPath}";
                        string SrcFilePath = $"{SavePeersPath}\\{containerSendWayBills[i].CompanyLogo}";

                        // Removes every picture copied from the template, so the item's logo is
                        // the only one on the sheet.
                        while (sheet.Pictures.Count > 0)
                        {
                            sheet.Pictures.RemoveAt(0);
                        }

                        byte[] bytes = null;
                        using (FileStream fs = new FileStream(SrcFilePath, FileMode.Open, FileAccess.Read))
                        {
                            using (BinaryReader br = new BinaryReader(fs))
                            {
                                // The logo bytes are read once and reused both to insert the
                                // picture and to measure its size.
                                bytes = br.ReadBytes((int)fs.Length);
                            }
                        }
                        using (MemoryStream ms = new MemoryStream(bytes))
                        {
                            // Anchored at row 20, column I, with the lower-right corner at row 24,
                            // column K, before the size below is applied.
                            int index = sheet.Pictures.Add(19, 8, ms);
                            Picture picture = sheet.Pictures[index];
                            picture.LowerRightRow = 23;
                            picture.LowerRightColumn = 10;
                            picture.Placement = PlacementType.FreeFloating;
                            // Height is fixed at 200 and width follows the image's aspect ratio,
                            // e.g. a 600x300 logo gives width 400; if the bytes cannot be decoded,
                            // the width stays 200.
                            int maxHeight = 200, maxWidth = 200;
                            try
                            {
                                using (MemoryStream ms1 = new MemoryStream(bytes))
                                {
                                    using (System.Drawing.Image img = System.Drawing.Image.FromStream(ms1))
                                    {
                                        maxWidth = (int)(maxHeight * ((double)img.Width / img.Height));
                                    }
                                }
                            }
                            catch
                            {
                            }
                            picture.Height = maxHeight;
                            picture.Width = maxWidth;
                            picture.BorderLineColor = Color.White;
                            picture.BorderWeight = 3;
                        }
                    }
                }
                //操作文件
                string FileName = Path.GetFileName(ExportPath);
                string FileSuffix = Path.GetExtension(ExportPath);
                returnPath = ExportPath.Replace(FileSuffix, ".xlsx");
                // As in the other exports, the workbook opens on sheet 0, here the summary table.
                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;
                workbook.Save(returnPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnPath;
        }

    }
}
