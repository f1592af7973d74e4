/*
 * Builds customer account statements as Excel workbooks and returns the generated file's name.
 * Each public method follows the same path: it checks the request, loads waybill records through a
 * query helper, builds an AccountStatementModel, chooses a template under the configured export
 * root, and lets an ExcelHeper writer produce the workbook in the export directory. It then passes
 * the exported record ids to ExportAccountStatementState. The YC, BT and MF methods work from a
 * date-range query, while the two "Selected" methods work from a batch of chosen waybills and pick
 * the query, template and writer from userSession.LoginCompany. Nothing is shared between calls
 * except configuration and the files on disk.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using static Dapper.SqlMapper;
using System.Data;


namespace MIROVIA.Services.LY.DAL
{
   public partial class WayBillDALHelper
    {
        /// <summary>
        /// 导出YC格式对账单
        /// </summary> 
        public static string ExportAccountStatement_YC(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            // Holds the bare file name (no directory) that is returned on success; every failure
            // leaves the method through an exception, so callers never receive an empty name for a
            // failed export.
            string result = "";
            try
            {
                // A date range is mandatory here; the query and the file header both depend on it.
                if (string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    throw new Exception("请选择时间范围！");
                }
                AccountStatementModel accountStatementModel = new AccountStatementModel();
                List<V_WayBillModel> v_ExportWayBillProfits = new List<V_WayBillModel>();
                string BegEndDate = "";//导出对账单文件名称的期间日期
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    // The range must use " - " as its separator. For example, "A - B" splits into
                    // ["A", "B"] and becomes "A至B " with a trailing space. If the separator is
                    // absent, the split gives one element and reading arrDate[1] throws
                    // IndexOutOfRangeException.
                    string[] arrDate = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    BegEndDate += string.Format("{0}至{1} ", arrDate[0], arrDate[1]);
                }
                // The formatted period is stored on the model for the writer to place in the
                // workbook; the output file name does not use it.
                accountStatementModel.BegEndDate = BegEndDate;
                // The connection opened here is handed only to the customer-name query below;
                // QueryWayBillProfit is called without it. Dapper opens and closes a closed
                // connection around the query by itself.
                using (var dbConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    v_ExportWayBillProfits = QueryWayBillProfit(userSession, v_WayBillModel);//根据查询条件获取账单数据
                    //获取客户名称
                    string sql = string.Format(@"select CompanyName from V_BD_PeersInfo where CustomerId=@CustomerId");
                    // QueryFirstOrDefault returns null when no row matches the CustomerId, so
                    // CompanyName can be null and the writer must cope with that.
                    string CustomerName = Dapper.SqlMapper.QueryFirstOrDefault<string>(dbConnection, sql, new { CustomerId = v_WayBillModel.CustomerId });
                    accountStatementModel.CompanyName = CustomerName;
                    // The empty check runs before any file-system work, so a query with no matches
                    // creates no file and changes no waybill state.
                    if (v_ExportWayBillProfits.Count <= 0)
                    {
                        throw new Exception("没有查相关对账单！");
                    }

                    // ExporFilePath (the local) is the configured root directory. ExportFilePath
                    // (the type) supplies relative sub-paths, and each is joined to the root with
                    // a backslash.
                    string ExporFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);//导出文件目录 

                    string ExportPath = string.Format(@"{0}\{1}", ExporFilePath, ExportFilePath.ExportPath);//实际对账单导出目录 
                    string WayBillModelExcelTemplate = string.Format(@"{0}\{1}", ExporFilePath, ExportFilePath.AccountStatementTemplate_yc);//导出对账单的excel模板完整路径  


                    //保存到根目录文件夹下Export
                    FileHelper.DeleteSpecialDirectoryData(ExportPath, 5);
                    string ExportFileName = "";
                    // The file name comes from the first record's CustomerName, not from the
                    // CompanyName looked up above. For example, a cleaned name "ABC" becomes
                    // "ABC-" followed by the 14-digit yyyyMMddHHmmss timestamp and ".xlsx".
                    string ExportCompanyName = ExcelHeper.RemoveSpecialCharacter(v_ExportWayBillProfits[0].CustomerName, "-");
                    // On an empty string, LastOrDefault yields '\0', which is not '-', so an empty
                    // name turns into a lone "-".
                    if (ExportCompanyName.LastOrDefault() != '-')
                        ExportCompanyName = ExportCompanyName + "-";
                    ExportFileName = ExportCompanyName + string.Format(@"{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    accountStatementModel.v_WayBillModels = v_ExportWayBillProfits;
                    // The writer receives the full template path and the full output path; only
                    // the bare file name is returned afterwards.
                    ExcelHeper.ExportAccountStatement_YC(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);

                    // Ids are collected only after the workbook exists. GetValueOrDefault turns a
                    // null Id into 0, so a record without an Id is passed on as 0.
                    List<long> ids = v_ExportWayBillProfits.Select(i => i.Id.GetValueOrDefault()).ToList();
                    // Because this runs last, an exception from the Excel writer leaves every
                    // record's statement state untouched.
                    ExportAccountStatementState(ids);
                    result = ExportFileName;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 导出BT格式对账单
        /// </summary> 
        public static string ExportAccountStatement_BT(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            // Same flow as the YC export. Only the template key (_bt) and the writer
            // (ExportAccountStatement_BT) differ, so a change to one method usually needs the same
            // change in the other.
            string result = "";
            try
            {
                if (string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    throw new Exception("请选择时间范围！");
                }
                AccountStatementModel accountStatementModel = new AccountStatementModel();
                List<V_WayBillModel> v_ExportWayBillProfits = new List<V_WayBillModel>();
                string BegEndDate = "";//导出对账单文件名称的期间日期
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    // Needs the "A - B" form; "A - B" becomes "A至B ", and a value without " - "
                    // throws when arrDate[1] is read.
                    string[] arrDate = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    BegEndDate += string.Format("{0}至{1} ", arrDate[0], arrDate[1]);
                }
                accountStatementModel.BegEndDate = BegEndDate;
                using (var dbConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    v_ExportWayBillProfits = QueryWayBillProfit(userSession, v_WayBillModel);//根据查询条件获取账单数据
                    //获取客户名称
                    string sql = string.Format(@"select CompanyName from V_BD_PeersInfo where CustomerId=@CustomerId");
                    // Yields null when the customer has no row in V_BD_PeersInfo.
                    string CustomerName = Dapper.SqlMapper.QueryFirstOrDefault<string>(dbConnection, sql, new { CustomerId = v_WayBillModel.CustomerId });
                    accountStatementModel.CompanyName = CustomerName;
                    // Stops before cleanup or file creation when nothing matches.
                    if (v_ExportWayBillProfits.Count <= 0)
                    {
                        throw new Exception("没有查相关对账单！");
                    }

                    string ExporFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);//导出文件目录 

                    string ExportPath = string.Format(@"{0}\{1}", ExporFilePath, ExportFilePath.ExportPath);//实际对账单导出目录 
                    string WayBillModelExcelTemplate = string.Format(@"{0}\{1}", ExporFilePath, ExportFilePath.AccountStatementTemplate_bt);//导出对账单的excel模板完整路径  


                    //保存到根目录文件夹下Export
                    FileHelper.DeleteSpecialDirectoryData(ExportPath, 5);
                    string ExportFileName = "";
                    // Dashes and the timestamp are added exactly as in the YC export; the name
                    // comes from the first record's CustomerName.
                    string ExportCompanyName = ExcelHeper.RemoveSpecialCharacter(v_ExportWayBillProfits[0].CustomerName, "-");
                    if (ExportCompanyName.LastOrDefault() != '-')
                        ExportCompanyName = ExportCompanyName + "-";
                    ExportFileName = ExportCompanyName + string.Format(@"{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    accountStatementModel.v_WayBillModels = v_ExportWayBillProfits;
                    ExcelHeper.ExportAccountStatement_BT(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);

                    // Runs only after the BT writer has returned, so a failed write leaves the
                    // state unchanged.
                    List<long> ids = v_ExportWayBillProfits.Select(i => i.Id.GetValueOrDefault()).ToList();
                    ExportAccountStatementState(ids);
                    result = ExportFileName;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 导出对账单
        /// </summary> 
        public static string ExportSelectedAccountStatement(UserSession userSession, BatchWaybillModel batchWaybillModel, List<BankAccountModel> rankModels)
        {
            // Works from the waybills chosen in batchWaybillModel rather than a date range, so no
            // period is set on the model.
            string result = "";
            try
            {
                AccountStatementModel accountStatementModel = new AccountStatementModel();
                List<V_WayBillModel> v_ExportWayBillProfits = new List<V_WayBillModel>();
                // Two result lists exist because two logins load a different record type. Exactly
                // one list is filled per call and the other stays empty, and later steps must read
                // the list that matches the login.
                List<V_WayBillModel_WQ> v_ExportWayBillProfits_WQ = new List<V_WayBillModel_WQ>();
                using (var dbConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {                         
                    // The query helper is chosen by LoginCompany. Each branch returns the records
                    // for the selected waybills in the shape that login's writer expects.
                    if (userSession.LoginCompany == "闽菲")
                    {
                        v_ExportWayBillProfits = QueryWayBillProfitByIds_MF(userSession, batchWaybillModel);//根据查询条件获取账单数据
                    }
                    else if (userSession.LoginCompany == "WQ" || userSession.LoginCompany == "泛亚")
                    {
                        // Within this branch, the switch sends one login to the FANYA query and
                        // the other to the WQ query; both fill the _WQ list.
                        switch (userSession.LoginCompany)
                        {
                            case "泛亚":
                                v_ExportWayBillProfits_WQ = QueryWayBillProfitByIds_FANYA(userSession, batchWaybillModel);
                                break;
                            default:
                                v_ExportWayBillProfits_WQ = QueryWayBillProfitByIds_WQ(userSession, batchWaybillModel);
                                break;
                        }
                    }
                    else if (userSession.LoginCompany == "蓝翼")
                    {
                        v_ExportWayBillProfits = QueryWayBillProfitByIds_LY(userSession, batchWaybillModel);
                    }
                    else
                    {
                        // Every login not matched above uses the generic query.
                        v_ExportWayBillProfits = QueryWayBillProfitByIds(userSession, batchWaybillModel);//根据查询条件获取账单数据
                    }


                    string ExporFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);//导出文件目录 

                    string ExportPath = string.Format(@"{0}\{1}", ExporFilePath, ExportFilePath.ExportPath);//实际对账单导出目录 

                    //指定客户需要导出二联格式的对账单
                    string accountStatementTemplate = ExportFilePath.AccountStatementTemplate;//单联对账单的模板
                    // One login replaces the single-sheet template with its own relative path
                    // before the root is joined, so the override still resolves under the export
                    // root.
                    if (userSession.LoginCompany == "陆特")
                    {
                        accountStatementTemplate = "Template\\LUTE_Statements.xlsx";
                    }
                    // This is only the default template; several branches below replace it before
                    // calling their writer.
                    string WayBillModelExcelTemplate = string.Format(@"{0}\{1}", ExporFilePath, accountStatementTemplate);//导出对账单的excel模板完整路径


                    //保存到根目录文件夹下Export
                    FileHelper.DeleteSpecialDirectoryData(ExportPath, 5);
                    string ExportFileName = "";
                    string ExportCompanyName = "";
                    if (userSession.LoginCompany == "WQ" || userSession.LoginCompany == "泛亚")
                    {
                        // For the two logins that use the _WQ list, an empty result aborts with an
                        // error saying the selected waybills have no volume details and cannot be
                        // exported.
                        if (v_ExportWayBillProfits_WQ.Count < 1)
                        {
                            throw new Exception("所选运单没有体积明细，不支持导出");
                        }
                        ExportCompanyName = ExcelHeper.RemoveSpecialCharacter(v_ExportWayBillProfits_WQ[0].CustomerName, "-");
                    }
                    else
                    {
                        // No emptiness check is made for the other logins, so an empty result
                        // throws ArgumentOutOfRangeException when [0] is read.
                        ExportCompanyName = ExcelHeper.RemoveSpecialCharacter(v_ExportWayBillProfits[0].CustomerName, "-");
                    }
                    if (ExportCompanyName.LastOrDefault() != '-')
                        ExportCompanyName = ExportCompanyName + "-";
                    // The slash replacement runs after the trailing dash is added. For example, a
                    // cleaned name "A/B" becomes "A/B-" and then "A_B-", which keeps the slash
                    // from being read as a directory separator in the output path.
                    ExportCompanyName = ExportCompanyName.Replace("/", "_");
                    ExportFileName = ExportCompanyName + string.Format(@"{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    // For the two _WQ logins, this assigns the empty list; their writers get the
                    // records as a separate argument instead.
                    accountStatementModel.v_WayBillModels = v_ExportWayBillProfits;

                    

                    // The else-if chain stops at its first match. These three logins are therefore
                    // always handled here with the YC template, even though the later ZT branch
                    // also lists them.
                    if (userSession.LoginCompany == "扬城" || userSession.LoginCompany == "菲立扬" || userSession.LoginCompany == "顺意达")
                    {
                        WayBillModelExcelTemplate = string.Format(@"{0}\{1}", ExporFilePath, ExportFilePath.AccountStatementTemplate_yc);
                        ExcelHeper.ExportAccountStatement_YC(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);
                    }
                    else if (userSession.LoginCompany == "大猫")
                    {
                        // FormNO is copied onto the model for the writer to use. The "DL_" test is
                        // case-insensitive because of ToUpper, so "dl_01" also selects the DL
                        // template; a blank FormNO keeps the default template.
                        accountStatementModel.FormNO = batchWaybillModel.FormNO;
                        if (!string.IsNullOrWhiteSpace(batchWaybillModel.FormNO) && batchWaybillModel.FormNO.ToUpper().Contains("DL_"))
                        {
                            WayBillModelExcelTemplate = string.Format(@"{0}\{1}", ExporFilePath, ExportFilePath.AccountStatementTemplate_DL);
                            ExcelHeper.ExportAccountStatement_HM(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);
                        }
                        else
                        {
                            ExcelHeper.ExportAccountStatement_HM(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);
                        }
                    }



                    else if (userSession.LoginCompany == "闽菲")
                    {
                        WayBillModelExcelTemplate = string.Format(@"{0}\{1}", ExporFilePath, ExportFilePath.AccountStatementTemplate_fs);
                        // This writer also receives the caller's bank account list, unlike the
                        // date-range MF export, which passes null.
                        ExcelHeper.ExportAccountStatement_MF(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel,rankModels);
                    }
                    else if (userSession.LoginCompany == "集豹")
                    {
                        ExcelHeper.ExportAccountStatement_JB(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);
                    }
                    else if (userSession.LoginCompany == "八通")
                    {
                        WayBillModelExcelTemplate = string.Format(@"{0}\{1}", ExporFilePath, ExportFilePath.AccountStatementTemplate_bt);
                        ExcelHeper.ExportAccountStatement_BT(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);
                    }
                    else if (userSession.LoginCompany == "大管家")
                    {
                        ExcelHeper.ExportAccountStatement_DGJ(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);
                    }
                    else if (userSession.LoginCompany == "诚邦")
                    {
                        // The same ZT writer as the shared branch below, but with null bank
                        // accounts and the last flag set to true instead of false.
                        ExcelHeper.ExportAccountStatement_ZT(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel,null,false,true);
                    }
                    else if (userSession.LoginCompany == "骐盛")
                    {
                        ExcelHeper.ExportAccountStatement_QS(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);
                    }
                    else if (userSession.LoginCompany == "三达")
                    {
                        ExcelHeper.OldExportAccountStatement_Sanda(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);
                    }
                    else if (userSession.LoginCompany == "志通" || userSession.LoginCompany == "松树" || userSession.LoginCompany == "扬城" || userSession.LoginCompany == "菲立扬" || userSession.LoginCompany == "顺意达" || userSession.LoginCompany == "六象")
                    {
                        // Passes the caller's bank accounts with both flags false.
                        ExcelHeper.ExportAccountStatement_ZT(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel,rankModels, false, false);
                    }
                    else if (userSession.LoginCompany == "亚泽")
                    {
                        // AccountStatementTemplateOther is a format string; "YZ" fills its {0}
                        // placeholder to produce this login's relative template path.
                        WayBillModelExcelTemplate = string.Format(@"{0}\{1}", ExporFilePath, string.Format(ExportFilePath.AccountStatementTemplateOther, "YZ"));
                        ExcelHeper.ExportAccountStatement_YZ(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);
                    }
                    else if (userSession.LoginCompany == "飞鸟")
                    {
                        ExcelHeper.ExportAccountStatement_FN(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);
                    }
                    else if (userSession.LoginCompany == "银合")
                    {
                        ExcelHeper.ExportAccountStatement_YH(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);
                    }
                    else if (userSession.LoginCompany == "好线鹿")
                    {
                        ExcelHeper.ExportAccountStatement_HXL(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);
                    }
                    else if (userSession.LoginCompany == "陆特")
                    {
                        ExcelHeper.ExportAccountStatement_LuTe(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);
                    }
                    else if (userSession.LoginCompany == "磊鑫")
                    {
                        WayBillModelExcelTemplate = string.Format(@"{0}\{1}", ExporFilePath, "Template\\LX_账单.xlsx");
                        ExcelHeper.ExportAccountStatement_LX(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);
                    }
                    else if (userSession.LoginCompany == "威达"|| userSession.LoginCompany == "Exteam")
                    {
                        WayBillModelExcelTemplate = string.Format(@"{0}\{1}", ExporFilePath, "Template\\WD_账单.xlsx");
                        // The cached company record decides the template. If the cache yields no
                        // record or a non-positive Id, cid stays 0, no comparison is made, and the
                        // WD template is kept.
                        var model = CommonCache.GetCompanyInfo("极亚");
                        long cid = 0;
                        if (model != null && model.Id != null && model.Id > 0)
                        {
                            cid = ToolClass.Transformation.ToInt(model.Id);
                            // Only the first waybill's CompanyId is compared, so the whole batch
                            // gets the alternative template when that first record belongs to the
                            // looked-up company.
                            if (accountStatementModel.v_WayBillModels[0].CompanyId == cid)
                            {
                                WayBillModelExcelTemplate = string.Format(@"{0}\{1}", ExporFilePath, "Template\\威达极亚国际对账单模板.xlsx");
                            }
                        }
                        ExcelHeper.ExportAccountStatement_WD(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);
                    }
                    else if (userSession.LoginCompany == "菲律宾测试")
                    {
                        // This branch and the next share one template file but call different
                        // writers (DM and INV_DM).
                        WayBillModelExcelTemplate = string.Format(@"{0}\{1}", ExporFilePath, "Template\\东马_账单.xlsx");
                        ExcelHeper.ExportAccountStatement_DM(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);
                    }
                    else if (userSession.LoginCompany == "东马")
                    {
                        WayBillModelExcelTemplate = string.Format(@"{0}\{1}", ExporFilePath, "Template\\东马_账单.xlsx");
                        ExcelHeper.ExportAccountStatementINV_DM(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);
                    }
                    else if (userSession.LoginCompany == "WQ")
                    {
                        // The model carries an empty waybill list here; the real records reach the
                        // writer through v_ExportWayBillProfits_WQ, along with the bank accounts.
                        ExcelHeper.ExportAccountStatement_WQ(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel, v_ExportWayBillProfits_WQ,rankModels);
                    }
                    else if (userSession.LoginCompany == "泛亚")
                    {
                        WayBillModelExcelTemplate = string.Format(@"{0}\{1}", ExporFilePath, "Template\\泛亚账单模板.xlsx");
                        // Uses the same _WQ records and bank accounts as the branch above, with a
                        // fixed template under the export root.
                        ExcelHeper.ExportAccountStatement_TALNEFEN(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel, v_ExportWayBillProfits_WQ,rankModels);
                    }
                    else if (userSession.LoginCompany == "旭晨")
                    {
                        WayBillModelExcelTemplate = string.Format(@"{0}\{1}", ExporFilePath, "Template\\XC广州_账单.xlsx");
                        // The XC writer gets an explicit null as its last argument, so no bank
                        // accounts are supplied.
                        ExcelHeper.ExportAccountStatement_XC(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel, null);
                    }
                    else if (userSession.LoginCompany == "蓝翼") 
                    {
                        ExcelHeper.ExportAccountStatement_LY(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);
                    }
                    else
                    {
                        // Any login not matched earlier uses the default single-sheet template and
                        // the generic writer.
                        ExcelHeper.ExportAccountStatement(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);
                    }

                    //查询列表展示运单对账状态
                    List<long> ids = new List<long>();
                    // Ids must come from the same list the writer used; otherwise the two _WQ
                    // logins would pass an empty id list.
                    if (userSession.LoginCompany == "WQ" || userSession.LoginCompany == "泛亚")
                    {
                        ids = v_ExportWayBillProfits_WQ.Select(i => i.Id.GetValueOrDefault()).ToList();
                    }
                    else
                    {
                        ids = v_ExportWayBillProfits.Select(i => i.Id.GetValueOrDefault()).ToList();
                    }
                    
                    // Runs only after the writer has returned, so a failed export changes no
                    // state.
                    ExportAccountStatementState(ids);
                    result = ExportFileName;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }


        /// <summary>
        /// 导出清关的对账单
        /// </summary> 
        public static string ExportSelectedAccountStatement_QingGuan(UserSession userSession, BatchWaybillModel batchWaybillModel, List<BankAccountModel> rankModels)
        {
            // Customs-clearance variant of the batch export, with a much shorter dispatch: only
            // the MF login gets its own query, and only three groups get their own writers.
            string result = "";
            try
            {

                AccountStatementModel accountStatementModel = new AccountStatementModel();
                List<V_WayBillModel> v_ExportWayBillProfits = new List<V_WayBillModel>();
                using (var dbConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (userSession.LoginCompany == "闽菲")
                    {
                        // All logins other than MF, including the one with its own receipt
                        // template below, load records through the generic query.
                        v_ExportWayBillProfits = QueryWayBillProfitByIds_MF(userSession, batchWaybillModel);//根据查询条件获取账单数据
                    }
                    else
                    {
                        v_ExportWayBillProfits = QueryWayBillProfitByIds(userSession, batchWaybillModel);//根据查询条件获取账单数据
                    }

                    string ExporFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);//导出文件目录 

                    string ExportPath = string.Format(@"{0}\{1}", ExporFilePath, ExportFilePath.ExportPath);//实际对账单导出目录 


                    //指定客户需要导出二联格式的对账单
                    string accountStatementTemplate = ExportFilePath.AccountStatementTemplate;//单联对账单的模板
                    if (userSession.LoginCompany == "陆特")
                    {
                        // This login's override points at a receipt-list template rather than the
                        // statement template used by the regular batch export.
                        accountStatementTemplate = "Template\\LUTE_ListOfReceipts.xlsx";
                    }
                    string WayBillModelExcelTemplate = string.Format(@"{0}\{1}", ExporFilePath, accountStatementTemplate);//导出对账单的excel模板完整路径


                    //保存到根目录文件夹下Export
                    FileHelper.DeleteSpecialDirectoryData(ExportPath, 5);
                    string ExportFileName = "";
                    // There is no emptiness check here, so an empty selection throws
                    // ArgumentOutOfRangeException when [0] is read, before any workbook is
                    // written.
                    string ExportCompanyName = ExcelHeper.RemoveSpecialCharacter(v_ExportWayBillProfits[0].CustomerName, "-");
                    if (ExportCompanyName.LastOrDefault() != '-')
                        ExportCompanyName = ExportCompanyName + "-";
                    ExportCompanyName = ExportCompanyName.Replace("/", "_");
                    ExportFileName = ExportCompanyName + string.Format(@"{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    accountStatementModel.v_WayBillModels = v_ExportWayBillProfits;
                    // Same three-login YC branch as the regular batch export, using the YC
                    // template in place of the default.
                    if (userSession.LoginCompany == "扬城" || userSession.LoginCompany == "菲立扬" || userSession.LoginCompany == "顺意达")
                    {
                        WayBillModelExcelTemplate = string.Format(@"{0}\{1}", ExporFilePath, ExportFilePath.AccountStatementTemplate_yc);
                        ExcelHeper.ExportAccountStatement_YC(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);
                    }
                    else if (userSession.LoginCompany == "陆特")
                    {
                        // Uses the clearance-specific writer with the receipt template chosen
                        // above.
                        ExcelHeper.ExportAccountStatement_LuTe_QingGuan(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);
                    }
                    else
                    {
                        ExcelHeper.ExportAccountStatement(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel);
                    }

                    // Null Ids become 0; the state call comes after the workbook has been written.
                    List<long> ids = v_ExportWayBillProfits.Select(i => i.Id.GetValueOrDefault()).ToList();
                    ExportAccountStatementState(ids);
                    result = ExportFileName;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 导出对账单
        /// </summary> 
        public static string ExportAccountStatement_MF(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            // Date-range export for the MF layout. It accepts either a period or an unpacking-date
            // range, and it requires a customer.
            string result = "";
            try
            {
                // A null request or a blank CustomerId is rejected before anything else is
                // touched.
                if (v_WayBillModel == null || string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId))
                {
                    throw new Exception("导出对账单必须选择一个客户！");
                }
                List<V_WayBillModel> v_ExportWayBillProfits = new List<V_WayBillModel>();//根据查询条件获取账单数据
                // Only one of the two ranges is needed; the request is rejected only when both are
                // blank.
                if (string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate) && string.IsNullOrWhiteSpace(v_WayBillModel.UnpackingDate))
                {
                    throw new Exception("请选择时间范围！");
                }
                AccountStatementModel accountStatementModel = new AccountStatementModel();
                // The query runs before the connection below is opened and before the empty-result
                // check.
                v_ExportWayBillProfits = QueryWayBillProfit_MF(userSession, v_WayBillModel);
                string BegEndDate = "";//导出对账单文件名称的期间日期
                // BegEndDate takes precedence. UnpackingDate is formatted only when BegEndDate is
                // blank, and both use the same "A - B" → "A至B " form.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    string[] arrDate = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    BegEndDate += string.Format("{0}至{1} ", arrDate[0], arrDate[1]);
                }
                else if (!string.IsNullOrWhiteSpace(v_WayBillModel.UnpackingDate))
                {
                    string[] arrDate = v_WayBillModel.UnpackingDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    BegEndDate += string.Format("{0}至{1} ", arrDate[0], arrDate[1]);
                }
                accountStatementModel.BegEndDate = BegEndDate;
                using (var dbConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //获取客户名称
                    string sql = string.Format(@"select CompanyName from V_BD_PeersInfo where CustomerId=@CustomerId");
                    string CustomerName = Dapper.SqlMapper.QueryFirstOrDefault<string>(dbConnection, sql, new { CustomerId = v_WayBillModel.CustomerId });
                    accountStatementModel.CompanyName = CustomerName;
                    // No file is created when the query returns nothing.
                    if (v_ExportWayBillProfits.Count <= 0)
                    {
                        throw new Exception("没有查相关对账单！");
                    }

                    string ExporFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);//导出文件目录 

                    string ExportPath = string.Format(@"{0}\{1}", ExporFilePath, ExportFilePath.ExportPath);//实际对账单导出目录 
                    string WayBillModelExcelTemplate = string.Format(@"{0}\{1}", ExporFilePath, ExportFilePath.AccountStatementTemplate);//导出对账单的excel模板完整路径
                    // For the MF login, a second lookup on V_BD_Customer reads the short name by
                    // Id using the same CustomerId. Only an exact match with one fixed short name
                    // switches to the _fs template; null or any other value keeps the default.
                    if (userSession.LoginCompany == "闽菲")
                    {
                        sql = string.Format(@"select ShortCompanyName from V_BD_Customer where Id=@CustomerId");
                        string ShortCompanyName = Dapper.SqlMapper.QueryFirstOrDefault<string>(dbConnection, sql, new { CustomerId = v_WayBillModel.CustomerId });
                        if (!string.IsNullOrWhiteSpace(ShortCompanyName) && ShortCompanyName == "菲速国际")
                        {
                            WayBillModelExcelTemplate = string.Format(@"{0}\{1}", ExporFilePath, ExportFilePath.AccountStatementTemplate_fs);
                        }
                    }


                    //保存到根目录文件夹下Export
                    FileHelper.DeleteSpecialDirectoryData(ExportPath, 5);
                    string ExportFileName = "";
                    string ExportCompanyName = ExcelHeper.RemoveSpecialCharacter(v_ExportWayBillProfits[0].CustomerName, "-");
                    if (ExportCompanyName.LastOrDefault() != '-')
                        ExportCompanyName = ExportCompanyName + "-";
                    ExportFileName = ExportCompanyName + string.Format(@"{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    accountStatementModel.v_WayBillModels = v_ExportWayBillProfits;

                    // Each record's Remarks is overwritten in place before writing. These are the
                    // same objects held in v_ExportWayBillProfits, so the original remarks are
                    // replaced for the rest of this call.
                    foreach (V_WayBillModel model in accountStatementModel.v_WayBillModels)
                    {
                        model.Remarks = assembleCustRemarkToWayBillProfit(model);
                    }

                    // The bank account argument is null here, unlike the batch MF export, which
                    // passes the caller's list.
                    ExcelHeper.ExportAccountStatement_MF(userSession, WayBillModelExcelTemplate, string.Format(@"{0}\{1}", ExportPath, ExportFileName), accountStatementModel, null);

                    // Collects ids after the workbook has been written; null Ids become 0.
                    List<long> ids = v_ExportWayBillProfits.Select(i => i.Id.GetValueOrDefault()).ToList();
                    ExportAccountStatementState(ids);
                    result = ExportFileName;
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
