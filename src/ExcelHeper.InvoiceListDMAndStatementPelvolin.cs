/*
 * Builds invoice workbooks from lists of SendWaybillModel rows, using Aspose.Cells templates.
 * ExportInvoiceList_DM groups waybills by marks, container inside number and company. It copies
 * one template sheet per group into a new workbook, fills header cells and a parcel table, and
 * saves a single .xlsx file. ExportStatement_Pelvolin groups by customer name, inside number and
 * company, builds one workbook per group from a template, renders it to PDF and packs every PDF
 * into a zip written at the export path. Both take the invoice and delivery numbers from the first
 * waybill of a group: the first export generates them when they are missing, and the second
 * refuses to export.
 */
using Aspose.Cells;
using log4net;
using log4net.Filter;
using Newtonsoft.Json;
using Quartz.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http.Headers;
using System.Runtime.ConstrainedExecution;
using System.Transactions;
using System.Web;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.DAL.ToolDAL;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// Writes one sheet per distinct (Marks, InsideNO, CompanyId) combination and returns the
        /// .xlsx path derived from ExportPath. Groups whose company is the "XL" company use the
        /// sSendListTemplateXL layout, with header cells C1–C9 and J5–J9, a table at A13, and SST
        /// and amount-in-words totals. All other groups use the TemplatePath layout, with a table
        /// at A10 and a single fee total. Invoice and delivery numbers are generated through
        /// ContainerDALHelper when a group has none.
        /// </summary>
        public static string ExportInvoiceList_DM(UserSession userSession,
          string TemplatePath, string ExportPath, List<SendWaybillModel> containerSendWayBills, string sSendListTemplateXL)
        {
            string strName = "";
            try
            {

                #region 修改excel  
                // Collects the copied sheets. The two templates are only read from and are never
                // saved.
                Workbook workbook_new = new Workbook();
                //去掉当前 book 中默认添加的一个 sheet。不去掉是一个空表，不方便处理
                workbook_new.Worksheets.Clear();
                Workbook workbook = new Workbook(TemplatePath);
                Workbook workbookXL = new Workbook(sSendListTemplateXL);

                // Rows with null Marks are dropped here, so they never get a sheet. Null InsideNO
                // and CompanyId become empty string and 0, and the filter below applies the same
                // normalisation so it matches these keys. Distinct uses the anonymous type's value
                // equality: three waybills with marks "A", inside number "C1" and company 2 give
                // one entry.
                var newList = containerSendWayBills
                    .Where(e => e.Marks != null)
                    .Select(e => new { Marks = e.Marks ?? string.Empty, InsideNO = e.InsideNO ?? string.Empty, CompanyId = e.CompanyId ?? 0 })
                    .Distinct()
                    .ToList(); // 查询符合条件的记录;是否相同柜子的所有收件人都一样

                // The Id of this company selects the XL template, and its name, street, phone,
                // website and remarks fill that template's header.
                V_CompanyInfoModel pagesizeinfo = CommonCache.GetCompanyInfo("XL");//获取当前公司信息
                // This first pass only creates sheets, in newList order, so index ii here and
                // index i in the second loop refer to the same group.
                for (var ii = 0; ii < newList.Count; ii++)
                {
                    var worksheet = workbook.Worksheets[0];
                    if (newList[ii].CompanyId == pagesizeinfo.Id)
                    {
                        // Only the first worksheet of the chosen template is copied.
                        worksheet = workbookXL.Worksheets[0];
                    }
                    // Placeholder name; the second loop renames each sheet.
                    var ws = workbook_new.Worksheets.Add("Sheet" + (ii + 1)); // 为每个id创建一个新的Sheet
                    ws.Copy(worksheet);
                }

                string PidName = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);//接文件服务器IP
                string Path = $"{PidName}\\{ExportFilePath.PeersPath}"; //组成新的采购定价完整路径
                for (var i = 0; i < newList.Count; i++)
                {
                    var ws = workbook_new.Worksheets[i];
                    // The 1-based group position is passed as a suffix, for example "-3" for the
                    // third group.
                    var keyMerge = CutSheetName(RemoveSpecialCharacter(newList[i].Marks, "-"), "-" + $"{i + 1}"); //剔除
                    ws.Name = keyMerge;//顺带更新名字
                    // Uses the same key normalisation as newList. Ordering by WaybillId puts the
                    // rows of one waybill next to each other, which the fee logic below depends
                    // on.
                    var dmGroups = containerSendWayBills.Where(w => w.Marks == newList[i].Marks && (w.InsideNO ?? string.Empty) == newList[i].InsideNO
                    && (w.CompanyId ?? 0) == newList[i].CompanyId).OrderBy(o => o.WaybillId).ToList(); // 符合条件的每个柜台

                    //需定义柜子总货值，sst,计费重，QTY等
                    decimal totalVolume = 0; decimal totalWeight = 0; decimal totalPrice = 0; decimal totalSST = 0;
                    long totalQTY = 0;
                    if (dmGroups != null && dmGroups.Count > 0)
                    {
                        //柜子在导出发票的时候需要校验是否已生成，若没有，则生成
                        string SNumber = dmGroups[0].InvoiceNo;
                        string DeliverNo = dmGroups[0].DeliveryNo;
                        // Only the first waybill's numbers are checked. If either is blank, new
                        // numbers are generated and used for this sheet; the waybill objects in
                        // this list are not updated by this code.
                        if (string.IsNullOrWhiteSpace(SNumber) || string.IsNullOrWhiteSpace(DeliverNo))
                        {
                            //生成柜子对应的发票
                            var sWayBillIds = string.Join(",", dmGroups.Where(w => w.WaybillId != null && w.ContainerId > 0).Select(w => w.WaybillId.ToString()).ToArray().Distinct());
                            // Waybill ids are passed as a comma-separated list of distinct ids
                            // whose ContainerId is positive, so ids 5, 5, 7 give "5,7". The
                            // container and customer come from the first waybill. Item1 is read as
                            // the invoice number and Item2 as the delivery number.
                            var dtList = ContainerDALHelper.GenerateIVDONumber(DateTime.Now, sWayBillIds, Transformation.ToInt(dmGroups[0].ContainerId), userSession, dmGroups[0].CustomerId);
                            SNumber = dtList.Item1;
                            DeliverNo = dtList.Item2;
                        }
                        // Holds the waybill id of the previous row, so a waybill's fee and SST are
                        // counted once even when that waybill spans several parcel rows.
                        long tempWayBillId = 0;

                        DataTable dtReceivable = new DataTable();
                        if (newList[i].CompanyId == pagesizeinfo.Id)
                        {

                            // The third column has no name because a merge below joins it to
                            // PARCEL NO. The column order must match the template's columns A–K,
                            // since ImportDataTable writes by position.
                            dtReceivable = new DataTable
                            {
                                Columns =
                                {
                                    "No", "PARCEL NO", "", "LENGTH","WIDTH","HEIGHT","M3", "KGS", "QTY", "UNITPRICE", "FEES"
                                },
                            };
                            // 1-based row number written into the No column.
                            long x = 1;
                            foreach (SendWaybillModel item in dmGroups)
                            {
                                var newRow = dtReceivable.NewRow();
                                newRow["No"] = x;
                                newRow["PARCEL NO"] = item.Number;
                                newRow["LENGTH"] = Transformation.ToDecimal(item.Length, 2);
                                newRow["WIDTH"] = Transformation.ToDecimal(item.Width, 2);
                                newRow["HEIGHT"] = Transformation.ToDecimal(item.Height, 2);
                                // The same SafeRoundUp call feeds both the cell and the running
                                // total, so the totals add the values the cells show.
                                newRow["M3"] = Transformation.SafeRoundUp(item.Volume);
                                newRow["KGS"] = Transformation.SafeRoundUp(item.Weight);
                                newRow["QTY"] = Transformation.ToInt(item.QTY);
                                newRow["UNITPRICE"] = Transformation.ToDecimal(item.UnitPrice, 2);
                                totalVolume += Transformation.SafeRoundUp(item.Volume);
                                totalWeight += Transformation.SafeRoundUp(item.Weight);

                                // Example: rows for waybills 10, 10, 11 put a fee on the first and
                                // third rows and leave the second blank, and totalPrice adds each
                                // waybill's YDAmount once. QTY, by contrast, is summed on every
                                // row.
                                if (tempWayBillId != item.WaybillId)
                                {
                                    newRow["FEES"] = item.YDAmount;
                                    totalPrice += Transformation.ToDecimal(item.YDAmount, 2);
                                    totalSST += Transformation.ToDecimal(item.SSTAmount, 2);

                                    tempWayBillId = StringHelper.ToLong(item.WaybillId);
                                }
                                else
                                {
                                    newRow["FEES"] = "";
                                }
                                totalQTY += StringHelper.ToLong(item.QTY);
                                x++;

                                dtReceivable.Rows.Add(newRow);
                            }

                            //赋值
                            var sendao = dmGroups[0];
                            // The company block comes from the XL company record. C5–C9 and J9 are
                            // taken from the first waybill only, and values that differ on later
                            // rows never appear.
                            ws.Cells["C1"].Value = pagesizeinfo.CompanyName;
                            ws.Cells["C2"].Value = pagesizeinfo.Street;
                            ws.Cells["C3"].Value = pagesizeinfo.Phone;
                            ws.Cells["C4"].Value = pagesizeinfo.COMPANYWEBSITE; 
                            ws.Cells["C5"].Value = sendao.CompanyName;  
                            ws.Cells["C6"].Value = sendao.Consignees;
                            ws.Cells["C7"].Value = sendao.Tel;   
                            ws.Cells["C8"].Value = sendao.Marks;
                            ws.Cells["C9"].Value = sendao.Address;
                            ws.Cells["J5"].Value = SNumber;  
                            ws.Cells["J6"].Value = DeliverNo;
                            ws.Cells["J7"].Value = pagesizeinfo.Remarks;  //RevisedBy
                            ws.Cells["J9"].Value = sendao.LoadingDate;

                            // With isFieldNameShown set to false only the data rows are written,
                            // starting at A13, so the template's own header row stays in place.
                            ws.Cells.ImportDataTable(dtReceivable, false, "A13");

                            for (int j = 0; j < (dtReceivable.Rows.Count); j++)
                            {
                                // Zero-based row 12+j is Excel row 13+j, and columns 1–2 are B:C,
                                // so PARCEL NO spans the unnamed column.
                                ws.Cells.Merge(12 + j, 1, 1, 2);
                            }
                            // With 3 data rows (rows 13–15), the volume, weight and QTY totals go
                            // to row 17, the fees to K19, the SST to K23, the amount in words to
                            // A21 and the grand total to K25.
                            ws.Cells[$"G{14 + dtReceivable.Rows.Count}"].Value = totalVolume;
                            ws.Cells[$"H{14 + dtReceivable.Rows.Count}"].Value = totalWeight;
                            ws.Cells[$"I{14 + dtReceivable.Rows.Count}"].Value = totalQTY; 
                            ws.Cells[$"K{16 + dtReceivable.Rows.Count}"].Value = totalPrice;
                            ws.Cells[$"K{20 + dtReceivable.Rows.Count}"].Value = totalSST;
                            // The grand total is the fee total plus SST, rounded to 2 decimals. It
                            // is written once in words and once as a number.
                            decimal amount = Transformation.ToDecimal(totalSST + totalPrice, 2);
                            ws.Cells[$"A{18 + dtReceivable.Rows.Count}"].Value = ConvertToRinggitAndSen(amount);
                            ws.Cells[$"K{22 + dtReceivable.Rows.Count}"].Value = amount;
                        }
                        else
                        {
                            //柜子的信息
                            dtReceivable = new DataTable
                            {
                                Columns =
                                {
                                    "No", "PARCEL NO", "SERIAL NO", "LENGTH","WIDTH","HEIGHT", "TOTAL", "FEES"
                                },
                            };

                            // Default layout: TOTAL holds volume and weight as "volume/weight".
                            // SST is not summed, and only the fee total is written to the sheet.
                            foreach (SendWaybillModel item in dmGroups)
                            {
                                var newRow = dtReceivable.NewRow();
                                newRow["No"] = 1;
                                newRow["PARCEL NO"] = item.Number;
                                newRow["SERIAL NO"] = item.DELIVERYEXPRESSNO;
                                newRow["LENGTH"] = Transformation.ToDecimal(item.Length, 2);
                                newRow["WIDTH"] = Transformation.ToDecimal(item.Width, 2);
                                newRow["HEIGHT"] = Transformation.ToDecimal(item.Height, 2);
                                newRow["TOTAL"] = Transformation.SafeRoundUp(item.Volume).ToString() + "/" + Transformation.SafeRoundUp(item.Weight).ToString();

                                totalVolume += Transformation.SafeRoundUp(item.Volume);
                                totalWeight += Transformation.SafeRoundUp(item.Weight);

                                if (tempWayBillId != item.WaybillId)
                                {
                                    newRow["FEES"] = item.YDAmount;
                                    totalPrice += Transformation.ToDecimal(item.YDAmount);

                                    tempWayBillId = StringHelper.ToLong(item.WaybillId);
                                }
                                else
                                {
                                    newRow["FEES"] = "";
                                }
                                totalQTY += StringHelper.ToLong(item.QTY);
      
                                dtReceivable.Rows.Add(newRow);
                            }

                            //赋值
                            var sendao = dmGroups[0];
                            // Header cells for the default template. DeliverNo is only used to
                            // decide whether numbers must be generated and is not written here.
                            ws.Cells["B5"].Value = sendao.Marks;
                            ws.Cells["B8"].Value = sendao.Consignees;
                            ws.Cells["B6"].Value = sendao.Address;
                            ws.Cells["H5"].Value = SNumber;
                            ws.Cells["H6"].Value = sendao.LoadingDate;

                            // The table starts at A10. The fee total lands at 12 plus the row
                            // count, so 4 data rows (rows 10–13) put it in H16.
                            ws.Cells.ImportDataTable(dtReceivable, false, "A10");
                            //两个汇总
                            ws.Cells[$"H{12 + dtReceivable.Rows.Count}"].Value = totalPrice;

                        }
                    }

                }
                #endregion

                #region 汇总到excel
                // Fully qualified because the local string named Path, declared above, hides
                // System.IO.Path.
                string fileName = System.IO.Path.GetFileName(ExportPath); //获取ExportPath中传过来的具体文件名
                string fileExtension = System.IO.Path.GetExtension(ExportPath);  //获取扩展名
                // Replace swaps every occurrence of the extension text, so "list.xls" becomes
                // "list.xlsx". Save picks the file format from the .xlsx extension.
                strName = ExportPath.Replace(fileExtension, ".xlsx");//更改名字为xlsx

                // Makes the first sheet the one shown when the file is opened.
                workbook_new.Worksheets.ActiveSheetIndex = 0;//选中第0个sheet
                workbook_new.Worksheets[0].IsSelected = true;//第0个sheet被激活了
                workbook_new.Save(strName);
                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }


            return strName;
        }

        /// <summary>
        /// 导出发票数量，发票对帐单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="containerSendWayBills"></param>
        /// <returns></returns>
        public static string ExportStatement_Pelvolin(UserSession userSession,
          string TemplatePath, string ExportPath, List<SendWaybillModel> containerSendWayBills)
        {
            var exportPath = "";
            try
            {
                // Each group becomes its own workbook and PDF. The template is copied per group
                // and is never modified itself.
                Workbook workbook = new Workbook(TemplatePath);
                // Waybills without a CompanyId are left out of the company query. Their group
                // later finds no company record and gets no header or logo.
                var grpCompanyIds = containerSendWayBills.Where(e => e.CompanyId.HasValue).Select(e => e.CompanyId.Value)
                    .Distinct().ToList();

                #region 取出公司所有logo
                var companyinfos = BaseDataDALHelper.QueryCompanyExtends(grpCompanyIds);
                foreach (var info in companyinfos)
                {
                    if (!string.IsNullOrWhiteSpace(info.Logo))
                    {
                        // Only the last '/' segment of the logo path is used as the object name,
                        // so "a/b/logo.png" gives "logo.png".
                        var objnames = info.Logo.Split('/');
                        var objectname = objnames[objnames.Length - 1].ToString();
                        info.LogoByte = CustomsOssHelper.GetObjectByte(objectname);
                    }
                }
                #endregion
                var sImportFile = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);//接文件服务器IP 

                // Holds the date only, but ToString without a format still prints a midnight time
                // in the current culture. The result fills N11.
                var nowdt = DateTime.Now.Date.ToString();
                List<string> pdffilePaths = new List<string>();

                //pdf要放入的文件夹
                var outpath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);

                // The zip is written directly to ExportPath, replacing any existing file. The PDFs
                // are written to the ExportFilePath folder as temporary files and deleted after
                // both streams have closed.
                using (FileStream fs = new FileStream(ExportPath, FileMode.Create))
                {
                    using (ZipArchive arch = new ZipArchive(fs, ZipArchiveMode.Create))
                    {
                        //对象分组
                        var mGroups = containerSendWayBills.GroupBy(g => new { g.CustomerName, g.InsideNO, g.CompanyId }).ToList();
                        // One PDF per distinct customer name, inside number and company. Unlike
                        // the first export, groups with null keys are kept as they are rather than
                        // filtered out.
                        foreach (var group in mGroups)
                        {
                            //1、设置sheet名称,并拷贝模板
                            Workbook workbook_new = new Workbook();
                            //去掉当前 book 中默认添加的一个 sheet。不去掉是一个空表，不方便处理
                            workbook_new.Worksheets.Clear();
                            // Copies every template sheet into the fresh workbook, but only sheet
                            // 0 is filled.
                            workbook_new.Copy(workbook);
                            var ws = workbook_new.Worksheets[0];
                            // The title is "INV " followed by the inside number and customer name
                            // with no separator, so "C12" and "ABC" give "INV C12ABC".
                            var sTitle = CleanSheetName("INV " + group.Key.InsideNO + group.Key.CustomerName);
                            // Excel sheet names may not end with an apostrophe, so trailing ones
                            // are trimmed. The PDF name keeps the full cleaned title.
                            ws.Name = CutSheetName(sTitle, "").TrimEnd('\'');
                            var sPdfFileName = sTitle + ".pdf";
                            // Two groups that produce the same title share one path. Each PDF is
                            // zipped before the next save overwrites it, which leaves two archive
                            // entries with the same name.
                            var pdfName1 = $"{outpath}/{sPdfFileName}";

                            //柜子每条运单加个发票合并打印功能，  每个柜子的发票总额计算     根据柜子进行分组，将数据(相同费用类型的合并到行),需要知道每个柜子的所有运单
                            var sWayBills = group.ToList();

                            //柜子明细  1-反馈柜子需要先生成发票，判断节点在打印柜子对账单生成发票，保证柜子内蛋运单都具有发票
                            string SNumber = sWayBills[0].InvoiceNo;
                            string DeliverNo = sWayBills[0].DeliveryNo;
                            // No numbers are generated here: one group that lacks them aborts the
                            // whole export. The partly written zip stays at ExportPath, and any
                            // PDFs already saved stay in the output folder.
                            if (string.IsNullOrWhiteSpace(SNumber) || string.IsNullOrWhiteSpace(DeliverNo))
                            {
                                throw new Exception("柜子" + group.Key.InsideNO + "还未生成发票，不允许导出");
                            }

                            DataTable dtReceivable = new DataTable();
                            //公司数据
                            var info = companyinfos.FirstOrDefault(e => e.CompanyId == group.Key.CompanyId);
                            // Without a matching company record, the sheet keeps the template's
                            // header cells and gets no logo. The table and totals are still
                            // filled.
                            if (info != null)
                            {
                                //logo
                                if (info.LogoByte != null)
                                {
                                    using (MemoryStream ms = new MemoryStream(info.LogoByte))
                                    {
                                        // The logo is anchored at the top-left cell and then set
                                        // to free floating, so it does not move or resize with
                                        // cells. It is sized 100 by 80 with a white border.
                                        int PictureInsertIndex = ws.Pictures.Add(0, 0, ms);
                                        var logoPic = ws.Pictures[PictureInsertIndex];
                                        logoPic.Placement = Aspose.Cells.Drawing.PlacementType.FreeFloating;
                                        logoPic.BorderLineColor = Color.White;
                                        logoPic.BorderWeight = 5;
                                        logoPic.LeftCM = 0.1;
                                        logoPic.TopCM = 0.1;
                                        logoPic.Height = 80;
                                        logoPic.Width = 100;
                                    }
                                }

                                // Customer, container and invoice fields all come from the first
                                // waybill of the group.
                                var sendao = sWayBills[0];//是否都一样
                                ws.Cells["D1"].Value = info.CompanyName; //公司名
                                ws.Cells["N1"].Value = info.RegistNo; //公司注册号
                                ws.Cells["D2"].Value = info.Address;//公司下的CompanyExtend表里
                                ws.Cells["D3"].Value = "MOBILE:" + info.Phone + " EMAIL:" + info.Email; //公司下的CompanyExtend表里
                                ws.Cells["D5"].Value = "SST No.:" + info.SSTNo; //公司下的CompanyExtend表里
                                ws.Cells["A7"].Value = sendao.Address;//收件人地址
                                ws.Cells["B12"].Value = sendao.Consignees; //客户姓名
                                ws.Cells["B13"].Value = sendao.Tel;   //手机
                                ws.Cells["B14"].Value = sendao.CustomerNumber;  //客户账号
                                ws.Cells["N6"].Value = sendao.InvoiceNo; //发票单号
                                ws.Cells["N7"].Value = sendao.InsideNO; //柜子号
                                ws.Cells["N8"].Value = sendao.DeliveryNo; //提货单号
                                ws.Cells["N11"].Value = nowdt; //发票生成日期
                                ws.Cells["N12"].Value = "1 of 1"; //发票单分页


                            }




                            //创建 要是用上面循环，柜子明显更合理   DataTable
                            dtReceivable = new DataTable
                            {
                                Columns =
                                {
                                    "No", "ItemCode", "Description", "D", "E", "F", "G", "H", "Qty", "TaxRate", "K", "PriceUnit", "M", "Amount"
                                },
                            };
                            // Row numbering continues across all waybills of the group and does
                            // not restart for each waybill.
                            long m = 1;
                            decimal totalprice = 0;
                            decimal totalSST = 0;
                            foreach (SendWaybillModel item in sWayBills)
                            {
                                // Within one waybill, charges with the same expense type number,
                                // name and unit price collapse into one row. Two freight charges
                                // at 5.00 with quantities 2 and 3 become one row with Qty 5 and
                                // their amounts summed. Matching charges on different waybills
                                // stay separate rows.
                                var reqs = item.ReceivableInfos.GroupBy(e => new { e.ExpenseTypeNumber, e.ExpenseTypeName, e.UnitPrice })
                                    .ToList();
                                foreach (var req in reqs)
                                {
                                    var newRow = dtReceivable.NewRow();
                                    newRow["No"] = m;
                                    newRow["ItemCode"] = req.Key.ExpenseTypeNumber;
                                    newRow["Description"] = req.Key.ExpenseTypeName;
                                    newRow["Qty"] = req.Sum(e => e.ChargeQuantity.GetValueOrDefault());
                                    // The tax rate comes from the waybill, not from the individual
                                    // charge.
                                    newRow["TaxRate"] = item.TaxRate + "%";
                                    newRow["PriceUnit"] = Transformation.SafeRoundUp(req.Key.UnitPrice);
                                    newRow["Amount"] = Transformation.SafeRoundUp(req.Sum(e => e.Amount.GetValueOrDefault()));

                                    dtReceivable.Rows.Add(newRow);
                                    m++;
                                }
                                // The totals are taken from each waybill's YDAmount and SSTAmount,
                                // not from the Amount column above.
                                totalprice += Transformation.SafeRoundUp(item.YDAmount);
                                totalSST += Transformation.ToDecimal(item.SSTAmount, 2);
                            }

                            // Data rows start at A16, without header text.
                            ws.Cells.ImportDataTable(dtReceivable, false, "A16");
                            for (var i = 0; i < (dtReceivable.Rows.Count); i++)
                            {
                                // Zero-based row 15+i is Excel row 16+i. The merges join C:H
                                // (Description plus the filler columns D–H), J:K (TaxRate), L:M
                                // (PriceUnit) and N:R (Amount), which is why the DataTable has the
                                // filler columns.
                                ws.Cells.Merge(15 + i, 2, 1, 6);
                                ws.Cells.Merge(15 + i, 9, 1, 2);
                                ws.Cells.Merge(15 + i, 11, 1, 2);
                                ws.Cells.Merge(15 + i, 13, 1, 5);
                            }
                            // Example: 5 data rows (rows 16–20) put the subtotal in O23, SST in
                            // O24, the grand total in O25 and the amount in words in D23.
                            ws.Cells[$"O{18 + dtReceivable.Rows.Count}"].Value = totalprice;
                            ws.Cells[$"O{19 + dtReceivable.Rows.Count}"].Value = totalSST;
                            // The grand total is rounded to 2 decimals before it is written in
                            // words and in figures.
                            var sCHN = Transformation.ToDecimal(totalSST + totalprice, 2);
                            ws.Cells[$"D{18 + dtReceivable.Rows.Count}"].Value = ConvertToRinggitAndSen(sCHN);
                            ws.Cells[$"O{20 + dtReceivable.Rows.Count}"].Value = sCHN;



                            workbook_new.Worksheets.ActiveSheetIndex = 0;//选中第0个sheet
                            workbook_new.Worksheets[0].IsSelected = true;//第0个sheet被激活了

                            //PDF格式
                            workbook_new.Save(pdfName1);

                            //使用 zip 打包
                            arch.CreateEntryFromFile(pdfName1, Path.GetFileName(pdfName1));
                            // The paths are kept so the temporary PDFs can be deleted once the
                            // archive is complete.
                            pdffilePaths.Add(pdfName1);
                        }
                    }
                }


                //删除临时文件
                foreach (var p in pdffilePaths)
                {
                    // Runs only when every group has been exported without an exception.
                    File.Delete(p);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ExportPath;
        }

        /// <summary>
        /// Replaces each character that Excel forbids in sheet names with '-', so "INV C1/A:B"
        /// becomes "INV C1-A-B". Because the result also names the PDF, slashes no longer act as
        /// folder separators in that file name. The length is not limited here.
        /// </summary>
        private static string CleanSheetName(string name)
        {
            foreach (var c in new[] { '[', ']', ':', '*', '?', '/', '\\' })
            {
                name = name.Replace(c, '-');
            }
            return name;
        }
    }
}
