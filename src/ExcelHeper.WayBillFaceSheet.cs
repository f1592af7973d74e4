/*
 * Renders a batch of waybill labels into a PDF file at ExportPath with iTextSharp, giving one page
 * to each box of each waybill line. PrintWayBillFaceSheet first picks the page size from the batch
 * paper size and the logged-in company. It then works out a box count for every entry in
 * HY_LABELList and walks lines, copies and boxes in that nesting. For each page it draws text,
 * ruling lines and a Code 128 barcode of the waybill number at absolute coordinates on the
 * writer's direct content. On A4 the same label is drawn twice per sheet, once in each half; the
 * smaller sizes hold one label per page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json;
using log4net;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web;
using MIROVIA.Services.LY.Library;
using Newtonsoft.Json.Linq;
using System.Web.UI.WebControls;
using System.Web.UI;
using Aspose.Cells;
using Aspose.Words;
using System.Web.UI.HtmlControls;
using Aliyun.OSS;
using NPOI.HSSF.Record;


namespace MIROVIA.Services.LY.DAL
{
	public partial class ExcelHeper
    {
		/// <summary>
		/// Writes the whole PDF in one pass; the layout for each page is chosen by PaperSize and
		/// then by userSession.LoginCompany, with a generic layout when no company matches.
		/// </summary>
		public static void PrintWayBillFaceSheet(UserSession userSession, string TemplatePath, string ExportPath, BatchWaybillModel batchWaybillModel)
		{
			// Declared outside the try so the finally block can dispose the stream even when
			// opening the document or drawing throws.
			FileStream outStream = null;
			try
			{
				string author = "labeluser";
				// Any earlier export at the same path is removed before a new stream is created
				// over it.
				if (File.Exists(Path.GetFullPath(ExportPath)))
				{
					File.Delete(Path.GetFullPath(ExportPath));
				}
				outStream = new FileStream(ExportPath, FileMode.Create);
				// The default page is 226.4 by 169.8 points, about 80 by 60 mm at 72 points per
				// inch; the two branches below replace it with A4 (595 by 842) or 282.5 by 422.5
				// points (about 100 by 150 mm).
				iTextSharp.text.Document document = new iTextSharp.text.Document(new iTextSharp.text.Rectangle(226.4f, 169.8f));
				if (batchWaybillModel.PaperSize == "A4")
				{
					document = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);
				}
				else if (userSession.LoginCompany == "亚泽")
				{
					document = new iTextSharp.text.Document(new iTextSharp.text.Rectangle(282.5f, 422.5f));
				}
				// The writer must be bound to the document before Open, and every page is streamed
				// into outStream through it.
				PdfWriter write = PdfWriter.GetInstance(document, outStream);
                // A missing or zero copy count becomes 1, so every label is printed at least once.
                if (batchWaybillModel.Copies == null || batchWaybillModel.Copies == 0)
                {
					batchWaybillModel.Copies = 1;
				}
				// iQty holds one box count per entry in HY_LABELList and is read by position as
				// iQty[page], so it needs at least as many entries as there are labels.
				List<int> iQty = new List<int>();
				// A batch-wide Qty overrides everything: with Qty 3 and two labels, iQty becomes
				// [3, 3].
				if (batchWaybillModel.Qty > 0 && batchWaybillModel.Qty!=null)
				{
					for (int f = 0; f < batchWaybillModel.HY_LABELList.Count; f++)
					{
						iQty.Add((int)batchWaybillModel.Qty); //接口循环
					}
				}
				else if (batchWaybillModel.QTYS != null && batchWaybillModel.QTYS.Count > 0)
				{
					// An explicit per-label list is used as given, so its order must match
					// HY_LABELList.
					iQty = batchWaybillModel.QTYS;
				}
				else
				{
					// Each label falls back to its own Qty, with null, zero or negative treated as
					// one box: Qty values 5, null and 0 give [5, 1, 1].
					var _QTYS = batchWaybillModel.HY_LABELList.Select(s => s.Qty.GetValueOrDefault() <= 0 ? 1 : s.Qty.GetValueOrDefault()).ToList(); //批量料号
					if (_QTYS !=null && _QTYS.Count > 0)
						iQty = _QTYS;


				}
				// Margins must be set before Open to apply to the first page; the drawing below
				// uses absolute positions and does not depend on them.
				document.SetMargins(0.2f, 0.2f, 3.2f, 0.2f);
				document.AddAuthor(author);
				// Open must come before any content is added to the direct content or the
				// document.
				document.Open();
				// Starts at -1 so the first increment makes it 0, the index of the current label
				// in iQty.
				int page = -1;
				foreach (HY_LABELModel2 s in batchWaybillModel.HY_LABELList)
				{
					page = page + 1;
					// Each copy repeats the full box loop, so a label with 3 boxes and Copies 2
					// produces 6 pages.
					for (int i = 0; i < batchWaybillModel.Copies; i++)                                 //copies是打印份数
					{
						// One page per box; y is the zero-based box index, shown as y + 1 by the
						// layouts that number boxes.
						for (int y = 0; y < iQty[page]; y++) //iQty是输入的箱子数量 一箱打印一张面单
						{
							var _qty = iQty[page];
							// Quantity shown on the label: Qty when positive, else ForecastQTY
							// when positive, else 0; Qty null and ForecastQTY 4 gives 4.
							var newQty = s.Qty > 0 ? s.Qty : s.ForecastQTY > 0 ? s.ForecastQTY : 0;

							//字体（出现乱码是字体的问题）
							BaseFont baseFont = BaseFont.CreateFont("C:\\WINDOWS\\FONTS\\SIMSUN.TTC,0", BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED);
							iTextSharp.text.Font titleFont = new iTextSharp.text.Font(baseFont, 11);
							BaseFont baseFont2 = BaseFont.CreateFont("C:\\WINDOWS\\FONTS\\SIMHEI.TTF", BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED);
							// All text and lines are drawn on the writer's direct content in
							// points from the bottom-left corner of the page.
							PdfContentByte pdfContentByte = write.DirectContent;
							if (batchWaybillModel.PaperSize == "A4")
							{
								titleFont = new iTextSharp.text.Font(baseFont, 20);
								// 421 is about half of the A4 height of 842, so the loop draws the
								// same label at offset 0 (lower half) and offset 421 (upper half).
								int dis = 421;
								for (int from = 0; from < 2; from++)
								{
									int t = dis * from;
									if (userSession.LoginCompany == "诚邦")
									{
										titleFont = new iTextSharp.text.Font(baseFont, 18);
										// The grid is 595 wide, the full A4 width, with a left
										// caption column 150 wide; x 75 is the caption column's
										// midpoint and x 372 is the midpoint of the value column
										// from 150 to 595.
										int cell_width = 595;
										int cell_width_ = 150;
										pdfContentByte.MoveTo(0, 420 + t);
										pdfContentByte.LineTo(cell_width, 420 + t);
										pdfContentByte.Stroke();

										iTextSharp.text.Font titleFont2 = new iTextSharp.text.Font(baseFont, 25);
										AddTextToDocument(pdfContentByte, "客编", cell_width_ / 2, 398 + t, titleFont, 1);
										AddTextToDocument(pdfContentByte, "CustomerCode", cell_width_ / 2, 378 + t, titleFont, 1);
										AddTextToDocument(pdfContentByte, s.CustomerCode, (cell_width + cell_width_) / 2, 385 + t, titleFont2, 1);
										pdfContentByte.MoveTo(0, 374 + t);
										pdfContentByte.LineTo(cell_width, 374 + t);
										pdfContentByte.Stroke();

										pdfContentByte.MoveTo(cell_width_, 421 + t);
										pdfContentByte.LineTo(cell_width_, 355 + t);
										pdfContentByte.Stroke();
										AddTextToDocument(pdfContentByte, "唛头", cell_width_ / 2, 350 + t, titleFont, 1);
										AddTextToDocument(pdfContentByte, "Mark", cell_width_ / 2, 330 + t, titleFont, 1);
										AddTextToDocument(pdfContentByte, s.Mark, (cell_width + cell_width_) / 2, 340 + t, titleFont2, 1);
										pdfContentByte.MoveTo(0, 325 + t);
										pdfContentByte.LineTo(cell_width, 325 + t);
										pdfContentByte.Stroke();

										pdfContentByte.MoveTo(cell_width_, 421 + t);
										pdfContentByte.LineTo(cell_width_, 355 + t);
										pdfContentByte.Stroke();
										AddTextToDocument(pdfContentByte, "运单号", cell_width_ / 2, 300 + t, titleFont, 1);
										AddTextToDocument(pdfContentByte, "Waybill", cell_width_ / 2, 280 + t, titleFont, 1);

										// Font = null suppresses the human-readable text iText
										// would print under the bars; the waybill number is drawn
										// separately beneath it.
										Barcode128 bar = new Barcode128
										{
											Code = s.WayBillNumber,
											BarHeight = 30,
											X = 2,
											Font = null
										};
										iTextSharp.text.Image barImg = bar.CreateImageWithBarcode(write.DirectContent, null, null);
										// The barcode sits at x 260 within the waybill row; the
										// same offset t moves it into the upper copy on the second
										// pass.
										barImg.SetAbsolutePosition(260, 295 + t);
										document.Add(barImg);
										AddTextToDocument(pdfContentByte, s.WayBillNumber, (cell_width + cell_width_) / 2, 280 + t, titleFont, 1);
										pdfContentByte.MoveTo(0, 275 + t);
										pdfContentByte.LineTo(cell_width, 275 + t);
										pdfContentByte.Stroke();

										pdfContentByte.MoveTo(cell_width_, 355 + t);
										pdfContentByte.LineTo(cell_width_, 275 + t);
										pdfContentByte.Stroke();
										AddTextToDocument(pdfContentByte, "区域     Region", cell_width / 4, 255 + t, titleFont, 1);
										AddTextToDocument(pdfContentByte, "件数   Quantity", (cell_width + cell_width / 2) / 2, 255 + t, titleFont, 1);
										pdfContentByte.MoveTo(0, 250 + t);
										pdfContentByte.LineTo(cell_width, 250 + t);
										pdfContentByte.Stroke();
										pdfContentByte.MoveTo(cell_width / 2, 275 + t);
										pdfContentByte.LineTo(cell_width / 2, 250 + t);
										pdfContentByte.Stroke();
										AddTextToDocument(pdfContentByte, s.ShortNumber, cell_width / 4, 225 + t, titleFont, 1);

										// Shows the derived quantity over the label's Qty, for
										// example "4/" followed by an empty total when Qty is null
										// and ForecastQTY is 4.
										string qty = string.Format("{0}/{1}", newQty, s.Qty);
										AddTextToDocument(pdfContentByte, qty, (cell_width + cell_width / 2) / 2, 225 + t, titleFont, 1);
										pdfContentByte.MoveTo(0, 220 + t);
										pdfContentByte.LineTo(cell_width, 220 + t);
										pdfContentByte.Stroke();
										pdfContentByte.MoveTo(cell_width / 2, 250 + t);
										pdfContentByte.LineTo(cell_width / 2, 220 + t);
										pdfContentByte.Stroke();
										iTextSharp.text.Font titleFont3 = new iTextSharp.text.Font(baseFont, 18);
										AddTextToDocument(pdfContentByte, "签收注意", cell_width / 2, 200 + t, titleFont3, 1);
										AddTextToDocument(pdfContentByte, "Notes on signing for delivery", cell_width / 2, 175 + t, titleFont3, 1);
										AddTextToDocument(pdfContentByte, "请确认：件数、外包装完整、运输单号准确", cell_width / 2, 150 + t, titleFont3, 1);
										AddTextToDocument(pdfContentByte, "Please confirm：number of pieces，complete outer packaging，", cell_width / 2, 125 + t, titleFont3, 1);
										AddTextToDocument(pdfContentByte, "and accurate shipping number", cell_width / 2, 100 + t, titleFont3, 1);
									}
									else
									{
										if (userSession.LoginCompany == "幸运星")
										{
											AddTextToDocument(pdfContentByte, "唛头:" + s.Mark, 50, 400 + t, titleFont);
											AddTextToDocument(pdfContentByte, "仓库:" + s.StockName, 210, 400 + t, titleFont);
											iTextSharp.text.Font titleFont2 = new iTextSharp.text.Font(baseFont, 28);
											AddTextToDocument(pdfContentByte, "单号:" + s.WayBillNumber, 50, 345 + t, titleFont2);
											AddTextToDocument(pdfContentByte, "客户单号:" + s.CustomerNumber, 50, 300 + t, titleFont);
											AddTextToDocument(pdfContentByte, "备注:" + s.CustRemarks, 50, 260 + t, titleFont);
											AddTextToDocument(pdfContentByte, "业务员代码:" + s.SalesCode, 50, 205 + t, titleFont);
											AddTextToDocument(pdfContentByte, "目的地:" + s.PortName, 210, 205 + t, titleFont);
											// Uses the batch-wide Qty as the total and the
											// one-based box index, so the third of 5 boxes reads
											// "5/3".
											AddTextToDocument(pdfContentByte, "件数:" + batchWaybillModel.Qty.ToString() + "/" + (y + 1).ToString(), 50, 160 + t, titleFont);
											// Strips the "SHIP：" prefix, written with a full-width
											// colon, from the shipping method name; a null name
											// would throw here.
											AddTextToDocument(pdfContentByte, "运输方式:" + s.ShippingMethodName.Replace("SHIP：", ""), 210, 160 + t, titleFont);
										}
										else if (userSession.LoginCompany == "通达")
										{
											iTextSharp.text.Font titleFont2 = new iTextSharp.text.Font(baseFont, 32);
											AddTextToDocument(pdfContentByte, "单号:" + s.WayBillNumber, 50, 360 + t, titleFont2);
											AddTextToDocument(pdfContentByte, "唛头:" + s.Mark, 50, 290 + t, titleFont);
											AddTextToDocument(pdfContentByte, "仓库:" + s.StockName, 210, 290 + t, titleFont);
											AddTextToDocument(pdfContentByte, "客户单号:" + s.CustomerNumber, 50, 250 + t, titleFont);
											AddTextToDocument(pdfContentByte, "业务员代码:" + s.SalesCode, 50, 220 + t, titleFont);
											AddTextToDocument(pdfContentByte, "目的地:" + s.PortName, 210, 220 + t, titleFont);
											// A zero quantity prints the caption with an empty
											// value rather than "0".
											AddTextToDocument(pdfContentByte, "件数:" + (newQty == 0 ? "" : newQty.ToString()), 50, 170 + t, titleFont);
											AddTextToDocument(pdfContentByte, "运输方式:" + s.ShippingMethodName.Replace("SHIP：", ""), 210, 170 + t, titleFont);
										}
										else
										{
											AddTextToDocument(pdfContentByte, "唛头:" + s.Mark, 50, 360 + t, titleFont);
											AddTextToDocument(pdfContentByte, "仓库:" + s.StockName, 210, 360 + t, titleFont);
											iTextSharp.text.Font titleFont2 = new iTextSharp.text.Font(baseFont, 28);
											AddTextToDocument(pdfContentByte, "单号:" + s.WayBillNumber, 50, 310 + t, titleFont2);
											AddTextToDocument(pdfContentByte, "客户单号:" + s.CustomerNumber, 50, 270 + t, titleFont);
											AddTextToDocument(pdfContentByte, "业务员代码:" + s.SalesCode, 50, 220 + t, titleFont);
											AddTextToDocument(pdfContentByte, "目的地:" + s.PortName, 210, 220 + t, titleFont);
											AddTextToDocument(pdfContentByte, "件数:" + (newQty == 0 ? "" : newQty.ToString()), 50, 170 + t, titleFont);
											AddTextToDocument(pdfContentByte, "运输方式:" + s.ShippingMethodName.Replace("SHIP：", ""), 210, 170 + t, titleFont);
										}
										// The taller, wider barcode used by every A4 layout except
										// the grid layout; it is placed at x 50 in each half.
										Barcode128 bar = new Barcode128
										{
											Code = s.WayBillNumber,
											BarHeight = 60,
											X = 2.6f,
											Font = null
										};
										iTextSharp.text.Image barImg = bar.CreateImageWithBarcode(write.DirectContent, null, null);
										barImg.SetAbsolutePosition(50, 80 + t);
										document.Add(barImg);
									}
								}
								// i is below Copies and iQty[page] is at least 1 in the fallback
								// path, so this holds on every pass and each label is followed by
								// a fresh page.
								if (i < (batchWaybillModel.Copies * iQty[page]))
								{
									document.NewPage();
								}
							}
							else
							{
								if (userSession.LoginCompany == "诚邦")
								{
									// The small grid layout fits the 226 by 169 default page, with
									// a 50-point caption column whose midpoint is x 25.
									titleFont = new iTextSharp.text.Font(baseFont, 8);
									int cell_width = 226;
									int cell_height = 169;

									int r_right = 50;
									iTextSharp.text.Font titleFont2 = new iTextSharp.text.Font(baseFont, 12);
									AddTextToDocument(pdfContentByte, "客编", r_right / 2, 160, titleFont, 1);
									AddTextToDocument(pdfContentByte, "CustomerCode", r_right / 2, 150, titleFont, 1);
									AddTextToDocument(pdfContentByte, s.CustomerCode, (cell_width + r_right) / 2, 155, titleFont2, 1);
									pdfContentByte.MoveTo(0, 147);
									pdfContentByte.LineTo(cell_width, 147);
									pdfContentByte.Stroke();
									AddTextToDocument(pdfContentByte, "唛头", r_right / 2, 138, titleFont, 1);
									AddTextToDocument(pdfContentByte, "Mark", r_right / 2, 128, titleFont, 1);
									AddTextToDocument(pdfContentByte, s.Mark, (cell_width + r_right) / 2, 132, titleFont2, 1);
									pdfContentByte.MoveTo(0, 125);
									pdfContentByte.LineTo(cell_width, 125);
									pdfContentByte.Stroke();

									pdfContentByte.MoveTo(r_right, 169);
									pdfContentByte.LineTo(r_right, 125);
									pdfContentByte.Stroke();
									AddTextToDocument(pdfContentByte, "运单号", r_right / 2, 110, titleFont, 1);
									AddTextToDocument(pdfContentByte, "Waybill", r_right / 2, 100, titleFont, 1);

									// Font is not set to null here, so iText also prints the
									// waybill number under these bars.
									Barcode128 bar = new Barcode128
									{
										Code = s.WayBillNumber,
										BarHeight = 18,
										X = 1,
									};
									iTextSharp.text.Image barImg = bar.CreateImageWithBarcode(write.DirectContent, null, null);
									barImg.SetAbsolutePosition(70, 90);
									document.Add(barImg);
									pdfContentByte.MoveTo(0, 90);
									pdfContentByte.LineTo(cell_width, 90);
									pdfContentByte.Stroke();
									pdfContentByte.MoveTo(r_right, 130);
									pdfContentByte.LineTo(r_right, 90);
									pdfContentByte.Stroke();
									AddTextToDocument(pdfContentByte, "区域     Region", cell_width / 4, 82, titleFont, 1);
									AddTextToDocument(pdfContentByte, "件数   Quantity", (cell_width + cell_width / 2) / 2, 82, titleFont, 1);
									pdfContentByte.MoveTo(0, 80);
									pdfContentByte.LineTo(cell_width, 80);
									pdfContentByte.Stroke();
									pdfContentByte.MoveTo(cell_width / 2, 90);
									pdfContentByte.LineTo(cell_width / 2, 80);
									pdfContentByte.Stroke();
									AddTextToDocument(pdfContentByte, s.ShortNumber, cell_width / 4, 65, titleFont, 1);
									// Here the quantity is the one-based box number over the
									// label's Qty, for example "2/5" for the second of five boxes.
									string qty = string.Format("{0}/{1}", (y + 1), s.Qty);
									AddTextToDocument(pdfContentByte, qty, (cell_width + cell_width / 2) / 2, 65, titleFont, 1);
									pdfContentByte.MoveTo(0, 60);
									pdfContentByte.LineTo(cell_width, 60);
									pdfContentByte.Stroke();
									pdfContentByte.MoveTo(cell_width / 2, 80);
									pdfContentByte.LineTo(cell_width / 2, 60);
									pdfContentByte.Stroke();
									iTextSharp.text.Font titleFont3 = new iTextSharp.text.Font(baseFont, 6);
									AddTextToDocument(pdfContentByte, "签收注意", cell_width / 2, 50, titleFont3, 1);
									AddTextToDocument(pdfContentByte, "Notes on signing for delivery", cell_width / 2, 40, titleFont3, 1);
									AddTextToDocument(pdfContentByte, "请确认：件数、外包装完整、运输单号准确", cell_width / 2, 30, titleFont3, 1);
									AddTextToDocument(pdfContentByte, "Please confirm：number of pieces，complete outer packaging，", cell_width / 2, 20, titleFont3, 1);
									AddTextToDocument(pdfContentByte, "and accurate shipping number", cell_width / 2, 10, titleFont3, 1);
								}
								else if (userSession.LoginCompany == "亚泽")
								{
									// Matches the 282.5 by 422.5 page created for this company
									// when the paper size is not A4.
									int cell_width = 283;
									int cell_height = 423;
									iTextSharp.text.Font titleFont2 = new iTextSharp.text.Font(baseFont, 16);
									iTextSharp.text.Font titleFont3 = new iTextSharp.text.Font(baseFont2, 20);
									AddTextToDocument(pdfContentByte, "Order:" + s.WayBillNumber, 5, 400, titleFont2);
									AddTextToDocument(pdfContentByte, "Code:" + s.Mark, 5, 375, titleFont2);
									AddTextToDocument(pdfContentByte, "TOTAL:", 145, 375, titleFont2);
									// Prints total and box number as Qty-index, so the second of 5
									// boxes reads "5-2".
									AddTextToDocument(pdfContentByte, s.Qty.ToString() + "-" + (y + 1).ToString(), 195, 375, titleFont3);
									AddTextToDocument(pdfContentByte, "Channel:" + s.ShippingChannelName, 5, 350, titleFont2);
									// cell_height - 108 puts this rule at y 315, between the
									// channel line and the weight line.
									pdfContentByte.MoveTo(1, cell_height - 108);
									pdfContentByte.LineTo(cell_width, cell_height - 108);
									pdfContentByte.Stroke();
									// The "#.##" format rounds to two decimals and prints nothing
									// for zero: 12.345 gives "12.35", and a null weight leaves
									// only the caption.
									AddTextToDocument(pdfContentByte, "GrossWeight:" + s.Weight?.ToString("#.##"), 5, 285, titleFont2);
									AddTextToDocument(pdfContentByte, "SKU:", 5, 260, titleFont2);
									AddTextToDocument(pdfContentByte, s.StorageDate, 5, 235, titleFont2);
									pdfContentByte.MoveTo(1, 220);
									pdfContentByte.LineTo(cell_width, 220);
									pdfContentByte.Stroke();
									pdfContentByte.MoveTo(1, cell_height);
									pdfContentByte.LineTo(1, 5);
									pdfContentByte.Stroke();

									Barcode128 bar = new Barcode128
									{
										Code = s.WayBillNumber,
										BarHeight = 80,
										X = 1.4f,
										Font = null
									};
									iTextSharp.text.Image barImg = bar.CreateImageWithBarcode(write.DirectContent, null, null);
									// The barcode is centred across the 283-point page: a
									// 200-point-wide image gets x = (283 - 200) / 2 = 41.5.
									var barImgwidth = barImg.ScaledWidth;
									var barImgx = (283 - barImgwidth) / 2;
									barImg.SetAbsolutePosition(barImgx, 130);
									document.Add(barImg);
									var StorageNumbery = 110;
									// Centres the number under the barcode using its width in
									// baseFont2 at size 20, which must stay equal to titleFont3's
									// font and size for the centring to hold.
									var StorageNumberx = barImgx + (barImgwidth - baseFont2.GetWidthPoint(s.WayBillNumber, 20)) / 2;
									AddTextToDocument(pdfContentByte, s.WayBillNumber, StorageNumberx, StorageNumbery, titleFont3);
									pdfContentByte.MoveTo(1, 95);
									pdfContentByte.LineTo(cell_width, 95);
									pdfContentByte.Stroke();
									pdfContentByte.MoveTo(282, cell_height);
									pdfContentByte.LineTo(282, 5);
									pdfContentByte.Stroke();
								}
								else
								{
									// Generic small layout used when no company-specific layout
									// matches, with captions at x 20 and a second column at x 110.
									AddTextToDocument(pdfContentByte, "唛头:" + s.Mark, 20, 150, titleFont);
									AddTextToDocument(pdfContentByte, "仓库:" + s.StockName, 110, 150, titleFont);
									iTextSharp.text.Font titleFont2 = new iTextSharp.text.Font(baseFont, 18);
									AddTextToDocument(pdfContentByte, "单号:" + s.WayBillNumber, 20, 125, titleFont2);
									AddTextToDocument(pdfContentByte, "客户单号:" + s.CustomerNumber, 20, 105, titleFont);
									AddTextToDocument(pdfContentByte, "业务员代码:" + s.SalesCode, 20, 90, titleFont);
									AddTextToDocument(pdfContentByte, "目的地:" + s.PortName, 20, 75, titleFont);
									AddTextToDocument(pdfContentByte, "件数:" + (newQty == 0 ? "" : newQty.ToString()), 20, 60, titleFont);
									AddTextToDocument(pdfContentByte, "运输方式:" + s.ShippingMethodName.Replace("SHIP：", ""), 110, 60, titleFont);
									Barcode128 bar = new Barcode128
									{
										Code = s.WayBillNumber,
										BarHeight = 30,
										X = 1.4f,
										Font = null
									};
									iTextSharp.text.Image barImg = bar.CreateImageWithBarcode(write.DirectContent, null, null);
									// The barcode is pinned near the bottom-left corner at 20, 20,
									// below the quantity line at y 60.
									barImg.SetAbsolutePosition(20, 20);
									document.Add(barImg);
								}
								if (i < (batchWaybillModel.Copies * iQty[page]))
								{
									document.NewPage();
								}
							}
						}
					}
				}
				// Closing the document writes the remaining page data and the PDF trailer to
				// outStream; the file is incomplete until this runs.
				document.Close();
				outStream.Dispose();
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				// Runs on both success and failure, so the stream is released even when rendering
				// throws.
				outStream?.Dispose();
			}
		}
    }
}
