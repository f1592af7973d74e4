/*
 * Drives the data-access helpers for activities, notices, WhatsApp push results, customers, staff,
 * coupons, home-page counts, offline messages and WeChat replies. Each test feeds models that
 * either fail or pass the helper's input checks. A failed check shows as the helper's own message,
 * compared exactly or by prefix. A passed check shows as SqlException, thrown bare or wrapped in
 * an Exception whose message names it. The WeChat tests call MonoWebConfig.Keep first and build
 * their XML from the WxText format.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using CouponApi.Controllers;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Model.BD.WhatsAppPushModel;
using System.IO;
using System.Web;
using Xunit;

namespace Backend.Tests
{
    // Customers, users and messages: each job run through its helper up to the database, which does
    // not run here, so a query ends in SqlException; the checks before it end in their own messages.
    public class CustomersTests
    {
        /// <summary>
        /// One session shared by every test that does not need its own company; tests whose result
        /// depends on LoginCompany build a fresh UserSession instead.
        /// </summary>
        private static readonly UserSession Session = new UserSession { UserId = 1, UserName = "t", LoginCompany = "T", AllCompany = "1" };

        [Fact]
        public void Activities_need_a_business_type_then_go_to_the_database()
        {
            // With BizType missing the check fails first. With it set, the fault comes back
            // wrapped in Exception, so only the text "SqlException" in the message is checked.
            Assert.Contains("业务类型不能为空", Assert.Throws<Exception>(() => ActivityDALHelper.AddActivity(new ActivityModel { Title = "a", CompanyId = "1" }, Session)).Message);
            Assert.Contains("SqlException", Assert.Throws<Exception>(() => ActivityDALHelper.AddActivity(new ActivityModel { BizType = "首页", CompanyId = "1" }, Session)).Message);
            // An empty BizTypes list counts as no condition at all. One entry is enough to reach
            // the database, whose fault this query lets through unwrapped.
            Assert.Equal("没有检测到查询条件：业务类型 BizTypes", Assert.Throws<Exception>(() => ActivityDALHelper.QueryServiceLinksByType(new ServiceLinkQueryCondition { BizTypes = new List<string>() }, Session)).Message);
            Assert.Throws<SqlException>(() => ActivityDALHelper.QueryServiceLinksByType(new ServiceLinkQueryCondition { BizTypes = new List<string> { "付款" } }, Session));
        }

        [Fact]
        public void Notices_report_a_database_fault_as_a_server_error()
        {
            // Both the add and the query turn any database fault into one fixed message, so
            // equality holds without the SqlException text.
            Assert.Equal("服务器信息异常请联系管理员", Assert.Throws<Exception>(() => NoticeDALHelper.AddNotice(new Notice { CnTitle = "t", CompanyId = "1" })).Message);
            Assert.Equal("服务器信息异常请联系管理员", Assert.Throws<Exception>(() => NoticeDALHelper.QueryNotice(Session)).Message);
        }

        [Fact]
        public void WhatsApp_push_results_need_an_id()
        {
            // A fail report with no Id (default 0) is refused before the database. A success
            // report with Id 3 reaches it, and fetching the message needs no input.
            Assert.Equal("请传入Id", Assert.Throws<Exception>(() => WhatsAppPushHelper.WhatsAppPushiFail(new WhatsAppPushFailModel { FailReason = "x" })).Message);
            Assert.Throws<SqlException>(() => WhatsAppPushHelper.WhatsAppPushiSuccess(new WhatsAppPushFailModel { Id = 3 }));
            Assert.Throws<SqlException>(() => WhatsAppPushHelper.WhatsAppGetPushMsg());
        }

        [Fact]
        public void Peer_login_update_needs_the_customer_key()
        {
            // Id left at its default counts as no key; the same model with Id 4 passes the check.
            Assert.Equal("更新时不能没有主键！", Assert.Throws<Exception>(() => PeerDALHelper.ModifyCustomerForLogin(new CustomerModel { Name = "n" })).Message);
            Assert.Throws<SqlException>(() => PeerDALHelper.ModifyCustomerForLogin(new CustomerModel { Id = 4, Name = "n" }));
        }

        [Fact]
        public void Double_express_numbers_and_coupon_acquiring_go_to_the_database()
        {
            Assert.Throws<SqlException>(() => StasticsDALHelper.QueryDoubleExpress(new DoubleExpress()));
            // Merely constructing CouponService goes to the database, so the constructor itself
            // throws.
            Assert.Throws<SqlException>(() => new CouponService());
        }

        [Theory]
        [InlineData(null)]
        [InlineData("0")]
        public void Customer_price_list_change_needs_a_price_list(string schemeId)
        {
            // Both null and "0" count as no price list; "5" at the next test passes the check.
            Assert.Equal("更新参数不对，请检查！", Assert.Throws<Exception>(() => CustomerDALHelper.ModifyCustomerPrice(new CustomerModel { Number = "C1", SchemeId = schemeId }, Session)).Message);
        }

        [Fact]
        public void Customer_changes_check_their_input_then_go_to_the_database()
        {
            Assert.Throws<SqlException>(() => CustomerDALHelper.ModifyCustomerPrice(new CustomerModel { Number = "C1", SchemeId = "5" }, Session));
            // A referrer change with CustomerId unset is refused; CustomerId 7 reaches the
            // database.
            Assert.Equal("更新参数不对，请检查！", Assert.Throws<Exception>(() => CustomerDALHelper.ModifyCustomerReferrer(new CustomerModel { Number = "C1" }, Session)).Message);
            Assert.Throws<SqlException>(() => CustomerDALHelper.ModifyCustomerReferrer(new CustomerModel { Number = "C1", CustomerId = 7 }, Session));
            Assert.Throws<SqlException>(() => CustomerDALHelper.QueryCustomer(new CustomerModel { KOL = 1, CreateDate = DateTime.Today, SchemeId = "5" }, Session));
            // A null model is refused with the balance message rather than a null reference.
            Assert.Equal("查询余额必须传入客户Id", Assert.Throws<Exception>(() => CustomerDALHelper.QueryCustomerBalanceV2(null)).Message);
            Assert.Throws<SqlException>(() => CustomerDALHelper.QueryCustomerBalanceV2(new V_CustomerBalanceModel { Id = "3" }));
        }

        [Theory]
        [InlineData("", "请填入月份区间")]
        [InlineData("2024/01", "日期格式不正确")]
        [InlineData("2024/03 - 2024/01", "日期区间不正确")]
        public void Unpaid_customers_need_a_month_range(string range, string message)
        {
            int count = 0;
            // Empty text, a single month with no " - " between two months, and a start after its
            // end each fail their own check. Count is passed by ref but never read, since each
            // call throws.
            Assert.Equal(message, Assert.Throws<Exception>(() => CustomerDALHelper.QueryCustomerUnpaid(new CustomerUnpaidModel { MonthRange = range }, Session, ref count)).Message);
        }

        [Fact]
        public void Potential_customers_report_a_database_fault_in_the_message()
        {
            // This helper reports the fault through its return value and out message instead of
            // throwing.
            Assert.False(CRMDALHelper.AddPotentialInfo(new PotentialModel { CustomerName = "P", Marks = "M" }, Session, out string msg));
            Assert.StartsWith("Failed to add data.", msg);
            Assert.Throws<SqlException>(() => CRMDALHelper.ToExaminePotentialInfo(new PotentialModel { Id = 2, ExamineStatus = PotentialExamineStatus.Approved }, Session));
        }

        [Fact]
        public void Staff_password_change_needs_an_id_and_an_MD5_password()
        {
            // Without an Id the Id check fires first. A plain six-digit password is refused. A
            // 32-digit uppercase hex value passes and reaches the database.
            Assert.Equal("员工Id不能为空", Assert.Throws<Exception>(() => UserDALHelper.ModifyStaffPassword(new StaffModel { Pwd = "x" })).Message);
            Assert.Equal("密码必须经过MD5加密后提交", Assert.Throws<Exception>(() => UserDALHelper.ModifyStaffPassword(new StaffModel { Id = 3, Pwd = "123456" })).Message);
            Assert.Throws<SqlException>(() => UserDALHelper.ModifyStaffPassword(new StaffModel { Id = 3, Pwd = "E1DB6F0379E148A24BE84916D1457BD0" }));
        }

        [Fact]
        public void Staff_and_customer_lists_without_a_session_go_to_the_database()
        {
            // Neither list takes a session, so no company filter is set before the query.
            Assert.Throws<SqlException>(() => UserDALHelper.QueryStaffList(new StaffModel { Name = "A" }));
            Assert.Throws<SqlException>(() => CustomerDALHelper.QueryCustomer_CheckIn(new CustomerModel { Keywords = "C1" }));
        }

        [Fact]
        public void Coupons_are_checked_before_they_are_stored()
        {
            // A face value of 0 fails the "not less than or equal to zero" check. Setting 10 moves
            // the failure on to the missing claimant limit.
            Assert.Equal("错误信息：优惠券的面值不可小于等于零！", Assert.Throws<Exception>(() => CouponInfoDALHelper.AddCoupon(new CouponInfoModel { CouponAmount = 0, Number = "5" })).Message);
            Assert.Equal("错误信息：请选择领取限制！", Assert.Throws<Exception>(() => CouponInfoDALHelper.AddCoupon(new CouponInfoModel { CouponAmount = 10, Number = "5" })).Message);
            // With amount, claimant limit and a 7-day useful life all valid, the failure comes
            // from the store. It keeps the same prefix, so only that is checked.
            Assert.StartsWith("错误信息：", Assert.Throws<Exception>(() => CouponInfoDALHelper.AddCoupon(new CouponInfoModel { CouponAmount = 10, Number = "5", ClaimantLimit = ClaimantLimit.CustomerSpecified, UseTimeLimit = UseTimeLimit.UsefulLife, UsefulLife = 7 })).Message);
        }

        [Fact]
        public void Home_page_counts_need_a_customer_and_sales_data_a_period()
        {
            // A model with no Id is refused; Id 9 reaches the database.
            Assert.Equal("请传入客户ID", Assert.Throws<Exception>(() => HomePageDALHelper.QueryHomepageCount(new CustomerModel())).Message);
            Assert.Throws<SqlException>(() => HomePageDALHelper.QueryHomepageCount(new CustomerModel { Id = 9 }));
            // A sales-data model with no date range is refused even with a valid session.
            Assert.Equal("请选择日期段", Assert.Throws<Exception>(() => HomePageDALHelper.QueryStatisticsSaleData(Session, new StatisticsSaleDataModel())).Message);
        }

        [Fact]
        public void Offline_message_update_needs_the_customer_openid()
        {
            // The message is the server-error text followed by the OpenId text, so the OpenId
            // check's exception is itself caught and rewrapped with that prefix.
            Assert.Equal("服务器信息异常请联系管理员请传入客户会话的OpenId", Assert.Throws<Exception>(() => OfflinePushMessageDALHelper.ModifyOfflinePushMessage(new OfflinePushMessageModel { Status = "1" })).Message);
            // Adding with OpenId and content set gets past the checks. The database fault then
            // arrives under the same prefix, so only the prefix is compared.
            Assert.StartsWith("服务器信息异常请联系管理员", Assert.Throws<Exception>(() => OfflinePushMessageDALHelper.AddOfflinePushMessage(new OfflinePushMessageModel { OpenId = "5", Content = "c" }, Session)).Message);
        }

        [Fact]
        public void Customer_addresses_need_a_key_to_change_and_go_to_the_database()
        {
            // An address change with no Id is refused before any database call.
            Assert.Equal("更新时不能没有主键！", Assert.Throws<Exception>(() => CustomerDALHelper.ModifyCustomerAddress(new CustomerAddressModel { City = "KL" })).Message);
            Assert.Throws<SqlException>(() => CustomerDALHelper.AddCustomerAddress(new CustomerAddressModel { CustomerId = 3, CustomerNumber = "C3", City = "KL", IsDefault = "是", SELFPICKUPPOINTID = 2 }));
        }

        [Fact]
        public void WeChat_PC_login_without_a_code_is_refused_before_any_call()
        {
            // An empty token model fails at once with the authorisation message, with no network
            // or database call.
            Assert.Equal("微信授权登录失败！请重新授权！", Assert.Throws<Exception>(() => WxLoginDALHelper.WxPcLogin(new WeiXinAccessTokenModel())).Message);
            Assert.Throws<SqlException>(() => WxLoginDALHelper.QueryCustomerbyId(new WeiXinAccessTokenModel { CustomerId = "5" }));
        }
    

        /// <summary>
        /// A WeChat text message with the content left as {0}. The reply is expected to swap the
        /// sender and receiver, as the assertion on ToUserName and FromUserName checks.
        /// </summary>
        private const string WxText = "<xml><ToUserName><![CDATA[gh_1]]></ToUserName><FromUserName><![CDATA[o_user]]></FromUserName><MsgType><![CDATA[text]]></MsgType><Content><![CDATA[{0}]]></Content></xml>";

        [Fact]
        public void Wechat_text_reply_welcomes_an_empty_message_and_looks_a_waybill_up()
        {
            MonoWebConfig.Keep();
            // Content of two spaces counts as empty, so the reply is the welcome line built from
            // the session's LoginCompany.
            var reply = new TextMessageDeal().DealResult(string.Format(WxText, "  "), new UserSession { LoginCompany = "ETA" });
            Assert.Contains("<ToUserName><![CDATA[o_user]]></ToUserName><FromUserName><![CDATA[gh_1]]></FromUserName>", reply);
            Assert.Contains("<Content><![CDATA[欢迎光临ETA。]]></Content>", reply);
            // Non-empty content is taken as a waybill number and looked up in the database.
            Assert.Throws<SqlException>(() => new TextMessageDeal().DealResult(string.Format(WxText, "W1"), Session));
        }

        [Fact]
        public void Wechat_picture_reply_says_no_information_without_a_number_else_looks_it_up()
        {
            MonoWebConfig.Keep();
            // Empty content gives the no-information reply; "W1" is looked up instead.
            Assert.Contains("<Content><![CDATA[无信息]]></Content>", new TextMessageDeal().DealPicTextResult(string.Format(WxText, ""), Session));
            Assert.Throws<SqlException>(() => new TextMessageDeal().DealPicTextResult(string.Format(WxText, "W1"), Session));
        }

        [Fact]
        public void Wechat_messages_get_the_text_reply_for_the_listed_companies_only()
        {
            MonoWebConfig.Keep();
            var listed = new StringWriter();
            // HttpResponse writes into the StringWriter, so the reply can be read back as text.
            WxHelper.ResponseMsg(string.Format(WxText, ""), new HttpResponse(listed), new UserSession { LoginCompany = "obmedor" });
            Assert.Contains("欢迎光临obmedor。", listed.ToString());
            var other = new StringWriter();
            // A company outside the list gets nothing written at all, not even an empty reply.
            WxHelper.ResponseMsg(string.Format(WxText, ""), new HttpResponse(other), new UserSession { LoginCompany = "Zeta" });
            Assert.Equal("", other.ToString());
        }

        [Fact]
        public void Wechat_follow_and_menu_read_the_company_app_before_calling_wechat()
        {
            MonoWebConfig.Keep();
            // Event XML without CDATA sections. Unsubscribe and subscribe both read the company's
            // app from the database before anything else.
            string follow = "<xml><FromUserName>o_user</FromUserName><MsgType>event</MsgType><Event>unsubscribe</Event></xml>";
            Assert.Throws<SqlException>(() => WxHelper.ResponseMsg(follow, new HttpResponse(new StringWriter()), Session));
            Assert.Throws<SqlException>(() => WxHelper.ResponseMsg(follow.Replace("unsubscribe", "subscribe"), new HttpResponse(new StringWriter()), Session));
            Assert.Throws<SqlException>(() => WxHelper.CreateWxMenu(new UserSession { LoginCompany = "ixlero" }));
            // The well-known SHA-1 digest of "abc", expected as uppercase hex with no separators.
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", WxHelper.SHA1("abc"));
        }
    }
}
