/*
 * Fills a template workbook with one worksheet per container delivery record and saves it as
 * .xlsx, returning the saved path. Each of the three methods first copies sheet 0 once for each
 * extra container, so sheet i belongs to list item i. Each then writes the container's fields into
 * fixed template cells and summarises or tabulates its waybill collection. The CB layout is one
 * form with an optional company header and logo and a QR code; the YC layout imports a waybill
 * table with amount totals; the ZT layout imports a goods table with a quantity total. All three
 * save next to ExportPath with the extension swapped to .xlsx and open on the first sheet.
 */
using Aspose.Cells;
using Aspose.Cells.Drawing;
using Aspose.Cells.Rendering;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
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
        public static string ExportSendList_CB(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            // The session is logged as JSON so each export can be traced to the user who ran it.
            logger.Info("ExportSendList_CB导出派送单开始,userSession:" + StringUtils.JsonToString(userSession));

            string brchtml = "";
            try
            {
                // 新增数据
                Workbook wk = new Workbook(TemplatePath);

                // Starts at 1 because the template already supplies sheet 0. All copies are made
                // before any sheet is filled, so each copy is still the blank template; for 3
                // containers the workbook has sheets 0, 1 and 2. An empty list adds no sheets, and
                // the template is saved unchanged.
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int newIndex = wk.Worksheets.AddCopy(0);
                }
                // 图片路径

                string LocalPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                // Logo file names are resolved against this folder, built from the configured
                // import path and the peers subfolder with backslash separators.
                string PeersPath = string.Format("{0}\\{1}", LocalPath, ExportFilePath.PeersPath);

                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    Worksheet worksheet = wk.Worksheets[i];


                    // Marks with special characters replaced by "-" is passed to CutSheetName
                    // together with the 1-based position suffix, for example "-2" for the second
                    // container.
                    worksheet.Name = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[i].Marks, "-"), "-" + (i + 1));
                    // 循环拼接重新拼接
                    int rowOffset = 0;
                    // Rows 0–4 and columns 0–8 become one block, so the company text written to
                    // cell [0,0] fills the whole header.
                    worksheet.Cells.Merge(0, 0, 5, 9);
                    // The header is kept only when CompanyName is set, IsShow is not "1", and the
                    // case of login company "ENT" with SalerId 94 does not apply; otherwise the
                    // else branch removes it.
                    if (containerSendWayBills[i].CompanyName != null && containerSendWayBills[i].IsShow != "1" && !(userSession.LoginCompany == "ENT" && containerSendWayBills[i].SalerId == 94))
                    {
                        // The logo's left offset is 1.5 cm, or -1.5 cm when CompanyId is 1.
                        double width = 1.5;    //往左移动距离
                        if (containerSendWayBills[i].CompanyId == 1)
                        {
                            width = -1.5;
                        }
                        if (!string.IsNullOrWhiteSpace(containerSendWayBills[i].CompanyLogo))
                        {
                            string logoPath = string.Format("{0}\\{1}", PeersPath, containerSendWayBills[i].CompanyLogo);
                            logger.Info(containerSendWayBills[i].Number + "的完整图片链接" + logoPath);
                            // The logo is loaded from the file path at cell [0,0], made
                            // free-floating so row changes do not move or resize it, and sized 110
                            // by 107.
                            int j = worksheet.Pictures.Add(0, 0, logoPath);
                            Picture p = worksheet.Pictures[j];
                            p.Placement = PlacementType.FreeFloating;
                            p.LeftCM = width;
                            p.Height = 107;
                            p.Width = 110;
                        }
                        // Company name, telephone and address go on three lines inside the merged
                        // header.
                        worksheet.Cells[0, 0].PutValue(containerSendWayBills[i].CompanyName + "\n" + containerSendWayBills[i].CompanyTel + "\n" + containerSendWayBills[i].CompanyAddr);
                    }
                    else
                    {
                        // Without a header the five header rows are removed and everything below
                        // moves up. rowOffset = -5 shifts every fixed row index that follows, so the
                        // ship address moves from row 7 to row 2.
                        worksheet.Cells.DeleteRows(0, 5);
                        rowOffset = -5;
                    }


                    // These totals are summed over every waybill of the container and written to
                    // rows 16–18 below.
                    int ctns = 0;           //总件数(CTN)
                    double VQty = 0;          //总体积(Volume)
                    double WQty = 0;          //总重量(Weight)
                    string marksCode = "";
                    string barCode = "";
                    if (containerSendWayBills[i].WayBillCollection != null && containerSendWayBills[i].WayBillCollection.Count > 0)
                    {
                        for (int y = 0; y < containerSendWayBills[i].WayBillCollection.Count; y++)
                        {
                            // Each waybill adds "Number*QTY,", with a newline after every fourth
                            // entry. Five waybills A–E with quantity 2 give
                            // "A*2,B*2,C*2,D*2,\nE*2,", and the Substring call then drops the last
                            // character.
                            marksCode += containerSendWayBills[i].WayBillCollection[y].Number + "*" + containerSendWayBills[i].WayBillCollection[y].QTY + ",";
                            barCode += containerSendWayBills[i].WayBillCollection[y].Number + ",";
                            if ((y + 1) % 4 == 0)
                            {
                                marksCode += "\n";
                            }

                            // The values go through Convert, so a null quantity, volume or weight
                            // adds 0. A non-numeric value throws, and the exception leaves the
                            // method.
                            ctns += Convert.ToInt32(containerSendWayBills[i].WayBillCollection[y].QTY);
                            VQty += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[y].Volume);
                            WQty += Convert.ToDouble(containerSendWayBills[i].WayBillCollection[y].Weight);
                        }
                        marksCode = marksCode.Substring(0, marksCode.Length - 1);
                    }

                    // index is not changed anywhere, so the QR code always lands at row 48 +
                    // rowOffset, column 6.
                    int index = 0;

                    int width1 = 200;
                    // The QR code holds the comma-joined waybill numbers with the final comma
                    // removed. Its size is 200. A container without waybills gets no QR code.
                    if (barCode.Length > 0)
                    {
                        // The bitmap is written to a memory stream as BMP and inserted from that
                        // stream.
                        System.Drawing.Bitmap codeBitmap = QRCodeHelper.CreateQRCode(barCode.Substring(0, barCode.Length - 1), width1, 5);
                        System.IO.MemoryStream ms = new System.IO.MemoryStream();
                        codeBitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                        int k = worksheet.Pictures.Add(48 + rowOffset + index, 6, ms);

                        Picture p1 = worksheet.Pictures[k];
                        // The QR picture is free-floating, has a white border of weight 5, and is
                        // nudged 1 cm right and 0.2 cm up from its anchor cell.
                        p1.Placement = PlacementType.FreeFloating;
                        p1.BorderLineColor = System.Drawing.Color.White;
                        p1.BorderWeight = 5;
                        p1.LeftCM = 1;
                        p1.TopCM = -0.2;
                    }

                    // Every fixed row index below is adjusted by rowOffset so that it lands in the same
                    // template row whether or not the header was kept.
                    worksheet.Cells[7 + rowOffset, 1].PutValue(containerSendWayBills[i].ShipAddress);
                    // Contact and telephone go in column 1 at template rows 11 and 12.
                    worksheet.Cells[11 + rowOffset, 1].PutValue(containerSendWayBills[i].ShipToContact);
                    worksheet.Cells[12 + rowOffset, 1].PutValue(containerSendWayBills[i].ShipToTel);

                    // Delivery remarks go in column 0 at template row 15.
                    worksheet.Cells[15 + rowOffset, 0].PutValue(containerSendWayBills[i].PsRemarks);


                    // The container number gets the 1-based sheet position appended, so "ABC" on
                    // the first sheet becomes "ABC-1".
                    worksheet.Cells[7 + rowOffset, 7].PutValue(containerSendWayBills[i].InsideNO + "-" + (i + 1));
                    worksheet.Cells[9 + rowOffset, 7].PutValue(containerSendWayBills[i].LoadingDate);
                    worksheet.Cells[10 + rowOffset, 7].PutValue(containerSendWayBills[i].Marks);
                    // The multi-line "Number*QTY" list from the loop above goes in template row
                    // 12, column 6.
                    worksheet.Cells[12 + rowOffset, 6].PutValue(marksCode);
                    // Totals are written as text with their units, for example "12 CTN", "3.5 M³",
                    // "800 KG".
                    worksheet.Cells[16 + rowOffset, 7].PutValue(ctns.ToString() + " CTN");
                    worksheet.Cells[17 + rowOffset, 7].PutValue(VQty.ToString() + " M³");
                    worksheet.Cells[18 + rowOffset, 7].PutValue(WQty.ToString() + " KG");
                    worksheet.Cells[19 + rowOffset, 7].PutValue(containerSendWayBills[i].JobNo);
                }
                //保存

                var extension = System.IO.Path.GetExtension(ExportPath);
                // string.Replace swaps every occurrence of the extension text in the path, so
                // "out.xls" becomes "out.xlsx". A path without an extension gives an empty
                // oldValue, and Replace throws.
                brchtml = ExportPath.Replace(extension, ".xlsx");

                //定位到第一个sheet
                wk.Worksheets.ActiveSheetIndex = 0;
                // Making the first sheet active and selected makes the saved file open on it.
                wk.Worksheets[0].IsSelected = true;
                wk.Save(brchtml);

            }
            catch (Exception ex)
            {
                // Rethrows to the caller; nothing has been saved when an exception reaches this
                // point.
                throw ex;
            }
            return brchtml;
        }
        /// <summary>
        /// 导出派送单
        /// </summary>
        public static string ExportSendList_YC(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            string brchtml = "";
            try
            {
                // 新增数据
                Workbook wk = new Workbook(TemplatePath);

                // Same sheet-copying scheme as ExportSendList_CB: one copy of the untouched sheet
                // 0 for each container after the first.
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int newIndex = wk.Worksheets.AddCopy(0);
                }

                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    Worksheet worksheet = wk.Worksheets[i];

                    worksheet.Name = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[i].Marks, "-"), "-" + (i + 1));
                    //数据

                    System.Data.DataTable dt = new System.Data.DataTable();

                    // Twelve columns map in order to A–L. The unnamed placeholder columns stay
                    // empty, so InsideNO lands in A, Marks in B, Number in E, GoodsName in H, QTY
                    // in J and Remarks in L.
                    dt.Columns.Add("InsideNO", typeof(string));
                    dt.Columns.Add("Marks", typeof(string));
                    dt.Columns.Add("C", typeof(string));

                    dt.Columns.Add("D", typeof(string));
                    dt.Columns.Add("Number", typeof(string));
                    dt.Columns.Add("F", typeof(string));
                    dt.Columns.Add("G", typeof(string));
                    dt.Columns.Add("GoodsName", typeof(string));
                    dt.Columns.Add("I", typeof(string));
                    dt.Columns.Add("QTY", typeof(string));
                    dt.Columns.Add("K", typeof(string));
                    dt.Columns.Add("Remarks", typeof(string));

                    decimal TotalAmount;
                    TotalAmount = 0;
                    decimal PayCharge;
                    PayCharge = 0;
                    decimal ExtrasAmount;
                    ExtrasAmount = 0;
                    // Each waybill becomes one table row, and its money fields are summed for the
                    // totals line.
                    if (containerSendWayBills[i].WayBillCollection.Count > 0)
                    {
                        for (int j = 0; j < containerSendWayBills[i].WayBillCollection.Count; j++)
                        {
                            System.Data.DataRow dr = dt.NewRow();
                            dr["InsideNO"] = containerSendWayBills[i].InsideNO;
                            dr["Marks"] = containerSendWayBills[i].WayBillCollection[j].Marks;
                            dr["Number"] = containerSendWayBills[i].WayBillCollection[j].Number;
                            dr["GoodsName"] = containerSendWayBills[i].WayBillCollection[j].GoodsName;

                            dr["QTY"] = containerSendWayBills[i].WayBillCollection[j].QTY;
                            dr["Remarks"] = containerSendWayBills[i].WayBillCollection[j].Remarks;

                            // The amounts are summed as decimal, and a null value adds 0.
                            TotalAmount += Convert.ToDecimal(containerSendWayBills[i].WayBillCollection[j].TotalAmount);
                            PayCharge += Convert.ToDecimal(containerSendWayBills[i].WayBillCollection[j].PayCharge);
                            ExtrasAmount += Convert.ToDecimal(containerSendWayBills[i].WayBillCollection[j].ExtrasAmount);


                            dt.Rows.Add(dr);
                        }
                    }
                    int a = containerSendWayBills[i].WayBillCollection.Count;
                    // The table is imported without a header row starting at A3, so n waybills
                    // fill Excel rows 3 to n+2.
                    worksheet.Cells.ImportDataTable(dt, false, "A3");


                    for (int h = 0; h < dt.Rows.Count; h++)
                    {
                        // Each data row merges B–D, E–G, H–I, J–K and L–M, so each value spans the
                        // template's wider columns.
                        worksheet.Cells.Merge(2 + h, 1, 1, 3);
                        worksheet.Cells.Merge(2 + h, 4, 1, 3);
                        worksheet.Cells.Merge(2 + h, 7, 1, 2);
                        worksheet.Cells.Merge(2 + h, 9, 1, 2);
                        worksheet.Cells.Merge(2 + h, 11, 1, 2);
                    }

                    // The totals go one row below the data plus one spacer row. With 2 waybills,
                    // data fills rows 3–4, totals go in row 6 and the contact line in row 8. Each
                    // total is written with the currency name appended.
                    worksheet.Cells[string.Format("B{0}", 4 + dt.Rows.Count)].Value = TotalAmount + containerSendWayBills[i].CurrencyName;
                    worksheet.Cells[string.Format("E{0}", 4 + dt.Rows.Count)].Value = ExtrasAmount + containerSendWayBills[i].CurrencyName;
                    worksheet.Cells[string.Format("J{0}", 4 + dt.Rows.Count)].Value = PayCharge + containerSendWayBills[i].CurrencyName;
                    worksheet.Cells[string.Format("I{0}", 6 + dt.Rows.Count)].Value = containerSendWayBills[i].ShipToContact;
                    worksheet.Cells[string.Format("K{0}", 6 + dt.Rows.Count)].Value = containerSendWayBills[i].ShipToTel;
                    worksheet.Cells[string.Format("L{0}", 6 + dt.Rows.Count)].Value = containerSendWayBills[i].ShipAddress;

                    //删除空白行
                    worksheet.Cells.DeleteRow(13 + a);

                }
                //保存
                var extension = System.IO.Path.GetExtension(ExportPath);
                brchtml = ExportPath.Replace(extension, ".xlsx");
                //定位到第一个sheet
                wk.Worksheets.ActiveSheetIndex = 0;
                wk.Worksheets[0].IsSelected = true;
                // Pictures are kept uncompressed when the workbook is saved.
                wk.Settings.AutoCompressPictures = false;
                wk.Save(brchtml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return brchtml;
        }
        /// <summary>
        /// 导出派送单
        /// </summary>
        public static string ExportSendList_ZT(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            string brchtml = "";
            try
            {
                // _bbd becomes "1" only when the container has at least one waybill and IsZG is
                // "1". It is cleared for every sheet, and it decides which total row is written.
                string _bbd = "";
                // 新增数据
                Workbook wk = new Workbook(TemplatePath);

                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    int newIndex = wk.Worksheets.AddCopy(0);
                }

                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    Worksheet worksheet = wk.Worksheets[i];
                    _bbd = "";

                    // Holds the indexes 0 to n-1 of the imported rows; they are merged after the
                    // blank row below the data is deleted.
                    List<int> PictureRowIndex = new List<int>();

                    worksheet.Name = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[i].Marks, "-"), "-" + (i + 1));
                    // The company block in cell [1,0] holds three lines: "ADD:" address, name,
                    // "TEL:" telephone.
                    worksheet.Cells[1, 0].PutValue("ADD:" + containerSendWayBills[i].CompanyAddr + "\n" + containerSendWayBills[i].CompanyName + "\nTEL:" + containerSendWayBills[i].CompanyTel);
                    // ShipToContact is written to both row 4 and row 8 of column 2.
                    worksheet.Cells[4, 2].PutValue(containerSendWayBills[i].ShipToContact);
                    worksheet.Cells[5, 2].PutValue(containerSendWayBills[i].ShipAddress);
                    worksheet.Cells[7, 2].PutValue(containerSendWayBills[i].ShipToTel);
                    worksheet.Cells[8, 2].PutValue(containerSendWayBills[i].ShipToContact);
                    worksheet.Cells[9, 2].PutValue(containerSendWayBills[i].Remarks);
                    worksheet.Cells[4, 14].PutValue(containerSendWayBills[i].InsideNO);

                    //数据

                    System.Data.DataTable dt = new System.Data.DataTable();
                    // Fifteen columns map to A–O: Marks fills A, GoodsName fills E and QTY fills O
                    // (index 14). The numbered placeholder columns stay empty under the merges.
                    dt.Columns.Add("Marks", typeof(string));
                    dt.Columns.Add("Marks1", typeof(string));
                    dt.Columns.Add("Marks2", typeof(string));
                    dt.Columns.Add("Marks3", typeof(string));

                    dt.Columns.Add("GoodsName", typeof(string));
                    dt.Columns.Add("GoodsName1", typeof(string));
                    dt.Columns.Add("GoodsName2", typeof(string));
                    dt.Columns.Add("GoodsName3", typeof(string));
                    dt.Columns.Add("GoodsName4", typeof(string));
                    dt.Columns.Add("GoodsName5", typeof(string));
                    dt.Columns.Add("GoodsName6", typeof(string));
                    dt.Columns.Add("GoodsName7", typeof(string));
                    dt.Columns.Add("GoodsName8", typeof(string));
                    dt.Columns.Add("GoodsName9", typeof(string));

                    dt.Columns.Add("QTY", typeof(string));

                    int totalqty = 0;          //总件数
                    if (containerSendWayBills[i].WayBillCollection.Count > 0)
                    {
                        for (int j = 0; j < containerSendWayBills[i].WayBillCollection.Count; j++)
                        {
                            PictureRowIndex.Add(j);
                            System.Data.DataRow dr = dt.NewRow();
                            dr["Marks"] = containerSendWayBills[i].WayBillCollection[j].Marks;
                            // For a container flagged IsZG "1", every row shows the container
                            // number and seal number instead of the goods name, and the container
                            // type code instead of the quantity.
                            if (containerSendWayBills[i].IsZG == "1")
                            {
                                _bbd = containerSendWayBills[i].IsZG;
                                dr["GoodsName"] = "柜号:" + containerSendWayBills[i].ExternalNO + "\r\n" + "封号:" + containerSendWayBills[i].TitleNO;
                                dr["QTY"] = containerSendWayBills[i].CabinetTypeCode;
                            }
                            else
                            {
                                dr["GoodsName"] = containerSendWayBills[i].WayBillCollection[j].GoodsName;
                                dr["QTY"] = containerSendWayBills[i].WayBillCollection[j].QTY;
                            }

                           
                            // The waybill quantity is summed in both branches, and a null quantity
                            // adds 0.
                            totalqty += Convert.ToInt32(containerSendWayBills[i].WayBillCollection[j].QTY);
                            dt.Rows.Add(dr);
                        }
                    }
                    int a = containerSendWayBills[i].WayBillCollection.Count;
                    // Data starts at A14, which is 0-based row 13, so n waybills occupy rows 13 to
                    // 12+n.
                    worksheet.Cells.ImportDataTable(dt, false, "A14");


                    // Flagged containers get a total of 1 and a telephone-notice line in column 0;
                    // other containers get the summed quantity.
                    if (_bbd == "1")
                    {
                        worksheet.Cells[14 + a, 14].PutValue(1);
                        worksheet.Cells[15 + a, 0].PutValue("Before deliver must be notified by telephone.");

                    }
                    else
                    {
                        worksheet.Cells[14 + a, 14].PutValue(totalqty);
                    }


                    //删除空白行
                    worksheet.Cells.DeleteRow(13 + a);

                    // The deleted row lies below the data, so rows 13+x are unchanged. Each row
                    // merges A–D for Marks and E–N for the goods text.
                    foreach (int x in PictureRowIndex)
                    {
                        worksheet.Cells.Merge(13 + x, 0, 1, 4);
                        worksheet.Cells.Merge(13 + x, 4, 1, 10);
                    }
                }
                //保存
                var extension = System.IO.Path.GetExtension(ExportPath);
                // Saved like the other exports: same path with the extension swapped, first sheet
                // active, pictures uncompressed.
                brchtml = ExportPath.Replace(extension, ".xlsx");
                //定位到第一个sheet
                wk.Worksheets.ActiveSheetIndex = 0;
                wk.Worksheets[0].IsSelected = true;
                wk.Settings.AutoCompressPictures = false;
                wk.Save(brchtml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return brchtml;
        }
    }


}
