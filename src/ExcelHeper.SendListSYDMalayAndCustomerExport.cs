/*
 * Fills Excel templates with Aspose.Cells and saves each result as an .xlsx file, returning the
 * saved path. The send-list export gives each container its own copy of the template's first
 * sheet. It names each sheet from the container's marks, writes header cells, waybill rows and
 * totals, then saves the whole workbook. The customer export writes one flat row per customer into
 * the first sheet. Both derive the output name from the export path, and any exception is rethrown
 * to the caller.
 */
using System;
using System.IO;
using Aspose.Cells;
using System.Data;
using System.Web;
using System.Collections.Generic;
using MIROVIA.Services.LY.Model;
using iTextSharp.text;
using iTextSharp.text.pdf;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {

        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");
        /// <summary>
        /// Builds one worksheet per container. Sheet names are settled in a first pass over all
        /// containers, and the sheets are filled in a second pass.
        /// </summary>
        public static String ExportSendList_SYD_Malay(UserSession userSession, string TemplatePath, string ExportPath, List<ContainerSendWayBillModel> containerSendWayBills)
        {
            string successFileName = "";
            try
            {
                string receiptNo = "";
                Aspose.Cells.Workbook exportBook = new Aspose.Cells.Workbook(TemplatePath);
                // Sheet 0 already exists, so Count - 1 copies are added, giving exactly one sheet
                // per container. With zero or one container no copy is made.
                for (int sheetIndex = 1; sheetIndex < containerSendWayBills.Count; sheetIndex++)
                {
                    int copySheetIndex = exportBook.Worksheets.AddCopy(0);
                }
                // Counts repeated sheet names so that later duplicates can get a numbered suffix.
                // overLapIndex[i] holds the occurrence number of container i's name, with the
                // first occurrence counted as 0.
                List<int> overLapIndex = new List<int>();
                Dictionary<string, int> overLapList = new Dictionary<string, int>();
                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    string tmpMark = RemoveSpecialCharacter(containerSendWayBills[i].Marks, "-");
                    tmpMark = CutSheetName(tmpMark, "");
                    // The key is the cleaned and cut name without a suffix, so two marks that only
                    // differ beyond the cut length still count as duplicates.
                    if (!overLapList.ContainsKey(tmpMark))
                    {
                        overLapList[tmpMark] = 0;
                        overLapIndex.Add(0);
                    }
                    else
                    {
                        overLapList[tmpMark]++;
                        overLapIndex.Add(overLapList[tmpMark]);
                    }
                }
                string filePath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                string path = String.Format(@"{0}\{1}", filePath, ExportFilePath.PeersPath);


                for (int containerIndex = 0; containerIndex < containerSendWayBills.Count; containerIndex++)
                {

                    Aspose.Cells.Worksheet worksheet = exportBook.Worksheets[containerIndex];


                    List<int> indexs = new List<int>();

                    string tmpMark = RemoveSpecialCharacter(containerSendWayBills[containerIndex].Marks, "-");
                    int overIndex = overLapIndex[containerIndex];
                    // Example: three containers whose marks clean to "ABC" get the suffixes "",
                    // "（1）" and "（2）", so their sheet names stay distinct. The suffix uses
                    // full-width parentheses.
                    string sheetSuffix = overIndex == 0 ? "" : $"（{overIndex}）";
                    worksheet.Name = CutSheetName(tmpMark, sheetSuffix);

                    // These cells sit at fixed positions in the template, so moving them in the
                    // template means changing these addresses.
                    worksheet.Cells["F2"].Value = containerSendWayBills[containerIndex].Marks;
                    worksheet.Cells["A4"].Value = containerSendWayBills[containerIndex].InsideNO;

                    worksheet.Cells["D7"].Value = containerSendWayBills[containerIndex].Marks;
                    worksheet.Cells["D8"].Value = containerSendWayBills[containerIndex].ShipToContact;
                    worksheet.Cells["D9"].Value = containerSendWayBills[containerIndex].ShipAddress;
                    worksheet.Cells["D13"].Value = containerSendWayBills[containerIndex].ShipToTel;
                    worksheet.Cells["D16"].Value = containerSendWayBills[containerIndex].PsRemarks;


                    DataTable dataTable = new DataTable(); //建Datatable



                    // The seven columns map onto template columns B to H when imported at B20. The
                    // unused C, D, E and G columns only pad the layout, so Number lands in B, QTY
                    // in F and Weight in H.
                    dataTable.Columns.Add("Number", typeof(string));
                    dataTable.Columns.Add("C", typeof(string));
                    dataTable.Columns.Add("D", typeof(string));
                    dataTable.Columns.Add("E", typeof(string));
                    dataTable.Columns.Add("QTY", typeof(string));
                    dataTable.Columns.Add("G", typeof(string));
                    dataTable.Columns.Add("Weight", typeof(string));


                    int sumQty = 0;
                    decimal totalVol = 0.0M, totalWeight = 0.0M;
                    if (containerSendWayBills[containerIndex].WayBillCollection.Count > 0)
                    {
                        string tmpDeclarationCountries = "";
                        for (int i = 0; i < containerSendWayBills[containerIndex].WayBillCollection.Count; i++) //RowIndex
                        {
                            indexs.Add(i);
                            DataRow newRow = dataTable.NewRow();

                            newRow["Number"] = containerSendWayBills[containerIndex].WayBillCollection[i].Number;
                            newRow["QTY"] = containerSendWayBills[containerIndex].WayBillCollection[i].QTY;
                            newRow["Weight"] = containerSendWayBills[containerIndex].WayBillCollection[i].Weight;
                            // QTY and Weight must convert to numbers. A value Convert cannot parse
                            // throws and aborts the whole export.
                            sumQty += Convert.ToInt32(containerSendWayBills[containerIndex].WayBillCollection[i].QTY);
                            totalVol += Convert.ToDecimal(containerSendWayBills[containerIndex].WayBillCollection[i].Volume);
                            totalWeight += Convert.ToDecimal(containerSendWayBills[containerIndex].WayBillCollection[i].Weight);


                            dataTable.Rows.Add(newRow);
                        }
                    }
                    DataRow newLastRow = dataTable.NewRow();
                    int rows = containerSendWayBills[containerIndex].WayBillCollection.Count;


                    // The header row is not imported, so data starts at Excel row 20 with one row
                    // per waybill.
                    worksheet.Cells.ImportDataTable(dataTable, false, $"B20");

                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        worksheet.Cells.Merge(19 + i, 1, 1, 4);
                        worksheet.Cells.Merge(19 + i, 5, 1, 2);
                        worksheet.Cells.Merge(19 + i, 7, 1, 2);
                    }

                    // Removes the zero-based row 19 + rows, which is the Excel row directly below
                    // the data. The template's next row then moves up into that position. Example:
                    // with 3 waybills the data fills rows 20 to 22, row 23 is deleted, and the
                    // totals below go into F23 and H23. With no waybills, row 20 is deleted and
                    // both totals are 0.
                    worksheet.Cells.DeleteRow(19 + rows);

                    worksheet.Cells[$"F{20 + rows}"].Value = sumQty;

                    worksheet.Cells[$"H{20 + rows}"].Value = totalWeight;

                }

                string fileName = Path.GetFileName(ExportPath);
                string fileExtension = Path.GetExtension(ExportPath);
                // Swaps the extension for .xlsx, so "out.xls" becomes "out.xlsx". The saved path
                // is what the method returns.
                successFileName = ExportPath.Replace(fileExtension, ".xlsx");//修改文件后缀名

                // Makes the saved workbook open on the first container's sheet.
                exportBook.Worksheets.ActiveSheetIndex = 0;//打开第一個工作表
                exportBook.Worksheets[0].IsSelected = true;
                // Keeps the template's pictures from being compressed on save.
                exportBook.Settings.AutoCompressPictures = false;
                exportBook.Save(successFileName);

            }
            catch (Exception ex)
            {

                // Failures propagate to the caller, and no file name is returned.
                throw ex;
            }
            return successFileName;
        }


        /// <summary>
        /// Writes customers into the template's first sheet from A2 down, so the template's own
        /// header row 1 stays. The DataTable's column headers are not imported.
        /// </summary>
        public static string CustomerExport(UserSession userSession, string TemplatePath, string ExportPath, List<V_CustomerModel> models)
        {
            string successFileName = "";
            try
            {
                Aspose.Cells.Workbook book = new Aspose.Cells.Workbook(TemplatePath);

                Aspose.Cells.Worksheet workSheet = book.Worksheets[0];

                DataTable dt = new DataTable();
                dt.Columns.Add("客户代码", typeof(string));
                dt.Columns.Add("客户名称", typeof(string));
                dt.Columns.Add("所属公司", typeof(string));
                dt.Columns.Add("销售员", typeof(string));
                dt.Columns.Add("结算币别", typeof(string));
                dt.Columns.Add("目的地", typeof(string));
                dt.Columns.Add("联系人", typeof(string));
                dt.Columns.Add("手机号码", typeof(string));
                dt.Columns.Add("邮箱", typeof(string));
                dt.Columns.Add("地址", typeof(string));
                dt.Columns.Add("公司名称", typeof(string));
                dt.Columns.Add("体积总价", typeof(string));
                dt.Columns.Add("体积单价", typeof(string));
                dt.Columns.Add("敏感体积单价", typeof(string));
                dt.Columns.Add("重量单价", typeof(string));

                // Each model becomes one row across columns A to O, in the order the columns were
                // added. Null text and null numbers become empty strings. An empty list saves the
                // template unchanged apart from the name.
                for (int i = 0; i < models.Count; i++)
                {
                    var item = models[i];
                    DataRow row = dt.NewRow();
                    row["客户代码"] = item.Number ?? "";
                    row["客户名称"] = item.Name ?? "";
                    row["所属公司"] = item.ShortCompanyName ?? "";
                    row["销售员"] = item.SaleerName ?? "";
                    row["结算币别"] = item.CurrencyName ?? "";
                    row["目的地"] = item.CountryName ?? "";
                    row["联系人"] = item.Consignees ?? "";
                    row["手机号码"] = item.Tel ?? "";
                    row["邮箱"] = item.Email ?? "";
                    row["地址"] = item.Address ?? "";
                    row["公司名称"] = item.CorporateName ?? "";
                    row["体积总价"] = item.TotalVolPrice?.ToString() ?? "";
                    row["体积单价"] = item.VolUnitPrice?.ToString() ?? "";
                    row["敏感体积单价"] = item.MgVolUnitPrice?.ToString() ?? "";
                    row["重量单价"] = item.WeightPrice?.ToString() ?? "";

                    dt.Rows.Add(row);
                }
                workSheet.Cells.ImportDataTable(dt, false, "A2");//将DataTable的数据导入到excel中


                string fileExtension = Path.GetExtension(ExportPath);
                // Same extension swap as the send-list export.
                successFileName = ExportPath.Replace(fileExtension, ".xlsx"); //修改文件后缀名


                book.Save(successFileName);
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return successFileName;
        }

        /// <summary>
        /// Indexed by value, so Units[n] gives the word for n from 1 to 19, and index 0 is empty so
        /// that zero adds no word.
        /// </summary>
        private static readonly string[] Units = new string[] { "", "ONE", "TWO", "THREE", "FOUR", "FIVE", "SIX", "SEVEN", "EIGHT", "NINE", "TEN", "ELEVEN", "TWELVE", "THIRTEEN", "FOURTEEN", "FIFTEEN", "SIXTEEN", "SEVENTEEN", "EIGHTEEN", "NINETEEN" };
        /// <summary>
        /// Indexed by tens digit, and slots 0 and 1 are empty because values below 20 come from
        /// Units. Example: 45 reads as Tens[4] "FORTY" followed by Units[5] "FIVE".
        /// </summary>
        private static readonly string[] Tens = new string[] { "", "", "TWENTY", "THIRTY", "FORTY", "FIFTY", "SIXTY", "SEVENTY", "EIGHTY", "NINETY" };
    }
}
