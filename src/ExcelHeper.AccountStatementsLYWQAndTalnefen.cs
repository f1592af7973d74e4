/*
 * Fills the first sheet of an Aspose.Cells template workbook with waybill statement data and saves
 * it beside the requested path as .xlsx. Each export copies its waybills into a DataTable whose
 * column order matches the template columns, and it adds up totals while looping. It then imports
 * the table at a fixed anchor cell and writes totals and customer or bank details at rows counted
 * from the number of imported rows. One export also merges cells of adjacent rows that share a
 * waybill number through mergeSheetRow. The private helpers read cell text back from a sheet and
 * split bank text into lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
		/// <summary>
		/// 导出应收账单明细
		/// </summary>
		/// <param name="userSession"></param>
		/// <param name="TemplatePath">模板路径</param>
		/// <param name="ExportPath">导出路径</param>
		/// <returns></returns>
		public static void ExportAccountStatement_LY(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
		{
			try
			{
				Aspose.Cells.Workbook workbook = new Aspose.Cells.Workbook(TemplatePath);
				Aspose.Cells.Worksheet worksheet = workbook.Worksheets[0];

				// A blank CompanyName is replaced with the first waybill's CustomerName, so
				// v_WayBillModels must not be empty here; the footer below also reads its first
				// item.
				if (string.IsNullOrWhiteSpace(accountStatementModel.CompanyName))
				{
					accountStatementModel.CompanyName = accountStatementModel.v_WayBillModels[0].CustomerName;
				}

				int j = 0;

				// Indexes are zero-based, so [4, 1] is cell B5 and [4, 15] is P5, since j stays 0.
				worksheet.Cells[4, 1].PutValue(accountStatementModel.CompanyName);
				//水印：xxxx年xx月至xxxx年xx月账单
				worksheet.Cells[4, j + 15].PutValue(accountStatementModel.BegEndDate);

				// Column order fixes the sheet column each value lands in when imported at A7:
				// CreateDate goes to A, OtherTotalCost to O and TotalAmount to P, which the footer
				// cells below rely on.
				DataTable dt_source = new DataTable();
				dt_source.Columns.Add("CreateDate", typeof(string));
				dt_source.Columns.Add("InsideNO", typeof(string));
				dt_source.Columns.Add("ExternalNO", typeof(string));
				dt_source.Columns.Add("Marks", typeof(string));
				dt_source.Columns.Add("PortName", typeof(string));
				dt_source.Columns.Add("Channel", typeof(string));
				dt_source.Columns.Add("QTY", typeof(long));
				dt_source.Columns.Add("Weight", typeof(decimal));
				dt_source.Columns.Add("Volume", typeof(decimal));
				dt_source.Columns.Add("CurrencyName", typeof(string));
				dt_source.Columns.Add("UnitPrice", typeof(decimal));
				dt_source.Columns.Add("Freight", typeof(decimal));
				dt_source.Columns.Add("Tax", typeof(decimal));
				dt_source.Columns.Add("PayCharge", typeof(decimal));
				dt_source.Columns.Add("OtherTotalCost", typeof(decimal));
				dt_source.Columns.Add("TotalAmount", typeof(decimal));
				dt_source.Columns.Add("Remarks", typeof(string));
				dt_source.Columns.Add("LatestTrack", typeof(string));

				decimal TotalCost = 0;
				if (accountStatementModel.v_WayBillModels.Count > 0)
				{
					for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
					{
						DataRow row = dt_source.NewRow();
						// Other charges are the seven fees added together minus
						// PreferentialAmount; for example, fees of 10 and 5 with a discount of 3
						// give 12.
						decimal OtherTotalCost = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ExtrasAmount) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].DeliveryCharge) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PackingCharge) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].SpecialOperationFee) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].CustomsClearanceFee) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].InsuranceCost) + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].FumigationCost) - Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PreferentialAmount);

						// Keeps only the text before the first space, the date part of a date-time
						// string; a value without a space is kept whole.
						row["CreateDate"] = accountStatementModel.v_WayBillModels[i].CreateDate.Split(' ')[0];
						// Builds the number shown from InsideNO and Number: if both are present
						// the result is "InsideNO/Number", such as "A1/N9"; if only one is present
						// that one is used, and if neither is present the result is an empty
						// string.
						string InsideNO = "";
						if (!string.IsNullOrWhiteSpace(accountStatementModel.v_WayBillModels[i].InsideNO))
						{
							InsideNO = accountStatementModel.v_WayBillModels[i].InsideNO;
							if (!string.IsNullOrWhiteSpace(accountStatementModel.v_WayBillModels[i].Number))
							{
								InsideNO = InsideNO+ "/" + accountStatementModel.v_WayBillModels[i].Number;
							}
						}
						else
						{
							if (!string.IsNullOrWhiteSpace(accountStatementModel.v_WayBillModels[i].Number))
							{
								InsideNO = accountStatementModel.v_WayBillModels[i].Number;
							}
						}
						row["InsideNO"] = InsideNO;
						row["ExternalNO"] = accountStatementModel.v_WayBillModels[i].ExternalNO;
						row["Marks"] = accountStatementModel.v_WayBillModels[i].Marks;
						row["PortName"] = accountStatementModel.v_WayBillModels[i].PortName;
						row["Channel"] = accountStatementModel.v_WayBillModels[i].ShippingChannelName;
						row["QTY"] = accountStatementModel.v_WayBillModels[i].QTY;
						row["Weight"] = accountStatementModel.v_WayBillModels[i].Weight;
						row["Volume"] = accountStatementModel.v_WayBillModels[i].ChargeVolume;
						row["CurrencyName"] = accountStatementModel.v_WayBillModels[i].CurrencyName;
						row["UnitPrice"] = accountStatementModel.v_WayBillModels[i].UnitPrice;
						// A missing charge leaves its cell empty.
						row["Freight"] = (object)accountStatementModel.v_WayBillModels[i].Freight ?? DBNull.Value;
						row["Tax"] = (object)accountStatementModel.v_WayBillModels[i].Tax ?? DBNull.Value;
						row["PayCharge"] = (object)accountStatementModel.v_WayBillModels[i].PayCharge ?? DBNull.Value;
						row["OtherTotalCost"] = OtherTotalCost;

						// A null Freight, Tax or PayCharge counts as 0, as the fees summed
						// into OtherTotalCost do through Convert.ToDecimal.
						decimal Freight = accountStatementModel.v_WayBillModels[i].Freight ?? 0;
						decimal Tax = accountStatementModel.v_WayBillModels[i].Tax ?? 0;
						decimal PayCharge = accountStatementModel.v_WayBillModels[i].PayCharge ?? 0;
						decimal TotalAmount = Freight + Tax + PayCharge + OtherTotalCost;

						row["TotalAmount"] = TotalAmount;
						// The footer total adds up the TotalAmount worked out for the row above,
						// so the footer matches the column sum.
						TotalCost += TotalAmount;
						// Both remark fields are joined with two spaces, even when one of them is
						// empty.
						row["Remarks"] = accountStatementModel.v_WayBillModels[i].Remarks + "  " + accountStatementModel.v_WayBillModels[i].BillRemarks;
						row["LatestTrack"] = accountStatementModel.v_WayBillModels[i].LatestTrack;

						dt_source.Rows.Add(row);
					}
				}

				//实体字段与模板列标题顺序不一致时，ImportDataTable模式下需要用标题匹配。
				//如果没有行标题，请指定为false
				worksheet.Cells.ImportDataTable(dt_source, false, "A7");

				// Data starts at zero-based row 6 (A7), so row 6 + Count is the first row below
				// the imported data. With 3 waybills the currency lands in O10 and the total in
				// P10, under the TotalAmount column. The first waybill's CurrencyNumber stands for
				// the whole statement.
				int patternInt = 0;
				worksheet.Cells[6 + patternInt + accountStatementModel.v_WayBillModels.Count, 14].PutValue(accountStatementModel.v_WayBillModels[0].CurrencyNumber);
				worksheet.Cells[6 + patternInt + accountStatementModel.v_WayBillModels.Count, 15].PutValue(TotalCost);

				//文件保存
				string fileName = Path.GetFileName(ExportPath);
				// The saved name swaps the extension for .xlsx, so "out.xls" becomes "out.xlsx";
				// ExportPath needs an extension, because an empty extName makes string.Replace
				// throw.
				string extName = Path.GetExtension(ExportPath);
				string newFilePath = ExportPath.Replace(extName, ".xlsx");

				workbook.Save(newFilePath);

			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// 导出应付账单
		/// </summary>
		/// <param name="userSession"></param>
		/// <param name="TemplatePath">模板路径</param>
		/// <param name="ExportPath">导出路径</param>
		/// <returns></returns>
		public static void ExportAccountStatement_WQ(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel, List<V_WayBillModel_WQ> WaybillList, List<BankAccountModel> BankAccountList)
		{
			try
			{
				Aspose.Cells.Workbook workbook = new Aspose.Cells.Workbook(TemplatePath);

				Aspose.Cells.Worksheet worksheet = workbook.Worksheets[0];

				
				int j = 0;
				// B4 receives today's month and day in the given format.
				worksheet.Cells["B4"].PutValue(DateTime.Now.ToString("MM月dd日"));

				DataTable dt_source = new DataTable();
				// Imported at B8, so No fills column B, Number column E, PCS column G, Amount
				// column N and OtherAmount column P; the totals and merges below use these
				// columns.
				dt_source.Columns.Add("No", typeof(string));
				dt_source.Columns.Add("Customer", typeof(string));
				dt_source.Columns.Add("DeliverDate", typeof(string));
				dt_source.Columns.Add("Number", typeof(string));
				dt_source.Columns.Add("GoodsName", typeof(string));
				dt_source.Columns.Add("PCS", typeof(decimal));
				dt_source.Columns.Add("Weight", typeof(decimal));
				dt_source.Columns.Add("Length", typeof(decimal));
				dt_source.Columns.Add("Width", typeof(decimal));
				dt_source.Columns.Add("Height", typeof(decimal));
				dt_source.Columns.Add("Volume", typeof(decimal));
				dt_source.Columns.Add("UnitPrice", typeof(decimal));
				dt_source.Columns.Add("Amount", typeof(decimal));
				dt_source.Columns.Add("InsideNo", typeof(string));
				dt_source.Columns.Add("OtherAmount", typeof(decimal));

				// index starts at 1 and grows once per row, so after n rows it equals n + 1; the
				// footer, bank and picture rows are derived from it.
				int index = 1;
				decimal TotalAmount = 0;
				decimal TotalVolume = 0;
				decimal TotalQTY = 0;
				if (WaybillList.Count > 0)
				{
					for (int i = 0; i < WaybillList.Count; i++)
					{
						DataRow row = dt_source.NewRow();
						var item = WaybillList[i];

						//当为合箱托数=1时 数量=体积 单价=计费重
						//jira 2389合箱操作优化
						var count= WaybillList.Count(w=>w.WaybillNumber== item.WaybillNumber);
						if (count==1)
						{
							item.Volume=StringHelper.ToDecimall(item.ChargeVolume);
						}

						row["No"] = index++;
						row["Customer"] = item.CustomerNumber;
						row["DeliverDate"] = item.DeliveryDate;
						row["Number"] = item.WaybillNumber;
						row["GoodsName"] = item.GoodsName;
						row["PCS"] = item.QTY;
						row["Weight"] = item.Weight ?? 0;
						row["Length"] = item.Length ?? 0;
						row["Width"] = item.Width ?? 0;
						row["Height"] = item.Height ?? 0;
						row["Volume"] = item.Volume ?? 0;;
						row["UnitPrice"] = item.UnitPrice;
						row["Amount"] = item.Volume*Convert.ToDecimal(item.UnitPrice);
						row["InsideNo"] = item.InsideNO;
						row["OtherAmount"] = StringHelper.ToDecimall(item.OtherTotalCost);

						// Volume times price is null when Volume is null; the pattern match turns
						// that into 0, so such a row adds nothing to the total.
						TotalAmount+= item.Volume * Convert.ToDecimal(item.UnitPrice) is decimal itemAmount ? itemAmount : 0;
						TotalQTY += item.QTY ?? 0;

						dt_source.Rows.Add(row);
					}
				}

				var CNY_Amount = Math.Round(TotalAmount, 2);
				var ExchangeRate= Math.Round(WaybillList[0].ExchangeRate ?? 1, 2);
				var USD_Amount = Math.Round(CNY_Amount / ExchangeRate, 2); 

				//实体字段与模板列标题顺序不一致时，ImportDataTable模式下需要用标题匹配。
				//如果没有行标题，请指定为false
				worksheet.Cells.ImportDataTable(dt_source, false, "B8");

				// With n rows, data fills sheet rows 8 to n + 7. The quantity total goes to
				// G(n+8), right below the data, and the amount total goes to N(n+9), one row
				// lower. For n = 3, index is 4, which gives G11 and N12.
				worksheet.Cells["N" + (index + 8)].PutValue(TotalAmount);
				worksheet.Cells["G" + (index + 7)].PutValue(TotalQTY);

				// Bank rows start at zero-based index + 9, sheet row n + 10 (row 14 for 3
				// waybills), with the name in column C and the description in column D, one
				// account per row.
				int bankRow = index+9;
				foreach (var item in BankAccountList)
				{
					worksheet.Cells[bankRow,2].PutValue(item.BankName);
					worksheet.Cells[bankRow, 3].PutValue(item.BankDescribe);
					bankRow++;
				}

				// Zero-based row 7 is sheet row 8, where the data starts; column 4 (E) holds the
				// waybill number used to group runs of rows.
				int startRow=7;
				int numberCol= 4;

				int count3 = dt_source.Rows.Count;

				// OtherAmount (column P) is merged over each run of equal waybill numbers, then
				// the waybill number column itself is merged the same way.
				mergeSheetRow(worksheet, startRow, 15, numberCol, count3);
				mergeSheetRow(worksheet, startRow, numberCol, numberCol, count3);

				int startCol = 5;
				// Pictures start on the row of the first bank account, in column F, so each image
				// sits beside its account's text.
				int startrow1 = index + 9;//插入图片开始时，开始行

				string rootPath = @"C:\UploadFile\ELROREL\BankImg\";
				foreach (var item in BankAccountList)
				{
					// Skipped accounts still advance startrow1, which keeps later images aligned
					// with their own bank rows.
					if (string.IsNullOrEmpty(item.BankImage))
					{
						startrow1++;
						continue;
					}
					string sourceImg = Path.Combine(rootPath, item.BankImage);
					if (!File.Exists(sourceImg))
					{
						startrow1++;
						continue;
					}
					// A failed insert is only logged and the export goes on; the row still
					// advances after the catch.
					try
					{
						int index1 = worksheet.Pictures.Add(startrow1, startCol, sourceImg);//startrow1起始行、startCol起始列、图片源
						Aspose.Cells.Drawing.Picture pic = worksheet.Pictures[index1];
						pic.Placement = Aspose.Cells.Drawing.PlacementType.Move;//设置图片随单元格移动，不随行列大小而改变。
						pic.LeftCM = 0.2;
						pic.TopCM = 0.2;
						pic.BorderLineColor = System.Drawing.Color.White;//设置图片边颜色
						int picH = 100;// 定义 希望调节后图片的高度
						int picH1 = pic.OriginalWidth;// 获得图片实际的 宽度
						int picH2 = pic.OriginalHeight;// 获得图片实际的 高度

						// Height is fixed at 100 and the width is scaled to keep the aspect ratio,
						// so a 400 by 200 original becomes 200 by 100.
						pic.Height = picH;                          //修改图片的高度
						pic.Width = (int)((double)(picH1 * picH) / picH2);    //修改图片的 宽度
					}
					catch (Exception ex)
					{
						logger.Info($"银行图片插入失败：{StringUtils.JsonToString(ex)}");

					}
					
					startrow1++;
				}

				string fileName = Path.GetFileName(ExportPath);
				string extName = Path.GetExtension(ExportPath);
				string newFilePath = ExportPath.Replace(extName, ".xlsx");
				workbook.Save(newFilePath);

			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// 导出应付账单
		/// </summary>
		/// <param name="userSession"></param>
		/// <param name="TemplatePath">模板路径</param>
		/// <param name="ExportPath">导出路径</param>
		/// <returns></returns>
		public static void ExportAccountStatement_TALNEFEN(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel, List<V_WayBillModel_WQ> WaybillList, List<BankAccountModel> BankAccountList)
		{
			try
			{
				Aspose.Cells.Workbook workbook = new Aspose.Cells.Workbook(TemplatePath);
				Aspose.Cells.Worksheet worksheet = workbook.Worksheets[0];

				int j = 0;

				// B6 takes the first waybill's CustomerName, so WaybillList must hold at least one
				// item.
				worksheet.Cells["B6"].PutValue(WaybillList[0].CustomerName);

				DataTable dt_source = new DataTable();
				// Imported at A8, so Number lands in A, Amount (from Freight) in K, CurrencyNumber
				// in L and StorageDate in N.
				dt_source.Columns.Add("Number", typeof(string));
				dt_source.Columns.Add("TrackNo", typeof(string));
				dt_source.Columns.Add("Marks", typeof(string));
				dt_source.Columns.Add("InsideNo", typeof(string));
				dt_source.Columns.Add("GoodsName", typeof(string));
				dt_source.Columns.Add("ExpenseTypeName", typeof(string));
				dt_source.Columns.Add("PortName", typeof(string));
				dt_source.Columns.Add("UnitPrice", typeof(decimal));
				dt_source.Columns.Add("ChargeVolume", typeof(decimal));
				dt_source.Columns.Add("QTY", typeof(long));
				dt_source.Columns.Add("Amount", typeof(decimal));
				dt_source.Columns.Add("CurrencyNumber", typeof(string));
				dt_source.Columns.Add("WriteOffStatus", typeof(string));
				dt_source.Columns.Add("StorageDate", typeof(string));

				int index = 1;
				decimal TotalAmount = 0;
				string CurrencyNumber = "";
				if (WaybillList.Count > 0)
				{
					for (int i = 0; i < WaybillList.Count; i++)
					{
						index++;
						DataRow row = dt_source.NewRow();
						var item = WaybillList[i];
						row["Number"] = item.WaybillNumber;
						row["TrackNo"] = item.TrackNo;
						row["Marks"] = item.Marks;
						row["InsideNo"] = item.InsideNO;
						row["GoodsName"] = item.GoodsName;
						row["ExpenseTypeName"] = item.ExpenseTypeName;
						row["PortName"] = item.PortName;
						row["UnitPrice"] = item.UnitPrice;
						row["ChargeVolume"] = item.ChargeVolume;
						row["QTY"] = item.QTY;
						row["Amount"] = item.Freight;
						row["CurrencyNumber"] = item.CurrencyNumber;
						row["WriteOffStatus"] = item.WriteOffStatus;
						row["StorageDate"] = item.StorageDate;

						// A null Freight adds 0 to the total, and the first row's currency stands
						// for all rows.
						TotalAmount += item.Freight ?? 0;
						if (i == 0)
						{
							CurrencyNumber = item.CurrencyNumber;
						}

						dt_source.Rows.Add(row);
					}
				}

				var CNY_Amount = Math.Round(TotalAmount, 2);
				var ExchangeRate = Math.Round(WaybillList[0].ExchangeRate ?? 1, 2);
				var USD_Amount = Math.Round(CNY_Amount / ExchangeRate, 2);

				// Only accounts with a non-blank BankDescribe produce text; each is trimmed and
				// prefixed with a fixed label and a line break.
				if (BankAccountList!=null&&BankAccountList.Count>0)
				{
					var bankAccountTexts = BankAccountList.Where(e => !string.IsNullOrWhiteSpace(e.BankDescribe)).Select(e => { return "公司账户信息：\n " + e.BankDescribe.Trim(); }).ToList();

					// Texts go down column A from zero-based row 11 (sheet row 12). From the
					// second text on, row 11 is first copied to the target row to take the
					// template row's formatting, then overwritten, so three texts fill rows 12 to
					// 14.
					int _BankAccountStartRowIndex = 11;
					for (int i = 0; i < bankAccountTexts.Count; i++)
					{
						int rowIndex = _BankAccountStartRowIndex + i;

						if(i>0)
						{
							worksheet.Cells.CopyRow(worksheet.Cells, _BankAccountStartRowIndex, rowIndex);
						}

						worksheet.Cells[rowIndex, 0].PutValue(bankAccountTexts[i]);
					}
				}
				
				//实体字段与模板列标题顺序不一致时，ImportDataTable模式下需要用标题匹配。
				//如果没有行标题，请指定为false
				worksheet.Cells["J8"].PutValue(TotalAmount.ToString("0.##"));
				// The total is written to J8 as text in the "0.##" format, so 12.50 shows as
				// "12.5" and 12 as "12", beside the first row's currency in K8.
				worksheet.Cells["K8"].PutValue(CurrencyNumber);
				worksheet.Cells.ImportDataTable(dt_source, false, "A8");

				string fileName = Path.GetFileName(ExportPath);
				string extName = Path.GetExtension(ExportPath);
				string newFilePath = ExportPath.Replace(extName, ".xlsx");
				workbook.Save(newFilePath);//保存Excel文件  

			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Scans row by row, left to right, up to MaxDataRow and MaxDataColumn, and returns the
		/// trimmed text of the first cell containing keyword (case-sensitive). A null sheet, a
		/// blank keyword or no match gives an empty string.
		/// </summary>
		private static string GetFirstCellText(Aspose.Cells.Worksheet worksheet, string keyword)
		{
			if (worksheet == null || string.IsNullOrWhiteSpace(keyword))
			{
				return string.Empty;
			}

			for (var rowIndex = 0; rowIndex <= worksheet.Cells.MaxDataRow; rowIndex++)
			{
				for (var columnIndex = 0; columnIndex <= worksheet.Cells.MaxDataColumn; columnIndex++)
				{
					var cellText = worksheet.Cells[rowIndex, columnIndex].StringValue;
					if (!string.IsNullOrWhiteSpace(cellText) && cellText.Contains(keyword))
					{
						return cellText.Trim();
					}
				}
			}

			return string.Empty;
		}

		private static List<string> GetColumnTextList(Aspose.Cells.Worksheet worksheet, int columnIndex, int startRowIndex, int endRowIndex)
		{
			// Collects the trimmed, non-blank texts of one column from startRowIndex to
			// endRowIndex inclusive, in row order; a start after the end or a null sheet yields an
			// empty list.
			var result = new List<string>();
			if (worksheet == null)
			{
				return result;
			}

			for (var rowIndex = startRowIndex; rowIndex <= endRowIndex; rowIndex++)
			{
				var cellText = worksheet.Cells[rowIndex, columnIndex].StringValue;
				if (!string.IsNullOrWhiteSpace(cellText))
				{
					result.Add(cellText.Trim());
				}
			}

			return result;
		}

		private static List<string> NormalizeBankTextList(List<string> bankTextList)
		{
			// Splits each text on \r\n, \r or \n into trimmed, non-blank lines and keeps their
			// order; null or empty input gives an empty list.
			var normalized = new List<string>();
			if (bankTextList == null || bankTextList.Count == 0)
			{
				return normalized;
			}

			foreach (var rawText in bankTextList)
			{
				if (string.IsNullOrWhiteSpace(rawText))
				{
					continue;
				}

				var lines = rawText
					.Replace("\r\n", "\n")
					.Replace("\r", "\n")
					.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

				foreach (var line in lines)
				{
					var text = line.Trim();
					if (!string.IsNullOrWhiteSpace(text))
					{
						normalized.Add(text);
					}
				}
			}

			// A single resulting line is cut at two fixed marker strings into three parts when the
			// first marker comes after the start and the second after the first. For "A M1 B M2 C"
			// the parts are "A", "M1 B" and "M2 C"; otherwise the line is returned as it is.
			if (normalized.Count == 1)
			{
				var merged = normalized[0];
				var flagIndex = merged.IndexOf("开户行", StringComparison.Ordinal);
				var nameIndex = merged.IndexOf("开户姓名", StringComparison.Ordinal);
				if (flagIndex > 0 && nameIndex > flagIndex)
				{
					normalized.Clear();
					normalized.Add(merged.Substring(0, flagIndex).Trim());
					normalized.Add(merged.Substring(flagIndex, nameIndex - flagIndex).Trim());
					normalized.Add(merged.Substring(nameIndex).Trim());
				}
			}

			return normalized;
		}

		/// <summary>
		/// 合并
		/// </summary>
		/// <param name="oWorksheet"></param>
		/// <param name="startRow">从第几行开始合并</param>
		/// <param name="numberCol">需要合并的列</param>
		/// <param name="groupCol">订单编号列（合并相同的值）</param>
		public static void mergeSheetRow(Aspose.Cells.Worksheet oWorksheet, int startRow, int numberCol, int groupCol, int rowCount)
		{
			// Walks rows startRow to startRow + rowCount - 1 and compares each groupCol text with
			// the current run's value, merging numberCol over every run longer than one row. Only
			// adjacent equal values form a run: for values A, A, B, C from row 7, rows 7 and 8
			// merge and B and C stay single. A rowCount of 0 or 1 merges nothing.
			int temp = startRow;
			var cellValue = oWorksheet.Cells[startRow, groupCol].StringValue;
			for (int i = startRow + 1; i < (startRow + rowCount); i++)
			{
				var curValue = oWorksheet.Cells[i, groupCol].StringValue;
				if (curValue != cellValue)
				{
					int j = i - temp;
					if (j > 1)
					{
						oWorksheet.Cells.Merge(temp, numberCol, j, 1);
					}

					temp = i;
					cellValue = curValue;
				}
			}

			// The loop merges only when the value changes, so the last run is closed here;
			// remainder counts its rows.
			int remainder = startRow + rowCount - temp;
			if (remainder > 1)
			{
				oWorksheet.Cells.Merge(temp, numberCol, remainder, 1);
			}
		}
	}
}
