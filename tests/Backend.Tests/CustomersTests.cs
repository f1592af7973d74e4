using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using CouponApi.Controllers;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Model.BD.WhatsAppPushModel;
using Xunit;

namespace Backend.Tests
{
    // Customers, users and messages: each job run through its helper up to the database, which does
    // not run here, so a query ends in SqlException; the checks before it end in their own messages.
    public class CustomersTests
    {
        private static readonly UserSession Session = new UserSession { UserId = 1, UserName = "t", LoginCompany = "T", AllCompany = "1" };

        [Fact]
        public void Activities_need_a_business_type_then_go_to_the_database()
        {
            Assert.Contains("业务类型不能为空", Assert.Throws<Exception>(() => ActivityDALHelper.AddActivity(new ActivityModel { Title = "a", CompanyId = "1" }, Session)).Message);
            Assert.Contains("SqlException", Assert.Throws<Exception>(() => ActivityDALHelper.AddActivity(new ActivityModel { BizType = "首页", CompanyId = "1" }, Session)).Message);
            Assert.Equal("没有检测到查询条件：业务类型 BizTypes", Assert.Throws<Exception>(() => ActivityDALHelper.QueryServiceLinksByType(new ServiceLinkQueryCondition { BizTypes = new List<string>() }, Session)).Message);
            Assert.Throws<SqlException>(() => ActivityDALHelper.QueryServiceLinksByType(new ServiceLinkQueryCondition { BizTypes = new List<string> { "付款" } }, Session));
        }

        [Fact]
        public void Notices_report_a_database_fault_as_a_server_error()
        {
            Assert.Equal("服务器信息异常请联系管理员", Assert.Throws<Exception>(() => NoticeDALHelper.AddNotice(new Notice { CnTitle = "t", CompanyId = "1" })).Message);
            Assert.Equal("服务器信息异常请联系管理员", Assert.Throws<Exception>(() => NoticeDALHelper.QueryNotice(Session)).Message);
        }

        [Fact]
        public void WhatsApp_push_results_need_an_id()
        {
            Assert.Equal("请传入Id", Assert.Throws<Exception>(() => WhatsAppPushHelper.WhatsAppPushiFail(new WhatsAppPushFailModel { FailReason = "x" })).Message);
            Assert.Throws<SqlException>(() => WhatsAppPushHelper.WhatsAppPushiSuccess(new WhatsAppPushFailModel { Id = 3 }));
            Assert.Throws<SqlException>(() => WhatsAppPushHelper.WhatsAppGetPushMsg());
        }

        [Fact]
        public void Peer_login_update_needs_the_customer_key()
        {
            Assert.Equal("更新时不能没有主键！", Assert.Throws<Exception>(() => PeerDALHelper.ModifyCustomerForLogin(new CustomerModel { Name = "n" })).Message);
            Assert.Throws<SqlException>(() => PeerDALHelper.ModifyCustomerForLogin(new CustomerModel { Id = 4, Name = "n" }));
        }

        [Fact]
        public void Double_express_numbers_and_coupon_acquiring_go_to_the_database()
        {
            Assert.Throws<SqlException>(() => StasticsDALHelper.QueryDoubleExpress(new DoubleExpress()));
            Assert.Throws<SqlException>(() => new CouponService());
        }
    }
}
