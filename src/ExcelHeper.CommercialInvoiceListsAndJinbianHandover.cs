/*
 * Fills Aspose.Cells Excel templates with shipping data and saves them as .xlsx files. Each public
 * method opens the template at TemplatePath, writes header cells and detail rows, and saves next
 * to ExportPath with the extension replaced by .xlsx. It then returns that saved path. Detail rows
 * are first collected into an in-memory DataTable whose column order matches the sheet's column
 * order. ImportDataTable then writes them at a fixed start cell, and totals are placed at row
 * offsets computed from the item count. The invoice methods write one worksheet per waybill,
 * addressed by index from 1 upward, so the template's sheet layout must match that indexing.
 */
using NPOI.HSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using NPOI.HSSF.Util;
using Aspose.Cells;
using System.Drawing;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {

        /// <summary>
        /// 卸柜单打印
        /// </summary>
        /// <param name="TemplatePath">模板路径</param>
        /// <param name="ExportPath">导出路径</param>
        /// <returns></returns>
        public static string PrintUnloadingList_MF(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            // Holds the returned path; it is only assigned just before saving, so any exception
            // leaves the method without a return value.
            string k = "";
            try
            {
                //模板路径
                string url = TemplatePath;

                //实例化一个Workbook类
                Workbook workbook = new Workbook(url);

                //获取第一个工作表单 sheet1
                Worksheet worksheet = workbook.Worksheets[0];

                //设置标题
                var name = "No:" + containerSendModels.InsideNO + "    " + containerSendModels.LoadingDate + "装柜    柜号：" + containerSendModels.ExternalNO + "    封号：" + containerSendModels.TitleNO; ;

                //把单元格A1至K1进行合并
                worksheet.Cells.Merge(0, 0, 1, 11);

                //把合并单元格第一行的值放入A1
                worksheet.Cells[0, 0].PutValue(name);

                // Columns are positional: ImportDataTable writes them left to right from column A,
                // so No→A, Number→B, ShippingMarksNumber→C, Volume→D, QTY→E, GoodsName→F, Weight→G
                // and so on through Address→L. Reordering these Add calls moves the data in the
                // sheet.
                DataTable dtElect = new DataTable();

                dtElect.Columns.Add("No", typeof(string));        //序号
                dtElect.Columns.Add("Number", typeof(string));    //单号
                dtElect.Columns.Add("ShippingMarksNumber", typeof(string));      //唛头
                dtElect.Columns.Add("Volume", typeof(string));      //体积
                dtElect.Columns.Add("QTY", typeof(string));      //数量
                dtElect.Columns.Add("GoodsName", typeof(string));      //品名
                dtElect.Columns.Add("Weight", typeof(string));      //实重
                dtElect.Columns.Add("Remarks", typeof(string));      //备注
                dtElect.Columns.Add("StorageDate", typeof(string));      //堆场接货时间
                dtElect.Columns.Add("Consignees", typeof(string));      //客人
                dtElect.Columns.Add("Tel", typeof(string));      //电话
                dtElect.Columns.Add("Address", typeof(string));      //地址
                //拼写序号
                int I = 1;
                // Running totals across all waybills, written under the QTY, Volume and Weight
                // columns after the import.
                int QTY = 0;
                Decimal Volume = 0;
                Decimal Weight = 0;
                // With an empty collection no rows are added, but the totals row is still written
                // with zeros at row index 3.
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (var i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {
                        DataRow dr = dtElect.NewRow();
                        // The "NO" key resolves to the "No" column because DataTable column lookup
                        // falls back to a case-insensitive match. The sequence number starts at 1
                        // (i + 1).
                        dr["NO"] = i + I;
                        dr["Number"] = containerSendModels.SendWayBillCollection[i].Number;
                        dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY;
                        dr["GoodsName"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume;
                        dr["Weight"] = containerSendModels.SendWayBillCollection[i].Weight;
                        dr["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;
                        // Keeps only the first 10 characters of the storage date. A value shorter
                        // than 10 characters makes Substring throw ArgumentOutOfRangeException,
                        // which aborts the whole export.
                        dr["StorageDate"] = containerSendModels.SendWayBillCollection[i].StorageDate.Substring(0, 10);
                        dr["Consignees"] = containerSendModels.SendWayBillCollection[i].Consignees;
                        dr["Tel"] = containerSendModels.SendWayBillCollection[i].Tel;
                        dr["Address"] = containerSendModels.SendWayBillCollection[i].Address;
                        // QTY must convert to an integer, and Volume and Weight to decimals, or
                        // the conversion throws and no file is saved.
                        QTY += Convert.ToInt32( containerSendModels.SendWayBillCollection[i].QTY);
                        Volume += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        Weight += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);
                        dtElect.Rows.Add(dr);
                    }
                }

         

                I = containerSendModels.SendWayBillCollection.Count;
                //把数据填充进去   ImportDataTable 方法导入DataTable，并设置导入位置 A3
                worksheet.Cells.ImportDataTable(dtElect, false, "A3");
                // Totals go to row index 3 + count, in the columns matching the data: E for QTY, D
                // for Volume and G for Weight. With 5 waybills the data starts at A3 and the
                // totals land on row index 8, which is Excel row 9.
                worksheet.Cells[3+ I, 4].PutValue(QTY);
                // "0.###" drops trailing zeros and keeps at most three decimals, so 12.5000
                // becomes "12.5" and 7.00 becomes "7".
                worksheet.Cells[3 + I, 3].PutValue(Volume.ToString("0.###"));
                worksheet.Cells[3 + I, 6].PutValue(Weight.ToString("0.###")); 

                string fileName = Path.GetFileName(ExportPath);
                string extension = Path.GetExtension(ExportPath);
                // The output name swaps the export extension for .xlsx, so "out/list.xls" becomes
                // "out/list.xlsx", and the file is saved at that path.
                k = ExportPath.Replace(extension, ".xlsx");
                workbook.Save(k);

            }
            catch (Exception error)
            {
                // Any failure in loading the template, converting values or saving is passed on to
                // the caller.
                throw error;
            }

            return k;

        }

        /// <summary>
        /// 商业发票打印
        /// </summary>
        /// <param name="TemplatePath">模板路径</param>
        /// <param name="ExportPath">导出路径</param>
        /// <returns></returns>
        public static string PrintCommercialInvoiceList(UserSession userSession, string TemplatePath, string ExportPath, List<SendWaybillModel> sendWaybillModels)
        {
            // Holds the returned path and is set only once the workbook is about to be saved.
            string k = "";
            try
            {
                //模板路径
                string url = TemplatePath;

                //实例化一个Workbook类
                Workbook workbook = new Workbook(url);
               

                // The template's sheet 1 is the per-waybill invoice page. It is copied once for
                // each waybill beyond the first, so 3 waybills give sheets 1, 2 and 3, and sheet j
                // + 1 below belongs to waybill j.
                if(sendWaybillModels.Count > 0)
                {
                    for (int i = 1; i < sendWaybillModels.Count; i++)
                    {
                        int index2 = workbook.Worksheets.AddCopy(1);
                    }
                }
                else
                {
                    // With no waybills the blank invoice page is removed, and the loop below
                    // writes nothing.
                    workbook.Worksheets.RemoveAt(1);
                }
              
               if (sendWaybillModels.Count > 0)
                {
                    for (int j = 0; j < sendWaybillModels.Count; j++)
                    {
                        //获取工作表单
                        Worksheet worksheet = workbook.Worksheets[j + 1];
                        // Excel limits sheet names to 31 characters, and the name gets a "(n)"
                        // suffix. For j = 0 the suffix "(1)" is 3 characters, leaving 28 for the
                        // mark; for j = 9, "(10)" leaves 27.
                        int maxMarkLength = 31 - ("(" + (j + 1).ToString() + ")").Length;
                        if (sendWaybillModels[j].ShippingMarksNumber != null && sendWaybillModels[j].ShippingMarksNumber.Length > maxMarkLength)
                        {
                            // The truncation is written back into the caller's model. The
                            // shortened mark is what appears later in cell B3 and stays on the
                            // model after the call.
                            sendWaybillModels[j].ShippingMarksNumber = sendWaybillModels[j].ShippingMarksNumber.Substring(0, maxMarkLength);
                        }
                        // A null mark falls back to a fixed default label. Otherwise the name
                        // comes from RemoveSpecialCharacter with "-", and the index suffix keeps
                        // names distinct.
                        worksheet.Name = (sendWaybillModels[j].ShippingMarksNumber ==null?"唛头": RemoveSpecialCharacter(sendWaybillModels[j].ShippingMarksNumber,"-")) + "(" + (j+1).ToString() + ")";

                        #region 赋值
                        //设置值
                        string TagMarks = sendWaybillModels[j].ShippingMarksNumber;    //唛头
                        string LoadingDate = sendWaybillModels[j].LoadingDate;//日期
                        if (!string.IsNullOrEmpty(LoadingDate))
                        {
                            // Removes "-" and "/" separators, then appends InsideNO, so "12-34"
                            // with InsideNO "X1" becomes "1234X1". An empty or null date is
                            // written unchanged, with no InsideNO.
                            LoadingDate = LoadingDate.Replace("-", "").Replace("/", "");
                            LoadingDate = LoadingDate + sendWaybillModels[j].InsideNO;
                        }
                        string ShipAddress = sendWaybillModels[j].Address;  //地址
                        // UEN and CompanyName are joined with no separator.
                        string Consignees = sendWaybillModels[j].UEN + sendWaybillModels[j].CompanyName;   //宅配客户
                        int OutQTY = Convert.ToInt32(sendWaybillModels[j].QTY);   //外包装
                        decimal Freight = Convert.ToDecimal(sendWaybillModels[j].Freight);  //运费
                        decimal CustomsClearanceFee = Convert.ToDecimal(sendWaybillModels[j].CustomsClearanceFee);   //清关费
                        decimal Tax = Convert.ToDecimal(sendWaybillModels[j].Tax);    //税
                        decimal OtherFee = Convert.ToDecimal(sendWaybillModels[j].OtherFee);    //其他费用

                        // The invoice total is the sum of the four fees; for example freight 10,
                        // clearance 5, tax 2 and other 3 give 20.00.
                        decimal Amount = Freight + CustomsClearanceFee + Tax + OtherFee;     //总价

                        // The header cells are B2 (InsideNO), G2 (raw loading date), B3 (mark), G3
                        // (date-plus-number string), B4 (address), G4 (consignee) and G5 (outer
                        // package count).
                        worksheet.Cells[1, 1].PutValue(sendWaybillModels[j].InsideNO);
                        worksheet.Cells[1, 6].PutValue(sendWaybillModels[j].LoadingDate);
                        
                        worksheet.Cells[2, 1].PutValue(TagMarks);
                        worksheet.Cells[2, 6].PutValue(LoadingDate);
                        worksheet.Cells[3, 1].PutValue(ShipAddress);
                        worksheet.Cells[3, 6].PutValue(Consignees);
                        worksheet.Cells[4, 6].PutValue(OutQTY);
                        string SeparateCustomsClearance = "";
                        Style style1;
                        // The clearance flag is a string code. "0" means no separate clearance and
                        // "2" means clearance must be confirmed with the customer. "1" means
                        // separate clearance, shows UEN and company, and also turns B5 red and the
                        // sheet tab red. Any other value leaves B5 empty.
                        if (sendWaybillModels[j].IsSeparateCustomsClearance=="0")
                        {
                            SeparateCustomsClearance = "不需要单独清关";
                        }
                        else if (sendWaybillModels[j].IsSeparateCustomsClearance == "1")
                        {
                            SeparateCustomsClearance = "单独清关(UEN:"+sendWaybillModels[j].UEN+",公司:"+ sendWaybillModels[j].UENCOMPANY + ")";
                            Style style2 = worksheet.Cells[4, 1].GetStyle();
                            style2.Font.Color = System.Drawing.Color.Red;
                            worksheet.Cells[4, 1].SetStyle(style2);
                            worksheet.TabColor = Color.Red;
                        }
                        else if (sendWaybillModels[j].IsSeparateCustomsClearance == "2")
                        {
                            SeparateCustomsClearance = "请跟客户确认是否单独清关";
                        }
                        worksheet.Cells[4, 1].PutValue(SeparateCustomsClearance);
                        // Non-empty currency symbols are wrapped in parentheses and empty ones
                        // become "". This is done on the caller's models, so the wrapped values
                        // remain on them afterwards.
                        if (string.IsNullOrEmpty(sendWaybillModels[j].XFSYFSysbol)) sendWaybillModels[j].XFSYFSysbol = ""; else sendWaybillModels[j].XFSYFSysbol = "(" + sendWaybillModels[j].XFSYFSysbol + ")";
                        if (string.IsNullOrEmpty(sendWaybillModels[j].YFSysbol)) sendWaybillModels[j].YFSysbol = ""; else sendWaybillModels[j].YFSysbol = "(" + sendWaybillModels[j].YFSysbol + ")";
                        if (string.IsNullOrEmpty(sendWaybillModels[j].QGFSysbol)) sendWaybillModels[j].QGFSysbol = ""; else sendWaybillModels[j].QGFSysbol = "(" + sendWaybillModels[j].QGFSysbol + ")";
                        worksheet.Cells[5, 0].PutValue("费用 \n " + sendWaybillModels[j].XFSYFSysbol);
                        // The red style is copied from C6 before any fee cell is written. Each fee
                        // cell that gets it therefore takes C6's whole formatting with a red font.
                        style1 = worksheet.Cells[5, 2].GetStyle();
                        style1.Font.Color = System.Drawing.Color.Red;
                        worksheet.Cells[5, 1].PutValue("GST:" + sendWaybillModels[j].XFSYFSysbol + " \n " + Tax.ToString("0.00"));   //GST税
                        // A fee cell is only turned red when its amount is above zero; zero fees
                        // keep the template's formatting.
                        if(Tax > decimal.Zero)
                        {
                            worksheet.Cells[5, 1].SetStyle(style1);
                        }
                        worksheet.Cells[5, 2].PutValue("Carriage:" + sendWaybillModels[j].YFSysbol + " \n " + Freight.ToString("0.00"));
                        if (Freight > decimal.Zero)
                        {
                            worksheet.Cells[5, 2].SetStyle(style1);
                        }

                        worksheet.Cells[5, 3].PutValue("Permit:" + sendWaybillModels[j].QGFSysbol + " \n " + CustomsClearanceFee.ToString("0.00"));
                        if (CustomsClearanceFee > decimal.Zero)
                        {
                            worksheet.Cells[5, 3].SetStyle(style1);
                        }

                        // The other-fee label reuses the freight symbol (YFSysbol), and the total
                        // label uses the XFSYFSysbol symbol.
                        worksheet.Cells[5, 4].PutValue("Other Fee:" + sendWaybillModels[j].YFSysbol + " \n " + OtherFee.ToString("0.00"));
                        if (OtherFee > decimal.Zero)
                        {
                            worksheet.Cells[5, 4].SetStyle(style1);
                        }

                        worksheet.Cells[5, 5].PutValue("总金额 \n " + sendWaybillModels[j].XFSYFSysbol);// 总价钱
                        worksheet.Cells[5, 6].PutValue(Amount.ToString("0.00"));
                        if (Amount > decimal.Zero)
                        {
                            worksheet.Cells[5, 6].SetStyle(style1);
                        }
                        #endregion

                        #region 明细
                        //拼写序号  
                        DataTable dt1 = new System.Data.DataTable();
                        dt1.Columns.Add("seq", typeof(string));        //序号
                        dt1.Columns.Add("DeclareName", typeof(string));    //品名
                        dt1.Columns.Add("QTY", typeof(string));   //数量
                        dt1.Columns.Add("Price", typeof(string));      //单价
                        dt1.Columns.Add("Amount", typeof(string));   //总价
                        dt1.Columns.Add("Weight", typeof(string));      //重量
                        dt1.Columns.Add("Remarks", typeof(string));      //备注

                        int DeclareQTY = 0;
                        Decimal DeclareAmount = 0;

                        var currencystr = "";
                        // Each declared item becomes one numbered detail row (seq from 1). Weight
                        // and Remarks are left blank for the template's columns F and G.
                        if (sendWaybillModels[j].DeclareCollection.Count > 0)
                        {
                            for (var i = 0; i < sendWaybillModels[j].DeclareCollection.Count; i++)
                            {
                        
                                DataRow dr = dt1.NewRow();
                                dr["seq"] = i + 1;
                                dr["DeclareName"] = sendWaybillModels[j].DeclareCollection[i].DeclareName;
                                dr["QTY"] = sendWaybillModels[j].DeclareCollection[i].QTY;
                                // Price and Amount are converted to decimal and formatted to two
                                // decimals, so 3.5 becomes "3.50". Non-numeric values throw.
                                dr["Price"] = Convert.ToDecimal(sendWaybillModels[j].DeclareCollection[i].Price).ToString("0.00");
                                dr["Amount"] = Convert.ToDecimal(sendWaybillModels[j].DeclareCollection[i].Amount).ToString("0.00");
                                dr["Weight"] = "";
                                dr["Remarks"] = "";

                                DeclareQTY += Convert.ToInt32(sendWaybillModels[j].DeclareCollection[i].QTY);
                                DeclareAmount += Convert.ToDecimal(sendWaybillModels[j].DeclareCollection[i].Amount);
                                // The currency label is taken from the first item. A later item
                                // only replaces it while the value is still an empty string.
                                if (currencystr == "")
                                {
                                    currencystr = sendWaybillModels[j].DeclareCollection[i].CurrencyName;
                                }

                                dt1.Rows.Add(dr);
                            }
                        }


                        worksheet.Cells[6, 3].PutValue("单价 \n UNIT PRICE(" + currencystr + ")");
                        worksheet.Cells[6, 4].PutValue("金额 \n TOTAL(" + currencystr + ")");

                        // I1 is the item count and places the totals row below the detail rows.
                        int I1 = sendWaybillModels[j].DeclareCollection.Count;

                        //把数据填充进去   ImportDataTable 方法导入DataTable，并设置导入位置 A8
                        worksheet.Cells.ImportDataTable(dt1, false, "A8");  //A8

                        // The totals go to row index 8 + count, with the summed quantity in column
                        // C and the summed amount, formatted to two decimals, in column E. With 3
                        // items that is row index 11.
                        worksheet.Cells[8 + I1, 2].PutValue(DeclareQTY);
                        worksheet.Cells[8 + I1, 4].PutValue(DeclareAmount.ToString("0.00"));
                        #endregion
                    }
                }

              

                string fileName = Path.GetFileName(ExportPath);
                string extension = Path.GetExtension(ExportPath);
                k = ExportPath.Replace(extension, ".xlsx");
                // Sheet 0 of the template is dropped just before saving, so the file contains only
                // the per-waybill invoice pages.
                workbook.Worksheets.RemoveAt(0);
                workbook.Save(k);

            }
            catch (Exception error)
            {
                throw error;
            }

            return k;

        }

        /// <summary>
        /// 金边交接清单打印
        /// </summary>
        /// <param name="TemplatePath">模板路径</param>
        /// <param name="ExportPath">导出路径</param>
        /// <returns></returns>
        public static string PrintJinbianHandoverList(UserSession userSession, string TemplatePath, string ExportPath, List<WayBillDeclarationModel> wayBillVolumeModels)
        {
            // Holds the returned path and is assigned only when the workbook is saved.
            string k = "";
            try
            {
                //模板路径
                string url = TemplatePath;

                //实例化一个Workbook类
                Workbook workbook = new Workbook(url);

                //获取第一个工作表单 sheet1
                Worksheet worksheet = workbook.Worksheets[0];

                // Column order is the sheet order from A: Index, Number, CompanyName, Marks,
                // GoodsName, QTY, ChargeVolume, Weight, Volume (dimensions), PaymentMethod,
                // add-order remarks, ActualPayment, Address, Consignees, Tel and change remarks.
                DataTable dtElect = new DataTable();

                dtElect.Columns.Add("Index", typeof(string));        //序号
                dtElect.Columns.Add("Number", typeof(string));    //运单号
                dtElect.Columns.Add("CompanyName", typeof(string));    //客户名称
                dtElect.Columns.Add("Marks", typeof(string));      //唛头
                dtElect.Columns.Add("GoodsName", typeof(string));      //品名
                dtElect.Columns.Add("QTY", typeof(string));      //件数
                dtElect.Columns.Add("ChargeVolume", typeof(string));      //体积
                dtElect.Columns.Add("Weight", typeof(string));      //重量(kg)
                dtElect.Columns.Add("Volume", typeof(string));      //尺寸(长L+宽W+高H)(cm)
                dtElect.Columns.Add("PaymentMethod", typeof(string));      //支付方式
                dtElect.Columns.Add("Remarks_zd", typeof(string));      //增单备注
                dtElect.Columns.Add("ActualPayment", typeof(string));      //实付款
                dtElect.Columns.Add("Address", typeof(string));      //收件人地址
                dtElect.Columns.Add("Consignees", typeof(string));      //收件人姓名
                dtElect.Columns.Add("Tel", typeof(string));      //收件人电话号码
                dtElect.Columns.Add("Remarks_yd", typeof(string));      //异动备注


                //拼写序号
                int I = 1;
                // These total accumulators are declared but nothing is summed into them, and no
                // totals row is written for this list.
                int QTY = 0;
                Decimal Volume = 0;
                Decimal Weight = 0;
                // A null or empty list produces an empty table, so the template is saved with only
                // its header.
                if (wayBillVolumeModels != null && wayBillVolumeModels.Count > 0)
                {
                    for (var i = 0; i < wayBillVolumeModels.Count; i++)
                    {
                        DataRow dr = dtElect.NewRow();
                        // Index numbers rows from 1; values are copied as-is, with no numeric
                        // conversion or formatting.
                        dr["Index"] = i + I;
                        dr["Number"] = wayBillVolumeModels[i].Number;
                        dr["Marks"] = wayBillVolumeModels[i].Marks;
                        dr["GoodsName"] = wayBillVolumeModels[i].GoodsName;
                        dr["QTY"] = wayBillVolumeModels[i].QTY;
                        dr["Volume"] = wayBillVolumeModels[i].Volume;
                        dr["ChargeVolume"] = wayBillVolumeModels[i].ChargeVolume;
                        dr["Weight"] = wayBillVolumeModels[i].Weight;
                        dr["PaymentMethod"] = wayBillVolumeModels[i].PaymentMethod;
                        dr["Remarks_zd"] = wayBillVolumeModels[i].Remarks_zd;

                        dr["Address"] = wayBillVolumeModels[i].Address;
                        dr["Consignees"] = wayBillVolumeModels[i].Consignees;
                        dr["Tel"] = wayBillVolumeModels[i].Tel;
                        dr["Remarks_yd"] = wayBillVolumeModels[i].Remarks_yd;

                        dr["ActualPayment"] = wayBillVolumeModels[i].ActualPayment;
                        dr["CompanyName"] = wayBillVolumeModels[i].CompanyName;
                        dtElect.Rows.Add(dr);
                    }
                }
                I = wayBillVolumeModels == null ? 0 : wayBillVolumeModels.Count;
                //把数据填充进去   ImportDataTable 方法导入DataTable，并设置导入位置 A2
                worksheet.Cells.ImportDataTable(dtElect, false, "A2");
            

                string fileName = Path.GetFileName(ExportPath);
                string extension = Path.GetExtension(ExportPath);
                k = ExportPath.Replace(extension, ".xlsx");
                // The output path is ExportPath with its extension replaced by .xlsx.
                workbook.Save(k);

            }
            catch (Exception error)
            {
                throw error;
            }

            return k;

        }

        /// <summary>
        /// 商业发票打印
        /// </summary>
        /// <param name="TemplatePath">模板路径</param>
        /// <param name="ExportPath">导出路径</param>
        /// <returns></returns>
        public static string PrintCommercialInvoiceList_XC(UserSession userSession, string TemplatePath, string ExportPath, List<SendWaybillModel> sendWaybillModels, List<SendWaybillModel> sendWaybillModels_i)
        {
            // Holds the returned path, set just before the workbook is saved.
            string k = "";
            try
            {
                //模板路径
                string url = TemplatePath;

                //实例化一个Workbook类
                Workbook workbook = new Workbook(url);


                // As in the other invoice method, sheet 1 is copied so each waybill in
                // sendWaybillModels gets sheet j + 1. Sheet 0 is kept here as a summary sheet
                // filled from sendWaybillModels_i.
                if (sendWaybillModels.Count > 0)
                {
                    for (int i = 1; i < sendWaybillModels.Count; i++)
                    {
                        int index2 = workbook.Worksheets.AddCopy(1);
                    }
                }
                else
                {
                    workbook.Worksheets.RemoveAt(1);
                }

                // A shared workbook style (bold 18pt black text on solid yellow, centred, thin
                // borders) marks the subtotal rows on the summary sheet and the summary row on
                // each invoice sheet.
                Aspose.Cells.Style style = null;
                int index = workbook.Styles.Add();
                style = workbook.Styles[index];
                style.Font.Color = Color.Black;
                style.Font.Size = 18;
                style.ForegroundColor = Color.Yellow;
                style.Pattern = BackgroundType.Solid;
                style.Font.IsBold = true;
                style.HorizontalAlignment = TextAlignmentType.Center;
                style.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                style.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                style.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                style.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                // The summary sheet is filled only when there are item lines. Its name, InsideNO,
                // loading date and currency headers all come from the first item line.
                if (sendWaybillModels_i.Count>0)
                {
                    Aspose.Cells.Worksheet worksheet = workbook.Worksheets[0];
                    worksheet.Name = sendWaybillModels_i[0].InsideNO;
                    worksheet.Cells[1, 1].PutValue(sendWaybillModels_i[0].InsideNO);
                    worksheet.Cells[1, 7].PutValue(sendWaybillModels_i[0].LoadingDate);
                    worksheet.Cells[2, 5].PutValue($"单价  \r\n UNIT PRICE({sendWaybillModels_i[0].CurrencyNumber})");
                    worksheet.Cells[2, 6].PutValue($"金额 \r\nTOTAL({sendWaybillModels_i[0].CurrencyNumber})");
                    System.Data.DataTable dtElect = new DataTable();
                    dtElect.Columns.Add("ShippingMarksNumber", typeof(string));        //唛头
                    dtElect.Columns.Add("GoodsName", typeof(string));    //品名
                    dtElect.Columns.Add("OuterPackages", typeof(string));      //外包装
                    dtElect.Columns.Add("QTY", typeof(string));      //数量
                    dtElect.Columns.Add("Price", typeof(string));      //单价
                    // Amount is typed decimal, so the rounded amounts go into the cells as
                    // numbers, while the other columns are strings.
                    dtElect.Columns.Add("Amount", typeof(decimal));      //金额
                    dtElect.Columns.Add("Weight", typeof(string));      //实重
                    dtElect.Columns.Add("Remarks", typeof(string));      //备注

                    //拼写序号
                    int I = 1;
                    int QTY = 0;
                    decimal Amount = 0;
                    int QTY1 = 0;
                    decimal Amount1 = 0;
                    string TagMarks = "";
                    List<int> index2 = new List<int>();
                    // aa counts subtotal rows already added, offset by -1. i + aa then gives the
                    // position, minus one, that a new subtotal row takes in the table; the +4 used
                    // when styling makes up that difference.
                    int aa = -1;
                    for (int i = 0; i < sendWaybillModels_i.Count; i++)
                    {
                        #region 小计行
                        // A subtotal row closes a group whenever the mark differs from the
                        // previous line's mark. Only consecutive lines are grouped, so a mark that
                        // reappears later starts a new group with its own subtotal.
                        if (i >= 1 && sendWaybillModels_i[i].ShippingMarksNumber != TagMarks)
                        {
                            // For one particular LoginCompany value no subtotal rows are added or
                            // styled, and the summary lists only item lines.
                            if (userSession.LoginCompany != "利明")
                            {
                                DataRow dr1 = dtElect.NewRow();
                                dr1["ShippingMarksNumber"] = sendWaybillModels_i[i-1].ShippingMarksNumber;
                                // The subtotal row takes the previous line's waybill QTY as outer
                                // packages, the group's summed declared quantity as QTY, and its
                                // currency code in the Price column.
                                dr1["OuterPackages"] = sendWaybillModels_i[i - 1].QTY;
                                dr1["QTY"] = QTY1;
                                dr1["Price"] = sendWaybillModels_i[i - 1].CurrencyNumber;
                                dr1["Amount"] = Amount1; //返回2位小数                          
                                // Remarks concatenate the subtotal amount's text with the group's
                                // remarks without a separator; for example 120.50 and "ok" give
                                // "120.50ok".
                                dr1["Remarks"] = (Amount1.ToString()+ sendWaybillModels_i[i - 1].Remarks);
                                index2.Add(i+ aa);
                                aa += 1;
                                // The group accumulators are reset only when a subtotal row is
                                // written.
                                Amount1 = 0;
                                QTY1 = 0;
                                dtElect.Rows.Add(dr1);
                            }                              
                        }
                        #endregion
                        // The current mark is remembered to detect the next group change.
                        TagMarks = sendWaybillModels_i[i].ShippingMarksNumber;
                        DataRow dr = dtElect.NewRow();
                        dr["ShippingMarksNumber"] = sendWaybillModels_i[i].ShippingMarksNumber;
                        dr["GoodsName"] = sendWaybillModels_i[i].DeclareName;
                        dr["OuterPackages"] = sendWaybillModels_i[i].OutQTY;
                        dr["Price"] = sendWaybillModels_i[i].Price;
                        dr["QTY"] = sendWaybillModels_i[i].DeclareQTY;
                        // Each line's amount is rounded to two decimals before display and before
                        // being added to the group subtotal, so the subtotal matches the shown
                        // figures.
                        dr["Amount"] = Math.Round(Convert.ToDecimal(sendWaybillModels_i[i].Amount),2); //返回2位小数
                        dr["Weight"] = "";
                        dr["Remarks"] = "";
                        QTY += Convert.ToInt32(sendWaybillModels_i[i].DeclareQTY);
                        Amount += Convert.ToDecimal(sendWaybillModels_i[i].Amount);
                        QTY1 += Convert.ToInt32(sendWaybillModels_i[i].DeclareQTY);
                        // Amount1 sums the rounded amounts of the current group. The unrounded sum
                        // in Amount is kept separately and is not written.
                        Amount1 += Math.Round(Convert.ToDecimal(sendWaybillModels_i[i].Amount), 2);

                        dtElect.Rows.Add(dr);

                        #region 小计行
                        // After the last line the final group is closed with its own subtotal row.
                        if (i == sendWaybillModels_i.Count-1)
                        {
                            if (userSession.LoginCompany != "利明")
                            {
                                DataRow dr1 = dtElect.NewRow();
                                dr1["ShippingMarksNumber"] = sendWaybillModels_i[i].ShippingMarksNumber;
                                dr1["OuterPackages"] = sendWaybillModels_i[i].QTY;
                                dr1["QTY"] = QTY1;
                                dr1["Price"] = sendWaybillModels_i[i].CurrencyNumber;
                                dr1["Amount"] = Amount1; //返回2位小数                          
                                dr1["Remarks"] = (Amount1.ToString() + sendWaybillModels_i[i].Remarks);
                                // At this point the last item row sits at table index i + aa + 1.
                                // The subtotal takes the next row, and recording i + aa + 1 maps
                                // it to worksheet row 4 + that value.
                                index2.Add(i +aa + 1);
                                dtElect.Rows.Add(dr1);
                            }
                                
                        }
                        #endregion
                    }

                    I = sendWaybillModels_i.Count;                    
                    //把数据填充进去   ImportDataTable 方法导入DataTable，并设置导入位置 A4
                    worksheet.Cells.ImportDataTable(dtElect, false, "A4");

                    // Each recorded subtotal row gets the yellow style on columns A through G.
                    for(int i =0; i< index2.Count; i++)
                    {
                        if (userSession.LoginCompany != "利明")
                        {
                            worksheet.Cells[4 + index2[i], 0].SetStyle(style);
                            worksheet.Cells[4 + index2[i], 1].SetStyle(style);
                            worksheet.Cells[4 + index2[i], 2].SetStyle(style);
                            worksheet.Cells[4 + index2[i], 3].SetStyle(style);
                            worksheet.Cells[4 + index2[i], 4].SetStyle(style);
                            worksheet.Cells[4 + index2[i], 5].SetStyle(style);
                            worksheet.Cells[4 + index2[i], 6].SetStyle(style);
                        }
 
                    }
                }

                // Sheet j + 1 is the copied invoice page for waybill j.
                if (sendWaybillModels.Count > 0)
                {
                    for (int j = 0; j < sendWaybillModels.Count; j++)
                    {
                        //获取工作表单
                        Worksheet worksheet = workbook.Worksheets[j + 1];
                        // Sheet names are cut to 31 characters and carry a "(n)" suffix only when
                        // another sheet already has the same name.
                        string sheetName = (sendWaybillModels[j].ShippingMarksNumber == null ? "客户" : RemoveSpecialCharacter(sendWaybillModels[j].ShippingMarksNumber, "-"));
                        // The mark, or a default label when null, is first cut without a suffix.
                        sheetName = CutSheetName(sheetName, "");
                        // The name is compared case-insensitively with every other sheet's current
                        // name, including copies not yet renamed. On the first clash the index
                        // suffix is added and the search stops.
                        for (int s = 0; s < workbook.Worksheets.Count; s++)
                        {
                            if (s != j + 1 && string.Equals(workbook.Worksheets[s].Name, sheetName, StringComparison.OrdinalIgnoreCase))
                            {
                                string nameSuffix = "(" + (j + 1).ToString() + ")";
                                sheetName = CutSheetName(sheetName, nameSuffix);
                                break;
                            }
                        }
                        worksheet.Name = sheetName;

                        #region 赋值
                        //设置值
                        worksheet.Cells[1, 1].PutValue(sendWaybillModels[j].InsideNO);
                        worksheet.Cells[1, 6].PutValue(sendWaybillModels[j].LoadingDate);
                        // The header cells are B2 (InsideNO), G2 (loading date), B3 (mark), B4
                        // (ship address), G4 (UEN and company, two spaces apart), G5 (QTY) and B6
                        // (remarks). The price and amount headers in D7 and E7 carry the waybill's
                        // currency code.
                        worksheet.Cells[2, 1].PutValue(sendWaybillModels[j].ShippingMarksNumber);
                        worksheet.Cells[6, 3].PutValue($"单价  \r\n UNIT PRICE({sendWaybillModels[j].CurrencyNumber})");
                        worksheet.Cells[6, 4].PutValue($"金额 \r\nTOTAL({sendWaybillModels[j].CurrencyNumber})");
                        worksheet.Cells[3, 1].PutValue(sendWaybillModels[j].ShipAddress);
                        worksheet.Cells[3, 6].PutValue(sendWaybillModels[j].UEN + "  " + sendWaybillModels[j].CompanyName);
                         worksheet.Cells[4, 6].PutValue(sendWaybillModels[j].QTY);
                        worksheet.Cells[5, 1].PutValue(sendWaybillModels[j].Remarks);
                       
                        #endregion

                        #region 明细
                        //拼写序号  
                        System.Data.DataTable dtElect = new DataTable();
                        dtElect.Columns.Add("No", typeof(string));        //序号
                        dtElect.Columns.Add("GoodsName", typeof(string));    //品名
                        dtElect.Columns.Add("QTY", typeof(string));      //数量
                        dtElect.Columns.Add("Price", typeof(string));      //单价
                        dtElect.Columns.Add("Amount", typeof(string));      //金额
                        dtElect.Columns.Add("Weight", typeof(string));      //实重
                        dtElect.Columns.Add("Remarks", typeof(string));      //备注

                        int I = 1;
                        int QTY = 0;
                        decimal Amount = 0;
                        int QTY1 = 0;
                        decimal Amount1 = 0;
                        List<int> index2 = new List<int>();
                        // Items are numbered from 1. After the last item a summary row with the
                        // fixed total label, the summed quantity and the summed rounded amounts is
                        // appended, so the table holds count + 1 rows.
                        if (sendWaybillModels[j].DeclareCollection.Count > 0)
                        {
                            for (int i = 0; i < sendWaybillModels[j].DeclareCollection.Count; i++)
                            {

                                DataRow dr = dtElect.NewRow();
                                // "NO" resolves to the "No" column through DataTable's
                                // case-insensitive column lookup.
                                dr["NO"] = i + I;
                                dr["GoodsName"] = sendWaybillModels[j].DeclareCollection[i].DeclareName;
                                dr["Price"] = sendWaybillModels[j].DeclareCollection[i].Price;
                                dr["QTY"] = sendWaybillModels[j].DeclareCollection[i].QTY;
                                // Amount is read through .Value, so every item needs a non-null
                                // Amount here. The rounded decimal is stored as text in the string
                                // column.
                                dr["Amount"] = Math.Round(sendWaybillModels[j].DeclareCollection[i].Amount.Value, 2); //返回2位小数
                                dr["Weight"] = "";
                                dr["Remarks"] = "";
               
                                QTY += Convert.ToInt32(sendWaybillModels[j].DeclareCollection[i].QTY);
                                Amount += Convert.ToDecimal(sendWaybillModels[j].DeclareCollection[i].Amount);

                                QTY1 += Convert.ToInt32(sendWaybillModels[j].DeclareCollection[i].QTY);
                                // QTY1 and Amount1 feed the summary row; Amount1 adds the
                                // two-decimal rounded values.
                                Amount1 += Math.Round(Convert.ToDecimal(sendWaybillModels[j].DeclareCollection[i].Amount), 2);

                                dtElect.Rows.Add(dr);

                                if (i == sendWaybillModels[j].DeclareCollection.Count -1)
                                {
                                    DataRow dr1 = dtElect.NewRow();
                                    dr1["GoodsName"] = "汇总";
                                    dr1["QTY"] = QTY1;
                                    dr1["Amount"] = Amount1; //返回2位小数
                                    dtElect.Rows.Add(dr1);

                                }

                            }
                        }

                        I = sendWaybillModels[j].DeclareCollection.Count;
                        //把数据填充进去   ImportDataTable 方法导入DataTable，并设置导入位置 A8
                        worksheet.Cells.ImportDataTable(dtElect, false, "A8");  //A8


                        // The import starts at A8 (row index 7), so with 3 items the item rows are
                        // 7 to 9 and the summary is row 10 = 8 + 3 - 1. Columns B to E of that row
                        // take the yellow style. With no items this styles row index 7 instead.
                        worksheet.Cells[8 + I - 1, 1].SetStyle(style);
                        worksheet.Cells[8 + I - 1, 2].SetStyle(style);
                        worksheet.Cells[8 + I - 1, 3].SetStyle(style);
                        worksheet.Cells[8 + I - 1, 4].SetStyle(style);
                        #endregion
                    }                 
                }

                string fileName = Path.GetFileName(ExportPath);
                string extension = Path.GetExtension(ExportPath);
                k = ExportPath.Replace(extension, ".xlsx");
                // The file is saved as ExportPath with its extension replaced by .xlsx, keeping
                // sheet 0 as the summary.
                workbook.Save(k);

            }
            catch (Exception error)
            {
                throw error;
            }

            return k;

        }

        /// <summary>
        /// 商业发票打印
        /// </summary>
        /// <param name="TemplatePath">模板路径</param>
        /// <param name="ExportPath">导出路径</param>
        /// <returns></returns>
        public static string PrintCommercialInvoiceList_ZX(UserSession userSession, string TemplatePath, string ExportPath, List<SendWaybillModel> sendWaybillModels)
        {
            // Holds the returned path, assigned when the workbook is saved.
            string k = "";
            try
            {
                //模板路径
                string url = TemplatePath;

                //实例化一个Workbook类
                Workbook workbook = new Workbook(url);

                // No sheets are copied here: the template must already contain sheet j + 1 for
                // every waybill j, or the index lookup fails. Sheet 0 is left in the saved file.
                if (sendWaybillModels.Count > 0)
                {
                    for (int j = 0; j < sendWaybillModels.Count; j++)
                    {
                        //获取工作表单
                        Worksheet worksheet = workbook.Worksheets[j + 1];
                        string markName = (sendWaybillModels[j].ShippingMarksNumber == null ? "唛头" : RemoveSpecialCharacter(sendWaybillModels[j].ShippingMarksNumber, "-"));
                        string suffix = "(" + (j + 1).ToString() + ")";
                        // The name always carries the "(n)" suffix, and CutSheetName fits mark
                        // plus suffix into the sheet name.
                        worksheet.Name = CutSheetName(markName, suffix);
                        #region 赋值
                        //设置值
                        worksheet.Cells[1, 1].PutValue(sendWaybillModels[j].InsideNO);
                        // The header cells are B2 (InsideNO), I2 (loading date), B3 (mark), I3
                        // (reference), B4 (ship address) and I4 (UEN and company).
                        worksheet.Cells[1, 8].PutValue(sendWaybillModels[j].LoadingDate);
                        worksheet.Cells[2, 1].PutValue(sendWaybillModels[j].ShippingMarksNumber);
                        // The serial number keeps the text before the first '.' and is padded to
                        // two digits, so 3 becomes "03" while 12 stays "12". I3 then reads
                        // InsideNO + "_" + that, for example "X1_03".
                        string sernum = sendWaybillModels[j].SerialNumber.ToString().Split('.')[0];
                        sernum = sernum.Length < 2 ? "0" + sernum : sernum;
                        worksheet.Cells[2, 8].PutValue(sendWaybillModels[j].InsideNO+"_"+ sernum);
                        worksheet.Cells[3, 1].PutValue(sendWaybillModels[j].ShipAddress);
                        worksheet.Cells[3, 8].PutValue(sendWaybillModels[j].UEN + "  " + sendWaybillModels[j].CompanyName);
                        #endregion

                        #region 明细
                        //拼写序号  
                        System.Data.DataTable dtElect = new DataTable();
                        dtElect.Columns.Add("ShippingMarksNumber", typeof(string));        //唛头
                        dtElect.Columns.Add("GoodsName", typeof(string));    //品名
                        dtElect.Columns.Add("GoodsEnName", typeof(string));    //英文品名
                        dtElect.Columns.Add("OuterPackages", typeof(string));      //外包装
                        dtElect.Columns.Add("Price", typeof(string));      //单价
                        dtElect.Columns.Add("QTY", typeof(string));      //数量
                        dtElect.Columns.Add("Amount", typeof(string));      //金额
                        dtElect.Columns.Add("Weight", typeof(string));      //实重
                        dtElect.Columns.Add("Remarks", typeof(string));      //备注

                        //拼写序号
                        int I = 1;
                        int QTY = 0;
                        Decimal Amount = 0;
                        // Each declared item becomes a row that repeats the waybill's mark in
                        // column A. Chinese and English names, outer packages, price, quantity and
                        // amount fill columns B to G as given.
                        if (sendWaybillModels[j].DeclareCollection.Count > 0)
                        {
                            for (var i = 0; i < sendWaybillModels[j].DeclareCollection.Count; i++)
                            {
                                DataRow dr = dtElect.NewRow();
                                dr["ShippingMarksNumber"] = sendWaybillModels[j].ShippingMarksNumber;
                                dr["GoodsName"] = sendWaybillModels[j].DeclareCollection[i].DeclareName;
                                dr["GoodsEnName"] = sendWaybillModels[j].DeclareCollection[i].DeclareEnName;
                                dr["OuterPackages"] = sendWaybillModels[j].DeclareCollection[i].OutQTY;
                                dr["Price"] = sendWaybillModels[j].DeclareCollection[i].Price;
                                dr["QTY"] = sendWaybillModels[j].DeclareCollection[i].QTY;
                                dr["Amount"] = sendWaybillModels[j].DeclareCollection[i].Amount;
                                dr["Weight"] = "";
                                dr["Remarks"] = "";

                                QTY += Convert.ToInt32(sendWaybillModels[j].DeclareCollection[i].QTY);
                                // QTY and Amount sum over the items and are written once as the
                                // totals row.
                                Amount += Convert.ToDecimal(sendWaybillModels[j].DeclareCollection[i].Amount);

                                dtElect.Rows.Add(dr);
                            }
                        }

                        I = sendWaybillModels[j].DeclareCollection.Count;
                        //把数据填充进去   ImportDataTable 方法导入DataTable，并设置导入位置 A7
                        worksheet.Cells.ImportDataTable(dtElect, false, "A7");
                        // The import starts at A7 (row index 6), so the totals go to row index 7 +
                        // count. QTY goes in column F and the unrounded amount sum in column G,
                        // matching the item columns; with 4 items that is row index 11.
                        worksheet.Cells[7 + I, 5].PutValue(QTY);
                        worksheet.Cells[7 + I, 6].PutValue(Amount);
                        #endregion
                    }
                }

                string fileName = Path.GetFileName(ExportPath);
                string extension = Path.GetExtension(ExportPath);
                k = ExportPath.Replace(extension, ".xlsx");
                // The output path is ExportPath with its extension replaced by .xlsx.
                workbook.Save(k);

            }
            catch (Exception error)
            {
                throw error;
            }

            return k;

        }
    }

}
