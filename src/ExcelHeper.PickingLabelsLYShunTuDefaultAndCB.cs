/*
 * Fills picking-label workbooks from an Aspose.Cells template, one worksheet per waybill, then
 * saves the workbook as .xlsx and passes that path to TranferExcelToPDF. All four methods follow
 * the same order. They load the template, append copies until there is one sheet per waybill, and
 * write header cells (plus QR and barcode images in some layouts) into sheet i for waybill i. They
 * then build a DataTable of that waybill's parcels and import it without headers at a fixed anchor
 * cell, and save only after every sheet is filled. The methods differ in cell positions, in which
 * parcel columns exist and in branches keyed on UserSession.LoginCompany. Any exception, including
 * the blank-company check, stops the export before anything is saved.
 */
using Aspose.Cells.Drawing;
using BarcodeLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using ThoughtWorks.QRCode.Codec;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// Builds one sheet per waybill with the company at A1, a QR code near F3, a Code 128
        /// barcode at A7, text rows down to row 11 and the parcel table from A14. With an empty
        /// list no sheet is written and the template is saved unchanged.
        /// </summary>
        public static void ExportPickingLabel_LY(UserSession userSession, string TemplatePath, string ExportPath, List<WaybillPickingModel> waybillPickingModels)
        {
            try
            {
                // The template is loaded fresh on each call, so every sheet filled below is either
                // this template's sheet or a copy of it.
                Aspose.Cells.Workbook workbook = new Aspose.Cells.Workbook(TemplatePath);
                // Appends Count−1 copies of the first sheet, so with the original there is one
                // sheet per waybill; for example, 3 waybills give sheets 0, 1 and 2. Copies go
                // after any sheets already in the template, and sheet i is filled by position, so
                // the template is expected to hold the label sheet first.
                for (int i = 1; i < waybillPickingModels.Count; i++)
                {
                    int index = workbook.Worksheets.AddCopy(0);
                }
                for (int i = 0; i < waybillPickingModels.Count; i++)
                {
                    Aspose.Cells.Worksheet sheet = workbook.Worksheets[i];
                    // A blank CompanyName aborts the whole export with the waybill number in the
                    // message. Saving happens only after the loop, so no partial file is written.
                    if (string.IsNullOrWhiteSpace(waybillPickingModels[i].CompanyName))
                    {
                        throw new Exception(string.Format("运单{0}没有找到所属公司", waybillPickingModels[i].Number));
                    }
                    sheet.Cells[0, 0].PutValue(waybillPickingModels[i].CompanyName);
                    // Order number and marks share one cell. Number is also dereferenced for the
                    // QR code and barcode below, so it must not be null.
                    sheet.Cells[2, 0].PutValue("订单ID:" + waybillPickingModels[i].Number + "   唛头：" + waybillPickingModels[i].Marks);
                    sheet.Cells[3, 0].PutValue("包裹数量:" + waybillPickingModels[i].ExpressCollection.Count.ToString());
                    sheet.Cells[4, 0].PutValue("渠道:" + waybillPickingModels[i].ShippingChannelName);
                    // Row 6 (index 5) is written only when a group name exists; otherwise the
                    // template's own content there is left as is.
                    if (!string.IsNullOrEmpty(waybillPickingModels[i].GroupName))
                    {
                        sheet.Cells[5,0].PutValue("分组:"+ waybillPickingModels[i].GroupName);
                    }
                    
                    // The QR code encodes the waybill number as UTF-8 text and is rendered to BMP
                    // in memory so that Aspose can insert it from a stream.
                    QRCodeEncoder qRCode = new QRCodeEncoder();
                    Bitmap bitmap = qRCode.Encode(waybillPickingModels[i].Number.ToString(), System.Text.Encoding.UTF8);
                    System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
                    bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
                    // Horizontal offset in centimetres applied to the QR picture: -1 by default,
                    // -2 for two specific login companies.
                    int index1 = -1;
                    if (userSession.LoginCompany == "骐盛" || userSession.LoginCompany == "迦德利")
                    {
                        index1 = -2;
                    }
                    // Inserted with its top-left at row 2, column 5 (cell F3); MoveAndSize makes
                    // the picture follow row and column resizing.
                    int index = sheet.Pictures.Add(2, 5, memoryStream);
                    Picture barCode = sheet.Pictures[index];
                    barCode.Placement = Aspose.Cells.Drawing.PlacementType.MoveAndSize;
                    barCode.LeftCM = index1;

                    // Code 128 barcode of the same number, built by GetBarcode with the arguments
                    // 65 and 260 and placed at A7.
                    byte[] imgBytesIn = GetBarcode(65, 260, TYPE.CODE128, waybillPickingModels[i].Number.ToString());
                    System.IO.MemoryStream ms = new System.IO.MemoryStream(imgBytesIn);
                    sheet.Pictures.Add(6, 0, ms);

                    sheet.Cells[8, 0].PutValue("备注：" + waybillPickingModels[i].Remarks);

                    // Group rows are filled only for a real group. A blank value and the literal
                    // "0" both count as no group, and then rows 10 and 11 keep the template's
                    // content.
                    if (!string.IsNullOrWhiteSpace(waybillPickingModels[i].GroupId) && waybillPickingModels[i].GroupId != "0")
                    {
                        sheet.Cells[9, 0].PutValue("拼团号码：" + waybillPickingModels[i].GroupId);
                        sheet.Cells[10, 0].PutValue("拼团的运单：" + waybillPickingModels[i].GroupNumber);
                    }

                    sheet.Cells[6,3].PutValue("会员号："+ waybillPickingModels[i].CustomerId);
                    sheet.Cells[10,4].PutValue("邮编："+ waybillPickingModels[i].Postcode);
                    // Hides the picture at index 0 of the sheet's collection. When the template
                    // sheet holds no pictures of its own, that is the QR code added above, which
                    // leaves only the barcode visible.
                    sheet.Pictures[0].IsHidden = true;

                    // Columns are imported without headers in the order they are added here, so
                    // that order fixes the spreadsheet columns from A. With Size present
                    // StorageDate lands in column F; without it, in column E.
                    DataTable dt = new DataTable();
                    dt.Columns.Add("Id", typeof(string));
                    dt.Columns.Add("ExpressNO", typeof(string));
                    dt.Columns.Add("ShelfNO", typeof(string));
                    dt.Columns.Add("Weight", typeof(string));
                    // The same two companies that get the -2 offset get no Size column.
                    if (userSession.LoginCompany == "骐盛" || userSession.LoginCompany == "迦德利")
                    {
                    }
                    else
                    {
                        dt.Columns.Add("Size", typeof(string));
                    }
                    dt.Columns.Add("StorageDate", typeof(string));
                    decimal weight = 0;
                    if (waybillPickingModels[i].ExpressCollection.Count > 0)
                    {
                        // n makes Id 1-based: the first parcel gets 1, the second 2.
                        int n =1;

                        for (int j = 0; j < waybillPickingModels[i].ExpressCollection.Count; j++)
                        {

                            DataRow dataRow = dt.NewRow();
                            dataRow["Id"] = j + n;
                            dataRow["ExpressNO"] = waybillPickingModels[i].ExpressCollection[j].ExpressNO;
                            dataRow["Weight"] = waybillPickingModels[i].ExpressCollection[j].Weight;
                            // ShelfNO is stored as text with LoginCompany appended directly, with
                            // no separator.
                            dataRow["ShelfNO"] = waybillPickingModels[i].ExpressCollection[j].ShelfNO + userSession.LoginCompany;
                            // For the first of the two companies, dimensions and weight are
                            // skipped entirely, so its printed total weight stays 0. The second
                            // still sums weight but has no Size column, which is why Size is
                            // guarded by Contains below.
                            if (userSession.LoginCompany != "骐盛")
                            {
                                decimal length = 0;
                                decimal width = 0;
                                decimal height = 0;
                                decimal expressWeight = 0;
                                // Any missing dimension counts as 0.
                                if (waybillPickingModels[i].ExpressCollection[j].Length != null)
                                {
                                    length = waybillPickingModels[i].ExpressCollection[j].Length.Value;
                                }
                                if (waybillPickingModels[i].ExpressCollection[j].Width != null)
                                {
                                    width = waybillPickingModels[i].ExpressCollection[j].Width.Value;
                                }
                                if (waybillPickingModels[i].ExpressCollection[j].Height != null)
                                {
                                    height = waybillPickingModels[i].ExpressCollection[j].Height.Value;
                                }
                                // Only positive weights count toward the total; for example,
                                // parcels weighing 1.5, null and 2.25 give 3.75.
                                if (waybillPickingModels[i].ExpressCollection[j].Weight != null && waybillPickingModels[i].ExpressCollection[j].Weight > 0)
                                {
                                    expressWeight = waybillPickingModels[i].ExpressCollection[j].Weight.Value;
                                }
                                weight = weight + expressWeight;
                                if (dt.Columns.Contains("Size"))
                                {
                                    // Each dimension is formatted as a whole number, so 30.6, 20
                                    // and 10.4 give "31*20*10". When all three are zero or below,
                                    // the cell is left empty instead of showing "0*0*0".
                                    dataRow["Size"] = string.Format("{0:0}", length) + "*" + string.Format("{0:0}", width) + "*" + string.Format("{0:0}", height);
                                    if (length <= 0 && width <= 0 && height <= 0)
                                    {
                                        dataRow["Size"] = "";
                                    }
                                }
                            }
                            // Keeps the first 10 characters, the date part of a value such as
                            // "MM/dd/yyyy HH:mm:ss". A non-blank value shorter than 10 characters
                            // makes Substring throw and aborts the export.
                            if (!string.IsNullOrWhiteSpace(waybillPickingModels[i].ExpressCollection[j].StorageDate))
                                dataRow["StorageDate"] = waybillPickingModels[i].ExpressCollection[j].StorageDate.Substring(0, 10);
                            else
                            {
                                dataRow["StorageDate"] = "";
                            }
                            dt.Rows.Add(dataRow);
                        }
                    }

                    // Summary text for row 8 holds port, sales contact, the summed parcel weight
                    // rounded to two decimals through double (1.234 prints as 1.23) and the
                    // creation time.
                    string country = "国家：" + waybillPickingModels[i].PortName +

                        "      客服：" + waybillPickingModels[i].SalerName +

                        "      总重量：" + Math.Round(double.Parse(weight.ToString()), 2).ToString() +
                        "      下单时间：" + waybillPickingModels[i].CreateDate;
                    sheet.Cells[7, 0].PutValue(country);
                    // Parcel rows start at A14 and grow downward, one row per parcel; false means
                    // column names are not written.
                    sheet.Cells.ImportDataTable(dt, false, "A14");
                }

                // The output keeps the caller's path but its extension text is replaced by
                // ".xlsx"; for example, "labels.pdf" becomes "labels.xlsx".
                string fileName = System.IO.Path.GetFileName(ExportPath);
                string extension = System.IO.Path.GetExtension(ExportPath);
                string a = ExportPath.Replace(extension, ".xlsx");
                // Saved once after all sheets are filled; the same .xlsx path is then handed to
                // TranferExcelToPDF.
                workbook.Save(a);
                TranferExcelToPDF(a);

            }
            catch (Exception ex)
            {
                // Any failure goes back to the caller; nothing is logged or cleaned up here.
                throw ex;
            }
        }

        /// <summary>
        /// Same per-waybill flow as ExportPickingLabel_LY, but with a two-column text header in
        /// columns A and D on rows 1 to 8, a total weight taken from the waybill itself and no
        /// picture placed on the sheet. Parcel columns depend on the login company, and the table
        /// still starts at A14.
        /// </summary>
        public static void ExportPickingLabel_ShunTu(UserSession userSession, string TemplatePath, string ExportPath, List<WaybillPickingModel> waybillPickingModels)
        {
            try
            {
                Aspose.Cells.Workbook workbook = new Aspose.Cells.Workbook(TemplatePath);
                for (int i = 1; i < waybillPickingModels.Count; i++)
                {
                    // Copies the template's second sheet (index 1) for each extra waybill, while
                    // filling starts at position 0. The first waybill goes to sheet 0 and later
                    // ones to whatever sheets follow it in position.
                    int index = workbook.Worksheets.AddCopy(1);
                }
                for (int i = 0; i < waybillPickingModels.Count; i++)
                {
                    Aspose.Cells.Worksheet sheet = workbook.Worksheets[i];
                    if (string.IsNullOrWhiteSpace(waybillPickingModels[i].CompanyName))
                    {
                        throw new Exception(string.Format("运单{0}没有找到所属公司", waybillPickingModels[i].Number));
                    }
                    // The title is the company name with a fixed suffix. Elsewhere a label prefix
                    // is added only when the value is non-empty, so an empty value leaves a blank
                    // cell rather than a bare label.
                    sheet.Cells[0, 0].PutValue(waybillPickingModels[i].CompanyName == "" ? "快递拣货单" : waybillPickingModels[i].CompanyName + " - 快递拣货单");
                    sheet.Cells[1, 0].PutValue(waybillPickingModels[i].Number == "" ? "" : "订单ID:" + waybillPickingModels[i].Number);
                    sheet.Cells[1, 3].PutValue(waybillPickingModels[i].Marks == "" ? "" : "唛头：" + waybillPickingModels[i].Marks);

                    sheet.Cells[2, 0].PutValue("包裹数量:" + waybillPickingModels[i].ExpressCollection.Count.ToString());
                    sheet.Cells[2, 3].PutValue(waybillPickingModels[i].ShippingChannelName == "" ? "" : "渠道:" + waybillPickingModels[i].ShippingChannelName);
                    sheet.Cells[3, 0].PutValue("国家：" + waybillPickingModels[i].PortName);
                    // Right-hand cells are written with "" when there is no value, which clears
                    // whatever the copied template sheet holds there.
                    if (!string.IsNullOrEmpty(waybillPickingModels[i].GroupName))
                    {
                        sheet.Cells[3, 3].PutValue(waybillPickingModels[i].GroupName == null ? "" : "分组:" + waybillPickingModels[i].GroupName);                     
                    }
                    else
                    {
                        sheet.Cells[3, 3].PutValue("");
                    }
                    // Total weight here is the waybill's own Weight property, not a sum over its
                    // parcels.
                    sheet.Cells[4, 0].PutValue("总重量：" + waybillPickingModels[i].Weight.ToString() );


                    sheet.Cells[4, 3].PutValue(waybillPickingModels[i].SalerName == null ? "" : "客服：" + waybillPickingModels[i].SalerName);

                  


                    // A blank GroupId or the literal "0" means no group; both group cells are then
                    // cleared.
                    if (!string.IsNullOrWhiteSpace(waybillPickingModels[i].GroupId) && waybillPickingModels[i].GroupId != "0")
                    {
                        sheet.Cells[6, 0].PutValue(waybillPickingModels[i].GroupId == null ? "" : "拼团号码：" + waybillPickingModels[i].GroupId);
                        sheet.Cells[6, 3].PutValue(waybillPickingModels[i].GroupNumber == null ? "" : "拼团的运单：" + waybillPickingModels[i].GroupNumber);
                    }
                    else
                    {
                        sheet.Cells[6, 0].PutValue("");
                        sheet.Cells[6, 3].PutValue("");
                    }

                    // CustomerId and Postcode get a label only when non-null; a null writes an
                    // empty cell.
                    sheet.Cells[5, 0].PutValue(waybillPickingModels[i].CustomerId == null ? "" : "会员号：" + waybillPickingModels[i].CustomerId);
                    sheet.Cells[5, 3].PutValue(waybillPickingModels[i].Postcode == null ? "" : "邮编：" + waybillPickingModels[i].Postcode);
                    QRCodeEncoder qRCode = new QRCodeEncoder();
                    Bitmap bitmap = qRCode.Encode(waybillPickingModels[i].Number.ToString(), System.Text.Encoding.UTF8);
                    System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
                    bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);

                    int index1 = -1;
                    if (userSession.LoginCompany == "骐盛" || userSession.LoginCompany == "迦德利")
                    {
                        index1 = -2;
                    }


                    // An empty Remarks writes an empty cell. A null one still gets the label,
                    // since only "" is tested.
                    sheet.Cells[7, 0].PutValue(waybillPickingModels[i].Remarks == "" ? "" : "备注：" + waybillPickingModels[i].Remarks);

                    // Column order sets the layout from A14: Id, ExpressNO, ShelfNO and Weight,
                    // then Size for most companies, then GoodsName and GoodsValue for one company
                    // or StorageDate for the rest.
                    DataTable dt = new DataTable();
                    dt.Columns.Add("Id", typeof(string));
                    dt.Columns.Add("ExpressNO", typeof(string));
                    dt.Columns.Add("ShelfNO", typeof(string));
                    dt.Columns.Add("Weight", typeof(string));
                    // Three login companies get no Size column.
                    if (userSession.LoginCompany == "骐盛" || userSession.LoginCompany == "迦德利"||userSession.LoginCompany=="大管家")
                    {
                    }
                    else
                    {
                        dt.Columns.Add("Size", typeof(string));
                    }
                    // For this company, goods name and value take the place of the storage date.
                    if (userSession.LoginCompany == "大管家")
                    {
                        dt.Columns.Add("GoodsName", typeof(string));
                        dt.Columns.Add("GoodsValue", typeof(string));
                    }
                    else { 
                        dt.Columns.Add("StorageDate", typeof(string));
                    }
                    decimal weight = 0;
                    if (waybillPickingModels[i].ExpressCollection.Count > 0)
                    {
                        int n = 1;

                        for (int j = 0; j < waybillPickingModels[i].ExpressCollection.Count; j++)
                        {

                            DataRow dataRow = dt.NewRow();
                            dataRow["Weight"] = waybillPickingModels[i].ExpressCollection[j].Weight;
                            if (userSession.LoginCompany == "大管家")
                            {
                                dataRow["GoodsName"] = waybillPickingModels[i].ExpressCollection[j].GoodsName;
                                dataRow["GoodsValue"] = waybillPickingModels[i].ExpressCollection[j].GoodsValue;
                            }
                            else
                            {
                                // Only the first 10 characters are kept; a non-blank value shorter
                                // than that throws in Substring.
                                if (!string.IsNullOrWhiteSpace(waybillPickingModels[i].ExpressCollection[j].StorageDate))
                                    dataRow["StorageDate"] = waybillPickingModels[i].ExpressCollection[j].StorageDate.Substring(0, 10);
                                else
                                {
                                    dataRow["StorageDate"] = "";
                                }
                            }
                            // Id is 1-based, as in the other layouts.
                            dataRow["Id"] = j + n;
                            dataRow["ExpressNO"] = waybillPickingModels[i].ExpressCollection[j].ExpressNO;
                            // Unlike the LY layout, ShelfNO is written without the login company
                            // appended.
                            dataRow["ShelfNO"] = waybillPickingModels[i].ExpressCollection[j].ShelfNO;
                            // The block runs for every company except the two named here. The
                            // remaining company without a Size column is stopped by the Contains
                            // check below.
                            if (userSession.LoginCompany != "骐盛" && userSession.LoginCompany != "大管家")
                            {
                                decimal length = 0;
                                decimal width = 0;
                                decimal height = 0;
                                if (waybillPickingModels[i].ExpressCollection[j].Length != null)
                                {
                                    length = waybillPickingModels[i].ExpressCollection[j].Length.Value;
                                }
                                if (waybillPickingModels[i].ExpressCollection[j].Width != null)
                                {
                                    width = waybillPickingModels[i].ExpressCollection[j].Width.Value;
                                }
                                if (waybillPickingModels[i].ExpressCollection[j].Height != null)
                                {
                                    height = waybillPickingModels[i].ExpressCollection[j].Height.Value;
                                }
                                decimal expressWeight = 0;
                                if (waybillPickingModels[i].ExpressCollection[j].Weight != null && waybillPickingModels[i].ExpressCollection[j].Weight > 0)
                                {
                                    expressWeight = waybillPickingModels[i].ExpressCollection[j].Weight.Value;
                                }
                                weight = weight + expressWeight;
                                if (dt.Columns.Contains("Size"))
                                {
                                    // Whole-number dimensions joined by "*"; left empty when all
                                    // three are zero or below.
                                    dataRow["Size"] = string.Format("{0:0}", length) + "*" + string.Format("{0:0}", width) + "*" + string.Format("{0:0}", height);
                                    if (length <= 0 && width <= 0 && height <= 0)
                                    {
                                        dataRow["Size"] = "";
                                    }
                                }
                            }
                            
                            dt.Rows.Add(dataRow);
                        }
                    }

                    // Parcel rows are imported from A14 with no header row.
                    sheet.Cells.ImportDataTable(dt, false, "A14");
                }

                string fileName = System.IO.Path.GetFileName(ExportPath);
                string extension = System.IO.Path.GetExtension(ExportPath);
                // Extension is swapped for ".xlsx" before saving, then the saved path goes to
                // TranferExcelToPDF.
                string a = ExportPath.Replace(extension, ".xlsx");
                workbook.Save(a);
                TranferExcelToPDF(a);

            }
            catch (Exception ex)
            {
                // Failures propagate to the caller unchanged in type.
                throw ex;
            }
        }

        /// <summary>
        /// Writes the same cells, pictures, columns and company branches as ExportPickingLabel_LY:
        /// one sheet per waybill, QR near F3, barcode at A7, table from A14.
        /// </summary>
        public static void ExportPickingLabel(UserSession userSession, string TemplatePath, string ExportPath, List<WaybillPickingModel> waybillPickingModels)
        {
            try
            {
                Aspose.Cells.Workbook workbook = new Aspose.Cells.Workbook(TemplatePath);
                for (int i = 1; i < waybillPickingModels.Count; i++)
                {
                    // One copy of the first sheet per waybill beyond the first; the original sheet
                    // takes waybill 0.
                    int index = workbook.Worksheets.AddCopy(0);
                }
                for (int i = 0; i < waybillPickingModels.Count; i++)
                {
                    Aspose.Cells.Worksheet sheet = workbook.Worksheets[i];
                    // Checked before any cell of this sheet is written; the exception ends the
                    // whole export unsaved.
                    if (string.IsNullOrWhiteSpace(waybillPickingModels[i].CompanyName))
                    {
                        throw new Exception(string.Format("运单{0}没有找到所属公司", waybillPickingModels[i].Number));
                    }
                    sheet.Cells[0, 0].PutValue(waybillPickingModels[i].CompanyName);
                    sheet.Cells[2, 0].PutValue("订单ID:" + waybillPickingModels[i].Number + "   唛头：" + waybillPickingModels[i].Marks);
                    sheet.Cells[3, 0].PutValue("包裹数量:" + waybillPickingModels[i].ExpressCollection.Count.ToString());
                    sheet.Cells[4, 0].PutValue("渠道:" + waybillPickingModels[i].ShippingChannelName);
                    // Row 6 is written only for a non-empty group name.
                    if (!string.IsNullOrEmpty(waybillPickingModels[i].GroupName))
                    {
                        sheet.Cells[5,0].PutValue("分组:"+ waybillPickingModels[i].GroupName);
                    }
                    
                    QRCodeEncoder qRCode = new QRCodeEncoder();
                    Bitmap bitmap = qRCode.Encode(waybillPickingModels[i].Number.ToString(), System.Text.Encoding.UTF8);
                    System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
                    bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
                    int index1 = -1;
                    // Two login companies shift the QR picture further left: -2 cm instead of -1.
                    if (userSession.LoginCompany == "骐盛" || userSession.LoginCompany == "迦德利")
                    {
                        index1 = -2;
                    }
                    // QR picture anchored at F3 and moved with its cells when rows or columns
                    // resize.
                    int index = sheet.Pictures.Add(2, 5, memoryStream);
                    Picture barCode = sheet.Pictures[index];
                    barCode.Placement = Aspose.Cells.Drawing.PlacementType.MoveAndSize;
                    barCode.LeftCM = index1;

                    // Code 128 barcode of the waybill number, inserted at A7 from the bytes
                    // GetBarcode returns.
                    byte[] imgBytesIn = GetBarcode(65, 260, TYPE.CODE128, waybillPickingModels[i].Number.ToString());
                    System.IO.MemoryStream ms = new System.IO.MemoryStream(imgBytesIn);
                    sheet.Pictures.Add(6, 0, ms);

                    sheet.Cells[8, 0].PutValue("备注：" + waybillPickingModels[i].Remarks);

                    // Group rows are filled only when GroupId is neither blank nor "0".
                    if (!string.IsNullOrWhiteSpace(waybillPickingModels[i].GroupId) && waybillPickingModels[i].GroupId != "0")
                    {
                        sheet.Cells[9, 0].PutValue("拼团号码：" + waybillPickingModels[i].GroupId);
                        sheet.Cells[10, 0].PutValue("拼团的运单：" + waybillPickingModels[i].GroupNumber);
                    }

                    sheet.Cells[6,3].PutValue("会员号："+ waybillPickingModels[i].CustomerId);
                    sheet.Cells[10,4].PutValue("邮编："+ waybillPickingModels[i].Postcode);
                    // Hides the first picture in the collection; with no template pictures this is
                    // the QR code, so only the barcode shows.
                    sheet.Pictures[0].IsHidden = true;

                    // Without Size, every later column shifts one place left in the imported
                    // table.
                    DataTable dt = new DataTable();
                    dt.Columns.Add("Id", typeof(string));
                    dt.Columns.Add("ExpressNO", typeof(string));
                    dt.Columns.Add("ShelfNO", typeof(string));
                    dt.Columns.Add("Weight", typeof(string));
                    // The two companies with the larger QR offset omit the Size column.
                    if (userSession.LoginCompany == "骐盛" || userSession.LoginCompany == "迦德利")
                    {
                    }
                    else
                    {
                        dt.Columns.Add("Size", typeof(string));
                    }
                    dt.Columns.Add("StorageDate", typeof(string));
                    decimal weight = 0;
                    if (waybillPickingModels[i].ExpressCollection.Count > 0)
                    {
                        // Ids start at 1 (j + 1).
                        int n =1;

                        for (int j = 0; j < waybillPickingModels[i].ExpressCollection.Count; j++)
                        {

                            DataRow dataRow = dt.NewRow();
                            dataRow["Id"] = j + n;
                            dataRow["ExpressNO"] = waybillPickingModels[i].ExpressCollection[j].ExpressNO;
                            dataRow["Weight"] = waybillPickingModels[i].ExpressCollection[j].Weight;
                            // The login company name is appended to the shelf number, as in the
                            // VELTALIX layout.
                            dataRow["ShelfNO"] = waybillPickingModels[i].ExpressCollection[j].ShelfNO + userSession.LoginCompany;
                            // The first of the two companies skips dimensions and weight, so its
                            // total prints as 0. The second sums weight but has no Size column to
                            // fill.
                            if (userSession.LoginCompany != "骐盛")
                            {
                                decimal length = 0;
                                decimal width = 0;
                                decimal height = 0;
                                decimal expressWeight = 0;
                                if (waybillPickingModels[i].ExpressCollection[j].Length != null)
                                {
                                    length = waybillPickingModels[i].ExpressCollection[j].Length.Value;
                                }
                                if (waybillPickingModels[i].ExpressCollection[j].Width != null)
                                {
                                    width = waybillPickingModels[i].ExpressCollection[j].Width.Value;
                                }
                                if (waybillPickingModels[i].ExpressCollection[j].Height != null)
                                {
                                    height = waybillPickingModels[i].ExpressCollection[j].Height.Value;
                                }
                                // Null, zero and negative weights add nothing to the total.
                                if (waybillPickingModels[i].ExpressCollection[j].Weight != null && waybillPickingModels[i].ExpressCollection[j].Weight > 0)
                                {
                                    expressWeight = waybillPickingModels[i].ExpressCollection[j].Weight.Value;
                                }
                                weight = weight + expressWeight;
                                if (dt.Columns.Contains("Size"))
                                {
                                    // Dimensions rounded to whole numbers, e.g. "31*20*10"; empty
                                    // when none is positive.
                                    dataRow["Size"] = string.Format("{0:0}", length) + "*" + string.Format("{0:0}", width) + "*" + string.Format("{0:0}", height);
                                    if (length <= 0 && width <= 0 && height <= 0)
                                    {
                                        dataRow["Size"] = "";
                                    }
                                }
                            }
                            // Date part only (first 10 characters); a shorter non-blank string
                            // throws.
                            if (!string.IsNullOrWhiteSpace(waybillPickingModels[i].ExpressCollection[j].StorageDate))
                                dataRow["StorageDate"] = waybillPickingModels[i].ExpressCollection[j].StorageDate.Substring(0, 10);
                            else
                            {
                                dataRow["StorageDate"] = "";
                            }
                            dt.Rows.Add(dataRow);
                        }
                    }

                    // Row 8 combines port, sales contact, total parcel weight rounded to two
                    // places and creation time.
                    string country = "国家：" + waybillPickingModels[i].PortName +

                        "      客服：" + waybillPickingModels[i].SalerName +

                        "      总重量：" + Math.Round(double.Parse(weight.ToString()), 2).ToString() +
                        "      下单时间：" + waybillPickingModels[i].CreateDate;
                    sheet.Cells[7, 0].PutValue(country);
                    // Parcel table imported at A14 without column names.
                    sheet.Cells.ImportDataTable(dt, false, "A14");
                }

                string fileName = System.IO.Path.GetFileName(ExportPath);
                string extension = System.IO.Path.GetExtension(ExportPath);
                // "x.pdf" becomes "x.xlsx"; the workbook is always saved in that name.
                string a = ExportPath.Replace(extension, ".xlsx");
                workbook.Save(a);
                TranferExcelToPDF(a);

            }
            catch (Exception ex)
            {
                // Exceptions go back to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Layout with header text in columns A and C, a QR code near F2, an optional arrival-time
        /// line and a fixed seven-column parcel table starting at A11. No branch depends on the
        /// login company.
        /// </summary>
        public static void ExportPickingLabel_CB(UserSession userSession, string TemplatePath, string ExportPath, List<WaybillPickingModel> waybillPickingModels)
        {
            try
            {
                Aspose.Cells.Workbook workbook = new Aspose.Cells.Workbook(TemplatePath);
                for (int i = 1; i < waybillPickingModels.Count; i++)
                {
                    // Copies the first sheet so that there is one sheet per waybill, filled by
                    // position from 0.
                    int index = workbook.Worksheets.AddCopy(0);
                }
                for (int i = 0; i < waybillPickingModels.Count; i++)
                {
                    Aspose.Cells.Worksheet sheet = workbook.Worksheets[i];

                    // A blank company aborts the export before this sheet is filled.
                    if (string.IsNullOrWhiteSpace(waybillPickingModels[i].CompanyName))
                    {
                        throw new Exception(string.Format("运单{0}没有找到所属公司", waybillPickingModels[i].Number));
                    }

                    // Title gets a fixed suffix; other labels are added only for non-empty values.
                    sheet.Cells[0, 0].PutValue(waybillPickingModels[i].CompanyName=="" ? "快递拣货单" : waybillPickingModels[i].CompanyName + " - 快递拣货单");
                    sheet.Cells[1, 0].PutValue(waybillPickingModels[i].Number == "" ? "" : "订单ID:" + waybillPickingModels[i].Number);
                    sheet.Cells[1, 2].PutValue(waybillPickingModels[i].Marks == "" ? "" : "唛头：" + waybillPickingModels[i].Marks);

                    sheet.Cells[2, 0].PutValue("包裹数量:" + waybillPickingModels[i].ExpressCollection.Count.ToString());
                    sheet.Cells[2, 2].PutValue(waybillPickingModels[i].ShippingChannelName == "" ? "" : "渠道:" + waybillPickingModels[i].ShippingChannelName);
                    sheet.Cells[3, 0].PutValue("国家：" + waybillPickingModels[i].PortName);
                    // The group cell is cleared when there is no group name.
                    if (!string.IsNullOrEmpty(waybillPickingModels[i].GroupName))
                    {
                        sheet.Cells[3, 2].PutValue(waybillPickingModels[i].GroupName == null ? "" : "分组:" + waybillPickingModels[i].GroupName);
                    }
                    else
                    {
                        sheet.Cells[3, 2].PutValue("");
                    }


                    // Total weight comes from the waybill, not from its parcels.
                    sheet.Cells[4, 0].PutValue("总重量：" + waybillPickingModels[i].Weight.ToString());
                    sheet.Cells[4, 2].PutValue(waybillPickingModels[i].SalerName == null ? "" : "客服：" + waybillPickingModels[i].SalerName);


                    // No group (blank GroupId or "0") clears both group cells.
                    if (!string.IsNullOrWhiteSpace(waybillPickingModels[i].GroupId) && waybillPickingModels[i].GroupId != "0")
                    {
                        sheet.Cells[6, 0].PutValue(waybillPickingModels[i].GroupId == null ? "" : "拼团号码：" + waybillPickingModels[i].GroupId);
                        sheet.Cells[6, 2].PutValue(waybillPickingModels[i].GroupNumber == null ? "" : "拼团的运单：" + waybillPickingModels[i].GroupNumber);
                    }
                    else
                    {
                        sheet.Cells[6, 0].PutValue("");
                        sheet.Cells[6, 2].PutValue("");
                    }

                    sheet.Cells[5, 0].PutValue(waybillPickingModels[i].CustomerId == null ? "" : "会员号：" + waybillPickingModels[i].CustomerId);
                    sheet.Cells[5, 2].PutValue(waybillPickingModels[i].Postcode == null ? "" : "邮编：" + waybillPickingModels[i].Postcode);
                    // QR code of the waybill number, rendered to BMP in memory for insertion.
                    QRCodeEncoder qRCode = new QRCodeEncoder();
                    Bitmap bitmap = qRCode.Encode(waybillPickingModels[i].Number.ToString(), System.Text.Encoding.UTF8);
                    System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
                    bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);

                    int index1 = -1;

                    // Anchored at row 1, column 5 (cell F2), shifted -1 cm for every company.
                    int index = sheet.Pictures.Add(1, 5, memoryStream);
                    Picture barCode = sheet.Pictures[index];
                    barCode.Placement = Aspose.Cells.Drawing.PlacementType.MoveAndSize;
                    barCode.LeftCM = index1;

                    // The Count check is needed because All returns true for an empty list, and
                    // First would then fail on an empty sequence.
                    if (waybillPickingModels[i].ExpressCollection.Count > 0 && waybillPickingModels[i].ExpressCollection.All(x => !string.IsNullOrWhiteSpace(x.StorageDate)))
                    {
                        // Printed only when every parcel has a StorageDate, which must match
                        // "MM/dd/yyyy HH:mm:ss" exactly, in invariant culture. A differently
                        // formatted value throws and aborts the export. The latest date is taken
                        // as the arrival time.
                        var last= waybillPickingModels[i].ExpressCollection.Select(x => DateTime.ParseExact(x.StorageDate, "MM/dd/yyyy HH:mm:ss",System.Globalization.CultureInfo.InvariantCulture)).OrderByDescending(d => d).First();
                        sheet.Cells[7, 0].PutValue("到齐时间：" + last .ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                        // Remarks always go to row 9 (index 8), whether or not the arrival line
                        // was written; an empty Remarks gives an empty cell.
                        sheet.Cells[8, 0].PutValue(waybillPickingModels[i].Remarks == "" ? "" : "备注：" + waybillPickingModels[i].Remarks);

                    // The QR code is the only picture this method adds. On a template sheet with
                    // no pictures of its own, hiding index 0 therefore hides it.
                    sheet.Pictures[0].IsHidden = true;

                    // Fixed column order from A: Id, ExpressNO, ShelfNO, Weight, StorageDate,
                    // GoodsName, QTY.
                    DataTable dt = new DataTable();
                    dt.Columns.Add("Id", typeof(string));
                    dt.Columns.Add("ExpressNO", typeof(string));
                    dt.Columns.Add("ShelfNO", typeof(string));
                    dt.Columns.Add("Weight", typeof(string));
                    dt.Columns.Add("StorageDate", typeof(string));
                    dt.Columns.Add("GoodsName", typeof(string));
                    dt.Columns.Add("QTY", typeof(string));
                    decimal weight = 0;
                    if (waybillPickingModels[i].ExpressCollection.Count > 0)
                    {
                        int n = 1;

                        for (int j = 0; j < waybillPickingModels[i].ExpressCollection.Count; j++)
                        {

                            DataRow dataRow = dt.NewRow();
                            dataRow["Weight"] = waybillPickingModels[i].ExpressCollection[j].Weight;
                            // Shows only the first 10 characters, the date part; for a full
                            // "MM/dd/yyyy HH:mm:ss" value that is the MM/dd/yyyy portion.
                            if (!string.IsNullOrWhiteSpace(waybillPickingModels[i].ExpressCollection[j].StorageDate))
                                dataRow["StorageDate"] = waybillPickingModels[i].ExpressCollection[j].StorageDate.Substring(0, 10);
                            else
                            {
                                dataRow["StorageDate"] = "";
                            }
                            // Id is 1-based: the first parcel gets 1.
                            dataRow["Id"] = j + n;
                            dataRow["ExpressNO"] = waybillPickingModels[i].ExpressCollection[j].ExpressNO;
                            dataRow["ShelfNO"] = waybillPickingModels[i].ExpressCollection[j].ShelfNO;
                            dataRow["GoodsName"] = waybillPickingModels[i].ExpressCollection[j].GoodsName;
                            dataRow["QTY"] = waybillPickingModels[i].ExpressCollection[j].QTY;
                            dt.Rows.Add(dataRow);
                        }
                    }

                    sheet.Cells.ImportDataTable(dt, false, "A11");//开始的单元格 则从A11开始扩展
                }

                string fileName = System.IO.Path.GetFileName(ExportPath);
                string extension = System.IO.Path.GetExtension(ExportPath);
                // The extension text is replaced by ".xlsx" before saving.
                string a = ExportPath.Replace(extension, ".xlsx");
                // The workbook is saved once after every sheet is filled; its path is then passed
                // to TranferExcelToPDF.
                workbook.Save(a);
                TranferExcelToPDF(a);

            }
            catch (Exception ex)
            {
                // Any exception, including a date parse failure, is rethrown to the caller.
                throw ex;
            }
        }



    }
}
