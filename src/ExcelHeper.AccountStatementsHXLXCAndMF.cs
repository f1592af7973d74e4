/*
 * Fills Aspose.Cells Excel templates with a customer's account statement and saves the result as
 * .xlsx. Each of the three static methods opens the template at TemplatePath and writes header
 * cells on the first sheet. It then builds an in-memory DataTable with one row per waybill in
 * accountStatementModel.v_WayBillModels, imports it without headers at a fixed anchor cell, and
 * writes totals into the rows below the imported data. Because the table is imported by column
 * position, the number and order of columns added decide where every value lands, and the indices
 * of the totals cells are shifted to match. _HXL changes its layout by userSession.LoginCompany,
 * _XC adds totals for each column and an optional rate conversion, and _MF scales some fees by a
 * share and can list bank accounts under the totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Data;
using Aspose.Cells;
using MIROVIA.Services.LY.Model;
using System.Data.OleDb;
using System.Web.UI.WebControls;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// 导出账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="accountStatementModel"></param>
        public static void ExportAccountStatement_HXL(UserSession userSession, string TemplatePath, string ExportPath, AccountStatementModel accountStatementModel)
        {
            // Builds the statement for most login companies. Each company check below adds, swaps
            // or moves columns, and RowType counts how many columns the money columns have moved
            // right, so the currency and total cells written at the end line up with them. The
            // first waybill is read before the count check, so the list must hold at least one
            // waybill.
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet sheet = workbook.Worksheets[0];
                // A blank statement company name is replaced with the first waybill's customer
                // name. This changes the caller's model, not just the sheet.
                if (string.IsNullOrWhiteSpace(accountStatementModel.CompanyName))
                {
                    accountStatementModel.CompanyName = accountStatementModel.v_WayBillModels[0].CustomerName;
                }
                // RowType is a column offset, not a row: each extra column placed before the
                // amounts raises it by one.
                int RowType = 0;
                if (userSession.LoginCompany == "闽菲")
                {
                    // 闽菲 adds ExternalNO and GoodsName ahead of the amount columns, which is two
                    // extra columns, so the offset starts at 2.
                    RowType = 2;
                }

                // LastIndexOf(...) > -1 is a substring test on the first waybill's company name.
                // When it passes, or for the two listed logins, the company name, address and
                // website go into A1, A2 and A3.
                if (accountStatementModel.v_WayBillModels[0].CompanyName.LastIndexOf("闽菲国际") > -1 || userSession.LoginCompany == "威达" || userSession.LoginCompany == "Exteam")
                {
                    sheet.Cells[0, 0].PutValue(accountStatementModel.v_WayBillModels[0].CompanyName);
                    sheet.Cells[1, 0].PutValue(accountStatementModel.v_WayBillModels[0].COMPANYADDRESS);
                    sheet.Cells[2, 0].PutValue(accountStatementModel.v_WayBillModels[0].COMPANYWEBSITE);
                }
                //公司名称
                sheet.Cells[4, 1].PutValue(accountStatementModel.CompanyName);
                // The dates in the header use the offset as it stands at this point. That is 0, or
                // 2 for 闽菲, because the 浚臣 increment comes later. So for 浚臣 the send time goes in
                // column index 12 and the billing period in 14, and for 闽菲 the billing period goes
                // in 15.
                if (userSession.LoginCompany == "浚臣")
                {
                    sheet.Cells[4, RowType + 12].PutValue(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));//发送时间
                    sheet.Cells[4, RowType + 14].PutValue(accountStatementModel.BegEndDate);//账单时间
                }
                else
                {
                    sheet.Cells[4, RowType + 13].PutValue(accountStatementModel.BegEndDate);//账单时间
                }

                #region 导出Excel表格内容
                // Column order here is the order the cells are written from the anchor cell
                // rightwards. Adding a column for a company shifts every later column one place
                // right.
                DataTable dataTable = new DataTable();
                dataTable.Columns.Add("CreateDate");
                dataTable.Columns.Add("InsideNO");
                if (userSession.LoginCompany == "闽菲")
                    dataTable.Columns.Add("ExternalNO");
                dataTable.Columns.Add("Marks");
                if (userSession.LoginCompany == "闽菲")
                    dataTable.Columns.Add("GoodsName");
                // 鑫宏 and 鑫成 get a QTY column in the slot other companies use for PortName. The
                // width stays the same, so RowType does not change.
                if (userSession.LoginCompany == "鑫宏" || userSession.LoginCompany == "鑫成")
                    dataTable.Columns.Add("QTY");
                else
                    dataTable.Columns.Add("PortName");
                // 浚臣 gets an extra Channel column before the amounts, so the offset grows by one.
                if (userSession.LoginCompany == "浚臣")
                {
                    RowType += 1;
                    dataTable.Columns.Add("Channel");
                }
                // These three logins get a box count column before the amounts. With the other
                // branches this gives each company one QTY column at most, since 鑫宏 and 鑫成 are not
                // in this list.
                if (userSession.LoginCompany == "蓝翼" || userSession.LoginCompany == "蓝鲸灵" || userSession.LoginCompany == "正奇专线")
                {
                    RowType += 1;//增加箱数
                    dataTable.Columns.Add("QTY");
                }
                dataTable.Columns.Add("Weight", typeof(decimal));
                dataTable.Columns.Add("Volume", typeof(decimal));
                dataTable.Columns.Add("CurrencyName");
                dataTable.Columns.Add("UnitPrice", typeof(decimal));//  单价
                dataTable.Columns.Add("Freight", typeof(decimal));//海运费
                dataTable.Columns.Add("Tax", typeof(decimal));
                dataTable.Columns.Add("PayCharge", typeof(decimal));//提货费
                dataTable.Columns.Add("OtherTotalCost", typeof(decimal));//其它费用
                dataTable.Columns.Add("TotalAmount", typeof(decimal));//总金额
                dataTable.Columns.Add("Remarks");//备注
                dataTable.Columns.Add("ReceveCompany");//承兑公司
                dataTable.Columns.Add("PaymentDate");//付款时间
                //增加预计到达时间
                string WantMeotherTotalCostMark = "银合、威达、飞鸟,Exteam";
                // Contains is a substring test against one string holding the names, not a lookup
                // in a list. Any login whose text appears inside it gets the estimated arrival
                // column at the end, where it moves no amount column.
                if (WantMeotherTotalCostMark.Contains(userSession.LoginCompany) == true)
                    dataTable.Columns.Add("EstimatedArrivalDate");
                decimal TotalAmount = 0;
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    // Each waybill becomes one row, and its computed total is added to the running
                    // sheet total.
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow dataRow = dataTable.NewRow();
                        // Other costs add the extras, delivery, packing, special operation,
                        // customs clearance, insurance and fumigation fees, less the discount.
                        // Example: extras 10, delivery 5, insurance 2 and discount 3, with the
                        // rest null, gives 14.
                        decimal OtherTotalCost = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ExtrasAmount)
                            + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].DeliveryCharge)
                            + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PackingCharge)
                            + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].SpecialOperationFee)
                            + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].CustomsClearanceFee)
                            + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].InsuranceCost)
                            + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].FumigationCost)
                            - Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PreferentialAmount);
                        // Only the text before the first space is kept, which drops a time part
                        // such as "date time". A value with no space is kept whole.
                        dataRow["CreateDate"] = accountStatementModel.v_WayBillModels[i].CreateDate.Split(' ')[0];
                        // The number column joins the two identifiers with a slash when both are
                        // present. Example: InsideNO "A1" and Number "B2" give "A1/B2". Only
                        // Number gives "B2", and neither gives an empty string.
                        string Number = "";
                        if (!string.IsNullOrWhiteSpace(accountStatementModel.v_WayBillModels[i].InsideNO))
                        {
                            Number = accountStatementModel.v_WayBillModels[i].InsideNO;
                            if (!string.IsNullOrWhiteSpace(accountStatementModel.v_WayBillModels[i].Number))
                            {
                                Number += "/" + accountStatementModel.v_WayBillModels[i].Number;
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrWhiteSpace(accountStatementModel.v_WayBillModels[i].Number))
                            {
                                Number = accountStatementModel.v_WayBillModels[i].Number;
                            }
                        }

                        dataRow["InsideNO"] = Number;
                        dataRow["Marks"] = accountStatementModel.v_WayBillModels[i].Marks;
                        // The logins that have a QTY column in place of PortName must skip this
                        // write, because their table has no PortName column.
                        if (userSession.LoginCompany != "鑫宏" && userSession.LoginCompany != "鑫成")
                            dataRow["PortName"] = accountStatementModel.v_WayBillModels[i].PortName;//没有航线信息

                        if (userSession.LoginCompany == "浚臣")//船公司改为运输渠道
                            dataRow["Channel"] = accountStatementModel.v_WayBillModels[i].ShippingChannelName;

                        // Every login listed here has a QTY column from one of the branches above,
                        // so the write finds its column.
                        if (userSession.LoginCompany == "蓝翼" || userSession.LoginCompany == "鑫宏" || userSession.LoginCompany == "蓝鲸灵" || userSession.LoginCompany == "正奇专线" || userSession.LoginCompany == "鑫成")
                        {
                            dataRow["QTY"] = accountStatementModel.v_WayBillModels[i].QTY;
                        }
                        if (userSession.LoginCompany == "闽菲")
                        {
                            // For 闽菲 the PortName column holds the box count instead of the port
                            // name, overwriting the value set above.
                            dataRow["PortName"] = accountStatementModel.v_WayBillModels[i].QTY;
                            dataRow["ExternalNO"] = accountStatementModel.v_WayBillModels[i].ExternalNO;//追加
                            dataRow["GoodsName"] = accountStatementModel.v_WayBillModels[i].GoodsName;//追加
                        }
                        dataRow["Weight"] = accountStatementModel.v_WayBillModels[i].Weight;
                        dataRow["Volume"] = accountStatementModel.v_WayBillModels[i].ChargeVolume;
                        dataRow["CurrencyName"] = accountStatementModel.v_WayBillModels[i].CurrencyName;
                        dataRow["UnitPrice"] = accountStatementModel.v_WayBillModels[i].UnitPrice;
                        // A missing charge leaves its cell empty.
                        dataRow["Freight"] = (object)accountStatementModel.v_WayBillModels[i].Freight ?? DBNull.Value;
                        dataRow["Tax"] = (object)accountStatementModel.v_WayBillModels[i].Tax ?? DBNull.Value;
                        dataRow["PayCharge"] = (object)accountStatementModel.v_WayBillModels[i].PayCharge ?? DBNull.Value;
                        dataRow["OtherTotalCost"] = OtherTotalCost;
                        // Convert.ToDecimal counts a null Freight, Tax or PayCharge as zero, like
                        // the Convert calls above.
                        decimal CalculateTotalAmount = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].Freight)
                            + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].Tax)
                            + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PayCharge)
                            + OtherTotalCost;
                        dataRow["TotalAmount"] = CalculateTotalAmount;
                        // For 蓝翼 the waybill remarks and the bill remarks are joined with two
                        // spaces. Other logins get the waybill remarks only.
                        if (userSession.LoginCompany == "蓝翼")//备注加上前端备注
                            dataRow["Remarks"] = accountStatementModel.v_WayBillModels[i].Remarks + "  " + accountStatementModel.v_WayBillModels[i].BillRemarks;
                        else
                            dataRow["Remarks"] = accountStatementModel.v_WayBillModels[i].Remarks;

                        // Only 好线鹿 fills the acceptance company and payment date. For every other
                        // login these two columns stay empty but still take up their positions.
                        if (userSession.LoginCompany == "好线鹿")
                        {
                            dataRow["ReceveCompany"] = accountStatementModel.v_WayBillModels[i].ReceveCompany;
                            dataRow["PaymentDate"] = accountStatementModel.v_WayBillModels[i].PaymentDate;
                        }
                        if (WantMeotherTotalCostMark.Contains(userSession.LoginCompany) == true)
                            dataRow["EstimatedArrivalDate"] = accountStatementModel.v_WayBillModels[i].EstimatedArrivalDate;
                        // The sheet total sums the CalculateTotalAmount written into the row, so
                        // it matches the TotalAmount column.
                        TotalAmount += CalculateTotalAmount;
                        dataTable.Rows.Add(dataRow);
                    }
                }
                // These companies' templates have their data area starting at B12 instead of A7,
                // so the totals row and columns move with it.
                int StartRow = 6;
                if (userSession.LoginCompany == "骐盛" || userSession.LoginCompany == "志通" || userSession.LoginCompany == "六象")
                {
                    // Starting one column right, at column B, moves every amount column one place
                    // too, so RowType grows by one and the totals row starts from row index 11.
                    sheet.Cells.ImportDataTable(dataTable, false, "B12");//数据从B12开始
                    StartRow = 11;
                    RowType += 1;
                }
                else
                {
                    sheet.Cells.ImportDataTable(dataTable, false, "A7");//数据从A7开始
                }
                

                // The three logins listed move the totals line down one row. This leaves room in
                // their templates between the data and the totals.
                int ReceiveCompanyIndex = 0;
                if (userSession.LoginCompany == "旭晨" || userSession.LoginCompany == "铭盛" || userSession.LoginCompany == "利昇")
                {
                    ReceiveCompanyIndex = 1;//金额汇总添加承兑公司时整体打印下移
                }
                //货币简称及总金额
                sheet.Cells[StartRow + ReceiveCompanyIndex + accountStatementModel.v_WayBillModels.Count, RowType + 11].PutValue(accountStatementModel.v_WayBillModels[0].CurrencyNumber);
                sheet.Cells[StartRow + ReceiveCompanyIndex + accountStatementModel.v_WayBillModels.Count, RowType + 12].PutValue(TotalAmount);
                string FileName = Path.GetFileName(ExportPath);
                string XLSorPDF = Path.GetExtension(ExportPath);
                // The workbook is always saved as .xlsx, whatever extension ExportPath carries.
                // Example: "bill.pdf" becomes "bill.xlsx".
                string FilePath2 = ExportPath.Replace(XLSorPDF, ".xlsx");
                workbook.Save(FilePath2);
                #endregion
            }
            catch (Exception E)
            {
                throw E;
            }
        }
        /// <summary>
        /// 导出账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="TemplatePath"></param>
        /// <param name="ExportPath"></param>
        /// <param name="accountStatementModel"></param>
        /// <param name="Rate"></param>
        public static void ExportAccountStatement_XC(UserSession userSession, string TemplatePath, string ExportPath
            , AccountStatementModel accountStatementModel, List<decimal> Rate = null)
        {
            // Builds the statement in a fixed layout: a customer number and billing month in the
            // header, a numbered table from A9, a totals row under the table, and a converted
            // total when a rate is given. The first waybill is read for the header, so the list
            // must hold at least one waybill.
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet sheet = workbook.Worksheets[0];
                if (string.IsNullOrWhiteSpace(accountStatementModel.CompanyName))
                {
                    accountStatementModel.CompanyName = accountStatementModel.v_WayBillModels[0].CustomerName;
                }
                //客户编号
                sheet.Cells[6, 3].PutValue(accountStatementModel.v_WayBillModels[0].CustomerNumber);
                //账单月份
                sheet.Cells[6, 13].PutValue(DateTime.Now.ToString("yyyy年MM月"));


                #region 导出Excel表格内容
                // All columns are untyped, so amounts are stored as given and the totals are
                // worked out separately in decimals. Column positions run 0 to 14, and the totals
                // cells written below use them: freight 8, tax 10, other 11, pickup 12, total 13.
                DataTable dataTable = new DataTable();
                dataTable.Columns.Add("No");
                dataTable.Columns.Add("InsideNO");
                dataTable.Columns.Add("Marks");
                dataTable.Columns.Add("LoadingDate");
                dataTable.Columns.Add("Qty");
                dataTable.Columns.Add("Volume");
                dataTable.Columns.Add("ChargeVolume");
                dataTable.Columns.Add("UnitPrice");
                dataTable.Columns.Add("Freight");
                dataTable.Columns.Add("GoodsValue");
                dataTable.Columns.Add("Tax");
                dataTable.Columns.Add("OtherTotalCost");
                dataTable.Columns.Add("PayCharge");
                dataTable.Columns.Add("TotalAmount");
                dataTable.Columns.Add("Remarks");

                //总费用
                decimal T_Freight = 0; decimal T_PayCharge = 0; decimal T_Tax = 0; decimal T_FreightRates = 0; decimal T_TotalAmount = 0;

                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        V_WayBillModel model = accountStatementModel.v_WayBillModels[i];
                        DataRow dataRow = dataTable.NewRow();
                        // Rows are numbered from 1 in list order.
                        dataRow["No"] = i + 1;
                        // Both identifiers are always joined, so a missing part leaves the slash
                        // at one end, for example "A1/" when Number is null.
                        dataRow["InsideNO"] = model.InsideNO + "/" + model.Number;

                        dataRow["Marks"] = model.Marks;
                        // The loading date is preferred. Without it the delivery date is used, and
                        // without both the cell is empty. Either date keeps only the text before
                        // the first space.
                        dataRow["LoadingDate"] = (model.LoadingDate != null) ? model.LoadingDate.Split(' ')[0] : model.DeliveryDate != null ? model.DeliveryDate.Split(' ')[0] : "";
                        // DataTable column lookup ignores case when no exact match exists, so
                        // "QTY" writes into the "Qty" column.
                        dataRow["QTY"] = model.QTY;
                        // The Volume column is filled with the charge volume as well, so both
                        // volume columns show the same figure.
                        dataRow["Volume"] = model.ChargeVolume;

                        dataRow["ChargeVolume"] = model.ChargeVolume;
                        dataRow["UnitPrice"] = model.UnitPrice;
                        dataRow["Freight"] = model.Freight;
                        dataRow["GoodsValue"] = model.ActualDeclaredValue;
                        // A null SST counts as zero tax, and the same value feeds both the cell
                        // and the totals.
                        decimal MTax = model.SST ?? 0;
                        dataRow["Tax"] = MTax;

                        // Other costs are whatever remains of the stored total after the listed
                        // fees. Example: total 100, freight 60, pickup 10, tax 5, no other fees
                        // gives 25. A null operand counts as zero.
                        decimal z = Convert.ToDecimal(model.TotalAmount) - Convert.ToDecimal(model.InsuranceCost) - Convert.ToDecimal(model.CustomsClearanceFee)
                            - Convert.ToDecimal(model.SpecialOperationFee) - Convert.ToDecimal(model.PackingCharge) - Convert.ToDecimal(model.FumigationCost)
                            - Convert.ToDecimal(model.PayCharge) - Convert.ToDecimal(model.Freight) - MTax;
                        dataRow["OtherTotalCost"] = z;
                        dataRow["PayCharge"] = model.PayCharge;
                        dataRow["TotalAmount"] = model.TotalAmount;
                        dataRow["Remarks"] = model.Remarks;

                        // The sheet totals are summed in decimals as each row is built. Null
                        // freight and pickup count as zero.
                        T_TotalAmount += Convert.ToDecimal(model.TotalAmount);
                        T_FreightRates += z;
                        T_Freight += model.Freight ?? 0; T_Tax += MTax;
                        T_PayCharge += model.PayCharge ?? 0;
                        dataTable.Rows.Add(dataRow);
                    }
                }
                sheet.Cells.ImportDataTable(dataTable, false, "A9");//数据从A9开始

                // Data starts at A9, which is row index 8, so the row just after the data is 8
                // plus the number of rows.
                int ColMaxRow = 8;//表格赋值最大行
                int AllColBянй = ColMaxRow + dataTable.Rows.Count;//总计行Counts为可写列
                //清空行
                sheet.Cells.DeleteRow(AllColBянй);
                DataRow dataRow2 = dataTable.NewRow();
                //总计

                sheet.Cells[AllColBянй, 8].PutValue(T_Freight);
                sheet.Cells[AllColBянй, 10].PutValue(T_Tax);
                sheet.Cells[AllColBянй, 11].PutValue(T_FreightRates);
                sheet.Cells[AllColBянй, 12].PutValue(T_PayCharge);
                sheet.Cells[AllColBянй, 13].PutValue(T_TotalAmount);

                //RMB金额
                sheet.Cells[AllColBянй + 2, 13].PutValue(T_TotalAmount);
                decimal UnitPrice = 0;//账单货币汇率
                // Only the first rate in the list is used. A null or empty list leaves the rate at
                // zero.
                if (Rate != null && Rate.Count > 0)
                {
                    UnitPrice = Rate[0];
                }

                // With a zero rate the converted total is skipped, so no division by zero happens.
                // Example: total 700 at rate 7 writes 100 three rows below the totals, rounded to
                // 3 decimal places.
                if (UnitPrice != 0)
                {
                    sheet.Cells[AllColBянй + 3, 13].PutValue(Math.Round(T_TotalAmount / UnitPrice, 3));
                }
                string FileName = Path.GetFileName(ExportPath);
                string XLSorPDF = Path.GetExtension(ExportPath);
                // As in the other methods, the file is saved with a .xlsx extension.
                string FilePath2 = ExportPath.Replace(XLSorPDF, ".xlsx");
                workbook.Save(FilePath2);
                #endregion
            }
            catch (Exception E)
            {
                throw E;
            }
        }

        public static void ExportAccountStatement_MF(UserSession userSession, string TemplatePath, string ExportPath
            , AccountStatementModel accountStatementModel, List<BankAccountModel> rankModels=null)
        {
            // Builds the 闽菲 layout with fixed columns. Tax, pickup and other costs are scaled by a
            // share from GetPercentage, and freight is not. Bank account lines or the company
            // remarks go two rows under the totals. The first waybill supplies the header and the
            // fallback remarks, so the list must hold at least one waybill.
            try
            {
                Workbook workbook = new Workbook(TemplatePath);
                Worksheet sheet = workbook.Worksheets[0];
                if (string.IsNullOrWhiteSpace(accountStatementModel.CompanyName))
                {
                    accountStatementModel.CompanyName = accountStatementModel.v_WayBillModels[0].CustomerName;
                }

                // The offset is fixed at 2 because this table always has the ExternalNO and
                // GoodsName columns before the amounts, and it also has a Number column.
                int RowType = 2;


                sheet.Cells[0, 0].PutValue(accountStatementModel.v_WayBillModels[0].CompanyName);
                sheet.Cells[1, 0].PutValue(accountStatementModel.v_WayBillModels[0].COMPANYADDRESS);
                sheet.Cells[2, 0].PutValue(accountStatementModel.v_WayBillModels[0].COMPANYWEBSITE);


                string BegEndDate = accountStatementModel.BegEndDate;
                //公司名称
                sheet.Cells[4, 1].PutValue(accountStatementModel.CompanyName);

                // The unpacking date is preferred for the billing time. The billing period is used
                // when it is blank, and if both are blank an empty string is written to column
                // index 16 of row 5.
                var UnpackingDate = "";
                if (!string.IsNullOrWhiteSpace(accountStatementModel.UnpackingDate))
                {
                    UnpackingDate = accountStatementModel.UnpackingDate;
                }
                else if (!string.IsNullOrWhiteSpace(accountStatementModel.BegEndDate))
                {
                    UnpackingDate = accountStatementModel.BegEndDate;
                }
                sheet.Cells[4, RowType + 14].PutValue(UnpackingDate);//账单时间
                #region 导出Excel表格内容
                // Amount columns are untyped and receive text formatted to two decimals, so the
                // sheet shows fixed decimals while TotalAmount is summed in decimals.
                DataTable dataTable = new DataTable();
                dataTable.Columns.Add("CreateDate");
                dataTable.Columns.Add("Number");
                dataTable.Columns.Add("InsideNO");
                dataTable.Columns.Add("ExternalNO");
                dataTable.Columns.Add("Marks");
                dataTable.Columns.Add("GoodsName");
                dataTable.Columns.Add("PortName");
                dataTable.Columns.Add("Weight");
                dataTable.Columns.Add("Volume");
                dataTable.Columns.Add("CurrencyName");
                dataTable.Columns.Add("UnitPrice");//  单价
                dataTable.Columns.Add("Freight");//海运费
                dataTable.Columns.Add("Tax");
                dataTable.Columns.Add("PayCharge");//提货费
                dataTable.Columns.Add("OtherTotalCost");//其它费用
                dataTable.Columns.Add("TotalAmount");//总金额
                dataTable.Columns.Add("Remarks");//备注

                decimal TotalAmount = 0;
                if (accountStatementModel.v_WayBillModels.Count > 0)
                {
                    for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                    {
                        DataRow dataRow = dataTable.NewRow();
                        // Unit price, weights, volumes, charge volume and billing method are
                        // copied into a ContainerWayBillVolumeModel. Null weights and volumes
                        // become zero, and GetPercentage turns the model into the share used to
                        // scale the fees.
                        ContainerWayBillVolumeModel wayBillVolumeModel = new ContainerWayBillVolumeModel()
                        {
                            UnitPrice = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].UnitPrice),
                            Weight = (accountStatementModel.v_WayBillModels[i].Weight ?? 0),
                            TWeight = (accountStatementModel.v_WayBillModels[i].TWeight ?? 0),
                            Volume = (accountStatementModel.v_WayBillModels[i].Volume ?? 0),
                            TVolume = (accountStatementModel.v_WayBillModels[i].TVolume ?? 0),
                            ChargeVolume = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ChargeVolume),
                            BillingMethod = accountStatementModel.v_WayBillModels[i].BillingMethod,
                        };
                        decimal percentage = GetPercentage(wayBillVolumeModel);
                        // When both TVolume and TWeight are null or not positive, the share is
                        // forced to 1, so the full fees are charged whatever GetPercentage
                        // returned.
                        if ((accountStatementModel.v_WayBillModels[i].TVolume == null || accountStatementModel.v_WayBillModels[i].TVolume <= 0)
                            && (accountStatementModel.v_WayBillModels[i].TWeight == null || accountStatementModel.v_WayBillModels[i].TWeight <= 0))
                        {
                            percentage = 1;
                        }

                        // Same formula as in the _HXL method. It is scaled by the share below
                        // before it is written.
                        decimal OtherTotalCost = Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].ExtrasAmount)
                            + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].DeliveryCharge)
                            + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PackingCharge)
                            + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].SpecialOperationFee)
                            + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].CustomsClearanceFee)
                            + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].InsuranceCost)
                            + Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].FumigationCost)
                            - Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PreferentialAmount);
                        dataRow["CreateDate"] = accountStatementModel.v_WayBillModels[i].CreateDate.Split(' ')[0];
                        dataRow["InsideNO"] = accountStatementModel.v_WayBillModels[i].InsideNO;
                        dataRow["Number"] = accountStatementModel.v_WayBillModels[i].Number;
                        dataRow["Marks"] = accountStatementModel.v_WayBillModels[i].Marks;
                        dataRow["PortName"] = accountStatementModel.v_WayBillModels[i].PortName;
                        // This second write to PortName replaces the port name just set, so the
                        // column ends up holding QTY.
                        dataRow["PortName"] = accountStatementModel.v_WayBillModels[i].QTY;
                        dataRow["ExternalNO"] = accountStatementModel.v_WayBillModels[i].ExternalNO;//追加
                        dataRow["GoodsName"] = accountStatementModel.v_WayBillModels[i].GoodsName;//追加
                        dataRow["Weight"] = accountStatementModel.v_WayBillModels[i].Weight;
                        dataRow["Volume"] = accountStatementModel.v_WayBillModels[i].Volume;
                        dataRow["CurrencyName"] = accountStatementModel.v_WayBillModels[i].CurrencyName;
                        dataRow["UnitPrice"] = accountStatementModel.v_WayBillModels[i].UnitPrice;

                        // A null Tax or PayCharge counts as zero. Each scaled fee is rounded to 2
                        // places. Example: tax 30 at share 0.5 gives 15.00.
                        decimal MTax = Math.Round(Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].Tax) * percentage, 2);
                        decimal PayCharge = Math.Round(Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].PayCharge) * percentage, 2);
                        // Other costs are scaled and rounded like tax and pickup. Example: 40 at
                        // share 0.25 gives 10.00.
                        OtherTotalCost = Math.Round(OtherTotalCost * percentage, 2);
                        dataRow["Tax"] = MTax.ToString("#0.00");
                        dataRow["PayCharge"] = PayCharge.ToString("#0.00");
                        dataRow["OtherTotalCost"] = OtherTotalCost.ToString("#0.00");
                        decimal MFreight = 0;
                        // Freight is taken in full, with null as zero, and is not scaled by the
                        // share.
                        MFreight = accountStatementModel.v_WayBillModels[i].Freight == null ? 0 : Convert.ToDecimal(accountStatementModel.v_WayBillModels[i].Freight);
                        // The row total adds the already rounded parts. Example: freight 100, tax
                        // 15.00, pickup 5.00 and other 10.00 give 130.00, and that figure is also
                        // added to the sheet total.
                        decimal CalculateTotalAmount = MFreight + MTax + PayCharge + OtherTotalCost;
                        dataRow["Freight"] = MFreight.ToString("#0.00");
                        dataRow["TotalAmount"] = CalculateTotalAmount.ToString("#0.00");
                        // The two remarks are always joined with a dot, even when one of them is
                        // empty.
                        dataRow["Remarks"] = accountStatementModel.v_WayBillModels[i].Remarks + "." + accountStatementModel.v_WayBillModels[i].BillRemarks;
                        TotalAmount += Convert.ToDecimal(CalculateTotalAmount);
                        dataTable.Rows.Add(dataRow);
                    }
                }
                sheet.Cells.ImportDataTable(dataTable, false, "A7");//数据从A7开始
                //总金额
                sheet.Cells[6 + accountStatementModel.v_WayBillModels.Count, RowType + 13].PutValue(TotalAmount);


                // When bank accounts are given they are listed from two rows below the totals row,
                // one row per account. Otherwise the first waybill's company remarks go in that
                // same row.
                if (rankModels != null && rankModels.Count > 0)
                {
                    //银行信息起始行
                    int StartRowIndex = 8 + accountStatementModel.v_WayBillModels.Count;
                    //写入的列，从0开始
                    int CopyRowIndex = 0;

                    for (int j = 0; j < rankModels.Count; j++)
                    {
                        // Each account row takes a copy of the first bank row's format and
                        // content, and then gets its description in column A. For the first
                        // account the row is copied onto itself.
                        int lianjianrow = StartRowIndex + j;
                        sheet.Cells.CopyRow(sheet.Cells, StartRowIndex, lianjianrow);

                        sheet.Cells[lianjianrow, CopyRowIndex].PutValue(rankModels[j].BankDescribe);//账户行
                    }
                }
                else
                {
                    sheet.Cells[8 + accountStatementModel.v_WayBillModels.Count, 0].PutValue(accountStatementModel.v_WayBillModels[0].CompanyRemarks);//备注

                }



                string FileName = Path.GetFileName(ExportPath);
                string XLSorPDF = Path.GetExtension(ExportPath);
                string FilePath2 = ExportPath.Replace(XLSorPDF, ".xlsx");
                // The workbook is saved under ExportPath with the extension replaced by .xlsx.
                workbook.Save(FilePath2);
                #endregion
            }
            catch (Exception E)
            {
                throw E;
            }
        }
    }
}
