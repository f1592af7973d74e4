/*
 * Exercises the waybill data helpers against a test run where no SQL Server answers. Each test
 * first feeds inputs that must be refused with a specific message. It then feeds inputs that pass
 * every check and expects a SqlException or a connection-failure message, which shows the call got
 * as far as the query. A few tests need no database at all: volume maths, total-amount tolerance,
 * XML escaping, SQL text building and sign checks.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.Model;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Waybills, second half: the checks before the query, then the query up to the database (none listens here).
    /// </summary>
    public class Waybills2Tests
    {
        /// <summary>
        /// Both rows must be refused with the same message: a missing line Id fails, and so does a
        /// waybill Id of zero. Zero is treated like a missing value, not as a real key.
        /// </summary>
        [Theory]
        [InlineData(null, 5L)]
        [InlineData(3L, 0L)]
        public void DeleteWayBillInvoiceNeedsTheLineAndTheWaybill(long? id, long? wayBillId)
        {
            // The message check is a substring match, so extra wording around the expected text
            // does not fail the test.
            var ex = Assert.Throws<Exception>(() => WayBillDALHelper.DeleteWayBillInvoice(new UserSession(), new WayBillDeclareModel { Id = id, WayBillId = wayBillId }));
            Assert.Contains("订单Id不允许为空", ex.Message);
        }

        [Fact]
        public void WayBillInvoiceIsReadFromTheDatabase()
        {
            // A SqlException here means the read went straight to the database with no validation
            // on WayBillId.
            Assert.Throws<SqlException>(() => WayBillDALHelper.QueryWayBillInvoice(new WayBillDeclareModel { WayBillId = 7 }));
        }

        [Fact]
        public void WayBillUploadFileChecksItsInputBeforeTheDatabase()
        {
            // The first call sets neither WaybillId nor WaybillNumber. The second sets only
            // WaybillId, so it gets past the identity check and is refused for having no files.
            Assert.Contains("运单Id或运单号", Assert.Throws<Exception>(() => WayBillDALHelper.WayBillUploadFile(new UserSession(), new WaybillPhotoModel())).Message);
            Assert.Contains("请传入文件", Assert.Throws<Exception>(() => WayBillDALHelper.WayBillUploadFile(new UserSession(), new WaybillPhotoModel { WaybillId = 1 })).Message);
            // delete-only mode needs no files and goes on to the waybill look-up
            Assert.Throws<SqlException>(() => WayBillDALHelper.WayBillUploadFile(new UserSession(), new WaybillPhotoModel { WaybillNumber = "W1", FormNO = "删除" }));
        }

        [Fact]
        public void SetWaybillMoneyWritesTheFeeRow()
        {
            // The inputs are valid, so the call must reach the fee write, and the test's only sign
            // of that is the SqlException.
            Assert.Throws<SqlException>(() => WayBillDALHelper.SetWaybillMoney(new SetWayBillMoneyModel { Type = "实际成本", Money = 10m, WayBillId = 3 }, new UserSession()));
        }

        [Theory]
        [InlineData(100.40, true)]
        [InlineData(102.10, false)]
        public void TotalAmountMustMatchTheFeesWithinOne(double freight, bool accepted)
        {
            // fees: freight + tax 5 - preferential 4 = freight + 1, stored total 101
            var waybill = new WayBillModel { Freight = (decimal)freight - 1m, Tax = 5m, PreferentialAmount = 4m, TotalAmount = 101m };
            // Record.Exception returns null when nothing is thrown, so acceptance means the call
            // finished without an exception. With 100.40 the fees sum to 100.40, which is 0.60 off
            // the stored 101 and accepted. With 102.10 they sum to 102.10, which is 1.10 off and
            // refused.
            var ex = Record.Exception(() => WayBillDALHelper.CalculationTotalAmount(waybill));
            Assert.Equal(accepted, ex == null);
        }

        [Fact]
        public void StatementNeedsReceivablesAndABankAccount()
        {
            // The checks run in order: receivable Ids come first, then the bank account. Only when
            // both are set does the call reach the database.
            Assert.Contains("请选择应收单", Assert.Throws<Exception>(() => WayBillDALHelper.GenerateStatementInfo(new BatchReceivable(), new UserSession())).Message);
            Assert.Contains("银行账户", Assert.Throws<Exception>(() => WayBillDALHelper.GenerateStatementInfo(new BatchReceivable { ReceivableIds = "1,2" }, new UserSession())).Message);
            Assert.Throws<SqlException>(() => WayBillDALHelper.GenerateStatementInfo(new BatchReceivable { ReceivableIds = "1,2", BankAccount = "3" }, new UserSession()));
        }

        [Fact]
        public void AddressImportReadsTheSheetThenGoesToTheDatabase()
        {
            // the import folder setting is empty here, so the file is looked for under the working folder
            var book = new NPOI.XSSF.UserModel.XSSFWorkbook();
            // Row 0 holds the seven column headings and row 1 one data line, with W001 under the
            // first heading and v1 to v6 under the rest.
            var sheet = book.CreateSheet("Sheet1");
            string[] head = { "收货单号", "收货人", "电话", "省", "市", "邮编", "地址" };
            for (int i = 0; i < head.Length; i++)
            {
                (sheet.GetRow(0) ?? sheet.CreateRow(0)).CreateCell(i).SetCellValue(head[i]);
                (sheet.GetRow(1) ?? sheet.CreateRow(1)).CreateCell(i).SetCellValue(i == 0 ? "W001" : "v" + i);
            }
            // The using block closes the file before the import reads it, so the importer can open
            // it.
            using (var file = File.Create("wb2-address.xlsx")) book.Write(file);
            // The missing file is reported with its own message before any database work. The
            // written file passes parsing and fails only at the query.
            Assert.Contains("找不到上传文件", Assert.Throws<Exception>(() => ImportTool.ImportWayBill_Address(new UserSession(), new ImportWayBillModel { FilePath = "missing.xlsx" })).Message);
            Assert.Throws<SqlException>(() => ImportTool.ImportWayBill_Address(new UserSession(), new ImportWayBillModel { FilePath = "wb2-address.xlsx" }));
        }

        [Fact]
        public void GroupsAreReadFromTheDatabase()
        {
            // a blank status is no filter
            Assert.Throws<SqlException>(() => WayBillDALHelper.QueryGroup(new GroupModel { Status = "" }));
        }

        [Fact]
        public void ReceivableBatchNeedsRowsThenReadsTheWaybillsFreight()
        {
            // An empty batch is not thrown. It comes back as a response whose msg holds the
            // refusal, so callers must check msg rather than catch.
            Assert.Equal("请传入要添加的费用信息", WayBillDALHelper.BatchModifyReceivableInfo(new BatchReceivables(), new UserSession()).msg);
            var rows = new BatchReceivables { Receivables = new List<ReceivableData> { new ReceivableData { WayBillId = 4, CustomerId = 2 } } };
            // A single row with a waybill and a customer passes the checks and reaches the freight
            // read.
            Assert.Throws<SqlException>(() => WayBillDALHelper.BatchModifyReceivableInfo(rows, new UserSession()));
        }

        [Fact]
        public void InvoiceXmlExportReportsAFailureThroughItsMessage()
        {
            // A failure is reported through the out parameter rather than thrown, so the test only
            // asks that msg is non-empty after the call.
            WayBillDALHelper.GenerateXml_WayBillInvoice(new UserSession(), new List<V_WayBillModel> { new V_WayBillModel { BillId = "9" } }, out string msg);
            Assert.False(string.IsNullOrEmpty(msg));
        }

        [Fact]
        public void DeliveryOrderXmlStaysWellFormedWithAnAmpersandInTheCustomerName()
        {
            // The customer name holds an ampersand and double quotes. Both must be escaped in the
            // generated text for XDocument.Parse to succeed.
            var order = new ContainerSendWayBillModel { DeliveryNo = "DO-1", ExportDoDate = "2026-12-01", Marks = "CO-M1", CustomerName = "A&B \"Trading\"" };
            // Single() also asserts that a one-line order yields exactly one ROW element.
            var row = System.Xml.Linq.XDocument.Parse(WayBillDALHelper.GetXml_WayBill(order, 1)).Descendants("ROW").Single();
            // Reading the attribute back unescapes it, so equality with the raw name proves the
            // escaping round-trips.
            Assert.Equal("A&B \"Trading\"", (string)row.Attribute("CODE"));
        }

        [Fact]
        public void CarrierTrackQueryReportsAnUnreachableService()
        {
            // No exception escapes when the carrier cannot be reached. The failure comes back as
            // code 1 with a fixed message.
            var response = WayBillDALHelper.GetWayBillTrack(new V_WayBillModel { TrackNo = "T1", SupplierCode = "YAMEI" });
            Assert.Equal(1, response.code);
            Assert.Equal("请求接口时出现错误", response.msg);
        }

        [Theory]
        [InlineData("0", 0.12)]
        [InlineData("1", 0.06)]
        public void VolumeCountsThePiecesUnlessTheLineIsFullVolume(string fullVolume, double volume)
        {
            // 50 × 40 × 30 gives 60000, and the expected 0.06 is that value divided by 1,000,000.
            // With IsFullVolume "0" it is multiplied by QTY 2 to give 0.12. With "1" the piece
            // count is ignored.
            var line = WayBillDALHelper.CalculateVolume(new WayBillVolumeModel { Length = 50, Width = 40, Height = 30, QTY = 2, IsFullVolume = fullVolume });
            Assert.Equal((decimal)volume, line.Volume);
        }

        [Fact]
        public void SettingFeesChecksTheWaybillInTheDatabase()
        {
            // Freight equals TotalAmount here, so the fee checks pass and the waybill look-up
            // reaches the database.
            Assert.Throws<SqlException>(() => WayBillDALHelper.SetWayBillExpenses(new WayBillModel { Id = 5, Freight = 10m, TotalAmount = 10m }, new UserSession()));
        }

        [Fact]
        public void FreightListCountTakesADateAndReleaseNumberWithoutAFormNumber()
        {
            int count = 0;
            // Platform "count" makes the call return the built SQL in a row's platform field
            // instead of running it, so the text can be checked without a server.
            var rows = WayBillDALHelper.QueryWayBillUpdateFreight(new UserSession { LoginCompany = "好线鹿" },
                new V_WayBillModel { platform = "count", BegEndDate = "2024-01-01 - 2024-01-31", InsideNO = "C1" }, ref count);
            // Assert.Single also checks that exactly one row comes back in this mode.
            string sql = Assert.Single(rows).platform;
            // the release-number filter reads alias e, which the count query must join
            Assert.Contains("e.InsideNO like '%C1%'", sql);
            // Without this join the InsideNO filter would point at an alias the count query never
            // defines.
            Assert.Contains("T_SAL_WAYBILL_STATISTICS) e on", sql);
        }
    

        [Fact]
        public void VolumeLinesNeedTheirWaybillThenGoToTheDatabase()
        {
            var session = new UserSession { UserId = 1 };
            // Each operation is tried twice. Without WaybillId it is refused, and with it the call
            // goes to the database, so WaybillId is the required key for deleting, clearing and
            // modifying volume lines.
            Assert.Contains("订单Id不允许为空", Assert.Throws<Exception>(() => WayBillDALHelper.DeleteWayBillVolume(session, new WayBillVolumeModel { Id = 3 })).Message);
            Assert.Throws<SqlException>(() => WayBillDALHelper.DeleteWayBillVolume(session, new WayBillVolumeModel { Id = 3, WayBillId = 5 }));
            Assert.Contains("订单Id不允许为空", Assert.Throws<Exception>(() => WayBillDALHelper.ClearWayBillVolume(session, new WayBillVolumeModel())).Message);
            Assert.Throws<SqlException>(() => WayBillDALHelper.ClearWayBillVolume(session, new WayBillVolumeModel { WayBillId = 5 }));
            Assert.Contains("运单号不可为空", Assert.Throws<Exception>(() => WayBillDALHelper.ModifyWayBillCVolume(new WayBillVolumeModel { Id = 3 })).Message);
            Assert.Throws<SqlException>(() => WayBillDALHelper.ModifyWayBillCVolume(new WayBillVolumeModel { Id = 3, WayBillId = 5, Volume = 1m }));
        }

        [Fact]
        public void CompletingWaybillsNeedsIdsOrExpressNumbers()
        {
            var session = new UserSession { UserId = 1 };
            // An empty IdCollection is refused by both variants, each with its own message.
            Assert.Contains("Id不允许为空", Assert.Throws<Exception>(() => WayBillDALHelper.UpdateCompleteWayBill(session, new ForbiddenModel { IdCollection = new List<string>() })).Message);
            Assert.Throws<SqlException>(() => WayBillDALHelper.UpdateCompleteWayBill(session, new ForbiddenModel { IdCollection = new List<string> { "5" }, Status = 1 }));
            Assert.Contains("运单号不允许为空", Assert.Throws<Exception>(() => WayBillDALHelper.UpdateCompleteWayBillByApi(session, new ForbiddenModel { IdCollection = new List<string>() })).Message);
            // the API names the parcels by express number, letters included
            Assert.Throws<SqlException>(() => WayBillDALHelper.UpdateCompleteWayBillByApi(session, new ForbiddenModel { IdCollection = new List<string> { "SF123" } }));
        }
    

        [Fact]
        public void EntWaybillTakesOnlyItsShippingMethodsThenReadsTheGoodsNature()
        {
            var waybill = new V_WayBillModel { GoodsName = "g", Marks = "m", Consignees = "c", Tel = "1", Address = "a", Postcode = "1", ShippingMethodName = "海运 大包", GoodsNatureName = "PH" };
            // The method name is matched exactly, so the space in 海运 大包 makes it unknown and the
            // error quotes the name as given.
            Assert.Contains("没有找到名称为海运 大包的运输方式", Assert.Throws<Exception>(() => WayBillDALHelper.AddWayBillByExternal_ENT(new UserSession(), waybill)).Message);
            waybill.ShippingMethodName = "海运大包";
            // ThrowsAny also accepts exception types derived from SqlException.
            Assert.ThrowsAny<SqlException>(() => WayBillDALHelper.AddWayBillByExternal_ENT(new UserSession(), waybill));
        }
    

        [Fact]
        public void InterceptListNeedsNumberReasonAndCreatorThenGoesToTheDatabase()
        {
            // The checks run in order: reason first, then creator Id. Each call adds the next
            // field so that only the next check can fail.
            Assert.Contains("请写明原因", Assert.Throws<Exception>(() => WayBillTwoDALHelper.InsertInterceptWaybill(new UserSession(), new InterceptWaybillModel { WaybillNumber = "W1" })).Message);
            Assert.Contains("请传入创建人Id", Assert.Throws<Exception>(() => WayBillTwoDALHelper.InsertInterceptWaybill(new UserSession(), new InterceptWaybillModel { WaybillNumber = "W1", Reason = "r" })).Message);
            var ex = Assert.Throws<Exception>(() => WayBillTwoDALHelper.InsertInterceptWaybill(new UserSession(), new InterceptWaybillModel { WaybillNumber = "W1\r\nW2", Reason = "r", CreateUserId = 1 }));
            // Only the first line of the message is compared, since more lines may follow it. A
            // number spanning two lines is accepted by the checks.
            Assert.Equal(Database.ConnectFailure(), ex.Message.Split('\n')[0]);
            // The query wraps its database error in a message that starts with a fixed prefix
            // rather than letting the SqlException through.
            Assert.StartsWith("查询失败,错误：", Assert.Throws<Exception>(() => WayBillTwoDALHelper.QueryInterceptWaybill(new UserSession(), new InterceptWaybillModel { WaybillNumber = "W1" })).Message);
        }

        [Fact]
        public void InterceptAndRemarkEditsNeedTheirIds()
        {
            // Delete needs a list of Ids, while modify and remark-update need a single Id above
            // zero. An Id of 0 counts as missing.
            Assert.Contains("请传入Ids", Assert.Throws<Exception>(() => WayBillTwoDALHelper.DeletInterceptWaybill(new UserSession(), new InterceptWaybillModel())).Message);
            Assert.Contains("请传入Id", Assert.Throws<Exception>(() => WayBillTwoDALHelper.ModifyInterceptWaybill(new UserSession(), new InterceptWaybillModel { Id = 0 })).Message);
            Assert.Contains("请传入Id", Assert.Throws<Exception>(() => WayBillTwoDALHelper.UpdateWaybillRemark(new UserSession(), new UpdateWaybillRemark())).Message);
            string connect = Database.ConnectFailure();
            // Once their Ids are set, all three calls fail with a message that starts with the
            // shared connection-failure text.
            Assert.StartsWith(connect, Assert.Throws<Exception>(() => WayBillTwoDALHelper.DeletInterceptWaybill(new UserSession(), new InterceptWaybillModel { Ids = new List<long> { 1 } })).Message);
            Assert.StartsWith(connect, Assert.Throws<Exception>(() => WayBillTwoDALHelper.ModifyInterceptWaybill(new UserSession(), new InterceptWaybillModel { Id = 1, Reason = "r" })).Message);
            Assert.StartsWith(connect, Assert.Throws<Exception>(() => WayBillTwoDALHelper.UpdateWaybillRemark(new UserSession(), new UpdateWaybillRemark { Id = 1, Remarks = "r" })).Message);
        }

        [Fact]
        public void SeeImageTakesOnlyASignMadeInTheLastTenMinuteBuckets()
        {
            // This call runs before any sign is built or checked, so the configuration it sets up
            // is in place for every call below.
            MonoWebConfig.Keep();
            // A fixed sign that matches no current bucket is refused as expired.
            var stale = Assert.Throws<Exception>(() => WayBillTwoDALHelper.SeeImage(new UserSession(), new SeeImageModel { WaybillNumber = "W1", Sign = "0000000000" }));
            Assert.Contains("请求过期请重新查询", stale.Message);
            // a sign made without the configured key is refused
            string keyless = WayBillTwoDALHelper.GetMd5(WayBillTwoDALHelper.GetTenMinuteBucket() + "W1").Substring(0, 10);
            Assert.Contains("请求过期", Assert.Throws<Exception>(() => WayBillTwoDALHelper.SeeImage(new UserSession(), new SeeImageModel { WaybillNumber = "W1", Sign = keyless })).Message);
            // a sign made now passes, and the waybill is looked up as the WeChat reply does
            var ex = Assert.Throws<Exception>(() => WayBillTwoDALHelper.SeeImage(new UserSession(), new SeeImageModel { WaybillNumber = "W1", Sign = WayBillTwoDALHelper.CreateSeeImageSign("W1") }));
            Assert.StartsWith("查询失败,错误：", ex.Message);
            // This rules out the expiry refusal as the cause, so the failure really comes from the
            // query step.
            Assert.DoesNotContain("请求过期", ex.Message);
        }
    }
}
