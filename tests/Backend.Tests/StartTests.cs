using System.Data.SqlClient;
using MIROVIA.Services.LY.DAL;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The start part: the scheduler's push jobs up to the database (none listens here).
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void WuKongQueueWriteReportsZeroWhenTheDatabaseIsDown()
        {
            // callers in the parcel flows log the result; a failed queue write must not throw into them
            Assert.Equal(0, WuKongDALHelper.InsertPushData("{\"expressno\":\"E1\"}", "入库", "E1", "1"));
        }

        [Fact]
        public void PushJobsReadTheirQueueFromTheDatabase()
        {
            Assert.Throws<SqlException>(() => WuKongDALHelper.WuKongPush());
            Assert.Throws<SqlException>(() => DiPaiOrderDALHelper.PushDiPaiOrderTrackToYiJingTong());
        }
    }
}
