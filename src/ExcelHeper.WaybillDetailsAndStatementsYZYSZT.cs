/*
 * Fills Excel templates with Aspose.Cells to produce a waybill detail sheet and three kinds of
 * account statement. Each method loads the template, takes its first worksheet and builds a
 * DataTable whose column order matches the template's columns. It imports that table at a fixed
 * anchor cell with no header row, writes header and footer cells at positions offset by the
 * waybill count, and saves the workbook as .xlsx. The statement methods read header values from
 * the first waybill, so they need a non-empty waybill list. The methods share no state and can be
 * called independently.
 */
using Aspose.Cells;
using MIROVIA.Services.LY.Model;
using NPOI.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {

        /// <summary>
        /// 导出运单明细
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="xbWayBillDetails"></param>
        public static void ExportWaybillDetails(MIROVIA.Services.LY.Model.UserSession userSession, string TemplatePath, string ExportPath, List<xbWayBillDetailModel> xbWayBillDetails)
        {
            try
            {
                // Only the first worksheet is written; everything else in the template is kept as
                // loaded.
                Workbook WK = new Workbook(TemplatePath);
                Worksheet Sheet = WK.Worksheets[0];

                // ImportDataTable places columns by position, not by name, so these 14 columns
                // fill A to N in this order. Adding or reordering a column shifts every later
                // column and the 14-column red range below.
                var dt = new DataTable();
                dt.Columns.Add("NO", typeof(string));
                dt.Columns.Add("Number", typeof(string));
                dt.Columns.Add("ShipAddress", typeof(string));
                dt.Columns.Add("ShipToPostCode", typeof(string));
                dt.Columns.Add("COMPANYNAME", typeof(string));
                dt.Columns.Add("ShipToContact", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Weight", typeof(string));
                dt.Columns.Add("BAGNO", typeof(string));
                dt.Columns.Add("DESCRIPTION", typeof(string));
                dt.Columns.Add("DETAILPCS", typeof(string));
                dt.Columns.Add("ShipToTel", typeof(string));
                dt.Columns.Add("VALUEMYR", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));
                // Holds the zero-based sheet row indexes of the rows to paint red.
                List<long> markLine = new List<long>();
                if (xbWayBillDetails.Count > 0)
                {
                    // NO is i + 1, a one-based running number, so the first detail gets 1.
                    int _number = 1;
                    for (int i = 0; i < xbWayBillDetails.Count; i++)
                    {
                        var dr = dt.NewRow();
                        // Weight is converted to decimal and written with two decimals, e.g. 1.5
                        // becomes "1.50"; a value Convert.ToDecimal cannot parse throws and ends
                        // the export.
                        decimal _weight = Convert.ToDecimal(xbWayBillDetails[i].Weight);
                        dr["NO"] = i + _number;
                        dr["Number"] = xbWayBillDetails[i].TrackNo;
                        dr["ShipAddress"] = xbWayBillDetails[i].ShipAddress;
                        dr["ShipToPostCode"] = xbWayBillDetails[i].ShipToPostCode;
                        // COMPANYNAME, DETAILPCS, VALUEMYR and Remarks are written empty, and
                        // DESCRIPTION gets a fixed text, so these template columns carry no
                        // per-waybill data.
                        dr["COMPANYNAME"] = "";
                        dr["ShipToContact"] = xbWayBillDetails[i].ShipToContact;
                        dr["QTY"] = xbWayBillDetails[i].QTY;
                        dr["Weight"] = _weight.ToString("0.00");
                        // BAGNO is filled from Account.
                        dr["BAGNO"] = xbWayBillDetails[i].Account;
                        dr["DESCRIPTION"] = "配件";
                        dr["DETAILPCS"] = "";
                        dr["ShipToTel"] = xbWayBillDetails[i].ShipToTel;
                        dr["VALUEMYR"] = "";
                        dr["Remarks"] = "";
                        // A row is marked only when the waybill is not Paid and IsCabinet holds
                        // something other than blank or "0"; a paid waybill is never marked,
                        // whatever IsCabinet says.
                        if (xbWayBillDetails[i].PaymentStatus != PaymentStatus.Paid && !string.IsNullOrWhiteSpace(xbWayBillDetails[i].IsCabinet) && xbWayBillDetails[i].IsCabinet != "0")
                        {
                            // i + 5 is this detail's zero-based sheet row, because the import
                            // starts at A6 (row index 5) with no header row; e.g. i = 2 lands on
                            // row index 7, Excel row 8.
                            markLine.Add(i + 5);
                        }
                        dt.Rows.Add(dr);
                    }
                }

                // false means no header row is written, so the first detail goes straight into row
                // 6 under the template's own headings.
                Sheet.Cells.ImportDataTable(dt, false, "A6");

                //标记红色
                Aspose.Cells.Style keyStyle = null;
                // One new workbook style is created and shared by every marked row.
                int styleIndex = WK.Styles.Add();
                keyStyle = WK.Styles[styleIndex];
                keyStyle.ForegroundColor = Color.Red;//改变颜色
                keyStyle.Pattern = BackgroundType.Solid; //BackgroundType枚举表示一种样式，该值指定实体单元格底纹。
                Cells cells = Sheet.Cells;
                keyStyle.HorizontalAlignment = TextAlignmentType.Center;//文字居中
                keyStyle.VerticalAlignment = TextAlignmentType.Center;//文字居中
                                                                      //设置边框
                keyStyle.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                keyStyle.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                keyStyle.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                keyStyle.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                if (markLine != null && markLine.Count > 0)
                {
                    foreach (var index in markLine)
                    {
                        int _row = (int)index;
                        // The range is one row by 14 columns, A to N, matching the imported
                        // columns. StyleFlag All applies every property of keyStyle, so those
                        // cells take all their formatting from keyStyle instead of the template.
                        Range range = cells.CreateRange(_row, 0, 1, 14);
                        range.ApplyStyle(keyStyle, new StyleFlag { All = true });
                    }
                }

                string filename = Path.GetFileName(ExportPath);
                string exs = Path.GetExtension(ExportPath);
                // The export path's extension is swapped for .xlsx, e.g. out.xls becomes out.xlsx,
                // and Aspose picks the saved format from that extension.
                string newpath = ExportPath.Replace(exs, ".xlsx");
                WK.Save(newpath);


            }
            catch (Exception ex)
            {
                // Failures from loading, filling or saving reach the caller; the export file is
                // only written by Save at the end.
                throw ex;
            }
        }


        /// <summary>
        /// 导出账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="accountStatementModel"></param>
        public static void ExportAccountStatement_YZ(MIROVIA.Services.LY.Model.UserSession userSession, string TemplatePath, string ExportPath, MIROVIA.Services.LY.Model.AccountStatementModel accountStatementModel)
        {
            try
            {
                Workbook WK = new Workbook(TemplatePath);
                Worksheet Sheet = WK.Worksheets[0];
                // Customer number and name come from the first waybill, so the list must hold at
                // least one waybill; an empty list fails here before any cell is written.
                string CustomerNumber = accountStatementModel.v_WayBillModels[0].CustomerNumber;
                string CustomerName = accountStatementModel.v_WayBillModels[0].CustomerName;
                int index = 0;
                // Header values go to B4, D4 and I4 (zero-based row 3, columns 1, 3 and 8).
                Sheet.Cells[3, 1].PutValue(CustomerNumber);
                Sheet.Cells[3, 3].PutValue(CustomerName);
                Sheet.Cells[3, 8].PutValue(accountStatementModel.BegEndDate);
                var dt = new DataTable();
                dt.Columns.Add("CreateDate", typeof(string));
                dt.Columns.Add("WaybillNumber", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                // Weight, Volume, UnitPrice and the two amount columns are typed decimal, so they
                // import as numbers rather than text.
                dt.Columns.Add("Weight", typeof(decimal));
                dt.Columns.Add("Volume", typeof(decimal));
                dt.Columns.Add("UnitPrice", typeof(decimal));
                dt.Columns.Add("ShippingChannelName", typeof(string));
                dt.Columns.Add("PortName", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("OtherTotalCost", typeof(decimal));
                dt.Columns.Add("TotalAmount", typeof(decimal));
                // index becomes 1 here and later picks the footer column: index + 8 = 9, column J.
                index++;
                dt.Columns.Add("Remarks", typeof(string));
                decimal SumTotalMoney = 0;
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {

                        var dr = dt.NewRow();
                        // Other cost sums the seven extra charges and subtracts
                        // PreferentialAmount; e.g. extras 5, delivery 10, packing 2, all else 0
                        // and preferential 3 gives 14.
                        decimal _otherTotalCost = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ExtrasAmount)
                            + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].DeliveryCharge)
                            + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PackingCharge)
                            + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].SpecialOperationFee)
                            + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].CustomsClearanceFee)
                            + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].InsuranceCost)
                            + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].FumigationCost)
                            - Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PreferentialAmount);
                        // Keeps the text before the first space, dropping a time part; a
                        // CreateDate without a space is kept whole.
                        dr["CreateDate"] = accountStatementModel.v_WayBillModels[i].CreateDate.Split(' ')[0];
                        dr["WaybillNumber"] = accountStatementModel.v_WayBillModels[i].Number;
                        dr["QTY"] = accountStatementModel.v_WayBillModels[i].QTY;
                        dr["ShippingChannelName"] = accountStatementModel.v_WayBillModels[i].ShippingChannelName;
                        dr["PortName"] = accountStatementModel.v_WayBillModels[i].PortName;
                        dr["Weight"] = accountStatementModel.v_WayBillModels[i].Weight;
                        dr["Volume"] = accountStatementModel.v_WayBillModels[i].ChargeVolume;
                        dr["UnitPrice"] = accountStatementModel.v_WayBillModels[i].UnitPrice;
                        dr["GoodsName"] = accountStatementModel.v_WayBillModels[i].GoodsName;
                        dr["OtherTotalCost"] = _otherTotalCost;
                        // Freight, Tax and PayCharge are read with GetValueOrDefault, so a null
                        // one counts as zero.
                        decimal _freight = accountStatementModel.v_WayBillModels[i].Freight.GetValueOrDefault();
                        decimal _tax = accountStatementModel.v_WayBillModels[i].Tax.GetValueOrDefault();
                        decimal _payCharge = accountStatementModel.v_WayBillModels[i].PayCharge.GetValueOrDefault();
                        // Row total = freight + tax + pay charge + other cost; e.g. 100 + 6 + 0 +
                        // 14 = 120.
                        decimal _totalAmount = _freight + _tax + _payCharge + _otherTotalCost;
                        dr["TotalAmount"] = _totalAmount;
                        // Remarks and BillRemarks are joined by two spaces; a null part reads as
                        // empty, so a missing Remarks leaves leading spaces.
                        dr["Remarks"] = accountStatementModel.v_WayBillModels[i].Remarks + "  " + accountStatementModel.v_WayBillModels[i].BillRemarks;
                        // The footer sum adds the _totalAmount computed for the row.
                        SumTotalMoney = SumTotalMoney + _totalAmount;
                        dt.Rows.Add(dr);
                    }
                }

                // Data starts at A6 with no header row, so waybill i lands on zero-based row 5 +
                // i.
                Sheet.Cells.ImportDataTable(dt, false, "A6");
                int insertRow = 0;
                // The sum goes in column J, three rows below the last data row: with 3 waybills
                // the data fills rows 6 to 8, and the total lands in J11 (row index 10).
                Sheet.Cells[7 + insertRow + accountStatementModel.v_WayBillModels.Count, index + 8].PutValue(SumTotalMoney);

                string filename = Path.GetFileName(ExportPath);
                string exs = Path.GetExtension(ExportPath);
                string newpath = ExportPath.Replace(exs, ".xlsx");
                WK.Save(newpath);


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }




        /// <summary>
        /// 导出账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="accountStatementModel"></param>
        public static void ExportAccountStatement_YS(MIROVIA.Services.LY.Model.UserSession userSession, string TemplatePath, string ExportPath, MIROVIA.Services.LY.Model.AccountStatementModel accountStatementModel)
        {
            try
            {
                Workbook WK = new Workbook(TemplatePath);
                Worksheet Sheet = WK.Worksheets[0];
                // A blank CompanyName is filled from the first waybill's CustomerName, which
                // changes the caller's model object; like the header lines, this needs at least
                // one waybill.
                if (string.IsNullOrWhiteSpace(accountStatementModel.CompanyName))
                {
                    accountStatementModel.CompanyName = accountStatementModel.v_WayBillModels[0].CustomerName;
                }

                int index = 0;
                // Header cells sit in B8 and in L8 and L9 (zero-based rows 7 and 8).
                Sheet.Cells[7, 1].PutValue("TO : " + accountStatementModel.v_WayBillModels[0].Consignees);
                // The invoice number is built from the current time down to the minute, so two
                // exports in the same minute get the same number.
                Sheet.Cells[7, 11].PutValue("Inv.No. :     : ZTINV" + DateTime.Now.ToString("yyMMdd-HHmm"));
                Sheet.Cells[8, 11].PutValue("Date:            " + DateTime.Now.ToString("yyyy/MM/dd"));
                // The 19 columns import from B in this order, and the template's columns must line
                // up with it.
                var dt = new DataTable();
                dt.Columns.Add("LoadingDate", typeof(string));
                dt.Columns.Add("InsideNO", typeof(string));
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Volume", typeof(decimal));
                dt.Columns.Add("Weight", typeof(decimal));
                dt.Columns.Add("CurrencyNumber", typeof(string));
                dt.Columns.Add("UnitPrice", typeof(decimal));
                dt.Columns.Add("Freight", typeof(decimal));
                dt.Columns.Add("InsuranceCost", typeof(decimal));
                dt.Columns.Add("CustomsClearanceFee", typeof(decimal));
                dt.Columns.Add("SpecialOperationFee", typeof(decimal));
                dt.Columns.Add("PackingCharge", typeof(decimal));
                dt.Columns.Add("PackingCharge1", typeof(decimal));
                dt.Columns.Add("PayCharge", typeof(decimal));
                dt.Columns.Add("OtherTotalCost", typeof(decimal));
                dt.Columns.Add("TotalAmount", typeof(string));
                dt.Columns.Add("Remarks", typeof(string));

                decimal SumTotalMoney = 0;
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {

                        var dr = dt.NewRow();
                        var one = accountStatementModel.v_WayBillModels[i];
                        dr["LoadingDate"] = one.LoadingDate;
                        dr["InsideNO"] = one.InsideNO;
                        dr["Marks"] = one.Marks;
                        dr["GoodsName"] = one.GoodsName;
                        dr["QTY"] = one.QTY;
                        dr["Volume"] = one.ChargeVolume;
                        dr["Weight"] = one.WWeight;
                        dr["CurrencyNumber"] = one.CurrencyNumber;
                        dr["UnitPrice"] = one.UnitPrice;
                        dr["Freight"] = one.Freight;
                        dr["InsuranceCost"] = one.InsuranceCost;
                        dr["CustomsClearanceFee"] = one.CustomsClearanceFee;
                        dr["SpecialOperationFee"] = one.SpecialOperationFee;
                        dr["PackingCharge"] = one.PackingCharge;
                        dr["PackingCharge1"] = one.PackingCharge;
                        dr["PayCharge"] = one.PayCharge;
                        dr["OtherTotalCost"] = one.OtherTotalCost;
                        dr["TotalAmount"] = one.TotalAmount;
                        dr["Remarks"] = one.Remarks;

                        // The footer adds each waybill's TotalAmount as given, not a sum of the
                        // charge columns.
                        SumTotalMoney += Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].TotalAmount);
                        dt.Rows.Add(dr);
                    }
                }

                // The import starts at B12 (row index 11) with no header row.
                Sheet.Cells.ImportDataTable(dt, false, "B12");
                // The footer goes in column P (index 15), three rows below the last data row: with
                // 2 waybills the data fills rows 12 to 13 and the footer lands in P16. It holds
                // the first waybill's SysmBOL followed by the sum, so the cell is text, not a
                // number.
                Sheet.Cells[13 + accountStatementModel.v_WayBillModels.Count, 15]
                    .PutValue(accountStatementModel.v_WayBillModels[0].SysmBOL + SumTotalMoney.ToString());
                int insertRow = 0;

                string filename = Path.GetFileName(ExportPath);
                string exs = Path.GetExtension(ExportPath);
                string newpath = ExportPath.Replace(exs, ".xlsx");
                WK.Save(newpath);


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// 导出账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="accountStatementModel"></param>
        public static void ExportAccountStatement_ZT(MIROVIA.Services.LY.Model.UserSession userSession, 
            string TemplatePath, string ExportPath, MIROVIA.Services.LY.Model.AccountStatementModel accountStatementModel, List<BankAccountModel> bankModels, bool isContainer=false, bool useWelmeBexTotalFormula = false)
        {
            try
            {
                    // For one LoginCompany, a first-waybill currency other than RMB or CNY
                    // switches to the _NoPic variant of its template; Replace only acts when
                    // TemplatePath holds that exact file name.
                    if (userSession.LoginCompany == "骐盛" && (accountStatementModel.v_WayBillModels[0].CurrencyNumber != "RMB" && accountStatementModel.v_WayBillModels[0].CurrencyNumber != "CNY"))
                    {
                        TemplatePath = TemplatePath.Replace("AccountStatementTemplate_QS.xlsx", "AccountStatementTemplate_QS_NoPic.xlsx");
                    }
                
                if (userSession.LoginCompany == "顺意达")
                {
                    // For another LoginCompany, the first waybill's PortName picks between two
                    // templates: one for 泰国 and one for any other port.
                    switch (accountStatementModel.v_WayBillModels[0].PortName)
                    {
                        case "泰国":
                            TemplatePath = TemplatePath.Replace("AccountStatementTemplate.xlsx", "顺意达对账单(泰国).xlsx");
                            break;
                        default:
                            TemplatePath = TemplatePath.Replace("AccountStatementTemplate.xlsx", "顺意达对账单(马来).xlsx");
                            break;
                    }
                }
                
                // The template is opened only after the path adjustments above, so those choices
                // decide which layout the fixed cell positions below refer to.
                Workbook WK = new Workbook(TemplatePath);
                Worksheet Sheet = WK.Worksheets[0];
                if (string.IsNullOrWhiteSpace(accountStatementModel.CompanyName))
                {
                    accountStatementModel.CompanyName = accountStatementModel.v_WayBillModels[0].CustomerName;
                }

                int index = 0;
                // The header uses the first waybill's CustomerName, so at least one waybill is
                // required.
                Sheet.Cells[7, 1].PutValue("TO : " + accountStatementModel.v_WayBillModels[0].CustomerName);
                // One LoginCompany puts a differently prefixed invoice number in N8, and all
                // others put it in T8 (row 7, column 19); the date always goes to T9.
                if (userSession.LoginCompany == "顺意达")
                {
                    Sheet.Cells["N8"].PutValue("SYDINV" + DateTime.Now.ToString("yyMMdd-HHmm"));
                }
                else {
                    Sheet.Cells[7, 19].PutValue("ZTINV" + DateTime.Now.ToString("yyMMdd-HHmm"));
                }
                Sheet.Cells[8, 19].PutValue(DateTime.Now.ToString("yyyy/MM/dd"));
                // The column set depends on LoginCompany and is imported by position from B, so
                // each added column shifts every later one to the right; the footer column below
                // follows from this order.
                var dt = new DataTable();
                dt.Columns.Add("LoadingDate", typeof(string));
                dt.Columns.Add("InsideNO", typeof(string));
                if (userSession.LoginCompany == "松树" || userSession.LoginCompany == "WQ" || userSession.LoginCompany =="诚邦"|| userSession.LoginCompany =="泛亚")
                {
                    dt.Columns.Add("Number", typeof(string));
                }
                if (userSession.LoginCompany == "诚邦")
                {
                    dt.Columns.Add("TrackNo", typeof(string));
                    dt.Columns.Add("GoodsNaturel", typeof(string));
                    dt.Columns.Add("Channel", typeof(string));
                }
                dt.Columns.Add("Marks", typeof(string));
                dt.Columns.Add("GoodsName", typeof(string));
                dt.Columns.Add("QTY", typeof(string));
                dt.Columns.Add("Volume", typeof(decimal));
                dt.Columns.Add("Weight", typeof(decimal));
                if (userSession.LoginCompany == "诚邦")
                {
                    dt.Columns.Add("ChargeQuantity", typeof(string));
                }
                dt.Columns.Add("CurrencyNumber", typeof(string));
                dt.Columns.Add("GoodValues", typeof(string));
                dt.Columns.Add("UnitPrice", typeof(decimal));
                dt.Columns.Add("Freight", typeof(decimal));
                dt.Columns.Add("InsuranceCost", typeof(decimal));
                dt.Columns.Add("CustomsClearanceFee", typeof(decimal));
                dt.Columns.Add("SpecialOperationFee", typeof(decimal));
                dt.Columns.Add("PackingCharge", typeof(decimal));
                dt.Columns.Add("FumigationCost", typeof(decimal));
                dt.Columns.Add("PayCharge", typeof(decimal));
                dt.Columns.Add("SST", typeof(decimal));
                dt.Columns.Add("OtherTotalCost", typeof(decimal));
                // With useWelmeBexTotalFormula, TotalAmount is typed decimal so it imports as
                // numbers that the SUM formula can add; otherwise it is text.
                dt.Columns.Add("TotalAmount", useWelmeBexTotalFormula? typeof(decimal): typeof(string));
                dt.Columns.Add("Remarks", typeof(string));
                if (userSession.LoginCompany == "松树" || userSession.LoginCompany == "WQ"|| userSession.LoginCompany =="泛亚")
                {
                    dt.Columns.Add("WayBillStorageDate", typeof(string));
                    dt.Columns.Add("PSWCDate", typeof(string));
                    dt.Columns.Add("CustomerServiceName", typeof(string));
                    dt.Columns.Add("ShippingMethodName", typeof(string));
                }

                decimal SumTotalMoney = 0;
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {

                        var dr = dt.NewRow();
                        var one = accountStatementModel.v_WayBillModels[i];
                        dr["LoadingDate"] = one.LoadingDate;
                        // isContainer puts ExternalNO instead of InsideNO into the second column.
                        dr["InsideNO"] = isContainer?one.ExternalNO:one.InsideNO;
                        if (userSession.LoginCompany == "松树" || userSession.LoginCompany == "WQ" || userSession.LoginCompany =="诚邦"|| userSession.LoginCompany =="泛亚")
                        {
                            dr["Number"] = one.Number;
                        }
                        if (userSession.LoginCompany == "诚邦")
                        {
                            dr["TrackNo"] = one.TrackNo;
                        }
                        dr["Marks"] = one.Marks;
                        dr["GoodsName"] = one.GoodsName;
                        dr["QTY"] = one.QTY;
                        // For one company, Volume and Weight come from Volume and Weight; all
                        // other companies use ChargeVolume, formatted with the shared
                        // decimal-digit string, and WWeight.
                        if (userSession.LoginCompany == "诚邦")
                        {
                            dr["Volume"] = StringHelper.ToDecimal(one.Volume).ToString();
                            dr["Weight"] = StringHelper.ToDecimal(one.Weight);
                            dr["GoodsNaturel"] = one.GoodsNatureName;
                            dr["Channel"] = one.ShippingChannelName;
                        }
                        else
                        {
                            dr["Volume"] = StringHelper.ToDecimal(one.ChargeVolume).ToString(CommonDALHelper.GetDecimalDigitString());
                            dr["Weight"] = StringHelper.ToDecimal(one.WWeight);
                        }
                        // These overrides run after the branch above, so they win. When
                        // ShippingMethodName is 空运, Volume takes VVolume for every company, and
                        // Weight takes the formatted ChargeVolume for all but the company with the
                        // extra columns.
                        if (one.ShippingMethodName == "空运")
                        {
                            dr["Volume"] = StringHelper.ToDecimal(one.VVolume);
                        }
                        if (one.ShippingMethodName == "空运" && userSession.LoginCompany != "诚邦")
                        {
                            dr["Weight"] = StringHelper.ToDecimal(one.ChargeVolume).ToString(CommonDALHelper.GetDecimalDigitString());
                        }
                        dr["CurrencyNumber"] = one.CurrencyNumber;
                        dr["GoodValues"] = one.ActualDeclaredValue;
                        dr["UnitPrice"] = one.UnitPrice;
                        dr["Freight"] = one.Freight;
                        dr["InsuranceCost"] = one.InsuranceCost;
                        dr["CustomsClearanceFee"] = one.CustomsClearanceFee;
                        dr["SpecialOperationFee"] = one.SpecialOperationFee;
                        dr["PackingCharge"] = one.PackingCharge;
                        dr["FumigationCost"] = one.FumigationCost;
                        dr["PayCharge"] = one.PayCharge;
                        // A null SST counts as 0, both in the SST column and in the other-cost
                        // formula.
                        decimal? _sst = one.SST ?? 0;
                        dr["SST"] = _sst;
                        // Other cost is what TotalAmount leaves after the listed charges and SST;
                        // e.g. total 500, freight 300, insurance 20, customs 30, packing 10, pay
                        // charge 40 and the rest 0 gives 100. The arithmetic is lifted over
                        // nullable values, so one null charge makes the result null.
                        dr["OtherTotalCost"] = one.TotalAmount - one.InsuranceCost - one.CustomsClearanceFee - one.SpecialOperationFee - one.PackingCharge - one.FumigationCost - one.PayCharge - one.Freight - _sst;
                        dr["TotalAmount"] = one.TotalAmount;
                        // Each case fills only columns that dt holds for that LoginCompany;
                        // writing a column the table lacks would throw, so these cases must match
                        // the column branches above.
                        switch (userSession.LoginCompany)
                        {

                            case "松树":
                            case "WQ":
                            case "泛亚":
                                dr["PSWCDate"] = one.PSWCDate;
                                string _stockName = "";
                                // A blank STOCKNAME adds nothing; otherwise 仓库 is stripped from it
                                // before it is put in front of ShippingMethodName.
                                if (!string.IsNullOrWhiteSpace(one.STOCKNAME)) {
                                    _stockName = one.STOCKNAME.Replace("仓库", "");
                                }
                                dr["ShippingMethodName"] = _stockName + one.ShippingMethodName;
                                // Keeps the date part; a shorter StorageDate is kept whole, and a
                                // missing one is left empty.
                                dr["WayBillStorageDate"] = one.StorageDate == null ? "" : one.StorageDate.Substring(0, Math.Min(10, one.StorageDate.Length));
                                dr["CustomerServiceName"] = one.CustomerServiceName;
                                break;
                            case "诚邦":
                                dr["ChargeQuantity"] = one.ChargeVolume;
                                break;
                        }
                        dr["Remarks"] = one.Remarks;
                        // The footer adds each TotalAmount as given, matching the TotalAmount
                        // column rather than a sum of the charge columns.
                        SumTotalMoney = SumTotalMoney + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].TotalAmount); ;
                        dt.Rows.Add(dr);
                    }
                }

                Sheet.Cells.ImportDataTable(dt, false, "B12");
                // TotalAmountIndex is TotalAmount's zero-based sheet column, which is its dt index
                // + 1 because the import starts in column B. The default layout gives 20 (U); the
                // extra Number column gives 21; Number, three more columns and ChargeQuantity give
                // 25 (Z).
                int TotalAmountIndex = 20;
                if (userSession.LoginCompany == "松树" || userSession.LoginCompany == "WQ" || userSession.LoginCompany =="泛亚")
                {
                    TotalAmountIndex = 21;
                }
                else if (userSession.LoginCompany == "诚邦")
                {
                    TotalAmountIndex = 25;
                }
                if (useWelmeBexTotalFormula)
                {
                    // startSum is the Excel row of the last waybill, since data begins on row 12,
                    // and the formula goes three rows lower; e.g. 4 waybills fill rows 12 to 15
                    // and Z18 gets =SUM(Z12:Z15). Column Z matches TotalAmount only in the
                    // 25-column layout.
                    int startSum = 12 + accountStatementModel.v_WayBillModels.Count - 1;
                    int sumCell = startSum + 3;
                    Sheet.Cells[$"Z{sumCell}"].Formula = $"=SUM(Z12:Z{startSum})";
                }
                else
                {
                    // The text footer goes to zero-based row 13 + N, the same Excel row (14 + N)
                    // the formula path uses, in TotalAmountIndex's column. It holds the first
                    // waybill's CurrencyNumber followed by the sum, as text.
                    Sheet.Cells[13 + accountStatementModel.v_WayBillModels.Count, TotalAmountIndex]
                        .PutValue(accountStatementModel.v_WayBillModels[0].CurrencyNumber + SumTotalMoney.ToString());
                }
                int insertRow = 0;


                // Bank descriptions form a one-column table with one row per account; a null list
                // gives an empty table that imports nothing.
                var dtb = new DataTable();
                dtb.Columns.Add("BankDescribe", typeof(string));
                if (bankModels != null)
                {
                    foreach (var _m in bankModels)
                    {
                        dtb.Rows.Add(_m.BankDescribe);
                    }
                }

                // Bank lines start in column B at Excel row 21 + N, seven rows below the footer
                // row.
                var strTarget = "B" + (21 + accountStatementModel.v_WayBillModels.Count).ToString();
                Sheet.Cells.ImportDataTable(dtb, false, strTarget);
                if (bankModels != null && bankModels.Count > 0)
                {
                    for (int cnt = 0; cnt < bankModels.Count; cnt++)
                    {
                        // Each bank line is merged across 18 columns, B to S, on its own row; e.g.
                        // 4 waybills and 2 banks merge rows 25 and 26.
                        Sheet.Cells.Merge(20 + accountStatementModel.v_WayBillModels.Count + cnt, 1, 1, 18);
                    }
                    // The row just after the last bank line is deleted and the rows below move up;
                    // in the example that is Excel row 27. With no banks, nothing is merged or
                    // deleted.
                    Sheet.Cells.DeleteRow(20 + accountStatementModel.v_WayBillModels.Count + bankModels.Count);
                }

                string filename = Path.GetFileName(ExportPath);
                string exs = Path.GetExtension(ExportPath);
                // The extension is swapped for .xlsx as in the other exports, so the saved format
                // follows that extension.
                string newpath = ExportPath.Replace(exs, ".xlsx");
                WK.Save(newpath);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
