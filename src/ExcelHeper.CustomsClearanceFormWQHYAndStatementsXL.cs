/*
 * Builds Excel files from Aspose.Cells templates: a container-loading customs sheet, and
 * per-customer account statements in two template layouts. The customs method first fills a
 * DataTable with detail rows, waybill subtotals and a grand total, and imports it at a fixed cell.
 * It then styles the sheet, merges a banner and places photos fetched through OSSHelper, working
 * out each position again from the same row layout, so the table layout and these offsets must
 * change together. The two statement methods share their row building and charge lookup and differ
 * only in the cells they write and one extra column. No state is kept between calls.
 */
using Aliyun.OSS;
using Aspose.Cells;
using Aspose.Cells.Drawing;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Policy;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Image = System.Drawing.Image;
using Workbook = Aspose.Cells.Workbook;
using Worksheet = Aspose.Cells.Worksheet;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        //客户报关资料WQHY
        public static string CustomsClearanceForm_WQHY(List<ContainerSendWayBillModel> WayBillModel, List<CabinetPhotoModel> cabinetPhotos)
        {
            //配置文件获取临时文件存储地址

            string templateRootPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
            // webPath is both the folder for temporary picture downloads and the folder where the
            // finished workbook is saved; the method returns only the file name inside it.
            string webPath = Path.Combine(templateRootPath, ExportFilePath.ExportPath);

            string templatePath = Path.Combine(templateRootPath, @"Template\WQ海运装柜.xlsx");

            // The output folder is cleaned first, before this call writes its own temporary images
            // and workbook there.
            FileHelper.DeleteSpecialDirectoryData(webPath, 5);
            #region 装柜客户报关 
            Workbook wk = new Workbook(templatePath);
            // Only the first worksheet of the template is filled; its first row is left to the
            // template and data starts at A2.
            Worksheet sheet = wk.Worksheets[0];

            // The column order here fixes the sheet column indexes used below: Image is index 5,
            // where waybill pictures go; Quantity is index 7, which is tested for the subtotal
            // marker; the 19 columns set the width of the styling and merge ranges.
            DataTable dt = new DataTable();
            dt.Columns.Add("Number", typeof(string));//运单号
            dt.Columns.Add("StorageDate", typeof(string));//入库日期
            dt.Columns.Add("CustomerNumber", typeof(string));//客户单号    
            dt.Columns.Add("TransportType", typeof(string));//运输大箱
            dt.Columns.Add("GoodsName", typeof(string));//品名
            dt.Columns.Add("Image", typeof(string));//图片
            dt.Columns.Add("PCS", typeof(string));//单小箱PCS
            dt.Columns.Add("Quantity", typeof(string));//总件数
            dt.Columns.Add("TotalPCS", typeof(int));//总PCS
            dt.Columns.Add("UnitWeight", typeof(decimal));//单箱重量(KG)
            dt.Columns.Add("TotalWeight", typeof(string));//总重量
            dt.Columns.Add("Length", typeof(decimal));//单箱长度（CM）
            dt.Columns.Add("Width", typeof(decimal));//单箱宽度（CM）
            dt.Columns.Add("Height", typeof(decimal));//单箱高度（CM）
            dt.Columns.Add("UnitVolume", typeof(decimal));//单箱体积（CBM）
            dt.Columns.Add("TotalVolume", typeof(string));//总体积（CBM）
            dt.Columns.Add("QTY", typeof(int));//总件数
            dt.Columns.Add("ExpressNos", typeof(string));
            dt.Columns.Add("Remarks", typeof(string));//备注
            // Grand totals build up across all waybills for the final row; GrandTotalQTY adds each
            // waybill's summed QTY.
            int GrandTotalQTY = 0;
            decimal GrandTotalWeight = 0,GrandTotalVolume = 0;
            foreach (var item in WayBillModel)
            {
                // TotalQty only serves as a first-row flag: it starts at 1 and goes up after every
                // row, so only a waybill's first volume row carries the waybill-level fields.
                // TotalPCS adds up QTY values, not PCS.
                int TotalQty = 1, TotalPCS = 0;
                decimal TotalWeight = 0, TotalVolume = 0;
                // Each volume entry gives one sheet row; a waybill with no entries still gets a
                // subtotal row of 0件, 0KG and 0CBM.
                foreach (var sun in item.WayBillVolumeCollection)
                {
                    DataRow newRow = dt.NewRow();
                    if (TotalQty == 1)
                    {
                        newRow["Number"] = item.Number;
                        newRow["StorageDate"] = item.StorageDate;
                        newRow["CustomerNumber"] = item.CustomerNumber;
                        // The transport type is a fixed label and is not read from the model.
                        newRow["TransportType"] = "陆运";
                        newRow["ExpressNos"] = item.ExpressNos;
                    }
                    TotalQty++;
                    newRow["GoodsName"] = item.GoodsName;
                    newRow["PCS"] = sun.PCS;
                    TotalPCS += sun.QTY??0;
                    newRow["Quantity"] = sun.QTY;
                    // The TotalPCS cell receives the entry's PCS value as is, not multiplied by
                    // QTY.
                    newRow["TotalPCS"] = sun.PCS;
                    newRow["UnitWeight"] = sun.UnitWeight;
                    newRow["TotalWeight"] = sun.UnitWeight * sun.QTY;
                    // The running weight treats a missing UnitWeight or QTY as 0, so such an entry
                    // adds nothing to the subtotal.
                    TotalWeight += (sun.UnitWeight ?? 0) * (sun.QTY ?? 0);
                    newRow["Length"] = sun.Length;
                    newRow["Width"] = sun.Width;
                    newRow["Height"] = sun.Height;
                    // Dimensions are in centimetres; dividing the cm³ product by 1,000,000 gives
                    // cubic metres. Example: 50×40×30 = 60,000 cm³ gives 0.06 CBM; with QTY 10 the
                    // row total is 0.6. A missing dimension makes the volume 0.
                    decimal? UnitVolume = ((sun.Length ?? 0) * (sun.Width ?? 0) * (sun.Height ?? 0)) / 1000000;
                    newRow["UnitVolume"] = UnitVolume;
                    // The row cell rounds the unit volume to three decimals before multiplying,
                    // while the subtotal below uses the unrounded value, so the subtotal can
                    // differ slightly from the sum of the row cells.
                    newRow["TotalVolume"] = Math.Round(UnitVolume ?? 0, 3) * sun.QTY;
                    TotalVolume += (UnitVolume ?? 0) * (sun.QTY ?? 0);
                    newRow["QTY"] = sun.QTY;
                    newRow["Remarks"] = item.Remarks;
                    dt.Rows.Add(newRow);
                }
                GrandTotalQTY += TotalPCS;
                GrandTotalVolume += TotalVolume;
                GrandTotalWeight += TotalWeight;
                // The subtotal row follows the waybill's detail rows. Its Quantity text ends with
                // 件, and the styling pass later uses that marker to find subtotal and total rows.
                DataRow total = dt.NewRow();
                total["Quantity"] = TotalPCS + "件";
                // The format 0.### prints at most three decimals and drops trailing zeros; for
                // example 12.50 becomes 12.5KG.
                total["TotalWeight"] = TotalWeight.ToString("0.###") + "KG";
                total["TotalVolume"] = TotalVolume.ToString("0.###") + "CBM";
                dt.Rows.Add(total);
            }
            // The grand total row also has 件 in Quantity, so it is highlighted like the subtotals.
            DataRow rowTotal = dt.NewRow();
            rowTotal["CustomerNumber"] = "合计：";
            rowTotal["Quantity"] = GrandTotalQTY + "件";
            rowTotal["TotalWeight"] = GrandTotalWeight.ToString("0.###") + "KG";
            rowTotal["TotalVolume"] = GrandTotalVolume.ToString("0.###") + "CBM";
            dt.Rows.Add(rowTotal);

            // false keeps the DataTable column names out of the sheet, so zero-based row 1 holds
            // the first data row; every row index below depends on this start cell.
            sheet.Cells.ImportDataTable(dt, false, "A2");//从第二行开始填充数据

            // rows is the data row count plus 1, so the loop indexes 1..Count cover exactly the
            // imported rows; cols is the last column index, 18.
            int rows = dt.Rows.Count + 1;
            int cols = dt.Columns.Count - 1;

            for (int i = 1; i < rows; i++)
            {
                // Column 7 is Quantity. Detail rows hold a bare number there, while subtotal and
                // grand total rows hold text ending in 件, so only those rows get the yellow bold
                // style.
                if (sheet.Cells[i, 7].Value != null && sheet.Cells[i, 7].Value.ToString().Contains("件"))
                {
                    for (int i1 = 0; i1 <= cols; i1++)
                    {
                        var _cell = sheet.Cells[i, i1];
                        Style _style = _cell.GetStyle();
                        _style.Pattern = BackgroundType.Solid;
                        _style.ForegroundColor = Color.Yellow;
                        _style.Font.IsBold = true;
                        _style.HorizontalAlignment = TextAlignmentType.Center;
                        _style.VerticalAlignment = TextAlignmentType.Center;
                        _style.SetBorder(BorderType.TopBorder, CellBorderType.Thin, Color.Black);
                        _style.SetBorder(BorderType.BottomBorder, CellBorderType.Thin, Color.Black);
                        _style.SetBorder(BorderType.LeftBorder, CellBorderType.Thin, Color.Black);
                        _style.SetBorder(BorderType.RightBorder, CellBorderType.Thin, Color.Black);
                        _cell.SetStyle(_style);
                    }
                }
            }

            int rows1 = dt.Rows.Count + 1;
            int cols1 = dt.Columns.Count - 1;
            // Outlines every cell from the first data row to index Count+1 across all 19 columns.
            // Each cell starts from its current style, so the yellow fill set above stays and only
            // borders are added.
            for (int i = 1; i <= rows1; i++)
            {
                for (int i1 = 0; i1 <= cols1; i1++)
                {
                    var _cell = sheet.Cells[i, i1];
                    Style _style = _cell.GetStyle();
                    _style.SetBorder(BorderType.TopBorder, CellBorderType.Thin, Color.Black);
                    _style.SetBorder(BorderType.BottomBorder, CellBorderType.Thin, Color.Black);
                    _style.SetBorder(BorderType.LeftBorder, CellBorderType.Thin, Color.Black);
                    _style.SetBorder(BorderType.RightBorder, CellBorderType.Thin, Color.Black);
                    _cell.SetStyle(_style);
                }
            }

            //美化第二个页面
            var insertIndex = rows + 2;
            // The banner starts two rows below the last imported row (insertIndex = Count+3) and
            // spans 15 rows; with 10 data rows it covers indexes 13 to 27.
            int EndRowIndex = insertIndex + 14;//结束文本的Index
            // The arguments are start row, start column, row count and column count: 15 rows by 19
            // columns, matching the table width. Only the top-left cell gets the style and value.
            sheet.Cells.Merge(insertIndex, 0, EndRowIndex - insertIndex + 1, 19);
            var cell = sheet.Cells[insertIndex, 0];
            Style style = cell.GetStyle();
            style.Font.Size = 70;
            style.Font.Color = Color.Red;
            style.HorizontalAlignment = TextAlignmentType.Center;
            style.VerticalAlignment = TextAlignmentType.Center;
            style.IsTextWrapped = true;//单元格文字是否换行

            cell.SetStyle(style);
            // The banner text comes from the first waybill only, so WayBillModel must hold at
            // least one element or the index throws; lading, container, seal and plate values of
            // later waybills are not shown.
            string text = "单号：" + WayBillModel[0].LadingNo + " " + Environment.NewLine +
                " 柜号：" + WayBillModel[0].InsideNO + " " + Environment.NewLine +
                " 封号：" + WayBillModel[0].TitleNO + " " + Environment.NewLine +
                " 车牌：" + WayBillModel[0].LicensePlate;
            cell.PutValue(text);

            #region 插入大船柜图片
            // The name comes from a timestamp to the second, so two calls in the same second
            // produce the same file name.
            string saveTripFileName = DateTime.Now.ToString("yyyyMMddHHmmss") + "清关单.xlsx";
            string strPictureName = Path.Combine(webPath, saveTripFileName);

            // pointX and pointY are the zero-based row and column: row 1 is the first imported
            // data row and column 5 is the Image column.
            int pointX = 1;
            int pointY = 5;

            foreach (var item in WayBillModel)
            {
                // Waybills without an image URL get no picture. Only the file-name part of the URL
                // is passed to OSSHelper as the object name, and the download goes to a GUID-named
                // .jpg under webPath.
                if (!string.IsNullOrEmpty(item.ImageUrl))
                {
                    var uri = item.ImageUrl;
                    string objectName = Path.GetFileName(uri);
                    string key = Path.Combine(webPath, Guid.NewGuid().ToString() + ".jpg");
                    //拼接注意文件为：key，名称为：图片名，使用OSS下载图片
                    bool result = OSSHelper.GetObject(objectName, key);
                    //首先判断是否有拿到图片
                    if (result == false)
                    {
                        // A failed download ends this iteration at once, including the row advance
                        // at the end of the loop body.
                        continue;
                    }
                    int pit1 = sheet.Pictures.Add(pointX, pointY, key);
                    Picture pic1 = sheet.Pictures[pit1];
                    // Move placement makes the picture follow its anchor cell when rows or columns
                    // shift; the size and centimetre offsets below set it inside that cell.
                    pic1.Placement = PlacementType.Move;
                    pic1.Height = 30;
                    pic1.Width = 100;
                    pic1.LeftCM = 0.2;
                    pic1.TopCM = 0.1;
                    sheet.Cells[pointX, pointY].PutValue("");//让图片留空
                    if (File.Exists(key))
                        File.Delete(key);//将文件删除
                }
                // Moves to the next waybill's first detail row by skipping this waybill's volume
                // rows plus its one subtotal row; starting at row 1 with 3 entries, the next
                // waybill starts at row 5.
                pointX = pointX + item.WayBillVolumeCollection.Count() + 1;
            }
            #endregion

            #region 插入柜子图片
            // Cabinet photos form a grid under the banner, starting on the row after it: four per
            // grid row (Column), with each grid row 8 sheet rows tall (_x).
            int Column = 4;
            int endPointX = EndRowIndex + 1;
            int endPointY = 0;
            int _x = 8;
            for (int i = 0; i < cabinetPhotos.Count; i++)
            {
                // _xc is the column step for this photo: 4 for the first and fourth, 3 for the
                // second and third and, by default, for every photo from the fifth on. It
                // multiplies the position within the grid row, so i = 2 lands at column 6 and i =
                // 3 at column 12.
                int _xc = 3;
                switch (i)
                {
                    case 0:
                        _xc = 4;
                        break;
                    case 1:
                        _xc = 3;
                        break;
                    case 2:
                        _xc = 3;
                        break;
                    case 3:
                        _xc = 4;
                        break;
                }
                var uri = cabinetPhotos[i];
                // Null or empty entries are skipped but still use up their grid slot, because
                // positions come from i, not from a count of placed photos.
                if (uri == null || string.IsNullOrEmpty(uri.ImageUri))
                {
                    continue;
                }
                // Integer division gives the grid row and the remainder gives the place in it; for
                // example i = 5 gives row endPointX + 8 and column 1 × 3 = 3.
                int pitPointX = endPointX + i / Column * _x;
                int pitPointY = endPointY + (i % Column) * _xc;
                string imgUrl = uri.ImageUri;
                string objectName = Path.GetFileName(imgUrl);
                string key = Path.Combine(webPath, Guid.NewGuid().ToString() + ".jpg");
                //拼接注意文件为：key，名称为：图片名，使用OSS下载图片
                bool result = OSSHelper.GetObject(objectName, key);
                //首先判断是否有拿到图片
                if (result == false)
                {
                    continue;
                }
                int pit1 = sheet.Pictures.Add(pitPointX, pitPointY, key);
                Picture pic1 = sheet.Pictures[pit1];
                pic1.Placement = PlacementType.Move;
                // These photos are sized far larger than the waybill thumbnails, so each one
                // spreads over several cells of its grid slot.
                pic1.Height = 700;
                pic1.Width = 360;
                pic1.LeftCM = 0.2;
                pic1.TopCM = 0.2;
                sheet.Cells[pitPointX, pitPointY].PutValue("");//让图片留空
                if (File.Exists(key))
                    File.Delete(key);//将文件删除
            }
            #endregion
            #region 保存文件
            // Saved under webPath with the timestamped name after all pictures are placed; the
            // caller receives only that name, not the full path.
            wk.Save(strPictureName);
            #endregion
            return saveTripFileName;
            #endregion
        }
        
        //导出账单
        public static void ExportAccountStatement_XL_ML(UserSession userSession, string TemplatePath, string ExportPath, List<WaybillReceivableModel> waybillReceivableModels)
        {
            try
            {
                // The distinct customer numbers decide how many workbooks are produced. An empty
                // input list yields none and the check below throws; a null list makes Select
                // throw ArgumentNullException.
                var dicData = new
                {
                    lstCustomer = waybillReceivableModels.Select(f => f.CustomerNumber).Distinct().ToList(),
                };
                if (dicData.lstCustomer == null || dicData.lstCustomer.Count == 0)
                {
                    throw new Exception("导出的对账单必须有客户");

                }
                // After the throw above, this condition always holds.
                if (dicData.lstCustomer != null && dicData.lstCustomer.Count > 0)
                {
                    for (int i = 0; i < dicData.lstCustomer.Count; i++)
                    {
                        // The template is reloaded for each customer, so no cells from the
                        // previous customer remain.
                        Workbook workbook = new Workbook(TemplatePath);
                        Worksheet worksheet = workbook.Worksheets[0];
                        string Name = RemoveSpecialCharacter(dicData.lstCustomer[i], "-");
                        // Excel limits worksheet names to 31 characters, so the customer part is
                        // cut to 15 before the month and the fixed suffix are added.
                        if (Name.Length > 15)
                        {
                            Name = Name.Substring(0, 15);
                        }
                        worksheet.Name = Name + System.DateTime.Now.ToString("yyyy年M月") + "份请款对帐单";
                        // Header cells for this template, zero-based: customer at row 2 column 2,
                        // title at row 1 column 0, short date at row 2 column 11.
                        worksheet.Cells[2, 2].PutValue(dicData.lstCustomer[i]);
                        worksheet.Cells[1, 0].PutValue(System.DateTime.Now.ToString("yyyy年M月") + "份请款对帐单");
                        worksheet.Cells[2, 11].PutValue(System.DateTime.Now.ToString("M月dd日"));
                        // Rows for this customer keep their input order; No numbers them from 1.
                        var waybillReceivables = waybillReceivableModels.Where(f => f.CustomerNumber == dicData.lstCustomer[i]).ToList();
                        int num = 0;
                        DataTable dt = new DataTable();
                        dt.Columns.Add("No", typeof(string));
                        dt.Columns.Add("StorageDate", typeof(string));
                        dt.Columns.Add("Marks", typeof(string));
                        dt.Columns.Add("Number", typeof(string));
                        dt.Columns.Add("QTY", typeof(string));
                        dt.Columns.Add("Weight", typeof(decimal));
                        dt.Columns.Add("Volume", typeof(decimal));
                        dt.Columns.Add("PortName", typeof(string));
                        dt.Columns.Add("ShippingChannelName", typeof(string));
                        dt.Columns.Add("UnitPrice", typeof(decimal));
                        dt.Columns.Add("Freight", typeof(decimal));
                        dt.Columns.Add("PayCharge", typeof(decimal));
                        dt.Columns.Add("OtherTotalCost", typeof(decimal));
                        dt.Columns.Add("GoodsName", typeof(string));
                        decimal TotalAmount = 0;
                        decimal TotalCNAmount = 0;
                        if (waybillReceivables != null && waybillReceivables.Count > 0)
                        {
                            for (int j = 0; j < waybillReceivables.Count; j++)
                            {
                                DataRow row = dt.NewRow();
                                row["No"] = j + 1;
                                // A date-time text keeps only its part before the first space;
                                // null becomes an empty string.
                                row["StorageDate"] = waybillReceivables[j].StorageDate == null ? "" : waybillReceivables[j].StorageDate.Split(' ')[0];
                                row["Number"] = waybillReceivables[j].Number;
                                row["Marks"] = waybillReceivables[j].Marks;
                                row["PortName"] = waybillReceivables[j].PortName;
                                row["QTY"] = waybillReceivables[j].QTY;
                                row["GoodsName"] = waybillReceivables[j].GoodsName;
                                row["Weight"] = waybillReceivables[j].Weight;
                                row["Volume"] = waybillReceivables[j].Volume;
                                row["ShippingChannelName"] = waybillReceivables[j].ShippingChannelName;
                                row["UnitPrice"] = waybillReceivables[j].UnitPrice;
                                row["Freight"] = waybillReceivables[j].Amount;
                                // Amount must have a value, and so must the amounts of any matched
                                // models below; a null Amount throws InvalidOperationException.
                                decimal Freight = waybillReceivables[j].Amount.Value;
                                // This takes the first other model anywhere in the input with the
                                // same ReceivableId; the current row's own amount is its Freight.
                                var payCharge = waybillReceivableModels.Where(f => f != waybillReceivables[j] && f.ReceivableId == waybillReceivables[j].ReceivableId).FirstOrDefault();
                                decimal PayCharge = 0;
                                if (payCharge != null)
                                    PayCharge = payCharge.Amount.Value;
                                // Other sums every model with the same ReceivableId and this
                                // ReceivableIdName, including the current row if its name matches;
                                // with no match it stays 0.
                                var Otherpay = waybillReceivableModels.Where(f => f.ReceivableId == waybillReceivables[j].ReceivableId && f.ReceivableIdName == "랙속뺀").ToList();
                                decimal Other = 0;
                                if (Otherpay != null && Otherpay.Count > 0)
                                {
                                    Other = Otherpay.Select(f => f.Amount.Value).Sum();
                                }
                                row["PayCharge"] = PayCharge;
                                row["OtherTotalCost"] = Other;
                                // Row total = freight + pay charge + other, for example 100 + 20 +
                                // 5 = 125. It is added to TotalAmount whatever the currency.
                                decimal TotalPrice = Freight + PayCharge + Other;
                                TotalAmount += TotalPrice;
                                if (waybillReceivables[j].CurrencyNumber == "RMB")
                                {
                                    // TotalCNAmount sums the totals of RMB rows only. If no row
                                    // is RMB, it stays 0.
                                    TotalCNAmount += TotalPrice;
                                }
                                dt.Rows.Add(row);
                            }
                        }
                        // Data starts at A7, zero-based row 6, with no column headers; the column
                        // order above must match the template's columns.
                        worksheet.Cells.ImportDataTable(dt, false, "A7");
                        int _index = 0;
                        // Totals go in column 10, the Freight column, right below the data: with 3
                        // rows the data fills rows 6–8, TotalAmount goes in row 9 and
                        // TotalCNAmount in row 10 (zero-based). num and _index are 0 and add
                        // nothing.
                        worksheet.Cells[7 + _index + waybillReceivables.Count(), num + 10].PutValue(TotalAmount);
                        worksheet.Cells[8 + _index + waybillReceivables.Count(), num + 10].PutValue(TotalCNAmount);
                        string FileName = Path.GetFileName(ExportPath);
                        string extension = System.IO.Path.GetExtension(ExportPath);
                        // Replace swaps every occurrence of the extension text in the path for
                        // .xlsx. A path with no extension yields an empty string, which Replace
                        // rejects with an ArgumentException.
                        string repairPath = ExportPath.Replace(extension, ".xlsx");
                        // The save path does not depend on the customer, so each loop iteration
                        // writes to the same file.
                        workbook.Save(repairPath);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        //导出账单
        public static void ExportAccountStatement_XL_YN(UserSession userSession, string TemplatePath, string ExportPath, List<WaybillReceivableModel> waybillReceivableModels)
        {
            try
            {
                // Same customer grouping and empty-input check as the statement export above.
                var dicData = new
                {
                    lstCustomer = waybillReceivableModels.Select(f => f.CustomerNumber).Distinct().ToList(),
                };
                if (dicData.lstCustomer == null || dicData.lstCustomer.Count == 0)
                {
                    throw new Exception("导出的对账单必须有客户");

                }
                if (dicData.lstCustomer != null && dicData.lstCustomer.Count > 0)
                {
                    for (int i = 0; i < dicData.lstCustomer.Count; i++)
                    {
                        Workbook workbook = new Workbook(TemplatePath);
                        Worksheet worksheet = workbook.Worksheets[0];
                        // The customer part is trimmed to 15 characters to stay within 31.
                        string Name = RemoveSpecialCharacter(dicData.lstCustomer[i], "-");
                        if (Name.Length > 15)
                        {
                            Name = Name.Substring(0, 15);
                        }
                        worksheet.Name = Name + System.DateTime.Now.ToString("yyyy年M月") + "份请款对帐单";
                        // This template puts its header lower than the other one, zero-based:
                        // customer at row 3 column 1, title at row 2 column 0, date at row 3
                        // column 11.
                        worksheet.Cells[3, 1].PutValue(dicData.lstCustomer[i]);
                        worksheet.Cells[2, 0].PutValue(System.DateTime.Now.ToString("yyyy年M月") + "份请款对帐单");
                        worksheet.Cells[3, 11].PutValue(System.DateTime.Now.ToString("M月dd日"));
                        var waybillReceivables = waybillReceivableModels.Where(f => f.CustomerNumber == dicData.lstCustomer[i]).ToList();
                        int num = 0;
                        DataTable dt = new DataTable();
                        dt.Columns.Add("No", typeof(string));
                        dt.Columns.Add("StorageDate", typeof(string));
                        dt.Columns.Add("Marks", typeof(string));
                        dt.Columns.Add("Number", typeof(string));
                        dt.Columns.Add("QTY", typeof(string));
                        dt.Columns.Add("Weight", typeof(decimal));
                        dt.Columns.Add("Volume", typeof(decimal));
                        dt.Columns.Add("PortName", typeof(string));
                        dt.Columns.Add("ShippingChannelName", typeof(string));
                        dt.Columns.Add("UnitPrice", typeof(decimal));
                        dt.Columns.Add("Freight", typeof(decimal));
                        dt.Columns.Add("PayCharge", typeof(decimal));
                        dt.Columns.Add("OtherTotalCost", typeof(decimal));
                        dt.Columns.Add("GoodsName", typeof(string));
                        // InsideNO is added last, so it lands in column 14 after GoodsName; the
                        // first 14 columns keep the same order as the other statement.
                        dt.Columns.Add("InsideNO", typeof(string));
                        decimal TotalAmount = 0;
                        decimal TotalCNAmount = 0;
                        if (waybillReceivables != null && waybillReceivables.Count > 0)
                        {
                            for (int j = 0; j < waybillReceivables.Count; j++)
                            {
                                DataRow row = dt.NewRow();
                                row["No"] = j + 1;
                                row["StorageDate"] = waybillReceivables[j].StorageDate == null ? "" : waybillReceivables[j].StorageDate.Split(' ')[0];
                                row["InsideNO"] = waybillReceivables[j].InsideNO;
                                row["Number"] = waybillReceivables[j].Number;
                                row["Marks"] = waybillReceivables[j].Marks;
                                row["PortName"] = waybillReceivables[j].PortName;
                                row["QTY"] = waybillReceivables[j].QTY;
                                row["GoodsName"] = waybillReceivables[j].GoodsName;
                                row["Weight"] = waybillReceivables[j].Weight;
                                row["Volume"] = waybillReceivables[j].Volume;
                                row["ShippingChannelName"] = waybillReceivables[j].ShippingChannelName;
                                row["UnitPrice"] = waybillReceivables[j].UnitPrice;
                                row["Freight"] = waybillReceivables[j].Amount;
                                decimal Freight = waybillReceivables[j].Amount.Value;
                                // As above, the current row itself is not its own pay charge.
                                var payCharge = waybillReceivableModels.Where(f => f != waybillReceivables[j] && f.ReceivableId == waybillReceivables[j].ReceivableId).FirstOrDefault();
                                decimal PayCharge = 0;
                                if (payCharge != null)
                                    PayCharge = payCharge.Amount.Value;
                                // Other, the pay charge and the row total follow the same rules as
                                // in the other statement.
                                var Otherpay = waybillReceivableModels.Where(f => f.ReceivableId == waybillReceivables[j].ReceivableId && f.ReceivableIdName == "랙속뺀").ToList();
                                decimal Other = 0;
                                if (Otherpay != null && Otherpay.Count > 0)
                                {
                                    Other = Otherpay.Select(f => f.Amount.Value).Sum();
                                }
                                row["PayCharge"] = PayCharge;
                                row["OtherTotalCost"] = Other;
                                decimal TotalPrice = Freight + PayCharge + Other;
                                TotalAmount += TotalPrice;
                                if (waybillReceivables[j].CurrencyNumber == "RMB")
                                {
                                    // As above, this sums the totals of RMB rows only.
                                    TotalCNAmount += TotalPrice;
                                }
                                dt.Rows.Add(row);
                            }
                        }
                        // Data starts at A9, zero-based row 8, again without column headers.
                        worksheet.Cells.ImportDataTable(dt, false, "A9");
                        int _index = 0;
                        // Totals again go in the Freight column right below the data: with 3 rows,
                        // rows 8–10 hold data and the totals go in rows 11 and 12.
                        worksheet.Cells[9 + _index + waybillReceivables.Count(), num + 10].PutValue(TotalAmount);
                        worksheet.Cells[10 + _index + waybillReceivables.Count(), num + 10].PutValue(TotalCNAmount);
                        string FileName = Path.GetFileName(ExportPath);
                        string extension = System.IO.Path.GetExtension(ExportPath);
                        // Same extension replacement and same customer-independent save path as
                        // the other statement.
                        string repairPath = ExportPath.Replace(extension, ".xlsx");
                        workbook.Save(repairPath);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
