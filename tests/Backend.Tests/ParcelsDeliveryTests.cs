/*
 * Checks that each inbound-parcel and delivery-order helper refuses bad input with its own
 * exception type, message or response before any query is built, and that valid input goes on
 * until the database call fails. Getting that far is shown by a SqlException. For a helper that
 * wraps the failure, it is shown by a plain Exception whose message starts with whatever
 * Database.ConnectFailure() returns. Each test builds its own models and passes the shared Session
 * in.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Model;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Inbound parcels and delivery orders, up to the database (none listens here).
    /// </summary>
    public class ParcelsDeliveryTests
    {
        /// <summary>
        /// Shared by the tests that don't build their own session; no test assigns to it, so one
        /// test's calls can't change another's input.
        /// </summary>
        private static readonly UserSession Session = new UserSession { UserId = 1, Company = 1, LoginCompany = "TEST" };

        /// <summary>
        /// Each row pairs an input with the exact message expected. A null IsNowDelivery comes with
        /// an empty number list. "1" comes with one number but no address, so only the address
        /// check can fail.
        /// </summary>
        [Theory]
        [InlineData(null, "传入的参数不允许为空！")]
        [InlineData("1", "直发订单需要传入地址信息")]
        public void ParcelForecastChecksTheBatchBeforeTheDatabase(string isNowDelivery, string message)
        {
            // The number list is chosen from the flag, so the null row also has no parcel numbers
            // to forecast.
            var batch = new BatchExpressModel { IsNowDelivery = isNowDelivery, ExpressCollection = isNowDelivery == null ? new List<string>() : new List<string> { "E1" } };
            // The session carries only a UserId, which shows these checks need no company or login
            // company.
            Assert.Equal(message, Assert.Throws<Exception>(() => ExpressDALHelper.ExpressForcast(new UserSession { UserId = 1 }, batch)).Message);
        }

        [Fact]
        public void DeliveryOrderJobsReachTheDatabase()
        {
            // Add and modify raise the driver's SqlException unwrapped, so the test pins that
            // exact type.
            Assert.Throws<SqlException>(() => DeliveryOrderDALHelper.AddDeliveryOrder(new DeliveryOrderModel { Number = "D1" }, Session));
            Assert.Throws<SqlException>(() => DeliveryOrderDALHelper.ModifyDeliveryLine(new DeliveryLineModel { Id = 1, Number = "L1", UnitPrice = 12.5m, Volume = 3.2m }, Session));
            // GetENTTotalNumber takes no input and wraps the driver's failure in a plain
            // Exception, so only the message prefix is compared.
            Assert.StartsWith(Database.ConnectFailure(), Assert.Throws<Exception>(() => DeliveryOrderDALHelper.GetENTTotalNumber()).Message);
        }

        [Fact]
        public void ParcelDeleteRefusesAnIdThatIsNoNumberBeforeTheDatabase()
        {
            // "1,x" fails the all-numbers check with ArgumentException before any connection is
            // made; "1,2" passes it and reaches the database.
            Assert.Throws<ArgumentException>(() => ExpressDALHelper.BachDeleteExpress(Session, new Conditions { ids = "1,x" }));
            Assert.Throws<SqlException>(() => ExpressDALHelper.BachDeleteExpress(Session, new Conditions { ids = "1,2" }));
        }

        [Fact]
        public void OffShelfWithoutRemarkIsRefused()
        {
            // With a parcel number present but Remarks empty, the helper answers with a response
            // instead of throwing: code 1 and the fixed message.
            HttpResponseModel res = ExpressDALHelper.ExpressOffShelf(new BatchExpressModel { ExpressCollection = new List<string> { "E1" }, Remarks = "" }, Session);
            Assert.Equal(1, res.code);
            Assert.Equal("快递号或者备注信息为空", res.msg);
        }

        /// <summary>
        /// Null and zero are both treated as a missing height.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData(0)]
        public void ParcelVolumeNeedsAHeight(int? height)
        {
            // Length, width and quantity are valid, so only the height can trip the size check.
            var parcel = new ParcelVModel { ParcelNO = "P1", Length = 10, Width = 10, Height = height, QTY = 1 };
            var ex = Assert.Throws<Exception>(() => ExpressDALHelper.AddParcelVolume(Session, parcel));
            Assert.Contains("长宽高不可为空", ex.Message);
        }

        [Fact]
        public void SplitAndTurnGroupCheckTheirInputFirst()
        {
            // An empty split model fails on the missing parcel number; it raises a plain
            // Exception, not a SqlException.
            Assert.Equal("快递单号接收失败！", Assert.Throws<Exception>(() => ExpressDALHelper.ExpressSplitting(new ExpressSplitModel(), Session)).Message);
            // An empty id list is refused before the database.
            Assert.Throws<Exception>(() => ExpressDALHelper.BatchTurnGroup(Session, new ExpressIdModel { ExpressIds = new List<long>() }));
            // A number plus a primary id is enough to pass the split checks.
            Assert.Throws<SqlException>(() => ExpressDALHelper.ExpressSplitting(new ExpressSplitModel { ExpressNO = "E1", PrimaryId = 1 }, Session));
        }

        [Fact]
        public void ShelvingAndTrackBatchCheckTheirInputThenReachTheDatabase()
        {
            // A shelf number with no parcels is refused; adding one parcel is enough to reach the
            // database.
            Assert.Throws<Exception>(() => ExpressDALHelper.PutOnShelf(Session, new OnShelfModel { ShelfNO = "A1" }));
            Assert.Throws<SqlException>(() => ExpressDALHelper.PutOnShelf(Session, new OnShelfModel { ShelfNO = "A1", ExpressCollection = new List<ExpressModel> { new ExpressModel { ExpressNO = "e1" } } }));
            // An empty batch carries neither number nor ids, so the track helper refuses it.
            Assert.Throws<Exception>(() => DeliveryOrderDALHelper.BatchAddWaybillTrackByNumber(Session, new BatchDeliveryOrder()));
        }

        [Fact]
        public void ForecastRefusesTheSameNumberTwiceAfterNormalising()
        {
            // " YT1 " becomes "YT1" after trimming and upper-casing, as does "yt1", so the batch
            // holds one number twice. The error names the normalised form.
            var batch = new BatchExpressModel { CustomerId = 1, ExpressCollection = new List<string> { "yt1", " YT1 " } };
            var ex = Assert.Throws<Exception>(() => ExpressDALHelper.BatchAddExpress(Session, batch));
            Assert.Contains("YT1", ex.Message);
            // The same batch with the duplicate removed passes the check and goes on to the
            // insert.
            batch.ExpressCollection = new List<string> { "yt1" };
            Assert.Throws<SqlException>(() => ExpressDALHelper.BatchAddExpress(Session, batch));
        }

        [Fact]
        public void SelfPickupNeedsANumberOrIdsThenReachesTheDatabase()
        {
            // An empty batch has neither Number nor Ids, so the fixed prompt is thrown.
            Assert.Equal("请输入运单号", Assert.Throws<Exception>(() => DeliveryOrderDALHelper.SaveDeliveryOrderSelfPickup(Session, new BatchDeliveryOrder())).Message);
            // Spaces and an empty entry in the id list don't stop the checks; the call still
            // reaches the database.
            Assert.Throws<SqlException>(() => DeliveryOrderDALHelper.SaveDeliveryOrderSelfPickup(Session, new BatchDeliveryOrder { Ids = "1, 2,,3" }));
        }

        [Fact]
        public void SignForAndDriverArrangingCheckTheirInputThenReachTheDatabase()
        {
            // Sign-for refuses a batch without a number before anything else; a number plus one
            // image reaches the database.
            Assert.Equal("请输入需要签收的单号", Assert.Throws<Exception>(() => DeliveryOrderDALHelper.DeliveryOrderSignFor(Session, new BatchDeliveryOrder())).Message);
            Assert.Throws<SqlException>(() => DeliveryOrderDALHelper.DeliveryOrderSignFor(Session, new BatchDeliveryOrder { Number = "D1", ImageList = new List<string> { "a.jpg" } }));
            // A vehicle without a driver is refused; the message is matched by its fragment only.
            Assert.Contains("司机必须选择", Assert.Throws<Exception>(() => DeliveryOrderDALHelper.LineArrangeDriver(Session, new V_DeliveryLineModel { Id = 1, VehicleId = 1 })).Message);
            Assert.Throws<SqlException>(() => DeliveryOrderDALHelper.LineArrangeDriver(Session, new V_DeliveryLineModel { Id = 1, DriverId = 1, VehicleId = 1 }));
        }

        [Fact]
        public void WarehousingNeedsANumberThenReachesTheDatabase()
        {
            // A warehousing model without a WayBillNumber is refused; setting it alone reaches the
            // database.
            Assert.Throws<Exception>(() => DeliveryOrderDALHelper.DeliveryOrderWarehousing(Session, new InsideNOCollectionModel()));
            Assert.Throws<SqlException>(() => DeliveryOrderDALHelper.DeliveryOrderWarehousing(Session, new InsideNOCollectionModel { WayBillNumber = "D1" }));
        }

        [Fact]
        public void ParcelDeleteAndRecycleReachTheDatabase()
        {
            // A null parcel is refused with a plain Exception, while an Id alone is enough for
            // delete and for the move to the recycle bin.
            Assert.Throws<Exception>(() => ExpressDALHelper.DeleteExpress(Session, null));
            Assert.Throws<SqlException>(() => ExpressDALHelper.DeleteExpress(Session, new ExpressModel { Id = 1 }));
            Assert.Throws<SqlException>(() => ExpressDALHelper.MoveExpressToRecycleBin(Session, new ExpressModel { Id = 1 }));
        }

        [Fact]
        public void ParcelRegisterAndEditReachTheDatabase()
        {
            // ThrowsAny accepts either the raw SqlException or a wrapped failure, since only
            // reaching the database is checked here.
            Assert.ThrowsAny<Exception>(() => ExpressDALHelper.AddExpress(new ExpressModel { ExpressNO = "E1", CustomerId = 1 }, Session));
            Assert.ThrowsAny<Exception>(() => ExpressDALHelper.ModifyExpress(new ExpressModel { Id = 1, ExpressNO = "E1" }, Session));
        }

        [Fact]
        public void SignForPhotosNeedANumberOrAPositiveId()
        {
            // Id 0 with no number is refused before any query is built.
            var ex = Assert.Throws<Exception>(() => DeliveryOrderDALHelper.QuerySignForPhotoByDeliveryOrderNumber(new DeliveryOrderModel { Id = 0 }));
            Assert.Equal("传入参数不对,单号必传！", ex.Message);
        }
    }
}
