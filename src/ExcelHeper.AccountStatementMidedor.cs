/*
 * Fills an Excel account statement from a template. It writes header cells from the first waybill
 * and the current time, then builds a DataTable with one row per receivable charge of each
 * waybill. The table is imported at B12, the grand total is written below it, and the workbook is
 * saved as .xlsx. Receivables are dynamic objects matched to waybills by Id, and each matched one
 * gets its TotalAmount set here.
 */
using Aspose.Cells;
using Aspose.Cells.Rendering;
using MIROVIA.Services.LY.Model;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL
{
	public partial class ExcelHeper
	{
		public static void ExportAccountStatement_Midedor(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel, List<object> lstAllReceivable)
		{
			try
			{
				Workbook workbook = new Workbook(TemplatePath);
				Worksheet worksheet = workbook.Worksheets[0];
				if (string.IsNullOrWhiteSpace(accountStatementModel.CompanyName))
				{
					// This needs at least one waybill, as do the header and total cells, because
					// index 0 is read directly.
					accountStatementModel.CompanyName = accountStatementModel.v_WayBillModels[0].CustomerName;
				}
				int num = 0;
				// Cell indexes are zero-based, so row 7, column 1 is B8, and row 7, column 12 is
				// M8.
				worksheet.Cells[7, 1].PutValue("TO : " + accountStatementModel.v_WayBillModels[0].CustomerName);
				worksheet.Cells[7, 12].PutValue("INV" + DateTime.Now.ToString("yyMMdd-HHmm"));
				worksheet.Cells[8, 12].PutValue(DateTime.Now.ToString("yyyy/MM/dd"));
				// The column order must match the template's layout from column B onward, because
				// the table is imported by position without a header row.
				DataTable dataTable = new DataTable();
				dataTable.Columns.Add("LoadingDate", typeof(string));
				dataTable.Columns.Add("InsideNO", typeof(string));
				dataTable.Columns.Add("Marks", typeof(string));
				dataTable.Columns.Add("GoodsName", typeof(string));
				dataTable.Columns.Add("QTY", typeof(string));
				dataTable.Columns.Add("Volume", typeof(decimal));
				dataTable.Columns.Add("Weight", typeof(decimal));
				dataTable.Columns.Add("GoodValues", typeof(string));
				dataTable.Columns.Add("CurrencyNumber", typeof(string));
				dataTable.Columns.Add("UnitPrice", typeof(decimal));
				dataTable.Columns.Add("typeName", typeof(string));
				dataTable.Columns.Add("Freight", typeof(decimal));
				dataTable.Columns.Add("TotalAmount", typeof(string));
				dataTable.Columns.Add("Remarks", typeof(string));
				decimal num2 = default(decimal);
				if (accountStatementModel.v_WayBillModels.Count > 0)
				{
					for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
					{
						DataRow dataRow = dataTable.NewRow();
						V_WayBillModel v_WayBillModel = accountStatementModel.v_WayBillModels[i];
						dataRow["LoadingDate"] = v_WayBillModel.LoadingDate;
						dataRow["InsideNO"] = v_WayBillModel.InsideNO;
						dataRow["Marks"] = v_WayBillModel.Marks;
						dataRow["GoodsName"] = v_WayBillModel.GoodsName;
						dataRow["QTY"] = v_WayBillModel.QTY;
						// The column is decimal, so the formatted string is converted back to a
						// decimal when it is stored.
						dataRow["Volume"] = StringHelper.ToDecimal(v_WayBillModel.ChargeVolume).ToString(CommonDALHelper.GetDecimalDigitString());
						dataRow["Weight"] = StringHelper.ToDecimal(v_WayBillModel.WWeight);
						// For the shipping method named by this literal, VVolume goes in the
						// Volume column and the charged volume goes in the Weight column.
						if (v_WayBillModel.ShippingMethodName == "空运")
						{
							dataRow["Volume"] = StringHelper.ToDecimal(v_WayBillModel.VVolume);
							dataRow["Weight"] = StringHelper.ToDecimal(v_WayBillModel.ChargeVolume).ToString(CommonDALHelper.GetDecimalDigitString());
						}
						dataRow["GoodValues"] = v_WayBillModel.ActualDeclaredValue;
						// Charges are picked from the full receivable list by matching Id. A
						// waybill with no matching charges never has its row added, so it does not
						// appear on the statement.
						List<dynamic> list = lstAllReceivable.Where(delegate(dynamic e)
						{
							dynamic val = e.Id == v_WayBillModel.Id;
							return val;
						}).ToList();
						if (list != null && list.Count > 0)
						{
							for (int j = 0; j < list.Count; j++)
							{
								dynamic val = list[j];
								if (j == 0)
								{
									dataRow["CurrencyNumber"] = val.CurrencyNumber;
									dataRow["UnitPrice"] = val.UnitPrice;
									dataRow["typeName"] = val.FNAME;
									dataRow["Freight"] = val.Amount;
									// CalculateType 2 divides by the exchange rate, a zero rate
									// counting as 1; any other type multiplies. For an amount of 100
									// at rate 7, that gives 700.00, or 14.29 for type 2, rounded to
									// two places.
									if ((bool)(val.CalculateType != 2))
									{
										val.TotalAmount = Math.Round(val.Amount * val.ExchangeRate, 2);
									}
									else
									{
										val.TotalAmount = Math.Round(val.Amount / (val.ExchangeRate == 0 ? 1 : val.ExchangeRate), 2);
									}
									dataRow["TotalAmount"] = val.TotalAmount;
									dataRow["Remarks"] = val.ReciveRemarks;
									num2 += (decimal)Convert.ToDecimal(val.TotalAmount);
									dataTable.Rows.Add(dataRow);
								}
								else
								{
									DataRow dataRow2 = dataTable.NewRow();
									// Extra charges copy the waybill columns from the first row,
									// so every charge row repeats the waybill details. Only the
									// charge columns differ.
									dataRow2.ItemArray = dataRow.ItemArray;
									dataRow2["CurrencyNumber"] = val.CurrencyNumber;
									dataRow2["typeName"] = val.FNAME;
									dataRow2["UnitPrice"] = val.UnitPrice;
									dataRow2["Freight"] = val.Amount;
									if ((bool)(val.CalculateType != 2))
									{
										val.TotalAmount = Math.Round(val.Amount * val.ExchangeRate, 2);
									}
									else
									{
										val.TotalAmount = Math.Round(val.Amount / (val.ExchangeRate == 0 ? 1 : val.ExchangeRate), 2);
									}
									dataRow2["TotalAmount"] = val.TotalAmount;
									dataRow2["Remarks"] = val.ReciveRemarks;
									dataTable.Rows.Add(dataRow2);
									num2 += (decimal)Convert.ToDecimal(val.TotalAmount);
								}
							}
						}
					}
				}
				// Because field names are not shown, the first data row lands exactly on B12 (row
				// index 11).
				worksheet.Cells.ImportDataTable(dataTable, false, "B12");
				num = 13;
				// The total goes in column N, at row index 14 plus the row count. With 3 rows, the
				// data fills indexes 11 to 13 and the total goes to index 17 (N18). The first
				// waybill's currency text is joined to the sum of every charge's TotalAmount.
				worksheet.Cells[14 + dataTable.Rows.Count, num].PutValue(accountStatementModel.v_WayBillModels[0].CurrencyNumber + num2.ToString());
				string extension = Path.GetExtension(ExportPath);
				// The caller's extension is swapped for .xlsx, and Save chooses the file format
				// from that extension.
				string text = ExportPath.Replace(extension, ".xlsx");
				workbook.Save(text);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	}
}
