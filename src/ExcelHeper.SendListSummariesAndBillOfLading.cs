/*
 * Fills Aspose.Cells Excel templates with shipment data and saves each result as an .xlsx file
 * beside the requested export path. Every public method follows the same path: open the template
 * at TemplatePath, write header values into fixed cells, build a DataTable whose column order
 * mirrors the template's columns, import it without a header row at a fixed anchor cell,
 * optionally add totals or styling, then save under ExportPath with its extension swapped for
 * .xlsx and return that path. The methods share no state and can be called in any order. Any
 * exception is rethrown to the caller, so no path is returned on failure. UserSession is consulted
 * only by ExportDeliverySendListSummary.
 */
using Aspose.Cells;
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
        /// 打印卸柜清单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerSendModels"></param>
        /// <returns></returns>
        public static string PrintUnloadingList_Midedor(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            // Stays empty until Save succeeds; it is the only value returned.
            string fileName = "";
            try
            {
                //加载excel模板
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet ws = workbook.Worksheets[0];//集合类，从0开始
                // Cell B1 (row 0, column 1) of the template receives the container's InsideNO as
                // the sheet heading value.
                ws.Cells[0, 1].PutValue(containerSendModels.InsideNO);
                //创建一个DataTable
                DataTable dt = new DataTable();
                // ImportDataTable writes columns by position, so these six columns land in A
                // through F; changing their order shifts data under the wrong template headings.
                dt.Columns.Add("No", typeof(string));
                dt.Columns.Add("ShippingMarksNumber", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Volume", typeof(string));
                dt.Columns.Add("IsDamaged", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));

                int No = 1;//单号序号
                int QTYSum = 0;
                decimal VolumeSum = 0;

                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow dr1 = dt.NewRow();
                        // The column was added as "No"; DataRow lookup by name ignores case here,
                        // so "NO" reaches the same column. Numbering is 1-based: index 0 gives 1.
                        dr1["NO"] = i + No;
                        dr1["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        // A null or zero quantity is written as an empty string rather than 0,
                        // because a null nullable compares false against 0; the same rule applies
                        // to Volume below.
                        dr1["QTY"] = containerSendModels.SendWayBillCollection[i].QTY > 0 ? containerSendModels.SendWayBillCollection[i].QTY.ToString() : "";
                        dr1["Volume"] = containerSendModels.SendWayBillCollection[i].Volume > 0 ? containerSendModels.SendWayBillCollection[i].Volume.ToString() : "";
                        dr1["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;

                        // Convert.ToInt32 of a null nullable yields 0, so waybills without a
                        // quantity still add nothing to the total instead of failing.
                        QTYSum += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        VolumeSum += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        dt.Rows.Add(dr1);
                    }
                }
                // With n waybills, data occupies zero-based rows 2 through n+1 (A3 onward), and
                // totals go in row 3+n, leaving row n+2 free. For n = 2 data sits in Excel rows 3
                // and 4 and totals in Excel row 6.
                No = containerSendModels.SendWayBillCollection.Count;
                
               //datatable自由控制数据格式插入
                ws.Cells.ImportDataTable(dt, false, "A3");
                //显示总数量
                ws.Cells[3 + No, 2].PutValue(QTYSum);
                //显示总体积
                ws.Cells[3 + No, 3].PutValue(VolumeSum);

                // FileName is not read afterwards; only Ext matters for the returned path.
                string FileName = Path.GetFileName(ExportPath);//获取文件名
                string Ext = Path.GetExtension(ExportPath);//获取文件类型
                // Every occurrence of the extension text in ExportPath is replaced, e.g.
                // "out/list.xls" becomes "out/list.xlsx". A path with no extension makes Ext
                // empty, and string.Replace then throws ArgumentException, which the catch
                // rethrows.
                fileName = ExportPath.Replace(Ext, ".xlsx");
                workbook.Save(fileName);//保存快照
            }
            catch (Exception ex)
            {
                // Rethrows so the caller sees the failure; no partial file path is returned.
                throw ex;
            }
            return fileName;
        }

        /// <summary>
        /// 导出装柜清单
        /// </summary>
        /// <param name="TemplatePath">模版地址</param>
        /// <param name="ExportPath">输出地址</param>
        /// <param name="containerSendModels"></param>
        /// <returns></returns>
        public static string ExportSendListSummary_DM(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            string fileName = "";
            try
            {
                //加载excel模板
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet ws = workbook.Worksheets[0];//集合类，从0开始

                //创建一个DataTable
                DataTable dt = new DataTable();
                // These twelve columns map to template columns A through L in this order; Pieces,
                // Weight, DetailPCS and Value are typed so Excel receives numbers rather than
                // text.
                dt.Columns.Add("NO", typeof(string));
                dt.Columns.Add("Airbill", typeof(string));
                dt.Columns.Add("Pieces", typeof(int));
                dt.Columns.Add("Weight", typeof(decimal));
                dt.Columns.Add("Bag", typeof(string));
                dt.Columns.Add("Shipper", typeof(string));
                dt.Columns.Add("Consignee", typeof(string));
                dt.Columns.Add("PostalCode", typeof(string));
                dt.Columns.Add("Contact", typeof(string));
                dt.Columns.Add("Description", typeof(string));
                dt.Columns.Add("DetailPCS", typeof(int));
                dt.Columns.Add("Value", typeof(decimal));

                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow dr1 = dt.NewRow();
                        // Row numbers start at 1 for the first waybill.
                        dr1["NO"] = i + 1;
                        dr1["Airbill"] = containerSendModels.SendWayBillCollection[i].Number;
                        dr1["Pieces"] = containerSendModels.SendWayBillCollection[i].DeclareQTY; 
                        dr1["Weight"] = containerSendModels.SendWayBillCollection[i].Weight;
                        // Bag and Shipper are written as empty strings only to keep the following
                        // columns in their template positions.
                        dr1["Bag"] = "";
                        dr1["Shipper"] = "";
                        // Consignee name and address share one cell separated by CRLF, so they
                        // appear on two lines when the template cell wraps text.
                        dr1["Consignee"] = containerSendModels.SendWayBillCollection[i].Consignees + "\r\n" + containerSendModels.SendWayBillCollection[i].Address;
                        dr1["PostalCode"] = containerSendModels.SendWayBillCollection[i].Postcode;
                        dr1["Contact"] = containerSendModels.SendWayBillCollection[i].Tel;
                        dr1["Description"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        dr1["DetailPCS"] = containerSendModels.SendWayBillCollection[i].QTY;
                        dr1["Value"] = containerSendModels.SendWayBillCollection[i].Amount;
                        dt.Rows.Add(dr1);
                    }
                }

                //datatable自由控制数据格式插入
                ws.Cells.ImportDataTable(dt, false, "A5");

                string FileName = Path.GetFileName(ExportPath);//获取文件名
                string Ext = Path.GetExtension(ExportPath);//获取文件类型
                fileName = ExportPath.Replace(Ext, ".xlsx");
                workbook.Save(fileName);//保存快照
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileName;
        }

        /// <summary>
        /// 提单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="v_WayBillModels"></param>
        /// <returns></returns>
        public static string ExportBillOfLading(UserSession userSession, string TemplatePath, string ExportPath, List<V_WayBillModel> v_WayBillModels)
        {
            string fileName = "";
            try
            {
                //加载excel模板
                Workbook workbook = new Workbook(TemplatePath);
                // Starting at 1 means one copy of sheet 0 is added per extra waybill, giving one
                // sheet per waybill; with a single waybill nothing is copied, and with an empty
                // list the template is saved unchanged. All copies are made before any sheet is
                // filled, so each copy is still the blank template.
                for (int i = 1; i < v_WayBillModels.Count; i++)
                {
                    int sheetIndex = workbook.Worksheets.AddCopy(0);//复制第一个表单
                }
                for (int i = 0; i < v_WayBillModels.Count; i++)
                {
                    // Sheet i maps to waybill i only when the template starts with a single sheet,
                    // because AddCopy appends copies after any sheets already present.
                    Worksheet ws = workbook.Worksheets[i];//集合类，从0开始
                    ws.Cells["C10"].PutValue(v_WayBillModels[i].CustomerName);//收货人
                    ws.Cells["C11"].PutValue(v_WayBillModels[i].CustomerNumber);//客户单号
                    ws.Cells["C12"].PutValue(v_WayBillModels[i].Number);//运单号
                    ws.Cells["C13"].PutValue(v_WayBillModels[i].Consignees);//IC ON BEHALF OF
                    // Consignees is written to both C13 and F10.
                    ws.Cells["F10"].PutValue(v_WayBillModels[i].Consignees);//IC ON BEHALF OF
                    ws.Cells["F12"].PutValue(v_WayBillModels[i].SalerName);//仓位号
                    ws.Cells["F13"].PutValue(v_WayBillModels[i].CreateDate);//入库日期

                    DataTable dt = new DataTable();
                    dt.Columns.Add("No", typeof(string));
                    dt.Columns.Add("Marks", typeof(string));
                    dt.Columns.Add("PCS", typeof(string));
                    dt.Columns.Add("Weight", typeof(string));
                    dt.Columns.Add("Volume", typeof(string));
                    dt.Columns.Add("Feight", typeof(string));

                    // Collects every express item's Marks separated by single spaces, e.g. "M1 M2
                    // " with a trailing space, for cell F11.
                    string MarksAllStr = "";
                    if (v_WayBillModels[i].ExpressCollection.Count > 0)
                    {
                        int No = 1;//单号序号
                        for (int x = 0; x < v_WayBillModels[i].ExpressCollection.Count; x++)
                        {
                            WayBillExpressModel waybillexpress = v_WayBillModels[i].ExpressCollection[x];
                            DataRow dr = dt.NewRow();
                            // Rows number from 1 within each waybill's sheet; the numbering
                            // restarts on every sheet because the table is rebuilt per waybill.
                            dr["NO"] = x + No;
                            dr["Marks"] = waybillexpress.Marks;
                            // Quantity, volume and weight go into string columns, so the DataTable
                            // converts them to text before they reach the sheet.
                            dr["PCS"] = waybillexpress.QTY;
                            dr["Volume"] = waybillexpress.Volume;
                            dr["Weight"] = waybillexpress.Weight;
                            dt.Rows.Add(dr);
                            MarksAllStr += waybillexpress.Marks + " ";
                        }
                    }
                    // Written even when the waybill has no express items, in which case F11
                    // receives an empty string.
                    ws.Cells["F11"].PutValue(MarksAllStr);//自编号

                    // The total row fills only two columns: the Volume column holds the "TOTAL"
                    // label with the currency, and Feight holds the amount with the currency, so
                    // it appears as the last imported row.
                    DataRow drT = dt.NewRow();
                    drT["Volume"] = "TOTAL "+v_WayBillModels[i].CurrencyNumber;
                    // Normalises the amount on the caller's model itself: null, zero or negative
                    // becomes 0, so the text below reads "0 " plus the currency instead of a blank
                    // or negative figure.
                    v_WayBillModels[i].TotalAmount = v_WayBillModels[i].TotalAmount != null && v_WayBillModels[i].TotalAmount > 0 ? v_WayBillModels[i].TotalAmount : 0;
                    drT["Feight"] = v_WayBillModels[i].TotalAmount.ToString() +" "+ v_WayBillModels[i].CurrencyNumber;
                    dt.Rows.Add(drT);

                    //datatable自由控制数据格式插入
                    ws.Cells.ImportDataTable(dt, false, "A17");

                    // Remarks go directly below the imported block: with two express rows and the
                    // total row (3 rows in 17 to 19), remarks land in A20.
                    ws.Cells["A" + (17 + dt.Rows.Count).ToString()].PutValue(v_WayBillModels[i].Remarks);
                }

                string FileName = Path.GetFileName(ExportPath);//获取文件名
                string Ext = Path.GetExtension(ExportPath);//获取文件类型
                fileName = ExportPath.Replace(Ext, ".xlsx");
                workbook.Save(fileName);//保存快照
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileName;
        }

        /// <summary>
        /// 导出装柜清单 内部/海快
        /// </summary>
        /// <param name="TemplatePath">模版地址</param>
        /// <param name="ExportPath">输出地址</param>
        /// <param name="containerSendModels"></param>
        /// <returns></returns>
        public static string ExportSendListSummary(UserSession userSession,string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            string fileName = "";
            try
            {
                //加载excel模板
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet ws = workbook.Worksheets[0];//集合类，从0开始

                //合并单元格 参数 (开始行, 开始列, 合并行数, 合并列数)
                ws.Cells.Merge(0, 0, 1, 8);
                ws.Cells[0, 0].PutValue("船名：" + containerSendModels.InsideNO);//船名
                // Rows 2 and 3 are each split into two merged halves, A:D and E:H, so two labelled
                // values sit side by side.
                ws.Cells.Merge(1, 0, 1, 4);
                ws.Cells.Merge(1, 4, 1, 4);
                ws.Cells[1, 0].PutValue("柜号：" + containerSendModels.ExternalNO);//柜号
                ws.Cells[1, 4].PutValue("封号：" + containerSendModels.TitleNO);//封号
                ws.Cells.Merge(2, 0, 1, 4);
                ws.Cells.Merge(2, 4, 1, 4);
                // The dates are appended with their default string conversion; no explicit format
                // is applied.
                ws.Cells[2, 0].PutValue("ETD：" + containerSendModels.ExpectedDeliveryDate);//ETD
                ws.Cells[2, 4].PutValue("ETA：" + containerSendModels.EstimatedArrivalDate);//ETA

                //创建一个DataTable
                DataTable dt = new DataTable();
                // Eight columns mapped to A through H in this order; the table is imported at A5,
                // under the four header rows filled above.
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Volume", typeof(string));
                dt.Columns.Add("Weight", typeof(string));
                dt.Columns.Add("ShipAddress", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow dr1 = dt.NewRow();
                        dr1["Number"] = containerSendModels.SendWayBillCollection[i].Number;
                        dr1["Marks"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        dr1["GoodsName"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        dr1["QTY"] = containerSendModels.SendWayBillCollection[i].QTY;
                        dr1["Volume"] = containerSendModels.SendWayBillCollection[i].Volume;
                        dr1["Weight"] = containerSendModels.SendWayBillCollection[i].Weight;
                        dr1["ShipAddress"] = containerSendModels.SendWayBillCollection[i].ShipAddress;
                        dr1["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;
                        dt.Rows.Add(dr1);
                    }
                }

                //datatable自由控制数据格式插入
                ws.Cells.ImportDataTable(dt, false, "A5");

                string FileName = Path.GetFileName(ExportPath);//获取文件名
                string Ext = Path.GetExtension(ExportPath);//获取文件类型
                fileName = ExportPath.Replace(Ext, ".xlsx");
                workbook.Save(fileName);//保存快照
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileName;
        }

        /// <summary>
        /// 导出送货单清单
        /// </summary>
        /// <param name="TemplatePath">模版地址</param>
        /// <param name="ExportPath">输出地址</param>
        /// <param name="v_DeliveryOrders"></param>
        /// <returns></returns>
        public static string ExportDeliverySendListSummary(UserSession userSession, string TemplatePath, string ExportPath, List<V_DeliveryOrderModel> v_DeliveryOrders)
        {
            string fileName = "";
            try
            {
                //加载excel模板
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet ws = workbook.Worksheets[0];//集合类，从0开始

                //创建一个DataTable
                DataTable dt = new DataTable();
                // The column set depends on the login type: "柜子" sessions get one address column
                // (11 columns in total, A to K), all others get contact, phone, postcode and
                // address (14 columns, A to N). The template must match the layout chosen, since
                // Remarks and UnloadingDate shift position between the two.
                dt.Columns.Add("ContainerNo", typeof(string));
                dt.Columns.Add("ExternalNO", typeof(string));
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Volume", typeof(string));
                dt.Columns.Add("Weight", typeof(string));
                // A null session or empty LoginType falls into the four-column layout.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginType) && userSession.LoginType == "柜子")
                {
                    dt.Columns.Add("ShipAddress", typeof(string));
                }
                else
                {
                    dt.Columns.Add("ShipToContact", typeof(string));
                    dt.Columns.Add("ShipToTel", typeof(string));
                    dt.Columns.Add("ShipToPostCode", typeof(string));
                    dt.Columns.Add("ShipAddress", typeof(string));
                }

                dt.Columns.Add("Remarks", typeof(string));
                dt.Columns.Add("UnloadingDate", typeof(string));
                if (v_DeliveryOrders.Count > 0)
                {
                    for (int i = 0; i < v_DeliveryOrders.Count; i++)
                    {
                        DataRow dr1 = dt.NewRow();
                        dr1["ContainerNo"] = v_DeliveryOrders[i].ContainerNo;
                        dr1["ExternalNO"] = v_DeliveryOrders[i].ExternalNO;
                        dr1["Number"] = v_DeliveryOrders[i].Number;
                        dr1["Marks"] = v_DeliveryOrders[i].Marks;
                        dr1["GoodsName"] = v_DeliveryOrders[i].GoodsName;
                        dr1["QTY"] = v_DeliveryOrders[i].QTY;
                        // Both DeliverVolume and Weight must have values, since .Value throws
                        // InvalidOperationException on null. Volume is rounded to 3 places and
                        // printed without trailing zeros: 1.23456 gives "1.235", 2.5 gives "2.5",
                        // 3 gives "3".
                        var DeliverVolume = Math.Round(v_DeliveryOrders[i].DeliverVolume.Value,3);
                        // Weight keeps at most two places: 12.3456 gives "12.35", 7 gives "7".
                        var DeliverWeight = Math.Round(v_DeliveryOrders[i].Weight.Value,2);
                        dr1["Volume"] = DeliverVolume.ToString("0.###");
                        dr1["Weight"] = DeliverWeight.ToString("0.##");
                        // When IsShowAddress is "1" the address fields are written blank instead
                        // of filled from the ShipTo values.
                        if (!string.IsNullOrWhiteSpace(v_DeliveryOrders[i].IsShowAddress) && v_DeliveryOrders[i].IsShowAddress == "1")
                        {
                            // The login-type test is repeated so only columns that exist in the
                            // chosen layout are written; setting ShipToContact in the
                            // single-column layout would throw ArgumentException for an unknown
                            // column.
                            if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginType) && userSession.LoginType == "柜子")
                            {
                                dr1["ShipAddress"] = "";
                            }
                            else
                            {
                                dr1["ShipAddress"] = "";
                                dr1["ShipToContact"] = "";
                                dr1["ShipToTel"] = "";
                                dr1["ShipToPostCode"] = "";                               
                            }
                        }
                        else
                        {
                            if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginType) && userSession.LoginType == "柜子")
                            {
                                dr1["ShipAddress"] = v_DeliveryOrders[i].ShipToADDR;
                            }
                            else
                            {
                                dr1["ShipAddress"] = v_DeliveryOrders[i].ShipToADDR;
                                dr1["ShipToContact"] = v_DeliveryOrders[i].ShipToContact;
                                dr1["ShipToTel"] = v_DeliveryOrders[i].ShipToTel;
                                dr1["ShipToPostCode"] = v_DeliveryOrders[i].ShipToPostCode;
                            }
                           
                        }
                        dr1["Remarks"] = v_DeliveryOrders[i].Remarks;
                        dr1["UnloadingDate"] = v_DeliveryOrders[i].UnloadingDate;
                        dt.Rows.Add(dr1);
                    }
                }
                //datatable自由控制数据格式插入
                ws.Cells.ImportDataTable(dt, false, "A2");

                string FileName = Path.GetFileName(ExportPath);//获取文件名
                string Ext = Path.GetExtension(ExportPath);//获取文件类型
                fileName = ExportPath.Replace(Ext, ".xlsx");
                workbook.Save(fileName);//保存快照
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileName;
        }

        /// <summary>
        /// 打印装柜清单 网点/内部/海快/中通 等
        /// </summary>
        /// <param name="TemplatePath">模版地址</param>
        /// <param name="ExportPath">输出地址</param>
        /// <param name="containerSendModels"></param>
        /// <returns></returns>
        public static string PrintCabinetList_WD(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels, bool IsPrintExpress)
        {
            string fileName = "";
            try
            {
                //加载excel模板
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet ws = workbook.Worksheets[0];//集合类，从0开始
                // The top row gets external number and title number joined by "/" in C1, the
                // loading date in E1 and InsideNO in I1.
                ws.Cells[0, 2].PutValue(containerSendModels.ExternalNO + "/" + containerSendModels.TitleNO);
                ws.Cells[0, 4].PutValue(containerSendModels.LoadingDate);
                ws.Cells[0, 8].PutValue(containerSendModels.InsideNO);

                //创建一个DataTable
                DataTable dt = new DataTable();
                // Sixteen columns map to A through P; positions matter for the totals and styling
                // below, which address QTY, Volume and Weight as columns 5 to 7 (F to H) and
                // GoodsNatureName as column 4 (E).
                dt.Columns.Add("No", typeof(string));
                dt.Columns.Add("id", typeof(string));
                dt.Columns.Add("ShippingMarksNumber", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("GoodsNatureName", typeof(string));
                dt.Columns.Add("QTY", typeof(int));
                dt.Columns.Add("Volume", typeof(decimal));
                dt.Columns.Add("Weight", typeof(decimal));
                dt.Columns.Add("Address", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));
                dt.Columns.Add("ExpressNo", typeof(string));
                dt.Columns.Add("CustomerNumber", typeof(string));
                dt.Columns.Add("postCode", typeof(string));
                dt.Columns.Add("Consignees", typeof(string));
                dt.Columns.Add("Tel", typeof(string));
                dt.Columns.Add("CreateDate", typeof(string));

                int No = 1;//单号序号
                int QTYSum = 0;
                decimal VolumeSum = 0;
                decimal WeightSum = 0;

                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    var j = 1;
                    // Waybills sharing marks, postcode, InsideNO, consignee and address collapse
                    // into one sheet row. GroupBy keeps the order in which each key first appears,
                    // so rows follow the collection's order.
                    var group = containerSendModels.SendWayBillCollection.GroupBy(g => new
                    {
                        g.ShippingMarksNumber,
                        g.Postcode,
                        g.InsideNO,
                        g.Consignees,
                        g.Address,
                    });
                    foreach (var item in group)
                    {
                        DataRow dr1 = dt.NewRow();
                        dr1["NO"] = j;
                        dr1["ShippingMarksNumber"] = item.Key.ShippingMarksNumber;
                        var id = "";
                        var goodsname = "";
                        var remarks = "";
                        var qtys = 0;
                        decimal volumes = decimal.Zero;
                        decimal weights = decimal.Zero;
                        // Numbers are always collected, while empty goods names and remarks are
                        // skipped; null quantities, volumes and weights count as zero. For
                        // quantities 3 and null plus volumes 1.2 and 0.8, the row gets 3 and 2.0.
                        foreach (var e in item.ToList())
                        {
                            id += e.Number + ",";
                            if (e.GoodsName != "")
                            {
                                goodsname += e.GoodsName + ",";
                            }
                            if (e.Remarks != "")
                            {
                                remarks += e.Remarks + ",";
                            }
                            qtys += e.QTY.HasValue ? Convert.ToInt32(e.QTY) : 0;
                            volumes += e.Volume.HasValue ? Convert.ToDecimal(e.Volume) : decimal.Zero;
                            weights += e.Weight.HasValue ? Convert.ToDecimal(e.Weight) : decimal.Zero;
                        }
                        // A group always has at least one member, so id always ends with a comma
                        // and trimming the last character is always possible: numbers N1 and N2
                        // give "N1,N2".
                        dr1["id"] = id.Substring(0, id.Length - 1);
                        dr1["GoodsName"] = goodsname == "" ? "" : goodsname.Substring(0, goodsname.Length - 1);
                        // GoodsNatureName, CreateDate, Consignees and Tel come from the group's
                        // first waybill only; values on later members are not shown.
                        dr1["GoodsNatureName"] = item.First().GoodsNatureName;
                        dr1["QTY"] = qtys;
                        dr1["Volume"] = volumes;
                        dr1["Weight"] = weights;
                        dr1["Address"] = item.Key.Address;
                        dr1["Remarks"] = remarks == "" ? "" : remarks.Substring(0, remarks.Length - 1);
                        // string.Join keeps one entry per waybill, so a waybill without an express
                        // number still leaves an empty slot between commas.
                        dr1["ExpressNo"] = string.Join(",", item.Select(e => e.ExpressNo).ToList());
                        // Each waybill contributes "CustomerName/CustNumer", joined by commas.
                        dr1["CustomerNumber"] = string.Join(",", item.Select(e => e.CustomerName +"/"+e.CustNumer).ToList());
                        dr1["CreateDate"] = item.First().CreateDate;
                        dr1["postCode"] = item.Key.Postcode;
                        dr1["Consignees"] = item.First().Consignees;
                        dr1["Tel"] = item.First().Tel;
                        // Sheet totals are accumulated from the per-group sums, so they equal the
                        // totals over all waybills.
                        QTYSum += Convert.ToInt32(qtys);
                        VolumeSum += Convert.ToDecimal(volumes);
                        WeightSum += Convert.ToDecimal(weights);
                        dt.Rows.Add(dr1);
                        j++;
                    }
                }
                logger.Info(StringUtils.JsonToString(dt));
                // Counts grouped rows, not waybills; totals are placed relative to this count.
                No = dt.Rows.Count;

                //datatable自由控制数据格式插入
                ws.Cells.ImportDataTable(dt, false, "A4");

                //显示总数量
                ws.Cells[3 + No, 5].PutValue(QTYSum);
                                                     //显示总体积
                ws.Cells[3 + No, 6].PutValue(VolumeSum);
                                                        //显示总重量
                ws.Cells[3 + No, 7].PutValue(WeightSum);

                // The same totals row also gets A:D merged to hold the container's remarks, left
                // of the totals.
                ws.Cells.Merge(3 + No, 0, 1, 4);
                ws.Cells[3 + No, 0].PutValue("备注：" + containerSendModels.Remarks);

                //加载一个默认格式
                Style style = ws.Cells[3, 4].GetStyle();
                //设置其字体 
                style.Font.Color = Color.Red;//字体颜色
                style.VerticalAlignment = TextAlignmentType.Center;//垂直剧中
                style.HorizontalAlignment = TextAlignmentType.Center;//水平剧中
                // MaxDataRow is the zero-based index of the last row with data, normally the
                // totals row, and the loop stops before it, so it covers every grouped row. Column
                // 4 is E, the GoodsNatureName column.
                for (int y = 2; y < ws.Cells.MaxDataRow; y++)
                {
                    if (ws.Cells[y, 4].Value != null)
                    {
                        // Only cells whose text contains "敏感" receive the red, centred style;
                        // other cells keep their template formatting.
                        if (ws.Cells[y, 4].Value.ToString().Contains("敏感"))
                        {
                            ws.Cells[y, 4].SetStyle(style);
                        }
                    }
                }

                string FileName = Path.GetFileName(ExportPath);//获取文件名
                string Ext = Path.GetExtension(ExportPath);//获取文件类型
                // Same extension swap as the other exports; the returned path is the .xlsx file
                // written below.
                fileName = ExportPath.Replace(Ext, ".xlsx");
                workbook.Save(fileName);//保存快照
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return fileName;
        }
    }
}
