/*
 * Fills Excel templates with Aspose.Cells to produce container loading lists and a stock-out list,
 * and provides an image compression helper used for embedded pictures. Every Print method opens
 * the template at TemplatePath and takes its first worksheet. It then builds a DataTable whose
 * column order decides the sheet column layout, imports it at a fixed anchor cell, and writes
 * totals at rows computed from the item count. Each one saves the workbook next to ExportPath with
 * the extension changed to .xlsx and returns that path. Two of them download images through
 * OSSHelper, shrink them with CompressImage and embed them, while userSession.LoginCompany selects
 * columns and header cells in two others. Exceptions are rethrown to the caller, except failures
 * while embedding a picture, which are logged and skipped.
 */
using Aspose.Words;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.DAL.JYWMS;
using MIROVIA.Services.LY.DAL.ToolClass;
using Aspose.Cells;
using Newtonsoft.Json;
using MIROVIA.Services.LY.Library;
using System.Drawing;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {

        /// <summary>
        ///  打印装柜单
        /// </summary>
        public static string PrintCabinetList_XC(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            // Builds a loading list from containerSendModels: header cells, one sheet row per
            // waybill and a totals row right under the last one. Any exception, including a
            // failure to open the template, is rethrown.
            string savePath = "";
            try
            {
                Workbook wk = new Workbook(TemplatePath);  //打开Excel模板

                Worksheet ws = wk.Worksheets[0]; //获取第一个sheet1
                // Row 0 is the template header; zero-based columns 2, 6 and 9 are cells C1, G1 and
                // J1. The first cell joins ExternalNO and TitleNO with a slash.
                ws.Cells[0, 2].PutValue(containerSendModels.ExternalNO + "/" + containerSendModels.TitleNO);
                ws.Cells[0, 6].PutValue(containerSendModels.LoadingDate);
                ws.Cells[0, 9].PutValue(containerSendModels.InsideNO);

                //创建DataTable
                DataTable dt = new DataTable();
                // ImportDataTable writes columns by position, so the order of these Add calls
                // decides where each field lands; QTY, Weight and Volume must stay at indexes 2, 3
                // and 4 to sit under the totals written after the import.
                dt.Columns.Add("No", typeof(string));                 //序号
                dt.Columns.Add("ShippingMarksNumber", typeof(string)); //唛头编码
                dt.Columns.Add("QTY", typeof(string));                 //箱数
                dt.Columns.Add("Weight", typeof(string));              //重量
                dt.Columns.Add("Volume", typeof(string));              //体积
                dt.Columns.Add("Freight", typeof(string));             //运输费
                dt.Columns.Add("Tax", typeof(string));                 //税收
                dt.Columns.Add("CustomsClearanceFee", typeof(string));  //报关费
                dt.Columns.Add("CustomerName", typeof(string));        //客户名称
                dt.Columns.Add("Address", typeof(string));             //地址
                dt.Columns.Add("Postcode", typeof(string));            //邮编
                dt.Columns.Add("Tel", typeof(string));                 //电话
                dt.Columns.Add("UEN", typeof(string));                 //单证号码
                dt.Columns.Add("Consignees", typeof(string));          //收货人
                dt.Columns.Add("Remarks", typeof(string));             //备注
                //给DataTable填充数据
                int No = 1;
                int TotalQTY = 0;
                decimal TotalVolume = 0;
                decimal TotalWeight = 0;
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        // The column is declared as "No"; DataTable name lookup falls back to a
                        // case-insensitive match, so "NO" resolves to it. The sequence starts at 1
                        // because No is 1 here.
                        dr["NO"] = i + No;
                        dr["CustomerName"] = containerSendModels.SendWayBillCollection[i].CustomerName;
                        dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY;                //箱数
                        dr["Weight"] = containerSendModels.SendWayBillCollection[i].Weight;          //重量
                        dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume;          //体积
                        dr["Freight"] = containerSendModels.SendWayBillCollection[i].Freight;        //运输费
                        dr["Tax"] = containerSendModels.SendWayBillCollection[i].Tax;                //税收
                        dr["CustomsClearanceFee"] = containerSendModels.SendWayBillCollection[i].CustomsClearanceFee;        //报关费
                        dr["Address"] = containerSendModels.SendWayBillCollection[i].Address;           //地址
                        dr["Postcode"] = containerSendModels.SendWayBillCollection[i].Postcode;         //邮编
                        dr["Tel"] = containerSendModels.SendWayBillCollection[i].Tel;                   //电话
                        // The document number is the waybill's InsideNO plus the 1-based sequence,
                        // e.g. InsideNO "C12" on the third row gives "C12-3".
                        dr["UEN"] = containerSendModels.SendWayBillCollection[i].InsideNO + "-" + (i + No).ToString();  //单证号码
                        dr["Consignees"] = containerSendModels.SendWayBillCollection[i].Consignees;     //收货人
                        dr["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;           //备注

                        // Totals are summed from the waybill values themselves, not from the
                        // strings stored in the row.
                        TotalQTY = TotalQTY + Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        TotalVolume = TotalVolume + Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        TotalWeight = TotalWeight + Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);
                        dt.Rows.Add(dr);
                    }
                }
                // No is reused as the row count. Data starts at A4, zero-based row 3, so 5
                // waybills fill rows 3 to 7 and the totals go to row 3 + 5 = 8; with no waybills,
                // zero totals land on row 3.
                No = containerSendModels.SendWayBillCollection.Count;
                ws.Cells.ImportDataTable(dt, false, "A4");  //导入DataTable: isFieldNameShown 设置为false ，表示不导入表格字段名  "A4"从工作簿A4行开始导入
                ws.Cells[3 + No, 2].PutValue(TotalQTY);   //将总箱数插入Excel报表的指定位置
                ws.Cells[3 + No, 3].PutValue(TotalWeight);     //将重量插入Excel报表的指定位置
                ws.Cells[3 + No, 4].PutValue(TotalVolume);    //将体积插入Excel报表的指定位置
                string name = Path.GetFileName(ExportPath);
                string ext = Path.GetExtension(ExportPath);
                // String.Replace swaps every occurrence of the extension text in the path, e.g.
                // "list.xls" becomes "list.xlsx"; this .xlsx path, not ExportPath, is what gets
                // returned.
                savePath = ExportPath.Replace(ext, ".xlsx");
                wk.Save(savePath);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return savePath;
        }

        public static string PrintCabinetList_HS(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerWaybillVolumeInfo> containerWaybillVolume)
        {
            // Builds a goods-detail loading list with embedded product pictures from a flat list
            // of records. The header reads the first record, so the list must hold at least one
            // item; an empty list makes index 0 throw before anything is written.
            string savePath = "";
            try
            {
                Workbook wk = new Workbook(TemplatePath);  //打开Excel模板
                Worksheet ws = wk.Worksheets[0]; //获取第一个sheet1

                // Loading date and both container numbers come from the first record only; values
                // on later records are not compared.
                ws.Cells[0, 0].PutValue("DATE装柜日期：" + containerWaybillVolume[0].LoadingDate + "  柜号： " + containerWaybillVolume[0].ExternalNO + "  内部柜号： " + containerWaybillVolume[0].InsideNO);

                //创建DataTable
                DataTable dt = new DataTable();
                // Picture must stay at index 15 (column P), because the picture loop after the
                // import reads each image path back from that sheet column.
                dt.Columns.Add("Number", typeof(string));    //货号
                dt.Columns.Add("CustomerNumber", typeof(string));    //客户编号
                dt.Columns.Add("GoodsName", typeof(string)); //品名（中文）
                dt.Columns.Add("GoodsEnName", typeof(string)); //品名（摘要  英文）
                dt.Columns.Add("PCS", typeof(int));                  //数量
                dt.Columns.Add("Length", typeof(decimal));       //长
                dt.Columns.Add("Width", typeof(decimal));        //闁
                dt.Columns.Add("Height", typeof(decimal));       //高
                dt.Columns.Add("Volume_U", typeof(decimal));    //体积
                dt.Columns.Add("UnitPrice", typeof(decimal));   //单价
                dt.Columns.Add("Amount", typeof(decimal));      //金额
                dt.Columns.Add("QTY", typeof(int));             //箱数
                dt.Columns.Add("Volume", typeof(decimal));      //体积（总）
                dt.Columns.Add("StorageDate", typeof(DateTime));              //入库时间
                dt.Columns.Add("Weight", typeof(decimal));      //重量
                dt.Columns.Add("Picture", typeof(string));      //图片路径
                dt.Columns.Add("Remarks", typeof(string));      //备注

                //给DataTable填充数据
                int No = 1;
                int TotalQTY = 0;
                decimal TotalVolume = 0;
                decimal TotalWeight = 0;
                if (containerWaybillVolume.Count > 0)
                {
                    for (int i = 0; i < containerWaybillVolume.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        dr["Number"] = containerWaybillVolume[i].WayBillId;
                        dr["CustomerNumber"] = containerWaybillVolume[i].Marks;
                        dr["GoodsName"] = containerWaybillVolume[i].GoodsName;
                        dr["GoodsEnName"] = containerWaybillVolume[i].GoodsEnName;
                        dr["StorageDate"] = containerWaybillVolume[i].StorageDate;
                        dr["GoodsName"] = containerWaybillVolume[i].GoodsName;

                        // A missing PCS counts as 1, while missing sizes, price, volume and weight
                        // become 0.
                        dr["PCS"] = containerWaybillVolume[i].PCS != null ? Convert.ToInt32(containerWaybillVolume[i].PCS) : 1;                //(件数)
                        // Length, Width and Height are divided by 100 before their product is
                        // taken, e.g. 50, 40 and 30 give 0.5 × 0.4 × 0.3 = 0.06 in Volume_U,
                        // rounded to three places.
                        dr["Length"] = containerWaybillVolume[i].Length != null ? Convert.ToDecimal(containerWaybillVolume[i].Length) / 100 : 0;
                        dr["Width"] = containerWaybillVolume[i].Width != null ? Convert.ToDecimal(containerWaybillVolume[i].Width) / 100 : 0;
                        dr["Height"] = containerWaybillVolume[i].Height != null ? Convert.ToDecimal(containerWaybillVolume[i].Height) / 100 : 0;
                        dr["Volume_U"] = Math.Round(Convert.ToDecimal(dr["Length"]) * Convert.ToDecimal(dr["Width"]) * Convert.ToDecimal(dr["Height"]), 3);            //(体积 - = 长 * 闁 * 高)
                        dr["UnitPrice"] = containerWaybillVolume[i].UnitPrice != null ? Convert.ToDecimal(containerWaybillVolume[i].UnitPrice) : 0;
                        dr["Amount"] = 0;//(金额 - = 体积 * 单价)
                        dr["Volume"] = containerWaybillVolume[i].Volume != null ? Convert.ToDecimal(containerWaybillVolume[i].Volume) : 0;          //(体积(总))
                        dr["Weight"] = containerWaybillVolume[i].Weight != null ? Convert.ToDecimal(containerWaybillVolume[i].Weight) : 0;            //(重量)
                        // Convert.ToInt32 turns a null value into 0, so a missing QTY yields 0
                        // here and in the total.
                        dr["QTY"] = Convert.ToInt32(containerWaybillVolume[i].QTY);     //箱数
                        dr["Picture"] = containerWaybillVolume[i].Picture;      //图片路径
                        dr["Remarks"] = containerWaybillVolume[i].Remarks;      //备注
                        // Totals use each record's raw Volume and Weight; Volume_U does not enter
                        // any total.
                        TotalQTY = TotalQTY + Convert.ToInt32(containerWaybillVolume[i].QTY);     //箱数
                        TotalVolume = TotalVolume + Convert.ToDecimal(containerWaybillVolume[i].Volume);    //体积
                        TotalWeight = TotalWeight + Convert.ToDecimal(containerWaybillVolume[i].Weight);    //重量

                        dt.Rows.Add(dr);
                    }
                }
                // With data from A4 (row 3), the last data row is 2 + No and totals go to row 5 +
                // No, e.g. 4 records fill rows 3 to 6 and totals land on row 9, leaving two
                // template rows between. Zero-based columns 4, 12 and 14 are E, M and O.
                No = containerWaybillVolume.Count;
                ws.Cells.ImportDataTable(dt, false, "A4");  //导入DataTable: isFieldNameShown 设置为false ，表示不导入表格字段名  "A4"从工作簿A4行开始导入
                ws.Cells[5 + No, 4].PutValue(TotalQTY);   //将总箱数插入Excel报表的指定位置
                ws.Cells[5 + No, 12].PutValue(TotalVolume);  //将体积插入Excel报表的指定位置
                ws.Cells[5 + No, 14].PutValue(TotalWeight);     //将重量插入Excel报表的指定位置
                              
                logger.Info("开始导出图片" + DateTime.Now.ToString());
                // Walks exactly the rows the import filled, row 3 up to row Count + 2, reading
                // each Picture path back from column 15.
                for (int i = 3; i < containerWaybillVolume.Count + 3; i++)
                {  
                    if (ws.Cells[i, 15].Value != null && !string.IsNullOrWhiteSpace(ws.Cells[i, 15].Value.ToString()))
                    {
                        //当有图片地址时，也就是不为空时，执行下面的代码
                        string[] fileNames = ws.Cells[i, 15].Value.ToString().Split('/');
                        string fileUrl = "http://oss.storage.example/" + fileNames[fileNames.Length - 1];
                        // The hyperlink covers one cell; the ScreenTip shows the zero-based row
                        // index i, so the first data row reads as 3.
                        int hindex = ws.Hyperlinks.Add(i, 15, 1, 1, fileUrl);
                        Hyperlink hyperlink = ws.Hyperlinks[hindex];
                        hyperlink.ScreenTip = string.Format("提示：这是第{0}行", i);
                        hyperlink.TextToDisplay = "";
                        string name = Path.GetFileName(ExportPath);
                        string ext = Path.GetExtension(ExportPath);
                        // Every row uses the same two temporary paths derived from ExportPath,
                        // "_s.jpg" for the download and ".jpg" for the compressed copy; the
                        // compressed file is deleted right after it is embedded. savePath is
                        // borrowed for the image here and reset after the loop.
                        string destfileUrl = ExportPath.Replace(ext, "_s.jpg");
                        savePath = ExportPath.Replace(ext, ".jpg");
                        // When GetObject returns false no picture is added; the cell keeps its
                        // path text and only the hyperlink is set.
                        bool b = OSSHelper.GetObject(fileNames[fileNames.Length - 1], destfileUrl);
                        // The display text becomes the full URL whether or not the download
                        // succeeded.
                        hyperlink.TextToDisplay = fileUrl;
                        if (b)
                        {
                            try
                            {
                                // Shrinks the image toward at most 300 KB starting at quality 90;
                                // files already below that are copied unchanged.
                                CompressImage(destfileUrl, savePath, 90, 300, true);
                                int picidx = ws.Pictures.Add(i, 15, savePath);
                                //打开刚刚插入图片   
                                Aspose.Cells.Drawing.Picture pic2 = ws.Pictures[picidx];
                                // MoveAndSize makes the 60 × 60 picture move and resize with its
                                // cell when rows or columns change.
                                pic2.Placement = Aspose.Cells.Drawing.PlacementType.MoveAndSize;
                                //设置边框    
                                pic2.BorderLineColor = Color.White;
                                pic2.BorderWeight = 3;
                                //设置图片的位置    
                                pic2.LeftCM = 0.2;    //横坐标的位置    
                                pic2.TopCM = 0.2;    //纵坐标的位置  
                                //设置图片的高度和宽度  
                                pic2.Height = 60;    //高度  
                                pic2.Width = 60;    //宽度  
                                if (System.IO.File.Exists(savePath)) //判断是否存在文件(文件的路径及文件名称)
                                {
                                    fileoperate.DeleteFile(savePath);
                                }
                                // Clears the path text from the cell once the picture sits on it.
                                ws.Cells[i, 15].PutValue("");
                            }
                            catch (Exception ex)
                            {
                                // A failure while compressing or embedding is logged and the loop
                                // goes on to the next row, so one bad image does not stop the
                                // export.
                                logger.Info("完成导出图片" + StringUtils.JsonToString(ex));
                            }
                        }
                    }
                }
                logger.Info("完成导出图片" + DateTime.Now.ToString());
                string name2 = Path.GetFileName(ExportPath);
                string ext2 = Path.GetExtension(ExportPath);
                // savePath is set back to the workbook path here, since the loop may have left it
                // pointing at an image.
                savePath = ExportPath.Replace(ext2, ".xlsx");
                logger.Info("开始开始保存EXcel" + DateTime.Now.ToString());
                wk.Save(savePath);
                logger.Info("开始开始保存EXcel结束" + DateTime.Now.ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return savePath;
        }


        /// <summary>
        ///  打印装柜单
        /// </summary>
        public static string PrintCabinetList_YC(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels, bool IsPrintExpress)
        {
            // Builds a loading list whose columns and header cells depend on
            // userSession.LoginCompany, ending with a summary row that holds the container remarks
            // and the totals. userSession is read without a null check, so it must not be null.
            string savePath = "";
            try
            {
                Workbook wk = new Workbook(TemplatePath);  //打开Excel模板
                Worksheet ws = wk.Worksheets[0]; //获取第一个sheet1
                // One company gets header cells C1, F1 and I1, all others C1, E1 and H1; the same
                // company check adds the CustomerName column to the table.
                if (userSession.LoginCompany == "顺意达")
                {
                    ws.Cells[0, 2].PutValue(containerSendModels.ExternalNO + "/" + containerSendModels.TitleNO);
                    ws.Cells[0, 5].PutValue(containerSendModels.LoadingDate);
                    ws.Cells[0, 8].PutValue(containerSendModels.InsideNO);
                }
                else
                {
                    ws.Cells[0, 2].PutValue(containerSendModels.ExternalNO + "/" + containerSendModels.TitleNO);
                    ws.Cells[0, 4].PutValue(containerSendModels.LoadingDate);
                    ws.Cells[0, 7].PutValue(containerSendModels.InsideNO);
                }

                //创建DataTable
                DataTable dt = new DataTable();
                dt.Columns.Add("No", typeof(string));                 //序号
                dt.Columns.Add("id", typeof(string));                 //单号
                // The optional CustomerName column shifts every later column one place right in
                // the sheet, so the template has to match the company.
                if (userSession.LoginCompany == "顺意达")
                {
                    dt.Columns.Add("CustomerName", typeof(string));        //客户名称
                }
                dt.Columns.Add("ShippingMarksNumber", typeof(string)); //唛头编码
                dt.Columns.Add("GoodsName", typeof(string));        //货物名称
                dt.Columns.Add("QTY", typeof(int));                 //箱数                
                // Swapping these two Adds swaps the Volume and Weight sheet columns; rows fill
                // them by name, so the data follows either order.
                if (userSession.LoginCompany == "菲立扬")
                {
                    dt.Columns.Add("Weight", typeof(decimal));              //重量
                    dt.Columns.Add("Volume", typeof(decimal));              //体积
                }
                else
                {
                    dt.Columns.Add("Volume", typeof(decimal));              //体积
                    dt.Columns.Add("Weight", typeof(decimal));              //重量
                }
                dt.Columns.Add("ExpressNo", typeof(string));           //快递单号
                dt.Columns.Add("Remarks", typeof(string));             //备注
                dt.Columns.Add("StorageDate", typeof(DateTime));       //入库日期
                dt.Columns.Add("Size", typeof(string));      //尺寸     
                //给DataTable填充数据
                int No = 1;
                int TotalQTY = 0;
                decimal TotalVolume = 0;
                decimal TotalWeight = 0;

                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        // "NO" resolves to the "No" column through DataTable's case-insensitive
                        // name lookup.
                        dr["NO"] = i + No;
                        dr["id"] = containerSendModels.SendWayBillCollection[i].Number;

                        if (userSession.LoginCompany == "顺意达")
                        {
                            // Written only under the same check that created the column; writing a
                            // column that does not exist would throw.
                            dr["CustomerName"] = containerSendModels.SendWayBillCollection[i].CustomerName;
                        }
                        dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        // Keeps the first ten characters, the date part of a date-time string; the
                        // text is converted to the DateTime column type on assignment, so
                        // StorageDate must be at least ten characters long and parse as a date.
                        dr["StorageDate"] = containerSendModels.SendWayBillCollection[i].StorageDate.Substring(0, 10);
                        dr["GoodsName"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        // Missing QTY, Volume and Weight become 0 in the row.
                        dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY.HasValue ? Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY) : 0;                //箱数
                        dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume.HasValue ? Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume) : 0;          //体积
                        dr["Weight"] = containerSendModels.SendWayBillCollection[i].Weight.HasValue ? Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight) : 0;          //重量
                        dr["ExpressNo"] = containerSendModels.SendWayBillCollection[i].ExpressNo;     //快递单号
                        dr["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;           //备注
                        dr["Size"] = containerSendModels.SendWayBillCollection[i].Size;  

                        var serialnumber = containerSendModels.SendWayBillCollection[i].SerialNumber.ToString().Split('.')[0];        //流水号
                        serialnumber = serialnumber.Length < 2 ? "0" + serialnumber : serialnumber;

                        // Convert.ToInt32 and Convert.ToDecimal give 0 for a null value, so
                        // missing figures add nothing to the totals.
                        TotalQTY = TotalQTY + Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        TotalVolume = TotalVolume + Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        TotalWeight = TotalWeight + Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);
                        dt.Rows.Add(dr);
                    }
                }
                // Logs the table as JSON before the summary row is appended.
                logger.Info(StringUtils.JsonToString(dt));
                No = containerSendModels.SendWayBillCollection.Count;
                // The summary row goes into the table itself, so it is imported with the data
                // directly under the last waybill.
                DataRow dr1 = dt.NewRow();
                // The NO cell takes a label plus the container's Remarks; QTY, Volume and Weight
                // take the totals, and the other cells stay empty.
                dr1["NO"] = "备注：" + containerSendModels.Remarks;
                dr1["QTY"] = TotalQTY;
                dr1["Volume"] = TotalVolume;
                dr1["Weight"] = TotalWeight;
                dt.Rows.Add(dr1);
                ws.Cells.ImportDataTable(dt, false, "A4");  //导入DataTable: isFieldNameShown 设置为false ，表示不导入表格字段名  "A4"从工作簿A4行开始导入
                // With data from A4 (row 3), the summary row sits at row 3 + No, e.g. 5 waybills
                // put it on row 8; the merge spans that row across four columns, A to D, so the
                // remark text has room.
                ws.Cells.Merge(3 + No, 0, 1, 4);
                string name = Path.GetFileName(ExportPath);
                string ext = Path.GetExtension(ExportPath);
                savePath = ExportPath.Replace(ext, ".xlsx");
                wk.Save(savePath);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return savePath;
        }
        /// <summary>
        ///  打印装柜单
        /// </summary>
        public static string PrintCabinetList_DY(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels, bool IsPrintExpress)
        {
            // Builds a list with totals under the data and a row of signature photos below the
            // totals; unlike the other loading lists it writes no header cells.
            string savePath = "";
            try
            {
                Workbook wk = new Workbook(TemplatePath);  //打开Excel模板

                Worksheet ws = wk.Worksheets[0]; //获取第一个sheet1

                //创建DataTable
                DataTable dt = new DataTable();
                // Ten columns imported from A2; QTY at index 3 and Volume at index 5 line up with
                // the totals written after the import.
                dt.Columns.Add("CustNumer", typeof(string));                 //客户单号
                dt.Columns.Add("ShippingMarksNumber", typeof(string)); //客户单号2
                dt.Columns.Add("QTY_V", typeof(string));               //総数量
                dt.Columns.Add("QTY", typeof(string));                 //箱数
                dt.Columns.Add("GoodsName", typeof(string));           //品名
                dt.Columns.Add("Volume", typeof(decimal));             //体积
                dt.Columns.Add("Remarks1", typeof(string));            //備考1
                dt.Columns.Add("Remarks2", typeof(string));            //備考2
                dt.Columns.Add("Remarks3", typeof(string));            //備考3
                dt.Columns.Add("Remarks", typeof(string));             //備考
                //给DataTable填充数据
                int No = 1;
                int TotalQTY = 0;
                decimal TotalVolume = 0;
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow dr = dt.NewRow();
                        dr["CustNumer"] = containerSendModels.SendWayBillCollection[i].CustNumer;
                        dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        dr["QTY_V"] = containerSendModels.SendWayBillCollection[i].QTY_V;                //総数量
                        dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY;                //箱数
                        dr["GoodsName"] = containerSendModels.SendWayBillCollection[i].GoodsName;    //品名
                        // Volume is rounded to three places in the row, but the total adds the
                        // unrounded value, e.g. 0.12345 shows as 0.123 yet adds 0.12345.
                        dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume == null ? 0 : Math.Round(Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume), 3);          //体积
                        // The three extra remark columns are always blank.
                        dr["Remarks1"] ="";
                        dr["Remarks2"] ="";
                        dr["Remarks3"] ="";
                        dr["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;           //备注

                        TotalQTY = TotalQTY + Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        TotalVolume = TotalVolume + Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        dt.Rows.Add(dr);
                    }
                }

                No = containerSendModels.SendWayBillCollection.Count;
                // Data fills rows 1 to No and totals go to row 2 + No, e.g. 5 waybills fill rows 1
                // to 5 and totals land on row 7, leaving row 6 to the template.
                ws.Cells.ImportDataTable(dt, false, "A2");  //导入DataTable: isFieldNameShown 设置为false ，表示不导入表格字段名  "A2"从工作簿A2行开始导入
                ws.Cells[2 + No, 3].PutValue(TotalQTY);   //将总箱数插入Excel报表的指定位置
                ws.Cells[2 + No, 5].PutValue(TotalVolume);    //将体积插入Excel报表的指定位置
                // Photos start one row below the totals in column A and move right, one column per
                // photo.
                int SignFor_row = 3 + No;
                int SignFor_col = 0;
                //打印签字图片
                foreach (var signfor in containerSendModels.PhotoCollection)
                {
                    DataRow dr = dt.NewRow();
                    if (signfor.Imageuri != null)
                    {
                        // The full Imageuri is the hyperlink target, and its last '/' segment is
                        // the object key for the download.
                        string fileUrl = signfor.Imageuri;
                        string fileName = signfor.Imageuri.Split('/')[signfor.Imageuri.Split('/').Length - 1];
                        int hindex = ws.Hyperlinks.Add(SignFor_row, SignFor_col, 1, 1, fileUrl);
                        Hyperlink hyperlink = ws.Hyperlinks[hindex];
                        // The tip shows the zero-based row index.
                        hyperlink.ScreenTip = string.Format("提示：这是第{0}行，第24列", SignFor_row);
                        hyperlink.TextToDisplay = "";
                        string name = Path.GetFileName(ExportPath);
                        string ext = Path.GetExtension(ExportPath);
                        // Every photo shares the same "_s.jpg" download path and ".jpg" compressed
                        // path; savePath1 keeps savePath free for the workbook path set after the
                        // loop.
                        string destfileUrl = ExportPath.Replace(ext, "_s.jpg");
                        string savePath1 = ExportPath.Replace(ext, ".jpg");
                        bool b = OSSHelper.GetObject(fileName, destfileUrl);
                        hyperlink.TextToDisplay = fileUrl;
                        if (b)
                        {
                            try
                            {
                                // Compressed toward at most 300 KB starting at quality 90, then
                                // embedded at 100 × 100.
                                CompressImage(destfileUrl, savePath1, 90, 300, true);
                                int picidx = ws.Pictures.Add(SignFor_row, SignFor_col, savePath1);
                                //打开刚刚插入图片   
                                Aspose.Cells.Drawing.Picture pic2 = ws.Pictures[picidx];
                                // Move keeps the picture with its cell but, unlike MoveAndSize,
                                // does not resize it when the cell changes.
                                pic2.Placement = Aspose.Cells.Drawing.PlacementType.Move;
                                //设置边框    
                                pic2.BorderLineColor = Color.White;
                                pic2.BorderWeight = 3;
                                //设置图片的位置    
                                pic2.LeftCM = 0.2;    //横坐标的位置    
                                pic2.TopCM = 0.2;    //纵坐标的位置  
                                //设置图片的高度和宽度  
                                pic2.Height = 100;    //高度  
                                pic2.Width = 100;    //宽度  
                                if (System.IO.File.Exists(savePath1)) //判断是否存在文件(文件的路径及文件名称)
                                {
                                    fileoperate.DeleteFile(savePath1);
                                }
                                ws.Cells[SignFor_row, SignFor_col].PutValue("");
                            }
                            catch (Exception ex)
                            {
                                // A failure is logged and the next photo is tried.
                                logger.Info("完成导出图片" + StringUtils.JsonToString(ex));
                            }
                        }
                        // The column advances only for photos with an ImageUri, even if the
                        // download failed, so the pictures that are placed have no gaps between
                        // them.
                        SignFor_col++;
                    }
                }


                string name2 = Path.GetFileName(ExportPath);
                string ext2 = Path.GetExtension(ExportPath);
                savePath = ExportPath.Replace(ext2, ".xlsx");
                wk.Save(savePath);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return savePath;

        }
        /// <summary>
        /// 压缩图片并保存图片
        /// </summary>
        /// <param name="sFile">源路径</param>
        /// <param name="dFile">目标位置</param>
        /// <param name="flag">压缩比例</param>
        /// <param name="size">压缩大小</param>
        /// <param name="sfsc">是否压缩</param>
        /// <returns></returns>
        public static bool CompressImage(string sFile, string dFile, int flag = 90, int size = 300, bool sfsc = true)
        {
            // Writes a copy or a re-encoded image to dFile and returns true, or false when
            // encoding or saving fails; errors while reading the source before the try reach the
            // caller. size is in kilobytes, so the default 300 means 307,200 bytes.
            FileInfo firstFileInfo = new FileInfo(sFile);
            //如果要压缩的图片大小小于设置的大小,那么就直接复制到压缩的目录
            if (sfsc && firstFileInfo.Length < (size * 1024))
            {
                // FileInfo.CopyTo without overwrite throws if dFile already exists, which is why
                // the callers delete the compressed file after embedding it.
                firstFileInfo.CopyTo(dFile);
                return true;
            }
            System.Drawing.Image iSource = System.Drawing.Image.FromFile(sFile);
            System.Drawing.Imaging.ImageFormat tFormat = iSource.RawFormat;
            //以下代码为压缩图片
            int halfHeight = iSource.Height / 2;
            int halfWidth = iSource.Width / 2;
            int sW = 0, sH = 0;
            //按比例缩放    
            System.Drawing.Size tem_size = new System.Drawing.Size(iSource.Width, iSource.Height);

            // For an 800 × 600 source, halfWidth is 400 and halfHeight 300; 300 is not above 400,
            // so the else branch sets sH = 300 and sW = 800 × 300 / 600 = 400, and the drawn image
            // fills the canvas.
            if (tem_size.Width > halfHeight || tem_size.Width > halfWidth)
            {
                if (tem_size.Width * halfHeight > tem_size.Width * halfWidth)
                {
                    sW = halfWidth;
                    sH = halfWidth * tem_size.Height / tem_size.Width;
                }
                else
                {
                    sH = halfHeight;
                    sW = tem_size.Width * halfHeight / tem_size.Height;
                }
            }
            else
            {
                sW = tem_size.Width;
                sH = tem_size.Height;
            }
            Bitmap ob = new Bitmap(halfWidth, halfHeight);
            Graphics g = Graphics.FromImage(ob);
            // The background fill shows only where the drawn image leaves part of the canvas
            // uncovered.
            g.Clear(Color.WhiteSmoke);
            //以下代码为新生成画布上绘制图片
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            //新的图片以中心点开始缩小
            g.DrawImage(iSource, new System.Drawing.Rectangle((halfWidth - sW) / 2, (halfHeight - sH) / 2, sW, sH), 0, 0, iSource.Width, iSource.Height, System.Drawing.GraphicsUnit.Pixel);
            g.Dispose();
            //以下代码为保存图片时，设置压缩质量
            System.Drawing.Imaging.EncoderParameters ep = new System.Drawing.Imaging.EncoderParameters();
            long[] quality = new long[1];
            // flag is the JPEG quality handed to the encoder.
            quality[0] = flag;

            System.Drawing.Imaging.EncoderParameter eParam = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
            ep.Param[0] = eParam;
            try
            {
                //保存缩小后的图片
                System.Drawing.Imaging.ImageCodecInfo[] arrayICI = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                System.Drawing.Imaging.ImageCodecInfo jpegICIinfo = null;
                for (int x = 0; x < arrayICI.Length; x++)
                {
                    // The encoder is chosen by its FormatDescription; if none matches, the image
                    // is saved in the source's own format, with no quality setting and no size
                    // check.
                    if (arrayICI[x].FormatDescription.Equals("JPEG"))
                    {
                        jpegICIinfo = arrayICI[x];
                        break;
                    }
                }
                if (jpegICIinfo != null)
                {
                    ob.Save(dFile, jpegICIinfo, ep);//dFile是压缩后的新路径
                    System.IO.FileInfo file = new System.IO.FileInfo(dFile);
                    // If the result is still larger than size kilobytes, the method calls itself
                    // with quality lowered by 10 and sfsc false, so the copy shortcut is skipped
                    // and the source is re-encoded over dFile, e.g. 90, then 80, then 70 until it
                    // fits. This call returns true whatever the recursive call returns.
                    if (file.Length > 1024 * size)
                    {
                        flag = flag - 10;
                        CompressImage(sFile, dFile, flag, size, false);
                    }
                }
                else
                {
                    ob.Save(dFile, tFormat);
                }
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Both images are disposed on every exit from the try, including after the
                // recursive call.
                iSource.Dispose();
                ob.Dispose();
            }

        }

        /// <summary>
        /// 打印出库单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="lstWaybill"></param>
        /// <param name="batchOperateById"></param>
        /// <returns></returns>
        public static string PrintStockList(UserSession userSession, string TemplatePath, string ExportPath,
            List<V_WayBillModel> lstWaybill, BatchOperateById batchOperateById)
        {
            // Builds a stock-out list: one row per waybill from A2, then a totals row, with
            // columns chosen by company name. userSession may be null, which selects the general
            // layout.
            string savePath = "";
            try
            {
                Workbook wk = new Workbook(TemplatePath);  //打开Excel模板

                Worksheet ws = wk.Worksheets[0]; //获取第一个sheet1

                //创建DataTable
                DataTable dt = new DataTable();
                dt.Columns.Add("NO", typeof(string));
                // Column order decides sheet layout, so this check decides whether Marks comes
                // before or after the document number.
                if (userSession != null && userSession.LoginCompany == "众易航")
                {
                    dt.Columns.Add("Marks", typeof(string));
                    dt.Columns.Add("do", typeof(string));
                }
                else
                {
                    dt.Columns.Add("do", typeof(string));
                    dt.Columns.Add("Marks", typeof(string));
                    // InsideNO is added only on this branch, so it never appears together with the
                    // layout that puts Marks first.
                    if (userSession != null && userSession.LoginCompany == "中运")
                    {
                        dt.Columns.Add("InsideNO", typeof(string));
                    }
                }

                dt.Columns.Add("StorageDate", typeof(string));
                // GoodsNatureName is added for three company names and filled later under the same
                // three, so that write only happens when the column exists.
                if (userSession != null && (userSession.LoginCompany == "扬城"
                    || userSession.LoginCompany == "顺意达" || userSession.LoginCompany == "菲立扬"))
                {
                    dt.Columns.Add("GoodsNatureName", typeof(string));
                }
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Volume", typeof(string));
                dt.Columns.Add("Weight", typeof(string));
                // These checks are substring tests against a comma-joined list, not exact name
                // matches. Without a session the general layout is used.
                if(userSession == null || !"蓝翼,大马物流,诚邦".Contains(userSession.LoginCompany))
                    dt.Columns.Add("ExpressNo", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));
                if (userSession == null || !"诚邦".Contains(userSession.LoginCompany))
                    dt.Columns.Add("Size", typeof(string));

                //给DataTable填充数据
                int No = 0;
                decimal TotalVolume = 0;
                decimal TotalWeight = 0;
                for (int i = 0; i < lstWaybill.Count; i++)
                {
                    V_WayBillModel model = lstWaybill[i];
                    DataRow dr = dt.NewRow();
                    dr["NO"] = i + 1;
                    dr["do"] = model.Number;
                    dr["Marks"] = model.Marks;
                    // Only the first ten characters of StorageDate are kept, so it must be at
                    // least ten characters long.
                    dr["StorageDate"] = model.StorageDate.Substring(0, 10);
                    dr["GoodsName"] = model.GoodsName;
                    if (userSession != null && (userSession.LoginCompany == "扬城"
                     || userSession.LoginCompany == "菲立扬" || userSession.LoginCompany == "顺意达"))
                    {
                        dr["GoodsNatureName"] = model.GoodsNatureName;
                    }
                    // Figures are filled in one of three ways: one company takes TotalVolume,
                    // TotalWeight and TotalQty as they are; another formats those totals and
                    // leaves them blank when missing; all others use the per-item Volume, Weight
                    // and QTY. Each branch sums from the same source it writes.
                    if (userSession != null && "中运".Contains(userSession.LoginCompany))
                    {
                        dr["InsideNO"] = model.InsideNO;
                        dr["Volume"] = model.TotalVolume;
                        dr["Weight"] = model.TotalWeight;
                        dr["QTY"] = model.TotalQty;
                        No += ToolClass.Transformation.ToInt(model.TotalQty);
                        TotalWeight += StringHelper.ToDecimall(model.TotalWeight);
                        TotalVolume += StringHelper.ToDecimall(model.TotalVolume);
                    }
                    else if (userSession != null && "诚邦".Contains(userSession.LoginCompany))
                    {
                        // "0.###" drops trailing zeros and keeps up to three places, e.g. 12.5000
                        // becomes "12.5" and 3 becomes "3".
                        dr["Volume"] = model.TotalVolume.HasValue == true ? model.TotalVolume.Value.ToString("0.###") : "";
                        dr["Weight"] = model.TotalWeight.HasValue == true ? model.TotalWeight.Value.ToString("0.###") : "";
                        dr["QTY"] = model.TotalQty.HasValue == true ? model.TotalQty.Value.ToString("0.###") : "";
                        No += ToolClass.Transformation.ToInt(model.TotalQty);
                        TotalWeight += StringHelper.ToDecimall(model.TotalWeight);
                        TotalVolume += StringHelper.ToDecimall(model.TotalVolume);
                    }
                    else
                    {
                        dr["Volume"] = model.Volume;
                        dr["Weight"] = model.Weight;
                        dr["QTY"] = model.QTY;
                        No += ToolClass.Transformation.ToInt(model.QTY);
                        TotalWeight += StringHelper.ToDecimall(model.Weight);
                        TotalVolume += StringHelper.ToDecimall(model.Volume);
                    }

                    dr["Remarks"] = model.Remarks;
                    // Uses the same list as the column creation above, so ExpressNo is only
                    // written when its column exists.
                    if (userSession == null || !"蓝翼,大马物流,诚邦".Contains(userSession.LoginCompany))
                        dr["ExpressNo"] = model.ExpressNo;
                    // This list holds the name that skipped the Size column above plus two more,
                    // so Size is only written when the column exists; for the two extra names the
                    // column stays blank. Every comma is removed from the size text.
                    if (userSession == null || !"大马物流,闽菲,诚邦".Contains(userSession.LoginCompany))
                    {
                        if(!string.IsNullOrEmpty(model.Size))
                            dr["Size"] = model.Size.Replace(",","");
                    }
                        

                    dt.Rows.Add(dr);
                }
                // The totals row has no row number; it holds the summed quantity and the volume
                // and weight totals.
                DataRow dr2 = dt.NewRow();
                // No is an int, so "0.##" prints it as a plain integer; the volume and weight
                // totals keep up to three decimal places.
                dr2["QTY"] = No.ToString("0.##");
                dr2["Volume"] = TotalVolume.ToString("0.###");
                dr2["Weight"] = TotalWeight.ToString("0.###");
                dt.Rows.Add(dr2);
                ws.Cells.ImportDataTable(dt, false, "A2");  //导入DataTable: isFieldNameShown 设置为false ，表示不导入表格字段名  "A2"从工作簿A2行开始导入
                string name2 = Path.GetFileName(ExportPath);
                string ext2 = Path.GetExtension(ExportPath);
                // The saved file is ExportPath with its extension changed to .xlsx, and that path
                // is returned.
                savePath = ExportPath.Replace(ext2, ".xlsx");
                wk.Save(savePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return savePath;
        }
    }
}
