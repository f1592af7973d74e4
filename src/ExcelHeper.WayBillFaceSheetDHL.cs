/*
 * Renders a DHL shipping label as a one-page 100mm × 150mm PDF at ExportPath by drawing straight
 * onto the iTextSharp content layer. It creates the document, loads Arial fonts with built-in
 * fallbacks, strokes the frame grid, and then places the logo, QR code, sender, remarks, consignee
 * block, weight, a Code 128 barcode and a right-hand column of routing codes. Values come from
 * model and its dynamic Data payload. Failed lookups of dynamic members are caught and left empty,
 * so those parts are left blank instead of stopping the label. All coordinates are PDF points from
 * the bottom-left corner, with 2.8346 points per millimetre.
 */
using Aspose.Cells;
using BarcodeLib;
using iTextSharp.text;
using iTextSharp.text.pdf;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.Streaming;
using NPOI.XSSF.UserModel;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using iTextImage = iTextSharp.text.Image;
using iTextRectangle = iTextSharp.text.Rectangle;

namespace MIROVIA.Services.LY.DAL {
    public partial class ExcelHeper {
        /// <summary>
        /// Writes the label to ExportPath and uses the session's UserName as the PDF author. Any
        /// exception outside the inner catches is rethrown after the stream is disposed.
        /// </summary>
        public static void PrintWayBillFaceSheet_DHL(UserSession userSession, string ExportPath, V_WayBillLabelModel model) {
            System.IO.FileStream fs = null;
            try {
                string username = userSession.UserName;
                if (File.Exists(Path.GetFullPath(ExportPath)))
                    File.Delete(Path.GetFullPath(ExportPath));

                fs = new System.IO.FileStream(ExportPath, FileMode.Create);
                // 创建 100mm × 150mm 大小的文件
                Document doc = new Document(new iTextRectangle(283.46f, 425.19f)); // 100mm × 150mm
                PdfWriter writer = PdfWriter.GetInstance(doc, fs);
                doc.SetMargins(0, 0, 0, 0);  // 去除页面边距
                doc.AddAuthor(username);
                // The document has to be open before DirectContent is drawn on or images are
                // added.
                doc.Open();

                BaseFont bfArial;
                try {
                    // IDENTITY_H embeds the Windows TrueType font with Unicode encoding. If the
                    // file can't be loaded, the built-in Helvetica with CP1252 covers only Western
                    // characters.
                    bfArial = BaseFont.CreateFont(@"C:\WINDOWS\FONTS\ARIAL.TTF", BaseFont.IDENTITY_H, false);
                } catch {
                    bfArial = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, false);
                }
                BaseFont bfArialBd;
                try {
                    bfArialBd = BaseFont.CreateFont(@"C:\WINDOWS\FONTS\ARIALBD.TTF", BaseFont.IDENTITY_H, false);
                } catch {
                    bfArialBd = BaseFont.CreateFont(BaseFont.HELVETICA_BOLD, BaseFont.CP1252, false);
                }
                BaseFont bfArialBlk;
                try {
                    bfArialBlk = BaseFont.CreateFont(@"C:\WINDOWS\FONTS\ARIBLK.TTF", BaseFont.IDENTITY_H, false);
                } catch {
                    // If Arial Black is missing, the bold font already resolved above is used in
                    // its place.
                    bfArialBlk = bfArialBd;
                }

                PdfContentByte cb = writer.DirectContent;
                cb.SetLineWidth(1f);
                //矩形框 outer border
                cb.Rectangle(0, 0, 283.46f, 425.19f);
                cb.Stroke();

                // The vertical divider sits 72mm from the left edge (204.0912 / 2.8346), which
                // leaves a 28mm column on the right. The three horizontal lines across the left
                // part lie 24mm, 60mm and 108mm from the top.
                DrawLine(cb, 204.0912f, 0, 204.0912f, 425.19f);
                DrawLine(cb, 0, 357.1596f, 204.0912f, 357.1596f); // 横线
                DrawLine(cb, 0, 255.114f, 204.0912f, 255.114f); // 横线
                DrawLine(cb, 0, 119.05319f, 204.0912f, 119.05319f); // 横线
                // These are millimetre offsets from the top edge, splitting the right column into
                // 12mm rows. For example, 12 gives 425.19 − 34.0152 = 391.1748pt.
                int[] lineY = { 12, 24, 36, 48, 60, 72, 84, 96, 108 };
                foreach (int offsetY in lineY)
                    DrawLine(cb, 204.0912f, 425.19f - (offsetY * 2.8346f), 283.46f, 425.19f - (offsetY * 2.8346f));

                //Misc
                try {
                    // MapPath needs a current HTTP request. Outside one the call throws, the empty
                    // catch swallows it, and the label is produced without a logo.
                    string logoDhl = System.Web.HttpContext.Current.Server.MapPath("~/Image/DHL_logo_rgb.png");
                    if (System.IO.File.Exists(logoDhl)) {
                        iTextImage image = iTextImage.GetInstance(logoDhl);
                        image.ScaleAbsolute(119.0532f, 34.0152f);
                        image.SetAbsolutePosition(5.6692f, 382.6710f);
                        doc.Add(image);
                    }
                } catch { }
                try {
                    // The QR code encodes TrackNo and goes through an in-memory PNG so iTextSharp
                    // can load it. It is then scaled to 62.3612pt, a 22mm square.
                    Bitmap bitmap = QRCodeHelper.CreateQRCode(model.TrackNo, 200, 5);
                    using (MemoryStream ms = new MemoryStream()) {
                        bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        iTextImage qr1 = iTextImage.GetInstance(ms.ToArray());
                        qr1.ScaleAbsolute(62.3612f, 62.3612f);
                        qr1.SetAbsolutePosition(133.2262f, 359.9942f);
                        doc.Add(qr1);
                    }
                } catch { }
                #region Ref ID/Marks/Sender Address
                // Each text run is its own BeginText/EndText block, and the font must be set
                // inside every block before ShowTextAligned.
                cb.BeginText();
                cb.SetFontAndSize(bfArial, 8);
                cb.ShowTextAligned(0, "Ref ID : " + model.WaybillNumber, 5.6692f, 372.7499f, 0);
                cb.EndText();
                cb.BeginText();
                cb.SetFontAndSize(bfArial, 8);
                cb.ShowTextAligned(0, "Marks : " + model.Marks, 5.6692f, 358.5769f, 0);
                cb.EndText();
                cb.BeginText();
                cb.SetFontAndSize(bfArialBd, 10f);
                cb.ShowTextAligned(0, "Sender Address:", 5.6692f, 344.4039f, 0);
                cb.EndText();
                string senderAddress = "";
                try {
                    // A missing member on the dynamic payload throws a binder exception, which is
                    // caught, so the sender line is simply skipped.
                    senderAddress = (string)model.Data.pickupAddress.name ?? "";
                } catch { }
                if (!string.IsNullOrEmpty(senderAddress)) {
                    cb.BeginText();
                    cb.SetFontAndSize(bfArial, 9f);
                    cb.ShowTextAligned(0, senderAddress, 8.5038f, 327.3963f, 0);
                    cb.EndText();
                }
                #endregion
                #region 收货人地址
                string productCode = "";
                dynamic shipmentItem = null;
                try {
                    dynamic shipmentItems = model.Data.shipmentItems;
                    // Only the first shipment item is used. Its productCode is later printed in
                    // the top row of the right column.
                    if (shipmentItems != null && shipmentItems.Count > 0) {
                        shipmentItem = shipmentItems[0];
                        productCode = (string)shipmentItem.productCode ?? "";
                    }
                } catch {
                }
                cb.BeginText();
                cb.SetFontAndSize(bfArial, 7f);
                cb.ShowTextAligned(0, "Remarks:", 5.6692f, 272.68854f, 0);
                cb.EndText();
                string remarks = "";
                try {
                    // The null-conditional turns a missing shipmentItem into null, and the ?? then
                    // makes it an empty string.
                    remarks = (string)shipmentItem?.remarks ?? "";
                } catch { }
                if (!string.IsNullOrEmpty(remarks)) {
                    cb.BeginText();
                    cb.SetFontAndSize(bfArial, 7f);
                    cb.ShowTextAligned(0, remarks, 8.5038f, 259.3659f, 0);
                    cb.EndText();
                }


                cb.BeginText();
                cb.SetFontAndSize(bfArialBd, 10f);
                cb.ShowTextAligned(0, "Ship To:", 5.6692f, 242.3583f, 0);
                cb.EndText();
                if (shipmentItem != null) {
                    string address1 = "";
                    string address2 = "";
                    string postcode = "";
                    string phone = "";
                    try { address1 = (string)shipmentItem?.consigneeAddress?.name ?? ""; } catch { }
                    try { address2 = (string)shipmentItem?.consigneeAddress?.address1 ?? ""; } catch { }
                    try { postcode = (string)shipmentItem?.consigneeAddress?.postCode ?? ""; } catch { }
                    try { phone = (string)shipmentItem?.consigneeAddress?.phone ?? ""; } catch { }
                    // This is the first baseline of the wrapped consignee lines. Each printed line
                    // moves it down by 11.7pt.
                    float assignY = 228.1853f;
                    foreach (string addr in new string[] { address1, address2 }) {
                        if (string.IsNullOrEmpty(addr))
                            continue;

                        string left = addr;
                        while (left.Length > 0) {
                            int take = left.Length;
                            // Characters are dropped one at a time until the chunk at 9pt fits
                            // within 187.0836pt (66mm). Because take stops at 1, every pass
                            // consumes at least one character even when a single glyph is too
                            // wide. Breaks can fall mid-word, and leading spaces of the remainder
                            // are trimmed.
                            while (take > 1 && bfArial.GetWidthPoint(left.Substring(0, take), 9f) > 187.0836f)
                                take--;

                            cb.BeginText();
                            cb.SetFontAndSize(bfArial, 9f);
                            cb.ShowTextAligned(0, left.Substring(0, take), 8.5038f, assignY, 0);
                            cb.EndText();
                            assignY -= 11.7f;
                            left = left.Substring(take).TrimStart();
                        }
                    }
                    if (!string.IsNullOrEmpty(postcode)) {
                        cb.BeginText();
                        cb.SetFontAndSize(bfArialBlk, 9f);
                        // The postcode is printed in Arial Black at a fixed spot to the right of
                        // the first address lines.
                        cb.ShowTextAligned(0, postcode, 147.3992f, 232.4372f, 0);
                        cb.EndText();
                    }
                    if (!string.IsNullOrEmpty(phone)) {
                        cb.BeginText();
                        cb.SetFontAndSize(bfArial, 9f);
                        // The phone and the weight share the 137.4781pt baseline. The phone starts
                        // at the left, and the weight starts at 42mm.
                        cb.ShowTextAligned(0, "Phone : " + phone, 8.5038f, 137.4781f, 0);
                        cb.EndText();
                    }
                }
                if (model.Weight.HasValue) {
                    cb.BeginText();
                    cb.SetFontAndSize(bfArialBd, 9);
                    // The format 0.## drops trailing zeros, so 2.0 prints as "2KG" and 1.25 as
                    // "1.25KG".
                    cb.ShowTextAligned(0, $"Weight: {model.Weight:0.##}KG", 119.0532f, 137.4781f, 0);
                    cb.EndText();
                }
                #endregion
                #region 条码/程序ID

                // Setting Font to null leaves the human-readable text out of the barcode. The
                // track number is drawn separately below it as "DHL ID". Whatever its natural
                // width, the image is stretched to 184.249 × 56.692pt (65mm × 20mm).
                Barcode128 code128 = new Barcode128();
                code128.Code = model.TrackNo;
                code128.BarHeight = 56.692f; // 设置条码高度
                code128.X = 1.2f; // 设置条码X尺寸
                code128.Font = null;
                iTextImage barCode = code128.CreateImageWithBarcode(writer.DirectContent, null, null);
                barCode.ScaleAbsolute(184.249f, 56.692f);
                barCode.SetAbsolutePosition(14.1730f, 42.5190f);
                doc.Add(barCode); // 将条形码添加到PDF文档中
                cb.BeginText();
                cb.SetFontAndSize(bfArialBd, 12f);
                cb.ShowTextAligned(0, "DHL ID : " + model.TrackNo, 14.1730f, 26.9287f, 0);
                cb.EndText();
                // Array positions are rows of the right column: 0 is the product code, 2 the
                // assigned branch, 3 the primary sorting code and 4 the secondary sorting code.
                // Empty entries are skipped, so every value stays in its fixed row.
                string[] content = new string[9] {
                    productCode,"", model.AssignedBranch??"",
                    model.PrimarySortingCode??"" ,model.SecondarySortingCode??"" ,
                    "","","","" };
                float x = 243.7756f;
                for (int i = 0; i < content.Length; i++) {
                    if (string.IsNullOrEmpty(content[i]))
                        continue;

                    // Row i starts at i × 12 + 1 mm from the top, and the baseline is 7mm lower.
                    // For i = 2 that is 32mm, giving 425.19 − 90.7072 = 334.4828pt. x = 243.7756pt
                    // is 86mm, the middle of the 72–100mm column.
                    float y = i * 12f + 1f;
                    cb.BeginText();
                    cb.SetFontAndSize(bfArialBlk, 12f);
                    cb.ShowTextAligned(PdfContentByte.ALIGN_CENTER, content[i], x, 425.19f - ((y + 7f) * 2.8346f), 0);
                    cb.EndText();
                }
                #endregion
                // Closing the document flushes the page and trailer through the writer into fs, so
                // it must happen before the stream is disposed.
                doc.Close();
                fs.Dispose();
            } catch (Exception ex) {
                throw ex;
            } finally {
                // Disposing in finally also releases the file handle when drawing fails part-way.
                fs?.Dispose();
            }
        }
    }
}
