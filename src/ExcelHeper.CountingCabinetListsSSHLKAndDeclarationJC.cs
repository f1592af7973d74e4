/*
 * Fills Excel templates with Aspose.Cells for container loading lists and customs paperwork, and
 * saves each result as an .xlsx file next to the export path. Each method opens the template and
 * builds a DataTable whose column order must match the template's columns. It imports that table
 * at a fixed start cell, then writes extra cells such as totals, hyperlinks or thumbnail pictures
 * at indexes derived from that start cell. Two methods fetch images through OSSHelper.GetObject
 * into local files, shrink them with CompressImage and anchor the result in the sheet. An image
 * failure is logged and skipped, while any other exception is rethrown to the caller.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using MIROVIA.Services.LY.Model;
using System.Linq;
using System.Drawing;
using Aspose.Cells;
using System.IO;
using Quartz.Util;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.DAL.JYWMS;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// 摆放柜
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerSendModels"></param>
        /// <returns></returns>
        public static string PrintCountingCabinetList_SSH(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            //拷贝出来的文件名称
            string newFileUrl = "";
            try
            {
                // Only the first worksheet of the template is filled. The title goes into A1 and
                // data rows start at A4, so rows 2 and 3 keep whatever header the template has.
                Workbook workbook = new Workbook(TemplatePath);
                // 获取第一个工作表  
                Worksheet worksheet = workbook.Worksheets[0];

                // 添加工作表标题  
                string title = string.Format("No:{0}    {1}装柜   柜号:{2}    封号:{3}", containerSendModels.InsideNO, containerSendModels.LoadingDate, containerSendModels.ExternalNO, containerSendModels.TitleNO);
                worksheet.Cells[0, 0].PutValue(title);

                //按唛头合并
                var groupData = containerSendModels.SendWayBillCollection.GroupBy(m => m.Number)
                    .Select(g =>
                    {
                        // 获取当前分组的第一个对象
                        var firstItem = g.First();
                        // 创建新对象，复制其他字段，单独设置求和字段
                        return new SendWaybillModel
                        {
                            Marks = firstItem.Marks,
                            Length = firstItem.Length,
                            Width = firstItem.Width,
                            Height = firstItem.Height,
                            Weight = g.Sum(x => x.Weight),
                            Volume = g.Sum(x => x.Volume),
                            Size = string.Join(",", g.Select(x => $"{(int)decimal.Parse(x.Length)}*{(int)decimal.Parse(x.Width)}*{(int)decimal.Parse(x.Height)}")),
                            ExStorageDate = firstItem.ExStorageDate,
                            Picture = string.Join("+", g.Where(x => !string.IsNullOrEmpty(x.Picture)).Select(x => x.Picture)),
                            StorageDate = firstItem.StorageDate,
                            Number = firstItem.Number,
                            PortName = firstItem.PortName,
                            ShippingMethodName = firstItem.ShippingMethodName,
                            ShippingChannelName = firstItem.ShippingChannelName,
                            StockName = firstItem.StockName,
                            ExpressNo = firstItem.ExpressNo,
                            ShelfNO = firstItem.ShelfNO,
                            GoodsName = firstItem.GoodsName,
                            Quality = firstItem.Quality,
                            QTY = g.Sum(x => x.QTY),
                            Manufacturer = firstItem.Manufacturer,
                            SerialNumber = firstItem.SerialNumber,
                            ClearanceWayName = firstItem.ClearanceWayName,
                            Remarks = firstItem.Remarks,
                            WayBillRemarks = firstItem.WayBillRemarks
                        };
                    }).ToList();

                // Replaces the caller's collection with the merged list, so after this call the
                // passed ContainerSendModel holds one entry per Number. Weight, Volume and QTY are
                // summed, while other fields come from the group's first item. Size lists each
                // item's dimensions truncated to integers, e.g. "120.5","80","60.9" plus
                // "50","40","30" gives "120*80*60,50*40*30". A null or non-numeric dimension makes
                // decimal.Parse throw. Non-empty Picture values are joined with '+' for the image
                // loop.
                containerSendModels.SendWayBillCollection = groupData;

                //创建DataTable
                DataTable dt = new DataTable();
                // ImportDataTable writes these columns from column A in this order. Picture, added
                // last, therefore lands at index 19 (column T), which the image loop computes as
                // Columns.Count - 1. Adding or reordering columns shifts every template column and
                // the image position.
                dt.Columns.Add("StorageDate", typeof(string));
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("Material", typeof(string));
                // QTY, Weight and Volume are typed columns, so the strings assigned to them below
                // are converted by the DataRow on assignment.
                dt.Columns.Add("QTY", typeof(int));
                dt.Columns.Add("Weight", typeof(decimal));
                dt.Columns.Add("Volume", typeof(decimal));
                dt.Columns.Add("Quantity", typeof(string));
                dt.Columns.Add("TotalQuantity", typeof(string));
                dt.Columns.Add("Size", typeof(string));
                dt.Columns.Add("STOCKNAME", typeof(string));
                dt.Columns.Add("PortName", typeof(string));
                dt.Columns.Add("ShippingMethodName", typeof(string));
                dt.Columns.Add("Manufacturer", typeof(string));
                dt.Columns.Add("SerialNumber", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));
                dt.Columns.Add("ClearanceWayName", typeof(string));
                dt.Columns.Add("WayBillRemarks", typeof(string));
                dt.Columns.Add("Picture", typeof(string));

                //总行数
                int dataCount = 1;
                //HAWBADJUSTQTY 总数量
                int totalQTY = 0;
                //合计体积
                decimal totalvolume = 0;
                //合计毛重
                decimal totalweight = 0;

                // With an empty collection no rows are added, and the template is saved with only
                // the title filled in.
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        // Prefers ExStorageDate and falls back to StorageDate, keeping the first
                        // 10 characters. If both are null the cell is empty. A non-null value
                        // shorter than 10 characters throws ArgumentOutOfRangeException and ends
                        // the export.
                        dr["StorageDate"] = containerSendModels.SendWayBillCollection[i].ExStorageDate != null ? containerSendModels.SendWayBillCollection[i].ExStorageDate.Substring(0, 10) : (containerSendModels.SendWayBillCollection[i].StorageDate != null ? containerSendModels.SendWayBillCollection[i].StorageDate.Substring(0, 10) : "");
                        dr["Marks"] = containerSendModels.SendWayBillCollection[i].Marks;
                        dr["Number"] = containerSendModels.SendWayBillCollection[i].Number;
                        //业务描述
                        dr["GoodsName"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        dr["Material"] = containerSendModels.SendWayBillCollection[i].Quality;
                        dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY;
                        // Zero or negative sums are written as 0.
                        dr["Weight"] = containerSendModels.SendWayBillCollection[i].Weight > 0 ? containerSendModels.SendWayBillCollection[i].Weight.ToString() : "0";
                        dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume > 0 ? containerSendModels.SendWayBillCollection[i].Volume.ToString() : "0";
                        // Quantity, TotalQuantity and Picture stay empty. The Picture cell is
                        // filled afterwards by the hyperlink and image loop, not with text.
                        dr["Quantity"] = "";
                        dr["TotalQuantity"] = "";
                        dr["Size"] = containerSendModels.SendWayBillCollection[i].Size;
                        dr["STOCKNAME"] = containerSendModels.SendWayBillCollection[i].StockName;
                        dr["PortName"] = containerSendModels.SendWayBillCollection[i].PortName;
                        dr["ShippingMethodName"] = containerSendModels.SendWayBillCollection[i].ShippingMethodName;
                        dr["Manufacturer"] = containerSendModels.SendWayBillCollection[i].Manufacturer;
                        dr["Picture"] = "";
                        dr["SerialNumber"] = containerSendModels.SendWayBillCollection[i].SerialNumber;
                        dr["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;
                        dr["ClearanceWayName"] = containerSendModels.SendWayBillCollection[i].ClearanceWayName;
                        dr["WayBillRemarks"] = containerSendModels.SendWayBillCollection[i].WayBillRemarks;
                        dt.Rows.Add(dr);
                    }
                }

                dataCount = containerSendModels.SendWayBillCollection.Count;

                //将DataTable导入到excel中
                worksheet.Cells.ImportDataTable(dt, false, "A4");

                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        // Rows were imported from A4, which is zero-based row 3, so entry i sits
                        // on row 3 + i. This must change together with the import cell.
                        int rowIndex = 1 + 2 + i;
                        int colIndex = dt.Columns.Count - 1;
                        //连接图片必要信息
                        if (!string.IsNullOrWhiteSpace(containerSendModels.SendWayBillCollection[i].Picture))
                        {
                            string pictureString = string.IsNullOrWhiteSpace(containerSendModels.SendWayBillCollection[i].Picture) ? "" : containerSendModels.SendWayBillCollection[i].Picture;
                            // 分割字符串成多个图片URL
                            string[] imageUrls = pictureString.Split(new char[] { '+' });
                            // j is the position in the '+'-joined list, counting the entries
                            // skipped below, so each kept image goes to column 19 + j. A skipped
                            // entry leaves its column empty: for "a.jpg+x+b.png" the images land
                            // in columns 19 and 21.
                            for (int j = 0; j < imageUrls.Length; j++)
                            {
                                string imageUrl = imageUrls[j].Trim();
                                if (string.IsNullOrEmpty(imageUrl))
                                    continue;

                                // 只添加小件图片（URL包含点号）
                                if (!string.IsNullOrEmpty(imageUrl) && !imageUrl.Contains("."))
                                    continue;
                                // Entries without a dot were skipped above. The last path segment
                                // serves both as the key passed to GetObject and as the temp file
                                // name. The placeholder names "undefined" and "null" are dropped.
                                var fileName = Path.GetFileName(imageUrl);
                                if ((fileName.IsNullOrWhiteSpace() || fileName == "undefined" || fileName == "null") || fileName == "")
                                    continue;
                                // 添加超链接
                                int hlIndex = worksheet.Hyperlinks.Add(rowIndex, colIndex + j, 1, 1, imageUrl);
                                Hyperlink hyperlink = worksheet.Hyperlinks[hlIndex];
                                hyperlink.ScreenTip = string.Format("提示：这是第{0}行，第{1}列", rowIndex, colIndex + j);
                                // The hyperlink is added before the download. If the download or
                                // compression fails, the cell still shows the URL as a clickable
                                // link.
                                hyperlink.TextToDisplay = imageUrl;

                                string fileExtension = Path.GetExtension(imageUrl);
                                string filePath = Path.Combine(Path.GetTempPath(), fileName);
                                // The thumbnail path swaps the extension for "_c.jpg", e.g.
                                // photo.png in the temp folder becomes photo_c.jpg. string.Replace
                                // acts on every occurrence of the extension text in the whole
                                // path.
                                string savePathConvert = string.IsNullOrEmpty(fileExtension) ? filePath + "_c.jpg" : filePath.Replace(fileExtension, "_c.jpg");
                                // Only a true result leads to compression and insertion. A false
                                // result leaves just the hyperlink.
                                bool isGetFileSucc = OSSHelper.GetObject(fileName, filePath);

                                //oss拉取文件成功后，生成缩略图
                                if (isGetFileSucc)
                                {
                                    try
                                    {
                                        CompressImage(filePath, savePathConvert, 90, 300, true);
                                        // The picture is anchored at the same cell as its
                                        // hyperlink. With Placement set to Move, it follows the
                                        // cell when rows or columns shift, without being resized.
                                        int index = worksheet.Pictures.Add(rowIndex, colIndex + j, savePathConvert);
                                        Aspose.Cells.Drawing.Picture picture = worksheet.Pictures[index];
                                        picture.Placement = Aspose.Cells.Drawing.PlacementType.Move;
                                        //设置单元格边界线的颜色
                                        picture.BorderLineColor = Color.White;
                                        //边界线的宽度
                                        picture.BorderWeight = 3;
                                        //图片距离左侧边框 厘米
                                        picture.LeftCM = 0.2;
                                        //图片距离顶部的边框 厘米
                                        picture.TopCM = 0.2;
                                        // The fixed 20 by 20 size keeps the image small inside the
                                        // row, whatever size the thumbnail has.
                                        picture.Height = 20;
                                        picture.Width = 20;
                                        //清理转化文件
                                        if (File.Exists(savePathConvert))
                                            fileoperate.DeleteFile(savePathConvert);
                                        // Blanking the cell removes the URL text set through
                                        // TextToDisplay, so only the picture shows. The hyperlink
                                        // entry stays on the cell.
                                        worksheet.Cells[rowIndex, colIndex + j].PutValue("");
                                    }
                                    catch (Exception imgeEx)
                                    {
                                        // An image error is logged and the loop moves on to the
                                        // next URL, so one bad picture does not stop the export.
                                        logger.Info($"导出图片出错：{StringUtils.JsonToString(imgeEx)}");
                                    }
                                }
                            }
                        }
                    }
                }

                int headerRowLength = 0;

                string filename = Path.GetFileName(ExportPath);
                string fileExtension1 = Path.GetExtension(ExportPath);
                // The saved path is ExportPath with its extension replaced by .xlsx, e.g.
                // out/list.xls becomes out/list.xlsx. ExportPath needs an extension, because
                // string.Replace throws ArgumentException on an empty search string.
                newFileUrl = ExportPath.Replace(fileExtension1, ".xlsx");

                // Workbook.Save picks the file format from the .xlsx extension.
                workbook.Save(newFileUrl);
            }
            catch (Exception ex)
            {
                // Every failure outside the image block reaches the caller, so no path is returned
                // when the export fails.
                throw ex;
            }
            return newFileUrl;
        }

        /// <summary>
        /// 摆放柜
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerSendModels"></param>
        /// <returns></returns>
        public static string PrintCountingCabinetList_LK(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            //拷贝出来的文件名称
            string newFileUrl = "";
            try
            {
                // Unlike the SSH list, entries are written one per waybill without merging by
                // Number, and the caller's collection is not changed.
                Workbook workbook = new Workbook(TemplatePath);
                // 获取第一个工作表  
                Worksheet worksheet = workbook.Worksheets[0];

                //创建DataTable
                DataTable dt = new DataTable();
                // Columns map to A through H starting at A2. QTY, Weight and Volume sit at indexes
                // 5, 6 and 7, which are the columns the totals are written to below.
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("ShippingMarksNumber", typeof(string));
                dt.Columns.Add("StorageDate", typeof(string));
                dt.Columns.Add("GoodsNatureName", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Weight", typeof(string));
                dt.Columns.Add("Volume", typeof(string));

                //总行数
                int dataCount = 1;
                //HAWBADJUSTQTY 总数量
                int totalQTY = 0;
                //合计体积
                decimal totalvolume = 0;
                //合计毛重
                decimal totalweight = 0;

                // An empty collection imports nothing, and the three totals are still written as 0
                // on zero-based row 2.
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        dr["Number"] = containerSendModels.SendWayBillCollection[i].Number;
                        dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        // StorageDate must be non-null and at least 10 characters long; otherwise
                        // the exception ends the export.
                        dr["StorageDate"] = containerSendModels.SendWayBillCollection[i].StorageDate.Substring(0, 10);
                        dr["GoodsNatureName"] = containerSendModels.SendWayBillCollection[i].GoodsNatureName;
                        dr["GoodsName"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY;
                        // A weight of zero or below leaves the cell empty, but the raw weight is
                        // still added to the total, so a negative weight lowers the sum.
                        dr["Weight"] = containerSendModels.SendWayBillCollection[i].Weight > 0 ? containerSendModels.SendWayBillCollection[i].Weight.ToString() : "";
                        dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume;
                        // A QTY, Volume or Weight that Convert cannot turn into a number throws
                        // and ends the export.
                        totalQTY += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        totalvolume += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        totalweight += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);
                        dt.Rows.Add(dr);
                    }
                }

                // dataCount is the number of imported rows and fixes the row that receives the
                // totals.
                dataCount = containerSendModels.SendWayBillCollection.Count;

                //将DataTable导入到excel中
                worksheet.Cells.ImportDataTable(dt, false, "A2");
                //将合计插入到Excel中
                worksheet.Cells[2 + dataCount, 5].PutValue(totalQTY);
                // Data occupies zero-based rows 1 to dataCount, and the totals go to row dataCount
                // + 2, leaving one row between. With 3 entries the data fills rows 1 to 3 (Excel 2
                // to 4) and QTY, weight and volume totals land on row 5 (Excel row 6).
                worksheet.Cells[2 + dataCount, 7].PutValue(totalvolume);
                worksheet.Cells[2 + dataCount, 6].PutValue(totalweight);

                string filename = Path.GetFileName(ExportPath);
                string fileExtension1 = Path.GetExtension(ExportPath);
                // Same .xlsx renaming as the other exports; ExportPath must have an extension.
                newFileUrl = ExportPath.Replace(fileExtension1, ".xlsx");

                workbook.Save(newFileUrl);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return newFileUrl;
        }

        /// <summary>
        /// 报关单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static string PrintCustomsDeclarationList_JC(UserSession userSession, string TemplatePath, string ExportPath, List<JCWayBillModel> wayBillModel)
        {
            //拷贝出来的文件名称
            string newFileUrl = "";
            try
            {
                // Each waybill contributes one row per entry in its wayBillDetailModel list.
                // Waybill fields such as Number, Address and CompanyName are repeated on each of
                // those rows.
                Workbook workbook = new Workbook(TemplatePath);

                Worksheet worksheet = workbook.Worksheets[0];

                DataTable dt = new DataTable();

                // The column order fixes the template positions. Of the 32 columns written from A,
                // Photo is index 28 (column AC), which is the colIndex used for the images below.
                dt.Columns.Add("RowNumber", typeof(string));
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("CustomerNumber", typeof(string));
                dt.Columns.Add("Phone", typeof(string));
                dt.Columns.Add("Consignees", typeof(string));
                dt.Columns.Add("Address", typeof(string));
                dt.Columns.Add("Tel", typeof(string));
                dt.Columns.Add("Postcode", typeof(string));
                dt.Columns.Add("HSCode", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("GoodsEnName", typeof(string));
                dt.Columns.Add("Pinpai", typeof(string));
                dt.Columns.Add("QTY_V", typeof(string));
                dt.Columns.Add("PCS", typeof(string));
                dt.Columns.Add("ActualDeclaredValue", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("UnitWeight", typeof(string));
                dt.Columns.Add("TotalAmount", typeof(string));
                dt.Columns.Add("ActualPayment", typeof(string));
                dt.Columns.Add("NetWeight", typeof(string));
                dt.Columns.Add("Weight", typeof(string));
                dt.Columns.Add("Length_V", typeof(string));
                // Rows write this column as "Width_V". DataRow lookup falls back to a
                // case-insensitive name match, so both names refer to this column.
                dt.Columns.Add("width_V", typeof(string));
                dt.Columns.Add("Height_V", typeof(string));
                dt.Columns.Add("Volume_V", typeof(string));
                dt.Columns.Add("Material", typeof(string));
                dt.Columns.Add("packing", typeof(string));
                dt.Columns.Add("Purpose", typeof(string));
                dt.Columns.Add("Photo", typeof(string));
                dt.Columns.Add("STOCKNAME", typeof(string));
                dt.Columns.Add("CompanyName", typeof(string));
                dt.Columns.Add("OrderOfLoading", typeof(string));

                //总行数
                int dataCount = 1;
                //HAWBADJUSTQTY 总数量
                int totalQTY = 0;
                //合计体积
                decimal totalvolume = 0;
                //合计毛重
                decimal totalweight = 0;
                //序号
                int htmid = 1;

                // With a null or empty list nothing is imported, and the template is saved
                // unchanged as .xlsx.
                if (wayBillModel != null && wayBillModel.Count > 0)
                {
                    for (int i = 0; i < wayBillModel.Count; i++)
                    {
                        foreach (var wayBillDetailModel in wayBillModel[i].wayBillDetailModel)
                        {
                            DataRow dr = dt.NewRow();
                            // htmid keeps counting across waybills, so RowNumber numbers detail
                            // rows 1, 2, 3 over the whole sheet, not per waybill.
                            dr["RowNumber"] = htmid;
                            dr["Number"] = wayBillModel[i].Number;
                            dr["CustomerNumber"] = wayBillModel[i].CustomerNumber;
                            dr["Phone"] = wayBillModel[i].Phone;
                            dr["Consignees"] = wayBillModel[i].Consignees;
                            dr["Address"] = wayBillModel[i].Address;
                            dr["Tel"] = wayBillModel[i].Tel;
                            dr["Postcode"] = wayBillModel[i].Postcode;
                            dr["GoodsName"] = wayBillModel[i].GoodsName;
                            dr["GoodsEnName"] = "";
                            dr["QTY_V"] = wayBillDetailModel.QTY_V;
                            dr["PCS"] = "";
                            dr["QTY"] = "";
                            dr["UnitWeight"] = wayBillModel[i].UnitWeight;
                            dr["TotalAmount"] = "";
                            // Null amounts and weights become 0, and other values are rounded to 3
                            // decimals. The result is stored as text because every column here is
                            // a string column.
                            dr["ActualDeclaredValue"] = wayBillDetailModel.ActualDeclaredValue != null ? Math.Round(Convert.ToDecimal(wayBillDetailModel.ActualDeclaredValue), 3) : 0;
                            dr["ActualPayment"] = wayBillDetailModel.ActualPayment != null ? Math.Round(Convert.ToDecimal(wayBillDetailModel.ActualPayment), 3) : 0;
                            dr["Weight"] = wayBillDetailModel.Weight != null ? Math.Round(Convert.ToDecimal(wayBillDetailModel.Weight), 3) : 0;
                            // Dimensions are divided by 100 and rounded to 2 decimals, e.g. a
                            // Length_V of 125 is written as 1.25.
                            dr["Length_V"] = wayBillDetailModel.Length_V != null ? Math.Round(Convert.ToDecimal(wayBillDetailModel.Length_V) / 100, 2) : 0;
                            dr["Width_V"] = wayBillDetailModel.Width_V != null ? Math.Round(Convert.ToDecimal(wayBillDetailModel.Width_V) / 100, 2) : 0;
                            dr["Height_V"] = wayBillDetailModel.Height_V != null ? Math.Round(Convert.ToDecimal(wayBillDetailModel.Height_V) / 100, 2) : 0;
                            dr["Volume_V"] = wayBillDetailModel.Volume_V != null ? Math.Round(Convert.ToDecimal(wayBillDetailModel.Volume_V), 3) : 0;
                            dr["STOCKNAME"] = wayBillModel[i].STOCKNAME;
                            dr["CompanyName"] = wayBillModel[i].CompanyName;
                            dt.Rows.Add(dr);
                            htmid += 1;
                        }
                    }

                    //将DataTable导入到excel中
                    worksheet.Cells.ImportDataTable(dt, false, "A2");

                    #region 导出图片方法
                    //加入图片
                    int dtId = 0;
                    // dtId counts detail rows in the same order as the import loop. After its
                    // increment it equals the zero-based sheet row of that detail, so the first
                    // detail is row 1 (Excel row 2). Both loops must keep the same order.
                    int colIndex = 28;

                    // guidWayBillId holds the WaybillId of the last placed photo, so a photo goes
                    // only on the first of consecutive detail rows sharing that id. Because it
                    // starts at 0, a photo whose WaybillId is 0 is never placed.
                    long? guidWayBillId = 0;

                    for (int i = 0; i < wayBillModel.Count; i++)
                    {
                        foreach (var wayBillDetailModel in wayBillModel[i].wayBillDetailModel)
                        {
                            dtId += 1;

                            // Takes the first photo whose WaybillId equals the waybill's Id. A
                            // waybill without one gets no hyperlink or picture.
                            WaybillPhotoModel wayBillPhotos = wayBillModel[i].waybillPhotoModel.Where(c => c.WaybillId == wayBillModel[i].Id).FirstOrDefault();
                            if (wayBillPhotos != null && wayBillPhotos.ImageUri != null && guidWayBillId != wayBillPhotos.WaybillId)
                            {
                                guidWayBillId = wayBillPhotos.WaybillId;

                                DataRow dr = dt.NewRow();

                                #region 写sheet操作
                                //添加超链接
                                string sqlurl = wayBillPhotos.ImageUri;
                                // The key passed to GetObject is the text after the last '/' of
                                // ImageUri.
                                string filenameP = sqlurl.Split('/')[sqlurl.Split('/').Length - 1];

                                int hlIndex = worksheet.Hyperlinks.Add(dtId, colIndex, 1, 1, sqlurl);
                                Hyperlink hyperlink = worksheet.Hyperlinks[hlIndex];
                                hyperlink.ScreenTip = string.Format("提示：这是第{0}行，第5列", dtId);
                                hyperlink.TextToDisplay = "";

                                string filename = Path.GetFileName(ExportPath);
                                string fileExtension = Path.GetExtension(ExportPath);
                                // Both image paths sit next to the export file: for d/decl.xls the
                                // download goes to d/decl_s.jpg and the thumbnail to d/decl.jpg.
                                // The same two paths are used for every waybill.
                                string savePathConvert = ExportPath.Replace(fileExtension, "_s.jpg");
                                string savePath = ExportPath.Replace(fileExtension, ".jpg");
                                //oss拉取文件
                                var isGetFileSucc = OSSHelper.GetObject(filenameP, savePathConvert);
                                // The URL becomes the link text. It stays visible only when the
                                // picture is not inserted, because a successful insert blanks the
                                // cell.
                                hyperlink.TextToDisplay = sqlurl;

                                //oss拉取文件成功后，生成缩略图
                                if (isGetFileSucc)
                                {
                                    try
                                    {
                                        CompressImage(savePathConvert, savePath, 90, 300, true);
                                        // The picture is anchored on the detail row's Photo cell
                                        // and sized to 100 by 100 below. It moves with the cell
                                        // but is not resized.
                                        int index = worksheet.Pictures.Add(dtId, colIndex, savePath);
                                        Aspose.Cells.Drawing.Picture picture = worksheet.Pictures[index];
                                        picture.Placement = Aspose.Cells.Drawing.PlacementType.Move;
                                        //设置单元格边界线的颜色
                                        picture.BorderLineColor = Color.White;
                                        //边界线的宽度
                                        picture.BorderWeight = 3;
                                        //图片距离左侧边框 厘米
                                        picture.LeftCM = 0.2;
                                        //图片距离顶部的边框 厘米
                                        picture.TopCM = 0.2;
                                        picture.Height = 100;
                                        picture.Width = 100;
                                        //清理转化文件
                                        if (File.Exists(savePath))
                                        {
                                            fileoperate.DeleteFile(savePath);
                                        }
                                        worksheet.Cells[dtId, colIndex].PutValue("");
                                    }
                                    catch (Exception imgeEx)
                                    {
                                        // A picture error is logged and the loop continues with
                                        // the next detail row.
                                        logger.Info($"完成导出图片{StringUtils.JsonToString(imgeEx)}");
                                    }
                                }
                                #endregion
                            }
                        }
                    }

                    #endregion
                }

                string filename1 = Path.GetFileName(ExportPath);
                string fileExtension1 = Path.GetExtension(ExportPath);
                // The output path is ExportPath with its extension changed to .xlsx; ExportPath
                // must have an extension.
                newFileUrl = ExportPath.Replace(fileExtension1, ".xlsx");

                workbook.Save(newFileUrl);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return newFileUrl;
        }

        /// <summary>
        /// 报关单证明
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static string PrintInvoiceList_JC(UserSession userSession, string TemplatePath, string ExportPath, List<JCWayBillModel> wayBillModel)
        {
            //拷贝出来的文件名称
            string newFileUrl = "";
            try
            {
                // Produces one worksheet per waybill from the template's first sheet. Each sheet
                // holds that waybill's recipient block and its detail rows, and is named after the
                // waybill's Number.
                Workbook workbook = new Workbook(TemplatePath);

                if (wayBillModel != null && wayBillModel.Count > 0)
                {
                    // Appends Count - 1 copies of sheet 0 before any data is written, so every
                    // copy starts as the blank template. With 3 waybills, two copies are added.
                    // Sheet i matches waybill i only when the template itself has a single sheet,
                    // since copies go after the existing sheets.
                    for (int i = 0; i < wayBillModel.Count - 1; i++)
                    {
                        int n = workbook.Worksheets.AddCopy(0);
                    }
                }

                if (wayBillModel != null && wayBillModel.Count > 0)
                {
                    for (int i = 0; i < wayBillModel.Count; i++)
                    {
                        //工作表
                        Worksheet worksheet = workbook.Worksheets[i];
                        //工作表起名
                        workbook.Worksheets[i].Name = wayBillModel[i].Number;

                        // Recipient details go into fixed template cells in zero-based column 7
                        // (column H): company in Excel row 7, address in row 8, consignee in row
                        // 10 and phone in row 11.
                        DataTable dt = new DataTable();
                        // Columns A to L are written from A15. QTY_V is index 8 (column I), the
                        // column that receives the total below. Material1 is never set, so its
                        // cells stay empty.
                        dt.Columns.Add("Xinghao", typeof(string));
                        dt.Columns.Add("GoodsEnName", typeof(string));
                        dt.Columns.Add("GoodsName", typeof(string));
                        dt.Columns.Add("Material", typeof(string));
                        dt.Columns.Add("Material1", typeof(string));
                        dt.Columns.Add("Use", typeof(string));
                        dt.Columns.Add("Picuture", typeof(string));
                        dt.Columns.Add("HSCode", typeof(string));
                        dt.Columns.Add("QTY_V", typeof(string));
                        dt.Columns.Add("UnitPrice", typeof(string));
                        dt.Columns.Add("TotalAmount", typeof(string));
                        dt.Columns.Add("Remarks", typeof(string));

                        //客户公司名称
                        worksheet.Cells[6, 7].PutValue(wayBillModel[i].CompanyName);
                        //收件人地址
                        worksheet.Cells[7, 7].PutValue(wayBillModel[i].Address);

                        //收件人
                        worksheet.Cells[9, 7].PutValue(wayBillModel[i].Consignees);
                        //收件人电话
                        worksheet.Cells[10, 7].PutValue(wayBillModel[i].Tel);

                        //QTY_V 总数量
                        int totalQTY = 0;
                        foreach (var detail in wayBillModel[i].wayBillDetailModel)
                        {
                            DataRow dr = dt.NewRow();
                            dr["Xinghao"] = "";
                            dr["GoodsEnName"] = "";
                            dr["GoodsName"] = wayBillModel[i].GoodsName;
                            dr["Material"] = "";
                            dr["Use"] = "";
                            dr["Picuture"] = "";
                            dr["HSCode"] = "";
                            dr["QTY_V"] = detail.QTY_V;
                            dr["UnitPrice"] = "";
                            dr["TotalAmount"] = "";
                            dr["Remarks"] = detail.Remarks;
                            dt.Rows.Add(dr);
                            // A null QTY_V counts as 0. Any other value must convert to an int, or
                            // the export stops.
                            totalQTY += detail.QTY_V != null ? Convert.ToInt32(detail.QTY_V) : 0;
                        }
                        // Detail rows fill zero-based rows 14 onwards. The A15 here and the 15 + m
                        // below must change together.
                        worksheet.Cells.ImportDataTable(dt, false, "A15");

                        // With m detail rows occupying rows 14 to 13 + m, the total goes to row 15
                        // + m, leaving one row free. For 2 details the total lands on zero-based
                        // row 17 (Excel row 18) in column I.
                        int m = wayBillModel[i].wayBillDetailModel.Count;
                        //总数量
                        worksheet.Cells[15 + m, 8].PutValue(totalQTY);
                    }
                }
                string filename = Path.GetFileName(ExportPath);
                string fileExtension = Path.GetExtension(ExportPath);
                // Same .xlsx renaming as the other exports; ExportPath must have an extension.
                newFileUrl = ExportPath.Replace(fileExtension, ".xlsx");

                workbook.Save(newFileUrl);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return newFileUrl;
        }
    }
}
