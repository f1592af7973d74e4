using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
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
        [Theory]
        [InlineData(null, "A1", "添加失败,Error:唛头不能为空", false)]
        [InlineData("M1", "", "添加失败,Error:库区不能为空", false)]
        [InlineData("M1", "A1", "添加失败,Error:", true)]
        public void MarkAreaNeedsMarkAndAreaBeforeTheDatabase(string mark, string area, string message, bool reachesServer)
        {
            var ex = Assert.Throws<Exception>(() => MarkAreaDALHelper.AddMarkArea(new MarkAreaModel { Mark = mark, Area = area }));
            Assert.StartsWith(message, ex.Message);
            Assert.Equal(reachesServer, ex.Message.Length > message.Length);
        }

        [Fact]
        public void PortInsertReportsTheServerFailure()
        {
            string msg;
            Assert.False(PortInfoDALHelper.AddPortInfo(new PortInfoModel { Name = "Port", EnName = "Port", Number = "P1" }, out msg));
            Assert.Equal("添加失败,服务器异常,请联系管理员。", msg);
        }

        [Fact]
        public void RecoveryRemovalNeedsTheExpressNumbers()
        {
            var ex = Assert.Throws<Exception>(() => DeleteRecoveryDALHelper.RemoveDeleteExpress(new UserSession { UserId = 1 }, new DeleteRecoveryExpress()));
            Assert.Equal("请传入快递单号", ex.Message);
        }

        [Fact]
        public void DockingSettingIsFormattedFromTheSessionThenFailsAtTheServer()
        {
            var model = new DockingConfigurationModel();
            var ex = Assert.Throws<Exception>(() => DockingConfigurationDALHelper.AddDockingConfigurationModel(model, new UserSession { UserId = 7, LoginCompany = "C1" }));
            Assert.Equal("添加对接配置失败，服务器信息异常请联系管理员", ex.Message);
            Assert.Equal(7, model.CreateUserID);
            Assert.Equal("C1", model.CompanyName);
        }

        [Fact]
        public void StaffColumnLayoutIsReadFromTheDatabase()
        {
            Assert.ThrowsAny<SqlException>(() => OtherHelp.QueryStaffColumnIndex(new StaffColumnIndex { StaffId = 1, TableNumber = "T1" }));
        }

        [Fact]
        public void CurrencyConversionRejectsANonNumericCustomer()
        {
            Assert.Equal(0, ToolDALHelper.AmountAfterConversion("abc", 10m).Rows.Count);
            Assert.Equal(0, ToolDALHelper.GetConversion("").Rows.Count);
        }

        [Fact]
        public void CustomsFilesRoundTripThroughTheBucket()
        {
            var key = "customs/" + Guid.NewGuid().ToString("N") + ".txt";
            var data = Encoding.UTF8.GetBytes("declaration");
            Assert.True(CustomsOssHelper.PutObject(key, new MemoryStream(data)));
            Assert.Equal(data, CustomsOssHelper.GetObjectByte(key));
            Assert.Equal(Convert.ToBase64String(data), CustomsOssHelper.GetObjectBase64(key));
        }
    }
}
