/*
 * Builds one delivery-order form per distinct consignee group from a list of container waybills,
 * saves each form as a PDF, and packs all the PDFs into one zip archive under filePath. The
 * waybills are first reduced to unique combinations of marks, P/O number, customer, address,
 * phone, contact, remarks and export date, capped at 50. For each combination, the matching
 * waybills supply a delivery number and export date, which are reused or obtained from
 * ContainerDALHelper, and fill the template's named text boxes and an item table. The temporary
 * PDFs are deleted once the archive is closed, and the zip's file name is returned.
 */
using LitJson;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Globalization;
using System.Timers;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.DAL;
using log4net;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// 导出派送单，自定义PDF文件名
        /// </summary>
        public static string ExportSendList_Exteam(
          UserSession userSession,
          string TemplatePath,
            string filePath,
            string fileName,
          List<ContainerSendWayBillModel> containerSendWayBills)
        {
            string zipFileName = "";
            try
            {
                // Only waybills with non-null Marks become forms. Distinct works because anonymous
                // types compare by every property value, and nulls are mapped to empty strings
                // first, so a null field and an empty one fall into the same group.
                var deliveryOrders = (from item in containerSendWayBills
                            where item.Marks != null
                            select new
                            {
                                Marks = item.Marks ?? string.Empty,
                                InsideNO = item.InsideNO ?? string.Empty,
                                CustomerName = item.CustomerName ?? string.Empty,
                                Address = item.ShipAddress ?? string.Empty,
                                Tel = item.ShipToTel ?? string.Empty,
                                Contact = item.ShipToContact ?? string.Empty,
                                Remarks = item.Remarks ?? string.Empty,
                                ExportDoDate = item.ExportDoDate ?? string.Empty
                            }).Distinct().ToList();
                // The template is opened once and copied into a fresh workbook for each form, so
                // edits to one form never carry into the next.
                Aspose.Cells.Workbook templateWorkbook = new Aspose.Cells.Workbook(TemplatePath);
                int count = deliveryOrders.Count;
                // The cap is checked before the zip file is created, so more than 50 groups throws
                // without writing anything.
                if (count > 50)
                    throw new Exception("一次最多导出50张派送单");
                List<string> pdfPaths = new List<string>();
                string InEntryName = fileName + ".zip";
                // The archive is named fileName plus ".zip" inside filePath. That bare name, not
                // the full path, is what the method returns.
                string zipPath = System.IO.Path.Combine(filePath, InEntryName);
                Stream ZipStream;
                // FileMode.Create replaces any existing zip with the same name.
                using (ZipStream = new FileStream(zipPath, FileMode.Create))
                {
                    using (ZipArchive archive = new ZipArchive(ZipStream, ZipArchiveMode.Create))
                    {
                        // Logs the whole input list as JSON before any form is built.
                        logger.Info(string.Format("生成DO号码，查出运单json：{0} ", JsonConvert.SerializeObject(containerSendWayBills)));
                        for (int orderIndex = 0; orderIndex < deliveryOrders.Count; ++orderIndex)
                        {
                            Aspose.Cells.Workbook formWorkbook = new Aspose.Cells.Workbook();
                            formWorkbook.Copy(templateWorkbook);
                            Aspose.Cells.Worksheet worksheet = formWorkbook.Worksheets[0];
                            worksheet.PageSetup.Zoom = 70;  //派送单缩小到70%
                            worksheet.PageSetup.LeftMargin = 0.64;
                            worksheet.PageSetup.RightMargin = 0.64;
                            worksheet.PageSetup.TopMargin = 1.5;
                            worksheet.PageSetup.BottomMargin = 1.5;
                            // The sheet name also becomes the PDF file name and the zip entry
                            // name.
                            string sheetName = "DO " + deliveryOrders[orderIndex].InsideNO + " " + deliveryOrders[orderIndex].Marks;
                            // Excel rejects sheet names longer than 31 characters, so longer names
                            // are cut to their first 31.
                            if (sheetName.Length > 31)
                                sheetName = sheetName.Substring(0, 31);
                            worksheet.Name = sheetName;
                            //找到对应运单
                            List<ContainerSendWayBillModel> matchedWaybills = (from w in containerSendWayBills
                                                                     where (w.CustomerName ?? string.Empty) == deliveryOrders[orderIndex].CustomerName && (w.Marks ?? string.Empty) == deliveryOrders[orderIndex].Marks && (w.InsideNO ?? string.Empty) == deliveryOrders[orderIndex].InsideNO && (w.ShipAddress ?? string.Empty) == deliveryOrders[orderIndex].Address && (w.ShipToTel ?? string.Empty) == deliveryOrders[orderIndex].Tel && (w.ShipToContact ?? string.Empty) == deliveryOrders[orderIndex].Contact && (w.Remarks ?? string.Empty) == deliveryOrders[orderIndex].Remarks && (w.ExportDoDate ?? string.Empty) == deliveryOrders[orderIndex].ExportDoDate
                                                                     select w).ToList<ContainerSendWayBillModel>();
                            // The match below compares the same fields with the same null-to-empty
                            // rule as the grouping projection, so the list always holds at least
                            // the waybill that produced this group, and matchedWaybills[0] always
                            // exists.
                            string deliveryNo = "";
                            string exportDoDate = "";

                            //导出日期为空时使用当前日期
                            if (string.IsNullOrEmpty(deliveryOrders[orderIndex].ExportDoDate))
                            {
                                // The day is padded to two digits and the month is not, so 5 March
                                // gives "05/3/" followed by the four-digit year.
                                exportDoDate = DateTime.Now.ToString("dd/M/yyyy");
                            }
                            else
                            {
                                exportDoDate = deliveryOrders[orderIndex].ExportDoDate;
                            }
                            // The first matched waybill decides whether a delivery number already
                            // exists for the whole group.
                            if (matchedWaybills != null && matchedWaybills.Count > 0 && !string.IsNullOrWhiteSpace(matchedWaybills[0].DeliveryNo))
                                deliveryNo = matchedWaybills[0].DeliveryNo;
                            // With no stored number, a new one is generated. The displayed date
                            // then stays as the group's export date, or today's date if it was
                            // empty.
                            if (string.IsNullOrWhiteSpace(deliveryNo) || matchedWaybills.Count == 0)
                            {
                                logger.Info(string.Format("生成DO号码，匹配到的运单json：{0} ", JsonConvert.SerializeObject(matchedWaybills)));
                                string waybillIds = string.Join(",", matchedWaybills.Select<ContainerSendWayBillModel, long>(w => w.Id.GetValueOrDefault()).Distinct<long>().ToArray<long>());
                                DateTime loadingDate = DateTime.ParseExact(matchedWaybills[0].LoadingDate, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                // The generator gets the current time, the comma-joined distinct
                                // waybill Ids (a missing Id counts as 0), and the first waybill's
                                // container Id.
                                deliveryNo = ContainerDALHelper.GenerateDeliveryNumber(DateTime.Now, waybillIds, Transformation.ToInt(matchedWaybills[0].ContainerId), null);
                            }
                            else if (!string.IsNullOrWhiteSpace(deliveryNo) && string.IsNullOrWhiteSpace(deliveryOrders[orderIndex].ExportDoDate))
                            {
                                // A stored number with no export date: the date is written back
                                // for the group's waybills, and the returned string is what the
                                // header shows.
                                string waybillIds = string.Join(",", matchedWaybills.Select<ContainerSendWayBillModel, long>(w => w.Id.GetValueOrDefault()).Distinct<long>().ToArray<long>());
                                exportDoDate = ContainerDALHelper.UpdateExportDoDate(waybillIds, Transformation.ToInt(matchedWaybills[0].ContainerId), null);
                            }
                            Aspose.Cells.Drawing.ShapeCollection shapes = worksheet.Shapes;
                            string headerText = "";
                            // The header has five lines: D/O number, date, P/O (InsideNO), fixed
                            // C.B.D terms, and the customer name as marking.
                            headerText = headerText + "D/O NO  : " + deliveryNo + "\n";
                            headerText = headerText + "Date        : " + exportDoDate + "\n";
                            headerText = headerText + "P/O NO  : " + deliveryOrders[orderIndex].InsideNO + "\n";
                            headerText += "Terms     : C.B.D\n";
                            headerText = headerText + "Marking : " + deliveryOrders[orderIndex].CustomerName;
                            // Because of the matching rule above, this branch always runs.
                            if (matchedWaybills.Count > 0)
                            {
                                if (shapes != null)
                                {
                                    foreach (Aspose.Cells.Drawing.Shape shape in shapes)
                                    {
                                        // Shapes are found by their names in the template. Shapes
                                        // with other names are left unchanged, and a template
                                        // missing one of these names simply leaves that field
                                        // unfilled.
                                        switch (shape.Name)
                                        {
                                            case "Textbox 4":  //派送单红色部分
                                                shape.TextFrame.AutoSize = false;
                                                shape.Text = headerText;
                                                shape.Font.Size = 16;
                                                shape.Font.IsBold = true;
                                                break;
                                            case "Textbox 7":   //发货公司名称
                                                // Shipper and consignee boxes take their values from
                                                // the first matched waybill only, since every
                                                // waybill in the group shares the consignee fields
                                                // it was matched on.
                                                shape.Text = "Arrange by:\n" + matchedWaybills[0].CorporateName + "\n" + matchedWaybills[0].CustomerAddress;
                                                shape.Font.Size = 16;
                                                shape.IsTextWrapped = true;
                                                break;
                                            case "Textbox 8":   //发货公司电话
                                                shape.Text = "TEL:" + matchedWaybills[0].CustomerTel;
                                                shape.Font.Size = 16;
                                                break;
                                            case "Textbox 9":  //发货公司人员
                                                shape.Text = "Attn:" + matchedWaybills[0].CustomerContact;
                                                shape.Font.Size = 16;
                                                break;
                                            case "Textbox 18":  //收货公司地址
                                                shape.Text = "Delivery Address:\n" + matchedWaybills[0].ShipAddress;
                                                shape.Font.Size = 16;
                                                shape.IsTextWrapped = true;
                                                break;
                                            case "Textbox 19":  //收货公司电话
                                                shape.Text = "TEL:" + matchedWaybills[0].ShipToTel;
                                                shape.Font.Size = 16;
                                                shape.Width = shape.Width *
                                                        Transformation.ToInt(1.5);
                                                shape.IsTextWrapped = false;
                                                break;
                                            case "Textbox 20": //收货公司人员
                                                shape.Text = "Attn:" + matchedWaybills[0].ShipToContact;
                                                shape.Font.Size = 16;
                                                break;
                                            case "Textbox 101": //收货公司备注
                                                shape.Text = "REMARK:" + matchedWaybills[0].Remarks;
                                                shape.Font.Size = 16;
                                                shape.IsTextWrapped = true;
                                                break;
                                        }
                                    }
                                }
                                // The table is imported from column A without headers. No1 is
                                // never filled, so column A gets empty cells and No lands in
                                // column B.
                                DataTable dt =new DataTable();
                                dt.Columns.Add("No1", typeof(int));
                                dt.Columns.Add("No", typeof(int));
                                dt.Columns.Add("Marks", typeof(string));
                                dt.Columns.Add("Description", typeof(string));//货物描述
                                decimal sum = 0;
                                // printedRowCount counts the rows actually printed and goes back down whenever
                                // a waybill is merged into the row above.
                                long printedRowCount = 0;  //excel打印真正的序号
                                string previousMarks = "";
                                // When consecutive waybills share Marks, no new row is added.
                                // Instead, the last row's description is rewritten with the
                                // running carton total. For example, QTY 5 then QTY 3 under the
                                // same marks gives a single row reading "*8 CTNS".
                                for (int index = 0; index < matchedWaybills.Count; ++index)
                                {
                                    DataRow row = dt.NewRow();
                                    ContainerSendWayBillModel waybill = matchedWaybills[index]; //带着索引循环出对应的运单
                                    row["No"] = index + 1;//序号
                                    row["Marks"] = "";
                                    row["Description"] = "TRANSPORT FEE\n" + waybill.Marks + "\n*" + waybill.QTY.ToString() + " CTNS"; //货物描述
                                    printedRowCount++;
                                    sum += StringHelper.ToLong(waybill.QTY);  //件数
                                    // The first waybill always adds a row. Later ones either merge
                                    // into the previous row or start a new one.
                                    if (dt.Rows.Count > 0 && index > 0)
                                    {
                                        if (previousMarks == waybill.Marks)
                                        {
                                            dt.Rows[dt.Rows.Count - 1]["Description"] = "TRANSPORT FEE\n" + waybill.Marks + "\n*" + sum.ToString() + " CTNS";
                                            --printedRowCount;
                                        }
                                        else
                                        {
                                            sum = 0M;
                                            dt.Rows.Add(row);
                                        }
                                    }
                                    else
                                        dt.Rows.Add(row);
                                    previousMarks = waybill.Marks;
                                }
                                // The table is padded with blank rows to at least three, so one
                                // printed row gets two blanks and two rows get one.
                                if (dt.Rows.Count == 1)
                                {
                                    for (int index = 0; index < 2; ++index)
                                    {
                                        DataRow row = dt.NewRow();
                                        row["Marks"] = "";
                                        row["Description"] = "";
                                        dt.Rows.Add(row);
                                    }
                                }
                                else if (dt.Rows.Count == 2)
                                {
                                    DataRow row = dt.NewRow();
                                    row["Marks"] = "";
                                    row["Description"] = "";
                                    dt.Rows.Add(row);
                                }
                                // "A22" is zero-based row 21, so three rows fill indices 21 to 23.
                                worksheet.Cells.ImportDataTable(dt, false, "A22");
                                // Removes the first template row below the imported data. With
                                // three rows, that is index 24.
                                worksheet.Cells.DeleteRow(21 + dt.Rows.Count);
                            }
                            string FileName = worksheet.Name + ".pdf";
                            // A second form under the same name (same P/O and marks, other remarks
                            // or export date) gets " - 2", " - 3" and so on, so no PDF or zip entry
                            // is written twice under one name.
                            for (int n = 2; pdfPaths.Contains(string.Format("{0}/{1}", filePath, FileName)); n++)
                                FileName = worksheet.Name + " - " + n + ".pdf";
                            string pdfPath = string.Format("{0}/{1}", filePath, FileName);
                            // The first sheet is made active and selected before saving, so it is
                            // the sheet the saved file is built from.
                            formWorkbook.Worksheets.ActiveSheetIndex = 0;
                            formWorkbook.Worksheets[0].IsSelected = true;
                            // Aspose picks the output format from the ".pdf" extension.
                            formWorkbook.Save(pdfPath);
                            // Each entry is named by the file name alone, so the archive has no
                            // folders.
                            ZipFileExtensions.CreateEntryFromFile(archive, pdfPath, System.IO.Path.GetFileName(pdfPath));
                            // The path is recorded after its entry is written. The duplicate-name
                            // loop above checks this list, and the cleanup below uses it too.
                            pdfPaths.Add(pdfPath);
                        }
                    }
                }
                // Runs only after the archive and its stream are disposed, leaving just the zip in
                // filePath.
                foreach (string path in pdfPaths)
                    File.Delete(path);
                // zipFileName is set only when every form succeeded. Any exception is rethrown, so
                // the empty initial value is never returned.
                zipFileName = InEntryName;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return zipFileName;
        }


    }
}
