/*
 * Fills delivery-note worksheets from an Excel template with Aspose.Cells and saves the workbook
 * as .xlsx, returning the saved path. Each export method first copies template sheet 0 until there
 * is one sheet per output unit, then fills each sheet in turn. ExportSendList and
 * ExportSendList_WQ use one unit per model; ExportSendList_ZY uses one unit per distinct Marks. In
 * the first two methods, a five-row company header is either filled or deleted, and deleting it
 * shifts every later fixed row by RowDistanceOffset. Waybill totals and a QR code are then added
 * through AddSendListQRCode. Many branches depend on userSession.LoginCompany.
 */
using Aspose.Cells;
using Aspose.Cells.Drawing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// Sheet i is filled from containerSendWayBills[i]. With an empty list no sheet is filled,
        /// but the template is still saved under the .xlsx path. userSession is dereferenced in the
        /// header branch, so it must be set for any non-empty list.
        /// </summary>
        public static string ExportSendList(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            // Logs the whole session as JSON so that each export can be traced to the user who
            // requested it.
            logger.Info("ExportSendList导出派送单开始,userSession:" + StringUtils.JsonToString(userSession));
            string path = "";//返回导出文件路径
            try
            {
                // Sheet 0 of the template is the layout that every other sheet is copied from.
                Workbook book = new Workbook(TemplatePath);

                //添加多个sheet
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    // The loop starts at 1, so the template sheet plus Count-1 copies gives
                    // exactly Count sheets. For example, 3 models give the template and 2 copies.
                    // The copies are made before any sheet is filled, so each one is still a blank
                    // template.
                    var newSheetIndex = book.Worksheets.AddCopy(0);

                }

                // The logo folder is the configured import path joined with
                // ExportFilePath.PeersPath by a backslash. CompanyLogo is later appended to it in
                // the same way.
                string URL = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                //公司LOGO存储路径
                string LogoPath = string.Format("{0}\\{1}", URL, ExportFilePath.PeersPath);


                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    // Indexing relies on the copy loop above having created exactly one sheet per
                    // model. The sheet name is built from Marks, with special characters replaced
                    // by "-", and the 1-based position as a suffix.
                    Worksheet sheet = book.Worksheets[i];
                    //表名称
                    sheet.Name = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[i].Marks, "-"), "-" + (i + 1));

                    //行差距偏移量
                    int RowDistanceOffset = 0;
                    //Z柜派送单  
                    if (containerSendWayBills[i].CustomerId == 11809 && containerSendWayBills[i].CustomerName == "YDM")
                    {
                        //删除父类公司信息
                        sheet.Cells.DeleteRows(0, 5);
                        // Every fixed row index below is written as template row +
                        // RowDistanceOffset. With the five header rows deleted, the ship address
                        // at template row 7 lands in row 2.
                        RowDistanceOffset = -5;
                    }
                    else
                    {
                        // Merges rows 0–4 and columns 0–8 into one block, whose top-left cell
                        // (0,0) takes both the header text and the logo.
                        sheet.Cells.Merge(0, 0, 5, 9);
                        // The header is kept only when CompanyName is set, IsShow is not "1", and
                        // the case is not an ENT login with SalerId 94. Every other case falls to
                        // the else branch, which deletes the five rows.
                        if (containerSendWayBills[i].CompanyName != null && containerSendWayBills[i].IsShow != "1" && !(userSession.LoginCompany == "ENT" && containerSendWayBills[i].SalerId == 94))
                        {
                            // This is the horizontal logo offset in centimetres: 1.5 normally, and
                            // -1.5 when CompanyId is 1.
                            double CellRight = 1.5;
                            if (containerSendWayBills[i].CompanyId == 1)
                            {
                                CellRight = -1.5;
                            }
                            if (!string.IsNullOrWhiteSpace(containerSendWayBills[i].CompanyLogo))
                            {
                                // The path is LogoPath\CompanyLogo, with the file name taken
                                // exactly as stored on the model.
                                string logofilepath = string.Format("{0}\\{1}", LogoPath, containerSendWayBills[i].CompanyLogo);


                                // The full path is logged before the picture is loaded, so that a
                                // failing file load can be matched to its waybill number.
                                logger.Info(containerSendWayBills[i].Number + "的完整图片链接" + logofilepath);
                                // Places the logo at cell (0,0). The returned index is the only
                                // handle to the new Picture.
                                int LogPic = sheet.Pictures.Add(0, 0, logofilepath);
                                Picture picture = sheet.Pictures[LogPic];
                                // MoveAndSize makes the logo follow row and column changes. The
                                // later row deletions and insertions therefore carry it along.
                                picture.Placement = PlacementType.MoveAndSize;
                                picture.LeftCM = CellRight;
                                // A fixed size of 107 by 110 is set whatever the source image's
                                // dimensions.
                                picture.Height = 107;
                                picture.Width = 110;
                            }
                            if (userSession.LoginCompany == "ENT")
                            {
                                // ENT writes name, telephone and address as three lines in one
                                // cell, then styles only the name part.
                                Aspose.Cells.Cell cell = sheet.Cells[0, 0];

                                string nameStr = containerSendWayBills[i].CompanyName;
                                string telStr = containerSendWayBills[i].CompanyTel;
                                string addrStr = containerSendWayBills[i].CompanyAddr;
                                string CompanyInfo = "";

                                CompanyInfo = nameStr + "\n" + telStr + "\n" + addrStr;


                                cell.PutValue(CompanyInfo);
                                // Characters(0, nameStr.Length) selects just the first line. For
                                // the name "ABC", characters 0–2 become 14 pt bold, and the
                                // telephone and address keep the template font.
                                cell.Characters(0, nameStr.Length).Font.Size = 14;
                                cell.Characters(0, nameStr.Length).Font.IsBold = true;
                            }
                            else
                            {
                                // Other companies get the same three lines with no font change.
                                sheet.Cells[0, 0].PutValue(containerSendWayBills[i].CompanyName + "\n" + containerSendWayBills[i].CompanyTel + "\n" + containerSendWayBills[i].CompanyAddr);
                            }
                        }
                        else
                        {
                            //删除父类公司信息
                            sheet.Cells.DeleteRows(0, 5);
                            // Same five-row removal and offset as the YDM case.
                            RowDistanceOffset = -5;
                        }

                    }


                    // These totals are summed over the model's WayBillCollection and printed in
                    // the quantity, volume and weight cells.
                    int TotalQTY = 0;
                    double TotalVolume = 0;
                    double TotalWeight = 0;
                    string jsonPacking = "";
                    string QRnumber = "";
                    // This block and the next differ only in the 诚邦 test, so exactly one of them
                    // runs when the collection has items. Each item adds "Number*QTY," to
                    // jsonPacking and "Number," to QRnumber.
                    if (containerSendWayBills[i].WayBillCollection != null && containerSendWayBills[i].WayBillCollection.Count > 0 && userSession.LoginCompany != "诚邦")//获取提单号
                    {
                        for (int a = 0; a < containerSendWayBills[i].WayBillCollection.Count; a++)
                        {
                            jsonPacking = jsonPacking + containerSendWayBills[i].WayBillCollection[a].Number + "*" + containerSendWayBills[i].WayBillCollection[a].QTY.ToString() + ",";
                            QRnumber = QRnumber + containerSendWayBills[i].WayBillCollection[a].Number + ",";
                            // A newline follows every fourth entry. With 5 items the text is
                            // "N1*2,N2*1,N3*4,N4*1,\nN5*3,".
                            if ((a + 1) % 4 == 0)
                            {
                                jsonPacking += "\n";
                            }
                            // Quantity, volume and weight are summed per item.
                            TotalQTY += Convert.ToInt32(containerSendWayBills[i].WayBillCollection[a].QTY);
                            TotalVolume += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[a].Volume);//总体积
                            TotalWeight += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[a].Weight);//总重量
                        }
                        // Drops only the last character. With 5 items this removes the final
                        // comma. With exactly 4 items it removes the "\n", leaving "…N4*1," with
                        // its comma. QRnumber keeps its trailing comma, which AddSendListQRCode
                        // strips.
                        jsonPacking = jsonPacking.Substring(0, jsonPacking.Length - 1);

                    }

                    // Same accumulation as above, used only when the login company is 诚邦.
                    if (containerSendWayBills[i].WayBillCollection != null && containerSendWayBills[i].WayBillCollection.Count > 0 && userSession.LoginCompany == "诚邦")//获取箱单号
                    {
                        for (int a = 0; a < containerSendWayBills[i].WayBillCollection.Count; a++)
                        {
                            jsonPacking = jsonPacking + containerSendWayBills[i].WayBillCollection[a].Number + "*" + containerSendWayBills[i].WayBillCollection[a].QTY.ToString() + ",";
                            QRnumber = QRnumber + containerSendWayBills[i].WayBillCollection[a].Number + ",";
                            if ((a + 1) % 4 == 0)
                            {
                                jsonPacking += "\n";
                            }
                            TotalQTY += Convert.ToInt32(containerSendWayBills[i].WayBillCollection[a].QTY);
                            TotalVolume += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[a].Volume);//总体积
                            TotalWeight += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[a].Weight);//总重量
                        }
                        // Same single-character trim as above.
                        jsonPacking = jsonPacking.Substring(0, jsonPacking.Length - 1);
                    }

                    // A QR code is added only when a session exists and the login company is not
                    // 闽菲.
                    if (userSession != null && userSession.LoginCompany != "闽菲")
                    {
                        #region 打印二维码信息
                        //二维码图片偏移下表
                        int offset = 0;

                        //添加图片
                        int QrCodeSize = 200;

                        // ENT uses a 150 px code moved up 4 rows. When there are no waybill
                        // entries, it falls back to the model's own Number and QTY, or to "" when
                        // Number is blank. That fallback keeps its trailing comma.
                        if (userSession.LoginCompany == "ENT")
                        {
                            offset = -4;
                            QrCodeSize = 150;
                            jsonPacking = string.IsNullOrWhiteSpace(jsonPacking) ? string.IsNullOrWhiteSpace(containerSendWayBills[i].Number) ? "" : containerSendWayBills[i].Number + "*" + containerSendWayBills[i].QTY + "," : jsonPacking;
                            QRnumber = string.IsNullOrWhiteSpace(QRnumber) ? string.IsNullOrWhiteSpace(containerSendWayBills[i].Number) ? "" : containerSendWayBills[i].Number + "," : QRnumber;
                        }
                        // 威达 and Exteam move the code up 5 rows and keep the 200 px size.
                        if (userSession.LoginCompany == "威达" || userSession.LoginCompany == "Exteam")
                        {
                            offset = -5;
                        }
                        // 蓝翼 uses the same Number/QTY fallback as ENT, but without the size or row
                        // change.
                        if (userSession.LoginCompany == "蓝翼")
                        {
                            jsonPacking = string.IsNullOrWhiteSpace(jsonPacking) ? string.IsNullOrWhiteSpace(containerSendWayBills[i].Number) ? "" : containerSendWayBills[i].Number + "*" + containerSendWayBills[i].QTY + "," : jsonPacking;
                            QRnumber = string.IsNullOrWhiteSpace(QRnumber) ? string.IsNullOrWhiteSpace(containerSendWayBills[i].Number) ? "" : containerSendWayBills[i].Number + "," : QRnumber;
                        }
                        // The Length check matters because AddSendListQRCode removes the last
                        // character and would fail on an empty string. The row is 48 +
                        // RowDistanceOffset + offset. For example, ENT with the header deleted
                        // gives 48 - 5 - 4 = 39.
                        if (userSession.LoginCompany != "大马物流" && QRnumber.Length > 0)
                        { 
                            AddSendListQRCode(sheet, QRnumber, QrCodeSize, 48 + RowDistanceOffset + offset);
                    }
                        #endregion
                    }


                    //收货地址
                    sheet.Cells[7 + RowDistanceOffset, 1].PutValue(containerSendWayBills[i].ShipAddress);

                    //收货人
                    sheet.Cells[11 + RowDistanceOffset, 1].PutValue(containerSendWayBills[i].ShipToContact);

                    //电话
                    sheet.Cells[12 + RowDistanceOffset, 1].PutValue(containerSendWayBills[i].ShipToTel);

                    //备注
                    sheet.Cells[15 + RowDistanceOffset, 0].PutValue(containerSendWayBills[i].PsRemarks);
                    // For 闽菲, the remarks cell just written is overwritten with GoodsName.
                    if (userSession.LoginCompany == "闽菲")
                    {
                        sheet.Cells[15 + RowDistanceOffset, 0].PutValue(containerSendWayBills[i].GoodsName);
                    }
                    //柜号
                    sheet.Cells[7 + RowDistanceOffset, 7].PutValue(containerSendWayBills[i].InsideNO + "-" + (i + 1));

                    //提柜日期
                    sheet.Cells[9 + RowDistanceOffset, 7].PutValue(containerSendWayBills[i].LoadingDate);

                    //唛头
                    sheet.Cells[10 + RowDistanceOffset, 7].PutValue(containerSendWayBills[i].Marks);

                    //提单号
                    sheet.Cells[12 + RowDistanceOffset, 6].PutValue(jsonPacking);

                    // For 蓝翼, when no waybill quantities were summed, the model's own positive QTY
                    // is used as the piece count.
                    if (userSession != null && userSession.LoginCompany == "蓝翼" && containerSendWayBills[i].QTY > 0 && TotalQTY == 0)
                    {
                        TotalQTY = Convert.ToInt32(containerSendWayBills[i].QTY);
                    }
                    //件数
                    sheet.Cells[16 + RowDistanceOffset, 7].PutValue(TotalQTY.ToString() + " CTN");

                    //箱单单位转换
                    if (userSession != null && (userSession.LoginCompany == "银合" || userSession.LoginCompany == "蓝翼" || userSession.LoginCompany == "浚臣" || userSession.LoginCompany == "正奇专线" || userSession.LoginCompany == "大马物流"))
                    {
                        // These companies get blank volume and weight cells, which clears whatever
                        // the template held there.
                        sheet.Cells[17 + RowDistanceOffset, 7].PutValue("");
                        sheet.Cells[18 + RowDistanceOffset, 7].PutValue("");
                    }
                    else
                    {
                        //体积
                        sheet.Cells[17 + RowDistanceOffset, 7].PutValue(TotalVolume.ToString() + " M³");
                        //重量
                        sheet.Cells[18 + RowDistanceOffset, 7].PutValue(TotalWeight.ToString() + " KG");

                    }
                    //任务号
                    sheet.Cells[19 + RowDistanceOffset, 7].PutValue(containerSendWayBills[i].JobNo);
                    //箱单用修改时间覆盖一件件数
                    if (userSession.LoginCompany == "ENT")
                    {
                        // G7 is an A1 address and is not shifted by RowDistanceOffset. It is
                        // written last, so it overwrites any earlier value in that cell.
                        sheet.Cells["G7"].PutValue(containerSendWayBills[i].UpdateRemarks);
                    }
                }

                //  输出路径       
                string fileName = Path.GetFileName(ExportPath);
                // Every occurrence of the extension text is replaced with ".xlsx", so
                // "D:\out\a.xls" becomes "D:\out\a.xlsx". ExportPath needs an extension, because
                // String.Replace throws when given an empty old value.
                string extension = Path.GetExtension(ExportPath);
                path = ExportPath.Replace(extension, ".xlsx");

                //  选中第一张sheet
                book.Worksheets.ActiveSheetIndex = 0;
                // Makes the first sheet both active and selected, so the saved file opens on it.
                book.Worksheets[0].IsSelected = true;
                //  保存Excel
                book.Save(path);

            }
            catch (Exception ex)
            {
                // Any failure in loading, filling or saving reaches the caller as an exception
                // instead of a returned path.
                throw ex;
            }

            // This is the path the workbook was saved to, ending in .xlsx.
            return path;
        }

        /// <summary>
        /// 打印二维码: the QR code of the waybill numbers in QRnumber, which ends with a comma, at
        /// rowIndex in column 6. ExportSendList and ExportSendList_ZY place it the same way.
        /// </summary>
        private static void AddSendListQRCode(Worksheet sheet, string QRnumber, int QrCodeSize, int rowIndex)
        {
            // Strips the trailing comma that callers leave on QRnumber, so "A,B," is encoded as
            // "A,B". An empty string would throw, which is why both callers test the length first.
            Bitmap bitmap = QRCodeHelper.CreateQRCode(QRnumber.Substring(0, QRnumber.Length - 1), QrCodeSize, 5);
            // The bitmap is written into memory as BMP, and Aspose reads the picture from that
            // stream.
            MemoryStream ms = new MemoryStream();
            bitmap.Save(ms, ImageFormat.Bmp);

            //1:指定图片放置的行
            //2:指定图片放置的列（从第一列之后开始存放）

            int pIndex = sheet.Pictures.Add(rowIndex, 6, ms);


            // The picture sits at rowIndex in column 6. MoveAndSize keeps it with the cells, and
            // the white border with the small offsets (1 cm right, 0.2 cm up) positions it inside
            // that area.
            Picture picture = sheet.Pictures[pIndex];
            picture.Placement = PlacementType.MoveAndSize;
            picture.BorderLineColor = System.Drawing.Color.White;
            picture.BorderWeight = 5;
            picture.LeftCM = 1;
            picture.TopCM = -0.2;
        }

        /// <summary>
        /// Produces one sheet per distinct Marks value instead of one per model. The header and
        /// address fields come from the first model of each group, while waybill totals and numbers
        /// cover every model in the group.
        /// </summary>
        public static string ExportSendList_ZY(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            logger.Info("ExportSendList_ZY导出派送单开始,userSession:" + StringUtils.JsonToString(userSession));
            string path = "";//返回导出文件路径
            try
            {
                // Null Marks are grouped with "". GroupBy keeps groups in order of first
                // appearance, so sheet order follows the input order.
                var containerSendWayBillsGroup = containerSendWayBills.GroupBy(x => x.Marks ?? "").Select(g => g.ToList()).ToList();
                Workbook book = new Workbook(TemplatePath);
                //添加多个sheet
                for (int i = 1; i < containerSendWayBillsGroup.Count; i++)
                {
                    // Creates one sheet per group, using the same copy scheme as ExportSendList.
                    var newSheetIndex = book.Worksheets.AddCopy(0);

                }
                string URL = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                //公司LOGO存储路径
                string LogoPath = string.Format("{0}\\{1}", URL, ExportFilePath.PeersPath);

                for (int i = 0; i < containerSendWayBillsGroup.Count; i++)
                {
                    var containerSendWayBillsList = containerSendWayBillsGroup[i];
                    // Groups are never empty, so index 0 always exists. That first model supplies
                    // every single-valued field written below.
                    ContainerSendWayBillModel containerSendWayBill = containerSendWayBillsList[0];
                    Worksheet sheet = book.Worksheets[i];
                    //表名称
                    string SheetName = RemoveSpecialCharacter(containerSendWayBill.Marks, "-");
                    // A name that is blank after cleaning becomes "Sheet".
                    if (string.IsNullOrWhiteSpace(SheetName))
                    {
                        SheetName = "Sheet";
                    }
                    //表名称最大长度为31
                    if (SheetName.Length > 31)
                    {
                        // 31 characters is Excel's sheet-name limit.
                        SheetName = SheetName.Substring(0, 31);
                    }
                    string tempSheetName = SheetName;
                    int sheetDuplicateIndex = 1;
                    // Compares against every sheet in the book, including the current sheet's own
                    // copied name, and adds "-1", "-2" and so on until the name is free.
                    while (book.Worksheets.Cast<Worksheet>().Any(x => x.Name == tempSheetName))
                    {
                        string suffix = "-" + sheetDuplicateIndex;
                        int maxBaseLength = 31 - suffix.Length;
                        // Each attempt is built from the base SheetName, so suffixes never stack.
                        // The base is cut so the result stays within 31 characters: a 31-character
                        // base with "-1" keeps its first 29 characters.
                        tempSheetName = (SheetName.Length > maxBaseLength ? SheetName.Substring(0, maxBaseLength) : SheetName) + suffix;
                        sheetDuplicateIndex++;
                    }
                    sheet.Name = tempSheetName;

                    //行差距偏移量
                    int RowDistanceOffset = 0;
                    //Z柜派送单  
                    if (containerSendWayBill.CustomerId == 11809 && containerSendWayBill.CustomerName == "YDM")
                    {
                        //删除父类公司信息
                        sheet.Cells.DeleteRows(0, 5);
                        RowDistanceOffset = -5;
                    }
                    else
                    {
                        sheet.Cells.Merge(0, 0, 5, 9);
                        if (containerSendWayBill.CompanyName != null && containerSendWayBill.IsShow != "1" && !(userSession.LoginCompany == "ENT" && containerSendWayBill.SalerId == 94))
                        {
                            double CellRight = 1.5;
                            if (containerSendWayBill.CompanyId == 1)
                            {
                                CellRight = -1.5;
                            }
                            if (!string.IsNullOrWhiteSpace(containerSendWayBill.CompanyLogo))
                            {
                                string logofilepath = string.Format("{0}\\{1}", LogoPath, containerSendWayBill.CompanyLogo);

                                logger.Info(containerSendWayBill.Number+ "的完整图片链接" + logofilepath);
                                int LogPic = sheet.Pictures.Add(0, 0, logofilepath);
                                Picture picture = sheet.Pictures[LogPic];
                                picture.Placement = PlacementType.MoveAndSize;
                                picture.LeftCM = CellRight;
                                picture.Height = 107;
                                picture.Width = 110;
                            }
                            if (userSession.LoginCompany == "ENT")
                            {
                                Aspose.Cells.Cell cell = sheet.Cells[0, 0];

                                string nameStr = containerSendWayBill.CompanyName;
                                string telStr = containerSendWayBill.CompanyTel;
                                string addrStr = containerSendWayBill.CompanyAddr;
                                string CompanyInfo = "";

                                CompanyInfo = nameStr + "\n" + telStr + "\n" + addrStr;


                                cell.PutValue(CompanyInfo);
                                cell.Characters(0, nameStr.Length).Font.Size = 14;
                                cell.Characters(0, nameStr.Length).Font.IsBold = true;
                            }
                            else
                            {
                                sheet.Cells[0, 0].PutValue(containerSendWayBill.CompanyName + "\n" + containerSendWayBill.CompanyTel + "\n" + containerSendWayBill.CompanyAddr);
                            }
                        }
                        else
                        {
                            //删除父类公司信息
                            sheet.Cells.DeleteRows(0, 5);
                            RowDistanceOffset = -5;
                        }
                    }
                    int TotalQTY = 0;
                    double TotalVolume = 0;
                    double TotalWeight = 0;
                    string jsonPacking = "";
                    string QRnumber = "";
                    // volumeIndex counts across all models in the group, so the line break falls
                    // after every fourth entry overall, not after every fourth entry per model.
                    int volumeIndex = 0;
                    foreach (var model in containerSendWayBillsList)
                    { 
                        if (model.WayBillCollection != null && model.WayBillCollection.Count > 0)
                        {                          
                            for (int a = 0; a < model.WayBillCollection.Count; a++)
                            {
                                jsonPacking = jsonPacking + model.WayBillCollection[a].Number + "*" + model.WayBillCollection[a].QTY.ToString() + ",";
                                QRnumber = QRnumber + model.WayBillCollection[a].Number + ",";
                                volumeIndex++;
                                if (volumeIndex % 4 == 0)
                                {
                                    jsonPacking += "\n";
                                }
                                
                                TotalQTY += Convert.ToInt32(model.WayBillCollection[a].QTY);
                                TotalVolume += Convert.ToDouble(model.WayBillCollection[a].Volume);//总体积
                                TotalWeight += Convert.ToDouble(model.WayBillCollection[a].Weight);//总重量
                            }

                        }
                    }
                    // TrimEnd('\n') then TrimEnd(',') strips a final break and any trailing
                    // commas. "A*1,B*2,C*1,D*3,\n" becomes "A*1,B*2,C*1,D*3", so no trailing comma
                    // is left here.
                    if (jsonPacking.Length > 0)
                    {
                        jsonPacking = jsonPacking.TrimEnd('\n').TrimEnd(',');
                    }

                    if (userSession != null && userSession.LoginCompany != "闽菲")
                    {
                        #region 打印二维码信息
                        //二维码图片偏移下表
                        int offset = 0;

                        int QrCodeSize = 200;

                        // The ENT fallback runs only when no waybill entries exist. It then lists
                        // every group model that has a Number, and those entries keep their
                        // trailing commas.
                        if (userSession.LoginCompany == "ENT")
                        {
                            offset = -4;
                            QrCodeSize = 150;
                            if (string.IsNullOrWhiteSpace(jsonPacking))
                            {
                                foreach (var model in containerSendWayBillsList)
                                {
                                    if (!string.IsNullOrWhiteSpace(model.Number))
                                    {
                                        jsonPacking = jsonPacking + model.Number + "*" + model.QTY + ",";
                                        QRnumber = QRnumber + model.Number + ",";
                                    }
                                }
                            }
                        }
                        if (userSession.LoginCompany == "威达" || userSession.LoginCompany == "Exteam")
                        {
                            offset = -5;
                        }
                        // 蓝翼 uses the same per-model fallback without ENT's size and offset
                        // changes.
                        if (userSession.LoginCompany == "蓝翼")
                        {
                            if (string.IsNullOrWhiteSpace(jsonPacking))
                            {
                                foreach (var model in containerSendWayBillsList)
                                {
                                    if (!string.IsNullOrWhiteSpace(model.Number))
                                    {
                                        jsonPacking = jsonPacking + model.Number + "*" + model.QTY + ",";
                                        QRnumber = QRnumber + model.Number + ",";
                                    }
                                }
                            }
                        }
                        // The QR text is every waybill number in the group. The length check
                        // guards the comma strip in AddSendListQRCode.
                        if (userSession.LoginCompany != "大马物流" && QRnumber.Length > 0)
                        {
                            AddSendListQRCode(sheet, QRnumber, QrCodeSize, 48 + RowDistanceOffset + offset);
                        }
                        #endregion
                    }


                    //收货地址
                    sheet.Cells[7 + RowDistanceOffset, 1].PutValue(containerSendWayBill.ShipAddress);

                    //收货人
                    sheet.Cells[11 + RowDistanceOffset, 1].PutValue(containerSendWayBill.ShipToContact);

                    //电话
                    sheet.Cells[12 + RowDistanceOffset, 1].PutValue(containerSendWayBill.ShipToTel);

                    //备注
                    sheet.Cells[15 + RowDistanceOffset, 0].PutValue(containerSendWayBill.PsRemarks);
                    // For 闽菲, GoodsName replaces the remarks in the same cell.
                    if (userSession.LoginCompany == "闽菲")
                    {
                        sheet.Cells[15 + RowDistanceOffset, 0].PutValue(containerSendWayBill.GoodsName);
                    }
                    //柜号
                    sheet.Cells[7 + RowDistanceOffset, 7].PutValue(containerSendWayBill.InsideNO);

                    //提柜日期
                    sheet.Cells[9 + RowDistanceOffset, 7].PutValue(containerSendWayBill.LoadingDate);

                    //唛头
                    sheet.Cells[10 + RowDistanceOffset, 7].PutValue(containerSendWayBill.Marks);

                    //提单号
                    sheet.Cells[12 + RowDistanceOffset, 6].PutValue(jsonPacking);

                    // For 蓝翼 with no waybill quantities, the count is the sum of all positive QTY
                    // values across the group.
                    if (userSession != null && userSession.LoginCompany == "蓝翼" && TotalQTY == 0)
                    {
                        TotalQTY = containerSendWayBillsList.Where(x => x.QTY > 0).Sum(x => Convert.ToInt32(x.QTY));
                    }
                    //件数
                    sheet.Cells[16 + RowDistanceOffset, 7].PutValue(TotalQTY.ToString() + " CTN");

                    //箱单单位转换
                    if (userSession != null && (userSession.LoginCompany == "银合" || userSession.LoginCompany == "蓝翼" || userSession.LoginCompany == "浚臣" || userSession.LoginCompany == "正奇专线" || userSession.LoginCompany == "大马物流"))
                    {
                        // These companies get blank volume and weight cells, exactly as in
                        // ExportSendList.
                        sheet.Cells[17 + RowDistanceOffset, 7].PutValue("");
                        sheet.Cells[18 + RowDistanceOffset, 7].PutValue("");
                    }
                    else
                    {
                        //体积
                        sheet.Cells[17 + RowDistanceOffset, 7].PutValue(TotalVolume.ToString() + " M³");
                        //重量
                        sheet.Cells[18 + RowDistanceOffset, 7].PutValue(TotalWeight.ToString() + " KG");

                    }
                    //任务号
                    sheet.Cells[19 + RowDistanceOffset, 7].PutValue(containerSendWayBill.JobNo);

                    //箱单用修改时间覆盖一件件数
                    if (userSession.LoginCompany == "ENT")
                    {
                        // ENT writes UpdateRemarks to the fixed A1 address G7, which ignores
                        // RowDistanceOffset.
                        sheet.Cells["G7"].PutValue(containerSendWayBill.UpdateRemarks);
                    }


                }
                //  输出路径       
                string fileName = Path.GetFileName(ExportPath);
                // Builds the .xlsx path by replacing the extension text, so ExportPath needs an
                // extension.
                string extension = Path.GetExtension(ExportPath);
                path = ExportPath.Replace(extension, ".xlsx");

                //  选中第一张sheet
                book.Worksheets.ActiveSheetIndex = 0;
                book.Worksheets[0].IsSelected = true;
                //  保存Excel
                book.Save(path);

            }
            catch (Exception ex)
            {
                // Failures are passed to the caller unchanged.
                throw ex;
            }

            // Returns the saved .xlsx path.
            return path;
        }

        /// <summary>
        /// Fills one sheet per model in a template addressed by A1 cells, with a detail row for
        /// each volume entry. The workbook is saved at the end of every iteration to the same path,
        /// so the final file holds all sheets. With an empty list nothing is saved and "" is
        /// returned.
        /// </summary>
        public static string ExportSendList_WQ(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            string path = "";//返回导出文件路径
            try
            {
                // Sheet 0 of the template is the layout copied for every model.
                Workbook book = new Workbook(TemplatePath);
                //添加多个sheet
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    // Makes one sheet per model before any sheet is filled.
                    var newSheetIndex = book.Worksheets.AddCopy(0);

                }
                string URL = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                //公司LOGO存储路径
                string LogoPath = string.Format("{0}\\{1}", URL, ExportFilePath.PeersPath);

                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    // The sheet name is CustomerNumber with special characters replaced by "-".
                    Worksheet sheet = book.Worksheets[i];
                    //表名称
                    sheet.Name = RemoveSpecialCharacter(containerSendWayBills[i].CustomerNumber, "-");

                    //客户派送单编号
                    sheet.Cells["B3"].PutValue(containerSendWayBills[i].CustomerNumber);

                    //联系电话
                    sheet.Cells["F3"].PutValue(containerSendWayBills[i].ShipToTel);

                    //派送日期
                    sheet.Cells["J3"].PutValue(DateTime.Now.ToString("yyyy-MM-dd"));

                    //派送地址
                    sheet.Cells["B4"].PutValue(containerSendWayBills[i].ShipAddress);

                    //参考编号     
                    sheet.Cells["J4"].PutValue(containerSendWayBills[i].InsideNO + "(Container No.)");

                    //折子信息
                    if (containerSendWayBills[i].WayBillVolumeCollection != null)
                    {
                        // The template holds one detail row. Inserting Count-1 rows at zero-based
                        // row 9, just below A1 row 9, pushes the totals row down. With 3 entries,
                        // details fill rows 9–11 and the totals land in row 12.
                        if (containerSendWayBills[i].WayBillVolumeCollection.Count() > 1)
                        {
                            sheet.Cells.InsertRows(9, containerSendWayBills[i].WayBillVolumeCollection.Count() - 1);
                        }
                        // Decimal sums of quantity, weight and volume go into the totals row under
                        // the detail columns.
                        decimal sumQty = default(decimal);
                        decimal sumWeight = default(decimal);
                        decimal sumVolume = default(decimal);
                        for (int j = 0; j < containerSendWayBills[i].WayBillVolumeCollection.Count(); j++)
                        {

                            // A1 row j+9, with a 1-based sequence number in column A.
                            sheet.Cells["A" + (j + 9)].PutValue(j + 1);
                            sheet.Cells["B" + (j + 9)].PutValue(containerSendWayBills[i].WayBillVolumeCollection[j].Number);
                            sheet.Cells["C" + (j + 9)].PutValue(containerSendWayBills[i].WayBillVolumeCollection[j].GoodsName);
                            sheet.Cells["D" + (j + 9)].PutValue(containerSendWayBills[i].WayBillVolumeCollection[j].QTY);
                            sheet.Cells["E" + (j + 9)].PutValue(containerSendWayBills[i].WayBillVolumeCollection[j].Weight);
                            sheet.Cells["F" + (j + 9)].PutValue(containerSendWayBills[i].WayBillVolumeCollection[j].Length);
                            sheet.Cells["G" + (j + 9)].PutValue(containerSendWayBills[i].WayBillVolumeCollection[j].Width);
                            sheet.Cells["H" + (j + 9)].PutValue(containerSendWayBills[i].WayBillVolumeCollection[j].Height);
                            sheet.Cells["I" + (j + 9)].PutValue(containerSendWayBills[i].WayBillVolumeCollection[j].Volume);
                            sheet.Cells["J" + (j + 9)].PutValue(containerSendWayBills[i].WayBillVolumeCollection[j].Remarks);
                            // Null quantity, weight or volume counts as 0 in the sums.
                            sumQty += (decimal)containerSendWayBills[i].WayBillVolumeCollection[j].QTY.GetValueOrDefault();
                            sumWeight += containerSendWayBills[i].WayBillVolumeCollection[j].Weight.GetValueOrDefault();
                            sumVolume += containerSendWayBills[i].WayBillVolumeCollection[j].Volume.GetValueOrDefault();
                        }
                        // The totals row is Count+9, directly under the last detail row.
                        sheet.Cells["D" + (containerSendWayBills[i].WayBillVolumeCollection.Count() + 9)].PutValue(sumQty);
                        sheet.Cells["E" + (containerSendWayBills[i].WayBillVolumeCollection.Count() + 9)].PutValue(sumWeight);
                        sheet.Cells["I" + (containerSendWayBills[i].WayBillVolumeCollection.Count() + 9)].PutValue(sumVolume);
                        // The QR text is the distinct Numbers in first-seen order, joined with
                        // commas. It has no trailing comma, so no trim is needed.
                        var jsonPacking = string.Join(",", containerSendWayBills[i].WayBillVolumeCollection.Select(s => s.Number).Distinct().ToArray());
                        // Unlike the other exports, the code size here is fixed at 150.
                        Bitmap bitmap = QRCodeHelper.CreateQRCode(jsonPacking, 150, 5);
                        MemoryStream ms = new MemoryStream();
                        bitmap.Save(ms, ImageFormat.Bmp);

                        //1:指定图片放置的行
                        //2:指定图片放置的列（从第一列之后开始存放）

                        int pIndex = sheet.Pictures.Add(16 + containerSendWayBills[i].WayBillVolumeCollection.Count(), 6, ms);

                        // The picture row is zero-based 16+Count, so the code moves down with each
                        // inserted detail row: 3 entries place it at row 19. It uses no border and
                        // is nudged 0.2 cm down.
                        Picture picture = sheet.Pictures[pIndex];
                        picture.Placement = PlacementType.MoveAndSize;
                        picture.BorderLineColor = System.Drawing.Color.White;
                        picture.BorderWeight = 0;
                        picture.LeftCM = 1;
                        picture.TopCM = 0.2;
                    }



                    //  输出路径       
                    string fileName = Path.GetFileName(ExportPath);
                    string extension = Path.GetExtension(ExportPath);
                    // Builds the .xlsx path by replacing the extension text.
                    path = ExportPath.Replace(extension, ".xlsx");

                    //  选中第一张sheet
                    book.Worksheets.ActiveSheetIndex = 0;
                    // Selects the first sheet before each save, so the file opens on it.
                    book.Worksheets[0].IsSelected = true;
                    //  保存Excel
                    book.Save(path);
                }

            }
            catch (Exception ex)
            {
                // Failures reach the caller. Any earlier save in the loop has already been written
                // to disk.
                throw ex;
            }

            // Returns the path of the last save, or "" when no model was processed.
            return path;
        }
    }
}
