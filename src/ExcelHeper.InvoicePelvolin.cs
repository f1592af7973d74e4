/*
 * Builds one invoice sheet per group of shipping rows, plus a summary sheet, and packs them into a
 * single ZIP next to the other output files. The caller's rows are grouped by mark, inside number,
 * company and invoice number, and each group gets a fresh copy of the template's first sheet. Each
 * sheet is filled with company header data, bank text, freight rows merged by unit price, and
 * extra charge rows, then totals. Missing invoice numbers and export dates are filled in through
 * the container helpers and written back onto the caller's row objects, so the later summary
 * grouping sees them. Each saved file is added to the archive and deleted once the archive is
 * closed, and only the ZIP name is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Aspose.Cells;
using Aspose.Cells.Drawing;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.DAL.ToolDAL;
using MIROVIA.Services.LY.Model;
namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// Returns the ZIP file name without its folder; the archive itself stays in filePath. JPG
        /// exports save each invoice as .xlsx and zip the images made from it. The summary file is
        /// .xlsx only for Excel and .pdf for both Pdf and JPG. When IsDiscount is set, a 30%
        /// discount is applied only to groups whose company short name is "XL".
        /// </summary>
        public static string ExportInvoice_Pelvolin(UserSession userSession, string TemplatePath, string filePath, string fileName,
                                List<ShippingInvoice> containerSendWayBills, ToolClass.ExportType exportType = ToolClass.ExportType.Excel, bool IsDiscount = false)
        {
            string returnValue = "";
            try
            {
                // The template is loaded once and only copied from, so every group starts from the
                // same unchanged layout.
                Workbook templateWorkbook = new Workbook(TemplatePath);
                List<string> listtemp = new List<string>();

                // 创建 ZIP 文件名
                var zipFileName = fileName + ".zip";
                // The archive is created in the same folder the per-invoice files are saved to.
                // FileMode.Create overwrites an existing ZIP with the same name.
                var zipFilePath = Path.Combine(filePath, zipFileName);

                // 创建 ZIP 压缩文件
                using (var zipStream = new FileStream(zipFilePath, FileMode.Create))
                {
                    // Entries are only written while this archive is open, so every file must be
                    // saved and added inside this block. The temporary files are deleted only
                    // after it is disposed.
                    using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Create))
                    {
                        // 获取所有负责人信息
                        var cId = containerSendWayBills.Where(e => e.CompanyId != null).Select(e => e.CompanyId.Value).Distinct().ToList();
                        // Company records are fetched once for all distinct non-null company ids
                        // and then looked up per group by CompanyId.
                        var CompanyExtends = DAL.BaseDataDALHelper.QueryCompanyExtends(cId);

                        // Logo bytes are downloaded once per company and stored on the record, so
                        // every invoice sheet for that company reuses them without fetching again.
                        foreach (var ds in CompanyExtends)
                        {
                            if (!string.IsNullOrWhiteSpace(ds.Logo))
                            {
                                // The object key is the text after the last '/', e.g.
                                // "a/b/logo.png" gives "logo.png". A logo with no '/' is used
                                // whole.
                                var logoimg = ds.Logo.Split('/');

                                string name = logoimg[logoimg.Length - 1].ToString();

                                var LogoByte = CustomsOssHelper.GetObjectByte(name);

                                ds.LogoByte = LogoByte;

                            }
                        }
                        // 按 Marks 分组
                        var groupedInvoices = containerSendWayBills.GroupBy(g => new { g.Marks, g.InsideNO, g.CompanyId, g.InvoiceNo }).OrderBy(s => s.Key.Marks).ToList();

                        //相同负责人重复的Invoice，增加后缀
                        Dictionary<string, List<string>> invoiceNumbers = new Dictionary<string, List<string>>();
                        // Each group becomes one worksheet and one output file. Groups are visited
                        // in Marks order, which also fixes the order of the duplicate suffixes
                        // below.
                        foreach (var group in groupedInvoices)
                        {
                            // 获取副本Workbook
                            Workbook workbook = new Workbook();
                            // 获取第一个工作表
                            workbook.Copy(templateWorkbook);
                            // Copying into a new Workbook keeps the shared template untouched.
                            // Only the first sheet of the copy is filled.
                            Worksheet sheet = workbook.Worksheets[0];

                            // 获取当前分组的第一个 Invoice 信息（假设数据一样）
                            var Invoices = group.OrderBy(g => g.UnitPrice).ToList();
                            var ExportDate = "";
                            // Captured before any date is filled in, because the loop below writes
                            // today's date onto the rows. Without this flag, the later check could
                            // not tell a stored date from the one just assigned.
                            bool hadExportDate = Invoices[0].ExportIoDate.HasValue;
                            // When there is no export date, today's date is used and stored on
                            // every row in memory. The date format is day/month without a leading
                            // zero/year.
                            if (!Invoices[0].ExportIoDate.HasValue)
                            {
                                var Now = DateTime.Now;
                                ExportDate = Now.ToString("dd/M/yyyy");
                                foreach (var inv in Invoices) inv.ExportIoDate = Now;
                            }
                            else
                            {
                                ExportDate = Invoices[0].ExportIoDate.Value.ToString("dd/M/yyyy");
                            }

                            // Because InvoiceNo is part of the group key, all rows in a group
                            // carry the same value. A blank first row therefore means the whole
                            // group needs a number.
                            string InvoiceNo = Invoices[0].InvoiceNo;

                            if (string.IsNullOrWhiteSpace(InvoiceNo) || Invoices.Any(e => string.IsNullOrWhiteSpace(e.InvoiceNo)))
                            {
                                string ids = string.Join(",", Invoices.Where(w => w.Id > 0).Select(w => w.Id.ToString()).Distinct().ToArray());
                                // Only the first tuple item is used as the invoice number, and it
                                // is stored on every row so the summary grouping later picks it
                                // up. This path needs ContainerId on the first row.
                                Tuple<string, string> tuple = ContainerDALHelper.GenerateIVDONumber(DateTime.Now, ids, Invoices[0].ContainerId.Value, userSession, Invoices[0].CustomerId);
                                InvoiceNo = tuple.Item1;
                                foreach (var inv in Invoices) inv.InvoiceNo = InvoiceNo;
                            }
                            else
                            {
                                // An existing number with no stored date asks the helper to record
                                // the export date. The string it returns replaces today's date
                                // printed on the sheet.
                                if (!string.IsNullOrWhiteSpace(InvoiceNo) && !hadExportDate)
                                {
                                    var value = string.Join(",", Invoices.Where(w => w.Id > 0).Select(w => w.Id.ToString()).Distinct().ToArray());
                                    ExportDate = ContainerDALHelper.UpdateExportIoDate(value, Invoices[0].ContainerId.Value);
                                }
                            }
                            string dupsfix = "";
                            // Counts invoices per mark across groups. The first group for a mark
                            // gets no suffix, the second gets " - 2", the third " - 3". This keeps
                            // sheet names apart when the same mark has several invoice numbers.
                            if (invoiceNumbers.TryGetValue(Invoices[0].Marks, out List<string> list))
                            {
                                list.Add(InvoiceNo); // 添加新值
                                dupsfix = " - " + list.Count.ToString();
                            }
                            else
                            {
                                // 如果字典中没有该键，创建新的 List<string> 并添加到字典中
                                invoiceNumbers[Invoices[0].Marks] = new List<string> { InvoiceNo };
                            }

                            // 设置工作表名称（Marks 和 InvoiceNo 的组合）
                            string sheetName = "INV-" + Invoices[0].InsideNO + "-" + Invoices[0].Marks + dupsfix;
                            // The combined name "INV-" + inside number + mark + suffix is passed
                            // through RemoveSpecialCharacter with " " as its second argument
                            // before it becomes the sheet name.
                            sheet.Name = RemoveSpecialCharacter(sheetName, " ");
                            #region 写入主Invoice信息
                            // A group whose company has no record gets null companyInfo. The
                            // header cells then get null or "MOBILE: EMAIL:"-style text, and no
                            // logo or bank branch applies.
                            var companyInfo = CompanyExtends.FirstOrDefault(e => e.CompanyId == group.Key.CompanyId);
                            // The logo is anchored at cell A1 and then offset by 0.30 cm and 0.20
                            // cm. It floats freely, so it does not move or resize with cells.
                            if (companyInfo?.LogoByte != null)
                            {
                                using (MemoryStream ms = new MemoryStream(companyInfo.LogoByte))
                                {
                                    //工作表、插入是图片的位置
                                    int picIdx = sheet.Pictures.Add(0, 0, ms); //加载图片并调整大小
                                                                               //拿到图片的引用
                                    Picture pic = sheet.Pictures[picIdx];
                                    //图形的定位类型
                                    pic.Placement = PlacementType.FreeFloating;
                                    //设置白边
                                    pic.BorderLineColor = Color.White;
                                    pic.BorderWeight = 5;
                                    //图的位置到边框的距离
                                    pic.LeftCM = 0.30; pic.TopCM = 0.20;
                                    //图片的高度宽度
                                    pic.Height = 80;  //高度
                                    pic.Width = 130;  //宽度       
                                }
                            }
                            // These header cells are written from the company record first; the
                            // company-specific branches below may overwrite D1, N1, D2, D3, E21
                            // and D5.
                            sheet.Cells["D1"].Value = companyInfo?.CompanyName;
                            sheet.Cells["N1"].Value = companyInfo?.RegistNo;
                            sheet.Cells["D2"].Value = companyInfo?.Address;
                            sheet.Cells["D3"].Value = $"MOBILE:{companyInfo?.Phone} EMAIL:{companyInfo?.Email}";
                            sheet.Cells["D5"].Value = $"SST No.:{companyInfo?.SSTNo}";
                            sheet.Cells["N6"].Value = InvoiceNo;
                            sheet.Cells["N7"].Value = Invoices[0].InsideNO;
                            sheet.Cells["N8"].Value = Invoices[0].DeliveryNo;
                            sheet.Cells["N11"].Value = ExportDate;
                            sheet.Cells["A7"].Value = Invoices[0].CorporateName;
                            sheet.Cells["A8"].Value = Invoices[0].CustomerAddress;
                            sheet.Cells["B12"].Value = Invoices[0].CustomerContact;
                            sheet.Cells["B13"].Value = Invoices[0].CustomerTel;
                            sheet.Cells["B14"].Value = Invoices[0].CustomerName;
                            sheet.Cells["E21"].Value = companyInfo?.CompanyName;

                            // Bank text in A22 depends on the company short name. In each branch
                            // the account number part is set to Times New Roman, size 11, not
                            // bold, through the character range found by IndexOf. Companies
                            // matching no branch keep whatever A22 the template has.
                            if (companyInfo?.CompanyShortName == "XL")
                            {
                                var text = "CIMB BANK BERHAND  Current Acc.No: 0000000001";
                                sheet.Cells["A22"].Value = text;
                                //获取目标子字符串的开始索引
                                int startIndex = text.IndexOf("0000000001");
                                //获取目标子字符串的END索引
                                Aspose.Cells.Font result = sheet.Cells["A22"].Characters(startIndex, "0000000001".Length).Font;
                                result.Name = "Times New Roman";
                                result.Size = 11;
                                result.IsBold = false;
                            }
                            else if (companyInfo?.CompanyShortName == "ST")
                            {
                                // For "ST" customers whose name starts with "MW/", the whole
                                // header and bank line are replaced with fixed text and the SST
                                // line in D5 is cleared. This needs a non-null CustomerName.
                                if (Invoices[0].CustomerName.StartsWith("MW/"))
                                {
                                    sheet.Cells["D1"].Value = "EXAMPLE FREIGHT COMPANY";
                                    sheet.Cells["N1"].Value = "(000000000000 (0000000-X))";
                                    sheet.Cells["D2"].Value = "LOT 1, EXAMPLE ROAD, 00000 SAMPLE CITY.";
                                    sheet.Cells["D3"].Value = "HP NO: 000-0000000";

                                    sheet.Cells["E21"].Value = "EXAMPLE FREIGHT COMPANY";
                                    var MW = "BANK ACC NO: 0000 0000 02";
                                    sheet.Cells["A22"].Value = MW;
                                    int MW2 = MW.IndexOf("0000 0000 02");
                                    Aspose.Cells.Font MW3 = sheet.Cells["A22"].Characters(MW2, "0000 0000 02".Length).Font;
                                    MW3.Name = "Times New Roman";
                                    MW3.Size = 11;
                                    MW3.IsBold = false;
                                    // Clearing D5 removes the "SST No.:" line written above for
                                    // this customer case.
                                    sheet.Cells["D5"].Value = "";
                                }
                                else
                                {
                                    var text = "PUBLIC BANK BERHAD     Current A/C No: 0000 0000 03";
                                    sheet.Cells["A22"].Value = text;
                                    //获取目标子字符串的开始索引
                                    int startIndex = text.IndexOf("0000 0000 03");
                                    //获取目标子字符串的END索引
                                    Aspose.Cells.Font result = sheet.Cells["A22"].Characters(startIndex, "0000 0000 03".Length).Font;
                                    result.Size = 11;
                                    result.Name = "Times New Roman";
                                    result.IsBold = false;
                                }
                            }
                            else if (companyInfo?.CompanyShortName == "ST MIRI")
                            {
                                // "ST MIRI" gets its own bank line and, like the MW/ case, an
                                // empty SST line in D5.
                                var text = "BANK ACC NO: 0000 0000 02";
                                sheet.Cells["A22"].Value = text;
                                //获取目标子字符串的开始索引
                                int startIndex = text.IndexOf("0000 0000 02");
                                //获取目标子字符串的END索引
                                Aspose.Cells.Font result = sheet.Cells["A22"].Characters(startIndex, "0000 0000 02".Length).Font;
                                result.Size = 11;
                                result.Name = "Times New Roman";
                                result.IsBold = false;
                                sheet.Cells["D5"].Value = "";
                            }

                            #endregion

                            #region 写入项目
                            // Columns D to H, K and M stay empty; they line up with the template
                            // so that Description, TaxRate and PriceUnit land in merged cells.
                            // Every column except No keeps the default string type, so prices and
                            // amounts are stored as text.
                            DataTable billTable = new DataTable
                            {
                                Columns = { "No", "ItemCode", "Description", "D", "E", "F", "G", "H", "Qty", "TaxRate", "K", "PriceUnit", "M", "Amount", "Remarks" }
                            };
                            // No is numeric so the later sort is numeric, e.g. 10 sorts after 9
                            // rather than after 1.
                            billTable.Columns["No"].DataType = typeof(long);
                            // Running sums for the current freight row: they are reset each time
                            // the unit price changes. The de* totals cover the whole invoice and
                            // are never reset.
                            decimal sum_Qty = 0, sum_Volume = 0, sum_freight = 0;
                            decimal detotal = 0, deSST = 0, deAmount = 0;
                            // Shared counter for the No column across freight, delivery and extra
                            // rows. It fixes the display order after the final sort.
                            long detailsIndex = 0;
                            string Unit = "";
                            //1）对分组并以单价排序的数据循环
                            var AddInfoi = new DataTable();
                            // Delivery and extra charge rows go into separate tables with the same
                            // columns. They are merged into billTable only after the loop, so the
                            // last freight row stays the last row while the loop reads it back.
                            AddInfoi = billTable.Clone();
                            var InsuranceCost = new DataTable();
                            InsuranceCost = billTable.Clone();
                            for (int i = 0; i < Invoices.Count; i++)
                            {
                                var currentInvoice = Invoices[i]; //当前发票
                                var currentPrice = currentInvoice.UnitPrice; //当前单价
                                decimal? lastPrice = null; //获取billTable最后一行
                                if (billTable.Rows.Count > 0)
                                {
                                    var lastRow = billTable.Rows[billTable.Rows.Count - 1];
                                    // The price is read back from the last freight row as text and
                                    // parsed, so the comparison is against the decimal value that
                                    // was written, not its string form.
                                    if (lastRow["PriceUnit"] != null && lastRow["PriceUnit"] != DBNull.Value)
                                    {
                                        lastPrice = Convert.ToDecimal(lastRow["PriceUnit"]);
                                    }
                                }

                                // A change is the first row of the group or any price different
                                // from the last freight row, including one side being null.
                                bool priceChanged = (billTable.Rows.Count == 0) || !Nullable.Equals(currentPrice, lastPrice);
                                if (billTable.Rows.Count > 0 && priceChanged)
                                {
                                    // Closes the previous freight line before a new one starts.
                                    // Split('\n')[1] takes the mark from the "OVERSEA FREIGHT
                                    // \n<mark>" description; then the carton count, the summed
                                    // volume with its unit, and the summed freight are written.
                                    // For example, QTY 5 and 3 give "*8 CTNS".
                                    billTable.Rows[billTable.Rows.Count - 1]["Description"] = $"OVERSEA FREIGHT \n" + billTable.Rows[billTable.Rows.Count - 1]["Description"].ToString().Split('\n')[1] + "\n*" + sum_Qty.ToString() + " CTNS";
                                    billTable.Rows[billTable.Rows.Count - 1]["Qty"] = string.Format("{0:0.##}{1}", sum_Volume, Unit);
                                    billTable.Rows[billTable.Rows.Count - 1]["Amount"] = sum_freight.ToString("0.##");
                                    sum_Qty = 0; sum_Volume = 0; sum_freight = 0; Unit = "";
                                }
                                // The unit of the latest row in a price run is the one printed for
                                // that freight line.
                                Unit = currentInvoice.Unit;
                                sum_Qty += currentInvoice.QTY ?? 0;
                                sum_Volume += currentInvoice.ChargeVolume ?? 0;
                                sum_freight += currentInvoice.Freight ?? 0;
                                //1.1 各发票 当前价格 与 第一条 或 billTable最后行unitPrice 不 一样 需要新增数据
                                if (priceChanged)
                                {
                                    // A new freight line starts with Qty empty and Amount 0; both
                                    // are filled in when the line is closed. PriceUnit is read
                                    // back on the next row.
                                    DataRow freightRow = billTable.NewRow();
                                    freightRow["No"] = ++detailsIndex;
                                    freightRow["ItemCode"] = "";
                                    freightRow["Description"] = $"OVERSEA FREIGHT \n" + currentInvoice.Marks;


                                    freightRow["Qty"] = "";

                                    // Any non-zero SST on a row marks it 6% and adds 6% of its
                                    // freight to the tax. Rows with SST zero or null are untaxed.
                                    freightRow["TaxRate"] = (currentInvoice.SST ?? 0) == 0 ? "" : "6%";
                                    freightRow["PriceUnit"] = currentInvoice.UnitPrice;
                                    freightRow["Amount"] = 0;
                                    freightRow["Remarks"] = currentInvoice.BillRemarks;
                                    billTable.Rows.Add(freightRow);
                                }
                                //计算金额
                                deSST += (currentInvoice.SST ?? 0) == 0 ? decimal.Zero : (currentInvoice.Freight ?? 0) * 0.06M;
                                // deAmount is the taxed total. For freight 100 with SST, deSST
                                // grows by 6.00, deAmount by 106.00 and detotal by 100.
                                deAmount += (currentInvoice.SST ?? 0) == 0 ? currentInvoice.Freight ?? 0 : (currentInvoice.Freight ?? 0) * 1.06M;
                                detotal += currentInvoice.Freight ?? 0;
                                // Each row with a delivery charge adds its own line rather than
                                // merging by price. It takes the next number after the current
                                // counter, so after sorting it follows the freight line it was
                                // generated under.
                                if ((currentInvoice.DeliveryCharge ?? 0) > 0)
                                {
                                    DataRow deliveryRow = AddInfoi.NewRow();
                                    // For example, freight line No 1, then delivery No 2 and
                                    // insurance No 3; a later same-price row's delivery gets No 4,
                                    // and the next price change's freight line gets No 5.
                                    deliveryRow["No"] = detailsIndex + 1;
                                    deliveryRow["ItemCode"] = "";
                                    deliveryRow["Description"] = $"LOCAL TRANSPORT\n" + currentInvoice.Marks;
                                    deliveryRow["Qty"] = "1 UNIT";

                                    deliveryRow["TaxRate"] = (currentInvoice.SST ?? 0) == 0 ? "" : "6%";
                                    deliveryRow["PriceUnit"] = currentInvoice.DeliveryCharge;
                                    deliveryRow["Amount"] = currentInvoice.DeliveryCharge;
                                    deliveryRow["Remarks"] = currentInvoice.Remarks;
                                    detailsIndex++;
                                    AddInfoi.Rows.Add(deliveryRow);
                                    detotal += currentInvoice.DeliveryCharge ?? 0;
                                    deSST += (currentInvoice.SST ?? 0) == 0 ? decimal.Zero : (currentInvoice.DeliveryCharge ?? 0) * 0.06M;
                                    deAmount += (currentInvoice.SST ?? 0) == 0 ? currentInvoice.DeliveryCharge ?? 0 : (currentInvoice.DeliveryCharge ?? 0) * 1.06M;
                                }

                                // Insurance, extras and pay charges share one table, and each one
                                // that is positive adds its own numbered line with the same tax
                                // rule as freight.
                                if ((currentInvoice.InsuranceCost ?? 0) > 0)
                                {
                                    DataRow newrow = InsuranceCost.NewRow();
                                    newrow["No"] = (detailsIndex + 1);
                                    newrow["ItemCode"] = "";
                                    newrow["Description"] = $"INSURANCE \n" + currentInvoice.Marks;
                                    newrow["Qty"] = "1 UNIT";

                                    newrow["TaxRate"] = (currentInvoice.SST ?? 0) == 0 ? "" : "6%";
                                    newrow["PriceUnit"] = currentInvoice.InsuranceCost;
                                    newrow["Amount"] = currentInvoice.InsuranceCost;
                                    newrow["Remarks"] = currentInvoice.Remarks;
                                    //计算金额
                                    detotal += currentInvoice.InsuranceCost ?? 0;
                                    deSST += (currentInvoice.SST ?? 0) == 0 ? decimal.Zero : (currentInvoice.InsuranceCost ?? 0) * 0.06M;
                                    deAmount += (currentInvoice.SST ?? 0) == 0 ? currentInvoice.InsuranceCost ?? 0 : (currentInvoice.InsuranceCost ?? 0) * 1.06M;


                                    detailsIndex++;
                                    InsuranceCost.Rows.Add(newrow);
                                }
                                // Extras and pay charges both print as "REIMBURSEMENT" and can
                                // each add a line for the same row.
                                if ((currentInvoice.ExtrasAmount ?? 0) > 0)
                                {
                                    DataRow newrow = InsuranceCost.NewRow();
                                    newrow["No"] = detailsIndex + 1;
                                    newrow["ItemCode"] = "";
                                    newrow["Description"] = $"REIMBURSEMENT\n" + currentInvoice.Marks;
                                    newrow["Qty"] = "1 UNIT";

                                    newrow["TaxRate"] = (currentInvoice.SST ?? 0) == 0 ? "" : "6%";
                                    newrow["PriceUnit"] = currentInvoice.ExtrasAmount;
                                    newrow["Amount"] = currentInvoice.ExtrasAmount;
                                    newrow["Remarks"] = currentInvoice.Remarks;
                                    //计算金额
                                    detotal += currentInvoice.ExtrasAmount ?? 0;
                                    deSST += (currentInvoice.SST ?? 0) == 0 ? decimal.Zero : (currentInvoice.ExtrasAmount ?? 0) * 0.06M;
                                    deAmount += (currentInvoice.SST ?? 0) == 0 ? currentInvoice.ExtrasAmount ?? 0 : (currentInvoice.ExtrasAmount ?? 0) * 1.06M;
                                    detailsIndex++;
                                    InsuranceCost.Rows.Add(newrow);
                                }
                                // Same handling as the extras line above, using PayCharge as
                                // price, amount and totals.
                                if ((currentInvoice.PayCharge ?? 0) > 0)
                                {
                                    DataRow newrow = InsuranceCost.NewRow();
                                    newrow["No"] = detailsIndex + 1;
                                    newrow["ItemCode"] = "";
                                    newrow["Description"] = $"REIMBURSEMENT\n" + currentInvoice.Marks;
                                    newrow["Qty"] = "1 UNIT";

                                    newrow["TaxRate"] = (currentInvoice.SST ?? 0) == 0 ? "" : "6%";
                                    newrow["PriceUnit"] = currentInvoice.PayCharge;
                                    newrow["Amount"] = currentInvoice.PayCharge;
                                    newrow["Remarks"] = currentInvoice.Remarks;
                                    //计算金额

                                    detotal += currentInvoice.PayCharge ?? 0;
                                    deSST += (currentInvoice.SST ?? 0) == 0 ? decimal.Zero : (currentInvoice.PayCharge ?? 0) * 0.06M;
                                    deAmount += (currentInvoice.SST ?? 0) == 0 ? currentInvoice.PayCharge ?? 0 : (currentInvoice.PayCharge ?? 0) * 1.06M;
                                    detailsIndex++;
                                    InsuranceCost.Rows.Add(newrow);
                                }
                            }


                            // The last price run is never followed by a change, so it is closed
                            // here. This Qty form puts a space between the volume and the unit,
                            // e.g. "8.5 M3".
                            if (billTable.Rows.Count > 0)
                            {
                                billTable.Rows[billTable.Rows.Count - 1]["Description"] = $"OVERSEA FREIGHT \n" + billTable.Rows[billTable.Rows.Count - 1]["Description"].ToString().Split('\n')[1] + "\n*" + sum_Qty.ToString() + " CTNS";
                                billTable.Rows[billTable.Rows.Count - 1]["Qty"] = string.Format("{0:0.##} ", sum_Volume) + Unit;
                                billTable.Rows[billTable.Rows.Count - 1]["Amount"] = sum_freight.ToString("0.##");
                            }
                            // Imported rows keep their No values, so sorting by No places each
                            // charge line after the freight line it followed.
                            if (AddInfoi != null && AddInfoi.Rows.Count > 0)
                            {
                                foreach (DataRow dr in AddInfoi.Rows) billTable.ImportRow(dr);
                            }
                            if (InsuranceCost != null && InsuranceCost.Rows.Count > 0)
                            {
                                foreach (DataRow dr in InsuranceCost.Rows) billTable.ImportRow(dr);
                            }
                            //排序后生成符合显示排序的表
                            billTable.DefaultView.Sort = "No ASC";
                            // ToTable gives a new table in No order. Rows added to newTable after
                            // this line stay at the end.
                            DataTable newTable = billTable.DefaultView.ToTable();
                            // The discount line has no No and sits at the end. It is 30% of the
                            // taxed total, e.g. deAmount 106.00 gives -31.80, which is taken from
                            // deAmount and detotal while deSST is left as it was.
                            if (companyInfo?.CompanyShortName == "XL" & IsDiscount)
                            {
                                var deDiscount = newTable.NewRow();
                                deDiscount["Description"] = "DISCOUNT 30%";
                                var Discount = -deAmount * 0.3M;
                                deDiscount["Amount"] = Discount.ToDecimal(2).ToString("0.##");
                                deAmount += Discount.ToDecimal(2);
                                detotal += Discount.ToDecimal(2);
                                newTable.Rows.Add(deDiscount);
                            }

                            // The item area always spans at least seven rows; shorter tables are
                            // padded with blank rows so the template layout below keeps its shape.
                            if (newTable.Rows.Count < 7)
                            {
                                var emptyRows = 7 - newTable.Rows.Count;
                                for (int i = 0; i < emptyRows; i++)
                                {
                                    var row = newTable.NewRow();
                                    row["ItemCode"] = "";
                                    newTable.Rows.Add(row);
                                }
                            }
                            // add is the number of item rows written. The totals rows are placed
                            // relative to it, e.g. seven rows put them at O25, O26 and O27.
                            var add = Math.Max(7, newTable.Rows.Count);

                            // 将数据填充到工作表
                            sheet.Cells.ImportDataTable(newTable, false, "A16");
                            // Row index 15 is sheet row 16, where the import starts. Each item row
                            // merges C to H for the description, J to K for the tax rate, L to M
                            // for the unit price, and O to R for remarks.
                            for (int i = 0; i < newTable.Rows.Count; i++)
                            {
                                sheet.Cells.Merge(15 + i, 2, 1, 6);
                                sheet.Cells.Merge(15 + i, 9, 1, 2);
                                sheet.Cells.Merge(15 + i, 11, 1, 2);
                                sheet.Cells.Merge(15 + i, 14, 1, 4);
                            }
                            // Subtotal, SST and taxed total go in column O on three consecutive
                            // rows below the item area.
                            sheet.Cells["O" + (18 + add).ToString()].Value = detotal.ToString("0.00");
                            sheet.Cells["O" + (19 + add).ToString()].Value = deSST.ToString("0.00");
                            sheet.Cells["O" + (20 + add).ToString()].Value = deAmount.ToString("0.00");
                            // The taxed total is formatted to at most two decimals and parsed
                            // back, so the amount in words matches the printed figure, e.g.
                            // 123.456 becomes 123.46.
                            decimal all = decimal.Parse(deAmount.ToString("0.##"));
                            sheet.Cells["A" + (18 + add).ToString()].Value = "RINGGIT MALAYSIA :" + NumberToWordsHelper.ToWords(all, "ml", 1);
                            //Invoice
                            string currentName = group.Key.Marks + " " + InvoiceNo;
                            // Characters that are not allowed in file names are replaced with "-",
                            // e.g. mark "A/B" and number "X:1" give "A-B X-1".
                            string pattern = @"[/\\:*?""<>|]"; // 匹配不合法字符
                            currentName = System.Text.RegularExpressions.Regex.Replace(currentName, pattern, "-"); // 替换为连字符


                            // JPG exports are first saved as .xlsx so they can be turned into
                            // images afterwards.
                            if (exportType == ToolClass.ExportType.Excel || exportType == ToolClass.ExportType.JPG)
                                currentName += ".xlsx";
                            else
                                currentName += ".pdf";
                            // The file is written straight into filePath. Two groups that yield
                            // the same mark and invoice number would share this path.
                            string manifestexcel = string.Format(@"{0}/{1}", filePath, currentName);
                            //切换到当前的工作表
                            workbook.Worksheets.ActiveSheetIndex = 0;//将指定的工作表设置为活动工作表
                            //将工作表设置为选定。所谓选定 ，可以简单的理解为，如果一个工作簿中包含多个工作表，那么选定的工作表就是打开工作簿时所显示的工作表。在Excel中每次可以选定多个工作表，但仅有一个是活动的。
                            workbook.Worksheets[0].IsSelected = true;
                            // PDF output embeds the standard Windows fonts so the invoice renders
                            // the same without them installed.
                            if (exportType == ToolClass.ExportType.Pdf)
                            {
                                PdfSaveOptions options = new PdfSaveOptions
                                {
                                    EmbedStandardWindowsFonts = true //嵌入字体
                                };
                                workbook.Save(manifestexcel, options);
                            }
                            else
                            {
                                workbook.Save(manifestexcel);
                            }
                            // For JPG only the images go into the ZIP, but the .xlsx is still
                            // listed for deletion along with each image.
                            if (exportType == ToolClass.ExportType.JPG)
                            {
                                listtemp.Add(manifestexcel);
                                var tempSheetList = TranferExcelToImage(manifestexcel, 0);
                                foreach (var item in tempSheetList)
                                {
                                    archive.CreateEntryFromFile(item, Path.GetFileName(item));
                                    listtemp.Add(item);
                                }
                            }
                            else
                            {
                                // 将文件添加到 ZIP 文件中

                                archive.CreateEntryFromFile(manifestexcel, Path.GetFileName(manifestexcel));

                                listtemp.Add(manifestexcel);
                            }
                        }

                        // Summary workbook: one row per mark, invoice number, export date and
                        // company, with quantity, volume and taxed total. It is built from the
                        // same row objects after the loop above has filled in numbers and dates.
                        var workbook1 = new Workbook(); //工作簿

                        Worksheet sheet1 = workbook1.Worksheets[0]; //工作表

                        DataTable table = new DataTable
                        {
                            Columns = { "ID CODE", "QTY", "TOTAL M3", "INVOICE", "TOTAL", "EXPORTDATE" }
                        };

                        //获取行与列
                        int index1 = sheet1.Cells["B2"].Row;
                        // B2 is row 1 and column 1 counted from zero, so the header styling covers
                        // B2 to G2 for the six columns.
                        int index2 = sheet1.Cells["B2"].Column;
                        //列的长度
                        int cols = table.Columns.Count;

                        //标题栏
                        Style style1 = workbook1.CreateStyle(); //创建样式
                        style1.Pattern = BackgroundType.Solid; //单一背景颜色
                        style1.ForegroundColor = Color.Yellow; //背景色
                        style1.Font.IsBold = true; //设置字体加粗
                        style1.HorizontalAlignment = TextAlignmentType.Center;
                        style1.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin; //设置顶部边框为细线
                        style1.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin; //设置左边框为细线
                        style1.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin; //设置右边框为细线
                        style1.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin; //设置底部边框为细线

                        // Only the header cells get the yellow bold style; the data cells are
                        // styled separately below.
                        for (int i = 0; i < cols; i++)
                        {
                            Cell cell1 = sheet1.Cells[index1, index2 + i];
                            cell1.SetStyle(style1);
                        }

                        Cells cells = sheet1.Cells; //单元格
                        // Widths are set for columns B to G (indices 1 to 6), matching the six
                        // summary columns.
                        cells.SetColumnWidth(1, 12); //设置某一列的宽度
                        cells.SetColumnWidth(2, 8); //第1个参数为被调整的列（0代表第一列）
                        cells.SetColumnWidth(3, 12); //第2个参数为被调整的宽度（0.12是1px）
                        cells.SetColumnWidth(4, 14);
                        cells.SetColumnWidth(5, 10);
                        cells.SetColumnWidth(6, 14);
                        // The key differs from the invoice grouping: it leaves out InsideNO and
                        // adds ExportIoDate. Groups that differ only in inside number are combined
                        // into one summary row.
                        var groupedInvoices1 = containerSendWayBills.GroupBy(g => new { g.Marks, g.InvoiceNo, g.ExportIoDate, g.CompanyId }).OrderBy(s => s.Key.Marks).ToList();
                        //写入里面的数据
                        foreach (var group in groupedInvoices1)
                        {
                            DataRow newRow = table.NewRow();
                            newRow["ID CODE"] = group.Key.Marks;
                            // Null quantities and volumes are skipped, so a group with none of
                            // them shows 0.
                            newRow["QTY"] = group.Where(e => e.QTY != null).Sum(e => e.QTY.Value);
                            newRow["TOTAL M3"] = group.Where(e => e.ChargeVolume != null).Sum(e => e.ChargeVolume.Value); ;
                            newRow["INVOICE"] = group.Key.InvoiceNo;
                            newRow["EXPORTDATE"] = group.Key.ExportIoDate?.ToString("dd/M/yyyy");
                            var companyInfo = CompanyExtends.FirstOrDefault(e => e.CompanyId == group.Key.CompanyId);
                            // The total is worked out per row: all five charges, less 30% for
                            // discounted "XL" groups, then times 1.06 when SST is above zero. For
                            // example, charges 100 with discount and SST give 74.20.
                            newRow["TOTAL"] = group.Sum(item =>
                            {
                                var feeSum = (item.Freight ?? 0) + (item.DeliveryCharge ?? 0) + (item.InsuranceCost ?? 0) + (item.ExtrasAmount ?? 0) + (item.PayCharge ?? 0);
                                if (companyInfo?.CompanyShortName == "XL" & IsDiscount)
                                {
                                    feeSum = feeSum - (feeSum * 0.3M);
                                }
                                return (item.SST ?? 0) > 0 ? feeSum * 1.06M : feeSum;
                            });
                            table.Rows.Add(newRow);
                        }

                        // The true argument writes the column names as the header in row 2, and
                        // data starts in row 3.
                        sheet1.Cells.ImportDataTable(table, true, "B2"); //将table导入单元格

                        // Data rows begin one row below the header, and each gets thin borders and
                        // centered text.
                        int index3 = index1 + 1;
                        int rows = table.Rows.Count;
                        int cols1 = table.Columns.Count;

                        Style style2 = workbook1.CreateStyle(); //创建样式
                        style2.HorizontalAlignment = TextAlignmentType.Center;
                        style2.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin; //设置顶部边框为细线
                        style2.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin; //设置左边框为细线
                        style2.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin; //设置右边框为细线
                        style2.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin; //设置底部边框为细线

                        for (int i = 0; i < rows; i++)
                        {
                            for (int j = 0; j < cols1; j++)
                            {
                                Cell cell1 = sheet1.Cells[index3 + i, index2 + j];
                                cell1.SetStyle(style2);
                            }
                        }

                        string manifestexcel1 = "";

                        // Only Excel exports get an .xlsx summary; Pdf and JPG both produce a PDF
                        // summary.
                        if (exportType == ToolClass.ExportType.Excel)
                        {

                            manifestexcel1 = "Total.xlsx";
                        }
                        else
                        {
                            manifestexcel1 = "Total.pdf";
                        }

                        // The summary always uses the fixed name "Total", so repeated exports into
                        // the same folder overwrite it before it is zipped.
                        string pathexe = string.Format(@"{0}/{1}", filePath, manifestexcel1);
                        if (exportType == ToolClass.ExportType.Excel)
                        {
                            workbook1.Save(pathexe); //保存Excel
                        }
                        else
                        {
                            PdfSaveOptions options = new PdfSaveOptions();
                            options.EmbedStandardWindowsFonts = true;
                            workbook1.Save(pathexe, options); //保存Excel
                        }
                        // 将文件添加到 ZIP 文件中

                        archive.CreateEntryFromFile(pathexe, Path.GetFileName(pathexe));
                        // Listed with the other files so it is deleted once the archive is closed.
                        listtemp.Add(pathexe);
                    }
                }

                // Runs after the archive and its stream are disposed, so every entry has already
                // been copied into the ZIP. Only the ZIP remains in filePath.
                foreach (var item in listtemp)
                {
                    File.Delete(item);
                }

                // Set only after a full run. Any exception leaves the method before this line, so
                // callers never get a name for a partial archive.
                returnValue = zipFileName;
                #endregion
            }
            catch (Exception)
            {
                // Rethrows with the original stack trace. Files already saved before the failure
                // are not deleted on this path.
                throw;
            }


            return returnValue;
        }
    }
}
