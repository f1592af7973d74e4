/*
 * Runs ExcelHeper's exports on models built in each test, using the template workbooks found by
 * walking up from the test binary to the folder holding Backend.sln. Each export writes under its
 * own temp folder, then is reopened with NPOI and checked cell by cell with zero-based row and
 * column numbers. Template locates a template, NewExportPath gives each export a fresh folder,
 * BlankTemplate writes a one-sheet workbook, and Sheet returns the cell reader. Cells compare as
 * the strings NPOI's ToString gives, with null for a row or cell that does not exist, hence the
 * `?? ""` in several assertions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using iTextSharp.text.pdf;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json.Linq;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Excel exports: ExcelHeper exports run on rows made here, from the templates shipped in src/ExportFile.
    /// </summary>
    public class ExcelTests
    {
        private static string Template(string name)
        {
            // Climbs parent folders from the test output folder until one contains Backend.sln, so
            // the templates are found wherever the build puts the binaries.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Backend.sln"))) dir = dir.Parent;
            return Path.Combine(dir.FullName, "src", "ExportFile", "Template", name);
        }

        private static string NewExportPath(string fileName)
        {
            // A new GUID in "N" form (32 hex digits, no hyphens) per call. Tests can therefore
            // reuse names such as "statement.xlsx" without overwriting each other's output.
            var dir = Path.Combine(Path.GetTempPath(), "excel-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, fileName);
        }

        /// <summary>A workbook with one empty sheet, for an export that ships no template.</summary>
        private static string BlankTemplate(string fileName)
        {
            string path = NewExportPath(fileName);
            var book = new XSSFWorkbook();
            book.CreateSheet("Sheet1");
            using (var fs = File.Create(path)) book.Write(fs);
            return path;
        }

        /// <summary>
        /// The whole workbook is loaded while the stream is open. The returned lambda keeps the
        /// in-memory sheet after the file is closed, and the ?. chain turns a missing row or cell
        /// into null.
        /// </summary>
        private static Func<int, int, string> Sheet(string path, int index = 0)
        {
            using (var fs = File.OpenRead(path))
            {
                var sheet = new XSSFWorkbook(fs).GetSheetAt(index);
                return (r, c) => sheet.GetRow(r)?.GetCell(c)?.ToString();
            }
        }

        [Fact]
        public void UnloadingListExportWritesTheWaybillRowsAndTotals()
        {
            var container = new ContainerSendModel
            {
                InsideNO = "IN001", LoadingDate = "2026-12-01", ExternalNO = "CNTR9", TitleNO = "SEAL7",
                SendWayBillCollection = new List<SendWaybillModel>
                {
                    new SendWaybillModel { Number = "WB1", ShippingMarksNumber = "M-1", Volume = 1.25m, QTY = 3, GoodsName = "Shoes",
                        Weight = 10.5m, StorageDate = "2026-11-30 10:00:00", Consignees = "Ali", Tel = "0123", Address = "Kuala Lumpur" },
                    new SendWaybillModel { Number = "WB2", ShippingMarksNumber = "M-2", Volume = 0.75m, QTY = 2, GoodsName = "Bags",
                        Weight = 4m, StorageDate = "2026-11-29", Consignees = "Siti", Tel = "0456", Address = "Penang" },
                }
            };

            // The target ends in .xls, yet the returned path ends in .xlsx, so the test reads the
            // path the export returns rather than the one it passed.
            string saved = ExcelHeper.PrintUnloadingList_MF(null, Template("UnloadingListTemplate.xlsx"), NewExportPath("unloading.xls"), container);

            Assert.EndsWith("unloading.xlsx", saved);
            var Cell = Sheet(saved);
            // Row 0 is the heading built from the inside number, loading date, container number
            // and seal number.
            Assert.Equal("No:IN001    2026-12-01装柜    柜号：CNTR9    封号：SEAL7", Cell(0, 0));
            // Row 2 holds the first waybill, numbered from 1 in column 0. Column 7 is not checked,
            // and the storage date keeps only its date part.
            Assert.Equal(new[] { "1", "WB1", "M-1", "1.25", "3", "Shoes", "10.5", "2026-11-30", "Ali", "0123", "Kuala Lumpur" },
                new[] { Cell(2, 0), Cell(2, 1), Cell(2, 2), Cell(2, 3), Cell(2, 4), Cell(2, 5), Cell(2, 6), Cell(2, 8), Cell(2, 9), Cell(2, 10), Cell(2, 11) });
            Assert.Equal("WB2", Cell(3, 1));
            Assert.Equal("2", Cell(3, 4));
            // Totals are on row 5: quantity 3+2 = 5, volume 1.25+0.75 = 2, weight 10.5+4 = 14.5.
            Assert.Equal("5", Cell(5, 4));
            Assert.Equal("2", Cell(5, 3));
            Assert.Equal("14.5", Cell(5, 6));
        }

        [Fact]
        public void UnloadingListOfOtherCompaniesPutsEachValueUnderItsCaption()
        {
            var container = new ContainerSendModel { InsideNO = "IN002", SendWayBillCollection = new List<SendWaybillModel>
                { new SendWaybillModel { ShippingMarksNumber = "M-1", QTY = 3, Volume = 1.25m, Remarks = "fragile" } } };

            var Cell = Sheet(ExcelHeper.PrintUnloadingList(new UserSession { LoginCompany = "Acme" }, Template("UnloadingListTemplate.xlsx"), NewExportPath("unloading.xls"), container));

            // For this layout the captions sit on row 1 and each value on row 2 directly beneath
            // its caption.
            Assert.Equal(new[] { "唛头", "M-1", "件数", "3", "体积", "1.25", "备注", "fragile" },
                new[] { Cell(1, 1), Cell(2, 1), Cell(1, 2), Cell(2, 2), Cell(1, 3), Cell(2, 3), Cell(1, 5), Cell(2, 5) });
            // Row 4 carries the quantity total, 3 for the single waybill.
            Assert.Equal("3", Cell(4, 2));
        }

        [Fact]
        public void AddressSheetReadSkipsEmptyRowsAndNumbersTheRest()
        {
            string path = NewExportPath("address.xlsx");
            var book = new XSSFWorkbook();
            var sheet = book.CreateSheet("Sheet1");
            // Title on row 0; rows 3 to 6 hold the header, two addresses and, on row 5, a row with
            // no cells created.
            sheet.CreateRow(0).CreateCell(0).SetCellValue("收货地址导入");
            string[][] rows = { new[] { "收货单号", "地址" }, new[] { "R1", "Jalan 1" }, new[] { "", "" }, new[] { "R2", "Jalan 2" } };
            for (int r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(3 + r);
                for (int c = 0; c < 2; c++) if (rows[r][c] != "") row.CreateCell(c).SetCellValue(rows[r][c]);
            }
            using (var fs = File.Create(path)) book.Write(fs);

            DataTable table = null;
            // The export is expected to drop the empty row and number the kept rows from 0 in a
            // rowId column.
            ExcelHeper.ReadExcel_Address(path, ref table, 3, 2);

            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(new[] { "R1", "Jalan 1", "0" }, new[] { table.Rows[0]["收货单号"], table.Rows[0]["地址"], table.Rows[0]["rowId"] });
            Assert.Equal(new[] { "R2", "Jalan 2", "1" }, new[] { table.Rows[1]["收货单号"], table.Rows[1]["地址"], table.Rows[1]["rowId"] });
        }

        [Fact]
        public void DhlLabelPdfCarriesTheShipmentFromTheResponse()
        {
            string path = NewExportPath("dhl.pdf");
            var model = new V_WayBillLabelModel
            {
                WaybillNumber = "WB9", Marks = "MK", TrackNo = "JD0146", Weight = 2.5m, AssignedBranch = "KUL", PrimarySortingCode = "P1", SecondarySortingCode = "S2",
                Data = JObject.Parse("{\"pickupAddress\":{\"name\":\"Sender Co\"},\"shipmentItems\":[{\"productCode\":\"PDO\"}]}")
            };

            ExcelHeper.PrintWayBillFaceSheet_DHL(new UserSession { UserName = "tester" }, path, model);

            var reader = new PdfReader(path);
            // Page content is decoded as Windows-1252 bytes. Text drawn with PDF string literals
            // appears in parentheses, hence "(Sender Co)".
            string content = Encoding.GetEncoding(1252).GetString(reader.GetPageContent(1));
            Assert.Equal(1, reader.NumberOfPages);
            Assert.Contains("(Sender Co)", content);
            Assert.Contains("PDO", content);
        }

        [Fact]
        public void LiuXiangStatementListsEachWaybillAndTotals()
        {
            var model = new AccountStatementModel { v_WayBillModels = new List<V_WayBillModel>
            {
                new V_WayBillModel { CustomerName = "ACME", CreateDate = "2026-11-02 09:00:00", InsideNO = "IN7", Number = "WB1", Marks = "M1", QTY = 2,
                    ChargeVolume = "1.5", WWeight = 30m, CurrencyNumber = "MYR", UnitPrice = "100", Freight = 150m, TotalAmount = 170m },
                new V_WayBillModel { CustomerName = "ACME", Number = "WB2", QTY = 1, ChargeVolume = "0.5", WWeight = 5m, CurrencyNumber = "MYR", Freight = 50m, TotalAmount = 50m },
            } };
            string path = NewExportPath("liuxiang.xls");

            // Written to a .xls path, but the file is read back at the same name with .xlsx.
            ExcelHeper.ExportAccountStatement_LiuXiang(null, Template("AccountStatementTemplate_LiuXiang.xlsx"), path, model);

            var cell = Sheet(Path.ChangeExtension(path, ".xlsx"));
            Assert.Equal("TO : ACME", cell(2, 1));
            // Row 5 reads: sequence 1, date only, inside number and waybill joined by "/", marks,
            // quantity, volume, weight, currency, unit price, freight 150, the other charges
            // 170-150 = 20, and total 170. Column 4 is not checked.
            Assert.Equal(new[] { "1", "2026-11-02", "IN7/WB1", "M1", "2", "1.5", "30", "MYR", "100", "150", "20", "170" },
                new[] { 0, 1, 2, 3, 5, 6, 7, 8, 9, 10, 11, 12 }.Select(c => cell(5, c)));
            Assert.Equal("WB2", cell(6, 2));
            // Row 7 totals: quantity 2+1 = 3, volume 1.5+0.5 = 2, weight 30+5 = 35, freight 150+50
            // = 200, other charges 20+0 = 20, total 170+50 = 220.
            Assert.Equal(new[] { "3", "2", "35", "MYR", "200", "20", "220" }, new[] { 5, 6, 7, 8, 10, 11, 12 }.Select(c => cell(7, c)));
        }

        [Fact]
        public void JiaJiaTicketStatementGivesEachWaybillASheetOfItsChargesTotalledPerCurrency()
        {
            var model = new AccountStatementModel
            {
                v_WayBillModels = new List<V_WayBillModel> { new V_WayBillModel { Number = "WB1", CustomerNumber = "C9", QTY = 2 }, new V_WayBillModel { Number = "WB2", QTY = 1 } },
                v_ReceivableModels = new List<WaybillReceivableModel>
                {
                    new WaybillReceivableModel { Number = "WB1", ExpenseTypeName = "Freight", CurrencyNumber = "MYR", UnitPrice = 50m, Amount = 100m },
                    new WaybillReceivableModel { Number = "WB1", ExpenseTypeName = "Insurance", CurrencyNumber = "MYR", Amount = 20m },
                    new WaybillReceivableModel { Number = "WB2", ExpenseTypeName = "Freight", CurrencyNumber = "MYR", Amount = 30m },
                    new WaybillReceivableModel { Number = "WB2", ExpenseTypeName = "Tax", CurrencyNumber = "USD", Amount = 5m },
                }
            };
            string path = NewExportPath("jiajia.xlsx");

            // The final true asks for one sheet per waybill, with its charges listed from row 14.
            ExcelHeper.ExportAccountStatement_MitaZa(null, Template("拼柜票结账单英文版.xlsx"), path, model, new List<BankAccountModel>(), true);

            var first = Sheet(path);
            // Sheet 0 holds WB1: customer number, waybill, then one row per charge. The charge row
            // shows the waybill's quantity 2 and amount 100.
            Assert.Equal(new[] { "C9", "WB1", "Freight", "MYR", "2", "100", "Insurance" }, new[] { first(5, 1), first(7, 1), first(14, 0), first(14, 1), first(14, 2), first(14, 6), first(15, 0) });
            // The total on row 16 is 100+20 = 120 in a single currency, so it is written as a
            // plain number.
            Assert.Equal(new[] { "TOTAL", "120" }, new[] { first(16, 5), first(16, 6) });
            var second = Sheet(path, 1);
            // WB2 mixes currencies, so its total joins one currency-and-amount pair per currency:
            // MYR30 then USD5.
            Assert.Equal(new[] { "WB2", "30", "5", "TOTAL", "MYR30 USD5" }, new[] { second(7, 1), second(14, 6), second(15, 6), second(16, 5), second(16, 6) });
        }

        [Fact]
        public void JiaJiaMonthStatementSumsEachCurrencyInItsOwnColumn()
        {
            var model = new AccountStatementModel
            {
                v_WayBillModels = new List<V_WayBillModel> { new V_WayBillModel { Number = "WB1", CustomerName = "ACME" }, new V_WayBillModel { Number = "WB2" } },
                v_ReceivableModels = new List<WaybillReceivableModel>
                {
                    new WaybillReceivableModel { Number = "WB1", CurrencyNumber = "MYR", Amount = 100m },
                    new WaybillReceivableModel { Number = "WB1", CurrencyNumber = "USD", Amount = 5m },
                    new WaybillReceivableModel { Number = "WB2", CurrencyNumber = "MYR", Amount = 50m },
                }
            };
            string path = NewExportPath("jiajia-month.xlsx");

            ExcelHeper.ExportMonthAccountStatement_MitaZa(null, Template("拼柜月结账单.xlsx"), path, model, new List<BankAccountModel>());

            var cell = Sheet(path);
            // Each currency found gets its own subtotal column, starting at column 13, with the
            // heading on row 4.
            Assert.Equal(new[] { "Customer: ACME", "MYR Subtotal", "USD Subtotal" }, new[] { cell(3, 1), cell(4, 13), cell(4, 14) });
            Assert.Equal(new[] { "WB1", "MYR100", "USD5" }, new[] { cell(5, 1), cell(5, 13), cell(5, 14) });
            // WB2 has no USD charge, so its USD cell is never created and reads null.
            Assert.Equal(new[] { "WB2", "MYR50", "" }, new[] { cell(6, 1), cell(6, 13), cell(6, 14) ?? "" });
            // The totals row adds each column: MYR 100+50 = 150 and USD 5. The caption keeps its
            // trailing space.
            Assert.Equal(new[] { "TOTAL ", "MYR150", "USD5" }, new[] { cell(7, 12), cell(7, 13), cell(7, 14) });
        }

        [Fact]
        public void FanYaStatementPutsTheTotalAndTheBankAccountsUnderTheChargeRows()
        {
            var rows = new List<V_WayBillModel_WQ>
            {
                new V_WayBillModel_WQ { CustomerName = "ACME", WaybillNumber = "WB1", TrackNo = "T1", ExpenseTypeName = "运单运费", UnitPrice = 40m, ChargeVolume = 2m, QTY = 2,
                    Freight = 80m, CurrencyNumber = "MYR", StorageDate = new DateTime(2026, 11, 2) },
                new V_WayBillModel_WQ { CustomerName = "ACME", WaybillNumber = "WB1", ExpenseTypeName = "派送费", UnitPrice = 20m, ChargeVolume = 1m, QTY = 2,
                    Freight = 20m, CurrencyNumber = "MYR", StorageDate = new DateTime(2026, 11, 2) },
            };
            // The second account is whitespace only and is expected to add no line to the account
            // text.
            var banks = new List<BankAccountModel> { new BankAccountModel { BankDescribe = " Maybank 123 " }, new BankAccountModel { BankDescribe = " " } };
            string path = NewExportPath("fanya.xlsx");

            ExcelHeper.ExportAccountStatement_TALNEFEN(null, Template("泛亚账单模板.xlsx"), path, new AccountStatementModel(), rows, banks);

            var cell = Sheet(path);
            Assert.Equal("ACME", cell(5, 1));
            // Charge rows start at row 7, one per receivable line, with currency in column 11.
            Assert.Equal(new[] { "WB1", "T1", "运单运费", "MYR" }, new[] { cell(7, 0), cell(7, 1), cell(7, 5), cell(7, 11) });
            Assert.Equal(new[] { "派送费", "20" }, new[] { cell(8, 5), cell(8, 10) });
            // The totals row sits right after the charge rows, at 7+2 = 9, and holds 80+20 = 100
            // and its currency.
            Assert.Equal(new[] { "100", "MYR" }, new[] { cell(7 + rows.Count, 9), cell(7 + rows.Count, 10) });
            // Four rows below the totals comes the account text. It keeps the account's leading
            // space and loses its trailing one, and the blank account adds nothing.
            Assert.Equal("公司账户信息：\n Maybank 123", cell(11 + rows.Count, 0));
            Assert.Null(cell(12 + rows.Count, 0));
        }

        [Fact]
        public void SandaStatementGivesEachChargeARowInTheStatementCurrency()
        {
            var model = new AccountStatementModel { v_WayBillModels = new List<V_WayBillModel>
            {
                new V_WayBillModel { Id = 1, CustomerName = "ACME", Marks = "M1", ChargeVolume = "1.5", CurrencyNumber = "MYR" },
            } };
            dynamic freight = new System.Dynamic.ExpandoObject();
            // Charges are dynamic objects whose Id matches the waybill's Id 1. They carry the
            // charge name in FNAME, a calculation type and an exchange rate.
            freight.Id = 1L; freight.CurrencyNumber = "MYR"; freight.UnitPrice = 100m; freight.FNAME = "运费"; freight.Amount = 100m;
            freight.CalculateType = 1; freight.ExchangeRate = 1m; freight.ReciveRemarks = "r1";
            dynamic tax = new System.Dynamic.ExpandoObject();
            tax.Id = 1L; tax.CurrencyNumber = "CNY"; tax.UnitPrice = 10m; tax.FNAME = "税金"; tax.Amount = 10m;
            tax.CalculateType = 2; tax.ExchangeRate = 4m; tax.ReciveRemarks = "";
            string path = NewExportPath("sanda.xlsx");

            ExcelHeper.ExportAccountStatement_Midedor(null, Template("AccountStatementTemplate_Sanda.xlsx"), path, model, new List<object> { freight, tax });

            var cell = Sheet(path);
            Assert.Equal("TO : ACME", cell(7, 1));
            // The freight charge is on row 11: marks, volume, currency, name, unit price, and
            // amount 100 at a rate of 1, then the remark.
            Assert.Equal(new[] { "M1", "1.5", "MYR", "运费", "100", "100", "r1" }, new[] { 3, 6, 9, 11, 12, 13, 14 }.Select(c => cell(11, c)));
            // The tax charge has calculation type 2, so its amount is divided by the rate: 10 / 4
            // = 2.5 in the statement currency.
            Assert.Equal(new[] { "M1", "CNY", "税金", "10", "2.5" }, new[] { 3, 9, 11, 12, 13 }.Select(c => cell(12, c)));
            // The total on row 16 is 100 + 2.5, written with the waybill's currency in front.
            Assert.Equal("MYR102.5", cell(16, 13));
        }

        [Fact]
        public void SandaStatementCountsAZeroRateAsOneForADividedCharge()
        {
            var model = new AccountStatementModel { v_WayBillModels = new List<V_WayBillModel> { new V_WayBillModel { Id = 1, CustomerName = "ACME", CurrencyNumber = "MYR" } } };
            dynamic tax = new System.Dynamic.ExpandoObject();
            tax.Id = 1L; tax.CurrencyNumber = "CNY"; tax.UnitPrice = 10m; tax.FNAME = "税金"; tax.Amount = 10m;
            tax.CalculateType = 2; tax.ExchangeRate = 0m; tax.ReciveRemarks = "";
            string path = NewExportPath("sanda-zero.xlsx");

            ExcelHeper.ExportAccountStatement_Midedor(null, Template("AccountStatementTemplate_Sanda.xlsx"), path, model, new List<object> { tax });

            // The rate is 0, so the division uses 1 instead and the tax stays 10 / 1 = 10.
            Assert.Equal("10", Sheet(path)(11, 13));
        }

        [Fact]
        public void SharedStatementOfXinChengCountsAMissingChargeAsZeroAndTotalsTheRowsShown()
        {
            var model = new AccountStatementModel { v_WayBillModels = new List<V_WayBillModel>
            {
                new V_WayBillModel { CompanyName = "ACME Logistics", CustomerName = "ACME", CreateDate = "2026-11-02 09:00:00", InsideNO = "IN1", Number = "WB1", QTY = 3, Weight = 30m, ChargeVolume = "1.5", UnitPrice = "60",
                    CurrencyNumber = "MYR", Freight = 100m, Tax = 10m, PayCharge = 5m, DeliveryCharge = 20m, TotalAmount = 135m },
                new V_WayBillModel { CreateDate = "2026-11-03", Number = "WB2", QTY = 1, Weight = 5m, ChargeVolume = "0.5", UnitPrice = "100", Freight = 50m, InsuranceCost = 3m, TotalAmount = 60m },
            } };
            string path = NewExportPath("statement.xlsx");

            // The company set in the session decides which layout the shared export uses.
            ExcelHeper.ExportAccountStatement(new UserSession { LoginCompany = "鑫成" }, Template("AccountStatementTemplate.xlsx"), path, model);

            var cell = Sheet(path);
            // Row totals are summed from the charges rather than taken from TotalAmount. WB1 gives
            // 100+10+5+20 = 135. WB2 gives 50+3 = 53, with its missing charges counted as 0, even
            // though its TotalAmount is 60.
            Assert.Equal(new[] { "IN1/WB1", "3", "135", "WB2", "1", "53" }, new[] { cell(6, 1), cell(6, 3), cell(6, 12), cell(7, 1), cell(7, 3), cell(7, 12) });
            // Row 8 holds the currency and the sum of the rows shown, 135+53 = 188.
            Assert.Equal(new[] { "MYR", "188" }, new[] { cell(8, 11), cell(8, 12) });
        }

        [Fact]
        public void StatementsOfQiShengPutTheTotalsUnderTheirTableAtB12()
        {
            var model = new AccountStatementModel { v_WayBillModels = new List<V_WayBillModel>
            {
                new V_WayBillModel { CompanyName = "ACME Logistics", CustomerName = "ACME", CreateDate = "2026-11-02", Number = "WB1", Weight = 5m, ChargeVolume = "1", UnitPrice = "100", CurrencyNumber = "MYR", Freight = 100m },
            } };
            // The shared statement and the HaoXianLu one each place their own totals row.
            foreach (Action<UserSession, string, string, AccountStatementModel> export in new Action<UserSession, string, string, AccountStatementModel>[] { ExcelHeper.ExportAccountStatement, ExcelHeper.ExportAccountStatement_HXL })
            {
                string path = NewExportPath("statement.xlsx");

                export(new UserSession { LoginCompany = "骐盛" }, Template("AccountStatementTemplate.xlsx"), path, model);

                var cell = Sheet(path);
                // Row 11 holds the waybill and its freight 100; row 12 holds the currency and the
                // total 100.
                Assert.Equal(new[] { "WB1", "100", "MYR", "100" }, new[] { cell(11, 2), cell(11, 13), cell(12, 12), cell(12, 13) });
            }
        }

        [Fact]
        public void LeiXinStatementLeavesTheDateOfAnUnloadedWaybillBlank()
        {
            string template = BlankTemplate("LX_账单.xlsx");
            // Every fee is given as 0 so that only the freight and TotalAmount carry values.
            Func<string, string, V_WayBillModel> waybill = (insideNo, loadingDate) => new V_WayBillModel { InsideNO = insideNo, LoadingDate = loadingDate, Freight = 80m, PayCharge = 0m,
                InsuranceCost = 0m, CustomsClearanceFee = 0m, SpecialOperationFee = 0m, PackingCharge = 0m, FumigationCost = 0m, TotalAmount = 100m };
            var model = new AccountStatementModel { v_WayBillModels = new List<V_WayBillModel> { waybill("IN1", "2026-11-02 09:00:00"), waybill("IN2", null) } };
            string path = NewExportPath("lx.xlsx");

            ExcelHeper.ExportAccountStatement_LX(null, template, path, model);

            var cell = Sheet(path);
            // The loaded waybill shows only the date part of its loading date; the other leaves
            // the cell uncreated. Row 4 column 10 is TotalAmount 100+100 = 200.
            Assert.Equal(new[] { "2026-11-02", "IN1", "", "IN2", "200" }, new[] { cell(2, 0), cell(2, 1), cell(3, 0) ?? "", cell(3, 1), cell(4, 10) });
        }

        [Fact]
        public void JiBaoStatementTotalsTheChargesShownAndRoundsOnlyTheFooter()
        {
            var model = new AccountStatementModel { v_WayBillModels = new List<V_WayBillModel>
            {
                new V_WayBillModel { CreateDate = "2026-11-02", Number = "WB1", Weight = 1m, Freight = 10.4m, Tax = 2m, TotalAmount = 12.4m },
                new V_WayBillModel { CreateDate = "2026-11-03", Number = "WB2", Weight = 1m, Freight = 10.4m, PayCharge = 3m, TotalAmount = 13.4m },
            } };
            string path = NewExportPath("jibao.xlsx");

            ExcelHeper.ExportAccountStatement_JB(null, Template("AccountStatementTemplate.xlsx"), path, model);

            var cell = Sheet(path);
            // Column 12 holds each waybill's other charges: tax 2 for WB1 and pay charge 3 for
            // WB2.
            Assert.Equal(new[] { "WB1", "2", "WB2", "3" }, new[] { cell(6, 4), cell(6, 12), cell(7, 4), cell(7, 12) });
            // The footer rounds its sums: freight 10.4+10.4 = 20.8 shows 21, other charges 2+3 =
            // 5, and total 12.4+13.4 = 25.8 shows 26.
            Assert.Equal(new[] { "21", "5", "26" }, new[] { cell(8, 11), cell(8, 12), cell(8, 13) });
        }

        [Fact]
        public void XlStatementsCountEachChargeOnceAndTotalTheRmbRowsUnderTheGrandTotal()
        {
            var rows = new List<WaybillReceivableModel>
            {
                new WaybillReceivableModel { CustomerNumber = "C1", ReceivableId = 1, Number = "WB1", Weight = 5m, Volume = 1m, UnitPrice = 50m, CurrencyNumber = "MYR", Amount = 50m },
                new WaybillReceivableModel { CustomerNumber = "C1", ReceivableId = 2, Number = "WB2", Weight = 8m, Volume = 2m, UnitPrice = 50m, CurrencyNumber = "RMB", Amount = 100m },
            };
            // The Malaysian layout puts its rows at A7, the Indonesian one at A9.
            foreach (int top in new[] { 6, 8 })
            {
                string path = NewExportPath("xl.xlsx");

                // Both exports get the same two receivable lines; only the template and the first
                // row differ.
                if (top == 6) ExcelHeper.ExportAccountStatement_XL_ML(null, Template("AccountStatementTemplate_XL_ML.xlsx"), path, rows);
                else ExcelHeper.ExportAccountStatement_XL_YN(null, Template("AccountStatementTemplate_XL_YN.xlsx"), path, rows);

                var cell = Sheet(path);
                // Each line shows its amount in column 10 and 0 in column 11.
                Assert.Equal(new[] { "WB1", "50", "0", "WB2", "100", "0" }, new[] { cell(top, 3), cell(top, 10), cell(top, 11), cell(top + 1, 3), cell(top + 1, 10), cell(top + 1, 11) });
                // Three rows below the first line is the grand total 50+100 = 150. The row beneath
                // holds only the RMB line's 100.
                Assert.Equal(new[] { "150", "100" }, new[] { cell(top + 3, 10), cell(top + 4, 10) });
            }
        }

        [Fact]
        public void QsSendListKeepsEachWaybillsGoodsNameWhole()
        {
            var shipment = new ContainerSendWayBillModel { Marks = "M1", InsideNO = "IN1", WayBillCollection = new List<WayBillModel>
            {
                new WayBillModel { Number = "WB1", QTY = 2, GoodsName = "Shoes" },
                new WayBillModel { Number = "WB2", QTY = 1, GoodsName = "Bags" },
            } };

            string path = NewExportPath("qs.xlsx");

            // The last argument is the folder of the export path.
            var cell = Sheet(ExcelHeper.ExportSendList_QS(null, Template("SendListTemplate.xlsx"), path, new List<ContainerSendWayBillModel> { shipment }, Path.GetDirectoryName(path)));

            // One cell joins every waybill as number*quantity followed by its goods name, all
            // separated by commas.
            Assert.Equal("WB1*2,Shoes,WB2*1,Bags", cell(12, 6));
            // The carton total is 2+1 = 3.
            Assert.Equal("3 CTN", cell(16, 7));
        }

        [Fact]
        public void SendListTakesAShippingMarkLongerThanASheetName()
        {
            string mark = "ACME-TRADING-KUALA-LUMPUR-BRANCH-07";
            var shipment = new ContainerSendWayBillModel { Marks = mark, InsideNO = "IN1",
                WayBillCollection = new List<WayBillModel> { new WayBillModel { Number = "WB1", QTY = 2 } } };

            string path = ExcelHeper.ExportSendList(new UserSession { LoginCompany = "Acme" }, Template("SendListTemplate.xlsx"), NewExportPath("send.xlsx"), new List<ContainerSendWayBillModel> { shipment });

            using (var fs = File.OpenRead(path))
                Assert.Equal("ACME-TRADING-KUALA-LUMPUR-BRA-1", new XSSFWorkbook(fs).GetSheetName(0));
            // The full mark is still written into the sheet at row 5, column 7.
            Assert.Equal(mark, Sheet(path)(5, 7));
        }

        [Fact]
        public void MingSuSendListGivesAWaybillWithoutMarksItsOwnSheet()
        {
            var waybills = new List<WayBillModel>
            {
                new WayBillModel { Marks = "M1", Consignees = "Ali", QTY = 2, PayCharge = 10m },
                new WayBillModel { Consignees = "Siti", QTY = 3, PayCharge = 5m },
            };

            string path = ExcelHeper.ExportSendList_MINGSU(null, Template("SendListTemplate.xlsx"), NewExportPath("mingsu.xlsx"), waybills);

            using (var fs = File.OpenRead(path))
            {
                var book = new XSSFWorkbook(fs);
                // The waybill without marks gets a sheet named "Sheet" after the one named by its
                // mark.
                Assert.Equal(new[] { "M1", "Sheet" }, new[] { book.GetSheetName(0), book.GetSheetName(1) });
            }
            // The second sheet shows that waybill's consignee at row 4 and its quantity 3 at row
            // 11.
            Assert.Equal(new[] { "Siti", "3" }, new[] { Sheet(path, 1)(4, 1), Sheet(path, 1)(11, 3) });
        }

        [Fact]
        public void HsSendListTotalsTheLinesOfEachConsignment()
        {
            var consignment = new ContainerSendWayBillModel { Id = 7, Marks = "M1", WayBillVolumeCollection = new List<ContainerWayBillVolumeModel>
            {
                new ContainerWayBillVolumeModel { QTY = 2, Length = 100m, Width = 50m, Height = 40m, Weight = 5m },
                new ContainerWayBillVolumeModel { QTY = 1, Length = 50m, Width = 50m, Height = 50m, Weight = 3m },
            } };

            var cell = Sheet(ExcelHeper.ExportSendList_HS(null, Template("SendListTemplate.xlsx"), NewExportPath("hs.xls"), new List<ContainerSendWayBillModel> { consignment }));

            // Each line's volume is length × width × height ÷ 1,000,000 × quantity: 100×50×40 =
            // 200,000 gives 0.2, times 2 is 0.4; 50×50×50 gives 0.125, times 1.
            Assert.Equal(new[] { "0.4", "0.125" }, new[] { cell(6, 7), cell(7, 7) });
            // The consignment row sums quantity 2+1 = 3, volume 0.4+0.125 = 0.525, and weight 5+3
            // = 8, with weight not multiplied by quantity.
            Assert.Equal(new[] { "3", "0.525", "8" }, new[] { cell(8, 3), cell(8, 7), cell(8, 9) });
        }

        [Fact]
        public void LxCabinetListTakesAWaybillWithoutQuantityVolumeOrWeight()
        {
            var container = new ContainerSendModel { SendWayBillCollection = new List<SendWaybillModel>
            {
                new SendWaybillModel { Number = "WB1", CustNumer = "C1", QTY = 2, Volume = 1.5m, Weight = 10m },
                new SendWaybillModel { Number = "WB2", CustNumer = "C2" },
            } };

            var cell = Sheet(ExcelHeper.PrintCabinetList_LX(null, Template("CabinetListTemplate.xlsx"), NewExportPath("lx.xls"), container, false));

            Assert.Equal(new[] { "WB1", "2", "1.5", "10" }, new[] { cell(3, 1), cell(3, 4), cell(3, 5), cell(3, 6) });
            // WB2 has no quantity, volume or weight; it is still listed, with its quantity cell
            // left uncreated.
            Assert.Equal(new[] { "WB2", "C2", "" }, new[] { cell(4, 1), cell(4, 2), cell(4, 4) ?? "" });
        }

        [Fact]
        public void WaitShipExportListsAWaybillNotYetInTheWarehouse()
        {
            var waybills = new List<V_WayBillModel>
            {
                new V_WayBillModel { Number = "WB1", Marks = "M1", StorageDate = "2026-11-30 10:00:00", TotalQty = 2, TotalVolume = 0.5m, TotalWeight = 3m },
                new V_WayBillModel { Number = "WB2", Marks = "M2", TotalQty = 1, TotalVolume = 0.25m, TotalWeight = 1m },
            };

            var cell = Sheet(ExcelHeper.ExportWayBill_YH(null, Template("WaitShipTemplate.xlsx"), NewExportPath("waitship.xls"), waybills, null));

            Assert.Equal(new[] { "M1", "WB1", "2026-11-30" }, new[] { cell(1, 1), cell(1, 2), cell(1, 4) });
            // WB2 has no storage date, so column 4 is not created.
            Assert.Equal(new[] { "M2", "WB2", "" }, new[] { cell(2, 1), cell(2, 2), cell(2, 4) ?? "" });
            // The quantity total 2+1 = 3 is on row 3, column 7.
            Assert.Equal("3", cell(3, 7));
        }

        [Fact]
        public void StockListWithoutASessionUsesTheGeneralLayout()
        {
            var waybills = new List<V_WayBillModel>
            {
                new V_WayBillModel { Number = "WB1", Marks = "M1", StorageDate = "2026-11-30 10:00:00", QTY = 2, Volume = 0.5m, Weight = 3m, ExpressNo = "E1", Size = "50*40*30*2，" },
                new V_WayBillModel { Number = "WB2", Marks = "M2", StorageDate = "2026-11-29", QTY = 1, Volume = 0.25m, Weight = 1m },
            };

            var cell = Sheet(ExcelHeper.PrintStockList(null, Template("WaitShipTemplate.xlsx"), NewExportPath("stock.xls"), waybills, null));

            // Row 1 shows the storage date's date part, the express number, and the size text
            // exactly as given.
            Assert.Equal(new[] { "WB1", "M1", "2026-11-30", "2", "E1", "50*40*30*2，" }, new[] { 1, 2, 3, 5, 8, 10 }.Select(c => cell(1, c)));
            // Totals on row 3: quantity 2+1 = 3, volume 0.5+0.25 = 0.75, weight 3+1 = 4.
            Assert.Equal(new[] { "3", "0.75", "4" }, new[] { cell(3, 5), cell(3, 6), cell(3, 7) });
        }

        [Fact]
        public void WdCountingCabinetListsTotalFractionalVolumesAndWeights()
        {
            var lines = new DataTable();
            foreach (string column in new[] { "FQTY", "FVOLUME", "FWEIGHT" }) lines.Columns.Add(column, typeof(decimal));
            // Three identical lines of quantity 1, volume 0.3 and weight 1.5, so the fractional
            // sums can be checked.
            for (int i = 0; i < 3; i++) lines.Rows.Add(1m, 0.3m, 1.5m);
            var session = new UserSession { LoginCompany = "威达" };
            var model = new InsideNOCollectionModel();
            // The first list reads its lines from the second table of the set, the new one from a set of their own.
            var withLines = new DataSet();
            withLines.Tables.Add(new DataTable());
            // A DataTable can belong to only one DataSet, so the first set takes a copy and the
            // second takes the table itself.
            withLines.Tables.Add(lines.Copy());
            var linesOnly = new DataSet();
            linesOnly.Tables.Add(lines);

            foreach (string saved in new[] { ExcelHeper.PrintCountingCabinetList_WD(session, Template("CountingCabinetListTemplate.xlsx"), NewExportPath("wd.xls"), withLines, model),
                ExcelHeper.PrintCountingCabinetList_WDNEW(session, Template("CountingCabinetListTemplate.xlsx"), NewExportPath("wdnew.xls"), withLines, model, linesOnly) })
            {
                var cell = Sheet(saved);
                // Both exports put the totals on row 11: 3×1 = 3, 3×0.3 = 0.9, 3×1.5 = 4.5.
                Assert.Equal(new[] { "3", "0.9", "4.5" }, new[] { cell(11, 0), cell(11, 1), cell(11, 2) });
            }
        }

        [Fact]
        public void CbPickingLabelListsAParcelNotYetStoredAndPrintsNoArrivalTime()
        {
            var waybill = new WaybillPickingModel { CompanyName = "ACME", Number = "WB1", Remarks = "", ExpressCollection = new List<WayBillExpressModel>
            {
                new WayBillExpressModel { ExpressNO = "E1", StorageDate = "11/30/2026 10:00:00" },
                new WayBillExpressModel { ExpressNO = "E2" },
            } };
            string path = NewExportPath("cb.pdf");

            // A .pdf path is given, and the workbook is read back at the same name with .xlsx.
            ExcelHeper.ExportPickingLabel_CB(null, Template("PickingLabelTemplate.xlsx"), path, new List<WaybillPickingModel> { waybill });

            var cell = Sheet(Path.ChangeExtension(path, ".xlsx"));
            // Remarks are empty, so row 7 column 0 stays uncreated. E1 shows only the date part of
            // its storage date; E2, never stored, is listed with no time.
            Assert.Equal(new[] { "", "E1", "11/30/2026", "E2", "" }, new[] { cell(7, 0) ?? "", cell(10, 1), cell(10, 4), cell(11, 1), cell(11, 4) ?? "" });
        }

        [Fact]
        public void CustomsDeclarationListSumsAWholeLineThatHasNoWeight()
        {
            var lines = new List<WayBillVolumeModel>
            {
                new WayBillVolumeModel { CustomerName = "ACME", IsFullVolume = "1", PCS = 3, QTY = 2, Volume = 0.5m },
                new WayBillVolumeModel { CustomerName = "ACME", PCS = 1, QTY = 3, Volume = 0.1m, Weight = 2m },
            };

            var cell = Sheet(ExcelHeper.PrintCustomsDeclarationList(null, Template("CustomsDeclarationListTemplate.xlsx"), NewExportPath("customs.xls"), lines));

            // The whole-volume line with no weight leaves its weight cell uncreated. The second
            // line's weight is 2 × quantity 3 = 6.
            Assert.Equal(new[] { "", "6" }, new[] { cell(2, 7) ?? "", cell(3, 7) });
            // Totals: quantity 2+3 = 5, weight 6, and volume 0.5 taken whole plus 0.1×3 = 0.8.
            Assert.Equal(new[] { "5", "6", "0.8" }, new[] { cell(4, 5), cell(4, 7), cell(4, 12) });
        }

        [Fact]
        public void JcCustomsDeclarationListTakesTheLinesValueWhenTheWaybillHasNone()
        {
            var waybill = new JCWayBillModel { Number = "WB1", waybillPhotoModel = new List<WaybillPhotoModel>(),
                wayBillDetailModel = new List<JCWayBillDetailModel> { new JCWayBillDetailModel { QTY_V = 1, ActualDeclaredValue = 12.5m, ActualPayment = 7m } } };

            var cell = Sheet(ExcelHeper.PrintCustomsDeclarationList_JC(null, Template("JCCustomsDeclarationListTemplate.xlsx"), NewExportPath("jc.xls"), new List<JCWayBillModel> { waybill }));

            // The waybill has no value of its own, so the line's declared value 12.5 and payment 7
            // are shown.
            Assert.Equal(new[] { "WB1", "12.5", "7" }, new[] { cell(1, 1), cell(1, 14), cell(1, 18) });
        }

        [Fact]
        public void CabinetReportConvertsTheFreightAtTheContainerRateAndEachFeeAtItsOwn()
        {
            string template = BlankTemplate("cabinet-template.xlsx");
            var container = new V_ContainerModel
            {
                ExchangeRate = 5m,
                WayBillCollection = new List<ContainerWayBillVolumeModel> { new ContainerWayBillVolumeModel { InsideNO = "IN1", Number = "WB1", QTY = 1,
                    BillingMethod = "1", UnitPrice = 100m, ChargeVolume = 1m, Volume = 1m, TVolume = 1m, Weight = 1m, TWeight = 1m, CurrencyNumber = "MYR" } },
                FeeCollection = new List<ContainerFeeModel> { new ContainerFeeModel { FeeTypeName = "清关费", CurrencyName = "MYR", CurrencyNumber = "MYR", Amount = 20m, ExchangeRate = 4m } }
            };

            var cell = Sheet(ExcelHeper.ExportCabinetReport(null, template, NewExportPath("cabinet.xls"), container, false));

            // Among the expected values, 20 is the freight 100×1 ÷ 5 at the container rate, and 5
            // is the fee 20 ÷ 4 at its own rate.
            Assert.Equal(new[] { "15", "5", "20", "5" }, new[] { cell(13, 1), cell(13, 3), cell(14, 1), cell(15, 1) });
        }
    }
}
