using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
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
    /// The excel part: ExcelHeper exports run on rows made here, from the templates shipped in src/ExportFile.
    /// </summary>
    public class ExcelTests
    {
        private static string Template(string name)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Backend.sln"))) dir = dir.Parent;
            return Path.Combine(dir.FullName, "src", "ExportFile", "Template", name);
        }

        private static string NewExportPath(string fileName)
        {
            var dir = Path.Combine(Path.GetTempPath(), "excel-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, fileName);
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

            string saved = ExcelHeper.PrintUnloadingList_MF(null, Template("UnloadingListTemplate.xlsx"), NewExportPath("unloading.xls"), container);

            Assert.EndsWith("unloading.xlsx", saved);
            using (var fs = File.OpenRead(saved))
            {
                var sheet = new XSSFWorkbook(fs).GetSheetAt(0);
                string Cell(int r, int c) => sheet.GetRow(r)?.GetCell(c)?.ToString();
                Assert.Equal("No:IN001    2026-12-01装柜    柜号：CNTR9    封号：SEAL7", Cell(0, 0));
                Assert.Equal(new[] { "1", "WB1", "M-1", "1.25", "3", "Shoes", "10.5", "2026-11-30", "Ali", "0123", "Kuala Lumpur" },
                    new[] { Cell(2, 0), Cell(2, 1), Cell(2, 2), Cell(2, 3), Cell(2, 4), Cell(2, 5), Cell(2, 6), Cell(2, 8), Cell(2, 9), Cell(2, 10), Cell(2, 11) });
                Assert.Equal("WB2", Cell(3, 1));
                Assert.Equal("2", Cell(3, 4));
                Assert.Equal("5", Cell(5, 4));
                Assert.Equal("2", Cell(5, 3));
                Assert.Equal("14.5", Cell(5, 6));
            }
        }

        [Fact]
        public void AddressSheetReadSkipsEmptyRowsAndNumbersTheRest()
        {
            string path = NewExportPath("address.xlsx");
            var book = new XSSFWorkbook();
            var sheet = book.CreateSheet("Sheet1");
            sheet.CreateRow(0).CreateCell(0).SetCellValue("收货地址导入");
            string[][] rows = { new[] { "收货单号", "地址" }, new[] { "R1", "Jalan 1" }, new[] { "", "" }, new[] { "R2", "Jalan 2" } };
            for (int r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(3 + r);
                for (int c = 0; c < 2; c++) if (rows[r][c] != "") row.CreateCell(c).SetCellValue(rows[r][c]);
            }
            using (var fs = File.Create(path)) book.Write(fs);

            DataTable table = null;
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
            string content = Encoding.GetEncoding(1252).GetString(reader.GetPageContent(1));
            Assert.Equal(1, reader.NumberOfPages);
            Assert.Contains("(Sender Co)", content);
            Assert.Contains("PDO", content);
        }
    }
}
