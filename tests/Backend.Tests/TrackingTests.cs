/*
 * Covers the tracking helpers in two ways. Live-data and track queries are checked for their input
 * rules and then shown to reach the database by a SqlException. Track pulls from outside services
 * are pointed at a LocalService listener that answers with a fixed body. The test then reads the
 * captured request through request.Result (body, path and query, headers) to check what was sent.
 * It also checks how the answer is turned into track rows.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Tracking: live data, track queries and the YaXiang track pull (its service answered here
    /// by a listener on this machine, in the format the code reads).
    /// </summary>
    public class TrackingTests
    {
        /// <summary>
        /// A null department is checked before the channel; a channel of 0 counts as missing.
        /// </summary>
        [Theory]
        [InlineData(null, 1L, "事业部不能为空！")]
        [InlineData(1L, 0L, "渠道不能为空！")]
        public void LiveDataNeedsDepartmentAndChannel(long? departmentId, long? channelId, string message)
        {
            var ex = Assert.Throws<Exception>(() => LiveDataDALHelper.AddLiveData(new LiveDataModel { DepartmentId = departmentId, ChannelId = channelId }));
            Assert.Equal(message, ex.Message);
        }

        [Fact]
        public void LiveDataAndTrackQueriesGoToTheDatabase()
        {
            Assert.ThrowsAny<SqlException>(() => LiveDataDALHelper.AddLiveData(new LiveDataModel { DepartmentId = 1, ChannelId = 2 }));
            // SearchType is the int value of TrackType.运单号; with a keyword set, the query goes on
            // to the database.
            Assert.ThrowsAny<SqlException>(() => TrackDALHelper.QueryTrackByLatest(new V_SupportTrackModel { TrackKeywords = "N1", SearchType = (int)TrackType.运单号 }));
        }

        /// <summary>
        /// An empty number is refused even when the phone digits are given. A given number with a
        /// null phone is refused next.
        /// </summary>
        [Theory]
        [InlineData("", "1234", "请传入运单号")]
        [InlineData("N1", null, "请传入手机号后四位")]
        public void RecipientLookupNeedsNumberAndPhone(string number, string tel, string message)
        {
            var ex = Assert.Throws<Exception>(() => TrackDALHelper.QueryRecipientInfo(new RecipientInfo { Number = number, Tel = tel }));
            Assert.Equal(message, ex.Message);
        }

        [Fact]
        public void YaXiangTracksAreSignedAndReadIntoTrackRows()
        {
            // The track list is itself a JSON string: it sits as text in Obj_Json, whose object is
            // serialised again into Entity.
            var objJson = "[{\"orderNo\":\"T1\",\"status\":\"1\",\"trackResponses\":[{\"Date\":\"2026-01-02T15:04:05\",\"Position\":\"Shenzhen\",\"Content\":\"已揽收\"}]}]";
            var entity = new JObject { ["Obj_Json"] = objJson }.ToString();
            // Serve is started before the call so the listener is ready when the helper posts.
            var request = LocalService.Serve("http://127.0.0.1:18729/", new JObject { ["IsSucceed"] = true, ["Entity"] = entity }.ToString());
            // TrackNO has spaces around it, which shows the request uses the trimmed number while
            // the rows keep the original.
            var tracks = YaXiangTrackDALHelper.GetTrack_YaXiang(new WayBillModel { TrackNO = " T1 ", Number = "N1" });
            var sent = JObject.Parse(request.Result.body);
            Assert.Equal("C001", (string)sent["customerCode"]);
            // The signature is ComputeMD5Hash over the JSON array of trimmed numbers, then the
            // customer code sent, then "k": here "[\"T1\"]" + "C001" + "k".
            Assert.Equal(YaXiangTrackDALHelper.ComputeMD5Hash("[\"T1\"]C001k"), (string)sent["signMsg"]);
            var track = Assert.Single(tracks);
            // The row keeps the untrimmed TrackNO, spaces included.
            Assert.Equal(" T1 ", track.TrackNo);
            Assert.Equal("已揽收", track.TrackName);
            // Position lands in TrackEnName and Content in TrackName.
            Assert.Equal("Shenzhen", track.TrackEnName);
            // The T-separated timestamp comes back as "yyyy-MM-dd HH:mm:ss" text, with a space in
            // place of the T.
            Assert.Equal("2026-01-02 15:04:05", track.CreateDate);
        }

        [Fact]
        public void YaXiangOrderWithAnErrorAndNoEntriesGivesNoTrackRows()
        {
            // A status of 0 with an errorMsg and null trackResponses must give an empty list, not
            // an exception.
            var objJson = "[{\"orderNo\":\"T1\",\"status\":\"0\",\"errorMsg\":\"no track\",\"trackResponses\":null}]";
            LocalService.Serve("http://127.0.0.1:18729/", new JObject { ["IsSucceed"] = true, ["Entity"] = new JObject { ["Obj_Json"] = objJson }.ToString() }.ToString());
            Assert.Empty(YaXiangTrackDALHelper.GetTrack_YaXiang(new WayBillModel { TrackNO = "T1" }));
        }

        [Fact]
        public void SignForReportsFailureWhenTheDatabaseIsDown()
        {
            // Ids holds the inside number and the marks joined by an underscore.
            var model = new V_WayBillModel_SignFor { Ids = "C001_M1", ImageUri = new List<string> { "a.jpg" } };
            // With the database down, the helper answers with code 1 and a message instead of
            // throwing.
            var response = SigForDALHelpr.InsertSignForMsg(model, new UserSession { UserId = 1 });
            Assert.Equal(1, response.code);
            Assert.Equal("签收信息添加失败", response.msg);
            // Before the failed insert, "C001_M1" is split at the underscore into InsideNO "C001"
            // and Marks "M1", and the split values stay on the model.
            Assert.Equal("C001", model.InsideNO);
            Assert.Equal("M1", model.Marks);
        }

        [Fact]
        public void CourierTracksNeedRowsBeforeTheDatabase()
        {
            // An empty list is refused with the fixed message; one row with only a DOCKNO passes
            // the check.
            Assert.Equal("插入的数据不可为空", Assert.Throws<Exception>(() => TrackDALHelper.AddLineclearTrack(new List<ConsignmentTrack>())).Message);
            Assert.ThrowsAny<SqlException>(() => TrackDALHelper.AddLineclearTrack(new List<ConsignmentTrack> { new ConsignmentTrack { DOCKNO = "D1" } }));
        }

        [Fact]
        public void WaybillTrackWithoutASessionGoesToTheDatabase()
        {
            // the delivery-notice callback adds tracks without a logged-in user
            Assert.ThrowsAny<SqlException>(() => TrackDALHelper.AddWayBillTrack(new SupportTrackModel { WayBillId = 1, TrackId = 2 }));
        }

        [Fact]
        public void WaybillTrackQueryNeedsAKeywordThenGoesToTheDatabase()
        {
            var session = new UserSession { UserId = 1, LoginCompany = "C" };
            // With an ordinary session an empty keyword is refused.
            Assert.Equal("运单号不可为空！", Assert.Throws<Exception>(() => TrackDALHelper.QueryWayBillTrack(new V_SupportTrackModel(), session)).Message);
            // This one UserId and LoginCompany pair gets an empty list without a query, even with
            // no keyword.
            Assert.Empty(TrackDALHelper.QueryWayBillTrack(new V_SupportTrackModel(), new UserSession { UserId = 191843, LoginCompany = "大猫" }));
            Assert.ThrowsAny<SqlException>(() => TrackDALHelper.QueryWayBillTrack(new V_SupportTrackModel { TrackKeywords = "N1" }, session));
            // The _FN variant shares the same keyword rule and also reaches the database.
            Assert.ThrowsAny<SqlException>(() => TrackDALHelper.QueryWayBillTrack_FN(new V_SupportTrackModel { TrackKeywords = "N1" }, session));
        }

        [Fact]
        public void PartnerTrackPostsTheKeyAndMarksToItsAddress()
        {
            // Answers with a track list in a data array; the helper's raw response text is
            // returned unparsed.
            var request = LocalService.Serve("http://127.0.0.1:18740/", "{\"data\":[{\"TrackName\":\"到港\"}]}");
            var res = TrackDALHelper.QueryYHWayBillTrack("FN1");
            var sent = JObject.Parse(request.Result.body);
            // The request goes to the /yh path of the partner address.
            Assert.Equal("/yh", request.Result.pathAndQuery);
            Assert.Equal("FN1", (string)sent["Marks"]);
            // Key is the app key and secret joined by "&".
            Assert.Equal("YOUR_YH_APP_KEY&YOUR_YH_APP_SECRET", (string)sent["Key"]);
            Assert.Equal("到港", (string)JObject.Parse(res)["data"][0]["TrackName"]);
        }

        [Fact]
        public void NexTracksCarryTheWaybillAndContainer()
        {
            var request = LocalService.Serve("http://127.0.0.1:18741/", "{\"data\":[{\"TrackName\":\"到港\"}]}");
            // The second argument is the inside number stamped onto every row.
            var tracks = JunChuanDALHelper.NEXTrack(new WayBillModel { Number = "N1", Marks = "M1", TrackNO = "T1" }, "C1");
            var sent = JObject.Parse(request.Result.body);
            // The NEX key is sent together with the waybill's marks.
            Assert.Equal(("NK", "M1"), ((string)sent["Key"], (string)sent["Marks"]));
            var track = Assert.Single(tracks);
            // Each row returned carries the waybill's Number, Marks and TrackNO, plus the inside
            // number passed in.
            Assert.Equal(("到港", "N1", "M1", "T1", "C1"), (track.TrackName, track.Number, track.Marks, track.TrackNo, track.InsideNO));
        }

        [Fact]
        public void SelfTracksGoToTheChannelAddressWithTheCallersToken()
        {
            var request = LocalService.Serve("http://127.0.0.1:18742/", "{\"data\":\"\"}");
            // ChannelAccount is used as the request address and Token as the Key.
            var tracks = JunChuanDALHelper.QuerySelfTrack(new WayBillModel { ChannelAccount = "http://127.0.0.1:18742/track", Token = "TK", Marks = "M1" });
            Assert.Equal("TK", (string)JObject.Parse(request.Result.body)["Key"]);
            // A data value that is an empty string gives no rows.
            Assert.Empty(tracks);
        }

        [Fact]
        public void DockingTracksSkipBlankNumbersAndUseTheDockingAddressAndToken()
        {
            // Ack is the string "true", and events sit under data.events.
            var request = LocalService.Serve("http://127.0.0.1:18743/", "{\"Ack\":\"true\",\"data\":{\"events\":[{\"description\":\"签收\",\"location\":\"KL\",\"datetime\":\"2026-01-02 03:04:05\"}]}}");
            var dtc = new DockingConfigurationModel { QueryTrackUrl = "http://127.0.0.1:18743/", AppToken = "AT" };
            // The blank number " " is skipped, so only "T1" is asked for.
            var tracks = DockingConfigurationPrintPushDALHelper.QueryJunChuanTrack_Docking(dtc, new List<string> { " ", "T1" }, null);
            // The tracking path is appended to QueryTrackUrl.
            Assert.Equal("/api/Express/Order/Tracking", request.Result.pathAndQuery);
            // AppToken travels in a Token header, not in the body.
            Assert.Equal("AT", request.Result.headers["Token"]);
            Assert.Equal("T1", (string)JObject.Parse(request.Result.body)["number"]);
            var track = Assert.Single(tracks);
            // The track name is the event description followed by a single space, as pinned here.
            Assert.Equal(("T1", "签收 "), (track.TrackNo, track.TrackName));
        }

        [Fact]
        public void AsiaTracksAreAskedByWaybillIdAndRead()
        {
            // A waybill with no Id is refused before any request.
            Assert.Equal("请传入需要查询的运单号", Assert.Throws<Exception>(() => ASIAExpressDALHelper.QueryOrderTracking(new WayBillModel())).Message);
            var request = LocalService.Serve("http://127.0.0.1:18750/asia/", "{\"TrackItems\":[{\"Tracks\":[{\"Time\":\"2026-01-02 10:00\",\"State\":3,\"Rem\":\"Delivered\"}]}]}");
            var tracking = ASIAExpressDALHelper.QueryOrderTracking(new WayBillModel { Id = 7 });
            // OrderNos carries the waybill Id as text: Id 7 is sent as "7".
            Assert.Equal("7", (string)JObject.Parse(request.Result.body)["OrderNos"][0]);
            // The nested answer (items, then tracks) is returned as read, so State and Rem keep
            // their values.
            var track = Assert.Single(Assert.Single(tracking.TrackItems).Tracks);
            Assert.Equal(3, track.State);
            Assert.Equal("Delivered", track.Rem);
        }

        [Fact]
        public void GouZoonTracksAreAddedToTheStoredOnes()
        {
            // The code is matched as the string "200".
            var request = LocalService.Serve("http://127.0.0.1:18751/", "{\"code\":\"200\",\"data\":[{\"time\":\"2026-01-02 10:00\",\"content\":\"已签收\"}]}");
            var stored = new List<V_SupportTrackModel> { new V_SupportTrackModel { TrackName = "入库" } };
            // The stored rows are passed in and the fetched ones are appended after them.
            var tracks = GouZoonDALHelper.QueryLogisticTracking(new V_WayBillModel { Id = 7, TrackNo = "EM1", Marks = "M1" }, stored);
            Assert.Equal("/logisticOrder/track", request.Result.pathAndQuery);
            Assert.Equal("EM1", (string)JObject.Parse(request.Result.body)["trackNo"]);
            // One stored row plus one fetched row gives 2, with the fetched one at index 1.
            Assert.Equal(2, tracks.Count);
            Assert.Equal("已签收", tracks[1].TrackName);
            // The fetched row's Number is the waybill Id as text, "7".
            Assert.Equal("7", tracks[1].Number);
        }

        [Fact]
        public void YtoTracksAreReadWhenTheCodeIsSuccess()
        {
            var request = LocalService.Serve("http://127.0.0.1:18752/", "{\"code\":\"200\",\"data\":[{\"time\":\"2026-01-02 10:00\",\"content\":\"派送中\"}]}");
            // The number is sent as trackNo and copied onto each row's TrackNo.
            var track = Assert.Single(YTOExpressDALHelper.QueryYTOExpressTrack("YT1"));
            Assert.Equal("YT1", (string)JObject.Parse(request.Result.body)["trackNo"]);
            Assert.Equal("派送中", track.TrackName);
            Assert.Equal("YT1", track.TrackNo);
            // Serving again on the same address replaces the answer. A code of "500" gives an
            // empty list, not an exception.
            request = LocalService.Serve("http://127.0.0.1:18752/", "{\"code\":\"500\",\"msg\":\"no such number\"}");
            Assert.Empty(YTOExpressDALHelper.QueryYTOExpressTrack("YT1"));
        }

        [Fact]
        public void KecTrackQueryNeedsAKeywordThenReachesTheDatabase()
        {
            var session = new UserSession { UserId = 1, LoginCompany = "天齐" };
            // A keyword of only whitespace counts as empty.
            Assert.Equal("运单号不可为空！", Assert.Throws<Exception>(() => TrackDALHelper.QueryWayBillTrack_KEC(new V_SupportTrackModel { TrackKeywords = " " }, session)).Message);
            Assert.ThrowsAny<SqlException>(() => TrackDALHelper.QueryWayBillTrack_KEC(new V_SupportTrackModel { TrackKeywords = "N1" }, session));
            // An InsideNO alone is enough for the support-track query to reach the database.
            Assert.ThrowsAny<SqlException>(() => TrackDALHelper.QuerySupportTrackInfo(new SupportTrackModel { InsideNO = "C1" }));
        }

        [Fact]
        public void GzbhTrackOfANumberWithoutDetailsIsEmpty()
        {
            // OrderUrl is static and is set before the call; it stays set for any later test in
            // this process.
            GZBHDALHelper.OrderUrl = "http://127.0.0.1:18766";
            var request = LocalService.Serve("http://127.0.0.1:18766/", "{\"status\":200,\"response\":null}");
            // A status of 200 with a null response gives no rows.
            Assert.Empty(GZBHDALHelper.QueryGZBHBillTrack("GZ1"));
            // The order number is part of the path, and customerCode follows as a query parameter.
            Assert.StartsWith("/api/v1/dedicatedline/customer/order/detail/GZ1?customerCode=", request.Result.pathAndQuery);
        }
    }
}
