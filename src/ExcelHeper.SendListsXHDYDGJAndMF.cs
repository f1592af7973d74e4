/*
 * Builds delivery-order Excel workbooks with Aspose.Cells, with one worksheet per
 * ContainerSendWayBillModel, in four layouts. ExportSendList_XH copies a per-customer sheet from a
 * three-sheet template into a new workbook. The DY, DGJ and MF exports instead clone sheet 0 of
 * their own template once per send list and fill each clone in place. Header cells are written at
 * fixed row and column positions. Detail lines go in either by inserting copied rows or by
 * importing a DataTable at a fixed anchor, with a totals row placed from the line count;
 * CalculateFreight supplies the per-line amounts for the DGJ and MF exports. Each export forces
 * the .xlsx extension on the output path, makes sheet 0 active, saves, and returns the saved path.
 */
using Aspose.Cells;
using Aspose.Cells.Drawing;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.XSSF.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// 导出派送单
        /// </summary>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static string ExportSendList_XH(UserSession userSession,
            string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            // Returns the saved .xlsx path. Each send list becomes one sheet copied from template
            // sheet 0, 1 or 2, chosen by customer name, and any exception is rethrown to the
            // caller.
            string path = "";
            try
            {
                //模板
                Workbook workbook_template = new Workbook(TemplatePath);
                // GetXhTemplateSheetIndex can return sheet indexes 1 and 2, so a template with
                // fewer than three sheets is rejected before anything is built.
                if (workbook_template.Worksheets.Count < 3)
                {
                    throw new Exception("示例派送单模板必须包含示例、兴通、众邦邦三个工作表！");
                }
                logger.Info("ExportSendList_XH");
                //创建新的workbook
                Workbook workbook = new Workbook();
                // ExportDir is used only to locate company logo files further down.
                String ExportDir = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);

                //每一个派送单一个工作表
                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    // A new Workbook already holds one sheet, so the first send list reuses index
                    // 0 and each later one gets a sheet from Add(). With three send lists the
                    // sheets end up at indexes 0, 1 and 2.
                    int index = i == 0 ? 0 : workbook.Worksheets.Add();
                    Worksheet new_worksheet = workbook.Worksheets[index];
                    // Copy brings the chosen template sheet's content and formatting into the new
                    // sheet, so every later cell write addresses that template's layout.
                    new_worksheet.Copy(workbook_template.Worksheets[GetXhTemplateSheetIndex(containerSendWayBills[i].CustomerName)]);

                    // The two customers with dedicated template sheets are filled by their own
                    // methods. Through continue, they skip the company header, row offset and QR
                    // code steps below, but still get the single-page print setup.
                    if (containerSendWayBills[i].CustomerName == "兴通国际")
                    {
                        FillXingTongSendList(new_worksheet, containerSendWayBills[i]);
                        //定制，单号-（序号）
                        new_worksheet.Name = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[i].Marks, "-"), "(" + i + ")");
                        ConfigureXhSendListForSinglePage(new_worksheet);
                        continue;
                    }
                    if (containerSendWayBills[i].CustomerName == "众邦邦国际")
                    {
                        FillZhongBangBangSendList(new_worksheet, containerSendWayBills[i]);
                        //定制，单号-（序号）
                        new_worksheet.Name = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[i].Marks, "-"), "(" + i + ")");
                        ConfigureXhSendListForSinglePage(new_worksheet);
                        continue;
                    }

                    int rowoffset = 0;

                    // When IsShow is "1" the company block is removed entirely. Otherwise it is
                    // overwritten with the send list's own company name, address, phone and logo.
                    if (containerSendWayBills[i].IsShow == "1")
                    {
                        //删除公司名称等行
                        new_worksheet.Cells.DeleteRows(0, 5);
                        // Deleting rows 0 to 4 moves every template row up by five. Setting
                        // rowoffset to -5 keeps the fixed coordinates below on the same content;
                        // for example, the delivery order line written at 6 + rowoffset lands on
                        // row 1.
                        rowoffset = -5;

                        //删除公司Logo
                        if (new_worksheet.Pictures.Count > 0)
                        {
                            // The first picture is treated as the template logo. It is hidden, not
                            // deleted, so it stays in the sheet's picture collection.
                            new_worksheet.Pictures[0].IsHidden = true;
                        }
                    }
                    else
                    {
                        //国际化
                        double new_left = 0.1;
                        if (!string.IsNullOrWhiteSpace(containerSendWayBills[i].CompanyName))
                        {
                            string name = containerSendWayBills[i].CompanyName;
                            // A value with a line break is spread over two rows: the text before
                            // the first '\n' goes to row 0 and the next line to row 1, and any
                            // further lines are dropped. For example, "A\nB\nC" writes "A" and
                            // "B". Without a break, row 1 is blanked so no template text is left
                            // there.
                            if (name.Contains("\n"))
                            {
                                new_worksheet.Cells[0, 0].PutValue(name.Split('\n')[0]);
                                new_worksheet.Cells[1, 0].PutValue(name.Split('\n')[1]);
                            }
                            else
                            {
                                new_worksheet.Cells[0, 0].PutValue(name);
                                new_worksheet.Cells[1, 0].PutValue("");
                            }
                        }
                        // The address uses the same two-line split as the company name, applied to
                        // rows 2 and 3.
                        if (!string.IsNullOrWhiteSpace(containerSendWayBills[i].CompanyAddr))
                        {
                            string name = containerSendWayBills[i].CompanyAddr;
                            if (name.Contains("\n"))
                            {
                                new_worksheet.Cells[2, 0].PutValue(name.Split('\n')[0]);
                                new_worksheet.Cells[3, 0].PutValue(name.Split('\n')[1]);
                            }
                            else
                            {
                                new_worksheet.Cells[2, 0].PutValue(name);
                                new_worksheet.Cells[3, 0].PutValue("");
                            }
                        }

                        // A blank name, address or phone leaves the template's text in place for
                        // that cell.
                        if (!string.IsNullOrWhiteSpace(containerSendWayBills[i].CompanyTel))
                        {
                            new_worksheet.Cells[4, 0].PutValue(containerSendWayBills[i].CompanyTel);
                        }

                        //派送单显示公司Logo
                        if (!string.IsNullOrWhiteSpace(containerSendWayBills[i].CompanyLogo))
                        {
                            // The logo file is looked up at ImportFilePath\PeersPath\CompanyLogo,
                            // joined with backslashes.
                            var PeersPath = string.Format("{0}\\{1}", ExportDir, ExportFilePath.PeersPath);
                            string dest = string.Format("{0}\\{1}", PeersPath, containerSendWayBills[i].CompanyLogo);

                            //删除模板中冗余图片
                            if (new_worksheet.Pictures.Count > 0)
                            {
                                new_worksheet.Pictures[0].IsHidden = true;
                            }

                            //添加公司图片
                            int picindex = new_worksheet.Pictures.Add(0, 0, dest);
                            Picture pic = new_worksheet.Pictures[picindex];
                            pic.Placement = Aspose.Cells.Drawing.PlacementType.FreeFloating;
                            pic.BorderLineColor = System.Drawing.Color.White;
                            pic.BorderWeight = 5;

                            //xlsx公司图片位置
                            pic.LeftCM = new_left;
                            pic.Height = 107;
                            pic.Width = 110;
                        }
                        else
                        {
                            //删除模板中冗余图片
                            if(!string.IsNullOrWhiteSpace(containerSendWayBills[i].CompanyName))
                            {
                                if (new_worksheet.Pictures.Count > 0)
                                {
                                    new_worksheet.Pictures[0].IsHidden = true;
                                }
                            }
                        }
                        
                    }

                    // The sheet name is built from Marks with the zero-based list position
                    // appended in parentheses; position 2, for example, gives the suffix "(2)".
                    new_worksheet.Name = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[i].Marks, "-"), "(" + i + ")");
                    //outer
                    new_worksheet.Cells[6 + rowoffset, 0].PutValue("Delivery order：" + containerSendWayBills[i].InsideNO + "(" + containerSendWayBills[i].Marks + ")");
                    //inside
                    new_worksheet.Cells[7 + rowoffset, 6].PutValue(containerSendWayBills[i].Number);
                    //送货地址
                    new_worksheet.Cells[12 + rowoffset, 1].PutValue(containerSendWayBills[i].ShipAddress);
                    //shiptotel
                    new_worksheet.Cells[15 + rowoffset, 1].PutValue(containerSendWayBills[i].ShipToTel);
                    //ShipToContact
                    new_worksheet.Cells[10 + rowoffset, 2].PutValue(containerSendWayBills[i].ShipToContact);
                    //Marks
                    new_worksheet.Cells[20 + rowoffset, 0].PutValue(containerSendWayBills[i].Marks);
                    //GoodsName
                    new_worksheet.Cells[20 + rowoffset, 2].PutValue(containerSendWayBills[i].GoodsName);
                    //QTY
                    new_worksheet.Cells[20 + rowoffset, 5].PutValue(containerSendWayBills[i].QTY);
                    //派送备注
                    new_worksheet.Cells[20 + rowoffset, 6].PutValue(containerSendWayBills[i].PsRemarks);

                    //生成二维码
                    Bitmap img3;
                    // The QR code encodes the send list's Number. The bitmap is written into a
                    // memory stream as BMP, and that stream is what Pictures.Add receives.
                    img3 = MIROVIA.Services.LY.Library.QRCodeHelper.CreateQRCode(containerSendWayBills[i].Number, 100, 5);
                    MemoryStream sstream = new MemoryStream();
                    img3.Save(sstream, System.Drawing.Imaging.ImageFormat.Bmp);

                    //定位二维码的位置
                    int index_qrc = new_worksheet.Pictures.Add(25 + rowoffset, 6, sstream);
                    Picture pic_qrc = new_worksheet.Pictures[index_qrc];
                    pic_qrc.Placement = Aspose.Cells.Drawing.PlacementType.FreeFloating;
                    pic_qrc.BorderLineColor = System.Drawing.Color.White;
                    pic_qrc.BorderWeight = 5;
                    pic_qrc.LeftCM = 3;
                    pic_qrc.TopCM = 0;
                    // 配置为单页打印
                    ConfigureXhSendListForSinglePage(new_worksheet);

                }

                string FileName = Path.GetFileName(ExportPath);
                string AppName = Path.GetExtension(ExportPath);
                // String.Replace swaps every occurrence of the extension text, so "list.xls"
                // becomes "list.xlsx". A path without an extension gives an empty old value, which
                // Replace rejects with an ArgumentException.
                path = ExportPath.Replace(AppName, ".xlsx");
                
                //最后打开文件一定要把默认Sheet索引指向第一项.
                workbook.Worksheets.ActiveSheetIndex = 0;
                // Activating and selecting sheet 0 makes the saved file open on the first send
                // list.
                workbook.Worksheets[0].IsSelected = true;
                workbook.Save(path);

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return path;
        }

        private static void ConfigureXhSendListForSinglePage(Worksheet worksheet)
        {
            // Fitting to one page wide and one page tall makes the whole sheet print scaled onto a
            // single A4 page, however many detail rows were added.
            worksheet.PageSetup.PaperSize = PaperSizeType.PaperA4;
            worksheet.PageSetup.FitToPagesWide = 1;
            worksheet.PageSetup.FitToPagesTall = 1;
        }

        private static int GetXhTemplateSheetIndex(string customerName)
        {
            // These are exact string matches; any other name, including null, falls back to the
            // general sheet 0. The indexes must agree with the names that ExportSendList_XH checks
            // before calling the fill methods.
            if (customerName == "兴通国际") { return 1; }
            if (customerName == "众邦邦国际") { return 2; }
            return 0;
        }

        /// <summary>
        /// Fills the header cells of the sheet-1 customer layout, then grows the detail block that
        /// starts at template row 8 to one row per volume line. Volume lines are gathered in order
        /// from every way bill with a non-null VolumeCollection; a null WayBillCollection gives an
        /// empty list.
        /// </summary>
        private static void FillXingTongSendList(Worksheet worksheet, ContainerSendWayBillModel sendList)
        {
            //MSK
            worksheet.Cells[3, 2].PutValue(sendList.Marks);
            //DN
            worksheet.Cells[3, 5].PutValue(sendList.Number);
            //收件人
            worksheet.Cells[4, 2].PutValue(sendList.ShipToContact);
            //数量
            worksheet.Cells[4, 5].PutValue(sendList.QTY);
            //电话
            worksheet.Cells[5, 2].PutValue(sendList.ShipToTel);
            //送仓日期
            worksheet.Cells[5, 5].PutValue(sendList.LoadingDate);
            //地址
            worksheet.Cells[6, 2].PutValue(sendList.ShipAddress);

            //填充明细
            List<WayBillVolumeModel> allWayBillVolumes =
                sendList.WayBillCollection == null
                ? new List<WayBillVolumeModel>()
                : sendList.WayBillCollection.Where(x => x.VolumeCollection != null).SelectMany(x => x.VolumeCollection).ToList();

            //序号 货物名称 件数
            for (int i = 1; i < allWayBillVolumes.Count; i++)
            {
                // Row 8 is the template detail row. For n lines, n - 1 rows are inserted below it
                // and given row 8's content and format, pushing the rows beneath further down. For
                // example, n = 3 inserts at rows 9 and 10, so the lines fill rows 8 to 10; with n
                // of 0 or 1 nothing is inserted.
                worksheet.Cells.InsertRow(8 + i);
                worksheet.Cells.CopyRow(worksheet.Cells, 8, 8 + i);
            }
            for (int i = 0; i < allWayBillVolumes.Count; i++)
            {
                // Column 1 holds a 1-based sequence number, column 2 the goods name and column 3
                // the quantity.
                worksheet.Cells[8 + i, 1].PutValue(i + 1);
                worksheet.Cells[8 + i, 2].PutValue(allWayBillVolumes[i].GoodsName);
                worksheet.Cells[8 + i, 3].PutValue(allWayBillVolumes[i].QTY);
            }

            // With no volume lines, the single template row is kept but its three cells are
            // blanked.
            if (allWayBillVolumes.Count == 0)
            {
                worksheet.Cells[8, 1].PutValue("");
                worksheet.Cells[8, 2].PutValue("");
                worksheet.Cells[8, 3].PutValue("");
            }
        }

        private static void FillZhongBangBangSendList(Worksheet worksheet, ContainerSendWayBillModel sendList)
        {
            // Only the first way bill supplies the goods name and the remarks; a null or empty
            // collection leaves both cells as empty strings.
            WayBillModel firstWayBill = sendList.WayBillCollection == null ? null : sendList.WayBillCollection.FirstOrDefault();
            //单号
            worksheet.Cells[2, 2].PutValue(sendList.InsideNO);
            worksheet.Cells[2, 8].PutValue(sendList.PortNumber);
            //唛头
            worksheet.Cells[3, 2].PutValue(sendList.Marks);
            worksheet.Cells[3, 8].PutValue(sendList.FromPortNumber);
            //收件人
            worksheet.Cells[5, 2].PutValue(sendList.ShipToContact);
            //货物名称
            worksheet.Cells[5, 8].PutValue(firstWayBill == null ? "" : firstWayBill.GoodsName);
            //电话
            worksheet.Cells[6, 2].PutValue(sendList.ShipToTel);
            //共  1 件
            worksheet.Cells[6, 8].PutValue("共  " + sendList.QTY.GetValueOrDefault() + " 件");
            //地址
            worksheet.Cells[8, 0].PutValue(sendList.ShipAddress);
            worksheet.Cells[8, 6].PutValue(firstWayBill == null ? "" : firstWayBill.PsRemarks);
        }

        /// <summary>
        /// 导出派送单
        /// </summary>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static string ExportSendList_DY(UserSession userSession,
            string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            // Returns the saved .xlsx path. Each send list gets a copy of template sheet 0 with a
            // consignee line and a dimension table, and any exception is rethrown.
            string path = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);

                #region 添加工作表
                // 拷贝第一个sheet，达到每个用户一个标签（用同一个模板）
                if (containerSendWayBills.Count > 1)
                {
                    // containerSendWayBills.Count - 1 因为Excel中已经有一个，所以这里-1
                    for (int i = 1; i < containerSendWayBills.Count; i++)
                    {
                        // Each AddCopy appends another copy of sheet 0. The loop below addresses
                        // sheets by position i, which lines up with send lists when the template
                        // holds only that one sheet.
                        workbook.Worksheets.AddCopy(0);
                    }
                }
                #endregion


                String ExportDir = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                var PeersPath = string.Format("{0}\\{1}", ExportDir, ExportFilePath.PeersPath);

                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    Worksheet worksheet = workbook.Worksheets[i];
                    // The sheet name is the send list's Number with the character 1 appended.
                    worksheet.Name = containerSendWayBills[i].Number + "1";
                    int rowoffset = 1;
                    // Contact, phone and address are joined into one cell, B2.
                    worksheet.Cells[1, 1].PutValue(" 收货人:" + containerSendWayBills[i].ShipToContact + ", 电话: " + containerSendWayBills[i].ShipToTel + ", 地址: " + containerSendWayBills[i].ShipAddress);

                    // The column order fixes the sheet columns A to H once the table is imported.
                    System.Data.DataTable dtBigData = new System.Data.DataTable();
                    dtBigData.Columns.Add("InsideNO", typeof(string));
                    dtBigData.Columns.Add("StorageDate", typeof(string));
                    dtBigData.Columns.Add("GoodsName", typeof(string));
                    dtBigData.Columns.Add("QTY", typeof(int));
                    dtBigData.Columns.Add("Length", typeof(decimal));
                    dtBigData.Columns.Add("Width", typeof(decimal));
                    dtBigData.Columns.Add("Height", typeof(decimal));
                    dtBigData.Columns.Add("Volume", typeof(decimal));
                    // A null or empty volume list leaves the template table and totals untouched;
                    // the consignee line is still written.
                    if (containerSendWayBills[i].WayBillVolumeCollection != null && containerSendWayBills[i].WayBillVolumeCollection.Count > 0)
                    {
                        int Temp_QTY = 0;
                        decimal Temp_Volume = 0;
                        decimal Temp_Weight = 0;
                        List<ContainerWayBillVolumeModel> containerWayBillVolumes = containerSendWayBills[i].WayBillVolumeCollection;

                        for (int k = 0; k < containerWayBillVolumes.Count; k++)
                        {
                            DataRow dr = dtBigData.NewRow();
                            dr["InsideNO"] = containerWayBillVolumes[k].InsideNO;
                            dr["StorageDate"] = containerWayBillVolumes[k].StorageDate;
                            dr["GoodsName"] = containerWayBillVolumes[k].GoodsName;
                            dr["QTY"] = containerWayBillVolumes[k].QTY;
                            // Length, width and height are divided by 100 and rounded to two
                            // decimals, so 123 becomes 1.23. Volume is rounded to three decimals
                            // without scaling, and missing values are written as 0.
                            dr["Length"] = containerWayBillVolumes[k].Length.HasValue ? Math.Round(Convert.ToDecimal(containerWayBillVolumes[k].Length) / 100, 2) : 0;
                            dr["Width"] = containerWayBillVolumes[k].Width.HasValue ? Math.Round(Convert.ToDecimal(containerWayBillVolumes[k].Width) / 100, 2) : 0;
                            dr["Height"] = containerWayBillVolumes[k].Height.HasValue ? Math.Round(Convert.ToDecimal(containerWayBillVolumes[k].Height) / 100, 2) : 0;
                            dr["Volume"] = containerWayBillVolumes[k].Volume.HasValue ? Math.Round(Convert.ToDecimal(containerWayBillVolumes[k].Volume), 3) : 0;

                            Temp_QTY += containerWayBillVolumes[k].QTY.HasValue ? Convert.ToInt32(containerWayBillVolumes[k].QTY) : 0;
                            // The volume total adds the unrounded volumes, so it can differ from
                            // the sum of the rounded values shown on the lines.
                            Temp_Volume += containerWayBillVolumes[k].Volume.HasValue ? Convert.ToDecimal(containerWayBillVolumes[k].Volume) : 0;
                            Temp_Weight += containerWayBillVolumes[k].Weight.HasValue ? Convert.ToDecimal(containerWayBillVolumes[k].Weight) : 0;
                            dtBigData.Rows.Add(dr);

                        }
                        int Count = containerWayBillVolumes.Count;
                        // The table is imported without a header row at A4 (zero-based row 3), so
                        // the lines fill rows 3 to 2 + Count. Totals go on row 4 + Count in
                        // columns D and H, under QTY and Volume; for example, 2 lines fill rows 3
                        // and 4 and the totals land on row 6.
                        worksheet.Cells.ImportDataTable(dtBigData, false, "A4");
                        worksheet.Cells[4 + Count, 3].PutValue(Temp_QTY);
                        worksheet.Cells[4 + Count, 7].PutValue(Temp_Volume);
                    }
                }

                string FileName = Path.GetFileName(ExportPath);
                string AppName = Path.GetExtension(ExportPath);
                path = ExportPath.Replace(AppName, ".xlsx");

                //最后打开文件一定要把默认Sheet索引指向第一项.
                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;
                workbook.Save(path);

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return path;
        }

        /// <summary>
        /// 导出派送单
        /// </summary>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static string ExportSendList_DGJ(UserSession userSession,
            string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            // Returns the saved .xlsx path. Each send list gets a copy of template sheet 0 holding
            // consignee details, the combined marks of all send lists, a merged detail table and a
            // freight total; any exception is rethrown.
            string path = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);

                #region 添加工作表
                // 拷贝第一个sheet，达到每个用户一个标签（用同一个模板）
                if (containerSendWayBills.Count > 1)
                {
                    // containerSendWayBills.Count - 1 因为Excel中已经有一个，所以这里-1
                    for (int i = 1; i < containerSendWayBills.Count; i++)
                    {
                        workbook.Worksheets.AddCopy(0);
                    }
                }
                #endregion
                // cellIndex collects the zero-based detail line numbers of the current sheet. It
                // is cleared per send list, so the merges cover only that sheet's lines.
                List<int> cellIndex = new List<int>();

                String ExportDir = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                var PeersPath = string.Format("{0}\\{1}", ExportDir, ExportFilePath.PeersPath);

                // The marks of all send lists are joined with '&'. After trimming the outer '&'
                // characters, every sheet shows the same combined text in F10; marks "A" and "B",
                // for example, give "A&B".
                string Markstr = "";
                for (int j = 0; j < containerSendWayBills.Count; j++)
                {
                    Markstr = Markstr + containerSendWayBills[j].Marks + "&";
                }

                for (int i = 0; i < containerSendWayBills.Count; i++)
                {

                    Worksheet worksheet = workbook.Worksheets[i];
                    worksheet.Name = containerSendWayBills[i].Number + i;
                    int rowoffset = 1;
                    // A5 joins contact, phone, address and postcode with " ,  " between them.
                    worksheet.Cells[4, 0].PutValue(" " + containerSendWayBills[i].ShipToContact + " ,  " + containerSendWayBills[i].ShipToTel + " ,  " + containerSendWayBills[i].ShipAddress
                        + " ,  " + containerSendWayBills[i].ShipToPostCode);
                    worksheet.Cells[7, 5].PutValue(containerSendWayBills[i].PortNumber);
                    worksheet.Cells[9, 5].PutValue(Markstr.Trim('&'));
                    // F4 gets InsideNO followed by "-" and the zero-based position, while F5 gets
                    // the plain InsideNO.
                    worksheet.Cells[3, 5].PutValue(containerSendWayBills[i].InsideNO + "-" + i);
                    worksheet.Cells[4, 5].PutValue(containerSendWayBills[i].InsideNO);
                    worksheet.Cells[8, 5].PutValue(containerSendWayBills[i].EstimatedArrivalDate);

                    System.Data.DataTable dtBigData = new System.Data.DataTable();
                    // Only Number, QTY and QTY_T are filled; Number1, QTY1 and QTY2 stay empty.
                    // After the merges below, Number spans A:B, the QTY text spans C:E, and QTY_T
                    // lands in column F.
                    dtBigData.Columns.Add("Number", typeof(string));
                    dtBigData.Columns.Add("Number1", typeof(string));
                    dtBigData.Columns.Add("QTY", typeof(string));
                    dtBigData.Columns.Add("QTY1", typeof(string));
                    dtBigData.Columns.Add("QTY2", typeof(string));
                    dtBigData.Columns.Add("QTY_T", typeof(int));

                    // Sheets whose send list has no volume lines keep the template table with no
                    // freight total.
                    if (containerSendWayBills[i].WayBillVolumeCollection != null && containerSendWayBills[i].WayBillVolumeCollection.Count > 0)
                    {
                        decimal SumOfFreight = 0;
                        cellIndex.Clear();
                        List<ContainerWayBillVolumeModel> containerWayBillVolumes = containerSendWayBills[i].WayBillVolumeCollection;

                        for (int k = 0; k < containerWayBillVolumes.Count; k++)
                        {
                            cellIndex.Add(k);
                            DataRow dr = dtBigData.NewRow();
                            dr["Number"] = containerSendWayBills[i].Marks;
                            // The QTY text carries the fixed prefix "1---". A null QTY prints as
                            // "1---" alone, because a null Nullable formats as an empty string.
                            dr["QTY"] = "1---" + containerWayBillVolumes[k].QTY.ToString();
                            dr["QTY_T"] = containerWayBillVolumes[k].QTY;

                            // Freight is summed per line but not written to the table. Only the
                            // total goes out, to column F on zero-based row 19 + Count.
                            decimal Freight = ExcelHeper.CalculateFreight(containerWayBillVolumes[k]);
                            SumOfFreight += Freight;
                            dtBigData.Rows.Add(dr);

                        }
                        int Count = containerWayBillVolumes.Count;
                        // A13 is zero-based row 12, so line k sits on row 12 + k, the row each
                        // merge below targets.
                        worksheet.Cells.ImportDataTable(dtBigData, false, "A13");
                        worksheet.Cells[19 + Count, 5].PutValue(SumOfFreight);
                        foreach (var item in cellIndex)
                        {
                            // On each detail row, Merge(row, 0, 1, 2) joins columns A:B and
                            // Merge(row, 2, 1, 3) joins C:E.
                            worksheet.Cells.Merge(12 + item, 0, 1, 2);
                            worksheet.Cells.Merge(12 + item, 2, 1, 3);
                        }

                    }
                }

                string FileName = Path.GetFileName(ExportPath);
                string AppName = Path.GetExtension(ExportPath);
                path = ExportPath.Replace(AppName, ".xlsx");

                //最后打开文件一定要把默认Sheet索引指向第一项.
                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;
                workbook.Save(path);

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return path;
        }
        /// <summary>
        /// 导出派送单
        /// </summary>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static string ExportSendList_MF(UserSession userSession,
            string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            // Returns the saved .xlsx path. Each send list gets a copy of template sheet 0 with
            // company and consignee headers, a priced detail table and totals; any exception is
            // rethrown.
            string path = "";
            try
            {
                Workbook workbook = new Workbook(TemplatePath);

                #region 添加工作表
                // 拷贝第一个sheet，达到每个用户一个标签（用同一个模板）
                if (containerSendWayBills.Count > 1)
                {
                    // containerSendWayBills.Count - 1 因为Excel中已经有一个，所以这里-1
                    for (int i = 1; i < containerSendWayBills.Count; i++)
                    {
                        workbook.Worksheets.AddCopy(0);
                    }
                }

                #endregion

                String ExportDir = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                var PeersPath = string.Format("{0}\\{1}", ExportDir, ExportFilePath.PeersPath);

                for (int i = 0; i < containerSendWayBills.Count; i++)
                {

                    Worksheet worksheet = workbook.Worksheets[i];
                    // The sheet name comes from Marks with a 1-based suffix, so position 0 gives
                    // "-1".
                    worksheet.Name = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[i].Marks, "-"), "-" + (i + 1));
                    int rowoffset = 1;
                    // The header company text always comes from the first volume line of the first
                    // send list, so every sheet shows the same company. If that list has no lines,
                    // the template header is kept.
                    var prepareList = containerSendWayBills[0].WayBillVolumeCollection;

                    if (prepareList != null && prepareList.Count > 0)
                    {
                        // Company name and English name share A1, and phone and address share A2,
                        // each pair separated by a line break.
                        worksheet.Cells[0, 0].PutValue(prepareList[0].CompanyName + "\n" + prepareList[0].CompanyEnName);
                        worksheet.Cells[1, 0].PutValue(prepareList[0].Phone + "\n" + prepareList[0].Address);
                    }
                    logger.Info(StringUtils.JsonToString(containerSendWayBills[i]) + "测试一下");
                    // With rowoffset fixed at 1, marks go to B4 and the address, contact and phone
                    // to B5 to B7. The 1-based order number, loading date and external number go
                    // to I5 to I7.
                    worksheet.Cells[rowoffset + 3, 1].PutValue(containerSendWayBills[i].ShipAddress);
                    worksheet.Cells[rowoffset + 4, 1].PutValue(containerSendWayBills[i].ShipToContact);
                    worksheet.Cells[rowoffset + 5, 1].PutValue(containerSendWayBills[i].ShipToTel);
                    worksheet.Cells[rowoffset + 3, 8].PutValue(containerSendWayBills[i].InsideNO + "-" + (i + 1));
                    worksheet.Cells[rowoffset + 4, 8].PutValue(containerSendWayBills[i].LoadingDate);
                    worksheet.Cells[rowoffset + 5, 8].PutValue(containerSendWayBills[i].ExternalNO);
                    worksheet.Cells[rowoffset + 2, 1].PutValue(containerSendWayBills[i].Marks);
                    System.Data.DataTable dtBigData = new System.Data.DataTable();
                    // The columns import as A to K: Number A, GoodsName B, dimensions C to E, QTY
                    // F, Volume G, Weight H, UnitPrice I, Amount J, Remarks K.
                    dtBigData.Columns.Add("Number", typeof(string));
                    dtBigData.Columns.Add("GoodsName", typeof(string));
                    dtBigData.Columns.Add("Length", typeof(int));
                    dtBigData.Columns.Add("Width", typeof(int));
                    dtBigData.Columns.Add("Height", typeof(int));
                    dtBigData.Columns.Add("QTY", typeof(int));
                    dtBigData.Columns.Add("Volume", typeof(decimal));
                    dtBigData.Columns.Add("Weight", typeof(decimal));
                    dtBigData.Columns.Add("UnitPrice", typeof(decimal));
                    dtBigData.Columns.Add("Amount", typeof(decimal));
                    dtBigData.Columns.Add("Remarks", typeof(string));

                    if (containerSendWayBills[i].WayBillVolumeCollection != null && containerSendWayBills[i].WayBillVolumeCollection.Count > 0)
                    {
                        int Temp_QTY = 0;
                        decimal Temp_Volume = 0;
                        decimal Temp_Weight = 0;
                        decimal Temp_Amount = 0;
                        List<ContainerWayBillVolumeModel> containerWayBillVolumes = containerSendWayBills[i].WayBillVolumeCollection;

                        for (int k = 0; k < containerWayBillVolumes.Count; k++)
                        {

                            DataRow dr = dtBigData.NewRow();
                            dr["GoodsName"] = containerWayBillVolumes[k].GoodsName;
                            dr["QTY"] = containerWayBillVolumes[k].QTY;
                            // Missing dimensions, volume, weight and unit price are written as 0.
                            dr["Length"] = containerWayBillVolumes[k].Length == null ? 0 : containerWayBillVolumes[k].Length;
                            dr["Width"] = containerWayBillVolumes[k].Width == null ? 0 : containerWayBillVolumes[k].Width;
                            dr["Height"] = containerWayBillVolumes[k].Height == null ? 0 : containerWayBillVolumes[k].Height;
                            dr["Volume"] = containerWayBillVolumes[k].Volume == null ? 0 : containerWayBillVolumes[k].Volume;
                            dr["Weight"] = containerWayBillVolumes[k].Weight == null ? 0 : containerWayBillVolumes[k].Weight;
                            dr["UnitPrice"] = containerWayBillVolumes[k].UnitPrice == null ? 0 : containerWayBillVolumes[k].UnitPrice;
                            // Amount comes from CalculateFreight and feeds both column J and
                            // Temp_Amount, so the total equals the sum of the rounded line
                            // amounts.
                            decimal Amount = ExcelHeper.CalculateFreight(containerWayBillVolumes[k]);
                            dr["Amount"] = Amount;
                            dr["Remarks"] = containerWayBillVolumes[k].Remarks;
                            dr["Number"] = containerWayBillVolumes[k].Number;

                            Temp_QTY += containerWayBillVolumes[k].QTY.HasValue ? Convert.ToInt32(containerWayBillVolumes[k].QTY) : 0;
                            Temp_Volume += containerWayBillVolumes[k].Volume.HasValue ? Convert.ToDecimal(containerWayBillVolumes[k].Volume) : 0;
                            Temp_Weight += containerWayBillVolumes[k].Weight.HasValue ? Convert.ToDecimal(containerWayBillVolumes[k].Weight) : 0;
                            Temp_Amount += Amount;
                            dtBigData.Rows.Add(dr);

                        }
                        int Count = containerWayBillVolumes.Count;
                        // A9 is zero-based row 8, so Count lines fill rows 8 to 7 + Count and the
                        // totals sit directly beneath on row 8 + Count, in columns F, G, H and J.
                        // For example, 3 lines use rows 8 to 10 and the totals go on row 11.
                        worksheet.Cells.ImportDataTable(dtBigData, false, "A9");
                        worksheet.Cells[8 + Count, 5].PutValue(Temp_QTY);
                        worksheet.Cells[8 + Count, 6].PutValue(Temp_Volume);
                        worksheet.Cells[8 + Count, 7].PutValue(Temp_Weight);
                        worksheet.Cells[8 + Count, 9].PutValue(Temp_Amount);
                    }
                }

                string FileName = Path.GetFileName(ExportPath);
                string AppName = Path.GetExtension(ExportPath);
                path = ExportPath.Replace(AppName, ".xlsx");

                //最后打开文件一定要把默认Sheet索引指向第一项.
                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;
                workbook.Save(path);

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return path;
        }

        /// <summary>
        /// Returns 0 unless UnitPrice is above 0 and BillingMethod is "1" or "0". A &gt; comparison
        /// on a null nullable value is false, so a missing price, charge volume or ratio input
        /// skips that step rather than failing.
        /// </summary>
        public static decimal CalculateFreight(ContainerWayBillVolumeModel containerWayBillVolumes)
        {
            decimal Freight = 0;
            if (containerWayBillVolumes.UnitPrice > 0 && !string.IsNullOrWhiteSpace(containerWayBillVolumes.BillingMethod))
            {
                // Method "1" computes UnitPrice × ChargeVolume × Volume / TVolume. For example,
                // price 50, charge volume 2, and volume 1.5 out of a total of 3 give 50 × 2 × 0.5
                // = 50.00.
                if (containerWayBillVolumes.BillingMethod == "1")
                {
                    decimal ProportionCoeff = 1;
                    // The ratio stays 1 unless both values are positive, so a line without a total
                    // is charged the full ChargeVolume.
                    if (containerWayBillVolumes.Volume > 0 && containerWayBillVolumes.TVolume > 0)
                    {
                        //volume约等于公制体积
                        ProportionCoeff = (decimal)(containerWayBillVolumes.Volume / containerWayBillVolumes.TVolume);
                    }

                    if (containerWayBillVolumes.ChargeVolume > 0)
                    {
                        // Math.Round to two digits uses banker's rounding by default, so 12.345
                        // becomes 12.34.
                        Freight = Math.Round((decimal)containerWayBillVolumes.UnitPrice * (decimal)containerWayBillVolumes.ChargeVolume * ProportionCoeff, 2);
                    }
                }
                else if (containerWayBillVolumes.BillingMethod == "0")
                {
                    // Method "0" takes the weight share Weight / TWeight as the ratio but still
                    // multiplies by ChargeVolume. For example, weight 30 out of 120 with price 10
                    // and charge volume 4 gives 10 × 4 × 0.25 = 10.00.
                    decimal ProportionCoeff = 1;
                    if (containerWayBillVolumes.Weight > 0 && containerWayBillVolumes.TWeight > 0)
                    {
                        ProportionCoeff = (decimal)(containerWayBillVolumes.Weight / containerWayBillVolumes.TWeight);
                    }

                    if (containerWayBillVolumes.ChargeVolume > 0)
                    {
                        Freight = Math.Round((decimal)containerWayBillVolumes.UnitPrice * (decimal)containerWayBillVolumes.ChargeVolume * ProportionCoeff, 2);
                    }
                }
            }

            return Freight;
        }

    }
}
