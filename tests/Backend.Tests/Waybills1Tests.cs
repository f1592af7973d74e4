/*
 * Waybill helpers are tested in the same two steps each time. First, inputs that break a rule must
 * throw a plain Exception whose message contains a fixed fragment. Then valid inputs must go on
 * until the database call, shown by a SqlException. Where a helper wraps that failure, only the
 * message's first line is compared with Database.ConnectFailure(). A few helpers answer with a
 * false, an empty list or a response code instead of throwing, and those results are checked
 * directly. The last test reads back generated SQL instead of running it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.Model;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Waybills, first half: the checks before the query, then the query up to the database (none listens here).
    /// </summary>
    public class Waybills1Tests
    {
        [Fact]
        public void CreatingAWaybillGoesToTheDatabase()
        {
            var waybill = new WayBillModel { Number = "WB1", Marks = "M1", CustomerId = 1 };
            // ThrowsAny is used because the failure may come back wrapped; only the message's
            // first line is compared, since more lines may follow.
            var ex = Assert.ThrowsAny<Exception>(() => WayBillDALHelper.AddWayBill(new UserSession { UserId = 1, LoginCompany = "T" }, waybill));
            // the waybill is saved in one transaction: the connection's own failure comes back as it is
            Assert.Equal(Database.ConnectFailure(), ex.Message.Split('\n')[0]);
        }

        [Fact]
        public void EditingAWaybillWithoutASessionGoesToTheDatabase()
        {
            // the group waybill save calls this with no session
            Assert.ThrowsAny<SqlException>(() => WayBillDALHelper.ModifyWayBill(new WayBillModel { Id = 5, PortId = 1, Postcode = "50000", Marks = "m1" }));
        }

        [Fact]
        public void ShippingMarksEditNeedsTheKeyThenGoesToTheDatabase()
        {
            // Without an Id the edit is refused with a message naming the primary key; Id 3 is
            // enough to reach the database.
            var ex = Assert.Throws<Exception>(() => WayBillDALHelper.ModifyShippingMarks(new ShippingMarksModel { Number = "m1" }));
            Assert.Contains("主键", ex.Message);
            Assert.Throws<SqlException>(() => WayBillDALHelper.ModifyShippingMarks(new ShippingMarksModel { Id = 3, Number = "m1" }));
        }

        [Fact]
        public void ShippingMarksDeleteAndForbidNeedIds()
        {
            // Id 0 counts as missing for delete, and an empty IdCollection counts as missing for
            // forbid.
            Assert.Contains("ID", Assert.Throws<Exception>(() => WayBillDALHelper.DeleteShippingMarks(new ShippingMarksModel { Id = 0 }, new UserSession())).Message);
            Assert.Contains("Id", Assert.Throws<Exception>(() => WayBillDALHelper.ForbiddenShippingMarks(new UserSession(), new ForbiddenModel { IdCollection = new List<string>() })).Message);
        }

        [Fact]
        public void WaybillListsAndDetailsAreReadFromTheDatabase()
        {
            Assert.Throws<SqlException>(() => WayBillDALHelper.QueryShippingMarks(new ShippingMarksModel { Keywords = "A1" }));
            Assert.Throws<SqlException>(() => WayBillDALHelper.QueryWayBillPayment(new V_WayBillModel { Marks = "A1" }));
            Assert.Throws<SqlException>(() => WayBillDALHelper.CheckWayBillMarksComplete(new UserSession(), new WayBillModel { Marks = "A1" }));
        }

        [Fact]
        public void InvoiceAndDetailQueriesRejectAnEmptySelection()
        {
            // An empty selection list is refused, and a waybill number of only whitespace counts
            // as missing.
            Assert.Contains("请先选择数据", Assert.Throws<Exception>(() => WayBillDALHelper.QueryWaybillInvoice_Exteam(new UserSession(), new List<V_WayBillModel>())).Message);
            Assert.Contains("请传入运单号", Assert.Throws<Exception>(() => WayBillDALHelper.QueryGroupWayBillDetailById_dy(" ")).Message);
        }

        [Fact]
        public void WaybillFeeRowReportsFalseWhenTheDatabaseIsDown()
        {
            // the create flows check the result and stop the save; a failed fee insert must not throw into them
            using (var conn = new SqlConnection(System.Configuration.ConfigurationManager.AppSettings["ConnectString"]))
            {
                // The connection comes from the ConnectString app setting and is disposed by the
                // using. The result must be false, with no exception escaping.
                Assert.False(WayBillDALHelper.AddWaybillFee(new WayBillModel { Id = 9, CustomerId = 2, CompanyId = 1, CreaterId = 4 }, null, conn, new UserSession()));
            }
        }

        [Fact]
        public void PickingNeedsTheWaybillAndTheParcel()
        {
            // A missing Id is reported first, then a blank parcel number. Both set lets the
            // picking reach the database.
            Assert.Contains("Id", Assert.Throws<Exception>(() => WayBillDALHelper.CompletePicking(new UserSession(), new BatchSearchById { ExpressNO = "E1" })).Message);
            Assert.Contains("快递单号", Assert.Throws<Exception>(() => WayBillDALHelper.CompletePicking(new UserSession(), new BatchSearchById { Id = "7", ExpressNO = " " })).Message);
            Assert.Throws<SqlException>(() => WayBillDALHelper.CompletePicking(new UserSession(), new BatchSearchById { Id = "7", ExpressNO = "E1" }));
        }

        [Fact]
        public void StatementExportNeedsACustomer()
        {
            // Each of the four exporters refuses a model without a customer before looking at the
            // period.
            Assert.Contains("客户", Assert.Throws<Exception>(() => WayBillDALHelper.ExportAccountStatementByContainer_MF(new UserSession(), new V_WayBillModel())).Message);
            Assert.Contains("客户", Assert.Throws<Exception>(() => WayBillDALHelper.ExportAccountStatement_LuTe(new UserSession(), new V_WayBillModel())).Message);
            Assert.Contains("客户", Assert.Throws<Exception>(() => WayBillDALHelper.ExportAccountStatement(new UserSession(), new V_WayBillModel())).Message);
            Assert.Contains("客户", Assert.Throws<Exception>(() => WayBillDALHelper.ExportAccountStatement_MF(new UserSession(), new V_WayBillModel())).Message);
        }

        [Fact]
        public void PeriodStatementsNeedAPeriodThenGoToTheDatabase()
        {
            // The customer is set, so the next check each exporter reaches is the missing time
            // range.
            var customer = new V_WayBillModel { CustomerId = "3" };
            Assert.Contains("时间范围", Assert.Throws<Exception>(() => WayBillDALHelper.ExportAccountStatement_PRINELOR(new UserSession(), customer)).Message);
            Assert.Contains("时间范围", Assert.Throws<Exception>(() => WayBillDALHelper.ExportAccountStatement(new UserSession(), customer)).Message);
            Assert.Contains("时间范围", Assert.Throws<Exception>(() => WayBillDALHelper.ExportAccountStatement_YC(new UserSession(), customer)).Message);
            Assert.Contains("时间范围", Assert.Throws<Exception>(() => WayBillDALHelper.ExportAccountStatement_BT(new UserSession(), customer)).Message);
            Assert.Contains("时间范围", Assert.Throws<Exception>(() => WayBillDALHelper.ExportAccountStatement_MF(new UserSession(), customer)).Message);
            // BegEndDate is a start and an end joined by " - ". Giving it passes the period check.
            var period = new V_WayBillModel { CustomerId = "3", BegEndDate = "2026-11-01 - 2026-11-30" };
            Assert.Throws<SqlException>(() => WayBillDALHelper.ExportAccountStatement_PRINELOR(new UserSession(), period));
            // Setting LoginCompany steers the export down a company-specific branch; it still
            // reaches the database.
            Assert.Throws<SqlException>(() => WayBillDALHelper.ExportAccountStatement(new UserSession { LoginCompany = "泛亚" }, period));
            Assert.Throws<SqlException>(() => WayBillDALHelper.ExportAccountStatement_FS_KY(new UserSession(), period));
            Assert.Throws<SqlException>(() => WayBillDALHelper.ExportAccountStatement_YC(new UserSession(), period));
            Assert.Throws<SqlException>(() => WayBillDALHelper.ExportAccountStatement_BT(new UserSession(), period));
            // The _MF export takes its range from UnpackingDate, together with FormNO, and passes
            // its period check without BegEndDate.
            Assert.Throws<SqlException>(() => WayBillDALHelper.ExportAccountStatement_MF(new UserSession(), new V_WayBillModel { CustomerId = "3", UnpackingDate = "2026-11-01 - 2026-11-30", FormNO = "DZD" }));
            // An empty export request goes straight to the database.
            Assert.Throws<SqlException>(() => WayBillDALHelper.ExportStatement(new UserSession(), new ExportWaybill()));
        }

        [Fact]
        public void SelectedWaybillStatementsAreReadFromTheDatabase()
        {
            // the writer (and its template) is chosen per company after the rows come back
            var selected = new BatchWaybillModel { WaybillIds = new List<string> { "11" } };
            // An empty bank-account list doesn't stop the export from reading the rows.
            Assert.Throws<SqlException>(() => WayBillDALHelper.ExportReceivableWaybill(new UserSession { LoginCompany = "六象" }, selected, new List<BankAccountModel>()));
            Assert.Throws<SqlException>(() => WayBillDALHelper.ExportSelectedAccountStatement(new UserSession { LoginCompany = "泛亚" }, selected, new List<BankAccountModel>()));
            Assert.Throws<SqlException>(() => WayBillDALHelper.ExportSelectedAccountStatement_QingGuan(new UserSession(), selected, new List<BankAccountModel>()));
        }

        [Fact]
        public void DgjFaceSheetsTakeOneKindOfNumberThenGoToTheDatabase()
        {
            // Each model carries only one kind of number: waybill numbers in one, parcel numbers
            // in the other.
            var byWaybill = new DGJPrintFaceSheetWaybillModel { WayBillNumbers = new List<string> { "DGJ1" }, ExpressNO = new List<string>() };
            var byExpress = new DGJPrintFaceSheetWaybillModel { WayBillNumbers = new List<string>(), ExpressNO = new List<string> { "E1" } };
            // The waybill printer refuses a model with only parcel numbers, and the parcel printer
            // refuses one with only waybill numbers.
            Assert.Contains("快递单号", Assert.Throws<Exception>(() => WayBillDALHelper.DGJPrintWayBillFaceSheet(byExpress)).Message);
            Assert.Contains("查询运单", Assert.Throws<Exception>(() => WayBillDALHelper.DGJPrintWayBillFaceSheetByExpressNO(byWaybill)).Message);
            // Each printer accepts the model holding its own kind of number and reaches the
            // database.
            Assert.Throws<SqlException>(() => WayBillDALHelper.DGJPrintWayBillFaceSheet(byWaybill));
            Assert.Throws<SqlException>(() => WayBillDALHelper.DGJPrintWayBillFaceSheetByExpressNO(byExpress));
            Assert.Throws<SqlException>(() => WayBillDALHelper.DGJPrintHYDBWayBillFaceSheet(byWaybill));
        }

        [Fact]
        public void PackageLabelsAndDetailsNeedASelectionThenGoToTheDatabase()
        {
            var none = new BatchWaybillModel { WaybillIds = new List<string>() };
            // An empty waybill list is refused by both label downloads, and Id 0 is refused by the
            // detail export.
            Assert.Contains("运单号", Assert.Throws<Exception>(() => WayBillDALHelper.BatchDownloadHYPackageLabel(new UserSession(), none)).Message);
            Assert.Contains("运单号", Assert.Throws<Exception>(() => WayBillDALHelper.BatchDownloadHYPackageLabel_WD(new UserSession(), none)).Message);
            Assert.Contains("运单", Assert.Throws<Exception>(() => WayBillDALHelper.ExportWaybillDetails(new UserSession(), new V_WayBillModel { Id = 0 })).Message);
            var some = new BatchWaybillModel { WaybillIds = new List<string> { "11" } };
            Assert.Throws<SqlException>(() => WayBillDALHelper.BatchDownloadHYPackageLabel(new UserSession(), some));
            Assert.Throws<SqlException>(() => WayBillDALHelper.BatchDownloadHYPackageLabel_WD(new UserSession(), some));
            // The detail export needs the waybill Id; the Number is given as well.
            Assert.Throws<SqlException>(() => WayBillDALHelper.ExportWaybillDetails(new UserSession(), new V_WayBillModel { Id = 11, Number = "C1" }));
            // An empty export request reaches the database without a check.
            Assert.Throws<SqlException>(() => WayBillDALHelper.ALNOZOExportWaybill(new UserSession(), new ExportWaybill()));
        }

        [Fact]
        public void ApiAndDaGuanJiaWaybillsAreCheckedThenSaved()
        {
            // The ref number starts empty and is passed to both calls.
            string number = "";
            // A model with no parcel number is refused first.
            Assert.Contains("快递单号", Assert.Throws<Exception>(() => WayBillDALHelper.AddWayBillByApi(new WayBillModelApi(), ref number, new UserSession())).Message);
            // the parcel look-up hands on the connection's failure as a plain exception
            var ex = Assert.Throws<Exception>(() => WayBillDALHelper.AddWayBillByApi(new WayBillModelApi { ExpressNo = "E1,E2" }, ref number, new UserSession()));
            Assert.Equal(Database.ConnectFailure(), ex.Message.Split('\n')[0]);
            // An empty push fails on the goods name, which is checked before the address fields.
            Assert.Contains("品名", Assert.Throws<Exception>(() => WayBillDALHelper.DaGuanJiaWaybillPush(new DaGuanJiaWayBillPush(), 1, new UserSession())).Message);
            // Every field the push checks is filled, so the call goes on to the database.
            var push = new DaGuanJiaWayBillPush { Consignees = "Ali", Tel = "0123", State = "KL", City = "KL", Postcode = "50000", Address = "Jalan 1", GoodsName = "Shoes" };
            Assert.Throws<SqlException>(() => WayBillDALHelper.DaGuanJiaWaybillPush(push, 1, new UserSession()));
        }

        [Fact]
        public void WaybillTotalsAreRecomputedInTheDatabase()
        {
            // The totals are rebuilt by the database from the waybill Id alone, so there is no
            // input check to pass first.
            Assert.Throws<SqlException>(() => WayBillDALHelper.UpdateWayBillStatistics(5));
        }

        [Theory]
        [InlineData("", "文件路径不能为空")]
        [InlineData("../../outside.xlsx", "找不到上传文件")]
        public void WaybillImportChecksTheFileBeforeReadingIt(string filePath, string message)
        {
            // An empty path is refused by name; a path to a file that isn't there is refused as
            // not found. Both importers give the same messages for the same paths.
            var ex = Assert.Throws<Exception>(() => WayBillDALHelper.ImportWayBill_IxmeVia(new UserSession(), new ImportWayBillModel { FilePath = filePath, CreaterId = 1 }));
            Assert.Contains(message, ex.Message);
            Assert.Contains(message, Assert.Throws<Exception>(() => WayBillDALHelper.ImportWayBill_DGJ(new UserSession(), new ImportWayBillModel { FilePath = filePath, CreaterId = 1 })).Message);
        }
    

        [Fact]
        public void FaceSheetsNeedAWaybillThenReadIt()
        {
            // An empty batch has no waybill ids to print; one id is enough to reach the database.
            Assert.Contains("请传入需要打印的运单号", Assert.Throws<Exception>(() => WayBillDALHelper.PrintWayBillFaceSheet(new UserSession(), new BatchWaybillModel())).Message);
            Assert.Throws<SqlException>(() => WayBillDALHelper.PrintWayBillFaceSheet(new UserSession(), new BatchWaybillModel { WaybillIds = new List<string> { "5" } }));
            // The single-waybill printer refuses a model without an Id; Id 5 reaches the database.
            Assert.Contains("请传入需要打印的运单", Assert.Throws<Exception>(() => WayBillDALHelper.PrintWayBillFaceSheet_DHL(new UserSession(), new V_WayBillModel())).Message);
            Assert.Throws<SqlException>(() => WayBillDALHelper.PrintWayBillFaceSheet_DHL(new UserSession(), new V_WayBillModel { Id = 5 }));
        }

        [Fact]
        public void GroupWaybillsAreReadFromTheDatabase()
        {
            // AllCompany "1" and a Status filter go straight to the database.
            Assert.Throws<SqlException>(() => WayBillDALHelper.QueryGroupWayBill(new UserSession { AllCompany = "1" }, new V_WayBillModel { Status = "1" }));
        }

        [Fact]
        public void GroupWriteOffAnswersFailWhenTheGroupCannotBeRead()
        {
            // The helper catches the failed read and answers with HttpResponseCode.Fail and a
            // non-empty message instead of throwing.
            var response = WayBillDALHelper.AddReceiptAndWriteOffForGroup(new ReceiptModel { Id = 8, AccountId = 1, RechargeCurrencyId = 1 }, new UserSession());
            Assert.Equal(HttpResponseCode.Fail, response.code);
            Assert.False(string.IsNullOrEmpty(response.msg));
        }
    

        [Fact]
        public void OperatorApiWaybillNeedsMarksAndExpressNumberThenReadsTheCustomer()
        {
            // The out message is not checked here; only the thrown messages are.
            string msg;
            // Marks is checked before DELIVERYEXPRESSNO; with both set, the customer look-up hits
            // the database.
            Assert.Contains("唛头Marks必传", Assert.Throws<Exception>(() => WayBillDALHelper.AddWayBillByOperator_DMApi(new UserSession(), new WayBillModel(), out msg)).Message);
            Assert.Contains("快递单号DELIVERYEXPRESSNO必传", Assert.Throws<Exception>(() => WayBillDALHelper.AddWayBillByOperator_DMApi(new UserSession(), new WayBillModel { Marks = "M1" }, out msg)).Message);
            Assert.ThrowsAny<SqlException>(() => WayBillDALHelper.AddWayBillByOperator_DMApi(new UserSession(), new WayBillModel { Marks = "M1", DELIVERYEXPRESSNO = "E1" }, out msg));
        }

        [Fact]
        public void WaybillPhotosNeedTheNumberAndPhotosThenFindTheWaybill()
        {
            string msg;
            var photos = new List<WaybillPhotoModel> { new WaybillPhotoModel { ImageUri = "a.jpg" } };
            // The DMApi variant needs a Number; the Api variant needs a non-empty PhotoCollection.
            // With both given, each reaches the database.
            Assert.Contains("运单号Number必传", Assert.Throws<Exception>(() => WayBillDALHelper.AddWayBillPic_DMApi(new UserSession(), new WayBillModel { PhotoCollection = photos }, out msg)).Message);
            Assert.Contains("PhotoCollection必传", Assert.Throws<Exception>(() => WayBillDALHelper.AddWayBillPic_Api(new UserSession(), new WayBillModel { Number = "W1", PhotoCollection = new List<WaybillPhotoModel>() }, out msg)).Message);
            Assert.ThrowsAny<SqlException>(() => WayBillDALHelper.AddWayBillPic_DMApi(new UserSession(), new WayBillModel { Number = "W1", PhotoCollection = photos }, out msg));
            Assert.ThrowsAny<SqlException>(() => WayBillDALHelper.AddWayBillPic_Api(new UserSession(), new WayBillModel { Number = "W1", PhotoCollection = photos }, out msg));
        }

        [Fact]
        public void WaybillLabelPdfReadsTheLabelFromTheDatabase()
        {
            // A Number alone is enough to reach the label read.
            Assert.Throws<SqlException>(() => WayBillDALHelper.AddWayBillByOperator_DMApi_Print(new UserSession(), new WayBillModel { Number = "W1" }));
        }

        [Fact]
        public void OperatorWaybillsGoToTheDatabase()
        {
            // the intercept look-up's own helper passes on the connection's failure as a plain message
            var ex = Assert.ThrowsAny<Exception>(() => WayBillDALHelper.AddWayBillByOperator(new UserSession { UserId = 1, LoginCompany = "东马" }, new WayBillModel { Number = "W1", Marks = "m1\r\n" }));
            Assert.Equal(Database.ConnectFailure(), ex.Message.Split('\n')[0]);
            // The _CB variant with marks and an order type raises the driver's exception
            // unwrapped.
            Assert.ThrowsAny<SqlException>(() => WayBillDALHelper.AddWayBillByOperator_CB(new UserSession { UserId = 1 }, new WayBillModel { Marks = "m1", OrderType = "传统运单" }));
        }

        [Fact]
        public void OperatorWaybillWithoutVolumeLinesReachesTheShippingMethodCheck()
        {
            // An empty model under this login company is refused for its missing shipping method.
            // The lack of volume lines does not stop it earlier.
            var ex = Assert.Throws<Exception>(() => WayBillDALHelper.AddWayBillByOperator(new UserSession { UserId = 1, LoginCompany = "顺意达" }, new WayBillModel()));
            Assert.Contains("请选择运输方式", ex.Message);
        }

        /// <summary>
        /// Nature is checked before the company, so the first row fails on nature even though its
        /// CompanyId is also null.
        /// </summary>
        [Theory]
        [InlineData("液体", null, "货物性质暂只支持敏感货物和普通货物两种")]
        [InlineData("普通货物", null, "请传入CompanyId的值")]
        public void ExternalWaybillMapsTheGoodsNatureAndNeedsTheCompany(string goodsNature, long? companyId, string message)
        {
            // Every other required field is filled so that only nature or company can fail.
            var waybill = new V_WayBillModel { GoodsName = "g", Marks = "m", Consignees = "c", Tel = "1", Address = "a", Postcode = "1", GoodsNatureName = goodsNature, CompanyId = companyId };
            Assert.Contains(message, Assert.Throws<Exception>(() => WayBillDALHelper.AddWayBillByExternal(new UserSession(), waybill)).Message);
        }

        [Fact]
        public void ExternalWaybillLooksTheCustomerUp()
        {
            // With an accepted nature, a company and a customer number, the call goes on to look
            // up the customer.
            var waybill = new V_WayBillModel { GoodsName = "g", Marks = "m", Consignees = "c", Tel = "1", Address = "a", Postcode = "1", GoodsNatureName = "敏感货物", CompanyId = 2, CustomerNumber = "C1" };
            Assert.Throws<SqlException>(() => WayBillDALHelper.AddWayBillByExternal(new UserSession(), waybill));
        }
    

        [Fact]
        public void WaybillDetailNeedsAnIdThenReadsTheDatabase()
        {
            // A waybill id of only whitespace is refused before the session is looked at.
            Assert.Contains("请传入运单号", Assert.Throws<Exception>(() => WayBillDALHelper.QueryWayBillDetailById(" ", new UserSession())).Message);
            // this one user of this one company gets an empty detail without a query
            Assert.Null(WayBillDALHelper.QueryWayBillDetailById("5", new UserSession { UserId = 191843, LoginCompany = "大猫" }).Number);
            Assert.Throws<SqlException>(() => WayBillDALHelper.QueryWayBillDetailById("5", new UserSession { UserId = 1 }));
        }

        [Fact]
        public void WaybillDetailVariantsNeedAnIdThenReadTheDatabase()
        {
            // Both variants refuse an empty id; "5" reaches the database.
            Assert.Contains("请传入运单号", Assert.Throws<Exception>(() => WayBillDALHelper.QueryWayBillDetailById_Dy("")).Message);
            Assert.Throws<SqlException>(() => WayBillDALHelper.QueryWayBillDetailById_Dy("5", new UserSession { UserId = 1, LoginCompany = "T" }));
            Assert.Contains("请传入运单号", Assert.Throws<Exception>(() => WayBillDALHelper.QueryWayBillBaseDetailById("")).Message);
            Assert.Throws<SqlException>(() => WayBillDALHelper.QueryWayBillBaseDetailById("5"));
        }

        [Fact]
        public void WaybillVolumesAreReadFromTheDatabase()
        {
            // The login company is set so the volume query runs under that company's branch.
            Assert.Throws<SqlException>(() => WayBillDALHelper.QueryWayBillVolumeById("5", new UserSession { LoginCompany = "优驿" }));
            Assert.Throws<SqlException>(() => WayBillDALHelper.QueryWayBillConfirmVolumeById("5"));
        }

        [Fact]
        public void WaybillSpeedAndH5ListsAreReadFromTheDatabase()
        {
            var session = new UserSession { UserId = 1, LoginCompany = "T", AllCompany = "1" };
            int count = 5;
            // The speed query with a status and form-number filter reaches the database.
            Assert.Throws<SqlException>(() => WayBillDALHelper.QueryWayBillSpeed(session, new V_WayBillModel { Status = "已入库", FormNO = "SY" }, ref count));
            // no filter is no error: an empty page
            Assert.Empty(WayBillDALHelper.QueryWayBillbyH5NewOptimize(null, ref count, session));
            Assert.Equal(0, count);
            // Any filter, here a single mark, makes the H5 list query run.
            Assert.Throws<SqlException>(() => WayBillDALHelper.QueryWayBillbyH5NewOptimize(new V_WayBillModel { Marks = "M1" }, ref count, session));
        }

        [Fact]
        public void WaybillCountSqlDeclaresEveryTableItsFiltersName()
        {
            // a warehouse list in the session, shipping, customer, container and payment filters
            var session = new UserSession { UserId = 1, LoginCompany = "T", Stock = "3" };
            // platform "count" makes QueryWayBillSpeed return the SQL it built in the first row's
            // platform field instead of running it. The other fields switch on the shipping,
            // customer, container and payment filters.
            var filter = new V_WayBillModel { platform = "count", ShippingMethodId = 2, ShippingMethodName = "Air", CustomerId = "7", InsideNO = "C1", PaymentStatus = "已付款" };
            int count = 0;
            var sql = WayBillDALHelper.QueryWayBillSpeed(session, filter, ref count)[0].platform;
            // Each alias used as "t<digits>." or "e." must also appear as " alias on ", that is,
            // declared by a join. For example, a use of "t3." needs " t3 on " somewhere in the
            // text.
            foreach (System.Text.RegularExpressions.Match used in System.Text.RegularExpressions.Regex.Matches(sql, @"\b(t\d+|e)\."))
                Assert.Matches($@"\s{used.Groups[1].Value}\s+on\s", sql);
        }
    }
}
