using System;
using System.Data.SqlClient;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.Model;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Waybills, second half: the checks before the query, then the query up to the database (none listens here).
    /// </summary>
    public class Waybills2Tests
    {
        [Theory]
        [InlineData(null, 5L)]
        [InlineData(3L, 0L)]
        public void DeleteWayBillInvoiceNeedsTheLineAndTheWaybill(long? id, long? wayBillId)
        {
            var ex = Assert.Throws<Exception>(() => WayBillDALHelper.DeleteWayBillInvoice(new UserSession(), new WayBillDeclareModel { Id = id, WayBillId = wayBillId }));
            Assert.Contains("订单Id不允许为空", ex.Message);
        }

        [Fact]
        public void WayBillInvoiceIsReadFromTheDatabase()
        {
            Assert.Throws<SqlException>(() => WayBillDALHelper.QueryWayBillInvoice(new WayBillDeclareModel { WayBillId = 7 }));
        }
    }
}
