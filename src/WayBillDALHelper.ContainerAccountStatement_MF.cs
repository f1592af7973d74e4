/*
 * Builds a customer account statement as an Excel file and returns the generated file name.
 * ExportAccountStatementByContainer_MF validates the customer and date input, then loads the
 * waybill rows through QueryWayBillProfitByContainer_MF. It reads the company name and short name
 * to choose a template, and fills each row's remarks before ExcelHeper writes the file. Only after
 * that write returns does ExportAccountStatementState flag the same waybill ids as exported, each
 * method using its own connection.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 导出对账单的方法公共方法
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        public static string ExportAccountStatementByContainer_MF(Model.UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            // Stays empty until the file is built; every failure is rethrown, so a name is
            // returned only for a written file.
            string fileName = "";
            try
            {
                if (v_WayBillModel == null || string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId))
                {
                    throw new Exception("导出对账单必须选择一个客户！");
                }
                List<V_WayBillModel> v_WayBillLists = new List<V_WayBillModel>();
                // At least one of the two ranges is required; when both are set, BegEndDate is the
                // one shown in the statement.
                if (string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate) && string.IsNullOrWhiteSpace(v_WayBillModel.UnpackingDate))
                {
                    throw new Exception("请选择时间范围！");
                }
                AccountStatementModel accountStatementModel = new AccountStatementModel();
                // The rows are fetched before the connection opens, but their count is checked
                // only inside it, after the company name lookup.
                v_WayBillLists = QueryWayBillProfitByContainer_MF(userSession, v_WayBillModel);
                string timeShow = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    // The value must contain the " - " separator so that two parts exist; the
                    // shown text becomes "start至end " with a trailing space.
                    string[] dateTimes = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    timeShow += String.Format("{0}至{1} ", dateTimes[0], dateTimes[1]);
                }
                else if (!string.IsNullOrWhiteSpace(v_WayBillModel.UnpackingDate))
                {
                    string[] dateTimes = v_WayBillModel.UnpackingDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    timeShow += String.Format("{0}至{1} ", dateTimes[0], dateTimes[1]);
                }
                accountStatementModel.BegEndDate = timeShow;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql1 = string.Format("select CompanyName from V_BD_PeersInfo where CustomerId=@CustomerId");
                    // QueryFirstOrDefault yields null when no row matches, so CompanyName may be
                    // null in the export.
                    var results1 = conn.QueryFirstOrDefault<string>(sql1, new { CustomerId = v_WayBillModel.CustomerId });
                    accountStatementModel.CompanyName = results1;
                    // 检查是否查询到数据
                    if (v_WayBillLists.Count <= 0)
                    {
                        throw new Exception("没有查相关对账单！");
                    }
                    string path = ConfigHelper.GetConfigValue(Model.ConfigKey.ExportFilePath);
                    string exportPath = string.Format("{0}\\{1}", path, ExportFilePath.ExportPath);          //导出的路径
                    string templatePath = string.Format("{0}\\{1}", path, ExportFilePath.AccountStatementTemplate);    //导出模板路径
                    //特定客户的账单切换模板
                    string sql = string.Format("select ShortCompanyName from V_BD_Customer where Id=@CustomerId");
                    var shortCompanyName = conn.QueryFirstOrDefault<string>(sql, new { CustomerId = v_WayBillModel.CustomerId });
                    // Only an exact match on this short name switches to the alternative template;
                    // a null or any other name keeps the default.
                    if (!string.IsNullOrWhiteSpace(shortCompanyName) && shortCompanyName == "菲速国际")
                    {
                        templatePath = string.Format("{0}\\{1}", path, ExportFilePath.AccountStatementTemplate_fs);
                    }
                    // Old exports are pruned on every call, before the new file is written.
                    FileHelper.DeleteSpecialDirectoryData(exportPath, 5);   //清除超过5小时的导出记录文件
                    // The name comes from the first row only; if cleaning leaves an empty string,
                    // LastOrDefault gives '\0' and the name becomes "-" plus the timestamp.
                    string customerString = ExcelHeper.RemoveSpecialCharacter(v_WayBillLists[0].CustomerName, "-");
                    if (customerString.LastOrDefault() != '-')
                    {
                        customerString += "-";
                    }
                    // The file name carries the cleaned customer name plus a timestamp to the second,
                    // e.g. "Name-20240101093005.xlsx"; two exports in the same second for the same
                    // customer share a name.
                    fileName = customerString + String.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    accountStatementModel.v_WayBillModels = v_WayBillLists;
                    foreach (var item in accountStatementModel.v_WayBillModels)
                    {
                        // Overwrites Remarks on the fetched rows in place, so the Excel writer
                        // sees the assembled text.
                        item.Remarks = assembleCustRemarkToWayBillProfit(item);
                    }
                    ExcelHeper.ExportAccountStatement_MF(userSession, templatePath, String.Format("{0}\\{1}", exportPath, fileName), accountStatementModel, null);

                    //更改【导出状态】
                    var wayBillIds = v_WayBillLists.Select(i => i.Id.GetValueOrDefault()).ToList();
                    // Runs only if the Excel write returned without throwing, so a failed export
                    // leaves the status unchanged.
                    ExportAccountStatementState(wayBillIds);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileName;
        }
        /// <summary>
        /// 更改对账单导出状态
        /// </summary>
        /// <param name="lstWaybillId"></param>
        /// <returns></returns>
        public static bool ExportAccountStatementState(List<Int64> lstWaybillId)
        {
            bool result = false;
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string sql = string.Format("update  T_SAL_WAYBILL set FISEXPORT='是' where FID in @Ids");

                // Dapper expands the list into an IN clause with one parameter per id.
                int dCount = conn.Execute(sql, new { Ids = lstWaybillId });

                // True when at least one row was updated; rows already flagged still count,
                // because the update sets the value again.
                result = dCount > 0 ? true : false;
            }
            return result;
        }
    }
}
