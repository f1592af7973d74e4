/*
 * Builds shipping-label PDFs with iTextSharp in three page layouts, and fills the first worksheet
 * of an Excel template with Aspose.Cells to make a container loading list. Each PDF method opens a
 * Document on a FileStream at the export path. It then loops over the labels and, inside that,
 * over prinelorWaybillModel.Qty copies, drawing one page per copy with absolute coordinates in
 * points measured from the bottom-left corner, and closes the document at the end. The two list
 * methods copy header fields from the first row of ds.Tables[0], import the detail rows at A7 and
 * write quantity, volume and weight totals below them. ConvertDBNull turns database values into
 * the types those cells and totals need.
 */
using System;
using System.Collections.Generic;
using Aspose.Cells;
using System.Data;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Aspose.Words;
using iTextSharp.text;
using iTextSharp;
using iTextSharp.text.pdf;
using NPOI.HSSF.Util;
using MIROVIA.Services.LY.Model;
using System.Web;
using System.Data.OleDb;
using Newtonsoft.Json;
using Document = iTextSharp.text.Document;
using Font = iTextSharp.text.Font;
using Image = iTextSharp.text.Image;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        #region ==生成HYDB批量打印面单单pdf文件==
        /// <summary>
        /// 生成HYDB批量打印面单单pdf文件
        /// </summary>
        /// <param name="ExportPath">输出文件路径</param>
        /// <param name="prinelorWaybillModel">运单面单基础信息</param>
        /// <param name="labels">子面单信息</param>
        public static void PRINELORPrintPRIRIZAWayBillFaceSheet(string ExportPath, PRINELORPrintFaceSheetWaybillModel prinelorWaybillModel, List<HY_LABELModel> labels)
        {
            // Declared outside the try so that the finally block can dispose the stream even when
            // creating the document or drawing a page throws.
            FileStream fs = null;
            try
            {
                string companyPC = "PRINELOR";
                // Path.GetFullPath resolves a relative ExportPath against the process working
                // directory, the same way the FileStream below resolves it.
                if (File.Exists(Path.GetFullPath(ExportPath)))
                {
                    File.Delete(Path.GetFullPath(ExportPath));
                }
                fs = new FileStream(ExportPath, FileMode.Create);
                // The page is 226.4 x 169.8 points, about 80 x 60 mm at 72 points per inch.
                Document document = new Document(new iTextSharp.text.Rectangle(226.4f, 169.8f));

                // GetInstance binds the writer to the document and the stream, and it must run
                // before Open so that pages go into fs.
                PdfWriter wri = PdfWriter.GetInstance(document, fs);
                // The margins only affect flowing content; every image and text on these labels is
                // placed at absolute coordinates.
                document.SetMargins(0.2f, 0.2f, 3.2f, 0.2f);//调版心）
                document.AddAuthor(companyPC);//作者）
                document.Open();
                // It runs once before any page is drawn. It reads HttpContext.Current, so this
                // method only works inside a web request.
                DeleteSpecialDirectoryData(System.Web.HttpContext.Current.Server.MapPath("~/Image/") + "imageTemp", 5);
                foreach (var item in labels)
                {
                    // The result is passed to Image.GetInstance, so it is used as an image
                    // location. It is made once per label and reused for every copy; the name
                    // embeds the current time to the second.
                    string imageUrl = ImageDALHelper.SaveImageByStr(item.Mark, item.Mark + "-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf", "微软雅黑");
                    string wayBillNumber = item.WayBillNumber;
                    // Qty is not raised from 0 here as in the other layouts, so with Qty 0 no
                    // label produces a page.
                    for (int i = 0; i < prinelorWaybillModel.Qty; i++)
                    {
                        // The font is rebuilt for every copy. ",0" picks the first face in the
                        // SimSun collection, IDENTITY_H allows any Unicode text, and false means
                        // the font is not embedded. The font file must exist at that Windows path.
                        BaseFont bfChinese = iTextSharp.text.pdf.BaseFont.CreateFont("C:\\WINDOWS\\FONTS\\SIMSUN.TTC,0", BaseFont.IDENTITY_H, false);
                        Font fontChinese = new Font(bfChinese, 18f);
                        fontChinese.SetStyle("bold");//加粗）
                        //==显示在P1==
                        PdfContentByte content = wri.DirectContent;
                        // Scaled to 224.4 x 90 points with its bottom-left corner at (2, 89), so
                        // it fills the upper part of the page.
                        Image image = iTextSharp.text.Image.GetInstance(imageUrl);
                        image.ScaleAbsoluteHeight(90f);
                        image.ScaleAbsoluteWidth(224.4f);
                        image.SetAbsolutePosition(2f, 89f);
                        document.Add(image);
                        // Example: the second of 3 copies, with item Qty 5 and country code "DE",
                        // prints "PKG:2/3, 5 POD:DE".
                        AddTextToDocument(content, string.Format("PKG:{0}/{1}, {2} POD:{3}", i + 1, prinelorWaybillModel.Qty, item.Qty, item.CountryCode), 12f, 66.8f, fontChinese);
                        // The bars are 40 points high and 1.2 points per module. Null colors in
                        // CreateImageWithBarcode fall back to the default black.
                        Barcode128 code128 = new Barcode128();
                        code128.Code = wayBillNumber;
                        code128.BarHeight = 40f;
                        code128.X = 1.2f;
                        code128.Size = 10f;
                        iTextSharp.text.Image image128 = code128.CreateImageWithBarcode(wri.DirectContent, null, null);
                        image128.SetAbsolutePosition(12f, 6f);
                        document.Add(image128);
                        // Each copy gets its own page. iTextSharp ignores NewPage on a page with
                        // nothing on it, so the final call does not add a blank page.
                        document.NewPage();
                    }
                }
                // Close writes the end of the PDF and has to run before the stream is released.
                // The second Dispose in finally does nothing more on a FileStream that is already
                // disposed.
                document.Close();
                fs.Dispose();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                fs?.Dispose();
            }
        }
        #endregion ==生成HYDB批量打印面单单pdf文件==

        #region ==生成QISHUN批量打印面单单pdf文件==
        /// <summary>
        /// 生成QISHUN批量打印面单单pdf文件
        /// </summary>
        /// <param name="ExportPath">输出文件路径</param>
        /// <param name="prinelorWaybillModel">运单面单基础信息</param>
        /// <param name="labels">子面单信息</param>
        public static void QSPrintWayBillFaceSheet(string ExportPath, PRINELORPrintFaceSheetWaybillModel prinelorWaybillModel, List<HySmallLABELModel> labels)
        {
            FileStream fs = null;
            try
            {
                string companyPC = "OBRODEX";
                if (File.Exists(Path.GetFullPath(ExportPath)))
                {
                    File.Delete(Path.GetFullPath(ExportPath));
                }
                fs = new FileStream(ExportPath, FileMode.Create);
                // The page is 377.95 x 566.93 points, about 133 x 200 mm.
                Document document = new Document(new iTextSharp.text.Rectangle(377.95f, 566.93f));

                PdfWriter wri = PdfWriter.GetInstance(document, fs);
                document.SetMargins(0.2f, 0.2f, 3.2f, 0.2f);//调版心）
                document.AddAuthor(companyPC);//作者）
                document.Open();
                
                // A Qty of 0 becomes 1 so that each label prints at least once. This changes the
                // caller's model, so the caller sees 1 afterwards.
                if (prinelorWaybillModel.Qty == 0)
                {
                    prinelorWaybillModel.Qty = 1;
                }
                // Created once and shared by every page, unlike the 80 x 60 mm layout, which
                // builds the font per copy.
                BaseFont bfChinese = iTextSharp.text.pdf.BaseFont.CreateFont("C:\\WINDOWS\\FONTS\\SIMSUN.TTC,0", BaseFont.IDENTITY_H, false);
                Font fontChinese = new Font(bfChinese, 16f);
                foreach (var item in labels)
                {
                    for (int i = 0; i < prinelorWaybillModel.Qty; i++)
                    {                        
                        //==显示在P1==
                        PdfContentByte content = wri.DirectContent;
                        // The frame and the three horizontal rules split the page into bands from
                        // top to bottom: header, recipient and address, weight and total, and
                        // barcode. The two vertical lines only cross the header band and divide it
                        // into order/code, logo and channel/payment cells.
                        DrawLine(content, 0.1f, 0.1f, 0.1f, 566.93f);//左竖线
                        DrawLine(content, 377.95f, 0.1f, 377.95f, 566.93f);//右竖线
                        DrawLine(content, 0.1f, 0.1f, 377.95f, 0.1f);//底部横线
                        DrawLine(content, 0.1f, 566.93f, 377.95f, 566.93f);//顶部横线
                        DrawLine(content, 0.1f, 457.905f, 377.95f, 457.905f);//第一根横线
                        DrawLine(content, 0.1f, 239.855f, 377.95f, 239.855f);//第二根横线
                        DrawLine(content, 0.1f, 163.5375f, 377.95f, 163.5375f);//第三根横线

                        DrawLine(content, 141.73125f, 566.93f, 141.73125f, 457.905f);//第一根竖线
                        DrawLine(content, 236.21875f, 566.93f, 236.21875f, 457.905f);//第二根竖线

                        AddTextToDocument(content, "Order: " + item.WayBillNumber, 16f, 545.93f, fontChinese);
                        AddTextToDocument(content, "Code: " + item.CustomerNumber, 16f, 505.93f, fontChinese);
                        // ScaleToFit keeps the logo's aspect ratio within 90 x 90 points and
                        // places it in the middle header cell.
                        Image image = iTextSharp.text.Image.GetInstance(HttpContext.Current.Server.MapPath("~/Image/qishunlogo.jpg"));
                        image.ScaleToFit(90, 90);
                        image.SetAbsolutePosition(143.73f, 488.93f);
                        document.Add(image);
                        AddTextToDocument(content, item.NumberChannel ?? "", 250.21875f, 526.93f, fontChinese);
                        AddTextToDocument(content, item.PayMentMethod ?? "", 250.21875f, 494.93f, fontChinese);
                        AddTextToDocument(content, "Name:" + item.ShipToContact, 8f, 437.905f, fontChinese);
                        // The address is cut into rows of at most 30 characters, and at most 5
                        // rows. Example: 70 characters give rows 0–29, 30–59 and 60–69, and the
                        // loop breaks after the short row. Text past 150 characters is not
                        // printed. A null PortName still yields a leading comma.
                        string totalAddress = item.PortName + "," + item.ShipToAddress;
                        List<string> rowAddress = new List<string>();
                        int addressLength = 30;
                        for (int j = 0; j < 5; j++)
                        {
                            if (totalAddress.Length > (j + 1) * addressLength)
                            {
                                rowAddress.Add(totalAddress.Substring(j * addressLength, addressLength));
                            }
                            else
                            {
                                rowAddress.Add(totalAddress.Substring(j * addressLength, totalAddress.Length - j * addressLength));
                                break;
                            }
                        }
                        // Only the first row carries the "To:" prefix. The following rows step
                        // down 30 points each, from y 357.905 to 267.905 for the fifth row.
                        AddTextToDocument(content, "To:" + rowAddress[0], 8f, 387.905f, fontChinese);
                        float distanceAddress = 30;
                        for (int j = 1; j < rowAddress.Count; j++)
                        {
                            AddTextToDocument(content, rowAddress[j] ?? "", 8f, 387.905f - distanceAddress, fontChinese);
                            distanceAddress = distanceAddress + 30;
                        }
                        AddTextToDocument(content, "Zip:" + item.ShipToPostCode + "  Tel: " + item.ShipToTel, 8f, 259.905f, fontChinese);
                        // Weight is printed with two decimals, e.g. 3.5 prints as "3.50".
                        AddTextToDocument(content, "Gross Weight:" + item.Weight.ToString("0.00"), 8f, 209.905f, fontChinese);
                        AddTextToDocument(content, string.Format("TOTAL:{0}", item.Qty), 8f, 179.905f, fontChinese);
                        // The time printed is the server's current time when the PDF is made, not
                        // a value from the label.
                        AddTextToDocument(content, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") ?? "", 160f, 179.905f, fontChinese);

                        Barcode128 code128;
                        // Waybill numbers of 6 characters or fewer get a 4-point module and longer
                        // ones 2.8 points, so short codes print wider bars. Font = null hides the
                        // text under the bars, and the spaced characters are drawn separately
                        // below.
                        if (item.WayBillNumber.Length <= 6)
                        {
                            code128 = new Barcode128()
                            {
                                Code = item.WayBillNumber,
                                BarHeight = 80,
                                X = 4f,
                                TextAlignment = Element.ALIGN_JUSTIFIED_ALL,
                                Size = 11f,
                                Font = null
                            };
                        }
                        else
                        {
                            code128 = new Barcode128()
                            {
                                Code = item.WayBillNumber,
                                BarHeight = 80,
                                X = 2.8f,
                                TextAlignment = Element.ALIGN_JUSTIFIED_ALL,
                                Size = 11f,
                                Font = null
                            };
                        }
                        iTextSharp.text.Image image128 = code128.CreateImageWithBarcode(wri.DirectContent, BaseColor.Black, BaseColor.Black);
                        // Placed in the bottom band, starting 31 points from the left edge.
                        image128.SetAbsolutePosition(31f, 50.5375f);
                        document.Add(image128);
                        // Each character is followed by five spaces to spread the number under the
                        // bars: "AB1" becomes "A     B     1     ", drawn at 18 points.
                        string code2555 = "";
                        foreach (var c in item.WayBillNumber)
                        {
                            code2555 += c.ToString() + "     ";
                        }
                        Font hTitleFont = new Font(bfChinese, 18f);
                        AddTextToDocument(content, code2555, 75f, 34.5375f, hTitleFont);
                        document.NewPage();
                    }
                }
                document.Close();
                fs.Dispose();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                fs?.Dispose();
            }

        }
        #endregion ==生成QISHUN批量打印面单单pdf文件==

        #region ==生成DGJ批量打印面单单pdf文件==
        /// <summary>
        /// 生成DGJ批量打印面单单pdf文件
        /// </summary>
        /// <param name="ExportPath">输出文件路径</param>
        /// <param name="prinelorWaybillModel">运单面单基础信息</param>
        /// <param name="labels">子面单信息</param>
        public static void PRINELORPrintWayBillFaceSheet(string ExportPath, PRINELORPrintFaceSheetWaybillModel prinelorWaybillModel, List<HySmallLABELModel> labels)
        {
            FileStream fs = null;
            try
            {
                string companyPC = "PRINELOR";
                if (File.Exists(Path.GetFullPath(ExportPath)))
                {
                    File.Delete(Path.GetFullPath(ExportPath));
                }
                fs = new FileStream(ExportPath, FileMode.Create);
                // This uses the same 377.95 x 566.93 point page as the OBRODEX label, but the box
                // layout is different.
                Document document = new Document(new iTextSharp.text.Rectangle(377.95f, 566.93f));

                PdfWriter wri = PdfWriter.GetInstance(document, fs);
                document.SetMargins(0.2f, 0.2f, 3.2f, 0.2f);//调版心）
                document.AddAuthor(companyPC);//作者）
                document.Open();
                // As in the 133 x 200 mm layout, a Qty of 0 is raised to 1 on the caller's model.
                if (prinelorWaybillModel.Qty == 0)
                {
                    prinelorWaybillModel.Qty = 1;
                }
                BaseFont bfChinese = iTextSharp.text.pdf.BaseFont.CreateFont("C:\\WINDOWS\\FONTS\\SIMSUN.TTC,0", BaseFont.IDENTITY_H, false);
                Font fontChinese = new Font(bfChinese, 16f);
                foreach (var item in labels)
                {
                    for (int i = 0; i < prinelorWaybillModel.Qty; i++)
                    {
                        
                        //==显示在P1==
                        PdfContentByte content = wri.DirectContent;
                        // Five horizontal rules make these bands from top to bottom: header,
                        // address, zip/tel, weight/total, barcode, parcel rows, and the bottom
                        // content line. The vertical lines at 143.73 and 234.22 only split the
                        // header band.
                        DrawLine(content, 0.1f, 0.1f, 0.1f, 566.93f);//左竖线
                        DrawLine(content, 377.95f, 0.1f, 377.95f, 566.93f);//右竖线
                        DrawLine(content, 0.1f, 0.1f, 377.95f, 0.1f);//底部横线
                        DrawLine(content, 0.1f, 566.93f, 377.95f, 566.93f);//顶部横线
                        DrawLine(content, 0.1f, 477.905f, 377.95f, 477.905f);//第一根横线
                        DrawLine(content, 0.1f, 318.905f, 377.95f, 318.905f);//第二根横线
                        DrawLine(content, 0.1f, 276.5375f, 377.95f, 276.5375f);//第三根横线
                        DrawLine(content, 0.1f, 174.5125f, 377.95f, 174.5125f);//第四根横线
                        DrawLine(content, 0.1f, 34.5125f, 377.95f, 34.5125f);//第五根横线
                        DrawLine(content, 143.73125f, 566.93f, 143.73125f, 477.905f);//第一根竖线
                        DrawLine(content, 234.21875f, 566.93f, 234.21875f, 477.905f);//第二根竖线

                        AddTextToDocument(content, item.WayBillNumber, 8f, 545.93f, fontChinese);
                        Image image = iTextSharp.text.Image.GetInstance(HttpContext.Current.Server.MapPath("~/Image/dgjlogo.png"));
                        image.ScaleToFit(85, 85);
                        image.SetAbsolutePosition(146.73f, 479.93f);
                        document.Add(image);
                        // The right header cell stacks three lines: supplier and channel joined by
                        // "_", the channel alone, and the payment method.
                        AddTextToDocument(content, item.NumberSupplier + "_" + item.NumberChannel, 250.21875f, 548.93f, fontChinese);
                        AddTextToDocument(content, item.NumberChannel ?? "", 250.21875f, 521.93f, fontChinese);
                        AddTextToDocument(content, item.PayMentMethod ?? "", 250.21875f, 494.93f, fontChinese);
                        AddTextToDocument(content, "Name:" + item.ShipToContact, 8f, 457.905f, fontChinese);
                        string totalAddress = item.PortName + "," + item.ShipToAddress;
                        List<string> rowAddress = new List<string>();
                        // Rows here are 20 characters, so at most 100 address characters print.
                        // Example: 45 characters give rows 0–19, 20–39 and 40–44.
                        int addressLength = 20;
                        for (int j = 0; j < 5; j++)
                        {
                            if (totalAddress.Length > (j + 1) * addressLength)
                            {
                                rowAddress.Add(totalAddress.Substring(j * addressLength, addressLength));
                            }
                            else
                            {
                                rowAddress.Add(totalAddress.Substring(j * addressLength, totalAddress.Length - j * addressLength));
                                break;
                            }
                        }
                        AddTextToDocument(content, "To:" + rowAddress[0], 8f, 427.905f, fontChinese);
                        // Row j is placed 30·j points below the first row, e.g. j = 2 at y
                        // 367.905.
                        for (int j = 1; j < rowAddress.Count; j++)
                        {
                            AddTextToDocument(content, rowAddress[j] ?? "", 8f, 427.905f - 30f * j, fontChinese);
                        }
                        AddTextToDocument(content, "Zip:" + item.ShipToPostCode + "  Tel: " + item.ShipToTel, 8f, 322.905f, fontChinese);
                        // The weight has no format string, so it prints in its default text form
                        // instead of the fixed two decimals of the 133 x 200 mm layout.
                        AddTextToDocument(content, string.Format("Gross Weight:{0}", item.Weight), 8f, 303.5375f, fontChinese);
                        AddTextToDocument(content, string.Format("TOTAL:{0}", item.Qty), 8f, 283.5375f, fontChinese);
                        // The 60-point bars start at y 204.54 and end at 264.54, inside the band
                        // between the rules at 174.51 and 276.54.
                        Barcode128 code128 = new Barcode128()
                        {
                            Code = item.WayBillNumber,
                            BarHeight = 60,
                            X = 2.3f,
                            TextAlignment = Element.ALIGN_CENTER,
                            Size = 11f,
                            Font = null
                        };
                        iTextSharp.text.Image image128 = code128.CreateImageWithBarcode(wri.DirectContent, BaseColor.Black, BaseColor.Black);
                        image128.SetAbsolutePosition(36f, 204.5375f);
                        document.Add(image128);
                        // Two spaces follow each character, and the text gets two more leading
                        // spaces, so "AB" prints as "  A  B  ".
                        string code2555 = "";
                        foreach (var c in item.WayBillNumber)
                        {
                            code2555 += c.ToString() + "  ";
                        }
                        Font hTitleFont = new Font(bfChinese, 18f);
                        AddTextToDocument(content, "  " + code2555, 45f, 184.5375f, hTitleFont);
                        float distance = 0;
                        Font fontChinese1 = new Font(bfChinese, 11f);
                        // At most four parcel rows are printed, starting at y 158 and stepping
                        // down 20 points per row.
                        for (int j = 0; j < item.ExpressModels.Count; j++)
                        {
                            if (j == 4)
                            {
                                break;
                            }
                            ExpressModel modal = item.ExpressModels[j];
                            AddTextToDocument(content, modal.ExpressNO + " ", 8f, 158f - distance, fontChinese1);
                            // The number length sets the layout. Under 15 characters, dimensions
                            // go at x 75 and the shelf at x 213. For 15–21 characters,
                            // longDistance 110 moves them to x 140 and 278. Over 21 characters,
                            // they stay at 75/213 but drop one 20-point line below the number.
                            // Example: a 25-character first number sits at y 158, its dimensions
                            // at y 138, and the next parcel at y 118.
                            float longDistance = 45f;
                            if (modal.ExpressNO.Length >= 15 && modal.ExpressNO.Length <= 21)
                            {
                                longDistance = 110f;
                            }
                            else if (modal.ExpressNO.Length > 21)
                            {
                                distance = distance + 20f;
                            }
                            // Missing dimensions are set to 0 on the ExpressModel itself, so they
                            // print as "0.00". The "#0.00" format keeps a leading zero, e.g. 0.5
                            // prints as "0.50".
                            if (!modal.Length.HasValue)
                            {
                                modal.Length = 0.0M;
                            }
                            if (!modal.Width.HasValue)
                            {
                                modal.Width = 0.0M;
                            }
                            if (!modal.Height.HasValue)
                            {
                                modal.Height = 0.0M;
                            }
                            AddTextToDocument(content, modal.Length.Value.ToString("#0.00") + "*" +
                                modal.Width.Value.ToString("#0.00") + "*" + modal.Height.Value.ToString("#0.00") + " ", 30 + longDistance, 158f - distance, fontChinese1);
                            AddTextToDocument(content, modal.ShelfNO ?? "", 168f + longDistance, 158f - distance, fontChinese1);
                            distance = distance + 20f;
                        }
                        // Printed at y 13, below the lowest rule at 34.51.
                        AddTextToDocument(content, string.Format("Content:{0}", GetContent(item.DeclarationInformation)), 8f, 13f, fontChinese);
                        document.NewPage();
                    }
                }
                document.Close();
                fs.Dispose();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                fs?.Dispose();
            }
        }
        #endregion ==生成DGJ批量打印面单单pdf文件==

        /// <summary>
        /// 异常空值处理
        /// </summary>
        /// <param name="value">原始值</param>
        /// <param name="defaultValue">默认返回值</param>
        public static T ConvertDBNull<T>(object value, T defaultValue = default(T))
        {
            // DBNull and null both return defaultValue before any conversion is tried.
            if (value == DBNull.Value || value == null)
            {
                return defaultValue;
            }
            try
            {
                // Any conversion failure, such as a format, cast or overflow error, returns
                // defaultValue instead of throwing. Example: ConvertDBNull<int>("12a", 0) gives 0,
                // and a decimal 3.7 gives 4 because Convert rounds. A DateTime converted to string
                // uses the current culture's format.
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// 字符串转时间
        /// </summary>
        /// <param name="value"></param>
        /// <param name="f"></param>
        /// <returns></returns>
        public static string ConvertToDatetimeString(object value, string f)
        {


            // DBNull and null become an empty string and never reach Convert.
            if (value == DBNull.Value || value == null)
            {
                return "";
            }
            try
            {

                // String input is parsed under the current culture and then formatted with f.
                // Unparsable input falls to the catch and also returns "".
                return Convert.ToDateTime(value).ToString(f);
            }
            catch
            {
                return "";
            }
        }

        ///<summary>
        ///打印指柜清单
        ///</summary>
        ///<param name="userSession">登录基本信息</param>
        ///<param name="TemplatePath"></param>
        ///<param name="ExportPath"></param>
        ///<param name="ds"></param>
        ///<param name="insideNOCollectionModel"></param>
        public static string PrintCountingCabinetList_WD(UserSession userSession, string TemplatePath, string ExportPath, DataSet ds, InsideNOCollectionModel insideNOCollectionModel)
        {
            // On success this holds the saved path. Every exception is rethrown, so "" is never
            // returned.
            string saveURL = "";
            try
            {
                // ds must hold at least two tables: table 0 supplies the header row and table 1
                // the detail rows.
                DataTable dt = ds.Tables[1];

                Workbook workbook = new Workbook(TemplatePath);
                Worksheet headerSheet = workbook.Worksheets[0];
                // Only the first header row is used. With no rows, the template's own header cells
                // stay as they are.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataRow dr = ds.Tables[0].Rows[0];
                    // Indexes are zero-based [row, column]: these cells are C1, J1 and Q1, then
                    // C2, C4 and M4.
                    headerSheet.Cells[0, 2].PutValue(ConvertDBNull<string>(dr["FINSIDENO"], ""));
                    headerSheet.Cells[0, 9].PutValue(ConvertDBNull<string>(dr["FEXTERNALNO"], ""));
                    headerSheet.Cells[0, 16].PutValue(ConvertDBNull<string>(dr["FTITLENO"], ""));
                    headerSheet.Cells[1, 2].PutValue(ConvertDBNull<string>(dr["FLOADINGDATE"], ""));
                    headerSheet.Cells[3, 2].PutValue(ConvertDBNull<string>(dr["FREMARKS"], ""));
                    headerSheet.Cells[3, 12].PutValue(ConvertDBNull<string>(dr["FESTIMATEDARRIVALDATE"], ""));
                }
                var rowsCount = 1;
                int totalQty = 0;
                decimal totalVolume = 0;
                decimal totalWeight = 0;

                // For this combination of type and company, a null volume or weight counts as 0.
                if (insideNOCollectionModel.type != "集运PC客户端" && userSession.LoginCompany != "Quasadex")
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // A fractional FQTY is rounded to an int, and a value that cannot be
                        // converted counts as 0.
                        totalQty = totalQty + ConvertDBNull<int>(dt.Rows[i]["FQTY"], 0);//==数量加起来==
                        totalVolume = totalVolume + ConvertDBNull<decimal>(dt.Rows[i]["FVOLUME"], 0);//==体积加起来==
                        totalWeight = totalWeight + ConvertDBNull<decimal>(dt.Rows[i]["FWEIGHT"], 0);//==重量加起来==
                    }
                }
                else
                {
                    // Here Convert.ToDecimal turns null into 0 but throws on DBNull, so one empty
                    // FVOLUME or FWEIGHT cell aborts the export.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        totalQty = totalQty + ConvertDBNull<int>(dt.Rows[i]["FQTY"], 0);//==数量加起来==
                        totalVolume = totalVolume + Convert.ToDecimal(dt.Rows[i]["FVOLUME"]);//体积加起来=
                        totalWeight = totalWeight + Convert.ToDecimal(dt.Rows[i]["FWEIGHT"]);//==重量加起来==
                    }
                }

                rowsCount = dt.Rows.Count;
                // The rows are written without a header row, starting at A7 (row index 6), so the
                // last row lands at index 5 + n.
                headerSheet.Cells.ImportDataTable(dt, false, "A7");

                // Totals go to row index 8 + n in columns A–C, two rows below the data. Example:
                // with 3 rows, the data fills Excel rows 7–9 and the totals row 12.
                headerSheet.Cells[(8 + rowsCount), 0].PutValue(ConvertDBNull<int>(totalQty, 0));
                headerSheet.Cells[(8 + rowsCount), 1].PutValue(totalVolume);
                headerSheet.Cells[(8 + rowsCount), 2].PutValue(totalWeight);

                string FileName = Path.GetFileName(ExportPath);
                string extensionURL = Path.GetExtension(ExportPath);
                // The extension text is replaced with .xlsx wherever it appears in the path, e.g.
                // "list.xls" becomes "list.xlsx". A path without an extension gives an empty
                // oldValue, which String.Replace rejects with ArgumentException.
                saveURL = ExportPath.Replace(extensionURL, ".xlsx");

                // Aspose picks the save format from the .xlsx extension.
                workbook.Save(saveURL);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return saveURL;
        }

        #region 打印指柜清单
        /// <summary>
        /// 打印指柜清单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        public static string PrintCountingCabinetList_WDNEW(UserSession userSession, string TemplatePath, string ExportPath, DataSet ds, InsideNOCollectionModel insideNOCollectionModel, DataSet ds2)
        {
            string saveURL = "";
            try
            {
                // Detail rows come from ds2's first table, while the header fields still come from
                // ds.Tables[0].
                DataTable dt = ds2.Tables[0];

                Workbook workbook = new Workbook(TemplatePath);
                Worksheet headerSheet = workbook.Worksheets[0];
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataRow dr = ds.Tables[0].Rows[0];
                    headerSheet.Cells[0, 2].PutValue(ConvertDBNull<string>(dr["FINSIDENO"], ""));
                    headerSheet.Cells[0, 9].PutValue(ConvertDBNull<string>(dr["FEXTERNALNO"], ""));
                    headerSheet.Cells[0, 16].PutValue(ConvertDBNull<string>(dr["FTITLENO"], ""));
                    headerSheet.Cells[1, 2].PutValue(ConvertDBNull<string>(dr["FLOADINGDATE"], ""));
                    headerSheet.Cells[3, 2].PutValue(ConvertDBNull<string>(dr["FREMARKS"], ""));
                    headerSheet.Cells[3, 12].PutValue(ConvertDBNull<string>(dr["FESTIMATEDARRIVALDATE"], ""));
                }
                var rowsCount = 1;
                int totalQty = 0;
                decimal totalVolume = 0;
                decimal totalWeight = 0;

                // This works like PrintCountingCabinetList_WD, with one more company in the
                // branch that takes the volume and weight without the null check.
                if (insideNOCollectionModel.type != "集运PC客户端" && userSession.LoginCompany != "Quasadex" && userSession.LoginCompany != "alrania")
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        totalQty = totalQty + ConvertDBNull<int>(dt.Rows[i]["FQTY"], 0);//==数量加起来==
                        totalVolume = totalVolume + ConvertDBNull<decimal>(dt.Rows[i]["FVOLUME"], 0);//==体积加起来==
                        totalWeight = totalWeight + ConvertDBNull<decimal>(dt.Rows[i]["FWEIGHT"], 0);//==重量加起来==
                    }
                }
                else
                {
                    // As in PrintCountingCabinetList_WD, a DBNull volume or weight in this branch
                    // makes Convert.ToDecimal throw and stops the export.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        totalQty = totalQty + ConvertDBNull<int>(dt.Rows[i]["FQTY"], 0);//==数量加起来==
                        totalVolume = totalVolume + Convert.ToDecimal(dt.Rows[i]["FVOLUME"]);//体积加起来=
                        totalWeight = totalWeight + Convert.ToDecimal(dt.Rows[i]["FWEIGHT"]);//==重量加起来==
                    }
                }

                rowsCount = dt.Rows.Count;
                // The rows start at A7, and the totals below go two rows past the last row, at row
                // index 8 + n.
                headerSheet.Cells.ImportDataTable(dt, false, "A7");

                headerSheet.Cells[(8 + rowsCount), 0].PutValue(ConvertDBNull<int>(totalQty, 0));
                headerSheet.Cells[(8 + rowsCount), 1].PutValue(totalVolume);
                headerSheet.Cells[(8 + rowsCount), 2].PutValue(totalWeight);

                string FileName = Path.GetFileName(ExportPath);
                string extensionURL = Path.GetExtension(ExportPath);
                // The same extension swap as PrintCountingCabinetList_WD: the returned path always
                // ends in .xlsx when ExportPath has an extension.
                saveURL = ExportPath.Replace(extensionURL, ".xlsx");

                workbook.Save(saveURL);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return saveURL;
        }
        #endregion

    }
}
