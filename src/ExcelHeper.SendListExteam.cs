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
            string str3 = "";
            try
            {
                // Distinct works here because anonymous types compare every field by value, so
                // each distinct combination of marks, P/O, customer, address, contacts, remarks
                // and export date becomes one delivery order. Waybills without Marks are dropped
                // before grouping.
                var list = (from item in (IEnumerable<ContainerSendWayBillModel>)containerSendWayBills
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
                Aspose.Cells.Workbook workbook1 = new Aspose.Cells.Workbook(TemplatePath);
                int count = list.Count;
                // The 50-form limit is checked after grouping, so it counts delivery orders, not
                // waybills. The template is already loaded by this point.
                if (count > 50)
                    throw new Exception("一次最多导出50张派送单");
                List<string> stringList = new List<string>();
                string InEntryName = fileName + ".zip";
                string str4 = System.IO.Path.Combine(filePath, InEntryName);
                Stream ZipStream;
                // The zip is opened before any PDF is produced. Each PDF is written to filePath
                // first, then copied into the archive, and the loose files are deleted only after
                // the archive is disposed.
                using (ZipStream = (Stream)new FileStream(str4, FileMode.Create))
                {
                    using (ZipArchive archive = new ZipArchive(ZipStream, ZipArchiveMode.Create))
                    {
                        // Logs the whole input batch once, before any delivery numbers are
                        // created, so generated numbers can be traced back to their source
                        // waybills.
                        logger.Info(string.Format("生成DO号码，查出运单json：{0} ", JsonConvert.SerializeObject(containerSendWayBills)));
                        for (int index1 = 0; index1 < list.Count; ++index1)
                        {
                            Aspose.Cells.Workbook workbook2 = new Aspose.Cells.Workbook();
                            // Each form starts from a fresh copy of the template, so filled text
                            // boxes and imported rows from one destination never carry into the
                            // next.
                            workbook2.Copy(workbook1);
                            Aspose.Cells.Worksheet worksheet = workbook2.Worksheets[0];
                            worksheet.PageSetup.Zoom = 70;  //派送单缩小到70%
                            worksheet.PageSetup.LeftMargin = 0.64;
                            worksheet.PageSetup.RightMargin = 0.64;
                            worksheet.PageSetup.TopMargin = 1.5;
                            worksheet.PageSetup.BottomMargin = 1.5;
                            string str5 = "DO " + list[index1].InsideNO + " " + list[index1].Marks;
                            // Excel limits worksheet names to 31 characters. The same truncated
                            // name is used for the PDF file and its zip entry.
                            if (str5.Length > 31)
                                str5 = str5.Substring(0, 31);
                            worksheet.Name = str5;
                            //找到对应运单
                            List<ContainerSendWayBillModel> list2 = (from w in (IEnumerable<ContainerSendWayBillModel>)containerSendWayBills
                                                                     where (w.CustomerName ?? string.Empty) == list[index1].CustomerName && (w.Marks ?? string.Empty) == list[index1].Marks && (w.InsideNO ?? string.Empty) == list[index1].InsideNO && (w.ShipAddress ?? string.Empty) == list[index1].Address && (w.ShipToTel ?? string.Empty) == list[index1].Tel && (w.ShipToContact ?? string.Empty) == list[index1].Contact && (w.Remarks ?? string.Empty) == list[index1].Remarks && (w.ExportDoDate ?? string.Empty) == list[index1].ExportDoDate
                                                                     select w).ToList<ContainerSendWayBillModel>();
                            string str6 = "";
                            string str7 = "";

                            //导出日期为空时使用当前日期
                            if (string.IsNullOrEmpty(list[index1].ExportDoDate))
                            {
                                // The "dd/M/yyyy" pattern gives a two-digit day and a month
                                // without a leading zero.
                                str7 = DateTime.Now.ToString("dd/M/yyyy");
                            }
                            else
                            {
                                str7 = list[index1].ExportDoDate;
                            }
                            // The delivery number is taken from the first matched waybill only.
                            // Other waybills in the group are not consulted.
                            if (list2 != null && list2.Count > 0 && !string.IsNullOrWhiteSpace(list2[0].DeliveryNo))
                                str6 = list2[0].DeliveryNo;
                            // With no delivery number yet, a new one is generated for all matched
                            // waybill ids, passed as a comma-separated list with duplicates
                            // removed.
                            if (string.IsNullOrWhiteSpace(str6) || list2.Count == 0)
                            {
                                logger.Info(string.Format("生成DO号码，匹配到的运单json：{0} ", JsonConvert.SerializeObject(list2)));
                                string str8 = string.Join(",", list2.Select<ContainerSendWayBillModel, long>(w => w.Id.GetValueOrDefault()).Distinct<long>().ToArray<long>());
                                DateTime target = DateTime.ParseExact(list2[0].LoadingDate, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                str6 = ContainerDALHelper.GenerateDeliveryNumber(DateTime.Now, str8, Transformation.ToInt(list2[0].ContainerId), null);
                            }
                            else if (!string.IsNullOrWhiteSpace(str6) && string.IsNullOrWhiteSpace(list[index1].ExportDoDate))
                            {
                                string str8 = string.Join(",", list2.Select<ContainerSendWayBillModel, long>(w => w.Id.GetValueOrDefault()).Distinct<long>().ToArray<long>());
                                str7 = ContainerDALHelper.UpdateExportDoDate(str8, Transformation.ToInt(list2[0].ContainerId), null);
                            }
                            Aspose.Cells.Drawing.ShapeCollection shapes = worksheet.Shapes;
                            // This text fills the red header box: delivery number, date, P/O
                            // (InsideNO), fixed C.B.D terms and the customer name as marking.
                            string str9 = "";
                            str9 = str9 + "D/O NO  : " + str6 + "\n";
                            str9 = str9 + "Date        : " + str7 + "\n";
                            str9 = str9 + "P/O NO  : " + list[index1].InsideNO + "\n";
                            str9 += "Terms     : C.B.D\n";
                            str9 = str9 + "Marking : " + list[index1].CustomerName;
                            // The shapes and the line table are filled only when at least one
                            // waybill matched. Otherwise the form is saved with the template's own
                            // text.
                            if (list2.Count > 0)
                            {
                                if (shapes != null)
                                {
                                    foreach (Aspose.Cells.Drawing.Shape shape in (Aspose.Cells.CollectionBase<Aspose.Cells.Drawing.Shape>)shapes)
                                    {
                                        // Shapes are matched by their names in the template, so
                                        // renaming a text box there leaves it blank on the form.
                                        switch (shape.Name)
                                        {
                                            case "Textbox 4":  //派送单红色部分
                                                shape.TextFrame.AutoSize = false;
                                                shape.Text = str9;
                                                shape.Font.Size = 16;
                                                shape.Font.IsBold = true;
                                                break;
                                            case "Textbox 7":   //发货公司名称
                                                shape.Text = "Arrange by:\n" + list2[0].CorporateName + "\n" + list2[0].CustomerAddress;
                                                shape.Font.Size = 16;
                                                shape.IsTextWrapped = true;
                                                break;
                                            case "Textbox 8":   //发货公司电话
                                                shape.Text = "TEL:" + list2[0].CustomerTel;
                                                shape.Font.Size = 16;
                                                break;
                                            case "Textbox 9":  //发货公司人员
                                                shape.Text = "Attn:" + list2[0].CustomerContact;
                                                shape.Font.Size = 16;
                                                break;
                                            case "Textbox 18":  //收货公司地址
                                                shape.Text = "Delivery Address:\n" + list2[0].ShipAddress;
                                                shape.Font.Size = 16;
                                                shape.IsTextWrapped = true;
                                                break;
                                            case "Textbox 19":  //收货公司电话
                                                shape.Text = "TEL:" + list2[0].ShipToTel;
                                                shape.Font.Size = 16;
                                                shape.Width = shape.Width *
                                                        Transformation.ToInt(1.5);
                                                shape.IsTextWrapped = false;
                                                break;
                                            case "Textbox 20": //收货公司人员
                                                shape.Text = "Attn:" + list2[0].ShipToContact;
                                                shape.Font.Size = 16;
                                                break;
                                            case "Textbox 101": //收货公司备注
                                                shape.Text = "REMARK:" + list2[0].Remarks;
                                                shape.Font.Size = 16;
                                                shape.IsTextWrapped = true;
                                                break;
                                        }
                                    }
                                }
                                DataTable dt =new DataTable();
                                dt.Columns.Add("No1", typeof(int));
                                // No1 stays empty. It only shifts the imported columns so that No,
                                // Marks and Description land in the template's B, C and D columns.
                                dt.Columns.Add("No", typeof(int));
                                dt.Columns.Add("Marks", typeof(string));
                                dt.Columns.Add("Description", typeof(string));//货物描述
                                decimal sum = 0;
                                // num counts the rows actually printed and goes back down whenever
                                // a waybill is merged into the row above.
                                long num = 0;  //excel打印真正的序号
                                string str10 = "";
                                for (int index = 0; index < list2.Count; ++index)
                                {
                                    DataRow row = dt.NewRow();
                                    ContainerSendWayBillModel waybill = list2[index]; //带着索引循环出对应的运单
                                    row["No"] = index + 1;//序号
                                    row["Marks"] = "";
                                    row["Description"] = "TRANSPORT FEE\n" + waybill.Marks + "\n*" + waybill.QTY.ToString() + " CTNS"; //货物描述
                                    num++;
                                    sum += StringHelper.ToLong(waybill.QTY);  //件数
                                    // Adjacent waybills with the same Marks are merged into the
                                    // previous row, and its carton text is rewritten from the
                                    // running sum. Only adjacent waybills merge, so the same mark
                                    // reappearing later starts a new row.
                                    if (dt.Rows.Count > 0 && index > 0)
                                    {
                                        if (str10 == waybill.Marks)
                                        {
                                            dt.Rows[dt.Rows.Count - 1]["Description"] = "TRANSPORT FEE\n" + waybill.Marks + "\n*" + sum.ToString() + " CTNS";
                                            --num;
                                        }
                                        else
                                        {
                                            sum = 0M;
                                            dt.Rows.Add(row);
                                        }
                                    }
                                    else
                                        dt.Rows.Add(row);
                                    str10 = waybill.Marks;
                                }
                                // The table is padded to at least three rows, so the template area
                                // below is always overwritten the same way. For example, one real
                                // row becomes rows 22 to 24.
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
                                // Data starts at A22, the first line-item row of the template,
                                // with no header row imported.
                                worksheet.Cells.ImportDataTable(dt, false, "A22");
                                // DeleteRow is zero-based, so 21 + count is the row right after
                                // the imported block. With three rows (sheet rows 22 to 24) it
                                // deletes sheet row 25.
                                worksheet.Cells.DeleteRow(21 + dt.Rows.Count);
                            }
                            string FileName = worksheet.Name + ".pdf";
                            // A second form under the same name (same P/O and marks, other remarks
                            // or export date) gets " - 2", " - 3" and so on, so no PDF or zip entry
                            // is written twice under one name.
                            for (int n = 2; stringList.Contains(string.Format("{0}/{1}", filePath, FileName)); n++)
                                FileName = worksheet.Name + " - " + n + ".pdf";
                            string str11 = string.Format("{0}/{1}", filePath, FileName);
                            // The first sheet is made active and selected so it is the one
                            // rendered. The .pdf extension in the path makes the workbook save as
                            // PDF.
                            workbook2.Worksheets.ActiveSheetIndex = 0;
                            workbook2.Worksheets[0].IsSelected = true;
                            workbook2.Save(str11);
                            // The zip entry uses only the file name, so the archive has a flat
                            // structure.
                            ZipFileExtensions.CreateEntryFromFile(archive, str11, System.IO.Path.GetFileName(str11));
                            stringList.Add(str11);
                        }
                    }
                }
                foreach (string path in stringList)
                    File.Delete(path);
                // Returns the zip file name only, not the full path. The zip itself is written
                // under filePath.
                str3 = InEntryName;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return str3;
        }


    }
}
