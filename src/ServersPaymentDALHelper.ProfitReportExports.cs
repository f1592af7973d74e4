/*
 * Builds profit and performance reports as Excel files in a shared export folder, and bulk-updates
 * salesman commission on containers or waybills. Each of the four export methods follows the same
 * steps. It queries the full report list, then builds the folder path from configuration and calls
 * the folder cleanup helper on it. Next it writes a timestamped .xlsx file and returns only the
 * file name, not the full path. Any exception is rethrown to the caller, so a failure produces no
 * file name.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.Model;
using System.Data;
using Dapper;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ServersPaymentDALHelper
    {
        /// <summary>
        /// Nested private row shape whose fields, apart from Id, are all nullable.
        /// </summary>
        private sealed class PaymentStatementSnapshot
        {
            public long Id { get; set; }
            public long? ExpenseTypeId { get; set; }
            public long? ChargeUnit { get; set; }
            public long? CurrencyId { get; set; }
            public long? ServersId { get; set; }
            public decimal? UnitPrice { get; set; }
            public decimal? ChargeQuantity { get; set; }
            public decimal? Amount { get; set; }
            public decimal? ExchangeRate { get; set; }
            public int? CalculateType { get; set; }
            public string HappenDate { get; set; }
            public string Remarks { get; set; }
        }

        /// <summary>
        /// Nested private row shape that pairs expense type and currency ids with their names, an
        /// amount, an exchange rate and a HasStatement flag.
        /// </summary>
        private sealed class ReceivableExchangeRateSnapshot
        {
            public long Id { get; set; }
            public long? ExpenseTypeId { get; set; }
            public string ExpenseTypeName { get; set; }
            public long? CurrencyId { get; set; }
            public string CurrencyName { get; set; }
            public decimal? Amount { get; set; }
            public decimal? ExchangeRate { get; set; }
            public bool HasStatement { get; set; }
        }

        /// <summary>
        /// Static log4net logger named "logger", shared by all parts of this partial class.
        /// </summary>
        static log4net.ILog logger = log4net.LogManager.GetLogger("logger");


        /// <summary>
        /// 导出运单/柜 利润分析
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public static string ExportWaybillProfitAnalysisReport(UserSession userSession, ProfitAnalysisReportModel model)
        {
            string fileName = "";
            try
            {
                int totalCount = 0;
                // Only this rows list is used; the count the query sets through the ref argument
                // is not read afterwards.
                var lst = WaybillProfitAnalysisReport(userSession, model, ref totalCount, true);
                string basePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                // The export path is the configured base path joined to ExportFilePath.ExportPath
                // with a backslash, so the configured value should not end in one.
                string path = $@"{basePath}\{ExportFilePath.ExportPath}";
                // Cleanup runs on the shared folder before the new file is written, so it cannot
                // remove the file this call creates.
                FileHelper.DeleteSpecialDirectoryData(path, 5);
                // The yyyyMMddHHmmss stamp has one-second resolution, so two exports of the same
                // report in the same second get the same name.
                fileName = $"{"单票利润报表"}_{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                // The waybill export is the only one that passes true to the Excel writer; the
                // cabinet and performance exports pass false.
                ExcelHeper.ExportProfitAnalysis($@"{path}\{fileName}", lst, true);
                // Callers get the bare file name and must combine it with the export folder
                // themselves.
                return fileName;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 导出柜子 散柜 利润分析
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public static string ExportCabinetProfitAnalysisSG(UserSession userSession, ProfitAnalysisReportModel model)
        {
            string fileName = "";
            try
            {
                int totalCount = 0;
                var lst = CabinetProfitAnalysisReport_SG(userSession, model, ref totalCount, true);
                string basePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                string path = $@"{basePath}\{ExportFilePath.ExportPath}";
                FileHelper.DeleteSpecialDirectoryData(path, 5);
                fileName = $"{"散柜利润报表"}_{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                // Loose-container rows are written with the same writer and false flag as the
                // full-container and performance exports.
                ExcelHeper.ExportProfitAnalysis($@"{path}\{fileName}", lst, false);
                return fileName;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 导出柜子 整柜 利润分析
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public static string ExportCabinetProfitAnalysisZG(UserSession userSession, ProfitAnalysisReportModel model)
        {
            string fileName = "";
            try
            {
                int totalCount = 0;
                var lst = CabinetProfitAnalysisReport_ZG(userSession, model, ref totalCount, true);
                string basePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                string path = $@"{basePath}\{ExportFilePath.ExportPath}";
                FileHelper.DeleteSpecialDirectoryData(path, 5);
                fileName = $"{"整柜利润报表"}_{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                ExcelHeper.ExportProfitAnalysis($@"{path}\{fileName}", lst, false);
                return fileName;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// 导出业绩分析报表
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public static string ExportPerformanceAnalysisReport(UserSession userSession, ProfitAnalysisReportModel model)
        {
            string fileName = "";
            try
            {
                int totalCount = 0;
                var lst = PerformanceAnalysisReport(userSession, model, ref totalCount, true);
                string basePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                string path = $@"{basePath}\{ExportFilePath.ExportPath}";
                FileHelper.DeleteSpecialDirectoryData(path, 5);
                fileName = $"{"业绩分析报表"}_{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                // The performance rows go through ExportProfitAnalysis just like the profit
                // reports.
                ExcelHeper.ExportProfitAnalysis($@"{path}\{fileName}", lst, false);
                return fileName;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// 修改业务员提成(单票+整柜)
        /// </summary>
        /// <returns></returns>
        public static bool UpdateSalesManCommission(List<ProfitAnalysisModel> lst)
        {
            bool result = false;
            try
            {
                // An empty or null list throws instead of returning false, so the caller sees an
                // error message.
                if (lst == null || lst.Count == 0) { throw new Exception("请传入数据！"); }



                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //①.修改运单SQL
                    string wSql = "";
                    object wParam = null;
                    // A new SqlConnection starts closed, so this opens it before the update runs.
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    //柜子 
                    if (lst[0].ContainerId.ToLong() > 0)
                    {
                        wSql = @"Update T_SAL_CONTAINER set FSALESMANCOMMISSION = @SalesManCommission  where  FID in @Ids;";
                        // The commission comes from the first item only and is written to every
                        // listed id. For example, items with ContainerId 10, 11 and 12 and a
                        // first-item commission of 50 give one UPDATE that sets 50 on FIDs 10, 11
                        // and 12.
                        wParam = new { SalesManCommission = lst[0].SalesManCommission, Ids = lst.Select(r => r.ContainerId).ToList() };
                    }
                    else
                    {
                        wSql = @"Update T_SAL_WAYBILL set FSALESMANCOMMISSION = @SalesManCommission  where  FID in @Ids;";
                        // Dapper expands the Ids list in "in @Ids" into one parameter per id.
                        wParam = new { SalesManCommission = lst[0].SalesManCommission, Ids = lst.Select(r => r.WaybillId).ToList() };
                    }
                    int changeCount = conn.Execute(wSql, wParam);
                    // Returns true when at least one row changed; ids that match no row count as
                    // zero changes.
                    result = changeCount > 0 ? true : false;

                }



            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

    }
}
