/*
 * Builds customer account statement Excel files, with one public method per layout or login
 * company; most of them follow the same pipeline. A method checks the request, turns the "start -
 * end" range into display text, loads the statement rows through QueryWayBillProfit and looks up
 * the customer's company name. It then picks a template path from the configured export root,
 * clears old files from the export folder and names the output after the first row's customer plus
 * a timestamp. Next it fills row remarks, hands everything to an ExcelHeper writer, and finally
 * passes the exported row ids to ExportAccountStatementState. That last call comes after the
 * writer returns, so any exception on the way leaves the rows unmarked.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 导出对账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WayBillModel"></param>
        /// <returns>返回下载文件名称</returns>
        /// <exception cref="Exception"></exception>
        public static string ExportAccountStatement_LuTe(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            // Stays empty until the rows are known; every failure below throws instead of
            // returning, so a normal return always carries the generated name.
            string FileName = "";
            // The catch block only rethrows, so callers get the Chinese validation messages below
            // unchanged and can show them as they are.
            try
            {
                // A customer is mandatory: CustomerId feeds the company-name lookup and the 闽菲
                // template check, and a null model is rejected here before any property is read.
                if (v_WayBillModel == null || string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId))
                {
                    throw new Exception("导出对账单必须选择一个客户！"); ;
                }

                // Checked before any database or file work, so a missing range costs nothing but
                // this exception.
                if (string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    throw new Exception("请选择时间范围！"); ;
                }
                // Collects the date text, company name and rows that the Excel writer reads from
                // one object.
                var accountStatementModel = new AccountStatementModel();
                List<V_WayBillModel> v_WayBillModels = new List<V_WayBillModel>();
                //查询对账单数据
                string date = "";
                // Always true here because of the earlier check. The range is split on " - " with
                // spaces, so "A - B" becomes "A至B " with a trailing space; text without that
                // separator yields a single element and indexing [1] throws
                // IndexOutOfRangeException.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    string[] SelectedDateArray = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    date += $"{SelectedDateArray[0]}至{SelectedDateArray[1]} ";
                }
                accountStatementModel.BegEndDate = date;
                // This connection serves only the company-name and short-name lookups;
                // QueryWayBillProfit is called without it.
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Row selection is entirely up to QueryWayBillProfit, which gets the same
                    // session and filter model the caller passed in.
                    v_WayBillModels = QueryWayBillProfit(userSession, v_WayBillModel);
                    string sql = $"select CompanyName from V_BD_PeersInfo where CustomerId=@CustomerId";
                    // QueryFirstOrDefault gives null when the customer has no V_BD_PeersInfo row,
                    // so CompanyName may reach the writer as null.
                    var companyName = connection.QueryFirstOrDefault<string>(sql, new { CustomerId = v_WayBillModel.CustomerId });
                    accountStatementModel.CompanyName = companyName;
                    // An empty result stops here, before the export folder is cleaned or any file
                    // is written, and no rows are marked as exported.
                    if (!(v_WayBillModels.Count > 0))
                    {
                        throw new Exception("没有查相关对账单！"); ;
                    }


                    //这里Excel模板地址从配置文件里取的
                    string filePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    //导出文件保存地址
                    string exportExcelPath = $"{filePath}\\{ExportFilePath.ExportPath}";

                    // Fixed default template relative to the configured root; only the 闽菲 branch
                    // below can replace it.
                    string templatePath = $"{filePath}\\Template\\LUTE_Statements.xlsx";//default value
                    //根据不同客户选择不同模板
                    if (userSession.LoginCompany == "闽菲")
                    {
                        // The short-name lookup runs only for 闽菲 logins and reuses the open
                        // connection.
                        sql = $"select ShortCompanyName from V_BD_Customer where Id=@CustomerId";
                        var shortcompanyname = connection.QueryFirstOrDefault<string>(sql, new { CustomerId = v_WayBillModel.CustomerId });
                        // An exact match on 菲速国际 switches to the configured _fs template; any
                        // other short name, or none, keeps the default.
                        if (!string.IsNullOrWhiteSpace(shortcompanyname) && shortcompanyname == "菲速国际")
                        {
                            templatePath = $"{filePath}\\{ExportFilePath.AccountStatementTemplate_fs}";
                        }
                    }

                    //清理硬盘
                    FileHelper.DeleteSpecialDirectoryData(exportExcelPath, 5);

                    //处理文件名出现*这类符号无法创建问题
                    string FilePath = ExcelHeper.RemoveSpecialCharacter(v_WayBillModels[0].CustomerName, "-");
                    // Ensures a single hyphen separates the name from the timestamp, so "ABC"
                    // becomes "ABC-" and then "ABC-" plus a yyyyMMddHHmmss stamp plus ".xlsx". For
                    // an empty cleaned name, LastOrDefault returns '\0' and the prefix becomes
                    // "-".
                    if (FilePath.LastOrDefault() != '-')
                    {
                        FilePath += "-";
                    }
                    // Uses local server time down to the second, so two exports for the same
                    // customer in the same second get the same name.
                    FileName = FilePath + $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                    //生成对账单文件数据
                    accountStatementModel.v_WayBillModels = v_WayBillModels;

                    // Overwrites Remarks on the queried objects themselves; this must happen
                    // before the writer call so the sheet shows the assembled remarks.
                    foreach (var wayBill in accountStatementModel.v_WayBillModels)
                    {
                        wayBill.Remarks = assembleCustRemarkToWayBillProfit(wayBill);
                    }
                    // The writer is chosen by login company independently of the template choice,
                    // so a 亚泽 login fills the LUTE template through the YZ writer.
                    if (userSession.LoginCompany == "闽菲")
                    {
                        ExcelHeper.ExportAccountStatement_MF(userSession, templatePath, $"{exportExcelPath}\\{FileName}", accountStatementModel);
                    }
                    else if (userSession.LoginCompany == "亚泽")
                    {
                        ExcelHeper.ExportAccountStatement_YZ(userSession, templatePath, $"{exportExcelPath}\\{FileName}", accountStatementModel);
                    }
                    else
                    {
                        ExcelHeper.ExportAccountStatement_LuTe(userSession, templatePath, $"{exportExcelPath}\\{FileName}", accountStatementModel);
                    }
                    // A null Id is turned into 0 by GetValueOrDefault, so such rows pass 0 to the
                    // state update.
                    var ids = v_WayBillModels.Select(i => i.Id.GetValueOrDefault()).ToList();
                    //更改导出记录
                    ExportAccountStatementState(ids);
                }
            }
            catch (Exception ex)
            {
                // Rethrows whatever the validation, query, file or writer steps raised.
                throw ex;
            }

            // Only the bare file name is returned; the folder part (root plus ExportPath) has to
            // be rebuilt by the caller to locate the file.
            return FileName;
        }

        /// <summary>
        /// 导出YZ对账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WayBillModel"></param>
        /// <returns>返回下载文件名称</returns>
        /// <exception cref="Exception"></exception>
        public static string ExportAccountStatement_Yaze(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            // Same pipeline as the LuTe export, but it always uses the YZ template and writer,
            // whatever the login company.
            string FileName = "";
            try
            {
                // Same customer requirement as the other exports; a null model is caught here
                // before BegEndDate is read.
                if (v_WayBillModel == null || string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId))
                {
                    throw new Exception("导出对账单必须选择一个客户！"); ;
                }

                // The range check comes first, so the split below always has non-empty text to
                // work on.
                if (string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    throw new Exception("请选择时间范围！"); ;
                }
                // Holds the header text and rows for ExportAccountStatement_YZ.
                var accountStatementModel = new AccountStatementModel();
                List<V_WayBillModel> v_WayBillModels = new List<V_WayBillModel>();
                //查询对账单数据
                string date = "";
                // Gives "A至B " for "A - B" input; without the " - " separator, reading index 1
                // throws.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    string[] SelectedDateArray = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    date += $"{SelectedDateArray[0]}至{SelectedDateArray[1]} ";
                }
                accountStatementModel.BegEndDate = date;
                // Used for the single company-name query below.
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Rows come back as a fresh list, replacing the empty one created above.
                    v_WayBillModels = QueryWayBillProfit(userSession, v_WayBillModel);
                    string sql = $"select CompanyName from V_BD_PeersInfo where CustomerId=@CustomerId";
                    // May be null when V_BD_PeersInfo has no matching CustomerId.
                    var companyName = connection.QueryFirstOrDefault<string>(sql, new { CustomerId = v_WayBillModel.CustomerId });
                    accountStatementModel.CompanyName = companyName;
                    // No rows means no file, no cleanup and no state change.
                    if (!(v_WayBillModels.Count > 0))
                    {
                        throw new Exception("没有查相关对账单！"); ;
                    }

                    //这里Excel模板地址从配置文件里取的
                    string filePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    //导出文件保存地址
                    string exportExcelPath = $"{filePath}\\{ExportFilePath.ExportPath}";
                    // Fills the "YZ" code into the AccountStatementTemplateOther format to get the
                    // template path; unlike the LuTe and QingGuan exports, there is no 闽菲
                    // short-name override here.
                    string templatePath = $"{filePath}\\{string.Format(ExportFilePath.AccountStatementTemplateOther, "YZ")}";//default value

                    //清理硬盘
                    FileHelper.DeleteSpecialDirectoryData(exportExcelPath, 5);

                    //处理文件名出现*这类符号无法创建问题
                    string FilePath = ExcelHeper.RemoveSpecialCharacter(v_WayBillModels[0].CustomerName, "-");
                    // Adds the hyphen only when RemoveSpecialCharacter did not already leave one
                    // at the end, so the name never gets "--" from this step.
                    if (FilePath.LastOrDefault() != '-')
                    {
                        FilePath += "-";
                    }
                    // The name is the customer prefix plus a second-resolution timestamp and
                    // ".xlsx".
                    FileName = FilePath + $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                    //生成对账单文件数据
                    accountStatementModel.v_WayBillModels = v_WayBillModels;

                    // Remarks are built per row before writing, as in the LuTe export.
                    foreach (var wayBill in accountStatementModel.v_WayBillModels)
                    {
                        wayBill.Remarks = assembleCustRemarkToWayBillProfit(wayBill);
                    }

                    // This writer is used for every login company in this method.
                    ExcelHeper.ExportAccountStatement_YZ(userSession, templatePath, $"{exportExcelPath}\\{FileName}", accountStatementModel);
                    // Only the ids of rows actually written are passed on; a null Id becomes 0.
                    var ids = v_WayBillModels.Select(i => i.Id.GetValueOrDefault()).ToList();
                    //更改导出记录
                    ExportAccountStatementState(ids);
                }
            }
            catch (Exception ex)
            {
                // Rethrows to the caller; nothing is caught or swallowed here.
                throw ex;
            }

            // Returns the name without its folder.
            return FileName;
        }

        /// <summary>
        /// 导出清关模板对账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WayBillModel"></param>
        /// <returns>返回下载文件名称</returns>
        /// <exception cref="Exception"></exception>
        public static string ExportAccountStatement_LuTe_QingGuan(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            // The customs-clearance variant; it differs from the LuTe export only in its default
            // template and its fallback writer.
            string FileName = "";
            try
            {
                // Requires a model with a CustomerId, like the other validated exports.
                if (v_WayBillModel == null || string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId))
                {
                    throw new Exception("导出对账单必须选择一个客户！"); ;
                }

                // Rejects a missing range before any query runs.
                if (string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    throw new Exception("请选择时间范围！"); ;
                }
                // Filled in stages: date text first, then company name, then rows.
                var accountStatementModel = new AccountStatementModel();
                List<V_WayBillModel> v_WayBillModels = new List<V_WayBillModel>();
                //查询对账单数据
                string date = "";
                // Always entered after the check above; "A - B" becomes "A至B ".
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    string[] SelectedDateArray = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    date += $"{SelectedDateArray[0]}至{SelectedDateArray[1]} ";
                }
                accountStatementModel.BegEndDate = date;
                // Used for the company-name query and, for 闽菲 logins, the short-name query.
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The rows for the statement; their count decides whether anything is
                    // exported.
                    v_WayBillModels = QueryWayBillProfit(userSession, v_WayBillModel);
                    string sql = $"select CompanyName from V_BD_PeersInfo where CustomerId=@CustomerId";
                    // Null when V_BD_PeersInfo has no row for the customer.
                    var companyName = connection.QueryFirstOrDefault<string>(sql, new { CustomerId = v_WayBillModel.CustomerId });
                    accountStatementModel.CompanyName = companyName;
                    // Stops before file work when there are no rows.
                    if (!(v_WayBillModels.Count > 0))
                    {
                        throw new Exception("没有查相关对账单！"); ;
                    }


                    //这里Excel模板地址从配置文件里取的
                    string filePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    //导出文件保存地址
                    string exportExcelPath = $"{filePath}\\{ExportFilePath.ExportPath}";

                    // Default template is the receipts list rather than LUTE_Statements.
                    string templatePath = $"{filePath}\\Template\\LUTE_ListOfReceipts.xlsx";//default value
                    //根据不同客户选择不同模板
                    if (userSession.LoginCompany == "闽菲")
                    {
                        // Looked up by Id in V_BD_Customer, not by CustomerId in V_BD_PeersInfo as
                        // the company name is.
                        sql = $"select ShortCompanyName from V_BD_Customer where Id=@CustomerId";
                        var shortcompanyname = connection.QueryFirstOrDefault<string>(sql, new { CustomerId = v_WayBillModel.CustomerId });
                        // Only an exact match on that short name changes the template.
                        if (!string.IsNullOrWhiteSpace(shortcompanyname) && shortcompanyname == "菲速国际")
                        {
                            // Same _fs template as the other 闽菲 overrides, so 菲速国际 customers get
                            // one layout across these exports.
                            templatePath = $"{filePath}\\{ExportFilePath.AccountStatementTemplate_fs}";
                        }
                    }

                    //清理硬盘
                    FileHelper.DeleteSpecialDirectoryData(exportExcelPath, 5);

                    //处理文件名出现*这类符号无法创建问题
                    string FilePath = ExcelHeper.RemoveSpecialCharacter(v_WayBillModels[0].CustomerName, "-");
                    // Keeps exactly one separator between the cleaned name and the timestamp.
                    if (FilePath.LastOrDefault() != '-')
                    {
                        FilePath += "-";
                    }
                    // The name has the same shape as in the other exports; it is unique only per
                    // customer and second.
                    FileName = FilePath + $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                    //生成对账单文件数据
                    accountStatementModel.v_WayBillModels = v_WayBillModels;
                    // Remarks are overwritten in place before the writer reads them.
                    foreach (var wayBill in accountStatementModel.v_WayBillModels)
                    {
                        wayBill.Remarks = assembleCustRemarkToWayBillProfit(wayBill);
                    }
                    // 闽菲 and 亚泽 logins get their own writers; every other login falls through to
                    // the clearance writer.
                    if (userSession.LoginCompany == "闽菲")
                    {
                        // Receives either the receipts template or the _fs template, depending on
                        // the short-name check.
                        ExcelHeper.ExportAccountStatement_MF(userSession, templatePath, $"{exportExcelPath}\\{FileName}", accountStatementModel);
                    }
                    else if (userSession.LoginCompany == "亚泽")
                    {
                        // A 亚泽 login always gets the receipts template here, because only 闽菲
                        // logins are checked for an override.
                        ExcelHeper.ExportAccountStatement_YZ(userSession, templatePath, $"{exportExcelPath}\\{FileName}", accountStatementModel);
                    }
                    else
                    {
                        // The clearance-specific writer is reached only for logins other than 闽菲
                        // and 亚泽.
                        ExcelHeper.ExportAccountStatement_LuTe_QingGuan(userSession, templatePath, $"{exportExcelPath}\\{FileName}", accountStatementModel);
                    }
                    // Ids are collected after writing, so a writer exception skips the state
                    // update.
                    var ids = v_WayBillModels.Select(i => i.Id.GetValueOrDefault()).ToList();
                    //更改导出记录
                    ExportAccountStatementState(ids);
                }
            }
            catch (Exception ex)
            {
                // Rethrows unchanged.
                throw ex;
            }

            // Returns the name without its folder.
            return FileName;
        }

        /// <summary>
        /// 导出对账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WayBillModel"></param>
        /// <returns>返回下载文件名称</returns>
        /// <exception cref="Exception"></exception>
        public static string ExportAccountStatement_hxl(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            // Same pipeline, with the configured AccountStatementTemplate as default and an extra
            // 好线鹿 writer.
            string FileName = "";
            try
            {
                // Customer and range are both required, as in the LuTe export.
                if (v_WayBillModel == null || string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId))
                {
                    throw new Exception("导出对账单必须选择一个客户！"); ;
                }

                // The later split relies on this check for non-empty text.
                if (string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    throw new Exception("请选择时间范围！"); ;
                }
                // The statement object that the writer fills the template from.
                var accountStatementModel = new AccountStatementModel();
                List<V_WayBillModel> v_WayBillModels = new List<V_WayBillModel>();
                //查询对账单数据
                string date = "";
                // Produces "A至B " from "A - B".
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    string[] SelectedDateArray = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    date += $"{SelectedDateArray[0]}至{SelectedDateArray[1]} ";
                }
                accountStatementModel.BegEndDate = date;
                // Used for the company-name and 闽菲 short-name queries.
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The data source for both the file name and the exported-state update.
                    v_WayBillModels = QueryWayBillProfit(userSession, v_WayBillModel);
                    string sql = $"select CompanyName from V_BD_PeersInfo where CustomerId=@CustomerId";
                    // Can be null when V_BD_PeersInfo has no match.
                    var companyName = connection.QueryFirstOrDefault<string>(sql, new { CustomerId = v_WayBillModel.CustomerId });
                    accountStatementModel.CompanyName = companyName;
                    // No rows, no export.
                    if (!(v_WayBillModels.Count > 0))
                    {
                        throw new Exception("没有查相关对账单！"); ;
                    }


                    //这里Excel模板地址从配置文件里取的
                    string filePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    //导出文件保存地址
                    string exportExcelPath = $"{filePath}\\{ExportFilePath.ExportPath}";

                    // Configured default template, used by every login company except 闽菲 customers
                    // whose short name is 菲速国际.
                    string templatePath = $"{filePath}\\{ExportFilePath.AccountStatementTemplate}";//default value
                    //根据不同客户选择不同模板
                    if (userSession.LoginCompany == "闽菲")
                    {
                        // Runs only for 闽菲 logins.
                        sql = $"select ShortCompanyName from V_BD_Customer where Id=@CustomerId";
                        var shortcompanyname = connection.QueryFirstOrDefault<string>(sql, new { CustomerId = v_WayBillModel.CustomerId });
                        // An exact match on the short name selects the _fs template.
                        if (!string.IsNullOrWhiteSpace(shortcompanyname) && shortcompanyname == "菲速国际")
                        {
                            // Replaces the default only in that case.
                            templatePath = $"{filePath}\\{ExportFilePath.AccountStatementTemplate_fs}";
                        }
                    }

                    //清理硬盘
                    FileHelper.DeleteSpecialDirectoryData(exportExcelPath, 5);

                    //处理文件名出现*这类符号无法创建问题
                    string FilePath = ExcelHeper.RemoveSpecialCharacter(v_WayBillModels[0].CustomerName, "-");
                    // Makes sure the customer part ends with one hyphen.
                    if (FilePath.LastOrDefault() != '-')
                    {
                        FilePath += "-";
                    }
                    // Customer prefix, second-resolution timestamp, ".xlsx".
                    FileName = FilePath + $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                    //生成对账单文件数据
                    accountStatementModel.v_WayBillModels = v_WayBillModels;

                    // Remarks are assembled for every row before the writer sees them.
                    foreach (var wayBill in accountStatementModel.v_WayBillModels)
                    {
                        wayBill.Remarks = assembleCustRemarkToWayBillProfit(wayBill);
                    }

                    // Four-way writer choice by login company; only the template differs for 菲速国际
                    // customers, not the writer.
                    if (userSession.LoginCompany == "闽菲")
                    {
                        // Gets the _fs or default template.
                        ExcelHeper.ExportAccountStatement_MF(userSession, templatePath, $"{exportExcelPath}\\{FileName}", accountStatementModel);
                    }
                    else if (userSession.LoginCompany == "亚泽")
                    {
                        // Uses the configured default template, since the override applies only to
                        // 闽菲 logins.
                        ExcelHeper.ExportAccountStatement_YZ(userSession, templatePath, $"{exportExcelPath}\\{FileName}", accountStatementModel);
                    }
                    else if (userSession.LoginCompany == "好线鹿")
                    {
                        // 好线鹿 is handled only in this export method.
                        ExcelHeper.ExportAccountStatement_HXL(userSession, templatePath, $"{exportExcelPath}\\{FileName}", accountStatementModel);
                    }
                    else
                    {
                        // Generic writer for any other login company.
                        ExcelHeper.ExportAccountStatement(userSession, templatePath, $"{exportExcelPath}\\{FileName}", accountStatementModel);
                    }
                    // Null Ids become 0.
                    var ids = v_WayBillModels.Select(i => i.Id.GetValueOrDefault()).ToList();
                    //更改导出记录
                    ExportAccountStatementState(ids);
                }
            }
            catch (Exception ex)
            {
                // Rethrows to the caller.
                throw ex;
            }

            // Bare file name only.
            return FileName;
        }

        /// <summary>
        /// 导出对账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WayBillModel"></param>
        /// <returns>返回下载文件名称</returns>
        /// <exception cref="Exception"></exception>
        public static string ExportAccountStatement_JB(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            // Returned unchanged if an exception is thrown, which cannot happen on a normal
            // return.
            string FileName = "";
            // This variant does no customer or range validation, so a null model throws
            // NullReferenceException when BegEndDate is read.
            try
            {
                // CompanyName is never set in this method, so the writer sees its default value.
                var accountStatementModel = new AccountStatementModel();
                List<V_WayBillModel> v_WayBillModels = new List<V_WayBillModel>();
                //查询对账单数据
                string date = "";
                // With an empty range the date text stays "" and the row filter depends entirely
                // on QueryWayBillProfit.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    // Splits "A - B" on " - " and indexes [1], so text without the separator
                    // throws.
                    string[] SelectedDateArray = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    date += $"{SelectedDateArray[0]}至{SelectedDateArray[1]} ";
                }
                // Empty string when no range was given.
                accountStatementModel.BegEndDate = date;
                // No query in this method uses this connection directly.
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Rows for the statement; an empty list aborts below.
                    v_WayBillModels = QueryWayBillProfit(userSession, v_WayBillModel);
                    // Throws before any cleanup or writing.
                    if (!(v_WayBillModels.Count > 0))
                    {
                        throw new Exception("没有查相关对账单！"); ;
                    }

                    //这里Excel模板地址从配置文件里取的
                    string filePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    //导出文件保存地址
                    string exportExcelPath = $"{filePath}\\{ExportFilePath.ExportPath}";
                    // Configured default template with no company-specific override.
                    string templatePath = $"{filePath}\\{ExportFilePath.AccountStatementTemplate}";//default value

                    //清理硬盘
                    FileHelper.DeleteSpecialDirectoryData(exportExcelPath, 5);

                    // The name is only the timestamp, with no customer prefix, so exports for
                    // different customers in the same second share a name.
                    FileName = $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                    //生成对账单文件数据
                    accountStatementModel.v_WayBillModels = v_WayBillModels;
                    // Remarks are filled before writing, as in the validated exports.
                    foreach (var wayBill in accountStatementModel.v_WayBillModels)
                    {
                        // Each row's Remarks is replaced with the assembled text.
                        wayBill.Remarks = assembleCustRemarkToWayBillProfit(wayBill);
                    }
                    // Only the JB writer is used, whatever the login company.
                    ExcelHeper.ExportAccountStatement_JB(userSession, templatePath, $"{exportExcelPath}\\{FileName}", accountStatementModel);
                    // Collects ids after a successful write.
                    var ids = v_WayBillModels.Select(i => i.Id.GetValueOrDefault()).ToList();
                    //更改导出记录
                    ExportAccountStatementState(ids);
                }
            }
            catch (Exception ex)
            {
                // Rethrows, including the NullReferenceException from a null model.
                throw ex;
            }

            // Timestamp-only file name without its folder.
            return FileName;
        }

        /// <summary>
        /// 导出请款账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WayBillModel"></param>
        /// <returns>返回下载文件名称</returns>
        /// <exception cref="Exception"></exception>
        public static string ExportAccountStatement_XC(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            // The payment-request ("请款") export: same checks, configured template, and an XC
            // writer.
            string FileName = "";
            try
            {
                // Requires a customer, as the name prefix and company lookup depend on it.
                if (v_WayBillModel == null || string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId))
                {
                    throw new Exception("导出对账单必须选择一个客户！"); ;
                }

                // Rejects a missing range.
                if (string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    throw new Exception("请选择时间范围！"); ;
                }
                // Header and rows for the XC writer.
                var accountStatementModel = new AccountStatementModel();
                List<V_WayBillModel> v_WayBillModels = new List<V_WayBillModel>();
                //查询对账单数据
                string date = "";
                // "A - B" becomes "A至B ".
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    string[] SelectedDateArray = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    date += $"{SelectedDateArray[0]}至{SelectedDateArray[1]} ";
                }
                accountStatementModel.BegEndDate = date;
                // Used only for the company-name query.
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Rows to bill; their count gates the export.
                    v_WayBillModels = QueryWayBillProfit(userSession, v_WayBillModel);
                    string sql = $"select CompanyName from V_BD_PeersInfo where CustomerId=@CustomerId";
                    // Null when V_BD_PeersInfo has no match.
                    var companyName = connection.QueryFirstOrDefault<string>(sql, new { CustomerId = v_WayBillModel.CustomerId });
                    accountStatementModel.CompanyName = companyName;
                    // Stops with no file written.
                    if (!(v_WayBillModels.Count > 0))
                    {
                        throw new Exception("没有查相关对账单！"); ;
                    }

                    //这里Excel模板地址从配置文件里取的
                    string filePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    //导出文件保存地址
                    string exportExcelPath = $"{filePath}\\{ExportFilePath.ExportPath}";

                    // Configured template for every login company.
                    string templatePath = $"{filePath}\\{ExportFilePath.AccountStatementTemplate}";//default value

                    //清理硬盘
                    FileHelper.DeleteSpecialDirectoryData(exportExcelPath, 5);

                    //处理文件名出现*这类符号无法创建问题
                    string FilePath = ExcelHeper.RemoveSpecialCharacter(v_WayBillModels[0].CustomerName, "-");
                    // One hyphen between the name and what follows.
                    if (FilePath.LastOrDefault() != '-')
                    {
                        FilePath += "-";
                    }
                    // Inserts "请款账单_" before the timestamp, for example "ABC-请款账单_" followed by
                    // the stamp and ".xlsx".
                    FileName = FilePath + "请款账单_" + $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                    //生成对账单文件数据
                    accountStatementModel.v_WayBillModels = v_WayBillModels;

                    // Remarks are not assembled in this method, so rows keep whatever Remarks
                    // QueryWayBillProfit returned.
                    ExcelHeper.ExportAccountStatement_XC(userSession, templatePath, $"{exportExcelPath}\\{FileName}", accountStatementModel);

                    // Ids of the written rows; null becomes 0.
                    var ids = v_WayBillModels.Select(i => i.Id.GetValueOrDefault()).ToList();
                    //更改导出记录
                    ExportAccountStatementState(ids);
                }
            }
            catch (Exception ex)
            {
                // Rethrows to the caller.
                throw ex;
            }

            // Bare name with the 请款账单 marker.
            return FileName;
        }
        /// <summary>
        /// 导出对账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WayBillModel"></param>
        /// <returns>返回下载文件名称</returns>
        /// <exception cref="Exception"></exception>
        public static string ExportAccountStatement_HM(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            // The HM export: the range is required, but the customer check is left out.
            string FileName = "";
            try
            {
                // A null model fails here with NullReferenceException rather than the customer
                // message, because the customer check is absent.
                if (string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    throw new Exception("请选择时间范围！"); ;
                }
                // Filled with date text, company name and rows for the HM writer.
                var accountStatementModel = new AccountStatementModel();
                List<V_WayBillModel> v_WayBillModels = new List<V_WayBillModel>();
                //查询对账单数据
                string date = "";
                // Always true after the check above; "A - B" becomes "A至B ".
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    string[] SelectedDateArray = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    date += $"{SelectedDateArray[0]}至{SelectedDateArray[1]} ";
                }
                accountStatementModel.BegEndDate = date;
                // Used only for the company-name query.
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Runs even without a CustomerId, since this method does not require one.
                    v_WayBillModels = QueryWayBillProfit(userSession, v_WayBillModel);
                    string sql = $"select CompanyName from V_BD_PeersInfo where CustomerId=@CustomerId";
                    // With a missing or unknown CustomerId this returns null.
                    var companyName = connection.QueryFirstOrDefault<string>(sql, new { CustomerId = v_WayBillModel.CustomerId });
                    accountStatementModel.CompanyName = companyName;
                    // An empty list aborts before the folder is cleaned.
                    if (!(v_WayBillModels.Count > 0))
                    {
                        throw new Exception("没有查相关对账单！"); ;
                    }

                    //这里Excel模板地址从配置文件里取的
                    string filePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    //导出文件保存地址
                    string exportExcelPath = $"{filePath}\\{ExportFilePath.ExportPath}";

                    // Configured default template with no override.
                    string templatePath = $"{filePath}\\{ExportFilePath.AccountStatementTemplate}";//default value

                    //清理硬盘
                    FileHelper.DeleteSpecialDirectoryData(exportExcelPath, 5);

                    //处理文件名出现*这类符号无法创建问题
                    string FilePath = ExcelHeper.RemoveSpecialCharacter(v_WayBillModels[0].CustomerName, "-");
                    // The name still comes from the first row's CustomerName, even though no
                    // customer was required.
                    if (FilePath.LastOrDefault() != '-')
                    {
                        FilePath += "-";
                    }
                    // Customer prefix plus timestamp.
                    FileName = FilePath + $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                    //生成对账单文件数据
                    accountStatementModel.v_WayBillModels = v_WayBillModels;
                    // Rows go to the HM writer with their Remarks as queried; no remark assembly
                    // happens in this method.
                    ExcelHeper.ExportAccountStatement_HM(userSession, templatePath, $"{exportExcelPath}\\{FileName}", accountStatementModel);

                    // Ids of the exported rows, with null mapped to 0.
                    var ids = v_WayBillModels.Select(i => i.Id.GetValueOrDefault()).ToList();
                    //更改导出记录
                    ExportAccountStatementState(ids);
                }
            }
            catch (Exception ex)
            {
                // Rethrows to the caller.
                throw ex;
            }

            // Bare file name without its folder.
            return FileName;
        }
    }
}
