/*
 * Checks the finance data-access helpers without a reachable SQL Server. Each test either expects
 * a validation message, thrown or returned, before any database work, or expects a SqlException as
 * proof that the call passed validation and tried to connect. The receipt query tests use platform
 * "count" and read the generated SQL text back from the platform field of the single returned row.
 * All tests share one static session.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Model.Payment;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Finance: receipts, payments, receivables, write-offs, customer statements, delivery spending.
    /// No SQL Server runs here, so the database steps stop at the connection.
    /// </summary>
    public class FinanceTests
    {
        /// <summary>
        /// Shared by every test and only read here; the helpers that take a user context receive
        /// it.
        /// </summary>
        static readonly UserSession Session = new UserSession { UserId = 1, LoginCompany = "C1" };

        [Theory]
        [InlineData(null, 5L, "请传入运单号")]
        [InlineData("W1", null, "请选择收款的代理")]
        [InlineData("W1", 5L, null)]
        public void AgencyCollectionNeedsWaybillsAndAnAgent(string waybill, long? agent, string message)
        {
            // A null waybill becomes an empty list, not a null list, so the first row tests an
            // empty WaybillIds while the agent row keeps one waybill.
            var model = new WaybillAgencyCollectionModel { WaybillIds = waybill == null ? new List<string>() : new List<string> { waybill }, CustomerId = agent };
            var ex = Record.Exception(() => WriteOffDALHelper.WaybillAgencyCollection(model, Session));
            // A null message marks the valid row: with a waybill and an agent set, the only
            // expected outcome is a SqlException from the connection attempt.
            if (message == null) Assert.IsAssignableFrom<SqlException>(ex);
            else Assert.Equal(message, ex.Message);
        }

        [Fact]
        public void ManualWriteOffNeedsCustomerAndWaybills()
        {
            // Assert.Throws matches exactly System.Exception, so a subclass thrown by the helper
            // would fail this test.
            var ex = Assert.Throws<Exception>(() => WriteOffDALHelper.WriteOffByManual(Session, new WriteOffByManualModel { CustomerId = 0 }));
            Assert.Equal("传入参数不对！", ex.Message);
        }

        [Fact]
        public void CustomerCreditDetailNeedsAnIdThenReadsTheServer()
        {
            Assert.Equal("传入参数不对，Id必传！", Assert.Throws<Exception>(() => WriteOffDALHelper.QueryCustomerCreditDetail(0)).Message);
            // Id 3 passes the check that rejected 0, so the next failure is the connection.
            Assert.ThrowsAny<SqlException>(() => WriteOffDALHelper.QueryCustomerCreditDetail(3));
        }

        [Theory]
        [InlineData("0", false)]
        [InlineData("", false)]
        [InlineData("12", true)]
        public void ReceivableDetailRejectsAnEmptyKeyBeforeTheServer(string id, bool reachesServer)
        {
            // "0" and "" are both rejected with the same message; "12" gets through. A rejected
            // key must still produce an exception, or ex.Message fails on null.
            var ex = Record.Exception(() => ReceivableDALHelper.QueryReceivableDetail(id));
            Assert.Equal(reachesServer, ex is SqlException);
            if (!reachesServer) Assert.Equal("传入参数不对，请核查！", ex.Message);
        }

        [Fact]
        public void CustomerStatementIsWrittenInATransactionOnTheServer()
        {
            // A SqlException here shows these values pass any checks before the transaction.
            Assert.ThrowsAny<SqlException>(() => CustomerStatementDALHelper.AddCustomerStatement(new CustomerStatementModel { CustomerId = 1, Amount = 10m }));
        }

        [Fact]
        public void DeliverySpendingFailureIsReportedWithTheOperation()
        {
            // Only the photo collection is filled, so the message must carry the failure prefix
            // but not the empty-data variant.
            var model = new DeliverySpendingModel { SpendingPhotoCollection = new List<DeliverySpendingPhotoModel> { new DeliverySpendingPhotoModel { ImageUri = "a.jpg" } } };
            var ex = Assert.Throws<Exception>(() => DeliverySpendingDALHelper.AddDeliverySpending(model));
            Assert.StartsWith("添加失败,错误：", ex.Message);
            Assert.NotEqual("添加失败,错误：数据不能为空", ex.Message);
        }
        [Theory]
        [InlineData(false, "请传入参数")]
        [InlineData(true, "请传入要添加的费用信息")]
        public void ContainerPaymentBatchNeedsFees(bool withBatch, string message)
        {
            var batch = withBatch ? new BatchPayments { Payments = new List<PaymentInfoModel>() } : null;
            // The helper reports these failures in the response object rather than throwing, so a
            // null batch and an empty Payments list are told apart by msg.
            var response = ServersPaymentDALHelper.BatchModifyContainerPaymentInfo(batch, Session);
            Assert.Equal(HttpResponseCode.Fail, response.code);
            Assert.Equal(message, response.msg);
        }

        [Fact]
        public void PaymentBalanceWriteOffRefusesANegativeAmountBeforeTheServer()
        {
            // An amount of -50 is refused before the server, even though ServersId is set.
            var ex = Assert.Throws<Exception>(() => ServersPaymentDALHelper.BalanceWriteOff(new PaymentReceiptModel { ServersId = 3, Amount = -50m }, Session));
            Assert.Equal("新增付款记录金额必须填并且大于零！", ex.Message);
        }

        [Fact]
        public void PaymentDeAuditRereadsTheStoredReceiptFromTheServer()
        {
            Assert.ThrowsAny<SqlException>(() => ServersPaymentDALHelper.DeAuditReceiptPayment(Session, new PaymentReceiptModel { Id = 5, FormNO = "fkjl" }));
        }
        [Fact]
        public void ReceiptCountIgnoresAnAmountRangeWithoutADash()
        {
            // "100" has no dash, so no lower bound is written into the count SQL.
            string sql = Assert.Single(ReceiptDALHelper.QueryReceipt(Session, new ReceiptModel { platform = "count", AmountRange = "100" })).platform;
            Assert.DoesNotContain("Amount>=", sql);
        }

        [Fact]
        public void ReceiptCountSeparatesTheKeywordsFromTheIdFilter()
        {
            string sql = Assert.Single(ReceiptDALHelper.QueryReceipt(Session, new ReceiptModel { platform = "count", Id = 5, Keywords = "abc" })).platform;
            // The Id filter is ANDed with the whole parenthesized keyword group, so a keyword
            // match cannot widen results past the Id.
            Assert.Contains("Id=@Id and (CustomerId like @Keywords", sql);
        }

        [Fact]
        public void ReceiptV2CountDefinesTheDetailsThatItsMarksAndInsideNumberFiltersName()
        {
            string sql = Assert.Single(ReceiptDALHelper.QueryReceiptV2(Session, new ReceiptModel { platform = "count", Marks = "M1", InsideNo = "C1" })).platform;
            Assert.StartsWith("select ", sql);
            Assert.Contains("ad.Marks like '%M1%'", sql);
            Assert.Contains("ad.InsideNo like '%C1%'", sql);
            // The details are a derived table aliased ad, which the Marks and InsideNo filters
            // reference.
            Assert.Matches(@"\) ad\s", sql);
        }

        [Fact]
        public void ReceiptCountIsBuiltWithTheStatusesAsLiterals()
        {
            // Both statuses are inlined as N'' literals, with the quote in "it's" doubled, instead
            // of being passed as parameters.
            var result = ReceiptDALHelper.QueryReceiptReceivable(Session, new ReceiptModel { platform = "count", CancelStatus = "0", AuditStatus = "it's" });
            string sql = Assert.Single(result).platform;
            Assert.Contains("count(1) as CountStatus from V_AR_Receipt", sql);
            Assert.Contains("N'0'", sql);
            Assert.Contains("N'it''s'", sql);
            Assert.DoesNotContain("@CancelStatus", sql);
        }
    }
}
