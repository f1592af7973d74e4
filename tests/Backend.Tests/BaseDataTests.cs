/*
 * Exercises base-data helpers and checks either the validation message thrown before any query or
 * the way each helper words the failure when its query cannot connect. A theory compares a message
 * prefix and then uses the length beyond it to tell whether the server's error text was appended.
 * Two tests start a one-shot listener through LocalService.Serve before calling the helper and
 * then read the captured request. The OSS test writes to and reads from the bucket the helper is
 * configured for.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Text;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.DAL.ToolDAL;
using MIROVIA.Services.LY.Model;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Base data: mark areas, ports, recovery, docking settings, staff columns, tools and OSS.
    /// No SQL Server runs here, so the database steps stop at the connection.
    /// </summary>
    public class BaseDataTests
    {
        /// <summary>
        /// Null mark and empty area each fail validation with a complete message, so nothing
        /// follows the expected text; with both present the helper goes on to the database and
        /// appends the connection error after "Error:".
        /// </summary>
        [Theory]
        [InlineData(null, "A1", "添加失败,Error:唛头不能为空", false)]
        [InlineData("M1", "", "添加失败,Error:库区不能为空", false)]
        [InlineData("M1", "A1", "添加失败,Error:", true)]
        public void MarkAreaNeedsMarkAndAreaBeforeTheDatabase(string mark, string area, string message, bool reachesServer)
        {
            var ex = Assert.Throws<Exception>(() => MarkAreaDALHelper.AddMarkArea(new MarkAreaModel { Mark = mark, Area = area }));
            Assert.StartsWith(message, ex.Message);
            // For the third row the message must be strictly longer than "添加失败,Error:", which
            // shows the server's text was added; for the first two rows it must be exactly the
            // prefix.
            Assert.Equal(reachesServer, ex.Message.Length > message.Length);
        }

        [Fact]
        public void MarkAreaBatchTakesWindowsLinesAndATrailingNewline()
        {
            // CRLF separators plus a trailing newline must not yield an empty mark, so the failure
            // is the batch wrapper's server error and not the emptiness check.
            var ex = Assert.Throws<Exception>(() => MarkAreaDALHelper.BatchAddMarkArea(new MarkAreaModel { Marks = "M1\r\nM2\r\n", Area = "A1" }));
            Assert.StartsWith("批量添加失败,Error:", ex.Message);
            Assert.DoesNotContain("不能为空", ex.Message);
        }

        [Fact]
        public void PortInsertReportsTheServerFailure()
        {
            string msg;
            // This helper reports failure through its return value and out message instead of
            // throwing.
            Assert.False(PortInfoDALHelper.AddPortInfo(new PortInfoModel { Name = "Port", EnName = "Port", Number = "P1" }, out msg));
            Assert.Equal("添加失败,服务器异常,请联系管理员。", msg);
        }

        [Fact]
        public void RecoveryRemovalNeedsTheExpressNumbers()
        {
            // An express model with no numbers is rejected before the session is used for any
            // query.
            var ex = Assert.Throws<Exception>(() => DeleteRecoveryDALHelper.RemoveDeleteExpress(new UserSession { UserId = 1 }, new DeleteRecoveryExpress()));
            Assert.Equal("请传入快递单号", ex.Message);
        }

        [Fact]
        public void DockingSettingIsFormattedFromTheSessionThenFailsAtTheServer()
        {
            var model = new DockingConfigurationModel();
            // The helper copies the session's user id and company onto the caller's model before
            // the insert, so those values stay on the model even though the insert fails.
            var ex = Assert.Throws<Exception>(() => DockingConfigurationDALHelper.AddDockingConfigurationModel(model, new UserSession { UserId = 7, LoginCompany = "C1" }));
            Assert.Equal("添加对接配置失败，服务器信息异常请联系管理员", ex.Message);
            Assert.Equal(7, model.CreateUserID);
            Assert.Equal("C1", model.CompanyName);
        }

        [Fact]
        public void StaffColumnLayoutIsReadFromTheDatabase()
        {
            // No validation comes first: the query is the first step and its SqlException is not
            // wrapped.
            Assert.ThrowsAny<SqlException>(() => OtherHelp.QueryStaffColumnIndex(new StaffColumnIndex { StaffId = 1, TableNumber = "T1" }));
        }

        [Fact]
        public void CurrencyConversionRejectsANonNumericCustomer()
        {
            // Both calls return an empty table instead of throwing, one for a customer id that is
            // not numeric and one for an empty argument.
            Assert.Equal(0, ToolDALHelper.AmountAfterConversion("abc", 10m).Rows.Count);
            Assert.Equal(0, ToolDALHelper.GetConversion("").Rows.Count);
        }

        [Fact]
        public void CustomsFilesRoundTripThroughTheBucket()
        {
            // A fresh GUID key on each run means the read-back cannot pick up an object left by an
            // earlier run.
            var key = "customs/" + Guid.NewGuid().ToString("N") + ".txt";
            var data = Encoding.UTF8.GetBytes("declaration");
            Assert.True(CustomsOssHelper.PutObject(key, new MemoryStream(data)));
            Assert.Equal(data, CustomsOssHelper.GetObjectByte(key));
            // The Base64 read must equal a plain Convert.ToBase64String of the uploaded bytes,
            // with no prefix or line breaks.
            Assert.Equal(Convert.ToBase64String(data), CustomsOssHelper.GetObjectBase64(key));
        }
        [Fact]
        public void PriceListsNeedEntriesAndAnId()
        {
            // A price list with no detail rows is rejected, and so is a detail query with an empty
            // id; both checks run before any query.
            Assert.Equal("价目表明细不能为空！", Assert.Throws<Exception>(() => PriceListDALHelper.AddMarinePriceList(new MarinePriceListModel { Name = "M" })).Message);
            Assert.Equal("传入参数不对，请核查！", Assert.Throws<Exception>(() => PriceListDALHelper.QueryMarinePriceListDetail("")).Message);
        }

        [Fact]
        public void DeliveryNoticeImportNeedsItsFile()
        {
            // An import model with no file path fails before the session is used.
            var ex = Assert.Throws<Exception>(() => DeliveryCompanyDALHelper.ImportData(new UserSession { UserId = 1 }, new ImportDataModel()));
            Assert.Equal("The file path cannot be empty!", ex.Message);
        }

        [Fact]
        public void DeliveryTrackEventIsPushedWithTheApiKey()
        {
            // The listener is started before the call so it is ready to receive the push; the
            // helper's endpoint and API key come from the test configuration, and they must match
            // this port and "K-TEST".
            var request = LocalService.Serve("http://127.0.0.1:18730/", "{\"Response\":{\"Error\":\"0\",\"Message\":\"Accepted\"}}");
            var response = DeliveryCompanyDALHelper.PustTrackEvents(new PustTrackModel { AWBNum = "DO1", Status = "Delivered", Location = "KL" });
            // An "Error" of "0" in the answer maps to Success, and "Message" becomes msg.
            Assert.Equal(HttpResponseCode.Success, response.code);
            Assert.Equal("Accepted", response.msg);
            Assert.Equal("K-TEST", request.Result.headers["API-Key"]);
            Assert.Contains("\"AWBNum\":\"DO1\"", request.Result.body);
        }

        [Fact]
        public void YdkTrackEventsAreReadIntoTrackRows()
        {
            // Each entry in "details" becomes one track row.
            var request = LocalService.Serve("http://127.0.0.1:18731/", "{\"success\":1,\"data\":[{\"details\":[{\"track_occur_date\":\"2026-01-02 10:00\",\"track_location\":\"KL\",\"track_description\":\"到达\",\"track_description_en\":\"Arrived\"}]}]}");
            var tracks = InterfaceDockingDALHelper.YDKTrack(new V_WayBillModel { Id = 5, TrackNo = "Y1", Marks = "M1" }, new List<V_SupportTrackModel>());
            // The request body is a URL-encoded form, so it is decoded before the JSON fragment is
            // searched.
            Assert.Contains("\"tracking_number\":\"Y1\"", WebUtility.UrlDecode(request.Result.body));
            var track = Assert.Single(tracks);
            // Number comes from the waybill Id, Marks from the waybill, the names join location
            // and description with a space (for example "KL" and "到达" give "KL 到达"), and
            // CreateDate is the occur date as given.
            Assert.Equal(new[] { "5", "M1", "KL 到达", "KL Arrived", "2026-01-02 10:00" }, new[] { track.Number, track.Marks, track.TrackName, track.TrackEnName, track.CreateDate });
        }

        [Fact]
        public void TextImageMakesRoomForSpacesAndChineseCharacters()
        {
            // The System.Web runtime is prepared first, then a request context is installed for
            // the call and cleared in finally so it does not leak into later tests on the same
            // thread.
            MonoWebConfig.Keep();
            System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.HttpRequest("", "http://localhost/", ""), new System.Web.HttpResponse(TextWriter.Null));
            try
            {
                // The bitmap is opened from the path the helper returns and disposed so the file
                // is released; its width must equal the sum exactly, so changing the text, the
                // font or the spacing rules changes this value.
                using (var image = new System.Drawing.Bitmap(ImageDALHelper.SaveImageByStr("A 中", "text-image", "SimSun")))
                    Assert.Equal(38 + 29 + 54 + 20, image.Width);
            }
            finally
            {
                System.Web.HttpContext.Current = null;
            }
        }
    }
}
