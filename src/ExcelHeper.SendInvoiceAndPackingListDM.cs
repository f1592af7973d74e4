/*
 * Builds the delivery invoice and packing-list workbooks for a set of waybills, and spells a
 * ringgit amount out in words. Both export methods group the waybills by distinct (Marks,
 * InsideNO, CompanyId) key and copy the template's first sheet once per group. They then fill each
 * copy with company header data, consignee or sender details, one data row per waybill or per
 * volume entry, and a totals row. Company logos are downloaded once per company before any sheet
 * is filled, and reused by every sheet for that company. ConvertToRinggitAndSen splits an amount
 * into ringgit and sen and passes each part to the recursive ConvertNumberToWords.
 */
using Aspose.Cells;
using Aspose.Cells.Drawing;
using Aspose.Words;
using ICSharpCode.SharpZipLib.Zip;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using NPOI.SS.Formula;
using NPOI.SS.Formula.Functions;
using NPOI.SS.UserModel;
using NPOI.XWPF.UserModel;
using Org.BouncyCastle.Tls;

using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Mail;
using System.Web;
using System.Windows;
using MIROVIA.Services.LY.DAL.ToolDAL;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using static System.Net.Mime.MediaTypeNames;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        #region 新增发票和装箱单


        //简体发票
        /// <summary>
        /// 导出送货发票
        /// </summary>
        /// <param name="userSession"></param>
        ///
        public static string ExportSendInvoice_DM(UserSession userSession   , string TemplatePath, string ExportPath, List<SendWaybillModel> containerSendWayBills, ToolClass.ExportType exportType = ToolClass.ExportType.Excel)
        {
            // Receives only the saved file's name, not its full path; the caller has to know the
            // export folder.
            string url = "";

            // Any failure inside is rethrown to the caller, so a single bad group stops the whole
            // export and no file is saved.
            try
            {


                ////创建新工作簿
                Workbook newWorkbook = new Workbook();

                //清空
                newWorkbook.Worksheets.Clear();

                // 加载模板
                Workbook workbook = new Workbook(TemplatePath);


                //获取所有的唛头
                var newList = containerSendWayBills.Where(item => item.Marks != null).Select(item => new gp<string, string, long>(item.Marks ?? string.Empty, item.InsideNO ?? string.Empty, item.CompanyId ?? 0)).Distinct().OrderBy(e => e.Marks).ToList();

                // Waybills with a null CompanyId are left out of the company query, though their
                // groups still exist under CompanyId 0 and later fail the company lookup.
                List<long> companyIds = containerSendWayBills.Where(e => e.CompanyId != null).Select(e => (long)e.CompanyId).Distinct().ToList();

                //获取公司信息
                List<V_CompanyExtendModel> companyInfos = BaseDataDALHelper.QueryCompanyExtends(companyIds);

                logger.Info("companyInfos报错");

                // Each logo is fetched once here and stored on the company object, so every sheet
                // for that company reuses the same bytes.
                foreach (var item in companyInfos)
                {
                    if (string.IsNullOrWhiteSpace(item.Logo) == false)
                    {
                        // The object key is the last '/'-separated segment of the stored logo
                        // path, e.g. "a/b/logo.png" gives "logo.png".
                        var logoPath = item.Logo.Split('/');
                        string logoKey = logoPath[logoPath.Length - 1].ToString();

                        item.LogoByte = CustomsOssHelper.GetObjectByte(logoKey);
                    }
                }

                logger.Info("newList 报错");

                //创建新表格
                for (int i = 0; i < newList.Count; i++)
                {
                    // 获取第一个简体表格
                    var sourceSheet = workbook.Worksheets[0];

                    // Pass one creates one sheet per group, each a copy of template sheet 0; pass
                    // two indexes these sheets in the same order as newList.
                    var sheet = newWorkbook.Worksheets.Add($"Sheet{i + 1}");

                    sheet.Copy(sourceSheet);
                }

                string ImportFolderPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                string FolderPath = $@"{ImportFolderPath}\{ExportFilePath.PeersPath}";

                // Sheet i belongs to group i, because both passes walk newList in the same order.
                for (int i = 0; i < newList.Count; i++)
                {
                    Worksheet sheet = newWorkbook.Worksheets[i];

                    // The suffix "-(i+1)" keeps sheet names distinct when two marks clean up to
                    // the same text.
                    sheet.Name = CutSheetName(RemoveSpecialCharacter(newList[i].Marks, "-"), "-" + (i + 1));


                    // The null-coalescing here matches the key built for newList, so waybills with
                    // a null InsideNO or CompanyId still fall into the group whose key holds "" or
                    // 0.
                    var models = containerSendWayBills.Where(w => w.Marks == newList[i].Marks && (w.InsideNO ?? string.Empty) == newList[i].InsideNO && (w.CompanyId ?? 0) == newList[i].CompanyId).ToList();

                    // Logs the group index, the first waybill number and the group key as JSON, as
                    // a progress marker before the sheet is filled.
                    logger.Info("models 报错" + i + "单号" + models[0].Number + "行" + StringUtils.JsonToString(newList[i]));

                    //准备数据绑定

                    DataTable WayBillTable = new DataTable
                    {
                        Columns =
                        {
                            "No",
                            "PARCEL NO",
                            "",
                            "PCS",

                            "LENGTH",
                            "WIDTH",
                            "HEIGHT",
                            "TOTAL",
                            "Weight",

                            "AMOUNT"
                        }
                    };

                    //绑定数据源
                    if (models != null && models.Count > 0)
                    {

                        // Running totals for the footer row: total is the volume column,
                        // TotalWeight covers only KG-unit rows, totalQTY is pieces, and
                        // TotalQuantity is the sum of Freight written to the amount column.
                        decimal total = 0;
                        decimal TotalWeight = 0;
                        long totalQTY = 0;
                        decimal TotalQuantity = 0;

                        // No is a 1-based running number, one per waybill.
                        long index = 1;
                        foreach (var item in models)
                        {

                            DataRow newRow = WayBillTable.NewRow();


                            newRow["No"] = index;
                            newRow["PARCEL NO"] = item.Number;
                            newRow["PCS"] = item.QTY;

                            // Dimensions are shown with 0 decimals but go into the volume formulas
                            // with 2.
                            newRow["LENGTH"] = item.Length.ToDecimal(0);
                            newRow["WIDTH"] = item.Width.ToDecimal(0);
                            newRow["HEIGHT"] = item.Height.ToDecimal(0);
                            newRow["AMOUNT"] = item.Freight;
                            // A null Freight counts as 0 in the total, while the row cell keeps
                            // the raw value.
                            TotalQuantity += item.Freight ?? 0;

                            // A stored ChargeVolume is kept when it is positive. Otherwise it is
                            // computed and written back onto the waybill object, so the caller's
                            // list sees the new value.
                            if (item.ChargeVolume == null || item.ChargeVolume <= 0)
                            {
                                if (item.CompanyId == 2)
                                {
                                    // Volume is L×W×H×QTY divided by 1,000,000. For example,
                                    // 33×27×19×1 = 16929 gives 0.016929, which goes to RoundUp
                                    // with 2 decimals for company 2 and 3 decimals for the rest.
                                    item.ChargeVolume = ((decimal)item.Length.ToDecimal(2) * item.Width.ToDecimal(2) * item.Height.ToDecimal(2) * item.QTY.ToInt() / 1000000m).RoundUp(2);
                                   
                                }
                                else
                                {
                                    item.ChargeVolume = ((decimal)item.Length.ToDecimal(2) * item.Width.ToDecimal(2) * item.Height.ToDecimal(2) * item.QTY.ToInt() / 1000000m).RoundUp(3);
                                  
                                }


                            }


                            // The unit is matched exactly, including its leading space. Only these
                            // rows fill the Weight column and add to TotalWeight.
                            if (item.Unit == " KG")
                            {
                                if (item.CompanyId == 2)
                                {
                                    // For KG rows, Volume is always recomputed with the same
                                    // formula and precision rule as ChargeVolume, overwriting any
                                    // stored value.
                                    item.Volume = ((decimal)item.Length.ToDecimal(2) * item.Width.ToDecimal(2) * item.Height.ToDecimal(2) * item.QTY.ToInt() / 1000000m).RoundUp(2);

                                }
                                else
                                {
                                    item.Volume = ((decimal)item.Length.ToDecimal(2) * item.Width.ToDecimal(2) * item.Height.ToDecimal(2) * item.QTY.ToInt() / 1000000m).RoundUp(3);
                                  
                                }



                                // KG rows show the recomputed Volume in TOTAL; other rows show
                                // ChargeVolume there and leave Weight empty.
                                newRow["TOTAL"] = item.Volume;
                                total += item.Volume.ToDecimal();
                                newRow["Weight"] = item.Weight.SafeRoundUp();
                                TotalWeight += item.Weight.SafeRoundUp();


                            }
                            else
                            {
                                newRow["TOTAL"] = item.ChargeVolume;
                                total += item.ChargeVolume.ToDecimal();
                            }

                            // Null QTY is read through ToInt for the total, while the PCS cell
                            // holds the raw value.
                            totalQTY += item.QTY.ToInt();

                            index++;
                            WayBillTable.Rows.Add(newRow);
                        }
                        //----------------------
                        SendWaybillModel firstModel = models[0];
                        // Company data comes from the group key's CompanyId; a group with no
                        // matching company aborts the whole export via the else branch.
                        V_CompanyExtendModel model = companyInfos.FirstOrDefault(e => e.CompanyId == newList[i].CompanyId);
                        if (model != null)
                        {
                            if (model.LogoByte != null)
                            {
                                // The logo stream is closed as soon as the picture has been added
                                // to the sheet.
                                using (var imgms = new MemoryStream(model.LogoByte))
                                {
                                    int imgColumnIndex0 = sheet.Pictures.Add(0, 0, imgms);
                                    Picture img0 = sheet.Pictures[imgColumnIndex0];
                                    // MoveAndSize lets the logo follow row and column resizing;
                                    // the position is given in centimetres and the size in pixels.
                                    img0.Placement = PlacementType.MoveAndSize;
                                    img0.BorderLineColor = System.Drawing.Color.White; // 设置了对边框为白色，相当于边框不显示。 
                                    img0.BorderWeight = 5;
                                    img0.LeftCM = 0.3;
                                    img0.TopCM = 0.2;
                                    img0.Height = 80;
                                    img0.Width = 130;
                                }
                            }

                            // The header cells C1–C4 and H1 depend on the template layout; moving
                            // them in the template means changing these addresses.
                            sheet.Cells["C1"].Value = model.CompanyName;
                            sheet.Cells["H1"].Value = model.RegistNo;

                            sheet.Cells["C2"].Value = model.Address;
                            sheet.Cells["C3"].Value = "MOBILE:" + model.Phone + "   EMAIL:" + model.Email;
                            sheet.Cells["C4"].Value = "SST No.:" + model.SSTNo;

                          

                            //收货人
                            sheet.Cells["C6"].Value = firstModel.CompanyName;
                            // Consignee details come from the first waybill of the group only, on
                            // the assumption that the group shares them.
                            sheet.Cells["C7"].Value = firstModel.Consignees;
                            sheet.Cells["C8"].Value = firstModel.Tel;
                            sheet.Cells["C9"].Value = firstModel.Marks;
                            sheet.Cells["C10"].Value = firstModel.Address;


                            // The "ST" check runs before "XL", so a short name containing both
                            // takes the ST branch. Names matching neither leave I11 and I17 as the
                            // template has them.
                            if (!string.IsNullOrWhiteSpace(model.CompanyShortName) && model.CompanyShortName.ToUpper().Contains("ST"))
                            {
                                // Only the exact upper-cased name "ST MIRI" gets the first account
                                // number; any other ST name gets the second.
                                if (model.CompanyShortName.ToUpper() == "ST MIRI")
                                {
                                    sheet.Cells["I11"].Value = "PBB3242378107";
                                }
                                else
                                {
                                    sheet.Cells["I11"].Value = "PBB3244830519";
                                }
                                sheet.Cells["I17"].Value = "CARRIERONE";
                            }
                            else if (!string.IsNullOrWhiteSpace(model.CompanyShortName) && model.CompanyShortName.ToUpper().Contains("XL"))
                            {
                                sheet.Cells["I17"].Value = "CARRIERTWO";
                                sheet.Cells["I11"].Value = "8606332856";
                            }

                            //Tracking Number
                            string invoice = firstModel.InvoiceNo;
                            string deliveryNo = firstModel.DeliveryNo;

                            // If either number is blank, both are regenerated and replace the
                            // stored values, even if one of them was already set.
                            if (string.IsNullOrWhiteSpace(invoice) || string.IsNullOrWhiteSpace(deliveryNo))
                            {
                                // Builds a comma-joined list of distinct waybill ids, taking only
                                // waybills with an id and a ContainerId above 0.
                                string waybillIds = string.Join(",", models.Where(w => w.WaybillId != null && w.ContainerId > 0).Select(w => w.WaybillId.ToString()).Distinct().ToArray());

                                // Uses the first waybill's container and customer for the whole
                                // group; Item1 is the invoice number and Item2 the delivery
                                // number.
                                var ivdoNoInfo = ContainerDALHelper.GenerateIVDONumber(DateTime.Now, waybillIds, models[0].ContainerId.ToInt(), userSession, models[0].CustomerId);

                                invoice = ivdoNoInfo.Item1;
                                deliveryNo = ivdoNoInfo.Item2;
                            }

                            sheet.Cells["I6"].Value = invoice;
                            sheet.Cells["I7"].Value = deliveryNo;
                            sheet.Cells["I8"].Value = firstModel.InsideNO;
                            sheet.Cells["I9"].Value = firstModel.LoadingDate;

                            //绑定数据源
                            sheet.Cells.ImportDataTable(WayBillTable, false, $"A14");

                            //循环合并第2列和第3列的单元格
                            for (int k = 0; k < WayBillTable.Rows.Count; k++)
                            {
                                // ImportDataTable wrote the rows from A14 with no header row, so
                                // zero-based row 13+k holds data row k. Merging column index 1
                                // across two columns joins B and C, which is why the DataTable has
                                // an unnamed third column under C.
                                sheet.Cells.Merge(13 + k, 1, 1, 2); // 参数为(起始行, 起始列, 行数, 列数)
                            }

                            //绑定格式化指定
                            sheet.Cells[$"H{15 + WayBillTable.Rows.Count}"].Value = total;
                            sheet.Cells[$"D{15 + WayBillTable.Rows.Count}"].Value = totalQTY;
                            sheet.Cells[$"I{15 + WayBillTable.Rows.Count}"].Value = TotalWeight;

                            // J receives the summed Freight, despite the variable's name.
                            sheet.Cells[$"J{15 + WayBillTable.Rows.Count}"].Value = TotalQuantity;//金额



                        }
                        else
                        {
                            throw new Exception(string.Format("唛头{0}公司信息缺失", newList[i].Marks));
                        }

                    }
                }

                // 获取文件名
                string fileName = System.IO.Path.GetFileName(ExportPath);

                string extension = Path.GetExtension(ExportPath);
                //另存新的Excel
                string resultFilePath = "";
                // The output format follows the extension given to Save; the base path comes from
                // ExportPath with its extension swapped.
                if (exportType == ToolClass.ExportType.Pdf)
                {
                    foreach (var item in newWorkbook.Worksheets)
                    {
                        // Every sheet is set to A5 landscape for PDF; the Excel branch keeps the
                        // template's page setup.
                        item.PageSetup.PaperSize = PaperSizeType.PaperA5;
                        item.PageSetup.Orientation = PageOrientationType.Landscape;
                    }
                    resultFilePath = ExportPath.Replace(extension, ".pdf");
                  

                    //设置激活
                    newWorkbook.Worksheets.ActiveSheetIndex = 0;
                    // The first sheet is made active and selected so the file opens on it.
                    newWorkbook.Worksheets[0].IsSelected = true;

                    newWorkbook.Save(resultFilePath);
                }
                else
                {
                    resultFilePath = ExportPath.Replace(extension, ".xlsx");

                    //设置激活
                    newWorkbook.Worksheets.ActiveSheetIndex = 0;
                    newWorkbook.Worksheets[0].IsSelected = true;

                    newWorkbook.Save(resultFilePath);
                }

                //返回文件名称
                url = Path.GetFileName(resultFilePath);

            }
            catch (Exception ex)
            {
                throw ex;
            }


            // The returned value is empty only if an exception was thrown, and in that case the
            // method does not return at all.
            return url;
        }

        //装箱单
        /// <summary>
        /// 导出装箱单
        /// </summary>
        /// <param name="userSession"></param>

        public static string ExportPackingList_DM(UserSession userSession, string TemplatePath, string ExportPath, List<SendWaybillModel> containerSendWayBills)
        {
            // Unlike the invoice export, this receives the full saved path.
            string url = "";

            try
            {


                ////创建新工作簿
                Workbook newWorkbook = new Workbook();

                //清空
                newWorkbook.Worksheets.Clear();

                // 加载模板
                Workbook workbook = new Workbook(TemplatePath);


                //获取所有的唛头
                var newList = containerSendWayBills.Where(item => item.Marks != null).Select(item => new gp<string, string, long>(item.Marks ?? string.Empty, item.InsideNO ?? string.Empty, item.CompanyId ?? 0)).Distinct().ToList();



                // As in the invoice export, waybills with a null CompanyId are left out of the
                // company query.
                List<long> companyIds = containerSendWayBills.Where(e => e.CompanyId != null).Select(e => (Int64)e.CompanyId).Distinct().ToList();

                //获取公司信息
                List<V_CompanyExtendModel> companyInfos = BaseDataDALHelper.QueryCompanyExtends(companyIds);

                foreach (var item in companyInfos)
                {
                    if (string.IsNullOrWhiteSpace(item.Logo) == false)
                    {
                        var logoPath = item.Logo.Split('/');
                        string logoKey = logoPath[logoPath.Length - 1].ToString();

                        item.LogoByte = CustomsOssHelper.GetObjectByte(logoKey);
                    }
                }


                //创建新表格
                for (int i = 0; i < newList.Count; i++)
                {
                    //获取第一个简体表格
                    var sourceSheet = workbook.Worksheets[0];

                    // Groups keep their first-occurrence order here, since unlike the invoice
                    // export there is no OrderBy.
                    Worksheet sheet = newWorkbook.Worksheets.Add($"Sheet{i + 1}");

                    sheet.Copy(sourceSheet);

                }



                string ImportFolderPath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);


                for (int i = 0; i < newList.Count; i++)
                {
                    // Sheet i pairs with group i, relying on the same order in both loops.
                    Worksheet sheet = newWorkbook.Worksheets[i];

                    sheet.Name = CutSheetName(RemoveSpecialCharacter(newList[i].Marks, "-"), "-" + (i + 1));




                    // Same null-coalescing key match as the invoice export, so null InsideNO or
                    // CompanyId match "" and 0.
                    var models = containerSendWayBills.Where(w => w.Marks == newList[i].Marks && (w.InsideNO ?? string.Empty) == newList[i].InsideNO && (w.CompanyId ?? 0) == newList[i].CompanyId).ToList();



                    //准备数据绑定

                    DataTable WayBillTable = new DataTable
                    {
                        Columns =
                        {
                            "No",
                            "PARCEL NO",
                            "LENGTH",
                            "WIDTH",
                            "HEIGHT",
                            "Volume",
                            "PCS",
                            "KG",
                            "Freight",
                            "OtherFee",
                            "TotalFee"
                        }
                    };

                    //绑定数据源
                    if (models != null && models.Count > 0)
                    {
                        // Totals are added once per waybill, not once per table row, so a waybill
                        // with several volume entries is not counted twice.
                        decimal TotalFee = 0;
                        decimal TotalKG = 0;
                        decimal TotalCBM = 0;
                        long TotalPCS = 0;
                        long index = 1;
                        foreach (var item in models)
                        {

                            // The row fee is Freight plus OtherFee, each taken to 2 decimals, then
                            // passed to SafeRoundUp; the same fee repeats on every row of the
                            // waybill.
                            decimal fee = (item.Freight.ToDecimal(2) + item.OtherFee.ToDecimal(2)).SafeRoundUp();
                            TotalFee += fee;
                            TotalKG += item.Weight.ToDecimal(2);
                            TotalCBM += item.Volume.ToDecimal(2);
                            TotalPCS += item.QTY.ToInt();
                            // One table row is written per VolumeInfos entry. Waybill-level values
                            // such as Volume, PCS, KG and the fees repeat on each row, and a
                            // waybill with no entries adds to the totals but shows no rows.
                            foreach (var volumeItem in item.VolumeInfos)
                            {
                                DataRow newRow = WayBillTable.NewRow();

                                // Rows from the same waybill share one No value, because index
                                // only advances after the inner loop.
                                newRow["No"] = index;
                                newRow["PARCEL NO"] = item.Number;
                                newRow["LENGTH"] = volumeItem.Length.ToDecimal(2);
                                newRow["WIDTH"] = volumeItem.Width.ToDecimal(2);
                                newRow["HEIGHT"] = volumeItem.Height.ToDecimal(2);
                                newRow["Volume"] = item.Volume.ToDecimal(2);
                                newRow["PCS"] = item.QTY;
                                newRow["KG"] = item.Weight;
                                newRow["Freight"] = item.Freight.ToDecimal(2);
                                newRow["OtherFee"] = item.OtherFee.ToDecimal(2);
                                newRow["TotalFee"] = fee;

                                WayBillTable.Rows.Add(newRow);
                            }


                            // Advances No once per waybill.
                            index++;
                        }
                        //----------------------
                        SendWaybillModel firstModel = models[0];
                        // A group with no matching company aborts the export with a message that
                        // does not name the mark.
                        V_CompanyExtendModel model = companyInfos.FirstOrDefault(e => e.CompanyId == newList[i].CompanyId);
                        if (model != null)
                        {
                            if (model.LogoByte != null)
                            {
                                using (var imgms = new MemoryStream(model.LogoByte))
                                {
                                    int imgColumnIndex0 = sheet.Pictures.Add(0, 0, imgms);
                                    Picture img0 = sheet.Pictures[imgColumnIndex0];
                                    img0.Placement = PlacementType.MoveAndSize;
                                    img0.BorderLineColor = System.Drawing.Color.White; // 设置了对边框为白色，相当于边框不显示。 
                                    img0.BorderWeight = 5;
                                    // The logo is placed further right and drawn larger than on
                                    // the invoice.
                                    img0.LeftCM = 1;
                                    img0.TopCM = 0.2;
                                    img0.Height = 100;
                                    img0.Width = 150;
                                }
                            }

                            sheet.Cells["B1"].Value = model.CompanyName;
                            sheet.Cells["B2"].Value = model.Address;
                            // Phone and website share B3 on two lines, separated by a newline.
                            sheet.Cells["B3"].Value = model.Phone + "\n" + model.COMPANYWEBSITE;

                            //发件人
                            sheet.Cells["B5"].Value = firstModel.CustomerName;
                            sheet.Cells["B6"].Value = firstModel.Tel;
                            sheet.Cells["B7"].Value = firstModel.CustomerNumber;
                            sheet.Cells["B8"].Value = firstModel.Address;

                            //Tracking Number
                            sheet.Cells["H5"].Value = firstModel.ExternalNO;

                            sheet.Cells["H6"].Value = firstModel.LoadingDate;
                            sheet.Cells["H7"].Value = firstModel.InsideNO;
                            //绑定数据源
                            sheet.Cells.ImportDataTable(WayBillTable, false, $"A10");

                            // Data starts at row 10, so the totals row is 11 + row count; for
                            // example, 4 rows in rows 10–13 put the totals in row 15.
                            int num = 11 + WayBillTable.Rows.Count;
                            //绑定格式化指定
                            sheet.Cells[$"K{num}"].Value = TotalFee.ToString("0.##");
                            // Totals are written as strings formatted "0.##", so these cells hold
                            // text and not numbers; e.g. 12.5 becomes "12.5" and 3.0 becomes "3".
                            sheet.Cells[$"H{num}"].Value = TotalKG.ToString("0.##");
                            sheet.Cells[$"G{num}"].Value = TotalPCS.ToString("0.##");
                            sheet.Cells[$"F{num}"].Value = TotalCBM.ToString("0.##");

                            //合并列

                            List<int> selectIndex = new List<int>() { 0, 1, 5, 6, 7, 8, 9, 10 };

                            // The indexes above are the columns whose values repeat across a
                            // waybill's rows (No, PARCEL NO, Volume, PCS, KG, Freight, OtherFee,
                            // TotalFee). The dimension columns 2–4 are left out because they
                            // change from row to row.
                            var start = 1;
                            var end = 9;
                            // end 9 is the zero-based index of row 10, the first data row, and kv
                            // is end plus the row count.
                            var kv = end + WayBillTable.Rows.Count;

                            MergeCol(sheet, selectIndex, start, end, kv);
                        }
                        else
                        {
                            throw new Exception("公司信息缺失");
                        }

                    }

                }



                //另存新的Excel
                string resultFolderPath = System.IO.Path.GetFileName(ExportPath);
                string extension = Path.GetExtension(ExportPath);
                //另存新的Excel
                string resultFilePath = "";
                // Always saves as .xlsx, whatever extension ExportPath carries; there is no PDF
                // branch here.
                resultFilePath = ExportPath.Replace(extension, ".xlsx");

                //设置激活
                newWorkbook.Worksheets.ActiveSheetIndex = 0;
                newWorkbook.Worksheets[0].IsSelected = true;

                newWorkbook.Save(resultFilePath);

                url = resultFilePath;

            }
            catch (Exception ex)
            {
                throw ex;
            }


            return url;
        }


        #endregion




        #region    将金额转换成大写形式
        /// <summary>
        /// 将金额转换成大写形式！
        /// </summary>
        public static string ConvertToRinggitAndSen(decimal amount)
        {
            // Exact zero gets its own wording, since the parts below would otherwise both be 0 and
            // produce no words.
            if (amount == decimal.Zero)
                return "ZERO RINGGIT ONLY";

            // 计算整数部分
            long ringgit = (long)Math.Floor(amount);

            // 计算小数部分
            int sen = (int)((amount - ringgit) * 100);

            // The integer part is Math.Floor of the amount, and sen is the next two decimals
            // truncated, not rounded, e.g. 1234.567 gives 1234 and 56.
            string ringgitText = ConvertNumberToWords(ringgit);
            string senText = ConvertNumberToWords(sen);

            string result = "";

            // A zero ringgit part is left out, so 0.75 gives "<words for 75> SEN ONLY".
            if (ringgit > 0)
            {
                result = ringgitText + " RINGGIT";
            }

            // " AND " is added only when ringgit words come before it, e.g. 1234.50 gives "<1234>
            // RINGGIT AND <50> SEN ONLY".
            if (sen > 0)
            {
                if (!string.IsNullOrEmpty(result))
                {
                    result += " AND ";
                }
                result += senText + " SEN";
            }

            // Every non-zero result ends with " ONLY".
            return result + " ONLY";
        }

        /// <summary>
        /// Works through scales from largest to smallest, taking millions, then thousands, then
        /// hundreds, then the rest below 100. Each scale's count is converted by recursion, and the
        /// parts are joined with spaces.
        /// </summary>
        private static string ConvertNumberToWords(long number)
        {
            if (number == 0)
                return "ZERO";

            // Negative input is spelled as "MINUS" followed by the words for the absolute value.
            if (number < 0)
                return "MINUS " + ConvertNumberToWords(Math.Abs(number));

            List<string> words = new List<string>();

            // Counts of a million or more recurse on the quotient, so 2,000,000,000 comes out as
            // "<2> THOUSAND MILLION".
            if (number / 1000000 > 0)
            {
                words.Add(ConvertNumberToWords(number / 1000000) + " MILLION");
                number %= 1000000;
            }
            if (number / 1000 > 0)
            {
                words.Add(ConvertNumberToWords(number / 1000) + " THOUSAND");
                number %= 1000;
            }
            if (number / 100 > 0)
            {
                words.Add(ConvertNumberToWords(number / 100) + " HUNDRED");
                number %= 100;
            }
            if (number > 0)
            {
                // Units must cover indexes 1–19 and Tens must cover 2–9, as these are the only
                // indexes this code uses.
                if (number < 20)
                {
                    words.Add(Units[number]);
                }
                else
                {
                    // For 20–99, the tens word comes from number/10 and the unit word is added
                    // only when there is one, e.g. 67 gives Tens[6] and Units[7], while 60 gives
                    // Tens[6] alone.
                    string tensPart = Tens[number / 10];
                    if (number % 10 > 0)
                    {
                        tensPart += " " + Units[number % 10];
                    }
                    words.Add(tensPart);
                }
            }

            return string.Join(" ", words);
        }





        #endregion
    }
}
