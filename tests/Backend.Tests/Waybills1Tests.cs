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
            var ex = Assert.ThrowsAny<Exception>(() => WayBillDALHelper.AddWayBill(new UserSession { UserId = 1, LoginCompany = "T" }, waybill));
            // the waybill is saved in one transaction: the connection's own failure comes back as it is
            var connect = Assert.ThrowsAny<SqlException>(() => new SqlConnection(MIROVIA.Services.LY.Library.ConfigHelper.GetDBConnectionValue()).Open());
            Assert.Equal(connect.Message.Split('\n')[0], ex.Message.Split('\n')[0]);
        }

        [Fact]
        public void ShippingMarksEditNeedsTheKeyThenGoesToTheDatabase()
        {
            var ex = Assert.Throws<Exception>(() => WayBillDALHelper.ModifyShippingMarks(new ShippingMarksModel { Number = "m1" }));
            Assert.Contains("主键", ex.Message);
            Assert.Throws<SqlException>(() => WayBillDALHelper.ModifyShippingMarks(new ShippingMarksModel { Id = 3, Number = "m1" }));
        }

        [Fact]
        public void ShippingMarksDeleteAndForbidNeedIds()
        {
            Assert.Contains("ID", Assert.Throws<Exception>(() => WayBillDALHelper.DeleteShippingMarks(new ShippingMarksModel { Id = 0 }, new UserSession())).Message);
            Assert.Contains("Id", Assert.Throws<Exception>(() => WayBillDALHelper.ForbiddenShippingMarks(new UserSession(), new ForbiddenModel { IdCollection = new List<long>() })).Message);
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
            Assert.Contains("请先选择数据", Assert.Throws<Exception>(() => WayBillDALHelper.QueryWaybillInvoice_Exteam(new UserSession(), new List<V_WayBillModel>())).Message);
            Assert.Contains("请传入运单号", Assert.Throws<Exception>(() => WayBillDALHelper.QueryGroupWayBillDetailById_dy(" ")).Message);
        }

        [Fact]
        public void WaybillFeeRowReportsFalseWhenTheDatabaseIsDown()
        {
            // the create flows check the result and stop the save; a failed fee insert must not throw into them
            using (var conn = new SqlConnection(System.Configuration.ConfigurationManager.AppSettings["ConnectString"]))
            {
                Assert.False(WayBillDALHelper.AddWaybillFee(new WayBillModel { Id = 9, CustomerId = 2, CompanyId = 1, CreaterId = 4 }, null, conn, new UserSession()));
            }
        }

        [Theory]
        [InlineData(null, "E1", "Id")]
        [InlineData("7", " ", "快递单号")]
        public void PickingNeedsTheWaybillAndTheParcel(string id, string expressNo, string field)
        {
            var ex = Assert.Throws<Exception>(() => WayBillDALHelper.CompletePicking(new UserSession(), new BatchSearchById { Id = id, ExpressNO = expressNo }));
            Assert.Contains(field, ex.Message);
            Assert.Throws<SqlException>(() => WayBillDALHelper.CompletePicking(new UserSession(), new BatchSearchById { Id = "7", ExpressNO = "E1" }));
        }

        [Fact]
        public void StatementExportNeedsACustomer()
        {
            Assert.Contains("客户", Assert.Throws<Exception>(() => WayBillDALHelper.ExportAccountStatementByContainer_MF(new UserSession(), new V_WayBillModel())).Message);
            Assert.Contains("客户", Assert.Throws<Exception>(() => WayBillDALHelper.ExportAccountStatement_LuTe(new UserSession(), new V_WayBillModel())).Message);
        }

        [Fact]
        public void WaybillTotalsAreRecomputedInTheDatabase()
        {
            Assert.Throws<SqlException>(() => WayBillDALHelper.UpdateWayBillStatistics(5));
        }

        [Theory]
        [InlineData("", "文件路径不能为空")]
        [InlineData("../../outside.xlsx", "找不到上传文件")]
        public void WaybillImportChecksTheFileBeforeReadingIt(string filePath, string message)
        {
            var ex = Assert.Throws<Exception>(() => WayBillDALHelper.ImportWayBill_IxmeVia(new UserSession(), new ImportWayBillModel { FilePath = filePath, CreaterId = 1 }));
            Assert.Contains(message, ex.Message);
            Assert.Contains(message, Assert.Throws<Exception>(() => WayBillDALHelper.ImportWayBill_DGJ(new UserSession(), new ImportWayBillModel { FilePath = filePath, CreaterId = 1 })).Message);
        }
    

        [Fact]
        public void FaceSheetsNeedAWaybillThenReadIt()
        {
            Assert.Contains("请传入需要打印的运单号", Assert.Throws<Exception>(() => WayBillDALHelper.PrintWayBillFaceSheet(new UserSession(), new BatchWaybillModel())).Message);
            Assert.Throws<SqlException>(() => WayBillDALHelper.PrintWayBillFaceSheet(new UserSession(), new BatchWaybillModel { WaybillIds = new List<string> { "5" } }));
            Assert.Contains("请传入需要打印的运单", Assert.Throws<Exception>(() => WayBillDALHelper.PrintWayBillFaceSheet_DHL(new UserSession(), new V_WayBillModel())).Message);
            Assert.Throws<SqlException>(() => WayBillDALHelper.PrintWayBillFaceSheet_DHL(new UserSession(), new V_WayBillModel { Id = 5 }));
        }

        [Fact]
        public void GroupWaybillsAreReadFromTheDatabase()
        {
            Assert.Throws<SqlException>(() => WayBillDALHelper.QueryGroupWayBill(new UserSession { AllCompany = "1" }, new V_WayBillModel { Status = "1" }));
        }

        [Fact]
        public void GroupWriteOffAnswersFailWhenTheGroupCannotBeRead()
        {
            var response = WayBillDALHelper.AddReceiptAndWriteOffForGroup(new ReceiptModel { Id = 8, AccountId = 1, RechargeCurrencyId = 1 }, new UserSession());
            Assert.Equal(HttpResponseCode.Fail, response.code);
            Assert.False(string.IsNullOrEmpty(response.msg));
        }
    }
}
