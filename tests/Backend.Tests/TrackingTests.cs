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
            Assert.ThrowsAny<SqlException>(() => TrackDALHelper.QueryTrackByLatest(new V_SupportTrackModel { TrackKeywords = "N1", SearchType = (int)TrackType.运单号 }));
        }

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
            var objJson = "[{\"orderNo\":\"T1\",\"status\":\"1\",\"trackResponses\":[{\"Date\":\"2026-01-02T15:04:05\",\"Position\":\"Shenzhen\",\"Content\":\"已揽收\"}]}]";
            var entity = new JObject { ["Obj_Json"] = objJson }.ToString();
            var request = LocalService.Serve("http://127.0.0.1:18729/", new JObject { ["IsSucceed"] = true, ["Entity"] = entity }.ToString());
            var tracks = YaXiangTrackDALHelper.GetTrack_YaXiang(new WayBillModel { TrackNO = " T1 ", Number = "N1" });
            var sent = JObject.Parse(request.Result.body);
            Assert.Equal("C001", (string)sent["customerCode"]);
            Assert.Equal(YaXiangTrackDALHelper.ComputeMD5Hash("[\"T1\"]C001k"), (string)sent["signMsg"]);
            var track = Assert.Single(tracks);
            Assert.Equal(" T1 ", track.TrackNo);
            Assert.Equal("已揽收", track.TrackName);
            Assert.Equal("Shenzhen", track.TrackEnName);
            Assert.Equal("2026-01-02 15:04:05", track.CreateDate);
        }

        [Fact]
        public void SignForReportsFailureWhenTheDatabaseIsDown()
        {
            var model = new V_WayBillModel_SignFor { Ids = "C001_M1", ImageUri = new List<string> { "a.jpg" } };
            var response = SigForDALHelpr.InsertSignForMsg(model, new UserSession { UserId = 1 });
            Assert.Equal(1, response.code);
            Assert.Equal("签收信息添加失败", response.msg);
            Assert.Equal("C001", model.InsideNO);
            Assert.Equal("M1", model.Marks);
        }

        [Fact]
        public void CourierTracksNeedRowsBeforeTheDatabase()
        {
            Assert.Equal("插入的数据不可为空", Assert.Throws<Exception>(() => TrackDALHelper.AddLineclearTrack(new List<ConsignmentTrack>())).Message);
            Assert.ThrowsAny<SqlException>(() => TrackDALHelper.AddLineclearTrack(new List<ConsignmentTrack> { new ConsignmentTrack { DOCKNO = "D1" } }));
        }

        [Fact]
        public void AsiaTracksAreAskedByWaybillIdAndRead()
        {
            Assert.Equal("请传入需要查询的运单号", Assert.Throws<Exception>(() => ASIAExpressDALHelper.QueryOrderTracking(new WayBillModel())).Message);
            var request = LocalService.Serve("http://127.0.0.1:18750/asia/", "{\"TrackItems\":[{\"Tracks\":[{\"Time\":\"2026-01-02 10:00\",\"State\":3,\"Rem\":\"Delivered\"}]}]}");
            var tracking = ASIAExpressDALHelper.QueryOrderTracking(new WayBillModel { Id = 7 });
            Assert.Equal("7", (string)JObject.Parse(request.Result.body)["OrderNos"][0]);
            var track = Assert.Single(Assert.Single(tracking.TrackItems).Tracks);
            Assert.Equal(3, track.State);
            Assert.Equal("Delivered", track.Rem);
        }

        [Fact]
        public void GouZoonTracksAreAddedToTheStoredOnes()
        {
            var request = LocalService.Serve("http://127.0.0.1:18751/", "{\"code\":\"200\",\"data\":[{\"time\":\"2026-01-02 10:00\",\"content\":\"已签收\"}]}");
            var stored = new List<V_SupportTrackModel> { new V_SupportTrackModel { TrackName = "入库" } };
            var tracks = GouZoonDALHelper.QueryLogisticTracking(new V_WayBillModel { Id = 7, TrackNo = "EM1", Marks = "M1" }, stored);
            Assert.Equal("/logisticOrder/track", request.Result.pathAndQuery);
            Assert.Equal("EM1", (string)JObject.Parse(request.Result.body)["trackNo"]);
            Assert.Equal(2, tracks.Count);
            Assert.Equal("已签收", tracks[1].TrackName);
            Assert.Equal("7", tracks[1].Number);
        }

        [Fact]
        public void YtoTracksAreReadWhenTheCodeIsSuccess()
        {
            var request = LocalService.Serve("http://127.0.0.1:18752/", "{\"code\":\"200\",\"data\":[{\"time\":\"2026-01-02 10:00\",\"content\":\"派送中\"}]}");
            var track = Assert.Single(YTOExpressDALHelper.QueryYTOExpressTrack("YT1"));
            Assert.Equal("YT1", (string)JObject.Parse(request.Result.body)["trackNo"]);
            Assert.Equal("派送中", track.TrackName);
            Assert.Equal("YT1", track.TrackNo);
            request = LocalService.Serve("http://127.0.0.1:18752/", "{\"code\":\"500\",\"msg\":\"no such number\"}");
            Assert.Empty(YTOExpressDALHelper.QueryYTOExpressTrack("YT1"));
        }

        [Fact]
        public void KecTrackQueryNeedsAKeywordThenReachesTheDatabase()
        {
            var session = new UserSession { UserId = 1, LoginCompany = "天齐" };
            Assert.Equal("运单号不可为空！", Assert.Throws<Exception>(() => TrackDALHelper.QueryWayBillTrack_KEC(new V_SupportTrackModel { TrackKeywords = " " }, session)).Message);
            Assert.ThrowsAny<SqlException>(() => TrackDALHelper.QueryWayBillTrack_KEC(new V_SupportTrackModel { TrackKeywords = "N1" }, session));
            Assert.ThrowsAny<SqlException>(() => TrackDALHelper.QuerySupportTrackInfo(new SupportTrackModel()));
        }
    }
}
