/*
 * Stamps the current time as the invoice export date on the given waybill rows of one container,
 * inside a transaction, and returns that same instant as text.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 发票导出：把柜内这些运单的发票导出日期（FExportIoDate）记为当前时间，返回 "dd/M/yyyy" 格式的日期
        /// （与 UpdateExportDoDate 对派送单导出日期的做法相同）
        /// </summary>
        public static string UpdateExportIoDate(string WaybillIds, long ContainerId, UserSession userSession = null)
        {
            DateTime exportIoDate = DateTime.Now;
            using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                conn.Open();
                using (var trans = conn.BeginTransaction())
                {
                    if (!string.IsNullOrWhiteSpace(WaybillIds))
                    {
                        // The comma list is trimmed and empty entries are dropped, so "12, ,15"
                        // becomes ["12","15"]. Dapper expands the list into the IN clause.
                        var waybillIdList = WaybillIds.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
                        conn.Execute("update T_SAL_Container_W set FExportIoDate = @ExportIoDate where FWAYBILLID in @WaybillIdList and FCONTAINERID=@ContainerId;",
                            new { ContainerId, ExportIoDate = exportIoDate, WaybillIdList = waybillIdList }, transaction: trans);
                    }
                    trans.Commit();
                }
            }
            // The date is still returned when WaybillIds is blank and no row was touched. The day
            // is two digits, the month is unpadded and the year has four digits.
            return exportIoDate.ToString("dd/M/yyyy");
        }
    }
}
